using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;


namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Asynchronous job control
	/// 
	/// Give every task which should run in background to a new instance of JobHandler
	/// </summary>
	public class JobHandler :IDisposable
	{
        #region private member

        // list for administering tasks
        IList<BackgroundTask> m_Tasks = new List<BackgroundTask>();

        // signal that task has to abort
        bool m_CancellationPending;

        /// <summary>
        /// Set only by Dispose. The poll loop in BackgroundGUI_DoWork checks it about every 100 ms
        /// and leaves when it is true.
        /// </summary>
        bool m_GUIStopped = false;

        // used for progress dialogue
        BackgroundWorker m_GUIWait = new BackgroundWorker();

        // the progress dialogue
        FormProgress m_Progress = null;
        object m_ProgrOwner = null;

        /// <summary>
        /// Static, so every instance shares one title, and each constructor overwrites it with the
        /// localized "please wait" text.
        /// </summary>
        static string m_ProgrTitle;

        #endregion


		#region initialization and cleanup

		public JobHandler(DoWorkEventHandler doWork, ProgressChangedEventHandler progressChange, RunWorkerCompletedEventHandler workerCompleted)
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 29, "Entering JobHandler::JobHandler", new object[0]);

			// Null handlers are allowed, because every place that raises these events checks for
			// null first.
			this.DoWork += doWork;
			this.ProgressChanged += progressChange;
			this.RunWorkerCompleted += workerCompleted;

            // set progress dialog
            m_ProgrTitle = LocalizedResources.GetString("PROGRESS_PleaseWait");

			// create dummy background worker to show progress
			// about 0.1s after task started
            m_GUIWait.DoWork += new DoWorkEventHandler(this.BackgroundGUI_DoWork);
            m_GUIWait.WorkerSupportsCancellation = true;
            // The poller starts with the instance and keeps running until Dispose, even while the
            // queue is empty.
            m_GUIWait.RunWorkerAsync();
		}

		protected virtual void Dispose(bool disposing)
        {
            // Only stops the "please wait" poller. Task workers that have already started keep
            // running and still raise their events.
            if (disposing)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 46, "Entering JobHandler::~JobHandler", new object[0]);

                m_GUIStopped = true;
                //Stop the "Please wait ..." background worker
                m_GUIWait.CancelAsync();
            }
        }

        #endregion

        #region public functions
 
        /// <summary>
        /// Add a task to the handler queue.
        ///
        /// This function may be invoked thread safe at any time. So is it also possible to cancel
        /// or add new tasks during the runtime of one JobHandler instance.
        /// </summary>
        /// <param name="task">A element from the BACKGROUND_WORKER_TASKS enumeration to access handlers in the caller.</param>
        /// <param name="captionResName">The resource identifier for the caption of this task which will be displayed at the progress window.</param>
        /// <param name="autoRun">If true, the task (and every other task that was added before) will be executed asynchronously.</param>
        public void AddTask(BACKGROUND_WORKER_TASKS task, string captionResName, bool autoRun)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 70, "Entering JobHandler::AddTask", new object[0]);

            //Add a background task
           lock (m_Tasks)
            {
                // The caption resource is resolved when the task is queued, not when it runs.
                m_Tasks.Add(new BackgroundTask(LocalizedResources.GetString(captionResName), task));
            }

            // With autoRun false, the task waits until Start is called. Once started, it runs
            // together with any other unclaimed tasks.
            if (autoRun)
            {
                //Start task
                Start();
            }
        }


        /// <summary>
        /// Starts an asynchronous actions.
        ///
        /// This function may be invoked thread safe at any time.
        /// </summary>
        public void Start()
        {
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 92, "Entering JobHandler::Start", new object[0]);

            //Start the task
            NeedNewWorker().RunWorkerAsync(this);
        } 

        /// <summary>
        /// Report a progress state that DoWork should promote.
        ///
        /// This function may be invoked thread safe at any time.
        /// </summary>
        /// <param name="percentProgress">Progress in percent (0 to 100).</param>
        /// <param name="userState">Current progress state.</param>
        public void ReportProgress(int percentProgress, object userState)
        {
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 101, "Entering JobHandler::ReportProgress", new object[0]);

            // Calls the ProgressChanged subscribers directly on the caller's thread, with this
            // JobHandler as sender instead of a BackgroundWorker.
            BackgroundHndlr_ProgressChanged(this, new ProgressChangedEventArgs(percentProgress, userState));
        }


        #endregion




        #region public delegate

        /// <summary>
        /// Handles the DoWork event to run a task in background.
        ///
        /// The sender argument refers to object that raised the event
        /// and must be cast to BackgroundWorker to check CancellationPending or
        /// report the progress.
        /// 
        /// The e-argument (DoWorkEventArgs) carries more infos about the task.
        /// You can find a set of infos as a BackgroundTask in e.Argument.
        /// 
        /// The event handler is raised for all tasks in queue, further checking
        /// which task has to run is not necessary.
        /// </summary>
        public event DoWorkEventHandler DoWork;

        /// <summary>
        /// Provides a handler for promoting detailled progress informations to the form.
        /// 
        /// The sender argument refers to the BackgroundWorker which calls the background task.
        /// 
        /// The e-argument (ProgressChangedEventArgs) is filled at the background task for
        /// what happens and at which percentage progress of the overall task.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Provides a handler for informations about completion of an asynchrounous task.
        /// 
        /// The sender argument sohn't be used in greater detail, because different tasks could be
        /// started separately. Each of these has its own sender, so the context is given by
        /// back reference to the BackgroundTask.
        /// 
        /// The e-argument (RunWorkerCompletedEventArgs) has a UserState which refers
        /// to the relative BackgroundTask.
        /// </summary>
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        /// <summary>
        /// Check that something is already finished.
        ///
        /// This function may be invoked thread safe at any time.
        /// </summary>
        public bool IsBusy
        {
            get { return false; }
                       
        }

        /// <summary>
        /// Owner for progress form
        /// </summary>
        public object Owner
        {
            get { return m_ProgrOwner; }
            set { m_ProgrOwner = value; }
        }

        /// <summary>
        /// Indicates that the background task should cancel work.
        ///
        /// For the async delegates, this is only possible to read or write
        /// in the underlying background task.
        /// </summary>
        public bool CancellationPending
        {
            get { return m_CancellationPending; }
            set { m_CancellationPending = value; }
        }

        #endregion



        #region private Helper functions

        /// <summary>
        /// Cancellation is enabled so that the dialog's cancel button can call CancelAsync on the
        /// worker, and progress so that DoWork can report it through the worker.
        /// </summary>
        BackgroundWorker NeedNewWorker()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 110, "Entering JobHandler::NeedNewWorker", new object[0]);

            BackgroundWorker newWorker = new BackgroundWorker();
            newWorker.DoWork += new DoWorkEventHandler(BackgroundHndlr_DoWork);
            newWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundHndlr_ProgressChanged);
            newWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundHndlr_RunWorkerCompleted);
            newWorker.WorkerSupportsCancellation = true;
            newWorker.WorkerReportsProgress = true;
            return newWorker;
        }

        /// <summary>
        /// Copy under the list's own lock, so enumerating the copy cannot fail when the original
        /// changes.
        /// </summary>
        IList<BackgroundTask> ThreadSafeClone(IList<BackgroundTask> instance)
        {
            lock (instance)
            {
                return new List<BackgroundTask>(instance);
            }
        }

        #endregion

        #region private eventhandler functions

        void BackgroundHndlr_DoWork(Object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 145, "Entering JobHandler::BackgroundHndlr_DoWork", new object[0]);

            // Work from a snapshot so that AddTask and the completion handler can change m_Tasks
            // while this loop runs. The task objects themselves are shared, so the claim below is
            // visible in m_Tasks.
            IList<BackgroundTask> tasksToBeDone = ThreadSafeClone(m_Tasks);
            foreach (BackgroundTask task in tasksToBeDone)
            {
                // Check and claim under the list's lock, so two workers cannot claim one task.
                lock (m_Tasks)
                {
                    //Skip tasks which are already handled
                    if (task.AlreadyHandledBy != null)
                    {
                        // Another worker already claimed this task, so calling Start several times
                        // splits the queue instead of running a task twice.
                        continue;
                    }

                    // This mark is how the completion handler finds its own tasks and how the cancel
                    // button reaches this worker.
                    task.AlreadyHandledBy = (BackgroundWorker)sender;
                }

                DoWorkEventHandler doWork = DoWork;
                if (doWork != null)
                {
                    // The tasks of one worker run one after another on its thread. If a handler
                    // throws, the loop stops, and later tasks stay unclaimed in m_Tasks until
                    // another Start picks them up.
                    doWork(sender, new DoWorkEventArgs(task));
                }
            }
        }

        void BackgroundHndlr_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 163, "Entering JobHandler::BackgroundHndlr_ProgressChanged", new object[0]);
                      
            ProgressChangedEventHandler progressChanged = ProgressChanged;
            if (progressChanged != null)
            {
                progressChanged(sender, e);
            }
        }

        void BackgroundHndlr_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 172, "Entering JobHandler::BackgroundHndlr_RunWorkerCompleted", new object[0]);
            
            IList<BackgroundTask> tasksToBeDone = ThreadSafeClone(m_Tasks);
            // The tasks leave the queue before their handlers run, so a message box a handler
            // shows is not covered by the "please wait" dialog.
            lock (m_Tasks)
            {
                //Remove tasks which were completed (normally 1...n) and may be another task by another BackgroundWorker...
                for (int i = m_Tasks.Count - 1; i >= 0; i--)
                {
                    if (m_Tasks[i].AlreadyHandledBy == sender)
                    {
                        m_Tasks.RemoveAt(i);
                    }
                }
                // ... and forget user cancellation
                m_CancellationPending = false;
            }
            foreach (BackgroundTask task in tasksToBeDone)
            {
                //Continue, if task isn't handled by this background worker
                if (task.AlreadyHandledBy != sender)
                {
                    continue;
                }
                RunWorkerCompletedEventHandler runWorkerCompleted = RunWorkerCompleted;
                if (runWorkerCompleted != null)
                {
                    // Raised once per task this worker claimed. Every task gets the worker's
                    // single Error and Cancelled values, so one failure is reported for the whole
                    // batch.
                    runWorkerCompleted(sender, new RunWorkerCompletedEventArgs(task, e.Error, e.Cancelled));
                }
            }

        }

        void BackgroundGUI_DoWork(Object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 210, "Entering JobHandler::BackgroundGUI_DoWork", new object[0]);
            
            // check every 0.1 sec for GUI response
            while (!m_GUIStopped)
            {
                // Sleeping before the first check means a task that is added and finished within
                // about 0.1 s never brings up the dialog.
                Thread.Sleep(100);

                // check whether there should be progress bar
                IList<BackgroundTask> tasksToBeDone = ThreadSafeClone(m_Tasks);
                // The dialog follows the queue, not running workers, so tasks added with autoRun
                // false and never started still keep it open.
                if (tasksToBeDone.Count > 0)
                {
                    // get last waiting task
                    BackgroundTask lastTask = tasksToBeDone[tasksToBeDone.Count - 1];
                    lock (m_GUIWait)
                    {
                        try
                        {
                            // this variable indicates whether a new progress form has to be created and shown
                            bool newProgrInitializationRequired = (m_Progress == null);

                            // create progress form
                            if (newProgrInitializationRequired)
                            {
                                InitializeProgressForm();
                            }
                            // set caption to last waiting task
                            m_Progress.TitleText = lastTask.Caption;

                            // show a new progress form if it was just created and doesn't show yet
                            if (newProgrInitializationRequired && !m_Progress.Visible)
                            {

                                object owner = m_ProgrOwner;

                                // if owner can invoke, let it show the progress dialog
                                if (owner is ISynchronizeInvoke)
                                {
                                    ((ISynchronizeInvoke)owner).BeginInvoke(new ParameterizedThreadStart(this.ShowProgressDialog), new object[] { m_Progress });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "JobHandler.cpp", 245, "Exception occured in JobHandler: " + ex.ToString(), new object[0]);
                        }
                    }
                }
                else
                {
                    // kill the progress form
                    if (m_Progress != null)
                    {
                        // Clearing m_Progress makes the next queued task create a new form.
                        CloseProgressForm();
                    }
                }

            } // end while

            // A dialog still open when the poller stops is closed with it.
            if (m_Progress != null)
            {
                CloseProgressForm();
            }

            // prevent that JobHandler will be dis-(?)-posed
            GC.KeepAlive(this);
        }

        // called when the form's cancel button is pressed
        void OnFormProgress_CancelButtonPressedEvent(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 280, "Entering JobHandler::OnFormProgress_CancelButtonPressedEvent", new object[0]);

            // cancel all background tasks
            try
            {
                lock (m_Tasks)
                {
                    // Only tasks already claimed have a worker to cancel. Unclaimed tasks see the
                    // request only through CancellationPending.
                    foreach (BackgroundTask task in m_Tasks)
                    {
                        BackgroundWorker worker = task.AlreadyHandledBy;
                        if (worker != null)
                        {
                            worker.CancelAsync();
                        }
                    }
                    // reflect cancellation only
                    m_CancellationPending = true;
                }
            }
            catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "JobHandler.cpp", 298, "Error occured while canceling a background progress: {0}", new object[] { ex.ToString() });
            }

            // prevent that JobHandler will be dis-(?)-posed
            GC.KeepAlive(this);
        }

        #endregion

        #region private helper functions

        void InitializeProgressForm()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 56, "Entering JobHandler::InitializeProgressForm", new object[0]);

            m_Progress = new FormProgress();
            m_Progress.Text = m_ProgrTitle;
            m_Progress.MessageText = "";
            // Marquee style, because the dialog has no overall percentage to show.
            m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
            m_Progress.CancelButtonPressedEvent += new EventHandler(this.OnFormProgress_CancelButtonPressedEvent);
        }

        

        void ShowProgressDialog(Object args)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "JobHandler.cpp", 264, "Entering JobHandler::ShowProgressDialog", new object[0]);

            try
            {
                // Blocks the owner's invoke callback until the poller sets DialogResult after the
                // queue empties, or until the form closes itself.
                // A form the poller has closed before it got here is not shown any more.
                if (args == m_Progress)
                {
                    ((FormProgress)args).ShowDialog();
                }
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "JobHandler.cpp", 272, "Exception occured while invoking m_Progress->ShowDialog(): " + e.ToString(), new object[0]);
            }
        }

        /// <summary>
        /// The close goes the way the show went: to the owner's thread, after the ShowProgressDialog
        /// call handed there before it, so it cannot fall before ShowDialog and be lost. Without an
        /// owner that can take it, nothing was shown there, and the form is closed here.
        /// </summary>
        void CloseProgressForm()
        {
            FormProgress progress = m_Progress;
            m_Progress = null;
            object owner = m_ProgrOwner;
            if (owner is ISynchronizeInvoke)
            {
                ((ISynchronizeInvoke)owner).BeginInvoke(new ParameterizedThreadStart(this.CloseProgressDialog), new object[] { progress });
            }
            else
            {
                CloseProgressDialog(progress);
            }
        }

        void CloseProgressDialog(Object args)
        {
            // Setting DialogResult ends the modal ShowDialog call.
            ((FormProgress)args).DialogResult = DialogResult.OK;
        }

        #endregion 

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
