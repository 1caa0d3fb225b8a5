#pragma warning disable 1591

namespace SonicJewels {
    
    
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Media.Animation.Storyboard StoryboardSplashScreen;
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid GridTitle;
        
        internal System.Windows.Controls.TextBlock TextBlockBuyMe;
        
        internal BelteZo.Controls.NavigationManagerControl NavigationControl;
        
        internal SonicJewels.Pages.StartPage StartPage;
        
        internal Microsoft.Live.Controls.SignInButton SignInButton;
        
        internal System.Windows.Controls.ContentControl contentAd;
        
        internal System.Windows.Controls.Image ImageSplashScreen;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/MainPage.xaml", System.UriKind.Relative));
            this.StoryboardSplashScreen = ((System.Windows.Media.Animation.Storyboard)(this.FindName("StoryboardSplashScreen")));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.GridTitle = ((System.Windows.Controls.Grid)(this.FindName("GridTitle")));
            this.TextBlockBuyMe = ((System.Windows.Controls.TextBlock)(this.FindName("TextBlockBuyMe")));
            this.NavigationControl = ((BelteZo.Controls.NavigationManagerControl)(this.FindName("NavigationControl")));
            this.StartPage = ((SonicJewels.Pages.StartPage)(this.FindName("StartPage")));
            this.SignInButton = ((Microsoft.Live.Controls.SignInButton)(this.FindName("SignInButton")));
            this.contentAd = ((System.Windows.Controls.ContentControl)(this.FindName("contentAd")));
            this.ImageSplashScreen = ((System.Windows.Controls.Image)(this.FindName("ImageSplashScreen")));
        }
    }
}
