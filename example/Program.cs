using System;
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Data;

namespace SystemWindowsControls.Example
{
    public class Customer : Entity
    {
        public string Name { get; set; }
        public string City { get; set; }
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
    /// Loads a DomainDataSource, places each control on it, uses it through its template as a
    /// person would, and prints what the source holds after Apply.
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
            Host.Pick(grid, row, 0, "City");
            Host.Pick(grid, row, 1, "StartsWith");
            Host.Type(grid, row, 2, "Os");
            Host.Click(filter, "btnApply");
            foreach (FilterDescriptor descriptor in source.FilterDescriptors)
            {
                Console.WriteLine("FilterDescriptor: {0} {1} '{2}'", descriptor.PropertyPath, descriptor.Operator, descriptor.Value);
            }

            var sort = new DataSort { DomainDataSource = source };
            sort.ApplyTemplate();
            grid = Host.Find<DataGrid>(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            row = Host.Rows(grid)[0];
            Host.Pick(grid, row, 0, "Age");
            Host.Pick(grid, row, 1, "Descending");
            Host.Click(sort, "btnApply");
            foreach (SortDescriptor descriptor in source.SortDescriptors)
            {
                Console.WriteLine("SortDescriptor: {0} {1}", descriptor.PropertyPath.Value, descriptor.Direction);
            }

            var group = new DataGroup { DomainDataSource = source };
            group.ApplyTemplate();
            grid = Host.Find<DataGrid>(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Host.Pick(grid, Host.Rows(grid)[0], 0, "City");
            Host.Click(group, "btnApply");
            foreach (GroupDescriptor descriptor in source.GroupDescriptors)
            {
                Console.WriteLine("GroupDescriptor: {0}", descriptor.PropertyPath.Value);
            }
        }
    }
}
