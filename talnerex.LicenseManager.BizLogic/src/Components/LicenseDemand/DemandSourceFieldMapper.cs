/*
 * Translates a demand source type into the name of the field that stores it, using a fixed table
 * for the known sources and the caller's own name for CustomField.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
	[ExcludeFromCodeCoverage]
    class DemandSourceFieldMapper
    {
		/// <summary>
		/// Dictionary with mappings of the demand source to the field name.
		/// </summary>
		internal static readonly Dictionary<LicenseDemandSource, string> SourceToFieldMapping = new Dictionary<LicenseDemandSource, string>()
		{
			{LicenseDemandSource.Inventory, "SourceInventory"},
			{LicenseDemandSource.Group, "SourceGroup"},
			{LicenseDemandSource.DemandRule, "SourceDemandRule"},
			{LicenseDemandSource.Reservation, "SourceBooking"},
			{LicenseDemandSource.Demand, "SourceDemand"},
			{LicenseDemandSource.CloudSubscriber, "SourceCloudSubscriber"},	        
        };

		/// <summary>
		/// For example, Reservation maps to SourceBooking, and CustomField returns customFieldName
		/// as given. Any other value missing from the table throws an ArgumentException that names
		/// that value.
		/// </summary>
		public static string GetSourceFieldNameByType(LicenseDemandSource sourceType, string customFieldName)
		{
			String fieldName;
			if (SourceToFieldMapping.TryGetValue(sourceType, out fieldName))
			{
				return fieldName;
			}
            else if (sourceType == LicenseDemandSource.CustomField)
            {
                return customFieldName;
            }
            else
                throw new ArgumentException("DemandSourceFieldMapper class does not contain mapping for source type '" + sourceType.ToString() + "'");
		}
    }
}
