/*
 * Persistence managers for the business-logic work queues. The public constructor binds to one
 * fixed queue-object id, and the internal one lets another queue supply its own id.
 */
using System;
using Valnonex.WorkProcess.Core.Persistance;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Processing
{
    [ExcludeFromCodeCoverage]
    public class BizLogicPersistanceManager : ObjectPersistanceManager
    {
        public BizLogicPersistanceManager()
            : base ( new Guid( "A3FB2CFE-E54B-430E-931E-04657D7F3BDD" ) )
        {
        }

        internal BizLogicPersistanceManager( Guid queueObjectId )
            : base( queueObjectId )
        {
        }
    }
}
