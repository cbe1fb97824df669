/*
 * Helper for placeholder HTML that defines the tag markers used in prepared templates, hands the
 * template steps to ReplaceAction subclasses, and reads placeholder names out of Telerik
 * RadDocument content. Each replace method builds a fresh action, so state such as collected row
 * prototypes never carries over between calls. Placeholder names come from the Tag of a TextBlock
 * inside a Border hosted by an inline UI container, written as prefix;name, and are returned
 * without their prefix.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using Telerik.Windows.Documents.Model;
using System.Linq;
using Valnonex.Workflows.Activities.Common.Data.PlaceHolder;
using Telerik.Windows.Documents.Layout;
using System.Windows;
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;


namespace Valnonex.Workflows.Activities.Common.Managers
{
    public static class PlaceHolderReplaceManager
    {
        /// <summary>
        /// LEGEND: A PlaceHolder(PH) is defined as a plain text like this ppppp;vvvvv where
        ///         ppppp is the PH prefix ( from 1 to a max of 30
        ///         alphanumeric characters (underscore(\'a\'-\'z\', \'A\'-\'Z\', \'0\'-\'9_\')))
        ///         and vvvvv is the PH variable name( from 1 to a max of 30 alphanumeric underscore(\'a\'-\'z\', \'A\'-\'Z\', \'0\'-\'9_\'))
        /// </summary>

        public static readonly string PLACE_HOLDER_ID_NOT_FOUND = @"place_holder_id_not_found";

        /// <summary>
        /// Composite-format template: string.Format with "Total" gives &lt;place_holder
        /// id="Total"&gt;, and the matching PATTERN constant accepts letters, digits and
        /// underscores as the id.
        /// </summary>
        public static readonly string PLACE_HOLDER_TAG_BEGIN = @"<place_holder id=""{0}"">";
        public static readonly string PLACE_HOLDER_TAG_END = @"</place_holder>";
        public static readonly string PLACE_HOLDER_TAG_BEGIN_PATTERN = @"<place_holder id=""[\d\w_]+"">";

        public static readonly string CELL_PLACE_HOLDER_TAG_BEGIN = @"<cell_place_holder id=""{0}"">";
        public static readonly string CELL_PLACE_HOLDER_TAG_END = @"</cell_place_holder>";
        /// <summary>
        /// Cell ids also allow hyphens, so InjectCustomTableSectionAction can use them as table IDs
        /// such as Orders-1.
        /// </summary>
        public static readonly string CELL_PLACE_HOLDER_TAG_BEGIN_PATTERN = @"<cell_place_holder id=""[\d\w_-]+"">";
        public static readonly string CELL_PLACE_HOLDER_TAG_BEGIN_NAME = @"<cell_place_holder";


        public static readonly string DYNAMIC_TABLE_TAG_BEGIN = @"<DYNAMIC_TABLE ID='{0}'>";
        public static readonly string DYNAMIC_TABLE_TAG_BEGIN_PATTERN = @"<DYNAMIC_TABLE ID='[\d\w_-]+'>";
        public static readonly string DYNAMIC_TABLE_TAG_END = @"</DYNAMIC_TABLE>";

        /// <summary>
        /// Empty marker left where a dynamic table's row prototype was cut out.
        /// </summary>
        public static readonly string ROW_PROTOTYPE_TAGS = @"<ROW_PROTOTYPE></ROW_PROTOTYPE>";


        public static string GenerateHtmlPrototype(string radHtml)
        {
            return PlaceHolderManager.HtmlTranslatorNonRada.ConvertHtml(radHtml);
        }

        /// <summary>
        /// Cuts row prototypes out of dynamic tables and returns them with the rewritten HTML;
        /// throws InvalidOperationException for a dynamic table with no ID or no row prototype.
        /// </summary>
        public static HtmlPrototype PrepareHtmlPrototypeTables(Guid activityId, string propertyName, int culture, string radHtml)
        {
            ReplaceAction action = new InjectCustomTableSectionAction();
            return action.Run(activityId, propertyName, culture, radHtml);
        }

        public static string ReplacePlaceHoldersByValues(Dictionary<string, string> dicVariableValues, string htmlPrototype)
        {
            ReplaceAction action = new ReplacePlaceHolderAction(dicVariableValues);
            return action.Run(htmlPrototype);
        }

        public static string ReplaceDynamicTableRowPrototypesByValues(string htmlPrototype, Dictionary<string, string> dicTableFilledRows)
        {
            ReplaceAction action = new ReplaceDynTablePrototypeRowsAction(dicTableFilledRows);
            return action.Run(htmlPrototype);
        }

        /// <summary>
        /// Only a table with exactly two rows is searched, and only the first cell of its second
        /// row. The first DynamicCellInlineUIContainer found among that cell's paragraphs is
        /// returned; otherwise the result is null.
        /// </summary>
        public static DynamicCellInlineUIContainer FindRadTableDynamicContainer(Table table)
        {
            DynamicCellInlineUIContainer result = null;

            var rows = table.Rows.ToArray().ToList();
            if (rows.Count == 2)
            {// we only support 2 rows
                var cells = rows[1].Cells.ToArray().ToList(); //second row for dynActivity
                if (cells.Count > 0)
                {
                    var blocks = cells[0].Blocks.ToArray().ToList(); //First block normally
                    foreach (Block block in blocks)
                    {
                        var paragraph = block as Paragraph;

                        if (paragraph != null && paragraph.Inlines != null && paragraph.Inlines.Count > 0)
                        {
                            var inlines = paragraph.Inlines.ToArray().ToList();
                            result = inlines.FirstOrDefault(i => i is DynamicCellInlineUIContainer) as DynamicCellInlineUIContainer;
                            if (result != null) break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Center, Left and Right map directly; any other value, such as Justify, becomes Stretch.
        /// </summary>
        public static HorizontalAlignment ConvertRadTextAlignmentToHorAlignment(RadTextAlignment alignment)
        {
            if (alignment == RadTextAlignment.Center)
            {
                return HorizontalAlignment.Center;
            }
            else if (alignment == RadTextAlignment.Left)
            {
                return HorizontalAlignment.Left;
            }
            else if (alignment == RadTextAlignment.Right)
            {
                return HorizontalAlignment.Right;
            }

            return HorizontalAlignment.Stretch;
        }

        public static List<string> GetPlaceHolderNamesFromRadDocument(RadDocument radDocument)
        {
            List<string> addedNames = new List<string>();

            // Union removes duplicate containers, and Except drops dynamic table cells so their
            // inline containers never count as placeholders.
            IEnumerable<InlineUIContainer> containers = radDocument.EnumerateChildrenOfType<CopyableInlineUIContainer>().Union(radDocument.EnumerateChildrenOfType<InlineUIContainer>()).Except(radDocument.EnumerateChildrenOfType<DynamicCellInlineUIContainer>());

            foreach (var container in containers)
            {

                TextBlock tb = GetTextBlockFromUiContainer(container);
                // A null Tag becomes an empty string, which the parser rejects with
                // InvalidOperationException, so every remaining container must carry a tag.
                string tag = Convert.ToString(tb.Tag).Trim();
                string variableName = GetPlaceHolderVariableName(tag);
                // Names are kept once each, compared ordinally and case-sensitively, in the order
                // first seen; a tag of just ";" yields an empty name and is skipped.
                if (!string.IsNullOrEmpty(variableName) && !addedNames.Exists(p => string.Equals(p, variableName)))
                {
                    addedNames.Add(variableName);
                }
            }

            return addedNames;
        }

        /// <summary>
        /// Accepts only a UiElement whose exact type is Border, not a subclass, with a TextBlock as
        /// its child; anything else throws InvalidOperationException.
        /// </summary>
        private static TextBlock GetTextBlockFromUiContainer(InlineUIContainer container)
        {
            if (container.UiElement.GetType() == typeof(Border))
            {
                var border = (Border)container.UiElement;
                var textblock = border.Child as TextBlock;
                if (textblock == null) throw new System.InvalidOperationException("TextBlock element in a InlineUIContainer.UiElement not found.");
                return textblock;
            }
            else
            {
                throw new System.InvalidOperationException("UIcontainer.UIElement should have a System.Windows.Controls.Border type");
            }
        }

        private static string GetPlaceHolderPrefix(string tag)
        {
            Tuple<string, string> tags = GetParsedPlaceHolderTag(tag);

            if (tags != null)
            {
                return GetParsedPlaceHolderTag(tag).Item1;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Joins the two parts with no separator: the tag Order;CustomerName gives
        /// OrderCustomerName.
        /// </summary>
        public static string GetPlaceHolderVarNameWithPrefix(string tag)
        {
            Tuple<string, string> tags = GetParsedPlaceHolderTag(tag);
            return $"{tags.Item1}{tags.Item2}";
        }

        /// <summary>
        /// For the tag Order;CustomerName this returns CustomerName.
        /// </summary>
        public static string GetPlaceHolderVariableName(string tag)
        {
            Tuple<string, string> tags = GetParsedPlaceHolderTag(tag);
            if (tags != null)
            {
                return GetParsedPlaceHolderTag(tag).Item2;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Splits on every semicolon and requires exactly two parts: Order;Name passes, while
        /// OrderName or Order;Name;X throws, as does a null or empty tag. Empty parts, as in ";",
        /// are accepted.
        /// </summary>
        private static Tuple<string, string> GetParsedPlaceHolderTag(string tag)
        {
            Tuple<string, string> tags = null;
            if (!string.IsNullOrEmpty(tag))
            {
                string[] allTags = tag.Split(';');

                if (allTags != null && allTags.Count() == 2)
                {
                    tags = new Tuple<string, string>(allTags[0], allTags[1]);
                }
                else
                {
                    throw new InvalidOperationException($"Could not take prefix and variable name from place holder Tag: {tag}");
                }
            }
            else
            {
                throw new InvalidOperationException("Place holder tag is mandatory");
            }

            return tags;
        }

        /// <summary>
        /// Empty input gives an empty list. HTML that fails to parse also gives an empty list,
        /// because the translator falls back to an empty document.
        /// </summary>
        public static List<string> GetPlaceHolderNamesFromHtml(string html)
        {
            List<string> names = new List<string>();
            if (!string.IsNullOrEmpty(html))
            {
                var doc = RichEditorTranslator.TranslateHtmlToRadDocument(html);
                names = GetPlaceHolderNamesFromRadDocument(doc);
            }
            return names;
        }
    }
}
