/*
 * Creates software product records for LIS records that have none, running every command inside
 * one SPSTransactionScope. Execute first builds a temporary table from a query that embeds a
 * configured package expression. It then runs fixed set-based commands for objects, common classes
 * and software classes. Last, it runs one generated command for each mandatory class of
 * SPSSoftwareType, in the same order as the calls in Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Resources;
using talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps.Queries;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components.Processes.LisUpdate.ProcessSteps
{
    /// <summary>
    /// Processing step to create new software products for LIS records that do not yet have a corresponding product.
    /// </summary>
    internal class CreateNewSoftwareProductsStep : BaseProcessStep
    {
        #region Overrides of BaseProcessStep

        public override ResourceString StepProgressInfo
        {
            get { return BaseProcessStep.GetLocalized("StepCreatingNewSoftwareProducts"); }
        }

        public override void Execute()
        {
            using (SPSTransactionScope transactionScope = new SPSTransactionScope())
            {
                CreateNewSoftwareTempTable();
                CreateSoftwareObjects();
                CreateSoftwareCommonClasses();
                CreateSoftwareClasses();
                CreateMandatoryRelatedObjects();
                
                // Complete is called last, so it is reached only when none of the commands before
                // it threw; after a failure the scope is disposed without completion.
                transactionScope.Complete();
            }
        }

        #endregion

        #region 

        private void CreateNewSoftwareTempTable()
        {
            // The setting is read through ConvertHelper.ParseString with String.Empty as the
            // fallback, and the resulting text goes into the query builder unchanged.
            string packageExpColVal = Valnonex.Common.ConvertHelper.ParseString(talnerex.SPS.Config.Provider.Settings["talnerex.LicenseManager-listestpackageexpression"], String.Empty);
            string cmdText = CreateSoftwareQueries.GetNewSoftwareTempTableCreateQuery(packageExpColVal);
            
            DirectDbCommand command = new DirectDbCommand(cmdText);
            DataLayerHelper.ExecuteCommand(command);
        }
        
        private void CreateSoftwareObjects()
        {
            DirectDbCommand command = new DirectDbCommand(CreateSoftwareQueries.CreateSoftwareObjectsQuery);
            DataLayerHelper.ExecuteCommand(command);
        }

        private void CreateSoftwareCommonClasses()
        {
            DirectDbCommand command = new DirectDbCommand(CreateSoftwareQueries.CreateSoftwareCommonClassesQuery);
            DataLayerHelper.ExecuteCommand(command);
        }

        private void CreateSoftwareClasses()
        {
            DirectDbCommand command = new DirectDbCommand(CreateSoftwareQueries.CreateSoftwareClassesQuery);
            DataLayerHelper.ExecuteCommand(command);
        }

        private void CreateMandatoryRelatedObjects()
        {
            var relatedMandatoryTables = GetRelatedMandatoryTables();
            // ToList runs the lazy GetRelatedMandatoryTables iterator to its end first, so its
            // data reader is fully read and disposed before any command executes. Without ToList,
            // the reader would still be open while the commands in the loop run.
            var queries = relatedMandatoryTables.Select(CreateSoftwareQueries.GetRelatedMandatoryClassRecordsCreateQuery).ToList();
            foreach (var query in queries)
            {
                DirectDbCommand command = new DirectDbCommand(query);
                DataLayerHelper.ExecuteCommand(command);
            }
        }

        private IEnumerable<string> GetRelatedMandatoryTables()
        {
            // Lists the names of classes linked to SPSSoftwareType with Cardinality 0.
            // SPSSoftwareClassBase and SPSCommonClassBase are left out, so no per-class command is
            // generated for them here.
            var cmdText = @"
                    SELECT c.Name
                    FROM SchemaObjectClass c
                    INNER JOIN SchemaObjectTypeToClass o2c on o2c.RelatedSchemaObjectClass = c.ID
                    INNER JOIN SchemaObjectType so on so.ID = o2c.RelatedSchemaObjectType
                    WHERE so.Name = 'SPSSoftwareType' and o2c.Cardinality = 0 and c.Name NOT IN ('SPSSoftwareClassBase', 'SPSCommonClassBase')";

            // Because the method is an iterator, this reader is opened only when enumeration
            // begins, and it is disposed when enumeration ends or is abandoned.
            using (var reader = DirectDbCommand.ExecuteReader(sqlCommand => sqlCommand.CommandText = cmdText))
            {
                int nameIndex = reader.GetOrdinal("Name");
                while (reader.Read())
                {
                    yield return reader.GetString(nameIndex);
                }
            }
        }

        #endregion
    }
}
