/*
 * Shows the results of a search tab as appointments in an SpsCalendar. On the first request,
 * InitializeCalendarFields reads the mapping row for the tab's content class and tells the
 * calendar which columns hold subject, description, start and end. RequestLoad sets
 * _reloadCalendar. Calendar navigation and "SCHEDULER_" postback events call it, and so does the
 * first load when a filter exists or the tab loads on open. During prerender,
 * LoadRequestedDataInControl then fills the calendar once with the final and quick-filter where
 * clauses. The selected view and the calendar-week flag are restored from the user profile at each
 * load and saved again at unload, keyed per tabulator.
 */
#region Using Directives

using System;
using System.Web.UI;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.ApplicationController.General;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.BizLayer.Client.Tasks;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.WebUI.Components.Controls.MsgExchange;
using Valnonex.Web.UI.Controls;
using Telerik.Web.UI;
using talnerex.SPS.WebUI.Components.Logic;
using Valnonex.PerformanceMonitoring.Server;

#endregion

namespace talnerex.SPS.WebUI.Components.Forms
{
	public class Scheduler : BaseSearchPage, IPostBackEventHandler
	{
		#region Protected Fields
		protected HtmlForm form1;
		protected HtmlInputHidden FilterStructure;
		protected MsgSender MessageSender;
		protected NewPopupMenu newPopupMenu;
		#endregion

		#region Private Fields

		/// <summary>
		/// This is set by RequestLoad and cleared at the start of OnLoad's try block.
		/// LoadRequestedDataInControl reads it to decide whether to fetch appointments.
		/// </summary>
		private bool _reloadCalendar = false;
		/// <summary>
		/// This ensures PopulateAppointments queries at most once per request. It is set only after
		/// a successful load, so a failed load leaves it false.
		/// </summary>
		private bool _areAppointmentsPopulated = false;
        protected SpsCalendar calendar;

		#endregion

		#region MyRegion

        /// <summary>
        /// These are the view settings saved in the user profile. SelectedView holds the
        /// SchedulerViewType as an int.
        /// </summary>
        [Serializable]
        public class SchedulerUserProfile
        {
            [System.Xml.Serialization.XmlAttribute]
            public bool ShowCalendarWeek { get; set; }
            [System.Xml.Serialization.XmlAttribute]
            public int SelectedView { get; set; }
        }
        /// <summary>
        /// The same name serves as the fragment class that is queried and as the table name read
        /// back from the DataSet.
        /// </summary>
        private const string SchedulerMappingClassName = "SPSSchedulerTabMapping";
        private const string ProfilerSettingsName = "SPSScheduler_";

        /// <summary>
        /// This appends the tabulator ID to "SPSScheduler_", so each tab keeps its own saved view.
        /// </summary>
        protected string ProfilerSettingsKey
        {
            get
            {
                return ProfilerSettingsName + TabulatorInfo.TabulatorID.ToString();
            }
        }
        /// <summary>
        /// Returning true turns off the base page's export for this page.
        /// </summary>
        protected override bool DisableExport
        {
            get
            {
                return true;
            }
        }
        protected override bool DisableUserProfileTabSettings
        {
            get
            {
                return true;
            }
        }

		#endregion

		#region Event Handlers

		protected void Page_Load(object sender, EventArgs e)
		{
            string scriptString = "<link href='" + ResolveUrl("/SPS/_CSS/Telerik/RadScheduler.css") + "' rel='stylesheet' type='text/css' />";
            // The control-based ScriptManager overload ties the stylesheet link to the calendar.
            // The false argument stops the link tag from being wrapped in script tags.
            ScriptManager.RegisterClientScriptBlock(calendar, calendar.GetType(), "RadScheduler.css", scriptString, false);

			System.Web.UI.ScriptManager.RegisterClientScriptBlock(calendar, calendar.GetType(), "System.css", "<link href='" + this.ResolveUrl("/SPS/_CSS/System.css") + "' rel='stylesheet' type='text/css' />", false);

			// After the user navigates to another date or view, this asks for a reload so the
			// appointments match the new visible range.
			calendar.NavigationComplete += Calendar_OnNavigationComplete;

			// The title is built at the calendar's PreRender, after its visible range is final,
			// and is published as the headerValue script global.
			calendar.PreRender += Calendar_OnPreRender;
		}

		private void Calendar_OnPreRender(object sender, EventArgs eventArgs)
		{
			// invokes page title computations
			this.RegisterGlobalVariable("headerValue",this.GetPageTitle());
		}

