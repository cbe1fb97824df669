/*
 * Extension helpers that read an OperationDescriptor's response and request contracts, held as
 * Json.NET tokens. They pick a list operation, find the main object type, turn its fields into
 * DataQueryColumn entries, and resolve a dotted attribute path to a Column. A contract descriptor
 * gives a "Type", and on the response side an optional "PathToData". UsedTypes maps type names to
 * tokens whose "Descriptor" maps field names to tokens carrying "Type", "ReferenceTo",
 * "ReferenceFilter" or "Paths". A "Type" given as a JSON array marks an array field, and its first
 * element is taken as the element type.
 */
namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
    using Valnonex.Pandora.Contracts.DataQuery;
    using Valnonex.Services.Description.Contracts;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class ServiceUtils
    {
        /// <summary>
        /// An operationId that matches an operation wins. Otherwise, including when the id matches
        /// nothing, the first operation supporting List or DescribedList in descending
        /// SupportedOperation order is taken. A null serviceInfo gives null.
        /// </summary>
        public static OperationDescriptor GetListOperation(this ServiceInfo serviceInfo, Guid? operationId)
        {
            return (operationId.HasValue ? serviceInfo?.Operations.FirstOrDefault(o => o.Id == operationId.Value) : null)
                ?? serviceInfo?.Operations.Where(w => (w.SupportedOperation & (OperationType.List | OperationType.DescribedList)) > OperationType.Undefined).OrderByDescending(o => o.SupportedOperation).FirstOrDefault();
        }

        /// <summary>
        /// Response main object fields become Default display columns, followed by request main
        /// object fields as Input columns; each column is named and expressed by its field key.
        /// Type is parsed case-insensitively into ColumnType, with Undefined for a missing or
        /// unknown name. A null operation gives an empty list.
        /// </summary>
        public static IEnumerable<DataQueryColumn> ToDataQueryColumn(this OperationDescriptor operation, string arrayFieldName)
        {
            var mainObject = operation is not null ? operation.GetMainObject(arrayFieldName) : null;
            var requestMainObject = operation is not null ? operation.GetRequestMainObject(arrayFieldName) : null;
            var result = new List<DataQueryColumn>();

            if (mainObject is not null)
            {
                foreach (var column in mainObject)
                {
                    if (!Enum.TryParse(column.Value["Type"]?.ToString(), true, out Valnonex.Services.Description.Contracts.ColumnType colType))
                    {
                        colType = Valnonex.Services.Description.Contracts.ColumnType.Undefined;
                    }

                    result.Add(new DataQueryReferenceColumn()
                    {
                        DisplayType = DataQueryColumnDisplayType.Default,
                        SearchDisplayType = DataQueryColumnSearchDisplayType.Default,
                        Name = column.Key,
                        Expression = column.Key,
                        ValueType = colType,
                        ReferenceTo = column.Value["ReferenceTo"]?.ToString(),
                    });
                }
            }

            if (requestMainObject is not null)
            {
                foreach (var column in requestMainObject)
                {
                    var isArray = false;
                    var type = column.Value["Type"];

                    // A request Type such as ["X"] marks an array field: "X" is parsed as the
                    // value type and IsArray is set, which the response loop above does not set.
                    if (type?.Type == JTokenType.Array)
                    {
                        isArray = true;
                        type = (type as JArray)[0];
                    }

                    if (!Enum.TryParse(type != null ? type.ToString() : null, true, out Valnonex.Services.Description.Contracts.ColumnType colType))
                    {
                        colType = Valnonex.Services.Description.Contracts.ColumnType.Undefined;
                    }

                    result.Add(new DataQueryReferenceColumn()
                    {
                        DisplayType = DataQueryColumnDisplayType.Input,
                        SearchDisplayType = DataQueryColumnSearchDisplayType.Default,
                        Name = column.Key,
                        Expression = column.Key,
                        ValueType = colType,
                        ReferenceTo = column.Value["ReferenceTo"]?.ToString(),
                        IsArray = isArray
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the Descriptor object of a named response type, or null when the name is empty,
        /// the type is unknown, or its Descriptor is not a JSON object.
        /// </summary>
        public static JObject GetObjectDescriptor(this OperationDescriptor operation, string typeName)
        {
            if (operation.ContainsType(typeName))
            {
                return operation.GetUsedTypes()?[typeName]?["Descriptor"] as JObject;
            }
            return null;
        }

        /// <summary>
        /// Request-side counterpart of GetObjectDescriptor.
        /// </summary>
        public static JObject GetRequestObjectDescriptor(this OperationDescriptor operation, string typeName)
        {
            if (operation.ContainsRequestType(typeName))
            {
                return operation.GetRequestUsedTypes()?[typeName]?["Descriptor"] as JObject;
            }
            return null;
        }

        /// <summary>
        /// Resolves the main object's type name first, then its Descriptor; ToDataQueryColumn
        /// enumerates this object's fields.
        /// </summary>
        public static JObject GetMainObject(this OperationDescriptor operation, string arrayFieldName = null)
        {
            return operation is not null ? operation.GetObjectDescriptor(operation.GetMainObjectName(arrayFieldName)) : null;
        }

        public static JObject GetRequestMainObject(this OperationDescriptor operation, string arrayFieldName = null)
        {
            return operation is not null ? operation.GetRequestObjectDescriptor(operation.GetRequestMainObjectName(arrayFieldName)) : null;
        }

        public static JToken GetContractDescriptorParam(this OperationDescriptor operation, string param)
        {
            return operation.GetContractDescriptor()?[param];
        }

        public static JToken GetContractDescriptor(this OperationDescriptor operation)
        {
            return operation?.ResponseContract?.ContractDescriptor;
        }

        public static JToken GetRequestContractDescriptor(this OperationDescriptor operation)
        {
            return operation?.RequestContract?.ContractDescriptor;
        }

        public static Dictionary<string, JToken> GetUsedTypes(this OperationDescriptor operation)
        {
            return operation?.ResponseContract?.UsedTypes;
        }

        public static Dictionary<string, JToken> GetRequestUsedTypes(this OperationDescriptor operation)
        {
            return operation?.RequestContract?.UsedTypes;
        }

        /// <summary>
        /// Comparing with true turns a missing operation, contract or UsedTypes into false, and an
        /// empty name is rejected before any lookup.
        /// </summary>
        public static bool ContainsType(this OperationDescriptor operation, string typeName)
        {
            return !string.IsNullOrEmpty(typeName) && operation.GetUsedTypes()?.ContainsKey(typeName) == true;
        }

        public static bool ContainsRequestType(this OperationDescriptor operation, string typeName)
        {
            return !string.IsNullOrEmpty(typeName) && operation.GetRequestUsedTypes()?.ContainsKey(typeName) == true;
        }

        /// <summary>
        /// A PathToData in the response contract takes precedence over arrayFieldName. Example:
        /// contract Type "Resp" with PathToData "Items", and
        /// UsedTypes["Resp"].Descriptor.Items.Type = ["Item"], gives "Item". With neither
        /// PathToData nor arrayFieldName, the contract Type itself is returned.
        /// </summary>
        public static string GetMainObjectName(this OperationDescriptor operation, string arrayFieldName)
        {
            var type = operation.GetContractDescriptorParam("Type");
            var pathToData = operation.GetContractDescriptorParam("PathToData")?.ToString() ?? arrayFieldName;
            if (!string.IsNullOrEmpty(pathToData))
            {
                // the response can hold a nested object - descend the tree
                type = operation.GetUsedTypes()?[type?.ToString() ?? ""]?["Descriptor"]?[pathToData]?["Type"];
            }

            var array = type as JArray;
            // A JSON array names the element type in its first entry; otherwise the token's text
            // is the name, or null when no type was found.
            return (array?[0].ToString() ?? type?.ToString());
        }

        public static string GetRequestMainObjectName(this OperationDescriptor operation, string arrayFieldName)
        {
            // The request side has no PathToData. A type named "RequestContract" is used as is;
            // any other type is looked up in the request UsedTypes and its descriptor "Type"
            // taken.
            var type = operation.GetRequestContractDescriptor()?["Type"];
            var pathToData = type?.ToString() ?? arrayFieldName;

            // pathToData holds the request Type text and falls back to arrayFieldName only when
            // there is no Type. Example: Type "Req" whose request Descriptor.Type is "Body" gives
            // "Body"; a Type missing from the request UsedTypes gives null.
            if (!string.IsNullOrEmpty(pathToData) && type?.ToString() != "RequestContract")
            {
                // the request can hold a nested object - descend the tree
                type = operation.ContainsRequestType(type?.ToString()) ? operation.GetRequestUsedTypes()[type.ToString()]?["Descriptor"]?["Type"] : null;
            }

            var array = type as JArray;
            return (array?[0].ToString() ?? type?.ToString());
        }

        /// <summary>
        /// Only the first segment of path is used: for "Owner.Name" the Paths array of the Owner
        /// field in the type's Descriptor is returned as strings. An empty path, an unknown type or
        /// a Paths value that is not an array gives an empty array.
        /// </summary>
        public static string[] GetTargetAttributePaths(this OperationDescriptor operation, string type, string path)
        {
            return GetTargetAttributePaths((IReadOnlyDictionary<string, JToken>)operation?.ResponseContract.UsedTypes, type, path);
        }

        private static string[] GetTargetAttributePaths(IReadOnlyDictionary<string, JToken> usedTypes, string type, string path)
        {
            var result = Array.Empty<string>();
            if (usedTypes == null || String.IsNullOrEmpty(path))
                return result;

            if (!usedTypes.ContainsKey(type))
                return result;

            var pathParts = path.Split('.');

            var node = usedTypes[type]?["Descriptor"]?[pathParts[0]];
            var paths = node != null ? node["Paths"] : null;
            if (paths is JArray array)
                return array.ToObject<string[]>();

            // The value is not an array: return no path
            return result;
        }

        /// <summary>
        /// Resolves path against the response UsedTypes; GetRequestType does the same for the
        /// request.
        /// </summary>
        public static Column GetType(this OperationDescriptor operation, string type, string path)
        {
            return GetType(operation?.ResponseContract.UsedTypes, type, path);
        }

        public static Column GetRequestType(this OperationDescriptor operation, string type, string path)
        {
            return GetType(operation?.RequestContract.UsedTypes, type, path);
        }

        /// <summary>
        /// Walks a dotted path through UsedTypes one segment per call, with each non-final
        /// segment's Type naming the type the rest of the path is resolved in. Example: type
        /// "Order" and path "Customer.Name", where Order's Customer field has Type "Customer",
        /// recurses with type "Customer" and path "Name". The Name field's Type, ReferenceTo,
        /// ReferenceFilter and array flag then form the result, and array flags of earlier segments
        /// are dropped.
        /// </summary>
        public static Column GetType(Dictionary<string, JToken> usedTypes, string type, string path)
        {
            // 200 = Unknown
            var result = new Column(Valnonex.Services.Description.Contracts.ColumnType.Unknown, "", "", false);
            if (usedTypes == null || String.IsNullOrEmpty(path))
                return result;

            if (!usedTypes.ContainsKey(type))
                return result;

            var pathParts = path.Split('.');

            var isArray = false;
            var node = usedTypes[type]?["Descriptor"]?[pathParts[0]];
            var pType = node != null ? node["Type"] : null;
            string strType;
            if (pType is JArray array)
            {
                isArray = true;
                strType = array[0].ToString();
            }
            else
            {
                strType = pType != null ? pType.ToString() : null;
            }

            // A missing field, or a field without Type, ends the walk with the Unknown default.
            if (String.IsNullOrEmpty(strType))
                return result;

            var referenceTo = node != null ? node["ReferenceTo"]?.ToString() : null;
            var referenceFilter = node != null ? node["ReferenceFilter"]?.ToString() : null;

            // if node is not last node, try get next tree node type. NodeTypes == usedTypes
            if (pathParts.Length == 1)
            {
                if (Enum.TryParse(strType, true, out Valnonex.Services.Description.Contracts.ColumnType colType))
                {
                    return new Column(colType, referenceTo, referenceFilter, isArray);
                }
                else if (string.Compare(strType, "Valnonex_Persistence_Contracts_CurrencyValue", StringComparison.OrdinalIgnoreCase) == 0) // Special case: Currency
                {
                    return new Column(Valnonex.Services.Description.Contracts.ColumnType.Double, referenceTo, referenceFilter, isArray);
                }
            }

            // On the last segment the path becomes empty here, so a Type that neither parses nor
            // is the currency type ends in the recursive call's Unknown default.
            path = String.Join(".", pathParts.Skip(1));
            return GetType(usedTypes, strType, path);
        }

        /// <summary>
        /// Immutable result of GetType: the resolved column type, its reference target and
        /// reference filter, and whether the field is an array.
        /// </summary>
        public sealed class Column
        {
            public Column(Valnonex.Services.Description.Contracts.ColumnType type, string referenceTo, string referenceFilter, bool isArray)
            {
                this.Type = type;
                this.ReferenceTo = referenceTo;
                this.ReferenceFilter = referenceFilter;
                this.IsArray = isArray;
            }

            public Valnonex.Services.Description.Contracts.ColumnType Type { get; }

            public string ReferenceTo { get; }

            public string ReferenceFilter { get; }

            public bool IsArray { get; }
        }
    }
}
