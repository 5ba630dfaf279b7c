using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;

namespace SystemWindowsControls.Example
{
    public class Customer : Entity
    {
        [Display(Name = "Customer name")]
        public string Name { get; set; }
        [Display(Name = "Town")]
        public string City { get; set; }
        [Display(ShortName = "Age in years")]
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
    /// Part 005 (RIA Services 1.0): loads a DomainDataSource, places each control on it, uses it
    /// through its template as a person would, and prints what the source holds after each Apply
    /// and the names the rows show.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            source.Load();

            var filter = new DataFilter { DomainDataSource = source };
            filter.ApplyTemplate();
            DataGrid grid = Host.Find<DataGrid>(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            object row = Host.Rows(grid)[0];
            Choose(grid, row, 0, "Town");
            Choose(grid, row, 1, "StartsWith");
            Host.Type(grid, row, 2, "Os");
            Host.Click(filter, "btnApply");
            foreach (FilterDescriptor descriptor in source.FilterDescriptors)
            {
                Console.WriteLine("FilterDescriptor: {0} {1} '{2}'", descriptor.PropertyPath, descriptor.Operator, descriptor.Value);
            }
            PrintRows("DataFilter", grid);

            var sort = new DataSort { DomainDataSource = source };
            sort.ApplyTemplate();
            grid = Host.Find<DataGrid>(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            row = Host.Rows(grid)[0];
            Choose(grid, row, 0, "Age in years");
            Choose(grid, row, 1, "Descending");
            Host.Click(sort, "btnApply");
            foreach (SortDescriptor descriptor in source.SortDescriptors)
            {
                Console.WriteLine("SortDescriptor: {0} {1}", descriptor.PropertyPath, descriptor.Direction);
            }
            PrintRows("DataSort", grid);

            var group = new DataGroup { DomainDataSource = source };
            group.ApplyTemplate();
            grid = Host.Find<DataGrid>(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Choose(grid, Host.Rows(grid)[0], 0, "Town");
            Host.Click(group, "btnApply");
            foreach (GroupDescriptor descriptor in source.GroupDescriptors)
            {
                Console.WriteLine("GroupDescriptor: {0}", descriptor.PropertyPath);
            }
            PrintRows("DataGroup", grid);
        }

        /// <summary>Begins editing the cell and picks the item the combo box shows as the given text.</summary>
        private static void Choose(DataGrid grid, object row, int column, string shown)
        {
            ComboBox box = Host.Edit<ComboBox>(grid, row, column);
            box.SelectedItem = box.ItemsSource.Cast<object>().First(item => Shown(box, item) == shown);
        }

        private static string Shown(ComboBox box, object item)
        {
            return string.IsNullOrEmpty(box.DisplayMemberPath) ? item.ToString() : (string)item.GetType().GetProperty(box.DisplayMemberPath).GetValue(item);
        }

        private static void PrintRows(string control, DataGrid grid)
        {
            foreach (object item in Host.Rows(grid))
            {
                Console.WriteLine("{0} row: {1}", control, string.Join(" | ", grid.Columns.Select((column, index) => Host.Cell(grid, item, index))));
            }
        }
    }
}
