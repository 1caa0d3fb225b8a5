#pragma warning disable 1591

namespace SonicJewels.Pages {
    
    
    public partial class GamePage : BelteZo.Controls.NavigationControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Pivot PivotStart;
        
        internal System.Windows.Controls.TextBlock TextBlockTitle;
        
        internal System.Windows.Controls.TextBox TextBoxTitle;
        
        internal Microsoft.Phone.Controls.PivotItem PivotState;
        
        internal System.Windows.Controls.RadioButton RadioButtonSlot0;
        
        internal System.Windows.Controls.RadioButton RadioButtonSlot1;
        
        internal System.Windows.Controls.RadioButton RadioButtonSlot2;
        
        internal WarioOldies.Controls.TextBoxGameGenie TextBoxCheatCode0;
        
        internal WarioOldies.Controls.TextBoxGameGenie TextBoxCheatCode1;
        
        internal WarioOldies.Controls.TextBoxGameGenie TextBoxCheatCode2;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SonicJewels;component/Pages/GamePage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.PivotStart = ((Microsoft.Phone.Controls.Pivot)(this.FindName("PivotStart")));
            this.TextBlockTitle = ((System.Windows.Controls.TextBlock)(this.FindName("TextBlockTitle")));
            this.TextBoxTitle = ((System.Windows.Controls.TextBox)(this.FindName("TextBoxTitle")));
            this.PivotState = ((Microsoft.Phone.Controls.PivotItem)(this.FindName("PivotState")));
            this.RadioButtonSlot0 = ((System.Windows.Controls.RadioButton)(this.FindName("RadioButtonSlot0")));
            this.RadioButtonSlot1 = ((System.Windows.Controls.RadioButton)(this.FindName("RadioButtonSlot1")));
            this.RadioButtonSlot2 = ((System.Windows.Controls.RadioButton)(this.FindName("RadioButtonSlot2")));
            this.TextBoxCheatCode0 = ((WarioOldies.Controls.TextBoxGameGenie)(this.FindName("TextBoxCheatCode0")));
            this.TextBoxCheatCode1 = ((WarioOldies.Controls.TextBoxGameGenie)(this.FindName("TextBoxCheatCode1")));
            this.TextBoxCheatCode2 = ((WarioOldies.Controls.TextBoxGameGenie)(this.FindName("TextBoxCheatCode2")));
        }
    }
}
