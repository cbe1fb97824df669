/*
 * Helpers for portal action buttons: one marks a single visible button as major by priority, and
 * the other decides whether the withdraw button of an order booking should be shown.
 */
namespace talnerex.Portal.UI.Components
{
    using System;
    using System.Collections.Generic;
    using talnerex.Portal.UI.Controls;
    using talnerex.SPS.Contracts.Portal.DataContracts;
    using talnerex.SPS.Utility;

    public static class ButtonsHelper
    {
        /// <summary>
        /// Among visible buttons, the lowest priority value wins, and a later button wins ties
        /// because of the &lt;= test. Each displaced candidate gets IsMajor false and the winner
        /// gets true; for example, visible A=2, B=1, C=1 in that order makes C major. Buttons never
        /// taken as candidates keep their IsMajor.
        /// </summary>
        public static void ColorButtonWithHighestPriority(Dictionary<PortalButton, int> buttonsPriority)
        {
            int priority = 1;
            PortalButton minorButton = null;

            foreach (KeyValuePair<PortalButton, int> buttonPriorityPair in buttonsPriority)
            {
                if (buttonPriorityPair.Key.Visible)
                {
                    if (minorButton == null)
                    {
                        priority = buttonPriorityPair.Value;
                        minorButton = buttonPriorityPair.Key;
                    }
                    else if (buttonPriorityPair.Value <= priority)
                    {
                        minorButton.IsMajor = false;

                        priority = buttonPriorityPair.Value;
                        minorButton = buttonPriorityPair.Key;
                    }
                }
            }

            if (minorButton != null)
            {
                minorButton.IsMajor = true;
            }
        }

        /// <summary>
        /// True only outside the decider view, for orders in progress, when the current user is the
        /// requestor or the recipient, and when the service catalog configuration enables the
        /// withdraw button.
        /// </summary>
        public static bool WithdrawOrderBookingButtonIsVisible(OrderState orderState, 
                                                                Guid currentUser, 
                                                                Guid requestor,
                                                                Guid recipient, 
                                                                bool isDeciderView)
        {
            var configSCatalog = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;

            return   !isDeciderView && 
                     orderState == OrderState.InProgress && 
                    (currentUser == requestor || currentUser == recipient) &&
                     configSCatalog.ShowWithdrawButton;
        }

    }
}
