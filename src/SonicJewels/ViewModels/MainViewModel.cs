/*
 * Holds the main view-model state for the game library, the selected game, the Live session and
 * SkyDrive browsing, downloads, and pinned Start tiles. Games arrive from SkyDrive, a web URI or
 * an app resource. Each of these paths first writes the bytes to Downloads/. CreateGame then
 * identifies the file by its contents, moves it under Games/ and records it through
 * MainDataContext. The derived lists (trial, last played, favorites) are recomputed on each get,
 * and their change notifications come from the Games setter and the Games event handlers. SkyDrive
 * calls need a session stored by CreateLiveSession; until then CreateLiveClient returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Live;
using Microsoft.Live.Controls;
using SonicJewels.CogWheel;
using Renlavio.Phone;
using System.IO;
using System.Net;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;
using BelteZo.Tools;
using SonicJewels.Models;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SonicJewels.ViewModels
{
    public class MainViewModel : ViewModel
    {
        /// <summary>
        /// Number of games GamesTrial exposes while App.IsTrial is true; with 1, only the first
        /// game in Games is shown.
        /// </summary>
        public const int MAX_TRIAL_GAMES_IN_TRIAL_MODE = 1;

        public const string ContinueButtonVisibilityPropertyName = "ContinueButtonVisibility";
        /// <summary>
        /// Depends on SelectedGame, so the SelectedGame setter raises this property's change as
        /// well; collapsed in trial mode or when no game is selected.
        /// </summary>
        public Visibility ContinueButtonVisibility
        {
            get
            {
                return (!App.IsTrial && SelectedGame != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Read from the persisted settings on each get; any exception, such as a missing key or a
        /// value of another type, falls back to 1. The setter saves the settings immediately, so
        /// every assignment is written out.
        /// </summary>
        public int SkipFrame
        {
            get
            {
                try
                {
                    return (int)BelteZo.Tools.IsolatedStorageHelper.GetSetting("SkipFrame");
                }
                catch
                {
                    return 1;
                }
            }
            set
            {
                BelteZo.Tools.IsolatedStorageHelper.SetSetting("SkipFrame", value);
                BelteZo.Tools.IsolatedStorageHelper.SaveSettings();
            }
        }

        /// <summary>
        /// Same pattern as SkipFrame, with Portrait as the default when the stored setting can't be
        /// read as an orientation.
        /// </summary>
        public Microsoft.Phone.Controls.SupportedPageOrientation SupportedOrientation
        {
            get
            {
                try
                {
                    return (Microsoft.Phone.Controls.SupportedPageOrientation)BelteZo.Tools.IsolatedStorageHelper.GetSetting("ScreenOrientation");
                }
                catch
                {
                    return Microsoft.Phone.Controls.SupportedPageOrientation.Portrait;
                }
            }
            set
            {
                BelteZo.Tools.IsolatedStorageHelper.SetSetting("ScreenOrientation", value);
                BelteZo.Tools.IsolatedStorageHelper.SaveSettings();
            }
        }

        public const string SelectedSkyDriveFolderPropertyName = "SelectedSkyDriveFolder";
        private SkyDriveElementViewModel _SelectedSkyDriveFolder = null;
        /// <summary>
        /// Folder currently shown. client_GetCompleted sets it after a listing arrives,
        /// GoBackSkyDrive may set it directly to a cached parent, and RemoveLiveSession clears it.
        /// </summary>
        public SkyDriveElementViewModel SelectedSkyDriveFolder
        {
            get
            {
                return _SelectedSkyDriveFolder;
            }
            set
            {
                if (_SelectedSkyDriveFolder != value)
                {
                    _SelectedSkyDriveFolder = value;
                    RaisePropertyChanged(SelectedSkyDriveFolderPropertyName);
                }
            }
        }

        public const string IsCopyModePropertyName = "IsCopyMode";
        private bool _IsCopyMode;
        public bool IsCopyMode
        {
            get
            {
                return _IsCopyMode;
            }
            set
            {
                if (_IsCopyMode != value)
                {
                    _IsCopyMode = value;
                    RaisePropertyChanged(IsCopyModePropertyName);
                }
            }
        }

        /// <summary>
        /// Set only through CreateLiveSession and RemoveLiveSession; while null, CreateLiveClient
        /// returns null and the SkyDrive operations issue no request.
        /// </summary>
        public LiveConnectSession Session { get; private set; }
        
        public LiveConnectClient CreateLiveClient()
        {
            var session = this.Session;
            return (session != null) ? new LiveConnectClient(session) : null;
        }
        
        /// <summary>
        /// Keeps the session only when the change reports no error and a Connected status. Any
        /// other result clears the stored session, so a failed change also drops the earlier
        /// session.
        /// </summary>
        public LiveConnectSession CreateLiveSession(LiveConnectSessionChangedEventArgs e)
        {            
            if (e.Error == null && e.Status == LiveConnectSessionStatus.Connected)
            {
                this.Session = e.Session;
                return e.Session;
            }
            else
            {
                this.Session = null;
                return null;
            }
        }

        /// <summary>
        /// Clears the folder selection along with the session, so the next NavigateSkyDrive without
        /// a parent starts again from the root.
        /// </summary>
        public void RemoveLiveSession()
        {
            this.Session = null;
            this.SelectedSkyDriveFolder = null;
        }

        public const string SelectedGamePropertyName = "SelectedGame";
        private GameViewModel _SelectedGame = null;
        /// <summary>
        /// The setter also raises ContinueButtonVisibility, which is computed from this value.
        /// </summary>
        public GameViewModel SelectedGame
        {
            get
            {
                return _SelectedGame;
            }
            set
            {
                if (_SelectedGame != value)
                {
                    _SelectedGame = value;
                    RaisePropertyChanged(SelectedGamePropertyName);
                    RaisePropertyChanged(ContinueButtonVisibilityPropertyName);
                }
            }
        }

        public const string GamesPropertyName = "Games";
        public const string GamesTrialPropertyName = "GamesTrial";
        public const string LastGamesPropertyName = "LastGames";
        public const string FavoriteGamesPropertyName = "FavoriteGames";
        public const string HasGamesPropertyName = "HasGames";
        private ItemObservableCollection<GameViewModel> _Games;
        /// <summary>
        /// Setting a new collection moves the CollectionChanged and ItemPropertyChanged
        /// subscriptions from the old collection to the new one, so only the current collection
        /// triggers notifications. It then raises every property computed from Games.
        /// </summary>
        public ItemObservableCollection<GameViewModel> Games
        {
            get
            {
                return _Games;
            }
            set
            {
                if (_Games != value)
                {
                    if (_Games != null)
                    {
                        _Games.CollectionChanged -= _Games_CollectionChanged;
                        _Games.ItemPropertyChanged -= _Games_ItemPropertyChanged;
                    }
                    _Games = value;
                    if (_Games != null)
                    {
                        _Games.CollectionChanged += _Games_CollectionChanged;
                        _Games.ItemPropertyChanged += _Games_ItemPropertyChanged;
                    }

                    RaisePropertyChanged(GamesPropertyName);
                    RaisePropertyChanged(GamesTrialPropertyName);
                    RaisePropertyChanged(HasGamesPropertyName);
                    RaisePropertyChanged(LastGamesPropertyName);
                    RaisePropertyChanged(FavoriteGamesPropertyName);
                }
            }
        }

        /// <summary>
        /// In trial mode, each get builds a new collection holding the first
        /// MAX_TRIAL_GAMES_IN_TRIAL_MODE games, so it won't see later additions until GamesTrial is
        /// raised again, which _Games_CollectionChanged does. Outside trial mode, the Games
        /// instance itself is returned.
        /// </summary>
        public ItemObservableCollection<GameViewModel> GamesTrial
        {
            get
            {
                if (App.IsTrial)
                {
                    var result = new ItemObservableCollection<GameViewModel>();
                    foreach (var g in Games.Take(MAX_TRIAL_GAMES_IN_TRIAL_MODE))
                        result.Add(g);
                    return result;
                }
                else
                {
                    return Games;
                }
            }
        }

        /// <summary>
        /// Up to five most recently played games. The list is sorted newest first, games whose
        /// LastPlayedTime is null are dropped, and then the first five are taken. Each get returns
        /// a fresh collection, which is empty when Games is null.
        /// </summary>
        public ObservableCollection<GameViewModel> LastGames
        {
            get
            {
                if (Games != null)
                {
                    var results = Games
                        .OrderByDescending<GameViewModel, DateTime?>(g => g.LastPlayedTime)
                        .Where<GameViewModel>(g => g.LastPlayedTime.HasValue)
                        .Take(5);
                    return new ObservableCollection<GameViewModel>(results);
                }
                else
                {
                    return new ObservableCollection<GameViewModel>();
                }
            }
        }

        /// <summary>
        /// Up to five games with the largest TotalPlayedTick, excluding games with 0 ticks. For
        /// games with 50, 0 and 30 ticks, the result is the game with 50 followed by the one with
        /// 30.
        /// </summary>
        public ObservableCollection<GameViewModel> FavoriteGames
        {
            get
            {
                if (Games != null)
                {
                    var results = Games
                        .OrderByDescending<GameViewModel, long>(g => g.TotalPlayedTick)
                        .Where<GameViewModel>(g => g.TotalPlayedTick > 0)
                        .Take(5);
                    return new ObservableCollection<GameViewModel>(results);
                }
                else
                {
                    return new ObservableCollection<GameViewModel>();
                }
            }
        }

        /// <summary>
        /// A change inside a game, such as its play time, can reorder the last-played and favorite
        /// lists, so both are raised again. The set of games is unchanged, so HasGames and
        /// GamesTrial are left alone.
        /// </summary>
        void _Games_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            RaisePropertyChanged(LastGamesPropertyName);
            RaisePropertyChanged(FavoriteGamesPropertyName);
        }

        /// <summary>
        /// Adding or removing games can change HasGames and every derived list.
        /// </summary>
        void _Games_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(HasGamesPropertyName);
            RaisePropertyChanged(GamesTrialPropertyName);
            RaisePropertyChanged(LastGamesPropertyName);
            RaisePropertyChanged(FavoriteGamesPropertyName);
        }

        public bool HasGames
        {
            get
            {
                return (Games.Count > 0);
            }
        }

        /// <summary>
        /// Navigue dans le SkyDrive.
        /// </summary>
        /// <param name="parent">N'est pas null, on navigue dans les fichiers d'un folder.</param>
        public void NavigateSkyDrive(SkyDriveElementViewModel parent = null, Action<LiveOperationCompletedEventArgs> completed = null)
        {
            // With no parent, the listing starts at the SkyDrive root.
            ExploreSkyDrive(SkyDriveNavigation.Navigate, parent, completed);
        }

        public void GoBackSkyDrive(Action<LiveOperationCompletedEventArgs> completed = null)
        {
            // Starts from the current folder and returns to its cached Parent without a request
            // when one is known.
            ExploreSkyDrive(SkyDriveNavigation.GoBack, this.SelectedSkyDriveFolder, completed);
        }

        public void RefreshSkyDrive(Action<LiveOperationCompletedEventArgs> completed = null)
        {
            ExploreSkyDrive(SkyDriveNavigation.Refresh, SelectedSkyDriveFolder, completed);
        }

        /// <summary>
        /// Builds the REST path for the requested navigation, then issues a single GetAsync with
        /// the target folder element as user state. client_GetCompleted reads that element back,
        /// fills its Children and makes it the selected folder. Some exits start no request: no
        /// session, nothing to refresh, a file given as parent, or GoBack served from the cache or
        /// lacking parent info. On those exits done stays false, and the finally block calls
        /// completed with null, so callers still get one callback.
        /// </summary>
        private void ExploreSkyDrive(SkyDriveNavigation navigation, SkyDriveElementViewModel parent, Action<LiveOperationCompletedEventArgs> completed = null)
        {
            var client = CreateLiveClient();
            var done = false;
            try
            {
                if (client != null)
                {
                    string path = null;
                    switch (navigation)
                    {
                        case SkyDriveNavigation.Refresh:
                            // Refresh builds its path from SelectedSkyDriveFolder, and the parent
                            // argument, which RefreshSkyDrive sets to that same folder, travels on
                            // as the user state.
                            if (this.SelectedSkyDriveFolder != null)
                            {
                                if (!string.IsNullOrWhiteSpace(SelectedSkyDriveFolder.Id))
                                    path = string.Format("{0}/files", SelectedSkyDriveFolder.Id);
                                else
                                    return; // impossible de rafraichir le dossier racine.
                            }
                            else
                            {
                                return;
                            }
                            break;
                        case SkyDriveNavigation.Navigate:
                            if (parent == null)
                            {
                                // Builds an element with Id "me/skydrive" for the root, so the
                                // listing has an element to attach children to and children can
                                // reach it through Parent.
                                path = "me/skydrive/files";
                                parent = new SkyDriveElementViewModel() { 
                                     Name = "Root" ,
                                     Id = "me/skydrive"
                                };
                            }
                            else if (parent.IsFolder)
                            {
                                path = string.Format("{0}/files", parent.Id);
                            }
                            else
                            {
                                return; // on ne navigue pas dans un fichier !
                            }
                            break;
                        case SkyDriveNavigation.GoBack:
                            if (parent == null)
                                parent = this.SelectedSkyDriveFolder;

                            if (parent == null)
                            {
                                return; // pas de parent, impossible de revenir en arrière.
                            }
                            else
                            {
                                // Children listed by client_GetCompleted have Parent set, so going
                                // back from them needs no request; elements built without a Parent
                                // fall back to ParentId.
                                if (parent.Parent != null)
                                {
                                    this.SelectedSkyDriveFolder = parent.Parent;
                                    return;
                                }
                                else if (parent.ParentId != null)
                                {
                                    // The listing goes to a new element for the parent, which then
                                    // becomes the current folder.
                                    path = string.Format("{0}/files", parent.ParentId);
                                    parent = new SkyDriveElementViewModel() { Id = parent.ParentId, IsFolder = true };
                                    break;
                                }
                                else
                                {
                                    return; // on ne sait pas a quel endroit on est, impossible de continuer.
                                }
                            }
                    }

                    EventHandler<LiveOperationCompletedEventArgs> handler = null;
                    // The handler removes itself first so it runs once for this request, and it
                    // updates the folder state before the caller's completed callback sees the
                    // result.
                    handler = (s, e) =>
                    {
                        client.GetCompleted -= handler;
                        client_GetCompleted(s, e);

                        // je raise mon event.
                        if (completed != null)
                            completed(e);
                    };
                    client.GetCompleted += handler;
                    // Set before GetAsync so the finally block doesn't also report completion for
                    // a request that has been started.
                    done = true;
                    client.GetAsync(path, parent);
                }
            }
            finally
            {
                if (!done && completed != null)
                {
                    // je raise mon event en tant que complété.
                    completed(null);
                }
            }
        }

        // le download.
        public void DownloadSkyDriveFile(SkyDriveElementViewModel file, Action<LiveDownloadProgressChangedEventArgs> progress = null, Action<LiveDownloadCompletedEventArgs> completed = null)
        {
            // The IsDownloading flag stops a second call from starting a parallel download of the
            // same element. It is cleared in the completion handler's finally block, or in the
            // catch below if setup throws.
            if (file.IsDownloading)
                return;

            file.IsDownloading = true;

            try
            {
                var client = CreateLiveClient();
                if (client != null)
                {
                    EventHandler<LiveDownloadCompletedEventArgs> handlerCompleted = null;
                    EventHandler<LiveDownloadProgressChangedEventArgs> handlerProgress = null;

                    // The element comes back through UserState as the same file object passed to
                    // DownloadAsync. On success, the handlers are detached, progress is set to
                    // 100, the stream becomes a game, and the element is added to
                    // DownloadedSkyDriveFiles. On error, a message box shows the error text. A
                    // cancellation only reaches the caller's callback.
                    handlerCompleted = (s, args) =>
                    {
                        var fileDownloaded = args.UserState as SkyDriveElementViewModel;
                        try
                        {
                            if (args.Error == null && !args.Cancelled)
                            {
                                client.DownloadCompleted -= handlerCompleted;
                                client.DownloadProgressChanged -= handlerProgress;
                                fileDownloaded.ProgressionPercent = 100;
                                var game = CreateGameViewModelFromStream(file.Name, args.Result);
                                fileDownloaded.Game = game;
                                this.DownloadedSkyDriveFiles.Add(fileDownloaded);
                            }
                            else if (args.Error != null)
                            {
                                MessageBox.Show(string.Format("error during the download of {0}\n", fileDownloaded.Name) + args.Error.Message);
                            }

                            if (completed != null)
                                completed(args);
                        }
                        finally
                        {
                            fileDownloaded.IsDownloading = false;
                        }
                    };
                    handlerProgress = (s, args) =>
                    {
                        // Every progress event updates the percentage; the handler detaches when
                        // the download completes.
                        file.ProgressionPercent = (int)args.ProgressPercentage;

                        if (progress != null)
                            progress(args);
                    };

                    client.DownloadCompleted += handlerCompleted;
                    client.DownloadProgressChanged += handlerProgress;

                    // The content URL is the element Id followed by "/content"; the file element
                    // goes along as user state for the completion handler.
                    client.DownloadAsync(string.Format("{0}/content", file.Id), file);
                }
            }
            catch 
            {
                file.IsDownloading = false;
            }
        }

        /// <summary>
        /// Saves the stream to Downloads/&lt;filename&gt;, disposing it, and then lets CreateGame
        /// identify and file it. The directories are ensured first because the save writes into
        /// Downloads.
        /// </summary>
        private GameViewModel CreateGameViewModelFromStream(string filename, Stream stream)
        {
            var isoFilename = "Downloads/" + filename;
            EnsureAllDirectoriesExist();
            using (var res = stream)
            {                
                IsolatedStorageHelper.SaveFile(isoFilename, res);
            }
            var g = this.CreateGame(isoFilename);
            return g;
        }

        /// <summary>
        /// Only relative URIs are accepted, as Application.GetResourceStream reads from the app
        /// package; an absolute URI throws before anything is read. A relative URI ending in
        /// "Demo.sms" is copied to "Downloads/Demo.sms" before import.
        /// </summary>
        public GameViewModel CreateGameFromResource(Uri uri)
        {
            if (uri.IsAbsoluteUri == true)
                throw new Exception("Seul les resources sont autorisés !");

            var res = Application.GetResourceStream(uri);
            var isoFilename = "Downloads/" + Path.GetFileName(uri.ToString());
            EnsureAllDirectoriesExist();
            using (res.Stream)
            {
                IsolatedStorageHelper.SaveFile(isoFilename, res.Stream);
            }
            return this.CreateGame(isoFilename);
        }

        /// <summary>
        /// Identifies a downloaded file by the id CogWheel computes from its contents. A new id
        /// moves the file to Games/&lt;id&gt;&lt;ext&gt; and records a Game with slot 0 and the
        /// file's base name. An id already in Games moves the file over that game's stored file
        /// instead. For example, "Downloads/Sonic.sms" gives extension ".sms", name "Sonic" and
        /// path "Games/&lt;id&gt;.sms". The finally block deletes the temporary path on every exit.
        /// </summary>
        public GameViewModel CreateGame(string fullFilenameDownloaded)
        {
            GameViewModel game = null;
            try
            {
                string id = null;
                var ext = Path.GetExtension(fullFilenameDownloaded);
                using (var stream = IsolatedStorageHelper.OpenFile(fullFilenameDownloaded, FileMode.OpenOrCreate))
                {
                    id = CogWheel.CogWheel.GetUniqueIdFromStream(stream);
                }

                // A null id returns no game; the finally block below still removes the temporary
                // file.
                if (id == null)
                    return null;

                game = FindGameViewModelById(id);
                if (game == null)
                {
                    EnsureAllDirectoriesExist();
                    IsolatedStorageHelper.Move(fullFilenameDownloaded, "Games/" + id + ext);

                    var g = new Game();
                    g.Id = id;
                    g.Extension = ext;
                    g.Name = Path.GetFileNameWithoutExtension(fullFilenameDownloaded);
                    g.Slot = 0;
                    MainDataContext.AddGame(g);

                    // The record is stored even when Games isn't loaded; in that case no view
                    // model is built and null is returned.
                    if (Games != null)
                    {
                        game = new GameViewModel(g);
                        Games.Add(game);
                    }
                }
                else
                {
                    IsolatedStorageHelper.Move(fullFilenameDownloaded, game.IsoStoreFullFilenameToGame);
                }
            }
            finally
            {
                // on supprime le fichier temporaire.
                IsolatedStorageHelper.DeleteFile(fullFilenameDownloaded);
            }

            return game;
        }

        /// <summary>
        /// Removes the database record and every file under Games/ and States/ whose name starts
        /// with the game's id, joining each name back to its folder before deleting. It then
        /// removes the game from Games, clears the selection if it pointed to this game, and unpins
        /// any tile along with its screenshot.
        /// </summary>
        public void DeleteGame(GameViewModel game)
        {
            if (game == null)
                return;

            MainDataContext.DeleteGame(game.Id);
            var files = IsolatedStorageHelper.GetFiles("Games/" + game.Id + "*");
            foreach (var file in files)
                IsolatedStorageHelper.DeleteFile("Games/" + file);

            var filesstate = IsolatedStorageHelper.GetFiles("States/" + game.Id + "*");
            foreach (var file in filesstate)
                IsolatedStorageHelper.DeleteFile("States/" + file);
            
            Games.Remove(game);
            if (SelectedGame == game)
                SelectedGame = null;

            DeleteTile(game);
        }
                         
        /// <summary>
        /// Acts on SelectedGame, which must not be null; the tile is refreshed afterwards so its
        /// image and back text match the slot state.
        /// </summary>
        public void DeleteSlot()
        {
            GameViewModel game = this.SelectedGame;
            game.DeleteSlot();

            // on force la mise a jour du Live Tile
            UpdateTile(game);
        }

        /// <summary>
        /// Acts on SelectedGame, which must not be null; the copy itself is done by GameViewModel.
        /// </summary>
        public void CopySlot(int slot)
        {
            GameViewModel game = this.SelectedGame;
            game.CopySlot(slot);
        }

        /// <summary>
        /// Linear search by Id through the downloaded SkyDrive elements; returns null when none
        /// matches.
        /// </summary>
        public SkyDriveElementViewModel FindSkyDriveFileById(string id)
        {
            foreach (var f in this.DownloadedSkyDriveFiles)
            {
                if (f.Id == id)
                    return f;
            }
            return null;
        }

        /// <summary>
        /// Linear search that returns null when Games isn't loaded or no game has this id;
        /// CreateGame uses it to detect games already imported.
        /// </summary>
        public GameViewModel FindGameViewModelById(string id)
        {
            if (Games == null)
                return null;

            foreach (var g in Games)
            {
                if (g.Id == id)
                    return g;
            }
            return null;
        }

        public const string DownloadedSkyDriveFilesPropertyName = "DownloadedSkyDriveFiles";
        private ObservableCollection<SkyDriveElementViewModel> _DownloadedSkyDriveFiles = new ObservableCollection<SkyDriveElementViewModel>();
        public ObservableCollection<SkyDriveElementViewModel> DownloadedSkyDriveFiles
        {
            get
            {
                return _DownloadedSkyDriveFiles;
            }
            set
            {
                if (_DownloadedSkyDriveFiles != value)
                {
                    _DownloadedSkyDriveFiles = value;
                    RaisePropertyChanged(DownloadedSkyDriveFilesPropertyName);
                }
            }
        }
    
        /// <summary>
        /// Turns a successful listing into children of the folder passed as user state. Folders and
        /// albums are kept, and other items only when their Extension is exactly ".sms" or ".gg".
        /// Each child gets that folder as Parent, which lets GoBack return without a request. The
        /// folder's Children are replaced and it becomes the selected folder. A cancelled or failed
        /// call, or a result without "data", changes nothing.
        /// </summary>
        void client_GetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                var foldersParent = e.UserState as SkyDriveElementViewModel;
                var children = new ObservableCollection<SkyDriveElementViewModel>();
            
                if (e.Result.ContainsKey("data"))
                {
                    var datas = (System.Collections.Generic.List<object>)e.Result["data"];
                    foreach (var data in datas)
                    {
                        var val = (System.Collections.Generic.IDictionary<string, object>)data;
                        var item = new SkyDriveElementViewModel();
                        item.Name = (string)val["name"];
                        item.Id = (string)val["id"];
                        var type = (string)val["type"];
                        item.IsFolder = type == "folder" || type == "album";
                        item.Parent = foldersParent;

                        if (item.IsFolder)
                        {
                            children.Add(item);                            
                        }
                        else if (item.Extension == ".sms" || item.Extension == ".gg")
                        {
                            children.Add(item);
                        }
                    }

                    foldersParent.Children = children;
                    this.SelectedSkyDriveFolder = foldersParent;
                }
            }
        }

        public const string VersionPropertyName = "Version";
        private string _Version;
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    RaisePropertyChanged(VersionPropertyName);
                }
            }
        }

        /// <summary>
        /// Builds view models for every stored record into a list, then adds them to the new
        /// collection in one AddRange call; returns an empty collection when the data context
        /// returns null.
        /// </summary>
        public ItemObservableCollection<GameViewModel> LoadGames()
        {
            var datas = MainDataContext.LoadGames();
            var games = new ItemObservableCollection<GameViewModel>();
            if (datas != null)
            {
                var coll = new List<GameViewModel>(100);
                foreach (var db in datas)
                    coll.Add(new GameViewModel(db));
                games.AddRange(coll);
            }
            return games;
        }
        
        /// <summary>
        /// Reads one stored record and returns null when the id is unknown; the view model is a new
        /// instance, separate from any in Games.
        /// </summary>
        public GameViewModel ReadGame(string id)
        {
            var game = MainDataContext.ReadGame(id);
            return game != null ? new GameViewModel(game) : null;
        }

        /// <summary>
        /// Persists the game's name, slot, play-time fields and cheat settings under its id.
        /// </summary>
        public void WriteGame(GameViewModel game)
        {
            MainDataContext.WriteGame(game.Id, game.Name, game.Slot, game.LastPlayedTime,
                game.TotalPlayedTick, game.IsCheatActivated,
                game.CheatCode0, game.CheatCode1, game.CheatCode2);
        }

        /// <summary>
        /// The "Games" directory name comes from GamesPropertyName, the same text used as the
        /// "Games/" prefix in CreateGame and DeleteGame, so changing that constant moves the
        /// storage folder.
        /// </summary>
        public static void EnsureAllDirectoriesExist()
        {
            IsolatedStorageHelper.EnsureDirectoryExists(MainViewModel.GamesPropertyName);
            IsolatedStorageHelper.EnsureDirectoryExists("States");
            IsolatedStorageHelper.EnsureDirectoryExists("Datas");
            IsolatedStorageHelper.EnsureDirectoryExists("Downloads");
        }

        /// <summary>
        /// Finds a pinned tile by looking for "Id=&lt;game id&gt;" within its navigation URI, the
        /// query string that CreateTile builds.
        /// </summary>
        public ShellTile TileExists(GameViewModel game)
        {            
            var queryString = "Id=" + game.Id;
            return ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains(queryString));
        }

        /// <summary>
        /// Does nothing if a tile is already pinned. The background is the saved slot screenshot
        /// when one exists, and an empty relative URI otherwise.
        /// </summary>
        public void CreateTile(GameViewModel game)
        {
            var queryString = "Id=" + game.Id;            
            var tile = TileExists(game);
            if (tile !=  null)
            {
                return;
            }
            
            Uri uriBgImage;
            string isoFilename = CreateTileImage(game);

            if (isoFilename != null)
            {
                uriBgImage = new Uri("isostore:/" + isoFilename, UriKind.Absolute);
            }
            else
            {
                uriBgImage = new Uri(string.Empty, UriKind.Relative);
            }

            StandardTileData newTileData = new StandardTileData
            {
                BackgroundImage = uriBgImage,
                Title = game.Name,
                BackContent = this.GetBackContentTile(game)
            };

            // Create the tile and pin it to Start. This will cause a navigation to Start and a deactivation of our application.
            ShellTile.Create(new Uri("/GamePage.xaml?" + queryString, UriKind.Relative), newTileData);
        }

        /// <summary>
        /// Builds a 173x173 JPEG from the current slot's state image. The image is resized to
        /// 173x129, and since both bitmaps are 173 pixels wide, the first 173*129 = 22317 pixels
        /// fill the top 129 rows, leaving the bottom 44 rows black. The result is saved at quality
        /// 80 to the game's tile screenshot path, which is returned; the method returns null when
        /// the slot has no image.
        /// </summary>
        private string CreateTileImage(GameViewModel game)
        {
            BitmapSource bitmapImage = game.GetImageStateSource(game.Slot);
            if (bitmapImage == null)
                return null;

            var imgOriginal = new WriteableBitmap(bitmapImage);
            var imgResized = imgOriginal.Resize(173, 129, WriteableBitmapExtensions.Interpolation.Bilinear);
            var imgFinal = new WriteableBitmap(173, 173);
            imgFinal.Clear(Colors.Black);
            for (int i = 0; i < imgResized.PixelWidth * imgResized.PixelHeight; i++)
                imgFinal.Pixels[i] = imgResized.Pixels[i];

            using (MemoryStream mem = new MemoryStream())
            {
                imgFinal.SaveJpeg(mem, imgFinal.PixelWidth, imgFinal.PixelHeight, 0, 80);
                IsolatedStorageHelper.SaveFile(game.IsoStoreFullFilenameToTileScreenshot, mem);
            }

            return game.IsoStoreFullFilenameToTileScreenshot;
        }

        /// <summary>
        /// Unpins the tile when one is pinned, and deletes the screenshot file either way.
        /// </summary>
        public void DeleteTile(GameViewModel game)
        {
            var tile = TileExists(game);
            if (tile != null)
            {
                tile.Delete();
            }

            IsolatedStorageHelper.DeleteFile(game.IsoStoreFullFilenameToTileScreenshot);
        }

        /// <summary>
        /// Only pinned tiles are updated, and the screenshot is regenerated from the current slot
        /// first.
        /// </summary>
        public void UpdateTile(GameViewModel game)
        {
            var tile = TileExists(game);
            if (tile != null)
            {
                Uri uriBgImage;
                string isoFilename = CreateTileImage(game);
                if (isoFilename != null)
                {
                    uriBgImage = new Uri("isostore:/" + isoFilename, UriKind.Absolute);
                }
                else
                {
                    uriBgImage = new Uri(string.Empty, UriKind.Relative);
                }

                StandardTileData newTileData = new StandardTileData
                {
                    BackgroundImage = uriBgImage,
                    Title = game.Name,
                    BackContent = this.GetBackContentTile(game)
                };

                tile.Update(newTileData);
            }
        }

        /// <summary>
        /// Three lines: last played, total played, and then for example "Slot 2" for slot 2.
        /// </summary>
        private string GetBackContentTile(GameViewModel game)
        {
            return game.LastPlayedTimeString + "\n" + game.TotalPlayedString + "\nSlot " + game.Slot;
        }

        public void DownloadUriFile(Uri uri, Action<System.Net.OpenReadCompletedEventArgs> completed = null)
        {
            var extFile = System.IO.Path.GetExtension(uri.OriginalString);
            if (!string.IsNullOrWhiteSpace(extFile))
            {
                var index = extFile.IndexOf("?");
                if (index > 0)
                {
                    extFile = extFile.Substring(0, index);
                }
            }

            var exception = new Exception("Only .sms and.gg extensions are allowed !");
            if (string.IsNullOrWhiteSpace(extFile))
            {
                throw exception;
            }

            extFile = extFile.ToLower();
            if (extFile != ".gg" && extFile != ".sms")
            {
                throw exception;
            }

            // Each call creates a new WebClient whose handler unhooks itself on completion. The
            // stream is saved and imported only on success, while completed is called on every
            // completion, including errors and cancellation.
            var client = new WebClient();
            OpenReadCompletedEventHandler openReadCompleted = null;
            openReadCompleted = (s, e) =>
            {
                var webClient = s as WebClient;
                webClient.OpenReadCompleted -= openReadCompleted;
                if (e.Error == null && !e.Cancelled)
                {                    
                    // The file keeps the name from the URI as typed, without its query string.
                    var filename = System.IO.Path.GetFileName(uri.OriginalString.Split('?')[0]);
                    CreateGameViewModelFromStream(filename, e.Result);
                }

                if (completed != null)
                    completed(e);
            };
            client.OpenReadCompleted += openReadCompleted;
            client.OpenReadAsync(uri, uri);
        }

        /// <summary>
        /// Maps the last game stored by the data context to its instance in Games, returning the
        /// loaded view model rather than a new one; returns null when there is none or Games
        /// doesn't hold it.
        /// </summary>
        public GameViewModel ReadSelectedGame()
        {
            var game = MainDataContext.ReadLastGame();
            if (game != null)
                return FindGameViewModelById(game.Id);
            else
                return null;
        }
    }
}
