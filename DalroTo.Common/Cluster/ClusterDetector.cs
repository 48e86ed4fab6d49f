/*
 * Decides how a remote host relates to a Windows cluster by comparing resolved IP addresses.
 * ProcessCheck first resolves the host, then reads the cluster configuration with the given
 * credentials, then checks whether the DNS host name reported over WMI resolves to an address of
 * the host. If it does not, it checks each print spooler resource's network name the same way. One
 * ClusterDetector runs one check at a time: LockObject claims the instance, every exit after that
 * calls UnlockObject, and Cancel sets a flag that is polled between steps.
 */
using System;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using DalroTo.Common.Logging;
using static DalroTo.Common.Cluster.ClusterConfiguration;


namespace DalroTo.Common.Cluster
{
	/// <summary>
	/// Filled in step by step, so on an early return the flags for later steps keep their false
	/// defaults.
	/// </summary>
	public class ClusterDetectionResult
	{
		public bool wasHostFound;
		public string[] ipAddresses;
		public bool isPartOfaCluster;
		public bool isClusterNode;
		public bool isSpoolerResource;
		public string strSpoolerResourceNetworkName;
		public bool wasCredentialError;

		public ClusterDetectionResult()
		{
			this.wasHostFound = false;
			this.ipAddresses = null;
			this.isPartOfaCluster = false;
			this.isClusterNode = false;
			this.isSpoolerResource = false;
			this.strSpoolerResourceNetworkName = string.Empty;
			this.wasCredentialError = false;
		}
	}

	/// <summary>
	/// isCheckRunning and wasCanceled are read and written only inside a Lock on this instance,
	/// except the write in Cancel.
	/// </summary>
	public class ClusterDetector
	{
		protected bool wasCanceled;
		protected bool isCheckRunning;

		public ClusterDetector()
		{
			this.wasCanceled = false;
			this.isCheckRunning = false;
		}

		/// <summary>
		/// Returns null for a null or empty host, when a check is already running on this instance,
		/// or when canceled. A partial result comes back when resolving or reading the
		/// configuration fails. A cancel seen after a failed step still yields null rather than the
		/// partial result.
		/// </summary>
		public ClusterDetectionResult ProcessCheck(string strRemoteHost, string strUser, string strPassword)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 46, "{0}", "Entering ClusterDetector::ProcessCheck");
			if (string.IsNullOrEmpty(strRemoteHost))
			{
				return null;
			}

			// Also clears any earlier cancel, so a Cancel made before this call has no effect on
			// it.
			if (!this.LockObject())
			{
				return null;
			}

			IpHandler handler = new IpHandler();
			ClusterConfiguration config = new ClusterConfiguration();

			ClusterDetectionResult check = new ClusterDetectionResult();
			if (!handler.Resolve(strRemoteHost))
			{
				if (this.WasCanceled())
				{
					this.UnlockObject();
					return null;
				}

				this.UnlockObject();
				return check;
			}
			else
			{
				check.wasHostFound = true;
				check.ipAddresses = handler.IPs;
			}

			if (!config.Read(strRemoteHost, strUser, strPassword))
			{
				// Only an access-denied error is reported to the caller; other read errors leave
				// every flag after wasHostFound false.
				check.wasCredentialError = config.LastError == ErrorType.ErrorAccessDenied;
				if (this.WasCanceled())
				{
					this.UnlockObject();
					return null;
				}

				this.UnlockObject();
				return check;
			}

			if (this.WasCanceled())
			{
				this.UnlockObject();
				return null;
			}

			check.isPartOfaCluster = true;

			DnsComputerName dns = new DnsComputerName(strRemoteHost, strUser, strPassword);
			// An empty name, which is also what any WMI failure gives, skips the node test and
			// goes straight to the spooler resources.
			if (dns.DNSHostName.Length > 0)
			{
				IpHandler dnsHandler = new IpHandler();
				// The host counts as a node when its own DNS name shares at least one address with
				// the name that was asked for.
				if (dnsHandler.Resolve(dns.DNSHostName) && handler.CompareIps(dnsHandler.IPs))
				{
					check.isClusterNode = true;
					if (this.WasCanceled())
					{
						this.UnlockObject();
						return null;
					}
					else
					{
						this.UnlockObject();
						return check;
					}
				}
			}

			string[] arrSpooler = config.PrintSpooler;
			if (arrSpooler == null)
			{
				this.UnlockObject();
				return check;
			}

			for (int i = 0; i < arrSpooler.Length; i++)
			{
				string strSpooler = arrSpooler[i];
				IpHandler resHandler = new IpHandler();
				string strNetworkName;
				try
				{
					strNetworkName = config.GetNetworkName(strSpooler);
				}
				catch (Exception)
				{
					// The dependencies are read from the cluster only here; the check is released
					// before the error goes on to the caller.
					this.UnlockObject();
					throw;
				}
				// The first spooler resource whose network name resolves to an address shared with
				// the host ends the loop and is reported.
				if ((!string.IsNullOrEmpty(strNetworkName) && resHandler.Resolve(strNetworkName)) && handler.CompareIps(resHandler.IPs))
				{
					check.strSpoolerResourceNetworkName = strNetworkName;
					check.isSpoolerResource = true;

					this.UnlockObject();
					return check;
				}
				if (this.WasCanceled())
				{
					this.UnlockObject();
					return null;
				}
			}

