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
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();
        private readonly PropertyMetadata metadata;

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            this.metadata = metadata;
        }

        internal string Name { get; }
        internal Type PropertyType { get; }
        internal Type OwnerType { get; }
        internal PropertyChangedCallback Callback => metadata?.PropertyChangedCallback;

        internal object DefaultValue =>
            metadata?.DefaultValue ?? (PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null);

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var property = new DependencyProperty(name, propertyType, ownerType, typeMetadata);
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
            values[dp] = value;
            if (Equals(oldValue, value))
            {
                return;
            }
            OnValueChanged(dp, oldValue, value);
            if (updateSource && bindings.TryGetValue(dp, out var expression) && expression.ParentBinding.Mode == BindingMode.TwoWay)
            {
                expression.UpdateSource();
            }
        }

        internal void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            dp.Callback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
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
    public class DependencyObjectCollection<T> : DependencyObject, IList<T>, INotifyCollectionChanged
    {
        private readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index]
        {
            get => items[index];
            set
            {
                T old = items[index];
                items[index] = value;
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(T item) => Insert(items.Count, item);

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            items.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
