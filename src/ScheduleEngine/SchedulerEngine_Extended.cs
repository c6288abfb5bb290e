/*
 * Adds, removes and reconciles actions and schedules while holding the engine's modifyLock for
 * writing, waiting at most timeoutToStop for it. A timeout is reported as a ScheduleException
 * through Error, and the method returns false or nothing without throwing. Actions are changed
 * through their schedule's Actions list rather than AllActions directly, and schedules through the
 * Schedules list, whose handlers in the main part of the class wire each schedule in or out.
 * Schedules and actions are found by BinarySearch, so both lists must stay sorted.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace HelperLibrary.ScheduleEngine
{
    public partial class SchedulerEngine : IDisposable
    {
        #region Actions methods.

        /// <summary>
        /// Takes no lock. The found entry, which compares equal to the argument but need not be the
        /// same object, is invoked; false means not found or already Running.
        /// </summary>
        public bool RunAction(IScheduleAction action)
        {
            int index = AllActions.BinarySearch(action);
            if ((index >= 0) && (AllActions[index].State != ScheduleActionState.Running))
            {
                AllActions[index].InvokeAction();
                return true;
            }
            return false;
        }

        #endregion

        public int BinarySearch(int scheduleID)
        {
            // Searches with a ScheduleEmpty carrying only the ID as probe; callers treat a
            // negative result as not found.
            return this.Schedules.BinarySearch(new ScheduleEmpty(scheduleID));
        }

        public bool AddAction(int scheduleID, IScheduleAction action)
        {
            if (this.modifyLock.TryEnterWriteLock(timeoutToStop))
            {
                try
                {
                    // Checked after taking the lock; the early returns still release it through
                    // finally.
                    if (scheduleID < 0 || action == null)
                        return false;
                    int scheduleIndex = this.BinarySearch(scheduleID);
                    if (scheduleIndex < 0)
                        return false;
                    ScheduleBase schedule = this.Schedules[scheduleIndex];
                    int actionIndex = AllActions.BinarySearch(action);
                    // An action that compares equal already exists. If it Equals the new one and
                    // sits in the same schedule, nothing changes and false is returned; otherwise
                    // it is removed from its own schedule first, for example moving from schedule
                    // 2 to schedule 5.
                    if (actionIndex >= 0)
                    {
                        if ((!AllActions[actionIndex].Equals(action)) || (AllActions[actionIndex].Schedule.ScheduleID != scheduleID))
                            AllActions[actionIndex].Schedule.Actions.Remove(AllActions[actionIndex]);
                        else
                            return false;
                    }
                    schedule.Actions.BinaryAdd(action);
                    return true;
                }
                finally
                {
                    this.modifyLock.ExitWriteLock();
                }
            }
            else
            {
                ScheduleException ex = new ScheduleException("Timeout to add action.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
                return false;
            }
        }

        public bool RemoveAction(IScheduleAction action)
        {
            if (this.modifyLock.TryEnterWriteLock(this.timeoutToStop))
            {
                try
                {
                    int actionIndex = AllActions.BinarySearch(action);
                    if (actionIndex >= 0 && (AllActions[actionIndex].Schedule != null))
                    {
                        // Removes the argument itself from the schedule of the found entry.
                        AllActions[actionIndex].Schedule.Actions.Remove(action);
                        return true;
                    }
                }
                finally
                {
                    this.modifyLock.ExitWriteLock();
                }
            }
            else
            {
                ScheduleException ex = new ScheduleException("Timeout to remove action.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
            }
            // Also reached when no entry matched, the entry had no schedule, or the lock timed
            // out.
            return false;
        }

        public void RemoveActions<T>()
        {
            if (this.modifyLock.TryEnterWriteLock(this.timeoutToStop))
            {
                try
                {
                    // Removing from the schedule also removes from AllActions, shifting the items
                    // after i down one place; walking down from the end keeps the items still to be
                    // checked in place.
                    for (int i = this.AllActions.Count - 1; i >= 0; i--)
                        if (AllActions[i] is T)
                            AllActions[i].Schedule.Actions.Remove(this.allActions[i]);
                }
                finally
                {
                    this.modifyLock.ExitWriteLock();
                }
            }
            else
            {
                ScheduleException ex = new ScheduleException("Timeout to remove actions.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
            }
        }

        /// <summary>
        /// Compares the engine's actions of type T with the given list. Entries in NewListB and
        /// UnmatchedListB are added to the schedule named by their ScheduleID, and are skipped when
        /// that ID is null or not found; entries in NewListA and UnmatchedListA are removed from
        /// their current schedule, if they have one.
        /// </summary>
        public void UpdateActions<T>(ArrayListSlim<IScheduleAction> actions)
        {
            if (this.modifyLock.TryEnterWriteLock(this.timeoutToStop))
            {
                try
                {
                    int currentindex;
                    Compare2Lists<IScheduleAction> compareActions = new Compare2Lists<IScheduleAction>();
                    // GetAllActions<T> supplies a separate list, so the engine's own cache is not
                    // what gets compared.
                    compareActions.Analyze(this.GetAllActions<T>(), actions);
                    foreach (IScheduleAction act in compareActions.NewListB)
                    {
                        if (act.ScheduleID != null)
                        {
                            currentindex = BinarySearch(act.ScheduleID.Value);
                            if (currentindex >= 0)
                                Schedules[currentindex].Actions.BinaryAdd(act);
                        }
                    }
                    foreach (IScheduleAction act in compareActions.NewListA)
                    {
                        if (act.Schedule != null)
                            act.Schedule.Actions.Remove(act);
                    }
                    foreach (IScheduleAction act in compareActions.UnmatchedListA)
                    {
                        if (act.Schedule != null)
                            act.Schedule.Actions.Remove(act);
                    }
                    foreach (IScheduleAction act in compareActions.UnmatchedListB)
                    {
                        if (act.ScheduleID != null)
                        {
                            currentindex = this.BinarySearch(act.ScheduleID.Value);
                            if (currentindex >= 0)
                                this.Schedules[currentindex].Actions.BinaryAdd(act);
                        }
                    }
                }
                finally
                {
                    this.modifyLock.ExitWriteLock();
                }
            }
            else
            {
                ScheduleException ex = new ScheduleException("Timeout to update actions.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
            }
        }

        /// <summary>
        /// Does the same reconciling as UpdateActions, applied to Schedules: NewListB and
        /// UnmatchedListB entries are inserted with BinaryAdd, and NewListA and UnmatchedListA
        /// entries are removed. Each change runs through the Schedules list handlers, which wire up
        /// or unwire the schedule and its actions.
        /// </summary>
        public void UpdateSchedules(ArrayListSlim<ScheduleBase> newSchedules)
        {
            if (this.modifyLock.TryEnterWriteLock(this.timeoutToStop))
            {
                try
                {
                    Compare2Lists<ScheduleBase> compareSchedules = new Compare2Lists<ScheduleBase>();
                    // Unlike UpdateActions, the live Schedules list is passed to Analyze, not a
                    // copy.
                    compareSchedules.Analyze(this.Schedules, newSchedules);
                    foreach (ScheduleBase schedule in compareSchedules.NewListB)
                        this.Schedules.BinaryAdd(schedule);
                    foreach (ScheduleBase schedule in compareSchedules.NewListA)
                        this.Schedules.Remove(schedule);
                    foreach (ScheduleBase schedule in compareSchedules.UnmatchedListA)
                        this.Schedules.Remove(schedule);
                    foreach (ScheduleBase schedule in compareSchedules.UnmatchedListB)
                        this.Schedules.BinaryAdd(schedule);
                }
                finally
                {
                    this.modifyLock.ExitWriteLock();
                }
            }
            else
            {
                ScheduleException ex = new ScheduleException("Timeout to update schedules.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
            }
        }
    }
}
