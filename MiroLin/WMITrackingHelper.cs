/*
 * Reads and writes a print-tracking service's state on a given server through WMI, and reduces it
 * to status codes and localized text for callers. GetTrackingInfo is the main read path: it checks
 * that the tracking Windows service is running, asks GetClusterSettings whether tracking applies
 * to this host, reads the status through GetTrackingStatus, and for an enabled state extracts
 * server and database from the connection string. SetTrackingStatus writes the raw value back
 * after mapping display codes to stored ones. Every WMI call targets the server's root\dalroto or
 * root\CIMV2 namespace and passes the server name in a TPServerName context value.
 */
using System;
using System.Text;
using System.Management;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using DalroTo.Common.Cluster;


namespace DalroTo.DotPrint.MiroLin
{
	public class WMITrackingHelper
    {
		/// <summary>
		/// Returns five slots: [0] localized status text, [1] SQL server, [2] database, [3] numeric
		/// status code as text, [4] connection string. Code 3 (not available) is produced only
		/// here; slots left unfilled stay null.
		/// </summary>
		public static String[] GetTrackingInfo(String server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 88, "Entering WMITrackingHelper::GetTrackingInfo");
			String[] res = new String[5];

			if (!IsTrackingInstalledAndRunning(server))
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMITrackingHelper.cpp", 97, "the tracking service is not installed and running");
				res[0] = LocalizedResources.GetString("STRING_notavailable");
				res[3] = 3.ToString(); //not available
				return res;
			}


