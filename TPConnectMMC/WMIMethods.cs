/*
 * Client for WMI classes in the root\dalroto namespace of one server: ActiveSessions, whose
 * instances are matched by TPUID and carry an AuthKey, and TPConnect, which carries setup values.
 * Most methods set m_path.ClassName, bind m_class to that class and enumerate its instances,
 * comparing TPUID or writing properties and calling Put. The two query methods instead connect
 * m_scope and run WQL. Writes report through WMIResult (0 success, -1 caught exception or no
 * match, 1 zero TPUID) and log failures through the CDbgLog singleton; queries return null on
 * failure. m_class and m_retCollection are overwritten by each call, so they only reflect the
 * latest one.
 */
using System;

using System.Management;
using DalroTo.Common;

namespace Dalroto.DotPrint.TPConnectMMC
{
    /// <summary>
    /// Outcome record where errorCode and causeString decide success and errorString names the
    /// failing step.
    /// </summary>
    public class WMIResult
    {
        public int errorCode;
        public String errorString;
        public String causeString;

        public WMIResult(int code, String err, String cause)
        {
            errorCode = code;
            errorString = err;
            causeString = cause;
        }

        public bool IsSuccess()
        {
            // Success requires both a zero code and no cause, so the -1 result from EditInstance
            // with its cause text is a failure.
            return errorCode == 0 && string.IsNullOrEmpty(causeString);
        }

        public override String ToString()
        {
            // The cause comes before the step name, e.g. (-1, "Error DeleteInstance", "Access
            // denied") gives "Error -1: Access denied (Error DeleteInstance)".
            return string.Format("Error {0}: {1} ({2})", errorCode, causeString, errorString);
        }

        public static WMIResult Succeeded()
        {
            return new WMIResult(0, null, null);
        }
    }

    public class WMIMethods
    {
        private ManagementPath m_path;
        private ManagementClass m_class;
        private ManagementScope m_scope;
        private ManagementObjectCollection m_retCollection;
        private string m_server;

        public WMIMethods(String server)
        {
            m_server = server;

            // Example: server "ps01" gives the namespace path \\ps01\root\dalroto.
            m_path = new ManagementPath("\\\\" + m_server + "\\root\\dalroto");
            m_scope = new ManagementScope(m_path);
        }

        public WMIResult CreateInstance(uint TPUID, int AuthKey)
        {
            // TPUID is unsigned, so this only rejects 0; the result has code 1 and a null cause.
            if (TPUID <= 0)
                return new WMIResult(1, "Invalid parameter", null);
            // ClassName must be set before the ManagementClass is built, or it binds to whatever
            // class the previous call left on the shared path.
            m_path.ClassName = "ActiveSessions";
            m_class = new ManagementClass(m_path);

            // This call and the binding above are outside the try block, so their exceptions reach
            // the caller instead of becoming a WMIResult.
            ManagementBaseObject inParams = m_class.GetMethodParameters("CreateSession");
            inParams["TPUID"] = TPUID;
            // Convert.ToUInt32 throws OverflowException for a negative AuthKey, e.g. -1, before
            // the method is invoked.
            inParams["AuthKey"] = Convert.ToUInt32(AuthKey);
            try
            {
                // The method's output parameters are discarded, so success here means only that no
                // exception was thrown.
                m_class.InvokeMethod("CreateSession", inParams, null);
            }
            catch (Exception e)
            {
                WMIResult err = new WMIResult(-1, "Error InvokeMethod (\"Create Session\")", e.Message);
                // The file name and number given to Log are literal values that appear in the
                // "file:line" prefix.
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 63, LogLevel._ERROR, err.ToString());
                return err;
            }


            return new WMIResult(0, null, null);
        }

        public WMIResult DeleteInstance(uint TPUID)
        {
            m_path.ClassName = "ActiveSessions";
            m_class = new ManagementClass(m_path);

            // Enumeration is outside the try, so query or connection failures propagate; every
            // instance with a matching TPUID is deleted, not just the first.
            foreach (ManagementObject obj in m_class.GetInstances())
            {
                // Convert.ToUInt32 turns a null property into 0, so instances without a TPUID
                // match a request for TPUID 0.
                if (Convert.ToUInt32(obj.GetPropertyValue("TPUID")) == TPUID)
                {
                    try
                    {
                        obj.Delete();
                    }
                    catch (Exception e)
                    {
                        WMIResult err = new WMIResult(-1, "Error DeleteInstance", e.Message);
                        CDbgLog.GetInstance().Log("WMIMethods.cpp", 86, LogLevel._ERROR, err.ToString());
                        // Returns at the first failed delete, leaving any later matching instances
                        // in place.
                        return err;
                    }
                }
            }
            // Also reached when nothing matched, so deleting an absent TPUID counts as success.
            return new WMIResult(0, null, null);
        }

