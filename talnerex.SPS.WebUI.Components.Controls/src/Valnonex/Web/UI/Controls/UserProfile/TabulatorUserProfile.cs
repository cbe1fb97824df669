using System;

namespace Valnonex.Web.UI.Controls.UserProfile
{
    /// <summary>
    /// The user's settings of one search tab, kept as a user profile property: automatic refresh (Rate in
    /// minutes) and the user's own grid layout (used when ActivateCustomGridlayout is set).
    /// </summary>
    [Serializable]
    public class TabulatorUserProfile
    {
        public bool Autorefresh { get; set; }

        public int Rate { get; set; }

        public Guid CustomColumnSettingId { get; set; }

        public bool ActivateCustomGridlayout { get; set; }
    }
}
