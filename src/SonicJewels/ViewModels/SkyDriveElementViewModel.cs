/*
 * A bindable node of a SkyDrive file tree: each element is a folder or a file with an id, parent
 * id, parent link and child collection, plus download state. Name and IsFolder are the stored
 * inputs; Extension, NameWithoutExtension, IconSource and IconBackground are computed from them on
 * each read, so the setters of those two also raise change notifications for the computed
 * properties. IsFolder starts true, so a new element shows as a folder until it is marked
 * otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SonicJewels.ViewModels
{
    public class SkyDriveElementViewModel : ViewModel
    {
        public const string NamePropertyName = "Name";
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged(NamePropertyName);
                    // Extension, NameWithoutExtension and both icon properties read Name, so their
                    // bindings are told to read them again.
                    RaisePropertyChanged( ExtensionPropertyName );
                    RaisePropertyChanged( NameWithoutExtensionPropertyName);
                    RaisePropertyChanged( IconSourcePropertyName );
                    RaisePropertyChanged( IconBackgroundPropertyName );
                }
            }
        }
        string _Name;

        public const string NameWithoutExtensionPropertyName = "NameWithoutExtension";

        public string NameWithoutExtension
        {
            get
            {
                string str = this.Name;
                // Cuts the extension's length off the end: for "Sonic.SMS" the extension is
                // ".sms", 4 characters, so 9 - 4 = 5 gives "Sonic"; a name without a dot has an
                // empty extension and comes back whole.
                return str.Substring( 0, str.Length - this.Extension.Length);
            }
            
        }

        public const string IdPropertyName = "Id";
        public string Id
        {
            get
            {
                return _Id;
            }

            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    RaisePropertyChanged(IdPropertyName);
                }
            }
        }
        string _Id;


        public const string ParentIdPropertyName = "ParentId";
        public string ParentId
        {
            get
            {
                return _ParentId;
            }

            set
            {
                if (_ParentId != value)
                {
                    _ParentId = value;
                    RaisePropertyChanged(ParentIdPropertyName);
                }
            }
        }
        string _ParentId;


        public const string IsFolderPropertyName = "IsFolder";
        public bool IsFolder
        {
            get
            {
                return _IsFolder;
            }
            set
            {
                if (_IsFolder != value)
                {
                    _IsFolder = value;
                    RaisePropertyChanged(IsFolderPropertyName);
                    RaisePropertyChanged( ExtensionPropertyName );
                    // The icon image and background are chosen by IsFolder, so their bindings are
                    // refreshed here.
                    RaisePropertyChanged( IconSourcePropertyName );
                    RaisePropertyChanged( IconBackgroundPropertyName );
                }
            }
        }
        private bool _IsFolder = true;

        public const string ExtensionPropertyName = "Extension";
        public string Extension
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return null;

                // Path.GetExtension keeps the dot, and lower-casing lets IconSource's switch match
                // ".SMS" as ".sms".
                return Path.GetExtension(Name).ToLower();
            }
        }


        public const string ChildrenPropertyName = "Children";
        public ObservableCollection<SkyDriveElementViewModel> Children
        {
            get
            {
                return _Children;
            }

            set
            {
                if (_Children != value)
                {
                    _Children = value;
                    RaisePropertyChanged(ChildrenPropertyName);
                }
            }
        }
        /// <summary>
        /// Children starts as an empty collection, so items can be added without a null check;
        /// replacing the whole collection raises Children.
        /// </summary>
        ObservableCollection<SkyDriveElementViewModel> _Children = new ObservableCollection<SkyDriveElementViewModel>();

        public const string ParentPropertyName = "Parent";
        public SkyDriveElementViewModel Parent
        {
            get
            {
                return _Parent;
            }

            set
            {
                if (_Parent != value)
                {
                    _Parent = value;
                    RaisePropertyChanged(ParentPropertyName);
                }
            }
        }
        /// <summary>
        /// Parent starts null, and this class does not keep it in step with the parent's Children.
        /// </summary>
        SkyDriveElementViewModel _Parent = null;

        public const string IconSourcePropertyName = "IconSource";
        public BitmapSource IconSource
        {
            get
            {
                // Folders always get the folder image; files get a console image by extension, and
                // any other extension gives null.
                if( this.IsFolder)
                {
                    return ImageFolderSource;
                }
                else
                {
                    switch( this.Extension )
                    {
                        case ".sms":
                            return GameViewModel.ImageSegaMasterSystemSource;

                        case ".gg":
                            return GameViewModel.ImageGameGearSource;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Each element holds its own pair of brushes, which IconBackground returns: orange for
        /// folders, blue for files.
        /// </summary>
        SolidColorBrush DodgerBlueBrush = new SolidColorBrush(Color.FromArgb(255, 33, 146, 255));
        SolidColorBrush OrangeBrush = new SolidColorBrush(Colors.Orange);

        /// <summary>
        /// Static, so all elements share one folder bitmap, created on the first read of
        /// ImageFolderSource and reused after that.
        /// </summary>
        static BitmapSource _ImageGameGearSource;
        public static BitmapSource ImageFolderSource
        {
            get
            {
                if (_ImageGameGearSource == null)
                {
                    _ImageGameGearSource = new BitmapImage(new Uri("../Images/Icons/Folder.png", UriKind.Relative));
                }

                return _ImageGameGearSource;
            }
        }

        public const string IconBackgroundPropertyName = "IconBackground";
        public Brush IconBackground
        {
            get{
                if (this.IsFolder)
                {
                    return this.OrangeBrush;
                }
                else
                {
                    return this.DodgerBlueBrush;
                }
            }
        }

        public const string ProgressionPercentPropertyName = "ProgressionPercent";
        /// <summary>
        /// ProgressionPercent and IsDownloading only store a value and notify; no code in this
        /// class writes them.
        /// </summary>
        public int ProgressionPercent
        {
            get
            {
                return _ProgressionPercent;
            }

            set
            {
                if (_ProgressionPercent != value)
                {
                    _ProgressionPercent = value;
                    RaisePropertyChanged(ProgressionPercentPropertyName);
                }
            }
        }
        int _ProgressionPercent;



        public const string IsDownloadingPropertyName = "IsDownloading";
        public bool IsDownloading
        {
            get
            {
                return _IsDownloading;
            }

            set
            {
                if (_IsDownloading != value)
                {
                    _IsDownloading = value;
                    RaisePropertyChanged(IsDownloadingPropertyName);
                }
            }
        }
        bool _IsDownloading;

        /// <summary>
        /// Game is a plain auto-property and, unlike the others, raises no change notification.
        /// </summary>
        public GameViewModel Game { get; set; }
        
    }
}
