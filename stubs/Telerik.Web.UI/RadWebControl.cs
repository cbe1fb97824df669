// Stand-in for the Telerik.Web.UI web controls (Telerik UI for ASP.NET AJAX), which no registry serves.
// Plain WebControls: each renders simple HTML and registers its client descriptor with the
// page's ScriptManager when there is one.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	public abstract class RadWebControl : WebControl, IScriptControl
	{
		protected RadWebControl(HtmlTextWriterTag tag)
			: base(tag)
		{
			EnableEmbeddedSkins = true;
			EnableEmbeddedScripts = true;
		}

		public virtual bool EnableEmbeddedSkins { get; set; }

		public virtual bool EnableEmbeddedScripts { get; set; }

		/// <summary>
		/// This is fixed at true and has no setter in this stub, whereas the library lets pages
		/// turn it off.
		/// </summary>
		public virtual bool EnableEmbeddedBaseStylesheet
		{
			get { return true; }
		}

		public virtual string Skin { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			RegisterScriptControl();
		}

		/// <summary>Registers the control with the page's ScriptManager, if any.</summary>
		protected virtual void RegisterScriptControl()
		{
			ScriptManager manager = Page == null ? null : ScriptManager.GetCurrent(Page);
			if (manager != null)
				manager.RegisterScriptControl(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			ScriptManager manager = Page == null ? null : ScriptManager.GetCurrent(Page);
			if (manager != null)
				manager.RegisterScriptDescriptors(this);
			base.Render(writer);
		}

		/// <summary>Adds the control's client properties and events to its descriptor.</summary>
		protected virtual void DescribeComponent(ScriptComponentDescriptor descriptor)
		{
		}

		IEnumerable<ScriptDescriptor> IScriptControl.GetScriptDescriptors()
		{
			var descriptor = new ScriptControlDescriptor("Telerik.Web.UI." + GetType().Name, ClientID);
			DescribeComponent(descriptor);
			yield return descriptor;
		}

		IEnumerable<ScriptReference> IScriptControl.GetScriptReferences()
		{
			// This stub returns no script references, so no client script is loaded for any of
			// these controls, unlike the library, which supplies its embedded scripts.
			return Enumerable.Empty<ScriptReference>();
		}
	}

	/// <summary>Styles the page's form elements on the client; renders only its marker element.</summary>
	public class RadFormDecorator : RadWebControl
	{
		public RadFormDecorator()
			: base(HtmlTextWriterTag.Div)
		{
			EnableRoundedCorners = true;
		}

		public bool EnableRoundedCorners { get; set; }

		public FormDecoratorDecoratedControls DecoratedControls { get; set; }

		protected override void DescribeComponent(ScriptComponentDescriptor descriptor)
		{
			descriptor.AddProperty("decoratedControls", (int)DecoratedControls);
			descriptor.AddProperty("enableRoundedCorners", EnableRoundedCorners);
			descriptor.AddProperty("skin", Skin);
		}
	}

	[Flags]
	public enum FormDecoratorDecoratedControls
	{
		None = 0,
		Scrollbars = 1
	}

	/// <summary>A drop-down list; the chosen value posts back under the control's UniqueID.</summary>
	public class RadComboBox : RadWebControl, IPostBackDataHandler
	{
		public RadComboBox()
			: base(HtmlTextWriterTag.Select)
		{
		}

		public List<RadComboBoxItem> Items { get; } = new List<RadComboBoxItem>();

		public string SelectedValue
		{
			get { return (string)ViewState["SelectedValue"] ?? (Items.Count > 0 ? Items[0].Value : string.Empty); }
			set { ViewState["SelectedValue"] = value; }
		}

		public string OnClientLoad { get; set; }

		public string OnClientSelectedIndexChanging { get; set; }

		protected override void DescribeComponent(ScriptComponentDescriptor descriptor)
		{
			if (!string.IsNullOrEmpty(OnClientLoad))
				descriptor.AddEvent("load", OnClientLoad);
			if (!string.IsNullOrEmpty(OnClientSelectedIndexChanging))
				descriptor.AddEvent("selectedIndexChanging", OnClientSelectedIndexChanging);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			foreach (RadComboBoxItem item in Items)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value ?? string.Empty);
				if (item.Value == SelectedValue)
					writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
				if (!string.IsNullOrEmpty(item.ImageUrl))
					writer.AddAttribute("data-image", item.ImageUrl);
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.Write(HttpUtility.HtmlEncode(item.Text));
				writer.RenderEndTag();
			}
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || posted == SelectedValue)
				return false;
			SelectedValue = posted;
			return true;
		}

		/// <summary>
		/// This stub raises nothing here and has no SelectedIndexChanged event; the library's combo
		/// box raises that event when the posted value changes.
		/// </summary>
		public void RaisePostDataChangedEvent()
		{
		}
	}

	public class RadComboBoxItem
	{
		public string Text { get; set; }

		public string Value { get; set; }

		public string ImageUrl { get; set; }
	}

	/// <summary>A date input; the chosen date posts back under the control's UniqueID.</summary>
	public class RadDatePicker : RadWebControl, IPostBackDataHandler
	{
		public RadDatePicker()
			: base(HtmlTextWriterTag.Input)
		{
		}

		public DateTime? SelectedDate
		{
			get { return (DateTime?)ViewState["SelectedDate"]; }
			set { ViewState["SelectedDate"] = value; }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.HasValue ? SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty);
			base.AddAttributesToRender(writer);
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			DateTime date;
			DateTime? value = DateTime.TryParseExact(posted, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
			if (value == SelectedDate)
				return false;
			SelectedDate = value;
			return true;
		}

		/// <summary>
		/// This stub raises nothing here, whereas the library's date picker raises
		/// SelectedDateChanged.
		/// </summary>
		public void RaisePostDataChangedEvent()
		{
		}
	}

	/// <summary>A slider over its RadSliderItem children, rendered as a range input.</summary>
	public class RadSlider : RadWebControl
	{
		public RadSlider()
			: base(HtmlTextWriterTag.Div)
		{
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			List<RadSliderItem> items = Controls.OfType<RadSliderItem>().ToList();
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "range");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute("min", "0");
			writer.AddAttribute("max", Math.Max(items.Count - 1, 0).ToString(CultureInfo.InvariantCulture));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			foreach (RadSliderItem item in items)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Title, item.ToolTip ?? string.Empty);
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
				writer.Write(HttpUtility.HtmlEncode(item.Text));
				writer.RenderEndTag();
			}
		}
	}

	public class RadSliderItem : Control
	{
		public string Text { get; set; }

		public string ToolTip { get; set; }
	}

	public class RadScriptManager : ScriptManager
	{
	}

	/// <summary>Tracks upload progress on the client; renders nothing on the server.</summary>
	public class RadProgressManager : Control
	{
	}

	/// <summary>The area that shows the upload progress on the client.</summary>
	public class RadProgressArea : RadWebControl
	{
		public RadProgressArea()
			: base(HtmlTextWriterTag.Div)
		{
		}
	}
}
