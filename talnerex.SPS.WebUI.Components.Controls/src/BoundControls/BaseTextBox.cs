/*
 * Turns a WebForms TextBox into a typed input whose constraints the browser enforces. The
 * attribute type, length, precision, scale and min/max settings become HTML attributes and inline
 * styles. OnInit registers the shared client script files. OnPreRender then writes culture number
 * symbols and per-type constraint attributes, and attaches the change and blur handlers. The blur
 * handler clears a numeric value that fails the precision/scale check. Subclasses can add type
 * rules by overriding SetConstraintAttributes, and can turn localization on by overriding
 * GetIsLocalizable.
 */
using System;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.WebUI.Components.Logic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Valnonex.Web.UI.Controls.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    public class BaseTextBox : TextBox
    {
        #region Fields

        private const int _currencyFormatScale = 2;
        private const int _currencyPrecision = 19;
        private const int _currencyScale = 4;

        /// <summary>
        /// Unlike TextAlign, MaxValue and MinValue, these are plain fields rather than ViewState
        /// entries, so they hold only for the current request and must be set each time the control
        /// is created, before PreRender reads them.
        /// </summary>
        private int _attributeValueLength;
        private int _precision;
        private int _scale;
        private AttributeType _attributeValueType;
        /// <summary>
        /// Null means the Localizable getter has not asked GetIsLocalizable yet; after the first
        /// read the answer is cached here for this instance.
        /// </summary>
        private bool? _localizable;

        #endregion

        #region Properties

        public AttributeType AttributeValueType
        {
            get { return _attributeValueType; }
            set { _attributeValueType = value; }
        }

        public int AttributeValueLength
        {
            get { return _attributeValueLength; }
            set { _attributeValueLength = value; }
        }

        /// <summary>
        /// Lazily computed from the virtual GetIsLocalizable on first access. A subclass's answer
        /// is therefore fixed once any code has read this property.
        /// </summary>
        public bool Localizable
        {
            get
            {
                if (_localizable.HasValue)
                    return _localizable.Value;
                else
                {
                    _localizable = GetIsLocalizable();
                    return _localizable.Value;
                }
            }
        }

        public int Precision
        {
            get { return _precision; }
            set { _precision = value;}
        }

        public int Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// Left when never set. SetConstraintAttributes overwrites it with Right for IntType,
        /// DecimalType, FloatType and LongType, so a caller's value only survives for the other
        /// types.
        /// </summary>
        public TextBoxAlign TextAlign
        {
            get 
            {
                if (this.ViewState["_TextAlign"] != null)
                    return (TextBoxAlign)this.ViewState["_TextAlign"];
                else
                    return TextBoxAlign.Left;
            }

            set
            {
                this.ViewState["_TextAlign"] = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Accessory")]
        [System.ComponentModel.Description("Maximum allowed to enter value for CurrencyType, DecimalType, FloatType, LongType, IntType")]
        public decimal? MaxValue
        {
            // A null entry means no caller limit. AddMaxValueAttribute then falls back to the
            // limit of the underlying .NET type.
            get 
            {
                if (this.ViewState["_MaxValue"] != null)
                    return (decimal?)this.ViewState["_MaxValue"];
                else
                    return null;
            }
            set { this.ViewState["_MaxValue"] = value; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Accessory")]
        [System.ComponentModel.Description("Minimum allowed to enter value for CurrencyType, DecimalType, FloatType, LongType, IntType")]
        public decimal? MinValue
        {
            get
            {
                if (this.ViewState["_MinValue"] != null)
                    return (decimal?)this.ViewState["_MinValue"];
                else
                    return null;
            }
            set { this.ViewState["_MinValue"] = value; }
        }
        #endregion

        #region PageEvents

        /// <summary>
        /// Registers both client script files during initialization, ahead of PreRender, which adds
        /// the attributes and startup scripts that call into them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/BoundControls/BaseTextBox.js", false);
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/GlobalControl.js", false);
        }

        /// <summary>
        /// Attributes must all be added before base.OnPreRender. The onpaste handler is added for
        /// every attribute type, while onkeypress is added only for numeric types.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            this.Attributes.Add("onpaste", "return checkPastedValue(this, event);");

            this.SetAttributes();
            this.SetConstraintAttributes();

            //Script for 'ChangeHandler' function begins
            if (!ClientRequestHelper.IsIE(this.Page))
            {
                RegisterFFOnPropertyChangeScript();
            }
            else
            {
                this.Attributes.Add("onpropertychange", "OnChangeHandlerTextBox(this,event)");
            }
            //End
            RegisterOnBlurHandlerScript();
            base.OnPreRender(e);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Exposes the current culture's number symbols so the client checks parse the same format
        /// the server uses. For example, under de-DE NumberDecimalSeparator is "," and
        /// NumberGroupSeparator is ".".
        /// </summary>
        private void SetAttributes()
        {
            this.Attributes.Add("GlobalVar_IsKeyPressedCodeValid", "false");
            this.Attributes.Add("GlobalVar_TextBoxPreviousValue", "");
            this.Attributes.Add("NumberDecimalSeparator", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            this.Attributes.Add("NumberGroupSeparator", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator);
            this.Attributes.Add("PositiveSign", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PositiveSign);
            this.Attributes.Add("NegativeSign", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
        }

        /// <summary>
        /// Only StringType, GuidType, the four numeric types and MultilingualSelectionListType add
        /// anything. Any other type falls straight through to the text-align style at the end.
        /// </summary>
        protected virtual void SetConstraintAttributes()
        {
            switch (_attributeValueType)
            {
                case AttributeType.StringType:
                    // A length of zero or less leaves MaxLength as it was, so the field stays
                    // unbounded.
                    if (_attributeValueLength > 0)
                        this.MaxLength = _attributeValueLength;
                    this.Attributes.Add("isInteger", "false");
                    this.Attributes.Add("isDecimal", "false");
                    if (Localizable)
                        this.Attributes.Add("Localizable", "true");
                    
                    break;
                case AttributeType.GuidType:
                    // 36 is the length of a Guid in its standard hyphenated form: 32 hex digits
                    // plus 4 hyphens.
                    this.MaxLength = 36;
                    this.Attributes.Add("isInteger", "false");
                    this.Attributes.Add("isDecimal", "false");
                    break;
                case AttributeType.IntType:
                    this.Attributes.Add("onkeypress", "return checkValue(this, event);");
                    // The type's own bounds are only defaults. If MaxValue or MinValue is set,
                    // that value is written instead; for example, MaxValue = 100 gives
                    // maxValue="100" rather than "2147483647".
                    this.AddMaxValueAttribute(Int32.MaxValue.ToString());
                    this.AddMinValueAttribute(Int32.MinValue.ToString());
                    this.Attributes.Add("isInteger", "true");
                    this.Attributes.Add("isDecimal", "false");
                    this.TextAlign = TextBoxAlign.Right;
                    break;
                case AttributeType.DecimalType:
                    this.Attributes.Add("onkeypress", "return checkValue(this, event);");
                    this.AddMaxValueAttribute(decimal.MaxValue.ToString());
                    this.AddMinValueAttribute(decimal.MinValue.ToString());
                    // Unlike FloatType, decimals pass the Precision and Scale properties through,
                    // and the blur handler validates against them.
                    this.Attributes.Add("Precision", _precision.ToString());
                    this.Attributes.Add("Scale", _scale.ToString());
                    this.Attributes.Add("isInteger", "false");
                    this.Attributes.Add("isDecimal", "true");
                    this.TextAlign = TextBoxAlign.Right;
                    break;
                case AttributeType.FloatType:
                    this.Attributes.Add("onkeypress", "return checkValue(this, event);");
                    this.AddMaxValueAttribute(double.MaxValue.ToString("."));
                    this.AddMinValueAttribute(double.MinValue.ToString("."));
                    // Float fields use fixed Precision and Scale attribute values instead of the
                    // properties. Setting Precision or Scale has no effect for this type.
                    this.Attributes.Add("Precision", "100");
                    this.Attributes.Add("Scale", "50");
                    this.Attributes.Add("isInteger", "false");
                    this.Attributes.Add("isDecimal", "false");
                    this.Attributes.Add("isFloat", "true");
                    this.TextAlign = TextBoxAlign.Right;
                    break;
                case AttributeType.LongType:
                    this.Attributes.Add("onkeypress", "return checkValue(this, event);");
                    this.AddMaxValueAttribute(Int64.MaxValue.ToString());
                    this.AddMinValueAttribute(Int64.MinValue.ToString());
                    this.Attributes.Add("isInteger", "true");
                    this.Attributes.Add("isDecimal", "false");
                    this.TextAlign = TextBoxAlign.Right;
                    break;

                // Adds no length or number attributes, only the localization flag when the
                // subclass reports one.
                case AttributeType.MultilingualSelectionListType:
                    if (Localizable)
                        this.Attributes.Add("Localizable", "true");
                    break;
            }

            // Must run after the switch, because the numeric cases change TextAlign just above.
            this.Attributes.CssStyle.Add("text-align", this.TextAlign == TextBoxAlign.Right ? "right" : "left");
        }

        /// <summary>
        /// A caller-set MaxValue wins over the type default. When neither exists (a null or empty
        /// defVal), no maxValue attribute is written at all.
        /// </summary>
        protected void AddMaxValueAttribute(string defVal)
        {
            if (this.MaxValue.HasValue)
                this.Attributes.Add("maxValue", this.MaxValue.ToString());
            else
            {
                if (!string.IsNullOrEmpty(defVal))
                    this.Attributes.Add("maxValue", defVal);
            }
        }

        /// <summary>
        /// Mirrors AddMaxValueAttribute for the lower bound: MinValue wins, else a non-empty
        /// defVal, else no attribute.
        /// </summary>
        protected void AddMinValueAttribute(string defVal)
        {
            if (this.MinValue.HasValue)
                this.Attributes.Add("minValue", this.MinValue.ToString());
            else
            {
                if (!string.IsNullOrEmpty(defVal))
                    this.Attributes.Add("minValue", defVal);
            }
        }

        /// <summary>
        /// The base control is never localizable. Subclasses override this to enable the
        /// Localizable attribute for string and multilingual types.
        /// </summary>
        protected virtual bool GetIsLocalizable()
        {
            return false;
        }

        /// <summary>
        /// Builds a jQuery blur handler for this instance's ClientID. Doubled braces are
        /// string.Format escapes for literal braces. For numeric fields it validates against
        /// Precision and, when the element has CurrencyScale, against that attribute instead of
        /// Scale. An invalid value is cleared both from the box and from
        /// GlobalVar_TextBoxPreviousValue.
        /// </summary>
        private void RegisterOnBlurHandlerScript()
        {
            string jScript =
            string.Format(@"$(document).ready(function(){{$('#{0}').blur(
                function()
                {{
                  var element = document.getElementById('{0}');
                  if(IsNumberByAttribute(element))
	              {{
	                  var value = element.value;
	                  var el = $(element);
                      var isValid = isDecimalValidRegular(new String(value), el.attr('Precision'),
						(element.CurrencyScale ? el.attr('CurrencyScale') : el.attr('Scale')), el.attr('NumberDecimalSeparator'));
    
	                  if(!isValid)
	                  {{
	                     element.attributes[""GlobalVar_TextBoxPreviousValue""].value = """";
	                     element.value = """";
	                  }}
	              }}                  
                  
                }})}});", this.ClientID);

            // Keying the registration by ClientID lets every text box on the page get its own
            // handler instead of only the first one registered.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "RegisterOnBlurHandler" + this.ClientID, jScript, true);
        }

        /// <summary>
        /// Non-IE path: trims the field's text once the DOM is loaded, and routes each input event
        /// to ChangeHandlerTextBox. This replaces IE's onpropertychange attribute.
        /// </summary>
        private void RegisterFFOnPropertyChangeScript()
        {
            string jScript = string.Format(@"var oElement = document.getElementById('{0}');
				if (oElement)
				{{
					document.addEventListener('DOMContentLoaded', function () 
					{{ 
						TrimTextAreaText(oElement);
					}},false);

					oElement.addEventListener('input', function () 
					{{ 
						ChangeHandlerTextBox(this);
					}},false);
				}}", this.ClientID);

            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "RegisterOnPropertyChangeEvent" + this.ClientID, jScript, true);
        }
        #endregion
    }
}
