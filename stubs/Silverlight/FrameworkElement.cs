// Stand-in for the Silverlight runtime's element tree (System.Windows): names, DataContext
// inheritance, resources, styles and templates read from XAML, LayoutUpdated raised down the
// tree, VisualTreeHelper's walk of it, events raised by their own element only (nothing routes
// them), MessageBox.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>Names the property that a XAML element's child elements go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The stand-in never runs inside a designer.</summary>
        public static bool GetIsInDesignMode(System.Windows.DependencyObject element)
        {
            return false;
        }
    }
}

namespace System.Windows
{
    /// <summary>Writes the message to standard output and returns at once.</summary>
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        /// <summary>The dictionary a lookup goes on to when a key is not found here.</summary>
        internal ResourceDictionary Outer { get; set; }

        internal object Find(object key)
        {
            for (ResourceDictionary dictionary = this; dictionary != null; dictionary = dictionary.Outer)
            {
                if (dictionary.TryGetValue(key, out object value))
                {
                    return value;
                }
            }
            return null;
        }
    }

    public class Setter
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    [Markup.ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    /// <summary>Keeps its XAML and builds a new tree from it each time it is loaded.</summary>
    public abstract class FrameworkTemplate
    {
        internal XElement Content { get; set; }
        internal ResourceDictionary Resources { get; set; }

        internal FrameworkElement Build(Dictionary<string, object> names)
        {
            return Content == null ? null : XamlReader.Build(Content, Resources, names) as FrameworkElement;
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return Build(new Dictionary<string, object>());
        }
    }

    public class UIElement : DependencyObject
    {
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(OnDataContextChanged));
        private ResourceDictionary resources;

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public DependencyObject Parent { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        public event EventHandler LayoutUpdated;

        /// <summary>What a host does when it lays the element out: LayoutUpdated is raised through the tree.</summary>
        public void UpdateLayout()
        {
            LayoutUpdated?.Invoke(this, EventArgs.Empty);
            foreach (FrameworkElement child in LogicalChildren)
            {
                child.UpdateLayout();
            }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { yield break; }
        }

        internal override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty && Parent is FrameworkElement parent)
            {
                return parent.DataContext;
            }
            return base.GetDefaultValue(dp);
        }

        internal void SetParent(DependencyObject parent)
        {
            object oldContext = DataContext;
            Parent = parent;
            if (!Equals(oldContext, DataContext))
            {
                OnValueChanged(DataContextProperty, oldContext, DataContext);
            }
        }

        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            foreach (var expression in element.Bindings)
            {
                if (expression.ParentBinding.Source == null)
                {
                    expression.Refresh();
                }
            }
            foreach (FrameworkElement child in element.LogicalChildren)
            {
                if (!child.HasLocalValue(DataContextProperty))
                {
                    child.OnValueChanged(DataContextProperty, e.OldValue, e.NewValue);
                }
            }
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>Walks the elements a template built, as a host finds what a person sees.</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            return (reference as FrameworkElement)?.LogicalChildren.Count() ?? 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).LogicalChildren.ElementAt(childIndex);
        }
    }
}
