/*
 * Renders a lookup field for one referenced object. The field is a text box showing the referenced
 * row's display text, a lookup image and a hidden field that carries the referenced ID to and from
 * the client. Settings live in ViewState. The loaded row is cached in _referencedRow only for the
 * current request and is dropped whenever the referenced ID changes. OnLoad loads the row and
 * compares the posted hidden value with the stored ID; if they differ, it stores the new ID and
 * raises ReferenceChanged. OnPreRender fills the child controls and writes the settings as
 * container attributes for TextBoxLink.js.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.FilterControls;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Lookup box for one referenced object: a text box showing the display expression of the
    /// referenced fragment, a lookup button opening the browse dialog and a hidden field
    /// (ClientID + "_Hidden") holding the referenced fragment ID that the client script changes.
    /// </summary>
    public class TextBoxLink : CompositeControl
    {
        #region Fields

        /// <summary>
        /// The three child controls exist only after CreateChildControls; outside it they are
        /// reached through properties or members that call EnsureChildControls first.
        /// </summary>
        private TextBox _textBox;
        private Image _lookupButton;
        private HiddenField _hidden;
        /// <summary>
        /// This row cache is not kept in view state, so every request loads it again; the
        /// ReferencedFragmentID setter clears it when the ID changes.
        /// </summary>
        private DataRow _referencedRow;
        /// <summary>
        /// These CSS infos and the selection colour are plain fields, not view state, so they keep
        /// their defaults on a postback unless they are set again.
        /// </summary>
        private TextBoxLinkCSSClassInfo _textBoxLinkCSSClasses = new TextBoxLinkCSSClassInfo();
        private FilterGridCSSClassInfo _filterGridCSSClasses = new FilterGridCSSClassInfo();
        private string _selectionColor = "#ffe09c";
        /// <summary>
        /// Only the raw text lives here; the type IDs resolved from it go to the session container
        /// or to view state.
        /// </summary>
        private string _allowedTypes;

        /// <summary>
        /// Raised from OnLoad through OnReferencedObjectChanged when the posted hidden value
        /// differs from the stored reference.
        /// </summary>
        public event EventHandler ReferenceChanged;

        #endregion

        #region Properties

        public TextBox TextBox
        {
            get
            {
                // Ensures the child controls exist, so the text box can be read before the
                // framework has built them.
                EnsureChildControls();
                return _textBox;
            }
        }

        public Image LookupButton
        {
            get
            {
                EnsureChildControls();
                return _lookupButton;
            }
        }

        /// <summary>
        /// Client ID of the text box the user types in (client scripts address the input, not the
        /// container).
        /// </summary>
        public string ClientControlID
        {
            get { return TextBox.ClientID; }
        }

        protected bool IsBound { get; set; }

        public bool ReadOnly
        {
            // ReadOnly is the inverse of Enabled, so setting ReadOnly to true disables the whole
            // control, not only the text box.
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        public Guid ReferencedFragmentID
        {
            // A missing value falls back to Guid.Empty, which the rest of the control treats as no
            // reference.
            get { return ConvertHelper.ParseGuid(ViewState["_ReferencedFragmentID"], Guid.Empty); }
            set
            {
                // The cached row is dropped only when the ID really changes; assigning the same ID
                // keeps it.
                if (value != ReferencedFragmentID)
                    _referencedRow = null;
                ViewState["_ReferencedFragmentID"] = value;
            }
        }

        public Guid ReferencedClassID
        {
            get
            {
                Guid classID = ConvertHelper.ParseGuid(ViewState["_ReferencedClassID"], Guid.Empty);
                // An explicitly stored ID wins. Otherwise the ID is resolved from the class name
                // on every read and is not stored back.
                if (classID == Guid.Empty && !string.IsNullOrEmpty(ReferencedClassName))
                    classID = SPSDataEngineSchemaReader.ClassGetIDFromName(ReferencedClassName);
                return classID;
            }
            set { ViewState["_ReferencedClassID"] = value; }
        }

        public string ReferencedClassName
        {
            get { return ViewState["_ReferencedClassName"] as string; }
            set
            {
                // A new class name drops the ID resolved for the previous one.
                ViewState["_ReferencedClassName"] = value;
                // Clears any ID set explicitly earlier, so the class ID getter falls back to
                // resolving from the new name.
                ViewState["_ReferencedClassID"] = null;
            }
        }

        protected DataRow ReferencedRow
        {
            get { return _referencedRow; }
            set { _referencedRow = value; }
        }

        [Browsable(true), Category("SPS Link"), Description("The display expression used to present the referenced object.")]
        public string DisplayExpression
        {
            get { return ViewState["_DisplayExpression"] as string; }
            set { ViewState["_DisplayExpression"] = value; }
        }

        [Browsable(true), Category("SPS Link"), Description("The attribute of the referenced class used to present the referenced object.")]
        public string DisplayAttribute
        {
            get { return ViewState["_DisplayAttribute"] as string; }
            set { ViewState["_DisplayAttribute"] = value; }
        }

        [Browsable(true), Category("SPS Data Source"), Description("Filter criteria for the objects offered by the lookup.")]
        public string WhereClause
        {
            // A missing or null value reads as an empty string.
            get { return (ViewState["_WhereClause"] ?? string.Empty) as string; }
            set { ViewState["_WhereClause"] = value; }
        }

        public bool ShowLookupButton
        {
            // When never set, this reads as true; EnableCreateNewObject below behaves the same
            // way.
            get { return ViewState["_ShowLookupButton"] == null || (bool)ViewState["_ShowLookupButton"]; }
            set { ViewState["_ShowLookupButton"] = value; }
        }

        [Browsable(true), Category("Appearance"), Description("The 'New' button is shown for creating a new object by BrowseObject"), DefaultValue(true)]
        public bool EnableCreateNewObject
        {
            get { return ViewState["_EnableCreateNewObject"] == null || (bool)ViewState["_EnableCreateNewObject"]; }
            set { ViewState["_EnableCreateNewObject"] = value; }
        }

        /// <summary>
        /// Name of the client function called when the text box loses the focus.
        /// </summary>
        public string OnBlurEvent
        {
            get { return ViewState["_OnBlurEvent"] as string; }
            set { ViewState["_OnBlurEvent"] = value; }
        }

        /// <summary>
        /// Name of the client function called with the control element when the reference changed.
        /// </summary>
        public string ReferenceChangedEvent
        {
            get { return ViewState["_ReferenceChangedEvent"] as string; }
            set { ViewState["_ReferenceChangedEvent"] = value; }
        }

        public bool AutoPostBack
        {
            // When never set, this reads as false, as do the two display-name column flags below.
            get { return ViewState["_AutoPostBack"] != null && (bool)ViewState["_AutoPostBack"]; }
            set { ViewState["_AutoPostBack"] = value; }
        }

        public FilterMode FilterMode
        {
            // When never set, the filter mode is FilterMode.List.
            get { return (FilterMode)(ViewState["_FilterMode"] ?? FilterMode.List); }
            set { ViewState["_FilterMode"] = value; }
        }

        public string FilterGridLayout
        {
            get { return ViewState["_FilterGridLayout"] as string; }
            set { ViewState["_FilterGridLayout"] = value; }
        }

        public bool AutoGenerateDisplayNameColumn
        {
            get { return ViewState["_AutoGenerateDisplayNameColumn"] != null && (bool)ViewState["_AutoGenerateDisplayNameColumn"]; }
            set { ViewState["_AutoGenerateDisplayNameColumn"] = value; }
        }

        public bool DisplayNameColumnHidden
        {
            get { return ViewState["_DisplayNameColumnHidden"] != null && (bool)ViewState["_DisplayNameColumnHidden"]; }
            set { ViewState["_DisplayNameColumnHidden"] = value; }
        }

        public TextBoxLinkCSSClassInfo TextBoxLinkCSSClasses
        {
            get { return _textBoxLinkCSSClasses; }
            set { _textBoxLinkCSSClasses = value; }
        }

        public FilterGridCSSClassInfo FilterGridCSSClasses
        {
            get { return _filterGridCSSClasses; }
            set { _filterGridCSSClasses = value; }
        }

        public string SelectionColor
        {
            get { return _selectionColor; }
            set { _selectionColor = value; }
        }

        public ISessionDataContainer SessionManager
        {
            // Looked up again on every read and may be null; callers then fall back to view state
            // or to empty attribute values.
            get { return SPSSessionDataContainerHelper.GetContainer(this); }
        }

        private string AllowedTypesUnique
        {
            // Keyed by the server ID, while the where-clause key below uses ClientID; for ID
            // "Owner" this key is "AllowedTypes_Owner".
            get { return "AllowedTypes_" + ID; }
        }

        private string WhereClauseExpressionUnique
        {
            get { return "WhereClauseExpression_" + ClientID; }
        }

        /// <summary>
        /// Type names separated by ','; the lookup offers only objects used in one of these types.
        /// The resolved type IDs are kept in the dialog session (TypesFilterSessionID).
        /// </summary>
        [Browsable(true), Category("Display"), Description("Array of available types separated ','")]
        public string AllowedTypes
        {
            get { return _allowedTypes; }
            set
            {
                _allowedTypes = value;
                var typeIDs = new List<Guid>();
                if (!string.IsNullOrEmpty(value))
                {
                    // Each name is trimmed before lookup; "Order, Invoice" resolves "Order" and
                    // "Invoice". A name that fails to resolve is traced and skipped, and empty
                    // input stores an empty list.
                    foreach (string typeName in value.Split(','))
                    {
                        try
                        {
                            typeIDs.Add(SPSDataEngineSchemaReader.TypeGetIDFromName(typeName.Trim()));
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.ToString());
                        }
                    }
                }
                // The list goes to the session when a container exists. Only then does OnPreRender
                // pass its key to the client as TypesFilterSessionID.
                if (SessionManager != null)
                    SessionManager.SetSessionData(AllowedTypesUnique, typeIDs);
                else
                    ViewState[AllowedTypesUnique] = typeIDs;
            }
        }

        #endregion

        #region Reference data

        /// <summary>
        /// Loads the referenced row for the current reference (called on load and by ReInit).
        /// </summary>
        protected virtual void InitReferenceData()
        {
            // The row is always reloaded here, even when one is cached.
            _referencedRow = GetReferencedFragmentRow();
            if (_referencedRow != null && _referencedRow.Table.Columns.Contains("ID") && _referencedRow["ID"] is Guid)
                ViewState["_ReferencedFragmentID"] = (Guid)_referencedRow["ID"];
        }

        /// <summary>
        /// Re-reads the reference after ReferencedClassName, DisplayExpression or the filters changed.
        /// </summary>
        public void ReInit()
        {
            // Clears the cached row before reloading it.
            _referencedRow = null;
            InitReferenceData();
        }

        protected virtual string GetDisplayExpression()
        {
            // The order is DisplayAttribute first, then DisplayExpression, then the class's
            // DisplayExpression meta info.
            if (!string.IsNullOrEmpty(DisplayAttribute))
                return DisplayAttribute;
            if (!string.IsNullOrEmpty(DisplayExpression))
                return DisplayExpression;
            return SPSDataEngineSchemaReader.ClassGetMetaInfo(ReferencedClassID, "DisplayExpression");
        }

        /// <summary>
        /// Loads the referenced fragment with its display expression aliased as "Expr_" + ID;
        /// null when nothing is referenced or the fragment is not found.
        /// </summary>
        protected virtual DataRow GetReferencedFragmentRow()
        {
            // Both the fragment ID and the class ID are required; without either, no query is
            // made.
            if (ReferencedFragmentID == Guid.Empty || ReferencedClassID == Guid.Empty)
                return null;

            string displayExpr = GetDisplayExpression();
            var requestList = new FragmentRequestList();
            // With ID "Owner" and expression "Name" the extra column is "Name AS Expr_Owner". An
            // empty expression adds no column, and the display text then comes out empty.
            var request = new FragmentRequestBase(ReferencedClassID, ColumnSelectOption.Minimal,
                string.IsNullOrEmpty(displayExpr) ? string.Empty : displayExpr + " AS Expr_" + ID);
            request.Where = string.Format("ID = '{0}'", ReferencedFragmentID);
            requestList.Add(request);
            requestList.Load();

            // Exactly one row must come back; zero or several rows give null.
            if (requestList.ListDataSet.Tables.Count > 0 && requestList.ListDataSet.Tables[0].Rows.Count == 1)
                return requestList.ListDataSet.Tables[0].Rows[0];
            return null;
        }

        protected virtual string GetDisplayColumnName(DataRow refRow)
        {
            // This name must match the alias built in GetReferencedFragmentRow; an override of one
            // needs the same change in the other.
            return "Expr_" + ID;
        }

        private string GetDisplayText()
        {
            // The row is loaded lazily. No reference, no row or a missing display column each
            // yield an empty string.
            if (ReferencedFragmentID == Guid.Empty)
                return string.Empty;
            if (_referencedRow == null)
                _referencedRow = GetReferencedFragmentRow();
            if (_referencedRow == null)
                return string.Empty;
            string column = GetDisplayColumnName(_referencedRow);
            return _referencedRow.Table.Columns.Contains(column) ? Convert.ToString(_referencedRow[column]) : string.Empty;
        }

        /// <summary>
        /// Called after the client changed the reference; raises ReferenceChanged.
        /// </summary>
        protected virtual void OnReferencedObjectChanged(Guid newReferenceID)
        {
            // The new ID is not passed to handlers; they read ReferencedFragmentID, which OnLoad
            // has already updated.
            if (ReferenceChanged != null)
                ReferenceChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Control life cycle

        protected override void CreateChildControls()
        {
            // Clearing first keeps a repeated build from adding a second set of children.
            Controls.Clear();

            _textBox = new TextBox();
            _textBox.ID = "TextBox";
            Controls.Add(_textBox);

            _lookupButton = new Image();
            _lookupButton.ID = "LookupButton";
            _lookupButton.CssClass = "TextBoxLinkButton";
            Controls.Add(_lookupButton);

            _hidden = new HiddenField();
            _hidden.ID = "Hidden";
            Controls.Add(_hidden);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The reference is loaded before the posted value is compared, so the comparison uses
            // the ID the control held from view state.
            InitReferenceData();

            // The hidden field holds the reference as the client left it; a different value is a
            // change made by the user.
            EnsureChildControls();
            // The form has no value on a first request or when the field was not posted; change
            // detection is then skipped.
            string posted = Page != null ? Page.Request.Form[_hidden.UniqueID] : null;
            if (posted != null)
            {
                // A posted value that cannot be parsed becomes Guid.Empty. If X was stored and ""
                // is posted, the reference is cleared and ReferenceChanged is raised.
                Guid newReferenceID = ConvertHelper.ParseGuid(posted, Guid.Empty);
                if (newReferenceID != ReferencedFragmentID)
                {
                    ReferencedFragmentID = newReferenceID;
                    OnReferencedObjectChanged(newReferenceID);
                }
            }
        }

        protected virtual void InitializeClientAttributes()
        {
            TextBox.Attributes["ReferencedID"] = ReferencedFragmentID.ToString();
            if (!string.IsNullOrEmpty(OnBlurEvent))
                TextBox.Attributes["onblur"] = OnBlurEvent + "(this);";
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();
            // AjaxServices answers the lookup popup (GetSearchQueryHtmlTable, UpdateTextBoxLinkWhereClause);
            // it is looked up by name as it is not yet part of every build of this assembly.
            Type ajaxServices = typeof(TextBoxLink).Assembly.GetType("talnerex.SPS.WebUI.Components.Controls.BoundControls.AjaxServices");
            if (ajaxServices != null)
                Ajax.Utility.RegisterTypeForAjax(ajaxServices, Page);

            // This is written after OnLoad has applied any posted change, so the client starts
            // from the current ID; the display text is reloaded for it.
            _hidden.Value = ReferencedFragmentID.ToString();
            _textBox.Text = GetDisplayText();
            _textBox.ReadOnly = ReadOnly;
            // In read-only mode the text box takes the disabled CSS class and the lookup button is
            // hidden.
            _textBox.CssClass = ReadOnly ? TextBoxLinkCSSClasses.DisabledCssClass : TextBoxLinkCSSClasses.CssClass;
            _lookupButton.Visible = ShowLookupButton && !ReadOnly;
            // The control's width is copied to the text box only when a width was set.
            if (!Width.IsEmpty)
                _textBox.Width = Width;

            ISessionDataContainer sessionManager = SessionManager;
            // With no session container the client gets an empty object session ID.
            string objectSessionID = sessionManager != null ? sessionManager.ObjectSessionID.ToString() : string.Empty;

            var info = new TextBoxLinkInfo(ClientID, ReadOnly, ShowLookupButton, FilterGridCSSClasses, SelectionColor, FilterMode, FilterGridLayout, objectSessionID, AutoGenerateDisplayNameColumn, DisplayNameColumnHidden);

            // The serialized TextBoxLinkInfo carries the popup settings to the client script.
            Attributes["ControlInfo"] = SerializeHelper.Serialize<TextBoxLinkInfo>(info);
            // When no class name was set, the name is resolved from the class ID.
            Attributes["ReferencedClassName"] = ReferencedClassName ?? SPSDataEngineSchemaReader.ClassGetNameFromID(ReferencedClassID);
            Attributes["ReferencedClassID"] = ReferencedClassID.ToString();
            Attributes["WhereClause"] = WhereClause;
            Attributes["WhereClauseExpressionUnique"] = sessionManager != null ? WhereClauseExpressionUnique : string.Empty;
            // This key is sent only when AllowedTypes text was set on this instance and a session
            // container exists.
            Attributes["TypesFilterSessionID"] = !string.IsNullOrEmpty(AllowedTypes) && sessionManager != null ? AllowedTypesUnique : string.Empty;
            Attributes["DisplayExpression"] = DisplayExpression ?? string.Empty;
            // The booleans are sent as lowercase "true" or "false" strings.
            Attributes["EnableCreateNewObject"] = EnableCreateNewObject.ToString().ToLower();
            Attributes["AutoPostBack"] = AutoPostBack.ToString().ToLower();
            Attributes["ReadOnly"] = ReadOnly.ToString().ToLower();
            // With "onRefChanged" and ClientID "ctl00_Link" the attribute becomes
            // "onRefChanged(document.getElementById('ctl00_Link'));".
            Attributes["ReferenceChangedEvent"] = string.IsNullOrEmpty(ReferenceChangedEvent)
                ? string.Empty
                : ReferenceChangedEvent + "(document.getElementById('" + ClientID + "'));";
            // This runs after the container attributes are set, so a subclass can add or replace
            // text box attributes here.
            InitializeClientAttributes();

            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/PopupPositionHelper.js", false);
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/TextBoxLink.js", true, new string[0], new string[0]);

            base.OnPreRender(e);
        }

        #endregion
    }
}
