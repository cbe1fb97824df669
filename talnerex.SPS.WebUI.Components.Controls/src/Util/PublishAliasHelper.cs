/*
 * Takes target objects as type ID and object ID pairs, looks up the dialog tab row whose
 * Expression-ObjectID matches each object, and collects the type/object pairs of the related tabs.
 * Each target is then copied onto every one of those pairs. All results go into the shared
 * _relatedObjects list, which BoundTypeIDs and BoundObjectIDs read. PrepareReferenceObjects must
 * run before those properties return anything beyond the constructor's arrays.
 */
using System;
using System.Collections.Generic;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
    /// <summary>
    /// Helper, used for collecting the objects of alias dialog tabs related to the target objects and copying them.
    /// </summary>
    public class PublishAliasHelper
    {
        /// <summary>
        /// Every query in this class goes to this dialog tab table.
        /// </summary>
        private const string _tabTableName = "SPSContentClassObjectDialogTab";

        /// <summary>
        /// Parallel arrays: index i of _typeIDs and _objectIDs forms one target pair. The loops run
        /// to _typeIDs.Length, so _objectIDs must be at least as long.
        /// </summary>
        private Guid[] _typeIDs = null;
        private Guid[] _objectIDs = null;

        #region related objects

        /// <summary>
        /// Key is a type ID and value an object ID. The list order fixes the order of both Bound
        /// arrays. The list is never cleared, so a second PrepareReferenceObjects call appends the
        /// referenced pairs again.
        /// </summary>
        private List<KeyValuePair<Guid, Guid>> _relatedObjects = new List<KeyValuePair<Guid, Guid>>();

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeID">ID of target object type.</param>
        /// <param name="objectID">ID of target object.</param>
        public PublishAliasHelper(Guid typeID, Guid objectID) {
            _typeIDs = new Guid[1] { typeID };
            _objectIDs = new Guid[1] { objectID };
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeIDs">IDs of target object types.</param>
        /// <param name="objectIDs">IDs of target objects.</param>
        public PublishAliasHelper(Guid[] typeIDs, Guid[] objectIDs) {
            _typeIDs = typeIDs;
            _objectIDs = objectIDs;
        }


        /// <summary>
        /// Collects the objects referenced by the target objects and copies the target objects to them.
        /// </summary>
        public void PrepareReferenceObjects() {
            // First pass: a target with no referenced objects is neither recorded nor copied.
            for (int i = 0; i < _typeIDs.Length; i++) {
                Guid typeID = _typeIDs[i];
                Guid objectID = _objectIDs[i];
                List<KeyValuePair<Guid, Guid>> referencedObjects = FindReferencedObjects(objectID);
                if (referencedObjects.Count > 0) {
                    _relatedObjects.AddRange(referencedObjects);
                    CopyObject(typeID, objectID, referencedObjects, null);
                }
            }
            // Second pass appends each target pair after the referenced ones unless it is already
            // present. For example, target (T1,O1) with references (A,X) and (B,Y) gives
            // [(A,X),(B,Y),(T1,O1)].
            for (int i = 0; i < _typeIDs.Length; i++) {
                KeyValuePair<Guid, Guid> item = new KeyValuePair<Guid, Guid>(_typeIDs[i], _objectIDs[i]);
                if (!_relatedObjects.Contains(item)) {
                    _relatedObjects.Add(item);
                }
            }
        }

        /// <summary>
        /// One AliasObjectCopyHelper is built per related pair, copying the source object onto that
        /// pair. PrepareReferenceObjects passes a null transaction here.
        /// </summary>
        private void CopyObject(Guid typeID, Guid objectID, List<KeyValuePair<Guid, Guid>> relatedObjects, SPSTransaction transaction) {
            foreach (KeyValuePair<Guid, Guid> pair in relatedObjects) {
                AliasObjectCopyHelper copy = new AliasObjectCopyHelper(typeID, objectID, pair.Key, pair.Value);
                copy.Copy(true, transaction);
            }
        }

        /// <summary>
        /// Gets list of bound type IDs.
        /// </summary>
        public Guid[] BoundTypeIDs {
            get {
                // The count is zero only before PrepareReferenceObjects has run or when there are
                // no targets. In that case the constructor's array instance itself is returned.
                if (_relatedObjects.Count == 0) {
                    return _typeIDs;
                }
                else {
                    // Keys are taken in list order, so entry i lines up with entry i of
                    // BoundObjectIDs.
                    Guid[] boundTypes = new Guid[_relatedObjects.Count];
                    int i = 0;
                    foreach (KeyValuePair<Guid, Guid> item in _relatedObjects) {
                        boundTypes[i++] = item.Key;
                    }
                    return boundTypes;
                }
            }
        }

        /// <summary>
        /// Gets list of bound object IDs.
        /// </summary>
        public Guid[] BoundObjectIDs {
            get {
                if (_relatedObjects.Count == 0) {
                    return _objectIDs;
                }
                else {
                    Guid[] boundObjects = new Guid[_relatedObjects.Count];
                    int i = 0;
                    foreach (KeyValuePair<Guid, Guid> item in _relatedObjects) {
                        boundObjects[i++] = item.Value;
                    }
                    return boundObjects;
                }
            }
        }

        /// <summary>
        /// Only the first tab row that matches the object is used; any further matches are ignored.
        /// </summary>
        private List<KeyValuePair<Guid, Guid>> FindReferencedObjects(Guid objectID) {
            List<KeyValuePair<Guid, Guid>> retValue = new List<KeyValuePair<Guid, Guid>>();
            // find required tab
            FragmentRequestList reqList = LoadFragment(_tabTableName, string.Format("[Expression-ObjectID]  = '{0}'", objectID), "");
            if (reqList.ListDataSet.Tables.Count > 0) {
                if (reqList.ListDataSet.Tables[0].Rows.Count > 0) {
                    // A non-null AliasTab makes this tab a child of another tab. The result is
                    // then the parent tab's pair plus its sibling tabs, with the tab's own ID
                    // excluded so the tab is not listed again.
                    if (reqList.ListDataSet.Tables[0].Rows[0]["AliasTab"] != DBNull.Value) {
                        // parent found
                        PrepareParentTab((Guid)reqList.ListDataSet.Tables[0].Rows[0]["AliasTab"], retValue);
                        // browse thru children...
                        FindChildrenTabs((Guid)reqList.ListDataSet.Tables[0].Rows[0]["AliasTab"], retValue, string.Format("ID <> '{0}'", reqList.ListDataSet.Tables[0].Rows[0]["ID"]));
                    } else {
                        // dive thru children
                        FindChildrenTabs((Guid)reqList.ListDataSet.Tables[0].Rows[0]["ID"], retValue);
                    }
                }
            }
            return retValue;
        }

        private void PrepareParentTab(Guid fragmentID, ICollection<KeyValuePair<Guid, Guid>> objects) {
            FragmentRequest fReq = new FragmentRequest(_tabTableName, fragmentID, ColumnSelectOption.UsePredefinedColumns, "");
            fReq.Load();
            // An empty fragment adds nothing, so a missing parent tab leaves the list unchanged.
            if (!fReq.SpsFragment.IsEmpty) {
                Guid typeID = (Guid)fReq.SpsFragment["Expression-TypeID"];
                Guid objectID = (Guid)fReq.SpsFragment["Expression-ObjectID"];
                KeyValuePair<Guid, Guid> item = new KeyValuePair<Guid, Guid>(typeID, objectID);
                objects.Add(item);
            }
        }

        private void FindChildrenTabs(Guid fragmentID, List<KeyValuePair<Guid, Guid>> objects) {
            FindChildrenTabs(fragmentID, objects, string.Empty);
        }

        private void FindChildrenTabs(Guid fragmentID, List<KeyValuePair<Guid, Guid>> objects, string whereClause) {
            // The extra clause is joined with And. For example, AliasTab = 'P' And ID <> 'C'
            // selects every child of P except C.
            FragmentRequestList reqList = LoadFragment(_tabTableName, String.Format("AliasTab  = '{0}'{1}", fragmentID, (!String.IsNullOrEmpty(whereClause) ? String.Format(" And {0}", whereClause) : "")), "");
            if (reqList.ListDataSet.Tables.Count > 0) {
                if (reqList.ListDataSet.Tables[0].Rows.Count > 0) {
                    foreach (System.Data.DataRow currentRow in reqList.ListDataSet.Tables[0].Rows) {
                        objects.Add(new KeyValuePair<Guid, Guid>((Guid)currentRow["Expression-TypeID"], (Guid)currentRow["Expression-ObjectID"]));
                    } // row loop
                }
            }
        }

        /// <summary>
        /// The request loads the display columns plus additionalCols. A null or empty
        /// whereExpression leaves the request unfiltered.
        /// </summary>
        private FragmentRequestList LoadFragment(string className, string whereExpression, string additionalCols) {
            FragmentRequestList reqList = new FragmentRequestList();
            FragmentRequestBase reqBase = new FragmentRequestBase(className, ColumnSelectOption.Display, additionalCols);
            if (!string.IsNullOrEmpty(whereExpression)) reqBase.Where = whereExpression;
            reqList.Add(reqBase);
            reqList.Load();
            return reqList;
        }
    }
}
