// Stand-in for the Telerik.Web.UI scheduler and calendar (Telerik UI for ASP.NET AJAX), which no registry serves.
// The scheduler asks its provider for the appointments and lays them out as tables: a day or
// week grid of hourly time slots, or a month of days. Navigation and moving an appointment come
// back as postback arguments (see RaisePostBackEvent).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	public delegate void TimeSlotCreatedEventHandler(object sender, TimeSlotCreatedEventArgs e);

	public delegate void SchedulerNavigationCommandEventHandler(object sender, SchedulerNavigationCommandEventArgs e);

	public delegate void SchedulerNavigationCompleteEventHandler(object sender, SchedulerNavigationCompleteEventArgs e);

	public enum SchedulerViewType { DayView, WeekView, MonthView }

	public enum SchedulerNavigationCommand
	{
		NavigateToNextPeriod,
		NavigateToPreviousPeriod,
		NavigateToSelectedDate,
		SwitchToDayView,
		SwitchToWeekView,
		SwitchToMonthView
	}

	public enum OverflowBehavior { Scroll, Expand }

	/// <summary>Reads and writes the scheduler's appointments.</summary>
	public abstract class SchedulerProviderBase
	{
		public abstract IEnumerable<Appointment> GetAppointments(RadScheduler owner);

		public abstract void Insert(RadScheduler owner, Appointment appointmentToInsert);

		public abstract void Update(RadScheduler owner, Appointment appointmentToUpdate);

		public virtual IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner)
		{
			return owner.ResourceTypes;
		}

		public virtual IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType)
		{
			return owner.Resources.GetResourcesByType(resourceType);
		}
	}

	public class Appointment
	{
		public object ID { get; set; }

		public DateTime Start { get; set; }

		public DateTime End { get; set; }

		public string Subject { get; set; }

		public string Description { get; set; }

		public string ToolTip { get; set; }

		public object DataItem { get; set; }

		/// <summary>Custom values by name; a missing name reads as null.</summary>
		public StringDictionary Attributes { get; } = new StringDictionary();

		/// <summary>The controls that show the appointment (one per day it covers).</summary>
		public List<WebControl> AppointmentControls { get; } = new List<WebControl>();
	}

	public class Resource
	{
		public string Type { get; set; }

		public object Key { get; set; }

		public string Text { get; set; }
	}

	public class ResourceType
	{
		public string Name { get; set; }
	}

	public class ResourceCollection : List<Resource>
	{
		public IEnumerable<Resource> GetResourcesByType(string type)
		{
			return this.Where(r => r.Type == type).ToList();
		}
	}

	/// <summary>The container the appointment template is instantiated in.</summary>
	public class SchedulerAppointmentContainer : Control, INamingContainer
	{
		public SchedulerAppointmentContainer(Appointment appointment)
		{
			Appointment = appointment;
		}

		public Appointment Appointment { get; private set; }
	}

	public class SchedulerTimeSlot
	{
		internal SchedulerTimeSlot(DateTime start, TimeSpan duration)
		{
			Start = start;
			End = start + duration;
		}

		public DateTime Start { get; private set; }

		public DateTime End { get; private set; }

		public string CssClass { get; set; }
	}

	public class TimeSlotCreatedEventArgs : EventArgs
	{
		public TimeSlotCreatedEventArgs(SchedulerTimeSlot timeSlot)
		{
			TimeSlot = timeSlot;
		}

		public SchedulerTimeSlot TimeSlot { get; private set; }
	}

	public class SchedulerNavigationCommandEventArgs : EventArgs
	{
		public SchedulerNavigationCommandEventArgs(SchedulerNavigationCommand command, DateTime selectedDate)
		{
			Command = command;
			SelectedDate = selectedDate;
		}

		public SchedulerNavigationCommand Command { get; private set; }

		public DateTime SelectedDate { get; private set; }

		public bool Cancel { get; set; }
	}

	public class SchedulerNavigationCompleteEventArgs : EventArgs
	{
		public SchedulerNavigationCompleteEventArgs(SchedulerNavigationCommand command)
		{
			Command = command;
		}

		public SchedulerNavigationCommand Command { get; private set; }
	}

	public class MonthViewSettings
	{
		public int VisibleAppointmentsPerDay { get; set; }
	}

	public class SchedulerStrings
	{
		public string HeaderToday { get; set; }

		public string AllDay { get; set; }

		public string Show24Hours { get; set; }

		public string ShowBusinessHours { get; set; }

		public string ShowMore { get; set; }

		public string AdvancedCalendarOK { get; set; }

		public string AdvancedCalendarCancel { get; set; }

		public string AdvancedCalendarToday { get; set; }
	}

	public class RadScheduler : RadWebControl, INamingContainer, IPostBackEventHandler
	{
		private List<Appointment> _appointments = new List<Appointment>();

		public RadScheduler()
			: base(HtmlTextWriterTag.Div)
		{
			FirstDayOfWeek = DayOfWeek.Sunday;
			LastDayOfWeek = DayOfWeek.Saturday;
			DayStartTime = TimeSpan.FromHours(8);
			DayEndTime = TimeSpan.FromHours(18);
			RowHeight = Unit.Pixel(25);
			ShowHeader = true;
			ShowFooter = true;
			AllowEdit = true;
			AllowInsert = true;
			AllowDelete = true;
		}

		public event TimeSlotCreatedEventHandler TimeSlotCreated;

		public event SchedulerNavigationCommandEventHandler NavigationCommand;

		public event SchedulerNavigationCompleteEventHandler NavigationComplete;

		public SchedulerProviderBase Provider { get; set; }

		public object DataSource { get; set; }

		public string DataStartField { get; set; }

		public string DataEndField { get; set; }

		public string DataSubjectField { get; set; }

		public string DataDescriptionField { get; set; }

		public IEnumerable<Appointment> Appointments
		{
			get { return _appointments; }
		}

		public ResourceCollection Resources { get; } = new ResourceCollection();

		public List<ResourceType> ResourceTypes { get; } = new List<ResourceType>();

		public ITemplate AppointmentTemplate { get; set; }

		public string[] CustomAttributeNames { get; set; }

		public SchedulerViewType SelectedView
		{
			get { return (SchedulerViewType)(ViewState["SelectedView"] ?? SchedulerViewType.DayView); }
			set { ViewState["SelectedView"] = value; }
		}

		public DateTime SelectedDate
		{
			get { return (DateTime)(ViewState["SelectedDate"] ?? DateTime.Today); }
			set { ViewState["SelectedDate"] = value.Date; }
		}

		public DayOfWeek FirstDayOfWeek { get; set; }

		public DayOfWeek LastDayOfWeek { get; set; }

		public TimeSpan DayStartTime { get; set; }

		public TimeSpan DayEndTime { get; set; }

		/// <summary>
		/// WorkDayStartTime and WorkDayEndTime start at zero in this stub, and no view reads them;
		/// the library's scheduler defaults them to 8:00 and 17:00 and uses them for its
		/// business-hours display.
		/// </summary>
		public TimeSpan WorkDayStartTime { get; set; }

		public TimeSpan WorkDayEndTime { get; set; }

		/// <summary>Whether the day and week views show all 24 hours instead of DayStartTime to DayEndTime.</summary>
		public bool ShowFullTime
		{
			get { return (bool)(ViewState["ShowFullTime"] ?? false); }
			set { ViewState["ShowFullTime"] = value; }
		}

		public Unit RowHeight { get; set; }

		public string HoursPanelTimeFormat { get; set; }

		public bool ShowHeader { get; set; }

		public bool ShowFooter { get; set; }

		public bool AllowEdit { get; set; }

		public bool AllowInsert { get; set; }

		public bool AllowDelete { get; set; }

		public int NumberOfHoveredRows { get; set; }

		public OverflowBehavior OverflowBehavior { get; set; }

		public MonthViewSettings MonthView { get; } = new MonthViewSettings();

		public SchedulerStrings Localization { get; } = new SchedulerStrings();

		public CultureInfo Culture { get; set; }

		public string OnClientAppointmentClick { get; set; }

		public string OnClientAppointmentDoubleClick { get; set; }

		public string OnClientAppointmentEditing { get; set; }

		public string OnClientTimeSlotClick { get; set; }

		/// <summary>The first shown day.</summary>
		public DateTime VisibleRangeStart
		{
			get
			{
				DateTime date = SelectedDate;
				if (SelectedView == SchedulerViewType.DayView)
					return date;
				if (SelectedView == SchedulerViewType.MonthView)
					date = new DateTime(date.Year, date.Month, 1);
				return date.AddDays(-(((int)date.DayOfWeek - (int)FirstDayOfWeek + 7) % 7));
			}
		}

		/// <summary>The day after the last shown day.</summary>
		public DateTime VisibleRangeEnd
		{
			get
			{
				switch (SelectedView)
				{
					case SchedulerViewType.DayView:
						return VisibleRangeStart.AddDays(1);
					case SchedulerViewType.WeekView:
						return VisibleRangeStart.AddDays(((int)LastDayOfWeek - (int)FirstDayOfWeek + 7) % 7 + 1);
					default:
						return VisibleRangeStart.AddDays(42);
				}
			}
		}

		public override ControlCollection Controls
		{
			get
			{
				EnsureChildControls();
				return base.Controls;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			base.Render(writer);
		}

		public Appointment CreateAppointment()
		{
			return new Appointment();
		}

		public override void DataBind()
		{
			OnDataBinding(EventArgs.Empty);
			// This stub reads appointments only from the provider, and DataSource and the
			// Data...Field properties are never used to build them; the library's scheduler can
			// also bind DataSource through those field names.
			_appointments = Provider == null ? new List<Appointment>() : (Provider.GetAppointments(this) ?? Enumerable.Empty<Appointment>()).ToList();
			ChildControlsCreated = false;
		}

		public void Rebind()
		{
			DataBind();
		}

		private bool _requiresDataBinding;

		/// <summary>A data property changed: the appointments are bound again before rendering.</summary>
		protected virtual void OnDataPropertyChanged()
		{
			_requiresDataBinding = true;
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (_requiresDataBinding)
			{
				_requiresDataBinding = false;
				DataBind();
			}
			base.OnPreRender(e);
		}

		/// <summary>Raises NavigationCommand; false when a handler cancelled the navigation.</summary>
		protected bool OnSchedulerNavigationCommand(SchedulerNavigationCommand command, DateTime selectedDate)
		{
			var e = new SchedulerNavigationCommandEventArgs(command, selectedDate);
			if (NavigationCommand != null)
				NavigationCommand(this, e);
			return !e.Cancel;
		}

		protected void OnSchedulerNavigationComplete(SchedulerNavigationCommand command)
		{
			if (NavigationComplete != null)
				NavigationComplete(this, new SchedulerNavigationCompleteEventArgs(command));
		}

		protected virtual void OnTimeSlotCreated(TimeSlotCreatedEventArgs e)
		{
			if (TimeSlotCreated != null)
				TimeSlotCreated(this, e);
		}

		/// <summary>
		/// Arguments: a navigation command name, optionally ":yyyy-MM-dd" for
		/// NavigateToSelectedDate; or "Move:index:yyyy-MM-ddTHH:mm" to move an appointment
		/// (keeping its length), which the provider then updates.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			string[] parts = eventArgument.Split(new[] { ':' }, 3);
			if (parts[0] == "Move")
			{
				Appointment appointment = _appointments[int.Parse(parts[1], CultureInfo.InvariantCulture)];
				DateTime start = DateTime.ParseExact(parts[2], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
				if (!AllowEdit)
					return;
				appointment.End = start + (appointment.End - appointment.Start);
				appointment.Start = start;
				// This stub hands the moved appointment straight to the provider, and no
				// AppointmentUpdate event is raised first; the library's scheduler raises that
				// event and lets a handler cancel the change.
				Provider.Update(this, appointment);
				Rebind();
				return;
			}
			var command = (SchedulerNavigationCommand)Enum.Parse(typeof(SchedulerNavigationCommand), parts[0]);
			DateTime date = SelectedDate;
			int step = SelectedView == SchedulerViewType.DayView ? 1 : SelectedView == SchedulerViewType.WeekView ? 7 : 0;
			switch (command)
			{
				case SchedulerNavigationCommand.NavigateToNextPeriod:
					date = step == 0 ? date.AddMonths(1) : date.AddDays(step);
					break;
				case SchedulerNavigationCommand.NavigateToPreviousPeriod:
					date = step == 0 ? date.AddMonths(-1) : date.AddDays(-step);
					break;
				case SchedulerNavigationCommand.NavigateToSelectedDate:
					date = DateTime.ParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
					break;
			}
			if (!OnSchedulerNavigationCommand(command, date))
				return;
			SelectedDate = date;
			if (command == SchedulerNavigationCommand.SwitchToDayView)
				SelectedView = SchedulerViewType.DayView;
			else if (command == SchedulerNavigationCommand.SwitchToWeekView)
				SelectedView = SchedulerViewType.WeekView;
			else if (command == SchedulerNavigationCommand.SwitchToMonthView)
				SelectedView = SchedulerViewType.MonthView;
			Rebind();
			OnSchedulerNavigationComplete(command);
		}

		/// <summary>
		/// Builds: a wrapping div, its content div, and in it one table. Day and week views: row 0
		/// holds the corner cell and, in cell 1, div/div/table with one header cell per day; row 1
		/// holds the hours and the slot grid. Month view: one row per week.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();
			if (_appointments.Count == 0 && Provider != null && DataSource == null)
				_appointments = (Provider.GetAppointments(this) ?? Enumerable.Empty<Appointment>()).ToList();
			foreach (Appointment appointment in _appointments)
				appointment.AppointmentControls.Clear();
			var wrap = new HtmlGenericControl("div");
			wrap.Attributes["class"] = "rsWrap";
			Controls.Add(wrap);
			var content = new HtmlGenericControl("div");
			content.Attributes["class"] = "rsContent";
			wrap.Controls.Add(content);
			var table = new Table { CssClass = "rsContentTable" };
			content.Controls.Add(table);
			if (SelectedView == SchedulerViewType.MonthView)
				BuildMonth(table);
			else
				BuildDays(table);
		}

		private void BuildDays(Table table)
		{
			DateTime start = VisibleRangeStart;
			int days = (VisibleRangeEnd - start).Days;
			TimeSpan from = ShowFullTime ? TimeSpan.Zero : DayStartTime;
			TimeSpan to = ShowFullTime ? TimeSpan.FromHours(24) : DayEndTime;

			var headerRow = new TableRow();
			table.Rows.Add(headerRow);
			headerRow.Cells.Add(new TableCell { CssClass = "rsCorner" });
			var headerCell = new TableCell();
			headerRow.Cells.Add(headerCell);
			var outer = new HtmlGenericControl("div");
			var inner = new HtmlGenericControl("div");
			var headerTable = new Table { CssClass = "rsHorizontalHeaderTable" };
			headerCell.Controls.Add(outer);
			outer.Controls.Add(inner);
			inner.Controls.Add(headerTable);
			var dayRow = new TableRow();
			headerTable.Rows.Add(dayRow);
			for (int d = 0; d < days; d++)
				dayRow.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(start.AddDays(d).ToString("ddd d", Culture ?? CultureInfo.CurrentCulture)) });

			var bodyRow = new TableRow();
			table.Rows.Add(bodyRow);
			var hoursCell = new TableCell { CssClass = "rsVerticalHeader" };
			var slotsCell = new TableCell { CssClass = "rsContentScrollArea" };
			bodyRow.Cells.Add(hoursCell);
			bodyRow.Cells.Add(slotsCell);
			var hours = new Table();
			var slots = new Table();
			hoursCell.Controls.Add(hours);
			slotsCell.Controls.Add(slots);
			string hourFormat = string.IsNullOrEmpty(HoursPanelTimeFormat) ? "t" : HoursPanelTimeFormat;
			for (TimeSpan hour = from; hour < to; hour += TimeSpan.FromHours(1))
			{
				var hourRow = new TableRow { Height = RowHeight };
				hourRow.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(DateTime.Today.Add(hour).ToString(hourFormat, Culture ?? CultureInfo.CurrentCulture)) });
				hours.Rows.Add(hourRow);
				var slotRow = new TableRow { Height = RowHeight };
				slots.Rows.Add(slotRow);
				for (int d = 0; d < days; d++)
				{
					// Every slot in this stub is one hour long; the library's scheduler splits
					// each hour by MinutesPerRow, which defaults to 30 minutes.
					var slot = new SchedulerTimeSlot(start.AddDays(d).Add(hour), TimeSpan.FromHours(1));
					OnTimeSlotCreated(new TimeSlotCreatedEventArgs(slot));
					var cell = new TableCell { CssClass = slot.CssClass };
					if (!string.IsNullOrEmpty(OnClientTimeSlotClick))
						cell.Attributes["onclick"] = string.Format("{0}('{1}', '{2:yyyy-MM-ddTHH:mm}');", OnClientTimeSlotClick, ClientID, slot.Start);
					slotRow.Cells.Add(cell);
					DateTime dayEnd = slot.Start.Date.Add(to);
					bool firstSlot = hour == from;
					foreach (Appointment appointment in _appointments.Where(a => a.Start >= slot.Start && a.Start < slot.End || firstSlot && a.Start < slot.Start && a.End > slot.Start))
					{
						double shownHours = (Min(appointment.End, dayEnd) - Max(appointment.Start, slot.Start)).TotalHours;
						cell.Controls.Add(CreateAppointmentControl(appointment, Unit.Pixel((int)(RowHeight.Value * Math.Max(shownHours, 0.5)))));
					}
				}
			}
		}

		private void BuildMonth(Table table)
		{
			DateTime day = VisibleRangeStart;
			for (int week = 0; week < 6; week++)
			{
				var row = new TableRow();
				table.Rows.Add(row);
				for (int d = 0; d < 7; d++, day = day.AddDays(1))
				{
					var cell = new TableCell { CssClass = day.Month == SelectedDate.Month ? "rsMonthDay" : "rsOtherMonth" };
					cell.Controls.Add(new LiteralControl(day.Day.ToString(CultureInfo.CurrentCulture)));
					row.Cells.Add(cell);
					DateTime date = day;
					List<Appointment> onDay = _appointments.Where(a => a.Start < date.AddDays(1) && a.End > date || a.Start == date).OrderBy(a => a.Start).ToList();
					// In this stub VisibleAppointmentsPerDay starts at 0, which shows every
					// appointment of the day; the library's month view defaults to 2 and hides the
					// rest behind its show-more link.
					int shown = MonthView.VisibleAppointmentsPerDay > 0 ? MonthView.VisibleAppointmentsPerDay : onDay.Count;
					foreach (Appointment appointment in onDay.Take(shown))
						cell.Controls.Add(CreateAppointmentControl(appointment, RowHeight));
					if (onDay.Count > shown)
						cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Localization.ShowMore ?? "...")));
				}
			}
		}

		private WebControl CreateAppointmentControl(Appointment appointment, Unit height)
		{
			var control = new WebControl(HtmlTextWriterTag.Div) { CssClass = "rsApt", Height = height };
			var container = new SchedulerAppointmentContainer(appointment);
			var main = new WebControl(HtmlTextWriterTag.Div) { CssClass = "rsAptContent" };
			control.Controls.Add(main);
			main.Controls.Add(container);
			if (AppointmentTemplate != null)
				AppointmentTemplate.InstantiateIn(container);
			else
				container.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(appointment.Subject)));
			if (!string.IsNullOrEmpty(appointment.ToolTip))
				control.ToolTip = appointment.ToolTip;
			int index = _appointments.IndexOf(appointment);
			if (!string.IsNullOrEmpty(OnClientAppointmentClick))
				control.Attributes["onclick"] = string.Format("{0}('{1}', {2});", OnClientAppointmentClick, ClientID, index);
			if (!string.IsNullOrEmpty(OnClientAppointmentDoubleClick))
				control.Attributes["ondblclick"] = string.Format("{0}('{1}', {2});", OnClientAppointmentDoubleClick, ClientID, index);
			appointment.AppointmentControls.Add(control);
			return control;
		}

		private static DateTime Min(DateTime a, DateTime b)
		{
			return a < b ? a : b;
		}

		private static DateTime Max(DateTime a, DateTime b)
		{
			return a > b ? a : b;
		}
	}
}

