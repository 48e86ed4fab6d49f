/*
 * Runs each thin share operation on the server as a numbered job through PostWork. PostWork sets
 * m_ThreadStatus, builds a worker and a progress dialog, starts the worker and blocks in the modal
 * dialog until the completion handler closes it. Job 1 reads the status, job 2 writes the check
 * box value, job 3 applies the stored setting to the printers and job 4 applies the check box
 * value to them; job 0 only sets up localization. Input from the control is copied into
 * m_ThinShareStatus on the console's thread before the start. Results travel through
 * m_CurrentState or e.Result and reach the control in the completion handler. Users who are not
 * administrators get job 1 in place of any write.
 */
using Microsoft.ManagementConsole;
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using DalroTo.Common;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;
using DalroTo.DotPrint.MiroLin;

namespace DalroTo.DotPrint.MiroLin
{
    public class TPThinShareFlagsPropPage : Microsoft.ManagementConsole.PropertyPage
    {
        public TPPrintControl2 m_TPPrintControl2 = null;
        public TPPrintControl2 m_RootControl = null;
        private TPThinShareFlagsControl m_TPThinShareFlagsCtrl = null;
        String m_Server = null;
        bool m_IsActive = false;

        // which property page should be displayed initially
        int m_ActivePage;
        // Object responsible for the background activitie
        BackgroundWorker m_brWorker = null;
        // The progress form
        FormProgress m_Progress = null;
        // What the Backgroundworker should do
        int m_ThreadStatus = 0;
        // result of the last status request
        object m_CurrentState;
        // check-box value read on the console's thread for commands 2 and 4
        int m_ThinShareStatus;

        TabActivationHelper m_ActivationHelper = null;

        //----------------------------------------------------------------------------
        //
        // Public functions
        //
        //----------------------------------------------------------------------------

        public TPThinShareFlagsPropPage(TPPrintControl2 PrintControl, String server, TabActivationHelper activationHelper, int ActivePage)
            : base()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 61, "TPThinShareFlagsPropPage::TPThinShareFlagsPropPage");
            m_TPPrintControl2 = PrintControl;
            m_RootControl = PrintControl;
            m_Server = server;
            m_IsActive = false;
            m_ActivePage = ActivePage;
            m_ActivationHelper = activationHelper;

            Title = LocalizedResources.GetString("GROUP_ThinShare");

