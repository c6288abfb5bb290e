/*
 * Covers the scheduling engine and the monthly schedule. It runs startup and monthly schedules on
 * a live engine, manages actions and schedules by ID, and computes NextRuntime for fixed days,
 * week orders, daily windows and end dates. It also checks setting validation, summary text, and
 * the date helper extensions. Runtime dates are derived from today so each expected run lies ahead
 * of now. Engine tests start the engine, poll with Ui.WaitFor until the action has run, then wait
 * a further 2.2 seconds before Stop to check that no second run happens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using HelperLibrary.ScheduleEngine;
using Xunit;

namespace HelperLibrary.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Midnight on the first of next month, which is always in the future, used as a start
        /// date.
        /// </summary>
        private static DateTime FirstOfNextMonth
        {
            get { DateTime d = DateTime.Today.AddMonths(1); return new DateTime(d.Year, d.Month, 1); }
        }

        /// <summary>
        /// Builds a monthly schedule with the given start, no end date, and one run a day at the
        /// given time on the given day of every month. The weekday is Unknown and the week order is
        /// First.
        /// </summary>
        private static ScheduleRecurrentMonthly OnDay(int id, int day, DateTime start, TimeSpan at)
        {
            return new ScheduleRecurrentMonthly(start, null, at, null, null, null, 1, ScheduleDayOfWeekEx.Unknown,
                day, ScheduleMonthlyFrequencyType.Day, ScheduleWeekOrder.First, ScheduleDailyFrequencyType.OneTime) { ScheduleID = id };
        }

        [Fact]
        public void Engine_RunsAStartupScheduleOnceAfterStart_AndRaisesItsEvents()
        {
            SchedulerEngine engine = new SchedulerEngine();
            ScheduleOnStartup schedule = new ScheduleOnStartup(1);
            // One TestAction on a startup schedule with ID 1. The handlers lock the list, since
            // the events may fire off the test thread.
            TestAction action = new TestAction(1);
            engine.Schedules.Add(schedule);
            schedule.Actions.Add(action);
            List<string> events = new List<string>();
            engine.ActionLaunched += (s, e) => { lock (events) events.Add("launched " + ((TestAction)e.Tag).Id); };
            engine.ActionCompleted += (s, e) => { lock (events) events.Add("completed " + ((TestAction)e.Data).Id); };
            engine.ScheduleHistoryAdded += (s, e) => { lock (events) events.Add("history " + e.Data.ScheduleID); };

            engine.Start();
            Assert.True(Ui.WaitFor(() => action.Runs == 1, 5000));
            // Waits past the first run to show the startup schedule does not fire again.
            Thread.Sleep(2200);
            engine.Stop(false);

            Assert.Equal(1, action.Runs);
            // The history entry is raised before the launch and completion events.
            Assert.Equal(new[] { "history 1", "launched 1", "completed 1" }, events);
            Assert.Same(schedule, action.Schedule);
            // After its single run, a startup schedule has no next runtime.
            Assert.Null(schedule.NextRuntime);
            Assert.False(engine.IsRunning);
        }

        [Fact]
        public void Engine_RunsAMonthlyScheduleOnceAtItsTime()
        {
            // The run must fall on today's date.
            if (DateTime.Now.TimeOfDay > new TimeSpan(23, 59, 50)) Thread.Sleep(15000);
            // Two seconds from now, on today's day of the month, with the schedule starting today.
            DateTime at = DateTime.Now.AddSeconds(2);
            ScheduleRecurrentMonthly schedule = OnDay(1, DateTime.Today.Day, DateTime.Today, at.TimeOfDay);
            TestAction action = new TestAction(1);
            schedule.Actions.Add(action);
            SchedulerEngine engine = new SchedulerEngine();
            engine.Schedules.Add(schedule);

            engine.Start();
            Assert.True(Ui.WaitFor(() => action.Runs == 1, 6000));
            // The action may not run more than a second before its time.
            Assert.True(DateTime.Now >= at.AddSeconds(-1));
            Thread.Sleep(2200);
            engine.Stop(false);

            Assert.Equal(1, action.Runs);
            // After today's run, the next runtime falls in the following month.
            Assert.Equal(DateTime.Today.AddMonths(1).Month, schedule.NextRuntime.Value.Month);
        }

        [Fact]
        public void Engine_AddsMovesRunsAndRemovesActionsById()
        {
            SchedulerEngine engine = new SchedulerEngine();
            ScheduleOnStartup first = new ScheduleOnStartup(1), second = new ScheduleOnStartup(2);
            engine.Schedules.Add(second);
            engine.Schedules.Add(first);
            // Schedules are added out of ID order, yet BinarySearch(2) finds the second schedule
            // at index 1. The collection is kept sorted by ID, and an absent ID gives a negative
            // result.
            Assert.Equal(1, engine.BinarySearch(2));
            Assert.True(engine.BinarySearch(3) < 0);

            TestAction action = new TestAction(7);
            Assert.True(engine.AddAction(1, action));
            // Adding the same action to the same schedule again fails, and so does an unknown
            // schedule ID. Adding it to schedule 2 moves it off schedule 1.
            Assert.False(engine.AddAction(1, action));
            Assert.False(engine.AddAction(3, new TestAction(8)));
            Assert.True(engine.AddAction(2, action));
            Assert.Empty(first.Actions);
            Assert.Same(second, action.Schedule);

            // RunAction runs an action that a schedule holds; an action on no schedule returns
            // false.
            Assert.True(engine.RunAction(action));
            Assert.Equal(1, action.Runs);
            Assert.False(engine.RunAction(new TestAction(8)));

            // Removing detaches the action from its schedule, and a second remove returns false.
            Assert.True(engine.RemoveAction(action));
            Assert.Empty(second.Actions);
            Assert.Empty(engine.GetAllActions());
            Assert.False(engine.RemoveAction(action));
        }

        [Fact]
        public void RemoveActions_RemovesEveryActionOfTheType()
        {
            SchedulerEngine engine = new SchedulerEngine();
            ScheduleOnStartup schedule = new ScheduleOnStartup(1);
            engine.Schedules.Add(schedule);
            for (int i = 1; i <= 4; i++) schedule.Actions.Add(new OtherAction(i));
            schedule.Actions.Add(new TestAction(5));

            // Only the four OtherAction entries go; the TestAction with ID 5 stays on the schedule
            // and in the engine.
            engine.RemoveActions<OtherAction>();

            Assert.Equal(new[] { 5 }, engine.GetAllActions().Select(a => ((TestAction)a).Id));
            Assert.Equal(new[] { 5 }, schedule.Actions.Select(a => ((TestAction)a).Id));
        }

        [Fact]
        public void UpdateActions_AddsRemovesAndReplacesActionsOfTheType()
        {
            SchedulerEngine engine = new SchedulerEngine();
            ScheduleOnStartup first = new ScheduleOnStartup(1), second = new ScheduleOnStartup(2);
            engine.Schedules.Add(first);
            engine.Schedules.Add(second);
            // The second argument is the schedule ID; OtherAction(4, 2, "d") below lands on
            // schedule 2.
            engine.AddAction(1, new OtherAction(1, 1, "a"));
            engine.AddAction(1, new OtherAction(2, 1, "b"));
            engine.AddAction(1, new OtherAction(3, 1, "c"));
            engine.AddAction(1, new TestAction(9, 1));

            ArrayListSlim<IScheduleAction> wanted = new ArrayListSlim<IScheduleAction>();
            wanted.Add(new OtherAction(2, 1, "b"));
            wanted.Add(new OtherAction(3, 1, "changed"));
            wanted.Add(new OtherAction(4, 2, "d"));
            // The wanted list is the full target set for OtherAction. ID 1 is not in it, so it is
            // removed; ID 2 stays, ID 3 takes the new name, and ID 4 is added to schedule 2. The
            // TestAction with ID 9 is not of that type and is left alone.
            engine.UpdateActions<OtherAction>(wanted);

            // The casts show OtherAction is a TestAction. The empty name belongs to TestAction 9.
            Assert.Equal(new[] { "b", "changed", "" }, first.Actions.Select(a => ((TestAction)a).Name));
            Assert.Equal(new[] { "d" }, second.Actions.Select(a => ((TestAction)a).Name));
            // Schedule 1 holds 2, 3 and 9 and schedule 2 holds 4, yet all actions come back as 2,
            // 3, 4, 9, so GetAllActions orders them by ID.
            Assert.Equal(new[] { 2, 3, 4, 9 }, engine.GetAllActions().Select(a => ((TestAction)a).Id));
        }

        [Fact]
        public void UpdateSchedules_AddsRemovesAndReplacesSchedules()
        {
            SchedulerEngine engine = new SchedulerEngine();
            engine.Schedules.Add(new ScheduleOnStartup(1) { ScheduleName = "one" });
            engine.Schedules.Add(new ScheduleOnStartup(2) { ScheduleName = "two" });
            ScheduleOnStartup replaced = new ScheduleOnStartup(2) { ScheduleName = "TWO" };
            ArrayListSlim<ScheduleBase> wanted = new ArrayListSlim<ScheduleBase>();
            wanted.Add(replaced);
            wanted.Add(new ScheduleOnStartup(3) { ScheduleName = "three" });

            // Schedule 1 is dropped, schedule 2 is replaced by the new object, and schedule 3 is
            // added.
            engine.UpdateSchedules(wanted);

            Assert.Equal(new[] { "TWO", "three" }, engine.Schedules.Select(s => s.ScheduleName));
            // The replacement is attached to the engine, so AddAction by ID reaches it.
            Assert.Same(engine, replaced.Engine);
            Assert.True(engine.AddAction(2, new TestAction(1)));
            Assert.Single(replaced.Actions);
            // A different object with the same ID and name is found in the set, so equality and
            // hashing do not rest on reference.
            Assert.Contains(new ScheduleOnStartup(2) { ScheduleName = "TWO" }, new HashSet<ScheduleBase> { replaced });
        }

        [Fact]
        public void Monthly_NextRuntime_OnAFixedDay()
        {
            ScheduleRecurrentMonthly schedule = OnDay(1, 15, FirstOfNextMonth, new TimeSpan(10, 30, 0));
            // Starting on the 1st at midnight with day 15 at 10:30, the first run is 14 days later
            // at 10:30.
            Assert.Equal(FirstOfNextMonth.AddDays(14).AddHours(10).AddMinutes(30), schedule.NextRuntime);

            // Day 31 skips the months that are too short.
            DateTime february = new DateTime(DateTime.Today.Year + 1, 2, 1);
            // February has at most 29 days, so the first day-31 run is the 31st of March.
            schedule = OnDay(1, 31, february, new TimeSpan(8, 0, 0));
            Assert.Equal(new DateTime(february.Year, 3, 31, 8, 0, 0), schedule.NextRuntime);

            // A start after the day in its month runs first on that day of the next month.
            schedule = OnDay(1, 10, FirstOfNextMonth.AddDays(19), new TimeSpan(8, 0, 0));
            // The start is the 20th, after day 10, so the first run is the 10th of the following
            // month.
            Assert.Equal(FirstOfNextMonth.AddMonths(1).AddDays(9).AddHours(8), schedule.NextRuntime);
        }

        [Fact]
        public void Monthly_NextRuntime_CountsTheMonthsFromTheStart()
        {
            // Started about five years ago: the first 15th at 10:00 not before now.
            DateTime now = DateTime.Now, expected = new DateTime(now.Year, now.Month, 15, 10, 0, 0);
            // If this month's 15th at 10:00 has already passed, the expected run moves on a month.
            if (expected < now) expected = expected.AddMonths(1);
            // Starting five years back on the 1st of this month with a period of 1, counting
            // months from the start lands on this month's or next month's 15th.
            ScheduleRecurrentMonthly schedule = OnDay(1, 15, new DateTime(now.Year - 5, now.Month, 1), new TimeSpan(10, 0, 0));
            Assert.Equal(expected, schedule.NextRuntime);

            // Day 31 every six months from a 31st a year before month M: the run between falls in
            // a 30-day month, and M is the first 31-day month past it whose 31st is still ahead.
            Func<DateTime, int> days = d => DateTime.DaysInMonth(d.Year, d.Month);
            DateTime month = new DateTime(now.Year, now.Month, 1);
            // Steps forward to a 31-day month whose month six earlier has 30 days and whose 31st
            // at 9:00 has not passed. April then October is one such pair.
            while (days(month) < 31 || days(month.AddMonths(-6)) != 30 || month.AddDays(30).AddHours(9) < now)
                month = month.AddMonths(1);
            schedule = OnDay(1, 31, month.AddMonths(-12), new TimeSpan(9, 0, 0));
            // With a period of 6, the due months are M−12, M−6 and M. M−12's run is past and M−6
            // has no 31st, so the next run is M's 31st at 9:00.
            schedule.RecursEveryPeriod = 6;
            Assert.Equal(month.AddDays(30).AddHours(9), schedule.NextRuntime);

            // Later runs skip short months too: from a 31st past, every p months, where the first
            // month due is shorter.
            DateTime longMonth = new DateTime(now.Year, now.Month, 1).AddMonths(-1), shortMonth = longMonth.AddMonths(2);
            while (days(longMonth) < 31) longMonth = longMonth.AddMonths(-1);
            while (days(shortMonth) == 31) shortMonth = shortMonth.AddMonths(1);
            schedule = OnDay(1, 31, longMonth, new TimeSpan(9, 0, 0));
            // The period is the gap from the 31-day month before now to the first shorter month
            // from next month on. The first due month after the start therefore has no 31st and
            // must be skipped.
            schedule.RecursEveryPeriod = (shortMonth.Year - longMonth.Year) * 12 + shortMonth.Month - longMonth.Month;
            // Only the day is checked: whatever month the run lands in, it falls on a 31st.
            Assert.Equal(31, schedule.NextRuntime.Value.Day);
        }

        [Fact]
        public void Monthly_NextRuntime_OnAWeekOrderAndInADailyWindow()
        {
            DateTime start = FirstOfNextMonth;
            ScheduleRecurrentMonthly schedule = new ScheduleRecurrentMonthly(start, null, new TimeSpan(9, 0, 0), null, null, null, 1,
                ScheduleDayOfWeekEx.Tuesday, null, ScheduleMonthlyFrequencyType.WeekOrder, ScheduleWeekOrder.Second, ScheduleDailyFrequencyType.OneTime);
            // GetDay resolves the second Tuesday of the start month, which must fall on days 8 to
            // 14.
            DateTime expected = start.GetDay(ScheduleWeekOrder.Second, ScheduleDayOfWeekEx.Tuesday).Value.AddHours(9);
            Assert.Equal(DayOfWeek.Tuesday, expected.DayOfWeek);
            Assert.InRange(expected.Day, 8, 14);
            Assert.Equal(expected, schedule.NextRuntime);

            // Once that run is done, the next is the second Tuesday of the month after.
            schedule.History.Add(new ScheduleHistoryItem(expected, expected));
            // Recording a run in History moves NextRuntime to the following month.
            Assert.Equal(start.AddMonths(1).GetDay(ScheduleWeekOrder.Second, ScheduleDayOfWeekEx.Tuesday).Value.AddHours(9), schedule.NextRuntime);

            // A window from 8:00 to 17:00 every 30 minutes on day 3 starts at the window's opening
            // on the 3rd, two days after the start.
            schedule = new ScheduleRecurrentMonthly(start, null, null, new TimeSpan(8, 0, 0), new TimeSpan(17, 0, 0), 30, 1,
                ScheduleDayOfWeekEx.Unknown, 3, ScheduleMonthlyFrequencyType.Day, ScheduleWeekOrder.First, ScheduleDailyFrequencyType.MultipleTimes);
            Assert.Equal(start.AddDays(2).AddHours(8), schedule.NextRuntime);

            // An end date already passed leaves no next runtime.
            schedule = OnDay(1, 1, DateTime.Today.AddMonths(-2), new TimeSpan(1, 0, 0));
            // Day 1 at 1:00 from two months back, with the end date set to yesterday.
            schedule.DurationEndDate = DateTime.Today.AddDays(-1);
            Assert.Null(schedule.NextRuntime);

            // So does an end date before the next run.
            DateTime run = DateTime.Today.AddDays(2);
            // Starts a year back on the day two days from today. The end date is tomorrow, so the
            // next run, due in two days, falls after it.
            schedule = OnDay(1, run.Day, run.AddYears(-1), new TimeSpan(12, 0, 0));
            schedule.DurationEndDate = DateTime.Today.AddDays(1);
            Assert.Null(schedule.NextRuntime);
        }

        [Fact]
        public void ScheduleSettings_RejectInvalidValues()
        {
            ScheduleRecurrentMonthly schedule = new ScheduleRecurrentMonthly(1);
            // The setters validate each value: Day rejects 0 and 32, and the period and the daily
            // interval reject 0.
            Assert.Throws<ScheduleException>(() => schedule.Day = 0);
            Assert.Throws<ScheduleException>(() => schedule.Day = 32);
            Assert.Throws<ScheduleException>(() => schedule.RecursEveryPeriod = 0);
            Assert.Throws<ScheduleException>(() => schedule.DailyOccursEvery = 0);

            // Start and end times are checked against each other, whichever is set second.
            schedule.DailyStartTime = new TimeSpan(10, 0, 0);
            Assert.Throws<ScheduleException>(() => schedule.DailyEndTime = new TimeSpan(9, 0, 0));
            schedule.DailyEndTime = new TimeSpan(11, 0, 0);
            Assert.Throws<ScheduleException>(() => schedule.DailyStartTime = new TimeSpan(12, 0, 0));

            schedule.DurationStartDate = new DateTime(2026, 5, 10);
            Assert.Throws<ScheduleException>(() => schedule.DurationEndDate = new DateTime(2026, 5, 9));
            schedule.DurationEndDate = new DateTime(2026, 5, 20);
            ScheduleException ex = Assert.Throws<ScheduleException>(() => schedule.DurationStartDate = new DateTime(2026, 5, 21));
            Assert.Equal("Start date must be less than or equal End date.", ex.Message);
            // Only the date part is kept, so 14:30 is dropped. A start equal to the end date is
            // allowed.
            schedule.DurationStartDate = new DateTime(2026, 5, 20, 14, 30, 0);
            Assert.Equal(new DateTime(2026, 5, 20), schedule.DurationStartDate);
            // Comparing with something that is not a schedule throws ScheduleException.
            Assert.Throws<ScheduleException>(() => schedule.CompareTo("not a schedule"));

            SchedulerEngine engine = new SchedulerEngine();
            Exception error = null;
            engine.Error += (s, e) => error = e.Tag;
            engine.Start();
            // Starting an engine that is already running does not throw; the ScheduleException
            // arrives through the Error event.
            engine.Start();
            engine.Stop(false);
            Assert.IsType<ScheduleException>(error);
        }

        [Fact]
        public void Summary_DescribesMonthlySchedules()
        {
            // Invariant culture fixes the summary's date format to month/day/year and its times to
            // hh:mm:ss.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ScheduleRecurrentMonthly onDay = OnDay(1, 15, new DateTime(2027, 1, 1), new TimeSpan(10, 30, 0));
            // A start with no end date reads "starting on"; a day-based one-time schedule names
            // the day and the time.
            Assert.Equal("Recurrent schedule occurs every month on day 15 at 10:30:00. Schedule will be used starting on 01/01/2027.", onDay.Summary);

            ScheduleRecurrentMonthly onWeek = new ScheduleRecurrentMonthly(new DateTime(2027, 1, 1), new DateTime(2027, 6, 30), null,
                new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0), 120, 2, ScheduleDayOfWeekEx.Tuesday, null,
                ScheduleMonthlyFrequencyType.WeekOrder, ScheduleWeekOrder.Second, ScheduleDailyFrequencyType.MultipleTimes);
            // The week order, the weekday, the period, the 120-minute interval shown as 2 hours,
            // and the daily window all appear. An end date turns the last part into "between … and
            // …".
            Assert.Equal("Recurrent schedule occurs every second Tuesday of every 2 month(s) every 2 hour(s) between 08:00:00 and 12:00:00."
                + " Schedule will be used between 01/01/2027 and 06/30/2027.", onWeek.Summary);

            Assert.Equal("On start up schedule.", new ScheduleOnStartup(1).Summary);
            // GenerateSummary works without a schedule object. The weekday flags are listed Monday
            // first.
            Assert.Equal("Recurrent schedule occurs every 2 weeks on Monday, Friday. Schedule will be used starting on 01/01/2027.",
                ScheduleBase.GenerateSummary(ScheduleType.Recurrent, ScheduleRecurrentType.Weekly, new DateTime(2027, 1, 1), null, null,
                    ScheduleDailyFrequencyType.None, null, null, null, 2, ScheduleDayOfWeek.Friday | ScheduleDayOfWeek.Monday));
        }

        [Fact]
        public void DateHelpers_AddWeeks_WeekOfYear_AndNthDayOfAMonth()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            DateTime march = new DateTime(2026, 3, 17, 14, 0, 0);
            // AddWeeks accepts fractions: 1.5 weeks is 10.5 days, so 14:00 on the 17th becomes
            // 2:00 on the 28th.
            Assert.Equal(new DateTime(2026, 3, 28, 2, 0, 0), march.AddWeeks(1.5));
            // Counting weeks from Sunday, the 10th of that January falls in week 2.
            Assert.Equal(2, new DateTime(2026, 1, 10).GetWeekOfYear(DayOfWeek.Sunday));
            Assert.Equal(ScheduleDayOfWeek.Tuesday, march.GetScheduleDayOfWeek());
            Assert.Equal(ScheduleDayOfWeekEx.Tuesday, march.GetScheduleDayOfWeekEx());

            // GetDay keeps the time of day of the date it is called on; Last gives the final such
            // weekday of the month.
            Assert.Equal(new DateTime(2026, 3, 10, 14, 0, 0), march.GetDay(ScheduleWeekOrder.Second, ScheduleDayOfWeekEx.Tuesday));
            Assert.Equal(new DateTime(2026, 3, 31, 14, 0, 0), march.GetDay(ScheduleWeekOrder.Last, ScheduleDayOfWeekEx.Tuesday));
            Assert.Equal(new DateTime(2026, 1, 30), new DateTime(2026, 1, 5).GetDay(ScheduleWeekOrder.Last, ScheduleDayOfWeekEx.Friday));
            // Day with Last gives the last day of the month. WeekDay and WeekendDay count only
            // days of that kind.
            Assert.Equal(new DateTime(2026, 2, 28), new DateTime(2026, 2, 5).GetDay(ScheduleWeekOrder.Last, ScheduleDayOfWeekEx.Day));
            Assert.Equal(new DateTime(2026, 2, 2), new DateTime(2026, 2, 5).GetDay(ScheduleWeekOrder.First, ScheduleDayOfWeekEx.WeekDay));
            // This month opens on a Sunday, so its weekend days run 1st, 7th, 8th, and the third
            // is the 8th; its first weekday is Monday the 2nd.
            Assert.Equal(new DateTime(2026, 2, 8), new DateTime(2026, 2, 5).GetDay(ScheduleWeekOrder.Third, ScheduleDayOfWeekEx.WeekendDay));
            Assert.Equal(new DateTime(2026, 5, 29), new DateTime(2026, 5, 5).GetDay(ScheduleWeekOrder.Last, ScheduleDayOfWeekEx.WeekDay));
            Assert.Equal(new DateTime(2026, 5, 31), new DateTime(2026, 5, 5).GetDay(ScheduleWeekOrder.Last, ScheduleDayOfWeekEx.WeekendDay));
            // The Unknown weekday gives null.
            Assert.Null(march.GetDay(ScheduleWeekOrder.First, ScheduleDayOfWeekEx.Unknown));
        }
    }
}
