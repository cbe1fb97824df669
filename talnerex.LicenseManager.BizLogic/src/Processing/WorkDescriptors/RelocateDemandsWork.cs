/*
 * Carries demand ids, a relocation context and a tenant re-enable flag as serializable work;
 * Perform resolves a multi-tenancy demand manager from the context and ids, then asks it to
 * relocate demands, giving it only the flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    internal class RelocateDemandsWork : IWork
    {

        /// <summary>
        /// Leaves the ids and context null and the flag false until they are set through the public
        /// setters.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal RelocateDemandsWork()
        {
            
        }

        internal RelocateDemandsWork(Guid[] objIds, RelocateContext context, bool reenableTenant)
        {
            ReenableTenant = reenableTenant;
            Context = context;
            ObjIds = objIds;
        }

        #region Properties

        public Guid[] ObjIds { get; set; }

        public RelocateContext Context { get; set; }

        public bool ReenableTenant { get; set; }

        #endregion

        public void Perform()
        {            
            // Context and ids are read only when Perform runs, so values assigned through the
            // setters after construction are the ones the resolver sees.
            MultiTenancyDemandManager manager = MultiTenancyDemandManagerResolver.Resolve(Context, ObjIds);
            manager.RelocateDemands(ReenableTenant);
        }
    }
}
