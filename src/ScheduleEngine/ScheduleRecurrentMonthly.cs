/*
 * Works out when a monthly schedule runs next, either on a fixed day of the month or on the
 * Week-th SelectedDay, every RecursEveryPeriod months from the start. DurationStartDateEx turns
 * the stored start date into the first run date. GetNearestValidDate steps in whole periods from
 * that first run to the first valid date not before a given day. NextRuntime combines these with
 * the daily settings from ScheduleRecurrentBase to add the time of day. DateTime.MaxValue stands
 * for "no possible run" between these members, and NextRuntime turns it into null.
 */
using System;


namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Monthly recurrence. Runs on a fixed Day (Day) or on the Week-th SelectedDay (WeekOrder),
    /// every RecursEveryPeriod months.
    /// </summary>
    public class ScheduleRecurrentMonthly: ScheduleRecurrentBase, IEquatable<ScheduleRecurrentMonthly>
    {
        private ScheduleWeekOrder week = ScheduleWeekOrder.First;
        public ScheduleWeekOrder Week
        {
            get { return week; }
            set { week = value; }
        }
        
        /// <summary>
        /// Zero until set, which RecursEveryPeriod reads as 1.
        /// </summary>
        private int recursEveryPeriod;
        private int? day;
        private ScheduleDayOfWeekEx selectedDay;
        private ScheduleMonthlyFrequencyType monthlyFrequencyType;

        public ScheduleMonthlyFrequencyType MonthlyFrequencyType
        {
            get { return monthlyFrequencyType; }
            set { monthlyFrequencyType = value; }
        }
        
        public int? Day
        {
            get 
            {
                // An out-of-range stored value reads as the nearest bound; null stays null,
                // because lifted comparisons with null are false.
                if (day < 1)
                {
                    return 1;
                }
                if (day > 31)
                {
                    return 31;
                }
                
                return day;
            }
            set
            {
                // Null passes, so Day can stay unset for a week-order schedule; 0 or 32 throws.
                if ((value < 1) || (value > 31))
                {
                    throw new ScheduleException("Invalid day of month, it must be between 1 and 31.");
                }
                day = value;
            }
        }

        public ScheduleDayOfWeekEx SelectedDay
        {
            get 
            {
                // An unset day reads as whatever EMDateTime.GetScheduleDayOfWeekEx gives for
                // DateTime.Now, so the value can differ from one day to the next.
                if (selectedDay == ScheduleDayOfWeekEx.Unknown)
                    return EMDateTime.GetScheduleDayOfWeekEx(DateTime.Now);
                return selectedDay; 
            }
            set { selectedDay = value; }
        }
        







        public int RecursEveryPeriod
        {
            get 
            {
                // An unset period of 0 reads as 1, so a default schedule recurs every month.
                return (recursEveryPeriod >= 1 ? recursEveryPeriod : 1); 
            }
            set
            {
                if (value < 1)
                {
                    throw new ScheduleException("Invalid recur period, it must be greater than or equal one.");
                }
                recursEveryPeriod = value;
            }
        }


        public ScheduleRecurrentMonthly()
        {
            this.Type = ScheduleType.Recurrent;
            this.RecurrentType = ScheduleRecurrentType.Monthly;

            // Hooks the action list so each insertion or removal reaches PostAddAction or
            // PostRemoveAction.
            this.Actions.Inserted += new EventHandler<EventArgs<IScheduleAction>>(Actions_Inserted);
            this.Actions.Removed += new EventHandler<EventArgs<IScheduleAction>>(Actions_Removed);
        }

        void Actions_Removed(object sender, EventArgs<IScheduleAction> e)
        {
            PostRemoveAction(e.Tag);
        }

        void Actions_Inserted(object sender, EventArgs<IScheduleAction> e)
        {
            PostAddAction(e.Tag);
        }

        public ScheduleRecurrentMonthly(int scheduleID)
            : this()
        {
            this.ScheduleID = scheduleID;
        }
        
        /// <summary>
        /// Every argument goes through its validating setter, so an out-of-range value throws
        /// ScheduleException.
        /// </summary>
        public ScheduleRecurrentMonthly(DateTime durationStartDate, DateTime? durationEndDate, TimeSpan? dailyOccursOnceTime, 
            TimeSpan? dailyStartTime, TimeSpan? dailyEndTime, int? dailyOccursEvery, int recursEveryPeriod, 
            ScheduleDayOfWeekEx selectedDay, int? day, ScheduleMonthlyFrequencyType monthlyFrequencyType, 
            ScheduleWeekOrder week, ScheduleDailyFrequencyType dailyFreq) : this()
        {
            this.DurationStartDate = durationStartDate;            
            this.DurationEndDate = durationEndDate;            
            this.DailyOccursOnceTime = dailyOccursOnceTime;
            this.DailyStartTime = dailyStartTime;
            this.DailyEndTime = dailyEndTime;
            // A null dailyOccursEvery is accepted; only the windowed branch of NextRuntime reads
            // its Value.
            this.DailyOccursEvery = dailyOccursEvery;
            this.RecursEveryPeriod = recursEveryPeriod;
            this.SelectedDay = selectedDay;
            this.Day = day;
            this.MonthlyFrequencyType = monthlyFrequencyType;
            this.Week = week;
            this.DailyFrequencyType = dailyFreq;
        }

        protected bool IsValidMonth(DateTime dt)
        {            
            // Counts the months between them, years included. For example, a start in March, dt in
            // September and a period of 3 give 6 % 3 = 0, which is valid.
            int months = Math.Abs((dt.Year - this.DurationStartDateEx.Year) * 12 + dt.Month - this.DurationStartDateEx.Month);
            // Math.Abs lets dates before the start match as well; for example, 3 months before the
            // start with a period of 3 also gives 0.
            return ((months % this.RecursEveryPeriod) == 0); 
        }

        /// <summary>
        /// The first run date: the stored start moved forward to the first fixed Day or week-order
        /// day at or after it, or DateTime.MaxValue when none can be found.
        /// </summary>
        public DateTime DurationStartDateEx
        {
            get
            {
                DateTime dt = this.DurationStartDate;

                if (this.SelectedDay == ScheduleDayOfWeekEx.Unknown)
                    return this.DurationStartDate;

                // Day mode needs a non-null Day, since its Value is read below.
                if (this.MonthlyFrequencyType == ScheduleMonthlyFrequencyType.Day)
                {
                    // A Day before the start's day has passed in the start month, so the first run
                    // is RecursEveryPeriod months later, as with a week-order match before the start.
                    if (this.Day < dt.Day)
                    {
                        dt = dt.AddMonths(this.RecursEveryPeriod);
                    }
                    // Steps in whole periods past months too short for Day and gives up after 100
                    // steps; for example, Day 31 with a period of 12, starting from a 30-day
                    // month, never reaches a 31-day month.
                    int counter = 0;
                    while (this.Day > DateTime.DaysInMonth(dt.Year, dt.Month))
                    {
                        dt = dt.AddMonths(this.RecursEveryPeriod);
                        counter++;
                        if (counter >= 100)
                        {
                            return DateTime.MaxValue;
                        }
                    }
                    // AddMonths clamps to the month's last day, so the day is set as an offset
                    // from dt's current day. Example: start 31 Jan, Day 30, period 1 moves to 28
                    // Feb in a non-leap year, steps past February to 28 Mar, then becomes 30 Mar.
                    dt = dt.AddDays(this.Day.Value - dt.Day);
                }
                else
                {
                    // EMDateTime.GetDay resolves Week and SelectedDay against dt; a null result
                    // means no run date, which is reported as MaxValue.
                    DateTime? nextDate = EMDateTime.GetDay(dt, this.Week, this.SelectedDay);
                    if (nextDate == null)
                    {
                        return DateTime.MaxValue;
                    }
                    else if (nextDate.Value < dt)
                    {
                        // A match earlier than the start has already passed, so the run moves
                        // RecursEveryPeriod months on from it.
                        dt = nextDate.Value.AddMonths(RecursEveryPeriod);
                    }
                    else
                    {
                        dt = nextDate.Value;
                    }
                }

                return dt;
            }
        }

        /// <summary>
        /// Returns the first date of the form start + k·period months that is not before dt; for a
        /// week-order schedule, the week-order day of that month. It returns MaxValue when there is
        /// no start.
        /// </summary>
        protected DateTime GetNearestValidDate(DateTime dt)
        {
            DateTime result = dt;
            DateTime durationStart = this.DurationStartDateEx;
            if (durationStart == DateTime.MaxValue)
            {
                return durationStart;
            }

            result = durationStart;
            // Jumps ahead before stepping. For example, start 1 Jan, dt 15 Jul (195 days), period
            // 2: 195/31 − 1 = 5.29, floor(5.29/2)·2 = 4 months gives 1 May. The loop then steps to
            // 1 Jul and then 1 Sep. Months of 31 days keep the jump from passing dt.
            double multiplicator = ((dt.Subtract(durationStart).TotalDays / 31) - 1);
            int months = 0;
            // When dt is before the start, or within about a month of it, no jump is made and
            // stepping begins at the first run.
            if (multiplicator > 0)
            {
                months = (int)(Math.Floor(multiplicator / this.RecursEveryPeriod)) * this.RecursEveryPeriod;
                result = result.AddMonths(months);
            }

            // Each step is counted from the start, so a day clamped in a short month is not kept, and
            // a fixed Day skips the months too short for it, as DurationStartDateEx does. A
            // week-order schedule compares, and returns, the week-order day of each month.
            if (this.MonthlyFrequencyType == ScheduleMonthlyFrequencyType.WeekOrder)
                result = EMDateTime.GetDay(result, this.Week, this.SelectedDay) ?? result;
            while (result < dt || (this.MonthlyFrequencyType == ScheduleMonthlyFrequencyType.Day && result.Day != durationStart.Day))
            {
                months += this.RecursEveryPeriod;
                result = durationStart.AddMonths(months);
                if (this.MonthlyFrequencyType == ScheduleMonthlyFrequencyType.WeekOrder)
                    result = EMDateTime.GetDay(result, this.Week, this.SelectedDay) ?? result;
            }
            return result;
        }

        /// <summary>
        /// null when there is no start date or the end date has passed. Now, and the run found, are
        /// compared with the end date at midnight, so runs stop once that day begins.
        /// </summary>
        public override DateTime? NextRuntime
        {
            get
            {
                DateTime result, start = this.DurationStartDateEx;
                if (start == DateTime.MaxValue)
                {
                    return null;
                }

                if (DurationEndDate != null)
                {
                    if (DateTime.Now > DurationEndDate.Value)
                    {
                        return null;
                    }
                }

                
                // Before the first run, the answer is the first run date itself. After it, the
                // search starts from today's midnight, so a run due later today is still found and
                // its time is checked below.
                if (DateTime.Now < start)
                {
                    result = start;
                }
                else
                {
                    result = GetNearestValidDate(DateTime.Now.Date);
                }
                

                // Replaces the date with GetDay's result for it when there is one; otherwise the
                // date is kept.
                if (this.MonthlyFrequencyType == ScheduleMonthlyFrequencyType.WeekOrder)
                {
                    DateTime? dayOfDT = EMDateTime.GetDay(result, this.Week, this.SelectedDay);

                    if (dayOfDT != null)
                    {
                        result = dayOfDT.Value;
                    }
                }

                // Keeps the run day at midnight for the window-end check further down.
                DateTime runDate = result;
                if (this.DailyFrequencyType == ScheduleDailyFrequencyType.OneTime)
                {
                    // Only the hours, minutes and seconds of the once time are used, so any days
                    // or milliseconds in it are dropped; DailyOccursOnceTime must be set in this
                    // mode.
                    result = result.Add(new TimeSpan(this.DailyOccursOnceTime.Value.Hours, this.DailyOccursOnceTime.Value.Minutes, this.DailyOccursOnceTime.Value.Seconds));

                    // If that time has passed, is less than MillisecondsRuntimeAccuracy away, or
                    // is not after the last recorded run, the search restarts from the next day.
                    // && binds tighter than ||, so the LastRuntimeStamp test is a separate
                    // condition.
                    if (result.Subtract(DateTime.Now).TotalMilliseconds < this.MillisecondsRuntimeAccuracy || LastRuntimeStamp.HasValue && LastRuntimeStamp.Value >= result)
                    {
                        result = this.GetNearestValidDate(result.AddDays(1));
                    }
                    
                    // Rebuilt from the date parts so the run falls exactly at the once time,
                    // whether or not the search moved to a later date.
                    result = new DateTime(result.Year, result.Month, result.Day, DailyOccursOnceTime.Value.Hours, DailyOccursOnceTime.Value.Minutes, DailyOccursOnceTime.Value.Seconds);
                }
                else
                {
                    // Windowed mode has three cases. Before the run day's window opens, the run is
                    // at its start. After the window closes, the run is at the window start of the
                    // next valid date. Inside the window, the run is at the next slot on the
                    // DailyOccursEvery grid. DailyStartTime and DailyEndTime must both be set
                    // here.
                    if (DateTime.Now < result.Add(new TimeSpan(this.DailyStartTime.Value.Hours, DailyStartTime.Value.Minutes, this.DailyStartTime.Value.Seconds)))
                    {
                        result = result.Add(new TimeSpan(this.DailyStartTime.Value.Hours, this.DailyStartTime.Value.Minutes, this.DailyStartTime.Value.Seconds));
                    }
                    else if (DateTime.Now > result.Add(new TimeSpan(this.DailyEndTime.Value.Hours, DailyEndTime.Value.Minutes, this.DailyEndTime.Value.Seconds)))
                    {
                        result = this.GetNearestValidDate(result.AddDays(1)).Add(new TimeSpan(this.DailyStartTime.Value.Hours, this.DailyStartTime.Value.Minutes, this.DailyStartTime.Value.Seconds));
                    }
                    else
                    {
                        result = result.Add(new TimeSpan(this.DailyStartTime.Value.Hours, this.DailyStartTime.Value.Minutes, this.DailyStartTime.Value.Seconds));

                        // Slots are counted in minutes from the window start. Example: start
                        // 08:00, every 15, now 08:37:20 gives 37 elapsed minutes, and
                        // ceil(37/15)·15 = 45, so the run is at 08:45.
                        double elapsedMinutes = Math.Floor(DateTime.Now.Subtract(result).TotalMinutes);
                        result = result.AddMinutes(Math.Ceiling(elapsedMinutes / this.DailyOccursEvery.Value) * this.DailyOccursEvery.Value);

                        // A slot that is due, has passed, or is not after the last run moves one
                        // interval on; for example, now 08:30:40 gives slot 08:30, which has
                        // passed, so the run becomes 08:45.
                        if (result.Subtract(DateTime.Now).TotalMilliseconds < this.MillisecondsRuntimeAccuracy || LastRuntimeStamp != null && LastRuntimeStamp.Value >= result)
                        {
                            result = result.AddMinutes(this.DailyOccursEvery.Value);
                        }

                        // runDate is the day at midnight. A slot past that day's window end
                        // moves to the window start on the next valid date.
                        if (result.Subtract(DateTime.Now).TotalMilliseconds < this.MillisecondsRuntimeAccuracy || result > runDate.Add(new TimeSpan(this.DailyEndTime.Value.Hours, this.DailyEndTime.Value.Minutes, this.DailyEndTime.Value.Seconds)))
                        {
                            DateTime next = this.GetNearestValidDate(result.AddDays(1));
                            result = next.Add(new TimeSpan(this.DailyStartTime.Value.Hours, this.DailyStartTime.Value.Minutes, this.DailyStartTime.Value.Seconds));
                        }
                    }
                }

                if (DurationEndDate != null && result > DurationEndDate.Value)
                {
                    return null;
                }
                return result;
            }
        }


        /// <summary>
        /// Compares the shared recurrence fields first, then the monthly ones through their
        /// getters, so stored values that read the same, such as an unset period and a period of 1,
        /// count as equal.
        /// </summary>
        public bool Equals(ScheduleRecurrentMonthly obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (base.Equals(obj))
            {
                if (this.RecursEveryPeriod != obj.RecursEveryPeriod ||
                    this.SelectedDay != obj.SelectedDay ||
                    this.Week != obj.Week ||
                    this.MonthlyFrequencyType != obj.MonthlyFrequencyType ||
                    this.Day != obj.Day)
                {
                    return false;
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same routing as in the base class, but to the monthly comparison.
        /// </summary>
        public override bool Equals(ScheduleBase obj)
        {
            ScheduleRecurrentMonthly tryCast = obj as ScheduleRecurrentMonthly;
            if (tryCast == null)
                return base.Equals(obj);
            else
                return Equals(tryCast);
        }

        public override string Summary
        {
            get
            {
                // Passes the stored start date, not DurationStartDateEx, to
                // ScheduleBase.GenerateSummary, along with every monthly field.
                return ScheduleBase.GenerateSummary(Type, RecurrentType, DurationStartDate, DurationEndDate, DailyOccursEvery, DailyFrequencyType, DailyOccursOnceTime, DailyStartTime, DailyEndTime, RecursEveryPeriod, SelectedDay, MonthlyFrequencyType, week, Day);
            }
        }
    }
}
