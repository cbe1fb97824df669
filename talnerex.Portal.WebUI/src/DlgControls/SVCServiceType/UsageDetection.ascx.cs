/*
 * Chooses between default usage detection and a custom rule made of six ASQL statements on the
 * article. In PreRender, the initial radio choice comes from the provisioning workflow and from
 * whether a filter statement is stored. On postback, the chosen option is copied to
 * UseCustomDetectionRule on ew. For the default option, all six statements are cleared on the
 * object and in the boxes, and the boxes are disabled. Running in PreRender lets this logic see
 * the radio states posted back during the request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace talnerex.Portal.WebUI.DlgControls.SVCServiceType
{
	using talnerex.Portal.Common.DataContracts;
	using talnerex.Portal.WebUI.DlgControls.ServiceCommon;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.DataLayer.DataReader;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;

	public class UsageDetection : ServiceBaseUserControl
	{
		protected RadioButton rbCustomDetectionRule;
		protected RadioButton rbDefaultDetection;
		protected SpsTextBox SPSArticleClassBaseASQLFilterStatement;
		protected SpsTextBox SPSArticleClassBaseASQLInstanceStatement;
		protected SpsTextBox SPSArticleClassBaseASQLTargetStatement;
		protected SpsTextBox SPSArticleClassBaseASQLBookingConsumerStatement;
		protected SpsTextBox SPSArticleClassBaseASQLCustomCommentStatement;
		protected SpsTextBox SPSArticleClassBaseASQLCustomPriceStatement;
		protected SpsCheckBox SPSArticleClassBaseAutoCreateUninstallationBookings;
		protected SpsCheckBox SPSArticleClassBaseCoverageDetectionIgnoreUninstallationCharge;
		protected SpsCheckBox SPSArticleClassBaseNotifyServiceRecipientsUninstallation;
		protected SpsCheckBox SPSArticleClassBaseNotifyCostCenterDeciderUninstallation;

		/// <summary>
		/// Works through the HTML disabled attribute, so browsers grey out the boxes and do not
		/// post their values; enabling removes the attribute again.
		/// </summary>
		private void UpdateAsqlControls(bool enable)
		{
			if (enable)
			{
				SPSArticleClassBaseASQLFilterStatement.Attributes.Remove("disabled");
				SPSArticleClassBaseASQLInstanceStatement.Attributes.Remove("disabled");
				SPSArticleClassBaseASQLTargetStatement.Attributes.Remove("disabled");
				SPSArticleClassBaseASQLBookingConsumerStatement.Attributes.Remove("disabled");
				SPSArticleClassBaseASQLCustomCommentStatement.Attributes.Remove("disabled");
				SPSArticleClassBaseASQLCustomPriceStatement.Attributes.Remove("disabled");
			}
			else
			{
				SPSArticleClassBaseASQLFilterStatement.Attributes.Add("disabled", "disabled");
				SPSArticleClassBaseASQLInstanceStatement.Attributes.Add("disabled", "disabled");
				SPSArticleClassBaseASQLTargetStatement.Attributes.Add("disabled", "disabled");
				SPSArticleClassBaseASQLBookingConsumerStatement.Attributes.Add("disabled", "disabled");
				SPSArticleClassBaseASQLCustomCommentStatement.Attributes.Add("disabled", "disabled");
				SPSArticleClassBaseASQLCustomPriceStatement.Attributes.Add("disabled", "disabled");
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// List of provisioning methods which are disabled usage detection by default.
			var disableDetectionForWorkflows = new System.Collections.Generic.List<Guid>
			{
				PortalConsts.ProvisioningWorkflow_InstallSoftwareSCCM,
				PortalConsts.ProvisioningWorkflow_InstallSoftwareEnteo,
				PortalConsts.ProvisioningWorkflow_InstallSoftwareEmpirum,
				PortalConsts.ProvisioningWorkflow_InstallSoftwareAltiris,
				PortalConsts.ProvisioningWorkflow_InstallSoftwareEM,
				PortalConsts.ProvisioningWorkflow_AssignAsset,
				PortalConsts.ProvisioningWorkflow_AssignADGroup,
				PortalConsts.ProvisioningWorkflow_MDMEnrollment,
			};

			var enableDetectionForWorkflows = new System.Collections.Generic.List<Guid>
			{
				PortalConsts.ProvisioningWorkflow_AssignAssetNewCommonId,
				PortalConsts.ProvisioningWorkflow_AirWatchEnrollment,
			};

			// Find provisioning method.

			var workflow = ConvertHelper.ParseGuid(this.DataObject[PortalConsts.ClassNameSPSArticleClassBase]["ProvisioningProcess"], Guid.Empty);
			// The first list is matched against the workflow's descriptor class ID, the second
			// against the workflow ID itself. Guid.Empty is excluded before either lookup, so it
			// matches neither list.
			var provisioningMethod = PortalConsts.GetWorkflowDescriptorClassId(workflow);

			// Find provisioning method state.
			// Catalog_WorkflowInstall case requires checking of ProvisioningProcess field.
			var isRuleInDisabledDetection = (provisioningMethod != Guid.Empty && disableDetectionForWorkflows.Contains(provisioningMethod))
										|| (workflow != Guid.Empty && enableDetectionForWorkflows.Contains(workflow));

			// Define which option is set to a new value based provisioning method.
			bool isRuleSet = !isRuleInDisabledDetection;

			// Load a saved state and set a value to the items.
			if (!this.IsPostBack || (!this.rbCustomDetectionRule.Checked && !this.rbDefaultDetection.Checked))
			{
				// Always set a saved property value
				var articleClass = this.DataObject[PortalConsts.ClassNameSPSArticleClassBase];

				// Example: a workflow whose descriptor class is ProvisioningWorkflow_AssignAsset
				// starts on default detection, but if ASQLFilterStatement holds text, the custom
				// option wins. Only the filter statement decides this; the other five are not
				// checked. This block runs on the first request and on any postback where neither
				// option is checked.
				if (!string.IsNullOrEmpty(ConvertHelper.ParseString(articleClass["ASQLFilterStatement"])))
				{
					// If ASQLFilterStatement is set to a value define it as a custom rule.
					isRuleSet = true;
				}

				// Setting both leaves exactly one option checked.
				this.rbCustomDetectionRule.Checked = isRuleSet;
				this.rbDefaultDetection.Checked = !isRuleSet;
			}

			// Saving changes after changing an option.
			if (this.IsPostBack)
			{
				// Cache the value to property.
				this.ew.UseCustomDetectionRule = this.rbCustomDetectionRule.Checked;

				// Choosing default detection clears all six statements on the data object as well
				// as in the text boxes. That way a stored filter statement no longer forces the
				// custom option the next time the choice is derived.
				if (!this.rbCustomDetectionRule.Checked)
				{
				    // Always any reset property value if you want to reset its value on the dialog.
				    var articleClass = this.DataObject[PortalConsts.ClassNameSPSArticleClassBase];
				    articleClass["ASQLInstanceStatement"] = null;
				    articleClass["ASQLTargetStatement"] = null;
				    articleClass["ASQLFilterStatement"] = null;
				    articleClass["ASQLBookingConsumerStatement"] = null;
				    articleClass["ASQLCustomCommentStatement"] = null;
				    articleClass["ASQLCustomPriceStatement"] = null;

				    // Reset ASQL controls.
				    this.SPSArticleClassBaseASQLFilterStatement.Text = string.Empty;
				    this.SPSArticleClassBaseASQLInstanceStatement.Text = string.Empty;
				    this.SPSArticleClassBaseASQLTargetStatement.Text = string.Empty;
				    this.SPSArticleClassBaseASQLBookingConsumerStatement.Text = string.Empty;
				    this.SPSArticleClassBaseASQLCustomCommentStatement.Text = string.Empty;
				    this.SPSArticleClassBaseASQLCustomPriceStatement.Text = string.Empty;

					this.UpdateAsqlControls(false);
				}
				else
				{
					// With the custom rule the boxes are enabled so their statements can be edited
					// and posted. On the first request neither branch runs, so the disabled
					// attribute is not changed then.
					this.UpdateAsqlControls(true);
				}
			}
		}
	}
}
