/*
 * The base Clone throws NotImplementedException, so a subclass must override it to be cloneable.
 */
namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    using System;

    [Serializable]
    public abstract class DynamicTablePartBase : ICloneable
    {
        public virtual object Clone()
        {
            throw new System.NotImplementedException();
        }
    }
}
