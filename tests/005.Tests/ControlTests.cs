/*
 * These tests drive the DataFilter, DataSort and DataGroup controls against a DomainDataSource
 * that serves a small Customer entity through ShopContext. Each test builds a source with Source
 * and attaches it to a control. Placed applies the control's template and returns the named
 * DataGrid, and Host clicks, picks and typing then drive that grid. Shown reads the rows back as
 * '|'-joined cell text. Customer's Display attributes set the labels the controls offer, and
 * Fields supplies per-control overrides for Age and City. Rows stay separate from the source:
 * edits reach it only on Apply, and Cancel rebuilds the rows from the source's descriptors.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using SystemWindowsControls.Example;
using Xunit;

namespace SystemWindowsControls.Tests005
{
    /// <summary>
    /// The attributes here set what the controls offer: Age has no Display attribute and shows as
    /// "Age", Name and Since use Name, City has only ShortName and shows as "Town", and Secret is
    /// never offered.
    /// </summary>
    public class Customer : Entity
    {
        public int Age { get; set; }
        [Display(Name = "Customer name")]
        public string Name { get; set; }
        [Display(ShortName = "Town")]
        public string City { get; set; }
        [Display(Name = "Joined")]
        public DateTime Since { get; set; }
        /// <summary>
        /// AutoGenerateField = false keeps Secret out of every field list, so no test ever sees it
        /// offered.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string Secret { get; set; }
    }

    public class ShopContext : DomainContext
    {
        /// <summary>
        /// Returns a fixed one-customer query, so a loaded source always has entity metadata for
        /// the controls to read fields from.
        /// </summary>
        public EntityQuery<Customer> GetCustomersQuery()
        {
            return new EntityQuery<Customer>(new[] { new Customer { Age = 30, Name = "Ann", City = "Oslo" } });
        }
    }

    public class ControlTests
    {
        /// <summary>
        /// Loads by default. Pass false to get a source whose fields are not yet available: adding
        /// a filter row does nothing, and field lookups return empty until Load is called.
        /// </summary>
        internal static DomainDataSource Source(bool load = true)
        {
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetCustomers" };
            if (load)
            {
                source.Load();
            }
            return source;
        }

        /// <summary>
        /// Overrides the display names of two fields: Age becomes "Years" and City becomes "Place".
        /// Name and Since keep their attribute names, and a control with these fields offers Years,
        /// Customer name, Place and Joined.
        /// </summary>
        internal static DomainEntityFieldCollection Fields()
        {
            return new DomainEntityFieldCollection { new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" }, new DomainEntityField { PropertyPath = "City", DisplayName = "Place" } };
        }

        /// <summary>
        /// The assertion fails the test if the template cannot be applied, which would otherwise
        /// show up later as a missing grid.
        /// </summary>
        private static DataGrid Placed(Control control, string grid)
        {
            Assert.True(control.ApplyTemplate());
            return Host.Find<DataGrid>(control, grid);
        }

        /// <summary>What each row shows, its cells joined by '|'.</summary>
        private static string[] Shown(DataGrid grid)
        {
            // Each row becomes one string with a cell per column, for example "Age|IsEqualTo|0"
            // for a filter row, so a whole grid can be compared with a single array.
            return Host.Rows(grid).Select(row => string.Join("|", grid.Columns.Select((c, i) => Host.Cell(grid, row, i)))).ToArray();
        }

        [Fact]
        public void FieldsOfferedByDisplayNameAndNarrowedByTheLists()
        {
            // Fields a host adds to one control's own collection show in no other control.
            new DataFilter().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" });
            // Each control keeps its own field collection: adding Years to these throwaway
            // instances must not rename Age in the fresh controls below.
            new DataSort().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" });
            new DataGroup().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" });
            var plain = new DataFilter { DomainDataSource = Source() };
            DataGrid grid = Placed(plain, "dgFilter");
            Host.Click(plain, "btnAddFilter");
            Assert.Equal(new[] { "Age|IsEqualTo|0" }, Shown(grid));
            var group = new DataGroup { DomainDataSource = Source() };
            grid = Placed(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Assert.Equal(new[] { "Age" }, Shown(grid));

            // With Fields, the offered names come in entity property order with the overrides
            // applied: Age shows as Years and City as Place, while Name and Since keep their
            // Display names.
            var filter = new DataFilter { DomainEntityFieldCollection = Fields(), DomainDataSource = Source() };
            grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Assert.Equal(new[] { "Years", "Customer name", "Place", "Joined" }, Host.Offered(grid, Host.Rows(grid)[0], 0));

            // The include list is trimmed into Age, Name and City, and the exclude list then
            // removes City, leaving Age and Customer name. Age keeps its own name because no
            // Fields are given.
            var narrowed = new DataSort { IncludeFieldList = "Age, Name ,City", ExcludeFieldList = "City", DomainDataSource = Source() };
            grid = Placed(narrowed, "dgSort");
            Host.Click(narrowed, "btnAddSort");
            Assert.Equal(new[] { "Age", "Customer name" }, Host.Offered(grid, Host.Rows(grid)[0], 0));
        }

        [Fact]
        public void SourceDescriptorsShowAsRowsWhenPlaced()
        {
            var source = Source();
            source.FilterDescriptors.Add(new FilterDescriptor("City", FilterOperator.StartsWith, "Os"));
            source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Descending));
            source.GroupDescriptors.Add(new GroupDescriptor("City"));

            // Descriptors already on the source become rows as soon as the control is placed,
            // labelled through Fields, so City appears as Place and Age as Years.
            Assert.Equal(new[] { "Place|StartsWith|Os" }, Shown(Placed(new DataFilter { DomainEntityFieldCollection = Fields(), DomainDataSource = source }, "dgFilter")));
            Assert.Equal(new[] { "Years|Descending" }, Shown(Placed(new DataSort { DomainEntityFieldCollection = Fields(), DomainDataSource = source }, "dgSort")));
            Assert.Equal(new[] { "Place" }, Shown(Placed(new DataGroup { DomainEntityFieldCollection = Fields(), DomainDataSource = source }, "dgGroup")));

            // Without Fields, City falls back to its ShortName, "Town".
            DataGrid grid = Placed(new DataFilter { DomainDataSource = source }, "dgFilter");
            Assert.Equal(new[] { "Town|StartsWith|Os" }, Shown(grid));
            // A string field offers the first ten FilterOperator names in enum order.
            Assert.Equal(Enum.GetNames<FilterOperator>().Take(10), Host.Offered(grid, Host.Rows(grid)[0], 1));
        }

        [Fact]
        public void FilterAddWaitsForTheSourceToLoad()
        {
            // The source is left unloaded, so the first Add has no fields to start a row from and
            // the grid stays empty.
            var source = Source(false);
            var filter = new DataFilter { DomainDataSource = source };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Assert.Empty(Host.Rows(grid));
            source.Load();
            Host.Click(filter, "btnAddFilter");
            Assert.Single(Host.Rows(grid));
        }

        [Fact]
        public void FilterAddStartsWithFirstFieldItsFirstOperatorAndZero()
        {
            var filter = new DataFilter { DomainDataSource = Source() };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Assert.Equal(new[] { "Age|IsEqualTo|0" }, Shown(grid));
            // Age is an int, so only the six comparison operators are offered, with IsEqualTo
            // first and used as the default.
            Assert.Equal(new[] { "IsEqualTo", "IsGreaterThan", "IsGreaterThanOrEqualTo", "IsLessThan", "IsLessThanOrEqualTo", "IsNotEqualTo" }, Host.Offered(grid, Host.Rows(grid)[0], 1));
        }

        [Fact]
        public void FilterFieldPickKeepsAnAllowedOperatorAndReplacesAnother()
        {
            var filter = new DataFilter { DomainDataSource = Source() };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            // The operator is set before the field so the next two picks show how a field change
            // treats an operator that is already set.
            Host.Pick(grid, Host.Rows(grid)[0], 1, "IsGreaterThan");
            // Town is a string field, and IsGreaterThan is allowed for strings, so the operator
            // and value stay as they are.
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Town");
            Assert.Equal(new[] { "Town|IsGreaterThan|0" }, Shown(grid));
            // Joined is a DateTime, which allows only IsEqualTo and IsNotEqualTo, so IsGreaterThan
            // is replaced by the first allowed operator and the value stays 0.
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Joined");
            Assert.Equal(new[] { "Joined|IsEqualTo|0" }, Shown(grid));
        }

        [Fact]
        public void FilterApplyGivesTheSourceCopiesAndEnablesItAgain()
        {
            var source = Source();
            var filter = new DataFilter { DomainDataSource = source };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Customer name");
            Host.Pick(grid, Host.Rows(grid)[0], 1, "StartsWith");
            Host.Type(grid, Host.Rows(grid)[0], 2, "An");

            Host.Click(filter, "btnApply");
            // Apply must leave the source enabled, so the source can run its query again after the
            // descriptors are replaced.
            Assert.True(source.IsEnabled);
            // This edit after Apply checks that the source got a copy: its descriptor must still
            // hold "An".
            Host.Type(grid, Host.Rows(grid)[0], 2, "Bo");
            FilterDescriptor applied = Assert.Single(source.FilterDescriptors);
            Assert.Equal(("Name", FilterOperator.StartsWith, "An"), (applied.PropertyPath, applied.Operator, (string)applied.Value));
        }

        [Fact]
        public void FilterDeleteClearAndCancel()
        {
            var source = Source();
            // This descriptor on the source is what Cancel must bring back after the rows are
            // deleted and cleared.
            source.FilterDescriptors.Add(new FilterDescriptor("City", FilterOperator.Contains, "n"));
            var filter = new DataFilter { DomainEntityFieldCollection = Fields(), DomainDataSource = source };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");

            // Delete removes the selected row. Here that is the source's Place row, so the added
            // Years row is the one that remains.
            grid.SelectedItem = Host.Rows(grid)[0];
            Host.Click(filter, "btnDeleteFilter");
            Assert.Equal(new[] { "Years|IsEqualTo|0" }, Shown(grid));
            Host.Click(filter, "btnClearFilter");
            Assert.Empty(Host.Rows(grid));

            // Nothing was applied, so the source still holds City Contains n, and Cancel rebuilds
            // the rows from it as Place|Contains|n.
            Host.Click(filter, "btnCancel");
            Assert.Equal(new[] { "Place|Contains|n" }, Shown(grid));
        }

        [Fact]
        public void FilterOperatorLocalizationNamesOfferedAndMappedBack()
        {
            // The collection's order drives what is offered. Contains is not allowed for the int
            // field Age, so "more than" comes first and IsGreaterThan becomes the default
            // operator.
            var names = new FilterOperatorLocalizationCollection
            {
                new FilterOperatorLocalization { Operator = FilterOperator.Contains, Localization = "has" },
                new FilterOperatorLocalization { Operator = FilterOperator.IsGreaterThan, Localization = "more than" },
                new FilterOperatorLocalization { Operator = FilterOperator.IsEqualTo, Localization = "equals" },
            };
            var filter = new DataFilter { DomainDataSource = Source(), FilterOperatorLocalizationCollection = names };
            DataGrid grid = Placed(filter, "dgFilter");
            Host.Click(filter, "btnAddFilter");
            // The cell shows the enum name, while the choice list shows the localized text.
            Assert.Equal(new[] { "Age|IsGreaterThan|0" }, Shown(grid));
            Assert.Equal(new[] { "more than", "equals" }, Host.Offered(grid, Host.Rows(grid)[0], 1));
            // Picking the localized text "equals" maps back to IsEqualTo.
            Host.Pick(grid, Host.Rows(grid)[0], 1, "equals");
            Assert.Equal(new[] { "Age|IsEqualTo|0" }, Shown(grid));
        }

        [Fact]
        public void SortAddPickApply()
        {
            var source = Source();
            var sort = new DataSort { DomainDataSource = source };
            DataGrid grid = Placed(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            Assert.Equal(new[] { "Age|Ascending" }, Shown(grid));
            // With no localization, both directions are offered by name and a new row starts
            // Ascending.
            Assert.Equal(new[] { "Ascending", "Descending" }, Host.Offered(grid, Host.Rows(grid)[0], 1));
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Town");
            Host.Pick(grid, Host.Rows(grid)[0], 1, "Descending");

            Host.Click(sort, "btnApply");
            // Changing the row after Apply must not reach the source, whose descriptor keeps City
            // Descending.
            Host.Pick(grid, Host.Rows(grid)[0], 1, "Ascending");
            SortDescriptor applied = Assert.Single(source.SortDescriptors);
            Assert.Equal(("City", ListSortDirection.Descending), (applied.PropertyPath, applied.Direction));
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void SortDeleteClearAndCancel()
        {
            var source = Source();
            source.SortDescriptors.Add(new SortDescriptor("City", ListSortDirection.Descending));
            var sort = new DataSort { DomainEntityFieldCollection = Fields(), DomainDataSource = source };
            DataGrid grid = Placed(sort, "dgSort");
            Host.Click(sort, "btnAddSort");

            grid.SelectedItem = Host.Rows(grid)[0];
            Host.Click(sort, "btnDeleteSort");
            Assert.Equal(new[] { "Years|Ascending" }, Shown(grid));
            Host.Click(sort, "btnClearSort");
            Assert.Empty(Host.Rows(grid));

            Host.Click(sort, "btnCancel");
            Assert.Equal(new[] { "Place|Descending" }, Shown(grid));
        }

        [Fact]
        public void SortDirectionLocalizationNamesOfferedAndMappedBack()
        {
            // Descending is listed first, so a new row starts Descending and "down" is offered
            // before "up".
            var names = new SortDirectionLocalizationCollection
            {
                new SortDirectionLocalization { Direction = ListSortDirection.Descending, Localization = "down" },
                new SortDirectionLocalization { Direction = ListSortDirection.Ascending, Localization = "up" },
            };
            var sort = new DataSort { DomainDataSource = Source(), SortDirectionLocalizationCollection = names };
            DataGrid grid = Placed(sort, "dgSort");
            Host.Click(sort, "btnAddSort");
            Assert.Equal(new[] { "Age|Descending" }, Shown(grid));
            Assert.Equal(new[] { "down", "up" }, Host.Offered(grid, Host.Rows(grid)[0], 1));
            Host.Pick(grid, Host.Rows(grid)[0], 1, "up");
            Assert.Equal(new[] { "Age|Ascending" }, Shown(grid));
        }

        [Fact]
        public void GroupAddPickApply()
        {
            var source = Source();
            var group = new DataGroup { DomainDataSource = source };
            DataGrid grid = Placed(group, "dgGroup");
            Host.Click(group, "btnAddGroup");
            Assert.Equal(new[] { "Age" }, Shown(grid));
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Town");

            Host.Click(group, "btnApply");
            // Re-picking Age after Apply leaves the source's group descriptor on City, which shows
            // the source holds a copy.
            Host.Pick(grid, Host.Rows(grid)[0], 0, "Age");
            Assert.Equal("City", Assert.Single(source.GroupDescriptors).PropertyPath);
            Assert.True(source.IsEnabled);
        }

        [Fact]
        public void GroupDeleteClearAndCancel()
        {
            var source = Source();
            source.GroupDescriptors.Add(new GroupDescriptor("City"));
            var group = new DataGroup { DomainEntityFieldCollection = Fields(), DomainDataSource = source };
            DataGrid grid = Placed(group, "dgGroup");
            Host.Click(group, "btnAddGroup");

            // Deleting the selected first row removes the source's Place group and leaves the
            // added Years row.
            grid.SelectedItem = Host.Rows(grid)[0];
            Host.Click(group, "btnDeleteGroup");
            Assert.Equal(new[] { "Years" }, Shown(grid));
            Host.Click(group, "btnClearGroup");
            Assert.Empty(Host.Rows(grid));

            // The source still groups by City, so Cancel restores a single Place row.
            Host.Click(group, "btnCancel");
            Assert.Equal(new[] { "Place" }, Shown(grid));
        }
    }
}
