/*
 * Tests the lower-level Utilities copiers and name lists: copying filter, sort and group
 * collections into new descriptors, and how each copier treats a null source or destination. It
 * also tests which entity properties count as property path names, and the operator and direction
 * name lists taken from the enums.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using System.Windows.Data;
using Xunit;

namespace SystemWindowsControls.Tests002
{
    /// <summary>
    /// Holds the cases the property name list must skip: an indexer and a field hidden with
    /// AutoGenerateField false.
    /// </summary>
    public class Order : Entity
    {
        public int Number { get; set; }
        [Display(Name = "Sum")]
        public decimal Total { get; set; }
        /// <summary>
        /// Read-only, yet expected among the property path names.
        /// </summary>
        public string Code { get { return "A"; } }
        [Display(AutoGenerateField = false)]
        public string Secret { get; set; }
        public string this[int index] { get { return null; } }
    }

    public class OrderContext : DomainContext
    {
        public EntityQuery<Order> GetOrdersQuery()
        {
            return new EntityQuery<Order>(new List<Order> { new Order() });
        }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void FilterCopiesAreNewObjectsAndNullsAreHandled()
        {
            var source = new FilterDescriptorCollection { new FilterDescriptor("Name", FilterOperator.IsEqualTo, "Ann") };

            // A null collection gives an empty copy, not null.
            Assert.Empty(Utilities.GetCopyFilterDescriptors(null));
            var copy = Assert.Single(Utilities.GetCopyFilterDescriptors(source));
            Assert.NotSame(source[0], copy);
            Assert.Equal(("Name", FilterOperator.IsEqualTo, "Ann"), (copy.PropertyPath, copy.Operator, copy.Value));

            // The destination starts with two entries and ends with one, so the copy replaces its
            // content.
            var dest = new FilterDescriptorCollection { new FilterDescriptor(), new FilterDescriptor() };
            Assert.True(Utilities.SetCopyFilterDescriptors(source, dest, false, false));
            Assert.NotSame(source[0], Assert.Single(dest));
            Assert.Equal("Ann", dest[0].Value);

            // A null source with the third argument false returns false and still clears the
            // destination.
            Assert.False(Utilities.SetCopyFilterDescriptors(null, dest, false, false));
            Assert.Empty(dest);
            dest.Add(new FilterDescriptor());
            // With the third argument true, the same null source clears the destination and
            // returns true.
            Assert.True(Utilities.SetCopyFilterDescriptors(null, dest, true, false));
            Assert.Empty(dest);
            // A null destination returns false, or true when the fourth argument is true.
            Assert.False(Utilities.SetCopyFilterDescriptors(source, null, false, false));
            Assert.True(Utilities.SetCopyFilterDescriptors(source, null, false, true));
        }

        [Fact]
        public void SortAndGroupCopiesAreNewObjectsAndNullsAreHandled()
        {
            var sorts = new SortDescriptorCollection { new SortDescriptor("Age", SortDirection.Descending) };
            var sortDest = new SortDescriptorCollection { new SortDescriptor("Name", SortDirection.Ascending) };
            Assert.True(Utilities.SetCopySortDescriptors(sorts, sortDest));
            var sort = Assert.Single(sortDest);
            Assert.NotSame(sorts[0], sort);
            Assert.Equal(("Age", SortDirection.Descending), (sort.PropertyPath.Value, sort.Direction));
            // A null destination returns false; a null source returns false and clears the
            // destination.
            Assert.False(Utilities.SetCopySortDescriptors(sorts, null));
            Assert.False(Utilities.SetCopySortDescriptors(null, sortDest));
            Assert.Empty(sortDest);

            var groups = new GroupDescriptorCollection { new GroupDescriptor("City") };
            var groupDest = new GroupDescriptorCollection { new GroupDescriptor("Name"), new GroupDescriptor("Age") };
            Assert.True(Utilities.SetCopyGroupDescriptors(groups, groupDest));
            var group = Assert.Single(groupDest);
            Assert.NotSame(groups[0], group);
            Assert.Equal("City", group.PropertyPath.Value);
            Assert.False(Utilities.SetCopyGroupDescriptors(groups, null));
            Assert.False(Utilities.SetCopyGroupDescriptors(null, groupDest));
            Assert.Empty(groupDest);
        }

        [Fact]
        public void PropertyPathNamesLeaveOutIndexersAndHiddenFields()
        {
            var source = new DomainDataSource { DomainContext = new OrderContext(), QueryName = "GetOrders" };
            Assert.Null(Utilities.GetListOfPropertyPathNames(null));
            // Before Load the source offers no names, and null is returned rather than an empty
            // list.
            Assert.Null(Utilities.GetListOfPropertyPathNames(source));

            source.Load();
            // Number and Total appear by property name and Code appears though read-only; the
            // indexer and Secret are left out.
            Assert.Equal(new[] { "Number", "Total", "Code" }, Utilities.GetListOfPropertyPathNames(source));
        }

        [Fact]
        public void OperatorAndDirectionNamesAreTheEnumMembersInOrder()
        {
            Assert.Equal(new[] { "Contains", "EndsWith", "IsContainedIn", "IsEqualTo", "IsGreaterThan", "IsGreaterThanOrEqualTo", "IsLessThan", "IsLessThanOrEqualTo", "IsNotEqualTo", "StartsWith" }, Utilities.GetListOfFilterOperationNames());
            Assert.Equal(new[] { "Ascending", "Descending" }, Utilities.GetListOfSortDirectionNames());
        }
    }
}
