/*
 * Adds fragments of one data definition either to an existing object or as standalone records, and
 * holds the shared DataObjectOperation logic for creating, updating and removing fragments and
 * objects. The CreateFragments activity resolves its target object from ObjectID through a class
 * lookup in SPSCommonClassBase, unless HasObjectId is set. It then passes the configured items to
 * DataObjectOperation.CreateFragments and writes the new IDs to FragmentIDs. Fragments meant for
 * an object are attached with AddToObject, and the object is then saved by one Update call, which
 * CreateFragments, CreateObject and UpdateObject each make after filling. ApplyObjectConfiguration
 * sends single fragments to fill-or-add and multi fragments to remove, update and add, picking
 * targets through GetRelatedMultifragments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Activities;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Data.ManageObjects;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Returns without setting FragmentIDs when no items are configured, no object ID resolves, or
    /// the object's class row is missing; each case logs a warning.
    /// </summary>
    [DisplayName("Create Fragments")]
    public class CreateFragments : ObjectReferenceActivity
    {
        /// <summary>
        /// When non-null, the ObjectID lookup is skipped and obj stays null, so fragments are
        /// created standalone; it also satisfies the CacheMetadata check in place of ObjectID.
        /// </summary>
        [Browsable(false)]
        public string HasObjectId { get; set; }

        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Fragment Data Definition")]
        public string DataDefinition { get; set; }

        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("Configure Fragments")]
        public AddFragments AddFragments { get; set; }

        [Category("Input")]
        [DisplayName("Object ID")]
        public ObjectReference ObjectID { get; set; }

        [Category("Output")]
        [DisplayName("Fragment IDs")]
        public OutArgument<IEnumerable<Guid>> FragmentIDs { get; set; }

        public CreateFragments()
        {
            DisplayName = "Create Fragments";
        }

        protected override void Execute(NativeActivityContext context)
        {
            var executor = context.GetExtension<IExtensionExecutor>();
            using (var scope = executor.CreateContextScope(context))
            {
                if (AddFragments == null || AddFragments.Items == null || AddFragments.Items.Count == 0)
                {
                    LogManager.Log.Warning("CreateFragments activity in Workflow Instance {0} skipped as Adding Fragments ae not configured", scope.Extention.ProcessId);
                    return;
                }

                var database = executor.Get<IDbProvider>();
                IDbObject obj = null;
                var processor = CreateObjectReferenceProcessor(context);

                // Loading the object needs both its ID, resolved from ObjectID, and its class
                // TypeID, read from the SPSCommonClassBase row.
                if (HasObjectId == null)
                {
                    var objId = processor.GetConfigureationItemId(ObjectID);
                    if (objId == Guid.Empty)
                    {
                        LogManager.Log.Warning("CreateFragments activity in Workflow Instance {0} skipped as no Object is seleted", scope.Extention.ProcessId);
                        return;
                    }

                    // find the class of the object
                    var itemTable = database.GetData("SPSCommonClassBase", "TypeID", string.Format("[Expression-ObjectID] = '{0}'", objId));

                    // Without that row the class is unknown, so GetSpsObject cannot be called and
                    // the activity stops.
                    if (itemTable.Rows.Count == 0)
                    {
                        LogManager.Log.Warning("No Object detected to update with ID = '{0}' in Workflow Instance {1}. Please ensure your CI contains SPSCommonClassBase data definition.", objId, scope.Extention.ProcessId);
                        return;
                    }

                    var classId = (Guid)itemTable.Rows[0]["TypeID"];
                    obj = database.GetSpsObject(classId, objId);
                }

                var operation = new DataObjectOperation(processor);
                var ids = operation.CreateFragments(DataDefinition, AddFragments, obj);
                FragmentIDs.Set(context, ids);
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // At least one of ObjectID and HasObjectId must be set. The message uses the
            // DisplayName attribute ("Object ID") or falls back to the property name, and the
            // false argument makes it an error, not a warning.
            if (ObjectID == null && HasObjectId == null)
            {
                var prop = GetType().GetProperty("ObjectID");
                var displayNameAttr = prop.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
                var displayName = displayNameAttr == null ? prop.Name : displayNameAttr.DisplayName;
                var err = new System.Activities.Validation.ValidationError(string.Format("Property '{0}' is mandatory.", displayName), false, displayName);
                metadata.AddValidationError(err);
            }
        }
    }

    public partial class DataObjectOperation
    {
        private readonly IDbProvider _dbProvider;

        public ObjectReferenceProcessor Processor { get; private set; }

        public DataObjectOperation(ObjectReferenceProcessor processor)
        {
            Processor = processor;
            _dbProvider = processor.Context.GetExtension<IExtensionExecutor>().Get<IDbProvider>();
        }

        /// <summary>
        /// Returns created IDs in item order. A null spsObject makes each fragment standalone and
        /// saved on its own; otherwise all are attached and the object is saved once.
        /// </summary>
        public Guid[] CreateFragments(string dataDefinition, AddFragments fragments, IDbObject spsObject)
        {
            if (fragments == null) return new Guid[0];

            var ids = spsObject == null ? CreateSingleFragments(dataDefinition, fragments.Items) : AddSingleFragmentsToObject(dataDefinition, fragments.Items, spsObject);

            // The object is saved only when at least one fragment was attached, so an empty item
            // list causes no write.
            if (ids.Count > 0 && spsObject != null)
            {
                spsObject.Update();
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Each fragment gets a fresh Guid and is written by its own Update call before its ID is
        /// read back.
        /// </summary>
        private IList<Guid> CreateSingleFragments(string dataDefinition, IEnumerable<SingleFragment> fragments)
        {
            var ids = new List<Guid>();
            foreach (var fragment in fragments)
            {
                var dbFrag = _dbProvider.CreateFragment(dataDefinition, Guid.NewGuid());
                FillFragment(fragment.Attributes, dbFrag, dataDefinition, true);
                dbFrag.Update();

                ids.Add((Guid)dbFrag["ID"]);
            }

            return ids;
        }

        /// <summary>
        /// Attaches fragments without saving spsObject; the callers in this class call
        /// spsObject.Update afterwards. A null list yields an empty array.
        /// </summary>
        private IList<Guid> AddSingleFragmentsToObject(string dataDefinition, IList<SingleFragment> fragments, IDbObject spsObject)
        {
            if (fragments == null) return new Guid[0];

            var ids = new List<Guid>();
            foreach (var fragment in fragments)
            {
                var frag = spsObject.CreateFragment(dataDefinition);
                FillFragment(fragment.Attributes, frag, dataDefinition, true);
                frag.AddToObject();

                ids.Add((Guid)frag["ID"]);
            }
            return ids;
        }

        /// <summary>
        /// Updates standalone fragments chosen by the configuration and returns their IDs. Filter
        /// wins over ReferencedObjects; when neither yields an expression only AllObjects lets it
        /// go on, and GetData then gets a null expression. No configuration or no attributes
        /// returns an empty array.
        /// </summary>
        public IEnumerable<Guid> UpdateFragments(string dataDefinition, UpdateFragments fragments)
        {
            var conf = fragments.Configuration;

            if (conf == null || fragments.Attributes == null || fragments.Attributes.Count == 0)
            {
                return new Guid[0];
            }

            string expression = null;

            if (conf.Filter != null)
            {
                expression = Processor.GenerateObjectExpression(conf.Filter);
            }
            else if (conf.ReferencedObjects != null)
            {
                // When no referenced IDs resolve, expression stays null and the AllObjects check
                // below decides.
                var objectIds = Processor.GetMultipleObjectIds(conf.ReferencedObjects);
                if (objectIds.Length > 0)
                {
                    expression = Valnonex.Common.AsqlHelper.BuildInCondition("ID", objectIds);
                }
            }

            if (expression == null && !conf.AllObjects)
            {
                return new Guid[0];
            }

            var data = _dbProvider.GetData(dataDefinition, "ID", expression);
            var fragmentIds = new List<Guid>();

            if (data.Rows.Count > 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    var id = (Guid)row["ID"];
                    var fragment = _dbProvider.GetSpsFragmentForUpdate(dataDefinition, id);
                    FillFragment(fragments.Attributes, fragment, dataDefinition, false);
                    fragmentIds.Add(id);
                    fragment.Update();
                }
            }

            return fragmentIds.ToArray();


        }

        /// <summary>
        /// Returns matching IDs, not an expression. A filter is ANDed with both sides
        /// parenthesized: "A OR B" with "X" gives "(A OR B) AND (X)", so the OR cannot widen the
        /// filter. A null conf returns an empty array.
        /// </summary>
        private IList<Guid> GetUpdateRemoveWhereExpression(ObjectExpression conf, string dataDefinition, string filter = null)
        {
            string expression = null;

            if (conf == null)
            {
                return new Guid[0];
            }

            expression = Processor.GenerateObjectExpression(conf);

            if (filter != null)
            {
                expression = string.Format("({0}) AND ({1})", expression, filter);
            }

            var result = _dbProvider.GetData(dataDefinition, "ID", expression);
            return result.Rows.Cast<DataRow>().Select(row => (Guid)row["ID"]).ToArray();
        }

        /// <summary>
        /// isCreated true skips multi-fragment removal and update, since a new object has nothing
        /// to remove; the object is saved once.
        /// </summary>
        public Guid CreateObject(string schemaType, ObjectConfiguration objectConfiguration)
        {
            var spsObj = _dbProvider.CreateSpsObject(schemaType);
            ApplyObjectConfiguration(objectConfiguration, spsObj, true);
            spsObj.Update();

            return spsObj.ID;
        }

        public void UpdateObject(ObjectConfiguration configuration, IDbObject spsObj)
        {
            ApplyObjectConfiguration(configuration, spsObj, false);
            spsObj.Update();
        }

        /// <summary>
        /// A single fragment fills the object's fragment at index 0 for its definition, or adds one
        /// when none exists. A multi fragment on an existing object deletes, then updates, then
        /// adds; other fragment types are ignored.
        /// </summary>
        private void ApplyObjectConfiguration(ObjectConfiguration objectConfiguration, IDbObject spsObject, bool isCreated)
        {
            foreach (var fragment in objectConfiguration.Fragments)
            {
                var singleFragment = fragment as SingleFragment;

                if (singleFragment != null)
                {
                    if (spsObject[fragment.DataDefinition, 0] != null)
                    {
                        FillFragment(singleFragment.Attributes, spsObject[fragment.DataDefinition, 0], fragment.DataDefinition, isCreated);
                    }
                    else
                    {
                        AddSingleFragmentsToObject(fragment.DataDefinition, new[] { singleFragment }, spsObject);
                    }
                }

                else if (fragment is MultiFragment)
                {
                    var multiFragment = fragment as MultiFragment;
                    if (!isCreated)
                    {
                        if (multiFragment.RemoveFragments != null)
                        {
                            var selectedIds = GetRelatedMultifragments(multiFragment.RemoveFragments.Configuration, spsObject, multiFragment.DataDefinition);
                            foreach (var id in selectedIds)
                            {
                                spsObject.DeleteFragment(multiFragment.DataDefinition, id);
                            }
                        }

                        // Selection runs after the deletions above, so removed fragments are not
                        // looked up for update; a missing or empty attribute list skips the
                        // update.
                        if (multiFragment.UpdateFragments != null && multiFragment.UpdateFragments.Attributes != null && multiFragment.UpdateFragments.Attributes.Count > 0)
                        {
                            var selectedIds = GetRelatedMultifragments(multiFragment.UpdateFragments.Configuration, spsObject, multiFragment.DataDefinition);
                            foreach (var id in selectedIds)
                            {
                                var updateFragment = spsObject[multiFragment.DataDefinition, id];
                                FillFragment(multiFragment.UpdateFragments.Attributes, updateFragment, multiFragment.DataDefinition, false);
                            }
                        }
                    }

                    // Adding comes last, so new fragments are never selected for deletion or
                    // overwritten in the same pass.
                    if (multiFragment.AddFragments != null && multiFragment.AddFragments.Items != null)
                    {
                        AddSingleFragmentsToObject(fragment.DataDefinition, multiFragment.AddFragments.Items, spsObject);
                    }
                }

            }
        }

        /// <summary>
        /// Returns IDs of spsObject's own fragments in its fragment order. Candidates come from
        /// Filter, limited to this object via ObjectID, or else ReferencedObjects; AllObjects takes
        /// all. Example: the object holds F1, F2 and F3, and the referenced IDs are F2 and F9; only
        /// F2 is returned, as F9 is not among its fragments.
        /// </summary>
        private IList<Guid> GetRelatedMultifragments(UpdateRemoveConfiguration conf, IDbObject spsObject, string dataDefinition)
        {
            IList<Guid> objIds = new List<Guid>();

            if (conf.Filter != null)
            {
                objIds = GetUpdateRemoveWhereExpression(conf.Filter, dataDefinition, string.Format("[Expression-ObjectID] = '{0}'", spsObject.ID));
            }
            else if (conf.ReferencedObjects != null)
            {
                objIds = Processor.GetMultipleObjectIds(conf.ReferencedObjects);
            }

            var selectedIds = new List<Guid>();
            // With no candidates and AllObjects false, nothing is selected and the fragment count
            // is never read.
            if (objIds.Count > 0 || conf.AllObjects)
            {
                var fragCount = spsObject.GetFragmentCount(dataDefinition);

                for (int i = 0; i < fragCount; i++)
                {
                    var fragId = (Guid)spsObject[dataDefinition, i]["ID"];
                    if (conf.AllObjects || objIds.Contains(fragId))
                    {
                        selectedIds.Add(fragId);
                    }
                }
            }
            return selectedIds;
        }

    }
}
