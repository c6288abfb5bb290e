/*
 * Holds the date range and the daily time settings shared by recurrent schedules, checking each
 * value as it is set and comparing them for equality. Start and end dates keep only their date
 * part. Each bound's setter checks the new value against the other bound's current value, so a
 * bound that is still null is not checked. The daily fields describe either one run at
 * DailyOccursOnceTime or runs every DailyOccursEvery between DailyStartTime and DailyEndTime, with
 * DailyFrequencyType choosing between them. Equality defers to the ScheduleBase comparison first,
 * then compares every field here through its getter.
 */
using System;

namespace HelperLibrary.ScheduleEngine
{
    public abstract class ScheduleRecurrentBase : ScheduleBase, IEquatable<ScheduleRecurrentBase>
    {
        /// <summary>
        /// Defaults to DateTime.MinValue until set; both the getter and the setter strip the time
        /// of day.
        /// </summary>
        private DateTime durationStartDate;
        private DateTime? durationEndDate;
        private TimeSpan? dailyOccursOnceTime, dailyStartTime, dailyEndTime;
        private int? dailyOccursEvery;

        public int? DailyOccursEvery
        {
            get 
            {
                // A stored value below 1 reads as 1, and null stays null, so callers must check
                // HasValue before reading Value.
                return (dailyOccursEvery >= 1 || dailyOccursEvery == null ? dailyOccursEvery : 1);                                
            }
            set 
            {
                // Null passes, because a lifted comparison with null is false; 0 or a negative
                // value throws.
                if (value < 1)
                    throw new ScheduleException("The Daily occurence every period must be greater than or equal one.");

                dailyOccursEvery = value;
            }
        }

        public TimeSpan? DailyEndTime
        {
            get { return dailyEndTime; }
            set 
            {
                // Null on either side skips the check, so only the second of the two times to be
                // set is checked against the other; equal times pass.
                if (value < DailyStartTime)
                {
                    throw new ScheduleException("The Daily end time must be greater than or equal the Daily start time.");
                }

                dailyEndTime = value;
            }
        }

        public TimeSpan? DailyStartTime
        {
            get { return dailyStartTime; }
            set 
            {
                // Mirrors the end-time check: while no end time is set, any start time is
                // accepted.
                if (value > DailyEndTime)
                    throw new ScheduleException("The Daily start time must be less than or equal the Daily end time.");

                dailyStartTime = value; 
            }
        }

        /// <summary>
        /// A new schedule starts as OneTime.
        /// </summary>
        private ScheduleDailyFrequencyType dailyFrequencyType = ScheduleDailyFrequencyType.OneTime;
        public ScheduleDailyFrequencyType DailyFrequencyType
        {
            get { return dailyFrequencyType; }
            set { dailyFrequencyType = value; }
        }


        public TimeSpan? DailyOccursOnceTime
        {
            get { return dailyOccursOnceTime; }
            set { dailyOccursOnceTime = value; }
        }


  
        public DateTime? DurationEndDate
        {
            get 
            {
                if (durationEndDate == null)                {
                    return null;
                }
                else {
                    return durationEndDate.Value.Date; 
                }
            }
            set
            {
                if (value != null)
                {
                    // The full value, time included, is compared with the start's midnight, so an
                    // end on the start's own day passes at any hour.
                    if (value.Value < DurationStartDate)
                    {
                        throw new ScheduleException("End date must be greater than or equal Start date.");
                    }
                }                
                // Stored as midnight of that day; null clears the end and removes the bound that
                // DurationStartDate checks against.
                durationEndDate = (value == null ? null : (DateTime?)value.Value.Date);
            }
        }

        public DateTime DurationStartDate
        {
            get { return durationStartDate.Date; }
            set
            {
                if (DurationEndDate != null)
                {
                    // Only the date part is kept, so a start on the end's day passes at any time.
                    if (DurationEndDate.Value < value.Date)
                    {
                        throw new ScheduleException("Start date must be less than or equal End date.");
                    }
                }
                durationStartDate = value.Date; 
            }
        }
    
        /// <summary>
        /// Compares the ScheduleBase fields first, then each field here through its getter, so
        /// clamped values and date parts are what must match; a null argument is unequal.
        /// </summary>
        public bool Equals(ScheduleRecurrentBase obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (base.Equals(obj))
            {
                if (this.DailyOccursEvery != obj.DailyOccursEvery)
                {
                    return false;
                }
                if (this.DailyEndTime != obj.DailyEndTime)
                {
                    return false;
                }
                if (this.DailyStartTime != obj.DailyStartTime)
                {
                    return false;
                }
                if (this.DailyFrequencyType != obj.DailyFrequencyType)
                {
                    return false;
                }
                if (this.DailyOccursOnceTime != obj.DailyOccursOnceTime)
                {
                    return false;
                }
                if (this.DurationEndDate != obj.DurationEndDate)
                {
                    return false;
                }
                if (this.DurationStartDate != obj.DurationStartDate)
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
        /// Sends a ScheduleBase that is really recurrent to the typed comparison; anything else
        /// gets the ScheduleBase comparison.
        /// </summary>
        public override bool Equals(ScheduleBase obj)
        {
            ScheduleRecurrentBase tryCast = obj as ScheduleRecurrentBase;
            if (tryCast == null)
                return base.Equals(obj);
            else
                return Equals(tryCast);
        }
    }
}
