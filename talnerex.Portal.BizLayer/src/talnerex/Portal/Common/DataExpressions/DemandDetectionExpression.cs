using System;
using System.Runtime.Serialization;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// A demand detection query: the class it reads, its columns and its condition.
    /// </summary>
    [DataContract]
    public class DemandDetectionExpression
    {
        [DataMember]
        public Guid ClassID { get; set; }

        [DataMember]
        public string Columns { get; set; }

        [DataMember]
        public string Where { get; set; }
    }
}
