using System.Web.UI;

namespace Valnonex.Web.UI.Controls.Utility
{
    /// <summary>
    /// Tells whether a control renders for printing.
    /// </summary>
    public static class PrintViewHelper
    {
        /// <summary>True when one of the control's parents is a print container.</summary>
        public static bool IsContainerForPrint(Control control)
        {
            Control ctrl = control;
            while (ctrl.Parent != null && !(ctrl.Parent is IPrintContainer))
                ctrl = ctrl.Parent;
            return ctrl.Parent is IPrintContainer;
        }
    }
}
