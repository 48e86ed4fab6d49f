using System;
using System.Management;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Basic wrapper around the WMI classes which get information about the registry
    /// </summary>
    public class WMIRegistry
    {
        /// <summary>
        /// The server that this code connects to
        /// </summary>
        protected String m_server;
        /// <summary>
        /// The WMI scope, which is the combination of a server and namespace
        /// </summary>
        protected ManagementScope m_myScope;
        /// <summary>
        /// The WMI path of the registry provider class
        /// </summary>
        protected ManagementPath m_myPath;
        /// <summary>
        /// The WMIPath as an object for function calls
        /// </summary>
        protected ManagementClass m_mc;

        /// <summary>
        /// Constructor, which fills out the details about this WMI object
        /// </summary>
        /// <param name="server">The server that this code will connect to</param>
        public WMIRegistry(String server)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 25, "Entering WMIRegistry::WMIRegistry");
            //save the computer's name
            m_server = server;
            //the hard-coded root namespace is used because WMI's registry access is only there.
            m_myScope = new ManagementScope(@"\\" + server + @"\root\default");
            // StdRegProv is the WMI registry provider; every helper below calls its methods
            // through m_mc, so the scope must point at root\default for those calls to resolve.
            ManagementPath path = new ManagementPath("StdRegProv");
            m_myPath = path;
            // No connection is made here; WMI connects on the first GetMethodParameters or
            // InvokeMethod call, so an unreachable server surfaces as an exception inside each
            // helper, not in the constructor.
            m_mc = new ManagementClass(m_myScope, path, null);
        }
        /// <summary>
        /// Called by WMIRegistry::SetRegString if the required key may not exist
        /// </summary>
        /// <param name="regHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="path">The key path that must exist</param>
        protected void EnsurePathExists(int regHive, String path)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 174, "Entering WMIRegistry::EnsurePathExists");
            try
            {
                // CreateKey creates every missing key along the path, and an existing key is left
                // as it is, so calling this before a write is harmless when the key already
                // exists.
                ManagementBaseObject inParams = m_mc.GetMethodParameters("CreateKey");
                inParams["hDefKey"] = (uint)regHive;
                inParams["sSubKeyName"] = path;
                m_mc.InvokeMethod("CreateKey", inParams, null);
            }
            catch (Exception e)
            {
                // Failures are only logged; a caller that goes on to write will find out through
                // its own call failing, not from this method.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 187, "EnsurePathExists failed: " + e.ToString());
            }
        }
        /// <summary>
        /// A helper method to get a value from the registry as a String
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The sub key that the value would be in</param>
        /// <param name="ValueName">The value name that we are trying to retrieve</param>
        /// <returns>The string value if it exists, NULL otherwise</returns>
        protected String GetRegString(int RegHive, String SubKeyName, String ValueName)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 37, "Entering WMIRegistry::GetRegString");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("GetStringValue");
                //set the params for the method, see hte WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                inParams["sValueName"] = ValueName;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("GetStringValue", inParams, null);
                // The StdRegProv return code is not checked; a missing value leaves sValue null,
                // and ToString on it throws, so a missing value reaches the catch and returns null
                // like any other failure.
                return MethodOut["sValue"].ToString();
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 53, "GetRegString failed: " + e.ToString());
                // Null means "could not read" for every cause: missing key, missing value, wrong
                // type, access denied or no connection.
                return null;
            }
        }
        /// <summary>
        /// A helper method to set a value in the registry as an String
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The sub key that the value would be in</param>
        /// <param name="ValueName">The value name that we are trying to set</param>
        /// <param name="Value">The vlaue to set</param>
        protected void SetRegString(int RegHive, String SubKeyName, String ValueName, String Value)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 62, "Entering WMIRegistry::SetRegString");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("SetStringValue");
                //set the params for the method, see hte WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                inParams["sValueName"] = ValueName;
                // The StdRegProv return code is ignored, so a write refused by the provider is
                // neither logged nor reported; only exceptions are logged.
                inParams["sValue"] = Value;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("SetStringValue", inParams, null);
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 77, "SetRegString failed: " + e.ToString());
            }
        }
        /// <summary>
        /// A helper method to get a value from the registry as an integer.
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The sub key that the value would be in</param>
        /// <param name="ValueName">The value name that we are trying to retrieve</param>
        /// <returns>The int value, or -1 if we failed to retrieve it</returns>
        protected int GetRegDWORD(int RegHive, String SubKeyName, String ValueName)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 125, "Entering WMIRegistry::GetRegDWORD");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("GetDWORDValue");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                inParams["sValueName"] = ValueName;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("GetDWORDValue", inParams, null);
                // A missing value leaves uValue null and the unboxing cast throws, which sends a
                // missing value to the catch and its -1 result.
                UInt32 storedValue = (UInt32)MethodOut["uValue"];
                // Convert.ToInt32 throws OverflowException for values above Int32.MaxValue, so a
                // stored DWORD of 0x80000000 or more also returns -1.
                return Convert.ToInt32(storedValue);
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 142, "GetRegDWORD failed: " + e.ToString());
                // -1 cannot be told apart from a stored value that failed to convert, so callers
                // should treat any negative result as "unknown".
                return -1;
            }
        }
        /// <summary>
        /// A helper method to set a DWORD in the registry
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The sub key that the value would be in</param>
        /// <param name="ValueName">The value name that we are trying to set</param>
        /// <param name="Value">The value to set.</param>
        protected void SetRegDWORD(int RegHive, String SubKeyName, String ValueName, UInt32 Value)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 151, "Entering WMIRegistry::SetRegDWORD");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("SetDWORDValue");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                inParams["sValueName"] = ValueName;
                // uValue is a uint32 in the provider signature, so the UInt32 parameter goes
                // through without a sign change.
                inParams["uValue"] = Value;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("SetDWORDValue", inParams, null);
                return;
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 166, "SetRegString failed: " + e.ToString());
            }
        }
        /// <summary>
        /// The numeric values are explicit so they stay stable if the enum is stored or compared as
        /// an int.
        /// </summary>
        public enum Accessibility
        {
            granted = 0,
            denied = 1,
            inaccessible = 2
        };
        /// <summary>
        /// A helper method to see if the host has permissions on a registry path
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The subkey to be checked</param>
        /// <param name="required">The access level in question</param>
        /// <returns>granted if the sufficient access is granted, denied if not, inaccessible if the check failed.</returns>
        protected Accessibility CheckRegAccess(int RegHive, String SubKeyName, UInt32 required)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMIRegistry.cpp", 195, "DalroTo::DotPrint::MiroLin::WMIRegistry::CheckRegAccess");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("CheckAccess");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                // required is a bit mask of registry access rights (for example KEY_QUERY_VALUE is
                // 1) and is passed through unchanged.
                inParams["uRequired"] = required;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("CheckAccess", inParams, null);
                // bGranted is false both when access is refused and when the provider cannot open
                // the key, so denied also covers a missing key.
                if (Convert.ToBoolean(MethodOut["bGranted"]))
                    return Accessibility.granted;
                else
                    return Accessibility.denied;
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 216, "CheckRegAccess failed: " + e.ToString());
                // inaccessible is only returned when the WMI call itself throws, such as when the
                // server cannot be reached.
                return Accessibility.inaccessible;
            }
        }
        /// <summary>
        /// A helper method to see if a key or value exists
        /// </summary>
        /// <param name="RegHive">The registry HKEY that this is relative to (HKLM, etc.)</param>
        /// <param name="SubKeyName">The sub key that the value would be in</param>
        /// <param name="ValueName">The value name that we are trying to check for</param>
        /// <returns>TRUE if this exists, FALSE otherwise</returns>
        protected bool KeyExists(int RegHive, String SubKeyName, String ValueName)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMIRegistry.cpp", 85, "Entering WMIRegistry::GetRegDWORD");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("EnumValues");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = (uint)RegHive;
                inParams["sSubKeyName"] = SubKeyName;
                //call it
                ManagementBaseObject MethodOut = m_mc.InvokeMethod("EnumValues", inParams, null);
                // EnumValues returns sNames as null for a key that has no values; the cast then
                // gives null and theNames.Length throws, so an empty key ends in the catch and
                // returns false.
                foreach (PropertyData data in MethodOut.Properties)
                {
                    if (data.Name == "sNames")
                    {
                        string[] theNames = (string[])data.Value;
                        for (int i = 0; i < theNames.Length; i++)
                        {
                            // Registry value names are not case-sensitive, so "EventLog" and
                            // "eventlog" match here.
                            if (String.Equals(theNames[i], ValueName, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }

                    }
                }
                return false;
            }
            catch (Exception e)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMIRegistry.cpp", 116, "GetRegDWORD failed: " + e.ToString());
                // False covers "not found" and "could not check" alike, so a failed connection
                // reads as an absent value.
                return false;
            }
        }
    }
}
