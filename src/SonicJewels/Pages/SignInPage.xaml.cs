/*
 * A navigation page offering two ways to import a game: a Live sign-in button that leads to the
 * import page once a session exists, and a URL box whose file is downloaded through the main view
 * model. MainPage owns the sign-in button; EnteringControl asks it to place the button and
 * subscribes to it, and ExitingControl detaches the handlers from MainPage.Current.SignInButton.
 * While a sign-in is pending, the button and ContentUrl are disabled; they are enabled again when
 * sign-in fails or after the page has exited.
 */
namespace SonicJewels.Pages
{
    using System;
    using System.Windows;
    using Microsoft.Live.Controls;
    using BelteZo.Controls;
    using SonicJewels.ViewModels;
    using Microsoft.Advertising.Mobile.UI;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.IO.IsolatedStorage;
    using SonicJewels.CogWheel;
    using System.IO;

    public partial class ImportSignInPage : NavigationControl
    {
        public ImportSignInPage()
        {
            this.InitializeComponent();
        }

        public override void EnteringControl(AnimationDirections direction)
        {
            var button = MainPage.Current.AddSignButton(this.PlaceSignInButton);
            // Each entry adds these handlers; ExitingControl removes them again.
            button.Click += this.SignInButton_Click;
            button.SessionChanged += this.SignInButton_SessionChanged;
            base.EnteringControl(direction);
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            var signInButton = sender as SignInButton;
            // Disabling both controls stops a second sign-in or a download from starting while the
            // session request is pending; SessionChanged enables them again on failure.
            signInButton.IsEnabled = false;
            this.ContentUrl.IsEnabled = false;
        }

        private void SignInButton_SessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            // A null session from CreateLiveSession counts as not signed in.
            bool isLoggedIn = App.MainViewModel.CreateLiveSession(e) != null;

            if (isLoggedIn)
            {
                MainPage.Navigate(MainPage.Current.ImportPage);
            }
            else
            {
                var button = sender as SignInButton;
                button.IsEnabled = true;
                this.ContentUrl.IsEnabled = true;
            }
        }

        public override bool ExitingControl(AnimationDirections direction)
        {
            MainPage.Current.SignInButton.Click -= this.SignInButton_Click;
            MainPage.Current.SignInButton.SessionChanged -= this.SignInButton_SessionChanged;
            return base.ExitingControl(direction);
        }

        public override void ExitedControl(AnimationDirections direction)
        {
            // Restores the controls in case the page is left while a sign-in had them disabled.
            MainPage.Current.SignInButton.IsEnabled = true;
            this.ContentUrl.IsEnabled = true;
            base.ExitedControl(direction);
        }

        private void UriButton_Click(object sender, RoutedEventArgs e)
        {
            // With one or more stored games, e.g. Games.Count of 1, the buy prompt is shown, and
            // if AskForBuyingIfTrial returns true no download starts.
            bool isTrial = App.MainViewModel.Games.Count >= 1;

            if (isTrial)
            {
                if (App.AskForBuyingIfTrial("You can't download more than " + 1 + " game(s) in the trial version ! Please delete a game to replace it or buy the app !"))
                    return;
            }

            Uri uriButton = null;

            try
            {
                // Only absolute URIs are accepted; relative or malformed text throws and is
                // reported as a bad url before any progress is shown.
                uriButton = new Uri(this.TextBoxUrl.Text, UriKind.Absolute);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Bad url !\n{0}", ex.Message), "Sonic's Jewels", MessageBoxButton.OK);
                return;
            }

            // The progress bar goes on before the download; both the completion callback and the
            // catch below turn it off.
            MainPage.SetProgressBarAndIsEnabled(true);

            try
            {
                App.MainViewModel.DownloadUriFile(uriButton,
                    (args) =>
                    {
                        MainPage.SetProgressBarAndIsEnabled(false);

                        // A cancelled download with no error shows no message.
                        if (args.Error == null && !args.Cancelled)
                        {
                            MessageBox.Show("File Downloaded and added in the phone !", "Sonic's Jewels", MessageBoxButton.OK);
                        }
                        else if (args.Error != null)
                        {
                            MessageBox.Show(string.Format("Error during downloading !\n{0}", args.Error.Message), "Sonic's Jewels", MessageBoxButton.OK);
                        }
                    });
            }
            catch (Exception ex)
            {
                // Covers exceptions thrown by the DownloadUriFile call itself; failures reported
                // later arrive through args.Error in the callback.
                MainPage.SetProgressBarAndIsEnabled(false);
                MessageBox.Show(string.Format("Error during downloading !\n{0}", ex.Message), "Sonic's Jewels", MessageBoxButton.OK);
            }
        }
    }
}
