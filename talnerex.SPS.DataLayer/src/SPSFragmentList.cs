/*
 * Wraps a set of fragment rows as a serializable data object and exposes its underlying data set;
 * all construction and serialization work is passed to the base class.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.DataLayer.Serialize;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence;


namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// A collection of SPSFragments. The collection has to hold fragments
    /// of only one Class.
    /// </summary>
    [TypeConverter(typeof(SPSDataBaseConverter))]
    [Serializable]
    public class SPSFragmentList : SPSDataBase, ISerializable
    {
        public SPSFragmentList()
        {
        }

        internal SPSFragmentList(string value) : base(value)
        {
        }

        /// <summary>
        /// Deserialization constructor required by ISerializable; the base class restores all state
        /// from the serialization info.
        /// </summary>
        private SPSFragmentList(SerializationInfo Info, StreamingContext Context) : base(Info, Context)
        {
        }

        /// <summary>
        /// Exposes the inherited BaseDataSet under a list-specific name.
        /// </summary>
        public DataSet FragmentListDataSet => BaseDataSet;
    }
}
