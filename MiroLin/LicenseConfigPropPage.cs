/*
 * Shows and edits the license server address, port and management URL on an MMC property page,
 * with the reads and writes done on a BackgroundWorker. PostWork stores a command code in
 * m_ThreadStatus (0 does nothing, 1 reads the current settings, 2 writes the control's values),
 * starts a new worker and arms a one-shot timer. If the work is still running when that timer
 * fires, a modal progress dialog appears. OnBackgroundWorker_DoWork carries out the command off
 * the UI thread, leaving read results in m_CurrentSettings and write results in e.Result.
 * OnBackgroundWorker_RunWorkerCompleted applies those results to the control and sets the progress
 * dialog's result, which closes it if it is showing.
 */
using System;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.Timers;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using System.DirectoryServices.ActiveDirectory;
using System.Collections;

using System.Management;

namespace DalroTo.DotPrint.MiroLin
{
	public partial class LicenseConfigPropPage : PropertyPage
	{
		/// <summary>
		/// Source tag passed with every log entry from this page.
		/// </summary>
		private const string LogSource = "LicenseConfigPropPage.cpp";
		public TPPrintControl2 m_TPPrintControl2 = null;
		/// <summary>
		/// Set only by the second constructor; OnInitialize, Async_ApplyURL and the write
		/// completion reach the root scope node through it.
		/// </summary>
		public TPPrintControl2 m_RootControl;
		/// <summary>
		/// Cached lazily in OnCancel from Control; it stays null when the control is not a
		/// LicenseConfigControl.
		/// </summary>
		private LicenseConfigControl m_LicenseConfigCtrl = null;

		// Provider / State
		private string m_Server;
		private bool m_IsActive;
		private int m_ActivePage;

		// Transfer / Present
		private BackgroundWorker m_brWorker;
		private FormProgress m_Progress;
		private Thread m_ProgressThread;
		/// <summary>
		/// Command code for the current run: 0 does nothing, 1 reads, 2 writes. It is set on the UI
		/// thread before RunWorkerAsync and read by both the DoWork and completion handlers.
		/// </summary>
		private int m_ThreadStatus;
		/// <summary>
		/// Settings from the last read (command 1), written on the worker thread and read after
		/// completion; a failed write restores the control's address and port from it.
		/// </summary>
		private LicenseServerAddress m_CurrentSettings;

		private TabActivationHelper m_ActivationHelper;


		/// <summary>
		/// Uses a plain Control, so the command-0 run started here reads nothing from it and on
		/// completion only clears Dirty.
		/// </summary>
		public LicenseConfigPropPage(TPPrintControl2 PrintControl, String server, TabActivationHelper activationHelper, int ActivePage) : base()
		{
			m_TPPrintControl2 = PrintControl;
			m_Server = server;
			m_IsActive = false;
			m_ActivePage = ActivePage;
			m_ActivationHelper = activationHelper;


			base.Control = new Control();
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::LicenseConfigPropPage");
			Title = LocalizedResources.GetString("GROUP_LicenseSettings");
			PostWork(LocalizedResources.GetString("HEADER_ServerSettings"), LocalizedResources.GetString("PROGRESS_LicenseSettings"), 0);
		}


		/// <summary>
		/// Builds the editable page; DockStyle.Fill makes the LicenseConfigControl fill the page.
		/// </summary>
		public LicenseConfigPropPage(string server, TPPrintControl2 rootControl) : base()
		{
			m_RootControl = rootControl;
			m_Server = server;
			base.Control = new LicenseConfigControl(this, server);
			base.Control.Dock = DockStyle.Fill;
			Title = LocalizedResources.GetString("GROUP_LicenseSettings");
		}


		protected override void OnInitialize()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::OnInitialize");
			base.OnInitialize();

