/*
 * Reads a server's spooler logging flags and print tracking settings through WMI helpers and
 * writes them as rows into a shared settings ListView. Each Get method stores its results in
 * fields, and the matching Display method only reads those fields. So GetSpoolerFlags must run
 * before DisplaySpoolerFlags, and GetTrackingInfo before DisplayTrackingInfo. On Windows Server
 * 2008 R2 the flags are not read, and the display shows two grayed rows naming log channels
 * without a status. Rows are placed in the two ListViewGroups given to the constructor.
 */
using System;
using System.Text;
using System.ServiceProcess;

using Microsoft.ManagementConsole;
using Microsoft.Win32;
using System.Security.Principal;
using System.DirectoryServices;
using System.Windows.Forms;
using System.Management;
using System.Drawing;

using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    public class ServerSettings
    {   
        /// <summary>
        /// Keeps references to the caller's list view and groups rather than building its own. The
        /// status strings start empty, so displaying flags before reading them leaves the status
        /// cells blank.
        /// </summary>
        public ServerSettings(string Server, ListView listView_Settings, ListViewGroup GroupSpoolerFlags, ListViewGroup GroupTracking, bool IsWindows2008R2)
        {
            m_Server = Server;
            m_listView_Settings = listView_Settings;
            m_IsWindows2008R2 = IsWindows2008R2;

            m_SpoolerErrorStatus = "";
            m_SpoolerWarningStatus = "";
            m_SpoolerInformationStatus = "";
            m_strTrackingPassword = "";
            m_SpoolerFlagsValue = 0;
            m_TrackingInfo = null;

            m_GroupSpoolerFlags = GroupSpoolerFlags;
            m_GroupTracking = GroupTracking;
        }

        public void GetSpoolerFlags()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ServerSettings.cpp", 47, "Entering ServerSettings::GetSpoolerFlags");

            // On this path the status fields keep their earlier values, but DisplaySpoolerFlags
            // does not read them for 2008 R2.
            if (m_IsWindows2008R2)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "ServerSettings.cpp", 52, "Spooler flags are not supported for Windows Server 2008 R2");
            }
            else
            {
                // Every status starts as "off", so any bit that is not set below leaves its row
                // reading off.
                m_SpoolerErrorStatus = LocalizedResources.GetString("STRING_off");
                m_SpoolerWarningStatus = LocalizedResources.GetString("STRING_off");
                m_SpoolerInformationStatus = LocalizedResources.GetString("STRING_off");

                WMISpoolerFlags wmiSpoolerFlags = new WMISpoolerFlags(m_Server);
                int nSpoolerFlags = wmiSpoolerFlags.GetSpoolerFlagsValue();
                m_SpoolerFlagsValue = nSpoolerFlags;

                // SPOOLER_FLAGS_ERROR is the value that marks a failed read; in that case all
                // three rows show the error text instead of on or off.
                if (WMISpoolerFlags.SPOOLER_FLAGS_ERROR != nSpoolerFlags)
                {
                    // Only the low byte of the value is tested. On a little-endian machine
                    // bytes[0] holds the lowest eight bits. For example, a value of 5 (binary 101)
                    // sets error to on, leaves warning off and sets information to on.
                    byte[] bytes = BitConverter.GetBytes(nSpoolerFlags);
                    
                    if(0 != (bytes[0] & 1))
                        m_SpoolerErrorStatus = LocalizedResources.GetString("STRING_on");

                    if(0 != (bytes[0] & 2))
                        m_SpoolerWarningStatus = LocalizedResources.GetString("STRING_on");

                    if(0 != (bytes[0] & 4))
                        m_SpoolerInformationStatus = LocalizedResources.GetString("STRING_on");
                }
                else
                {
                    m_SpoolerErrorStatus = LocalizedResources.GetString("STRING_Error");
                    m_SpoolerWarningStatus = LocalizedResources.GetString("STRING_Error");
                    m_SpoolerInformationStatus = LocalizedResources.GetString("STRING_Error");
                }
            }
        }

        public void DisplaySpoolerFlags()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ServerSettings.cpp", 90, "Entering ServerSettings::DisplaySpoolerFlags");
            // set up a data structure for the listview control
            string[] errorRow = new string[3];
            // Each row has three cells. Only cell 1 (the label) and cell 2 (the status) are filled
            // here; cell 0 is never set.
            string[] warningRow = new string[3];
            string[] informationRow = new string[3];

            // spooler flags
            if (m_IsWindows2008R2)
            {
                // For 2008 R2 the labels name the Admin and Operational log channels. The
                // information row gets an empty label and is not added later.
                errorRow[1] = LocalizedResources.GetString("STRING_Spooler2008R2_LogFlag_Admin");
                warningRow[1] = LocalizedResources.GetString("STRING_Spooler2008R2_LogFlag_Operational");
                informationRow[1] = "";
            }
            else
            {
                errorRow[1] = LocalizedResources.GetString("STRING_SpoolerErrorFlag");
                warningRow[1] = LocalizedResources.GetString("STRING_SpoolerWarningFlag");
                informationRow[1] = LocalizedResources.GetString("STRING_SpoolerInformationFlag");
            }

            if (!m_IsWindows2008R2)
            {
                // display the current flags
                errorRow[2] = m_SpoolerErrorStatus;
                warningRow[2] = m_SpoolerWarningStatus;
                informationRow[2] = m_SpoolerInformationStatus;

                // The rows are added in the order error, warning, information, all with image
                // index 5 in the spooler flags group.
                m_listView_Settings.Items.Add(new ListViewItem(errorRow, 5, m_GroupSpoolerFlags));
                m_listView_Settings.Items.Add(new ListViewItem(warningRow, 5, m_GroupSpoolerFlags));
                m_listView_Settings.Items.Add(new ListViewItem(informationRow, 5, m_GroupSpoolerFlags));
            }
            else
            {
                // set color of grayed out items
                Color colorBackground = m_listView_Settings.BackColor;
                Color colorGray = Color.Gray;

                // display info for unsupported flags
                m_listView_Settings.Items.Add(new ListViewItem(errorRow, 5, colorGray, colorBackground, m_listView_Settings.Font, m_GroupSpoolerFlags));
                m_listView_Settings.Items.Add(new ListViewItem(warningRow, 5, colorGray, colorBackground, m_listView_Settings.Font, m_GroupSpoolerFlags));
            }
        }

        /// <summary>
        /// Caches the helper's array for DisplayTrackingInfo and also returns it to the caller.
        /// </summary>
        public string[] GetTrackingInfo()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ServerSettings.cpp", 164, "Entering ServerSettings::GetTrackingInfo");
            string[] trackingInfo = WMITrackingHelper.GetTrackingInfo(m_Server);
            m_TrackingInfo = trackingInfo;

            return trackingInfo;
        }

        public void DisplayTrackingInfo()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "ServerSettings.cpp", 175, "Entering ServerSettings::DisplayTrackingInfo");

            // set up a data structure for the listview control
            string[] row = new string[3];

            // Cell 0 of the tracking array is the status. If it is null or empty, a single error
            // row is shown, and no server or database rows are added.
            if (string.IsNullOrEmpty(m_TrackingInfo[0]))
            {
                row[1] = LocalizedResources.GetString("STRING_Status");
                row[2] = LocalizedResources.GetString("STRING_Error");
                m_listView_Settings.Items.Add(new ListViewItem(row, 5, m_GroupTracking));
            }
            else
            {
                row[1] = LocalizedResources.GetString("STRING_Status");
                row[2] = m_TrackingInfo[0];
                m_listView_Settings.Items.Add(new ListViewItem(row, 5, m_GroupTracking));

                // TargetServer
                if (!string.IsNullOrEmpty(m_TrackingInfo[1]))
                {
                    row[1] = LocalizedResources.GetString("STRING_DatabaseServer");
                    row[2] = m_TrackingInfo[1];
                    m_listView_Settings.Items.Add(new ListViewItem(row, 5, m_GroupTracking));
                }

                // Database
                if (!string.IsNullOrEmpty(m_TrackingInfo[2]))
                {
                    row[1] = LocalizedResources.GetString("STRING_Database");
                    row[2] = m_TrackingInfo[2];
                    m_listView_Settings.Items.Add(new ListViewItem(row, 5, m_GroupTracking));
                }
            }

            // A width of -2 asks the list view to size each column to fit its header and contents,
            // after all rows have been added.
            int i=0;
            while (i < m_listView_Settings.Columns.Count)
            {
                m_listView_Settings.Columns[i].Width = -2;
                i++;
            }
        }

        // variables
        private string m_Server = null;
        private ListView m_listView_Settings = null;
        private bool m_IsWindows2008R2 = false;
        private string m_SpoolerErrorStatus = null;
        private string m_SpoolerWarningStatus = null;
        private string m_SpoolerInformationStatus = null;
        private string m_strTrackingPassword = null;
        private int m_SpoolerFlagsValue = 0;
        /// <summary>
        /// Filled by GetTrackingInfo. DisplayTrackingInfo reads index 0 as the status, index 1 as
        /// the database server and index 2 as the database.
        /// </summary>
        private string[] m_TrackingInfo = null;

        ListViewGroup m_GroupSpoolerFlags = null;
        ListViewGroup m_GroupTracking = null;
    }
}
