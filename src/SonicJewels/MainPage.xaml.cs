/*
 * Hosts the app's single screen: a NavigationControl that slides between the start panel and
 * panels built on first load, plus a splash image, an ad slot and a sign-in button. The
 * constructor stores the instance in the static Current, which the static helpers here and other
 * pages use to reach those panels. Loading runs in two stages: a pool thread prepares folders, the
 * database and the game list, then the UI thread builds the panels, restores the selected game and
 * re-enables the page. Other helpers lock the page behind a progress indicator, fade the title and
 * open phone tasks.
 */
using Coding4Fun.Phone.Controls;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Live;
using Microsoft.Live.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using BelteZo.Controls;
using BelteZo.Extenders;
using BelteZo.Tools;
using SonicJewels.Models;
using SonicJewels.Pages;
using SonicJewels.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using SonicJewels.Crypto;
using System.Threading;
using Renlavio.Phone;

namespace SonicJewels
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Variable pour répertorier les pages chargées
        public ImportSignInPage ImportSignInPage;
        public ImportPage ImportPage;
        public SettingsPage SettingsPage;
        public GameListPage GameListPage;
        public Pages.GamePage GamePage;
        /// <summary>
        /// Read on the pool thread and written on the UI thread; true once the first load has
        /// finished.
        /// </summary>
        public bool isLoaded = false;

        // Constructeur
        public MainPage()
        {
            // Set before anything else so the static helpers work as soon as the page exists.
            MainPage.Current = this;

            ForceTheme.ForceDarkTheme(Application.Current);

            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            ImageSplashScreen.Visibility = System.Windows.Visibility.Visible;
            StoryboardSplashScreen.Completed += new EventHandler(StoryboardSplashScreen_Completed);

            if (!App.IsTrial)
            {
                TextBlockBuyMe.Visibility = System.Windows.Visibility.Collapsed;
            }

            // With a null parent this only detaches SignInButton from the Grid the markup put it
            // in.
            AddSignButton(null);
        }

        private void StoryboardSplashScreen_Completed(object sender, EventArgs e)
        {
            StoryboardSplashScreen.Completed -= new EventHandler(StoryboardSplashScreen_Completed);
            StoryboardSplashScreen.Stop();

            Grid parent = ImageSplashScreen.Parent as Grid;
            // Once the image is out of its Grid, Loaded sees a null Parent and does not start the
            // splash animation again.
            parent.Children.Remove(ImageSplashScreen);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsTrial)
            {
                AddAdControl();
            }

            NavigationControl.FirstControl = StartPage;

            // Storage work runs off the UI thread; every change to controls or to the view model's
            // Games waits for the Dispatcher call below.
            ThreadPool.QueueUserWorkItem((userstate) =>
                {
                    // Create Directories
                    MainViewModel.EnsureAllDirectoriesExist();

                    // create database if doesn't exist
                    if (MainDataContext.CreateDatabaseIfExists())
                    {
                        CreateGamesFromResource();
                    }

                    ItemObservableCollection<GameViewModel> games;
                    // The first load reads the games from storage; a later load reuses the list
                    // already assigned.
                    if (!isLoaded)
                    {
                        games = App.MainViewModel.LoadGames();
                    }
                    else
                    {
                        games = App.MainViewModel.Games;
                    }

                    GameViewModel game = null, selectedGame = null;

                    // The selected game is read again from storage by Id, and its match in the
                    // loaded list is looked up so fresh play statistics can be copied onto the
                    // instance held in Games.
                    if (App.MainViewModel.SelectedGame != null)
                    {
                        game = App.MainViewModel.ReadGame(App.MainViewModel.SelectedGame.Id);

                        if (game != null && App.MainViewModel.Games != null)
                            selectedGame = App.MainViewModel.FindGameViewModelById(game.Id);
                    }

                    Dispatcher.BeginInvoke(() =>
                    {
                        // The screens and the games are set once; a later Loaded (back from the play
                        // page) keeps them.
                        if (!isLoaded)
                        {
                            ImportSignInPage = new ImportSignInPage();
                            ImportSignInPage.Visibility = System.Windows.Visibility.Collapsed;
                            ImportPage = new ImportPage();
                            ImportPage.Visibility = System.Windows.Visibility.Collapsed;
                            SettingsPage = new SettingsPage();
                            SettingsPage.Visibility = System.Windows.Visibility.Collapsed;
                            GameListPage = new GameListPage();
                            GameListPage.Visibility = System.Windows.Visibility.Collapsed;
                            GamePage = new Pages.GamePage();
                            GamePage.Visibility = System.Windows.Visibility.Collapsed;

                            NavigationControl.Items.Add(ImportSignInPage);
                            NavigationControl.Items.Add(ImportPage);
                            NavigationControl.Items.Add(SettingsPage);
                            NavigationControl.Items.Add(GameListPage);
                            NavigationControl.Items.Add(GamePage);

                            App.MainViewModel.Games = games;
                        }

                        // When no match was found, including when nothing was selected, the
                        // selected game is read from storage instead.
                        if (selectedGame != null)
                        {
                            selectedGame.RefreshImageStateSource();
                            selectedGame.TotalPlayedTick = game.TotalPlayedTick;
                            selectedGame.LastPlayedTime = game.LastPlayedTime;
                        }
                        else
                        {
                            App.MainViewModel.SelectedGame = App.MainViewModel.ReadSelectedGame();
                        }

                        // The splash runs only while the image is still in the tree, so only until
                        // its first completion; BeginTime delays its start by 700 ms.
                        if (ImageSplashScreen.Parent != null)
                        {
                            StoryboardSplashScreen.BeginTime = TimeSpan.FromMilliseconds(700);
                            StoryboardSplashScreen.Begin();
                        }

                        // Clears the progress indicator and re-enables the page and the app bar
                        // once loading is done.
                        SetProgressBarAndIsEnabled(false);
                        isLoaded = true;
                    });
                });
        }

        /// <summary>
        /// Called from the load when CreateDatabaseIfExists returns true; adds the one game stored
        /// as a ROM resource in the app package.
        /// </summary>
        public void CreateGamesFromResource()
        {
            App.MainViewModel.CreateGameFromResource(new Uri("/SonicJewels;component/Roms/Ftrack.gg", UriKind.Relative));
        }

        #region Navigate and Desactivate
        public static MainPage Current { get; private set; }

        /// <summary>
        /// The three navigation helpers forward to the page's NavigationControl: Navigate and
        /// GoBack pass true and an optional duration, while GoBackRoot passes only the callback.
        /// </summary>
        public static void Navigate(FrameworkElement newControl,
            Action completed = null,
            TimeSpan? duration = null)
        {
            Current.NavigationControl.Navigate(newControl, completed, true, duration);
        }

        public static void GoBack(Action completed = null,
            TimeSpan? duration = null)
        {
            Current.NavigationControl.GoBack(completed, true, duration);
        }

        public static void GoBackRoot(Action completed = null,
            TimeSpan? duration = null)
        {
            Current.NavigationControl.GoBackRoot(completed);
        }  
        #endregion

        #region Progress
        /// <summary>
        /// While isVisible is true the page, the app bar menu and each icon button are disabled;
        /// false turns all three back on.
        /// </summary>
        public static void SetProgressBarAndIsEnabled(bool isVisible)
        {
            SetProgressBar(isVisible);
            Current.IsEnabled = !isVisible;

            IApplicationBar appbar = Current.ApplicationBar;
            if (appbar != null)
            {
                appbar.IsMenuEnabled = !isVisible;
                foreach (ApplicationBarIconButton button in appbar.Buttons)
                {
                    button.IsEnabled = !isVisible;
                }
            }
        }

        public static void SetProgressBar(bool isVisible)
        {
            // The indicator is created once, as indeterminate, and attached to the page; later
            // calls only toggle its visibility.
            ProgressIndicator prog = SystemTray.GetProgressIndicator(Current);
            if (prog == null)
            {
                prog = new ProgressIndicator();
                prog.IsIndeterminate = true;
                SystemTray.SetProgressIndicator(Current, prog);
            }
            prog.IsVisible = isVisible;
        } 
        #endregion

        public static void FadeTitle(bool isFadeIn, Action<UIElement> completed = null)
        {
            UIElement element = Current.GridTitle;

            // The system tray is shown with the title and hidden with it, before the fade starts.
            SystemTray.IsVisible = isFadeIn;

            if (isFadeIn)
            {
                element.FadeIn(completed);
            }
            else
            {
                element.FadeOut(completed);
            }
        }

        public SignInButton AddSignButton(Grid parent)
        {
            // Assumes the button's current parent is a Grid; the cast throws otherwise.
            if (SignInButton.Parent != null)
            {
                ((Grid)SignInButton.Parent).Children.Remove(SignInButton);
            }

            // A null parent leaves the button detached; the same button instance is returned
            // either way.
            if (parent != null)
            {
                parent.Children.Add(SignInButton);
            }

            return SignInButton;
        }

        public static void NavigateToGamePage(GameViewModel game)
        {
            // Opens a separate XAML page with the Id as a query string, e.g. Id 7 gives
            // /GamePage.xaml?Id=7.
            MainPage.Current.NavigationService.Navigate(new Uri("/GamePage.xaml?Id=" + game.Id, UriKind.Relative));
        }

        private void BuyMeButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

            marketplaceDetailTask.Show();
        }

        public static void WebBrowse(string url)
        {
            // Any failure, including a relative or malformed url that Uri rejects with
            // UriFormatException, is swallowed.
            try
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask();

                webBrowserTask.Uri = new Uri(url, UriKind.Absolute);
                webBrowserTask.Show();
            }
            catch
            {
            }
        }

        public void AddAdControl()
        {
            // Checked again here, so a call in the full version does nothing.
            if (App.IsTrial)
            {
                AdControl adControl = new AdControl();
                adControl.Width = 480;
                adControl.Height = 80;

                // The ID of the application which defines this ad unit. This argument is required.
                adControl.ApplicationId = "YOUR_AD_APPLICATION_ID";

                // The ID that uniquely identifies this ad unit. This argument is required.
                adControl.AdUnitId = "YOUR_AD_UNIT_ID";

                adControl.IsAutoRefreshEnabled = true;


                // The ad replaces whatever contentAd held before.
                contentAd.Content = adControl;
            }
        }

        public static void CheckGameAndNavigateToPage(GameViewModel game)
        {
            // Only a game still in the loaded list opens the in-page GamePage panel; a deleted one
            // shows a message instead.
            if (App.MainViewModel.FindGameViewModelById(game.Id) != null)
            {
                Navigate(Current.GamePage);
            }
            else
            {
                MessageBox.Show("This game has been deleted !", "Sonic's Jewels", MessageBoxButton.OK);
            }
        }
    }
}
