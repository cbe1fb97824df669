using System;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// The object could not be changed because another process holds it.
    /// </summary>
    [Serializable]
    public class ObjectConcurrencyException : Exception
    {
        public ObjectConcurrencyException(Guid typeId, Guid objectId)
            : base(string.Format("Object '{0}' of type '{1}' is being changed by another process.", objectId, typeId))
        {
            TypeId = typeId;
            ObjectId = objectId;
        }

        public Guid TypeId { get; private set; }

        public Guid ObjectId { get; private set; }
    }

    /// <summary>
    /// The object does not exist (any more).
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(Guid typeId, Guid objectId)
            : base(string.Format("Object '{0}' of type '{1}' was not found.", objectId, typeId))
        {
            TypeId = typeId;
            ObjectId = objectId;
        }

        public Guid TypeId { get; private set; }

        public Guid ObjectId { get; private set; }
    }
}
