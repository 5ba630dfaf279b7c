/*
 * A Control that lets the user build a list of sort rows in a DataGrid and push them into the
 * SortDescriptors of a WCF RIA Services DomainDataSource. The rows live in dataGridSortItems. They
 * are loaded from the source when DomainDataSource or DomainEntityFieldCollection changes. While
 * ListenSortDescriptorsChanges is true they are also reloaded when the source's SortDescriptors
 * collection changes. OnApplyTemplate finds the named template parts, wires their commands and
 * handlers, and writes the current texts into them; the property-changed callbacks update those
 * parts later if they were found. Apply copies the rows into the source, with changingSortDescrs
 * set so the change handler does not reload the rows during the write. Cancel reads the rows back
 * from the source. Editing a cell turns the field and direction columns into combo boxes that
 * write straight into the selected row's SortDescriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.ServiceModel.DomainServices.Client;

using System.Windows.Controls.Data;

namespace System.Windows.Controls
{
	/// <summary>
	/// A data sort control for WCF RIA Services.
	/// </summary>
	[TemplatePart(Name = DataSort.DATASORT_elementButtonAddSort, Type = typeof(ButtonBase))]
	[TemplatePart(Name = DataSort.DATASORT_elementDeleteRowCmd, Type = typeof(DynaCommand))]
	[TemplatePart(Name = DataSort.DATASORT_elementDeleteRowToolTip, Type = typeof(Object))]
	[TemplatePart(Name = DataSort.DATASORT_elementButtonDeleteSort, Type = typeof(ButtonBase))]
	[TemplatePart(Name = DataSort.DATASORT_elementButtonClearSort, Type = typeof(ButtonBase))]
	[TemplatePart(Name = DataSort.DATASORT_elementButtonApply, Type = typeof(ButtonBase))]
	[TemplatePart(Name = DataSort.DATASORT_elementButtonCancel, Type = typeof(ButtonBase))]
	[TemplatePart(Name = DataSort.DATASORT_elementDataGridColumnSortPropertyPath, Type = typeof(DataGridColumn))]
	[TemplatePart(Name = DataSort.DATASORT_elementDataGridColumnSortDirection, Type = typeof(DataGridColumn))]
	[TemplatePart(Name = DataSort.DATASORT_elementDataGridSort, Type = typeof(DataGrid))]
	public class DataSort : Control
	{
		#region ...Fields and Consts...
		private const int					UnspecifiedOrder				= 10000;

		/// <summary>
		/// These element names are the x:Name values that OnApplyTemplate looks up with
		/// GetTemplateChild. The two names ending in RowCmd and RowToolTip are instead keys in
		/// dgSort.Resources. The TemplatePart attributes on the class repeat the same names.
		/// </summary>
		private const string				DATASORT_elementButtonAddSort									= "btnAddSort";
		private const string				DATASORT_elementButtonDeleteSort							= "btnDeleteSort";
		private const string				DATASORT_elementButtonClearSort									= "btnClearSort";
		private const string				DATASORT_elementButtonApply										= "btnApply";
		private const string				DATASORT_elementButtonCancel									= "btnCancel";
		private const string				DATASORT_elementDataGridColumnSortPropertyPath			= "dgcSortPropertyPath";
		private const string				DATASORT_elementDataGridColumnSortDirection				= "dgcSortDirection";
		private const string				DATASORT_elementDataGridSort									= "dgSort";
		private const string				DATASORT_elementDeleteRowCmd									= "deleteRowCmd";
		private const string				DATASORT_elementDeleteRowToolTip								= "deleteRowToolTip";
		/// <summary>
		/// These texts are the registered defaults of the matching dependency properties, so a
		/// control whose properties are never set still shows them once the template is applied.
		/// </summary>
		private const string				DATASORT_DefaultButtonAddSortTooltip							= "Add Sort";
		private const string				DATASORT_DefaultButtonDeleteSortTooltip						= "Remove Sort";
		private const string				DATASORT_DefaultButtonClearSortTooltip						= "Clear Sort";
		private const string				DATASORT_DefaultButtonApplyContent								= "Apply";
		private const string				DATASORT_DefaultButtonCancelContent								= "Cancel";
		private const string				DATASORT_DefaultButtonApplyTooltip								= "Apply filters";
		private const string				DATASORT_DefaultButtonCancelTooltip							= "Cancel filters";
		private const string				DATASORT_DefaultDataGridColumnSortPropertyPath			= "Field name";
		private const string				DATASORT_DefaultDataGridColumnSortDirection				= "Direction";

		/// <summary>
		/// Fires before applying settings specified by the user in the UI, i.e. you can modify the settings right before they are applied to the control.
		/// </summary>
		public event EventHandler			OnApplyButtonBeforeClick;

		/// <summary>
		/// Fires before canceling settings specified by the user in the UI, i.e. you can modify the DomainDataSource settings before 
		/// it is applied to the Cancel button settings.
		/// </summary>
		public event EventHandler			OnCancelButtonBeforeClick;

		/// <summary>
		/// Fires after applying settings specified by the user in the UI, i.e. you can modify the DomainDataSource settings (in some cases it is needed)
		/// after it has been applied to the Apply button settings.
		/// </summary>
		public event EventHandler			OnApplyButtonAfterClick;

		/// <summary>
		/// Fires after canceling settings specified by the user in the UI, i.e. you can modify the DomainDataSource settings
		/// (in some cases it is needed) after it has been applied to the Cancel button settings.
		/// </summary>
		public event EventHandler			OnCancelButtonAfterClick;

		/// <summary>
		/// Fires before the Cancel operation happens. Set the value to true to cancel the Cancel command.
		/// </summary>
		public event CanCancelEventHandler	OnCanCancel;

		/// <summary>
		/// This event occurs when a DataSort cell goes into edit mode.
		/// </summary>
		public event EventHandler			CellEditorPrepared; 

		/// <summary>
		/// Created once in the constructor and never replaced. Add, delete and clear change it in
		/// place and then call RefreshControls so the grid shows the new contents.
		/// </summary>
		private List<DataGridSortItem>	dataGridSortItems;			// Stores the list of record objects that [this] DataGrid works with.
		/// <summary>
		/// Filled on the first read of ListOfSortDirectionNames and kept from then on.
		/// </summary>
		private IList<string>			listOfSortDirectionNames;	// Stores the list of Sort Direction Names that [this] DataGrid works with.

		/// <summary>
		/// Each template part stays null when the template does not supply it, or supplies a
		/// different type. For that reason the callbacks and OnApplyTemplate test each part before
		/// using it.
		/// </summary>
		private ButtonBase				btnAddSort;
		private ButtonBase				btnDeleteSort;
		/// <summary>
		/// The five command objects are built in the constructor. The template buttons and the grid
		/// resource only receive references to them.
		/// </summary>
		private ICommand				deleteCmd;
		private ButtonBase				btnClearSort;
		private ICommand				clearCmd;
		private ButtonBase				btnApply;
		private ICommand				applyCmd;
		private ButtonBase				btnCancel;
		private ICommand				cancelCmd;
		private DataGrid				dgSort;

		/// <summary>
		/// Only their Header is set, in OnApplyTemplate and the header callbacks. Cell editing
		/// identifies the columns by their Name instead of through these fields.
		/// </summary>
		private DataGridColumn			dgcSortPropertyPath;
		private DataGridColumn			dgcSortDirection;
		private ICommand				deleteRowCmd;
		#endregion


		#region ...DependencyProperty specific code...
		/// <summary>
		/// The DependencyProperty for <seealso cref="DomainEntityFieldCollection"/>
		/// </summary>
		public static readonly DependencyProperty DomainEntityFieldCollectionProperty =
			DependencyProperty.Register(
				"DomainEntityFieldCollection",
				typeof(DomainEntityFieldCollection),
				typeof(DataSort),
				new PropertyMetadata(new DomainEntityFieldCollection(), OnDomainEntityFieldCollectionPropertyChanged));

		/// <summary>
		/// Has no default value, so the collection is null until it is set.
		/// ListOfSortDirectionNames is built from it on the first read and then kept.
		/// </summary>
		public static readonly DependencyProperty SortDirectionLocalizationCollectionProperty =
			DependencyProperty.Register(
				"SortDirectionLocalizationCollection",
				typeof(SortDirectionLocalizationCollection),
				typeof(DataSort),
				new PropertyMetadata(OnSortDirectionLocalizationCollectionPropertyChanged));

		/// <summary>
		/// The text properties all follow one pattern. The default comes from the matching const.
		/// The CLR setter drops null or empty values. The callback copies a non-empty value into
		/// the template part, if that part exists.
		/// </summary>
		public static readonly DependencyProperty ButtonAddSortTooltipProperty =
			DependencyProperty.Register(
				"ButtonAddSortTooltip",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonAddSortTooltip, OnButtonAddSortTooltipPropertyChanged));

		public static readonly DependencyProperty ButtonDeleteSortTooltipProperty =
			DependencyProperty.Register(
				"ButtonDeleteSortTooltip",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonDeleteSortTooltip, OnButtonDeleteSortTooltipPropertyChanged));

		public static readonly DependencyProperty ButtonClearSortTooltipProperty =
			DependencyProperty.Register(
				"ButtonClearSortTooltip",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonClearSortTooltip, OnButtonClearSortTooltipPropertyChanged));
		
		public static readonly DependencyProperty ButtonApplyContentProperty =
			DependencyProperty.Register(
				"ButtonApplyContent",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonApplyContent, OnButtonApplyContentPropertyChanged));

		public static readonly DependencyProperty ButtonCancelContentProperty =
			DependencyProperty.Register(
				"ButtonCancelContent",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonCancelContent, OnButtonCancelContentPropertyChanged));

		public static readonly DependencyProperty ButtonApplyTooltipProperty =
			DependencyProperty.Register(
				"ButtonApplyTooltip",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonApplyTooltip, OnButtonApplyTooltipPropertyChanged));

		public static readonly DependencyProperty ButtonCancelTooltipProperty =
			DependencyProperty.Register(
				"ButtonCancelTooltip",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultButtonCancelTooltip, OnButtonCancelTooltipPropertyChanged));

		/// <summary>
		/// Has no default, so the control has no source, and therefore no field list, until this is
		/// set.
		/// </summary>
		public static readonly DependencyProperty DomainDataSourceProperty =
			DependencyProperty.Register(
				"DomainDataSource",
				typeof(DomainDataSource),
				typeof(DataSort),
				new PropertyMetadata(OnDomainDataSourcePropertyChanged));

		/// <summary>
		/// The DependencyProperty for <seealso cref="ListenSortDescriptorsChanges"/>
		/// </summary>
		public static readonly DependencyProperty ListenSortDescriptorsChangesProperty =
			DependencyProperty.Register(
				"ListenSortDescriptorsChanges",
				typeof(bool),
				typeof(DataSort),
				new PropertyMetadata(false, OnListenSortDescriptorsChangesPropertyChanged));

		/// <summary>
		/// Written into the Header of dgcSortPropertyPath once the template supplies that column.
		/// </summary>
		public static readonly DependencyProperty SortPropertyPathHeaderProperty =
			DependencyProperty.Register(
				"SortPropertyPathHeader",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultDataGridColumnSortPropertyPath, OnSortPropertyPathHeaderPropertyChanged));

		public static readonly DependencyProperty SortDirectionHeaderProperty =
			DependencyProperty.Register(
				"SortDirectionHeader",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(DATASORT_DefaultDataGridColumnSortDirection, OnSortDirectionHeaderPropertyChanged));

		/// <summary>
		/// Read only when RefreshListOfDomainEntityFields runs, where it is parsed together with
		/// IncludeFieldList into the filter lists passed to Utilities.GetListOfDomainEntityFields.
		/// </summary>
		public static readonly DependencyProperty ExcludeFieldListProperty =
			DependencyProperty.Register(
				"ExcludeFieldList",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(string.Empty, OnExcludeFieldListPropertyChanged));

		public static readonly DependencyProperty IncludeFieldListProperty =
			DependencyProperty.Register(
				"IncludeFieldList",
				typeof(string),
				typeof(DataSort),
				new PropertyMetadata(string.Empty, OnIncludeFieldListPropertyChanged));


		/// <summary>
		/// The field list is rebuilt before the rows because RefreshSortItems limits the rows to
		/// ListOfDomainEntityFields. The constructor's SetValue also triggers this callback; at
		/// that point DomainDataSource is null, so the field list is left unbuilt and
		/// RefreshSortItems uses DomainEntityFieldCollection.ToList() instead.
		/// </summary>
		private static void OnDomainEntityFieldCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			owner.RefreshListOfDomainEntityFields();
			owner.RefreshSortItems();
		}

		private static void OnSortDirectionLocalizationCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;
		}

		private static void OnButtonAddSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnAddSort != null && !string.IsNullOrEmpty(newText))
			{
				ToolTipService.SetToolTip(owner.btnAddSort, newText);
			}
		}

		/// <summary>
		/// Besides the button's tooltip, the text is stored in the DynaObject that the grid holds
		/// under deleteRowToolTip. Once dgSort is found, the template must supply that resource as
		/// a DynaObject, because the cast has no fallback.
		/// </summary>
		private static void OnButtonDeleteSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnDeleteSort != null && !string.IsNullOrEmpty(newText))
			{
				ToolTipService.SetToolTip(owner.btnDeleteSort, newText);

				if (owner.dgSort != null)
					((DynaObject)owner.dgSort.Resources[DATASORT_elementDeleteRowToolTip]).Value = newText;
			}
		}

		private static void OnButtonClearSortTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnClearSort != null && !string.IsNullOrEmpty(newText))
			{
				ToolTipService.SetToolTip(owner.btnClearSort, newText);
			}
		}

		/// <summary>
		/// Content, not ToolTip, is replaced here. This matches OnApplyTemplate, which sets both
		/// the Content and the ToolTip of the Apply and Cancel buttons.
		/// </summary>
		private static void OnButtonApplyContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnApply != null && !string.IsNullOrEmpty(newText))
			{
				owner.btnApply.Content = newText;
			}
		}

		private static void OnButtonCancelContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnCancel != null && !string.IsNullOrEmpty(newText))
			{
				owner.btnCancel.Content = newText;
			}
		}

		private static void OnButtonApplyTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnApply != null && !string.IsNullOrEmpty(newText))
			{
				ToolTipService.SetToolTip(owner.btnApply, newText);
			}
		}

		private static void OnButtonCancelTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.btnCancel != null && !string.IsNullOrEmpty(newText))
			{
				ToolTipService.SetToolTip(owner.btnCancel, newText);
			}
		}

		/// <summary>
		/// Replacing the source moves the SortDescriptors subscription from the old source to the
		/// new one and rebuilds the field list and the rows from the new source.
		/// </summary>
		private static void OnDomainDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			// Detaching from the old source first prevents a source that is no longer shown from
			// reloading this control's rows when its descriptors change.
			if (e.OldValue != null)
			{
				DomainDataSource	oldDDS = e.OldValue as DomainDataSource;
				if (oldDDS != null)
					oldDDS.SortDescriptors.CollectionChanged -= owner.SortDescriptorsChanged;
			}

			// The field list and then the rows are rebuilt from the new source, which may be null,
			// before the handler is attached.
			owner.RefreshListOfDomainEntityFields();
			owner.RefreshSortItems();

			// Attaching the handler does not by itself cause reloads: SortDescriptorsChanged
			// reloads the rows only while ListenSortDescriptorsChanges is true.
			if (owner.DomainDataSource != null)
				owner.DomainDataSource.SortDescriptors.CollectionChanged += owner.SortDescriptorsChanged;
		}

		private void RefreshSortItems()
		{
			// The rows in dataGridSortItems are refilled from the DomainDataSource's current
			// SortDescriptors, limited to ListOfDomainEntityFields (DomainEntityFieldCollection while
			// that is not built). This runs whenever the source or the field collection changes.
			Utilities.GetDDSSortDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields ?? DomainEntityFieldCollection.ToList(), dataGridSortItems);
			RefreshControls();
		}

		/// <summary>
		/// changingSortDescrs is true while ApplyFilters writes the rows into the source and while
		/// OnCancelButtonAfterClick runs. Descriptor changes made during those steps therefore do
		/// not reload the rows halfway through.
		/// </summary>
		private void SortDescriptorsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!changingSortDescrs && ListenSortDescriptorsChanges)
				RefreshSortItems();

		}
		private static void OnListenSortDescriptorsChangesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;
		}

		/// <summary>
		/// Empty or null headers are skipped, so the column keeps its previous header.
		/// </summary>
		private static void OnSortPropertyPathHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.dgcSortPropertyPath != null && !string.IsNullOrEmpty(newText))
			{
				owner.dgcSortPropertyPath.Header = newText;
			}
		}

		private static void OnSortDirectionHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;

			string	newText = e.NewValue as string;

			if (owner.dgcSortDirection != null && !string.IsNullOrEmpty(newText))
			{
				owner.dgcSortDirection.Header = newText;
			}
		}

		private static void OnExcludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;
		}

		private static void OnIncludeFieldListPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DataSort	owner = d as DataSort;
			if (owner == null)
				return;
		}
		#endregion


		#region ...ctors...
		/// <summary>
		/// Set only around the write in ApplyFilters and around the OnCancelButtonAfterClick call
		/// in CancelFilters, and reset in finally blocks so an exception cannot leave it set.
		/// </summary>
		bool	changingSortDescrs = false;
		public DataSort()
		{
			// Selects the default style whose key is this type, which supplies the template that
			// OnApplyTemplate searches.
			DefaultStyleKey = typeof(DataSort);

			dataGridSortItems		= new List<DataGridSortItem>();
			// Commands
			LayoutUpdated			+= OnDataSortLayoutUpdated;
			// Each DelegateCommand pairs an action with its can-execute check. All of them accept
			// an object parameter and ignore it.
			applyCmd				= new DelegateCommand<object>(ApplyFilters, CanApplyFilters);
			cancelCmd				= new DelegateCommand<object>(CancelFilters, CanCancelFilters);
			deleteCmd				= new DelegateCommand<object>(DeleteSortItem, CanDeleteSortItem);
			clearCmd				= new DelegateCommand<object>(ClearSortItem, CanClearSortItem);
			deleteRowCmd			= new DelegateCommand<object>(DeleteRowSortItem, CanDeleteRowSortItem);
			// Own field collection, so fields added to it are not shared with other instances
			SetValue(DomainEntityFieldCollectionProperty, new DomainEntityFieldCollection());
		}
		#endregion


		#region ...Properties...
		/// <summary>
		/// These private wrappers read and write the same fields that other members use directly,
		/// so either form refers to the same template part or command.
		/// </summary>
		private List<DataGridSortItem> DataGridSortItems {
			get { return dataGridSortItems; }
			set { dataGridSortItems = value; }
		}

		private ButtonBase BtnAddSort {
			get { return btnAddSort; }
			set { btnAddSort = value; }
		}

		private ButtonBase BtnDeleteSort {
			get { return btnDeleteSort; }
			set { btnDeleteSort = value; }
		}

		private ICommand DeleteCmd {
			get { return deleteCmd; }
			set { deleteCmd = value; }
		}

		private ButtonBase BtnClearSort {
			get { return btnClearSort; }
			set { btnClearSort = value; }
		}

		private ICommand ClearCmd {
			get { return clearCmd; }
			set { clearCmd = value; }
		}
		private ButtonBase BtnApply{
			get { return btnApply; }
			set { btnApply = value; }
		}

		private ICommand ApplyCmd {
			get { return applyCmd; }
			set { applyCmd = value; }
		}

		private ButtonBase BtnCancel {
			get { return btnCancel; }
			set { btnCancel = value; }
		}

		private ICommand CancelCmd {
			get { return cancelCmd; }
			set { cancelCmd = value; }
		}
		private DataGrid DgSort {
			get { return dgSort; }
			set { dgSort = value; }
		}

		private DataGridColumn DgcSortPropertyPath {
			get { return dgcSortPropertyPath; }
			set { dgcSortPropertyPath = value; }
		}

		private DataGridColumn DgcSortDirection {
			get { return dgcSortDirection; }
			set { dgcSortDirection = value; }
		}

		private ICommand DeleteRowCmd {
			get { return deleteRowCmd; }
			set { deleteRowCmd = value; }
		}
		

		/// <summary>
		/// Gets or sets the <see cref="SortDirectionLocalizationCollection"/> that defines how each <see cref="SortDirection"/> is to be localized.
		/// </summary>
		public SortDirectionLocalizationCollection SortDirectionLocalizationCollection
		{
			// The "as" cast returns null when no collection has been set.
			get { return GetValue(SortDirectionLocalizationCollectionProperty) as SortDirectionLocalizationCollection; }
			set { SetValue(SortDirectionLocalizationCollectionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DomainEntityFieldCollection"/> that defines the <see cref="DomainEntityFields"/> and how they are localized.
		/// </summary>
		public DomainEntityFieldCollection DomainEntityFieldCollection
		{
			get { return GetValue(DomainEntityFieldCollectionProperty) as DomainEntityFieldCollection; }
			set { SetValue(DomainEntityFieldCollectionProperty, value); }
		}

		/// <summary>
		/// Null until RefreshListOfDomainEntityFields runs with a source outside design mode. While
		/// it is null, RefreshSortItems uses the whole DomainEntityFieldCollection instead and
		/// AddSortItem adds nothing.
		/// </summary>
		private List<DomainEntityField>	listOfDomainEntityFields;

		/// <summary>
		/// Gets the <see cref="DomainEntityFields"/> that are contained in <see cref="DomainEntityFieldCollection"/>. 
		/// </summary>
		public List<DomainEntityField> ListOfDomainEntityFields
		{
			get { return listOfDomainEntityFields; }
			private set { listOfDomainEntityFields = value; }
		}

		/// <summary>
		/// Returns the list of the localized sort direction names of the <see cref="SortDirectionLocalizationCollection"/>.
		/// </summary>
		public System.Collections.Generic.IList<string> ListOfSortDirectionNames
		{
			// Built from SortDescriptionLocalizationCollection on the first read only. After the
			// cached list is non-null, a later change to that collection does not rebuild it.
			get {
				if (listOfSortDirectionNames == null)
				{
					listOfSortDirectionNames = Utilities.GetListOfSortDirectionNames(SortDirectionLocalizationCollection);
				}
				return listOfSortDirectionNames;
			}
		}

		/// <summary>
		/// Gets or sets the text for the ToolTip of the 'Add' button of the DataSort.
		/// </summary>
		public string ButtonAddSortTooltip
		{
			// Null or empty values are ignored, so the previous text stays. For example, assigning
			// "" keeps "Add Sort" if nothing else was set before.
			get { return GetValue(ButtonAddSortTooltipProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonAddSortTooltipProperty, value); } }
		}
		/// <summary>
		/// Gets or sets the text for the ToolTip of the 'Delete' button of the DataSort.
		/// </summary>
		public string ButtonDeleteSortTooltip
		{
			get { return GetValue(ButtonDeleteSortTooltipProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonDeleteSortTooltipProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the ToolTip of the 'Clear' button of the DataSort.
		/// </summary>
		public string ButtonClearSortTooltip
		{
			get { return GetValue(ButtonClearSortTooltipProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonClearSortTooltipProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the ToolTip of the 'Apply' button of the DataSort.
		/// </summary>
		public string ButtonApplyTooltip
		{
			get { return GetValue(ButtonApplyTooltipProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonApplyTooltipProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the ToolTip of the 'Cancel' button of the DataSort.
		/// </summary>
		public string ButtonCancelTooltip
		{
			get { return GetValue(ButtonCancelTooltipProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonCancelTooltipProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the content of the 'Apply' button of the DataSort.
		/// </summary>
		public string ButtonApplyContent
		{
			get { return GetValue(ButtonApplyContentProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonApplyContentProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the content of the 'Cancel' button of the DataSort.
		/// </summary>
		public string ButtonCancelContent
		{
			get { return GetValue(ButtonCancelContentProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(ButtonCancelContentProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the DomainDataSource instance that [this] DataSort is going to work with.
		/// </summary>
		public DomainDataSource DomainDataSource
		{
			get { return GetValue(DomainDataSourceProperty) as DomainDataSource; }
			set { SetValue(DomainDataSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether [this] DataSort is notified of SortDescriptors changes.
		/// </summary>
		[DefaultValue(false)]
		public bool ListenSortDescriptorsChanges
		{
			// Unboxed directly, which works because the registered default is false rather than
			// null. With that default, source descriptor changes do not reload the rows until this
			// is set to true.
			get { return (bool)GetValue(ListenSortDescriptorsChangesProperty); }
			set { SetValue(ListenSortDescriptorsChangesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text for the Header of the SortPropertyPath column (Column#1) of the DataGrid of the DataSort.
		/// </summary>
		public string SortPropertyPathHeader
		{
			get { return GetValue(SortPropertyPathHeaderProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(SortPropertyPathHeaderProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the text for the Header of the SortDirection column (Column#2) of the DataGrid of the DataSort.
		/// </summary>
		public string SortDirectionHeader
		{
			get { return GetValue(SortDirectionHeaderProperty) as string; }
			set { if (!string.IsNullOrEmpty(value)) { SetValue(SortDirectionHeaderProperty, value); } }
		}

		/// <summary>
		/// Gets or sets the comma separted list of field to exclude from [this] DataSort. 
		/// Ex.: "User_Name, User_ID, User_IP"
		/// </summary>
		public string ExcludeFieldList
		{
			// A direct cast. The registered default is string.Empty, so the getter returns an
			// empty string rather than null when the property is unset.
			get { return (string)GetValue(ExcludeFieldListProperty); }
			set { SetValue(ExcludeFieldListProperty, value); }
		}

		/// <summary>
		/// Gets or sets the comma separted list of field to include in [this] DataSort. 
		/// This list has higher precendece than <seealso cref="ExcludeFieldList"/>.
		/// So if ExcludeList = User_ID, User_IP and IncludeList = User_IP, then User_IP is going to be shown and User_ID is not. 
		/// No other fields of the DataSource are going to be displayed by [this] DataSort.
		/// </summary>
		public string IncludeFieldList
		{
			get { return (string)GetValue(IncludeFieldListProperty); }
			set { SetValue(IncludeFieldListProperty, value); }
		}
		#endregion


		#region ...Methods...
		/// <summary>
		/// The template can be applied more than once. For each part, the handler or command is
		/// therefore removed from the previous instance, the new instance is looked up, and the
		/// current text or command is applied to it. Without the removal, an old part could still
		/// act on this control.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			#region BtnAddSort
			if (BtnAddSort != null)
			{
				BtnAddSort.Click	-= OnButtonAddSortClick;
			}
			// GetTemplateChild with "as" yields null when the part is missing or not a ButtonBase.
			// The handler and tooltip steps are then skipped for this template.
			BtnAddSort = GetTemplateChild(DATASORT_elementButtonAddSort) as ButtonBase;
			if (BtnAddSort != null)
			{
				BtnAddSort.Click	+= OnButtonAddSortClick;
				ToolTipService.SetToolTip(BtnAddSort, ButtonAddSortTooltip);
			}
			#endregion

			#region BtnDeleteSort
			// Setting Command to null on the previous button releases the command, so that button
			// can no longer delete rows.
			if (BtnDeleteSort != null) {
				BtnDeleteSort.Command	= null;
			}
			BtnDeleteSort = GetTemplateChild(DATASORT_elementButtonDeleteSort) as ButtonBase;
			if (BtnDeleteSort != null) {
				BtnDeleteSort.Command	= DeleteCmd;
				ToolTipService.SetToolTip(BtnDeleteSort, ButtonDeleteSortTooltip);
			}
			#endregion

			#region BtnClearSort
			if (BtnClearSort != null) {
				BtnClearSort.Command	= null;
			}
			BtnClearSort = GetTemplateChild(DATASORT_elementButtonClearSort) as ButtonBase;
			if (BtnClearSort != null) {
				BtnClearSort.Command	= ClearCmd;
				ToolTipService.SetToolTip(BtnClearSort, ButtonClearSortTooltip);
			}
			#endregion

			#region BtnApply
			if (BtnApply != null) {
				BtnApply.Command		= null;
			}
			BtnApply = GetTemplateChild(DATASORT_elementButtonApply) as ButtonBase;
			if (BtnApply != null) {
				BtnApply.Command		= ApplyCmd;
				BtnApply.Content		= ButtonApplyContent;
				ToolTipService.SetToolTip(BtnApply, ButtonApplyTooltip);
			}
			#endregion

			#region BtnCancel
			if (BtnCancel != null) {
				BtnCancel.Command		= null;
			}
			BtnCancel = GetTemplateChild(DATASORT_elementButtonCancel) as ButtonBase;
			if (BtnCancel != null) {
				BtnCancel.Command		= CancelCmd;
				BtnCancel.Content		= ButtonCancelContent;
				ToolTipService.SetToolTip(BtnCancel, ButtonCancelTooltip);
			}
			#endregion

			#region DgcSortPropertyPath
			// The columns receive no handlers, so they are simply replaced without any detach
			// step.
			DgcSortPropertyPath = GetTemplateChild(DATASORT_elementDataGridColumnSortPropertyPath) as DataGridColumn;
			if (DgcSortPropertyPath != null) {
				DgcSortPropertyPath.Header = SortPropertyPathHeader;
			}
			#endregion

			#region DgcSortDirection
			DgcSortDirection = GetTemplateChild(DATASORT_elementDataGridColumnSortDirection) as DataGridColumn;
			if (DgcSortDirection != null) {
				DgcSortDirection.Header = SortDirectionHeader;
			}
			#endregion

			#region DgSort
			// The previous grid has its handlers removed and both DynaCommand and DynaObject
			// resource values cleared, so its delete-row elements lose the command.
			if (DgSort != null) {
				DgSort.PreparingCellForEdit		-= OnDataGridSortPreparingCellForEdit;
				DgSort.SelectionChanged			-= dgSort_SelectionChanged;

				((DynaCommand)(DgSort.Resources[DATASORT_elementDeleteRowCmd])).Value = null;
				((DynaObject)(DgSort.Resources[DATASORT_elementDeleteRowToolTip])).Value = null;
			}
			DgSort = GetTemplateChild(DATASORT_elementDataGridSort) as DataGrid;
			if (DgSort != null) {
				// The current rows are handed to the new grid before any handlers are attached, so
				// a template re-applied after rows were loaded shows them immediately.
				Utilities.DataGridRefreshItemsSource(DgSort, dataGridSortItems);

				DgSort.PreparingCellForEdit		+= OnDataGridSortPreparingCellForEdit;
				DgSort.SelectionChanged			+= dgSort_SelectionChanged;

				((DynaCommand)(DgSort.Resources[DATASORT_elementDeleteRowCmd])).Value = deleteRowCmd;
				((DynaObject)(DgSort.Resources[DATASORT_elementDeleteRowToolTip])).Value = ButtonDeleteSortTooltip;
			}
			#endregion
		}

		/// <summary>
		/// The two delete commands depend on SelectedItem and on the size of SelectedItems, so both
		/// are re-queried on every selection change.
		/// </summary>
		private void dgSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DeleteCmd.CanExecute(null);
			deleteRowCmd.CanExecute(null);
		}

		/// <summary>
		/// Nothing is built in the designer or without a source. In those cases
		/// ListOfDomainEntityFields keeps its previous value, which may be null.
		/// </summary>
		private void RefreshListOfDomainEntityFields()
		{
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) && DomainDataSource != null)
			{
				ListOfDomainEntityFields = Utilities.GetListOfDomainEntityFields(DomainDataSource,
											Utilities.ParseStringAsListOfString(IncludeFieldList),
											Utilities.ParseStringAsListOfString(ExcludeFieldList),
											DomainEntityFieldCollection);
			}
		}

		/// <summary>
		/// The field list is built lazily on the first layout pass after a DomainDataSource is
		/// available, because the source may still be unset when the template is applied. Once the
		/// list is set it is not rebuilt here, so later changes to IncludeFieldList or
		/// ExcludeFieldList take effect only through a change of DomainEntityFieldCollection or
		/// DomainDataSource.
		/// </summary>
		private void OnDataSortLayoutUpdated(Object sender, EventArgs e)
		{
			if (ListOfDomainEntityFields == null)
				RefreshListOfDomainEntityFields();
		}

		/// <summary>
		/// Each command's CanExecute is called with null and the result is not used here. These
		/// calls are where command state is re-queried after the rows, their values or the
		/// selection change.
		/// </summary>
		private void RefreshCommands() 
		{
			ApplyCmd.CanExecute(null);
			CancelCmd.CanExecute(null);
			DeleteCmd.CanExecute(null);
			ClearCmd.CanExecute(null);
			deleteRowCmd.CanExecute(null);
		}

		/// <summary>
		/// List&lt;T&gt; raises no collection-change notifications, so after every change to the
		/// rows the list is handed to the grid again through Utilities.DataGridRefreshItemsSource.
		/// </summary>
		private void RefreshControls() 
		{
			Utilities.DataGridRefreshItemsSource(DgSort, dataGridSortItems);
			RefreshCommands();
		}

		private void OnButtonAddSortClick(object sender, RoutedEventArgs e)
		{
			AddSortItem();
		}

		/// <summary>
		/// The Name of the column decides how the editor is prepared. The field and direction
		/// columns get combo boxes filled from this control's lists. Other TextBox or CheckBox
		/// editors get handlers that push every change into the row at once.
		/// </summary>
		private void OnDataGridSortPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			FrameworkElement	editingElement = e.EditingElement;

			if (editingElement == null)
				return;

			// The Name is read from the column. A column without a Name returns here, before
			// CellEditorPrepared is raised.
			string				strColName = e.Column.GetValue(FrameworkElement.NameProperty) as string;

			if (string.IsNullOrWhiteSpace(strColName)) {
				return;
			}

			bool				bDataTypeProcessed = false;

			switch (strColName)
			{
			case DataSort.DATASORT_elementDataGridColumnSortPropertyPath:
				{
					// The exact type is compared, so a ComboBox subclass does not match and falls
					// through to the TextBox/CheckBox handling below.
					if (e.EditingElement.GetType() == typeof(System.Windows.Controls.ComboBox))
					{
						ComboBox	ed = (ComboBox)e.EditingElement;
						if (ed == null) {
							break;
						}

						// The handler is detached while ItemsSource and SelectedItem are set, so
						// selecting the row's current field does not write back into the row.
						// Re-attaching afterwards also keeps a reused editor from holding the
						// handler twice.
						ed.SelectionChanged -= OnSortPropertyPathComboBoxSelectionChanged;

						ed.DisplayMemberPath = "DisplayName";
						ed.ItemsSource = ListOfDomainEntityFields;

						// The field is matched on PropertyPath. If no listed field has the row's
						// path, for instance because it is excluded, FirstOrDefault returns null
						// and the combo shows no selection.
						if (dgSort.SelectedItem != null)
							ed.SelectedItem = ListOfDomainEntityFields.FirstOrDefault(r => r.PropertyPath == (dgSort.SelectedItem as DataGridSortItem).SortDescriptor.PropertyPath);

						ed.SelectionChanged += OnSortPropertyPathComboBoxSelectionChanged;
						bDataTypeProcessed = true;
					}
				}
				break;

			case DataSort.DATASORT_elementDataGridColumnSortDirection:
				{
					if (e.EditingElement.GetType() == typeof(System.Windows.Controls.ComboBox))
					{
						ComboBox	ed = (ComboBox)e.EditingElement;
						if (ed == null) {
							break;
						}

						ed.SelectionChanged -= OnSortDirectionComboBoxSelectionChanged;

						// The items are the localized direction names, so the selection compares
						// localized text, not SortDirection values.
						ed.ItemsSource = ListOfSortDirectionNames;

						// The row's SortDirection is turned into its localized name before
						// matching. If no name matches, nothing is selected.
						if (dgSort.SelectedItem != null)
							ed.SelectedItem = ListOfSortDirectionNames.FirstOrDefault(r => r == Utilities.GetLocalizationBySortDirection((dgSort.SelectedItem as DataGridSortItem).SortDescriptor.Direction, SortDirectionLocalizationCollection));

						ed.SelectionChanged += OnSortDirectionComboBoxSelectionChanged;
						bDataTypeProcessed = true;
					}
				}
				break;
			}

			// Handlers are added each time such an editor is prepared. processCellChanges then
			// pushes the editor's current value into the row right away.
			if (!bDataTypeProcessed) {
				if (editingElement is TextBox) {
					(editingElement as TextBox).TextChanged += DataGridSort_CellTextChanged;
					processCellChanges(editingElement);
				}
				else if (editingElement is CheckBox) {
					(editingElement as CheckBox).Click += DataGridSort_CellCheckBoxClick;
					processCellChanges(editingElement);
				}
			}

			// Raised with the editing element as sender and null event arguments, after the editor
			// has been set up.
			if (CellEditorPrepared != null)
				CellEditorPrepared(editingElement, null);
		}

		/// <summary>
		/// UpdateSource writes the editor's value into the bound row immediately instead of waiting
		/// for the edit to be committed. RefreshCommands then lets CanApplyFilters compare against
		/// the edited value.
		/// </summary>
		private void processCellChanges(object ed)
		{
			if (ed is CheckBox) {
				BindingExpression	be = (ed as CheckBox).GetBindingExpression(ToggleButton.IsCheckedProperty);
				if (be != null) be.UpdateSource();
				RefreshCommands();
			} else if (ed is TextBox) {
				BindingExpression	be = (ed as TextBox).GetBindingExpression(TextBox.TextProperty);
				if (be != null) be.UpdateSource();
				RefreshCommands();
			} 
		}
		
		private void DataGridSort_CellCheckBoxClick(object sender, RoutedEventArgs e)
		{
			processCellChanges(sender);
		}

		private void DataGridSort_CellTextChanged(object sender, TextChangedEventArgs e)
		{
			processCellChanges(sender);
		}

		/// <summary>
		/// The chosen field's PropertyPath is written into the grid's selected row, which is
		/// assumed to be the row that owns the edited cell. Nothing happens when there are no rows,
		/// no selection or no chosen field.
		/// </summary>
		private void OnSortPropertyPathComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DomainEntityField	selected = ((ComboBox)sender).SelectedItem as DomainEntityField;

			if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null || selected == null) {
				return;
			}

			DataGridSortItem	sortItem = dgSort.SelectedItem as DataGridSortItem;

			sortItem.SortDescriptor.PropertyPath = selected.PropertyPath;

			RefreshCommands();
		}

		private void OnSortDirectionComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string	selected = ((ComboBox)sender).SelectedItem as string;

			if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null || selected == null) {
				return;
			}

			DataGridSortItem	sortItem = dgSort.SelectedItem as DataGridSortItem;

			// The localized name is converted back to a SortDirection through
			// SortDirectionLocalizationCollection before it is stored in the row.
			sortItem.SortDescriptor.Direction = Utilities.GetSortDescriptorByLocalization(selected, SortDirectionLocalizationCollection);

			RefreshCommands();
		}

		
		/// <summary>
		/// Adds one row that uses the first field and the first localized direction name. For
		/// example, with fields Name and City, the new row sorts by Name in the first listed
		/// direction. It returns false, adding nothing, while no fields are known.
		/// ListOfSortDirectionNames must hold at least one name.
		/// </summary>
		private bool AddSortItem() 
		{
			if (dataGridSortItems == null || ListOfDomainEntityFields == null || ListOfDomainEntityFields.Count == 0) {
				return false;
			}

			dataGridSortItems.Add(new DataGridSortItem(ListOfDomainEntityFields) {
				SortDescriptor = new SortDescriptor(ListOfDomainEntityFields[0].PropertyPath, Utilities.GetSortDescriptorByLocalization(ListOfSortDirectionNames[0], SortDirectionLocalizationCollection))
			});
			RefreshControls();
			return true;
		}

		private void DeleteSortItem(object param = null)
		{
			if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null) {
				return;
			}

			// SelectedItems is copied into a separate list before any removal, so the removal loop
			// does not enumerate a collection that may change as rows go away.
			if (dgSort.SelectedItems.Count > 1) {
				List<object> listToDel = new List<object>();
				foreach (object a in dgSort.SelectedItems)
					listToDel.Add(a);

				foreach (object o in listToDel) {
					dataGridSortItems.Remove((DataGridSortItem)o);
				}
			}
			else
				dataGridSortItems.Remove((DataGridSortItem)dgSort.SelectedItem);

			RefreshControls();
		}

		/// <summary>
		/// Unlike DeleteRowSortItem, this allows any number of selected rows.
		/// </summary>
		private bool CanDeleteSortItem(object param) 
		{
			return dataGridSortItems != null && dataGridSortItems.Count > 0 && dgSort != null && dgSort.SelectedItem != null;
		}

		private void DeleteRowSortItem(object param = null)
		{
			if (dataGridSortItems == null || dataGridSortItems.Count == 0 || dgSort.SelectedItem == null) {
				return;
			}

			// Only a single selected row is removed, matching CanDeleteRowSortItem. With two or
			// more rows selected this does nothing.
			if (dgSort.SelectedItems.Count != 1)
				return;

			dataGridSortItems.Remove((DataGridSortItem)dgSort.SelectedItem);

			RefreshControls();
		}

		private bool CanDeleteRowSortItem(object param) 
		{
			return dataGridSortItems != null && dataGridSortItems.Count > 0 && dgSort != null && dgSort.SelectedItem != null && dgSort.SelectedItems.Count == 1;
		}

		/// <summary>
		/// Rows are removed one at a time from the front until the list is empty, leaving the same
		/// empty list instance that the grid holds.
		/// </summary>
		private void ClearSortItem(object param = null) 
		{
			if (dataGridSortItems == null || dataGridSortItems.Count == 0) {
				return;
			}

			while (dataGridSortItems.Count > 0) {
				dataGridSortItems.RemoveAt(0);
			}
			RefreshControls();
		}

		private bool CanClearSortItem(object param)
		{
			return dataGridSortItems != null && dataGridSortItems.Count > 0;

		}

		/// <summary>
		/// Order of steps: the before event, then the rows are copied into the source's
		/// SortDescriptors, then the after event. If an after handler exists and the control is not
		/// listening, the rows are re-read from the source so they reflect whatever that handler
		/// changed, and the method returns early without re-querying the Apply and Cancel commands.
		/// </summary>
		public void ApplyFilters(object param = null)
		{
			if (OnApplyButtonBeforeClick != null) {
				OnApplyButtonBeforeClick(this, null);
			}

			if (DomainDataSource != null) 
			{
				// Without the flag, a listening control would reload its rows from the source's
				// SortDescriptors while they are only partly written.
				changingSortDescrs = true;
				try
				{
					DomainDataSource.IsEnabled = false;
					Utilities.SetToDDSSortDescriptorsCopy(this.DomainDataSource, this.dataGridSortItems);
					DomainDataSource.IsEnabled = true;
				}
				finally
				{
					changingSortDescrs = false;
				}
			}

			if (OnApplyButtonAfterClick != null)
			{
				OnApplyButtonAfterClick(this, null);

				// When ListenSortDescriptorsChanges is true this step is skipped, because
				// SortDescriptorsChanged already reloads the rows after any change the after
				// handler made outside the flagged write.
				if (DomainDataSource != null && !ListenSortDescriptorsChanges)
				{
					DomainDataSource.IsEnabled = false;
					Utilities.GetDDSSortDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridSortItems);
					DomainDataSource.IsEnabled = true;
					RefreshControls();
					return;
				}
			}

			if (DomainDataSource != null)
			{
				applyCmd.CanExecute(null);
				cancelCmd.CanExecute(null);
			}
		}

		/// <summary>
		/// Apply is available only when the rows differ from the source's current descriptors, as
		/// judged by Utilities.DDSSortDescriptorsEqual. Without a source it is never available.
		/// </summary>
		public bool CanApplyFilters(object param)
		{
			if (DomainDataSource != null)
				return !Utilities.DDSSortDescriptorsEqual(DomainDataSource, dataGridSortItems);
			return false;
		}
		/// <summary>
		/// Rows are read from the source before the after event and then once more afterwards
		/// through RefreshSortItems. The second read picks up changes made by
		/// OnCancelButtonAfterClick and also refreshes the grid and the commands.
		/// </summary>
		public void CancelFilters(object param = null)
		{
			if (OnCancelButtonBeforeClick != null)
			{
				OnCancelButtonBeforeClick(this, null);
			}

			if (DomainDataSource != null)
			{
				DomainDataSource.IsEnabled = false;
				Utilities.GetDDSSortDescriptorsCopy(DomainDataSource, ListOfDomainEntityFields, dataGridSortItems);
				DomainDataSource.IsEnabled = true;
			}

			if (OnCancelButtonAfterClick != null)
			{
				// The flag stops SortDescriptorsChanged from reloading the rows while the handler
				// changes the source. RefreshSortItems below reads the final state once the
				// handler has finished.
				changingSortDescrs = true;
				try
				{
				OnCancelButtonAfterClick(this, null);
				}
				finally
				{
					changingSortDescrs = false;
				}
			}

			if (DomainDataSource != null)
				RefreshSortItems();
		}

		/// <summary>
		/// When OnCanCancel has handlers, its return value decides directly whether Cancel can run;
		/// with several subscribers the delegate call yields the last handler's result. Otherwise
		/// Cancel is available when the source has at least one descriptor, and never without a
		/// source.
		/// </summary>
		public bool CanCancelFilters(object param)
		{
			if (DomainDataSource != null)
			{
				if (OnCanCancel != null)
					return OnCanCancel(this, null);
				return DomainDataSource.SortDescriptors.Count > 0;
			}
			return false;
		}
		#endregion
	}
}
