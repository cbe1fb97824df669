/*
 * Exposes a workflow DelegateArgument through the ReferenceItem contract, taking its name and type
 * from the argument and reporting no current value.
 */
using System;
using System.Activities;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public sealed class DelegateArgumentReference : ReferenceItem
    {

        public DelegateArgumentReference(DelegateArgument delegateArgument)
        {
            DelegateArgument = delegateArgument;
        }

        public DelegateArgument DelegateArgument { get; private set; }

        public override string Name
        {
            get { return DelegateArgument.Name; }
        }

        /// <summary>
        /// Always returns null; only the name and the type come from the argument.
        /// </summary>
        public override object GetCurrentValue()
        {
            return null;
        }

        public override Type GetValueType()
        {
            return DelegateArgument.Type;
        }
    }
}
