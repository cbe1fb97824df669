/*
 * Holds the four CSS class names for a tree-view link item, serialized as XML attributes. Each
 * name starts from a built-in default, and the four-argument constructor replaces only the names
 * whose arguments are non-empty, so passing null or an empty string keeps the default.
 * TreeViewTextBoxLinkItem picks CssClass or DisabledCssClass by its read-only state.
 */
using System;
using System.Xml.Serialization;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable]
	[XmlRootAttribute("TreeViewTextBoxLinkItemCSSClassInfo")]
	public class TreeViewTextBoxLinkItemCSSClassInfo
	{

		#region CTOR

		/// <summary>
		/// Keeps every default; XmlSerializer needs this public parameterless constructor.
		/// </summary>
		public TreeViewTextBoxLinkItemCSSClassInfo()
		{
		}
		public TreeViewTextBoxLinkItemCSSClassInfo(string cssClass, string selectedCssClass, string disabledCssClass, string errorCssClass)
		{
			if (!String.IsNullOrEmpty(cssClass))
			{
				CssClass = cssClass;
			}
			if (!String.IsNullOrEmpty(selectedCssClass))
			{
				SelectedCssClass = selectedCssClass;
			}
			if (!String.IsNullOrEmpty(disabledCssClass))
			{
				DisabledCssClass = disabledCssClass;
			}
			if (!String.IsNullOrEmpty(errorCssClass))
			{
				ErrorCssClass = errorCssClass;
			}
		}
		#endregion


		#region Members

		/// <summary>
		/// The property setters accept null or empty values; only the four-argument constructor
		/// filters them out.
		/// </summary>
		private string _cssClass = "TreeTextBoxLinkItem";
		private string _selectedCssClass = "TextBoxLinkSelected";
		private string _disabledCssClass = "TextBoxLinkDisabled";
		private string _errorCssClass = "TreeTextBoxLinkItemError";

		#endregion

		#region Public Properties

		[XmlAttribute("CssClass")]
		public string CssClass
		{
			get { return _cssClass; }
			set { _cssClass = value; }
		}

		[XmlAttribute("SelectedCssClass")]
		public string SelectedCssClass
		{
			get { return _selectedCssClass; }
			set { _selectedCssClass = value; }
		}

		[XmlAttribute("DisabledCssClass")]
		public string DisabledCssClass
		{
			get { return _disabledCssClass; }
			set { _disabledCssClass = value; }
		}

		[XmlAttribute("ErrorCssClass")]
		public string ErrorCssClass
		{
			get { return _errorCssClass; }
			set { _errorCssClass = value; }
		}
		#endregion
	}
}
