/*
 * These tests check the static helpers that the controls rely on. They cover which filter
 * operators each field type allows, how operators and sort directions map to and from localized
 * text, how a comma list is parsed, how entity fields are gathered from a loaded source, and how
 * descriptors are copied between a DomainDataSource and grid item lists. Lookups try the
 * localization collection first and fall back to enum names. Name lists fall back to enum names
 * only when the collection is null. The field and copy tests reuse ControlTests.Source and
 * ControlTests.Fields so they run against the same Customer data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using Xunit;

namespace SystemWindowsControls.Tests005
{
    public class UtilitiesTests
    {
        /// <summary>
        /// The six comparison operators an int field allows, in the order the helper returns them.
        /// </summary>
        private static readonly FilterOperator[] Ordering = { FilterOperator.IsEqualTo, FilterOperator.IsGreaterThan, FilterOperator.IsGreaterThanOrEqualTo, FilterOperator.IsLessThan, FilterOperator.IsLessThanOrEqualTo, FilterOperator.IsNotEqualTo };

        [Fact]
        public void OperatorsPerFieldType()
        {
            var types = new FilterOperatorWithFieldTypes();
            Assert.Equal(Enum.GetValues<FilterOperator>().Take(10), types.GetFilterOperatorListByFieldType(typeof(string)));
            Assert.Equal(Ordering, types.GetFilterOperatorListByFieldType(typeof(int)));
            Assert.Equal(new[] { FilterOperator.IsEqualTo, FilterOperator.IsNotEqualTo }, types.GetFilterOperatorListByFieldType(typeof(DateTime)));
            // A nullable int matches none of the known types, so no operators are offered for it.
            Assert.Empty(types.GetFilterOperatorListByFieldType(typeof(int?)));
        }

        [Fact]
        public void FilterOperatorNamesAndLookupsWithFallbacks()
        {
            var names = new FilterOperatorLocalizationCollection
            {
                new FilterOperatorLocalization { Operator = FilterOperator.IsNotEqualTo, Localization = "Differs" },
                new FilterOperatorLocalization { Operator = FilterOperator.Contains, Localization = "Has" },
            };
            // With a null collection, plain names are returned in a fixed order rather than input
            // order: IsNotEqualTo listed first still yields IsEqualTo first.
            Assert.Equal(new[] { "IsEqualTo", "IsNotEqualTo" }, Utilities.GetListOfFilterOperatorNames(null, new List<FilterOperator> { FilterOperator.IsNotEqualTo, FilterOperator.IsEqualTo }));
            // Only localized operators that are also in the allowed list are named, so Contains is
            // dropped here because Ordering lacks it.
            Assert.Equal(new[] { "Differs" }, Utilities.GetListOfFilterOperatorNames(names, Ordering.ToList()));
            // An empty collection yields no names at all; only null falls back to enum names.
            Assert.Empty(Utilities.GetListOfFilterOperatorNames(new FilterOperatorLocalizationCollection(), Ordering.ToList()));

            // Matching against localized text ignores case.
            Assert.Equal(FilterOperator.IsNotEqualTo, Utilities.GetFilterOperatorByLocalization("dIFFERS", names));
            // Text with no localization still resolves as an enum name, also ignoring case.
            Assert.Equal(FilterOperator.StartsWith, Utilities.GetFilterOperatorByLocalization("startswith", names));
            Assert.Equal(FilterOperator.EndsWith, Utilities.GetFilterOperatorByLocalization("EndsWith", null));
            // Localized text cannot resolve without its collection, and the failure is an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Utilities.GetFilterOperatorByLocalization("Differs", null));

            Assert.Equal("Has", Utilities.GetLocalizationByFilterOperator(FilterOperator.Contains, names));
            // An operator with no localization comes back as its enum name.
            Assert.Equal("IsLessThan", Utilities.GetLocalizationByFilterOperator(FilterOperator.IsLessThan, new FilterOperatorLocalizationCollection()));
            Assert.Equal("IsLessThan", Utilities.GetLocalizationByFilterOperator(FilterOperator.IsLessThan, names));
        }

        [Fact]
        public void SortDirectionNamesAndLookupsWithFallbacks()
        {
            var names = new SortDirectionLocalizationCollection { new SortDirectionLocalization { Direction = ListSortDirection.Descending, Localization = "Down" } };
            Assert.Equal(new[] { "Ascending", "Descending" }, Utilities.GetListOfSortDirectionNames(null));
            // As with operators, one localization hides the unlocalized Ascending from the list.
            Assert.Equal(new[] { "Down" }, Utilities.GetListOfSortDirectionNames(names));

            // Lookups ignore case and fall back to enum names, so both directions resolve with
            // only Descending localized.
            Assert.Equal(ListSortDirection.Descending, Utilities.GetSortDescriptorByLocalization("down", names));
            Assert.Equal(ListSortDirection.Ascending, Utilities.GetSortDescriptorByLocalization("ascending", names));
            Assert.Throws<ArgumentException>(() => Utilities.GetSortDescriptorByLocalization("Down", null));

            Assert.Equal("Down", Utilities.GetLocalizationBySortDirection(ListSortDirection.Descending, names));
            Assert.Equal("Ascending", Utilities.GetLocalizationBySortDirection(ListSortDirection.Ascending, null));
            Assert.Equal("Ascending", Utilities.GetLocalizationBySortDirection(ListSortDirection.Ascending, names));
        }

        [Fact]
        public void ParseStringAsListOfString()
        {
            // Every space is removed, not just the outer ones, so "B C" becomes "BC". Empty
            // entries from ",," and the trailing comma are dropped.
            Assert.Equal(new[] { "A", "BC", "D" }, Utilities.ParseStringAsListOfString(" A, B C ,,D,"));
            Assert.Empty(Utilities.ParseStringAsListOfString(string.Empty));
            // Null is not accepted and ends in a NullReferenceException.
            Assert.Throws<NullReferenceException>(() => Utilities.ParseStringAsListOfString(null));
        }

        [Fact]
        public void EntityFieldsSkipHiddenAndUnnamedAndTakeTheirTypes()
        {
            var empty = new List<string>();
            // Empty include and exclude lists leave every field in play. Age is given an empty
            // display name and so is dropped, while Since is renamed from Joined to Since.
            var fields = new DomainEntityFieldCollection { new DomainEntityField { PropertyPath = "Age", DisplayName = "" }, new DomainEntityField { PropertyPath = "Since", DisplayName = "Since" } };
            List<DomainEntityField> result = Utilities.GetListOfDomainEntityFields(ControlTests.Source(), empty, empty, fields);
            // The result keeps entity order, uses the Display names for the rest, skips Secret,
            // and records each property's type.
            Assert.Equal(new[] { ("Name", "Customer name", typeof(string)), ("City", "Town", typeof(string)), ("Since", "Since", typeof(DateTime)) }, result.Select(f => (f.PropertyPath, f.DisplayName, f.PropertyType)));
            // The call also writes the property type into the caller's own field objects, even
            // Age, which it leaves out of the result.
            Assert.Equal(typeof(int), fields[0].PropertyType);

            // A null or unloaded source has no metadata, so no fields come back.
            Assert.Empty(Utilities.GetListOfDomainEntityFields(null, empty, empty, fields));
            Assert.Empty(Utilities.GetListOfDomainEntityFields(ControlTests.Source(load: false), empty, empty, fields));
        }

        [Fact]
        public void CopyHelpersCarryDescriptorsAcrossAsNewObjects()
        {
            var source = ControlTests.Source();
            source.FilterDescriptors.Add(new FilterDescriptor("Old", FilterOperator.Contains, "x"));
            var fields = ControlTests.Fields().ToList();
            var value = new object();
            var filters = new List<DataGridFilterItem> { new DataGridFilterItem(fields) { FilterDescriptor = new FilterDescriptor("Age", FilterOperator.IsLessThan, value) } };
            var sorts = new List<DataGridSortItem> { new DataGridSortItem(fields) { SortDescriptor = new SortDescriptor("Age", ListSortDirection.Descending) } };
            var groups = new List<DataGridGroupItem> { new DataGridGroupItem(fields) { GroupDescriptor = new GroupDescriptor("City") } };

            // Each set replaces the source's list, so the Old filter is gone afterwards and a
            // single new descriptor holds the values.
            source.SetToDDSFilterDescriptorsCopy(filters);
            source.SetToDDSSortDescriptorsCopy(sorts);
            source.SetToDDSGroupDescriptorsCopy(groups);
            FilterDescriptor filter = Assert.Single(source.FilterDescriptors);
            Assert.NotSame(filters[0].FilterDescriptor, filter);
            Assert.Equal(("Age", FilterOperator.IsLessThan), (filter.PropertyPath, filter.Operator));
            // The descriptor object is new, but its Value is the same object reference.
            Assert.Same(value, filter.Value);
            Assert.Equal(("Age", ListSortDirection.Descending), (source.SortDescriptors.Single().PropertyPath, source.SortDescriptors.Single().Direction));
            Assert.NotSame(sorts[0].SortDescriptor, source.SortDescriptors.Single());
            Assert.Equal("City", source.GroupDescriptors.Single().PropertyPath);
            Assert.NotSame(groups[0].GroupDescriptor, source.GroupDescriptors.Single());

            source.FilterDescriptors.Add(new FilterDescriptor("City", FilterOperator.StartsWith, "O"));
            // Each get refills the item list to match the source, so the one-item filter list
            // grows to two. Display names come from fields, giving Years and Place.
            source.GetDDSFilterDescriptorsCopy(fields, filters);
            source.GetDDSSortDescriptorsCopy(fields, sorts);
            source.GetDDSGroupDescriptorsCopy(fields, groups);
            Assert.Equal(new[] { "Years", "Place" }, filters.Select(f => f.DisplayName));
            Assert.NotSame(source.FilterDescriptors[1], filters[1].FilterDescriptor);
            Assert.Equal(FilterOperator.StartsWith, filters[1].FilterDescriptor.Operator);
            Assert.Equal(new[] { "Years" }, sorts.Select(s => s.DisplayName));
            Assert.NotSame(source.SortDescriptors[0], sorts[0].SortDescriptor);
            Assert.Equal(new[] { "Place" }, groups.Select(g => g.DisplayName));
            Assert.NotSame(source.GroupDescriptors[0], groups[0].GroupDescriptor);
        }
    }
}
