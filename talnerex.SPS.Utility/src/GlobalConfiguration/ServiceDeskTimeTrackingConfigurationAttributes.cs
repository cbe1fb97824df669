using System;
using System.Data;
using System.Linq;
using Valnonex.Common;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	/// <summary>
	/// Reads time tracking specific rules from the global configuration.
	/// </summary>
	public sealed class ServiceDeskTimeTrackingConfigurationAttributes : BaseConfigurationAttributes
	{
		/// <summary>
		/// Name of the configuration class and table that this options type reads.
		/// </summary>
		private const string TableName = "SPSGlobalConfigurationClassTimeTracking";
		public ServiceDeskTimeTrackingConfigurationAttributes() : base(TableName)
		{
		}

		/// <summary>
		/// Configuration mode for auto time tracking. <see cref="TimeTrackingConfigurationMode"/>
		/// </summary>
		public int Mode { get; private set; }

		/// <summary>
		/// Consider service time profiles in time tracking for SLA-Deadline.
		/// </summary>
		public bool ConsiderServiceTimeProfilesInTimeTracking { get; private set; }

		/// <summary>
		/// Combine same activity type time frame.
		/// </summary>
		public int CombineSameActivityTypeTimeFrame { get; private set; }

		/// <summary>
		/// Combine if same activity type.
		/// </summary>
		public bool CombineSameActivityType { get; private set; }

		/// <summary>
		/// Combine if different activity type.
		/// </summary>
		public bool CombineDifferentActivityTypes { get; private set; }

		/// <summary>
		/// Enables time tracking for multi-objects.
		/// </summary>
		public bool EnableAutoTimeTrackingForMultiObjects { get; private set; }

		/// <summary>
		/// Returns a list of CI-Types that are defined as supported objects for the time tracking feature.
		/// </summary>
		public string SupportedActivityCiTypes { get; private set; }

		/// <summary>
		/// Threshold in minutes to use when combining activities.
		/// </summary>
		public int TimeTrackingThreshold { get; private set; }

		/// <summary>
		/// Activity type reference for incoming tickets. 
		/// </summary>
		public int? LogIncomingTicketsActivityType { get; private set; }

		/// <summary>
		/// Activity type reference for assigned tickets. 
		/// </summary>
		public int? AssignTicketsActivityType { get; private set; }

		/// <summary>
		/// Activity type reference for read ticket details.
		/// </summary>
		public int? ReadingTicketDetailsActivityType { get; private set; }
		public int? IdentifyResolutionsActivityType { get; private set; }
		public int? CreatingTasksActivityType { get; private set; }
		public int? TicketsClosureActivityType { get; private set; }

		/// <summary>
		/// Id's of roles that are enabled for time tracking.
		/// </summary>
		public Guid[] EnabledForRoles { get; private set; }

		/// <summary>
		/// Id's of persons that are disabled for time tracking.
		/// </summary>
		public Guid[] DisabledForUsers { get; private set; }

		/// <summary>
		/// Reload the time tracking configuration instance.
		/// </summary>
		public override void Reload()
		{
			// Only the listed columns are fetched. The two combine expressions concatenate related
			// IDs into one comma-separated string, with a trailing comma.
			var result = LoadDataTable(request =>
			{
				request.AdditionalColumns = @"
				Mode, 
				ConsiderServiceTimeProfilesInTimeTracking,
				EnableAutoTimeTrackingForMultiObjects,
				SupportedActivityCiTypes,
				TimeTrackingThreshold,
				LogIncomingTicketsActivityType,
				AssignTicketsActivityType,
				ReadingTicketDetailsActivityType,
				CombineSameActivityType,
				CombineDifferentActivityTypes,
				CombineSameActivityTypeTimeFrame,
				IdentifyResolutionsActivityType,
				CreatingTasksActivityType,
				TicketsClosureActivityType,
				combine(SPSGlobalConfigurationClassTimeTracking as c, cast(c.EnableForRoles.ID, string) + ',', 1 = 1) as EnabledForRoles, 
				combine(SPSGlobalConfigurationClassTimeTracking as c, cast(c.DisabledForPersons.ID, string) + ',', 1 = 1) as DisabledForUsers";
				request.ColumnSelectOption = ColumnSelectOption.AdditionalFieldsOnly;
			});

            // When there is no row, every property keeps its previous or default value and
            // IsInitialized is not set.
            if (result == null || result.Rows.Count <= 0)
            {
                return;
            }

            var row = result.Rows[0];

            Mode = row.GetInt32("Mode", 0).Value;
            // Both flags default to true when the column is missing or null, unlike the combine
            // flags below, which default to false.
            ConsiderServiceTimeProfilesInTimeTracking = row.GetBoolean("ConsiderServiceTimeProfilesInTimeTracking", true).Value;
            EnableAutoTimeTrackingForMultiObjects = row.GetBoolean("EnableAutoTimeTrackingForMultiObjects", true).Value;
            SupportedActivityCiTypes = row.GetString("SupportedActivityCiTypes", string.Empty).Value;
            TimeTrackingThreshold = row.GetInt32("TimeTrackingThreshold", 0).Value;
            // A null column gives null here, not 0, so "no activity type" stays distinct from ID
            // 0.
            LogIncomingTicketsActivityType = GetNullableInt32(row, "LogIncomingTicketsActivityType");
            AssignTicketsActivityType = GetNullableInt32(row, "AssignTicketsActivityType");
            ReadingTicketDetailsActivityType = GetNullableInt32(row, "ReadingTicketDetailsActivityType");
            IdentifyResolutionsActivityType = GetNullableInt32(row, "IdentifyResolutionsActivityType");
            CreatingTasksActivityType = GetNullableInt32(row, "CreatingTasksActivityType");
            TicketsClosureActivityType = GetNullableInt32(row, "TicketsClosureActivityType");

            // Splitting "a,b," gives a trailing empty entry, which the filter drops. An empty
            // string gives an empty array. Any entry that is not a valid Guid throws a
            // FormatException.
            EnabledForRoles = Valnonex.Common.DataRowExtensions.GetString(row, "EnabledForRoles", string.Empty).Value.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => new Guid(s)).ToArray();
            DisabledForUsers = Valnonex.Common.DataRowExtensions.GetString(row, "DisabledForUsers", string.Empty).Value.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => new Guid(s)).ToArray();

            CombineSameActivityType = row.GetBoolean("CombineSameActivityType", false).Value;
            CombineDifferentActivityTypes = row.GetBoolean("CombineDifferentActivityTypes", false).Value;
            CombineSameActivityTypeTimeFrame = row.GetInt32("CombineSameActivityTypeTimeFrame", 0).Value;

            IsInitialized = true;
		}

		/// <summary>
		/// Convert database row entry into a nullable integer value.
		/// </summary>
		internal static int? GetNullableInt32(DataRow dataRow, string columnName)
		{
			// IsNull throws if the column is absent from the row. A column that is present but
			// null gives null.
			return dataRow.IsNull(columnName) ? null : (int?)Valnonex.Common.DataRowExtensions.GetInt32(dataRow, columnName, 0).Value;
		}
	}
}
