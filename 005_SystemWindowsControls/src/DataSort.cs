/*
 * Lets a user build a list of sort rules in a templated data grid and then push them into a
 * DomainDataSource's sort descriptors. Assigning DomainDataSource copies its current descriptors
 * into the private dataGridSortItems list. Every button handler edits that one list and then
 * rebinds it to the grid. OnApplyTemplate finds the named buttons, columns and grid and wires
 * their events. While a cell is edited, its combo box is filled from the cached field list or
 * direction names, and its selection writes straight into the selected row's SortDescriptor.
 * Nothing reaches the data source until Apply copies the list into it, and Cancel discards the
 * edits by reloading the list from the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    // Template parts
    [TemplatePart(Name = DataSort.DATASORT_elementButtonAddSort, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataSort.DATASORT_elementButtonDeleteSort, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataSort.DATASORT_elementButtonClearSort, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataSort.DATASORT_elementButtonApply, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataSort.DATASORT_elementButtonCancel, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataSort.DATASORT_elementDataGridColumnSortPropertyPath, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataSort.DATASORT_elementDataGridColumnSortDirection, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataSort.DATASORT_elementDataGridSort, Type = typeof(DataGrid))]
    public class DataSort : Control
    {
        #region Properties

        /// <summary>
        /// Identifies the DomainEntityFieldCollection dependency property.
        /// </summary>
        public static readonly DependencyProperty DomainEntityFieldCollectionProperty =
            DependencyProperty.Register(
                "DomainEntityFieldCollection", 
                typeof(DomainEntityFieldCollection), 
                typeof(DataSort), 
                new PropertyMetadata(new DomainEntityFieldCollection(),
                    new PropertyChangedCallback(OnDomainEntityFieldCollectionPropertyChanged)));

        /// <summary>
        /// Identifies the SortDirectionLocalizationCollection dependency property.
        /// </summary>
        public static readonly DependencyProperty SortDirectionLocalizationCollectionProperty =
            DependencyProperty.Register(
                "SortDirectionLocalizationCollection",
                typeof(SortDirectionLocalizationCollection),
                typeof(DataSort),
                new PropertyMetadata(
                    new PropertyChangedCallback(OnSortDirectionLocalizationCollectionPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonAddSortTooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonAddSortTooltipProperty =
            DependencyProperty.Register(
                "ButtonAddSortTooltip",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonAddSortTooltip,
                    new PropertyChangedCallback(OnButtonAddSortTooltipPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonDeleteSortTooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteSortTooltipProperty =
            DependencyProperty.Register(
                "ButtonDeleteSortTooltip",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonDeleteSortTooltip,
                    new PropertyChangedCallback(OnButtonDeleteSortTooltipPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonClearSortTooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonClearSortTooltipProperty =
            DependencyProperty.Register(
                "ButtonClearSortTooltip",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonClearSortTooltip,
                    new PropertyChangedCallback(OnButtonClearSortTooltipPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonApplyContent dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register(
                "ButtonApplyContent",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonApplyContent,
                    new PropertyChangedCallback(OnButtonApplyContentPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonCancelContent dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register(
                "ButtonCancelContent",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonCancelContent,
                    new PropertyChangedCallback(OnButtonCancelContentPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonApplyTooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register(
                "ButtonApplyTooltip",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonApplyTooltip,
                    new PropertyChangedCallback(OnButtonApplyTooltipPropertyChanged)));

        /// <summary>
        /// Identifies the ButtonCancelTooltip dependency property.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register(
                "ButtonCancelTooltip",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultButtonCancelTooltip,
                    new PropertyChangedCallback(OnButtonCancelTooltipPropertyChanged)));

        /// <summary>
        /// Identifies the DomainDataSource dependency property.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register(
                "DomainDataSource",
                typeof(DomainDataSource),
                typeof(DataSort),
                new PropertyMetadata(
                    new PropertyChangedCallback(OnDomainDataSourcePropertyChanged)));

        /// <summary>
        /// Identifies the SortPropertyPathHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty SortPropertyPathHeaderProperty =
            DependencyProperty.Register(
                "SortPropertyPathHeader",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultDataGridColumnSortPropertyPath,
                    new PropertyChangedCallback(OnSortPropertyPathHeaderPropertyChanged)));

        /// <summary>
        /// Identifies the SortDirectionHeader dependency property.
        /// </summary>
        public static readonly DependencyProperty SortDirectionHeaderProperty =
            DependencyProperty.Register(
                "SortDirectionHeader",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    DATASORT_DefaultDataGridColumnSortDirection,
                    new PropertyChangedCallback(OnSortDirectionHeaderPropertyChanged)));

        /// <summary>
        /// Identifies the ExcludeFieldList dependency property.
        /// </summary>
        public static readonly DependencyProperty ExcludeFieldListProperty =
            DependencyProperty.Register(
                "ExcludeFieldList",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    string.Empty,
                    new PropertyChangedCallback(OnExcludeFieldListPropertyChanged)));

        /// <summary>
        /// Identifies the IncludeFieldList dependency property.
        /// </summary>
        public static readonly DependencyProperty IncludeFieldListProperty =
            DependencyProperty.Register(
                "IncludeFieldList",
                typeof(string),
                typeof(DataSort),
                new PropertyMetadata(
                    string.Empty,
                    new PropertyChangedCallback(OnIncludeFieldListPropertyChanged)));

        /// <summary>
        /// Dependency property changed callback for DomainEntityFieldCollection.
        /// </summary>
        private static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callbacks are static and shared by every instance, so the changed control is
            // recovered from d, and an owner that is not a DataSort is ignored.
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // Passes the incoming value back through the CLR property. Because it equals the value
            // just stored, the callback is not raised again.
            ds.DomainEntityFieldCollection = e.NewValue as DomainEntityFieldCollection;
        }

        /// <summary>
        /// Dependency property changed callback for SortDirectionLocalizationCollection.
        /// </summary>
        private static void OnSortDirectionLocalizationCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // A collection assigned here is used for later direction conversions.
            // ListOfSortDirectionNames keeps the names it built on its first read.
            ds.SortDirectionLocalizationCollection = e.NewValue as SortDirectionLocalizationCollection;
        }

        /// <summary>
        /// Dependency property changed callback for ButtonAddSortTooltip.
        /// </summary>
        private static void OnButtonAddSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // A value that is not a string becomes null here and is skipped by the check below.
            string newValue = e.NewValue as string;

            // Bindings and direct SetValue calls bypass the CLR setter's guard, so empty text is
            // filtered again here. Before the template is applied btnAddSort is null, so the value
            // is only stored, and OnApplyTemplate applies it later.
            if (ds.btnAddSort != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ds.btnAddSort, newValue);
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonDeleteSortTooltip.
        /// </summary>
        private static void OnButtonDeleteSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            // Same pattern as the add-sort tooltip: nothing is applied until the button part
            // exists, and empty text is skipped.
            if (ds.btnDeleteSort != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ds.btnDeleteSort, newValue);
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonClearSortTooltip.
        /// </summary>
        private static void OnButtonClearSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            if (ds.btnClearSort != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ds.btnClearSort, newValue);
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonApplyContent.
        /// </summary>
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            if (ds.btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                // Replaces the button's content with the text, so any content the template gave
                // the button is overwritten.
                ds.btnApply.Content = newValue;
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonCancelContent.
        /// </summary>
        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            if (ds.btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                // Works like the Apply content callback, but for the Cancel button.
                ds.btnCancel.Content = newValue;
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonApplyTooltip.
        /// </summary>
        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            if (ds.btnApply != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ds.btnApply, newValue);
            }
        }

        /// <summary>
        /// Dependency property changed callback for ButtonCancelTooltip.
        /// </summary>
        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            if (ds.btnCancel != null && !string.IsNullOrEmpty(newValue))
            {
                ToolTipService.SetToolTip(ds.btnCancel, newValue);
            }
        }

        /// <summary>
        /// Dependency property changed callback for DomainDataSource.
        /// </summary>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // Replacing the data source reloads the rows from its current sort descriptors, so the
            // editor starts from whatever sort the source already has; this runs even before a
            // template is applied, when dgSort is still null. The collection's list is used while
            // the source has nothing loaded to build ListOfDomainEntityFields from.
            Data.Utilities.GetDDSSortDescriptorsCopy(ds.DomainDataSource, ds.ListOfDomainEntityFields.Count > 0 ? ds.ListOfDomainEntityFields : ds.DomainEntityFieldCollection.ToList(), ds.dataGridSortItems);
            // Rebinds the grid to the reloaded list. The list instance is never replaced, so a
            // grid found later in OnApplyTemplate binds the same rows.
            Data.Utilities.DataGridRefreshItemsSource(ds.dgSort, ds.dataGridSortItems);
        }

        /// <summary>
        /// Dependency property changed callback for SortPropertyPathHeader.
        /// </summary>
        private static void OnSortPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            // The header changes only once the column part exists. Until then OnApplyTemplate sets
            // it from the stored value.
            if (ds.dgcSortPropertyPath != null && !string.IsNullOrEmpty(newValue))
            {
                ds.dgcSortPropertyPath.Header = newValue;
            }
        }

        /// <summary>
        /// Dependency property changed callback for SortDirectionHeader.
        /// </summary>
        private static void OnSortDirectionHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            string newValue = e.NewValue as string;

            // Works like the property-path header callback, but for the direction column.
            if (ds.dgcSortDirection != null && !string.IsNullOrEmpty(newValue))
            {
                ds.dgcSortDirection.Header = newValue;
            }
        }

        /// <summary>
        /// Dependency property changed callback for ExcludeFieldList.
        /// </summary>
        private static void OnExcludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // Only stores the string. It is parsed by ParseStringAsListOfString the next time the
            // field list is built.
            ds.ExcludeFieldList = e.NewValue as string;
        }

        /// <summary>
        /// Dependency property changed callback for IncludeFieldList.
        /// </summary>
        private static void OnIncludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort ds = d as DataSort;

            if (ds == null)
                return;

            // Like ExcludeFieldList, the value matters only when ListOfDomainEntityFields is next
            // built.
            ds.IncludeFieldList = e.NewValue as string;
        }

        /// <summary>
        /// A collection of localized names for the sort directions.
        /// </summary>
        public SortDirectionLocalizationCollection SortDirectionLocalizationCollection
        {
            // No default is registered, so this reads null until a collection is assigned. That
            // null is then passed to the direction conversions.
            get { return GetValue(SortDirectionLocalizationCollectionProperty) as SortDirectionLocalizationCollection; }
            set { SetValue(SortDirectionLocalizationCollectionProperty, value); }
        }

        /// <summary>
        /// A collection of custom domain entity fields to override the standard ones, so custom displaynames and friendly propertypath names could be set in the grid.
        /// </summary>
        public DomainEntityFieldCollection DomainEntityFieldCollection
        {
            // Starts as the per-instance collection set in the constructor. The DomainDataSource
            // callback reads its items through ToList.
            get { return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection; }
            set { SetValue(DomainEntityFieldCollectionProperty, value); }
        }

        /// <summary>
        /// The working set of sort rows shown in dgSort. It is created once in the constructor and
        /// only changed in place, so the grid, the data-source callbacks and the buttons all share
        /// one list.
        /// </summary>
        private List<DataGridSortItem> dataGridSortItems
        { 
        get; 
        set; }

        /// <summary>
        /// Backing cache for ListOfDomainEntityFields. A null or empty cache counts as not built.
        /// </summary>
        private List<DomainEntityField> listOfDomainEntityFields { get; set; }
        /// <summary>
        /// Contains the list of domain entity fields available for sorting.
        /// </summary>
        public List<DomainEntityField> ListOfDomainEntityFields
        {
            get
            {
                // An empty result is not kept. With no loaded source and no custom fields, every
                // read calls GetListOfDomainEntityFields again and reparses both field-list
                // strings.
                if (listOfDomainEntityFields == null || listOfDomainEntityFields.Count == 0)
                {
                    // Built again while it is empty, then cached, so later changes to
                    // DomainDataSource, IncludeFieldList, ExcludeFieldList or
                    // DomainEntityFieldCollection do not alter the fields offered in the editor
                    // combo box. Assigning a loaded DomainDataSource reads it.
                    listOfDomainEntityFields = Data.Utilities.GetListOfDomainEntityFields(DomainDataSource, Data.Utilities.ParseStringAsListOfString(IncludeFieldList), Data.Utilities.ParseStringAsListOfString(ExcludeFieldList), DomainEntityFieldCollection);
                }
            
                return listOfDomainEntityFields;
            }
        }
        
        /// <summary>
        /// Backing cache for ListOfSortDirectionNames. Unlike the field cache, an empty list counts
        /// as built.
        /// </summary>
        private IList<string> listOfSortDirectionNames { get; set; }
        /// <summary>
        /// Contains the list of sort direction names.
        /// </summary>
        public IList<string> ListOfSortDirectionNames
        {
            get
            {
                // Built on the first read, even if SortDirectionLocalizationCollection is still
                // null at that point. A collection assigned afterwards does not change these
                // names, though it is still passed to the conversions that turn names back into
                // directions.
                if (listOfSortDirectionNames == null)
                {
                    listOfSortDirectionNames = Data.Utilities.GetListOfSortDirectionNames(SortDirectionLocalizationCollection);
                }
            
                return listOfSortDirectionNames;
            }
        }

        /// <summary>
        /// Gets or sets the ButtonAddSortTooltip
        /// </summary>
        public string ButtonAddSortTooltip
        {
            get { return GetValue(ButtonAddSortTooltipProperty) as string; }
            set
            {
                // Null or empty assignments are dropped, so the property keeps its previous text,
                // which starts as the default constant. The same guard appears in every text
                // setter below.
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonAddSortTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ButtonDeleteSortTooltip
        /// </summary>
        public string ButtonDeleteSortTooltip
        {
            get { return GetValue(ButtonDeleteSortTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonDeleteSortTooltipProperty, value);                    
                }
            }
        }
        /// <summary>
        /// Gets or sets the ButtonClearSortTooltip
        /// </summary>
        public string ButtonClearSortTooltip
        {
            get { return GetValue(ButtonClearSortTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonClearSortTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Button Apply Tooltip
        /// </summary>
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

        /// <summary>
        /// Gets or sets the Button Cancel Tooltip
        /// </summary>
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

        /// <summary>
        /// Gets or sets the Button Apply Content
        /// </summary>
        public string ButtonApplyContent
        {
            // Reads back the stored text, which is the default "Apply" until a non-empty value is
            // set.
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
        /// Gets or sets the Button Cancel content
        /// </summary>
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

        /// <summary>
        /// Gets or sets the DomainDataSource
        /// </summary>
        public DomainDataSource DomainDataSource
        {
            // Has no guard. Each new source runs OnDomainDataSourcePropertyChanged, which replaces
            // the editor's rows with that source's current sort.
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set { SetValue(DomainDataSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SortPropertyPathHeader
        /// </summary>
        public string SortPropertyPathHeader
        {
            get { return GetValue(SortPropertyPathHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(SortPropertyPathHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the SortDirectionHeader
        /// </summary>
        public string SortDirectionHeader
        {
            get { return GetValue(SortDirectionHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(SortDirectionHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the fields to exclude from the list of available domain entity fields for sorting. 
        /// </summary>
        public string ExcludeFieldList
        {
            // The raw text is kept as given. Include and exclude lists are parsed only when the
            // field list is built.
            get { return (string)GetValue(ExcludeFieldListProperty); }
            set { SetValue(ExcludeFieldListProperty, value); }
        }

        /// <summary>
        /// Gets or sets the fields to include from the list of available domain entity fields for sorting.
        /// </summary>
        public string IncludeFieldList
        {
            get { return (string)GetValue(IncludeFieldListProperty); }
            set { SetValue(IncludeFieldListProperty, value); }
        }

       

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Create a new instance of the DataSort class.
        /// </summary>
        public DataSort()
        {
            // Makes the control look up its default style, and with it its template, by the
            // DataSort type.
            this.DefaultStyleKey = typeof(DataSort);

            // Must exist before DomainDataSource can be assigned, because the change callback
            // fills this list.
            dataGridSortItems = new List<DataGridSortItem>();

            // Each control gets a field collection of its own instead of the metadata's shared default.
            this.SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
        }
        #endregion Constructors

        #region Template Parts

        private const int UnspecifiedOrder = 10000;
        /// <summary>
        /// The x:Name values that OnApplyTemplate passes to GetTemplateChild. A template must use
        /// these names, matching the TemplatePart attributes above, or the part stays null.
        /// </summary>
        private const string DATASORT_elementButtonAddSort = "btnAddSort";
        private const string DATASORT_elementButtonDeleteSort = "btnDeleteSort";
        private const string DATASORT_elementButtonClearSort = "btnClearSort";
        private const string DATASORT_elementButtonApply = "btnApply";
        private const string DATASORT_elementButtonCancel = "btnCancel";
        private const string DATASORT_elementDataGridColumnSortPropertyPath = "dgcSortPropertyPath";
        private const string DATASORT_elementDataGridColumnSortDirection = "dgcSortDirection";
        private const string DATASORT_elementDataGridSort = "dgSort";
         
        /// <summary>
        /// Default texts registered as dependency-property defaults. They remain in effect while
        /// callers assign only null or empty values.
        /// </summary>
        private const string DATASORT_DefaultButtonAddSortTooltip = "Add Sort";
        private const string DATASORT_DefaultButtonDeleteSortTooltip = "Remove Sort";
        private const string DATASORT_DefaultButtonClearSortTooltip = "Clear Sort";
        private const string DATASORT_DefaultButtonApplyContent = "Apply";
        private const string DATASORT_DefaultButtonCancelContent = "Cancel";
        private const string DATASORT_DefaultButtonApplyTooltip = "Apply filters";
        private const string DATASORT_DefaultButtonCancelTooltip = "Cancel filters";
        private const string DATASORT_DefaultDataGridColumnSortPropertyPath = "Field name";
        private const string DATASORT_DefaultDataGridColumnSortDirection = "Direction";
        
        /// <summary>
        /// Template parts. Each is null until OnApplyTemplate finds it, and becomes null again if a
        /// later template lacks that name. Every use of the buttons and columns checks for null
        /// first.
        /// </summary>
        ButtonBase btnAddSort
        { get; set; }
        ButtonBase btnDeleteSort
        { get; set; }
        ButtonBase btnClearSort
        { get; set; }
        ButtonBase btnApply
        { get; set; }
        ButtonBase btnCancel
        { get; set; }

        /// <summary>
        /// The grid part. Besides displaying the rows, its SelectedItem decides which row the
        /// delete button and the combo-box handlers act on.
        /// </summary>
        DataGrid dgSort
        { get; set; }
        DataGridColumn dgcSortPropertyPath
        { get; set; }
        DataGridColumn dgcSortDirection
        { get; set; }

        #endregion

        #region Main

        /// <summary>
        /// Build the visual tree for the DataSort Control
        /// when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Lets the base class finish its template work before the named parts are looked up.
            base.OnApplyTemplate();

            // Detaches from the previous template's button before looking up the new one.
            // Otherwise a replaced template would leave a handler on the old button, and
            // reapplying the same template would subscribe twice.
            if (btnAddSort != null)
            {
                btnAddSort.Click -= OnButtonAddSortClick;
            }
            btnAddSort = GetTemplateChild(DATASORT_elementButtonAddSort) as ButtonBase;
            if (btnAddSort != null)
            {
                btnAddSort.Click += OnButtonAddSortClick;
                // Pushes the current tooltip now, which covers any value set before the template
                // existed, when the change callback found no button.
                ToolTipService.SetToolTip(btnAddSort, ButtonAddSortTooltip);
            }

            if (btnDeleteSort != null)
            {
                btnDeleteSort.Click -= OnButtonDeleteSortClick;
            }
            btnDeleteSort = GetTemplateChild(DATASORT_elementButtonDeleteSort) as ButtonBase;
            if (btnDeleteSort != null)
            {
                btnDeleteSort.Click += OnButtonDeleteSortClick;
                ToolTipService.SetToolTip(btnDeleteSort, ButtonDeleteSortTooltip);
            }

            if (btnClearSort != null)
            {
                btnClearSort.Click -= OnButtonClearSortClick;
            }
            btnClearSort = GetTemplateChild(DATASORT_elementButtonClearSort) as ButtonBase;
            if (btnClearSort != null)
            {
                btnClearSort.Click += OnButtonClearSortClick;
                ToolTipService.SetToolTip(btnClearSort, ButtonClearSortTooltip);
            }

            if (btnApply != null)
            {
                btnApply.Click -= OnButtonApplyClick;
            }
            btnApply = GetTemplateChild(DATASORT_elementButtonApply) as ButtonBase;
            if (btnApply != null)
            {
                btnApply.Click += OnButtonApplyClick;
                // Content and tooltip come from the stored properties, so text set before the
                // template was applied still shows.
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }

            if (btnCancel != null)
            {
                btnCancel.Click -= OnButtonCancelClick;
            }

            btnCancel = GetTemplateChild(DATASORT_elementButtonCancel) as ButtonBase;
            if (btnCancel != null)
            {
                btnCancel.Click += OnButtonCancelClick;
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }

            // The columns raise no events this control listens to, so they are simply looked up
            // again and given their headers.
            dgcSortPropertyPath = GetTemplateChild(DATASORT_elementDataGridColumnSortPropertyPath) as DataGridColumn;
            if (dgcSortPropertyPath != null)
            {
                dgcSortPropertyPath.Header = SortPropertyPathHeader;
            }

            dgcSortDirection = GetTemplateChild(DATASORT_elementDataGridColumnSortDirection) as DataGridColumn;
            if (dgcSortDirection != null)
            {
                dgcSortDirection.Header = SortDirectionHeader;
            }

            // Only the grid's edit-preparation event is tracked, so it is detached from the old
            // grid before the lookup.
            if (dgSort != null)
            {
                dgSort.PreparingCellForEdit -= OnDataGridSortPreparingCellForEdit;
            }
            dgSort = GetTemplateChild(DATASORT_elementDataGridSort) as DataGrid;

            if (dgSort != null)
            {
                // Binds rows that may already be loaded, for example from a DomainDataSource
                // assigned before the template was applied.
                Data.Utilities.DataGridRefreshItemsSource(dgSort, dataGridSortItems);
                dgSort.PreparingCellForEdit += OnDataGridSortPreparingCellForEdit;
            }
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// The Add, Delete and Clear helpers return whether anything changed, and these handlers
        /// ignore that result.
        /// </summary>
        private void OnButtonAddSortClick(object sender, RoutedEventArgs e)
        {
            AddSortItem();
        }

        private void OnButtonDeleteSortClick(object sender, RoutedEventArgs e)
        {
            DeleteSortItem();
        }

        private void OnButtonClearSortClick(object sender, RoutedEventArgs e)
        {
            ClearSortItem();
        }

        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            CancelFilters();
        }

        /// <summary>
        /// Runs each time a cell enters edit mode. It fills that cell's combo box with the allowed
        /// choices and preselects the value stored in the selected row's SortDescriptor.
        /// </summary>
        private void OnDataGridSortPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Captured once, before the switch, and used by the direction branch to read the row's
            // current direction.
            DataGridSortItem dgSelectedItem = dgSort.SelectedItem as DataGridSortItem;

            // Branches on the column's displayed position rather than on which column part it is.
            // Column 0 edits the field and column 1 edits the direction, so reordering the columns
            // changes which list a combo box receives.
            switch (e.Column.DisplayIndex)
            {
                case 0:
                    // Requires the exact ComboBox type, so an editing element of a ComboBox
                    // subclass is left untouched.
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox cmbo = e.EditingElement as ComboBox;

                        if (cmbo == null)
                            break;

                        // The handler is removed while ItemsSource and SelectedItem are set, so
                        // the programmatic selection does not write back into the descriptor.
                        // Removing it first also avoids a second subscription when the same editor
                        // is prepared again.
                        cmbo.SelectionChanged -= OnSortPropertyPathComboBoxSelectionChanged;
                        // Shows each DomainEntityField by its DisplayName, while the selection
                        // handler reads its PropertyPath.
                        cmbo.DisplayMemberPath = "DisplayName";
                        cmbo.ItemsSource = ListOfDomainEntityFields;

                        if (dgSort.SelectedItem != null)
                        {
                            // Finds the field whose PropertyPath equals the row's descriptor path.
                            // If the row's path is not among the offered fields, for example
                            // because it is excluded, FirstOrDefault yields null and nothing is
                            // preselected.
                            cmbo.SelectedItem = ListOfDomainEntityFields.FirstOrDefault(r => (r.PropertyPath == (dgSort.SelectedItem as DataGridSortItem).SortDescriptor.PropertyPath));
                        }                       
                        cmbo.SelectionChanged += OnSortPropertyPathComboBoxSelectionChanged;
                    }
                    break;

                case 1:
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox cmbo = e.EditingElement as ComboBox;

                        if (cmbo == null)
                            break;

                        cmbo.SelectionChanged -= OnSortDirectionComboBoxSelectionChanged;
                        // Direction choices are the localized names, not SortDirection values.
                        // Each choice is converted back when it is selected.
                        cmbo.ItemsSource = ListOfSortDirectionNames;

                        if (dgSort.SelectedItem != null)
                        {
                            // Turns the row's SortDirection into its localized name and selects
                            // the matching entry in the name list. A name that is not in the list
                            // leaves no selection.
                            cmbo.SelectedItem = ListOfSortDirectionNames.FirstOrDefault(r => r == Data.Utilities.GetLocalizationBySortDirection(dgSelectedItem.SortDescriptor.Direction, SortDirectionLocalizationCollection));
                        }
                        cmbo.SelectionChanged += OnSortDirectionComboBoxSelectionChanged;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Edits only the selected row's descriptor in the working list. The data source sees the
        /// change only after Apply.
        /// </summary>
        private void OnSortPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DomainEntityField selectedItem = ((ComboBox)sender).SelectedItem as DomainEntityField;

            // A cleared selection in the combo box (null item) or a grid with no selected row
            // leaves the descriptor as it was.
            if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null || selectedItem == null)
            {
                return;
            }
            else
            {
                DataGridSortItem dgsItem = dgSort.SelectedItem as DataGridSortItem;

                // Stores the field's PropertyPath, not its display name, which is the key the
                // descriptor and the preselection use.
                dgsItem.SortDescriptor.PropertyPath = selectedItem.PropertyPath;
            }
        }

        private void OnSortDirectionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = ((ComboBox)sender).SelectedItem as string;

            if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null || selectedItem == null)
            {
                return;
            }
            else
            {
                DataGridSortItem dgsItem = dgSort.SelectedItem as DataGridSortItem;

                // Converts the chosen localized name back into a sort direction, using the same
                // localization collection that produced the list.
                dgsItem.SortDescriptor.Direction = Data.Utilities.GetSortDescriptorByLocalization(selectedItem, SortDirectionLocalizationCollection);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds a new item to the DataGrid item source.
        /// </summary>
        /// <returns>True if success, otherwise False.</returns>
        private bool AddSortItem()
        {
            // Adding fails when no field is available, since each new row needs a field to start
            // from.
            if (dataGridSortItems == null || ListOfDomainEntityFields == null || ListOfDomainEntityFields.Count == 0)
            {
                return false;
            }

            // A new row starts with the first offered field and the direction converted from the
            // first name. With fields [Name, Price], every added row begins as Name in the first
            // listed direction until the user edits it.
            dataGridSortItems.Add(
                new DataGridSortItem(ListOfDomainEntityFields)
                {
                    SortDescriptor = new SortDescriptor(
                         ListOfDomainEntityFields[0].PropertyPath,
                         Data.Utilities.GetSortDescriptorByLocalization(ListOfSortDirectionNames[0], SortDirectionLocalizationCollection)
                     )
                }
                );
            // List<T> raises no change notifications, so the grid is rebound after every change.
            Data.Utilities.DataGridRefreshItemsSource(dgSort, dataGridSortItems);

            return true;
        }

        /// <summary>
        /// Deletes the selected item in the DataGrid.
        /// </summary>
        /// <returns>True if success, otherwise False.</returns>
        private bool DeleteSortItem()
        {
            // Returns false when the list is empty or no row is selected. The grid part must
            // exist, because its selection is read here.
            if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null)
            {
                return false;
            }

            // Removes the selected row object itself. Its field and direction do not matter.
            dataGridSortItems.Remove((DataGridSortItem)dgSort.SelectedItem);
            Data.Utilities.DataGridRefreshItemsSource(dgSort, dataGridSortItems);

            return true;
        }

        /// <summary>
        /// Deletes all the items in the DataGrid.
        /// </summary>
        /// <returns>True if success, otherwise False.</returns>
        private bool ClearSortItem()
        {
            // Returns false when there is nothing to clear, so the grid is not rebound needlessly.
            if (dataGridSortItems == null || dataGridSortItems.Count == 0)
            {
                return false;
            }

            // Empties the list in place, keeping the same list object that the callbacks and
            // handlers share.
            while (dataGridSortItems.Count > 0)
            {
                dataGridSortItems.RemoveAt(0);
            }

            // Rebinds so the grid shows no rows. The data source keeps its sort until Apply.
            Data.Utilities.DataGridRefreshItemsSource(dgSort, dataGridSortItems);

            return true;
        }

        /// <summary>
        /// Main function to take the sort items and add them to the DDS's SortDescriptors collection.
        /// </summary>
        private void ApplyFilters()
        {
            // Expects DomainDataSource to be assigned. It is disabled while its sort descriptors
            // are replaced from the working rows and enabled again afterwards.
            DomainDataSource.IsEnabled = false;
            // Copies the working rows into the source's descriptors. The rows stay in the editor
            // for further changes.
            Data.Utilities.SetToDDSSortDescriptorsCopy(DomainDataSource, dataGridSortItems);
            DomainDataSource.IsEnabled = true;
        }

        /// <summary>
        /// Main function to take the sort descriptors in the DDS's SortDescriptors collection which will replace the items in dataGridSortItems.
        /// </summary>
        private void CancelFilters()
        {
            // Disables the source while its descriptors are read back, just as Apply does while
            // writing them.
            DomainDataSource.IsEnabled = false;
            // Throws away unapplied edits by refilling the list from the source's current
            // descriptors. Unlike the DomainDataSource callback, it passes
            // ListOfDomainEntityFields even when that list is empty.
            Data.Utilities.GetDDSSortDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridSortItems);
            // Rebinds so the restored rows replace the edited ones in the grid.
            Data.Utilities.DataGridRefreshItemsSource(dgSort, dataGridSortItems);
            DomainDataSource.IsEnabled = true;
        }
        #endregion
    }
}
