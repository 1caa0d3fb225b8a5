/*
 * Lets the user browse SkyDrive folders, download files as games and open downloaded games, with
 * all SkyDrive work and shared state held in App.MainViewModel. Each asynchronous SkyDrive call is
 * wrapped by StartLiveExploration before it and StopLiveExploration in its completion callback, so
 * the progress bar stays on while the request runs. The back-key handler is attached in
 * EnteringControl and detached in ExitedControl, so it is active only while the page is shown. The
 * application bar is set from the current pivot item on entry and on every pivot change, and
 * cleared in ExitingControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using BelteZo.Controls;
using SonicJewels.CogWheel;
using SonicJewels.ViewModels;
using Microsoft.Phone.Shell;

namespace SonicJewels.Pages
{
    public partial class ImportPage : NavigationControl
    {
        /// <summary>
        /// Used only in trial mode: set false when a download starts and back to true in that
        /// download's completion callback, so a second tap during a download shows a message
        /// instead of starting another.
        /// </summary>
        private bool canDownload = true;
        #region Constructor

        public ImportPage()
        {
            InitializeComponent();
            // Bindings read the same shared view model that the handlers below change, so the
            // folder listing and game list update through it.
            this.DataContext = App.MainViewModel;            
        }

        #endregion

        #region Animations

        #region Entering

        public override void EnteringControl(AnimationDirections direction)
        {
            // Attached on every entry; the new delegate built in ExitedControl wraps the same
            // method on the same instance, so it removes this subscription.
            Page.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(Page_BackKeyPress);
            base.EnteringControl(direction);
        }

        public override bool ExitingControl(AnimationDirections direction)
        {
            // Clears the shared MainPage bar so the import bar does not stay on screen for the
            // next page.
            MainPage.Current.ApplicationBar = null;
            return base.ExitingControl(direction);
        }

        public override void ExitedControl(AnimationDirections direction)
        {
            Page.BackKeyPress -= new EventHandler<System.ComponentModel.CancelEventArgs>(Page_BackKeyPress);
            base.ExitedControl(direction);           
        }

        void Page_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MainPage.GoBackRoot();
            // Cancelling stops the default back navigation from also running after GoBackRoot.
            e.Cancel = true;
        }

        public override bool IsManualBackKeyPress
        {
            get
            {
                return true;
            }
        }

        public override void EnteredControl(AnimationDirections direction)
        {
            base.EnteredControl(direction);
            // Only a navigation entry with no folder selected yet starts a listing
            // (NavigateSkyDrive with null), so coming back keeps the folder the user was in.
            if (direction == AnimationDirections.Naviguation)
            {
                if (App.MainViewModel.SelectedSkyDriveFolder == null)
                {
                    this.StartLiveExploration();
                    App.MainViewModel.NavigateSkyDrive(null, (e) => this.StopLiveExploration());
                }
                
            }
            // Recomputed on every entry because ExitingControl set the bar to null.
            this.SetApplicationBar(this.Pivot.SelectedItem as PivotItem);
        }

        #endregion

        #endregion

        #region Event Handlers

        private void BackButton_Click(object sender, EventArgs e)
        {
            this.StartLiveExploration();
            App.MainViewModel.GoBackSkyDrive((args) => { this.StopLiveExploration(); });
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            this.StartLiveExploration();
            App.MainViewModel.RefreshSkyDrive((args) => { this.StopLiveExploration(); });
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    SkyDriveElementViewModel element = e.AddedItems[0] as SkyDriveElementViewModel;
                    if (element.IsFolder)
                    {
                        this.StartLiveExploration();
                        App.MainViewModel.NavigateSkyDrive(element, (args) => { this.StopLiveExploration(); });
                    }
                    else
                    {
                        // Stops when a game is already stored and AskForBuyingIfTrial returns
                        // true.
                        if(App.MainViewModel.Games.Count >= 1 && App.AskForBuyingIfTrial("You can't download more than " + 1 + " game(s) in the trial version ! Please delete a game to replace it or buy the app !" ))return;
                        // A file already found by id needs confirmation; Cancel ends the handler,
                        // and the finally block still clears the selection.
                        if (App.MainViewModel.FindSkyDriveFileById(element.Id) != null)
                        {
                            if (MessageBox.Show("This file has been already downloaded ! Do you want to download it again ?", "SonicJewels", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                return;
                        }
                        // In trial mode only one download may run at a time; the full version
                        // calls DownloadSkyDriveFile without a callback or limit here.
                        if (App.IsTrial)
                        {
                            if (canDownload)
                            {
                                this.canDownload = false;
                                App.MainViewModel.DownloadSkyDriveFile(element, null, new Action<Microsoft.Live.LiveDownloadCompletedEventArgs>((c) => { canDownload = true; }));
                            }
                            else
                            {
                                MessageBox.Show("Only one game can be downloaded at the same time on trial version ! Retry later !");
                            }                            
                        }
                        else
                        {
                            App.MainViewModel.DownloadSkyDriveFile(element);
                        }
                    }
                }
            }
            finally
            {
                // Runs even after the early returns, so the same item can be tapped again; the
                // SelectionChanged raised by this reset has no added items and is skipped by the
                // Count check.
                ListBox lbx = sender as ListBox;
                lbx.SelectedItem = null;
            }
        }

        private void GameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SkyDriveElementViewModel element = e.AddedItems[0] as SkyDriveElementViewModel;
                ListBox lbx = sender as ListBox;
                // Cleared before acting so a later tap on the same game raises SelectionChanged
                // again.
                lbx.SelectedItem = null;
                if (element.Game != null)
                {
                    App.MainViewModel.SelectedGame = element.Game;
                    // SelectedGame is set first, then the game page opens only if the game is
                    // still found by id in the view model.
                    if (App.MainViewModel.FindGameViewModelById(element.Game.Id) != null)
                    {
                        MainPage.Navigate(MainPage.Current.GamePage);
                    }
                    else
                    {
                        MessageBox.Show("This is game has been removed !");
                    }
                }
                else
                {
                    MessageBox.Show("Unable to Launch the game !");
                }
            }
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                PivotItem item = e.AddedItems[0] as PivotItem;
                this.SetApplicationBar(item);
            }
        }

        private void SetApplicationBar(PivotItem selectedItem)
        {
            // Only the import pivot item gets a bar, taken from the LayoutRoot resources; any
            // other item leaves MainPage with none.
            if (selectedItem == this.ImportItem)
            {
                ApplicationBar bar = this.LayoutRoot.Resources["ApplicationBarImport"] as ApplicationBar;
                MainPage.Current.ApplicationBar = bar;
            }
            else
            {
                MainPage.Current.ApplicationBar = null;
            }
        }

        #endregion

        #region Others

        private void StartLiveExploration()
        {
            MainPage.SetProgressBarAndIsEnabled(true);
        }

        private void StopLiveExploration()
        {
            MainPage.SetProgressBarAndIsEnabled(false);
        }

        #endregion

        #region Manual ApplicationBar

        public override bool IsManualApplicationBar
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