		private void Calendar_OnNavigationComplete(object sender, SchedulerNavigationCompleteEventArgs args)
		{
			this.RequestLoad();
		}
		protected override void OnInit(EventArgs e)
		{
			
			Valnonex.PerformanceMonitoring.Server.PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnInit Start");

			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			// Registration happens before base.OnLoad.
			SearchTaskExecutionManager.Register(this.Page);
            PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnLoad Start");

            // This runs before base.OnLoad on every request. A view change posted back is applied
            // later, in RaisePostBackEvent, so the posted value wins over the stored one.
            LoadCurrentViewToProfile();

			base.OnLoad (e);

			if (!this.IsPostBack)
			{
				InitializeCalendarFields();
			}

			TabulatorInfo tabulator;
			tabulator = TabulatorInfo;
			

			// Any exception that escapes this block, including from the setup calls, sends the
			// user to the bad-URL error page.
			try
			{
				_reloadCalendar = false;

				if (tabulator != null)
				{
					InitializeNewPopupMenu(newPopupMenu);

					InitializeCurrentTypes();
                    PrepareAdditionalWhereClause();
                    PrepareQuickFilterWhereClause();

					RegisterGlobalVariables();

					// Check the structure again.

					if (!IsPostBack)
					{
						try
						{
							// On the first request, data is requested only if a filter structure
							// was posted or the tabulator is marked for initial load.
							if (!string.IsNullOrEmpty(FilterStructure.Value) || tabulator.InitialLoad)
							{
								RequestLoad();
							}
						}
						catch (SPSSecurityException se)
						{
							TransferError("Error.Title.General", "Error.Source.UI", string.Format("{0}: {1}", GetPageString("Error.Security.NoPermission"), se.Message), se);
						}
						catch (Exception ge)
						{
							TransferError("Error.Title.General", "Error.Source.UI", "Error.Message.Unknown", ge);
						}
					}
				}
			}
			catch (Exception pe)
			{
				TransferError("Error.Title.InvalidPageRequest", "Error.Source.UI", "Error.Message.BadUrl", pe);
			}
            PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnLoad Complete");

		}

		protected override void OnPreRender(EventArgs e)
		{
            PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnPreRenderComplete Start");

			// The refresh interval is prepared before events are processed and data is loaded.
			PrepareRefreshInterval();

			try
			{
				// A failure while processing events goes to the general error page, and then
				// rendering continues with the data load.
				ProcessEvents();
			}
			catch (Exception ex)
			{
				TransferError("Error.Title.General", "Error.Source.UI", "Error.Message.Unknown", ex);
			}

			LoadRequestedData();

			RegisterQuickFilterScripts();
            RegisterAdditionalParamsScript();

			if (!IsPostBack)
			{
                RegisterTaskPanelScripts();
			}

			PublishTabulatorContext();

			// The where clause is published after LoadRequestedData, so it is the same clause used
			// for the appointments.
			PublishWhereClauseContext(GetFinalWhereClause());

			PublishCollapseActionPanelContext();
			
			base.OnPreRender(e);
		}

		private void PublishCollapseActionPanelContext()
		{
			// On DOM ready, this publishes a collapsed ActionPanelContext to the top window's
			// ContextAggregator.
			var script = "\r\n\t$(function(){top.Valnonex.ContextAggregator.publish(new top.Valnonex.ActionPanelContext({isCollapsed:true}))});\r\n";
			ScriptManager.RegisterClientScriptBlock(this, GetType(), "PublishCollapseActionPanelContext", script, true);
		}

		protected override void OnPreRenderComplete(EventArgs e)
		{
			base.OnPreRenderComplete(e);
            PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnPreRenderComplete Complete");
		}
		protected override void OnUnload(EventArgs e)
		{
			base.OnUnload(e);

			// The save happens after base.OnUnload and records the view the calendar ended with,
			// including any change from a postback event.
			SaveCurrentViewToProfile();
            PerformanceDataController.Instance.LogData("SchedulerPage", "Server: OnUnload Complete");
        }

		#endregion

		#region Protected Methods

