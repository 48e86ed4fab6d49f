/*
 * Reads the Print Spooler resources, the Network Name resources and the resource dependency links
 * of a failover cluster over WMI in the root\MSCluster namespace, then maps a spooler name to the
 * network name linked to it. Read clears all state, connects with packet privacy and optional
 * credentials, and fills the three cached fields through ReadConfigFromScope. GetNetworkName only
 * answers from those caches, so it needs a successful Read first. A failed connection or query
 * resets the caches and records the kind of error in LastError.
 */
using System;
using System.Linq;
using DalroTo.Common.Logging;

namespace DalroTo.Common.Cluster
{
    internal class ClusterConfiguration
    {

        /// <summary>
        /// Kind of the last Read failure; ErrorNone also stands for failures that are neither
        /// access-denied nor invalid-namespace.
        /// </summary>
        public enum ErrorType
        {
            ErrorNone,
            ErrorAccessDenied,
            ErrorInvalidWMINameSpace
        };

        public ErrorType LastError
        {
            get
            {
                return lastError;
            }
        }

        /// <summary>
        /// Names found by the last successful Read; null before Read, after a failure, or when the
        /// cluster has no Print Spooler resource.
        /// </summary>
        public string[] PrintSpooler
        {
            get
            {
                return printSpooler;
            }
        }

         /// <summary>
         /// Starts with empty caches and ErrorNone, so GetNetworkName returns an empty string until
         /// Read succeeds.
         /// </summary>
         public ClusterConfiguration()
        {
            Reset();
        }

        /// <summary>
        /// Returns true only when the connection and every query succeed. An empty cluster name
        /// returns false without clearing earlier results or LastError.
        /// </summary>
        public bool Read(string strCluster, string strUser, string strPassword) 
        {
	
	        DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 32, "Entering ClusterConfiguration::Read");

	        if (string.IsNullOrEmpty(strCluster))
	        {
		        return false;
	        }

	        // Clears previous results and LastError first, so a failed read never leaves data from
	        // an earlier cluster behind.
	        Reset();

	        try
	        {
                System.Management.ManagementScope scope = null;

                System.Management.ManagementPath path = new System.Management.ManagementPath();
                System.Management.ConnectionOptions options = new System.Management.ConnectionOptions();

                // PacketPrivacy asks WMI to encrypt and sign the traffic, which carries the
                // password when a user is given.
                options.Authentication = System.Management.AuthenticationLevel.PacketPrivacy;
        	
		        path.Server = strCluster;

		        path.NamespacePath = "root\\MSCluster";

		        // With no user name the connection runs as the caller's current Windows identity.
		        if (string.IsNullOrEmpty(strUser))
		        {
			        scope = new System.Management.ManagementScope(path, options);
		        }
		        else
		        {
			        options.Username = strUser;
			        options.Password = strPassword;
			        scope = new System.Management.ManagementScope(path, options);
		        }
        		
		        // Connection problems such as denied access or a missing namespace surface here as
		        // exceptions and are handled in the catch below.
		        scope.Connect();

		        if (!ReadConfigFromScope(scope))
		        {
			        Reset();
			        return false;
		        }
		        else
		        {
			        return true;
		        }
    		
	        }
	        catch(System.Exception ex)
            {
		        Reset();

		        // Exact type comparisons: only UnauthorizedAccessException and a
		        // ManagementException with InvalidNamespace set an error kind; any other exception
		        // leaves LastError at ErrorNone after Reset.
		        if (ex.GetType() == typeof(System.UnauthorizedAccessException))
		        {
			        lastError = ErrorType.ErrorAccessDenied;
		        }
		        else if(ex.GetType() == typeof(System.Management.ManagementException) && ((System.Management.ManagementException)ex).ErrorCode == System.Management.ManagementStatus.InvalidNamespace)
		        {
			        lastError = ErrorType.ErrorInvalidWMINameSpace;
		        }

	        }
	        return false;
        }