			this.UnlockObject();
			return check;
		}

		public ClusterDetectionResult ProcessCheck(string strRemoteHost)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 37, "{0}", "Entering ClusterDetector::ProcessCheck");
			return this.ProcessCheck(strRemoteHost, null, null);
		}

		/// <summary>
		/// The empty using block waits until no other holder has the lock before the flag is set.
		/// UnlockObject clears the flag, so a cancel only counts while a check is running.
		/// </summary>
		public void Cancel()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 138, "{0}", "Entering ClusterDetector::Cancel");
			using (Lock l = new Lock(this)) { }
			this.wasCanceled = true;
		}

		/// <summary>
		/// Returns false if another check already owns this instance.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool LockObject()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 149, "{0}", "Entering ClusterDetector::LockObject");
			using (Lock l = new Lock(this))
			{
				if (this.isCheckRunning)
				{
					return false;
				}

				this.isCheckRunning = true;
				this.wasCanceled = false;
			}

			return true;
		}

		/// <summary>
		/// Clears the running and canceled flags together, leaving the instance ready for the next
		/// ProcessCheck.
		/// </summary>
		protected void UnlockObject()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 166, "{0}", "Entering ClusterDetector::UnlockObject");
			using (Lock l = new Lock(this))
			{
				this.isCheckRunning = false;
				this.wasCanceled = false;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool WasCanceled()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterDetector.cpp", 178, "{0}", "Entering ClusterDetector::WasCanceled");
			using (Lock l = new Lock(this))
			{
				return this.wasCanceled;
			}
		}
	}

	internal class IpHandler
	{
		protected string[] ips;

		public string[] IPs
		{
			get { return ips; }
		}

		public IpHandler()
		{
			this.ips = null;
		}

		/// <summary>
		/// IPs is left null on any failure, including exceptions from Dns.GetHostAddresses and an
		/// empty answer. Otherwise it holds the addresses as strings in resolver order.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Resolve(string strHost)
		{
			try
			{
				this.ips = null;
				IPAddress[] addresses = Dns.GetHostAddresses(strHost);
				if (addresses == null || addresses.Length == 0)
				{
					addresses = null;
					return false;
				}

				int count = addresses.Length;
				int i = 0;
				this.ips = new string[count];
				foreach (IPAddress a in addresses)
				{
					this.ips[i] = a.ToString();
					i++;
				}
				return true;
			}
			catch (Exception)
			{
				this.ips = null;
			}

			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool CompareIps(string[] ipCompare)
		{
			if (this.ips != null && ipCompare != null)
			{
				for (int c = 0; c < ipCompare.Length; c++)
				{
					for (int k = 0; k < this.ips.Length; k++)
					{
						if (string.Compare(ipCompare[c], this.ips[k], true) == 0)
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Reads the DNSHostName property of the remote Win32_ComputerSystem instance over WMI. The
	/// result is fixed at construction.
	/// </summary>
	public class DnsComputerName
	{
		protected const string WQL_QUERY_INFO = "Select * from Win32_ComputerSystem";
		protected const string PROP_DNSNAME = "DNSHostName";

		protected string strName;

		public DnsComputerName(string strHost, string strUser, string strPassword)
		{
			strName = string.Empty;
			try
			{
				ManagementPath path = new ManagementPath();
				ConnectionOptions options = new ConnectionOptions();
				// Packet privacy encrypts the WMI traffic, which matters when a password is sent.
				options.Authentication = AuthenticationLevel.PacketPrivacy;
				// The same user as for the cluster configuration, when the caller gave one.
				if (!string.IsNullOrEmpty(strUser))
				{
					options.Username = strUser;
					options.Password = strPassword;
				}

				path.Server = strHost;
				path.NamespacePath = "root\\cimv2";

				ManagementScope scope = new ManagementScope(path, options);
				scope.Connect();

				using (ManagementObjectSearcher s = new ManagementObjectSearcher(scope, new ObjectQuery(WQL_QUERY_INFO)))
				{
					using (ManagementObjectCollection o = s.Get())
					{
						using (ManagementObjectCollection.ManagementObjectEnumerator em = o.GetEnumerator())
						{
							// Only the first returned instance is used; with no instance the name
							// stays empty.
							if (em.MoveNext())
							{
								ManagementObject computerSystem = (ManagementObject)em.Current;
								this.strName = (string)computerSystem.GetPropertyValue(PROP_DNSNAME);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Connection, credential and query errors all end in an empty name instead of an
				// exception.
				strName = string.Empty;
			}
		}

		public string DNSHostName
		{
			get { return this.strName; }
		}

	}
}
