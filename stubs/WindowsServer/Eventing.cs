// Stands in for System.Diagnostics.Eventing.Reader, the Windows Eventing client (Vista / Server 2008 and later):
// EventLogReader with the structured XML queries the product builds, and EventLogConfiguration of the stand-in
// servers' channels (Machine.cs: <Channel>, IsEnabled saved per machine).
// Where the records come from: Mono's own System.Diagnostics.EventLog local store (MONO_EVENTLOG_TYPE=local:<dir>;
// set to <DALROTO_SERVER_STATE>/eventlog on first use of a stand-in server if unset), which the product's older
// path also reads directly (EventLog.GetEventLogs(server)). Tried under Mono 6.8: that store is one per process
// and ignores machine names (EventLog.GetEventLogs("PRINTSRV2") lists the same logs as "."; an entry written with
// new EventLog(log, "PRINTSRV2", source) lands in the same store; entries carry this machine's name). So every
// server that answers shows the same records, through both paths; write them with the classic API, e.g.
//   EventLog.CreateEventSource("TPConnect", "Application"); new EventLog("Application", ".", "TPConnect").WriteEntry("text", EventLogEntryType.Error, 4711);
// Mono's store cannot hold '/' in a log name, so channel "Microsoft-Windows-PrintService/Admin" is the Mono log
// "Microsoft-Windows-PrintService-Admin" (likewise Operational). A record is its entry: Id = EventID,
// RecordId = Index, Level from the entry type (Error 2, Warning 3, Information 4, audit 0), EventData = the
// entry's replacement strings. A Select's XPath is evaluated on the record's event XML, with
// timediff(@SystemTime) = milliseconds since the record was written.
// Servers before Windows Server 2008 have no Eventing service: a session to them fails as a host that does not answer.
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using System.Xml.XPath;
using WindowsServer;

namespace System.Diagnostics.Eventing.Reader
{
	public enum PathType { LogName = 1, FilePath = 2 }

	public enum EventLogType { Administrative = 0, Operational = 1, Analytical = 2, Debug = 3 }

	public class EventLogException : Exception
	{
		public EventLogException(string message) : base(message) { }
	}

	public class EventLogNotFoundException : EventLogException
	{
		public EventLogNotFoundException(string message) : base(message) { }
	}

	public class EventLogSession : IDisposable
	{
		internal readonly string Computer;

		public EventLogSession(string server) { Computer = server; }

		public void Dispose() { }

		internal static Machine Open(EventLogSession session)
		{
			Machine m = Machine.Find(session?.Computer) ?? throw new EventLogException("The RPC server is unavailable.");
			lock (m)
				if (m.Version.Major < 6)
					throw new EventLogException("There are no more endpoints available from the endpoint mapper.");
			return m;
		}

		internal static XElement Channel(Machine m, string name)
		{
			lock (m)
				return m.Root.Elements("Channel").FirstOrDefault(c => Machine.Is(c, "Name", name))
					?? throw new EventLogNotFoundException("The specified channel could not be found. Check channel configuration.");
		}
	}

	public class EventLogQuery
	{
		public EventLogQuery(string path, PathType pathType, string query)
		{
			Path = path;
			Query = query;
		}

		internal string Path { get; }
		internal string Query { get; }
		public bool ReverseDirection { get; set; }
		public EventLogSession Session { get; set; }
	}

	public class EventRecord : IDisposable
	{
		static readonly XNamespace events = "http://schemas.microsoft.com/win/2004/08/events/event";
		readonly EventLogEntry entry;

		internal EventRecord(EventLogEntry entry, string channel)
		{
			this.entry = entry;
			LogName = channel;
		}

		public long? RecordId => entry.Index;
		public int Id => entry.EventID;
		public DateTime? TimeCreated => entry.TimeGenerated;
		public string MachineName => entry.MachineName;
		public string ProviderName => entry.Source;
		public string LogName { get; }
		public byte? Level => (byte)(entry.EntryType == EventLogEntryType.Error ? 2 : entry.EntryType == EventLogEntryType.Warning ? 3 : entry.EntryType == EventLogEntryType.Information ? 4 : 0);
		public SecurityIdentifier UserId => null;

		public string FormatDescription() => entry.Message;

