/*
 * Runs missing-booking detection in two modes. One is a scheduled pass over every service set to
 * Automatic or Manual mode that creates the bookings it finds. The other is an on-demand check of
 * a single service that only returns what it finds. Both load service rows with GetServiceData,
 * then DetectMissingBookingsForServices builds expression settings and a
 * DemandDetectionExpressionBuilder per row and gets the results from DemandDetectionInfoCreator. A
 * detection failure is logged and that service is skipped, while a booking-creation failure is
 * logged and rethrown, which ends the pass. The Log field is shared with
 * DemandDetectionInfoCreator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataExpressions;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.BizLayer.Components.DetectDemand
{
	internal static class DetectMissingBookings
	{
		/// <summary>
		/// Shared logger; DemandDetectionInfoCreator writes its warnings here as well.
		/// </summary>
		public static readonly ILog Log = LogFactory.GetLog("MissingBookings");

		public static void AutomaticCreateMissingBooking()
		{
			// Guid.Empty selects every qualifying service instead of a single one.
			DataTable servicesTable = GetServiceData(Guid.Empty);
			DetectMissingBookingsForServices(servicesTable, true);
		}

		public static MissingBookingInfo[] ManuallyDetectMissingBookingsForService(Guid serviceId)
		{
			if (serviceId == Guid.Empty)
			{
				throw new ArgumentException($@"Service ID cannot be empty!", nameof(serviceId));
			}
			DataTable servicesTable = GetServiceData(serviceId);
			// Exactly one row is expected. Zero rows means the service is not active or waiting
			// for approval, or its mode is neither Custom nor Manual.
			if (servicesTable.Rows.Count == 1)
			{
				return DetectMissingBookingsForServices(servicesTable, false);
			}
			Log.Warning("Manual detection of missing bookings for Service ObjectId = '{0}' is skipped as it does not meet requirements", serviceId);
			return Array.Empty<MissingBookingInfo>();
		}

		private static MissingBookingInfo[] DetectMissingBookingsForServices(DataTable servicesTable, bool createBookings)
		{
			var result = new List<MissingBookingInfo>();
			foreach (DataRow serviceRow in servicesTable.Rows)
			{
				var serviceId = serviceRow.Field<Guid>("ID");
				string serviceName = serviceRow.Field<string>("Name");
				Guid provProcessID = serviceRow.Field<Guid?>("ProvisioningProcess") ?? Guid.Empty;
				// Detecting without creating is the manual path. The flag goes to the builder, and
				// the creator takes its own manual mode from the builder.
				bool manualDetection = !createBookings;
				bool detectUninstallationBookings = serviceRow.Field<int>("AutoCreateUninstallationBookings") != 0;
				// AccountingStatus and ApplyCostCenterFrom are passed to ParseInt with fallbacks
				// of 0 and 10.
				var expressionSettings = new DemandDetectionExpressionSettings
				{
					ServiceID = serviceId,
					ProvisioningProcessID = provProcessID,
					ChangeTemplateID = serviceRow.Field<Guid?>("ChangeTemplate") ?? Guid.Empty,
					GroupID = serviceRow.Field<Guid?>("ADGroup") ?? Guid.Empty,
					AsqlFilterStatement = serviceRow.Field<string>("ASQLFilterStatement"),
					AsqlInstanceStatement = serviceRow.Field<string>("ASQLInstanceStatement"),
					AsqlTargetStatement = serviceRow.Field<string>("ASQLTargetStatement"),
					AsqlBookingConsumerStatement = serviceRow.Field<string>("ASQLBookingConsumerStatement"),
					AsqlCustomPriceStatement = serviceRow.Field<string>("ASQLCustomPriceStatement"),
					AsqlCustomCommentStatement = serviceRow.Field<string>("ASQLCustomCommentStatement"),
					AccountingStatus = (BookingAccountingStatus)ConvertHelper.ParseInt(serviceRow["AccountingStatus"], 0),
					ApplyCostCenterFrom = (ServiceApplyCostCenterFrom)ConvertHelper.ParseInt(serviceRow["ApplyCostCenterFrom"], 10)
				};

				var builder = new DemandDetectionExpressionBuilder(expressionSettings, manualDetection);
				MissingBookingInfo[] resultBookings = null;

				var serviceState = (ArticleState)serviceRow.Field<int>("State");

				// With neither a custom filter nor a provisioning process there is nothing to
				// query, so the service is skipped with a warning.
				if (string.IsNullOrEmpty(expressionSettings.AsqlFilterStatement) && expressionSettings.ProvisioningProcessID == Guid.Empty)
				{
					Log.Warning("Detecting of missing bookings for Service '{0}' is impossible, as provisioning process is not defined", serviceName);
					continue;
				}

				try
				{
					var creator = new DemandDetectionInfoCreator(builder, detectUninstallationBookings);
					// SafeToArray enumerates the results inside the try, so errors raised while
					// reading rows are caught here too.
					resultBookings = SafeToArray(creator.GetMissingBookingInfos(serviceState));
				}
				catch (Exception exp)
				{
					Log.Error(builder.IsPredefinedRule
						? "Failed on missing detection booking from Provisioning Process for service (ID = '{0}')"
						: "Failed on missing detection booking from Custom Rule for service (ID = '{0}')", exp, serviceId);
				}

				// resultBookings stays null only when detection threw, so that service is skipped.
				if (resultBookings == null) continue;

				if (createBookings)
				{
					// Only a non-empty result reaches CreateMissingBookings.
					if (resultBookings.Length > 0)
					{
						Log.Info("{0} missing bookings found for Service '{1}'", resultBookings.Length, serviceName);
						LogCreatingBookings(resultBookings);
						try
						{
							ServiceBooking.CreateMissingBookings(resultBookings);
						}
						catch (Exception exp)
						{
							Log.Error($"Failed during scheduled missing booking creation for Service '{serviceName}'", exp);
							// Rethrowing ends the loop, so services after this one are not
							// processed in this run.
							throw;
						}
					}
				}
				else
				{
					// Manual results from all rows are gathered into one array.
					result.AddRange(resultBookings);
				}
			}
			return result.ToArray();
		}

		private static T[] SafeToArray<T>(IEnumerable<T> enumerable)
		{
			return enumerable != null ? enumerable.ToArray() : Array.Empty<T>();
		}

		private static void LogCreatingBookings(IEnumerable<MissingBookingInfo> resultBookings)
		{
			foreach (var bookingInfo in resultBookings)
			{
				// The names are filled only when the creator ran in manual mode, so they may be
				// null here.
				Log.Debug("Creating Booking for Recipient {0}, Service {1}, Target '{2}', Instance '{3}'", bookingInfo.RecipientName, bookingInfo.ServiceId,
					bookingInfo.TargetName, bookingInfo.InstanceName);
			}
		}

		private static DataTable GetServiceData(Guid serviceId)
		{
			// ChangeTemplate and ADGroup come from the service form. ADGroup prefers the
			// provisioning form's group and falls back to the change form's.
			string columns = $@"ID, [Expression-ObjectID] as ObjectId, Name, ProvisioningProcess, AccountingStatus, ApplyCostCenterFrom, 
									ASQLFilterStatement, ASQLInstanceStatement, ASQLTargetStatement, ASQLBookingConsumerStatement, 
									ASQLCustomCommentStatement, ASQLCustomPriceStatement, AutoCreateUninstallationBookings,
									ServiceForm.T({PortalConsts.CreateWFChangeServiceFormClassName}).InstallationChangeTemplate AS ChangeTemplate,
									COALESCE(ServiceForm.T(SVCServiceProvisioningClassBaseAssignADGroup).ADGroup, ServiceForm.T({PortalConsts.CreateWFChangeServiceFormClassName}).ADGroup) AS ADGroup,
									T(SPSCommonClassBase).State AS State";

			var sb = new StringBuilder();
			// Only services that are active or waiting for approval are loaded.
			sb.AppendFormat($"({AsqlHelper.BuildInCondition("T(SPSCommonClassBase).State", new[] { (int)ArticleState.BvActive, (int)ArticleState.BvWaitingForApproval })}) AND ");
			if (serviceId == Guid.Empty)
			{
				// The scheduled pass covers services in Automatic and Manual mode.
				sb.AppendFormat("UsageDetectionMode IN ({0}, {1})", (int)DemandDetectionType.Automatic, (int)DemandDetectionType.Manual);
			}
			else
			{
				// A single-service check accepts Custom and Manual mode, so an Automatic-only
				// service yields no row.
				sb.AppendFormat("[Expression-ObjectID] = '{0}' AND UsageDetectionMode IN ({1}, {2})", serviceId, (int)DemandDetectionType.Custom, (int)DemandDetectionType.Manual);
			}
			return FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID, columns, sb.ToString());
		}
	}
}
