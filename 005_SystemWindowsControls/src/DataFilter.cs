/*
 * Provides a templated control in which the user builds a list of filter rows, each holding a
 * field, an operator and a value, and then writes them to a DomainDataSource or discards them. The
 * rows live in dataGridFilterItems, which is filled from the source's filter descriptors whenever
 * DomainDataSource is assigned. The list is handed to the dgFilter grid through
 * Utilities.DataGridRefreshItemsSource after every change. OnApplyTemplate finds the named
 * template parts, wires the five buttons to add, delete, clear, apply and cancel, and pushes the
 * current texts onto the buttons and column headers. While a grid cell enters edit mode, the
 * property path and operator combo boxes are filled from the cached field list and an operator
 * table keyed by field type. Their selection handlers write the user's picks back into the
 * selected row's FilterDescriptor.
 */
namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Data;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Helpers that give you a 'One click' to construct a datafilter consists of lots of filter segements around.
    /// </summary>
    [TemplatePart(Name = DATAFILTER_elementButtonAddFilter, Type = typeof (ButtonBase))]
    [TemplatePart(Name = DATAFILTER_elementButtonApply, Type = typeof (ButtonBase))]
    [TemplatePart(Name = DATAFILTER_elementDataGridColumnFilterPropertyPath, Type = typeof (DataGridColumn))]
    [TemplatePart(Name = DATAFILTER_elementDataGridColumnFilterOperation, Type = typeof (DataGridColumn))]
    [TemplatePart(Name = DATAFILTER_elementDataGridColumnFilterValue, Type = typeof (DataGridColumn))]
    [TemplatePart(Name = DATAFILTER_elementDataGridFilter, Type = typeof (DataGrid))]
    [TemplatePart(Name = DATAFILTER_elementButtonCancel, Type = typeof (ButtonBase))]
    [TemplatePart(Name = DATAFILTER_elementButtonDeleteFilter, Type = typeof (ButtonBase))]
    [TemplatePart(Name = DATAFILTER_elementButtonClearFilter, Type = typeof (ButtonBase))]
    public class DataFilter : Control
    {
        #region Constructors

        /// <summary>
        /// The row list must exist before DomainDataSource can be assigned, because that property's
        /// change callback passes this list to Utilities.
        /// </summary>
        public DataFilter()
        {
            // Ties the control to the theme style keyed by DataFilter, which supplies the template
            // whose named parts OnApplyTemplate looks up.
            DefaultStyleKey = typeof (DataFilter);

            dataGridFilterItems = new List<DataGridFilterItem>();
            // Each control gets a field collection of its own instead of the metadata's shared default.
            SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
        }

        #endregion

        #region Constants

        /// <summary>
        /// Names the template must give its parts. OnApplyTemplate fetches each with
        /// GetTemplateChild and keeps null when a part is missing or of another type. The
        /// property-changed callbacks skip a part that is still null.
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
        /// Metadata defaults for the button texts and column headers. The CLR setters ignore null
        /// or empty strings, so a default stays until a non-empty value is set.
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
        private const int UnspecifiedOrder = 10000;


        #endregion

        #region member variables

        /// <summary>
        /// Maps a field type to the operators allowed for it. It is read when the operator combo
        /// box is filled, when a new field is picked for a row, and when a row is added.
        /// </summary>
        private FilterOperatorWithFieldTypes FilterOperatorWithEntityFieldTypes = new FilterOperatorWithFieldTypes();
        /// <summary>
        /// Backing cache for ListOfDomainEntityFields. It stays null until that getter first runs.
        /// </summary>
        private List<DomainEntityField> listOfDomainEntityFields;
        /// <summary>
        /// The one store for the grid's rows, both before and after the template exists. Every add,
        /// delete, clear or reload changes this list first and then refreshes dgFilter from it.
        /// </summary>
        private List<DataGridFilterItem> dataGridFilterItems;

        /// <summary>
        /// Template parts. Each stays null until OnApplyTemplate finds it, and each button's Click
        /// handler is moved from the old instance to the new one when the template is applied
        /// again.
        /// </summary>
        private ButtonBase btnAddFilter;
        private ButtonBase btnDeleteFilter;
        private ButtonBase btnClearFilter;
        private ButtonBase btnApply;
        private ButtonBase btnCancel;

        /// <summary>
        /// The grid showing dataGridFilterItems. Its SelectedItem identifies the row that the
        /// delete button and the combo box handlers act on.
        /// </summary>
        private DataGrid dgFilter;

        /// <summary>
        /// Columns whose Header is set from the three header properties, at template time and again
        /// whenever a header changes.
        /// </summary>
        private DataGridColumn dgcFilterPropertyPath;
        private DataGridColumn dgcFilterOperation;
        private DataGridColumn dgcFilterValue;

        #endregion

        #region DomainEntityFieldCollectionProperty

        /// <summary>
        /// The metadata's default instance is shared; the constructor gives each DataFilter a
        /// collection of its own.
        /// </summary>
        public static readonly DependencyProperty DomainEntityFieldCollectionProperty =
            DependencyProperty.Register("DomainEntityFieldCollection", typeof (DomainEntityFieldCollection),
                                        typeof (DataFilter), new PropertyMetadata(new DomainEntityFieldCollection(),
                                                                                  OnDomainEntityFieldCollectionPropertyChanged));

        /// <summary>
        /// Fields used for two things: as an input when ListOfDomainEntityFields is built, and as
        /// the fallback field list in the DomainDataSource callback while that built list is empty.
        /// </summary>
        public DomainEntityFieldCollection DomainEntityFieldCollection
        {
            get { return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection; }
            set { SetValue(DomainEntityFieldCollectionProperty, value); }
        }

        /// <summary>
        /// Writes the new value back through the CLR setter. Because it is the value the property
        /// already holds, no further change is raised.
        /// </summary>
        private static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d,
                                                                         DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            dataFilter.DomainEntityFieldCollection = e.NewValue as DomainEntityFieldCollection;
        }

        #endregion

        #region FilterOperatorLocalizationCollectionProperty

        /// <summary>
        /// Has no default, so it is null until set. It is passed to every Utilities call here that
        /// converts between a filter operator and the text shown for it in the operator combo box.
        /// </summary>
        public static readonly DependencyProperty FilterOperatorLocalizationCollectionProperty =
            DependencyProperty.Register("FilterOperatorLocalizationCollection", typeof (FilterOperatorLocalizationCollection),
                                        typeof (DataFilter), new PropertyMetadata(OnFilterOperatorLocalizationCollectionPropertyChanged));

        public FilterOperatorLocalizationCollection FilterOperatorLocalizationCollection
        {
            get { return GetValue(FilterOperatorLocalizationCollectionProperty) as FilterOperatorLocalizationCollection; }
            set { SetValue(FilterOperatorLocalizationCollectionProperty, value); }
        }

        private static void OnFilterOperatorLocalizationCollectionPropertyChanged(DependencyObject d,
                                                                                  DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            dataFilter.FilterOperatorLocalizationCollection = e.NewValue as FilterOperatorLocalizationCollection;
        }

        #endregion

        #region ListOfDomainEntityFields

        public List<DomainEntityField> ListOfDomainEntityFields
        {
            get
            {
                // Built on first read, and again while it is empty; once it holds fields it is
                // cached. Changing DomainDataSource, IncludeFieldList, ExcludeFieldList or
                // DomainEntityFieldCollection after this does not rebuild the list, so those
                // should be set before a loaded DomainDataSource is assigned and before the combo
                // boxes or the add button are first used.
                if (listOfDomainEntityFields == null || listOfDomainEntityFields.Count == 0)
                    listOfDomainEntityFields =
                        Utilities.GetListOfDomainEntityFields(DomainDataSource,
                                                              Utilities.ParseStringAsListOfString(IncludeFieldList),
                                                              Utilities.ParseStringAsListOfString(ExcludeFieldList),
                                                              DomainEntityFieldCollection);

                // Returns whatever Utilities produced. If that is null or empty, the next read
                // tries the build again.
                return listOfDomainEntityFields;
            }
        }

        #endregion

        #region Tooltip for buttons

        #region ButtonAddFilterTooltipProperty

        /// <summary>
        /// Same pattern as the other text properties below. The default comes from the constants,
        /// and the setter drops null or empty values. The change callback applies the text only to
        /// a button that already exists, and OnApplyTemplate applies it to a button found later.
        /// </summary>
        public static readonly DependencyProperty ButtonAddFilterTooltipProperty =
            DependencyProperty.Register("ButtonAddFilterTooltip", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonAddFilterTooltip,
                                                                                  OnButtonAddFilterTooltipPropertyChanged));

        public string ButtonAddFilterTooltip
        {
            get { return GetValue(ButtonAddFilterTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonAddFilterTooltipProperty, value);
            }
        }

        /// <summary>
        /// A null or empty NewValue set through SetValue directly does not reach the setter's
        /// check, so it is filtered here and the button keeps its previous tooltip.
        /// </summary>
        private static void OnButtonAddFilterTooltipPropertyChanged(DependencyObject d,
                                                                    DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonAddFilterTooltip = e.NewValue as string;
            if ((dataFilter.btnAddFilter != null) && !string.IsNullOrEmpty(buttonAddFilterTooltip))
                ToolTipService.SetToolTip(dataFilter.btnAddFilter, buttonAddFilterTooltip);
        }

        #endregion

        #region ButtonDeleteFilterTooltipProperty

        /// <summary>
        /// Tooltip for the delete-row button. It follows the same rules as ButtonAddFilterTooltip.
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteFilterTooltipProperty =
            DependencyProperty.Register("ButtonDeleteFilterTooltip", typeof (string),
                                        typeof (DataFilter),
                                        new PropertyMetadata(DATAFILTER_DefaultButtonDeleteFilterTooltip,
                                                             OnButtonDeleteFilterTooltipPropertyChanged));

        public string ButtonDeleteFilterTooltip
        {
            get { return GetValue(ButtonDeleteFilterTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonDeleteFilterTooltipProperty, value);
            }
        }

        private static void OnButtonDeleteFilterTooltipPropertyChanged(DependencyObject d,
                                                                       DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonDeleteFilterTooltip = e.NewValue as string;
            if ((dataFilter.btnDeleteFilter != null) && !string.IsNullOrEmpty(buttonDeleteFilterTooltip))
                ToolTipService.SetToolTip(dataFilter.btnDeleteFilter, buttonDeleteFilterTooltip);
        }

        #endregion

        #region ButtonClearFilterTooltipProperty

        /// <summary>
        /// Tooltip for the clear-all-rows button. It follows the same rules as
        /// ButtonAddFilterTooltip.
        /// </summary>
        public static readonly DependencyProperty ButtonClearFilterTooltipProperty =
            DependencyProperty.Register("ButtonClearFilterTooltip", typeof (string),
                                        typeof (DataFilter),
                                        new PropertyMetadata(DATAFILTER_DefaultButtonClearFilterTooltip,
                                                             OnButtonClearFilterTooltipPropertyChanged));

        public string ButtonClearFilterTooltip
        {
            get { return GetValue(ButtonClearFilterTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonClearFilterTooltipProperty, value);
            }
        }

        private static void OnButtonClearFilterTooltipPropertyChanged(DependencyObject d,
                                                                       DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonClearFilterTooltip = e.NewValue as string;
            if ((dataFilter.btnClearFilter != null) && !string.IsNullOrEmpty(buttonClearFilterTooltip))
                ToolTipService.SetToolTip(dataFilter.btnClearFilter, buttonClearFilterTooltip);
        }

        #endregion

        #region ButtonApplyContentProperty

        /// <summary>
        /// Unlike the tooltip properties, this text becomes the Apply button's Content, both here
        /// in the callback and in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register("ButtonApplyContent", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonApplyContent,
                                                                                  OnButtonApplyContentPropertyChanged));

        public string ButtonApplyContent
        {
            get { return GetValue(ButtonApplyContentProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonApplyContentProperty, value);
            }
        }

        private static void OnButtonApplyContentPropertyChanged(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonApplyContent = e.NewValue as string;
            if ((dataFilter.btnApply != null) && !string.IsNullOrEmpty(buttonApplyContent))
                dataFilter.btnApply.Content = buttonApplyContent;
        }

        #endregion

        #region ButtonCancelContentProperty

        /// <summary>
        /// Text that becomes the Cancel button's Content. Null or empty values are ignored both in
        /// the setter and in the callback.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register("ButtonCancelContent", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonCancelContent,
                                                                                  OnButtonCancelContentPropertyChanged));

        public string ButtonCancelContent
        {
            get { return GetValue(ButtonCancelContentProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonCancelContentProperty, value);
            }
        }

        private static void OnButtonCancelContentPropertyChanged(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonCancelContent = e.NewValue as string;
            if ((dataFilter.btnCancel != null) && !string.IsNullOrEmpty(buttonCancelContent))
                dataFilter.btnCancel.Content = buttonCancelContent;
        }

        #endregion

        #region ButtonApplyTooltipProperty

        /// <summary>
        /// Tooltip for the Apply button, kept separate from its Content text.
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register("ButtonApplyTooltip", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonApplyTooltip,
                                                                                  OnButtonApplyTooltipPropertyChanged));

        public string ButtonApplyTooltip
        {
            get { return GetValue(ButtonApplyTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonApplyTooltipProperty, value);
            }
        }

        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonApplyTooltip = e.NewValue as string;
            if ((dataFilter.btnApply != null) && !string.IsNullOrEmpty(buttonApplyTooltip))
                ToolTipService.SetToolTip(dataFilter.btnApply, buttonApplyTooltip);
        }

        #endregion

        #region ButtonCancelTooltipProperty

        /// <summary>
        /// Tooltip for the Cancel button, kept separate from its Content text.
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register("ButtonCancelTooltip", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(DATAFILTER_DefaultButtonCancelTooltip,
                                                                                  OnButtonCancelTooltipPropertyChanged));

        public string ButtonCancelTooltip
        {
            get { return GetValue(ButtonCancelTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(ButtonCancelTooltipProperty, value);
            }
        }

        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d,
                                                                DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string buttonCancelTooltip = e.NewValue as string;
            if ((dataFilter.btnCancel != null) && !string.IsNullOrEmpty(buttonCancelTooltip))
                ToolTipService.SetToolTip(dataFilter.btnCancel, buttonCancelTooltip);
        }

        #endregion

        #endregion

        #region DomainDataSourceProperty

        /// <summary>
        /// The source whose filter descriptors are loaded into the rows and written back on Apply.
        /// ApplyFilters and CancelFilters use it without a null check, so it must be set before
        /// either button is used.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register("DomainDataSource", typeof (DomainDataSource), typeof (DataFilter),
                                        new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        public DomainDataSource DomainDataSource
        {
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set { SetValue(DomainDataSourceProperty, value); }
        }

        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null) 
                return;

            // Runs whenever a data source is assigned, which can be before the template is
            // applied. Here dgFilter may still be null, so the rows are filled into
            // dataGridFilterItems and the refresh below has to allow a null grid. OnApplyTemplate
            // binds the rows later. The collection's list is used while the source has nothing
            // loaded to build ListOfDomainEntityFields from.
            Utilities.GetDDSFilterDescriptorsCopy(dataFilter.DomainDataSource,
                                                  dataFilter.ListOfDomainEntityFields.Count > 0 ? dataFilter.ListOfDomainEntityFields : dataFilter.DomainEntityFieldCollection.ToList(),
                                                  dataFilter.dataGridFilterItems);
            Utilities.DataGridRefreshItemsSource(dataFilter.dgFilter, dataFilter.dataGridFilterItems);
        }

        #endregion

        #region Header for data grid columns

        #region FilterPropertyPathHeaderProperty
        /// <summary>
        /// Header text for the property path column, pushed onto dgcFilterPropertyPath once the
        /// template has supplied that column.
        /// </summary>
        public static readonly DependencyProperty FilterPropertyPathHeaderProperty = DependencyProperty.Register(
            "FilterPropertyPathHeader", typeof (string), typeof (DataFilter),
            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterPropertyPath, OnFilterPropertyPathHeaderPropertyChanged));

        public string FilterPropertyPathHeader
        {
            get { return GetValue(FilterPropertyPathHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(FilterPropertyPathHeaderProperty, value);
            }
        }

        private static void OnFilterPropertyPathHeaderPropertyChanged(DependencyObject d,
                                                           DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string filterPropertyPathHeader = e.NewValue as string;
            if ((dataFilter.dgcFilterPropertyPath != null) && !string.IsNullOrEmpty(filterPropertyPathHeader))
                dataFilter.dgcFilterPropertyPath.Header = filterPropertyPathHeader;
        }
        #endregion

        #region FilterOperationHeaderProperty
        /// <summary>
        /// Header text for the operator column, pushed onto dgcFilterOperation once the template
        /// has supplied that column.
        /// </summary>
        public static readonly DependencyProperty FilterOperationHeaderProperty = DependencyProperty.Register(
            "FilterOperationHeader", typeof(string), typeof(DataFilter), 
            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterOperation, OnFilterOperationHeaderPropertyChanged));

        public string FilterOperationHeader
        {
            get { return GetValue(FilterOperationHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(FilterOperationHeaderProperty, value);
            }
        }

        private static void OnFilterOperationHeaderPropertyChanged(DependencyObject d,
                                                           DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string filterOperationHeader = e.NewValue as string;
            if ((dataFilter.dgcFilterOperation != null) && !string.IsNullOrEmpty(filterOperationHeader))
                dataFilter.dgcFilterOperation.Header = filterOperationHeader;
        }
        #endregion

        #region FilterValueHeaderProperty
        /// <summary>
        /// Header text for the value column, pushed onto dgcFilterValue once the template has
        /// supplied that column.
        /// </summary>
        public static readonly DependencyProperty FilterValueHeaderProperty = DependencyProperty.Register(
            "FilterValueHeader", typeof(string), typeof(DataFilter), new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterValue, OnFilterValueHeaderPropertyChanged));

        public string FilterValueHeader
        {
            get { return GetValue(FilterValueHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    SetValue(FilterValueHeaderProperty, value);
            }
        }

        private static void OnFilterValueHeaderPropertyChanged(DependencyObject d,
                                                           DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            string filterValueHeader = e.NewValue as string;
            if ((dataFilter.dgcFilterValue != null) && !string.IsNullOrEmpty(filterValueHeader))
                dataFilter.dgcFilterValue.Header = filterValueHeader;
        }
        #endregion

        #endregion

        #region ExcludeFieldsProperty

        /// <summary>
        /// Defaults to an empty string. It is only read when ListOfDomainEntityFields is built,
        /// through Utilities.ParseStringAsListOfString, so a later change has no effect once that
        /// list is cached.
        /// </summary>
        public static readonly DependencyProperty ExcludeFieldListProperty =
            DependencyProperty.Register("ExcludeFieldList", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(string.Empty, 
                                            OnExcludeFieldListPropertyChanged));

        private static void OnExcludeFieldListPropertyChanged(DependencyObject d,
                                                              DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            dataFilter.ExcludeFieldList = e.NewValue as string;
        }

        /// <summary>
        /// Cast directly rather than with as, which is safe here because the property is registered
        /// as string with a string default.
        /// </summary>
        public string ExcludeFieldList
        {
            get { return (string)GetValue(ExcludeFieldListProperty); }
            set { SetValue(ExcludeFieldListProperty, value); }
        }

        #endregion
        
        #region IncludeFieldsProperty

        /// <summary>
        /// Defaults to an empty string. Like ExcludeFieldList, it is only read when
        /// ListOfDomainEntityFields is built, so it must be set before that list is first cached.
        /// </summary>
        public static readonly DependencyProperty IncludeFieldListProperty =
            DependencyProperty.Register("IncludeFieldList", typeof (string),
                                        typeof (DataFilter), new PropertyMetadata(string.Empty, 
                                            OnIncludeFieldListPropertyChanged));

        private static void OnIncludeFieldListPropertyChanged(DependencyObject d,
                                                              DependencyPropertyChangedEventArgs e)
        {
            DataFilter dataFilter = d as DataFilter;
            if (dataFilter == null)
                return;

            dataFilter.IncludeFieldList = e.NewValue as string;
        }

        public string IncludeFieldList
        {
            get { return (string)GetValue(IncludeFieldListProperty); }
            set { SetValue(IncludeFieldListProperty, value); }
        }

        #endregion
        
        #region Apply template

        /// <summary>
        /// Can run more than once if the template is replaced. For each button, the handler is
        /// detached from the old part before the field is overwritten, so an old part stops calling
        /// into this control and a part found again does not get a second handler. The current
        /// texts are pushed onto each part because the change callbacks could only act on parts
        /// that already existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            #region Button for adding a filter item

            // Detaches from the previous instance, which may still exist if the template was
            // replaced.
            if (btnAddFilter != null)
                btnAddFilter.Click -= OnButtonAddFilterClick;

            btnAddFilter =
                base.GetTemplateChild(DATAFILTER_elementButtonAddFilter) as
                ButtonBase;

            if (btnAddFilter != null)
            {
                btnAddFilter.Click += OnButtonAddFilterClick;
                ToolTipService.SetToolTip(btnAddFilter, ButtonAddFilterTooltip);
            }

            #endregion

            #region Button for deleting a filter item

            if (btnDeleteFilter != null)
                btnDeleteFilter.Click -= OnButtonDeleteFilterClick;

            btnDeleteFilter =
                base.GetTemplateChild(DATAFILTER_elementButtonDeleteFilter) as
                ButtonBase;

            if (btnDeleteFilter != null)
            {
                btnDeleteFilter.Click += OnButtonDeleteFilterClick;
                ToolTipService.SetToolTip(btnDeleteFilter, ButtonDeleteFilterTooltip);
            }

            #endregion

            #region Button for deleting all of filter item

            if (btnClearFilter != null)
                btnClearFilter.Click -= OnButtonClearFilterClick;

            btnClearFilter =
                base.GetTemplateChild(DATAFILTER_elementButtonClearFilter) as
                ButtonBase;

            if (btnClearFilter != null)
            {
                btnClearFilter.Click += OnButtonClearFilterClick;
                ToolTipService.SetToolTip(btnClearFilter, ButtonClearFilterTooltip);
            }

            #endregion

            #region Button Apply

            if (btnApply != null)
                btnApply.Click -= OnButtonApplyClick;

            btnApply = base.GetTemplateChild(DATAFILTER_elementButtonApply)
                       as ButtonBase;

            if (btnApply != null)
            {
                btnApply.Click += OnButtonApplyClick;
                // Content is set from the property each time, because a fresh template part
                // carries only its template's own content.
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }

            #endregion

            #region Button Cancel

            if (btnCancel != null)
                btnCancel.Click -= OnButtonCancelClick;

            btnCancel = base.GetTemplateChild(DATAFILTER_elementButtonCancel)
                       as ButtonBase;

            if (btnCancel != null)
            {
                btnCancel.Click += OnButtonCancelClick;
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }

            #endregion

            #region Header of Data grid columns

            // The columns have no event handlers, so they are simply fetched again and given their
            // headers.
            dgcFilterPropertyPath = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterPropertyPath) as
                                    DataGridColumn;
            if (dgcFilterPropertyPath != null)
                dgcFilterPropertyPath.Header = FilterPropertyPathHeader;

            dgcFilterOperation = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterOperation) as
                                    DataGridColumn;
            if (dgcFilterOperation != null)
                dgcFilterOperation.Header = FilterOperationHeader;

            dgcFilterValue = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterValue) as
                                    DataGridColumn;
            if (dgcFilterValue != null)
                dgcFilterValue.Header = FilterValueHeader;

            #endregion

            #region Data grid filter

            // Detached for the same reason as the buttons: the previous grid must stop calling
            // OnDataGridFilterPreparingCellForEdit.
            if (dgFilter != null)
                dgFilter.PreparingCellForEdit -= OnDataGridFilterPreparingCellForEdit;

            dgFilter =
                base.GetTemplateChild(DATAFILTER_elementDataGridFilter) as
                DataGrid;
            if (dgFilter != null)
            {
                // Shows any rows collected before the template existed, for example rows loaded
                // when DomainDataSource was assigned earlier.
                Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
                dgFilter.PreparingCellForEdit += OnDataGridFilterPreparingCellForEdit;
            }

            #endregion
        }
        #endregion

        #region OnButtonClick stuff
        /// <summary>
        /// The bool results of AddFilterItem, DeleteFilterItem and ClearFilterItem are not used by
        /// these handlers, so a refused action simply does nothing visible.
        /// </summary>
        private void OnButtonAddFilterClick(object sender, RoutedEventArgs e)
        {
            AddFilterItem();
        }

        private void OnButtonDeleteFilterClick(object sender, RoutedEventArgs e)
        {
            DeleteFilterItem();
        }

        private void OnButtonClearFilterClick(object sender, RoutedEventArgs e)
        {
            ClearFilterItem();
        }

        /// <summary>
        /// Writes the rows to DomainDataSource. CancelFilters reloads them from it.
        /// </summary>
        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            ApplyFilters();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            CancelFilters();
        }

        #endregion

        #region OnDataGridFilterPreparingCellForEdit

        /// <summary>
        /// Prepares the editing control of the cell entering edit mode. The switch goes by the
        /// column's DisplayIndex, so it assumes the property path, operator and value columns are
        /// shown in that order. The handlers are detached before ItemsSource and SelectedItem are
        /// assigned and reattached afterwards, so filling a combo box does not write back into the
        /// row.
        /// </summary>
        private void OnDataGridFilterPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Null when no row is selected or the selection is not a DataGridFilterItem. Each case
            // checks for that before reading the row.
            var dgSelectedItem = dgFilter.SelectedItem as DataGridFilterItem;

            var element = e.EditingElement;
            if (element == null)
                return;

            switch (e.Column.DisplayIndex)
            {
                case 0:

                    // An exact type test, so a control that derives from ComboBox is left
                    // unconfigured.
                    if (element.GetType() == typeof(ComboBox))
                    {
                        var cbxFilterPropertyPath = e.EditingElement as ComboBox;
                        if (cbxFilterPropertyPath == null)
                            break;

                        cbxFilterPropertyPath.SelectionChanged -= OnFilterPropertyPathComboBoxSelectionChanged;

                        cbxFilterPropertyPath.DisplayMemberPath = "DisplayName";
                        cbxFilterPropertyPath.ItemsSource = ListOfDomainEntityFields;

                        // Preselects the field whose PropertyPath matches the row's descriptor.
                        // FirstOrDefault yields null when none matches, leaving the combo box with
                        // no selection.
                        if (dgFilter.SelectedItem != null)
                            cbxFilterPropertyPath.SelectedItem =
                                ListOfDomainEntityFields.FirstOrDefault(
                                    r => r.PropertyPath == dgSelectedItem.FilterDescriptor.PropertyPath);

                        cbxFilterPropertyPath.SelectionChanged += OnFilterPropertyPathComboBoxSelectionChanged;
                    }

                    break;

                case 1:

                    if (element.GetType() == typeof(ComboBox))
                    {
                        var cbxFilterOperator = e.EditingElement as ComboBox;
                        // The operators offered depend on the selected row's FieldType, so there
                        // are none to offer without a selected row.
                        if (cbxFilterOperator == null || dgSelectedItem == null)
                            break;
                        // Chains the row's FieldType to its allowed operators and then to their
                        // localized names. This list is both the combo box's items and the set
                        // searched for the preselected entry below.
                        var listOfFilterOperationName = Utilities.GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection, FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(dgSelectedItem.FieldType));

                        cbxFilterOperator.SelectionChanged -= OnFilterOperationComboBoxSelectionChanged;
                        cbxFilterOperator.ItemsSource = listOfFilterOperationName;

                        // Preselects the entry equal to the localized name of the row's current
                        // operator. If that name is not in the list, nothing is selected.
                        if (dgFilter.SelectedItem != null)
                            cbxFilterOperator.SelectedItem =
                                listOfFilterOperationName.FirstOrDefault
                                (
                                    r => r == Utilities.GetLocalizationByFilterOperator(dgSelectedItem.FilterDescriptor.Operator, FilterOperatorLocalizationCollection)
                                );

                        cbxFilterOperator.SelectionChanged += OnFilterOperationComboBoxSelectionChanged;
                    }

                    break;


                case 2:

                    if (element.GetType() == typeof(TextBox))
                    {
                        var tbxFilterValue = element as TextBox;
                    }

                    break;
            }

        }

        /// <summary>
        /// Stores the picked field's PropertyPath in the selected row. It then checks the row's
        /// operator against the operators for the row's FieldType, read after the assignment, and
        /// resets it to the first operator if it is not allowed. For example, with allowed
        /// operators [A, B] and a current operator C, the row gets A. A row whose operator is
        /// already A or B keeps it.
        /// </summary>
        private void OnFilterPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedDomainEntityField = ((ComboBox) sender).SelectedItem as DomainEntityField;
            var selectedDataGridFilterItem = dgFilter.SelectedItem as DataGridFilterItem;

            if (dgFilter.SelectedItem == null || selectedDomainEntityField == null || selectedDataGridFilterItem == null)
                return;

            selectedDataGridFilterItem.FilterDescriptor.PropertyPath = selectedDomainEntityField.PropertyPath;

            var filterOperatorList = FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(selectedDataGridFilterItem.FieldType);

            // With no operators known for the type, the current operator is left as it is,
            // whatever it was.
            if (filterOperatorList == null || filterOperatorList.Count == 0)
                return;

            if (!filterOperatorList.Contains(selectedDataGridFilterItem.FilterDescriptor.Operator))
                selectedDataGridFilterItem.FilterDescriptor.Operator = filterOperatorList[0];
        }

        /// <summary>
        /// Converts the displayed name back into an operator through
        /// FilterOperatorLocalizationCollection and stores it on the selected row. It exits when
        /// there are no rows, no selection, or the selected item is not a string.
        /// </summary>
        private void OnFilterOperationComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedFilterOperationName = ((ComboBox) sender).SelectedItem as string;

            if (dataGridFilterItems == null || dataGridFilterItems.Count == 0)
                return;

            if (dgFilter.SelectedItem == null || selectedFilterOperationName == null)
                return;

            var selectedDataGridFilterItem = dgFilter.SelectedItem as DataGridFilterItem;

            selectedDataGridFilterItem.FilterDescriptor.Operator = Utilities.GetFilterOperatorByLocalization(selectedFilterOperationName, FilterOperatorLocalizationCollection);
        }

        #endregion

        /// <summary>
        /// Appends one row that starts with the first field, the first operator name for that
        /// field's PropertyType converted back to an operator, and the value "0". It returns false
        /// without changing the rows when there are no fields or no operator names for the first
        /// field. For example, with fields [F1, F2] the new row filters F1 using the first operator
        /// allowed for F1's type.
        /// </summary>
        private bool AddFilterItem()
        {
            // The conditional runs the lookup only when there is a field at index 0, so an empty
            // field list cannot cause an index error.
            var listOfFilterOperationName = (ListOfDomainEntityFields == null || ListOfDomainEntityFields.Count == 0)
                ? null
                : Utilities.GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection,
                FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(ListOfDomainEntityFields[0].PropertyType));

            if ((dataGridFilterItems == null) || (ListOfDomainEntityFields == null)
                || (ListOfDomainEntityFields.Count == 0) || listOfFilterOperationName == null
                || listOfFilterOperationName.Count == 0)
                return false;

            // Each row receives the whole field list as well as its own descriptor.
            dataGridFilterItems.Add(new DataGridFilterItem(ListOfDomainEntityFields)
            {
                FilterDescriptor =
                    new FilterDescriptor(ListOfDomainEntityFields[0].PropertyPath, Utilities.GetFilterOperatorByLocalization(listOfFilterOperationName[0], FilterOperatorLocalizationCollection),
                                         "0")
            });

            Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
            return true;
        }

        /// <summary>
        /// Removes the grid's selected row by reference and refreshes the grid. It returns false
        /// when there are no rows or nothing is selected.
        /// </summary>
        private bool DeleteFilterItem()
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter.SelectedItem == null))
                return false;

            dataGridFilterItems.Remove((DataGridFilterItem) dgFilter.SelectedItem);

            Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
            return true;
        }

        /// <summary>
        /// Empties the row list one entry at a time from the front. It returns false, skipping the
        /// refresh, when the list is already empty.
        /// </summary>
        private bool ClearFilterItem()
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0))
                return false;

            while (dataGridFilterItems.Count > 0)
            {
                dataGridFilterItems.RemoveAt(0);
            }

            Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
            return true;
        }
        
        /// <summary>
        /// The descriptors are written between the two IsEnabled assignments, so the source ends
        /// enabled even if it was disabled before. An exception thrown by the write leaves it
        /// disabled.
        /// </summary>
        private void ApplyFilters()
        {
            DomainDataSource.IsEnabled = false;
            Utilities.SetToDDSFilterDescriptorsCopy(DomainDataSource, dataGridFilterItems);
            DomainDataSource.IsEnabled = true;
        }

        /// <summary>
        /// Discards the user's edits by reloading the rows from the source's current descriptors
        /// and refreshing the grid, again with the source disabled during the change. Unlike the
        /// DomainDataSource callback, it passes ListOfDomainEntityFields with no fallback to
        /// DomainEntityFieldCollection.
        /// </summary>
        private void CancelFilters()
        {
            DomainDataSource.IsEnabled = false;
            Utilities.GetDDSFilterDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridFilterItems);
            Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
            DomainDataSource.IsEnabled = true;
        }
    }
}
