using System;
using System.Threading;
using System.Diagnostics;

namespace HelperLibrary
{
    /// <summary>
    /// Object yang dapat memanggil fungsi Action secara berkala dalam interval tertentu
    /// </summary>
    public class ThreadTimer : IDisposable
    {
        /// <summary>
        /// System.Threading.Timer internal
        /// </summary>
        private Timer tmr = null;
        /// <summary>
        /// Callback dari Object
        /// </summary>
        private TimerCallback callback = null;
        /// <summary>
        /// Status apakah object sudah di-dispose
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// Status sekarang dari Timer
        /// </summary>
        private ThreadTimerState timerState = ThreadTimerState.Stopped;
        /// <summary>
        /// State sekarang dari Timer, diakses oleh TimerCallback dengan parameter object
        /// </summary>
        private object state = null;
        /// <summary>
        /// Informasi tambahan dari Timer
        /// </summary>
        private object tag = null;
        /// <summary>
        /// Untuk menyimpan status thread saat sedang menjalankan TimerCallback
        /// Berguna untuk keperluan forced stop
        /// </summary>
        private Thread callingBackThread = null;
        /// <summary>
        /// Nama dari Timer
        /// </summary>
        private string name;

        /// <summary>
        /// Event yang dipanggil jika status dari Timer berubah
        /// </summary>
        public event EventHandler<EventArgs<ThreadTimerState>> TimerStateChanged;
        /// <summary>
        /// Event yang dipanggil jika terdapat error pada saat menjalankan TimerCallback maupun pada waktu berjalan internal
        /// </summary>
        public event EventHandler<EventArgs<Exception>> Error;
        /// <summary>
        /// Event yang dipanggil jika waktu sisa dari interval Timer berubah
        /// </summary>
        public event EventHandler<EventArgs<int>> RemainingTimeChanged;
        /// <summary>
        /// Event yang dipanggil jika Timer sedang menjalankan TimerCallback atau tidak
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsCallingBackChanged;


        /// <summary>
        /// Object untuk mengendalikan pemakaian StopPending
        /// </summary>
        private Object<bool> stopPendingObj = new Object<bool>(false);
        /// <summary>
        /// Object untuk mengendalikan pemakaian IsCallingBack
        /// </summary>
        private Object<bool> isCallingBackObj = new Object<bool>(false);
        /// <summary>
        /// Object untuk mengendalikan pemakaian RemainingMilliseconds
        /// </summary>
        private Object<int> remainingMillisecondsObj = new Object<int>(0);
        /// <summary>
        /// Interval yang telah ditentukan
        /// </summary>
        private int intervalMilliseconds = 1;
        /// <summary>
        /// Interval internal dari Thread
        /// </summary>
        private int subIntervalMilliseconds = 1;
        /// <summary>
        /// Tanggal dan waktu sejak pemanggilan Timer terakhir
        /// </summary>
        private DateTime currentDateTime = DateTime.Now;

        /// <summary>
        /// Buat object ThreadTimer
        /// </summary>
        public ThreadTimer()
        {
            // InternalWork is the only routine the underlying System.Threading.Timer calls; it
            // counts down RemainingMilliseconds and runs Callback only once the full interval has
            // elapsed.
            this.internalCallback = new TimerCallback(InternalWork);
        }
        /// <summary>
        /// Buat ThreadTimer dengan TimerCallback, interval dalam milliseconds, dan tentukan interval subinternal
        /// </summary>
        /// <param name="callback">TimerCallback</param>
        /// <param name="intervalMilliseconds">Dengan Interval</param>
        /// <param name="subIntervalMilliseconds">Dengan Interval Internal</param>
        public ThreadTimer(TimerCallback callback, int intervalMilliseconds, int subIntervalMilliseconds)
            : this()
        {
            this.Callback = callback;
            this.IntervalMilliseconds = intervalMilliseconds;
            // IntervalMilliseconds and SubIntervalMilliseconds both reject values of zero or less
            // with a ProgramException, so a bad interval fails here rather than at Start.
            this.SubIntervalMilliseconds = subIntervalMilliseconds;
        }
        /// <summary>
        /// Buat ThreadTimer dengan TimerCallback dan interval dalam milliseconds
        /// </summary>
        /// <param name="callback">TimerCallback</param>
        /// <param name="intervalMilliseconds">Dengan Interval</param>
        public ThreadTimer(TimerCallback callback, int intervalMilliseconds)
            : this(callback, intervalMilliseconds, intervalMilliseconds)
        {

        }

