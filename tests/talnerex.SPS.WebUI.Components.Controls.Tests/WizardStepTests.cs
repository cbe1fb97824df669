/*
 * Checks that a wizard-bound container, placed under a wizard on a page and given no object, still
 * registers its "ObjectIDVariables" script block, keyed by its own type, during pre-render.
 */
using System;
using System.Web.UI;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class WizardStepTests
    {
        private class Step : WizardBoundControlsContainerBase
        {
            /// <summary>
            /// OnPreRender is protected, so this subclass exposes it for the test to call directly.
            /// </summary>
            public void PreRender() { OnPreRender(EventArgs.Empty); }
        }

        [Fact]
        public void PreRender_StepWithoutAnObjectStillWritesTheObjectIdVariables()
        {
            var page = new Page();
            var wizard = new WizardControl();
            var step = new Step();
            page.Controls.Add(wizard);
            wizard.Controls.Add(step);

            step.PreRender();

            Assert.True(page.ClientScript.IsClientScriptBlockRegistered(typeof(Step), "ObjectIDVariables"));
        }
    }
}
