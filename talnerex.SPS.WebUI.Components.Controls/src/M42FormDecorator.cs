/*
 * Form decorator preset to the M42Skin skin, with embedded skins and rounded corners off, that
 * decorates only scrollbars. OnPreRender adds the skin stylesheet link as a child control. It also
 * registers a script file and a document-ready call to formDecoratorIntegration with this
 * control's client ID.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls
{
    public class M42FormDecorator : RadFormDecorator
    {
        private string _skin = "M42Skin";

        public M42FormDecorator()
        {
            EnableRoundedCorners = false;
            DecoratedControls = FormDecoratorDecoratedControls.Scrollbars;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The stylesheet link is added before base.OnPreRender runs, and it is added again on
            // each prerender.
            Controls.Add(new LiteralControl("<link href=\"/SPS/_CSS/Telerik/M42Skin/FormDecorator.M42Skin.css\" rel=\"stylesheet\" type=\"text/css\" />"));
            base.OnPreRender(e);

            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/M42FormDecorator.js");
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "DecoratorIntegration", 
                string.Format("<script>$(document).ready(function(){{formDecoratorIntegration('{0}')}})</script>", ClientID));
        }

        /// <summary>
        /// DefaultValue affects only designer and serialization. As an auto-property, the actual
        /// value starts as false.
        /// </summary>
        [DefaultValue(false)]
        public override bool EnableEmbeddedSkins { get; set; }

        [DefaultValue("M42Skin")]
        public override string Skin
        {
            get
            {
                return _skin;
            }
            set
            {
                _skin = value;
            }
        }
    }
}
