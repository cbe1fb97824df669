/*
 * User control that wraps a SearchArea. Most of its properties read and write the area's own
 * properties directly. The area's RunSearch click is re-raised as SearchRunEvent.
 * GetFinalWhereClause combines the extra clauses kept in view state with the area's keyword
 * clause, validates the result, and returns it.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.DataLayer.Query;

    public class SearchPanel : BaseUserControl
    {
        public SearchArea searchArea;

        protected override void OnInit(EventArgs e)
        {
            // The Load handler is attached here so that the RunSearch subscription is made again
            // on every request; event subscriptions do not survive postbacks.
            this.Load += new EventHandler(Page_Load);

        }

        private void Page_Load(object sender, EventArgs e)
        {
            searchArea.RunSearch.Click += new EventHandler(RunSearch_Click);
        }

        private void RunSearch_Click(object sender, EventArgs e)
        {
            // When nothing is subscribed, the click is ignored.
            if (SearchRunEvent != null)
                SearchRunEvent(sender, e);
        }

        #region Properties

        public event EventHandler SearchRunEvent;

        public bool UseOrOperator { get => searchArea.UseOrOperator; set => searchArea.UseOrOperator = value; }

        public Guid TabulatorId { get => searchArea.TabulatorId; set => searchArea.TabulatorId = value; }

        public Guid GridLayoutID { get => searchArea.GridLayoutID; set => searchArea.GridLayoutID = value; }

        public Guid ObjectClassID { get => searchArea.ObjectClassID; set => searchArea.ObjectClassID = value; }

        public Guid ObjectTypeID { get => searchArea.ObjectTypeID; set => searchArea.ObjectTypeID = value; }

        public string ObjectClassName { get => searchArea.ObjectClassName; set => searchArea.ObjectClassName = value; }

        public List<string> AllowedTypes { get => searchArea.AllowedTypes; set => searchArea.AllowedTypes = value; }

        /// <summary>
        /// The extra clauses live in ViewState, so they persist across postbacks.
        /// </summary>
        public string[] AdditionalWhereClause
        {
            get
            {
                string[] vsAdditionalWhereClause = ViewState["AdditionalWhereClause"] as string[];
                // On first read, or after null was assigned, an empty array is stored and
                // returned, so the getter never yields null.
                if (vsAdditionalWhereClause == null)
                {
                    vsAdditionalWhereClause = new string[] { };
                    ViewState["AdditionalWhereClause"] = vsAdditionalWhereClause;
                    return vsAdditionalWhereClause;
                }
                else
                {
                    return vsAdditionalWhereClause;
                }
            }
            set
            {
                ViewState["AdditionalWhereClause"] = value;
            }
        }

        public List<SearchAreaConditionRow> Conditions { get => searchArea.Conditions; }

        public string TimeStamp { get => searchArea.TimeStamp; set => searchArea.TimeStamp = value; }

        public Guid UniqueBindingId { get => searchArea.UniqueBindingId; set => searchArea.UniqueBindingId = value; }



        /// <summary>
        /// Joins the non-empty clauses, each wrapped in parentheses, with " and ". For example,
        /// {"A=1", ""} plus the keyword clause "B like 'x'" gives "(A=1) and (B like 'x')".
        /// </summary>
        public virtual string GetFinalWhereClause()
        {
            StringBuilder sbFinalWhereClause = new StringBuilder();

            System.Collections.ArrayList alClauses = new System.Collections.ArrayList(AdditionalWhereClause);
            alClauses.Add(searchArea.BuildKeywordLikeClause());
            bool first = true;
            foreach (string clause in alClauses)
            {
                if (!string.IsNullOrEmpty(clause))
                {
                    if (first)
                    {
                        sbFinalWhereClause.Append(string.Format("({0})", clause));
                        first = false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(clause))
                            sbFinalWhereClause.AppendFormat(" and ({0})", clause);
                    }
                }
            }

            try
            {
                // An empty result is returned as "" without validation. A non-empty result that
                // fails validation against ObjectClassID registers a startup alert and returns
                // null.
                if (sbFinalWhereClause.ToString() != string.Empty)
                    WhereExpressionParser.Validate(ObjectClassID, sbFinalWhereClause.ToString());

            }
            catch (Exception ex)
            {
                RegisterStartupAlert(ex);
                return null;
            }

            return sbFinalWhereClause.ToString();
        }
        
        #endregion

    }
}
