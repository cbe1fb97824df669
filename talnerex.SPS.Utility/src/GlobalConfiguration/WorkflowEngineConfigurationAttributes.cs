/*
 * Loads the workflow engine and Cloud Worker settings from the first row of the workflow engine
 * configuration class. The request also adds `WorkflowEngineType` from the base configuration
 * class to that same row. Each column is parsed with `ConvertHelper` and a fallback default into
 * properties that only `Reload` sets, and `IsInitialized` is set last. Two URL properties are not
 * loaded at all: they are computed by `WorkflowEngineHelper` each time they are read.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.WorkflowEngine;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	public sealed class WorkflowEngineConfigurationAttributes : BaseConfigurationAttributes
	{
		public const string WorkflowEngineConfigurationClassName = "SPSGlobalConfigurationClassWorkflowEngine";

		/// <summary>
		/// Indicator whether the Cloud Worker infrastructure is enabled.
		/// </summary>
		public bool CloudWorkerEnabled { get; private set; }

		public string CloudWorkerServerUrl { get; private set; }

		public string CloudWorkerClientKey { get; private set; }

		public string CloudWorkerClientSecret { get; private set; }

		public string CloudWorkerConnectorId { get; private set; }

		public string CloudWorkerEnterpriseId { get; private set; }

		public int CloudWorkerExecutionRing { get; private set; }

		public string AppServerUrl { get; private set; }

		public string AppServerToken { get; private set; }

		public Guid AppServerTokenUserId { get; private set; }

		/// <summary>
		/// Computed by `WorkflowEngineHelper` on every read, independently of `Reload`.
		/// </summary>
		public string CloudWorkeAccessTokenCallbackUrl => WorkflowEngineHelper.GetCloudWorkerCallbackUrl();

		/// <summary>
		/// Derived from `CloudWorkerServerUrl`, so the result depends on the last `Reload`.
		/// </summary>
		public string CloudWorkerServiceBusTokenUrl => WorkflowEngineHelper.GetCloudWorkerServiceBusTokenUrl(CloudWorkerServerUrl);

		public int WorkflowMonitoringLevel { get; private set; }

		public int ActivityLoopLimit { get; private set; }

		public int WorkflowEngineType { get; private set; }

		public int MonitoringMaxTableSize { get; private set; }

		public int MonitoringMaxVariableSize { get; private set; }

		public WorkflowEngineConfigurationAttributes() : base(WorkflowEngineConfigurationClassName)
		{
		}

		public override void Reload()
		{
			FragmentRequestList request = new FragmentRequestList();
			// All columns plus the T(...) expression, which also pulls
			// WorkflowEngineType from the base configuration class into the same row.
			request.Add(new FragmentRequestBase(WorkflowEngineConfigurationClassName, ColumnSelectOption.All | ColumnSelectOption.List, "T(SPSGlobalConfigurationClassBase).WorkflowEngineType as WorkflowEngineType"));
			var fragmentRequestList = request;
			fragmentRequestList.Load();

			// `Rows[0]` throws on an empty table, and the instance then stays uninitialized.
			DataRow row = fragmentRequestList.ListDataSet.Tables[WorkflowEngineConfigurationClassName].Rows[0];

			CloudWorkerEnabled = ConvertHelper.ParseBool(row["CloudWorkerEnabled"], false);
			// Read from the "CloudWorkerAccessUrl" column, whose name differs from the property's
			// name.
			CloudWorkerServerUrl = ConvertHelper.ParseString(row["CloudWorkerAccessUrl"], string.Empty);
			CloudWorkerClientKey = ConvertHelper.ParseString(row["CloudWorkerClientKey"], string.Empty);
			CloudWorkerClientSecret = ConvertHelper.ParseString(row["CloudWorkerClientSecret"], string.Empty);
			CloudWorkerConnectorId = ConvertHelper.ParseString(row["CloudWorkerConnectorId"], string.Empty);
			CloudWorkerEnterpriseId = ConvertHelper.ParseString(row["CloudWorkerEnterpriseId"], string.Empty);
			// Falls back to 4 when the column value cannot be parsed.
			CloudWorkerExecutionRing = ConvertHelper.ParseInt(row["CloudWorkerExecutionRing"], 4);
			AppServerUrl = ConvertHelper.ParseString(row["AppServerUrl"], string.Empty);
			AppServerToken = ConvertHelper.ParseString(row["AppServerToken"], string.Empty);
			AppServerToken = ConvertHelper.ParseString(row["AppServerToken"], string.Empty);
			AppServerTokenUserId = ConvertHelper.ParseGuid(row["AppServerTokenUserId"], Guid.Empty);
			// Read from the "MonitoringLevel" column.
			WorkflowMonitoringLevel = ConvertHelper.ParseInt(row["MonitoringLevel"], 0);
			ActivityLoopLimit = ConvertHelper.ParseInt(row["ActivityLoopLimit"], 0);
			// Available in this row only because of the `T(...)` expression added to the request.
			WorkflowEngineType = ConvertHelper.ParseInt(row["WorkflowEngineType"], 0);
			MonitoringMaxTableSize = ConvertHelper.ParseInt(row["MonitoringMaxTableSize"], 0);
			// Falls back to 2000, unlike the other monitoring values, which fall back to 0.
			MonitoringMaxVariableSize = ConvertHelper.ParseInt(row["MonitoringMaxVariableSize"], 2000);

			IsInitialized = true;
		}
	}
}
