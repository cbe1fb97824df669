using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    /// <summary>
    /// Replaces every placeholder section of a template with its inner HTML, used as a format
    /// string filled with the variable's value.
    /// </summary>
    public class ReplacePlaceHolderAction : ReplaceAction
    {
        //The regex for parts between a placeholder tag. This is not consider the tag of place holder table in ReplaceDynTablePrototypeRowsAction
        private static readonly string _getCustomSectionPattern = $"{PlaceHolderReplaceManager.PLACE_HOLDER_TAG_BEGIN_PATTERN}([.\\s\\S]*?){PlaceHolderReplaceManager.PLACE_HOLDER_TAG_END}";

        //Regexp from custom with part between a sstart and end for a placeholder.
        private static Regex _regGetCustomSection = new Regex(_getCustomSectionPattern, RegexOptions.Compiled);


        //Test from the regex below: https://regex101.com/r/4nlCf9/1
        private static readonly string _getCustomSectionInnerHtmlPattern = $@"(?<=\{PlaceHolderReplaceManager.PLACE_HOLDER_TAG_BEGIN_PATTERN})[.\s\S]+(?=\{PlaceHolderReplaceManager.PLACE_HOLDER_TAG_END})";
        private static Regex _regGetCustomSectionInnerHtml = new Regex(_getCustomSectionInnerHtmlPattern, RegexOptions.Compiled);

        /// <summary>
        /// Takes the variable id from a double-quoted, lowercase id attribute; unlike the table id,
        /// hyphens are not accepted.
        /// </summary>
        private static Regex _regCutID = new Regex("(?<=id=\\\")[\\d\\w]+(?=\\\")", RegexOptions.Compiled);

        public ReplacePlaceHolderAction(Dictionary<string, string> dicVariables)
        {
            _dicVariables = dicVariables;
        }

        private Dictionary<string, string> _dicVariables;

        /// <summary>
        /// Empty matches give an empty string; a non-empty match without an id throws.
        /// </summary>
        protected override string ReplaceActionHandler(Match m)
        {
            string retVal = string.Empty;
            string placeHolderInformation = m.ToString();
            if (!string.IsNullOrEmpty(placeHolderInformation))
            {
                // e.g. <m42:mp id="23ab3354f5c54697a776a2dc23526272">{TICKET_STATUS}</m42:mp> -> 23ab3354f5c54697a776a2dc23526272  
                string customVarName = _regCutID.Match(placeHolderInformation).Value;
                if (!string.IsNullOrEmpty(customVarName))
                {
                    string customVarContent = string.Empty;
                    // A placeholder whose id has no entry in the dictionary aborts the whole run
                    // rather than being left in place.
                    if (_dicVariables.ContainsKey(customVarName)) {
                        customVarContent = _dicVariables[customVarName];
                    } else
                    {
                        throw new InvalidOperationException($"VariableID {customVarName} not found in dictionary variables.");
                    }

                    //For replacement in regexp for the inner html part (the variable name, format helps to replace the variable content exactly once 
                    string contentFormat = _regGetCustomSectionInnerHtml.Match(placeHolderInformation).Value;
                    // The inner HTML is a composite format string, so {0} receives the value; any
                    // other literal brace in it must be doubled, or string.Format throws
                    // FormatException.
                    retVal = string.Format(contentFormat, customVarContent);

                }
                else
                {
                    throw new InvalidOperationException($"VariableID not found for Placeholder: {placeHolderInformation}");
                }

            }

            return retVal;
        }

        public override string Run(string htmlPrototype)
        {
            return _regGetCustomSection.Replace(htmlPrototype, ReplaceActionHandler);
        }
    }
}
