/*
 * Stores HTML prototypes for one activity in a two-level dictionary, first by property name and
 * then by culture number, so each property holds one prototype per culture.
 */
using System.Collections.Generic;
using System;

namespace Valnonex.Workflows.Activities.Common.Managers
{
	public class PlaceHolderCacheItem
	{
		public PlaceHolderCacheItem(Guid activityID)
		{
			DicHtmlPrototypesByLocaleForProp = new Dictionary<string, Dictionary<int, HtmlPrototype>>();
		}

		/// <summary>
		/// A second prototype for the same property and culture replaces the first; a property seen
		/// for the first time gets its own inner dictionary.
		/// </summary>
		public void AddProperty(HtmlPrototype htmlPrototype)
		{
			if (!DicHtmlPrototypesByLocaleForProp.ContainsKey(htmlPrototype.PropertyName))
			{
				Dictionary<int, HtmlPrototype> locale = new Dictionary<int, HtmlPrototype>();
				locale.Add(htmlPrototype.Culture, htmlPrototype);
				DicHtmlPrototypesByLocaleForProp.Add(htmlPrototype.PropertyName, locale);
			}
			else
			{
				var locale = DicHtmlPrototypesByLocaleForProp[htmlPrototype.PropertyName];
				locale[htmlPrototype.Culture] = htmlPrototype;
			}
		}

		/// <summary>
		/// Returns null when either the property or the culture is missing, instead of throwing
		/// KeyNotFoundException.
		/// </summary>
		public HtmlPrototype GetHtmlPrototypeForLocale(string propertyName, int culture)
		{
			HtmlPrototype prototype = null;
			if (this.ContainsHtmlPrototypeForLocale(propertyName, culture))
			{
				prototype = DicHtmlPrototypesByLocaleForProp[propertyName][culture];
			}

			return prototype;
		}

		public bool ContainsHtmlPrototypeForLocale(string propertyName, int culture)
		{
			return DicHtmlPrototypesByLocaleForProp.ContainsKey(propertyName) && DicHtmlPrototypesByLocaleForProp[propertyName].ContainsKey(culture);
		}

		public Dictionary<string, Dictionary<int, HtmlPrototype>> DicHtmlPrototypesByLocaleForProp { get; set; }

	}
}
