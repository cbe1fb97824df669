/*
 * Drives the provisioning tab of a service property dialog. It binds the provisioning-process
 * reference, two type drop-downs, delivery-time fields and mode selectors to the
 * "SPSArticleClassBase" and service rows of the shared DataObject, and points an embedded frame at
 * the configuration form of the chosen workflow. OnInit wires the change handlers, OnLoad restores
 * custom data and limits which workflows can be picked, and OnPreRender fills the controls once
 * and decides whether the frame gets a new URL. Flags kept in ViewState carry the first-load
 * state, a pending frame reload and the current form type across postbacks. A per-object
 * provisioning session id is kept in the user profile, keyed by the main object's id, and dropped
 * once the object writer reports it invalid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Contracts.Platform.General;
using talnerex.Portal.Common;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
using talnerex.SPS.BizLayer.Services.ObjectWriter;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Licensing;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using Provider = talnerex.SPS.Licensing.Provider;

namespace talnerex.Portal.WebUI.DlgControls.Common
{
	/// <summary>
	/// Reads and writes the DataObject supplied by ServiceBaseUserControl; its own state is limited
	/// to the ViewState flags below and the registered custom data.
	/// </summary>
	public class ProvisioningDialog : ServiceBaseUserControl
    {
        protected DropDownList SSPFormTypeDropDown;
        protected DropDownList InstanceTypeDropDown;
        protected SpsTextBoxLink SPSArticleClassBaseProvisioningProcess;
        protected SpsDropDown SPSArticleClassBaseTargetType;
        protected SpsDropDown SPSArticleClassBaseAllowIdenticalInstances;
        protected SpsCheckBox SPSArticleClassBaseCreateMultipleBookings;
        protected SpsDropDown SPSArticleClassBaseUninstallationMode;
        protected SpsDropDown SPSArticleClassBaseRepairMode;
        protected TextBox MinDeliveryTime;
        protected DropDownList MinDeliveryTimeUnit;
        protected TextBox MaxDeliveryTime;
        protected DropDownList MaxDeliveryTimeUnit;
        /// <summary>
        /// Its ClientID is handed to client script in RegisterClientScriptBlock, and its src
        /// attribute is set in ReloadSubControl.
        /// </summary>
        protected HtmlContainerControl ProvisioningDialogContent; // the iframe: Mono's System.Web has no HtmlIframe

        /// <summary>
        /// Nasty hack to save object session id.
        /// </summary>
        public const string ProvisioningObjectSessionId = "ProvisioningObjectSessionId";

		/// <summary>
		/// Registered with the base control on the first load and fetched back on later requests;
		/// it holds ServiceFormID as read from ViewState at registration time.
		/// </summary>
		private ProvisioningCustomData _customData;

	    /// <summary>
	    /// Reads as true until OnPreRender sets it to false, so the one-time filling of controls
	    /// runs once per dialog; ViewState keeps the false value across postbacks.
	    /// </summary>
	    private bool IsPageFirstLoad
	    {
	        get
	        {
	            if (ViewState["IsPageFirstLoad"] == null)
	            {
	                ViewState["IsPageFirstLoad"] = true;
	            }
	            return (bool)ViewState["IsPageFirstLoad"];
	        }
	        set
	        {
	            ViewState["IsPageFirstLoad"] = value;
	        }
	    }

		/// <summary>
		/// Set by LoadRelatedServiceForm whenever a provisioning process is present, and consumed
		/// in OnPreRender, which resets it and reloads the frame; defaults to false.
		/// </summary>
		private bool ReloadFrame
		{
			get
			{
				if (ViewState["ReloadFrame"] == null)
				{
					ViewState["ReloadFrame"] = false;
				}
				return (bool)ViewState["ReloadFrame"];
			}
			set
			{
				ViewState["ReloadFrame"] = value;
			}
		}

	    /// <summary>
	    /// Taken from the DataObject's ServiceForm column on the first load; Guid.Empty when that
	    /// value is missing or not a GUID.
	    /// </summary>
	    private Guid ServiceFormID
	    {
	        get
	        {
	            if (ViewState["ServiceFormID"] == null)
	            {
	                ViewState["ServiceFormID"] = Guid.Empty;
	            }
	            return (Guid)ViewState["ServiceFormID"];
	        }
	        set
	        {
	            ViewState["ServiceFormID"] = value;
	        }
	    }

	    /// <summary>
	    /// Configuration form type of the selected workflow; Guid.Empty means there is no form to
	    /// embed, and ReloadSubControl then does nothing.
	    /// </summary>
	    private Guid CurrentFormTypeID
	    {
	        get
	        {
	            if (ViewState["CurrentFormTypeID"] == null)
	            {
	                ViewState["CurrentFormTypeID"] = Guid.Empty;
	            }
	            return (Guid)ViewState["CurrentFormTypeID"];
	        }
	        set
	        {
	            ViewState["CurrentFormTypeID"] = value;
	        }
	    }

        /// <summary>
        /// Type IDs left out of both type drop-downs, whatever their protection level.
        /// </summary>
        private List<Guid> _filteredTypeIDs = new List<Guid>
        {
            new Guid("0566EADA-859E-4E17-AFBF-C8A98CFE0D27"),
            new Guid("9e0ad1ce-93af-4bf6-b381-f856b48446a6"),
            new Guid("6F3ED39C-0AAB-4606-B44E-D646D077B361"),
            new Guid("9E7A1760-249D-4DE8-BC61-07B339FCC41A")
        };

        /// <summary>
        /// Type IDs that pass the protection-level test of the drop-down filters even at Hidden or
        /// lower; they must still meet the other filter conditions.
        /// </summary>
        private List<Guid> _allowedTypeIDs = new List<Guid>
        {
            new Guid("F44C91CF-6EBD-4C44-8E55-98FDF89A87BC"),
            new Guid("DD5DF1DC-D008-4923-A1C8-5C9E6D6D2D28"),
            new Guid("FA1F30F2-6D6E-4868-AC97-1AB5E121892C"),
            new Guid("0FD0034A-E9BD-E511-DE9B-8C89A56499CA"),
            new Guid("259CE772-C9D6-DF11-36A4-001FE2E575A4"),
            new Guid("51931529-62BB-E411-4680-8C89A56499CA"),
            new Guid("6F1DFFFE-7F2F-E511-568E-7824AF394F88"),
            new Guid("F64D3D1D-E2AB-4A43-A453-52CAFF9B0CCD")
        };

		protected override void OnLoad( EventArgs e )
		{
		    // A non-empty posted hidden field overrides the drop-down's selection before any later
		    // code reads it; a missing or empty field leaves the selection as it is.
		    string allowIdenticalInstances = Page.Request.Form["SPSArticleClassBaseAllowIdenticalInstancesHidden"];
            if (!string.IsNullOrEmpty(allowIdenticalInstances))
            {
                SPSArticleClassBaseAllowIdenticalInstances.SelectedValue = allowIdenticalInstances;
            }
            // Only register custom data on first load
            if (IsRegisterCustomData("ProvisioningCustomData"))
			{
				_customData = new ProvisioningCustomData {ServiceFormID = ServiceFormID};
				RegisterCustomData("ProvisioningCustomData", _customData);
			}
			else
			{
				// On later requests the stored object is fetched back; the as-cast gives null if
				// the stored value is of another type.
				_customData = GetCustomData("ProvisioningCustomData") as ProvisioningCustomData;
			}

		    // The reference picker offers only existing workflows, not the creation of a new one.
		    SPSArticleClassBaseProvisioningProcess.EnableCreateNewObject = false;
		    // Runs on every load but returns at once when the picker already has a where clause.
		    BuildProvisioningWorkflowWhereExpr();
		    RegisterClientScriptBlock();
            base.OnLoad(e);
		}

        /// <summary>
        /// Limits the provisioning-process picker to workflow descriptors with the provisioning
        /// context, or to workflow components with the provisioning integration context and a fixed
        /// state value, then excludes specific workflow IDs whose license check fails. Example: if
        /// only the first license check fails, the clause becomes the parenthesised OR of both
        /// conditions, then " AND ", then an ID NOT condition over that single ID.
        /// </summary>
        private void BuildProvisioningWorkflowWhereExpr()
        {
            // A clause set on an earlier pass is left untouched, so the license exclusion is never
            // appended twice.
            if (!string.IsNullOrEmpty(SPSArticleClassBaseProvisioningProcess.WhereClause))
                return;

            var conditions = new List<string>();

            conditions.Add(string.Format("(T(PLWEWorkflowDescriptorClassBase).Context = '{0}')", (int) WorkflowDescriptorContext.ProvisioningWorkflow));
            conditions.Add(string.Format("(T(PLSLComponentClassBase).Type = {0} AND T(PLSLXamlComponentClassBase).IntegrationContext = '{1}' AND T(SPSCommonClassBase).State = '10102')",
                                        (int) ManagableComponentType.Workflow, (int) WorkflowDescriptorContext.ProvisioningWorkflow));

            // The OR of both conditions is wrapped in parentheses so the AND appended below binds
            // to the whole of it.
            SPSArticleClassBaseProvisioningProcess.WhereClause = string.Format("({0})", string.Join(" OR ", conditions.ToArray()));

            // Gathers up to four IDs to hide: the second license check adds two IDs when it fails,
            // the others one each.
            var conditions2filter = new List<Guid>();
            if (!Provider.Instance.IsLicensed("M42AltirisConnector"))
            {
                conditions2filter.Add(new Guid("63820199-FAC8-45ED-9600-17D3A9C6D325"));
            }
            if (!Provider.Instance.IsLicensed("M42SCCMConnector"))
            {
                conditions2filter.Add(new Guid("7A544288-C00E-4766-9A60-488C6A49EF3B"));
                conditions2filter.Add(new Guid("199764CB-000A-E111-E5AD-005056C00008"));
            }
            if (!Provider.Instance.IsLicensed("M42FrontrangeConnector"))
            {
                conditions2filter.Add(new Guid("A9EEADB5-3640-41C4-9258-8EE80BB39FF1"));
            }
            // When every license is held, nothing is appended and the clause stays the plain OR of
            // the two conditions.
            if (conditions2filter.Count > 0)
            {
                SPSArticleClassBaseProvisioningProcess.WhereClause += " AND " + AsqlHelper.BuildInCondition("ID NOT", conditions2filter);
            }
        }

		/// <summary>
		/// Runs after the postback event handlers, so changes they make to the DataObject are in
		/// place before the controls are filled and the frame URL is built.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// True when the postback event argument ends in "_Apply"; a missing argument counts as
			// an empty string.
			var modalWindowTriggerOkButtonClick = (Page.Request["__EVENTARGUMENT"] ?? "").EndsWith("_Apply");
            // True when the posted callback parameter begins with "TaskInfo"; a missing one counts
            // as empty.
            var pageHasCallback = (Page.Request.Form["__CALLBACKPARAM"] ?? "").StartsWith("TaskInfo");
			
			if (IsPageFirstLoad)
			{
			    // ServiceFormID is set before anything else, and LoadRelatedServiceForm(false)
			    // runs only after the drop-downs are bound, so the values it selects exist in
			    // their item lists.
			    ServiceFormID = ConvertHelper.ParseGuid(DataObject["SPSArticleClassBase"]["ServiceForm"], Guid.Empty);
                FillSspFormTypeDropDown();
                FillInstanceTypeDropDown();
                FillTimeUnitDropDown(MinDeliveryTimeUnit);
                FillTimeUnitDropDown(MaxDeliveryTimeUnit);
                LoadRelatedServiceForm(false);
                FillDeliveryControls();
                // Saved to ViewState, so later postbacks skip this block.
                IsPageFirstLoad = false;
			}
		    // Any of the three triggers reloads the frame; ReloadFrame is reset first so a request
		    // for a reload is served only once.
		    if (modalWindowTriggerOkButtonClick || pageHasCallback || ReloadFrame)
		    {
		        ReloadFrame = false;
		        ReloadSubControl();
		    }
		}

		/// <summary>
		/// Emits two client variables once per page: the frame's client ID, and whether the
		/// DataObject's type differs from PortalConsts.ServiceTypeID, lower-cased to "true" or
		/// "false" so it reads as a script boolean.
		/// </summary>
		private void RegisterClientScriptBlock()
		{
			const string SCRIPT_BLOCK_KEY = "ProvisioningDialogScriptBlock";
		    if (!Page.ClientScript.IsClientScriptBlockRegistered(SCRIPT_BLOCK_KEY))
		    {
                bool isCombinedService = DataObject.TypeID != PortalConsts.ServiceTypeID;
				Page.ClientScript.RegisterClientScriptBlock( GetType(), "ProvisioningDialogScriptBlock",
                    string.Format(" var provisioningDialogContentID = '{0}'; var isCombinedService = {1};",
                        ProvisioningDialogContent.ClientID,
                        isCombinedService.ToString().ToLower()), true );
		    }
		}

		/// <summary>
		/// Builds the URL of the embedded property form for the given type and object: an object ID
		/// of Guid.Empty opens a creation dialog, any other ID a change dialog. The extra query
		/// string carries the read-only state, culture, language, the repair and uninstallation
		/// modes, the hosting page's object session, and the stored provisioning session if it is
		/// still valid.
		/// </summary>
		public string GetContentUrl(Guid typeId, Guid objectId)
		{
            var managedBy = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0);
            var enableContent = managedBy == (int)ProvisioningDialogDlg.ProvisioningMode.New;
            var repairMode = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["RepairMode"], 0);
            var uninstMode = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["UninstallationMode"], 0);
            var formAction = objectId == Guid.Empty ? FormAction.CreationDialog : FormAction.ChangeDialog;
			// Culture is passed as the full culture name, language only as the two-letter UI
			// language code.
			var culture = Thread.CurrentThread.CurrentCulture.Name;
			var language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            var queryParams = new List<string>();
            // ReadOnly=true is added only when ManagedBy (0 if missing or unparseable) equals
            // neither the New nor the Existing mode.
            if (!enableContent && managedBy != (int)ProvisioningDialogDlg.ProvisioningMode.Existing)
            {
                queryParams.Add("ReadOnly=true");
            }
            queryParams.Add("PublishContext=false");
			queryParams.Add("explicitCulture=" + culture);
			queryParams.Add("explicitLanguage=" + language);
            queryParams.Add(string.Format("RepairModeHidden={0}", repairMode));
            queryParams.Add(string.Format("UninstallationModeHidden={0}", uninstMode));

            // ServiceSession is added only when the hosting page is a DataObjectDlg.
            var dataObjectDlg = Page as DataObjectDlg;
		    if (dataObjectDlg != null)
		    {
                queryParams.Add(string.Format("ServiceSession={0}", dataObjectDlg.ObjectSessionID));
		    }

		    // This lookup can, as a side effect, clear a stale session from the user profile.
		    Guid objSessionID = GetProvisioniongSessionId(DataObject.ObjectID);
		    if (objSessionID != Guid.Empty)
		    {
                queryParams.Add(string.Format("ObjectSessionID={0}", objSessionID));
		    }

			// The parameters are joined with "&" and handed to ContentPathHelper, whose
			// ContentQuery is the returned URL.
			PropertyDialogInfo dialogInfo = new PropertyDialogInfo(typeId, objectId, formAction)
				{
					AdditionalQueryString = string.Join("&", queryParams.ToArray())
				};

			IContentPathHelper helper = new ContentPathHelper(dialogInfo);
			return helper.ContentQuery;
		}

        /// <summary>
        /// Looks up the provisioning object session stored for a main object in a dictionary kept
        /// in the user profile. A session the object writer no longer reports valid is cleared from
        /// the session data container and removed from the dictionary; the profile entry is then
        /// rewritten, or removed when the dictionary is left empty, and Guid.Empty is returned.
        /// Guid.Empty is also returned when there is no dictionary or no entry for the object.
        /// </summary>
        internal static Guid GetProvisioniongSessionId(Guid mainObjectId)
        {
            Guid objSessionID = Guid.Empty;
            if (UserProfileManager.Instance.ContainsKey(ProvisioningObjectSessionId))
            {
                var dict = UserProfileManager.Instance.GetProperty<SerializableDictionary<Guid, Guid>>(ProvisioningObjectSessionId);
                if (dict.ContainsKey(mainObjectId))
                {
                    objSessionID = dict[mainObjectId];
                    // A stored Guid.Empty is returned as it is, without the validity check.
                    if (objSessionID != Guid.Empty && !ObjectWriter.Instance.IsObjectSessionValid(objSessionID))
                    {
                        SessionDataContainerHelper.Clear(objSessionID);
                        dict.Remove(mainObjectId);
                        if (dict.Count > 0)
                        {
                            UserProfileManager.Instance.SetProperty(ProvisioningObjectSessionId, dict);
                        }
                        else
                        {
                            UserProfileManager.Instance.Remove(ProvisioningObjectSessionId);
                        }
                        objSessionID = Guid.Empty;
                    }
                }
            }
            return objSessionID;
        }

		/// <summary>
		/// Works out which object the embedded form shows and points the frame at it. The object ID
		/// is the linked service form's UsedInType only when that form's type equals
		/// CurrentFormTypeID; otherwise it stays Guid.Empty, and GetContentUrl then opens a
		/// creation dialog. Two provisioning tables keyed by that ID can then lock the
		/// uninstallation and repair modes to 0.
		/// </summary>
		private void ReloadSubControl()
		{
			// With no configuration form type there is nothing to embed, and the frame keeps its
			// current state.
			if( CurrentFormTypeID != Guid.Empty )
			{
				Guid objID = Guid.Empty;

				if( DataObject["SPSArticleClassBase"]["ServiceForm"] != DBNull.Value )
				{
					FragmentRequestBase request = new FragmentRequestBase( "SPSCommonClassBase", ColumnSelectOption.OnlyColumns, "TypeID, UsedInType" );
                    request.Where = string.Format("ID = '{0}'", DataObject["SPSArticleClassBase"]["ServiceForm"]);
					request.Load();
					var rows = request.DataSet.Tables[request.SelectTableName].Rows;
					// Exactly one row is required; zero or several rows leave objID at Guid.Empty.
					if( rows.Count == 1 )
					{
						Guid typeID = (Guid)rows[0]["TypeID"];
						if( CurrentFormTypeID.Equals( typeID ) )
						{
							objID = (Guid)rows[0]["UsedInType"];
						}
					}

					request = new FragmentRequestBase( "SVCServiceProvisioningSCCMClassBase", ColumnSelectOption.AllColumns, "" );
					request.Where = string.Format("UsedInTypeSVCServiceProvisioningSCCMType = '{0}'", objID);
					request.Load();
					rows = request.DataSet.Tables[ request.SelectTableName ].Rows;
					// Uninstallation is locked to 0 only when both the uninstall program and the
					// application are missing; repair is locked when its program alone is missing.
					if( rows.Count == 1 )
					{
                        if (rows[0]["UninstallProgramID"] == DBNull.Value && rows[0]["ApplicationID"] == DBNull.Value) 
                        {
                            SPSArticleClassBaseUninstallationMode.SelectedValue = "0";
                            SPSArticleClassBaseUninstallationMode.ReadOnly = true;
                        }
                        if (rows[0]["RepairProgramID"] == DBNull.Value)
                        {
                            SPSArticleClassBaseRepairMode.SelectedValue = "0";
                            SPSArticleClassBaseRepairMode.ReadOnly = true;
                        }
					}

				    request = new FragmentRequestBase("SVCServiceProvisioningEMClassBase", ColumnSelectOption.AllColumns, "");
				    request.Where = string.Format("[Expression-ObjectID] = '{0}'", objID);
				    request.Load();
				    rows = request.DataSet.Tables[request.SelectTableName].Rows;
				    // The same rule for the second table, based on rollout plans; a lock set by
				    // either table stays, since neither branch unlocks a control.
				    if (rows.Count == 1)
				    {
				        if (rows[0]["UninstallationRolloutPlan"] == DBNull.Value)
				        {
				            SPSArticleClassBaseUninstallationMode.SelectedValue = "0";
				            SPSArticleClassBaseUninstallationMode.ReadOnly = true;
				        }
                        if (rows[0]["RepairRolloutPlan"] == DBNull.Value)
				        {
                            SPSArticleClassBaseRepairMode.SelectedValue = "0";
				            SPSArticleClassBaseRepairMode.ReadOnly = true;
				        }
				    }
				}

                // The frame is shown only while a provisioning process is set; otherwise
                // ClearSubControl has hidden it.
                if (DataObject["SPSArticleClassBase"]["ProvisioningProcess"] != DBNull.Value)
                {
                    ProvisioningDialogContent.Visible = true;
                    ProvisioningDialogContent.Attributes["src"] = GetContentUrl(CurrentFormTypeID, objID);
                }
			}
		}

	    /// <summary>
	    /// Applies the selected provisioning workflow to the dialog. It reads the workflow's SSP
	    /// form type, configuration form type, target type and identical-instances flag, sets
	    /// CurrentFormTypeID and locks controls by workflow type. With provisioningProcessChanged
	    /// true (a new reference was picked) it also copies the workflow's defaults into the
	    /// controls and DataObject; with false (first load) it only restores the drop-down
	    /// selections from stored values.
	    /// </summary>
	    private void LoadRelatedServiceForm(bool provisioningProcessChanged)
		{
			bool sspFormTypeFromWorkflow = false;
            if (DataObject["SPSArticleClassBase"]["ProvisioningProcess"] != DBNull.Value)
            {
                Guid provProcessObjId = (Guid)DataObject["SPSArticleClassBase"]["ProvisioningProcess"];
                Guid workflowTypeId = PortalConsts.GetWorkflowDescriptorClassId(provProcessObjId);
                // Path and column names that the select list below is composed from.
                var col = new
                {
                    XamlComponentASqlPath = "WorkflowConfiguration",
                    WorkflowDescriptorPath = "T(PLWEWorkflowDescriptorClassBase)",
                    SSPFormTypeIdColumn = "SSPFormTypeID",
                    ConfigurationFormTypeIdColumn = "ConfigurationFormTypeID",
                    TargetTypeColumn = "TargetType",
                    AllowIdenticalInstancesColumn = "AllowIdenticalInstances"
                };
                // Each column takes the configuration's value and falls back to the descriptor's
                // when it is null; with {2} = SSPFormTypeID, the first line reads
                // COALESCE(WorkflowConfiguration.SSPFormTypeID,
                // T(PLWEWorkflowDescriptorClassBase).SSPFormTypeID) as SSPFormTypeID.
                string sqlColumns = string.Format(@"
					COALESCE({0}.{2}, {1}.{2}) as {2},
					COALESCE({0}.{3}, {1}.{3}) as {3},
					COALESCE({0}.{4}, {1}.{4}) as {4},
                    COALESCE({0}.{5}, {1}.{5}) as {5}",
                    col.XamlComponentASqlPath, col.WorkflowDescriptorPath,
                    col.SSPFormTypeIdColumn, col.ConfigurationFormTypeIdColumn, col.TargetTypeColumn, col.AllowIdenticalInstancesColumn);
                FragmentRequestBase fragmentRequest = new FragmentRequestBase("PLSLWorkflowComponentClassCommon", ColumnSelectOption.OnlyColumns, sqlColumns);
                fragmentRequest.Where = String.Format("ID = '{0}'", provProcessObjId);
                fragmentRequest.Load();
                var rows = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows;
                // The target-type filter before any change, compared later to decide whether that
                // drop-down must reload its items.
                var oldDataOptions = SPSArticleClassBaseTargetType.WhereClause;
                // Stays 1 when no row is found or the value can't be parsed.
                int allowIdenticalInstances = 1;
                if (rows.Count > 0)
                {
                    allowIdenticalInstances = ConvertHelper.ParseInt(rows[0]["AllowIdenticalInstances"], 1);
                    // Updated only when a row exists; on the change path ClearSubControl has
                    // already reset it to Guid.Empty.
                    CurrentFormTypeID = ConvertHelper.ParseGuid(rows[0]["ConfigurationFormTypeID"], Guid.Empty);
                }

                if (workflowTypeId == PortalConsts.ProvisioningWorkflow_MDMEnrollment)
                {
                    SPSArticleClassBaseTargetType.ReadOnly =
                        SPSArticleClassBaseAllowIdenticalInstances.ReadOnly = true;
                    // ToString("d") writes the enum as its numeric value, the form the drop-down
                    // values use.
                    SPSArticleClassBaseRepairMode.SelectedValue = ServiceProvisioningMode.NotUsed.ToString("d");
                    SPSArticleClassBaseRepairMode.ReadOnly = true;
                    SPSArticleClassBaseUninstallationMode.SelectedValue = ServiceProvisioningMode.RolloutPlan.ToString("d");
                    SSPFormTypeDropDown.Enabled = false;
                }
                // Workflows in this list force multiple bookings on and limit target types to
                // values above 0; the last test compares the process object ID, not the workflow
                // type.
                if (workflowTypeId == PortalConsts.ProvisioningWorkflow_AssignADGroup
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_InstallSoftwareEmpirum
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_InstallSoftwareSCCM
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_InstallSoftwareEM
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_InstallSoftwareEnteo
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_InstallSoftwareAltiris
					|| workflowTypeId == PortalConsts.ProvisioningWorkflow_AssignAsset
                    || provProcessObjId == PortalConsts.ProvisioningWorkflow_AssignAssetNewCommonId)
                {
                    SPSArticleClassBaseAllowIdenticalInstances.ReadOnly = true;
                    SPSArticleClassBaseCreateMultipleBookings.Checked = true;
                    SPSArticleClassBaseCreateMultipleBookings.ReadOnly = true;
                    SPSArticleClassBaseTargetType.WhereClause = "Value > 0";
                }
                else
                {
                    // Any other workflow unlocks multiple bookings and removes the target-type
                    // filter; the identical-instances lock is not touched here.
                    SPSArticleClassBaseCreateMultipleBookings.ReadOnly = false;
                    SPSArticleClassBaseTargetType.WhereClause = null;
                }
                if (provisioningProcessChanged)
                {
                    // The items are reloaded only when the filter changed, and before the
                    // selection below, so the target type is chosen from the current items.
                    if (oldDataOptions != SPSArticleClassBaseTargetType.WhereClause)
                    {
                        SPSArticleClassBaseTargetType.Reload();
                    }
                    SPSArticleClassBaseAllowIdenticalInstances.SelectedValue = allowIdenticalInstances.ToString();
                    if (rows.Count > 0)
                    {
                        int targetType = ConvertHelper.ParseInt(rows[0]["TargetType"], 0);
                        // A target type of 0, or one that can't be parsed, keeps the current
                        // selection.
                        if (targetType > 0)
                        {
                            SPSArticleClassBaseTargetType.SelectedValue = ConvertHelper.ParseInt(rows[0]["TargetType"], 0).ToString();
                        }

						// A workflow-supplied SSP form type takes precedence; the flag stops the
						// posted drop-down value from overwriting it below.
						if (rows[0]["SSPFormTypeID"] != DBNull.Value)
						{
							this.DataObject["SPSArticleClassBase"]["SSPFormTypeID"] = rows[0]["SSPFormTypeID"];
							sspFormTypeFromWorkflow = true;
						}
                    }
                }

                // Makes OnPreRender reload the frame on this same request.
                ReloadFrame = true;
            }
            else
            {
                // With no process, the service form link is dropped and the frame hidden.
                ClearSubControl();
            }

			if (provisioningProcessChanged)
			{
				// Posted form values are copied into the DataObject, not the controls' state; a
				// missing key or bad value stores Guid.Empty.
				this.DataObject["SPSArticleClassBase"]["InstanceTypeId"] = GetFormControlValue(InstanceTypeDropDown.ClientID); ;
				if (!sspFormTypeFromWorkflow)
					this.DataObject["SPSArticleClassBase"]["SSPFormTypeID"] = GetFormControlValue(SSPFormTypeDropDown.ClientID);
			}

			// Selections are restored from the DataObject; a null or invalid value selects the
			// blank Guid.Empty item that GetTypesListDataTable adds.
			SSPFormTypeDropDown.SelectedValue = ConvertHelper.ParseGuid(DataObject["SPSArticleClassBase"]["SSPFormTypeID"], Guid.Empty).ToString();
			InstanceTypeDropDown.SelectedValue = ConvertHelper.ParseGuid(DataObject["SPSArticleClassBase"]["InstanceTypeId"], Guid.Empty).ToString();
		}

        /// <summary>
        /// Drops what belongs to the previous workflow, namely the service form link, frame, form
        /// type, multiple-bookings lock and this object's stored provisioning session, so none of
        /// it carries over to a newly chosen one.
        /// </summary>
        private void ClearSubControl()
        {
		    DataObject["SPSArticleClassBase"]["ServiceForm"] = DBNull.Value;
			ProvisioningDialogContent.Visible = false;
            CurrentFormTypeID = Guid.Empty;
            SPSArticleClassBaseCreateMultipleBookings.ReadOnly = false;

            ServiceBaseUserControl.ClearProvisioningObjectSession(DataObject.ObjectID);
        }

		/// <summary>
		/// Turns a client ID into the posted form key by replacing underscores with dollar signs,
		/// e.g. "a_b_c" becomes "a$b$c", then parses the posted value; a missing key or a non-GUID
		/// value gives Guid.Empty.
		/// </summary>
		private Guid GetFormControlValue(string clientId)
		{
			string key = clientId.Replace("_", "$");
			Guid guidValue = Guid.Empty;
			if (Page.Request.Params.AllKeys.Contains(key)) guidValue = ConvertHelper.ParseGuid(Page.Request.Form[key], Guid.Empty);
			return guidValue;
		}

		/// <summary>
		/// Handlers are attached during init so they are in place before ASP.NET raises the
		/// postback change events.
		/// </summary>
		protected override void OnInit( EventArgs e )
		{
			SSPFormTypeDropDown.SelectedIndexChanged += SSPFormTypeDropDownSelectedIndexChanged;
			InstanceTypeDropDown.SelectedIndexChanged += InstanceTypeDropDownOnSelectedIndexChanged;
			SPSArticleClassBaseProvisioningProcess.ReferenceChanged += SPSArticleClassBaseProvisioningProcess_ReferenceChanged;
            MinDeliveryTime.TextChanged += OnMinDeliveryTimeChanged;
            MinDeliveryTimeUnit.SelectedIndexChanged += OnMinDeliveryTimeChanged;
            MaxDeliveryTime.TextChanged += OnMaxDeliveryTimeChanged;
            MaxDeliveryTimeUnit.SelectedIndexChanged += OnMaxDeliveryTimeChanged;
			base.OnInit( e );
		}

		/// <summary>
		/// An empty selection or Guid.Empty clears InstanceTypeId to DBNull; any other GUID is
		/// stored.
		/// </summary>
		private void InstanceTypeDropDownOnSelectedIndexChanged(object sender, EventArgs eventArgs)
		{
			if (!string.IsNullOrEmpty(InstanceTypeDropDown.SelectedValue) && new Guid(InstanceTypeDropDown.SelectedValue) != Guid.Empty)
			{
				DataObject["SPSArticleClassBase"]["InstanceTypeId"] = new Guid(InstanceTypeDropDown.SelectedValue); ;
			}
			else
			{
				DataObject["SPSArticleClassBase"]["InstanceTypeId"] = DBNull.Value;
			}
		}

		/// <summary>
		/// Same rule as the instance-type handler, applied to SSPFormTypeID.
		/// </summary>
		private void SSPFormTypeDropDownSelectedIndexChanged( object sender, EventArgs e )
		{
            if( !string.IsNullOrEmpty( SSPFormTypeDropDown.SelectedValue ) && new Guid( SSPFormTypeDropDown.SelectedValue ) != Guid.Empty )
			{

				DataObject["SPSArticleClassBase"]["SSPFormTypeID"] = new Guid( SSPFormTypeDropDown.SelectedValue );
			}
			else
			{
				DataObject["SPSArticleClassBase"]["SSPFormTypeID"] = DBNull.Value;
			}
		}

		/// <summary>
		/// Clearing first removes the old workflow's form and session before the new workflow's
		/// settings are loaded.
		/// </summary>
		private void SPSArticleClassBaseProvisioningProcess_ReferenceChanged( object sender, EventArgs e )
		{
			ClearSubControl();
			LoadRelatedServiceForm(true);
		}

        private void OnMinDeliveryTimeChanged(object sender, EventArgs e)
        {
            UpdateTimeAndUnit(DataObject, MinDeliveryTime, MinDeliveryTimeUnit);
        }

        private void OnMaxDeliveryTimeChanged(object sender, EventArgs e)
        {
            UpdateTimeAndUnit(DataObject, MaxDeliveryTime, MaxDeliveryTimeUnit);
        }

        /// <summary>
        /// Writes both value and unit into the service row whenever either control changes; the
        /// column names are the controls' IDs, so those IDs must match the row's columns. Text that
        /// isn't an integer, such as "2.5" or a blank, is stored as DBNull.
        /// </summary>
        private static void UpdateTimeAndUnit(SPSObject dataObject, TextBox timeTextBox, DropDownList timeUnitList)
        {
            int timeValue, timeUnitValue;
            DataRow row = dataObject[PortalConsts.ServiceClassName];
            row[timeTextBox.ID] = int.TryParse(timeTextBox.Text, out timeValue) ? (object)timeValue : DBNull.Value;
            row[timeUnitList.ID] = int.TryParse(timeUnitList.SelectedValue, out timeUnitValue) ? (object)timeUnitValue : DBNull.Value;
        }

		/// <summary>
		/// Builds an ID/DisplayName table of schema object types that pass the filter, headed by a
		/// blank Guid.Empty row so the drop-downs can show no selection; display names come from
		/// TypeGetCultureInfo.
		/// </summary>
		private DataTable GetTypesListDataTable(Func<ObjectType, bool> filter)
		{
			var filteredTypes = SPSDataEngineSchemaReader.ObjectTypes.Where(filter);

			DataTable table = new DataTable("Types");
			table.Columns.Add(new DataColumn("ID", typeof(Guid)));
			table.Columns.Add(new DataColumn("DisplayName", typeof(string)));

			DataRow row = table.NewRow();
			
			row["ID"] = Guid.Empty;
			row["DisplayName"] = "";
			table.Rows.Add(row);

			foreach (var objectType in filteredTypes)
			{
				string displayName = SPSDataEngineSchemaReader.TypeGetCultureInfo(objectType.ID);
				
				row = table.NewRow();
				row["ID"] = objectType.ID;
				row["DisplayName"] = displayName;
				table.Rows.Add(row);
			}

			table.AcceptChanges();

			// Only the DefaultView is sorted, and that view is what the drop-downs bind to; the
			// blank row's empty name sorts ahead of any non-empty name.
			table.DefaultView.Sort = "DisplayName";

			return table;
		}

		private void FillSspFormTypeDropDown()
		{
		    // SSP form types are simple CIs or types whose single mandatory related classes
		    // include SPSCommonClassBase, minus the excluded IDs, and above Hidden protection
		    // unless explicitly allowed.
		    var types = GetTypesListDataTable(t => 
                (t.IsSimpleCi || t.RelatedClassesSingleMandatory.Contains("SPSCommonClassBase"))
                && !_filteredTypeIDs.Contains(t.ID)
                && (t.ProtectionLevel > ObjectTypeProtectionLevel.Hidden || _allowedTypeIDs.Contains(t.ID)));

			SSPFormTypeDropDown.DataMember = "Types";
			SSPFormTypeDropDown.DataSource = types.DefaultView;
			SSPFormTypeDropDown.DataTextField = "DisplayName";
			SSPFormTypeDropDown.DataValueField = "ID";
			SSPFormTypeDropDown.DataBind();
		}

		private void FillInstanceTypeDropDown()
		{
			// Same as the SSP filter except that being a simple CI alone does not admit a type.
			var types = GetTypesListDataTable(t =>
			    t.RelatedClassesSingleMandatory.Contains("SPSCommonClassBase")
                && !_filteredTypeIDs.Contains(t.ID)
                && (t.ProtectionLevel > ObjectTypeProtectionLevel.Hidden || _allowedTypeIDs.Contains(t.ID)));

			InstanceTypeDropDown.DataMember = "Types";
			InstanceTypeDropDown.DataSource = types.DefaultView;
			InstanceTypeDropDown.DataTextField = "DisplayName";
			InstanceTypeDropDown.DataValueField = "ID";
			InstanceTypeDropDown.DataBind();
		}

        /// <summary>
        /// A null list is skipped; the items come from the named pickup class.
        /// </summary>
        private static void FillTimeUnitDropDown(DropDownList dropDownList)
        {
            if (dropDownList != null)
            {
                PickupHelper.FillDropDownListFromPickupClass(dropDownList, "SVCServiceLevelAgreementPickupTimeUnit");
            }
        }

        /// <summary>
        /// Shows a stored delivery time only when both its value and its unit are set; e.g. a time
        /// of 3 with a null unit leaves both controls untouched. Each control is checked for null
        /// before use.
        /// </summary>
        private void FillDeliveryControls()
        {
            DataRow scheduleRow = DataObject[PortalConsts.ServiceClassName];
            var minDelTime = scheduleRow.Field<int?>("MinDeliveryTime");
            var minDelUnit = scheduleRow.Field<int?>("MinDeliveryTimeUnit");
            var maxDelTime = scheduleRow.Field<int?>("MaxDeliveryTime");
            var maxDelUnit = scheduleRow.Field<int?>("MaxDeliveryTimeUnit");

            if (minDelTime.HasValue && minDelUnit.HasValue)
            {
                if (MinDeliveryTime != null)
                {
                    MinDeliveryTime.Text = minDelTime.ToString();
                }
                if (MinDeliveryTimeUnit != null)
                {
                    MinDeliveryTimeUnit.SelectedValue = minDelUnit.ToString();
                }
            }
            if (maxDelTime.HasValue && maxDelUnit.HasValue)
            {
                if (MaxDeliveryTime != null)
                {
                    MaxDeliveryTime.Text = maxDelTime.ToString();
                }
                if (MaxDeliveryTimeUnit != null)
                {
                    MaxDeliveryTimeUnit.SelectedValue = maxDelUnit.ToString();
                }
            }
        }
	}
}
