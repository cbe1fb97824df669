using System;
using System.Xml.Serialization;
using System.Xml;

namespace talnerex.SPS.DataLayer.Serialize
{
    /// <summary>
    /// Interface for SPS Serialization.
    /// </summary>
    public interface ISPSSerializable : IXmlSerializable
    {
        /// <summary>
        /// Gets the SPS Serialisation Filter
        /// </summary>
        XmlDocument SerializationFilter { get; set; }

    }

    /// <summary>
    /// SPSDataBase is pinned to 9 while the rest count up from 0, so a new member added before it
    /// must not reach 9.
    /// </summary>
    enum SPSTypes
    {
        SPSObject,
        SPSFragment,
        SPSFragmentList,
        SPSDataBase = 9
    }

    /// <summary>
    /// Serialisation Mode for Relations
    /// </summary>
    public enum RelationGetMode
    {
        /// <summary>
        /// Don't serialize relations
        /// </summary>
        Off,

        /// <summary>
        /// Only serialize relations with BusinessObject as locking data class
        /// </summary>
        Fragment,

        /// <summary>
        /// Default Mode Serialize all relations with BusinessObject as locking data class 
        /// </summary>
        Object
    }


    /// <summary>
    /// SerializationFilter Mode
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// No filters in Archiv
        /// </summary>
        NoFilter,

        /// <summary>
        /// Filter Archive
        /// </summary>
        Filter,

        /// <summary>
        /// Add Archive
        /// </summary>
        Add
    }

	/// <summary>
	/// Specifies a collection of filter types.
	/// </summary>
    [Flags]
    public enum FilterTypes
    {
        /// <summary>
        /// Values are single bits so they can be combined; a new member needs the next free power
        /// of two, here 8.
        /// </summary>
        Attribute = 1,
        Relation = 2,
		AdditionalColumn = 4
    }
}
