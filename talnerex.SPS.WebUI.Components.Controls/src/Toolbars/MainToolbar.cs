/*
 * Toolbar user control that builds a filter expression from three parts kept in ViewState: a quick
 * filter level (high, medium or low), an additional expression and a where clause. The expressions
 * behind the three levels are loaded from a tabulator or search-tab record when QuickFilterTabId
 * or ClassID is set. A quick filter is chosen by a group button click, a "showall" postback target
 * or the QuickFltr request value. In OnPreRender the control recounts rows per level only when the
 * non-quick parts changed, then writes those counts onto the red, yellow and green buttons and
 * shows or hides the other items.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Web;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using System.Security.Cryptography;
using System.Text;

using Infragistics.WebUI.UltraWebToolbar;
using System.Collections.Generic;

using Regex = System.Text.RegularExpressions.Regex;
using System.Web.UI;


namespace talnerex.SPS.WebUI.Components.Controls.Toolbars
{
    public class MainToolbar : BaseUserControl
    {

        /// <summary>
        /// Default Client side event on click handler.
        /// </summary>
        private const string TOOLBARONCLICK = "OnMainToolbarClick";


        /// <summary>
        /// Plain field, not kept in ViewState, so it starts false on each request and is set true
        /// by any assignment to QuickFilterWhereClause.
        /// </summary>
        public bool IsWhereClauseChanged = false;

        /// <summary>
        /// Serializable so that instances can be stored in ViewState by QuickFilterExpression.
        /// </summary>
        [Serializable]
        public class QuickFilterState
        {
            public string High;
            public string HighDescription;
            public string Low;
            public string LowDescription;
            public string Medium;
            public string MediumDescription;

            /// <summary>
            /// Parameter order is low, medium, high, which differs from the field order;
            /// LoadQiuckFilterData follows this order.
            /// </summary>
            public QuickFilterState(string low, string medium, string high, string lowDescription, 
                string mediumDescription, string highDescription)
            {
                Low = low;
                Medium = medium;
                High = high;
                LowDescription = lowDescription;
                MediumDescription = mediumDescription;
                HighDescription = highDescription;
            }
        }

        /// <summary>
        /// Dereferenced in InitializeComponent, so it must already be assigned when OnInit runs.
        /// </summary>
        protected BasicToolbar MainToolBar;

        protected TBButtonGroup QuickFilterGroup;


        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so that the Load and group-click handlers
            // are in place for this request.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
            
            
            MainToolBar.GroupButtonClicked += new UltraWebToolbar.GroupButtonClickedEventHandler(MainToolBar_GroupButtonClicked);
        }

        void MainToolBar_GroupButtonClicked(object sender, GroupButtonEvent e)
        {
            // Clicking a button in the quick filter group replaces the quick filter with the level
            // mapped from the button key; unknown keys give an empty filter.
            QuickFilterWhereClause = GetQuickFilterExpressionByTBarKey(e.Button.Key);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // A value other than "true" or "false" makes Convert.ToBoolean throw; the catch
                // below then traces the message and ProcessTopPageEvents is skipped for this
                // request.
                if (!string.IsNullOrEmpty(Page.Request["EnableCreateNewObject"]))
                    EnableCreateNewObject = Convert.ToBoolean(Page.Request["EnableCreateNewObject"]);

                ProcessTopPageEvents();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Steps run in order: request overrides first, then the counter refresh that reads
            // them, then button text and state from the counts, and FixToolBar after the base
            // pre-render.
            RegisterScriptFile("/SPS/Controls/Toolbars/MainToolbar.js", false);

            if (!string.IsNullOrEmpty(Page.Request["AdditionalExpression"]) && AdditionalExpression != Page.Request["AdditionalExpression"] && Page.Request["AdditionalExpression"] != null)
                AdditionalExpression = Page.Request["AdditionalExpression"];

            // The comparison is against the raw key, but the stored value is the expression mapped
            // from that key. So for QuickFltr=RedQuickFilter the High expression is stored and
            // IsWhereClauseChanged becomes true.
            if (!string.IsNullOrEmpty(Page.Request["QuickFltr"]) && QuickFilterWhereClause != Page.Request["QuickFltr"] && Page.Request["QuickFltr"] != null)
                QuickFilterWhereClause = GetQuickFilterExpressionByTBarKey(Page.Request["QuickFltr"]);

            
            UpdateQuickFilterCounter();
            
            PrepareMenuButtons();


            base.OnPreRender(e);
            BasicToolbar.FixToolBar(this);

        }

        /// <summary>
        /// User defined, non compiled additional filter expression (eg.: public and private folder, tabs, etc...)
        /// </summary>
        public string AdditionalExpression
        {
            // Returns an empty string when nothing is stored, so GetFinalWhereClause skips this
            // part.
            get { return ViewState["AdditionalExpression"] == null ? string.Empty : ViewState["AdditionalExpression"] as string; }
            set { ViewState["AdditionalExpression"] = value; }
        }

        /// <summary>
        /// Filter expression invoked from drop down list or UserDefinedWhereClause 
        /// </summary>
        public string WhereClause
        {
            get { return (ViewState["WhereClause"] ?? string.Empty) as string; }
            set { ViewState["WhereClause"] = value; }
        }


        /// <summary>
        /// Filter epression invoked by quick filter.
        /// </summary>
        public string QuickFilterWhereClause
        {
            get { return ViewState["QuickFilterWhereClause"] == null ? string.Empty : ViewState["QuickFilterWhereClause"] as string; }
            set 
            { 
                // Every assignment flags a change, including the temporary assignments and the
                // restore done in RefreshQuickFilterValues.
                ViewState["QuickFilterWhereClause"] = value;
                IsWhereClauseChanged = true;
            }
        }


        public long HighFilterRowsCount
        {
            // Defaults to 0 when unset. The stored value must be boxed as long, which the int
            // returned by GetRecordCount becomes on assignment.
            get { return ViewState["HighFilterRowsCount"] == null ? 0 : (long)ViewState["HighFilterRowsCount"]; }
            set { ViewState["HighFilterRowsCount"] = value; }
        }
        public long MediumFilterRowsCount
        {
            get { return ViewState["MediumFilterRowsCount"] == null ? 0 : (long)ViewState["MediumFilterRowsCount"]; }
            set { ViewState["MediumFilterRowsCount"] = value; }
        }
        public long LowFilterRowsCount
        {
            get { return ViewState["LowFilterRowsCount"] == null ? 0 : (long)ViewState["LowFilterRowsCount"]; }
            set { ViewState["LowFilterRowsCount"] = value; }
        }


        public bool HideQuickFilterSection
        {
            // The Hide flags default to false when unset, so every section is shown unless a flag
            // is set.
            get { return ViewState["HideQuickFilterSection"] != null && (bool)ViewState["HideQuickFilterSection"]; }
            set { ViewState["HideQuickFilterSection"] = value; }
        }
        public bool HideRefreshObject
        {
            get { return ViewState["HideRefreshObject"] != null && (bool)ViewState["HideRefreshObject"]; }
            set { ViewState["HideRefreshObject"] = value; }
        }

        public bool HideCreateNewObject
        {
            get { return ViewState["HideCreateNewObject"] != null && (bool)ViewState["HideCreateNewObject"]; }
            set { ViewState["HideCreateNewObject"] = value; }
        }



        public bool EnableCreateNewObject
        {
            // Unlike the Hide flags, this defaults to true when unset.
            get { return ViewState["EnableCreateNewObject"] == null || (bool)ViewState["EnableCreateNewObject"]; }
            set { ViewState["EnableCreateNewObject"] = value; }
        }

        public string ClientSideEventsOnClick
        {
            // Falls back to the OnMainToolbarClick client handler; PrepareMenuButtons assigns the
            // result to the toolbar's client click event.
            get { return ViewState["ClientSideEventsOnClick"] == null ? TOOLBARONCLICK : ViewState["ClientSideEventsOnClick"] as string; }
            set { ViewState["ClientSideEventsOnClick"] = value; }
        }

        public Guid ClassID
        {
            get { return ViewState["ClassID"] == null ? Guid.Empty : (Guid)ViewState["ClassID"]; }
            set 
            { 
                ViewState["ClassID"] = value;

                // Loads quick filter levels from the search tab only when no tabulator ID is set,
                // so a set QuickFilterTabId takes precedence over the class.
                if (QuickFilterTabId == Guid.Empty)
                    QuickFilterExpression = LoadQiuckFilterData("SPSContentClassSearchTab", String.Format("ObjectClassID = '{0}'", value));
            }
        }

        public Guid QuickFilterTabId
        {
            get { return (Guid)(ViewState["QuickFilterTabId"] ?? Guid.Empty); }
            set 
            {
                ViewState["QuickFilterTabId"] = value;
                // Always reloads the levels, replacing any loaded through ClassID.
                QuickFilterExpression = LoadQiuckFilterData("SPSContentClassTabulator", String.Format("T(SPSContentClassTabulator).ID = '{0}'", value));
            }
        }



        /// <summary>
        /// Joins the non-empty parts in the order quick filter, additional expression, where
        /// clause, each in parentheses. For example quick "A", additional empty and where "B" give
        /// "(A) and (B)"; all empty gives an empty string with no validation.
        /// </summary>
        public string GetFinalWhereClause()
        {
            StringBuilder sb = new StringBuilder();

            string[] paircs = new string[3] { QuickFilterWhereClause, AdditionalExpression, WhereClause };
            bool pircIsFirstElement = true;
            foreach (string pirt in paircs)
            {
                if (!string.IsNullOrEmpty(pirt))
                {
                    if (pircIsFirstElement)
                    {
                        sb.Append(string.Format("({0})", pirt));
                        pircIsFirstElement = false;
                    }
                    else
                        sb.AppendFormat(" and ({0})", pirt);
                }
            }

            try
            {
                // Validation runs against the current ClassID; any failure is traced and rethrown
                // to the caller.
                if (sb.ToString() != string.Empty)
                    WhereExpressionParser.Validate(this.ClassID, sb.ToString());
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.Write(err.Message);
                throw;
            }

            return sb.ToString();
        }



        private string PartialWhereClauseHash
        {
            // Holds the hash from the last counter refresh; empty until the first refresh, so the
            // first pre-render always recounts.
            get { return ViewState["PartialWhereClauseHash"] == null ? string.Empty : ViewState["PartialWhereClauseHash"] as string; }
            set { ViewState["PartialWhereClauseHash"] = value; }
        }

        public QuickFilterState QuickFilterExpression
        {
            // When nothing is stored this returns a fresh state whose six fields are all empty
            // strings.
            get { return ViewState["QuickFilterExpression"] == null ? new QuickFilterState(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) : ViewState["QuickFilterExpression"] as QuickFilterState; }
            set { ViewState["QuickFilterExpression"] = value; }
        }



        private bool isPostBack
        {
            get
            {
                if (ViewState["IsPostBack"] == null)
                {
                    ViewState["IsPostBack"] = true;
                    return false;
                }
                else
                    return true;
            }
        }

        private void ProcessTopPageEvents()
        {
            // Standard ASP.NET postback fields naming the control target and its argument.
            string eventTarget = Page.Request.Form["__EVENTTARGET"];
            string eventArgument = Page.Request.Form["__EVENTARGUMENT"];

            #region Refresh
            if (!string.IsNullOrEmpty(eventTarget))
            {

                // Lower-cased so "ShowAll" and "showall" both match; the argument is passed as a
                // quick filter button key.
                switch (eventTarget.ToLower())
                {

                    case "showall":
                        QuickFilterWhereClause = GetQuickFilterExpressionByTBarKey(eventArgument);
                        TBButtonGroup quickFilterGroup = MainToolBar.Items.FromKeyButtonGroup("QuickFilterGroup");
						// The group selection is cleared so no coloured level button stays marked
						// after the filter is reset.
						if (quickFilterGroup != null) 
							quickFilterGroup.SelectedButton = null;

                        break;
                }
            }
            #endregion Refresh

        }

        private string GetQuickFilterExpressionByTBarKey(string tBarKey)
        {
            // Maps RedQuickFilter to High, YellowQuickFilter to Medium and GreenQuickFilter to
            // Low; ShowAll and any other key give an empty string, which clears the quick filter.
            if (tBarKey == "RedQuickFilter" && QuickFilterExpression != null)
                return QuickFilterExpression.High;
            else if (tBarKey == "YellowQuickFilter" && QuickFilterExpression != null)
                return QuickFilterExpression.Medium;
            else if (tBarKey == "GreenQuickFilter" && QuickFilterExpression != null)
                return QuickFilterExpression.Low;
            else if (tBarKey == "ShowAll")
                return string.Empty;

            return string.Empty;
        }

        private void UpdateQuickFilterCounter()
        {
            // If main where expression changed (user filter or user defined filter returned new where clause) update quick filter counters.
            string additionalPartWhiereClause = string.Format("{0}|{1}|{2}"
                                                                , AdditionalExpression, WhereClause, ClassID);
            //We cache only the part of where clause that is not containing quick filter.
            string newPartialWhereClauseHash = getHash(additionalPartWhiereClause);
            // The hash covers the additional expression, where clause and class ID but not the
            // quick filter, so choosing a level alone does not trigger recounting. For example
            // "x|y|<guid>" is hashed and compared with the stored value.
            if (newPartialWhereClauseHash != PartialWhereClauseHash)
            {
                RefreshQuickFilterValues();
                PartialWhereClauseHash = newPartialWhereClauseHash;
            }

        }

        private void RefreshQuickFilterValues()
        {
            // The current quick filter is saved because each level is put in its place to compute
            // its count; the finally block restores it even if a count fails.
            var tmpQuickFilterWhereClause = QuickFilterWhereClause;
            try
            {
                if (QuickFilterExpression != null)
                {
                    QuickFilterWhereClause = QuickFilterExpression.High;
                    // Each count uses the full final clause, so it reflects the additional
                    // expression and where clause combined with that level.
                    HighFilterRowsCount = GetRecordCount(ClassID, GetFinalWhereClause());
                    QuickFilterWhereClause = QuickFilterExpression.Medium;
                    MediumFilterRowsCount = GetRecordCount(ClassID, GetFinalWhereClause());
                    QuickFilterWhereClause = QuickFilterExpression.Low;
                    LowFilterRowsCount = GetRecordCount(ClassID, GetFinalWhereClause());
                }
            }
            catch (Exception ex)
            {
                // A failing query or validation is traced and swallowed; counts already assigned
                // keep their new values and the rest keep their old ones.
                System.Diagnostics.Trace.Write(ex.Message);
            }

            finally
            {
                QuickFilterWhereClause = tmpQuickFilterWhereClause;
            }
        }

        private void PrepareMenuButtons()
        {
            #region PrepareQuickFilterButtons
            if (!HideQuickFilterSection)
            {
                TBButtonGroup quickFilterGroup = MainToolBar.Items.FromKeyButtonGroup("QuickFilterGroup");
                if (quickFilterGroup != null)
                {
                    TBarButton redQuickFilterTbarButton = quickFilterGroup.Buttons.FromKeyButton("RedQuickFilter");
                    TBarButton yellowQuickFilterTbarButton = quickFilterGroup.Buttons.FromKeyButton("YellowQuickFilter");
                    TBarButton greenQuickFilterTbarButton = quickFilterGroup.Buttons.FromKeyButton("GreenQuickFilter");

                    if (redQuickFilterTbarButton != null)
                    {
                        // Counts above 999 show as "[>]"; for example 42 shows "[42]" with tooltip
                        // "[42] description", and a count of 0 disables the button.
                        redQuickFilterTbarButton.Text = string.Format("[{0}]", HighFilterRowsCount > 999 ? ">" : HighFilterRowsCount.ToString());
                        redQuickFilterTbarButton.ToolTip = string.Format("[{1}] {0}", QuickFilterExpression.HighDescription ?? "", HighFilterRowsCount);
                        redQuickFilterTbarButton.Enabled = HighFilterRowsCount > 0;
                    }

                    if (yellowQuickFilterTbarButton != null)
                    {
                        yellowQuickFilterTbarButton.Text = string.Format("[{0}]", MediumFilterRowsCount > 999 ? ">" : MediumFilterRowsCount.ToString());
                        yellowQuickFilterTbarButton.ToolTip = string.Format("[{1}] {0}", QuickFilterExpression.MediumDescription ?? "", MediumFilterRowsCount);
                        yellowQuickFilterTbarButton.Enabled = MediumFilterRowsCount > 0;
                    }

                    if (greenQuickFilterTbarButton != null)
                    {
                        greenQuickFilterTbarButton.Text = string.Format("[{0}]", LowFilterRowsCount > 999 ? ">" : LowFilterRowsCount.ToString());
                        greenQuickFilterTbarButton.ToolTip = string.Format("[{1}] {0}", QuickFilterExpression.LowDescription ?? "", LowFilterRowsCount);
                        greenQuickFilterTbarButton.Enabled = LowFilterRowsCount > 0;
                    }
                }
            }
            // When the section is hidden, its buttons are hidden and its labels and separators get
            // the "hide" CSS class; these labels and the ShowAll button are looked up by key and
            // used without a null check.
            if (HideQuickFilterSection)
            {
                TBButtonGroup quickFilterGroup = MainToolBar.Items.FromKeyButtonGroup("QuickFilterGroup");

				if (quickFilterGroup != null) 
					foreach (TBarButton button in quickFilterGroup.Buttons) 
						button.Visible = false;

				TBLabel afterRefreshSeparator = MainToolBar.Items.FromKeyLabel("AfterRefreshSeparator");
				afterRefreshSeparator.DefaultStyle.CssClass = "hide";

				TBLabel quickFilterLabel = MainToolBar.Items.FromKeyLabel("QuickFilterLabel");
				quickFilterLabel.DefaultStyle.CssClass = "hide";

				TBLabel quickFilterRightSeparatorLabel = MainToolBar.Items.FromKeyLabel("QuickFilterGroupRightSeparator");
				quickFilterRightSeparatorLabel.DefaultStyle.CssClass = "hide";

				TBarButton tbar = MainToolBar.Items.FromKeyButton("ShowAll");
				tbar.Visible = false;

				TBLabel showAllRightSeparatorLabel = MainToolBar.Items.FromKeyLabel("ShowAllRightSeparator");
				showAllRightSeparatorLabel.DefaultStyle.CssClass = "hide";
            }
            #endregion

            //new
            ITBarButton newObject = MainToolBar.Items.FromKeyIButton("New");
            if (newObject != null)
            {
                newObject.Button.Enabled = EnableCreateNewObject;
                newObject.Button.Visible = !HideCreateNewObject;
            }
            
            //refresh
            ITBarButton refreshObject = MainToolBar.Items.FromKeyIButton("Refresh");
            if (refreshObject != null)
                refreshObject.Button.Visible = !HideRefreshObject;

            // The separator between New and Refresh is removed only when New, Refresh and the
            // quick filter section are all hidden.
            if (HideRefreshObject && HideCreateNewObject && HideQuickFilterSection)
            {
                TBSeparator tBarSeparator = this.MainToolBar.Items.FromKeySeparator("DelimiterNewRefresh");
                if (tBarSeparator != null)
                    this.MainToolBar.Items.Remove(tBarSeparator);
            }


            //WORKAROUND for empty PropertyChanged key of toolbar.
            MainToolBar.ClientSideEvents.Click = ClientSideEventsOnClick;
        }

        private int GetRecordCount(Guid classID, String asqlExpression)
        {
            // Returns 0 without querying when the quick filter is empty, which happens when a
            // level has no expression configured.
            if (String.IsNullOrEmpty(QuickFilterWhereClause)) return 0;
            FragmentRequestBase freqCount = new FragmentRequestBase(classID, ColumnSelectOption.Required , "COUNT(base.*) as Result");
            freqCount.SuppressSecurityColumns = true;  
            freqCount.SuppressTypeIDHelperColumn = true; 
            freqCount.Where = asqlExpression;
            freqCount.Load();
            // Reads the single aggregate row's Result column, cast to int.
            return (int)freqCount.DataSet.Tables[0].Rows[0]["Result"];
        }

        private QuickFilterState LoadQiuckFilterData(string tableName, string whereExpression)
        {
            string columnKeys = @"T(SPSContentClassTabulator).FilterHigh as FilterHigh_,T(SPSContentClassTabulator).FilterMedium as FilterMedium_,T(SPSContentClassTabulator).FilterLow as FilterLow_,
										T(SPSContentClassTabulator).FilterHighDescription as FilterHighDescription_,T(SPSContentClassTabulator).FilterMediumDescription as FilterMediumDescription_,T(SPSContentClassTabulator).FilterLowDescription as FilterLowDescription_";

            FragmentRequestBase frtquickFilter = new FragmentRequestBase(tableName, ColumnSelectOption.None, columnKeys);
            frtquickFilter.Where = whereExpression;
            frtquickFilter.Load();

            // Exactly one matching record is required; zero or several give the all-empty state.
            // Values are read by the aliases with the trailing underscore given in columnKeys.
            if (frtquickFilter.DataSet.Tables[tableName].Rows.Count == 1)
            {
                return new QuickFilterState(frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterLow_"] as string,
                                            frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterMedium_"] as string,
                                            frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterHigh_"] as string,
                                            frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterLowDescription_"] as string, 
                                            frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterMediumDescription_"] as string,
                                            frtquickFilter.DataSet.Tables[tableName].Rows[0]["FilterHighDescription_"] as string
                                            );
            }
            return new QuickFilterState(string.Empty, string.Empty, string.Empty,string.Empty, string.Empty, string.Empty) ;
        }

        private FragmentRequestList LoadFragment(string className, string whereExpression, string additionalCols)
        {
            FragmentRequestList frtList = new FragmentRequestList();
            FragmentRequestBase frt = new FragmentRequestBase(className, ColumnSelectOption.Default, additionalCols);
            if (!string.IsNullOrEmpty(whereExpression))
                frt.Where = whereExpression;

            frtList.Add(frt);
            frtList.Load();
            return frtList;
        }


        private String getHash(String value)
        {
            // MD5 of the UTF-8 bytes, written as uppercase hex with the dashes removed, so the
            // result is always 32 characters.
            return BitConverter.ToString(new MD5CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))).Replace("-", "");
        }
    }
}
