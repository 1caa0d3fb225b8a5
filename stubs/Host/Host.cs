// The phone stand-in's host: does what the phone does around the app. It starts the app on its
// UI thread (Launching, then the start page of Properties/WMAppManifest.xml or a tile's URI), and
// takes the user's part: taps, typing, the back key, holding, touches, rotation, deactivation and
// the answers to message boxes. It prints pages, messages, tasks, tile changes and, when the UI
// thread is idle, a text dump of the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

namespace PhoneHost
{
    public sealed class Host : IDisposable
    {
        private static Host current;
        private readonly Dispatcher dispatcher = new Dispatcher();
        private Thread thread;
        private int baselineBusyThreads;
        private string lastDump;

        private Host() { }

        /// <summary>Everything the phone printed since this start.</summary>
        public string Output { get { return HostLog.Output; } }

        public bool HasExited { get { return dispatcher.Stopped; } }

        /// <summary>The unhandled exception that ended the app, if one did.</summary>
        public Exception Crash { get { return dispatcher.Crash; } }

        public Application App { get; private set; }

        public PhoneApplicationFrame Frame { get { return App.RootVisual as PhoneApplicationFrame ?? (PhoneApplicationFrame)App.GetType().GetProperty("RootFrame").GetValue(App, null); } }

        /// <summary>
        /// Starts the app as the phone does: a new process (the app's statics start over), the same
        /// isolated store and Start screen unless newPhone, then the start page or the given URI.
        /// </summary>
        public static Host Start(Func<Application> createApp, string uri = null, bool newPhone = false, TextWriter log = null)
        {
            if (current != null) current.Dispose();
            var host = current = new Host();
            HostLog.Clear();
            HostLog.Writer = log;
            ResetPhone(newPhone);
            host.baselineBusyThreads = BusyPoolThreads();
            Dispatcher.Current = host.dispatcher;
            host.thread = new Thread(host.dispatcher.Run) { IsBackground = true, Name = "UI thread" };
            host.thread.Start();
            host.Invoke(() => host.Launch(createApp, uri));
            host.WaitIdle();
            return host;
        }

