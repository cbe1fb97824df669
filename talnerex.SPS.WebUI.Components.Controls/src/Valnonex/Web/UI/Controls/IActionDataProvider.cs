using System;
using System.Collections.Generic;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// What an action (task) panel offers: the actions of the allowed object types, within a
    /// tabulator (Guid.Empty: none); DisableActions switches them off.
    /// </summary>
    public interface IActionDataProvider
    {
        IEnumerable<Guid> GetAllowedTypes();

        Guid GetTabulatorId();

        bool DisableActions { get; set; }
    }
}
