using System;
using System.Data;
using Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;

namespace talnerex.Portal.BizLayer.Utility
{
    /// <summary>
    /// Small lookups the portal business layer shares.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The user as the schema displays users (the user class's display expression); empty
        /// for no user.
        /// </summary>
        public static string GetUserDisplayExpression(this Guid userId)
        {
            if (userId == Guid.Empty)
            {
                return string.Empty;
            }
            string displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(PortalConsts.UserClassBase, "DisplayExpression");
            return ClassReader.GetValue(PortalConsts.UserClassBase, userId, displayExpression) as string ?? string.Empty;
        }

        /// <summary>
        /// The code of the currency the user prefers (see CurrencyHelper.GetUserCurrency).
        /// </summary>
        public static string GetUserPrefferedCurrencyCode(Guid userId)
        {
            return CurrencyHelper.GetUserCurrency(userId)?.CurrencyCode;
        }

        /// <summary>
        /// Drops the cached catalogs, so the next request reads catalog changes.
        /// </summary>
        public static void ClearCatalogCache()
        {
            ServiceLocator.Current.GetInstance<IServiceCatalogPortfolio>().ClearCatalogsCache();
        }

        /// <summary>
        /// Organisational unit, cost center and location (SPSCommonClassBase) of the fragment;
        /// Guid.Empty for each one not set or when the fragment is unknown.
        /// </summary>
        public static OwnerShipInfo GetOwnerShipInfo(Guid classId, Guid fragmentId)
        {
            var request = new FragmentRequestBase(classId, ColumnSelectOption.Custom,
                "T(SPSCommonClassBase).OU AS OU, T(SPSCommonClassBase).CostCenter AS CostCenter, T(SPSCommonClassBase).Location AS Location")
            {
                Where = "ID = @ID"
            };
            request.AsqlParameters.Add("@ID", fragmentId);
            request.Load();
            DataRowCollection rows = request.DataSet.Tables[0].Rows;
            if (rows.Count == 0)
            {
                return new OwnerShipInfo();
            }
            return new OwnerShipInfo
            {
                OU = Valnonex.Common.ConvertHelper.ParseGuid(rows[0]["OU"], Guid.Empty),
                CostCenter = Valnonex.Common.ConvertHelper.ParseGuid(rows[0]["CostCenter"], Guid.Empty),
                Location = Valnonex.Common.ConvertHelper.ParseGuid(rows[0]["Location"], Guid.Empty)
            };
        }

        public static string GetCurrentUserDisplayString()
        {
            return GetUserDisplayExpression(SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);
        }
    }

    /// <summary>
    /// Ownership columns of an object (fragment ids; Guid.Empty when not set).
    /// </summary>
    public class OwnerShipInfo
    {
        public Guid OU { get; set; }

        public Guid CostCenter { get; set; }

        public Guid Location { get; set; }
    }
}
