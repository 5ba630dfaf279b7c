// Stand-in for Silverlight's XAML loader: reads Themes/generic.xaml of a control's assembly and
// builds elements from it (x:Name, x:Key, property elements, {Binding}, {StaticResource},
// templates kept to be built later).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlReader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// The default XAML namespace resolves only into these two CLR namespaces, while
        /// Silverlight's also covers others such as System.Windows.Shapes and System.Windows.Media.
        /// </summary>
        private static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls" };
        private static readonly Dictionary<Assembly, ResourceDictionary> generic = new Dictionary<Assembly, ResourceDictionary>();

        private sealed class Context
        {
            public ResourceDictionary Resources;
            public Dictionary<string, object> Names;
            public Type StyleTargetType;
        }

        /// <summary>The resources of Themes/generic.xaml embedded in the assembly (empty when there is none).</summary>
        internal static ResourceDictionary GenericResources(Assembly assembly)
        {
            lock (generic)
            {
                if (!generic.TryGetValue(assembly, out var resources))
                {
                    string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("generic.xaml", StringComparison.OrdinalIgnoreCase));
                    resources = new ResourceDictionary();
                    if (name != null)
                    {
                        using (Stream stream = assembly.GetManifestResourceStream(name))
                        {
                            XElement root = XDocument.Load(stream).Root;
                            var context = new Context { Resources = resources, Names = new Dictionary<string, object>() };
                            foreach (XElement child in root.Elements())
                            {
                                AddChild(resources, Create(child, context, out object key), key);
                            }
                        }
                    }
                    generic[assembly] = resources;
                }
                return resources;
            }
        }

        internal static object Build(XElement element, ResourceDictionary resources, Dictionary<string, object> names)
        {
            return Create(element, new Context { Resources = resources, Names = names }, out _);
        }

        private static object Create(XElement element, Context context, out object key)
        {
            Type type = ResolveType(element, element.Name);
            object instance = Activator.CreateInstance(type);
            key = null;
            if (instance is FrameworkTemplate template)
            {
                template.Content = element.Elements().FirstOrDefault();
                template.Resources = context.Resources;
            }
            if (instance is Style style)
            {
                style.TargetType = ResolveType(element, (string)element.Attribute("TargetType"));
                context = new Context { Resources = context.Resources, Names = context.Names, StyleTargetType = style.TargetType };
            }
            XElement resourcesElement = element.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith(".Resources"));
            if (resourcesElement != null && instance is FrameworkElement withResources)
            {
                withResources.Resources.Outer = context.Resources;
                context = new Context { Resources = withResources.Resources, Names = context.Names, StyleTargetType = context.StyleTargetType };
                foreach (XElement child in resourcesElement.Elements())
                {
                    AddChild(withResources.Resources, Create(child, context, out object childKey), childKey);
                }
            }
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace && name == "Key")
                {
                    key = attribute.Value;
                }
                else if (name == "Name")
                {
                    context.Names[attribute.Value] = instance;
                    (instance as DependencyObject)?.SetValue(FrameworkElement.NameProperty, attribute.Value);
                }
                else if (!(instance is Style && name == "TargetType") && !(instance is FrameworkTemplate))
                {
                    SetMember(element, instance, name, attribute.Value, context);
                }
            }
            if (instance is Style keyless && key == null)
            {
                key = keyless.TargetType;
            }
            if (instance is FrameworkTemplate)
            {
                return instance;
            }
            foreach (XElement child in element.Elements().Where(e => e != resourcesElement))
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    SetChildren(instance, child.Name.LocalName.Substring(dot + 1), child.Elements(), context);
                }
                else
                {
                    SetChildren(instance, ContentProperty(instance.GetType()), new[] { child }, context);
                }
            }
            return instance;
        }

        private static string ContentProperty(Type type)
        {
            return type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
        }

        private static void SetChildren(object instance, string propertyName, IEnumerable<XElement> children, Context context)
        {
            PropertyInfo property = instance.GetType().GetProperty(propertyName);
            foreach (XElement child in children)
            {
                object value = Create(child, context, out object key);
                if (property.CanWrite && property.PropertyType.IsInstanceOfType(value))
                {
                    property.SetValue(instance, value);
                }
                else
                {
                    AddChild(property.GetValue(instance), value, key);
                }
            }
        }

        private static void AddChild(object collection, object value, object key)
        {
            if (collection is IDictionary dictionary)
            {
                dictionary[key] = value;
            }
            else
            {
                ((IList)collection).Add(value);
            }
        }

        private static void SetMember(XElement element, object instance, string name, string text, Context context)
        {
            if (instance is Setter setter)
            {
                setter.Property = DependencyProperty.Find(context.StyleTargetType, text);
                return;
            }
            DependencyProperty dp;
            PropertyInfo property = null;
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                dp = DependencyProperty.Find(ResolveType(element, name.Substring(0, dot)), name.Substring(dot + 1));
            }
            else
            {
                property = instance.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                dp = DependencyProperty.Find(instance.GetType(), name);
            }
            Type propertyType = property?.PropertyType ?? dp?.PropertyType ?? typeof(object);
            object value = Evaluate(element, text, propertyType, context);
            if (value is Binding binding && !typeof(Binding).IsAssignableFrom(propertyType))
            {
                ((DependencyObject)instance).SetBinding(dp, binding);
            }
            else if (property != null && property.CanWrite)
            {
                property.SetValue(instance, value);
            }
            else
            {
                ((DependencyObject)instance).SetValue(dp, value);
            }
        }

        /// <summary>The value of an attribute: a markup extension, else the text converted to the type.</summary>
        private static object Evaluate(XElement element, string text, Type type, Context context)
        {
            string trimmed = text.Trim();
            if (!trimmed.StartsWith("{"))
            {
                return Convert(element, text, type);
            }
            string body = trimmed.Substring(1, trimmed.Length - 2).Trim();
            int space = body.IndexOf(' ');
            string extension = space < 0 ? body : body.Substring(0, space);
            List<string> parts = SplitArguments(space < 0 ? string.Empty : body.Substring(space + 1));
            // Only these two extensions are read; others such as TemplateBinding or x:Null end in
            // NotSupportedException, while Silverlight's parser handles them.
            switch (extension)
            {
                case "StaticResource":
                    return context.Resources.Find(parts[0]);
                case "Binding":
                    var binding = new Binding();
                    foreach (string part in parts)
                    {
                        int equals = part.IndexOf('=');
                        string argument = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                        string argumentValue = equals < 0 ? part : part.Substring(equals + 1).Trim();
                        // Arguments other than Path, Mode and Source, such as Converter or
                        // ElementName, are ignored without error here, unlike in Silverlight.
                        switch (argument)
                        {
                            case "Path": binding.Path = new PropertyPath(argumentValue); break;
                            case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), argumentValue); break;
                            case "Source": binding.Source = Evaluate(element, argumentValue, typeof(object), context); break;
                        }
                    }
                    return binding;
            }
            throw new NotSupportedException("Markup extension " + extension);
        }

        private static List<string> SplitArguments(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                depth += text[i] == '{' ? 1 : text[i] == '}' ? -1 : 0;
                if (text[i] == ',' && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            if (text.Trim().Length > 0)
            {
                parts.Add(text.Substring(start).Trim());
            }
            return parts;
        }

        private static object Convert(XElement element, string text, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain == typeof(Type))
            {
                return ResolveType(element, text);
            }
            // Types that are not IConvertible, such as Thickness or brushes, get the raw text,
            // where Silverlight applies type converters.
            if (plain == typeof(object) || plain == typeof(string) || !typeof(IConvertible).IsAssignableFrom(plain))
            {
                return text;
            }
            return System.Convert.ChangeType(text, plain, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(XElement element, string prefixedName)
        {
            int colon = prefixedName.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(prefixedName.Substring(0, colon));
            return ResolveType(element, ns + prefixedName.Substring(colon + 1));
        }

        private static Type ResolveType(XElement element, XName name)
        {
            string localName = name.LocalName.Split('.')[0];
            IEnumerable<string> fullNames;
            if (name.NamespaceName.StartsWith("clr-namespace:"))
            {
                // The assembly= part after the semicolon is dropped and every loaded assembly is
                // searched, where Silverlight looks only in the named assembly.
                fullNames = new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + localName };
            }
            else
            {
                fullNames = PresentationNamespaces.Select(ns => ns + "." + localName);
            }
            foreach (string fullName in fullNames)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(fullName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            // Silverlight's parser reports an unknown type as a XamlParseException rather than an
            // InvalidOperationException.
            throw new InvalidOperationException("Unknown XAML type " + name);
        }
    }
}
