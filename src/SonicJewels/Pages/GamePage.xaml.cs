/*
 * Code-behind for the game detail screen, bound to the shared App.MainViewModel and always acting
 * on its SelectedGame. Buttons play, delete, rename, pin or unpin the start tile, manage save
 * slots, save the screenshot and share a status. Trial users are stopped by
 * App.AskForBuyingIfTrial before the pin, screenshot and share features run. The game is persisted
 * through WriteGame, on the UI thread or on a thread-pool thread. The navigation overrides clear
 * IsCopyMode and can refuse to leave while the title is being edited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using BelteZo.Controls;
using BelteZo.Tools;
using System.IO.IsolatedStorage;
using System.Threading;
using Microsoft.Phone.Marketplace;
using SonicJewels.ViewModels;

namespace SonicJewels.Pages
{
    public partial class GamePage : NavigationControl
    {
        public GamePage()
        {
            InitializeComponent();

            // Every binding on the page reads from the single shared view model, so it follows
            // whichever game is selected there.
            this.DataContext = App.MainViewModel;
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The delete runs synchronously between the progress-bar calls. The page then goes
            // back after an 800 ms delay.
            if (MessageBox.Show("Do you want to delete this game and all the states, screenshot and pin to start page ?", "Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                MainPage.SetProgressBarAndIsEnabled(true);
                App.MainViewModel.DeleteGame(App.MainViewModel.SelectedGame);
                MainPage.SetProgressBarAndIsEnabled(false);
                MainPage.GoBack(null, TimeSpan.FromMilliseconds(800));
            }
        }

        private void PlayButton_Click(object sender, EventArgs e)
        {
            PlayGame();
        }

        /// <summary>
        /// Does nothing without a selection. The game is written before navigating, and the
        /// progress bar switched on here is not switched off in this method.
        /// </summary>
        private void PlayGame()
        {
            if (App.MainViewModel.SelectedGame == null)
                return;

            MainPage.SetProgressBarAndIsEnabled(true);
            App.MainViewModel.WriteGame(App.MainViewModel.SelectedGame);
            MainPage.NavigateToGamePage(App.MainViewModel.SelectedGame);
        }

        private void EditRoundButton_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle: the first press swaps the title text for an edit box, and the
            // second press commits through SaveName.
            if (this.TextBlockTitle.Visibility == Visibility.Visible)
            {
                this.TextBlockTitle.Visibility = Visibility.Collapsed;
                this.TextBoxTitle.Visibility = Visibility.Visible;
            }
            else
            {
                SaveName();
            }
        }

        private void SaveName()
        {
            // Acts only while in edit mode, so a second call does nothing. Display mode is
            // restored even when no game is selected.
            if (this.TextBlockTitle.Visibility == Visibility.Collapsed)
            {
                this.TextBlockTitle.Visibility = Visibility.Visible;
                this.TextBoxTitle.Visibility = Visibility.Collapsed;

                var game = App.MainViewModel.SelectedGame;
                if (game == null)
                    return;

                // The trimmed text is stored as typed, so an all-space entry becomes an empty
                // name.
                game.Name = this.TextBoxTitle.Text.Trim();
                SaveGameAsync(game, true);
            }
        }

        /// <summary>
        /// The tile update runs on the calling thread, while the file write is queued to the thread
        /// pool so the UI is not blocked.
        /// </summary>
        private void SaveGameAsync(GameViewModel game, bool updateTile = true)
        {
            if (updateTile)
                App.MainViewModel.UpdateTile(game);

            ThreadPool.QueueUserWorkItem(userstate =>
            {
                App.MainViewModel.WriteGame(game);
            });
        }

        private void PinButton_Click(object sender, EventArgs e)
        {
            // AskForBuyingIfTrial returns true for trial users after showing its prompt, so the
            // action is abandoned whichever button they press.
            if (App.AskForBuyingIfTrial("Pin game on Start page is not allowed on trial version !"))
                return;

            var game = App.MainViewModel.SelectedGame;
            // A null result means no tile exists yet, so pinning is offered; any other result
            // leads to the unpin prompt.
            if (App.MainViewModel.TileExists(game) == null)
            {
                // pin

                if (MessageBox.Show("Do you want to pin this game to start page ?", "Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    App.MainViewModel.CreateTile(game);
                }
            }
            else
            {
                // unpin

                if (MessageBox.Show("This game is already pin to start page ! Do you want to unpin this game from start page ?", "Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    App.MainViewModel.DeleteTile(game);
                }
            }
        }

        public override void EnteringControl(AnimationDirections direction)
        {
            // Copy mode is reset on entry so paste buttons from an earlier visit are not shown.
            App.MainViewModel.IsCopyMode = false;
            base.EnteringControl(direction);
        }
        public override void EnteredControl(AnimationDirections direction)
        {
            // The PivotState part of the page is disabled for trial users.
            this.PivotState.IsEnabled = !App.IsTrial;
            base.EnteredControl(direction);
        }
        public override bool ExitingControl(AnimationDirections direction)
        {
            // A disabled control refuses to leave.
            if (!this.IsEnabled)
                return false;
            // Going back while the rename box is open commits the name and stays on the page. Back
            // only proceeds here when no game is selected.
            if (direction == AnimationDirections.GoBack && this.TextBoxTitle.Visibility == Visibility.Visible)
            {
                SaveName();
                if (App.MainViewModel.SelectedGame != null)
                {
                    // cancel goback !
                    return false;
                }
            }
            App.MainViewModel.IsCopyMode = false;
            return base.ExitingControl(direction);
        }
      
        /// <summary>
        /// Choosing a slot saves the game and refreshes its tile at once, and ends any pending
        /// copy.
        /// </summary>
        private void RadioButtonSlot_Checked(object sender, RoutedEventArgs e)
        {
            var game = App.MainViewModel.SelectedGame;
            SaveGameAsync(game, true);
            App.MainViewModel.IsCopyMode = false;
        }

        private void DeleteSlot_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Do you want to delete this slot ?", "Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.MainViewModel.DeleteSlot();
            }
        }

        private void CopySlot_Click(object sender, RoutedEventArgs e)
        {
            App.MainViewModel.IsCopyMode = true;
        }

        private void PasteSlot_Click(object sender, RoutedEventArgs e)
        {
            // The target slot number comes from the button's Tag string; int.Parse throws if the
            // Tag is not a numeric string.
            int indexPasteSlot = int.Parse((string)(sender as Button).Tag);
            if (MessageBox.Show(string.Format("Do you want to copy the slot {0} to the slot {1} ?", App.MainViewModel.SelectedGame.Slot, indexPasteSlot), "Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.MainViewModel.CopySlot(indexPasteSlot);
            }
            // Copy mode ends whether or not the paste was confirmed.
            App.MainViewModel.IsCopyMode = false;
        }

        private void CancelPasteSlot_Click(object sender, RoutedEventArgs e)
        {
            App.MainViewModel.IsCopyMode = false;
        }

        private void SaveMediaLibrary_Click(object sender, EventArgs e)
        {
            if (App.AskForBuyingIfTrial("Save screenshot is not allowed on trial version !"))
                return;

            var game = App.MainViewModel.SelectedGame;
            if (game == null)
                return;

            // Appending the current tick count gives each saved screenshot its own file name, so
            // repeated saves of one game do not collide.
            bool success = IsolatedStorageHelper.CopyToMediaLibrary(game.IsoStoreFullFilenameToScreenshot, game.Name + "-" + DateTime.Now.Ticks + ".jpg");
            if (success)
                MessageBox.Show("Screenshot saved in MediaLibrary !");
            else
                MessageBox.Show("Impossible to save screenshot in MediaLibrary !");
        }

        private void Share_Click(object sender, EventArgs e)
        {
            if (App.AskForBuyingIfTrial("Share on Facebook is not allowed on trial version !"))
                return;

            var task = new ShareStatusTask();
            var game = App.MainViewModel.SelectedGame;
            // The status text is built from the selected game's name and console name.
            task.Status = string.Format("I'm playing at '{0}' a {1} game with Sonic's Jewels #SJ7 for Windows Phone #WP7 and i like it !", game.Name, game.ConsoleName);
            task.Show();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            var text = textBox.Text;
        }

        /// <summary>
        /// This and the next two handlers only open external reference pages through
        /// MainPage.WebBrowse.
        /// </summary>
        private void CompatibilityList_Click(object sender, EventArgs e)
        {
            MainPage.WebBrowse("http://code.google.com/p/cogwheel/source/browse/trunk/Deployment/Dependencies/ROM+Data/Master+System.romdata?r=380");
        }

        private void GameGenieCodeGameGearButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage.WebBrowse("http://www.gamegenie.com/cheats/gamegenie/gamegear/index.html");
        }

        private void GameGenieCodeSegaMasterSystemButton_Click(object sender, RoutedEventArgs e)
        {
            MainPage.WebBrowse("http://www.gamegenie.com/cheats/master/index.html");
        }

        private void CheatCode_Click(object sender, RoutedEventArgs e)
        {
            // Unlike SaveGameAsync, this writes the selected game synchronously on the UI thread.
            App.MainViewModel.WriteGame(App.MainViewModel.SelectedGame);
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            PlayGame();
        }
    }
}
