// Stand-in for Silverlight's property system (System.Windows.DependencyObject): values kept by
// property name, change notification for bindings, no layout.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        /// <summary>
        /// Values are keyed by property name alone, so two properties of one name on one object
        /// share a slot. Silverlight keys values by the DependencyProperty object.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal List<BindingExpression> Bindings;

        /// <summary>The component whose XAML made this object: its names are the ones FindName sees.</summary>
        internal FrameworkElement ScopeOwner;

        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp.Name, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            SetCore(dp.Name, value);
            if (dp.Changed != null && !Equals(old, value))
                dp.Changed(this, new DependencyPropertyChangedEventArgs(old, value));
        }

        protected T Get<T>(T fallback = default(T), [CallerMemberName] string name = null)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : fallback;
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null) { SetCore(name, value); }

        internal bool HasLocal(string name) { return values.ContainsKey(name); }

        internal void SetCore(string name, object value)
        {
            object old;
            values.TryGetValue(name, out old);
            if (values.ContainsKey(name) && Equals(old, value))
                return;
            values[name] = value;
            if (Bindings != null)
                foreach (var b in Bindings.ToArray())
                    if (b.TargetProperty.Name == name)
                        b.UpdateSource();
            OnValueChanged(name, old, value);
        }

        internal virtual void OnValueChanged(string name, object oldValue, object newValue) { }
    }

    public class DependencyProperty
    {
        public string Name { get; private set; }
        internal object DefaultValue;
        internal PropertyChangedCallback Changed;

        /// <summary>
        /// The property and owner types are ignored, so SetValue stores a value of any type.
        /// Silverlight throws when the value does not fit the registered type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name };
            if (typeMetadata != null)
            {
                dp.DefaultValue = typeMetadata.DefaultValue;
                dp.Changed = typeMetadata.PropertyChangedCallback;
            }
            return dp;
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public struct DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue) : this()
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }
}
