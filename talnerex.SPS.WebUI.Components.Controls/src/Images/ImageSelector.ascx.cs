/*
 * Server control that renders a text box and a '...' button in a one-row table, and keeps the
 * chosen image path in a hidden field named from its client ID. A context provider is created by
 * reflection from the type name held in view state. Its context string and that type name are
 * placed as dialog parameters on the button for the client script. On postback, OnLoad compares
 * the posted hidden-field value with the stored ImagePath and raises ValueChanged when they
 * differ. ImageSelectorHelper is registered for Ajax and offers path normalization and an
 * existence check limited to the images root. BaseImage renders PNG or alpha images as a div that
 * uses an alpha image loader filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Ajax;
using Valnonex.Web.UI.Controls.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Components.Controls.Images
{
    public class BaseImage : System.Web.UI.HtmlControls.HtmlImage
    {
        /// <summary>
        /// Gets or sets the alpha rendering.
        /// </summary>
        /// <value>The alpha rendering.</value>
        public bool AlphaRendering
        {
            get
            {
                return ViewState["alpha"] != null ? (bool)ViewState["alpha"] : false;
            }
            set
            {
                ViewState["alpha"] = value;
            }
        }
        
        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // The non-short-circuit | evaluates both sides, so Src is read even when
            // AlphaRendering is true. A .png source or AlphaRendering produces an empty DIV whose
            // style loads the image through the AlphaImageLoader filter; width and height fall
            // back to 24 when they are not above zero.
            if(AlphaRendering | Src.EndsWith(".png"))
            {
                writer.WriteBeginTag("DIV");
                writer.WriteAttribute("id", this.ClientID);
                string style = string.Format("position:relative; width:{0}; height:{1}; filter:progid:DXImageTransform.Microsoft.AlphaImageLoader(src='{2}', sizingMethod='scale');",Width > 0 ? Width:24, Height > 0 ? Height:24, this.Src); 
                writer.WriteAttribute("STYLE",style);
                writer.Write('>');
                writer.WriteEndTag("DIV");
            }
            else
            {
                base.Render(writer);
            }
        }
    }

    [ToolboxData("<{0}:ImageSelector runat=server></{0}:ImageSelector>")]
    public class ImageSelector : Table, INamingContainer
    {
		private static readonly ResHelper Res = GRM.GetHelper(typeof(ImageSelector));

		protected Button SelectBtn;

	    /// <summary>
	    /// Becomes true once ImagePath is assigned during this request; OnPreRender registers the
	    /// hidden field a second time only while it is still false.
	    /// </summary>
	    private bool _isLoaded;
		protected TextBox ImageName = new TextBox();
		private IImageSelectorContextProvider _contextProvider;
	    /// <summary>
	    /// True while the provider type was chosen by the control itself rather than assigned
	    /// through ContextProviderType; only then may setting ImageSize switch to the icon
	    /// provider.
	    /// </summary>
	    private bool _systemProvider = true;

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageSelector"/> class.
        /// </summary>
        public ImageSelector()
        {
			ImageName = new TextBox { ID = "ImageName" };
            ShowSelectButton = true;
	        // Starts with the base provider. SetContextProviderType goes through the
	        // ContextProviderType setter, which clears _systemProvider, and then sets the flag
	        // back to true.
	        SetContextProviderType(typeof(BaseImageSelectorContextProvider));
		}

        #endregion constructor

		protected IImageSelectorContextProvider ContextProvider
		{
			get
			{
				// Created on first use from ContextProviderType and cached on the instance, so
				// changing the type afterwards does not replace a provider that already exists.
				return _contextProvider ?? (_contextProvider = ImageSelectorHelper.GetContextProviderByTypeName(ContextProviderType));
			}
		}

		#region properties

		/// <summary>
		/// Gets or sets whether a 'Select' button should be displayed.
		/// </summary>
		[Browsable(true)]
		[Category("Control Bar")]
		[Description("True if a 'Select' button should be displayed.")]
		public bool ShowSelectButton
		{
			get;
			set;
		}

		/// <summary>
		/// Is post back true if it is set already.
		/// </summary>
		/// <value></value>
		private bool IsPostBack
		{
			get
			{
				// Only the first read during the control's life returns false; that read stores a
				// marker in view state, so later reads, including reads on postbacks, return true.
				if (this.ViewState["IsPostBask"] == null)
				{
					this.ViewState["IsPostBask"] = "loaded";
					return false;
				}
				return true;
			}
		}

		public string ImageSize
		{
			get { return Convert.ToString(ViewState["ImageSize"]); }
			set
			{
				ViewState["ImageSize"] = value;
                // A non-empty size selects IconSelectorContextProvider only while the provider was
                // not set explicitly, so an assigned ContextProviderType is kept whichever of the
                // two is set first.
                if (!string.IsNullOrEmpty(value) && _systemProvider)
			    {
			        SetContextProviderType(typeof (IconSelectorContextProvider));
			    }
			}
        }

        [Obsolete("Property RootPath is obsolete and is not used anymore", false)]
        public string RootPath { get; set; }
		
		public string ContextProviderType
		{
			get { return Convert.ToString(ViewState["ContextProviderType"]); }
			set
			{
				// Kept in view state so the type survives postbacks; an assignment from outside
				// marks the provider as explicit.
				ViewState["ContextProviderType"] = value;
			    _systemProvider = false;
			}
		}

		public string OnChange
		{

			get { return Convert.ToString(ViewState["OnChange"]); }
			set
			{
				ViewState["OnChange"] = value;
			}
		}

		public bool ReturnFullPath
		{
			get
			{
                object returnFullPath = ViewState["ReturnFullPath"];
				if(returnFullPath == null)
				{
					return false;
				}

				return (bool)returnFullPath;
			}
			set
			{
				ViewState["ReturnFullPath"] = value;
			}
		}

        /// <summary>
        /// Gets or sets the image path.
        /// </summary>
        /// <value>The file path.</value>
		public string ImagePath
		{
			get { return Convert.ToString(ViewState["ImageFullPath"]); }
			set
			{
				// Stored under the ImageFullPath key; assigning it marks the value as loaded for
				// this request.
				ViewState["ImageFullPath"] = value;
				_isLoaded = true;
			}
		}

		public string SelectedImage
		{
			// Reads the raw posted hidden-field value straight from the request, so it is null
			// when the field was not posted.
			get { return Page.Request[ImageFieldId]; }
		}

		private string ImageFieldId
		{
			// Example: a ClientID of ctl00_Img gives ImageFieldctl00_Img.
			get { return "ImageField"+this.ClientID; }
		}

		public bool ReadOnly
		{

			get { return (bool?) ViewState["_ReadOnly"] ?? false; }
			set { ViewState["_ReadOnly"] = value; }
		}

		#endregion properties

		protected void SetContextProviderType(Type value)
		{
            // Order matters here: the setter clears _systemProvider, so the flag is restored
            // afterwards to mark the type as chosen by the control.
            ContextProviderType = value.FullName;
            _systemProvider = true;
		}

        private static string GetPageString(string id)
        {
			return Res.GetTypeString(id);
        }

	    public event EventHandler<EventArgs> ValueChanged;

		private void OnValueChanged()
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, new EventArgs());
			}
		}

        #region overloaded methods

        /// <summary>
        /// Creating Child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
            // Builds a single row, with the text box in a full-width cell and the button in a
            // second cell. When hidden, the button stays in the control tree and is only styled
            // display:none, so it is still rendered with its attributes.
            var row = new TableRow();
			var cell = new TableCell();
			cell.Attributes.Add("class", "fullWidth");
			cell.Controls.Add(ImageName);
			ImageName.Attributes.Add("class", "spsTextBox");
			row.Cells.Add(cell);

			SelectBtn = new Button
				{
					Text = "...",
					ID = "SelectBtn"
				};

			SelectBtn.Attributes.Add("class", ReadOnly ? "defaultSubmitInputDisabled" : "defaultSubmitInput");

			if (ReadOnly || !ShowSelectButton)
			{
				SelectBtn.Style.Add("display", "none");
			}

			var checkBoxCell = new TableCell
			                   	{
			                   		CssClass = "lookupButtonCell"
			                   	};
			checkBoxCell.Controls.Add(SelectBtn);
			row.Cells.Add(checkBoxCell);

			Rows.Add(row);
        }

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

			// On postback the posted hidden field value replaces the stored path, and only then is
			// ValueChanged raised.
			if (IsPostBack && ImagePath != Page.Request[ImageFieldId])
			{
				ImagePath = Page.Request[ImageFieldId];				
				OnValueChanged();
			}
        }

        /// <summary>
        /// Raises the PreRender event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Spacing and padding are zeroed before the print check, so they apply in both modes.
            CellSpacing = 0;
            CellPadding = 0;
            // In print view no hidden field, scripts or button attributes are registered; Render
            // then writes only the path text.
            if (PrintViewHelper.IsContainerForPrint(this)) return;

            // This field carries ImagePath to the client; on the next postback OnLoad reads it
            // back under the same name.
            Page.ClientScript.RegisterHiddenField(ImageFieldId, ImagePath);
	        // Dialog parameters are name=value pairs joined with &. Example:
	        // contextProvider=<provider full name>&context=16x16 when the icon provider sees an
	        // ImageSize of 16x16. The context pair is left out when the provider returns null or
	        // empty.
	        var dialogParams = new List<string>{string.Format("{0}={1}", ImageSelectorHelper.ContextProviderParameter, ContextProviderType)};
	        var context = ContextProvider.GenerateContext(this);
	        if (!string.IsNullOrEmpty(context))
	        {
				dialogParams.Add(string.Format("{0}={1}", ImageSelectorHelper.ContextParameter, context));
	        }
			base.OnPreRender(e);

			var dialogParameters = string.Join("&", dialogParams.ToArray());
			SelectBtn.Attributes.Add("imageNameTxtId", ImageName.ClientID);
			SelectBtn.Attributes.Add("dialogParameters", dialogParameters);
			SelectBtn.Attributes.Add("returnFullPath", Convert.ToString(ReturnFullPath));

            RegisterScriptFiles(Page);
            if (!_isLoaded)
            {
                Page.ClientScript.RegisterHiddenField(ImageFieldId, ImagePath);
            }

			// The client handler receives the button element, which carries the imageNameTxtId,
			// dialogParameters and returnFullPath attributes set above.
			SelectBtn.Attributes.Add("onclick", "return SPS.ImageSelector.SelectImage(this);");

			// The block is registered under one key per page type, so with several selectors on a
			// page only the first registration's ReadOnly value is emitted.
			Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "_isReadonly",
			                                            string.Format("<script>_isReadonly={0}</script>", ReadOnly.ToString().ToLower()));
        }

        protected override void OnInit(EventArgs e)
        {
            // Lets the client call the AjaxMethod members IsPathValid and GetUrl.
            Ajax.Utility.RegisterTypeForAjax(typeof(ImageSelectorHelper));
            base.OnInit(e);
        }

	    #endregion overloaded methods


		/// <summary>
		/// Renders the end tag of the control.
		/// </summary>
		/// <param name="writer">The HTML writer.</param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			// The attach script is written after the table's end tag, so it follows the text box
			// in the page markup.
			base.RenderEndTag(writer);

			if (PrintViewHelper.IsContainerForPrint(this)) return;

			//FB44199 : IE7 clears generated HTML, so textbox placeholder is created this way 
			//to guarantee that it exists within source code of a document

			if (!ClientRequestHelper.IsIE(Page))
			{
				writer.Write(string.Format(@"
				<script>
					function AttachHandler_{0}()
					{{
						SPS.ImageSelector.Attach('{0}', '{1}');
					}}

					if (document.addEventListener) 
					{{
						document.addEventListener('DOMContentLoaded', AttachHandler_{0}, false);
					}}
				</script>", ImageName.ClientID, ImageFieldId));
			}
			else
			{
				writer.Write(string.Format(@"
				<script>
					document.attachEvent('onreadystatechange', AttachHandler_{0});
					function AttachHandler_{0}() {{
						if(document.readyState=='complete') {{
							SPS.ImageSelector.Attach('{0}', '{1}');
						}}
					}}
				</script>", ImageName.ClientID, ImageFieldId));
			}

			if (!string.IsNullOrEmpty(OnChange))
			{
				// OnChange is inserted as is into a double-quoted script string, so it must not
				// contain a double quote.
				writer.Write(string.Format(@"<script>SPS.ImageSelector.AttachEvent('valueChanged', ""{0}"")</script>", OnChange));
			}
		}

		/// <summary>
		/// Renders the contents of the control to the specified writer. This method is
		/// used primarily by control developers.
		/// </summary>
		/// <param name="writer">A <see cref="System.Web.UI.HtmlTextWriter"/> that represents the output
		/// stream to render HTML content on the client.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Print view writes only the stored path as text in a div with class
			// imageSelectorPrint, in place of the table.
			if (PrintViewHelper.IsContainerForPrint(this))
			{
				HtmlGenericControl valueDiv = new HtmlGenericControl("div");
				valueDiv.Attributes["class"] = "imageSelectorPrint";
				valueDiv.InnerText = ImagePath;

                StringBuilder sbRenderingDiv = new StringBuilder();
                HtmlTextWriter imagePrintWriter = new HtmlTextWriter(new StringWriter(sbRenderingDiv));
                valueDiv.RenderControl(imagePrintWriter);
                
                writer.Write(sbRenderingDiv.ToString());
			}
			else
                base.Render(writer);
		}

		public static void RegisterScriptFiles(Page page)
		{
			// ImageSelector.js is registered with the localized Header.Text string passed as the
			// value for _headerTextGlb.
			ScriptHelper.RegisterScriptFile(page, "/SPS/Utility/ServerFileBrowser/ImageSelector.js", false, new []{"_headerTextGlb"}, new []{GetPageString("Header.Text")});
			ScriptHelper.RegisterScriptFile(page, "/SPS/Controls/GlobalControl.js", false);
			ScriptHelper.RegisterScriptFile(page, "/SPS/_Scripts/Global.js", false);
		}
	}

	public class ImageSelectorHelper
	{
		public const string ImagesRoot = "/SPS/Images";
		public const string ContextProviderParameter = "contextProvider";
		public const string ContextParameter = "context";

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public bool IsPathValid(string path)
		{
			var request = HttpContext.Current.Request;
			// Both paths are mapped and run through GetFullPath, so relative segments are resolved
			// before the check that the file lies under the images root.
			var rootFolder = Path.GetFullPath(request.MapPath(ImagesRoot));
			var filePath = Path.GetFullPath(request.MapPath(GetUrl(path)));
			if (!IsInsideFolder(filePath, rootFolder))
			{
				return false;
			}
			return File.Exists(filePath);
		}

		private static bool IsInsideFolder(string filePath, string folder)
		{
			// The trailing separator keeps a sibling folder that shares the name prefix, such as
			// an Images2 folder, from counting as inside; case is ignored.
			var prefix = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return filePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public string GetUrl(string path)
		{
			// Example: Icons\16x16\a.png becomes /Icons/16x16/a.png and then
			// /SPS/Images/Icons/16x16/a.png. A path that already starts with /SPS/Images is kept,
			// and that prefix test is case-sensitive.
			path = "/" + path.Replace('\\', '/').Trim('/');
			if (!path.StartsWith(ImagesRoot))
			{
				path = ImagesRoot + path;
			}
			return path;
		}

		public static IImageSelectorContextProvider GetContextProviderByTypeName(string typeName)
		{
			// An empty type name, including one never stored in view state, raises an
			// ApplicationException.
			if (string.IsNullOrEmpty(typeName))
			{
				throw new ApplicationException("Can not create context provider for the ImageSelector control. Provider's type is missing");
			}

			// A name that Type.GetType cannot resolve makes CreateInstance throw before the check
			// below is reached. A type that is found but does not implement the interface yields
			// null from the as cast and leads to the second exception.
			var provider = Activator.CreateInstance(Type.GetType(typeName)) as IImageSelectorContextProvider;

			if (provider == null)
			{
				throw new ApplicationException("Can not create context provider for the ImageSelector control. " +
					string.Format("'{0}' is not a valid IImageSelectorContextProvider", typeName));
			}

			return provider;
		}
	}

    [Obsolete]
	public class SPSImageSelector : BoundControls.SPSImageSelector
	{
	}
}
