/*
 * Shows one server's settings as grouped rows in a list view inside a collapsible panel, and turns
 * panel tasks, double-clicks and context-menu picks into events for the host. Loading runs on a
 * BackgroundWorker: LoadSettings starts it, DoWork calls GetSettings to fetch four blocks of
 * settings while reporting progress, and RunWorkerCompleted stores the result in
 * m_currentSettings, rebuilds the rows and raises LoadSettingsCompleted. m_currentSettings is
 * shared state: SendConfiguration, the double-click tab logic and the Show helpers all read it,
 * and it stays null until the first load completes. ServerName, ClusterState, ThinShareEditable
 * and Console are set from outside and steer what is fetched, how rows are coloured and which
 * dialogs can be shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using DalroTo.Common.UIComponents;
using DalroTo.Common.Localization;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using Microsoft.ManagementConsole.Advanced;
using System.Windows.Forms.Design;
using DalroTo.Common.Logging;
using System.Text;
using System.Drawing.Drawing2D;
namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Shows the server settings in a collapsible panel.
    /// </summary>
    public class TPSettingsControl : UserControl
    {
        /// <summary>
        /// Passed as the image index of every row the control adds.
        /// </summary>
        private const int ConstNoKey = 5;
        /// <summary>
        /// Gap subtracted, with the list view width, from the control width to size the panel's
        /// task list in Initialize.
        /// </summary>
        private const int ConstControlDistance = 15;
        /// <summary>
        /// A ColumnHeader width of -2 makes WinForms size the Value column automatically instead of
        /// using a fixed pixel width.
        /// </summary>
        private const int ConstAutoResize = -2;

        /// <summary>
        /// Passed as the worker argument by LoadSettings and reaches GetSettings as its first
        /// parameter.
        /// </summary>
        private const int ActionRefreshSettings = 6;
        /// <summary>
        /// Action numbers 8 to 10 are stored as strings in the panel task tags and parsed back in
        /// collapsiblePanel_Settings_TaskClicked, so a tag and its case label must stay equal.
        /// </summary>
        private const int ActionEditSettings = 8;
        private const int ActionSendConfiguration = 9;
        private const int ActionRefreshAll = 10;

        /// <summary>
        /// Passed to TPSettings, RemoteVersion, WMIMethods and SendComputerConfig; it must be set
        /// before a load starts.
        /// </summary>
        string m_ServerName;
        /// <summary>
        /// Compared with CLUSTER_STATE values; rows of a server that is not stand-alone are mostly
        /// drawn gray and the spooler tab is left out of the tab count.
        /// </summary>
        int m_ClusterState;
        /// <summary>
        /// Decides whether the thin share row shows the fetched status or a gray "not available",
        /// and whether double-clicking that row opens a tab.
        /// </summary>
        bool m_bIsThinShareEditable;

        // define an async worker thread that reads the settings
        BackgroundWorker m_bgWorker = null;
        // the MMC console
        Microsoft.ManagementConsole.Advanced.Console m_MMCConsole = null;

        /// <summary>
        /// Forwards the worker's ProgressChanged arguments; the percentages are set in GetSettings.
        /// </summary>
        public delegate void ProgressMadeEventHandler(object sender, ProgressChangedEventArgs e);
        /// <summary>Indicates the progress of the background worker.</summary>
        public event ProgressMadeEventHandler ProgressMade;

        /// <summary>
        /// The int is the index of the settings tab to open, worked out in
        /// listView_Settings_DoubleClick; the panel's edit task always sends 0.
        /// </summary>
        public delegate void OpenSettingsEventHandler(object sender, int e);
        /// <summary>Indicates an open settings request.</summary>
        public event OpenSettingsEventHandler OpenSettingsClicked;

        /// <summary>Indicates a refresh request.</summary>
        public event EventHandler RefreshAllClicked;

        /// <summary>Indicates a mouse event.</summary>
        public event MouseEventHandler MouseClicked;

        /// <summary>Indicates that the loading process has been completed</summary>
        public event EventHandler LoadSettingsCompleted;

        /// <summary>
        /// The four groups are compared by reference in the double-click handler to tell which
        /// block a selected row belongs to.
        /// </summary>
        private ListViewGroup m_GroupLicenseSrv;
        private ListViewGroup m_GroupThinShare;
        private ListViewGroup m_GroupSpoolerFlags;
        private ListViewGroup m_GroupTracking;

        /// <summary>
        /// Set only by a completed, not cancelled load; every reader depends on it being non-null.
        /// </summary>
        private TPSettings m_currentSettings = null;

        private CollapsiblePanel collapsiblePanel_Settings;
        private ListView listView_Settings;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The order is fixed: InitializeComponent creates the panel and list view that Initialize
        /// uses, and Initialize creates the worker that InitializeBackgroundWorker wires up.
        /// </summary>
        public TPSettingsControl()
        {
            bool bInit = false;
            try
            {
                InitializeComponent();

                this.Initialize();

                this.InitializeBackgroundWorker();
                bInit = true;
            }
            finally
            {
                // bInit is true only after all three steps succeed, so a throw in any of them
                // disposes the half-built control before the exception leaves the constructor.
                if(!bInit) base.Dispose(true);
            }
        }

        /// <summary>Gets or sets the Servername.</summary>
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        public int ClusterState
        {
            get { return m_ClusterState; }
            set { m_ClusterState = value; }
        }
        
        public bool ThinShareEditable
        {
            get { return m_bIsThinShareEditable; }
            set { m_bIsThinShareEditable = value; }
        }

        public Microsoft.ManagementConsole.Advanced.Console Console
        {
            get { return m_MMCConsole; }
            set { m_MMCConsole = value; }
        }

        /// <summary>Loads the settings.</summary>
        public void LoadSettings()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 95, "Entering TPSettingsControl::LoadSettings");
                        
            // Nothing loads while the panel is collapsed; collapsiblePanel_Settings_Expanded calls
            // back here once it opens.
            if (!this.collapsiblePanel_Settings.IsCollapsed)
            {
                // A request made while a load is running is dropped rather than queued, so the
                // list shows the earlier load's result.
                if (!m_bgWorker.IsBusy)
                    m_bgWorker.RunWorkerAsync(ActionRefreshSettings);
            }
        }

        /// <summary>Called when the cancel operation is clicked.</summary>
        public void CancelOperation(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 89, "Entering TPSettingsControl::CancelOperation");

            // This only sets the cancellation flag. GetSettings checks it when its fetches are
            // done, and a cancelled load leaves the list as it was.
            m_bgWorker.CancelAsync();
        }

        /// <summary>Is the control busy with reading the settings.</summary>
        public bool isLoading()
        {
            return m_bgWorker.IsBusy;
        }

        public void SendConfiguration(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 604, "Entering TPSettingsControl::SendConfiguration");

            // m_currentSettings is null until the first RunWorkerCompleted: without it, nothing
            // is sent. trackingInfo[3] must hold an integer or Parse throws.
            if (m_currentSettings == null)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPSettingsControl.cpp", 606, "No settings loaded");
                return;
            }
            int intTrackingInfo = Int32.Parse(m_currentSettings.trackingInfo[3]);

            MessageBoxParameters par = new MessageBoxParameters();
            par.Buttons = MessageBoxButtons.OK;
            // Tracking types 3 and 4 on a stand-alone server show a "nothing to send" notice and
            // return; on any other cluster state these types go on to send.
            if (intTrackingInfo == 3 || intTrackingInfo == 4)
            {
                if (ClusterState == (int)CLUSTER_STATE.STAND_ALONE)  //Stand alone
                {
                    par.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                    par.Icon = MessageBoxIcon.Information;
                    par.Text = LocalizedResources.GetString("MESSAGE_NothingToSend");
                    m_MMCConsole.ShowDialog(par);
                    return;
                }
            }
          
            SendComputerConfig conf;
            // The configuration is always sent with false and STAND_ALONE, whatever ClusterState
            // holds.
            conf = new SendComputerConfig(this.ServerName, false, CLUSTER_STATE.STAND_ALONE);
            string errMsg = "";
            int ret = conf.SendConfig(m_MMCConsole, out errMsg);
            // 1 or 2 shows a warning with errMsg on a new line, 3 or 4 returns with no dialog, and
            // any other code, such as 0, is reported as success.
            switch (ret)
            {
                default:
                    //Successful sent
                    par.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                    par.Icon = MessageBoxIcon.Information;
                    par.Text = LocalizedResources.GetString("MESSAGE_MachineConfigSuccess");
                    break;
                case 1:
                case 2:
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPSettingsControl.cpp", 629, "Failed to send machine configuration");
                    par.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                    par.Icon = MessageBoxIcon.Warning;
                    par.Text = LocalizedResources.GetString("MESSAGE_FailSendConfig") + "\n" + errMsg;
                    break;
                case 3:
                case 4:
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TPSettingsControl.cpp", 624, "Configuration not sent");
                    return;
            }
            m_MMCConsole.ShowDialog(par);
        }

        /// <summary>Collapses this user control.</summary>
        public void Collapse()
        {
            collapsiblePanel_Settings.Collapse();
        }

        /// <summary>Expands this user control.</summary>
        public void Expand()
        {
            this.collapsiblePanel_Settings.Expand();
        }

        /// <summary>
        /// Checks whether the user control is expanded or collapsed.
        /// </summary>
        public bool IsCollapsed()
        {
            return collapsiblePanel_Settings.IsCollapsed;
        }

        /// <summary>Initializes then.</summary>
        private void Initialize()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 20, "Entering TPSettingsControl::Initialize");
            // Relies on InitializeComponent having run, since it replaces the panel header set
            // there with a localized one.
            this.collapsiblePanel_Settings.BoldText = LocalizedResources.GetString("HEADER_ServerSettings");


            // Must exist before InitializeBackgroundWorker subscribes its handlers, and before any
            // LoadSettings or isLoading call.
            m_bgWorker = new BackgroundWorker();

            // The Edit, group and Refresh icons are read from this resource set and turned into
            // bitmaps for the three panel tasks.
            ResourceManager res = new ResourceManager("DalroTo.DotPrint.MiroLin.MiroLin", System.Reflection.Assembly.GetExecutingAssembly());

            //Add a task to edit the settings
            Bitmap bm = ((Icon)res.GetObject("Edit")).ToBitmap();
            // The third argument becomes the task's Tag, which the task click handler parses with
            // Int32.Parse.
            CollapsiblePanel.Task task = new CollapsiblePanel.Task(bm, LocalizedResources.GetString("STRING_EditSettings"), ActionEditSettings.ToString());

            bm = ((Icon)res.GetObject("group")).ToBitmap();
            CollapsiblePanel.Task sendTask = new CollapsiblePanel.Task(bm, LocalizedResources.GetString("STRING_SendConfiguration"), ActionSendConfiguration.ToString());

            bm = ((Icon)res.GetObject("Refresh")).ToBitmap();
            CollapsiblePanel.Task refreshTask = new CollapsiblePanel.Task(bm, LocalizedResources.GetString("STRING_RefreshAll"), ActionRefreshAll.ToString());

            // Tasks are added in this order: edit, send configuration, refresh all.
            this.collapsiblePanel_Settings.AddTask(task);
            this.collapsiblePanel_Settings.AddTask(sendTask);
            this.collapsiblePanel_Settings.AddTask(refreshTask);

            m_GroupThinShare = new ListViewGroup();
            m_GroupThinShare.Header = LocalizedResources.GetString("GROUP_ThinShare");

            m_GroupLicenseSrv = new ListViewGroup();
            m_GroupLicenseSrv.Header = LocalizedResources.GetString("GROUP_LicenseSettings");

            m_GroupSpoolerFlags = new ListViewGroup();
            m_GroupSpoolerFlags.Header = LocalizedResources.GetString("GROUP_SpoolerFlags");

            m_GroupTracking = new ListViewGroup();
            m_GroupTracking.Header = LocalizedResources.GetString("GROUP_Tracking");

            // Groups are shown in the order they are added: license, spooler flags, tracking, thin
            // share.
            listView_Settings.Groups.Add(m_GroupLicenseSrv);
            listView_Settings.Groups.Add(m_GroupSpoolerFlags);
            listView_Settings.Groups.Add(m_GroupTracking);
            listView_Settings.Groups.Add(m_GroupThinShare);

            // The task list gets the width left beside the list view: with a control 800 wide and
            // a list 500 wide, 800 - 15 - 500 gives 285.
            int customTaskListWidth = -ConstControlDistance - this.listView_Settings.Width;
            int customTaskListNewWidth = this.Width + customTaskListWidth;
            this.collapsiblePanel_Settings.CustomTaskListWidth = customTaskListNewWidth;

            #region Create columns
            // The first column holds the empty first string of each row and is kept 30 pixels
            // wide.
            ColumnHeader chIcon = new ColumnHeader();
            chIcon.Text = "";
            chIcon.Width = 30;
            listView_Settings.Columns.Add(chIcon);

            ColumnHeader chName = new ColumnHeader();
            chName.Text = "Name";
            chName.Width = 250;
            listView_Settings.Columns.Add(chName);

            // The third string of each row, the setting's value, lands here.
            ColumnHeader chValue = new ColumnHeader();
            chValue.Text = "Value";
            chValue.Width = ConstAutoResize;
            listView_Settings.Columns.Add(chValue);
            #endregion

            //Remove the flickering
            typeof(Control).GetProperty(
                    "DoubleBuffered", 
                    System.Reflection.BindingFlags.NonPublic | 
                    System.Reflection.BindingFlags.Instance)
                .SetValue(this.listView_Settings, true, null);
        }

        /// <summary>Initializes the background worker.</summary>
        private void InitializeBackgroundWorker()
        {
            // Called once from the constructor; calling it again would subscribe each handler a
            // second time.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 105, "Entering TPSettingsControl::InitializeBackgroundWorker");

            this.m_bgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
            this.m_bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            this.m_bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.bgWorker_ProgressChanged);

            // ReportProgress throws InvalidOperationException unless progress reporting is
            // enabled, and CancelAsync throws unless cancellation is, so both flags are needed by
            // GetSettings and CancelOperation.
            this.m_bgWorker.WorkerReportsProgress = true;
            this.m_bgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the work it calls must not touch the list view; rows
        /// are built later in bgWorker_RunWorkerCompleted.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 115, "Entering TPSettingsControl::bgWorker_DoWork");

            BackgroundWorker worker = sender as BackgroundWorker;
            e.Result = GetSettings((int)e.Argument, worker, e);
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run leaves the list and m_currentSettings as they were; returning here
            // also avoids reading Result, which throws when the run was cancelled.
            if (e.Cancelled)
                return;
            // Rows are rebuilt from scratch each time, so a completed load never shows rows from
            // the previous one.
            this.listView_Settings.Items.Clear();
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 123, "Entering TPSettingsControl::bgWorker_RunWorkerCompleted");

            // e.Result is cast without checking e.Error. If GetSettings threw, reading Result
            // rethrows the exception here.
            TPSettings settingsObj = (TPSettings)e.Result;
            // Must be assigned before the Show helpers run, since they read the settings from this
            // field and not from a parameter.
            m_currentSettings = settingsObj;

            // This array is reused for every row of the load, including the rows added by
            // ShowTrackingStatus and ShowThinShareStatus; only slots 1 and 2 are rewritten and
            // slot 0 stays empty.
            String[] saLine = new String[5];

            LicenseServerAddress licServer = settingsObj.licenseServer;
            saLine[0] = "";
            saLine[1] = LocalizedResources.GetString("STRING_CLSServer");
            saLine[2] = licServer.address + ":" + licServer.port;
            this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, this.listView_Settings.ForeColor, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupLicenseSrv,true));

            saLine[1] = LocalizedResources.GetString("STRING_CLSUrl");
            saLine[2] = licServer.mngntUrl;
            ListViewItem item = this.CreateSettingsItem(saLine, ConstNoKey, this.listView_Settings.ForeColor, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupLicenseSrv, true);
            this.listView_Settings.Items.Add(item);
            // Without this, the item's own colour and font would hide the sub-item style set
            // below.
            item.UseItemStyleForSubItems = false;
            // The underline is what marks this value as a link: the mouse move and click handlers
            // look for an underlined sub-item, and this is the only place that sets one.
            Font tmpFont = new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Underline);
            Color fore = Color.Blue;
            item.SubItems[2].ForeColor = fore;
            item.SubItems[2].Font = tmpFont;

            // Added in block order, though each row is shown under its own group whatever the
            // order.
            ShowSpoolerFlags();
            ShowTrackingStatus(saLine);
            ShowThinShareStatus(saLine);
            // Raised only after all rows are in place and never for a cancelled run.
            if (LoadSettingsCompleted != null)
                LoadSettingsCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Runs on the thread that started the worker and hands the event to OnProgressMade.
        /// </summary>
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnProgressMade(e);
        }

        /// <summary>Gets the server settings.</summary>
        /// <returns>The server settings</returns>
        private TPSettings GetSettings(int n, BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Runs on the worker thread; it reads ServerName when it builds the TPSettings object.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 408, "Entering TPSettingsControl::GetSettings");
            
            TPSettings tpSettings = new TPSettings(this.ServerName);

            // The four fetches run in sequence, and each is followed by a progress step of 25,
            // giving 25, 50, 75 and 100.
            tpSettings.FetchLicenseServer();
            worker.ReportProgress(25);
            tpSettings.FetchSpoolerFlags();
            worker.ReportProgress(50);
            tpSettings.FetchTrackingInfo();
            worker.ReportProgress(75);
            tpSettings.FetchThinShareInfo();
            worker.ReportProgress(100);

            // Cancellation is checked only after all four fetches, so a cancel request does not
            // cut a fetch short; it only marks the run as cancelled so the completion handler
            // skips it.
            if (worker.CancellationPending)
                e.Cancel = true;
            return tpSettings;
        }

        /// <summary>
        /// Handler for the context menu's refresh item; like any LoadSettings call it does nothing
        /// while collapsed or busy.
        /// </summary>
        private void RefreshSettings(object sender, EventArgs e)
        {
            LoadSettings();
        }

        private void ShowSpoolerFlags()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 166, "Entering TPPrintControl2::DisplaySpoolerFlags");

            // The result picks both the row labels and whether a third, information row is shown.
            bool bIsServer2008R2OrAbove = WMIMethods.IsServer2008R2OrAbove(ServerName);

            String[] saLine = new String[3];
            String[] saLineTmp = new String[3];
            String[] saLineInfo = new String[3];

            // On this branch only two rows appear and saLineInfo is never added.
            if (bIsServer2008R2OrAbove)
            {
                saLine[1]       = LocalizedResources.GetString("STRING_Spooler2008R2_LogFlag_Admin");
                saLineTmp[1]    = LocalizedResources.GetString("STRING_Spooler2008R2_LogFlag_Operational");
                saLineInfo[1]   = "";
            }
            else
            {
                saLine[1]       = LocalizedResources.GetString("STRING_SpoolerErrorFlag");
                saLineTmp[1]    = LocalizedResources.GetString("STRING_SpoolerWarningFlag");
                saLineInfo[1]   = LocalizedResources.GetString("STRING_SpoolerInformationFlag");
            }

            // Only a stand-alone server gets values in the rows; otherwise the label rows are
            // added gray with an empty value column.
            if (ClusterState == (int)CLUSTER_STATE.STAND_ALONE)
            {
                //spoolerFlags[0] errors, spoolerFlags[1] warnings, spoolerFlags[2] info
                saLine[2] = m_currentSettings.spoolerFlags[0];
                saLineTmp[2] = m_currentSettings.spoolerFlags[1];
                saLineInfo[2] = m_currentSettings.spoolerFlags[2];

                // Plain rows keep the list view's default colours, so the context menu leaves
                // editing enabled for them.
                this.listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, m_GroupSpoolerFlags));
                this.listView_Settings.Items.Add(new ListViewItem(saLineTmp, ConstNoKey, m_GroupSpoolerFlags));
                if (!bIsServer2008R2OrAbove)
                    this.listView_Settings.Items.Add(new ListViewItem(saLineInfo, ConstNoKey, m_GroupSpoolerFlags));

            }
            else
            {
                // Gray rows make listView_Settings_MouseUp disable the edit item when one of them
                // is selected.
                this.listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupSpoolerFlags));
                this.listView_Settings.Items.Add(new ListViewItem(saLineTmp, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupSpoolerFlags));
                if (!bIsServer2008R2OrAbove)
                    this.listView_Settings.Items.Add(new ListViewItem(saLineInfo, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupSpoolerFlags));
            }

        }

        /// <summary>
        /// Overwrites slots 1 and 2 of the array it is given and adds exactly one row in the thin
        /// share group.
        /// </summary>
        private void ShowThinShareStatus(String[] saLine)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 380, "Entering TPSettingsControl::ShowThinShareStatus");

            if (ThinShareEditable){
                saLine[1] = LocalizedResources.GetString("STRING_Status");
                // Index 2 of thinShareInfo holds the status text shown here.
                saLine[2] = (String)m_currentSettings.thinShareInfo[2];
                listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, m_GroupThinShare));
            }
            else{
                saLine[1] = LocalizedResources.GetString("STRING_Status");
                saLine[2] = LocalizedResources.GetString("STRING_notavailable");
                this.listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupThinShare));
            }
        }

        /// <summary>
        /// trackingInfo holds the status text at index 0, database server at 1, database at 2 and
        /// the tracking type as an integer string at 3.
        /// </summary>
        private void ShowTrackingStatus(String[] saLine)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 246, "Entering TPSettingsControl::ShowTrackingStatus");
            RemoteVersion remote = new RemoteVersion(this.ServerName);

            // Int32.Parse throws on a non-integer, and here that would happen inside the
            // completion handler.
            int intTrackingInfo = Int32.Parse(m_currentSettings.trackingInfo[3]);

            //If license key is not premium and tracking type isn't set to enabled
            if (!remote.IsTrackingAllowed() && intTrackingInfo != 3)
            {
                saLine[1] = LocalizedResources.GetString("STRING_Status");
                saLine[2] = LocalizedResources.GetString("STRING_NeedPremiumLicenses");
                this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking, true));
            }
            else if( string.IsNullOrEmpty(m_currentSettings.trackingInfo[0]) )
            {
                saLine[1] = LocalizedResources.GetString("STRING_Status");
                saLine[2] = LocalizedResources.GetString("STRING_Error");
                listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, m_GroupTracking));
            }
            else
            {
                // Stand-alone and root-node servers show the status in the normal colour unless
                // the type is 3; other nodes always show it gray.
                if ((int)CLUSTER_STATE.STAND_ALONE == ClusterState || (int)CLUSTER_STATE.CLUSTER_ROOTNODE == ClusterState)
                {
                    saLine[1] = LocalizedResources.GetString("STRING_Status");
                    String marker = m_currentSettings.trackingInfo[0];
                    saLine[2] = marker;
                    if (intTrackingInfo == 3)
                        listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking));
                    else
                        listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, m_GroupTracking));
                }
                else //if the server is displayed as a regular cluster node
                {
                    saLine[1] = LocalizedResources.GetString("STRING_Status");
                    String marker = m_currentSettings.trackingInfo[0];
                    saLine[2] = marker;
                    listView_Settings.Items.Add(new ListViewItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking));
                }

                // The database server and database rows are added only when their texts are
                // non-empty, in the normal colour for a stand-alone server and gray otherwise.
                if ((uint)CLUSTER_STATE.STAND_ALONE == ClusterState)
                {
                    if (!string.IsNullOrEmpty(m_currentSettings.trackingInfo[1]))
                    {
                        saLine[1] = LocalizedResources.GetString("STRING_DatabaseServer");
                        String marker = m_currentSettings.trackingInfo[1];
                        saLine[2] = marker;
                        this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, this.listView_Settings.ForeColor, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking, true));
                    }
                    if (!string.IsNullOrEmpty(m_currentSettings.trackingInfo[2]))
                    {
                        saLine[1] = LocalizedResources.GetString("STRING_Database");
                        String marker = m_currentSettings.trackingInfo[2];
                        saLine[2] = marker;
                        this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, this.listView_Settings.ForeColor, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking, true));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(m_currentSettings.trackingInfo[1]))
                    {
                        saLine[1] = LocalizedResources.GetString("STRING_DatabaseServer");
                        String marker = m_currentSettings.trackingInfo[1];
                        saLine[2] = marker;
                        this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking, true));
                    }
                    if (!string.IsNullOrEmpty(m_currentSettings.trackingInfo[2]))
                    {
                        saLine[1] = LocalizedResources.GetString("STRING_Database");
                        String marker = m_currentSettings.trackingInfo[2];
                        saLine[2] = marker;
                        this.listView_Settings.Items.Add(this.CreateSettingsItem(saLine, ConstNoKey, Color.Gray, this.listView_Settings.BackColor, this.listView_Settings.Font, m_GroupTracking, true));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the ListViewItem constructor and, when asked, copies the value into the tooltip:
        /// for {"", "Status", "Enabled"} the tooltip reads "Enabled". Arrays shorter than three get
        /// no tooltip.
        /// </summary>
        private ListViewItem CreateSettingsItem(String[] items, int imageIndex, System.Drawing.Color foreColor, System.Drawing.Color backColor, System.Drawing.Font font, ListViewGroup group, bool generateToolTip)
        {
            var item = new ListViewItem(items, imageIndex, foreColor, backColor, font, group);
            if (generateToolTip && items.Length >= 3)
            {
                item.ToolTipText = items[2];
            }
            return item;
        }

        /// <summary>
        /// Builds the panel and list view; ShowItemToolTips must stay true for tooltips set by
        /// CreateSettingsItem to appear, and the handlers wired here drive all user interaction.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TPSettingsControl));
            this.collapsiblePanel_Settings = new CollapsiblePanel();
            this.listView_Settings = new ListView();
            this.collapsiblePanel_Settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // collapsiblePanel_Settings
            // 
            this.collapsiblePanel_Settings.AdditionalGlyphImage = null;
            resources.ApplyResources(this.collapsiblePanel_Settings, "collapsiblePanel_Settings");
            this.collapsiblePanel_Settings.AnimationDelay = 30U;
            this.collapsiblePanel_Settings.BackColor = Color.Transparent;
            this.collapsiblePanel_Settings.BoldText = "Server Settings";
            this.collapsiblePanel_Settings.Controls.Add(this.listView_Settings);
            this.collapsiblePanel_Settings.CustomTaskListWidth = 0;
            this.collapsiblePanel_Settings.GradientEnabled = false;
            this.collapsiblePanel_Settings.HelpGlyphImage = (Image)resources.GetObject("collapsiblePanel_Settings.HelpGlyphImage");
            this.collapsiblePanel_Settings.HelpText = "";
            this.collapsiblePanel_Settings.MinimumSize = new Size(400, 45);
            this.collapsiblePanel_Settings.Name = "collapsiblePanel_Settings";
            this.collapsiblePanel_Settings.NormalText = "";
            this.collapsiblePanel_Settings.PanelBorder = CollapsiblePanel.PanelBorderStyle.NoBorder;
            this.collapsiblePanel_Settings.ShowHelpGlyph = false;
            this.collapsiblePanel_Settings.TabStop = true;
            this.collapsiblePanel_Settings.Expanded += new CollapsiblePanel.PanelExpandedEventHandler(this.collapsiblePanel_Settings_Expanded);
            this.collapsiblePanel_Settings.TaskClicked += new CollapsiblePanel.PanelTaskClickedEventHandler(this.collapsiblePanel_Settings_TaskClicked);
            this.collapsiblePanel_Settings.MouseUp += new MouseEventHandler(this.collapsiblePanel_Settings_MouseUp);
            // 
            // listView_Settings
            // 
            resources.ApplyResources(this.listView_Settings, "listView_Settings");
            this.listView_Settings.BorderStyle = BorderStyle.FixedSingle;
            this.listView_Settings.FullRowSelect = true;
            this.listView_Settings.Groups.AddRange(new ListViewGroup[] {
                ((ListViewGroup)(resources.GetObject("listView_Settings.Groups")))});
            this.listView_Settings.HeaderStyle = ColumnHeaderStyle.None;
            this.listView_Settings.Name = "listView_Settings";
            this.listView_Settings.UseCompatibleStateImageBehavior = false;
            this.listView_Settings.View = View.Details;
            this.listView_Settings.ShowItemToolTips = true;
            this.listView_Settings.MouseClick += new MouseEventHandler(this.listView_Settings_MouseClick);
            this.listView_Settings.DoubleClick += new EventHandler(this.listView_Settings_DoubleClick);
            this.listView_Settings.MouseUp += new MouseEventHandler(this.listView_Settings_MouseUp);
            this.listView_Settings.MouseMove += new MouseEventHandler(this.listView_Settings_MouseMove);
            // 
            // TPSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.collapsiblePanel_Settings);
            this.Name = "TPSettingsControl";
            this.collapsiblePanel_Settings.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Handle mouse clicks
        private void collapsiblePanel_Settings_TaskClicked(CollapsiblePanel sender, CollapsiblePanel.Task task)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 434, "Entering TPSettingsControl::collapsiblePanel_Settings_TaskClicked");

            //Get task number
            int iTask = Int32.Parse(task.Tag.ToString());

            switch (iTask)
            {
                case ActionEditSettings:
                    // The reload is started in the background and is not waited on before the
                    // event is raised.
                    LoadSettings(); // reload settings
                    if (OpenSettingsClicked != null)
                        OpenSettingsClicked(this, 0);
                    break;
                case ActionSendConfiguration:
                    SendConfiguration(this, null);
                    break;
                case ActionRefreshAll:
                    // Raised with null event arguments.
                    if (RefreshAllClicked != null)
                        RefreshAllClicked(this, null);
                    break;
            }
        }

        private void listView_Settings_DoubleClick(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 453, "Entering TPSettingsControl::listView_Settings_DoubleClick");

            // The tracking type is parsed before LoadSettings, because LoadSettings only starts
            // the worker and m_currentSettings still holds the previous result here. Before the
            // first load has completed the list has no rows, so only tab 0 can open, and the
            // tracking type is not read.
            int intTrackingInfo = (m_currentSettings == null) ? 0 : Int32.Parse(m_currentSettings.trackingInfo[3]);
            // Starts a background reload; the tab choice below uses the selection and the tracking
            // type read above, not the new result.
            LoadSettings();

            if (listView_Settings.SelectedItems.Count > 0)
            {
                ListViewGroup group = listView_Settings.SelectedItems[0].Group;
                if (group == m_GroupLicenseSrv)
                {
                    if (OpenSettingsClicked != null)
                        OpenSettingsClicked(this, 0);
                }
                // Tabs are counted in order: 0 for license, 1 for spooler flags (stand-alone
                // only), then tracking unless the type is 3, then thin share. For a stand-alone
                // server with type 2, tracking opens tab 2 and thin share tab 3; for a cluster
                // node with type 3, thin share opens tab 1.
                int iTab = 1;
                if (group == m_GroupSpoolerFlags)
                {
                    if (ClusterState == (int)CLUSTER_STATE.STAND_ALONE)
                    {
                        if (OpenSettingsClicked != null)
                            OpenSettingsClicked(this, 1);
                    }
                }
                // The spooler tab counts only for a stand-alone server, which moves the later tabs
                // up by one.
                if (ClusterState == (int)CLUSTER_STATE.STAND_ALONE)
                    iTab++;
                if (group == m_GroupTracking && intTrackingInfo != 3)
                {
                    if (OpenSettingsClicked != null)
                        OpenSettingsClicked(this, iTab);
                }
                if (intTrackingInfo != 3)
                    iTab++;
                // No event is raised for a thin share row when the setting is not editable, or for
                // a spooler row on a server that is not stand-alone.
                if (group == m_GroupThinShare && ThinShareEditable)
                {
                    if (OpenSettingsClicked != null)
                        OpenSettingsClicked(this, iTab);
                }
            }
            else if (OpenSettingsClicked != null)
                OpenSettingsClicked(this, 0);
        }

        /// <summary>
        /// A new menu is built on each right click: edit, a separator ("-" as text), then refresh.
        /// </summary>
        private void listView_Settings_MouseUp(object sender, MouseEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 495, "Entering TPSettingsControl::listView_Settings_MouseUp");

            if (MouseButtons.Right == e.Button)
            {
                ContextMenu mnuContext = new ContextMenu();
                MenuItem item1 = new MenuItem();
                MenuItem item2 = new MenuItem();
                MenuItem item3 = new MenuItem();
                item3.Text = "-";
                mnuContext.MenuItems.AddRange(new MenuItem[] { item1, item3, item2 });

                // Setup context menu item ShowPropertySheet
                item1.Index = 0;
                item1.Name = "EditSettingsItemProperties";
                item1.Text = LocalizedResources.GetString("STRING_EditSettings");
                // The edit item reuses the double-click handler, so it opens the same tab a
                // double-click on the selected row would.
                item1.Click += new EventHandler(listView_Settings_DoubleClick);

                // Query for selected item.
                Point hitPoint = e.Location;
                // The hit test result is not used; the menu decides from the current selection.
                this.listView_Settings.HitTest(hitPoint);

                // A gray first selected row means a value that cannot be edited here, so the edit
                // item is disabled.
                if (this.listView_Settings.SelectedItems.Count > 0)
                    if (this.listView_Settings.SelectedItems[0].ForeColor == Color.Gray)
                        item1.Enabled = false;
 
                // Setup context menu item RefreshCurrentMenu
                item2.Index = 2;
                item2.Name = "EditSettingsItemRefresh";
                item2.Text = LocalizedResources.GetString("STRING_RefreshServerSettings");
                item2.Click += new EventHandler(RefreshSettings);

                // Show ContextMenu
                Point mouseLoc = new Point(e.X, e.Y);
                mnuContext.Show(this.listView_Settings, mouseLoc);
            }
        }

        /// <summary>
        /// Only right-button releases on the panel are passed on to MouseClicked subscribers.
        /// </summary>
        private void collapsiblePanel_Settings_MouseUp(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Right && MouseClicked != null)
                MouseClicked(sender, e);
        }

        private void listView_Settings_MouseClick(object sender, MouseEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 535, "Entering TPSettingsControl::listView_Settings_MouseClick");

            if (e.Button == MouseButtons.Left)
            {
                //Slightly modified from http://msdn.microsoft.com/en-us/library/5bz9adaw(VS.80).aspx
                // Test for which list view item was clicked.
                Point p = e.Location;
                ListViewHitTestInfo info = this.listView_Settings.HitTest(p);

                // Only an underlined sub-item, which is the management URL row, is treated as a
                // link.
                if (info != null && info.SubItem != null && info.SubItem.Font.Style == FontStyle.Underline)
                {
                    try{
                        Uri uriResult = null;
                        String txt = info.SubItem.Text;
                        // The text is opened only when it is an absolute http or https URI, so
                        // other text in that row is ignored.
                        if (Uri.IsWellFormedUriString(txt, UriKind.Absolute))
                        {
                            if (Uri.TryCreate(txt, UriKind.Absolute, out uriResult) &&
                        (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                            {
                                // Any exception from starting the process is swallowed, so a
                                // failure to open the link shows nothing to the user.
                                Process.Start(info.SubItem.Text);
                            }
                        }
                    }catch(Exception){
                    }
                }
            }
        }

        //Modified from http://msdn.microsoft.com/en-us/library/system.windows.forms.cursors.hand.aspx
        private void listView_Settings_MouseMove(object sender, MouseEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPSettingsControl.cpp", 561, "Entering TPSettingsControl::listView_Settings_MouseMove");

            // Reset on every move so the hand cursor disappears once the pointer leaves the link.
            this.listView_Settings.Cursor = Cursors.Default;
            
            Point p = e.Location;
            ListViewHitTestInfo info = this.listView_Settings.HitTest(p);
            if (info != null && info.SubItem != null && info.SubItem.Font.Style == FontStyle.Underline)
            {
                // Uses the same underline test as the click handler, so the hand appears exactly
                // where a click can open a link.
                this.listView_Settings.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Loads as soon as the panel opens, since LoadSettings refuses to start while it is
        /// collapsed.
        /// </summary>
        private void collapsiblePanel_Settings_Expanded(CollapsiblePanel sender)
        {
            LoadSettings();
        }




        #endregion
        #region Memberfunktionen
        /// <summary>
        /// ProgressChanged is raised on the thread that started the worker, so subscribers receive
        /// it there too.
        /// </summary>
        protected virtual void OnProgressMade(ProgressChangedEventArgs e)
        {
            if (this.ProgressMade != null)
                this.ProgressMade(this, e);
        }
        #endregion

        /// <summary>
        /// With disposing set, the designer container is disposed first, and base.Dispose still
        /// runs in finally if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (components != null)
                        components.Dispose();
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
    }
}
