/*
 * Builds the details view for a portal category. It shows the category's name and, only when
 * present, its description and parent category, and it lists the services, service sets, bundles
 * and configuration groups assigned to it. Generate sets extra columns, runs the base load, and
 * then reads those columns from RequestResult.
 */
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.BizLayer.ObjectDetails;
using talnerex.SPS.Utility;
using System;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.ObjectDetails
{
    public class PortalCategory : BaseObjectDetailsGenerator
    {
        public PortalCategory(Guid typeId, Guid objectId)
            : base(typeId, objectId)
        {

        }

        /// <summary>
        /// If RequestResult is null, the base result is returned unchanged.
        /// </summary>
        public override ObjectDetailsResult Generate()
        {
            ObjectDetailsResult Result = GeneratePortalCategoryDetails();
            if (RequestResult != null)
            {
                string catName = RequestResult["Name"].ParseString(string.Empty);
                string descrip = RequestResult["Description"].ParseString(string.Empty);
                string parentCat = RequestResult["ParentCategory"].ParseString(string.Empty);
                
                Result.ObjectName = catName;
                // An empty description or parent name adds no summary row, so missing values never
                // show as blank entries.
                if (descrip.Length > 0)
                {
                    Result.Summary.Add(GetPageString("Description"), descrip);
                }
                if (parentCat.Length > 0)
                {
                    Result.Summary.Add(GetPageString("ParentCategory"), parentCat);
                }
            }
            return Result;
        }


        private List<ObjectRelationDescriptor> _relationList;
        /// <summary>
        /// The list is built once per instance and cached in _relationList. Each descriptor queries
        /// SPSArticleClassBase for articles in this category, split by which type column is set.
        /// </summary>
        protected override List<ObjectRelationDescriptor> GetRelationDescriptors()
        {
            if (_relationList == null)
            {
                _relationList = new List<ObjectRelationDescriptor>();
                _relationList.Add(new ObjectRelationDescriptor("Services", "SPSArticleClassBase", string.Format("Categories.[Expression-ObjectID]='{0}' and UsedInTypeSPSArticleTypeService is not null", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("ServiceSets", "SPSArticleClassBase", string.Format("Categories.[Expression-ObjectID]='{0}' and UsedInTypeSPSArticleTypeGroup is not null", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("Bundles", "SPSArticleClassBase", string.Format("Categories.[Expression-ObjectID]='{0}' and UsedInTypeSVCServiceTypeBundle is not null", _objectId)));
                _relationList.Add(new ObjectRelationDescriptor("ConfigurationGroups", "SPSArticleClassBase", string.Format("Categories.[Expression-ObjectID]='{0}' and UsedInTypeSVCServiceTypeConfigGroup is not null", _objectId)));
            }
            return _relationList;
        }

        protected override string GetPageString(string id)
        {
            return GRM.GetString(typeof(PortalCategory), id);
        }
        /// <summary>
        /// Only the Services relation gets a fixed search tab id; every other name is left to the
        /// base class.
        /// </summary>
        public override Guid? GetRelatedObjectsSeachTab(string relObjectName)
        {
            if (relObjectName == GetPageString("Services"))
                return new Guid("5ce95da2-d1ba-4b87-b9d0-6a49110221bd");
            else
                return base.GetRelatedObjectsSeachTab(relObjectName);
        }

        private ObjectDetailsResult GeneratePortalCategoryDetails()
        {
            // These aliases are the keys Generate reads, and the parent category contributes only
            // its name.
            this.AdditionalColumns = @"RelatedSPSArticleCategoryClassBase.Name as Name,
                  RelatedSPSArticleCategoryClassBase.Description as Description,
                  RelatedSPSArticleCategoryClassBase.Parent.Name as ParentCategory";
            return base.Generate();
        }
    }
}