			try
			{
				// Opens the sheet on the page index stored in the root scope node, reached through
				// the parent view of m_RootControl; any failure is only logged.
				ParentSheet.SetActivePage(((CRootNode)(((Microsoft.ManagementConsole.View)m_RootControl.GetParentView()).ScopeNode)).ActivePage);
			}
			catch (Exception ex)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, LogSource, "An Exception occurred! Unable to set active property page. Message: " + ex.Message + "\r\n" + ex.StackTrace);
			}

			Dirty = false;
		}

		protected override void OnSetActive()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::OnSetActive");
		}

		protected override bool OnApply()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::OnApply");
			try
			{
				// Async_ApplyURL only starts the work, so a true return does not mean the write
				// succeeded; the completion handler reports the outcome later.
				Async_ApplyURL();
			}
			catch (FormatException ex)
			{
				MessageBoxParameters ps = new MessageBoxParameters();
				ps.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
				ps.Buttons = MessageBoxButtons.OK;
				ps.Icon = MessageBoxIcon.Warning;
				// The FormatException's message is looked up as a resource key, so the warning is
				// shown localized.
				ps.Text = LocalizedResources.GetString(ex.Message);
				ParentSheet.ShowDialog(ps);
				// Returning false tells the sheet that the apply failed.
				return false;
			}

			return true;
		}

		protected override bool OnOK()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnOK");
			// OK goes through the same validation and write as Apply.
			return OnApply();
		}

		protected override void OnCancel()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnCancel");
			if (m_LicenseConfigCtrl == null)
			{
				m_LicenseConfigCtrl = Control as LicenseConfigControl;
			}
			if (m_LicenseConfigCtrl != null)
			{
				m_LicenseConfigCtrl.LeaveComponent();
			}
		}

		// Background thread handling
		protected void InitBackgroundWorker()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::InitBackgroundWorker");

			m_brWorker = null;
			m_brWorker = new System.ComponentModel.BackgroundWorker();

			// register callback events
			m_brWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(OnBackgroundWorker_DoWork);
			m_brWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);
			m_brWorker.ProgressChanged += new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged);

			// set flags
			m_brWorker.WorkerReportsProgress = true; // allow progress
			m_brWorker.WorkerSupportsCancellation = true; // allow cancel
		}

		// here comes the data requests
		protected void OnBackgroundWorker_DoWork(Object sender, DoWorkEventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnBackgroundWorker_DoWork");

			object[] callargs = null;
			// Anything other than an object array leaves callargs null; command 2 then skips the
			// write but still reports the helper's status.
			if (e.Argument is object[])
			{
				callargs = (object[])e.Argument;
			}

			// Localization needs to be set for each accessing Thread
			TPLocal.SetCurrentUICulture(false);
			// A failure throws, and the exception reaches the completion handler as e.Error.
			if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
			{
				throw new Exception("Localization failed!");
			}

			// do the right action
			switch (m_ThreadStatus)
			{
				case 0: // invalid

					break;

				case 1: // gather license status

					// The read result goes into m_CurrentSettings rather than e.Result, so the
					// completion handler reads the field.
					LicenseServerHelper utp1 = new LicenseServerHelper(m_Server);
					m_CurrentSettings = utp1.GetLicenseServerAddress();
					break;

				case 2: // send to server

					LicenseServerHelper utp2 = new LicenseServerHelper(m_Server);
					
					LicenseConfigControl dd = (LicenseConfigControl)Control;

					if (callargs != null && callargs.Length >= 3)
					{
						// The casts need a boxed string, ushort and string in that order, as
						// PostWork packs them; a port boxed as any other type throws
						// InvalidCastException here.
						utp2.SetLicenseServerAddress((string)callargs[0], (ushort)callargs[1], (string)callargs[2]);
					}
					Hashtable retCode = new Hashtable();
					// The completion handler casts these two entries back to bool and
					// ManagementStatus.
					retCode.Add("success", utp2.IsSuccess());
					retCode.Add("errorCode", utp2.getErrorCode());
					e.Result = retCode;
					break;
			}

			// keep this object alive until the work is done
			System.GC.KeepAlive(this);
		}

		// Main thread accesses the .Result property of the event argument's. 
		// object (RunWorkerCompletedEventArgs). This puts the burden of marshaling 
		// the call back to the main window's thread on the framework instead of the designer.
		protected void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnBackgroundWorker_RunWorkerCompleted");
			
			// Stops the one-shot timer, so a run that ends within the interval never shows the
			// progress dialog.
			m_Timer.Enabled = false;
			
			// Only case 2 sets e.Result, so for cases 0 and 1 retCode is null and the failure
			// handling is skipped. e.Result throws when the work threw, so it is not read then.
			Hashtable retCode = e.Error == null ? (Hashtable)e.Result : null;
			if (retCode != null)
			{
				if(retCode.ContainsKey("success")){

					bool success = (bool)retCode["success"];

					if (!success)
					{
						if (Control != null)
						{
							LicenseConfigControl lccd = (LicenseConfigControl)Control;
							// Reverts the shown address and port to the last read settings; the
							// URL stays as typed.
							lccd.ServerAddress = m_CurrentSettings.address;
							lccd.ServerPort = m_CurrentSettings.port;
						}

						// Sets the progress result before the warning is shown; the last line of
						// this handler sets it again.
						m_Progress.DialogResult = DialogResult.OK;
						// A temporary topmost form owns the message box so the warning appears
						// above other windows; it is disposed once the box closes.
						Form f = new Form();
						f.TopMost = true;

						// Only Failed and ReadOnly produce a message; any other failing code shows
						// nothing.
						ManagementStatus errorCode = (ManagementStatus)retCode["errorCode"];
						if(errorCode == ManagementStatus.Failed){
							MessageBox.Show(f, LocalizedResources.GetString("MESSAGE_LicenseServerNameInvalid"), LocalizedResources.GetString("STRING_Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}else if(errorCode == ManagementStatus.ReadOnly){
							MessageBox.Show(f, LocalizedResources.GetString("MESSAGE_LicenseServerNameReadOnly"), LocalizedResources.GetString("STRING_Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);						
						}
						f.Dispose();

					}
				}
			}
			

			switch (m_ThreadStatus)
			{
				case 0: // invalid

					Dirty = false;
					break;

				case 1: // gather license status

					try
					{
						LicenseConfigControl lccd = (LicenseConfigControl)Control;
						lccd.ServerAddress = m_CurrentSettings.address;
						lccd.ServerPort = m_CurrentSettings.port;
						lccd.ServerManagementURL = m_CurrentSettings.mngntUrl;

						// Each read-only flag disables its own field and shows the notice, so
						// ShowGpoInfo can run up to three times.
						if (m_CurrentSettings.addressIsReadOnly)
						{
							lccd.DisableAddressField();
							lccd.ShowGpoInfo();
						}
						if (m_CurrentSettings.portIsReadOnly)
						{
							lccd.DisablePortField();
							lccd.ShowGpoInfo();
						}

						if (m_CurrentSettings.mngntUrlIsReadOnly)
						{
							lccd.DisableUrlButton();
							lccd.ShowGpoInfo();
						}
					}
					catch (Exception ex)
					{
						// When the read threw, m_CurrentSettings still holds null or values from
						// an earlier run; a failure here is logged instead of propagating.
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, LogSource, "Unable to show the current license server settings. Message: " + ex.Message + "\r\n" + ex.StackTrace);
					}
					break;

				case 2: // send to server
					((CRootNode)(((Microsoft.ManagementConsole.View)m_RootControl.GetParentView()).ScopeNode)).TriggerRefreshServerSettings(4);
					((CRootNode)(((Microsoft.ManagementConsole.View)m_RootControl.GetParentView()).ScopeNode)).TriggerRefreshServerSettings(0);
					try
					{
					  Dirty = false;
					}
					catch (Exception ex)
					{
					  ex.ToString();
					}
					break;
			}

			// Closes the progress dialog if ShowProgressAsync has shown it; otherwise this only
			// sets a property on the unshown form.
			m_Progress.DialogResult = DialogResult.OK;
		}

		// progress from BackgroundWorker
		protected void OnBackgroundWorker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnBackgroundWorker_ProgressChanged");
		}

		// user cancel pressed
		protected void OnFormProgress_CancelButtonPressedEvent(Object sender, EventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::OnFormProgress_CancelButtonPressedEvent");

			// Cancellation is requested only on the newest worker, the one m_brWorker points to.
			if (m_brWorker != null)
			{
				m_brWorker.CancelAsync();
			}
		}

		// Modal Form handling
		protected void InitProgressForm(String text, String titletext)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseConfigPropPage::InitProgressForm");
			// clear old handles
			m_Progress = null;

			// Dialog Form
			m_Progress = new FormProgress();
			// The caption passed by PostWork becomes the title text, and the Marquee style shows
			// activity without a percentage.
			m_Progress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait");
			m_Progress.MessageText = "";
			m_Progress.TitleText = titletext;
			m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;

			m_Progress.CancelButtonPressedEvent += new EventHandler(OnFormProgress_CancelButtonPressedEvent);
		}



		// Logic
		protected void PostWork(String sTitle, String sCaption, int command)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::PostWork");
			LicenseConfigControl lccd = Control as LicenseConfigControl;
			object[] args = new object[3];
			// Values are read from the control only for a write, and only on the UI thread;
			// otherwise args stays all null (the first constructor's page has a plain control).
			if (command == 2)
			{
				if (lccd.InvokeRequired)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, LogSource, "Invoke required in sync method. Invalid state!");
				}
				else
				{
					args[0] = lccd.ServerAddress;
					args[1] = lccd.ServerPort;
					args[2] = lccd.ServerManagementURL;
				}
			}

			// get job
			m_ThreadStatus = command;

			// create new background worker object
			InitBackgroundWorker();

			// create new progress form
			InitProgressForm(sTitle, sCaption);

			// call the thread
			m_brWorker.RunWorkerAsync(args);

			m_Timer = null;
			// The 2000 given here is replaced by Interval below, so the progress check fires once,
			// 1000 ms after the work starts.
			m_Timer = new System.Timers.Timer(2000);
			// ShowProgressAsync runs once, on the page control's thread.
			m_Timer.Elapsed += new ElapsedEventHandler(ShowProgressAsync);
			m_Timer.AutoReset = false;
			m_Timer.SynchronizingObject = Control;
			m_Timer.Interval = 1000;  // 1000 ms
			m_Timer.Enabled = true;
		}


		/// <summary>
		/// Replaced on each PostWork; the completion handler disables the current timer.
		/// </summary>
		System.Timers.Timer m_Timer;

		// wrapper for count so multiple controls can be checked
		public void Async_ApplyURL()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::Async_ApplyURL");

			((LicenseConfigControl)Control).CheckValues();

			// Non-administrators write nothing; the page reloads the stored settings instead,
			// which overwrites their edits in the control.
			if (!m_RootControl.IsAdministrator())
			{
				Async_DisplayCurrent();
			}
			else
			{
				PostWork(LocalizedResources.GetString("HEADER_ServerSettings"),
					LocalizedResources.GetString("PROGRESS_SendConfig"), 2);
			}
		}

		public void Async_DisplayCurrent()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "LicenseConfigPropPage::Async_GatherThinShareSettingStatus");
			PostWork(LocalizedResources.GetString("HEADER_ServerSettings"),
				LocalizedResources.GetString("PROGRESS_LicenseSettings"), 1);
		}

		public void ShowProgressAsync(Object source, ElapsedEventArgs e)
		{
			// Runs on the page control's thread (the timer's SynchronizingObject); the check skips
			// the dialog when the work finished before the tick.
			if (m_brWorker.IsBusy)
			{
				// ShowDialog runs a nested message loop until DialogResult is set, which the
				// completion handler does at its end.
				m_Progress.ShowDialog();
			}
		}
	}
}
