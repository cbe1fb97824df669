/*
 * Starts, finishes and clears the background-process notifications of a reconciliation workflow,
 * with status texts looked up against ReconciliationWorkflowManager. Clearing reads the input
 * arguments of the newest run of the "LicenseManagement.ProcessDemands" workflow and takes the
 * Guid from its "BackgroundProcessId" argument; if that Guid can't be found, nothing is deleted.
 */
namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Text;
	using Valnonex.Resources;
	using Valnonex.ServiceRepository.Contracts;
	using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
	using talnerex.LicenseManager.BizLogic.Services;

	/// <summary>
	/// Single place to manage notifications.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class ReconciliationWorkflowNotificationHelper
	{
		public static Guid RunBackgroundProcessNotifications()
		{
			var notificationName = GetLocalized("NotificationName");

			var notificationStatus = GetLocalized("NotificationInitialStatus");

			return BackgroundProcessNotificationService.StartNotifications(
				notificationName,
				notificationStatus);
		}

		public static void FinishBackgroundProcessNotifications(Guid backgroundProcessId)
		{
			var cancelledMessage = GetLocalized("NotificationStartingErrorStatus");
			// Sets the process status to the starting-error text, passing 100 as the third
			// argument.
			BackgroundProcessNotificationService.UpdateStatus(backgroundProcessId, cancelledMessage, 100);
		}

		public static void DeletePreviousBackgroundProcessNotifications()
		{
			var lastRunningWorkflowArguments = GetLastRunningWorkflowArguments("LicenseManagement.ProcessDemands");
			if (!TryGetProcessId(lastRunningWorkflowArguments, out Guid processId))
			{
				// Nothing to delete when there was no earlier run or its arguments hold no
				// parseable id.
				return;
			}

			BackgroundProcessNotificationService.DeleteNotifications(processId);
		}

		/// <summary>
		/// TOP(1) with ORDER BY TimeStamp DESC picks the newest instance; quotes in the name are
		/// doubled, so a'b becomes a''b. A null result becomes a null string and so an empty array.
		/// </summary>
		private static WorkflowArgument[] GetLastRunningWorkflowArguments(string wfName) =>
			DeserializeArguments(DataLayerHelper.GetValue(
							@"PLSLWorkflowProcessInstanceClassBase wpi with(nolock)
						INNER JOIN PLSLXamlComponentClassBase wc with(nolock) ON wpi.Workflow = wc.CurrentVersion
						INNER JOIN PLSLComponentClassBase w with(nolock) ON w.[Expression-ObjectID] = wc.[Expression-ObjectID]",
							"TOP(1) wpi.InputArguments",
							$"w.[Name] = '{wfName?.Replace("'", "''")}' ORDER BY wpi.TimeStamp DESC")?.ToString());

		private static bool TryGetProcessId(WorkflowArgument[] workflowArguments, out Guid processId)
		{
			if (workflowArguments == null || !workflowArguments.Any())
			{
				processId = Guid.Empty;
				return false;
			}

			WorkflowArgument workflowArgument = workflowArguments.FirstOrDefault(arg => arg.Name == "BackgroundProcessId");
			// A missing argument gives TryParse null, which fails and leaves processId as
			// Guid.Empty.
			return Guid.TryParse(workflowArgument?.Value.ToString(), out processId);
		}

		private static WorkflowArgument[] DeserializeArguments(string xmlText)
		{
			if (string.IsNullOrEmpty(xmlText))
				return new WorkflowArgument[0];

			using (Stream stream = new MemoryStream())
			{
				byte[] data = Encoding.UTF8.GetBytes(xmlText);
				stream.Write(data, 0, data.Length);
				// Rewinds after writing so ReadObject reads from the start.
				stream.Position = 0;
				DataContractSerializer serializer = new DataContractSerializer(typeof(WorkflowArgument[]));
				return (WorkflowArgument[])serializer.ReadObject(stream);
			}
		}

		private static string GetLocalized(string key) =>
			GRM.GetString(typeof(ReconciliationWorkflowManager), key);
	}
}
