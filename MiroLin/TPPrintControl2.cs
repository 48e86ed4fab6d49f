/*
 * Drives one console form view for a single server. Three collapsible panels show event log
 * entries, a list of Windows services and server settings, and their task links start filtering,
 * service control, property pages and configuration sending. Initialize ties the control to its
 * form view and to the root node's static refresh events; SetServerName then fixes the server once
 * and builds the event and service helpers. Refresh requests queue jobs on m_Jobs, whose DoWork
 * handler fetches data on a worker thread into fields and sends numeric string commands that
 * ProgressChanged and RunWorkerCompleted turn into list redraws. The worker reads the
 * m_Is*Collapsed flags to skip closed panels, and the open panels are saved per server in the
 * current user's registry.
 */
using DalroTo.DotPrint.MiroLin.ServiceManager;
using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TASK = DalroTo.Common.UIComponents.CollapsiblePanel.Task;
using TASKPANEL = DalroTo.Common.UIComponents.CollapsiblePanel;
using TPLOCAL = DalroTo.Common.Localization.TPLocal;
using TPLOCALRES = DalroTo.Common.Localization.LocalizedResources;
using TPDBG = DalroTo.Common.Logging.DbgLog;
using TPLOGLEVEL = DalroTo.Common.Logging.DbgLog.LogLevel;

namespace DalroTo.DotPrint.MiroLin
{
	public partial class TPPrintControl2 : UserControl, IFormViewControl
	{
		/// <summary>
		/// Refreshed from the administrator check on each ControlRefreshServerSettings call that
		/// names this server and parses, before the selector is handled; it stays false until such
		/// a call arrives.
		/// </summary>
		public bool m_hasWritePermission;

		/// <summary>
		/// Set by Initialize; the scope node and snap-in console reached through it serve property
		/// pages, refresh triggers and console dialogs, so those handlers need Initialize to have
		/// run first.
		/// </summary>
		private FormView m_TPPrintFormView;

		/// <summary>
		/// Set once by SetServerName and not changed afterwards; it names the target of every WMI
		/// helper, must equal the sender of each refresh event, and is appended to the registry key
		/// for panel state.
		/// </summary>
		private string m_strServer;

		private bool m_IsWindows2008R2;

		private bool m_IsWindowsPre2008;

		private Panel panel_Header;

		private PictureBox pictureBox_Logo;

		private Label label_HeaderDesc;

		private TableLayoutPanel tableLayoutPanel1;

		private TASKPANEL collapsiblePanel_Events;

		private TASKPANEL collapsiblePanel_Services;

		private TASKPANEL collapsiblePanel_Settings;

		private ListView listView_Events;

		private ListView listView_Services;

		private ListView listView_Settings;

		private Panel panel_EventsListViewHeader;

		private Label label_EventsListViewHeader;

		private Label label_Refresh;

		private Label label_Desc;

		private ColumnHeader columnHeader_Level;

		private ColumnHeader columnHeader_EventID;

		private ColumnHeader columnHeader_DateTime;

		private ColumnHeader columnHeader_Source;

		private ColumnHeader columnHeader_DisplayName;

		private ColumnHeader columnHeader_ServiceName;

		private ColumnHeader columnHeader_Status;

		private ColumnHeader columnHeader_StartupType;

		private IContainer components;

		private ImageList imageList_EventViewer;

		private Panel panel_BottomLine;

		private ColumnHeader HeaderIcon;

		private ColumnHeader HeaderName;

		private ColumnHeader HeaderValue;

		/// <summary>
		/// Created in SetServerName; it is null until then, so event refreshes and the events
		/// panel's tasks depend on the server name being set.
		/// </summary>
		private TPEvents m_TPEvents;

		/// <summary>
		/// True only after the user confirmed the dependent services dialog in RequestServiceState;
		/// the worker passes it on for restarts alone.
		/// </summary>
		private bool m_DependentServicesActive;

		/// <summary>
		/// Name of the service the last RequestServiceState queued an action for; the worker reads
		/// it when the task runs, not when it was queued.
		/// </summary>
		private string m_SelectedServiceName;

		/// <summary>
		/// Created in SetServerName; RequestServiceState and the key handler index its buffered
		/// services by list view row, so rows and buffer must share one order.
		/// </summary>
		private TPServices m_TPServices;

		/// <summary>
		/// These three hold the localized texts written by GetSpoolerFlags, one per flag bit, and
		/// start as the off text from PostInitializeComponent; DisplaySpoolerFlags shows them only
		/// when no cluster is detected.
		/// </summary>
		private string m_SpoolerErrorStatus;

		private string m_SpoolerWarningStatus;

		private string m_SpoolerInformationStatus;

		/// <summary>
		/// Raw value from the last GetSpoolerFlags call, which may be the helper's error value.
		/// </summary>
		private int m_SpoolerFlagsValue;

		/// <summary>
		/// Filled by GetTrackingInfo: entry 0 is the status text shown in the settings list, where
		/// empty means an error row, 1 the database server, 2 the database, and 3 a numeric status
		/// that IsTrackingInfoEditable and SendConfiguration parse.
		/// </summary>
		private string[] m_TrackingInfo;

		/// <summary>
		/// Filled by GetThinShareInfo; its first three entries become the icon, name and value
		/// columns of that group's row.
		/// </summary>
		private object[] m_ThinShareInfo;

		/// <summary>
		/// Filled by GetLicenseServerInfo; entries 0 and 1 each supply the first three columns of
		/// one license server row.
		/// </summary>
		private object[][] m_LicSrvInfo;

		/// <summary>
		/// Read once in SetServerName; CLUSTER_NONE is the only state in which spooler flags and
		/// tracking database rows are drawn as editable, and the others grey them out.
		/// </summary>
		private CLUSTER_STATE m_ClusterState;

		/// <summary>
		/// Guards the static event subscriptions so Unregister and Register each act at most once
		/// in a row.
		/// </summary>
		private bool m_EventHandlerRemoved;

		private Image m_FilterImage;

		private ListViewGroup m_GroupSpoolerFlags;

		private ListViewGroup m_GroupTracking;

		private ListViewGroup m_GroupThinShare;

		private ListViewGroup m_GroupLicenseSrv;

		private JobHandler m_Jobs;

		private TASK taskGotoEventViewer;

		private TASK taskShowAllEvents;

		private TASK taskFilterEvents;

		private TASK taskShowEventProperties;

		private TASK taskGotoServicesViewer;

		private TASK taskStartService;

		private TASK taskStopService;

		private TASK taskRestartService;

		private TASK taskEditSettings;

		private TASK taskSendConfig;

		/// <summary>
		/// Set once the first refresh task has left the connection test block, whether or not the
		/// test failed; nothing in this class clears it, so the test runs once per control.
		/// </summary>
		private bool m_fConnErrChkHandled;

		/// <summary>
		/// Set when that single connection test fails; later refresh tasks then return from DoWork
		/// without fetching anything.
		/// </summary>
		private bool m_fConnErrOccured;

		/// <summary>
		/// Initial and maximum count of one make it a lock across worker threads, so one refresh
		/// task runs the connection test while others wait for its outcome.
		/// </summary>
		private Semaphore m_SemaphoreErrHandeled;

		/// <summary>
		/// These three mirror the panels' IsCollapsed values so DoWork can skip closed panels from
		/// the worker thread without reading the controls; LoadCollPanelStatus and the Collapsed
		/// handlers keep them current.
		/// </summary>
		private bool m_IsEventsCollapsed;

		private bool m_IsServicesCollapsed;

		private bool m_IsSettingsCollapsed;

		/// <summary>
		/// Name of the DWORD value holding the open panels as bits 1, 2 and 4.
		/// </summary>
		private const string REGVAL_COLLPANELSTATUS = "CollPanelStatus";

		/// <summary>
		/// Relative to HKEY_CURRENT_USER; the server name is appended, so each server keeps its own
		/// panel state.
		/// </summary>
		private const string REGKEY_MIROLIN = "Software\\DalroTo\\MiroLin\\";

		private RichTextBox RTB_Description;

		private TASK taskRefreshAll;

		private int SortColumn;

		/// <summary>
		/// Sorts the events list; the constructor starts it on column 2, the date and time column,
		/// descending, and the column click handler changes it.
		/// </summary>
		private EventListSorter m_EventSorter;