namespace Telerik.Web.UI
{
	public delegate void SelectedDatesEventHandler(object sender, SelectedDatesEventArgs e);

	public class RadDate
	{
		public RadDate(DateTime date)
		{
			Date = date;
		}

		public DateTime Date { get; private set; }
	}

	public class SelectedDatesEventArgs : EventArgs
	{
		public SelectedDatesEventArgs(IList<RadDate> selectedDates)
		{
			SelectedDates = selectedDates;
		}

		public IList<RadDate> SelectedDates { get; private set; }
	}

	/// <summary>A day the calendar marks with its own style; Repeatable says which day that is.</summary>
	public class RadCalendarDay
	{
		public Telerik.Web.UI.Calendar.RecurringEvents Repeatable { get; set; }

		public TableItemStyle ItemStyle { get; } = new TableItemStyle();

		internal bool Matches(DateTime date)
		{
			// Only RecurringEvents.Today ever matches in this stub, and a special day has no date
			// of its own; the library's special days match by their Date and by further recurrence
			// kinds.
			return Repeatable == Telerik.Web.UI.Calendar.RecurringEvents.Today && date == DateTime.Today;
		}
	}

	public class FastNavigationSettings
	{
		public string OkButtonCaption { get; set; }

		public string CancelButtonCaption { get; set; }

