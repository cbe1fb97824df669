/*
 * Holds one prepared HTML template for an activity, property name and culture, along with the row
 * prototypes cut out of its dynamic tables keyed by table ID, and a list of schema tables.
 */
using Valnonex.Workflows.Activities.Common.Data.DynamicTable;
using System;
using System.Collections.Generic;

namespace Valnonex.Workflows.Activities.Common.Managers
{
	public class HtmlPrototype
	{
		private Guid _activityId;
		private int _culture;
		private string _propertyName;

		public HtmlPrototype(Guid activityId, string propertyName, int culture)
		{
			_activityId = activityId;
			_culture = culture;
			_propertyName = propertyName;
		}

		public HtmlPrototype(Guid activityId, string propertyName, int culture, string html)
			: this(activityId, propertyName, culture)
		{
			this.Html = html;
		}

		/// <summary>
		/// Only this constructor creates the SchemaTables list and guarantees a non-null
		/// row-prototype dictionary. The shorter constructors leave both null, so ContainsTables is
		/// false and DicTableRowPrototypes may be null.
		/// </summary>
		public HtmlPrototype(Guid activityId, string propertyName, int culture, Dictionary<string, string> dicTableRowPrototypes, string html)
			: this(activityId, propertyName, culture, html)
		{
			DicTableRowPrototypes = dicTableRowPrototypes;
			SchemaTables = new List<DynamicTable>();
			if (DicTableRowPrototypes == null) DicTableRowPrototypes = new Dictionary<string, string>();
		}

		public Guid ActivityId { get { return _activityId; } }

		public string PropertyName { get { return _propertyName; } }

		public int Culture { get { return _culture; } }

		public string Html { get; set; }

		public bool ContainsTables
		{
			get { return (SchemaTables != null && SchemaTables.Count > 0); }
		}

		public Dictionary<string, string> DicTableRowPrototypes { get; set; }

		public List<DynamicTable> SchemaTables { get; set; }

	}
}
