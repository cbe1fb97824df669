/*
 * Exposes a DynamicActivityProperty through the ReferenceItem contract, reading its name, its
 * stored value, and the value type unwrapped from the property's generic type.
 */
using System;
using System.Activities;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public sealed class DynamicActivityPropertyReference : ReferenceItem
    {
        public DynamicActivityPropertyReference(DynamicActivityProperty dynamicActivityProperty)
        {
            DynamicActivityProperty = dynamicActivityProperty;
        }


        public DynamicActivityProperty DynamicActivityProperty { get; private set; }

        public override string Name
        {
            get { return DynamicActivityProperty.Name; }
        }

        public override object GetCurrentValue()
        {
            return DynamicActivityProperty.Value;
        }

        /// <summary>
        /// Takes the first generic argument of the property type, so an InArgument&lt;string&gt;
        /// property reports string; a non-generic type makes the index throw.
        /// </summary>
        public override Type GetValueType()
        {
            return DynamicActivityProperty.Type.GetGenericArguments()[0];
        }
    }
}
