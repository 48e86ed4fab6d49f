/*
 * Reads events for the product's own sources from a server's Windows event logs, filters them by
 * entry type, event ID and a time window, and shows them in a WinForms ListView with a summary
 * header. When both the server and the local machine report 2008 R2 or later, a structured XML
 * QueryList is run through EventLogReader. That query is built from the current TPFilter and the
 * provider names in ConfigData. Otherwise the Application and System logs are scanned entry by
 * entry and filtered in code. GetEventLog fills the shared list in one pass for DisplayEvents to
 * draw, while QueryEvents prepares a source that GetNextEvent drains one event per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.DirectoryServices;
using System.Drawing;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// GetEventLog and DisplayEvents synchronize on the instance itself, so any outside code that
	/// locks the same object also blocks them.
	/// </summary>
	public class TPEvents
	{
		/// <summary>
		/// Sets only the server and a fresh filter; the UI fields, the event list and the
		/// properties dialog stay null with this constructor.
		/// </summary>
		public TPEvents(string Server)
		{
			m_Server = Server;
			m_Filter = new TPFilter();
		}

		public TPEvents(string Server, ListView DisplayList, Image FilterImage, Label LabelHeader, JobHandler jobHandler)
		{
			m_Server = Server;
			m_Filter = new TPFilter();
			m_FilterImage = FilterImage;
			m_label_EventsListViewHeader = LabelHeader;
			m_DisplayList = DisplayList;
			m_JobHandler = jobHandler;

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 33, "Entering TPEvents::TPEvents", new object[] { });
			this.m_lstEvents = new System.Collections.ArrayList();
			m_eventPropertiesDialog = new EventPropertiesDialog();
			// Defaults are applied first and FilterStatus is turned on after, so a new instance
			// starts with an active filter: every entry type, the last one hour, any event ID.
			this.RestoreFilterDefaults();
			this.m_Filter.FilterStatus = true;
		}
 
		/// <summary>
		/// Passes out a new TPFilter object built from m_Filter, not the field's own instance.
		/// </summary>
		public void GetFilter(ref TPFilter copy)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 118, "Entering TPEvents::GetFilter", new object[] { });
			copy = new TPFilter(this.m_Filter);
		}

		/// <summary>
		/// With the status off, MakeFilteredQueryXML drops the level, ID and time conditions, and
		/// the scan path skips its time window, though its type and ID checks still apply.
		/// BuildListviewHeader also drops the Filtered label and the time text.
		/// </summary>
		public void SetFilterStatus([MarshalAs(UnmanagedType.U1)]  bool Status)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 100, "Entering TPEvents::GetFilterStatus", new object[] { });
			m_Filter.FilterStatus = Status;
		}

		/// <summary>
		/// A ...Disabled flag set to true means that type is included, because the query and scan
		/// code add a type when its flag is true. TimeUnit 3 is hours, so the window is the last
		/// hour, and EventID -1 means no ID condition. FilterStatus is left as it is;
		/// GetDefaultFilter uses the same values.
		/// </summary>
		public void RestoreFilterDefaults()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 83, "Entering TPEvents::SetFilterDefaults", new object[] { });
			m_Filter.ErrorFilterDisabled = true;
			m_Filter.WarningFilterDisabled = true;
			m_Filter.InformationFilterDisabled = true;
			m_Filter.TimeSpanActive = true;
			m_Filter.TimeSpan = 1;
			m_Filter.TimeUnit = 3;
			m_Filter.EventID = -1L;
		}

		/// <summary>
		/// Stores a new TPFilter built from fl; nothing is reloaded until GetEventLog or
		/// QueryEvents runs.
		/// </summary>
		public void SetFilter(TPFilter fl)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 109, "Entering TPEvents::SetFilter", new object[] { });
			this.m_Filter = new TPFilter(fl);
		}

		/// <summary>
		/// Returns false and keeps m_Filter when the dialog closes without OK. On OK the dialog's
		/// result replaces m_Filter and FilterStatus is forced on. The caller must reload and
		/// redraw the events itself.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool OpenFilterDialog()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 54, "Entering TPEvents::OpenFilterDialog", new object[] { });
			//the filter dialog itself
			FilterEventsDialog dlg_FilterEvents = new FilterEventsDialog();

			//copy current filter settings to the filter dialog
			//so the current filter gets loaded into the dialog
			TPFilter cp = new TPFilter(m_Filter);
			// The dialog works on cp, a separate TPFilter object, so m_Filter is only replaced on
			// the OK path below.
			dlg_FilterEvents.SetFilter(cp);

			//did user cancel filter dialog or open it without OK?
			if (dlg_FilterEvents.ShowDialog() != DialogResult.OK)
			{
				dlg_FilterEvents.Dispose();
				return false;
			}

			//copy results of the filter dialog into local filter of TPEvents

			TPFilter fl_Result = null;
			dlg_FilterEvents.GetFilter(ref fl_Result);
			dlg_FilterEvents.Dispose();
			m_Filter = new TPFilter(fl_Result);
			m_Filter.FilterStatus = true;
			return true;
		}

		/// <summary>
		/// Uses the ListView's current row, where -1 means none, and shows the single properties
		/// dialog created in the constructor modelessly, so repeated calls reuse and refocus the
		/// same window.
		/// </summary>
		public void OpenEventProperties()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 942, "Entering TPEvents::OpenEventProperties", new object[] { });
			int index = TPUtensils.GetCurListViewIndex(m_DisplayList);

			if (index == -1)
			{
				System.Windows.Forms.MessageBox.Show(LocalizedResources.GetString("MESSAGE_SelectEvent"), LocalizedResources.GetString("TITLE_ROOTNODE"),
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 950, "No event selected", new object[] { });
				return;
			}

			// Display properties
			m_eventPropertiesDialog.SetServer(m_Server);
			m_eventPropertiesDialog.SetEventPropertiesList(m_DisplayList, index);
			m_eventPropertiesDialog.Show();
			m_eventPropertiesDialog.Focus();
		}

		/// <summary>
		/// Filled by GetEventLog and by the scan branch of QueryEvents, drawn by DisplayEvents, and
		/// walked by GetNextEvent on the scan path; only the second constructor creates it.
		/// </summary>
		ArrayList m_lstEvents = null; // list of Elements of Type TLogEvent

		/// <summary>
		/// Refills m_lstEvents in one pass under the lock on this; DisplayEvents takes the same
		/// lock with TryEnter and skips drawing while this runs. Only when the server and the local
		/// machine both pass the version check is the XML query used; otherwise the classic scan
		/// runs.
		/// </summary>
		public void GetEventLog()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 127, "Entering TPEvents::GetEventLog", new object[] { });
			lock (this)
			{
				try
				{
					m_lstEvents.Clear();
					bool is2008R2OrAbove = WMIMethods.IsServer2008R2OrAbove(this.m_Server) && WMIMethods.IsServer2008R2OrAbove("localhost");
					if (is2008R2OrAbove)
					{
						this.FetchEventsWithXML();
					}
					else
					{
						this.FetchEventsByScanning();
					}
				}
				catch (Exception e)
				{
					// On any failure the list is emptied, so events read before the error are not
					// shown.
					this.m_lstEvents.Clear();
					try
					{
						// If the inner exception is missing or not a Win32Exception, reading
						// NativeErrorCode throws. The second handler then shows the same message,
						// owned by TopMostForm, and logs both exceptions.
						int icode = (e.InnerException as System.ComponentModel.Win32Exception).NativeErrorCode;
						System.Windows.Forms.MessageBox.Show((LocalizedResources.GetString("MESSAGE_EventLogError") + "\n") + e.Message, LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 164, "GetEventLogs failed: " + e.ToString() + "(Error code: " + Convert.ToString(icode) + ")", new object[] { });
					}
					catch (Exception e2)
					{
						System.Windows.Forms.MessageBox.Show(TopMostForm.get(), (LocalizedResources.GetString("MESSAGE_EventLogError") + "\n") + e.Message, LocalizedResources.GetString("TITLE_ROOTNODE"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 170, "GetEventLogs failed: " + e2.ToString() + " and " + e.ToString(), new object[] { });
					}
					// BeginInvoke posts the header update to the label's UI thread, so it also
					// works when this method runs off that thread; the header then reports zero of
					// each type.
					m_label_EventsListViewHeader.BeginInvoke(new MethodInvoker(delegate { m_label_EventsListViewHeader.Text = this.BuildListviewHeader(0, 0, 0); }));
				}
			}
		}

		/// <summary>
		/// Shows the fetched events in the list, on the UI thread, with the header that names
		/// the filter; the selected row stays selected.
		/// </summary>
		public void DisplayEvents()
		{
			// When called from another thread, the method re-invokes itself synchronously on the
			// ListView's thread and returns.
			if (m_DisplayList.InvokeRequired)
			{
				m_DisplayList.Invoke(new MethodInvoker(DisplayEvents));
				return;
			}
			// A read holds the lock until it is done and then has the list drawn, so the console's
			// thread does not wait for it here (the progress dialog's Cancel stays usable).
			if (!System.Threading.Monitor.TryEnter(this))
			{
				return;
			}
			try
			{
				// The current row index is read before the items are cleared so that position can
				// be reselected afterwards; after a reload a different event may sit at that
				// position.
				int index = TPUtensils.GetCurListViewIndex(m_DisplayList);
				int errors = 0, warnings = 0, informations = 0;
				m_DisplayList.BeginUpdate();
				m_DisplayList.Items.Clear();
				// Any entry type other than Error or Warning, including audit types kept by the
				// scan path, gets the information icon and counter.
				foreach (TLogEvent evt in m_lstEvents)
				{
					// image list: 0 error, 1 warning, 2 information
					int image = 2;
					if (evt.m_EntryType == EventLogEntryType.Error)
					{
						image = 0;
						errors++;
					}
					else if (evt.m_EntryType == EventLogEntryType.Warning)
					{
						image = 1;
						warnings++;
					}
					else
					{
						informations++;
					}
					// The timestamp is read as a nullable, so an event without one shows an empty
					// time column.
					DateTime? time = (DateTime?)evt.m_dtTimeGenerated;
					ListViewItem item = new ListViewItem(new string[] { evt.m_EntryType.ToString(), evt.m_iEventID.ToString(), time.HasValue ? time.Value.ToString() : "", evt.m_sSource }, image);
					item.Tag = evt;
					m_DisplayList.Items.Add(item);
				}
				m_DisplayList.EndUpdate();
				foreach (ColumnHeader column in m_DisplayList.Columns)
				{
					// -2 asks the ListView to auto-size each column.
					column.Width = -2;
				}
				if (index >= 0 && index < m_DisplayList.Items.Count)
				{
					m_DisplayList.Items[index].Selected = true;
				}
				m_label_EventsListViewHeader.Text = BuildListviewHeader(errors, warnings, informations);
				// The filter icon is shown beside the header only while FilterStatus is on.
				m_label_EventsListViewHeader.Image = m_Filter.FilterStatus ? m_FilterImage : null;
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Starts eventvwr.exe with the server name as its argument, so the viewer opens on that
		/// computer's logs.
		/// </summary>
		public void OpenEventViewer()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 966, "Entering TPEvents::OpenEventViewer", new object[] { });
			var proc = new Process();
			var eventViewerPath = System.Environment.ExpandEnvironmentVariables(@"eventvwr.exe");
			proc.StartInfo.FileName = eventViewerPath;
			proc.StartInfo.Arguments = m_Server;

			proc.Start();
		}

		/// <summary>
		/// Opens a WMI connection to the server's root\CIMV2 namespace; Connect throws if that
		/// fails, and nothing is read or returned.
		/// </summary>
		public void QueryEventsWMI()
		{
			ManagementScope scope = new ManagementScope("\\\\" + this.m_Server + "\\root\\CIMV2");
			scope.Connect();
			scope.IsConnected.ToString();
		}

		/// <summary>
		/// The given filter becomes m_Filter before querying, so later header text and filtering
		/// use it too.
		/// </summary>
		public void QueryEvents(TPFilter filter)
		{
			m_Filter = new TPFilter(filter);

			QueryEvents();
		}

		/// <summary>
		/// Prepares GetNextEvent and stores the version check in m_is2008R2OrAbove. It then either
		/// opens an EventLogReader over the XML query, or rescans into a fresh list and rewinds
		/// m_iterScan to 0. Call it before GetNextEvent and again whenever the filter changes.
		/// </summary>
		public void QueryEvents()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 1059, "Entering TPEvents::OpenEventViewer", new object[] { });
			bool is2008R2OrAbove = WMIMethods.IsServer2008R2OrAbove(m_Server) && WMIMethods.IsServer2008R2OrAbove("localhost");
			m_is2008R2OrAbove = is2008R2OrAbove;
			if (is2008R2OrAbove)
			{
				var xmlQuery = this.MakeFilteredQueryXML();
				try
				{
					// The query is not run here. The reader is kept so GetNextEvent can pull one
					// event per call; the previous one is disposed once it is replaced. If creating
					// it fails, m_eventLogReader keeps its previous value.
					EventLogQuery eventsQuery = new EventLogQuery("", PathType.LogName, xmlQuery);
					eventsQuery.ReverseDirection = true; // descending = new events first
					EventLogSession session = new EventLogSession(m_Server);
					eventsQuery.Session = session;
					EventLogReader previousReader = m_eventLogReader;
					m_eventLogReader = new EventLogReader(eventsQuery);
					if (previousReader != null)
					{
						previousReader.Dispose();
					}
				}
				catch (Exception e)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 1079, "Could not get Events via XML: " + e.ToString(), new object[] { });
				}
			}
			else
			{
				// old school
				this.m_lstEvents = new ArrayList();
				m_iterScan = 0;
				this.FetchEventsByScanning();
			}
		}

		/// <summary>
		/// Returns the next event from the source QueryEvents prepared. It returns null when the
		/// reader is missing or exhausted, or when the scan list has been walked to its end. On the
		/// XML path each call reads one record, newest first, and converts it the same way
		/// FetchEventsWithXML does.
		/// </summary>
		public TLogEvent GetNextEvent()
		{
			if (m_is2008R2OrAbove)
			{
				EventLogReader eventLogReader = m_eventLogReader;
				if (eventLogReader == null)
				{
					return null;
				}
				EventRecord eventInstance = eventLogReader.ReadEvent();
				if (eventInstance == null)
				{
					return null;
				}

				EventLogRecord eventRecord = (EventLogRecord)eventInstance;
				TLogEvent evt = new TLogEvent();
				try
				{
					// A missing RecordId becomes 0, and the long value is cast to int.
					int recordId = (int)(eventRecord.RecordId != null ? eventRecord.RecordId.Value : 0);
					evt.m_iEventID = eventRecord.Id;
					evt.m_dtTimeGenerated = eventRecord.TimeCreated;
					evt.m_sMachineName = eventRecord.MachineName;
					evt.m_sSource = eventRecord.ProviderName;
					evt.m_sLogname = eventRecord.LogName;
					evt.m_iEventRecordId = recordId;
				}
				catch (EventLogNotFoundException ex)
				{
					// If a property read throws, fields assigned before it keep their values and
					// the rest stay unset. The text pulled from the record's EventData or UserData
					// then becomes the message; on this path that is the only place m_sMessage is
					// set.
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 1140, "event entry raised EventLogNotFoundException (event entry may be incomplete): {0}", new object[] { ex.ToString() });
					var xml = eventRecord.ToXml();
					var message = GetEventMessageFromEventXMLData(xml);
					if (!String.IsNullOrEmpty(message))
					{
						evt.m_sMessage = message;
					}
				}

				// Levels 1 and 2 map to Error, 3 to Warning, and 0 and 4 to Information. Any other
				// level, such as 5, is shown as Information and logged; the XML query asks for
				// level 5 together with the information types. A missing level is treated the same
				// way.
				if (eventRecord.Level != null)
				{
					switch (eventRecord.Level)
					{
						case 0:
						case 4:
							evt.m_EntryType = EventLogEntryType.Information; break;
						case 1:
						case 2: evt.m_EntryType = EventLogEntryType.Error; break;
						case 3: evt.m_EntryType = EventLogEntryType.Warning; break;
						default:
							evt.m_EntryType = EventLogEntryType.Information;
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 1165, "Found an event with unknown event type: " + eventRecord.Level + ". Show this Event as Information.", new object[] { });
							break;
					}
				}
				else
				{
					evt.m_EntryType = EventLogEntryType.Information;
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 1172, "Found an event with no event type. Show this Event as Information: {0}", new object[] { eventRecord.FormatDescription() });
				}

				// The SID is translated to an NTAccount name. A SID that cannot be mapped throws,
				// which is logged and leaves the user name unset.
				try // user name is optional
				{
					if (null != eventRecord.UserId)
					{
						IdentityReference userReference = eventRecord.UserId.Translate(typeof(NTAccount));
						if (null != userReference)
						{
							evt.m_sUserName = userReference.ToString();
						}
					}
				}
				catch (Exception e)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 1190, "Unable to get/translate user name: {0}", new object[] { e.ToString() });
				}
				return evt;
			}
			else
			{
				// m_iterScan advances only when an item is returned, so past the end every call
				// returns null until QueryEvents rewinds it.
				int i = m_iterScan;
				if (i < m_lstEvents.Count)
				{
					m_iterScan++;
					return (TLogEvent)m_lstEvents[i];
				}
				return null;
			}
		}

		/// <summary>
		/// Counts entries whose Source equals "TPConnect" exactly, case-sensitive, across every
		/// event log of the local machine rather than m_Server. It reads all entries of every log.
		/// </summary>
		public int GetEventNumber()
		{
			int iCount = 0;
			foreach (EventLog log in EventLog.GetEventLogs())
			{
				foreach (EventLogEntry entry in log.Entries)
				{
					if (entry.Source == "TPConnect")
						iCount++;
				}
			}
			return iCount;
		}

		/// <summary>
		/// Builds the values RestoreFilterDefaults applies, with FilterStatus on, into a new
		/// TPFilter for the caller; m_Filter is not touched.
		/// </summary>
		public void GetDefaultFilter(ref TPFilter defaultFilter)
		{
			TPFilter filter = new TPFilter();
			filter.FilterStatus = true;
			filter.ErrorFilterDisabled = true;
			filter.WarningFilterDisabled = true;
			filter.InformationFilterDisabled = true;
			filter.TimeSpanActive = true;
			filter.TimeSpan = 1;
			filter.TimeUnit = 3;
			filter.EventID = -1L;
			defaultFilter = new TPFilter(filter);
		}

		/// <summary>
		/// FetchEventsWithXML polls the handler's CancellationPending between records.
		/// </summary>
		public void SetBackgroundWorker(JobHandler handler)
		{
			m_JobHandler = handler;
		}

		/// <summary>
		/// Worked example with the defaults and counts 2, 0, 5: seven spaces, the STRING_Filtered
		/// text and a space come first. Then come "2 " + STRING_errors + ", 0 " + STRING_warnings +
		/// ", 5 " + STRING_informational, and last " " + the STRING_in_one_hour text.
		/// </summary>
		private string BuildListviewHeader(int ErrorCounter, int WarningCounter, int InformationCounter)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 738, "Entering TPEvents::BuildListviewHeader", new object[] { });
			string msg = "";

			var filter = m_Filter;
			// TimeUnit 0 to 5 means years, months, days, hours, minutes and seconds; any other
			// unit adds no time text. A span of 1 uses the singular resource, otherwise STRING_in,
			// the number and the plural resource are used.
			if (filter.FilterStatus && filter.TimeSpanActive)
			{
				if (filter.TimeUnit == 0)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_year");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_years");
					}
				}

				if (filter.TimeUnit == 1)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_month");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_months");
					}
				}
				else if (filter.TimeUnit == 2)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_day");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_days");
					}
				}
				else if (filter.TimeUnit == 3)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_hour");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_hours");
					}
				}
				else if (filter.TimeUnit == 4)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_minute");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_minutes");
					}
				}
				else if (filter.TimeUnit == 5)
				{
					var span = filter.TimeSpan;
					if (span == 1)
					{
						msg = " " + LocalizedResources.GetString("STRING_in_one_second");
					}
					else
					{
						msg = " " + LocalizedResources.GetString("STRING_in") +
												" " + span.ToString() +
												" " + LocalizedResources.GetString("STRING_seconds");
					}
				}
			}
			// The ID text is added whenever an ID of 0 or more is set, even while FilterStatus is
			// off, and it goes straight after the time text.
			long filterid = m_Filter.EventID;
			if (filterid >= 0L)
			{
				msg += LocalizedResources.GetString("FILTERRESULT_WithID") +
								filterid.ToString();
			}

			// Only types whose ...Disabled flag is true, meaning they are included, appear in the
			// counts; hasCount puts ", " between them.
			string summary = "";
			bool hasCount = false;
			if (m_Filter.ErrorFilterDisabled)
			{
				summary = summary +
						ErrorCounter.ToString() +
						" " + LocalizedResources.GetString("STRING_errors");
				hasCount = true;
			}
			if (m_Filter.WarningFilterDisabled)
			{
				if (hasCount)
				{
					summary = summary + ", ";
				}
				summary = summary +
						WarningCounter.ToString() +
						" " + LocalizedResources.GetString("STRING_warnings");
				hasCount = true;
			}
			if (m_Filter.InformationFilterDisabled)
			{
				if (hasCount)
				{
					summary = summary + ", ";
				}
				summary = summary +
						InformationCounter.ToString() +
						" " + LocalizedResources.GetString("STRING_informational");
			}
			summary += msg;

			string header;
			if (!m_Filter.FilterStatus)
			{
				header = "       " + summary;
			}
			else
			{
				header = "       " + LocalizedResources.GetString("STRING_Filtered") + " " + summary;
			}
			return header;
		}

		/// <summary>
		/// Scans every entry of the server's Application and System logs and keeps those whose
		/// Source matches one of the names below, ignoring case. It then applies the type, event ID
		/// and time filters in code. Kept entries are inserted at index 0, so the list ends up in
		/// reverse scan order. If the logs cannot be listed, the error is only logged and the list
		/// is left as it was.
		/// </summary>
		private void FetchEventsByScanning()
		{
			EventLog[] eventLogs = null;
			try
			{
				eventLogs = EventLog.GetEventLogs(m_Server);
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 198, "Error getting EventLogs: " + e.ToString(), new object[] { });
				return;
			}
			// Now is taken once, so every entry is measured against the same cut-off.
			DateTime currentDateTime = DateTime.Now;
			for (int j = 0; j < eventLogs.Length; j++)
			{
				EventLog eventLog = eventLogs[j];
				if (eventLog.Log == "Application" || eventLog.Log == "System")
				{
					EventLogEntry[] entries = new EventLogEntry[eventLog.Entries.Count];
					eventLog.Entries.CopyTo(entries, 0);
					for (int k = 0; k < entries.Length; k++)
					{
						EventLogEntry eventLogEntry = entries[k];
						if (0 == string.Compare(eventLogEntry.Source, "TPVLSvc", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPWinPrint", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPAutoConnSvc", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPConnect", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPSpoolSrv", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPVCGateway", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPTrackSvc", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPLicMMC", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPPrn", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPLPDSrv", true) ||
								0 == string.Compare(eventLogEntry.Source, "TPWinSpl", true) ||
								 0 == string.Compare(eventLogEntry.Source, "DalroTo", true) ||
								 0 == string.Compare(eventLogEntry.Source, "Thn32svc", true) ||
								 0 == string.Compare(eventLogEntry.Source, "DalroTo AutoConnect", true) ||
								 0 == string.Compare(eventLogEntry.Source, "Spooler", true) ||
								 0 == string.Compare(eventLogEntry.Source, "Management Center", true) ||
								 0 == string.Compare(eventLogEntry.Source, "Print", true) ||
								 0 == string.Compare(eventLogEntry.Source, "DalroTo HA", true) ||
								 0 == string.Compare(eventLogEntry.Source, "cclucs", true) ||
								 0 == string.Compare(eventLogEntry.Source, "Cortado License and User Configuration Service", true) ||
								 0 == string.Compare(eventLogEntry.Source, "TP License and User Configuration Service", true) ||
								 0 == string.Compare(eventLogEntry.Source, "PrintSpooler", true)
							 )
						{
							// An entry whose type flag is true skips this block and is kept. If
							// the flag is false, the innermost test matches Error, Warning or
							// Information and the entry is skipped. Any other type reaches the
							// innermost test as well. It is skipped when information entries are
							// excluded, and otherwise logged and kept, so unknown types follow the
							// information setting.
							if (eventLogEntry.EntryType != EventLogEntryType.Error || !m_Filter.ErrorFilterDisabled)
							{
								if (eventLogEntry.EntryType != EventLogEntryType.Warning || !m_Filter.WarningFilterDisabled)
								{
									if (eventLogEntry.EntryType != EventLogEntryType.Information || !m_Filter.InformationFilterDisabled)
									{
										if (eventLogEntry.EntryType == EventLogEntryType.Error ||
												eventLogEntry.EntryType == EventLogEntryType.Warning ||
												eventLogEntry.EntryType == EventLogEntryType.Information ||
												!m_Filter.InformationFilterDisabled) // problematischster fall, solange nur andere 2 entry types ausgeblendet werden, muss das event angezeigt werden
										{
											continue;
										}
										DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 280,
"Found an event with unknown event type: " + eventLogEntry.EntryType.ToString() + ". Show this Event as Information.", new object[] { });
									}
								}
							}
							// An EventID below 0 lets every ID through; otherwise only an exact
							// match sets printevent.
							bool printevent = false;
							var filter = m_Filter;
							if (filter.EventID >= 0L)
							{
								if (filter.EventID == eventLogEntry.EventID)
								{
									printevent = true;
								}
							}
							else
							{
								printevent = true;
							}
							// The window applies only while FilterStatus and TimeSpanActive are
							// both on. Example: TimeSpan 1 with unit 3 gives now minus one hour,
							// and entries generated at or before that moment are skipped. For a
							// unit outside 0 to 5, pastDate stays DateTime.MinValue, which lets
							// practically every entry through.
							if (filter.FilterStatus && filter.TimeSpanActive)
							{
								DateTime pastDate = new DateTime();

								int unit = filter.TimeUnit;
								if (unit == 0)
								{
									pastDate = currentDateTime.AddYears(-filter.TimeSpan);
								}
								else if (unit == 1)
								{
									pastDate = currentDateTime.AddMonths(-filter.TimeSpan);
								}
								else if (unit == 2)
								{
									pastDate = currentDateTime.AddDays(-filter.TimeSpan);
								}
								else if (unit == 3)
								{
									pastDate = currentDateTime.AddHours(-filter.TimeSpan);

								}
								else if (unit == 4)
								{
									pastDate = currentDateTime.AddMinutes(-filter.TimeSpan);
								}
								else if (unit == 5)
								{
									pastDate = currentDateTime.AddSeconds(-filter.TimeSpan);
								}

								DateTime generated = eventLogEntry.TimeGenerated;
								if (DateTime.Compare(pastDate, generated) >= 0)
								{
									continue;
								}
							}
							if (printevent)
							{
								TLogEvent evt = new TLogEvent();
								evt.m_dtTimeGenerated = eventLogEntry.TimeGenerated;
								evt.m_EntryType = eventLogEntry.EntryType;
								evt.m_sSource = eventLogEntry.Source;
								evt.m_sCategory = eventLogEntry.Category;
								evt.m_iEventID = eventLogEntry.EventID;
								evt.m_sUserName = eventLogEntry.UserName;
								evt.m_sMachineName = eventLogEntry.MachineName;
								evt.m_sMessage = eventLogEntry.Message;
								// This path copies the category and message straight from the
								// entry; the XML paths never set the category.
								evt.m_sLogname = eventLog.LogDisplayName;
								m_lstEvents.Insert(0, evt);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the XML query in forward direction to the end, converts each record as GetNextEvent
		/// does, and inserts it at index 0, so the last record read comes first. The reader and
		/// session are disposed after the loop ends or is canceled.
		/// </summary>
		private void FetchEventsWithXML()
		{
			var xmlQuery = this.MakeFilteredQueryXML();
			EventLogQuery eventsQuery = new EventLogQuery("", PathType.LogName, xmlQuery);
			EventLogSession session = new EventLogSession(m_Server);
			eventsQuery.Session = session;
			EventLogReader reader = new EventLogReader(eventsQuery);
			EventRecord eventInstance = reader.ReadEvent();
			while (null != eventInstance)
			{
				// On cancel, the list is emptied before stopping; the filter stays as it is.
				if (m_JobHandler.CancellationPending)
				{
					m_lstEvents.Clear();
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 647, "Background worker canceled", new object[] { });
					break;
				}
				EventLogRecord eventRecord = (EventLogRecord)eventInstance;
				TLogEvent evt = new TLogEvent();
				try
				{
					int recordId = (int)(eventRecord.RecordId != null ? eventRecord.RecordId.Value : 0);
					evt.m_iEventID = eventRecord.Id;
					evt.m_dtTimeGenerated = eventRecord.TimeCreated;
					evt.m_sMachineName = eventRecord.MachineName;
					evt.m_sSource = eventRecord.ProviderName;
					evt.m_sLogname = eventRecord.LogName;
					evt.m_iEventRecordId = recordId;
				}
				catch (EventLogNotFoundException ex)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 673, "event entry raised EventLogNotFoundException (event entry may be incomplete): {0}", new object[] { ex.ToString() });
					var xml = eventRecord.ToXml();
					var message = GetEventMessageFromEventXMLData(xml);
					if (!String.IsNullOrEmpty(message))
					{
						evt.m_sMessage = message;
					}
				}

				if (eventRecord.Level != null)
				{
					switch (eventRecord.Level)
					{
						case 0:
						case 4:
							evt.m_EntryType = EventLogEntryType.Information; break;
						case 1:
						case 2: evt.m_EntryType = EventLogEntryType.Error; break;
						case 3: evt.m_EntryType = EventLogEntryType.Warning; break;
						default:
							evt.m_EntryType = EventLogEntryType.Information;
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 698, "Found an event with unknown event type: " + eventRecord.Level + ". Show this Event as Information.", new object[] { });
							break;
					}
				}
				else
				{
					evt.m_EntryType = EventLogEntryType.Information;
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 705, "Found an event with no event type. Show this Event as Information: {0}", new object[] { eventRecord.FormatDescription() });
				}

				try // user name is optional
				{
					if (null != eventRecord.UserId)
					{
						IdentityReference userReference = eventRecord.UserId.Translate(typeof(NTAccount));
						if (null != userReference)
						{
							evt.m_sUserName = userReference.ToString();
						}
					}
				}
				catch (Exception e)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 724, "Unable to get/translate user name: {0}", new object[] { e.ToString() });
				}
				m_lstEvents.Insert(0, evt);
				eventInstance = reader.ReadEvent();
			}
			reader.Dispose();
			session.Dispose();
		}

		/// <summary>
		/// Builds a QueryList whose pieces select Application and System events from the provider
		/// names in ConfigData. When that list contains Microsoft-Windows-PrintService, a further
		/// query covers that provider's Admin and Operational channels. The level, event ID and
		/// time conditions go into queryString only while FilterStatus is on.
		/// </summary>
		private string MakeFilteredQueryXML()
		{
			var queryString = String.Empty;
			var filter = m_Filter;

			if (filter.FilterStatus)
			{
				//
				// compose level query
				//
				var queryLevel = "( (Level &lt; 0 ";
				// "Level &lt; 0" opens the or-chain so each included type can add "or ..."; with
				// no type included, only that term remains. The less-than sign is escaped because
				// the query is XML. Information covers levels 4, 5 and 0.
				if (filter.ErrorFilterDisabled)
				{
					queryLevel += "or Level=1 or Level=2 ";
				}
				if (m_Filter.WarningFilterDisabled)
				{
					queryLevel += "or Level=3 ";
				}
				if (m_Filter.InformationFilterDisabled)
				{
					queryLevel += "or Level=4 or Level=5 or Level=0 ";
				}
				queryLevel += ") ";

				//
				// compose event id query
				//
				var evtIDQuery = "";
				var evtID = m_Filter.EventID;
				// A negative EventID adds no ID condition.
				if (evtID >= 0)
				{
					evtIDQuery += "and (" +
							"EventID=" + evtID + ") ";
				}

				//
				// compose time query
				//
				if (filter.TimeSpanActive)
				{
					// timediff gives milliseconds, so the window is counted in seconds here and
					// "000" is appended below. Example: TimeSpan 1 with unit 3 gives 3600 and the
					// text "timediff(@SystemTime) &lt;= 3600000". A month counts as 31 days, a
					// year as 31557600 seconds, and an unknown unit is logged and left as seconds.
					var windowSeconds = (UInt64)filter.TimeSpan;
					switch (filter.TimeUnit)
					{
						case 0: windowSeconds *= 31557600;
							break;
						case 1: windowSeconds *= 31 * 24 * 60 * 60;
							break;
						case 2: windowSeconds *= 24 * 60 * 60;
							break;
						case 3: windowSeconds *= 60 * 60;
							break;
						case 4: windowSeconds *= 60;
							break;
						case 5:
							break;
						default:
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 419, "unexpected time unit in filter: {0}", new object[] { filter.TimeUnit });
							break;
					}
					// The time condition joins the ID condition in the same "and (...)" chain
					// after the level group.
					evtIDQuery += "and (" +
							@"TimeCreated[timediff(@SystemTime) &lt;= " +
							windowSeconds + "000]) ";
				}
				// With the defaults this gives "( (Level &lt; 0 or Level=1 or Level=2 or Level=3
				// or Level=4 or Level=5 or Level=0 ) and (TimeCreated[timediff(@SystemTime) &lt;=
				// 3600000]) )".
				queryString = queryLevel + evtIDQuery + ")";
			}

			// compose providers' query part
			var providerQuery = "Provider[";
			var config = ConfigData.Load();
			List<string> queryPieces = new List<string>();
			if (config.events.Count > 0)
			{
				var index = 0;
				while (index < config.events.Count)
				{
					providerQuery += "@Name='" + config.events[index];
					// Names are grouped 19 to a Provider clause; the 19th name of a group, or the
					// last name, closes the clause and emits a Query piece. Example: 40 names
					// close groups after indexes 18, 37 and 39, giving three pieces. With 38 names
					// the final group closes at index 37 through this branch.
					if ((index + 1) % 19 == 0)
					{
						providerQuery += "'] ";
						// Without filter conditions, queryString becomes "Level &gt;= 0 ". Later
						// pieces then append it after their provider clause, and the PrintService
						// query uses it as its condition.
						if (!String.IsNullOrEmpty(queryString))
						{
							providerQuery += "and " + queryString;
						}
						else
						{
							queryString = "Level &gt;= 0 ";
						}
						// endTag closes the parenthesis and the two brackets opened by
						// "*[System[(" in each Select.
						var endTag = ")]]</Select> ";
						queryPieces.Add(@"  <Query Id=""0"" Path=""Microsoft-Windows-PrintService/Admin"">" +
								"    <Select Path=\"Application\">*[System[(" + providerQuery + endTag +
								"    <Select Path=\"System\">*[System[(" + providerQuery + endTag +
								"  </Query>");
						providerQuery = "Provider[";
					}
					else if (index == config.events.Count - 1)
					{
						providerQuery += "'] ";
						if (!String.IsNullOrEmpty(queryString))
						{
							providerQuery += "and " + queryString;
						}
						else
						{
							queryString = "Level &gt;= 0 ";
						}
						var endTag = ")]]</Select> ";
						queryPieces.Add(@"  <Query Id=""0"" Path=""Microsoft-Windows-PrintService/Admin"">" +
								"    <Select Path=\"Application\">*[System[(" + providerQuery + endTag +
								"    <Select Path=\"System\">*[System[(" + providerQuery + endTag +
								"  </Query>");
					}
					else
					{
						providerQuery += "' or ";
					}
					index++;
				}
			}
			// some event needs a source, avoid a exception when a source is missing.
			if (config.events.Count == 0)
			{
				// With no provider names configured, the Application and System selects get a
				// provider condition on the fixed name "__" and no level, ID or time conditions.
				providerQuery += "@Name='__'] ";
				var endTag = ")]]</Select> ";
				queryPieces.Add(@"  <Query Id=""0"" Path=""Microsoft-Windows-PrintService/Admin"">" +
								"    <Select Path=\"Application\">*[System[(" + providerQuery + endTag +
								"    <Select Path=\"System\">*[System[(" + providerQuery + endTag +
								"  </Query>");
			}

			var xmlQuery = @"<QueryList>";
			foreach (var piece in queryPieces)
			{
				xmlQuery += piece;
			}
			// The PrintService channels are queried only when that provider name is configured,
			// with queryString alone as the condition.
			if (config.events.Contains("Microsoft-Windows-PrintService"))
			{
				var endTag = ")]]</Select>";
				xmlQuery += @"  <Query Id=""1"" Path=""Microsoft-Windows-PrintService/Admin"">" +
				"    <Select Path=\"Microsoft-Windows-PrintService/Admin\">*[System[( " + queryString + endTag +
				"    <Select Path=\"Microsoft-Windows-PrintService/Operational\">*[System[( " + queryString + endTag +
				"  </Query>";
			}
			xmlQuery += @"</QueryList>";

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 503, "used xml query: {0}", new object[] { xmlQuery });
			return xmlQuery;
		}

		/// <summary>
		/// Turns a record's XML into message text: the InnerXml of every element below EventData,
		/// each followed by a blank line. When that gives nothing, it uses the InnerXml of the
		/// children of every element below UserData. Parse errors are logged and give an empty
		/// string.
		/// </summary>
		private string GetEventMessageFromEventXMLData(string sXML)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPEvents.cpp", 513, "Entering TPEvents::GetEventMessageFromEventXMLData", new object[] { });
			XmlDocument xDocument = new XmlDocument();
			// With a null XmlResolver, no external resources are resolved while loading.
			xDocument.XmlResolver = null;
			try
			{
				// Renaming xmlns to xmlns:fo turns the default namespace into a prefixed
				// declaration. That leaves the elements in no namespace, so the unprefixed XPath
				// below can match them.
				xDocument.LoadXml(sXML.Replace("xmlns", "xmlns:fo"));
				XPathNavigator xNavigator = xDocument.CreateNavigator();
				xNavigator.MoveToRoot();

				XmlNodeList evtDataNodeList = xDocument.SelectNodes("//EventData//*");
				XmlNodeList usrDataNodeList = xDocument.SelectNodes("//UserData//*");

				string msgString = "";
				if (evtDataNodeList != null)
				{
					foreach (XmlNode node in evtDataNodeList)
					{
						msgString += node.InnerXml + "\n\n";
					}
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 585, "using text from event data: '{0}'", new object[] { msgString });
				}
				if (msgString == null || msgString == "")
				{
					if (usrDataNodeList != null)
					{
						foreach (XmlNode subnodes in usrDataNodeList)
						{
							foreach (XmlNode node in subnodes.ChildNodes)
							{
								msgString += node.InnerXml + "\n\n";
							}
						}
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TPEvents.cpp", 603, "using text from user data: '{0}'", new object[] { msgString });
					}
				}
				return msgString;
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPEvents.cpp", 611, "could not parse XML of event data. error: {0}", new object[] { e.ToString() });
			}
			return "";
		}

		private string m_Server;
		/// <summary>
		/// Read by the fetch, query and header code, and replaced whole by SetFilter,
		/// QueryEvents(filter) and OpenFilterDialog.
		/// </summary>
		private TPFilter m_Filter;
		private System.Drawing.Image m_FilterImage;
		private System.Windows.Forms.Label m_label_EventsListViewHeader;
		private System.Windows.Forms.ListView m_DisplayList;
		/// <summary>
		/// Created once by the second constructor and reused for every OpenEventProperties call.
		/// </summary>
		private EventPropertiesDialog m_eventPropertiesDialog;
		/// <summary>
		/// FetchEventsWithXML polls its CancellationPending; SetBackgroundWorker can replace it.
		/// </summary>
		private JobHandler m_JobHandler;

		private bool m_is2008R2OrAbove; // avoid the need to check continuously
		/// <summary>
		/// Index in m_lstEvents of the event GetNextEvent returns next on the scan path;
		/// QueryEvents resets it.
		/// </summary>
		private int m_iterScan; // necessary for state machine style of fetching

		/// <summary>
		/// Kept by QueryEvents for GetNextEvent and null until the first XML query succeeds; the
		/// previous reader is disposed when a new one replaces it.
		/// </summary>
		private EventLogReader m_eventLogReader;
	}
}
