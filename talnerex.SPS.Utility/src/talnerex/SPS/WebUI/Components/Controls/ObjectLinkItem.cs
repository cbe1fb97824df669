using System;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>An object the link opens, and the dialog tab to open it on.</summary>
    [Serializable]
    public class ObjectLinkItem
    {
        public ObjectLinkItem(Guid objectId, Guid typeId)
        {
            ObjectId = objectId;
            TypeId = typeId;
        }

        public Guid ObjectId { get; private set; }

        public Guid TypeId { get; private set; }

        public string CurrentTab { get; set; }
    }
}
