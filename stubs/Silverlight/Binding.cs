// Stand-in for System.Windows.Data: {Binding} re-reads on PropertyChanged along its path and
// writes TwoWay targets back, as Silverlight does; nothing else.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    /// <summary>One binding on one property of one element.</summary>
    internal class BindingExpression
    {
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> listened = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        private bool updating;
        private object leafOwner;
        private PropertyInfo leafProperty;

        internal BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            Target = target;
            TargetProperty = property;
            Binding = binding;
        }

        internal FrameworkElement Target { get; private set; }
        internal PropertyInfo TargetProperty { get; private set; }
        internal Binding Binding { get; private set; }

        /// <summary>
        /// Splits on dots only, so an indexer step such as Items[0] finds no property and the
        /// binding stops there. Silverlight paths also accept indexers and attached properties.
        /// </summary>
        private string[] Segments
        {
            get
            {
                string path = Binding.Path == null ? "" : Binding.Path.Path;
                return path == "" || path == "." ? new string[0] : path.Split('.');
            }
        }

        internal void Refresh()
        {
            foreach (var l in listened)
                l.Key.PropertyChanged -= l.Value;
            listened.Clear();
            leafOwner = null;
            leafProperty = null;

            object value = Target.DataContext;
            foreach (string segment in Segments)
            {
                if (value == null)
                {
                    Apply(null);
                    return;
                }
                var notifier = value as INotifyPropertyChanged;
                if (notifier != null)
                {
                    string name = segment;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            Dispatcher_Refresh();
                    };
                    notifier.PropertyChanged += handler;
                    listened.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifier, handler));
                }
                PropertyInfo property = value.GetType().GetProperty(segment);
                if (property == null)
                    return;
                leafOwner = value;
                leafProperty = property;
                try
                {
                    value = property.GetValue(value, null);
                }
                catch
                {
                    return;
                }
            }
            Apply(value);
        }

        private void Dispatcher_Refresh() { Refresh(); }

        private void Apply(object value)
        {
            Type type = TargetProperty.PropertyType;
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, type, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            updating = true;
            try
            {
                TargetProperty.SetValue(Target, Markup.XamlLoader.ConvertValue(value, type), null);
            }
            catch (NotSupportedException)
            {
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// Runs on every change of the target property, so a TwoWay TextBox.Text writes back on
        /// each keystroke. Silverlight writes TextBox.Text back only when the box loses focus.
        /// </summary>
        internal void UpdateSource()
        {
            if (updating || Binding.Mode != BindingMode.TwoWay || leafProperty == null || !leafProperty.CanWrite)
                return;
            object value = TargetProperty.GetValue(Target, null);
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, leafProperty.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            try
            {
                leafProperty.SetValue(leafOwner, Markup.XamlLoader.ConvertValue(value, leafProperty.PropertyType), null);
            }
            catch
            {
            }
        }
    }
}
