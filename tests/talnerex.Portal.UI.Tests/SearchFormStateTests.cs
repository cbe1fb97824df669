using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class SearchFormStateTests
    {
        /// <summary>
        /// The fields sit at different depths, one inside a panel, so nested controls must be saved
        /// too.
        /// </summary>
        private class SearchForm : BaseSearchControl
        {
            public readonly TextBox Keyword = new TextBox();
            public readonly CheckBox OnlyOpen = new CheckBox();
            public readonly DropDownList State = new DropDownList();

            public SearchForm()
            {
                State.Items.Add(new ListItem("Open", "open"));
                State.Items.Add(new ListItem("Closed", "closed"));
                var panel = new Panel();
                panel.Controls.Add(Keyword);
                panel.Controls.Add(State);
                Controls.Add(panel);
                Controls.Add(OnlyOpen);
            }

            /// <summary>
            /// Saving and restoring state needs no table or where clause.
            /// </summary>
            public override HtmlTable MainTableControl => null;

            protected override string GenerateWhereExpression() => string.Empty;

            public string Save() => SerializeControls();

            public void Restore(string state) => DeSerializeControls(state);
        }

        [Fact]
        public void BackNavigation_RestoresTheSearchFieldsSavedBefore()
        {
            var form = new SearchForm();
            form.Keyword.Text = "printer";
            form.State.SelectedValue = "closed";
            form.OnlyOpen.Checked = true;
            string saved = form.Save();

            // A fresh instance with the same control tree receives the saved string.
            var restored = new SearchForm();
            restored.Restore(saved);

            Assert.Equal("printer", restored.Keyword.Text);
            Assert.Equal("closed", restored.State.SelectedValue);
            Assert.True(restored.OnlyOpen.Checked);
        }
    }
}
