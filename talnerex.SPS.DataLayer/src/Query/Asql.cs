using System;
using System.Collections.Generic;
using System.Text;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Serialize;

namespace talnerex.SPS.DataLayer.Query
{
    /// <summary>
    /// Asql statement parameter.
    /// </summary>
    public class AsqlParameter
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AsqlParameter"/>.
        /// </summary>
        public AsqlParameter(string name, object value)
            : this(name, GetTypeFromValue(value), value)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AsqlParameter"/>.
        /// </summary>
        public AsqlParameter(string name, AttributeType parameterType, object value)
        {
            this.Name = name;
            this.ParameterType = parameterType;
            this.Value = value;
            // This must run after Value is set. It may replace an explicitly passed StringType
            // with TextType when the string is long.
            this.SetDimensionsFromValue();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AsqlParameter"/>.
        /// </summary>
        public AsqlParameter(string name, AttributeType parameterType)
        {
            // No value is set, so Value stays null, IsListParameter is false, and Size, Scale and
            // Precision stay 0.
            this.Name = name;
            this.ParameterType = parameterType;
        }

        internal AsqlParameter(string value, ref int pos)
        {
            PrimitiveSerializer serializer = new PrimitiveSerializer();
            this.Name = serializer.DeSerializeString(value, ref pos);
            // Fields are read in exactly the order SerializeToString writes them: name, type, list
            // flag, value or list, scale, precision, size.
            this.ParameterType = (AttributeType)serializer.DeSerializeInt(value, ref pos);
            // The flag is set here so the branch below can use it. It is then recomputed when
            // Value is assigned from the list or single value.
            this.IsListParameter = serializer.DeSerializeBool(value, ref pos);
            if (this.IsListParameter)
            {
                int iCount = serializer.DeSerializeInt(value, ref pos);
                // Only these four element types are rebuilt as lists. For any other type, Value
                // stays null and the items are read and skipped.
                switch (this.ParameterType)
                {
                    case AttributeType.DateType:
                        this.DeserializeListValue<DateTime>(value, ref pos, iCount, serializer);
                        break;
                    case AttributeType.GuidType:
                        this.DeserializeListValue<Guid>(value, ref pos, iCount, serializer);
                        break;
                    case AttributeType.IntType:
                        this.DeserializeListValue<int>(value, ref pos, iCount, serializer);
                        break;
                    case AttributeType.StringType:
                        this.DeserializeListValue<string>(value, ref pos, iCount, serializer);
                        break;
                    default:
                        for (int index = 0; index < iCount; index++)
                        {
                            serializer.DeSerializeString(value, ref pos);
                        }
                        break;
                }
            }
            else
            {
                // The single value is read as a string and converted according to ParameterType.
                // This means ParameterType must already be set on the line above.
                this.Value = GetValueFromString(serializer.DeSerializeString(value, ref pos));
            }
            // Scale and Precision are stored as int and narrowed back to byte.
            this.Scale = (byte)serializer.DeSerializeInt(value, ref pos);
            this.Precision = (byte)serializer.DeSerializeInt(value, ref pos);
            this.Size = serializer.DeSerializeInt(value, ref pos);
        }

        private void DeserializeListValue<T>(string value, ref int pos, int counter, PrimitiveSerializer serializer)
        {
            List<T> list = new List<T>(counter);
            for (int index = 0; index < counter; index++)
            {
                string itemText = serializer.DeSerializeString(value, ref pos);
                // The cast only succeeds when T matches the runtime type that GetValueFromString
                // returns for ParameterType.
                list.Add((T)this.GetValueFromString(itemText));
            }
            this.Value = list;
        }

        private object GetValueFromString(string serializedValue)
        {
            switch (ParameterType)
            {
                case AttributeType.StringType:
                case AttributeType.TextType:
                    return serializedValue;
                case AttributeType.GuidType:
                    return new Guid(serializedValue);
                case AttributeType.IntType:
                    return int.Parse(serializedValue);
                case AttributeType.DateType:
                    // Dates must use exactly this pattern, down to seven fractional-second digits
                    // plus the UTC offset, parsed with the invariant culture.
                    return DateTime.ParseExact(serializedValue, "yyyyMMddHHmmssfffffffzzz", System.Globalization.CultureInfo.InvariantCulture);
                case AttributeType.LongType:
                    return long.Parse(serializedValue);
                case AttributeType.FloatType:
                    // The invariant culture keeps the decimal separator independent of the
                    // machine's locale.
                    return float.Parse(serializedValue, System.Globalization.CultureInfo.InvariantCulture);
                case AttributeType.DecimalType:
                    return decimal.Parse(serializedValue, System.Globalization.CultureInfo.InvariantCulture);
                case AttributeType.BlobType:
                case AttributeType.VarBinaryType:
                    return Convert.FromBase64String(serializedValue);
                case AttributeType.BoolType:
                    return bool.Parse(serializedValue);
                default:
                    // Any type not listed here, including unknown enum values, stops
                    // deserialization with this exception.
                    throw new SPSDataEngineException("No supported type!");
            }
        }

        internal virtual void SerializeToString(StringBuilder sb)
        {
            PrimitiveSerializer serializer = new PrimitiveSerializer();
            serializer.Serialize(sb, this.Name);
            serializer.Serialize(sb, (int)this.ParameterType);
            serializer.Serialize(sb, this.IsListParameter);
            if (this.IsListParameter)
            {
                // Items are buffered separately because their count is known only after
                // enumeration, and the reader expects the count before the items.
                StringBuilder tempSb = new StringBuilder();
                var iCount = 0;
                var list = Value as System.Collections.IEnumerable;
                if (list == null) throw new ArgumentException("List value is no IEnumerator!");
                foreach (var item in list)
                {
                    iCount++;
                    // Each item is written through ToString(), dates with the exact pattern. The
                    // reading side turns it back with GetValueFromString, so both sides must agree
                    // on the text form for the parameter's type.
                    serializer.Serialize(tempSb, item is DateTime
                        ? ((DateTime)item).ToString("yyyyMMddHHmmssfffffffzzz", System.Globalization.CultureInfo.InvariantCulture)
                        : item.ToString());
                }
                serializer.Serialize(sb, iCount);
                sb.Append(tempSb);
            }
            else
            {
                serializer.SerializeObject(sb, this.Value);
            }
            // Scale, Precision and Size are written after the value and must stay in this order to
            // match the deserializing constructor.
            serializer.Serialize(sb, (int)this.Scale);
            serializer.Serialize(sb, (int)this.Precision);
            serializer.Serialize(sb, this.Size);
        }

        private void SetDimensionsFromValue()
        {
            if (this.ParameterType == AttributeType.StringType)
            {
                var val = this.Value as string;
                if (val != null)
                {
                    var size = val.Length;
                    // Strings over 2000 characters become TextType with Size -1. For example, a
                    // 2001-character string gives TextType/-1, while a 2000-character string stays
                    // StringType with Size 2000. A null or non-string value leaves Size unchanged.
                    if (size > 2000)
                    {
                        this.ParameterType = AttributeType.TextType;
                        this.Size = -1;
                    }
                    else
                    {
                        this.Size = size;
                    }
                }
            }
        }

        #region public properties

        /// <summary>
        /// Size of the parameter data.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Maximum number of decimal places to which
        /// <see cref="P:System.Data.SqlClient.SqlParameter.Value" /> is resolved.
        /// </summary>
        public byte Scale { get; set; }

        /// <summary>
        /// Maximum number of digits used to represent the
        /// <see cref="P:System.Data.SqlClient.SqlParameter.Value" /> property.
        /// </summary>
        public byte Precision { get; set; }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <returns>
        /// The name of the parameter. The default is an empty string ("").
        /// </returns>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        /// <returns>
        /// The type of the parameter.
        /// </returns>
        public AttributeType ParameterType { get; private set; }

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        /// <returns>The value of the parameter.</returns>
        public object Value
        {
            get { return _value; }
            set
            {
                // A plain string is IEnumerable<char>, not IEnumerable<string>, and byte[] is
                // IEnumerable<byte>, so neither counts as a list here. Every assignment to Value
                // recomputes this flag.
                IsListParameter = value is IEnumerable<Guid>
                               || value is IEnumerable<string>
                               || value is IEnumerable<int>
                               || value is IEnumerable<DateTime>;
                _value = value;
            }
        }
        object _value;

        /// <summary>
        /// Gets the value indicating whether is list parameter.
        /// </summary>
        public bool IsListParameter { get; private set; }

        #endregion

        /// <summary>
        /// Scalar checks come before the IEnumerable checks, so a string is typed as StringType and
        /// not treated as a sequence. A null value matches no branch and reaches the exception.
        /// </summary>
        private static AttributeType GetTypeFromValue(object value)
        {
            if (value is Guid)
            {
                return AttributeType.GuidType;
            }
            if (value is string)
            {
                return AttributeType.StringType;
            }
            if (value is int)
            {
                return AttributeType.IntType;
            }
            if (value is long)
            {
                return AttributeType.LongType;
            }
            if (value is float)
            {
                return AttributeType.FloatType;
            }
            // byte[] is inferred as VarBinaryType, never BlobType. It is also not a list, since it
            // matches none of the IEnumerable checks on Value.
            if (value is byte[])
            {
                return AttributeType.VarBinaryType;
            }
            if (value is decimal)
            {
                return AttributeType.DecimalType;
            }
            if (value is bool)
            {
                return AttributeType.BoolType;
            }
            if (value is DateTime)
            {
                return AttributeType.DateType;
            }
            if (value is IEnumerable<Guid>)
            {
                return AttributeType.GuidType;
            }
            if (value is IEnumerable<int>)
            {
                return AttributeType.IntType;
            }
            if (value is IEnumerable<DateTime>)
            {
                return AttributeType.DateType;
            }
            if (value is IEnumerable<string>)
            {
                return AttributeType.StringType;
            }
            throw ExpressionParserException.BuildException("ParameterTypeUnknown");
        }
    }

