/*
 * Provides a templated control in which the user edits the sort rules of a DomainDataSource
 * through a DataGrid bound to its SortDescriptors collection. OnApplyTemplate finds the buttons,
 * the grid and its two columns by name, wires their events and pushes the current captions,
 * tooltips and headers into them; the property change callbacks keep those elements in step
 * afterwards. When a grid cell enters edit mode, its ComboBox is filled either with property names
 * read by reflection from the data view's current item or with ListSortDirection names, and a
 * selection is written straight into the grid's selected SortDescriptor. Add, delete and clear act
 * on the live collection at once, while Apply stores a copy of the rules and Cancel replaces the
 * live rules with that stored copy.
 */
namespace System.Windows.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Everything this control changes lives in DomainDataSource.SortDescriptors, so
    /// DomainDataSource must be set before the buttons or combo boxes do anything; without it each
    /// action returns early and changes nothing.
    /// </summary>
    public class DataSort : Control
    {
        #region Private constants and readonlys

        private const int UnspecifiedOrder = 10000;

        /// <summary>
        /// These names must match the x:Name values of elements in the control template;
        /// OnApplyTemplate looks each one up with GetTemplateChild and skips wiring when the lookup
        /// yields no element of the expected type.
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
        /// Used as the registered default values of the matching dependency properties, so the
        /// buttons and grid columns show these texts until a caller sets non-empty replacements.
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

        #endregion

        #region Private variables

        /// <summary>
        /// Lazily filled caches behind ListOfPropertyPathNames and ListOfSortDirectionNames; once a
        /// non-null list is stored it is returned on every later read and is not rebuilt.
        /// </summary>
        private IList<string> _listOfPropertyPathNames;
        private IList<string> _listOfSortDirectionNames;
        /// <summary>
        /// Kept so OnApplyTemplate can detach the click handlers from the previous template's
        /// buttons before looking up new ones, and so the change callbacks can update the buttons
        /// later.
        /// </summary>
        private System.Windows.Controls.Primitives.ButtonBase _btnAddSort;
        private System.Windows.Controls.Primitives.ButtonBase _btnDeleteSort;
        private System.Windows.Controls.Primitives.ButtonBase _btnClearSort;
        private System.Windows.Controls.Primitives.ButtonBase _btnApply;
        private System.Windows.Controls.Primitives.ButtonBase _btnCancel;
        /// <summary>
        /// Also read by DeleteSortItem and by both ComboBox handlers, which take its SelectedItem
        /// as the SortDescriptor being removed or edited.
        /// </summary>
        private DataGrid _dgSort;
        private DataGridColumn _dgcSortPropertyPath;
        private DataGridColumn _dgcSortDirection;

        /// <summary>
        /// Copies of the rules the source held when it was set or last applied; CancelFilters puts
        /// them back.
        /// </summary>
        private IList<System.Windows.Data.SortDescriptor> _sortDescriptorsCopy = new List<System.Windows.Data.SortDescriptor>();

        #endregion

        #region Events handlers

        /// <summary>
        /// Each change callback below updates its element only when the template has already
        /// supplied that element and the new value is non-empty; before the template is applied,
        /// OnApplyTemplate copies the current value in instead, so no update is lost.
        /// </summary>
        private static void OnButtonAddSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newAddSortTooltip = e.NewValue as string;

            // A null or empty value leaves the old tooltip in place; this check matters when the
            // property is set by a binding or XAML, which call SetValue directly and bypass the
            // wrapper's own empty check.
            if (dataSort._btnAddSort != null && !string.IsNullOrEmpty(newAddSortTooltip))
            {
                ToolTipService.SetToolTip(dataSort._btnAddSort, newAddSortTooltip);
            }
        }

        private static void OnButtonDeleteSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newDeleteSortTooltip = e.NewValue as string;

            if (dataSort._btnDeleteSort != null && !string.IsNullOrEmpty(newDeleteSortTooltip))
            {
                ToolTipService.SetToolTip(dataSort._btnDeleteSort, newDeleteSortTooltip);
            }
        }

        private static void OnButtonClearSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newClearSortTooltip = e.NewValue as string;

            if (dataSort._btnClearSort != null && !string.IsNullOrEmpty(newClearSortTooltip))
            {
                ToolTipService.SetToolTip(dataSort._btnClearSort, newClearSortTooltip);
            }
        }

        /// <summary>
        /// Sets the button Content, not its tooltip.
        /// </summary>
        private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newApplyContent = e.NewValue as string;

            // The apply button's caption is replaced only by a non-empty string; otherwise the
            // button keeps what it already shows.
            if (dataSort._btnApply != null && !string.IsNullOrEmpty(newApplyContent))
            {
                dataSort._btnApply.Content = newApplyContent;
            }
        }

        private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newCancelContent = e.NewValue as string;

            if (dataSort._btnCancel != null && !string.IsNullOrEmpty(newCancelContent))
            {
                dataSort._btnCancel.Content = newCancelContent;
            }
        }

        private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newApplyTooltip = e.NewValue as string;

            if (dataSort._btnApply != null && !string.IsNullOrEmpty(newApplyTooltip))
            {
                ToolTipService.SetToolTip(dataSort._btnApply, newApplyTooltip);
            }
        }

        private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newCancelTooltip = e.NewValue as string;

            if (dataSort._btnCancel != null && !string.IsNullOrEmpty(newCancelTooltip))
            {
                ToolTipService.SetToolTip(dataSort._btnCancel, newCancelTooltip);
            }
        }

        /// <summary>
        /// Taking the snapshot here gives CancelFilters a state to return to even before Apply has
        /// been clicked once.
        /// </summary>
        private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Setting the property to null keeps the snapshot of the previous source. The grid
            // binding made in OnApplyTemplate captured the source object at that time, so
            // assigning a different source later does not rebind the grid.
            if (dataSort.DomainDataSource != null)
            {
                // Each rule is rebuilt as a new SortDescriptor from its path string and direction,
                // so later edits made through the grid to the live descriptors do not reach the
                // snapshot. For example, a source holding [Name Ascending] yields a separate [Name
                // Ascending] copy.
                dataSort._sortDescriptorsCopy = dataSort.DomainDataSource.SortDescriptors.Select(item => new System.Windows.Data.SortDescriptor((string)item.PropertyPath.Value, item.Direction)).ToList();
            }
        }

        private static void OnSortPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newSortPropertyPathHeader = e.NewValue as string;

            // Column headers follow the same rule as the buttons: replaced only when the column
            // has been found and the new text is non-empty.
            if (dataSort._dgcSortPropertyPath != null && !string.IsNullOrEmpty(newSortPropertyPathHeader))
            {
                dataSort._dgcSortPropertyPath.Header = newSortPropertyPathHeader;
            }
        }

        private static void OnSortDirectionHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataSort dataSort = d as DataSort;
            if (dataSort == null)
            {
                // The object passed is not a DataSort object
                return;
            }

            // Gets the new value that was set
            string newSortDirectionHeader = e.NewValue as string;

            if (dataSort._dgcSortDirection != null && !string.IsNullOrEmpty(newSortDirectionHeader))
            {
                dataSort._dgcSortDirection.Header = newSortDirectionHeader;
            }
        }

        #endregion

        #region Public properties, events, methods and constructor

        #region Properties

        /// <summary>
        /// Read only list where the sort property path names are stored.
        /// </summary>
        public IList<string> ListOfPropertyPathNames
        {
            get
            {
                // A null result (no source yet, or no current item because data has not loaded) is
                // not cached, so the next read tries reflection again; a non-null list, even an
                // empty one, is kept for good and does not follow a later change of source or item
                // type.
                if (this._listOfPropertyPathNames == null)
                {
                    this._listOfPropertyPathNames = this.GetListOfPropertyPathNames();
                }

                return this._listOfPropertyPathNames;
            }
        }

        /// <summary>
        /// Read only list where the sort direction names are stored.
        /// </summary>
        public IList<string> ListOfSortDirectionNames
        {
            get
            {
                // The enum's member names cannot change at run time, so computing them once is
                // enough.
                if (this._listOfSortDirectionNames == null)
                {
                    this._listOfSortDirectionNames = this.GetListOfSortDirectionNames();
                }

                return this._listOfSortDirectionNames;
            }
        }

        /// <summary>
        /// Tooltip string that is shown when the add sort item button is hovered
        /// </summary>
        public string ButtonAddSortTooltip
        {
            get { return GetValue(ButtonAddSortTooltipProperty) as string; }
            // Null or empty values are ignored here, so assigning an empty string from code keeps
            // the previous tooltip rather than clearing it; the other text properties below behave
            // the same way.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SetValue(ButtonAddSortTooltipProperty, value);
                }
            }
        }

        /// <summary>
        /// Registered with the default text constant and the change callback that pushes new values
        /// into the button once the template exists.
        /// </summary>
        public static readonly DependencyProperty ButtonAddSortTooltipProperty =
            DependencyProperty.Register("ButtonAddSortTooltip", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonAddSortTooltip, OnButtonAddSortTooltipPropertyChanged));

        /// <summary>
        /// Tooltip string that is shown when the delete sort item button is hovered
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

        public static readonly DependencyProperty ButtonDeleteSortTooltipProperty =
            DependencyProperty.Register("ButtonDeleteSortTooltip", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonDeleteSortTooltip, OnButtonDeleteSortTooltipPropertyChanged));

        /// <summary>
        /// Tooltip string that is shown when the clear sort item button is hovered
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

        public static readonly DependencyProperty ButtonClearSortTooltipProperty =
            DependencyProperty.Register("ButtonClearSortTooltip", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonClearSortTooltip, OnButtonClearSortTooltipPropertyChanged));

        /// <summary>
        /// Tooltip that is shown when the apply button is hovered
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

        public static readonly DependencyProperty ButtonApplyTooltipProperty =
            DependencyProperty.Register("ButtonApplyTooltip", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

        /// <summary>
        /// Tooltip that is shown when the cancel button is hovered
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

        public static readonly DependencyProperty ButtonCancelTooltipProperty =
            DependencyProperty.Register("ButtonCancelTooltip", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

        /// <summary>
        /// The contents of the apply button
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

        public static readonly DependencyProperty ButtonApplyContentProperty =
            DependencyProperty.Register("ButtonApplyContent", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

        /// <summary>
        /// The contents of the cancel button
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

        public static readonly DependencyProperty ButtonCancelContentProperty =
            DependencyProperty.Register("ButtonCancelContent", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

        /// <summary>
        /// DomainDataSource governing the DataView.  This is a required property.
        /// </summary>
        public DomainDataSource DomainDataSource
        {
            // Unlike the text properties, the setter accepts null, and the getter returns null if
            // the stored value is not a DomainDataSource.
            get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
            set
            {
                SetValue(DomainDataSourceProperty, value);
            }
        }

        /// <summary>
        /// No default value is given, so the property starts as null and the callback first runs
        /// when a source is assigned.
        /// </summary>
        public static readonly DependencyProperty DomainDataSourceProperty =
            DependencyProperty.Register("DomainDataSource", typeof(DomainDataSource), typeof(DataSort), new PropertyMetadata(OnDomainDataSourcePropertyChanged));

        /// <summary>
        /// The header of the DataGrid column where the sort property path will be chosen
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

        public static readonly DependencyProperty SortPropertyPathHeaderProperty =
            DependencyProperty.Register("SortPropertyPathHeader", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultDataGridColumnSortPropertyPath, OnSortPropertyPathHeaderPropertyChanged));

        /// <summary>
        /// The header of the DataGrid column where the sort direction will be chosen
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

        public static readonly DependencyProperty SortDirectionHeaderProperty =
            DependencyProperty.Register("SortDirectionHeader", typeof(string), typeof(DataSort), new PropertyMetadata(DATASORT_DefaultDataGridColumnSortDirection, OnSortDirectionHeaderPropertyChanged));

        #endregion

        #region Constructor

        public DataSort()
        {
            // Points the platform at the default style registered for DataSort, which supplies the
            // template whose named elements OnApplyTemplate looks up.
            this.DefaultStyleKey = typeof(DataSort);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks up the template parts, wires their events and applies the captions, tooltips and headers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied more than once; removing the handler from the previously
            // found button first stops an old element from still calling into this control, and
            // the new lookup then replaces the field.
            if (this._btnAddSort != null)
            {
                this._btnAddSort.Click -= new RoutedEventHandler(this.OnButtonAddSortClick);
            }

            this._btnAddSort = GetTemplateChild(DATASORT_elementButtonAddSort) as System.Windows.Controls.Primitives.ButtonBase;
            if (this._btnAddSort != null)
            {
                this._btnAddSort.Click += new RoutedEventHandler(this.OnButtonAddSortClick);
                // The current property value is copied in here because change callbacks that fired
                // before the template existed found no button to update.
                ToolTipService.SetToolTip(this._btnAddSort, this.ButtonAddSortTooltip);
            }

            if (this._btnDeleteSort != null)
            {
                this._btnDeleteSort.Click -= new RoutedEventHandler(this.OnButtonDeleteSortClick);
            }

            this._btnDeleteSort = GetTemplateChild(DATASORT_elementButtonDeleteSort) as System.Windows.Controls.Primitives.ButtonBase;
            if (this._btnDeleteSort != null)
            {
                this._btnDeleteSort.Click += new RoutedEventHandler(this.OnButtonDeleteSortClick);
                ToolTipService.SetToolTip(this._btnDeleteSort, this.ButtonDeleteSortTooltip);
            }

            if (this._btnClearSort != null)
            {
                this._btnClearSort.Click -= new RoutedEventHandler(this.OnButtonClearSortClick);
            }

            this._btnClearSort = GetTemplateChild(DATASORT_elementButtonClearSort) as System.Windows.Controls.Primitives.ButtonBase;
            if (this._btnClearSort != null)
            {
                this._btnClearSort.Click += new RoutedEventHandler(this.OnButtonClearSortClick);
                ToolTipService.SetToolTip(this._btnClearSort, this.ButtonClearSortTooltip);
            }

            if (this._btnApply != null)
            {
                this._btnApply.Click -= new RoutedEventHandler(this.OnButtonApplyClick);
            }

            this._btnApply = GetTemplateChild(DATASORT_elementButtonApply) as System.Windows.Controls.Primitives.ButtonBase;
            if (this._btnApply != null)
            {
                this._btnApply.Click += new RoutedEventHandler(this.OnButtonApplyClick);
                // Content is set from the property rather than kept from the template, so any
                // caption written in the template is replaced by ButtonApplyContent.
                this._btnApply.Content = this.ButtonApplyContent;
                ToolTipService.SetToolTip(this._btnApply, this.ButtonApplyTooltip);
            }

            if (this._btnCancel != null)
            {
                this._btnCancel.Click -= new RoutedEventHandler(this.OnButtonCancelClick);
            }

            this._btnCancel = GetTemplateChild(DATASORT_elementButtonCancel) as System.Windows.Controls.Primitives.ButtonBase;
            if (this._btnCancel != null)
            {
                this._btnCancel.Click += new RoutedEventHandler(this.OnButtonCancelClick);
                this._btnCancel.Content = this.ButtonCancelContent;
                ToolTipService.SetToolTip(this._btnCancel, this.ButtonCancelTooltip);
            }

            // The columns raise no events this control uses, so they are simply looked up again
            // without any detaching.
            this._dgcSortPropertyPath = GetTemplateChild(DATASORT_elementDataGridColumnSortPropertyPath) as DataGridColumn;
            if (this._dgcSortPropertyPath != null)
            {
                this._dgcSortPropertyPath.Header = this.SortPropertyPathHeader;
            }

            this._dgcSortDirection = GetTemplateChild(DATASORT_elementDataGridColumnSortDirection) as DataGridColumn;
            if (this._dgcSortDirection != null)
            {
                this._dgcSortDirection.Header = this.SortDirectionHeader;
            }

            if (this._dgSort != null)
            {
                this._dgSort.PreparingCellForEdit -= new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridSortPreparingCellForEdit);
            }

            this._dgSort = GetTemplateChild(DATASORT_elementDataGridSort) as DataGrid;
            if (this._dgSort != null)
            {
                // ItemsSource is bound TwoWay to the source's SortDescriptors, so rules added,
                // removed or cleared through the buttons show up as grid rows. The binding's
                // Source is the DomainDataSource current at this moment, not a live link to the
                // property.
                this._dgSort.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding { Source = this.DomainDataSource, Path = new PropertyPath("SortDescriptors"), Mode = System.Windows.Data.BindingMode.TwoWay });
                // Combo boxes in the cells are filled and wired only when a cell enters edit mode,
                // through this handler.
                this._dgSort.PreparingCellForEdit += new EventHandler<DataGridPreparingCellForEditEventArgs>(OnDataGridSortPreparingCellForEdit);
            }
        }

        /// <summary>
        /// Returns the names of the public instance properties of the current item's runtime type
        /// that may be offered as sort paths, or null when there is no source or no current item.
        /// Indexers and properties whose DisplayAttribute sets AutoGenerateField to false are left
        /// out. For example, an item type with Name { get; set; }, Id { get; }, a
        /// [Display(AutoGenerateField = false)] Secret and an indexer this[int] gives a list
        /// holding Name and Id, in the order reflection returns them.
        /// </summary>
        private IList<string> GetListOfPropertyPathNames()
        {
            IList<string> result = new List<string>();
            IDictionary<string, System.Windows.Data.BindingMode> bindingModes = new Dictionary<string, System.Windows.Data.BindingMode>();

            if (this.DomainDataSource == null)
            {
                return null;
            }
            else if (this.DomainDataSource.DataView.CurrentItem == null)
            {
                return null;
            }
            else
            {
                // Gets a list of accessible properties from the class that holds the data
                PropertyInfo[] properties = this.DomainDataSource.DataView.CurrentItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

                // Checks that the properties are valid
                if (properties == null)
                {
                    return null;
                }

                // Creates a list of valid properties that are not marked as DataAnnotations.DisplayAttribute/(Silverlight)System.ComponentModel.DisplayAttribute(AutoGenerateField = false);
                // and excludes any property that has indexed properties too
                foreach (PropertyInfo item in properties)
                {
                    // An indexer such as this[int] has index parameters and cannot serve as a
                    // single sort path.
                    if (item.GetIndexParameters().Length > 0)
                    {
                        // Skips indexed properties
                        continue;
                    }

                    // Only the first DisplayAttribute found is used; a property without one gets
                    // null here.
                    DisplayAttribute displayAttribute = item.GetCustomAttributes(typeof(DisplayAttribute), true).
                        Cast<DisplayAttribute>().
                        FirstOrDefault();

                    bool didAddPropertyPathName = false;

                    // GetAutoGenerateField returns null when AutoGenerateField was never set, so
                    // only an explicit false excludes the property, and a property with no
                    // DisplayAttribute is kept.
                    if (!(displayAttribute != null && displayAttribute.GetAutoGenerateField() == false))
                    {
                        if (item.GetSetMethod() != null)
                        {
                            // Indicates that the property can be edited
                            bindingModes.Add(item.Name, System.Windows.Data.BindingMode.TwoWay);
                        }
                        else
                        {
                            // Indicates that the property will be read only
                            bindingModes.Add(item.Name, System.Windows.Data.BindingMode.OneWay);
                        }

                        didAddPropertyPathName = true;
                    }

                    if (didAddPropertyPathName)
                    {
                        if (displayAttribute != null)
                        {
                            result.Add(item.Name);
                        }
                        else
                        {
                            result.Add(item.Name);
                        }
                    }
                }

                return result; 
            }
        }

        /// <summary>
        /// Reads the member names of ListSortDirection by reflection, giving Ascending and
        /// Descending. Only literal fields are taken because GetFields on an enum also returns the
        /// instance field that holds an enum value's underlying number, which is not a direction.
        /// </summary>
        private IList<string> GetListOfSortDirectionNames()
        {
            IList<string> result = new List<string>();

            System.Reflection.FieldInfo[] fields = typeof(System.ComponentModel.ListSortDirection).GetFields();
            IEnumerable<System.Reflection.FieldInfo> constants = fields.Where(field => field.IsLiteral);

            foreach (FieldInfo enumElement in constants)
            {
                result.Add(enumElement.Name); 
            }

            return result;
        }

        /// <summary>
        /// The click handlers below only forward to the action methods and ignore their bool
        /// results.
        /// </summary>
        private void OnButtonAddSortClick(object sender, RoutedEventArgs e)
        {
            this.AddSortItem();
        }

        private void OnButtonDeleteSortClick(object sender, RoutedEventArgs e)
        {
            this.DeleteSortItem();
        }

        private void OnButtonClearSortClick(object sender, RoutedEventArgs e)
        {
            this.ClearSortItem();
        }

        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            this.ApplyFilters();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.CancelFilters();
        }

        /// <summary>
        /// Chooses the list by DisplayIndex, so the property path column must be displayed first
        /// and the direction column second; moving the columns in the template or by user
        /// reordering changes which list a column gets. Only an editing element whose exact type is
        /// ComboBox is handled; a subclass of ComboBox or any other editor is left alone.
        /// </summary>
        private void OnDataGridSortPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            switch (e.Column.DisplayIndex)
            {
                case 0:  // DataGridColumn: dgcSortPropertyPath
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        // ItemsSource comes from the cached list, so every edit of this column
                        // offers the same names; with no source or current item the list is null
                        // and the box offers nothing.
                        ComboBox comboBox = e.EditingElement as ComboBox;
                        if (comboBox != null)
                        {
                            // Safety before adding the same event handler
                            comboBox.SelectionChanged -= new SelectionChangedEventHandler(this.OnSortPropertyPathComboBoxSelectionChanged);

                            // Sets the list of property names of the current item
                            // so that it can be edited by the UI
                            comboBox.ItemsSource = this.ListOfPropertyPathNames;

                            // Subscribes for future event handling
                            comboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnSortPropertyPathComboBoxSelectionChanged);
                        }
                    }

                    break;

                case 1:  // DataGridColumn: dgcSortDirection
                    if (e.EditingElement.GetType() == typeof(ComboBox))
                    {
                        // Every row is offered the same two direction names from the cached list.
                        ComboBox comboBox = e.EditingElement as ComboBox;
                        if (comboBox != null)
                        {
                            // Safety before adding the same event handler
                            comboBox.SelectionChanged -= new SelectionChangedEventHandler(this.OnSortDirectionComboBoxSelectionChanged);

                            // Sets the list of sort direction names
                            // so that that list can be edited by the UI
                            comboBox.ItemsSource = this.ListOfSortDirectionNames;

                            // Subscribes for future event handling
                            comboBox.SelectionChanged += new SelectionChangedEventHandler(this.OnSortDirectionComboBoxSelectionChanged);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes the chosen name into the PropertyPath of the grid's selected row, relying on that
        /// row being the one whose cell is being edited. A null selection, as can happen while
        /// ItemsSource is being replaced, changes nothing.
        /// </summary>
        private void OnSortPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = ((ComboBox)sender).SelectedItem;

            if (this.DomainDataSource != null && this._dgSort.SelectedItem != null && selectedItem != null)
            {
                (this._dgSort.SelectedItem as System.Windows.Data.SortDescriptor).PropertyPath.Value = selectedItem;
            }
        }

        /// <summary>
        /// The chosen ListSortDirection name is parsed case-insensitively into a
        /// System.Windows.Data.SortDirection, which works only because the member names match; a
        /// name with no matching member makes Enum.Parse throw an ArgumentException. For example,
        /// selecting Descending sets Direction to SortDirection.Descending.
        /// </summary>
        private void OnSortDirectionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = ((ComboBox)sender).SelectedItem;

            if (this.DomainDataSource != null && this._dgSort.SelectedItem != null && selectedItem != null)
            {
                (this._dgSort.SelectedItem as System.Windows.Data.SortDescriptor).Direction = (System.Windows.Data.SortDirection)Enum.Parse(typeof(System.Windows.Data.SortDirection), (selectedItem as string), true);
            }
        }

        /// <summary>
        /// Appends a new rule using the first property name and the first direction name, which the
        /// user can then change in the grid. For example, with property names [Name, Id] the new
        /// rule sorts by Name in whichever direction comes first in ListOfSortDirectionNames.
        /// Returns false when there is no source, no current item to reflect on, or an item type
        /// with no eligible properties.
        /// </summary>
        private bool AddSortItem()
        {
            if (this.DomainDataSource != null && this.ListOfPropertyPathNames != null && this.ListOfPropertyPathNames.Count > 0)
            {
                this.DomainDataSource.SortDescriptors.Add(new System.Windows.Data.SortDescriptor(this.ListOfPropertyPathNames[0], (System.Windows.Data.SortDirection)Enum.Parse(typeof(System.Windows.Data.SortDirection), this.ListOfSortDirectionNames[0], true)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the rule shown in the grid's selected row; returns false when there is no
        /// source, the collection is empty or no row is selected.
        /// </summary>
        private bool DeleteSortItem()
        {
            if (this.DomainDataSource != null && this.DomainDataSource.SortDescriptors != null && this.DomainDataSource.SortDescriptors.Count > 0 && this._dgSort.SelectedItem != null)
            {
                this.DomainDataSource.SortDescriptors.Remove((System.Windows.Data.SortDescriptor)this._dgSort.SelectedItem);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when rules were removed; an already empty collection gives false,
        /// which CancelFilters ignores.
        /// </summary>
        private bool ClearSortItem()
        {
            // Requires at least one rule before it empties the list.
            if (this.DomainDataSource != null && this.DomainDataSource.SortDescriptors != null && this.DomainDataSource.SortDescriptors.Count > 0)
            {
                while (this.DomainDataSource.SortDescriptors.Count > 0)
                {
                    // Removing at index 0 until the count reaches zero empties the collection one
                    // rule at a time, so each removal is a single-item change seen by the bound
                    // grid.
                    this.DomainDataSource.SortDescriptors.RemoveAt(0);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the current rules: it snapshots them as fresh copies for a later Cancel and then
        /// sets IsEnabled on the source.
        /// </summary>
        private bool ApplyFilters()
        {
            if (this.DomainDataSource != null)
            {
                // Copies of the rules are kept for a later Cancel.
                this._sortDescriptorsCopy = this.DomainDataSource.SortDescriptors.Select(item => new System.Windows.Data.SortDescriptor((string)item.PropertyPath.Value, item.Direction)).ToList();
                // IsEnabled ends up true after the snapshot, whatever its earlier value was.
                this.DomainDataSource.IsEnabled = true;
            }

            return false;
        }

        /// <summary>
        /// Restores the rules saved by the last Apply, or by the assignment of DomainDataSource
        /// when Apply has not run since.
        /// </summary>
        private bool CancelFilters()
        {
            if (this.DomainDataSource != null)
            {
                // Puts back, as new copies, the rules the source held when it was set or last
                // applied.
                this.ClearSortItem();
                // Adding fresh objects keeps the snapshot apart from the live collection, so grid
                // edits after this Cancel cannot change it and a second Cancel restores the same
                // rules. For example, with snapshot [Name Ascending], the user adds Id and
                // switches Name to Descending; Cancel leaves just [Name Ascending].
                foreach (System.Windows.Data.SortDescriptor item in this._sortDescriptorsCopy)
                {
                    this.DomainDataSource.SortDescriptors.Add(new System.Windows.Data.SortDescriptor((string)item.PropertyPath.Value, item.Direction));
                }

                // As in ApplyFilters, IsEnabled is set to true once the rules are back in place.
                this.DomainDataSource.IsEnabled = true;
            }

            return false;
        }

        #endregion

        #endregion
    }
}
