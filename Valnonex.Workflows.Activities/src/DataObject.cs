/*
 * Shared base for activities that write object data: both properties are required, naming the
 * schema type to work on and the attribute configuration to apply.
 */
using Valnonex.Workflows.Activities.Common.Data.ManageObjects;

using System;
using System.ComponentModel;
using System.Activities;

namespace Valnonex.Workflows.Activities
{
    public abstract class DataObject : ObjectReferenceActivity
    {
        [Category("Input")]
        [RequiredArgument]
        [DisplayName("CI Type")]
        public String SchemaType { get; set; }

        [Category("Input")]
        [RequiredArgument]
        [DisplayName("Configure Attributes")]
        public ObjectConfiguration ObjectConfiguration { get; set; }
    }
}
