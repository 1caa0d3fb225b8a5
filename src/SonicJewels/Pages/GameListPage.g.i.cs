#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class GameListPage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.ListBox ListBoxLastGames;
        
        internal System.Windows.Controls.ListBox ListBoxFavoriteGames;
        
        internal Renlavio.Phone.JumpList JumpList;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/GameListPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ListBoxLastGames = ((System.Windows.Controls.ListBox)(this.FindName("ListBoxLastGames")));
            this.ListBoxFavoriteGames = ((System.Windows.Controls.ListBox)(this.FindName("ListBoxFavoriteGames")));
            this.JumpList = ((Renlavio.Phone.JumpList)(this.FindName("JumpList")));
        }
    }
}