		public string TodayButtonCaption { get; set; }
	}

	/// <summary>A month calendar; a click on a day (postback argument yyyy-MM-dd) selects it and raises SelectionChanged.</summary>
	public class RadCalendar : RadWebControl, IPostBackEventHandler
	{
		public RadCalendar()
			: base(HtmlTextWriterTag.Table)
		{
			ShowRowHeaders = true;
			UseColumnHeadersAsSelectors = true;
			MultiViewColumns = 1;
		}

		public event SelectedDatesEventHandler SelectionChanged;

		public List<RadCalendarDay> SpecialDays { get; } = new List<RadCalendarDay>();

		public FastNavigationSettings FastNavigationSettings { get; } = new FastNavigationSettings();

		public bool AutoPostBack { get; set; }

		public CultureInfo CultureInfo { get; set; }

		public DateTime SelectedDate
		{
			get { return (DateTime)(ViewState["SelectedDate"] ?? DateTime.MinValue); }
			set { ViewState["SelectedDate"] = value; }
		}

		/// <summary>A date in the shown month.</summary>
		public DateTime FocusedDate
		{
			get { return (DateTime)(ViewState["FocusedDate"] ?? DateTime.Today); }
			set { ViewState["FocusedDate"] = value; }
		}

		/// <summary>
		/// RangeMinDate defaults to DateTime.MinValue in this stub, so no day is refused; the
		/// library's calendar defaults it to 1 January 1980.
		/// </summary>
		public DateTime RangeMinDate { get; set; }

