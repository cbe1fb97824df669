/*
 * Writes values into a compact text encoding and reads them back from a position in a string. Each
 * value is a type marker followed by its text: "i42e" for Int32, "L42e" for Int64, "b1" or "b0"
 * for bool, "s5,hello" for a length-prefixed string and "sn" for null. "l3e" is the count header
 * of an int list, and "h2e" is the pair count of a string hashtable. Readers take the text and a
 * ref index, check the marker, parse the value and advance the index past the token, reporting
 * malformed input as SPSDataEngineException with a resource key.
 */
using System;
using System.Globalization;
using System.Text;

namespace talnerex.SPS.DataLayer.Serialize
{
    public class PrimitiveSerializer
    {
        public void Serialize(StringBuilder sb, int i)
        {
            sb.AppendFormat("i{0}e", i);
        }
        /// <summary>
        /// Reads from pos up to the next 'e'. For "i42e" at pos 0, the 'e' is at index 3, "42" is
        /// parsed and pos becomes 4; a missing 'e' or non-numeric text surfaces as IntegerExpected.
        /// </summary>
        public int DeSerializeInt(string sb, ref int pos)
        {
            if (sb[pos] != 'i')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IdentifieriExpected");
            }
            int i;
            int j = sb.IndexOf('e', pos);
            try
            {
                i = Int32.Parse(sb.Substring(pos + 1, j - 1 - pos));
                pos = j + 1;
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IntegerExpected");
            }
            return i;
        }

