using System;
using System.Web;
using System.Web.UI;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Controls
{
    public class PortalChoiceButtonItemSelectedEventArgs:EventArgs
    {
        public PortalChoiceItem SelectedItem { get; set; }
    }

    [Serializable]
    public class PortalChoiceItem
    {
        /// <summary>
        /// Item text
        /// </summary>
        public string Text { get; set; }
        
        /// <summary>
        /// User has selected this item or not
        /// For single test - used only one with Selected = true
        /// For Multitest - all selected items have  Selected = true
        /// </summary>
        public bool Selected { get; set; }
    
        /// <summary>
        /// Resource ID used for multilanguage support
        /// </summary>
        public string TextResourceId { get; set; }

        /// <summary>
        /// Tag - some custom values
        /// </summary>
        public string Tag { get; set; }

        public PortalChoiceItem()
        {
            Text = string.Empty;
            Tag = string.Empty;
            TextResourceId = string.Empty;
        }
    }
}
