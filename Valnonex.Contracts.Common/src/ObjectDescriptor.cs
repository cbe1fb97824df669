/*
 * Describes an object by entity type, id and display texts. The fragment variant adds a separate
 * Id and an entity class name.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public class ObjectDescriptor
    {
        public string EntityType { get; set; }

        public Guid ObjectId { get; set; }

        public string DisplayName { get; set; }

        public string DisplayString { get; set; }
    }

    public class ObjectDescriptorWithFragment : ObjectDescriptor
    {
        public Guid Id { get; set; }

        public string EntityClassName { get; set; }
    }
}
