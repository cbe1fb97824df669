using System;
using System.IO;
using System.Web;
using System.Web.UI;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class SubmitButtonTests
    {
        private class Finish : SubmitButton
        {
            /// <summary>
            /// OnPreRender is protected; this lets the test run it before rendering, as the page
            /// life cycle would.
            /// </summary>
            public void PreRender() { OnPreRender(EventArgs.Empty); }
        }

        [Fact]
        public void OnClick_RunsTheCallersScriptOnceAndKeepsAnApostropheInTheWaitText()
        {
            var page = new Page { EnableEventValidation = false };
            var button = new Finish { ID = "Finish", WaitText = "Please wait, it's saving", OnClientClick = "checkForm();" };
            page.Controls.Add(button);

            button.PreRender();
            var text = new StringWriter();
            button.RenderControl(new HtmlTextWriter(text));
            // Decoding undoes attribute encoding, so the script can be searched as written.
            string html = HttpUtility.HtmlDecode(text.ToString());

            // Equal first and last positions mean the script occurs once.
            Assert.Equal(html.IndexOf("checkForm();"), html.LastIndexOf("checkForm();"));
            Assert.Contains("__onclick=\"checkForm();\"", html);
            Assert.Contains("this.value = 'Please wait, it\\u0027s saving';", html);
        }
    }
}
