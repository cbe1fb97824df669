/*
 * Reference to one fixed object by its Guid id, displayed as "Static: " followed by DisplayString.
 */
using System;


namespace Valnonex.Workflows.Activities.Common.Data
{
    public class StaticObjectReference : ObjectReference
    {
        public Guid Id { get; set; }
        public string DisplayString { get; set; }

        public override string ToString() => string.Format("Static: {0}", this.DisplayString);
    }
}
