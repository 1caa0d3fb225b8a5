#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class SettingsPage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid PlaceSignInButton;
        
        internal Microsoft.Phone.Controls.ListPicker ScreenOrientationListPicker;
        
        internal Microsoft.Phone.Controls.ListPicker FrameListPicker;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// Initializes the component.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/SettingsPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.PlaceSignInButton = ((System.Windows.Controls.Grid)(this.FindName("PlaceSignInButton")));
            this.ScreenOrientationListPicker = ((Microsoft.Phone.Controls.ListPicker)(this.FindName("ScreenOrientationListPicker")));
            this.FrameListPicker = ((Microsoft.Phone.Controls.ListPicker)(this.FindName("FrameListPicker")));
        }
    }
}
