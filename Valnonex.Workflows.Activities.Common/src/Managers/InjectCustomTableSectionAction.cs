/*
 * Rewrites HTML so that each table holding cell placeholders becomes a marked dynamic table. Every
 * table is matched, and the handler decides whether it is dynamic, cuts out its row prototype and
 * stores it by table ID. Run returns the rewritten HTML with the collected rows as an
 * HtmlPrototype.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valnonex.Workflows.Activities.Common.Managers
{
	/// <summary>
	/// Dynamic table must have this places holders TableÍD, CellPlaceholder. Empty row must be inside DynamicTableSection.
	/// </summary>
	public class InjectCustomTableSectionAction : ReplaceAction
	{
		/// <summary>
		/// Lazy match from an opening table tag to the first closing tag; [.\s\S] matches any
		/// character, including newlines, so a nested table ends the match at its own closing tag.
		/// </summary>
		private static readonly string _getCustomSectionPattern = @"<table[^>]+>([.\s\S]*?)</table>";
		private static readonly Regex _regGetCustomSection = new Regex(_getCustomSectionPattern, RegexOptions.Compiled);

		private static readonly string _getIsDynamicTablePattern = @"<table[^>]+>[.\s\S]*"
																    + PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_BEGIN_PATTERN
																	+ @"[.\s\S]*" + PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_END + @"[.\s\S]*</table>";
		private static readonly Regex _regIsDynamicTableSection = new Regex(_getIsDynamicTablePattern, RegexOptions.Compiled);

		/// <summary>
		/// Reads the id of the first cell placeholder, e.g. &lt;cell_place_holder id="Orders-1"&gt;
		/// gives Orders-1, which becomes the table ID.
		/// </summary>
		private static readonly Regex _regCutTableID = new Regex(@"(?<=" + PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_BEGIN_NAME + @" id=\"")[\d\w_-]+(?=\"")", RegexOptions.Compiled);

		/// <summary>
		/// A row is an attribute-free &lt;tr&gt; whose cells each have attributed td and p tags
		/// followed by the InlineUIContainer comment marker and a cell placeholder; HTML without
		/// those markers yields no row prototype.
		/// </summary>
		private static readonly string _regCutRowPrototypePattern = string.Format("<tr>(<td[^>]+><p[^>]+><!--{{InlineUIContainer}}-->{0}[.\\s\\S]*?{1}[.\\s\\S]*?</td>)+</tr>", PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_BEGIN_PATTERN,
																																PlaceHolderReplaceManager.CELL_PLACE_HOLDER_TAG_END);
		private static readonly Regex _regCutRowPrototype = new Regex(_regCutRowPrototypePattern, RegexOptions.Compiled);

		private Dictionary<string, string> _dicDynTableRows;


		public InjectCustomTableSectionAction()
			: base()
		{
			_dicDynTableRows = new Dictionary<string, string>();
		}


		protected override string ReplaceActionHandler(Match m)
		{
			string result;
			var value = m.ToString();

			if (_regIsDynamicTableSection.IsMatch(value))
			{
				var strTableID = _regCutTableID.Match(value).Value;
				if (!string.IsNullOrEmpty(strTableID))
				{
					var strRowPrototype = _regCutRowPrototype.Match(value).Value;
					if (!string.IsNullOrEmpty(strRowPrototype))
					{
						// Add throws if two tables share an ID. Replace swaps every occurrence of
						// the row text, giving e.g. <DYNAMIC_TABLE ID='Orders-1'><table
						// ...>...<ROW_PROTOTYPE></ROW_PROTOTYPE>...</table></DYNAMIC_TABLE>.
						_dicDynTableRows.Add(strTableID, strRowPrototype);
						value = value.Replace(strRowPrototype, PlaceHolderReplaceManager.ROW_PROTOTYPE_TAGS);

						result = string.Format(PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_BEGIN, strTableID) + value + PlaceHolderReplaceManager.DYNAMIC_TABLE_TAG_END;
					}
					else
					{
						throw new System.InvalidOperationException("Row prototype not found for dynamic table: " + value);
					}
				}
				else
				{
					throw new System.InvalidOperationException("Table id not found for dynamic table: " + value);
				}
			}
			else
			{
				result = value;
			}

			return result;
		}

		public override HtmlPrototype Run(System.Guid activityId, string propertyName, int culture, string htmlPrototype)
		{
			var replaceHtml = _regGetCustomSection.Replace(htmlPrototype, new MatchEvaluator(ReplaceActionHandler));
			// The dictionary is passed by reference, so the prototype and DicDynTableRows share
			// rows, and another Run on this instance adds to them.
			return new HtmlPrototype(activityId, propertyName, culture, _dicDynTableRows, replaceHtml);
		}

		public Dictionary<string, string> DicDynTableRows => _dicDynTableRows;
	}
}
