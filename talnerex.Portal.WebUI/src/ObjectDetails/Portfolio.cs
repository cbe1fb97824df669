/*
 * Builds the details view for a portfolio, with its id and name as the title. The summary shows
 * currency, ranking, active dates, audience, contact and responsible role, and six relation lists
 * cover org units, locations, roles, users, environments and top-level catalog items.
 * GeneratePortfolioDetails sets the extra columns before the base load, and Generate then reads
 * those aliases from RequestResult. Ownership is hidden for this object type.
 */
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using System;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Resources;
using System.Globalization;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    public class Portfolio : BaseObjectDetailsGenerator
    {
        public Portfolio(Guid typeId, Guid objectId)
            : base(typeId, objectId)
        {

        }

        public override ObjectDetailsResult Generate()
        {
            ObjectDetailsResult Result = GeneratePortfolioDetails();
            if (RequestResult != null)
            {
                string catName = RequestResult["Name"].ParseString(string.Empty);
                string catID = RequestResult["CatalogID"].ParseString(string.Empty);
                string responsibleRole = RequestResult["ResponsibleRole"].ParseString(string.Empty);
                string internalContact = RequestResult["InternalContact"].ParseString(string.Empty);
                // Audience is unrestricted only when IsUnrestricted parses to exactly 1; any other
                // value, including a missing one, shows as restricted.
                bool isUnrestri = RequestResult["IsUnrestricted"].ParseInt() == 1;
                // Currency reads as the name followed by the code in brackets, for example a name
                // Euro with code EUR gives "Euro (EUR)".
                string currency = string.Format("{0} ({1})", RequestResult["CurrencyName"].ParseString(string.Empty), RequestResult["CurrencyCode"].ParseString(string.Empty));
                int ranking = RequestResult["Ranking"].ParseInt(0);
                // DateTime.MinValue stands for a missing date, so only dates after it are shown,
                // converted to local time and the short date format.
                DateTime activeFrom = RequestResult["ActiveFrom"].ParseDateTime(DateTime.MinValue);
                DateTime activeUntil = RequestResult["ActiveUntil"].ParseDateTime(DateTime.MinValue);
                // The title is cleared and rebuilt as two lines, object id first and then name.
                Result.ObjectName.Clear();
                Result.ObjectName.AppendLine(catID);
                Result.ObjectName.AppendLine(catName);
                if (currency.Length > 0)
                {
                    Result.Summary.Add(GetPageString("CatalogCurrency"), currency);
                }

                // Ranking is always shown, formatted in the current culture, with 0 when the value
                // is missing.
                Result.Summary.Add(GetPageString("CatalogRanking"), ranking.ToString(CultureInfo.CurrentCulture));
                if (activeFrom > DateTime.MinValue)
                    Result.Summary.Add(GetPageString("ActiveFrom"), activeFrom.ToLocalTime().ToShortDateString());
                if (activeUntil > DateTime.MinValue)
                    Result.Summary.Add(GetPageString("ActiveUntil"), activeUntil.ToLocalTime().ToShortDateString());

                Result.Summary.Add(GetPageString("Audience"), isUnrestri ? GetPageString("Unrestricted") : GetPageString("Restricted"));
                // Contact and role rows are added only when their text is non-empty.
                if (internalContact.Length > 0)
                {
                    Result.Summary.Add(GetPageString("InternalContact"), internalContact);
                }

                if (responsibleRole.Length > 0)
                {
                    Result.Summary.Add(GetPageString("ResponsibleRole"), responsibleRole);
                }

            }
            return Result;
        }
        private List<ObjectRelationDescriptor> _relationList;
        /// <summary>
        /// The list is built once per instance and cached. Organizational units, locations and
        /// environments link through AssignedToPortfolios, while roles and users link through
        /// Portfolios. Catalog items are limited to those whose related entry has no Parent.
        /// </summary>
        protected override List<ObjectRelationDescriptor> GetRelationDescriptors()
        {
            if (_relationList == null)
            {
                _relationList = new List<ObjectRelationDescriptor>();
                _relationList.Add(new ObjectRelationDescriptor("OrganizationalUnits", "SPSOrgUnitClassBase", string.Format(
                    "AssignedToPortfolios.[Expression-ObjectID]='{0}' ", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("Locations", "SPSLocationClassBase", string.Format(
                    "AssignedToPortfolios.[Expression-ObjectID]='{0}' ", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("Roles", "SPSScRoleClassBase", string.Format(
                    "Portfolios.[Expression-ObjectID]='{0}' ", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("Users", "SPSUserClassBase", string.Format(
                    "Portfolios.[Expression-ObjectID]='{0}' ", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("Environments", "SPSEnvironmentClassBase", string.Format(
                    "AssignedToPortfolios.[Expression-ObjectID]='{0}' ", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("CatalogItems", "SPSArticleClassBase", string.Format(
                    "RelatedCatalogItems.[Expression-ObjectID] ='{0}' and RelatedCatalogItems.Parent Is NULL", _objectId)));
            }
            return _relationList;
        }

        protected override string GetPageString(string id)
        {
            return GRM.GetString(typeof(Portfolio), id);
        }

        /// <summary>
        /// Only a relation labelled Services maps to a fixed search tab; other names fall back to
        /// the base class.
        /// </summary>
        public override Guid? GetRelatedObjectsSeachTab(string relObjectName)
        {
            if (relObjectName == GetPageString("Services"))
                return new Guid("5ce95da2-d1ba-4b87-b9d0-6a49110221bd");
            else
                return base.GetRelatedObjectsSeachTab(relObjectName);
        }

        private ObjectDetailsResult GeneratePortfolioDetails()
        {
            // The internal contact is rendered with the user class's display expression, spliced
            // into the column list.
            string userDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSuserClassbase", "DisplayExpression");
            this.AdditionalColumns = "RelatedSPSPortfolioClassBase.Name as Name,"
                + "RelatedSPSPortfolioClassBase.ObjectID as CatalogID,"
                + "RelatedSPSPortfolioClassBase.Currency[Name] as CurrencyName, RelatedSPSPortfolioClassBase.Currency[CurrencyCode] as CurrencyCode, RelatedSPSPortfolioClassBase.Ranking as Ranking,"
                + "RelatedSPSPortfolioClassBase.ActiveFrom as ActiveFrom,RelatedSPSPortfolioClassBase.ActiveUntil as ActiveUntil,"
                + "RelatedSPSPortfolioClassBase.InternalContact[" + userDisplayExpression + "] as InternalContact,"
                + "RelatedSPSPortfolioClassBase.ResponsibleRole.Name as ResponsibleRole,"
                + "RelatedSPSPortfolioClassBase.IsUnrestricted as IsUnrestricted"; 
            return base.Generate();
        }

        /// <summary>
        /// Returning false turns off the ownership display for portfolios.
        /// </summary>
        protected override bool ShowOwnership
        {
            get
            {
                return false;
            }
        }
    }
}
