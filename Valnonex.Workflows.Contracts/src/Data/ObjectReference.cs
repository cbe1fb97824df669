/*
 * Plain IObjectReference implementation; deriving from MarshalByRefObject lets instances cross
 * application domains by reference.
 */
using System;

namespace Valnonex.Workflows.Contracts.Data
{
    public class ObjectReference : MarshalByRefObject, IObjectReference
    {
        public Guid TypeId { get; set; }

        public Guid ObjectId { get; set; }

        public string Name { get; set; }

        public int Type { get; set; }
    }
}
