using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SystemWindowsControls.Example
{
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
    /// Part 003 (RIA Services 1.0, commands): loads a DomainDataSource, places each control on it,
    /// lays it out (which finds the entity's fields), uses it through its template as a person
    /// would, and prints what the source holds after each Apply.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            source.Load();

            var filter = Place(new DataFilter { DomainDataSource = source });
            DataGrid grid = Host.Find<DataGrid>(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            object row = Host.Rows(grid)[0];
            Choose(grid, row, 0, "Town");
            Choose(grid, row, 1, "IsStartWithTo");
            Host.Type(grid, row, 2, "Os");
            Host.Type(grid, row, 3, "any");
            Host.Edit<CheckBox>(grid, row, 4).PerformClick();
            Apply(filter, source);

            var sort = Place(new DataSort { DomainDataSource = source });
            grid = Host.Find<DataGrid>(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            row = Host.Rows(grid)[0];
            Choose(grid, row, 0, "Age");
            Choose(grid, row, 1, "Descending");
            Apply(sort, source);

            var group = Place(new DataGroup { DomainDataSource = source });
            grid = Host.Find<DataGrid>(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Choose(grid, Host.Rows(grid)[0], 0, "Town");
            Apply(group, source);
        }

        /// <summary>Builds the control's template and lays it out as a host's layout pass does.</summary>
        private static T Place<T>(T control) where T : Control
        {
            control.ApplyTemplate();
            control.UpdateLayout();
            return control;
        }

        /// <summary>Begins editing the cell and picks the item the combo box shows as the given text.</summary>
        private static void Choose(DataGrid grid, object row, int column, string shown)
        {
            ComboBox box = Host.Edit<ComboBox>(grid, row, column);
            box.SelectedItem = box.ItemsSource.Cast<object>().First(item => ((item as DomainEntityField)?.DisplayName ?? item.ToString()) == shown);
        }

        /// <summary>Presses Apply (its command is enabled only while the rows differ from the source) and prints the source.</summary>
        private static void Apply(Control control, DomainDataSource source)
        {
            ButtonBase apply = Host.Find<ButtonBase>(control, "btnApply");
            Console.WriteLine("{0}: Apply enabled {1}", control.GetType().Name, apply.IsEnabled);
            apply.PerformClick();
            Console.WriteLine("{0}: Apply enabled {1} after Apply", control.GetType().Name, apply.IsEnabled);
            foreach (FilterDescriptor descriptor in source.FilterDescriptors)
            {
                Console.WriteLine("  FilterDescriptor: {0} {1} '{2}' ignored '{3}' case-sensitive {4}", descriptor.PropertyPath, descriptor.Operator, descriptor.Value, descriptor.IgnoredValue, descriptor.IsCaseSensitive);
            }
            foreach (SortDescriptor descriptor in source.SortDescriptors)
            {
                Console.WriteLine("  SortDescriptor: {0} {1}", descriptor.PropertyPath, descriptor.Direction);
            }
            foreach (GroupDescriptor descriptor in source.GroupDescriptors)
            {
                Console.WriteLine("  GroupDescriptor: {0}", descriptor.PropertyPath);
            }
        }
    }
}
