using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Linq;

namespace System.Windows.Controls
{
    /// <summary>
    /// A control to group a DomainDataSource.
    /// </summary>
    public class DataGroup : Control
    {
        #region Constants and Fields
        private const int UnspecifiedOrder = 10000;

        /// <summary>
        /// The name of the Button Add Group Element.
        /// </summary>
        private const string DATAGROUP_elementButtonAddGroup = "btnAddGroup";

        /// <summary>
        /// The name of the Button Delete Group Element.
        /// </summary>
        private const string DATAGROUP_elementButtonDeleteGroup = "btnDeleteGroup";

        /// <summary>
        /// The name of the Button Clear Group Element.
        /// </summary>
        private const string DATAGROUP_elementButtonClearGroup = "btnClearGroup";
        
        /// <summary>
        /// The name of the Button Apply Element.
        /// </summary>
        private const string DATAGROUP_elementButtonApply = "btnApply";

        /// <summary>
        /// The name of the Button Cancel Element.
        /// </summary>
        private const string DATAGROUP_elementButtonCancel = "btnCancel";

        /// <summary>
        /// The name of the Data Grid Column Group PropertyPath Element.
        /// </summary>
        private const string DATAGROUP_elementDataGridColumnGroupPropertyPath = "dgcGroupPropertyPath";

        /// <summary>
        /// The name of the Data Grid Group Element.
        /// </summary>
        private const string DATAGROUP_elementDataGridGroup = "dgGroup";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Add Group Tooltip.
        /// </summary>
        private const string DATAGROUP_DefaultButtonAddGroupTooltip = "Add Group";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Delete Group Tooltip.
        /// </summary>
        private const string DATAGROUP_DefaultButtonDeleteGroupTooltip = "Remove Group";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Clear Group Tooltip.
        /// </summary>
        private const string DATAGROUP_DefaultButtonClearGroupTooltip = "Clear Group";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Apply Content.
        /// </summary>
        private const string DATAGROUP_DefaultButtonApplyContent = "Apply";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Cancel Content.
        /// </summary>
        private const string DATAGROUP_DefaultButtonCancelContent = "Cancel";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Apply Tooltip.
        /// </summary>
        private const string DATAGROUP_DefaultButtonApplyTooltip = "Apply filters";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Button Cancel Tooltip.
        /// </summary>
        private const string DATAGROUP_DefaultButtonCancelTooltip = "Cancel filters";

        /// <summary>
        /// Default string for the <see cref="DataGroup"/> Group for PropertyPath Header.
        /// </summary>
        private const string DATAGROUP_DefaultDataGridColumnGroupPropertyPath = "Field name";
        #endregion

        #region Members
        /// <summary>
        /// UI template namePart: List Of Filters.
        /// </summary>
        private IList<string> _listOfPropertyPathNames;

        /// <summary>
        /// UI template part: Add Group Button.
        /// </summary>
        private ButtonBase _btnAddGroup;

        /// <summary>
        /// UI template part: Delete Group Button.
        /// </summary>
        private ButtonBase _btnDeleteGroup;

        /// <summary>
        /// UI template part: Clear Group Button.
        /// </summary>
        private ButtonBase _btnClearGroup;

        /// <summary>
        /// UI template part: Apply Button.
        /// </summary>
        private ButtonBase _btnApply;

        /// <summary>
        /// UI template part: Cancel Filters Button.
        /// </summary>
        private ButtonBase _btnCancel;

        /// <summary>
        /// UI template part: Data Grid Group.
        /// </summary>
        private DataGrid _dgGroup;

        /// <summary>
        /// UI template part: Data Grid Group Column Property Path.
        /// </summary>
        private DataGridColumn _dgcGroupPropertyPath;

        /// <summary>
        /// Copies of the groups the source held when it was set or last applied; CancelFilters
        /// puts them back.
        /// </summary>
        private IList<GroupDescriptor> _groupDescriptorsCopy = new List<GroupDescriptor>();
        #endregion