    /// <summary>
    /// Represents a collection of parameters associated with a Statement.
    /// </summary>
    public class AsqlParameterCollection : IEnumerable<AsqlParameter>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AsqlParameterCollection"/>.
        /// </summary>
        public AsqlParameterCollection()
        {
        }

        /// <summary>
        /// Initializes a new exemplar of <see cref="AsqlParameterCollection"/> that shares the parameters of the initial collection.
        /// </summary>
        /// <param name="collection"></param>
        public AsqlParameterCollection(AsqlParameterCollection collection)
        {
            if (collection != null)
            {
                // The new collection uses the same dictionary instance as the source, so later
                // adds or removes through either collection show up in both. A null source leaves
                // this collection with its own empty dictionary.
                this._parameters = collection._parameters;
            }
        }

        internal AsqlParameterCollection(string value, ref int pos)
        {
            PrimitiveSerializer serializer = new PrimitiveSerializer();
            int iCount = serializer.DeSerializeInt(value, ref pos);

            for (int index = 0; index < iCount; index++)
            {
                // The stored key string is read only to advance the position. The parameter is
                // indexed by the name held in its own serialized data instead.
                serializer.DeSerializeString(value, ref pos);
                AsqlParameter parameter = new AsqlParameter(value, ref pos);
                // Dictionary.Add throws on a duplicate name. Names that differ only in case also
                // count as duplicates, because the comparer ignores case.
                this._parameters.Add(parameter.Name, parameter);
            }
        }

