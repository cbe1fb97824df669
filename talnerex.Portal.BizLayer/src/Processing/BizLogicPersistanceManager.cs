/*
 * Object persistence manager for the BizLogic work queue; the public constructor binds it to a
 * fixed queue object ID, while the internal one takes any queue ID.
 */
using System;
using Valnonex.WorkProcess.Core.Persistance;

namespace talnerex.Portal.BizLayer.Processing
{
    public class BizLogicPersistanceManager : ObjectPersistanceManager
    {
        #region Construction

        ///<summary>
        /// Creates new instance
        ///</summary>
        public BizLogicPersistanceManager() : base(new Guid("78152456-7B17-40E9-A2C0-A16B3D27E676"))
        {}

        ///<summary>
        /// Creates new instance
        ///</summary>
        internal BizLogicPersistanceManager(Guid queueObjectId): base(queueObjectId)
        {
        }

        #endregion
    }
}
