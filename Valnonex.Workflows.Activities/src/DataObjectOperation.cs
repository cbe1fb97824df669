using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Activities.Common.Data.ManageObjects;

namespace Valnonex.Workflows.Activities
{
    public partial class DataObjectOperation
    {
        /// <summary>
        /// Writes the configured attributes into a fragment: Update sets a value (or adds and removes
        /// relations), Clear empties it, None leaves it. On a new fragment (isCreated) there are no
        /// relations to remove yet. Values that resolve to nothing are written as DBNull.
        /// </summary>
        private void FillFragment(IList<BaseAttribute> attributes, IDbFragment fragment, string dataDefinition, bool isCreated)
        {
            if (attributes == null)
            {
                return;
            }

            foreach (var attribute in attributes)
            {
                var relation = attribute as MultipleRelationAttribute;
                if (attribute.Operation == AttributeOperation.Clear)
                {
                    if (relation != null)
                    {
                        fragment.ClearRelation(attribute.Name);
                    }
                    else
                    {
                        fragment[attribute.Name] = DBNull.Value;
                    }
                }
                else if (attribute.Operation == AttributeOperation.Update)
                {
                    if (attribute is SingleAttribute)
                    {
                        fragment[attribute.Name] = Processor.GetObjectReferenceData(((SingleAttribute)attribute).ObjectReference) ?? DBNull.Value;
                    }
                    else if (attribute is PickupAttribute)
                    {
                        int? value = Processor.GetPickupValue(((PickupAttribute)attribute).ObjectReference);
                        fragment[attribute.Name] = value.HasValue ? (object)value.Value : DBNull.Value;
                    }
                    else if (relation != null)
                    {
                        UpdateRelation(relation, fragment, isCreated);
                    }
                }
            }
        }

        /// <summary>
        /// Removal runs before addition, so an object named in both ends up related.
        /// </summary>
        private void UpdateRelation(MultipleRelationAttribute relation, IDbFragment fragment, bool isCreated)
        {
            if (!isCreated && relation.Remove != null)
            {
                var removeIds = GetRelatedObjects(relation.Remove, fragment, relation.Name);
                if (removeIds.Count > 0)
                {
                    fragment.RemoveObjectReferences(relation.Name, removeIds);
                }
            }

            if (relation.Add != null && relation.Add.RelatedObjects != null)
            {
                var addIds = Processor.GetMultipleObjectIds(relation.Add.RelatedObjects);
                if (addIds.Length > 0)
                {
                    fragment.AddObjectReferences(relation.Name, addIds);
                }
            }
        }

        /// <summary>
        /// Selects among the objects the relation holds now: all of them, those matching the filter,
        /// or those referenced; objects the relation does not hold are never selected.
        /// </summary>
        private IList<Guid> GetRelatedObjects(UpdateRemoveConfiguration conf, IDbFragment fragment, string relationName)
        {
            var current = fragment.GetObjectReferences(relationName) ?? new Guid[0];
            if (conf.AllObjects || current.Length == 0)
            {
                return current;
            }

            IEnumerable<Guid> selected = new Guid[0];
            if (conf.Filter != null)
            {
                var condition = string.Format("({0}) AND ({1})", Processor.GenerateObjectExpression(conf.Filter), AsqlHelper.BuildInCondition("[Expression-ObjectID]", current));
                selected = _dbProvider.GetData("SPSCommonClassBase", "[Expression-ObjectID] AS ObjId", condition)
                                      .Rows.Cast<DataRow>().Select(row => (Guid)row["ObjId"]);
            }
            else if (conf.ReferencedObjects != null)
            {
                selected = Processor.GetMultipleObjectIds(conf.ReferencedObjects);
            }
            return current.Intersect(selected).ToList();
        }
    }
}