            // Job 0 only initializes localization on the worker, and this constructor blocks in
            // the dialog until that ends.
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_ThinShare"), 0);
        }

        //
        // .ctor for Pin Node
        //
        public TPThinShareFlagsPropPage(String server, TPPrintControl2 rootControl)
            : base()
        {
            m_RootControl = rootControl;
            m_Server = server;

            // Only this constructor sets Control. The worker and completion code need it and
            // m_RootControl.
            Control = new TPThinShareFlagsControl(this, server);
            Control.Dock = DockStyle.Fill;

            Title = LocalizedResources.GetString("GROUP_ThinShare");

            // Job 0 again; unlike the status read started by the control's Load event, it fills
            // nothing on the page.
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_ThinShare"), 0);
        }

        protected override void OnInitialize()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 73, "TPThinShareFlagsPropPage::OnInitialize");
            base.OnInitialize();
        }

        protected override bool OnApply()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 97, "TPThinShareFlagsPropPage::OnApply");
            // Writes the check box value (job 2), then re-reads the status (job 1). Each PostWork
            // blocks in its own dialog, so the read starts only after the write has ended. The
            // write runs whether or not the page is dirty.
            Async_ApplyThinShareSetting();
            (Control as TPThinShareFlagsControl).ResetStatusInfo();
            return (true);
        }

        protected override bool OnOK()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 112, "Entering TPThinShareFlagsPropPage::OnOK");
            // OK runs the same write and re-read as Apply.
            return (OnApply());
        }

        //----------------------------------------------------------------------------
        //
        // Private functions
        //
        //----------------------------------------------------------------------------
        protected void InitBackgroundWorker()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 201, "Entering TPThinShareFlagsPropPage::InitBackgroundWorker");
            // A new worker per job; PostWork disposes it once the dialog has closed.
            m_brWorker = null;
            m_brWorker = new BackgroundWorker();
            m_brWorker.DoWork += new DoWorkEventHandler(OnBackgroundWorker_DoWork);
            m_brWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);
            m_brWorker.ProgressChanged += new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged);
            m_brWorker.WorkerReportsProgress = true;    // async progress reporting
            m_brWorker.WorkerSupportsCancellation = true;   // cancelling allowed
        }

        protected void OnBackgroundWorker_DoWork(Object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 216, "Entering TPThinShareFlagsPropPage::OnBackgroundWorker_DoWork");
            // Culture and resources are set up for this thread-pool thread before any job runs. A
            // failed Initialize throws, and the exception reaches the completion handler as
            // e.Error.
            TPLocal.SetCurrentUICulture(false);
            // The control is not touched on this thread: the check-box value was read before the
            // start, and the printer count goes to the label in RunWorkerCompleted.
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }
            switch (m_ThreadStatus)
            {
                case 0: break;
                case 1:
                    {   // read statusArray
                        // The status array stays in m_CurrentState for the completion handler,
                        // which runs only after this method has returned.
                        ThinShareHelper tsHelper = new ThinShareHelper(m_Server);
                        m_CurrentState = tsHelper.GetHumanReadableThinShareSettings();
                        break;
                    }
                    // write status to RegHive
                case 2:
                    {
                        // Only administrators write. Others fall back to job 1 by switching
                        // m_ThreadStatus and calling this method again; job 1 doesn't use the null
                        // arguments. The completion handler then shows fresh status and leaves
                        // Dirty set.
                        if (m_RootControl.IsAdministrator())
                        {
                            ThinShareHelper tsHelper = new ThinShareHelper(m_Server);
                            // m_ThinShareStatus holds 0 or 1 from the check box, so the stored
                            // setting becomes 0 or 1.
                            UInt32 settings = (UInt32)m_ThinShareStatus;
                            tsHelper.SetThinShareSettings(settings);
                        }
                        else
                        {
                            m_ThreadStatus = 1;
                            OnBackgroundWorker_DoWork(null, null);
                        }
                        break;
                    }
                    // propagate thinshare to all available printers
                case 3:
                    {
                        if (m_RootControl.IsAdministrator())
                        {
                            ThinShareHelper tsHelper = new ThinShareHelper(m_Server);
                            // using registry state as value
                            bool value = tsHelper.GetThinShareSettings() != 0;
                            // Any non-zero stored value counts as on. The count returned is boxed
                            // as an int in e.Result for the label.
                            e.Result = (int)tsHelper.ApplyThinShareSettingsToPrinters(value);
                        }
                        else
                        {
                            // Same fallback as job 2. e.Result stays unset, and the completion
                            // handler takes the job 1 branch, so it never reads the missing count.
                            m_ThreadStatus = 1;
                            OnBackgroundWorker_DoWork(null, null);
                        }
                        break;
                    }
                    // propagate thinshare to all available printers with real value
                case 4:
                    {
                        if (m_RootControl.IsAdministrator())
                        {
                            ThinShareHelper tsHelper = new ThinShareHelper(m_Server);
                            // The check box value copied before the start decides here: 1 turns
                            // the setting on, 0 turns it off.
                            bool value = m_ThinShareStatus > 0;
                            e.Result = (int)tsHelper.ApplyThinShareSettingsToPrinters(value);
                        }
                        else
                        {
                            m_ThreadStatus = 1;
                            OnBackgroundWorker_DoWork(null, null);
                        }
                        break;
                    }
                default: break;
            }
        }

        protected void OnBackgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 290, "Entering TPThinShareFlagsPropPage::OnBackgroundWorker_RunWorkerCompleted");
            TPThinShareFlagsControl c = Control as TPThinShareFlagsControl;
            if (null != e.Error)
            {
                // A failed command changes nothing on the page, so a failed write leaves it dirty.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPThinSharePropPage.cpp", 292, "Background worker failed: {0}", e.Error.ToString());
                // The dialog must still be closed on error, or ShowDialog in PostWork would never
                // return.
                m_Progress.DialogResult = DialogResult.OK;
                return;
            }
            switch (m_ThreadStatus)
            {
                case 0: break;
                case 1:
                    {
                        (m_RootControl.GetParentView().ScopeNode as CRootNode).TriggerRefreshServerSettings(3);
                        // Unboxing needs exact types: index 3 must hold a boxed uint and index 4 a
                        // boxed bool, or an InvalidCastException follows. A status of 7, for
                        // example, checks the box, and reading it back gives 1.
                        c.ThinShareStatus = (int) (uint)(((object[])m_CurrentState)[3]);
                        bool supportsSystemFiltering = (bool)((object[])m_CurrentState)[4];
                        if (supportsSystemFiltering) { c.DisableSettings(); }
                        break;
                    }
                case 2:
                    {
                        (m_RootControl.GetParentView().ScopeNode as CRootNode).TriggerRefreshServerSettings(3);
                        (m_RootControl.GetParentView().ScopeNode as CRootNode).TriggerRefreshServerSettings(0);
                        // Dirty is cleared only after a write by an administrator has succeeded.
                        Dirty = false;
                        break;
                    }
                case 3:
                case 4:
                    {
                        // Both jobs leave the count in e.Result; the AppliedToPrinterCount setter
                        // writes it into the label.
                        c.AppliedToPrinterCount = (int)e.Result;
                        break;
                    }
                default: break;
            }
            // Closes the dialog after every job so PostWork can go on.
            m_Progress.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Called for incremental progress reported by calls to ReportProgress.
        /// </summary>
        protected void OnBackgroundWorker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 329, "Entering TPThinShareFlagsPropPage::OnBackgroundWorker_ProgressChanged");
        }

        protected void OnFormProgress_CancelButtonPressedEvent(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 336, "Entering TPThinShareFlagsPropPage::OnFormProgress_CancelButtonPressedEvent");
            if (null != m_brWorker)
            {
                // Only asks the current worker to cancel; the dialog still closes through the
                // completion handler.
                m_brWorker.CancelAsync();
            }
        }

        /// <summary>
        /// New dialog per job. The title comes from titletext, the caption is the fixed please-wait
        /// string, and the marquee bar needs no progress values.
        /// </summary>
        protected void InitProgressForm(string text, string titletext)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 185, "Entering TPThinShareFlagsPropPage::InitProgressForm");
            m_Progress = null;
            m_Progress = new FormProgress();
            m_Progress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait");
            m_Progress.MessageText = "";
            m_Progress.TitleText = titletext;
            m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
            m_Progress.CancelButtonPressedEvent += new System.EventHandler(OnFormProgress_CancelButtonPressedEvent);
        }
        /// <summary>
        /// Runs one job to its end. ShowDialog blocks until the completion handler sets
        /// DialogResult. An exception while showing the dialog is only logged. The form and the
        /// worker are then disposed.
        /// </summary>
        protected void PostWork(string sTitle, string sCaption, int command)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 125, "TPThinShareFlagsPropPage::PostWork");
            // The job number must be set before the worker starts, because DoWork reads it at
            // once.
            m_ThreadStatus = command;
            InitBackgroundWorker();
            InitProgressForm(sTitle, sCaption);
            m_brWorker.RunWorkerAsync();

            try
            {
                m_Progress.ShowDialog();
            }
            catch (Exception exc)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPThinSharePropPage.cpp", 137, "Exception occured while showing progress dialog: {0}", exc.ToString());
            }
            m_Progress.Dispose();
            m_brWorker.Dispose();
        }

        //   APPLY THINSHARE SETTING 
        //

        public void Async_ApplyThinShareSetting()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 145, "TPThinShareFlagsPropPage::Async_ApplyThinShareSetting");
            // The check box is read here, on the console's thread, before job 2 starts.
            m_ThinShareStatus = (Control as TPThinShareFlagsControl).ThinShareStatus;
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_SendConfig"), 2);
        }

        //   GATHER GATHER GATHER
        //   

        /// <summary>
        /// Starts a background request to get the thinshare status information  for display purposes.
        /// </summary>
        public void Async_GatherThinShareSettingStatus(bool humanReadable)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 155, "TPThinShareFlagsPropPage::Async_GatherThinShareSettingStatus");
            // Blocks until the read has ended and the check box shows the result.
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_ThinShare"), 1);
        }

        /// <summary>
        /// Starts a background request to set the thinshare value the printer spoolers.
        /// </summary>
        public void Async_ApplyThinShareSettingToPrinters(bool applyVirtualValue)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 175, "TPThinShareFlagsPropPage::Async_ApplyThinShareSettingToPrinters");
            m_ThinShareStatus = (Control as TPThinShareFlagsControl).ThinShareStatus;
            // true chooses job 4 (the check box value) and false chooses job 3 (the stored
            // setting). The check box is copied in both cases.
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_SendConfig"), applyVirtualValue ? 4 : 3);
        }

        /// <summary>
        /// Starts a background request to set the thinshare value the printer spoolers.
        /// </summary>
        public void Async_ApplyThinShareSettingToPrinters()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPThinSharePropPage.cpp", 165, "TPThinShareFlagsPropPage::Async_ApplyThinShareSettingToPrinters");
            // Job 3 uses only the stored setting, so the check box is not read.
            PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_SendConfig"), 3);
        }
    }
}
