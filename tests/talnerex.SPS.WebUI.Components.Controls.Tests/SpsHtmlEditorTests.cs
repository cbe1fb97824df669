/*
 * Checks that an SpsHtmlEditor bound to the attribute name Description reports no localization
 * button.
 */
using System.Web.UI.WebControls;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class SpsHtmlEditorTests
    {
        /// <summary>
        /// Gives the editor a text box before use and exposes the protected
        /// DisplayLocalizationButton for the assertion.
        /// </summary>
        private class Editor : SpsHtmlEditor
        {
            public Editor() { DescriptionTextBox = new TextBox(); }

            public bool ShowsLocalizationButton { get { return DisplayLocalizationButton; } }
        }

        [Fact]
        public void LocalizationButton_IsHiddenWhenTheAttributeIsNotInTheSchema()
        {
            var editor = new Editor { SpsHtmlAttribute = "Description" };

            Assert.False(editor.ShowsLocalizationButton);
        }
    }
}
