using System;
using System.Runtime.InteropServices;

using System.ServiceProcess;
using System.Windows.Forms;
using System.Collections;
using System.Management;

using DalroTo.Common;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

using DalroTo.DotPrint.MiroLin.ServiceManager;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Wraps start, stop and restart of one service at a time, on this computer or on a named
	/// remote one. It also keeps a buffer of WMI service objects for the list view. Errors are not
	/// thrown to the caller; they are reported as a false return value, with the text kept in
	/// m_ActErrorMessage.
	/// </summary>
	public class TPServices
	{
		public static int SERVICE_INDEX_ERROR = -1;

		// private attributes and properties
		private string m_ServerName;
		private ListView m_DisplayList; // service list control
		private ArrayList m_ServiceBufferList; // class temporary stored engine list
		private string m_ActErrorMessage; // stores an error message that can be displayed
		private CLUSTER_STATE m_ClusterState; // cluster state of computer

		private static int timeout_seconds = 60;
		private static int delay_interval = 500;
		private static int abort_counter_value = 120;

		public TPServices(string Server)
		{
			m_ServerName = Server;
		}

		/// <summary>
		/// Constructor used when displaying services. The one-argument constructor leaves the list,
		/// buffer and error message unset, so only the start, stop and restart methods should be
		/// used on an object built with it.
		/// </summary>
		public TPServices(string Server, ListView listView_Services, CLUSTER_STATE ClusterState)
		{
			m_ServerName = Server;
			m_DisplayList = listView_Services;
			m_ClusterState = ClusterState;

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 32, "Entering TPServices::Services");

			m_ServiceBufferList = new ArrayList();
			m_ActErrorMessage = string.Empty;
		}

		// public methods

		// starting
		[return: MarshalAs(UnmanagedType.U1)]
		public bool StartService(string Name, JobHandler jobHandler)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 58, "Entering TPServices::StartService");
			// Cleared at the start of each call so GetErrorMessage only ever reports the result of
			// the latest operation.
			m_ActErrorMessage = string.Empty;

			try
			{
				// open service
				ServiceController Service = null;
				// An empty server name targets the local machine, and any other name targets that
				// remote computer.
				if ("" != m_ServerName)
				{
					Service = new ServiceController(Name, m_ServerName);
				}
				else
				{
					Service = new ServiceController(Name);
				}

				if (ServiceControllerStatus.Running == Service.Status)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 81, "nothing to do, the service is already running");
					Service.Close();
					return true; // nothing to do the service is running
				}
				// start the service
				else if (ServiceControllerStatus.Stopped == Service.Status)
				{
					Service.Start();
				}
				else if (ServiceControllerStatus.StopPending == Service.Status)
				{ // wait forst
					// A stop in progress must finish before Start can be sent, since Start is only
					// accepted from Stopped.
					if (!WaitForStatus(Service, ServiceControllerStatus.Stopped, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 97, "Timeout while service stopping");
						return false; // timeout value exceeded
					}

					Service.Start();
				}
				else if ((ServiceControllerStatus.StartPending == Service.Status) ||
						 (ServiceControllerStatus.ContinuePending == Service.Status))
				{
					// Do nothing, we will wait for Running below.
				}
				else if (ServiceControllerStatus.Paused == Service.Status)
				{
					// A paused service is resumed with Continue rather than Start. Afterwards it
					// is observed like a normal start.
					Service.Continue();
				}
				else if (ServiceControllerStatus.PausePending == Service.Status)
				{
					// The pause has to finish before Continue can be sent.
					if (!WaitForStatus(Service, ServiceControllerStatus.Paused, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 119, "Timeout while service pausing");
						m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning");
						return false; // timeout value exceeded
					}

					Service.Continue();
				}

				// observe starting
				if (!WaitForStatus(Service, ServiceControllerStatus.Running, jobHandler))
				{
					return false; // timeout value exceeded
				}

				// BUGFIX REL_4_0 #1201129 Status of Dot Print Node service not up to date
				// WaitForStatus() does not work properly: Sometimes the content of variable status is not correct anymore
				// so it is better to wait for some time (500 ms) and after that use the content of Service.Status again
				System.Threading.Thread.Sleep(500);
				// Re-reads the status after a short pause, because the status seen at the end of
				// WaitForStatus could already be outdated. Only the refreshed value decides the
				// result.
				Service.Refresh();

				if (ServiceControllerStatus.Running != Service.Status)
				{
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning");

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 142, "Failed to start the selected service.");
					Service.Close();
					return false;
				}

				// BUGFIX REL_4_0 #1294765 missing error message when starting service.
				Service.Close();
			}
			catch (System.Exception e)
			{
				try
				{
					// Only the Win32 error behind the failure carries a native code. If the inner
					// exception is missing or of another type, this throws and the nested catch
					// builds a message from the outer exception alone.
					int error = ((System.ComponentModel.Win32Exception) e.InnerException).NativeErrorCode;
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning") + "\n" +
					LocalizedResources.GetString("STRING_Message") + " \"" + e.InnerException.Message + "\" " + "\n" +
					LocalizedResources.GetString("STRING_Error") + ": " + error;

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 161, "Failed to start the selected service. Message: " + e.Message + " Inner Exception: " + e.InnerException.Message);
				}
				catch (System.Exception ex)
				{
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning") + "\n" +
					LocalizedResources.GetString("STRING_Message") + " \"" + e.Message + "\"";

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 169, "Failed to start the selected service. Message: " + e.Message + " " + ex.Message);
				}

				return false;
			}
			return true;
		}

		//stopping
		[return: MarshalAs(UnmanagedType.U1)]
		public bool StopService(string Name, JobHandler jobHandler)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 296, "Entering TPServices::StopService");
			m_ActErrorMessage = string.Empty;

			try
			{
				// open service
				ServiceController Service = null;
				if ("" != m_ServerName)
				{
					Service = new ServiceController(Name, m_ServerName);
				}
				else
				{
					Service = new ServiceController(Name);
				}

				if (ServiceControllerStatus.Stopped == Service.Status)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 317, "nothing to do, the service is already stopped");
					Service.Close();
					return true; // nothing to do the service is stopped
				}
				// Sending stop command
				else if (ServiceControllerStatus.Running== Service.Status)
				{
					Service.Stop();
				}
				else if (ServiceControllerStatus.StartPending == Service.Status)
				{ // wait forst
					// The stop request is only sent once the service has finished starting.
					if (!WaitForStatus(Service, ServiceControllerStatus.Running, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 331, "Timeout while service starting");
						return false; // timeout value exceeded
					}

					Service.Stop();
				}
				else if (ServiceControllerStatus.StopPending == Service.Status)
				{
					// Do nothing, we will wait for Stopped below.
				}
				else if (ServiceControllerStatus.Paused == Service.Status)
				{
					// A paused service accepts Stop directly, without being continued first.
					Service.Stop();
				}
				// Wait for the service to be paused, then send the stop request
				else if (ServiceControllerStatus.PausePending == Service.Status)
				{
					if (!WaitForStatus(Service, ServiceControllerStatus.Paused, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 351, "Timeout while service pausing");
						return false; // timeout value exceeded
					}

					Service.Stop();
				}
				// Wait for the service to be running, then send the stop request
				else if (ServiceControllerStatus.ContinuePending == Service.Status)
				{
					if (!WaitForStatus(Service, ServiceControllerStatus.Running, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 363, "Timeout while service starting");
						return false; // timeout value exceeded
					}

					Service.Stop();
				}

				if (!WaitForStatus(Service, ServiceControllerStatus.Stopped, jobHandler))
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 376, "Timeout while service starting");
					return false; // timeout value exceeded
				}
				
				// BUGFIX REL_4_0 #1201129 Status of Dot Print Node service not up to date
				// WaitForStatus() does not work properly: Sometimes the content of variable status is not correct anymore!
				// so it is better to wait for a while (500 ms) and after that use the content of Service.Status
				System.Threading.Thread.Sleep(500);
				// Same re-check as in StartService: only the status read after the pause counts as
				// the result of the stop.
				Service.Refresh();

				if (ServiceControllerStatus.Stopped != Service.Status)
				{
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning");

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 389, "Failed to stop the selected service.");
					Service.Close();
					return false;
				}

				Service.Close();
			}
			catch (System.Exception e)
			{
				try
				{
					int error = ((System.ComponentModel.Win32Exception) e.InnerException).NativeErrorCode;
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning") + "\n" +
						LocalizedResources.GetString("STRING_Message") + " \"" + e.InnerException.Message + "\" " + "\n" +
						LocalizedResources.GetString("STRING_Error") + ": " + error;

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 407, "Fail to stop the selected service. Message: " + e.Message);
				}
				catch (System.Exception ex)
				{
					m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning") + "\n" +
					LocalizedResources.GetString("STRING_Message") + " \"" + e.Message + "\"";

					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 415, "Fail to stop the selected service. Message: " + e.Message + " " + ex.Message);
				}

				return false;
			}
			return true;
		}

		//restarting
		[return: MarshalAs(UnmanagedType.U1)]
		public bool RestartService(string Name, [MarshalAs(UnmanagedType.U1)] bool DependentServices, JobHandler jobHandler)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 428, "Entering TPServices::RestartService");
			m_ActErrorMessage = string.Empty;

			try
			{
				// With dependents, the stop and start order is left entirely to
				// RecursiveServicesManager, and its error message replaces this object's own.
				if (DependentServices)
				{
					ArrayList dependentServices = new ArrayList();

					RecursiveServicesManager recursive = new RecursiveServicesManager(Name, m_ServerName, dependentServices, jobHandler);
					string[] commands = { ((int) RecursiveServicesCommand.RESTART_SERVICES).ToString(), "" };
					if (!recursive.RestartServices(commands))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 455, "Services could not be stopped");

						m_ActErrorMessage = recursive.GetErrorMessage();
						return false;
					}
				}
				else
				{
					if (!StopService(Name, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 468, "Service could not be stopped");
						return false; // stopping service not successful
					}

					// if the background worker was canceled skip the start service step and return with true, this means to stop the recursion of the background worker
					if (jobHandler.CancellationPending)
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 474, "Background worker canceled");
						return true;
					}

					// wait for 1 second
					string[] commands = { ((int) RecursiveServicesCommand.RESTART_SERVICES).ToString(), "" };
					// Reports RESTART_SERVICES to the UI so that ProgressChanged rebuffers and
					// redraws the list, showing the stopped state before the start.
					ReportProgressToGUI(commands[0], commands[1], jobHandler);

					// One-second pause between the stop and the start.
					System.Threading.Thread.Sleep(1000);

					if (!StartService(Name, jobHandler))
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 485, "Service could not be started");
						return false; // starting service not successful
					}
				}

			}
			catch (System.Exception e)
			{
				m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_FailedRestartService") + " \"" + e.Message + "\"";

				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPServices.cpp", 494, "Failed to restart the selected service. Message: " + e.Message);
				return false;
			}

			return true;
		}

		// info
		// fills services into the list
		public void BufferAllServices()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 505, "Entering Services::GetAllServices");

			// On a passive cluster node nothing is queried, so the earlier buffer stays as it is,
			// possibly empty.
			if (CLUSTER_STATE.IS_PASSIVE == m_ClusterState)
			{ // do nothing
				return;
			}

			m_ServiceBufferList = WMIMethods.GetServices(m_ServerName);

		}

		// displays services in the list
		public void DisplayServices()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 517, "Entering TPServices::DisplayServices");

			TPLocal.SetCurrentUICulture(false);

			// The selection is read before the list is cleared so it can be restored by index
			// afterwards. It is restored only if that index still exists.
			int ListViewIndex = TPUtensils.GetCurListViewIndex(m_DisplayList);

			m_DisplayList.Items.Clear();

			// check Engine count
			if (0 == m_ServiceBufferList.Count)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 530, "No services to display");
				return; // quit, no entries to display
			}

			// display all services
			for (int i = 0; i < m_ServiceBufferList.Count; i++)
			{
				ManagementObject Service = (ManagementObject) m_ServiceBufferList[i];

				string[] ListItem = new string[5];

				// arrange all buffered services
				ListItem[0] = (Service.GetPropertyValue("DisplayName")).ToString();
				ListItem[1] = (Service.GetPropertyValue("Name")).ToString();
				ListItem[2] = (Service.GetPropertyValue("State")).ToString();
				ListItem[3] = (Service.GetPropertyValue("StartMode")).ToString();


				bool isRunning = false;

				// Arrange service status to human readable language
				if (0 == string.Compare(ListItem[2], "Running", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_Running");
					isRunning = true;
				}
				else if (0 == string.Compare(ListItem[2], "Stopped", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_Stopped");
				}
				else if (0 == string.Compare(ListItem[2], "Start Pending", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_StartPending");
				}
				else if (0 == string.Compare(ListItem[2], "Stop Pending", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_StopPending");
				}
				else if (0 == string.Compare(ListItem[2], "Paused", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_Paused");
				}
				else if (0 == string.Compare(ListItem[2], "Pause Pending", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_PausePending");
				}
				else if (0 == string.Compare(ListItem[2], "Continue Pending", true))
				{
					ListItem[2] = LocalizedResources.GetString("STATE_ContinuePending");
				}

				// Arrange service start type to human readable language
				if (0 == string.Compare(ListItem[3], "Auto", true))
				{
					ListItem[3] = LocalizedResources.GetString("STARTTYPE_Auto");
				}
				else if (0 == string.Compare(ListItem[3], "Manual", true))
				{
					ListItem[3] = LocalizedResources.GetString("STARTTYPE_Manual");
				}
				else if (0 == string.Compare(ListItem[3], "Disabled", true))
				{
					ListItem[3] = LocalizedResources.GetString("STARTTYPE_Disabled");
				}
				else if (0 == string.Compare(ListItem[3], "System", true))
				{
					ListItem[3] = LocalizedResources.GetString("STARTTYPE_System");
				}

				// Image 3 (green) marks only services that are Running; every other state, pending
				// ones included, uses image 4 (red).
				if (isRunning)
				{
					m_DisplayList.Items.Add(new ListViewItem(ListItem, 3)); // set icon from image 3 = green
				}
				else
				{
					m_DisplayList.Items.Add(new ListViewItem(ListItem, 4)); // // set icon from image 4 = red
				}
			}

			// set the selection from one item to another
			if (m_DisplayList.Items.Count > ListViewIndex && ListViewIndex >= 0)
			{
				new ListView.SelectedIndexCollection(m_DisplayList).Add(ListViewIndex);
			}

			m_DisplayList.Update();

			// adjust column width
			for (int j = 0; j < (m_DisplayList.Columns.Count - 1); j++)
			{
				m_DisplayList.Columns[j].Width = -2;
			}
		}

		public ArrayList GetServices()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 679, "Entering TPServices::GetServices");

			return m_ServiceBufferList;
		}

		public void ProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 631, "Entering TPServices::ProgressChanged");

			if (null == e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 635, "No progress changed args.");
				return;
			}

			// get command
			string[] userStates = (string[]) e.UserState;

			if (string.IsNullOrEmpty(userStates[0]))
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 644, "No GUI command received.");
				return;
			}

			// Only RESTART_SERVICES triggers a refresh; other commands are ignored. A command that
			// is not numeric makes int.Parse throw.
			if ((int) RecursiveServicesCommand.RESTART_SERVICES == int.Parse(userStates[0]))
			{ 
				BufferAllServices();
				// Drawn on the list's own thread; this runs on the worker that reported.
				if (m_DisplayList.IsHandleCreated)
					m_DisplayList.BeginInvoke(new MethodInvoker(DisplayServices));
				else
					DisplayServices();
			} 
		}

		public string GetServiceDescription(int index)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 688, "Entering TPServices::GetServiceDescription");


			// The index refers to the buffered list and so matches list rows only while the
			// display was built from that same buffer. An index out of range gives an empty
			// string.
			if (0 <= index && index < m_ServiceBufferList.Count)
				return Convert.ToString(((ManagementObject) m_ServiceBufferList[index]).GetPropertyValue("Description"));

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 693, "Services index is out of scope.");
			return "";
		}

		public string GetErrorMessage()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 49, "Entering TPServices::GetErrorMessage");
			return m_ActErrorMessage;
		}

		/// <summary>
		/// Queries WMI again on every call and does not touch the buffer used for display.
		/// </summary>
		public System.Collections.Generic.List<ManagementObject> GetAllServices()
		{
			System.Collections.Generic.List<ManagementObject> services = new System.Collections.Generic.List<ManagementObject>();

			foreach(ManagementObject service in WMIMethods.GetServices(m_ServerName))
			{
				services.Add(service);
			}

			return services;
		}

		private void ReportProgressToGUI(string command, string title, JobHandler jobHandler)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 665, "Entering TPServices::ReportProgressToGUI");

			string[] commandArray = { command, title };
			// Progress is always reported as 0 percent; only the command array in the user state
			// carries meaning.
			jobHandler.ReportProgress(0, commandArray);
		}

		// core logic
		[return: MarshalAs(UnmanagedType.U1)]
		private bool WaitForStatus(ServiceController Service, ServiceControllerStatus WantedStatus, JobHandler jobHandler)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPServices.cpp", 182, "Entering TPServices::WaitForStatus");

			bool statusReached = false;
			// Counts polls, not seconds; together with delay_interval it sets the effective
			// timeout.
			int AbortCounter = 0;

			if (ServiceControllerStatus.Running == WantedStatus)
			{
				// check if status has reached
				do
				{
					// delay observation interval
					System.Threading.Thread.Sleep(delay_interval);

					Service.Refresh();

					if (ServiceControllerStatus.Running == Service.Status)
					{
						statusReached = true;
					}

					// Cancellation returns true, not false, so a cancelled wait is treated by
					// callers as success and the remaining steps carry on without reporting an
					// error. The controller is closed here because the caller gets no further use
					// of it.
					if (jobHandler.CancellationPending)
					{ // job has been canceled, e.g. maybe the user has clicked the close button of the shell
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 201, "Background worker canceled");
						Service.Close();
						return true;
					}

					// Gives up either after about a minute or as soon as the service falls back to
					// Stopped, so a service that fails during start-up is reported at once. With a
					// 500 ms interval and a check of AbortCounter > 120 before each increment,
					// failure comes on poll 122, after about 61 seconds.
					if (AbortCounter > abort_counter_value || ServiceControllerStatus.Stopped == Service.Status)
					{
						m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning");

						DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPServices.cpp", 212, "Failed to start the selected service.");
						Service.Close();
						return false;
					}


					AbortCounter++;
				}
				while (!statusReached);
			}
			else if (ServiceControllerStatus.Stopped == WantedStatus)
			{
				do
				{
					// delay observation interval
					System.Threading.Thread.Sleep(delay_interval);

					Service.Refresh();

					if (ServiceControllerStatus.Stopped == Service.Status)
					{
						statusReached = true;
					}

					if (jobHandler.CancellationPending)
					{ // job has been canceled, e.g. maybe the user has clicked the close button of the shell
						Service.Close();
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 234, "Background worker canceled.");
						return true;
					}

					// A service seen as Running while waiting for Stopped is taken as a failed
					// stop, with no further polling.
					if (ServiceControllerStatus.Running == Service.Status || AbortCounter > abort_counter_value)
					{
						m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning");

						DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPServices.cpp", 243, "Failed to stop the selected service.");
						Service.Close();
						return false;
					}

					AbortCounter++;
				}
				while (!statusReached);
			}
			else if (ServiceControllerStatus.Paused == WantedStatus)
			{
				// check if status has reached
				do
				{
					// delay observation interval
					System.Threading.Thread.Sleep(delay_interval);

					Service.Refresh();

					if (ServiceControllerStatus.Paused == Service.Status)
					{
						statusReached = true;
					}

					if (jobHandler.CancellationPending)
					{ // job has been canceled, e.g. maybe the user has clicked the close button of the shell
						Service.Close();
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPServices.cpp", 265, "Background worker canceled");
						return true;
					}

					// While waiting for Paused, landing in Running or Stopped ends the wait as a
					// failure, because the pause is no longer in progress.
					if (ServiceControllerStatus.Running == Service.Status || ServiceControllerStatus.Stopped == Service.Status || AbortCounter > abort_counter_value)
					{
						m_ActErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning");

						DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPServices.cpp", 275, "Failed to pause the selected service.");
						Service.Close();
						return false;
					}

					AbortCounter++;
				}
				while (!statusReached);
			}
			else
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPServices.cpp", 285, "Service status not valid.");
				return false;
			}

			return true;
		}
	}
}