        public bool InstanceExists(uint TPUID)
        {
            m_path.ClassName = "ActiveSessions";
            m_class = new ManagementClass(m_path);

            foreach (ManagementObject obj in m_class.GetInstances())
            {
                if (Convert.ToUInt32(obj.GetPropertyValue("TPUID")) == TPUID)
                {
                    // Stops at the first match; exceptions from enumeration reach the caller.
                    return true;
                }
            }
            return false;
        }
        public WMIResult EditInstance(uint TPUID, int AuthKey)
        {
            m_path.ClassName = "ActiveSessions";
            m_class = new ManagementClass(m_path);

            foreach (ManagementObject obj in m_class.GetInstances())
            {
                if (Convert.ToUInt32(obj.GetPropertyValue("TPUID")) == TPUID)
                {
                    // AuthKey is set as an int here, whereas CreateInstance converts it to UInt32.
                    obj.SetPropertyValue("AuthKey", AuthKey);
                    try
                    {
                        obj.Put();
                    }
                    catch (Exception e)
                    {
                        WMIResult err = new WMIResult(-1, "Error EditInstance", e.Message);
                        CDbgLog.GetInstance().Log("WMIMethods.cpp", 129, LogLevel._ERROR, err.ToString());
                        return err;
                    }

                    // Only the first matching instance is updated.
                    return WMIResult.Succeeded();
                }
            }
            // Reached only when no instance has the TPUID; the non-null cause makes IsSuccess
            // false.
            return new WMIResult(-1, "EditInstance", "Could not update data!");
        }

