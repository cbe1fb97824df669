/*
 * Collects fifteen fixed attribute names into one shared set; 'ID' and 'Name' are spelled the same
 * as the attributes BuildBasicSchema creates.
 */
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory
{
    public static class NameConstants
    {
        /// <summary>
        /// Private, so callers see these names only through AttributeNames.
        /// </summary>
        private const string Id = "ID";
        private const string TimeStamp = "TimeStamp";
        private const string DisplayString = "DisplayString";
        private const string ExpressionObjectID = "Expression-ObjectID";
        private const string Owner = "Owner";
        private const string LCID = "LCID";
        private const string CIValues = "CIValues";
        private const string Hidden = "Hidden";
        private const string Value = "Value";
        private const string Position = "Position";
        private const string Image = "Image";
        private const string Name = "Name";
        private const string RelatedSPSCommonClassBase = "RelatedSPSCommonClassBase";
        private const string Description = "Description";
        private const string Color = "Color";

        /// <summary>
        /// Created once, by the static initializer. It has no setter, yet every caller gets the
        /// same HashSet instance, so anything one caller adds or removes is seen by all the others.
        /// With no comparer given, string matching is ordinal and case-sensitive: 'id' is not
        /// found, and 'Expression-ObjectID' matches only with its hyphen.
        /// </summary>
        public static HashSet<string> AttributeNames { get; } = new HashSet<string>()
                                                                {
                                                                    Id,
                                                                    TimeStamp,
                                                                    DisplayString,
                                                                    ExpressionObjectID,
                                                                    Owner,
                                                                    LCID,
                                                                    CIValues,
                                                                    Hidden,
                                                                    Value,
                                                                    Position,
                                                                    Image,
                                                                    Name,
                                                                    RelatedSPSCommonClassBase,
                                                                    Description,
                                                                    Color
                                                                };
    }
}