        /// <summary>
        /// Reads only the "lNe" header written by SerializeList and returns N, leaving pos on the
        /// first element.
        /// </summary>
        internal int DeSerializeListDimension(string sb, ref int pos)
        {
            if (sb[pos] != 'l')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "Identifier1Expected");
            }
            int i;
            int j = sb.IndexOf('e', pos);
            try
            {
                i = Int32.Parse(sb.Substring(pos + 1, j - 1 - pos));
                pos = j + 1;
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IntegerExpected");
            }
            return i;
        }

        internal void Serialize(StringBuilder sb, Int64 i)
        {
            sb.AppendFormat("L{0}e", i);
        }

        /// <summary>
        /// Encodes any value as a string token, so the reader gets text back and must know the
        /// type. Null and DBNull become "sn", and DateTime uses a fixed invariant pattern down to
        /// ten-millionths of a second plus the offset. Byte arrays become Base64, and float,
        /// decimal and double use invariant formatting so the decimal point does not depend on the
        /// current culture.
        /// </summary>
        internal void SerializeObject(StringBuilder sb, object o)
        {
            if (o == DBNull.Value || o == null)
                sb.Append("sn");
            else if (o is DateTime)
                Serialize(sb, new string[] { ((DateTime)o).ToString(@"yyyyMMddHHmmssfffffffzzz", CultureInfo.InvariantCulture) });
            else if (o.GetType() == typeof(byte[]))
                Serialize(sb, new string[] { Convert.ToBase64String((byte[])o) });
            else if (o is float)
                Serialize(sb, new string[] { ((float)o).ToString(CultureInfo.InvariantCulture) });
            else if (o is decimal)
                Serialize(sb, new string[] { ((decimal)o).ToString(CultureInfo.InvariantCulture) });
            else if (o is double)
                Serialize(sb, new string[] { ((double)o).ToString(CultureInfo.InvariantCulture) });
            else
                Serialize(sb, new string[] { o.ToString() });
        }

        internal Int64 DeSerializeLong(string sb, ref int pos)
        {
            if (sb[pos] != 'L')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IdentifierLExpected");
            }
            Int64 i;
            int j = sb.IndexOf('e', pos);
            try
            {
                i = Int64.Parse(sb.Substring(pos + 1, j - 1 - pos));
                pos = j + 1;
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "LongExpected");
            }
            return i;
        }

        /// <summary>
        /// Writes the count header and then each element; for example, {7, 8} becomes "l2ei7ei8e".
        /// </summary>
        internal void SerializeList(StringBuilder sb, int[] i)
        {
            sb.AppendFormat("l{0}e", i.Length);
            foreach (int j in i)
                sb.AppendFormat("i{0}e", j);
        }
        /// <summary>
        /// Any failure inside, including an element without its 'i' marker, is reported as
        /// IntegerExpected.
        /// </summary>
        internal int[] DeSerializeIntList(string sb, ref int pos)
        {
            if (sb[pos] != 'l')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "Identifier1Expected");
            }
            int len;
            int[] res;
            int j = sb.IndexOf('e', pos);
            try
            {
                len = Int32.Parse(sb.Substring(pos + 1, j - 1 - pos));
                pos = j + 1;
                res = new int[len];
                for (int i = 0; i < len; i++)
                {
                    res[i] = DeSerializeInt(sb, ref pos);
                }
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IntegerExpected");
            }
            return res;
        }
        /// <summary>
        /// String serialisieren
        /// </summary>
        /// <param name="sb">Serialisierung wird dort angehängt</param>
        public void Serialize(StringBuilder sb, params string[] str)
        {
            // Each string is written as its character count, a comma and the raw text, so commas
            // or 'e' characters inside the text need no escaping; null becomes "sn".
            foreach (string s in str)
            {
                if (s == null)
                    sb.Append("sn");
                else
                    sb.AppendFormat("s{0},{1}", s.Length, s);
            }
        }
        /// <summary>
        /// String deserialisieren
        /// </summary>
        /// <param name="sb">zu deserialisierender String</param>
        /// <param name="pos">Start- und Endindex (Start-End-Nachkommastellen)</param>
        public string DeSerializeString(string sb, ref int pos)
        {
            if (sb[pos] != 's')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IdentifierSExpected");
            }
            // A second character of 'n' means null, and two characters are consumed.
            if (sb[pos + 1] == 'n')
            {
                pos += 2;
                return null;
            }
            string res;
            int ind = sb.IndexOf(',', pos);
            try
            {
                // For "s5,hello" at pos 0, the comma is at index 2 and length 5 is parsed from
                // index 1; pos then moves to 8 and "hello" is cut from index 3.
                int len = Int32.Parse(sb.Substring(pos + 1, ind - 1 - pos));
                pos = ind + 1 + len;
                if (len == 0)
                    res = "";
                else
                    res = sb.Substring(ind + 1, len);
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IntegerExpected");
            }
            return res;
        }
        internal void Serialize(StringBuilder sb, params bool[] i)
        {
            foreach (bool b in i)
                sb.AppendFormat("b{0}", b ? 1 : 0);
        }
        internal bool DeSerializeBool(string sb, ref int pos)
        {
            if (sb[pos] != 'b')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IdentifierbExpected");
            }
            // Consumes the marker and one digit; a digit other than 0 or 1 throws BoolExpected,
            // with pos already advanced.
            pos += 2;
            if (sb[pos - 1] == '0')
                return false;
            if (sb[pos - 1] == '1')
                return true;
            throw new SPSDataEngineException(typeof(PrimitiveSerializer), "BoolExpected");
        }
        /// <summary>
        /// Writes the pair count, then each key and value as strings; keys use ToString and null
        /// values become "sn".
        /// </summary>
        internal void SerializeStringHashtable(StringBuilder sb, System.Collections.Hashtable hs)
        {
            sb.AppendFormat("h{0}e", hs.Count);
            foreach (object o in hs.Keys)
            {
                string key = o.ToString();
                object value = hs[key];
                this.Serialize(sb, new string[] { key, value?.ToString() });
            }
        }
        /// <summary>
        /// Reads back the count and that many key/value string pairs into a new Hashtable; values
        /// may be null, and any failure inside is reported as IntegerExpected.
        /// </summary>
        internal System.Collections.Hashtable DeSerializeHashTable(string sb, ref int pos)
        {
            int len;
            System.Collections.Hashtable res = new System.Collections.Hashtable();
            if (sb[pos] != 'h')
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IdentifierhExpected");
            }
            int j = sb.IndexOf('e', pos);
            try
            {
                len = Int32.Parse(sb.Substring(pos + 1, j - 1 - pos));
                pos = j + 1;
                for (int i = 0; i < len; i++)
                {
                    string key = this.DeSerializeString(sb, ref pos);
                    string value = this.DeSerializeString(sb, ref pos);
                    res.Add(key, value);
                }
            }
            catch
            {
                throw new SPSDataEngineException(typeof(PrimitiveSerializer), "IntegerExpected");
            }
            return res;
        }
    }
}
