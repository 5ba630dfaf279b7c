using System;
using System.Windows.Controls.Data;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace System.Windows.Controls
{
    /// <summary>
    /// This control permits the user to 'partition' 
    /// the data by some property path or Domain Entity column.
    /// e.g. A Product domain entity might be partitioned by a property path of Category.Description.
    /// The cs in this file is  used to support the Silverlight 'Group By...' control on a DataGrid,
    /// for the supporting the client paging & default state data load of the
    /// Visual State Pattern of RIA Services.
    /// </summary>
    [TemplatePart(Name = DATAGROUP_elementButtonClearGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonAddGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonDeleteGroup, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementDataGridColumnGroupPropertyPath, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DATAGROUP_elementDataGridGroup, Type = typeof(DataGrid))]
    [TemplatePart(Name = DATAGROUP_elementButtonCancel, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DATAGROUP_elementButtonApply, Type = typeof(ButtonBase))]
    public class DataGroup : Control
    {
        /// <summary>
        /// This constant is not referenced anywhere in the code shown.
        /// </summary>
        private const int UnspecifiedOrder = 10000;

        /// <summary>button to add a group
        /// </summary>
        private const string DATAGROUP_elementButtonAddGroup = "btnAddGroup";

        /// <summary>
        /// button to delete a group
        /// </summary>
        private const string DATAGROUP_elementButtonDeleteGroup = "btnDeleteGroup";

        /// <summary>
        /// button to clear all groups
        /// </summary>
        private const string DATAGROUP_elementButtonClearGroup = "btnClearGroup";

        /// <summary>
        /// button to apply the grouping
        /// </summary>
        private const string DATAGROUP_elementButtonApply = "btnApply";

        /// <summary>
        /// button to reset the grouping
        /// </summary>
        private const string DATAGROUP_elementButtonCancel = "btnCancel";

        /// <summary>
        /// DataGridColum that represents a property path (as in 'Product.Category.CategoryID') in a DataGrid.
        /// </summary>
        private const string DATAGROUP_elementDataGridColumnGroupPropertyPath = "dgcGroupPropertyPath";

        /// <summary>
        /// Represents the DataGrid that displays the list of groups
        /// </summary>
        private const string DATAGROUP_elementDataGridGroup = "dgGroup";

        /// <summary>
        /// These are the defaults given to the matching dependency properties. They apply until a
        /// non-empty value is set.
        /// </summary>
        private const string DATAGROUP_DefaultButtonAddGroupTooltip = "Add Group";
        private const string DATAGROUP_DefaultButtonDeleteGroupTooltip = "Remove Group";
        private const string DATAGROUP_DefaultButtonClearGroupTooltip = "Clear Group";
        private const string DATAGROUP_DefaultButtonApplyContent = "Apply";
        private const string DATAGROUP_DefaultButtonCancelContent = "Cancel";
        private const string DATAGROUP_DefaultButtonApplyTooltip = "Apply filters";
        private const string DATAGROUP_DefaultButtonCancelTooltip = "Cancel filters";
        private const string DATAGROUP_DefaultDataGridColumnGroupPropertyPath = "Field name";

        #region Dependency Properties
        /// <summary>
        /// Stores the DomainEntityFieldCollection
        /// </summary>
        public static readonly DependencyProperty DomainEntityFieldCollectionProperty =
            DependencyProperty.Register("DomainEntityFieldCollection", typeof(DomainEntityFieldCollection), typeof(DataGroup), new PropertyMetadata(new DomainEntityFieldCollection(), OnDomainEntityFieldCollectionPropertyChanged));

        /// <summary>
        /// Tooltip on the add DataGridGroup button.
        /// </summary>
        public static readonly DependencyProperty ButtonAddGroupTooltipProperty =
            DependencyProperty.Register("ButtonAddGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonAddGroupTooltip, OnButtonAddGroupTooltipPropertyChanged));

        /// <summary>
        /// Tooltip on the delete DataGridGroup button.
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteGroupTooltipProperty =
            DependencyProperty.Register("ButtonDeleteGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonDeleteGroupTooltip, OnButtonDeleteGroupTooltipPropertyChanged));

        /// <summary>
        /// Tooltip on the clear DataGridGroup button.
        /// </summary>
        public static readonly DependencyProperty ButtonClearGroupTooltipProperty =
            DependencyProperty.Register("ButtonClearGroupTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonClearGroupTooltip, OnButtonClearGroupTooltipPropertyChanged));

        /// <summary>
        /// Displayed on the Apply button.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        /// <summary>
        /// Displayed on the Cancel button.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        /// <summary>
        /// Tooltip on the Apply button.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

        /// <summary>
        /// Tooltip on the Cancel button.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        /// <summary>
        /// The referenced DomainDataSource, for which this control was defined.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataGroup), new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        /// <summary>
        /// The Header property for the group 'PropertyPath' column.
        /// </summary>
        public static readonly DependencyProperty GroupPropertyPathHeaderProperty =
            DependencyProperty.Register("GroupPropertyPathHeader", typeof(string), typeof(DataGroup), new PropertyMetadata(DATAGROUP_DefaultDataGridColumnGroupPropertyPath, OnGroupPropertyPathHeaderPropertyChanged));

        /// <summary>
        /// Use this header string to display filter column which are should be excluded in this control
        /// include/exclude list is a comma seperated list of PropertyPaths
        /// E.G "Gross UnitPrice"
        /// First checks to see if there is an INCLUDE filter, which if present overrides any EXCLUDE filter
        /// </summary>
        public static readonly DependencyProperty ExcludeFieldListProperty =
            DependencyProperty.Register("ExcludeFieldList", typeof(string), typeof(DataGroup), new PropertyMetadata(string.Empty, OnExcludeFieldListPropertyChanged));

        /// <summary>
        /// Use this header string to display filter column which are should be included in this control.
        /// include/exclude list is a comma seperated list of PropertyPaths
        /// E.G "Gross UnitPrice"
        /// First checks to see if there is an INCLUDE filter, which if present overrides any EXCLUDE filter
        /// </summary>
        public static readonly DependencyProperty IncludeFieldListProperty =
            DependencyProperty.Register("IncludeFieldList", typeof(string), typeof(DataGroup), new PropertyMetadata(string.Empty, OnIncludeFieldListPropertyChanged));

        /// <summary>
        /// Called when the DomainEntityFieldCollection property changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Every property-changed callback here starts with the same guard. The callback is
            // static, so it checks that the sender is a DataGroup before using it.
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;
            // This assigns the value the property already holds. The dependency property system
            // raises no change for an equal value, so this does not call back into itself.
            dataGroup.DomainEntityFieldCollection = e.NewValue as DomainEntityFieldCollection;
        }

        /// <summary>
        /// Called when the ButtonAddGroupTooltipProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonAddGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            // If this runs before OnApplyTemplate, the button is still null and the new text is
            // only stored. OnApplyTemplate reads the stored value and applies it later.
            string tooltip = e.NewValue as string;
            // A null or empty tooltip is ignored, so the button keeps its previous tooltip.
            if (dataGroup.btnAddGroup != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(dataGroup.btnAddGroup, tooltip);
            }
        }

        /// <summary>
        /// Called when the ButtonDeleteGroupTooltipProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonDeleteGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string tooltip = e.NewValue as string;
            if (dataGroup.btnDeleteGroup != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(dataGroup.btnDeleteGroup, tooltip);
            }
        }

        /// <summary>
        /// Called when the ButtonClearGroupToolTipProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonClearGroupTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string tooltip = e.NewValue as string;
            if (dataGroup.btnClearGroup != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(dataGroup.btnClearGroup, tooltip);
            }
        }

        /// <summary>
        /// Called when the ButtonApplyContent changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string content = e.NewValue as string;
            // The string here is used as button content, not as a tooltip. Null or empty values
            // are skipped, just as they are for tooltips.
            if (dataGroup.btnApply != null && !string.IsNullOrEmpty(content))
            {
                dataGroup.btnApply.Content = content;
            }
        }

        /// <summary>
        /// Called when the ButtonCancelContentProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string content = e.NewValue as string;
            // The same rule as for Apply applies here: a null or empty string leaves the Cancel
            // button's current content unchanged.
            if (dataGroup.btnCancel != null && !string.IsNullOrEmpty(content))
            {
                dataGroup.btnCancel.Content = content;
            }
        }

        /// <summary>
        /// Called when the ButtonApplyTooltipProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string tooltip = e.NewValue as string;
            if (dataGroup.btnApply != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(dataGroup.btnApply, tooltip);
            }
        }

        /// <summary>
        /// Called when the ButtonCancelToolTipProperty changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string tooltip = e.NewValue as string;
            if (dataGroup.btnCancel != null && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetToolTip(dataGroup.btnCancel, tooltip);
            }
        }

        /// <summary>
        /// Called when the OnDomainDataSourcePropertyChanged changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A new DomainDataSource replaces the working group list with a copy of its current
            // group descriptors. Any group edits that have not been applied are discarded.
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            // once we have DDS then we can populate DataGridGroupItem from DDS; the collection's
            // list is used while the source has nothing loaded to build the field list from
            Utilities.GetDDSGroupDescriptorsCopy(dataGroup.DomainDataSource, dataGroup.ListOfDomainEntityFields.Count > 0 ? dataGroup.ListOfDomainEntityFields : dataGroup.DomainEntityFieldCollection.ToList(), dataGroup.dataGridGroupItems);
            // The grid is refreshed so that it shows the reloaded list. Before the template is
            // applied, dgGroup is still null at this point.
            Utilities.DataGridRefreshItemsSource(dataGroup.dgGroup, dataGroup.dataGridGroupItems);
        }

        /// <summary>
        /// Called when the OnGroupPropertyPathHeaderPropertyChanged changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnGroupPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;

            string propertyPathHeader = e.NewValue as string;
            // The column header only changes when the column exists and the new text is non-empty.
            // Otherwise OnApplyTemplate applies the stored value later.
            if (dataGroup.dgcGroupPropertyPath != null && !string.IsNullOrEmpty(propertyPathHeader))
            {
                dataGroup.dgcGroupPropertyPath.Header = propertyPathHeader;
            }
        }

        /// <summary>
        /// Called when the OnExcludeFieldListPropertyChanged changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnExcludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;
            // This assigns the value the property already holds. The cached field list is not
            // rebuilt from it.
            dataGroup.ExcludeFieldList = e.NewValue as string;
        }

        /// <summary>
        /// Called when the OnIncludeFieldListPropertyChanged changed event.
        /// </summary>
        /// <param name="d">The dependency object source</param>
        /// <param name="e">What changed, expressed as d property changed args.</param>
        private static void OnIncludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGroup dataGroup = d as DataGroup;
            if (null == dataGroup) return;
            dataGroup.IncludeFieldList = e.NewValue as string;
        }
        #endregion

        #region Instance Properties and Methods

        #region Virtualize visual state members
        List<DataGridGroupItem> dataGridGroupItems { get; set; }

        /// <summary>
        /// Holds the list of domain entity fields for use in group comboboxes.
        /// </summary>
        List<DomainEntityField> listOfDomainEntityFields { get; set; }
        #endregion

        #region Visual state memory members (for 'template parts' or children)
        ButtonBase btnAddGroup { get; set; }
        ButtonBase btnDeleteGroup { get; set; }
        ButtonBase btnClearGroup { get; set; }
        ButtonBase btnApply { get; set; }
        ButtonBase btnCancel { get; set; }
        DataGrid dgGroup { get; set; }
        DataGridColumn dgcGroupPropertyPath { get; set; }
        #endregion

        #region Public Instance Properties
        /// <summary>
        /// Gets or sets the collection of domain entity fields.
        /// </summary>
        public DomainEntityFieldCollection DomainEntityFieldCollection
        {
            get
            {
                return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection;
            }
            set
            {
                SetValue(DomainEntityFieldCollectionProperty, value);
            }
        }

        /// <summary>
        /// Used to initialize the combobox.ItemsSource.  If the developer supplied an explict
        /// DomainDataSource.DomainEntityFieldCollection then that is used.
        /// Otherwise the DomainDataSource.QueryResult is dumped down to a basic list of DomainEntityField's
        /// NOTE: we depend on the QueryResult reflecting a changes that are applied to the DDS by the
        /// user (via the FilterDescriptors).
        /// NOTE: The list is lazy initialized because the DDS is not avail at C-tor time
        /// NOTE: the DDS.DomainClientType does not allow for introspection
        /// </summary>
        public List<DomainEntityField> ListOfDomainEntityFields
        {
            get
            {
                if (null == listOfDomainEntityFields || listOfDomainEntityFields.Count == 0)
                {
                    // The list is built on first read, and again while it is empty, from the
                    // DomainDataSource, the include and exclude lists and the field collection.
                    // Once it holds fields it is never rebuilt. Set those inputs before a loaded
                    // DomainDataSource is assigned, the first combo box edit or the first Add click.
                    listOfDomainEntityFields = Utilities.GetListOfDomainEntityFields(DomainDataSource, Utilities.ParseStringAsListOfString(IncludeFieldList), Utilities.ParseStringAsListOfString(ExcludeFieldList), DomainEntityFieldCollection);
                }
                return listOfDomainEntityFields;
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip on the add DataGridGroup button.
        /// </summary>
        public string ButtonAddGroupTooltip
        {
            get
            {
                return GetValue(ButtonAddGroupTooltipProperty) as string;
            }
            set
            {
                // A null or empty value is ignored, so the property keeps its previous or default
                // value. The same rule holds for every text setter below.
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(ButtonAddGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip on the delete DataGridGroup button.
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
                    this.SetValue(ButtonDeleteGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip on the clear DataGridGroup button.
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
                    this.SetValue(ButtonClearGroupTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip on the Apply button.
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
                    this.SetValue(ButtonApplyTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Tooltip on the Cancel button.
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
                    this.SetValue(ButtonCancelTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Content of the Apply button.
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
                    this.SetValue(ButtonApplyContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the content of the Cancel button.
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
                    this.SetValue(ButtonCancelContentProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference to the outer DomainDataSource, to which this control applies to.
        /// This should be bound to instead of set directly as it will likely need to be set more than once.
        /// </summary>
        public DomainDataSource DomainDataSource
        {
            get
            {
                return GetValue(DomainDataSourceProperty) as DomainDataSource;
            }
            set
            {
                SetValue(DomainDataSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Header property for the group 'PropertyPath' column.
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
                    this.SetValue(GroupPropertyPathHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Use this header string to display filter column which are should be excluded in this control
        /// include/exclude list is a comma seperated list of PropertyPaths
        /// E.G "Gross UnitPrice"
        /// First checks to see if there is an INCLUDE filter, which if present overrides any EXCLUDE filter
        /// </summary>
        public string ExcludeFieldList
        {
            get
            {
                // This getter uses a direct cast because the default is string.Empty, not null.
                return (string)(GetValue(ExcludeFieldListProperty));
            }
            set
            {
                this.SetValue(ExcludeFieldListProperty, value);
            }
        }

        /// <summary>
        /// Use this header string to display filter column which are should be included in this control.
        /// include/exclude list is a comma seperated list of PropertyPaths
        /// E.G "Gross UnitPrice"
        /// First checks to see if there is an INCLUDE filter, which if present overrides any EXCLUDE filter
        /// </summary>
        public string IncludeFieldList
        {
            get
            {
                return (string)(GetValue(IncludeFieldListProperty));
            }
            set
            {
                this.SetValue(IncludeFieldListProperty, value);
            }
        }
        #endregion
   
        /// <summary>
        /// Constructor which sets all the items to their default settings.
        /// </summary>
        public DataGroup()
        {
            // This tells the framework to look up the default style, and with it the template,
            // keyed by DataGroup.
            this.DefaultStyleKey = typeof(DataGroup);
            // The working list of group rows is created here. It is edited by the buttons and only
            // copied to the DomainDataSource on Apply.
            this.dataGridGroupItems = new List<DataGridGroupItem>();
            // Each control gets a field collection of its own instead of the metadata's shared default.
            this.SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Called when the Visual State Pattern template is applied to the RIA Services
        /// visual presentation layer which uses graphical controls supplied either by
        /// the .NET framework or developers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template can be applied more than once. The handler is removed from the old part
            // first, so a reused element never gets two Click handlers.
            if (btnAddGroup != null)
            {
                btnAddGroup.Click -= OnButtonAddGroupClick;
            }
            // A template part that is missing or of the wrong type becomes null, and its feature
            // is then left out without an error.
            btnAddGroup = GetTemplateChild(DATAGROUP_elementButtonAddGroup) as ButtonBase;
            if (btnAddGroup != null)
            {
                btnAddGroup.Click += OnButtonAddGroupClick;
                // This pushes the current property value onto the new part, because the change
                // callbacks skip parts that did not exist yet.
                ToolTipService.SetToolTip(btnAddGroup, ButtonAddGroupTooltip);
            }

            if (btnDeleteGroup != null)
            {
                btnDeleteGroup.Click -= OnButtonDeleteGroupClick;
            }
            btnDeleteGroup = GetTemplateChild(DATAGROUP_elementButtonDeleteGroup) as ButtonBase;
            if (btnDeleteGroup != null)
            {
                btnDeleteGroup.Click += OnButtonDeleteGroupClick;
                ToolTipService.SetToolTip(btnDeleteGroup, ButtonDeleteGroupTooltip);
            }

            if (btnClearGroup != null)
            {
                btnClearGroup.Click -= OnButtonClearGroupClick;
            }
            btnClearGroup = GetTemplateChild(DATAGROUP_elementButtonClearGroup) as ButtonBase;
            if (btnClearGroup != null)
            {
                btnClearGroup.Click += OnButtonClearGroupClick;
                ToolTipService.SetToolTip(btnClearGroup, ButtonClearGroupTooltip);
            }

            if (btnApply != null)
            {
                btnApply.Click -= OnButtonApplyClick;
            }
            btnApply = GetTemplateChild(DATAGROUP_elementButtonApply) as ButtonBase;
            if (btnApply != null)
            {
                btnApply.Click += OnButtonApplyClick;
                // Content is set from the property here because the change callback cannot reach
                // the button before the template exists.
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }

            if (btnCancel != null)
            {
                btnCancel.Click -= OnButtonCancelClick;
            }
            btnCancel = GetTemplateChild(DATAGROUP_elementButtonCancel) as ButtonBase;
            if (btnCancel != null)
            {
                btnCancel.Click += OnButtonCancelClick;
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }

            // The column has no event handler, so it is simply looked up again with no unhooking.
            dgcGroupPropertyPath = GetTemplateChild(DATAGROUP_elementDataGridColumnGroupPropertyPath) as DataGridColumn;
            if (dgcGroupPropertyPath != null)
            {
                dgcGroupPropertyPath.Header = this.GroupPropertyPathHeader;
            }

            // The edit handler is unhooked from the old grid for the same reason the buttons are,
            // so a second template pass does not hook it twice.
            if (dgGroup != null)
            {
                dgGroup.PreparingCellForEdit -= OnDataGridGroupPreparingCellForEdit;
            }
            dgGroup = GetTemplateChild(DATAGROUP_elementDataGridGroup) as DataGrid;
            if (dgGroup != null)
            {
                // The grid shows whatever group rows already exist, for example rows loaded from a
                // DomainDataSource set earlier.
                Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
                dgGroup.PreparingCellForEdit += OnDataGridGroupPreparingCellForEdit;
            }
        }

        /// <summary>
        /// Occurs when the add button is clicked and this control adds to DataGrid ItemsSource.
        /// </summary>
        /// <param name="sender">object that triggered this event - usually a button.</param>
        /// <param name="e">any string supplied by the developer for additional info</param>
        void OnButtonAddGroupClick(object sender, RoutedEventArgs e)
        {
            AddGroupItem();
        }

        /// <summary>
        /// Occurs when the delete button is clicked and this control removes the selected DataGrid ItemsSource.
        /// </summary>
        /// <param name="sender">object that triggered this event - usually a button.</param>
        /// <param name="e">any string supplied by the developer for additional info</param>
        void OnButtonDeleteGroupClick(object sender, RoutedEventArgs e)
        {
            DeleteGroupItem();
        }

        /// <summary>
        /// Occurs when the clear button is clicked and this control clears the DataGrid ItemsSource
        /// </summary>
        /// <param name="sender">object that triggered this event - usually a button.</param>
        /// <param name="e">any string supplied by the developer for additional info</param>
        void OnButtonClearGroupClick(object sender, RoutedEventArgs e)
        {
            ClearGroupItem();
        }

        /// <summary>
        /// Occurs when the apply button is clicked and this control applies the current set of
        /// group edits to the DataSource.
        /// </summary>
        /// <param name="sender">object that triggered this event - usually a button.</param>
        /// <param name="e">any string supplied by the developer for additional info</param>
        void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        /// <summary>
        /// Occurs when the cancel button is clicked and this control cancels the current set of
        /// edited groups and restores the grouping information for the DDS.
        /// </summary>
        /// <param name="sender">object that triggered this event - usually a button.</param>
        /// <param name="e">any string supplied by the developer for additional info</param>
        void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            CancelFilters();
        }

        /// <summary>
        /// Occurs when a cell in the group DataGrid enters edit mode.
        /// </summary>
        /// <param name="sender">Type defined elsewhere, usually callback button</param>
        /// <param name="e">Any additional routed event args.</param>
        void OnDataGridGroupPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // The choice of column depends on its display position, not its name. If the property
            // path column moves away from index 0, it loses the combo box setup.
            switch (e.Column.DisplayIndex)
            {
                case 0:   //  Group editing
                    // The type check is exact, so a subclass of ComboBox is not configured here.
                    if (e.EditingElement.GetType() != typeof(System.Windows.Controls.ComboBox)) { return; }
                    ComboBox cbPropertyPath = e.EditingElement as ComboBox;
                    if (cbPropertyPath == null) { return; }
                    // The handler is detached while ItemsSource and SelectedItem are set.
                    // Otherwise setting them in code would fire SelectionChanged and write back
                    // into the row.
                    cbPropertyPath.SelectionChanged -= OnGroupPropertyPathComboBoxSelectionChanged;   // make sure event not added twice
                    cbPropertyPath.DisplayMemberPath = "DisplayName";
                    // The items come from the cached field list, so they match the fields that Add
                    // uses for new rows.
                    cbPropertyPath.ItemsSource = ListOfDomainEntityFields;

                    // select item in cell
                    var dgSelectedItem = dgGroup.SelectedItem as DataGridGroupItem;
                    if (dgGroup.SelectedItem != null)
                    {
                        // The match is made on PropertyPath. If the row's path is not in the list,
                        // no item is selected.
                        cbPropertyPath.SelectedItem = ListOfDomainEntityFields.FirstOrDefault(r => r.PropertyPath == dgSelectedItem.GroupDescriptor.PropertyPath);
                    }
                    // The handler is reattached only after the initial selection is set, so only
                    // user choices change the row.
                    cbPropertyPath.SelectionChanged += OnGroupPropertyPathComboBoxSelectionChanged;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Occurs when the group ComboBox items is changed in the DataGridTemplate column 0.
        /// </summary>
        /// <param name="sender">Type defined elsewhere, usually callback button</param>
        /// <param name="e">Any additional routed event args.</param>
        void OnGroupPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DomainEntityField field = (sender as ComboBox).SelectedItem as DomainEntityField;
            // Nothing is written while there are no rows, no selected row, or the selection is not
            // a DomainEntityField.
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0 || dgGroup.SelectedItem == null || field == null)
            {
                return;
            }
            DataGridGroupItem dataGridItem = dgGroup.SelectedItem as DataGridGroupItem;
            // This changes the descriptor of the working row only. The DomainDataSource sees the
            // change when Apply copies the rows.
            dataGridItem.GroupDescriptor.PropertyPath = field.PropertyPath;
        }

        /// <summary>
        /// adds another group and resets DataGrid.
        /// </summary>
        /// <returns>whether or not the add was successful.</returns>
        bool AddGroupItem()
        {
            // A row cannot be added without at least one selectable field, because each new row
            // needs a starting path.
            if (dataGridGroupItems == null || ListOfDomainEntityFields == null || ListOfDomainEntityFields.Count == 0)
            {
                return false;
            }

            // A new row always starts grouped by the first field in the list. For example, with
            // fields Category.Description and Name, a new row groups by Category.Description.
            dataGridGroupItems.Add(new DataGridGroupItem(ListOfDomainEntityFields) { GroupDescriptor = new GroupDescriptor(ListOfDomainEntityFields[0].PropertyPath) });
            // The grid is refreshed so it shows the changed list. The same refresh follows Delete
            // and Clear.
            Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
            return true;
        }

        /// <summary>
        /// deleteds the selected group and resets DataGrid.
        /// </summary>
        /// <returns>whether or not the delete was successful.</returns>
        bool DeleteGroupItem()
        {
            // Delete returns false without changes when there are no rows or no row is selected.
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0 || dgGroup.SelectedItem == null)
            {
                return false;
            }

            // Only the selected row is removed. The DomainDataSource keeps its grouping until
            // Apply.
            dataGridGroupItems.Remove((DataGridGroupItem)dgGroup.SelectedItem);
            Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
            return true;
        }

        /// <summary>
        /// empties group item collection and resets DataGrid.
        /// </summary>
        /// <returns>whether or not the clear was successful.</returns>
        bool ClearGroupItem()
        {
            // Clear returns false on an already empty list, so the grid is not refreshed for
            // nothing.
            if (dataGridGroupItems == null || dataGridGroupItems.Count == 0)
            {
                return false;
            }

            // remove each item from the group item collection
            while (dataGridGroupItems.Count > 0)
            {
                // The list is emptied in place rather than replaced, so the same instance stays
                // the grid's source and the Cancel reload target.
                dataGridGroupItems.RemoveAt(0);
            }

            Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
            return true;
        }

        /// <summary>
        /// Changes made and valid items in the DataGrid are applied to the DataSource.
        /// </summary>
        void ApplyFilters()
        {
            // disable the DDS while its group descriptors are replaced
            DomainDataSource.IsEnabled = false;
            // The DomainDataSource takes a copy of the working rows, not the rows themselves.
            // Later edits in the grid do not reach it until Apply is clicked again.
            Utilities.SetToDDSGroupDescriptorsCopy(this.DomainDataSource, dataGridGroupItems);
            // The source is enabled again only after all descriptors are in place, so it acts on
            // the complete grouping.
            DomainDataSource.IsEnabled = true;
        }

        /// <summary>
        /// Changes the grouping parameters back and empties the user edits to match the DDS's current state.
        /// </summary>
        void CancelFilters()
        {
            // disable the DDS while the group items are reloaded from it
            DomainDataSource.IsEnabled = false;
            // The working rows are rebuilt from the DomainDataSource's current descriptors, which
            // drops all unapplied edits.
            Utilities.GetDDSGroupDescriptorsCopy(this.DomainDataSource, ListOfDomainEntityFields, dataGridGroupItems);
            Utilities.DataGridRefreshItemsSource(dgGroup, dataGridGroupItems);
            DomainDataSource.IsEnabled = true;
        }
        #endregion
    }
}
