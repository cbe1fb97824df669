/*
 * Produces the URL of a search page. It looks up the Url column of the SPSContentClassTabulator
 * record whose object id equals the item's referenced object id, then appends UseAsFrame=true and
 * the item's tabulator id. It returns an empty string when there is no referenced object or no
 * matching row, and the base AttachParammeters keeps that result empty.
 */
#region Using Directives
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer.Common.Tabulators;
#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart.UrlFormatters
{
    public class SearchFormatter : UrlFormatter
    {
        public SearchFormatter(ContentItem tabulator)
            : base(tabulator)
        {

        }

        /// <summary>
        /// Generates url to search form.
        /// </summary>
        protected override string TakeUrl()
        {
            // No referenced object means no query is run.
            if (Tabulator.Tabulator.ReferencedObjectId == Guid.Empty) return string.Empty;

            string whereExpression = string.Format("[Expression-ObjectId] = '{0}'", Tabulator.Tabulator.ReferencedObjectId);
            var fr = new FragmentRequestList();
            var fragReq = new FragmentRequestBase("SPSContentClassTabulator", ColumnSelectOption.Default, "Url as Url");
            if (!string.IsNullOrEmpty(whereExpression))
                fragReq.Where = whereExpression;
            fr.Add(fragReq);
            fr.Load();
            // Only the first matching row is used.
            if (fr.ListDataSet.Tables[0].Rows.Count > 0)
            {
                // For example, a found Url "/s.aspx?id=5" and tabulator id T give
                // "/s.aspx?id=5&UseAsFrame=true&quickStartItemId=T".
                return string.Format("{0}&UseAsFrame=true&quickStartItemId={1}", Convert.ToString(fr.ListDataSet.Tables[0].Rows[0]["Url"]), Tabulator.Tabulator.TabulatorID);
            }
            return string.Empty;
        }

    }
}
