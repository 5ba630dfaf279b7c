/*
 * Drives a templated DataFilter bound to a loaded customer source through its buttons and grid
 * cells. It then checks the grid rows, the enabled state of the command buttons and the source's
 * FilterDescriptors. Every test builds its control through Filter, so edits stay in the grid and
 * reach the source only on Apply. Buttons arrays are always ordered Apply, Cancel, Delete, Clear.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SystemWindowsControls.Example;
using Xunit;
using static SystemWindowsControls.Tests003.Fixture;

namespace SystemWindowsControls.Tests003
{
    public class FilterTests
    {
        /// <summary>
        /// Places a DataFilter on the source, hands back its dgFilter grid and presses Add rows
        /// times, so rows 3 yields three unapplied default rows.
        /// </summary>
        private static DataFilter Filter(DomainDataSource source, out DataGrid grid, int rows = 0)
        {
            var filter = Placed(new DataFilter { DomainDataSource = source });
            grid = Host.Find<DataGrid>(filter, "dgFilter");
            for (int i = 0; i < rows; i++)
            {
                Host.Click(filter, "btnAddFilter");
            }
            return filter;
        }

        [Fact]
        public void FieldsComeFromTheQueryEntity()
        {
            // Fields another filter is given in markup stay its own.
            new DataFilter().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" });
            Filter(Source(), out DataGrid grid, 1);
            var box = Host.Edit<ComboBox>(grid, Host.Rows(grid)[0], 0);
            var fields = box.ItemsSource.Cast<DomainEntityField>().ToList();
            // The order follows Display Order 1, 2, 3 on Customer, and Note, carrying neither
            // DataMember nor Association, is left out.
            Assert.Equal(new[] { "Age", "Name", "Region.Code" }, fields.Select(f => f.PropertyPath));
            // Name shows its Display name Full name and the Region path shows as Area.Code, while
            // Age keeps its path because its attribute sets only Order.
            Assert.Equal(new[] { "Age", "Full name", "Area.Code" }, fields.Select(f => f.DisplayName));
        }

        [Fact]
        public void AddEditApplyCancel()
        {
            var source = Source();
            var filter = Filter(source, out DataGrid grid);
            Assert.Equal(new[] { false, false, false, false }, Buttons(filter, "Filter"));

            Host.Click(filter, "btnAddFilter");
            object row = Assert.Single(Host.Rows(grid));
            // A new row defaults to the first offered field, IsEqualTo, a value of 0 and an empty
            // ignored value.
            Assert.Equal(new[] { "Age", "IsEqualTo", "0", "" }, Enumerable.Range(0, 4).Select(c => Host.Cell(grid, row, c)));
            // Cancel stays off while nothing is applied and no OnCanCancel handler allows it; it
            // turns on after the Apply below.
            Assert.Equal(new[] { true, false, true, true }, Buttons(filter, "Filter"));

            Host.Pick(grid, row, 0, "Full name");
            Host.Pick(grid, row, 1, "IsStartWithTo");
            Host.Type(grid, row, 2, "An");
            Host.Type(grid, row, 3, "-");
            // Column 4 is the check box that sets IsCaseSensitive.
            Host.Edit<CheckBox>(grid, row, 4).PerformClick();
            Assert.Equal(new[] { "Full name", "IsStartWithTo", "An", "-" }, Enumerable.Range(0, 4).Select(c => Host.Cell(grid, row, c)));

            Host.Click(filter, "btnApply");
            var applied = Assert.Single(source.FilterDescriptors);
            // Apply maps the display name back to the Name path and copies operator, value,
            // ignored value and case flag into one descriptor.
            Assert.Equal(("Name", FilterOperator.IsStartWithTo, "An", "-", true), (applied.PropertyPath, applied.Operator, applied.Value, applied.IgnoredValue, applied.IsCaseSensitive));
            Assert.Equal(new[] { false, true, true, true }, Buttons(filter, "Filter"));

            Host.Type(grid, row, 2, "Bo");
            Assert.True(Buttons(filter, "Filter")[0]);
            // Editing an applied row re-enables Apply; Cancel then discards that edit, restoring
            // An in the grid while the source was never changed.
            Host.Click(filter, "btnCancel");
            Assert.Equal("An", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 2));
            Assert.Equal("An", source.FilterDescriptors[0].Value);
            Assert.Equal(new[] { false, true, true, true }, Buttons(filter, "Filter"));
        }

        [Fact]
        public void DeleteRemovesEverySelectedRowAndTheRestCanBeApplied()
        {
            var source = Source();
            var filter = Filter(source, out DataGrid grid, 3);
            Host.Click(filter, "btnApply");
            List<object> rows = Host.Rows(grid);
            grid.SelectedItem = rows[0];
            grid.SelectedItems.Add(rows[2]);
            // With two rows selected, the first row's own delete button is disabled, leaving the
            // Delete command button to remove both.
            Assert.False(RowButton(grid, rows[0]).IsEnabled);

            Host.Click(filter, "btnDeleteFilter");
            Assert.Equal(new[] { rows[1] }, Host.Rows(grid));
            Assert.True(Buttons(filter, "Filter")[0]);
            Host.Click(filter, "btnApply");
            Assert.Single(source.FilterDescriptors);
        }

        [Fact]
        public void RowButtonDeletesItsSelectedRow()
        {
            var filter = Filter(Source(), out DataGrid grid, 2);
            List<object> rows = Host.Rows(grid);
            grid.SelectedItem = rows[1];
            Assert.Equal("Remove Filter", RowButton(grid, rows[1]).GetValue(ToolTipService.ToolTipProperty));
            RowButton(grid, rows[1]).PerformClick();
            Assert.Equal(new[] { rows[0] }, Host.Rows(grid));
        }

        [Fact]
        public void ClearEmptiesTheGridAndApplyEmptiesTheSource()
        {
            var source = Source();
            var filter = Filter(source, out DataGrid grid, 2);
            Host.Click(filter, "btnApply");
            Host.Click(filter, "btnClearFilter");
            Assert.Empty(Host.Rows(grid));
            // Clear empties only the grid: the applied descriptors remain, so Apply and Cancel are
            // on while Delete and Clear, with no rows, are off.
            Assert.Equal(new[] { true, true, false, false }, Buttons(filter, "Filter"));
            Host.Click(filter, "btnApply");
            Assert.Empty(source.FilterDescriptors);
        }

        [Fact]
        public void ListeningShowsDescriptorsAddedToTheSource()
        {
            var source = Source();
            var filter = Filter(source, out DataGrid grid);
            source.FilterDescriptors.Add(new FilterDescriptor("Name", FilterOperator.IsEqualTo, "Ann"));
            // Without listening, descriptors added to the source after placement do not reach the
            // grid.
            Assert.Empty(Host.Rows(grid));

            filter.ListenFilterDescriptorsChanges = true;
            source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsLessThanTo, 40));
            // After listening is switched on and another descriptor arrives, the grid shows both,
            // including the Name descriptor added earlier, labelled by its display name.
            Assert.Equal(new[] { "Full name", "Age" }, Host.Rows(grid).Select(row => Host.Cell(grid, row, 0)));
            Assert.Contains("IsStartWithTo", Host.Offered(grid, Host.Rows(grid)[0], 1));
            // Operators offered follow the field type: string Name offers IsStartWithTo, int Age
            // does not.
            Assert.DoesNotContain("IsStartWithTo", Host.Offered(grid, Host.Rows(grid)[1], 1));

            Filter(source, out DataGrid placed);
            // A filter placed later loads the source's existing descriptors without listening.
            Assert.Equal(new[] { "Full name", "Age" }, Host.Rows(placed).Select(row => Host.Cell(placed, row, 0)));
            Assert.Contains("IsLessThanTo", Host.Offered(placed, Host.Rows(placed)[1], 1));
        }

        [Fact]
        public void CanCancelHandlerDecidesCancel()
        {
            var filter = Filter(Source(), out DataGrid grid);
            bool allow = true;
            filter.OnCanCancel += (sender, e) => allow;
            Host.Click(filter, "btnAddFilter");
            Assert.True(Buttons(filter, "Filter")[1]);
            Host.Click(filter, "btnCancel");
            Assert.Empty(Host.Rows(grid));

            allow = false;
            Host.Click(filter, "btnAddFilter");
            // A handler returning false keeps Cancel disabled even with an unapplied row.
            Assert.False(Buttons(filter, "Filter")[1]);
        }

        [Fact]
        public void ClickEventsAreRaisedAndAfterApplyChangesShow()
        {
            var source = Source();
            var filter = Filter(source, out DataGrid grid, 1);
            var raised = new List<string>();
            filter.OnApplyButtonBeforeClick += (s, e) => raised.Add("apply before");
            filter.OnApplyButtonAfterClick += (s, e) => { raised.Add("apply after"); source.FilterDescriptors.Add(new FilterDescriptor("Name", FilterOperator.IsEqualTo, "Ann")); };
            filter.OnCancelButtonBeforeClick += (s, e) => raised.Add("cancel before");
            filter.OnCancelButtonAfterClick += (s, e) => { raised.Add("cancel after"); source.FilterDescriptors.Add(new FilterDescriptor("Age", FilterOperator.IsEqualTo, 30)); };

            Host.Click(filter, "btnApply");
            // The after-click handlers edit the source themselves; one applied row plus the Name
            // descriptor gives 2, and Cancel's handler adds Age for 3, although listening is off.
            Assert.Equal(2, Host.Rows(grid).Count);
            Host.Click(filter, "btnCancel");
            Assert.Equal(3, Host.Rows(grid).Count);
            Assert.Equal(new[] { "apply before", "apply after", "cancel before", "cancel after" }, raised);
        }
    }
}
