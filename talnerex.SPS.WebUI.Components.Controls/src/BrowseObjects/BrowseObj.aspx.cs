/*
 * Drives an object-browse dialog: on load it reads query-string and session values to configure
 * the selection grid, search panel, toolbar and new-object menu, and builds the grid's ASQL where
 * clause from request text, session entries and allowed types. When the client posts back the ID
 * of a newly created object, the page looks that object up and registers a script that returns it
 * and closes the window. The Select button and OK both compose the return value in
 * PrepareResponceJScript, in the format chosen by the transfer mode. Searches are not run inside
 * event handlers; they only set _searchDelayed, and OnPreRender runs one search with the clause
 * combined from the search panel, AdditionalExpression and the toolbar. OnInit wires the handlers,
 * OnLoad configures the page before those handlers fire, and OnPreRender runs after them.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Infragistics.WebUI.UltraWebGrid;
using System.Reflection;
using Infragistics.WebUI.UltraWebNavigator;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer.Query;
using System.Collections.Generic;
using System.Reflection.Emit;
using talnerex.SPS.WebUI.Components.Controls;
using Convert = talnerex.SPS.Utility.ConvertHelper;
using System.Security.Principal;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.Security;
using talnerex.SPS.BizLayer.Utility;
using Infragistics.WebUI.UltraWebGrid.ExcelExport;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Text;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Linq;
using SessionManager = talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.WebUI.Components.Controls.BrowseObjects
{
	/// <summary>
	/// BrowseObj component provides interface for selection one or several object's References
	/// - passing ObjectClassID through request
	/// - using search panel for creating ASQL where clause.
	/// </summary>
	[ComVisible(false)]
    public  class BrowseObj : talnerex.SPS.WebUI.Components.Controls.Dialogs.DlgBase
    {
        #region Protected controls
        /// <summary>
        /// Button whose click goes through Select_Click to PrepareResponceJScript, returning the
        /// current selection in the active transfer mode.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		protected System.Web.UI.WebControls.Button Select;
		/// <summary>
		/// Button that returns an empty reference; on the first request it is hidden unless single
		/// selection is on.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected System.Web.UI.WebControls.Button Remove;
        /// <summary>
        /// Selection control that holds the lookup grid, the selected objects, the where clause and
        /// the transfer mode; most request parameters end up on it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected BrowseObjSelect BrowseSelect;
        /// <summary>
        /// Search panel; its search event only sets _searchDelayed, and its where clause is the
        /// first part joined in GetFinalWhereClause.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected talnerex.SPS.WebUI.Components.Controls.Search.SearchPanel searchPanel;
        /// <summary>
        /// Toolbar that may be absent, so every use is null-checked; it supplies the quick filter,
        /// the class for new objects and its own extra where clause.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected talnerex.SPS.WebUI.Components.Controls.Toolbars.MainToolbar tlbNewObject;
        #endregion

        #region Private members
        /// <summary>
        /// Set only when the ReturnObjectID request value equals "true" ignoring case; in
        /// ClientArray mode it makes each entry the ObjectID instead of the ObjectClassID.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool _returnObjectID;
        #endregion

        #region Public members
        /// <summary>
        /// Class being browsed, parsed from ObjectClassID in OnLoad; it stays Guid.Empty when that
        /// value is missing or is the empty GUID, and then the new-object menu is not initialised.
        /// </summary>
        private Guid _objectClassID = Guid.Empty;
		/// <summary>
		/// Culture display name of the class, or the plain class name when no culture name exists.
		/// </summary>
		public string ObjectClassDispName;
        #endregion

        /// <summary>
        /// Not kept in ViewState, so it starts false on every request; the search event or the
        /// AdditionalExpression setter raises it, and OnPreRender runs the search once all handlers
        /// have run.
        /// </summary>
        private bool _searchDelayed = false;

        #region EVENT: OnLoad
        protected override void OnLoad(System.EventArgs e)
		{
			// Any exception while reading the request sends the user to a bad-URL error page
			// through TransferError; base.OnLoad still runs afterwards.
			try
			{
                if (tlbNewObject != null)
                {
                    if (!IsPostBack)
                    {
                        // Read on the first request only, and only when the value matches the GUID
                        // pattern, so a malformed tab ID is skipped instead of throwing.
                        if (Request["QuickFilterTabId"] != null && IsGuidValid(Request["QuickFilterTabId"]))
                        {
                            tlbNewObject.QuickFilterTabId = new Guid(Request["QuickFilterTabId"]);
                        }
                    }
                }

                // A malformed value that is not the empty GUID makes the Guid constructor throw,
                // which lands in the catch below.
                if (Request["ObjectClassID"] != null && Request["ObjectClassID"].ToString() != Guid.Empty.ToString())
				{
					_objectClassID = new Guid(Request["ObjectClassID"]);

                    // Prefer the culture-specific display name and fall back to the schema class
                    // name.
                    ObjectClassDispName = SPSDataEngineSchemaReader.ClassGetCultureInfo(_objectClassID);
                    if (string.IsNullOrEmpty(ObjectClassDispName))
                        ObjectClassDispName = SPSDataEngineSchemaReader.ClassGetNameFromID(_objectClassID);

                    if (tlbNewObject != null)
                    {
                        tlbNewObject.ClassID = _objectClassID;
                    }
				}

                // The new-object menu is initialised only for a known class.
                if (this._objectClassID != Guid.Empty)
                {
                    newPopupMenu.InitMenu(this._objectClassID, true, false);
                }

				string ObjectSessionID = Request["ObjectSessionID"];
				string TypesFilterSessionID = Request["TypesFilterSessionID"];

				List<Guid> allowedTypes = new List<Guid>();
				// The type filter is read only when both session keys are present; if either is
				// missing, neither branch below runs and no type restriction is set.
				if (!string.IsNullOrEmpty(TypesFilterSessionID) && !string.IsNullOrEmpty(ObjectSessionID))
				{
                    allowedTypes = GetSessionData<List<Guid>>(ObjectSessionID, TypesFilterSessionID);
					// A non-empty list restricts both the new-object menu and the selection grid
					// to exactly those types.
					if (allowedTypes != null && allowedTypes.Count > 0)
					{

                        this.newPopupMenu.AllowedTypes = new Guid[allowedTypes.Count];
                        allowedTypes.CopyTo(this.newPopupMenu.AllowedTypes);
                        this.BrowseSelect.AllowedTypes = allowedTypes.ToArray();
					}
					else
					{
					    // 12.0 Security: Can't allow to create internal objects with missing TypeFilter
                        List<Guid> openTypes = new List<Guid>();
                        // With no stored filter, every type of the class that is not flagged
                        // DisableUINew becomes creatable; the grid itself stays unrestricted, and
                        // a null type list leaves the menu untouched.
                        TypeMetaInfo[] typeInfos = TypesHelper.GetClassTypes(this._objectClassID);
                        if (typeInfos != null)
                        {
                            foreach(TypeMetaInfo info in typeInfos)
                            {
                                if (!info.DisableUINew) openTypes.Add(info.TypeID);
                            }
                            this.newPopupMenu.AllowedTypes = openTypes.ToArray();
                        }
					}
				}
				
				// bool.Parse accepts only "true" or "false" in any case; other text throws into
				// the catch.
				if (Request["SingleSelection"] != null) 
					this.BrowseSelect.SingleSelection = bool.Parse(Request["SingleSelection"]);

				// Registered on every request so the client can post the ID of a newly created
				// object back in this field.
				Page.ClientScript.RegisterHiddenField("ObjectCreated", "");

				// The gate tests the combined Request collection, but the ID itself is read from
				// the posted form; an empty-GUID value skips the lookup.
				if (!string.IsNullOrEmpty(Request["ObjectCreated"]) && Request.Form["ObjectCreated"] != Guid.Empty.ToString())
				{
					string expressionID = Request.Form["ObjectCreated"];
					
					// The lookup uses the selection control's class, not _objectClassID.
					string className = SPSDataEngineSchemaReader.ClassGetNameFromID(this.BrowseSelect.ObjectClassID);
					string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(className, "DisplayExpression");
					// An empty display expression becomes the ASQL literal '' so the query still
					// yields a DisplayExpression column.
					if (string.IsNullOrEmpty(displayExpression))
						displayExpression = "''";

					// Loads unique data rows of the class plus the display expression under the
					// alias DisplayExpression.
					FragmentRequestBase request = new FragmentRequestBase(SPSDataEngineSchemaReader.ClassGetIDFromName(className), ColumnSelectOption.SelectDataUnique, displayExpression + " as DisplayExpression");
                    // A value that fails IsGuidValid is replaced by Guid.Empty, so only a
                    // re-formatted parsed GUID is placed inside the quoted filter.
                    request.Where = "[Expression-ObjectID]='" + (IsGuidValid(expressionID) ? new Guid(expressionID).ToString() : Guid.Empty.ToString()) + "'";
				
					request.Load();
					// With no matching row nothing is registered and the dialog stays open.
					if (request.DataSet.Tables[0].Rows.Count > 0)
					{
                        // A non-empty ClosePageScript replaces the default close call;
                        // WindowObjectReference is "window" in popup mode and "window.top"
                        // otherwise.
                        string closeScript = !string.IsNullOrEmpty(ClosePageScript) ? ClosePageScript : WindowObjectReference + ".close()";
                        // ClientReturnValue returns a one-element nested array of row ID, encoded
                        // display text, object ID and type ID, the same shape Remove_Click uses.
                        if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ClientReturnValue)
						{
							this.Page.ClientScript.RegisterClientScriptBlock(
								this.GetType(),
								"BrowseObjCloser", 
								string.Format(CultureInfo.CurrentCulture, "<script>{5}.returnValue = [[ '{0}', '{1}', '{2}', '{3}' ]]; {4};</script>",
                                request.DataSet.Tables[0].Rows[0]["ID"], 
                                JavaScriptEncode(request.DataSet.Tables[0].Rows[0]["DisplayExpression"].ToString()),
                                request.DataSet.Tables[0].Rows[0]["Expression-ObjectID"], 
                                request.DataSet.Tables[0].Rows[0]["Expression-TypeID"],
                                closeScript, 
                                WindowObjectReference));
						}
						else if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ClientArray)
						{
							// ClientArray returns only the row ID of the new object.
							this.Page.ClientScript.RegisterClientScriptBlock(
                                this.GetType(),
                                "BrowseObjCloser",
                                string.Format(CultureInfo.CurrentCulture, "<script>{2}.returnValue = ['{0}']; {1}</script>",
                                request.DataSet.Tables[0].Rows[0]["ID"],
                                closeScript, 
                                WindowObjectReference));
						}
						else if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ServerTicket) 
						{
							// In multi-selection the new object is added to SelectedObjects and no
							// script is registered, so the dialog stays open and the ticket is
							// built later on Select or OK.
							if (!this.BrowseSelect.SingleSelection)
							{
								// The display name comes from the object's type display expression
								// through GetDisplayName, not from the class expression loaded
								// above.
								string displayName = GetDisplayName(
                                    (Guid)request.DataSet.Tables[0].Rows[0]["Expression-TypeID"],
                                     (Guid)request.DataSet.Tables[0].Rows[0]["Expression-ObjectID"]);

                                // The State column is optional; the value is parsed with -1 as its
                                // default, and -1 is turned into null, so an unparseable state is
                                // stored as no state.
                                int? objectState = null;
                                if (request.DataSet.Tables[0].Columns.Contains("State"))
                                {
                                    objectState = Convert.ParseInt(request.DataSet.Tables[0].Rows[0]["State"], -1);
                                    objectState = objectState.Value != -1 ? objectState : null;
                                }
                                this.BrowseSelect.SelectedObjects.Add(
                                    (Guid)request.DataSet.Tables[0].Rows[0]["ID"],
                                    new SelectedObjectInfo(SPSDataEngineSchemaReader.ClassGetIDFromName(className),
                                    (Guid)request.DataSet.Tables[0].Rows[0]["Expression-ObjectID"], 
                                    (Guid)request.DataSet.Tables[0].Rows[0]["Expression-TypeID"],
                                    displayName, objectState));
							}
							else
							{
                                // Single-selection ticket layout: three GUIDs in 32-digit "N"
                                // form, a four-digit length, then the display text; for display
                                // "Pump" it is 96 hex characters followed by "0004Pump".
                                StringBuilder oneObject = new StringBuilder();
                                oneObject.Append(((Guid)request.DataSet.Tables[0].Rows[0]["ID"]).ToString("N"));
                                oneObject.Append(((Guid)request.DataSet.Tables[0].Rows[0]["Expression-ObjectID"]).ToString("N"));
                                oneObject.Append(((Guid)request.DataSet.Tables[0].Rows[0]["Expression-TypeID"]).ToString("N"));

                                // A DBNull display value is replaced by the text of Guid.Empty
                                // before the length is written.
                                string displayString = Guid.Empty.ToString();
                                if (request.DataSet.Tables[0].Rows[0]["DisplayExpression"] != DBNull.Value)
                                    displayString = request.DataSet.Tables[0].Rows[0]["DisplayExpression"].ToString();
                                oneObject.Append(displayString.Length.ToString("0000"));
                                oneObject.Append(displayString);

                                // The ticket string is stored in the global data manager under a
                                // new sequential GUID, and the client receives only that key.
                                Guid sessionID = SequentialGuid.NewSqlGuid();
                                SessionManager.GlobalDataManager.SetData<string>(sessionID.ToString(), oneObject.ToString());

								// This mode uses a startup script, while the other modes use a
								// script block under the same key.
								this.Page.ClientScript.RegisterStartupScript(
								    this.GetType(), 
                                    "BrowseObjCloser", 
                                    string.Format(CultureInfo.CurrentUICulture, "<script>{2}.returnValue = \"{0}\"; {1}</script>",
                                   sessionID,
                                   closeScript,
                                   WindowObjectReference));
							}
						}
					}
				}

				// Optional grid display settings; each bool.Parse failure lands in the catch.
				if (Request["DisplayNameColumnHidden"] != null)
					this.BrowseSelect.LookupGrid.DisplayNameColumnHidden = bool.Parse(Request["DisplayNameColumnHidden"]);

				// "%27" is turned back into a quote so callers can pass quoted expressions in
				// encoded form; the session value read at the first request below overrides this
				// one.
				if (Request["DisplayNameExpression"] != null && !string.IsNullOrEmpty(ConvertHelper.ParseString(Request["DisplayNameExpression"], string.Empty)))
					this.BrowseSelect.AutoGenerateDisplayNameExpression = Request["DisplayNameExpression"].Replace("%27", "'");

				if (Request["AutoGenerateDisplayNameColumn"] != null)
					this.BrowseSelect.LookupGrid.AutoGenerateDisplayNameColumn = bool.Parse(Request["AutoGenerateDisplayNameColumn"]);

				if (Request["DisplayNameColumnWidth"] != null)
					this.BrowseSelect.LookupGrid.DisplayNameColumnWidth = Request["DisplayNameColumnWidth"];

                if (Request["ShowDataDirectly"] != null)
                    this.BrowseSelect.LookupGrid.ShowDataDirectly = bool.Parse(Request["ShowDataDirectly"]);

				// Add ReturnObjectID parameter
				if (string.Compare(Request["ReturnObjectID"], "true", true) == 0)
				{
					// Any other value leaves the field at its default of false.
					this._returnObjectID = true;
				}

				// The same layout template drives both the grid and the search panel; a malformed
				// ID throws into the catch.
				if (Request["ColumnsLayoutTemplateID"] != null && Request["ColumnsLayoutTemplateID"] != Guid.Empty.ToString())
				{
					this.BrowseSelect.ColumnsLayoutTemplateID = new Guid(Request["ColumnsLayoutTemplateID"]);
					this.searchPanel.GridLayoutID = this.BrowseSelect.ColumnsLayoutTemplateID;
				}

                // Applied after the ID, so a template name replaces the search panel layout chosen
                // from the ID.
                if (!string.IsNullOrEmpty(Request["ColumnsLayoutTemplateName"]))
                {
                    this.BrowseSelect.ColumnsLayoutTemplateName = Request["ColumnsLayoutTemplateName"];
                    this.searchPanel.GridLayoutID = Components.Controls.BoundControls.GridLayoutManager.GetGridLayoutIDFromName(this.BrowseSelect.ColumnsLayoutTemplateName);
                }

                // System.Convert is named in full because Convert is aliased to ConvertHelper in
                // this file.
                if (!string.IsNullOrEmpty(Request["EnableCreateNewObject"]))
                    this.EnableCreateNewObject = System.Convert.ToBoolean(Request["EnableCreateNewObject"]);

				// The class, where clause, transfer mode and column setup are set only on the
				// first request and left as they are on postbacks.
				if (!IsPostBack)
				{
                    // A missing ObjectClassID makes the Guid constructor throw here, so the page
                    // shows the bad-URL error.
                    this.BrowseSelect.ObjectClassID = new Guid(Request["ObjectClassID"]);
				    this.searchPanel.ObjectClassID = this.BrowseSelect.ObjectClassID;

					// WhereClauseSessionID, DisplayNameExpression (ColumnSetup?)
					string DisplayNameExpressionSessionID = Request["DisplayNameExpressionSessionID"];
					if (DisplayNameExpressionSessionID != null)
					{
                        this.BrowseSelect.AutoGenerateDisplayNameExpression = GetSessionData<string>(ObjectSessionID, DisplayNameExpressionSessionID);
					}

					// With WhereExcludeSessionID, the session clause is wrapped by
					// ProtectedCIHelper and ANDed with the request clause.
					string WhereClauseSessionID = Request["WhereExcludeSessionID"];
					if (WhereClauseSessionID != null)
					{
					    string whereClauseObject;
                        string whereClause = string.Empty;
                        // BrowseWhere takes precedence over Where; both have "%27" turned back
                        // into quotes.
                        if (!string.IsNullOrEmpty(Request["BrowseWhere"])) 
                            whereClause = Request["BrowseWhere"].Replace("%27", "'");
                        else if (!string.IsNullOrEmpty(Request["Where"])) 
                            whereClause = Request["Where"].Replace("%27", "'");
                        // Only the request clause is validated against the class; a failure throws
                        // into the catch.
                        if (!string.IsNullOrEmpty(whereClause))
                            WhereExpressionParser.Validate(this.BrowseSelect.ObjectClassID, whereClause);
                        string protectedWhereClause = ProtectedCIHelper.AddProtectedItemFilter(this.BrowseSelect.ObjectClassID, GetSessionData<string>(ObjectSessionID, WhereClauseSessionID));

                        // Example: request "A" and protected "B" give "(A) AND (B)"; when only one
                        // is non-empty, it is used alone.
                        if (!string.IsNullOrEmpty(whereClause) && !string.IsNullOrEmpty(protectedWhereClause))
                        {
                            whereClauseObject = string.Format("({0}) AND ({1})", whereClause, protectedWhereClause);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(whereClause))
                                whereClauseObject = whereClause;
                            else
                                whereClauseObject = protectedWhereClause;
                        }
						// WhereClauseExpressionUnique names a session entry holding an extra
						// expression; when that entry is empty, the allowed types produce a
						// default filter instead.
						if (!string.IsNullOrEmpty(Request["WhereClauseExpressionUnique"]))
						{
                            string whereExpression = GetSessionData<string>(ObjectSessionID, Request["WhereClauseExpressionUnique"]);
                            if (!string.IsNullOrEmpty(whereExpression))
                            {
								whereClauseObject = UpdateWhereClause(whereExpression, whereClauseObject);
							}
							else if (allowedTypes != null && allowedTypes.Count > 0)
							{
								// 10.0 Use default filter based on AllowedTypes
								string typeFilter = allowedTypes.Aggregate(string.Empty, (current, allowedType) => string.Format("(UsedInType{1} IS NOT NULL) OR {0}", current, SPSDataEngineSchemaReader.TypeGetNameFromID(allowedType)));
								// Remove last ' or '
								typeFilter = typeFilter.Substring(0, typeFilter.Length - 4);
								// Example: allowed types A then B fold into "(UsedInTypeB IS NOT
								// NULL) OR (UsedInTypeA IS NOT NULL) OR ", and cutting the last
								// four characters removes the trailing " OR ".
								whereClauseObject = UpdateWhereClause(typeFilter, whereClauseObject);
							}
						}
                        // The combined clause replaces whatever the selection control held.
                        this.BrowseSelect.WhereClause = whereClauseObject;
					}
					else
					{
                        // Without WhereExcludeSessionID the request clause is used as given and is
                        // not validated here.
                        if (!string.IsNullOrEmpty(Request["BrowseWhere"])) 
                            this.BrowseSelect.WhereClause = Request["BrowseWhere"].Replace("%27", "'");
                        else if (!string.IsNullOrEmpty(Request["Where"])) 
                            this.BrowseSelect.WhereClause = Request["Where"].Replace("%27", "'");
						// Same extension as the branch above, applied directly to the selection
						// control's clause.
						if (!string.IsNullOrEmpty(Request["WhereClauseExpressionUnique"]))
						{
							string whereExpression = GetSessionData<string>(ObjectSessionID, Request["WhereClauseExpressionUnique"]);
							if (!string.IsNullOrEmpty(whereExpression))
							{
								this.BrowseSelect.WhereClause = UpdateWhereClause(whereExpression, this.BrowseSelect.WhereClause);
							}
							else if (allowedTypes != null && allowedTypes.Count > 0)
							{
								// 10.0 Use default filter based on AllowedTypes
								string typeFilter = allowedTypes.Aggregate(string.Empty, (current, allowedType) => string.Format("(UsedInType{1} IS NOT NULL) OR {0}", current, SPSDataEngineSchemaReader.TypeGetNameFromID(allowedType)));
								// Remove last ' or '
								typeFilter = typeFilter.Substring(0, typeFilter.Length - 4);
								this.BrowseSelect.WhereClause = UpdateWhereClause(typeFilter, this.BrowseSelect.WhereClause);
							}
						}
					}

                    // The search panel receives type names, while the grid and menu received type
                    // IDs earlier.
                    if (allowedTypes != null && allowedTypes.Count > 0)
                    {
                        searchPanel.AllowedTypes = allowedTypes.Select(SPSDataEngineSchemaReader.TypeGetNameFromID).ToList();
                    }

                    if (tlbNewObject != null)
                    {
                        // The toolbar starts from the same base clause as the grid.
                        tlbNewObject.WhereClause = this.BrowseSelect.WhereClause;
                    }
					
					// Enum.Parse matches names case-sensitively and throws on unknown names;
					// without the parameter, single selection defaults to ClientReturnValue, and
					// otherwise the control keeps its own mode.
					if (Request["TransferMode"] != null)
					{
						this.BrowseSelect.TransferMode = (BrowseObjSelectTransferMode)Enum.Parse(typeof(BrowseObjSelectTransferMode), Request["TransferMode"]);
					}
					else if (this.BrowseSelect.SingleSelection)
						this.BrowseSelect.TransferMode = BrowseObjSelectTransferMode.ClientReturnValue;

					// The Remove button is offered only in single selection.
					if (!this.BrowseSelect.SingleSelection)
						Remove.Visible = false;

					stdDlgControlBar.Visible = false;

					// A saved column setup is applied only when no layout template is given, and
					// in that case automatic column generation is switched off even when no setup
					// is found.
					if (this.BrowseSelect.ColumnsLayoutTemplateID == Guid.Empty && string.IsNullOrEmpty(this.BrowseSelect.ColumnsLayoutTemplateName))
					{
						string ColumnSetupSessionID = Request["ColumnSetupSessionID"];
						// GetSessionData returns null when the key is empty or the session ID is
						// not a GUID.
						string SerializedColumnSetup = GetSessionData<string>(ObjectSessionID, ColumnSetupSessionID);
                        if (!string.IsNullOrEmpty(ColumnSetupSessionID) && !string.IsNullOrEmpty(SerializedColumnSetup))
						{
							this.BrowseSelect.LookupGrid.DeserializeColumnSetup(SerializedColumnSetup);
						}

						this.BrowseSelect.LookupGrid.DisplayLayout.AutoGenerateColumns = false;
					}
				}
                // Runs on every request and passes an empty checking clause, so the toolbar
                // receives the search-panel and AdditionalExpression parts but not its own clause;
                // a failed validation gives null and an alert.
                if (tlbNewObject != null)
                {
                    tlbNewObject.AdditionalExpression = this.GetFinalWhereClause(string.Empty);
                }
			}
			catch (Exception ex)
			{
				TransferError("Error.Title.BadUrl", "Error.Source.UI", "Error.Message.InvalidPageRequest", ex);
			}
			
			// Called after the try block so base loading happens even after a transfer to the
			// error page was requested.
			base.OnLoad(e);
		}
        #endregion

        /// <summary>
        /// Example: clause "A" and expression "B" give "((A) and (B))"; an empty or null clause
        /// returns the expression unchanged.
        /// </summary>
        private static string UpdateWhereClause(string newExpression, string whereClause)
	    {
            if (!string.IsNullOrEmpty(whereClause))
            {
		        return string.Format("(({0}) and ({1}))", whereClause, newExpression);
            }
            return string.Format("{0}", newExpression);
	    }

	    /// <summary>
	    /// Loads one object with only a computed DisplayExpression column on its class fragment; it
	    /// returns an empty string when the type has no display expression or the load fails, and
	    /// failures are written to the trace as warnings.
	    /// </summary>
	    private string GetDisplayName(Guid typeId, Guid objectId)
	    {
            string displayExpression = SPSDataEngineSchemaReader.TypeGetMetaInfo(typeId, "DisplayExpression");
            string value = string.Empty;
            if (!string.IsNullOrEmpty(displayExpression))
            {
                ObjectRequest request = new ObjectRequest(typeId, objectId, FragmentSelectOption.SelectedFragments);
                // NoData on the class fragment means only the added DisplayExpression column is
                // requested.
                request.FragmentRequestList[SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId)].ColumnSelectOption = ColumnSelectOption.NoData;
                request.FragmentRequestList[SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId)].AdditionalColumns = string.Format("{0} as DisplayExpression", displayExpression);
                try
                {
                    request.Load();
                    // If no row comes back, the indexer throws and the catch below keeps the empty
                    // value.
                    value = request.SpsObject.ObjectDataSet.Tables[0].Rows[0]["DisplayExpression"].ToString();
                }
                catch (Exception e)
                {
                    Trace.Warn(string.Format("Couldn't get DisplayExpression for type {0}: {1}", SPSDataEngineSchemaReader.TypeGetNameFromID(typeId), e));
                }
            }

            return value;
	    }

		#region Web Form Designer generated code
		/// <summary>
		/// Handlers are wired before base.OnInit, so postback events raised later in the page
		/// lifecycle reach them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.searchPanel.SearchRunEvent += new EventHandler(Search_Click);
			this.Select.Click += new EventHandler(this.Select_Click);
			this.Remove.Click += new EventHandler(this.Remove_Click);
		}

		#endregion

		

        /// <summary>
        /// Only flags the search; it runs in OnPreRender after all handlers and with the final
        /// combined clause.
        /// </summary>
        private void Search_Click(object sender, EventArgs e)
		{
            _searchDelayed = true;
		}

		/// <summary>
		/// Clicking Select builds the same response as OK, without the base dialog handling.
		/// </summary>
		private void Select_Click(object sender, EventArgs e)
		{
			PrepareResponceJScript();
		}

		/// <summary>
		/// Returns empty GUIDs and empty text in the ClientReturnValue shape, whatever the transfer
		/// mode.
		/// </summary>
		private void Remove_Click(object sender, EventArgs e)
		{
			string closeScript = !string.IsNullOrEmpty(ClosePageScript) ? ClosePageScript : WindowObjectReference + ".close()";
            Page.ClientScript.RegisterClientScriptBlock(
                this.GetType(),
				"BrowseObjCloser", 
				string.Format(CultureInfo.CurrentCulture, "<script>{5}.returnValue = [[ '{0}', '{1}', '{2}', '{3}' ]]; {4}</script>",
                    Guid.Empty, "", Guid.Empty, Guid.Empty, closeScript, WindowObjectReference));
		}

		/// <summary>
		/// Every mode registers under the key "BrowseObjCloser"; ASP.NET ignores a second
		/// registration of the same kind with the same type and key, so only the first script of
		/// each kind reaches the page.
		/// </summary>
		private void PrepareResponceJScript()
		{
            string closeScript = !string.IsNullOrEmpty(ClosePageScript) ? ClosePageScript : WindowObjectReference + ".close()";
            if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ServerTicket) 
			{
                this.Page.ClientScript.RegisterStartupScript(
                    this.GetType(),
					"BrowseObjCloser", 
					string.Format(CultureInfo.CurrentUICulture, "<script>{2}.returnValue = \"{0}\"; {1}</script>", 
                    PrepareAddReferencesTicket(), 
                    closeScript, 
                    WindowObjectReference));
			}
			else if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ClientReturnValue)
			{
                // ClientReturnValue keeps the last entry enumerated; with no selection, a default
                // SelectedObjectInfo is returned.
                SelectedObjectInfo singleSelectedObject = new SelectedObjectInfo();
				foreach(Guid o in this.BrowseSelect.SelectedObjects.Keys)
				{
					singleSelectedObject = this.BrowseSelect.SelectedObjects[o];
				}
                this.Page.ClientScript.RegisterClientScriptBlock(
                    this.GetType(),
					"BrowseObjCloser", 
					string.Format(CultureInfo.CurrentCulture, "<script>{5}.returnValue = [[ '{0}', '{1}', '{2}', '{3}' ]]; {4}</script>", 
                    singleSelectedObject.ObjectClassID, 
                    JavaScriptEncode(singleSelectedObject.DisplayString),
                    singleSelectedObject.ObjectID, 
                    singleSelectedObject.ObjectTypeID, 
                    closeScript, 
                    WindowObjectReference));
			}
			else if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.ClientArray)
			{
				// Example: two selected objects with ReturnObjectID false produce "['c1','c2']"
				// from their ObjectClassIDs; with it true, their ObjectIDs are used.
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("<script>{0}.returnValue = [", WindowObjectReference);
				int count = 0;
				foreach(SelectedObjectInfo info in this.BrowseSelect.SelectedObjects.Values)
				{
					if (count > 0)
						sb.Append(",");

					sb.AppendFormat("'{0}'", this._returnObjectID ? (object) info.ObjectID : (object) info.ObjectClassID);
					count++;
				}
				sb.AppendFormat("]; {0}</script>", closeScript);
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "BrowseObjCloser", sb.ToString());
			}
            else if (this.BrowseSelect.TransferMode == BrowseObjSelectTransferMode.Custom)
            {
                // any custom code
                try
                {
                    // get transfer assembly name
                    string assemblyName = Request.QueryString["TransferAdapter"];
                    // The TransferAdapter value is a type name passed to Type.GetType; the type
                    // must implement IBrowseObjectTransferAdapter and have a public parameterless
                    // constructor.
                    if (string.IsNullOrEmpty(assemblyName))
                    {
                        throw new ApplicationException("Dialog parameter 'TransferAdapter' is missing");
                    }

                    // initialize custom adapter
                    Type adapterType = Type.GetType(assemblyName);
                    // An unknown type, a type that does not implement the interface, or a failed
                    // cast gives null and the error below.
                    IBrowseObjectTransferAdapter adapter = adapterType != null && typeof(IBrowseObjectTransferAdapter).IsAssignableFrom(adapterType)
                        ? System.Activator.CreateInstance(adapterType) as IBrowseObjectTransferAdapter
                        : null;
                    if (adapter == null)
                    {
                        throw new ApplicationException(string.Format("TransferAdapter='{0}' is not a valid IBrowseObjectTransferAdapter", assemblyName));
                    }

                    // register custom response script
                    this.Page.ClientScript.RegisterClientScriptBlock(
                        this.GetType(),
                        "BrowseObjCloser", 
                        string.Format("<script>{2}.returnValue = {0}; {1}</script>", 
                            adapter.CreateTransferObject(this.BrowseSelect.SelectedObjects.Values.OfType<SelectedObjectInfo>()), 
                            closeScript, 
                            WindowObjectReference));
                }
                catch(Exception ex)
                {
                    // Every failure in this mode, including the two above, is rethrown wrapped
                    // with a single message.
                    throw new ApplicationException("Can't create Dialog return value", ex);
                }
            }
        }

        /// <summary>
        /// Replaces "&amp;" first so the entities added afterwards are not escaped again; "O'Neil
        /// &amp; Co" becomes "O&amp;#39;Neil &amp;amp; Co", and null or empty input gives an empty
        /// string.
        /// </summary>
        private string JavaScriptEncode(string code)
        {
            return string.IsNullOrEmpty(code) ? string.Empty : code.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// Stores the serialized selection in the global data manager under a new sequential GUID
        /// and returns that GUID as the ticket.
        /// </summary>
        private string PrepareAddReferencesTicket()
		{
			Guid sessionID = SequentialGuid.NewSqlGuid();
            SessionManager.GlobalDataManager.SetData<string>(sessionID.ToString(), this.BrowseSelect.SelectedObjects.SerializeToString());
			return sessionID.ToString();
		}

        /// <summary>
        /// Builds the same response as Select, then lets the base dialog finish its OK handling.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override bool OnOK()
		{
			PrepareResponceJScript();
			return base.OnOK();
		}

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event and
        /// registers client side scripts.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		protected override void OnPreRender(EventArgs e)
		{
            // Client scripts are registered on every request, including postbacks.
            RegisterScriptFile("/SPS/Controls/Search/SearchToolbarBase.js", true);
            RegisterScriptFile("/SPS/Controls/BrowseObjects/BrowseObj.js", true);

			// The class ID is exposed to client script only when it is present and not the empty
			// GUID.
			if (Request["ObjectClassID"] != null && Request["ObjectClassID"] != Guid.Empty.ToString())
                RegisterGlobalVariable("objectClassID", Request["ObjectClassID"]);

			// The grid is rebuilt only on the first request; the quick-filter column is added only
			// when HideQuickFilters is false, and that property defaults to true.
			if (!IsPostBack)
			{
				this.BrowseSelect.ReinitializeGrid(false);
                if (!HideQuickFilters)
                {
                    AddQuickColumn(this.BrowseSelect.LookupGrid);
                }
			}

			// At most one search per request, run after all handlers; GetFinalWhereClause may
			// return null after a validation failure, and that null is passed on.
			if (_searchDelayed || (tlbNewObject != null && tlbNewObject.IsWhereClauseChanged))
			{
				BrowseSelect.SearchByASQL(GetFinalWhereClause());
			}
            // The toolbar's create button is disabled when the menu has no secured allowed types
            // left.
            if (this.tlbNewObject != null && (this.newPopupMenu.SecuredAllowedTypes == null || this.newPopupMenu.SecuredAllowedTypes.Length == 0))
                this.tlbNewObject.EnableCreateNewObject = false;
			base.OnPreRender (e);
		}

	    /// <summary>
	    /// Gets or sets the client-side script that should close the page
	    /// </summary>
	    /// <value>The close page script.</value>
	    [Description("Gets or sets the client-side script that should close the page")]
        public string ClosePageScript
        {
            // Null until set; callers then fall back to closing WindowObjectReference.
            get { return (string)ViewState["ClosePageScript"]; }
            set { ViewState["ClosePageScript"] = value; }
        }

	    /// <summary>
	    /// Hide quick filters
	    /// </summary>
	    /// <value>If true - block form creating quick filters</value>
	    [Description("Hide quick filters")]
        public bool HideQuickFilters
        {
            // Defaults to true when unset, so the quick-filter column is hidden unless this is
            // explicitly set to false.
            get
            {
                if (ViewState["HideQuickFilters"] == null)
                    return true;
                return (bool)ViewState["HideQuickFilters"];
            }
            set { ViewState["HideQuickFilters"] = value; }
        }

	    /// <summary>
	    /// Additional search expression without UI view
	    /// </summary>
	    /// <value>The additional expression.</value>
	    public string AdditionalExpression
        {
            get
            {
                // An unset value reads as an empty string, which GetFinalWhereClause skips.
                return ViewState["AdditionalExpression"] == null ? string.Empty : ViewState["AdditionalExpression"] as string;
            }
            set
            {
                ViewState["AdditionalExpression"] = value;
                // Setting the expression also schedules a search for this request.
                _searchDelayed = true;
            }
        }

        /// <summary>
        /// Chooses whether return scripts target "window" or "window.top".
        /// </summary>
        protected bool PopupMode { get; set; }

        protected string WindowObjectReference { get { return PopupMode ? "window" : "window.top"; } }

        /// <summary>
        /// New-object menu restricted by the allowed types set in OnLoad; OnPreRender reads its
        /// SecuredAllowedTypes to enable the toolbar button.
        /// </summary>
        protected talnerex.SPS.WebUI.Components.Controls.Menues.NewPopupMenu newPopupMenu;

        /// <summary>
        /// Adds a 43-wide column whose value comes from the toolbar's high, medium and low
        /// quick-filter expressions; note that qfHD holds LowDescription and qfHiD holds
        /// HighDescription, and all are empty when the toolbar has no quick filter.
        /// </summary>
        private void AddQuickColumn(talnerex.SPS.WebUI.Components.Controls.BoundControls.FragmentGridStandardQuery grid)
        {
            string qfHigh = string.Empty;
            string qfMedium = string.Empty;
            string qfLow = string.Empty;
            string qfHD = string.Empty;
            string qfMD = string.Empty;
            string qfHiD = string.Empty;
            if (tlbNewObject != null && tlbNewObject.QuickFilterExpression != null)
            {
                qfHigh = tlbNewObject.QuickFilterExpression.High;
                qfMedium = tlbNewObject.QuickFilterExpression.Medium;
                qfLow = tlbNewObject.QuickFilterExpression.Low;
                qfHD = tlbNewObject.QuickFilterExpression.LowDescription ?? string.Empty;
                qfMD = tlbNewObject.QuickFilterExpression.MediumDescription ?? string.Empty;
                qfHiD = tlbNewObject.QuickFilterExpression.HighDescription ?? string.Empty;
            }
            // Labels are passed in a fixed order: all three, high+medium, high+low, medium+low,
            // each single level, then no match; single quotes in descriptions become backticks, so
            // "Critical" and "Warn" join as "Critical and Warn" before the format step.
            string whereClause = BaseSearchPage.GetQuickFilterWhereClause(qfHigh, qfMedium, qfLow,
                string.Format(Resources.GRM.GetString("QuickFilter.High.Medium.Low"),
                string.Format("{0} {3} {1} {3} {2}", qfHiD, qfMD, qfHD, Resources.GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.High.Medium"),
                string.Format("{0} {2} {1}", qfHiD, qfMD, Resources.GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.High.Low"),
                string.Format("{0} {2} {1}", qfHiD, qfHD, Resources.GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.Medium.Low"),
                string.Format("{0} {2} {1}", qfMD, qfHD, Resources.GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.High"), qfHiD.Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.Medium"), qfMD.Replace('\'', '`')),
                string.Format(Resources.GRM.GetString("QuickFilter.Low"), qfHD.Replace('\'', '`')),
                Resources.GRM.GetString("QuickFilter.NoMatch"));

            string activeHeaderTemplate = string.Empty;
            string headerTitle = string.Format("<img src=\"/SPS/Images/column_header_flag.png\" title=\"{0}\" />", Resources.GRM.GetString("Grid.QuickFilter.Status"));
            // Sorting is disabled when the computed expression is the literal ''.
            UltraGridColumn qfColumn = grid.AddColumnEx(headerTitle, "QuickFilter", "43", false, whereClause, ref activeHeaderTemplate, 1, whereClause == "''" ? SortIndicator.Disabled : SortIndicator.None, System.Drawing.Color.White, string.Empty);
            qfColumn.BaseColumnName = "QuickFilter";
            qfColumn.CellStyle.HorizontalAlign = HorizontalAlign.Center;
            qfColumn.CellStyle.VerticalAlign = VerticalAlign.Middle;
            qfColumn.Header.Style.HorizontalAlign = HorizontalAlign.Center;
        }


        /// <summary>
        /// Unlike the call in OnLoad, this includes the toolbar's own final clause.
        /// </summary>
        private string GetFinalWhereClause()
        {
            string checkingWhereClause = this.tlbNewObject != null ? this.tlbNewObject.GetFinalWhereClause() : string.Empty;
            return this.GetFinalWhereClause(checkingWhereClause);
        }

        /// <summary>
        /// Example: search "A", empty additional and checking "C" give "(A) and (C)"; all empty
        /// give "" with no validation, and a validation failure raises a startup alert and returns
        /// null.
        /// </summary>
        private string GetFinalWhereClause(string checkingWhereClause)
        {
            StringBuilder sbFinal = new StringBuilder();
            string[] expressions = new string[] { searchPanel.GetFinalWhereClause(), AdditionalExpression, checkingWhereClause };

            bool firstExpression = true;
            foreach (string expression in expressions)
            {
                if (!string.IsNullOrEmpty(expression))
                {
                    if (firstExpression)
                    {
                        sbFinal.Append(string.Format("({0})", expression));
                        firstExpression = false;
                    }
                    else
                        sbFinal.AppendFormat(" and ({0})", expression);
                }
            }

            try
            {
                if(sbFinal.ToString() != string.Empty)
                    WhereExpressionParser.Validate(this._objectClassID, sbFinal.ToString());
            }
            catch (Exception ex)
            {
                this.RegisterStartupAlert(ex);
                return null;
            }
            return sbFinal.ToString();
        }

        /// <summary>
        /// Accepts only the hyphenated 8-4-4-4-12 hex form with optional braces, so the 32-digit
        /// "N" form fails.
        /// </summary>
        private bool IsGuidValid(string guid)
        {
            if (string.IsNullOrEmpty((guid)))
                return false;
            string pattern = @"^\{?[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}?$";
            return Regex.IsMatch(guid, pattern);
        }

        /// <summary>
        /// Returns default(T) when the key is empty or ObjectSessionID is not a GUID, so callers
        /// must handle null for reference types.
        /// </summary>
        private T GetSessionData<T>(string ObjectSessionID, string key)
        {
            if (string.IsNullOrEmpty(key) || !IsGuidValid(ObjectSessionID))
            {
                return default(T);
            }

            return Dialogs.SessionDataContainerHelper.GetSessionData<T>(new Guid(ObjectSessionID), key);
        }
    }
}
