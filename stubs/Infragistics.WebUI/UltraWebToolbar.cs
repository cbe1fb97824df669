// Stand-in for the Infragistics.WebUI.UltraWebToolbar web control (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// Renders a row of buttons and labels; a click calls the client handler and, for a postback
// button, raises ButtonClicked (or GroupButtonClicked) on the server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.UltraWebToolbar
{
	public class UltraWebToolbar : WebControl, INamingContainer, IPostBackEventHandler
	{
		public delegate void ButtonClickedEventHandler(object sender, ButtonEvent be);

		public delegate void GroupButtonClickedEventHandler(object sender, GroupButtonEvent be);

		private readonly ToolbarItems _items = new ToolbarItems();

		public UltraWebToolbar()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public event ButtonClickedEventHandler ButtonClicked;

		public event GroupButtonClickedEventHandler GroupButtonClicked;

		public ToolbarItems Items
		{
			get { return _items; }
		}

		public Style DefaultStyle { get; } = new Style();

		public Style HoverStyle { get; } = new Style();

		public Style SelectedStyle { get; } = new Style();

		public Style ButtonStyle { get; } = new Style();

		public ClientSideEvents ClientSideEvents { get; set; } = new ClientSideEvents();

		public Unit ItemWidthDefault { get; set; }

		public int ItemSpacing { get; set; }

		public int ItemPadding { get; set; }

		public TextAlign TextAlign { get; set; }

		/// <summary>The frame a button's TargetURL opens in.</summary>
		public BrowserTarget BrowserTarget { get; set; }

		public string MovableImage { get; set; }

		public string ImageDirectory { get; set; }

		public string JavaScriptFileName { get; set; }

		public string JavaScriptFileNameCommon { get; set; }

		protected virtual void OnButtonClicked(ButtonEvent be)
		{
			if (ButtonClicked != null)
				ButtonClicked(this, be);
		}

		protected virtual void OnGroupButtonClicked(GroupButtonEvent be)
		{
			if (GroupButtonClicked != null)
				GroupButtonClicked(this, be);
		}

		/// <summary>The argument is the clicked button's key.</summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			foreach (object item in Items)
			{
				var button = item as TBarButton;
				if (button != null && button.Key == eventArgument)
				{
					if (button.ToggleButton)
						button.Selected = !button.Selected;
					OnButtonClicked(new ButtonEvent(button));
					return;
				}
				var group = item as TBButtonGroup;
				TBarButton grouped = group == null ? null : group.Buttons.FromKeyButton(eventArgument);
				if (grouped != null)
				{
					group.SelectedButton = grouped;
					OnGroupButtonClicked(new GroupButtonEvent(grouped));
					return;
				}
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (object item in Items)
			{
				var button = item as TBarButton;
				if (button != null)
				{
					RenderButton(writer, button);
					continue;
				}
				var group = item as TBButtonGroup;
				if (group != null)
				{
					foreach (TBarButton grouped in group.Buttons)
						RenderButton(writer, grouped);
					continue;
				}
				var label = item as TBLabel;
				if (label != null)
				{
					label.DefaultStyle.AddAttributesToRender(writer);
					if (!string.IsNullOrEmpty(label.ToolTip))
						writer.AddAttribute(HtmlTextWriterAttribute.Title, label.ToolTip);
					writer.RenderBeginTag(HtmlTextWriterTag.Span);
					writer.Write(HttpUtility.HtmlEncode(label.Text));
					writer.RenderEndTag();
					continue;
				}
				var separator = item as TBSeparator;
				if (separator != null)
				{
					if (!string.IsNullOrEmpty(separator.CssClass))
						writer.AddAttribute(HtmlTextWriterAttribute.Class, separator.CssClass);
					writer.RenderBeginTag(HtmlTextWriterTag.Span);
					if (!string.IsNullOrEmpty(separator.Image))
					{
						writer.AddAttribute(HtmlTextWriterAttribute.Src, separator.Image);
						writer.RenderBeginTag(HtmlTextWriterTag.Img);
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
			}
		}

		private void RenderButton(HtmlTextWriter writer, TBarButton button)
		{
			if (!button.Visible)
				return;
			Style style = !button.Enabled ? button.DefaultStyle : button.Selected ? button.SelectedStyle : button.DefaultStyle;
			style.AddAttributesToRender(writer);
			if (!string.IsNullOrEmpty(button.ToolTip))
				writer.AddAttribute(HtmlTextWriterAttribute.Title, button.ToolTip);
			if (!button.Enabled)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
			else
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClickScript(button));
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			string image = button.Enabled || string.IsNullOrEmpty(button.DisabledImage) ? button.Image : button.DisabledImage;
			if (!string.IsNullOrEmpty(image))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src, image);
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, button.Text ?? string.Empty);
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			writer.Write(HttpUtility.HtmlEncode(button.Text));
			writer.RenderEndTag();
		}

		private string ClickScript(TBarButton button)
		{
			string script = string.Empty;
			if (!string.IsNullOrEmpty(ClientSideEvents.Click))
				script += string.Format("{0}('{1}', '{2}');", ClientSideEvents.Click, ClientID, HttpUtility.JavaScriptStringEncode(button.Key));
			if (!string.IsNullOrEmpty(button.TargetURL))
				script += string.Format("window.open('{0}', '{1}');", HttpUtility.JavaScriptStringEncode(button.TargetURL),
					string.IsNullOrEmpty(button.TargetFrame) ? (BrowserTarget == BrowserTarget.Parent ? "_parent" : "_self") : button.TargetFrame);
			else if (button.AutoPostBack && Page != null)
				script += Page.ClientScript.GetPostBackEventReference(this, button.Key) + ";";
			return script + "return false;";
		}
	}

	public class Style : AppearanceStyle
	{
	}

	/// <summary>Names of the client-side script functions that handle the toolbar's client events.</summary>
	public class ClientSideEvents
	{
		public string Click { get; set; }
	}

	/// <summary>The toolbar's items: buttons, button groups, labels and separators.</summary>
	public class ToolbarItems : ArrayList
	{
		public TBarButton AddButton(string text, string key)
		{
			var button = new TBarButton { Text = text, Key = key };
			Add(button);
			return button;
		}

		public TBLabel AddLabel(string text)
		{
			var label = new TBLabel(text);
			Add(label);
			return label;
		}

		public TBSeparator AddSeparator()
		{
			var separator = new TBSeparator();
			Add(separator);
			return separator;
		}

		public KeyedObjectBase FromKey(string key)
		{
			return this.OfType<KeyedObjectBase>().FirstOrDefault(i => i.Key == key);
		}

		public TBarButton FromKeyButton(string key)
		{
			return FromKey(key) as TBarButton;
		}

		public ITBarButton FromKeyIButton(string key)
		{
			return FromKey(key) as ITBarButton;
		}

		public TBLabel FromKeyLabel(string key)
		{
			return FromKey(key) as TBLabel;
		}

		public TBSeparator FromKeySeparator(string key)
		{
			return FromKey(key) as TBSeparator;
		}

		public TBButtonGroup FromKeyButtonGroup(string key)
		{
			return FromKey(key) as TBButtonGroup;
		}
	}

	/// <summary>An item that is or holds a button.</summary>
	public interface ITBarButton
	{
		TBarButton Button { get; }
	}

	/// <summary>An item of the toolbar (button, label, separator, button group).</summary>
	public abstract class TBObject : KeyedObjectBase
	{
	}

	public class TBarButton : TBObject, ITBarButton
	{
		public TBarButton()
		{
			Enabled = true;
			Visible = true;
		}

		public TBarButton Button
		{
			get { return this; }
		}


		public string Text { get; set; }

		public string ToolTip { get; set; }

		public string Image { get; set; }

		public string DisabledImage { get; set; }

		public string TargetURL { get; set; }

		public string TargetFrame { get; set; }


		public bool Enabled { get; set; }

		public bool Visible { get; set; }

		public bool AutoPostBack { get; set; }

		public bool ToggleButton { get; set; }

		/// <summary>Whether a toggle button is down.</summary>
		public bool Selected { get; set; }

		public void Pressed(bool down)
		{
			Selected = down;
		}

		public Style DefaultStyle { get; } = new Style();

		public Style HoverStyle { get; } = new Style();

		public Style SelectedStyle { get; } = new Style();
	}

	public class TBLabel : TBObject
	{
		public TBLabel(string text)
		{
			Text = text;
		}


		public string Text { get; set; }

		public string ToolTip { get; set; }

		public Style DefaultStyle { get; } = new Style();
	}

	public class TBSeparator : TBObject
	{
		public TBSeparator()
		{
			Enabled = true;
		}


		public string Image { get; set; }

		public string CssClass { get; set; }

		public bool Enabled { get; set; }
	}

	public class TBButtonGroup : TBObject
	{

		public GroupButtons Buttons { get; } = new GroupButtons();

		public TBarButton SelectedButton
		{
			get { return Buttons.Cast<TBarButton>().FirstOrDefault(b => b.Selected); }
			set
			{
				foreach (TBarButton button in Buttons)
					button.Selected = button == value;
			}
		}
	}

	public class GroupButtons : List<TBarButton>
	{
		public TBarButton FromKeyButton(string key)
		{
			return Find(b => b.Key == key);
		}
	}

	public class ButtonEvent : EventArgs
	{
		public ButtonEvent(TBarButton button)
		{
			Button = button;
			buttonDown = button.Selected;
		}

		public TBarButton Button { get; private set; }

		/// <summary>Whether the clicked toggle button is down.</summary>
		public readonly bool buttonDown;
	}

	public class GroupButtonEvent : ButtonEvent
	{
		public GroupButtonEvent(TBarButton button)
			: base(button)
		{
		}
	}

	public enum TextAlign { NotSet, Left, Center, Right }

	public enum BrowserTarget { Self, Parent, _Parent = Parent }
}
