/*
 * First wizard page. On the wizard's first load it takes the first selected object as the service,
 * reads that service's settings in one data-layer query and copies them into CustomData, which the
 * later grid pages use to detect and display bookings. When the service does not auto-create
 * uninstallation bookings, the wizard page at position 2 is hidden.
 */
using System;
using System.Data;

using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;

namespace talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings
{
	public class FirstPage : WizardDataPageControl<DetectServiceUsageInfo>
	{
		#region Properties
		public override bool RequiresDataContext
		{
			get { return true; }
		}
		#endregion

		#region Overrides
		protected override void OnWizardLoad()
		{
			// Runs only on the first load, so returning to this page keeps CustomData and any
			// selections made later.
			if (IsWizardFirstLoad)
			{
				// With no selected object nothing is filled; ServiceObjectID stays null, and the
				// grid pages then load no bookings.
				if (UserData.SelectObjects != null && UserData.SelectObjects.ObjectIDs != null && UserData.SelectObjects.ObjectIDs.Length > 0)
				{
					FillServiceCustomData(UserData.SelectObjects.ObjectIDs[0]);

					if (!UserData.CustomData.AutoCreateUninstallationBookings)
					{
						var uninstallBookingDetectionEnabledWizardPage = Wizard.Pages.FromPosition(2);
						if (uninstallBookingDetectionEnabledWizardPage != null)
						{
							uninstallBookingDetectionEnabledWizardPage.Show = false;
						}
					}
				}
			}
		}
		#endregion

		#region Methods
		private void FillServiceCustomData(Guid serviceObjectId)
		{
			// One row is expected. The query aliases display strings to the names read below, plus
			// the raw AccountingStatus value, which is the one actually stored.
			var request = new FragmentRequestBase("SPSArticleClassBase", ColumnSelectOption.Custom, @"ID, UsageDetectionMode.DisplayString as UsageDetection, Name, ASQLFilterStatement, 
					AutoCreateUninstallationBookings,
					PaymentCycle.DisplayString as ServicePaymentCycle, PaymentMethod.DisplayString as ServicePaymentMethod, 
					COALESCE(ProvisioningProcess.T(PLSLComponentClassBase).Title, ProvisioningProcess.T(PLWEWorkflowDescriptorClassBase).Name) as ProvisioningProcessName, 
					ASQLCustomPriceStatement, AccountingStatus.DisplayString as ServiceAccounting, AccountingStatus, Amount, ArticleID")
			{
				Where = string.Format("[Expression-ObjectID] = '{0}'", serviceObjectId),
			};
			request.Load();
			// When no row matches, CustomData is left untouched.
			if (request.DataSet.Tables[0].Rows.Count > 0)
			{
				var dataRow = request.DataSet.Tables[0].Rows[0];
				UserData.CustomData.ServiceObjectID = serviceObjectId;
				UserData.CustomData.ServiceUsageDetection = dataRow["UsageDetection"].ToString();
				UserData.CustomData.ServiceName = dataRow["Name"].ToString();
				UserData.CustomData.ServiceAsqlFilterStatement = dataRow["ASQLFilterStatement"].ToString();

				UserData.CustomData.ServicePaymentCycle = dataRow["ServicePaymentCycle"].ToString();
				UserData.CustomData.ServicePaymentMethod = dataRow["ServicePaymentMethod"].ToString();
				UserData.CustomData.ServiceProvisioningName = dataRow["ProvisioningProcessName"].ToString();
				// Amount or accounting values that cannot be parsed fall back to 0.
				UserData.CustomData.ServicePrice = SPS.Utility.ConvertHelper.ParseDecimal(dataRow["Amount"], decimal.Zero);
				UserData.CustomData.ServiceArticleId = dataRow["ArticleID"].ToString();
				UserData.CustomData.ServiceASQLCustomPriceStatement = dataRow["ASQLCustomPriceStatement"].ToString();

				UserData.CustomData.ServiceAccounting = (SPS.Contracts.Portal.DataContracts.BookingAccountingStatus)SPS.Utility.ConvertHelper.ParseInt(dataRow["AccountingStatus"], 0);
				// Read as an int and treated as true when non-zero.
				UserData.CustomData.AutoCreateUninstallationBookings = dataRow.Field<int>("AutoCreateUninstallationBookings") != 0;
			}
		}
		#endregion
	}
}
