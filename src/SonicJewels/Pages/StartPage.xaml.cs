/*
 * Start panel of the main screen: its buttons reach the panels MainPage built on first load
 * through MainPage's static helpers, or open store and browser tasks. Loaded adapts the buy
 * controls to trial or full mode and shows the user id. Holding an image for five seconds dims
 * Tails, and releasing after that opens a prompt whose answer is saved to settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BelteZo;
using BelteZo.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using BelteZo.Tools;
using Coding4Fun.Phone.Controls;
using System.Windows.Threading;
using SonicJewels.Crypto;

namespace SonicJewels.Pages
{
    public partial class StartPage : NavigationControl
    {
        /// <summary>
        /// Records whether the game list has been opened once, which only changes the slide
        /// duration.
        /// </summary>
        private bool isGameListPageShown = false;
        /// <summary>
        /// Time of the last press on the image; MinValue between presses.
        /// </summary>
        private DateTime startWaitTime = DateTime.MinValue;
        private DispatcherTimer timerTails = new DispatcherTimer();

        public StartPage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(StartPage_Loaded);

            DataContext = App.MainViewModel;
        }

        private void StartPage_Loaded(object sender, RoutedEventArgs e)
        {
            // A trial shows the buy button and hides the buying message; the full version does the
            // reverse.
            if (App.IsTrial)
            {
                GridBuyingMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                BuyButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            RunVersion.Text = App.MainViewModel.Version;

            TextBoxUserId.Text = CryptoData.GetUserId();

            timerTails.Tick += new EventHandler(timerTails_Tick);
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan duration;
            // The first trip to the game list slides in over 500 ms, every later one over 300 ms.
            if (!isGameListPageShown)
            {
                duration = TimeSpan.FromMilliseconds(500);
                isGameListPageShown = true;
            }
            else
            {
                duration = TimeSpan.FromMilliseconds(300);
            }

            MainPage.Navigate(MainPage.Current.GameListPage, null, duration);
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Without a session the sign-in panel comes first.
            if (App.MainViewModel.Session == null)
            {
                MainPage.Navigate(MainPage.Current.ImportSignInPage);
            }
            else
            {
                MainPage.Navigate(MainPage.Current.ImportPage);
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            MainPage.Navigate(MainPage.Current.SettingsPage);
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // Failures to open the store, here and in the rating handler, are ignored.
            try
            {
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                marketplaceDetailTask.Show();
            }
            catch
            {
            }
        }

        private void RateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

                marketplaceReviewTask.Show();
            }
            catch
            {
            }
        }

        private void CompatibilityListButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage.WebBrowse("http://code.google.com/p/cogwheel/source/browse/trunk/Deployment/Dependencies/ROM+Data/Master+System.romdata?r=380");
        }

        private void BenRyvesButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage.WebBrowse("http://emulator-author.example");
        }

        private void SkydriveButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage.WebBrowse("http://skydrive.live.com");
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no game is selected; otherwise the game must still exist before
            // its panel opens.
            if (App.MainViewModel.SelectedGame != null)
            {
                MainPage.CheckGameAndNavigateToPage(App.MainViewModel.SelectedGame);
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts timing the five-second hold; if the finger stays down, each Tick dims Tails
            // to half opacity, showing that a release will open the prompt.
            startWaitTime = DateTime.Now;
            timerTails.Interval = TimeSpan.FromSeconds(5);
            timerTails.Start();
        }

        void timerTails_Tick(object sender, EventArgs e)
        {
            Tails.Opacity = 0.5d;
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            timerTails.Stop();
            Tails.Opacity = 1d;

            // Example: a press at 10:00:00 released at 10:00:06 passes; one released at 10:00:04
            // only restores the opacity.
            if (DateTime.Now - startWaitTime >= TimeSpan.FromSeconds(5))
            {
                string userId = CryptoData.GetUserId();

                if (string.IsNullOrWhiteSpace(userId))
                {
                    MessageBox.Show("No userId !", "Sonic's Jewels", MessageBoxButton.OK);
                    return;
                }

                // The tray stays hidden while the prompt is open and is shown again in
                // input_Completed.
                SystemTray.IsVisible = false;

                InputPrompt input = new InputPrompt();
                input.Completed += new EventHandler<PopUpEventArgs<string, PopUpResult>>(input_Completed);
                input.Title = "Sonic Jewels";
                input.Message = "Enter your code :";
                input.Show();
            }

            // Reset after every release so the next hold is timed from its own press.
            startWaitTime = DateTime.MinValue;
        }

        void input_Completed(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            Tails.Opacity = 1d;

            // Whenever Error is null, the Result is stored under IsFriendCode and the settings are
            // saved at once.
            if (e.Error == null)
            {
                IsolatedStorageHelper.SetSetting("IsFriendCode", e.Result);
                IsolatedStorageHelper.SaveSettings();
            }

            SystemTray.IsVisible = true;
        }

        private void TextBlockUserId_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit is overwritten by the stored user id, so the box keeps showing it while its
            // text stays selectable.
            TextBoxUserId.Text = CryptoData.GetUserId();
        }

        private void TextBlockUserId_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBoxUserId.SelectAll();
        }

    }
}
