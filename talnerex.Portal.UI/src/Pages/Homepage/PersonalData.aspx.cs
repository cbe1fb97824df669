/*
 * Reports a fixed personal-data tab ID, whatever the base returns, and turns on language change
 * confirmation before base initialization.
 */
using System;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Homepage
{
    /// <summary>
    /// Summary description for PersonalData.
    /// </summary>
    public class PersonalData : BasePage
	{
        #region Properties

        public override Guid TabulatorId
        {
            get
            {
                return Constants.TabulatorId_PersonalData;
            }
        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            this.RegisterLanguageChangeConfirmation = true;
            base.OnInit(e);
        }
	}
}
