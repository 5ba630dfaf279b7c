using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SystemWindowsControls.Example;
using Xunit;
using static SystemWindowsControls.Tests003.Fixture;

namespace SystemWindowsControls.Tests003
{
    public class SortGroupTests
    {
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
            Assert.Equal(("Name", ListSortDirection.Descending), (applied.PropertyPath, applied.Direction));
            Assert.Equal(new[] { false, true, true, true }, Buttons(sort, "Sort"));

            Host.Pick(grid, row, 1, "Ascending");
            Assert.True(Buttons(sort, "Sort")[0]);
            Host.Click(sort, "btnCancel");
            Assert.Equal("Descending", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 1));
            Assert.False(Buttons(sort, "Sort")[0]);
        }

        [Fact]
        public void GroupAddEditApplyCancel()
        {
            var source = Source();
            var group = Placed(new DataGroup { DomainDataSource = source }, "Group", out DataGrid grid, 0);
            Assert.Equal(new[] { false, false, false, false }, Buttons(group, "Group"));
            Host.Click(group, "btnAddGroup");
            object row = Assert.Single(Host.Rows(grid));
            Assert.Equal(new[] { true, false, true, true }, Buttons(group, "Group"));

            Host.Pick(grid, row, 0, "Area.Code");
            Assert.Equal("Area.Code", Host.Cell(grid, row, 0));
            Host.Click(group, "btnApply");
            Assert.Equal("Region.Code", Assert.Single(source.GroupDescriptors).PropertyPath);
            Assert.Equal(new[] { false, true, true, true }, Buttons(group, "Group"));

            Host.Pick(grid, row, 0, "Age");
            Assert.True(Buttons(group, "Group")[0]);
            Host.Click(group, "btnCancel");
            Assert.Equal("Area.Code", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 0));
            Assert.False(Buttons(group, "Group")[0]);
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
            Assert.Equal(new[] { rows[1], rows[3] }, Host.Rows(grid));

            grid.SelectedItem = rows[3];
            Assert.Equal("Remove " + kind, ToolTipService.GetToolTip(RowButton(grid, rows[3])));
            RowButton(grid, rows[3]).PerformClick();
            Assert.Equal(new[] { rows[1] }, Host.Rows(grid));

            Host.Click(control, "btnClear" + kind);
            Assert.Empty(Host.Rows(grid));
        }

        [Fact]
        public void SortListensCanCancelAndRaisesClickEvents()
        {
            var source = Source();
            var sort = Placed(new DataSort { DomainDataSource = source, ListenSortDescriptorsChanges = true }, "Sort", out DataGrid grid, 0);
            source.SortDescriptors.Add(new SortDescriptor("Age", ListSortDirection.Descending));
            Assert.Equal("Descending", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 1));

            var raised = new List<string>();
            bool allow = false;
            sort.OnCanCancel += (s, e) => allow;
            sort.OnApplyButtonBeforeClick += (s, e) => raised.Add("apply before");
            sort.OnApplyButtonAfterClick += (s, e) => raised.Add("apply after");
            sort.OnCancelButtonBeforeClick += (s, e) => raised.Add("cancel before");
            sort.OnCancelButtonAfterClick += (s, e) => raised.Add("cancel after");
            Host.Click(sort, "btnAddSort");
            Assert.False(Buttons(sort, "Sort")[1]);
            allow = true;
            Host.Click(sort, "btnAddSort");
            Host.Click(sort, "btnApply");
            Host.Click(sort, "btnCancel");
            Assert.Equal(new[] { "apply before", "apply after", "cancel before", "cancel after" }, raised);
        }

        [Fact]
        public void GroupListensCanCancelAndRaisesClickEvents()
        {
            var source = Source();
            var group = Placed(new DataGroup { DomainDataSource = source, ListenGroupDescriptorsChanges = true }, "Group", out DataGrid grid, 0);
            source.GroupDescriptors.Add(new GroupDescriptor("Name"));
            Assert.Equal("Name", Host.Cell(grid, Assert.Single(Host.Rows(grid)), 0));

            var raised = new List<string>();
            bool allow = false;
            group.OnCanCancel += (s, e) => allow;
            group.OnApplyButtonBeforeClick += (s, e) => raised.Add("apply before");
            group.OnApplyButtonAfterClick += (s, e) => raised.Add("apply after");
            group.OnCancelButtonBeforeClick += (s, e) => raised.Add("cancel before");
            group.OnCancelButtonAfterClick += (s, e) => raised.Add("cancel after");
            Host.Click(group, "btnAddGroup");
            Assert.False(Buttons(group, "Group")[1]);
            allow = true;
            Host.Click(group, "btnAddGroup");
            Host.Click(group, "btnApply");
            Host.Click(group, "btnCancel");
            Assert.Equal(new[] { "apply before", "apply after", "cancel before", "cancel after" }, raised);
        }
    }
}
