/*
 * Contract through which a services list gets its data table, flags for amounts, costs, forms,
 * recipients and remove icons, process-kind flags, and detail links for items.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using talnerex.SPS.Contracts.Portal.DataContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;

namespace talnerex.Portal.UI.Components
{
    public interface IServicesList
    {
        /// <summary>
        /// Supplies the table the list binds to, built from the given name/value parameters.
        /// </summary>
        DataTable GetDataSource(NameValueCollection parameters);

        bool ShowOrderAmountAsTextbox { get; }

        OrderCostsInfo TotalCosts { get; }

        /// <summary>
        /// The only property with a setter; every other property is get-only.
        /// </summary>
        decimal OrderTotal { get; set; }

        bool ShowOnlyTotalCosts { get; }

        string GetDetailsUrl(Control control, Guid objectId);

        string GetDetailsUrl(Control control, Guid objectId, Guid tabulatorId, string parameters);

        string GetAdditionalServiceDetailsUrl(Control control, Guid objectId, Guid tabulatorId);

        bool AdditionalFormsReadonly { get; }

        string GetOnOrderAmountChangeJS(DataRow data);

        bool IsUninstallationProcess { get; }

        bool IsRepairProcess { get; }

        bool IsRebookProcess { get; }

        bool IsOrderCreated { get; }

        bool ShowAdditionalForms { get; }

        bool ShowRecipient { get; }

        List<Guid> NotAllowedChangeQtyItems { get; }

        bool ShowRemoveServiceIcon { get; }
    }
}
