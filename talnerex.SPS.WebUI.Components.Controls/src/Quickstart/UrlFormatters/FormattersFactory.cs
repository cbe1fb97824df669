/*
 * Picks the UrlFormatter subclass that matches a ContentItem's ItemType. Containers use the item's
 * own url, while new-object dialogs, search pages, wizards and reports each get their own
 * formatter. Any other item type throws ArgumentException.
 */
#region Using Directives
using System;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    public class FormattersFactory
    {
        public static UrlFormatter GetFormatter(ContentItem tabulator)
        {
            switch (tabulator.ItemType)
            {
                case QuickStartItemType.Container:
                    return new SimpleFormatter(tabulator);

                case QuickStartItemType.NewObjectDialog:
                    return new ObjectCreateItemFormatter(tabulator);

                case QuickStartItemType.SearchPage:
                    return new SearchFormatter(tabulator);

                case QuickStartItemType.Wizard:
                    return new WizardFormatter(tabulator);

                case QuickStartItemType.Report:
                    return new ReportFormatter(tabulator);

                // Any item type not listed above, including a value added to the enum later, ends
                // up here.
                default:
                    throw new ArgumentException("Unsupported Quick start item type");
            }
        }
    }
}