        internal virtual void SerializeToString(StringBuilder sb)
        {
            PrimitiveSerializer serializer = new PrimitiveSerializer();
            // The count comes first because the deserializing constructor reads it to know how
            // many key and parameter pairs follow.
            serializer.Serialize(sb, this.Count);
            foreach (var parameter in this._parameters)
            {
                serializer.Serialize(sb, parameter.Key);
                parameter.Value.SerializeToString(sb);
            }
        }

        /// <summary>
        /// Gets the number of <see cref="AsqlParameter"/> objects in the collection.
        /// </summary>
        public int Count
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// Gets the <see cref="AsqlParameter"/> with the specified name.
        /// </summary>
        public AsqlParameter this[string name]
        {
            get { return this._parameters[name]; }
        }

        /// <summary>
        /// Adds the Range.
        /// </summary>
        /// <param name="parameters">The parameter.</param>
        public void AddRange(AsqlParameterCollection parameters)
        {
            // Adding goes through Add, so a name already present here throws part way through, and
            // the parameters added before that point stay in the collection.
            foreach (AsqlParameter p in parameters)
            {
                this.Add(p);
            }
        }

        /// <summary>
        /// Adds the specified Asql parameter to collection.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public AsqlParameter Add(AsqlParameter parameter)
        {
            // Throws ArgumentException if a parameter with the same name, ignoring case, already
            // exists.
            this._parameters.Add(parameter.Name, parameter);
            return parameter;
        }

        /// <summary>
        /// Adds the parameter to collection and initializes its' parameter type.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="parameterType">Parameter type.</param>
        /// <param name="value">Parameter value.</param>
        public AsqlParameter Add(string name, AttributeType parameterType, object value)
        {
            return this.Add(new AsqlParameter(name, parameterType, value));
        }

        /// <summary>
        /// Adds the parameter with parameter type to collection.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="parameterType">Parameter type.</param>
        public AsqlParameter Add(string name, AttributeType parameterType)
        {
            return this.Add(new AsqlParameter(name, parameterType));
        }

        /// <summary>
        /// Adds the parameter into collection without parameter type.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public AsqlParameter Add(string name, object value)
        {
            return this.Add(new AsqlParameter(name, value));
        }

        /// <summary>
        /// Determines whether contains specified parameter.
        /// </summary>
        /// <param name="name">Name of parameter.</param>
        public bool ContainsKey(string name)
        {
            return this._parameters.ContainsKey(name);
        }

        /// <summary>
        /// Removes the specified parameter.
        /// </summary>
        /// <param name="name">Name of parameter.</param>
        public bool Remove(string name)
        {
            return this._parameters.Remove(name);
        }

        /// <summary>
        /// Both enumerators yield the dictionary values, whose order is not guaranteed to match the
        /// order parameters were added.
        /// </summary>
        IEnumerator<AsqlParameter> IEnumerable<AsqlParameter>.GetEnumerator()
        {
            return this._parameters.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns an object that can be used to iterate through the collection.
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_parameters.Values).GetEnumerator();
        }

        /// <summary>
        /// Names are compared with the invariant culture and without case, so "Id" and "ID" refer
        /// to the same parameter.
        /// </summary>
        private readonly Dictionary<string, AsqlParameter> _parameters = new Dictionary<string, AsqlParameter>(StringComparer.InvariantCultureIgnoreCase);

        internal void Merge(AsqlParameterCollection asqlParameters)
        {
            if (asqlParameters != null)
            {
                foreach (AsqlParameter parameter in asqlParameters)
                {
                    // Parameters already present take precedence, and incoming ones with the same
                    // name (in any case) are skipped rather than raising a duplicate error.
                    if (!_parameters.ContainsKey(parameter.Name))
                    {
                        this.Add(parameter);
                    }
                }
            }
        }
    }
}
