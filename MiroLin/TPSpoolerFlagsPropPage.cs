/*
 * Shows the spooler flags page of the server settings and writes its flags on a background worker
 * while a modal progress dialog blocks the console's thread. Each run builds a new worker and
 * dialog and sets m_ThreadStatus to choose the job. It starts the worker and then shows the
 * dialog. The completion handler closes the dialog by setting its DialogResult, which lets
 * ShowDialog return. Job 0 only prepares localization on the worker thread. Job 1 writes the flags
 * held by the control and then asks the root scope node to refresh its server settings.
 */
using Microsoft.ManagementConsole;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using DalroTo.Common;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;
using DalroTo.DotPrint.MiroLin;
//----------------------------------------------------------------------------

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// The page keeps one worker and one progress dialog in fields and replaces both on every run,
    /// so only one job should run at a time.
    /// </summary>
    public class TPSpoolerFlagsPropPage : Microsoft.ManagementConsole.PropertyPage
    {
        public TPPrintControl2 m_TPPrintControl2 = null;
        public TPPrintControl2 m_RootControl = null;
        private TPSpoolerFlagsControl m_TPSpoolerFlagsControl = null;
        string m_Server = null;

        // which property page should be displayed initially
        int m_ActivePage;
        bool m_FirstLaunch = false;
        // Object responsible for the background activitie
        BackgroundWorker m_brWorker = null;
        // The progress form
        FormProgress m_Progress = null;
        // What the Backgroundworker should do
        // 0=Nothing, 1=Write Spooler Flags to Printer
        int m_ThreadStatus = 0;

        TabActivationHelper m_ActivationHelper = null;


        //----------------------------------------------------------------------------
        //
        // Public functions
        //
        //----------------------------------------------------------------------------

        public TPSpoolerFlagsPropPage(TPPrintControl2 PrintControl, String server, TabActivationHelper activationHelper, int ActivePage)
            : base()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 61, "Entering TPSpoolerFlagsPropPage::TPSpoolerFlagsPropPage");
            // Both fields point to the same print control; the completion handler uses
            // m_RootControl to reach the scope node.
            m_TPPrintControl2 = PrintControl;
            m_RootControl = PrintControl;
            m_Server = server;
            m_ActivePage = ActivePage;
            m_FirstLaunch = false;
            m_ActivationHelper = activationHelper;

            Title = LocalizedResources.GetString("GROUP_SpoolerFlags");

            m_ThreadStatus = 0;
            InitBackgroundWorker();

            InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"),
                             LocalizedResources.GetString("PROGRESS_PrinterSpooler"));

            // The worker starts before the dialog is shown. ShowDialog blocks this constructor
            // until the completion handler sets DialogResult, and the form is disposed only after
            // it has closed.
            m_brWorker.RunWorkerAsync();
            m_Progress.ShowDialog();
            m_Progress.Dispose();
        }
        //
        // .ctor for Pin Node
        //
        public TPSpoolerFlagsPropPage(String server, TPPrintControl2 rootControl)
            : base()
        {
            m_RootControl = rootControl;
            m_Server = server;

            // Only this constructor gives the page a control; OnInitialize and the write job both
            // cast Control to TPSpoolerFlagsControl.
            Control = new TPSpoolerFlagsControl(this, server);
            Control.Dock = DockStyle.Fill;

            Title = LocalizedResources.GetString("GROUP_SpoolerFlags");

            m_ThreadStatus = 0;
            InitBackgroundWorker();
            InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"),
                             LocalizedResources.GetString("PROGRESS_PrinterSpooler"));
            // The dialog is not shown here, so the constructor returns while job 0 runs; the
            // completion handler still sets DialogResult on the form.
            m_brWorker.RunWorkerAsync();
        }
        
        protected override void OnCancel()
        {
        }
        
        protected override void OnSetActive()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 89, "Entering TPSpoolerFlagsPropPage::OnSetActive");
            m_FirstLaunch = true;
        }

        /// <summary>
        /// Once MMC initializes the page, the control fills its check boxes.
        /// </summary>
        protected override void OnInitialize()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 77, "Entering TPSpoolerFlagsPropPage::OnInitialize");
            base.OnInitialize();

            (Control as TPSpoolerFlagsControl).UpdateSpoolerFlagsCheckBoxes();
        }

        protected override bool OnApply()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 107, "Entering TPSpoolerFlagsPropPage::OnApply");
            // Writes only when the page is dirty. The result is true in every case; a failed write
            // is reported by the completion handler's message box.
            if (Dirty)
            {
                // Job 1 runs WriteSpoolerFlags on the worker thread; ShowDialog keeps Apply from
                // returning until the write and the refresh have finished.
                m_ThreadStatus = 1;
                InitBackgroundWorker();
                InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"),
                                 LocalizedResources.GetString("PROGRESS_SetPrinterSpooler"));
                m_brWorker.RunWorkerAsync();
                m_Progress.ShowDialog();
                m_Progress.Dispose();
            }
            return (true);
        }

        protected override bool OnOK()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 128, "Entering TPSpoolerFlagsPropPage::OnOK");
            // OK runs the same write as Apply.
            return (OnApply());
        }

        protected override bool QueryCancel()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 137, "Entering TPSpoolerFlagsPropPage::QueryCancel");
            // Cancel is always allowed.
            return (true);
        }

        protected override void OnDestroy()
        {
        }

        //----------------------------------------------------------------------------
        //
        // Private functions
        //
        //----------------------------------------------------------------------------
        
        protected void InitBackgroundWorker()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 173, "Entering TPSpoolerFlagsPropPage::InitBackgroundWorker");
            // A new worker per run, with the three handlers attached once to that instance.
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
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 188, "Entering TPSpoolerFlagsPropPage::OnBackgroundWorker_DoWork");
            // Culture and resources are set on the worker's own thread-pool thread, because the
            // console thread's settings don't carry over to it.
            TPLocal.SetCurrentUICulture(false);

            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                // If localization fails here, the exception goes to RunWorkerCompleted through
                // e.Error. That handler tells the user that the flags were not set.
                throw new Exception("Localization failed!");
            }
            switch (m_ThreadStatus)
            {
                case 0: break;
                case 1:
                    {   // WriteSpoolerFlags
                        (Control as TPSpoolerFlagsControl).WriteSpoolerFlags();
                        // Holds the worker two more seconds after the write, so the dialog stays
                        // up and the refresh in the completion handler starts only after that
                        // pause.
                        Thread.Sleep(2000);
                        break;
                    }
                default: break;
            }
        }

        protected void OnBackgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 222, "Entering TPSpoolerFlagsPropPage::OnBackgroundWorker_RunWorkerCompleted");
            // Raised through the synchronization context of the thread that started the worker, so
            // it can show a message box and touch the scope node.
            switch (m_ThreadStatus)
            {
                case 0: break;
                case 1:
                    {
                        // Any exception from localization or WriteSpoolerFlags arrives as e.Error.
                        // The user is warned, but both refresh calls below still run. Errors in
                        // job 0 are not shown.
                        if (null != e.Error)
                        {
                            MessageBox.Show(TopMostForm.get(),
                                    LocalizedResources.GetString("STRING_SpoolerFlagsNotSet"),
                                    LocalizedResources.GetString("TITLE_ROOTNODE"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                        }
                        (m_RootControl.GetParentView().ScopeNode as CRootNode).TriggerRefreshServerSettings(1);
                        (m_RootControl.GetParentView().ScopeNode as CRootNode).TriggerRefreshServerSettings(0);
                        break;
                    }
                default: break;
            }
            // Closing the dialog here lets ShowDialog return; it happens for every job, including
            // failed ones.
            m_Progress.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Called for incremental progress reported by calls to ReportProgress.
        /// </summary>
        protected void OnBackgroundWorker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
        }

        protected void OnFormProgress_CancelButtonPressedEvent(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 249, "Entering TPSpoolerFlagsPropPage::OnFormProgress_CancelButtonPressedEvent");
            if (null != m_brWorker)
            {
                // Only asks the current worker to cancel; the dialog still closes through the
                // completion handler.
                m_brWorker.CancelAsync();
            }
        }
        
        /// <summary>
        /// Builds a new dialog for each run. The title comes from titletext, the caption is the
        /// fixed please-wait string, and the marquee bar needs no values because no progress is
        /// reported.
        /// </summary>
        protected void InitProgressForm(string text, string titletext)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSpoolerFlagsPropPage.cpp", 157, "Entering TPSpoolerFlagsPropPage::InitProgressForm");
            m_Progress = null;
            m_Progress = new FormProgress();
            m_Progress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait");
            m_Progress.MessageText = "";
            m_Progress.TitleText = titletext;
            m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
            m_Progress.CancelButtonPressedEvent += new System.EventHandler(OnFormProgress_CancelButtonPressedEvent);
        }
    }
}
