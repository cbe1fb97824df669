/*
 * Assembles the computer detail view from child controls by loading one computer record and
 * handing the same row to every child. The overrides describe the query for the
 * DataBoundUserControl base: the computer class id, an extra column list, a filter on ComputerID
 * and a select-list-only option. BindData receives the result, passes the first row to the
 * children and sets up the incident button from the row's AssetID. At prerender, InitButtons ranks
 * the back and incident buttons before the base prerender runs.
 */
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

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	public class ComputerInfo : DataBoundUserControl
	{
        /// <summary>
        /// View state key under which ComputerID survives postbacks.
        /// </summary>
        private string _computerIdViewStateKey = "ComputerID";

		protected HtmlTable MainTable;
		protected Panel ComputerGeneralInfoPanel;
		protected ComputerGeneralInfo GeneralInfoControl;
		protected ComputerOrganizationalInfo OrganizationalInfoControl;
		protected ComputerNetworkInfo ComputerNetworkInfoControl;
		protected ComputerHardwareSpecification ComputerHardwareSpecificationControl;
		protected ComputerInstalledApplications ComputerInstalledApplicationsControl;
		protected HtmlTableCell ButtonsContainerCell;
		protected PortalButton ButtonIncident;
		protected PortalButton BackButtonControl;

		public override HtmlTable MainTableControl
		{
			get { return MainTable; }
		}

		public override Control ButtonsContainer
		{
			get { return ButtonsContainerCell; }
		}

		public override PortalButton BackButton
		{
			get { return BackButtonControl; }
		}

        public Guid ComputerID
        {
            // Returns Guid.Empty when no Guid is stored, including before the first assignment.
            get { return ViewState[_computerIdViewStateKey] is Guid ? (Guid)(ViewState[_computerIdViewStateKey]) : Guid.Empty; }
            set { ViewState[_computerIdViewStateKey] = value; }
        }

        protected override Guid ObjectClassId
        {
            get { return PortalConsts.ComputerClassBaseID; }
        }

        /// <summary>
        /// Each referenced object's display column is built by inserting that class's
        /// DisplayExpression into the matching indexer placeholder, {0} through {6}, in argument
        /// order. The aliases become the column names of the row handed to the children. AssetID is
        /// read back in BindData for the incident link.
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            return string.Format(@"T(SPSAssetClassBase).SKU.Image as ImageName,T(SPSAssetClassBase).SKU.Model as Model, T(SPSAssetClassBase).SKU.Manufacturer.Name as Manufacturer,
					T(SPSAssetClassBase).SKU.Type.DisplayString as TypeString, T(SPSCommonClassBase).State.DisplayString as StateString,
					T(SPSAssetClassBase).SerialNumber as SerialNumber, T(SPSAssetClassBase).InventoryNumber as InventoryNumber,
					T(SPSInventoryClassBase).LastScanDate as LastScanned, 
					T(SPSAssetClassBase).Workplace[{0}] as Workplace,
					T(SpsCommonClassBase).OU[{1}] as OrgUnit,
					T(SPSCommonClassBase).CostCenter[{2}] as CostCenter,
					T(SPSCommonClassBase).Location[{3}] as Location,
					T(SPSComputerClassOS)[{4}] as OperatingSystemName,
					T(SPSAssetClassBase).AssignedUser[{5}] as PrincipalUser,
					Name as ComputerName, IPAddress, IPSubnetMask as SubnetMask,
					IPGateway as StandardGateway, DNSServerList as DNSServer,
					T(SPSComputerClassAD).Domain[{6}] as Domain,
					Processor, ProcessorClock as CPUClockRate, AmountProcessorCores as CPUCores,
					ProcessorCount as CPUSockets, ProcessorType as CPUType, Memory as MainMemory,
					MBPCISlots as PCISlots, MBISASlots as ISASlots, MBPCIXSlots as PCIXSlots,
					MBPCIExpressSlots as PCIExpressSlots, MBCardBusSlots as PCCardSlots,
					USBPortCount as USBPorts, ParPortCount as ParallelPorts, SerialPortCount as SerialPorts, 
					[Expression-ObjectID], T(SPSAssetClassBase).ID as AssetID",
                SPSDataEngineSchemaReader.ClassGetMetaInfo("ASMWorkplaceClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSComputerClassOS", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression"),
                SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSADDomainClassBase", "DisplayExpression"));
        }

        protected override string GetWhereExpression()
        {
            // An unset ComputerID filters on Guid.Empty.
            return string.Format("[Expression-ObjectID] = '{0}'", ComputerID);
        }

        protected override void BindData(DataTable data)
        {
            // Only the first row is used. A null or empty result leaves the children without data
            // and the incident button in its markup state.
            if (data != null && data.Rows.Count > 0)
            {
                DataRow row = data.Rows[0];
                GeneralInfoControl.Data = row;
                OrganizationalInfoControl.Data = row;
                ComputerNetworkInfoControl.Data = row;
                ComputerHardwareSpecificationControl.Data = row;
                ComputerInstalledApplicationsControl.Data = row;
                // The incident button is shown only when the certificate check passes. Its link is
                // set either way.
                ButtonIncident.Visible = talnerex.Portal.UI.Components.CertificateValidator.IsSvmCertificateValid();
                ButtonIncident.NavigateUrl = GetIncidentUrl(DataHelper.GetRowValue<Guid>(row, "AssetID"));
            }
        }

		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			// The option is set before the base call, so base initialization runs with it already
			// in place.
			selectParams.ColumnSelectionOption = ColumnSelectOption.SelectListOnly;
			base.InitSelectParams(selectParams);
		}

        protected override void OnPreRender(EventArgs e)
        {
            // Button ranking happens before the base prerender runs.
            InitButtons();
            base.OnPreRender(e);
        }

        private void InitButtons()
        {
            // Back gets 1 and incident gets 2. The helper colors whichever one it ranks highest.
            Dictionary<PortalButton, int> prioritiesDictionary = new Dictionary<PortalButton, int>();
            prioritiesDictionary.Add(BackButtonControl, 1);
            prioritiesDictionary.Add(ButtonIncident, 2);
            ButtonsHelper.ColorButtonWithHighestPriority(prioritiesDictionary);
        }

        /// <summary>
        /// ResolveUrl makes the app-relative path usable in a link. Example: an empty assetId gives
        /// ".../EditIncident.aspx?", and any other id gives
        /// ".../EditIncident.aspx?AssetFragmentID=" followed by the Guid.
        /// </summary>
        public string GetIncidentUrl(Guid assetId)
        {
            string incidentUrl = ResolveUrl("~/Portal/Pages/Support/EditIncident.aspx");
            List<string> incidentParams = new List<string>();
            if (assetId != Guid.Empty)
            {
                incidentParams.Add(string.Format("AssetFragmentID={0}", assetId));
            }
            incidentUrl = string.Format("{0}?{1}", incidentUrl, string.Join("&", incidentParams.ToArray()));

            return incidentUrl;
        }
	}
}
