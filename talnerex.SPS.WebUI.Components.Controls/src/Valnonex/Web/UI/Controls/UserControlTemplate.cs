using System.Web.UI;

namespace Valnonex.Web.UI.Controls
{
    /// <summary>
    /// A user control that a control loads as its template (e.g. the dialog of a feedback control); Owner is
    /// the control that loaded it.
    /// </summary>
    public class UserControlTemplate<TOwner> : UserControl where TOwner : Control
    {
        public TOwner Owner { get; set; }
    }
}