        #region DependencyProperties: ButtonAddGroupTooltipProperty, ButtonDeleteGroupTooltipProperty, ButtonClearGroupTooltipProperty, ButtonApplyTooltipProperty, ButtonCancelTooltipProperty, ButtonApplyContentProperty, ButtonCancelContentProperty, DomainDataSourceProperty, GroupPropertyPathHeaderProperty
        /// <summary>
        /// Defined dependency property for 'ButtonAddGroupTooltip'.
        /// </summary>
        public static readonly DependencyProperty ButtonAddGroupTooltipProperty =
            DependencyProperty.Register(
                                         "ButtonAddGroupTooltip",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonAddGroupTooltip, OnButtonAddGroupTooltipPropertyChanged));
        /// <summary>
        /// Defined dependency property for 'ButtonDeleteGroupTooltip'.
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteGroupTooltipProperty =
            DependencyProperty.Register(
                                         "ButtonDeleteGroupTooltip",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonDeleteGroupTooltip, OnButtonDeleteGroupTooltipPropertyChanged));

        /// <summary>
        /// Defined dependency property for 'ButtonClearGroupTooltip'.
        /// </summary>
        public static readonly DependencyProperty ButtonClearGroupTooltipProperty =
            DependencyProperty.Register(
                                         "ButtonClearGroupTooltip",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonClearGroupTooltip, OnButtonClearGroupTooltipPropertyChanged));

        /// <summary>
        /// Defined dependency property for 'ButtonApplyContent'.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register(
                                         "ButtonApplyContent",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        /// <summary>
        /// Defined dependency property for 'ButtonCancelContent'.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register(
                                         "ButtonCancelContent",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        /// <summary>
        /// Defined dependency property for 'ButtonApplyTooltip'.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register(
                                         "ButtonApplyTooltip",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));
        
        /// <summary>
        /// Defined dependency property for 'ButtonCancelTooltip'.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register(
                                         "ButtonCancelTooltip",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        /// <summary>
        /// Defined dependency property for 'DomainDataSource'.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register(
                                         "DomainDataSource",
                                         typeof(DomainDataSource),
                                         typeof(DataGroup),
                                         new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        /// <summary>
        /// Defined dependency property for 'GroupPropertyPathHeader'.
        /// </summary>
        public static readonly DependencyProperty GroupPropertyPathHeaderProperty =
            DependencyProperty.Register(
                                         "GroupPropertyPathHeader",
                                         typeof(string),
                                         typeof(DataGroup),
                                         new PropertyMetadata(DATAGROUP_DefaultDataGridColumnGroupPropertyPath, OnGroupPropertyPathHeaderPropertyChanged));        
        #endregion

        #region Properties: ListOfPropertyPathNames, ButtonAddGroupToolTip, ButtonDeleteGroupToolTip, ButtonClearGroupToolTip, ButtonApplyToolTip, ButtonCancelToolTip, ButtonApplyContent, ButtonCancelContent, DomainDataSource, GroupPropertyPathHeader
        /// <summary>
        /// Contains a list of entity properties.
        /// </summary>        
        public IList<string> ListOfPropertyPathNames
        {
            get
            {
                // The list is built once and cached, so it reflects the DomainDataSource and
                // current item as they were at first access; later changes to either do not
                // refresh it. A null result is not cached, so the build is retried on the next
                // access until a current item exists.
                if (_listOfPropertyPathNames == null)
                {
                    _listOfPropertyPathNames = GetListOfPropertyPathNames();
                }

                return _listOfPropertyPathNames;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Add Group Tooltip value.
        /// </summary>
        public string ButtonAddGroupTooltip
        {
            get
            {
                return GetValue(ButtonAddGroupTooltipProperty) as string;
            }

            set
            {
                // A null or empty value is silently ignored, so the previous or default text
                // remains. The property cannot be cleared through this setter.
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonAddGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Delete Group Tooltip value.
        /// </summary>
        public string ButtonDeleteGroupTooltip
        {
            get
            {
                return GetValue(ButtonDeleteGroupTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonDeleteGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Clear Group Tooltip value.
        /// </summary>
        public string ButtonClearGroupTooltip
        {
            get
            {
                return GetValue(ButtonClearGroupTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonClearGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Apply Tooltip value.
        /// </summary>
        public string ButtonApplyTooltip
        {
            get
            {
                return GetValue(ButtonApplyTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonApplyTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Cancel Tooltip value.
        /// </summary>
        public string ButtonCancelTooltip
        {
            get
            {
                return GetValue(ButtonCancelTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonCancelTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Apply Content value.
        /// </summary>
        public string ButtonApplyContent
        {
            get
            {
                return GetValue(ButtonApplyContentProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonApplyContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Button Cancel Content value.
        /// </summary>
        public string ButtonCancelContent
        {
            get
            {
                return GetValue(ButtonCancelContentProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonCancelContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> Domain Data Source value.
        /// </summary>
        public DomainDataSource DomainDataSource
        {
            get
            {
                return GetValue(DomainDataSourceProperty) as DomainDataSource;
            }

            set
            {
                // Unlike the text properties, null is accepted here and clears the source. The
                // grid binding made in OnApplyTemplate is not redone by this setter.
                SetValue(DomainDataSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataGroup"/> GroupPropertyPathHeader.
        /// </summary>
        public string GroupPropertyPathHeader
        {
            get
            {
                return GetValue(GroupPropertyPathHeaderProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(GroupPropertyPathHeaderProperty, value);
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGroup"/> class.
        /// </summary>
        public DataGroup()
        {
            // Selects the default style for this type, which supplies the template parts looked up
            // by name in OnApplyTemplate.
            DefaultStyleKey = typeof(DataGroup);
        }
        #endregion

        #region Protected Control Implementation

        /// <summary>
        /// Called when <see cref="System.Windows.Controls.Control"/> or any classes that inherits from it are applying a template to the current instance.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are detached from the previously found part before the template is read
            // again. Otherwise a re-applied template would leave the old button subscribed, or a
            // reused button subscribed twice.
            if (_btnAddGroup != null)
            {
                _btnAddGroup.Click -= OnButtonAddGroupClick;
            }

            _btnAddGroup = GetTemplateChild(DATAGROUP_elementButtonAddGroup) as ButtonBase;

            if (_btnAddGroup != null)
            {
                _btnAddGroup.Click += OnButtonAddGroupClick;
                // The property-changed callbacks skip a part that is still null. Values set before
                // the template loads are therefore pushed to the parts here, once they exist.
                ToolTipService.SetToolTip(_btnAddGroup, ButtonAddGroupTooltip);
            }

            if (_btnDeleteGroup != null)
            {
                _btnDeleteGroup.Click -= OnButtonDeleteGroupClick;
            }

            _btnDeleteGroup = GetTemplateChild(DATAGROUP_elementButtonDeleteGroup) as ButtonBase;

            if (_btnDeleteGroup != null)
            {
                _btnDeleteGroup.Click += OnButtonDeleteGroupClick;
                ToolTipService.SetToolTip(_btnDeleteGroup, ButtonDeleteGroupTooltip);
            }

            if (_btnClearGroup != null)
            {
                _btnClearGroup.Click -= OnButtonClearGroupClick;
            }

            _btnClearGroup = GetTemplateChild(DATAGROUP_elementButtonClearGroup) as ButtonBase;

            if (_btnClearGroup != null)
            {
                _btnClearGroup.Click += OnButtonClearGroupClick;
                ToolTipService.SetToolTip(_btnClearGroup, ButtonClearGroupTooltip);
            }            

            if (_btnApply != null)
            {
                _btnApply.Click -= OnButtonApplyClick;
            }

            _btnApply = GetTemplateChild(DATAGROUP_elementButtonApply) as ButtonBase;

            if (_btnApply != null)
            {
                _btnApply.Click += OnButtonApplyClick;
                // Content is set from code, which overrides any content the template gives this
                // button.
                _btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(_btnApply, ButtonApplyTooltip);
            }
            
            if (_btnCancel != null)
            {
                _btnCancel.Click -= OnButtonCancelClick;
            }

            _btnCancel = GetTemplateChild(DATAGROUP_elementButtonCancel) as ButtonBase;

            if (_btnCancel != null)
            {
                _btnCancel.Click += OnButtonCancelClick;
                _btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(_btnCancel, ButtonCancelTooltip);
            }

            _dgcGroupPropertyPath = GetTemplateChild(DATAGROUP_elementDataGridColumnGroupPropertyPath) as DataGridColumn;

            if (_dgcGroupPropertyPath != null)
            {
                // The column header is written directly because a DataGridColumn header is not
                // reached by template bindings.
                _dgcGroupPropertyPath.Header = GroupPropertyPathHeader;
            }


            // Detach from the old grid before replacing it, so a re-applied template does not
            // raise edit handling twice.
            if (_dgGroup != null)
            {
                _dgGroup.PreparingCellForEdit -= OnDataGridGroupPreparingCellForEdit;
            }
            
            _dgGroup = GetTemplateChild(DATAGROUP_elementDataGridGroup) as DataGrid;

            if (_dgGroup != null)
            {
                // The binding takes the DomainDataSource value current when the template is
                // applied. The grid rows are the source's GroupDescriptors collection itself, so
                // row edits and the add, delete and clear buttons all change that collection
                // directly.
                _dgGroup.SetBinding(DataGrid.ItemsSourceProperty, new Binding
                    {
                        Source = DomainDataSource,
                        Path = new PropertyPath("GroupDescriptors"),
                        Mode = BindingMode.TwoWay
                    });

                _dgGroup.PreparingCellForEdit += OnDataGridGroupPreparingCellForEdit;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Gets a list of entity properties.
        /// </summary>
        /// <returns>A list of entity properties.</returns>
        private IList<string> GetListOfPropertyPathNames()
        {
            IList<string> result = new List<string>(); 
            IDictionary<string, BindingMode> bindingModes = new Dictionary<string, BindingMode>();

            if (DomainDataSource == null)
            {
                return null;
            }

            // Field names come from the runtime type of the current item, not from a declared
            // entity type. An empty or unloaded view therefore yields no field list at all, and
            // the combo box is given null items.
            if (DomainDataSource.DataView.CurrentItem == null)
            {
                return null;
            }

            // Only public instance properties are listed; static and non-public members never
            // appear as group fields.
            PropertyInfo[] properties = DomainDataSource.DataView.CurrentItem.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            if (properties == null)
            {
                return null;
            }

            foreach (var prop in properties)
            {
                // Indexers need arguments, so they cannot serve as a group property path and are
                // skipped.
                if (prop.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                
                var displayAttribute = prop.GetCustomAttributes(typeof(DisplayAttribute), true).Cast<DisplayAttribute>().FirstOrDefault();
                bool added = false;

                // A property is left out only when its DisplayAttribute explicitly sets
                // AutoGenerateField to false. A missing attribute, or an attribute with that value
                // unset, keeps the property in the list.
                if (!(displayAttribute != null && displayAttribute.GetAutoGenerateField().HasValue && !displayAttribute.GetAutoGenerateField().Value))
                {
                    // Read Only or Two Way Binding.
                    if (prop.GetSetMethod() != null)
                    {
                        // Properties with a public setter are recorded as two-way and get-only
                        // ones as one-way. Dictionary.Add throws if the same property name is
                        // added twice.
                        bindingModes.Add(prop.Name, BindingMode.TwoWay);
                    }
                    else   
                    {
                        bindingModes.Add(prop.Name, BindingMode.OneWay);
                    }

                    added = true;
                }                

                // Both branches add the raw property name, so the list holds property names, not
                // display names, in the order reflection returns them.
                if (added)
                {
                    if (displayAttribute != null)
                    {
                        result.Add(prop.Name);
                    }
                    else
                    {
                        result.Add(prop.Name);
                    }
                }                                
            }

            return result;
        }

        /// <summary>
        /// Event raised when the 'btnAddGroup' <see cref="System.Windows.Controls.Primitives.ButtonBase"/> is clicked.
        /// </summary>
        /// <param name="sender">
        /// Object raising the event.
        /// </param>
        /// <param name="e">
        /// Instance of <see cref="System.Windows.RoutedEventArgs" /> .
        /// </param>
        private void OnButtonAddGroupClick(object sender, RoutedEventArgs e)
        {
            AddGroupItem();
        }

        /// <summary>
        /// Event raised when the 'btnDeleteGroup' <see cref="System.Windows.Controls.Primitives.ButtonBase"/> is clicked.
        /// </summary>
        /// <param name="sender">
        /// Object raising the event.
        /// </param>
        /// <param name="e">
        /// Instance of <see cref="System.Windows.RoutedEventArgs" /> .
        /// </param>
        private void OnButtonDeleteGroupClick(object sender, RoutedEventArgs e)
        {
            DeleteGroupItem();
        }

        /// <summary>
        /// Event raised when the 'btnClearGroup' <see cref="System.Windows.Controls.Primitives.ButtonBase"/> is clicked.
        /// </summary>
        /// <param name="sender">
        /// Object raising the event.
        /// </param>
        /// <param name="e">
        /// Instance of <see cref="System.Windows.RoutedEventArgs" /> .
        /// </param>
        private void OnButtonClearGroupClick(object sender, RoutedEventArgs e)
        {
            ClearGroupItem();
        }

        /// <summary>
        /// Event raised when the 'btnApply' <see cref="System.Windows.Controls.Primitives.ButtonBase"/> is clicked.
        /// </summary>
        /// <param name="sender">
        /// Object raising the event.
        /// </param>
        /// <param name="e">
        /// Instance of <see cref="System.Windows.RoutedEventArgs" /> .
        /// </param>
        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        /// <summary>
        /// Event raised when the 'btnCancel' <see cref="System.Windows.Controls.Primitives.ButtonBase"/> is clicked.
        /// </summary>
        /// <param name="sender">
        /// Object raising the event.
        /// </param>
        /// <param name="e">
        /// Instance of <see cref="System.Windows.RoutedEventArgs" /> .
        /// </param>
        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {               
            CancelFilters();
        }

        private void OnDataGridGroupPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            ComboBox cbDataSourceProperty;
            int columnIndex = e.Column.DisplayIndex;

            switch (columnIndex)
            {
                #region Property Path
                // This case matches on the column's display position. If the user or the template
                // reorders columns, a different column would take this path.
                case 0:
                    // This is an exact type match, so a class derived from ComboBox used as the
                    // editing element gets no item list.
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        cbDataSourceProperty = e.EditingElement as ComboBox;

                        if (cbDataSourceProperty != null)
                        {
                            // Detaching before ItemsSource is replaced, and attaching after, means
                            // the selection change caused by the item swap is not written back. It
                            // also keeps the handler attached only once across repeated edits of
                            // the same cell.
                            cbDataSourceProperty.SelectionChanged -= OnGroupPropertyPathComboBoxSelectionChanged;
                            // Reading the property may build the cached field list here, on first
                            // edit, when the view has a current item.
                            cbDataSourceProperty.ItemsSource = ListOfPropertyPathNames;
                            cbDataSourceProperty.SelectionChanged += OnGroupPropertyPathComboBoxSelectionChanged;
                        }
                    }

                    break;
                #endregion

            }
        }

        private void OnGroupPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is expected to be the ComboBox wired in
            // OnDataGridGroupPreparingCellForEdit.
            object selectedValue = (sender as ComboBox).SelectedItem;

            // The grid's selected row is taken as the GroupDescriptor being edited. The chosen
            // field name is written straight into its PropertyPath, and nothing is written when no
            // row or no item is selected.
            if (DomainDataSource != null && _dgGroup.SelectedItem != null && selectedValue != null)
            {
                (_dgGroup.SelectedItem as GroupDescriptor).PropertyPath.Value = selectedValue;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Event raised when the <see cref="DataGroup.ButtonAddGroupTooltip"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonAddGroupTooltip' dependency property is changed.
        /// </remarks>
        private static void OnButtonAddGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The same guard pattern is used in every callback. The sender should be a DataGroup,
            // but it is checked anyway.
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            // Empty values are ignored here as well as in the setter, so the tooltip keeps its
            // last non-empty text. A button that is not yet found is updated later, in
            // OnApplyTemplate.
            if (dataGroup._btnAddGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(dataGroup._btnAddGroup, newValue);
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.ButtonDeleteGroupTooltip"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonDeleteGroupTooltip' dependency property is changed.
        /// </remarks>
        private static void OnButtonDeleteGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnDeleteGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(dataGroup._btnDeleteGroup, newValue);
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.ButtonClearGroupTooltip"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonClearGroupTooltip' dependency property is changed.
        /// </remarks>
        private static void OnButtonClearGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnClearGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(dataGroup._btnClearGroup, newValue);
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.ButtonApplyContent"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonApplyContent' dependency property is changed.
        /// </remarks>
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                dataGroup._btnApply.Content = newValue;
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.ButtonCancelContent"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonCancelContent' dependency property is changed.
        /// </remarks>
        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                dataGroup._btnCancel.Content = newValue;
            }
        }
 
        /// <summary>
        /// Event raised when the <see cref="DataGroup.ButtonApplyTooltip"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonApplyTooltip' dependency property is changed.
        /// </remarks>
        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(dataGroup._btnApply, newValue);
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.ButtonCancelTooltip"/> is set.
        /// </summary>
        /// <remarks>
        /// 'ButtonCancelTooltip' dependency property is changed.
        /// </remarks>
        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(dataGroup._btnCancel, newValue);
            }
        }


        /// <summary>
        /// Event raised when the private <see cref="DataGroup.DomainDataSource"/> is set.
        /// </summary>
        /// <remarks>
        /// 'DomainDataSource' dependency property is changed.
        /// </remarks>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            if (dataGroup.DomainDataSource != null)
            {
                dataGroup._groupDescriptorsCopy = dataGroup.DomainDataSource.GroupDescriptors.Select(item => new GroupDescriptor((string)item.PropertyPath.Value)).ToList();
            }
        }

        /// <summary>
        /// Event raised when the private <see cref="DataGroup.GroupPropertyPathHeader"/> is set.
        /// </summary>
        /// <remarks>
        /// 'GroupPropertyPathHeader' dependency property is changed.
        /// </remarks>
        private static void OnGroupPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGroup = d as DataGroup;
            if (dataGroup == null)
            {
                return;
            }

            string newValue = e.NewValue as string;
            if (dataGroup._dgcGroupPropertyPath != null && !string.IsNullOrEmpty(newValue))
            {
                dataGroup._dgcGroupPropertyPath.Header = newValue;
            }
        }

        /// <summary>
        /// Adds a group item to the collection.
        /// </summary> 
        /// <returns>Whether the item was added.</returns>
        private bool AddGroupItem()
        {
            // A new grouping level always starts on the first listed field; the user then changes
            // it through the combo box in the grid. Nothing is added when the field list is null
            // or empty, for example before any item is loaded.
            if (DomainDataSource != null && ListOfPropertyPathNames != null && ListOfPropertyPathNames.Count > 0)
            {
                // Adding the same field twice is not prevented; each click appends another level.
                DomainDataSource.GroupDescriptors.Add(new GroupDescriptor(ListOfPropertyPathNames[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the group item from the collection.
        /// </summary> 
        /// <returns>Whether the group item was deleted.</returns>
        private bool DeleteGroupItem()
        {
            // Only the row selected in the grid is removed. If the selection is not a
            // GroupDescriptor, the cast yields null and that null is what is passed to Remove.
            if (DomainDataSource != null && DomainDataSource.GroupDescriptors != null && DomainDataSource.GroupDescriptors.Count > 0 && _dgGroup.SelectedItem != null)
            {
                DomainDataSource.GroupDescriptors.Remove(_dgGroup.SelectedItem as GroupDescriptor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the group item from the collection.
        /// </summary> 
        /// <returns>Whether the group item was cleared.</returns>
        private bool ClearGroupItem()
        {
            // The whole collection is cleared, whichever grid row is selected.
            if (DomainDataSource != null && DomainDataSource.GroupDescriptors != null && DomainDataSource.GroupDescriptors.Count > 0)
            {
                // Items are removed one at a time from the front until the collection is empty, so
                // each removal raises its own collection change.
                while (DomainDataSource.GroupDescriptors.Count > 0)
                {
                    DomainDataSource.GroupDescriptors.RemoveAt(0);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Apply Filters.
        /// </summary> 
        /// <returns>Whether the filters was applied.</returns>
        private bool ApplyFilters()
        {
            if (DomainDataSource != null)
            {
                // The group descriptors already sit in the bound collection; copies of them are
                // kept for a later Cancel, and the data source is turned on.
                _groupDescriptorsCopy = DomainDataSource.GroupDescriptors.Select(item => new GroupDescriptor((string)item.PropertyPath.Value)).ToList();
                DomainDataSource.IsEnabled = true;
            }

            // The return value is always false whether or not the source was enabled, so callers
            // cannot use it to learn the outcome.
            return false;
        }

        /// <summary>
        /// Cancel Filters.
        /// </summary> 
        /// <returns>Whether the filters was applied.</returns>
        private bool CancelFilters()
        {
            if (DomainDataSource != null)
            {
                // Cancel puts back, as new copies, the group descriptors the source held when it
                // was set or last applied, and then sets IsEnabled to true.
                ClearGroupItem();
                foreach (GroupDescriptor item in _groupDescriptorsCopy)
                {
                    DomainDataSource.GroupDescriptors.Add(new GroupDescriptor((string)item.PropertyPath.Value));
                }

                DomainDataSource.IsEnabled = true;
            }

            return false;
        }
        #endregion
}
}
