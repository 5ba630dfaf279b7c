/*
 * Supplies the shared entities, domain context and helpers for the DataFilter, DataSort and
 * DataGroup tests. Customer's attributes decide the offered fields and their labels, and
 * ShopContext answers the query names the sources use. The helpers build a loaded source, place a
 * control and read its buttons.
 */
#pragma warning disable CS0618 // AssociationAttribute is obsolete in .NET; part 003 reads it.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SystemWindowsControls.Example;
using Xunit;

namespace SystemWindowsControls.Tests003
{
    public class Region : Entity
    {
        [DataMember]
        public string Code { get; set; }
    }

    /// <summary>
    /// Display Order sets the offered order Age, Name, Region.Code, and Name is labelled Full name;
    /// Note, with no attributes, is not among the offered fields.
    /// </summary>
    public class Customer : Entity
    {
        [DataMember, Display(Name = "Full name", Order = 2)]
        public string Name { get; set; }
        [DataMember, Display(Order = 1)]
        public int Age { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// The association, with Display name Area, makes Region's Code offered under the label
        /// Area.Code and the path Region.Code.
        /// </summary>
        [Association("Customer_Region", "RegionId", "Id"), Display(Name = "Area", Order = 3)]
        public Region Region { get; set; }
    }

    public class ShopContext : DomainContext
    {
        public EntityQuery<Customer> GetCustomersQuery()
        {
            return new EntityQuery<Customer>(new List<Customer> { new Customer { Name = "Ann", Age = 30 } });
        }

        public EntityQuery<Region> GetRegionsQuery()
        {
            return new EntityQuery<Region>(new List<Region> { new Region { Code = "N" } });
        }
    }

    internal static class Fixture
    {
        public static DomainDataSource Source(string queryName = "GetCustomers")
        {
            // Loaded before returning, so every test starts from a source that already holds the
            // query result.
            var source = new DomainDataSource { DomainContext = new ShopContext(), QueryName = queryName };
            source.Load();
            return source;
        }

        /// <summary>Builds the template and lays the control out, as a host does.</summary>
        public static T Placed<T>(T control) where T : Control
        {
            // ApplyTemplate returns true only when it builds the visual tree, so placing the same
            // control twice fails the test.
            Assert.True(control.ApplyTemplate());
            control.UpdateLayout();
            return control;
        }

        /// <summary>Whether Apply, Cancel, Delete and Clear can be pressed.</summary>
        public static bool[] Buttons(Control control, string kind)
        {
            // kind completes the Delete and Clear names, so Filter gives btnDeleteFilter and
            // btnClearFilter, while Apply and Cancel are shared names.
            return new[] { "btnApply", "btnCancel", "btnDelete" + kind, "btnClear" + kind }.Select(name => Host.Find<ButtonBase>(control, name).IsEnabled).ToArray();
        }

        /// <summary>The per-row delete button of the row.</summary>
        public static ButtonBase RowButton(DataGrid grid, object row)
        {
            // Assumes the last column holds the per-row button; the cast throws if it does not.
            return (ButtonBase)grid.Columns.Last().GetCellContent(row);
        }
    }
}
