// Stand-in for Microsoft.Phone.Shell: the app's lifecycle events, the application bar, the system
// tray and the Start screen's tiles (kept in memory by the host and printed as they change).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; internal set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
        internal void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
    }

    public interface IApplicationBarMenuItem
    {
        string Text { get; set; }
        bool IsEnabled { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Buttons = new ArrayList();
            MenuItems = new ArrayList();
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public event EventHandler Click;

        internal void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public static class SystemTray
    {
        private static readonly ConditionalWeakTable<DependencyObject, ProgressIndicator> indicators = new ConditionalWeakTable<DependencyObject, ProgressIndicator>();

        public static bool IsVisible { get; set; }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            ProgressIndicator indicator;
            return indicators.TryGetValue(element, out indicator) ? indicator : null;
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator indicator)
        {
            indicators.AddOrUpdate(element, indicator);
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>The Start screen's tiles of the app, its own first.</summary>
    public sealed class ShellTile
    {
        internal static readonly List<ShellTile> Tiles = new List<ShellTile>();

        private ShellTile(Uri navigationUri) { NavigationUri = navigationUri; }

        public Uri NavigationUri { get; private set; }

        internal StandardTileData Data { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { lock (Tiles) return Tiles.ToList(); }
        }

        /// <summary>A new Start screen: only the app's own tile.</summary>
        internal static void Reset()
        {
            lock (Tiles)
            {
                Tiles.Clear();
                Tiles.Add(new ShellTile(new Uri("/", UriKind.Relative)));
            }
        }

        /// <summary>
        /// The tile is only added to the list and printed. On the phone, creating a tile also takes
        /// the user to the Start screen and deactivates the app, which this stub never does.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (Tiles)
            {
                if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                    throw new InvalidOperationException("Tiles can only be created once for a URI.");
                var tile = new ShellTile(navigationUri);
                tile.Data = (StandardTileData)initialData;
                Tiles.Add(tile);
                tile.Print("tile created");
            }
        }

        public void Update(ShellTileData data)
        {
            // The whole data is replaced, so a property left null in the new data becomes null. On
            // the phone, Update changes only the properties the new data sets and keeps the
            // others.
            Data = (StandardTileData)data;
            Print("tile updated");
        }

        public void Delete()
        {
            lock (Tiles)
            {
                if (Tiles.IndexOf(this) == 0) throw new InvalidOperationException("The app's own tile can't be deleted.");
                Tiles.Remove(this);
            }
            HostLog.Write("tile deleted: " + NavigationUri.OriginalString);
        }

        private void Print(string what)
        {
            HostLog.Write(string.Format("{0}: {1} title '{2}' image '{3}' back '{4}'", what, NavigationUri.OriginalString,
                Data.Title, Data.BackgroundImage, (Data.BackContent ?? "").Replace("\n", " / ")));
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Show only writes a line to the host log and the app stays in front. On the phone, each task
    /// opens the named page or app and leaves this one.
    /// </summary>
    public class MarketplaceDetailTask
    {
        public void Show() { HostLog.Write("task: Marketplace detail page of this app"); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { HostLog.Write("task: Marketplace review of this app"); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { HostLog.Write("task: web browser " + Uri); }
    }

    public class ShareStatusTask
    {
        public string Status { get; set; }
        public void Show() { HostLog.Write("task: share status '" + Status + "'"); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The app is unpaid: only a test's own call makes it paid.</summary>
    public sealed class LicenseInformation
    {
        internal static bool Paid;

        public bool IsTrial() { return !Paid; }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>The phone user's properties: the anonymous id "ANID" comes from the PHONE_ANID setting.</summary>
    public static class UserExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            string value = propertyName == "ANID" ? Environment.GetEnvironmentVariable("PHONE_ANID") : null;
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
