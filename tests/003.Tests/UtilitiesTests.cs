/*
 * Checks the Utilities helpers and DomainDataSource extension methods the controls rely on. These
 * cover the include and exclude lists that decide which entity fields are offered, and reading
 * those fields from a source's query. They also cover comparing grid items with the source's
 * filter, sort and group descriptors, and looking up localized operator and direction names with
 * fallbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using Xunit;
using static SystemWindowsControls.Tests003.Fixture;

namespace SystemWindowsControls.Tests003
{
    public class UtilitiesTests
    {
        private static List<DomainEntityField> Fields(DomainDataSource source, params string[] exclude)
        {
            // Passes an empty include list, the given exclude paths and an empty field collection,
            // so only the exclusions shape the result.
            return Utilities.GetListOfDomainEntityFields(source, new List<string>(), exclude.ToList(), new DomainEntityFieldCollection());
        }

        private static bool CanAdd(string path, string include, string exclude)
        {
            // Both lists are parsed from comma-separated strings by ParseStringAsListOfString.
            return Utilities.IsEntityFieldCanAdded(path, Utilities.ParseStringAsListOfString(include), Utilities.ParseStringAsListOfString(exclude));
        }

        [Fact]
        public void IncludeAndExcludeListsDecideWhichFieldsAreAdded()
        {
            // An empty include list and a blank exclude list let every path through.
            Assert.True(CanAdd("Name", "", " "));
            // Entries are trimmed and matched ignoring case, so NAME includes Name.
            Assert.True(CanAdd("Name", "Age, NAME", ""));
            Assert.False(CanAdd("Note", "Age, Name", ""));
            // Empty entries between commas are ignored, and Name is still excluded.
            Assert.False(CanAdd("Name", "", "Age,,Name,"));
            Assert.True(CanAdd("Note", "", "Age, Name"));
            // A trailing .* matches any nested path under the prefix, also ignoring case.
            Assert.True(CanAdd("Region.Code", "region.*", ""));
            Assert.False(CanAdd("Region.Code", "", "Region.*"));
            // A path in both lists is added, and once an exclude list is given a path in neither
            // list is added too, so the include list narrows only when exclude is empty.
            Assert.True(CanAdd("Name", "Name", "Name"));
            Assert.True(CanAdd("Age", "Name", "Note"));
        }

        [Fact]
        public void FieldsFollowTheListsAndTheQueryName()
        {
            var withoutSuffix = Fields(Source("GetCustomers"), "region.*");
            var withSuffix = Fields(Source("GetCustomersQuery"), "region.*");
            // Excluding region.* drops Region.Code, leaving Age and Name in Display Order.
            Assert.Equal(new[] { "Age", "Name" }, withoutSuffix.Select(f => f.PropertyPath));
            // A QueryName with or without the Query suffix reaches the same method.
            Assert.Equal(withoutSuffix.Select(f => f.PropertyPath), withSuffix.Select(f => f.PropertyPath));
            Assert.Equal(new[] { typeof(int), typeof(string) }, withSuffix.Select(f => f.PropertyType));

            var missing = new DomainDataSource { DomainContext = new ShopContext(), QueryName = "GetOrders" };
            // The message names GetOrdersQuery, showing the suffix is appended before the lookup
            // fails.
            Assert.Equal("DomainContext is not have QueryMethod 'GetOrdersQuery'.", Assert.Throws<Exception>(() => Fields(missing)).Message);
            // A source with no context yields no fields rather than throwing.
            Assert.Empty(Fields(new DomainDataSource()));
        }

        [Fact]
        public void FilterDescriptorsEqualWhenEachRowIsOnTheSource()
        {
            var source = new DomainDataSource();
            Assert.True(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem>()));
            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5));
            source.FilterDescriptors.Add(new FilterDescriptor("Name", FilterOperator.IsStartWithTo, "A"));
            Func<FilterDescriptor, DataGridFilterItem> item = d => new DataGridFilterItem(new List<DomainEntityField>()) { FilterDescriptor = d };

            Assert.False(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem>()));
            // Order does not matter, and the string 5 matches the int 5 already on the source, but
            // both counts must agree.
            Assert.True(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem> { item(new FilterDescriptor("Name", FilterOperator.IsStartWithTo, "A")), item(new FilterDescriptor("Age", FilterOperator.IsEqualTo, "5")) }));
            Assert.False(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem> { item(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5)) }));
            source = new DomainDataSource();
            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5));
            Assert.True(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem> { item(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5)) }));
            // A different case flag or ignored value makes the descriptors unequal.
            Assert.False(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem> { item(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5) { IsCaseSensitive = true }) }));
            Assert.False(source.DDSFilterDescriptorsEqual(new List<DataGridFilterItem> { item(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 5) { IgnoredValue = 0 }) }));
        }

        [Fact]
        public void SortAndGroupDescriptorsEqualInTheSameOrder()
        {
            var source = new DomainDataSource();
            source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Ascending));
            source.SortDescriptors.Add(new SortDescriptor("Name", ListSortDirection.Descending));
            Func<string, ListSortDirection, DataGridSortItem> sort = (p, d) => new DataGridSortItem(new List<DomainEntityField>()) { SortDescriptor = new SortDescriptor(p, d) };
            Assert.True(source.DDSSortDescriptorsEqual(new List<DataGridSortItem> { sort("Age", ListSortDirection.Ascending), sort("Name", ListSortDirection.Descending) }));
            // Unlike filters, sort and group lists must match in order, count and direction.
            Assert.False(source.DDSSortDescriptorsEqual(new List<DataGridSortItem> { sort("Name", ListSortDirection.Descending), sort("Age", ListSortDirection.Ascending) }));
            Assert.False(source.DDSSortDescriptorsEqual(new List<DataGridSortItem> { sort("Age", ListSortDirection.Ascending) }));
            Assert.False(source.DDSSortDescriptorsEqual(new List<DataGridSortItem> { sort("Age", ListSortDirection.Descending), sort("Name", ListSortDirection.Descending) }));

            source.GroupDescriptors.Add(new GroupDescriptor("Age"));
            source.GroupDescriptors.Add(new GroupDescriptor("Name"));
            Func<string, DataGridGroupItem> group = p => new DataGridGroupItem(new List<DomainEntityField>()) { GroupDescriptor = new GroupDescriptor(p) };
            Assert.True(source.DDSGroupDescriptorsEqual(new List<DataGridGroupItem> { group("Age"), group("Name") }));
            Assert.False(source.DDSGroupDescriptorsEqual(new List<DataGridGroupItem> { group("Name"), group("Age") }));
            Assert.False(source.DDSGroupDescriptorsEqual(new List<DataGridGroupItem> { group("Age") }));
        }

        [Fact]
        public void LocalizationsFallBackToTheEnumName()
        {
            var operators = new FilterOperatorLocalizationCollection { new FilterOperatorLocalization { Operator = FilterOperator.IsEqualTo, Localization = "Is" } };
            Assert.Equal("Is", Utilities.GetLocalizationByFilterOperator(FilterOperator.IsEqualTo, operators));
            // An operator with no entry falls back to its enum name.
            Assert.Equal("IsStartWithTo", Utilities.GetLocalizationByFilterOperator(FilterOperator.IsStartWithTo, operators));
            var directions = new SortDirectionLocalizationCollection { new SortDirectionLocalization { Direction = ListSortDirection.Descending, Localization = "Down" } };
            // The same fallback applies to a direction missing from the collection.
            Assert.Equal("Ascending", Utilities.GetLocalizationBySortDirection(ListSortDirection.Ascending, directions));
        }
    }
}