			if (!GetClusterSettings(server, out bool trackingStatusAvailable, out bool trackingSettingsAvailable, out bool hostIsAvail))
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMITrackingHelper.cpp", 108, "the host name could not be found or an credential error occurred");
				res[0] = LocalizedResources.GetString("STRING_notavailable");
				res[3] = 3.ToString(); //not available
				return res;
			}

			// Both flags false means a cluster that is neither a node nor has a spooler resource
			// (see GetClusterSettings), so there is nothing to report.
			if (!trackingStatusAvailable && !trackingSettingsAvailable)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMITrackingHelper.cpp", 116, "we are on an cluster but without spooler resource");
				res[0] = LocalizedResources.GetString("STRING_notavailable");
				res[3] = 3.ToString(); //not available
				return res;
			}


			// Passing false asks for the interpreted code (0 to 6, minus 3) instead of the raw
			// stored value.
			int trackStatus = GetTrackingStatus(server, false);
			res[3] = trackStatus.ToString();

			if (2 == trackStatus) //on
			{
				res[0] = LocalizedResources.GetString("STRING_on");
			}
			else if (1 == trackStatus) //off
			{
				res[0] = LocalizedResources.GetString("STRING_off");
			}
			else if (5 == trackStatus) //on not licensed
			{
				res[0] = LocalizedResources.GetString("STRING_TrackingON_noLicenses");
			}
			else
			{
				// Codes 0, 4 and anything unrecognised return early, so no connection string is
				// read for them. An unrecognised code is also rewritten to 0 in slot 3.
				if (6 == trackStatus) //off not licensed
				{
					res[0] = LocalizedResources.GetString("STRING_off");
				}
				else
				{
					if (0 == trackStatus) //error
					{
						res[0] = LocalizedResources.GetString("STRING_Error");
						return res;
					}
					else
					{
						if (4 == trackStatus) //unknown
						{
							res[0] = LocalizedResources.GetString("STRING_unknown");
							return res;
						}
						else
						{
							res[0] = LocalizedResources.GetString("STRING_Error");
							res[3] = 0.ToString();
							return res;

						}
					}
				}
			}


			String connStr = GetTrackingConnectionString(server);
			res[4] = connStr;
			// Only code 2 parses server and database. Code 5 (on, unlicensed) still stores the
			// connection string in slot 4 but leaves slots 1 and 2 null.
			if (2 == trackStatus)
			{
				if (String.IsNullOrEmpty(connStr))
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMITrackingHelper.cpp", 179, "No tracking connection string is available.");
				}
				else
				{
					string[] tmpS = ParseServerAndDatabase(connStr);
					res[1] = tmpS[0];
					res[2] = tmpS[1];
				}
			}

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 190, "GetTrackingInfo has been red successfully.");
			return res;
        }

		/// <summary>
		/// Returns null when nothing could be read or an exception occurs. The loop ends on the
		/// first non-null result, once GetWMITry reports 3, or after three tries.
		/// </summary>
		public static String GetTrackingConnectionString(String server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 31, "Entering WMITrackingHelper::GetTrackingConnectionString");
			String res = null;
			try
			{
				WMITracking wmi = new WMITracking(server);
				for (int tries = 0; res == null && wmi.GetWMITry() < 3 && tries < 3; tries++)
				{
					res = wmi.GetConnectionString();
				}
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 43, "The tracking connection string is read");
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 47, "Tracking connection information could not be obtained. Message: " + e.Message);
				return null;
			}
			return res;
		}
		/// <summary>
		/// Accepts either display codes or raw stored values unless forceWrite is set, in which
		/// case status is written unchanged. Mapping: 2 and 5 store 2, 0, 1 and 6 store 0; any
		/// other code returns false without contacting WMI.
		/// </summary>
		public static Boolean SetTrackingStatus(String server, int status, Boolean forceWrite)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 281, "Entering WMITrackingHelper::SetTrackingStatus");
			if (!forceWrite)
			{
				switch (status)
				{
					case 2: //on
					case 0: //off
						break;
					case 5: //on not licensed
					{
						status = 2;
						break;
					}
					case 1: //off
					case 6: //off not licensed
					{
						status = 0;
						break;
					}
					default:
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 299, "Tracking status is not valid and cannot be set.");
						return false;
				}
			}
			try
			{
				// The same context carrying TPServerName is attached to the scope, class,
				// enumeration and put options, so every WMI call made here carries it.
				ManagementNamedValueCollection context = new ManagementNamedValueCollection();
				context.Add("TPServerName", server);
				ObjectGetOptions options = new ObjectGetOptions();
				options.Context = context;
				EnumerationOptions eopt = new EnumerationOptions();
				eopt.Context = context;
				eopt.Timeout = new System.TimeSpan(0, 0, 90);
				PutOptions popt = new PutOptions();
				popt.Context = context;
				popt.Timeout = new System.TimeSpan(0, 0, 90);
				ManagementScope scope = new ManagementScope(@"\\" + server + @"\root\dalroto");
				scope.Options.Context = context;
				ManagementPath path = new ManagementPath("TPSrvGlobal");
				ManagementClass mc = new ManagementClass(scope, path, options);
				mc.Options.Context = context;

				// If the cluster settings are read but tracking status is not available (a cluster
				// with no spooler resource), nothing is written and the method still returns true.
				if (GetClusterSettings(server, out bool trackingStatusAvailable, out bool trackingSettingsAvailable, out bool hostIsAvail))
				{
					if (trackingStatusAvailable)
					{
						// Every TPSrvGlobal instance is updated; UseBillingSet is set to true
						// alongside UseBilling before each Put.
						foreach (ManagementObject mobjreg in mc.GetInstances(eopt))
						{
							mobjreg.SetPropertyValue("UseBillingSet", true);
							mobjreg.SetPropertyValue("UseBilling", status);
							mobjreg.Put(popt);
							DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 348, "Tracking status is set. Computer name: " + server);
						}
					}
				}
				else
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 336, "Cluster setting could not be obtained.");
					return false;
				}

			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 354, "Tracking status could not be written. Message: " + e.Message);
				return false;
			}
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 358, String.Format("The tracking status has been sent. Value {0}", status));
			return true;
		}

		/// <summary>
		/// With interpretation_off set, returns the raw UseBilling value. Otherwise combines it
		/// with the ProductType licence bits into 1 off, 2 on, 4 unknown, 5 on unlicensed, 6 off
		/// unlicensed, or 0. Any exception during the read returns 0.
		/// </summary>
		public static int GetTrackingStatus(String Server, Boolean interpretation_off)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 367, "Entering TrackingUserControl::GetTrackingStatus");

			// If no TPSrvGlobal instance exists, both stay 0; 0 & 31 is not 16, so the interpreted
			// result is 1 (off).
			int value = 0;
			int licensed = 0;

			try
			{
				ManagementNamedValueCollection context = new ManagementNamedValueCollection();
				context.Add("TPServerName", Server);
				ObjectGetOptions options = new ObjectGetOptions();
				options.Context = context;

				EnumerationOptions eopt = new EnumerationOptions();
				eopt.Context = context;
				eopt.Timeout = new System.TimeSpan(0, 0, 90);

				ManagementScope scope = new ManagementScope(@"\\" + Server + @"\root\dalroto");
				scope.Options.Context = context;

				ManagementPath path = new ManagementPath("TPSrvGlobal");
				ManagementClass mc = new ManagementClass(scope, path, options);
				mc.Options.Context = context;

				// With several instances the values from the last one enumerated win.
				foreach (ManagementObject mobjreg in mc.GetInstances(eopt))
				{
					Object status = mobjreg.GetPropertyValue("UseBilling");
					Object licensedtmp = mobjreg.GetPropertyValue("ProductType");
					value = Int32.Parse(status.ToString());
					licensed = (int)UInt32.Parse(licensedtmp.ToString());
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 401, "Tracking status obtained. Computer name: " + Server + "Billing: " + status.ToString());
				}
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 406, "Tracking status could not be red. Message: " + e.Message);
				return 0;
			}

			if (interpretation_off)
			{
				return value;
			}
			else
			{
				// The low five bits decide licensing: ProductType 48 gives 48 & 31 = 16 and is
				// treated as unlicensed, while 17 gives 17 and counts as licensed.
				if ((licensed & 31) == 16)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 417, "No tracking license is available.");
					if (2 == value)
						return 5;
					if (0 == value)
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 424, "The tracking is switched off.");
						return 6;
					}
					// Unlicensed with a raw value other than 2 or 0 is reported as 0 (error), not
					// 4.
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 427, "Tracking status is whether on or off. There is no license available.");
					return 0;
				}
				else if (2 == value)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 434, "The tracking is switched on.");
					return 2;
				}	
				else if (0 == value)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 439, "The tracking is switched off.");
					return 1;
				}
				else
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 449, String.Format("Tracking status is wrong or unknown. Value: {0}", value));
					return 4;
				}
			}
		}

		/// <summary>
		/// Splits on ';' and matches keys with case-sensitive Contains, so "data source" in lower
		/// case is not recognised. Result [0] is the server, [1] the catalog; either stays null if
		/// its key is absent.
		/// </summary>
		public static String[] ParseServerAndDatabase(String connStr)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 58, "Entering WMITrackingHelper::ParseDatabase");
			String[] res = new String[2];
			String[] splitted = connStr.Split(';');
			for (int i = 0; i < splitted.Length; i++)
			{
				String s = splitted[i];
				if (s.Contains("Data Source"))
				{
					// srv keeps the leading '='. For "Data Source=sql01,1433", srv is
					// "=sql01,1433", the comma is at index 6, and Substring(1, 5) yields "sql01",
					// dropping the port.
					String srv = s.Substring(s.IndexOf('='));
					if (srv.IndexOf(',') > 0)
					{
						res[0] = srv.Substring(1, srv.IndexOf(',') - 1);
					}
					else
					{
						res[0] = s.Substring(s.IndexOf('=') + 1);
					}
				}
				else if (s.Contains("Initial Catalog"))
				{
					res[1] = s.Substring(s.IndexOf('=') + 1);
				}
			}
			return res;
		}

		/// <summary>
		/// Looks up the TPTrackSvc entry in Win32_Service. Returns false when none is found, when
		/// any match is not in the Running state, or when the connection or query throws.
		/// </summary>
		public static Boolean IsTrackingInstalledAndRunning(String server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 481, "Entering WMITrackingHelper::IsTrackingInstalledAndRunning");
			try
			{
				ManagementScope scope = new ManagementScope(@"\\" + server + @"\root\CIMV2");
				scope.Connect();

				ObjectQuery objectQuery = null;
				objectQuery = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name='TPTrackSvc'");
				ManagementObjectSearcher searcher = null;
				searcher = new ManagementObjectSearcher(scope, objectQuery);
				ManagementObjectCollection services = searcher.Get();
				
				if (0 == services.Count)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 499, "Query for tracking service returned 0 results.");
					return false;
				}

				foreach (ManagementObject service in services)
				{
					if ("Running" != service.GetPropertyValue("State").ToString())
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 509, "The tracking service is not running.");
						return false;
					}
				}
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 516, "Error retrieving results for tracking service. Exception: " + e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false only when the host is not found or a credential error occurs.
		/// hostIsAvailable becomes false only for the first of these, which lets GetClusterState
		/// tell the two apart. Flag outcomes: standalone or cluster node set both true, a cluster
		/// with spooler resource sets only TrackingStatus, and a cluster without one sets neither.
		/// </summary>
		public static Boolean GetClusterSettings(String server, out bool TrackingStatus, out bool TrackingSettings, out bool hostIsAvailable)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 232, "Entering WMITrackingHelper::GetClusterSettings");
			TrackingStatus = false;
			TrackingSettings = false;
			hostIsAvailable = true;

			ClusterDetector clustDet = new ClusterDetector();
			ClusterDetectionResult result = clustDet.ProcessCheck(server);

			if (!result.wasHostFound)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 243, "Tracking status cannot be set because the host was not found.");
				hostIsAvailable = false;
				return false;
			}
			if (result.wasCredentialError)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 249, "Tracking status cannot be set because an credential occurred.");
				return false;
			}
						
			if (!result.isPartOfaCluster)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 254, "The computer is not part of a cluster.");
				TrackingStatus = true;
				TrackingSettings = true;
			}
			else
			{
				if (result.isClusterNode)
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 260, "The computer is a cluster node.");
					TrackingStatus = true;
					TrackingSettings = true;
				}
				else
				{
					if (result.isSpoolerResource)
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 266, "A cluster with spooler resource was found.");
						TrackingStatus = true;
					}
					else
					{
						DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 271, "A cluster without spooler resource was found.");
					}
				}
			}
						
			return true;
		}


        /// <summary>
        /// Host-not-found is checked before settingsRead, so it yields NA rather than ERROR. Only a
        /// credential error reaches ERROR.
        /// </summary>
        public static CLUSTER_STATE GetClusterState(String cluster)
        {
            bool settingsRead = GetClusterSettings(cluster, out bool TrackingStatus, out bool TrackingSettings, out bool hostIsAvailable);
            if (!hostIsAvailable)
            {                
                return CLUSTER_STATE.NA;
            }
            if (!settingsRead)
            {                
                return CLUSTER_STATE.ERROR;
            }

			// Status true with settings true is NA, and status true with settings false is
			// SETTINGS_NOT_ACTIVE.
			if (TrackingStatus)
            {                
                if (TrackingSettings)
                {                    
                    return CLUSTER_STATE.NA;
                }

                return CLUSTER_STATE.SETTINGS_NOT_ACTIVE;
            }

            if (!TrackingSettings)
            {                
                return CLUSTER_STATE.TRACKINGSTATUS_NOT_ACTIVE;
            }
            
            // GetClusterSettings never sets TrackingSettings without TrackingStatus, so this
            // return is reached only by that combination.
            return CLUSTER_STATE.NA;
        }    

		/// <summary>
		/// Returns null when a connection to root\CIMV2 succeeds. On failure it returns the
		/// localized MESSAGE_MachineNameNotFound text with the exception message filled into its
		/// format placeholder.
		/// </summary>
		public static String TestConnection(String server)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMITrackingHelper.cpp", 459, "Entering WMITrackingHelper::TestConnection");
			ManagementScope locScope = new ManagementScope(@"\\" + server + @"\root\CIMV2");
			try
			{
				locScope.Connect();
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMITrackingHelper.cpp", 466, "Test connection is established successfully.");
			}
			catch (Exception e)
			{
				DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMITrackingHelper.cpp", 470, "Machine name not found. Message: " + e.Message);
				return String.Format(LocalizedResources.GetString("MESSAGE_MachineNameNotFound"), e.Message);
			}
			return null;
		}
	}
}
