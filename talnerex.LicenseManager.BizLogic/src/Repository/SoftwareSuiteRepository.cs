namespace talnerex.LicenseManager.BizLogic.Repository
{
    using System;
    using System.Data;

    /// <summary>
    /// Represents repository for accessing software suite data.
    /// </summary>
    internal class SoftwareSuiteRepository
    {
        /// <summary>
        /// Link table between software records: SuiteSoftwares holds a suite member and
        /// IncludedIntoSuite holds the suite that contains it.
        /// </summary>
        private static string _suiteTableName = "[SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2]";

        /// <summary>
        /// Determines is software included into software suite.
        /// </summary>
        public static bool IsSoftwareIncludedIntoSuite(Guid software)
        {
            // TOP(1) is enough because only the existence of a row matters. The nolock hint lets
            // this read return uncommitted rows.
            return talnerex.LicenseManager.BizLogic.Components.DataLayerHelper.GetValue(_suiteTableName + " with(nolock)", "TOP(1) ID", string.Format("SuiteSoftwares = '{0}'", software)) != null;
        }

        /// <summary>
        /// Determines is software suite.
        /// </summary>
        public static bool IsSoftwareSuite(Guid software)
        {
           // True when at least one row names this software as the containing suite, meaning it
           // has members.
           return talnerex.LicenseManager.BizLogic.Components.DataLayerHelper.GetValue(_suiteTableName + " with(nolock)", "TOP(1) ID", string.Format("IncludedIntoSuite = '{0}'", software)) != null;
        }
    }
}
