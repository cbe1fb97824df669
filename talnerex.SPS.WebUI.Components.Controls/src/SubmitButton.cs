namespace talnerex.SPS.WebUI.Components.Controls {
	using System;
	using System.ComponentModel;
	using System.Text;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The submit button in order to prevent multiple click actions.
    /// </summary>  
    public class SubmitButton : Button {
        private string _waitText;        
        private string _onClientClick;
        /// <summary>
        /// Gets/Sets a value indicating the text that will be display after user's click.
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true), Description("The text that will be shown after click.")]
        public string WaitText {
            get { return _waitText; }
            set { _waitText = value; }
        }

        /// <summary>
        /// Kept in a private field instead of the base property so the script is not rendered as
        /// its own onclick; it is emitted as the __onclick attribute instead.
        /// </summary>
        public override string OnClientClick {
            get { return base.OnClientClick; }
            set { _onClientClick = value; }
        }
       

        /// <summary>
        /// OnPrerender override in order to render properly the submit button.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnPreRender(EventArgs e) {
            StringBuilder script = new StringBuilder();

            // Client validation
            script.Append("if (typeof(Page_ClientValidate) == 'function') { ");
            // A non-empty group validates only that group; an invalid page returns false and stops
            // the postback.
            if(ValidationGroup != "") {
                script.Append("if (Page_ClientValidate('");
                script.Append(ValidationGroup);
                script.Append("')== false) { return false; }} ");
            } else {
                script.Append("if (Page_ClientValidate()== false) { return false; }} ");
            }

            // Change the value of the button
            script.AppendFormat("this.value = '{0}';", System.Web.HttpUtility.JavaScriptStringEncode(_waitText));            
            // Runs the caller's script stored in the __onclick attribute; any error it throws is
            // swallowed so the button still disables and posts back.
            script.Append("try{eval($(this).attr('__onclick'));}catch(ex){};");
            // Disable the button
            script.Append("this.disabled = true;");
            // PostBack
            script.Append(Page.ClientScript.GetPostBackEventReference(this, null));
            // The explicit postback is needed because a disabled button is not submitted by the
            // browser.
            script.Append(";");

            // Assign the onclick client event to attributes
            Attributes["onclick"] = script.ToString();
            if (!string.IsNullOrEmpty(_onClientClick))
                Attributes["__onclick"] = _onClientClick;
            

            base.OnPreRender(e);
        }
    }
}
