// Stand-in for the older RIA Services DomainDataSource API that parts 002 and 004 are written
// against: descriptors and their collections in System.Windows.Data, a settable FilterDescriptors,
// Sort/GroupDescriptor.PropertyPath with a settable Value. It loads but does not filter data.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Data;

namespace System.Windows.Data
{
    /// <summary>Base of the descriptors: raises PropertyChanged when a property is set.</summary>
    public abstract class Descriptor : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public enum FilterOperator
    {
        Contains,
        EndsWith,
        IsContainedIn,
        IsEqualTo,
        IsGreaterThan,
        IsGreaterThanOrEqualTo,
        IsLessThan,
        IsLessThanOrEqualTo,
        IsNotEqualTo,
        StartsWith,
    }

    public enum SortDirection
    {
        Ascending,
        Descending,
    }

    public class FilterDescriptor : Descriptor
    {
        private string propertyPath;
        private FilterOperator filterOperator;
        private object value;

        public FilterDescriptor() { }

        public FilterDescriptor(string propertyPath, FilterOperator filterOperator, object value)
        {
            this.propertyPath = propertyPath;
            this.filterOperator = filterOperator;
            this.value = value;
        }

        public string PropertyPath { get => propertyPath; set => Set(ref propertyPath, value); }
        public FilterOperator Operator { get => filterOperator; set => Set(ref filterOperator, value); }
        public object Value { get => value; set => Set(ref this.value, value); }
    }

    /// <summary>The field a sort or group descriptor is on; its Value can be changed in place.</summary>
    public class DescriptorPropertyPath : Descriptor
    {
        private object value;

        public object Value { get => value; set => Set(ref this.value, value); }
    }

    public class SortDescriptor : Descriptor
    {
        private SortDirection direction;

        public SortDescriptor(string propertyPath, SortDirection direction)
        {
            PropertyPath = new DescriptorPropertyPath { Value = propertyPath };
            this.direction = direction;
        }

        public DescriptorPropertyPath PropertyPath { get; }
        public SortDirection Direction { get => direction; set => Set(ref direction, value); }
    }

    public class GroupDescriptor : Descriptor
    {
        public GroupDescriptor(string propertyPath)
        {
            PropertyPath = new DescriptorPropertyPath { Value = propertyPath };
        }

        public DescriptorPropertyPath PropertyPath { get; }
    }

    public class FilterDescriptorCollection : ObservableCollection<FilterDescriptor> { }
    public class SortDescriptorCollection : ObservableCollection<SortDescriptor> { }
    public class GroupDescriptorCollection : ObservableCollection<GroupDescriptor> { }
}

namespace System.Windows.Controls
{
    /// <summary>The loaded entities, the first one current.</summary>
    public class DomainDataSourceView
    {
        private readonly List<Entity> entities;

        internal DomainDataSourceView(IEnumerable<Entity> entities)
        {
            this.entities = entities.ToList();
        }

        public object CurrentItem => entities.FirstOrDefault();
    }

    public class DomainDataSource : Control
    {
        public static readonly DependencyProperty FilterDescriptorsProperty = DependencyProperty.Register("FilterDescriptors", typeof(FilterDescriptorCollection), typeof(DomainDataSource), new PropertyMetadata(null));
        private readonly SortDescriptorCollection sortDescriptors = new SortDescriptorCollection();
        private readonly GroupDescriptorCollection groupDescriptors = new GroupDescriptorCollection();

        public DomainDataSource()
        {
            FilterDescriptors = new FilterDescriptorCollection();
            DataView = new DomainDataSourceView(new Entity[0]);
        }

        public DomainContext DomainContext { get; set; }
        public string QueryName { get; set; }
        public DomainDataSourceView DataView { get; private set; }

        public FilterDescriptorCollection FilterDescriptors
        {
            get { return (FilterDescriptorCollection)GetValue(FilterDescriptorsProperty); }
            set { SetValue(FilterDescriptorsProperty, value); }
        }

        public SortDescriptorCollection SortDescriptors => sortDescriptors;
        public GroupDescriptorCollection GroupDescriptors => groupDescriptors;

        /// <summary>Runs the DomainContext's method named QueryName (or QueryName + "Query") and keeps its entities.</summary>
        public void Load()
        {
            // Entities are read at once, so DataView holds them when Load returns. A RIA Services
            // DomainDataSource loads asynchronously and has its entities only after the load
            // completes.
            DataView = new DomainDataSourceView(DomainContext.Query(QueryName));
        }
    }
}
