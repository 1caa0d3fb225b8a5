// Stand-in for Microsoft.Phone.Controls (and System.Windows.Navigation): the frame, its pages and
// their navigation, orientations, the back key, Pivot and the toolkit's ListPicker; no rendering.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    [Flags]
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame() { Orientation = PageOrientation.PortraitUp; }

        /// <summary>The way the phone is held.</summary>
        public PageOrientation Orientation { get; internal set; }

        public bool CanGoBack { get { return backStack.Count > 0; } }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.Current.Post(() => Show(source));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entry in the back stack.");
            Dispatcher.Current.Post(() => Show(null));
        }

        /// <summary>Shows the page of a URI (a new one), or the last page of the back stack (null).</summary>
        private void Show(Uri source)
        {
            var old = Content as PhoneApplicationPage;
            var mode = source == null ? NavigationMode.Back : NavigationMode.New;
            PhoneApplicationPage page;
            if (source == null)
            {
                if (!CanGoBack) return;
                page = backStack.Pop();
                source = page.Source;
            }
            else
            {
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception ex)
                {
                    if (NavigationFailed == null) throw;
                    NavigationFailed(this, new NavigationFailedEventArgs(source, ex));
                    return;
                }
            }
            // Pages get no OnNavigatingFrom call in this stub, so a page can't cancel a
            // navigation. On the phone, the old page is asked first and can cancel.
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(page, source, mode));
                if (mode == NavigationMode.New) backStack.Push(old);
            }
            page.Source = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext(source);
            page.Orientation = page.Supports(Orientation) ? Orientation
                : page.SupportedOrientations == SupportedPageOrientation.Landscape ? PageOrientation.LandscapeLeft : PageOrientation.PortraitUp;
            Content = page;
            // The page is only printed to the host log, since nothing is drawn in this stub.
            HostLog.Write("page: " + source.OriginalString);
            page.NavigatedTo(new NavigationEventArgs(page, source, mode));
            if (Navigated != null) Navigated(this, new NavigationEventArgs(page, source, mode));
        }

        /// <summary>The page whose XAML (its x:Class) is at the URI's path in the app's package.</summary>
        private static PhoneApplicationPage CreatePage(Uri source)
        {
            string path = source.OriginalString.Split('?')[0];
            Assembly assembly;
            string name = Application.ResourceName(path, out assembly);
            using (Stream xaml = assembly.GetManifestResourceStream(name))
            {
                if (xaml == null) throw new InvalidOperationException("No XAML file at " + path);
                string className = (string)XDocument.Load(xaml).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
            }
        }

        /// <summary>The hardware back key: the page may cancel it; else back, or the app leaves.</summary>
        internal bool BackKey()
        {
            var page = Content as PhoneApplicationPage;
            var args = new CancelEventArgs();
            if (page != null) page.BackKey(args);
            if (args.Cancel) return true;
            if (CanGoBack)
            {
                GoBack();
                return true;
            }
            return false;
        }

        internal void Rotate(PageOrientation orientation)
        {
            Orientation = orientation;
            var page = Content as PhoneApplicationPage;
            if (page != null && page.Supports(orientation) && page.Orientation != orientation)
            {
                page.Orientation = orientation;
                page.OrientationChange(new OrientationChangedEventArgs(orientation));
            }
        }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;

        public PhoneApplicationPage() { SupportedOrientations = SupportedPageOrientation.Portrait; }

        public IApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; internal set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null) BackKeyPress(this, e);
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void BackKey(CancelEventArgs e) { OnBackKeyPress(e); }
        internal void OrientationChange(OrientationChangedEventArgs e) { OnOrientationChanged(e); }

        internal bool Supports(PageOrientation orientation)
        {
            return ((int)SupportedOrientations & (int)orientation & 3) != 0;
        }
    }

    /// <summary>Shows one item at a time; a tap on a header selects its item.</summary>
    public class Pivot : Selector
    {
        public object Title { get { return Get<object>(); } set { Set(value); } }

        internal override void OnItemAdded(object item)
        {
            if (SelectedItem == null) SelectSilently(item);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>The toolkit's picker: its first item is chosen as items arrive, as the toolkit does.</summary>
    public class ListPicker : Selector
    {
        public string Header { get; set; }

        internal override void OnItemAdded(object item)
        {
            if (SelectedItem == null) SelectedItem = item;
        }
    }

    public class ListPickerItem : ContentControl { }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3 }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(Uri source)
        {
            QueryString = new Dictionary<string, string>();
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length == 2)
                foreach (string pair in parts[1].Split('&'))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}