        /// <summary>
        /// Nama dari Timer
        /// </summary>
        public string Name { get { return this.name; } set { this.name = value; } }
        /// <summary>
        /// Info tambahan Timer dengan tipe object
        /// </summary>
        public object Tag { get { return this.tag; } set { this.tag = value; } }

        /// <summary>
        /// Status Timer apakah sedang melakukan TimerCallback
        /// </summary>
        public bool IsCallingBack
        {
            get
            {
                // Reads are not locked; only the decrement in InternalWork takes the lock on
                // remainingMillisecondsObj and isCallingBackObj is used as a Monitor gate.
                return this.isCallingBackObj.Data;
            }
            protected set
            {
                if (this.isCallingBackObj.Data != value)
                {
                    // The flag is stored before the event is raised, so handlers see the new
                    // value; an exception from a handler goes to Error or, with no Error handler,
                    // to Trace.
                    this.isCallingBackObj.Data = value;
                    try
                    {
                        if (this.IsCallingBackChanged != null)
                            IsCallingBackChanged(this, new EventArgs<bool>(this.isCallingBackObj.Data));
                    }
                    catch (Exception ex)
                    {
                        
                        if (this.Error != null)
                            this.Error(this, new EventArgs<Exception>(ex));
                        else
                            Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }
                }
            }
        }
        /// <summary>
        /// Menunjukkan sisa waktu sekarang
        /// </summary>
        public int RemainingMilliseconds
        {
            get
            {
                return this.remainingMillisecondsObj.Data;
            }
            protected set
            {
                // No event is raised here; InternalWork raises RemainingTimeChanged itself after
                // comparing the value before and after its decrement.
                if (this.remainingMillisecondsObj.Data != value)
                {
                    this.remainingMillisecondsObj.Data = value;
                }
            }
        }

