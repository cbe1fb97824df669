/*
 * Contract for unlocking an account, by its own id or a CI id.
 */
using System;

namespace Valnonex.Contracts.Platform.Security
{
    public interface IUnlockAccountService
    {
        void UnlockAccount(Guid id);
        void UnlockAccountByCiId(Guid id);
    }
}
