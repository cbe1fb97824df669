/*
 * Checks how property-dialog parameters travel. ContentPathHelper turns a PropertyDialogInfo into
 * a content-page URL, and DataRequestHelper rebuilds one from a page's query string. The first tab
 * control is picked from tabs grouped by an integer key. The round-trip test reads a request and
 * feeds the result back into ContentPathHelper, so both directions must agree on parameter names
 * and on how actions are spelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    public class PropertyDialogTests
    {
        /// <summary>
        /// Fixed ids let the expected URLs be written out in full.
        /// </summary>
        private static readonly Guid TypeId = new Guid("11111111-2222-3333-4444-555555555555");
        private static readonly Guid ObjectId = new Guid("66666666-7777-8888-9999-000000000000");

        /// <summary>
        /// Both creation actions become Create in the URL and Edit becomes Modify, so the content
        /// page sees one spelling per kind of action.
        /// </summary>
        [Theory]
        [InlineData(FormAction.Create, "Create")]
        [InlineData(FormAction.CreationDialog, "Create")]
        [InlineData(FormAction.Edit, "Modify")]
        public void ContentPathHelper_OpensTheDialogContentWithAnActionTheDialogReads(FormAction action, string expected)
        {
            var info = new PropertyDialogInfo(TypeId, ObjectId, action) { AdditionalQueryString = "ReadOnly=true&Height=400" };

            string url = new ContentPathHelper(info).ContentQuery;

            // URL order: type id, object id, action, then the additional query string appended
            // unchanged after an ampersand.
            Assert.Equal("/SPS/Controls/Dialogs/PropertyDialogs/DialogContentContainer.aspx?ObjectTypeID=" + TypeId + "&ObjectID=" + ObjectId + "&Action=" + expected + "&ReadOnly=true&Height=400", url);
            // With the same info, the multiple-object helper points at a different container page.
            Assert.StartsWith("/SPS/Controls/Dialogs/PropertyDialogs/MultipleDialogContentContainer.aspx?", new MultipleContentPathHelper(info).ContentQuery);
        }

        [Fact]
        public void DataRequestHelper_ReadsTheDialogRequestAndPassesItOnToTheContent()
        {
            var page = new Page();
            var request = new HttpRequest("PropertyDialogContainer.aspx", "http://localhost/PropertyDialogContainer.aspx",
                "ObjectTypeID=" + TypeId + "&ObjectID=" + ObjectId + "&Action=modify&RowPosition=3&EnableCreateNewObject=false&ServiceID=abc");
            // HttpContext.Current is set alongside the page's own request and is cleared in
            // finally, so later tests see no context.
            HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
            // a page gets its request when the runtime hands it the request (ProcessRequest)
            typeof(Page).GetField("_request", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, request);
            try
            {
                PropertyDialogInfo info = new DataRequestHelper(page).PropertyDialogInfo;

                Assert.Equal(TypeId, info.TypeID);
                // The lower-case 'modify' in the query still parses to FormAction.Modify.
                Assert.Equal(FormAction.Modify, info.Action);
                // Known keys come back typed: RowPosition as an int and EnableCreateNewObject as a
                // bool. The unknown ServiceID stays in AdditionalQueryString.
                Assert.Equal(3, info["RowPosition"]);
                Assert.Equal(false, info["EnableCreateNewObject"]);
                Assert.Equal("ServiceID=abc", info.AdditionalQueryString);
                string url = new ContentPathHelper(info).ContentQuery;
                // Written back, the action is spelled Modify, RowPosition is listed as its own
                // parameter, and the extra ServiceID ends the URL.
                Assert.Contains("ObjectID=" + ObjectId + "&Action=Modify&", url);
                Assert.Contains("&RowPosition=3&", url);
                Assert.EndsWith("&ServiceID=abc", url);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void DialogContentContainerHolder_FirstContentIsTheFirstTabOfTheLowestNodeType()
        {
            var tabs = new Dictionary<int, List<DialogTabInfo>>
            {
                { 2, new List<DialogTabInfo> { new DialogTabInfo { ControlUrl = "/b.ascx" } } },
                { 1, new List<DialogTabInfo> { new DialogTabInfo { ControlUrl = "/a1.ascx" }, new DialogTabInfo { ControlUrl = "/a2.ascx" } } },
                { 0, new List<DialogTabInfo>() }
            };

            // Key 0 holds no tabs, so the lowest key that has a tab, 1, is chosen and its first
            // entry is taken; the dictionary's insertion order does not decide. An empty
            // dictionary yields null.
            Assert.Equal("/a1.ascx", DialogContentContainerHolder.ReceiveFirstContent(tabs));
            Assert.Null(DialogContentContainerHolder.ReceiveFirstContent(new Dictionary<int, List<DialogTabInfo>>()));
        }
    }
}