		/// <summary>
		/// Builds the job handler before InitializeComponent so its callbacks exist, then the
		/// controls, the event sorter and the localized tasks. If any step throws, the finally
		/// block disposes the base control before the exception leaves the constructor.
		/// m_Jobs.Owner points at this control until Initialize hands it the snap-in.
		/// </summary>
		public TPPrintControl2()
		{
			m_IsWindows2008R2 = false;
			m_IsWindowsPre2008 = false;
			m_TrackingInfo = null;
			m_EventHandlerRemoved = false;
			m_Jobs = null;
			m_fConnErrChkHandled = false;
			m_fConnErrOccured = false;
			m_SemaphoreErrHandeled = new Semaphore(1, 1);
			bool constructed = false;
			try
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 68, "Entering TPPrintControl2::CTOR");
				m_Jobs = new JobHandler(OnBackgroundWorker_DoWork, OnBackgroundWorker_ProgressChanged, OnBackgroundWorker_RunWorkerCompleted);
				InitializeComponent();
				listView_Events.ListViewItemSorter = (m_EventSorter = new EventListSorter());
				m_EventSorter.ColumnToSort = 2;
				m_EventSorter.OrderOfSort = SortOrder.Descending;
				PostInitializeComponent();
				m_Jobs.Owner = this;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Called only from Dispose(true); disposes the designer components and the job handler.
		/// </summary>
		private void ReleaseResources()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 96, "Entering TPPrintControl2::~TPPrintControl");
			if (components != null)
			{
				components.Dispose();
			}
			m_Jobs.Dispose();
		}

		/// <summary>
		/// Must run before any refresh. It casts the form view to TPPrintFormView, so another
		/// FormView type throws InvalidCastException, and subscribes to the root node's static
		/// events, which keep a reference to this control until UnregisterRefreshEventHandler
		/// removes them.
		/// </summary>
		public virtual void Initialize(FormView parentSelectionFormView)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 838, "Entering TPPrintControl2::Initialize");
			m_TPPrintFormView = (TPPrintFormView)parentSelectionFormView;
			CRootNode.RefreshEvent += ControlRefresh;
			CRootNode.RefreshServerSettingsEvent += ControlRefreshServerSettings;
			CRootNode.SetServerNameEvent += SetServerName;
			m_Jobs.Owner = m_TPPrintFormView.ScopeNode.SnapIn;
		}

		/// <summary>
		/// On the disposing path the finally block still calls base.Dispose(true) if
		/// ReleaseResources throws, and the return keeps base.Dispose(false) from running as well;
		/// the finalizer path calls only base.Dispose(false).
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseResources();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}

		/// <summary>
		/// Handler for the root node's server name event; the sender's ToString becomes the server
		/// name. Only the first call takes effect: once m_strServer is non-empty, later calls log
		/// and return, so the helpers are built once.
		/// </summary>
		public void SetServerName(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 938, "Entering TPPrintControl2::SetServerName");
			if (!string.IsNullOrEmpty(m_strServer))
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 943, "Empty server name");
				return;
			}
			try
			{
				m_strServer = sender.ToString();
				// An exception in any step below is logged and skips the steps after it, including
				// the services helper and the panel state load.
				m_TPEvents = new TPEvents(m_strServer, listView_Events, m_FilterImage, label_EventsListViewHeader, m_Jobs);
				m_IsWindows2008R2 = WMIMethods.IsServer2008R2OrAbove(m_strServer);
				m_IsWindowsPre2008 = WMIMethods.IsServerPre2008(m_strServer);
				CLUSTER_STATE clusterState = WMITrackingHelper.GetClusterState(m_strServer);
				m_ClusterState = clusterState;
				// An error state is only logged here; it is stored like any other state and later
				// compared against CLUSTER_NONE.
				if (CLUSTER_STATE.CLUSTER_ERROR == clusterState)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 974, "The cluster state request result in an error.");
				}
				else
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 978, $"Cluster state: {(int)clusterState}");
				}
				// When IsServerPre2008 reported true, the m_GroupThinShare header gets a
				// not-supported suffix; DisplayThinShareInfo also greys that row through
				// IsThinShareEditable.
				if (m_IsWindowsPre2008)
				{
					m_GroupThinShare.Header = (TPLOCALRES.GetString("GROUP_ThinShare") + " ") + TPLOCALRES.GetString("STRING_NotSupported2003");
				}
				// Takes the cluster state read above, so that state must be known before this
				// helper is built.
				m_TPServices = new TPServices(m_strServer, listView_Services, m_ClusterState);
				// The panel state is loaded before any refresh is queued, because DoWork skips
				// collapsed panels, and after the panels' handlers have what they use.
				LoadCollPanelStatus();
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1005, "Wrong sender ID for setting the server name. Message" + ex.Message);
			}
		}

		/// <summary>
		/// Root node refresh handler; only a sender whose string equals m_strServer, compared
		/// case-sensitively, is served, so views of other servers ignore it.
		/// </summary>
		public void ControlRefresh(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1013, "Entering TPPrintControl2::Refresh");
			string serverName = sender.ToString();
			if (string.Compare(serverName, m_strServer) != 0)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 1022, "Wrong source during control refresh.");
				return;
			}
			// Clears any earlier cancel request so the new tasks are not stopped at their first
			// check, and hands the job handler to the events helper before queuing.
			InitBackgroundWorker();
			m_TPEvents.SetBackgroundWorker(m_Jobs);
			// Three separate tasks: each passes DoWork's connection test gate, each redraws
			// through RunWorkerCompleted, and DoWork skips the fetch for a task whose panel is
			// collapsed.
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA, "PROGRESS_RefreshData", true);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_SERVICES, "PROGRESS_RefreshData", true);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_SETTINGS, "PROGRESS_RefreshData", true);
		}

		/// <summary>
		/// The sender must be a string array of server name and selector; a wrong type, a short
		/// array or a selector that is not an unsigned number is logged and ignored. Selector 0
		/// redraws all four settings groups from the stored fields; 1 to 4 reload spooler flags,
		/// tracking, m_ThinShareInfo or license server data into fields without redrawing; any
		/// other number does nothing beyond the permission check.
		/// </summary>
		public void ControlRefreshServerSettings(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 869, "Entering TPPrintControl2::ControlRefreshServerSettings");
			int selector = -1;
			try
			{
				string[] senderParts = (string[])sender;
				string serverName = senderParts[0];
				// uint.Parse rejects negative numbers, and a value above int.MaxValue matches no
				// case below.
				selector = (int)uint.Parse(senderParts[1]);
				if (string.Compare(serverName, m_strServer) != 0)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 884, "Wrong source during refreshing server settings.");
					return;
				}
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 890, "Refresh server settings sender object is not valid. Message: " + ex.Message);
				return;
			}
			// Updated before the switch, so even a selector with no case still refreshes the
			// field.
			bool hasWritePermission = (m_hasWritePermission = NativeMethods.IsAdministrator());
			if (!hasWritePermission)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 897, "Deactivating write permissions for server settings, because user is not admin.");
			}
			switch (selector)
			{
			case 0:
				UpdateDisplaySpoolerTrackingAndThinShare();
				break;
			case 1:
				UpdateSpoolerFlags();
				break;
			case 2:
				UpdateTrackingInfo();
				break;
			case 3:
				UpdateThinShareInfo();
				break;
			case 4:
				UpdateLicenseServerInfo();
				break;
			}
			// Keeps this control reachable until the handler has finished.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Removes the three static subscriptions made by Initialize; the flag makes a second call
		/// do nothing.
		/// </summary>
		public void UnregisterRefreshEventHandler()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2062, "Entering TPPrintControl2::UnregisterEventHandler");
			if (!m_EventHandlerRemoved)
			{
				CRootNode.RefreshEvent -= ControlRefresh;
				CRootNode.RefreshServerSettingsEvent -= ControlRefreshServerSettings;
				CRootNode.SetServerNameEvent -= SetServerName;
				m_EventHandlerRemoved = true;
			}
		}

		public void RegisterRefreshEventHandler()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2076, "Entering TPPrintControl2::RegisterEventHandler");
			// Re-adds what UnregisterRefreshEventHandler removed. The handlers Initialize added
			// are not added twice.
			if (m_EventHandlerRemoved)
			{
				CRootNode.RefreshEvent += ControlRefresh;
				CRootNode.RefreshServerSettingsEvent += ControlRefreshServerSettings;
				CRootNode.SetServerNameEvent += SetServerName;
				m_EventHandlerRemoved = false;
			}
		}

		/// <summary>
		/// True only when no cluster was detected; it gives the same answer as
		/// AreSpoolerFlagsEditable.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsNoCluster()
		{
			return AreSpoolerFlagsEditable();
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsAdministrator()
		{
			return NativeMethods.IsAdministrator();
		}

		public void AutoResizeAllColumns(ListView listView)
		{
			// A width of -2 sizes each column to fit its content and header.
			foreach (ColumnHeader column in listView.Columns)
			{
				column.Width = -2;
			}
		}

		/// <summary>
		/// UpdateSpoolerFlags, UpdateThinShareInfo, UpdateLicenseServerInfo and UpdateTrackingInfo
		/// each reload one field on the calling thread and draw nothing; the settings list changes
		/// only on a later redraw.
		/// </summary>
		public void UpdateSpoolerFlags()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1899, "Entering TPPrintControl2::UpdateSpoolerFlags");
			GetSpoolerFlags();
		}

		public void UpdateThinShareInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1917, "Entering TPPrintControl2::UpdateThinShareInfo");
			GetThinShareInfo();
		}

        public void UpdateLicenseServerInfo()
        {
            TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1926, "DalroTo::DotPrint::MiroLin::TPPrintControl2::UpdateLicenseServerInfo");
            GetLicenseServerInfo();
        }

		public void UpdateTrackingInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1908, "Entering TPPrintControl2::UpdateTrackingInfo");
			GetTrackingInfo();
		}

		/// <summary>
		/// Clears the settings list and redraws the groups in the same order as the progress
		/// handler, but inside one try, so an exception in one group drops the groups after it.
		/// </summary>
		public void UpdateDisplaySpoolerTrackingAndThinShare()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2021, "Entering TPPrintControl2::UpdateDisplaySpoolerAndTracking");
			try
			{
				listView_Settings.Items.Clear();
				DisplayLicenseServerInfo();
				DisplaySpoolerFlags();
				DisplayTrackingInfo();
				DisplayThinShareInfo();
			}
			catch (Exception ex)
			{
                TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 2033, "Exception while displaying listview items: {0}", new object[1]
				{
					ex.ToString()
				});
			}
		}

		/// <summary>
		/// Returns the stored array itself, null until GetTrackingInfo has run.
		/// </summary>
		public string[] GetStoredTrackingInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2041, "Entering TPPrintControl2::GetTrackingInfo");
			return m_TrackingInfo;
		}

		/// <summary>
		/// Rebuffers the services, then reports the same progress command the worker sends after
		/// buffering; ProgressChanged hands every report to m_TPServices first.
		/// </summary>
		public void UpdateServicesListView()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2445, "Entering TPPrintControl2::UpdateServicesListView");
			m_TPServices.BufferAllServices();
			ReportProgressToGUI(GetStrID((int)RecursiveServicesCommand.RESTART_SERVICES), "");
		}

		/// <summary>
		/// ServiceState 0 starts, 1 stops and 2 restarts the service selected in the services list;
		/// other values are logged and ignored. Nothing is queued when no row is selected, when the
		/// service is already in the requested state, when dependent services cannot be read, or
		/// when the user cancels the dependent services dialog.
		/// </summary>
		public void RequestServiceState(int ServiceState)
		{
			BACKGROUND_WORKER_TASKS BackGroundWorkerTask = default(BACKGROUND_WORKER_TASKS);
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1093, "Entering TPPrintControl2::RequestServiceState");
			string title = null;
			if (0 != ServiceState && 1 != ServiceState && 2 != ServiceState)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 1103, "Wrong service status requested");
				return;
			}
			int curListViewIndex = TPUtensils.GetCurListViewIndex(listView_Services);
			if (-1 == curListViewIndex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 1112, "No service selected.");
				MessageBox.Show(TPLOCALRES.GetString("MESSAGE_SelectService"), TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			ArrayList services = m_TPServices.GetServices();
			ManagementObject managementObject = null;
			try
			{
				// An index outside the buffered list, or a missing State property, ends in the
				// catch and abandons the request.
				managementObject = (ManagementObject)services[curListViewIndex];
				string state = managementObject.GetPropertyValue("State").ToString();
				switch (ServiceState)
				{
				case 0:
					// WMI State strings are compared exactly; a start request for a service whose
					// State is "Running" returns without queuing.
					if (state == "Start Pending" || state == "Running")
					{
						return;
					}
					BackGroundWorkerTask = BACKGROUND_WORKER_TASKS.BW_START_SERVICE;
					title = "PROGRESS_StartService";
					break;
				case 1:
					if (state == "Stopped" || state == "Stop Pending")
					{
						return;
					}
					BackGroundWorkerTask = BACKGROUND_WORKER_TASKS.BW_STOP_SERVICE;
					title = "PROGRESS_StopService";
					break;
				case 2:
					BackGroundWorkerTask = BACKGROUND_WORKER_TASKS.BW_RESTART_SERVICE;
					title = "PROGRESS_RestartService";
					break;
				}
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1168, "Failed to change the selected service status. Message: " + ex.Message);
				return;
			}
			// Only stop and restart look for dependent services; the flag is reset first so an
			// earlier confirmation does not reach this request when there are no dependents.
			if (1 == ServiceState || 2 == ServiceState)
			{
				m_DependentServicesActive = false;
				RecursiveServicesManager recursiveServicesManager = new RecursiveServicesManager(managementObject.GetPropertyValue("Name").ToString(), m_strServer, m_Jobs);
				if (!recursiveServicesManager.GetDependentServicesFromMainService())
				{
					MessageBox.Show(this, recursiveServicesManager.GetErrorMessage(), TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				if (recursiveServicesManager.GetDependentServicesList().Count > 0)
				{
					// The dialog mode is 1 for a stop and 0 for a restart; only OK lets the action
					// continue, and it marks the dependents as confirmed.
					DependentServicesDialog dependentServicesDialog = ((1 != ServiceState) ? new DependentServicesDialog(0, managementObject.GetPropertyValue("DisplayName").ToString()) : new DependentServicesDialog(1, managementObject.GetPropertyValue("DisplayName").ToString()));
					dependentServicesDialog.SetServiceList(recursiveServicesManager.GetDependentServicesList());
					if (dependentServicesDialog.ShowDialog() == DialogResult.OK)
					{
						m_DependentServicesActive = true;
					}
					else
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1224, "Dependent services dialog canceled.");
						return;
					}
				}
			}
			// Stored only after all checks pass.
			m_SelectedServiceName = managementObject.GetPropertyValue("Name").ToString();
			InitBackgroundWorker();
			m_Jobs.AddTask(BackGroundWorkerTask, title, true);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsWindows2008R2()
		{
			return m_IsWindows2008R2;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsWindowsPre2008()
		{
			return m_IsWindowsPre2008;
		}

		/// <summary>
		/// Editable only when IsServerPre2008 was false and IsRemoteVersionThinShareCompatible
		/// returns true; that check reads the remote version each time it is called.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsThinShareEditable()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1825, "DalroTo::DotPrint::MiroLin::TPPrintControl2::IsThinShareEditable");
			TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1827, "IsWindowsPre2008: {0}, IsRemoteVersionThinShareCompatible: {1}", IsWindowsPre2008(), IsRemoteVersionThinShareCompatible());
			return !IsWindowsPre2008() && IsRemoteVersionThinShareCompatible();
		}

		public FormView GetParentView()
		{
			return m_TPPrintFormView;
		}

		protected void SetRefreshDateAndTime()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1713, "Entering TPPrintControl2::SetRefreshDateandTime");
			DateTime now = DateTime.Now;
			// The "G" format gives short date and long time in the current culture.
			label_Refresh.Text = string.Format("{0} {1}", TPLOCALRES.GetString("STRING_lastRefresh"), now.ToString("G"));
		}

		/// <summary>
		/// Clears a pending cancel so tasks queued next are not stopped at their first cancellation
		/// check.
		/// </summary>
		protected void InitBackgroundWorker()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1253, "Entering TPPrintControl2::InitBackgroundWorker");
			m_Jobs.CancellationPending = false;
		}

		/// <summary>
		/// Runs each queued task on the job handler's worker; an argument that is not a
		/// BackgroundTask is ignored. Refresh tasks first pass the one-time connection test, then
		/// the task type picks the data to fetch, skipping panels whose collapse flag is set, and
		/// after each fetch a progress command asks for a redraw. Each cancellation check sets
		/// e.Cancel, cleans up localization and returns; exceptions are logged and do not leave the
		/// handler.
		/// </summary>
		protected void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1271, "Entering TPPrintControl2::OnBackgroundWorker_DoWork");
			// UI culture is per thread, so the worker sets its own and initializes the localized
			// resources before reading any string; a failed initialization throws into the catch
			// below.
			TPLOCAL.SetCurrentUICulture(false);
			try
			{
				if (!TPLOCALRES.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
				{
					throw new Exception("Localization failed!");
				}
				BackgroundTask backgroundTask = null;
				if (!(e.Argument is BackgroundTask))
				{
					return;
				}
				backgroundTask = (BackgroundTask)e.Argument;
				BACKGROUND_WORKER_TASKS taskType = backgroundTask.TaskType;
				if (taskType == BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA || taskType == BACKGROUND_WORKER_TASKS.BW_REFRESH_SERVICES || taskType == BACKGROUND_WORKER_TASKS.BW_REFRESH_SETTINGS)
				{
					// WaitOne without a timeout blocks until the refresh task holding the
					// semaphore releases it.
					if (m_SemaphoreErrHandeled.WaitOne())
					{
						try
						{
							// Only the first refresh task tests the connection; on failure it
							// reports command 4, shows the error over the topmost window and
							// cancels, and later refresh tasks see m_fConnErrOccured and return.
							if (!m_fConnErrChkHandled)
							{
								string connectionError = WMITrackingHelper.TestConnection(m_strServer);
								if (!string.IsNullOrEmpty(connectionError))
								{
									m_fConnErrOccured = true;
									ReportProgressToGUI(GetStrID(4), "");
									MessageBox.Show(TopMostForm.get(), connectionError, TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.None);
									TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1316, "Background worker cancelled in DoWork, test connection failed.");
									e.Cancel = true;
									TPLOCALRES.Cleanup();
									return;
								}
							}
							else if (m_fConnErrOccured)
							{
								TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1325, "Background thread exits DoWork, because an connection test error occured...");
								return;
							}
						}
						finally
						{
							// Runs on every way out of the block, including the early returns, so
							// the test is marked done and the semaphore is released.
							m_fConnErrChkHandled = true;
							m_SemaphoreErrHandeled.Release();
						}
					}
				}
				// BW_REFRESH_DATA fetches event log entries; command 1 asks ProgressChanged to
				// redraw the events list before the cancel check.
				if (backgroundTask.TaskType == BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA && !m_IsEventsCollapsed)
				{
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_RefreshEventLogs"));
					m_TPEvents.GetEventLog();
					ReportProgressToGUI(GetStrID(1), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1346, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
				}
				// BW_REFRESH_SERVICES rebuffers the services and reports the command that
				// ProgressChanged passes to m_TPServices.
				if (backgroundTask.TaskType == BACKGROUND_WORKER_TASKS.BW_REFRESH_SERVICES && !m_IsServicesCollapsed)
				{
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_RefreshServices"));
					m_TPServices.BufferAllServices();
					ReportProgressToGUI(GetStrID((int)RecursiveServicesCommand.RESTART_SERVICES), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1363, "Background worker canceled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
				}
				switch (backgroundTask.TaskType)
				{
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_SETTINGS:
					if (m_IsSettingsCollapsed)
					{
						break;
					}
					// The four settings fetches run as license server, spooler flags, tracking,
					// then m_ThinShareInfo, each followed by command 3, which redraws the whole
					// settings list; a cancel between them leaves the later fields as they were.
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_LicenseSettings"));
					GetLicenseServerInfo();
					ReportProgressToGUI(GetStrID(3), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1380, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_SpoolerEvents"));
					GetSpoolerFlags();
					ReportProgressToGUI(GetStrID(3), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1392, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_Tracking"));
					GetTrackingInfo();
					ReportProgressToGUI(GetStrID(3), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1404, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
					ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_Tracking"));
					GetThinShareInfo();
					ReportProgressToGUI(GetStrID(3), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1416, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
					break;
				// Fetches the same event data as BW_REFRESH_DATA, but skips the connection test
				// gate because it is not one of the three refresh types.
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_EVENTS:
					if (!m_IsEventsCollapsed)
					{
						ReportProgressToGUI(GetStrID(0), TPLOCALRES.GetString("PROGRESS_RefreshEventLogs"));
						m_TPEvents.GetEventLog();
						ReportProgressToGUI(GetStrID(1), "");
						if (m_Jobs.CancellationPending)
						{
							TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1434, "Background worker cancelled in DoWork");
							e.Cancel = true;
							TPLOCALRES.Cleanup();
							return;
						}
					}
					break;
				// Start and stop run only when the services panel is open; the result goes into
				// the task for RunWorkerCompleted, and the list is rebuffered so the new state
				// shows.
				case BACKGROUND_WORKER_TASKS.BW_START_SERVICE:
					if (!m_IsServicesCollapsed)
					{
						backgroundTask.Succeeded = m_TPServices.StartService(m_SelectedServiceName, m_Jobs);
						m_TPServices.BufferAllServices();
						ReportProgressToGUI(GetStrID((int)RecursiveServicesCommand.RESTART_SERVICES), "");
						if (m_Jobs.CancellationPending)
						{
							TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1451, "Background worker cancelled in DoWork");
							e.Cancel = true;
							TPLOCALRES.Cleanup();
							return;
						}
					}
					break;
				case BACKGROUND_WORKER_TASKS.BW_STOP_SERVICE:
					if (!m_IsServicesCollapsed)
					{
						backgroundTask.Succeeded = m_TPServices.StopService(m_SelectedServiceName, m_Jobs);
						m_TPServices.BufferAllServices();
						ReportProgressToGUI(GetStrID((int)RecursiveServicesCommand.RESTART_SERVICES), "");
						if (m_Jobs.CancellationPending)
						{
							TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1468, "Background worker cancelled in DoWork");
							e.Cancel = true;
							TPLOCALRES.Cleanup();
							return;
						}
					}
					break;
				// Restart runs whatever the services panel state, and passes on whether dependent
				// services were confirmed.
				case BACKGROUND_WORKER_TASKS.BW_RESTART_SERVICE:
					backgroundTask.Succeeded = m_TPServices.RestartService(m_SelectedServiceName, m_DependentServicesActive, m_Jobs);
					m_TPServices.BufferAllServices();
					ReportProgressToGUI(GetStrID((int)RecursiveServicesCommand.RESTART_SERVICES), "");
					if (m_Jobs.CancellationPending)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1487, "Background worker cancelled in DoWork");
						e.Cancel = true;
						TPLOCALRES.Cleanup();
						return;
					}
					break;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged with their stack trace; e.Cancel stays false for them.
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1497, "Background worker exception occured. Message: " + ex.Message);
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1498, ex.StackTrace);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Reads the BackgroundTask from e.Result; any other result does nothing. Refresh tasks
		/// redraw the events list, and the three general refresh types also stamp the last refresh
		/// label, even when cancelled. Service actions show m_TPServices' error message when the
		/// task's Succeeded is false.
		/// </summary>
		protected void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1506, "Entering TPPrintControl2::OnBackgroundWorker_RunWorkerCompleted");
			if (e.Result is BackgroundTask)
			{
				BackgroundTask backgroundTask = (BackgroundTask)e.Result;
				switch (backgroundTask.TaskType)
				{
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA:
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_SERVICES:
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_SETTINGS:
					m_TPEvents.DisplayEvents();
					SetRefreshDateAndTime();
					if (e.Cancelled)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1526, "Refresh data was canceled");
					}
					break;
				case BACKGROUND_WORKER_TASKS.BW_REFRESH_EVENTS:
					m_TPEvents.DisplayEvents();
					if (e.Cancelled)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1534, "Refresh event data was canceled");
					}
					break;
				case BACKGROUND_WORKER_TASKS.BW_START_SERVICE:
				case BACKGROUND_WORKER_TASKS.BW_STOP_SERVICE:
				case BACKGROUND_WORKER_TASKS.BW_RESTART_SERVICE:
					if (e.Cancelled)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1542, "Service action was canceled");
					}
					// Locks on m_TPServices while reading its error message; the finally releases
					// the lock after the break leaves the switch.
					Monitor.Enter(m_TPServices);
					try
					{
						if (!backgroundTask.Succeeded)
						{
							MessageBox.Show(this, m_TPServices.GetErrorMessage(), TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1552, m_TPServices.GetErrorMessage());
						}
						break;
					}
					finally
					{
						Monitor.Exit(m_TPServices);
					}
				}
				GC.KeepAlive(this);
			}
			else
			{
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// UserState is the two-string array from ReportProgressToGUI, entry 0 the command, and
		/// every report first goes to m_TPServices.ProgressChanged. Command 1 redraws events and
		/// command 3 redraws all settings groups; when called off the control's thread the handler
		/// re-invokes itself synchronously on it. Other commands end after the services hook.
		/// </summary>
		protected void OnBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1629, "Entering TPPrintControl2::OnBackgroundWorker_ProgressChanged");
			m_TPServices.ProgressChanged(e);
			string[] commandAndTitle = (string[])e.UserState;
			if (string.IsNullOrEmpty(commandAndTitle[0]))
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1639, "No background worker command received.");
				return;
			}
			switch (int.Parse(commandAndTitle[0]))
			{
			case 1:
				if (InvokeRequired)
				{
					Invoke(new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged), sender, e);
				}
				else
				{
					m_TPEvents.DisplayEvents();
				}
				break;
			case 3:
				// Drawn on the control's thread, once: each report redraws all settings rows.
				if (InvokeRequired)
				{
					Invoke(new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged), sender, e);
					break;
				}
				// Each group has its own try, so a failure in one still lets the later groups
				// appear.
				listView_Settings.Items.Clear();
				try
				{
					DisplayLicenseServerInfo();
				}
				catch (Exception ex)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1678, "Could not display license server info: {0}", new object[1]
					{
						ex.ToString()
					});
				}
				try
				{
					DisplaySpoolerFlags();
				}
				catch (Exception ex2)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1686, "Could not display spooler flags: {0}", new object[1]
					{
						ex2.ToString()
					});
				}
				try
				{
					DisplayTrackingInfo();
				}
				catch (Exception ex3)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1694, "Could not display tracking info: {0}", new object[1]
					{
						ex3.ToString()
					});
				}
				try
				{
					DisplayThinShareInfo();
				}
				catch (Exception ex4)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1702, "Could not display thinshare info: {0}", new object[1]
					{
						ex4.ToString()
					});
				}
				break;
			}
		}

		/// <summary>
		/// Resets each custom width to 0 so TaskListWidth reports the panel's own width, takes the
		/// largest of the three with a floor of 160, and gives it to all panels so their task
		/// columns line up. Content width is the services panel width minus 50 minus that width:
		/// task widths 140, 180 and 170 on an 800 wide panel give 180 and a content width of 570.
		/// </summary>
		protected void UpdateTaskWidthList()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1592, "Entering TPPrintControl2::UpdateTaskWidthList");
			collapsiblePanel_Events.CustomTaskListWidth = 0;
			collapsiblePanel_Services.CustomTaskListWidth = 0;
			collapsiblePanel_Settings.CustomTaskListWidth = 0;
			int taskListWidth = Math.Max(160, collapsiblePanel_Events.TaskListWidth);
			taskListWidth = Math.Max(taskListWidth, collapsiblePanel_Services.TaskListWidth);
			taskListWidth = Math.Max(taskListWidth, collapsiblePanel_Settings.TaskListWidth);
			collapsiblePanel_Events.CustomTaskListWidth = taskListWidth;
			collapsiblePanel_Services.CustomTaskListWidth = taskListWidth;
			collapsiblePanel_Settings.CustomTaskListWidth = taskListWidth;
			int contentWidthOffset = -50 - taskListWidth;
			panel_EventsListViewHeader.Width = collapsiblePanel_Services.Width + contentWidthOffset;
			listView_Events.Width = collapsiblePanel_Services.Width + contentWidthOffset;
			listView_Services.Width = collapsiblePanel_Services.Width + contentWidthOffset;
			RTB_Description.Width = collapsiblePanel_Services.Width + contentWidthOffset;
			listView_Settings.Width = collapsiblePanel_Services.Width + contentWidthOffset;
			AutoResizeAllColumns(listView_Events);
			AutoResizeAllColumns(listView_Services);
		}

		/// <summary>
		/// Each collapsible panel wires both Expanded and Collapsed to its *_Collapsed handler,
		/// which reads IsCollapsed to tell them apart; listView_Settings starts with one group from
		/// resources, so groups added later begin at index 1.
		/// </summary>
		private void InitializeComponent()
		{
			components = new global::System.ComponentModel.Container();
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(TPPrintControl2));
			panel_Header = new global::System.Windows.Forms.Panel();
			panel_BottomLine = new global::System.Windows.Forms.Panel();
			label_HeaderDesc = new global::System.Windows.Forms.Label();
			pictureBox_Logo = new global::System.Windows.Forms.PictureBox();
			tableLayoutPanel1 = new global::System.Windows.Forms.TableLayoutPanel();
			collapsiblePanel_Services = new global::DalroTo.Common.UIComponents.CollapsiblePanel();
			RTB_Description = new global::System.Windows.Forms.RichTextBox();
			listView_Services = new global::System.Windows.Forms.ListView();
			columnHeader_DisplayName = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_ServiceName = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_Status = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_StartupType = new global::System.Windows.Forms.ColumnHeader();
			imageList_EventViewer = new global::System.Windows.Forms.ImageList(components);
			label_Desc = new global::System.Windows.Forms.Label();
			collapsiblePanel_Events = new global::DalroTo.Common.UIComponents.CollapsiblePanel();
			panel_EventsListViewHeader = new global::System.Windows.Forms.Panel();
			label_EventsListViewHeader = new global::System.Windows.Forms.Label();
			listView_Events = new global::System.Windows.Forms.ListView();
			columnHeader_Level = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_EventID = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_DateTime = new global::System.Windows.Forms.ColumnHeader();
			columnHeader_Source = new global::System.Windows.Forms.ColumnHeader();
			collapsiblePanel_Settings = new global::DalroTo.Common.UIComponents.CollapsiblePanel();
			listView_Settings = new global::System.Windows.Forms.ListView();
			label_Refresh = new global::System.Windows.Forms.Label();
			panel_Header.SuspendLayout();
			((global::System.ComponentModel.ISupportInitialize)pictureBox_Logo).BeginInit();
			tableLayoutPanel1.SuspendLayout();
			collapsiblePanel_Services.SuspendLayout();
			collapsiblePanel_Events.SuspendLayout();
			panel_EventsListViewHeader.SuspendLayout();
			collapsiblePanel_Settings.SuspendLayout();
			SuspendLayout();
			panel_Header.BackColor = global::System.Drawing.Color.Transparent;
			panel_Header.Controls.Add(panel_BottomLine);
			panel_Header.Controls.Add(label_HeaderDesc);
			panel_Header.Controls.Add(pictureBox_Logo);
			resources.ApplyResources(panel_Header, "panel_Header");
			panel_Header.MinimumSize = new global::System.Drawing.Size(550, 0);
			panel_Header.Name = "panel_Header";
			panel_BottomLine.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(panel_BottomLine, "panel_BottomLine");
			panel_BottomLine.Name = "panel_BottomLine";
			resources.ApplyResources(label_HeaderDesc, "label_HeaderDesc");
			label_HeaderDesc.Name = "label_HeaderDesc";
			resources.ApplyResources(pictureBox_Logo, "pictureBox_Logo");
			pictureBox_Logo.Name = "pictureBox_Logo";
			pictureBox_Logo.TabStop = false;
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.BackColor = global::System.Drawing.Color.Transparent;
			tableLayoutPanel1.Controls.Add(collapsiblePanel_Services, 0, 1);
			tableLayoutPanel1.Controls.Add(collapsiblePanel_Events, 0, 0);
			tableLayoutPanel1.Controls.Add(collapsiblePanel_Settings, 0, 2);
			tableLayoutPanel1.Controls.Add(label_Refresh, 0, 3);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.TabStop = true;
			collapsiblePanel_Services.AdditionalGlyphImage = null;
			collapsiblePanel_Services.AnimationDelay = 30u;
			collapsiblePanel_Services.BackColor = global::System.Drawing.Color.Transparent;
			collapsiblePanel_Services.BoldText = "DalroTo Related Services";
			collapsiblePanel_Services.Controls.Add(RTB_Description);
			collapsiblePanel_Services.Controls.Add(listView_Services);
			collapsiblePanel_Services.Controls.Add(label_Desc);
			collapsiblePanel_Services.CustomTaskListWidth = 0;
			resources.ApplyResources(collapsiblePanel_Services, "collapsiblePanel_Services");
			collapsiblePanel_Services.GradientEnabled = false;
			collapsiblePanel_Services.HelpGlyphImage = (global::System.Drawing.Image)resources.GetObject("collapsiblePanel_Services.HelpGlyphImage");
			collapsiblePanel_Services.HelpText = "";
			collapsiblePanel_Services.MinimumSize = new global::System.Drawing.Size(400, 45);
			collapsiblePanel_Services.Name = "collapsiblePanel_Services";
			collapsiblePanel_Services.NormalText = "";
			collapsiblePanel_Services.PanelBorder = DalroTo.Common.UIComponents.CollapsiblePanel.PanelBorderStyle.NoBorder;
			collapsiblePanel_Services.ShowHelpGlyph = false;
			collapsiblePanel_Services.TabStop = true;
			collapsiblePanel_Services.ItemsSizeChanged += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelItemsSizeChangedEventHandler(collapsiblePanel_Services_ItemsSizeChanged);
			collapsiblePanel_Services.Expanded += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelExpandedEventHandler(collapsiblePanel_Services_Collapsed);
			collapsiblePanel_Services.TaskClicked += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelTaskClickedEventHandler(collapsiblePanel_Services_TaskClicked);
			collapsiblePanel_Services.Collapsed += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelCollapsedEventHandler(collapsiblePanel_Services_Collapsed);
			collapsiblePanel_Services.MouseUp += new global::System.Windows.Forms.MouseEventHandler(collapsiblePanel_Services_MouseUp);
			resources.ApplyResources(RTB_Description, "RTB_Description");
			RTB_Description.BackColor = global::System.Drawing.SystemColors.Window;
			RTB_Description.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
			RTB_Description.Name = "RTB_Description";
			RTB_Description.ReadOnly = true;
			RTB_Description.TabStop = false;
			RTB_Description.Enter += new global::System.EventHandler(RTB_Description_Enter);
			resources.ApplyResources(listView_Services, "listView_Services");
			listView_Services.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			listView_Services.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[4]
			{
				columnHeader_DisplayName,
				columnHeader_ServiceName,
				columnHeader_Status,
				columnHeader_StartupType
			});
			listView_Services.FullRowSelect = true;
			listView_Services.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			listView_Services.HideSelection = false;
			listView_Services.MultiSelect = false;
			listView_Services.Name = "listView_Services";
			listView_Services.SmallImageList = imageList_EventViewer;
			listView_Services.UseCompatibleStateImageBehavior = false;
			listView_Services.View = global::System.Windows.Forms.View.Details;
			listView_Services.MouseUp += new global::System.Windows.Forms.MouseEventHandler(listView_Services_MouseUp);
			listView_Services.KeyUp += new global::System.Windows.Forms.KeyEventHandler(listView_Services_KeyUp);
			listView_Services.Click += new global::System.EventHandler(listView_Services_Click);
			resources.ApplyResources(columnHeader_DisplayName, "columnHeader_DisplayName");
			resources.ApplyResources(columnHeader_ServiceName, "columnHeader_ServiceName");
			resources.ApplyResources(columnHeader_Status, "columnHeader_Status");
			resources.ApplyResources(columnHeader_StartupType, "columnHeader_StartupType");
			imageList_EventViewer.ColorDepth = global::System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(imageList_EventViewer, "imageList_EventViewer");
			imageList_EventViewer.TransparentColor = global::System.Drawing.Color.Transparent;
			resources.ApplyResources(label_Desc, "label_Desc");
			label_Desc.Name = "label_Desc";
			collapsiblePanel_Events.AdditionalGlyphImage = null;
			collapsiblePanel_Events.AnimationDelay = 30u;
			collapsiblePanel_Events.BackColor = global::System.Drawing.Color.Transparent;
			collapsiblePanel_Events.BoldText = "Events";
			collapsiblePanel_Events.Controls.Add(panel_EventsListViewHeader);
			collapsiblePanel_Events.Controls.Add(listView_Events);
			collapsiblePanel_Events.CustomTaskListWidth = 0;
			resources.ApplyResources(collapsiblePanel_Events, "collapsiblePanel_Events");
			collapsiblePanel_Events.GradientEnabled = false;
			collapsiblePanel_Events.HelpGlyphImage = (global::System.Drawing.Image)resources.GetObject("collapsiblePanel_Events.HelpGlyphImage");
			collapsiblePanel_Events.HelpText = "";
			collapsiblePanel_Events.MinimumSize = new global::System.Drawing.Size(400, 45);
			collapsiblePanel_Events.Name = "collapsiblePanel_Events";
			collapsiblePanel_Events.NormalText = "";
			collapsiblePanel_Events.PanelBorder = DalroTo.Common.UIComponents.CollapsiblePanel.PanelBorderStyle.NoBorder;
			collapsiblePanel_Events.ShowHelpGlyph = false;
			collapsiblePanel_Events.TabStop = true;
			collapsiblePanel_Events.ItemsSizeChanged += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelItemsSizeChangedEventHandler(collapsiblePanel_Events_ItemsSizeChanged);
			collapsiblePanel_Events.Expanded += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelExpandedEventHandler(collapsiblePanel_Events_Collapsed);
			collapsiblePanel_Events.TaskClicked += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelTaskClickedEventHandler(collapsiblePanel_Events_TaskClicked);
			collapsiblePanel_Events.Collapsed += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelCollapsedEventHandler(collapsiblePanel_Events_Collapsed);
			collapsiblePanel_Events.MouseUp += new global::System.Windows.Forms.MouseEventHandler(collapsiblePanel_Events_MouseUp);
			resources.ApplyResources(panel_EventsListViewHeader, "panel_EventsListViewHeader");
			panel_EventsListViewHeader.BackColor = global::System.Drawing.SystemColors.Control;
			panel_EventsListViewHeader.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			panel_EventsListViewHeader.Controls.Add(label_EventsListViewHeader);
			panel_EventsListViewHeader.Name = "panel_EventsListViewHeader";
			resources.ApplyResources(label_EventsListViewHeader, "label_EventsListViewHeader");
			label_EventsListViewHeader.Name = "label_EventsListViewHeader";
			listView_Events.AllowColumnReorder = true;
			resources.ApplyResources(listView_Events, "listView_Events");
			listView_Events.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			listView_Events.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[4]
			{
				columnHeader_Level,
				columnHeader_EventID,
				columnHeader_DateTime,
				columnHeader_Source
			});
			listView_Events.FullRowSelect = true;
			listView_Events.HideSelection = false;
			listView_Events.MultiSelect = false;
			listView_Events.Name = "listView_Events";
			listView_Events.SmallImageList = imageList_EventViewer;
			listView_Events.UseCompatibleStateImageBehavior = false;
			listView_Events.View = global::System.Windows.Forms.View.Details;
			listView_Events.ItemActivate += new global::System.EventHandler(listView_Events_DoubleClick);
			listView_Events.MouseUp += new global::System.Windows.Forms.MouseEventHandler(listView_Events_MouseUp);
			listView_Events.ColumnClick += new global::System.Windows.Forms.ColumnClickEventHandler(listView_Events_ColumnClick);
			resources.ApplyResources(columnHeader_Level, "columnHeader_Level");
			resources.ApplyResources(columnHeader_EventID, "columnHeader_EventID");
			resources.ApplyResources(columnHeader_DateTime, "columnHeader_DateTime");
			resources.ApplyResources(columnHeader_Source, "columnHeader_Source");
			collapsiblePanel_Settings.AdditionalGlyphImage = null;
			collapsiblePanel_Settings.AnimationDelay = 30u;
			collapsiblePanel_Settings.BackColor = global::System.Drawing.Color.Transparent;
			collapsiblePanel_Settings.BoldText = "Server Settings";
			collapsiblePanel_Settings.Controls.Add(listView_Settings);
			collapsiblePanel_Settings.CustomTaskListWidth = 0;
			resources.ApplyResources(collapsiblePanel_Settings, "collapsiblePanel_Settings");
			collapsiblePanel_Settings.GradientEnabled = false;
			collapsiblePanel_Settings.HelpGlyphImage = (global::System.Drawing.Image)resources.GetObject("collapsiblePanel_Settings.HelpGlyphImage");
			collapsiblePanel_Settings.HelpText = "";
			collapsiblePanel_Settings.MinimumSize = new global::System.Drawing.Size(400, 45);
			collapsiblePanel_Settings.Name = "collapsiblePanel_Settings";
			collapsiblePanel_Settings.NormalText = "";
			collapsiblePanel_Settings.PanelBorder = DalroTo.Common.UIComponents.CollapsiblePanel.PanelBorderStyle.NoBorder;
			collapsiblePanel_Settings.ShowHelpGlyph = false;
			collapsiblePanel_Settings.TabStop = true;
			collapsiblePanel_Settings.ItemsSizeChanged += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelItemsSizeChangedEventHandler(collapsiblePanel_Settings_ItemsSizeChanged);
			collapsiblePanel_Settings.Expanded += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelExpandedEventHandler(collapsiblePanel_Settings_Collapsed);
			collapsiblePanel_Settings.TaskClicked += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelTaskClickedEventHandler(collapsiblePanel_Settings_TaskClicked);
			collapsiblePanel_Settings.Collapsed += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelCollapsedEventHandler(collapsiblePanel_Settings_Collapsed);
			collapsiblePanel_Settings.MouseUp += new global::System.Windows.Forms.MouseEventHandler(collapsiblePanel_Settings_MouseUp);
			resources.ApplyResources(listView_Settings, "listView_Settings");
			listView_Settings.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
			listView_Settings.FullRowSelect = true;
			listView_Settings.Groups.AddRange(new global::System.Windows.Forms.ListViewGroup[1]
			{
				(global::System.Windows.Forms.ListViewGroup)resources.GetObject("listView_Settings.Groups")
			});
			listView_Settings.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.None;
			listView_Settings.Name = "listView_Settings";
			listView_Settings.SmallImageList = imageList_EventViewer;
			listView_Settings.UseCompatibleStateImageBehavior = false;
			listView_Settings.View = global::System.Windows.Forms.View.Details;
			listView_Settings.ItemActivate += new global::System.EventHandler(listView_Settings_DoubleClick);
			listView_Settings.MouseClick += new global::System.Windows.Forms.MouseEventHandler(listView_Settings_MouseClick);
			listView_Settings.MouseUp += new global::System.Windows.Forms.MouseEventHandler(listView_Settings_MouseUp);
			listView_Settings.MouseMove += new global::System.Windows.Forms.MouseEventHandler(listView_Settings_MouseMove);
			resources.ApplyResources(label_Refresh, "label_Refresh");
			label_Refresh.Name = "label_Refresh";
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			BackColor = global::System.Drawing.SystemColors.Window;
			base.Controls.Add(tableLayoutPanel1);
			base.Controls.Add(panel_Header);
			base.Name = "TPPrintControl2";
			panel_Header.ResumeLayout(false);
			((global::System.ComponentModel.ISupportInitialize)pictureBox_Logo).EndInit();
			tableLayoutPanel1.ResumeLayout(false);
			collapsiblePanel_Services.ResumeLayout(false);
			collapsiblePanel_Services.PerformLayout();
			collapsiblePanel_Events.ResumeLayout(false);
			panel_EventsListViewHeader.ResumeLayout(false);
			panel_EventsListViewHeader.PerformLayout();
			collapsiblePanel_Settings.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Runs after InitializeComponent and before the server is known. Task tags "0" to "10" are
		/// the numbers the TaskClicked handlers parse: events get 0 to 3, services 4 to 7, settings
		/// 8 to 10. Settings groups are added as license server, spooler flags, tracking, then
		/// m_GroupThinShare, and that order sets the page index in
		/// ShowTrackingSpoolerAndThinShareProperties. The right padding leaves room for a vertical
		/// scroll bar, and auto-sized rows follow each panel's height.
		/// </summary>
		private void PostInitializeComponent()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 217, "Entering TPPrintControl2::PostInitializeComponent");
			SuspendLayout();
			collapsiblePanel_Events.BoldText = TPLOCALRES.GetString("HEADER_CollapsiblePanel_Events");
			collapsiblePanel_Services.BoldText = TPLOCALRES.GetString("HEADER_CollapsiblePanel_Services");
			collapsiblePanel_Settings.BoldText = TPLOCALRES.GetString("HEADER_ServerSettings");
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("eventlogError"));
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("eventlogWarn"));
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("eventlogInfo"));
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("services7"));
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("Stopped"));
			imageList_EventViewer.Images.Add((Icon)TPLOCALRES.GetObject("ListViewIcon"));
			Padding padding = tableLayoutPanel1.Padding;
			padding.Right = SystemInformation.VerticalScrollBarWidth;
			tableLayoutPanel1.Padding = padding;
			ResourceManager resourceManager = new ResourceManager("DalroTo.DotPrint.MiroLin.MiroLin", Assembly.GetExecutingAssembly());
			taskGotoEventViewer = new TASK(((Icon)resourceManager.GetObject("eventlog")).ToBitmap(), TPLOCALRES.GetString("STRING_Go_to_Event_Viewer"), "0");
			taskShowAllEvents = new TASK(((Icon)resourceManager.GetObject("Event2")).ToBitmap(), TPLOCALRES.GetString("STRING_Show_all_Events"), "1");
			taskFilterEvents = new TASK(((Icon)resourceManager.GetObject("eventfilter_16")).ToBitmap(), TPLOCALRES.GetString("STRING_Filter_Events"), "2");
			taskShowEventProperties = new TASK(((Icon)resourceManager.GetObject("PropertiesHS")).ToBitmap(), TPLOCALRES.GetString("STRING_Properties"), "3");
			taskGotoServicesViewer = new TASK(((Icon)resourceManager.GetObject("services7")).ToBitmap(), TPLOCALRES.GetString("STRING_Services"), "4");
			taskStartService = new TASK(((Icon)resourceManager.GetObject("Start")).ToBitmap(), TPLOCALRES.GetString("STRING_Start"), "5");
			taskStopService = new TASK(((Icon)resourceManager.GetObject("Stop")).ToBitmap(), TPLOCALRES.GetString("STRING_Stop"), "6");
			taskRestartService = new TASK(((Icon)resourceManager.GetObject("Restart")).ToBitmap(), TPLOCALRES.GetString("STRING_Restart"), "7");
			taskEditSettings = new TASK(((Icon)resourceManager.GetObject("Edit")).ToBitmap(), TPLOCALRES.GetString("STRING_EditSettings"), "8");
			taskSendConfig = new TASK(((Icon)resourceManager.GetObject("group")).ToBitmap(), TPLOCALRES.GetString("STRING_SendConfiguration"), "9");
			taskRefreshAll = new TASK(((Icon)resourceManager.GetObject("Refresh")).ToBitmap(), TPLOCALRES.GetString("STRING_RefreshAll"), "10");
			collapsiblePanel_Events.AddTask(taskGotoEventViewer);
			collapsiblePanel_Events.AddTask(taskShowAllEvents);
			collapsiblePanel_Events.AddTask(taskFilterEvents);
			collapsiblePanel_Events.AddTask(taskShowEventProperties);
			collapsiblePanel_Services.AddTask(taskGotoServicesViewer);
			collapsiblePanel_Services.AddTask(taskStartService);
			collapsiblePanel_Services.AddTask(taskStopService);
			collapsiblePanel_Services.AddTask(taskRestartService);
			collapsiblePanel_Settings.AddTask(taskEditSettings);
			collapsiblePanel_Settings.AddTask(taskSendConfig);
			collapsiblePanel_Settings.AddTask(taskRefreshAll);
			collapsiblePanel_Events.CustomTaskListWidth = 200;
			collapsiblePanel_Services.CustomTaskListWidth = 200;
			collapsiblePanel_Settings.CustomTaskListWidth = 200;
			m_FilterImage = ((Icon)resourceManager.GetObject("filter")).ToBitmap();
			m_SpoolerErrorStatus = TPLOCALRES.GetString("STRING_off");
			m_SpoolerWarningStatus = TPLOCALRES.GetString("STRING_off");
			m_SpoolerInformationStatus = TPLOCALRES.GetString("STRING_off");
			m_GroupThinShare = new ListViewGroup();
			m_GroupThinShare.Header = TPLOCALRES.GetString("GROUP_ThinShare");
			m_GroupLicenseSrv = new ListViewGroup();
			m_GroupLicenseSrv.Header = TPLOCALRES.GetString("GROUP_LicenseSettings");
			m_GroupSpoolerFlags = new ListViewGroup();
			m_GroupSpoolerFlags.Header = TPLOCALRES.GetString("GROUP_SpoolerFlags");
			m_GroupTracking = new ListViewGroup();
			m_GroupTracking.Header = TPLOCALRES.GetString("GROUP_Tracking");
			listView_Settings.Groups.Add(m_GroupLicenseSrv);
			listView_Settings.Groups.Add(m_GroupSpoolerFlags);
			listView_Settings.Groups.Add(m_GroupTracking);
			listView_Settings.Groups.Add(m_GroupThinShare);
			HeaderIcon = new ColumnHeader();
			HeaderIcon.Text = "";
			HeaderIcon.Width = 30;
			listView_Settings.Columns.Add(HeaderIcon);
			HeaderName = new ColumnHeader();
			HeaderName.Text = "Name";
			HeaderName.Width = 250;
			listView_Settings.Columns.Add(HeaderName);
			HeaderValue = new ColumnHeader();
			HeaderValue.Text = "Value";
			HeaderValue.Width = 150;
			listView_Settings.Columns.Add(HeaderValue);
			label_EventsListViewHeader.Text = "";
			Dock = DockStyle.Fill;
			InitBackgroundWorker();
			foreach (RowStyle rowStyle in tableLayoutPanel1.RowStyles)
			{
				rowStyle.SizeType = SizeType.AutoSize;
			}
			ResumeLayout();
		}

		/// <summary>
		/// Command and title travel together as UserState; the percentage is always 0.
		/// </summary>
		private void ReportProgressToGUI(string command, string title)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1568, "Entering TPPrintControl2::ReportProgressToGUI");
			m_Jobs.ReportProgress(0, new string[2]
			{
				command,
				title
			});
		}

		/// <summary>
		/// Turns a command number into the string ProgressChanged parses back, so 3 becomes "3".
		/// </summary>
		private string GetStrID(int id)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1583, "Entering TPPrintControl2::GetStrID");
			return id.ToString();
		}

		/// <summary>
		/// Queues a full data refresh only when the filter dialog returns true.
		/// </summary>
		public void OpenEventFilterDialog()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 388, "Entering TPPrintControl2::OpenEventFilterDialog");
			if (m_TPEvents.OpenFilterDialog())
			{
				m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_DATA, "PROGRESS_RefreshData", true);
			}
		}

		/// <summary>
		/// Resets the filter and its flag before queuing, so the fetch uses the default filter.
		/// </summary>
		public void RefreshAllEvents()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 468, "Entering TPPrintControl2::RefreshAllEvent");
			m_TPEvents.RestoreFilterDefaults();
			m_TPEvents.SetFilterStatus(false);
			InitBackgroundWorker();
			m_TPEvents.SetBackgroundWorker(m_Jobs);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_EVENTS, "PROGRESS_RefreshData", true);
		}

		/// <summary>
		/// Queues an event-only refresh that keeps the current filter.
		/// </summary>
		public void RefreshEvents()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 404, "Entering TPPrintControl2::RefreshEvent");
			InitBackgroundWorker();
			m_TPEvents.SetBackgroundWorker(m_Jobs);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_EVENTS, "PROGRESS_RefreshData", true);
		}

		/// <summary>
		/// RefreshServices and RefreshServerSettings also clear the cancel flag and give the job
		/// handler to the events helper, then queue one task of their type.
		/// </summary>
		public void RefreshServices()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 428, "Entering TPPrintControl2::RefreshServices");
			InitBackgroundWorker();
			m_TPEvents.SetBackgroundWorker(m_Jobs);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_SERVICES, "PROGRESS_RefreshData", true);
		}

		public void RefreshServerSettings()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 448, "Entering TPPrintControl2::RefreshServerSettings");
			InitBackgroundWorker();
			m_TPEvents.SetBackgroundWorker(m_Jobs);
			m_Jobs.AddTask(BACKGROUND_WORKER_TASKS.BW_REFRESH_SETTINGS, "PROGRESS_RefreshData", true);
		}

		/// <summary>
		/// Opens the server settings property pages once tracking, m_ThinShareInfo and license
		/// server data are all loaded. With openSelected, the selected row's group picks the page
		/// unless it has none: spooler flags under a cluster returns false, non-editable tracking
		/// warns and returns false, and a non-editable m_GroupThinShare opens the pages without an
		/// index. Missing data triggers one reload and retry; the retry returns false if data is
		/// still missing.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ShowTrackingSpoolerAndThinShareProperties([MarshalAs(UnmanagedType.U1)] bool openSelected, [MarshalAs(UnmanagedType.U1)] bool retry)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1730, "Entering TPPrintControl2::ShowTrackingAndSpoolerProperties");
			if (m_TrackingInfo != null && m_ThinShareInfo != null && m_LicSrvInfo != null)
			{
				if (openSelected)
				{
					ListViewGroup selectedItemsGroup = TPUtensils.GetSelectedItemsGroup(listView_Settings);
					if (!(selectedItemsGroup is null))
					{
						if (selectedItemsGroup == m_GroupSpoolerFlags && !AreSpoolerFlagsEditable())
						{
							return false;
						}
						if (selectedItemsGroup == m_GroupTracking && !IsTrackingInfoEditable())
						{
							MessageBox.Show(TPLOCALRES.GetString("MESSAGE_TrackingNotAvailable"), TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 1773, "The tracking property has been selected, but cannot be displayed.");
							return false;
						}
						if (selectedItemsGroup == m_GroupThinShare && !IsThinShareEditable())
						{
							((CRootNode)m_TPPrintFormView.ScopeNode).TPShowPropertyPages(this, TPLOCALRES.GetString("HEADER_ServerSettings"));
							return true;
						}
						// Groups sit at 1 to 4 after the resource group at 0, so subtracting 1
						// gives 0 for license server up to 3 for the last group. Each earlier
						// group without a page lowers the index by one: tracking at index 3 under
						// a cluster gives 3 - 1 - 1 = 1.
						int pageIndex = listView_Settings.Groups.IndexOf(selectedItemsGroup) - 1;
						if (IsGroupAfter(selectedItemsGroup, m_GroupThinShare) && !IsThinShareEditable())
						{
							pageIndex--;
						}
						if (IsGroupAfter(selectedItemsGroup, m_GroupTracking) && !IsTrackingInfoEditable())
						{
							pageIndex--;
						}
						if (IsGroupAfter(selectedItemsGroup, m_GroupSpoolerFlags) && !AreSpoolerFlagsEditable())
						{
							pageIndex--;
						}
						((CRootNode)m_TPPrintFormView.ScopeNode).TPShowPropertyPages(this, TPLOCALRES.GetString("HEADER_ServerSettings"), pageIndex);
						return true;
					}
				}
				((CRootNode)m_TPPrintFormView.ScopeNode).TPShowPropertyPages(this, TPLOCALRES.GetString("HEADER_ServerSettings"));
				return true;
			}
			TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 1735, "No tracking, Server Settings or ThinShare info available, trying to reload");
			// The retry flag limits the reload to one round; its exceptions are logged and the
			// second call decides with whatever was loaded.
			if (!retry)
			{
				try
				{
					GetLicenseServerInfo();
					GetSpoolerFlags();
					GetTrackingInfo();
					GetThinShareInfo();
				}
				catch (Exception ex)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1747, "Exception occured while loading data: {0}", new object[1]
					{
						ex.ToString()
					});
				}
				return ShowTrackingSpoolerAndThinShareProperties(openSelected, retry: true);
			}
			return false;
		}

		/// <summary>
		/// Needs tracking info; status 3 or 4 together with a cluster means nothing to send,
		/// reported through the console. Otherwise SendComputerConfig gets the server, whether
		/// spooler flags are locked by a cluster, the cluster state and this control. Result 3 or 4
		/// is only logged, 1 or 2 shows the failure with the returned message, and any other value
		/// is reported as success.
		/// </summary>
		public void SendConfiguration()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2078, "Entering TPPrintControl2::SendConfiguration");
			int trackingStatus;
			if (null == m_TrackingInfo)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 2082, "No tracking info available");
				return;
			}
			try
			{
				// A missing or non-numeric entry 3 is logged and stops the send.
				trackingStatus = int.Parse(m_TrackingInfo[3]);
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 2095, "Tracking info struct doesn't contain a valid tracking status. Message: " + ex.Message);
				return;
			}
			bool spoolerFlagsEditable = AreSpoolerFlagsEditable();
			if ((3 == trackingStatus || 4 == trackingStatus) && !spoolerFlagsEditable)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 2106, "Nothing to send");
				Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
				messageBoxParameters.Caption = TPLOCALRES.GetString("TITLE_ROOTNODE");
				messageBoxParameters.Icon = MessageBoxIcon.Asterisk;
				messageBoxParameters.Text = TPLOCALRES.GetString("MESSAGE_NothingToSend");
				messageBoxParameters.Buttons = MessageBoxButtons.OK;
				m_TPPrintFormView.SnapIn.Console.ShowDialog(messageBoxParameters);
				return;
			}
			SendComputerConfig sendComputerConfig = new SendComputerConfig(m_strServer, !spoolerFlagsEditable, m_ClusterState, this);
			string message = "";
			int sendResult = sendComputerConfig.SendConfig(m_TPPrintFormView.SnapIn.Console, out message);
			switch (sendResult)
			{
			case 3:
			case 4:
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 2130, "Configuration not sent");
				break;
			case 1:
			case 2:
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 2135, "Failed to send machine configuration");
				Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters2 = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
				messageBoxParameters2.Caption = TPLOCALRES.GetString("TITLE_ROOTNODE");
				messageBoxParameters2.Icon = MessageBoxIcon.Exclamation;
				messageBoxParameters2.Text = TPLOCALRES.GetString("MESSAGE_FailSendConfig") + "\n" + message;
				messageBoxParameters2.Buttons = MessageBoxButtons.OK;
				m_TPPrintFormView.SnapIn.Console.ShowDialog(messageBoxParameters2);
				break;
			}
			default:
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 2147, "Machine configuration successfully sent.");
				Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters3 = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
				messageBoxParameters3.Caption = TPLOCALRES.GetString("TITLE_ROOTNODE");
				messageBoxParameters3.Icon = MessageBoxIcon.Asterisk;
				messageBoxParameters3.Text = TPLOCALRES.GetString("MESSAGE_MachineConfigSuccess");
				messageBoxParameters3.Buttons = MessageBoxButtons.OK;
				m_TPPrintFormView.SnapIn.Console.ShowDialog(messageBoxParameters3);
				break;
			}
			}
		}

		/// <summary>
		/// Stores the open panels as a bit mask: events 1, services 2, settings 4, so events and
		/// settings open give 1 | 4 = 5. CreateSubKey opens the key when it already exists;
		/// failures are only logged.
		/// </summary>
		public void SaveCollPanelStatus()
		{
			int expandedPanels = 0;
			if (!collapsiblePanel_Events.IsCollapsed)
			{
				expandedPanels |= 1;
			}
			if (!collapsiblePanel_Services.IsCollapsed)
			{
				expandedPanels |= 2;
			}
			if (!collapsiblePanel_Settings.IsCollapsed)
			{
				expandedPanels |= 4;
			}
			try
			{
				using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(REGKEY_MIROLIN + m_strServer))
				{
					registryKey.SetValue(REGVAL_COLLPANELSTATUS, expandedPanels, RegistryValueKind.DWord);
				}
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 129, "SaveCollPanelStatus failed with error \"{0}\".", ex.Message);
			}
		}

		/// <summary>
		/// Restores the panels from the mask SaveCollPanelStatus wrote and sets the matching
		/// collapse flags. When the key or value is missing, or reading fails, only the events
		/// panel is expanded and its flag cleared; other panels and flags keep their state. A
		/// stored 5 expands events and settings and collapses services.
		/// </summary>
		private void LoadCollPanelStatus()
		{
			byte[] statusBytes = null;
			try
			{
				string subkey = REGKEY_MIROLIN + m_strServer;
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(subkey);
				if (registryKey == null)
				{
					// Creates the per-server key so a later save finds it, then falls back to the
					// default.
					registryKey = Registry.CurrentUser.CreateSubKey(REGKEY_MIROLIN + m_strServer);
					registryKey.Close();
					collapsiblePanel_Events.Expand();
					m_IsEventsCollapsed = false;
					return;
				}
				if (registryKey.GetValue(REGVAL_COLLPANELSTATUS, null) == null)
				{
					registryKey.Close();
					collapsiblePanel_Events.Expand();
					m_IsEventsCollapsed = false;
					return;
				}
				// Convert.ToUInt32 throws on a negative DWORD, which lands in the catch; only the
				// lowest byte is tested, found at index 0 on a little-endian machine.
				statusBytes = BitConverter.GetBytes(Convert.ToUInt32(registryKey.GetValue(REGVAL_COLLPANELSTATUS)));
				registryKey.Close();
				if ((statusBytes[0] & 1) != 0)
				{
					collapsiblePanel_Events.Expand();
					m_IsEventsCollapsed = false;
				}
				else
				{
					collapsiblePanel_Events.Collapse();
					m_IsEventsCollapsed = true;
				}
				if ((statusBytes[0] & 2) != 0)
				{
					collapsiblePanel_Services.Expand();
					m_IsServicesCollapsed = false;
				}
				else
				{
					collapsiblePanel_Services.Collapse();
					m_IsServicesCollapsed = true;
				}
				if ((statusBytes[0] & 4) != 0)
				{
					collapsiblePanel_Settings.Expand();
					m_IsSettingsCollapsed = false;
				}
				else
				{
					collapsiblePanel_Settings.Collapse();
					m_IsSettingsCollapsed = true;
				}
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 202, "LoadCollPanelStatus failed with error \"{0}\".", ex.Message);
				collapsiblePanel_Events.Expand();
				m_IsEventsCollapsed = false;
			}
		}

		/// <summary>
		/// Tags 0 to 3 open the event viewer, show all events with default filters, open the filter
		/// dialog, or open the selected event's properties.
		/// </summary>
		private void collapsiblePanel_Events_TaskClicked(TASKPANEL sender, TASK task)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2194, "Entering TPPrintControl2::collapsiblePanel_Events_TaskClicked");
			switch (int.Parse(task.Tag.ToString()))
			{
			case 0:
				m_TPEvents.OpenEventViewer();
				break;
			case 1:
				RefreshAllEvents();
				break;
			case 2:
				OpenEventFilterDialog();
				break;
			case 3:
				m_TPEvents.OpenEventProperties();
				break;
			}
		}

		private void listView_Events_DoubleClick(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2221, "Entering TPPrintControl2::ListView_Events_DoubleClick");
			m_TPEvents.OpenEventProperties();
		}

		private void collapsiblePanel_Events_ItemsSizeChanged(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2297, "Entering TPPrintControl2::collapsiblePanel_Events_ItemsSizeChanged");
			RepositionEventsCollapsiblePanelContent();
			UpdateTaskWidthList();
		}

		/// <summary>
		/// Right button release shows the item menu when a row is selected and the list menu
		/// otherwise, at the click point in list coordinates.
		/// </summary>
		private void listView_Events_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2455, "Entering TPPrintControl2::listView_Events_MouseUp");
			if (e.Button == MouseButtons.Right)
			{
				if (listView_Events.SelectedItems.Count > 0)
				{
					ContextMenu contextMenu = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMEventViewItem();
					System.Drawing.Point position = new System.Drawing.Point(e.X, e.Y);
					contextMenu.Show(listView_Events, position);
				}
				else
				{
					ContextMenu contextMenu2 = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMEventView();
					System.Drawing.Point position2 = new System.Drawing.Point(e.X, e.Y);
					contextMenu2.Show(listView_Events, position2);
				}
			}
		}

		private void listView_Services_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2479, "Entering TPPrintControl2::listView_Services_MouseUp");
			if (e.Button == MouseButtons.Right)
			{
				if (listView_Services.SelectedItems.Count > 0)
				{
					ContextMenu contextMenu = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMServicesItem();
					System.Drawing.Point position = new System.Drawing.Point(e.X, e.Y);
					contextMenu.Show(listView_Services, position);
				}
				else
				{
					ContextMenu contextMenu2 = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMServices();
					System.Drawing.Point position2 = new System.Drawing.Point(e.X, e.Y);
					contextMenu2.Show(listView_Services, position2);
				}
			}
		}

		/// <summary>
		/// Shows the settings menu on right button release only when no row is selected; MouseClick
		/// handles the right button as well.
		/// </summary>
		private void listView_Settings_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2503, "Entering TPPrintControl2::listView_Settings_MouseUp");
			if (e.Button == MouseButtons.Right && listView_Settings.SelectedItems.Count <= 0)
			{
				ContextMenu contextMenu = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMEditSettings();
				System.Drawing.Point position = new System.Drawing.Point(e.X, e.Y);
				contextMenu.Show(listView_Settings, position);
			}
		}

		/// <summary>
		/// Only when expanded: the header strip sits 5 pixels below the panel header, the list
		/// starts one pixel above the strip's bottom so their borders overlap, and the list ends 5
		/// pixels above the panel's bottom. Header 30, strip 20 and panel 300 give strip top 35,
		/// list top 54 and list height 300 - 5 - 54 = 241.
		/// </summary>
		private void RepositionEventsCollapsiblePanelContent()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2384, "Entering TPPrintControl2::RepositionEventsCollapsiblePanelContent");
			if (!collapsiblePanel_Events.IsCollapsed)
			{
				panel_EventsListViewHeader.Top = collapsiblePanel_Events.PanelHeaderHeight + 5;
				listView_Events.Top = panel_EventsListViewHeader.Bottom - 1;
				int heightOffset = -5 - listView_Events.Top;
				listView_Events.Height = collapsiblePanel_Events.Height + heightOffset;
				AutoResizeAllColumns(listView_Events);
			}
		}

		/// <summary>
		/// Starts mmc with services.msc; when the server name differs from the localized local host
		/// title, /computer: points it at that server.
		/// </summary>
		public void GotoServicesViewer()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1069, "Entering TPPrintControl2::GotoServicesViewer");
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.FileName = Environment.ExpandEnvironmentVariables("mmc.exe");
			if (TPLOCALRES.GetString("TITLE_LOCALHOST") != m_strServer)
			{
				process.StartInfo.Arguments = "services.msc " + "/computer:" + m_strServer;
			}
			else
			{
				process.StartInfo.Arguments = "services.msc";
			}
			process.Start();
		}

		public void DisplayServices()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1051, "Entering TPPrintControl2::DisplayServices");
			m_TPServices.DisplayServices();
		}

		public void GetServices()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1060, "Entering TPPrintControl2::GetServices");
			m_TPServices.BufferAllServices();
		}

		/// <summary>
		/// Subtracting 4 maps tags 4 to 7 onto the services console, start, stop and restart. The
		/// row selected before the task is selected, focused and scrolled into view again
		/// afterwards.
		/// </summary>
		private void collapsiblePanel_Services_TaskClicked(TASKPANEL sender, TASK task)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2230, "Entering TPPrintControl2::PanelServicesTaskClicked");
			int taskTag = int.Parse(task.Tag.ToString());
			int curListViewIndex = TPUtensils.GetCurListViewIndex(listView_Services);
			switch (taskTag - 4)
			{
			case 0:
				GotoServicesViewer();
				break;
			case 1:
				RequestServiceState(0);
				break;
			case 2:
				RequestServiceState(1);
				break;
			case 3:
				RequestServiceState(2);
				break;
			}
			if (curListViewIndex >= 0)
			{
				listView_Services.Items[curListViewIndex].Focused = true;
				listView_Services.Items[curListViewIndex].Selected = true;
				listView_Services.Items[curListViewIndex].EnsureVisible();
			}
		}

		private void collapsiblePanel_Services_ItemsSizeChanged(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2310, "Entering TPPrintControl2::collapsiblePanel_Services_ItemsSizeChanged");
			RepositionServicesCollapsiblePanelContent();
			UpdateTaskWidthList();
		}

		/// <summary>
		/// Only navigation keys update the description, so the text box follows the selection while
		/// moving through the list; a missing Description property ends in the catch.
		/// </summary>
		private void listView_Services_KeyUp(object sender, KeyEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2345, "Entering TPPrintControl2::listView_Services_KeyUp");
			if (e.KeyData == Keys.Down || e.KeyData == Keys.Up || e.KeyData == Keys.Home || e.KeyData == Keys.End || e.KeyData == Keys.PageUp || e.KeyData == Keys.PageDown)
			{
				int curListViewIndex = TPUtensils.GetCurListViewIndex(listView_Services);
				if (-1 == curListViewIndex)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 2358, "Wrong index in services list.");
					return;
				}
				try
				{
					RTB_Description.Text = ((ManagementObject)m_TPServices.GetServices()[curListViewIndex]).GetPropertyValue("Description").ToString();
				}
				catch (Exception ex)
				{
					TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 2375, "ListView_Services_Click failed: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// A click with no selected row shows a console dialog asking for a service; otherwise the
		/// description comes from the services helper by row index.
		/// </summary>
		private void listView_Services_Click(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2265, "Entering TPPrintControl2::ListView_RelatedServices_Click");
			int curListViewIndex = TPUtensils.GetCurListViewIndex(listView_Services);
			if (-1 == curListViewIndex)
			{
				Microsoft.ManagementConsole.Advanced.MessageBoxParameters messageBoxParameters = new Microsoft.ManagementConsole.Advanced.MessageBoxParameters();
				messageBoxParameters.Caption = TPLOCALRES.GetString("TITLE_ROOTNODE");
				messageBoxParameters.Icon = MessageBoxIcon.Exclamation;
				messageBoxParameters.Text = TPLOCALRES.GetString("MESSAGE_SelectService");
				messageBoxParameters.Buttons = MessageBoxButtons.OK;
				m_TPPrintFormView.SnapIn.Console.ShowDialog(messageBoxParameters);
				TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 2279, "No service selected.");
				return;
			}
			try
			{
				RTB_Description.Text = m_TPServices.GetServiceDescription(curListViewIndex);
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 2289, "ListView_RelatedServices_Click failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Only when expanded: the list starts 5 pixels below the panel header and ends 5 pixels
		/// above label_Desc; header 30 and label top 250 give list top 35 and height 250 - 5 - 35 =
		/// 210.
		/// </summary>
		private void RepositionServicesCollapsiblePanelContent()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2406, "Entering TPPrintControl2::RepositionServicesCollapsiblePanelContent");
			if (!collapsiblePanel_Services.IsCollapsed)
			{
				listView_Services.Top = collapsiblePanel_Services.PanelHeaderHeight + 5;
				int heightOffset = -5 - listView_Services.Top;
				listView_Services.Height = label_Desc.Top + heightOffset;
				AutoResizeAllColumns(listView_Services);
			}
		}

		/// <summary>
		/// GetThinShareInfo, GetLicenseServerInfo, GetSpoolerFlags and GetTrackingInfo each query
		/// the server and overwrite one field on the calling thread, worker or control, and draw
		/// nothing.
		/// </summary>
		public void GetThinShareInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 809, "Entering TPPrintControl2::GetThinShareInfo");
			ThinShareHelper thinShareHelper = new ThinShareHelper(m_strServer);
			m_ThinShareInfo = thinShareHelper.GetHumanReadableThinShareSettings();
		}

		public void GetLicenseServerInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 819, "DalroTo::DotPrint::MiroLin::TPPrintControl2::GetLicenseServerInfo");
			LicenseServerHelper licenseServerHelper = new LicenseServerHelper(m_strServer);
			m_LicSrvInfo = licenseServerHelper.GetHumanReadableLicenseServerSettings();
		}

		/// <summary>
		/// All three texts start as off and turn on by bits 1, 2 and 4 of the lowest byte; a value
		/// of 5 turns error and information on and leaves warning off. The helper's error value
		/// sets all three to the error text.
		/// </summary>
		public void GetSpoolerFlags()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 770, "Entering TPPrintControl2::GetSpoolerFlags");
			m_SpoolerErrorStatus = TPLOCALRES.GetString("STRING_off");
			m_SpoolerWarningStatus = TPLOCALRES.GetString("STRING_off");
			m_SpoolerInformationStatus = TPLOCALRES.GetString("STRING_off");
			int spoolerFlagsValue = new WMISpoolerFlags(m_strServer).GetSpoolerFlagsValue();
			m_SpoolerFlagsValue = spoolerFlagsValue;
			if (WMISpoolerFlags.SPOOLER_FLAGS_ERROR != spoolerFlagsValue)
			{
				byte[] bytes = BitConverter.GetBytes(spoolerFlagsValue);
				if ((bytes[0] & 1) != 0)
				{
					m_SpoolerErrorStatus = TPLOCALRES.GetString("STRING_on");
				}
				if ((bytes[0] & 2) != 0)
				{
					m_SpoolerWarningStatus = TPLOCALRES.GetString("STRING_on");
				}
				if ((bytes[0] & 4) != 0)
				{
					m_SpoolerInformationStatus = TPLOCALRES.GetString("STRING_on");
				}
			}
			else
			{
				m_SpoolerErrorStatus = TPLOCALRES.GetString("STRING_Error");
				m_SpoolerWarningStatus = TPLOCALRES.GetString("STRING_Error");
				m_SpoolerInformationStatus = TPLOCALRES.GetString("STRING_Error");
			}
		}

		/// <summary>
		/// Editable only when the cluster state read at setup is CLUSTER_NONE.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool AreSpoolerFlagsEditable()
		{
			return CLUSTER_STATE.CLUSTER_NONE == m_ClusterState;
		}

		public void GetTrackingInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 829, "Entering TPPrintControl2::GetTrackingInfo");
			m_TrackingInfo = WMITrackingHelper.GetTrackingInfo(m_strServer);
		}

		/// <summary>
		/// The name column defaults to the status label, and loaded m_ThinShareInfo overwrites the
		/// first three columns; Array.Copy from object[] into string[] throws InvalidCastException
		/// for a non-string entry, which the callers catch. When not editable, the value column
		/// shows the not-available text and the row is grey.
		/// </summary>
		private void DisplayThinShareInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 498, "Entering TPPrintControl2::DisplayThinShareInfo");
			string[] row = new string[5]
			{
				"",
				TPLOCALRES.GetString("STRING_Status"),
				"",
				"",
				""
			};
			object[] thinShareInfo = m_ThinShareInfo;
			if (thinShareInfo != null)
			{
				Array.Copy(thinShareInfo, 0, row, 0, 3);
			}
			if (IsThinShareEditable())
			{
				listView_Settings.Items.Add(new ListViewItem(row, 5, m_GroupThinShare));
			}
			else
			{
				row[2] = TPLOCALRES.GetString("STRING_notavailable");
				listView_Settings.Items.Add(new ListViewItem(row, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupThinShare));
			}
		}

        /// <summary>
        /// Adds two rows when data is loaded and none otherwise. The second row's value column gets
        /// blue underlined text, and the settings mouse handlers treat exactly that underline style
        /// as a link.
        /// </summary>
        private void DisplayLicenseServerInfo()
        {
            TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 537, "Entering TPPrintControl2::DisplayLicenseServerInfo");
            string[] array = new string[5]
            {
                "",
                TPLOCALRES.GetString("STRING_CLSServer"),
                "",
                "",
                ""
            };
            if (m_LicSrvInfo != null)
            {
                Array.Copy(m_LicSrvInfo[0], 0, array, 0, 3);
                listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupLicenseSrv));
                Array.Copy(m_LicSrvInfo[1], 0, array, 0, 3);
                ListViewItem listViewItem = listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupLicenseSrv));
                // Turning off UseItemStyleForSubItems lets the value column keep its own color and
                // font.
                listViewItem.UseItemStyleForSubItems = false;
                ListViewItem.ListViewSubItem listViewSubItem = listViewItem.SubItems[2];
                Font font = new Font(listViewItem.Font.FontFamily, listViewItem.Font.Size, FontStyle.Underline);
                System.Drawing.Color foreColor = Color.Blue;
                listViewSubItem.ForeColor = foreColor;
                listViewSubItem.Font = font;
            }
        }

        /// <summary>
        /// Builds error, warning and information rows; when IsWindows2008R2 is true the first two
        /// get the 2008 R2 log labels and the information row is left out. The status texts fill
        /// the value column only with no cluster; otherwise rows are grey with an empty value
        /// column.
        /// </summary>
        private void DisplaySpoolerFlags()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 571, "Entering TPPrintControl2::DisplaySpoolerFlags");
			string[] errorRow = new string[3];
			string[] warningRow = new string[3];
			string[] informationRow = new string[3];
			if (IsWindows2008R2())
			{
				errorRow[1] = TPLOCALRES.GetString("STRING_Spooler2008R2_LogFlag_Admin");
				warningRow[1] = TPLOCALRES.GetString("STRING_Spooler2008R2_LogFlag_Operational");
				informationRow[1] = "";
			}
			else
			{
				errorRow[1] = TPLOCALRES.GetString("STRING_SpoolerErrorFlag");
				warningRow[1] = TPLOCALRES.GetString("STRING_SpoolerWarningFlag");
				informationRow[1] = TPLOCALRES.GetString("STRING_SpoolerInformationFlag");
			}
			if (CLUSTER_STATE.CLUSTER_NONE == m_ClusterState)
			{
				errorRow[2] = m_SpoolerErrorStatus;
				warningRow[2] = m_SpoolerWarningStatus;
				informationRow[2] = m_SpoolerInformationStatus;
				listView_Settings.Items.Add(new ListViewItem(errorRow, 5, m_GroupSpoolerFlags));
				listView_Settings.Items.Add(new ListViewItem(warningRow, 5, m_GroupSpoolerFlags));
				if (!IsWindows2008R2())
				{
					listView_Settings.Items.Add(new ListViewItem(informationRow, 5, m_GroupSpoolerFlags));
				}
			}
			else
			{
				listView_Settings.Items.Add(new ListViewItem(errorRow, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupSpoolerFlags));
				listView_Settings.Items.Add(new ListViewItem(warningRow, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupSpoolerFlags));
				if (!IsWindows2008R2())
				{
					listView_Settings.Items.Add(new ListViewItem(informationRow, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupSpoolerFlags));
				}
			}
		}

		/// <summary>
		/// Draws the tracking group, and m_TrackingInfo must be loaded unless the first branch is
		/// taken. When the remote version forbids tracking while the status is editable, one grey
		/// row shows the premium license text. An empty status text gives an error row. Otherwise
		/// the status row is grey under an active cluster state, and the database server and
		/// database rows, each only when non-empty, are grey unless the state is CLUSTER_NONE.
		/// </summary>
		private void DisplayTrackingInfo()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 671, "Entering TPPrintControl2::DisplayTrackingInfo");
			string[] array = new string[3];
			if (!new RemoteVersion(m_strServer).IsTrackingAllowed() && IsTrackingInfoEditable())
			{
				array[1] = TPLOCALRES.GetString("STRING_Status");
				array[2] = TPLOCALRES.GetString("STRING_NeedPremiumLicenses");
				System.Drawing.Color backColor = listView_Settings.BackColor;
				System.Drawing.Color val = Color.Gray;
				Font font = listView_Settings.Font;
				listView_Settings.Items.Add(new ListViewItem(array, 5, val, backColor, font, m_GroupTracking));
			}
			else if (string.IsNullOrEmpty(m_TrackingInfo[0]))
			{
				array[1] = TPLOCALRES.GetString("STRING_Status");
				array[2] = TPLOCALRES.GetString("STRING_Error");
				listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupTracking));
			}
			else
			{
				CLUSTER_STATE clusterState = m_ClusterState;
				// CLUSTER_NOT_INSTALLED keeps the status row normal, yet the database rows below
				// still turn grey because they need CLUSTER_NONE.
				if (CLUSTER_STATE.CLUSTER_NONE != clusterState && CLUSTER_STATE.CLUSTER_NOT_INSTALLED != clusterState)
				{
					array[1] = TPLOCALRES.GetString("STRING_Status");
					array[2] = m_TrackingInfo[0];
					listView_Settings.Items.Add(new ListViewItem(array, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupTracking));
				}
				else
				{
					array[1] = TPLOCALRES.GetString("STRING_Status");
					array[2] = m_TrackingInfo[0];
					listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupTracking));
				}
				if (CLUSTER_STATE.CLUSTER_NONE == m_ClusterState)
				{
					if (!string.IsNullOrEmpty(m_TrackingInfo[1]))
					{
						array[1] = TPLOCALRES.GetString("STRING_DatabaseServer");
						array[2] = m_TrackingInfo[1];
						listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupTracking));
					}
					if (!string.IsNullOrEmpty(m_TrackingInfo[2]))
					{
						array[1] = TPLOCALRES.GetString("STRING_Database");
						array[2] = m_TrackingInfo[2];
						listView_Settings.Items.Add(new ListViewItem(array, 5, m_GroupTracking));
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(m_TrackingInfo[1]))
					{
						array[1] = TPLOCALRES.GetString("STRING_DatabaseServer");
						array[2] = m_TrackingInfo[1];
						listView_Settings.Items.Add(new ListViewItem(array, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupTracking));
					}
					if (!string.IsNullOrEmpty(m_TrackingInfo[2]))
					{
						array[1] = TPLOCALRES.GetString("STRING_Database");
						array[2] = m_TrackingInfo[2];
						listView_Settings.Items.Add(new ListViewItem(array, 5, Color.Gray, listView_Settings.BackColor, listView_Settings.Font, m_GroupTracking));
					}
				}
			}
			// Resizes every settings column to fit content and header once the tracking rows are
			// in.
			int columnIndex = 0;
			if (0 < listView_Settings.Columns.Count)
			{
				do
				{
					listView_Settings.Columns[columnIndex].Width = -2;
					columnIndex++;
				}
				while (columnIndex < listView_Settings.Columns.Count);
			}
		}

		/// <summary>
		/// Tags 8 to 10 open the property pages without choosing a group, send the configuration,
		/// or ask the root node to raise a refresh.
		/// </summary>
		private void collapsiblePanel_Settings_TaskClicked(TASKPANEL sender, TASK task)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2164, "Entering TPPrintControl2::collapsiblePanel_Settings_TaskClicked");
			switch (int.Parse(task.Tag.ToString()))
			{
			case 8:
				ShowTrackingSpoolerAndThinShareProperties(openSelected: false, retry: false);
				break;
			case 9:
				SendConfiguration();
				break;
			case 10:
				((CRootNode)m_TPPrintFormView.ScopeNode).TriggerRefreshEvent();
				break;
			}
		}

		private void collapsiblePanel_Settings_ItemsSizeChanged(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2323, "Entering TPPrintControl2::collapsiblePanel_Settings_ItemsSizeChanged");
			RepositionSettingsCollapsiblePanelContent();
			UpdateTaskWidthList();
		}

		/// <summary>
		/// Activating a row opens the property page for that row's group.
		/// </summary>
		private void listView_Settings_DoubleClick(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2336, "Entering TPPrintControl2::listView_Settings_DoubleClick");
			ShowTrackingSpoolerAndThinShareProperties(openSelected: true, retry: false);
		}

		/// <summary>
		/// Right button release on any panel's background shows the shared background menu.
		/// </summary>
		private void collapsiblePanel_Events_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2533, "Entering TPPrintControl2::collapsiblePanel_Events_MouseUp");
			if (e.Button == MouseButtons.Right)
			{
				ShowMainBackgroundMenu(sender, e.X, e.Y);
			}
		}

		private void collapsiblePanel_Services_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2545, "Entering TPPrintControl2::collapsiblePanel_Services_MouseUp");
			if (e.Button == MouseButtons.Right)
			{
				ShowMainBackgroundMenu(sender, e.X, e.Y);
			}
		}

		private void collapsiblePanel_Settings_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2557, "Entering TPPrintControl2::collapsiblePanel_Settings_MouseUp");
			if (e.Button == MouseButtons.Right)
			{
				ShowMainBackgroundMenu(sender, e.X, e.Y);
			}
		}

		/// <summary>
		/// Serves both Expanded and Collapsed for the events panel. On expand it asks the root node
		/// for a refresh through TriggerRefreshEvent; the wait cursor covers only that call, not
		/// the background work.
		/// </summary>
		private void collapsiblePanel_Events_Collapsed(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2585, "Entering TPPrintControl2::collapsiblePanel_Events_Collapsed");
			m_IsEventsCollapsed = collapsiblePanel_Events.IsCollapsed;
			if (!collapsiblePanel_Events.IsCollapsed)
			{
				// laid out again at the expanded height: ItemsSizeChanged came while the panel was collapsed
				RepositionEventsCollapsiblePanelContent();
				Cursor.Current = Cursors.WaitCursor;
				((CRootNode)m_TPPrintFormView.ScopeNode).TriggerRefreshEvent();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// On expand the services are rebuffered and drawn on the control's thread under the wait
		/// cursor, not through the worker.
		/// </summary>
		private void collapsiblePanel_Services_Collapsed(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2600, "Entering TPPrintControl2::collapsiblePanel_Services_Collapsed");
			m_IsServicesCollapsed = collapsiblePanel_Services.IsCollapsed;
			if (!collapsiblePanel_Services.IsCollapsed)
			{
				// laid out again at the expanded height: ItemsSizeChanged came while the panel was collapsed
				RepositionServicesCollapsiblePanelContent();
				Cursor.Current = Cursors.WaitCursor;
				GetServices();
				DisplayServices();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// On expand all four settings sources are reloaded synchronously, then selector 0 goes to
		/// the root node's settings trigger.
		/// </summary>
		private void collapsiblePanel_Settings_Collapsed(TASKPANEL sender)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2616, "Entering TPPrintControl2::collapsiblePanel_Settings_Collapsed");
			m_IsSettingsCollapsed = collapsiblePanel_Settings.IsCollapsed;
			if (!collapsiblePanel_Settings.IsCollapsed)
			{
				// laid out again at the expanded height: ItemsSizeChanged came while the panel was collapsed
				RepositionSettingsCollapsiblePanelContent();
				Cursor.Current = Cursors.WaitCursor;
				GetLicenseServerInfo();
				GetSpoolerFlags();
				GetTrackingInfo();
				GetThinShareInfo();
				((CRootNode)m_TPPrintFormView.ScopeNode).TriggerRefreshServerSettings(0);
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Moves focus to the parent, so the read-only description box never keeps the focus.
		/// </summary>
		private void RTB_Description_Enter(object sender, EventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1836, "DalroTo::DotPrint::MiroLin::TPPrintControl2::RTB_Description_Enter");
			RTB_Description.Parent.Focus();
		}

		/// <summary>
		/// The sender must be a collapsible panel; the menu appears at the click point in that
		/// panel's coordinates.
		/// </summary>
		private void ShowMainBackgroundMenu(object sender, int posx, int posy)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2522, "Entering TPPrintControl2::ShowMainBackgroundMenu");
			ContextMenu contextMenu = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMBackground();
			System.Drawing.Point position = new System.Drawing.Point(posx, posy);
			contextMenu.Show((TASKPANEL)sender, position);
		}

		/// <summary>
		/// Only when expanded: the list starts 5 pixels below the panel header and ends 5 pixels
		/// above the panel's bottom; header 30 and panel height 200 give top 35 and height 200 - 10
		/// - 30 = 160.
		/// </summary>
		private void RepositionSettingsCollapsiblePanelContent()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 2428, "Entering TPPrintControl2::RepositionSettingsCollapsiblePanelContent");
			if (!collapsiblePanel_Settings.IsCollapsed)
			{
				listView_Settings.Top = collapsiblePanel_Settings.PanelHeaderHeight + 5;
				int heightOffset = -10 - collapsiblePanel_Settings.PanelHeaderHeight;
				listView_Settings.Height = collapsiblePanel_Settings.Height + heightOffset;
			}
		}

		/// <summary>
		/// Parses status entry 3 of m_TrackingInfo; 3 is the only status that is not editable, and
		/// a missing array, entry or number also counts as not editable.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsTrackingInfoEditable()
		{
			int trackingStatus;
			try
			{
				trackingStatus = int.Parse(m_TrackingInfo[3]);
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 661, "Tracking info struct doesn't contain a valid tracking status. Message: " + ex.Message);
				return false;
			}
			return 3 != trackingStatus;
		}

		/// <summary>
		/// Compares positions in listView_Settings.Groups; a group not in the collection has index
		/// -1 and so comes before all others.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool IsGroupAfter(ListViewGroup group, ListViewGroup after)
		{
			return listView_Settings.Groups.IndexOf(group) > listView_Settings.Groups.IndexOf(after);
		}

		/// <summary>
		/// False only when the remote version reads below the threshold; an exception while reading
		/// is logged and the method returns true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsRemoteVersionThinShareCompatible()
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Trace, "TPPrintControl2.cpp", 1845, "TPPrintControl2::IsRemoteVersionThinShareCompatible");
			ThinShareHelper thinShareHelper = new ThinShareHelper(m_strServer);
			try
			{
				if (thinShareHelper.GetRemoteVersion() < 151257088)
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				TPDBG.GetInstance().Log(TPLOGLEVEL.Error, "TPPrintControl2.cpp", 1860, "Error while reading engine version: {0}", new object[1]
				{
					ex.ToString()
				});
			}
			return true;
		}

		/// <summary>
		/// Clicking the current sort column flips its order; another column becomes the sort
		/// column, ascending. Sort reorders the rows at once.
		/// </summary>
		private void listView_Events_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (e.Column == m_EventSorter.ColumnToSort)
			{
				m_EventSorter.OrderOfSort = ((m_EventSorter.OrderOfSort == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending);
			}
			else
			{
				m_EventSorter.ColumnToSort = e.Column;
				m_EventSorter.OrderOfSort = SortOrder.Ascending;
			}
			listView_Events.Sort();
		}

		/// <summary>
		/// Resets to the arrow on each move and shows the hand only over a subitem whose font style
		/// is exactly Underline, which only the second license server row's value gets.
		/// </summary>
		private void listView_Settings_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1935, "DalroTo::DotPrint::MiroLin::TPPrintControl2::listView_Settings_MouseMove");
			listView_Settings.Cursor = Cursors.Default;
			System.Drawing.Point location = e.Location;
			ListViewHitTestInfo listViewHitTestInfo = listView_Settings.HitTest(location);
			if (listViewHitTestInfo != null && listViewHitTestInfo.SubItem != null && listViewHitTestInfo.SubItem.Font.Style == FontStyle.Underline)
			{
				listView_Settings.Cursor = Cursors.Hand;
			}
		}

		/// <summary>
		/// Right click shows the item or list menu depending on selection. Left click on an
		/// underlined subitem opens its text with the shell only when it is a well-formed absolute
		/// URI with a valid scheme name; anything else, or a failure to start, shows the URL format
		/// message.
		/// </summary>
		private void listView_Settings_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			TPDBG.GetInstance().Log(TPLOGLEVEL.Info, "TPPrintControl2.cpp", 1954, "DalroTo::DotPrint::MiroLin::TPPrintControl2::listView_Settings_MouseClick");
			if (e.Button == MouseButtons.Right)
			{
				if (listView_Settings.SelectedItems.Count > 0)
				{
					ContextMenu contextMenu = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMEditSettingsItem();
					System.Drawing.Point position = new System.Drawing.Point(e.X, e.Y);
					contextMenu.Show(listView_Settings, position);
				}
				else
				{
					ContextMenu contextMenu2 = new MyContextMenu.ContextMenus(this, m_TPEvents).InitCMEditSettings();
					System.Drawing.Point position2 = new System.Drawing.Point(e.X, e.Y);
					contextMenu2.Show(listView_Settings, position2);
				}
			}
			else if (e.Button == MouseButtons.Left)
			{
				System.Drawing.Point location = e.Location;
				ListViewHitTestInfo listViewHitTestInfo = listView_Settings.HitTest(location);
				if (listViewHitTestInfo != null && listViewHitTestInfo.SubItem != null && listViewHitTestInfo.SubItem.Font.Style == FontStyle.Underline)
				{
					string url = listViewHitTestInfo.SubItem.Text;
					bool showUrlFormatError = false;
					try
					{
                        Uri result = null;
						if (Uri.IsWellFormedUriString(url, UriKind.Absolute) && Uri.TryCreate(url, UriKind.Absolute, out result) && Uri.CheckSchemeName(result.Scheme))
						{
							System.Diagnostics.Process.Start(listViewHitTestInfo.SubItem.Text);
						}
						else
						{
							showUrlFormatError = true;
						}
					}
					catch (Exception ex)
					{
						TPDBG.GetInstance().Log(TPLOGLEVEL.Warning, "TPPrintControl2.cpp", 2005, "Failed to start process for URL. Message: " + ex.Message + "\r\n" + ex.StackTrace);
						showUrlFormatError = true;
					}
					if (showUrlFormatError)
					{
						MessageBox.Show(TPLOCALRES.GetString("MESSAGE_UrlFormat"), TPLOCALRES.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}
	}
}
