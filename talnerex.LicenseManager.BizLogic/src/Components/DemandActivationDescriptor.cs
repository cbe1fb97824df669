/*
 * Binds the activation descriptor to license demands by supplying the SPS class, the state data
 * definition and the type id. The base class's GetProcessObjects uses these to find the demands
 * whose state row a process wrote and to tag each result.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components
{
    [Serializable]
    internal class DemandActivationDescriptor : ObjectActivationDescriptor
    {
        internal DemandActivationDescriptor(Guid processId)
            : base(processId)
        { }

        /// <summary>
        /// forceActivation defaults to false, so calls that pass only a condition match the
        /// two-argument base overload.
        /// </summary>
        internal DemandActivationDescriptor(Guid processId, String additionalCondition, bool forceActivation = false)
            : base(processId, additionalCondition, forceActivation)
        { }

        protected internal override string SpsClass
        {
            get { return "LCMLicenseDemandClassBase"; }
        }

        protected override string StateDataDefinitionName
        {
            get { return DataSchemaHelper.DemandStateDataDefinitionName; }
        }

        protected override Guid TypeId
        {
            get { return DataSchemaHelper.LCMLicenseDemandTypeId; }
        }
    }
}
