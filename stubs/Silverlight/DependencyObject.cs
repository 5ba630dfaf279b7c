// Stand-in for the Silverlight runtime's dependency property system (System.Windows):
// per-owner registration, metadata defaults, change callbacks only on a real change, bindings.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Data;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();
        private readonly PropertyMetadata metadata;

        private DependencyProperty(Type propertyType, PropertyMetadata metadata)
        {
            PropertyType = propertyType;
            this.metadata = metadata;
        }

        internal Type PropertyType { get; }
        internal PropertyChangedCallback Callback => metadata?.PropertyChangedCallback;

        internal object DefaultValue =>
            metadata?.DefaultValue ?? (PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null);

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var property = new DependencyProperty(propertyType, typeMetadata);
            lock (registered)
            {
                if (!registered.TryGetValue(ownerType, out var byName))
                {
                    registered[ownerType] = byName = new Dictionary<string, DependencyProperty>();
                }
                byName[name] = property;
            }
            return property;
        }

        /// <summary>Finds the property registered under this name by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                lock (registered)
                {
                    if (registered.TryGetValue(type, out var byName) && byName.TryGetValue(name, out var property))
                    {
                        return property;
                    }
                }
            }
            return null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, BindingExpression> bindings = new Dictionary<DependencyProperty, BindingExpression>();

        /// <summary>Raised after any property of this object changed; bindings listen to it.</summary>
        internal event Action<DependencyProperty> ValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out var value) ? value : GetDefaultValue(dp);
        }

        internal virtual object GetDefaultValue(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            SetValue(dp, value, true);
        }

        internal void SetValue(DependencyProperty dp, object value, bool updateSource)
        {
            object oldValue = GetValue(dp);
            // There is no type check here, so a value of the wrong type is stored, where
            // Silverlight throws an ArgumentException.
            values[dp] = value;
            if (Equals(oldValue, value))
            {
                return;
            }
            OnValueChanged(dp, oldValue, value);
            // A OneWay binding stays attached after a local value is set, whereas in Silverlight
            // the local value replaces that binding.
            if (updateSource && bindings.TryGetValue(dp, out var expression) && expression.ParentBinding.Mode == BindingMode.TwoWay)
            {
                expression.UpdateSource();
            }
        }

        internal void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            dp.Callback?.Invoke(this, new DependencyPropertyChangedEventArgs(oldValue, newValue));
            ValueChanged?.Invoke(dp);
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            if (bindings.TryGetValue(dp, out var old))
            {
                old.Detach();
            }
            var expression = new BindingExpression(this, dp, binding);
            bindings[dp] = expression;
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return bindings.TryGetValue(dp, out var expression) ? expression : null;
        }

        internal IEnumerable<BindingExpression> Bindings => new List<BindingExpression>(bindings.Values);
    }

    /// <summary>A dependency object that is also an observable list.</summary>
    public class DependencyObjectCollection<T> : DependencyObject, IEnumerable<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Only adding, clearing, counting and reading by index exist here; Silverlight's
        /// DependencyObjectCollection&lt;T&gt; is a full IList&lt;T&gt; that also inserts, removes
        /// and replaces items.
        /// </summary>
        private readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index] => items[index];

        public int Count => items.Count;

        public void Add(T item)
        {
            items.Add(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, items.Count - 1));
        }

        public void Clear()
        {
            items.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
