using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
	/// <summary>
	/// Layer class defenitionm taht is a base for deriving layers from it
	/// </summary>
	public class LayerBase : ILayerBase
	{
		private List<LayerField> _columns;
		private List<CustomAction> _actions;

		/// <summary>
		/// base layer - for projecting dataset on,child layer is always must be derived
		/// *for design-time errors
		/// </summary>

		public LayerBase()
		{

		}
		/// <summary>
		/// mandatory for design-time errors
		/// </summary>
		public LayerBase(string layername)
		{
			// Only the name is set here; KeyField, Relation and OrderLayer keep their defaults, so
			// OrderLayer is 0 and the layer lands on band 0 unless it is set.
			LayerName = layername;
		}

		/// <summary>
		/// List of fiels (columns) to Layer
		/// </summary>
		public virtual List<LayerField> Columns
		{
			get
			{
				// Lazily created so callers can add columns without a null check; after the setter
				// gets null, the next read makes a fresh empty list.
				if (_columns == null)
				{
					_columns = new List<LayerField>();
				}
				return _columns;
			}
			set
			{
				_columns = value;
			}
		}

		/// <summary>
		///  dataset to use in a grid
		/// </summary>
		/// <returns></returns>
		public virtual DataTable GetTable()
		{
			// The table takes LayerName as its name. LayerView matches relations and row actions
			// by that table name, so an empty table here still carries the name.
			return new DataTable(LayerName);
		}

		/// <summary>
		/// bridging for redaing layer properties from a derived query (band layer)
		/// </summary>
		public virtual LayerBase Properties
		{
			// Returns this object itself, so the view reads IsTopBand through Properties and a
			// derived layer can return another layer to supply those flags.
			get { return this; }
		}

		#region Grid view styles

		/// <summary>
		/// Such key field for Infragistics UltraWebGrid that is present in a proper region of Dataset to be bound to a grid -
		/// see Infragisticc DataKeyField property
		/// </summary>
		public string KeyField { get; set; }
		/// <summary>
		/// Such key field for Infragistics UltraWebGrid that is present in a proper region of Dataset to be bound to a grid -
		/// see Infragisticc DataKeyField property visibility (yshow colimn header)
		/// </summary>
		public bool HeadersVisible { get; set; }
		/// <summary>
		/// Such key field for Infragistics UltraWebGrid that is present in a proper region of Dataset to be bound to a grid - see Infragisticc allow Expande
		/// </summary>
		public bool Expandable { get; set; }

		/// <summary>
		/// Such key field for Infragistics UltraWebGrid that is present in a proper region of Dataset to be bound to a grid -see allow update on a layer
		/// </summary>
		[System.ComponentModel.DefaultValue(true)]
		public bool AllowUpdate { get; set; }
		/// <summary>
		/// Such key field for Infragistics UltraWebGrid that is present in a proper region of Dataset to be bound to a grid -
		/// see Infragisticc allow add to a grid a new created row
		/// </summary>
		public bool AllowAdd { get; set; }

		/// <summary>
		/// Layer order for binding - msut be unique for each layer (bands in Infrgistics grdi)
		/// </summary>
		public int OrderLayer { get; set; }



		#endregion

		/// <summary>
		/// Relation for Dataset to be bound to Grid  (UltraWebGrid - bands) See class Relation
		/// </summary>
		public Relation? Relation { get; set; }

		/// <summary>
		/// guarantee layer name provided
		/// </summary>
		public string LayerName { get; set; }

		/// <summary>
		/// collection of custom actions to proceed with
		/// </summary>
		public virtual List<CustomAction> Actions
		{
			get
			{
				// Same lazy rule as Columns: the list is never null when read, so LayerView can
				// filter actions without a null check.
				if (_actions == null)
				{
					_actions = new List<CustomAction>();
				}
				return _actions;
			}
			set
			{
				_actions = value;
			}
		}

		/// <summary>
		/// flag that tells us that's the base layer
		/// </summary>
		public bool IsTopBand { get; set; }
	}
}
