/*
 * A Windows Forms user control that shows the event log entries for ServerName in a list view
 * inside a collapsible panel. The panel's tasks, the list's context menu and expanding the panel
 * all lead to loadEvents. loadEvents clears the list and starts a BackgroundWorker with a
 * TPFilter; the worker's DoWork calls GetEvents. RunWorkerCompleted fills the list, sizes the
 * columns and writes a header line built from the level counts and m_Filter. m_Filter holds the
 * current filter and is shared by ShowAllEvents, FilterEvents, ReloadEvents and
 * DisplayListviewHeader. Progress, reload starts and right-clicks on the panel are passed on
 * through the ProgressMade, ReloadStarted and MouseClicked events.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using DalroTo.Common.Localization;
using DalroTo.Common.UIComponents;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Summary description for TPEventsControl.
	/// </summary>
	public partial class TPEventsControl : System.Windows.Forms.UserControl
	{

		/// <summary>
		/// Signature of ProgressMade; the sender is this control and the args come straight from
		/// the worker's ProgressChanged.
		/// </summary>
		public delegate void ProgressMadeEventHandler(object sender, ProgressChangedEventArgs e);
		/// <summary>
		/// Signature of ReloadStarted; every call in this control passes null for both the
		/// EventArgs and the title.
		/// </summary>
		public delegate void ReloadStartedEventHandler (object sender, EventArgs e, string title);

		/// <summary>
		/// Backing field for ServerName; it is passed to TPEvents, to eventvwr.exe and to the
		/// properties dialog.
		/// </summary>
		private string m_Servername;
		public string ServerName { get { return m_Servername; } set { m_Servername = value; } }

		/// <summary>
		/// Per-level counts that DisplayListviewHeader writes into the header text, one for each
		/// level whose filter flag is true.
		/// </summary>
		private int m_numInformations;
		private int m_numWarnings;
		private int m_numErrors;

		/// <summary>
		/// Set by CancelOperation together with CancelAsync; Initialize clears it.
		/// </summary>
		private bool m_cancelPending;

		public event ProgressMadeEventHandler ProgressMade;
		public event ReloadStartedEventHandler ReloadStarted;
		public event MouseEventHandler MouseClicked;

		/// <summary>
		/// Never replaced because it is readonly; new filter values are copied into it with Assign.
		/// </summary>
		private readonly TPFilter m_Filter;

		private BackgroundWorker m_bgWorker;

		/// <summary>
		/// Keeps the sort column and direction between header clicks, so a second click on the same
		/// column can reverse the order.
		/// </summary>
		private EventListSorter m_EventSorter;

		/// <summary>
		/// Created on first use in ShowEventProperties and reused after that, so only one
		/// properties window is open at a time.
		/// </summary>
		private EventPropertiesDialog m_EventPropertiesDialog;
		#region windows generated

		private System.Windows.Forms.ColumnHeader columnHeader_Level;
		private System.Windows.Forms.ColumnHeader columnHeader_EventID;
		private System.Windows.Forms.ColumnHeader columnHeader_DateTime;
		private System.Windows.Forms.ColumnHeader columnHeader_Source;
		private System.Windows.Forms.ListView listView_Events;
		private System.Windows.Forms.ImageList imageList_EventViewer;
		private DalroTo.Common.UIComponents.CollapsiblePanel collapsiblePanel_Events;
		private  System.Windows.Forms.Panel panel_EventsListViewHeader;
		private System.Windows.Forms.Label label_EventsListViewHeader;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion

		
		/// <summary>
		/// m_Filter is created first because Initialize assigns into it. InitializeBackgroundWorker
		/// must follow Initialize, which is where m_bgWorker is created.
		/// </summary>
		public TPEventsControl()
		{
			//
			// Required for Windows Form Designer support
			//
			m_Filter = new TPFilter();
			
			// Acts as a success flag despite its name: it becomes true only after all three init
			// steps finish.
			bool disposing = false;
			
			try
			{
				InitializeComponent();
				Initialize();
				
				InitializeBackgroundWorker();
				
				disposing = true;
			}
			finally
			{
				// If any init step threw, the half-built control is disposed here, and the
				// exception then continues to the caller.
				if ( !disposing )
				{
					base.Dispose( true );
				}
			}
		}

		#region Implementation of IView

		/// <summary>
		/// Does nothing while the panel is collapsed. If a load is already running, the list is
		/// still cleared but no second run starts, and the running load's result fills the list.
		/// The filter reaches bgWorker_DoWork as e.Argument.
		/// </summary>
		public void loadEvents(TPFilter filter)
		{
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 99, "Entering TPEventsControl::loadEvents(filter)", 
			                         logArgs);
			if (!collapsiblePanel_Events.IsCollapsed) {
				if (listView_Events.Items.Count > 0) {
					listView_Events.Items.Clear();
				}

				if (!m_bgWorker.IsBusy)
				{
					m_bgWorker.RunWorkerAsync(filter);
				}
			}
		}
		
		/// <summary>
		/// Same as loadEvents(filter) but starts the worker with a null argument, so GetEvents
		/// receives a null filter.
		/// </summary>
		public void loadEvents() {
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 89, "Entering TPEventsControl::loadEvents()", 
			                         new object[0]);
			if (!collapsiblePanel_Events.IsCollapsed) {
				if (listView_Events.Items.Count > 0) {
					listView_Events.Items.Clear();
				}
				if (!m_bgWorker.IsBusy)
				{
					m_bgWorker.RunWorkerAsync(null);
				}
			}
		}
		
		
		public bool isLoading() {
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 427, "Entering TPEventsControl::isLoading", 
			                         new object[0]);
			// Reports whether the worker is running, so callers can avoid starting a second load.
			return m_bgWorker.IsBusy;
		}
		
		#endregion Implementation of IView

		#region View Logic Implementation (handled within the view)

		protected void raise_ProgressMade (object value0, ProgressChangedEventArgs value1) {
			// The delegate is copied to a local first, so an unsubscribe between the null check
			// and the call cannot leave a null handler to invoke.
			ProgressMadeEventHandler handler = ProgressMade;
			if (handler != null) {
				handler(value0, value1);
			}
		}


		protected void raise_ReloadStarted (object value0, EventArgs value1, string value2) {
			ReloadStartedEventHandler handler = ReloadStarted;
			if (handler != null) {
				handler(value0, value1, value2);
			}
		}
		
		protected void raise_MouseClicked (object value0, MouseEventArgs value1) {
			MouseEventHandler handler = MouseClicked;
			if (handler != null) {
				handler(value0, value1);
			}
		}

		
		/// <summary>
		/// Starts eventvwr.exe with ServerName as its only argument. ExpandEnvironmentVariables
		/// returns the name unchanged here because the literal contains no %...% variables.
		/// </summary>
		public void ShowEventViewer(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 393, "Entering TPEventsControl::ShowEventViewer", 
			                         logArgs);
			Process proc = new Process();	
			string expandEnvironmentVariables = Environment.ExpandEnvironmentVariables("eventvwr.exe");
			proc.StartInfo.FileName = expandEnvironmentVariables;
			proc.StartInfo.Arguments = ServerName;
			proc.Start();
		}
		
		/// <summary>
		/// Resets to an unfiltered view: FilterStatus false, all three level flags true and EventID
		/// -1. With these values the header lists counts for all three levels, has no "Filtered"
		/// prefix and no event ID, because only IDs &gt;= 0 are shown.
		/// </summary>
		public void ShowAllEvents(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 403, "Entering TPEventsControl::ShowAllEvents", 
			                         logArgs);
			TPFilter filter = new TPFilter(new TPFilter());
			filter.FilterStatus = false;
			filter.ErrorFilterDisabled = true;
			filter.WarningFilterDisabled = true;
			filter.InformationFilterDisabled = true;
			filter.EventID = -1L;
			TPFilter assignResult = null;
			// The new values are stored in m_Filter so that later reloads and the header use them.
			m_Filter.Assign(ref assignResult, filter);
			loadEvents(filter);
			raise_ReloadStarted(this, null, null);
		}
		
		public void FilterEvents(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 376, "Entering TPEventsControl::FilterEvents", 
			                         logArgs);
			FilterEventsDialog filterEventsDialog = new FilterEventsDialog();
			// The dialog edits a copy of m_Filter. Its result is then copied onto a fresh default
			// filter and marked active, so fields the dialog does not set take their default
			// values, and kept in m_Filter for the header and later reloads.
			TPFilter defaultFilter = null;
			// The server's default filter is fetched before the dialog opens. It becomes the base
			// that the dialog's result is copied onto when the user confirms.
			new TPEvents(ServerName).GetDefaultFilter(ref defaultFilter);
			TPFilter newFilter = new TPFilter(m_Filter);
			filterEventsDialog.SetFilter(newFilter);
			if (filterEventsDialog.ShowDialog() == DialogResult.OK) {
				TPFilter theFilter = null;
				filterEventsDialog.GetFilter(ref theFilter);
				TPFilter assignResult = null;
				defaultFilter.Assign(ref assignResult, theFilter);
				defaultFilter.FilterStatus = true;
				m_Filter.Assign(ref assignResult, defaultFilter);
				// The load gets a new TPFilter built from defaultFilter, not m_Filter itself.
				loadEvents(new TPFilter(defaultFilter));
				raise_ReloadStarted(this, null, null);
			}
			// The dialog is disposed whether the user confirmed or cancelled.
			filterEventsDialog.Dispose();
		}

		/// <summary>
		/// CancelAsync only requests a stop. The worker code must notice the request and end early;
		/// only then does RunWorkerCompleted see e.Cancelled and leave the list empty.
		/// </summary>
		public void CancelOperation(object sender, System.EventArgs e)
		{
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 299, "Entering TPEventsControl::CancelOperation", 
			                         logArgs);
			m_cancelPending = true;
			m_bgWorker.CancelAsync();
		}

		public  void Collapse () {
			collapsiblePanel_Events.Collapse();
		}
		
		public  void Expand () {
			collapsiblePanel_Events.Expand();
		}
		
		public  bool IsCollapsed () {
			return collapsiblePanel_Events.IsCollapsed;
		}
		
		/// <summary>
		/// Virtual so a subclass can act on progress before or instead of raising ProgressMade.
		/// </summary>
		protected virtual void OnProgressMade (ProgressChangedEventArgs e) {
			raise_ProgressMade(this, e);
		}
		
		#endregion View Logic Implementation (handled within the view)

		#region View Specific method

		/// <summary>
		/// Runs once from the constructor, after InitializeComponent has created the controls it
		/// configures.
		/// </summary>
		private void Initialize() {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 23, "Entering TPEventsControl::Initialize", 
			                         logArgs);
			collapsiblePanel_Events.BoldText =
				LocalizedResources.GetString("HEADER_CollapsiblePanel_Events");
			// The worker has to exist before InitializeBackgroundWorker attaches its handlers.
			m_bgWorker = new System.ComponentModel.BackgroundWorker();

			// Icon index 0 - eventlogError
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("eventlogError"));
			// Icon index 1 - eventlogWarn
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("eventlogWarn"));
			// Icon index 2 - eventlogInfo
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("eventlogInfo"));
			// Icon index 3 - services7
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("services7"));
			// Icon index 4 - Stopped
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("Stopped"));
			// Icon index 5 - ListViewIcon
			imageList_EventViewer.Images.Add( (Icon) LocalizedResources.GetObject("ListViewIcon"));

			//create Tasks for the CollapsiblePanel
			ResourceManager resources = new ResourceManager("DalroTo.DotPrint.MiroLin.MiroLin",
					Assembly.GetExecutingAssembly());

			Bitmap bmp = ((Icon)resources.GetObject("eventlog")).ToBitmap();
			int taskTagIndex = 0;
			// Each task's tag is its index as a string, "0" to "3".
			// collapsiblePanel_Events_TaskClicked parses the tag back to choose the action.
			CollapsiblePanel.Task task = new CollapsiblePanel.Task(
					bmp,
					LocalizedResources.GetString("STRING_Go_to_Event_Viewer"),
					taskTagIndex.ToString()
					);

			bmp = ((Icon)resources.GetObject("Event2")).ToBitmap();
			taskTagIndex = 1;
			CollapsiblePanel.Task task2 = new CollapsiblePanel.Task(
					bmp,
					LocalizedResources.GetString("STRING_Show_all_Events"),
					taskTagIndex.ToString()
					);

			bmp = ((Icon)resources.GetObject("eventfilter_16")).ToBitmap();
			taskTagIndex = 2;
			CollapsiblePanel.Task task3 = new CollapsiblePanel.Task(
					bmp,
					LocalizedResources.GetString ("STRING_Filter_Events"),
					taskTagIndex.ToString()
					);
			
			bmp = ((Icon)resources.GetObject("PropertiesHS")).ToBitmap();
			taskTagIndex = 3;
			CollapsiblePanel.Task task4 = new CollapsiblePanel.Task(
					bmp,
					LocalizedResources.GetString("STRING_Properties"),
					taskTagIndex.ToString()
					);


			collapsiblePanel_Events.AddTask(task);
			collapsiblePanel_Events.AddTask(task2);
			collapsiblePanel_Events.AddTask(task3);
			collapsiblePanel_Events.AddTask(task4);

			// The task list gets the control width minus the list width minus 15. For example, a
			// width of 600 and a list width of 450 give 600 - 450 - 15 = 135.
			int DiffWidth = (0 - 15 - listView_Events.Width);
			int customWidthNeeded = this.Width + DiffWidth;
			collapsiblePanel_Events.CustomTaskListWidth = customWidthNeeded;			

			// Control.DoubleBuffered is protected, so it is turned on for the list view through
			// reflection. Double buffering reduces flicker while items are redrawn.
			typeof (Control).GetProperty( "DoubleBuffered",
					BindingFlags.NonPublic | BindingFlags.Instance 
					).SetValue( listView_Events, true, null );

			//create Sorter for listView_Events
			m_EventSorter = new EventListSorter();
			m_cancelPending = false;
			// m_Filter starts as a copy of the server's default filter. Assign copies into the
			// existing readonly instance instead of replacing it.
			TPFilter defaultFilter = null;
			// Initialize runs from the constructor, so ServerName is still null when this default
			// filter is requested.
			new TPEvents(ServerName).GetDefaultFilter(ref defaultFilter);
			TPFilter assignResult = null;
			m_Filter.Assign(ref assignResult, defaultFilter);
		}
		
		
		/// <summary>
		/// Progress reporting and cancellation are switched on here. Without them ReportProgress
		/// and CancelAsync would throw InvalidOperationException.
		/// </summary>
		private void InitializeBackgroundWorker() {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 79, "Entering TPEventsControl::InitializeBackgroundWorker", 
			                         logArgs);
			m_bgWorker.DoWork += 
				new System.ComponentModel.DoWorkEventHandler(bgWorker_DoWork);
			m_bgWorker.RunWorkerCompleted += 
				new System.ComponentModel.RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
			m_bgWorker.ProgressChanged += 
				new System.ComponentModel.ProgressChangedEventHandler(bgWorker_ProgressChanged);
			m_bgWorker.WorkerReportsProgress = true;
			m_bgWorker.WorkerSupportsCancellation = true;
		}
		
		
		/// <summary>
		/// Runs off the UI thread. Whatever GetEvents returns becomes e.Result, and an exception
		/// thrown here arrives in RunWorkerCompleted as e.Error.
		/// </summary>
		private void bgWorker_DoWork(object sender, DoWorkEventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 109, "Entering TPEventsControl::bgWorker_DoWork", 
			                         logArgs);
			BackgroundWorker worker = sender as BackgroundWorker;
			e.Result = GetEvents((TPFilter)e.Argument, worker, e);
		}
		
		private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 116, "Entering TPEventsControl::bgWorker_RunWorkerCompleted", 
			                         logArgs);
			// A cancelled run leaves the list empty, as loadEvents left it. If DoWork threw, the
			// list stays empty and the error is shown; e.Result would rethrow it.
			if (e.Error != null) {
				MessageBox.Show(this, LocalizedResources.GetString("MESSAGE_EventLogError") + "\n" + e.Error.Message, LocalizedResources.GetString("TITLE_ROOTNODE"),
					MessageBoxButtons.OK, MessageBoxIcon.Hand);
			} else if (!e.Cancelled) {
				// e.Result must be a List<TLogEvent> for this cast. The columns are sized after
				// the items are added so they fit the content, and the header is written last.
				List<TLogEvent> logEventList = (List<TLogEvent>) e.Result;
				PutToListView(logEventList);
				ResizeColumnHeaders();
				DisplayListviewHeader();
			}
		}

		/// <summary>
		/// Raised on the thread that started the worker, so subscribers to ProgressMade can update
		/// UI directly.
		/// </summary>
		private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			OnProgressMade(e);
		}
		
		private void ShowEventProperties(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 433, "Entering TPEventsControl::ShowEventProperties", 
			                         logArgs);
			// The list allows only one selection, so SelectedItems[0] is the selected event. The
			// dialog receives the whole list view and that event's index.
			if (listView_Events.SelectedItems.Count > 0) {
				if (m_EventPropertiesDialog == null)
				{
					m_EventPropertiesDialog = new EventPropertiesDialog();
				}
				m_EventPropertiesDialog.SetServer(ServerName);
				m_EventPropertiesDialog.SetEventPropertiesList(listView_Events, listView_Events.SelectedItems[0].Index);
				// Show is modeless, so the dialog stays open beside the control, and Focus brings
				// it to the front when it is already open.
				m_EventPropertiesDialog.Show();
				
				m_EventPropertiesDialog.Focus();

			} else {
				MessageBox.Show (LocalizedResources.GetString("MESSAGE_SelectEvent"), LocalizedResources.GetString("TITLE_ROOTNODE"), 
					MessageBoxButtons.OK, MessageBoxIcon.Information); 
			}
		}
			
		/// <summary>
		/// Builds the header text in three steps: a time span phrase, then an optional event ID,
		/// then the level counts. Example: TimeUnit 2, TimeSpan 3, EventID -1, only the error and
		/// information flags true, counts 2 and 5, FilterStatus true gives "Filtered 2 errors, 5
		/// informational in 3 days", using the localized strings.
		/// </summary>
		private void DisplayListviewHeader() {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 470, "Entering TPEventsControl::DisplayListviewHeader", 
			                         logArgs);
			string headerText = "";
			{
				TPFilter currentFilter = m_Filter;
				// The time phrase is added only when the filter is active and its time span is
				// switched on. TimeUnit 0 to 5 picks years, months, days, hours, minutes or
				// seconds, and a TimeSpan of 1 uses the singular "in one ..." string. Any other
				// unit adds no phrase.
				if (currentFilter.FilterStatus && currentFilter.TimeSpanActive) {
					if (currentFilter.TimeUnit == 0) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_year");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_years");
						}
					}
					currentFilter = m_Filter;
					if (currentFilter.TimeUnit == 1) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_month");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_months");
						}
					} else if (currentFilter.TimeUnit == 2) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_day");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_days");
						}
					} else if (currentFilter.TimeUnit == 3) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_hour");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_hours");
						}
					} else if (currentFilter.TimeUnit == 4) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_minute");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_minutes");
						}
					} else if (currentFilter.TimeUnit == 5) {
						int multipleTimeSpan = currentFilter.TimeSpan;
						if (multipleTimeSpan == 1) {
							headerText = " " + LocalizedResources.GetString("STRING_in_one_second");
						} else {
							headerText = " " + LocalizedResources.GetString("STRING_in") + " " + multipleTimeSpan + " " + LocalizedResources.GetString("STRING_seconds");
						}
					}
				}
			}
			{
				long acutalEventID = m_Filter.EventID;
				// Negative IDs, such as the -1 set by ShowAllEvents, leave the event ID out of the
				// header.
				if (acutalEventID >= 0L) {
					headerText = headerText + LocalizedResources.GetString("FILTERRESULT_WithID") + acutalEventID;
				}
			}
			{
				String filterText = "";
				bool hasText = false;
				// Each level whose flag is true adds "count label". A ", " is added only between
				// entries, so the text never starts with a comma.
				if (m_Filter.ErrorFilterDisabled == true) {
					int numErrors = m_numErrors;
					filterText = filterText + numErrors + " " + LocalizedResources.GetString("STRING_errors");
					hasText = true;
				}
				if (m_Filter.WarningFilterDisabled == true) {
					if (hasText)
						filterText = filterText + ", ";
					
					int numWarnings = m_numWarnings;
					filterText = filterText + numWarnings + " " + LocalizedResources.GetString("STRING_warnings");
					hasText = true;
				}
				if (m_Filter.InformationFilterDisabled == true) {
					if (hasText)
						filterText = filterText + ", ";
					
					int numInfo = m_numInformations;
					filterText = filterText + numInfo + " " + LocalizedResources.GetString("STRING_informational");
				}
				filterText = filterText + headerText;
				// The "Filtered" prefix appears only while FilterStatus is true.
				if (!m_Filter.FilterStatus) {
					label_EventsListViewHeader.Text = "" + filterText;
				} else {
					label_EventsListViewHeader.Text = "" + LocalizedResources.GetString("STRING_Filtered") + " " + filterText;
				}
			}
		}

		
		/// <summary>
		/// Raised by the Refresh menu item and when the panel expands. While a load is running the
		/// call does nothing, and ReloadStarted is not raised.
		/// </summary>
		private void ReloadEvents(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 417, "Entering TPEventsControl::ReloadEvents", 
			                         logArgs);
			if (!m_bgWorker.IsBusy) {
				loadEvents(new TPFilter(m_Filter));
				raise_ReloadStarted(this, null, null);
			}
		}
		
		private void ResizeColumnHeaders() {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 559, "Entering TPEventsControl::ResizeColumnHeaders", 
			                         logArgs);
			// Every column except the last is auto-sized; for four columns that means indices 0 to
			// 2. With a single column the loop is skipped.
			int i = 0;
			if (0 < listView_Events.Columns.Count - 1) {
				do {
					listView_Events.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.HeaderSize);
					listView_Events.AutoResizeColumn(i, ColumnHeaderAutoResizeStyle.ColumnContent);
					i++;
				} while (i < listView_Events.Columns.Count - 1);
			}
			// A width of -2 makes the last column fill the rest of the list view's width.
			listView_Events.Columns[listView_Events.Columns.Count - 1].Width = -2;
		}
		
		#endregion

		/// <summary>
		/// The designer container owns components such as the image list and releases them
		/// together.
		/// </summary>
		private void ReleaseComponents()
		{
			if (this.components != null) 
			{
				this.components.Dispose();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// base.Dispose runs in finally, so the control is still disposed even if releasing the
			// components throws.
			if ( disposing )
			{
				try
				{
					ReleaseComponents();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}

		#region Designer generated code
		/// <summary>
		/// Designer-built layout: the panel holds the header panel and a details list view with
		/// four columns. It also connects the Expanded, TaskClicked, Collapsed, MouseUp,
		/// DoubleClick and ColumnClick handlers below.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TPEventsControl));
			this.collapsiblePanel_Events = new DalroTo.Common.UIComponents.CollapsiblePanel();
			this.panel_EventsListViewHeader = new System.Windows.Forms.Panel();
			this.label_EventsListViewHeader = new System.Windows.Forms.Label();
			this.listView_Events = new System.Windows.Forms.ListView();
			this.columnHeader_Level = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_EventID = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_DateTime = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Source = new System.Windows.Forms.ColumnHeader();
			this.imageList_EventViewer = new System.Windows.Forms.ImageList(this.components);
			this.collapsiblePanel_Events.SuspendLayout();
			this.panel_EventsListViewHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// collapsiblePanel_Events
			// 
			this.collapsiblePanel_Events.AdditionalGlyphImage = null;
			resources.ApplyResources(this.collapsiblePanel_Events, "collapsiblePanel_Events");
			this.collapsiblePanel_Events.AnimationDelay = 30;
			this.collapsiblePanel_Events.BackColor = System.Drawing.Color.Transparent;
			this.collapsiblePanel_Events.BoldText = "Events";
			this.collapsiblePanel_Events.Controls.Add(this.panel_EventsListViewHeader);
			this.collapsiblePanel_Events.Controls.Add(this.listView_Events);
			this.collapsiblePanel_Events.CustomTaskListWidth = 0;
			this.collapsiblePanel_Events.GradientEnabled = false;
			this.collapsiblePanel_Events.HelpGlyphImage = ((System.Drawing.Image)(resources.GetObject("collapsiblePanel_Events.HelpGlyphImage")));
			this.collapsiblePanel_Events.HelpText = "";
			this.collapsiblePanel_Events.MinimumSize = new System.Drawing.Size(299, 28);
			this.collapsiblePanel_Events.Name = "collapsiblePanel_Events";
			this.collapsiblePanel_Events.NormalText = "";
			this.collapsiblePanel_Events.PanelBorder = DalroTo.Common.UIComponents.CollapsiblePanel.PanelBorderStyle.NoBorder;
			this.collapsiblePanel_Events.ShowHelpGlyph = false;
			this.collapsiblePanel_Events.TabStop = true;
			this.collapsiblePanel_Events.Expanded += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelExpandedEventHandler(this.collapsiblePanel_Events_Expanded);
			this.collapsiblePanel_Events.TaskClicked += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelTaskClickedEventHandler(this.collapsiblePanel_Events_TaskClicked);
			this.collapsiblePanel_Events.Collapsed += new DalroTo.Common.UIComponents.CollapsiblePanel.PanelCollapsedEventHandler(this.collapsiblePanel_Events_Collapsed);
			this.collapsiblePanel_Events.MouseUp += new System.Windows.Forms.MouseEventHandler(this.collapsiblePanel_Events_MouseUp);
			// 
			// panel_EventsListViewHeader
			// 
			resources.ApplyResources(this.panel_EventsListViewHeader, "panel_EventsListViewHeader");
			this.panel_EventsListViewHeader.BackColor = System.Drawing.SystemColors.Control;
			this.panel_EventsListViewHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel_EventsListViewHeader.Controls.Add(this.label_EventsListViewHeader);
			this.panel_EventsListViewHeader.Name = "panel_EventsListViewHeader";
			// 
			// label_EventsListViewHeader
			// 
			resources.ApplyResources(this.label_EventsListViewHeader, "label_EventsListViewHeader");
			this.label_EventsListViewHeader.Name = "label_EventsListViewHeader";
			// 
			// listView_Events
			// 
			this.listView_Events.AllowColumnReorder = true;
			resources.ApplyResources(this.listView_Events, "listView_Events");
			this.listView_Events.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listView_Events.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Level,
            this.columnHeader_EventID,
            this.columnHeader_DateTime,
            this.columnHeader_Source});
			this.listView_Events.FullRowSelect = true;
			this.listView_Events.HideSelection = false;
			this.listView_Events.MultiSelect = false;
            this.listView_Events.Name = "listView_Events";
			this.listView_Events.SmallImageList = this.imageList_EventViewer;
			this.listView_Events.UseCompatibleStateImageBehavior = false;
			this.listView_Events.View = System.Windows.Forms.View.Details;
			this.listView_Events.DoubleClick += new System.EventHandler(this.listView_Events_DoubleClick);
			this.listView_Events.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_Events_MouseUp);
			this.listView_Events.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_Events_ColumnClick);
			// 
			// columnHeader_Level
			// 
			resources.ApplyResources(this.columnHeader_Level, "columnHeader_Level");
			// 
			// columnHeader_EventID
			// 
			resources.ApplyResources(this.columnHeader_EventID, "columnHeader_EventID");
			// 
			// columnHeader_DateTime
			// 
			resources.ApplyResources(this.columnHeader_DateTime, "columnHeader_DateTime");
			// 
			// columnHeader_Source
			// 
			resources.ApplyResources(this.columnHeader_Source, "columnHeader_Source");
			// 
			// imageList_EventViewer
			// 
			this.imageList_EventViewer.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList_EventViewer, "imageList_EventViewer");
			this.imageList_EventViewer.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.collapsiblePanel_Events);
			this.Name = "TPEventsControl";
			this.collapsiblePanel_Events.ResumeLayout(false);
			this.panel_EventsListViewHeader.ResumeLayout(false);
			this.panel_EventsListViewHeader.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handling
		
		
		/// <summary>
		/// Collapsing needs no work here because loadEvents checks IsCollapsed before it starts a
		/// load.
		/// </summary>
		private void collapsiblePanel_Events_Collapsed(DalroTo.Common.UIComponents.CollapsiblePanel sender)
		{
		}
		
		private void collapsiblePanel_Events_TaskClicked(DalroTo.Common.UIComponents.CollapsiblePanel sender, DalroTo.Common.UIComponents.CollapsiblePanel.Task task)
		{
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 348, "Entering TPEventsControl::collapsiblePanel_Events_TaskClicked", 
			                         logArgs);
			// int.Parse throws a FormatException for any tag that is not numeric. The tags set in
			// Initialize are "0" to "3"; any other number does nothing.
			int taskID = int.Parse(task.Tag.ToString());
			new TPEvents(ServerName);
			new TPFilter(new TPFilter());
			new FilterEventsDialog(); 
			if (taskID == 0) {
				ShowEventViewer(this, null);
			} else if (taskID == 1) {
				ShowAllEvents(this, null);
			} else if (taskID == 2) {
				FilterEvents(this, null);
			} else if (taskID == 3) {
				// The panel, not the list view, is passed on as the sender.
				ShowEventProperties(sender, new EventArgs());
			}
		}
		
		private void listView_Events_DoubleClick(object sender, EventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 293, "Entering TPEventsControl::listView_Events_DoubleClick", 
			                         logArgs);
			ShowEventProperties(sender, e);
		}

		private void listView_Events_MouseUp(object sender, MouseEventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 306, "Entering TPEventsControl::listView_Events_MouseUp", 
			                         logArgs);
			// A new menu is built on every right-click. A MenuItem whose text is "-" is drawn as a
			// separator line.
			if (e.Button == MouseButtons.Right) {
				ContextMenu popupMenu = new ContextMenu();
				MenuItem popup_EventItemProperties = new MenuItem();
				MenuItem popup_EventItemRefresh = new MenuItem();
				MenuItem popup_Seperator = new MenuItem();
				popup_Seperator.Text = "-";
				popupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
					popup_EventItemProperties,
					popup_Seperator,
					popup_EventItemRefresh
			    });
				popup_EventItemProperties.Index = 0;
				popup_EventItemProperties.Name = "EventItemProperties";
				popup_EventItemProperties.Text = LocalizedResources.GetString("STRING_Properties");
				popup_EventItemProperties.Click +=
						new System.EventHandler(ShowEventProperties);
				popup_EventItemRefresh.Index = 2;
				popup_EventItemRefresh.Name = "EventItemRefresh";
				popup_EventItemRefresh.Text = LocalizedResources.GetString("STRING_RefreshEvents");
				popup_EventItemRefresh.Click +=
						new System.EventHandler(ReloadEvents);
				// MouseEventArgs coordinates are relative to the list view, so the menu opens at
				// the click point.
				Point mousePosition = new Point (e.X, e.Y);
				popupMenu.Show(listView_Events, mousePosition);
			}
		}

		private void listView_Events_ColumnClick(object sender, ColumnClickEventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 570, "Entering TPEventsControl::listView_Events_ColumnClick", 
			                         logArgs);
			// Clicking the sort column again reverses the direction, and clicking another column
			// sorts it ascending. Example: two clicks on column 1 give ascending, then descending.
			listView_Events.ListViewItemSorter = m_EventSorter;
			if (e.Column == m_EventSorter.ColumnToSort) {
				if (m_EventSorter.OrderOfSort == SortOrder.Ascending) {
					m_EventSorter.OrderOfSort = SortOrder.Descending;
				} else {
					m_EventSorter.OrderOfSort = SortOrder.Ascending;
				}
			} else {
				m_EventSorter.ColumnToSort = e.Column;
				m_EventSorter.OrderOfSort = SortOrder.Ascending;
			}
			listView_Events.Sort();
			// Clearing the sorter after Sort stops the list view from sorting items as they are
			// added by the next load.
			listView_Events.ListViewItemSorter = null;
		}
		
		private void collapsiblePanel_Events_MouseUp(object sender, MouseEventArgs e) {
			object[] logArgs = new object[0];
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, 
			                         "TPEventsControl.cpp", 339, "Entering TPEventsControl::collapsiblePanel_Events_MouseUp", 
			                         logArgs);
			// Only right-button releases are passed on to MouseClicked, with the panel as the
			// sender.
			if (e.Button == MouseButtons.Right) {
				raise_MouseClicked(sender, e);
			}
		}

		private void collapsiblePanel_Events_Expanded(CollapsiblePanel sender)
		{
			// Expanding the panel always reloads the list with the current m_Filter; the reload is
			// skipped if a load is still running.
			ReloadEvents(sender, new EventArgs());
		}
		
		#endregion
	}

}
