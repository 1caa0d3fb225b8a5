// Stand-in for System.Windows.Controls: the controls the app's views use, each doing what a tap
// or typing does to it (click, toggle, selection, text), with no layout or rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public class Control : FrameworkElement
    {
        internal FrameworkElement TemplateRoot;

        public bool IsEnabled { get { return Get(true); } set { Set(value); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
        public double FontSize { get { return Get(20.0); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        protected object DefaultStyleKey { get; set; }

        internal override IEnumerable<UIElement> TreeChildren
        {
            get { if (TemplateRoot != null) yield return TemplateRoot; }
        }

        public bool ApplyTemplate()
        {
            if (TemplateRoot != null) return false;
            Style style = DefaultStyleKey is Type ? XamlLoader.GenericStyle((Type)DefaultStyleKey) : null;
            Setter setter = style == null ? null : style.Setters.FirstOrDefault(s => s.Property == "Template");
            var template = setter == null ? null : setter.Value as ControlTemplate;
            if (template == null) return false;
            TemplateRoot = template.LoadContent();
            TemplateRoot.Parent = this;
            OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child = null;
            if (TemplateRoot != null && TemplateRoot.NameScope != null)
                TemplateRoot.NameScope.TryGetValue(childName, out child);
            return child as DependencyObject;
        }
    }

    public class ControlTemplate
    {
        internal System.Xml.Linq.XElement Content;

        public Type TargetType { get; set; }

        internal FrameworkElement LoadContent()
        {
            return (FrameworkElement)XamlLoader.LoadTemplate(Content);
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public object Content
        {
            get { return Get<object>(); }
            set
            {
                var old = Content as UIElement;
                if (old != null) RemoveChild(old);
                Set(value);
                if (value is UIElement) AddChild((UIElement)value);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren
        {
            get { return base.TreeChildren.Concat(Content is UIElement ? new[] { (UIElement)Content } : new UIElement[0]); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public UIElement Content
        {
            get { return Get<UIElement>(); }
            set
            {
                if (Content != null) RemoveChild(Content);
                Set(value);
                if (value != null) AddChild(value);
            }
        }

        internal override IEnumerable<UIElement> TreeChildren
        {
            get { return base.TreeChildren.Concat(Content != null ? new[] { Content } : new UIElement[0]); }
        }
    }

    /// <summary>A list of elements that makes its owner their parent.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            owner.AddChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            owner.RemoveChild(this[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, UIElement item)
        {
            owner.RemoveChild(this[index]);
            owner.AddChild(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) owner.RemoveChild(item);
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<UIElement> TreeChildren { get { return Children; } }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Inlines")]
    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Inlines = new InlineCollection(); }

        public InlineCollection Inlines { get; private set; }

        public string Text
        {
            get { return Inlines.Count > 0 ? string.Concat(Inlines.OfType<Run>().Select(r => r.Text)) : Get(""); }
            // Leaves Inlines empty and keeps the text as a stored value. Silverlight replaces the
            // inlines with one Run that holds the text.
            set { Inlines.Clear(); Set(value ?? ""); }
        }

        public Brush Foreground { get; set; }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        public string Text { get { return Get(""); } set { Set(value ?? ""); } }
        public int MaxLength { get; set; }
        public bool IsReadOnly { get; set; }
        public int SelectionStart { get; set; }

        public event TextChangedEventHandler TextChanged;

        /// <summary>
        /// Does nothing in this stub. Silverlight selects the whole text.
        /// </summary>
        public void SelectAll() { }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name == "Text" && TextChanged != null)
                TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get { return Get<ImageSource>(); } set { Set(value); } }
    }

    /// <summary>The items a control shows: elements among them become its children.</summary>
    public class ItemCollection : ObservableCollection<object>
    {
        private readonly ItemsControl owner;

        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        protected override void InsertItem(int index, object item)
        {
            if (owner.ItemsSource != null) throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            if (item is UIElement) owner.AddChild((UIElement)item);
            base.InsertItem(index, item);
            owner.OnItemAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is UIElement) owner.RemoveChild((UIElement)this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.OfType<UIElement>()) owner.RemoveChild(item);
            base.ClearItems();
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return Get<IEnumerable>(); }
            // OnItemsChanged runs only when the property itself is set, because the stub does not
            // listen to the collection. Silverlight also follows the changes of an
            // ObservableCollection given as ItemsSource.
            set { Set(value); OnItemsChanged(); }
        }

        public string DisplayMemberPath { get; set; }

        /// <summary>What the control shows: ItemsSource when set, else Items.</summary>
        internal IList<object> ShownItems
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items.ToList(); }
        }

        internal virtual void OnItemsChanged() { }

        internal virtual void OnItemAdded(object item) { }

        /// <summary>
        /// Only items that are themselves elements become children. Silverlight also builds a
        /// container element for each data item and shows DisplayMemberPath or a template in it,
        /// and neither happens here.
        /// </summary>
        internal override IEnumerable<UIElement> TreeChildren
        {
            get { return base.TreeChildren.Concat(Items.OfType<UIElement>()); }
        }
    }

    public class ItemsPresenter : FrameworkElement { }

    public class ListBox : Selector { }

    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        protected override void OnToggle() { IsChecked = true; }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            // A button without GroupName unchecks no others here. Silverlight treats buttons that
            // have no GroupName and share a parent as one group.
            if (name == "IsChecked" && IsChecked == true && GroupName != null)
            {
                FrameworkElement top = this;
                while (top.Parent is FrameworkElement) top = (FrameworkElement)top.Parent;
                foreach (var other in Subtree(top).OfType<RadioButton>().Where(r => r != this && r.GroupName == GroupName && r.IsChecked == true).ToList())
                    other.IsChecked = false;
            }
            base.OnValueChanged(name, oldValue, newValue);
        }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>
        /// Clicks even when IsEnabled is false. On Silverlight a disabled button takes no taps and
        /// raises no Click.
        /// </summary>
        internal void PerformClick() { OnClick(); }
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get { return Get<bool?>(false); } set { Set(value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle() { IsChecked = IsChecked != true; }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name != "IsChecked") return;
            RoutedEventHandler handler = IsChecked == true ? Checked : IsChecked == false ? Unchecked : null;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Selector : ItemsControl
    {
        public object SelectedItem
        {
            get { return Get<object>(); }
            set
            {
                object old = SelectedItem;
                if (Equals(old, value)) return;
                Set(value);
                OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }));
            }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : ShownItems.IndexOf(SelectedItem); }
            set { var items = ShownItems; SelectedItem = value >= 0 && value < items.Count ? items[value] : null; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal void SelectSilently(object item) { SetCore("SelectedItem", item); }

        internal virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        internal override void OnItemsChanged()
        {
            if (SelectedItem != null && !ShownItems.Contains(SelectedItem)) SelectedItem = null;
        }
    }
}

namespace System.Windows.Documents
{
    public class Inline : DependencyObject { }

    public class Run : Inline
    {
        public string Text { get; set; }
    }

    public class InlineCollection : List<Inline> { }
}
