using System;
using System.Data;
using System.ComponentModel;
using System.Web.UI.WebControls;

using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.DataLayer;
using System.Diagnostics;
using System.Web.UI;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	/// <summary>
	/// A label that represents a object attribute (that references/links to another fragment/object)
	/// </summary>
	public class SpsLiteralLink : Literal, ISPSAttributeControl
	{
		protected string objectTypeName;
		protected string objectClassName;
		protected string objectAttributeName;
		protected Guid objectClassID;

		protected DataRelation assocRelation;
		protected DataRelation dataRelation;
		
		protected string displayAttribute;
		protected string nullReferenceText;

		protected string referencedClassName;
		protected Guid referencedClassID;
		protected Guid referencedObjectID;
		protected Guid referencedObjectTypeID;
		protected DataRow referencedRow;

		//Properties
		#region Properties
		/// <summary>
		/// The object type that is bound to the control
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object type within the SPS database that is to be bound to the control.")]
		public string SpsType
		{
			get
			{
				return objectTypeName;
			}
			set
			{
				objectTypeName = value;
			}
		}

		/// <summary>
		/// The class that is bound to the control
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The object class that contains the attribute to be bound to the control.")]
		public string SpsClass
		{
			get
			{
				return objectClassName;
			}
			set
			{
				objectClassName = value;
			}
		}

		/// <summary>
		/// The attribute that is bound to the control
		/// </summary>
		[Browsable(true)]
		[Category("SPS Data Source")]
		[Description("The attribute to be bound to the control.")]
		public string SpsAttribute
		{
			get
			{
				return objectAttributeName;
			}
			set
			{
				objectAttributeName = value;
			}
		}

		/// <summary>
		/// Whether the binding expression of the control is valid
		/// </summary>
		public bool IsValid
		{
			get
			{
				return SPSObjectBoundValidator.IsValid(this);
			}
		}

		/// <summary>
		/// The attribute of the referend class that is to be displayed
		/// </summary>
		[Browsable(true)]
		[Category("SPS Link")]
		[Description("The attribute of the referenced class to be display.")]
		public string DisplayAttribute
		{
			get
			{
				return displayAttribute;
			}
			set
			{
				displayAttribute = value;
			}
		}

		/// <summary>
		/// The label that shows if no reference is found.
		/// </summary>
		[Browsable(true)]
		[Category("SPS Behavior")]
		[Description("The text to be displayed if no object is referenced.")]
		public string NullReferenceText
		{
			get
			{
				return nullReferenceText;
			}
			set
			{
				nullReferenceText = value;
			}
		}

        public SPSObject DataObject
        {
            get
            {                
                return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
            }
        }

        public int FragmentIndex
        {
            get
            {
                return SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex;
            }
        }

        protected Guid referencedFragmentID
        {
            get
            {
                // Only written when InitReferenceData finds a referenced row, so reading it before
                // that throws on the null-to-Guid unbox; it lives in ViewState so it is kept
                // across postbacks.
                return (Guid)ViewState["referencedFragmentID"];
            }
            set
            {
                ViewState["referencedFragmentID"] = value;
            }
        }
		#endregion

		#region Events

		// **************************************************************
		// *** Methods
		// ***    - IHTMLControlSupport
		// *******
		#region OnInit, Page_Load
		/// <summary>
		/// initialize the control - this performs the following actions:
		/// - it registers the event handler for the page load event.
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnInit Event</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			Load			+= new EventHandler(SpsLiteralLink_Load);
		}

		/// <summary>
		/// Exception handling is performed if there is a faulty expression string in the control property.
		/// Than the exception message ist displayed in the Label's Text property to inforn the developer. 
		/// </summary>
		/// <param name="e">An EventArgs object holding the event arguments of the OnPreRender Event</param>
		protected override void OnPreRender(EventArgs e)
		{
			if(!IsValid)
			{
				string errorMessage = SPSObjectBoundValidator.GetErrorMessage(this.ID,this);
				// The expression message is HTML-encoded because Literal writes Text into the page
				// as raw markup.
				this.Text = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(errorMessage);
				Trace.WriteLine("Error evaluating expression:" + errorMessage,"BOUNDCONTROL");
			}

			base.OnPreRender (e);
		}

		#endregion
		#endregion

		#region Logic
		/// <summary>
		/// Chooses the column to show from the referenced row. With DisplayAttribute "Name",
		/// "Expression_AttrName" is preferred when the table has it, otherwise "Name" is read; with
		/// no DisplayAttribute the object title expression is used.
		/// </summary>
		protected string BuildDisplayText(DataRow refRow)
		{
			//Logic to determine the attribute that is to be used for 
			//displaying the reference
			string displayAttributeName = null;

			//User has entered an attribute name
			if(displayAttribute != null && displayAttribute != string.Empty)
			{
				//the "expression" attribute of the referenced class
				string expressionDisplayAttribute = "Expression_Attr" + displayAttribute;

				//The ObjectExpression class also contains an expression column for
				//the referenced attribute, get that one
				if(refRow.Table.Columns.Contains(expressionDisplayAttribute))
					displayAttributeName = expressionDisplayAttribute;
				//No expression column for the attribute, get the normal attribute column
				else
					displayAttributeName = displayAttribute;
			}
			//No attribute entered, default to object title
			else
			{
				displayAttributeName = "Expression_ObjectTitle";
			}

			// Null and DBNull both fall back to NullReferenceText, so an empty reference and an
			// empty display value look the same.
			if(displayAttributeName != null && refRow[displayAttributeName] != DBNull.Value && refRow[displayAttributeName] != null)
				return HtmlEncoder.HtmlEncode(refRow[displayAttributeName].ToString());
			
			return NullReferenceText;
		}

		protected void InitReferenceData()
		{
			// Class and attribute names are resolved through the schema reader, so SpsClass and
			// SpsAttribute must name an existing class and attribute or this throws, and the Load
			// handler turns that into the error text.
			objectClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(objectClassName);
			SPSReaderAttribute attr = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID)[objectAttributeName];
			referencedClassID = attr.ReferencedClassID;
			referencedClassName = attr.ReferencedClassName;
            
			//Get the data row that the reference is pointing to
			referencedRow = GetReferencedFragmentRow();
			if (referencedRow != null)
			{
				// The referenced row must carry the "ID", "Expression-ObjectID" and
				// "Expression-TypeID" columns; a DBNull in any of them makes the Guid cast throw.
				referencedFragmentID = (Guid)referencedRow["ID"];
				referencedObjectID = (Guid)referencedRow["Expression-ObjectID"];
				referencedObjectTypeID = (Guid)referencedRow["Expression-TypeID"];
			}
		}

		/// <summary>
		/// Walks from the row at FragmentIndex of the owning class table through the association
		/// relation to the link row, then up the "-Data" relation to the referenced row.
		/// </summary>
		protected DataRow GetReferencedFragmentRow()
		{
			//Get the relationship between the 'link' and the referenced object
			assocRelation = DataObject.ObjectDataSet.Relations[string.Format("{0}.{1}", objectClassName, objectAttributeName)];

			//If the relationship does not exist
			if(assocRelation == null)
			{
				//...then add the related class to the object to create the relationship
				RelationHelper.AddRelatedClassToObject(DataObject,objectClassName,objectAttributeName,false);
				// Looked up again because the relation only exists after the related class has
				// been added to the data set.
				assocRelation = DataObject.ObjectDataSet.Relations[string.Format("{0}.{1}", objectClassName, objectAttributeName)];
			}
            dataRelation = DataObject.ObjectDataSet.Relations[string.Format("{0}.{1}-Data", objectClassName, objectAttributeName)];

            DataRow[] rows = DataObject.ObjectDataSet.Tables[objectClassName].Rows[FragmentIndex].GetChildRows(assocRelation);
            // With no link row, referencedRow keeps whatever value it had before this call.
            if(rows.Length > 0)
            {
                referencedRow = rows[0].GetParentRow(dataRelation);
            }

			return referencedRow;
		}
		#endregion

		// **************************************************************
		// *** CSharp EventMethods	
		#region event handlers
		// **************************************************************
		// *** Events
		// ***    - IHTMLControlSupport
		// *******
		private void SpsLiteralLink_Load(object sender, EventArgs e)
		{
			//Don't bind of control is invalid
			if(!IsValid)return;

			try
			{
				//Initialize reference data
				InitReferenceData();
				//Bind to display attribute
				if(referencedRow != null)
					Text = BuildDisplayText(referencedRow);
				else
					Text = NullReferenceText;
			}
			catch(Exception ex)
			{
				// Any binding failure is shown in place of the value instead of failing the page.
				this.Text = "Error evaluating expression:" + HtmlEncoder.HtmlEncode(ex.Message);
			}
			
		}
		#endregion
	
	}
}
