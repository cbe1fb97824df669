/*
 * A rich-text editor bound to one attribute of a class on the container's SPS object. On load it
 * reads the attribute into Text unless the request posted a value, and it takes its read-only
 * state from the container's security check. A text change writes the new value back inside
 * BeginEdit/EndEdit. If that fails, the control reloads the stored value and adds a message to the
 * class's row error. An invalid binding clears the text, locks the editor and shows the
 * validator's message as a tooltip. RefreshControl reloads the value and sets the border and text
 * colors.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;
using Infragistics.WebUI.WebHtmlEditor;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class SpsRichTextBox : RichTextBox, ISPSAttributeControl, ISPSControl
    {
		/// <summary>
		/// Used as the upload directory for images inserted in the editor.
		/// </summary>
		const string _defaultImageDirectory = "/SPS/User/Images";

        #region Fields
        private string _objectTypeName;
        private string _objectClassName;
        private string _objectAttributeName;        
        #endregion

		#region Browser Designer Properties
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
            get {
                return _objectTypeName; }
            set {
                _objectTypeName = value; }
        }
        
		[Browsable(true)]
		[Category("SPS Data Source")]
        [Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
        {
            get {
                return _objectClassName; }
            set {
                _objectClassName = value; }
        }

        [Browsable(true)]
		[Category("SPS Data Source")]
        [Description("The attribute to be bound to the control.")]
        public string SpsAttribute
        {
            get {
                return _objectAttributeName;  }
            set {
                _objectAttributeName = value; }
		}

        /// <summary>
        /// Recomputed through the schema reader on every access.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return SPSObjectBoundValidator.IsValid( this );
            }
        }

		/// <summary>
		/// Returns null when no container encloses the control.
		/// </summary>
		public SPSObject DataObject {
            get { 
				ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer( this );
				return container == null ? null : container.SpsObject;
            }
        }

        protected ISPSBoundControlsContainer Container
        {
            get
            {
                return SPSBoundControlsContainerHelper.GetContainer( this );
            }
        }

        /// <summary>
        /// Hides the base property. It turns the escaped angle brackets back into characters, turns
        /// &lt;BR&gt;/&lt;br&gt; into CRLF, and turns &amp;nbsp; into a space. Because &amp;lt; and
        /// &amp;gt; are replaced first, "&amp;lt;br&amp;gt;" becomes "&lt;br&gt;" and then a line
        /// break.
        /// </summary>
        public new string TextPlain
        {
            get
            {

				return base.TextPlain.Replace( "&lt;","<" )
					.Replace( "&gt;", ">" )
					.Replace( "<BR>", "\r\n" )
					.Replace( "<br>", "\r\n" )
					.Replace( "&nbsp;", " " );

			}
        }
        #endregion
        
        #region Events
        
        /// <summary>
        /// Sets the image directory, uses fixed table layout, and hides the inner text window's
        /// border.
        /// </summary>
        protected override void InitializeRichTextBox()
        {
            base.InitializeRichTextBox();

			UploadedFilesDirectory = _defaultImageDirectory;

            this.Style.Add("table-layout", "fixed");

			TextWindow.BorderColor = Color.Transparent;
			TextWindow.BorderStyle = BorderStyle.Solid; 
			TextWindow.BorderWidth = Unit.Pixel( 0 );
		}

        /// <summary>
        /// Wires the Load and TextChanged handlers. The required state is updated only when the
        /// binding is valid.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Load += new EventHandler(SpsTextBox_Load);

            TextChanged += new TextChangedEventHandler(SpsRichTextBox_TextChanged);
			
			if (IsValid)
            {
                SPSBoundControlsHelper.UpdateRequiredState( this, null );
			}
		}

        /// <summary>
        /// Subscribes on every load, because handlers are not kept across requests.
        /// </summary>
        protected override void OnLoad(EventArgs e)
       {
            base.OnLoad(e);
            if (Container != null)
            {
                Container.DataObjectChanged += new DataObjectChangedEventHandler(
                    Container_DataObjectChanged);
            }            
        }

        /// <summary>
        /// Validity is checked again just before rendering. A failing binding empties the text,
        /// locks the editor, and both shows and traces the encoded validator message.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (!IsValid)
            {
                Text = string.Empty;
                string description = SPSObjectBoundValidator.GetErrorMessage( this.ID, this );

                ReadOnly = true;

                ToolTip = GRM.GetString("Error.Evaluating.Expression") +
                    HtmlEncoder.HtmlEncode(description);
                Trace.WriteLine(
                    GRM.GetString("Error.Evaluating.Expression") +
                    HtmlEncoder.HtmlEncode(description),
                    "BOUNDCONTROL");
            } 

            // Runs before base.OnPreRender so that the value and colors are final when the base
            // prepares output.
            RefreshControl();
            base.OnPreRender(e);

            // Exposes the binding names as element attributes.
            this.Attributes["ClassName"] = this.SpsClass;
            this.Attributes["AttributeName"] = this.SpsAttribute;
        }

        /// <summary>
        /// Only the Apply and Refresh events re-evaluate the control.
        /// </summary>
        private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            if (e.ControlEvent == ControlEvent.ApplyFired ||
                e.ControlEvent == ControlEvent.RefreshFired)
            {
                RefreshControl();
            }
        }

        /// <summary>
        /// Registers the shared script for every instance, valid or not. An invalid binding then
        /// stops at read-only with no value loaded.
        /// </summary>
        private void SpsTextBox_Load(object sender, EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/BaseTextBox.js", false);

            if (!IsValid)
			{
				ReadOnly = true;
				return;
			}

            // Firefox gets an input listener plus a blur handler. Other browsers get an
            // onpropertychange attribute.
            if (Valnonex.Web.UI.Controls.Utility.ClientRequestHelper.IsFirefox(Page))
            {
                RegisterFFOnPropertyChangeScript();
                this.ClientSideEvents.Blur = "OnBlur";
            }
            else
            {
                this.Attributes.Add("onpropertychange", "OnChangeHandlerTextBox(this)");
            }
            // For example, class "Person" and attribute "Notes" give "g_Person_Notes".
            this.Attributes.Add("GlobalVar", String.Format("g_{0}_{1}", SpsClass, SpsAttribute));

            try
            {
                // A missing form field means nothing was posted for this editor, so the stored
                // value is loaded. A posted value is left for the TextChanged handling.
                if (Page.Request.Form[UniqueID] == null)
                {
                    ReadValueFromDataObject();
                }

                // The container's security result is used directly as the read-only flag.
                ReadOnly = SPSBoundControlsContainerHelper.GetContainer( this ).CheckSecurity( this );

            }
            catch (Exception exception)
            {
                // A binding failure does not stop the page. It is traced and shown as the tooltip.
                Trace.WriteLine(
                    string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID,
                        SpsClass, SpsAttribute, exception.Message), "BOUNDCONTROL");
                ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(exception.Message);
            }
        }

        /// <summary>
        /// A null or empty stored value becomes an empty string; anything else becomes its ToString
        /// form.
        /// </summary>
        private void ReadValueFromDataObject()
        {
            object value = this.DataObject[_objectClassName][_objectAttributeName];

            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                this.Text = value.ToString(); 
            }
            else
            {
                this.Text = string.Empty;
            }
        }

        /// <summary>
        /// Keyed by ClientID, so each editor registers its listener once. The script adds nothing
        /// if the element is not found.
        /// </summary>
        private void RegisterFFOnPropertyChangeScript()
        {
            Page.ClientScript.RegisterStartupScript(
                        this.GetType(),
						"RegisterOnPropertyChangeEvent" + ClientID,
                        String.Format(@"var oElement = document.getElementById('{0}');
				if (oElement)
				{{
					oElement.addEventListener('input', function () 
					{{ 
						ChangeHandlerTextBox(this);
					}},false);
				}}", ClientID), true);
        }

        /// <summary>
        /// Writes the edited text back to the data object. A validation problem rolls the text back
        /// and appends a row error, while an unexpected exception rolls back and sets the tooltip.
        /// </summary>
        private void SpsRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                SPSReaderAttribute sphereAttribute = GetSchemaAttribute(_objectAttributeName);
                object userData = DBNull.Value;
                string errorString = string.Empty;
                try
                {
                    // If the value is DBNull and the schema forbids nulls, the localized exception
                    // is thrown and caught just below, where it becomes errorString.
                    userData = this.Text;
                    if (userData == DBNull.Value)
                    {
                        //DBNull value
                        if (sphereAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
                        {
                            throw new Exception(string.Format(GRM.GetString("BoundControls.SpsTextBox.DBNullNotAllowed"),
                                GetAttributeDisplayName(sphereAttribute)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorString = ex.Message;
                }

                if (errorString == string.Empty)
                {
                    WriteRichTextBoxValue(userData);
                }
                else
                {
                    WriteRichTextBoxValueRollBack();
                    // The message adds the class name and display name, followed by
                    // "(class.attribute)".
                    errorString = string.Format("\n{0}\n{1} = '{2}', {3} = '{4}'. ({5}.{6})",
                        errorString, GRM.GetString("BoundControls.SpsTextBox.ClassName"), _objectClassName, GRM.GetString("BoundControls.SpsTextBox.AttributeName"),
                        GetAttributeDisplayName(sphereAttribute), _objectClassName, _objectAttributeName);

                    SetDataSetError(errorString);
                }
            }
            catch (Exception ex)
            {
                WriteRichTextBoxValueRollBack();

                Trace.WriteLine(
                    string.Format("Failed to update data. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID,
                        SpsClass, SpsAttribute, ex.Message), "BOUNDCONTROL");
                ToolTip = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
            }
        }

		/// <summary>
		/// The write is wrapped in BeginEdit/EndEdit on the class object.
		/// </summary>
		private void WriteRichTextBoxValue( object userData )
		{
			DataObject[_objectClassName].BeginEdit();
			DataObject[_objectClassName][_objectAttributeName] = userData;
			DataObject[_objectClassName].EndEdit();
		}

        /// <summary>
        /// Restores Text from the data object, but only when both binding names are set.
        /// </summary>
        private void WriteRichTextBoxValueRollBack()
        {
            if (!string.IsNullOrEmpty(_objectClassName) && !string.IsNullOrEmpty(_objectAttributeName))
            {
                object userData = DataObject[_objectClassName][_objectAttributeName];

                this.Text = userData.ToString();
            }

        }

        /// <summary>
        /// Returns an empty string when lookup fails or no display name is defined. The cause is
        /// traced and not thrown to the caller.
        /// </summary>
        private string GetAttributeDisplayName(SPSReaderBase schemaAttribute)
        {
            string displayAttributeName = string.Empty;
            try
            {
                displayAttributeName = schemaAttribute.CultureInfo();

                if (displayAttributeName == string.Empty)
                    throw new Exception("No display name was defined for this attribute");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Failed to get attribute display name. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.",
                    ID, SpsClass, SpsAttribute, ex.Message + ". " + ex), "BOUNDCONTROL");
            }
            return displayAttributeName;
        }

        /// <summary>
        /// On failure the attribute lookup traces the error, locks the editor and returns null.
        /// </summary>
        private SPSReaderAttribute GetSchemaAttribute(string objectAttributeName)
        {
            try
            {
				SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection( _objectClassName );
				return attributeCollection[objectAttributeName];
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    string.Format("Failed to get attribute. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.",
                    ID, SpsClass, SpsAttribute, ex.Message + ". " + ex), "BOUNDCONTROL");

                ReadOnly = true;

                return null;
            }
        }

        /// <summary>
        /// Prepends the new message to the existing row error unless that error already contains
        /// it. For example, existing "\nA" plus "B" gives "\nB\n\nA", and sending "B" again leaves
        /// it unchanged.
        /// </summary>
        private void SetDataSetError(string errorString)
        {
            errorString = string.Format("\n{0}", errorString);
            if (DataObject[_objectClassName].RowError.IndexOf(errorString) < 0)
            {
                errorString += "\n" + DataObject[_objectClassName].RowError;
                DataObject[_objectClassName].RowError = errorString;
            }
        }
        #endregion

        #region Public methods
        
		/// <summary>
		/// Skipped on callbacks. A valid binding reloads the stored value, and an invalid one
		/// forces read-only.
		/// </summary>
		public virtual void RefreshControl()
        {
            if (Page.IsCallback)
                return;

            if (IsValid)
            {
                ReadValueFromDataObject();
            }
			else
			{
				ReadOnly = true;
			}

            // Read-only uses a light gray border and gray text; editable uses a C1C1C1 border and
            // black text.
            if( ReadOnly )
			{
                BorderColor = Color.LightGray;
                BorderWidth = 1;
				ForeColor = Color.Gray;
			}
			else
			{
				BorderColor = Color.FromArgb(0xC1, 0xC1, 0xC1);
				BorderWidth = 1;
				ForeColor = Color.Black;
			}

        }

        /// <summary>
        /// The interface's ReadOnly maps straight to the editor's own ReadOnly.
        /// </summary>
        bool ISPSControl.ReadOnly
        {
            get {
                return base.ReadOnly; }
            set {
                base.ReadOnly = value; }
        }
        #endregion
    }
}
