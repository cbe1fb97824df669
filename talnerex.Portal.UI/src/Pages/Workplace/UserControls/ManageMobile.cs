/*
 * Server side of a popup that sends management actions to one mobile device. On the first request
 * it fills the action drop-down and adds the Cancel and Submit buttons. At render it emits a
 * startup script with the note text for each action and the needed client IDs, and includes
 * ManageMobile.js. The browser then calls two static Ajax methods. GetForbiddenManagementActions
 * lists the action codes to hide for a location. PerformMDMOperation looks up the device's
 * provisioning location and either starts a connector workflow or calls the mobile device service
 * directly.
 */
using Ajax;
using Valnonex.BizLogic.Common.Contexts;
using Valnonex.Contracts.Platform.Connector;
using Valnonex.Contracts.Platform.General;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Services.Client;
using Valnonex.Services.Workflow;
using Microsoft.JScript;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.Client;
using talnerex.Portal.Common.Components;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.AssetManager;
using talnerex.SPS.Contracts.Connectors.AirWatch;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class ManageMobile : BaseUserControl
	{
		protected Popup ManageMobilePopup;

		protected HtmlTableCell MobileDeviceNameCell;

		protected PortalDropDown ActivityDropDown;

		protected HtmlTableRow ActivityNotesRow;

		protected HtmlTableRow ActivitySendMessageTextRow;

		protected HtmlTableCell NotesCell;

		protected System.Web.UI.WebControls.TextBox ActivitySendMessageContentTextBox;

		protected HtmlTable mainTable;

		/// <summary>
		/// Backing store for ActivitiesNotes, filled lazily once per control instance; keys are
		/// actions and values are localized note texts.
		/// </summary>
		private Dictionary<MobileDeviceManagementAction, string> _activitiesNotes = new Dictionary<MobileDeviceManagementAction, string>();

		public override HtmlTable MainTableControl => mainTable;

		private Dictionary<MobileDeviceManagementAction, string> ActivitiesNotes
		{
			get
			{
				// An empty dictionary means it has not been filled yet; this check also keeps
				// PopulateActiviesNotes from running twice, where Add would throw on the repeated
				// keys.
				if (_activitiesNotes.Count == 0)
				{
					PopulateActiviesNotes();
				}
				return _activitiesNotes;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Drop-down items and popup buttons are set up only on the first request, and always
			// before base.OnInit runs.
			if (!IsPostBack)
			{
				ManageMobilePopup.HeaderText = GetPageString("ManageMobile.Title");
				FillActivityDropDown();
				InitButtons();
			}
			base.OnInit(e);
		}

		protected override void RegisterScripts()
		{
			base.RegisterScripts();
			List<string> activityNoteEntries = new List<string>();
			foreach (KeyValuePair<MobileDeviceManagementAction, string> activitiesNote in ActivitiesNotes)
			{
				// Each entry becomes a JS object literal holding the action's numeric value and
				// its note text. Escaping on the server and unescaping in the browser keeps quotes
				// or line breaks in the text from breaking the script. For example, value 3 with
				// text He said "x" yields {"activity":3, "notes":
				// unescape("He%20said%20%22x%22")}.
				activityNoteEntries.Add(string.Format("{{\"activity\":{0}, \"notes\": unescape(\"{1}\")}}", activitiesNote.Key.ToString("d"), GlobalObject.escape(activitiesNote.Value)));
			}
			// The script publishes as globals the notes array, the client IDs of the notes row,
			// drop-down, message row and message box, and the numeric value of SendMessage. It
			// also creates the client popup object under both the popup's server ID and
			// ManageMobilePopup, and publishes the action enum as a JS object.
			string script = $"var _activitiesNotes = {string.Format("[{0}]", string.Join(",", activityNoteEntries.ToArray()))}; var _activityNotesTableRowId = '{ActivityNotesRow.ClientID}'; \r\n\t\t\t\t\tvar _activitySelectId = '{ActivityDropDown.ClientID}'; var _activitySendMessageId = '{MobileDeviceManagementAction.SendMessage.ToString("d")}';\r\n\t\t\t\t\tvar _activitySendMessageTextRow = '{ActivitySendMessageTextRow.ClientID}'; var _activitySendMessageContentTextBoxId = '{ActivitySendMessageContentTextBox.ClientID}';\t\t\t\t\t\t\t\t\t\r\n\t\t\t\t\t{ManageMobilePopup.ID} = ManageMobilePopup = new talnerex.ManageMobilePopup('{ManageMobilePopup.ClientID}', '{MobileDeviceNameCell.ClientID}', unescape('{GlobalObject.escape(GetPageString("MobileDeviceNameFormat"))}'), {ManageMobilePopup.ID}.Buttons);\r\n\t\t\t\t\tvar _mdmActivityEnum = {PageHelper.ConvertEnumToJsObject<MobileDeviceManagementAction>()};";
			// The key is the page type, so if several instances render on one page, ASP.NET keeps
			// only the first script registered under it.
			Page.ClientScript.RegisterStartupScript(Page.GetType(), Page.GetType().ToString(), script, addScriptTags: true);
			PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Workplace/UserControls/ManageMobile.js"));
			// Makes the static [AjaxMethod] members of this class callable from the browser.
			Ajax.Utility.RegisterTypeForAjax(typeof(ManageMobile));
			ActivityDropDown.Attributes["onchange"] = "javascript:OnMobileDeviceActivityChange(this);";
		}

		private void FillActivityDropDown()
		{
			// Loads the pickup class entries except the one whose Value is 6, ordered by Value.
			PickupHelper.FillDropDownListFromPickupClass(ActivityDropDown, "SPSMDMPickupActivity", "Value <> 6", "Value");
		}

		private void InitButtons()
		{
			PopupButton cancelButton = new PopupButton
			{
				TextResourceID = "Button.Cancel",
				Tag = "cancel"
			};
			PopupButton submitButton = new PopupButton
			{
				TextResourceID = "Button.Submit",
				OnClientClick = "OnMobileManagementSubmit",
				Tag = "submit"
			};
			// Cancel is added before Submit, which fixes their order in the popup.
			ManageMobilePopup.Buttons.Add(cancelButton);
			ManageMobilePopup.Buttons.Add(submitButton);
		}

		private void PopulateActiviesNotes()
		{
			// Eight actions get a note; any action not added here has no entry in the client notes
			// array.
			_activitiesNotes.Add(MobileDeviceManagementAction.RetriveInfo, GetPageString("RetriveInfoFromMDMNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.CorporateWipe, GetPageString("CorporateWipeNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.FullWipe, GetPageString("FullWipeNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.LockDevice, GetPageString("LockDeviceNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.ClearPassCode, GetPageString("ClearPassCodeNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.SendMessage, GetPageString("SendMessageNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.LocateDeviceOnMap, GetPageString("LocateDeviceOnMapNotes"));
			_activitiesNotes.Add(MobileDeviceManagementAction.UnlockDevice, GetPageString("UnlockDeviceNotes"));
		}

		/// <summary>
		/// Runs the chosen action on one device and returns success to the client; operation is
		/// cast to the enum with no range check. If the device ID is empty or unparsable, it
		/// returns true without doing anything. For a location that uses the new connectors, the
		/// configuration flags pick a workflow, and the result is false when neither flag is set.
		/// Otherwise the service call on the old path decides the result. sendMessageText reaches
		/// only the old path.
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static bool PerformMDMOperation(int operation, string deviceObjectIdString, string sendMessageText)
		{
			bool result = true;
			Guid deviceObjectId = deviceObjectIdString.ParseGuid(Guid.Empty);
			MobileDeviceManagementAction action = (MobileDeviceManagementAction)operation;
			bool isNewConnector = false;
			// This runs before the empty check, so an empty ID still triggers the location query;
			// with no matching row it returns Guid.Empty and isNewConnector stays false.
			Guid deviceLocationId = GetDeviceLocationId(deviceObjectId, out isNewConnector);
			if (deviceObjectId != Guid.Empty)
			{
				if (isNewConnector)
				{
					ConnectorRunInfo runInfo = GetNewConnectorLocationRunInfo(deviceLocationId, out var isAirWatchLocation, out var isSilverbackLocation);
					// When both flags are set, the AirWatch-flagged workflow is used; with neither
					// set, the result is false.
					result = ((!isAirWatchLocation) ? (isSilverbackLocation && PerformMobileActionNewSilverbackConnector(deviceObjectId, action, runInfo)) : PerformMobileActionNewAirWatchConnector(deviceObjectId, action, runInfo));
				}
				else
				{
					result = PerformMobileActionOldAirwatchConnector(deviceObjectId, action, sendMessageText);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns numeric action codes as strings, in the same decimal form the startup script
		/// uses, so the client can hide those actions. Examples: an unparsable ID gives an empty
		/// list. A configuration row without a SilverbackLocationId gives "0","5","8". A row with
		/// one gives "0","5". No row at all gives just "8".
		/// </summary>
		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static List<string> GetForbiddenManagementActions(string mdmLocationId)
		{
			Guid locationId = mdmLocationId.ParseGuid(Guid.Empty);
			if (locationId == Guid.Empty)
			{
				return new List<string>();
			}
			List<string> forbiddenActions = new List<string>();
			bool isConnectorConfiguration = false;
			bool isSilverbackLocation = false;
			using (new SpsBizLogicSecurityContext())
			{
				DataTable dataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSGenericConnectorConfigurationClassBase"), "[Expression-ObjectId] as ConfigurationId, T(SPSGenericConnectorConfigurationClassSilverback).ID as SilverbackLocationId", $"[Expression-ObjectId] = '{locationId}'");
				isConnectorConfiguration = dataTable.Rows.Count > 0;
				// The && short-circuits, so Rows[0] is read only when a row exists.
				isSilverbackLocation = isConnectorConfiguration && dataTable.Rows[0]["SilverbackLocationId"].ParseGuid(Guid.Empty) != Guid.Empty;
			}
			if (isConnectorConfiguration)
			{
				forbiddenActions = (from s in new List<int>
				{
					0,
					5
				}
				select s.ToString()).ToList();
			}
			if (!isSilverbackLocation)
			{
				// Added whenever the location has no SilverbackLocationId, including when no
				// configuration row was found.
				forbiddenActions.Add(8.ToString());
			}
			return forbiddenActions;
		}

		/// <summary>
		/// Reads the device's ProvisioningLocation. WorkplaceHelper decides isNewConnector only for
		/// a non-empty location, so a missing or empty location always leads to the old path.
		/// </summary>
		private static Guid GetDeviceLocationId(Guid deviceObjectId, out bool isNewConnector)
		{
			isNewConnector = false;
			FragmentRequestBase fragmentRequestBase = new FragmentRequestBase("SPSAssetClassMobile", ColumnSelectOption.PrimaryKeys, "T(SPSComputerClassBase).ProvisioningLocation as LocationId");
			fragmentRequestBase.Where = $"[Expression-ObjectID] = '{deviceObjectId}'";
			fragmentRequestBase.Load();
			Guid locationId = Guid.Empty;
			if (fragmentRequestBase.DataSet.Tables[0].Rows.Count > 0)
			{
				DataRow dataRow = fragmentRequestBase.DataSet.Tables[0].Rows[0];
				locationId = dataRow["LocationId"].ParseGuid(Guid.Empty);
				if (locationId != Guid.Empty)
				{
					isNewConnector = WorkplaceHelper.IsNewConnectorLocation(locationId);
				}
			}
			return locationId;
		}

		/// <summary>
		/// ConfigurationId is set to locationId even when nothing is found. The password is read
		/// encrypted from the configuration row, decrypted, and wrapped in SecureData. When the ID
		/// is empty or no row matches, both flags stay false and Password is left unset.
		/// </summary>
		private static ConnectorRunInfo GetNewConnectorLocationRunInfo(Guid locationId, out bool isAirWatchLocation, out bool isSilverbackLocation)
		{
			ConnectorRunInfo connectorRunInfo = new ConnectorRunInfo
			{
				ConfigurationId = locationId
			};
			isAirWatchLocation = false;
			isSilverbackLocation = false;
			if (locationId != Guid.Empty)
			{
				using (new SpsBizLogicSecurityContext())
				{
					DataTable dataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSGenericConnectorConfigurationClassBase"), "[Expression-ObjectId] as ConfigurationId, Password as Pswd, T(SPSGenericConnectorConfigurationClassAirWatch).ID as AirWatchLocationId,\r\n\t\t\t\t\t\t\t\tT(SPSGenericConnectorConfigurationClassSilverback).ID as SilverbackLocationId", $"[Expression-ObjectId] = '{locationId}'");
					if (dataTable.Rows.Count > 0)
					{
						isAirWatchLocation = dataTable.Rows[0]["AirWatchLocationId"].ParseGuid(Guid.Empty) != Guid.Empty;
						isSilverbackLocation = dataTable.Rows[0]["SilverbackLocationId"].ParseGuid(Guid.Empty) != Guid.Empty;
						connectorRunInfo.Password = new SecureData(CryptoManager.Instance.DecryptDBText(dataTable.Rows[0]["Pswd"].ParseString(string.Empty)));
					}
				}
			}
			return connectorRunInfo;
		}

		private static bool PerformMobileActionNewAirWatchConnector(Guid deviceObjectId, MobileDeviceManagementAction action, ConnectorRunInfo runInfo)
		{
			return PerformMobileActionNewConnector(deviceObjectId, action, "Connectors.AirWatch.DeviceActions", runInfo);
		}

		private static bool PerformMobileActionNewSilverbackConnector(Guid deviceObjectId, MobileDeviceManagementAction action, ConnectorRunInfo runInfo)
		{
			return PerformMobileActionNewConnector(deviceObjectId, action, "Connectors.Silverback.DeviceActions", runInfo);
		}

		/// <summary>
		/// Starts the named workflow with the device ID, the action and the run info, inside a
		/// workflow system culture context. True means only that starting did not throw; on any
		/// exception the message is logged and false is returned.
		/// </summary>
		private static bool PerformMobileActionNewConnector(Guid deviceObjectId, MobileDeviceManagementAction action, string wfName, ConnectorRunInfo runInfo)
		{
			bool result = true;
			try
			{
				WorkflowFactoryAsync workflowFactoryAsync = new WorkflowFactoryAsync(wfName);
				using (new WorkflowSystemCultureContext())
				{
					workflowFactoryAsync.StartWorkflow(new WorkflowArgument[3]
					{
						new WorkflowArgument("DeviceObjectId", deviceObjectId),
						new WorkflowArgument("Action", action),
						new WorkflowArgument("ConfigurationInfo", runInfo)
					});
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteFormat(LogType.ERROR, ex.Message);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Maps each action to one call on the mobile device service. An action with no case here,
		/// such as UnlockDevice, leaves result true with no call made. SendMessage with null or
		/// empty text also returns true without sending anything.
		/// </summary>
		private static bool PerformMobileActionOldAirwatchConnector(Guid deviceObjectId, MobileDeviceManagementAction action, string sendMessageText)
		{
			bool result = true;
			IMobileService mobileDeviceService = PortalServices.GetMobileDeviceService();
			switch (action)
			{
			case MobileDeviceManagementAction.ClearPassCode:
				result = mobileDeviceService.ClearPasscode(deviceObjectId);
				break;
			case MobileDeviceManagementAction.CorporateWipe:
				result = mobileDeviceService.CorporateWipe(deviceObjectId);
				break;
			case MobileDeviceManagementAction.FullWipe:
				result = mobileDeviceService.FullWipe(deviceObjectId);
				break;
			case MobileDeviceManagementAction.LocateDeviceOnMap:
				result = mobileDeviceService.LocateDeviceOnMap(deviceObjectId);
				break;
			case MobileDeviceManagementAction.LockDevice:
				result = mobileDeviceService.LockDevice(deviceObjectId);
				break;
			case MobileDeviceManagementAction.RetriveInfo:
				result = mobileDeviceService.RetrieveCurrentInfo(deviceObjectId);
				break;
			case MobileDeviceManagementAction.SendMessage:
				if (!string.IsNullOrEmpty(sendMessageText))
				{
					result = mobileDeviceService.SendMessage(deviceObjectId, sendMessageText);
				}
				break;
			}
			return result;
		}
	}
}
