// Stand-in for the Infragistics.WebUI.WebHtmlEditor web control (Infragistics NetAdvantage for ASP.NET), which no registry serves.
// An editable HTML area with a toolbar and a right-click menu; the edited HTML posts back in a
// hidden field and a change raises TextChanged.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebHtmlEditor
{
	public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

	public class WebHtmlEditor : WebControl, IPostBackDataHandler
	{
		/// <summary>The items of the default toolbar, in order.</summary>
		private static readonly ToolbarItemType[] DefaultToolbar =
		{
			ToolbarItemType.MovableImage, ToolbarItemType.Bold, ToolbarItemType.Underline, ToolbarItemType.Strikethrough,
			ToolbarItemType.Separator, ToolbarItemType.CutCode, ToolbarItemType.Paste, ToolbarItemType.Find,
			ToolbarItemType.Separator, ToolbarItemType.FontColorPicker, ToolbarItemType.FontForeColorPicker, ToolbarItemType.ForeColorPicker,
			ToolbarItemType.Separator, ToolbarItemType.IncreaseIndent, ToolbarItemType.Outdent, ToolbarItemType.IndentMenu, ToolbarItemType.InsertIndent,
			ToolbarItemType.ToolbarInsertSeparator, ToolbarItemType.TableEditorInsertTable, ToolbarItemType.TableEditorTable, ToolbarItemType.DeleteAllImage,
			ToolbarItemType.Separator, ToolbarItemType.SpellChecker, ToolbarItemType.Notepad, ToolbarItemType.Zoom,
			ToolbarItemType.Separator, ToolbarItemType.FontDropDown, ToolbarItemType.FontSizeDropDown, ToolbarItemType.FormatDropDown,
			ToolbarItemType.Help, ToolbarItemType.FAQ
		};

		private static readonly ActionType[] DefaultRightClickMenu =
		{
			ActionType.Cut, ActionType.Copy, ActionType.Paste, ActionType.PasteHtml, ActionType.ClearStyle, ActionType.Hyperlink
		};

		public WebHtmlEditor()
			: base(HtmlTextWriterTag.Div)
		{
			Toolbar = new HtmlEditorToolbar();
			Toolbar.Items.AddRange(DefaultToolbar.Select(BaseToolbarItem.Create));
			RightClickMenu = new HtmlBoxMenu();
			RightClickMenu.Items.AddRange(DefaultRightClickMenu.Select(a => new HtmlBoxMenuItem { Act = a, Key = a.ToString(), Text = a.ToString() }));
			TextWindow = new Panel();
			TabStrip = new Panel();
			TabStripDisplay = true;
			UseLineBreak = true;
		}

		public event TextChangedEventHandler TextChanged;

		/// <summary>The edited HTML.</summary>
		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>The text without its tags (entities stay encoded).</summary>
		public string TextPlain
		{
			get { return Regex.Replace(Regex.Replace(Text, @"<br\s*/?>|</p>", Environment.NewLine, RegexOptions.IgnoreCase), "<[^>]*>", string.Empty); }
		}

		public bool ReadOnly { get; set; }

		/// <summary>Whether the editor takes the focus when the page loads.</summary>
		public new bool Focus { get; set; }

		public bool TabStripDisplay { get; set; }

		public bool UseLineBreak { get; set; }

		public int TopMargin { get; set; }

		public int BottomMargin { get; set; }

		public StartupMode StartupMode { get; set; }

		public string UploadedFilesDirectory { get; set; }

		public HtmlEditorToolbar Toolbar { get; private set; }

		public HtmlBoxMenu RightClickMenu { get; private set; }

		public WebControl TextWindow { get; private set; }

		public WebControl TabStrip { get; private set; }

		public System.Web.UI.WebControls.Style DropDownStyle { get; } = new System.Web.UI.WebControls.Style();

		public HtmlEditorClientSideEvents ClientSideEvents { get; } = new HtmlEditorClientSideEvents();

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
				Page.RegisterRequiresPostBack(this);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || ReadOnly || posted == Text)
				return false;
			Text = posted;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
			OnTextChanged(new TextChangedEventArgs());
		}

		protected virtual void OnTextChanged(TextChangedEventArgs e)
		{
			if (TextChanged != null)
				TextChanged(this, e);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			Toolbar.RenderItems(writer, this);
			TextWindow.Attributes["contenteditable"] = ReadOnly ? "false" : "true";
			TextWindow.Attributes["oninput"] = string.Format("document.getElementById('{0}_value').value=this.innerHTML;", ClientID);
			if (!string.IsNullOrEmpty(ClientSideEvents.KeyDown))
				TextWindow.Attributes["onkeydown"] = string.Format("{0}('{1}', event);", ClientSideEvents.KeyDown, ClientID);
			if (!string.IsNullOrEmpty(ClientSideEvents.Blur))
				TextWindow.Attributes["onblur"] = string.Format("{0}('{1}', event);", ClientSideEvents.Blur, ClientID);
			if (!string.IsNullOrEmpty(ClientSideEvents.Focus))
				TextWindow.Attributes["onfocus"] = string.Format("{0}('{1}', event);", ClientSideEvents.Focus, ClientID);
			TextWindow.RenderBeginTag(writer);
			writer.Write(Text);
			TextWindow.RenderEndTag(writer);
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_value");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			if (!string.IsNullOrEmpty(ClientSideEvents.Initialize))
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Script);
				writer.Write("{0}('{1}');", ClientSideEvents.Initialize, ClientID);
				writer.RenderEndTag();
			}
		}
	}

	public class HtmlEditorToolbar : WebControl
	{
		public HtmlEditorToolbar()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public ToolbarItemCollection Items { get; } = new ToolbarItemCollection();

		/// <summary>Renders the toolbar; a button runs its action on the editor's text between the BeforeAction and AfterAction handlers.</summary>
		internal void RenderItems(HtmlTextWriter writer, WebHtmlEditor editor)
		{
			RenderBeginTag(writer);
			foreach (BaseToolbarItem item in Items)
			{
				if (!string.IsNullOrEmpty(item.ToolTip))
					writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip);
				var dropDown = item as ToolbarDropDown;
				if (dropDown != null)
				{
					if (!dropDown.Width.IsEmpty)
						writer.AddStyleAttribute(HtmlTextWriterStyle.Width, dropDown.Width.ToString());
					writer.RenderBeginTag(HtmlTextWriterTag.Select);
					writer.RenderEndTag();
					continue;
				}
				var button = item as BaseToolbarButton;
				if (button != null && !editor.ReadOnly)
				{
					HtmlEditorClientSideEvents events = editor.ClientSideEvents;
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format("{0}document.execCommand('{2}');{1}",
						string.IsNullOrEmpty(events.BeforeAction) ? string.Empty : string.Format("{0}('{1}', '{2}', '{3}');", events.BeforeAction, editor.ClientID, item.Act, item.Key),
						string.IsNullOrEmpty(events.AfterAction) ? string.Empty : string.Format("{0}('{1}', '{2}', '{3}');", events.AfterAction, editor.ClientID, item.Act, item.Key),
						item.Act));
				}
				string image = button != null ? button.ImageName : item.Act.ToString();
				if (button != null && button.ImageWidth > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Width, button.ImageWidth.ToString());
				if (button != null && button.ImageHeight > 0)
					writer.AddAttribute(HtmlTextWriterAttribute.Height, button.ImageHeight.ToString());
				writer.AddAttribute(HtmlTextWriterAttribute.Src, image ?? string.Empty);
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, item.Act.ToString());
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			RenderEndTag(writer);
		}
	}

	public class ToolbarItemCollection : List<BaseToolbarItem>
	{
		public int IndexOf(ToolbarItemType type)
		{
			return FindIndex(i => i.ItemType == type);
		}

		public int LastIndexOf(ToolbarItemType type)
		{
			return FindLastIndex(i => i.ItemType == type);
		}

		/// <summary>Removes every item of the type.</summary>
		public void Remove(ToolbarItemType type)
		{
			RemoveAll(i => i.ItemType == type);
		}
	}

	public abstract class BaseToolbarItem
	{
		protected BaseToolbarItem(ToolbarItemType itemType, ActionType act)
		{
			ItemType = itemType;
			Act = act;
		}

		internal ToolbarItemType ItemType { get; set; }

		public ActionType Act { get; set; }

		public string Key { get; set; }

		public string ToolTip { get; set; }

		/// <summary>An item of the default toolbar.</summary>
		internal static BaseToolbarItem Create(ToolbarItemType type)
		{
			switch (type)
			{
				case ToolbarItemType.MovableImage:
					return new ToolbarImage(ToolbarImageType.MovableImage);
				case ToolbarItemType.Separator:
					return new ToolbarImage(ToolbarImageType.Separator1);
				case ToolbarItemType.ToolbarInsertSeparator:
					return new ToolbarImage(ToolbarImageType.Separator0) { ItemType = type };
				case ToolbarItemType.FontDropDown:
				case ToolbarItemType.FontSizeDropDown:
				case ToolbarItemType.FormatDropDown:
					return new ToolbarDropDown(type);
				default:
					return new ToolbarButton(type);
			}
		}

		internal static ActionType ActOf(string name, ActionType otherwise)
		{
			ActionType act;
			return Enum.TryParse(name, out act) ? act : otherwise;
		}
	}

	public abstract class BaseToolbarButton : BaseToolbarItem
	{
		protected BaseToolbarButton(ToolbarItemType itemType, ActionType act)
			: base(itemType, act)
		{
		}

		public string ImageName { get; set; }

		public int ImageWidth { get; set; }

		public int ImageHeight { get; set; }
	}

	public class ToolbarButton : BaseToolbarButton
	{
		public ToolbarButton(ToolbarButtonType type)
			: base(ToolbarItemType.Custom, ActOf(type.ToString().Replace("Button", string.Empty), ActionType.CustomButton))
		{
		}

		internal ToolbarButton(ToolbarItemType type)
			: base(type, ActOf(type.ToString(), ActionType.CustomButton))
		{
		}
	}

	public class ToolbarDialogButton : BaseToolbarButton
	{
		public ToolbarDialogButton(ToolbarDialogButtonType type, WebHtmlEditor editor)
			: base(ToolbarItemType.Custom, ActOf(type.ToString(), ActionType.CustomButton))
		{
		}
	}

	public class ToolbarMenuButton : BaseToolbarButton
	{
		public ToolbarMenuButton()
			: base(ToolbarItemType.Custom, ActionType.CustomMenuButton)
		{
		}

		public ToolbarMenuButtonType Type { get; set; }

		public HtmlBoxMenu Menu { get; } = new HtmlBoxMenu();
	}

	public class ToolbarDropDown : BaseToolbarItem
	{
		public ToolbarDropDown(ToolbarDropDownType type)
			: base(ToolbarItemType.Custom, ActOf(type.ToString(), ActionType.Custom))
		{
		}

		internal ToolbarDropDown(ToolbarItemType type)
			: base(type, ActOf(type.ToString(), ActionType.Custom))
		{
		}

		public Unit Width { get; set; }
	}

	public class ToolbarImage : BaseToolbarItem
	{
		public ToolbarImage(ToolbarImageType type)
			: base(type == ToolbarImageType.MovableImage ? ToolbarItemType.MovableImage : ToolbarItemType.Separator,
				type == ToolbarImageType.MovableImage ? ActionType.Custom : ActionType.Separator)
		{
			Type = type;
		}

		public ToolbarImageType Type { get; private set; }
	}

	public class HtmlBoxMenu
	{
		public HtmlBoxMenu()
		{
			Enabled = true;
		}

		public bool Enabled { get; set; }

		public List<HtmlBoxMenuItem> Items { get; } = new List<HtmlBoxMenuItem>();

		/// <summary>The first item with the key, else the first with the action.</summary>
		public HtmlBoxMenuItem FindByKeyOrType(ActionType act, string key)
		{
			return Items.FirstOrDefault(i => i.Key == key) ?? Items.FirstOrDefault(i => i.Act == act);
		}
	}

	public class HtmlBoxMenuItem
	{
		public string Key { get; set; }

		public string Text { get; set; }

		public string ToolTip { get; set; }

		public string ImageName { get; set; }

		public ActionType Act { get; set; }
	}

	public class HtmlEditorClientSideEvents
	{
		public string AfterAction { get; set; }

		public string BeforeAction { get; set; }

		public string Blur { get; set; }

		public string Focus { get; set; }

		public string Initialize { get; set; }

		public string KeyDown { get; set; }
	}

	public class TextChangedEventArgs : EventArgs
	{
	}

	public enum StartupMode { EditMode, IEWindow }

	public enum ToolbarItemType
	{
		Custom, MovableImage, Separator, ToolbarInsertSeparator, Bold, Underline, Strikethrough, CutCode, Paste, Find,
		FontColorPicker, FontForeColorPicker, ForeColorPicker, IncreaseIndent, Outdent, IndentMenu, InsertIndent,
		TableEditorInsertTable, TableEditorTable, DeleteAllImage, SpellChecker, Notepad, Zoom,
		FontDropDown, FontSizeDropDown, FormatDropDown, Help, FAQ
	}

	public enum ActionType
	{
		Custom, CustomButton, CustomMenuButton, Separator, DoubleSeparator, RowSeparator, HtmlBoxCommand0,
		Cut, Copy, Paste, PasteHtml, ClearStyle, Hyperlink,
		Bold, Underline, Strikethrough, CutCode, Find, FontColorPicker, FontForeColorPicker, ForeColorPicker,
		IncreaseIndent, Outdent, IndentMenu, InsertIndent, TableEditorInsertTable, TableEditorTable, DeleteAllImage,
		SpellChecker, Thesaurus, Notepad, Zoom, Help, FAQ, InsertImage, FormatDropDown, SizeDropDown, FontDropDown, FontSizeDropDown
	}

	public enum ToolbarImageType { Separator0, Separator1, MovableImage }

	public enum ToolbarButtonType { HTMLSource, InsertImageButton, SpellCheckerButton, ThesaurusButton }

	public enum ToolbarDialogButtonType { InsertImage }

	public enum ToolbarDropDownType { FormatDropDown, SizeDropDown }

	public enum ToolbarMenuButtonType { Custom }
}
