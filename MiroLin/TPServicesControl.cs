/*
 * A Windows Forms user control that lists a server's Windows services in a collapsible panel and
 * starts, stops or restarts the selected one. A load begins from panel expansion, the refresh menu
 * or the host calling loadServices, and runs only for a stand-alone cluster state. ReloadServices
 * enumerates Win32_Service asynchronously through WMI; NewObject keeps the instances named in
 * ConfigData in m_items, and Completed copies m_items into the list view on the UI thread. If the
 * async call throws, GetServicesSync runs on its own thread and adds every returned service
 * without that filter. Service actions run on m_bgWorker, which polls the service status and
 * reloads the list when done, while m_isRunning and the worker's busy flag keep loads and actions
 * from overlapping.
 */
namespace DalroTo.DotPrint.MiroLin
{
    public class TPServicesControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Machine name used for the WMI scope path, for every ServiceController and for the mmc
        /// /computer argument.
        /// </summary>
        private System.String m_serverName;
        /// <summary>
        /// Compared with CLUSTER_STATE.STAND_ALONE; only that value lets GetServices load the list
        /// or loadServicesCM raise ReloadStarted.
        /// </summary>
        private System.Int32 m_clusterState;
        /// <summary>
        /// Backing fields for the four custom events. They are changed under lock(this) and copied
        /// before each raise.
        /// </summary>
        private DalroTo.DotPrint.MiroLin.TPServicesControl.ProgressMadeEventHandler m_progressMadeHandler;
        private DalroTo.DotPrint.MiroLin.TPServicesControl.CustomEventHandler m_progressMade2Handler;
        private DalroTo.DotPrint.MiroLin.TPServicesControl.ReloadStartedEventHandler m_reloadStartedHandler;
        private System.Windows.Forms.MouseEventHandler m_mouseClickedHandler;
        /// <summary>
        /// Reloaded on every load request; its services list is the case-insensitive name filter
        /// NewObject applies.
        /// </summary>
        private DalroTo.DotPrint.MiroLin.ConfigData m_configData;
        private System.Int32 m_progress;
        /// <summary>
        /// True while a list load is in progress. ReloadServices and GetServicesSync set it, and
        /// Completed or the failure paths clear it; loadServices, loadServicesCM and
        /// bgWorker_RunWorkerCompleted skip a reload while it is set.
        /// </summary>
        private System.Boolean m_isRunning;
        private System.Boolean m_showProgressForm;
        private System.Boolean m_trySync;
        /// <summary>
        /// Written on the worker thread by StartService, StopService and RestartService and read on
        /// completion. It is cleared before each run so an old message is not shown again.
        /// </summary>
        private System.String m_errorMsg;
        /// <summary>
        /// Reset to 0 for each async load. NewObject raises progress only above this value, so the
        /// percentages sent to the host never go down during one load.
        /// </summary>
        private System.Int32 m_highestPercentageReached;
        /// <summary>
        /// Copied from the list selection before the worker starts, so the worker reads this string
        /// rather than the list view.
        /// </summary>
        private System.String m_selectedServiceName;
        /// <summary>
        /// Staging rows for a load. They are filled away from the list view and then copied in with
        /// one AddRange, so the list view's item indexes match this list's indexes, which
        /// ItemSelectionChanged relies on.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Forms.ListViewItem> m_items;
        private System.Windows.Forms.ImageList imageList_ServiceViewer;
        /// <summary>
        /// Runs one start, stop or restart at a time. It is created in Initialize rather than by
        /// the designer.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_bgWorker;
        private DalroTo.Common.UIComponents.CollapsiblePanel collapsiblePanel_Services;
        private System.Windows.Forms.RichTextBox RTB_Description;
        private System.Windows.Forms.ListView listView_Services;
        private System.Windows.Forms.ColumnHeader columnHeader_DisplayName;
        private System.Windows.Forms.ColumnHeader columnHeader_ServiceName;
        private System.Windows.Forms.ColumnHeader columnHeader_Status;
        private System.Windows.Forms.ColumnHeader columnHeader_StartupType;
        private System.Windows.Forms.Label label_Desc;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// If InitializeComponent or Initialize throws, the finally block disposes the partly built
        /// control and the exception still propagates to the caller.
        /// </summary>
        public TPServicesControl()
        {
            bool succeeded = false;

            try
            {
                this.InitializeComponent();
                this.Initialize();

                succeeded = true;
            }
            finally
            {
                if (!(succeeded))
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// ShowServicesViewer compares this with the localized TITLE_LOCALHOST text to decide
        /// whether mmc gets a /computer argument.
        /// </summary>
        public System.String ServerName
        {
            get
            {
                return this.m_serverName;
            }
            set
            {
                this.m_serverName = value;
            }
        }

        public System.Int32 ClusterState
        {
            get
            {
                return this.m_clusterState;
            }
            set
            {
                this.m_clusterState = value;
            }
        }

        /// <summary>
        /// Public entry for the host and the reload step after a service action. Unlike
        /// loadServicesCM, it never raises ReloadStarted.
        /// </summary>
        public void loadServices()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 85, "Entering TPServicesControl::loadServices");
            // Loads only while the panel is expanded. The config is read again each time so that
            // changes to the service filter take effect. A load is skipped while a service action
            // or another load is running.
            if (!this.collapsiblePanel_Services.IsCollapsed)
            {
                this.m_configData = DalroTo.DotPrint.MiroLin.ConfigData.Load();
                if (!this.m_bgWorker.IsBusy && !this.m_isRunning)
                {
                    this.GetServices();
                }
            }
        }

