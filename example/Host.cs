using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SystemWindowsControls.Example
{
    /// <summary>Drives a control as a person does, through the elements its template built.</summary>
    public static class Host
    {
        public static T Find<T>(DependencyObject root, string name) where T : DependencyObject
        {
            return All(root).OfType<T>().FirstOrDefault(e => (string)e.GetValue(FrameworkElement.NameProperty) == name);
        }

        public static IEnumerable<DependencyObject> All(DependencyObject root)
        {
            yield return root;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                foreach (DependencyObject child in All(VisualTreeHelper.GetChild(root, i)))
                {
                    yield return child;
                }
            }
        }

        public static void Click(DependencyObject root, string name)
        {
            Find<ButtonBase>(root, name).PerformClick();
        }

        /// <summary>Selects the row of the item, begins editing the column's cell, and gives the editing element.</summary>
        public static T Edit<T>(DataGrid grid, object item, int column) where T : FrameworkElement
        {
            grid.SelectedItem = item;
            grid.CurrentColumn = grid.Columns[column];
            grid.BeginEdit();
            return (T)grid.Columns[column].GetCellContent(item);
        }

        /// <summary>The texts the cell's combo box offers: each item's DisplayMemberPath property, else the item.</summary>
        public static List<string> Offered(DataGrid grid, object item, int column)
        {
            ComboBox box = Edit<ComboBox>(grid, item, column);
            return box.ItemsSource.Cast<object>().Select(choice => Shown(box, choice)).ToList();
        }

        /// <summary>Begins editing the cell and picks the item its combo box shows as the text.</summary>
        public static void Pick(DataGrid grid, object item, int column, string shown)
        {
            ComboBox box = Edit<ComboBox>(grid, item, column);
            box.SelectedItem = box.ItemsSource.Cast<object>().First(choice => Shown(box, choice) == shown);
        }

        private static string Shown(ComboBox box, object choice)
        {
            return Convert.ToString(string.IsNullOrEmpty(box.DisplayMemberPath) ? choice : choice.GetType().GetProperty(box.DisplayMemberPath).GetValue(choice));
        }

        public static void Type(DataGrid grid, object item, int column, string text)
        {
            Edit<TextBox>(grid, item, column).Text = text;
        }

        /// <summary>The items the grid shows a row for.</summary>
        public static List<object> Rows(DataGrid grid)
        {
            return (grid.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Where(item => grid.Columns[0].GetCellContent(item) != null).ToList();
        }

        /// <summary>The text a row's cell shows once the edit in progress is committed.</summary>
        public static string Cell(DataGrid grid, object item, int column)
        {
            grid.CommitEdit();
            return ((TextBlock)grid.Columns[column].GetCellContent(item)).Text;
        }
    }
}
