// Stand-in for the RIA Services 1.0 DomainDataSource and its descriptors (System.Windows.Controls),
// used by parts 001, 003 and 005. It loads the query's entities but does not filter, sort or
// group them: the controls' result is the descriptors it holds.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.DomainServices.Client;

namespace System.Windows.Controls
{
    /// <summary>Part 005's names first, then the ones part 003 uses.</summary>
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
        /// <summary>
        /// This and the five names after it are not in RIA Services' FilterOperator, whose members
        /// are only the ten names above.
        /// </summary>
        IsContainsTo,
        IsDoesNotContainsTo,
        IsStartWithTo,
        IsGreaterThanTo,
        IsLessThanTo,
        IsEndWithTo,
    }

    public class FilterDescriptor : DependencyObject
    {
        public static readonly DependencyProperty PropertyPathProperty = DependencyProperty.Register("PropertyPath", typeof(string), typeof(FilterDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty OperatorProperty = DependencyProperty.Register("Operator", typeof(FilterOperator), typeof(FilterDescriptor), new PropertyMetadata(FilterOperator.IsEqualTo));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(FilterDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty IgnoredValueProperty = DependencyProperty.Register("IgnoredValue", typeof(object), typeof(FilterDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty IsCaseSensitiveProperty = DependencyProperty.Register("IsCaseSensitive", typeof(bool), typeof(FilterDescriptor), new PropertyMetadata(false));

        public FilterDescriptor() { }

        public FilterDescriptor(string propertyPath, FilterOperator filterOperator, object filterValue)
        {
            PropertyPath = propertyPath;
            Operator = filterOperator;
            Value = filterValue;
        }

        public string PropertyPath { get => (string)GetValue(PropertyPathProperty); set => SetValue(PropertyPathProperty, value); }
        public FilterOperator Operator { get => (FilterOperator)GetValue(OperatorProperty); set => SetValue(OperatorProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public object IgnoredValue { get => GetValue(IgnoredValueProperty); set => SetValue(IgnoredValueProperty, value); }
        public bool IsCaseSensitive { get => (bool)GetValue(IsCaseSensitiveProperty); set => SetValue(IsCaseSensitiveProperty, value); }
    }

    public class SortDescriptor : DependencyObject
    {
        public static readonly DependencyProperty PropertyPathProperty = DependencyProperty.Register("PropertyPath", typeof(string), typeof(SortDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(ListSortDirection), typeof(SortDescriptor), new PropertyMetadata(ListSortDirection.Ascending));

        public SortDescriptor() { }

        public SortDescriptor(string propertyPath, ListSortDirection direction)
        {
            PropertyPath = propertyPath;
            Direction = direction;
        }

        public string PropertyPath { get => (string)GetValue(PropertyPathProperty); set => SetValue(PropertyPathProperty, value); }
        public ListSortDirection Direction { get => (ListSortDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
    }

    public class GroupDescriptor : DependencyObject
    {
        public static readonly DependencyProperty PropertyPathProperty = DependencyProperty.Register("PropertyPath", typeof(string), typeof(GroupDescriptor), new PropertyMetadata(null));

        public GroupDescriptor() { }

        public GroupDescriptor(string propertyPath)
        {
            PropertyPath = propertyPath;
        }

        public string PropertyPath { get => (string)GetValue(PropertyPathProperty); set => SetValue(PropertyPathProperty, value); }
    }

    /// <summary>The loaded entities and which one is current.</summary>
    public class DomainDataSourceView
    {
        private readonly List<Entity> entities;

        internal DomainDataSourceView(IEnumerable<Entity> entities)
        {
            this.entities = entities.ToList();
            CurrentItem = this.entities.FirstOrDefault();
        }

        public object CurrentItem { get; private set; }
        public bool IsEmpty => entities.Count == 0;

        public bool MoveCurrentToFirst()
        {
            CurrentItem = entities.FirstOrDefault();
            return CurrentItem != null;
        }
    }

    public class DomainDataSource : Control
    {
        public DomainDataSource()
        {
            DataView = new DomainDataSourceView(new Entity[0]);
        }

        public DomainContext DomainContext { get; set; }
        public string QueryName { get; set; }
        public DomainDataSourceView DataView { get; private set; }
        public DependencyObjectCollection<FilterDescriptor> FilterDescriptors { get; } = new DependencyObjectCollection<FilterDescriptor>();
        public DependencyObjectCollection<SortDescriptor> SortDescriptors { get; } = new DependencyObjectCollection<SortDescriptor>();
        public DependencyObjectCollection<GroupDescriptor> GroupDescriptors { get; } = new DependencyObjectCollection<GroupDescriptor>();

        /// <summary>Runs the DomainContext's method named QueryName (or QueryName + "Query") and keeps its entities.</summary>
        public void Load()
        {
            // Entities are read at once, so DataView holds them when Load returns. RIA Services'
            // DomainDataSource loads asynchronously and fills its view only after the load
            // completes.
            DataView = new DomainDataSourceView(DomainContext.Query(QueryName));
        }
    }
}
