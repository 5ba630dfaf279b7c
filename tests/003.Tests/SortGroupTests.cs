/*
 * Runs the add, edit, apply, cancel, delete and clear flows against DataSort and DataGroup on the
 * customer source. The theories share one body for both controls by composing button and grid
 * names from kind, and reach each control's own events through dynamic. Assertions read grid
 * cells, the command button states and the source's sort or group descriptors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using SystemWindowsControls.Example;
using Xunit;
using static SystemWindowsControls.Tests003.Fixture;

namespace SystemWindowsControls.Tests003
{
    public class SortGroupTests
    {
        /// <summary>
        /// Local overload that also finds the grid named dg plus kind and presses btnAdd plus kind
        /// rows times; it calls Fixture.Placed by name because this method shadows it.
        /// </summary>
        private static T Placed<T>(T control, string kind, out DataGrid grid, int rows) where T : Control
        {
            Fixture.Placed(control);
            grid = Host.Find<DataGrid>(control, "dg" + kind);
            for (int i = 0; i < rows; i++)
            {
                Host.Click(control, "btnAdd" + kind);
            }
            return control;
        }

        [Fact]
        public void SortAddEditApplyCancel()
        {
            var source = Source();
            // A field added to another DataSort's collection must not change the labels this one
            // offers.
            new DataSort().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Name", DisplayName = "Client" });
            var sort = Placed(new DataSort { DomainDataSource = source }, "Sort", out DataGrid grid, 0);
            Assert.Equal(new[] { false, false, false, false }, Buttons(sort, "Sort"));
            Host.Click(sort, "btnAddSort");
            object row = Assert.Single(Host.Rows(grid));
            Assert.Equal(new[] { true, false, true, true }, Buttons(sort, "Sort"));

            Host.Pick(grid, row, 0, "Full name");
            Host.Pick(grid, row, 1, "Descending");
            Assert.Equal(new[] { "Full name", "Descending" }, new[] { Host.Cell(grid, row, 0), Host.Cell(grid, row, 1) });
            Host.Click(sort, "btnApply");
            var applied = Assert.Single(source.SortDescriptors);
            // Apply maps the Full name label back to the Name path.
            Assert.Equal(("Name", ListSortDirection.Descending), (applied.PropertyPath, applied.Direction));
            Assert.Equal(new[] { false, true, true, true }, Buttons(sort, "Sort"));

            Host.Pick(grid, row, 1, "Ascending");
            Assert.True(Buttons(sort, "Sort")[0]);
            // Changing the direction re-enables Apply; Cancel restores the applied Descending, and
            // Apply turns off again since grid and source match.
            Host.Click(sort, "btnCancel");
            Assert.Equal("Descending", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 1));
            Assert.False(Buttons(sort, "Sort")[0]);
        }

        [Fact]
        public void GroupAddEditApplyCancel()
        {
            var source = Source();
            new DataGroup().DomainEntityFieldCollection.Add(new DomainEntityField { PropertyPath = "Age", DisplayName = "Years" });
            var group = Placed(new DataGroup { DomainDataSource = source }, "Group", out DataGrid grid, 0);
            Assert.Equal(new[] { false, false, false, false }, Buttons(group, "Group"));
            Host.Click(group, "btnAddGroup");
            object row = Assert.Single(Host.Rows(grid));
            Assert.Equal(new[] { true, false, true, true }, Buttons(group, "Group"));

            Host.Pick(grid, row, 0, "Area.Code");
            Assert.Equal("Area.Code", Host.Cell(grid, row, 0));
            Host.Click(group, "btnApply");
            // The Area.Code label is applied as the Region.Code path.
            Assert.Equal("Region.Code", Assert.Single(source.GroupDescriptors).PropertyPath);
            Assert.Equal(new[] { false, true, true, true }, Buttons(group, "Group"));

            Host.Pick(grid, row, 0, "Age");
            Assert.True(Buttons(group, "Group")[0]);
            Host.Click(group, "btnCancel");
            Assert.Equal("Area.Code", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 0));
            Assert.False(Buttons(group, "Group")[0]);

            // Swapping in a source queried with GetRegions makes new rows default to the Region
            // entity's Code field instead of Age.
            group.DomainDataSource = Source("GetRegions");
            Host.Click(group, "btnAddGroup");
            Assert.Equal("Code", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 0));
        }

        [Theory, InlineData("Sort"), InlineData("Group")]
        public void DeleteRowButtonAndClear(string kind)
        {
            Control control = kind == "Sort" ? new DataSort { DomainDataSource = Source() } : new DataGroup { DomainDataSource = Source() };
            Placed(control, kind, out DataGrid grid, 4);
            List<object> rows = Host.Rows(grid);
            grid.SelectedItem = rows[0];
            grid.SelectedItems.Add(rows[2]);
            Host.Click(control, "btnDelete" + kind);
            // Rows 0 and 2 were selected, so Delete leaves rows 1 and 3 in their original order.
            Assert.Equal(new[] { rows[1], rows[3] }, Host.Rows(grid));

            grid.SelectedItem = rows[3];
            // The row button's tooltip is Remove followed by kind, and row 3 is selected before
            // the button is pressed.
            Assert.Equal("Remove " + kind, RowButton(grid, rows[3]).GetValue(ToolTipService.ToolTipProperty));
            RowButton(grid, rows[3]).PerformClick();
            Assert.Equal(new[] { rows[1] }, Host.Rows(grid));

            Host.Click(control, "btnClear" + kind);
            Assert.Empty(Host.Rows(grid));
        }

        [Theory, InlineData("Sort"), InlineData("Group")]
        public void ListensCanCancelAndRaisesClickEvents(string kind)
        {
            var source = Source();
            Control control = kind == "Sort" ? new DataSort { DomainDataSource = source, ListenSortDescriptorsChanges = true } : new DataGroup { DomainDataSource = source, ListenGroupDescriptorsChanges = true };
            Placed(control, kind, out DataGrid grid, 0);
            if (kind == "Sort")
                source.SortDescriptors.Add(new SortDescriptor("Name", ListSortDirection.Descending));
            else
                source.GroupDescriptors.Add(new GroupDescriptor("Name"));
            // Listening was switched on in the initializer before placement, so the descriptor
            // added afterwards reaches the grid as one row labelled by display name.
            Assert.Equal("Full name", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 0));

            var raised = new List<string>();
            bool allow = false;
            // dynamic lets one body attach handlers to either control; each lambda is cast to its
            // delegate type because a bare lambda has no type to bind to a dynamic event add.
            dynamic events = control;
            events.OnCanCancel += (CanCancelEventHandler)((s, e) => allow);
            events.OnApplyButtonBeforeClick += (EventHandler)((s, e) => raised.Add("apply before"));
            events.OnApplyButtonAfterClick += (EventHandler)((s, e) => raised.Add("apply after"));
            events.OnCancelButtonBeforeClick += (EventHandler)((s, e) => raised.Add("cancel before"));
            // Adds both a group and a sort descriptor, so whichever control is under test sees one
            // new row from the source.
            events.OnCancelButtonAfterClick += (EventHandler)((s, e) => { raised.Add("cancel after"); source.GroupDescriptors.Add(new GroupDescriptor("Age")); source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Ascending)); });
            Host.Click(control, "btnAdd" + kind);
            // With allow false, the first added row leaves Cancel disabled.
            Assert.False(Buttons(control, kind)[1]);
            allow = true;
            Host.Click(control, "btnAdd" + kind);
            Host.Click(control, "btnApply");
            Host.Click(control, "btnCancel");
            Assert.Equal(new[] { "apply before", "apply after", "cancel before", "cancel after" }, raised);
            // Four rows: the listened Name descriptor, the two added rows now applied, and the Age
            // descriptor added by the cancel-after handler.
            Assert.Equal(4, Host.Rows(grid).Count);
        }
    }
}
