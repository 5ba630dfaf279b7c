using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
#if PART001
using System.Windows.Controls.Data;
#endif
#if PART002 || PART004
using System.Windows.Data;
#endif

namespace SystemWindowsControls.Example
{
    /// <summary>An entity as a host's RIA Services client has it; part 003 lists only [DataMember] properties.</summary>
    public class Customer : Entity
    {
        [DataMember, Display(Name = "Customer name")]
        public string Name { get; set; }
        [DataMember, Display(Name = "Town")]
        public string City { get; set; }
        [DataMember]
        public int Age { get; set; }
    }

    public class ShopContext : DomainContext
    {
        public EntityQuery<Customer> GetCustomersQuery()
        {
            return new EntityQuery<Customer>(new List<Customer>
            {
                new Customer { Name = "Ann", City = "Oslo", Age = 30 },
                new Customer { Name = "Bob", City = "Rome", Age = 40 },
            });
        }
    }

    /// <summary>
    /// Loads a DomainDataSource, places each control of the part chosen with -p:Part=NNN on it,
    /// uses it through its template as a person would, and prints what the source holds after
    /// each Apply and the field each row shows. Part 001 has no control: its helpers are used on
    /// the source as a control does.
    /// </summary>
    public static class Program
    {
#if PART003 || PART005
        // These parts show a field by its [Display] name.
        private const string City = "Town";
#else
        private const string City = "City";
#endif
#if PART003
        private const string StartsWith = "IsStartWithTo";
#else
        private const string StartsWith = "StartsWith";
#endif

        public static void Main()
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            source.Load();

#if PART001
            source.FilterDescriptors.Add(new FilterDescriptor("City", FilterOperator.StartsWith, "Os"));
            List<DomainEntityField> fields = Utilities.GetListOfDomainEntityFields(source, new List<string>(), new List<string>(), new DomainEntityFieldCollection());
            foreach (DomainEntityField field in fields)
            {
                Console.WriteLine("Field: {0} shown as '{1}'", field.PropertyPath, field.DisplayName);
            }

            var items = new List<DataGridFilterItem>();
            Utilities.GetDDSFilterDescriptorsCopy(source, fields, items);
            items[0].FilterDescriptor.Value = "Ro";
            items.Add(new DataGridFilterItem(fields) { FilterDescriptor = new FilterDescriptor("Age", FilterOperator.IsGreaterThan, 35) });
            Console.WriteLine("Source equals the edited copy: {0}", Utilities.DDSFilterDescriptorsEqual(source, items));
            Utilities.SetToDDSFilterDescriptorsCopy(source, items);
            Console.WriteLine("Source equals the copy written back: {0}", Utilities.DDSFilterDescriptorsEqual(source, items));
            foreach (FilterDescriptor descriptor in source.FilterDescriptors)
            {
                Console.WriteLine("  FilterDescriptor: {0} {1} '{2}'", descriptor.PropertyPath, descriptor.Operator, descriptor.Value);
            }
#else
            var filter = Place(new DataFilter { DomainDataSource = source });
            DataGrid grid = Host.Find<DataGrid>(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            object row = Host.Rows(grid)[0];
            Host.Pick(grid, row, 0, City);
            Host.Pick(grid, row, 1, StartsWith);
            Host.Type(grid, row, 2, "Os");
#if PART003
            Host.Type(grid, row, 3, "any");
            Host.Edit<CheckBox>(grid, row, 4).PerformClick();
#endif
            Apply(filter, grid, source);

            var sort = Place(new DataSort { DomainDataSource = source });
            grid = Host.Find<DataGrid>(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            row = Host.Rows(grid)[0];
            Host.Pick(grid, row, 0, "Age");
            Host.Pick(grid, row, 1, "Descending");
            Apply(sort, grid, source);

            var group = Place(new DataGroup { DomainDataSource = source });
            grid = Host.Find<DataGrid>(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Host.Pick(grid, Host.Rows(grid)[0], 0, City);
            Apply(group, grid, source);
#endif
        }

        /// <summary>Builds the control's template and lays it out, as a host's layout pass does.</summary>
        private static T Place<T>(T control) where T : Control
        {
            control.ApplyTemplate();
            control.UpdateLayout();
            return control;
        }

        /// <summary>Presses Apply, then prints the source's descriptors and the field of each row.</summary>
        private static void Apply(Control control, DataGrid grid, DomainDataSource source)
        {
            Host.Click(control, "btnApply");
            Console.WriteLine("{0} after Apply:", control.GetType().Name);
            foreach (FilterDescriptor descriptor in source.FilterDescriptors)
            {
#if PART003
                Console.WriteLine("  FilterDescriptor: {0} {1} '{2}' ignored '{3}' case-sensitive {4}", descriptor.PropertyPath, descriptor.Operator, descriptor.Value, descriptor.IgnoredValue, descriptor.IsCaseSensitive);
#else
                Console.WriteLine("  FilterDescriptor: {0} {1} '{2}'", descriptor.PropertyPath, descriptor.Operator, descriptor.Value);
#endif
            }
#if PART002 || PART004
            foreach (SortDescriptor descriptor in source.SortDescriptors)
            {
                Console.WriteLine("  SortDescriptor: {0} {1}", descriptor.PropertyPath.Value, descriptor.Direction);
            }
            foreach (GroupDescriptor descriptor in source.GroupDescriptors)
            {
                Console.WriteLine("  GroupDescriptor: {0}", descriptor.PropertyPath.Value);
            }
#else
            foreach (SortDescriptor descriptor in source.SortDescriptors)
            {
                Console.WriteLine("  SortDescriptor: {0} {1}", descriptor.PropertyPath, descriptor.Direction);
            }
            foreach (GroupDescriptor descriptor in source.GroupDescriptors)
            {
                Console.WriteLine("  GroupDescriptor: {0}", descriptor.PropertyPath);
            }
#endif
            foreach (object item in Host.Rows(grid))
            {
                Console.WriteLine("  row shows field: {0}", Host.Cell(grid, item, 0));
            }
        }
    }
}
