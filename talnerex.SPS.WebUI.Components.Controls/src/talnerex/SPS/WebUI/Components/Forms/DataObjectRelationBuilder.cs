namespace talnerex.SPS.WebUI.Components.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using DataLayer;
    using DataLayer.Security;
    using Security;

    /// <summary>
    /// Provides methods for work with related objects.
    /// </summary>
    public class DataObjectRelationBuilder
    {
        private Dictionary<Guid, List<String>> _relatedObjectsDescription;
        private Dictionary<Guid, List<KeyValuePair<Guid, String>>> _relatedFragmentsDescription;
        private List<Guid> _removalOrder;
        private GroupedObjectsList _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataObjectRelationBuilder"/> class.
        /// </summary>
        public DataObjectRelationBuilder()
        {
            _relatedObjectsDescription = new Dictionary<Guid, List<String>>();
            _relatedFragmentsDescription = new Dictionary<Guid, List<KeyValuePair<Guid, String>>>();
        }

        /// <summary>
        /// Adds the object relation.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="relationExpr">The relation expr.</param>
        public void AddObjectRelation(Guid typeId, String relationExpr)
        {
            List<String> list;
            if (!_relatedObjectsDescription.TryGetValue(typeId, out list))
            {
                list = new List<String>();
                _relatedObjectsDescription.Add(typeId, list);
            }
            list.Add(relationExpr);
        }

        /// <summary>
        /// Adds the fragment relation.
        /// </summary>
        /// <param name="typeId">The type id.</param>
        /// <param name="classId">The class id.</param>
        /// <param name="relationExpression">The relation expression.</param>
        public void AddFragmentRelation(Guid typeId, Guid classId, String relationExpression)
        {
            List<KeyValuePair<Guid, String>> list;
            if (!_relatedFragmentsDescription.TryGetValue(typeId, out list))
            {
                list = new List<KeyValuePair<Guid, string>>();
                _relatedFragmentsDescription.Add(typeId, list);
            }
            list.Add(new KeyValuePair<Guid, String>(classId, relationExpression));
        }

        /// <summary>
        /// Represents a dictionary which contains the collections of object ids grouped by type.
        /// </summary>
        public class GroupedObjectsList : Dictionary<Guid, List<Guid>>
        { }

        /// <summary>
        /// Collects the objects which are related with the object list passed by type and id.
        /// </summary>
        /// <param name="selectedTypeIds">The list of object related types which are to be collected.</param>
        /// <param name="selectedObjectIds">The list of object ids to be processed</param>
        /// <param name="objectForRemoval">The list of objects which have to be removed.</param>
        /// <returns>The list of related objects grouped by types.</returns>
        public GroupedObjectsList CollectRelatedObjects(IList<Guid> selectedTypeIds, IList<Guid> selectedObjectIds, out List<Guid> objectForRemoval)
        {
            // Empty input is rejected with ArgumentNullException as well, not only null input.
            if (selectedTypeIds == null || selectedTypeIds.Count == 0) throw new ArgumentNullException("SelectedTypeIds");
            if (selectedObjectIds == null || selectedObjectIds.Count == 0) throw new ArgumentNullException("SelectedObjectIds");
            _result = new GroupedObjectsList();
            // The removal list is shared with the caller through the out parameter and keeps
            // growing during the recursion.
            _removalOrder = objectForRemoval = new List<Guid>();
            for (int index = 0; index < selectedTypeIds.Count; index++)
            {
                _removalOrder.Add(selectedTypeIds[index]);
                _removalOrder.Add(selectedObjectIds[index]);
            }

            // Relations are collected inside SpsBizLogicSecurityContext.
            using (new SpsBizLogicSecurityContext())
            {
                // Collect all related types and objects.
                CollectRelatedObjectsRecursive(selectedTypeIds, selectedObjectIds);
            }
            return _result;
        }

        /// <summary>
        /// Groups the objects by type.
        /// </summary>
        /// <param name="typeIds">The type ids.</param>
        /// <param name="objectIds">The group of objects.</param>
        /// <returns></returns>
        public static GroupedObjectsList GroupObjectsByType(IList<Guid> typeIds, IList<Guid> objectIds)
        {
            GroupedObjectsList groupedObjects = new GroupedObjectsList();
            for (int i = 0; i < typeIds.Count; i++)
            {
                List<Guid> objects;
                if (!groupedObjects.TryGetValue(typeIds[i], out objects))
                {
                    objects = new List<Guid>();
                    groupedObjects.Add(typeIds[i], objects);
                }
                objects.Add(objectIds[i]);
            }
            return groupedObjects;
        }

        protected virtual Guid[] ManuallyCollectRelatedItems(Guid typeId, IList<Guid> objectIds)
        {
            return new Guid[0];
        }

        protected void RemoveCollectedObjects()
        {
            // Walks the pairs from the end, so dependents collected later are deleted before the
            // objects they depend on.
            for (int index = _removalOrder.Count - 2; index >= 0; index -= 2)
            {
                SPSObject objectToRemove = ObjectRequest.GetSPSObject(_removalOrder[index], _removalOrder[index + 1]);
                objectToRemove.Delete();
            }
        }

        /// <summary>
        /// Recursive method for collecting objects connected with passed object collection.
        /// </summary>
        private void CollectRelatedObjectsRecursive(IList<Guid> typeIds, IList<Guid> objectIds)
        {
            // Recursion stops once a pass finds no new objects. Because of the duplicate checks,
            // every object is expanded only once.
            if (typeIds.Count == 0) return;
            GroupedObjectsList groupedObjects = GroupObjectsByType(typeIds, objectIds);
            List<Guid> types = new List<Guid>();
            List<Guid> ids = new List<Guid>();
            // parse each type from the collection
            foreach (KeyValuePair<Guid, List<Guid>> pair in groupedObjects)
            {
                Guid typeId = pair.Key;
                String inPhrase = BuildInCondition(pair.Value);

                if (_relatedObjectsDescription.ContainsKey(typeId))
                {
                    List<String> relatedTypes = new List<String>(_relatedObjectsDescription[typeId]);
                    for (int i = 0; i < relatedTypes.Count; i++)
                    {
                        // Each relation expression is restricted to the current ids, and all of
                        // them are joined with OR into one query per type.
                        relatedTypes[i] += ".[Expression-ObjectID] " + inPhrase;
                    }
                    DataTable dataTable = FragmentRequest.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "TypeID, UsedInType", String.Join(" OR ", relatedTypes.ToArray()));
                    foreach (DataRow row in dataTable.Rows)
                    {
                        Guid fieldType = (Guid)row["TypeID"];
                        Guid fieldObject = (Guid)row["UsedInType"];
                        if (AddObjectToResult(fieldType, fieldObject))
                        {
                            types.Add(fieldType);
                            ids.Add(fieldObject);
                        }
                    }
                }
                if (_relatedFragmentsDescription.ContainsKey(typeId))
                {
                    foreach (KeyValuePair<Guid, String> relatedFragment in _relatedFragmentsDescription[typeId])
                    {
                        DataTable dataTable = FragmentRequest.SimpleLoad(relatedFragment.Key, "ID", relatedFragment.Value + ".[Expression-ObjectID] " + inPhrase);
                        foreach (DataRow row in dataTable.Rows)
                        {
                            Guid fieldObject = (Guid)row["ID"];
                            // Fragments are deduplicated by id alone against the flat list, and
                            // that list holds both type ids and object ids.
                            if (!_removalOrder.Contains(fieldObject))
                            {
                                _removalOrder.Add(relatedFragment.Key);
                                _removalOrder.Add(fieldObject);
                            }
                        }
                    }
                }
                //  Parmanent objects which are related to 'type ' and 'object'
                Guid[] parmanentPair = ManuallyCollectRelatedItems(typeId, pair.Value);
                // Handles ManuallyCollectRelatedItems results as pairs; a trailing odd element is
                // ignored.
                for (int i = 0; i < parmanentPair.Length - 1; i += 2)
                {
                    Guid relatedType = parmanentPair[i];
                    Guid relatedId = parmanentPair[i + 1];
                    // if we have an object
                    if (SPSDataEngineSchemaReader.ObjectTypes.Contains(relatedType))
                    {
                        // if we collected new object add it for next itreration 
                        if (AddObjectToResult(relatedType, relatedId))
                        {
                            types.Add(relatedType);
                            ids.Add(relatedId);
                        }
                    }
                    else
                    {
                        // add it for removal
                        if (!_removalOrder.Contains(relatedId))
                        {
                            _removalOrder.Add(relatedType);
                            _removalOrder.Add(relatedId);
                        }
                    }
                }
            }
            CollectRelatedObjectsRecursive(types, ids);
        }

        /// <summary>
        /// Builds a quoted list, for example two ids give " IN ('a','b')".
        /// </summary>
        private static String BuildInCondition(IList<Guid> ids)
        {
            StringBuilder b = new StringBuilder();
            b.Append(" IN (");
            for (int i = 0; i < ids.Count; i++)
            {
                if (i != 0) b.Append(",");
                b.AppendFormat("'{0}'", ids[i]);
            }
            b.Append(")");
            return b.ToString();
        }

        private bool AddObjectToResult(Guid typeId, Guid objectId)
        {
            // Returns true only for an object not seen before. Only those are expanded again in
            // the next recursion.
            if (_removalOrder.Contains(objectId)) return false;
            List<Guid> objects;
            if (!_result.TryGetValue(typeId, out objects))
            {
                objects = new List<Guid>();
                _result.Add(typeId, objects);
            }
            if (objects.Contains(objectId)) return false;
            objects.Add(objectId);
            _removalOrder.Add(typeId);
            _removalOrder.Add(objectId);
            return true;
        }
    }
}
