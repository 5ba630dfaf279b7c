/*
 * Provides a templated control that lets a user edit the grouping of a DomainDataSource as rows in
 * a DataGrid, each row holding a GroupDescriptor whose property path is picked from a list of
 * domain entity fields. The rows live in a private working list. Apply copies that list into the
 * data source's GroupDescriptors, and Cancel reloads the list from them, with Before and After
 * events raised around each. The field list is built from the data source, the include and exclude
 * strings and the field collection, and is retried on layout passes until it exists.
 * OnApplyTemplate wires named template buttons to commands created in the constructor, and most
 * edits end in RefreshControls, which rebinds the grid and re-queries the commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Controls.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Each name here must match an x:Name in the control template; a missing part comes back as
    /// null from GetTemplateChild in OnApplyTemplate and is simply left unwired, while the group
    /// grid must also hold the deleteRowCmd and deleteRowToolTip resources, which are cast without
    /// checks.
    /// </summary>
    [TemplatePart(Name = DATAGROUP_elementButtonAddGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonDeleteGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonClearGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonApply, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonCancel, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementDataGridColumnGroupPropertyPath, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DATAGROUP_elementDataGridGroup, Type = typeof(DataGrid))]
    [TemplatePart(Name = DATAGROUP_elementDeleteRowCmd, Type = typeof(DynaCommand))]
    [TemplatePart(Name = DATAGROUP_elementDeleteRowToolTip, Type = typeof(Object))]
    public class DataGroup: Control
    {
        #region Constants

        private const int UnspecifiedOrder = 10000;

        /// <summary>
        /// Template part names passed to GetTemplateChild; the last two are keys into the group
        /// grid's Resources, and the column name is also compared with the editing column's Name in
        /// OnDataGridGroupPreparingCellForEdit, so renaming it in the template turns off the field
        /// ComboBox setup.
        /// </summary>
        private const string DATAGROUP_elementButtonAddGroup = "btnAddGroup";
        private const string DATAGROUP_elementButtonDeleteGroup = "btnDeleteGroup";
        private const string DATAGROUP_elementButtonClearGroup = "btnClearGroup";
        private const string DATAGROUP_elementButtonApply = "btnApply";
        private const string DATAGROUP_elementButtonCancel = "btnCancel";
        private const string DATAGROUP_elementDataGridColumnGroupPropertyPath = "dgcGroupPropertyPath";
        private const string DATAGROUP_elementDataGridGroup = "dgGroup";
        private const string DATAGROUP_elementDeleteRowCmd = "deleteRowCmd";
        private const string DATAGROUP_elementDeleteRowToolTip = "deleteRowToolTip";

        /// <summary>
        /// Defaults for the matching string dependency properties, registered in their
        /// PropertyMetadata, so they show until a non-empty value is set.
        /// </summary>
        private const string DATAGROUP_DefaultButtonAddGroupTooltip = "Add Group";
        private const string DATAGROUP_DefaultButtonDeleteGroupTooltip = "Remove Group";
        private const string DATAGROUP_DefaultButtonClearGroupTooltip = "Clear Group";
        private const string DATAGROUP_DefaultButtonApplyContent = "Apply";
        private const string DATAGROUP_DefaultButtonCancelContent = "Cancel";
        private const string DATAGROUP_DefaultButtonApplyTooltip = "Apply filters";
        private const string DATAGROUP_DefaultButtonCancelTooltip = "Cancel filters";
        private const string DATAGROUP_DefaultDataGridColumnGroupPropertyPath = "Field name";


        #endregion

        /// <summary>
        /// Raised by ApplyFilters and CancelFilters with this control as sender and null arguments;
        /// the Before events run before the data source or the working list is touched, the After
        /// events after the copy in either direction.
        /// </summary>
        public event EventHandler OnApplyButtonBeforeClick = null;
        public event EventHandler OnCancelButtonBeforeClick = null;
        public event EventHandler OnApplyButtonAfterClick = null;
        public event EventHandler OnCancelButtonAfterClick = null;
        /// <summary>
        /// When it has a handler, its return value alone decides CanCancelFilters; with several
        /// handlers only the last one's result counts, as for any multicast delegate with a return
        /// value.
        /// </summary>
        public event CanCancelEventHandler OnCanCancel = null;
        /// <summary>
        /// Raised at the end of each PreparingCellForEdit that reaches the end of the handler, with
        /// the editing element as sender and null arguments.
        /// </summary>
        public event EventHandler CellEditorPrepared = null;

        #region >>> Template components <<<
        /// <summary>
        /// Working copy of the grouping rows shown in the grid; created once in the constructor and
        /// afterward only mutated in place, so the grid and the Utilities calls keep seeing the
        /// same list instance.
        /// </summary>
        List<DataGridGroupItem> dataGridGroupItems { get; set; }
        /// <summary>
        /// Button and grid fields are template parts, replaced on each OnApplyTemplate, whereas the
        /// command fields are created in the constructor and outlive any template change.
        /// </summary>
        ButtonBase btnAddGroup { get; set; }
        ButtonBase btnDeleteGroup { get; set; }
        ICommand deleteCmd { get; set; }
        ButtonBase btnClearGroup { get; set; }
        ICommand clearCmd { get; set; }
        ButtonBase btnApply { get; set; }
        ICommand applyCmd { get; set; }
        ButtonBase btnCancel { get; set; }
        ICommand cancelCmd { get; set; }
        DataGrid dgGroup { get; set; }
        DataGridColumn dgcGroupPropertyPath { get; set; }
        /// <summary>
        /// Per-row delete command, reached by the grid through its deleteRowCmd resource rather
        /// than through a button part.
        /// </summary>
        ICommand deleteRowCmd { get; set; }
        #endregion  

        #region >>> Dependency properties <<<

        /// <summary>
        /// The metadata default is one instance shared by every DataGroup, which is why the
        /// constructor sets a fresh collection on each control.
        /// </summary>
        public static readonly DependencyProperty DomainEntityFieldCollectionProperty = DependencyProperty.Register(
            "DomainEntityFieldCollection", typeof(DomainEntityFieldCollection), typeof(DataGroup), new PropertyMetadata(new DomainEntityFieldCollection(), OnDomainEntityFieldCollectionPropertyChanged));

        public DomainEntityFieldCollection DomainEntityFieldCollection
        {
            get { return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection; }
            set { SetValue(DomainEntityFieldCollectionProperty, value); }
        }

        /// <summary>
        /// Fields offered in the property path ComboBox and used for the default of new rows; stays
        /// null until RefreshListOfDomainEntityFields runs with a DomainDataSource outside design
        /// mode.
        /// </summary>
        public List<DomainEntityField> ListOfDomainEntityFields { get; private set; }

        /// <summary>
        /// The field list is refreshed before the rows because RefreshGroupItems matches descriptor
        /// paths against it.
        /// </summary>
        static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            dg.RefreshListOfDomainEntityFields();
            dg.RefreshGroupItems();
        }

        public static readonly DependencyProperty ButtonAddGroupTooltipProperty = DependencyProperty.Register(
            "ButtonAddGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonAddGroupTooltip, OnButtonAddGroupTooltipPropertyChanged));
       
        /// <summary>
        /// The setter quietly ignores null or empty values and keeps the previous tooltip; values
        /// set through SetValue directly, as bindings do, bypass this guard, which is why the
        /// changed callback checks for empty text again.
        /// </summary>
        public string ButtonAddGroupTooltip
        {
            get { return GetValue(ButtonAddGroupTooltipProperty) as string; }  
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonAddGroupTooltipProperty, value);
                }
            }
        }        

        /// <summary>
        /// Pushes the new text onto the live button; before the template is applied btnAddGroup is
        /// null, and OnApplyTemplate later copies the stored value onto the button instead.
        /// </summary>
        static void OnButtonAddGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnAddGroup != null && !string.IsNullOrEmpty(val))
            {
                ToolTipService.SetToolTip(dg.btnAddGroup, val);
            }
        }

        public static readonly DependencyProperty ButtonDeleteGroupTooltipProperty = DependencyProperty.Register(
            "ButtonDeleteGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonDeleteGroupTooltip, OnButtonDeleteGroupTooltipPropertyChanged));
     
        public string ButtonDeleteGroupTooltip
        {
            get { return GetValue(ButtonDeleteGroupTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonDeleteGroupTooltipProperty, value);
                }
            }
        }


        /// <summary>
        /// The delete tooltip is shared with the per-row delete control through the grid's
        /// deleteRowToolTip resource, which must be a DynaObject; that resource is only updated
        /// when the delete button part exists as well.
        /// </summary>
        static void OnButtonDeleteGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnDeleteGroup != null && !string.IsNullOrEmpty(val))
            {
                ToolTipService.SetToolTip(dg.btnDeleteGroup, val);
                if (dg.dgGroup!=null)
                    ((DynaObject)dg.dgGroup.Resources[DATAGROUP_elementDeleteRowToolTip]).Value = val;
            }
        }

        public static readonly DependencyProperty ButtonClearGroupTooltipProperty = DependencyProperty.Register(
            "ButtonClearGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonClearGroupTooltip, OnButtonClearGroupTooltipPropertyChanged));

        public string ButtonClearGroupTooltip
        {
            get { return GetValue(ButtonClearGroupTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonClearGroupTooltipProperty, value);
                }
            }
        }


        static void OnButtonClearGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnClearGroup != null && !string.IsNullOrEmpty(val))
            {
                ToolTipService.SetToolTip(dg.btnClearGroup, val);
            }
        }

        public static readonly DependencyProperty ButtonApplyContentProperty = DependencyProperty.Register(
            "ButtonApplyContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));
     
        /// <summary>
        /// Used as the Apply button's Content, set here and in OnApplyTemplate, not as its tooltip.
        /// </summary>
        public string ButtonApplyContent
        {
            get { return GetValue(ButtonApplyContentProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonApplyContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Replaces the button's Content with the text; an empty value leaves the previous Content
        /// in place.
        /// </summary>
        static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnApply != null && !string.IsNullOrEmpty(val))
            {
                dg.btnApply.Content = val;
            }
        }

        public static readonly DependencyProperty ButtonCancelContentProperty = DependencyProperty.Register(
            "ButtonCancelContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));
     
        public string ButtonCancelContent
        {
            get { return GetValue(ButtonCancelContentProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonCancelContentProperty, value);
                }
            }
        }

        static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnCancel != null && !string.IsNullOrEmpty(val))
            {
                dg.btnCancel.Content = val;
            }
        }

        public static readonly DependencyProperty ButtonApplyTooltipProperty = DependencyProperty.Register(
            "ButtonApplyTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));
     
        public string ButtonApplyTooltip
        {
            get { return GetValue(ButtonApplyTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonApplyTooltipProperty, value);
                }
            }
        }

        static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnApply != null && !string.IsNullOrEmpty(val))
            {
                ToolTipService.SetToolTip(dg.btnApply, val);
            }
        }
        
        public static readonly DependencyProperty ButtonCancelTooltipProperty = DependencyProperty.Register(
            "ButtonCancelTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));
     

        public string ButtonCancelTooltip
        {
            get { return GetValue(ButtonCancelTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonCancelTooltipProperty, value);
                }
            }
        }

        static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.btnCancel != null && !string.IsNullOrEmpty(val))
            {
                ToolTipService.SetToolTip(dg.btnCancel, val);
            }
        }

        /// <summary>
        /// Registered without a default value, so no fields or rows are loaded from a source until
        /// one is set.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataGroup), new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        
        public DomainDataSource DomainDataSource
        {
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set { SetValue(DomainDataSourceProperty, value); }
        }

        /// <summary>
        /// Unhooks the old source's GroupDescriptors before hooking the new one, so a replaced
        /// source no longer rebuilds this control's rows and handlers do not stack up across
        /// changes. With a null new value the field list keeps its previous contents, because
        /// RefreshListOfDomainEntityFields only works with a source.
        /// </summary>
        static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
    
            if (e.OldValue != null)
            {
                DomainDataSource ddsOld = e.OldValue as DomainDataSource;
                if (ddsOld != null)
                    ddsOld.GroupDescriptors.CollectionChanged -= dg.GroupDescriptorsChanged;
            }

            dg.RefreshListOfDomainEntityFields();
            dg.RefreshGroupItems();
            if (dg.DomainDataSource!=null)
                dg.DomainDataSource.GroupDescriptors.CollectionChanged += dg.GroupDescriptorsChanged;
        }
        /// <summary>
        /// Falls back to a snapshot of DomainEntityFieldCollection when the field list has not been
        /// built yet, for example before the first layout pass after the source is set.
        /// </summary>
        void RefreshGroupItems()
        {
            // Rebuilds dataGridGroupItems from the data source's GroupDescriptors, using the
            // current field list to match property paths, then rebinds the grid and
            // requeries the commands.
            Utilities.GetDDSGroupDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields ?? DomainEntityFieldCollection.ToList(), dataGridGroupItems);
            RefreshControls();
        }
        /// <summary>
        /// Ignored while changingGroupDescrs is set, that is while this control itself writes the
        /// descriptors or runs the cancel After handler, and ignored unless
        /// ListenGroupDescriptorsChanges is true; otherwise outside edits to the source's grouping
        /// only reach the grid on Cancel or a source change.
        /// </summary>
        void GroupDescriptorsChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!changingGroupDescrs && ListenGroupDescriptorsChanges)
                RefreshGroupItems();
        }

        public static readonly DependencyProperty ListenGroupDescriptorsChangesProperty =
            DependencyProperty.Register("ListenGroupDescriptorsChanges", typeof(bool), typeof(DataGroup), new PropertyMetadata(false, OnListenGroupDescriptorsChangesPropertyChanged));

        
        /// <summary>
        /// Read each time a descriptor change arrives and inside ApplyFilters; its changed callback
        /// does no work, so switching it on does not resync the rows by itself.
        /// </summary>
        [DefaultValue(false)]
        public bool ListenGroupDescriptorsChanges
        {
            get { return (bool)GetValue(ListenGroupDescriptorsChangesProperty); }
            set { SetValue(ListenGroupDescriptorsChangesProperty, value); }
        }
        
        static void OnListenGroupDescriptorsChangesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            if (e.NewValue!=null)
            {
            }
        }
 
        public static readonly DependencyProperty GroupPropertyPathHeaderProperty = DependencyProperty.Register(
            "GroupPropertyPathHeader", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultDataGridColumnGroupPropertyPath, OnGroupPropertyPathHeaderPropertyChanged));

        /// <summary>
        /// Header text of the field column, applied by the callback and again in OnApplyTemplate;
        /// empty values are ignored by the setter.
        /// </summary>
        public string GroupPropertyPathHeader
        {
            get { return GetValue(GroupPropertyPathHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(GroupPropertyPathHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Sets the header only once the column part exists; before that OnApplyTemplate copies the
        /// stored text onto it.
        /// </summary>
        static void OnGroupPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string val;
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
            val = e.NewValue as string;
            if (dg.dgcGroupPropertyPath != null && !string.IsNullOrEmpty(val))
            {
                dg.dgcGroupPropertyPath.Header = val;
            }
        }

        /// <summary>
        /// Parsed by Utilities.ParseStringAsListOfString only when the field list is rebuilt; the
        /// changed callback does nothing, so a new value takes effect on the next DomainDataSource
        /// or field collection change, or on a layout pass while the list is still null.
        /// </summary>
        public static readonly DependencyProperty ExcludeFieldListProperty = DependencyProperty.Register(
            "ExcludeFieldList", typeof(string), typeof(DataGroup), new PropertyMetadata(string.Empty, OnExcludeFieldListPropertyChanged));
  
        public string ExcludeFieldList
        {
            get { return (string)GetValue(ExcludeFieldListProperty); }
            set { SetValue(ExcludeFieldListProperty, value); }
        }
       
        static void OnExcludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
        }

        /// <summary>
        /// Same timing as ExcludeFieldList; both parsed lists are passed together with
        /// DomainEntityFieldCollection to Utilities.GetListOfDomainEntityFields.
        /// </summary>
        public static readonly DependencyProperty IncludeFieldListProperty = DependencyProperty.Register(
            "IncludeFieldList", typeof(string), typeof(DataGroup), new PropertyMetadata(string.Empty, OnIncludeFieldListPropertyChanged));
      

        public string IncludeFieldList
        {
            get { return (string)GetValue(IncludeFieldListProperty); }
            set { SetValue(IncludeFieldListProperty, value); }
        }

        static void OnIncludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dg = d as DataGroup;
            if (dg == null)
                return;
        }

        #endregion >>> Dependency properties <<<

        /// <summary>
        /// Set around this control's own write to the source's GroupDescriptors and around
        /// OnCancelButtonAfterClick so GroupDescriptorsChanged does not rebuild the working list in
        /// the middle of either; reset in finally blocks so an exception cannot leave change
        /// tracking switched off.
        /// </summary>
        bool changingGroupDescrs = false;

        /// <summary>
        /// Commands are built here rather than in OnApplyTemplate, so a re-applied template
        /// attaches the same command objects and their CanExecute logic does not depend on the
        /// template having been applied.
        /// </summary>
        public DataGroup()
        {
            DefaultStyleKey = typeof(DataGroup);
            dataGridGroupItems = new List<DataGridGroupItem>();
            // Lets the field list be retried on later layout passes while it is still null.
            this.LayoutUpdated += new EventHandler(OnDataGroupLayoutUpdated);
            // first set up commands
            applyCmd = new DelegateCommand<object>(ApplyFilters,
                                                   CanApplyFilters);
            cancelCmd = new DelegateCommand<object>(CancelFilters,
                                                    CanCancelFilters);
            deleteCmd = new DelegateCommand<object>(DeleteGroupItem,
                                                    CanDeleteGroupItem);
            clearCmd = new DelegateCommand<object>(ClearGroupItem,
                                                    CanClearGroupItem);
            deleteRowCmd = new DelegateCommand<object>(DeleteRowGroupItem,
                                                       CanDeleteRowGroupItem);
            // Own field collection, so fields added to it are not shared with other instances
            SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
        }

        /// <summary>
        /// Can run more than once; for each part it first releases the previous element, then
        /// fetches and wires the new one and copies the current property values onto it, since the
        /// changed callbacks had no element to update while the part was missing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // detach handlers if update
            if (btnAddGroup != null)
            {
                // The add button uses a Click handler instead of a command, so it has no
                // CanExecute and stays enabled; AddGroupItem itself returns without change when
                // there are no fields.
                btnAddGroup.Click -= OnButtonAddGroupClick;
            }
            // get template part
            btnAddGroup = GetTemplateChild(DATAGROUP_elementButtonAddGroup) as ButtonBase;
            // attach handler
            if (btnAddGroup != null)
            {
                btnAddGroup.Click += OnButtonAddGroupClick;
                ToolTipService.SetToolTip(btnAddGroup, ButtonAddGroupTooltip);
            }

            // detach commands if update
            if (btnDeleteGroup != null)
            {
                btnDeleteGroup.Command = null;
            }
            // get template part
            btnDeleteGroup = GetTemplateChild(DATAGROUP_elementButtonDeleteGroup) as ButtonBase;
            // attach it to actual command
            if (btnDeleteGroup != null)
            {
                btnDeleteGroup.Command = deleteCmd;
                ToolTipService.SetToolTip(btnDeleteGroup, ButtonDeleteGroupTooltip);
            }

            // detach commands if update
            if (btnClearGroup != null)
            {
                btnClearGroup.Command = null;
            }
            // get template part
            btnClearGroup = GetTemplateChild(DATAGROUP_elementButtonClearGroup) as ButtonBase;
            // attach it to actual command
            if (btnClearGroup != null)
            {
                btnClearGroup.Command = clearCmd;
                ToolTipService.SetToolTip(btnClearGroup, ButtonClearGroupTooltip);
            }

            // detach commands if update
            if (btnApply != null)
            {
                btnApply.Command = null;
            }
            // get template part
            btnApply = GetTemplateChild(DATAGROUP_elementButtonApply) as ButtonBase;
            // attach it to actual command
            if (btnApply != null)
            {
                btnApply.Command = applyCmd;
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }

            // detach commands if update
            if (btnCancel != null)
            {
                btnCancel.Command = null;
            }
            // get template part
            btnCancel = GetTemplateChild(DATAGROUP_elementButtonCancel) as ButtonBase;
            // attach it to actual command
            if (btnCancel != null)
            {
                btnCancel.Command = cancelCmd;
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }

            // get template part and rely on defaults
            dgcGroupPropertyPath = GetTemplateChild(DATAGROUP_elementDataGridColumnGroupPropertyPath) as DataGridColumn;
            if (dgcGroupPropertyPath != null)
            {
                dgcGroupPropertyPath.Header = GroupPropertyPathHeader;
            }

            // for DataGrids detach all unnecessary
            if (dgGroup != null)
            {
                // The previous grid loses its handlers and its resource values are cleared, so it
                // no longer holds this control's command or tooltip.
                dgGroup.PreparingCellForEdit -= OnDataGridGroupPreparingCellForEdit;
                dgGroup.SelectionChanged -= dgGroup_SelectionChanged;
                ((DynaCommand)dgGroup.Resources[DATAGROUP_elementDeleteRowCmd]).Value = null;
                ((DynaObject)dgGroup.Resources[DATAGROUP_elementDeleteRowToolTip]).Value = null;
            }

            dgGroup = GetTemplateChild(DATAGROUP_elementDataGridGroup) as DataGrid;
            if (dgGroup != null)
            {
                // Binds the working list to the new grid before the edit and selection handlers
                // are hooked.
                Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
                dgGroup.PreparingCellForEdit += OnDataGridGroupPreparingCellForEdit;
                dgGroup.SelectionChanged += dgGroup_SelectionChanged;
                ((DynaCommand)dgGroup.Resources[DATAGROUP_elementDeleteRowCmd]).Value = deleteRowCmd;
                ((DynaObject)dgGroup.Resources[DATAGROUP_elementDeleteRowToolTip]).Value = ButtonDeleteGroupTooltip;
            }

        }

        /// <summary>
        /// Both delete commands depend on the grid's selection, so their CanExecute is re-queried
        /// each time it changes.
        /// </summary>
        private void dgGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deleteCmd.CanExecute(null);
            deleteRowCmd.CanExecute(null);
        }

        /// <summary>
        /// Skipped in the designer and without a data source, which leaves the previous list, or
        /// null, in place.
        /// </summary>
        void RefreshListOfDomainEntityFields()
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && DomainDataSource != null)
            {
                ListOfDomainEntityFields = Utilities.GetListOfDomainEntityFields(DomainDataSource,
                                                                                Utilities.ParseStringAsListOfString(IncludeFieldList),
                                                                                Utilities.ParseStringAsListOfString(ExcludeFieldList),
                                                                                DomainEntityFieldCollection);
            }
        }

        /// <summary>
        /// Runs on every layout pass but only does work while the list is null; for example in
        /// design mode the list stays null and the check repeats each pass.
        /// </summary>
        void OnDataGroupLayoutUpdated(object sender, EventArgs e)
        {
            if (ListOfDomainEntityFields == null)
                RefreshListOfDomainEntityFields();
        }

        /// <summary>
        /// Called after each row, cell or field change that can alter whether a command is
        /// available.
        /// </summary>
        void RefreshCommands()
        {
            // force refresh canexecute
            applyCmd.CanExecute(null);
            cancelCmd.CanExecute(null);
            deleteCmd.CanExecute(null);
            clearCmd.CanExecute(null);
            deleteRowCmd.CanExecute(null);
        }

        /// <summary>
        /// Used after every structural change to the working list so the grid and the command
        /// states follow it.
        /// </summary>
        void RefreshControls()
        {
            Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
            RefreshCommands();
        }

        void OnButtonAddGroupClick(object sender, RoutedEventArgs e)
        {
            AddGroupItem();
        }

        // grid preparing cell for edit handler
        void OnDataGridGroupPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            FrameworkElement ed;
            string colName;
            bool handled;
            ComboBox cmbBox;
            DataGridGroupItem dgSelectedItem;

            // Read before the switch; it is only used when the grid reports a selected item.
            dgSelectedItem = dgGroup.SelectedItem as DataGridGroupItem;
            ed = e.EditingElement;
            if (ed == null)
                return;

            // The column is recognised by its Name, which must equal the template part name
            // dgcGroupPropertyPath.
            colName = e.Column.GetValue(FrameworkElement.NameProperty) as string;
            if (string.IsNullOrWhiteSpace(colName))
            {
                return;
            }
            // column name matching switch
            handled = false;
            switch (colName)
            {
                case DATAGROUP_elementDataGridColumnGroupPropertyPath:
                    // Exact type check: an editor derived from ComboBox skips this setup and, not
                    // being a TextBox or CheckBox, gets no change handler either.
                    if (e.EditingElement.GetType() != typeof(ComboBox))
                    {
                        break;
                    }
                    cmbBox = e.EditingElement as ComboBox;
                    if (cmbBox == null)
                    {
                        return;
                    }
                    // Removing before adding keeps a reused editor from getting the handler twice,
                    // and assigning SelectedItem before re-subscribing keeps the preselection from
                    // being written back as a user choice.
                    cmbBox.SelectionChanged -= OnGroupPropertyPathComboBoxSelectionChanged;
                    cmbBox.DisplayMemberPath = "DisplayName";
                    cmbBox.ItemsSource = ListOfDomainEntityFields;
                    if (dgGroup.SelectedItem != null)
                    {
                        // Preselects the field whose PropertyPath equals the selected row's
                        // descriptor path; with no match FirstOrDefault gives null and the
                        // ComboBox shows no selection.
                        cmbBox.SelectedItem = ListOfDomainEntityFields.FirstOrDefault(r => (r.PropertyPath == dgSelectedItem.GroupDescriptor.PropertyPath));
                    }
                    cmbBox.SelectionChanged += OnGroupPropertyPathComboBoxSelectionChanged;
                    handled = true;
                    break;
            }

            // Other text and check box editors push every keystroke or click to the source as it
            // happens, and are pushed once right away when the editor is prepared.
            if (!handled)
            {
                if (ed is TextBox)
                {
                    (ed as TextBox).TextChanged += DataGridGroup_CellTextChanged;
                    processCellChanges(ed);
                }
                else if (ed is CheckBox)
                {
                    (ed as CheckBox).Click += DataGridGroup_CellCheckBoxClick;
                    processCellChanges(ed);
                }
            }

            // fire off event if necessary
            if (this.CellEditorPrepared != null)
                this.CellEditorPrepared(ed, null);
        }

        // universal handler
        private void processCellChanges(Object ed)
        {
            // Updating the binding source on each change lets CanApplyFilters compare against the
            // edited value before the grid commits the cell; for example typing one character in a
            // text cell can enable Apply at once.
            System.Windows.Data.BindingExpression expr;

            if (ed is CheckBox)
            {
                // make sure we update matching grouping
                // and refresh available functions in current column
                expr = (ed as CheckBox).GetBindingExpression(CheckBox.IsCheckedProperty);
                if (expr != null)
                    expr.UpdateSource();
                RefreshCommands();
            }
            else if (ed is TextBox)
            {
                expr = (ed as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (expr != null)
                    expr.UpdateSource();
                RefreshCommands();
            }
        }

        // and individual handlers
        private void DataGridGroup_CellCheckBoxClick(Object sender, RoutedEventArgs e)
        {
            processCellChanges(sender);
        }

        // individual text box event handler
        private void DataGridGroup_CellTextChanged(Object sender, TextChangedEventArgs e)
        {
            processCellChanges(sender);
        }

        /// <summary>
        /// Writes the chosen field's PropertyPath into the selected row's descriptor and leaves its
        /// other settings untouched; the guard skips the write when nothing is selected on either
        /// side.
        /// </summary>
        private void OnGroupPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DomainEntityField selectedDEF;
            DataGridGroupItem dgSelectedItem;
            selectedDEF = ((ComboBox)sender).SelectedItem as DomainEntityField;
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0 || dgGroup.SelectedItem == null || selectedDEF == null)
                return;
            dgSelectedItem = dgGroup.SelectedItem as DataGridGroupItem;
            dgSelectedItem.GroupDescriptor.PropertyPath = selectedDEF.PropertyPath;
            RefreshCommands();
        }

        // business logic functions
        
        private bool AddGroupItem()
        {
            // Fails without fields because a new row's default path comes from the first one; for
            // example with fields Name and Date the new row groups by Name's PropertyPath.
            if (dataGridGroupItems == null || ListOfDomainEntityFields == null || ListOfDomainEntityFields.Count == 0)
                return false;
            // add new available group item to backing data structure
            dataGridGroupItems.Add(new DataGridGroupItem(ListOfDomainEntityFields) { GroupDescriptor = new GroupDescriptor(ListOfDomainEntityFields[0].PropertyPath)});
            RefreshControls();
            return true;
        }

        // delete selected
        void DeleteGroupItem(object param = null)
        {
            List<Object> dgItems;

            // Requires the grid part, since the rows to remove come from its selection.
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0 || dgGroup.SelectedItem == null)
                return;

            // check if any selected
            if (dgGroup.SelectedItems.Count > 1)
            {
                // create copy
                dgItems = new List<Object>();
                // The selection is copied first, so the removals run over a snapshot rather than
                // over the grid's live selection collection.
                foreach (Object o in dgGroup.SelectedItems)
                    dgItems.Add(o);
                // now process
                foreach (Object o in dgItems)
                    dataGridGroupItems.Remove((DataGridGroupItem)o);
            }
            else
                dataGridGroupItems.Remove((DataGridGroupItem)dgGroup.SelectedItem);
            RefreshControls();
        }

        /// <summary>
        /// Enables the group delete button for one or more selected rows.
        /// </summary>
        bool CanDeleteGroupItem(object param)
        {
            return (dataGridGroupItems != null && dataGridGroupItems.Count > 0 && dgGroup != null && dgGroup.SelectedItem != null);
        }

        /// <summary>
        /// The per-row delete acts only when exactly one row is selected; with several rows
        /// selected it does nothing, and CanDeleteRowGroupItem reports false to match.
        /// </summary>
        void DeleteRowGroupItem(object param = null)
        {
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0 || dgGroup.SelectedItem == null || dgGroup.SelectedItems.Count != 1)
                return;
            dataGridGroupItems.Remove((DataGridGroupItem)dgGroup.SelectedItem);
        
            RefreshControls();
        }

        bool CanDeleteRowGroupItem(object param)
        {
            return (dataGridGroupItems != null && dataGridGroupItems.Count > 0 && dgGroup != null && dgGroup.SelectedItem != null && dgGroup.SelectedItems.Count==1);
        }

        /// <summary>
        /// Empties the list in place instead of replacing it, so the grid keeps the same instance,
        /// and a single refresh follows all the removals.
        /// </summary>
        void ClearGroupItem(object param = null)
        {
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0)
                return;
            while (dataGridGroupItems.Count > 0)
            {
                dataGridGroupItems.RemoveAt(0);
            }
            RefreshControls();
        }

        bool CanClearGroupItem(object param)
        {
            return (dataGridGroupItems != null && dataGridGroupItems.Count > 0);
        }

        // we assume that applying means overwrite
        // current filtering config and also update GroupDescriptors
        // disregarding any filters
        public void ApplyFilters(object param = null)
        {
            // Order of steps: Before event, copy rows into the source, After event, then either
            // reload the rows or re-query the commands.
            if (OnApplyButtonBeforeClick != null)
            {
                OnApplyButtonBeforeClick(this, null);
            }

            if (this.DomainDataSource != null)
            {
                // now put everything to domain data source
                changingGroupDescrs = true;
                try
                {
                    // The source is disabled while its GroupDescriptors are rewritten from the
                    // rows and enabled again afterward.
                    DomainDataSource.IsEnabled = false;
                    Utilities.SetToDDSGroupDescriptorsCopy(this.DomainDataSource, dataGridGroupItems);
                    DomainDataSource.IsEnabled = true;
                }
                finally
                {
                    changingGroupDescrs = false;
                }
            }

            if (OnApplyButtonAfterClick != null)
            {
                OnApplyButtonAfterClick(this, null);
                // When not listening, changes the After handler made to the descriptors would not
                // reach the grid, so the rows are reread and the method returns before the final
                // re-query; when listening, GroupDescriptorsChanged picks them up because the flag
                // is already reset.
                if (this.DomainDataSource != null)
                {
                    // if listening is set off, we will force refresh from DDS
                    // to reflect any changes done by user delegate
                    if (!ListenGroupDescriptorsChanges)
                    {
                        DomainDataSource.IsEnabled = false;
                        Utilities.GetDDSGroupDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridGroupItems);
                        DomainDataSource.IsEnabled = true;
                        RefreshControls();
                        return;
                    }
                }
            }

            // Apply and Cancel availability both depend on the source's descriptors, which have
            // just been rewritten.
            if (this.DomainDataSource != null)
            {
                // refresh commands
                applyCmd.CanExecute(null);
                cancelCmd.CanExecute(null);
            }
    
        }

        /// <summary>
        /// Enabled only when the rows differ from the source's descriptors, so pressing Apply again
        /// right after an Apply finds nothing to do and is disabled.
        /// </summary>
        public bool CanApplyFilters(object param)
        {
            if (this.DomainDataSource != null)
                return !Utilities.DDSGroupDescriptorsEqual(this.DomainDataSource, dataGridGroupItems);
            else
                return false;
        }

        // copy back to current - as for initial setup
        public void CancelFilters(object param = null)
        {
            // in case we are changing something between DDS and grid copy
            if (OnCancelButtonBeforeClick != null)
            {
                OnCancelButtonBeforeClick(this, null);
            }

            // copy back whatever was for gridview
            if (this.DomainDataSource != null)
            {
                // Reloads the rows from the source, discarding unapplied edits; the field list is
                // passed as is here, without the collection fallback that RefreshGroupItems uses.
                DomainDataSource.IsEnabled = false;
                Utilities.GetDDSGroupDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridGroupItems);
                DomainDataSource.IsEnabled = true;
            }

            if (OnCancelButtonAfterClick != null)
            {
                // set new values if needed
                changingGroupDescrs = true;
                // Descriptor changes made by the After handler are not applied to the rows one by
                // one; the single RefreshGroupItems call that follows rebuilds them afterward.
                try
                {
                    OnCancelButtonAfterClick(this, null);
                }
                finally
                {
                    changingGroupDescrs = false;
                }
            }

            if (this.DomainDataSource != null)
                RefreshGroupItems();
        }

        /// <summary>
        /// With a source, OnCanCancel decides when it has a handler; otherwise Cancel is enabled
        /// when the source has at least one group descriptor, so zero descriptors disables it even
        /// if unapplied rows exist.
        /// </summary>
        public bool CanCancelFilters(object param)
        {
            if (this.DomainDataSource != null)
            {
                if (this.OnCanCancel != null)
                    return OnCanCancel(this, null);
                else
                    return this.DomainDataSource.GroupDescriptors.Count > 0;
            }
            else
                return false;
        }
    }
}