		public void Dispose() { }

		public string ToXml() => Xml(events).ToString(SaveOptions.DisableFormatting);

		XElement Xml(XNamespace ns) => new XElement(ns + "Event",
			new XElement(ns + "System",
				new XElement(ns + "Provider", new XAttribute("Name", ProviderName)),
				new XElement(ns + "EventID", Id),
				new XElement(ns + "Level", Level),
				new XElement(ns + "TimeCreated", new XAttribute("SystemTime", entry.TimeGenerated.ToUniversalTime().ToString("o"))),
				new XElement(ns + "EventRecordID", RecordId),
				new XElement(ns + "Channel", LogName),
				new XElement(ns + "Computer", MachineName)),
			new XElement(ns + "EventData", entry.ReplacementStrings.Select(s => new XElement(ns + "Data", s))));

		internal bool Matches(string xpath)
		{
			XElement e = Xml(XNamespace.None);
			e.Element("System").Element("TimeCreated").Add(new XAttribute("Age", (long)(DateTime.Now - entry.TimeGenerated).TotalMilliseconds));
			try
			{
				return (bool)new XDocument(e).XPathEvaluate("boolean(" + xpath.Replace("timediff(@SystemTime)", "@Age") + ")");
			}
			catch (XPathException)
			{
				throw new EventLogException("The specified query is invalid.");
			}
		}
	}

	public class EventLogRecord : EventRecord
	{
		internal EventLogRecord(EventLogEntry entry, string channel) : base(entry, channel)
		{
			TaskDisplayName = entry.CategoryNumber == 0 ? null : entry.Category;
		}

		public string TaskDisplayName { get; }
	}

	public class EventLogReader : IDisposable
	{
		readonly Queue<EventRecord> records;

		/// <summary>Runs the query: a QueryList of Query/Select elements (a Select without Path reads its Query's Path), or one XPath on the query's path.</summary>
		public EventLogReader(EventLogQuery eventQuery)
		{
			Machine m = EventLogSession.Open(eventQuery.Session);
			string query = eventQuery.Query ?? "*";
			IEnumerable<KeyValuePair<string, string>> selects = query.TrimStart().StartsWith("<")
				? XElement.Parse(query).Elements("Query").SelectMany(q => q.Elements("Select").Select(s => new KeyValuePair<string, string>((string)s.Attribute("Path") ?? (string)q.Attribute("Path"), s.Value)))
				: new[] { new KeyValuePair<string, string>(eventQuery.Path, query) };
			List<EventRecord> found = new List<EventRecord>();
			foreach (IGrouping<string, string> channel in selects.GroupBy(s => s.Key, s => s.Value, StringComparer.OrdinalIgnoreCase))
			{
				EventLogSession.Channel(m, channel.Key);
				string log = channel.Key.Replace('/', '-');
				if (EventLog.Exists(log))
					foreach (EventLogEntry entry in new EventLog(log).Entries)
					{
						EventLogRecord r = new EventLogRecord(entry, channel.Key);
						if (channel.Any(r.Matches))
							found.Add(r);
					}
			}
			IEnumerable<EventRecord> ordered = found.OrderBy(r => r.TimeCreated).ThenBy(r => r.RecordId);
			records = new Queue<EventRecord>(eventQuery.ReverseDirection ? ordered.Reverse() : ordered);
		}

		public EventRecord ReadEvent() => records.Count > 0 ? records.Dequeue() : null;

		public void Dispose() { }
	}

	public class EventLogConfiguration : IDisposable
	{
		readonly Machine machine;
		readonly XElement channel;

		public EventLogConfiguration(string logName, EventLogSession session)
		{
			machine = EventLogSession.Open(session);
			channel = EventLogSession.Channel(machine, logName);
			IsEnabled = (bool)channel.Attribute("Enabled");
			LogType = (EventLogType)Enum.Parse(typeof(EventLogType), (string)channel.Attribute("Type"));
		}

		public bool IsEnabled { get; set; }
		public EventLogType LogType { get; }

		public void SaveChanges()
		{
			lock (machine)
			{
				channel.SetAttributeValue("Enabled", IsEnabled);
				machine.Save();
			}
		}

		public void Dispose() { }
	}
}
