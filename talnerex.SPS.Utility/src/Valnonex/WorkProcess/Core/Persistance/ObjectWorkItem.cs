using System;
using Valnonex.WorkProcess.Core.Processing;

namespace Valnonex.WorkProcess.Core.Persistance
{
    /// <summary>
    /// A work item that a <see cref="PersistedWorkQueue"/> can store (binary serialization, so
    /// derived items are [Serializable] and keep their state in fields).
    /// </summary>
    [Serializable]
    public abstract class ObjectWorkItem : IWorkItem
    {
        private readonly Guid _id = Guid.NewGuid();
        private string _name;
        private WorkItemPriority _priority = WorkItemPriority.Normal;

        public Guid Id
        {
            get { return _id; }
        }

        public virtual string Name
        {
            get { return string.IsNullOrEmpty(_name) ? GetType().Name : _name; }
            set { _name = value; }
        }

        public WorkItemPriority Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// The object the item works on, with its type; empty for items not bound to one object.
        /// </summary>
        public Guid ObjectId { get; set; }

        public Guid ObjectTypeId { get; set; }

        public virtual bool IsLongRunningProcess
        {
            get { return false; }
        }

        public void Execute()
        {
            PerformWork();
        }

        protected abstract void PerformWork();
    }
}
