/*
 * Wraps a Game model for data binding, copying its fields into properties whose setters notify
 * listeners through the inherited RaisePropertyChanged. Slot picks the current save slot, and the
 * state file and screenshot paths in isolated storage are built from Id and a slot number.
 * Changing Slot re-raises the IsSlot0–IsSlot2 flags and clears the cached screenshot for the
 * current slot so bindings reload it. Screenshots and the tile image are read from isolated
 * storage through IsolatedStorageHelper when first read, while the two console icons are static
 * and shared by every instance.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using BelteZo.Tools;
using SonicJewels.Models;
namespace SonicJewels.ViewModels
{
    /// <summary>
    /// View model for Game model
    /// </summary>
    public class GameViewModel : ViewModel
    {
        #region constructor

        /// <summary>
        /// All fields keep their defaults: strings are null, Slot is 0, LastPlayedTime is null and
        /// TotalPlayedTick is 0.
        /// </summary>
        public GameViewModel()
        {
        }


        /// <summary>
        /// game must not be null, since every line reads from it. Each assignment goes through a
        /// property setter, so listeners already attached get a change notification for every field
        /// that differs from its default.
        /// </summary>
        public GameViewModel(Game game)
        {
            Name = game.Name;
            Id = game.Id;
            // Id is assigned before Slot because the Slot setter calls RefreshImageStateSource,
            // and any image reread it triggers builds paths from Id. If the game's slot is 0 the
            // setter sees no change and refreshes nothing.
            Slot = game.Slot;
            Extension = game.Extension;

            LastPlayedTime = game.LastPlayedTime;
            TotalPlayedTick = game.TotalPlayedTick;
            IsCheatActivated = game.IsCheatActivated;
            CheatCode0 = game.CheatCode0;
            CheatCode1 = game.CheatCode1;
            CheatCode2 = game.CheatCode2;
        }

        #endregion constructor


        #region Property - dirty

        /// <summary>
        /// The <see cref="CheatCode2" /> property's name.
        /// </summary>
        public const string CheatCode2PropertyName = "CheatCode2";

        private string _CheatCode2;

        /// <summary>
        /// Sets and gets the CheatCode2 property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string CheatCode2
        {
            get { return _CheatCode2; }

            set
            {
                // String inequality compares contents, so assigning an equal string, or null over
                // null, raises no event.
                if (_CheatCode2 != value)
                {
                    _CheatCode2 = value;
                    RaisePropertyChanged(CheatCode2PropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="CheatCode1" /> property's name.
        /// </summary>
        public const string CheatCode1PropertyName = "CheatCode1";

        private string _CheatCode1;

        /// <summary>
        /// Sets and gets the CheatCode1 property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string CheatCode1
        {
            get { return _CheatCode1; }

            set
            {
                if (_CheatCode1 != value)
                {
                    _CheatCode1 = value;
                    RaisePropertyChanged(CheatCode1PropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="CheatCode0" /> property's name.
        /// </summary>
        public const string CheatCode0PropertyName = "CheatCode0";

        private string _CheatCode0;

        /// <summary>
        /// Sets and gets the CheatCode0 property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string CheatCode0
        {
            get { return _CheatCode0; }

            set
            {
                if (_CheatCode0 != value)
                {
                    _CheatCode0 = value;
                    RaisePropertyChanged(CheatCode0PropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="IsCheatActivated" /> property's name.
        /// </summary>
        public const string IsCheatActivatedPropertyName = "IsCheatActivated";

        private bool _IsCheatActivated;

        /// <summary>
        /// Sets and gets the IsCheatActivated property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCheatActivated
        {
            get { return _IsCheatActivated; }

            set
            {
                if (_IsCheatActivated != value)
                {
                    _IsCheatActivated = value;
                    RaisePropertyChanged(IsCheatActivatedPropertyName);
                }
            }
        }


        /// <summary>
        /// The <see cref="Extension" /> property's name.
        /// </summary>
        public const string ExtensionPropertyName = "Extension";

        private string _Extension;

        /// <summary>
        /// Sets and gets the Extension property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Extension
        {
            get { return _Extension; }

            set
            {
                if (_Extension != value)
                {
                    _Extension = value;
                    RaisePropertyChanged(ExtensionPropertyName);
                }
            }
        }



        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        private string _Name;

        /// <summary>
        /// Sets and gets the Name property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Name
        {
            get { return _Name; }

            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged(NamePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Id" /> property's name.
        /// </summary>
        public const string IdPropertyName = "Id";

        private string _Id;

        /// <summary>
        /// Sets and gets the Id property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Id
        {
            get { return _Id; }

            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    RaisePropertyChanged(IdPropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="Slot" /> property's name.
        /// </summary>
        public const string SlotPropertyName = "Slot";

        private int _Slot;

        /// <summary>
        /// Sets and gets the Slot property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int Slot
        {
            get { return _Slot; }

            set
            {
                // IsSlot0–IsSlot2 are computed from Slot and have no setter-driven state of their
                // own, so they must be re-raised here for radio-style bindings to update.
                // RefreshImageStateSource then drops the screenshot cached for the old slot;
                // without it ImageStateSource would keep showing the previous slot's picture.
                if (_Slot != value)
                {
                    _Slot = value;
                    RaisePropertyChanged(SlotPropertyName);
                    RaisePropertyChanged(IsSlot0PropertyName);
                    RaisePropertyChanged(IsSlot1PropertyName);
                    RaisePropertyChanged(IsSlot2PropertyName);
                    RefreshImageStateSource();
                }
            }
        }


        /// <summary>
        /// Removes the current slot's state and screenshot, then clears the cached image. Any
        /// binding that rereads ImageStateSource then finds no file and gets null.
        /// </summary>
        public void DeleteSlot()
        {
            //remove state
            IsolatedStorageHelper.DeleteFile(IsoStoreFullFilenameToState);
            //remove screenshot
            IsolatedStorageHelper.DeleteFile(IsoStoreFullFilenameToScreenshot);

            // update image
            RefreshImageStateSource();
        }

        /// <summary>
        /// Copies the current slot's state and screenshot to the paths of the target slot. Only the
        /// target slot's image property is announced, with its name built from the number: slot 2
        /// gives "ImageState2Source", which matches a declared property only for 0 to 2. The
        /// current slot's cache is left alone because its files are unchanged. Passing the current
        /// Slot makes source and destination the same path.
        /// </summary>
        public void CopySlot(int slot)
        {
            //copy state
            IsolatedStorageHelper.Copy(IsoStoreFullFilenameToState, GetIsoStoreFullFilenameToState(slot));
            //copy screenshot
            IsolatedStorageHelper.Copy(IsoStoreFullFilenameToScreenshot, GetIsoStoreFullFilenameToScreenshot(slot));

            //update image
            RaisePropertyChanged("ImageState" + slot + "Source");
        }


        public DateTime? LastPlayedTime
        {
            get
            {
                return _LastPlayedTime;
            }
            set
            {
                if (_LastPlayedTime != value)
                {
                    // LastPlayedTimeString is derived from this value, so its change is announced
                    // too.
                    _LastPlayedTime = value;
                    RaisePropertyChanged(LastPlayedTimePropertyName);
                    RaisePropertyChanged(LastPlayedTimeStringPropertyName);
                }
            }
        }
        DateTime? _LastPlayedTime = null;
        public string LastPlayedTimeString
        {
            get
            {
                if (LastPlayedTime.HasValue)
                {
                    // Both parts use the current culture's short date and time patterns, joined by
                    // a space.
                    return LastPlayedTime.Value.ToShortDateString() + " " + LastPlayedTime.Value.ToShortTimeString();
                }
                else
                {
                    // A null LastPlayedTime, the default, shows as this fixed text.
                    return "never played";
                }
            }
        }

        public long TotalPlayedTick
        {
            get
            {
                return _TotalPlayedTick;
            }
            set
            {
                if (_TotalPlayedTick != value)
                {
                    _TotalPlayedTick = value;
                    RaisePropertyChanged(TotalPlayedTickPropertyName);
                    // TotalPlayedString is computed from the tick count, so it is announced
                    // alongside it.
                    RaisePropertyChanged(TotalPlayedStringPropertyName);
                }
            }
        }
        public string TotalPlayedString
        {
            get
            {
                // TimeSpan ticks are 100 ns units, so one hour is 36,000,000,000 ticks. The hours
                // count whole days too: 25 hours of play (900,000,000,000 ticks) prints "25:00:00".
                TimeSpan ts = new TimeSpan(TotalPlayedTick);
                // The (int) cast drops the fractional hour and "00" pads to at least two digits,
                // while mm and ss are the TimeSpan's minute and second parts. 307 seconds
                // (3,070,000,000 ticks) prints "00:05:07", and 100 or more hours prints three hour
                // digits.
                return ((int)ts.TotalHours).ToString("00") + ts.ToString(@"\:mm\:ss");
            }
        }

        public string IsoStoreFullFilenameToGame
        {
            // The game file sits beside the slot screenshots in "Games/". Id "X" with Extension
            // ".gg" gives "Games/X.gg", and a null Extension adds nothing.
            get { return "Games/" + this.Id + this.Extension; }
        }


        public string IsoStoreFullFilenameToState
        {
            get
            {
                // Follows the current Slot, so the path changes whenever Slot does.
                return GetIsoStoreFullFilenameToState(this.Slot);
            }
        }


        /// <summary>
        /// refresh the images of the current state slot
        /// </summary>
        public void RefreshImageStateSource()
        {
            // The cache is cleared before the notification, so a binding that rereads
            // ImageStateSource during the event loads the file for the current Slot instead of the
            // old bitmap.
            _ImageStateSource = null;
            RaisePropertyChanged(ImageStateSourcePropertyName);
    
            // The matching per-slot property is raised too. A Slot outside 0 to 2 gets only the
            // ImageStateSource notification.
            switch (Slot)
            {
                case 0:
                    RaisePropertyChanged(ImageState0SourcePropertyName);
                    break;
                case 1:
                    RaisePropertyChanged(ImageState1SourcePropertyName);
                    break;
                case 2:
                    RaisePropertyChanged(ImageState2SourcePropertyName);
                    break;
            }
        }


        private BitmapSource _ImageStateSource;
        public BitmapSource ImageStateSource
        {
            get
            {
                // Loaded on first read only. A missing file returns null, which leaves the cache
                // empty, so each later read checks storage again until a screenshot exists.
                if (_ImageStateSource == null)
                {
                    _ImageStateSource = GetImageStateSource(Slot);
                }
                return _ImageStateSource;
            }
        }
        public BitmapSource ImageTileSource
        {
            get
            {
                // Same lazy pattern as ImageStateSource, but the path depends only on Id, so one
                // tile image serves all slots.
                if (_ImageTileSource == null)
                {
                    _ImageTileSource = GetImageTileSource();
                }
                return _ImageTileSource;
            }
        }
        private BitmapSource _ImageTileSource;
        private BitmapSource GetImageTileSource()
        {
            string filename = IsoStoreFullFilenameToTileScreenshot;

            // A missing file gives null. A file that exists but fails to decode has its exception
            // swallowed, so the caller gets a BitmapImage with no picture rather than null.
            if (filename != null && IsolatedStorageHelper.FileExists(filename))
            {
                BitmapImage imageTileSource = new BitmapImage();
                using (Stream stream = IsolatedStorageHelper.OpenFile(filename, FileMode.Open))
                {
                    try
                    {
                        imageTileSource.SetSource(stream);
                    }
                    catch
                    {
                    }
                }
                return imageTileSource;
            }
            else
            {
                return null;
            }
        }

        public BitmapSource ImageConsoleSource
        {
            get
            {
                // Matching is exact and case-sensitive, so ".GG" or an empty extension yields
                // null.
                switch (Extension)
                {
                    case ".gg":
                        return ImageGameGearSource;
                    case ".sms":
                        return ImageSegaMasterSystemSource;
                    default:
                        return null;
                }
            }
        }
        public string ImageConsoleSourceUriString
        {
            get
            {
                // Gives the same pack URIs as the static icons below, for consumers that need a
                // URI string instead of a loaded bitmap.
                switch (Extension)
                {
                    case ".gg":
                        return "/SonicJewels;component/Images/Others/GameGear48.png";
                    case ".sms":
                        return "/SonicJewels;component/Images/Others/Sms48.png";
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Static, so one bitmap per console is created on the first read from any instance and
        /// reused by all later ones.
        /// </summary>
        private static BitmapSource _ImageGameGearSource;
        public static BitmapSource ImageGameGearSource
        {
            get
            {
                if (_ImageGameGearSource == null)
                {
                    // CreateOptions None replaces the delayed-creation default, so the image is
                    // created at once instead of on first display.
                    _ImageGameGearSource = new BitmapImage(new Uri("/SonicJewels;component/Images/Others/GameGear48.png", UriKind.Relative))
                    {
                        CreateOptions = BitmapCreateOptions.None
                    };
                }
                return _ImageGameGearSource;
            }
        }
        private static BitmapSource _ImageSegaMasterSystemSource;
        public static BitmapSource ImageSegaMasterSystemSource
        {
            get
            {
                if (_ImageSegaMasterSystemSource == null)
                {
                    _ImageSegaMasterSystemSource = new BitmapImage(new Uri("/SonicJewels;component/Images/Others/Sms48.png", UriKind.Relative))
                    {
                        CreateOptions = BitmapCreateOptions.None
                    };
                }
                return _ImageSegaMasterSystemSource;
            }
        }

        /// <summary>
        /// No cache here: every read opens the slot's screenshot and decodes it again, unlike
        /// ImageStateSource.
        /// </summary>
        public BitmapSource ImageState0Source
        {
            get
            {
                return GetImageStateSource(0);
            }
        }


        public BitmapSource ImageState1Source
        {
            get
            {
                return GetImageStateSource(1);
            }
        }


        public BitmapSource ImageState2Source
        {
            get
            {
                return GetImageStateSource(2);
            }
        }

        /// <summary>
        /// Shared loader for the cached current-slot image and the three fixed-slot properties. It
        /// returns null when no screenshot exists for the slot. A file that fails to decode still
        /// returns an empty BitmapImage.
        /// </summary>
        public BitmapSource GetImageStateSource(int slot)
        {
            string filename = GetIsoStoreFullFilenameToScreenshot(slot);

            if (filename != null && IsolatedStorageHelper.FileExists(filename))
            {
                BitmapImage imageStateSource = new BitmapImage();
                using (Stream stream = IsolatedStorageHelper.OpenFile(filename, FileMode.Open))
                {
                    try
                    {
                        imageStateSource.SetSource(stream);
                    }
                    catch
                    {
                    }
                }
                return imageStateSource;
            }
            else
            {
                return null;
            }
        }
        public string IsoStoreFullFilenameToScreenshot
        {
            get
            {
                return GetIsoStoreFullFilenameToScreenshot(Slot);
            }
        }
        public string GetIsoStoreFullFilenameToScreenshot(int slot)
        {
            // Id "X" and slot 1 give "Games/X-1.jpg". A null Id is concatenated as empty, giving
            // "Games/-1.jpg".
            return "Games/" + Id + "-" + slot + ".jpg";
        }

        public string GetIsoStoreFullFilenameToState(int slot)
        {
            // Same naming scheme as the screenshot in a separate folder: Id "X" and slot 1 give
            // "States/X-1.sav".
            return "States/" + Id + "-" + slot + ".sav";
        }

        public string IsoStoreFullFilenameToTileScreenshot
        {
            // One tile image per game, independent of Slot: Id "X" gives
            // "Shared/ShellContent/X.jpg".
            get { return "Shared/ShellContent/" + this.Id + ".jpg"; }
        }

        #endregion Property - dirty

        #region property not dirty

        public bool IsSlot0
        {
            get
            {
                return Slot == 0;
            }
            set
            {
                // Only setting true acts, because a radio-style group clears the old button by
                // writing false to it. Ignoring false leaves Slot to be changed by whichever
                // IsSlotN is set true. The Slot setter already raises this name, so the extra
                // raise repeats that notification.
                if (value && Slot != 0)
                {
                    Slot = 0;
                    RaisePropertyChanged(IsSlot0PropertyName);
                }
            }
        }
        public bool IsSlot1
        {
            get
            {
                return Slot == 1;
            }
            set
            {
                if (value && Slot != 1)
                {
                    Slot = 1;
                    RaisePropertyChanged(IsSlot1PropertyName);
                }
            }
        }
        public bool IsSlot2
        {
            get
            {
                return Slot == 2;
            }
            set
            {
                if (value && Slot != 2)
                {
                    Slot = 2;
                    RaisePropertyChanged(IsSlot2PropertyName);
                }
            }
        }
        #endregion property not dirty

        #region ToString()

        public override string ToString()
        {
            // Returns null when Name was never set.
            return Name;
        }

        #endregion ToString()

        #region property not dirty no serialized

        public string ConsoleName
        {
            get
            {
                // Uses the same exact, case-sensitive extension matching as ImageConsoleSource,
                // with a text fallback instead of null.
                switch (Extension)
                {
                    case ".gg":
                        return "GameGear";
                    case ".sms":
                        return "Sega Master System";
                    default:
                        return "unknown console";
                }
            }
        }

        public string CheckSum32
        {
            get
            {
                string id = Id;

                // Takes the text before the first "-" in Id: "AB12-7" gives "AB12". A blank Id, an
                // Id without a dash, or one starting with a dash falls through to the default.
                if (!String.IsNullOrWhiteSpace(id))
                {
                    int i = id.IndexOf("-");
                    if (i > 0)
                    {
                        return id.Substring(0, i);
                    }
                }
                // Formatting 0 as eight uppercase hex digits gives "00000000".
                return string.Format("{0:X8}", 0);
            }
        }


        /// <summary>
        /// The <see cref="TotalPlayedTick" /> property's name.
        /// </summary>
        public const string TotalPlayedTickPropertyName = "TotalPlayedTick";

        /// <summary>
        /// Starting at 0 makes TotalPlayedString read "00:00:00" until a value is assigned.
        /// </summary>
        private long _TotalPlayedTick = 0;

        /// <summary>
        /// The <see cref="TotalPlayedString" /> property's name.
        /// </summary>
        public const string TotalPlayedStringPropertyName = "TotalPlayedString";

        /// <summary>
        /// The <see cref="LastPlayedTime" /> property's name.
        /// </summary>
        public const string LastPlayedTimePropertyName = "LastPlayedTime";

        /// <summary>
        /// The <see cref="LastPlayedTimeString" /> property's name.
        /// </summary>
        public const string LastPlayedTimeStringPropertyName = "LastPlayedTimeString";

        /// <summary>
        /// The <see cref="IsSlot0" /> property's name.
        /// </summary>
        public const string IsSlot0PropertyName = "IsSlot0";

        /// <summary>
        /// The <see cref="IsSlot1" /> property's name.
        /// </summary>
        public const string IsSlot1PropertyName = "IsSlot1";

        /// <summary>
        /// The <see cref="IsSlot2" /> property's name.
        /// </summary>
        public const string IsSlot2PropertyName = "IsSlot2";

        /// <summary>
        /// The <see cref="ImageStateSource" /> property's name.
        /// </summary>
        public const string ImageStateSourcePropertyName = "ImageStateSource";

        /// <summary>
        /// The <see cref="ImageTileSource" /> property's name.
        /// </summary>
        public const string ImageTileSourcePropertyName = "ImageTileSource";

        /// <summary>
        /// The <see cref="ImageConsoleSource" /> property's name.
        /// </summary>
        public const string ImageConsoleSourcePropertyName = "ImageConsoleSource";

        /// <summary>
        /// The <see cref="ImageState0Source" /> property's name.
        /// </summary>
        public const string ImageState0SourcePropertyName = "ImageState0Source";

        /// <summary>
        /// The <see cref="ImageState1Source" /> property's name.
        /// </summary>
        public const string ImageState1SourcePropertyName = "ImageState1Source";

        /// <summary>
        /// The <see cref="ImageState2Source" /> property's name.
        /// </summary>
        public const string ImageState2SourcePropertyName = "ImageState2Source";

        #endregion property not dirty no serialized

    }
}
