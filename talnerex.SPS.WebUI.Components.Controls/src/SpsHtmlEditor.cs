/*
 * Binds an HtmlEditor to an attribute of the data object held by the surrounding bound-controls
 * container, keeping the class and attribute names in ViewState. Reading Value returns the
 * sanitized HTML from that attribute. Writing it copies pasted images into the object, stores the
 * HTML and, when a text attribute is set, also stores a plain-text version. When no attribute name
 * or object is present, Value falls back to the base editor's value. The localization button and
 * the extra markup attributes depend on whether the schema marks the attribute as language
 * dependent.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.History.Consolidator;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.HtmlUtils;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Utility;
using Valnonex.Common.Html;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class SpsHtmlEditor : HtmlEditor, ISPSControl
    {
        public string SpsHtmlAttribute { 
            get { return ViewState.GetValueOrDefault("HTMLAttribute", (string)null); } 
            set { ViewState["HTMLAttribute"] = value; } 
        }
        public string SpsTextAttribute
        {
            get { return ViewState.GetValueOrDefault("TextAttribute", (string)null); }
            set { ViewState["TextAttribute"] = value; } 
        }
        public string SpsAttribute { get { return SpsHtmlAttribute; } }
        public string SpsClass { 
            get {return ViewState.GetValueOrDefault("Class", (string)null); } 
            set { ViewState["Class"] = value; } 
        }


        public override string Value
        {
            get
            {
                // The lookup indexes the object by SpsClass and then by SpsAttribute, and
                // sanitizing happens on every read.
                if (!string.IsNullOrEmpty(SpsAttribute) && DataObject != null)
                    return HtmlSanitizer.SanitizeHtml(DataObject[SpsClass][SpsAttribute].ToString());
                else return base.Value;
            }
            set
            {
                if (!string.IsNullOrEmpty(SpsAttribute) && DataObject != null)
                    DataObject[SpsClass][SpsAttribute] = CopyPastedImagesToObject(value, DataObject);
                else
                    base.Value = value;

                // Plain text is derived from the incoming value even when that value went to the
                // base editor, but it is written to the object only when both a text attribute and
                // an object exist.
                var plain = HtmlConverter.ConvertHtmlToPlainText(value);
                if (!string.IsNullOrEmpty(SpsTextAttribute) && DataObject != null)
                    DataObject[SpsClass][SpsTextAttribute] = plain;
            }

        }

        /// <summary>
        /// Resolved through the container on each access, so it is null whenever no container is
        /// found.
        /// </summary>
        public SPSObject DataObject { get { return Container?.SpsObject; } }

        protected ISPSBoundControlsContainer Container
        {
            get
            {
                return BoundControls.SPSBoundControlsContainerHelper.GetContainer(this);
            }
        }

        public void RefreshControl()
        {
        }

        /// <summary>
        /// Returns <c>true</c> if supplied <paramref name="schemaAttribute"/> is language dependent <c>false</c> otherwise.
        /// </summary>
        /// <param name="schemaAttribute"></param> A attribute from which language dependency is about to be determined.
        /// <returns></returns>
        private static bool IsAttrLocalizable(SPSReaderAttribute schemaAttribute)
        {
            // Null, as returned by a failed schema lookup, counts as not localizable; otherwise
            // the class is found by the attribute's owning class ID and the attribute by its name
            // in that class.
            if (schemaAttribute == null)
                return false;
            var cls = SPSDataEngineSchemaReader.ObjectClasses[schemaAttribute.BelongsToClassID];
            var attr = cls.AttributeTable[schemaAttribute.Name];
            return attr.LanguageDependent == LanguageDependent.LanguageDependent;
        }

        private static string CopyPastedImagesToObject(string html, SPSObject dataObject)
        {
            // Without an object the HTML passes through unchanged; otherwise AttachmentDuplicator
            // receives it with the object's TypeID and ID, and its result is what gets stored.
            return dataObject == null ? html : AttachmentDuplicator.CopyAttachedImages(html, dataObject.TypeID, dataObject.ID);
        }

        //этот метод надо использовать вместо GetSchemaAttribute=SPSDataEngineSchemaReader.AttributeGetSchemaAttribute(SpsAttribute); т.к. не всегда доступен ID класса
        protected SPSReaderAttribute GetSchemaAttribute(string objectAttributeName)
        {
            if (string.IsNullOrEmpty(objectAttributeName))
                return null;
            // On any failure the lookup is traced and the editor is set to read-only before null
            // is returned, so a bad class or attribute name leaves a read-only editor with no
            // localization button.
            try
            {
                SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection(SpsClass);
                return attributeCollection[objectAttributeName];
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Failed to get attribute. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID, SpsClass, SpsAttribute, ex.Message + ". " + ex), "BOUNDCONTROL");
                ReadOnly = true;
                return null;
            }
        }

   

        protected override bool DisplayLocalizationButton
        {
            get
            {
                // The conditions short-circuit from left to right, so a null SpsAttribute skips
                // the schema lookup; the lookup runs again on every read, including each read made
                // by AdditionalAttributes.
                var dialog = Page as DataObjectDlg;
                //show button while it opened in "Create" mode and "Apply" button is pressed. Or the "Create" mode is closed.
                return SpsAttribute!=null && IsAttrLocalizable(GetSchemaAttribute(SpsAttribute)) && (dialog == null || dialog.Action != FormAction.Create || dialog.PendingControlEvent.FireEvent == ControlEvent.ApplyFired);
            }
        }

        private int FragmentIndex { get { return Container.FragmentIndex; } }


        protected override string AdditionalAttributes
        {
            // The quoted name=value pairs are emitted only while the localization button is shown,
            // and reading them also evaluates FragmentId and ClassId.
            get { return DisplayLocalizationButton ?
                    string.Format("SpsTextAttributeName=\"{0}\"  SpsAttributeName=\"{1}\" FragmentId=\"{2}\" ClassId=\"{3}\"", SpsTextAttribute, SpsAttribute, FragmentId, ClassId) :
                    string.Empty ; }
        }
        /// <summary>
        /// A new dictionary is built on each read, and its FragmentId entry needs DataObject to be
        /// present.
        /// </summary>
        protected override Dictionary<string, string> TextBoxAdditionalAttributes { get { return new Dictionary<string, string> { { "Localizable", "true" }, { "FragmentID", FragmentId.ToString() }, { "ClassID", ClassId.ToString() }, { "AttributeName", SpsAttribute }, { "AdditionalAttributeName", ""} }; } }


        /// <summary>
        /// Takes the ID column of the SpsClass fragment at the container's FragmentIndex, yielding
        /// Guid.Empty when it does not parse.
        /// </summary>
        private Guid FragmentId { get { return DataObject[SpsClass, FragmentIndex]["ID"].ParseGuid(Guid.Empty); } }

        private Guid ClassId { get { return SPSDataEngineSchemaReader.ClassGetIDFromName(SpsClass); } }


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            Attributes["ClassName"] = SpsClass;
            Attributes["AttributeName"] = SpsAttribute;
        }

        protected override Guid GetObjectId()
        {
            // The base result wins unless it is Guid.Empty, in which case the bound object's
            // ObjectID is used when an object exists; GetObjectTypeId below does the same with
            // TypeID.
            var id = base.GetObjectId();
            if (id == Guid.Empty && DataObject != null)
            {
                id = DataObject.ObjectID;
            }

            return id;
        }

        protected override Guid GetObjectTypeId()
        {
            var id = base.GetObjectTypeId();
            if (id == Guid.Empty && DataObject != null)
            {
                id = DataObject.TypeID;
            }

            return id;
        }
    }
}
