/*
 * Parses editor HTML with AngleSharp and walks every node. Each comment beginning with
 * {InlineUIContainer} is handled together with the sibling nodes that follow it up to the next
 * comment. The XAML embedded in the opening comment is read, and the whole run is replaced by a
 * styled span framed by placeholder tags and the same comment markers. TextBlock attributes supply
 * the styling, and its Tag selects a table-cell or a variable placeholder. A second class fills a
 * row prototype once per DataRow by substituting {column index} tokens with formatted values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using AngleSharp.Html.Parser;
using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;
using Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager;
using System.Xml;
using AngleSharp.Dom;

using AngleSharp.Html.Dom;

namespace Valnonex.Workflows.Activities.Common.Managers.PlaceHolderManager
{
    public static class HtmlTranslatorNonRada
    {
        /// <summary>
        /// The generated span is framed by these markers, so converted output still carries a
        /// comment starting with {InlineUIContainer}.
        /// </summary>
        private const string StartComment = "<!--{InlineUIContainer}-->";
        private const string EndComment = "<!--{/InlineUIContainer}-->";

        /// <summary>
        /// Backing cache for StylesCultureInfo, built on first use.
        /// </summary>
        private static CultureInfo _stylesCultureInfo;

        /// <summary>
        /// Turns editor HTML into the HTML prototype: every {InlineUIContainer} comment pair with
        /// its XAML placeholder becomes the marked span markup; the rest of the document is kept.
        /// </summary>
        public static string ConvertHtml(string html)
        {
            var parser = new HtmlParser();
            IHtmlDocument document = parser.ParseDocument(html);

            // Replacement happens in place on the parsed tree, so the serialization below already
            // contains the substituted markup.
            FindCommentsRecursive(document.ChildNodes, CommentReplacer);

            return AngleSharp.FormatExtensions.ToHtml(document);
        }

        private static void FindCommentsRecursive(INodeList nodes, Action<INode> handleCommentNode)
        {
            // The children are copied first because the replacer removes and inserts siblings
            // while this loop runs; nodes inserted during the pass are not visited.
            var nodesList = nodes.ToList();
            foreach (INode n in nodesList)
            {
                // Comment nodes are leaves: they go to the handler and are not descended into.
                if (n.NodeType == NodeType.Comment)
                {
                    handleCommentNode(n);
                }
                else
                {
                    FindCommentsRecursive(n.ChildNodes, handleCommentNode);
                }
            }
        }

        private static void CommentReplacer(INode node)
        {
            const string EXPECTED_COMMENT_BEGIN = "{InlineUIContainer}";
            // Other comments, including the closing {/InlineUIContainer} marker, are left
            // untouched.
            if (node.NodeValue.StartsWith(EXPECTED_COMMENT_BEGIN))
            {
                List<INode> nodesAssociatedWithCommentNode;
                // If no closing node is found among the following siblings, the document is left
                // as it was.
                if (!TryGetAllAssociatedCommentNodes(node, out nodesAssociatedWithCommentNode))
                {
                    return;
                }

                bool success;
                // On failure nothing is removed, so the original comment and its content stay in
                // place.
                string replacementText = ConstructReplacementText(node, out success);
                if (success)
                {
                    // Parent and anchor are captured before the removal below, while the comment
                    // is still attached to the tree.
                    IElement containingElement = node.ParentElement;
                    IElement possiblePreviousElement = GetPossiblePreviousElement(node);

                    nodesAssociatedWithCommentNode.ForEach(n => containingElement.RemoveChild(n));

                    // With no element before the comment, the replacement becomes the first
                    // content of the parent.
                    if (possiblePreviousElement == null)
                    {
                        containingElement.Insert(AdjacentPosition.AfterBegin, replacementText);
                    }
                    else
                    {
                        possiblePreviousElement.Insert(AdjacentPosition.AfterEnd, replacementText);
                    }
                }
            }
        }

        /// <summary>
        /// Get the first previous element
        /// </summary>
        /// <param name="node">node</param>
        /// <returns>IElement</returns>
        private static IElement GetPossiblePreviousElement(INode node)
        {
            // Text and comment siblings are skipped, so the anchor is the nearest preceding
            // element.
            INode previousSibling = node.PreviousSibling;
            while (previousSibling != null && !(previousSibling is IElement))
            {
                previousSibling = previousSibling.PreviousSibling;
            }

            return previousSibling as IElement;
        }

        private static string ConstructReplacementText(INode node, out bool success)
        {
            string result = string.Empty;
            success = false;
            // Drops the 19 characters of the "{InlineUIContainer}" prefix tested in
            // CommentReplacer, leaving the XAML. Malformed XAML makes LoadXml throw, and the
            // exception leaves ConvertHtml.
            string xaml = node.NodeValue.Remove(0, 19);
            var doc = new XmlDocument();
            doc.LoadXml(xaml);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("av", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            // Only these three root element names are accepted; any other root yields an empty
            // result with success false.
            if (doc.DocumentElement != null && (doc.DocumentElement.Name == "InlineUIContainer"
                                                || doc.DocumentElement.Name == "CopyableInlineUIContainer"
                                                || doc.DocumentElement.Name == "DynamicCellInlineUIContainer"))
            {
                XmlNode border = doc.DocumentElement.FirstChild;
                // Names are compared including the prefix, so the XAML must use the av prefix for
                // Border and TextBlock.
                if (border != null && border.Name == "av:Border")
                {
                    XmlNode textBlock = border.FirstChild;

                    if (textBlock != null && textBlock.Name == "av:TextBlock")
                    {
                        result = PlaceHolderReplace(border, textBlock, out success);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Try get all comment nodes associated with the PH
        /// </summary>
        /// <param name="node">comment node</param>
        /// <param name="toRemove">list of nodes to remove</param>
        /// <returns>success of getting all nodes</returns>
        private static bool TryGetAllAssociatedCommentNodes(INode node, out List<INode> toRemove)
        {
            // The list starts with the opening comment and gathers following siblings up to the
            // first comment node, which is added as well.
            INode cNode = node.NextSibling;
            toRemove = new List<INode> { node };

            while (cNode != null && cNode.NodeType != NodeType.Comment && cNode.NodeValue != "{/InlineUIContainer}")
            {
                toRemove.Add(cNode);
                cNode = cNode.NextSibling;
            }

            toRemove.Add(cNode);

            // Running out of siblings means no closing comment was found.
            if (cNode == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Create place holder text
        /// </summary>
        /// <param name="border">border xml element</param>
        /// <param name="textBlock">text block xml node</param>
        /// <param name="success">true if create successfue</param>
        /// <returns>substituted text</returns>
        private static string PlaceHolderReplace(XmlNode border, XmlNode textBlock, out bool success)
        {
            if (textBlock.Attributes == null)
            {
                success = false;
                return string.Empty;
            }

            string fontSize = textBlock.Attributes["FontSize"]?.Value.ToString(StylesCultureInfo);
            // Two characters after '#' are removed, e.g. "#FF336699" becomes "#336699". A missing
            // Background gives an empty color.
            string background = textBlock.Attributes["Background"] == null? string.Empty: textBlock.Attributes["Background"].Value.Remove(1, 2);
            // Foreground, FontFamily, FontWeight and FontStyle are read without null checks, so
            // the XAML must carry them.
            string foreground = textBlock.Attributes["Foreground"].Value.Remove(1, 2);
            string fontFamily = textBlock.Attributes["FontFamily"].Value;
            string fontWeight = textBlock.Attributes["FontWeight"].Value;
            string fontStyle = textBlock.Attributes["FontStyle"].Value;

            XmlNode decorations = textBlock.FirstChild;
            string textDecoration = string.Empty;
            // The decoration comes from the Location of the first TextDecorations child, e.g.
            // "Underline" gives "text-decoration: Underline;".
            if (decorations != null && decorations.Name == "av:TextBlock.TextDecorations" &&
                decorations.ChildNodes.Count > 0 && decorations.FirstChild.Attributes?["Location"] != null)
            {
                textDecoration = decorations.FirstChild.Attributes["Location"].Value;
            }

            string textDecorationStyle = string.IsNullOrEmpty(textDecoration) ? string.Empty : "text-decoration: " + textDecoration + ";";

            string placeHolderTag = Convert.ToString(textBlock.Attributes["Tag"]?.Value ?? string.Empty);

            // A Tag starting with "TableID_" marks a dynamic table cell. The Tag itself goes into
            // the cell begin tag, and the Border's Tag becomes the displayed id.
            bool isDynamicTable = placeHolderTag.StartsWith("TableID_");


            string uiElementID;
            string startTag;
            string endTag;
            if (isDynamicTable)
            {
                uiElementID = border.Attributes?["Tag"] != null? Convert.ToString(border.Attributes["Tag"].Value) : string.Empty;
                startTag = string.Format(PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_BEGIN, placeHolderTag);
                endTag = PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_END;
            }
            else
            {
                // Variable placeholders always show {0}; their identity lives in the begin tag.
                uiElementID = "0";
                // A Tag "doc;Amount" yields "docAmount". The fallback applies only when both parts
                // are empty, as for ";", since a blank or malformed Tag throws.
                string variableNameWithPrefix = GetPlaceHolderVarNameWithPrefix(placeHolderTag.Trim());
                string cleanedVarName = !string.IsNullOrEmpty(variableNameWithPrefix)
                    ? variableNameWithPrefix
                    : PlaceHolderReplaceManager.PLACE_HOLDER_ID_NOT_FOUND;

                startTag = string.Format(PlaceHolderReplaceManager.PLACE_HOLDER_TAG_BEGIN, cleanedVarName);
                endTag = PlaceHolderReplaceManager.PLACE_HOLDER_TAG_END;
            }

            // The result reads: start marker, begin tag, a span whose style carries the collected
            // values with size in px and whose text is {id}, end tag, end marker.
            string subst = StartComment
                           + startTag
                           + "<span style=\"font-family: '" + fontFamily + "';"
                           + "font-style: " + fontStyle + ";"
                           + "font-weight: " + fontWeight + ";"
                           + "font-size: " + fontSize + "px;"
                           + "color: " + foreground + ";"
                           + "background-color: " + background + ";"
                           + textDecorationStyle
                           + "\" >"
                           + "{" + uiElementID + "}"
                           + "</span>"
                           + endTag +
                           EndComment;
            success = true;
            return subst;
        }

        /// <summary>
        /// Joins prefix and name from a Tag of the form "prefix;name".
        /// </summary>
        public static string GetPlaceHolderVarNameWithPrefix(string tag)
        {
            Tuple<string, string> parsedTag = GetParsedPlaceHolderTag(tag);

            return parsedTag.Item1 + parsedTag.Item2;
        }

        private static Tuple<string, string> GetParsedPlaceHolderTag(string tag)
        {
            Tuple<string, string> retVal;
            if (!string.IsNullOrEmpty(tag))
            {
                // The split must produce exactly two parts; "a;b;c" or a Tag without ';' throws
                // InvalidOperationException.
                string[] splittedTag = tag.Split(';');
                if (splittedTag.Length == 2)
                {
                    retVal = new Tuple<string, string>(splittedTag[0], splittedTag[1]);
                }
                else
                {
                    throw new InvalidOperationException("Could not take prefix and variable name from place holder Tag: " + tag);
                }
            }
            else
            {
                throw new InvalidOperationException("Place holder tag is mandatory");
            }

            return retVal;
        }

        private static CultureInfo StylesCultureInfo
        {
            get
            {
                if (_stylesCultureInfo != null)
                {
                    return _stylesCultureInfo;
                }

                // InvariantCulture is read-only, so a clone is modified to use '.' as decimal
                // separator and no group separator.
                _stylesCultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                _stylesCultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                _stylesCultureInfo.NumberFormat.NumberGroupSeparator = string.Empty;
                return _stylesCultureInfo;
            }
        }
    }

    /// <summary>
    /// Builds table row markup from DataRows by filling a prototype once per row.
    /// </summary>
    public static class PlaceHolderDynamicTablesManager
    {
        /// <summary>
        /// Generate table rows from the specified data rows according to the prototype they should follow
        /// </summary>
        /// <param name="rows">rows that should appear in the generated table as exact values</param>
        /// <param name="rowPrototype">XAML as string - containing {n} document variables that will be replaced per original rows values</param>
        /// <param name="dynColumns">columns description that may be used during rows generation</param>
        /// <param name="currencyColumnsMap">maps a number column index to the index of its currency column</param>
        /// <returns>XAML as string of grouped TableRows, that represent {rows}</returns>
        public static string GenerateTableRowsBasedOnPrototype(DataRow[] rows, string rowPrototype, List<DynamicColumn> dynColumns, IDictionary<int /*Num column*/, int /*Currency  column*/> currencyColumnsMap)
        {
            var result = new StringBuilder("");

            // Row strings are appended with no separator; an empty rows array gives an empty
            // string.
            foreach (DataRow row in rows)
            {
                // Each row starts from a fresh copy of the prototype, so substitutions never carry
                // over between rows.
                string rowAsString = rowPrototype;
                foreach (DynamicColumn col in dynColumns)
                {
                    string val = string.Empty;

                    // A null cell leaves val empty, so its token is replaced by nothing.
                    if (!row.IsNull(col.Index))
                    {
                        object orig = row[col.Index];
                        if (col.Format != null)
                        {
                            if (col.AttributeType == AttributeType.IntType || col.AttributeType == AttributeType.LongType
                                || col.AttributeType == AttributeType.FloatType || col.AttributeType == AttributeType.DecimalType
                                )
                            {
                                // Numeric types are converted to double and formatted with the
                                // column's numeric format string.
                                val = Convert.ToDouble(orig).ToString(col.Format.Format);
                            }
                            else if (col.AttributeType == AttributeType.Currency)
                            {
                                // With "CC" the currency value is read from the mapped column,
                                // e.g. 12.5 with "EUR" gives "12.50 EUR" under a culture using
                                // '.'. The map must contain the column's index, or the dictionary
                                // lookup throws.
                                if (col.Format.Format == "CC")
                                {
                                    var cur = row[currencyColumnsMap[col.Index]];
                                    val = string.Format("{0:0.00} {1}", orig, cur);
                                }
                                else
                                {
                                    val = string.Format("{0:0.00}", orig);
                                }
                            }
                            else if (col.AttributeType == AttributeType.DateType)
                            {
                                DateTime dt = Convert.ToDateTime(orig);
                                // Dates are converted to local time before formatting, both here
                                // and in the unformatted branch.
                                val = dt.ToLocalTime().ToString(col.Format.Format);
                            }
                            else
                            {
                                val = Convert.ToString(orig);
                            }
                        }
                        else
                        {
                            if (col.AttributeType == AttributeType.DateType)
                            {
                                DateTime dt = Convert.ToDateTime(orig);
                                val = Convert.ToString(dt.ToLocalTime());
                            }
                            else
                            {
                                val = Convert.ToString(orig);
                            }

                        }
                    }

                    // Replaces every occurrence of the token, e.g. "{3}" for index 3. Braces keep
                    // "{1}" from matching inside "{10}".
                    rowAsString = rowAsString.Replace(string.Format("{{{0}}}", col.Index), val);
                }

                result.Append(rowAsString);
            }
            return result.ToString();
        }
    }
}
