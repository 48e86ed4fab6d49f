using System;
using System.Collections.Generic;
using System.Management;

using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// LicenseServerHelper class - help calling WMI functions of CCLUCS class to handle License Server settings
    /// </summary>
    public partial class LicenseServerHelper : WMIMethods
    {
        private bool m_success;
        private string m_ErrorProp;
        private ManagementStatus m_ErrorCode;
        private ManagementObject m_CachedManagementObject;
        private bool m_ManagementObjectExceptionThrown;

        /// <summary>
        /// LicenseServerHelper constructor
        /// </summary>
        /// <param name="server">Server to connect to. Example: "localhost", or ".". 
        /// For remote servers, this would be the NetBIOS name.</param>
        public LicenseServerHelper(string server) : base(server, "CCLUCS")
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 28, "Entering LicenseServerHelper::LicenseServerHelper");
        }

        /// <summary>
        /// Get CLS connection info
        /// </summary>
        /// <returns>Information about License Server connection</returns>
        public LicenseServerAddress GetLicenseServerAddress()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 35, "Entering LicenseServerHelper::GetLicenseServerAddress");

            // Any read that fails comes back as null, and Convert turns null into false, 0 or an
            // empty string. So a broken connection looks like unset values and ends up with the
            // defaults below.
            bool isgpMngntUrl = Convert.ToBoolean(GetOrSetAny("isgp_LicenseServerMngntURL", null));
            bool isgpPort = Convert.ToBoolean(GetOrSetAny("isgp_LicenseServerPort", null));
            bool isgpServer = Convert.ToBoolean(GetOrSetAny("isgp_LicenseServer", null));
            string mngntUrl = Convert.ToString(GetOrSetAny("LicenseServerMngntURL", null));
            int port = Convert.ToInt32(GetOrSetAny("LicenseServerPort", null));

            // The cast to ushort is unchecked, so a stored port above 65535 wraps around. For
            // example, 70000 becomes 4464.
            LicenseServerAddress licSrvAdr =
                new LicenseServerAddress(
                                Convert.ToString(GetOrSetAny("LicenseServer", null)),
                                (ushort)port,
                                mngntUrl,
                                isgpServer,
                                isgpPort,
                                isgpMngntUrl);

            // These defaults fill in values that are empty or unreadable. They are only returned
            // to the caller and are never written back.
            if (string.IsNullOrEmpty(licSrvAdr.address))
            {
                licSrvAdr.address = "localhost";
            }
            // A port of 0 counts as unset, so it can never be kept as a real setting.
            if (licSrvAdr.port == 0)
            {
                licSrvAdr.port = 4005;
            }
            if (string.IsNullOrEmpty(licSrvAdr.mngntUrl))
            {
                licSrvAdr.mngntUrl = "http://localhost:4004/fw";
            }

            return licSrvAdr;
        }

        /// <summary>
        /// Output License Server information.
        /// Only used for the MMC Snapin.
        /// </summary>
        /// <returns>License Server information as a strings array.</returns>
        public object[][] GetHumanReadableLicenseServerSettings()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 69, "Entering LicenseServerHelper::GetHumanReadableLicenseServerSettings");
            LicenseServerAddress licenseServerSettings = GetLicenseServerAddress();
            object[][] list = new object[2][];

            // Each row has four columns: an empty first cell, a localized label, the value to
            // show, and an extra cell. For the server row the extra cell holds the port on its
            // own, for example "localhost:4005" plus 4005. The URL row has null there.
            list[0] = new object[4] { "", LocalizedResources.GetString("STRING_CLSServer"),  licenseServerSettings.address + ":" + Convert.ToString(licenseServerSettings.port), licenseServerSettings.port };
            list[1] = new object[4] { "", LocalizedResources.GetString("STRING_CLSUrl"),     licenseServerSettings.mngntUrl, null };

            return list;
        }

        /// <summary>
        /// Set connection information for CLS
        /// </summary>
        /// <param name="licSrvUrl">Address of CLS</param>
        /// <param name="port">Port of CLS</param>
        /// <param name="licSrvMngntUrl">URL of CLS for administration site</param>
        public void SetLicenseServerAddress(string licSrvUrl, ushort port, string licSrvMngntUrl)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 92, "Entering LicenseServerHelper::SetLicenseServerAddress");
            // m_success and m_ErrorCode keep the result of the whole write, so IsSuccess and
            // getErrorCode report on this call.
            m_success = true;
            try
            {
                Dictionary<string, object> list = new Dictionary<string, object>();

                // All three values are handed over together, so the server, port and URL are
                // stored as one set.
                list.Add("LicenseServerPort", port);
                list.Add("LicenseServer", licSrvUrl);
                list.Add("LicenseServerMngntURL", licSrvMngntUrl);

                GetOrSetAny(list);
            }
            catch(ManagementException e)
            {
                m_success = false;
                m_ErrorCode = e.ErrorCode;
            }
            catch(Exception)
            {
                m_success = false;
                m_ErrorCode = ManagementStatus.Failed;
            }
        }

        #region WMI Methods

        /// <summary>
        /// Check if call to WMI-method was successful
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        #region dll-ExportMe
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        #endregion
        #region dll-ExportMe
        public bool IsSuccess()
        { return m_success; }
        #endregion

        /// <summary>
        /// Retrieve missing members in output variable
        /// </summary>
        /// <returns></returns>
        public string getErrorProp()
        { return m_ErrorProp; }

        /// <summary>
        /// Retrieve Error Code
        /// </summary>
        /// <returns></returns>
        public ManagementStatus getErrorCode()
        { return m_ErrorCode; }

        /// <summary>
        /// Gets or sets any value in the classobject.
        /// </summary>
        /// <param name="propertyname">The selected property name</param>
        /// <param name="value">The value to set; null to read the property</param>
        /// <returns>The property value when reading, otherwise null</returns>
        private object GetOrSetAny(string propertyName, object value)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 120, "Entering LicenseServerHelper::GetOrSetAny");

            // Every read or write resets m_success. IsSuccess therefore only reports on the most
            // recent call.
            m_success = true;
            try //now get or set value
            {
                 ManagementObject managementObject = GetManagementObject();
                // Null always means "read", so this method can never write null to a property.
                if (value == null)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMILicenseSrv.cpp", 129, "Value for the WMI property (of currently selected class) '{0}' obtained.", propertyName);
                    // The value comes from the cached object, which is the same instance for the
                    // lifetime of this helper.
                    return managementObject[propertyName];
                }
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMILicenseSrv.cpp", 134, "Value for the WMI property (of currently selected class) '{0}' set. New value '{1}'", propertyName, value);
                // The new value changes only the local copy. Put then commits it to the management
                // interface, and waits at most 4 seconds.
                managementObject.SetPropertyValue(propertyName, value);
                PutOptions options = new PutOptions();
                options.Timeout = TimeSpan.FromSeconds(4);
                managementObject.Put(options);
            }
            catch (ManagementException e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMILicenseSrv.cpp", 146, "Error retrieving or setting data. Exception: " + e.ToString(), new object[0]);
                // The property name is attached to the exception so it appears in the log output.
                // The exception itself is not rethrown.
                e.Data.Add("property name", propertyName);
                m_success = false;
                m_ErrorCode = e.ErrorCode;
            }
            catch (Exception e)
            {
                // Other exceptions (such as no instance to read or write) are logged and count as
                // a failure, and the method still returns null below.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMILicenseSrv.cpp", 166, "Error retrieving or setting data. Exception: " + e.ToString(), new object[0]);
                m_success = false;
                m_ErrorCode = ManagementStatus.Failed;
            }
            finally
            {
                // m_tryWmi is reset on every path, whether the call succeeded or failed.
                m_tryWmi = 0;
            }
            // Reached after a successful write and after any failure. A null return therefore does
            // not tell a caller which of the two happened.
            return null;
        }

        /// <summary>
        /// Sets all given properties in the classobject and commits them with one Put.
        /// </summary>
        /// <param name="properties">Property names and their new values</param>
        private void GetOrSetAny(Dictionary<string, object> properties)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMILicenseSrv.cpp", 180, "Entering LicenseServerHelper::GetOrSetAny");

            m_success = true;
            try
            {
                ManagementObject managementObject = GetManagementObject();
                foreach (KeyValuePair<string, object> property in properties)
                {
                    managementObject.SetPropertyValue(property.Key, property.Value);
                }
                PutOptions options = new PutOptions();
                options.Timeout = TimeSpan.FromSeconds(4);
                managementObject.Put(options);
            }
            catch (ManagementException e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMILicenseSrv.cpp", 196, "Error setting data. Exception: " + e.ToString(), new object[0]);
                m_success = false;
                m_ErrorCode = e.ErrorCode;
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMILicenseSrv.cpp", 202, "Error setting data. Exception: " + e.ToString(), new object[0]);
                m_success = false;
                m_ErrorCode = ManagementStatus.Failed;
            }
            finally
            {
                m_tryWmi = 0;
            }
        }

        /// <summary>
        /// Gets a ManagementObject from m_path for utilitiy methods (GetOrSetAny, GetStringValue, GetIntegerValue, GetBoolValue, etc.)
        /// </summary>
        /// <returns>ManagementObject object obtained (or first management object, if several objects in the management path; or null if object was not obtained successfully)</returns>
        private ManagementObject GetManagementObject()
        {
            const string LogFileName = "WMILicenseSrv.cpp";

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogFileName, 220, "Entering LicenseServerHelper::GetManagementObject");

            // The first instance found is cached and reused by every later get and set, so the
            // query runs at most once per helper.
            if (m_CachedManagementObject != null)
            {
                return m_CachedManagementObject;
            }
            // After one exception the lookup is never tried again. Every later call gets null
            // without touching the management interface.
            if (m_ManagementObjectExceptionThrown)
            {
                return null;
            }

            try
            {
                // The scope connects on first use, so the constructor itself never contacts the
                // server.
                if (!m_scope.IsConnected)
                {
                    m_scope.Connect();
                }

                string queryString = "SELECT * FROM " + m_path.ClassName;
                ObjectQuery query = new ObjectQuery(queryString);
                TimeSpan enumerationTimeout = new TimeSpan(0, 0, 2); //2 sec timeout
                // The options set a 2 second timeout and a block size of 1, and make the
                // collection rewindable. Rewindable matters because Count enumerates the results
                // once and the foreach below enumerates them again.
                EnumerationOptions queryOptions = new EnumerationOptions(null, enumerationTimeout, 1, true, true, false, true, false, false, false);
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(m_scope, query, queryOptions);
                using ManagementObjectCollection collection = searcher.Get();

                // If the class has no instance, null is returned. This is not remembered as a
                // failure, so the query runs again on the next call.
                if (collection.Count == 0)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, LogFileName, 246, "Query returned 0 results. [GetManagementObject]");
                    return null;
                }

                else
                {
                    // Only the first instance is used, even if the class has several.
                    foreach (ManagementObject current in collection)
                    {
                        m_CachedManagementObject = current;
                        return m_CachedManagementObject; //just return the first in the list
                    }
                    //we should not come here: Obtaining the management-object was not successfull:

                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, LogFileName, 255, "Error getting ManagementObject",new object[0]);
                    return null;
                }
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, LogFileName, 260, "Error getting ManagementObject: " + e.ToString(), new object[0]);
                // This flag makes the failure permanent for this helper instance. Reconnecting
                // needs a new LicenseServerHelper.
                m_ManagementObjectExceptionThrown = true; //Do not try again
                return null;
            }
        }

        /// <summary>
        /// Gets a string value from the WMI Classobject (was specified in constructor)
        /// </summary>
        /// <param name="propertyname">The name of the property to be read</param>
        /// <returns>The string value of the desired property. Empty if failed</returns>
        #region dll-ExportMe
        private string GetStringValue(string propertyName)
        { return Convert.ToString(GetOrSetAny(propertyName, null)); }
        #endregion

        /// <summary>
        /// Gets a int value from the WMI Classobject (was specified in constructor)
        /// </summary>
        /// <param name="propertyname">The name of the property to be read</param>
        /// <returns>The integer value of the desired property. Empty if failed</returns>
        #region dll-ExportMe
        private int GetIntegerValue(string propertyName)
        { return Convert.ToInt32(GetOrSetAny(propertyName, null)); }
        #endregion

        /// <summary>
        /// Gets a bool value from the WMI Classobject (was specified in constructor)
        /// </summary>
        /// <param name="propertyname">The name of the property to be read</param>
        /// <returns>The boolean value of the desired property. Empty if failed</returns>
        #region dll-ExportMe
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        #endregion
        #region dll-ExportMe
        private bool GetBoolValue(string propertyName)
        { return Convert.ToBoolean(GetOrSetAny(propertyName, null)); }
        #endregion

        /// <summary>
        /// Sets a string value from the WMI Classobject (was specified in constructor)
        /// </summary>
        /// <param name="propertyname">The name of the property to be read</param>
        /// <param name="value">The string to set</param>
        #region dll-ExportMe
        private void SetStringValue(string propertyName, string value)
        { GetOrSetAny(propertyName, value); }
        #endregion

        /// <summary>
        /// Sets a int value from the WMI Classobject (was specified in constructor)
        /// </summary>
        /// <param name="propertyname">The name of the property to be read</param>
        /// <param name="value">The string to set</param>
        #region dll-ExportMe
        private void SetIntegerValue(string propertyName, int value)
        { GetOrSetAny(propertyName, value); }
        #endregion

        #endregion
    }
}
