/*
 * Tests the Utilities helpers that link a DomainDataSource to the grid-based editors. They cover
 * field discovery from the query's entity type, display names from Display attributes or a
 * configured collection, and include and exclude lists. They also cover copying filter, sort and
 * group descriptors into edit items and back, the equality checks between the two sides, grid
 * refresh, and the localization lookups for filter operators and sort directions. The entity and
 * context types give discovery something to reflect over, and the two private helpers build a
 * source and run discovery with parsed lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using Xunit;

namespace SystemWindowsControls.Tests001
{
    /// <summary>
    /// Nested entity reached through Customer.Address; discovery is expected to list its properties
    /// as Address.Street and Address.Zip rather than list Address itself.
    /// </summary>
    public class Address : Entity
    {
        public string Street { get; set; }
        /// <summary>
        /// Display Name is expected to become the field's DisplayName, so Address.Zip shows the
        /// attribute's text.
        /// </summary>
        [Display(Name = "Post code")]
        public string Zip { get; set; }
    }

    public class Customer : Entity
    {
        public string Name { get; set; }
        [Display(Name = "Town")]
        public string City { get; set; }
        /// <summary>
        /// Only ShortName is set, and the tests expect it to serve as the display name when no Name
        /// is given.
        /// </summary>
        [Display(ShortName = "Yrs")]
        public int Age { get; set; }
        public decimal Balance { get; set; }
        public byte Rank { get; set; }
        public bool Active { get; set; }
        public DateTime Since { get; set; }
        /// <summary>
        /// Score is not among the expected fields in the first test, so that test also checks that
        /// this double property is left out.
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// Read-only property with no setter; it is also absent from the expected field list.
        /// </summary>
        public string Code { get { return "c"; } }
        public Address Address { get; set; }
    }

    public class ShopContext : DomainContext
    {
        public EntityQuery<Customer> GetCustomersQuery()
        {
            // The field tests never call Load, so the fields are expected to come from this
            // query's entity type, not from loaded rows.
            return new EntityQuery<Customer>(new[] { new Customer { Name = "Ann" } });
        }

        /// <summary>
        /// Has the name of a query method but returns a List instead of an EntityQuery; the
        /// missing-query test expects NotImplementedException for it.
        /// </summary>
        public List<string> GetNamesQuery()
        {
            return new List<string>();
        }
    }

    public class UtilitiesTests
    {
        /// <summary>
        /// Builds an unloaded source over a new ShopContext; queryName is passed through unchanged,
        /// including empty or already-suffixed names.
        /// </summary>
        private static DomainDataSource Source(string queryName = "GetCustomers")
        {
            return new DomainDataSource { DomainContext = new ShopContext(), QueryName = queryName };
        }

        /// <summary>
        /// Runs discovery the way callers do: both lists go through ParseStringAsListOfString
        /// first, so the tests pass comma-separated text. A null collection becomes an empty one,
        /// so no configured names apply.
        /// </summary>
        private static List<DomainEntityField> Fields(string queryName = "GetCustomers", string include = "", string exclude = "", DomainEntityFieldCollection collection = null)
        {
            return Utilities.GetListOfDomainEntityFields(Source(queryName), Utilities.ParseStringAsListOfString(include),
                Utilities.ParseStringAsListOfString(exclude), collection ?? new DomainEntityFieldCollection());
        }

        [Fact]
        public void FieldsAreFoundThroughTheQueryWithDisplayNames()
        {
            var fields = Fields();
            // Order follows the declared properties, with Address's fields at the place Address is
            // declared; Score and Code do not appear.
            Assert.Equal(new[] { "Name", "City", "Age", "Balance", "Rank", "Active", "Since", "Address.Street", "Address.Zip" }, fields.Select(f => f.PropertyPath));
            // City takes its Name text, Age its ShortName text and Zip its Name text; the rest
            // fall back to the property name, with Address.Street keeping its full path.
            Assert.Equal(new[] { "Name", "Town", "Yrs", "Balance", "Rank", "Active", "Since", "Address.Street", "Post code" }, fields.Select(f => f.DisplayName));
            // PropertyType is the leaf property's type, so nested paths report string, not
            // Address.
            Assert.Equal(new[] { typeof(string), typeof(string), typeof(int), typeof(decimal), typeof(byte), typeof(bool), typeof(DateTime), typeof(string), typeof(string) }, fields.Select(f => f.PropertyType));
            // The query name is expected to find the same method with or without the Query suffix.
            Assert.Equal(fields.Select(f => f.PropertyPath), Fields("GetCustomersQuery").Select(f => f.PropertyPath));
            // An empty query name gives an empty list rather than an exception.
            Assert.Empty(Fields(""));
        }

        [Fact]
        public void ConfiguredFieldNamesWinOverTheAttribute()
        {
            // Configured names are listed in a different order from the entity's properties; the
            // result shows that field order still follows the properties.
            var collection = new DomainEntityFieldCollection
            {
                new DomainEntityField { PropertyPath = "City", DisplayName = "Place" },
                new DomainEntityField { PropertyPath = "Name", DisplayName = "Full name" },
                new DomainEntityField { PropertyPath = "Address.Zip", DisplayName = "ZIP" },
            };
            var fields = Fields(collection: collection);
            // Worked case: City's attribute says Town but the configured Place wins, Address.Zip's
            // Post code gives way to ZIP, and Name, which has no attribute, takes Full name.
            Assert.Equal(new[] { "Full name", "Place", "ZIP" }, fields.Where(f => f.PropertyPath is "Name" or "City" or "Address.Zip").Select(f => f.DisplayName));
        }

        [Fact]
        public void IncludeAndExcludeListsChooseTheFields()
        {
            // Include text is trimmed and lowercased, so name matches Name and Address.* keeps
            // every field under Address; City and the others are dropped.
            Assert.Equal(new[] { "Name", "Address.Street", "Address.Zip" }, Fields(include: "name, Address.*").Select(f => f.PropertyPath));
            // Exclude removes Age and Address.Zip despite the case difference; with no include
            // list everything else stays, Address.Street included.
            Assert.Equal(new[] { "Name", "City", "Balance", "Rank", "Active", "Since", "Address.Street" }, Fields(exclude: "age,address.zip").Select(f => f.PropertyPath));
        }

        [Fact]
        public void AMissingOrWrongQueryMethodThrows()
        {
            // For a missing method the message names it with the Query suffix added, so GetOrders
            // gives GetOrdersQuery.
            Assert.Contains("GetOrdersQuery", Assert.Throws<Exception>(() => Fields("GetOrders")).Message);
            Assert.Throws<NotImplementedException>(() => Fields("GetNames"));
        }

        [Fact]
        public void FiltersAreCopiedIntoItemsAndBack()
        {
            var source = Source();
            // IsCaseSensitive and IgnoredValue are both set so the copy can be checked for
            // carrying them over.
            source.FilterDescriptors.Add(new FilterDescriptor("Name", FilterOperator.StartsWith, "A") { IsCaseSensitive = true, IgnoredValue = "" });
            var fields = Fields();
            // The list starts with one item and still holds exactly one after the copy, so the
            // copy is expected to replace the list's content rather than append.
            var items = new List<DataGridFilterItem> { new DataGridFilterItem(fields) };

            source.GetDDSFilterDescriptorsCopy(fields, items);
            var item = Assert.Single(items);
            // The item holds its own descriptor, so edits in the editor do not reach the source
            // before they are applied.
            Assert.NotSame(source.FilterDescriptors[0], item.FilterDescriptor);
            Assert.Equal(("Name", FilterOperator.StartsWith, "A", "", true), (item.FilterDescriptor.PropertyPath, item.FilterDescriptor.Operator, item.FilterDescriptor.Value, item.FilterDescriptor.IgnoredValue, item.FilterDescriptor.IsCaseSensitive));
            Assert.True(source.DDSFilterDescriptorsEqual(items));

            // Changing the item's path is expected to refresh DisplayName and FieldType from the
            // matching field: Age gives Yrs and int.
            item.FilterDescriptor.PropertyPath = "Age";
            Assert.Equal(("Yrs", typeof(int)), (item.DisplayName, item.FieldType));
            Assert.Equal("Name", source.FilterDescriptors[0].PropertyPath);
            // The source still has Name, so the check now reports a difference.
            Assert.False(source.DDSFilterDescriptorsEqual(items));
            // This item is added directly rather than through GetDDSFilterDescriptorsCopy, to show
            // that the copy back takes every item.
            items.Add(new DataGridFilterItem(fields) { FilterDescriptor = new FilterDescriptor("City", FilterOperator.IsGreaterThan, 5) });
            // Replaces the source's filters with copies of the items' descriptors, in item order.
            source.SetToDDSFilterDescriptorsCopy(items);
            Assert.Equal(new[] { "Age", "City" }, source.FilterDescriptors.Select(f => f.PropertyPath));
            Assert.NotSame(item.FilterDescriptor, source.FilterDescriptors[0]);
            Assert.True(source.DDSFilterDescriptorsEqual(items));
        }

        [Fact]
        public void SortsAreCopiedIntoItemsAndBack()
        {
            var source = Source();
            source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Descending));
            var items = new List<DataGridSortItem>();

            // The copied item's DisplayName comes from the fields, so Age gives Yrs.
            source.GetDDSSortDescriptorsCopy(Fields(), items);
            var item = Assert.Single(items);
            Assert.Equal(("Age", ListSortDirection.Descending, "Yrs"), (item.SortDescriptor.PropertyPath, item.SortDescriptor.Direction, item.DisplayName));
            Assert.True(source.DDSSortDescriptorsEqual(items));

            // Editing the item's direction leaves the source descending until the copy back.
            item.SortDescriptor.Direction = ListSortDirection.Ascending;
            Assert.Equal(ListSortDirection.Descending, source.SortDescriptors[0].Direction);
            Assert.False(source.DDSSortDescriptorsEqual(items));
            source.SetToDDSSortDescriptorsCopy(items);
            // After the copy back the source holds exactly one sort, so the old sort was replaced
            // rather than kept alongside the new one.
            Assert.Equal(ListSortDirection.Ascending, Assert.Single(source.SortDescriptors).Direction);
            Assert.NotSame(item.SortDescriptor, source.SortDescriptors[0]);
            Assert.True(source.DDSSortDescriptorsEqual(items));
        }

        [Fact]
        public void GroupsAreCopiedIntoItemsAndBack()
        {
            var source = Source();
            source.GroupDescriptors.Add(new GroupDescriptor("City"));
            var items = new List<DataGridGroupItem>();

            source.GetDDSGroupDescriptorsCopy(Fields(), items);
            var item = Assert.Single(items);
            // City maps to Town through its Display attribute.
            Assert.Equal(("City", "Town"), (item.GroupDescriptor.PropertyPath, item.DisplayName));
            Assert.NotSame(source.GroupDescriptors[0], item.GroupDescriptor);
            Assert.True(source.DDSGroupDescriptorsEqual(items));

            item.GroupDescriptor.PropertyPath = "Name";
            Assert.Equal("City", source.GroupDescriptors[0].PropertyPath);
            Assert.False(source.DDSGroupDescriptorsEqual(items));
            // The copy back replaces the source's groups with a single Name group.
            source.SetToDDSGroupDescriptorsCopy(items);
            Assert.Equal("Name", Assert.Single(source.GroupDescriptors).PropertyPath);
            Assert.True(source.DDSGroupDescriptorsEqual(items));
        }

        [Fact]
        public void FilterCheckFindsEveryItemInTheSource()
        {
            var source = Source();
            var items = new List<DataGridFilterItem>();
            // Two empty sides count as equal.
            Assert.True(source.DDSFilterDescriptorsEqual(items));
            // Called as an extension on a null source, the check returns false instead of
            // throwing.
            Assert.False(((DomainDataSource)null).DDSFilterDescriptorsEqual(items));

            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5));
            source.FilterDescriptors.Add(new FilterDescriptor("Name", FilterOperator.Contains, "a"));
            // Two source filters against no items: the counts differ, so the check fails.
            Assert.False(source.DDSFilterDescriptorsEqual(items));
            items.Add(new DataGridFilterItem(null) { FilterDescriptor = new FilterDescriptor("Name", FilterOperator.Contains, "a") });
            Assert.False(source.DDSFilterDescriptorsEqual(items));
            // The items are in the other order and Age holds the string 5 against the source's int
            // 5, yet the check passes. Filters are matched regardless of position, and the two
            // value forms count as equal.
            items.Add(new DataGridFilterItem(null) { FilterDescriptor = new FilterDescriptor("Age", FilterOperator.IsEqualTo, "5") });
            Assert.True(source.DDSFilterDescriptorsEqual(items));

            // A differing IsCaseSensitive is enough to fail the check, as are a differing
            // IgnoredValue and a null value against a.
            items[0].FilterDescriptor.IsCaseSensitive = true;
            Assert.False(source.DDSFilterDescriptorsEqual(items));
            items[0].FilterDescriptor = new FilterDescriptor("Name", FilterOperator.Contains, "a") { IgnoredValue = "x" };
            Assert.False(source.DDSFilterDescriptorsEqual(items));
            items[0].FilterDescriptor = new FilterDescriptor("Name", FilterOperator.Contains, null);
            Assert.False(source.DDSFilterDescriptorsEqual(items));
        }

        [Fact]
        public void SortAndGroupChecksCompareByPosition()
        {
            var source = Source();
            source.SortDescriptors.Add(new SortDescriptor("Name", ListSortDirection.Ascending));
            source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Ascending));
            var sorts = new List<DataGridSortItem>
            {
                new DataGridSortItem(null) { SortDescriptor = new SortDescriptor("Age", ListSortDirection.Ascending) },
                new DataGridSortItem(null) { SortDescriptor = new SortDescriptor("Name", ListSortDirection.Ascending) },
            };
            // The same two sorts in reverse order fail, since sorts are compared position by
            // position.
            Assert.False(source.DDSSortDescriptorsEqual(sorts));
            // A shorter list fails even though its one entry is in the source; an empty list fails
            // too.
            Assert.False(source.DDSSortDescriptorsEqual(sorts.Take(1).ToList()));
            sorts.Reverse();
            Assert.True(source.DDSSortDescriptorsEqual(sorts));
            Assert.False(source.DDSSortDescriptorsEqual(new List<DataGridSortItem>()));

            source.GroupDescriptors.Add(new GroupDescriptor("Name"));
            source.GroupDescriptors.Add(new GroupDescriptor("City"));
            var groups = new List<DataGridGroupItem>
            {
                new DataGridGroupItem(null) { GroupDescriptor = new GroupDescriptor("City") },
                new DataGridGroupItem(null) { GroupDescriptor = new GroupDescriptor("Name") },
            };
            // Groups follow the same positional rule as sorts.
            Assert.False(source.DDSGroupDescriptorsEqual(groups));
            Assert.False(source.DDSGroupDescriptorsEqual(groups.Take(1).ToList()));
            groups.Reverse();
            Assert.True(source.DDSGroupDescriptorsEqual(groups));
            Assert.False(source.DDSGroupDescriptorsEqual(new List<DataGridGroupItem>()));
        }

        [Fact]
        public void RefreshingAGridSelectsItsFirstRow()
        {
            var grid = new DataGrid();
            var rows = new List<string> { "a", "b" };
            // Sets the list as ItemsSource and selects the first row, here a at index 0.
            grid.DataGridRefreshItemsSource(rows);
            Assert.Equal(("a", 0), (grid.SelectedItem, grid.SelectedIndex));

            // With no rows nothing is selected, so the index is -1; null is accepted and clears
            // ItemsSource.
            grid.DataGridRefreshItemsSource(new List<string>());
            Assert.Equal(-1, grid.SelectedIndex);
            grid.DataGridRefreshItemsSource(null);
            Assert.Null(grid.ItemsSource);
        }

        [Fact]
        public void FilterOperatorLocalizationWorksBothWays()
        {
            var names = new FilterOperatorLocalizationCollection
            {
                new FilterOperatorLocalization { Operator = FilterOperator.StartsWith, Localization = "Begins" },
                new FilterOperatorLocalization { Operator = FilterOperator.IsEqualTo, Localization = "Is" },
            };
            // Lookup by localized text ignores case, so begins finds Begins.
            Assert.Equal(FilterOperator.StartsWith, Utilities.GetFilterOperatorByLocalization("begins", names));
            // Text with no entry falls back to the operator's enum name, again ignoring case; a
            // null collection also falls back to enum names.
            Assert.Equal(FilterOperator.EndsWith, Utilities.GetFilterOperatorByLocalization("endswith", names));
            Assert.Equal(FilterOperator.IsLessThan, Utilities.GetFilterOperatorByLocalization("IsLessThan", null));
            // Text that is neither a localization nor an operator name throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Utilities.GetFilterOperatorByLocalization("Nope", names));
            Assert.Equal("Begins", Utilities.GetLocalizationByFilterOperator(FilterOperator.StartsWith, names));
            // An operator with no entry comes back as its enum name.
            Assert.Equal("StartsWith", Utilities.GetLocalizationByFilterOperator(FilterOperator.StartsWith, new FilterOperatorLocalizationCollection()));
            Assert.Equal("EndsWith", Utilities.GetLocalizationByFilterOperator(FilterOperator.EndsWith, names));

            var byType = new List<FilterOperator> { FilterOperator.IsEqualTo, FilterOperator.StartsWith, FilterOperator.Contains };
            // Only byType operators that have an entry appear, so Contains is left out. Both
            // expected lists come back in alphabetical order, not in byType's order.
            Assert.Equal(new[] { "Begins", "Is" }, Utilities.GetListOfFilterOperatorNames(names, byType));
            Assert.Equal(new[] { "Contains", "IsEqualTo", "StartsWith" }, Utilities.GetListOfFilterOperatorNames(null, byType));
        }

        [Fact]
        public void SortDirectionLocalizationWorksBothWays()
        {
            var names = new SortDirectionLocalizationCollection
            {
                new SortDirectionLocalization { Direction = ListSortDirection.Ascending, Localization = "Up" },
                new SortDirectionLocalization { Direction = ListSortDirection.Descending, Localization = "Down" },
            };
            // Matching of localized directions ignores case, so DOWN finds Down; the enum name
            // also works in any case.
            Assert.Equal(ListSortDirection.Descending, Utilities.GetSortDescriptorByLocalization("DOWN", names));
            Assert.Equal(ListSortDirection.Descending, Utilities.GetSortDescriptorByLocalization("descending", names));
            Assert.Equal(ListSortDirection.Descending, Utilities.GetSortDescriptorByLocalization("Descending", null));
            // An unknown direction throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Utilities.GetSortDescriptorByLocalization("Sideways", names));
            Assert.Equal("Down", Utilities.GetLocalizationBySortDirection(ListSortDirection.Descending, names));
            Assert.Equal("Descending", Utilities.GetLocalizationBySortDirection(ListSortDirection.Descending, null));
            // A collection holding only Down still gives Ascending its enum name.
            Assert.Equal("Ascending", Utilities.GetLocalizationBySortDirection(ListSortDirection.Ascending, new SortDirectionLocalizationCollection { names[1] }));

            // Names come in the collection's order, or as the enum names when the collection is
            // null.
            Assert.Equal(new[] { "Up", "Down" }, Utilities.GetListOfSortDirectionNames(names));
            Assert.Equal(new[] { "Ascending", "Descending" }, Utilities.GetListOfSortDirectionNames(null));
        }

        [Fact]
        public void FieldListsAreParsedToLowercaseNames()
        {
            // Worked case: the text is split at commas and each part is trimmed, lowercased and
            // stripped of inner spaces, so First Name becomes firstname. The empty parts from ,,
            // and the trailing comma are dropped.
            Assert.Equal(new[] { "name", "customer.*", "firstname" }, Utilities.ParseStringAsListOfString(" Name,,Customer.* ,First Name,"));
            // Blank and null text both give an empty list.
            Assert.Empty(Utilities.ParseStringAsListOfString("  "));
            Assert.Empty(Utilities.ParseStringAsListOfString(null));
        }

        [Fact]
        public void IncludeWinsThenExcludeDecides()
        {
            var none = new List<string>();
            var include = new List<string> { "name", "address.*" };
            var exclude = new List<string> { "name", "age", "order.*" };
            // No include list and a null exclude list let any field through.
            Assert.True(Utilities.IsEntityFieldCanAdded("Anything", none, null));
            Assert.True(Utilities.IsEntityFieldCanAdded("Address.Zip", include, none));
            // A non-empty include list rejects the fields it does not name, such as City.
            Assert.False(Utilities.IsEntityFieldCanAdded("City", include, none));
            // Name is in both lists and still passes, so being included overrides being excluded.
            Assert.True(Utilities.IsEntityFieldCanAdded("Name", include, exclude));
            // Age is excluded and not included, so it fails.
            Assert.False(Utilities.IsEntityFieldCanAdded("Age", include, exclude));
            // The order.* wildcard in the exclude list rejects Order.Total.
            Assert.False(Utilities.IsEntityFieldCanAdded("Order.Total", none, exclude));
            Assert.True(Utilities.IsEntityFieldCanAdded("City", none, exclude));
            // A blank field name fails.
            Assert.False(Utilities.IsEntityFieldCanAdded(" ", none, exclude));
        }
    }
}
