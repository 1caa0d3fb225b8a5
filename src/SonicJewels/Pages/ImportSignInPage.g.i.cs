#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class ImportSignInPage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid PlaceSignInButton;
        
        internal System.Windows.Controls.ContentControl ContentUrl;
        
        internal System.Windows.Controls.TextBox TextBoxUrl;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/ImportSignInPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.PlaceSignInButton = ((System.Windows.Controls.Grid)(this.FindName("PlaceSignInButton")));
            this.ContentUrl = ((System.Windows.Controls.ContentControl)(this.FindName("ContentUrl")));
            this.TextBoxUrl = ((System.Windows.Controls.TextBox)(this.FindName("TextBoxUrl")));
        }
    }
}
