/*
 * Runs a PowerShell request and returns a result; a result can also be fetched by operation id.
 */
using System;
using Valnonex.ServiceRepository.Contracts.Components.PowerShell;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    public interface IPowerShellManager
    {
        InvokePowerShellResult InvokePowerShell(InvokePowerShell invokePowerShell);
        InvokePowerShellResult GetPowerShellResult(Guid operationId);
    }
}
