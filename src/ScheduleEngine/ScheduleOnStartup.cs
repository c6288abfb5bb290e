/*
 * A schedule that is due once per engine start: it is due immediately until its history shows a
 * run at or after the engine's FirstStartDate. The constructor ties the Actions list's Inserted
 * and Removed events to the base's PostAddAction and PostRemoveAction, so each action keeps its
 * schedule link and the list stays sorted.
 */
using System;

namespace HelperLibrary.ScheduleEngine
{
    public class ScheduleOnStartup : ScheduleBase, IEquatable<ScheduleOnStartup>
    {
        public ScheduleOnStartup()
        {
            this.Type = ScheduleType.OnStartup;

            this.Actions.Inserted += new EventHandler<EventArgs<IScheduleAction>>(Actions_Inserted);
            this.Actions.Removed += new EventHandler<EventArgs<IScheduleAction>>(Actions_Removed);
        }

        void Actions_Removed(object sender, EventArgs<IScheduleAction> e)
        {
            this.PostRemoveAction(e.Tag);
        }

        void Actions_Inserted(object sender, EventArgs<IScheduleAction> e)
        {
            this.PostAddAction(e.Tag);
        }

        public ScheduleOnStartup(int scheduleID)
            : this()
        {
            this.ScheduleID = scheduleID;
        }

        public override DateTime? NextRuntime
        {
            get
            {
                // Without an Engine the schedule is always due. Example: an engine first started
                // at 08:00 with a last stamp of 08:00:05 gives null, while a stamp from before
                // 08:00 gives the current time.
                if (this.Engine != null)
                {
                    if (this.LastRuntimeStamp != null &&
                        this.Engine.FirstStartDate != null &&
                        this.LastRuntimeStamp.Value >= this.Engine.FirstStartDate.Value)
                        return null;
                }
                return DateTime.Now;
            }
        }

        #region IEquatable<ScheduleOnStartup> Members

        public bool Equals(ScheduleOnStartup obj)
        {
            if (obj == null)
                return false;
            return base.Equals(obj);
        }

        public override bool Equals(ScheduleBase obj)
        {
            var o = obj as ScheduleOnStartup;
            if (o == null)
                return base.Equals(obj);
            return this.Equals(o);
        }

        #endregion


        public override string Summary
        {
            get
            {
                return GenerateSummary(this.Type);
            }
        }

    }
}
