/*
 * Base class for fetching ETS data for one well on a worker thread. Subclasses supply the work in
 * GetTours and DownloadEtsFiles. Start launches GetTours and a one-second timer that feeds a
 * looping progress value to listeners. Status and progress events are raised asynchronously on
 * each listener. Stop or the worker raising ThreadFinishedEvent halts the timer and reports 100.
 */
using log4net;
using Server.Interfaces;
using System;
using System.IO;
using SendToHub5.UI;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;

namespace SendToHub5
{
    public abstract class GetETS : IProgressListener
    {
        #region Variables

        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public event EventHandler ThreadFinishedEvent;
        public event EventHandler<StatusEventArgs> UpdateStatusEvent;
        public event EventHandler<ProgressEventArgs> UpdateProgressEvent;

        /// <summary>
        /// Subclasses use this directly; the base class never assigns it.
        /// </summary>
        protected ProgressUI _progressUI;
        private System.Windows.Forms.Timer progTimer;
        private IServer _tpc;
        protected WellInfo _Well;
        protected DateTime _StartDate;
        protected DateTime _EndDate;
        protected string _SaveDir;

        private Thread getETSThread;

        #endregion

        #region Properties

        public IServer TPC
        {
            get { return _tpc; }
            set { _tpc = value; }
        }
        public WellInfo Well
        {
            get { return _Well; }
            set { _Well = value; }
        }
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        public DateTime EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }
        public string SaveDir
        {
            get { return _SaveDir; }
            set { _SaveDir = SetSaveDir(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// _Well must be assigned before SetSaveDir, because SetSaveDir reads Well.wellName to
        /// build the folder name.
        /// </summary>
        public GetETS(DateTime startDate, DateTime endDate, string saveDir, WellInfo well, IServer tpc)
        {
            _StartDate = startDate;
            _EndDate = endDate;
            _Well = well;
            _SaveDir = SetSaveDir(saveDir);
            _tpc = tpc;

            progTimer = new System.Windows.Forms.Timer();
        }

        #endregion

        /// <summary>
        /// Runs on the worker thread created in StartDownload, not on the UI thread.
        /// </summary>
        public abstract void GetTours();

        public void Start()
        {
            StartDownload();
        }
        public void Stop()
        {
            OnThreadFinished();
        }

        private void StartDownload()
        {
            ThreadFinishedEvent += ThreadFinished;
            getETSThread = new Thread(GetTours);
            getETSThread.Name = "Retrieve ETS Thread";
            getETSThread.Start();
            progTimer.Interval = 1000;
            progTimer.Tick += Timer_ProgressBar;
            progTimer.Enabled = true;
        }

        private int temp_progress = 0;
        /// <summary>
        /// Counts 1 to 100 once per second, then resets to 0, so listeners see a cycling value
        /// rather than real progress.
        /// </summary>
        private void Timer_ProgressBar(object sender, EventArgs e)
        {
            if (temp_progress >= 100)
            {
                temp_progress = 0;
            }
            else if (temp_progress < 0)
            {
                temp_progress = 0;
            }
            else
            {
                temp_progress++;
            }

            OnUpdateProgress(temp_progress);
        }

        /// <summary>
        /// Gives the worker up to 2000 ms to end on its own before aborting it, then stops the
        /// timer and reports the cancel.
        /// </summary>
        public void UserCanceled(object sender, EventArgs e)
        {
            if (getETSThread != null)
            {
                if (getETSThread.IsAlive)
                {
                    if (!getETSThread.Join(2000))
                    {
                        getETSThread.Abort();
                    }
                }
            }
            progTimer.Enabled = false;

            OnUpdateStatus("ETS retrieval canceled by user");
        }

        #region EventHandlers

        public void OnThreadFinished()
        {
            OnThreadFinished(ThreadFinishedEvent);
        }
        /// <summary>
        /// Raises ThreadFinishedEvent only when at least one handler is subscribed. StartDownload
        /// subscribes ThreadFinished, which stops the timer.
        /// </summary>
        private void OnThreadFinished(EventHandler handler)
        {
            if (handler != null)
                ThreadFinishedEvent(this, EventArgs.Empty);
        }
        private void ThreadFinished(object sender, EventArgs e)
        {
            progTimer.Stop();
            OnUpdateProgress(100);
        }

        public void OnUpdateStatus(string status)
        {
            OnUpdateStatus(UpdateStatusEvent, status);
        }
        /// <summary>
        /// Each listener is started with BeginInvoke, so it runs on a thread-pool thread, and the
        /// caller does not wait for it. UI listeners must marshal to their own thread. The status
        /// is logged whether or not anyone listens.
        /// </summary>
        private void OnUpdateStatus(EventHandler<StatusEventArgs> handler, string status)
        {
            if (handler != null)
            {
                StatusEventArgs e = new StatusEventArgs(status);
                foreach (EventHandler<StatusEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, e, null, null);
            }

            log.Info(status);
        }
        public void OnUpdateProgress(int progress)
        {
            OnUpdateProgress(UpdateProgressEvent, progress);
        }
        private void OnUpdateProgress(EventHandler<ProgressEventArgs> handler, int progress)
        {
            if (handler != null)
            {
                ProgressEventArgs e = new ProgressEventArgs(progress);
                foreach (EventHandler<ProgressEventArgs> listener in handler.GetInvocationList())
                    listener.BeginInvoke(this, e, null, null);
            }
        }

        /// <summary>
        /// Replaces \ / : * ? " &lt; &gt; | in the well name with "_" and appends it as a
        /// subfolder. For example, "C:\out" with well "A/B:1" gives "C:\out\A_B_1".
        /// </summary>
        private string SetSaveDir(string dir)
        {
            string pattern = "[\\\\\\/:\\*\\?\"<>|]";
            Regex rgx = new Regex(pattern);
            string ws = rgx.Replace(Well.wellName, "_");
            return Path.Combine(dir, ws);
        }

        #endregion

        protected abstract bool DownloadEtsFiles();
    }
}
