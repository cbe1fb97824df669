/*
 * Provides a template editor built on the Infragistics HTML editor, plus a companion Ajax endpoint
 * class. At construction the editor hides its toolbar, wires named client-side handlers and
 * removes the HTML paste menu entry. During PreRender it emits per-instance client script
 * variables, adds the toolbar and context-menu items that the Hide flags and LinkMode allow, and
 * raises ToolBarButtonClicked when the posted event target is this control. Flags and LinkMode
 * therefore must be set before PreRender to take effect. TemplateTextBoxAjax, registered in
 * OnLoad, returns attribute descriptions for a class and keeps client-named values in session
 * state under a shared prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Infragistics.WebUI.WebHtmlEditor;
using System.Text;
using System.ComponentModel;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using Valnonex.Common.Helpers;

namespace talnerex.SPS.WebUI.Components.Controls
{
	/// <summary>
	/// TemplateTextBox.
	/// </summary>
	public class TemplateTextBox : BaseHtmlEditor
	{
		/// <summary>
		/// Sent to the client as the string 'True' or 'False' during PreRender; it is not read on
		/// the server here.
		/// </summary>
		private bool _autoCleanWordFormatting;
		private bool _allowEnterKey;

		/// <summary>
		/// Attribute type GUIDs emitted into the ClientID-prefixed _SPSAttrType client array; null
		/// and empty lists both produce [].
		/// </summary>
		private List<Guid> _restrictedTypes;
		/// <summary>
		/// GUIDs emitted into the ClientID-prefixed _SPSRestrictedBeforeAttrs client array, with
		/// the same null and empty handling as the restricted types.
		/// </summary>
		private List<Guid> _restrictedBeforeAttributes;

		/// <summary>
		/// With this default, LinkButtonInit adds only the generic link entry, because it matches
		/// neither AllLinks nor ExcludePortalLinks.
		/// </summary>
		TemplateLinkMode _linkMode = TemplateLinkMode.CustomLinkOnly;

		/// <summary>
		/// Each Hide flag is read only in AddCustomButtons during PreRender; true skips the
		/// matching Init method, and the default false adds the item.
		/// </summary>
		private bool _hideAddAttributeButton;
		private bool _hideAddBeforeAttributeButton;
		private bool _hideAddChangedUserButtonInit;
		private bool _hideAddChangedDateButtonInit;
		private bool _hideAddMultiFtragmentsButton;
		private bool _hideAddMultiRelationsButton;
		private bool _hideAddHyperLinkButton;
		private bool _hideAddLinkButton;
		private bool _hideAddCustomSectionButton;
		private bool _hideAddCustomAffObjectsButton;
		private bool _hideAddCusomHyperLinkButton;

		public event ToolBarButtonClickedHandler ToolBarButtonClicked;
		public bool AutoCleanWordFormatting { get { return _autoCleanWordFormatting; } set { _autoCleanWordFormatting = value; } }
		public bool AllowEnterKey { get { return _allowEnterKey; } set { _allowEnterKey = value; } }
		public List<Guid> RestrictedTypes { get { return _restrictedTypes; } set { _restrictedTypes = value; } }
		public List<Guid> RestrictedBeforeAttributes { get { return _restrictedBeforeAttributes; } set { _restrictedBeforeAttributes = value; } }
		/// <summary>
		/// Defaults to true and reaches the client as the string 'True' in the ClientID-prefixed
		/// _AllowAttrRelation variable.
		/// </summary>
		private bool _allowAttributeRelations = true;
		public bool AllowAttributeRelations { get { return _allowAttributeRelations; } set { _allowAttributeRelations = value; } }
		public bool HideAddMultiFtragmentsButton { get { return _hideAddMultiFtragmentsButton; } set { _hideAddMultiFtragmentsButton = value; } }
		public bool HideAddMultiRelationsButton { get { return _hideAddMultiRelationsButton; } set { _hideAddMultiRelationsButton = value; } }
		public bool HideAddAttributeButton { get { return _hideAddAttributeButton; } set { _hideAddAttributeButton = value; } }
		public bool HideAddBeforeAttributeButton { get { return _hideAddBeforeAttributeButton; } set { _hideAddBeforeAttributeButton = value; } }
		public bool HideAddChangedUserButtonInit { get { return _hideAddChangedUserButtonInit; } set { _hideAddChangedUserButtonInit = value; } }
		public bool HideAddChangedDateButtonInit { get { return _hideAddChangedDateButtonInit; } set { _hideAddChangedDateButtonInit = value; } }
		public bool HideAddHyperLinkButton { get { return _hideAddHyperLinkButton; } set { _hideAddHyperLinkButton = value; } }
		public bool HideAddCustomHyperLinkButton { get { return _hideAddCusomHyperLinkButton; } set { _hideAddCusomHyperLinkButton = value; } }
		public bool HideAddLinkButton { get { return _hideAddLinkButton; } set { _hideAddLinkButton = value; } }
		public bool HideAddCustomAffObjectsButton { get { return _hideAddCustomAffObjectsButton; } set { _hideAddCustomAffObjectsButton = value; } }
		public bool HideAddCustomSectionButton { get { return _hideAddCustomSectionButton; } set { _hideAddCustomSectionButton = value; } }

		public TemplateLinkMode LinkMode { get { return _linkMode; } set { _linkMode = value; } }

		/// <summary>
		/// Shared by all instances; supplies every caption, tooltip and script string for this
		/// type.
		/// </summary>
		private static readonly ResHelper _res = GRM.GetHelper(typeof(TemplateTextBox));

		public TemplateTextBox()
			: base()
		{

			// The toolbar is hidden with inline CSS rather than removed, so the items added in
			// PreRender still exist in the toolbar collection.
			Toolbar.Style.Add("display", "none");
			TabStripDisplay = false;
			BottomMargin = 0;
			TopMargin = 0;
			UseLineBreak = false;
			AutoCleanWordFormatting = false;
			StartupMode = Infragistics.WebUI.WebHtmlEditor.StartupMode.IEWindow;
			// These are client function names; the editor calls them by name, so renaming them
			// requires matching script functions.
			ClientSideEvents.KeyDown = "PressKeyDown";
			ClientSideEvents.BeforeAction = "BeforeAction";
			ClientSideEvents.AfterAction = "AfterAction";
			// The lookup can return null when the menu has no such item, so removal is guarded.
			HtmlBoxMenuItem _pasteHtmlButton = (HtmlBoxMenuItem)this.RightClickMenu.FindByKeyOrType(ActionType.PasteHtml, "PasteHtml");
			if (_pasteHtmlButton != null)
			{
				this.RightClickMenu.Items.Remove(_pasteHtmlButton);
			}
		}

		/// <summary>
		/// Call order here sets the order of toolbar buttons; only the attribute, before-attribute,
		/// changed-user and changed-date entries also go into the right-click menu.
		/// </summary>
		private void AddCustomButtons()
		{
			if (!HideAddMultiFtragmentsButton)
			{
				MultiFragmentsButtonInit();
			}
			if (!HideAddMultiRelationsButton)
			{
				MultiRelationsButtonInit();
			}
			if (!HideAddAttributeButton)
			{
				AddAttributeButtonInit();
			}
			if (!HideAddBeforeAttributeButton)
			{
				AddBeforeAttributeButtonInit();
			}
			if (!HideAddChangedUserButtonInit)
			{
				AddChangedUserButtonInit();
			}
			if (!HideAddChangedDateButtonInit)
			{
				AddChangedDateButtonInit();
			}
			if (!HideAddHyperLinkButton)
			{
				HyperLinkButtonInit();
			}
			if (!HideAddCustomHyperLinkButton)
			{
				CustomHyperLinkButtonInit();
			}
			if (!HideAddLinkButton)
			{
				LinkButtonInit();
			}
			if (!HideAddCustomSectionButton)
			{
				CustomSectionButtonInit();
			}
			if (!HideAddCustomAffObjectsButton)
			{
				AddCustomAffObjectsButton();
			}
		}

		private void AddAttributeButtonInit()
		{
			// One resource string serves as both text and tooltip; the menu item key and the
			// toolbar key differ, as CustomTemplateMenu and CustomTemplate.
			HtmlBoxMenuItem mi = InsertHtmlBoxMenuItem(_res.GetTypeString("AddAttribute"), "/SPS/Images/Icons/24x24/element_add.png", "CustomTemplateMenu", _res.GetTypeString("AddAttribute"));
			this.RightClickMenu.Items.Add(mi);

			this.Toolbar.Items.Add(InsertToolBarButton("CustomTemplate", "/SPS/Images/Icons/24x24/element_add.png", _res.GetTypeString("AddAttribute")));
		}

		/// <summary>
		/// Marks the item as a Custom action, so the editor does not map it to one of its built-in
		/// actions; the key is what distinguishes it.
		/// </summary>
		private HtmlBoxMenuItem InsertHtmlBoxMenuItem(string text, string imageName, string key, string toolTip)
		{
			HtmlBoxMenuItem _button = new HtmlBoxMenuItem();
			_button.Text = text;
			_button.ImageName = imageName;
			_button.Key = key;
			_button.ToolTip = toolTip;
			_button.Act = ActionType.Custom;

			return _button;
		}

		private ToolbarMenuButton InsertToolBarMenuButton(string key, string image, string tooltip)
		{
			ToolbarMenuButton _button = new ToolbarMenuButton();

			_button.Type = ToolbarMenuButtonType.Custom;
			_button.Act = ActionType.Custom;
			_button.ImageName = image;
			_button.ToolTip = tooltip;
			_button.Key = key;

			return _button;
		}

		/// <summary>
		/// The button starts as an HTMLSource button, and then its image, tooltip and key are
		/// replaced.
		/// </summary>
		private ToolbarButton InsertToolBarButton(string key, string image, string tooltip)
		{
			ToolbarButton _button = new ToolbarButton(ToolbarButtonType.HTMLSource);

			_button.ImageName = image;
			_button.ToolTip = tooltip;
			_button.Key = key;

			return _button;
		}

		private void AddBeforeAttributeButtonInit()
		{
			HtmlBoxMenuItem mi = InsertHtmlBoxMenuItem(_res.GetTypeString("AddBeforeAttribute"), "/SPS/Images/icons/16x16/element_add.png", "CustomTemplateMenuBefore", _res.GetTypeString("AddBeforeAttribute"));
			this.RightClickMenu.Items.Add(mi);

			this.Toolbar.Items.Add(InsertToolBarButton("CustomTemplateBefore", "/SPS/Images/icons/16x16/element_add.png", _res.GetTypeString("AddBeforeAttribute")));
		}


		/// <summary>
		/// Adds a right-click menu entry only, with no toolbar button.
		/// </summary>
		private void AddChangedUserButtonInit()
		{
			HtmlBoxMenuItem mi = InsertHtmlBoxMenuItem(_res.GetTypeString("AddChangedUserAttribute"), "/SPS/Images/Icons/24x24/user_add.png", "CustomTemplateMenuChangedUser", _res.GetTypeString("AddChangedUserAttribute"));
			this.RightClickMenu.Items.Add(mi);
		}

		private void AddChangedDateButtonInit()
		{

			HtmlBoxMenuItem mi = InsertHtmlBoxMenuItem(_res.GetTypeString("AddChangedDateAttribute"), "/SPS/Images/Icons/24x24/window_time.png", "CustomTemplateMenuChangedDate", _res.GetTypeString("AddChangedDateAttribute"));
			this.RightClickMenu.Items.Add(mi);
		}

		/// <summary>
		/// Adds a toolbar button only; the same applies to the other toolbar-only Init methods
		/// below.
		/// </summary>
		private void MultiFragmentsButtonInit()
		{

			this.Toolbar.Items.Add(InsertToolBarButton("CustomFragmentsTemplate", "/SPS/Images/Icons/16x16/tables_add.png", _res.GetTypeString("AddMultiFragments")));
		}

		private void MultiRelationsButtonInit()
		{
			this.Toolbar.Items.Add(InsertToolBarButton("CustomRelationsTemplate", "/SPS/Images/Icons/16x16/table_add.png", _res.GetTypeString("AddMultiRelations")));
		}

		private void HyperLinkButtonInit()
		{
			this.Toolbar.Items.Add(InsertToolBarButton("HyperLinkTemplate", "/SPS/Images/Icons/16x16/scroll_add.png", _res.GetTypeString("AddHyperLink")));
		}

		private void CustomHyperLinkButtonInit()
		{
			this.Toolbar.Items.Add(InsertToolBarButton("CustomHyperLinkTemplate", "/SPS/Images/Icons/16x16/scroll_add.png", _res.GetTypeString("AddCustomHyperLink")));
		}

		private void CustomSectionButtonInit()
		{
			this.Toolbar.Items.Add(InsertToolBarButton("CustomSectionTemplate", "/SPS/Images/Icons/16x16/code_add.png", _res.GetTypeString("CustomSection")));
		}

		private void AddCustomAffObjectsButton()
		{
			this.Toolbar.Items.Add(InsertToolBarButton("CustomAffObjectsTemplate", "/SPS/Images/Icons/16x16/address_book2.png", _res.GetTypeString("CustomAffObjects")));
		}

		private void LinkButtonInit()
		{
			// A menu button gets a dropdown whose entries depend on LinkMode; it is added to the
			// toolbar only after its entries are filled.
			ToolbarMenuButton mi = InsertToolBarMenuButton("CustomLinkTemplate", "/SPS/Images/Icons/16x16/environment_add.png", _res.GetTypeString("AddLink"));

			// Entry counts by mode: AllLinks gives 4 + 1 generic = 5, ExcludePortalLinks gives 1 +
			// 1 = 2, and any other value gives the generic entry only.
			if (_linkMode == TemplateLinkMode.AllLinks)
			{
				mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddObjectLink"), "/SPS/Images/Icons/16x16/form_blue_add.png", "CustomObjectLinkTemplate", _res.GetTypeString("AddObjectLink")));
				mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddPortalLink"), "/SPS/Images/Icons/16x16/form_green_add.png", "CustomPortalLinkTemplate", _res.GetTypeString("AddPortalLink")));
				mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddDirectApprovalLink"), "/SPS/Images/Icons/16x16/form_red_add.png", "CustomDirectApprovalLinkTemplate", _res.GetTypeString("AddDirectApprovalLink")));
				mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddDirectDecliningLink"), "/SPS/Images/Icons/16x16/form_yellow_add.png", "CustomDirectDecliningLinkTemplate", _res.GetTypeString("AddDirectDecliningLink")));
			}
			else if (_linkMode == TemplateLinkMode.ExcludePortalLinks)
			{
				mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddObjectLink"), "/SPS/Images/Icons/16x16/form_blue_add.png", "CustomObjectLinkTemplate", _res.GetTypeString("AddObjectLink")));
			}
			// Generic shall always be there
			mi.Menu.Items.Add(InsertHtmlBoxMenuItem(_res.GetTypeString("AddGenericLink"), "/SPS/Images/Icons/16x16/code_add.png", "CustomGenericLinkTemplate", _res.GetTypeString("AddGenericLink")));
			this.Toolbar.Items.Add(mi);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			// Registration happens in OnLoad, before rendering, so the page's client proxy for
			// TemplateTextBoxAjax is available to the editor script.
			Ajax.Utility.RegisterTypeForAjax(typeof(TemplateTextBoxAjax), this.Page);

			// Fixes the height at 44 pixels on every load, replacing any height set in markup
			// before the base load runs.
			Height = System.Web.UI.WebControls.Unit.Pixel(44);
			base.OnLoad(e);
			// The leading space appends a second class to any existing CssClass instead of merging
			// into its last name.
			this.Toolbar.CssClass += " CommonBorderBottom";
		}

		/// <summary>
		/// Looks up resources against TemplateTextBox rather than GetType(), so a derived class
		/// reads the same strings unless it overrides this.
		/// </summary>
		protected virtual string GetPageString(string key)
		{
			return GRM.GetString(typeof(TemplateTextBox), key);
		}

		/// <summary>
		/// Reads the standard ASP.NET postback fields; both must be non-empty, and the target must
		/// equal ClientID, not UniqueID.
		/// </summary>
		private void CheckToolBarButtonClick()
		{
			if (!string.IsNullOrEmpty(Page.Request.Form["__EVENTTARGET"])
				&& !string.IsNullOrEmpty(Page.Request.Form["__EVENTARGUMENT"]))
			{
				if (Page.Request.Form["__EVENTTARGET"] == this.ClientID)
				{
					// The event argument is passed on unchanged as the key; for example, target
					// equal to ClientID and argument CustomTemplate gives handlers the key
					// CustomTemplate.
					OnToolBarButtonClicked(Page.Request.Form["__EVENTARGUMENT"]);
				}
			}
		}

		/// <summary>
		/// Called from PreRender, so subscribers run after the page's normal postback event stage.
		/// </summary>
		protected virtual void OnToolBarButtonClicked(string key)
		{
			if (ToolBarButtonClicked != null) ToolBarButtonClicked(this, key);
		}

		protected override void OnPreRender(EventArgs e)
		{
			ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/Base64.js", true);
			// Besides the script, supplies the name g_attrTitle paired with the localized
			// AttributesTitle caption.
			ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/TemplateTextBox.js", true, new string[] { "g_attrTitle" }, new string[] { _res.GetTypeString("AttributesTitle") });

			// Variable names and registration keys both carry ClientID, so several editors on one
			// page each get their own values. For ClientID ed1 and two GUIDs, the result is var
			// ed1_SPSAttrType = ['g1','g2'];.
			if (_restrictedTypes != null && _restrictedTypes.Count > 0)
			{
				StringBuilder types = PrepareRestrictedTypes();
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_" + ClientID, string.Format("var {0}_SPSAttrType = {1};", ClientID, types), true);
			}
			else
			{
				// An empty array is still emitted, so client code can always read the variable.
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_" + ClientID, string.Format("var {0}_SPSAttrType = [];", ClientID), true);
			}

			if (_restrictedBeforeAttributes != null && _restrictedBeforeAttributes.Count > 0)
			{
				StringBuilder types = PrepareRestrictedAttributes();
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSRestrictedBeforeAttrs_" + ClientID, string.Format("var {0}_SPSRestrictedBeforeAttrs = {1};", ClientID, types), true);
			}
			else
			{
				Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSRestrictedBeforeAttrs_" + ClientID, string.Format("var {0}_SPSRestrictedBeforeAttrs = [];", ClientID), true);
			}
			// bool formats as True or False inside quotes, so the client receives a string, not a
			// JavaScript boolean.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowAttributeRelations_" + ClientID, string.Format("var {0}_AllowAttrRelation = '{1}';", ClientID, AllowAttributeRelations), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowHyperLink_" + ClientID, string.Format("var {0}_HyperLinkCaption = '{1}';", ClientID, _res.GetTypeString("HyperLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowCustomSection_" + ClientID, string.Format("var {0}_CustomSectionCaption = '{1}';", ClientID, _res.GetTypeString("CustomSectionCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AutoCleanWordFormatting" + ClientID, string.Format("var {0}_AutoCleanWordFormatting = '{1}';", ClientID, AutoCleanWordFormatting), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowEnter" + ClientID, string.Format("var {0}_AllowEnter = '{1}';", ClientID, AllowEnterKey), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowObjectLink_" + ClientID, string.Format("var {0}_ObjectLinkCaption = '{1}';", ClientID, _res.GetTypeString("ObjectLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowPortalLink_" + ClientID, string.Format("var {0}_PortalLinkCaption = '{1}';", ClientID, _res.GetTypeString("PortalLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowDirectApprovalLink_" + ClientID, string.Format("var {0}_DirectApprovalLinkCaption = '{1}';", ClientID, _res.GetTypeString("DirectApprovalLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowDirectDecliningLink_" + ClientID, string.Format("var {0}_DirectDecliningLinkCaption = '{1}';", ClientID, _res.GetTypeString("DirectDecliningLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowGenericLink_" + ClientID, string.Format("var {0}_GenericLinkCaption = '{1}';", ClientID, _res.GetTypeString("GenericLinkCaption")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_ChangedUser_" + ClientID, string.Format("var {0}_ChangedUser = '{1}';", ClientID, _res.GetTypeString("ChangedUser")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_ChangedDate_" + ClientID, string.Format("var {0}_ChangedDate = '{1}';", ClientID, _res.GetTypeString("ChangedDate")), true);
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "TemplateTextBox_AllowCustomHyperLink_" + ClientID, string.Format("var {0}_CustomHyperLinkCaption = '{1}';", ClientID, _res.GetTypeString("CustomHyperLinkCaption")), true);

			// Buttons are built here, not in the constructor, so Hide flags and LinkMode set by
			// the page up to PreRender are honoured.
			AddCustomButtons();
			// Runs after the buttons are added and before base.OnPreRender; handlers see the full
			// item set.
			CheckToolBarButtonClick();

			base.OnPreRender(e);
		}

		/// <summary>
		/// Builds a JavaScript array literal of single-quoted GUIDs in the default hyphenated
		/// format. The first flag puts commas only between items, so ['a','b'] gets no trailing
		/// comma. The caller guarantees a non-null, non-empty list.
		/// </summary>
		private StringBuilder PrepareRestrictedTypes()
		{
			StringBuilder client = new StringBuilder("[");
			bool first = true;
			foreach (var id in _restrictedTypes)
			{
				if (first)
				{
					client.Append(string.Format("'{0}'", id));
					first = false;
				}
				else
					client.Append(string.Format(",'{0}'", id));
			}
			client.Append("]");
			return client;
		}

		/// <summary>
		/// Same construction as PrepareRestrictedTypes, applied to the before-attribute list.
		/// </summary>
		private StringBuilder PrepareRestrictedAttributes()
		{
			StringBuilder client = new StringBuilder("[");
			bool first = true;
			foreach (var id in _restrictedBeforeAttributes)
			{
				if (first)
				{
					client.Append(string.Format("'{0}'", id));
					first = false;
				}
				else
					client.Append(string.Format(",'{0}'", id));
			}
			client.Append("]");
			return client;
		}
	}

	/// <summary>
	/// TemplateTextBoxAjax.
	/// </summary>
	public sealed class TemplateTextBoxAjax
	{
		// Session entries the client names by key are kept under this prefix, apart from those of other code.
		internal const string SessionKeyPrefix = "TemplateTextBoxAjax_";

		/// <summary>
		/// The string must parse as a GUID; otherwise the constructor throws, the exception is
		/// traced and then rethrown with its stack intact.
		/// </summary>
		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public ArrayList GetColumnsByClassID(string spsClassID)
		{
			try
			{
				return LoadAttribLookupList(new Guid(spsClassID));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public ArrayList GetColumnsByAttrID(string spsAttrID)
		{
			try
			{
				// Resolves the attribute and lists the class it references; an empty
				// ReferencedClassID yields an empty list.
				SPSReaderAttribute aAttribute = SPSDataEngineSchemaReader.GetReaderAttribute(new Guid(spsAttrID));
				return LoadAttribLookupList(aAttribute.ReferencedClassID);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Returns one object-literal string per attribute of the class that passes the filters
		/// below; Guid.Empty returns an empty list without a schema lookup.
		/// </summary>
		private ArrayList LoadAttribLookupList(Guid ownerClassID)
		{
			ArrayList columns = new ArrayList();
			if (ownerClassID != Guid.Empty)
			{

				foreach (SPSReaderAttribute fieldAttribute in SPSDataEngineSchemaReader.ClassAttributeCollection(ownerClassID))
				{
					// Internal attributes are skipped when they have no relation or are used in a
					// type attribute; internal relation attributes go on to the later checks.
					if (fieldAttribute.IsInternal && (fieldAttribute.RelationRole == AttributeRelationRole.NoRelation || fieldAttribute.IsUsedInTypeAttribute))
					{
						continue;
					}

					// Referencing attributes survive only when the referenced class is a fragment,
					// pickup fragment or relationship template.
					if (fieldAttribute.ReferencedClassID != Guid.Empty && !ShowClass(fieldAttribute.ReferencedClassID))
					{
						continue;
					}
					// These value types are never listed; attributes of any other type continue to
					// the class and pickup checks.
					if (!((fieldAttribute.AttributeValueType == AttributeType.None) ||
						  (fieldAttribute.AttributeValueType == AttributeType.Dbkey) ||
						  (fieldAttribute.AttributeValueType == AttributeType.List) ||
						  (fieldAttribute.AttributeValueType == AttributeType.TableOrView) ||
						  ((int)fieldAttribute.AttributeValueType == 200)))
					{
						if (fieldAttribute.AttributeValueType == AttributeType.Class)
						{
							// Class-typed attributes are kept only as child relations with a
							// referenced class.
							if (fieldAttribute.RelationRole != AttributeRelationRole.Child || fieldAttribute.ReferencedClassID == Guid.Empty)
							{
								continue;
							}
						}

						string attributeType;
						// Trace for a Class-typed child with a referenced class: if it is not a
						// pickup, the branch below skips it, so such attributes appear only as
						// Pickup.
						if (fieldAttribute.PickupAttribute == PickupAttribute.Attribute)
						{
							attributeType = "Pickup";
						}
						else
						{
							// A non-pickup attribute that references a class is dropped; the rest
							// report their enum name, such as the value type's ToString().
							if (fieldAttribute.ReferencedClassID != Guid.Empty)
								continue;
							else
								attributeType = fieldAttribute.AttributeValueType.ToString();

						}

						// Doubled braces are literal braces for string.Format. Only the display
						// name and class name are JavaScript-escaped; ID, Name, type and ClassID
						// are inserted as they are.
						columns.Add(string.Format("{{'ID':'{0}','DisplayName':'{1}','ClassName':'{2}','AttributeName':'{3}','AttributeType':'{4}','ClassID':'{5}'}}",
							fieldAttribute.ID,
							HttpUtility.JavaScriptStringEncode(fieldAttribute.CultureInfo()),
							HttpUtility.JavaScriptStringEncode(SPSDataEngineSchemaReader.ClassGetCultureInfo(ownerClassID)),
							fieldAttribute.Name,
							attributeType,
							ownerClassID));
					}
				}
			}
			return columns;
		}

		/// <summary>
		/// Only the three listed class types return true; all other types, including unknown ones,
		/// return false.
		/// </summary>
		private static bool ShowClass(Guid classID)
		{
			switch (SPSDataEngineSchemaReader.ClassType(classID))
			{
				case ObjectClassType.Fragment:
				case ObjectClassType.PickupFragment:
				case ObjectClassType.RelationshipTemplate:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Serializable pair returned to the client by GetCustomSection; either field may be null
		/// when no session entry exists.
		/// </summary>
		[Serializable]
		public class AjaxCustomSection
		{
			private string _xslt;
			private string _displayName;

			public string Xslt { get { return _xslt; } set { _xslt = value; } }
			public string DisplayName { get { return _displayName; } set { _displayName = value; } }

			public AjaxCustomSection(string xslt, string displayName)
			{
				_xslt = xslt;
				_displayName = displayName;
			}
		}

		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public static void SetCustomSection(string sessionKey, string xml, string linkDisplayName)
		{
			try
			{
				// The prefix is added on every Set and Get, so the client always passes the bare
				// key.
				sessionKey = SessionKeyPrefix + sessionKey;
				HttpContext.Current.Session[sessionKey] = xml;
				// An empty display name leaves any earlier _Text entry in place rather than
				// clearing it.
				if (!string.IsNullOrEmpty(linkDisplayName))
				{
					HttpContext.Current.Session[sessionKey + "_Text"] = linkDisplayName;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public static AjaxCustomSection GetCustomSection(string sessionKey, bool releaseValue)
		{
			try
			{
				sessionKey = SessionKeyPrefix + sessionKey;
				// A missing entry, or one that is not a string, reads as null.
				string fragment = HttpContext.Current.Session[sessionKey] as string;
				// Clears the entry only when it held a value and releaseValue is true; the local
				// copy is still returned after clearing.
				if (!string.IsNullOrEmpty(fragment)
					& releaseValue)
				{
					HttpContext.Current.Session[sessionKey] = null;
				}
				// The display text is read and released independently of the fragment, so one can
				// be present without the other.
				string text = HttpContext.Current.Session[sessionKey + "_Text"] as string;
				if (!string.IsNullOrEmpty(text)
					& releaseValue)
				{
					HttpContext.Current.Session[sessionKey + "_Text"] = null;
				}
				return new AjaxCustomSection(fragment, text);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public static void SetCIIds(string sessionKey, string[] ciIds, string[] restrAttrIds)
		{
			try
			{
				sessionKey = SessionKeyPrefix + sessionKey;
				// Always overwrites the id array, including with null; the restricted array is
				// written only when supplied, so an older one stays otherwise.
				HttpContext.Current.Session[sessionKey] = ciIds;
				if (restrAttrIds != null)
					HttpContext.Current.Session[sessionKey + "_restricted"] = restrAttrIds;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}

		[Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
		public static string[] GetCIIds(string sessionKey, bool releaseValue)
		{
			try
			{
				sessionKey = SessionKeyPrefix + sessionKey;
				string[] ciIds = HttpContext.Current.Session[sessionKey] as string[];
				if (ciIds != null
					& releaseValue)
				{
					HttpContext.Current.Session[sessionKey] = null;
				}
				// The restricted array is read only so that releaseValue can clear it; the method
				// returns ciIds alone.
				string[] restrAttrIds = HttpContext.Current.Session[sessionKey + "_restricted"] as string[];
				if (restrAttrIds != null
					& releaseValue)
				{
					HttpContext.Current.Session[sessionKey + "_restricted"] = null;
				}
				return ciIds;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				throw;
			}
		}
	}
}
