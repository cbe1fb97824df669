// Stand-in for Infragistics.WebUI.Shared (Infragistics NetAdvantage for ASP.NET), which no registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;

namespace Infragistics.WebUI.Shared
{
	/// <summary>
	/// An object that is found in its collection by a string key.
	/// </summary>
	public abstract class KeyedObjectBase
	{
		public string Key { get; set; }

		public object Tag { get; set; }

		internal KeyedObjectCollectionBase Collection { get; set; }

		public int Index
		{
			get { return Collection == null ? -1 : Collection.IndexOfItem(this); }
		}

		protected internal virtual void OnAddedToCollection(KeyedObjectCollectionBase primaryCollection)
		{
			Collection = primaryCollection;
		}
	}

	public enum Cursors { Default, Hand, Pointer }

	public enum Align { NotSet, Left, Center, Right }
}

namespace Infragistics.WebUI.Shared.Util
{
	/// <summary>
	/// Where the controls' client files lie: a bare file name goes under the application's
	/// ig_common folder; a path is kept. Both are resolved against the control.
	/// </summary>
	public static class ClientScript
	{
		public static string ResolveImageDirectory(string imageDirectory, Control control)
		{
			return control.ResolveUrl(string.IsNullOrEmpty(imageDirectory) ? "~/ig_common/images/" : imageDirectory);
		}

		public static string ResolveJavaScriptFileName(string fileName, Control control)
		{
			return control.ResolveUrl(fileName.IndexOf('/') < 0 ? "~/ig_common/scripts/" + fileName : fileName);
		}
	}
}

namespace Infragistics.WebUI.Shared
{
	/// <summary>
	/// The controls' appearance style: the web style plus a cursor, a background image and extra
	/// CSS rules.
	/// </summary>
	public class AppearanceStyle : TableItemStyle
	{
		public Cursors Cursor { get; set; }

		public string BackgroundImage { get; set; }

		public string CustomRules { get; set; }

		public BorderDetails Padding { get; } = new BorderDetails();

		public BorderDetails Margin { get; } = new BorderDetails();

		protected override void FillStyleAttributes(CssStyleCollection attributes, IUrlResolutionService urlResolver)
		{
			base.FillStyleAttributes(attributes, urlResolver);
			if (Cursor != Cursors.Default)
				attributes[HtmlTextWriterStyle.Cursor] = Cursor == Cursors.Hand ? "pointer" : Cursor.ToString().ToLowerInvariant();
			if (!string.IsNullOrEmpty(BackgroundImage))
				attributes[HtmlTextWriterStyle.BackgroundImage] = "url(" + BackgroundImage + ")";
			Padding.Fill(attributes, "padding");
			Margin.Fill(attributes, "margin");
			if (!string.IsNullOrEmpty(CustomRules))
				attributes.Value = (attributes.Value ?? string.Empty) + CustomRules;
		}
	}

	/// <summary>Widths of the four sides (padding, margin or border).</summary>
	public class BorderDetails
	{
		public Unit Top { get; set; }

		public Unit Bottom { get; set; }

		public Unit Left { get; set; }

		public Unit Right { get; set; }

		internal void Fill(CssStyleCollection attributes, string name)
		{
			if (!Top.IsEmpty) attributes[name + "-top"] = Top.ToString();
			if (!Bottom.IsEmpty) attributes[name + "-bottom"] = Bottom.ToString();
			if (!Left.IsEmpty) attributes[name + "-left"] = Left.ToString();
			if (!Right.IsEmpty) attributes[name + "-right"] = Right.ToString();
		}
	}
}
