// Stand-in for Silverlight's DataGrid (System.Windows.Controls.Data): rows generated from
// ItemsSource, selection, columns, and cell editing that raises PreparingCellForEdit.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// Only Column and EditingElement are carried here; Silverlight's arguments also give the Row
    /// and the EditingEventArgs that started the edit.
    /// </summary>
    public class DataGridPreparingCellForEditEventArgs : EventArgs
    {
        internal DataGridPreparingCellForEditEventArgs(DataGridColumn column, FrameworkElement editingElement)
        {
            Column = column;
            EditingElement = editingElement;
        }

        public DataGridColumn Column { get; }
        public FrameworkElement EditingElement { get; }
    }

    public class DataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGrid), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataGrid), new PropertyMetadata(OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(DataGrid), new PropertyMetadata(-1, OnSelectedIndexChanged));
        private readonly List<object> rows = new List<object>();
        private readonly Dictionary<object, Dictionary<DataGridColumn, FrameworkElement>> cells = new Dictionary<object, Dictionary<DataGridColumn, FrameworkElement>>();
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private bool selecting;
        private object editingItem;
        private DataGridColumn editingColumn;
        private FrameworkElement editingElement;

        public DataGrid()
        {
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (DataGridColumn column in Columns)
                {
                    column.OwningGrid = this;
                }
            };
            selectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>The selected rows; adding to it selects a row as a ctrl-click does.</summary>
        public IList SelectedItems
        {
            get { return selectedItems; }
        }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        /// <summary>
        /// This is only stored in this stub, and no columns are ever generated from ItemsSource.
        /// Silverlight, where it also defaults to true, builds a column for each property of the
        /// items.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public DataGridColumn CurrentColumn { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<DataGridPreparingCellForEditEventArgs> PreparingCellForEdit;

        /// <summary>Edits the cell of the selected row in CurrentColumn (the first column when unset).</summary>
        public bool BeginEdit()
        {
            DataGridColumn column = CurrentColumn ?? Columns.FirstOrDefault();
            if (SelectedItem == null || column == null)
            {
                return false;
            }
            CommitEdit();
            FrameworkElement element = column.GenerateEditingElement();
            if (element == null)
            {
                return false;
            }
            editingItem = SelectedItem;
            editingColumn = column;
            editingElement = element;
            element.SetParent(this);
            element.DataContext = editingItem;
            PreparingCellForEdit?.Invoke(this, new DataGridPreparingCellForEditEventArgs(column, element));
            return true;
        }

        /// <summary>Ends the edit in progress; the editing element has already written through its bindings. As in Silverlight, the cell's display element is then built anew.</summary>
        public void CommitEdit()
        {
            // CommitEdit returns nothing here, while Silverlight's CommitEdit returns whether the
            // commit succeeded, and no validation runs before the edit state is dropped.
            if (editingItem != null && cells.TryGetValue(editingItem, out var row))
            {
                row.Remove(editingColumn);
            }
            editingItem = null;
            editingColumn = null;
            editingElement = null;
        }

        internal FrameworkElement GetCell(DataGridColumn column, object dataItem)
        {
            if (!rows.Contains(dataItem))
            {
                return null;
            }
            if (dataItem == editingItem && column == editingColumn)
            {
                return editingElement;
            }
            if (!cells.TryGetValue(dataItem, out var row))
            {
                cells[dataItem] = row = new Dictionary<DataGridColumn, FrameworkElement>();
            }
            if (!row.TryGetValue(column, out var cell))
            {
                row[column] = cell = column.GenerateElement();
                if (cell != null)
                {
                    cell.SetParent(this);
                    cell.DataContext = dataItem;
                }
            }
            return cell;
        }

        private void GenerateRows()
        {
            rows.Clear();
            rows.AddRange(ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>());
            foreach (object gone in cells.Keys.Where(item => !rows.Contains(item)).ToList())
            {
                cells.Remove(gone);
            }
            if (editingItem != null && !rows.Contains(editingItem))
            {
                CommitEdit();
            }
            foreach (object gone in selectedItems.Where(item => !rows.Contains(item)).ToList())
            {
                selectedItems.Remove(gone);
            }
            if (SelectedItem != null)
            {
                SetValue(SelectedIndexProperty, rows.IndexOf(SelectedItem));
            }
        }

        private void Select(IList<object> items)
        {
            selecting = true;
            selectedItems.Clear();
            foreach (object item in items)
            {
                selectedItems.Add(item);
            }
            selecting = false;
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (selecting)
            {
                return;
            }
            object oldItem = SelectedItem;
            object newItem = selectedItems.FirstOrDefault(item => rows.Contains(item));
            selecting = true;
            SetValue(SelectedItemProperty, newItem);
            SetValue(SelectedIndexProperty, newItem == null ? -1 : rows.IndexOf(newItem));
            selecting = false;
            if (oldItem != newItem)
            {
                CommitEdit();
            }
            // SelectionChanged is raised here and in OnSelectedItemChanged with empty arguments,
            // unlike Silverlight, which fills them with the removed and added items.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            ItemsControl.Follow(e, grid.OnSourceCollectionChanged);
            grid.GenerateRows();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GenerateRows();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            if (grid.selecting)
            {
                return;
            }
            if (e.NewValue != null && !grid.rows.Contains(e.NewValue))
            {
                grid.SelectedItem = e.OldValue;
                return;
            }
            grid.Select(e.NewValue == null ? new List<object>() : new List<object> { e.NewValue });
            grid.selecting = true;
            grid.SetValue(SelectedIndexProperty, e.NewValue == null ? -1 : grid.rows.IndexOf(e.NewValue));
            grid.selecting = false;
            grid.CommitEdit();
            grid.SelectionChanged?.Invoke(grid, new SelectionChangedEventArgs());
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            if (grid.selecting)
            {
                return;
            }
            int index = (int)e.NewValue;
            grid.SelectedItem = index >= 0 && index < grid.rows.Count ? grid.rows[index] : null;
        }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }

        internal DataGrid OwningGrid { get; set; }

        /// <summary>The column's position in its grid.</summary>
        public int DisplayIndex
        {
            // DisplayIndex is read-only here and equals the column's place in Columns; in
            // Silverlight it can be set to reorder columns on screen.
            get { return OwningGrid == null ? -1 : OwningGrid.Columns.IndexOf(this); }
        }

        /// <summary>The element shown for the row of this item (the editing element while it is edited).</summary>
        public FrameworkElement GetCellContent(object dataItem)
        {
            // Any item in the rows gets an element built on demand here, while Silverlight returns
            // content only for rows it has realized.
            return OwningGrid?.GetCell(this, dataItem);
        }

        internal abstract FrameworkElement GenerateElement();
        internal abstract FrameworkElement GenerateEditingElement();
    }

    public abstract class DataGridBoundColumn : DataGridColumn
    {
        public Binding Binding { get; set; }

        internal FrameworkElement Bound(FrameworkElement element, DependencyProperty property)
        {
            if (Binding != null)
            {
                element.SetBinding(property, Binding);
            }
            return element;
        }
    }

    public class DataGridTextColumn : DataGridBoundColumn
    {
        internal override FrameworkElement GenerateElement()
        {
            return Bound(new TextBlock(), TextBlock.TextProperty);
        }

        internal override FrameworkElement GenerateEditingElement()
        {
            return Bound(new TextBox(), TextBox.TextProperty);
        }
    }

    public class DataGridCheckBoxColumn : DataGridBoundColumn
    {
        internal override FrameworkElement GenerateElement()
        {
            return Bound(new CheckBox { IsEnabled = false }, ToggleButton.IsCheckedProperty);
        }

        internal override FrameworkElement GenerateEditingElement()
        {
            return Bound(new CheckBox(), ToggleButton.IsCheckedProperty);
        }
    }

    public class DataGridTemplateColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditingTemplate { get; set; }

        internal override FrameworkElement GenerateElement()
        {
            return CellTemplate?.LoadContent() as FrameworkElement;
        }

        internal override FrameworkElement GenerateEditingElement()
        {
            return (CellEditingTemplate ?? CellTemplate)?.LoadContent() as FrameworkElement;
        }
    }
}
