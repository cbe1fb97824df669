/*
 * Describes one PowerShell invocation request: script text, named parameters, session variables
 * and pipeline input. Each property stays null unless set.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.PowerShell
{
    using System.Collections;
    using System.Collections.Generic;

    public class InvokePowerShell
    {
        #region Public Properties

        public string Script { get; set; }

        public Dictionary<string, object> Parameters { get; set; }

        public Dictionary<string, object> Variables { get; set; }

        public IEnumerable Input { get; set; }

        #endregion
    }
}
