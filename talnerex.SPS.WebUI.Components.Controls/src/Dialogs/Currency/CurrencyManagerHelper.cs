using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.Currency
{
    public class CurrencyManagerHelper
    {
        /// <summary>
        /// Walks up the parents and returns the nearest ancestor that manages the currency, or null
        /// when the top of the tree is reached without one.
        /// </summary>
        public static ICurrencyManager GetContainer(Control ctrl)
        {
            while (ctrl.Parent != null && !(ctrl.Parent is ICurrencyManager))
            {
                ctrl = ctrl.Parent;
            }

            return ctrl.Parent as ICurrencyManager;
        }
    }
}