		protected override void RegisterScripts()
		{
			base.RegisterScripts();

			// The five localized view titles are handed to Scheduler.js as script globals of the
			// same order.
			RegisterScriptFile(
				"/SPS/Forms/Scheduler.js",
				false,
				new string[] { "dayViewTitle", "weekViewTitle", "monthViewTitle", "switchToGridTitle", "calendarWeekTitle" },
				new string[] { GetPageString("DayViewTitle"), GetPageString("WeekViewTitle"), GetPageString("MonthViewTitle"), GetPageString("SwitchToGridTitle"), GetPageString("CalendarWeekTitle") }
			);
		}

		protected override void LoadRequestedDataInControl()
		{
			base.LoadRequestedDataInControl();
			
			// A reload happens when RequestLoad ran in this request or the client posted
			// ReLoadGrid=true. It is skipped when the reason is "DeleteFired" and
			// ExecuteActionCount is present.
			if (_reloadCalendar || Request.Form["ReLoadGrid"] == "true")
			{
                // for display synchroniztion, when execute action was executed over list.
                if (Request.Form["ReLoadGridReason"] != null && Request.Form["ReLoadGridReason"] == "DeleteFired" && Request.Form["ExecuteActionCount"] != null)
                {
                    // do nothing
                }
                else
                {
                    PopulateAppointments();
                }
			}
		}

		#region IPPHCPostBackEventHandler Members

		protected override HtmlInputHidden GetFilterStructureControl()
		{
			return FilterStructure;
		}

		#endregion

	    /// <summary>
	    /// Returning an empty string means the search panel adds no condition to the final where
	    /// clause.
	    /// </summary>
	    protected override string GetSearchPanelFinalWhereClause()
	    {
	        return string.Empty;
	    }
	    #endregion

		#region Private Methods

        protected string GetPageTitle()
        {
            var title = string.Empty;

            // Day view shows the weekday name and the short date of the range start. Any view not
            // listed leaves only the tab name followed by a space.
            switch (calendar.SelectedView)
            {
                case SchedulerViewType.DayView:

                    title = calendar.VisibleRangeStart.ToString("dddd") + " " + calendar.VisibleRangeStart.ToShortDateString();

                    break;

                case SchedulerViewType.WeekView:

                    var weekBegin = calendar.VisibleRangeStart;
                    // The last shown day is taken as one day before VisibleRangeEnd. Its week
                    // number uses the current culture calendar, with weeks starting Monday and the
                    // FirstDay rule.
                    var weekEnd = calendar.VisibleRangeEnd.AddDays(-1);

                    title = string.Format("{0} - {1} ({2} {3})", weekBegin.ToShortDateString(), weekEnd.ToShortDateString(), GetPageString("WeekFirstLetter"), Thread.CurrentThread.CurrentCulture.Calendar.GetWeekOfYear(weekEnd, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday));

                    break;

                case SchedulerViewType.MonthView:

                    var date = calendar.VisibleRangeStart;
                    // Moving 15 days past the range start gives a day inside the displayed month,
                    // even when the grid begins with the last days of the previous month.
                    date = date.AddDays(15);

                    title = date.ToString("MMMM yyyy");

                    break;
            }

            return TabName + " " + title;
        }
		protected override void InitializeCurrentTypes()
		{
			// Core feature
			base.InitializeCurrentTypes();

			int i = 0;

            // The calendar only shows types listed here. The array has one entry per current type,
            // in the same order.
            calendar.RestrictToTypeIds = new Guid[CurrentTypes.Length];

			foreach (TypeMetaInfo type in CurrentTypes)
			{
				calendar.RestrictToTypeIds[i++] = type.TypeID;
			}
		}

		protected override void RequestLoad()
		{
			base.RequestLoad();

			// The flag is set after base.RequestLoad, so LoadRequestedDataInControl will populate
			// the calendar during this request's prerender.
			_reloadCalendar = true;
		}


