#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class ImportPage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Pivot Pivot;
        
        internal Microsoft.Phone.Controls.PivotItem ImportItem;
        
        internal System.Windows.Controls.ListBox ListBoxSkyDrive;
        
        internal System.Windows.Controls.ListBox ListBoxDownloaded;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/ImportPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Pivot = ((Microsoft.Phone.Controls.Pivot)(this.FindName("Pivot")));
            this.ImportItem = ((Microsoft.Phone.Controls.PivotItem)(this.FindName("ImportItem")));
            this.ListBoxSkyDrive = ((System.Windows.Controls.ListBox)(this.FindName("ListBoxSkyDrive")));
            this.ListBoxDownloaded = ((System.Windows.Controls.ListBox)(this.FindName("ListBoxDownloaded")));
        }
    }
}