        /// <summary>
        /// Case-insensitive lookup: the name is quoted and upper-cased, so spooler PrintSvc matches
        /// an Antecedent path containing "PRINTSVC" in quotes but not "PRINTSVC2". Returns the
        /// first linked network name, or an empty string when the input is empty, the caches are
        /// not loaded, or no link leads to a network name.
        /// </summary>
        public string GetNetworkName(string strPrintSpooler)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 96, "Entering ClusterConfiguration::GetNetworkName");

	        if (string.IsNullOrEmpty(strPrintSpooler))
	        {
		        return string.Empty;
	        }

	        // All three caches must be loaded; a Read that found no spooler leaves printSpooler
	        // null, so every lookup then yields an empty string.
	        if (printSpooler != null && clusterNetworks != null && moDependentResources != null)
	        {
        		
		        string strTempPrintSpooler = "\"";

		        strTempPrintSpooler += strPrintSpooler;

		        strTempPrintSpooler += "\"";

		        strTempPrintSpooler = strTempPrintSpooler.ToUpper();


                using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moDependentResources.GetEnumerator())
                {

                    while (enumerator.MoveNext())
                    {
                        System.Management.ManagementObject resource = (System.Management.ManagementObject)enumerator.Current;

                        // Links whose Antecedent path contains the quoted spooler name are
                        // followed to their Dependent path.
                        string strAntecedent = (string)resource.GetPropertyValue("Antecedent");

		                strAntecedent = strAntecedent.ToUpper();

		                if (strAntecedent.Contains(strTempPrintSpooler))
		                {
			                string strDependent = (string)resource.GetPropertyValue("Dependent");

			                // A Dependent that is not a cached network name gives null and the
			                // scan moves on to the next link.
			                ClusterNetworkName pNetwork = FindAppropriateNetworkName(strDependent);

			                if (pNetwork != null)
			                {
				                return pNetwork.NetworkName;
			                }
		                }
                    }
		                
                }
                return string.Empty;
	        }
	        return string.Empty;
        }

        /// <summary>
        /// Drops all cached query results and clears LastError; Read calls it before connecting and
        /// again on failure.
        /// </summary>
        protected void Reset() 
        {
	        DbgLog.GetInstance().Log( DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 136, "Entering ClusterConfiguration::Reset");

	        printSpooler = null;

	        clusterNetworks = null;

	        moDependentResources = null;

	        lastError = ErrorType.ErrorNone;

        }

        /// <summary>
        /// Loads spoolers, then network names, then all dependency links, stopping at the first
        /// false so Read can reset. The dependency results stay in moDependentResources for later
        /// GetNetworkName calls.
        /// </summary>
        protected bool ReadConfigFromScope(System.Management.ManagementScope scope)
        {

	        if (!ReadSpoolerConfig(scope))
	        {
		        return false;
	        }

	        if (!ReadNetworkNameConfig(scope))
	        {
		        return false;
	        }

            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, new System.Management.ObjectQuery(WQL_QUERY_DEPENDENT));

	        moDependentResources = searcher.Get();

	        return true;
        }

        /// <summary>
        /// Stores the Name of each Print Spooler resource in enumeration order. A cluster with no
        /// spooler still counts as success and leaves printSpooler null.
        /// </summary>
        protected bool ReadSpoolerConfig(System.Management.ManagementScope scope)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 167, "Entering ClusterConfiguration::ReadSpoolerConfig");

            System.Management.ObjectQuery query = new System.Management.ObjectQuery(WQL_QUERY_SPOOLER);

            using System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, query);

            using System.Management.ManagementObjectCollection moCollection = searcher.Get();

            if (moCollection.Count == 0)
            {
                return true;
            }

            // Sized from Count before enumerating, so idx runs from 0 to Count-1.
            printSpooler = new string[moCollection.Count];

            uint idx = 0;
 
            using(System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moCollection.GetEnumerator())
            {
 
                while(enumerator.MoveNext()) 
                {
                    System.Management.ManagementObject resource = (System.Management.ManagementObject)enumerator.Current;

                    printSpooler[idx] = (string)resource.GetPropertyValue("Name");

                    idx++;
                }

            }
        	
	        return true;
        }

        /// <summary>
        /// Builds a ClusterNetworkName for every Network Name resource. Unlike the spooler read,
        /// finding none is a failure that makes Read return false.
        /// </summary>
        protected bool ReadNetworkNameConfig(System.Management.ManagementScope scope)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 190, "Entering ClusterConfiguration::ReadNetworkNameConfig");

            System.Management.ObjectQuery query = new System.Management.ObjectQuery(WQL_QUERY_NETWORK);

            using System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, query);

            using System.Management.ManagementObjectCollection moCollection = searcher.Get();

            if (moCollection.Count == 0)
            {
                return false;
            }

            clusterNetworks = new ClusterNetworkName[moCollection.Count];

            uint idx = 0;


            using (System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = moCollection.GetEnumerator())
            {

                while (enumerator.MoveNext())
                {
                    System.Management.ManagementObject resource = (System.Management.ManagementObject)enumerator.Current;

                    clusterNetworks[idx] = new ClusterNetworkName(resource);

                    idx++;
                }


            }

            return true;
        }

        /// <summary>
        /// Turns a Dependent object path into a bare upper-cased name and compares it with each
        /// cached network's Name, also upper-cased. For example, MSCluster_Resource.Name="Cluster
        /// Name" loses its prefix and closing quote and becomes CLUSTER NAME.
        /// </summary>
        protected ClusterNetworkName FindAppropriateNetworkName(string strDependent)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ClusterConfiguration.cpp", 213, "Entering ClusterConfiguration::FindAppropriateNetworkName");

	        if ( string.IsNullOrEmpty(strDependent) )
	        {
		        return null;
	        }

	        string strTempDependent = strDependent.ToUpper();

	        // DEPENDENT_RES_NAME is all upper case, so it can only match after the ToUpper above.
	        if (strTempDependent.Contains(DEPENDENT_RES_NAME))
	        {
		        strTempDependent = strTempDependent.Replace(DEPENDENT_RES_NAME,"");
	        }

	        if (strTempDependent.EndsWith("\""))
	        {
		        strTempDependent =  strTempDependent.Substring(0,strTempDependent.Length-1);
	        }

	        // clusterNetworks is non-null here because GetNetworkName checks it before calling in.
	        foreach (ClusterNetworkName pName in clusterNetworks)
	        {
		        if (string.Compare(pName.Name.ToUpper(), strTempDependent) == 0)
		        {
                    return pName;
		        }
	        }

	        return null;
        }

        protected const string WQL_QUERY_SPOOLER = "Select * from MSCluster_Resource where Type = 'Print Spooler'";

        protected const string WQL_QUERY_NETWORK = "Select * from MSCluster_Resource where Type = 'Network Name'";
        
        protected const string WQL_QUERY_DEPENDENT = "Select * from MSCluster_ResourceToDependentResource";

        /// <summary>
        /// Upper-case path prefix removed from Dependent values before comparing names.
        /// </summary>
        protected const string DEPENDENT_RES_NAME = "MSCLUSTER_RESOURCE.NAME=\"";

        protected ErrorType lastError;

        protected string[] printSpooler;

        protected ClusterNetworkName[] clusterNetworks;

        /// <summary>
        /// Results of the dependency query, kept between calls so GetNetworkName can scan the links
        /// without querying again.
        /// </summary>
        protected System.Management.ManagementObjectCollection moDependentResources;

    }
}
