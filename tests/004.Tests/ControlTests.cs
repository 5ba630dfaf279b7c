/*
 * Exercises DataFilter, DataSort and DataGroup on a source whose grid rows are the source's own
 * descriptors. Adds, edits and deletes therefore show in the source's collections at once, and
 * Apply or Cancel decide whether they stay. A local Customer with a hidden Secret field and a
 * two-customer ShopContext feed the field lists. Printed captures console output so each Apply and
 * Cancel can be checked to print nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Data;
using SystemWindowsControls.Example;
using Xunit;

namespace SystemWindowsControls.Tests004
{
    public class Customer : Entity
    {
        public string Name { get; set; }
        public string City { get; set; }
        public int Age { get; set; }
        /// <summary>
        /// AutoGenerateField false keeps Secret out of every offered field list.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Secret { get; set; }
    }

    public class ShopContext : DomainContext
    {
        public List<Customer> Customers = new List<Customer> { new Customer { Name = "Ann", City = "Oslo", Age = 30 }, new Customer { Name = "Bob", City = "Rome", Age = 40 } };

        public EntityQuery<Customer> GetCustomersQuery()
        {
            return new EntityQuery<Customer>(Customers);
        }
    }

    public class ControlTests
    {
        /// <summary>
        /// load false leaves the source unloaded, which the tests use for the cases with no entity.
        /// </summary>
        private static DomainDataSource Source(bool load = true)
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            if (load)
            {
                source.Load();
            }
            return source;
        }

        private static T Placed<T>(T control) where T : Control
        {
            Assert.True(control.ApplyTemplate());
            return control;
        }

        /// <summary>What the action writes to standard output, where the stand-in's MessageBox writes.</summary>
        private static string Printed(Action action)
        {
            // Swaps Console.Out for a StringWriter around the action and puts the old writer back,
            // returning everything written meanwhile; an empty result means nothing was printed.
            TextWriter stdout = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            action();
            Console.SetOut(stdout);
            return output.ToString();
        }

        [Fact]
        public void ControlsOfferTheEntityFieldsOperatorsAndDirections()
        {
            var filter = new DataFilter { DomainDataSource = Source() };
            // Name, City and Age keep declaration order, and the asserted operator list is in
            // alphabetical order.
            Assert.Equal(new[] { "Name", "City", "Age" }, filter.ListOfPropertyPathNames);
            Assert.Equal(new[] { "Contains", "EndsWith", "IsContainedIn", "IsEqualTo", "IsGreaterThan", "IsGreaterThanOrEqualTo", "IsLessThan", "IsLessThanOrEqualTo", "IsNotEqualTo", "StartsWith" }, filter.ListOfFilterOperationNames);
            var sort = new DataSort { DomainDataSource = Source() };
            Assert.Equal(new[] { "Ascending", "Descending" }, sort.ListOfSortDirectionNames);
            Assert.Equal(new[] { "Name", "City", "Age" }, new DataGroup { DomainDataSource = Source() }.ListOfPropertyPathNames);
            // Before Load there is no entity, so no field names are offered.
            Assert.Null(new DataSort { DomainDataSource = Source(load: false) }.ListOfPropertyPathNames);
        }

        [Fact]
        public void FilterAddEditApply()
        {
            var source = Source();
            var filter = Placed(new DataFilter { DomainDataSource = source });
            var grid = Host.Find<DataGrid>(filter, "dgFilter");

            Host.Click(filter, "btnAddFilter");
            var row = (FilterDescriptor)Assert.Single(Host.Rows(grid));
            // A new row defaults to Name, Contains and an empty value.
            Assert.Equal(("Name", FilterOperator.Contains, ""), (row.PropertyPath, row.Operator, (string)row.Value));
            // The source is disabled while the control holds changes not yet applied.
            Assert.False(source.IsEnabled);

            Host.Pick(grid, row, 0, "City");
            Host.Pick(grid, row, 1, "StartsWith");
            Host.Type(grid, row, 2, "Os");
            Assert.Equal("City", Host.Cell(grid, row, 0));
            Assert.Equal("StartsWith", Host.Cell(grid, row, 1));

            // Apply prints nothing and enables the source again.
            Assert.Empty(Printed(() => Host.Click(filter, "btnApply")));
            Assert.True(source.IsEnabled);
            var applied = Assert.Single(source.FilterDescriptors);
            Assert.Equal(("City", FilterOperator.StartsWith, "Os"), (applied.PropertyPath, applied.Operator, (string)applied.Value));

            Host.Type(grid, row, 2, "Ro");
            Host.Click(filter, "btnAddFilter");
            // The edit to Ro and the extra row are both unapplied, so Cancel rolls back to the
            // single applied Os row and the source is enabled.
            Assert.Empty(Printed(() => Host.Click(filter, "btnCancel")));
            Assert.True(source.IsEnabled);
            var kept = (FilterDescriptor)Assert.Single(Host.Rows(grid));
            Assert.Equal(("City", FilterOperator.StartsWith, "Os"), (kept.PropertyPath, kept.Operator, (string)kept.Value));
        }

        [Fact]
        public void FilterDeleteClearAndNoEntity()
        {
            var source = Source();
            var filter = Placed(new DataFilter { DomainDataSource = source });
            var grid = Host.Find<DataGrid>(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Host.Click(filter, "btnAddFilter");
            Host.Click(filter, "btnAddFilter");

            var deleted = source.FilterDescriptors[1];
            // Selecting the source's own descriptor in the grid works because the rows and the
            // descriptors are the same objects.
            grid.SelectedItem = deleted;
            Host.Click(filter, "btnDeleteFilter");
            Assert.Equal(2, Host.Rows(grid).Count);
            Assert.DoesNotContain(deleted, source.FilterDescriptors);

            Host.Click(filter, "btnClearFilter");
            Assert.Empty(Host.Rows(grid));
            Assert.Empty(source.FilterDescriptors);

            var empty = Source(load: false);
            var idle = Placed(new DataFilter { DomainDataSource = empty });
            Host.Click(idle, "btnAddFilter");
            // With an unloaded source, Add puts nothing into the collection and leaves the source
            // enabled.
            Assert.Empty(empty.FilterDescriptors);
            Assert.True(empty.IsEnabled);

            var unset = Source();
            // With FilterDescriptors null, Apply leaves the source enabled, and Add creates a
            // collection holding one Name row that the grid also shows.
            unset.FilterDescriptors = null;
            var fresh = Placed(new DataFilter { DomainDataSource = unset });
            Host.Click(fresh, "btnApply");
            Assert.True(unset.IsEnabled);
            Host.Click(fresh, "btnAddFilter");
            Assert.Equal("Name", Assert.Single(unset.FilterDescriptors).PropertyPath);
            Assert.Single(Host.Rows(Host.Find<DataGrid>(fresh, "dgFilter")));
        }

        [Fact]
        public void SortAddEditDeleteClearApply()
        {
            var source = Source();
            var sort = Placed(new DataSort { DomainDataSource = source });
            var grid = Host.Find<DataGrid>(sort, "dgSort");

            Host.Click(sort, "btnAddSort");
            var row = Assert.Single(source.SortDescriptors);
            // Sort rows carry PropertyPath as a value holder and a SortDirection, defaulting to
            // Name Ascending.
            Assert.Equal(("Name", SortDirection.Ascending), ((string)row.PropertyPath.Value, row.Direction));
            Host.Pick(grid, row, 0, "Age");
            Host.Pick(grid, row, 1, "Descending");
            Assert.Equal("Age", Host.Cell(grid, row, 0));
            Assert.Equal("Descending", Host.Cell(grid, row, 1));
            Assert.Empty(Printed(() => Host.Click(sort, "btnApply")));
            Assert.Equal(("Age", SortDirection.Descending), ((string)source.SortDescriptors[0].PropertyPath.Value, source.SortDescriptors[0].Direction));

            Host.Pick(grid, row, 1, "Ascending");
            Host.Click(sort, "btnAddSort");
            // Cancel drops the extra row and the Ascending edit, leaving Age Descending as
            // applied.
            Assert.Empty(Printed(() => Host.Click(sort, "btnCancel")));
            var kept = Assert.Single(source.SortDescriptors);
            Assert.Equal(("Age", SortDirection.Descending), ((string)kept.PropertyPath.Value, kept.Direction));

            Host.Click(sort, "btnAddSort");
            Host.Click(sort, "btnAddSort");
            grid.SelectedItem = source.SortDescriptors[0];
            // Two more rows make three; deleting the selected first one leaves two.
            Host.Click(sort, "btnDeleteSort");
            Assert.Equal(2, Host.Rows(grid).Count);

            grid.SelectedIndex = 0;
            // Clear removes every row, not just the selected one.
            Host.Click(sort, "btnClearSort");
            Assert.Empty(Host.Rows(grid));

            var idle = Placed(new DataSort());
            // Apply and Cancel on a control with no source must run without throwing.
            Host.Click(idle, "btnApply");
            Host.Click(idle, "btnCancel");
        }

        [Fact]
        public void GroupAddEditDeleteClearApply()
        {
            var source = Source();
            var group = Placed(new DataGroup { DomainDataSource = source });
            var grid = Host.Find<DataGrid>(group, "dgGroup");

            Host.Click(group, "btnAddGroup");
            var row = Assert.Single(source.GroupDescriptors);
            Assert.Equal("Name", row.PropertyPath.Value);
            Host.Pick(grid, row, 0, "City");
            Assert.Equal("City", Host.Cell(grid, row, 0));
            Assert.Empty(Printed(() => Host.Click(group, "btnApply")));
            Assert.Equal("City", source.GroupDescriptors.Single().PropertyPath.Value);

            Host.Pick(grid, row, 0, "Age");
            Host.Click(group, "btnAddGroup");
            Assert.Empty(Printed(() => Host.Click(group, "btnCancel")));
            row = Assert.Single(source.GroupDescriptors);
            Assert.Equal("City", row.PropertyPath.Value);

            Host.Click(group, "btnAddGroup");
            grid.SelectedItem = row;
            Host.Click(group, "btnDeleteGroup");
            // After Cancel one City row remains and Add appends a Name row; deleting the selected
            // City row leaves only Name.
            Assert.Equal("Name", Assert.Single(source.GroupDescriptors).PropertyPath.Value);

            Host.Click(group, "btnAddGroup");
            grid.SelectedIndex = 1;
            Host.Click(group, "btnClearGroup");
            Assert.Empty(Host.Rows(grid));
            // Clear empties both the grid and the source's group collection.
            Assert.Empty(source.GroupDescriptors);
        }
    }
}
