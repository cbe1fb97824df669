using System;
using System.Xml.Serialization;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Ignore is 0, so a default action leaves the row untouched.
    /// </summary>
    public enum ImportAction
    {
        Ignore,
        Update,
        Insert,
        Delete,
        /// <summary>A link the staged data drops.</summary>
        Forget,
        /// <summary>A link the staged data sets anew, removing the links marked Forget.</summary>
        Reset
    }

    /// <summary>
    /// Each check is its own bit, so one row can report several failures at once; NoError is 0 and
    /// means no bit is set.
    /// </summary>
    [Flags]
    public enum ImportCheck
    {
        NoError = 0,
        IDNotUnique = 0x0001,
        RelatedClassNotUnique = 0x0002,
        InsertManadatoryFragmentNotExists = 0x0004,
        InsertManadatoryClassNotExists = 0x0008,
        RelationX2OneOrNullNotUnique = 0x0010,
        RelationX2OneNotSet = 0x0020,
        RelationOne2NDelete = 0x0040, //delete of relation "1 object belongs to n relations"
        /// <summary>
        /// Bit 0x0080 lies unused between RelationOne2NDelete and this value.
        /// </summary>
        InsertMandatoryAttributeNotSet = 0x0100,
        ProtectedTypeUpdate = 0x0200, //update of a protected type is not allowed
        MultipleCrossReference = 0x0400,
        DataProtection = 0x0800,
        UniqueConstraint = 0x1000
    }

	/// <summary>Filter for row import.</summary>
    [Flags]
    public enum ImportFlag {
		/// <summary>No filter, always import.</summary>
		NotSet = 0,
		/// <summary>import on insert only, so don't update even if if you don't have to insert the item.</summary>
		IgnoreOnInsert = 0x01,
		/// <summary>import on update only, so don't change anything if there is an existing item.</summary>
		IgnoreOnUpdate = 0x02,
		/// <summary>Insert which is usually ignored, i.e. Logfile</summary>
		ImportOnInsert = 0x04,
		/// <summary>Update which is usually ignored, i.e. LogFile</summary>
		ImportOnUpdate = 0x08
	}
}
