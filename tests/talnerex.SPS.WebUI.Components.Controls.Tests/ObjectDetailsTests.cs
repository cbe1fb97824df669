/*
 * Tests ObjectDetails rendering through a subclass whose GenerateResult returns a result set
 * beforehand. Nothing is rendered before TypeId and ObjectId are set. After that the output is a
 * table with the object name bold and HTML encoded, the org unit, each summary entry and each
 * related count, and no Location row when no location was given.
 */
using System;
using System.IO;
using System.Web.UI;
using talnerex.SPS.BizLayer.ObjectDetails;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class ObjectDetailsTests
    {
        private class GivenResultDetails : Valnonex.Web.UI.Controls.ObjectDetails
        {
            public ObjectDetailsResult Result;

            protected override ObjectDetailsResult GenerateResult()
            {
                return Result;
            }
        }

        [Fact]
        public void ObjectDetails_RendersNameOwnershipSummaryAndRelatedCounts()
        {
            var result = new ObjectDetailsResult { ObjectName = "A&B", OrgUnit = "Sales" };
            result.Summary.Add("Type", "Order");
            result.RelatedObjects.Add("Bookings", 3);
            var details = new GivenResultDetails { Result = result };

            // With no IDs set the control renders nothing at all.
            Assert.Equal(string.Empty, Render(details));

            details.TypeId = Guid.NewGuid();
            details.ObjectId = Guid.NewGuid();
            // Line breaks and tabs are removed so the checks match the markup whatever its layout.
            string html = Render(details).Replace("\r", "").Replace("\n", "").Replace("\t", "");

            Assert.StartsWith("<table>", html);
            Assert.Contains("<td colspan=\"2\"><b>A&amp;B</b></td>", html);
            Assert.Contains("<td>OrgUnit</td><td>Sales</td>", html);
            // No location was given, so no Location row may be written.
            Assert.DoesNotContain("Location", html);
            Assert.Contains("<td>Type</td><td>Order</td>", html);
            Assert.Contains("<td>Bookings</td><td>3</td>", html);
        }

        private static string Render(Control control)
        {
            var text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }
    }
}
