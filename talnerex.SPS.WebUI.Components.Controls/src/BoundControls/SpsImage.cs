/*
 * Renders the value of one SPS data object attribute as an image inside a table, choosing the
 * image source by StorageMethod. The Load handler builds the table on each request: one row holds
 * the image, and in Database mode a second row holds an iframe pointing at the blob pipe page. The
 * image URL is either the blob pipe page with Action=Load or BaseImageUrl followed by the
 * attribute value. Validation failures and read errors are reported through the tooltip.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using System.Text;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class SpsImage : System.Web.UI.WebControls.Table, System.Web.UI.INamingContainer, ISPSAttributeControl
	{
		#region Variables

		protected string objectTypeName;			// Object (ObjectTypeName) of SPSObject
		protected string objectClassName;	// Class (Client, Locations, ...) of SPSObject
		protected string objectAttributeName;		// Attribute name (Name, First_name, ...) of SPSEntity
		protected string baseImageUrl;

        /// <summary>
        /// Never assigned within this class, so until a caller sets it, it holds the enum's zero
        /// value.
        /// </summary>
        private SpsImageStorageMethod _StorageMethod;
        /// <summary>
        /// Recreated on every call of the Load handler and placed in the first row.
        /// </summary>
        private System.Web.UI.WebControls.Image image;

		#endregion Variables

		#region Properties

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The object type within the SPS database that is to be bound to the control.")
        ]
		public string SpsType
		{
			get { return objectTypeName; }
			set { objectTypeName = value; }
		}

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The object class that contains the attribute to be bound to the control.")
        ]
		public string SpsClass
		{
			get { return objectClassName; }
			set	{ objectClassName = value; }
		}

		// BoundControls must implement the following members to bind itself with the SPSObject instance
        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The attribute to be bound to the control.")
        ]
		public string SpsAttribute
		{
			get { return objectAttributeName; }
			set { objectAttributeName = value; }
		}

		public bool IsValid
		{
			get
			{
				return SPSObjectBoundValidator.IsValid(this);
			}
		}

        [
            Browsable(true),
            Category("SPS Data Source"),
            Description("The base path applied to the value passed from the data object. E.g. http://MyImageServer/Images/")
        ]
		public string BaseImageUrl
		{
			get { return baseImageUrl; }
			set { baseImageUrl = value; }
		}

		public SPSObject DataObject
		{
			get
			{
				return SPSBoundControlsContainerHelper.GetContainer(this).SpsObject;
			}
		}

		public SpsImageStorageMethod StorageMethod
		{
			get { return _StorageMethod; }
			set { _StorageMethod = value; }
		}
		#endregion Properties

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public SpsImage()
		{
			// Default base path that Url storage mode puts in front of the attribute value.
			baseImageUrl = "/SPS/Images/Apps/";
		}

		#endregion Constructors

		#region Event Handlers

		protected override void OnInit(System.EventArgs e)
		{
			base.OnInit(e);

			Load += new System.EventHandler(SpsImage_Load);

		}

		protected override void OnPreRender(System.EventArgs e)
		{
			// An invalid binding only gets an error tooltip and a trace entry here; the control is
			// not disabled.
			if (!IsValid)
			{
				string message = SPSObjectBoundValidator.GetErrorMessage(this.ID, this);
				this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(message);
				System.Diagnostics.Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression") + message, "BOUNDCONTROL");
			}
			base.OnPreRender(e);
		}

		private void SpsImage_Load(object sender, System.EventArgs e)
		{

            // The image row is added before the validity check, so even an invalid binding renders
            // a table with an empty image.
            TableRow r = new TableRow();
            TableCell c = new TableCell();
            image = new System.Web.UI.WebControls.Image();
            c.Controls.Add(image);
            r.Cells.Add(c);
            Rows.Add(r);            

			if (!IsValid)
				return;

			// In Database mode, a second row embeds the blob pipe page for the same object, class
			// and attribute, without the Action=Load parameter that the image URL uses.
			if (StorageMethod == SpsImageStorageMethod.Database)
			{
				r = new TableRow();
				TableCell c2 = new TableCell();
				Literal lit = new Literal();
				lit.Text = String.Format("<IFRAME WIDTH=\"100\" SRC=\"/SPS/Pipes/BlobPipe.aspx?ObjectID={0}&ObjectTypeID={1}&Class={2}&Attribute={3}\"></IFRAME>", DataObject.ID, DataObject.TypeID, SpsClass, SpsAttribute);
				c2.Controls.Add(lit);
				r.Cells.Add(c2);
				Rows.Add(r);
			}

			try
			{
				if (StorageMethod == SpsImageStorageMethod.Database)
				{
					image.ImageUrl = String.Format("/SPS/Pipes/BlobPipe.aspx?ObjectID={0}&ObjectTypeID={1}&Class={2}&Attribute={3}&Action=Load", DataObject.ID, DataObject.TypeID, SpsClass, SpsAttribute);
				}
				else if (StorageMethod == SpsImageStorageMethod.Url)
				{
					// Example: the base /SPS/Images/Apps/ and the value logo.gif give
					// /SPS/Images/Apps/logo.gif. The two strings are joined as they are, with no
					// slash added or removed.
					image.ImageUrl = baseImageUrl + DataObject[objectClassName][objectAttributeName].ToString();
				}
				else
					throw new Exception("Unknown storage method.");
			}
			catch (Exception ex)
			{
				// Any storage method other than Database or Url ends up here through the thrown
				// exception, as do failures reading the attribute. In both cases the fresh image
				// keeps no URL.
				this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
			}

		}

		#endregion Event Handlers
	}
}