        /// <summary>The start command: starts the app, then takes one command a line from stdin until it ends.</summary>
        public static int Run(Func<Application> createApp, string[] args)
        {
            using (Host host = Start(createApp, args.Length > 0 ? args[0] : null, false, Console.Out))
            {
                string line;
                while (!host.HasExited && (line = Console.In.ReadLine()) != null)
                {
                    try
                    {
                        host.Execute(line);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
                return host.Crash == null ? 0 : 1;
            }
        }

        private static void ResetPhone(bool newPhone)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                if (assembly != typeof(Host).Assembly && assembly.GetTypes().Any(t => typeof(Application).IsAssignableFrom(t)))
                    ResetStatics(assembly);
            Application.Current = null;
            PhoneApplicationService.Current = null;
            Microsoft.Xna.Framework.SharedGraphicsDeviceManager.Current = null;
            IsolatedStorageSettings.Reset();
            SystemTray.IsVisible = true;
            TouchPanel.Reset();
            lock (MessageBox.Answers) MessageBox.Answers.Clear();
            lock (Guide.Answers) Guide.Answers.Clear();
            lock (InputPrompt.Answers) InputPrompt.Answers.Clear();
            if (newPhone)
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    store.Remove();
            if (newPhone || !ShellTile.ActiveTiles.Any()) ShellTile.Reset();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("Shared/ShellContent");
            Application.Theme = Theme();
        }

        /// <summary>
        /// A new process: the app's static fields back to their defaults. A type with a static
        /// constructor keeps its fields, as .NET can't run that constructor again.
        /// </summary>
        private static void ResetStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && (t.TypeInitializer == null || t.Attributes.HasFlag(TypeAttributes.BeforeFieldInit))))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }

        private static ResourceDictionary Theme()
        {
            // This is a fixed dark theme with only these few resources, and its two text styles
            // have no setters. A real Windows Phone supplies many more Phone* resources, such as
            // accent brushes and other font sizes, and its PhoneTextNormalStyle and
            // PhoneTextLargeStyle set font, size, foreground and margin. It also runs in the light
            // theme when the user picks it.
            var theme = new ResourceDictionary();
            theme["PhoneForegroundBrush"] = new SolidColorBrush(Colors.White);
            theme["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            theme["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            theme["PhoneFontSizeNormal"] = 20.0;
            foreach (string style in new[] { "PhoneTextNormalStyle", "PhoneTextLargeStyle" })
                theme[style] = new Style { TargetType = typeof(TextBlock) };
            return theme;
        }

        private static int BusyPoolThreads()
        {
            int available, maximum, io;
            ThreadPool.GetAvailableThreads(out available, out io);
            ThreadPool.GetMaxThreads(out maximum, out io);
            return maximum - available;
        }

        private void Launch(Func<Application> createApp, string uri)
        {
            App = createApp();
            if (uri == null)
            {
                using (Stream manifest = App.GetType().Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                    uri = "/" + (string)XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage");
            }
            if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseLaunching();
            Frame.Navigate(new Uri(uri, UriKind.Relative));
        }

        #region Running the UI thread

        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        /// <summary>Runs on the UI thread and hands back its result or its exception.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (HasExited) throw new InvalidOperationException("The app has ended.");
            if (dispatcher.CheckAccess()) return function();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.Post(() =>
                {
                    try { result = function(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                while (!done.Wait(50))
                    if (HasExited) throw new InvalidOperationException("The app has ended.", Crash);
            }
            if (error is TargetInvocationException) error = error.InnerException;
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until the UI thread and the app's background work are quiet, then prints the screen if it changed.</summary>
        public void WaitIdle(int timeoutMilliseconds = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            int quiet = 0, uiQuiet = 0;
            while (quiet < 5)
            {
                if (HasExited) return;
                if (DateTime.UtcNow > end) throw new TimeoutException("The phone's UI thread didn't become idle.");
                uiQuiet = dispatcher.IsIdle && ThreadPool.PendingWorkItemCount == 0 ? uiQuiet + 1 : 0;
                // Work of the app on pool threads counts too, for at most two seconds of a quiet UI thread.
                quiet = uiQuiet > 0 && (BusyPoolThreads() <= baselineBusyThreads || uiQuiet > 200) ? quiet + 1 : 0;
                Thread.Sleep(10);
            }
            string dump = Dump();
            if (dump != lastDump) HostLog.Write(lastDump = dump);
        }

        /// <summary>Waits until the condition, checked on the UI thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int timeoutMilliseconds = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("The phone never reached the state waited for.");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            if (!HasExited)
            {
                try { Invoke(Close); }
                catch (InvalidOperationException) { }
            }
            dispatcher.Stop();
            if (thread != null) thread.Join();
            if (current == this) current = null;
        }

        /// <summary>The app leaves: its page is navigated from, then Closing is raised.</summary>
        private void Close()
        {
            var page = App.RootVisual is PhoneApplicationFrame ? Frame.Content as PhoneApplicationPage : null;
            if (page != null) page.NavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(null, new Uri("app://external/"), System.Windows.Navigation.NavigationMode.Back));
            if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseClosing();
            HostLog.Write("app closed");
            dispatcher.Stop();
        }

        #endregion

        #region The user's part

        /// <summary>Taps the shown element with this name or text: a button clicks, a pivot header opens its item.</summary>
        public void Tap(string target)
        {
            Invoke(() =>
            {
                FrameworkElement element = Find(target);
                var pivotItem = element as PivotItem;
                if (pivotItem != null) ((Pivot)pivotItem.Parent).SelectedItem = pivotItem;
                else if (element is ButtonBase) ((ButtonBase)element).PerformClick();
                else if (element is TextBox) element.Focus();
                else
                {
                    element.PressMouse(true);
                    element.PressMouse(false);
                }
            });
            WaitIdle();
        }

        /// <summary>Taps the item with this text in the list named so (or in a list inside it).</summary>
        public void Select(string list, string item)
        {
            Invoke(() =>
            {
                FrameworkElement container = Find(list);
                foreach (Selector selector in FrameworkElement.Subtree(container).OfType<Selector>().Where(IsShown))
                {
                    object found = selector.ShownItems.FirstOrDefault(i => ItemText(selector, i) == item);
                    if (found == null) continue;
                    CheckEnabled(selector);
                    selector.SelectedItem = found;
                    return;
                }
                throw new InvalidOperationException("No item '" + item + "' in " + list);
            });
            WaitIdle();
        }

        /// <summary>Types into the text box: it gets the focus, then the text, as the keyboard gives it.</summary>
        public void Type(string name, string text)
        {
            Invoke(() =>
            {
                var box = Find(name) as TextBox;
                if (box == null) throw new InvalidOperationException(name + " is no text box.");
                box.Focus();
                // The whole text is set in one assignment, replacing what the box held. On a phone
                // each key is inserted at the caret and raises its own TextChanged, so code that
                // reacts per keystroke sees one change here instead of several. For example,
                // typing "abc" into a box with MaxLength 2 leaves "ab".
                box.Text = box.MaxLength > 0 && text.Length > box.MaxLength ? text.Substring(0, box.MaxLength) : text;
            });
            WaitIdle();
        }

        /// <summary>Taps the application bar's button or menu item with this text.</summary>
        public void AppBar(string text)
        {
            Invoke(() =>
            {
                var page = Frame.Content as PhoneApplicationPage;
                IApplicationBar bar = page == null ? null : page.ApplicationBar;
                if (bar == null || !bar.IsVisible) throw new InvalidOperationException("No application bar is shown.");
                var item = bar.Buttons.Cast<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == text)
                    ?? (bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>().FirstOrDefault(b => b.Text == text) : null);
                if (item == null) throw new InvalidOperationException("No application bar item '" + text + "'.");
                if (!item.IsEnabled) throw new InvalidOperationException("'" + text + "' is disabled.");
                item.PerformClick();
            });
            WaitIdle();
        }

        /// <summary>Puts a finger on the element, holds it, and lifts it.</summary>
        public void Hold(string target, TimeSpan duration)
        {
            FrameworkElement element = Invoke(() => Find(target));
            Invoke(() => element.PressMouse(true));
            Thread.Sleep(duration);
            Invoke(() => element.PressMouse(false));
            WaitIdle();
        }

        /// <summary>The hardware back key: the page may keep it; else back a page, or the app leaves.</summary>
        public void Back()
        {
            Invoke(() =>
            {
                if (!Frame.BackKey()) Close();
            });
            WaitIdle();
        }

        public void Deactivate()
        {
            // Only Deactivated is raised. On a phone the current page is also navigated from, and
            // the process may then be ended and the app later restored from its saved state. This
            // host never does either, so the page and all in-memory state stay as they were.
            Invoke(() => { HostLog.Write("app deactivated"); PhoneApplicationService.Current.RaiseDeactivated(); });
            WaitIdle();
        }

        public void Activate()
        {
            // Only Activated is raised. On a phone the page that was shown also gets a navigation
            // to it again, which this host does not give.
            Invoke(() => { HostLog.Write("app activated"); PhoneApplicationService.Current.RaiseActivated(); });
            WaitIdle();
        }

        public void Rotate(PageOrientation orientation)
        {
            Invoke(() => Frame.Rotate(orientation));
            WaitIdle();
        }

        /// <summary>A finger on the screen for TouchPanel, in the page's coordinates.</summary>
        public void Touch(int id, float x, float y, TouchLocationState state)
        {
            TouchPanel.Add(new TouchLocation(id, state, new Vector2(x, y)));
        }

        public void Answer(MessageBoxResult result) { lock (MessageBox.Answers) MessageBox.Answers.Enqueue(result); }

        public void AnswerGuide(int? button) { lock (Guide.Answers) Guide.Answers.Enqueue(button); }

        public void AnswerPrompt(string text) { lock (InputPrompt.Answers) InputPrompt.Answers.Enqueue(text); }

        /// <summary>One line of the start command.</summary>
        public void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] pair = rest.Split(new[] { ' ' }, 2);
            string second = pair.Length > 1 ? pair[1] : "";
            switch (words[0])
            {
                case "": break;
                case "tap": Tap(rest); break;
                case "select": Select(pair[0], second); break;
                case "type": Type(pair[0], second); break;
                case "appbar": AppBar(rest); break;
                case "hold": Hold(pair[0], TimeSpan.FromSeconds(double.Parse(second))); break;
                case "back": Back(); break;
                case "deactivate": Deactivate(); break;
                case "activate": Activate(); break;
                case "rotate": Rotate((PageOrientation)Enum.Parse(typeof(PageOrientation), rest)); break;
                case "touch":
                    string[] t = rest.Split(' ');
                    Touch(int.Parse(t[0]), float.Parse(t[1]), float.Parse(t[2]), (TouchLocationState)Enum.Parse(typeof(TouchLocationState), t[3], true));
                    break;
                case "wait": Thread.Sleep(int.Parse(rest)); WaitIdle(); break;
                case "answer": Answer((MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), rest, true)); break;
                case "guide": AnswerGuide(int.Parse(rest)); break;
                case "prompt": AnswerPrompt(rest); break;
                case "dump": Console.WriteLine(Dump()); break;
                case "quit": Dispose(); break;
                default: throw new InvalidOperationException("Unknown command " + words[0]);
            }
        }

        #endregion

        #region The screen

        /// <summary>The shown element with this name, or the button, text or pivot header with this text.</summary>
        public FrameworkElement Find(string target)
        {
            var root = App.RootVisual as FrameworkElement;
            var shown = root == null ? new List<FrameworkElement>() : FrameworkElement.Subtree(root).Where(IsShown).ToList();
            FrameworkElement element = shown.FirstOrDefault(e => e.Name == target)
                ?? shown.FirstOrDefault(e => e is ButtonBase && Text(((ButtonBase)e).Content) == target)
                ?? shown.OfType<Pivot>().SelectMany(p => p.Items.OfType<PivotItem>()).FirstOrDefault(e => Text(e.Header) == target)
                ?? shown.FirstOrDefault(e => e is TextBlock && ((TextBlock)e).Text == target);
            if (element == null) throw new InvalidOperationException("Nothing named or showing '" + target + "' is on the screen.");
            CheckEnabled(element is PivotItem ? (FrameworkElement)element.Parent : element);
            return element;
        }

        private static void CheckEnabled(FrameworkElement element)
        {
            for (DependencyObject e = element; e != null; e = (e as FrameworkElement) != null ? ((FrameworkElement)e).Parent : null)
            {
                var control = e as Control;
                if ((control != null && !control.IsEnabled) || !((UIElement)e).IsHitTestVisible)
                    throw new InvalidOperationException("'" + (element.Name ?? element.GetType().Name) + "' is disabled.");
            }
        }

        private static bool IsShown(FrameworkElement element)
        {
            for (FrameworkElement e = element; e != null; e = e.Parent as FrameworkElement)
            {
                if (e.Visibility == Visibility.Collapsed) return false;
                var pivot = e.Parent as Pivot;
                if (pivot != null && pivot.SelectedItem != e) return false;
            }
            return true;
        }

        private static string Text(object content)
        {
            if (content is TextBlock) return ((TextBlock)content).Text;
            if (content is ContentControl) return Text(((ContentControl)content).Content);
            return content as string;
        }

        private static string ItemText(ItemsControl control, object item)
        {
            if (!string.IsNullOrEmpty(control.DisplayMemberPath) && item != null)
                return Convert.ToString(item.GetType().GetProperty(control.DisplayMemberPath).GetValue(item, null));
            return Text(item) ?? Convert.ToString(item);
        }

        /// <summary>The shown page as text: each shown element with its name and text, items and application bar.</summary>
        public string Dump()
        {
            return Invoke(() =>
            {
                var text = new StringBuilder("--- screen ---\n");
                var page = Frame.Content as PhoneApplicationPage;
                if (page != null)
                {
                    Describe(page, 0, text);
                    var progress = SystemTray.GetProgressIndicator(page);
                    if (progress != null && progress.IsVisible) text.AppendLine("(busy)");
                    IApplicationBar bar = page.ApplicationBar;
                    if (bar != null && bar.IsVisible)
                        text.AppendLine("app bar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => "[" + b.Text + "]"))
                            + " menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                }
                return text.ToString();
            });
        }

        private static void Describe(FrameworkElement element, int depth, StringBuilder text)
        {
            if (element.Visibility == Visibility.Collapsed) return;
            var line = new StringBuilder();
            if (element is TextBlock) line.Append(" \"" + ((TextBlock)element).Text + "\"");
            var box = element as TextBox;
            if (box != null)
            {
                line.Append(" [" + box.Text + "]");
                var brush = box.Foreground as SolidColorBrush;
                if (brush != null && brush.Color.Equals(Colors.Red)) line.Append(" (red)");
            }
            var toggle = element as ToggleButton;
            if (toggle != null) line.Append(toggle.IsChecked == true ? " (x)" : " ( )");
            var content = element as ContentControl;
            if (content != null && Text(content.Content) != null && !(content.Content is UIElement)) line.Append(" \"" + Text(content.Content) + "\"");
            if (element is PivotItem) line.Append(" header \"" + Text(((PivotItem)element).Header) + "\"");
            var pivot = element as Pivot;
            if (pivot != null)
                line.Append(" \"" + Text(pivot.Title) + "\" " + string.Join(" ", pivot.Items.OfType<PivotItem>().Select(i => "[" + Text(i.Header) + (i.IsEnabled ? "]" : " (disabled)]"))));
            var image = element as Image;
            if (image != null && image.Source is System.Windows.Media.Imaging.BitmapImage)
                line.Append(" " + ((System.Windows.Media.Imaging.BitmapImage)image.Source).UriSource);
            bool quiet = element is Panel && element.Name == null;
            if (element is Control && !((Control)element).IsEnabled) line.Append(" (disabled)");
            var parentSelector = element.Parent as Selector;
            if (parentSelector != null && parentSelector.SelectedItem == element) line.Append(" (selected)");
            if (!quiet)
                text.Append(' ', depth * 2).Append(element.GetType().Name).Append(element.Name != null ? " #" + element.Name : "").Append(line).Append('\n');
            int inner = quiet ? depth : depth + 1;
            var items = element as ItemsControl;
            if (items != null)
            {
                var selector = element as Selector;
                foreach (object item in items.ShownItems.Where(i => !(i is UIElement)))
                    text.Append(' ', inner * 2).Append(selector != null && Equals(selector.SelectedItem, item) ? "* " : "- ").Append(ItemText(items, item)).Append('\n');
            }
            var templated = element as Control;
            foreach (var child in element.TreeChildren.OfType<FrameworkElement>())
                if ((!(element is Pivot) || ((Pivot)element).SelectedItem == child) && !(element is ItemsControl && child == templated.TemplateRoot))
                    Describe(child, inner, text);
        }

        #endregion
    }
}
