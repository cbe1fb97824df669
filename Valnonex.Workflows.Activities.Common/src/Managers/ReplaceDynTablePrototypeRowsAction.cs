using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    /// <summary>
    /// Replaces each dynamic table section of a template with its inner HTML, with the row
    /// prototype tag swapped for the prebuilt filled rows of that table id.
    /// </summary>
    public class ReplaceDynTablePrototypeRowsAction : ReplaceAction
    {
        //The regex for parts between a dynamic table tag
        private static readonly string _getDynamicTableSectionPattern = $"{PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_BEGIN_PATTERN}([.\\s\\S]*?){PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_END}";

        //Regexp from with part between a sstart and end for a with current table id .
        private static Regex _regGetDynamicTableSection = new Regex(_getDynamicTableSectionPattern, RegexOptions.Compiled);


        //Test from the regex below: https://regex101.com/r/4nlCf9/1
        private static readonly string _getDynamicTableSectionInnerHtmlPattern = $@"(?<=\{PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_BEGIN_PATTERN})[.\s\S]+(?=\{PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_END})";
        /// <summary>
        /// The inner match is greedy, so it spans from the first begin tag to the last end tag
        /// within the section passed in.
        /// </summary>
        private static Regex _regGetDynamicTableSectionInnerHtml = new Regex(_getDynamicTableSectionInnerHtmlPattern, RegexOptions.Compiled);

        /// <summary>
        /// Takes the table id from a single-quoted ID attribute (uppercase, case-sensitive); the id
        /// may hold letters, digits, underscores and hyphens.
        /// </summary>
        private static Regex _regCutTableID = new Regex(@"(?<=ID=\')[\d\w-]+(?=\')", RegexOptions.Compiled);


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dicTableFilledRows"></param>
        public ReplaceDynTablePrototypeRowsAction(Dictionary<string, string> dicTableFilledRows)
        {
            _dicTableFilledRows = dicTableFilledRows;
        }

        //Sections: Keys=Dynamic Table ID, Value= Table Row Sectios
        private Dictionary<string, string> _dicTableFilledRows;

        /// <summary>
        /// Runs once per matched table section and returns the text that replaces the whole match,
        /// tags included.
        /// </summary>
        protected override string ReplaceActionHandler(Match m)
        {
            string retVal = string.Empty;
            string dynTablePart = m.ToString();
            if (!string.IsNullOrEmpty(dynTablePart))
            {
                #region Find and cut the Dynamic Table Id

                // Without a single-quoted ID attribute in the section, this yields an empty string
                // and the exception below is thrown.
                string dynTableID = _regCutTableID.Match(dynTablePart).Value;

                // the current dynamic table id has filled row parts
                string rowSectionHtml = string.Empty;
                if (!string.IsNullOrEmpty(dynTableID))
                {
                    // Every table id found in the template must have an entry; a table with no
                    // rows should map to an empty string rather than be left out.
                    if (_dicTableFilledRows.ContainsKey(dynTableID))
                    {
                        rowSectionHtml = _dicTableFilledRows[dynTableID];
                    }
                    else
                    {
                        throw new InvalidOperationException("Dynamic table not found.");
                    }

                    //Helps to cut only inner Html part between tag defining the dynamic table.
                    // This part will replaced by the Result of all filled rows to defined the final Dynamic Table content.
                    string dynTableInnerContent = _regGetDynamicTableSectionInnerHtml.Match(dynTablePart).Value;

                    //Filled rows with variable data
                    retVal = dynTableInnerContent.Replace(PlaceHolderReplaceManager.ROW_PROTOTYPE_TAGS, rowSectionHtml);

                }
                else
                {
                    throw new InvalidOperationException($"Table id not found for dynamic table: {dynTablePart}");
                }
                #endregion
            }

            return retVal;
        }

        /// <summary>
        /// Each table section is matched non-greedily, so nested table sections are not supported;
        /// the first end tag closes the section.
        /// </summary>
        public override string Run(string htmlPrototype)
        {
            return _regGetDynamicTableSection.Replace(htmlPrototype, ReplaceActionHandler);
        }
    }
}
