using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
	public enum RuleType
	{
		Constraint,
		InsertTrigger,
		UpdateTrigger,
		DeleteTrigger,
		InsteadUpdateTrigger,
		InsteadInsertTrigger,
		InsteadDeleteTrigger,
		HelperFunction,
        Sequence
	}

	/// <summary>
	/// Members carry the implicit values 0, 1 and 2, so reordering them changes any value already
	/// stored or compared as an integer.
	/// </summary>
	public enum SchemaObjectFlag
	{
        Hidden,
        Obsolete,
        Staging
	}

	/// <summary>
	/// Explicit values make the numbers part of the contract; keep them stable when adding members.
	/// </summary>
	internal enum PrimaryKeyIndex
	{
        NoPrimaryKey = 0,
        PrimaryKeyClustered = 1,
        PrimaryKeyNotClustered = 2,
        PrimaryKeyClusteredInt  = 3,
        PrimaryKeyClusteredLong = 4,
        PrimaryKeyNotClusteredInt = 5,
        PrimaryKeyNotClusteredLong = 6
	}

	enum SchemaRuleTarget
	{
	    Undefined,
	    CommonClass,
	    History,
	    Structure,
        AutoNumber
	}

    /// <summary>
    /// Members rise in step with the server version, so ordered comparisons work; Unknown is -1 and
    /// HigherUnknown is 999, so both fall outside the known range.
    /// </summary>
    public enum SqlCompatibilityLevel
    {
        /// <summary>
        /// Unknown SQL Version
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// SQL Version 2005
        /// </summary>
        Sql2005 = 0,
        /// <summary>
        /// SQL Version 2008
        /// </summary>
        Sql2008 = 1,
        /// <summary>
        /// SQL Version 2008 R2
        /// </summary>
        Sql2008R2 = 2,
        /// <summary>
        /// SQL Version 2012
        /// </summary>
        Sql2012 = 3,
        /// <summary>
        /// SQL Version 2014
        /// </summary>
        Sql2014 = 4,
        /// <summary>
        /// SQL Version 2016
        /// </summary>
        Sql2016 = 5,
        /// <summary>
        /// SQL Version 2017
        /// </summary>
        Sql2017 = 6,
        /// <summary>
        /// SQL Version 2019
        /// </summary>
        Sql2019 = 7,
        /// <summary>
        /// SQL Version 2022
        /// </summary>
        Sql2022 = 8,

        /// <summary>
        /// SQL Version not supported
        /// </summary>
        HigherUnknown = 999
    }
}
