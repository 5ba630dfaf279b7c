/*
 * Drives the DataFilter, DataSort and DataGroup controls through their templates against a loaded
 * DomainDataSource, clicking buttons and picking or typing cell values by name. Each control keeps
 * a working copy of the source's descriptors in its grid. Add, edit, Delete and Clear change only
 * that copy, Cancel rebuilds it from the source, and Apply writes new copies back. After Cancel or
 * Apply the source is expected to be enabled, and clearing a control's DomainDataSource empties
 * its working copy.
 */
using System.Collections.Generic;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Data;
using SystemWindowsControls.Example;
using Xunit;

namespace SystemWindowsControls.Tests002
{
    /// <summary>
    /// Name is declared first, and new rows in every control are expected to start on Name.
    /// </summary>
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
            return new EntityQuery<Customer>(new List<Customer> { new Customer { Name = "Ann", City = "Oslo", Age = 30 } });
        }
    }

    /// <summary>Each control used through its template: it edits a working copy that Apply writes to the source.</summary>
    public class ControlTests
    {
        /// <summary>
        /// Calls Load before returning, so every control starts against a loaded source.
        /// </summary>
        private static DomainDataSource Source()
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            source.Load();
            return source;
        }

        /// <summary>
        /// Applies the control's template, which must succeed, then fetches the named grid from it
        /// through Host.Find.
        /// </summary>
        private static DataGrid Placed(Control control, string grid)
        {
            Assert.True(control.ApplyTemplate());
            return Host.Find<DataGrid>(control, grid);
        }

        [Fact]
        public void FilterShowsSourceRowsAndCancelBringsThemBack()
        {
            var source = Source();
            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsGreaterThan, "18"));
            var filter = new DataFilter { DomainDataSource = source };
            var grid = Placed(filter, "dgFilter");
            var row = Assert.Single(Host.Rows(grid));
            // The grid shows the field and operator by name, and the row's value is the source's
            // 18.
            Assert.Equal(("Age", "IsGreaterThan", "18"), (Host.Cell(grid, row, 0), Host.Cell(grid, row, 1), ((FilterDescriptor)row).Value));

            // Adds a row and re-points the existing one; Cancel is expected to throw both changes
            // away.
            Host.Click(filter, "btnAddFilter");
            Host.Pick(grid, row, 0, "City");
            Host.Click(filter, "btnCancel");
            row = Assert.Single(Host.Rows(grid));
            Assert.Equal("Age", Host.Cell(grid, row, 0));
            // The row after Cancel is a new copy, not the source's descriptor.
            Assert.NotSame(source.FilterDescriptors[0], row);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void ClearingTheSourceEmptiesEachWorkingCopy()
        {
            var source = Source();
            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsGreaterThan, "18"));
            source.SortDescriptors.Add(new SortDescriptor("City", SortDirection.Descending));
            source.GroupDescriptors.Add(new GroupDescriptor("City"));
            var filter = new DataFilter { DomainDataSource = source };
            var sort = new DataSort { DomainDataSource = source };
            var group = new DataGroup { DomainDataSource = source };

            // Clearing each control's source is expected to empty that control's descriptor list.
            filter.DomainDataSource = null;
            sort.DomainDataSource = null;
            group.DomainDataSource = null;
            Assert.Empty(filter.FilterDescriptors);
            Assert.Empty(sort.SortDescriptors);
            Assert.Empty(group.GroupDescriptors);
        }

        [Fact]
        public void FilterAddEditApply()
        {
            var source = Source();
            var filter = new DataFilter { DomainDataSource = source };
            var grid = Placed(filter, "dgFilter");

            Host.Click(filter, "btnAddFilter");
            var row = (FilterDescriptor)Assert.Single(Host.Rows(grid));
            // A new row starts on Name with Contains and an empty value, and the source stays
            // empty until Apply.
            Assert.Equal(("Name", FilterOperator.Contains, ""), (row.PropertyPath, row.Operator, (string)row.Value));
            Assert.Empty(source.FilterDescriptors);
            Host.Pick(grid, row, 0, "City");
            Host.Pick(grid, row, 1, "StartsWith");
            Host.Type(grid, row, 2, "Os");
            Host.Click(filter, "btnApply");

            var applied = Assert.Single(source.FilterDescriptors);
            Assert.Equal(("City", FilterOperator.StartsWith, "Os"), (applied.PropertyPath, applied.Operator, (string)applied.Value));
            // The applied descriptor is a copy, so further grid edits stay in the working copy.
            Assert.NotSame(row, applied);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void FilterDeleteAndClear()
        {
            var filter = new DataFilter { DomainDataSource = Source() };
            var grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Host.Click(filter, "btnAddFilter");
            Host.Click(filter, "btnAddFilter");
            // The middle row of three is deleted, showing that Delete removes the selected row
            // rather than the first or last.
            object deleted = Host.Rows(grid)[1];

            grid.SelectedItem = deleted;
            Host.Click(filter, "btnDeleteFilter");
            Assert.Equal(2, Host.Rows(grid).Count);
            Assert.DoesNotContain(deleted, Host.Rows(grid));

            Host.Click(filter, "btnClearFilter");
            Assert.Empty(Host.Rows(grid));
        }

        [Fact]
        public void SortShowsSourceRowsAndCancelBringsThemBack()
        {
            var source = Source();
            source.SortDescriptors.Add(new SortDescriptor("City", SortDirection.Descending));
            var sort = new DataSort { DomainDataSource = source };
            var grid = Placed(sort, "dgSort");
            var row = Assert.Single(Host.Rows(grid));
            // The sort direction is shown by its name.
            Assert.Equal(("City", "Descending"), (Host.Cell(grid, row, 0), Host.Cell(grid, row, 1)));
            Host.Pick(grid, row, 0, "Age");
            Host.Pick(grid, row, 1, "Ascending");
            // Picks show in the grid at once, before any Apply.
            Assert.Equal(("Age", "Ascending"), (Host.Cell(grid, row, 0), Host.Cell(grid, row, 1)));

            Host.Click(sort, "btnAddSort");
            Host.Click(sort, "btnCancel");
            row = Assert.Single(Host.Rows(grid));
            // Cancel restores the source's City descending sort.
            Assert.Equal(("City", "Descending"), (Host.Cell(grid, row, 0), Host.Cell(grid, row, 1)));
            Assert.NotSame(source.SortDescriptors[0], row);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void SortAddEditApply()
        {
            var source = Source();
            var sort = new DataSort { DomainDataSource = source };
            var grid = Placed(sort, "dgSort");

            Host.Click(sort, "btnAddSort");
            var row = (SortDescriptor)Assert.Single(Host.Rows(grid));
            // A new sort row starts on Name ascending.
            Assert.Equal(("Name", SortDirection.Ascending), ((string)row.PropertyPath.Value, row.Direction));
            Assert.Empty(source.SortDescriptors);
            Host.Pick(grid, row, 0, "Age");
            Host.Pick(grid, row, 1, "Descending");
            Host.Click(sort, "btnApply");

            var applied = Assert.Single(source.SortDescriptors);
            Assert.Equal(("Age", SortDirection.Descending), ((string)applied.PropertyPath.Value, applied.Direction));
            Assert.NotSame(row, applied);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void SortDeleteAndClear()
        {
            var sort = new DataSort { DomainDataSource = Source() };
            var grid = Placed(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            Host.Click(sort, "btnAddSort");
            // Here the first of two rows is deleted, and the row left is the other one.
            object deleted = Host.Rows(grid)[0];

            grid.SelectedItem = deleted;
            Host.Click(sort, "btnDeleteSort");
            Assert.NotSame(deleted, Assert.Single(Host.Rows(grid)));

            Host.Click(sort, "btnClearSort");
            Assert.Empty(Host.Rows(grid));
        }

        [Fact]
        public void GroupShowsSourceRowsAndCancelBringsThemBack()
        {
            var source = Source();
            source.GroupDescriptors.Add(new GroupDescriptor("City"));
            var group = new DataGroup { DomainDataSource = source };
            var grid = Placed(group, "dgGroup");
            var row = Assert.Single(Host.Rows(grid));
            Assert.Equal("City", Host.Cell(grid, row, 0));

            Host.Pick(grid, row, 0, "Age");
            Host.Click(group, "btnAddGroup");
            // Cancel discards both the edit to Age and the added row.
            Host.Click(group, "btnCancel");
            row = Assert.Single(Host.Rows(grid));
            Assert.Equal("City", Host.Cell(grid, row, 0));
            Assert.NotSame(source.GroupDescriptors[0], row);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void GroupAddEditApply()
        {
            var source = Source();
            var group = new DataGroup { DomainDataSource = source };
            var grid = Placed(group, "dgGroup");

            Host.Click(group, "btnAddGroup");
            var row = (GroupDescriptor)Assert.Single(Host.Rows(grid));
            // New group rows also start on Name.
            Assert.Equal("Name", row.PropertyPath.Value);
            Assert.Empty(source.GroupDescriptors);
            Host.Pick(grid, row, 0, "City");
            Host.Click(group, "btnApply");

            var applied = Assert.Single(source.GroupDescriptors);
            Assert.Equal("City", applied.PropertyPath.Value);
            Assert.NotSame(row, applied);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void GroupDeleteAndClear()
        {
            var group = new DataGroup { DomainDataSource = Source() };
            var grid = Placed(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Host.Click(group, "btnAddGroup");
            object deleted = Host.Rows(grid)[1];

            grid.SelectedItem = deleted;
            Host.Click(group, "btnDeleteGroup");
            Assert.NotSame(deleted, Assert.Single(Host.Rows(grid)));

            Host.Click(group, "btnClearGroup");
            Assert.Empty(Host.Rows(grid));
        }
    }
}
