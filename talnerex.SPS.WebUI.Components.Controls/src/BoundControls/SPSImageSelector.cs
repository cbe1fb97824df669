/*
 * Binds an image selector to one attribute of an SPS object, read into ImagePath and written back
 * when the value changes. The object comes from the enclosing bound-controls container, and its
 * row is addressed by SpsClass and the container's FragmentIndex, with SpsAttribute as the column.
 * OnInit hooks Load and ValueChanged. Load copies the stored value unless the form posted one for
 * this control, and sets ImageName read-only from the container's security check. A change is
 * checked against the schema attribute and written inside BeginEdit/EndEdit. On failure the
 * displayed path is restored from the object and the message is added to the row's RowError. Apply
 * and Refresh events from the container reload and restyle the control.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using Infragistics.WebUI.WebDataInput;
using talnerex.SPS.WebUI.Components.Controls.Images;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SPSImageSelector : ImageSelector, ISPSAttributeControl, ISPSControl
	{
		public SPSImageSelector() {
			// The context provider type is set before any lifecycle step runs.
			SetContextProviderType(typeof(SPSImageSelectorContextProvider));
		}

		#region ISPSAttributeControl Members

		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType {
			get;
			set;
		}

		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass {
			get;
			set;
		}

		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The attribute to be bound to the control.")]
		public string SpsAttribute {
			get;
			set;
		}

		public bool IsValid {
			get { return SPSObjectBoundValidator.IsValid(this); }
		}

		/// <summary>
		/// Null when no container encloses the control.
		/// </summary>
		public SPSObject DataObject {
			get {
				ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer(this);
				return container == null ? null : container.SpsObject;
			}
		}

		public int FragmentIndex {
			get { return SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex; }
		}

		#endregion

		protected void SPSImageSelector_Load(object sender, EventArgs e) {
			try {
				//hack: don't overwrite value if text has been set through post
				if (Page.Request.Form[UniqueID] == null) {
					ReadValueFromDataObject();
				}
				// A true result from the container's security check makes the image name field
				// read-only.
				ImageName.ReadOnly = SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
			} catch (Exception ex) {
				// A load failure leaves the control on the page and shows the HTML-encoded message
				// in its tooltip.
				TraceException(ex);
				ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}
		}

        private void ReadValueFromDataObject()
        {            
				// A non-string value, DBNull included, becomes null through "as" and so an empty
				// path.
				string attributeValue = DataObject[SpsClass, FragmentIndex][SpsAttribute] as string;
				this.ImagePath = attributeValue ?? string.Empty;           
		}

		protected override void OnInit(EventArgs e) {
			base.OnInit(e);
			Load += new EventHandler(SPSImageSelector_Load);
            ValueChanged += new EventHandler<EventArgs>(SPSImageSelector_TextChanged);
            if (IsValid) {
                SPSBoundControlsHelper.UpdateRequiredState(this, null);
            }
            this.Attributes.Add("class", "ImageSelector");
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			if (Container != null) {
				// Container is looked up again on each access, and the handler is attached on
				// every load.
				Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
			}
		}

		private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e) {
			// Only Apply and Refresh trigger a reload; other container events are ignored.
			if ((e.ControlEvent == ControlEvent.ApplyFired) ||
				(e.ControlEvent == ControlEvent.RefreshFired))
				RefreshControl();
		}

		public virtual void RefreshControl() {
			// Nothing is reloaded or restyled during callbacks.
			if (Page.IsCallback) return;
			if (IsValid) {
                ReadValueFromDataObject();
			} else {
				// An invalid binding forces read-only before the styling below.
				ImageName.ReadOnly = true;
			}
			if (ImageName.ReadOnly) {
                ImageName.BorderColor = System.Drawing.Color.LightGray;
                ImageName.BorderStyle = BorderStyle.Solid;
                ImageName.BorderWidth = 1;
                ImageName.ForeColor = Color.Gray;
			} else {
                // An editable field gets a grey (193,193,193) solid 1px border with black text,
                // while a read-only one gets a light grey border with grey text.
                ImageName.BorderColor = Color.FromArgb(193, 193, 193);
                ImageName.BorderStyle = BorderStyle.Solid;
                ImageName.BorderWidth = 1;
                ImageName.ForeColor = System.Drawing.Color.Black;
			}

		}

		protected ISPSBoundControlsContainer Container {
			get { return SPSBoundControlsContainerHelper.GetContainer(this); }
		}

		/// <summary>
		/// On any schema lookup failure, traces it, makes ImageName read-only and returns null.
		/// </summary>
		protected SPSReaderAttribute GetSchemaAttribute(string objectAttributeName) {
			try {
				SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(SpsClass);
				return schemaAttributes[objectAttributeName];
			} catch (Exception ex) {
				TraceException(ex);
				ImageName.ReadOnly = true;
				return null;
			}
		}

		private void SPSImageSelector_TextChanged(object sender, EventArgs e) {
			try /* Evaluate */ {
				SPSReaderAttribute schemaAttribute = GetSchemaAttribute(SpsAttribute);

                // An empty or null path is checked against the attribute's null rule, and a
                // non-empty one against its length.
                var userData =  ImagePath;
					try /* Validate    */ {
                        if (string.IsNullOrEmpty(userData))
                        {
							if (schemaAttribute.AllowNull == AttributeAllowNull.NotAllowNull) {
								throw new Exception(string.Format(GRM.GetString("BoundControls.SpsTextBox.DBNullNotAllowed"), GetAttributeDisplayName(schemaAttribute)));
							}
                        }
                        else 
                        {
							// Length is enforced only for string-typed attributes. For example, a
							// 120-character path against length 50 is reported as its first 100
							// characters plus " ...".
							if ((schemaAttribute.AttributeValueType == AttributeType.StringType)
								&& (userData.Length > schemaAttribute.AttributeLength)) {
								string dataOutput = userData;
								if (dataOutput.Length > 100)
									dataOutput = dataOutput.Substring(0, 100) + " ...";
								throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), 
									dataOutput, GRM.GetString("BoundControls.SpsTextBox.TooLong")));
							}
						} 
						
						// Written only after validation passes; any throw from here on is caught
						// below.
						WriteTextBoxValue(userData);
					} catch (Exception writeEx) /* Write (validate) */ {
						// Restores the shown path from the object, then records class, attribute
						// display name and message in the row error.
						WriteTextBoxValueRollBack();
						string terr = string.Format("\n{0}\n{1} = '{2}', {3} = '{4}'. ({5}.{6})",
							writeEx.Message, GRM.GetString("BoundControls.SpsTextBox.ClassName"), SpsClass,
							GRM.GetString("BoundControls.SpsTextBox.AttributeName"), GetAttributeDisplayName(schemaAttribute), SpsClass, SpsAttribute);
						SetDataSetError(terr);
					}
			} catch (Exception evalEx) /* Evaluate expression */ {
				// The outer handler covers failures outside the inner one; it rolls back and
				// reports through the trace and tooltip instead of the row error.
				WriteTextBoxValueRollBack();
				TraceException(evalEx);
				ToolTip = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(evalEx.Message);
			}
		}

		protected void WriteTextBoxValue(object userData) {
			object currentValue = DataObject[SpsClass, FragmentIndex][SpsAttribute];
			// "==" on object compares references, so an equal but separate string still goes
			// through the edit.
			if (currentValue == userData) return;
			DataObject[SpsClass, FragmentIndex].BeginEdit();
			DataObject[SpsClass, FragmentIndex][SpsAttribute] = userData;
			DataObject[SpsClass, FragmentIndex].EndEdit();
		}


		private void WriteTextBoxValueRollBack() {
			// Without a binding there is nothing to restore from.
			if (string.IsNullOrEmpty(SpsClass) || string.IsNullOrEmpty(SpsAttribute)) return;
			try {
				var value = DataObject[SpsClass, FragmentIndex][SpsAttribute];
				// A DBNull value gives an empty path, while a read failure is recorded as a row
				// error.
				ImagePath = value.ToString();
			} catch (Exception setValueEx) {
				SetDataSetError(setValueEx.Message);
			}
		}

		protected void SetDataSetError(string errorString) {
			errorString = string.Format("\n{0}", errorString);
			// Prepends the new message to RowError unless already present. For example, RowError
			// "\nA" plus "B" gives "\nB\n\nA", and repeating "B" changes nothing.
			if (!DataObject[SpsClass, FragmentIndex].RowError.Contains(errorString)) {
				errorString = errorString + "\n" + DataObject[SpsClass, FragmentIndex].RowError;
				DataObject[SpsClass, FragmentIndex].RowError = errorString;
			}
		}

		/// <summary>
		/// Returns the empty string when the display name is empty or the call fails, after tracing
		/// the failure.
		/// </summary>
		protected string GetAttributeDisplayName(SPSReaderAttribute schemaAttribute) {
			string attributeDisplayName = string.Empty;
			try {
				attributeDisplayName = schemaAttribute.CultureInfo();
				if (attributeDisplayName == string.Empty) {
					throw new Exception("No display name was defined for this attribute");
				}
			} catch (Exception ex) {
				TraceException(ex);
			}
			return attributeDisplayName;
		}


		private void TraceException(Exception exception) {
			var message = string.Format("Failed to get attribute display name. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.",
				this.ID, SpsClass, SpsAttribute, exception.Message + ". " + exception);
			// Writes the control ID, binding and full exception to System.Diagnostics.Trace under
			// the BOUNDCONTROL category.
			Trace.WriteLine(message, "BOUNDCONTROL");
		}
	}
}