		private void InitializeCalendarFields()
		{
			using (new SpsBizLogicSecurityContext())
			{
				var fragmentRequest = new FragmentRequestBase("SPSContentClassSearchTab", ColumnSelectOption.ColumnList, string.Empty);
				// This looks up the search tab row by SearchTabId and reads Expression-ObjectID
				// from the first row, which identifies the content class used for the mapping
				// query.
				fragmentRequest.Where = String.Format("[ID] = '{0}'", SearchTabId);
				fragmentRequest.Load();

				Guid spsContentClassId = ConvertHelper.ParseGuid(fragmentRequest.DataSet.Tables["SPSContentClassSearchTab"].Rows[0]["Expression-ObjectID"]);

				fragmentRequest = new FragmentRequestBase(SchedulerMappingClassName, ColumnSelectOption.All, string.Empty);
				fragmentRequest.Where = String.Format("[Expression-ObjectID] = '{0}'", spsContentClassId);
				fragmentRequest.Load();

				// When no mapping row exists, the page goes to an internal error.
				bool isMappingSpecified = fragmentRequest.DataSet.Tables[SchedulerMappingClassName].Rows.Count > 0;

				if (!isMappingSpecified)
				{
					TransferError("Error.Title.Internal", "Error.Source.Logic", GetPageString("Error.MappingIsNotSpicified"), new ApplicationException(GetPageString("Error.MappingIsNotSpicified")));
				}

				DataRow mappingRow = fragmentRequest.DataSet.Tables[SchedulerMappingClassName].Rows[0];

                // The mapping row names the data columns that the calendar uses for subject,
                // description, start and end.
                calendar.DataSubjectField = ConvertHelper.ParseString(mappingRow["SubjectFieldName"]);
                calendar.DataDescriptionField = ConvertHelper.ParseString(mappingRow["DescriptionFieldName"]);
                calendar.DataStartField = ConvertHelper.ParseString(mappingRow["StartDateFieldName"]);
                calendar.DataEndField = ConvertHelper.ParseString(mappingRow["EndDateFieldName"]);
                // Appointments are shown read-only.
                calendar.AllowEdit = false;
			}
		}

		private void PopulateAppointments()
		{
			if (_areAppointmentsPopulated)
				return;

			try
			{
                // This loads objects of the tabulator's class that match both the final where
                // clause and the quick-filter clause.
                calendar.LoadFragmentList(TabulatorInfo.ObjectClassID, null, GetFinalWhereClause(), this.GetQuickFilterWhereClause());

				_areAppointmentsPopulated = true;
			}
			catch (Exception ex)
			{
				// On failure, the error is logged and shown in an alert with the exception text,
				// and the calendar is disabled instead of rethrowing.
				LogError(ex);

				RegisterStartupAlert(string.Empty, GetPageString("Error.CannotLoadAppointments"), ex.ToString(), StartupAlertIcon.Error);

				calendar.Enabled = false;
			}
		}

        private void SaveCurrentViewToProfile()
        {
            SchedulerUserProfile schedulerUserProfile = new SchedulerUserProfile();
            schedulerUserProfile.SelectedView = (int)calendar.SelectedView;
            schedulerUserProfile.ShowCalendarWeek = calendar.ShowCalendarWeek;
            UserProfileManager.Instance.SetProperty<SchedulerUserProfile>(ProfilerSettingsKey, schedulerUserProfile);
        }

        private void LoadCurrentViewToProfile()
        {
            if (!UserProfileManager.Instance.ContainsKey(ProfilerSettingsKey))
            {
                return;
            }
            SchedulerUserProfile schedulerUserProfile = UserProfileManager.Instance.GetProperty<SchedulerUserProfile>(ProfilerSettingsKey);
            // The stored int is cast back to SchedulerViewType, reversing the cast made in
            // SaveCurrentViewToProfile.
            this.calendar.SelectedView = (SchedulerViewType)schedulerUserProfile.SelectedView;
            this.calendar.ShowCalendarWeek = schedulerUserProfile.ShowCalendarWeek;
        }

		#endregion

        #region "IPostBackEventHandler

        public void RaisePostBackEvent(string eventArgument)
        {
            // Only arguments starting with "SCHEDULER_" are handled. The rest is split on '|', so
            // "SCHEDULER_CHANGE_VIEW|<view>|2" gives parameters[1] as the view number and
            // parameters[2] as "2".
            if (!eventArgument.StartsWith("SCHEDULER_")) return;

            var parameters = eventArgument.Split("|".ToCharArray());
            if (eventArgument.StartsWith("SCHEDULER_CHANGE_VIEW"))
            {
                var view = int.Parse(parameters[1]);
                calendar.SelectedView = (SchedulerViewType)view;
                if (calendar.SelectedView == SchedulerViewType.WeekView)
                {
                    // The calendar week is shown only in week view and only when the third part
                    // equals 2; any other number turns it off.
                    var extend = int.Parse(parameters[2]);
                    calendar.ShowCalendarWeek = (extend == 2);
                }
            }

            // Every "SCHEDULER_" event, including ones without a view change, requests a fresh
            // appointment load.
            this.RequestLoad();
        }
        #endregion
    }
}
