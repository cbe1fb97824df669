/*
 * Builds an HTML fragment for a menu of clickable content items. Each call appends one rendered
 * entry to a shared buffer, and Render returns everything added so far. Each entry fills a fixed
 * template by text replacement of bracketed placeholders. Links and buttons use the same markup
 * and differ only in the script put into the onclick attribute.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class ContentItemsList
    {
        #region Private Constants

        private const string SeparatorTemplate = "<br />";

        /// <summary>
        /// Holds the placeholders [id], [action], [icon], [title] and [description]; [title]
        /// appears twice, as the image alt text and as the title cell, and both are replaced.
        /// </summary>
        private const string LinkTemplate = @"<div id=""[id]"" onclick=""[action]"" class=""contentItem"">
				<table>
					<colgroup>
						<col>
					</colgroup>
					<tr>
						<td rowspan=""2""><img src=""[icon]"" alt=""[title]"" /></td>
						<td class=""title"">[title]</td>
					</tr>
					<tr>
						<td class=""description"">[description]</td>
					</tr>
				</table>
			</div>";

        #endregion
        
        #region Private Methods
        /// <summary>
        /// Folds over the parameters, starting from the template, and replaces every occurrence of
        /// "[key]" with its value in enumeration order; a null value becomes "", so { "id", "abc" }
        /// turns id="[id]" into id="abc".
        /// </summary>
        static private string RenderTemplate(string template, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return parameters.Aggregate(template, (current, parameter) => current.Replace(
                    string.Format("[{0}]", parameter.Key),
                    parameter.Value ?? ""));
        }

        #endregion Private Methods

        #region Private members

        /// <summary>
        /// Grows with each Add call, one AppendLine per entry; Render does not clear it, so
        /// repeated Render calls return the accumulated markup again.
        /// </summary>
        private readonly StringBuilder _html = new StringBuilder();

        #endregion Private members

        #region Public Methods

        public void AddSeparator()
        {
            _html.AppendLine(SeparatorTemplate);
        }

        /// <summary>
        /// Renders the same markup as AddButton, but builds the onclick script itself so that the
        /// url opens in a new window; the url is inserted into the script as given.
        /// </summary>
        public void AddLink(string id, string url, string icon, string title, string description)
        {
            var parameters = new Dictionary<string, string>
            {
                { "id", id ?? Guid.NewGuid().ToString("N") },
                { "action", "window.open('" + url + "','_blank');" },
                { "icon", string.IsNullOrWhiteSpace(icon) ? "" : icon },
                { "title", string.IsNullOrWhiteSpace(title) ? "&nbsp;" : title },
                { "description", string.IsNullOrWhiteSpace(description) ? "&nbsp;" : description }
            };

            _html.AppendLine(RenderTemplate(LinkTemplate, parameters));
        }

        /// <summary>
        /// The action string is placed into onclick unchanged; a null action renders as an empty
        /// attribute through RenderTemplate.
        /// </summary>
        public void AddButton(string id, string action, string icon, string title, string description)
        {
            var parameters = new Dictionary<string, string>
            {
                { "id", id ?? Guid.NewGuid().ToString("N") },
                { "action", action },
                { "icon", string.IsNullOrWhiteSpace(icon) ? "" : icon },
                { "title", string.IsNullOrWhiteSpace(title) ? "&nbsp;" : title },
                { "description", string.IsNullOrWhiteSpace(description) ? "&nbsp;" : description }
            };

            _html.AppendLine(RenderTemplate(LinkTemplate, parameters));
        }

        public string Render()
        {
            return _html.ToString();
        }
        #endregion Public Methods
    }
}
