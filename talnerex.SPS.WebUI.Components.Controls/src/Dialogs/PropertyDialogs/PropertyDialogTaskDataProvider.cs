/*
 * Supplies action data for a property dialog: the allowed types are only the owning dialog's type,
 * no tabulator ID is given, and DisableActions is a plain settable flag.
 */
using Valnonex.Web.UI.Controls;
using System;
using System.Collections.Generic;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    internal class PropertyDialogTaskDataProvider : IActionDataProvider
    {
        private readonly PropertyDialogBase _owner;
        private bool _disableActions;

        public PropertyDialogTaskDataProvider(PropertyDialogBase owner)
        {
            _owner = owner;
        }

        public IEnumerable<Guid> GetAllowedTypes()
        {
            // The owner's dialog info is read on each call, so the result reflects the type at
            // that moment.
            return new Guid[] { _owner.SPSDialogInfo.TypeID };
        }

        public Guid GetTabulatorId()
        {
            return Guid.Empty;
        }

        public bool DisableActions
        {
            get
            {
                return _disableActions;
            }
            set { _disableActions = value; }
        }
    }
}
