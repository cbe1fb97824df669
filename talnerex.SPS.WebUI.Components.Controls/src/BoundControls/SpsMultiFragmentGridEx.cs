namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Linq;
	using System.IO;
	using System.Security.AccessControl;
	using System.Text;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Infragistics.WebUI.UltraWebGrid;
	using Infragistics.WebUI.UltraWebToolbar;
	using Infragistics.WebUI.WebDataInput;
	using Infragistics.WebUI.UltraWebNavigator;
	using Infragistics.WebUI.Misc;

	using Valnonex.Web.UI.Controls.Utility;

	using talnerex.SPS.BizLayer.Client;
	using talnerex.SPS.BizLayer.Common;
	using talnerex.SPS.ApplicationController;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;
	using talnerex.SPS.WebUI.Components.Controls.Grids;
	using talnerex.SPS.WebUI.Components.Controls.Toolbars;
	using talnerex.SPS.WebUI.Components.Forms;
	using talnerex.SPS.WebUI.Resources;

	/// <summary>
	/// 	<para>Multifragment grid control for editing objects.</para>
	/// </summary>
	[ParseChildren(true, "ColumnOptions")]
	public class SpsMultiFragmentGridEx : Table, INamingContainer, IPostBackEventHandler, ISPSControl
	{
		#region MultiFragmentGridEx Attributes
		/// <summary>
		/// 	<para>Contains the multifragment grid of the multifragment grid control.</para>
		/// </summary>
		private SpsMultiFragmentGrid _objectGrid;
		/// <summary>
		/// 	<para>Contains the toolbar controls for the multifragment grid control menu.</para>
		/// </summary>
		private BasicToolbar _toolbar;
		private readonly Label _script = new Label();
		private WebAsyncRefreshPanel _panelGridContainer = new WebAsyncRefreshPanel();
		private static readonly ResHelper Res = GRM.GetHelper(typeof(SpsMultiFragmentGridEx));
		private string _editWizardName;
		private string _objectClassName;
		private string _wizardName;
		private string _title;
		private bool _isExportUsed;
		#endregion
		#region MultiFragmentGridEx Properties

		/// <summary>
		/// 	<para>Gets the <see cref="ColumnOptions">column options</see> for the multifragment grid.</para>
		/// </summary>
		/// <value>The column options collection.</value>
		public ColumnOptionsCollection ColumnOptions
		{
			get { return _objectGrid.ColumnOptions; }
		}

		/// <summary>
		/// 	<para>Gets the toolbar of the multifragment grid control.</para>
		/// </summary>
		/// <value>The multifragment grid control toolbar.</value>
		public BasicToolbar Toolbar
		{
			get
			{
				return _toolbar;
			}
		}

		/// <summary>
		/// 	<para>Gets the grid of the multifragment grid control.</para>
		/// </summary>
		/// <value>The grid of the multifragment grid control.</value>
		public SpsMultiFragmentGrid Grid
		{
			get
			{
				return _objectGrid;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		An <see cref="Infragistics.WebUI.UltraWebToolbar.TBarButton">toolbar button</see> that proivdes access to the functionality of adding data to the multifragment grid.
		/// 	</para>
		/// </summary>
		/// <value>The toolbar button for adding relations.</value>
		protected TBarButton AddButton
		{
			get
			{
				return this._toolbar.Items.FromKeyButton("Add");
			}
		}

		/// <summary>
		/// 	<para>
		/// 		An <see cref="Infragistics.WebUI.UltraWebToolbar.TBarButton">toolbar button</see> that proivdes access to the functionality of removing data form the multifragment grid.
		/// 	</para>
		/// </summary>
		/// <value>The toolbar button for removing relations.</value>
		protected TBarButton RemoveButton
		{
			get
			{
				return this._toolbar.Items.FromKeyButton("Remove");
			}
		}


		/// <summary>
		/// 	<para>
		/// 		An <see cref="Infragistics.WebUI.UltraWebToolbar.TBarButton">toolbar button</see> that proivdes access to the functionality of deleting data form the multifragment grid.
		/// 	</para>
		/// </summary>
		/// <value>The toolbar button for deleting relations.</value>
		protected TBarButton DeleteButton
		{
			get
			{
				return this._toolbar.Items.FromKeyButton("Delete");
			}
		}

		/// <summary>
		/// 	<para>Gets or sets the where clause.</para>
		/// </summary>
		/// <value>The where clause.</value>
		public string WhereClause
		{
			get
			{
				return _objectGrid.WhereClause;
			}
			set
			{
				_objectGrid.WhereClause = value;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets the display where clause.</para>
		/// </summary>
		/// <value>The display where clause.</value>
		public string DisplayWhereClause
		{
			get
			{
				return _objectGrid.DisplayWhereClause;
			}
			set
			{
				_objectGrid.DisplayWhereClause = value;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets the client side double click handler.</para>
		/// </summary>
		/// <value>The double click handler.</value>
		public string DblClickHandler
		{
			get
			{
				return (string)ViewState["DblClickHandler"];
			}
			set
			{
				ViewState["DblClickHandler"] = value;
			}
		}

		/// <summary>
		/// 	<para>Gets the wizard for this instance.</para>
		/// </summary>
		/// <value>The selected wizard ID</value>
		private Guid NewWizardID
		{
			get
			{
				CheckNewWizard();
				// A null entry means no wizard is named, or the lookup was reset. Both give
				// Guid.Empty, which OnPreRender treats as "no wizard".
				return (ViewState["NewWizardID"] == null) ? Guid.Empty : (Guid)ViewState["NewWizardID"];
			}
		}

		/// <summary>
		/// 	<para>Gets the edit wizard for this instance.</para>
		/// </summary>
		/// <value>The selected wizard ID</value>
		private Guid EditWizardID
		{
			get
			{
				CheckEditWizard();
				return (ViewState["EditWizardID"] == null) ? Guid.Empty : (Guid)ViewState["EditWizardID"];
			}
		}

		/// <summary>
		/// 	<para>Gets the wizard's title for this instance.</para>
		/// </summary>
		/// <value>The selected wizard ID</value>
		private string WizardTitle
		{
			get
			{
				CheckNewWizard();
				return ViewState["NewWizardTitle"] as string;
			}
		}

		/// <summary>
		/// 	<para>Gets the edit wizard's title for this instance.</para>
		/// </summary>
		/// <value>The selected wizard ID</value>
		private string EditWizardTitle
		{
			get
			{
				CheckEditWizard();
				return ViewState["EditWizardTitle"] as string;
			}
		}

		/// <summary>
		/// 	<para>Gets the container of the multifragment grid control.</para>
		/// </summary>
		/// <value>The container of the multifragment grid control.</value>
		private ISPSBoundControlsContainer Container
		{
			get
			{
				return SPSBoundControlsContainerHelper.GetContainer(this);
			}
		}

		/// <summary>
		/// 	<para>Checks and initialize the new wizard if any.</para>
		/// </summary>
		private void CheckNewWizard()
		{
			// Configure the wizard only when it has not been configured before.
			if (ViewState["NewWizardID"] == null && !string.IsNullOrEmpty(WizardName))
			{
				string wizardTitle;
				try
				{
					ViewState["NewWizardID"] = GetWizardIDByName(WizardName, out wizardTitle);
					ViewState["NewWizardTitle"] = wizardTitle;
				}
				catch (Exception e)
				{
					ViewState["NewWizardID"] = Guid.Empty;
					ViewState["NewWizardTitle"] = null;
					ShowError(e);
				}
			}
		}

		/// <summary>
		/// 	<para>Checks and initialize the edit wizard if any.</para>
		/// </summary>
		private void CheckEditWizard()
		{
			//Configure the wizard only when it has not been configured before.
			if (ViewState["EditWizardID"] == null && !string.IsNullOrEmpty(EditWizardName))
			{
				string wizardTitle;
				try
				{
					ViewState["EditWizardID"] = GetWizardIDByName(EditWizardName, out wizardTitle);
					ViewState["EditWizardTitle"] = wizardTitle;
				}
				catch (Exception e)
				{
					ViewState["EditWizardID"] = Guid.Empty;
					ViewState["EditWizardTitle"] = null;
					ShowError(e);
				}
			}
		}

		#endregion

		#region ISPSControl members

		/// <summary>
		/// 	<para>Gets the service data object (container of fragments) for the host of the this multifragment grid control.</para>
		/// </summary>
		/// <value>The service data object.</value>
		public SPSObject DataObject
		{
			get
			{
				return Container.SpsObject;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets a value indicating whether the multifragment grid should be readonly.</para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if readonly; otherwise, <see langword="false"/>.
		/// </value>
		public bool ReadOnly
		{
			get
			{
				return _objectGrid.ReadOnly;
			}
			set
			{
				_objectGrid.ReadOnly = value;
			}
		}

		/// <summary>
		/// 	<para>Refreshs this control.</para>
		/// </summary>
		public virtual void RefreshControl()
		{
			// Toolbar state is left untouched on callbacks, so only full requests re-evaluate
			// rights.
			if (!Page.IsCallback)
			{
				// An empty SpsClass counts as no rights (0). The toolbar is then disabled
				// outright.
				int readAccess = string.IsNullOrEmpty(SpsClass) ? 0 : (int)DataObject.AccessRights[SpsClass];
				// Bit 1 of the access value gates the whole toolbar. Without it, the
				// ReadOnly-based button states below are never applied.
				if ((readAccess & 1) == 0)
				{
					_toolbar.Enabled = false;
				}
				else
				{
					_toolbar.Enabled = true;
					TBarButton newBtn = AddButton;
					TBarButton editBtn = RemoveButton;
					TBarButton deleteBtn = DeleteButton;

					// Buttons are switched only while the toolbar itself is enabled. A button may
					// be missing when its Show flag was false, hence the null checks.
					if (_toolbar.Enabled)
					{
						if (newBtn != null)
							newBtn.Enabled = !ReadOnly;
						if (editBtn != null)
							editBtn.Enabled = !ReadOnly;
						if (deleteBtn != null)
							deleteBtn.Enabled = !ReadOnly;
					}
				}
			}
		}

		#endregion
		#region MultiFragmentGridEx Serialized Properties

		[
			Browsable(true),
			Category("SPS Data Source"),
			Description("The multi fragment object class to be bound to the control.")
		]
		public string SpsClass
		{
			get
			{
				return _objectClassName;
			}
			set
			{
				_objectClassName = value;
				_objectGrid.SpsClass = value;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to show the 'ExportExcel' button.</para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if 'ExportExcel' buttons should be displayed; otherwise, <see langword="false"/>.
		/// </value>
		[
			Browsable(true),
			Category("Control Bar"),
			Description("True if a 'ExportExcel' button should be displayed.")
		]
		public bool ShowExportExcelButton
		{
			get;
			set;
		}

		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to show the remove button </para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if remove buttons should be displayed; otherwise, <see langword="false"/>.
		/// </value>
		[
			Browsable(true),
			Category("Control Bar"),
			Description("True if a 'Remove' button should be displayed.")
		]
		public bool ShowRemoveButton
		{
			get;
			set;

		}


		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to show the 'New' button.</para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if new buttons should be displayed; otherwise, <see langword="false"/>.
		/// </value>
		[
			Browsable(true),
			Category("Control Bar"),
			Description("True if a 'Add' button should be displayed.")
		]
		public bool ShowNewButton
		{
			get;
			set;
		}
		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to show the 'Delete'  button.</para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if Delete buttons should be displayed; otherwise, <see langword="false"/>.
		/// </value>
		[
			Browsable(true),
			Category("Control Bar"),
			Description("True if a 'Delete' button should be displayed.")
		]
		public bool ShowDeleteButton
		{
			get;
			set;
		}

		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to show the wizard button.</para>
		/// </summary>
		/// <value>
		/// 	<see langword="true"/> if wizard buttons should be displayed; otherwise, <see langword="false"/>.
		/// </value>
		[
			Browsable(true),
			Category("Control Bar"),
			Description("Obsolete: use 'ShowNewButton' instead.")
		]
		public bool ShowWizardButton
		{
			get;
			set;
		}

		[
			Browsable(true),
			Category("Display"),
			Description("Title of the multifragment grid.")
		]
		public string Title
		{
			get
			{
				// Double quotes are encoded so the title can sit inside a quoted attribute. Null
				// or empty values are returned unchanged.
				return (string.IsNullOrEmpty(_title)) ? _title : _title.Replace("\"", "&quot;");
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets a value indicating whether to allow modifying or showing relation value.</para>
		/// </summary>
		/// <value>The SpsMultiFragmentGrid.RelationEditMode.</value>
		[
			Browsable(true),
			Category("Display"),
			Description("Makes cells of the multifragment grid with relation values editable.")
		]
		public SpsMultiFragmentGridRelationEditMode RelationEditMode
		{
			get
			{
				return _objectGrid.RelationEditMode;
			}
			set
			{
				_objectGrid.RelationEditMode = value;
			}
		}

		/// <summary>
		/// 	<para>Gets or sets Layout of the grid.</para>
		/// </summary>
		/// <value>The grid layout.</value>
		[
			Browsable(true),
			Category("Display"),
			Description("Set Grid Layout for grid.")
		]                
		public string GridLayout
		{
			get
			{
				return _objectGrid.GridLayout;
			}
			set
			{
				_objectGrid.GridLayout = value;
			}
		}

		[
			Browsable(true),
			Category("Display"),
			Description("The name of the multifragment grid wizard.")
		]
		public string WizardName
		{
			get
			{
				return _wizardName;
			}
			set
			{
				_wizardName = value;
			}
		}

		[
			Browsable(true),
			Category("Display"),
			Description("The name of the multifragment grid wizard for editing.")
		]
		public string EditWizardName
		{
			get
			{
				return _editWizardName;
			}
			set
			{
				_editWizardName = value;
			}
		}

		[
			Browsable(true),
			Category("Display"),
			Description("Path to custom control for editing or adding new fragment.")
		]
		public string CustomEditControl
		{
			get;
			set;
		}

		[
			Browsable(true),
			Category("Display"),
			Description("Caption for custom edit control.")
		]
		public string CustomControlTitle
		{
			get;
			set;
		}
		#endregion
		#region MultiFragmentGridEx Functions
		/// <summary>
		/// The base state is restored first so the wizard names saved on the previous request can
		/// be compared with the names set from markup on this request. If a name changed, the
		/// cached ID and title are dropped so CheckNewWizard and CheckEditWizard look the wizard up
		/// again.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);

			//ok everything worked?
			//lets test, if the wizard selected changed - if yes, reset the state
			if (_wizardName != (ViewState["NewWizardName"] as string))
			{
				this.ViewState["NewWizardID"] = null;
				this.ViewState["NewWizardTitle"] = null;
			}

			if (_editWizardName != (ViewState["EditWizardName"] as string))
			{
				this.ViewState["EditWizardID"] = null;
				this.ViewState["EditWizardTitle"] = null;
			}
		}

		protected override object SaveViewState()
		{
			//save the name of the wizards in use
			ViewState["NewWizardName"] = _wizardName;
			ViewState["EditWizardName"] = _editWizardName;

			return base.SaveViewState();
		}
		#endregion

		public string OnMultiGridToolbarClick { get; set; } = "OnMultiGridToolbarClick";

		/// <summary>
		/// 	<para>Initializes a new instance of the <see cref="SpsMultiFragmentGridEx"/> class.</para>
		/// </summary>
		public SpsMultiFragmentGridEx()
		{
			_objectGrid = new SpsMultiFragmentGrid
			{
				ID = "ObjectGrid",
				Width = Unit.Percentage(100),
			};
			// In IE the grid gets 100% height. Other browsers get the height from the grid cell
			// instead; see CreateChildControls.
			if (ClientRequestHelper.IsIE(this.Context.Request))
			{
				_objectGrid.Height = Unit.Percentage(100);
			}

			_toolbar = new BasicToolbar()
			{
				CssClass = "GridToolBar",
				Width = Unit.Percentage(100),
				TextAlign = Infragistics.WebUI.UltraWebToolbar.TextAlign.Right,
				ClientSideEvents = new Infragistics.WebUI.UltraWebToolbar.ClientSideEvents()
			};
			// By default, Add, Remove and Export are shown and Delete is hidden.
			ShowNewButton = true;
			ShowRemoveButton = true;
			ShowExportExcelButton = true;
		}

		private void RenderPrintView(HtmlTextWriter writer)
		{
			var container = new HtmlGenericControl("div");
			container.Attributes["class"] = "gridContainer";

			var title = new HtmlGenericControl("div");
			container.Controls.Add(title);

			title.Attributes["class"] = "titleContainer";
			title.InnerText = Title;

			_objectGrid.PrintView = true;
			container.Controls.Add(_objectGrid);

			var builder = new StringBuilder();
			var htmlWriter = new HtmlTextWriter(new StringWriter(builder));

			container.RenderControl(htmlWriter);

			writer.Write(builder.ToString());
		}

		private void ShowError(Exception error)
		{
			// Errors become a startup alert on BaseWebForm pages. On any other page they are
			// rethrown to the caller.
			BaseWebForm webPage = this.Page as BaseWebForm;
			if (webPage != null)
				webPage.RegisterStartupAlert(error);
			else
				throw error;
		}

		#region control methods

		/// <summary>
		/// Gets or sets the height of the multi fragment grid.
		/// </summary>
		/// <value>The height.</value>
		public override Unit Height
		{
			get { return _objectGrid.Height; }
			set
			{
				// Both the table and the grid get the size, but the getter reports the grid's
				// value.
				base.Height = value;
				_objectGrid.Height = value;
			}
		}
		/// <summary>
		/// Gets or sets the width of the grid.
		/// </summary>
		/// <value>The width.</value>
		public override Unit Width
		{
			get
			{
				return _objectGrid.Width;
			}
			set
			{
				base.Width = value;
				_objectGrid.Width = value;
			}
		}
		/// <summary>
		/// 	<para>This method renders the multifragment grid control.</para>
		/// </summary>
		/// <param name="writer">The writer.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// In print view only the title and the grid are emitted, and the toolbar is skipped.
			// The grid is moved into a fresh container and flagged PrintView before it is
			// rendered.
			if (PrintViewHelper.IsContainerForPrint(this))
			{
				this.RenderPrintView(writer);
				return;
			}

			// The title is applied again at render time because Title may be set after the toolbar
			// was built.
			SpsGridRenderer.RenderToolbarTitle(_toolbar, Title);

			base.Render(writer);
		}

		#endregion
		#region CreateChildControls
		/// <summary>
		/// 	<para>This method creates the child controls.</para>
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			TableCell cellToolbar = new TableCell();
			TableCell cellGrid = new TableCell();

			cellToolbar.Width = Unit.Percentage(100);
			cellToolbar.Height = Unit.Pixel(24);
			cellToolbar.CssClass = "gridExToolBarCell";

			_toolbar.ButtonStyle.Height = Unit.Pixel(25);
			_toolbar.DefaultStyle.BorderWidth = Unit.Pixel(0);
			_toolbar.BorderWidth = Unit.Pixel(0);

			cellToolbar.Controls.Add(_toolbar);
			// In IE the cell gets 0 px and the grid itself carries 100% height. Elsewhere the cell
			// carries the 100%.
			cellGrid.Height = ClientRequestHelper.IsIE(this.Context.Request) ? Unit.Pixel(0) : Unit.Percentage(100);

			cellGrid.Width = Unit.Percentage(100);
			cellGrid.VerticalAlign = VerticalAlign.Top;
			cellGrid.CssClass = "gridExGridCell";

			// The panel ID comes from the grid ID, so the grid ID must already be set, as the
			// constructor does.
			_panelGridContainer.ID = _objectGrid.ID + "_gridContainer";
			_panelGridContainer.Controls.Add(_script);
			_panelGridContainer.Controls.Add(_objectGrid);

			cellGrid.Controls.Add(_panelGridContainer);
			_panelGridContainer.Height = Unit.Percentage(100);

			// With a percentage height in IE, the panel starts hidden under the
			// gridExGridContainer class.
			if (Height.Type == UnitType.Percentage && ClientRequestHelper.IsIE(this.Context.Request))
			{
				_panelGridContainer.Style.Add(HtmlTextWriterStyle.Display, "none");
				_panelGridContainer.CssClass = "gridExGridContainer";
			}
			TableRow rowToolbar = new TableRow();
			rowToolbar.Cells.Add(cellToolbar);
			this.Rows.Add(rowToolbar);

			TableRow rowGrid = new TableRow()
			{
				Height = Unit.Percentage(100),
			};
			rowGrid.Cells.Add(cellGrid);
			this.Rows.Add(rowGrid);


			// The buttons are built only when the toolbar is empty, so repeated calls do not
			// duplicate them. The keys "Add", "Remove" and "Delete" must match the lookups in
			// AddButton, RemoveButton and DeleteButton.
			if (_toolbar.Items.Count == 0)
			{
				SpsGridRenderer.RenderToolbarTitle(_toolbar, Title);
				SpsGridRenderer.RenderToolbarButtons(_toolbar, new SpsGridRenderer.ToolbarButtons(
					new[] { GRM.GetString("Add"), GRM.GetString("Remove"), GRM.GetString("Delete"), GRM.GetString("Export") },
					new[] { "Add", "Remove", "Delete", "ExportExcel" },
					new[] { ShowWizardButton || ShowNewButton, ShowRemoveButton, ShowDeleteButton, ShowExportExcelButton },
					new[] { -1, -1, -1, -1 },
					new[] { "/SPS/Images/Icons/16x16/Add.png", "/SPS/Images/Icons/16x16/Delete.png", "/SPS/Images/Icons/16x16/Delete.png", "/SPS/Images/XlsExport.png"},
					this._objectGrid.ClientScriptID));

				_toolbar.ClientSideEvents.Click = OnMultiGridToolbarClick;
			}

			// Date editors are set up after the grid has been added to the control tree. Reloaded
			// calls this again.
			this.SetupdateTimeEditors();
		}

		/// <summary>
		/// 	<para>This method sets up the editors for the date time columns.</para>
		/// </summary>
		private void SetupdateTimeEditors()
		{
			// Each DateTime column gets a WebDateTimeEdit, placed in its own hidden table row so
			// it is part of the control tree.
			foreach (var column in Grid.Columns.Cast<UltraGridColumn>().Where(column => column.DataType == "System.DateTime"))
			{
				column.Type = ColumnType.WebDateTimeEdit;

				TableCell cellGrid = new TableCell();

				TableRow rowGrid = new TableRow();
				rowGrid.Cells.Add(cellGrid);

				var editor = new WebDateTimeEdit()
				{
					ID = column.EditorControlID ?? "edit_" + SequentialGuid.NewSqlGuid().ToString().Replace("-", ""),
					BorderStyle = BorderStyle.None,
					HorizontalAlign = HorizontalAlign.Center,
				};

				editor.Font.Size = FontUnit.Point(8);
				if (!string.IsNullOrEmpty(column.Format))
				{
					// The "_UTC_" marker is stripped from the column format before the format is
					// used for the editor.
					editor.EditModeFormat = editor.DisplayModeFormat = column.Format.Replace("_UTC_", "");
				}
				// When no format is given, "G" (general date and time) is used.
				if (string.IsNullOrEmpty(editor.DisplayModeFormat))
				{
					editor.EditModeFormat = editor.DisplayModeFormat = "G";
				}

				cellGrid.Style[HtmlTextWriterStyle.Display] = "none";
				cellGrid.Controls.Add(editor);

				column.EditorControlID = editor.ID;

				this.Rows.Add(rowGrid);

			}
		}

		/// <summary>
		/// Assigns any sources of the event and its information to the control.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			CellPadding = 0;
			CellSpacing = 0;
			base.OnLoad(e);


			// The handler is attached only when a bound-controls container exists.
			if (Container != null) Container.DataObjectChanged += Container_DataObjectChanged;

			_objectGrid.RegisterExportScript += this._objectGrid_RegisterExportScript;
			_objectGrid.Reloaded += this._objectGrid_Reloaded;
		}

		private void _objectGrid_Reloaded(object sender, EventArgs e)
		{
			this.SetupdateTimeEditors();
		}

		private bool _objectGrid_RegisterExportScript(object sender, BasicGrid.RunExportEventArgs args)
		{
			// The flag keeps the export script in place through OnPreRender of this request.
			// Without it, the script would be cleared.
			this._isExportUsed = true;
			_script.Text = "<script lang='javascript'>" + args.Script + "</script>";
			return true;
		}

		/// <summary>
		/// Handles the DataObjectChanged event of the Container control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="talnerex.SPS.WebUI.Components.Controls.BoundControls.DataObjectChangedEventArgs"/> instance containing the event data.</param>
		void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			// Only apply and refresh events re-evaluate the toolbar rights.
			if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
				RefreshControl();
		}
		#endregion

		#region PreRender
		/// <summary>
		/// 	<para>This method handles the OnPreRender event. It is called before the control is rendered.</para>
		/// <para>It refreshes the control and registers the client script variables of the grid.</para>
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{

			try
			{
				// The script label is cleared unless an export was requested on this request, so
				// the export script runs once.
				if (!this._isExportUsed) _script.Text = String.Empty;
				this.CssClass += " SpsMultiFragmentGridEx";
				this.Style["TABLE-LAYOUT"] = "fixed";

				RefreshControl();

				this.Attributes["ClassName"] = this.SpsClass;
				// Each script block key includes ClientID, so several grids on one page register
				// their own variables.
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExUniqueIDVariable_" + this.ClientID, "<script lang=\"jscript\">var " + _objectGrid.ClientScriptID + "_MultiFragmentGridExUniqueID = \"" + this.UniqueID + "\";</script>");
				//Write the session ID of this control to the page, as javascript var
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExSessionIDVariable_" + this.ClientID, string.Format("<script lang=\"jscript\">var {0}_ObjectSessionID = \"{1}\";</script>", _objectGrid.ClientScriptID, _objectGrid.SessionManager.ObjectSessionID));

				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExClassIDVariable_" + this.ClientID, string.Format("<script lang=\"jscript\">var {0}_ObjectClassID = \"{1}\";</script>", _objectGrid.ClientScriptID, _objectGrid.spsClassID));
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExSpsObjectIDVariable_" + this.ClientID, string.Format("<script lang=\"jscript\">var {0}_SpsObjectID = \"{1}\";</script>", _objectGrid.ClientScriptID, _objectGrid.DataObject.ID));
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExSpsObjectTypeIDVariable_" + this.ClientID, string.Format("<script lang=\"jscript\">var {0}_SpsObjectTypeID = \"{1}\";</script>", _objectGrid.ClientScriptID, _objectGrid.DataObject.TypeID));
				SpsGridRenderer.RenderToolbarReferenceScript(this, _objectGrid, this._toolbar);
				this.Attributes.Add("height", Height.ToString());

				// Mode precedence for the Add button is: a wizard wins, then a custom control,
				// otherwise "direct".
				String NewButtonMode = "direct";						// Default (none defined)

				Boolean UseWizard = (NewWizardID != Guid.Empty);		// Wizard mode
				if (UseWizard)
				{
					NewButtonMode = "wizard";

					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExWizardID_" + this.ClientID, string.Format("<script>var {0}_WizardID = '{1}';</script>", this._objectGrid.ClientScriptID, NewWizardID));
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExWizardName_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_WizardName = '" + System.Web.HttpUtility.JavaScriptStringEncode(WizardName) + "';</script>");
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExWizardTitle_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_WizardTitle = '" + System.Web.HttpUtility.JavaScriptStringEncode(WizardTitle) + "';</script>");
				}
				Boolean UseWizardForEditing = (EditWizardID != Guid.Empty);//edit wizard mode
				if (UseWizardForEditing)
				{
					// With an edit wizard, in-grid editing is switched off and a double click
					// opens the wizard, unless DblClickHandler overrides it.
					DisableEditing();

					Grid.DisplayLayout.ClientSideEvents.DblClickHandler = String.IsNullOrEmpty(DblClickHandler) ? "OnMultiGridRowDblClickWizard" : DblClickHandler;
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExEditWizardID_" + this.ClientID, string.Format("<script>var {0}_EditWizardID = '{1}';</script>", this._objectGrid.ClientScriptID, EditWizardID));
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExEditWizardName_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_EditWizardName = '" + System.Web.HttpUtility.JavaScriptStringEncode(EditWizardName) + "';</script>");
					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExEditWizardTitle_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_EditWizardTitle = '" + System.Web.HttpUtility.JavaScriptStringEncode(EditWizardTitle) + "';</script>");
				}
				Boolean UseCustomControl = (!String.IsNullOrEmpty(CustomEditControl));//custom control mode
				if (UseCustomControl)
				{
					if (! UseWizard)
					{
						NewButtonMode = "control";
					}

					// The custom control handles editing only when no edit wizard is configured.
					if (! UseWizardForEditing)
					{
						DisableEditing();

						Grid.DisplayLayout.ClientSideEvents.DblClickHandler = String.IsNullOrEmpty(DblClickHandler) ? "OnMultiGridRowDblClickControl" : DblClickHandler;
					}
					// The control variables are needed whenever at least one of adding or editing
					// falls to the custom control.
					if(! UseWizard || ! UseWizardForEditing)
					{
						Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExCustomEditControl_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_CustomEditControl = '" + CustomEditControl + "';</script>");
						Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExCustomControlTitle_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_CustomControlTitle = '" + CustomControlTitle + "';</script>");
					}
				}
	
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MultiFragmentGridExNewButtonMode_" + this.ClientID, "<script>var " + this._objectGrid.ClientScriptID + "_NewButtonMode = '" + NewButtonMode + "';</script>");

				ResizeingGridHelper resizeingGridHelper = new ResizeingGridHelper(this.Page, this.GetType(), this._panelGridContainer.ClientID, this._objectGrid.ClientScriptID, Height.Type == UnitType.Percentage);

				resizeingGridHelper.Register();
			}
			catch (Exception ex)
			{
				this.ShowError(ex);
			}
			finally
			{
				// base.OnPreRender runs in finally, so it still runs when an error above was
				// turned into an alert.
				base.OnPreRender(e);
			}
		}


		private void DisableEditing()
		{
			this.Grid.DisplayLayout.AllowUpdateDefault = Infragistics.WebUI.UltraWebGrid.AllowUpdate.No;
		}


		#endregion

		#region private methods 
		/// <summary>
		/// 	<para>Gets the ID and the title of the wizard with the specified name.</para>
		/// </summary>
		private Guid GetWizardIDByName(string wizardName, out string title)
		{
			FragmentRequestBase req = new FragmentRequestBase("SPSWizardClassWizard", ColumnSelectOption.IdAndDescription, string.Empty);
			req.Load();

			// Single quotes are doubled because the name is placed inside a quoted
			// DataTable.Select filter. For example, O'Neil becomes Name='O''Neil'.
			string escapedName = wizardName == null ? null : wizardName.Replace("'", "''");
			DataRow[] wizards = req.DataSet.Tables["SPSWizardClassWizard"].Select(String.Format("Name='{0}'", escapedName));
			title = null;
			// Exactly one wizard must match the name. Zero or several matches throw, and the
			// callers turn that into Guid.Empty plus an alert.
			if (wizards.Length == 0)
			{
				throw new Exception(Res.GetTypeString("NoWizard", new object[] { wizardName }));
			}
			else if (wizards.Length != 1)
			{
				throw new Exception(Res.GetTypeString("AmbigName", new object[] { wizardName }));
			}
			title = wizards[0]["WindowTitle"] as string;
			return (Guid)wizards[0]["ID"];
		}
		#endregion

		#region IPostBackEventHandler Members

		/// <summary>
		/// 	When implemented by a class, enables a server control to process an event raised when a form is posted to the server.
		/// </summary>
		/// <param name="eventArgument">A <see cref="T:System.String"/> that represents an optional event argument to be passed to the event handler.</param>
		public virtual void RaisePostBackEvent(string eventArgument)
		{
			// An empty argument is ignored.
			if (string.IsNullOrEmpty(eventArgument))
			{
				// ok, it's not for us...hamamana!!!
			}
			else if (eventArgument.StartsWith("ActionToPerform_ReloadSpsObject"))
			{
				Container.LoadSpsObject();
			}
			else
			{
				Grid.ReloadGridFromObject = true;
			}
		}

		#endregion
	}
}
