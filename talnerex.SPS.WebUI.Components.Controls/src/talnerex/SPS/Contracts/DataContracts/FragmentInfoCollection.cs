using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.WebUI.Components.Controls;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// An object (and one of its fragments) picked for an action, e.g. the objects a wizard works on.
    /// </summary>
    [Serializable]
    public class FragmentInfo
    {
        public FragmentInfo(Guid objectId, Guid fragmentId, Guid typeId)
        {
            ObjectId = objectId;
            FragmentId = fragmentId;
            TypeId = typeId;
        }

        public Guid ObjectId { get; set; }

        public Guid FragmentId { get; set; }

        public Guid TypeId { get; set; }
    }
}

namespace talnerex.SPS.Contracts.DataContracts
{
    [Serializable]
    public class FragmentInfoCollection : List<FragmentInfo>
    {
        public void Add(Guid objectId, Guid fragmentId, Guid typeId)
        {
            Add(new FragmentInfo(objectId, fragmentId, typeId));
        }

        public Guid[] ObjectIDs
        {
            get { return this.Select(f => f.ObjectId).ToArray(); }
        }
    }
}
