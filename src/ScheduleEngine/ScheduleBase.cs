/*
 * Abstract base for schedules: it holds identity (ID, name, type, recurrence), the list of actions
 * and the run history, and leaves NextRuntime and Summary to subclasses. A subclass such as
 * ScheduleOnStartup routes changes on the Actions list to PostAddAction and PostRemoveAction,
 * which maintain each action's Schedule link and the list's sort order and raise ActionInserted or
 * ActionRemoved. LastRuntime, LastRuntimeStamp and IsNextRuntimeValid derive their values from the
 * last history entry and the subclass's NextRuntime. Equality compares ID, name, recurrence and
 * type, while ordering uses the ID alone. The static GenerateSummary overloads fill in defaults
 * and funnel into one method that builds the English description.
 */
using System;
using System.Linq;
using HelperLibrary;

namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Both comparison interfaces order by ScheduleID only while Equals checks four fields, so two
    /// schedules that compare as 0 can still be unequal.
    /// </summary>
    public abstract class ScheduleBase : IComparable, IComparable<ScheduleBase>, IEquatable<ScheduleBase>
    {
        #region Constructor
        protected ScheduleBase()
        { }
        #endregion

        #region Actions Members

        /// <summary>
        /// Read newest-last: LastRuntime and LastRuntimeStamp both take the final entry.
        /// </summary>
        private ArrayListSlim<ScheduleHistoryItem> history = new ArrayListSlim<ScheduleHistoryItem>();
        /// <summary>
        /// Kept sorted by PostAddAction so that ActionsEquals can binary-search another schedule's
        /// list.
        /// </summary>
        private ArrayListSlim<IScheduleAction> actions = new ArrayListSlim<IScheduleAction>();

        public event EventHandler<EventArgs<IScheduleAction>> ActionInserted;
        public event EventHandler<EventArgs<IScheduleAction>> ActionRemoved;

        /// <summary>
        /// Held and exposed as is; the setter accepts any int, negative included, with no range
        /// check.
        /// </summary>
        private int millisecondsRuntimeAccuracy = -3000; // 3 seconds allowance.

        public int MillisecondsRuntimeAccuracy
        {
            get { return this.millisecondsRuntimeAccuracy; }
            set { this.millisecondsRuntimeAccuracy = value; }
        }

        /// <summary>
        /// Caller-owned data; ScheduleBase itself never reads it.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Returns the list of actions for this schedule.
        /// </summary>
        public ArrayListSlim<IScheduleAction> Actions
        {
            get { return this.actions; }
            // Handlers that a subclass such as ScheduleOnStartup attached to the previous list
            // stay with that list and do not move to the new one.
            protected set { this.actions = value; }
        }

        /// <summary>
        /// Links the action back to this schedule before any handler runs, then re-sorts the whole
        /// list after each single addition, which keeps the binary search in ActionsEquals valid.
        /// </summary>
        protected void PostAddAction(IScheduleAction action)
        {
            action.Schedule = this;

            // Sort the date.
            this.actions.Sort();

            if (this.ActionInserted != null)
                this.ActionInserted(this, EventArgs<IScheduleAction>.Create(action));
        }

        /// <summary>
        /// Clears the back-link; no re-sort is needed, because removing an item leaves a sorted
        /// list sorted.
        /// </summary>
        protected void PostRemoveAction(IScheduleAction action)
        {
            action.Schedule = null;

            if (this.ActionRemoved != null)
                this.ActionRemoved(this, EventArgs<IScheduleAction>.Create(action));
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Returns the parent engine for this schedule.
        /// </summary>
        public SchedulerEngine Engine { get; set; }
        /// <summary>
        /// The sole key for CompareTo and one of the four fields that Equals and GetHashCode use.
        /// </summary>
        public int ScheduleID { get; set; }
        
        public string ScheduleName { get; set; }
        
        public string Description { get; set; }
        
        /// <summary>
        /// Returns the run-history of this schedule. If this schedule has never ran, the pointer's Count=0.
        /// </summary>
        public ArrayListSlim<ScheduleHistoryItem> History
        {
            get { return history; }
        }
        
        /// <summary>
        /// Set by the subclass constructor; ScheduleOnStartup sets OnStartup.
        /// </summary>
        public ScheduleType Type { get; protected set; }
        
        public ScheduleRecurrentType RecurrentType { get; set; }
        
        /// <summary>
        /// Return the last known runtime for this schedule. This value is stripped of seconds and milliseconds accuracy.
        /// </summary>
        public DateTime? LastRuntime
        {
            get
            {
                // Truncates to the minute and drops the DateTimeKind: a last entry at 14:37:52.480
                // yields 14:37:00 with Kind Unspecified; an empty history gives null.
                if (this.History.Count > 0)
                {
                    var runtime = this.History[this.History.Count - 1].Runtime;
                    return new DateTime(runtime.Year, runtime.Month, runtime.Day, runtime.Hour, runtime.Minute, 0);
                }
                return null;
            }
        }
        /// <summary>
        /// Unlike LastRuntime, returns the last entry's RuntimeStamp untouched, or null when there
        /// is no history.
        /// </summary>
        public DateTime? LastRuntimeStamp
        {
            get
            {
                if (this.History.Count > 0)
                    return this.History[this.History.Count - 1].RuntimeStamp;
                return null;
            }
        }
        
        public abstract DateTime? NextRuntime
        {
            get;
        }

        /// <summary>
        /// True only when NextRuntime is non-null and not later than the current time; NextRuntime
        /// is read twice, so a subclass getter runs twice per check.
        /// </summary>
        public virtual bool IsNextRuntimeValid
        {
            get
            {
                return (this.NextRuntime != null && this.NextRuntime.Value <= DateTime.Now);
            }
        }

        public abstract string Summary
        {
            get;
        }
        #endregion

        #region IEquatable<ScheduleBase> Members

        /// <summary>
        /// A non-null object that is not a ScheduleBase is not equal to a schedule.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // The cast result goes to the virtual typed Equals, so a subclass override such as
            // ScheduleOnStartup's also applies here.
            return this.Equals(obj as ScheduleBase);
        }

        /// <summary>
        /// The hash is built from the fields that every Equals compares, so equal schedules hash
        /// alike in hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR mixes the four values; a null ScheduleName hashes like an empty one, which only
            // risks collisions, since Equals still tells them apart.
            return this.ScheduleID ^ (this.ScheduleName ?? string.Empty).GetHashCode() ^ this.RecurrentType.GetHashCode() ^ this.Type.GetHashCode();
        }

        /// <summary>
        /// Compares ScheduleID, ScheduleName (ordinal and case-sensitive, null equal only to null),
        /// RecurrentType and Type; actions, history, Description, Engine and Tag are ignored, and
        /// ActionsEquals covers the actions separately.
        /// </summary>
        public virtual bool Equals(ScheduleBase obj)
        {
            if (obj == null)
                return false;
            if (this.ScheduleID != obj.ScheduleID)
                return false;
            if (this.ScheduleName != obj.ScheduleName)
                return false;
            if (this.RecurrentType != obj.RecurrentType)
                return false;
            if (this.Type != obj.Type)
                return false;
            return true;
        }

        /// <summary>
        /// Counts must match first; then each action here must be found in obj's list, where a
        /// negative search result means absent, and must be Equals to the item found.
        /// </summary>
        public bool ActionsEquals(ScheduleBase obj)
        {
            if (obj == null)
                return false;

            if (this.Actions.Count != obj.Actions.Count)
                return false;

            // Make sure items in the list are post-sorted
            // for binary search.
            int index;
            foreach (var action in this.Actions)
            {
                index = obj.Actions.BinarySearch(action);
                if (index < 0)
                    return false;
                if (!action.Equals(obj.Actions[index]))
                    return false;
            }

            return true;
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// A null argument sorts this schedule after it by returning 1; any non-schedule object
        /// throws ScheduleException instead of returning a value.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            if (!(obj is ScheduleBase))
                throw new ScheduleException("Invalid ScheduleBase.");

            return CompareTo((ScheduleBase)obj);
        }

        /// <summary>
        /// Equal IDs compare as 0 even if names or types differ.
        /// </summary>
        public int CompareTo(ScheduleBase other)
        {
            if (other == null)
                return 1;
            return this.ScheduleID.CompareTo(other.ScheduleID);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Example: ID 5, name Nightly and type OnStartup give "ID: 5, Name: Nightly, Type:
        /// OnStartup"; a null name prints as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ID: {0}, Name: {1}, Type: {2}",
                this.ScheduleID, this.ScheduleName, this.Type);
        }

        #region Helper Methods

        /// <summary>
        /// Generates a summary of the given date and time.
        /// </summary>
        public static string GenerateDateTimeSummary(DateTime dt)
        {
            // The date and time text follow the current culture's short date and long time
            // patterns.
            return string.Format("on {0} at {1}",
                dt.ToShortDateString(), dt.ToLongTimeString());
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type)
        {
            // Passes the current time as both the run-once time and the duration start, with None
            // for recurrence and daily frequency; for OnStartup the result is "On start up
            // schedule.".
            DateTime tempRunOnce = DateTime.Now;
            DateTime tempDurationStart = tempRunOnce;
            return GenerateSummary(type,
                tempRunOnce,
                ScheduleRecurrentType.None,
                tempDurationStart,
                null,
                null,
                ScheduleDailyFrequencyType.None,
                null,
                null,
                null,
                0,
                0,
                ScheduleMonthlyFrequencyType.Day,
                ScheduleWeekOrder.First,
                null            // MonthlyDay
                );
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type, DateTime runOnceLaunchDateTime)
        {
            // For RunOnce this gives text such as "Run once schedule occurs on <date> at <time>."
            // built from runOnceLaunchDateTime.
            DateTime tempDurationStart = DateTime.Now;
                return GenerateSummary(type,
                    runOnceLaunchDateTime,
                    ScheduleRecurrentType.None,
                    tempDurationStart,
                    null,
                    null,
                    ScheduleDailyFrequencyType.None,
                    null,
                    null,
                    null,
                    0,
                    0,
                    ScheduleMonthlyFrequencyType.Day,
                    ScheduleWeekOrder.First,
                    null            // MonthlyDay
                    ); 
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type,
                                            ScheduleRecurrentType recurrentType,
                                            DateTime durationStartDate,
                                            DateTime? durationEndDate,
                                            int? dailyOccursEvery,
                                            ScheduleDailyFrequencyType dailyFrequencyType,
                                            TimeSpan? dailyOccursOnceTime,
                                            TimeSpan? dailyStartTime,
                                            TimeSpan? dailyEndTime,
                                            int recursEveryPeriod)
        {
             // Passes a null monthlyDay with the Day monthly frequency, so only daily or weekly
             // recurrence completes here; Monthly reaches monthlyDay.Value and throws
             // InvalidOperationException.
             DateTime tempRunOnce = DateTime.Now;
                return GenerateSummary(type,
                    tempRunOnce,
                    recurrentType,
                    durationStartDate,
                    durationEndDate,
                    dailyOccursEvery,
                    dailyFrequencyType,
                    dailyOccursOnceTime,
                    dailyStartTime,
                    dailyEndTime,
                    recursEveryPeriod,
                    0,
                    ScheduleMonthlyFrequencyType.Day,
                    ScheduleWeekOrder.First,
                    null            // MonthlyDay
                    ); 
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type,
                                            ScheduleRecurrentType recurrentType,
                                            DateTime durationStartDate,
                                            DateTime? durationEndDate,
                                            int? dailyOccursEvery,
                                            ScheduleDailyFrequencyType dailyFrequencyType,
                                            TimeSpan? dailyOccursOnceTime,
                                            TimeSpan? dailyStartTime,
                                            TimeSpan? dailyEndTime,
                                            int recursEveryPeriod,
                                            ScheduleDayOfWeek selectedDay)
        {
                   // Casts the weekday flags to int so the weekly branch can test each day's bit;
                   // the monthly settings are fixed as in the overload above.
                   DateTime tempRunOnce = DateTime.Now;
                return GenerateSummary(type,
                    tempRunOnce,
                    recurrentType,
                    durationStartDate,
                    durationEndDate,
                    dailyOccursEvery,
                    dailyFrequencyType,
                    dailyOccursOnceTime,
                    dailyStartTime,
                    dailyEndTime,
                    recursEveryPeriod,
                    (int)selectedDay,
                    ScheduleMonthlyFrequencyType.Day,
                    ScheduleWeekOrder.First,
                    null            // MonthlyDay
                    ); 
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type,
                                            ScheduleRecurrentType recurrentType,
                                            DateTime durationStartDate,
                                            DateTime? durationEndDate,
                                            int? dailyOccursEvery,
                                            ScheduleDailyFrequencyType dailyFrequencyType,
                                            TimeSpan? dailyOccursOnceTime,
                                            TimeSpan? dailyStartTime,
                                            TimeSpan? dailyEndTime,
                                            int recursEveryPeriod,
                                            ScheduleDayOfWeekEx selectedDay,
                                            ScheduleMonthlyFrequencyType monthlyFrequencyType,
                                            ScheduleWeekOrder week,
                                            int? monthlyDay)
        {
            // Forwards every recurrence setting; the ScheduleDayOfWeekEx day is cast to int here
            // and cast back for the week-order monthly text.
            DateTime tempRunOnce = DateTime.Now;
                return GenerateSummary(type,
                    tempRunOnce,
                    recurrentType,
                    durationStartDate,
                    durationEndDate,
                    dailyOccursEvery,
                    dailyFrequencyType,
                    dailyOccursOnceTime,
                    dailyStartTime,
                    dailyEndTime,
                    recursEveryPeriod,
                    (int)selectedDay,
                    monthlyFrequencyType,
                    week,
                    monthlyDay
                    );
        }

        /// <summary>
        /// Generates a summary for a schedule depending upon the Type of schedule.
        /// </summary>
        public static string GenerateSummary(ScheduleType type,
                                            DateTime runOnceLaunchDateTime,
                                            ScheduleRecurrentType recurrentType,
                                            DateTime durationStartDate,
                                            DateTime? durationEndDate,
                                            int? dailyOccursEvery,
                                            ScheduleDailyFrequencyType dailyFrequencyType,
                                            TimeSpan? dailyOccursOnceTime,
                                            TimeSpan? dailyStartTime,
                                            TimeSpan? dailyEndTime,
                                            int recursEveryPeriod,
                                            int selectedDay,
                                            ScheduleMonthlyFrequencyType monthlyFrequencyType,
                                            ScheduleWeekOrder week,
                                            int? monthlyDay)
        {
            // Text is appended in a fixed order: schedule kind, recurrence, time of day, then the
            // date range, and finally a period. A type not named in the switch leaves the summary
            // empty and returns just ".".
            string summary = string.Empty;
            bool dayWritten;

            switch (type)
            {
                case ScheduleType.RunOnce:
                    summary += "Run once schedule occurs " +
                               GenerateDateTimeSummary(runOnceLaunchDateTime);
                    break;
                case ScheduleType.OnStartup:
                    summary += "On start up schedule";
                    break;
                case ScheduleType.Recurrent:
                    summary += "Recurrent schedule";

                    #region Recurrent Type Summary Gen

                    switch (recurrentType)
                    {
                        case ScheduleRecurrentType.Daily:
                            // Any period of 1 or less, zero and negatives included, reads as every
                            // day; the weekly branch treats the period the same way.
                            if (recursEveryPeriod > 1)
                                summary += string.Format(" occurs every {0} days", recursEveryPeriod);
                            else
                                summary += " occurs every day";
                            break;
                        case ScheduleRecurrentType.Weekly:
                            if (recursEveryPeriod > 1)
                                summary += string.Format(" occurs every {0} weeks", recursEveryPeriod);
                            else
                                summary += " occurs every week";
    
                            // selectedDay is a set of ScheduleDayOfWeek flags; each day whose bit
                            // is fully set is named in Monday-to-Sunday order, and zero or below
                            // names no days. Example: Friday and Monday set give " on Monday,
                            // Friday".
                            if (selectedDay > 0)
                            {
                                summary += " on ";
                                // dayWritten records whether a day has already been written, so
                                // the separator ", " goes only between days.
                                dayWritten = false;
                                if ((selectedDay & (int)ScheduleDayOfWeek.Monday) == (int)ScheduleDayOfWeek.Monday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Monday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Tuesday) == (int)ScheduleDayOfWeek.Tuesday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Tuesday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Wednesday) == (int)ScheduleDayOfWeek.Wednesday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Wednesday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Thursday) == (int)ScheduleDayOfWeek.Thursday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Thursday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Friday) == (int)ScheduleDayOfWeek.Friday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Friday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Saturday) == (int)ScheduleDayOfWeek.Saturday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Saturday;
                                    dayWritten = true;
                                }
                                if ((selectedDay & (int)ScheduleDayOfWeek.Sunday) == (int)ScheduleDayOfWeek.Sunday)
                                {
                                    summary += (dayWritten ? ", " : string.Empty) + ScheduleDayOfWeek.Sunday;
                                    dayWritten = true;
                                }
                            }
                            break;
                        case ScheduleRecurrentType.Monthly:
                            switch (monthlyFrequencyType)
                            {
                                case ScheduleMonthlyFrequencyType.Day:
                                    // monthlyDay must have a value here, or .Value throws
                                    // InvalidOperationException. Example: period 3 and day 15 give
                                    // " occurs every 3 months on day 15 of that month".
                                    if (recursEveryPeriod > 1)
                                        summary += string.Format(" occurs every {0} months on day {1} of that month",
                                            recursEveryPeriod, monthlyDay.Value);
                                    else
                                        summary += string.Format(" occurs every month on day {0}", monthlyDay.Value);
                                    break;
                                case ScheduleMonthlyFrequencyType.WeekOrder:
                                    // The week order's name is lower-cased and selectedDay is
                                    // printed as a ScheduleDayOfWeekEx name; the period is printed
                                    // even when it is 1, so First with period 2 gives " occurs
                                    // every first <day> of every 2 month(s)".
                                    summary += string.Format(" occurs every {0} {1} of every {2} month(s)",
                                        week.ToString().ToLower(), (ScheduleDayOfWeekEx)selectedDay, recursEveryPeriod);
                                    break;
                            }
                            break;
                    }

                    #endregion

                    #region Daily Type Occurance Gen


                    // Runs after the recurrence text for every recurrence type, None included; a
                    // daily frequency of None adds nothing.
                    switch (dailyFrequencyType)
                    {
                        case ScheduleDailyFrequencyType.OneTime:
                            // The TimeSpan becomes a time of day on the first calendar day, so
                            // 9:30 prints through the culture's long time pattern;
                            // dailyOccursOnceTime must have a value.
                            summary += " at " +
                                       new DateTime(dailyOccursOnceTime.Value.Ticks).ToLongTimeString();
                            break;
                        case ScheduleDailyFrequencyType.MultipleTimes:
                            // dailyOccursEvery is in minutes and whole hours print as hours: 120
                            // gives " every 2 hour(s)", while 90 gives " every 90 minute(s)".
                            if (dailyOccursEvery % 60 == 0)
                                summary += string.Format(" every {0} hour(s)", dailyOccursEvery / 60);
                            else
                                summary += string.Format(" every {0} minute(s)", dailyOccursEvery);

                            // Both window bounds must have values; they are formatted the same way
                            // as the one-time case.
                            summary += string.Format(" between {0} and {1}",
                                                    new DateTime(dailyStartTime.Value.Ticks).ToLongTimeString(),
                                                    new DateTime(dailyEndTime.Value.Ticks).ToLongTimeString());
                            break;
                    }

                    #endregion

                    #region Duration Gen
                    // Only the end date is optional; the start date always appears.
                    if (durationEndDate != null)
                    {
                        summary += string.Format(". Schedule will be used between {0} and {1}",
                            durationStartDate.ToShortDateString(), 
                            durationEndDate.Value.ToShortDateString());
                    }
                    else
                    {
                        summary += string.Format(". Schedule will be used starting on {0}",
                            durationStartDate.ToShortDateString());
                    }
                    #endregion
                    break;
            }
            // The closing period is added for every type, so each summary ends with exactly one.
            return summary + ".";
        }


        #endregion

        #endregion
    }

}
