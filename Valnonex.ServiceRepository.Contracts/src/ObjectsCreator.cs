using System;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Contracts.Models;

namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Creates the workflow arguments and object references that activities hand to the
    /// activation and process services.
    /// </summary>
    public class ObjectsCreator : IObjectsCreator
    {
        public IWorkflowArgument CreateArgument(string name, object value)
        {
            return new WorkflowArgument(name, value);
        }

        public Valnonex.Workflows.Contracts.IObjectReference CreateObjectReference()
        {
            return new ObjectReference();
        }

        public Valnonex.Workflows.Contracts.IObjectReference CreateObjectReference(string name, Guid typeId, Guid objectId, int type)
        {
            return new ObjectReference { Name = name, TypeId = typeId, ObjectId = objectId, Type = type };
        }
    }
}
