/*
 * Finds demand for one service that has no booking yet, and existing bookings that are no longer
 * backed by demand, and turns each query row into a MissingBookingInfo. GetMissingBookingInfos
 * runs the builder's missing-booking expression only for an active service, and runs the
 * obsolete-booking expression when uninstallation detection is on; the two result sets are then
 * joined. Each row must carry a recipient, a service and a cost center, or it is logged and
 * dropped. Prices come from the existing booking, from a custom-price column, or from the service
 * catalog portfolio, whose lookups are cached for the length of one GetMissingBookingInfos call.
 * Manual mode caps each query at 1000 rows and adds display names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.Portal.Common.DataExpressions;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components.DetectDemand
{
	internal class DemandDetectionInfoCreator
	{
		/// <summary>
		/// Row limit for each detection query. It applies only in manual mode, so a manual check
		/// returns at most 1000 rows per expression, while an automatic run reads every row.
		/// </summary>
		private const int _batchSize = 1000;
		private readonly ILog _log;
		private readonly DemandDetectionExpressionBuilder _builder;
		private readonly DemandDetectionExpressionSettings _settings;
		private readonly bool _detectUninstallationBookings;
		private readonly bool _isManual;
		private readonly IServiceCatalogPortfolio _portfolio;
		/// <summary>
		/// Catalog details keyed by service ID only. A hit is re-priced for the current recipient
		/// instead of being reloaded.
		/// </summary>
		private Dictionary<Guid, ServiceInfoDetail> _servicesDetailsCache;

		public DemandDetectionInfoCreator(DemandDetectionExpressionBuilder builder, bool detectUninstallationBookings)
		{
			_log = DetectMissingBookings.Log;
			_builder = builder ?? throw new ArgumentNullException(nameof(builder));
			_settings = builder.Settings;
			_detectUninstallationBookings = detectUninstallationBookings;
			// Manual mode follows the builder's display-string setting. It decides both the row
			// limit and whether name columns are read.
			_isManual = builder.WithDisplayStrings;
			_portfolio = DependencyResolver.ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>();
			_servicesDetailsCache = new Dictionary<Guid, ServiceInfoDetail>();
		}

		public IEnumerable<MissingBookingInfo> GetMissingBookingInfos(ArticleState serviceState)
		{
			// Starts each run with an empty cache, so details loaded by an earlier call are never
			// reused.
			ResetServiceDetailsCache();
			var result = Enumerable.Empty<MissingBookingInfo>();

			// Missing bookings are looked for only when the service is BvActive. A service in any
			// other state can yield only uninstallation entries.
			if (serviceState == ArticleState.BvActive)
			{
				var onlyMissingExpr = _builder.GetDetectionExpression();
				result = GetMissingBookingsFromFragmentRequestReports(onlyMissingExpr, false);
			}
			if (_detectUninstallationBookings)
			{
				var obsoleteExpr = _builder.GetDetectionExpression(true);
				IEnumerable<MissingBookingInfo> uninstallations = GetMissingBookingsFromFragmentRequestReports(obsoleteExpr, true);
				// Both inputs are already built sets, so this only joins them. An entry found by
				// both queries is not removed.
				return result.Concat(uninstallations);
			}

			return result;
		}

		private IEnumerable<MissingBookingInfo> GetMissingBookingsFromFragmentRequestReports(DemandDetectionExpression expr, bool isUninstallBookings)
		{
			// getAll is the inverse of manual mode, so only automatic runs load the full table.
			DataRowCollection rows = GetFragmentRequestReportTable(expr, !_isManual).Rows;
			if (rows.Count == 0)
			{
				return Enumerable.Empty<MissingBookingInfo>();
			}

			// The comparer drops rows that repeat the same booking. Uninstall entries match by
			// BookingID, missing entries by Id.
			var result = new HashSet<MissingBookingInfo>(new MissingBookingEqualityComparer(isUninstallBookings));
			foreach (DataRow row in rows)
			{
				// A null result marks a row that lacks a recipient, service or cost center; it is
				// left out.
				MissingBookingInfo info = CreateMissingBookingInfo(row, isUninstallBookings);
				if (info != null)
				{
					result.Add(info);
				}
			}

			return result;
		}

		private static DataTable GetFragmentRequestReportTable(DemandDetectionExpression expr, bool getAll)
		{
			// Security columns and the type helper column are suppressed, so the table holds only
			// the expression's own columns.
			var report = new FragmentRequestReport(expr.ClassID, expr.Columns)
			{
				SuppressSecurityColumns = true,
				SuppressTypeIDHelperColumn = true,
				Where = expr.Where,
				ColumnSelectOption = ColumnSelectOption.NoSecurityNoRefFieldNoSortOption
			};

			if (!getAll)
			{
				report.TopClause = _batchSize;
			}

			report.Load();
			return report.DataSet.Tables[0];
		}

		private void ResetServiceDetailsCache()
		{
			_servicesDetailsCache = new Dictionary<Guid, ServiceInfoDetail>();
		}

		/// <summary>
		/// The first request for a service loads its details for this recipient and stores them.
		/// Later requests for the same service return that same object, re-priced with the catalog
		/// IDs of the new recipient.
		/// </summary>
		private ServiceInfoDetail GetServiceDetails(Guid serviceId, Guid recipientId)
		{
			ServiceInfoDetail result;

			var request = new Valnonex.ServiceCatalog.Contracts.DataContracts.ServiceRequestInfo
			{
				ServiceId = serviceId,
				UserIDs = new[] { recipientId },
				SkipLoadingExclusiveServices = true,
				SkipLoadingRates = true,
				SkipLoadingRequiredServices = true,
				SkipLoadingRelatedRequiredServices = true,
				LoadAvailableUnits = false,
				IncludeHidden = true,
			};

			// The recipient is not part of the cache key, which is why a hit needs
			// AdjustServicePrices.
			if (_servicesDetailsCache.TryGetValue(request.ServiceId, out ServiceInfoDetail cachedService))
			{
				// Adjust prices of cached services details
				result = cachedService;
				_portfolio.AdjustServicePrices(result, _portfolio.GetUserCatalogIDs(request.UserIDs));
			}
			else
			{
				result = _portfolio.GetServiceDetails(request);
				_servicesDetailsCache.Add(request.ServiceId, result);
			}

			return result;
		}

		private MissingBookingInfo CreateMissingBookingInfo(DataRow row, bool isUninstallation)
		{
			var statement = _settings.AsqlCustomPriceStatement;
			var accountingStatus = _settings.AccountingStatus;
			bool isCustomPrice = !string.IsNullOrEmpty(statement);

			var consumerId = GetValueIfExists<Guid>(row, "Consumer");
			var serviceId = GetValueIfExists<Guid>(row, "Service");
			var costCenterId = GetValueIfExists<Guid>(row, "CostCenter");

			// Used only in the warnings below, e.g. "Obsolete (<booking id>)" or "Missing".
			string bookingType = isUninstallation
									? $"Obsolete ({GetValueIfExists<Guid>(row, "BookingID")})"
									: "Missing";

			// GetValueIfExists returns Guid.Empty for a missing or DBNull column, so these checks
			// also catch columns the query did not return.
			if (consumerId == Guid.Empty)
			{
				_log.Warning($"{bookingType} booking has empty Recipient! Skipping.");
				return null;
			}
			if (serviceId == Guid.Empty)
			{
				_log.Warning($"{bookingType} booking has empty Service! Skipping.");
				return null;
			}
			if (costCenterId == Guid.Empty)
			{
				_log.Warning($"{bookingType} booking has empty CostCenter! Skipping.");
				return null;
			}

			// Each info gets a new SQL-sequential GUID as its identity.
			var bookingInfo = new MissingBookingInfo(SequentialGuid.NewSqlGuid())
			{
				IsUninstallation = isUninstallation,
				AccountingStatus = accountingStatus,
				RecipientId = consumerId,
				ServiceId = serviceId,
				CostCenterId = costCenterId,
				TargetId = GetValueIfExists<Guid>(row, "Target"),
				InstanceId = GetValueIfExists<Guid>(row, "Instance"),
				Comment = GetValueIfExists<string>(row, "CustomComment")
			};

			string serviceCatalogName = null;
			// An obsolete booking already exists, so its catalog, amount, currency and payment
			// data are copied from the row.
			if (isUninstallation)
			{
				serviceCatalogName = GetValueIfExists<string>(row, "CatalogName");
				bookingInfo.BookingID = GetValueIfExists<Guid>(row, "BookingID");
				bookingInfo.CatalogID = GetValueIfExists<Guid>(row, "Catalog");
				bookingInfo.PaymentAmount = GetValueIfExists<decimal>(row, "PaymentAmount");
				bookingInfo.CatalogCurrencyCode = GetValueIfExists<string>(row, "CurrencyCode");
				bookingInfo.ServicePaymentMethod = GetValueIfExists<string>(row, "PaymentMethod");
				bookingInfo.ServicePaymentCycle = GetValueIfExists<string>(row, "PaymentCycle");
			}
			else
			{
				// A custom-price statement takes priority over catalog pricing. The amount is read
				// straight from the CustomPrice column, and the currency is the global default.
				if (isCustomPrice)
				{
					bookingInfo.CustomPrice = true;
					bookingInfo.PaymentAmount = ConvertHelper.ParseDecimal(row["CustomPrice"]);
					bookingInfo.CatalogCurrencyCode = GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
				}
				else
				{
					// If no details come back, the catalog and price fields keep their default
					// values.
					var detailsResult = GetServiceDetails(bookingInfo.ServiceId, bookingInfo.RecipientId);
					if (detailsResult != null)
					{
						serviceCatalogName = detailsResult.Catalog?.Name;
						bookingInfo.CatalogID = detailsResult.Catalog?.Id ?? Guid.Empty;
						bookingInfo.PaymentAmount = detailsResult.Price;
						bookingInfo.CatalogCurrencyCode = detailsResult.Catalog?.CurrencyCode;
						bookingInfo.ServicePaymentMethod = detailsResult.PaymentMethodDisplayString;
						bookingInfo.ServicePaymentCycle = detailsResult.PaymentCycleDisplayString;
					}
				}
			}

			if (_isManual)
			{
				// Read with Field rather than GetValueIfExists, so a manual-mode query must return
				// an InstanceTypeID column.
				Guid? instanceType = row.Field<Guid?>("InstanceTypeID");
				string instanceTypeName = instanceType.HasValue ? SPSDataEngineSchemaReader.TypeGetCultureInfo(instanceType.Value) : null;
				string instanceName = GetValueIfExists<string>(row, "InstanceName");

				bookingInfo.RecipientName = GetValueIfExists<string>(row, "ConsumerName");
				bookingInfo.TargetName = GetValueIfExists<string>(row, "TargetName");
				// Joins type and instance name, e.g. "Computer" and "PC01" give "Computer: PC01".
				// Without an instance name the field is null, even when a type is known.
				bookingInfo.InstanceName = !string.IsNullOrEmpty(instanceName) ? instanceTypeName + ": " + instanceName : null;
				bookingInfo.CostCenterName = GetValueIfExists<string>(row, "CostCenterName");
				if (serviceCatalogName != null)
				{
					bookingInfo.CatalogName = serviceCatalogName;
				}
			}

			return bookingInfo;
		}

		/// <summary>
		/// Returns default(T) when the column is absent or DBNull. The cast unboxes directly, so
		/// the column's stored type must match T.
		/// </summary>
		private static T GetValueIfExists<T>(DataRow row, string column)
		{
			return row.Table.Columns.Contains(column) && !row.IsNull(column) ? (T)row[column] : default(T);
		}

		private sealed class MissingBookingEqualityComparer : IEqualityComparer<MissingBookingInfo>
		{
			private bool _isUninstallation;
			public MissingBookingEqualityComparer(bool isUninstallation)
			{
				_isUninstallation = isUninstallation;
			}

			public bool Equals(MissingBookingInfo x, MissingBookingInfo y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				// An empty key never matches, even when the other item's key is empty too. Two
				// such items are equal only if they are the same reference.
				return _isUninstallation
					? !x.BookingID.Equals(Guid.Empty) && x.BookingID.Equals(y.BookingID)
					: !x.Id.Equals(Guid.Empty) && x.Id.Equals(y.Id);
			}

			public int GetHashCode(MissingBookingInfo obj)
			{
				// We do not compare ServiceId as it always contained within provisioning process
				Guid target = obj.InstanceId.Equals(Guid.Empty) ? obj.TargetId : obj.InstanceId;

				int personHashCode = obj.RecipientId.GetHashCode();
				int targetHashCode = target.GetHashCode();

				return Combine(personHashCode, targetHashCode);
			}

			private static int Combine(int h1, int h2)
			{
				// Computes h1 * 33 XOR h2. For example, h1 = 1 and h2 = 2 give (32 + 1) ^ 2 = 35.
				return ((h1 << 5) + h1) ^ h2;
			}
		}
	}
}
