/*
 * Reads and writes the spooler logging flags of one named server, keeping them in one of two
 * places depending on what WMIMethods.IsServer2008R2OrAbove reports for that server. When it
 * returns true, the flags form a bitmap that mirrors the enabled state of three PrintService event
 * logs (Admin, Operational and Debug), which are reached through an EventLogSession opened against
 * m_server. Otherwise the flags are the EventLog DWORD under
 * HKLM\SYSTEM\CurrentControlSet\Control\Print\Providers, read and written through the StdRegProv
 * class object m_mc that the base constructor builds. GetSpoolerFlagsValue and
 * SetSpoolerFlagsValue are independent and share only m_server and m_mc. Failures are logged and
 * turned into -1 or false instead of being thrown.
 */
using System;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// A class derived from WMIRegistry, which has functions related to setting our own logging flags for the 
    /// spooler (versus the spooler's flags)
    /// </summary>
    public class WMISpoolerFlags : WMIRegistry
    {
        /// <summary>
        /// GetSpoolerFlagsValue returns this value for every failure it catches, so callers must
        /// check for -1 before treating the result as a bitmap.
        /// </summary>
        public static int SPOOLER_FLAGS_ERROR = -1;
        /// <summary>
        /// These are bit positions, not masks: the code shifts 1 by them, giving 1, 2 and 4. For
        /// example, Admin and Debug enabled gives 1 | 4 = 5.
        /// </summary>
        public static int SPOOLER_FLAGS_2008R2_LOGADMIN_BIT = 0;
        public static int SPOOLER_FLAGS_2008R2_LOGOPERATIONAL_BIT = 1;
        public static int SPOOLER_FLAGS_2008R2_LOGDEBUG_BIT = 2;

        /// <summary>
        /// The base constructor records the server and builds the \\server\root\default scope and
        /// the StdRegProv class that both methods here use.
        /// </summary>
        public WMISpoolerFlags(String server)
            : base(server)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMISpoolerFlags.cpp", 26, "Entering WMISpoolerFlags::WMISpoolerFlags");
        }
        /// <summary>
        /// Called to get the value of the spooler flags, DalroTo defined
        /// </summary>
        /// <returns>-1 if there was an error, the DWORD value otherwise</returns>
        public int GetSpoolerFlagsValue()
        {
            // inParams gets its HKEY_LOCAL_MACHINE hive before the branch, but only the registry
            // branch below invokes the method with it.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMISpoolerFlags.cpp", 33, "Entering WMISpoolerFlags::GetSpoolerFlagsValue");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("GetDWORDValue");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = 0x80000002u; //HKEY_LOCAL_MACHINE

                // The server's OS version decides which store holds the flags, so the same integer
                // means event-log states on one host and a raw registry DWORD on another.
                bool bLoggingInEventLog = WMIMethods.IsServer2008R2OrAbove(m_server);

                if (bLoggingInEventLog)
                {
                    // Starting at 0 means a log that is disabled, or that has an unexpected type,
                    // leaves its bit clear.
                    int flagsBitmap = 0;

                    using EventLogSession eventLogSession = new EventLogSession(m_server);

                    // The name and configuration variables are reused by the three blocks below,
                    // one log at a time.
                    String eventLogName = null;
                    EventLogConfiguration eventLogConfiguration = null;

                    // Each log is read in its own try; a failure on any of them returns -1 at
                    // once, and bits already gathered from earlier logs are discarded.
                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Admin";

                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        // The type check makes sure the named log is the administrative one before
                        // its state is trusted; on a mismatch the bit stays clear and only a
                        // warning is logged, so the method still returns a bitmap instead of -1.
                        if (eventLogConfiguration.LogType == EventLogType.Administrative)
                        {
                            if (eventLogConfiguration.IsEnabled)
                                flagsBitmap |= 1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGADMIN_BIT;

                            // The Info message is written whether or not the log is enabled, so
                            // the debug log records the state that was seen.
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 67, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' is {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 74, "'{0}' on '{1}' is not an administrative log! No configuration was read.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 81, "Failed to retrieve administrative print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return WMISpoolerFlags.SPOOLER_FLAGS_ERROR;
                    }

                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Operational";

                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        // Same pattern as the Admin block, contributing bit 1 (value 2) when the
                        // Operational log is enabled.
                        if (eventLogConfiguration.LogType == EventLogType.Operational)
                        {
                            if (eventLogConfiguration.IsEnabled)
                                flagsBitmap |= 1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGOPERATIONAL_BIT;

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 98, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' is {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 105, "'{0}' on '{1}' is not an operational log! No configuration was read.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 112, "Failed to retrieve operational print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return WMISpoolerFlags.SPOOLER_FLAGS_ERROR;
                    }

                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Debug";

                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        // Same pattern again, contributing bit 2 (value 4) when the Debug log is
                        // enabled.
                        if (eventLogConfiguration.LogType == EventLogType.Debug)
                        {
                            if (eventLogConfiguration.IsEnabled)
                                flagsBitmap |= 1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGDEBUG_BIT;

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 130, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' is {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 137, "'{0}' on '{1}' is not a debug log! No configuration was read.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 144, "Failed to retrieve debug print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return WMISpoolerFlags.SPOOLER_FLAGS_ERROR;
                    }

                    // For example, Admin enabled, Operational disabled and Debug enabled gives 1 |
                    // 0 | 4 = 5. Only bits 0 to 2 can be set on this path.
                    return flagsBitmap;
                }
                else
                {
                    // On older hosts the whole flags value lives in this single registry DWORD,
                    // and no bit layout is applied to it.
                    inParams["sSubKeyName"] = "SYSTEM\\CurrentControlSet\\Control\\Print\\Providers";
                    inParams["sValueName"] = "EventLog";

                    //call it
                    ManagementBaseObject MethodOut = m_mc.InvokeMethod("GetDWORDValue", inParams, null);

                    // A missing value leaves uValue null and the unboxing cast throws. A stored
                    // value above Int32.MaxValue makes Convert.ToInt32 throw OverflowException.
                    // The outer catch turns both cases into -1.
                    return Convert.ToInt32((UInt32)MethodOut["uValue"]);
                }
            }
            catch (Exception e)
            {
                // Failures from the OS-version check, the WMI call or the conversion all end here.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 161, "GetSpoolerFlagsValue failed: " + e.Message + "\r\n" + e.StackTrace);
                return WMISpoolerFlags.SPOOLER_FLAGS_ERROR;
            }
        }
        /// <summary>
        /// Called to set the DalroTo defined spooler flags based upon the given value
        /// </summary>
        /// <param name="FlagsValue">The DWORD value to set in the registry</param>
        /// <returns>TRUE if they were successfully set, FALSE otherwise</returns>
        public bool SetSpoolerFlagsValue(int FlagsValue)
        {
            // Mirrors GetSpoolerFlagsValue: on newer hosts bits 0 to 2 of FlagsValue switch the
            // three logs on or off, and otherwise the whole value is written to the registry
            // DWORD.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "WMISpoolerFlags.cpp", 170, "Entering WMISpoolerFlags::SetSpoolerFlagsValue");
            try
            {
                //get the input params
                ManagementBaseObject inParams = m_mc.GetMethodParameters("SetDWORDValue");
                //set the params for the method, see the WMI descriptors
                inParams["hDefKey"] = 0x80000002u; //HKEY_LOCAL_MACHINE

                // The same OS check as in the read path, so a value read with GetSpoolerFlagsValue
                // is written back to the store it came from.
                bool bLoggingInEventLog = WMIMethods.IsServer2008R2OrAbove(m_server);

                if (bLoggingInEventLog)
                {
                    using EventLogSession eventLogSession = new EventLogSession(m_server);

                    String eventLogName = null;
                    EventLogConfiguration eventLogConfiguration = null;

                    // The logs are changed in order Admin, Operational, Debug, each saved
                    // separately. If a later one fails, false is returned although the earlier
                    // logs already keep their new state.
                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Admin";
                        
                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        if (eventLogConfiguration.LogType == EventLogType.Administrative)
                        {
                            // For example, FlagsValue 6 (binary 110) disables Admin (bit 0 clear)
                            // and enables Operational and Debug. Bits above 2 have no effect on
                            // this path.
                            eventLogConfiguration.IsEnabled = (FlagsValue & (1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGADMIN_BIT)) != 0;

                            // Assigning IsEnabled only changes the local configuration object;
                            // SaveChanges is what applies it to the log on the server.
                            eventLogConfiguration.SaveChanges();

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 208, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            // A type mismatch changes nothing but does not fail the call, so the
                            // method can still return true.
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 215, "'{0}' on '{1}' is not an administrative log! No changes were made.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 222, "Failed to configure administrative print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return false;
                    }

                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Operational";

                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        if (eventLogConfiguration.LogType == EventLogType.Operational)
                        {
                            // Bit 1 (value 2) decides the Operational log's state.
                            eventLogConfiguration.IsEnabled = (FlagsValue & (1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGOPERATIONAL_BIT)) != 0;

                            eventLogConfiguration.SaveChanges();

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 245, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 252, "'{0}' on '{1}' is not an operational log! No changes were made.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 259, "Failed to configure operational print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return false;
                    }

                    try
                    {
                        eventLogName = "Microsoft-Windows-PrintService/Debug";

                        eventLogConfiguration = new EventLogConfiguration(eventLogName, eventLogSession);
                        if (eventLogConfiguration.LogType == EventLogType.Debug)
                        {
                            // Bit 2 (value 4) decides the Debug log's state.
                            eventLogConfiguration.IsEnabled = (FlagsValue & (1 << WMISpoolerFlags.SPOOLER_FLAGS_2008R2_LOGDEBUG_BIT)) != 0;

                            eventLogConfiguration.SaveChanges();

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "WMISpoolerFlags.cpp", 282, "Spooler logging for 2008 R2 and higher: EventLog '{0}' on '{1}' {2}.", eventLogName, m_server, eventLogConfiguration.IsEnabled ? "enabled" : "disabled");
                        }
                        else
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "WMISpoolerFlags.cpp", 289, "'{0}' on '{1}' is not a debug log! No changes were made.", eventLogName, m_server);
                        }
                        eventLogConfiguration.Dispose();
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 296, "Failed to configure debug print-spooler-event-log-config: " + e.Message + "\r\n" + e.StackTrace);
                        return false;
                    }
                }
                else
                {
                    // Unlike the event-log path, all bits of FlagsValue are stored here, so values
                    // other than 0 to 7 survive a later read.
                    inParams["sSubKeyName"] = "SYSTEM\\CurrentControlSet\\Control\\Print\\Providers";
                    inParams["sValueName"] = "EventLog";
                    // FlagsValue is passed as a boxed int into a uint32 parameter; a refused
                    // write returns false.
                    inParams["uValue"] = FlagsValue;
                    //call it
                    ManagementBaseObject MethodOut = m_mc.InvokeMethod("SetDWORDValue", inParams, null);
                    // StdRegProv reports success as ReturnValue 0; any other value means the write
                    // did not happen.
                    if (0 != Convert.ToUInt32(MethodOut["ReturnValue"]))
                        return false;
                }

                // Reached on the event-log path even when some logs were skipped for having an
                // unexpected type.
                return true;
            }
            catch (Exception e)
            {
                // Errors from the OS check, the session or the WMI call land here and are reported
                // as false.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "WMISpoolerFlags.cpp", 311, "SetSpoolerFlagsValue failed: " + e.Message + "\r\n" + e.StackTrace);
                return false;
            }
        }
    }
}
