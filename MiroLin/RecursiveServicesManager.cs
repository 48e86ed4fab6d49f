/*
 * Walks the Windows service dependency tree from one named service, on a named machine or locally
 * when the machine name is empty, to list, stop and restart the services that depend on it. A new
 * manager is created for each dependent service and shares the parent's ServicesList and
 * JobHandler, so the whole recursion fills one list. Each service is added after its own
 * dependents, and StartServicesFromList walks that list backwards so a parent starts before the
 * services that need it. RestartServices clears the list, stops the tree, reports progress, waits
 * one second, and then starts the services again from the list. Start and Stop poll the status
 * with a bounded counter and return true early when the job handler asks to cancel; failures
 * return false and leave a localized text for GetErrorMessage.
 */
using System;
using System.Collections;
using System.ServiceProcess;
using System.Threading;

using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	public class RecursiveServicesManager
	{
        private string m_ServiceName;
        private string m_MachineName;
        /// <summary>
        /// Holds ServiceController objects and is shared by reference with every child manager, so
        /// children append to the same list.
        /// </summary>
        private ArrayList m_ServicesList;
        /// <summary>
        /// May be null; when present, it is polled for CancellationPending and used for
        /// ReportProgress.
        /// </summary>
        private JobHandler m_JobHandler;
        /// <summary>
        /// Each manager keeps its own message; a child's message is not copied to the parent, which
        /// writes its own text naming its own service.
        /// </summary>
        private string m_ErrorMessage;
        private static int timeout_seconds = 60;
        private static int delay_interval = 500;
        /// <summary>
        /// 60 * 1000 / 500 = 120. A wait loop fails when the counter exceeds 120, which happens on
        /// the 122nd poll, after about 61 seconds of sleeps.
        /// </summary>
        private static int abort_counter_value = (timeout_seconds * 1000) / delay_interval;
        
        /// <summary>
        /// Copies the list reference, so both managers share one list.
        /// </summary>
        public RecursiveServicesManager(RecursiveServicesManager rhs)
        {
            m_ServiceName = rhs.m_ServiceName;
            m_MachineName = rhs.m_MachineName;
            m_ServicesList = rhs.m_ServicesList;
            m_JobHandler = rhs.m_JobHandler;
            m_ErrorMessage = rhs.m_ErrorMessage;
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 64, "Entering RecursiveServicesManager::RecursiveServicesManager Copy", new object[0]);
        }

        /// <summary>
        /// Used for child managers so they fill the parent's list.
        /// </summary>
        public RecursiveServicesManager(string ServiceName, string MachineName, ArrayList ServicesList, JobHandler jobHandler)
        {
            this.m_ServiceName = ServiceName;
            this.m_MachineName = MachineName;
            this.m_ServicesList = ServicesList;
            this.m_JobHandler = jobHandler;

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 48, "Entering RecursiveServicesManager::RecursiveServicesManager2", new object[0]);
            
            this.m_ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Starts with a fresh, unshared list.
        /// </summary>
        public RecursiveServicesManager(string ServiceName, string MachineName, JobHandler jobHandler)
        {
            this.m_ServiceName = ServiceName;
            this.m_MachineName = MachineName;
            this.m_JobHandler = jobHandler;
            
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 30, "Entering RecursiveServicesManager::RecursiveServicesManager", new object[0]);
            
            this.m_ErrorMessage = string.Empty;
            this.m_ServicesList = new ArrayList();
        }
		

		/// <summary>
		/// Lists every stoppable service that depends on this service, directly or further down,
		/// without stopping anything; the main service itself is not added.
		/// </summary>
		public bool GetDependentServicesFromMainService()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 199, "Entering RecursiveServicesManager::GetDependentServicesFromMainService", new object[0]);
			// Clearing first keeps repeated calls from piling onto earlier results.
			m_ServicesList.Clear();

			try 
			{
				ServiceController MainService = null;
				if (m_MachineName != "") 
				{
					MainService = new ServiceController(m_ServiceName, m_MachineName);
				} 
				else
				{
					MainService  = new ServiceController(m_ServiceName);
				}
				ServiceController [] Dependents = MainService.DependentServices; 
				// The dependents array stays usable after the main controller is closed, because
				// only their ServiceName values are read.
				MainService.Close();

				for (int i=0; i < Dependents.Length; i++) 
				{
					RecursiveServicesManager childManager = new RecursiveServicesManager(Dependents[i].ServiceName, m_MachineName, m_ServicesList, m_JobHandler); 
					if (!childManager.GetDependentServices())
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 223, "GetDependentServices in GetDependentServicesFromMainService returned an error", new object[0]);
						// On any failure the list is emptied, so callers never see a partial
						// result.
						m_ServicesList.Clear();
						return false;
					}
				}
			}
			catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 231, string.Format(
                    LocalizedResources.GetString("MESSAGE_DependentServiceError"), ex.Message), new object[0]);
				m_ErrorMessage = string.Format(LocalizedResources.GetString("MESSAGE_DependentServiceError"), ex.Message);
				m_ServicesList.Clear();
					
				return false;
			}

			return true;
		}


		/// <summary>
		/// This function returns all dependent services
		/// </summary>
		public ArrayList GetDependentServicesList()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 190, "RecursiveServicesManager::GetDependentServicesList", new object[0]);
			// Returns the shared list itself, not a copy; a service reached through two dependency
			// paths is in it once for each path.
			return m_ServicesList;
		}

        public bool RestartServices(object GUIUpdateObject)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 318, "Entering RecursiveServicesManager::RestartServices", new object[0]);
            //clear the list because it should contain only the list for the recursive call
            this.m_ServicesList.Clear();

            // StopServices fills the list as a side effect, and StartServicesFromList then replays
            // it.
            if (this.StopServices())
            {
                JobHandler jobhandler = m_JobHandler;
                // Progress is reported only when both a handler and an update object are supplied.
                if(null != jobhandler && null != GUIUpdateObject)
                    jobhandler.ReportProgress(0, GUIUpdateObject);
				Thread.Sleep(1000);
				// Also runs after a cancelled stop, on whatever the list holds by then; if the
				// list is empty, it returns false.
				return (this.StartServicesFromList());
            }
            else
            {
                return false;
            }
        }
		/// <summary>
		/// Start Services 
		/// </summary>
		public bool StartServicesFromList()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 71, "Entering RecursiveServicesManager::StartServicesFromList", new object[0]);


			m_ErrorMessage = string.Empty;

			// Check if the list is empty
			if (0 == m_ServicesList.Count)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 77, "There are no services to be started", new object[0]);
				return false;
			}

			// Since stopping adds each service after its dependents, with main M, dependent D and
			// D's dependent E, the list is [E, D, M] and this loop starts M, then D, then E.
			for (int i=(m_ServicesList.Count - 1);i >= 0;i--)
			{
				try 
				{
					ServiceController svcDependent = (ServiceController) m_ServicesList[i];
					if (!Start(svcDependent))
					{
						m_ErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning") + " " + LocalizedResources.GetString("STRING_ServiceName") + svcDependent.DisplayName;
						return false;
					}

                    //Background worker cancelation check
                    if (null != m_JobHandler && m_JobHandler.CancellationPending)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 99, "Background worker canceled", new object[0]);
                        return true;
                    }
					svcDependent.Close();
				}
				catch (Exception ex) 
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 108, "Exception during depentent service starting. Message: " + ex.Message, new object[0]);
					m_ErrorMessage = string.Format(LocalizedResources.GetString("MESSAGE_ErrorDuringServiceStarting"), ex.Message);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Empty after a successful start or stop run, because both reset it on entry.
		/// </summary>
		public string GetErrorMessage()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 122, "RecursiveServicesManager::GetErrorMessage", new object[0]);
			return this.m_ErrorMessage;
		}

		/// <summary>
		/// Stops the tree depth first: each dependent is stopped by its own child manager before
		/// this service, and this service is added to the list only after its own Stop succeeds.
		/// </summary>
		private bool StopServices()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 247, "Entering RecursiveServicesManager::StopServices", new object[0]);
			m_ErrorMessage = string.Empty;

			try 
			{
				ServiceController service = null;
				if (m_MachineName != "") 
				{
					service = new ServiceController(m_ServiceName, m_MachineName);
				} 
				else
				{
					service = new ServiceController(m_ServiceName);
				}
			
				// Get all dependent services
				ServiceController [] dependents = service.DependentServices;
				for (int i=0; i < dependents.Length; i++) 
				{
					RecursiveServicesManager childManager = 
						new RecursiveServicesManager(dependents[i].ServiceName, m_MachineName, m_ServicesList, m_JobHandler); 

					if (!childManager.StopServices())
					{
						// The text names this service, not the child that failed.
						m_ErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning") + " " + LocalizedResources.GetString("STRING_ServiceName") + service.DisplayName;
						service.Close();
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 279, "Dependent service could not be stopped", new object[0]);
						return false;
					}

					// On cancel it returns true without stopping or listing this service.
					if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
					{
					    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 287, "Background worker canceled", new object[0]);
					    return true;
					}
                }
				// If it canot stop, that means that its a drivers so all we have to do i pass the services which depend on it
				// to stop them, as done above. No need to stop curuser32. se: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnservice/html/service0113.asp?frame=true
				if (!service.CanStop)
				{
					// A service that cannot be stopped is not added, so a restart will not start
					// it again either.
					service.Close();
					return true;
				}
				// Now we can stop service
				if (!this.Stop(service))
				{
					m_ErrorMessage = LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning") + " " + LocalizedResources.GetString("STRING_ServiceName") + service.DisplayName;
					service.Close();
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 298, "Dependent service has not stopped", new object[0]);
					return false;
				}
				// It is added only after all its dependents were added, which gives the order that
				// StartServicesFromList reverses.
				m_ServicesList.Add(service);
				service.Close();
			}
			catch(Exception ex)
			{
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 306, "Stop recursive service exception occurred. Message: " + ex.Message, new object[0]);
                m_ErrorMessage = string.Format(LocalizedResources.GetString("MESSAGE_DependentServiceError"), ex.Message);
                return false;
			}
			return true;
		}

		/// <summary>
		/// Get all dependent services and store them in list m_ServicesList
		/// </summary>
		private bool GetDependentServices()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 131, "Entering RecursiveServicesManager::GetDependentServices", new object[0]);
			
			// Get all dependent services of this service
			try 
			{
				ServiceController MainService = null;
				if (m_MachineName != "") 
				{
					MainService = new ServiceController(m_ServiceName, m_MachineName);
				} 
				else
				{
					MainService  = new ServiceController(m_ServiceName);
				}
				ServiceController [] Dependents = MainService.DependentServices; 

				for (int i=0; i < Dependents.Length; i++) 
				{
					RecursiveServicesManager childManager = new RecursiveServicesManager(Dependents[i].ServiceName, m_MachineName, m_ServicesList, m_JobHandler); 
					// A failed child stops the walk with false, a cancel request with true.
					if (!childManager.GetDependentServices())
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 154, "GetDependentServices returned an error", new object[0]);
						return false;
					}

					// A cancel returns true without adding this service, so the list stays
					// partial.
					if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 162, "Background worker canceled", new object[0]);
						return true;
					}
				}
				
				// If the service can be stopped it is a normal service and not a driver
				if (MainService.CanStop)
				{
					m_ServicesList.Add(MainService);
				}
			}
			catch(Exception ex)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 177, string.Format("MESSAGE_DependentServiceError", ex.Message), new object[0]);
				m_ErrorMessage = string.Format(LocalizedResources.GetString("MESSAGE_DependentServiceError"), ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Start service and wait for it to reach the running state while checking if background worker operation is not cancelled 
		/// </summary>
		private bool Start(ServiceController Service)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 343, "Entering RecursiveServicesManager::Start", new object[0]);

			bool status = false;
			int abort_counter = 0;
			// Check if the service is already started, just return
			if (ServiceControllerStatus.Running == Service.Status)
			{
				return true;
			}

			// StartPending and ContinuePending need no command and go straight to the final wait.
			switch (Service.Status)
			{
				// Status is stopped start it
				case ServiceControllerStatus.Stopped:
				{
					Service.Start();
					break;
				}
				// the pending operation is awaited below
				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.ContinuePending:
				{
					break;
				}
				case ServiceControllerStatus.Paused:
				{
					Service.Continue();
					break;
				}
				// A pause still in progress has to finish before Continue can be sent.
				case ServiceControllerStatus.PausePending:
				{
					//wait until the pending operation has been finished
					while (true)
					{
						Thread.Sleep(delay_interval);
						Service.Refresh();
						if (ServiceControllerStatus.Paused == Service.Status)
						{
							status = true;
						}
						if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 387, "Background worker canceled", new object[0]);
							return true;
						}
						if (abort_counter > abort_counter_value)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 395, "Failed to pause the selected service.", new object[0]);
							return false;
						}
						abort_counter++;
						if (status)
						{
							break;
						}
					}
					// Resetting status and the counter gives the final running wait a clean start.
					status = false;
					abort_counter = 0;
					Service.Continue();
					break;
				}
				// A stop still in progress has to finish before Start can be sent.
				case ServiceControllerStatus.StopPending:
				{
					//wait until the pending operation has been finished
					while (true)
					{
						Thread.Sleep(delay_interval);
						Service.Refresh();
						if (ServiceControllerStatus.Stopped == Service.Status)
						{
							status = true;
						}
						if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 422, "Background worker canceled", new object[0]);
							return true;
						}
						if (abort_counter > abort_counter_value)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 430, "Failed to start the selected service.", new object[0]);
							return false;
						}
						abort_counter++;
						if (status)
						{
							break;
						}
					}
					status = false;
					abort_counter = 0;
					Service.Start();
					break;
				}
			}

			// Wait until service is running while checking every delay_interval(ms)
			while (true)
			{
				Thread.Sleep(delay_interval);
				Service.Refresh();
				if (ServiceControllerStatus.Running == Service.Status)
				{
					status = true;
				}
				// The cancel check comes before the break, so a cancel wins even in the poll that
				// first sees Running.
				if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 459, "Background worker canceled", new object[0]);
					return true;
				}
				// Stopped in any poll, even the first one 500 ms after Start, counts as a failed
				// start.
				if (ServiceControllerStatus.Stopped == Service.Status)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 467, "Failed to start the selected service.", new object[0]);
					return false;
				}
				if (abort_counter > abort_counter_value)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 467, "Failed to start the selected service.", new object[0]);
					return false;
				}
				abort_counter++;
				if (status)
				{
					break;
				}
			}
			// A second look after 500 ms confirms that the service stayed Running.
			Thread.Sleep(500);
			Service.Refresh();
			if (Service.Status != ServiceControllerStatus.Running)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 482, "Failed to start the selected service.", new object[0]);
				return false;
			}
			return true;
		}



		/// <summary>
		/// Mirrors Start: settle any pending or paused state, issue Stop, and poll until the
		/// service is Stopped. Running during the wait means failure, the counter limit holds for
		/// each wait, and a cancel returns true.
		/// </summary>
		private bool Stop(ServiceController Service)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RecursiveServicesManager.cpp", 493, "Entering RecursiveServicesManager::Stop", new object[0]);
			bool status = false;
			int abort_counter = 0;
			// Check if the service is already stopped, just return
			if (ServiceControllerStatus.Stopped == Service.Status)
			{
				return true;
			}
			// StopPending has no case, so a stop already in progress goes straight to the final
			// wait.
			switch (Service.Status)
			{
				case ServiceControllerStatus.Running:
				{
					Service.Stop();
					break;
				}

				// wait until the pending operation has been finished
				case ServiceControllerStatus.StartPending:
				{
					// A start still in progress has to reach Running before Stop can be sent.
					while (true)
					{
						// sleep 500ms intervals
						Thread.Sleep(delay_interval);
						Service.Refresh();
						if (ServiceControllerStatus.Running == Service.Status)
						{
							status = true;
						}
						if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 528, "Background worker canceled", new object[0]);
							return true;
						}
						//Check whether the timeout interval has been exceeded
						if (abort_counter > abort_counter_value)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 536, "Failed to start the selected service.", new object[0]);
							return false;
						}
						abort_counter++;
						if (status)
						{
							break;
						}
					}
					status = false;
					abort_counter = 0;
					Service.Stop();
					break;
				}

				case ServiceControllerStatus.Paused:
				{
					Service.Stop();
					break;
				}

				// wait until the pending operation has been finished
				case ServiceControllerStatus.PausePending:
				{
					// A pause still in progress has to reach Paused before Stop can be sent.
					while (true)
					{
						Thread.Sleep(delay_interval);
						Service.Refresh();
						if (ServiceControllerStatus.Paused == Service.Status)
						{
							status = true;
						}
						if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 568, "Background worker canceled", new object[0]);
							return true;
						}
						if (abort_counter > abort_counter_value)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 576, "Failed to stop the selected service.", new object[0]);
							return false;
						}
						abort_counter++;
						if (status)
						{
							break;
						}
					}
					status = false;
					abort_counter = 0;
					Service.Stop();
					break;

				}
				// wait until the pending operation has been finished
				case ServiceControllerStatus.ContinuePending:
				{
					// A continue still in progress has to reach Running before Stop can be sent.
					while (true)
					{
						Thread.Sleep(delay_interval);
						Service.Refresh();
						if (ServiceControllerStatus.Running == Service.Status)
						{
							status = true;
						}
						if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 603, "Background worker canceled", new object[0]);
							return true;
						}
						if (abort_counter > abort_counter_value)
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 611, "Failed to stop the selected service.", new object[0]);
							return false;
						}
						abort_counter++;
						if (status)
						{
							break;
						}
					}
					status = false;
					abort_counter = 0;
					Service.Stop();
					break;
				}
			}

			// Wait until service is stopped while checking every delay_interval(ms)
			while (true)
			{
				Thread.Sleep(delay_interval);
				Service.Refresh();
				if (ServiceControllerStatus.Stopped == Service.Status)
				{
					status = true;
				}
				if ((null != m_JobHandler) && m_JobHandler.CancellationPending)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "RecursiveServicesManager.cpp", 643, "Background worker canceled", new object[0]);
					return true;
				}
				// Running during the wait counts as a failed stop.
				if (ServiceControllerStatus.Running == Service.Status)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 651, "Failed to stop the selected service.", new object[0]);
					return false;
				}
				if (abort_counter > abort_counter_value)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "RecursiveServicesManager.cpp", 651, "Failed to stop the selected service.", new object[0]);
					return false;
				}
				abort_counter++;
				if (status)
				{
					break;
				}
			}
			// A second look after 500 ms confirms that the service stayed Stopped.
			Thread.Sleep(500);
			Service.Refresh();
			if (Service.Status != ServiceControllerStatus.Stopped)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RecursiveServicesManager.cpp", 666, "Failed to stop the selected service.", new object[0]);
				return false;
			}
			return true;
		}
	}
}
