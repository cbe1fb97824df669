using System;
using talnerex.SPS.History.Consolidator;

namespace talnerex.SPS.Engines.Workers.History
{
    /// <summary>One logged attribute change of an affected object.</summary>
    [Serializable]
    public abstract class Log
    {
        public Guid AttributeID { get; set; }
    }

    /// <summary>A changed value: the old and new value as stored (OldValueString, NewValueString).</summary>
    [Serializable]
    public class ScalarLog : Log
    {
        public string OldValue { get; set; }

        public string NewValue { get; set; }
    }

    /// <summary>A changed relation: the related object removed (OldValueID) and added (NewValueID).</summary>
    [Serializable]
    public class RelationLog : Log
    {
        public RelationChangeType RelationChangeType { get; set; }

        public Guid OldValueID { get; set; }

        public Guid NewValueID { get; set; }
    }
}
