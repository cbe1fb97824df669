/*
 * Adapts the base activation descriptor to licenses: the constructors hand the process id, and
 * optionally an extra condition, to the base class, while three overrides return the license's
 * class name, state data definition name and type id.
 */
using System;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Serializable, so the base type must also be serializable for instances to serialize.
    /// </summary>
    [Serializable]
    internal class LicenseActivationDescriptor : ObjectActivationDescriptor
    {
        internal LicenseActivationDescriptor(Guid processId)
            : base(processId)
        { }

        internal LicenseActivationDescriptor(Guid processId, String additionalCondition)
            : base(processId, additionalCondition)
        { }

        protected internal override string SpsClass
        {
            get { return "SPSAssetClassLicense"; }
        }

        protected override string StateDataDefinitionName
        {
            get { return DataSchemaHelper.LicenseStateDataDefinitionName; }
        }

        protected override Guid TypeId
        {
            get { return DataSchemaHelper.SPSAssetTypeLicenseId; }
        }
    }
}
