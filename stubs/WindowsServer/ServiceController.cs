// Stands in for System.ServiceProcess.ServiceController, the service control manager of the stand-in servers
// (Machine.cs). The services are the machine's Win32_Service instances, so WMI and ServiceController share one
// table. Start, Stop and Continue pass through the pending state ("Start Pending" ...) for a second; a start also
// starts the stopped services it depends on; a stop first stops the running services that depend on it (as .NET's
// Stop does). Status is read once and kept until Refresh, as on Windows.
// Refusals are thrown as Windows does: InvalidOperationException with the SCM's Win32Exception inside (disabled
// 1058, already running 1056, running dependents 1051, not started 1062, cannot accept the control 1061, dependency
// failed 1068, unknown service 1060); a host that does not answer: "Cannot open Service Control Manager" with 1722.
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using WindowsServer;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

	public class ServiceController
	{
		readonly string name;
		readonly string machineName;
		ServiceControllerStatus? status;

		public ServiceController(string name) : this(name, ".") { }

		public ServiceController(string name, string machineName)
		{
			this.name = name;
			this.machineName = machineName;
		}

		public static ServiceController[] GetServices(string machineName)
		{
			Machine m = Open(machineName);
			lock (m)
				return m.Services().Select(s => new ServiceController((string)s.Attribute("Name"), machineName)).ToArray();
		}

		static Machine Open(string machineName) => Machine.Find(machineName) ?? throw new InvalidOperationException(
			"Cannot open Service Control Manager on computer '" + machineName + "'. This operation might require other privileges.", new Win32Exception(1722, "The RPC server is unavailable"));

		T Do<T>(Func<Machine, XElement, T> action)
		{
			Machine m = Open(machineName);
			lock (m)
			{
				XElement s = m.Service(name) ?? throw new InvalidOperationException("Service " + name + " was not found on computer '" + machineName + "'.",
					new Win32Exception(1060, "The specified service does not exist as an installed service"));
				return action(m, s);
			}
		}

		Exception Refused(string action, int code, string text) => new InvalidOperationException(string.Format(action, name, machineName), new Win32Exception(code, text));

		public string ServiceName => Do((m, s) => (string)s.Attribute("Name"));

		public string DisplayName => Do((m, s) => (string)s.Attribute("DisplayName"));

		public ServiceControllerStatus Status => (status ?? (status = Do((m, s) => (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), m.Settle(s).Replace(" ", ""))))).Value;

		public bool CanStop => Status == ServiceControllerStatus.Running || Status == ServiceControllerStatus.Paused;

		/// <summary>The services that depend directly on this one.</summary>
		public ServiceController[] DependentServices => Do((m, s) => m.Services()
			.Where(d => ((string)d.Attribute("DependsOn") ?? "").Split('|').Contains((string)s.Attribute("Name"), StringComparer.OrdinalIgnoreCase))
			.Select(d => new ServiceController((string)d.Attribute("Name"), machineName)).ToArray());

		public void Refresh() => status = null;

		public void Close() { }

		public void Start() => Do((m, s) => Start(m, s));

		bool Start(Machine m, XElement s)
		{
			const string action = "Cannot start service {0} on computer '{1}'.";
			if (m.Settle(s) != "Stopped")
				throw Refused(action, 1056, "An instance of the service is already running");
			if (Machine.Is(s, "StartMode", "Disabled"))
				throw Refused(action, 1058, "The service cannot be started, either because it is disabled or because it has no enabled devices associated with it");
			foreach (string dependency in ((string)s.Attribute("DependsOn") ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				XElement d = m.Service(dependency);
				if (d == null || Machine.Is(d, "StartMode", "Disabled"))
					throw Refused(action, 1068, "The dependency service or group failed to start");
				if (m.Settle(d) == "Stopped")
					Start(m, d);
			}
			m.Begin(s, "Start Pending");
			return true;
		}

		/// <summary>As .NET's Stop: the running dependents are stopped first, each waited for up to 30 s.</summary>
		public void Stop()
		{
			foreach (ServiceController d in DependentServices.Where(d => d.Status != ServiceControllerStatus.Stopped))
			{
				d.Stop();
				for (int i = 0; i < 300 && d.Status != ServiceControllerStatus.Stopped; i++, d.Refresh())
					Threading.Thread.Sleep(100);
			}
			StopThis();
		}

		void StopThis() => Do((m, s) =>
		{
			const string action = "Cannot stop {0} service on computer '{1}'.";
			string state = m.Settle(s);
			if (state == "Stopped")
				throw Refused(action, 1062, "The service has not been started");
			if (state.EndsWith("Pending"))
				throw Refused(action, 1061, "The service cannot accept control messages at this time");
			if (DependentServices.Any(d => d.Status != ServiceControllerStatus.Stopped))
				throw Refused(action, 1051, "A stop control has been sent to a service that other running services are dependent on");
			m.Begin(s, "Stop Pending");
			return true;
		});

		public void Continue() => Do((m, s) =>
		{
			if (m.Settle(s) != "Paused")
				throw Refused("Cannot resume {0} service on computer '{1}'.", 1061, "The service cannot accept control messages at this time");
			m.Begin(s, "Continue Pending");
			return true;
		});
	}
}
