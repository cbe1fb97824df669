/*
 * A plain data holder with five string properties (Icon, Element, onclick, actionID, Title), each
 * reading and writing its own private field with no validation, so any of them may be null.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// Serializable lets field-based serializers write the five private fields directly, so
	/// renaming or adding fields changes what gets stored.
	/// </summary>
	[Serializable]
	public class AjaxCustomActionHolder
	{
		private string _Icon;
		private string _Element;
		private string _onclick;
		private string _actionID;
		private string _Title;
		public string Icon
		{
			get
			{
				return _Icon;
			}
			set
			{
				_Icon = value;
			}
		}

		public string Element
		{
			get
			{
				return _Element;
			}
			set
			{
				_Element = value;
			}
		}

		public string onclick
		{
			get
			{
				return _onclick;
			}
			set
			{
				_onclick = value;
			}
		}

		public string actionID
		{
			get
			{
				return _actionID;
			}
			set
			{
				_actionID = value;
			}
		}

		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
			}
		}
	}
}