        public ManagementObjectCollection GetInstances()
        {
            try
            {
                // Query methods use m_scope, so the class comes from the WQL text, not from
                // m_path.ClassName.
                m_scope.Connect();
            }
            catch (Exception e)
            {
                String s = string.Format("Connect failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 150, LogLevel._ERROR, s);
                return null;
            }

            ObjectQuery q;
            try
            {
                q = new ObjectQuery("SELECT * FROM ActiveSessions WHERE IsValid=TRUE");
            }
            catch (Exception e)
            {
                String s = string.Format("ObjectQuery initialization Failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 163, LogLevel._ERROR, s);
                return null;
            }

            ManagementObjectSearcher searcher;
            try
            {
                searcher = new ManagementObjectSearcher(m_scope, q);
            }
            catch (Exception e)
            {
                String s = string.Format("Building Query failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 176, LogLevel._ERROR, s);
                return null;
            }

            try
            {
                m_retCollection = searcher.Get();
                // An empty result is logged as an error and returned as null, so callers cannot
                // tell it apart from a failed connection or query.
                if (m_retCollection.Count == 0)
                {
                    CDbgLog.GetInstance().Log("WMIMethods.cpp", 187, LogLevel._ERROR, "Query returned 0 results" );
                    return null;
                }
            }
            catch (Exception e)
            {
                String s = "Error retrieving results. Exception: " + e.Message;
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 195, LogLevel._ERROR, s);
                return null;
            }
            // The collection is also kept in m_retCollection, which the next query call replaces.
            return m_retCollection;
        }

        public ManagementObjectCollection GetSetupData()
        {
            TPConnectionService service = new TPConnectionService(m_server);
            // Starts the service when it is not running before querying, and does not wait for or
            // check the result of Start.
            if (!service.IsRunning())
            {
                service.Start();
            }

            ObjectQuery q;
            try
            {
                m_scope.Connect();
            }
            catch (Exception e)
            {
                String s = string.Format("Connect failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 220, LogLevel._ERROR, s);
                return null;
            }

            try
            {
                q = new ObjectQuery("SELECT * FROM TPConnect");
            }
            catch (Exception e)
            {
                String s = string.Format("ObjectQuery initialization Failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 233, LogLevel._ERROR, s);
                return null;
            }

            ManagementObjectSearcher searcher;
            try
            {
                searcher = new ManagementObjectSearcher(m_scope, q);
            }
            catch (Exception e)
            {
                String s = string.Format("Building Query failed : \"{0}\"", e.Message);
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 246, LogLevel._ERROR, s);
                return null;
            }

            try
            {
                m_retCollection = searcher.Get();

                if (m_retCollection.Count == 0)
                {
                    // Unlike GetInstances, an empty result here returns null without logging.
                    return null;
                }
            }
            catch (Exception e)
            {
                String s = "Error retrieving results. Exception: " + e.Message;
                CDbgLog.GetInstance().Log("WMIMethods.cpp", 264, LogLevel._ERROR, s);
                return null;
            }
            return m_retCollection;
        }
        public WMIResult InsertSetupData(SetupData setupData)
        {
            m_path.ClassName = "TPConnect";
            m_class = new ManagementClass(m_path);

            // Every TPConnect instance receives the same four values; if none exist, nothing is
            // written and success is still returned.
            foreach (ManagementObject obj in m_class.GetInstances())
            {
                obj.SetPropertyValue("ServerPort", setupData.ServerPort);
                obj.SetPropertyValue("ClientPort", setupData.ClientPort);
                obj.SetPropertyValue("DisableIPList", setupData.DisableIPList);
                obj.SetPropertyValue("IPList", setupData.IPList);
                try
                {
                    obj.Put();
                }
                catch (Exception e)
                {
                    WMIResult err = new WMIResult(-1, "Error InsertSetupData", e.Message);
                    CDbgLog.GetInstance().Log("WMIMethods.cpp", 290, LogLevel._ERROR, err.ToString());
                    // Stops at the first failed Put, so instances enumerated earlier keep the new
                    // values.
                    return err;
                }
            }
            return new WMIResult(0, null, null);
        }
        public WMIResult InsertStringArraySetupData(String name, string[] value)
        {
            m_path.ClassName = "TPConnect";
            m_class = new ManagementClass(m_path);

            foreach (ManagementObject obj in m_class.GetInstances())
            {
                // name is the WMI property to set, and SetPropertyValue sits outside the try, so
                // an unknown name raises an exception to the caller instead of returning a
                // WMIResult.
                obj.SetPropertyValue(name, value);
                try
                {
                    obj.Put();
                }
                catch (Exception e)
                {
                    WMIResult err = new WMIResult(-1, "Error InsertStringSetupData", e.Message);
                    CDbgLog.GetInstance().Log("WMIMethods.cpp", 313, LogLevel._ERROR, err.ToString());
                    return err;
                }
            }
            return new WMIResult(0, null, null);
        }

        public WMIResult InsertIntSetupData(String name, int value)
        {
            m_path.ClassName = "TPConnect";
            m_class = new ManagementClass(m_path);

            foreach (ManagementObject obj in m_class.GetInstances())
            {
                // Same pattern as the string-array method, with an int value written to every
                // TPConnect instance.
                obj.SetPropertyValue(name, value);
                try
                {
                    obj.Put();
                }
                catch (Exception e)
                {
                    WMIResult err = new WMIResult(-1, "Error InsertIntSetupData", e.Message);
                    CDbgLog.GetInstance().Log("WMIMethods.cpp", 336, LogLevel._ERROR, err.ToString());
                    return err;
                }
            }
            return new WMIResult(0, null, null);
        }

        public WMIResult InsertStringSetupData(String name, String value)
        {
            m_path.ClassName = "TPConnect";
            m_class = new ManagementClass(m_path);

            foreach (ManagementObject obj in m_class.GetInstances())
            {
                // Writes one string property to every TPConnect instance and returns at the first
                // Put that fails.
                obj.SetPropertyValue(name, value);
                try
                {
                    obj.Put();
                }
                catch (Exception e)
                {
                    WMIResult err = new WMIResult(-1, "Error InsertStringSetupData", e.Message);
                    CDbgLog.GetInstance().Log("WMIMethods.cpp", 359, LogLevel._ERROR, err.ToString());
                    return err;
                }
            }
            return new WMIResult(0, null, null);
        }
    }
}
