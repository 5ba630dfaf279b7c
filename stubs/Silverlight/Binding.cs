// Stand-in for Silverlight's data binding (System.Windows.Data): a dotted path on Source or on the
// DataContext, OneWay/TwoWay, following dependency properties and INotifyPropertyChanged sources.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay,
        TwoWay,
    }

    public class Binding
    {
        /// <summary>
        /// Silverlight's Binding also has Converter, ElementName, RelativeSource and FallbackValue;
        /// this one has only Path, Source and Mode, so a binding can't use any of those.
        /// </summary>
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
    }

    public class BindingExpression
    {
        private readonly DependencyObject target;
        private readonly DependencyProperty property;
        private readonly List<Action> unsubscribe = new List<Action>();
        private object leafObject;
        private string leafName;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; }

        private object ResolveSource()
        {
            if (ParentBinding.Source != null)
            {
                return ParentBinding.Source;
            }
            return (target as FrameworkElement)?.DataContext;
        }

        /// <summary>Walks the path again, listening to every step, and updates the target.</summary>
        internal void Refresh()
        {
            Detach();
            object current = ResolveSource();
            // Paths are split only on dots. Silverlight's indexer steps such as Items[0] and
            // parenthesised attached properties are not parsed here: such a step is read as a
            // plain name.
            string[] steps = string.IsNullOrEmpty(ParentBinding.Path?.Path) || ParentBinding.Path.Path == "." ? new string[0] : ParentBinding.Path.Path.Split('.');
            leafObject = null;
            leafName = null;
            for (int i = 0; i < steps.Length && current != null; i++)
            {
                Listen(current, steps[i]);
                leafObject = current;
                leafName = steps[i];
                current = ReadProperty(current, steps[i], out bool found);
                if (!found)
                {
                    current = null;
                    leafObject = null;
                }
            }
            target.SetValue(property, ConvertTo(current, property.PropertyType), false);
        }

        internal void Detach()
        {
            foreach (Action action in unsubscribe)
            {
                action();
            }
            unsubscribe.Clear();
        }

        private void Listen(object source, string name)
        {
            if (source is DependencyObject dependencyObject && DependencyProperty.Find(source.GetType(), name) is DependencyProperty dp)
            {
                Action<DependencyProperty> handler = changed => { if (changed == dp) Refresh(); };
                dependencyObject.ValueChanged += handler;
                unsubscribe.Add(() => dependencyObject.ValueChanged -= handler);
            }
            else if (source is INotifyPropertyChanged notifying)
            {
                PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Refresh(); };
                notifying.PropertyChanged += handler;
                unsubscribe.Add(() => notifying.PropertyChanged -= handler);
            }
        }

        private static object ReadProperty(object source, string name, out bool found)
        {
            PropertyInfo info = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (info != null && info.GetIndexParameters().Length == 0)
            {
                found = true;
                return info.GetValue(source);
            }
            if (source is DependencyObject dependencyObject && DependencyProperty.Find(source.GetType(), name) is DependencyProperty dp)
            {
                found = true;
                return dependencyObject.GetValue(dp);
            }
            found = false;
            return null;
        }

        /// <summary>Writes the target's value to the source's property at the end of the path.</summary>
        public void UpdateSource()
        {
            if (leafObject == null)
            {
                return;
            }
            object value = target.GetValue(property);
            PropertyInfo info = leafObject.GetType().GetProperty(leafName, BindingFlags.Public | BindingFlags.Instance);
            if (info != null && info.CanWrite && info.GetSetMethod() != null)
            {
                object converted = ConvertTo(value, info.PropertyType);
                if (converted != null || !info.PropertyType.IsValueType || Nullable.GetUnderlyingType(info.PropertyType) != null)
                {
                    info.SetValue(leafObject, converted);
                }
            }
            else if (leafObject is DependencyObject dependencyObject && DependencyProperty.Find(leafObject.GetType(), leafName) is DependencyProperty dp)
            {
                dependencyObject.SetValue(dp, ConvertTo(value, dp.PropertyType));
            }
        }

        /// <summary>Converts a value the way a binding does, or gives null when it can't.</summary>
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (plain == typeof(string))
                {
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (plain.IsEnum)
                {
                    return Enum.Parse(plain, value.ToString(), true);
                }
                if (value is IConvertible)
                {
                    return Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is ArgumentException || exception is OverflowException)
            {
            }
            return null;
        }
    }
}
