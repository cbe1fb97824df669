// Stand-in for the Infragistics.WebUI.UltraWebTab web control (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// Renders the tab headers in a table row (a column when vertical); with AutoPostBack a click
// selects the tab on the server and raises TabClick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.UltraWebTab
{
	public delegate void TabClickEventHandler(object sender, WebTabEvent e);

	public class UltraWebTab : WebControl, IPostBackEventHandler
	{
		public UltraWebTab()
			: base(HtmlTextWriterTag.Table)
		{
			ResetDefaultTabStyle();
			ResetDefaultTabSeparatorStyle();
		}

		public event TabClickEventHandler TabClick;

		public List<Tab> Tabs { get; } = new List<Tab>();

		public int SelectedTabIndex
		{
			get { return (int)(ViewState["SelectedTabIndex"] ?? 0); }
			set { ViewState["SelectedTabIndex"] = value; }
		}

		public bool AutoPostBack { get; set; }

		public BrowserTarget BrowserTarget { get; set; }

		public TabOrientation TabOrientation { get; set; }

		public AppearanceStyle DefaultTabStyle { get; private set; }

		public AppearanceStyle SelectedTabStyle { get; } = new AppearanceStyle();

		public AppearanceStyle DefaultTabSeparatorStyle { get; private set; }

		public RoundedImage RoundedImage { get; } = new RoundedImage();

		public string ImageDirectory { get; set; }

		public string JavaScriptFileName { get; set; }

		public string JavaScriptFileNameCommon { get; set; }

		public void ResetDefaultTabStyle()
		{
			DefaultTabStyle = new AppearanceStyle();
		}

		public void ResetDefaultTabSeparatorStyle()
		{
			DefaultTabSeparatorStyle = new AppearanceStyle();
		}

		protected virtual void OnTabClick(WebTabEvent e)
		{
			if (TabClick != null)
				TabClick(this, e);
		}

		/// <summary>The argument is the clicked tab's index.</summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			int index = int.Parse(eventArgument, CultureInfo.InvariantCulture);
			SelectedTabIndex = index;
			OnTabClick(new WebTabEvent(Tabs[index]));
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			bool vertical = TabOrientation != TabOrientation.Horizontal;
			if (!vertical)
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			for (int i = 0; i < Tabs.Count; i++)
			{
				Tab tab = Tabs[i];
				if (vertical)
					writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				if (i == SelectedTabIndex)
				{
					var selected = new AppearanceStyle();
					selected.CopyFrom(DefaultTabStyle);
					selected.CopyFrom(SelectedTabStyle);
					selected.AddAttributesToRender(writer);
				}
				else
				{
					DefaultTabStyle.AddAttributesToRender(writer);
				}
				if (AutoPostBack && Page != null)
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, i.ToString(CultureInfo.InvariantCulture)));
				writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.Write(HttpUtility.HtmlEncode(tab.Text));
				writer.RenderEndTag();
				if (vertical)
					writer.RenderEndTag();
			}
			if (vertical)
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			DefaultTabSeparatorStyle.AddAttributesToRender(writer);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.RenderEndTag();
			writer.RenderEndTag();
		}
	}

	public class Tab
	{
		public string Key { get; set; }

		public string Text { get; set; }
	}

	public class WebTabEvent : EventArgs
	{
		public WebTabEvent(Tab tab)
		{
			Tab = tab;
		}

		public Tab Tab { get; private set; }
	}

	/// <summary>Images that draw rounded tab corners (unless FillStyle is NonRounded).</summary>
	public class RoundedImage
	{
		public int LeftSideWidth { get; set; }

		public int RightSideWidth { get; set; }

		public int ShiftOfImages { get; set; }

		public string NormalImage { get; set; }

		public string SelectedImage { get; set; }

		public string HoverImage { get; set; }

		public RoundedImageStyle FillStyle { get; set; }
	}

	public enum RoundedImageStyle { LeftMergedWithCenter, NonRounded }

	public enum TabOrientation { Horizontal, VerticalLeftFlippedText }

	public enum BrowserTarget { Auto, UpLevel, DownLevel }
}
