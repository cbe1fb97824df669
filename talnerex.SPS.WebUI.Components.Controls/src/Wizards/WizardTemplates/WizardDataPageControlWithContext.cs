/*
 * Wizard data page that requires a data context and saves its data object when the step completes.
 */
using talnerex.SPS.WebUI.Components.Controls.Wizards;

namespace talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates
{
    public class WizardDataPageControlWithContext : WizardDataPageControl<ObjectData>
    {
        #region Exposed properties and methodes

        public override bool RequiresDataContext
        {
            get { return true; }
        }
        #endregion
        #region Overriden functions

        /// <summary>
        /// The data object is updated before the base completion logic runs.
        /// </summary>
        protected override void OnComplete()
        {
            this.DataObject.Update();
            base.OnComplete();
        }
        #endregion	
    }
}
