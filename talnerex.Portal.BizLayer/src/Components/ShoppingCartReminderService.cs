/*
 * Sends a reminder event for every shopping cart that still holds at least one item, but only when
 * the UnorderedServicesRemind setting is on and the query returns carts. The rows are grouped by
 * cart. Each cart becomes one event item that carries its recipients' IDs and display names. All
 * items go into one event context, which is registered with the compliance rule service under the
 * requester reminder rule. If registration throws a ComplianceRuleException, that is logged at
 * debug level and the method returns normally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Hosting.Contracts;
using Valnonex.WorkProcess.Core;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.ComplianceRules.Base.Core;
using talnerex.SPS.Contracts.ComplianceRules;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public class ShoppingCartReminderService
    {
        /// <summary>
        /// Expression-bodied, so the service is resolved from the container on every access rather
        /// than being cached.
        /// </summary>
        private static IComplianceRuleEventService _complianceRuleEngine => ContainerFactory.Resolver.Get<IComplianceRuleEventService>();

        public void Remind()
        {
            if (!(GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.UnorderedServicesRemind))
            {
                return;
            }

            DataTable shoppingCartsData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCShoppingCartClassBase"),
                "[Expression-ObjectID] AS CartObjectID, Recipients.ID AS RecipientID, Requestor AS RequestorID",
                "T(SVCShoppingCartClassItem).ID IS NOT NULL");

            if (shoppingCartsData.Rows?.Count == 0)
            {
                LogHelper.WriteFormat(LogType.DEBUG, "SVM: No Shopping Carts found.");
                return;
            }

            EventContextDTO context = new EventContextDTO(PortalConsts.CR_ShoppingCartRequesterReminder_Id);
            // Null columns become Guid.Empty, so a cart row with no recipient still produces a
            // tuple and lands in a group.
            IEnumerable<(Guid CartObjectId, Guid RecipientId, Guid RequestorId)> rows = shoppingCartsData.Rows.Cast<DataRow>().Select(row =>
            {
                return (
                        CartObjectId: row.Field<Guid?>("CartObjectID") ?? Guid.Empty,
                        RecipientId: row.Field<Guid?>("RecipientID") ?? Guid.Empty,
                        RequestorId: row.Field<Guid?>("RequestorID") ?? Guid.Empty
                    );
            });

            // Grouping by cart ID means a cart that appears on several rows produces exactly one
            // event item.
            Dictionary<Guid, IEnumerable<(Guid CartObjectId, Guid RecipientId, Guid RequestorId)>> groupedResult = rows.GroupBy(r => r.CartObjectId).ToDictionary(g => g.Key, g => g.AsEnumerable());
            foreach (KeyValuePair<Guid, IEnumerable<(Guid CartObjectId, Guid RecipientId, Guid RequestorId)>> shoppingCart in groupedResult)
            {
                EventItem eventCartItem = new EventItem(PortalConsts.ShoppingCartTypeID, shoppingCart.Key, System.DateTime.UtcNow);
                // IDs are concatenated with no separator. Format "N" gives 32 hex digits per ID,
                // so two recipients give a 64-character string.
                EventItemData recipientData = new EventItemData("RecipientIDs", string.Concat(shoppingCart.Value.Select(r => r.RecipientId.ToString("N"))));
                eventCartItem.Data.Add(recipientData);
                // The requestor is taken from the group's first row.
                Guid requestorId = shoppingCart.Value.Select(r => r.RequestorId).FirstOrDefault();
                string recipientNames = string.Join(", ", shoppingCart.Value.Select(r => r.RecipientId).Select(userId => Utility.Common.GetUserDisplayExpression(userId)));
                // Falls back to the requestor's display expression when the joined names come out
                // empty, for example a single row whose display expression is empty.
                recipientData = new EventItemData("RecipientNames", recipientNames == string.Empty ? Utility.Common.GetUserDisplayExpression(requestorId) : recipientNames);
                eventCartItem.Data.Add(recipientData);
                context.Items.Add(eventCartItem);
            }

            try
            {
                // All carts are registered in one call, so one exception here affects every cart
                // in the context.
                _complianceRuleEngine.RegisterEvent(context);
            }
            catch (ComplianceRuleException)
            {
                LogHelper.WriteFormat(LogType.DEBUG, "SVM: The Compliance Rule (SPSComplianceRuleClassBase.[Expression-ObjectID] = '{0}') is not executed because it is disabled.", PortalConsts.CR_ShoppingCartRequesterReminder_Id);
            }
        }
    }
}
