/*
 * Runs portal search panels and a search form outside any page. Each nested subclass fills the
 * protected controls its base class reads with fresh in-memory controls, then exposes the
 * protected where-expression or save and restore methods. The where tests compare the query text
 * built from typed terms or a picked state. The last test saves a filled form to a string and
 * restores it into a new one, as back navigation does.
 */
using System.Runtime.Serialization;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Pages;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.UserControls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using Xunit;

namespace talnerex.Portal.UI.Tests
{
    public class SearchFormStateTests
    {
        /// <summary>
        /// A minimal concrete search form: Keyword and State sit inside a panel, while OnlyOpen is
        /// a direct child, so the restore test covers both nested and top-level controls.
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

            public override HtmlTable MainTableControl => null;

            protected override string GenerateWhereExpression() => string.Empty;

            public string Save() => SerializeControls();

            public void Restore(string state) => DeSerializeControls(state);
        }

        /// <summary>
        /// A term combination control with the AND option checked and the OR and exact options
        /// unchecked, shared by the service and site searches.
        /// </summary>
        private class CombineAll : CombineSearchTypes
        {
            public CombineAll()
            {
                radioSearchAnd = new HtmlInputRadioButton { Checked = true };
                radioSearchOR = new HtmlInputRadioButton();
                radioSearchExact = new HtmlInputRadioButton();
            }
        }

        private class ServiceSearch : SearchServicePanel
        {
            /// <summary>
            /// The quick and expert boxes get the same text, so both modes read identical terms;
            /// every category is selected and the service type list stays empty.
            /// </summary>
            public ServiceSearch(string terms, bool expert)
            {
                searchPanel = new Controls.Panel();
                searchTerms = new TextBox { Text = terms };
                searchTermsExpert = new TextBox { Text = terms };
                radioServices = new HtmlInputRadioButton();
                radioCombinedServices = new HtmlInputRadioButton();
                selectServiceType = new Controls.PortalDropDown();
                MultiTreeViewTextBoxLinkCategory = new MultiTreeViewTextBoxLink { AllSelected = true };
                ExpertSearchTermCombineType = new CombineAll();
                // The flag string given here picks expert mode; passing none leaves the panel in
                // quick mode.
                DeSerializeData(expert ? "IsExpertSearch" : string.Empty);
            }

            public string Where => GenerateWhereExpression();
        }

        private class SiteSearch : PortalSearch
        {
            private class Terms : LightSearchPanel
            {
                public Terms(string terms)
                {
                    RestoreSearchTermsOnButtonBack = false;
                    searchTerms = new TextBox { Text = terms };
                    SearchTermCombineType = new CombineAll();
                }
            }

            /// <summary>
            /// Swaps in a light search panel carrying the terms and asks for the services
            /// where-expression; the instance comes from GetUninitializedObject, so this field is
            /// the only state that is set.
            /// </summary>
            public string Where(string terms)
            {
                lightSearchPanel = new Terms(terms);
                return GetServicesWhereExpression();
            }
        }

        private class ChangeApprovalsSearch : ChangeApprovalsSearchPanel
        {
            /// <summary>
            /// The state list mirrors the page: Open carries -1 and Closed its state number, and
            /// the selected value decides the state filter; the other inputs stay empty.
            /// </summary>
            public ChangeApprovalsSearch(string state)
            {
                statesTypes = new Controls.PortalDropDown();
                statesTypes.Items.Add(new ListItem("All"));
                statesTypes.Items.Add(new ListItem("Open", "-1"));
                statesTypes.Items.Add(new ListItem("Closed", "10013"));
                statesTypes.SelectedValue = state;
                priorityTypes = new Controls.PortalDropDown();
                keywordInput = new TextBox();
                changeIDInput = new TextBox();
                requester = new TextBoxLink();
                recipient = new TextBoxLink();
                costCenterTextBoxLink = new TextBoxLink();
            }

            public string Where => GenerateWhereExpression();
        }

        [Fact]
        public void ChangeApprovalsSearch_OpenFindsEveryChangeNotClosed()
        {
            // Open is not a stored state: -1 must become a not-equal test on the closed state,
            // while a real state gives an equality test.
            Assert.Equal("(T(SpsCommonClassBase).State <> 10013)", new ChangeApprovalsSearch("-1").Where);
            Assert.Equal("(T(SpsCommonClassBase).State = 10013)", new ChangeApprovalsSearch("10013").Where);
        }

        [Fact]
        public void ServiceSearch_QuickAndExpertFindANameWithAnApostropheAlike()
        {
            string quick = new ServiceSearch("O'Brien", false).Where;

            // The apostrophe is doubled inside the SQL literal; the expert search must produce
            // exactly the same text.
            Assert.Contains("SSPName Like '%O''Brien%'", quick);
            Assert.Equal(quick, new ServiceSearch("O'Brien", true).Where);
            // the page's field initializers read the data engine's schema, which is not here
            var site = (SiteSearch)FormatterServices.GetUninitializedObject(typeof(SiteSearch));
            Assert.Contains("SSPName Like '%O''Brien%'", site.Where("O'Brien"));
        }

        [Fact]
        public void BackNavigation_RestoresTheSearchFieldsSavedBefore()
        {
            var form = new SearchForm();
            form.Keyword.Text = "printer";
            form.State.SelectedValue = "closed";
            form.OnlyOpen.Checked = true;
            // The saved string holds all three control values; restoring it into a fresh form must
            // bring back the text, the selected list value and the checkbox.
            string saved = form.Save();

            var restored = new SearchForm();
            restored.Restore(saved);

            Assert.Equal("printer", restored.Keyword.Text);
            Assert.Equal("closed", restored.State.SelectedValue);
            Assert.True(restored.OnlyOpen.Checked);
        }
    }
}
