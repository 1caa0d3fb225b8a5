/*
 * Shows the app settings: two list pickers mirror SupportedOrientation and SkipFrame on
 * MainViewModel, a sign-in button manages the Live session, and a button reinstalls the built-in
 * games. On load the pickers are set from the view model, and their SelectionChanged handlers
 * write the choice back. The sign-in button's SessionChanged handler is attached in
 * EnteringControl and detached in ExitingControl.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Live.Controls;
using Microsoft.Phone.Controls;
using BelteZo.Controls;
using SonicJewels.ViewModels;

namespace SonicJewels.Pages
{
    public partial class SettingsPage : NavigationControl
    {
        #region Constructor

        public SettingsPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SettingsPage_Loaded);
        }

        void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Picker index is the enum value minus one: a value of 1 selects index 0;
            // ListPicker_SelectionChanged adds the one back.
            this.ScreenOrientationListPicker.SelectedIndex = (int)App.MainViewModel.SupportedOrientation-1;

            // An out-of-range SkipFrame is reset to 1 before it is used as an index: with 3 items,
            // a value of 5 or -1 becomes 1.
            if(this.FrameListPicker.Items.Count <= App.MainViewModel.SkipFrame || App.MainViewModel.SkipFrame < 0)
            {
                App.MainViewModel.SkipFrame = 1;
            }

            this.FrameListPicker.SelectedIndex = App.MainViewModel.SkipFrame;
        }

        #endregion

        #region Animations

        #region Entering

        public override void EnteringControl(AnimationDirections direction)
        {
            // MainPage owns the sign-in button and places it in this page's placeholder;
            // ExitingControl detaches the handler through MainPage.Current.SignInButton.
            SignInButton button = MainPage.Current.AddSignButton(this.PlaceSignInButton);
            button.SessionChanged += new EventHandler<LiveConnectSessionChangedEventArgs>(SignInButton_SessionChanged);
            
            base.EnteringControl(direction);
        }
        

        #endregion

        #region Exiting

        public override bool ExitingControl(AnimationDirections direction)
        {
            MainPage.Current.SignInButton.SessionChanged -= new EventHandler<LiveConnectSessionChangedEventArgs>(SignInButton_SessionChanged);

            return base.ExitingControl(direction);
        }

        #endregion

        #region Buttons Management

        private void SignInButton_SessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            // Any status other than Connected removes the stored session.
            if (e.Status == Microsoft.Live.LiveConnectSessionStatus.Connected)
            {
                App.MainViewModel.CreateLiveSession(e);
            }
            else
            {
                App.MainViewModel.RemoveLiveSession();
            }
        }

        private void InstallBuilInGamesButton_Click(object sender, RoutedEventArgs e)
        {
            // Same trial guard as the import page: stops when a game exists and
            // AskForBuyingIfTrial returns true.
            if (App.MainViewModel.Games.Count >= 1 && App.AskForBuyingIfTrial("You can't download more than " + 1 + " game(s) in the trial version ! Please delete a game to replace it or buy the app !")) return;
            try
            {
                MainPage.Current.CreateGamesFromResource();
                MessageBox.Show("Game reinstalled !", "Sonic's Jewels", MessageBoxButton.OK);                
            }
            catch (Exception ex)
            {
                // Any failure while creating the games is shown to the user, not rethrown.
                MessageBox.Show(ex.Message, "Sonic's Jewels", MessageBoxButton.OK);
            }
        }

        private void ListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check skips events raised before the picker field is set.
            if (this.ScreenOrientationListPicker != null)
            {
                App.MainViewModel.SupportedOrientation = (SupportedPageOrientation)this.ScreenOrientationListPicker.SelectedIndex + 1;
            }
        }

        private void FrameListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.FrameListPicker != null)
            {
                int selectedindex = this.FrameListPicker.SelectedIndex;
                // SkipFrame stores the picker index directly, with no offset, unlike the
                // orientation picker.
                App.MainViewModel.SkipFrame = selectedindex;
            }
        }

        #endregion

        #endregion

    }
}
