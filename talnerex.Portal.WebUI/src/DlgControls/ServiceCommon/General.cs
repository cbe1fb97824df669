/*
 * Configures the General control of service dialogs. On a first load with Copy=1, it copies data
 * from the first object selected in the task context. It also restricts the approval-process
 * picker to two kinds of workflow entries, shows the classification table only for the service
 * type, and syncs the State dropdown whenever data is loaded.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	/// <summary>
	/// Summary description for General.
	/// </summary>
	public class General : ServiceBaseUserControl
	{
		protected SpsTextBoxLink SPSArticleClassBaseApprovalProcess1;
		protected SpsMultiTextBoxLink SPSArticleClassBaseSLAs;
		protected SpsDropDown SPSCommonClassBaseState;
		protected HtmlTable cc_SPSArticleClassBaseServiceClassification;

		protected override void OnInit(EventArgs e)
		{
			Container.DataObjectChanged += ContainerDataObjectChanged;
			
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (!IsPostBack)
			{
				string isCopy = Request.QueryString["Copy"];

				// The ordinal comparison means only the exact string "1" triggers copying, and a
				// missing parameter compares as not equal.
				if (String.CompareOrdinal(isCopy, "1") == 0)
				{
					PreFillFromService();
				}
			}

			SPSArticleClassBaseApprovalProcess1.EnableCreateNewObject = false;

			var whereClause = new List<string>
			{
				String.Format("(T(PLWEWorkflowDescriptorClassBase).Context = '{0}' AND T(SPSCommonClassBase).State = '10102')", (int)Valnonex.ServiceRepository.Contracts.DataContracts.XamlComponentIntegrationContext.ServiceApproval)
				, String.Format("(T(PLSLComponentClassBase).Type = {0} AND T(PLSLXamlComponentClassBase).IntegrationContext = '{1}' AND T(SPSCommonClassBase).State = '10102')", (int)ManagableComponentType.Workflow, (int)Valnonex.ServiceRepository.Contracts.DataContracts.XamlComponentIntegrationContext.ServiceApproval)
			};
			SPSArticleClassBaseApprovalProcess1.DisplayNameColumnHidden = true;
			// The two conditions are joined with OR, so an entry qualifies through either the
			// workflow-descriptor context test or the component-type test, and each test also
			// requires State '10102'.
			SPSArticleClassBaseApprovalProcess1.WhereClause = String.Join(" OR ", whereClause.ToArray());

			// only visible for service
			cc_SPSArticleClassBaseServiceClassification.Visible = DataObject.TypeID == PortalConsts.ServiceTypeID;

			base.OnLoad(e);
		}

		private void ContainerDataObjectChanged(object sender, DataObjectChangedEventArgs e)
		{
			if (ControlEvent.DataLoaded != e.ControlEvent && ControlEvent.DataLoadedForEffectiveEdit != e.ControlEvent)
			{
				return;
			}

			int state = ConvertHelper.ParseInt(DataObject["SPSCommonClassBase"]["State"], 0);
			// State parses with 0 as the fallback. The dropdown is set only when it has an item
			// with that exact value; otherwise its current selection stays.
			if (SPSCommonClassBaseState.Items.FindByValue(state.ToString()) != null)
			{
				SPSCommonClassBaseState.SelectedValue = state.ToString();
			}
		}

		private void PreFillFromService()
		{
			Guid containerID = ConvertHelper.ParseGuid(Request.QueryString[TaskManager.DataContextField], Guid.Empty);
			if (containerID == Guid.Empty)
			{
				return;
			}

			var context = (GenericContext)TaskManager.Instance.GetContext(containerID);
			if (context == null)
			{
				return;
			}

			// Any missing piece (no context ID, no context, or an empty selection) ends silently,
			// and with several selected objects only the first is duplicated into DataObject.
			Guid[] selectedObjects = context.SelectedObjects;
			if (selectedObjects.Length == 0)
			{
				return;
			}

			Portal.Common.Utility.ServiceHelper.DuplicateServiceItem(DataObject, selectedObjects[0]);
		}
	}
}
