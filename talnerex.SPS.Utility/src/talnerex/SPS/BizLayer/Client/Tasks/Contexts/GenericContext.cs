using System;
using System.Collections.Generic;

namespace talnerex.SPS.BizLayer.Client.Tasks.Contexts
{
    /// <summary>
    /// Data context of selected objects: object ids and, at the same index, their type ids.
    /// </summary>
    [Serializable]
    public class GenericContext : DataContext
    {
        public Guid[] SelectedObjects { get; set; } = new Guid[0];

        public Guid[] SelectedTypes { get; set; } = new Guid[0];

        /// <summary>Further values for the task's page, e.g. "@TaskId".</summary>
        public Dictionary<string, object> CustomData { get; set; } = new Dictionary<string, object>();
    }
}
