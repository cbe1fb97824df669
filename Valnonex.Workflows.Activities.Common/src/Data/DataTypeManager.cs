/*
 * Keeps one process-wide table that maps CLR base types to the schema AttributeType and
 * QueryAttributeType values they represent. Each type is registered twice: once as a single value
 * and once as IEnumerable<T>. Find and GetGeneralType map an attribute type back to a CLR type and
 * consider only single-value entries. CheckSupportedType and EvaluateCollectionItem decide whether
 * a CLR type, or the items of a collection, are supported. The table is filled once in the private
 * constructor and reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valnonex.Contracts.Platform.Schema.DataContracts;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class DataTypeManager
    {
        /// <summary>
        /// Holds 16 entries, eight base types times two list flags, with all single-value entries
        /// first in registration order.
        /// </summary>
        private readonly IList<DataTypeDescriptor> _dataTypeDescriptors;
        private static DataTypeManager _instance = null;
        private static Object _lockObj = new Object();

        /// <summary>
        /// Registers each supported base type with the schema and query attribute types it stands
        /// for, once as a single value and once as a list of values.
        /// </summary>
        private DataTypeManager()
        {
            _dataTypeDescriptors = new List<DataTypeDescriptor>();
            foreach (bool isListType in new[] { false, true })
            {
                // String covers four attribute types, so
                // GetGeneralType(AttributeType.CurrencyCode) yields typeof(string); Currency maps
                // to decimal.
                Add(typeof(string), isListType, "Text", new[] { AttributeType.StringType, AttributeType.TextType, AttributeType.StringTypeShort, AttributeType.CurrencyCode }, new[] { QueryAttributeType.StringType, QueryAttributeType.TextType });
                Add(typeof(Guid), isListType, "Guid", new[] { AttributeType.GuidType, AttributeType.ExpressionGuidType }, new[] { QueryAttributeType.GuidType, QueryAttributeType.ExpressionGuidType });
                Add(typeof(int), isListType, "Integer", new[] { AttributeType.IntType }, new[] { QueryAttributeType.IntType });
                Add(typeof(long), isListType, "Long", new[] { AttributeType.LongType }, new[] { QueryAttributeType.LongType });
                // Only double is registered for floating point, so float is not a supported type
                // and a List<float> is not seen as a collection.
                Add(typeof(double), isListType, "Float", new[] { AttributeType.FloatType }, new[] { QueryAttributeType.FloatType });
                Add(typeof(decimal), isListType, "Decimal", new[] { AttributeType.DecimalType, AttributeType.Currency }, new[] { QueryAttributeType.DecimalType, QueryAttributeType.CurrencyType });
                Add(typeof(DateTime), isListType, "Date", new[] { AttributeType.DateType }, new[] { QueryAttributeType.DateType });
                Add(typeof(bool), isListType, "Boolean", new[] { AttributeType.BoolType, AttributeType.BitType }, new[] { QueryAttributeType.BoolType, QueryAttributeType.BitType, QueryAttributeType.BoolExpression });
            }
        }

        /// <summary>
        /// Double-checked lazy singleton; the lock is only taken while no instance exists.
        /// </summary>
        public static DataTypeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new DataTypeManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Renders generic types readably, e.g. List`1[Int32] becomes "List&lt;Int32&gt;".
        /// </summary>
        public static string GetFormattedTypeName(Type type)
        {
            if (type.IsGenericType)
            {
                IEnumerable<String> cleanedTypesNames = type.GetGenericArguments().Select(GetFormattedTypeName);
                // The generic arity suffix is cut at the backtick, e.g. "Dictionary`2" becomes
                // "Dictionary"; nested arguments recurse through the same method.
                string typeNameFix = type.Name.IndexOf("`") >= 0 ? type.Name.Substring(0, type.Name.IndexOf("`")) : type.Name;
                return string.Format("{0}<{1}>", typeNameFix, string.Join(", ", cleanedTypesNames));
            }

            return type.Name;
        }

        public IList<DataTypeDescriptor> DataTypeDescriptors
        {
            get
            {
                return _dataTypeDescriptors;
            }
        }

        /// <summary>
        /// Only non-list descriptors are matched; the first hit wins.
        /// </summary>
        public DataTypeDescriptor Find(AttributeType attributeType)
        {
            return DataTypeDescriptors.FirstOrDefault(
                item =>
                item.DataTypes != null &&
                !item.IsListType &&
                item.DataTypes.Contains(attributeType));
        }

        public DataTypeDescriptor Find(QueryAttributeType attributeType)
        {
            // The null check is made on DataTypes, but QueryDataTypes is the list searched.
            return DataTypeDescriptors.FirstOrDefault(
                item =>
                item.DataTypes != null &&
                !item.IsListType &&
                item.QueryDataTypes.Contains(attributeType));
        }

        /// <summary>
        /// Returns the base type, never IEnumerable&lt;T&gt;, because Find skips list entries; an
        /// unregistered attribute type gives null. For example, BitType gives typeof(bool).
        /// </summary>
        public Type GetGeneralType(AttributeType attributeType)
        {
            DataTypeDescriptor typeDescriptor = Find(attributeType);
            return typeDescriptor == null ? null : typeDescriptor.GeneralType;
        }

        public bool CheckSupportedType(Type type)
        {
            // Uses exact type equality, so int? or a derived type is not supported. List and
            // single entries share BaseType, so either one matches.
            return DataTypeDescriptors.Any(item => item.BaseType == type);
        }

        public bool CheckSupportedAttributeType(AttributeType attributeType)
        {
            // Also scans list entries, but every attribute type appears in both the single and
            // list entries of its base type.
            return DataTypeDescriptors.Any(item => item.DataTypes != null && item.DataTypes.Contains(attributeType));
        }

        /// <summary>
        /// Returns the item type of an IEnumerable&lt;T&gt; if T is a supported base type,
        /// otherwise null; a string yields null because char is not a base type.
        /// </summary>
        public Type EvaluateCollectionItem(Type type)
        {
			if (type == null) return null;

			Type collectionType;
			// Only IEnumerable<T> itself is accepted among interfaces; an IList<int> type argument
			// returns null, while a List<int> or int[] class is searched through its interfaces.
			if (type.IsInterface)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				{
					collectionType = type;
				}
				else return null;
			}
			else
			{
				// For a class, the first IEnumerable<> interface found is used.
				collectionType = type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			}

			if (collectionType != null)
			{
				Type[] args = collectionType.GetGenericArguments();
				// Only the first generic argument is checked; for example, List<Guid> gives
				// typeof(Guid) and List<float> gives null.
				if (args.Length > 0 && CheckSupportedType(args[0]))
				{
					return args[0];
				}
			}

			return null;
        }

        /// <summary>
        /// Same lookup for query types; BoolExpression, BitType and BoolType all give typeof(bool).
        /// </summary>
        public Type GetGeneralType(QueryAttributeType attributeType)
        {
            DataTypeDescriptor typeDescriptor = Find(attributeType);
            return typeDescriptor == null ? null : typeDescriptor.GeneralType;
        }

        private void Add(Type baseType, bool isListType, string displayName, AttributeType[] dataTypes, QueryAttributeType[] queryDataTypes)
        {
            _dataTypeDescriptors.Add(new DataTypeDescriptor(baseType, isListType, displayName, dataTypes, queryDataTypes));
        }
    }

    /// <summary>
    /// Immutable after construction, because every property has a private setter.
    /// </summary>
    public sealed class DataTypeDescriptor
    {
        /// <summary>
        /// The type callers work with: BaseType for a single value, IEnumerable&lt;BaseType&gt; for
        /// a list entry.
        /// </summary>
        public Type GeneralType { get; private set; }
        public Type BaseType { get; private set; }
        public AttributeType[] DataTypes { get; private set; }
        public QueryAttributeType[] QueryDataTypes { get; private set; }
        public bool IsListType { get; private set; }
        public string DisplayName { get; private set; }

        public DataTypeDescriptor(Type baseType, bool isListType, string displayName, AttributeType[] dataTypes, QueryAttributeType[] queryDataTypes)
        {
            BaseType = baseType;
            IsListType = isListType;
            DataTypes = dataTypes;
            QueryDataTypes = queryDataTypes;

            // A list descriptor exposes IEnumerable<BaseType> and a "List of ..." display name.
            if (IsListType)
            {
                GeneralType = typeof(IEnumerable<>).MakeGenericType(new[] { BaseType });
                DisplayName = string.Format("List of {0}", displayName);
            }
            else
            {
                GeneralType = BaseType;
                DisplayName = displayName;
            }
        }
    }
}
