/*
 * Binds a reference attribute of the container's SPS object to an editable grid of referenced
 * objects, laid out as a table with a toolbar row, a grid row inside an async refresh panel and a
 * row for a "new" popup menu. Most binding and display properties forward to the inner
 * SpsObjectGrid, while some state is kept in ViewState or, when a session data container exists,
 * in session storage. OnInit and OnLoad attach event handlers and move stored state into session,
 * CreateChildControls builds the layout and toolbar, OnPreRender emits the client script variables
 * that the grid scripts read, and Render refreshes button states and saves the column setup.
 * Client actions come back as prefixed postback arguments that add, remove or delete references on
 * the data object and raise the three events. Checkbox changes posted as XML are turned into
 * selected-row state once the grid initializes.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.IO;
  using System.Text;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using System.Xml;
  using System.Xml.Serialization;
  using Infragistics.WebUI.Misc;
  using Infragistics.WebUI.UltraWebGrid;
  using Infragistics.WebUI.UltraWebToolbar;
  using log4net;
  using Valnonex.Web.UI.Controls.Utility;
  using talnerex.SPS.BizLayer;
  using talnerex.SPS.BizLayer.Client.Tabulators;
  using talnerex.SPS.BizLayer.Utility;
  using talnerex.SPS.DataLayer;
  using talnerex.SPS.DataLayer.Schema;
  using talnerex.SPS.Utility;
  using talnerex.SPS.WebUI.Components.Logic;
  using talnerex.SPS.WebUI.Resources;
  using talnerex.SPS.WebUI.Components.Controls;
  using talnerex.SPS.WebUI.Components.Controls.Grids;
  using talnerex.SPS.WebUI.Components.Controls.Menues;
  using talnerex.SPS.WebUI.Components.Controls.Toolbars;

  /// <summary>
  /// Raised by OnAddReferencedFragment for each ID, after DataObject.AddRef has already added that
  /// reference.
  /// </summary>
  public delegate void AddReferencedFragmentHandler(BoundControls.SpsObjectGridEx sender, Guid addedReferencedFragmentID);
  /// <summary>
  /// Raised from RemoveReference after RemoveRef, and again from RemoveRefRelatedFragments when the
  /// related row is found, so with RemoveRelatedFragments set a handler can receive the same ID
  /// twice.
  /// </summary>
  public delegate void RemoveReferencedFragmentHandler(BoundControls.SpsObjectGridEx sender, Guid removedReferencedFragmentID);
  /// <summary>
  /// Raised in DeleteRefs before objLink.Delete() runs, so handlers still receive the object before
  /// deletion.
  /// </summary>
  public delegate void DeleteReferencedSPSObjectHandler(BoundControls.SpsObjectGridEx sender, SPSObject spsObject);

  #region SpsObjectGridEx
  /// <summary>
  ///    Webcontrol that displays one or more attributes as a table in order to edit the attributes of one or more 
  ///    objects in the SPS database.
  /// </summary>
  [ParseChildren(true)]
  public class SpsObjectGridEx : Table, ISPSAttributeControl, INamingContainer, IPostBackEventHandler, ISPSControl
  {
    #region Fields

    /// <summary>
    /// Created in the constructor, so the property setters that write through to it (SpsType,
    /// SpsClass, WhereClause, Height and others) can run as soon as the control exists.
    /// </summary>
    [Browsable(true), TypeConverter(typeof(ExpandableObjectConverter)), Description("The object class that contains the attribute to be bound to the control.")]
    public SpsObjectGrid ObjectGrid
    {
      get { return _objectGrid; }
    }
 
    /// <summary>
    /// Created in the constructor but gets its items only in CreateChildControls; the button
    /// properties below look items up by key in this toolbar.
    /// </summary>
    private BasicToolbar _actionToolbar;
    #endregion

    #region Properties

    /// <summary>
    /// Action toolbar of control
    /// </summary>
    public BasicToolbar ActionToolbar
    {
      get { return _actionToolbar; }
    }

    private SpsObjectGrid _objectGrid;

    /// <summary>
    /// New popup menu of control
    /// </summary>
    public GridNewPopupMenu Menu
    {
      get { return _newPopupMenu; }
    }
    private GridNewPopupMenu _newPopupMenu;

    /// <summary>
    /// Holds the script label, the grid and the hidden execute-check field as one refreshable unit;
    /// its client ID is also passed to the resize helper in OnPreRender.
    /// </summary>
    private WebAsyncRefreshPanel panelGridContainer = new WebAsyncRefreshPanel();

    /// <summary>
    /// Stores the 'Add' toolbar button.
    /// </summary>
    protected TBarButton AddButton
    {
      // The keys used by these lookups are the ones passed to SpsGridRenderer in
      // CreateChildControls; RefreshControl tests every lookup for null before using it.
      get { return _actionToolbar.Items.FromKeyButton("Add"); }
    }

    /// <summary>
    /// Stores the 'New' toolbar button.
    /// </summary>
    protected TBarButton NewButton
    {
      get { return _actionToolbar.Items.FromKeyButton("New"); }
    }

    /// <summary>
    /// Stores the 'NewWizard' toolbar button.
    /// </summary>
    protected TBarButton NewWizardButton
    {
      get { return _actionToolbar.Items.FromKeyButton("NewWizard"); }
    }
    
    /// <summary>
    /// Stores the 'Wizard' toolbar button.
    /// </summary>
    protected TBarButton WizardButton
    {
      get { return _actionToolbar.Items.FromKeyButton("Wizard"); }
    }

    /// <summary>
    /// Stores the 'Remove' toolbar button.
    /// </summary>
    protected TBarButton RemoveButton
    {
      get { return _actionToolbar.Items.FromKeyButton("Remove"); }
    }

    /// <summary>
    /// Stores the 'Delete' toolbar button.
    /// </summary>
    protected TBarButton DeleteButton
    {
      get { return _actionToolbar.Items.FromKeyButton("Delete"); }
    }

    /// <summary>
    /// Stores the title label
    /// </summary>
    protected TBLabel TitleLabel
    {
      // Label created by SpsGridRenderer.RenderToolbarTitle under the key "Title"; Render rewrites
      // its text and tooltip on every request, so Title changes made after the toolbar was built
      // still show.
      get { return _actionToolbar.Items.FromKeyLabel("Title"); }
    }

    /// <summary>
    /// Gets/sets the ToolbarClickHandler.
    /// </summary>
    public string ToolbarClickHandler
    {
      get
      {
        // Falls back to the client function name OnSpsObjectGridExToolbarClick;
        // CreateChildControls assigns this to the toolbar's client Click event only when the grid
        // is valid.
        return Convert.ToString(this.ViewState["ToolbarClickHandler"] ?? "OnSpsObjectGridExToolbarClick");
      }
      set { this.ViewState["ToolbarClickHandler"] = value; }
    }

    /// <summary>
    /// Gets a reference to the container for this control.
    /// </summary>
    public ISPSBoundControlsContainer Container
    {
      // Resolved through the helper on every access rather than cached; OnLoad tests it for null
      // before subscribing to DataObjectChanged.
      get { return SPSBoundControlsContainerHelper.GetContainer(this); }
    }

    /// <summary>
    /// Gets the session information container.
    /// </summary>
    public talnerex.SPS.WebUI.Components.Controls.Dialogs.ISessionDataContainer SessionManager
    {
      // May be null; BrowseWhereClause, AvailableTypes and the client variables choose between
      // session storage and ViewState depending on whether a container is found here.
      get { return talnerex.SPS.WebUI.Components.Controls.Dialogs.SPSSessionDataContainerHelper.GetContainer(this); }
    }

    /// <summary>
    /// Gets a reference to the SPSObject that contains the data bound by this ObjectGrid control.
    /// </summary>
    public SPSObject DataObject
    {
      // References are added to and removed from this object, and its AccessRights decide whether
      // the editing buttons and the Selected column are offered.
      get { return Container.SpsObject; }
    }

    /// <summary>
    /// When true, RemoveRefs also loads each removed referenced fragment and deletes its row
    /// through RemoveRefRelatedFragments; the constructor sets it to false.
    /// </summary>
    public bool RemoveRelatedFragments
    {
      get { return _removeRelatedFragments; }
      set { _removeRelatedFragments = value; }
    }
    private bool _removeRelatedFragments;

    /// <summary>
    /// Gets/sets the object type to be bound by this control.
    /// </summary>
    [Browsable(true), Category("SPS Data Source"), Description("The object type within the SPS database that is to be bound to the control.")]
    public string SpsType
    {
      get { return _objectTypeName; }
      set
      {
        // The setter keeps the local copy and the inner grid in step; the getter reads only the
        // local copy. SpsClass and SpsAttribute follow the same pattern.
        _objectTypeName = value;
        _objectGrid.SpsType = value;
      }
    }

    public bool IsValid
    {
      get { return _objectGrid.IsValid; }
    }

    /// <summary>
    /// Gets/sets the ColumnsLayout attribute.
    /// </summary>
    [Browsable(true), Category("Display"), Description("Set Grid Layout for grid.")]
    public string GridLayoutAttr
    {
      get { return _objectGrid.GridLayout; }
      set { _objectGrid.GridLayout = value; }
    }

    public bool AutoGenerateDisplayNameColumn
    {
      // Defaults to true when nothing is stored; the value is only handed to the client as
      // {grid}_AutoGenerateDisplayNameColumn.
      get { return Convert.ToBoolean(this.ViewState["AutoGenerateDisplayNameColumn"] ?? true); }
      set { this.ViewState["AutoGenerateDisplayNameColumn"] = value; }
    }

    public bool UseSessionObjectForWizard
    {
      // When true, StartWizard emits the start script at once and neither applies the page nor
      // writes the container's object first.
      get { return Convert.ToBoolean(this.ViewState["UseSessionObjectForWizard"] ?? false); }
      set { this.ViewState["UseSessionObjectForWizard"] = value; }
    }


    /// <summary>
    /// Gets/sets whether the display name column is hidden.
    /// </summary>
    public bool DisplayNameColumnHidden
    {
      get { return _objectGrid.DisplayNameColumnHidden; }
      set { _objectGrid.DisplayNameColumnHidden = value; }
    }
    /// <summary>
    /// Gets/sets the SQLExpression attribute.
    /// </summary>
    [Browsable(true), Category("Appearance"), Description("ASQLExpression that will be shown in the BrowseObject grid."), DefaultValue("false")]
    public string DisplayNameExpression
    {
      get { return _objectGrid.DisplayNameExpression; }
      set { _objectGrid.DisplayNameExpression = value; }
    }

    /// <summary>
    /// Gets/sets the QuickFilter tabulator ID.
    /// </summary>
    [Browsable(true), Category("Display"), Description("Set QuickFilter tabulator ID.")]
    public string QuickFilterTabId
    {
      get { return (ViewState["_quickFilterTabId"] ?? Guid.Empty) as string; }
      set { ViewState["_quickFilterTabId"] = value; }
    }

    /// <summary>
    /// Gets/sets the name of the object class that contains the attribute to be bound to this control. This property must be set in order to specify
    /// which reference attribute contains the list of objects to be displayed by this control. 
    /// </summary>
    [Browsable(true), Category("SPS Data Source"), Description("The object class that contains the attribute to be bound to the control.")]
    public string SpsClass
    {
      get { return _objectClassName; }
      set
      {
        _objectClassName = value;
        _objectGrid.SpsClass = value;
      }
    }

    /// <summary>
    /// Gets/sets the name of the reference attribute that holds the list of object to be displayed by this control. This property must be set in order
    /// to specify which reference attribute contains the list of objects to be displayed by this control. 
    /// </summary>
    [Browsable(true), Category("SPS Data Source"), Description("The attribute to be bound to the control.")]
    public string SpsAttribute
    {
      get { return _objectAttributeName; }
      set
      {
        _objectAttributeName = value;
        _objectGrid.SpsAttribute = value;
      }
    }

    /// <summary>
    /// Gets/sets the title of the object grid.
    /// </summary>
    [Browsable(true), Category("Display"), Description("Title of the object grid.")]
    public string Title
    {
      // Escapes double quotes as &quot;, so a title of 'A "B"' is returned as 'A &quot;B&quot;'; a
      // null or empty title is returned unchanged.
      get { return !string.IsNullOrEmpty(_title) ? _title.Replace("\"", "&quot;") : _title; }
      set { _title = value; }
    }

    /// <summary>
    /// The name of the layout template that should be loaded when the control is browsing data.
    /// </summary>
    [Browsable(true), Category("Display"), Description("The name of the layout template that should be loaded when the control is browsing data.")]
    public string ColumnsLayoutTemplateName
    {
      get { return _columnsLayoutTemplateName; }
      set { _columnsLayoutTemplateName = value; }
    }

    /// <summary>
    /// Gets/sets the filter criteria for the object to be displayed.
    /// </summary>
    [Browsable(true), Category("SPS Data Source"), Description("Filter criteria for the data to be displayed. Example 1: Only display relations of a specific type UsedInTypeSpsRessourceTypePrinter <> null. Example 2: Only accounts not locked out. Locked = 0")]
    public string WhereClause
    {
      get { return _objectGrid.WhereClause; }
      set { _objectGrid.WhereClause = value; }
    }

    /// <summary>
    /// Gets/sets the extra filter criteria for the object to be displayed while choose new object.
    /// </summary>
    [Browsable(true), Category("SPS Data Source"), Description("Filter criteria for the data to be displayed in Browse window when are chosen new record. Example 1: Only display relations of a specific type UsedInTypeSpsRessourceTypePrinter <> null. Example 2: Only accounts not locked out. Locked = 0")]
    public string BrowseWhereClause
    {
      get
      {
        // With a session container the value lives in session under BrowseWhereClauseUnique. A
        // missing entry is initialised to an empty string, and the result of that SetSessionData
        // call is returned. Without a container it lives in ViewState and may be null.
        if (SessionManager == null)
        {
          return ViewState[BrowseWhereClauseUnique] as string;
        }
        else
          return SessionManager.GetSessionData<string>(BrowseWhereClauseUnique) ?? SessionManager.SetSessionData<string>(BrowseWhereClauseUnique, string.Empty);
      }
      set
      {
        if (SessionManager != null)
        {
          SessionManager.SetSessionData<string>(BrowseWhereClauseUnique, value);
        }
        else
        {
          ViewState[BrowseWhereClauseUnique] = value;
        }
      }
    }

    private string BrowseWhereClauseUnique
    {
      get
      {
        // Built from ID rather than UniqueID; the same key is sent to the client as
        // {grid}_BrowseWhereClauseUnique when a session container exists.
        return "BrowseWhereClause_" + this.ID;
      }
    }
    /// <summary>
    /// Gets/sets the AllowedTypes.
    /// </summary>
    [Browsable(true), Category("Display"), Description("Array of available types separated ','")]
    public string AllowedTypes
    {
      get { return _allowedTypes; }
      set
      {
        // Null or empty input is ignored, which leaves the previous list and _allowedTypes as they
        // were. Otherwise the list is cleared and each comma-separated name is resolved to a type
        // ID. A name that fails to resolve is traced and skipped, so "A,B,Bad" yields two IDs
        // while _allowedTypes keeps all three names. Split does not trim, so in "A, B" the second
        // lookup is for " B".
        if (string.IsNullOrEmpty(value)) return;
        AvailableTypes.Clear();
        _allowedTypes = value;
        string[] allowedTypeNames = value.Split(',');
        foreach (string current in allowedTypeNames)
        {
          try
          {
            AvailableTypes.Add(SPSDataEngineSchemaReader.TypeGetIDFromName(current));
          }
          catch (Exception ex)
          {
            System.Diagnostics.Trace.WriteLine(ex.ToString());
          }
        }
      }
    }
    private string _columnsLayoutTemplateName;
    /// <summary>
    /// Sortable column name
    /// </summary>
    public string SortColumn
    {
      get { return ObjectGrid.SortColumn; }
      set { ObjectGrid.SortColumn = value; }
    }

    /// <summary>
    /// Name of the wizard instance to be loaded when new records added to the grid
    /// </summary>
    public string AddWizardName
    {
      get { return _addWizardName; }
      set { _addWizardName = value; }
    }
    private string _addWizardName;

    private string _allowedTypes;

    /// <summary>
    /// Specify if the 'New' button will be shown for creating a new object by BrowseObject
    /// </summary>
    [Browsable(true), Category("Appearance"), Description("The 'New' button is shown for creating a new object by BrowseObject"), DefaultValue("true")]
    public bool EnableCreateNewObject
    {
      // An unset ViewState entry converts to false, but the constructor sets it to true. OnLoad
      // turns it off for master-side association attributes, which overrides any markup value.
      get { return Convert.ToBoolean(this.ViewState["EnableCreateNewObject"]); }
      set { this.ViewState["EnableCreateNewObject"] = value; }
    }

    /// <summary>
    /// Specify grid height
    /// </summary>
    public override Unit Height
    {
      get { return _objectGrid.Height; }
      // The setter sizes both the outer table and the grid, while the getter reads the grid. A
      // percentage height also changes the IE layout in CreateChildControls and the flag passed to
      // the resize helper.
      set { base.Height = value; _objectGrid.Height = value; }
    }

    /// <summary>
    /// Specify grid width
    /// </summary>
    public override Unit Width
    {
      get { return _objectGrid.Width; }
      set { base.Width = value; _objectGrid.Width = value; }
    }

    /// <summary>
    /// Sepcify if the 'ExportExcel' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'ExportExcel' button should be displayed.")]
    public bool ShowExportExcelButton { get; set; }

    /// <summary>
    /// Sepcify if the 'Add' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'Add' button should be displayed.")]
    public bool ShowAddButton
    {
      get { return this._showAddButton; }
      set { this._showAddButton = value; }
    }
    private bool _showAddButton;

    /// <summary>
    /// Sepcify if the 'Remove' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'Remove' button should be displayed.")]
    public bool ShowRemoveButton
    {
      get { return this._showRemoveButton; }
      set { this._showRemoveButton = value; }
    }
    private bool _showRemoveButton;

    /// <summary>
    /// Specify if confirmation message will be shown on delete
    /// </summary>
    [Browsable(true), Category("Behaviour"), Description("Specifiy if confirmation message will be shown on delete")]
    public bool ShowConfirmationMessage
    {
      // Reads false while nothing is stored, because Convert.ToBoolean(null) returns false.
      get { return Convert.ToBoolean(this.ViewState["ShowConfirmationMessage"]); }
      set { this.ViewState["ShowConfirmationMessage"] = value; }
    }
    /// <summary>
    /// Specify the confirmation message text that will be shown on delete of a single object
    /// </summary>
    [Browsable(true), Category("Behaviour"), Description("Specifiy if confirmation message text that will be shown on delete single object")]
    public string DeleteSingleObjectConfirmationText
    {
      get
      {
        // Falls back to the resource string RemoveSingleObjectConfirmationText when no text was
        // set; OnPreRender emits it only when ShowConfirmationMessage is true.
        if (string.IsNullOrEmpty(_deleteSingleObjectConfirmationText))
        {
          return _resource.GetTypeString("RemoveSingleObjectConfirmationText");
        }
        return _deleteSingleObjectConfirmationText;
      }
      set { _deleteSingleObjectConfirmationText = value; }
    }
    private string _deleteSingleObjectConfirmationText;

    /// <summary>
    /// Specify the confirmation message text that will be shown on delete of several objects
    /// </summary>
    [Browsable(true), Category("Behaviour"), Description("Specifiy if confirmation message text that will be shown on delete multy objects")]
    public string DeleteMultyObjectsConfirmationText
    {
      get 
      {
        if (string.IsNullOrEmpty(_deleteMultyObjectsConfirmationText))
        {
          return _resource.GetTypeString("RemoveMultyObjectsConfirmationText");
        }
        return _deleteMultyObjectsConfirmationText;
      }
      set { _deleteMultyObjectsConfirmationText = value; }
    }
    private string _deleteMultyObjectsConfirmationText;
    
    /// <summary>
    /// Sepcify if the 'New' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'New' button should be displayed.")]
    public bool ShowNewButton
    {
      get { return this._showNewButton; }
      set { this._showNewButton = value; }
    }
    private bool _showNewButton;

    /// <summary>
    /// Sepcify if the 'New With Wizard' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'New with wizard' button should be displayed.")]
    public bool ShowWizardButton
    {
      get { return this._showWizardButton; }
      set { this._showWizardButton = value; }
    }
    private bool _showWizardButton;

    /// <summary>
    /// Sepcify if the 'Delete' button will be shown on the control bar
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("True if a 'Delete' button should be displayed.")]
    public bool ShowDeleteButton
    {
      get { return this._showDeleteButton; }
      set { this._showDeleteButton = value; }
    }
    private bool _showDeleteButton;

    /// <summary>
    /// Forwards to the grid; RefreshControl forces it to true whenever the grid is invalid.
    /// </summary>
    public bool ReadOnly
    {
      get { return ObjectGrid.ReadOnly; }
      set { ObjectGrid.ReadOnly = value; }
    }

    /// <summary>
    /// Called from Render and from Container_DataObjectChanged, and skipped entirely during
    /// callbacks.
    /// </summary>
    public virtual void RefreshControl()
    {
      if (Page.IsCallback) return;
      if (!IsValid)
      {
        ReadOnly = true;
      }
      // Write access is the class rights OR the attribute rights, masked with WriteAccess (bit 1).
      // Each part counts as 0 when its name is empty. For example, class rights 0 and attribute
      // rights 1 give (0|1)&1 = 1, which is write access and takes the else branch. A valid grid
      // without that bit hides the Selected checkbox column. An invalid grid always takes the else
      // branch, where ReadOnly has just been forced to true.
      if (IsValid &&
        (((ObjectGrid.SpsClass != string.Empty ? (int)DataObject.AccessRights[ObjectGrid.SpsClass] : 0) |
          ((ObjectGrid.SpsClass != string.Empty && ObjectGrid.SpsAttribute != string.Empty) ? (int)DataObject.AccessRights[ObjectGrid.SpsClass, ObjectGrid.SpsAttribute] : 0)) & WriteAccess) == 0)
      {
        if (ReadOnly)
          ActionToolbar.Enabled = true;
        ObjectGrid.Columns.FromKey("Selected").Hidden = true;
      }
      else
      {
        var addButton = AddButton;
        var newButton = NewButton;
        var newWizardButton = NewWizardButton;
        var removeButton = RemoveButton;
        var deleteButton = DeleteButton;

        // Each editing button that exists is enabled exactly when the control is not ReadOnly, and
        // only while the toolbar itself is enabled.
        if (ActionToolbar.Enabled)
        {
          if (addButton != null)
          {
            addButton.Enabled = !ReadOnly;
          }
          if (newButton != null)
          {
            newButton.Enabled = !ReadOnly;
          }
          if (newWizardButton != null)
          {
            newWizardButton.Enabled = !ReadOnly;
          }
          if (removeButton != null)
          {
            removeButton.Enabled = !ReadOnly;
          }
          if (deleteButton != null)
          {
            deleteButton.Enabled = !ReadOnly;
          }
        }
      }
    }

    /// <summary>
    /// Set the type name to be created objects of when pressing 'New' button
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("The type name to be created objects of when pressing 'New' button.")]
    public string NewObjectType
    {
      get { return this._newObjectType; }
      set { this._newObjectType = value; }
    }
    private string _newObjectType;

    /// <summary>
    /// Enable/disable control columns generating when the grid is configured
    /// </summary>
    [Browsable(true), Category("Control Bar"), Description("Treue if default class columns should be generated.")]
    public bool AutoGenerateClassColumns
    {
      get { return ObjectGrid.AutoGenerateClassColumns; }
      set { ObjectGrid.AutoGenerateClassColumns = value; }
    }

    /// <summary>
    /// Gets/sets whether navigation to the referenced object is allowed.
    /// </summary>
    [Browsable(true), Category("SPS Behavior"), Description("Indicates wether navigating to the referneced object is enabled.")]
    public bool AllowNavigation
    {
      get { return ObjectGrid.AllowNavigation; }
      set { ObjectGrid.AllowNavigation = value; }
    }

    /// <summary>
    /// Access to the UltraWebGrid columns collection
    /// </summary>
    public ColumnsCollection Columns
    {
      // Reads the band keyed "Fragments"; ParseChanges indexes ObjectGrid.Columns directly, not
      // this collection.
      get { return ObjectGrid.Bands.FromKey("Fragments").Columns; }
    }

    /// <summary>
    /// Access to the dialog
    /// </summary>
    public ObjectDialog ObjectDialog
    {
      get { return this._objectDialog; }
    }
    private ObjectDialog _objectDialog;

    private string _objectTypeName;
    private string _objectClassName;
    private string _objectAttributeName;
    private string _title;

    /// <summary>
    /// Implements ClientSide Properties for the user parameter
    /// </summary>
    public string ClientSideUserParameter
    {
      get
      {
        // Returns an empty string while unset; OnPreRender escapes backslashes and double quotes
        // before writing it into {grid}_UserParameter.
        if (this.ViewState["ClientSideUP"] == null) return string.Empty;
        else return (string)this.ViewState["ClientSideUP"];
      }

      set { this.ViewState["ClientSideUP"] = value; }
    }

    #region ColumnSetup
    [DefaultValue(null)]
    private string ColumnSetup
    {
      // Kept only in session, with no null check on SessionManager; Render writes it only when a
      // session container exists. The key is built from UniqueID, unlike the ID-based keys used
      // elsewhere.
      get { return SessionManager.GetSessionData<string>(ColumnSetupUnique); }
      set { SessionManager.SetSessionData<string>(ColumnSetupUnique, value); }
    }
    private string ColumnSetupUnique
    {
      get { return "ColumnSetup_" + this.UniqueID; }
    } 
    #endregion
    #region AvailableTypes
    private List<Guid> AvailableTypes
    {
      // Holds the type IDs resolved by AllowedTypes. Without a session container the list is kept
      // in ViewState, and with one it is kept in session; in both cases it is created empty on
      // first read. OnLoad moves a ViewState list into session once a container is reachable, so
      // types set before then are kept.
      get
      {
        if (SessionManager == null)
        {
          if (this.ViewState[AllowedTypesUnique] == null)
            this.ViewState[AllowedTypesUnique] = new List<Guid>();
          return (List<Guid>)this.ViewState[AllowedTypesUnique];
        }
        else
          return SessionManager.GetSessionData<List<Guid>>(AllowedTypesUnique) ?? SessionManager.SetSessionData<List<Guid>>(AllowedTypesUnique, new List<Guid>());
      }
    }

    private string AllowedTypesUnique
    {
      get { return "AllowedTypes_" + this.ID; }
    }
    #endregion


    /// <summary>
    /// A single resource helper shared by every instance, used for the confirmation texts, the
    /// script resource strings and the wizard error messages.
    /// </summary>
    private static readonly ResHelper _resource = GRM.GetHelper(typeof(SpsObjectGridEx));
    public struct ObjectGridDataKey
    {
      public DataRow dataRow;
      public DataRow assocRow;

      public ObjectGridDataKey(DataRow dataRowParam, DataRow assocRowParam)
      {
        dataRow = dataRowParam;
        assocRow = assocRowParam;
      }
    }
    #endregion

    #region Events

    public event AddReferencedFragmentHandler AddReferencedFragment;
    public event RemoveReferencedFragmentHandler RemoveReferencedFragment;
    public event DeleteReferencedSPSObjectHandler DeleteReferencedObject;

    #endregion Events

    #region Cunstructor
    /// <summary>
    /// Standard initialization of webcontrol
    /// </summary>
    public SpsObjectGridEx()
    {
      // The fixed ID "ObjectGrid" is part of the posted form field name read in CheckGridUpdates
      // and of the panel ID set in CreateChildControls.
      _objectGrid = new SpsObjectGrid();

      _objectGrid.ID = "ObjectGrid";
      _objectGrid.Width = Unit.Percentage(100);
      // The grid gets 100% height only for IE; CreateChildControls makes the matching choice for
      // the grid cell, 0px for IE and 100% otherwise.
      if (ClientRequestHelper.IsIE(Context.Request))
      {
        _objectGrid.Height = Unit.Percentage(100);
      }
      _objectGrid.EnableWhereExcludeExpression = true;
      _objectGrid.DisplayLayout.AllowAddNewDefault = AllowAddNew.Yes;
      _objectGrid.DisplayLayout.AllowDeleteDefault = AllowDelete.Yes;
      _objectGrid.DisplayLayout.AllowUpdateDefault = AllowUpdate.Yes;
      _objectGrid.DisplayLayout.AllowUpdateDefault = AllowUpdate.No;

      _actionToolbar = new BasicToolbar();
      _actionToolbar.CssClass = "GridToolBar";
      _actionToolbar.Width = Unit.Percentage(100);
      _actionToolbar.TextAlign = Infragistics.WebUI.UltraWebToolbar.TextAlign.Right;

      // An empty client events object is created here so that CreateChildControls can assign its
      // Click handler.
      _actionToolbar.ClientSideEvents = new Infragistics.WebUI.UltraWebToolbar.ClientSideEvents();
      Title = string.Empty;

      _newPopupMenu = new GridNewPopupMenu();
      _newPopupMenu.ID = "gridNewPopupMenu";
      _newPopupMenu.MenuStyle = MenuStyle.SubMenu;
      _newPopupMenu.Width = Unit.Pixel(60);
      _newPopupMenu.Height = Unit.Pixel(85);
      // Menu clicks call the client function NewPopupMenuGrid_ItemClick; OnPreRender registers
      // {menu}_GridID and {menu}_GridUniqueID so that handler can locate this grid.
      _newPopupMenu.MenuClientSideEvents.ItemClick = "NewPopupMenuGrid_ItemClick";
      _newPopupMenu.Enabled = true;

      // By default Add, Remove and Export are shown, while New, Wizard and Delete stay off unless
      // set. CreateChildControls later turns Add and Remove off when write access is missing.
      ShowAddButton = true;
      ShowRemoveButton = true;
      ShowExportExcelButton = true;
      _removeRelatedFragments = false;

      // The dialog opens as a 1000x750 popup; its Target is sent to the client as
      // {grid}_ObjDlgTarget in OnPreRender.
      _objectDialog = new ObjectDialog();
      ObjectDialog.Width = Unit.Pixel(1000);
      ObjectDialog.Height = Unit.Pixel(750);
      ObjectDialog.Target = ObjectDialogTarget.Popup;

      EnableCreateNewObject = true;
    }
    #endregion CtorSpsObjectGridEx

    /// <summary>
    /// Create all inner content structure for display
    /// </summary>
    protected override void CreateChildControls()
    {
      // Builds three rows in order: the toolbar, the grid at 100% height, and the row holding the
      // new-object popup menu.
      base.CreateChildControls();

      TableCell actionToolBarCell = new TableCell();
      TableCell gridCell = new TableCell();
      TableCell newMenuCell = new TableCell();

      actionToolBarCell.Width = Unit.Percentage(100);
      actionToolBarCell.Height = Unit.Pixel(24);
      actionToolBarCell.CssClass = "gridExToolBarCell";
      _actionToolbar.ButtonStyle.Height = Unit.Pixel(25);
      _actionToolbar.DefaultStyle.BorderWidth = Unit.Pixel(0);
      _actionToolbar.BorderWidth = Unit.Pixel(0);
      actionToolBarCell.Controls.Add(_actionToolbar);

      // In IE the cell gets 0px height and, for percentage heights, the panel starts hidden with
      // class gridExGridContainer. The resize helper registered in OnPreRender receives this
      // panel's client ID and the percentage flag.
      gridCell.Height = ClientRequestHelper.IsIE(Context.Request) ? Unit.Pixel(0) : Unit.Percentage(100);
      gridCell.Width = Unit.Percentage(100);
      gridCell.VerticalAlign = VerticalAlign.Top;
      gridCell.CssClass = "gridExGridCell";

      panelGridContainer.ID = _objectGrid.ID + "_gridContainer";
      // The script label comes first so that any export script set by
      // ObjectGridRegisterExportScript is rendered inside the same panel as the grid and the
      // execute-check field.
      panelGridContainer.Controls.Add(_script);
      panelGridContainer.Controls.Add(_objectGrid);
      panelGridContainer.Controls.Add(_executeChecker);

      panelGridContainer.Height = Unit.Percentage(100);
      if (Height.Type == UnitType.Percentage && ClientRequestHelper.IsIE(Context.Request))
      {
        panelGridContainer.Style.Add(HtmlTextWriterStyle.Display, "none");
        panelGridContainer.CssClass = "gridExGridContainer";
      }

      gridCell.Controls.Add(panelGridContainer);

      TableRow newMenuRow = new TableRow();
      newMenuRow.Height = Unit.Percentage(100);
      newMenuRow.Attributes.Add("style", "display:block;");
      newMenuCell.Controls.Add(_newPopupMenu);
      newMenuRow.Cells.Add(newMenuCell);

      TableRow tableRow = new TableRow();
      tableRow.Cells.Add(actionToolBarCell);
      Rows.Add(tableRow);

      tableRow = new TableRow();
      tableRow.Height = Unit.Percentage(100);
      tableRow.Cells.Add(gridCell);
      Rows.Add(tableRow);

      Rows.Add(newMenuRow);

      // Uses the same write-access test as RefreshControl. Without bit 1 the Add and Remove flags
      // are cleared before the toolbar is built, overriding any earlier setting.
      if ((((ObjectGrid.SpsClass != string.Empty ? (int)DataObject.AccessRights[ObjectGrid.SpsClass] : 0) |
        ((ObjectGrid.SpsClass != string.Empty && ObjectGrid.SpsAttribute != string.Empty) ? (int)DataObject.AccessRights[ObjectGrid.SpsClass, ObjectGrid.SpsAttribute] : 0)) & WriteAccess) == 0)
      {
        ShowAddButton = false;
        ShowRemoveButton = false;
      }

      // The toolbar is built only while it has no items, so its buttons are not added twice. The
      // arrays are parallel: entry i of each gives the caption, key, show flag, number and icon of
      // one button. Remove and Delete share one icon.
      if (_actionToolbar.Items.Count == 0)
      {
        //add the title label
        SpsGridRenderer.RenderToolbarTitle(_actionToolbar, Title);
        //render buttons
        SpsGridRenderer.RenderToolbarButtons(_actionToolbar,
          new SpsGridRenderer.ToolbarButtons(
            new[] { GRM.GetString("Add"), GRM.GetString("New"), GRM.GetString("Wizard"), GRM.GetString("Remove"), GRM.GetString("Delete"), GRM.GetString("Export") },
            new[] { "Add", "New", "NewWizard", "Remove", "Delete", "ExportExcel" },
            new[] { ShowAddButton, ShowNewButton, ShowWizardButton, ShowRemoveButton, ShowDeleteButton, ShowExportExcelButton },
            new[] { -1, -1, -1, -1, -1, -1 },
            new[] { "/SPS/Images/Icons/16x16/Add.png", "/SPS/Images/Icons/16x16/document_New.png", "/SPS/Images/Icons/16x16/NewWizard.png", "/SPS/Images/Icons/16x16/Delete.png", "/SPS/Images/Icons/16x16/Delete.png", "/SPS/Images/XlsExport.png" }
            , _objectGrid.ClientScriptID)
          );

        if (ObjectGrid.IsValid)
        {
          _actionToolbar.ClientSideEvents.Click = ToolbarClickHandler;
        }
      }
    }

    /// <summary>
    /// Prepare value of Used In Type expression
    /// </summary>
    /// <param name="allowedTypes"></param>
    /// <returns></returns>
    private string PrepareUsedInTypeExpression(string allowedTypes)
    {
      // Receives the raw AllowedTypes string, which holds type names rather than resolved IDs, and
      // inserts each entry as given without trimming or quoting. For example "T1,T2" becomes
      // "IsUsedInType(T1) OR IsUsedInType(T2)". An empty input returns an empty string.
      if (string.IsNullOrEmpty(allowedTypes)) return string.Empty;

      string[] arraTypes = allowedTypes.Split(',');
      bool first = true;

      StringBuilder sb = new StringBuilder();

      foreach (string currentTypeId in arraTypes)
      {
        if (first)
        {
          sb.Append("IsUsedInType(");
          first = false;
        }
        else
        {
          sb.Append(" OR IsUsedInType(");
        }

        sb.Append(currentTypeId);
        sb.Append(")");
      }

      return sb.ToString();
    }

    /// <summary>
    /// Event handler for OnPreRender event
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreRender(EventArgs e)
    {
      this.Attributes.Add("AttributeName", this.SpsAttribute);
      this.Attributes.Add("ClassName", this.SpsClass);
      this.CssClass = this.CssClass + " SpsObjectGridEx";
      // Prevent display content out of grid cell
      this.Style["TABLE-LAYOUT"] = "fixed";

      // InitNewMenu first fills the menu's allowed types from the referenced class. A non-empty
      // AvailableTypes then replaces that list, so this call has to come first.
      InitNewMenu();

      if (AvailableTypes.Count > 0 && Menu != null)
      {
        Menu.AllowedTypes = AvailableTypes.ToArray();

        // The type filter becomes the grid's WhereClause only when none was set, wrapped in
        // parentheses, for example "(IsUsedInType(T1) OR IsUsedInType(T2))".
        if (string.IsNullOrEmpty(_objectGrid.WhereClause) && !string.IsNullOrWhiteSpace(this.AllowedTypes))
        {
          _objectGrid.WhereClause = string.Format("({0})", PrepareUsedInTypeExpression(this.AllowedTypes));
        }
      }

      // SpsGrid.js is registered with four localized strings exposed under the listed variable
      // names, and SpsObjectGridEx.js is registered after it.
      ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsGrid.js", false,
        new[] { "_resGridNewWizard", "_resGridBrowseTitle", "_resGridNoWizard", "_resGridNoRecords" },
        new[] { _resource.GetTypeString("New.Object.Wizard"), _resource.GetAsmString("BrowseObject.Title"), _resource.GetTypeString("ErrorMessage1"), _resource.GetTypeString("NoRecords") }
        );
      ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsObjectGridEx.js", false);


      // Every client variable is named {grid ClientScriptID}_{Name}, and each registration key
      // includes ClientID, so several grids on one page keep separate values.
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExClassIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_ObjectClassID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, ObjectGrid.ReferencedClassID));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExQuickFltrTabulatorIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_QuickFltrTabulatorID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, QuickFilterTabId));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExColumnsLayoutTemplateNameVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_ColumnsLayoutTemplateName = \"{1}\";</script>",
        _objectGrid.ClientScriptID, ColumnsLayoutTemplateName));

      Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExObjectDlgTargetVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_ObjDlgTarget = \"{1}\";</script>",
        _objectGrid.ClientScriptID, ObjectDialog.Target));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExQuickFltrTabulatorIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_QuickFltrTabulatorID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, QuickFilterTabId));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExObjectGridExUniqueIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_ObjectGridExUniqueID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, this.UniqueID));

      // Double quotes are escaped for the JavaScript string, so Name = "x" is emitted as Name =
      // \"x\".
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExObjectGridExWhereVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_WhereClause = \"{1}\";</script>",
        _objectGrid.ClientScriptID, this.WhereClause.Replace("\"", "\\\"")));

      SpsGridRenderer.RenderToolbarReferenceScript(this, _objectGrid, _actionToolbar);

      // Without a session container the clause itself is sent and the key variable is null. With
      // one, a ViewState clause is merged into session and then cleared, so it is applied once.
      // The merge ANDs it with any existing session clause: session "A=1" and ViewState "B=2"
      // become "(A=1) and (B=2)". Only the key is sent to the client in that case.
      if (SessionManager == null)
      {
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExObjectGridExBrowseWhereVariable_" + this.ClientID,
          string.Format("<script lang=\"jscript\">var {0}_BrowseWhereClauseUnique = null;var {0}_BrowseWhereClause = \"{1}\";</script>",
          _objectGrid.ClientScriptID, BrowseWhereClause));
      }
      else
      {
        if (!string.IsNullOrEmpty(ViewState[BrowseWhereClauseUnique] as string))
        {
          string whereClause = SessionManager.GetSessionData<string>(BrowseWhereClauseUnique);
          if (!string.IsNullOrEmpty(whereClause))
          {
            SessionManager.SetSessionData<string>(BrowseWhereClauseUnique,
              string.Format("({0}) and ({1})", SessionManager.GetSessionData<string>(BrowseWhereClauseUnique), ViewState[BrowseWhereClauseUnique] as string)
            );
          }
          else
          {
            SessionManager.SetSessionData<string>(BrowseWhereClauseUnique, ViewState[BrowseWhereClauseUnique] as string);
          }
          ViewState[BrowseWhereClauseUnique] = null;
        }
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExObjectGridExBrowseWhereVariable_" + this.ClientID,
          string.Format("<script lang=\"jscript\">var {0}_BrowseWhereClauseUnique  = \"{1}\";var {0}_BrowseWhereClause = null;</script>",
          _objectGrid.ClientScriptID, BrowseWhereClauseUnique));
      }

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExObjectGridExUserParameterVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_UserParameter = \"{1}\";</script>",
        _objectGrid.ClientScriptID, ClientSideUserParameter.Replace(@"\", @"\\").Replace("\"", "\\\"")));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExEnableCreateNewObject_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_EnableCreateNewObject = \"{1}\";</script>",
        _objectGrid.ClientScriptID, System.Convert.ToString(this.EnableCreateNewObject)));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridAllowedTypesVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_AllowedTypesID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, this.AllowedTypesUnique));

      // Sends the session container's ObjectSessionID, or an empty string when no container
      // exists.
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridObjectSessionIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_ObjectSessionID = \"{1}\";</script>",
        _objectGrid.ClientScriptID, this.SessionManager != null ? (object)this.SessionManager.ObjectSessionID : string.Empty));

      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridAutoGenerateDisplayNameColumnVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_AutoGenerateDisplayNameColumn = \"{1}\";</script>",
        _objectGrid.ClientScriptID, AutoGenerateDisplayNameColumn));

      // _newObjectTypeID is set in OnLoad from NewObjectType. When the type has no SPSWizardID
      // meta info, the Wizard button is disabled and a New button is inserted at position 0 if
      // missing. The wizard ID variable is registered either way, and a null ID formats as an
      // empty string.
      if (_newObjectTypeID != Guid.Empty)
      {
        Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExNewObjectTypeIDVariable_" + this.ClientID,
          string.Format("<script lang=\"jscript\">var {0}_NewObjectTypeID = \"{1}\";</script>",
            _objectGrid.ClientScriptID, _newObjectTypeID));

        // checking for wizard existing
        string wizardID = SPSDataEngineSchemaReader.TypeGetMetaInfo(_newObjectTypeID, "SPSWizardID");
        if (wizardID == null)
        {
          TBarButton btn = WizardButton;
          if (btn != null)
          {
            btn.Enabled = false;
            if (NewButton == null)
            {
              //add the 'New' button
              SpsGridRenderer.RenderToolbarButton(_actionToolbar, GRM.GetString("New"), "New", "/SPS/Images/Icons/16x16/document_New.png", _objectGrid.ClientScriptID, 0);
            }
          }
        }

        Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExWizardIDVariable_" + this.ClientID,
          string.Format("<script lang=\"jscript\">var {0}_SpsWizardID = \"{1}\";</script>",
            _objectGrid.ClientScriptID, wizardID));

      }

      // The menu's client ID with underscores removed serves as the variable prefix;
      // RegisterStartupWizardScript strips the toolbar's client ID in the same way.
      Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExMenuIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_newMenuID = \"{1}\";</script>", _objectGrid.ClientScriptID, _newPopupMenu.ClientID.Replace("_", "")));
      Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExMenuGridIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_GridID = \"{1}\";</script>", _newPopupMenu.ClientID.Replace("_", ""), _objectGrid.ClientScriptID));

      Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridExMenuUniqueGridIDVariable_" + this.ClientID,
        string.Format("<script lang=\"jscript\">var {0}_GridUniqueID = \"{1}\";</script>", _newPopupMenu.ClientID.Replace("_", ""), this.UniqueID));
      
      //Client definition of wizard ID
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExWizardID_" + this.ClientID,
        string.Format("<script>var {0}_AddWizardID = '{1}';</script>", this._objectGrid.ClientScriptID, WizardIDByName(this.AddWizardName)));

      //Client definition of wizard name
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridExAddWizardName_" + this.ClientID,
        string.Format("<script>var {0}_AddWizardName = '{1}';</script>", this._objectGrid.ClientScriptID, AddWizardName));

      // These keys carry no ClientID and the variables are page-global, so every instance of this
      // control type on a page shares them and only the first registration of each key is emitted.
      Page.ClientScript.RegisterClientScriptBlock(GetType(), "ShowConfirmationVar", string.Format("<script>_showConfirmation = '{0}';</script>", ShowConfirmationMessage.ToString().ToLower()));

      if (ShowConfirmationMessage)
      {
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "ConfirmationSingleVar", string.Format("<script>_confirmationSingleText = '{0}';</script>", DeleteSingleObjectConfirmationText));
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "ConfirmationMultyVar", string.Format("<script>_confirmationMultyText = '{0}';</script>", DeleteMultyObjectsConfirmationText));
      }

      Attributes.Add("height", Height.ToString());

      // The helper receives the panel's client ID, the grid's script ID and whether the height is
      // a percentage, matching the IE layout choices made in CreateChildControls.
      ResizeingGridHelper helper = new ResizeingGridHelper(Page, GetType(), panelGridContainer.ClientID, _objectGrid.ClientScriptID, Height.Type == UnitType.Percentage);
      helper.Register();

      base.OnPreRender(e);
    }

    /// <summary>
    /// Rendering control for printing
    /// </summary>
    /// <param name="writer"></param>
    private void RenderPrintView(HtmlTextWriter writer)
    {
      // Builds a div with a title div and the grid, renders it into a string and writes that out.
      // Adding the grid to this new container takes it out of its panel, and PrintView is set on
      // the grid before rendering.
      HtmlGenericControl container = new HtmlGenericControl("div");
      container.Attributes["class"] = "gridContainer";

      HtmlGenericControl title = new HtmlGenericControl("div");
      container.Controls.Add(title);
      title.Attributes["class"] = "titleContainer";
      title.InnerText = this.Title;
            
      this._objectGrid.PrintView = true;
      container.Controls.Add(_objectGrid);
      
      StringBuilder stringBuilder = new StringBuilder();
      HtmlTextWriter tempWriter = new HtmlTextWriter(new StringWriter(stringBuilder));
      container.RenderControl(tempWriter);
      writer.Write(stringBuilder.ToString());
    }

    /// <summary>
    /// Event handler for Render
    /// </summary>
    /// <param name="writer"></param>
    protected override void Render(HtmlTextWriter writer)
    {
      // Print mode returns early, so RefreshControl and the column-setup step are skipped and the
      // toolbar and menu are not rendered.
      if (PrintViewHelper.IsContainerForPrint(this))
      {
        RenderPrintView(writer);
        return;
      }

      TBLabel label = TitleLabel;
      if (label != null)
      {
        label.Text = Title;
        label.ToolTip = label.Text;
      }

      // Runs at render time so the button states reflect ReadOnly and validity after all postback
      // handling.
      RefreshControl();

      if (ObjectGrid.FragmentGridColumnInfos.Count > 0 && SessionManager != null)
      {
        // The serialized setup is stored in session with quotes escaped; the client receives only
        // the grid's hash of the session key.
        ColumnSetup = ObjectGrid.SerializeColumnSetup().Replace("\"", "\\\"");
        Page.ClientScript.RegisterStartupScript(GetType(), "SpsObjectGridColumnSetupVariable_" + this.ClientID,
          string.Format("<script lang=\"jscript\">var {0}_ColumnSetupSessionID = \"{1}\";</script>",
          _objectGrid.ClientScriptID, _objectGrid.GetHash(ColumnSetupUnique)));
      }

      base.Render(writer);
    }

    /// <summary>
    /// Event handler for OnLoad event
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoad(EventArgs e)
    {
      // Cleared on every load, so the export script appears only on the request in which
      // ObjectGridRegisterExportScript sets it.
      _script.Text = string.Empty;
      // Allowed types stored in ViewState, for example before a session container was reachable,
      // are moved into session and removed from ViewState.
      if (this.ViewState[AllowedTypesUnique] != null && SessionManager != null)
      {
        SessionManager.SetSessionData(AllowedTypesUnique, this.ViewState[AllowedTypesUnique]);
        this.ViewState[AllowedTypesUnique] = null;
      }
      this.CellPadding = 0;
      this.CellSpacing = 0;

      base.OnLoad(e);
      // Subscribes so that Apply and Refresh events on the container rerun RefreshControl.
      if (Container != null)
      {
        Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
      }
      // An empty NewObjectType leaves _newObjectTypeID as Guid.Empty, which makes OnPreRender skip
      // the wizard lookup.
      if (!string.IsNullOrEmpty(NewObjectType))
      {
        _newObjectTypeID = SPSDataEngineSchemaReader.TypeGetIDFromName(NewObjectType);
      }
      if (!string.IsNullOrEmpty(ObjectGrid.SpsClass) && !string.IsNullOrEmpty(ObjectGrid.SpsAttribute))
      {
        SPSReaderAttribute attribute = SPSDataEngineSchemaReader.ClassGetReaderAttribute(ObjectGrid.SpsClass, ObjectGrid.SpsAttribute);
        // For an association attribute on the master side, creating new objects from the browser
        // is turned off, overriding any value from markup or the constructor.
        if (attribute != null && attribute.RelationClass == ObjectRelationType.Assoc && attribute.RelationRole == AttributeRelationRole.Master)
        {
          EnableCreateNewObject = false;
        }
      }

      ObjectGrid.GridInitialized += new GridInitializedHandler(ObjectGrid_GridInitialized);
    }

    private void ObjectGrid_GridInitialized(object sender)
    {
      // Posted checkbox changes are skipped when the grid has no rows or _isRemoveRows has been
      // set by a remove or delete postback.
      if (!_isRemoveRows && ObjectGrid.Rows.Count != 0)
        CheckGridUpdates();
    }

    /// <summary>
    /// Prepare TargetMenu for specific method
    /// </summary>
    private void InitNewMenu()
    {
      // The menu is initialised only when the referenced class is known. Types flagged
      // DisableUINew are left out of its allowed list, and a null result leaves that list
      // untouched.
      if (ObjectGrid.ReferencedClassID != Guid.Empty)
      {
        _newPopupMenu.InitMenu(ObjectGrid.ReferencedClassID, true, false);
      }

      List<Guid> listAvailableTypes = new List<Guid>();
      TypeMetaInfo[] availableTypes = TypesHelper.GetClassTypes(ObjectGrid.ReferencedClassID);
      if (availableTypes != null)
      {
        foreach (TypeMetaInfo current in availableTypes)
        {
          if(!current.DisableUINew)
            listAvailableTypes.Add(current.TypeID);
        }

        _newPopupMenu.AllowedTypes = listAvailableTypes.ToArray();
      }
    }

    /// <summary>
    /// Event handler for OnInit event
    /// </summary>
    /// <param name="e"></param>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      // Takes the posted "ExecuteCheck_{ClientID}" value, or "True" when the request does not
      // carry it. Handlers are attached here, before OnLoad runs.
      _executeChecker.Value = Page.Request[string.Format("ExecuteCheck_{0}", ClientID)] ?? bool.TrueString;
      _actionToolbar.ButtonClicked += actionToolbar_ButtonClicked;
      _objectGrid.RegisterExportScript += ObjectGridRegisterExportScript;
    }
    
    /// <summary>
    /// On Grid Export Hander attachment
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    private bool ObjectGridRegisterExportScript(object sender, BasicGrid.RunExportEventArgs args)
    {
      // Sets the checker to True and puts a call to the client Import function, with the export
      // script and the checker's client ID, into the script label; it always returns true.
      _executeChecker.Value = bool.TrueString;
      _script.Text = string.Format("<script lang='javascript'>Import('{0}', '{1}')</script>", args.Script, _executeChecker.ClientID);
      return true;
    }

    /// <summary>
    /// Check changes in grid, and apply them to DataSet
    /// </summary>
    private void CheckGridUpdates()
    {
      // The form field name is the ClientID with ClientIDSeparator replaced by 'x', followed by
      // 'x' and the grid ID: "ctl00_G1" gives "ctl00xG1xObjectGrid". The value is URL-decoded and
      // parsed as XML. Any error is traced and swallowed, so changes already applied stay in
      // place.
      if (!string.IsNullOrEmpty(_requestChanges = Page.Request.Form[string.Format("{0}x{1}", ClientID.Replace(ClientIDSeparator, 'x'), ObjectGrid.ID)]))
      {
        try
        {
          _requestChanges = HttpUtility.UrlDecode(_requestChanges);

          XmlDocument document = new XmlDocument();
          document.LoadXml(_requestChanges);
          ParseChanges(document);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Parse changes that are came from server
    /// </summary>
    /// <param name="document"></param>
    private void ParseChanges(XmlDocument document)
    {
      // Only ChangedCells state changes are read. The text after the first underscore of Level is
      // the column index, so "0_3" gives column 3. Entries without an underscore or for any column
      // other than Selected are skipped.
      XmlNodeList nodeList =
        document.SelectNodes("/DisplayLayout/StateChanges/StateChange[@Type='ChangedCells']");

      foreach (XmlElement element in nodeList)
      {
        string levelValue = element.Attributes["Level"].Value;

        int index = levelValue.IndexOf("_");
        if (index == -1) continue;

        int lastColIndex = int.Parse(levelValue.Substring(index + 1, levelValue.Length - index - 1));

        if (ObjectGrid.Columns[lastColIndex].Key != "Selected") continue;
        string id = element.Attributes["DataKey"].Value;

        #region Find Row
        // A DataKey that matches no ID cell leaves row null, and the following dereference throws;
        // CheckGridUpdates catches that, which also drops any later entries.
        UltraGridRow row = null;
        // find the selected row
        foreach (UltraGridRow currentRow in ObjectGrid.Rows)
        {
          if (currentRow.Cells.FromKey("ID").Value.ToString() == id)
          {
            row = currentRow;
            break;
          }
        } 
        #endregion

        bool selected = bool.Parse(element.Attributes["Value"].Value);

        // A checked box first clears the selection in single-selection mode; the entry ends up as
        // a SelectedObjectInfo built from the ID, Expression-ObjectID and Expression-TypeID cells.
        // An unchecked box removes the ID if present.
        if (selected)
        {
          if (ObjectGrid.SingleSelection)
            ObjectGrid.Clear();

          ObjectGrid.SelectedRows[row.Cells.FromKey("ID").Value] = "true";
          ObjectGrid.SelectedRows[row.Cells.FromKey("ID").Value] = new SelectedObjectInfo((Guid)row.Cells.FromKey("ID").Value, (Guid)row.Cells.FromKey("Expression-ObjectID").Value, (Guid)row.Cells.FromKey("Expression-TypeID").Value, string.Empty, null);
        }
        else
        {
          if (ObjectGrid.SelectedRows.Contains(row.Cells.FromKey("ID").Value))
            ObjectGrid.SelectedRows.Remove(row.Cells.FromKey("ID").Value);
        }
      }
    }

    /// <summary>
    /// Method returns ID of wizard by their name 
    /// </summary>
    /// <param name="wizardName">The name of wizard</param>
    /// <returns>Guid of wizard</returns>
    protected Guid WizardIDByName(string wizardName)
    {
      // Returns Guid.Empty for a null or empty name, for no match, when the table is missing and
      // on any error. Single quotes are doubled for DataTable.Select, so O'Neil becomes
      // Name='O''Neil'. More than one match is traced and thrown, and the catch below turns that
      // into Guid.Empty as well.
      try
      {
        //wizardName checking for non-valid value
        if (wizardName == null || wizardName == string.Empty) return Guid.Empty;

        //Getting System objects
        Guid sysClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSWizardClassWizard");
        FragmentRequestBase frBase = new FragmentRequestBase(sysClassID, ColumnSelectOption.None, string.Empty);
        frBase.Load();

        if (frBase.DataSet.Tables["SPSWizardClassWizard"] != null)
        {
          DataRow[] rows = frBase.DataSet.Tables["SPSWizardClassWizard"].Select(string.Format("Name='{0}'", wizardName.Replace("'", "''")));
          if (rows.Length == 1)
            return (Guid)rows[0]["ID"];
          else if (rows.Length > 1)
          {
            System.Diagnostics.Trace.WriteLine(string.Format(_resource.GetTypeString("WizardNameIsNotUnique"), rows.Length), "SpsGridEx.Method.WizardIDByName(string wizardName)");
            throw new Exception(string.Format(_resource.GetTypeString("WizardNameIsNotUnique"), rows.Length));
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(_resource.GetTypeString("Error") + ex, "SpsGridEx.Method.WizardIDByName(string wizardName)");
        return Guid.Empty;
      }
      return Guid.Empty;
    }

    /// <summary>
    /// Method starts wizard that associated with Grid control 
    /// </summary>
    /// <param name="pressedButton">Button that fires start wizard event</param>
    protected void StartWizard(TBarButton pressedButton)
    {
      // Any exception here is reported to the user as a localized alert instead of propagating.
      try
      {
        // use wizard to add or create a object using Object Session Variable from wizard initiator.
        if (UseSessionObjectForWizard)
        {
          RegisterStartupWizardScript(pressedButton, "<script>StartWizard('{0}', '{1}', '{2}');</script>");
          return;
        }

        // if the control is bounded to a medadata property editor that supports the ApplyChanges method, then apply 
        // data changes to the databca layer before starting the wizard
        Controls.Dialogs.PropDlgBase propDlgBase = this.Page as Controls.Dialogs.PropDlgBase;
        // On a property dialog page the pending event is re-initialised as a user Apply, and the
        // script starts the wizard only if the client global g_FiredObjectEvent equals 'Applying'.
        // On other pages the container writes the object first and the wizard starts
        // unconditionally.
        if (propDlgBase != null)
        {
          propDlgBase.PendingControlEvent.ReInit(talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlInitiator.User, talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.ApplyFired);
          RegisterStartupWizardScript(pressedButton, "<script>if (typeof(g_FiredObjectEvent)!='undefined' && g_FiredObjectEvent=='Applying')StartWizard('{0}', '{1}', '{2}');</script>");
        }
        else
        {
          Container.WriteSpsObject();
          RegisterStartupWizardScript(pressedButton, "<script>StartWizard('{0}', '{1}', '{2}');</script>");
        }
      }
      catch
      {
        Page.ClientScript.RegisterStartupScript(GetType(),
          "SpsGridExStartWizard", "<SCRIPT>alert(\"" + GRM.GetString("BoundControls.ObjectGridEx.StartWizardConstraints") + "\");</SCRIPT>");
      }
    }

    private void RegisterStartupWizardScript(TBarButton pressedButton, string wizardTemple)
    {
      // The fixed key "StartWizardFunctionInvoke" allows one wizard start per page response. The
      // template receives the toolbar client ID without underscores, the button key and the button
      // tag.
      Page.ClientScript.RegisterStartupScript(GetType(), "StartWizardFunctionInvoke",
        string.Format(wizardTemple, _actionToolbar.ClientID.Replace("_", ""), pressedButton.Key, pressedButton.Tag));
    }

    #region RaisePostBackEvent
    /// <summary>
    /// Handles the post back event for the control.
    /// </summary>
    /// <param name="eventArg">An parameter that is sent to the server by client-side JavaScript describing the action that needs to
    /// be performed on the server-side.</param>
    public virtual void RaisePostBackEvent(string eventArg)
    {
      // Dispatches on the argument prefix. "ADDWIZARDREFS" must be tested before "ADDWIZARDREF",
      // which is a prefix of it. The reference actions do nothing when the grid is invalid. Remove
      // and delete set _isRemoveRows so that posted checkbox changes are ignored.
      if (eventArg.StartsWith("ADDREFS"))
      {
        if (!ObjectGrid.IsValid) return;
        AddRefs(eventArg);
      }
      else if (eventArg.StartsWith("ADDWIZARDREFS"))
      {
        if (!ObjectGrid.IsValid) return;
        AddRefsWizard(eventArg);
      }
      else if (eventArg.StartsWith("ADDWIZARDREF"))
      {
        if (!ObjectGrid.IsValid) return;
        AddRefWizard(eventArg);
      }
      else if (eventArg.StartsWith("REMOVEREFS"))
      {
        if (!ObjectGrid.IsValid) return;
        _isRemoveRows = true;
        RemoveRefs(eventArg);
      }
      else if (eventArg.StartsWith("DELETEREFS"))
      {
        if (!ObjectGrid.IsValid) return;
        _isRemoveRows = true;
        DeleteRefs(eventArg);
      }
      else if (eventArg.StartsWith("ActionToPerform_ReloadSpsObject"))
      {
        Container.LoadSpsObject();
      }
      else if (eventArg.StartsWith("RESETSELECTROWS"))
      {
        ObjectGrid.SelectedRows.Clear();
      }
    }

    private void DeleteRefs(string eventArg)
    {
      // The payload after the prefix is comma-separated. In each item the first 36 characters and
      // the rest are parsed as two GUIDs for ObjectRequest.GetSPSObject. A failure stops the loop
      // with an alert, and objects already deleted stay deleted.
      var refIDs = eventArg.Substring("DELETEREFS".Length).Split(',');
      try
      {
        for (int i = 0; i < refIDs.Length; i++)
        {
          SPSObject objLink = ObjectRequest.GetSPSObject(new Guid(refIDs[i].Substring(0, 36)), new Guid(refIDs[i].Substring(36)));
          OnDeleteReferencedObject(objLink);
          objLink.Delete();
        }
        
        if (refIDs.Length != 0)
        {
          SetSpsObjectChange();
        }
      }
      catch
      {
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSObjectGridExAddRefsAlert",
          "<script>alert(\"" + GRM.GetString("Error.Cannot.Remove.References") + "\");</script>");
      }
    }

    private void SetSpsObjectChange()
    {
      // Acts only when the dataset reports no pending changes and a SPSCommonClassBase row exists.
      // It writes the ID back onto itself, a write with no new data, so the object carries a
      // change after edits that touched only references.
      if (!DataObject.ObjectDataSet.HasChanges() && DataObject.ObjectDataSet.Tables.Contains("SPSCommonClassBase")
        && DataObject.ObjectDataSet.Tables["SPSCommonClassBase"].Rows.Count > 0)
      {
        DataObject["SPSCommonClassBase"]["ID"] = DataObject["SPSCommonClassBase"]["ID"];
      }
    }

    private void RemoveRefs(string eventArg)
    {
      // A bare "REMOVEREFS" removes just the currently selected rows. Otherwise each listed ID is
      // removed, registered as removed and dropped from the selection, and then the remaining
      // selected rows are removed too. The collected IDs are passed to RemoveRefRelatedFragments
      // when enabled. An error shows an alert with its message, and earlier removals stay.
      if (eventArg.Length != "REMOVEREFS".Length)
      {
        var refIDs = eventArg.Substring("REMOVEREFS".Length).Split(',');

        ArrayList refRemoved = new ArrayList();
        try
        {
          foreach (string refID in refIDs)
          {
            RemoveReference(new Guid(refID), refRemoved);
            ObjectGrid.TemporaryRelationObjects.RegisterRemoved(new Guid(refID));

            if (ObjectGrid.SelectedRows.Contains(new Guid(refID)))
              ObjectGrid.SelectedRows.Remove(new Guid(refID));
          }

          if (refIDs.Length != 0)
          {
            SetSpsObjectChange();
          }

          //Remove other references
          RemoveSelectedItems(refRemoved);

          if (_removeRelatedFragments)
            RemoveRefRelatedFragments(refRemoved);
        }
        catch (Exception ex)
        {
          Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSObjectGridExAddRefsAlert",
            "<script>alert(\"" + GRM.GetString("Error.Cannot.Remove.References") + ": " + ex.Message + "\");</script>");
        }
      }
      else
      {
        RemoveSelectedItems(new ArrayList());
      }
    }

    private void RemoveSelectedItems(IList removeRefIDs)
    {
      // Keys are turned into GUIDs through ToString, so the selection must be keyed by GUIDs or
      // GUID strings. The selection is cleared afterwards.
      IDictionaryEnumerator enumerator = ObjectGrid.SelectedRows.GetEnumerator();
      while (enumerator.MoveNext())
      {
        RemoveReference(new Guid(enumerator.Key.ToString()), removeRefIDs);
      }
      ObjectGrid.SelectedRows.Clear();
    }

    private void RemoveReference(Guid id, IList removeRefIDs)
    {
      // DataIndex minus one picks the owning row of SpsClass, so DataIndex 1 reads row 0. Removing
      // from a tabulator class also resets that tabulator's cached info.
      DataObject.RemoveRef(SpsClass, SpsAttribute, id, (Guid)DataObject[SpsClass, ObjectGrid.DataIndex - 1]["ID"]);
      OnRemoveReferencedFragment(id);
      removeRefIDs.Add(id);
      if (SpsClass == "SPSContentClassTabulator")
        TabulatorManager.Instance.ResetTabulatorInfo(id, false);
     }

    private void AddRefs(string eventArg)
    {
      // The argument after "ADDREFS" is a key into the global data manager. The stored string is
      // deserialized, the entry is cleared so it is used once, and its keys become the references
      // to add.
      string hashID = eventArg.Replace("ADDREFS", string.Empty);
      GuidToSelectedObjectInfoHashtable referent = new GuidToSelectedObjectInfoHashtable();
      referent.DeserializeFromString(talnerex.SPS.Utility.SessionManager.GlobalDataManager.GetData<string>(hashID));

      talnerex.SPS.Utility.SessionManager.GlobalDataManager.ClearData(hashID);

      AddReferences(referent.Keys);
    }

    private void AddReferences(ICollection references)
    {
      try
      {
        // Each reference is added to the owning row, reported through the event and registered as
        // new. A failure stops the loop with an alert and leaves earlier additions in place. An
        // empty collection changes nothing and sets no change flag.
        foreach (Guid key in references)
        {
          DataObject.AddRef(SpsClass, SpsAttribute, key,
            (Guid)DataObject[SpsClass, ObjectGrid.DataIndex - 1]["ID"]);
          OnAddReferencedFragment(key);
          ObjectGrid.TemporaryRelationObjects.RegisterNew(key);
          if (SpsClass == "SPSContentClassTabulator")
            TabulatorManager.Instance.ResetTabulatorInfo(key, false);
        }

        if (references.Count > 0)
        {
          SetSpsObjectChange();
        }
      }
      catch
      {
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSObjectGridExAddRefsAlert",
          "<script>alert(\"" + GRM.GetString("Error.Cannot.Add.New.References") + "\");</script>");
      }
    }
    #endregion RaisePostBackEvent

    #region AddRef
    private void AddRefWizard(string eventArg)
    {
      // The single GUID after the prefix is parsed here, before AddReferences is entered, so a
      // malformed ID is not caught by that method's alert.
      AddReferences(new Guid[] { new Guid(eventArg.Replace("ADDWIZARDREF", string.Empty)) });
    }

    private void AddRefsWizard(string eventArg)
    {
      // The stored table is copied, or an empty table is used when nothing is stored, before the
      // global entry is cleared; an empty table adds nothing.
      string hashID = eventArg.Replace("ADDWIZARDREFS", string.Empty);
      Hashtable newHashtable = talnerex.SPS.Utility.SessionManager.GlobalDataManager.GetData<Hashtable>(hashID);
      Hashtable referent = newHashtable != null ? new Hashtable(newHashtable) : new Hashtable();
      talnerex.SPS.Utility.SessionManager.GlobalDataManager.ClearData(hashID);

      AddReferences(referent.Keys);
    }
    #endregion AddRef

    #region RemoveRelatedFragments
    private void RemoveRefRelatedFragments(ArrayList removeRefIDs)
    {
      //Get associate attribute
      SPSReaderAttributeCollection attributes = SPSDataEngineSchemaReader.ClassAttributeCollection(SpsClass);
      SPSReaderAttribute assocAttribute = attributes[SpsAttribute];
      foreach (Guid key in removeRefIDs)
      {
        FragmentRequest request = new FragmentRequest(assocAttribute.ReferencedClassID, key);
        request.Load();
        SPSFragment frag = request.SpsFragment;
          
        DataRow row = frag.FragmentDataSet.Tables[assocAttribute.ReferencedClassName].Rows.Find(key);
        if (row != null)
        {
          row.Delete();
          OnRemoveReferencedFragment(key);          
        }
        frag.Update();
        ObjectGrid.TemporaryRelationObjects.Clear();
      }

      if (removeRefIDs.Count > 0)
      {
        SetSpsObjectChange();
      }
    } 
    #endregion RemoveRelatedFragments

    #region Container event
    private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
    {
      // Only Apply and Refresh events rerun RefreshControl; other control events are ignored.
      if (e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.ApplyFired ||
          e.ControlEvent == talnerex.SPS.WebUI.Components.Controls.Dialogs.ControlEvent.RefreshFired)
      {
        this.RefreshControl();
      }
    }
    #endregion

    private void actionToolbar_ButtonClicked(object sender, ButtonEvent e)
    {
      // Only the Add button is handled on the server, and only when a wizard name is set; all
      // other buttons act through the client click handler.
      if (e.Button.Key == "Add")
      {
        if(AddWizardName != null && AddWizardName != string.Empty) StartWizard(e.Button);
      }
    }

    #region Fields

    /// <summary>
    /// Bit mask applied to the combined class and attribute access rights in both RefreshControl
    /// and CreateChildControls.
    /// </summary>
    private const int WriteAccess = 1;

    /// <summary>
    /// Holds the last URL-decoded XML posted for the grid, assigned inside CheckGridUpdates.
    /// </summary>
    private string _requestChanges;
    /// <summary>
    /// Set only in RaisePostBackEvent for remove and delete, and read in
    /// ObjectGrid_GridInitialized.
    /// </summary>
    private bool _isRemoveRows;

    /// <summary>
    /// Stays Guid.Empty unless OnLoad resolves NewObjectType, which decides whether OnPreRender
    /// registers the new type and wizard variables.
    /// </summary>
    private Guid _newObjectTypeID;

    #endregion Fields

    #region Events

    /// <summary>
    /// Checks for subscribers before invoking; derived controls can override these methods to add
    /// behaviour around the events.
    /// </summary>
    protected virtual void OnAddReferencedFragment(Guid addedReferencedFragmentID)
    {
      if (AddReferencedFragment != null)
        AddReferencedFragment(this, addedReferencedFragmentID);
    }

    protected virtual void OnRemoveReferencedFragment(Guid removedReferencedFragmentID)
    {
      if (RemoveReferencedFragment != null)
        RemoveReferencedFragment(this, removedReferencedFragmentID);
    }

    protected virtual void OnDeleteReferencedObject(SPSObject spsObject)
    {
      if (DeleteReferencedObject != null)
        DeleteReferencedObject(this, spsObject);
    }
    #endregion Events

    /// <summary>
    /// Carries the export script into the grid panel; OnLoad resets its text on every request.
    /// </summary>
    private Label _script = new Label();
    private HiddenField _executeChecker = new HiddenField();
  } 
  #endregion
}
