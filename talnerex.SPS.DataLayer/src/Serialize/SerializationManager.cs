/*
 * Picks the serialization strategy that matches the runtime type of the data object and forwards
 * XML reading and writing to it. Any exception the strategy throws while reading or writing is
 * rethrown as a SerializationException, with a resource message and the original as the inner
 * exception. GetSchema is passed through without wrapping.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Serialization handling stores the objects in an XML document and converts it to a string.
    /// </summary>
    internal class SerializationManager
    {
        private readonly SerializationStrategy _serializationStrategy;

        private SPSDataBase _dataObject;

        public SerializationManager(SPSDataBase dataObject)
        {
            _dataObject = dataObject;

            // The checks are independent rather than chained with else, so for an object matching
            // more than one type, the last matching assignment wins.
            if (dataObject is SPSObject)
            {
                _serializationStrategy = new SPSObjectSerialization((SPSObject)dataObject);
            }
            if (dataObject is SPSFragment)
            {
                _serializationStrategy = new SPSFragmentSerialization((SPSFragment)dataObject);
            }
            if (dataObject is SPSFragmentList)
            {
                _serializationStrategy = new SPSFragmentListSerialization((SPSFragmentList)dataObject);
            }
        }

        public void Deserialize(XmlReader reader)
        {
            // catch not expected exceptions during deserialization
            try
            {
                // This also catches the NotSupportedException that fragment lists throw, so
                // callers see it as a SerializationException.
                _serializationStrategy.Deserialize(reader);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.Serialization.SerializationException(
                    ResourceHelper.GetString(typeof(SerializationManager), "CantDeSerialize"), ex);
            }
        }

        public void Serialize(XmlWriter writer)
        {
            // catch not expected exceptions during serialization
            try
            {
                _serializationStrategy.Serialize(writer);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.Serialization.SerializationException(
                    ResourceHelper.GetString(typeof(SerializationManager), "CantSerialize"), ex);
            }
        }

        public XmlSchema GetSchema()
        {
            return _serializationStrategy.GetSchema();
        }
    }
}
