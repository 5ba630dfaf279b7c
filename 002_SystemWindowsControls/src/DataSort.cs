/*
 * Provides a templated control where the user builds a list of sort descriptors in a grid and then
 * hands that list to a DomainDataSource. The control keeps its own SortDescriptors collection as a
 * working copy. The add, delete and clear buttons edit that copy, and combo box editors in the
 * grid's two columns write the chosen field and direction into the selected row. Apply and Cancel
 * pass this collection and the source's collection to one copy helper, in opposite orders. Setting
 * DomainDataSource calls that helper in Cancel's order and drops the cached field list. Template
 * parts are found by name in OnApplyTemplate, and the text properties only reach those parts after
 * it has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.Windows.Controls
{
    public class DataSort : System.Windows.Controls.Control
    {
        #region Constants 

        // Default Presented Sort Order Property
        private const int UnspecifiedOrder = 10000;

        // Persisted Parts
        private const string DATASORT_elementButtonAddSort = "btnAddSort";
        /// <summary>
        /// These part names, together with the one above, must match the x:Name values in the
        /// control template. OnApplyTemplate leaves a field null when a part with that name is
        /// absent or has another type, because it uses an as-cast.
        /// </summary>
        private const string DATASORT_elementButtonDeleteSort = "btnDeleteSort";
        private const string DATASORT_elementButtonClearSort = "btnClearSort";
        private const string DATASORT_elementButtonApply = "btnApply";
        private const string DATASORT_elementButtonCancel = "btnCancel";
        private const string DATASORT_elementDataGridColumnSortPropertyPath = "dgcSortPropertyPath";
        private const string DATASORT_elementDataGridColumnSortDirection = "dgcSortDirection";
        private const string DATASORT_elementDataGridSort = "dgSort";

        // Default Values For Tooltips, Headers and Other Textual Parts
        private const string DATASORT_DefaultButtonAddSortTooltip = "Add Sort";
        /// <summary>
        /// Used as the default values in the dependency property metadata below, so they show until
        /// a caller sets a non-empty replacement.
        /// </summary>
        private const string DATASORT_DefaultButtonDeleteSortTooltip = "Remove Sort";
        private const string DATASORT_DefaultButtonClearSortTooltip = "Clear Sort";
        private const string DATASORT_DefaultButtonApplyContent = "Apply";
        private const string DATASORT_DefaultButtonCancelContent = "Cancel";
        private const string DATASORT_DefaultButtonApplyTooltip = "Apply filters";
        private const string DATASORT_DefaultButtonCancelTooltip = "Cancel filters";
        private const string DATASORT_DefaultDataGridColumnSortPropertyPath = "Field name";
        private const string DATASORT_DefaultDataGridColumnSortDirection = "Direction";

        #endregion

        #region Member variables

        // UI Elements 
        private System.Windows.Controls.Primitives.ButtonBase btnAddSort;
        /// <summary>
        /// Current template parts, reassigned on every OnApplyTemplate and null until the first
        /// one. Each change callback checks for null before touching them.
        /// </summary>
        private System.Windows.Controls.Primitives.ButtonBase btnDeleteSort;
        private System.Windows.Controls.Primitives.ButtonBase btnClearSort;
        private System.Windows.Controls.Primitives.ButtonBase btnApply;
        private System.Windows.Controls.Primitives.ButtonBase btnCancel;
        private DataGrid dgSort;
        private DataGridColumn dgcSortPropertyPath;
        private DataGridColumn dgcSortDirection;

        // Sort Variables
        private System.Collections.Generic.IList<string> _ListOfPropertyPathNames;
        /// <summary>
        /// Back the two read-only list properties below and are filled lazily on first read.
        /// </summary>
        private System.Collections.Generic.IList<string> _ListOfSortDirectionNames;
        /// <summary>
        /// Working collection shown in the grid, and the only one the buttons and combo boxes edit.
        /// It is a plain property with no change notification, so the grid binding made in
        /// OnApplyTemplate keeps the instance that was current at that time.
        /// </summary>
        public System.Windows.Data.SortDescriptorCollection SortDescriptors { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the default style key and creates an empty working collection, so SortDescriptors
        /// is non-null unless a caller replaces it with null.
        /// </summary>
        public DataSort()
        {
            this.DefaultStyleKey = typeof(DataSort);

            SortDescriptors = new System.Windows.Data.SortDescriptorCollection();
        }

        #endregion

        #region Properties (standard)

        // Read only property
        public System.Collections.Generic.IList<string> ListOfPropertyPathNames
        {
            get
            {
                if (_ListOfPropertyPathNames == null)
                {
                    // Computed once and cached until DomainDataSource changes; a null result is
                    // retried on the next read.
                    _ListOfPropertyPathNames = Data.Utilities.GetListOfPropertyPathNames(this.DomainDataSource);
                }
                return _ListOfPropertyPathNames;
            }
        }

        // Read only property
        public System.Collections.Generic.IList<string> ListOfSortDirectionNames
        {
            get
            {
                // Filled once per instance and never cleared, unlike the field list, which is
                // reset when DomainDataSource changes.
                if (_ListOfSortDirectionNames == null)
                {
                    _ListOfSortDirectionNames = Data.Utilities.GetListOfSortDirectionNames();
                }
                return _ListOfSortDirectionNames;
            }
        }

        #endregion

        #region Button Add

        /// <summary>
        /// Each text property below follows the same pattern: a registered default, a CLR setter
        /// that ignores null or empty values, and a change callback that pushes the value to its
        /// part if that part exists.
        /// </summary>
        public static readonly DependencyProperty ButtonAddSortTooltipProperty =
            DependencyProperty.Register("ButtonAddSortTooltip", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonAddSortTooltip, new PropertyChangedCallback(OnButtonAddSortTooltipPropertyChanged)));

        public string ButtonAddSortTooltip
        {
            get { return GetValue(ButtonAddSortTooltipProperty) as string; }
            // A null or empty value is ignored here, so the old tooltip stays. Values set through
            // SetValue or a binding bypass this wrapper, but the callback below still skips empty
            // strings.
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonAddSortTooltipProperty, value); }
        }

        // Button Add Tooltip - Property changed
        private static void OnButtonAddSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string tooltip = e.NewValue as string;
            // Before the template is applied, btnAddSort is null and the value is only stored.
            // OnApplyTemplate later reads the stored value and applies it.
            if (instance.btnAddSort != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(instance.btnAddSort, tooltip);
            }
        }

        // Button Add Click
        private void OnButtonAddSortClick(object sender, RoutedEventArgs e)
        {
            // The returned flag is discarded, so a click when no field names are available does
            // nothing visible.
            AddSortItem();
        }

        #endregion

        #region Button Delete

        public static readonly DependencyProperty ButtonDeleteSortTooltipProperty =
            DependencyProperty.Register("ButtonDeleteSortTooltip", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonDeleteSortTooltip, new PropertyChangedCallback(OnButtonDeleteSortTooltipPropertyChanged)));

        public string ButtonDeleteSortTooltip
        {
            get { return GetValue(ButtonDeleteSortTooltipProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonDeleteSortTooltipProperty, value); }
        }

        // Button Delete Tooltip - Property changed
        private static void OnButtonDeleteSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string tooltip = e.NewValue as string;
            if (instance.btnDeleteSort != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(instance.btnDeleteSort, tooltip);
            }
        }

        // Button Delete Sort Click
        private void OnButtonDeleteSortClick(object sender, RoutedEventArgs e)
        {
            // Removes the row at the grid's current selection. With no selection, the call returns
            // false and nothing changes.
            DeleteSortItem();
        }

        #endregion

        #region Button Clear

        public static readonly DependencyProperty ButtonClearSortTooltipProperty =
            DependencyProperty.Register("ButtonClearSortTooltip", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonClearSortTooltip, new PropertyChangedCallback(OnButtonClearSortTooltipPropertyChanged)));

        public string ButtonClearSortTooltip
        {
            get { return GetValue(ButtonClearSortTooltipProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonClearSortTooltipProperty, value); }
        }

        // Button Clear Tooltip - Property changed
        private static void OnButtonClearSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string tooltip = e.NewValue as string;
            if (instance.btnClearSort != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(instance.btnClearSort, tooltip);
            }
        }

        // Button Clear Sort Click
        private void OnButtonClearSortClick(object sender, RoutedEventArgs e)
        {
            // Empties the working collection only; DomainDataSource is untouched until Apply is
            // pressed.
            ClearSortItem();
        }

        #endregion

        #region Button Apply

        /// <summary>
        /// Unlike the tooltip properties, this value becomes the button's Content rather than its
        /// tooltip.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonApplyContent, new PropertyChangedCallback(OnButtonApplyContentPropertyChanged)));

        public string ButtonApplyContent
        {
            get { return GetValue(ButtonApplyContentProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonApplyContentProperty, value); }
        }

        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonApplyTooltip, new PropertyChangedCallback(OnButtonApplyTooltipPropertyChanged)));

        public string ButtonApplyTooltip
        {
            get { return GetValue(ButtonApplyTooltipProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonApplyTooltipProperty, value); }
        }

        // Button Apply Content - Property changed
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string content = e.NewValue as string;
            if (instance.btnApply != null && !string.IsNullOrEmpty(content))
            {
                // Replaces whatever content the template gave the button with the string.
                instance.btnApply.Content = content;
            }
        }

        // Button Apply Tooltip - Property changed
        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string tooltip = e.NewValue as string;
            if (instance.btnApply != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(instance.btnApply, tooltip);
            }
        }

        // Button Apply Click
        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            // Copies the working list into the source's collection; the returned value is always
            // false and is ignored here.
            ApplyFilters();
        }

        #endregion

        #region Button Cancel

        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonCancelContent, new PropertyChangedCallback(OnButtonCancelContentPropertyChanged)));

        public string ButtonCancelContent
        {
            get { return GetValue(ButtonCancelContentProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonCancelContentProperty, value); }
        }

        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultButtonCancelTooltip, new PropertyChangedCallback(OnButtonCancelTooltipPropertyChanged)));

        public string ButtonCancelTooltip
        {
            get { return GetValue(ButtonCancelTooltipProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(ButtonCancelTooltipProperty, value); }
        }

        // Button Cancel Content - Property changed
        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string content = e.NewValue as string;
            if (instance.btnCancel != null && !string.IsNullOrEmpty(content))
            {
                instance.btnCancel.Content = content;
            }
        }

        // Button Cancel Tooltip - Property changed
        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string tooltip = e.NewValue as string;
            if (instance.btnCancel != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(instance.btnCancel, tooltip);
            }
        }

        // Button Cancel Click
        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Copies the source's collection back over the working list, discarding unapplied
            // edits.
            CancelFilters();
        }

        #endregion

        #region DomainDataSource

        /// <summary>
        /// Registered without a default value, so it is null until set, and Apply and Cancel need
        /// it set before they are clicked.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource),
            typeof(DataSort), new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        public DomainDataSource DomainDataSource
        {
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set { SetValue(DomainDataSourceProperty, value); }
        }

        // DomainDataSource - Property changed
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            // Sorts; the field list is read from the new DomainDataSource again
            instance._ListOfPropertyPathNames = null;
            // When the new source is null, the helper receives null as its first argument. The
            // argument order matches CancelFilters, so the working list is reloaded from the new
            // source.
            Data.Utilities.SetCopySortDescriptors(instance.DomainDataSource == null ? null : instance.DomainDataSource.SortDescriptors, instance.SortDescriptors);
        }

        #endregion

        #region DataGrid Headers

        /// <summary>
        /// Header texts for the two grid columns, pushed to the column parts here and in
        /// OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty SortPropertyPathHeaderProperty =
            DependencyProperty.Register("SortPropertyPathHeader", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultDataGridColumnSortPropertyPath, new PropertyChangedCallback(OnSortPropertyPathHeaderPropertyChanged)));

        public string SortPropertyPathHeader
        {
            get { return GetValue(SortPropertyPathHeaderProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(SortPropertyPathHeaderProperty, value); }
        }

        public static readonly DependencyProperty SortDirectionHeaderProperty =
            DependencyProperty.Register("SortDirectionHeader", typeof(string), typeof(DataSort),
            new PropertyMetadata(DATASORT_DefaultDataGridColumnSortDirection, new PropertyChangedCallback(OnSortDirectionHeaderPropertyChanged)));

        public string SortDirectionHeader
        {
            get { return GetValue(SortDirectionHeaderProperty) as string; }
            set { if (!string.IsNullOrEmpty(value)) SetValue(SortDirectionHeaderProperty, value); }
        }

        // DataGridColumnSortPropertyPath.Header - Property changed
        private static void OnSortPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string header = e.NewValue as string;
            // The column part is null until OnApplyTemplate has found it, so an early header
            // change is only stored.
            if (instance.dgcSortPropertyPath != null && !string.IsNullOrEmpty(header))
            {
                instance.dgcSortPropertyPath.Header = header;
            }
        }

        // DataGridColumnSortDirection.Header - Property changed
        private static void OnSortDirectionHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort instance = d as DataSort;
            if (instance == null) return;

            string header = e.NewValue as string;
            if (instance.dgcSortDirection != null && !string.IsNullOrEmpty(header))
            {
                instance.dgcSortDirection.Header = header;
            }
        }

        #endregion
        
        #region OnApplyTemplate()

        /// <summary>
        /// Each event-bearing part is handled in the same order: detach the handler from the
        /// previous part, look the part up again, then attach the handler and push the current text
        /// values. This keeps a re-applied template from leaving handlers on old parts or doubling
        /// them on reused ones.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Button Add
            if (btnAddSort != null)
            {
                // Removing by a new delegate instance works because delegate equality compares the
                // target and method, not the delegate object.
                btnAddSort.Click -= new RoutedEventHandler(OnButtonAddSortClick);
            }

            btnAddSort = GetTemplateChild(DATASORT_elementButtonAddSort) as ButtonBase;

            if (btnAddSort != null)
            {
                btnAddSort.Click += new RoutedEventHandler(OnButtonAddSortClick);
                // The change callback may have fired while the button was still null, so the
                // stored value is applied now.
                ToolTipService.SetToolTip(btnAddSort, ButtonAddSortTooltip);
            }

            // Button Delete
            if (btnDeleteSort != null)
            {
                btnDeleteSort.Click -= new RoutedEventHandler(OnButtonDeleteSortClick);
            }

            btnDeleteSort = GetTemplateChild(DATASORT_elementButtonDeleteSort) as ButtonBase;

            if (btnDeleteSort != null)
            {
                btnDeleteSort.Click += new RoutedEventHandler(OnButtonDeleteSortClick);
                ToolTipService.SetToolTip(btnDeleteSort, ButtonDeleteSortTooltip);
            }

            // Button Clear
            if (btnClearSort != null)
            {
                btnClearSort.Click -= new RoutedEventHandler(OnButtonClearSortClick);
            }

            btnClearSort = GetTemplateChild(DATASORT_elementButtonClearSort) as ButtonBase;

            if (btnClearSort != null)
            {
                btnClearSort.Click += new RoutedEventHandler(OnButtonClearSortClick);
                ToolTipService.SetToolTip(btnClearSort, ButtonClearSortTooltip);
            }

            // Button Apply
            if (btnApply != null)
            {
                btnApply.Click -= new RoutedEventHandler(OnButtonApplyClick);
            }

            btnApply = GetTemplateChild(DATASORT_elementButtonApply) as ButtonBase;

            if (btnApply != null)
            {
                btnApply.Click += new RoutedEventHandler(OnButtonApplyClick);
                // Content and tooltip both come from the dependency properties, so
                // template-defined content for this button is overwritten.
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }

            // Button Cancel
            if (btnCancel != null)
            {
                btnCancel.Click -= new RoutedEventHandler(OnButtonCancelClick);
            }

            btnCancel = GetTemplateChild(DATASORT_elementButtonCancel) as ButtonBase;

            if (btnCancel != null)
            {
                btnCancel.Click += new RoutedEventHandler(OnButtonCancelClick);
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }

            // DataGrid Column - Property path
            dgcSortPropertyPath = GetTemplateChild(DATASORT_elementDataGridColumnSortPropertyPath) as DataGridColumn;

            // Columns carry no event handlers, so they are only looked up again and given the
            // current header text.
            if (dgcSortPropertyPath != null)
            {
                dgcSortPropertyPath.Header = SortPropertyPathHeader;
            }

            // DataGrid Column - Sort Direction
            dgcSortDirection = GetTemplateChild(DATASORT_elementDataGridColumnSortDirection) as DataGridColumn;

            if (dgcSortDirection != null)
            {
                dgcSortDirection.Header = SortDirectionHeader;
            }

            // DataGrid - Sort 
            if (dgSort != null)
            {
                // Detached before the lookup so a previous grid does not keep calling back into
                // this control.
                dgSort.PreparingCellForEdit -= new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridSortPreparingCellForEdit);
            }

            dgSort = GetTemplateChild(DATASORT_elementDataGridSort) as DataGrid;

            if (dgSort != null)
            {
                // Binds to SortDescriptors by name; AddSortItem also assigns ItemsSource directly.
                dgSort.SetBinding(DataGrid.ItemsSourceProperty, new Binding() { Source = this, Path = new PropertyPath("SortDescriptors"), Mode = BindingMode.TwoWay });
                // Combo box editors get their item lists from this handler each time a cell enters
                // edit mode, not from the template.
                dgSort.PreparingCellForEdit += new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridSortPreparingCellForEdit);
            }
        }

        #endregion

        #region UI

        // DataGrid Sort PreparingCellForEdit
        private void OnDataGridSortPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Columns are identified by their position in the template, not by the named column
            // parts, so reordering columns in the template changes which list each editor receives.
            switch (dgSort.Columns.IndexOf(e.Column))
            {
                // Sort Property Path
                case 0:
                    // Only an editing element whose exact type is ComboBox is handled; a subclass
                    // of ComboBox or any other editor is left without a list.
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox cb = e.EditingElement as ComboBox;
                        if (cb != null)
                        {
                            // The editor may be prepared more than once, so the handler is removed
                            // first to keep it from being attached twice.
                            cb.SelectionChanged -= new SelectionChangedEventHandler(OnSortPropertyPathComboBoxSelectionChanged);

                            // The list is assigned while the handler is detached, so a selection
                            // change caused by swapping the items does not write into a
                            // descriptor.
                            cb.ItemsSource = ListOfPropertyPathNames;

                            cb.SelectionChanged += new SelectionChangedEventHandler(OnSortPropertyPathComboBoxSelectionChanged);
                        }
                    }
                    break;

                // Sort direction
                case 1:
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox cb = e.EditingElement as ComboBox;
                        if (cb != null)
                        {
                            cb.SelectionChanged -= new SelectionChangedEventHandler(OnSortDirectionComboBoxSelectionChanged);

                            // Uses the cached direction names, the same list AddSortItem reads its
                            // default direction from.
                            cb.ItemsSource = ListOfSortDirectionNames;

                            cb.SelectionChanged += new SelectionChangedEventHandler(OnSortDirectionComboBoxSelectionChanged);
                        }
                    }
                    break;
            }
        }

        // Sort PropertyPath comboBox SelectionChanged
        private void OnSortPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object comboBoxSelectedItem = (sender as ComboBox).SelectedItem;

            // The combo box does not know its row. The change is written to the row selected in
            // the grid, and only when both a row and an item are selected.
            if (SortDescriptors != null && SortDescriptors.Count > 0 && dgSort.SelectedIndex >= 0 && comboBoxSelectedItem != null)
            {
                // The selected object, one of the field names from ListOfPropertyPathNames, is
                // assigned to the Value of the row's PropertyPath.
                SortDescriptors[dgSort.SelectedIndex].PropertyPath.Value = comboBoxSelectedItem;
            }
        }

        // Sort Direction combobox SelectionChanged
        private void OnSortDirectionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object comboBoxSelectedItem = (sender as ComboBox).SelectedItem;

            if (SortDescriptors != null && SortDescriptors.Count > 0 && dgSort.SelectedIndex >= 0 && comboBoxSelectedItem != null)
            {
                // Enum.Parse is called with ignoreCase true, so a name differing from an enum
                // member only in letter case still parses. A non-string item becomes null and
                // makes Parse throw, as does a string that matches no member.
                SortDescriptors[dgSort.SelectedIndex].Direction = (SortDirection)Enum.Parse(typeof(SortDirection), comboBoxSelectedItem as string, true);
            }
        }

        // Add item to SortDescriptors and perform re-initialization of DataGrid
        private bool AddSortItem()
        {
            bool added = false;

            // New rows default to the first field name and the first direction name. For example,
            // with fields A and B and directions starting with a name for ascending, each click
            // appends the descriptor (A, ascending). The user then changes it through the combo
            // boxes. The method returns false without adding a row when the field list is null or
            // empty.
            if (SortDescriptors != null && ListOfPropertyPathNames != null && ListOfPropertyPathNames.Count > 0)
            {
                // default sort setting
                SortDescriptors.Add(new SortDescriptor(ListOfPropertyPathNames[0], (SortDirection)Enum.Parse(typeof(SortDirection), ListOfSortDirectionNames[0], true)));

                // Reset the DataGrid's ItemsSource
                dgSort.ItemsSource = SortDescriptors;

                added = true;
            }

            return added;
        }

        // Delete selected item from SortDescriptors
        private bool DeleteSortItem()
        {
            bool deleted = false;

            if (SortDescriptors != null && SortDescriptors.Count > 0 && dgSort.SelectedIndex >= 0)
            {
                // Rows after the removed one shift up by one, so their positions in the grid and
                // in the collection stay aligned.
                SortDescriptors.RemoveAt(dgSort.SelectedIndex);
                deleted = true;
            }

            return deleted;
        }


        // Clear SortDescriptors
        private bool ClearSortItem()
        {
            bool cleared = false;

            if (SortDescriptors != null && SortDescriptors.Count > 0)
            {

                // Removes from the front until Count reaches zero, one RemoveAt per row. An
                // already empty collection returns false without being touched.
                while (SortDescriptors.Count > 0)
                {
                    SortDescriptors.RemoveAt(0);
                }

                cleared = true;
            }

            return cleared;
        }

        // Apply button click - applies sort descriptor collection filter
        private bool ApplyFilters()
        {
            // The copy into the source's collection runs between setting IsEnabled to false and
            // back to true, so the source is re-enabled only after the full list has been copied.
            DomainDataSource.IsEnabled = false;

            Data.Utilities.SetCopySortDescriptors(this.SortDescriptors, this.DomainDataSource.SortDescriptors);

            DomainDataSource.IsEnabled = true;

            // Always returns false, whether or not anything changed.
            return false;
        }

        // Cancel button click - reverts from temporary filters - to original filters
        private bool CancelFilters()
        {
            // Same disable, copy, enable sequence as ApplyFilters, with the helper's two
            // collection arguments swapped.
            DomainDataSource.IsEnabled = false;

            Data.Utilities.SetCopySortDescriptors(this.DomainDataSource.SortDescriptors, this.SortDescriptors);

            DomainDataSource.IsEnabled = true;

            return false;
        }

        #endregion
    }
}
