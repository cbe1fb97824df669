using System;

namespace talnerex.SPS.BizLayer.Common.ObjectDialogs
{
    /// <summary>
    /// A tab of an object's property dialog: the user control it shows, its place (node group and position)
    /// and how it is shown in the navigation.
    /// </summary>
    [Serializable]
    public class DialogTabInfo
    {
        public Guid TabID { get; set; }

        public string Name { get; set; }

        /// <summary>Url of the user control the tab shows.</summary>
        public string ControlUrl { get; set; }

        public string Icon { get; set; }

        /// <summary>Group (navigation node) the tab belongs to.</summary>
        public int NodeType { get; set; }

        /// <summary>Order of the tab within its group.</summary>
        public int Position { get; set; }

        /// <summary>The tab shows the object's ownership.</summary>
        public bool IsOwnership { get; set; }
    }
}
