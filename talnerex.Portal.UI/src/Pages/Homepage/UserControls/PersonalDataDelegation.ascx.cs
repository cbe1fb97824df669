/*
 * Delegation user control that exposes mainTable and reads PersonalData resource texts by key. It
 * also sets the clear button's client click to clearDelegation() on load, and registers its own
 * type with the Ajax library when scripts are registered.
 */
using System;
using Ajax;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    public partial class PersonalDataDelegation : BaseUserControl
    {
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return this.mainTable; }
        }

        protected string GetPersonalDataString(string key)
        {
            return PersonalData.GetStringResource(key);
        }

        protected override void OnLoad(EventArgs e)
        {
            this.buttonClear.OnClientClick = "clearDelegation();";

            base.OnLoad(e);
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            Ajax.Utility.RegisterTypeForAjax(typeof(PersonalDataDelegation));
        }
    }
}
