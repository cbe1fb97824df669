/*
 * Reads and updates license demand records through the SPS data layer. Single attributes come from
 * ObjectReader by object id, and lookups by target and software come from a FragmentRequestBase
 * load. Writes are either an SPSFragment update or an UpdateQueryCommand run through
 * DataLayerHelper.ExecuteCommand; GetProcessIdUpdateQuery only builds its command and leaves
 * running it to the caller. ChangeLicenseModel with setOriginalLicenseModel and
 * RestoreOriginalLicenseModel work as a pair: the first keeps the replaced model in
 * OriginalLicenseModel, and the second moves it back and clears it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.LicenseManager.BizLogic.Repository
{
    internal static class LicenseDemandRepository
    {
        #region fields

        /// <summary>
        /// ObjectReader calls take the demand type id, while SetBaseDemand loads its fragment by
        /// the class id; the other queries name that class id directly through DataSchemaHelper.
        /// </summary>
        private static readonly Guid DemandTypeId = DataSchemaHelper.LCMLicenseDemandTypeId;
        private static readonly Guid DemandClassId = DataSchemaHelper.LCMLicenseDemandClassBaseId;

        #endregion fields

        #region public

        /// <summary>
        /// Follows the RelatedLCMLicenseDemandClassBase relation to its Software attribute, and
        /// hands Guid.Empty to ParseGuid as the default.
        /// </summary>
        public static Guid GetSoftware(Guid demandObjId)
        {
            var resultObj = ObjectReader.GetValue(DemandTypeId, demandObjId, "RelatedLCMLicenseDemandClassBase.Software");
            return Valnonex.Common.ConvertHelper.ParseGuid(resultObj, Guid.Empty);
        }

        public static Guid GetLicenseModel(Guid demandObjId)
        {
            Object resultObj = ObjectReader.GetValue(DemandTypeId, demandObjId, "RelatedLCMLicenseDemandClassBase.LicenseModel");
            return Valnonex.Common.ConvertHelper.ParseGuid(resultObj, Guid.Empty);
        }

        #endregion public

        #region internal

        /// <summary>
        /// Passing Guid.Empty as the skipped id adds no exclusion, so a demand for any matching
        /// pair can be returned.
        /// </summary>
        internal static Guid GetDemandObjId(Guid targetId, Guid softwareId)
        {
            return GetDemandObjId(targetId, softwareId, Guid.Empty);
        }

        internal static Guid GetDemandObjId(Guid targetId, Guid softwareId, Guid skippedDemandObjId)
        {
            Guid result = Guid.Empty;
            string strWhere = string.Format("Target = '{0}' AND Software = '{1}'", targetId, softwareId);

            // With target T, software S and skipped X the filter becomes Target = 'T' AND Software
            // = 'S' AND [Expression-ObjectID] <> 'X', which finds a demand for the same pair other
            // than X.
            if (skippedDemandObjId != Guid.Empty)
            {
                strWhere += string.Format(" AND [Expression-ObjectID] <> '{0}'", skippedDemandObjId);
            }

            // Only the object id is selected, aliased as ObjId so the row can be read by that name
            // below; security and type id helper columns are switched off before Load.
            FragmentRequestBase reqBase = new FragmentRequestBase("LCMLicenseDemandClassBase", ColumnSelectOption.Default, "[Expression-ObjectID] as ObjId");
            reqBase.Where = strWhere;
            reqBase.SuppressSecurityColumns = true;
            reqBase.SuppressTypeIDHelperColumn = true;
            reqBase.Load();

            var rows = reqBase.DataSet.Tables[reqBase.SelectTableName].Rows;
            // When several demands match, the first returned row wins; with no match the result
            // stays Guid.Empty.
            if (rows.Count > 0)
            {
                result = Valnonex.Common.ConvertHelper.ParseGuid(rows[0]["ObjId"]);
            }
            return result;
        }

        internal static void SetBaseDemand(Guid demandId, Guid baseDemandId)
        {
            SPSFragment fragment = FragmentRequest.GetSPSFragment(DemandClassId, demandId, "BaseDemand");
            // Guid.Empty clears the link by writing DBNull; only the BaseDemand column is loaded
            // and updated.
            fragment["BaseDemand"] = (baseDemandId == Guid.Empty) ? (object)DBNull.Value : baseDemandId;
            fragment.Update();
        }

        internal static ObjectReaderResult GetRowByObjectId(Guid objectId, string columns)
        {
            return ObjectReader.GetValues(DemandTypeId, objectId, columns);
        }

        internal static IEnumerable<LicenseDemandInfo> GetDemands(string columns, string filter)
        {
            var rows = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseDemandClassBaseId, columns, filter).Rows;
            return DataRowEntityParser.Convert<LicenseDemandInfo>(rows);
        }

        internal static UpdateQueryCommand GetProcessIdUpdateQuery(Guid processId, string filter)
        {
            // Targets the demand state class and writes the process id as a literal into
            // SourceProcess for every row matching filter; the command is returned unexecuted.
            return new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId, "SourceProcess", string.Format("'{0}' AS SourceProcess", processId), filter);
        }

        internal static void UpdateCountForDemandsWithModel(LicenseModel licenseModel)
        {
            // Count becomes the model's CountExpression, or 1 where that yields null. Only demands
            // using this model with RecalculateCountAutomatically = 1 are touched.
            UpdateQueryCommand command = new UpdateQueryCommand(
                DataSchemaHelper.LCMLicenseDemandClassBaseId,
                "[Count]",
                "ISNULL(" + licenseModel.CountExpression + ", 1) as [Count]",
                string.Format("RecalculateCountAutomatically = 1 and LicenseModel = '{0}'", licenseModel.Id));
            DataLayerHelper.ExecuteCommand(command);
        }

        internal static void RestoreOriginalLicenseModel(string condition)
        {
            // For every row matching condition, the saved OriginalLicenseModel goes back into
            // LicenseModel and the saved value is set to NULL.
            UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, "LicenseModel, OriginalLicenseModel", "OriginalLicenseModel as LicenseModel, NULL as OriginalLicenseModel", condition);
            DataLayerHelper.ExecuteCommand(command);
        }

        internal static void ChangeLicenseModel(Guid demandObjectId, Guid newLicenseModel, bool setOriginalLicenseModel)
        {
            string leftPart = "LicenseModel";
            string rightPart = "@LicenseModel as LicenseModel";

            // Writing the current model into OriginalLicenseModel in the same update lets
            // RestoreOriginalLicenseModel undo the change later.
            if (setOriginalLicenseModel)
            {
                leftPart += ", OriginalLicenseModel";
                rightPart += ", LicenseModel as OriginalLicenseModel";
            }

            UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassBaseId, leftPart, rightPart, "[Expression-ObjectID] = @DemandObjectId");
            command.AsqlParameters.Add("@LicenseModel", newLicenseModel);
            command.AsqlParameters.Add("@DemandObjectId", demandObjectId);
            DataLayerHelper.ExecuteCommand(command);
        }

        #endregion internal
    }
}