        /// <summary>
        /// The add and remove accessors serialize changes to the handler with lock(this). Raising
        /// reads the field once without the lock.
        /// </summary>
        public event DalroTo.DotPrint.MiroLin.TPServicesControl.ProgressMadeEventHandler ProgressMade
        {
            add
            {
                {
                    lock(this)
                    {
                        this.m_progressMadeHandler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.ProgressMadeEventHandler)(System.Delegate.Combine(this.m_progressMadeHandler, value)));
                    }
                }
            }
            remove
            {
                {
                    lock(this)
                    {
                        this.m_progressMadeHandler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.ProgressMadeEventHandler)(System.Delegate.Remove(this.m_progressMadeHandler, value)));
                    }
                }
            }
        }

        protected void raise_ProgressMade(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread cannot turn the
            // field null between the check and the call.
            DalroTo.DotPrint.MiroLin.TPServicesControl.ProgressMadeEventHandler eventDelegate = this.m_progressMadeHandler;

            if ((eventDelegate != null))
            {
                eventDelegate(sender, e);
            }
        }

        /// <summary>
        /// Carries a plain percentage. It is raised from the UI thread, from the fallback thread in
        /// GetServicesSync and from the WMI callbacks, so handlers may run off the UI thread.
        /// </summary>
        public event DalroTo.DotPrint.MiroLin.TPServicesControl.CustomEventHandler ProgressMade2
        {
            add
            {
                {
                    lock(this)
                    {
                        this.m_progressMade2Handler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.CustomEventHandler)(System.Delegate.Combine(this.m_progressMade2Handler, value)));
                    }
                }
            }
            remove
            {
                {
                    lock(this)
                    {
                        this.m_progressMade2Handler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.CustomEventHandler)(System.Delegate.Remove(this.m_progressMade2Handler, value)));
                    }
                }
            }
        }

        protected void raise_ProgressMade2(System.Object sender, System.Int32 progress)
        {
            DalroTo.DotPrint.MiroLin.TPServicesControl.CustomEventHandler eventDelegate = this.m_progressMade2Handler;

            if ((eventDelegate != null))
            {
                eventDelegate(sender, progress);
            }
        }

        /// <summary>
        /// Every raise in this class passes null for e. The title is null for a list reload, or a
        /// localized start, stop or restart message from ExecuteServiceAction.
        /// </summary>
        public event DalroTo.DotPrint.MiroLin.TPServicesControl.ReloadStartedEventHandler ReloadStarted
        {
            add
            {
                {
                    lock(this)
                    {
                        this.m_reloadStartedHandler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.ReloadStartedEventHandler)(System.Delegate.Combine(this.m_reloadStartedHandler, value)));
                    }
                }
            }
            remove
            {
                {
                    lock(this)
                    {
                        this.m_reloadStartedHandler = ((DalroTo.DotPrint.MiroLin.TPServicesControl.ReloadStartedEventHandler)(System.Delegate.Remove(this.m_reloadStartedHandler, value)));
                    }
                }
            }
        }

        protected void raise_ReloadStarted(System.Object sender, System.EventArgs e, System.String title)
        {
            DalroTo.DotPrint.MiroLin.TPServicesControl.ReloadStartedEventHandler eventDelegate = this.m_reloadStartedHandler;

            if ((eventDelegate != null))
            {
                eventDelegate(sender, e, title);
            }
        }

        /// <summary>
        /// Raised only for a right-button MouseUp on the panel, with the panel as sender.
        /// </summary>
        public event System.Windows.Forms.MouseEventHandler MouseClicked
        {
            add
            {
                {
                    lock(this)
                    {
                        this.m_mouseClickedHandler = ((System.Windows.Forms.MouseEventHandler)(System.Delegate.Combine(this.m_mouseClickedHandler, value)));
                    }
                }
            }
            remove
            {
                {
                    lock(this)
                    {
                        this.m_mouseClickedHandler = ((System.Windows.Forms.MouseEventHandler)(System.Delegate.Remove(this.m_mouseClickedHandler, value)));
                    }
                }
            }
        }

        protected void raise_MouseClicked(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Forms.MouseEventHandler eventDelegate = this.m_mouseClickedHandler;

            if ((eventDelegate != null))
            {
                eventDelegate(sender, e);
            }
        }

        /// <summary>
        /// True during either a list load or a running service action.
        /// </summary>
        public bool isLoading()
        {
            return this.m_isRunning || this.m_bgWorker.IsBusy;
        }

        /// <summary>
        /// Starts mmc with the services snap-in. A server name other than the localized localhost
        /// title adds a target, so ServerName "PRN01" gives the arguments "services.msc
        /// /computer:PRN01".
        /// </summary>
        public void ShowServicesViewer(System.Object sender, System.EventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 464, "Entering TPServicesControl::ShowServicesViewer");
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // The string has no %variables%, so expansion leaves "mmc.exe" as it is and
            // Process.Start resolves it.
            System.String filePath = System.Environment.ExpandEnvironmentVariables("mmc.exe");

            p.StartInfo.FileName = filePath;
            if ((DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_LOCALHOST") != this.ServerName))
            {
                p.StartInfo.Arguments = ("services.msc " + ("/computer:" + this.ServerName));
            }
            else
            {
                p.StartInfo.Arguments = "services.msc";
            }

            p.Start();
        }

        /// <summary>
        /// This only requests cancellation. WaitForStatus sees CancellationPending on its next poll
        /// and stops waiting, but a start or stop already sent to the service is not undone.
        /// </summary>
        public void CancelTasks()
        {
            if (this.m_bgWorker.IsBusy)
            {
                this.m_bgWorker.CancelAsync();
            }
        }

        public void Collapse()
        {
            this.collapsiblePanel_Services.Collapse();
        }

        public void Expand()
        {
            this.collapsiblePanel_Services.Expand();
        }

        public bool IsCollapsed()
        {
            return this.collapsiblePanel_Services.IsCollapsed;
        }

        /// <summary>
        /// Forwards to ProgressMade with this control as the sender, so a derived class can
        /// override it to intercept the call.
        /// </summary>
        protected virtual void OnProgressMade(System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.raise_ProgressMade(this, e);
        }

        /// <summary>
        /// Handler for the refresh menu item and for panel expansion. It is loadServices plus a
        /// ReloadStarted with a null title for a stand-alone server. That event is raised even when
        /// the load itself was skipped because work was in progress.
        /// </summary>
        private void loadServicesCM(System.Object sender, System.EventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 95, "Entering TPServicesControl::loadServicesCM");
            if (!this.collapsiblePanel_Services.IsCollapsed)
            {
                this.m_configData = DalroTo.DotPrint.MiroLin.ConfigData.Load();
                if (!this.m_bgWorker.IsBusy && !this.m_isRunning)
                {
                    this.GetServices();
                }

                if (this.ClusterState == (int)CLUSTER_STATE.STAND_ALONE)
                {
                    this.raise_ReloadStarted(this, null, null);
                }
            }
        }

        /// <summary>
        /// Builds one list row from a Win32_Service object and adds it to m_items. Column order is
        /// display name, service name, state, start mode. ExecuteServiceAction reads SubItems[1] as
        /// the service name, so that order must stay the same. A null DisplayName, Name, State or
        /// StartMode throws from ToString; a null Description is kept as an empty text.
        /// </summary>
        private void LocalizeServiceItem(System.Management.ManagementBaseObject newObject)
        {
            // The four values are read before any localization, so a missing property throws here
            // before the row is built.
            System.String[] row = new System.String[]
            {
                newObject.GetPropertyValue("DisplayName").ToString(),
                newObject.GetPropertyValue("Name").ToString(),
                newObject.GetPropertyValue("State").ToString(),
                newObject.GetPropertyValue("StartMode").ToString()
            };
            // Localization is initialized for every row because this method is reached from
            // callback threads as well as the fallback thread, not only from the UI thread.
            if (!DalroTo.Common.Localization.LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new System.Exception("Localization failed!");
            }

            // Every state except Stopped keeps image index 3, and Stopped switches to 4. These
            // indexes depend on the order in which Initialize adds icons to the image list.
            System.Int32 serviceStatusImageIndex = 3;
            // The comparisons ignore case, so "running" also matches. A state outside these seven
            // keeps the raw WMI text in the column.
            if ((0 == System.String.Compare(row[2], "Running", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_Running");
            }
            else if ((0 == System.String.Compare(row[2], "Stopped", true)))
            {
                serviceStatusImageIndex = 4;
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_Stopped");
            }
            else if ((0 == System.String.Compare(row[2], "Start Pending", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_StartPending");
            }
            else if ((0 == System.String.Compare(row[2], "Stop Pending", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_StopPending");
            }
            else if ((0 == System.String.Compare(row[2], "Paused", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_Paused");
            }
            else if ((0 == System.String.Compare(row[2], "Pause Pending", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_PausePending");
            }
            else if ((0 == System.String.Compare(row[2], "Continue Pending", true)))
            {
                row[2] = DalroTo.Common.Localization.LocalizedResources.GetString("STATE_ContinuePending");
            }

            // Only these four start modes are translated. Any other value WMI reports, such as
            // "Boot", is shown unchanged.
            if ((0 == System.String.Compare(row[3], "Auto", true)))
            {
                row[3] = DalroTo.Common.Localization.LocalizedResources.GetString("STARTTYPE_Auto");
            }
            else if ((0 == System.String.Compare(row[3], "Manual", true)))
            {
                row[3] = DalroTo.Common.Localization.LocalizedResources.GetString("STARTTYPE_Manual");
            }
            else if ((0 == System.String.Compare(row[3], "Disabled", true)))
            {
                row[3] = DalroTo.Common.Localization.LocalizedResources.GetString("STARTTYPE_Disabled");
            }
            else if ((0 == System.String.Compare(row[3], "System", true)))
            {
                row[3] = DalroTo.Common.Localization.LocalizedResources.GetString("STARTTYPE_System");
            }

            System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(row, serviceStatusImageIndex);
            // The Tag holds the description text that ItemSelectionChanged copies into
            // RTB_Description.
            item.Tag = System.Convert.ToString(newObject.GetPropertyValue("Description"));
            this.m_items.Add(item);
        }

        /// <summary>
        /// Runs after InitializeComponent, so the designer's controls already exist. The order of
        /// the six Images.Add calls fixes which icon each index in LocalizeServiceItem shows.
        /// </summary>
        private void Initialize()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 21, "Entering TPServicesControl::Initialize");
            this.collapsiblePanel_Services.BoldText = DalroTo.Common.Localization.LocalizedResources.GetString("HEADER_CollapsiblePanel_Services");
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("eventlogError"));
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("eventlogWarn"));
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("eventlogInfo"));
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("services7"));
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("Stopped"));
            this.imageList_ServiceViewer.Images.Add((System.Drawing.Icon)DalroTo.Common.Localization.LocalizedResources.GetObject("ListViewIcon"));
            // WorkerReportsProgress must be true because the action methods call ReportProgress,
            // which throws InvalidOperationException otherwise. WorkerSupportsCancellation lets
            // CancelTasks call CancelAsync.
            this.m_bgWorker = new System.ComponentModel.BackgroundWorker();
            this.m_bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.m_bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            this.m_bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.m_bgWorker.WorkerReportsProgress = true;
            this.m_bgWorker.WorkerSupportsCancellation = true;
            this.m_progress = 0;
            this.m_isRunning = false;
            this.m_items = new System.Collections.Generic.List<System.Windows.Forms.ListViewItem>();
            this.m_highestPercentageReached = 0;
            // The task icons come from this assembly's MiroLin resources, while their captions
            // come from LocalizedResources.
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("DalroTo.DotPrint.MiroLin.MiroLin", System.Reflection.Assembly.GetExecutingAssembly());
            System.Drawing.Bitmap bmp1 = ((System.Drawing.Icon)resources.GetObject("services7")).ToBitmap();
            // The task tags "4" to "7" are parsed in collapsiblePanel_Services_TaskClicked and
            // reduced by 4 to pick the action. For example, "5" becomes 1, which starts the
            // selected service.
            DalroTo.Common.UIComponents.CollapsiblePanel.Task taskService = new DalroTo.Common.UIComponents.CollapsiblePanel.Task(bmp1, DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Services"), "4");
            System.Drawing.Bitmap bmp2 = ((System.Drawing.Icon)resources.GetObject("Start")).ToBitmap();
            DalroTo.Common.UIComponents.CollapsiblePanel.Task taskStart = new DalroTo.Common.UIComponents.CollapsiblePanel.Task(bmp2, DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Start"), "5");
            System.Drawing.Bitmap bmp3 = ((System.Drawing.Icon)resources.GetObject("Stop")).ToBitmap();
            DalroTo.Common.UIComponents.CollapsiblePanel.Task taskStop = new DalroTo.Common.UIComponents.CollapsiblePanel.Task(bmp3, DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Stop"), "6");
            System.Drawing.Bitmap bmp4 = ((System.Drawing.Icon)resources.GetObject("Restart")).ToBitmap();
            DalroTo.Common.UIComponents.CollapsiblePanel.Task taskRestart = new DalroTo.Common.UIComponents.CollapsiblePanel.Task(bmp4, DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Restart"), "7");
            this.collapsiblePanel_Services.AddTask(taskService);
            this.collapsiblePanel_Services.AddTask(taskStart);
            this.collapsiblePanel_Services.AddTask(taskStop);
            this.collapsiblePanel_Services.AddTask(taskRestart);
            // The task list gets the space left beside the list view, less 15. A control 600 wide
            // with a 400-wide list view gives 600 - 15 - 400 = 185.
            System.Int32 customTaskWidth = -15 - this.listView_Services.Width;
            System.Int32 taskListWidth = this.Width + customTaskWidth;
            this.collapsiblePanel_Services.CustomTaskListWidth = taskListWidth;

            // DoubleBuffered is a protected property of Control, so it is set on the list view
            // through reflection with an Instance | NonPublic lookup.
            typeof(System.Windows.Forms.Control).GetProperty(
                "DoubleBuffered",
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic).SetValue(this.listView_Services, true, null);
        }

        /// <summary>
        /// A non-stand-alone state loads nothing and reports 100 at once, so the host's progress
        /// display finishes and the list keeps its old rows.
        /// </summary>
        private void GetServices()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 106, "Entering TPServicesControl::GetServices");
            this.m_trySync = false;
            if (this.ClusterState == (int)CLUSTER_STATE.STAND_ALONE)
            {
                this.ReloadServices(null);
            }
            else
            {
                this.raise_ProgressMade2(this, 100);
            }
        }

        /// <summary>
        /// The fallback loader. It runs on its own thread, so it must touch the list view only
        /// through its thread. An exception is logged, and the loading state and progress are reset
        /// as when both load paths fail.
        /// </summary>
        private void GetServicesSync()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 166, "Entering TPServicesControl::GetServicesSync");
            try
            {
                this.m_isRunning = true;
                DalroTo.DotPrint.MiroLin.WMIMethods WMIM = new DalroTo.DotPrint.MiroLin.WMIMethods(this.ServerName, "");
                // The static call returns an ArrayList whose entries are cast to ManagementObject
                // one by one below.
                System.Collections.ArrayList services = DalroTo.DotPrint.MiroLin.WMIMethods.GetServices(this.ServerName);
                this.m_items.Clear();
                // The list view is cleared on its own thread.
                if (this.listView_Services.InvokeRequired)
                {
                    this.listView_Services.Invoke(new SyncCompleteDelegate(this.listView_Services.Items.Clear));
                }
                else
                {
                    this.listView_Services.Items.Clear();
                }
                // When the count is 0 the loop body never runs, so the division by services.Count
                // is never reached.
                for (System.Int32 i = 0; (i < services.Count); i = (i + 1))
                {
                    System.Management.ManagementObject service = ((System.Management.ManagementObject)(services[i]));
                    this.LocalizeServiceItem(service);
                    // Integer progress from the row index. With 50 services, row 25 gives 25 * 100
                    // / 50 = 50 and the last row gives 98; the final 100 is raised after the loop.
                    System.Int32 progress = ((i * 100) / services.Count);
                    this.raise_ProgressMade2(this, progress);
                }

                // The rows are handed to the UI thread before m_isRunning is cleared, so no reload
                // can begin while the list is being filled.
                this.GetServicesSyncComplete();
                this.m_isRunning = false;
                this.raise_ProgressMade2(this, 100);
                // Holds only the fallback thread for a second after reporting 100; the UI thread
                // is not blocked.
                System.Threading.Thread.Sleep(1000);
            }
            catch (System.Exception we)
            {
                DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "TPServicesControl.cpp", 193, ("Exception while GetServiceSync: " + we.ToString()));
                this.m_isRunning = false;
                // Reporting 100 on failure lets the host close its progress display even though
                // the list may be empty or partly filled.
                this.raise_ProgressMade2(this, 100);
            }
        }

        /// <summary>
        /// Used with Control.Invoke so that list view work from another thread runs on the list
        /// view's own thread.
        /// </summary>
        private delegate void SyncCompleteDelegate();
        private delegate void CompletedDelegate(System.Object sender, System.Management.CompletedEventArgs e);

        /// <summary>
        /// Called from the fallback thread, it invokes itself again on the UI thread. The second
        /// pass then replaces all rows at once and resizes the columns.
        /// </summary>
        private void GetServicesSyncComplete()
        {
            if (this.listView_Services.InvokeRequired)
            {
                SyncCompleteDelegate d = new SyncCompleteDelegate(this.GetServicesSyncComplete);
                this.listView_Services.Invoke(d);
            }
            else
            {
                this.listView_Services.Items.Clear();
                this.listView_Services.Items.AddRange(this.m_items.ToArray());
                this.ResizeColumnHeaders();
            }
        }

        /// <summary>
        /// Called once for each Win32_Service instance the async enumeration returns. It adds
        /// matching rows to m_items and estimates progress from the first letter of the service
        /// name.
        /// </summary>
        private void NewObject(System.Object sender, System.Management.ObjectReadyEventArgs e)
        {
            System.String serviceName = e.NewObject["Name"].ToString();
            // The upper-cased first character code minus 64 puts 'A' at 1 and 'Z' at 26. For
            // "Spooler", 'S' is 83, so the index is 19 and the percentage is 19 * 100 / 26 = 73.
            // An empty name throws here.
            System.Int32 index = ((System.Int32)e.NewObject["Name"].ToString().ToUpper()[0]) - 64;
            System.Int32 percent = (index * 100) / 26;
            // Names that start below 'A', such as digits, give an index of 0 or less and report a
            // full 100.
            if ((index <= 0))
            {
                percent = 100;
            }

            System.Boolean bFound = false;
            // Every configured name is compared, ignoring case, and any match adds the row. An
            // empty configured list skips the whole block, so the async path then shows no
            // services at all.
            System.Collections.Generic.List<System.String>.Enumerator enumSrvCfg = this.m_configData.services.GetEnumerator();
            if (enumSrvCfg.MoveNext())
            {
                do
                {
                    System.String dbServ = enumSrvCfg.Current;
                    if ((0 == System.String.Compare(serviceName, dbServ, true)))
                    {
                        bFound = true;
                    }
                }
                while (enumSrvCfg.MoveNext());

                if (bFound)
                {
                    this.LocalizeServiceItem(e.NewObject);
                }
            }

            // A percentage is raised only when it beats the highest so far, so names that arrive
            // out of alphabetical order never move the host's progress back.
            if ((this.m_progress <= 100 && percent > this.m_highestPercentageReached))
            {
                this.m_highestPercentageReached = percent;
                this.raise_ProgressMade2(this, percent);
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Called when the async enumeration ends. e.Status is not checked, so after a failure or
        /// the 20-second timeout, the rows gathered so far are shown.
        /// </summary>
        private void Completed(System.Object sender, System.Management.CompletedEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 322, "Entering TPServicesControl::Completed");

            try
            {
                try
                {
                    if (this.listView_Services.InvokeRequired)
                    {
                        // When called off the UI thread, it re-enters itself through Invoke with
                        // the same arguments, and only the UI-thread pass touches the list view.
                        CompletedDelegate d = new CompletedDelegate(this.Completed);
                        this.listView_Services.Invoke(d, sender, e);
                    }
                    else
                    {
                        this.listView_Services.Items.Clear();
                        this.listView_Services.Items.AddRange(this.m_items.ToArray());
                        this.ResizeColumnHeaders();
                        this.raise_ProgressMade2(this, 100);
                    }
                }
                catch (System.ArgumentException argEx)
                {
                    DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "TPServicesControl.cpp", 340, ("Could not add service to list: " + argEx.ToString()));
                }
            }
            finally
            {
                // This runs for both the outer and the invoked pass, and either way the load is
                // marked finished even if adding the rows threw.
                this.m_isRunning = false;
            }
        }

        /// <summary>
        /// The three context-menu handlers pass the same action codes that bgWorker_DoWork switches
        /// on: 0 to start, 1 to stop, 2 to restart.
        /// </summary>
        private void CMStartService(System.Object sender, System.EventArgs e)
        {
            this.ExecuteServiceAction(0);
        }

        private void CMStopService(System.Object sender, System.EventArgs e)
        {
            this.ExecuteServiceAction(1);
        }

        private void CMRestartService(System.Object sender, System.EventArgs e)
        {
            this.ExecuteServiceAction(2);
        }

        /// <summary>
        /// Shared by the task panel and the context menu. It reads the selected row, confirms
        /// dependent services for a stop or restart, starts the worker and tells the host through
        /// ReloadStarted.
        /// </summary>
        private void ExecuteServiceAction(System.Int32 action)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 483, "Entering TPServicesControl::ExecuteServiceAction");
            if ((this.listView_Services.SelectedItems.Count > 0))
            {
                // MultiSelect is off, so there is at most one selected row. Column 1 holds the
                // service name that the ServiceController needs.
                System.String selectedServiceName = this.listView_Services.SelectedItems[0].SubItems[1].Text;
                System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(selectedServiceName, this.ServerName);
                // Only a stop or restart prompts about dependents; a start never does. The dialog
                // is created with 1 for a stop and 0 for a restart.
                if ((service.DependentServices.Length > 0 && action != 0))
                {
                    System.Collections.Generic.List<System.ServiceProcess.ServiceController> dependentServices = this.GetDependentServices(service);
                    DependentServicesDialog depSerDlg;
                    if ((action == 1))
                    {
                        depSerDlg = new DependentServicesDialog(1, service.ServiceName);
                    }
                    else
                    {
                        depSerDlg = new DependentServicesDialog(0, service.ServiceName);
                    }

                    depSerDlg.SetServiceList(new System.Collections.ArrayList(dependentServices));
                    // Any result other than OK ends the method with no worker run and no
                    // ReloadStarted event.
                    if ((depSerDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK))
                    {
                        return;
                    }
                }

                // If the worker is already busy, the request is dropped, but ReloadStarted is
                // still raised below with the message for this action. The fields the worker reads
                // are set only for a request that runs.
                if (!this.m_bgWorker.IsBusy)
                {
                    this.m_errorMsg = System.String.Empty;
                    this.m_selectedServiceName = selectedServiceName;
                    this.m_bgWorker.RunWorkerAsync(action);
                }

                // The progress title follows the action code, so the host can show what is being
                // done while the worker runs.
                System.String msg;
                switch (action)
                {
                    case 0:
                        msg = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_StartService");
                        break;
                    case 1:
                        msg = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_StopService");
                        break;
                    case 2:
                        msg = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_RestartService");
                        break;
                    default:
                        msg = DalroTo.Common.Localization.LocalizedResources.GetString("PROGRESS_PleaseWait");
                        break;
                }

                this.raise_ReloadStarted(this, null, msg);
            }
            else
            {
                // With no row selected, the method only shows an information box.
                System.Windows.Forms.MessageBox.Show(DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_SelectService"), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Copies DependentServices into a list in the same order. RestartService later starts
        /// these services from the last one back to the first.
        /// </summary>
        private System.Collections.Generic.List<System.ServiceProcess.ServiceController> GetDependentServices(System.ServiceProcess.ServiceController service)
        {
            System.Collections.Generic.List<System.ServiceProcess.ServiceController> dependentServices = new System.Collections.Generic.List<System.ServiceProcess.ServiceController>();
            System.ServiceProcess.ServiceController[] serDepArray = service.DependentServices;
            for (System.Int32 i = 0; (i < serDepArray.Length); i = (i + 1))
            {
                dependentServices.Add(serDepArray[i]);
            }

            return dependentServices;
        }

        /// <summary>
        /// Runs on a worker thread. The UI culture and localization are set up on this thread
        /// because StartService, StopService and GenerateErrorMessage read localized strings here.
        /// </summary>
        private void bgWorker_DoWork(System.Object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 537, "Entering TPServicesControl::bgWorker_DoWork");
            DalroTo.Common.Localization.TPLocal.SetCurrentUICulture(false);
            if (!DalroTo.Common.Localization.LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new System.Exception("Localization failed!");
            }

            System.Boolean success = false;
            // An argument outside 0 to 2 matches no case and leaves success false, which the
            // completion handler reports as a failure.
            switch ((System.Int32)e.Argument)
            {
                case 0:
                    success = this.StartService();
                    break;
                case 1:
                    success = this.StopService();
                    break;
                case 2:
                    success = this.RestartService();
                    break;
            }

            e.Result = success;
        }

        /// <summary>
        /// Runs after the worker finishes. A false result shows m_errorMsg, or the generic warning
        /// when it is empty, and the list is then reloaded unless a load is already running.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(System.Object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 561, "Entering TPServicesControl::bgWorker_RunWorkerCompleted");
            if (!((System.Boolean)e.Result))
            {
                if (System.String.IsNullOrEmpty(this.m_errorMsg))
                {
                    System.Windows.Forms.MessageBox.Show(this, DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning"), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(this, this.m_errorMsg, DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }

            if (!this.m_isRunning)
            {
                // loadServices refreshes the rows only while the panel is expanded, so a collapsed
                // panel shows no reload after an action.
                this.loadServices();
            }
        }

        /// <summary>
        /// Passes the worker's percentages from WaitForStatus and RestartService on to the host as
        /// ProgressMade2.
        /// </summary>
        private void bgWorker_ProgressChanged(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.raise_ProgressMade2(this, e.ProgressPercentage);
        }

        /// <summary>
        /// Starts an async WMI enumeration of Win32_Service on the server. GetInstances with an
        /// observer returns right away, then NewObject runs for each instance and Completed runs
        /// once at the end.
        /// </summary>
        private void ReloadServices(System.Object o)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 124, "Entering TPServicesControl::ReloadServices");
            this.m_highestPercentageReached = 0;
            // The scope path takes the form \\server\root\CIMV2, so the machine name goes straight
            // into it.
            System.Management.ManagementScope ms = new System.Management.ManagementScope(("\\\\" + this.ServerName + "\\root\\CIMV2"));
            System.Management.ManagementPath mp = new System.Management.ManagementPath("Win32_Service");
            System.Management.ManagementClass wmiclass = new System.Management.ManagementClass(ms, mp, null);
            this.m_items.Clear();
            System.Management.EnumerationOptions listOptions = new System.Management.EnumerationOptions();
            listOptions.EnumerateDeep = false;
            // A 20-second timeout is passed in the enumeration options; Completed still runs when
            // it expires.
            System.TimeSpan ts = new System.TimeSpan(0, 0, 20);
            listOptions.Timeout = ts;
            System.Management.ManagementOperationObserver mao = new System.Management.ManagementOperationObserver();
            mao.ObjectReady += new System.Management.ObjectReadyEventHandler(this.NewObject);
            mao.Completed += new System.Management.CompletedEventHandler(this.Completed);
            // The flag is set before the call so that a second load request made during the
            // enumeration is skipped.
            this.m_isRunning = true;
            try
            {
                wmiclass.GetInstances(mao, listOptions);
            }
            catch (System.Exception)
            {
                // When the async call throws, progress drops to 2 and GetServicesSync runs on a
                // new thread. m_isRunning stays true, because that method sets and clears it
                // itself.
                try
                {
                    DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Info, "TPServicesControl.cpp", 149, "Fetching Services Async did not work. Trying Sync");
                    this.raise_ProgressMade2(this, 2);
                    System.Threading.Thread myThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.GetServicesSync));
                    myThread.Start();
                }
                catch (System.Exception ec)
                {
                    // Only a failure to start the fallback thread reaches this point. It shows the
                    // error and resets the loading state and progress.
                    System.Windows.Forms.MessageBox.Show(this, (DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_GetServicesError") + ec.ToString()), DalroTo.Common.Localization.LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    this.m_isRunning = false;
                    this.raise_ProgressMade2(this, 100);
                }
            }
        }

        /// <summary>
        /// Raises ReloadStarted with no title, the same signal loadServicesCM sends for a
        /// stand-alone reload.
        /// </summary>
        private void ShowPrForm()
        {
            this.raise_ReloadStarted(this, null, null);
        }

        /// <summary>
        /// Runs on the worker thread against a fresh controller for m_selectedServiceName. A
        /// service that is already running returns true at once; any other state waits for Running.
        /// </summary>
        private System.Boolean StartService()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 642, "Entering TPServicesControl::StartService");
            try
            {
                System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(this.m_selectedServiceName, this.ServerName);
                // Stopped gets Start and Paused gets Continue. StartPending, StopPending and any
                // other state send no command and only wait.
                switch (service.Status)
                {
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        return true;
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        service.Start();
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.StartPending:
                    case System.ServiceProcess.ServiceControllerStatus.StopPending:
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.Paused:
                        service.Continue();
                        break;
                }

                // Progress is forced to 100 after the wait whether it succeeded or not. A failed
                // wait leaves the start warning as the error.
                System.Boolean success = this.WaitForStatus(service, System.ServiceProcess.ServiceControllerStatus.Running);
                this.m_bgWorker.ReportProgress(100);
                if (!success)
                {
                    this.m_errorMsg = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning");
                }

                return success;
            }
            catch (System.Exception ex)
            {
                // Exceptions such as a missing service or refused access become the message shown
                // by bgWorker_RunWorkerCompleted.
                this.m_errorMsg = this.GenerateErrorMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// Mirrors StartService. A service that is already stopped returns true at once, and both
        /// Running and Paused receive Stop.
        /// </summary>
        private System.Boolean StopService()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 724, "Entering TPServicesControl::StopService");
            try
            {
                System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(this.m_selectedServiceName, this.ServerName);
                switch (service.Status)
                {
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        service.Stop();
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        return true;
                    case System.ServiceProcess.ServiceControllerStatus.StartPending:
                    case System.ServiceProcess.ServiceControllerStatus.StopPending:
                        break;
                    case System.ServiceProcess.ServiceControllerStatus.Paused:
                        service.Stop();
                        break;
                }

                System.Boolean success = this.WaitForStatus(service, System.ServiceProcess.ServiceControllerStatus.Stopped);
                this.m_bgWorker.ReportProgress(100);
                if (!success)
                {
                    this.m_errorMsg = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ServiceNotStoppedWarning");
                }

                return success;
            }
            catch (System.Exception ex)
            {
                this.m_errorMsg = this.GenerateErrorMessage(ex);
            }

            return false;
        }

        /// <summary>
        /// With no dependents, a restart is StopService followed by StartService, each with its own
        /// wait and error text. With dependents, the code below stops the service and then starts
        /// each dependent.
        /// </summary>
        private System.Boolean RestartService()
        {
            System.Boolean success = true;

            System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(this.m_selectedServiceName, this.ServerName);
            System.Collections.Generic.List<System.ServiceProcess.ServiceController> dependentServices = this.GetDependentServices(service);
            if ((dependentServices.Count == 0))
            {
                // A failed stop returns false before any start, so the service is not started
                // again after a stop that timed out.
                System.Boolean stopSuccessful = this.StopService();
                if (!stopSuccessful)
                {
                    return false;
                }

                return this.StartService();
            }

            try
            {
                // ServiceController.Stop stops the dependent services before the service itself,
                // so the confirmed dependents are all down after the wait.
                service.Stop();
                System.Boolean stopSuccessful = this.WaitForStatus(service, System.ServiceProcess.ServiceControllerStatus.Stopped);
                if (!stopSuccessful)
                {
                    return false;
                }

                // The dependents are started from the last one back to the first. The main service
                // is not started here by name; starting a dependent makes the service control
                // manager start the services it depends on.
                for (System.Int32 i = (dependentServices.Count - 1); (i >= 0); i = (i - 1))
                {
                    System.Int32 index = ((service.DependentServices.Length + 1) - i);
                    // Integer math with 3 dependents: i = 2 gives index 2, 2 / 3 = 0, so 50; i = 1
                    // gives index 3, so 100; and i = 0 gives index 4, also 100.
                    this.m_bgWorker.ReportProgress((((index / service.DependentServices.Length) + 1) * 50));
                    System.ServiceProcess.ServiceController sc = dependentServices[i];
                    try
                    {
                        // Start is not followed by a wait, so a dependent that fails later is not
                        // caught here. A failure that throws marks the restart failed and keeps
                        // the latest message, and the loop goes on with the rest.
                        sc.Start();
                    }
                    catch (System.Exception ex)
                    {
                        success = false;
                        this.m_errorMsg = (DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_FailedRestartService") + " " + ex.Message);
                    }
                }

                // Failures of the stop or its wait end up here and return false with m_errorMsg
                // left empty, so the generic warning is shown.
                return success;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Polls every 180 ms until the service reaches the target state, up to 78 refreshes (about
        /// 14 seconds), or until cancellation is requested. Progress starts at 20 and rises by 1
        /// per poll, topping out at 98.
        /// </summary>
        private System.Boolean WaitForStatus(System.ServiceProcess.ServiceController service, System.ServiceProcess.ServiceControllerStatus status)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 763, "Entering TPServicesControl::WaitForStatus");
            System.Int32 pollsLeft = 80;
            System.Int32 oldProgress = 0;
            System.Int32 progress = 20;
            this.m_bgWorker.ReportProgress(20);
            // If the service is already in the target state, the loop is skipped and the method
            // returns true without polling.
            if ((service.Status != status))
            {
                do 
                {
                    pollsLeft = (pollsLeft - 1);
                    if ((pollsLeft <= 1 || this.m_bgWorker.CancellationPending))
                    {
                        break;
                    }

                    // Refresh rereads the status, which the while condition then checks after the
                    // sleep.
                    service.Refresh();
                    System.Threading.Thread.Sleep(180);
                    progress = (progress + 1);
                    if ((progress > oldProgress && progress <= 100))
                    {
                        oldProgress = progress;
                        this.m_bgWorker.ReportProgress(progress);
                    }
                }
                while (service.Status != status);
            }

            // A timeout or a cancellation leaves the status different from the target, so the
            // controller is closed and false is returned.
            if ((service.Status != status))
            {
                service.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each column except the last is sized to its content and then to its header. A width of
        /// -2 on the last column makes the list view stretch it over the remaining width.
        /// </summary>
        private void ResizeColumnHeaders()
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 807, "Entering TPServicesControl::ResizeColumnHeaders");
            for (System.Int32 col = 0; (col < this.listView_Services.Columns.Count - 1); col = (col + 1))
            {
                this.listView_Services.AutoResizeColumn(col, System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent);
                this.listView_Services.AutoResizeColumn(col, System.Windows.Forms.ColumnHeaderAutoResizeStyle.HeaderSize);
            }

            this.listView_Services.Columns[(this.listView_Services.Columns.Count - 1)].Width = -2;
        }

        /// <summary>
        /// Builds the text shown after a failed action. The detailed form includes the inner
        /// Win32Exception's message and native error code in decimal.
        /// </summary>
        private System.String GenerateErrorMessage(System.Exception exception)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 686, "Entering TPServicesControl::GenerateErrorMessage");
            System.String message = null;
            try
            {
                // When the inner exception is missing or is not a Win32Exception, the as-cast
                // gives null and the dereference throws. The catch below then builds the short
                // form from the outer message.
                System.Int32 err = (exception.InnerException as System.ComponentModel.Win32Exception).NativeErrorCode;
                message = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning") + "\n" + DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Message") + " \"" + exception.InnerException.Message + "\" " + "\n" + DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Error") + ": " + err.ToString();
                DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "TPServicesControl.cpp", 698, "Failed to start the selected service. Message: " + exception.Message + " Inner Exception: " + exception.InnerException.Message);
            }
            catch (System.Exception ex2)
            {
                message = DalroTo.Common.Localization.LocalizedResources.GetString("MESSAGE_ServiceNotStartedWarning") + "\n" + DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Message") + " \"" + exception.Message + "\"";
                DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "TPServicesControl.cpp", 706, "Failed to start the selected service. Message: " + exception.Message + " " + ex2.Message);
            }

            return message;
        }

        /// <summary>
        /// Disposes the designer container, which owns the image list created with it.
        /// </summary>
        private void DisposeComponents()
        {
            System.ComponentModel.IContainer cdi = this.components;
            if ((cdi != null))
            {
                cdi.Dispose();
            }
        }

        /// <summary>
        /// Builds the layout and wires the panel and list view events. The BoldText set here is
        /// replaced in Initialize by the localized header.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TPServicesControl));
            this.collapsiblePanel_Services = new DalroTo.Common.UIComponents.CollapsiblePanel();
            this.RTB_Description = new System.Windows.Forms.RichTextBox();
            this.listView_Services = new System.Windows.Forms.ListView();
            this.columnHeader_DisplayName = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_ServiceName = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_Status = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_StartupType = new System.Windows.Forms.ColumnHeader();
            this.imageList_ServiceViewer = new System.Windows.Forms.ImageList(this.components);
            this.label_Desc = new System.Windows.Forms.Label();
            this.collapsiblePanel_Services.SuspendLayout();
            this.SuspendLayout();
            this.collapsiblePanel_Services.AdditionalGlyphImage = null;
            resources.ApplyResources(this.collapsiblePanel_Services, "collapsiblePanel_Services");
            this.collapsiblePanel_Services.AnimationDelay = 30U;
            this.collapsiblePanel_Services.BackColor = System.Drawing.Color.Transparent;
            this.collapsiblePanel_Services.BoldText = "DalroTo Related Services";
            this.collapsiblePanel_Services.Controls.Add(this.RTB_Description);
            this.collapsiblePanel_Services.Controls.Add(this.listView_Services);
            this.collapsiblePanel_Services.Controls.Add(this.label_Desc);
            this.collapsiblePanel_Services.CustomTaskListWidth = 0;
            this.collapsiblePanel_Services.GradientEnabled = false;
            this.collapsiblePanel_Services.HelpGlyphImage = ((System.Drawing.Image)(resources.GetObject("collapsiblePanel_Services.HelpGlyphImage")));
            this.collapsiblePanel_Services.HelpText = "";
            this.collapsiblePanel_Services.MinimumSize = new System.Drawing.Size(299, 45);
            this.collapsiblePanel_Services.Name = "collapsiblePanel_Services";
            this.collapsiblePanel_Services.NormalText = "";
            this.collapsiblePanel_Services.PanelBorder = DalroTo.Common.UIComponents.CollapsiblePanel.PanelBorderStyle.NoBorder;
            this.collapsiblePanel_Services.ShowHelpGlyph = false;
            this.collapsiblePanel_Services.TabStop = true;
            this.collapsiblePanel_Services.Expanded += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelExpandedEventHandler(this.collapsiblePanel_Services_Expanded);
            this.collapsiblePanel_Services.TaskClicked += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelTaskClickedEventHandler(this.collapsiblePanel_Services_TaskClicked);
            this.collapsiblePanel_Services.MouseUp += new System.Windows.Forms.MouseEventHandler(this.collapsiblePanel_Services_MouseUp);
            resources.ApplyResources(this.RTB_Description, "RTB_Description");
            this.RTB_Description.BackColor = System.Drawing.SystemColors.Window;
            this.RTB_Description.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.RTB_Description.Name = "RTB_Description";
            this.RTB_Description.ReadOnly = true;
            this.RTB_Description.TabStop = false;
            resources.ApplyResources(this.listView_Services, "listView_Services");
            this.listView_Services.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listView_Services.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_DisplayName,
            this.columnHeader_ServiceName,
            this.columnHeader_Status,
            this.columnHeader_StartupType});
            this.listView_Services.FullRowSelect = true;
            this.listView_Services.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Services.HideSelection = false;
            this.listView_Services.MultiSelect = false;
            this.listView_Services.Name = "listView_Services";
            this.listView_Services.SmallImageList = this.imageList_ServiceViewer;
            this.listView_Services.UseCompatibleStateImageBehavior = false;
            this.listView_Services.View = System.Windows.Forms.View.Details;
            this.listView_Services.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_Services_MouseUp);
            this.listView_Services.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView_Services_ItemSelectionChanged);
            resources.ApplyResources(this.columnHeader_DisplayName, "columnHeader_DisplayName");
            resources.ApplyResources(this.columnHeader_ServiceName, "columnHeader_ServiceName");
            resources.ApplyResources(this.columnHeader_Status, "columnHeader_Status");
            resources.ApplyResources(this.columnHeader_StartupType, "columnHeader_StartupType");
            this.imageList_ServiceViewer.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList_ServiceViewer, "imageList_ServiceViewer");
            this.imageList_ServiceViewer.TransparentColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label_Desc, "label_Desc");
            this.label_Desc.Name = "label_Desc";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.collapsiblePanel_Services);
            this.Name = "TPServicesControl";
            this.collapsiblePanel_Services.ResumeLayout(false);
            this.collapsiblePanel_Services.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A task tag that is not an integer makes Parse throw a FormatException. Tags outside 4 to
        /// 7 match no case and do nothing.
        /// </summary>
        private void collapsiblePanel_Services_TaskClicked(DalroTo.Common.UIComponents.CollapsiblePanel sender, DalroTo.Common.UIComponents.CollapsiblePanel.Task task)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 359, "Entering TPServicesControl::collapsiblePanel_Services_TaskClicked");
            switch ((System.Int32.Parse(task.Tag.ToString()) - 4))
            {
                case 0: // Services
                    this.ShowServicesViewer(sender, new System.EventArgs());
                    break;
                case 1: // Start
                    this.ExecuteServiceAction(0);
                    break;
                case 2: // Stop
                    this.ExecuteServiceAction(1);
                    break;
                case 3: // Restart
                    this.ExecuteServiceAction(2);
                    break;
            }
        }

        /// <summary>
        /// Also fires for the item being deselected, so the box ends up with the description of the
        /// row selected last.
        /// </summary>
        private void listView_Services_ItemSelectionChanged(System.Object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 451, "Entering TPServicesControl::listView_Services_ItemSelectionChanged");
            try
            {
                // The list view's item index is used to read m_items. If a reload has just cleared
                // m_items while old rows are still displayed, the index is out of range and the
                // failure is logged.
                this.RTB_Description.Text = ((System.String)(this.m_items[e.ItemIndex].Tag));
            }
            catch (System.ArgumentOutOfRangeException aoore)
            {
                DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Error, "TPServicesControl.cpp", 458, "Could not add item description text: " + aoore.ToString());
            }
        }

        /// <summary>
        /// A right-click builds a new context menu each time. The Index values 0, 1, 2 and 4 match
        /// the positions in AddRange, with the separator at 3.
        /// </summary>
        private void listView_Services_MouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 390, "Entering TPServicesControl::listView_Services_MouseUp");
            if ((e.Button == System.Windows.Forms.MouseButtons.Right))
            {
                System.Windows.Forms.ContextMenu menu1 = new System.Windows.Forms.ContextMenu();
                System.Windows.Forms.MenuItem itemStart = new System.Windows.Forms.MenuItem();
                System.Windows.Forms.MenuItem itemStop = new System.Windows.Forms.MenuItem();
                System.Windows.Forms.MenuItem itemRestart = new System.Windows.Forms.MenuItem();
                System.Windows.Forms.MenuItem itemRefresh = new System.Windows.Forms.MenuItem();
                System.Windows.Forms.MenuItem separator = new System.Windows.Forms.MenuItem();

                separator.Text = "-";

                menu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
                {
                    itemStart,
                    itemStop,
                    itemRestart,
                    separator,
                    itemRefresh
                });

                itemStart.Index = 0;
                itemStart.Name = "ServicesItemsStartService";
                itemStart.Text = DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Start");
                itemStart.Click += new System.EventHandler(this.CMStartService);

                itemStop.Index = 1;
                itemStop.Name = "ServicesItemsStopService";
                itemStop.Text = DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Stop");
                itemStop.Click += new System.EventHandler(this.CMStopService);

                itemRestart.Index = 2;
                itemRestart.Name = "ServicesItemsRestartService";
                itemRestart.Text = DalroTo.Common.Localization.LocalizedResources.GetString("STRING_Restart");
                itemRestart.Click += new System.EventHandler(this.CMRestartService);

                itemRefresh.Index = 4;
                itemRefresh.Name = "ServicesRefresh";
                itemRefresh.Text = DalroTo.Common.Localization.LocalizedResources.GetString("STRING_RefreshServices");
                // The refresh item uses loadServicesCM, so a manual refresh also raises
                // ReloadStarted for a stand-alone server.
                itemRefresh.Click += new System.EventHandler(this.loadServicesCM);

                System.Drawing.Point p = new System.Drawing.Point(e.X, e.Y);

                menu1.Show(this.listView_Services, p);
            }
        }

        /// <summary>
        /// Only right-clicks on the panel reach the host, through MouseClicked with the panel as
        /// sender.
        /// </summary>
        private void collapsiblePanel_Services_MouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DalroTo.Common.Logging.DbgLog.GetInstance().Log(DalroTo.Common.Logging.DbgLog.LogLevel.Trace, "TPServicesControl.cpp", 381, "Entering TPServicesControl::collapsiblePanel_Services_MouseUp");
            if ((e.Button == System.Windows.Forms.MouseButtons.Right))
            {
                this.raise_MouseClicked(sender, e);
            }
        }

        /// <summary>
        /// Expanding the panel triggers a load, which loadServicesCM performs only once the panel
        /// reports that it is not collapsed.
        /// </summary>
        private void collapsiblePanel_Services_Expanded(DalroTo.Common.UIComponents.CollapsiblePanel sender)
        {
            this.loadServicesCM(sender, new System.EventArgs());
        }

        /// <summary>
        /// When disposing, base.Dispose runs in a finally block, so the control is still released
        /// even if disposing the component container throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// ProgressMade2 uses this signature to carry a bare percentage instead of event args.
        /// </summary>
        public delegate void CustomEventHandler(System.Object sender, System.Int32 progress);

        public delegate void ProgressMadeEventHandler(System.Object sender, System.ComponentModel.ProgressChangedEventArgs e);

        /// <summary>
        /// Gives ReloadStarted handlers the title text, which may be null, beside the usual sender
        /// and args.
        /// </summary>
        public delegate void ReloadStartedEventHandler(System.Object sender, System.EventArgs e, System.String title);
    }
}
