namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Data;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    /// <summary>
    /// Represents a Silverlight control that supports add/delete/clear of DataGroups 
    /// </summary>
    public class DataGroup : Control
    {
        /// <summary>
        /// Definition of a group order that lets data fall back to the order they're specified in the data source
        /// </summary>
        private const int UnspecifiedOrder = 10000;

        /// <summary>
        /// Identifies the ButtonAddGroupTooltip property.
        /// </summary>
        public static readonly DependencyProperty ButtonAddGroupTooltipProperty = DependencyProperty.Register("ButtonAddGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonAddGroupTooltip, OnButtonAddGroupTooltipPropertyChanged));

        /// <summary>
        /// Identifies the ButtonDeleteGroupTooltip property.
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteGroupTooltipProperty = DependencyProperty.Register("ButtonDeleteGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonDeleteGroupTooltip, OnButtonDeleteGroupTooltipPropertyChanged));

        /// <summary>
        /// Identifies the ButtonClearGroupTooltip property.
        /// </summary>
        public static readonly DependencyProperty ButtonClearGroupTooltipProperty = DependencyProperty.Register("ButtonClearGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonClearGroupTooltip, OnButtonClearGroupTooltipPropertyChanged));

        /// <summary>
        /// Identifies the ButtonApplyContent property.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty = DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        /// <summary>
        /// Identifies the ButtonCancelContent property.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty = DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        /// <summary>
        /// Identifies the ButtonApplyTooltip property.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty = DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

        /// <summary>
        /// Identifies the ButtonCancelTooltip property.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty = DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        /// <summary>
        /// Identifies the DomainDataSource property.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty = DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataGroup), new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        /// <summary>
        /// Identifies the GroupPropertyPathHeader property.
        /// </summary>
        public static readonly DependencyProperty GroupPropertyPathHeaderProperty = DependencyProperty.Register("GroupPropertyPathHeader", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultDataGridColumnGroupPropertyPath, OnGroupPropertyPathHeaderPropertyChanged));

        /// <summary>
        /// The name of the AddGroup Button part
        /// </summary>
        private const string DATAGROUP_elementButtonAddGroup = "btnAddGroup";

        /// <summary>
        /// The name of the DeleteGroup Button part
        /// </summary>
        private const string DATAGROUP_elementButtonDeleteGroup = "btnDeleteGroup";

        /// <summary>
        /// The name of the ClearGroup Button part
        /// </summary>
        private const string DATAGROUP_elementButtonClearGroup = "btnClearGroup";

        /// <summary>
        /// The name of the Apply Button part
        /// </summary>
        private const string DATAGROUP_elementButtonApply = "btnApply";

        /// <summary>
        /// The name of the Cancel Button part
        /// </summary>
        private const string DATAGROUP_elementButtonCancel = "btnCancel";

        /// <summary>
        /// The name of the PropertyPath DataGridColumn part
        /// </summary>
        private const string DATAGROUP_elementDataGridColumnGroupPropertyPath = "dgcGroupPropertyPath";

        /// <summary>
        /// The name of the DataGrid part
        /// </summary>
        private const string DATAGROUP_elementDataGridGroup = "dgGroup";

        /// <summary>
        /// The default value for the ButtonAddGroupTooltipProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonAddGroupTooltip = "Add Group";

        /// <summary>
        /// The default value for the ButtonDeleteGroupTooltipProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonDeleteGroupTooltip = "Remove Group";

        /// <summary>
        /// The default value for the ButtonClearGroupTooltipProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonClearGroupTooltip = "Clear Group";

        /// <summary>
        /// The default value for the ButtonApplyContentProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonApplyContent = "Apply";

        /// <summary>
        /// The default value for the ButtonCancelContentProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonCancelContent = "Cancel";

        /// <summary>
        /// The default value for the ButtonApplyTooltipProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonApplyTooltip = "Apply filters";

        /// <summary>
        /// The default value for the ButtonCancelTooltipProperty
        /// </summary>
        private const string DATAGROUP_DefaultButtonCancelTooltip = "Cancel filters";

        /// <summary>
        /// The default value for the GroupPropertyPathHeaderProperty
        /// </summary>
        private const string DATAGROUP_DefaultDataGridColumnGroupPropertyPath = "Field name";

        /// <summary>
        /// The cached list of property path names available for grouping
        /// </summary>
        private IList<string> _ListOfPropertyPathNames { get; set; }

        /// <summary>
        /// A Button representing the add Group command
        /// </summary>
        private ButtonBase btnAddGroup { get; set; }

        /// <summary>
        /// A Button representing the delete Group command
        /// </summary>
        private ButtonBase btnDeleteGroup { get; set; }

        /// <summary>
        /// A Button representing the clear Group command
        /// </summary>
        private ButtonBase btnClearGroup { get; set; }

        /// <summary>
        /// A Button representing the Apply command
        /// </summary>
        private ButtonBase btnApply { get; set; }

        /// <summary>
        /// A Button representing the Cancel command
        /// </summary>
        private ButtonBase btnCancel { get; set; }

        /// <summary>
        /// The datagrid component contaiting the Group's DataGridRows
        /// </summary>
        private DataGrid dgGroup { get; set; }

        /// <summary>
        /// The DataGridColumn representing the PropertyPath
        /// </summary>
        private DataGridColumn dgcGroupPropertyPath { get; set; }

        /// <summary>
        /// The target GroupDescriptorCollection
        /// </summary>
        public GroupDescriptorCollection GroupDescriptors { get; set; }

        /// <summary>
        /// Gets the list of property path names available for grouping
        /// </summary>
        /// <value>The property path names.</value>
        public IList<string> ListOfPropertyPathNames
        {
            get
            {
                // The list is built on first read and then kept until a different DomainDataSource
                // is assigned.
                if (this._ListOfPropertyPathNames == null)
                {
                    this._ListOfPropertyPathNames = Utilities.GetListOfPropertyPathNames(this.DomainDataSource);
                }

                return this._ListOfPropertyPathNames;
            }
        }

        /// <summary>
        /// Gets or sets the content shown in the AddGroup Button ToolTip.
        /// </summary>
        public string ButtonAddGroupTooltip
        {
            get
            {
                return this.GetValue(DataGroup.ButtonAddGroupTooltipProperty) as string;
            }

            set
            {
                // A null or empty value is ignored and the previous text is kept. XAML and
                // bindings set the dependency property directly, bypassing this wrapper, and there
                // the change callback does the filtering instead.
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonAddGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the content shown in the DeleteGroup Button ToolTip
        /// </summary>
        public string ButtonDeleteGroupTooltip
        {
            get
            {
                return this.GetValue(DataGroup.ButtonDeleteGroupTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonDeleteGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the content shown in the ClearGroup Button ToolTip
        /// </summary>
        public string ButtonClearGroupTooltip
        {
            get
            {
                return this.GetValue(DataGroup.ButtonClearGroupTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonClearGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the content shown in the Apply Button ToolTip
        /// </summary>
        public string ButtonApplyTooltip
        {
            get
            {
                return this.GetValue(DataGroup.ButtonApplyTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonApplyTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the content shown in the Cancel Button ToolTip
        /// </summary>
        public string ButtonCancelTooltip
        {
            get
            {
                return this.GetValue(DataGroup.ButtonCancelTooltipProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonCancelTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Apply Button content
        /// </summary>
        public string ButtonApplyContent
        {
            get
            {
                return this.GetValue(DataGroup.ButtonApplyContentProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonApplyContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Cancel Button content
        /// </summary>
        public string ButtonCancelContent
        {
            get
            {
                return this.GetValue(DataGroup.ButtonCancelContentProperty) as string;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.ButtonCancelContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the DomainDataSource whose GroupDescriptors are edited by this control
        /// </summary>
        /// <value>The data source.</value>
        public DomainDataSource DomainDataSource
        {
            get { return this.GetValue(DataGroup.DomainDataSourceProperty) as DomainDataSource; }
            set { this.SetValue(DataGroup.DomainDataSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content shown in the GroupPropertyPath Header of the DataGridColumn
        /// </summary>
        public string GroupPropertyPathHeader
        {
            get
            {
                return this.GetValue(DataGroup.GroupPropertyPathHeaderProperty) as string;
            }

            set
            {
                // A null or empty header is ignored here as it is for the button texts.
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(DataGroup.GroupPropertyPathHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the DataGroup class.
        /// </summary>
        /// <remarks>Use the OnApplyTemplate method, in order to make reference to the parts, and augment programmable behavior, after the template is applied.</remarks>
        public DataGroup()
        {
            // Makes the control pick up the default style and template registered for DataGroup.
            this.DefaultStyleKey = typeof(DataGroup);
            // The working collection is created here and kept separate from any data source's
            // collection. Edits reach the data source only through Apply.
            this.GroupDescriptors = new GroupDescriptorCollection();
        }

        /// <summary>
        /// Called when a ButtonAddGroupTooltip change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonAddGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            // The callback is shared through the registration, so any object other than a
            // DataGroup is ignored.
            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnAddGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ctrl.btnAddGroup, newValue);
            }
        }

        /// <summary>
        /// Called when a ButtonDeleteGroupTooltip change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonDeleteGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnDeleteGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ctrl.btnDeleteGroup, newValue);
            }
        }

        /// <summary>
        /// Called when a ButtonClearGroupTooltip change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonClearGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnClearGroup != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ctrl.btnClearGroup, newValue);
            }
        }

        /// <summary>
        /// Called when a ButtonApplyContentProperty change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                ctrl.btnApply.Content = newValue;
            }
        }

        /// <summary>
        /// Called when a ButtonCancelContentProperty change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                ctrl.btnCancel.Content = newValue;
            }
        }

        /// <summary>
        /// Called when a ButtonApplyTooltip change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ctrl.btnApply, newValue);
            }
        }

        /// <summary>
        /// Called when a ButtonCancelTooltip change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ctrl.btnCancel, newValue);
            }
        }

        /// <summary>
        /// Called when a DomainDataSource change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            // Copies the data source's current grouping into this control's own collection. The
            // grid then edits that working copy, and the data source only changes when Apply
            // copies it back. The field list is read from the new data source again.
            ctrl._ListOfPropertyPathNames = null;
            Utilities.SetCopyGroupDescriptors(ctrl.DomainDataSource == null ? null : ctrl.DomainDataSource.GroupDescriptors, ctrl.GroupDescriptors);
        }

        /// <summary>
        /// Called when a GroupPropertyPathHeaderProperty change is made to the DataGroup, and updates the control to use any new property values specified.
        /// </summary>
        /// <param name="d">The DependencyObject on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnGroupPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup ctrl = d as DataGroup;

            if (ctrl == null)
            {
                return;
            }

            string newValue = e.NewValue as string;

            // Apply new value if required
            if (ctrl.dgcGroupPropertyPath != null && !string.IsNullOrEmpty(newValue))
            {
                ctrl.dgcGroupPropertyPath.Header = newValue;
            }
        }

        #region Events

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"></see>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            #region btnAddGroup

            // Handlers are detached from the previous template part before the new one is looked
            // up. Otherwise an old part could keep calling into this control after the template is
            // replaced, and a part reused by a new template would gain a second handler.
            if (this.btnAddGroup != null)
            {
                this.btnAddGroup.Click -= new RoutedEventHandler(this.OnButtonAddGroupClick);
            }

            this.btnAddGroup = this.GetTemplateChild(DataGroup.DATAGROUP_elementButtonAddGroup) as ButtonBase;

            if (this.btnAddGroup != null)
            {
                this.btnAddGroup.Click += new RoutedEventHandler(this.OnButtonAddGroupClick);

                // The current property value is pushed here because the change callback does
                // nothing while the button does not exist yet.
                ToolTipService.SetToolTip(this.btnAddGroup, this.ButtonAddGroupTooltip);
            }

            #endregion

            #region btnDeleteGroup

            if (this.btnDeleteGroup != null)
            {
                this.btnDeleteGroup.Click -= new RoutedEventHandler(this.OnButtonDeleteGroupClick);
            }

            this.btnDeleteGroup = this.GetTemplateChild(DataGroup.DATAGROUP_elementButtonDeleteGroup) as ButtonBase;

            if (this.btnDeleteGroup != null)
            {
                this.btnDeleteGroup.Click += new RoutedEventHandler(this.OnButtonDeleteGroupClick);

                ToolTipService.SetToolTip(this.btnDeleteGroup, this.ButtonDeleteGroupTooltip);
            }

            #endregion

            #region btnClearGroup

            if (this.btnClearGroup != null)
            {
                this.btnClearGroup.Click -= new RoutedEventHandler(this.OnButtonClearGroupClick);
            }

            this.btnClearGroup = this.GetTemplateChild(DataGroup.DATAGROUP_elementButtonClearGroup) as ButtonBase;

            if (this.btnClearGroup != null)
            {
                this.btnClearGroup.Click += new RoutedEventHandler(this.OnButtonClearGroupClick);

                ToolTipService.SetToolTip(this.btnClearGroup, this.ButtonClearGroupTooltip);
            }

            #endregion

            #region btnApply

            if (this.btnApply != null)
            {
                this.btnApply.Click -= new RoutedEventHandler(this.OnButtonApplyClick);
            }

            this.btnApply = this.GetTemplateChild(DataGroup.DATAGROUP_elementButtonApply) as ButtonBase;

            if (this.btnApply != null)
            {
                this.btnApply.Click += new RoutedEventHandler(this.OnButtonApplyClick);

                // Content and tooltip are both taken from the dependency properties, so values set
                // before the template was applied still appear.
                this.btnApply.Content = this.ButtonApplyContent;

                ToolTipService.SetToolTip(this.btnApply, this.ButtonApplyTooltip);
            }

            #endregion

            #region btnCancel

            if (this.btnCancel != null)
            {
                this.btnCancel.Click -= new RoutedEventHandler(this.OnButtonCancelClick);
            }

            this.btnCancel = this.GetTemplateChild(DataGroup.DATAGROUP_elementButtonCancel) as ButtonBase;

            if (this.btnCancel != null)
            {
                this.btnCancel.Click += new RoutedEventHandler(this.OnButtonCancelClick);

                this.btnCancel.Content = this.ButtonCancelContent;

                ToolTipService.SetToolTip(this.btnCancel, this.ButtonCancelTooltip);
            }

            #endregion

            // The column header is set here for the same reason. Later changes reach it through
            // OnGroupPropertyPathHeaderPropertyChanged.
            this.dgcGroupPropertyPath = this.GetTemplateChild(DataGroup.DATAGROUP_elementDataGridColumnGroupPropertyPath) as DataGridColumn;
            if (this.dgcGroupPropertyPath != null)
            {
                this.dgcGroupPropertyPath.Header = this.GroupPropertyPathHeader;
            }

            if (this.dgGroup != null)
            {
                this.dgGroup.PreparingCellForEdit -= new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridGroupPreparingCellForEdit);
            }

            this.dgGroup = this.GetTemplateChild(DataGroup.DATAGROUP_elementDataGridGroup) as DataGrid;

            if (this.dgGroup != null)
            {
                // The grid's ItemsSource is bound to GroupDescriptors on this control, so the grid
                // always shows the working copy and never the data source's collection.
                this.dgGroup.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding()
                {
                    Source = this,
                    Path = new PropertyPath("GroupDescriptors"),
                    Mode = BindingMode.TwoWay
                });

                // The handler was detached from any previous grid above, so a re-applied template
                // leaves no handler on the old grid.
                this.dgGroup.PreparingCellForEdit += new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridGroupPreparingCellForEdit);
            }
        }

        /// <summary>
        /// Called when the AddGroup is acted.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnButtonAddGroupClick(object sender, RoutedEventArgs e)
        {
            this.AddGroupItem();
        }

        /// <summary>
        /// Called when the DeleteGroup is acted.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnButtonDeleteGroupClick(object sender, RoutedEventArgs e)
        {
            this.DeleteGroupItem();
        }

        /// <summary>
        /// Called when the ClearGroup is acted.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnButtonClearGroupClick(object sender, RoutedEventArgs e)
        {
            this.ClearGroupItem();
        }

        /// <summary>
        /// Called when the Apply is acted.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            this.ApplyFilters();
        }

        /// <summary>
        /// Called when the Cancel is acted.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.CancelFilters();
        }

        /// <summary>
        /// Called when a DataGrid cell is prepared for editing.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that represents the DataGridCell that was prepared.</param>
        private void OnDataGridGroupPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // The column's position as declared in the template, which stays the same when the
            // user reorders columns.
            int columnIndex = this.dgGroup.Columns.IndexOf(e.Column);

            if (columnIndex != 0)
            {
                return;
            }

            // This is an exact type match, so an editing element derived from ComboBox is left
            // alone.
            if (e.EditingElement.GetType() == typeof(ComboBox))
            {
                ComboBox cmb = e.EditingElement as ComboBox;

                if (cmb != null)
                {
                    // The handler is detached before it is attached, so an editing element that is
                    // prepared again never ends up calling the handler twice. Detaching a handler
                    // that was never attached does nothing.
                    cmb.SelectionChanged -= new SelectionChangedEventHandler(this.OnGroupPropertyPathComboBoxSelectionChanged);

                    // Every edit offers the same cached list, so all rows choose from the same set
                    // of property path names.
                    cmb.ItemsSource = this.ListOfPropertyPathNames;

                    cmb.SelectionChanged += new SelectionChangedEventHandler(this.OnGroupPropertyPathComboBoxSelectionChanged);
                }
            }
        }

        /// <summary>
        /// Called when a property path is chosen from the ComboBox.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void OnGroupPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = ((ComboBox)sender).SelectedItem;

            // There is nothing to write when there are no rows, when no row is selected
            // (SelectedIndex is -1), or when the selection was cleared and the item is null.
            if (this.GroupDescriptors != null && this.GroupDescriptors.Count > 0 && this.dgGroup.SelectedIndex >= 0 && item != null)
            {
                // The grid's selected index is used as an index into GroupDescriptors. This relies
                // on the grid showing the collection in its own order, unsorted and unfiltered.
                // For example, selecting row 2 changes GroupDescriptors[2].
                this.GroupDescriptors[this.dgGroup.SelectedIndex].PropertyPath.Value = item;
            }
        }

        /// <summary>
        /// Triggered when the design is expecting to add an item to the GroupDescriptorCollection instance.
        /// </summary>
        /// <returns>true if the item is added to the GroupDescriptorCollection instance; otherwise, false.</returns>
        private bool AddGroupItem()
        {
            bool result = false;

            // With no available property path names, no row is added and false is returned.
            if (this.GroupDescriptors != null && this.ListOfPropertyPathNames != null && this.ListOfPropertyPathNames.Count > 0)
            {
                // Each new row starts on the first available property path, so a new descriptor
                // never has an empty path. The user can change it in the first column afterwards.
                this.GroupDescriptors.Add(new GroupDescriptor(this.ListOfPropertyPathNames[0]));
                // ItemsSource is assigned directly here as well as through the binding set in
                // OnApplyTemplate.
                this.dgGroup.ItemsSource = this.GroupDescriptors;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Triggered when the design is expecting to remove an item from the GroupDescriptorCollection instance.
        /// </summary>
        /// <returns>true if the item is removed from the GroupDescriptorCollection instance; otherwise, false.</returns>
        private bool DeleteGroupItem()
        {
            bool result = false;

            // Removes the row currently selected in the grid. Nothing happens with no selection or
            // an empty collection.
            if (this.GroupDescriptors != null && this.GroupDescriptors.Count > 0 && this.dgGroup.SelectedIndex >= 0)
            {
                // As with selection changes, this relies on the grid row index matching the
                // collection index.
                this.GroupDescriptors.RemoveAt(this.dgGroup.SelectedIndex);

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Triggered when the design is expecting to remove all items from the GroupDescriptorCollection instance.
        /// </summary>
        /// <returns>true if the items are removed from the GroupDescriptorCollection instance; otherwise, false.</returns>
        private bool ClearGroupItem()
        {
            bool result = false;

            // Returns false when the collection is already empty, and true when at least one row
            // was removed.
            if (this.GroupDescriptors != null && this.GroupDescriptors.Count > 0)
            {
                // Rows are removed one at a time from the front until none remain, so observers
                // see a removal for each row.
                while (this.GroupDescriptors.Count > 0)
                {
                    this.GroupDescriptors.RemoveAt(0);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Triggered when the design is expecting to apply a GroupDescriptorCollection instance.
        /// </summary>
        /// <returns>Always false.</returns>
        private bool ApplyFilters()
        {
            // The data source is disabled for the length of the copy and enabled again afterwards.
            // It then meets the new grouping as a whole, not through each partial step of the
            // copy.
            this.DomainDataSource.IsEnabled = false;

            // Copies from the working collection into the data source, the opposite direction to
            // Cancel and to the copy made when DomainDataSource is set.
            Utilities.SetCopyGroupDescriptors(this.GroupDescriptors, this.DomainDataSource.GroupDescriptors);

            this.DomainDataSource.IsEnabled = true;

            // Returns false whatever happens, so callers cannot use the result to tell whether
            // anything was applied.
            return false;
        }

        /// <summary>
        /// Triggered when the design is cancel any change to a GroupDescriptorCollection instance.
        /// </summary>
        /// <returns>Always false.</returns>
        private bool CancelFilters()
        {
            // Cancel also disables the data source around its copy, to match Apply.
            this.DomainDataSource.IsEnabled = false;

            // Overwrites the working collection with the data source's grouping. All edits since
            // the last Apply or source change are discarded.
            Utilities.SetCopyGroupDescriptors(this.DomainDataSource.GroupDescriptors, this.GroupDescriptors);

            this.DomainDataSource.IsEnabled = true;

            return false;
        }

        #endregion Events
    }
}
