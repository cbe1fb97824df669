using System;

namespace talnerex.SPS.Contracts.MasterData.DataContracts
{
    /// <summary>
    /// Accounts (e.g. directory accounts) of the master data: which account belongs to an object,
    /// and resetting it. Resolved from the container; the master data module registers it.
    /// </summary>
    public interface IAccountService
    {
        Guid GetAccountForObject(string objectType, Guid objectId);

        bool IsResetActionEnabled(Guid accountId);

        void ResetAccount(ResetAccountInfo data);
    }
}
