#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class StartPage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid GridBuyingMessage;
        
        internal System.Windows.Controls.Button BuyButton;
        
        internal System.Windows.Documents.Run RunVersion;
        
        internal System.Windows.Controls.TextBox TextBoxUserId;
        
        internal System.Windows.Controls.Image Tails;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/StartPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.GridBuyingMessage = ((System.Windows.Controls.Grid)(this.FindName("GridBuyingMessage")));
            this.BuyButton = ((System.Windows.Controls.Button)(this.FindName("BuyButton")));
            this.RunVersion = ((System.Windows.Documents.Run)(this.FindName("RunVersion")));
            this.TextBoxUserId = ((System.Windows.Controls.TextBox)(this.FindName("TextBoxUserId")));
            this.Tails = ((System.Windows.Controls.Image)(this.FindName("Tails")));
        }
    }
}