		/// <summary>
		/// This stub never reads EnableMultiSelect, and each click replaces the selection with one
		/// date; the library's calendar defaults it to true and keeps several selected dates.
		/// </summary>
		public bool EnableMultiSelect { get; set; }

		public bool ShowRowHeaders { get; set; }

		public bool UseColumnHeadersAsSelectors { get; set; }

		/// <summary>
		/// RenderContents never reads ShowRowHeaders, UseColumnHeadersAsSelectors or
		/// MultiViewColumns: it draws one month with no row or column headers, unlike the library's
		/// calendar.
		/// </summary>
		public int MultiViewColumns { get; set; }

		/// <summary>
		/// ShowOtherMonthsDays defaults to false in this stub, leaving the other months' cells
		/// empty; the library's calendar defaults it to true.
		/// </summary>
		public bool ShowOtherMonthsDays { get; set; }

		protected virtual void OnSelectionChanged(SelectedDatesEventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			DateTime date = DateTime.ParseExact(eventArgument, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			if (date < RangeMinDate)
				return;
			SelectedDate = date;
			FocusedDate = date;
			OnSelectionChanged(new SelectedDatesEventArgs(new List<RadDate> { new RadDate(date) }));
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			CultureInfo culture = CultureInfo ?? CultureInfo.CurrentCulture;
			var first = new DateTime(FocusedDate.Year, FocusedDate.Month, 1);
			DateTime day = first.AddDays(-(((int)first.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "7");
			writer.RenderBeginTag(HtmlTextWriterTag.Th);
			writer.Write(HttpUtility.HtmlEncode(first.ToString("Y", culture)));
			writer.RenderEndTag();
			writer.RenderEndTag();
			for (int week = 0; week < 6; week++)
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Tr);
				for (int d = 0; d < 7; d++, day = day.AddDays(1))
				{
					RadCalendarDay special = SpecialDays.FirstOrDefault(s => s.Matches(day));
					if (special != null)
						special.ItemStyle.AddAttributesToRender(writer);
					if (day == SelectedDate)
						writer.AddAttribute(HtmlTextWriterAttribute.Class, "rcSelected");
					writer.RenderBeginTag(HtmlTextWriterTag.Td);
					if (day.Month == first.Month || ShowOtherMonthsDays)
					{
						if (AutoPostBack && Page != null && day >= RangeMinDate)
							writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
						writer.RenderBeginTag(HtmlTextWriterTag.A);
						writer.Write(day.Day);
						writer.RenderEndTag();
					}
					writer.RenderEndTag();
				}
				writer.RenderEndTag();
			}
		}
	}
}

namespace Telerik.Web.UI.Calendar
{
	public enum RecurringEvents { None, Today }
}
