// Stand-in for the ad SDK's Microsoft.Advertising.Mobile.UI.AdControl: keeps its properties and
// shows no ad.
using System.Windows.Controls;

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }
    }
}