        /// <summary>
        /// Fungsi internal yang berada di System.Threading.Timer, memanggil TimerCallback
        /// </summary>
        /// <param name="state"></param>
        protected void InternalWork(object state)
        {
            try
            {
                // Elapsed time is measured against the last tick rather than assumed to equal the
                // sub-interval, so late or delayed ticks still count down correctly, e.g. a tick
                // arriving 120 ms after the previous one subtracts 120.
                DateTime temp = DateTime.Now;
                TimeSpan elapsedTime = temp.Subtract(this.currentDateTime);
                this.currentDateTime = DateTime.Now;

                int tempRemain;

                // The value is snapshotted under the lock so the later comparison can tell whether
                // this tick actually changed it.
                lock (this.remainingMillisecondsObj)
                {
                    tempRemain = this.RemainingMilliseconds;
                    // Once at or below zero the value is no longer decremented, so a slow callback
                    // does not drive it far negative while ticks keep arriving.
                    if (this.RemainingMilliseconds > 0)
                        this.RemainingMilliseconds -= (int)elapsedTime.TotalMilliseconds;
                }

                if (tempRemain != this.RemainingMilliseconds)
                {
                    try
                    {
                        if (this.RemainingTimeChanged != null)
                            this.RemainingTimeChanged(this, new EventArgs<int>(this.remainingMillisecondsObj.Data));
                    }
                    catch (Exception ex)
                    {
                        if (this.Error != null)
                            this.Error(this, new EventArgs<Exception>(ex));
                        else
                            Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }
                }

                // With IntervalMilliseconds 1000 and SubIntervalMilliseconds 100, roughly ten
                // ticks pass before this branch is taken.
                if (this.RemainingMilliseconds <= 0)
                {
                    // A zero timeout makes overlapping ticks skip the callback instead of queuing
                    // behind a callback that is still running.
                    if (Monitor.TryEnter(this.isCallingBackObj, 0))
                    {
                        try
                        {
                            try
                            {
                                try
                                {
                                    // A Stop issued between ticks suppresses the callback; the
                                    // finally block below still resets the time and clears the
                                    // pending flag.
                                    if (this.StopPending)
                                        return;
                                    if (this.Callback != null)
                                    {
                                        // The running thread is recorded so Stop(true) and Dispose
                                        // can abort it.
                                        this.callingBackThread = Thread.CurrentThread;
                                        this.IsCallingBack = true;
                                        this.Callback(this.State);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (this.Error != null)
                                        this.Error(this, new EventArgs<Exception>(ex));
                                    else
                                        Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                                }
                            }
                            finally
                            {
                                // The countdown restarts only after the callback finishes, so the
                                // interval is measured from the end of one run to the start of the
                                // next. The thread is forgotten once its callback has ended, so
                                // Stop(true) and Dispose never abort it at other work.
                                ResetTime();
                                this.callingBackThread = null;
                                this.IsCallingBack = false;
                                // Stop leaves StopPending set while a callback is running;
                                // clearing it here releases the timer so Start can be called
                                // again.
                                if (this.StopPending)
                                    this.StopPending = false;
                            }
                        }
                        finally
                        {
                            // Released in an outer finally so the gate is freed even if Error
                            // handlers or ResetTime throw.
                            Monitor.Exit(this.isCallingBackObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are never allowed out of a thread-pool timer callback; they are
                // routed to Error or, without a handler, written to Trace.
                if (this.Error != null)
                    this.Error(this, new EventArgs<Exception>(ex));
                else
                    Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
            }
        }

        /// <summary>
        /// Nilai Interval dalam milliseconds yang diulang dari counter internal
        /// </summary>
        protected int SubIntervalMilliseconds
        {
            get
            {
                return this.subIntervalMilliseconds;
            }
            set
            {
                if (this.subIntervalMilliseconds != value)
                {
                    // Zero or negative values are rejected because they are passed straight to the
                    // Timer as due time and period.
                    if (value <= 0)
                        throw new ProgramException("Invalid SubIntervalMilliseconds value= " + value);
                    this.subIntervalMilliseconds = value;
                }
            }
        }
        /// <summary>
        /// Interval Callback sejak dilanjutkan dari Stopped, dalam milliseconds
        /// </summary>
        public int IntervalMilliseconds
        {
            get
            {
                return this.intervalMilliseconds;
            }
            set
            {
                if (this.intervalMilliseconds != value)
                {
                    if (value <= 0)
                        throw new ProgramException("Invalid IntervalMilliseconds value= " + value);
                    // The interval can only change while Stopped; a running timer makes this
                    // setter throw.
                    CheckTimerState();
                    this.intervalMilliseconds = value;
                }
            }
        }
        /// <summary>
        /// object yang akan disampaikan ke callback
        /// </summary>
        public object State { get { return this.state; } set { this.state = value; } }
        /// <summary>
        /// Status Timer sekarang
        /// </summary>
        public ThreadTimerState TimerState
        {
            get
            {
                return this.timerState;
            }
            protected set
            {
                if (this.timerState != value)
                {
                    this.timerState = value;
                    try
                    {
                        if (this.TimerStateChanged != null)
                            this.TimerStateChanged(this, new EventArgs<ThreadTimerState>(this.timerState));
                    }
                    catch (Exception ex)
                    {
                        if (this.Error != null)
                            this.Error(this, new EventArgs<Exception>(ex));
                        else
                            Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
                    }
                }
            }
        }
        /// <summary>
        /// Status apakah Timer menunggu dihentikan atau tidak
        /// </summary>
        public bool StopPending
        {
            get
            {
                return this.stopPendingObj.Data;
            }
            protected set
            {
                // The setter keeps no lock; Stop takes the lock on stopPendingObj itself when it
                // tests and sets the flag.
                this.stopPendingObj.Data = value;
            }
        }
        /// <summary>
        /// Show whether the object is disposed
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this.isDisposed;
            }
            protected set
            {
                this.isDisposed = value;
            }
        }

        /// <summary>
        /// Fungsi untuk memulai Timer
        /// </summary>
        public void Start()
        {
            // Start requires the Stopped state, so the Running branch in Init is not reached
            // through Start.
            CheckTimerState();
            Init();
        }

        /// <summary>
        /// Fungsi internal untuk memeriksa status Timer apakah sudah disetel sesuai dengan kondisi 'Stopped'
        /// </summary>
        protected void CheckTimerState()
        {
            if (this.TimerState != ThreadTimerState.Stopped)
                throw new ProgramException("Invalid operation, Timer State=" + this.TimerState);
        }
        /// <summary>
        /// Fungsi untuk menghentikan Timer
        /// </summary>
        /// <param name="enforceStop">memaksa berhenti, memungkinkan menggunakan Thread.Abort</param>
        public void Stop(bool enforceStop)
        {
            lock (this.stopPendingObj)
            {
                // A second Stop while a callback is still finishing throws rather than waiting.
                if (this.StopPending)
                    throw new ProgramException("The Timer is already stop pending, please wait.");
                this.StopPending = true;
                try
                {

                    if (this.tmr != null)
                    {
                        // Disposing the Timer stops new ticks, although a tick already in progress
                        // keeps running.
                        this.tmr.Dispose();
                        this.tmr = null;
                    }
                    if (this.callingBackThread != null)
                    {
                        if (enforceStop)
                        {
                            // Abort is used only when enforceStop is true; otherwise the running
                            // callback is left to finish and the flag is cleared in InternalWork.
                            if (this.callingBackThread.IsAlive)
                                this.callingBackThread.Abort();
                        }
                        this.callingBackThread = null;
                    }

                }
                finally
                {
                    // If a callback is still running, StopPending stays true until InternalWork's
                    // finally clears it, and Init refuses to start meanwhile.
                    if (!this.IsCallingBack)
                        this.StopPending = false;
                }
            }
            // The state becomes Stopped even while a callback may still be running.
            this.TimerState = ThreadTimerState.Stopped;
        }
        /// <summary>
        /// Fungsi internal untuk memulai Timer
        /// </summary>
        protected void Init()
        {
            if (this.IsDisposed)
                throw new ProgramException("Timer disposed");
            if (this.TimerState == ThreadTimerState.Running)
            {
                if (!this.StopPending)
                    this.Stop(true);
            }
            CheckTimerState();
            if (this.StopPending || this.tmr != null)
                throw new ProgramException("Invalid operation, Timer is busy");
            // The interval must be at least one sub-interval; e.g. Interval 50 with SubInterval
            // 100 throws.
            if (this.IntervalMilliseconds < this.SubIntervalMilliseconds)
                throw new ProgramException(string.Format("Interval value must be greater than or equal {0}", this.SubIntervalMilliseconds));

            // Resetting before the Timer is created means the first callback fires a full interval
            // after Start.
            ResetTime();

            // Due time and period are both the sub-interval; the Timer's state argument is unused
            // because InternalWork reads this.State.
            this.tmr = new Timer(this.internalCallback, this.State, this.SubIntervalMilliseconds, this.SubIntervalMilliseconds);
            this.TimerState = ThreadTimerState.Running;
        }

        /// <summary>
        /// Fungsi internal untuk mengulang waktu Interval
        /// </summary>
        protected void ResetTime()
        {
            this.currentDateTime = DateTime.Now;
            this.RemainingMilliseconds = this.IntervalMilliseconds;
        }

        /// <summary>
        /// Callback yang akan dijalankan Timer
        /// </summary>
        public TimerCallback Callback
        {
            get
            {
                return this.callback;
            }
            set
            {
                if (this.callback != value)
                {
                    // The callback can be replaced only while Stopped.
                    CheckTimerState();
                    this.callback = value;
                }
            }
        }

        private TimerCallback internalCallback = null;

        #region IDisposable Members

        public void Dispose()
        {
            try
            {

                // Stop is skipped when it is already pending, since a second Stop would throw.
                if (this.TimerState == ThreadTimerState.Running)
                {
                    if (!this.StopPending)
                        this.Stop(true);
                }

                // Any callback thread still recorded after stopping is aborted.
                if (this.callingBackThread != null)
                {
                    if (this.callingBackThread.IsAlive)
                        this.callingBackThread.Abort();
                    this.callingBackThread = null;
                }
            }
            catch (Exception ex)
            {
                if (this.Error != null)
                    this.Error(this, new EventArgs<Exception>(ex));
                else
                    Trace.WriteLine(AdvMessageBox.PrintExceptionRec(ex));
            }
            finally
            {
                // IsDisposed is set even if stopping failed, so Init will refuse to restart
                // afterwards.
                this.IsDisposed = true;
            }
        }

        public override string ToString()
        {
            // Falls back to the type name when no Name is set.
            if (this.Name == null)
                return base.ToString();
            return this.Name;
        }
        #endregion
    }
}
