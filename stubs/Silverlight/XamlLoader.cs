// Stand-in for Silverlight's XAML parser (Application.LoadComponent): builds the element tree of an
// embedded .xaml into its component. Attributes that only lay out or colour the view are read and
// ignored; {StaticResource} and {Binding} work as on the phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging"
        };
        private static readonly Dictionary<Assembly, ResourceDictionary> genericThemes = new Dictionary<Assembly, ResourceDictionary>();

        private class Context
        {
            internal object Root;
            internal FrameworkElement ScopeOwner;
            internal Dictionary<string, object> Names = new Dictionary<string, object>();
            internal List<object> Stack = new List<object>();
        }

        internal static void Load(object component, Stream xaml)
        {
            XElement root = XDocument.Load(xaml).Root;
            var context = new Context { Root = component, ScopeOwner = component as FrameworkElement };
            if (context.ScopeOwner != null) context.ScopeOwner.NameScope = context.Names;
            Fill(component, root, context);
        }

        internal static object LoadTemplate(XElement content)
        {
            var context = new Context();
            Type type = ResolveType(content, content.Name);
            object root = Activator.CreateInstance(type);
            context.Root = root;
            context.ScopeOwner = root as FrameworkElement;
            if (context.ScopeOwner != null) context.ScopeOwner.NameScope = context.Names;
            Fill(root, content, context);
            return root;
        }

        /// <summary>The Style for a control type in its assembly's themes/generic.xaml.</summary>
        internal static Style GenericStyle(Type type)
        {
            ResourceDictionary theme;
            lock (genericThemes)
            {
                if (!genericThemes.TryGetValue(type.Assembly, out theme))
                {
                    theme = new ResourceDictionary();
                    using (Stream stream = type.Assembly.GetManifestResourceStream("themes/generic.xaml"))
                        if (stream != null)
                            Fill(theme, XDocument.Load(stream).Root, new Context { Root = theme });
                    genericThemes[type.Assembly] = theme;
                }
            }
            return theme[type] as Style;
        }

        private static object Create(XElement element, Context context)
        {
            Type type = ResolveType(element, element.Name);
            object instance = Activator.CreateInstance(type);
            Fill(instance, element, context);
            return instance;
        }

        private static void Fill(object target, XElement element, Context context)
        {
            var dependencyObject = target as DependencyObject;
            if (dependencyObject != null && target != context.ScopeOwner) dependencyObject.ScopeOwner = context.ScopeOwner;
            context.Stack.Add(target);
            try
            {
                foreach (XAttribute attribute in element.Attributes())
                    SetAttribute(target, element, attribute, context);

                if (target is ControlTemplate)
                {
                    ((ControlTemplate)target).Content = element.Elements().FirstOrDefault();
                    return;
                }

                foreach (XElement child in element.Elements())
                {
                    string local = child.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot > 0)
                    {
                        PropertyInfo property = target.GetType().GetProperty(local.Substring(dot + 1));
                        // An unknown property element is skipped together with its content, where
                        // Silverlight's parser throws.
                        if (property == null) continue;
                        object current = property.GetValue(target, null);
                        foreach (XElement value in child.Elements())
                        {
                            if (current is IDictionary || current is IList) AddTo(current, value, context);
                            else property.SetValue(target, Create(value, context), null);
                        }
                        continue;
                    }
                    if (target is IDictionary)
                    {
                        AddTo(target, child, context);
                        continue;
                    }
                    var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                    if (content == null)
                        throw new InvalidOperationException(target.GetType().Name + " can't hold " + local);
                    PropertyInfo contentProperty = target.GetType().GetProperty(content.Name);
                    object list = contentProperty.GetValue(target, null);
                    if (list is IList && !(list is string)) AddTo(list, child, context);
                    else contentProperty.SetValue(target, Create(child, context), null);
                }
            }
            finally
            {
                context.Stack.RemoveAt(context.Stack.Count - 1);
            }
        }

        private static void AddTo(object collection, XElement element, Context context)
        {
            object value = Create(element, context);
            var dictionary = collection as IDictionary;
            if (dictionary == null)
            {
                ((IList)collection).Add(value);
                return;
            }
            object key = (string)element.Attribute(XName.Get("Key", XamlNs)) ?? (string)element.Attribute(XName.Get("Name", XamlNs));
            if (key == null && value is Style) key = ((Style)value).TargetType;
            dictionary[key] = value;
        }

        private static void SetAttribute(object target, XElement element, XAttribute attribute, Context context)
        {
            if (attribute.IsNamespaceDeclaration) return;
            string name = attribute.Name.LocalName;
            if (attribute.Name.NamespaceName == XamlNs)
            {
                if (name == "Name") Register(target, attribute.Value, context);
                return;
            }
            if (name == "Name")
            {
                Register(target, attribute.Value, context);
                return;
            }
            Type type = target.GetType();
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                Type owner = TryResolveType(element, XName.Get(name.Substring(0, dot), element.Name.NamespaceName));
                MethodInfo setter = owner == null ? null : owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter != null)
                    setter.Invoke(null, new[] { target, ConvertValue(attribute.Value, setter.GetParameters()[1].ParameterType) });
                // An attached property whose owner type or static Set method is not found is
                // dropped silently, where Silverlight throws.
                return;
            }
            EventInfo eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                Delegate handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Root, attribute.Value);
                eventInfo.AddEventHandler(target, handler);
                return;
            }
            PropertyInfo property = type.GetProperty(name);
            // Silverlight throws a XamlParseException for an attribute that names no settable
            // property; this stub skips it.
            if (property == null || !property.CanWrite) return;
            string text = attribute.Value;
            if (text.StartsWith("{Binding"))
            {
                ((FrameworkElement)target).AddBinding(property, ParseBinding(text, context));
                return;
            }
            if (text.StartsWith("{StaticResource"))
            {
                property.SetValue(target, ConvertValue(FindResource(Extension(text)[0], context), property.PropertyType), null);
                return;
            }
            // Any other markup extension, such as TemplateBinding or x:Null, is not evaluated: a
            // string or object property receives the brace text itself.
            object value;
            try
            {
                value = property.PropertyType == typeof(Type) ? ResolveType(element, Qualified(element, text)) : ConvertValue(text, property.PropertyType);
            }
            catch (NotSupportedException)
            {
                // A text that can't be converted leaves the property unset here, where Silverlight
                // fails the load with a XamlParseException. Brush, colour and thickness texts take
                // this path, because ConvertValue has no converter for them.
                return;
            }
            property.SetValue(target, value, null);
        }

        private static void Register(object target, string name, Context context)
        {
            // A name used twice in one scope silently replaces the first entry, so the last one
            // wins, where Silverlight throws because the name already exists.
            context.Names[name] = target;
            var element = target as FrameworkElement;
            if (element != null) element.Name = name;
        }

        /// <summary>The parts of "{Kind a, b=c, d={X y}}" after the kind, split at the top level.</summary>
        private static List<string> Extension(string text)
        {
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOf(' ');
            body = space < 0 ? "" : body.Substring(space + 1);
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= body.Length; i++)
            {
                if (i == body.Length || (body[i] == ',' && depth == 0))
                {
                    string part = body.Substring(start, i - start).Trim();
                    if (part != "") parts.Add(part);
                    start = i + 1;
                }
                else if (body[i] == '{') depth++;
                else if (body[i] == '}') depth--;
            }
            return parts;
        }

        private static Binding ParseBinding(string text, Context context)
        {
            var binding = new Binding();
            foreach (string part in Extension(text))
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                string value = equals < 0 ? part : part.Substring(equals + 1).Trim();
                // Only these four keys are read; others that Silverlight's Binding accepts, such
                // as ElementName, Source, StringFormat or FallbackValue, are dropped silently.
                switch (key)
                {
                    case "Path": binding.Path = new PropertyPath(value); break;
                    case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value); break;
                    case "Converter": binding.Converter = (IValueConverter)FindResource(Extension(value)[0], context); break;
                    case "ConverterParameter": binding.ConverterParameter = value; break;
                }
            }
            return binding;
        }

        /// <summary>The element's resources, then its ancestors', the app's and the theme's.</summary>
        private static object FindResource(string key, Context context)
        {
            for (int i = context.Stack.Count - 1; i >= 0; i--)
            {
                var element = context.Stack[i] as FrameworkElement;
                if (element != null && element.Resources.Contains(key)) return element.Resources[key];
                var dictionary = context.Stack[i] as ResourceDictionary;
                if (dictionary != null && dictionary.Contains(key)) return dictionary[key];
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
            if (Application.Theme.Contains(key)) return Application.Theme[key];
            // Silverlight reports a missing resource, an unknown type or a child with no content
            // property as a XamlParseException; this stub throws InvalidOperationException for all
            // three.
            throw new InvalidOperationException("Cannot find a Resource with the Name/Key " + key);
        }

        private static XName Qualified(XElement element, string prefixed)
        {
            int colon = prefixed.IndexOf(':');
            if (colon < 0) return XName.Get(prefixed, element.GetDefaultNamespace().NamespaceName);
            return XName.Get(prefixed.Substring(colon + 1), element.GetNamespaceOfPrefix(prefixed.Substring(0, colon)).NamespaceName);
        }

        private static Type ResolveType(XElement element, XName name)
        {
            Type type = TryResolveType(element, name);
            if (type == null) throw new InvalidOperationException("Unknown XAML type " + name);
            return type;
        }

        private static Type TryResolveType(XElement element, XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> namespaces;
            if (ns == Presentation) namespaces = PresentationNamespaces;
            else if (ns.StartsWith("clr-namespace:")) namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            else return null;
            foreach (string clr in namespaces)
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(clr + "." + name.LocalName);
                    if (type != null) return type;
                }
            return null;
        }

        /// <summary>Converts a XAML text or a bound value to a property's type.</summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (type == typeof(object)) return value;
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            string text = value as string;
            if (text != null)
            {
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
                if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
                if (type == typeof(PropertyPath)) return new PropertyPath(text);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            throw new NotSupportedException("Can't convert " + value + " to " + type.Name);
        }
    }
}
