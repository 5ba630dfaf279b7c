using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Represents a filter control.
    /// </summary>
    [TemplatePart(Name = DataFilter.DATAFILTER_elementButtonClearFilter, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridColumnFilterPropertyPath, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridFilter, Type = typeof(DataGrid))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDeleteRowCmd, Type = typeof(DynaCommand))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDeleteRowToolTip, Type = typeof(object))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridColumnFilterValue, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridColumnFilterIgnoreValue, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridColumnFilterIsCaseSensitive, Type = typeof(DataGridColumn))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementButtonAddFilter, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementButtonDeleteFilter, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementButtonApply, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementButtonCancel, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DataFilter.DATAFILTER_elementDataGridColumnFilterOperation, Type = typeof(DataGridColumn))]
    public class DataFilter : Control
    {
        // Constants to represent TemplatePart names
        private const int UnspecifiedOrder = 10000;
        /// <summary>
        /// These names must match x:Name values in the control template; a missing part is left
        /// null and its feature is skipped.
        /// </summary>
        private const string DATAFILTER_elementButtonAddFilter = "btnAddFilter";
        private const string DATAFILTER_elementButtonDeleteFilter = "btnDeleteFilter";
        private const string DATAFILTER_elementButtonClearFilter = "btnClearFilter";
        private const string DATAFILTER_elementButtonApply = "btnApply";
        private const string DATAFILTER_elementButtonCancel = "btnCancel";
        private const string DATAFILTER_elementDataGridColumnFilterPropertyPath = "dgcFilterPropertyPath";
        private const string DATAFILTER_elementDataGridColumnFilterOperation = "dgcFilterOperation";
        private const string DATAFILTER_elementDataGridColumnFilterValue = "dgcFilterValue";
        private const string DATAFILTER_elementDataGridColumnFilterIgnoreValue = "dgcFilterIgnoreValue";
        private const string DATAFILTER_elementDataGridColumnFilterIsCaseSensitive = "dgcFilterIsCaseSensitive";
        private const string DATAFILTER_elementDataGridFilter = "dgFilter";
        private const string DATAFILTER_elementDeleteRowCmd = "deleteRowCmd";
        private const string DATAFILTER_elementDeleteRowToolTip = "deleteRowToolTip";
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
        private const string DATAFILTER_DefaultDataGridColumnFilterIgnoreValue = "Ignore value";
        private const string DATAFILTER_DefaultDataGridColumnFilterIsCaseSensitive = "Is Case Sensitive ?";


        public DataFilter()
        {
            // initialize DataFilter Control
            DefaultStyleKey = typeof(DataFilter);

            // Initialize List
            dataGridFilterItems = new List<DataGridFilterItem>();

            // Subscribe to LayoutUpdated Event to Get List of DomainEntityFields
            this.LayoutUpdated += new EventHandler(this.OnDataFilterLayoutUpdated);

            // Init commands
            applyCmd = new Data.DelegateCommand<object>(this.ApplyFilters, this.CanApplyFilters);
            cancelCmd = new Data.DelegateCommand<object>(this.CancelFilters, this.CanCancelFilters);
            deleteCmd = new Data.DelegateCommand<object>(this.DeleteFilterItem, this.CanDeleteFilterItem);
            clearCmd = new Data.DelegateCommand<object>(this.ClearFilterItem, this.CanClearFilterItem);
            deleteRowCmd = new Data.DelegateCommand<object>(this.DeleteRowFilterItem, this.CanDeleteRowFilterItem);

            // Own field collection, so fields added to it are not shared with other instances
            SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
        }

        // Properties

        /// <summary>
        /// DomainEntityField DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty DomainEntityFieldCollectionProperty =
                DependencyProperty.Register("DomainEntityFieldCollection", typeof(DomainEntityFieldCollection), typeof(DataFilter),
                                            new PropertyMetadata(new DomainEntityFieldCollection(), OnDomainEntityFieldCollectionPropertyChanged));

        private static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            // Get OR Refresh Fields
            df.RefreshListOfDomainEntityFields();

            // Get OR Refresh FilterDescriptors
            df.RefreshFilterItems();
        }

        /// <summary>
        /// Gets or sets the DomainEntityField.
        /// </summary>
        /// <value>The DomainEntityField.</value>
        public DomainEntityFieldCollection DomainEntityFieldCollection
        {
            get { return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection; }
            set { SetValue(DomainEntityFieldCollectionProperty, value); }
        }

        /// <summary>
        /// FilterOperatorLocalizationCollection DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterOperatorLocalizationCollectionProperty =
                DependencyProperty.Register("FilterOperatorLocalizationCollection", typeof(FilterOperatorLocalizationCollection), typeof(DataFilter),
                                            new PropertyMetadata(OnFilterOperatorLocalizationCollectionPropertyChanged));

        private static void OnFilterOperatorLocalizationCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = d as DataFilter;
            if (sender == null)
                return;
        }
        /// <summary>
        /// Gets or sets the FilterOperatorLocalizationCollection.
        /// </summary>
        /// <value>The FilterOperatorLocalizationCollection.</value>
        public FilterOperatorLocalizationCollection FilterOperatorLocalizationCollection
        {
            get { return GetValue(FilterOperatorLocalizationCollectionProperty) as FilterOperatorLocalizationCollection; }
            set { SetValue(FilterOperatorLocalizationCollectionProperty, value); }
        }

        private FilterOperatorWithFieldTypes FilterOperatorWithEntityFieldTypes = new FilterOperatorWithFieldTypes();

        /// <summary>
        /// The list of items to add to the DataGrid for filtering
        /// </summary>
        private List<DataGridFilterItem> dataGridFilterItems
        {
            get; set;
        }

        /// <summary>
        /// Gets the list of availible DomainEntityField values in the associated ViewModel.
        /// </summary>
        /// <value>The ComboBoxListOfDomainEntityFields.</value>
        public List<DomainEntityField> ListOfDomainEntityFields
        {
            get; private set;
        }

        /// <summary>
        /// Gets the btnAddFilter.
        /// </summary>
        /// <value>The AddFilterButton.</value>
        private ButtonBase btnAddFilter
        {
            get; set;
        }

        /// <summary>
        /// Gets the btnDeleteFilter.
        /// </summary>
        /// <value>The RemoveFilterButton.</value>
        private ButtonBase btnDeleteFilter
        {
            get; set;
        }

        /// <summary>
        /// Gets the deleteCmd.
        /// </summary>
        private ICommand deleteCmd
        {
            get; set;
        }

        /// <summary>
        /// Gets the btnClearFilter.
        /// </summary>
        /// <value>The btnClearFilter.</value>
        private ButtonBase btnClearFilter
        {
            get; set;
        }

        /// <summary>
        /// Gets the clearCmd.
        /// </summary>
        private ICommand clearCmd
        {
            get; set;
        }

        /// <summary>
        /// ButtonAddFilterTooltip DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonAddFilterTooltipProperty =
                DependencyProperty.Register("ButtonAddFilterTooltip", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonAddFilterTooltip, OnButtonAddFilterTooltipPropertyChanged));

        private static void OnButtonAddFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strTooltipText = e.NewValue as string;
            // Update Tooltip on ApplyTemplate Element with NEW VALUE
            if ((df.btnAddFilter != null) && !string.IsNullOrEmpty(strTooltipText))
            {
                ToolTipService.SetToolTip(df.btnAddFilter, strTooltipText);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonAddFilterTooltip.
        /// </summary>
        /// <value>The ButtonAddFilterTooltip.</value>
        public string ButtonAddFilterTooltip
        {
            get { return GetValue(ButtonAddFilterTooltipProperty) as string; }
            set
            {
                // Null or empty values are dropped silently and the previous text stays, so these
                // labels can never be blanked through the property.
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonAddFilterTooltipProperty, value);
                }

            }
        }        
        
        /// <summary>
        /// ButtonDeleteFilterTooltip DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteFilterTooltipProperty =
                DependencyProperty.Register("ButtonDeleteFilterTooltip", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonDeleteFilterTooltip, OnButtonDeleteFilterTooltipPropertyChanged));

        private static void OnButtonDeleteFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strTooltipText = e.NewValue as string;
            // Update Tooltip on ApplyTemplate Element with NEW VALUE
            if ((df.btnDeleteFilter != null) && !string.IsNullOrEmpty(strTooltipText))
            {
                ToolTipService.SetToolTip(df.btnDeleteFilter, strTooltipText);
                // The per-row delete tooltip comes from a grid resource and is kept in step with
                // the delete button's tooltip.
                if (df.dgFilter != null) ((DynaObject)df.dgFilter.Resources[DATAFILTER_elementDeleteRowToolTip]).Value = strTooltipText;
            }
        }
        /// <summary>
        /// Gets or sets the ButtonDeleteFilterTooltip.
        /// </summary>
        /// <value>The ButtonDeleteFilterTooltip.</value>
        public string ButtonDeleteFilterTooltip
        {
            get { return GetValue(ButtonDeleteFilterTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonDeleteFilterTooltipProperty, value);
                }
            }
        }        
        
        /// <summary>
        /// ButtonClearFilterTooltip DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonClearFilterTooltipProperty =
                DependencyProperty.Register("ButtonClearFilterTooltip", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonClearFilterTooltip, OnButtonClearFilterTooltipPropertyChanged));

        private static void OnButtonClearFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            string strTooltipText = e.NewValue as string;
            // Update Tooltip on ApplyTemplate Element with NEW VALUE
            if ((df.btnClearFilter != null) && !string.IsNullOrEmpty(strTooltipText))
            {
                ToolTipService.SetToolTip(df.btnClearFilter, strTooltipText);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonClearFilterTooltip.
        /// </summary>
        /// <value>The ButtonClearFilterTooltip.</value>
        public string ButtonClearFilterTooltip
        {
            get { return GetValue(ButtonClearFilterTooltipProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonClearFilterTooltipProperty, value);
                }
            }
        }        
        
        /// <summary>
        /// ButtonApplyContent DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
                DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            string strButtonApplyContent = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.btnApply != null) && !string.IsNullOrEmpty(strButtonApplyContent))
            {
                df.btnApply.Content = strButtonApplyContent;
            }
        }
        /// <summary>
        /// Gets or sets the ButtonApplyContentProperty.
        /// </summary>
        /// <value>The ButtonApplyContentProperty.</value>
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
        /// ButtonCancelContent DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
                DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            string strButtonCancelContent = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.btnCancel != null) && !string.IsNullOrEmpty(strButtonCancelContent))
            {
                df.btnCancel.Content = strButtonCancelContent;
            }
        }
        /// <summary>
        /// Gets or sets the ButtonCancelContentProperty.
        /// </summary>
        /// <value>The ButtonCancelContentProperty.</value>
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
        /// ButtonApplyTooltip DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
                DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strTooltipText = e.NewValue as string;
            // Update Tooltip on ApplyTemplate Element with NEW VALUE
            if ((df.btnApply != null) && !string.IsNullOrEmpty(strTooltipText))
            {
                ToolTipService.SetToolTip(df.btnApply, strTooltipText);
            }
        }
        /// <summary>
        /// Gets or sets the ButtonApplyTooltip.
        /// </summary>
        /// <value>The ButtonApplyTooltip.</value>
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
        /// ButtonCancelTooltip DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
                DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            string strTooltipText = e.NewValue as string;
            // Update Tooltip on ApplyTemplate Element with NEW VALUE
            if ((df.btnCancel != null) && !string.IsNullOrEmpty(strTooltipText))
            {
                ToolTipService.SetToolTip(df.btnCancel, strTooltipText);
            }
        }
        /// <summary>
        /// Gets or sets the ButtonCancelTooltip.
        /// </summary>
        /// <value>The ButtonCancelTooltip.</value>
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
        /// Gets the btnApply.
        /// </summary>
        /// <value>ApplyButton.</value>
        private ButtonBase btnApply
        {
            get; set;
        }

        /// <summary>
        /// Gets the applyCmd.
        /// </summary>
        private ICommand applyCmd
        {
            get; set;
        }

        /// <summary>
        /// Gets the btnCancel.
        /// </summary>
        /// <value>CancelButton.</value>
        private ButtonBase btnCancel
        {
            get; set;
        }

        /// <summary>
        /// Gets the cancelCmd.
        /// </summary>
        private ICommand cancelCmd
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgFilter.
        /// </summary>
        /// <value>The dgFilter.</value>
        private DataGrid dgFilter
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgcFilterPropertyPath.
        /// </summary>
        /// <value>The dgcFilterPropertyPath.</value>
        private DataGridColumn dgcFilterPropertyPath
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgcFilterOperation.
        /// </summary>
        /// <value>The dgcFilterOperation.</value>
        private DataGridColumn dgcFilterOperation
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgcFilterValue.
        /// </summary>
        /// <value>The dgcFilterValue.</value>
        private DataGridColumn dgcFilterValue
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgcFilterIgnoreValue.
        /// </summary>
        /// <value>The dgcFilterIgnoreValue.</value>
        private DataGridColumn dgcFilterIgnoreValue
        {
            get; set;
        }

        /// <summary>
        /// Gets the dgcFilterIsCaseSensitive.
        /// </summary>
        /// <value>The dgcFilterIsCaseSensitive.</value>
        private DataGridColumn dgcFilterIsCaseSensitive
        {
            get; set;
        }

        /// <summary>
        /// Gets the deleteRow.
        /// </summary>
        private ICommand deleteRowCmd
        {
            get; set;
        }

        /// <summary>
        /// DomainDataSource DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
                DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataFilter),
                                            new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;

            // remove handler pointing to old DDS
            if (e.OldValue != null) {
                // The handler is detached from the previous data source before attaching to the
                // new one, so a replaced source no longer drives this control's grid.
                var ddsOld = e.OldValue as DomainDataSource;
                if (ddsOld != null)
                    ddsOld.FilterDescriptors.CollectionChanged -= df.FilterDescriptorsChanged;
            }

            // Get OR Refresh Fields
            df.RefreshListOfDomainEntityFields();

            // Get OR Refresh FilterDescriptors
            df.RefreshFilterItems();

            // add handler pointing to new DDS
            if (df.DomainDataSource != null)
                df.DomainDataSource.FilterDescriptors.CollectionChanged += df.FilterDescriptorsChanged;
        }

        private void RefreshFilterItems()
        {
            // Get FilterDescriptors, create internal copy to avoid updating Source entries (DAL)
            Data.Utilities.GetDDSFilterDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields ?? DomainEntityFieldCollection.ToList(), dataGridFilterItems);

            RefreshControls();
        }

        // DomainDataSource changed property handlers
        private void FilterDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes raised while this control is writing descriptors itself are skipped, so its
            // own apply does not loop back into a reload.
            if (changingFilterDescrs)
                return;

            // External descriptor changes reach the grid only when ListenFilterDescriptorsChanges
            // is true; it defaults to false.
            if (ListenFilterDescriptorsChanges)
                RefreshFilterItems();
        }

        /// <summary>
        /// Gets or sets the DomainDataSource.
        /// </summary>
        /// <value>The DomainDataSource.</value>
        public DomainDataSource DomainDataSource
        {
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set { SetValue(DomainDataSourceProperty, value); }
        }

        /// <summary>
        /// ListenFilterDescriptorsChanges DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ListenFilterDescriptorsChangesProperty =
                DependencyProperty.Register("ListenFilterDescriptorsChanges", typeof(bool), typeof(DataFilter),
                                            new PropertyMetadata(false, OnListenFilterDescriptorsChangesPropertyChanged));

        private static void OnListenFilterDescriptorsChangesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;
            if (e.NewValue != null)
            {
            }
        }

        /// <summary>
        /// Gets or sets the ListenFilterDescriptorsChanges.
        /// </summary>
        /// <value>The ListenFilterDescriptorsChanges.</value>
        [DefaultValue(false)]
        public bool ListenFilterDescriptorsChanges
        {
            get { return (bool)GetValue(ListenFilterDescriptorsChangesProperty); }
            set { SetValue(ListenFilterDescriptorsChangesProperty, value); }
        }

        /// <summary>
        /// FilterPropertyPathHeader DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterPropertyPathHeaderProperty =
                DependencyProperty.Register("FilterPropertyPathHeader", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterPropertyPath, OnFilterPropertyPathHeaderPropertyChanged));

        private static void OnFilterPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strFilterPropertyPathHeader = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.dgcFilterPropertyPath != null) && !string.IsNullOrEmpty(strFilterPropertyPathHeader))
            {
                df.dgcFilterPropertyPath.Header = strFilterPropertyPathHeader;
            }
        }
        /// <summary>
        /// Gets or sets the FilterPropertyPathHeader.
        /// </summary>
        /// <value>The FilterPropertyPathHeader.</value>
        public string FilterPropertyPathHeader
        {
            get { return GetValue(FilterPropertyPathHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(FilterPropertyPathHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// FilterOperationHeader DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterOperationHeaderProperty =
                DependencyProperty.Register("FilterOperationHeader", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterOperation, OnFilterOperationHeaderPropertyChanged));

        private static void OnFilterOperationHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strFilterOperationHeader = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.dgcFilterOperation != null) && !string.IsNullOrEmpty(strFilterOperationHeader))
            {
                df.dgcFilterOperation.Header = strFilterOperationHeader;
            }
        }
        /// <summary>
        /// Gets or sets the FilterOperationHeader.
        /// </summary>
        /// <value>The FilterOperationHeader.</value>
        public string FilterOperationHeader
        {
            get { return GetValue(FilterOperationHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(FilterOperationHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// FilterValueHeader DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterValueHeaderProperty =
                DependencyProperty.Register("FilterValueHeader", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterValue, OnFilterValueHeaderPropertyChanged));

        private static void OnFilterValueHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strFilterValueHeader = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.dgcFilterValue != null) && !string.IsNullOrEmpty(strFilterValueHeader))
            {
                df.dgcFilterValue.Header = strFilterValueHeader;
            }
        }
        /// <summary>
        /// Gets or sets the FilterValueHeader.
        /// </summary>
        /// <value>The FilterValueHeader.</value>
        public string FilterValueHeader
        {
            get { return GetValue(FilterValueHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(FilterValueHeaderProperty, value);
                }
            }
        }        
        
        /// <summary>
        /// FilterIgnoreValueHeader DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterIgnoreValueHeaderProperty =
                DependencyProperty.Register("FilterIgnoreValueHeader", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterIgnoreValue, OnFilterIgnoreValueHeaderPropertyChanged));

        private static void OnFilterIgnoreValueHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strFilterIgnoreValueHeader = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.dgcFilterIgnoreValue != null) && !string.IsNullOrWhiteSpace(strFilterIgnoreValueHeader))
            {
                df.dgcFilterIgnoreValue.Header = strFilterIgnoreValueHeader;
            }
        }
        /// <summary>
        /// Gets or sets the FilterIgnoreValueHeader.
        /// </summary>
        /// <value>The FilterIgnoreValueHeader.</value>
        public string FilterIgnoreValueHeader
        {
            get { return GetValue(FilterIgnoreValueHeaderProperty) as string; }
            set
            {
                // This header and IsCaseSensitive use IsNullOrWhiteSpace and reject
                // whitespace-only text, unlike the other labels.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    SetValue(FilterIgnoreValueHeaderProperty, value);
                }
            }
        }   

        /// <summary>
        /// FilterIsCaseSensitiveHeader DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty FilterIsCaseSensitiveHeaderProperty =
                DependencyProperty.Register("FilterIsCaseSensitiveHeader", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterIsCaseSensitive, OnFilterIsCaseSensitiveHeaderPropertyChanged));

        private static void OnFilterIsCaseSensitiveHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataFilter df = d as DataFilter;
            if (df == null)
                return;

            string strFilterIsCaseSensitiveHeader = e.NewValue as string;
            // Update Content on ApplyTemplate Element with NEW VALUE
            if ((df.dgcFilterIsCaseSensitive != null) && !string.IsNullOrWhiteSpace(strFilterIsCaseSensitiveHeader))
            {
                df.dgcFilterIsCaseSensitive.Header = strFilterIsCaseSensitiveHeader;
            }
        }

        /// <summary>
        /// Gets or sets the FilterIsCaseSensitiveHeader.
        /// </summary>
        /// <value>The FilterIsCaseSensitiveHeader.</value>
        public string FilterIsCaseSensitiveHeader
        {
            get { return GetValue(FilterIsCaseSensitiveHeaderProperty) as string; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    SetValue(FilterIsCaseSensitiveHeaderProperty, value);
                }
            }
        }

        /// <summary>
        /// ExcludeFieldList DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty ExcludeFieldListProperty =
                DependencyProperty.Register("ExcludeFieldList", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(string.Empty, OnExcludeFieldListPropertyChanged));

        private static void OnExcludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;
        }
        /// <summary>
        /// Gets or sets the ExcludeFieldList.
        /// </summary>
        /// <value>The ExcludeFieldList.</value>
        public string ExcludeFieldList
        {
            get { return (string)GetValue(ExcludeFieldListProperty); }
            set { SetValue(ExcludeFieldListProperty, value); }
        }

        /// <summary>
        /// IncludeFieldList DependencyProperty. 
        /// </summary>
        public static readonly DependencyProperty IncludeFieldListProperty =
                DependencyProperty.Register("IncludeFieldList", typeof(string), typeof(DataFilter),
                                            new PropertyMetadata(string.Empty, OnIncludeFieldListPropertyChanged));

        private static void OnIncludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var df = d as DataFilter;
            if (df == null)
                return;
        }

        /// <summary>
        /// Gets or sets the IncludeFieldList.
        /// </summary>
        /// <value>The IncludeFieldList.</value>
        public string IncludeFieldList
        {
            get { return (string)GetValue(IncludeFieldListProperty); }
            set { SetValue(IncludeFieldListProperty, value); }
        }

        // Events
        /// <summary>
        /// Occurs when OnApplyButtonBeforeClick.
        /// </summary>
        public event EventHandler OnApplyButtonBeforeClick;

        /// <summary>
        /// Occurs when OnCancelButtonBeforeClick.
        /// </summary>
        public event EventHandler OnCancelButtonBeforeClick;
        
        /// <summary>
        /// Occurs when OnApplyButtonAfterClick.
        /// </summary>
        public event EventHandler OnApplyButtonAfterClick;

        /// <summary>
        /// Occurs when OnCancelButtonAfterClick.
        /// </summary>
        public event EventHandler OnCancelButtonAfterClick;

        /// <summary>
        /// Occurs when OnCanCancel.
        /// </summary>
        public event Data.CanCancelEventHandler OnCanCancel;

        /// <summary>
        /// Occurs when DataGrid cell editor is prepared for editing.
        /// </summary>
        public event EventHandler CellEditorPrepared;

        /// <summary>
        /// Gets or sets a value indicating whether this Control is currently changing filters internally.
        /// </summary>
        private bool changingFilterDescrs = false;

        // Virtual methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        public override void OnApplyTemplate()
        {
            // This is the procedure to load TemplatePart elements from the theme

            base.OnApplyTemplate();

            // detach from any old control
            if (btnAddFilter != null)
            {
                // The add button uses a Click handler, while the other buttons use commands whose
                // enabled state follows CanExecute.
                btnAddFilter.Click -= new RoutedEventHandler(OnButtonAddFilterClick);
            }
            // Get the Add button
            btnAddFilter = GetTemplateChild(DATAFILTER_elementButtonAddFilter) as ButtonBase;
            if (btnAddFilter != null)
            {
                btnAddFilter.Click += new RoutedEventHandler(OnButtonAddFilterClick);
                // The tooltip and content changed-handlers only affect parts that already exist,
                // so current values are copied onto the parts here when the template loads.
                ToolTipService.SetToolTip(btnAddFilter, ButtonAddFilterTooltip);
            }
            
            // detach from any old control
            if (btnDeleteFilter != null)
            {
                btnDeleteFilter.Command = null;
            }
            // Get the Remove button
            btnDeleteFilter = GetTemplateChild(DATAFILTER_elementButtonDeleteFilter) as ButtonBase;
            if (btnDeleteFilter != null)
            {
                btnDeleteFilter.Command = deleteCmd;
                ToolTipService.SetToolTip(btnDeleteFilter, ButtonDeleteFilterTooltip);
            }
            
            // detach from any old control
            if (btnClearFilter != null)
            {
                btnClearFilter.Command = null;
            }
            // Get the clear button
            btnClearFilter = GetTemplateChild(DATAFILTER_elementButtonClearFilter) as ButtonBase;
            if (btnClearFilter != null)
            {
                btnClearFilter.Command = clearCmd;
                ToolTipService.SetToolTip(btnClearFilter, ButtonClearFilterTooltip);
            }

            // detach from any old control
            if (btnApply != null)
            {
                btnApply.Command = null;
            }
            // Get the Apply button
            btnApply = GetTemplateChild(DATAFILTER_elementButtonApply) as ButtonBase;
            if (btnApply != null)
            {
                btnApply.Command = applyCmd;
                btnApply.Content = ButtonApplyContent;
                ToolTipService.SetToolTip(btnApply, ButtonApplyTooltip);
            }
            
            // detach from any old control
            if (btnCancel != null)
            {
                btnCancel.Command = null;
            }
            // Get the Cancel button
            btnCancel = GetTemplateChild(DATAFILTER_elementButtonCancel) as ButtonBase;
            if (btnCancel != null)
            {
                btnCancel.Command = cancelCmd;
                btnCancel.Content = ButtonCancelContent;
                ToolTipService.SetToolTip(btnCancel, ButtonCancelTooltip);
            }
             
            // Get the FilterPropertyPath column
            dgcFilterPropertyPath = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterPropertyPath) as DataGridColumn;
            if (dgcFilterPropertyPath != null)
            {
                dgcFilterPropertyPath.Header = FilterPropertyPathHeader;
            }
            
            // Get the FilterOperation column
            dgcFilterOperation = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterOperation) as DataGridColumn;
            if (dgcFilterOperation != null)
            {
                dgcFilterOperation.Header = FilterOperationHeader;
            }
            
            // Get the FilterValue column
            dgcFilterValue = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterValue) as DataGridColumn;
            if (dgcFilterValue != null)
            {
                dgcFilterValue.Header = FilterValueHeader;
            }

            // Get the filterIgnoreValue column
            dgcFilterIgnoreValue = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterIgnoreValue) as DataGridColumn;
            if (dgcFilterIgnoreValue != null)
            {
                dgcFilterIgnoreValue.Header = FilterIgnoreValueHeader;
            }

            // Get the filterIsCaseSensitive column
            dgcFilterIsCaseSensitive = GetTemplateChild(DATAFILTER_elementDataGridColumnFilterIsCaseSensitive) as DataGridColumn;
            if (dgcFilterIsCaseSensitive != null)
            {
                dgcFilterIsCaseSensitive.Header = FilterIsCaseSensitiveHeader;
            }

            // detach from any old control
            if (dgFilter != null)
            {
                dgFilter.PreparingCellForEdit -= new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridFilterPreparingCellForEdit);
                // Handlers and resource values are released from the old grid before the new
                // template part is read, so a discarded template no longer calls into this
                // control.
                dgFilter.SelectionChanged -= dgFilter_SelectionChanged;
                ((DynaCommand)dgFilter.Resources[DATAFILTER_elementDeleteRowCmd]).Value = null;
                ((DynaObject)dgFilter.Resources[DATAFILTER_elementDeleteRowToolTip]).Value = null;
            }
            // Get the dgFilter ctl
            dgFilter = GetTemplateChild(DATAFILTER_elementDataGridFilter) as DataGrid;
            if (dgFilter != null)
            {
                // Set the filter ItemsSource
                Data.Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);

                // Subscribe to PreparingCellForEdit EventHandler
                dgFilter.PreparingCellForEdit += new EventHandler<DataGridPreparingCellForEditEventArgs>(this.OnDataGridFilterPreparingCellForEdit);

                dgFilter.SelectionChanged += dgFilter_SelectionChanged;

                // Init Virtual delete button resources
                ((DynaCommand)dgFilter.Resources[DATAFILTER_elementDeleteRowCmd]).Value = deleteRowCmd;
                ((DynaObject)dgFilter.Resources[DATAFILTER_elementDeleteRowToolTip]).Value = ButtonDeleteFilterTooltip;
            }
        }

        void dgFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The return values are ignored; the calls only re-evaluate the commands so the delete
            // buttons follow the grid selection.
            deleteCmd.CanExecute(null);
            deleteRowCmd.CanExecute(null);
        }

        // Private methods

        /// <summary>
        /// Retrieves the DomainEntityField list of field names and types in the ViewModel class, specificly included/excluded with IncludeFieldList and ExcludeFieldList
        /// </summary>
        private void RefreshListOfDomainEntityFields()
        {
            // Nothing is loaded in the designer or without a data source, leaving
            // ListOfDomainEntityFields as it was.
            if (!DesignerProperties.GetIsInDesignMode(this) && (DomainDataSource != null))
            {
                // Include and exclude lists are read only when fields are loaded; changing them
                // later does not reload the list.
                ListOfDomainEntityFields = Data.Utilities.GetListOfDomainEntityFields(
                    DomainDataSource,
                    Data.Utilities.ParseStringAsListOfString(IncludeFieldList),
                    Data.Utilities.ParseStringAsListOfString(ExcludeFieldList),
                    DomainEntityFieldCollection);
            }
        }

        /// <summary>
        /// Event handler for OnDataFilterLayoutUpdated, using it to get the list of DomainEntityField names/types from the ViewModel class
        /// </summary>
        /// <param name="sender">Sender object (DataFilterControl).</param>
        /// <param name="e">Event args.</param>
        private void OnDataFilterLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated event called multiple times, but we only need to retrieve the ViewModel FIELDS list once
            if (ListOfDomainEntityFields == null)
                RefreshListOfDomainEntityFields();
        }

        /// <summary>
        /// Handler for updating Can* Command Properties (called by OnCollectionChanged (propertychanged) and notifyChange CellComboBoxSelectionChanged (propertyStore's) )
        /// </summary>
        private void RefreshCommands()
        {
            // Calling CanExecute is how these commands are refreshed; any result is discarded.
            applyCmd.CanExecute(null);
            cancelCmd.CanExecute(null);
            deleteCmd.CanExecute(null);
            clearCmd.CanExecute(null);
            deleteRowCmd.CanExecute(null);
        }

        /// <summary>
        /// Handler for updating Control Properties (called by Apply, Cancel)
        /// </summary>
        private void RefreshControls()
        {
            // Update the grid
            Data.Utilities.DataGridRefreshItemsSource(dgFilter, dataGridFilterItems);
        
            // RefreshCommands if invoked propertychanged, Apply, Cancel.
            RefreshCommands();
        }

        /// <summary>
        /// Event handler for clicking the button that adds filter fields.
        /// </summary>
        /// <param name="sender">Sender object (Button).</param>
        /// <param name="e">Event args.</param>
        private void OnButtonAddFilterClick(object sender, RoutedEventArgs e)
        {
            AddFilterItem();
        }

        // DataGrid CellEditor events

        /// <summary>
        /// Event handler for cell edit preparation, determines which cell to edit and processes it based off the "FilterColName" Tag.
        /// </summary>
        /// <param name="sender">Sender object (DataGrid).</param>
        /// <param name="e">Event args.</param>
        private void OnDataGridFilterPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Get editingElement, continue if not null
            var editingElement = e.EditingElement; if (editingElement == null) return;

            // Retrieve editor tag from columnDisplayIndex and continue if tag is valid/assigned; else set control properties from tag
            var editorTag = e.Column.GetValue(FrameworkElement.NameProperty) as string;
            // Columns are recognised by their template part name; a column without a Name gets no
            // special handling and CellEditorPrepared is not raised for it.
            if (string.IsNullOrWhiteSpace(editorTag)) return;

            // Create a local flag allowing us to track if a combobox has fired its OnSelectionChanged event and it's passed once to make sure it doesn't fire it again.
            bool cancelCurrentInvocation = false;

            // SelectedItem object from the Grid
            var dgSelectedItem = dgFilter.SelectedItem as DataGridFilterItem;

            switch (editorTag)
            {
                case DATAFILTER_elementDataGridColumnFilterPropertyPath:
                    if (editingElement.GetType() == typeof(ComboBox))
                    {
                        var cb = e.EditingElement as ComboBox; if (cb == null) return;
                        
                        // The handler is removed before ItemsSource and SelectedItem are set, so
                        // filling the combo box does not count as a user choice. It is attached
                        // again afterwards and removing it first also prevents adding it twice
                        // when the same editor is reused.
                        cb.SelectionChanged -= new SelectionChangedEventHandler(OnFilterPropertyPathComboBoxSelectionChanged);

                        // Define combobox DisplayMemberPath as localized string name for DomainEntityFields
                        cb.DisplayMemberPath = "DisplayName";
                        cb.ItemsSource = ListOfDomainEntityFields;
                        // The current field of the row is preselected by matching PropertyPath; if
                        // nothing matches, the combo box is left with no selection.
                        if (dgFilter.SelectedItem != null) cb.SelectedItem = ListOfDomainEntityFields.FirstOrDefault(r => r.PropertyPath == dgSelectedItem.FilterDescriptor.PropertyPath);

                        cb.SelectionChanged += new SelectionChangedEventHandler(this.OnFilterPropertyPathComboBoxSelectionChanged);
                        // Combo box columns are fully handled here, which keeps them out of the
                        // TextBox and CheckBox wiring below.
                        cancelCurrentInvocation = true;
                    }
                    break;
                case DATAFILTER_elementDataGridColumnFilterOperation:
                    if (editingElement.GetType() == typeof(ComboBox))
                    {
                        var cb = e.EditingElement as ComboBox;
                        // The operator list is built before the null check on the combo box and
                        // reads dgSelectedItem directly, so this case requires a selected
                        // DataGridFilterItem.
                        var filterOperatorList = Data.Utilities.GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection, FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(dgSelectedItem.FieldType));
                        if (cb == null) return;

                        cb.SelectionChanged -= new SelectionChangedEventHandler(OnFilterOperationComboBoxSelectionChanged);

                        cb.ItemsSource = filterOperatorList;
                        // The row's operator is converted to its localized name so that it can be
                        // compared with the localized strings in the list.
                        if (dgFilter.SelectedItem != null) cb.SelectedItem = filterOperatorList.FirstOrDefault(r => r == Data.Utilities.GetLocalizationByFilterOperator(dgSelectedItem.FilterDescriptor.Operator, FilterOperatorLocalizationCollection));

                        cb.SelectionChanged += new SelectionChangedEventHandler(OnFilterOperationComboBoxSelectionChanged);
                        cancelCurrentInvocation = true;
                    }
                    break;
            }

            if (!cancelCurrentInvocation)
            {
                if (editingElement is TextBox)
                {
                    (editingElement as TextBox).TextChanged += (this.DataGridFilter_CellTextChanged);
                    // The current value is pushed to the source right away so the command states
                    // match the cell as soon as editing starts.
                    processCellChanges(editingElement);
                }
                else if (editingElement is CheckBox)
                {
                    (editingElement as CheckBox).Click += (this.DataGridFilter_CellCheckBoxClick);
                    processCellChanges(editingElement);
                }
            }

            // Fire Event if it has been set
            if (CellEditorPrepared != null) CellEditorPrepared(editingElement, null);
        }

        private void processCellChanges(object ed)
        {
            if (ed is CheckBox)
            {
                // The binding is pushed on each click or keystroke instead of waiting for the cell
                // edit to commit, so Apply and Cancel become enabled while the user is still
                // typing.
                var bindingExpression = (ed as CheckBox).GetBindingExpression(CheckBox.IsCheckedProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();

                RefreshCommands();
            }
            else if (ed is TextBox)
            {
                var bindingExpression = (ed as TextBox).GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateSource();

                RefreshCommands();
            }
        }

        private void DataGridFilter_CellCheckBoxClick(object sender, RoutedEventArgs e)
        {
            processCellChanges(sender);
        }

        private void DataGridFilter_CellTextChanged(object sender, TextChangedEventArgs e)
        {
            processCellChanges(sender);
        }

        // Event handler for DataGrid's ComboBoxes
        private void OnFilterPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set Combobox and SelectedItem of combobox
            DomainEntityField selectedField = ((ComboBox)sender).SelectedItem as DomainEntityField;
            DataGridFilterItem dgSelectedItem = dgFilter.SelectedItem as DataGridFilterItem;
            // The grid's selected item must be a DataGridFilterItem and the combo box must have a
            // DomainEntityField selected; otherwise nothing is changed.
            if ((dgFilter.SelectedItem == null) || (selectedField == null) || (dgSelectedItem == null)) return;
            
            // update the filter PropertyPath value
            dgSelectedItem.FilterDescriptor.PropertyPath = selectedField.PropertyPath;

            // Get the operators available for the field type
            var filterOperatorList = FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(dgSelectedItem.FieldType);

            // No need to update the grid since Combobox has already updated the dataGridFilterItems collection...
            if ((filterOperatorList == null) || (filterOperatorList.Count == 0))
                RefreshCommands();
            else {
                // An operator that is not valid for the new field type is replaced by the first
                // one in the list; a valid operator is kept.
                if (!filterOperatorList.Contains(dgSelectedItem.FilterDescriptor.Operator))
                {
                    // Set Default Filter Operator
                    dgSelectedItem.FilterDescriptor.Operator = filterOperatorList[0];
                }
                RefreshCommands();
            }    
        }

        // Event handler for FilterDescriptor's operators' ComboBox
        private void OnFilterOperationComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set Combobox and SelectedItem of combobox
            var selectedOperation = ((ComboBox)sender).SelectedItem as string;

            // if any one of those are empty, exit.
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter.SelectedItem == null) || (selectedOperation == null)) return;

            // SelectedItem of the grid
            var dgSelectedItem = (dgFilter.SelectedItem as DataGridFilterItem);

            // update the filter operator
            dgSelectedItem.FilterDescriptor.Operator = Data.Utilities.GetFilterOperatorByLocalization(selectedOperation, FilterOperatorLocalizationCollection);
            RefreshCommands();
        }

        // Command, AddFilterItem
        /// <summary>
        /// Adds a filter item to the DataGrid.
        /// </summary>
        private bool AddFilterItem()
        {
            // If we don't have any fields to declare our combobox with, just exit...
            if ((ListOfDomainEntityFields == null) || (ListOfDomainEntityFields.Count == 0))
            {
                if (Debugger.IsAttached) { Debug.WriteLine("Method: AddFilterItem, ListOfDomainEntityFields == null OR ListOfDomainEntityFields.Count == 0, exiting."); }
                return false;
            }

            // GetFilterOperatorListByFieldType
            var filterOperators = FilterOperatorWithEntityFieldTypes.GetFilterOperatorListByFieldType(ListOfDomainEntityFields[0].PropertyType);
            var filterOperatorList = Data.Utilities.GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection, filterOperators);

            // If there's no items to add to the grid, exit..
            if ((dataGridFilterItems == null) || (filterOperatorList == null) || (filterOperatorList.Count == 0))
            {
                if (Debugger.IsAttached) { Debug.WriteLine("Method: AddFilterItem, dataGridFilterItems == null OR filterOperatorList == null OR filterOperatorList.Count == 0, exiting."); }
                return false;
            }

            // Add the filter and init its value for filtering
            dataGridFilterItems.Add(new DataGridFilterItem(ListOfDomainEntityFields) 
            { 
                FilterDescriptor = new FilterDescriptor() { PropertyPath = ListOfDomainEntityFields[0].PropertyPath, 
                                                            Operator = Data.Utilities.GetFilterOperatorByLocalization(filterOperatorList[0], FilterOperatorLocalizationCollection), 
                                                            Value = "0", 
                                                            IgnoredValue = string.Empty },
            });
            
            // The row list is a plain List with no change notification, so the grid has to be
            // given its items again.
            RefreshControls();

            return true;
        }

        // Command, DeleteFilterItem
        /// <summary>
        /// Deletes a filter item in the DataGrid.
        /// </summary>
        private void DeleteFilterItem(object param)
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter.SelectedItem == null))
                return;

            // Handle Multiple Selection
            if (dgFilter.SelectedItems.Count > 1)
            {
                // The selected items are copied first because removing rows changes SelectedItems
                // while it is being enumerated.
                List<Object> selectedItemsCopy = new List<object>();
                foreach (var item in dgFilter.SelectedItems)
                    selectedItemsCopy.Add(item);

                foreach (var item in selectedItemsCopy)
                    dataGridFilterItems.Remove((DataGridFilterItem)item);
            }
            else
                dataGridFilterItems.Remove((DataGridFilterItem)dgFilter.SelectedItem);

            RefreshControls();
        }

        /// <summary>
        /// Determines whether this instance can delete filter item the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can delete filter item the specified param; otherwise, <c>false</c>.</returns>
        private bool CanDeleteFilterItem(object param)
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter == null) || (dgFilter.SelectedItem == null))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Deletes a filter item in the DataGrid.
        /// </summary>
        private void DeleteRowFilterItem(object param)
        {
            // The per-row delete only acts when exactly one row is selected; removing several rows
            // is done by DeleteFilterItem.
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter.SelectedItem == null) || (dgFilter.SelectedItems.Count != 1))
                return;

            dataGridFilterItems.Remove((DataGridFilterItem)dgFilter.SelectedItem);

            RefreshControls();
        }

        /// <summary>
        /// Determines whether this instance can delete filter item the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance can delete filter item the specified param; otherwise, <c>false</c>.</returns>
        private bool CanDeleteRowFilterItem(object param)
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0) || (dgFilter == null) || (dgFilter.SelectedItem == null) || (dgFilter.SelectedItems.Count != 1))
                return false;
            else
                return true;
        }

        // Command, ClearFilterItem
        private void ClearFilterItem(object param = null)
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0))
                return;

            while (dataGridFilterItems.Count > 0)
            {
                // Items are removed one by one from the front until the list is empty.
                dataGridFilterItems.RemoveAt(0);
            }
            RefreshControls();
        }

        private bool CanClearFilterItem(object param)
        {
            if ((dataGridFilterItems == null) || (dataGridFilterItems.Count == 0))
                return false;
            else
                return true;
        }

        // Command ApplyFilters
        /// <summary>
        /// Applies the filters.
        /// </summary>
        /// <param name="param">The param.</param>
        public void ApplyFilters(object param = null)
        {
            if (OnApplyButtonBeforeClick != null)
            {
                OnApplyButtonBeforeClick(this, null);
            }
            
            if (DomainDataSource != null)
            {
                // Raised while this control writes the grid items back, so
                // FilterDescriptorsChanged ignores the resulting collection notifications instead
                // of reloading the grid from the half-written descriptors. The try/finally resets
                // the flag even if the copy throws, otherwise every later external change would be
                // ignored too.
                changingFilterDescrs = true;
                try 
                {
                    // The data source is disabled around the copy so that replacing several
                    // descriptors one by one does not start a load per change; it is enabled again
                    // only after the whole set is in place.
                    DomainDataSource.IsEnabled = false;
                    Data.Utilities.SetToDDSFilterDescriptorsCopy(DomainDataSource, dataGridFilterItems);
                    DomainDataSource.IsEnabled = true;
                }
                finally 
                {
                    changingFilterDescrs = false;
                }
            }

            // Event handle custom
            if (OnApplyButtonAfterClick != null)
            {
                OnApplyButtonAfterClick(this, null);

                // Finally, finish refreshing items from the DomainDataSource
                if ((DomainDataSource != null) && (!ListenFilterDescriptorsChanges))
                {
                    DomainDataSource.IsEnabled = false;
                    // The grid is rebuilt from what the data source now holds, so any change the
                    // after-click handler made to the descriptors shows up in the rows.
                    Data.Utilities.GetDDSFilterDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridFilterItems);
                    DomainDataSource.IsEnabled = true;
                    
                    RefreshControls();
                    // Returning here skips the two CanExecute calls below, since RefreshControls
                    // has already re-evaluated every command.
                    return;
                }
            }

            // if the collectionChange has not refreshed UI, refresh here..
            if (DomainDataSource != null)
            {
                // Only apply and cancel are re-evaluated here, because applying changes the data
                // source descriptors but not the grid rows or selection.
                applyCmd.CanExecute(null);
                cancelCmd.CanExecute(null);
            }
        }

        /// <summary>
        /// Determines whether this instance [can apply filters] the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance [can apply filters] the specified param; otherwise, <c>false</c>.</returns>
        public bool CanApplyFilters(object param)
        {
            // Apply is offered only when the grid items differ from the data source descriptors,
            // so it stays disabled right after an apply or cancel until the user edits something.
            if (DomainDataSource != null)
                return !(Data.Utilities.DDSFilterDescriptorsEqual(DomainDataSource, dataGridFilterItems));
            else
                return false;
        }

        /// <summary>
        /// Cancels the filters.
        /// </summary>
        /// <param name="param">The param.</param>
        public void CancelFilters(object param = null)
        {
            if (OnCancelButtonBeforeClick != null)
            {
                OnCancelButtonBeforeClick(this, null);
            }

            // update filter instance from the control filter descriptor collection
            if (DomainDataSource != null)
            {
                DomainDataSource.IsEnabled = false;
                // Cancel discards grid edits by copying the data source's current descriptors back
                // over the grid items, again with loading disabled during the copy.
                Data.Utilities.GetDDSFilterDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridFilterItems);
                DomainDataSource.IsEnabled = true;
            }

            // Event handle custom
            if (OnCancelButtonAfterClick != null)
            {
                // The after-click handler may change the data source descriptors; the flag keeps
                // those notifications from reloading the grid in the middle of the handler. The
                // rows are reloaded once afterwards instead.
                changingFilterDescrs = true;
                try 
                {
                    OnCancelButtonAfterClick(this, null);
                }
                finally 
                {
                    changingFilterDescrs = false;
                }
            }

            // update the grid again if not already updated
            if (DomainDataSource != null)
                RefreshFilterItems();
        }

        /// <summary>
        /// Determines whether this instance [can cancel filters] the specified param.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns><c>true</c> if this instance [can cancel filters] the specified param; otherwise, <c>false</c>.</returns>
        public bool CanCancelFilters(object param)
        {
            if (DomainDataSource != null)
            {
                // A subscriber to OnCanCancel fully decides whether cancel is enabled; without
                // one, cancel needs at least one descriptor on the data source.
                if (OnCanCancel != null) 
                    return OnCanCancel(this, null);
                else
                    return (DomainDataSource.FilterDescriptors.Count > 0);
            }
            else
                return false;

        }
    }
}
