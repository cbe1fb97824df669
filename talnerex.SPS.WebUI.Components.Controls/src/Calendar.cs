/*
 * Extends Telerik's RadScheduler as a calendar whose insert and delete are turned off and whose
 * appointments come from an in-memory list. The constructor installs a nested provider that turns
 * AppointmentList entries into scheduler appointments, and a template that draws each one as
 * background and corner divs plus title, time and description. CreateChildControls hides the
 * built-in footer and builds its own, with links, a date picker and navigation anchors.
 * OnPreRender picks the week's last day and the CSS classes, and Render zeroes table padding and
 * spacing across the content tree. Choosing a date in the footer picker switches to day view on
 * that date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Telerik.Web.UI;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Logic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI.Calendar;
using System.Globalization;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// ShowCalendarWeek and HideSelection live in ViewState, but AppointmentList is a plain
    /// property, so it has to be assigned on every request before the provider reads it.
    /// </summary>
    public class Calendar : RadScheduler
    {
        /// <summary>
        /// (A) - if true calendar shows all week days
        /// (B) - if false calendar shows only work week days
        /// </summary>
        [Category("Behaviour")]
        [DefaultValue("False")]
        [Description("Show 7-days week")]
        public bool ShowCalendarWeek
        {
            get
            {
                // When no value is stored yet, false is written into ViewState and returned, so a
                // new control defaults to the five-day week view.
                var viewState = ViewState["ShowCalendarWeek"];
                if (viewState == null)
                {
                    ViewState["ShowCalendarWeek"] = false;
                    return false;
                }
                else
                {
                    return (bool)ViewState["ShowCalendarWeek"];
                }
            }
            set
            {
                ViewState["ShowCalendarWeek"] = value;
            }
        }

        /// <summary>
        /// Source list for BaseCalendarDataProvider.GetAppointments; left null, the provider
        /// returns null instead of appointments.
        /// </summary>
        public List<AppointmentDescriptor> AppointmentList
        {
            get;
            set;
        }

        public bool HideSelection
        {
            get
            {
                // Same default-to-false pattern as ShowCalendarWeek; true makes OnPreRender add
                // the calendarSelectionHidden class.
                var viewState = ViewState["HideSelection"];
                if (viewState == null)
                {
                    ViewState["HideSelection"] = false;
                    return false;
                }
                else
                {
                    return (bool)ViewState["HideSelection"];
                }
            }
            set
            {
                ViewState["HideSelection"] = value;
            }
        }

        public override bool EnableEmbeddedBaseStylesheet
        {
            get
            {
                // we include our own base stylesheet
                return false;
            }
        }

        /// <summary>
        /// These accessors walk the child tree by fixed positions: the first child is the top
        /// wrapper, its first child is the content, and that one's first child is taken as a Table.
        /// A different tree shape makes an index throw or the as-cast return null.
        /// </summary>
        protected Control TopWrapControl
        {
            get { return Controls[0]; }
        }

        protected Control ContentControl
        {
            get { return TopWrapControl.Controls[0]; }
        }

        protected Table TopTableControl
        {
            get { return ContentControl.Controls[0] as Table; }
        }

        protected TableRow WeekViewHeaderRow
        {
            get { return TopTableControl.Rows[0]; }
        }

        protected TableCell WeekViewHorizontalHeaderWrapper
        {
            get { return WeekViewHeaderRow.Cells[1]; }
        }

        protected Table WeekViewHorizontalHeaderTable
        {
            // Reaches the header table by following the first child three times below the second
            // header cell; SetWeekCurrentDayHeaderClass reads its first row.
            get { return WeekViewHorizontalHeaderWrapper.Controls[0].Controls[0].Controls[0] as Table; }
        }

        public Calendar()
        {
            // The provider reads AppointmentList from this instance, so the list is taken from the
            // calendar itself and not passed to the provider.
            Provider = new BaseCalendarDataProvider(this);
            // Monday to Sunday is the default span; OnPreRender moves LastDayOfWeek to Friday for
            // the work-week case.
            FirstDayOfWeek = DayOfWeek.Monday;
            LastDayOfWeek = DayOfWeek.Sunday;
            SelectedView = SchedulerViewType.WeekView;

            ShowHeader = false;
            AppointmentTemplate = new CalendarAppointmentTemplate();
            AllowDelete = false;
            AllowInsert = false;
            NumberOfHoveredRows = 1;
            OverflowBehavior = OverflowBehavior.Expand;

            CustomAttributeNames = new string[] { "IconUrl", "IconTitle" };

            // A culture with no AM designator uses a 24-hour clock, so the hours panel takes its
            // short time pattern; otherwise the scheduler's own hour format stays.
            var culture = CultureInfo.CurrentUICulture;
            if (string.IsNullOrEmpty(culture.DateTimeFormat.AMDesignator))
            {
                HoursPanelTimeFormat = culture.DateTimeFormat.ShortTimePattern;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Week view with ShowCalendarWeek false ends on Friday, giving Monday to Friday; any
            // other view, or ShowCalendarWeek true, ends on Sunday. It is set before
            // base.OnPreRender runs.
            LastDayOfWeek = !ShowCalendarWeek && SelectedView == SchedulerViewType.WeekView
                ? DayOfWeek.Friday
                : DayOfWeek.Sunday;

            // Appends " calendar" only when it is missing, so a class value carried over from an
            // earlier request doesn't gain a second copy.
            if (!CssClass.Contains(" calendar"))
            {
                CssClass += " calendar";
            }
            if (HideSelection)
            {
                CssClass += " calendarSelectionHidden";
            }
            else
            {
                // Replace removes every occurrence, so turning HideSelection off clears the class
                // added on earlier requests.
                CssClass = CssClass.Replace(" calendarSelectionHidden", string.Empty);
            }
            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/Calendar.js", true);
            base.OnPreRender(e);

            // Runs after base.OnPreRender and reads the week header table through the positional
            // accessors.
            if (SelectedView == SchedulerViewType.WeekView)
            {
                SetWeekCurrentDayHeaderClass();
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Padding and spacing are changed before base.Render so they appear in the output; the
            // walk covers every descendant of ContentControl.
            FixTablesLayout(ContentControl.Controls);
            base.Render(writer);
        }

        protected override void CreateChildControls()
        {
            // ShowFooter is switched off while the base builds its tree so no built-in footer is
            // made. The custom footer is then appended to the top wrapper, and the original value
            // is put back so the property reads unchanged.
            var showFooter = ShowFooter;
            ShowFooter = false;
            base.CreateChildControls();

            if (showFooter)
            {
                HtmlGenericControl footer = new HtmlGenericControl("div");
                footer.Attributes["class"] = "rsFooter";
                CreateFooterControls(footer);
                TopWrapControl.Controls.Add(footer);
            }

            ShowFooter = showFooter;

            // Runs after base.CreateChildControls, once the appointment controls it resizes exist.
            FixAppopintmentsHeight();
        }

        private void FixTablesLayout(ControlCollection controls)
        {
            // Depth-first walk: every Table at any depth gets zero padding and spacing, and the
            // walk also goes into each table's own children.
            foreach (Control c in controls)
            {
                if (c is Table)
                {
                    var table = c as Table;
                    table.CellPadding = 0;
                    table.CellSpacing = 0;
                }

                FixTablesLayout(c.Controls);
            }
        }

        private void FixAppopintmentsHeight()
        {
            // Each rendered appointment control grows by 3 pixels, and its first child gets the
            // same height if it is a WebControl. The height is then stored as a rowsCount
            // attribute, in scheduler rows rounded up. Example: height 50 becomes 53; with
            // RowHeight 25, 53/25 = 2.12 gives rowsCount 3.
            foreach (var appointment in Appointments)
            {
                foreach (var appointmentControl in appointment.AppointmentControls)
                {
                    var newControlHeight = appointmentControl.Height;
                    // The current value is rounded to a whole number with Convert.ToInt32 and then
                    // always set as a pixel unit, whatever unit it had before.
                    newControlHeight = Unit.Pixel(Convert.ToInt32(newControlHeight.Value) + 3);
                    appointmentControl.Height = newControlHeight;
                    WebControl appoinemtnMainControl = appointmentControl.Controls[0] as WebControl;
                    if (appoinemtnMainControl != null)
                    {
                        appoinemtnMainControl.Height = newControlHeight;
                    }

                    int rowsCount = Convert.ToInt32(Math.Ceiling(newControlHeight.Value / RowHeight.Value));
                    appointmentControl.Attributes["rowsCount"] = rowsCount.ToString();
                }
            }
        }

        private void SetWeekCurrentDayHeaderClass()
        {
            // Uses server local time; if now falls outside the visible range, no header cell is
            // marked.
            DateTime now = DateTime.Now;
            if (VisibleRangeStart > now || VisibleRangeEnd < now)
            {
                return;
            }

            // Maps DayOfWeek, where Sunday is 0, to a Monday-based column: Monday 0 to Saturday 5,
            // Sunday 6. Example: Wednesday (3) gives column 2.
            var todayPosition = (int)now.DayOfWeek == 0 ? 6 : (int)now.DayOfWeek - 1;
            TableRow headerRow = WeekViewHorizontalHeaderTable.Rows[0];
            // In the Monday-to-Friday week the row has 5 cells, so Saturday (5) and Sunday (6)
            // return here without marking anything.
            if (headerRow.Cells.Count <= todayPosition)
            {
                return;
            }

            headerRow.Cells[todayPosition].CssClass += " rsTodayCell";
        }

        #region Footer Toolbar
        private void CreateFooterControls(HtmlGenericControl footer)
        {
            // Nothing is added in the designer, so the footer div stays empty there.
            if (DesignMode)
            {
                return;
            }

            // The hours toggle appears in day and week views but not in month view.
            if (SelectedView != SchedulerViewType.MonthView)
            {
                AddHoursModeLink(footer);
            }

            // The toolbar holds, in order, the today link, the date picker and the previous/next
            // anchors.
            HtmlGenericControl footer_toolbar = new HtmlGenericControl("div");
            footer_toolbar.Attributes["class"] = "footer_toolbar";
            AddTodayLink(footer_toolbar);
            AddDatePicker(footer_toolbar);
            AddNavigationControls(footer_toolbar);

            footer.Controls.Add(footer_toolbar);
        }

        private void AddHoursModeLink(HtmlGenericControl footer)
        {
            var fullTime = new HtmlGenericControl("a");
            footer.Controls.Add(fullTime);
            fullTime.Attributes["class"] = "rsFullTime";
            fullTime.Attributes["href"] = "#";
            // The text names the mode the link switches to: in full-time mode it offers business
            // hours, otherwise 24 hours. The anchor has only a class and href "#"; no server
            // handler is attached.
            fullTime.InnerHtml = ShowFullTime ? Localization.ShowBusinessHours : Localization.Show24Hours;
        }

        private void AddTodayLink(HtmlGenericControl container)
        {
            // The today link is wrapped in an em element; like the other footer anchors it gets no
            // server-side handler.
            Control em = new WebControl(HtmlTextWriterTag.Em);
            container.Controls.Add(em);
            var todayLink = new HtmlGenericControl("a");
            em.Controls.Add(todayLink);

            todayLink.Attributes["class"] = "rsToday";
            todayLink.InnerText = Localization.HeaderToday;
            todayLink.Attributes["href"] = "#";
        }

        /// <summary>
        /// Adds an activator anchor and a wrapper div holding a RadCalendar. The calendar marks
        /// today's cell through a repeating special day and takes skins, scripts, culture and the
        /// selected date from the scheduler. AutoPostBack with SelectionChanged sends a picked date
        /// to DatePickerSelectedDateChanged.
        /// </summary>
        private void AddDatePicker(HtmlGenericControl container)
        {
            var anchor = new HtmlGenericControl("a");
            container.Controls.Add(anchor);

            anchor.Attributes["class"] = "rsDatePickerActivator";
            anchor.Attributes["href"] = "#";

            var wrapper = new WebControl(HtmlTextWriterTag.Div);
            container.Controls.Add(wrapper);
            wrapper.CssClass = "rsDatePickerWrapper";

            var calendar = new RadCalendar();
            var item = new RadCalendarDay{Repeatable = Telerik.Web.UI.Calendar.RecurringEvents.Today};
            item.ItemStyle.CssClass = "rsTodayCell";
            calendar.SpecialDays.Add(item);
            wrapper.Controls.Add(calendar);
            // The picker gets a fixed ID, and single selection with one view column keeps the
            // picker to one date in one month.
            calendar.ID = "SelectedDateCalendar";
            calendar.AutoPostBack = true;
            calendar.SelectionChanged += DatePickerSelectedDateChanged;
            calendar.EnableEmbeddedSkins = EnableEmbeddedSkins;
            calendar.EnableEmbeddedScripts = EnableEmbeddedScripts;
            calendar.CultureInfo = Culture;
            calendar.SelectedDate = SelectedDate;
            calendar.FocusedDate = SelectedDate;
            calendar.EnableMultiSelect = false;
            calendar.CssClass = "rsDatePickerCalendar";
            calendar.ShowRowHeaders = false;
            calendar.UseColumnHeadersAsSelectors = false;
            calendar.MultiViewColumns = 1;
            calendar.ShowOtherMonthsDays = true;
            calendar.RangeMinDate = new DateTime(1900, 1, 1);

            calendar.FastNavigationSettings.OkButtonCaption = Localization.AdvancedCalendarOK;
            calendar.FastNavigationSettings.CancelButtonCaption = Localization.AdvancedCalendarCancel;
            calendar.FastNavigationSettings.TodayButtonCaption = Localization.AdvancedCalendarToday;
        }

        private void AddNavigationControls(HtmlGenericControl container)
        {
            // Both the previous and the next anchors go into a p element, which is then added to
            // the toolbar.
            var controlsContainer = new WebControl(HtmlTextWriterTag.P);
            var previousPeriod = new HtmlGenericControl("a");
            controlsContainer.Controls.Add(previousPeriod);

            previousPeriod.Attributes["class"] = "rsPrevDay";
            previousPeriod.Attributes["href"] = "#";

            var nextPeriod = new HtmlGenericControl("a");
            controlsContainer.Controls.Add(nextPeriod);

            nextPeriod.Attributes["class"] = "rsNextDay";
            nextPeriod.Attributes["href"] = "#";

            container.Controls.Add(controlsContainer);
        }

        void DatePickerSelectedDateChanged(object sender, SelectedDatesEventArgs e)
        {
            // An empty selection is ignored, and only the first selected date is used, with its
            // time part dropped.
            if (e.SelectedDates.Count == 0)
            {
                return;
            }

            var selectedDate = e.SelectedDates[0].Date;

            // Only when OnSchedulerNavigationCommand returns true does the calendar switch to day
            // view on the date and call Rebind, then OnSchedulerNavigationComplete, in that order.
            if (OnSchedulerNavigationCommand(SchedulerNavigationCommand.NavigateToSelectedDate, selectedDate))
            {
                SelectedView = SchedulerViewType.DayView;
                SelectedDate = selectedDate;
                Rebind();

                OnSchedulerNavigationComplete(SchedulerNavigationCommand.NavigateToSelectedDate);
            }
        }
        #endregion // Footer Toolbar

        #region Data provider related
        /// <summary>
        /// Plain data holder; GetAppointments copies each field onto a scheduler appointment and
        /// keeps the descriptor as its DataItem.
        /// </summary>
        public class AppointmentDescriptor
        {
            public Object ID
            {
                get;
                set;
            }

            public DateTime StartDate
            {
                get;
                set;
            }

            public DateTime EndDate
            {
                get;
                set;
            }

            public String Title
            {
                get;
                set;
            }

            public String Description
            {
                get;
                set;
            }

            public String Icon
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Resources and resource types come from the Calendar passed to the constructor, not from
        /// the owner argument. Update and Insert are empty, so changes made through the scheduler
        /// are not stored anywhere by this provider.
        /// </summary>
        protected class BaseCalendarDataProvider : SchedulerProviderBase
        {
            protected readonly Calendar Scheduler;

            public BaseCalendarDataProvider(Calendar scheduler)
            {
                Scheduler = scheduler;
            }

            private Resource GetResource(string type, Object key)
            {
                // Linear search over the resources of the type; a null key matches nothing and
                // gives null, otherwise the first resource whose Key.Equals(key) is returned.
                var resources = GetResourcesByType(Scheduler, type).ToList();

                return resources.Find(res => key != null && res.Key.Equals(key));
            }

            #region Overrides of SchedulerProviderBase

            public override IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType)
            {
                return Scheduler.Resources.GetResourcesByType(resourceType);
            }

            public override IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner)
            {
                // Copies the collection into a new array, so the caller gets a snapshot rather
                // than the live collection.
                ResourceType[] types = new ResourceType[Scheduler.ResourceTypes.Count];
                Scheduler.ResourceTypes.CopyTo(types, 0);
                return types;
            }

            public override IEnumerable<Appointment> GetAppointments(RadScheduler owner)
            {
                // A null list gives null; an empty list gives an empty list.
                if (Scheduler.AppointmentList == null)
                {
                    return null;
                }

                var appointments = new List<Appointment>();
                // One appointment per descriptor, in list order, created through
                // owner.CreateAppointment.
                foreach (AppointmentDescriptor ad in Scheduler.AppointmentList)
                {
                    Appointment toReturn = owner.CreateAppointment();

                    toReturn.ID = ad.ID;
                    toReturn.Start = ad.StartDate;
                    toReturn.End = ad.EndDate;
                    toReturn.Subject = ad.Title;
                    toReturn.Description = ad.Description;
                    // Stored under "Icon"; the template inserts this value into its markup as
                    // given.
                    toReturn.Attributes["Icon"] = ad.Icon;

                    toReturn.DataItem = ad;
                    appointments.Add(toReturn);
                }

                return appointments;
            }

            public override void Update(RadScheduler owner, Appointment appointmentToUpdate)
            {
            }

            public override void Insert(RadScheduler owner, Appointment appointmentToInsert)
            {
            }
            #endregion // Overrides of SchedulerProviderBase
        }
        #endregion // Data provider related

        private class CalendarAppointmentTemplate : ITemplate
        {

            /// <summary>
            /// Builds markup only when the container is a SchedulerAppointmentContainer that has an
            /// appointment; otherwise the container stays empty.
            /// </summary>
            public void InstantiateIn(System.Web.UI.Control container)
            {
                var schedulerContainer = container as SchedulerAppointmentContainer;
                if (schedulerContainer == null)
                {
                    return;
                }

                var appointment = schedulerContainer.Appointment;
                if (appointment == null)
                {
                    return;
                }

                // Each decorative div holds a non-breaking space so it is never empty.
                var background = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                background.Attributes["class"] = "appointment_background";

                var icon = appointment.Attributes["Icon"];
                var time = FormatAppointmentTime(appointment);
                var content = new HtmlGenericControl("div")
                {
                    InnerHtml = string.Format(
                        @"<div class='appointment_title_container'>{3}<span class='appointment_title'>{0}</span></div><span class='appointment_time'>{1}</span><span class='appointment_description'>{2}</span>",
                        HtmlEncoder.HtmlEncode(appointment.Subject), FormatAppointmentTime(appointment), HtmlEncoder.HtmlEncode(appointment.Description), icon)
                };
                content.Attributes["class"] = "appointment_container";
                // An appointment of 30 minutes or less gets the small-size class. Example:
                // 10:00–10:30 gives 10:30 >= 10:30, so it is small; 10:00–10:31 is not.
                if (appointment.Start.AddMinutes(30) >= appointment.End)
                {
                    content.Attributes["class"] += " smallsize_appointment_container";
                }

                // Elements are added in this order: background, inner background, the four corner
                // divs (tl, tr, br, bl), then the content, and that is their order in the output.
                container.Controls.Add(background);

                HtmlGenericControl backgroundInner = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                backgroundInner.Attributes["class"] = "appointment_background_inner";
                container.Controls.Add(backgroundInner);

                HtmlGenericControl tlBorder = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                tlBorder.Attributes["class"] = "appointment_border_tl";
                container.Controls.Add(tlBorder);

                HtmlGenericControl trBorder = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                trBorder.Attributes["class"] = "appointment_border_tr";
                container.Controls.Add(trBorder);

                HtmlGenericControl brBorder = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                brBorder.Attributes["class"] = "appointment_border_br";
                container.Controls.Add(brBorder);

                HtmlGenericControl blBorder = new HtmlGenericControl("div") { InnerHtml = "&nbsp;" };
                blBorder.Attributes["class"] = "appointment_border_bl";
                container.Controls.Add(blBorder);

                container.Controls.Add(content);
                // The tooltip is plain text on three lines: subject, time range, description.
                appointment.ToolTip = appointment.Subject + Environment.NewLine + time + Environment.NewLine + appointment.Description;
            }

            private string FormatAppointmentTime(Appointment appointment)
            {
                DateTime start = appointment.Start;
                DateTime end = appointment.End;
                // The format is "HH:mm" when the culture has no AM designator and "h:mm tt"
                // otherwise.
                var timeSeparator = string.IsNullOrEmpty(CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator) ? "HH:mm" : "h:mm tt";

                // Same day gives times only, such as "14:00 - 15:30". Across days, each end is
                // prefixed with its short date.
                if (start.Date == end.Date)
                {
                    return string.Format("{0} - {1}", start.ToString(timeSeparator), end.ToString(timeSeparator));
                }

                return String.Format("{0} - {1}", start.ToShortDateString() + " " + start.ToString(timeSeparator), end.ToShortDateString() + " " + end.ToString(timeSeparator));
            }
        }
    }
}
