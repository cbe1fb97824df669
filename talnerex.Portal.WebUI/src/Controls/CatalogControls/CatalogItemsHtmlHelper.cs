using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.Controls.CatalogControls
{
    /// <summary>
    /// Builds the HTML of the service name cells in the catalog item grids: the type icon, the
    /// check box or radio button of a set member and the name, rendered to the string a grid
    /// cell holds.
    /// </summary>
    public static class CatalogItemsHtmlHelper
    {
        private const string ImagesRoot = "/SPS/Images/";

        /// <summary>
        /// Icon of a service type; paths are relative to the Images folder.
        /// </summary>
        public static string GetIconPath(CombinedServiceType type)
        {
            switch (type)
            {
                case CombinedServiceType.Bundle:
                    return "Icons/16x16/elements.png";
                case CombinedServiceType.Group:
                    return "Icons/16x16/elements_selection.png";
                case CombinedServiceType.Set:
                    return "Icons/16x16/elements_tree.png";
                default:
                    return "Icons/16x16/element.png";
            }
        }

        /// <summary>
        /// Icon of the service type with the given schema type id; an unknown id counts as a plain
        /// service.
        /// </summary>
        public static string GetIconPath(Guid typeId)
        {
            if (typeId == PortalConsts.ServiceBundleTypeID)
                return GetIconPath(CombinedServiceType.Bundle);
            if (typeId == PortalConsts.ConfigurationGroupTypeID)
                return GetIconPath(CombinedServiceType.Group);
            if (typeId == PortalConsts.ServiceSetTypeID)
                return GetIconPath(CombinedServiceType.Set);
            return GetIconPath(CombinedServiceType.Service);
        }

        public static HtmlImage CreateHtmlImage(string iconPath)
        {
            HtmlImage image = new HtmlImage();
            image.Src = ImagesRoot + iconPath;
            image.Align = "absmiddle";
            image.Border = 0;
            return image;
        }

        public static HtmlInputCheckBox CreateCheckBox(string title, bool isChecked, bool enabled)
        {
            HtmlInputCheckBox checkBox = new HtmlInputCheckBox();
            checkBox.Checked = isChecked;
            checkBox.Disabled = !enabled;
            checkBox.Attributes["title"] = title;
            return checkBox;
        }

        /// <summary>
        /// Radio buttons with the same group name exclude each other.
        /// </summary>
        public static HtmlInputRadioButton CreateRadioButton(string title, string groupName, bool isChecked, bool enabled)
        {
            HtmlInputRadioButton radioButton = new HtmlInputRadioButton();
            radioButton.Name = groupName;
            radioButton.Checked = isChecked;
            radioButton.Disabled = !enabled;
            radioButton.Attributes["title"] = title;
            return radioButton;
        }

        /// <summary>
        /// One span with the selector, the icon, an optional extra control and the (encoded) text;
        /// null parts are left out.
        /// </summary>
        public static Control CreateCellContent(Control icon, Control selector, Control extra, string text)
        {
            HtmlGenericControl container = new HtmlGenericControl("span");
            foreach (Control part in new[] { selector, icon, extra })
            {
                if (part != null)
                    container.Controls.Add(part);
            }
            if (!string.IsNullOrEmpty(text))
                container.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(text)));
            return container;
        }

        /// <summary>
        /// The rendered control followed by the encoded text (nothing when text is null).
        /// </summary>
        public static string GetCellOutherHtml(Control content, object text)
        {
            StringWriter writer = new StringWriter();
            using (HtmlTextWriter htmlWriter = new HtmlTextWriter(writer))
            {
                content.RenderControl(htmlWriter);
            }
            if (text != null && text != DBNull.Value)
                writer.Write("&nbsp;" + HttpUtility.HtmlEncode(text.ToString()));
            return writer.ToString();
        }
    }
}
