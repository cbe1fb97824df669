/*
 * Answers whether a date is a holiday for one country from a set of day keys that covers a loaded
 * date window. IsHoliday widens the window when a date falls outside it and reloads the whole
 * window from SVMCalendarHolidayClass, expanding each DateFrom-DateTo row into single days. Only
 * the year and the day of the year are compared, never the time.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Valnonex.Common;

using talnerex.SPS.DataLayer;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    public class CountryHolidays : ICountryHolidays
    {
        #region Fields

        private readonly HashSet<int> _holiday;
        private DateTime _startDate;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first IsHoliday call for any later date loads the
        /// window.
        /// </summary>
        private DateTime _endDate;

        #endregion

        #region Constructors and Destructors

        public CountryHolidays(int country)
        {
            this.Country = country;
            _startDate = DateTime.Now.AddDays(-30); // keep 30 days of history open

            _holiday = new HashSet<int>();
        }

        #endregion

        #region Public Properties

        public int Country { get; }

        #endregion

        #region Public Methods and Operators

        public bool IsHoliday(DateTime date)
        {
            bool reload = false;
            if (date < _startDate)
            {
                _startDate = date.AddDays(-1);
                reload = true;
            }

            if (date > _endDate)
            {
                // The new end counts from today, not from the old end; a date 73 days ahead gives
                // today + 120.
                var attemptDate = DateTime.Today;
                while (date > attemptDate)
                {
                    // jump ahead in 60-day steps until the date is covered
                    attemptDate = attemptDate.AddDays(60);
                }

                _endDate = attemptDate;
                reload = true;
            }

            if (reload)
            {
                this.LoadHolidays(_startDate, _endDate);
            }

            var key = GetDayDescriptor(date);
            return _holiday.Contains(key);
        }

        public void LoadHolidays(DateTime endDate)
        {
            LoadHolidays(DateTime.Now, endDate);
        }

        private void LoadHolidays(DateTime startDate, DateTime endDate)
        {
            _startDate = startDate;
            _endDate = endDate;
            _holiday.Clear();
            // The window is recorded before this return, so with a negative country the set stays
            // empty and dates inside the window cause no reload.
            if (Country < 0)
            {
                return;
            }

            const string tableName = "SVMCalendarHolidayClass";
            // Selects rows marked for escalation use that start on or before the window end and
            // start or end on or after its start, which covers ranges overlapping the window.
            var frq = new FragmentRequestBase(tableName, ColumnSelectOption.List, "DateFrom, DateTo")
            {
                Where = $"Holiday.Country = {Country} AND Holiday.UseInEscalationManager = 1 AND DateFrom IS NOT NULL AND (DateFrom >= {PrepareDate(_startDate)} OR DateTo >= {PrepareDate(_startDate)}) AND DateFrom <= {PrepareDate(_endDate)}"
            };

            frq.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "DateFrom", "ASC" }));
            frq.Load();
            foreach (DataRow row in frq.DataSet.Tables[0].Rows)
            {
                var start = Convert.ToDateTime(row["DateFrom"]);
                AddHoliday(start);
                // A null DateTo makes a single day; otherwise days are added from DateFrom in
                // whole-day steps while the stepped date is before DateTo.
                DateTime? end = row["DateTo"] == DBNull.Value ? null : Convert.ToDateTime(row["DateTo"]);
                if (end.HasValue)
                {
                    while (start < end.Value)
                    {
                        start = start.AddDays(1);
                        AddHoliday(start);
                    }
                }
            }
        }

        private void AddHoliday(DateTime date)
        {
            _holiday.Add(GetDayDescriptor(date));
        }

        /// <summary>
        /// Computes year * 1000 + day of year, so day 45 of year Y gives Y045 and each calendar day
        /// gets its own key.
        /// </summary>
        private static int GetDayDescriptor(DateTime date) => (int.Parse($"{date.Year:D4}{date.DayOfYear:D3}"));

        #endregion

        internal static string PrepareDate(DateTime dateTime) => AsqlHelper.PrepareDateTime(dateTime, true);
    }
}
