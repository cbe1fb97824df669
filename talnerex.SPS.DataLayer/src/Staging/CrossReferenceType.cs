using System;


namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Explicit values 0 to 2 keep stored numbers stable if members are reordered.
    /// </summary>
    public enum CrossReferenceType
    {
        /// <summary>
        /// Is a Wrapper du SPSTypeCross Rule
        /// </summary>
        Type = 0,
        /// <summary>
        /// Is a wrapper of SPSMultiClassCross
        /// </summary>
        MultiClass = 1,
        /// <summary>
        /// Is a wrapper of SPSRelationCross
        /// </summary>
        Relation = 2
    }
}
