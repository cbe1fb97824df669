using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Valnonex.Common;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Represents Ownership link infromation for any object
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ObjectOwnership
    {
        #region Constructors
        /// <summary>
        /// Arrays stay null here, and IsEmpty treats null like an empty array.
        /// </summary>
        public ObjectOwnership()
        {
        }

        /// <summary>
        /// Each dimension gets exactly one id, even if that id is Guid.Empty.
        /// </summary>
        public ObjectOwnership(Guid location, Guid ou, Guid costCenter)
        {
            Locations = new[] { location };
            OrgUnits = new[] { ou };
            CostCenters = new[] { costCenter };
        }
        #endregion

        /// <summary>
        /// Some object can be connected to more then one Location object
        /// </summary>
        public Guid[] Locations { get; set; }

        /// <summary>
        /// Some object can be connected to more then one OrgUnit object
        /// </summary>
        public Guid[] OrgUnits { get; set; }

        /// <summary>
        /// Some object can be connected to more then one CostCenter object
        /// </summary>
        public Guid[] CostCenters { get; set; }

        /// <summary>
        ///   returns information about the usage of ownership information
        ///   for the object.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Empty only when all three dimensions are null or have no elements.
                return ( Locations == null || Locations.Length == 0 )
                    && ( CostCenters == null || CostCenters.Length == 0 )
                    && ( OrgUnits == null || OrgUnits.Length == 0 );
            }
        }

        public int LicensePoolPriority { get; set; }
        
        public Guid TargetOu { get; set; }

        #region Methods

        /// <summary>
        /// Each call replaces all three arrays with the pool's usage relations, dropping any
        /// earlier values.
        /// </summary>
        public void FillByLicensePool( Guid licensePool )
        {
            Locations = GetIds( "[SchemaRelation-LCMLicensePoolClassBase2SPSLocationClassBase]", String.Format( "UsageLocations = '{0}'", licensePool ) );
            OrgUnits = GetIds( "[SchemaRelation-LCMLicensePoolClassBase2SPSOrgUnitClassBase]", String.Format( "UsageOrgUnits = '{0}'", licensePool ) );
            CostCenters = GetIds( "[SchemaRelation-LCMLicensePoolClassBase2SPSCostCenterClassBase]", String.Format( "UsageCostCenters = '{0}'", licensePool ) );
        }

        private Guid[] GetIds( string className, string where )
        {
            var idsList = new System.Collections.Generic.List<Guid>();
            var rows = DataLayerHelper.GetValuesCollection( className, "LicensePools", where );
            foreach( System.Data.DataRow row in rows )
            {
                // An unparsable value becomes Guid.Empty and is kept once like any other id.
                Guid id = ConvertHelper.ParseGuid( row["LicensePools"], Guid.Empty );
                // Duplicates are skipped, keeping first-seen order.
                if( !idsList.Contains( id ) )
                {
                    idsList.Add( id );
                }
            }
            return idsList.ToArray();
        }

        #endregion
    }
}
