/*
 * Builds the details view for an article-type object. GenerateArticleDetails adds extra columns
 * (name, article number, service type and owner names) to the base load. Generate then copies
 * those values into the summary, clears the organisational fields and adds an available-units
 * count. That count is found by LoadAvailableUnitsCount, which tries a stock query by SKU first
 * and a software-license query second. GetRelationDescriptors builds the related-object lists, and
 * the type id from the constructor decides which lists are included.
 */
using System;
using System.Collections.Generic;
using System.Data;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    /// <summary>
    /// Details view for services and article groupings; subclasses reuse it unchanged.
    /// </summary>
    public class Article : BaseObjectDetailsGenerator
    {
        /// <summary>
        /// Type id from the constructor, kept so GetRelationDescriptors can choose relations per
        /// article kind.
        /// </summary>
        readonly Guid _objectTypeId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Article"/> class.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="objectId">The object id.</param>
        public Article(Guid typeId, Guid objectId)
            : base(typeId, objectId)
        {
            _objectTypeId = typeId;
        }

        /// <summary>
        /// GenerateArticleDetails must run first so that the base load includes the aliased columns
        /// read below. If RequestResult is null, the result is returned as the base built it,
        /// without summary entries.
        /// </summary>
        public override ObjectDetailsResult Generate()
        {
            ObjectDetailsResult result = this.GenerateArticleDetails();
            if (RequestResult != null)
            {
                // Each value is parsed with an empty-string fallback, so the Length checks below
                // decide whether optional owners appear.
                string name = ConvertHelper.ParseString(RequestResult["Name"], string.Empty);
                string serviceType = ConvertHelper.ParseString(RequestResult["ServiceType"], string.Empty);
                string articleNumber = ConvertHelper.ParseString(RequestResult["ArticleNumber"], string.Empty);
                string owner = ConvertHelper.ParseString(RequestResult["OwnerName"], string.Empty);
                string techOwner = ConvertHelper.ParseString(RequestResult["TechOwnerName"], string.Empty);

                result.ObjectName = name;
                // Clears the organisational fields that the base details fill, since they do not
                // apply to articles.
                result.OrgUnit.Clear();
                result.Location.Clear();
                result.CostCenter.Clear();
                // Service ID and type are always added, even when empty; the owner rows are added
                // only when a name was loaded.
                result.Summary.Add(GetPageString("ServiceID"), articleNumber);
                result.Summary.Add(GetPageString("ServiceType"), serviceType);
                if (owner.Length > 0)
                    result.Summary.Add(GetPageString("Owner"), owner);

                if (techOwner.Length > 0)
                    result.Summary.Add(GetPageString("TechnicalOwner"), techOwner);

                // Additional Fields
                LoadAvailableUnitsCount();
                // The units row depends on linkage, not on the count, so a linked article with
                // zero free units still shows "0".
                if (IsStockOrSoftwareLinked)
                    result.Summary.Add(GetPageString("AvailableUnits"), AvailableUnits.ToString());
            }

            return result;
        }

        /// <summary>
        /// Each filter embeds _objectId in quotes. Relations are added in a fixed order, and the
        /// type id decides inclusion: plain services get stock and dependency lists, and any other
        /// type gets the included-services list. A bundle, configuration group or service set also
        /// skips the list of its own kind.
        /// </summary>
        protected override List<ObjectRelationDescriptor> GetRelationDescriptors()
        {
            List<ObjectRelationDescriptor> result = new List<ObjectRelationDescriptor>();
            // Stock and dependency relations are added only for plain services.
            if (_objectTypeId == PortalConsts.ServiceTypeID)
            {
                // Finds assets whose RelatedServices reference this object.
                result.Add(new ObjectRelationDescriptor("AvailableInStock", "SPSAssetClassBase", string.Format("RelatedServices.[Expression-ObjectID] = '{0}'", _objectId)));
            }
            // Counts as consumers only install bookings that are not uninstalled and are approved;
            // the enum values are written into the filter as integers.
            result.Add(new ObjectRelationDescriptor("Consumers", "SVCServiceBookingClassBase", string.Format("Service.[Expression-ObjectID] = '{0}' AND OrderType = {1} AND Uninstalled = 0 AND ProvisioningStatus = {2}", _objectId, (int)SelfServiceOrderType.Install, (int)ServiceBoardProvisioningStatusEnum.Approved)));

            if (_objectTypeId == PortalConsts.ServiceTypeID)
            { // Services dependencies
                // Covers both required and excluding links, so a service appears whichever way it
                // is tied to this one.
                result.Add(new ObjectRelationDescriptor("Dependencies", "SPSArticleClassBase", string.Format("RelatedRequiredServices.[Expression-ObjectID] = '{0}' OR RelatedExcludingServices.[Expression-ObjectID] = '{0}'", _objectId)));
            }

            result.Add(new ObjectRelationDescriptor("Portfolios", "SPSPortfolioClassBase", string.Format("T(SVCPortfolioClassServiceItem).Service.[Expression-ObjectId]='{0}'", _objectId)));

            //Related articles
            if (_objectTypeId != PortalConsts.ServiceTypeID)
            { // Services included in setups (ArticleGroups, ServiceBundles & ConfigurationGroups)
                // Limited to related articles that are used as services.
                result.Add(new ObjectRelationDescriptor("Services", "SPSArticleClassBase", string.Format("RelatedArticle.[Expression-ObjectID] = '{0}' and UsedInTypeSPSArticleTypeService is not null",
                                                                                                                    _objectId)));
            }

            if (_objectTypeId != PortalConsts.ServiceBundleTypeID)
            { // Bundles included in services
                // The bundle check is repeated on each side of the OR, so it applies both to group
                // membership and to direct article relations.
                result.Add(new ObjectRelationDescriptor("Bundles", "SPSArticleClassBase", string.Format("T(SPSArticleGroupClassArticle).Article.[Expression-ObjectID] = '{0}' AND UsedInTypeSVCServiceTypeBundle IS NOT NULL OR RelatedArticle.[Expression-ObjectID] = '{0}' AND UsedInTypeSVCServiceTypeBundle IS NOT NULL", _objectId)));
            }

            if (_objectTypeId != PortalConsts.ConfigurationGroupTypeID)
            { // ConfigurationGroups included in services
                // Built like the bundle filter, with the configuration-group check on both OR
                // branches.
                result.Add(new ObjectRelationDescriptor("ConfigurationGroups", "SPSArticleClassBase", string.Format("T(SPSArticleGroupClassArticle).Article.[Expression-ObjectID] = '{0}' AND UsedInTypeSVCServiceTypeConfigGroup IS NOT NULL OR RelatedArticle.[Expression-ObjectID] = '{0}' AND UsedInTypeSVCServiceTypeConfigGroup IS NOT NULL", _objectId)));
            }

            if (_objectTypeId != PortalConsts.ServiceSetTypeID)
            { // ArticleGroups included in services
                // Unlike the two filters above, this one checks group membership only, not
                // RelatedArticle.
                result.Add(new ObjectRelationDescriptor("ServiceSets", "SPSArticleClassBase", string.Format("T(SPSArticleGroupClassArticle).Article.[Expression-ObjectID] = '{0}' and UsedInTypeSPSArticleTypeGroup is not null",
                                                                                                                    _objectId)));
            }

            //Related activities
            result.Add(new ObjectRelationDescriptor("Activities", "SPSActivityClassBase", string.Format(
                "Service.[Expression-ObjectID] = '{0}' OR Services.[Expression-ObjectID] = '{0}' OR T(SPSActivityClassIncident).ServiceAffected.[Expression-ObjectID] = '{0}'",
                _objectId)));

            return result;
        }

        /// <summary>
        /// Gets the page string.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override string GetPageString(string id)
        {

            // Resources are looked up under Article's type, so subclasses resolve the same
            // strings.
            return GRM.GetString(typeof(Article), id);
        }

        public override Guid? GetRelatedObjectsSeachTab(string relObjectName)
        {
            // Matches against the localized caption, so the tab only resolves if the resource
            // string stays the same.
            if (relObjectName == GetPageString("Services"))
                return new Guid("5ce95da2-d1ba-4b87-b9d0-6a49110221bd");

            return base.GetRelatedObjectsSeachTab(relObjectName);
        }
        
        /// <summary>
        /// Generates the article details.
        /// </summary>
        private ObjectDetailsResult GenerateArticleDetails()
        {
            // The user display expression is inserted into Owner[...] and TechnicalOwner[...], so
            // owner names render like other user displays.
            string displayColumnName = ClassDisplayExpressionHelper.GetDisplayExpressionByClassName("SpsUserClassBase");
            // The aliases ServiceType, ArticleNumber, Name, OwnerName and TechOwnerName must match
            // the keys Generate reads from RequestResult.
            AdditionalColumns = string.Format(@"RelatedSPSArticleClassBase.ServiceType.DisplayString as ServiceType, RelatedSPSArticleClassBase.ArticleID as ArticleNumber, 
        		  RelatedSPSArticleClassBase.Name as Name, RelatedSPSArticleClassBase.Owner[{0}] As OwnerName, RelatedSPSArticleClassBase.TechnicalOwner[{0}] As TechOwnerName", displayColumnName);

            return base.Generate();
        }

        /// <summary>
        /// Resets both properties first, so a missing article shows no units.
        /// </summary>
        private void LoadAvailableUnitsCount()
        {
            // Resetting both properties keeps an earlier call's values from surviving when no row
            // is found.
            IsStockOrSoftwareLinked = false;
            AvailableUnits = 0;

            // Lager
            DataTable stockCount = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "subquery(SPSAssetClassBase as at, count(at.*), at.SKU = base.SKU AND at.T(SPSCommonClassBase).State = 702) as AssetsCount, SKU as SKU",
                                                                  string.Format("[Expression-ObjectId] ='{0}'", _objectId));
            // Assets are counted only when they share the SKU and their state is 702.
            if (stockCount.Rows.Count > 0)
            {
                // A null SKU means the article is not stock-linked, and control falls through to
                // the software query.
                IsStockOrSoftwareLinked = !stockCount.Rows[0]["SKU"].Equals(DBNull.Value);
                if (IsStockOrSoftwareLinked)
                {
                    AvailableUnits = ConvertHelper.ParseInt(stockCount.Rows[0]["AssetsCount"]);
                    // Returning here means a stock link takes priority and the software query is
                    // never run.
                    return;
                }
            }

            //Lizenzverwaltung - Hier wir die annahme getroffen, dass von den 10 vorhandenen Lizenzen die Attributes Demand Count und downgrade count nicht vom uninstaller geändert wurden
            DataTable softwareCount = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "isnull((case When Software.LicenseCount = -1 then null else Software[LicenseCount + Downgraded - DemandCount] end),0) as SoftwareCount,isnull(Software.LicenseCount, 0) as LicenseCount, Software as Software",
                                                        string.Format("[Expression-ObjectId] ='{0}'", _objectId));
            // The free count is LicenseCount + Downgraded - DemandCount, and a LicenseCount of -1
            // becomes 0 through the null case. For example, 10 licenses, 2 downgraded and 5
            // demanded give 7.
            if (softwareCount.Rows.Count > 0)
            {
                // Linkage here depends only on the Software reference, so a linked article with no
                // free licenses reports 0.
                IsStockOrSoftwareLinked = !softwareCount.Rows[0]["Software"].Equals(DBNull.Value);
                if (IsStockOrSoftwareLinked)
                    AvailableUnits = ConvertHelper.ParseInt(softwareCount.Rows[0]["SoftwareCount"]);
            }
        }

        /// <summary>
        /// Written by LoadAvailableUnitsCount and read by Generate for the summary row.
        /// </summary>
        private int AvailableUnits { get; set; }

        /// <summary>
        /// True when the article has a SKU or a software reference; it controls whether the units
        /// row is shown.
        /// </summary>
        private bool IsStockOrSoftwareLinked { get; set; }
    }
}
