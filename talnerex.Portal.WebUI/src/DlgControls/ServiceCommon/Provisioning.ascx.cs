/*
 * Controls which provisioning settings can be edited, based on the service's ManagedBy code. It
 * uses 0 when the value is missing, so such services are treated as catalog-managed and nothing is
 * locked. Any other code makes the provisioning process, target type, identical-instance and
 * multiple-booking settings read-only, and each code then decides the repair and uninstallation
 * modes. These flags are set before base.OnLoad runs.
 */
using System;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.DlgControls.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	public class Provisioning : ProvisioningDialog
	{
		protected override void OnLoad(EventArgs e)
		{
			SPSArticleClassBaseProvisioningProcess.DisplayNameColumnHidden = true;
			RegisterScriptFile("/SPS/DlgControls/Portal/ServiceCommon/Provisioning.js", false);

			bool isManagedByCatalog = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 0;
			bool isManagedBySrmClStServiceItem = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 10;
			bool isManagedByPath = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 40;
			bool isManagedByPlatformServiceItem = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 20;
			bool isManagedByPlatformServiceItem2 = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 10050;
			bool isManagedByJob = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 50;
			bool isManagedByWorkFlow = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 60;

			//disable setttings
			if (!isManagedByCatalog)
			{
				SPSArticleClassBaseProvisioningProcess.ReadOnly = true;
				SPSArticleClassBaseTargetType.ReadOnly = true;
				SPSArticleClassBaseAllowIdenticalInstances.ReadOnly = true;
				SPSArticleClassBaseCreateMultipleBookings.ReadOnly = true;

				if (isManagedBySrmClStServiceItem)
				{
					// This is the only code that explicitly makes both modes editable.
					SPSArticleClassBaseRepairMode.ReadOnly = false;
					SPSArticleClassBaseUninstallationMode.ReadOnly = false;
				}
				else if (isManagedByPath)
				{
					SPSArticleClassBaseRepairMode.ReadOnly = true;
					SPSArticleClassBaseUninstallationMode.ReadOnly = true;
				}
				else if (isManagedByPlatformServiceItem || isManagedByPlatformServiceItem2)
				{
				}
				else if (isManagedByJob)
				{
					SPSArticleClassBaseRepairMode.ReadOnly = true;
				}
				else if (isManagedByWorkFlow)
				{
					SPSArticleClassBaseRepairMode.ReadOnly = true;
					// This undoes the lock applied above, so the order of these two steps matters.
					SPSArticleClassBaseCreateMultipleBookings.ReadOnly = false;
				}
				else
				{
					SPSArticleClassBaseRepairMode.ReadOnly = true;
					SPSArticleClassBaseUninstallationMode.ReadOnly = true;
				}
			}

			base.OnLoad(e);
		}

	}
}
