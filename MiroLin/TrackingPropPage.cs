/*
 * Shows a tracking settings page in a management console property sheet and runs its slow load and
 * apply steps on a BackgroundWorker while a modal progress form blocks the UI. m_ThreadStatus
 * selects the work: 0 when a constructor starts the worker, 1 when OnApply starts it after the GUI
 * values are read and validated. The worker writes m_applystatus, and the completion handler reads
 * it. The handler then closes the progress form, which lets the blocked caller go on. On success
 * or on cancel, the root scope node is told to refresh its server settings.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.ComponentModel;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    public class TrackingPropPage : PropertyPage
    {
        /// <summary>
        /// Set only by the first constructor, to the same control as m_RootControl.
        /// </summary>
        public TPPrintControl2 m_TPPrintControl2 = null;
        /// <summary>
        /// Used to reach the root node through GetParentView().ScopeNode, so it must belong to a
        /// view whose scope node is a CRootNode or the casts throw.
        /// </summary>
        public TPPrintControl2 m_RootControl;
        private TrackingUserControl m_TrackingUserControl;
        private String m_Server;
        private int m_ActivePage;
        /// <summary>
        /// False until the first OnSetActive, so the activation helper runs only on the first
        /// activation.
        /// </summary>
        private bool m_FirstLaunch;

        // Members for background worker thread
        private BackgroundWorker  m_brWorker = null;
        private FormProgress  m_Progress = null;

        // 0 while loading the settings, 1 while applying them
        private int m_ThreadStatus;

        // Members for the cancel/apply dialog logic
        private bool m_applystatus;
        /// <summary>
        /// Not set by the second constructor, so it stays null there and OnSetActive skips it.
        /// </summary>
        private TabActivationHelper m_ActivationHelper;


        /// <summary>
        /// Runs the load phase (status 0) before returning: ShowDialog blocks the constructor until
        /// the completion handler closes the progress form. This constructor does not assign
        /// Control.
        /// </summary>
        public TrackingPropPage(TPPrintControl2 PrintControl, String server, TabActivationHelper activationHelper, int ActivePage)
        {

            m_TPPrintControl2 = PrintControl;
            m_RootControl = PrintControl;
            m_Server = server;
            m_ActivePage = ActivePage;
            m_FirstLaunch = false;
            m_ActivationHelper = activationHelper;

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::TrackingPropPage");

            Title = LocalizedResources.GetString("GROUP_Tracking");

            m_ThreadStatus = 0;
            InitBackgroundWorker();

            InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_TrackingSettings"));

            m_brWorker.RunWorkerAsync();

            m_Progress.ShowDialog();
        }

		/// <summary>
		/// Creates and docks the TrackingUserControl before the worker starts, so a control exists
		/// for OnInitialize and for the apply phase.
		/// </summary>
		public TrackingPropPage(string server, TPPrintControl2 PrintControl)
		{
            m_RootControl = PrintControl;
            m_Server = server;

            Control = new TrackingUserControl(this, server);

            Control.Dock = System.Windows.Forms.DockStyle.Fill;

            Title = LocalizedResources.GetString("GROUP_Tracking");

            m_ThreadStatus = 0;
            InitBackgroundWorker();

            InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_TrackingSettings"));

            m_brWorker.RunWorkerAsync();

            m_Progress.ShowDialog();
        }

        /// <summary>
        /// Refreshes the root node's server settings after a cancel, even when nothing was applied.
        /// </summary>
        protected override void OnCancel()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnCancel");

            //
            // refresh settings at dotprint root node
            //
            CRootNode rootNode = (CRootNode) m_RootControl.GetParentView().ScopeNode;
            rootNode.TriggerRefreshServerSettings(0);
        }

        protected override void OnSetActive()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnSetActive");

            if (!m_FirstLaunch)
            {
                m_ActivationHelper?.ApplyActivePropertyPage(ParentSheet, m_ActivePage);
            }
            if (!m_FirstLaunch)
            {
                m_FirstLaunch = true;
            }
        }

        protected override void OnInitialize()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnInitialize");

            base.OnInitialize();

            // A null Control casts to null, so a page made without a control skips the
            // post-construction check.
            TrackingUserControl trackingControl = (TrackingUserControl) Control;

            if (trackingControl != null)
            {
                trackingControl.CheckAfterConstructorCall();
            }
		}

		protected override bool OnApply()
		{
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnApply");        

            TrackingUserControl trackingControl = (TrackingUserControl) Control;

            // A clean page writes nothing and only asks the root node to refresh.
            if (Dirty)
            {
                //
                // read gui values for storage in TrackingConfigurationData structure
                //
                if (!trackingControl.ReadGUIValues())
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "Tracking GUI values could not be read");
                    return false;
                }

                if (!trackingControl.ValidateConnectionSettings())
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "Connection string not valid");
                    return false;
                }

                // Each apply builds a fresh worker and progress form, because a BackgroundWorker
                // cannot be started again while it is busy. Fresh objects also keep their event
                // handlers from being attached twice.
                m_ThreadStatus = 1;
                InitBackgroundWorker();

                InitProgressForm(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_SetTrackingSettings"));

                m_brWorker.RunWorkerAsync();
                try
                {
                    // Blocks until the completion handler closes the dialog. Any exception from
                    // the dialog is discarded.
                    m_Progress.ShowDialog();
                }
                catch (Exception)
                {
                }
                // A failed or cancelled apply keeps the sheet open with the user's input.
                return m_applystatus;
            }
            else
            {
                //
                // refresh settings at dotprint root node
                //
                CRootNode rootNode = (CRootNode) m_RootControl.GetParentView().ScopeNode;
                rootNode.TriggerRefreshServerSettings(0);
            }

            return true;
        }

		/// <summary>
		/// Stores the apply result in m_applystatus, which the worker also writes.
		/// </summary>
		protected override bool OnOK()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnOK");        

            return m_applystatus = OnApply();
		}

		protected override bool QueryCancel()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::QueryCancel");        

			// Always allows the sheet to be cancelled; the refresh happens in OnCancel.
			return true;
		}
        protected override void OnDestroy()
        {
        }
        /// <summary>
        /// Drops the old reference and attaches all three handlers to a new worker. Cancellation
        /// support is needed for the progress form's Cancel button.
        /// </summary>
        protected void InitBackgroundWorker()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::InitBackgroundWorker");   			

            m_brWorker = null;
            m_brWorker = new BackgroundWorker();
            m_brWorker.DoWork += new DoWorkEventHandler(OnBackgroundWorker_DoWork);
            m_brWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);
            m_brWorker.ProgressChanged += new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged);
            m_brWorker.WorkerReportsProgress = true;
            m_brWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on a pool thread, so the UI culture and localization are set up here again. If the
        /// resource initialization fails, the thrown exception reaches the completion handler
        /// through e.Error.
        /// </summary>
        protected void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnBackgroundWorker_DoWork");        

            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }
            // Reset so that an apply cancelled or failed before Apply returns reads as
            // unsuccessful.
            m_applystatus = false;

            switch (m_ThreadStatus)
            {
                // In the load phase the only work is the cancellation check.
                case 0:
                    if (m_brWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Background worker canceled");
                        return;
                    }
                    break;
                case 1:
                    //
                    // call Apply routine
                    //
					TrackingUserControl trackingControl = (TrackingUserControl) Control;

                    // Apply runs to completion before cancellation is checked. A cancel pressed
                    // during it sets e.Cancel afterwards, but the settings may already have been
                    // written.
                    m_applystatus = trackingControl.Apply();
		
		            if (m_brWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Background worker canceled");
                        return;
                    }
                    if (m_applystatus)
                    {
                        //
                        // refresh settings at dotprint root node
                        //
                        CRootNode rootNode = (CRootNode) m_RootControl.GetParentView().ScopeNode;
                        // The worker refreshes with argument 2; the completion handler later
                        // refreshes again with 0 if not cancelled.
                        rootNode.TriggerRefreshServerSettings(2);

		                if (m_brWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Background worker canceled");
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread because ShowDialog keeps pumping messages for the thread that
        /// called RunWorkerAsync. It must set DialogResult in every case, or the modal dialog and
        /// its caller stay blocked.
        /// </summary>
        protected void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnBackgroundWorker_RunWorkerCompleted");        

            m_Progress.Hide();

            switch (m_ThreadStatus)
            {
                case 0:
                    if (e.Cancelled)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Init tracking property pages was cancelled");
                    }
                    break;
                case 1:
                    if (!e.Cancelled)
                    {
                        if (m_applystatus)
                        {
                            //
                            // refresh settings at dotprint root node
                            //
                            CRootNode rootNode = (CRootNode) m_RootControl.GetParentView().ScopeNode;
                            rootNode.TriggerRefreshServerSettings(0);
                        }
                    }
                    else
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "Applying tracking settings was cancelled");
                    }
		
		            // Checked whether or not the run was cancelled, so a cancelled or failed apply
		            // shows the control's error text in a box owned by the sheet.
		            if (!m_applystatus)
                    {
                        Microsoft.ManagementConsole.Advanced.MessageBoxParameters msg = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
                        msg.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                        msg.Buttons = MessageBoxButtons.OK;
                        msg.Icon = MessageBoxIcon.None;
                        TrackingUserControl trackingControl = (TrackingUserControl) Control;
                        msg.Text = trackingControl.GetErrorMessage();
                        ParentSheet.ShowDialog(msg);						
                    }
                    break;
            }
            // Setting DialogResult on the modal form closes it and returns control to ShowDialog
            // in the constructor or OnApply.
            m_Progress.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Expects UserState to be a two-string array from ReportProgressToGUI. The first element
        /// is a numeric command, and Int32.Parse throws if it is not a number. For example, ("0",
        /// "Reading") sets the form caption to "Reading"; any other number is ignored.
        /// </summary>
        protected void OnBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnBackgroundWorker_ProgressChanged");        

            if (m_Progress != null)
            {
                //
                // evaluate command from background task
                //
                String[] resultset = (String[])e.UserState;

                // A null or empty command is logged and nothing else changes.
                if (String.IsNullOrEmpty(resultset[0]))
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "No progess change command received");
                }
                else
                {
                    switch (Int32.Parse(resultset[0]))
                    {
                        case 0: m_Progress.Text = resultset[1];
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the field into a local first, because InitBackgroundWorker may replace it.
        /// CancelAsync only sets CancellationPending; the worker stops at its next check.
        /// </summary>
        protected void OnFormProgress_CancelButtonPressedEvent(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::OnFormProgress_CancelButtonPressedEvent");        

            BackgroundWorker brWorker = m_brWorker;
            if (brWorker != null)
            {
                brWorker.CancelAsync();
            }
        }

        /// <summary>
        /// The title argument becomes TitleText, while the caption starts as the localized "please
        /// wait" text. A marquee bar is used because no percentage is reported.
        /// </summary>
        protected void InitProgressForm(string text, string titletext)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::InitProgressForm");        

            m_Progress = null;
            m_Progress = new FormProgress();
            m_Progress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait"); 
            m_Progress.MessageText = "";
            m_Progress.TitleText = titletext;
            m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
            // Wires this form's Cancel button to the current worker through
            // OnFormProgress_CancelButtonPressedEvent.
            m_Progress.CancelButtonPressedEvent += new EventHandler(OnFormProgress_CancelButtonPressedEvent);
        }

        /// <summary>
        /// Packs a command and a caption for OnBackgroundWorker_ProgressChanged. The percentage
        /// passed is always 0, and the worker must be running with WorkerReportsProgress set, as
        /// InitBackgroundWorker does.
        /// </summary>
        protected void ReportProgressToGUI(String command, String title)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TrackingPropPage::ReportProgressToGUI");        

            String[] resultset = new String[2];

            resultset[0] = command;
            resultset[1] = title;

            m_brWorker.ReportProgress(0, resultset);
        }
    }
}
