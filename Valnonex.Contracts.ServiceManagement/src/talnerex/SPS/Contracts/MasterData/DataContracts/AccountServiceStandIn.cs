// Stand-in for the master data module's account service (the directory / sign-in accounts linked to
// persons and other objects), which is not among these parts; the directory service behind it is not
// on these machines. No object has an account here, so the reset action is off and a reset is refused.
using System;

namespace talnerex.SPS.Contracts.MasterData.DataContracts
{
    public class AccountServiceStandIn : IAccountService
    {
        /// <summary>
        /// Guid.Empty: no account belongs to the object.
        /// </summary>
        public Guid GetAccountForObject(string objectType, Guid objectId)
        {
            return Guid.Empty;
        }

        public bool IsResetActionEnabled(Guid accountId)
        {
            return false;
        }

        public void ResetAccount(ResetAccountInfo data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            throw new InvalidOperationException("No directory service is connected: the account cannot be reset.");
        }
    }
}
