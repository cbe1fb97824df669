using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.BizLayer.ObjectDetails
{
    /// <summary>
    /// Builds the details view of one object: reads the object's row with the columns the derived
    /// view names in AdditionalColumns (plus its ownership), and counts the objects of each
    /// relation the derived view describes.
    /// </summary>
    public class GenericObjectDetailsGenerator
    {
        private const string OwnershipColumns =
            "RelatedSPSCommonClassBase.OU.Name as DetailsOrgUnit, RelatedSPSCommonClassBase.Location.Name as DetailsLocation, RelatedSPSCommonClassBase.CostCenter.Name as DetailsCostCenter";

        protected readonly Guid _typeId;
        protected readonly Guid _objectId;

        public GenericObjectDetailsGenerator(Guid typeId, Guid objectId)
        {
            _typeId = typeId;
            _objectId = objectId;
        }

        /// <summary>
        /// ASQL columns (with aliases) read from the object's row by Generate.
        /// </summary>
        public string AdditionalColumns { get; set; }

        /// <summary>
        /// The object's row as read by Generate; null before Generate or when no row was found.
        /// </summary>
        public ObjectReaderResult RequestResult { get; private set; }

        protected virtual bool ShowOwnership
        {
            get { return true; }
        }

        /// <summary>
        /// When set, the workflow process instances that name this object as a related object are
        /// counted and listed as one more relation ("WorkflowProcesses").
        /// </summary>
        protected bool ShowRelatedWorkflowProcesses { get; set; }

        public virtual ObjectDetailsResult Generate()
        {
            ObjectDetailsResult result = new ObjectDetailsResult();
            List<string> columns = new List<string>();
            if (!string.IsNullOrEmpty(AdditionalColumns))
            {
                columns.Add(AdditionalColumns);
            }
            if (ShowOwnership)
            {
                columns.Add(OwnershipColumns);
            }
            RequestResult = null;
            if (columns.Count > 0)
            {
                ObjectReaderResult values = ObjectReader.GetValues(_typeId, _objectId, string.Join(", ", columns.ToArray()));
                if (values != null && values.Count > 0)
                {
                    RequestResult = values;
                }
            }
            if (RequestResult != null && ShowOwnership)
            {
                result.OrgUnit = ConvertHelper.ParseString(RequestResult["DetailsOrgUnit"], string.Empty);
                result.Location = ConvertHelper.ParseString(RequestResult["DetailsLocation"], string.Empty);
                result.CostCenter = ConvertHelper.ParseString(RequestResult["DetailsCostCenter"], string.Empty);
            }

            List<ObjectRelationDescriptor> relations = GetAllRelationDescriptors();
            if (relations != null)
            {
                foreach (ObjectRelationDescriptor relation in relations)
                {
                    DataTable count = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(relation.ClassName), "COUNT(1) as RelatedCount", relation.Where);
                    result.RelatedObjects.Add(GetPageString(relation.Name), count.Rows.Count > 0 ? ConvertHelper.ParseInt(count.Rows[0]["RelatedCount"], 0) : 0);
                }
            }
            return result;
        }

        /// <summary>
        /// The objects behind the relation whose caption is relObjectName; an unknown caption gives
        /// an empty list.
        /// </summary>
        public virtual List<RelatedObject> GenerateRelatedObjectsList(string relObjectName)
        {
            List<RelatedObject> res = new List<RelatedObject>();
            List<ObjectRelationDescriptor> relations = GetAllRelationDescriptors();
            if (relations == null)
            {
                return res;
            }
            foreach (ObjectRelationDescriptor relation in relations)
            {
                if (GetPageString(relation.Name) != relObjectName)
                {
                    continue;
                }
                DataTable rows = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(relation.ClassName),
                    "[Expression-ObjectID] AS ObjId, T(SPSCommonClassBase).TypeID as ObjTypeId, T(SPSCommonClassBase).State as State", relation.Where);
                foreach (DataRow row in rows.Rows)
                {
                    res.Add(new RelatedObject
                    {
                        TypeId = ConvertHelper.ParseGuid(row["ObjTypeId"], Guid.Empty),
                        ObjectId = ConvertHelper.ParseGuid(row["ObjId"], Guid.Empty),
                        State = ConvertHelper.ParseInt(row["State"], 0)
                    });
                }
                break;
            }
            return res;
        }

        /// <summary>
        /// The search tab that lists the related objects of a caption; none by default.
        /// </summary>
        public virtual Guid? GetRelatedObjectsSeachTab(string relObjectName)
        {
            return null;
        }

        protected virtual List<ObjectRelationDescriptor> GetRelationDescriptors()
        {
            return new List<ObjectRelationDescriptor>();
        }

        private List<ObjectRelationDescriptor> GetAllRelationDescriptors()
        {
            List<ObjectRelationDescriptor> relations = GetRelationDescriptors();
            if (!ShowRelatedWorkflowProcesses)
            {
                return relations;
            }
            List<ObjectRelationDescriptor> all = relations == null ? new List<ObjectRelationDescriptor>() : new List<ObjectRelationDescriptor>(relations);
            all.Add(new ObjectRelationDescriptor("WorkflowProcesses", "PLSLWorkflowProcessInstanceClassBase",
                string.Format("EXISTS(SUBQUERY(PLSLProcessInstanceClassRelatedObject AS rel, rel.ID, rel.[Expression-ObjectID] = base.[Expression-ObjectID] AND rel.ObjectID = '{0}'))", _objectId)));
            return all;
        }

        protected virtual string GetPageString(string id)
        {
            return GRM.GetString(GetType(), id);
        }
    }
}
