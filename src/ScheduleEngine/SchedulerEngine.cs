/*
 * Runs a set of schedules on a BackgroundWorker: each pass walks Schedules in order, records a
 * history entry for each schedule that has a valid next run time and belongs to this engine,
 * invokes each of its actions whose ShouldRun holds, then sleeps one second before the next pass.
 * Handlers on the Schedules list wire each schedule in: on insert it gets the list's lock settings
 * and this engine, and its actions are subscribed to and cached in the sorted AllActions list; on
 * removal all of that is undone. Action events are re-raised with the engine as sender. Stop sets
 * a flag the loop polls and waits for the worker, escalating to CancelAsync after a timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;

namespace HelperLibrary.ScheduleEngine
{
	public partial class SchedulerEngine : IDisposable
	{        
        /// <summary>
        /// Set by Stop and cleared by Start; InternalRun checks it before each pass, schedule and
        /// action.
        /// </summary>
        bool cancel;
        /// <summary>
        /// firstStartDate is filled only by the first StartDate assignment and is not reset by
        /// later starts.
        /// </summary>
        private DateTime? startDate, endDate, firstStartDate;        
		BackgroundWorker bWorker = new BackgroundWorker();
		/// <summary>
		/// Sorted cache of the actions of every inserted schedule, kept by BinaryAdd so RunAction
		/// and the extended methods can find actions by BinarySearch.
		/// </summary>
		ArrayListSlim<IScheduleAction> allActions = new ArrayListSlim<IScheduleAction>();
        ArrayListSlim<ScheduleBase> schedules = new ArrayListSlim<ScheduleBase>();
        /// <summary>
        /// Write lock taken by the add, remove and update methods of the partial class; InternalRun
        /// does not take it.
        /// </summary>
        ReaderWriterLockSlim modifyLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		/// <summary>
		/// Used as the wait limit for each phase of Stop and for taking modifyLock.
		/// </summary>
		int timeoutToStop = 30000;//30 seconds.

        public event EventHandler<EventArgs<Exception>> Error;
		public event EventHandler<EventArgs<IScheduleAction>> ActionLaunched;
		public event EventHandler<EventArgs<IScheduleAction, System.ComponentModel.RunWorkerCompletedEventArgs>> ActionCompleted;
		public event EventHandler<EventArgs<IScheduleAction>> ActionEnableChanged;
		public event EventHandler<EventArgs<IScheduleAction>> ActionStateChanged;
		public event EventHandler<EventArgs<IScheduleAction>> ActionInserted;
        public event EventHandler<EventArgs<IScheduleAction>> ActionRemoved;
        public event EventHandler<EventArgs<ScheduleBase, ScheduleHistoryItem>> ScheduleHistoryAdded;
        public event EventHandler<EventArgs<ScheduleBase>> ScheduleInserted;
        public event EventHandler<EventArgs<ScheduleBase>> ScheduleRemoved;

        //Constructor.
		public SchedulerEngine()
		{			
			// Cancellation support lets Stop call CancelAsync when the cancel flag alone doesn't
			// end the loop in time.
			bWorker.WorkerSupportsCancellation = true;
			bWorker.WorkerReportsProgress = false;
			bWorker.DoWork += new DoWorkEventHandler(bWorker_DoWork);

            this.Schedules.Inserting += new EventHandler<CancelEventArgs<ScheduleBase>>(schedules_Inserting);
            this.Schedules.Inserted += new EventHandler<EventArgs<ScheduleBase>>(schedules_Inserted);            
            this.Schedules.Removing += new EventHandler<CancelEventArgs<ScheduleBase>>(schedules_Removing);
            this.Schedules.Removed += new EventHandler<EventArgs<ScheduleBase>>(schedules_Removed);
		}

		private void bWorker_DoWork(object sender, DoWorkEventArgs e)
		{			
			InternalRun();
			// CancellationPending is set only by Stop's CancelAsync; setting e.Cancel reports the
			// run as cancelled to the worker's completion.
			if (bWorker.CancellationPending)
			{
				e.Cancel = true;				
			}			
		}

		/// <summary>
		/// Clears the schedule's actions while the engine's ActionRemoved handler on it is still
		/// attached; that handler is detached only in schedules_Removed.
		/// </summary>
		void schedules_Removing(object sender, CancelEventArgs<ScheduleBase> e)
		{	
			//First, !!! we need to clear.						
			e.Tag.Actions.Clear();						
		}

		void schedules_Inserting(object sender, CancelEventArgs<ScheduleBase> e)
		{
			// The schedule's Actions and History lists take the same timeout and lock setting as
			// Schedules before it is added.
			e.Tag.Actions.MillisecondsTimeout = this.Schedules.MillisecondsTimeout;
			e.Tag.Actions.LockEnabled = this.Schedules.LockEnabled;

            e.Tag.History.MillisecondsTimeout = this.Schedules.MillisecondsTimeout;
            e.Tag.History.LockEnabled = this.Schedules.LockEnabled;

            // InternalRun runs only schedules whose Engine is this instance.
            e.Tag.Engine = this;
		}

		void schedules_Inserted(object sender, EventArgs<ScheduleBase> e)
		{
			//Assigning Events.
			foreach (IScheduleAction action in e.Tag.Actions)
			{
				// Each existing action is subscribed so its events are re-raised by the engine;
				// BinaryAdd below keeps AllActions sorted for the binary searches.
				action.ActionCompleted += new RunWorkerCompletedEventHandler(SchedulerEngine_ActionCompleted);
				action.ActionLaunched += new EventHandler(SchedulerEngine_ActionLaunched);
				action.EnableChanged += new EventHandler(SchedulerEngine_ActionEnableChanged);
				action.StateChanged += new EventHandler(SchedulerEngine_ActionStateChanged);
				//Need to cache the action.
				AllActions.BinaryAdd(action); //Caching.			
			}
			//Must add a event, because will need to add/removed actions.
			e.Tag.ActionInserted += new EventHandler<EventArgs<IScheduleAction>>(item_ActionInserted);
			e.Tag.ActionRemoved += new EventHandler<EventArgs<IScheduleAction>>(item_ActionRemoved);
            
			//Order the Schedules by the priority.
			this.Schedules.Sort();

            if (ScheduleInserted != null)
                ScheduleInserted(sender, e);
		}
		
		void schedules_Removed(object sender, EventArgs<ScheduleBase> e)
		{
			//Removing Events.
			foreach (IScheduleAction action in e.Tag.Actions)
			{
				action.ActionCompleted -= new RunWorkerCompletedEventHandler(SchedulerEngine_ActionCompleted);
				action.ActionLaunched -= new EventHandler(SchedulerEngine_ActionLaunched);
				action.EnableChanged -= new EventHandler(SchedulerEngine_ActionEnableChanged);
				action.StateChanged -= new EventHandler(SchedulerEngine_ActionStateChanged);
			}						
			e.Tag.ActionInserted -= new EventHandler<EventArgs<IScheduleAction>>(item_ActionInserted);
			e.Tag.ActionRemoved -= new EventHandler<EventArgs<IScheduleAction>>(item_ActionRemoved);
            // With Engine cleared, a pass that still reaches this schedule skips it.
            e.Tag.Engine = null;

            if (ScheduleRemoved != null)
                ScheduleRemoved(sender, e);
		}
		
        public ArrayListSlim<ScheduleBase> Schedules
		{
			get { return this.schedules; }
			protected set { this.schedules = value; }
		}

        private ArrayListSlim<IScheduleAction> AllActions
		{
			get { return this.allActions; }
			set { this.allActions = value; }
		}

		public ArrayListSlim<IScheduleAction> GetAllActions()
		{
			// Returns a new list with the same lock settings, so later inserts or removals in
			// AllActions don't change it.
			ArrayListSlim<IScheduleAction> acts=new ArrayListSlim<IScheduleAction>();
			acts.MillisecondsTimeout = this.Schedules.MillisecondsTimeout;
			acts.LockEnabled = this.Schedules.LockEnabled;
			foreach(IScheduleAction act in this.AllActions)
				acts.Add(act);
			return acts;
		}

		/// <summary>
		/// Filters by runtime type T but keeps the IScheduleAction element type; GetAllActionsEx
		/// casts to T instead.
		/// </summary>
		public ArrayListSlim<IScheduleAction> GetAllActions<T>()
		{
			ArrayListSlim<IScheduleAction> acts=new ArrayListSlim<IScheduleAction>();
			acts.MillisecondsTimeout = this.Schedules.MillisecondsTimeout;
			acts.LockEnabled = this.Schedules.LockEnabled;
			foreach(IScheduleAction act in this.AllActions)
				if (act is T)
					acts.Add(act);
			return acts;
		}
		public ArrayListSlim<T> GetAllActionsEx<T>()
		{
			ArrayListSlim<T> acts=new ArrayListSlim<T>();
			acts.MillisecondsTimeout = this.Schedules.MillisecondsTimeout;
			acts.LockEnabled = this.Schedules.LockEnabled;
			foreach(IScheduleAction act in this.AllActions)
				if (act is T)
					acts.Add((T)act);
			return acts;
		}

		public DateTime? EndDate
		{
			get { return endDate; }
			protected set { endDate = value; }
		}

        public DateTime? StartDate
		{
			get { return startDate; }
            protected set
            {
                startDate = value;
                // Only the engine's first start sets FirstStartDate; later calls to Start change
                // StartDate alone.
                if (!this.FirstStartDate.HasValue)
                    this.FirstStartDate = value;
            }
		}

        public DateTime? FirstStartDate
        {
            get { return this.firstStartDate; }
            protected set { this.firstStartDate = value; }
        }

		public bool Cancel
		{
			get { return cancel; }
		}

		/// <summary>
		/// Follows the worker's IsBusy, so after Stop sets cancel it stays true until InternalRun
		/// returns.
		/// </summary>
		public bool IsRunning
		{
			get { return bWorker.IsBusy; }
		}

        #region public methods.

        public void Start()
		{
			// A second Start while running doesn't throw; it reports a ScheduleException through
			// Error instead.
			if (!IsRunning)
			{
				this.cancel = false;
				this.StartDate = System.DateTime.Now;
				// EndDate stays null while running; InternalRun sets it when the loop ends.
				this.EndDate = null;
				this.bWorker.RunWorkerAsync();
			} 
			else
			{
                ScheduleException ex = new ScheduleException("The Schedule is already running.");
                if (Error != null)
                    Error(this, new EventArgs<Exception>(ex));
			}
		}

		/// <summary>
		/// Blocks the caller, polling every 500 ms, and returns at once if the worker isn't busy.
		/// If the worker is still busy after timeoutToStop (30000 ms, 60 polls), it calls
		/// CancelAsync and waits up to another 30000 ms; if it is still busy then, Error gets a
		/// ScheduleException and the method returns with the worker running.
		/// </summary>
		public void Stop(bool cancelRunningAction)
		{	
			int totalseg=0,diferencaSeg=500;
			cancel=true;
			// With cancelRunningAction, each action currently in the Running state gets its Cancel
			// flag set before the wait starts.
			if (cancelRunningAction)
				foreach(ScheduleBase scd in Schedules)
					Stop(scd);
			while (this.bWorker.IsBusy)
			{
				Thread.Sleep(diferencaSeg);
				totalseg += diferencaSeg;
				if (totalseg >= this.timeoutToStop)
				{
					bWorker.CancelAsync();//tried...
					totalseg=0;
					// IsBusy stays true until the worker ends, so this waits for the worker to
					// finish; CancellationPending stays set after it ends.
					while (bWorker.IsBusy)
					{						
						Thread.Sleep(diferencaSeg);
						totalseg += diferencaSeg;
						if (totalseg >= this.timeoutToStop)
						{
							try
							{
								throw new ScheduleException("Timeout to stop Schedule Engine.");
							}
							catch(ScheduleException ex)
							{
                                if (Error != null)
                                    Error(this, new EventArgs<Exception>(ex));
							}
							return;//totally stop, the scheduler engine can't stop...
						}
					}
					return;
				}
			}
		}

		public void Stop(ScheduleBase scd)
		{
			foreach (IScheduleAction act in scd.Actions)
				Stop(act);
		}

		public void Stop(IScheduleAction act)
		{
			// Actions in any other state are left alone; setting Cancel only flags the action, and
			// how it reacts is up to the action.
			if (act.State == ScheduleActionState.Running)
				act.Cancel = true;
		}
        #endregion
       
		/// <summary>
		/// Runs on the worker's thread, so ScheduleHistoryAdded and Error are raised from that
		/// thread. An exception anywhere ends the whole loop, not just the current pass, and is
		/// reported through Error.
		/// </summary>
		protected void InternalRun()
		{
			try
			{			
				while (!cancel && !bWorker.CancellationPending)
				{					
					foreach (ScheduleBase scd in Schedules)
					{
						// Checked again for each schedule and each action so a Stop takes effect
						// without finishing the pass.
						if (cancel || bWorker.CancellationPending)
							break;
						if (scd.IsNextRuntimeValid && scd.Engine == this)
						{
							//History.							
							EventArgs<ScheduleBase, ScheduleHistoryItem> evSchH = new EventArgs<ScheduleBase,ScheduleHistoryItem>(scd,new ScheduleHistoryItem(scd.NextRuntime.Value, System.DateTime.Now));
							scd.History.Add(evSchH.Tag);
                            if (ScheduleHistoryAdded != null)
                                ScheduleHistoryAdded(this, evSchH);
							foreach (IScheduleAction act in scd.Actions)
							{
								if (cancel || bWorker.CancellationPending)
									break;
								//Work.
								if (act.ShouldRun)							
									act.InvokeAction();							
							}
						}
					}
					//Sleeping for 1 second.
					Thread.Sleep(1000);
				}			
			} 
			catch(Exception ex)
			{
                if (Error != null)
                    Error(this, EventArgs<Exception>.Create(ex));
			}
			// Reached both after cancellation and after an exception.
			EndDate = System.DateTime.Now;
		}

        //Events from ScheduleActions...
		void SchedulerEngine_ActionStateChanged(object sender, EventArgs e)
		{
            // Re-raised with the engine as sender and the action, taken from sender, wrapped in
            // the args; the other action forwarders below work the same way.
            if (ActionStateChanged != null)
                ActionStateChanged(this,new EventArgs<IScheduleAction>((IScheduleAction)sender));
		}

		void SchedulerEngine_ActionEnableChanged(object sender, EventArgs e)
		{
            if (ActionEnableChanged != null)
                ActionEnableChanged(this, new EventArgs<IScheduleAction>((IScheduleAction)sender));
		}
		
        /// <summary>
        /// Mirrors item_ActionInserted: drops the action from the cache and unsubscribes the four
        /// handlers, then reports the removal.
        /// </summary>
        void item_ActionRemoved(object sender, EventArgs<IScheduleAction> e)
		{			
			AllActions.Remove(e.Tag);
			e.Tag.ActionCompleted -= new RunWorkerCompletedEventHandler(SchedulerEngine_ActionCompleted);
			e.Tag.ActionLaunched -= new EventHandler(SchedulerEngine_ActionLaunched);
			e.Tag.EnableChanged -= new EventHandler(SchedulerEngine_ActionEnableChanged);
			e.Tag.StateChanged -= new EventHandler(SchedulerEngine_ActionStateChanged);
            if (ActionRemoved != null)
                ActionRemoved(this, e);
		}

		/// <summary>
		/// Handles an action added to a schedule already in the engine; BinaryAdd keeps AllActions
		/// sorted.
		/// </summary>
		void item_ActionInserted(object sender, EventArgs<IScheduleAction> e)
		{			
			AllActions.BinaryAdd(e.Tag);
			e.Tag.ActionCompleted += new RunWorkerCompletedEventHandler(SchedulerEngine_ActionCompleted);
			e.Tag.ActionLaunched += new EventHandler(SchedulerEngine_ActionLaunched);
			e.Tag.EnableChanged += new EventHandler(SchedulerEngine_ActionEnableChanged);
			e.Tag.StateChanged += new EventHandler(SchedulerEngine_ActionStateChanged);
            if (ActionInserted != null)
                ActionInserted(this, e);
		}

		void SchedulerEngine_ActionLaunched(object sender, EventArgs e)
		{
			IScheduleAction act=(IScheduleAction)sender;
            if (ActionLaunched != null)
                ActionLaunched(this, EventArgs<IScheduleAction>.Create(act));
		}

		void SchedulerEngine_ActionCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			IScheduleAction act=(IScheduleAction)sender;
            if (ActionCompleted != null)
                ActionCompleted(this, EventArgs<IScheduleAction, RunWorkerCompletedEventArgs>.Create(act, e));
		}

        #region IDisposable Members

        public void Dispose()
        {
            // Stop(true) can block for up to about 60 seconds; afterwards Schedules returns null.
            Stop(true);
            this.allActions = null;
            this.schedules = null;
        }

        #endregion
    }
}
