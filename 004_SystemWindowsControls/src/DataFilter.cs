/*
 * Lets the user edit the filter descriptors of a DomainDataSource in a templated DataGrid and then
 * apply or cancel the edits. OnApplyTemplate finds the named buttons, columns and grid, and binds
 * the grid's ItemsSource two-way to the source's FilterDescriptors. When a cell in the first or
 * second column starts editing, its ComboBox gets the item's property names or the FilterOperator
 * names, and each pick is written back into the selected descriptor. Adding a row disables the
 * source. Apply saves copies of the current descriptors and re-enables it, and Cancel restores the
 * last saved copies. DomainDataSource should be set before the template is applied, because the
 * grid binding takes the source object at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.Windows.Controls
{
    public class DataFilter : Control
    {
        private const int UnspecifiedOrder = 10000;
        /// <summary>
        /// Template part names looked up with GetTemplateChild in OnApplyTemplate. The control
        /// template must give its elements these names, or the part stays null and its button,
        /// header or grid feature is skipped without error.
        /// </summary>
        private const string DATAFILTER_elementButtonAddFilter = "btnAddFilter";
        private const string DATAFILTER_elementButtonDeleteFilter = "btnDeleteFilter";
        private const string DATAFILTER_elementButtonClearFilter = "btnClearFilter";
        private const string DATAFILTER_elementButtonApply = "btnApply";
        private const string DATAFILTER_elementButtonCancel = "btnCancel";
        private const string DATAFILTER_elementDataGridColumnFilterPropertyPath = "dgcFilterPropertyPath";
        private const string DATAFILTER_elementDataGridColumnFilterOperation = "dgcFilterOperation";
        private const string DATAFILTER_elementDataGridColumnFilterValue = "dgcFilterValue";
        private const string DATAFILTER_elementDataGridFilter = "dgFilter";

        /// <summary>
        /// Defaults registered in the PropertyMetadata of the matching dependency properties below.
        /// They show until a caller sets non-empty text.
        /// </summary>
        private const string DATAFILTER_DefaultButtonAddFilterTooltip = "Add Filter";
        private const string DATAFILTER_DefaultButtonDeleteFilterTooltip = "Remove Filter";
        private const string DATAFILTER_DefaultButtonClearFilterTooltip = "Clear Filter";
        private const string DATAFILTER_DefaultButtonApplyContent = "Apply";
        private const string DATAFILTER_DefaultButtonCancelContent = "Cancel";
        private const string DATAFILTER_DefaultButtonApplyTooltip = "Apply filters";
        private const string DATAFILTER_DefaultButtonCancelTooltip = "Cancel filters";
        private const string DATAFILTER_DefaultDataGridColumnFilterPropertyPath = "Field name";
        private const string DATAFILTER_DefaultDataGridColumnFilterOperation = "Operation";
        private const string DATAFILTER_DefaultDataGridColumnFilterValue = "Value";

        /// <summary>
        /// Caches for the two ComboBox item lists, filled lazily by their properties and never
        /// cleared afterwards, even if DomainDataSource changes.
        /// </summary>
        private IList<string> _listOfPropertyPathNames;
        private IList<string> _listOfFilterOperationNames;
        /// <summary>
        /// Template parts from the current template. They are kept so that a later OnApplyTemplate
        /// can unhook handlers from old elements and the change callbacks can update text on live
        /// parts.
        /// </summary>
        private ButtonBase _btnAddFilter;
        private ButtonBase _btnDeleteFilter;
        private ButtonBase _btnClearFilter;
        private ButtonBase _btnApply;
        private ButtonBase _btnCancel;
        private DataGrid _dgFilter;
        /// <summary>
        /// Columns only receive header text; no events are attached to them.
        /// </summary>
        private DataGridColumn _dgcFilterPropertyPath;
        private DataGridColumn _dgcFilterOperation;
        private DataGridColumn _dgcFilterValue;
        /// <summary>
        /// Copies of the filters the source held when it was set or last applied; CancelFilters
        /// puts them back.
        /// </summary>
        private IList<FilterDescriptor> _filterDescriptorsCopy = new List<FilterDescriptor>();

        /// <summary>
        /// Each text property has a callback that pushes a non-empty new value straight into its
        /// part. A value set before the template is applied finds a null part and is picked up
        /// later by OnApplyTemplate instead.
        /// </summary>
        public static readonly DependencyProperty ButtonAddFilterTooltipProperty = DependencyProperty.Register("ButtonAddFilterTooltip", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonAddFilterTooltip, new PropertyChangedCallback(OnButtonAddFilterTooltipPropertyChanged)));
        public static readonly DependencyProperty ButtonDeleteFilterTooltipProperty = DependencyProperty.Register("ButtonDeleteFilterTooltip", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonDeleteFilterTooltip, new PropertyChangedCallback(OnButtonDeleteFilterTooltipPropertyChanged)));
        public static readonly DependencyProperty ButtonClearFilterTooltipProperty = DependencyProperty.Register("ButtonClearFilterTooltip", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonClearFilterTooltip, new PropertyChangedCallback(OnButtonClearFilterTooltipPropertyChanged)));
        public static readonly DependencyProperty ButtonApplyContentProperty = DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonApplyContent, new PropertyChangedCallback(OnButtonApplyContentPropertyChanged)));
        public static readonly DependencyProperty ButtonCancelContentProperty = DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonCancelContent, new PropertyChangedCallback(OnButtonCancelContentPropertyChanged)));
        public static readonly DependencyProperty ButtonApplyTooltipProperty = DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonApplyTooltip, new PropertyChangedCallback(OnButtonApplyTooltipPropertyChanged)));
        public static readonly DependencyProperty ButtonCancelTooltipProperty = DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonCancelTooltip, new PropertyChangedCallback(OnButtonCancelTooltipPropertyChanged)));
        /// <summary>
        /// Has no default, so the source is null until set. The callback takes the first snapshot
        /// used by CancelFilters.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty = DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataFilter), new PropertyMetadata(new PropertyChangedCallback(OnDomainDataSourcePropertyChanged)));
        public static readonly DependencyProperty FilterPropertyPathHeaderProperty = DependencyProperty.Register("FilterPropertyPathHeader", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterPropertyPath, new PropertyChangedCallback(OnFilterPropertyPathHeaderPropertyChanged)));
        public static readonly DependencyProperty FilterOperationHeaderProperty = DependencyProperty.Register("FilterOperationHeader", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterOperation, new PropertyChangedCallback(OnFilterOperationHeaderPropertyChanged)));
        public static readonly DependencyProperty FilterValueHeaderProperty = DependencyProperty.Register("FilterValueHeader", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterValue, new PropertyChangedCallback(OnFilterValueHeaderPropertyChanged)));

        /// <summary>
        /// Computed on first read and cached only when GetListOfPropertyPathNames returns a list. A
        /// null result, when there is no source or no current item, is retried on the next read.
        /// </summary>
        public IList<string> ListOfPropertyPathNames
        {
            get
            {
                if (_listOfPropertyPathNames == null)
                {
                    _listOfPropertyPathNames = GetListOfPropertyPathNames();
                }
                return _listOfPropertyPathNames;
            }
        }

        /// <summary>
        /// Operator names come from the FilterOperator type alone, so after the first read they are
        /// fixed for the life of the control.
        /// </summary>
        public IList<string> ListOfFilterOperationNames
        {
            get
            {
                if (_listOfFilterOperationNames == null)
                {
                    _listOfFilterOperationNames = GetListOfFilterOperationNames();
                }
                return _listOfFilterOperationNames;
            }
        }

        /// <summary>
        /// Setting null or empty text through this wrapper is ignored and the old value stays.
        /// SetValue or a binding skips the wrapper; the change callback then ignores empty text, so
        /// the part keeps its old tooltip while the property holds the empty value.
        /// </summary>
        public string ButtonAddFilterTooltip
        {
            get
            {
                return base.GetValue(ButtonAddFilterTooltipProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonAddFilterTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Same empty-text rule as ButtonAddFilterTooltip, applied to the delete button's tooltip.
        /// </summary>
        public string ButtonDeleteFilterTooltip
        {
            get
            {
                return base.GetValue(ButtonDeleteFilterTooltipProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonDeleteFilterTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Same empty-text rule, applied to the clear button's tooltip.
        /// </summary>
        public string ButtonClearFilterTooltip
        {
            get
            {
                return base.GetValue(ButtonClearFilterTooltipProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonClearFilterTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Same empty-text rule, applied to the apply button's tooltip.
        /// </summary>
        public string ButtonApplyTooltip
        {
            get
            {
                return base.GetValue(ButtonApplyTooltipProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonApplyTooltipProperty, value);
                }
            }
        }

        public string ButtonCancelTooltip
        {
            get
            {
                return base.GetValue(ButtonCancelTooltipProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonCancelTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Used as the apply button's Content, not its tooltip. Empty text is ignored here and in
        /// the callback.
        /// </summary>
        public string ButtonApplyContent
        {
            get
            {
                return base.GetValue(ButtonApplyContentProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonApplyContentProperty, value);
                }
            }
        }

        public string ButtonCancelContent
        {
            get
            {
                return base.GetValue(ButtonCancelContentProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonCancelContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Unlike the text properties, null is accepted here. Clearing the source does not clear
        /// the saved snapshot, and the grid binding is not rebuilt.
        /// </summary>
        public DomainDataSource DomainDataSource
        {
            get
            {
                return base.GetValue(DomainDataSourceProperty) as DomainDataSource;
            }
            set
            {
                base.SetValue(DomainDataSourceProperty, value);
            }
        }

        /// <summary>
        /// Header text for the grid's property column, with the same empty-text rule.
        /// </summary>
        public string FilterPropertyPathHeader
        {
            get
            {
                return base.GetValue(FilterPropertyPathHeaderProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(FilterPropertyPathHeaderProperty, value);
                }
            }
        }

        public string FilterOperationHeader
        {
            get
            {
                return base.GetValue(FilterOperationHeaderProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(FilterOperationHeaderProperty, value);
                }
            }
        }

        public string FilterValueHeader
        {
            get
            {
                return base.GetValue(FilterValueHeaderProperty) as string;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(FilterValueHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Points default style lookup at this type, so the template with the named parts comes
        /// from the theme style keyed by DataFilter.
        /// </summary>
        public DataFilter()
        {
            this.DefaultStyleKey = typeof(DataFilter);
        }

        /// <summary>
        /// Can run more than once when the template is replaced. Each part is re-fetched, and
        /// handlers on the previous element are removed first. This stops an old button from still
        /// raising clicks into this control, and a reused element from getting a second
        /// subscription.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_btnAddFilter != null)
            {
                _btnAddFilter.Click -= OnButtonAddFilterClick;
            }

            _btnAddFilter = base.GetTemplateChild(DATAFILTER_elementButtonAddFilter) as ButtonBase;
            if (_btnAddFilter != null)
            {
                _btnAddFilter.Click += OnButtonAddFilterClick;
                // Uses the property's current value because a tooltip set before the template
                // existed reached no button in the change callback.
                ToolTipService.SetToolTip(_btnAddFilter, this.ButtonAddFilterTooltip);
            }

            if (_btnDeleteFilter != null)
            {
                _btnDeleteFilter.Click -= OnButtonDeleteFilterClick;
            }

            _btnDeleteFilter = base.GetTemplateChild(DATAFILTER_elementButtonDeleteFilter) as ButtonBase;
            if (_btnDeleteFilter != null)
            {
                _btnDeleteFilter.Click += OnButtonDeleteFilterClick;
                ToolTipService.SetToolTip(_btnDeleteFilter, this.ButtonDeleteFilterTooltip);
            }

            if (_btnClearFilter != null)
            {
                _btnClearFilter.Click -= OnButtonClearFilterClick;
            }

            _btnClearFilter = base.GetTemplateChild(DATAFILTER_elementButtonClearFilter) as ButtonBase;
            if (_btnClearFilter != null)
            {
                _btnClearFilter.Click += OnButtonClearFilterClick;
                ToolTipService.SetToolTip(_btnClearFilter, this.ButtonClearFilterTooltip);
            }

            if (_btnApply != null)
            {
                _btnApply.Click -= OnButtonApplyClick;
            }

            _btnApply = base.GetTemplateChild(DATAFILTER_elementButtonApply) as ButtonBase;
            if (_btnApply != null)
            {
                _btnApply.Click += OnButtonApplyClick;
                // Content and tooltip are both copied here; the apply button has two text
                // properties and two separate callbacks keep them updated.
                _btnApply.Content = this.ButtonApplyContent;
                ToolTipService.SetToolTip(_btnApply, this.ButtonApplyTooltip);
            }

            if (_btnCancel != null)
            {
                _btnCancel.Click -= OnButtonCancelClick;
            }

            _btnCancel = base.GetTemplateChild(DATAFILTER_elementButtonCancel) as ButtonBase;
            if (_btnCancel != null)
            {
                _btnCancel.Click += OnButtonCancelClick;
                _btnCancel.Content = this.ButtonCancelContent;
                ToolTipService.SetToolTip(_btnCancel, this.ButtonCancelTooltip);
            }

            // Columns are re-fetched without unhooking, since nothing is attached to them.
            _dgcFilterPropertyPath = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterPropertyPath) as DataGridColumn;
            if (_dgcFilterPropertyPath != null)
            {
                _dgcFilterPropertyPath.Header = this.FilterPropertyPathHeader;
            }

            _dgcFilterOperation = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterOperation) as DataGridColumn;
            if (_dgcFilterOperation != null)
            {
                _dgcFilterOperation.Header = this.FilterOperationHeader;
            }

            _dgcFilterValue = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterValue) as DataGridColumn;
            if (_dgcFilterValue != null)
            {
                _dgcFilterValue.Header = this.FilterValueHeader;
            }

            // Only PreparingCellForEdit is attached to the grid; that is where the ComboBox
            // editors get their item lists.
            if (_dgFilter != null)
            {
                _dgFilter.PreparingCellForEdit -= OnDataGridFilterPreparingCellForEdit;
            }

            _dgFilter = base.GetTemplateChild(DATAFILTER_elementDataGridFilter) as DataGrid;
            if (_dgFilter != null)
            {
                // Source is the DomainDataSource value read now. Setting the property later does
                // not retarget this binding until the template is applied again. TwoWay lets a
                // FilterDescriptors value assigned by the grid reach the source.
                _dgFilter.SetBinding(DataGrid.ItemsSourceProperty, new Binding()
                {
                    Source = this.DomainDataSource,
                    Path = new PropertyPath("FilterDescriptors"),
                    Mode = BindingMode.TwoWay,
                });
                _dgFilter.PreparingCellForEdit += OnDataGridFilterPreparingCellForEdit;
            }
        }

        /// <summary>
        /// The text callbacks share one shape: ignore a non-DataFilter sender, then copy non-empty
        /// text to the part only if the template has already supplied it.
        /// </summary>
        private static void OnButtonAddFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnAddFilter != null && !string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(dataFilterControl._btnAddFilter, text);
            }
        }

        private static void OnButtonDeleteFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnDeleteFilter != null && !string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(dataFilterControl._btnDeleteFilter, text);
            }
        }

        private static void OnButtonClearFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnClearFilter != null && !string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(dataFilterControl._btnClearFilter, text);
            }
        }

        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnApply != null && !string.IsNullOrEmpty(text))
            {
                dataFilterControl._btnApply.Content = text;
            }
        }

        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnCancel != null && !string.IsNullOrEmpty(text))
            {
                dataFilterControl._btnCancel.Content = text;
            }
        }

        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnApply != null && !string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(dataFilterControl._btnApply, text);
            }
        }

        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._btnCancel != null && !string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(dataFilterControl._btnCancel, text);
            }
        }

        /// <summary>
        /// Each descriptor is rebuilt as a new FilterDescriptor, so later edits made in the grid do
        /// not change the snapshot. A null collection gives an empty snapshot. Setting the property
        /// to null skips this and leaves the previous snapshot in place.
        /// </summary>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            if (dataFilterControl.DomainDataSource != null)
            {
                dataFilterControl._filterDescriptorsCopy = (dataFilterControl.DomainDataSource.FilterDescriptors ?? new FilterDescriptorCollection()).Select((item) => new FilterDescriptor(item.PropertyPath, item.Operator, item.Value)).ToList();
            }
        }

        private static void OnFilterPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._dgcFilterPropertyPath != null && !string.IsNullOrEmpty(text))
            {
                dataFilterControl._dgcFilterPropertyPath.Header = text;
            }
        }

        private static void OnFilterOperationHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._dgcFilterOperation != null && !string.IsNullOrEmpty(text))
            {
                dataFilterControl._dgcFilterOperation.Header = text;
            }
        }

        private static void OnFilterValueHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilterControl = d as DataFilter;
            if (dataFilterControl == null)
            {
                return;
            }
            string text = e.NewValue as string;
            if (dataFilterControl._dgcFilterValue != null && !string.IsNullOrEmpty(text))
            {
                dataFilterControl._dgcFilterValue.Header = text;
            }
        }

        /// <summary>
        /// Returns null when there is no source or no current item; callers such as AddFilterItem
        /// treat that as no property choices. Properties are read by reflection from the runtime
        /// type of DataView.CurrentItem, so the names follow the item that is current when the list
        /// is first built.
        /// </summary>
        private IList<string> GetListOfPropertyPathNames()
        {
            IList<string> list = new List<string>();
            IDictionary<string, BindingMode> bindingModes = new Dictionary<string, BindingMode>();

            if (this.DomainDataSource == null)
            {
                return (null);
            }

            if (this.DomainDataSource.DataView.CurrentItem == null)
            {
                return (null);
            }

            // Only public instance properties are considered, including inherited ones; static and
            // non-public members never appear in the list.
            PropertyInfo[] properties = this.DomainDataSource.DataView.CurrentItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            if (properties == null)
            {
                return (null);
            }

            foreach (PropertyInfo item in properties)
            {
                // Indexers are skipped because they need arguments and cannot be named by a plain
                // property path.
                if (item.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                // Looks through base classes because of inherit: true, and takes the first
                // DisplayAttribute found if several are present.
                DisplayAttribute displayAttribute = item.GetCustomAttributes(typeof(DisplayAttribute), inherit: true).Cast<DisplayAttribute>().FirstOrDefault();
                bool added = false;

                // A property is left out only when it has a DisplayAttribute whose
                // AutoGenerateField was explicitly set to false. With no attribute, or with
                // AutoGenerateField unset, the property is included.
                if (!(displayAttribute != null && displayAttribute.GetAutoGenerateField().HasValue && !displayAttribute.GetAutoGenerateField().Value))
                {

                    // Records TwoWay for properties with a public setter and OneWay for read-only
                    // ones; this dictionary is local and is not returned.
                    if (item.GetSetMethod() != null)
                    {
                        bindingModes.Add(item.Name, BindingMode.TwoWay);
                    }
                    else
                    {
                        bindingModes.Add(item.Name, BindingMode.OneWay);
                    }

                    added = true;
                }

                // Both branches add the CLR property name, so the attribute affects only
                // inclusion, not the text. Example: an item type with Name get/set, Id get-only,
                // an indexer, and Secret marked AutoGenerateField=false yields Name and Id.
                if (added)
                {
                    if (displayAttribute != null)
                    {
                        list.Add(item.Name);
                    }
                    else
                    {
                        list.Add(item.Name);
                    }
                }
            }

            return (list);
        }

        /// <summary>
        /// Literal fields of the enum type are exactly its named members. The instance value__
        /// field that every enum has is not literal and is filtered out. The names are later turned
        /// back into values with Enum.Parse.
        /// </summary>
        private IList<string> GetListOfFilterOperationNames()
        {
            IList<string> list = new List<string>();
            FieldInfo[] fields = typeof(FilterOperator).GetFields();
            var filterOperationNames = fields.Where((field) => field.IsLiteral);
            foreach (FieldInfo item in filterOperationNames)
            {
                list.Add(item.Name);
            }

            return (list);
        }

        /// <summary>
        /// The button handlers only forward to the matching operation and discard the boolean each
        /// one returns.
        /// </summary>
        void OnButtonAddFilterClick(object sender, RoutedEventArgs e)
        {
            AddFilterItem();
        }

        void OnButtonDeleteFilterClick(object sender, RoutedEventArgs e)
        {
            DeleteFilterItem();
        }

        void OnButtonClearFilterClick(object sender, RoutedEventArgs e)
        {
            ClearFilterItem();
        }

        void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            CancelFilters();
        }

        /// <summary>
        /// The editor is chosen by the column's DisplayIndex, its current on-screen position. If
        /// the user reorders columns, whatever column sits at position 0 or 1 gets the property or
        /// operator list.
        /// </summary>
        void OnDataGridFilterPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        { 
            switch(e.Column.DisplayIndex)
            {
                case 0:
                    // Compares the exact type, so an editing element derived from ComboBox is left
                    // alone.
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox comboBox = e.EditingElement as ComboBox;
                        if (comboBox != null)
                        {
                            // Removing before adding keeps a single subscription when the same
                            // editing element is prepared again for another edit.
                            comboBox.SelectionChanged -= OnFilterPropertyPathComboBoxSelectionChanged;
                            comboBox.ItemsSource = this.ListOfPropertyPathNames;
                            comboBox.SelectionChanged += OnFilterPropertyPathComboBoxSelectionChanged;
                        }
                    }
                    break;

                case 1:
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox comboBox = e.EditingElement as ComboBox;
                        if (comboBox != null)
                        {
                            comboBox.SelectionChanged -= OnFilterOperationComboBoxSelectionChanged;
                            comboBox.ItemsSource = this.ListOfFilterOperationNames;
                            comboBox.SelectionChanged += OnFilterOperationComboBoxSelectionChanged;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes into the grid's selected row, assuming the row being edited is also the selected
        /// one. A null selection, or a ComboBox cleared to no item, changes nothing.
        /// </summary>
        void OnFilterPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Object comboBoxSelectedItem = ((ComboBox)sender).SelectedItem;
            if (this.DomainDataSource != null && _dgFilter.SelectedItem != null && comboBoxSelectedItem != null)
            {
                (_dgFilter.SelectedItem as FilterDescriptor).PropertyPath = comboBoxSelectedItem as string;
            }
        }

        /// <summary>
        /// Turns the chosen name back into a FilterOperator with a case-insensitive parse. The
        /// names come from GetListOfFilterOperationNames, so each one matches a member.
        /// </summary>
        void OnFilterOperationComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Object comboBoxSelectedItem = ((ComboBox)sender).SelectedItem;
            if (this.DomainDataSource != null && _dgFilter.SelectedItem != null && comboBoxSelectedItem != null)
            {
                (_dgFilter.SelectedItem as FilterDescriptor).Operator = (FilterOperator)Enum.Parse(typeof(FilterOperator), comboBoxSelectedItem as string, ignoreCase: true);
            }
        }

        /// <summary>
        /// Needs a source and two non-empty lists, so nothing can be added until the source has a
        /// current item to read property names from. The source is disabled before the change, and
        /// stays disabled until ApplyFilters or CancelFilters sets IsEnabled back to true.
        /// </summary>
        private bool AddFilterItem()
        {
            if (this.DomainDataSource != null && this.ListOfPropertyPathNames != null && this.ListOfFilterOperationNames != null && this.ListOfPropertyPathNames.Count > 0 && this.ListOfFilterOperationNames.Count > 0)
            {
                this.DomainDataSource.IsEnabled = false;

                // Creates the collection on first use so the Add below has a target.
                if (this.DomainDataSource.FilterDescriptors == null)
                {
                    this.DomainDataSource.FilterDescriptors = new FilterDescriptorCollection();
                }

                // The new row starts with the first property name, the first operator name and an
                // empty value. Example: with properties Name and Id, it gets PropertyPath Name,
                // the first declared FilterOperator member, and the value string.Empty.
                this.DomainDataSource.FilterDescriptors.Add(new FilterDescriptor(this.ListOfPropertyPathNames[0], (FilterOperator)Enum.Parse(typeof(FilterOperator), this.ListOfFilterOperationNames[0], ignoreCase: true), string.Empty));
   
                return (true);
            }

            return (false);
        }

        private bool DeleteFilterItem()
        {
            // Delete the selected Filter item
            if (this.DomainDataSource != null && this.DomainDataSource.FilterDescriptors != null && this.DomainDataSource.FilterDescriptors.Count > 0 && _dgFilter.SelectedItem != null)
            {
                // Removes the instance the grid has selected. Unlike AddFilterItem, IsEnabled is
                // not changed here.
                this.DomainDataSource.FilterDescriptors.Remove((FilterDescriptor)_dgFilter.SelectedItem);
                return (true);
            }

            return (false);
        }

        private bool ClearFilterItem()
        {
            // Delete all Filter items
            if (this.DomainDataSource != null && this.DomainDataSource.FilterDescriptors != null && this.DomainDataSource.FilterDescriptors.Count > 0)
            {
                // Removes from index 0 one at a time until the count reaches zero. It returns
                // false, removing nothing, when the source or its collection is missing or already
                // empty.
                while (this.DomainDataSource.FilterDescriptors.Count > 0)
                {
                    this.DomainDataSource.FilterDescriptors.RemoveAt(0);
                }

                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Re-enabling the source lets it load again with whatever descriptors are present at that
        /// point; copies of them are kept for a later Cancel.
        /// </summary>
        private bool ApplyFilters()
        {
            if (this.DomainDataSource != null)
            {
                // The snapshot is taken before IsEnabled is set, so it holds exactly the
                // descriptors being applied. Each entry is copied so edits after this point leave
                // it unchanged.
                _filterDescriptorsCopy = (this.DomainDataSource.FilterDescriptors ?? new FilterDescriptorCollection()).Select((item) => new FilterDescriptor(item.PropertyPath, item.Operator, item.Value)).ToList();
                this.DomainDataSource.IsEnabled = true;
            }
            return (false);
        }

        /// <summary>
        /// Puts back, as new copies, the filters the source held when it was set or last applied,
        /// and then turns the source back on.
        /// </summary>
        private bool CancelFilters()
        {
            if (this.DomainDataSource != null)
            {
                // Empties the live collection first so the restored list replaces, rather than
                // adds to, the rows edited since the last snapshot.
                ClearFilterItem();
                foreach (FilterDescriptor item in _filterDescriptorsCopy)
                {
                    // Adds fresh copies so the snapshot itself never enters the grid. Cancel can
                    // then be repeated and restore the same state again; the snapshot is not
                    // refreshed here.
                    this.DomainDataSource.FilterDescriptors.Add(new FilterDescriptor(item.PropertyPath, item.Operator, item.Value));
                }
                this.DomainDataSource.IsEnabled = true;
            }
            return (false);
        }
    }
}
