/*
 * Abstract contract for a named reference exposing its current value and value type.
 */
using System;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public abstract class ReferenceItem
    {
        public abstract string Name { get; }

        public abstract object GetCurrentValue();

        public abstract Type GetValueType();
    }
}
