// Stands in for the Windows print servers themselves (this machine, PRINTSRV1, PRINTSRV2): the state their WMI
// providers, service control manager and event log configuration read and write (Management.cs,
// ServiceController.cs, Eventing.cs are the client side).
// One XML file per machine in the folder the environment variable DALROTO_SERVER_STATE names (read on first use;
// unset: <temp>/DalroToServerState), copied on first use of a machine from the embedded seed/<name>.xml; every
// write is saved at once. Deleting the folder resets all machines. Local names (".", "localhost", this machine's
// name, any case) are the machine "localhost"; a name without a seed file is a host that does not answer (null).
// File format:
//   <Class Namespace="root\x" Name="C" Types="P=Boolean Q=UInt32 R=String[]"> <Instance P=".." Q=".." R="a|b" /> </Class>
//     a WMI class and its instances. Types declares the class's properties: name=System type, or a bare name for a
//     String; any other attribute is a String property too. Array items are split at '|'.
//     The Win32_Service instances are also the service table: State ("Running", "Start Pending", ...), StartMode,
//     DependsOn (service names split at '|'), PendingUntil (UTC ticks when a pending state settles).
//   <Registry Key="HKLM\sub\key" Name="value" Type="DWORD|SZ" Value=".." />   StdRegProv's registry (Name-less: a key)
//   <Channel Name="Microsoft-Windows-PrintService/Admin" Type="Administrative" Enabled="true" />   event log channels
//   <Printer Name="Floor1" />   the machine's printers, for the winspool stand-in (stubs/win32/winspool.c)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WindowsServer
{
	internal class Machine
	{
		static readonly Dictionary<string, Machine> machines = new Dictionary<string, Machine>(StringComparer.OrdinalIgnoreCase);
		static string folder;
		readonly XDocument doc;
		readonly string file;

		Machine(string name, Stream seed)
		{
			file = Path.Combine(folder, name + ".xml");
			if (File.Exists(file))
			{
				doc = XDocument.Load(file);
				return;
			}
			doc = XDocument.Parse(new StreamReader(seed).ReadToEnd().Replace("%COMPUTERNAME%", Environment.MachineName));
			Save();
		}

		public static Machine Find(string name)
		{
			if (string.IsNullOrEmpty(name) || name == "." || string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				name = "localhost";
			else
				name = name.ToUpperInvariant();
			lock (machines)
			{
				if (machines.TryGetValue(name, out Machine m))
					return m;
				Stream seed = typeof(Machine).Assembly.GetManifestResourceStream("seed." + name + ".xml");
				if (seed == null)
					return null;
				if (folder == null)
				{
					folder = Environment.GetEnvironmentVariable("DALROTO_SERVER_STATE") ?? Path.Combine(Path.GetTempPath(), "DalroToServerState");
					Directory.CreateDirectory(folder);
					// Event records live in Mono's local EventLog store (see Eventing.cs); by default in this folder too.
					if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
						Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(folder, "eventlog"));
				}
				return machines[name] = new Machine(name, seed);
			}
		}

		public XElement Root => doc.Root;

		public void Save() => doc.Save(file);

		public static bool Is(XElement e, string attribute, string value) => string.Equals((string)e.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase);

		public bool HasNamespace(string ns) => Root.Elements("Class").Any(c => Is(c, "Namespace", ns));

		public XElement Class(string ns, string name) => Root.Elements("Class").FirstOrDefault(c => Is(c, "Namespace", ns) && Is(c, "Name", name));

		public Version Version => new Version((string)Class(@"root\cimv2", "Win32_OperatingSystem").Element("Instance").Attribute("Version"));

		public IEnumerable<XElement> Services() => Class(@"root\cimv2", "Win32_Service").Elements("Instance");

		public XElement Service(string name) => Services().FirstOrDefault(s => Is(s, "Name", name)) ?? Services().FirstOrDefault(s => Is(s, "DisplayName", name));

		/// <summary>Ends a pending state whose time is up and returns the service's state.</summary>
		public string Settle(XElement service)
		{
			long? until = (long?)service.Attribute("PendingUntil");
			string state = (string)service.Attribute("State");
			if (until != null && DateTime.UtcNow.Ticks >= until)
			{
				state = state.StartsWith("Stop") ? "Stopped" : state.StartsWith("Pause") ? "Paused" : "Running";
				service.SetAttributeValue("State", state);
				service.SetAttributeValue("PendingUntil", null);
				Save();
			}
			return state;
		}

		/// <summary>Puts a service into a pending state ("Start Pending" ...) that settles after a second.</summary>
		public void Begin(XElement service, string pending)
		{
			service.SetAttributeValue("State", pending);
			service.SetAttributeValue("PendingUntil", DateTime.UtcNow.AddSeconds(1).Ticks);
			Save();
		}
	}
}
