/*
 * Serializable holder that pairs an object-type identifier with an object identifier. The
 * constructor sets both values, and both properties can be changed afterwards. Nothing is
 * validated, so Guid.Empty is accepted for either.
 */
using System;

namespace talnerex.Portal.BizLayer.Provisioning
{
    [Serializable]
    public class AttachedObject
    {
        private Guid attachedObjectTypeID;
        private Guid attachedObjectID;

        public Guid AttachedObjectTypeID
        {
            get { return this.attachedObjectTypeID; }
            set { this.attachedObjectTypeID = value; }
        }

        public Guid AttachedObjectID
        {
            get { return this.attachedObjectID; }
            set { this.attachedObjectID = value; }
        }

        public AttachedObject(Guid attachedObjectTypeID, Guid attachedObjectID)
        {
            this.attachedObjectTypeID = attachedObjectTypeID;
            this.attachedObjectID = attachedObjectID;
        }
    }
}
