/*
 * Reads and writes settings held by WMI instances in the root\dalroto namespace of a named server,
 * and answers questions about that server through root\CIMV2. An instance binds one class path and
 * one scope in its constructor. GetConnectionString connects through that scope and reads
 * DBConnStr. SetConnectionString and SetPassword bind a ManagementClass from the stored path and
 * write a property on each instance. The static helpers build their own scope on each call:
 * license usage from TPSrvGlobal, an OS version mapping from Win32_OperatingSystem, and a filter
 * of Win32_Service against configured service names. Most failures are logged and reported as
 * null, false, a default value or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Wraps WMI access to one class in the root\dalroto namespace on a remote server. Static
	/// helpers query root\CIMV2 or other classes directly.
	/// </summary>
	public class WMIMethods
	{
		/// <summary>
		/// Namespace path with the class name set by the constructor; SetConnectionString and
		/// SetPassword build their ManagementClass from it.
		/// </summary>
		protected ManagementPath m_path = null;

		/// <summary>
		/// Replaced with a new ManagementClass on each SetConnectionString or SetPassword call.
		/// </summary>
		protected ManagementClass m_class = null;

		/// <summary>
		/// Scope carrying the TPServerName context; GetConnectionString connects and queries
		/// through it.
		/// </summary>
		protected ManagementScope m_scope = null;

		/// <summary>
		/// Result of the latest GetConnectionString query, kept on the instance after the call
		/// returns.
		/// </summary>
		protected ManagementObjectCollection m_retCollection = null;

		protected string m_server;

		/// <summary>
		/// Counts failures while reading query results in GetConnectionString; it is reset only in
		/// the constructor and read through GetWMITry.
		/// </summary>
		protected int m_tryWmi = 0;

		protected static uint VER_NT_WORKSTATION = 1u;

		/// <summary>
		/// Version prefixes that GetWindowsVersion matches with StartsWith against
		/// Win32_OperatingSystem.Version.
		/// </summary>
		protected static string VersionNR_WINDOWS_SERVER_2016 = "10.0";

		protected static string VersionNR_WINDOWS_SERVER_2012_R2 = "6.3";

		protected static string VersionNR_WINDOWS_SERVER_2012 = "6.2";

		protected static string VersionNR_WINDOWS_SERVER_2008_R2 = "6.1";

		protected static string VersionNR_WINDOWS_SERVER_2008 = "6.0";

		protected static string VersionNR_WINDOWS_SERVER_2003 = "5.2";

		protected static string VersionNR_WINDOWS_2000 = "5.0";

		/// <summary>
		/// Only builds path and scope objects; no connection is made until GetConnectionString
		/// calls Connect.
		/// </summary>
		public WMIMethods(string server, string className)
		{
			this.m_server = server;
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 44, "Entering WMIMethods::WMIMethods", new object[0]);
			ManagementNamedValueCollection managementNamedValueCollection = new ManagementNamedValueCollection();
			// The server name is also passed as the TPServerName context value alongside the
			// connection, in addition to being part of the path.
			managementNamedValueCollection.Add("TPServerName", server);
			ConnectionOptions connectionOptions = new ConnectionOptions();
			connectionOptions.Context = managementNamedValueCollection;
			this.m_path = new ManagementPath(string.Concat("\\\\", this.m_server, "\\root\\dalroto"));
			this.m_scope = new ManagementScope(this.m_path, connectionOptions);
			this.m_path.ClassName = className;
			this.m_tryWmi = 0;
		}

		/// <summary>
		/// Returns the DBConnStr of the queried instance with a semicolon appended, or null when
		/// connecting, building the query or reading results fails, or when no instance exists.
		/// Each step has its own try, so the log shows which step failed.
		/// </summary>
		public string GetConnectionString()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 65, "Entering WMIMethods::GetConnectionString", new object[0]);
			try
			{
				this.m_scope.Connect();
			}
			catch (Exception ex)
			{
				string message = string.Format("Fail to Connect" + "\"{0}\"", ex.Message);
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 74, "WMIMethods.cpp", 74, message);
				return null;
			}
			ObjectQuery objectQuery = null;
			try
			{
				// The query names TPTrackSvc directly, whatever class name the constructor
				// received.
				objectQuery = new ObjectQuery("SELECT * FROM TPTrackSvc");
			}
			catch (Exception ex2)
			{
				string message = $"ObjectQuery initialization Failed : \"{ex2.Message}\"";
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 86, "WMIMethods.cpp", 86, message);
				return null;
			}
			ManagementObjectSearcher managementObjectSearcher = null;
			try
			{
				managementObjectSearcher = new ManagementObjectSearcher(this.m_scope, objectQuery);
			}
			catch (Exception ex3)
			{
				string message = $"Building Query failed : \"{ex3.Message}\"";
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 98, "WMIMethods.cpp", 98, message);
				return null;
			}
			string connectionString = null;
			try
			{
				this.m_retCollection = managementObjectSearcher.Get();
				if (this.m_retCollection.Count == 0)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 109, "WMIMethods.cpp", 109, "Query returned 0 results");
					return null;
				}
				// If several instances come back, each one overwrites connectionString, so the
				// last one enumerated wins; for example, a DBConnStr of "Server=a" is returned as
				// "Server=a;".
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = this.m_retCollection.GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						connectionString = managementObject["DBConnStr"].ToString() + ";";
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 117, "Connection string obtained");
					}
				}
				return connectionString;
			}
			catch (Exception ex4)
			{
				// The first three failures increment m_tryWmi and return null without logging;
				// from the fourth failure on, the count stays at 3 and the error is logged.
				// Callers can read the count through GetWMITry.
				if (this.m_tryWmi < 3)
				{
					this.m_tryWmi++;
					return null;
				}
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 127, "WMIMethods.cpp", 127, "Error retrieving results. Exception: " + ex4.Message);
				return null;
			}
		}

		/// <summary>
		/// Writes value to DBConnStr on every instance of the bound class and commits each one with
		/// Put. Returns true even when the class has no instances. Returns false on any exception,
		/// which can happen after some instances have already been written.
		/// </summary>
		public bool SetConnectionString(string value)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 148, "Entering WMIMethods::SetConnectionString", new object[0]);
			try
			{
				EnumerationOptions enumerationOptions = new EnumerationOptions();
				enumerationOptions.EnumerateDeep = false;
				// Instance enumeration gives up after 90 seconds.
				TimeSpan timeout = new TimeSpan(0, 0, 90);
				enumerationOptions.Timeout = timeout;
				this.m_class = new ManagementClass(this.m_path);
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = this.m_class.GetInstances(enumerationOptions).GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						managementObject.SetPropertyValue("DBConnStr", value);
						managementObject.Put();
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 161, "WMIMethods.cpp", 161, "Connection string is set.");
					}
				}
			}
			catch (Exception ex)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 166, "WMIMethods.cpp", 166, "Error SetConnStr. Exception: " + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Follows the same pattern as SetConnectionString but writes DBPassword; returns false on
		/// any exception, possibly after some instances were already updated.
		/// </summary>
		public bool SetPassword(string value)
		{
			try
			{
				this.m_class = new ManagementClass(this.m_path);
				if (this.m_class == null)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 182, "Connection failed to " + this.m_server);
					return false;
				}
				EnumerationOptions enumerationOptions = new EnumerationOptions();
				enumerationOptions.EnumerateDeep = false;
				TimeSpan timeout = new TimeSpan(0, 0, 90);
				enumerationOptions.Timeout = timeout;
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = this.m_class.GetInstances(enumerationOptions).GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						managementObject.SetPropertyValue("DBPassword", value);
						managementObject.Put();
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 194, "Password is set");
					}
				}
			}
			catch (Exception ex)
			{
				string message = "Error SetPassword. Exception: " + ex.Message;
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 200, "WMIMethods.cpp", 200, message);
				return false;
			}
			return true;
		}

		public int GetWMITry()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 139, "Entering WMIMethods::GetWMITry", new object[0]);
			return this.m_tryWmi;
		}

		/// <summary>
		/// Returns the LCM string array of the TPSrvGlobal instance, or of the last one when there
		/// are several. Returns null when there are no instances, when the lookup throws, or when
		/// the summed counts are not positive.
		/// </summary>
		public static string[] GetLicenseUsage(string Server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 210, "Entering WMIMethods::GetLicenseUsage", new object[0]);
			// Unlike the instance path, the context here goes through ObjectGetOptions on the
			// class rather than through the scope's connection options.
			ManagementNamedValueCollection managementNamedValueCollection = new ManagementNamedValueCollection();
			managementNamedValueCollection.Add("TPServerName", Server);
			ObjectGetOptions options = new ObjectGetOptions(managementNamedValueCollection);
			string[] array = null;
			try
			{
				ManagementScope managementScope = new ManagementScope("\\\\" + Server + "\\root\\dalroto");
				ManagementPath managementPath = new ManagementPath("TPSrvGlobal");
				ManagementClass managementClass = new ManagementClass(managementScope, managementPath, options);
				EnumerationOptions enumerationOptions = new EnumerationOptions();
				enumerationOptions.EnumerateDeep = false;
				TimeSpan timeout = new TimeSpan(0, 0, 90);
				enumerationOptions.Timeout = timeout;
				ManagementObjectCollection instances = managementClass.GetInstances(enumerationOptions);
				if (instances.Count == 0)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMIMethods.cpp", 232, "No license instance has been found.");
					return null;
				}
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = instances.GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						// The property value is cast straight to string[].
						array = (string[])managementObject.GetPropertyValue("LCM");
					}
				}
			}
			catch (Exception ex)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 243, "Fail to get license usage: " + ex.Message);
				return null;
			}
			// Entries at even indices are parsed as integers and summed, and odd entries are
			// skipped. For {"2","x","3","y"} the sum is 5, so the array is returned; for {"0","x"}
			// the sum is 0, so null is returned.
			string arg = "";
			int num = 0;
			bool flag = true;
			int value = 0;
			while (value < array.Length)
			{
				arg = array[value];
				if (flag)
				{
					num = int.Parse(arg) + num;
				}
				flag = !flag;
				value++;
			}
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 260, $"overall licence sum: {num}");
			if (num <= 0)
			{
				return null;
			}
			return array;
		}

		/// <summary>
		/// Maps the first Win32_OperatingSystem instance whose Version starts with a known prefix
		/// to a WindowsVersion value. Returns WindowsServer2008R2 when no prefix matches or the
		/// query throws.
		/// </summary>
		public static WindowsVersion GetWindowsVersion(string server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 293, "Entering WMISpoolerFlags::GetWindowsVersion", new object[0]);
			ManagementScope scope = new ManagementScope("\\\\" + server + "\\root\\CIMV2");
			ManagementPath path = new ManagementPath("Win32_OperatingSystem");
			ManagementClass managementClass = new ManagementClass(scope, path, null);
			EnumerationOptions enumerationOptions = new EnumerationOptions();
			enumerationOptions.EnumerateDeep = false;
			TimeSpan timeout = new TimeSpan(0, 0, 90);
			enumerationOptions.Timeout = timeout;
			try
			{
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementClass.GetInstances(enumerationOptions).GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 308, "Checking Windows version");
						string version = managementObject.GetPropertyValue("Version").ToString();
						uint productType = uint.Parse(managementObject.GetPropertyValue("ProductType").ToString());
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 314, "Windows version string: {0}, ProductType: {1}", new object[2]
						{
							version,
							productType
						});
						// No prefix tested here starts another, so the order of the checks does
						// not change the result. For example, "6.3.9600" fails the 6.0, 6.1, 6.2
						// and 5.2 tests and then matches 6.3.
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2008))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 323, "Windows Server 2008 found");
							return WindowsVersion.WindowsServer2008;
						}
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2008_R2))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 329, "Windows Server 2008 R2 found");
							return WindowsVersion.WindowsServer2008R2;
						}
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2012))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 335, "Windows Server 2012 found");
							return WindowsVersion.WindowsServer2012;
						}
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2003))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 341, "Windows Server 2003/2003R2 found");
							return WindowsVersion.WindowsServer2003;
						}
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2012_R2))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 347, "Windows Server 2012 R2 found");
							return WindowsVersion.WindowsServer2012R2;
						}
						if (version.StartsWith(VersionNR_WINDOWS_SERVER_2016))
						{
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 353, "Windows Server 2016 found");
							return WindowsVersion.WindowsServer2016;
						}
					}
				}
			}
			catch (Exception ex)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 361, "OS version could not be obtained. Message: " + ex.Message);
			}
			// This fallback is also the result for an unknown version string and for any exception
			// caught above.
			return WindowsVersion.WindowsServer2008R2;
		}

		/// <summary>
		/// Compares the underlying enum values, so the answer depends on the order of
		/// WindowsVersion's members. Because GetWindowsVersion falls back to WindowsServer2008R2, a
		/// failed lookup counts as 2008 R2 and yields true.
		/// </summary>
		public static bool IsServer2008R2OrAbove(string server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 272, "Entering WMISpoolerFlags::IsServer2008R2", new object[0]);
			WindowsVersion windowsVersion = WMIMethods.GetWindowsVersion(server);
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIMethods.cpp", 275, "Windows version is: {0}", new object[1]
			{
				Convert.ToString((int)windowsVersion)
			});
			return windowsVersion >= WindowsVersion.WindowsServer2008R2;
		}

		/// <summary>
		/// True only when the Version starts with the 5.2 prefix; a failed lookup yields
		/// WindowsServer2008R2 instead, so the result is false.
		/// </summary>
		public static bool IsServerPre2008(string server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 284, "Entering WMISpoolerFlags::IsServerPre2008", new object[0]);
			return WMIMethods.GetWindowsVersion(server) == WindowsVersion.WindowsServer2003;
		}

		/// <summary>
		/// Returns the Win32_Service objects whose Name matches any entry in ConfigData's services
		/// list, ignoring case. On failure the list is emptied, the error is logged and a message
		/// box is shown, so callers get an empty list rather than null.
		/// </summary>
		public static ArrayList GetServices(string server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIMethods.cpp", 373, "Entering WMISpoolerFlags::GetServices", new object[0]);
			ArrayList services = new ArrayList();
			services.Clear();
			try
			{
				ManagementScope scope = new ManagementScope("\\\\" + server + "\\root\\CIMV2");
				ManagementPath path = new ManagementPath("Win32_Service");
				ManagementClass managementClass = new ManagementClass(scope, path, null);
				EnumerationOptions enumerationOptions = new EnumerationOptions();
				enumerationOptions.EnumerateDeep = false;
				TimeSpan timeout = new TimeSpan(0, 0, 90);
				enumerationOptions.Timeout = timeout;
				string serviceName = "";
				// The configuration is loaded once per call, before the enumeration starts.
				ConfigData configData = ConfigData.Load();
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementClass.GetInstances(enumerationOptions).GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						serviceName = managementObject.GetPropertyValue("Name").ToString();
						bool found = false;
						// The inner loop does not stop at a match; found only records whether any
						// entry matched.
						using (List<string>.Enumerator enumerator = configData.services.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								if (0 == string.Compare(serviceName, enumerator.Current, true))
								{
									found = true;
								}
							}
						}
						if (found)
						{
							// The whole ManagementObject is stored, so callers read service
							// properties from it.
							services.Add(managementObject);
						}
					}
				}
			}
			catch (Exception ex)
			{
				services.Clear();
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIMethods.cpp", 433, "Get services failed: " + ex.Message);
				// Shows the error in a modal dialog parented to TopMostForm.get(), with localized
				// text followed by the exception message.
				MessageBox.Show(TopMostForm.get(), LocalizedResources.GetString("MESSAGE_GetServicesError") + ex.Message, LocalizedResources.GetString("TITLE_ROOTNODE"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return services;
		}
	}
}
