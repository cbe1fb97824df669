/*
 * Thin serializable query-list type that adds no state of its own: each constructor forwards to
 * the base class, and its one property re-exposes the base data set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using talnerex.SPS.DataLayer.Serialize;



namespace talnerex.SPS.DataLayer
{
    [Serializable]
    [TypeConverter(typeof(SPSDataBaseConverter))]
    public class SPSQueryList : SPSDataBase, ISerializable
    {

        public SPSQueryList()
        {
        }

        internal SPSQueryList(string value) : base(value)
        {
        }

        /// <summary>
        /// ISerializable deserialization calls this constructor by reflection even though it is
        /// private, so it must stay.
        /// </summary>
        private SPSQueryList(SerializationInfo Info, StreamingContext Context) : base(Info, Context)
        {
        }

        public DataSet QueryListDataSet
        {
            get
            {
                return BaseDataSet;
            }
        }
    }
}
