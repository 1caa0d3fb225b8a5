/*
 * Lists games bound to the app's main view model and opens the one picked from the jump list or
 * the favourites/last-played list. Either way the pick becomes App.MainViewModel.SelectedGame and
 * goes to MainPage.CheckGameAndNavigateToPage, and the list selection is cleared so the same game
 * can be picked again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SonicJewels.ViewModels;
using Microsoft.Phone.Tasks;
using System.Windows.Threading;
using Microsoft.Phone.Info;
using SonicJewels.CogWheel;
using BelteZo.Controls;
using Renlavio.Phone;

namespace SonicJewels.Pages
{
    /// <summary>
    /// Page de la liste des jeux
    /// </summary>
    public partial class GameListPage : NavigationControl
    {
        /// <summary>
        /// Initialisation de la page
        /// </summary>
        public GameListPage()
        {
            InitializeComponent();

            // Bindings in the page read the shared main view model.
            DataContext = App.MainViewModel;

            this.Loaded += new RoutedEventHandler(GameListPage_Loaded);
            this.Unloaded += new RoutedEventHandler(GameListPage_Unloaded);
        }

        /// <summary>
        /// Sortie de la page
        /// </summary>
        private void GameListPage_Unloaded(object sender, RoutedEventArgs e)
        {
          
        }

        void GameListPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lorsque la page est visible
        /// </summary>
        /// <param name="direction">Direction du slide</param>
        public override void EnteredControl(AnimationDirections direction)
        {
            base.EnteredControl(direction);
        }

        /// <summary>
        /// Lorsqu'on quitte la page
        /// </summary>
        /// <param name="direction">Direction du slide</param>
        public override void ExitedControl(AnimationDirections direction)
        {
            base.ExitedControl(direction);
        }

        public override bool ExitingControl(AnimationDirections direction)
        {
            // While the jump list's letter grid is open, leaving the page is cancelled and the
            // grid is closed instead.
            if (JumpList != null && JumpList.LettersGridIsVisible)
            {
                JumpList.HideLettersGrid();
                return false;
            }
            return base.ExitingControl(direction);
        }


        private void JumpList_SelectedItemChanged(object sender, System.EventArgs e)
        {
            Renlavio.Phone.JumpList jump = sender as Renlavio.Phone.JumpList;
            // The item is reset to null below, so a null selection is ignored here.
            if (jump.SelectedItem != null)
            {
                GameViewModel game = jump.SelectedItem as GameViewModel;
                App.MainViewModel.SelectedGame = game;
                MainPage.CheckGameAndNavigateToPage(game);
                jump.SelectedItem = null;
            }
        }

        private void ListBoxFavoriteOrLast_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with no added items, and that
            // case does nothing.
            if (e.AddedItems.Count > 0)
            {
                GameViewModel viewModel = e.AddedItems[0] as GameViewModel;

                App.MainViewModel.SelectedGame = viewModel;

                ListBox box = sender as ListBox;
                // The selection is cleared before navigating so tapping the same game later still
                // raises a change.
                box.SelectedItem = null;

                MainPage.CheckGameAndNavigateToPage(viewModel);
            }
        }
    }
}
