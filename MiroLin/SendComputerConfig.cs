/*
 * Copies the spooler event flags, tracking status with its connection string and SQL password,
 * license server address and ThinShare flags of one source server to computers picked from Active
 * Directory. SendConfig shows the computer picker, starts a BackgroundWorker with the picked items
 * and blocks in a modal progress dialog until the worker completes. The worker expands groups into
 * computer names with AddChildren and reads the source settings once with GetLocalComputerConfig.
 * It may prompt for a SQL password, then calls SendConfigToComputer per target, which snapshots
 * that target first and rolls it back on failure or cancel. Results return through fields:
 * m_actRetValue carries a code from 0 to 4 and m_failedServer the names that failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using DalroTo.Common.UIComponents.ObjectPicker;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// SendConfig resets m_failedServer and builds a new worker and progress form on each call, so
    /// one instance can run several sends one after another. The fields are written on the worker
    /// thread and read by SendConfig once the dialog loop ends; they carry no locking.
    /// </summary>
    public class SendComputerConfig
    {
        /// <summary>
        /// Created anew by InitBackgroundWorker for each SendConfig call. SendConfigToComputer
        /// tests it for null before reading CancellationPending, while AddChildren and
        /// OnBackgroundWorker_DoWork read it directly and so need it set.
        /// </summary>
        private BackgroundWorker m_brWorker;
        /// <summary>
        /// Computer whose settings GetLocalComputerConfig reads and every target receives.
        /// </summary>
        private string m_SourceServer;
        /// <summary>
        /// SQL password from GetPassword, set just before the send loop and cleared to empty after
        /// it; SendConfigToComputer sends it after the connection string only when it is not empty.
        /// </summary>
        private string m_Password;
        /// <summary>
        /// Names of targets reported as failed, each followed by "\n", e.g. "PC2\nPC4\n"; the
        /// worker clears it at the start of each run and SendConfig hands it back through connSt.
        /// </summary>
        private string m_failedServer;
        /// <summary>
        /// When true the spooler event flags are neither read from source or target, nor sent, nor
        /// restored.
        /// </summary>
        private bool m_spoolerFlagsReadOnly;
        /// <summary>
        /// Only NONE lets the connection string and password be sent; ACTIVE and PASSIVE also stop
        /// tracking status 6 from being sent.
        /// </summary>
        private CLUSTER_STATE m_ClusterState;
        /// <summary>
        /// Reset by InitBackgroundWorker and set by RunWorkerCompleted when the worker finished as
        /// cancelled.
        /// </summary>
        private bool m_wasCanceled;
        /// <summary>
        /// Set by RunWorkerCompleted when DoWork threw or left a non-null Result, which DoWork does
        /// when resolving a picked item threw.
        /// </summary>
        private bool m_hasFailed;
        /// <summary>
        /// Modal dialog that SendConfig shows in a loop; RunWorkerCompleted sets its DialogResult
        /// to OK to end that loop.
        /// </summary>
        private FormProgress m_Progress;
        /// <summary>
        /// Set only by the first constructor; when it is a Control, DoWork runs GetPassword on that
        /// control's thread through Invoke, otherwise on the worker thread.
        /// </summary>
        private IFormViewControl m_ParentControl;
        /// <summary>
        /// Result code: 0 every target succeeded, 1 some failed, 2 none succeeded or no code was
        /// set, 3 nothing picked, cancelled or no password given, 4 source settings unreadable.
        /// Written by the worker and read by SendConfig after the dialog closes.
        /// </summary>
        private int m_actRetValue;
        private Microsoft.ManagementConsole.Advanced.Console m_snapinConsole;
                
        /// <summary>
        /// Stores the source server and modes, then initialises localized resources and throws when
        /// that fails, so no instance exists without them. m_Password and m_failedServer start as
        /// empty strings so later concatenation and IsNullOrEmpty tests never meet null.
        /// </summary>
        public SendComputerConfig(String server, bool spoolerFlagsReadOnly, CLUSTER_STATE clusterstate, IFormViewControl parentControl)
        {
            m_SourceServer = server;
            m_Password = "";
            m_failedServer = "";
            m_spoolerFlagsReadOnly = spoolerFlagsReadOnly;
            m_ClusterState = clusterstate;
            m_ParentControl = parentControl;                    
            
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 48, "Entering SendComputerConfig::SendComputerConfig");

            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }        
        }

        /// <summary>
        /// Same as the first constructor but leaves m_ParentControl null, so a password prompt
        /// during a run is shown from the worker thread.
        /// </summary>
        public SendComputerConfig(String server, bool spoolerFlagsReadOnly, CLUSTER_STATE clusterstate)
        {
            m_SourceServer = server;
            m_Password = "";
            m_failedServer = "";
            m_spoolerFlagsReadOnly = spoolerFlagsReadOnly;
            m_ClusterState = clusterstate;

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 29, "Entering SendComputerConfig::SendComputerConfig");

            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }            
        }
        
        //*****************************************************

        public Int32 SendConfig(Microsoft.ManagementConsole.Advanced.Console messageTarget, out string connSt)
        {
            
            // Blocks the calling thread for the whole operation: picker, worker start, then the
            // modal progress loop. Returns m_actRetValue; connSt receives m_failedServer, or the
            // newline-joined picked names when no failure was recorded. Example: picked PC1 and
            // PC2, PC2 fails, so it returns 1 with connSt "PC2\n"; both succeed, so it returns 0
            // with connSt "PC1\nPC2".
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 61, "Entering SendComputerConfig::SendConfig");

            m_failedServer = "";
            ComputerPicker objComputerPicker = new ComputerPicker(false);
            Process curProcess = Process.GetCurrentProcess();
            m_snapinConsole = messageTarget;
            
            // Default code 2, kept when the worker ends without setting one, e.g. when it throws
            // because localization fails on its thread.
            m_actRetValue = 2;
            connSt = "";
            // Picked names joined by "\n" with no trailing separator; used only to fill connSt
            // when no failure list exists.
            string SendServer = String.Empty;
            try
            {
                ObjectPicker.ADItem[] selectedADItems = objComputerPicker.ShowComputerPickerAD(curProcess.MainWindowHandle);
                // A null array means the picker closed without a choice: code 3 and an empty
                // connSt, with no worker started.
                if (selectedADItems != null)
                {
                    foreach (ObjectPicker.ADItem item in selectedADItems)
                    {
                        if (SendServer.Length > 0)
                        {
                            SendServer += "\n";
                        }
                        SendServer += item.Name;
                    }

                    
                    // Both exist before RunWorkerAsync so the completion handler can close the
                    // dialog and the cancel button can reach this run's worker.
                    InitBackgroundWorker();                    
                    InitProgressForm();                    
                    // The picked items reach DoWork as e.Argument; the worker resolves groups into
                    // computer names itself, so SendServer lists a group under its own name, not
                    // its members.
                    this.m_brWorker.RunWorkerAsync(selectedADItems);
                    // Cancel closes the dialog at once (Abort); it is shown again until the
                    // worker has stopped, so the result below is the worker's.
                    while (this.m_Progress.ShowDialog() != DialogResult.OK && this.m_brWorker.IsBusy) { }
                } 
                else
                {                    
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 94, "No machine selected");
                    
                    return 3;
                }
            }
            catch (Exception e)
            {
                
                // Reached when the picker, the worker setup or the dialog throws; the code is
                // forced to 2 and connSt is filled the same way as on the normal path.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 100, "Fail to open ComputerPicker: " + e.ToString());
                m_actRetValue = 2;
                if(string.IsNullOrEmpty(m_failedServer)) m_failedServer = SendServer;
                connSt = m_failedServer;
                return m_actRetValue;
            }
            
            if(string.IsNullOrEmpty(m_failedServer)) m_failedServer = SendServer;
            
            connSt = m_failedServer;
            return m_actRetValue;
        }

        //*****************************************************

        private void AddChildren(string strAdRoot, string strEntryPath, List<string> ChildrenList)
        {
            // Walks depth first: a computer entry adds its name to ChildrenList, a group recurses
            // into each distinguished name in its "member" property, prefixed with strAdRoot to
            // form a path, and any other class adds nothing. Names are not deduplicated, so a
            // computer reached through two groups is listed, and later configured, twice.
            DirectoryEntry entry = null;            
            
            // A pending cancel stops before the entry is opened; the group loop also checks after
            // each member so a cancel ends the walk between members.
            if(!this.m_brWorker.CancellationPending)
            {
                try
                {
                    // Only the constructor is guarded here; reading SchemaClassName, Name or
                    // Properties below can throw too, and such exceptions leave this method up to
                    // the catch in OnBackgroundWorker_DoWork, which ends that picked item's walk.
                    entry = new DirectoryEntry(strEntryPath);
                }
                catch (System.Exception e)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 141, String.Format("AddChildren failed with {0}, EntryPath was {1}", e.Message, strEntryPath));
                }

                if (entry != null)
                {
                    // Lower-cased so the schema class comparisons below ignore case.
                    string strClassType = entry.SchemaClassName.ToLower();

                    if (strClassType.CompareTo("computer") == 0)
                    {
                        // remove the prefix "CN=" from the entry
                        if (entry.Name.Length > 3)
                        {
                            // Example: Name "CN=PC1" is longer than three characters with '=' at
                            // index 2, so "PC1" is added; a name of three characters or fewer, or
                            // without '=' at index 2, is added unchanged.
                            if (entry.Name[2] == '=')
                            {
                                ChildrenList.Add(entry.Name.Substring(3));

                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 156, String.Format("Add Computer {0}", entry.Name.Substring(3)));
                            }
                            else
                            {
                                ChildrenList.Add(entry.Name);

                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 161, String.Format("Add Computer {0}", entry.Name));
                            }
                        }
                        else
                        {
                            ChildrenList.Add(entry.Name);

                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 167, String.Format("Add Computer {0}", entry.Name));
                        }
                    }
                    else
                        if (strClassType.CompareTo("group") == 0)
                        {
                            foreach (object property in entry.Properties["member"])
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 177, String.Format("Found group {0}", strClassType));
                                AddChildren(strAdRoot, strAdRoot + property.ToString(), ChildrenList);

                                if(this.m_brWorker.CancellationPending)
                                    break;
                            }
                        }

                    // Disposed once its name or its members are read.
                    entry.Dispose();
                }
            }
        }

        //*****************************************************

        ///<summary>
        ///Send prames to all computer by wmi interface
        ///</summary>
        ///<param name="Computer">Computer name that should be queried</param>
        ///<remarks>---MT-SAVE---</remarks>
        private bool SendConfigToComputer(String computer, int SpoolerFlags, int TrackingStatus, String connSt, uint thinShare, LicenseServerAddress licAddr)
        {
            // Order: snapshot the target, then spooler flags, tracking status, connection string
            // and password, license server, ThinShare flags. After a failure every later step is
            // skipped except tracking status in modes 1, 2 and 5, and a pending cancel returns
            // false between steps. The finally block writes the snapshot back whenever failure is
            // set or a cancel is pending, early cancel returns included.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 364, "Entering SendComputerConfig::SendConfigToComputer");

            int TargetSpoolerFlags = 0;
            int TargetTrackingStatus = 0;
            String TargetTrackingConnStr = "";
            UInt32 TargetThinShare = 0;
            // The snapshot feeds the rollback in finally. This call is outside the try, so a read
            // failure returns false with no rollback, and an exception here leaves this method and
            // ends the worker run.
            if (!GetTargetComputerConfig(computer, out TargetSpoolerFlags, out TargetTrackingStatus, out TargetTrackingConnStr, out TargetThinShare))
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 377, "Settings on target computer could not be read. Computer: " + computer);
                return false;
            }

            // Set the spoolerflags and then the tracking status, they depend on each other
            // Then, set the connection string
            if(this.m_brWorker != null && this.m_brWorker.CancellationPending)
                return false;
                
            // The *_sent flags record which steps took effect so the rollback below restores only
            // what was changed, subject to its own gating.
            bool failure = false;
            bool spooler_flags_sent = false;
            bool tracking_status_sent = false;
            bool thinshare_flags_sent = false;

            try
            {
                if (!m_spoolerFlagsReadOnly)
                {
                    // An invalid source value returns false at once; failure is still false then,
                    // so finally rolls back only if a cancel is pending.
                    if (WMISpoolerFlags.SPOOLER_FLAGS_ERROR != SpoolerFlags)
                    {
                        try
                        {
                            WMISpoolerFlags wmi = new WMISpoolerFlags(computer);
                            if (!wmi.SetSpoolerFlagsValue(SpoolerFlags))
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 405, "Error occurred during sending the spooler event flags.");
                                failure = true;
                            }
                            else
                            {
                                spooler_flags_sent = true;
                            }

                        }
                        catch (Exception e)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 416, "Error occurred during sending the spooler event flags. Message:" + e);
                            failure = true;
                        }
                    }
                    else
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 423, "Spooler settings on the local machine are not valid");
                        return false;
                    }
                }

                if(this.m_brWorker != null && this.m_brWorker.CancellationPending)
                    return false;

                bool send_tracking_status = false;
                // Modes 1, 2 and 5 are sent even after a spooler failure; mode 6 only when nothing
                // failed and the source is not an active or passive cluster node. Any other mode
                // sends nothing, and then the connection string is skipped as well.
                switch (TrackingStatus)
                {
                    case 2: // TRACKING_STATUS_FULL
                    case 1: // TRACKING_STATUS_COUNTER
                    case 5: // TRACKING_STATUS_COUNTER_ONLINE
                    {
                        // perform always
                        send_tracking_status = true;
                        break;
                    }
                    case 6: // TRACKING_STATUS_COUNTER_ONLINE_HANDOVER
                    {
                        send_tracking_status = !failure && CLUSTER_STATE.ACTIVE != m_ClusterState && CLUSTER_STATE.PASSIVE != m_ClusterState;
                        break;
                    }
                    default: // TRACKING_STATUS_NOT_SPECIFIED==0, TRACKING_STATUS_OFF==3, and TRACKING_STATUS_SP==4
                    {
                        break;
                    }
                }

                if (send_tracking_status)
                {                        
                    try
                    {
                        if(!WMITrackingHelper.SetTrackingStatus(computer, TrackingStatus, false))
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 451, "Error occurred during sending the tracking status.");
                            failure = true;
                        }
                        else
                        {
                            tracking_status_sent = true;
                        }
                    }
                    catch (Exception e)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 463, "Error occurred during sending the tracking status. Message:" + e);
                        failure = true;
                    }

                    //(CLUSTER_STATE::NONE == m_ClusterState) to avoid setting sql password from cluster ressource node
                    if (CLUSTER_STATE.NONE == m_ClusterState && !string.IsNullOrEmpty(connSt) && !failure)
                    {
                        try
                        {
                            // The connection string must be set before the password is sent; an
                            // empty m_Password, as after an integrated-security connection string,
                            // skips SetPassword.
                            WMIMethods wmiMethods = new WMITracking(computer);
                            if (!wmiMethods.SetConnectionString(connSt))
                            {
                                failure = true;                               
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(m_Password) && !wmiMethods.SetPassword(m_Password))
                                {
                                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 489, "SQL Password couldn't be set");
                                    failure = true;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 497, "Error occurred during sending the tracking connection string. Message:" + e);
                            failure = true;
                        }

                    }
                }

                if(this.m_brWorker != null && this.m_brWorker.CancellationPending)
                    return false;

                if (!failure)
                {
                    // A null address is only logged and does not set failure, so the ThinShare
                    // step still runs.
                    if (licAddr == null)
                    {
                        object[] v = { };
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 513, "Not sending License Server settings, because argment is null", v);
                    }                                        
                    else
                    {
                        try
                        {
                            LicenseServerHelper lic = new LicenseServerHelper(computer);
                            lic.SetLicenseServerAddress(licAddr.address, licAddr.port, licAddr.mngntUrl);
                            // Success is judged by reading the address back and comparing it with
                            // Equals; a mismatch throws into the catch below, which sets failure.
                            bool setSuccessful = licAddr.Equals(lic.GetLicenseServerAddress());
                            if (!setSuccessful)
                            {
                                throw new Exception("License Server settings were not set!");
                            }                        
                        }
                        catch (Exception ex)
                        {
                            object[] ad = new object[1];
                            ad[0] = ex.Message;
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 529, "Error occurred during sending the License Server settings. Message: {0}", ad);
                            failure = true;
                        }
                    }
                }

                if(this.m_brWorker != null && this.m_brWorker.CancellationPending)
                    return false;

                if (!failure)
                {
                    try
                    {
                        ThinShareHelper ts = new ThinShareHelper(computer);
                        ts.SetThinShareSettings(thinShare);
                        // Same read-back check as the license address: thinshare_flags_sent is
                        // true only when the value read equals the one sent.
                        thinshare_flags_sent = ts.GetThinShareSettings() == thinShare;
                        if (!thinshare_flags_sent)
                        {
                            throw new Exception("ThinShare flags were not set!");
                        }
                    }
                    catch (Exception ex)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 555, "Error occurred during sending the ThinShare flags. Message: {0}", ex.Message);
                        failure = true;
                    }
                }

                // The return value is fixed here, before finally runs its rollback.
                return !failure;
            }
            finally 
            {
                // Each restore step logs its own error and carries on, so a failed restore does
                // not change the value already returned.
                if (failure || (this.m_brWorker != null && this.m_brWorker.CancellationPending))
                {
                    bool any_settings_revert_failure = false;

                    // Spooler flags are restored whenever they were in scope, even if sending them
                    // failed.
                    if (!m_spoolerFlagsReadOnly && WMISpoolerFlags.SPOOLER_FLAGS_ERROR != SpoolerFlags)
                    {
                        try
                        {
                            WMISpoolerFlags wmi = new WMISpoolerFlags(computer);
                            if (!wmi.SetSpoolerFlagsValue(TargetSpoolerFlags))
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 582, "Error occurred during restoring the spooler event flags.");
                            }
                        }
                        catch (Exception e)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 587, "Error occurred during restoring the spooler event flags. Message:" + e);
                        }
                    }

                    bool restore_tracking_status = false;
                    // While m_spoolerFlagsReadOnly is true the flags are never sent, so this branch is
                    // always taken in that mode. The full status (2) is then not restored, and
                    // neither are the connection string and ThinShare flags.
                    if (!spooler_flags_sent)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "SendComputerConfig.cpp", 594, "Send configuration aborted because spooler_flags_sent = false");
                        any_settings_revert_failure = true;
                    }
                    else if (!any_settings_revert_failure && (TrackingStatus == 2 /*TRACKING_STATUS_FULL*/))
                    {
                        restore_tracking_status = true;
                    }

                    // Modes 1, 5 and 6 restore the tracking status whether or not the spooler
                    // flags were sent; mode 2 only when they were. Example: mode 5, flags and
                    // status sent, connection string fails: flags, status and connection string
                    // are restored, and ThinShare, never sent, is left alone.
                    switch (TrackingStatus)
                    {
                        case 1: // TRACKING_STATUS_COUNTER:
                        case 5: // TRACKING_STATUS_COUNTER_ONLINE
                        case 6: // TRACKING_STATUS_COUNTER_ONLINE_HANDOVER
                        {
                            restore_tracking_status = true;
                            break;
                        }
                    }

                    if (restore_tracking_status)
                    {
                        // reset tracking status
                        try
                        {
                            if (!WMITrackingHelper.SetTrackingStatus(computer, TargetTrackingStatus, true))
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 610, "Error occurred during restoring the tracking status.");
                            }
                        }
                        catch (Exception e)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 615, "Error occurred during restoring the tracking status. Message:" + e);
                        }

                        // Without a sent status the connection string and ThinShare restores are
                        // both skipped by raising any_settings_revert_failure.
                        if (!tracking_status_sent)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "SendComputerConfig.cpp", 620, "Send configuration aborted because tracking_status_sent = false");
                            any_settings_revert_failure = true;
                        }
                        else if (!any_settings_revert_failure && !string.IsNullOrEmpty(connSt))
                        {
                            // reset conn str
                            try
                            {
                                WMIMethods wmiMethods = new WMITracking(computer);
                                if (!wmiMethods.SetConnectionString(TargetTrackingConnStr))
                                {
                                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 633, "Error occurred while restoring the tracking connection string.");
                                }
                            }
                            catch (Exception e)
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 638, "Error occurred while restoring the tracking connection string. Message:" + e);
                            }
                        }
                    }


                    // ThinShare is restored only when it was confirmed sent; as it is the last
                    // step, with failure unset this means a cancel became pending after it.
                    if (!any_settings_revert_failure)
                    {
                        if (!thinshare_flags_sent)
                        {
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "SendComputerConfig.cpp", 647, "Send configuration aborted because thinshare_flags_sent = false");
                        }
                        else
                        {
                            try
                            {
                                ThinShareHelper ts = new ThinShareHelper(computer);
                                ts.SetThinShareSettings(TargetThinShare);
                            }
                            catch (Exception ex)
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 659, "Error occurred while restoring the thin share flags. Message: {0}", ex.Message);
                            }
                        } 
                    }
                }
            }
        }  

        private bool IsSQLServerAuth(string connStr)
        {
            
            // Returns false when any ';'-separated segment contains "Integrated Security", an
            // ordinal, case-sensitive substring test, and true otherwise. Example:
            // "Server=s;Integrated Security=SSPI" gives false, "Server=s;User ID=u" gives true.
            // Split always yields at least one segment, so an empty string gives true; the caller
            // passes only non-empty strings.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 673, "Entering SendComputerConfig::IsSQLServerAuth");

            bool hasIntegratedSecurity = false;
            char[] separator = { ';' };
            string[] connArr = connStr.Split(separator);
            int i = 0;
            if (0 < connArr.Length)
            {
                do 
                {
                    if (connArr[i].Contains("Integrated Security"))
                    {
                        hasIntegratedSecurity = true;
                    }
                    ++i;
                }
                while(i < connArr.Length);
                if (hasIntegratedSecurity) { return false; }
            }
            return true;
        }
                
        private bool GetLocalComputerConfig(out int SpoolerFlags, out int TrackingStatus, out string connSt, out uint thinShareFlags, out LicenseServerAddress licSrv)
        {
            
            // Reads the values to send from m_SourceServer and keeps going after each failure so
            // every problem is logged, returning false if any read failed; DoWork then sends
            // nothing and sets code 4. Defaults: SpoolerFlags -1, also left when spooler flags are
            // read-only, TrackingStatus 0, empty connSt, thinShare 0, license address null.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 258, "Entering SendComputerConfig::GetLocalComputerConfig");

            bool ret = true;
            SpoolerFlags = -1;
            TrackingStatus = 0;
            connSt = "";
            thinShareFlags = 0;
            licSrv = null;

            if (!m_spoolerFlagsReadOnly)
            {
                int value = new WMISpoolerFlags(m_SourceServer).GetSpoolerFlagsValue();
                SpoolerFlags = value;

                if (WMISpoolerFlags.SPOOLER_FLAGS_ERROR == value)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 276, "The spooler event flags request returned an error.");
                    ret = false;
                }

            }

            // The code takes the status as text from index 3 and the connection string from index
            // 4; an unparsable status leaves 0, which the switch reports as a second error.
            string[] TrackingInfo = WMITrackingHelper.GetTrackingInfo(m_SourceServer);
            try
            {
                TrackingStatus = Int32.Parse(TrackingInfo[3]);
            }
            catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 292, "Tracking status is faulty. Message: " + ex.Message);
                ret = false;
            }
            switch (TrackingStatus)
            {
                case 0: // TRACKING_STATUS_NOT_SPECIFIED:
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 299, "Tracking status error");
                    ret = false;
                    break;
                }
                case 2: // TRACKING_STATUS_FULL          
                case 1: // TRACKING_STATUS_COUNTER:
                case 5: // TRACKING_STATUS_COUNTER_ONLINE:                                    
                case 6: // TRACKING_STATUS_COUNTER_ONLINE_HANDOVER
                {
                    // Modes 2 and 5 need a connection string; 1 and 6 accept an empty one, and
                    // SendConfigToComputer then skips its connection string step.
                    connSt = TrackingInfo[4];
                    if (string.IsNullOrEmpty(connSt))
                    {
                        switch (TrackingStatus)
                        {
                            case 2: // TRACKING_STATUS_FULL
                            case 5: // TRACKING_STATUS_COUNTER_ONLINE
                            {
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 316, "tracking switched on but no a connection string");
                                ret = false;
                                break;
                            }
                        }
                    }
                    break;
                }
                // Modes such as 3 and 4 are only logged and do not make the result false;
                // SendConfigToComputer then sends no tracking settings for them.
                default:
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 325, "The tracking status is not valid to be sent");
                    break;
                }
            }

            try
            {
                // The license and ThinShare reads are each wrapped so an exception turns into a
                // false result instead of ending the worker.
                LicenseServerHelper lic = new LicenseServerHelper(m_SourceServer);
                licSrv = lic.GetLicenseServerAddress();                
            }
            catch (Exception ex)
            {
                object[] ax = new object[1];
                ax[0] = ex.Message;
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 337, "The ThinShare statis is not valid and cannot be sent: {0}", ax);
                ret = false;
            }

            try
            {
                ThinShareHelper ts = new ThinShareHelper(m_SourceServer);
                thinShareFlags = ts.GetThinShareSettings();                
            }
            catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 350, "The ThinShare statis is not valid and cannot be sent: {0}", ex.Message);
                ret = false;
            }

            return ret;
        }

        private bool GetTargetComputerConfig(String Computer, out int SpoolerFlags, out int TrackingStatus, out string connSt, out uint thinShareFlags)
        {
            // Snapshot of the target's current values for the rollback. Only a spooler flags error
            // makes it return false; exceptions from the tracking or ThinShare reads are not
            // caught here nor in SendConfigToComputer, so they end the run with e.Error set.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "SendComputerConfig.cpp", 197, "Entering SendComputerConfig::GetTargetComputerConfig");

            bool ret = true;
            SpoolerFlags = -1;
            TrackingStatus = 0;
            connSt = "";
         
            if(!m_spoolerFlagsReadOnly) 
            {
                // get spooler flags from target computer
                int value = new WMISpoolerFlags(Computer).GetSpoolerFlagsValue();
                SpoolerFlags = value;

                if (WMISpoolerFlags.SPOOLER_FLAGS_ERROR == value)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 216, "The spooler event flags request returned an error.");
                    ret = false;
                }
            }

            TrackingStatus = WMITrackingHelper.GetTrackingStatus(Computer, true);
            connSt = WMITrackingHelper.GetTrackingConnectionString(Computer);
            ThinShareHelper ts = new ThinShareHelper(Computer);            
            thinShareFlags = ts.GetThinShareSettings();
            
            return ret;
        }

        private String GetPassword(String connSt)
        {
            // Prompts until a non-empty password is entered or the dialog closes with anything but
            // OK; an empty OK shows a hint and reopens the dialog. Returns "" on cancel, which
            // DoWork treats as cancellation with code 3.
            String password = "";
            TrackingPasswordDlg pwDlg = new TrackingPasswordDlg(connSt);

            while (String.IsNullOrEmpty(password))
            {
                System.Windows.Forms.IWin32Window parent = null;

                try
                {                    
                    
                    // Each round gets its own temporary top-most owner, closed in finally even
                    // when ShowDialog throws.
                    parent = TopMostMessageBox.GenerateTopMostTemporaryParent();
                    if (pwDlg.ShowDialog(parent) == DialogResult.OK)
                    {
                        password = pwDlg.GetPassword();
                        if (String.IsNullOrEmpty(password))
                        {
                            TopMostMessageBox.Show(LocalizedResources.GetString("MESSAGE_TypeInPassword"),
                                LocalizedResources.GetString("TITLE_ROOTNODE"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        break;
                    }
                    
                }
                finally
                {
                    if (parent is Form) ((Form)parent).Close();
                }

            }

            // Keeps this instance reachable until the prompt loop has finished.
            System.GC.KeepAlive(this);
            return password;
        }


        //*****************************************************

        ///<summary>
        ///init backroundworker fpr threaded sending configuration
        ///</summary>
        ///<remarks>---MT-SAVE---</remarks>
        private void InitBackgroundWorker()
        {
            // A new worker per run, so no handlers from an earlier run stay attached.
            // WorkerSupportsCancellation must be true or CancelAsync throws
            // InvalidOperationException.
            this.m_brWorker = new BackgroundWorker();            
            this.m_brWorker.DoWork += new DoWorkEventHandler(OnBackgroundWorker_DoWork);
            this.m_brWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorker_RunWorkerCompleted);
            this.m_brWorker.ProgressChanged += new ProgressChangedEventHandler(OnBackgroundWorker_ProgressChanged);
            this.m_brWorker.WorkerReportsProgress = true;
            this.m_brWorker.WorkerSupportsCancellation = true;

            // Outcome flags start cleared for this run.
            this.m_wasCanceled = false;
            this.m_hasFailed = false;
        }
        
        ///<summary>
        ///init progress form fpr threaded sending configuration
        ///</summary>
        ///<remarks>---MT-SAVE---</remarks>
        private void InitProgressForm()
        {
            // The bar is a marquee because the worker never reports progress.
            this.m_Progress = new FormProgress();
            this.m_Progress.Text = LocalizedResources.GetString("PROGRESS_PleaseWait"); 
            this.m_Progress.TitleText = LocalizedResources.GetString("PROGRESS_SendConfig");
            this.m_Progress.ProgressBarStyle = ProgressBarStyle.Marquee;
            // The cancel button only requests cancellation; the worker stops at its next
            // CancellationPending check, and the loop in SendConfig reopens the form until it
            // does.
            this.m_Progress.CancelButtonPressedEvent += new EventHandler(this.OnFormProgress_CancelButtonPressedEvent);                        

        }

        #region event handling

        private void OnBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // important because we are on a different thread!
            TPLocal.SetCurrentUICulture(false);

            // These counts pick the result code after the send loop.
            int SuccessfulSends = 0;
            int FailedSends = 0;

            // Failure here throws, ending the run with e.Error and leaving code 2.
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }

            // Cleared so only this run's failures are reported.
            m_failedServer = "";

            string AdRoot = String.Empty;
            // array of items is passed by doworkeventhandler
            ObjectPicker.ADItem[] selectedADItems = (ObjectPicker.ADItem[])e.Argument;
            List<string> ServerList = new List<string>();

            
            foreach (ObjectPicker.ADItem item in selectedADItems)
            {
                try
                {
                    AdRoot = item.Path.Substring(0, item.Path.LastIndexOf("/") + 1);
                    AddChildren(AdRoot, item.Path,ServerList);                    
                }
                catch (System.Exception ex)
                {                    
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 767, ex.ToString());
                    
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "SendComputerConfig.cpp", 768, String.Format("AddChildren started with AdRoot: {0} and Path: {1}", AdRoot, item.Path));                    
                    // A non-null Result marks the run as failed in RunWorkerCompleted, yet the
                    // loop goes on with the other items and the targets found are still sent.
                    e.Result = "failed";
                }

                if (this.m_brWorker.CancellationPending)
                {
                    // e.Cancel marks the run as cancelled in RunWorkerCompleted. Nothing was sent:
                    // 3, not every target reported as failed.
                    e.Cancel = true;
                    m_actRetValue = 3;
                    break;
                }
            }
            // Checked again because a cancel may arrive after the last item, past the break inside
            // the loop.
            if(!this.m_brWorker.CancellationPending)
            {
                
                Int32 SpoolerFlags = 0;
                Int32 TrackingStatus = 0;
                String connSt = "";
                uint thinShare = 0;
                LicenseServerAddress licAddr = null;
                // Read once and reused for every target.
                if (!GetLocalComputerConfig(out SpoolerFlags, out TrackingStatus, out connSt, out thinShare, out licAddr))
                {
                    m_actRetValue = 4;
                }
                else
                {
                    // GET SQL PASSWORD
                    if (TrackingStatus == 2 || TrackingStatus == 5) 
                    {                        
                        if (!string.IsNullOrEmpty(connSt))
                        {
                            if (IsSQLServerAuth(connSt))
                            {
                                // Shown on the console's thread (the parent control's): a form needs a UI thread.
                                String pw = m_ParentControl is Control ? (String)((Control)m_ParentControl).Invoke(new Func<String, String>(GetPassword), connSt) : GetPassword(connSt);
                                m_Password = pw;
                                if (String.IsNullOrEmpty(pw))
                                {
                                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 814, "Sending configuration canceled");
                                    m_actRetValue = 3;
                                    // Returns before any target is contacted.
                                    return;
                                }
                            }
                            else
                            {
                                m_Password = "";
                            }
                        }
                        else
                        {
                            m_Password = "";
                        }
                    }
                    else
                    {
                        m_Password = "";
                    }
                
                    // Targets are handled one at a time in the order collected. After a cancel
                    // each remaining call returns false early, so those targets count as failed
                    // and are added to m_failedServer.
                    foreach (String activeComputer in ServerList)
                    {
                        if (!SendConfigToComputer(activeComputer, SpoolerFlags, TrackingStatus, connSt,thinShare,licAddr))
                        {
                            m_failedServer += activeComputer + "\n";
                            FailedSends++;
                        }
                        else
                        {
                            SuccessfulSends++;
                        }
                    }			
                    m_Password = "";
                
                    // Example: three targets, two succeed and one fails, give 1; all three succeed
                    // give 0; none succeed give 2.
                    if (SuccessfulSends == 0 )
                    {
                        // Cancelled before any target took the settings: not sent (3).
                        m_actRetValue = this.m_brWorker.CancellationPending ? 3 : 2;
                    } 
                    else 
                        if (FailedSends != 0) 
                        {
                            m_actRetValue = 1;
                        } 
                        else
                        {
                            m_actRetValue = 0;
                        }
                }
            }
                        
        }

        private void OnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises this on the synchronization context of the thread that
            // called RunWorkerAsync when one exists, here the thread running the dialog loop.
            if (e.Cancelled)
            {
	            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 894, "Send Config was canceled");
                this.m_wasCanceled = true;
            }
            else
                // Result throws when DoWork threw, so the error is looked at first.
                if (null != e.Error || null != e.Result)
                {
	                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 899, "Send Config failed");
                    this.m_hasFailed = true;
                }
                else
                {
	                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "SendComputerConfig.cpp", 904, "Send Config finished successfully");
                }
                // Set after every outcome, cancelled or not; the loop in SendConfig ends once
                // ShowDialog returns OK.
                this.m_Progress.DialogResult = DialogResult.OK; 
                        
        }

        private void OnBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // nothing to to, set text and title before calling ShowDialog
        }
        
        /// <summary>
        /// CancelAsync only sets CancellationPending; a WMI or directory call already running
        /// finishes before the worker notices it.
        /// </summary>
        private void OnFormProgress_CancelButtonPressedEvent(object sender, EventArgs e)
        {
            if (null != m_brWorker)
            {
                m_brWorker.CancelAsync();
            }
        }

        #endregion
    }
}
