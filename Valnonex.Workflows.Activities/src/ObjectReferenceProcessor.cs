/*
 * Resolves the object and pickup references configured on a workflow activity into concrete values
 * (object IDs, pickup integers, blobs or strings) and renders HTML resource texts with placeholder
 * values and dynamic tables filled in. A reference's value comes from one of three sources: a
 * fixed value on the reference, an in-argument looked up by ArgumentKey and evaluated against the
 * activity context, or an ASQL query run through the data reader provider. The public single-value
 * getters wrap their input in one-element arrays and pass it to the generic GetMultipleData, which
 * dispatches on the reference's runtime type and filters the items by type. HTML rendering goes
 * from GenerateFinalHtml to SetTextPlaceholders. Both use a placeholder cache keyed by activity,
 * property and culture, plus a static prototype cache, and rendering runs under a static lock that
 * every instance shares.
 */
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.Platform.Schema;
using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;
using Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager;
using Valnonex.Workflows.Contracts;
using System;
using System.Activities;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Workflows.Activities.Common.Managers;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Each instance serves one activity execution. The context, argument map and activity ID given
    /// to the constructor are used by every call, and ActivityId keys all placeholder cache entries
    /// this class reads or writes.
    /// </summary>
    public class ObjectReferenceProcessor
    {
        /// <summary>
        /// Maps argument keys to the activity's in-arguments. References resolve by looking up
        /// their ArgumentKey here and evaluating the argument against Context, and
        /// SetTextPlaceholders turns every entry into a placeholder value.
        /// </summary>
        private readonly IDictionary<string, InArgument> _internalArgs;
        public ActivityContext Context { get; }
        public Guid ActivityId { get; }

        public ObjectReferenceProcessor(ActivityContext context, IDictionary<string, InArgument> internalArgs, Guid activityId)
        {
            Context = context;
            _internalArgs = internalArgs;
            ActivityId = activityId;
        }

        /// <summary>
        /// Resolves a reference to one ID, returning Guid.Empty for a null reference.
        /// </summary>
        public Guid GetConfigureationItemId(ObjectReference objectReference)
        {
            if (objectReference == null)
            {
                return Guid.Empty;
            }

            // special handling for dynamic obj ref of configuration item
            if (objectReference is DynamicObjectReference)
            {
                // For a dynamic reference the result schema type is forced to Object, and the
                // descriptor is created if it is missing. GetDynamicRelatedObjectIds then adds the
                // TypeID condition when a result schema name is set, and rewrites an ID column to
                // [Expression-ObjectID] for non-Valnonex base types. The passed reference is
                // changed in place, so the new type remains on it for later calls.
                if (objectReference.ResultSchemaObject == null)
                    objectReference.ResultSchemaObject = new SchemaObjectDescriptor();
                // for dynamic object reference result schema must be set to object type
                objectReference.ResultSchemaObject.SchemaObjectType = SchemaObjectType.Object;
            }

            // From here the call follows the same path as any other single-ID lookup.
            return GetSingleObjectId(objectReference);
        }

        /// <summary>
        /// Returns the first non-empty ID resolved from the reference, or Guid.Empty when the
        /// reference is null or yields nothing. A dynamic reference that matches several rows still
        /// returns only the first ID in query order.
        /// </summary>
        public Guid GetSingleObjectId(ObjectReference objectReference)
        {
            if (objectReference == null)
            {
                return Guid.Empty;
            }

            // The call goes through the array overload, so empty IDs are already removed before
            // the first item is taken.
            var result = GetMultipleObjectIds(new[] { objectReference });
            return result.Length > 0 ? result[0] : Guid.Empty;
        }

        /// <summary>
        /// Resolves a reference to a single value. A string result is returned whole; taking the
        /// first item of it would give only its first character, because a string is enumerable.
        /// Any other result gives its first item, or null when it is empty. For example, an input
        /// argument holding "abc" returns "abc", and one holding an int array {4, 5} returns 4.
        /// </summary>
        public object GetObjectReferenceData(ObjectReference objectReference)
        {
            IEnumerable data = GetMultipleData(objectReference);
            if (data is string)
            {
                return data;
            }
            return data?.Cast<object>().FirstOrDefault();
        }

        /// <summary>
        /// Concatenates the IDs of all references in order and then drops Guid.Empty entries.
        /// Duplicates across references are kept: static references with IDs A, Empty and A give
        /// [A, A]. A null sequence yields an empty array.
        /// </summary>
        public Guid[] GetMultipleObjectIds(IEnumerable<ObjectReference> relatedObjects, IEnumerable<Guid> dynamicContextObjectIds = null)
        {
            var relatedObjectIds = new List<Guid>();
            if (relatedObjects != null)
            {
                foreach (var relatedObject in relatedObjects)
                {
                    // The same context ID restriction is passed to every reference; only dynamic
                    // references use it.
                    relatedObjectIds.AddRange(GetMultipleObjectIds(relatedObject, dynamicContextObjectIds));
                }
            }

            return relatedObjectIds.Where(o => o != Guid.Empty).ToArray();
        }

        /// <summary>
        /// Only Guid items are kept, because GetMultipleData&lt;Guid&gt; filters with OfType.
        /// Argument values of other types, such as strings holding GUID text, produce no IDs.
        /// </summary>
        public IEnumerable<Guid> GetMultipleObjectIds(ObjectReference relatedObject, IEnumerable<Guid> dynamicContextObjectIds = null)
        {
            if (relatedObject == null)
            {
                return new Guid[0];
            }

            return GetMultipleData<Guid>(new[] { relatedObject }, dynamicContextObjectIds);
        }

        /// <summary>
        /// Returns the first integer resolved from the reference, or null when none resolves. A
        /// null reference is wrapped in the array and yields nothing through GetMultipleData's null
        /// branch.
        /// </summary>
        public int? GetPickupValue(PickupReference reference)
        {
            var values = GetMultiplePickupValues(new[] { reference });
            return (values?.Length > 0) ? values[0] : new int?();
        }

        /// <summary>
        /// Returns null rather than an empty array when the sequence itself is null. Items that are
        /// not int are dropped, except static pickup strings: typeof(int) is passed as the expected
        /// type, so they are parsed. A static value "12" gives 12, and "abc" gives nothing.
        /// </summary>
        public int[] GetMultiplePickupValues(IEnumerable<PickupReference> references)
        {
            if (references != null)
            {
                return GetMultipleData<int>(references).ToArray();
            }
            return null;
        }
        /// <summary>
        /// When nothing resolves, returns a new plain object instance rather than null.
        /// </summary>
        public object GetGeneralPickupValue(PickupReference reference)
        {
            var values = GetMultipleGeneralPickupValues(new[] { reference });
            return (values?.Length > 0) ? values[0] : new object();
        }

        /// <summary>
        /// Every non-null item is kept, because OfType&lt;object&gt; drops only null entries. An
        /// argument that evaluates to null therefore contributes no item.
        /// </summary>
        public object[] GetMultipleGeneralPickupValues(IEnumerable<PickupReference> references)
        {
            if (references != null)
            {
                return GetMultipleData<object>(references).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Only input-variable and expression references can supply a blob; the argument is
        /// evaluated and returned when it is a byte array. A null or other reference type, a key
        /// missing from the argument map, or a value that is not a byte array all return null.
        /// </summary>
        public byte[] GetBlob(ObjectReference objectReference)
        {
            if (objectReference is InputVariableObjectReference)
            {
                var pickupRef = (InputVariableObjectReference)objectReference;
                if (_internalArgs.TryGetValue(pickupRef.ArgumentKey, out var arg))
                {
                    var record = arg.Get(Context);
                    if (record is byte[])
                    {
                        return (byte[])record;
                    }
                }
            }
            else if (objectReference is ExpressionObjectReference)
            {
                var exp = (ExpressionObjectReference)objectReference;
                if (_internalArgs.TryGetValue(exp.ArgumentKey, out var arg))
                {
                    var record = arg.Get(Context);
                    if (record is byte[])
                    {
                        return (byte[])record;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves each reference in turn, keeping the order of the references and of each one's
        /// results, and keeps only items of type T. typeof(T) is passed along so that static pickup
        /// strings can be parsed when int is requested.
        /// </summary>
        private IEnumerable<T> GetMultipleData<T>(IEnumerable<ObjectReference> refs, IEnumerable<Guid> dynamicContextObjectIds = null)
        {
            var allDatas = new List<T>();
            if (refs != null)
            {
                foreach (var relatedObject in refs)
                {
                    var relatedObjectDatas = GetMultipleData(
                        relatedObject, dynamicContextObjectIds, typeof(T));
                    if (relatedObjectDatas != null)
                    {
                        // Null or mismatched items are removed here. An empty Guid array returned
                        // for an unresolved reference therefore adds nothing for other types.
                        allDatas.AddRange(relatedObjectDatas.OfType<T>());
                    }
                }
            }
            return allDatas;
        }

        /// <summary>
        /// Dispatches on the reference's runtime type and returns an untyped sequence that the
        /// callers filter. The type checks run in order, so a class deriving from more than one of
        /// these types takes the first matching branch. Null references, unknown types, and input
        /// or expression references whose key is missing all yield an empty Guid array.
        /// </summary>
        private IEnumerable GetMultipleData(
            ObjectReference relatedObject, IEnumerable<Guid> dynamicContextObjectIds = null, Type expectedItemType = null)
        {
            if (relatedObject == null)
            {
                return new Guid[0];
            }

            // A static reference always yields exactly its stored Id, even Guid.Empty; the public
            // ID getters filter that value out later.
            if (relatedObject is StaticObjectReference)
            {
                var entry = (StaticObjectReference)relatedObject;
                return new[] { entry.Id };
            }

            if (relatedObject is DynamicObjectReference)
            {
                var sqlQuery = (DynamicObjectReference)relatedObject;
                // A dynamic reference runs a data query; only this branch uses the context IDs.
                return GetDynamicRelatedObjectIds(sqlQuery, dynamicContextObjectIds);
            }

            if (relatedObject is InputVariableObjectReference)
            {
                var pickupRef = (InputVariableObjectReference)relatedObject;
                if (_internalArgs.TryGetValue(pickupRef.ArgumentKey, out var arg))
                {
                    var record = arg.Get(Context);
                    // A collection value is returned as it is, and a string counts as one because
                    // it is enumerable. Any other value, including null, is wrapped in a
                    // one-element array.
                    return record as IEnumerable ?? new[] { record };
                }
            }
            else if (relatedObject is ExpressionObjectReference)
            {
                var exp = (ExpressionObjectReference)relatedObject;
                if (_internalArgs.TryGetValue(exp.ArgumentKey, out var arg))
                {
                    var record = arg.Get(Context);
                    return record as IEnumerable ?? new[] { record };
                }
            }
            else if (relatedObject is StaticPickupReference)
            {
                object entry = ((StaticPickupReference)relatedObject).Value;
                // The value is parsed to int only when the caller expects int items; otherwise it
                // is returned unchanged. A string "5" requested as object stays a string.
                if (expectedItemType == typeof(int) && (entry is string) &&
                    Int32.TryParse((string)entry, out var intValue))
                {
                    return new[] { intValue };
                }
                return new[] { entry };
            }
            else if (relatedObject is InputVariablePickupReference)
            {
                // Unlike the object reference branches, only arrays and IList<T> types are
                // expanded, so a string or another enumerable that is not a list becomes a single
                // item. A null argument is added as a single null, which the OfType filter removes
                // later.
                string pickupRootArgumentKey = (relatedObject as InputVariablePickupReference).ArgumentKey;
                var result = new List<object>();
                if (_internalArgs.ContainsKey(pickupRootArgumentKey))
                {
                    object arg = _internalArgs[pickupRootArgumentKey].Get(Context);
                    // IList support added
                    if (arg != null && IsItemOfTypeCollection(arg))
                    {
                        result.AddRange((arg as IEnumerable).Cast<object>());
                    }
                    else
                    {
                        result.Add(arg);
                    }
                }

                // A missing argument key gives an empty list instead of an empty Guid array.
                return result;
            }
            else if (relatedObject is ExpressionPickupReference)
            {
                // Expands values the same way as the input-variable pickup branch above.
                string expressionRootArgumentKey = (relatedObject as ExpressionPickupReference).ArgumentKey;
                var result = new List<object>();
                if (_internalArgs.ContainsKey(expressionRootArgumentKey))
                {
                    object arg = _internalArgs[expressionRootArgumentKey].Get(Context);
                    // IList support added
                    if (arg != null && IsItemOfTypeCollection(arg))
                    {
                        result.AddRange((arg as IEnumerable).Cast<object>());
                    }
                    else
                    {
                        result.Add(arg);
                    }
                }

                return result;
            }
            else if (relatedObject is ResourceDescriptorObjectReference)
            {
                var resourceWorkspace = (relatedObject as ResourceDescriptorObjectReference);

                // The descriptor's Prefix serves as the property name for the placeholder cache.
                // Plain text is requested only when IsHtml is explicitly false, so a null IsHtml
                // keeps the HTML output.
                string value = this.GenerateStringFromResourceDescriptor(resourceWorkspace.ResourceDescriptor, resourceWorkspace.ResourceDescriptor.Prefix, resourceWorkspace.ResourceDescriptor.IsHtml.HasValue ? !resourceWorkspace.ResourceDescriptor.IsHtml.Value : false);
                return new[] { value };
            }

            return new Guid[0];
        }

        /// <summary>
        /// Builds an ASQL condition from up to three parts and adjusts the selected ID expression
        /// to match the result schema. It then queries the base schema object and returns the
        /// distinct IDs in first-seen order, optionally replaced by a second query against the
        /// result schema object.
        /// </summary>
        private IEnumerable<Guid> GetDynamicRelatedObjectIds(
            DynamicObjectReference relatedObject, IEnumerable<Guid> dynamicContextObjectIds)
        {
            var dataReader = Context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();
            var schemaReader = Context.GetExtension<IExtensionExecutor>().Get<ISchemaReaderProvider>();

            // allObjIdList only records IDs already seen, for de-duplication. lastObjIdList holds
            // the result, and the filter query may later replace its contents.
            var allObjIdList = new List<Guid>();
            var lastObjIdList = new List<Guid>();

            var condList = new List<string>();

            //Add context objects
            if (dynamicContextObjectIds?.Any() == true)
            {
                // Context IDs are matched against ID when the base schema is an Object, and
                // against [Expression-ObjectID] otherwise.
                var dynamicContextObjectExpression
                    = relatedObject.BaseSchemaObject.SchemaObjectType == SchemaObjectType.Object
                        ? "ID"
                        : "[Expression-ObjectID]";

                condList.Add(AsqlHelper.BuildInCondition(dynamicContextObjectExpression, dynamicContextObjectIds));
            }

            //Generate objects from predefined schema
            if (relatedObject.ResultSchemaObject != null
                && !string.IsNullOrWhiteSpace(relatedObject.ResultSchemaObject.SchemaObjectName)
                && relatedObject.ResultSchemaObject.SchemaObjectType == SchemaObjectType.Object)            // Query object
            {
                // Restricts the rows to the result type. For a base expression such as
                // "Owner.[Expression-ObjectID]", the prefix "Owner." is kept and the condition
                // Owner.T(SPSCommonClassBase).TypeID = '<id>' is added, with the type ID looked up
                // by the result schema name. A bare "[Expression-ObjectID]" gives an empty prefix.
                if (relatedObject.BaseObjectExpression.EndsWith("[Expression-ObjectID]"))
                {
                    var typeId = schemaReader.TypeGetIdFromName(relatedObject.ResultSchemaObject.SchemaObjectName);
                    condList.Add(string.Format("{0}T(SPSCommonClassBase).TypeID = '{1}'",
                        relatedObject.BaseObjectExpression.Substring(0, relatedObject.BaseObjectExpression.IndexOf("[Expression-ObjectID]")), typeId));
                }
            }

            //Build sql condition from where expression
            if (relatedObject.WhereExpression != null
                && !string.IsNullOrEmpty(relatedObject.WhereExpression.ExpressionTemplate))
            {
                // The where template is rendered with the activity's arguments through
                // GenerateObjectExpression.
                condList.Add(this.GenerateObjectExpression(relatedObject.WhereExpression));
            }

            // Each part is wrapped in parentheses and the parts are joined with AND, so parts A
            // and B give "(A) AND (B)". With no parts the condition is an empty string.
            string sqlCondition = condList.Any() ? "("+ String.Join(") AND (", condList.ToArray()) +")" : String.Empty;


            var baseExpression = relatedObject.BaseObjectExpression.Trim();

            // Stays false when there is no result schema, and then the expression below is used
            // unchanged.
            bool isValnonexType = false;

            // modify base object expression if needed to get Expression-ObjectID field instead of ID of real Valnonex type
            if (relatedObject.ResultSchemaObject != null)
            {
                // Is type Valnonex?
                isValnonexType = schemaReader.TypeExists(relatedObject.BaseSchemaObject.SchemaObjectName);
                // is Query Object
                if (!isValnonexType && relatedObject.ResultSchemaObject.SchemaObjectType == SchemaObjectType.Object)
                {
                    // For a base type that is not a Valnonex type and an Object result, an ID
                    // column is swapped for [Expression-ObjectID], ignoring case. "Owner.ID" loses
                    // its 3-character ".ID" and becomes "Owner.[Expression-ObjectID]", and a bare
                    // "ID" becomes "[Expression-ObjectID]".
                    if (baseExpression.EndsWith(".ID", StringComparison.CurrentCultureIgnoreCase))
                        baseExpression = baseExpression.Substring(0, baseExpression.Length - 3) + ".[Expression-ObjectID]";
                    else if (string.Compare(baseExpression, "ID", StringComparison.CurrentCultureIgnoreCase) == 0)
                        baseExpression = "[Expression-ObjectID]";
                }
                else if (isValnonexType || relatedObject.ResultSchemaObject.SchemaObjectType == SchemaObjectType.ReadOnlyObject) // is ObjectReference
                {
                    // The reverse swap: ".[Expression-ObjectID]" has 22 characters, so
                    // "Owner.[Expression-ObjectID]" becomes "Owner.ID", but only for a
                    // ReadOnlyObject result. A bare "[Expression-ObjectID]" becomes "ID" whether
                    // the base is a Valnonex type or the result is read-only.
                    if (baseExpression.EndsWith(".[Expression-ObjectID]", StringComparison.CurrentCultureIgnoreCase)
                        && relatedObject.ResultSchemaObject.SchemaObjectType == SchemaObjectType.ReadOnlyObject)
                        baseExpression = baseExpression.Substring(0, baseExpression.Length - 22) + ".ID";
                    else if (string.Compare(baseExpression, "[Expression-ObjectID]", StringComparison.CurrentCultureIgnoreCase) == 0)
                        baseExpression = "ID";
                }
            }

            var workflowContext = this.Context.GetExtension<IExtensionExecutor>();
            DataRow[] rows;
            // The main query runs inside a context scope created from the activity context, which
            // is disposed at the end of the block.
            using (workflowContext.CreateContextScope(Context))
            {
                // The select expression is aliased ObjId and read back as ObjID. DataRow column
                // lookup by name falls back to a case-insensitive match, so both spellings refer
                // to the same column.
                rows = dataReader.GetDataList(
                    relatedObject.BaseSchemaObject.SchemaObjectName,
                    baseExpression + " AS ObjId",
                    sqlCondition);

                foreach (var row in rows)
                {
                    // Rows whose value is not a Guid, such as DBNull, are skipped. Repeated IDs
                    // are kept once, at the position where they first appear.
                    if (row["ObjID"] is Guid)
                    {
                        var objectId = (Guid)row["ObjID"];
                        if (!allObjIdList.Contains(objectId))
                        {
                            allObjIdList.Add(objectId);
                            lastObjIdList.Add(objectId);
                        }
                    }
                }
            }

            // we have filter > get valid IDs from db with filter defined and switch query result row IDs by this
            if (!string.IsNullOrEmpty(relatedObject.Filter)
                && relatedObject.ResultSchemaObject != null
                && !string.IsNullOrEmpty(relatedObject.ResultSchemaObject.SchemaObjectName)
                && relatedObject.ResultSchemaObject.SchemaObjectType == SchemaObjectType.ReadOnlyObject
                && lastObjIdList.Any())
            {
                // Runs a second query on the result schema object, selecting by ID among the IDs
                // just found. Its rows replace the result completely, so IDs it does not return
                // are dropped and the order follows the second query.
                sqlCondition = AsqlHelper.BuildInCondition("ID", lastObjIdList);
                DataRow[] filteredRows = dataReader.GetDataList(
                    relatedObject.ResultSchemaObject.SchemaObjectName,
                    "ID As ObjID",
                    sqlCondition);

                lastObjIdList.Clear();
                // Only Guid values from the filter rows are taken.
                lastObjIdList.AddRange((filteredRows.Cast<DataRow>().Where(row => row["ObjID"] is Guid).Select(row => (Guid)row["ObjID"])));
            }

            return lastObjIdList.ToArray();
        }

        /// <summary>
        /// Same as GetMultipleObjectIds without context IDs: empty IDs are removed and duplicates
        /// kept.
        /// </summary>
        public Guid[] GetReferencedObjectIds(IEnumerable<ObjectReference> objectReferences)
        {
            return this.GetMultipleObjectIds(objectReferences);
        }

        /// <summary>
        /// Returns an empty string for a null expression or an empty template. Otherwise
        /// AsqlExpressionBuilder renders the template from the activity's arguments, and the prefix
        /// is passed on for parameter keys.
        /// </summary>
        public string GenerateObjectExpression(
            ObjectExpression expression, string paramValuesKeyPrefix = null)
        {
            if (string.IsNullOrEmpty(expression?.ExpressionTemplate))
            {
                return String.Empty;
            }
            var expressionConverter = new AsqlExpressionBuilder(expression);
            return expressionConverter.Generate(Context, _internalArgs, paramValuesKeyPrefix);
        }

        /// <summary>
        /// A resource bound to an object reference resolves to that reference's single value as a
        /// string, and null becomes an empty string. Otherwise the resource's Value is rendered for
        /// culture 9 with normalization enabled. Rendering holds the static lock, so across all
        /// instances only one thread at a time renders through these methods.
        /// </summary>
        public string GenerateStringFromResourceDescriptor(ResourceDescriptor resource, string activityPropertyName, bool getPlainText = false)
        {
            if (resource == null)
                return string.Empty;

            // workspace
            if (resource.ObjectReference != null)
            {
                return Convert.ToString(this.GetObjectReferenceData(resource.ObjectReference));
            }

            lock (_sync)
            {
                return GenerateFinalHtml(resource.Value, 9, activityPropertyName, getPlainText, true);
            }
        }

        /// <summary>
        /// Convenience overload that always normalizes the rendered HTML.
        /// </summary>
        public ResourceLocalizationCollection<string> GenerateLocalizedStringFromResourceDescriptor(
            ResourceDescriptor resource, Guid componentVersionId, string activityPropertyName, bool getPlainText, int[] supportedLanguages, int defaulLanguage)
        {
            return this.GenerateLocalizedStringFromResourceDescriptor(resource, componentVersionId, activityPropertyName, getPlainText, supportedLanguages, defaulLanguage, true);

        }

        /// <summary>
        /// Returns a rendered entry for each stored localization whose culture is in
        /// supportedLanguages. When none of them has defaulLanguage, the resource's own Value
        /// rendered for that culture is added. With supported {7, 9}, default 9 and stored cultures
        /// 7 and 12, the result holds the rendered culture 7 entry plus a culture 9 entry built
        /// from Value. A resource bound to an object reference returns a single culture 9 entry
        /// instead.
        /// </summary>
        public ResourceLocalizationCollection<string> GenerateLocalizedStringFromResourceDescriptor(
            ResourceDescriptor resource, Guid componentVersionId, string activityPropertyName, bool getPlainText, int[] supportedLanguages, int defaulLanguage, bool normalizeHtml)
        {
            // workspace
            if (resource.ObjectReference != null)
            {
                var value = Convert.ToString(this.GetObjectReferenceData(resource.ObjectReference));
                var result = new ResourceLocalizationCollection<string>();
                result.Add(new ResourceLocalization<string>() { Culture = 9, Localization = value });
                return result;
            }

            // An empty version ID is replaced by the version of the component descriptor found in
            // a context scope for the current activity.
            if (componentVersionId == Guid.Empty)
            {
                var workflowContext = this.Context.GetExtension<IExtensionExecutor>();
                using (var ctx = workflowContext.CreateContextScope(Context))
                {
                    componentVersionId = ctx.ComponentDescriptor.VersionId;
                }
            }

            // Loads every stored localization for this component version and resource key.
            ResourceLocalizationCollection<string> allLocs = Valnonex.Workflows.Activities.Components.XamlComponentLocalizationManager.GetComponentVersionResouceLocalizations(componentVersionId, resource.Key.ToString(), this.Context);

            ResourceLocalizationCollection<string> localizations = new ResourceLocalizationCollection<string>();
            bool cultureExistInMatrixData = false;
            foreach (var resourceLocalization in allLocs.Where(item => supportedLanguages.Contains(item.Culture)))
            {
                lock (_sync)
                {
                    // The entry is added before its text is replaced. It is the same object, so
                    // the result holds the rendered text, and the objects returned by the
                    // localization manager are updated in place.
                    localizations.Add(resourceLocalization);
                    resourceLocalization.Localization = GenerateFinalHtml(resourceLocalization.Localization, resourceLocalization.Culture, activityPropertyName, getPlainText, normalizeHtml);
                    if (resourceLocalization.Culture == defaulLanguage)
                    {
                        cultureExistInMatrixData = true;
                    }
                }
            }

            // The fallback is rendered only when no supported stored localization matched the
            // default language.
            if (!cultureExistInMatrixData)
            {
                lock (_sync)
                {
                    var value = GenerateFinalHtml(resource.Value, defaulLanguage, activityPropertyName, getPlainText, normalizeHtml);
                    localizations.Add(new ResourceLocalization<string>() { Culture = defaulLanguage, Localization = value });
                }
            }

            return localizations;
        }

        /// <summary>
        /// Renders each dynamic table of a cached prototype into row markup and substitutes the
        /// results into the prototype's HTML. A table with a row prototype is queried through
        /// GetResultDataTable, sorted when a sort column is set, and expanded row by row from the
        /// prototype. A table without one gets the literal text "Prototype for &lt;ID&gt;".
        /// Dictionary Add throws if two tables share an IDWithPrefix.
        /// </summary>
        private string FillDynamicTables(HtmlPrototype prototype, int culture)
        {
            var html = prototype.Html;
            var dicSectionValues = new Dictionary<string, string>();
            foreach (var table in prototype.SchemaTables)
            {
                string value;
                if (prototype.DicTableRowPrototypes.ContainsKey(table.IDWithPrefix))
                {
                    string[] orderBy = null;
                    if (!string.IsNullOrEmpty(table.SortColumn))
                    {
                        // The sort pair is the column expression and its DB sort order;
                        // GetResultDataTable maps the expression to its column alias.
                        orderBy = new[] { table.SortColumn, DynamicTable.GetDBSortOrder(table.SortDirection) };
                    }
                    var columnsInfo = table.DynamicColumns.Select(c => new Tuple<int, string>(c.Index, c.Expression)).ToList();
                    // Only currency columns whose format is "CC" get an extra selected column. The
                    // map below is filled by GetResultDataTable and links each column index to
                    // that extra column's position.
                    var currencyColumnsInfo = table.DynamicColumns.Where(c => c.AttributeType == AttributeType.Currency && c.Format != null && c.Format.Format == "CC").Select(c => new Tuple<int, string>(c.Index, c.Expression)).ToList();

                    var currencyColumnsMap = new Dictionary<int, int>();
                    var dt = GetResultDataTable(table, columnsInfo, currencyColumnsInfo, currencyColumnsMap, culture, orderBy);
                    var rowPrototype = prototype.DicTableRowPrototypes[table.IDWithPrefix];
                    value = Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager.PlaceHolderDynamicTablesManager
                        .GenerateTableRowsBasedOnPrototype(dt, rowPrototype, table.DynamicColumns, currencyColumnsMap);
                }
                else
                {
                    value = "Prototype for " + table.IDWithPrefix;
                }

                dicSectionValues.Add(table.IDWithPrefix, value);
            }

            // Replaces each table's section in the HTML with the text built for it.
            html = Valnonex.Workflows.Activities.Common.Managers.PlaceHolderReplaceManager.ReplaceDynamicTableRowPrototypesByValues(html, dicSectionValues);
            dicSectionValues.Clear();
            return html;
        }

        /// <summary>
        /// For HTML output, the first render for this activity, property and culture parses any
        /// dynamic table sections in the raw HTML. It rewrites the text and caches a prototype
        /// together with its tables, and SetTextPlaceholders then fills in the placeholders. Plain
        /// text output skips the table preparation and converts the final result to plain text. Any
        /// exception is logged with its message and rethrown.
        /// </summary>
        private string GenerateFinalHtml(string rawHtml, int culture, string activityPropertyName, bool getPlainText, bool normalizeHtml)
        {
            try
            {
                string htmlPrototypeReplacedSections = null;
                HtmlPrototype htmlPrototype = null;
                if (!getPlainText)
                {
                    if (!PlaceHolderCacheManager.Contains(this.ActivityId, activityPropertyName, culture))
                    {
                        var schemaTables = DynamicTable.DesirializeCustomSectionData(rawHtml).ToList();
                        if (schemaTables.Count > 0)
                        {
                            // The rewritten text, not the original, is what SetTextPlaceholders
                            // receives below.
                            rawHtml = DynamicTable.ReplaceCustomData(rawHtml);
                            htmlPrototypeReplacedSections = GetHtmlPrototype(rawHtml);
                            htmlPrototype = PlaceHolderReplaceManager.PrepareHtmlPrototypeTables(this.ActivityId, activityPropertyName, culture, htmlPrototypeReplacedSections);
                            htmlPrototype.SchemaTables = schemaTables;
                            // Keep prototype with html Text in cache
                            PlaceHolderCacheManager.AddPropertyByLocale(this.ActivityId, htmlPrototype);
                        }
                    }
                }

                var text = SetTextPlaceholders(
                    rawHtml,
                    activityPropertyName,
                    normalizeHtml,
                    culture);

                // Empty text skips the plain text conversion.
                if (getPlainText && text.Length > 0)
                {
                    text = HtmlConverter.ConvertHtmlToPlainText(text);
                }

                return text;
            }
            catch (Exception ex)
            {
                LogManager.Log.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a select list that aliases each column expression as Column0, Column1 and so on
        /// in list order, then appends one "&lt;expression&gt;__CC" column for each currency
        /// column. currencyColumnsMap records each currency column's index against its alias
        /// position. For columns e0 and e1 and one currency column with index 1 on e1, the list is
        /// "e0 as Column0, e1 as Column1, e1__CC as Column2" and the map gets 1 → 2. The map must
        /// not already hold these indexes, because Add throws on duplicates.
        /// </summary>
        public DataRow[] GetResultDataTable(DynamicTable schemaTable, List<Tuple<int, string>> columnsInfo, List<Tuple<int, string>> currencyColumnsInfo, IDictionary<int, int> currencyColumnsMap, int culture, string[] orderBy = null)
        {
            var workflowContext = this.Context.GetExtension<IExtensionExecutor>();
            using (workflowContext.CreateContextScope(Context))
            {
                var allExpressions = new StringBuilder();
                int columnCounter = 0;

                string[] orderByArr = null;

                foreach (var columnInfo in columnsInfo)
                {
                    if (columnCounter > 0)
                    {
                        allExpressions.Append(", ");
                    }
                    string columnName = string.Format("Column{0}", columnCounter);
                    // Sorting is applied only when orderBy[0] equals a column expression; the
                    // alias is used together with orderBy[1]. If no expression matches, orderByArr
                    // stays null and the rows are not sorted.
                    if (orderBy != null && orderBy[0] == columnInfo.Item2)
                    {
                        orderByArr = new[] { columnName, orderBy[1] };
                    }
                    allExpressions.AppendFormat("{0} as {1}", columnInfo.Item2, columnName);
                    columnCounter++;
                }


                foreach (var curColInfo in currencyColumnsInfo)
                {
                    allExpressions.Append(", ");
                    string columnName = string.Format("Column{0}", columnCounter);
                    allExpressions.AppendFormat("{0}__CC as {1}", curColInfo.Item2, columnName);

                    currencyColumnsMap.Add(curColInfo.Item1, columnCounter);
                    columnCounter++;
                }


                // The table's where-expression parameters are keyed with the table ID plus an
                // underscore, so table "T1" uses the prefix "T1_".
                string paramValuesKeyPrefix = string.Format("{0}_", schemaTable.ID);
                return this.Context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>().GetDataList(schemaTable.ShemaObjectName, allExpressions.ToString(), culture, this.GenerateObjectExpression(schemaTable.ObjectWhereExpression, paramValuesKeyPrefix), orderByArr);
            }
        }

        /// <summary>
        /// Builds a value map from every internal argument and picks the HTML prototype: newly
        /// built, cached as is, or cached with its tables filled. It then substitutes the values
        /// into that prototype and normalizes the HTML when asked. Null or empty text returns an
        /// empty string without evaluating any argument.
        /// </summary>
        private string SetTextPlaceholders(string text, string activityPropertyName, bool normalizeHtml, int culture = 9)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            string propHtmlPrototype = string.Empty;

            // Placeholder keys match without regard to case.
            var dicValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var argKey in _internalArgs.Keys)
            {
                var arg = _internalArgs[argKey];
                var argVal = arg.Get(Context);

                string valStr = string.Empty;
                if (argVal != null)
                {
                    // Arrays and IList<T> values are joined with ", " and the trailing 2-character
                    // separator is cut, so a list of 1, 2, 3 becomes "1, 2, 3" and an empty list
                    // becomes an empty string. Other values use Convert.ToString, and null becomes
                    // an empty string.
                    if (IsItemOfTypeCollection(argVal))
                    {
                        var argValCollection = (IEnumerable)argVal;
                        valStr = argValCollection.Cast<object>().Aggregate(valStr, (current, item) => $"{current}{item}, ");
                        if (!string.IsNullOrEmpty(valStr))
                        {
                            valStr = valStr.Substring(0, valStr.Length - 2);
                        }
                    }
                    else
                    {
                        valStr = Convert.ToString(argVal);
                    }
                }

                dicValues.Add(argKey, valStr);
                // An argument whose key starts with the property name also gets an entry under the
                // rest of its key. With property "Body", key "BodyName" adds both "BodyName" and
                // "Name". The map ignores case and Add throws on duplicates, so the shortened key
                // must not match another entry.
                if (!string.IsNullOrEmpty(activityPropertyName) && argKey.StartsWith(activityPropertyName) && argKey.Length > activityPropertyName.Length)
                {
                    dicValues.Add(argKey.Substring(activityPropertyName.Length), valStr);
                }
            }

            // When this activity, property and culture has no cache entry, a prototype is built
            // from the text and cached.
            if (!PlaceHolderCacheManager.Contains(this.ActivityId, activityPropertyName, culture))
            {
                propHtmlPrototype = ReloadHtmlPrototype(text, activityPropertyName, culture, propHtmlPrototype);
            }
            else
            {
                // get HtmlPrototype (palceholders replaced by sections with "certain" tags
                var htmlPrototypeReplacedSections = PlaceHolderCacheManager.GetHtmlPrototypeForPropertyByLocale(this.ActivityId, activityPropertyName, culture);

                if (htmlPrototypeReplacedSections != null)
                {
                    // A cached prototype without tables is used directly. One with tables is used
                    // only when every schema table has a row prototype; otherwise it is rebuilt
                    // from the text. A null cache entry leaves the prototype empty.
                    if (!htmlPrototypeReplacedSections.ContainsTables)
                    {
                        propHtmlPrototype = htmlPrototypeReplacedSections.Html;
                    }
                    else if (htmlPrototypeReplacedSections.SchemaTables != null && htmlPrototypeReplacedSections.DicTableRowPrototypes != null &&
                        htmlPrototypeReplacedSections.SchemaTables.All(st => htmlPrototypeReplacedSections.DicTableRowPrototypes.ContainsKey(st.IDWithPrefix)))
                    {
                        // fill TableRowsPrototypes with values
                        propHtmlPrototype = FillDynamicTables(htmlPrototypeReplacedSections, culture);
                        // Logged only when the tables were filled from the cache.
                        LogManager.Log.Debug(string.Format("###-HtmlPrototype was found in cache for ActivityID: {0}; PropertyName: {1}", this.ActivityId, activityPropertyName));
                    }
                    else
                    {
                        propHtmlPrototype = this.ReloadHtmlPrototype(text, activityPropertyName, culture, propHtmlPrototype);
                    }
                }
            }

            // When no prototype was found, the text is returned with its placeholders unreplaced.
            if (!string.IsNullOrEmpty(propHtmlPrototype))
            {
                // replace placeholders by used values
                text = PlaceHolderReplaceManager.ReplacePlaceHoldersByValues(dicValues, propHtmlPrototype);
            }

            // A failed normalization is logged as a warning and the text is returned unnormalized.
            if (normalizeHtml)
            {
                try
                {
                    text = RichEditorTranslator.NormalizeHtml(text);
                }
                catch (Exception ex)
                {
                    LogManager.Log.Warning("Exception happends on normalizing email for sending from worklow. Message: {0}", ex.Message);
                }
            }

            return text;
        }

        /// <summary>
        /// Converted prototypes are kept for the life of the process, keyed by the exact raw text
        /// and shared by all instances. If two threads convert the same text at once, both convert
        /// and TryAdd keeps whichever result is stored first.
        /// </summary>
        private static string GetHtmlPrototype(string rawText)
        {
            if (CachedHtmlPrototypes.TryGetValue(rawText, out string htmlPrototype))
            {
                return htmlPrototype;
            }

            htmlPrototype = HtmlTranslatorNonRada.ConvertHtml(rawText);
            CachedHtmlPrototypes.TryAdd(rawText, htmlPrototype);
            return htmlPrototype;
        }

        /// <summary>
        /// The prototype is cached per activity, property and culture only when a property name is
        /// given. Without a name, every render converts the text again, although the static text
        /// cache still answers repeated input.
        /// </summary>
        private string ReloadHtmlPrototype(string text, string activityPropertyName, int culture, string htmlPrototype)
        {
            LogManager.Log.Debug(string.Format("###-Generate new HtmlProt for ActivityID: {0}; PropertyName: {1}", this.ActivityId, activityPropertyName));
            // get HTML prototype and replace placeholders by it
            htmlPrototype = GetHtmlPrototype(text);
            // Keep prototype with html Text in cache
            if (!string.IsNullOrEmpty(activityPropertyName))
            {
                PlaceHolderCacheManager.AddPropertyByLocale(this.ActivityId, activityPropertyName, culture, htmlPrototype);
            }
            LogManager.Log.Debug(string.Format("###-New HtmlPrototype added to cache for ActivityID: {0}; PropertyName: {1}", this.ActivityId, activityPropertyName));
            return htmlPrototype;
        }

        // IList support added
        public static bool IsItemOfTypeCollection(object item)
        {
            // Only arrays and types that implement a generic IList<T> count as collections.
            // Strings, non-generic lists such as ArrayList and other IEnumerable values do not. A
            // null item throws, so every caller checks for null first.
            var itemType = item.GetType();
            bool isGenericList = itemType.GetInterfaces().Any(t => t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IList<>)));

            bool isArray = itemType.IsArray;

            return (isGenericList || isArray);
        }

        /// <summary>
        /// Queries the named schema object for its Value column, filtered by the rendered where
        /// expression. Returns the first row's Value, or null when no row comes back.
        /// </summary>
        public int? GetPickupValueForJournalParam(string schemaObjectName, ObjectExpression whereExpression)
        {
            IDataReaderProvider dataReader = Context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();

            DataRow[] rows = dataReader.GetDataList(
                    schemaObjectName,
                    "Value As Value",
                    this.GenerateObjectExpression(whereExpression));

            if (rows != null && rows.Length > 0)
            {
                // The cast requires the value to be a boxed int; DBNull or any other type throws.
                return (int)rows[0]["Value"];
            }

            return null;
        }

        /// <summary>
        /// Shared by all instances; it serializes HTML rendering in
        /// GenerateStringFromResourceDescriptor and the localized overload.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Maps raw text to its converted HTML prototype. Entries are never removed by this class,
        /// so the cache grows with each distinct text.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> CachedHtmlPrototypes = new ConcurrentDictionary<string, string>();
    }
}
