/*
 * Binds a text box to one attribute of a fragment row in the SPS object held by its enclosing
 * bound-controls container, reading the stored value into the text on load and writing edits back
 * when the text changes. On Load, AssignText formats the row value (date, currency, decimal, float
 * or plain) into the text, but only when the request carries no posted value for this control.
 * TextChanged and the Text setter both go through SetTextBoxValue, which converts the text
 * according to the schema attribute type and stores it inside BeginEdit/EndEdit. A failed
 * conversion reloads the text from the row and prepends the message to the row's RowError.
 * Rendering wraps the input in a fixed-layout table and, for currency values, adds a 22px cell
 * showing the default currency's code, symbol or image.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls {
    public class SpsTextBox : BaseTextBox, talnerex.SPS.WebUI.Components.Controls.BoundControls.ISPSAttributeControl, ISPSMultiFragmentControl, IMandatoryControl {

		#region Constants
        /// <summary>
        /// Digits after the decimal point in displayed currency text (an "F2" format) and the value
        /// sent to the client as the "Scale" attribute for currency fields.
        /// </summary>
        private const int _currencyFormatScale = 2;
        /// <summary>
        /// Decimal places passed to Decimal.Round for unbound currency-mode values, both when
        /// normalising text on load and when converting it for storage.
        /// </summary>
        private const int _currencyPrecision = 19;
        /// <summary>
        /// Digits used by the "F4" format when converting unbound currency-mode text, and the value
        /// sent to the client as "CurrencyScale".
        /// </summary>
        private const int _currencyScale = 4;
        
        #endregion Constants

        #region Attributes
        /// <summary>
        /// Used both to format a DateTime row value into the text and, via TryParseExact, to parse
        /// typed text back into a DateTime.
        /// </summary>
        protected string dateTimeFormat;
		protected string objectAttributeName;
		protected string objectClassName;
		protected string objectTypeName;
        /// <summary>
        /// Lazy cache behind the Attribute property; a null lookup result is not remembered, so the
        /// schema is queried again on the next access.
        /// </summary>
        private SPSReaderAttribute _attribute;
        /// <summary>
        /// Held in a plain field rather than ViewState, so it lasts only for the current request
        /// unless it is set again, for example from markup.
        /// </summary>
        private bool _isMandatory;
		#endregion Attributes

        #region Properties
        [Browsable(true),
        Category("SPS Data Source"),
        Description(@"A format string if the value is of type DateTime.
	d :08/17/2000
	D :Thursday, August 17, 2000
	f :Thursday, August 17, 2000 16:32
	F :Thursday, August 17, 2000 16:32:32
	g :08/17/2000 16:32
	G :08/17/2000 16:32:32
	m :August 17
	r :Thu, 17 Aug 2000 23:32:32 GMT
	s :2000-08-17T16:32:32
	t :16:32
	T :16:32:32
	u :2000-08-17 23:32:32Z
	U :Thursday, August 17, 2000 23:32:32
	y :August, 2000
	dddd, MMMM dd yyyy :Thursday, August 17 2000
	ddd, MMM d 'yy :Thu, Aug 17 '00
	dddd, MMMM dd :Thursday, August 17
	M/yy :8/00
	dd-MM-yy :17-08-00")]
		/// <summary>
		/// A format string if the value is type DateTime, according to the .NET format standard. See the general help for a complete description.
		/// </summary>
        public string DateTimeFormat {
			get {return dateTimeFormat;}
			set{dateTimeFormat = value;}
		}

        protected SPSReaderAttribute Attribute
        {
            // Resolves the schema entry for SpsAttribute on first use and keeps it; the class part
            // of the lookup comes from SpsClass inside GetSchemaAttribute.
            get { return _attribute ?? (_attribute = GetSchemaAttribute(SpsAttribute)); }
            set { _attribute = value; }
        }

		/// <summary>
		/// SpsType Property
		/// </summary>
		[Browsable(true),
        Category("SPS Data Source"),
        Description("The object type within the SPS database that is to be bound to the control.")]
		public String SpsType
		{
			get { return objectTypeName;}
			set { objectTypeName = value;}
		}
		/// <summary>
		/// SpsClass Property
		/// </summary>
		[Browsable(true),
        Category("SPS Data Source"),
        Description("The object class that contains the attribute to be bound to the control.")]
		public String SpsClass
		{
			get { return objectClassName;}
			set { objectClassName = value;}
		}

		/// <summary>
		/// ObjectAttribute Property
		/// </summary>
		[Browsable(true),
        Category("SPS Data Source"),
        Description("The attribute to be bound to the control.")]
		public String SpsAttribute
		{
			get { return objectAttributeName;}
			set { objectAttributeName = value;}
		}

        /// <summary>
        /// Returns true unconditionally, so every IsValid check in this class takes its valid
        /// branch.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        protected ISPSBoundControlsContainer Container
        {
            get
            {
                // Looked up again on every access rather than stored, so it reflects the control's
                // current place in the control tree.
                return SPSBoundControlsContainerHelper.GetContainer(this);
            }
        }

        /// <summary>
        /// Hides the base Text with new, so only assignments made through an SpsTextBox reference
        /// write through to the data object; assignments through a base-type reference only change
        /// the displayed text.
        /// </summary>
        public new string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                base.Text = value;
                // Writes through only when the control names an attribute and its container
                // supplies an object, so unbound boxes behave like a plain text box.
                if (!String.IsNullOrEmpty(SpsAttribute) && DataObject != null)
                {
                    SpsTextBox_TextChanged(this, new EventArgs());
                }
            }
        }

        private bool IsCurrencySymbolPositionSet()
        {
            // Tells an explicit After apart from the default, because the getter reports After
            // when nothing is stored; RenderBeginTag relies on this to decide whether to detect
            // the position from the culture.
            return ViewState["_CurrencySymbolPosition"] != null;
        }

        [Browsable(true), Category("Accessory"), Description("The position of currency symbol.")]
        public CurrencySymbolPositionType CurrencySymbolPosition
        {
            get
            {
                // Defaults to After when no position has been stored in ViewState.
                return (CurrencySymbolPositionType)(ViewState["_CurrencySymbolPosition"] ?? CurrencySymbolPositionType.After);
            }
            set
            {
                ViewState["_CurrencySymbolPosition"] = value;
            }
        }

        [Browsable(true), Category("Accessory"), Description("The type of currency symbol that must be shown.")]
        public CurrencySymbolType CurrencySymbol
        {
            get
            {
                // Defaults to showing the currency code when no symbol type has been stored.
                return (CurrencySymbolType)(ViewState["_CurrencySymbol"] ?? CurrencySymbolType.Code);
            }
            set
            {
                ViewState["_CurrencySymbol"] = value;
            }
        }

        /// <summary>
        /// When true, the box is treated as a currency field even if no schema attribute is bound.
        /// </summary>
        public bool IsCurrencyMode
        {
            get
            {
                return (bool)(ViewState["_IsCurrencyMode"] ?? false);
            }
            set
            {
                ViewState["_IsCurrencyMode"] = value;
            }
        }

        [Browsable(false)]
        public GlobalConfiguration.Currency DefaultCurrency
        {
            get
            {
                // Read from the global configuration on every access; its code, symbol and image
                // feed CurrentCurrencySymbol.
                return GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency;
            }
        }

	    private static readonly talnerex.SPS.WebUI.Resources.ResHelper _resource = talnerex.SPS.WebUI.Resources.GRM.GetHelper(typeof(talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsTextBox));


        [Browsable(true), Category("Accessory"), Description("Trim typed value.")]
        public bool Trim
        {
            get
            {
                // Defaults to false; when true, only the text passed for conversion and storage is
                // trimmed, and the displayed text keeps its whitespace.
                return (bool)(ViewState["_Trim"] ?? false);
            }
            set
            {
                ViewState["_Trim"] = value;
            }
        }

        private string CurrentCurrencySymbol
        {
            get
            {
                // Code maps to CurrencyCode and Symbol to CurrencySymbol; any other value,
                // including Image, yields CurrencyImage, which RenderBeginTag uses as an img src.
                if (CurrencySymbol == CurrencySymbolType.Code)
                {
                    return DefaultCurrency.CurrencyCode;
                }
                else if (CurrencySymbol == CurrencySymbolType.Symbol)
                {
                    return DefaultCurrency.CurrencySymbol;
                }
                else
                    return DefaultCurrency.CurrencyImage;
            }
        }

        private bool IsCurrencyType
        {
            get
            {
                if (IsCurrencyMode)
                    return true;
                else
#pragma warning disable 612, 618
                    return Attribute != null && Attribute.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.Currency;

#pragma warning restore 612, 618
            }
        }

        public SPSObject DataObject
        {
            get
            {
                    // Returns null rather than failing when the control sits outside any
                    // bound-controls container.
                    ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer(this);

                    if (container != null)
                        return container.SpsObject;
                    else
                        return null;
            }
        }

        public int FragmentIndex
        {
            get
            {
                // Unlike DataObject, this dereferences the container without a null check, so it
                // needs the control to sit inside a container.
                return SPSBoundControlsContainerHelper.GetContainer(this).FragmentIndex;
            }
        }

        public TextBoxAlign TextAlign
        {
            get
            {
                // Defaults to Left; OnPreRender right-aligns currency values whatever this is set
                // to.
                return (TextBoxAlign)(ViewState["_TextAlign"] ?? TextBoxAlign.Left);
            }
            set
            {
                ViewState["_TextAlign"] = value;
            }
        }

        #endregion Properties

		#region Constructor
        public SpsTextBox()
        {
		}

		#endregion Constructor

        #region Event Handlers
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Subscribes the load and change handlers once per request; SpsTextBox_Load then runs
            // when base.OnLoad raises Load.
            Load +=new EventHandler(SpsTextBox_Load);
            TextChanged += new EventHandler(SpsTextBox_TextChanged);
            if (IsValid)
            {
                // The same update runs again in OnLoad.
                SPSBoundControlsHelper.UpdateRequiredState<SpsTextBox>(this, null);
            }

            // Makes the input fill the table cell that RenderBeginTag draws around it, whose width
            // carries the control's Width.
            Style["width"] = "100%";
        }

        protected override void OnLoad(EventArgs e)
        {
            // Raises Load first, so SpsTextBox_Load has already read the value before the
            // container subscription below is made.
            base.OnLoad(e);

            if (Container != null)
            {
                // Lets Apply and Refresh actions on the container reload this box's text from the
                // data object.
                Container.DataObjectChanged += new DataObjectChangedEventHandler(Container_DataObjectChanged);
            }
            if (IsValid)
            {
                SPSBoundControlsHelper.UpdateRequiredState<SpsTextBox>(this, null);
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected override void OnPreRender(EventArgs e)
        {
            if (!IsValid)
            {
                base.Text = string.Empty;
                string errorMessage = SPSObjectBoundValidator.GetErrorMessage(ID, this);
                ReadOnly = true;
                ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(errorMessage);
                Trace.WriteLine(GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(errorMessage), "BOUNDCONTROL");
            }

            // Exposes a client-side variable name built from the bound names; for example, class
            // "Person" and attribute "Name" give "g_Person_Name", and a null name leaves an empty
            // segment.
            Attributes.Add("GlobalVar", string.Format("g_{0}_{1}", objectClassName, objectAttributeName));

            // Client attributes and CSS class are set before base.OnPreRender runs, so they are in
            // place for rendering.
            AttachClientAttributes();

            RefreshControl();

            base.OnPreRender(e);

            // Currency values are always right-aligned; Left gives left alignment, and any other
            // TextAlign value adds no text-align rule.
            if (IsCurrencyType || TextAlign == TextBoxAlign.Right)
            {
                Attributes.CssStyle.Add("text-align", "right");
            }
            else if (TextAlign == TextBoxAlign.Left)
            {
                Attributes.CssStyle.Add("text-align", "left");
            }

            // A multi-line text box renders as a textarea, and ASP.NET does not render MaxLength
            // for that mode, so the limit is copied into a maxlength attribute and enforced by
            // client script.
            if (TextMode == TextBoxMode.MultiLine && MaxLength > 0)
            {
                Attributes["maxlength"] = MaxLength.ToString();
                // The fixed type and key mean the startup script is registered only once per page,
                // however many boxes need it.
                Page.ClientScript.RegisterStartupScript(typeof(SpsTextBox), "fixTextAreaMaxLength", "$(fixTextAreaMaxLength);", true);
            }
        }

        /// <summary>
        /// Copies the schema attribute's value type, precision and scale onto the control, then
        /// emits client-side input constraints; nothing is set at all, and the base is not called,
        /// when the attribute cannot be resolved.
        /// </summary>
        protected override void SetConstraintAttributes()
        {
            if (IsValid)
            {
                SPSReaderAttribute attr = GetSchemaAttribute(objectAttributeName);

                if (attr != null)
                {
                    AttributeValueType = attr.AttributeValueType;
                    Precision = attr.Precision;
                    Scale = attr.Scale;

                    if (IsCurrencyType)
                    {
                        // Currency fields get decimal-only client checks: keypress validation
                        // through checkValue, the full decimal range as bounds, the schema
                        // precision, and a fixed display scale of two digits.
                        Attributes.Add("CurrencyScale", _currencyScale.ToString());
                        Attributes.Add("onkeypress", @"return checkValue(this, event);");
                        AddMaxValueAttribute(decimal.MaxValue.ToString());
                        AddMinValueAttribute(decimal.MinValue.ToString());
                        Attributes.Add("Precision", attr.Precision.ToString());
                        Attributes.Add("Scale", _currencyFormatScale.ToString());
                        Attributes.Add("isInteger", "false");
                        Attributes.Add("isDecimal", "true");
                    }
                    else
                    {
                        // Non-currency attributes use the base class's constraint attributes,
                        // driven by the type, precision and scale just copied.
                        base.SetConstraintAttributes();
                    }
                }
            }
        }

        /// <summary>
        /// Publishes identifiers to the client: class and type IDs resolved by name through the
        /// schema reader, the raw class and attribute names, and the ID of the current fragment
        /// row.
        /// </summary>
        protected virtual void AttachClientAttributes()
        {
            Attributes.Add("ClassID", SpsClass == null ? string.Empty : SPSDataEngineSchemaReader.ClassGetIDFromName(SpsClass).ToString());
            Attributes.Add("ClassName", SpsClass ?? string.Empty);

            Attributes.Add("AttributeName", SpsAttribute ?? string.Empty);

            var sFID = string.Empty;
            // FragmentID stays empty unless the class is bound, the object's data set has a table
            // for that class and the table has at least one row; then it takes the "ID" column of
            // the row at FragmentIndex.
            if (objectClassName != null)
            {
                if (DataObject != null && DataObject.ObjectDataSet.Tables[objectClassName] != null)
                {
                    if (DataObject.ObjectDataSet.Tables[objectClassName].Rows.Count > 0)
                    {
                        sFID = Convert.ToString(DataObject[objectClassName, FragmentIndex]["ID"]);
                    }
                }
            }
            Attributes.Add("FragmentID", sFID);

            Attributes.Add("ObjectTypeID", SpsType == null ? string.Empty : SPSDataEngineSchemaReader.TypeGetIDFromName(SpsType).ToString());
        }

        public override bool ReadOnly
        {
            get
            {
                return base.ReadOnly;
            }
            set
            {
                // Setting read-only puts the spsTextBoxDisabled marker in the class attribute;
                // clearing it removes only that token, which may leave surrounding spaces.
                if (value)
                {
                    Attributes.Add("class", $" {"spsTextBoxDisabled"} ");
                }
                else
                {
                    var sClass = Attributes["class"];
                    if (!String.IsNullOrWhiteSpace(sClass) && sClass.Contains("spsTextBoxDisabled"))
                    {
                        sClass = sClass.Replace("spsTextBoxDisabled", string.Empty);
                        Attributes["class"] = sClass;
                    }
                }
                base.ReadOnly = value;
            }
        }

        /// <summary>
        /// Opens a one-cell, fixed-layout table around the input, using Width for both table and
        /// cell or 100% when Width is empty; RenderEndTag must close exactly these three tags.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("table");
            writer.WriteAttribute("style", "table-layout:fixed;");
            writer.WriteAttribute("CELLPADDING", "0");
            writer.WriteAttribute("CELLSPACING", "0");
            writer.WriteAttribute("width", $"{(Width.IsEmpty ? "100%" : Width.ToString())}");
            writer.WriteAttribute("height", Height.ToString());
            writer.Write(HtmlTextWriter.TagRightChar);
            writer.WriteFullBeginTag("tr");
            writer.WriteBeginTag("td");
            writer.WriteAttribute("style", $"height:100%;width:{(Width.IsEmpty ? "100%" : Width.ToString())};");
            writer.Write(HtmlTextWriter.TagRightChar);

            if (IsCurrencyType)
            {
                // When no position was chosen, it is detected from the current culture by
                // formatting 10 as currency: en-US gives "$10.00", which starts with "$", so
                // Before; de-DE gives "10,00 €", so After. The result is stored in ViewState and
                // reused on later renders.
                if (!IsCurrencySymbolPositionSet())
                {
                    var test = 10d.ToString("C", System.Globalization.CultureInfo.CurrentCulture);
                    CurrencySymbolPosition = test.StartsWith(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol)
                                                 ? CurrencySymbolPositionType.Before
                                                 : CurrencySymbolPositionType.After;
                }

                // The symbol sits in a 22px-wide div floated left or right of the input, closed
                // before the input itself is rendered.
                writer.WriteBeginTag("div");
                var returnSt = "position:relative;width:22px;height:100%;";

                if (CurrencySymbolPosition == CurrencySymbolPositionType.Before)
                {
                    returnSt += "float:left;";
                }
                else
                {
                    returnSt += "float:right;";
                }
                writer.WriteAttribute("style", returnSt);
                writer.Write(HtmlTextWriter.TagRightChar);

                // Image mode writes an img whose src is the configured currency image; the text
                // modes place the HTML-encoded code or symbol in a small table so it is vertically
                // centred.
                if (CurrencySymbol == CurrencySymbolType.Image)
                {
                    writer.WriteBeginTag("img");
                    writer.WriteAttribute("src", CurrentCurrencySymbol);
                    writer.WriteAttribute("style", "width:100%;height:100%;");
                    writer.Write(" />");
                }
                else
                {
                    writer.WriteBeginTag("table");
                    writer.WriteAttribute("CELLPADDING", "0");
                    writer.WriteAttribute("CELLSPACING", "0");
                    writer.WriteAttribute("width", "100%");
                    writer.WriteAttribute("height", "100%");
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.WriteFullBeginTag("tr");
                    writer.WriteBeginTag("td");
                    writer.WriteAttribute("style", "vertical-align:middle");
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.WriteEncodedText(CurrentCurrencySymbol);
                    writer.WriteEndTag("td");
                    writer.WriteEndTag("tr");
                    writer.WriteEndTag("table");
                }
                writer.WriteEndTag("div");
            }

            // The input element is written inside the open cell.
            base.RenderBeginTag(writer);
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // Closes the input first, then the cell, row and table opened in RenderBeginTag.
            base.RenderEndTag(writer);

            writer.WriteEndTag("td");
            writer.WriteEndTag("tr");
            writer.WriteEndTag("table");
        }

        public virtual void RefreshControl()
        {
            // Does nothing during callbacks; otherwise editable boxes get spsMultyLineTextBox when
            // Rows is above 1 and spsTextBox otherwise, while read-only boxes keep the class set
            // by the ReadOnly setter.
            if (!Page.IsCallback)
            {
                if (!IsValid)
                {
                    ReadOnly = true;
                }
                if (!ReadOnly)
                {
                    Attributes.Add("class", Rows > 1 ? " spsMultyLineTextBox " : " spsTextBox ");
                }
            }
        }

        private void Container_DataObjectChanged(object sender, DataObjectChangedEventArgs e)
        {
            // Only Apply and Refresh events reload the text from the data object, discarding
            // anything typed that was not stored.
            if (e.ControlEvent == ControlEvent.ApplyFired || e.ControlEvent == ControlEvent.RefreshFired)
            {
                RefreshControl();
                WriteTextBoxValueRollBack();
            }
        }

        private void SpsTextBox_Load(object sender, EventArgs e)
        {
            if (!IsValid)
            {
                ReadOnly = true;
            }
            else
            {
                try
                {
                    if (!object.Equals(objectClassName, null))
                    {
                        // The text is loaded from the row only when the form has no posted value
                        // for this control, such as on the first request; otherwise the posted
                        // text is kept so TextChanged can store it.
                        if (Page.Request.Form[UniqueID] == null)
                        {
                            AssignText();
                        }

                        // Read-only state is decided by the container's security check for this
                        // control on every load of a bound box.
                        ReadOnly = Container.CheckSecurity(this);
                    }
                    else
                    {
                        // An unbound currency-mode box only normalises its own text, parsed in the
                        // current culture; for example "1234.5" becomes "1234.50".
                        if (IsCurrencyMode)
                        {
                            if (base.Text.Length > 0)
                            {
                                base.Text = Decimal.Round(Convert.ToDecimal(base.Text), _currencyPrecision).ToString(string.Format("F{0}", _currencyFormatScale));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Binding failures are not rethrown: they are traced and shown in the tooltip,
                    // and the text is left as it was.
                    Trace.WriteLine(string.Format("Failed to bind control. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}", ID, SpsClass, SpsAttribute, ex.Message), "BOUNDCONTROL");
                    this.ToolTip = GRM.GetString("Error.Evaluating.Expression") + HtmlEncoder.HtmlEncode(ex.Message);
                }
            }
        }

        private void AssignText()
        {
            // Reads the value from the row at FragmentIndex in the bound class's table, under the
            // bound attribute name.
            object userData = DataObject[objectClassName, FragmentIndex][objectAttributeName];
           
            // Null values, and values whose string form is empty such as DBNull, clear the text.
            if (userData != null && userData.ToString() != string.Empty)
            {
                // The cases are tried in order: a DateTime with a format string, then currency,
                // then decimal, then float, then plain ToString.
                if (!string.IsNullOrEmpty(dateTimeFormat) && userData is DateTime)
                {
                    base.Text = ((DateTime)userData).ToString(dateTimeFormat);
                }
                else if (IsCurrencyType)
                {
                    // Currency values must be boxed decimals; they are rounded to the schema's
                    // Precision as decimal places and shown with two digits, so 12.3456 with
                    // Precision 10 shows as "12.35".
                    base.Text = Decimal.Round((decimal)userData, GetSchemaAttribute(objectAttributeName).Precision).ToString(string.Format("F{0}", _currencyFormatScale));
                }
                else if (userData is Decimal)
                {
                    // Decimals are rounded to Precision places and shown with Scale digits; with
                    // Precision 10 and Scale 3, 12.3456 shows as "12.346".
                    base.Text = Decimal.Round((decimal)userData, GetSchemaAttribute(objectAttributeName).Precision).ToString(string.Format("F{0}", GetSchemaAttribute(objectAttributeName).Scale));
                }
                else if (userData is float)
                {
                    // The "R" round-trip format keeps enough digits for the float to parse back to
                    // the same value.
                    base.Text = ((float)userData).ToString("R");
                }
                else
                    base.Text = userData.ToString();
            }
            else
                base.Text = string.Empty;
        }

        void SpsTextBox_TextChanged(object sender, EventArgs e)
        {
            // Always true here, so a failed conversion always reloads the text from the row.
            bool forceValueRollBack = true;

            if (DataObject == null)
            {
                return;
            }

            // Constraint checking on the object's data set is switched off before the write and
            // left off afterwards.
            DataObject.ObjectDataSet.EnforceConstraints = false;
            SetTextBoxValue(forceValueRollBack);
        }

        private void SetTextBoxValue(bool forceValueRollBack)
        {
            try
            {
                SPSReaderAttribute schemaAttribute = GetSchemaAttribute(objectAttributeName);
                // The text is trimmed only for storage, and only when Trim is set.
                object userData = ConvertTextBoxValue(Trim ? Text.Trim() : Text, schemaAttribute);

                WriteTextBoxValue(userData);
            }
            catch (Exception ex)
            {
                // Any failure in conversion or writing is handled here: the text is reloaded from
                // the row, the message is added to the row error when the box is bound, and it is
                // traced and shown in the tooltip.
                string strError = ex.Message;
                if (forceValueRollBack)
                {
                    WriteTextBoxValueRollBack();
                }
                if (!object.Equals(objectClassName, null))
                {
                    SetDataSetError(strError);
                }
                Trace.WriteLine(string.Format("Failed to update data. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID, SpsClass, SpsAttribute, ex.Message), "BOUNDCONTROL");
                ToolTip = $"Error evaluating expression:{HtmlEncoder.HtmlEncode(ex.Message)}";
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected object ConvertTextBoxValue(string text, SPSReaderAttribute schemaAttribute)
        {
            object userValue = text;
            if (text == string.Empty)
                userValue = DBNull.Value;
            else
            {
                if (!object.Equals(schemaAttribute, null))
                {
                    if (schemaAttribute.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.IntType)
                    {
                        try
                        {
                            // Parsed with the current culture's number rules.
                            userValue = Int32.Parse(text);
                        }
                        catch
                        {
                            throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), userValue, GRM.GetString("BoundControls.SpsTextBox.NotInteger")));
                        }
                    }
                    else if (schemaAttribute.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.DecimalType)
                    {
                        try
                        {
                            // The result is a formatted string, not a decimal: text "3.14159" with
                            // Precision 2 and Scale 4 rounds to 3.14 and becomes "3.1400". The
                            // schema is looked up again by the field name rather than taken from
                            // the parameter.
                            userValue = Decimal.Round(Decimal.Parse(text), GetSchemaAttribute(objectAttributeName).Precision).ToString(string.Format("F{0}", GetSchemaAttribute(objectAttributeName).Scale));
                        }
                        catch
                        {
                            throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), userValue, GRM.GetString("BoundControls.SpsTextBox.NotDecimal")));
                        }
                    }
                    else if (schemaAttribute.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.GuidType)
                    {
                        try
                        {
                            userValue = new Guid(text);
                        }
                        catch
                        {
                            throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), userValue, GRM.GetString("BoundControls.SpsTextBox.NotGuid")));
                        }
                    }
                    else if (schemaAttribute.AttributeValueType == talnerex.SPS.DataLayer.Schema.AttributeType.DateType)
                    {
                        try
                        {
                            DateTime formatted;
                            // Tries the exact format first and falls back to a general parse; with
                            // format "dd-MM-yy", "17-08-00" matches exactly, while "2000-08-17"
                            // fails the exact match and is accepted by DateTime.Parse.
                            userValue = !string.IsNullOrEmpty(dateTimeFormat) && DateTime.TryParseExact(text, dateTimeFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out formatted) ? formatted : DateTime.Parse(text);
                        }
                        catch
                        {
                            throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), userValue, GRM.GetString("BoundControls.SpsTextBox.NotDateTime")));
                        }
                    }
                }
                else
                {
                    // Without a schema attribute, only currency mode converts; it keeps four
                    // decimals, so "12.34567" becomes "12.3457". Otherwise the text is returned
                    // unchanged.
                    if (IsCurrencyMode)
                    {
                        try
                        {
                            userValue = Decimal.Round(Decimal.Parse(text), _currencyPrecision).ToString(string.Format("F{0}", _currencyScale));
                        }
                        catch
                        {
                            throw new Exception(string.Format("{0} '{1}' {2}", GRM.GetString("BoundControls.SpsTextBox.EnteredValue"), userValue, GRM.GetString("BoundControls.SpsTextBox.NotDecimal")));
                        }
                    }
                }
            }
            return userValue;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected void WriteTextBoxValue(object userData)
        {
            // Unbound boxes store nothing; bound ones set the attribute inside BeginEdit/EndEdit
            // on the row at FragmentIndex, fetched from the container's object on each step.
            if (!object.Equals(objectClassName, null))
            {
                DataObject[objectClassName, FragmentIndex].BeginEdit();
                DataObject[objectClassName, FragmentIndex][objectAttributeName] = userData;
                DataObject[objectClassName, FragmentIndex].EndEdit();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected void SetDataSetError(string errorString)
        {
            // Each message is kept with a leading newline and added only if that text is not
            // already in RowError. Starting from an empty RowError, "bad" gives "\nbad\n", and a
            // later "worse" gives "\nworse\n\nbad\n".
            errorString = string.Format("\n{0}", errorString);
            if (DataObject[objectClassName, FragmentIndex].RowError.IndexOf(errorString) < 0)
            {
                errorString = errorString + "\n" + DataObject[objectClassName, FragmentIndex].RowError;
                DataObject[objectClassName, FragmentIndex].RowError = errorString;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected SPSReaderAttribute GetSchemaAttribute(string objectAttributeName)
        {
            if (!object.Equals(objectAttributeName, null))
            {
                try
                {
                    SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection(this.objectClassName);

                    return attributeCollection[objectAttributeName];
                }
                catch (Exception ex)
                {
                    // A failed lookup is traced, makes the box read-only and yields null instead
                    // of throwing.
                    Trace.WriteLine(string.Format("Failed to get attribute. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID, SpsClass, SpsAttribute, ex.Message + ". " + ex), "BOUNDCONTROL");
                    ReadOnly = true;
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Reports whether the bound attribute is language dependent by finding its owning class
        /// through BelongsToClassID and reading the attribute's LanguageDependent setting; only
        /// Supported counts as localizable.
        /// </summary>
        protected override bool GetIsLocalizable()
        {
            SPSReaderAttribute schemaAttribute = GetSchemaAttribute(objectAttributeName);
            ObjectClass objectClass = SPSDataEngineSchemaReader.ObjectClasses[schemaAttribute.BelongsToClassID];
            ObjectAttribute objectAttribute = objectClass.AttributeTable[schemaAttribute.Name];

            return objectAttribute.LanguageDependent == LanguageDependent.Supported;
        }

        /// <summary>
        /// Returns the attribute's culture-specific display name; an empty name or any lookup
        /// failure is traced and yields an empty string.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected string GetAttributeDisplayName(SPSReaderAttribute schemaAttribute)
        {
            string name = string.Empty;
            try
            {
                name = schemaAttribute.CultureInfo();

                if (name == string.Empty)
                    throw new Exception("No display name was defined for this attribute");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Failed to get attribute display name. CtrlID = {0}, Class = {1}, Attribute = {2}. {3}.", ID, SpsClass, SpsAttribute, ex.Message + ". " + ex), "BOUNDCONTROL");
            }

            return name;
        }

        /// <summary>
        /// Reloads the text from the row only when both class and attribute names are non-empty; a
        /// failure while reloading is recorded as a row error instead of being thrown.
        /// </summary>
        private void WriteTextBoxValueRollBack()
        {
            if (!string.IsNullOrEmpty(objectClassName) && !string.IsNullOrEmpty(objectAttributeName))
            {
                try
                {
                    AssignText();
                }
                catch (Exception ex)
                {
                    SetDataSetError(ex.Message);
                }
            }
        }
        #endregion Event Handlers

        #region IMandatoryControl Implements

        /// <summary>
        /// Stored in _isMandatory, so it is reset on each request unless set again.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(false)]
        [Category("Mandatory Behavior")]
        [Description("True if the value is required.")]
        public bool IsMandatory
        {
            get
            {
                return _isMandatory;
            }
            set
            {
                _isMandatory = value;
            }
        }
        #endregion IMandatoryControl Implements
    }
}
