// Stand-in for Silverlight's element tree (System.Windows.UIElement, FrameworkElement,
// Application): parents, names, resources, DataContext, Loaded/Unloaded; no layout, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get { return Get(Visibility.Visible); } set { Set(value); } }
        public double Opacity { get { return Get(1.0); } set { Set(value); } }
        public bool IsHitTestVisible { get { return Get(true); } set { Set(value); } }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event RoutedEventHandler GotFocus;

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e);
        }

        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e);
        }

        internal void PressMouse(bool down)
        {
            if (down) OnMouseLeftButtonDown(new MouseButtonEventArgs());
            else OnMouseLeftButtonUp(new MouseButtonEventArgs());
        }

        internal void Focus()
        {
            if (GotFocus != null) GotFocus(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class FrameworkElement : UIElement
    {
        private ResourceDictionary resources;
        internal Dictionary<string, object> NameScope;
        internal bool IsLoaded;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get { return Get(double.NaN); } set { Set(value); } }
        public double Height { get { return Get(double.NaN); } set { Set(value); } }
        public Style Style { get; set; }
        public DependencyObject Parent { get; internal set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public object DataContext
        {
            get
            {
                if (HasLocal("DataContext")) return Get<object>();
                var parent = Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            set
            {
                Set(value);
                RefreshBindings(this);
            }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        /// <summary>
        /// Silverlight looks only in the XAML namescope the element belongs to. This stub walks up
        /// the parent chain and returns the first match in any scope it passes, so a template's
        /// element can find a name from the page that holds it.
        /// </summary>
        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
            {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found)) return found;
                if (e.ScopeOwner != null && e.ScopeOwner.NameScope != null && e.ScopeOwner.NameScope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        /// <summary>The elements below this one in the tree.</summary>
        internal virtual IEnumerable<UIElement> TreeChildren { get { yield break; } }

        internal void AddChild(UIElement child)
        {
            var element = child as FrameworkElement;
            if (element == null) return;
            if (element.Parent != null)
                throw new InvalidOperationException("Element is already the child of another element.");
            element.Parent = this;
            RefreshBindings(element);
            if (IsLive) Attach(element);
        }

        internal void RemoveChild(UIElement child)
        {
            var element = child as FrameworkElement;
            if (element == null || element.Parent != this) return;
            if (element.IsLoaded) Detach(element);
            element.Parent = null;
        }

        internal bool IsLive
        {
            get
            {
                FrameworkElement e = this;
                while (e.Parent is FrameworkElement) e = (FrameworkElement)e.Parent;
                return Application.Current != null && Application.Current.RootVisual == e;
            }
        }

        internal static IEnumerable<FrameworkElement> Subtree(FrameworkElement root)
        {
            yield return root;
            foreach (var child in root.TreeChildren.OfType<FrameworkElement>().ToList())
                foreach (var e in Subtree(child))
                    yield return e;
        }

        /// <summary>Joins the live tree: templates are applied and Loaded is raised, parents first.</summary>
        internal static void Attach(FrameworkElement element)
        {
            if (!element.IsLoaded)
            {
                element.IsLoaded = true;
                var control = element as Control;
                if (control != null) control.ApplyTemplate();
                Dispatcher.Current.BeginInvoke(() =>
                {
                    if (element.IsLoaded && element.Loaded != null) element.Loaded(element, new RoutedEventArgs { OriginalSource = element });
                });
            }
            foreach (var child in element.TreeChildren.OfType<FrameworkElement>().ToList())
                Attach(child);
        }

        internal static void Detach(FrameworkElement root)
        {
            foreach (var e in Subtree(root).ToList())
            {
                if (!e.IsLoaded) continue;
                e.IsLoaded = false;
                if (e.Unloaded != null) e.Unloaded(e, new RoutedEventArgs { OriginalSource = e });
            }
        }

        internal static void RefreshBindings(FrameworkElement root)
        {
            foreach (var e in Subtree(root).ToList())
                if (e.Bindings != null)
                    foreach (var b in e.Bindings.ToList())
                        b.Refresh();
        }

        internal void AddBinding(System.Reflection.PropertyInfo property, Binding binding)
        {
            if (Bindings == null) Bindings = new List<BindingExpression>();
            var expression = new BindingExpression(this, property, binding);
            Bindings.Add(expression);
            expression.Refresh();
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool isTerminating) { ExceptionObject = ex; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private UIElement rootVisual;
        internal static ResourceDictionary Theme = new ResourceDictionary();

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; internal set; }

        public ResourceDictionary Resources { get; set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                rootVisual = value;
                if (value is FrameworkElement) FrameworkElement.Attach((FrameworkElement)value);
            }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>True when a handler marked the exception handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var info = GetResourceStream(resourceLocator);
            if (info == null)
                throw new IOException("Resource not found: " + resourceLocator);
            using (info.Stream)
                XamlLoader.Load(component, info.Stream);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Assembly assembly;
            string name = ResourceName(uriResource.OriginalString, out assembly);
            Stream stream = assembly == null ? null : assembly.GetManifestResourceStream(name);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>"/Asm;component/a/b.png", "/a/b.png" or "../a/b.png" to the logical name "a/b.png".</summary>
        internal static string ResourceName(string uri, out Assembly assembly)
        {
            assembly = Current != null ? Current.GetType().Assembly : null;
            string path = uri.Replace('\\', '/');
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                string name = path.Substring(0, component).TrimStart('/');
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                path = path.Substring(component + ";component/".Length);
            }
            while (path.StartsWith("../") || path.StartsWith("./") || path.StartsWith("/"))
                path = path.Substring(path.IndexOf('/') + 1);
            return path;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        public bool Contains(object key) { return ContainsKey(key); }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style() { Setters = new List<Setter>(); }
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }
    }

    /// <summary>
    /// Silverlight's Setter.Property is a DependencyProperty; here it is only the property's name
    /// as a string.
    /// </summary>
    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this() { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    /// <summary>Prints the message and answers from the queue a test fills; OK when it is empty.</summary>
    public static class MessageBox
    {
        internal static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        /// <summary>
        /// Silverlight shows a dialog and waits for the user; here the call returns at once. A box
        /// with only OK never takes from Answers, so a queued answer waits for the next OKCancel
        /// box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxResult answer = MessageBoxResult.OK;
            if (button == MessageBoxButton.OKCancel)
                lock (Answers)
                    if (Answers.Count > 0) answer = Answers.Dequeue();
            HostLog.Write("message: " + messageBoxText.Replace("\n", " / ") + " -> " + answer);
            return answer;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>Names the property that a XAML element's children fill.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
