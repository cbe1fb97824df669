/*
 * Calls the AjaxServices methods behind text-box link controls. These methods keep where clauses
 * and selected rows in SessionDataContainerHelper, keyed by a session guid and a name. Each test
 * uses a fresh session guid, so stored data does not carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using Xunit;

namespace talnerex.SPS.WebUI.Components.Controls.Tests
{
    /// <summary>
    /// The ajax calls of the text-box links keep their state in the dialog's session data.
    /// </summary>
    public class TextBoxLinkAjaxTests
    {
        /// <summary>
        /// Runs before any test in the class. GetCollection is called only for its side effect
        /// while the context exists, and the context is cleared again right after.
        /// </summary>
        static TextBoxLinkAjaxTests()
        {
            // the application state is taken from the first request; rendering then runs outside one
            HttpContext.Current = new HttpContext(new HttpRequest("x.aspx", "http://localhost/x.aspx", ""), new HttpResponse(TextWriter.Null));
            SessionDataContainerHelper.GetCollection(Guid.Empty);
            HttpContext.Current = null;
        }

        [Fact]
        public void TextBoxLinkWhereClauses_AreJoinedWithAnd()
        {
            string session = Guid.NewGuid().ToString();

            // The first clause is stored, and repeating it changes nothing but still returns true.
            // A new clause is joined with ' and ', each part in parentheses. A session string that
            // names no session returns false.
            Assert.True(AjaxServices.UpdateTextBoxLinkWhereClause(session, "where", "State = 1"));
            Assert.True(AjaxServices.UpdateTextBoxLinkWhereClause(session, "where", "State = 1"));
            Assert.True(AjaxServices.UpdateTextBoxLinkWhereClause(session, "where", "Owner IS NULL"));
            Assert.False(AjaxServices.UpdateTextBoxLinkWhereClause("no-session", "where", "State = 2"));

            Assert.Equal("(State = 1) and (Owner IS NULL)", SessionDataContainerHelper.GetSessionData<string>(new Guid(session), "where"));
        }

        [Fact]
        public void MultiTextBoxLink_RendersTheSelectedRowsAndRemovesOne()
        {
            Guid session = Guid.NewGuid();
            var table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("Name");
            // Rows.Add returns the new row, so the list holds both rows in table order.
            var rows = new List<DataRow> { table.Rows.Add("a1", "Alpha"), table.Rows.Add("b2", "Beta") };
            SessionDataContainerHelper.SetSessionData(session, "selected", rows);

            // Each selected row renders a div whose id is div_ plus the row's ID, with the display
            // text followed by ';'.
            string html = AjaxServices.RefreshMultiTextBoxLinkControl(session.ToString(), "data", "selected", "ID", "Name", "ID", "Link");
            Assert.Contains("id=\"div_a1\"", html);
            Assert.Contains(">Beta;<", html);

            // Removes from the session list the row whose ID column equals a1; the refresh then
            // shows only Beta.
            AjaxServices.RemoveMultiTextBoxLinkItem(session.ToString(), "selected", "ID", "a1");
            html = AjaxServices.RefreshMultiTextBoxLinkControl(session.ToString(), "data", "selected", "ID", "Name", "ID", "Link");
            Assert.DoesNotContain("Alpha", html);
            Assert.Contains(">Beta;<", html);
        }
    }
}
