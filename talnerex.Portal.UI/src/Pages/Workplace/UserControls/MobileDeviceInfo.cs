/*
 * Detail view of one mobile device. It loads a single row for MobileDeviceID, which is kept in
 * view state, using a wide column list. That row goes to four child controls and is also used to
 * set up the Incident and Manage Mobile buttons. The Manage Mobile button gets an onclick that
 * opens the client dialog with the MDM location's host settings, read by a second query. At
 * PreRender the profiles panel follows the MDM certificate check, and a helper colors one button
 * chosen by priority.
 */
using Microsoft.JScript;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class MobileDeviceInfo : DataBoundUserControl
	{
		protected HtmlTable MainTable;

		protected Panel MobileDeviceGeneralInfoPanel;

		protected MobileDeviceGeneralInfo MobileDeviceGeneralInfoControl;

		protected MobileDeviceOrganizationalInfo MobileDeviceOrganizationalInfoControl;

		protected MobileDeviceInstalledApplications MobileDeviceInstalledApplicationsControl;

		protected MobileDeviceProfiles MobileDeviceProfilesControl;

		protected HtmlTableCell ButtonsContainerCell;

		protected PortalButton ButtonIncident;

		protected PortalButton BackButtonControl;

		protected PortalButton ButtonManageMobile;

		protected Panel MobileDeviceProfilesPanel;

		/// <summary>
		/// View state key under which MobileDeviceID survives postbacks.
		/// </summary>
		private string _mobileDeviceIdViewStateKey = "MobileDeviceIDViewStateKey";

		public override HtmlTable MainTableControl => MainTable;

		public override Control ButtonsContainer => ButtonsContainerCell;

		public override PortalButton BackButton => BackButtonControl;

		public Guid MobileDeviceID
		{
			get
			{
				// Returns Guid.Empty when nothing is stored, or when the stored value is not a
				// Guid.
				if (!(ViewState[_mobileDeviceIdViewStateKey] is Guid))
				{
					return Guid.Empty;
				}
				return (Guid)ViewState[_mobileDeviceIdViewStateKey];
			}
			set
			{
				ViewState[_mobileDeviceIdViewStateKey] = value;
			}
		}

		protected override Guid ObjectClassId => PortalConsts.ComputerClassBaseID;

		protected override string GetAdditionalColumns()
		{
			// Placeholders {0} to {5} take the display expressions of the workplace, org unit,
			// cost center, location, operating system and user classes, in that order, so those
			// related objects come back as display text. Aliases such as ImageName, IsEnrolled,
			// MDMDeviceId and AssetID are the names that the child controls and InitButtonsUrl
			// read.
			return string.Format("\r\n\t\t\t\t\tT(SPSAssetClassMobile).MDMActivationCode as MDMActivationCode,\r\n\t\t\t\t\tT(SPSComputerClassBase).ProvisioningLocation as AssetLocation,\r\n\t\t\t\t\tT(SPSAssetClassBase).SKU.Image as ImageName,ISNULL(T(SPSAssetClassBase).SKU.Model, T(SPSAssetClassBase).Model) as Model, ISNULL(T(SPSAssetClassBase).SKU.Manufacturer.Name,T(SPSAssetClassBase).ManufacturerName) as Manufacturer,\r\n\t\t\t\t\tT(SPSAssetClassBase).SKU.Type.DisplayString as TypeString, T(SPSCommonClassBase).State.DisplayString as StateString,\r\n\t\t\t\t\tT(SPSAssetClassBase).SerialNumber as SerialNumber, T(SPSAssetClassBase).InventoryNumber as InventoryNumber,\r\n\t\t\t\t\tT(SPSAssetClassBase).Liability.DisplayString as LiabilityString,\r\n\t\t\t\t\tT(SPSAssetClassMobile).MDMLocationPath as LocationPath,\r\n\t\t\t\t\tT(SPSAssetClassBase).ManagementType.DisplayString as ManagementTypeInComputerString, \r\n\t\t\t\t\tT(SPSAssetClassBase).ManagementType as ManagementTypeInComputer,\r\n\t\t\t\t\tT(SPSAssetClassMobile).MDMDeviceId as MDMDeviceId,\r\n\t\t\t\t\tT(SPSAssetClassMobile).MDMSilverbackDeviceID as MDMSilverbackDeviceID,\r\n\t\t\t\t\tT(SPSAssetClassMobile).IMEI as IMEI,\r\n\t\t\t\t\tT(SPSAssetClassMobile).UUID as UUID,\r\n\t\t\t\t\tT(SPSAssetClassMobile).LastSeen as LastSeen,\r\n\t\t\t\t\tT(SPSInventoryClassBase).LastScanDate as LastScanned,\r\n\t\t\t\t\tT(SPSInventoryClassBase).LastImportDate as LastImport, \r\n\t\t\t\t\tT(SPSAssetClassMobile).IsEnrolled as IsEnrolled,\r\n\t\t\t\t\tT(SPSAssetClassBase).IsCompromised as IsCompromised,\r\n\t\t\t\t\tT(SPSAssetClassBase).Workplace[{0}] as Workplace,\r\n\t\t\t\t\tT(SpsCommonClassBase).OU[{1}] as OrgUnit,\r\n\t\t\t\t\tT(SPSCommonClassBase).CostCenter[{2}] as CostCenter,\r\n\t\t\t\t\tT(SPSCommonClassBase).Location[{3}] as Location,\r\n\t\t\t\t\tT(SPSComputerClassOS)[{4}] as OperatingSystemName,\r\n\t\t\t\t\tT(SPSAssetClassBase).AssignedUser[{5}] as PrincipalUser,\r\n\t\t\t\t\tT(SPSComputerClassBase).Name as MobileDeviceName, \r\n\t\t\t\t\tUsedInTypeSPSAssetTypeMobile, \r\n\t\t\t\t\t[Expression-ObjectID], T(SPSAssetClassBase).ID as AssetID", SPSDataEngineSchemaReader.ClassGetMetaInfo("ASMWorkplaceClassBase", "DisplayExpression"), SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression"), SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression"), SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression"), SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassOS", "DisplayExpression"), SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"));
		}

		protected override string GetWhereExpression()
		{
			return $"[Expression-ObjectID] = '{MobileDeviceID}'";
		}

		/// <summary>
		/// Only the first row is used; with no rows, the children get no data and the buttons keep
		/// their markup state.
		/// </summary>
		protected override void BindData(DataTable data)
		{
			if (data != null && data.Rows.Count > 0)
			{
				DataRow dataRow = data.Rows[0];
				MobileDeviceGeneralInfoControl.Data = dataRow;
				MobileDeviceOrganizationalInfoControl.Data = dataRow;
				MobileDeviceInstalledApplicationsControl.Data = dataRow;
				MobileDeviceProfilesControl.Data = dataRow;
				InitButtonsUrl(dataRow);
			}
		}

		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			selectParams.ColumnSelectionOption = ColumnSelectOption.PrimaryKeys;
			base.InitSelectParams(selectParams);
		}

		protected override void OnPreRender(EventArgs e)
		{
			bool isMdmCertificateValid = CertificateValidator.IsMDMCertificateValid();
			// Hidden when the MDM certificate check fails, shown otherwise.
			MobileDeviceProfilesPanel.Visible = isMdmCertificateValid;
			InitButtonsPriority();
			base.OnPreRender(e);
		}

		private void InitButtonsPriority()
		{
			// Back gets 1, Incident 2 and Manage Mobile 3; ButtonsHelper uses these values to
			// decide which button to color.
			Dictionary<PortalButton, int> buttonPriorities = new Dictionary<PortalButton, int>();
			buttonPriorities.Add(BackButtonControl, 1);
			buttonPriorities.Add(ButtonIncident, 2);
			buttonPriorities.Add(ButtonManageMobile, 3);
			ButtonsHelper.ColorButtonWithHighestPriority(buttonPriorities);
		}

		private void InitButtonsUrl(DataRow dataRow)
		{
			if (dataRow != null)
			{
				// A non-empty UsedInTypeSPSAssetTypeMobile marks the asset as a mobile type; other
				// assets never get the Manage Mobile button set up.
				bool isMobile = dataRow.GetRowValue<Guid>("UsedInTypeSPSAssetTypeMobile") != Guid.Empty;
				if (isMobile)
				{
					int managementType = dataRow.GetRowValue<int>("ManagementTypeInComputer");
					bool isMdmCertificateValid = CertificateValidator.IsMDMCertificateValid();
					bool hasMdmDeviceId = !dataRow.IsNull("MDMDeviceId");
					bool isEnrolled = dataRow.GetRowValue<int>("IsEnrolled") == 1;
					// All four conditions must hold: valid certificate, management type 10,
					// IsEnrolled equal to 1, and a non-null MDMDeviceId. The button is only ever
					// made visible here, so otherwise it keeps its markup visibility.
					if (isMdmCertificateValid && managementType == 10 && isEnrolled && hasMdmDeviceId)
					{
						Guid objectId = dataRow.GetRowValue<Guid>("Expression-ObjectID");
						int mdmDeviceId = dataRow.GetRowValue<int>("MDMDeviceId");
						string deviceName = dataRow.GetRowValue<string>("MobileDeviceName");
						string activationCode = dataRow.GetRowValue<string>("MDMActivationCode");
						Guid locationId = dataRow.GetRowValue<Guid>("AssetLocation");
						InitLocationInfo(locationId, out var protocol, out var port, out var host);
						ButtonManageMobile.Visible = true;
						// Example: for device name My Phone, MDM ID 42 and an https location on
						// port 443, this yields ShowManageMobileDialog('objectId',
						// unescape('My%20Phone'), 42, 'https', '443', 'host', 'code',
						// 'locationId'); only the name is escaped.
						ButtonManageMobile.OnClientClick = $"ShowManageMobileDialog('{objectId}', unescape('{GlobalObject.escape(deviceName)}'), {mdmDeviceId}, '{protocol}', '{port}', '{host}', '{activationCode}', '{locationId}');";
					}
				}
				// Incident button visibility depends only on the SVM certificate check, for mobile
				// and non-mobile assets alike.
				ButtonIncident.Visible = CertificateValidator.IsSvmCertificateValid();
				ButtonIncident.NavigateUrl = GetIncidentUrl(dataRow.GetRowValue<Guid>("AssetID"));
			}
		}

		/// <summary>
		/// When the location's MDMConsoleUseServicesSettings is 1, the services host, protocol and
		/// port are used; otherwise the self-service ones are. All three stay empty when the ID is
		/// empty or no location row matches.
		/// </summary>
		private void InitLocationInfo(Guid mdmLocationId, out string protocol, out string port, out string host)
		{
			protocol = string.Empty;
			port = string.Empty;
			host = string.Empty;
			if (mdmLocationId != Guid.Empty)
			{
				FragmentRequestBase fragmentRequestBase = new FragmentRequestBase("SPSConnectorClassMDMLocation", ColumnSelectOption.PrimaryKeys, "ID, CASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesHost ELSE MDMSelfServiceHost END As MDMHost, \r\n\t\t\t\t\tCASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesProtocol ELSE MDMSelfServiceProtocol END As MDMProtocol, \r\n\t\t\t\t\tCASE WHEN MDMConsoleUseServicesSettings = 1 THEN MDMServicesPort ELSE MDMSelfServicePort END As MDMPort");
				fragmentRequestBase.Where = $"ID = '{mdmLocationId}'";
				fragmentRequestBase.Load();
				if (fragmentRequestBase.DataSet.Tables[0].Rows.Count > 0)
				{
					DataRow dataRow = fragmentRequestBase.DataSet.Tables[0].Rows[0];
					protocol = dataRow["MDMProtocol"].ParseString(string.Empty);
					port = dataRow["MDMPort"].ParseString(string.Empty);
					host = dataRow["MDMHost"].ParseString(string.Empty);
				}
			}
		}

		/// <summary>
		/// Example: asset ID abc gives the EditIncident.aspx URL with ?AssetFragmentID=abc; an
		/// empty ID leaves a bare trailing ? with no parameters.
		/// </summary>
		public string GetIncidentUrl(Guid assetId)
		{
			string url = ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");
			List<string> queryParameters = new List<string>();
			if (assetId != Guid.Empty)
			{
				queryParameters.Add($"AssetFragmentID={assetId}");
			}
			return $"{url}?{string.Join("&", queryParameters.ToArray())}";
		}
	}
}
