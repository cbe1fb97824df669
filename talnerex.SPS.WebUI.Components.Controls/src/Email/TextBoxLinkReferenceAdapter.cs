/*
 * Wraps a TextBoxLink lookup as a reference adapter whose items are ObjectReferenceItem entries
 * holding a title plus type and object ids. Items arrive from the client as JSON in
 * LoadClientState, are added server-side by the AddItem overloads, which read the title through
 * the data layer, and are read out by GetSelectedObjects. A static Ajax method passes to session
 * data a where clause that excludes the selected object ids. DescribeComponent hands the client
 * component the element ids of the text box link's parts and the blur handler name. The lookup is
 * created in CreateChildControls, which must run before DescribeComponent and OnPreRender
 * dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.WebUI.Resources;
using Valnonex.Web.UI.Controls;
using System.Web.UI.WebControls;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using Valnonex.Portal.PortalPages.References;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.WebUI.Components.Controls.Email;
using talnerex.SPS.WebUI.Commons.Email;
using Ajax;
using talnerex.SPS.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.Email {
    [AjaxControlToolkit.ClientScriptResource("Valnonex.Web.UI.Controls.TextBoxLinkReferenceAdapter", "talnerex.SPS.WebUI.Components.Controls.Email.TextBoxLinkRecipientItemAdapter")]
    public class TextBoxLinkReferenceAdapter : ReferenceAdapter
    {
        /// <summary>
        /// Callable from the client with read-write session access; the JSON must match
        /// TextBoxLinkSessionInfo.
        /// </summary>
        [Ajax.AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void UpdateTextBoxLinkSessionInfo(string sessionInfoJson)
        {
            var sessionInfo = JavaScriptSerializerFactory.GetJsonSerializer().GetJsonData<TextBoxLinkSessionInfo>(sessionInfoJson);

            // With a selection, the clause lists the ids joined by "','". Example: ids g1 and g2
            // give "[Expression-ObjectId] not in('g1','g2')". With a null or empty selection an
            // empty string is stored under the same session id and key.
            if (sessionInfo.selectedObjects != null && sessionInfo.selectedObjects.Length > 0)
            {
                SessionDataContainerHelper.SetSessionData(sessionInfo.sessionId, sessionInfo.whereExcludeSessionId
                    , string.Format("[Expression-ObjectId] not in('{0}')", string.Join("','", sessionInfo.selectedObjects)));
            }
            else
            {
                SessionDataContainerHelper.SetSessionData<string>(sessionInfo.sessionId, sessionInfo.whereExcludeSessionId
                    , string.Empty);
            }
        }


        /// <summary>
        /// Assigned only in CreateChildControls.
        /// </summary>
        protected TextBoxLink ReferenceTextBoxLink { get; private set; }
        /// <summary>
        /// gets or sets the name of the referenced class
        /// </summary>
        public string ReferencedClassName { get; set; }

        /// <summary>
        /// gets or set the where condition that connect with the textbox link
        /// </summary>
        public string WhereExpression { get; set; }

        #region PortalMessages

        #region Protected methods

        protected override void LoadClientState(string clientState)
        {
            // Client state is deserialized and, when it parses to a non-null object, its items are
            // added to the adapter.
            this.ClientInfo = JavaScriptSerializerFactory.GetJsonSerializer().GetJsonData<TextBoxLinkReferenceAdapterClientInfo>(clientState);
            if (this.ClientInfo != null)
            {
                this.AddItems(this.CreateClientItems());
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Registers this type with the Ajax library on each load so
            // UpdateTextBoxLinkSessionInfo is reachable from the page.
            Ajax.Utility.RegisterTypeForAjax(typeof(TextBoxLinkReferenceAdapter));
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            // The base CreateChildControls is not called, so the child list holds only the lookup.
            this.Controls.Add(this.ReferenceTextBoxLink = this.CreateTextBoxLink());
        }

        /// <summary>
        /// ReferencedClassName and WhereExpression are copied when the lookup is created, so they
        /// must be set before child controls are built.
        /// </summary>
        protected virtual TextBoxLink CreateTextBoxLink()
        {
            TextBoxLink textBox = new TextBoxLink();
            textBox.ID = "RecipientReferenceEditor";
            textBox.ReferencedClassName = this.ReferencedClassName;
            textBox.WhereClause = this.WhereExpression;
            textBox.EnableCreateNewObject = false;
            textBox.Width = Unit.Pixel(150);
            // The handler name is ClientID + "_TextBoxLinkBlur", the same value DescribeComponent
            // sends. Example: ClientID ctl00_Rcpt gives ctl00_Rcpt_TextBoxLinkBlur.
            textBox.OnBlurEvent = this.OnTextBoxLinkBlurHandler;
            textBox.TextBoxLinkCSSClasses.CssClass += " TextBoxLinkRecipientReferenceAdapter_TextBoxLink_TextBox";
            textBox.Style[HtmlTextWriterStyle.Display] = "inline";
            return textBox;
        }

        public ObjectReferenceItemInfo[] GetSelectedObjects()
        {
            // Each item's Data is cast to ObjectInfo, so every item must carry one.
            return this.Items.Select(i => new ObjectReferenceItemInfo() { Title = i.Title, Data = (ObjectInfo)i.Data }).ToArray();
        }
        #endregion

        #region Serialization related methods

        protected override IEnumerable<ReferenceItem> CreateClientItems()
        {
            if (this.ClientInfo != null)
            {
                // Returns a lazily evaluated sequence built from the client items, or null when
                // there is no client info.
                return this.ClientInfo.items.Select(i => new ObjectReferenceItem() { Title = i.Title, Data = i.Data });
            }
            else
                return null;
        }

        #endregion

        #endregion

        #region Private methods

        protected virtual string OnTextBoxLinkBlurHandler
        {
            get
            {
                return this.ClientID + "_TextBoxLinkBlur";
            }
        }

        #endregion

        protected override void DescribeComponent(ScriptComponentDescriptor descriptor)
        {
            descriptor.AddElementProperty("_recipientTextBoxLink", this.ReferenceTextBoxLink.ClientID);
            descriptor.AddElementProperty("_recipientTextBoxLinkTextBox", this.ReferenceTextBoxLink.TextBox.ClientID);
            descriptor.AddElementProperty("_recipientTextBoxLinkLookupButton", this.ReferenceTextBoxLink.LookupButton.ClientID);
            descriptor.AddProperty("_onTextBoxLinkBlurHandler", this.OnTextBoxLinkBlurHandler);

            base.DescribeComponent(descriptor);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Appended after base pre-render so the class is added to the lookup button's existing
            // classes.
            this.ReferenceTextBoxLink.LookupButton.CssClass += " TextBoxLinkRecipientReferenceAdapter_TextBoxLink_Button";
        }

        private TextBoxLinkReferenceAdapterClientInfo ClientInfo { get; set; }

        public Guid ReferencedClassId
        {
            get
            {
                // Looked up from the class name on every access; each AddItem reads it more than
                // once.
                return SPSDataEngineSchemaReader.ClassGetIDFromName(this.ReferencedClassName);
            }
        }

        public void AddItem(Guid fragmentId)
        {
            var displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(this.ReferencedClassId, "DisplayExpression");
            // One query returns the display expression aliased as Class_DisplayExpression, plus
            // the object id and type id used for the item's Data.
            var fragmentValues = ClassReader.GetValues(this.ReferencedClassId, fragmentId, displayExpression + " as Class_DisplayExpression, [Expression-ObjectId] as ObjectId, T(SpsCommonClassBase).TypeId as TypeId");

            ObjectReferenceItem item = new ObjectReferenceItem();
            item.Title = ConvertHelper.ParseString(fragmentValues["Class_DisplayExpression"]);
            item.Data = new ObjectInfo() { ObjectId = ConvertHelper.ParseGuid(fragmentValues["ObjectId"]), TypeId = ConvertHelper.ParseGuid(fragmentValues["TypeId"]) };

            base.AddItem(item);
        }

        public void AddItem(Guid typeId, Guid objectId)
        {
            var displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(this.ReferencedClassId, "DisplayExpression");
            // Reads the related row's id through "Related" + class name + ".ID" (a class name
            // Contact gives RelatedContact.ID) and the title from that row, but the item keeps the
            // passed type and object ids.
            Guid referencedClassId = (Guid)ObjectReader.GetValue(typeId, objectId, string.Format("Related{0}.ID", this.ReferencedClassName));
            object displayValue = ClassReader.GetValue(this.ReferencedClassId, referencedClassId, displayExpression);

            ObjectReferenceItem item = new ObjectReferenceItem();
            item.Title = ConvertHelper.ParseString(displayValue);
            item.Data = new ObjectInfo() { ObjectId = objectId, TypeId = typeId };

            base.AddItem(item);
        }

        /// <summary>
        /// Shape of the client-state JSON: an object with an items array; the lower-case name
        /// matches the JSON key.
        /// </summary>
        private class TextBoxLinkReferenceAdapterClientInfo
        {
            public ObjectReferenceItemInfo[] items { get; set; }
        }


        /// <summary>
        /// Shape of the JSON sent to UpdateTextBoxLinkSessionInfo; the lower-case names match its
        /// keys.
        /// </summary>
        private class TextBoxLinkSessionInfo
        {
            public Guid[] selectedObjects { get; set; }
            public string whereExcludeSessionId { get; set; }
            public Guid sessionId { get; set; }
        }
    }
}
