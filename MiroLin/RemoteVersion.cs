using System;
using System.Management;
using System.Reflection;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// The product on a server as this snap-in sees it (TPSrvGlobal): whether it answers, its
	/// version against the snap-in's, and its licence. A ProductType whose low five bits are 16
	/// has no premium licence.
	/// </summary>
	public class RemoteVersion
	{
		private bool m_reachable = false;
		// no premium licence until the server says otherwise
		private uint m_productType = 16;
		private Version m_version = new Version(0, 0, 0, 0);

		public RemoteVersion(string server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "RemoteVersionCheck.cpp", 160, "DalroTo::DotPrint::MiroLin::RemoteVersion::RemoteVersion", new object[0]);
			try
			{
				ManagementScope scope = new ManagementScope(@"\\" + server + @"\root\dalroto");
				scope.Connect();
				foreach (ManagementObject global in new ManagementClass(scope, new ManagementPath("TPSrvGlobal"), null).GetInstances())
				{
					m_productType = Convert.ToUInt32(global["ProductType"]);
					m_version = new Version(Convert.ToString(global["ProductVersion"]));
				}
				m_reachable = true;
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "RemoteVersionCheck.cpp", 175, "Could not read the product version of {0}: {1}", server, e.Message);
			}
		}

		public bool IsReachable()
		{
			return m_reachable;
		}

		/// <summary>
		/// The server's product has the major version of this snap-in.
		/// </summary>
		public bool IsVersionCompatible()
		{
			return m_version.Major == Assembly.GetExecutingAssembly().GetName().Version.Major;
		}

		public bool HasPremiumLicense()
		{
			return m_reachable && (m_productType & 31) != 16;
		}

		public bool IsTrackingAllowed()
		{
			return HasPremiumLicense();
		}

		/// <summary>
		/// The version one byte a part: 9.4.0.0 is 0x09040000.
		/// </summary>
		public int PackedVersion
		{
			get { return m_version.Major << 24 | m_version.Minor << 16 | Math.Max(m_version.Build, 0) << 8 | Math.Max(m_version.Revision, 0); }
		}
	}
}
