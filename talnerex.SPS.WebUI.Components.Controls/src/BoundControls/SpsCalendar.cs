/*
 * Loads SPS object fragments into a RadScheduler-based calendar and writes moved or resized
 * appointments back to the SPS objects. LoadFragmentList builds column mappings with fixed
 * Scheduler-* aliases and a where clause from the caller's filter, an optional keyword match and
 * the visible date range. It then loads the report and binds its first table as DataSource. The
 * nested provider reads those aliased columns to build appointments, and Update uses the TypeID
 * and ObjectID it stored on each appointment to find the object. The effective where clause and
 * type restriction survive postbacks through SaveState and LoadState, which share one three-slot
 * array layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using talnerex.SPS.BizLayer;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Utility;
using Valnonex.Common.Html;
using Telerik.Web.UI;
using Valnonex.PerformanceMonitoring.Contracts;
using Valnonex.PerformanceMonitoring.Server;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Represents an updateable calendar (telerik RadScheduler 
    /// http://www.telerik.com/products/aspnet-ajax/scheduler.aspx).
    /// </summary>
    public class SpsCalendar : Calendar
    {
        /// <summary>
        /// Resources are looked up under the base Calendar type, so every label set in
        /// LocalizeControl comes from that type's resource set.
        /// </summary>
        private static readonly ResHelper Res = GRM.GetHelper(typeof (Calendar));
        /// <summary>
        /// Holds the last full where clause built by LoadFragmentList; it is kept in slot 1 of the
        /// saved state array.
        /// </summary>
        private string _effectiveWhereClause = string.Empty;
        /// <summary>
        /// Passed unchanged to the fragment report to narrow results by type and kept in slot 2 of
        /// the saved state; it starts as an empty array rather than null.
        /// </summary>
        private Guid[] _restrictToTypeIds = new Guid[0];
        public Guid[] RestrictToTypeIds
        {
            get { return _restrictToTypeIds; }
            set { _restrictToTypeIds = value; }
        }


        /// <summary>
        /// Name of SPS Class to update (optional)
        /// </summary>
        [Category("Data"),
         DefaultValue(""),
         Description("Name of SPS Class to update. Optional.")]
        public string SpsObjectClassName
        {
            // Backed by ViewState and read as an empty string when never set; Update passes it as
            // the class name to UpdateAttribute.
            get { return (string) (ViewState["SpsObjectClassName"] ?? string.Empty); }
            set
            {
                ViewState["SpsObjectClassName"] = value;
                // Tells the data-bound base that a data property changed; the two attribute
                // setters below follow the same pattern.
                OnDataPropertyChanged();
            }
        }

        /// <summary>
        /// Name of SPS Class' start time attribute to update (optional)
        /// </summary>
        [Category("Data"),
         DefaultValue(""),
         Description("Name of SPS Class' start time attribute to update. Optional.")]
        public string SpsObjectStartTimeAttribute
        {
            // Update writes the appointment start only when this name is non-empty.
            get { return (string) (ViewState["SpsObjectStartTimeAttribute"] ?? string.Empty); }
            set
            {
                ViewState["SpsObjectStartTimeAttribute"] = value;
                OnDataPropertyChanged();
            }
        }

        /// <summary>
        /// Name of SPS Class' end time attribute  to update (optional)
        /// </summary>
        [Category("Data"),
         DefaultValue(""),
         Description("Name of SPS Class' end time attribute  to update. Optional.")]
        public string SpsObjectEndTimeAttribute
        {
            // Update writes the appointment end only when this name is non-empty.
            get { return (string) (ViewState["SpsObjectEndTimeAttribute"] ?? string.Empty); }
            set
            {
                ViewState["SpsObjectEndTimeAttribute"] = value;
                OnDataPropertyChanged();
            }
        }

        public SpsCalendar()
        {
            // Installing the SPS provider makes the scheduler read appointments from the bound
            // DataTable and send edits back through Update.
            Provider = new SpsCalendarDataProvider(this);

            var profile = UserProfileManager.Instance.GetUserProfile(new Guid());
            // The profile strings are parsed as TimeSpan values, so "08:30" becomes 8 hours 30
            // minutes; text that cannot be parsed throws here.
            WorkDayStartTime = TimeSpan.Parse(profile.WorkingDayStart);
            WorkDayEndTime = TimeSpan.Parse(profile.WorkingDayEnd);

            // Only whole hours are kept for the visible day: a work start of 08:30 gives
            // DayStartTime 08:00, and a negative hour is raised to 0.
            int start = WorkDayStartTime.Hours;
            DayStartTime = TimeSpan.FromHours(start < 0 ? 0 : start);
            // Minutes are dropped here too, so a work end of 17:45 gives DayEndTime 17:00.
            int end = WorkDayEndTime.Hours;
            DayEndTime = TimeSpan.FromHours(end > 24 ? 24 : end);

            OverflowBehavior = OverflowBehavior.Expand;
            
            ShowFullTime = true;
            
            MonthView.VisibleAppointmentsPerDay = 4;
            Height = Unit.Pixel(1);

            // Marks the slot at the work start hour with a CSS class that the scrolling script
            // registered in OnPreRender looks for.
            TimeSlotCreated += OnTimeSlotCreated;           
        }

        protected override void OnPreRender(EventArgs e)
        {
            //scroll to current time only at first load and whhen work day is shown
            if (!Page.IsPostBack && ShowFullTime && (SelectedView != SchedulerViewType.MonthView))
            {
                // The script is registered once per ClientID, on the first load only and outside
                // month view. On window load it waits 200 ms, then scrolls the first
                // .rsContentScrollArea to the top of the rsWorkDayStartTime slot.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "Scrolling_" + ClientID,
                  "<script>$(window).bind('load', function () {\r\n" +
                  "\t\t\t\tvar scrolledArea = $('.rsContentScrollArea');\r\n" +
                  "\t\t\t\tif (scrolledArea.length == 0) {return;}\r\n" +
                  "\t\t\t\tscrolledArea = scrolledArea.get(0);\r\n" +
                  "\t\t\t\tif (scrolledArea) {setTimeout(function() { scrolledArea.scrollTop = $('.rsWorkDayStartTime').position().top }, 200);}});</script>");
            }

            // The client handlers are set by function name on every render, together with the
            // script file registered after them.
            OnClientAppointmentClick = "Calendar_OnAppointmentClick";
            OnClientAppointmentDoubleClick = "Calendar_OnAppointmentDblClick";
            OnClientAppointmentEditing = "Calendar_OnAppointmentEditing";
            OnClientTimeSlotClick = "Calendar_OnTimeSlotClick";
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsCalendar.js", false);

            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            // Labels and culture are set before the base builds its children, so those children
            // see the localized values.
            LocalizeControl();

            base.CreateChildControls();
        }

        #region Save/load state
        protected override object SaveControlState()
        {
            // With view state on, control state carries nothing custom; the where clause and type
            // ids then travel in view state through SaveViewState. With view state off they travel
            // in control state.
            if (EnableViewState)
            {
                //to prevent initial overwriting state on this control until PageLoad event will occure
                //ViewState is normally enabled on the pages but is disabled on widgets
                return null;
            }

            return SaveState(base.SaveControlState());
        }

        protected override void LoadControlState(object state)
        {
            if (EnableViewState)
            {
                // With view state on, SaveControlState returned null instead of a state array, so
                // the value goes to the base as it is.
                base.LoadControlState(state);
            }
            else
            {
                base.LoadControlState(LoadState(state));
            }
        }

        protected override void LoadViewState(object state)
        {
            // LoadState expects the three-slot array written by SaveViewState; it restores the
            // fields and passes slot 0 to the base.
            base.LoadViewState(LoadState(state));
        }

        protected override object SaveViewState()
        {
            return SaveState(base.SaveViewState());
        }
        #endregion

        public void LoadFragmentList(Guid objectClassId, string whereClause)
        {
            // Short form without a search keyword or quick filter.
            LoadFragmentList(objectClassId, string.Empty, whereClause, string.Empty);
        }

        public void LoadFragmentList(Guid objectClassId, string searchKeyword, string whereClause, string quickFilterWhereClause)
        {
            // Week view without calendar week ends the week on Friday; every other combination
            // ends it on Sunday.
            LastDayOfWeek = ShowCalendarWeek || (SelectedView != SchedulerViewType.WeekView) ? DayOfWeek.Sunday : DayOfWeek.Friday;

            PerformanceDataController.Instance.LogData("SpsCalendar", "Server: LoadFragmentList Start",
                new TestRunProperty("ObjectClassId", objectClassId.ToString()),
                new TestRunProperty("WhereExpression", whereClause));

            // The aliases are the column names read by GetAppointments and PrepareDescription. A
            // subject field named Title gives "Title AS [Scheduler-Subject],". Subject and start
            // are always mapped; end, description and quick filter are mapped only when set.
            StringBuilder attributeMappings =
                new StringBuilder(string.Format("{0} AS [Scheduler-Subject],", DataSubjectField));
            attributeMappings.AppendFormat("{0} AS [Scheduler-StartDate]", DataStartField);
            bool useEndAttr = !string.IsNullOrEmpty(DataEndField);
            if (useEndAttr)
            {
                attributeMappings.AppendFormat(",{0} AS [Scheduler-EndDate]", DataEndField);
            }
            if (!string.IsNullOrEmpty(DataDescriptionField))
            {
                attributeMappings.AppendFormat(",{0} AS [Scheduler-Description]", DataDescriptionField);
            }
            attributeMappings.Append(",T(SPSCommonClassBase).State.Value AS [CommonState]");
            if (!string.IsNullOrEmpty(quickFilterWhereClause))
            {
                // The quick filter expression becomes its own column, which the provider copies
                // into each appointment's Icon attribute.
                attributeMappings.AppendFormat(",{0} AS [Scheduler-QuickFilter]", quickFilterWhereClause);
            }
            // ID becomes the appointment ID, and the TypeID and UsedInType GUIDs are what Update
            // later uses to load the SPS object.
            attributeMappings.Append(", [ID] AS ID");
            attributeMappings.Append(", T(SPSCommonClassBase).TypeID AS [Expression-TypeID]");
            attributeMappings.Append(", T(SPSCommonClassBase).UsedInType AS [Expression-ObjectID]");

            if (string.IsNullOrEmpty(searchKeyword))
            {
                _effectiveWhereClause = whereClause;
            }
            else
            {
                // When the class has no string attributes the keyword clause is null, and the
                // keyword is ignored.
                string keywordWhereClause = BuildKeywordLikeClause(searchKeyword, objectClassId);
                if (keywordWhereClause != null)
                {
                    if (string.IsNullOrEmpty(whereClause))
                    {
                        _effectiveWhereClause = keywordWhereClause;
                    }
                    else
                    {
                        // For example, "A=1" and a keyword clause give "(A=1) and (Name like
                        // 'ab%') ".
                        _effectiveWhereClause = string.Format("({0}) and {1}", whereClause, keywordWhereClause);
                    }
                }
                else
                {
                    _effectiveWhereClause = whereClause;
                }
            }


            var firstTime = ConvertHelper.LocalTimeToUTC(ConvertHelper.LocalTimeToUTC(new DateTime(VisibleRangeStart.Ticks, DateTimeKind.Local)));
            var lastTime = ConvertHelper.LocalTimeToUTC(ConvertHelper.LocalTimeToUTC(new DateTime(VisibleRangeEnd.Ticks, DateTimeKind.Local)));

            // Dates are written as an eight-digit year-month-day value, a space and then
            // hours:minutes.
            var startDate = firstTime.ToString("yyyyMMdd HH:mm");
            // The upper bound is midnight after the last visible day and is used with "<", so that
            // whole day is included.
            var endDate = lastTime.Date.AddDays(1).ToString("yyyyMMdd HH:mm");

            string subStartDate = string.Format(" >= '{0}' AND ", startDate);
            string subEndDate = string.Format(" < '{0}'", endDate);

            // With start field S this gives "(S >= 'a' AND S < 'b')". When an end field E is set,
            // rows also match if E falls in the range or if S <= 'a' and E >= 'b', so appointments
            // that span the whole range still appear.
            var dateWhereClause = new StringBuilder(string.Format("({0}{1}{0}{2})", DataStartField, subStartDate, subEndDate));
            if (useEndAttr)
            {
                dateWhereClause.AppendFormat(" OR ({0}{1}{0}{2})", DataEndField, subStartDate, subEndDate);
                dateWhereClause.Insert(0, "(");
                dateWhereClause.Append(") OR (");
                dateWhereClause.AppendFormat("({0} <= '{2}' AND {1} >= '{3}')", DataStartField, DataEndField, startDate, endDate);
                dateWhereClause.Append(")");
            }

            // The date clause is always added, either on its own or joined to the existing filter
            // with AND.
            if (string.IsNullOrEmpty(_effectiveWhereClause))
            {
                _effectiveWhereClause = dateWhereClause.ToString();
            }
            else
            {
                _effectiveWhereClause = string.Format("({0}) AND ({1})", _effectiveWhereClause, dateWhereClause);                    
            }

            // Load fills request.DataSet, and only its first table is used below.
            FragmentRequestReport request = new FragmentRequestReport(objectClassId,
                                                                      attributeMappings.ToString());
            request.RestrictToTypeIds = _restrictToTypeIds;
            request.Where = _effectiveWhereClause;

            request.Load();

            PerformanceDataController.Instance.LogData("SpsCalendar", "Server: LoadFragmentList Complete");

            DataTable table = request.DataSet.Tables[0];
            // Descriptions are converted before binding because the provider reads them from this
            // same table.
            PrepareDescription(table);
            // DataBind leads to GetAppointments, which reads this table back through
            // Scheduler.DataSource.
            DataSource = table;
            DataBind();
        }

        private void OnTimeSlotCreated(object sender, TimeSlotCreatedEventArgs eventArgs)
        {
            // Only the hour is compared, so with 30-minute slots and an 08:00 work start both the
            // 08:00 and 08:30 slots get the class; the client script positions to the first match.
            if (eventArgs.TimeSlot.Start.Hour == WorkDayStartTime.Hours)
            {
                eventArgs.TimeSlot.CssClass += " rsWorkDayStartTime";
            }
        }

        private static void PrepareDescription(DataTable table)
        {
            // The column exists only when a description field was mapped.
            if (!table.Columns.Contains("Scheduler-Description"))
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                var description = row.Field<string>("Scheduler-Description");

                //transform Html fragments to plain text
                if (!string.IsNullOrEmpty(description) &&
                    HtmlConverter.IsHtml(description))
                {
                    row["Scheduler-Description"] = HtmlConverter.ConvertHtmlToPlainText(description);
                }
            }
            // Commits the edits so the rows carry no pending changes.
            table.AcceptChanges();
        }

        /// <summary>
        /// Data source for RadScheduler
        /// </summary>
        private class SpsCalendarDataProvider : BaseCalendarDataProvider
        {
            public SpsCalendarDataProvider(Calendar scheduler) : base(scheduler)
            {
            }

            /// <summary>
            /// Returns null when nothing is bound and skips rows without a start date. Every other
            /// row becomes one appointment built from the Scheduler-* columns.
            /// </summary>
            public override IEnumerable<Appointment> GetAppointments(RadScheduler owner)
            {
                DataTable fragmentTable = (DataTable)Scheduler.DataSource;
                if (fragmentTable == null)
                {
                    return null;
                }

                var appointments = new List<Appointment>();

                bool useEndAttr = !string.IsNullOrEmpty(owner.DataEndField);
                bool useStartAttr = !string.IsNullOrEmpty(owner.DataStartField);
                bool useDescription = !string.IsNullOrEmpty(owner.DataDescriptionField);

                foreach (DataRow row in fragmentTable.Rows)
                {
                    if (row == null)
                    {
                        continue;
                    }

                    if (row["Scheduler-StartDate"] == null || row["Scheduler-StartDate"] is DBNull)
                    {
                        continue;
                    }

                    var appointment = owner.CreateAppointment();

                    appointment.ID = row["ID"];

                    // Stored times are treated as UTC and shown in local time.
                    var startDate = ConvertHelper.UTCtoLocalTime(ConvertHelper.ParseDateTime(row["Scheduler-StartDate"]));
                    // With no end value the appointment covers the whole day: a start of 14:30
                    // gives midnight to the next midnight.
                    if (useEndAttr && !(row["Scheduler-EndDate"] is DBNull))
                    {
                        appointment.Start = startDate;
                        appointment.End =
                            ConvertHelper.UTCtoLocalTime(ConvertHelper.ParseDateTime(row["Scheduler-EndDate"]));
                    }
                    else
                    {
                        appointment.Start = startDate.Date;
                        appointment.End = startDate.Date.AddDays(1);
                    }

                    // An end before the start is not allowed: start 10:00 with end 09:00 becomes
                    // 09:00 to 09:00.
                    if (appointment.Start > appointment.End)
                    {
                        appointment.Start = appointment.End;
                    }

                    appointment.Subject = ConvertHelper.ParseString(row["Scheduler-Subject"]);
                    if (useDescription)
                    {
                        appointment.Description = ConvertHelper.ParseString(row["Scheduler-Description"]);
                    }

                    // Icon is set only when LoadFragmentList mapped a quick filter column.
                    if (row.Table.Columns.Contains("Scheduler-QuickFilter"))
                    {
                        appointment.Attributes["Icon"] = ConvertHelper.ParseString(row["Scheduler-QuickFilter"]);
                    }
                    // The GUIDs are stored as strings because appointment attributes hold text;
                    // Update turns them back into Guid values.
                    appointment.Attributes["Expression-ObjectID"] = ConvertHelper.ParseGuid(row["Expression-ObjectID"]).ToString();
                    appointment.Attributes["Expression-TypeID"] = ConvertHelper.ParseGuid(row["Expression-TypeID"]).ToString();
                    appointment.Attributes["CommonState"] = ConvertHelper.ParseString(row["CommonState"]);

                    appointment.DataItem = row;
                    appointments.Add(appointment);
                }

                return appointments;
            }

            /// <summary>
            /// Does nothing unless the owner is an SpsCalendar. It then writes the appointment's
            /// Start and End to the configured attributes, each one only when its name is set.
            /// </summary>
            public override void Update(RadScheduler owner, Appointment appointmentToUpdate)
            {
                SpsCalendar scheduler = owner as SpsCalendar;
                if (scheduler == null)
                {
                    return;
                }

                // The GUID strings written by GetAppointments are parsed back here; a missing or
                // malformed attribute makes the Guid constructor throw.
                SPSObject spsObject = ObjectRequest.GetSPSObject(
                    new Guid(appointmentToUpdate.Attributes["Expression-TypeID"]),
                    new Guid(appointmentToUpdate.Attributes["Expression-ObjectID"]));
                string className = scheduler.SpsObjectClassName;

                if (!string.IsNullOrEmpty(scheduler.SpsObjectStartTimeAttribute))
                {
                    spsObject.UpdateAttribute(className, scheduler.SpsObjectStartTimeAttribute,
                                              appointmentToUpdate.Start);
                }
                if (!string.IsNullOrEmpty(scheduler.SpsObjectEndTimeAttribute))
                {
                    spsObject.UpdateAttribute(className, scheduler.SpsObjectEndTimeAttribute,
                                              appointmentToUpdate.End);
                }
            }
        }

        private void LocalizeControl()
        {
            // "Today" supplies both the header text and the advanced form's today label.
            Localization.HeaderToday = GetLocalizedString("Today");
            Localization.AllDay = GetLocalizedString("AllDay");
            Localization.Show24Hours = GetLocalizedString("Show24Hours");
            Localization.ShowBusinessHours = GetLocalizedString("ShowBusinessHours");
            Localization.ShowMore = GetLocalizedString("ShowMore");
            // Advanced Form Edit support
            Localization.AdvancedCalendarOK = GetLocalizedString("CalendarOK");
            Localization.AdvancedCalendarCancel = GetLocalizedString("CalendarCancel");
            Localization.AdvancedCalendarToday = GetLocalizedString("Today");

            // The control's culture is taken by name from the culture of the current thread.
            Culture = new System.Globalization.CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
        }

        private string GetLocalizedString(string key)
        {
            return Res.GetTypeString(key);
        }

        private object[] SaveState(object baseSaveObject)
        {
            // Slot layout: 0 is the base state, 1 is the where clause and 2 is the type ids.
            // LoadState reads the same indexes.
            object[] state = new object[3];
            state[0] = baseSaveObject;
            state[1] = _effectiveWhereClause;
            state[2] = _restrictToTypeIds;
            return state;
        }

        private object LoadState(object state)
        {
            // Fails if the state is not the three-slot array from SaveState.
            Object[] stateArray = (Object[])state;
            _effectiveWhereClause = stateArray[1] as string;
            _restrictToTypeIds = (Guid[])stateArray[2];
            return stateArray[0];
        }

        private string BuildKeywordLikeClause(string searchKeyword, System.Guid objClassId)
        {
            // Builds a prefix match over every string-typed attribute of the class. For attributes
            // Name and Code with keyword ab it gives "(Name like 'ab%' or Code like 'ab%') ", and
            // it stays null when no attribute qualifies.
            string whereClause = null;

            // Single quotes are doubled so the keyword stays inside its quoted literal: O'Neil
            // becomes O''Neil.
            searchKeyword = searchKeyword.Replace("'", "''");
            bool firstClause = true;
            System.Collections.Generic.IEnumerable<talnerex.SPS.DataLayer.SPSReaderAttribute> allAtts =
                talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassAttributeCollection(objClassId);
            foreach (talnerex.SPS.DataLayer.SPSReaderAttribute classAtt in allAtts)
            {
                if (classAtt.AttributeValueType != talnerex.SPS.DataLayer.Schema.AttributeType.StringType)
                    continue;

                if (firstClause)
                {
                    whereClause = string.Format("({0} like '{1}%'", classAtt.Name, searchKeyword);
                    firstClause = false;
                }
                else
                    whereClause += string.Format(" or {0} like '{1}%'", classAtt.Name, searchKeyword);
            }
            // The closing parenthesis is added only when an opening one was written.
            if (whereClause != null)
                whereClause = whereClause + ") ";

            return whereClause;
        }
    }
}
