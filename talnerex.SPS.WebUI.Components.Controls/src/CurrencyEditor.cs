/*
 * Builds a composite currency input from two parts: an Infragistics WebCurrencyEdit for the
 * amount, and a clickable currency-code box with a hidden drop-down table of active currencies. A
 * hidden field carries the chosen code back to the server. Settings, the amount and the code live
 * in ViewState, and the Value and CurrencyCode setters push their new state into the child
 * controls. On postback, OnLoad takes the currency from a ChangedGlobalCurrencySymbol event
 * argument or from the hidden field, raises CurrencyChanged when it differs, and re-syncs the
 * editor. The editor's ValueChange handler rejects amounts with too many digits. OnPreRender fills
 * in a default code, marks the control as posted back and registers the client script with the
 * collected client fields.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using log4net;
using System.Reflection;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Utility;
using Valnonex.Web.UI.Controls.Utility;
using Infragistics.WebUI.WebDataInput;

using talnerex.SPS.ApplicationController;

namespace talnerex.SPS.WebUI.Components.Controls
{
    [DefaultProperty("Value")]
    [ToolboxData("<{0}:CurrencyEditor runat=server></{0}:CurrencyEditor>")]
    public class CurrencyEditor : CompositeControl
    {
        #region Properties

        /// <summary>
        /// Set when WebCurrencyEdit_ValueChange rejects an amount and read in OnPreRender; as a
        /// plain field it starts false on every request.
        /// </summary>
        private bool _valueInvalid = false;

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public bool ReadOnly
        {
            get { return ConvertHelper.ParseBool(ViewState["ReadOnly"], false); }
            set { ViewState["ReadOnly"] = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(19)]
        public int Precision
        {
            // Total digits allowed, integer plus fractional, checked in
            // WebCurrencyEdit_ValueChange and used to size MaxLength in GetOutput; 19 is passed as
            // the default.
            get {  return ConvertHelper.ParseInt(ViewState["Precision"], 19); }
            set { ViewState["Precision"] = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        public int DecimalPlaces
        {
            // Maximum fractional digits accepted by the ValueChange check; GetOutput also maps it
            // to the editor's MinDecimalPlaces.
            get { return ConvertHelper.ParseInt(ViewState["DecimalPlaces"], 2); }
            set { ViewState["DecimalPlaces"] = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public bool ChangeCurrency
        {
            get { return ConvertHelper.ParseBool(ViewState["ChangeCurrency"], false); }
            set { ViewState["ChangeCurrency"] = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public object Value
        {
            get
            {
                object value = ViewState["Value"];
                // Returns a decimal only when the stored value is non-null, not DBNull, not a NaN
                // double and has a non-empty string form; otherwise it returns double NaN as the
                // empty marker, so callers test for NaN (as CreateChildControls does). Example:
                // stored "" gives NaN, stored 12.5 gives 12.5m.
                return (value != null && value != System.DBNull.Value && !(value is double && Double.IsNaN((double)value)) && !String.IsNullOrEmpty(value.ToString())) ? Convert.ToDecimal(value) : Double.NaN;
            }
            set
            {
                // Compares the raw stored object with Object.Equals, so a boxed 5m and a boxed int
                // 5 count as different; assigning an equal value stores nothing and raises no
                // ValueChanged.
                if (!Object.Equals(value, ViewState["Value"]))
                {
                    ViewState["Value"] = value;
                    // The editor receives the normalized getter result (a decimal or NaN), not the
                    // raw object just stored.
                    WebCurrencyEdit.Value = Value;
                    OnValueChanged();
                }
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        private object InitialValue
        {
            // Captured from Value in OnLoad on the first request only.
            get { return ViewState["InitialValue"]; }
            set { ViewState["InitialValue"] = value; }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(true)]
        public bool AutoPostBack
        {
            get { return ConvertHelper.ParseBool(ViewState["AutoPostBack"], true); }
            set
            {
                ViewState["AutoPostBack"] = value;
                // The setter also copies the flag into ClientFields as "True" or "False" for the
                // script registration; the getter's default of true is not copied unless the
                // property is assigned.
                ClientFields["AutoPostBack"] = value.ToString();
            }
        }
        
        public bool DisableChangeCurrency
        {
            // Reading this the first time writes false into ViewState.
            get { return (bool)(ViewState["DisableChangeCurrency"] ?? (ViewState["DisableChangeCurrency"] = false)); }
            set { ViewState["DisableChangeCurrency"] = value; }
        }

        protected bool IsPostBack
        {
            get
            {
                // This is the control's own flag, not Page.IsPostBack: OnPreRender sets it on the
                // first request, so it is false during that first OnLoad and true on later
                // requests while ViewState round-trips.
                bool isPostBack = (bool)(ViewState["IsPostBack"] ?? false);
                return isPostBack;
            }
        }

        /// <summary>
        /// Name/value pairs handed to the script registration in OnPreRender; they are not kept in
        /// ViewState, so they must be filled on every request before pre-render.
        /// </summary>
        private readonly Dictionary<string, string> _clientFields = new Dictionary<string, string>();

        public WebCurrencyEdit WebCurrencyEdit
        {
            get { return _webCurrencyEdit; }
        }

        public virtual string CurrencyCode
        {
            get { return (string)(ViewState["_currencyCode"] ?? string.Empty); }
            set
            {
                // Stores the code, then updates the hidden field and symbol text in upper case and
                // the currency attribute in lower case; this setter raises no CurrencyChanged,
                // whereas OnLoad and ChangeCurrencyCode do.
                ViewState["_currencyCode"] = value;
                _currencyCodeField.Value = CurrencyCode.ToUpper();
                _currencySymbolControl.InnerText = CurrencyCode.ToUpper();
                _currencySymbolControl.Attributes["currency"] = CurrencyCode.ToLower();
            }
        }

        /// <summary>
        /// GetOutput writes this field when an active currency matches CurrencyCode; the
        /// CurrencySymbol property below is stored separately in ViewState and is the one rendered.
        /// </summary>
        private string _currencySymbol = string.Empty;

        public string CurrencySymbol
        {
            get { return (string)(ViewState["_currencySymbol"]??string.Empty);}
            set { ViewState["_currencySymbol"] = value; }
        }

        private Dictionary<string, string> ClientFields
        {
            get { return _clientFields; }
        }

        public event EventHandler<EventArgs> ValueChanged;
        public event EventHandler<EventArgs> CurrencyChanged;

        /// <summary>
        /// Created once per control instance, so the ValueChange wiring in OnInit and the settings
        /// made in GetOutput apply to the same editor.
        /// </summary>
        private readonly WebCurrencyEdit _webCurrencyEdit = new WebCurrencyEdit();
        
        /// <summary>
        /// OnLoad reads its posted value by UniqueID, and the drop-down table passes its ClientID
        /// to the script as currencyCodeFieldId.
        /// </summary>
        private readonly HiddenField _currencyCodeField = new HiddenField();

        private readonly HtmlGenericControl _currencySymbolControl = new HtmlGenericControl("div");
        readonly HtmlImage _dropDownButtonIcon = new HtmlImage();
        readonly HtmlGenericControl _currencySymbContainer = new HtmlGenericControl("div");
        #endregion

        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        protected virtual void OnCurrencyChanged()
        {
            if (CurrencyChanged != null)
                CurrencyChanged(this, new EventArgs());
        }

        /// <summary>
        /// Overwrites any existing entry of the same name; it only reaches the client if called
        /// before OnPreRender.
        /// </summary>
        public void AddClientField(string fieldName, string fieldValue)
        {
            ClientFields[fieldName] = fieldValue;
        }

        #region Base methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Subscribes in OnInit so the handler is attached before postback processing of the
            // editor.
            WebCurrencyEdit.ValueChange += WebCurrencyEdit_ValueChange;
        }

        private void WebCurrencyEdit_ValueChange(object sender, ValueChangeEventArgs e)
        {
            // Counts digits by splitting the invariant-culture string on '.'. Example: 1234.567
            // gives integer part 4 and fraction 3, which is rejected when DecimalPlaces is 2;
            // 12345.67 gives 5 + 2 = 7, which is accepted under Precision 19. A leading minus sign
            // is counted in the integer part.
            var valueParts = Convert.ToString(e.Value, System.Globalization.CultureInfo.InvariantCulture).Split('.');
            int precision = valueParts[0].Length;
            int decimalPlaces = valueParts.Length > 1 ? valueParts[1].Length : 0;
            if (decimalPlaces > DecimalPlaces || precision + decimalPlaces > Precision)
            {
                // Cancelling leaves the editor's change unapplied; the flag lets OnPreRender clear
                // the dialog's pending event, and the message is the localized ValueInvalid text
                // formatted with DisplayName.
                e.Cancel = true;
                _valueInvalid = true;
                ShowError(_resource.GetTypeString("ValueInvalid", DisplayName));
            }
            else
                Value = e.Value;
        }

        protected void ShowError(string error)
        {
            // On a BaseWebForm the error becomes a startup alert; on any other page it is thrown,
            // so the request fails.
            var dialogBase = Page as BaseWebForm;
            if (dialogBase != null)
            {
                dialogBase.RegisterStartupAlert(error);
            }
            else
            {
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Same as the string overload, but it rethrows the given exception instance when the page
        /// is not a BaseWebForm.
        /// </summary>
        protected void ShowError(Exception error)
        {
            var dialogBase = Page as BaseWebForm;
            if (dialogBase != null)
            {
                dialogBase.RegisterStartupAlert(error);
            }
            else
            {
                throw error;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                InitialValue = Value;
            }
            else
            {
                string currency = string.Empty;
                // A postback whose event target is ChangedGlobalCurrencySymbol supplies the new
                // code as its event argument; any other postback takes the code posted in the
                // hidden field.
                if (!String.IsNullOrEmpty(Page.Request["__EVENTTARGET"]) &&
                    Page.Request["__EVENTTARGET"] == "ChangedGlobalCurrencySymbol")
                {
                    currency = Page.Request["__EVENTARGUMENT"];
                }
                else
                {
                    currency = Page.Request.Form[_currencyCodeField.UniqueID];
                }
                // Assigning through the setter refreshes the child controls before CurrencyChanged
                // is raised.
                if (CurrencyCode != currency)
                {
                    CurrencyCode = currency;
                    OnCurrencyChanged();
                }
                // Pushes the ViewState amount back into the editor on every postback.
                WebCurrencyEdit.Value = Value;
            }

            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (!IsPostBack)
            {
                // From this point the control's IsPostBack reads true on the following requests.
                ViewState["IsPostBack"] = true;
            }

            // An empty code falls back to the default currency from the global configuration.
            if (string.IsNullOrEmpty(CurrencyCode))
            {
                CurrencyCode = talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
            }
            // Re-applied here because the code may have changed after GetOutput built the
            // controls.
            _currencySymbolControl.InnerText = CurrencyCode.ToUpper();
            _currencyCodeField.Value = CurrencyCode.ToUpper();
            _currencySymbolControl.Attributes["currency"] = CurrencyCode.ToLower();

            // Gives the client script the editor's and hidden field's client ids; this relies on
            // GetOutput having created the table.
            _currencyDropDownContainer.Attributes["editorId"] = WebCurrencyEdit.ClientID;
            _currencyDropDownContainer.Attributes["currencyCodeFieldId"] = _currencyCodeField.ClientID;

            // Keys and Values of the same Dictionary enumerate in matching order, so the two
            // arrays stay paired by index.
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/CurrencyEditor.js", true,
                new List<string>(ClientFields.Keys).ToArray(), new List<string>(ClientFields.Values).ToArray());

            base.OnPreRender(e);

            // After base pre-render, a rejected amount sets the pending control event of a
            // PropDlgBase page to None.
            if (_valueInvalid)
            {
                var dialog = Page as PropDlgBase;
                if (dialog != null)
                {
                    dialog.PendingControlEvent.FireEvent = ControlEvent.None;
                }
            }
        }

        /// <summary>
        /// Name inserted into the invalid-value message; subclasses can override it.
        /// </summary>
        protected virtual string DisplayName
        {
            get { return "Currency"; }
        }

        private HtmlTable _currencyDropDownContainer ;

        protected override void CreateChildControls()
        {
            // Clearing first keeps a rebuild from adding the output twice.
            Controls.Clear();

            // In print view the interactive output is kept but hidden, and a div shows "CODE:
            // value", with an empty value when Value is NaN. Example: code usd and Value 12.5m
            // give "USD: 12.5".
            if (Valnonex.Web.UI.Controls.Utility.PrintViewHelper.IsContainerForPrint(this))
            {
                HtmlGenericControl print = new HtmlGenericControl("div");
                print.Attributes["class"] = "currencyEditorPrint";
                print.InnerText = String.Format("{0}: {1}", CurrencyCode.ToUpper(), Value is double && Double.IsNaN((double)Value) ? string.Empty : Value);
                HtmlControl output = GetOutput();
                output.Style["display"] = "none";
                Controls.Add(output);
                Controls.Add(print);
            }
            else
            {
                Controls.Add(GetOutput());
            }

            base.CreateChildControls();
        }

        private HtmlControl GetOutput()
        {
            // A fixed ID keeps the hidden field's UniqueID stable across requests, which is what
            // OnLoad reads it by.
            _currencyCodeField.ID = "currencyCodeField";

            HtmlGenericControl mainOuterContainer = new HtmlGenericControl("div");
            mainOuterContainer.Attributes["class"] = "currencyControl";
            mainOuterContainer.Controls.Add(_currencyCodeField);

            HtmlGenericControl mainContainer = new HtmlGenericControl("div");
            mainContainer.Attributes["class"] = "curencySelectContainer";
            mainOuterContainer.Controls.Add(mainContainer);
            // The currency list container starts hidden with display none.
            mainContainer.Style["display"] = "none";

            _currencyDropDownContainer = new HtmlTable();
            _currencyDropDownContainer.CellPadding = 0;
            _currencyDropDownContainer.CellSpacing = 0;
            _currencyDropDownContainer.Style["width"] = "100%";
            mainContainer.Controls.Add(_currencyDropDownContainer);

            // Adds one clickable row per active currency, with lower-case code and symbol
            // attributes and upper-case text; a case-insensitive match with CurrencyCode records
            // that currency's symbol in _currencySymbol.
            foreach (var currency in talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.ActiveCurrencies)
            {
                HtmlTableRow tr = new HtmlTableRow();
                _currencyDropDownContainer.Rows.Add(tr);
                HtmlTableCell td = new HtmlTableCell();
                tr.Cells.Add(td);
                td.Attributes["class"] = "currencyItem";
                td.Attributes["onmouseover"] = "currencyItemMouseOver(event)";
                td.Attributes["onmouseout"] = "currencyItemMouseOut(event)";
                td.Attributes["onclick"] = "changeCurrency(event)";
                td.Attributes["currency"] = currency.CurrencyCode.ToLower();
                td.Attributes["symbol"] = currency.CurrencySymbol;
                td.InnerText = currency.CurrencyCode.ToUpper();
                if (currency.CurrencyCode.ToLower() == CurrencyCode.ToLower())
                {
                    _currencySymbol = currency.CurrencySymbol;
                }
            }



            HtmlGenericControl borderDiv = new HtmlGenericControl("div");
            borderDiv.Attributes["class"] = ReadOnly ? "borderDivReadOnly" : "borderDiv";
            mainOuterContainer.Controls.Add(borderDiv);

            _currencySymbContainer.Attributes["class"] = "currencySymbContainer";
            // Mouse and click handlers are attached only when the control is editable and currency
            // change is allowed; otherwise the class is replaced with currencyChangeDisabled.
            if (!ReadOnly && !DisableChangeCurrency)
            {
                _currencySymbContainer.Attributes["onmouseover"] = "currencySelectMouseOver(event)";
                _currencySymbContainer.Attributes["onmouseout"] = "currencySelectMouseOut(event)";
                _currencySymbContainer.Attributes["onmousedown"] = "currencySelectMouseDown(event)";
                _currencySymbContainer.Attributes["onmouseup"] = "currencySelectMouseUp(event)";
                _currencySymbContainer.Attributes["onclick"] = "showCurrencyDropDown(event)";
            }
            if (ReadOnly || DisableChangeCurrency)
            {
                _currencySymbContainer.Attributes["class"] = "currencyChangeDisabled";
            }
            borderDiv.Controls.Add(_currencySymbContainer);

            _currencySymbolControl.InnerText = "currencySymbolControl";
            _currencySymbolControl.Attributes["class"] = "currencySymbol";
            _currencySymbolControl.InnerText = CurrencyCode.ToUpper();
            _currencyCodeField.Value = CurrencyCode.ToUpper();
            _currencySymbolControl.Attributes["currency"] = CurrencyCode.ToLower();
            _currencySymbolControl.Attributes["symbol"] = CurrencySymbol;
            _currencySymbContainer.Controls.Add(_currencySymbolControl);
            
            HtmlGenericControl dropDownButtonContainer = new HtmlGenericControl("div");
            dropDownButtonContainer.Attributes["class"] = "dorpDownBtn";
            _currencySymbContainer.Controls.Add(dropDownButtonContainer);

            _dropDownButtonIcon.Alt = string.Empty;
            _dropDownButtonIcon.Attributes["class"] = "dropDownButtonIcon";
            // The icon is chosen by the same editable-and-changeable condition as the handlers.
            _dropDownButtonIcon.Src = !ReadOnly && !DisableChangeCurrency ? "/SPS/Images/DisArrDown.png" : "/SPS/Images/Untitled-8.png";


            dropDownButtonContainer.Controls.Add(_dropDownButtonIcon);

            HtmlGenericControl textBoxContainer = new HtmlGenericControl("div");
            textBoxContainer.Attributes["class"] = ReadOnly ? "textBoxContainerReadonly" : "textBoxContainer";
            if (ReadOnly || DisableChangeCurrency)
            {
                textBoxContainer.Attributes["class"] += " textBoxContainerWithCurrencyChangeDisabled";
            }
            borderDiv.Controls.Add(textBoxContainer);


            // An unset MaxLength (0) becomes Precision + 2, so the default Precision 19 gives 21;
            // a preset MaxLength is increased by one each time this runs.
            if (WebCurrencyEdit.MaxLength == 0)
            {
                WebCurrencyEdit.MaxLength = 1 + Precision + 1;
            }
            else
            {
                WebCurrencyEdit.MaxLength += 1;
            }

            WebCurrencyEdit.DataMode = NumericDataMode.Currency;
            WebCurrencyEdit.SpinWrap = false;
            // DecimalPlaces is used only when its integer is a defined MinDecimalPlaces value;
            // otherwise the editor gets Two.
            WebCurrencyEdit.MinDecimalPlaces = Enum.IsDefined(typeof(MinDecimalPlaces), DecimalPlaces) ? (MinDecimalPlaces)DecimalPlaces : MinDecimalPlaces.Two;
            WebCurrencyEdit.ReadOnly = ReadOnly;
            WebCurrencyEdit.ID = "currencyEditor";
            // The editor gets a cloned culture, so emptying its currency symbol leaves the
            // thread's culture unchanged; the code is shown in the separate symbol box instead.
            WebCurrencyEdit.Culture = (System.Globalization.CultureInfo) Thread.CurrentThread.CurrentCulture.Clone(); 
            WebCurrencyEdit.Culture.NumberFormat.CurrencySymbol = "";
            WebCurrencyEdit.CssClass = WebCurrencyEdit.ReadOnly ? "currencyInputReadonly" : "CurrencyInput";
            WebCurrencyEdit.Style[HtmlTextWriterStyle.BorderWidth] = "0px !important";
            WebCurrencyEdit.Height = Unit.Percentage(100);
            // A read-only control is also disabled, and its CSS class follows ReadOnly as well.
            WebCurrencyEdit.Enabled = !WebCurrencyEdit.ReadOnly;

            textBoxContainer.Controls.Add(WebCurrencyEdit);

            return mainOuterContainer;
        }

        #endregion

        /// <summary>
        /// Sets the code and raises CurrencyChanged only when the new code differs from the current
        /// one.
        /// </summary>
        public void ChangeCurrencyCode(string currencyCode)
        {
            if (CurrencyCode != currencyCode)
            {
                CurrencyCode = currencyCode;
                OnCurrencyChanged();
            }
        }

        /// <summary>
        /// One resource helper shared by all instances, used for the ValueInvalid message.
        /// </summary>
        private static readonly ResHelper _resource = GRM.GetHelper(typeof(CurrencyEditor));
    }
}
