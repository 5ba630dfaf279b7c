using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// DataFilter Class - UI Control which aids in filtering DomainDataSource
    /// </summary>
    public class DataFilter : Control
    {
        #region Class Variables

        #region class constants

        private const int UnspecifiedOrder = 10000;

        private const string DATAFILTER_elementButtonAddFilter = "btnAddFilter";
        private const string DATAFILTER_elementButtonDeleteFilter = "btnDeleteFilter";
        private const string DATAFILTER_elementButtonClearFilter = "btnClearFilter";

        private const string DATAFILTER_elementButtonApply = "btnApply";
        private const string DATAFILTER_elementButtonCancel = "btnCancel";

        private const string DATAFILTER_elementDataGridColumnFilterPropertyPath = "dgcFilterPropertyPath";
        private const string DATAFILTER_elementDataGridColumnFilterOperation = "dgcFilterOperation";
        private const string DATAFILTER_elementDataGridColumnFilterValue = "dgcFilterValue";

        private const string DATAFILTER_elementDataGridFilter = "dgFilter";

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
        
        #endregion class constants

        #region class fields

        /// <summary>
        /// Lazily filled caches behind ListOfPropertyPathNames and ListOfFilterOperationNames; null
        /// means not yet built.
        /// </summary>
        private IList<string> _ListOfPropertyPathNames { get; set; }
        private IList<string> _ListOfFilterOperationNames { get; set; }

        private ButtonBase btnAddFilter { get; set; }        // Button to add filter to filterDescriptor (collection)
        private ButtonBase btnDeleteFilter { get; set; }     // Button to delete current filter from filterDescriptor (collection)
        private ButtonBase btnClearFilter { get; set; }      // button to clear all the filters applied in filterDescriptor (collection)
        private ButtonBase btnApply { get; set; }            // Button to apply filters
        private ButtonBase btnCancel { get; set; }           // Button to cancel filters

        private DataGrid dgFilter { get; set; }

        private DataGridColumn dgcFilterPropertyPath { get; set; }   // Display Header name for FilterDescriptor.PropertyPath column in dgFilter
        private DataGridColumn dgcFilterOperation { get; set; }      // Display Header name for FilterDescriptor.Operation column in dgFilter
        private DataGridColumn dgcFilterValue { get; set; }          // Display Header name for FilterDescriptor.Value column in dgFilter

        /// <summary>
        /// Working copy of the DomainDataSource's filters that the grid edits. It is replaced on
        /// DomainDataSource change and on Cancel, and copied out on Apply.
        /// </summary>
        public FilterDescriptorCollection FilterDescriptors { get; set; }

        #endregion class fields

        #endregion Class Variables


        #region Properties


        public IList<string> ListOfPropertyPathNames
        {
            get
            {
                // NOTE: ListOfPropertyPathNames is initialized once per DomainDataSource
                if (_ListOfPropertyPathNames == null)
                {
                    // The list is built from the DomainDataSource on the first read and then
                    // cached until a different DomainDataSource is set.
                    _ListOfPropertyPathNames = Utilities.GetListOfPropertyPathNames(DomainDataSource);
                }
                return _ListOfPropertyPathNames;
            }
        }

        public IList<string> ListOfFilterOperationNames
        {
            get
            {
                // NOTE: ListOfFilterOperationNames is initialized only once
                if (_ListOfFilterOperationNames == null)
                {
                    // The operator names are cached after the first read. They do not depend on
                    // the DomainDataSource.
                    _ListOfFilterOperationNames = Utilities.GetListOfFilterOperationNames();
                }
                return _ListOfFilterOperationNames;
            }
        }

        #region DataFilter.ButtonAddFilterTooltip - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonAddFilterTooltip Dependency property as the backing store for ButtonAddFilterTooltip, which is the tooltip description for "Add Filter" button
        /// </summary>
        public static readonly DependencyProperty ButtonAddFilterTooltipProperty =
            DependencyProperty.Register(
                "ButtonAddFilterTooltip",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonAddFilterTooltip, OnButtonAddFilterTooltipPropertyChanged));

        private static void OnButtonAddFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonAddFilterTooltipPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonAddFilter.ToolTip
            string NewValue = e.NewValue as string;
            // Only a non-empty value is applied, and only once the part exists. Otherwise the
            // value is picked up later in OnApplyTemplate.
            if ((dataFilterRef.btnAddFilter != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_AddFilter
                System.Windows.Controls.ToolTipService.SetToolTip(dataFilterRef.btnAddFilter, NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonAddFilterTooltip property.  This dependency property 
        /// indicates tooltip description for btnAddFilter element in the control.
        /// </summary>
        public string ButtonAddFilterTooltip
        {
            get
            {
                return base.GetValue(ButtonAddFilterTooltipProperty) as string;
            }
            set
            {
                // Null or empty values are ignored, so the previous tooltip (initially the
                // default) stays in place. The same rule holds for every text property of this
                // control.
                if (!string.IsNullOrEmpty(value))
                {
                    base.SetValue(ButtonAddFilterTooltipProperty, value);
                }
            }
        }

        #endregion DataFilter.ButtonAddFilterTooltip - DependencyProperty


        #region DataFilter.ButtonDeleteFilterTooltip - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonDeleteFilterTooltip Dependency property as the backing store for ButtonDeleteFilterTooltip, which is the tooltip description for "Delete Filter" button
        /// </summary>
        public static readonly DependencyProperty ButtonDeleteFilterTooltipProperty =
            DependencyProperty.Register(
                "ButtonDeleteFilterTooltip",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonDeleteFilterTooltip, OnButtonDeleteFilterTooltipPropertyChanged));

        private static void OnButtonDeleteFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonDeleteFilterTooltipPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonDeleteFilter.ToolTip
            string NewValue = e.NewValue as string;
            if ((dataFilterRef.btnDeleteFilter != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_DeleteFilter
                System.Windows.Controls.ToolTipService.SetToolTip(dataFilterRef.btnDeleteFilter, NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonDeleteFilterTooltip property.  This dependency property 
        /// indicates tooltip description for btnDeleteFilter element in the control.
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

        #endregion DataFilter.ButtonDeleteFilterTooltip - DependencyProperty


        #region DataFilter.ButtonClearFilterTooltip - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonClearFilterTooltip Dependency property as the backing store for ButtonClearFilterTooltip, which is the tooltip description for "Clear Filter" button
        /// </summary>
        public static readonly DependencyProperty ButtonClearFilterTooltipProperty =
            DependencyProperty.Register(
                "ButtonClearFilterTooltip",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonClearFilterTooltip, OnButtonClearFilterTooltipPropertyChanged));

        private static void OnButtonClearFilterTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonClearFilterTooltipPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonClearFilter.ToolTip
            string NewValue = e.NewValue as string;
            if ((dataFilterRef.btnClearFilter != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_ClearFilter
                System.Windows.Controls.ToolTipService.SetToolTip(dataFilterRef.btnClearFilter, NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonClearFilterTooltip property.  This dependency property 
        /// indicates tooltip description for btnClearFilter element in the control.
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

        #endregion DataFilter.ButtonClearFilterTooltip - DependencyProperty


        #region DataFilter.ButtonApplyContent - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonApplyContent Dependency property as the backing store for ButtonApplyContent, which is the Label name to display on "Apply" button
        /// </summary>
        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register(
                "ButtonApplyContent",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonApplyContentPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonApply.Content
            string NewValue = e.NewValue as string;
            // An empty label is never applied to the button; the previous content stays.
            if ((dataFilterRef.btnApply != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_Apply
                dataFilterRef.btnApply.Content = NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the ButtonApplyContent property.  This dependency property 
        /// indicates the label content for btnApply element in the control.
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

        #endregion DataFilter.ButtonApplyContent - DependencyProperty


        #region DataFilter.ButtonCancelContent - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonCancelContent Dependency property as the backing store for ButtonCancelContent, which is the Label name to display on "Cancel" button
        /// </summary>
        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register(
                "ButtonCancelContent",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonCancelContentPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonCancel.Content
            string NewValue = e.NewValue as string;
            if ((dataFilterRef.btnCancel != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_Cancel
                dataFilterRef.btnCancel.Content = NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the ButtonCancelContent property.  This dependency property 
        /// indicates the label content for btnCancel element in the control.
        /// </summary>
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

        #endregion DataFilter.ButtonCancelContent - DependencyProperty


        #region DataFilter.ButtonApplyTooltip - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonApplyTooltip Dependency property as the backing store for ButtonApplyTooltip, which is the tooltip description for "Filter apply" button
        /// </summary>
        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register(
                "ButtonApplyTooltip",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonApplyTooltipPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonApply.ToolTip
            string NewValue = e.NewValue as string;
            if ((dataFilterRef.btnApply != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_Apply
                System.Windows.Controls.ToolTipService.SetToolTip(dataFilterRef.btnApply, NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonApplyTooltip property.  This dependency property 
        /// indicates tooltip description for btnApply element in the control.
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

        #endregion DataFilter.ButtonApplyTooltip - DependencyProperty


        #region DataFilter.ButtonCancelTooltip - DependencyProperty

        /// <summary>
        /// DataFilter.ButtonCancelTooltip Dependency property as the backing store for ButtonCancelTooltip, which is the tooltip description for "Filter cancel" button
        /// </summary>
        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register(
                "ButtonCancelTooltip",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnButtonCancelTooltipPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // SPECIFIED VALUE found for ButtonCancel.ToolTip
            string NewValue = e.NewValue as string;
            if ((dataFilterRef.btnCancel != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // Button_Cancel
                System.Windows.Controls.ToolTipService.SetToolTip(dataFilterRef.btnCancel, NewValue);
            }
        }

        /// <summary>
        /// Gets or sets the ButtonCancelTooltip property.  This dependency property 
        /// indicates tooltip description for btnCancel element in the control.
        /// </summary>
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

        #endregion DataFilter.ButtonCancelTooltip - DependencyProperty
                

        #region DataFilter.DomainDataSource - DependencyProperty

        /// <summary>
        /// DataFilter.DomainDataSource Dependency property as the backing store for DomainDataSource.
        /// </summary>
        /// <remarks>
        /// DomainDataSource is the value supplied by the user.  DataFilter will 
        /// create a copy of the existing FilterDescriptors (if any) in the DDS.
        /// It will operate on cloned copy of filter descriptors and should NOT change 
        /// anything on the original DDS in the first place.
        /// </remarks>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register(
                "DomainDataSource",
                typeof(DomainDataSource),
                typeof(DataFilter),
                new PropertyMetadata(OnDomainDataSourcePropertyChanged)
            );
        
        /// <summary>
        /// Takes a copy of the new source's filters, so edits in the grid never touch the
        /// DomainDataSource until Apply. Every change of DomainDataSource discards any unapplied
        /// edits.
        /// </summary>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter.DomainDataSource - DependencyProperty - Changed event
            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            // Work on a copy of the FilterDescriptors of the new DomainDataSource; the field list is read from it again
            dataFilterRef._ListOfPropertyPathNames = null;
            dataFilterRef.FilterDescriptors = Utilities.GetCopyFilterDescriptors(dataFilterRef.DomainDataSource == null ? null : dataFilterRef.DomainDataSource.FilterDescriptors);
        }

        /// <summary>
        /// Gets or sets the DomainDataSource property.  This dependency property 
        /// indicates the DomainDataSource which will be used for filtering via DataFilter.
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

        #endregion DataFilter.DomainDataSource - DependencyProperty
        

        #region DataFilter.FilterPropertyPathHeader - DependencyProperty

        /// <summary>
        /// DataFilter.FilterPropertyPathHeader Dependency property as the backing store for FilterPropertyPathHeader, which is the Header display name for FilterDescriptors.PropertyPath column in dgFilter
        /// </summary>
        public static readonly DependencyProperty FilterPropertyPathHeaderProperty =
            DependencyProperty.Register(
                "FilterPropertyPathHeader",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterPropertyPath, OnFilterPropertyPathHeaderPropertyChanged));

        private static void OnFilterPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnFilterPropertyPathHeaderPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            string NewValue = e.NewValue as string;
            // An empty header is never applied, so the column keeps its previous header.
            if ((dataFilterRef.dgcFilterPropertyPath != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // DataGridColumn_FilterPropertyPath
                dataFilterRef.dgcFilterPropertyPath.Header = NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the FilterPropertyPathHeader property.  This dependency property 
        /// indicates display Header name for FilterDescriptors.PropertyPath column in dgFilter in the control.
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

        #endregion DataFilter.FilterPropertyPathHeader - DependencyProperty


        #region DataFilter.FilterOperationHeader - DependencyProperty

        /// <summary>
        /// DataFilter.FilterOperationHeader Dependency property as the backing store for FilterOperationHeader, which is the Header display name for FilterDescriptor.Operation column in dgFilter
        /// </summary>
        public static readonly DependencyProperty FilterOperationHeaderProperty =
            DependencyProperty.Register(
                "FilterOperationHeader",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterOperation, OnFilterOperationHeaderPropertyChanged));

        private static void OnFilterOperationHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnFilterOperationHeaderPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            string NewValue = e.NewValue as string;
            if ((dataFilterRef.dgcFilterOperation != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // DataGridColumn_FilterOperation
                dataFilterRef.dgcFilterOperation.Header = NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the FilterOperationHeader property.  This dependency property 
        /// indicates display Header name for FilterDescriptor.Operation column in dgFilter in the control.
        /// </summary>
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

        #endregion DataFilter.FilterOperationHeader - DependencyProperty
        

        #region DataFilter.FilterValueHeader - DependencyProperty

        /// <summary>
        /// DataFilter.FilterValueHeader Dependency property as the backing store for FilterValueHeader, which is the Header display name for FilterDescriptor.Value column in dgFilter
        /// </summary>
        public static readonly DependencyProperty FilterValueHeaderProperty =
            DependencyProperty.Register(
                "FilterValueHeader",
                typeof(string),
                typeof(DataFilter),
                new PropertyMetadata(DATAFILTER_DefaultDataGridColumnFilterValue, OnFilterValueHeaderPropertyChanged));

        private static void OnFilterValueHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ** DataFilter Control - DependencyProperty - OnFilterValueHeaderPropertyChanged Callback

            DataFilter dataFilterRef = d as DataFilter;
            if (dataFilterRef == null)
            {
                return;
            }

            string NewValue = e.NewValue as string;
            if ((dataFilterRef.dgcFilterValue != null) && (!string.IsNullOrEmpty(NewValue)))
            {
                // DataGridColumn_FilterValue
                dataFilterRef.dgcFilterValue.Header = NewValue;
            }
        }

        /// <summary>
        /// Gets or sets the FilterValueHeader property.  This dependency property 
        /// indicates display Header name for FilterDescriptor.Value column in dgFilter in the control.
        /// </summary>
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

        #endregion DataFilter.FilterValueHeader - DependencyProperty
        

        #endregion Properties


        #region DataFilter Constructor

        /// <summary>
        /// Initializes a new instance of the DataFilter class.
        /// </summary>
        public DataFilter()
            : base()
        {
            // This style establishes the types of UI elements to display part names in the style template. 
            // This is required for the DataFilter control's part names to work.
            this.DefaultStyleKey = typeof(DataFilter);
        }

        #endregion DataFilter Constructor


        #region DataFilter overrides - OnApplyTemplate

        /// <summary>
        /// DataFilter OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Detaches existing the event handlers before attempting to reload the elements from style.

            base.OnApplyTemplate();

            #region DataFilter - Part Name - "btnAddFilter"

            // Control not Null
            if (btnAddFilter != null)
            {
                // Detach existing event handler
                btnAddFilter.Click -= new RoutedEventHandler(OnButtonAddFilterClick);
            }

            // Get FrameworkElement defined in style
            btnAddFilter  = base.GetTemplateChild(DATAFILTER_elementButtonAddFilter) as ButtonBase;
            // Each template part is optional. When a part is missing, its field stays null and the
            // related property callbacks and handlers skip it. The old part's Click handler is
            // detached first, so a reapplied template does not leave handlers on discarded
            // buttons.
            if (btnAddFilter != null)
            {
                // Control found.  Hook event handler
                btnAddFilter.Click += new RoutedEventHandler(OnButtonAddFilterClick);

                // Update value of ToolTip, to object as with Silverlight XAML control
                System.Windows.Controls.ToolTipService.SetToolTip(btnAddFilter, this.ButtonAddFilterTooltip);
            }

            #endregion DataFilter - Part Name - "btnAddFilter"


            #region DataFilter - Part Name - "btnDeleteFilter"

            // Control not Null
            if (btnDeleteFilter != null)
            {
                // Detach existing event handler
                btnDeleteFilter.Click -= new RoutedEventHandler(OnButtonDeleteFilterClick);
            }

            // Get FrameworkElement defined in style
            btnDeleteFilter = base.GetTemplateChild(DATAFILTER_elementButtonDeleteFilter) as ButtonBase;
            if (btnDeleteFilter != null)
            {
                // Control found.  Hook event handler
                btnDeleteFilter.Click += new RoutedEventHandler(OnButtonDeleteFilterClick);

                // Update value of ToolTip, to object as with Silverlight XAML control
                System.Windows.Controls.ToolTipService.SetToolTip(btnDeleteFilter, this.ButtonDeleteFilterTooltip);
            }

            #endregion DataFilter - Part Name - "btnDeleteFilter"


            #region DataFilter - Part Name - "btnClearFilter"

            // Control not Null
            if (btnClearFilter != null)
            {
                // Detach existing event handler
                btnClearFilter.Click -= new RoutedEventHandler(OnButtonClearFilterClick);
            }

            // Get FrameworkElement defined in style
            btnClearFilter = base.GetTemplateChild(DATAFILTER_elementButtonClearFilter) as ButtonBase;
            if (btnClearFilter != null)
            {
                // Control found.  Hook event handler
                btnClearFilter.Click += new RoutedEventHandler(OnButtonClearFilterClick);

                // Update value of ToolTip, to object as with Silverlight XAML control
                System.Windows.Controls.ToolTipService.SetToolTip(btnClearFilter, this.ButtonClearFilterTooltip);
            }

            #endregion DataFilter - Part Name - "btnClearFilter"

            
            #region DataFilter - Part Name - "btnApply"

            // Control not Null
            if (btnApply != null)
            {
                // Detach existing event handler
                btnApply.Click -= new RoutedEventHandler(OnButtonApplyClick);
            }

            // Get FrameworkElement defined in style
            btnApply = base.GetTemplateChild(DATAFILTER_elementButtonApply) as ButtonBase;
            if (btnApply != null)
            {
                // Control found.  Hook event handler
                btnApply.Click += new RoutedEventHandler(OnButtonApplyClick);

                // Update value of Content, to object as with Silverlight XAML control
                btnApply.Content = this.ButtonApplyContent;

                // Update value of ToolTip, to object as with Silverlight XAML control
                System.Windows.Controls.ToolTipService.SetToolTip(btnApply, this.ButtonApplyTooltip);
            }

            #endregion DataFilter - Part Name - "btnApply"


            #region DataFilter - Part Name - "btnCancel"

            // Control not Null
            if (btnCancel != null)
            {
                // Detach existing event handler
                btnCancel.Click -= new RoutedEventHandler(OnButtonCancelClick);
            }

            // Get FrameworkElement defined in style
            btnCancel = base.GetTemplateChild(DATAFILTER_elementButtonCancel) as ButtonBase;
            if (btnCancel != null)
            {
                // Control found.  Hook event handler
                btnCancel.Click += new RoutedEventHandler(OnButtonCancelClick);

                // Update value of Content, to object as with Silverlight XAML control
                btnCancel.Content = this.ButtonCancelContent;

                // Update value of ToolTip, to object as with Silverlight XAML control
                System.Windows.Controls.ToolTipService.SetToolTip(btnCancel, this.ButtonCancelTooltip);
            }

            #endregion DataFilter - Part Name - "btnCancel"


            #region DataFilter - Part Name - "dgcFilterPropertyPath"

            // Get FrameworkElement defined in style
            dgcFilterPropertyPath = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterPropertyPath) as DataGridColumn;
            // Column parts carry no handlers, so each one is only looked up again and given the
            // current header text.
            if (dgcFilterPropertyPath != null)
            {
                // Control found.
                dgcFilterPropertyPath.Header = this.FilterPropertyPathHeader;
            }

            #endregion DataFilter - Part Name - "dgcFilterPropertyPath"


            #region DataFilter - Part Name - "dgcFilterOperation"

            // Get FrameworkElement defined in style
            dgcFilterOperation = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterOperation) as DataGridColumn;
            if (dgcFilterOperation != null)
            {
                // Control found.
                dgcFilterOperation.Header = this.FilterOperationHeader;
            }

            #endregion DataFilter - Part Name - "dgcFilterOperation"


            #region DataFilter - Part Name - "dgcFilterValue"

            // Get FrameworkElement defined in style
            dgcFilterValue = base.GetTemplateChild(DATAFILTER_elementDataGridColumnFilterValue) as DataGridColumn;
            if (dgcFilterValue != null)
            {
                // Control found.
                dgcFilterValue.Header = this.FilterValueHeader;
            }

            #endregion DataFilter - Part Name - "dgcFilterValue"


            #region DataFilter - Part Name - "dgFilter"
            
            // Control not Null
            if (dgFilter != null)
            {
                // Detach existing event handler
                dgFilter.PreparingCellForEdit -= new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridFilterPreparingCellForEdit);
            }

            // Get FrameworkElement defined in style
            dgFilter = base.GetTemplateChild(DATAFILTER_elementDataGridFilter) as DataGrid;
            // ItemsSource is bound to this control's FilterDescriptors rather than to the
            // DomainDataSource's own collection. As a result, the grid shows the working copy.
            if (dgFilter != null)
            {                
                // NOTE: Requires explicit binding to FilterDescriptors, as we loose reference 
                // to original DomainDataSource attach FilterDescriptors
                dgFilter.SetBinding(
                    DataGrid.ItemsSourceProperty,
                    new Binding {
                        Source = this,
                        Path = new PropertyPath("FilterDescriptors"),
                        Mode = BindingMode.TwoWay
                    }
                );

               
                // Control found.  Hook event handler
                dgFilter.PreparingCellForEdit += new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridFilterPreparingCellForEdit);
            }

            #endregion DataFilter - Part Name - "dgFilter"
        }
        
        #endregion DataFilter overrides - OnApplyTemplate


        #region DataFilter Event Handlers
        
        private void OnButtonAddFilterClick(object sender, RoutedEventArgs e)
        {
            // ** DataFilter - btnAddFilter Button Click event handler
            
            AddFilterItem();
        }
        
        private void OnButtonDeleteFilterClick(object sender, RoutedEventArgs e)
        {
            // ** DataFilter - btnDeleteFilter Button Click event handler

            DeleteFilterItem();
        }

        private void OnButtonClearFilterClick(object sender, RoutedEventArgs e)
        {
            // ** DataFilter - btnClearFilter Button Click event handler

            ClearFilterItem();
        }

        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            // ** DataFilter - btnApply Button Click event handler

            ApplyFilters();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // ** DataFilter - btnCancel Button Click event handler

            CancelFilters();
        }

        /// <summary>
        /// Fills the editing combo box of a filter row with its list of choices and listens for the
        /// user's pick. Editing elements other than a ComboBox are left alone.
        /// </summary>
        private void OnDataGridFilterPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // ** OnDataGridFilterPreparingCellForEdit - DataGrid.PreparingCellForEdit - Event Handler

            // Get Column's order in the template
            switch (dgFilter.Columns.IndexOf(e.Column))
            {
                // Columns are matched by their position in the template, not by name. Column 0 edits the
                // field name and column 1 edits the operator, so reordering the template's columns
                // changes which list each combo box gets.
                case 0:
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        ComboBox ComboBoxRef = e.EditingElement as ComboBox;
                        if (ComboBoxRef != null)
                        {
                            // object found.  Cleanup existing event handler
                            ComboBoxRef.SelectionChanged -= new SelectionChangedEventHandler(this.OnFilterPropertyPathComboBoxSelectionChanged);

                            // Update list of items
                            ComboBoxRef.ItemsSource = this.ListOfPropertyPathNames;

                            // Hook new event.  This event will catch those changes pushed by user
                            ComboBoxRef.SelectionChanged += new SelectionChangedEventHandler(this.OnFilterPropertyPathComboBoxSelectionChanged);
                        }
                    }                    
                    break;

                case 1:
                    if ((e.EditingElement.GetType()) == typeof(ComboBox))
                    {
                        // Get Reference
                        ComboBox ComboBoxRef = e.EditingElement as ComboBox;
                        if (ComboBoxRef != null)
                        {
                            // object found.  Cleanup existing event handler
                            ComboBoxRef.SelectionChanged -= new SelectionChangedEventHandler(this.OnFilterOperationComboBoxSelectionChanged);

                            // Update list of items
                            ComboBoxRef.ItemsSource = this.ListOfFilterOperationNames;

                            // Hook new event.  This event will catch those changes pushed by user
                            ComboBoxRef.SelectionChanged += new SelectionChangedEventHandler(this.OnFilterOperationComboBoxSelectionChanged);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        private void OnFilterPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ** OnFilterPropertyPathComboBoxSelectionChanged - ComboBox.SelectionChanged - Event Handler

            // Get SelectedItem
            object SelectedItemRef = (sender as ComboBox).SelectedItem;

            // The grid's SelectedIndex is used directly as an index into FilterDescriptors, so
            // this relies on the grid showing rows in the same order as the collection. The update
            // only happens when a row is selected and the combo box has a selection; clearing the
            // combo box leaves the PropertyPath unchanged.
            if ((FilterDescriptors != null) && (FilterDescriptors.Count > 0) 
                && (dgFilter.SelectedIndex >= 0) && (SelectedItemRef != null))
            {
                // Update PropertyPath.  DataGrid will play perform "update" on individual record with UpdateSourceTrigger="Explicit"
                // Details at location - http://msdn.microsoft.com/en-us/library/System.Windows.Data.updatesourcetrigger(v=VS.95).aspx
                FilterDescriptors[dgFilter.SelectedIndex].PropertyPath = SelectedItemRef as string;
            }
        }

        private void OnFilterOperationComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ** OnFilterOperationComboBoxSelectionChanged - ComboBox.SelectionChanged - Event Handler

            // Get SelectedItem
            object SelectedItemRef = (sender as ComboBox).SelectedItem;

            // Like the field handler, this writes to the row at the grid's SelectedIndex and only
            // when something is selected.
            if ((FilterDescriptors != null) && (FilterDescriptors.Count > 0)
                && (dgFilter.SelectedIndex >= 0) && (SelectedItemRef != null))
            {
                // Update Operator.  DataGrid will play perform "update" on individual record with UpdateSourceTrigger="Explicit"
                // Details at location - http://msdn.microsoft.com/en-us/library/System.Windows.Data.updatesourcetrigger(v=VS.95).aspx
                FilterDescriptors[dgFilter.SelectedIndex].Operator = (FilterOperator) Enum.Parse(typeof(FilterOperator), SelectedItemRef as string, true);
            }
        }
        
        #endregion DataFilter Event Handlers


        #region DataFilter Implementation

        #region Private Methods

        /// <summary>
        /// AddFilterItem is method to add a new record under dgFilter - chklbFilter CheckListBox.
        /// This new record indicates a FilterDescriptor under FilterDescriptors.
        /// </summary>
        private bool AddFilterItem()
        {
            // ** AddFilterItem() - Add new item in Filter DataGrid - dgFilter
            bool RetVal = false;

            // A row is added only when both lists have at least one entry. When either list is
            // empty nothing is added and the method returns false.
            if ((FilterDescriptors != null) && (ListOfPropertyPathNames != null) && (ListOfFilterOperationNames != null)
                && (ListOfPropertyPathNames.Count > 0) && (ListOfFilterOperationNames.Count > 0))
            {
                // Pick up first item from both ListBox's
                FilterDescriptors.Add(new FilterDescriptor(
                    ListOfPropertyPathNames[0],
                    (FilterOperator) Enum.Parse(typeof(FilterOperator), ListOfFilterOperationNames[0], true),
                    string.Empty)
                );

                // Update ItemsSource
                dgFilter.ItemsSource = FilterDescriptors;

                RetVal = true;
            }

            return RetVal;
        }

        /// <summary>
        /// DeleteFilterItem is method to delete selected record under dgFilter - chklbFilter CheckListBox.
        /// Selected record indicates a FilterDescriptor under FilterDescriptors.
        /// </summary>
        private bool DeleteFilterItem()
        {
            // ** DeleteFilterItem() - Delete selected item in Filter DataGrid - dgFilter

            // By default remove operation is not performed
            bool RetVal = false;
            // Deletion needs a non-empty collection and a selected row. With no selection
            // (SelectedIndex -1) nothing is removed and false is returned.
            if ((FilterDescriptors != null) && (FilterDescriptors.Count > 0) && (dgFilter.SelectedIndex >= 0))
            {
                // Remove selected record
                FilterDescriptors.RemoveAt(dgFilter.SelectedIndex);
                RetVal = true;
            }

            return RetVal;
        }

        /// <summary>
        /// ClearFilterItem is method to remove all the filters applied as part of each FilterDescriptor
        /// under dgFilter - chklbFilter CheckListBox.
        /// </summary>
        private bool ClearFilterItem()
        {
            // ** ClearFilterItem() - Remove all the filter under FilterDefinitions (if any) DataGrid - dgFilter

            // By default remove operation is not performed
            bool RetVal = false;
            if ((FilterDescriptors != null) && (FilterDescriptors.Count > 0))
            {
                // Items are removed one at a time from the front until the collection is empty. On
                // an already empty collection the method returns false without changing anything.
                while (FilterDescriptors.Count > 0)
                {
                    // Remove first record
                    FilterDescriptors.RemoveAt(0);
                }
                RetVal = true;
            }

            return RetVal;
        }

        /// <summary>
        /// Pushes the panel's edits onto the DomainDataSource. It assigns a copy, so edits made in
        /// the panel after Apply do not reach the source until the next Apply.
        /// </summary>
        private void ApplyFilters()
        {
            // ** ApplyFilters()            
            /**
             * Basically -
             * (1) Disable DataFilter UI control - for time being. 
             * (2) Use latest filters & resolution defined by user to the DomainDataSource
             * (3) Re-enable DataFilter 
             */

            // Disable Control temp.
            DomainDataSource.IsEnabled = false;

            // NOTE: Sets a "copy" of the edited FilterDescriptors
            DomainDataSource.FilterDescriptors = Utilities.GetCopyFilterDescriptors(this.FilterDescriptors);

            // Enable Control
            DomainDataSource.IsEnabled = true;
        }

        /// <summary>
        /// Throws away the unapplied edits by replacing the working collection with a fresh copy of
        /// the source's current filters. The DomainDataSource's own filters are not changed.
        /// </summary>
        private void CancelFilters()
        {
            // ** CancelFilters()            
            /**
             * Basically -
             * (1) Disable DataFilter UI control - for time being. 
             * (2) Get original copy of FilterDescriptors and refresh DataFilter UI
             * (3) Re-enable DataFilter 
             */

            // Disable Control temp.
            DomainDataSource.IsEnabled = false;

            // NOTE: Sets a "copy" of the original FilterDescriptors
            FilterDescriptors = Utilities.GetCopyFilterDescriptors(DomainDataSource.FilterDescriptors);
            dgFilter.ItemsSource = FilterDescriptors;

            // Enable Control
            DomainDataSource.IsEnabled = true;
        }

        #endregion Private Methods

        #endregion DataFilter Implementation
    }
}
