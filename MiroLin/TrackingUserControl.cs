/*
 * A property page control that loads a server's tracking status and SQL connection string through
 * WMITrackingHelper, shows them in the form, and writes changes back through WMITracking. The
 * constructor reads the server state into the controls. The host then calls ReadGUIValues to copy
 * the controls into fields, ValidateConnectionSettings to check those fields, and Apply to send
 * status, connection string and password, with GetErrorMessage returning the text of the last
 * Apply failure. Two BackgroundWorkers list SQL Server instances and the databases of a chosen
 * instance off the UI thread, passing results back through e.Result and error text through fields.
 * The m_Init flag keeps writes made while loading from marking the page dirty or showing dialogs.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using System.Net;

namespace DalroTo.DotPrint.MiroLin 
{
	/// <summary>
	/// Property page control for the tracking database connection settings.
	/// </summary>
	public class TrackingUserControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		///  Get or Set the current "DalroTo Tracking Management" prop page.
		/// </summary>
		public PropertyPage m_ParentPropPage;

		/// <summary>
		/// Enumerates SQL Server instances; InitBackgroundWorkerServer replaces it on every Refresh
		/// click, and BTN_CancelSearch_Click checks whether it is busy.
		/// </summary>
		private BackgroundWorker m_brWorkerServer;
		/// <summary>
		/// Lists databases of the selected server; InitBackgroundWorkerDatabase replaces it each
		/// time a server entry is selected.
		/// </summary>
		private BackgroundWorker m_brWorkerDatabases;
		/// <summary>
		/// Machine whose tracking settings are read and written; every
		/// WMITrackingHelper/WMITracking call and the RemoteVersion use it.
		/// </summary>
		private string m_ServerName;
		/// <summary>
		/// Set only by CB_EnableDBConnect_CheckedChanged; Apply writes the tracking status to the
		/// server only when this is true.
		/// </summary>
		private bool m_TrackingStatusChanged;
		/// <summary>
		/// False during construction and true once the constructor has reached its end; handlers
		/// check it so loading code neither marks the page dirty nor shows dialogs, and the
		/// checkbox handler clears it briefly to undo a check without re-entering its own logic.
		/// </summary>
		private bool m_Init;
		/// <summary>
		/// Shown in the password box when a loaded connection string has a User ID; Apply sends a
		/// password only when the box text differs from this placeholder, so an untouched box
		/// causes no SetPassword call.
		/// </summary>
		private static string DefaultPasswordString = "********";
		private bool m_omitLicenseMessage;
		/// <summary>
		/// This and the next four fields hold the control values captured by ReadGUIValues;
		/// ValidateConnectionSettings and GetConnectionStringFromGUI read them rather than the
		/// controls, and WriteGUIValues copies them back.
		/// </summary>
		private string m_SqlServerName;
		private string m_SqlDatabaseName;
		private string m_TCPPort;
		private string m_UserName;
		private string m_Password;
		/// <summary>
		/// Queried through IsTrackingAllowed in the constructor and the checkbox handler to decide
		/// whether tracking may be switched on.
		/// </summary>
		private RemoteVersion m_Rmt;

		/// <summary>
		/// Captured from the radio buttons and checkboxes by ReadGUIValues and turned into
		/// connection string keys by GetConnectionStringFromGUI.
		/// </summary>
		private bool m_WindowsAuthenticationEnabled;
		private bool m_SQLServerAuthenticationEnabled;
		private bool m_EncryptionEnabled;
		private bool m_TrustServerCertificationEnabled;
		/// <summary>
		/// Starts from the server status, then follows the checkbox through
		/// CB_EnableDBConnect_CheckedChanged and ReadGUIValues; when false, Apply and
		/// ValidateConnectionSettings skip all connection settings.
		/// </summary>
		private bool m_TrackingEnabled;
		/// <summary>
		/// Both flags come from GetClusterSettings; both false stops the constructor early, and a
		/// false settings flag keeps GB_ConnectDB disabled and makes Apply skip writing the
		/// connection string.
		/// </summary>
		private bool m_TrackingStatusAvailable;
		private bool m_TrackingSettingsAvailable;
		/// <summary>
		/// True for status codes 5 and 6; the checkbox handler then warns when tracking is switched
		/// on.
		/// </summary>
		private bool m_noLicense;
		/// <summary>
		/// Raw status from the constructor, kept so CheckAfterConstructorCall can show its message
		/// after construction.
		/// </summary>
		private int m_TrackingStatusBuffer;

		/// <summary>
		///  Background worker variables
		/// </summary>
		private string m_ThreadServerError;

		/// <summary>
		/// Written on the database worker thread and read by its completion handler on the UI
		/// thread to decide whether to show an error dialog.
		/// </summary>
		private string m_ThreadDatabaseError;
		/// <summary>
		/// Failure text for the host, returned by GetErrorMessage; Apply clears it first and
		/// GetConnectionStringFromGUI may also set it.
		/// </summary>
		private string m_ThreadApplyError;
		private System.Windows.Forms.Button BTN_CancelSearch;
		private System.Windows.Forms.ComboBox COMBO_Database;
		private System.Windows.Forms.TextBox TEXTBOX_UserName;
		private System.Windows.Forms.Label LBL_DatabseName;
		private System.Windows.Forms.Button BTN_Refresh;
		private System.Windows.Forms.ComboBox COMBO_Server;
		private System.Windows.Forms.TextBox TEXTBOX_Password;
		private System.Windows.Forms.Label LBL_ServerName;
		private System.Windows.Forms.Label LBL_HeaderText;
		private System.Windows.Forms.ProgressBar PROGRESSBAR;
		private System.Windows.Forms.Label LBL_Searching;
		private System.Windows.Forms.GroupBox GB_Settings;
		private System.Windows.Forms.GroupBox GB_ConnectDB;
		private System.Windows.Forms.GroupBox GB_LogOnServer;
		private System.Windows.Forms.Label LBL_Password;
		private System.Windows.Forms.Label LBL_UserName;
		private System.Windows.Forms.RadioButton RB_SQLServerAuth;
		private System.Windows.Forms.RadioButton RB_WindowsAuth;
		private System.Windows.Forms.CheckBox CB_EnableDBConnect;
		private System.Windows.Forms.CheckBox CB_Encryption;
		private System.Windows.Forms.CheckBox CB_TrustServerCertification;
		private System.Windows.Forms.Label LBL_Port;
		private System.Windows.Forms.GroupBox groupBox_progress;
		private System.Windows.Forms.TextBox textBox_TCPPort;
		/// <summary>
		/// Disposed in OnDispose only when not null.
		/// </summary>
		private System.ComponentModel.Container components;


		/// <summary>
		///  Constructor
		/// </summary>
		/// <param name="parentPropertyPage">property page hosting this control</param>
		/// <param name="serverName">server to work with</param>
		public TrackingUserControl(PropertyPage parentPropertyPage, string serverName)
		{
            // Used for every message box (through ParentSheet) and to set the page's Dirty flag.
            m_ParentPropPage = parentPropertyPage;
            m_ServerName = serverName;
			m_TrackingStatusChanged = false;
			m_Init = false;
			// Built before the try block, so it exists even when an early return leaves the rest
			// of the state unread.
			m_Rmt = new RemoteVersion(serverName);

            // Stays false only when an exception escapes the try block; the finally block then
            // disposes the half-built control, while the early returns set it first so the control
            // is kept.
            bool constructed = false;
			try
			{
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 57, "Entering TrackingUserControl::TrackingUserControl");

                // Required for Windows Form Designer support
                InitializeComponent();

                // get tracking status from server
                bool hostIsAvailable; // in a cluster but without spooler resource
                // When the host can't be reached the constructor returns with m_Init still false,
                // so later control edits never mark the page dirty and the controls keep their
                // designer defaults.
                if (!WMITrackingHelper.GetClusterSettings(m_ServerName, out m_TrackingStatusAvailable, out m_TrackingSettingsAvailable, out hostIsAvailable))
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 67, "host not found or credential error");
                    constructed = true;
                    return;
                }

                // Both flags false marks a cluster without a spooler resource; the constructor
                // stops here as well, with m_Init false.
                if (!m_TrackingStatusAvailable && !m_TrackingSettingsAvailable)
                {
                    //a cluster without spooler resource was found
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 73, "cluster but without spooler resource found");
                    constructed = true;
                    return;
                }

                // An empty result leaves the connection controls at their defaults; only the
                // status below is loaded.
                string connectionString = WMITrackingHelper.GetTrackingConnectionString(m_ServerName);

				// get setting from server
                if (String.IsNullOrEmpty(connectionString))
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 81, "The sql connection string is empty");
                }
                else
                {
                    try
                    {
                        // A parse failure is only logged, so controls set before the failing
                        // element keep their values and construction goes on.
                        ParseConnectionStringIntoGUI(connectionString);
                    }
                    catch (Exception ex)
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 92, "Error during pasing the connection string into the GUI. Message: " + ex.Message);
                    }
                }
				// gets the status of the database logging
				int trackingStatus = WMITrackingHelper.GetTrackingStatus(m_ServerName, false);

                // Status 2 and 5 mean tracking is on. Setting Checked to true raises
                // CB_EnableDBConnect_CheckedChanged while m_Init is false; when RemoteVersion
                // allows tracking, that handler sets m_TrackingStatusChanged and enables
                // GB_ConnectDB according to m_TrackingSettingsAvailable.
                switch (trackingStatus)
                {
                    case 2:  //enabled
                    case 5:  //enabled but no license
                        CB_EnableDBConnect.Checked = true;
                        m_TrackingEnabled = true;
                        break;
                    case 0:  //disabled
                    case 1:  //unknown
                    case 4:  //error
                    default:
                        CB_EnableDBConnect.Checked = false;
                        m_TrackingEnabled = false;
                        break;
                }

                // The license flag is set apart from the on/off state: 5 is on without license and
                // 6 is off without license.
                switch (trackingStatus)
                {
                    case 5:  //enabled with no license
                    case 6:  //disabled with no license
                        m_noLicense = true;
                        break;

                    default:
                        m_noLicense = false;
                        break;
                }

                // When the remote side forbids tracking and it is off, the whole connection group
                // is disabled so no settings can be edited.
                if (!m_Rmt.IsTrackingAllowed() && (m_TrackingEnabled == false))
                {
                    m_TrackingEnabled = false;
                    GB_ConnectDB.Enabled = false;
                }

                // Status 5 here makes CheckAfterConstructorCall show its license message.
                m_TrackingStatusBuffer = trackingStatus;
				m_omitLicenseMessage = false;

				// Set only on this full path; from here on, handlers mark the page dirty and may
				// show dialogs.
				m_Init = true;

				constructed = true;
            }
            finally
			{
				// Calling base.Dispose directly skips this class's Dispose override, so OnDispose
				// does not run on this path.
				if (!constructed) {base.Dispose(true);}
			}
		}


		/// <summary>
		/// Called when the user clicks the 'Apply' or 'OK' buttons.
		/// </summary>
		/// <returns> Whether the apply operation succeeded. </returns>
		public bool Apply()
		{
            // The caller is expected to have run ReadGUIValues first, since the connection string
            // is built from the fields it fills; the password and auth choice, though, are read
            // straight from the controls.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 829, "Entering TrackingUserControl::Apply");
            // Cleared so GetErrorMessage reports only a failure from this call.
            m_ThreadApplyError = string.Empty;
            bool result;
			// The status is written only when the checkbox was toggled, with code 2 for on and 0
			// for off, matching the codes the constructor reads.
			if(m_TrackingStatusChanged)
			{
				// set tracking status if changed
				if(m_TrackingEnabled) 
				{
					result = WMITrackingHelper.SetTrackingStatus(m_ServerName, 2, false);
				}
				else
				{
					result = WMITrackingHelper.SetTrackingStatus(m_ServerName, 0, false);
				}
				
				// A failed status write stops Apply before any connection setting is sent.
				if(!result) 
				{
					DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 852, LocalizedResources.GetString("MESSAGE_TrackingStatusNotSet"));
                    m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_TrackingStatusNotSet");
					return false;
				}
			}

            // With tracking off, Apply succeeds without sending the connection settings, so edits
            // to them are not written.
            if (!m_TrackingEnabled)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 864, "The tracking is switch off therefore the SQL connection settings are not set.");
                return true; //no exception thrown
            }

            // On a cluster the status may change but the connection string is never written.
            if (!m_TrackingSettingsAvailable)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 871, "The tracking connection string cannot be set on a cluster.");
                return true; //no exception thrown
            }

            // Comes back empty only when m_SqlServerName is empty, in which case
            // GetConnectionStringFromGUI has already set m_ThreadApplyError.
            String connectionString = GetConnectionStringFromGUI();
			if (String.IsNullOrEmpty(connectionString))
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 881, "SQL connection string hasn't been build");
                return false;
            }

			// Instantiated as WMITracking but used through the WMIMethods type.
			WMIMethods tracking = new WMITracking(m_ServerName);

            // The password is attempted only after the connection string was set; if
            // SetConnectionString fails, no password is sent.
            if (tracking.SetConnectionString(connectionString))
            {
                // check if password is already set
                if (RB_SQLServerAuth.Checked && String.Compare(DefaultPasswordString, TEXTBOX_Password.Text) != 0) // no new password must set
                {
                    // Only for SQL authentication with a changed password box: a loaded "User
                    // ID=app" shows the placeholder, and leaving it as is skips this call, while
                    // typing a new value sends it.
                    if (!tracking.SetPassword(TEXTBOX_Password.Text))
                    {
                        DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 903, "SQL Password couldn't be set");
                        m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_PasswordNoSet");
                        return false;
                    }
                }
                // Reached for Windows authentication too, where no password is ever sent.
                return true;
            }

            // A failed SetConnectionString ends here with false and the config error message.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 913, "SQL connection string couldn't be set");
			m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_DatabaseSetConfigFailed");
			return false;
		}


		/// <summary>
        /// Read GUI values och validate the inputs
		/// </summary>
		/// <returns> returns false if some exceptions occured </returns>
		public bool ReadGUIValues()
		{
            // Returns false at the first invalid value after showing a warning; fields filled
            // before that point keep their new values.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 170, "Entering TrackingUserControl::ReadGUIValues");
			// One parameter set is reused, with Text replaced by the message of whichever check
			// fails.
			MessageBoxParameters mbp = new MessageBoxParameters();
            mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
            mbp.Buttons = MessageBoxButtons.OK;
            mbp.Icon = MessageBoxIcon.Warning;

			// Split on backslash, so "DB01\SQLEXPRESS" gives two parts; Split always yields at
			// least one element, so the test below rejects only names with three or more parts.
			m_SqlServerName = COMBO_Server.Text;
            String[] serverParts = m_SqlServerName.Split(new char[] { '\\' });
            int nrOfServerParts = serverParts.Length;


            if (0 != nrOfServerParts && nrOfServerParts <= 2)
            {
                String instanceName = "";
                IPAddress triedIPParse = null;
                if (IPAddress.TryParse(serverParts[0], out triedIPParse))
                {
                    if (serverParts.Length > 1)
                    {
                        instanceName = serverParts[1];
                    }
                }
                else
                {
                    instanceName = m_SqlServerName;
                }

                // check for special characters which are not allowed
                String notAllowedCharsServerName = "`~!@#^&*()=+[]{}|;:'\",<>/?";
                // The first character found in the forbidden set shows the server name warning and
                // ends validation.
                for (int i = 0; i < instanceName.Length; i++)
                {
                    if (notAllowedCharsServerName.Contains(instanceName[i].ToString()))
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDSERVERNAME");
                        m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                }

                // same procedure for database name
                String dbName = COMBO_Database.Text;
                // The database set differs from the server set: '@' and '#' are allowed, but a
                // backslash is forbidden.
                m_SqlDatabaseName = dbName;
                String notAllowedCharsDatabaseName = "`~!^&*()=+[]{}|;:'\",<>/\\?";
                for (int i = 0; i < m_SqlDatabaseName.Length; i++)
                {
                    if (notAllowedCharsDatabaseName.Contains(m_SqlDatabaseName[i].ToString()))
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDDATABASENAME");
                        m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                }

                // Stored before the check; the character test below runs only when the user name
                // box is enabled.
                m_UserName = TEXTBOX_UserName.Text;

                // check for special characters which are not allowed
                if (TEXTBOX_UserName.Enabled)
                {
                    // The box is enabled only while SQL authentication is selected, so with
                    // Windows authentication any user name text passes; a backslash is forbidden
                    // here.
                    String notAllowedCharsUserName = "`*@=+[]\\|;:\",<>/?";
                    for (int i = 0; i < m_UserName.Length; i++)
                    {
                        if (notAllowedCharsUserName.Contains(m_UserName[i].ToString()))
                        {
                            mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDUSERNAME");
                            m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                            return false;
                        }
                    }
                }

                // check if ports numbering is correct
                String port = textBox_TCPPort.Text;
                // An empty port is kept as empty, and GetConnectionStringFromGUI then adds no
                // port.
                m_TCPPort = port;
                if (!String.IsNullOrEmpty(port))
                {
                    try
                    {

                        // Accepts 1 to 65535, so "1433" passes while "0" and "70000" fail; text
                        // that is not a number raises FormatException and "99999999999" raises
                        // OverflowException, and both give the same warning.
                        if (Convert.ToInt32(m_TCPPort) == 0 || Convert.ToInt32(m_TCPPort) > 65535)
                        {
                            mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                            m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                            return false;
                        }
                    }
                    catch (FormatException)
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                        m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                    catch (OverflowException)
                    {
                        mbp.Text = LocalizedResources.GetString("MESSAGE_WRONGPORT");
                        m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                        return false;
                    }
                }

                // m_TrackingEnabled is overwritten here from the checkbox, so Apply and validation
                // follow the box even if the handler left a different value.
                m_WindowsAuthenticationEnabled = RB_WindowsAuth.Checked;
                m_SQLServerAuthenticationEnabled = RB_SQLServerAuth.Checked;
                m_Password = TEXTBOX_Password.Text;
                m_EncryptionEnabled = CB_Encryption.Checked;
                m_TrustServerCertificationEnabled = CB_TrustServerCertification.Checked;
                m_TrackingEnabled = CB_EnableDBConnect.Checked;
                return true;
            }
            else
            {
                // Reached for three or more backslash-separated parts, such as "a\b\c".
                mbp.Text = LocalizedResources.GetString("MESSAGE_NOTALLOWEDSERVERNAME");
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                return false;
            }
        }


		/// <summary>
		/// Validate the connection settings if necessary
		/// </summary>
		/// <returns> true if validation is okay or not necessary</returns>
		public bool ValidateConnectionSettings()
        {
            // Works on the fields filled by ReadGUIValues, so it must run after that method to see
            // the current input.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 926, "Entering TrackingUserControl::ValidateConnectionSettings");

            String strMessage = string.Empty;
            MessageBoxParameters mbp = new MessageBoxParameters();
            mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
            mbp.Buttons = MessageBoxButtons.OK;
            mbp.Icon = MessageBoxIcon.Warning;

            // do nothing if tracking is not enabled
            if (!m_TrackingEnabled)
            {
                // With tracking off nothing is checked and the result is true, matching Apply,
                // which then writes no settings.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 937, "Tracking is not enabled");
                return true;
            }

            // check for server name
            if (String.IsNullOrEmpty(m_SqlServerName))
            {
                // Each missing value shows a dialog first and logs afterwards, then ends
                // validation with false.
                mbp.Text = LocalizedResources.GetString("MESSAGE_EnterServerName");
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TrackingUserControl.cpp", 948, "No sql server name");
                return false;
            }

            // check for database name
            if (String.IsNullOrEmpty(m_SqlDatabaseName))
            {
                mbp.Text = LocalizedResources.GetString("MESSAGE_EnterDatabaseName");
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 958, "No database name");
                return false;
            }

            // User name and password are required only for SQL authentication; a loaded setting
            // still holds the placeholder password and therefore passes.
            if (m_SQLServerAuthenticationEnabled)
            {
                // check for username
                if (String.IsNullOrEmpty(m_UserName))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_EnterUserName");
                    m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 971, "No user name");
                    return false;
                }

                // check for password
                if (String.IsNullOrEmpty(m_Password))
                {
                    mbp.Text = LocalizedResources.GetString("MESSAGE_EnterPassword");
                    m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 980, "No password");
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Only for validation reasons
        /// </summary>
        public void CheckAfterConstructorCall()
        {
            // Shows its message through m_ParentPropPage.ParentSheet, a step the constructor
            // itself does not take; only status 5 (enabled without license) triggers it, status 6
            // shows nothing here.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 147, "Entering TrackingUserControl::CheckAfterConstructorCall");
            
            if (m_TrackingStatusBuffer == 5)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 153, "There is no license but tracking is switched on.");
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.Information;
                mbp.Text = LocalizedResources.GetString("MESSAGE_TrackinSwichedON_noLicense");
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
            }
        }

        #region public methods

        public string GetErrorMessage()
        {
            // Holds the text set by the last Apply or GetConnectionStringFromGUI; it is null
            // before any of them set it.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 820, "Entering TrackingUserControl::GetErrorMessage");
            return m_ThreadApplyError;
        }
        #endregion


        #region Dispose
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// OnDispose runs first, and the finally block makes sure base disposal still happens
			// if it throws.
			if(disposing)
			{
                try
				{
					this.OnDispose();
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				// On the finalizer path managed components are left alone and only the base class
				// is called.
				base.Dispose(disposing);
			}
		}

		private void OnDispose()
		{
			// clean up our components
			if( null != components )
			{
				components.Dispose();
			}
		}
		#endregion // Dispose

        #region Windows Forms Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrackingUserControl));
            this.COMBO_Database = new System.Windows.Forms.ComboBox();
            this.TEXTBOX_UserName = new System.Windows.Forms.TextBox();
            this.LBL_DatabseName = new System.Windows.Forms.Label();
            this.BTN_Refresh = new System.Windows.Forms.Button();
            this.COMBO_Server = new System.Windows.Forms.ComboBox();
            this.TEXTBOX_Password = new System.Windows.Forms.TextBox();
            this.LBL_ServerName = new System.Windows.Forms.Label();
            this.LBL_HeaderText = new System.Windows.Forms.Label();
            this.PROGRESSBAR = new System.Windows.Forms.ProgressBar();
            this.LBL_Searching = new System.Windows.Forms.Label();
            this.GB_Settings = new System.Windows.Forms.GroupBox();
            this.textBox_TCPPort = new System.Windows.Forms.TextBox();
            this.LBL_Port = new System.Windows.Forms.Label();
            this.CB_TrustServerCertification = new System.Windows.Forms.CheckBox();
            this.CB_Encryption = new System.Windows.Forms.CheckBox();
            this.GB_ConnectDB = new System.Windows.Forms.GroupBox();
            this.groupBox_progress = new System.Windows.Forms.GroupBox();
            this.BTN_CancelSearch = new System.Windows.Forms.Button();
            this.GB_LogOnServer = new System.Windows.Forms.GroupBox();
            this.LBL_Password = new System.Windows.Forms.Label();
            this.LBL_UserName = new System.Windows.Forms.Label();
            this.RB_SQLServerAuth = new System.Windows.Forms.RadioButton();
            this.RB_WindowsAuth = new System.Windows.Forms.RadioButton();
            this.CB_EnableDBConnect = new System.Windows.Forms.CheckBox();
            this.GB_Settings.SuspendLayout();
            this.GB_ConnectDB.SuspendLayout();
            this.GB_LogOnServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // COMBO_Database
            // 
            this.COMBO_Database.AccessibleDescription = null;
            this.COMBO_Database.AccessibleName = null;
            resources.ApplyResources(this.COMBO_Database, "COMBO_Database");
            this.COMBO_Database.BackgroundImage = null;
            this.COMBO_Database.Font = null;
            this.COMBO_Database.FormattingEnabled = true;
            this.COMBO_Database.Name = "COMBO_Database";
            this.COMBO_Database.SelectedIndexChanged += new System.EventHandler(this.COMBO_Database_SelectedIndexChanged);
            this.COMBO_Database.TextChanged += new System.EventHandler(this.COMBO_Database_TextChanged);
            // 
            // TEXTBOX_UserName
            // 
            this.TEXTBOX_UserName.AccessibleDescription = null;
            this.TEXTBOX_UserName.AccessibleName = null;
            resources.ApplyResources(this.TEXTBOX_UserName, "TEXTBOX_UserName");
            this.TEXTBOX_UserName.BackgroundImage = null;
            this.TEXTBOX_UserName.Font = null;
            this.TEXTBOX_UserName.Name = "TEXTBOX_UserName";
            this.TEXTBOX_UserName.TextChanged += new System.EventHandler(this.TEXTBOX_UserName_TextChanged);
            // 
            // LBL_DatabseName
            // 
            this.LBL_DatabseName.AccessibleDescription = null;
            this.LBL_DatabseName.AccessibleName = null;
            resources.ApplyResources(this.LBL_DatabseName, "LBL_DatabseName");
            this.LBL_DatabseName.Font = null;
            this.LBL_DatabseName.Name = "LBL_DatabseName";
            // 
            // BTN_Refresh
            // 
            this.BTN_Refresh.AccessibleDescription = null;
            this.BTN_Refresh.AccessibleName = null;
            resources.ApplyResources(this.BTN_Refresh, "BTN_Refresh");
            this.BTN_Refresh.BackgroundImage = null;
            this.BTN_Refresh.Font = null;
            this.BTN_Refresh.Name = "BTN_Refresh";
            this.BTN_Refresh.UseVisualStyleBackColor = true;
            this.BTN_Refresh.Click += new System.EventHandler(this.BTN_Refresh_Click);
            // 
            // COMBO_Server
            // 
            this.COMBO_Server.AccessibleDescription = null;
            this.COMBO_Server.AccessibleName = null;
            resources.ApplyResources(this.COMBO_Server, "COMBO_Server");
            this.COMBO_Server.BackgroundImage = null;
            this.COMBO_Server.Font = null;
            this.COMBO_Server.FormattingEnabled = true;
            this.COMBO_Server.Name = "COMBO_Server";
            this.COMBO_Server.SelectedIndexChanged += new System.EventHandler(this.COMBO_Server_SelectedIndexChanged);
            this.COMBO_Server.TextChanged += new System.EventHandler(this.COMBO_Server_TextChanged);
            // 
            // TEXTBOX_Password
            // 
            this.TEXTBOX_Password.AccessibleDescription = null;
            this.TEXTBOX_Password.AccessibleName = null;
            resources.ApplyResources(this.TEXTBOX_Password, "TEXTBOX_Password");
            this.TEXTBOX_Password.BackgroundImage = null;
            this.TEXTBOX_Password.Font = null;
            this.TEXTBOX_Password.Name = "TEXTBOX_Password";
            this.TEXTBOX_Password.UseSystemPasswordChar = true;
            this.TEXTBOX_Password.TextChanged += new System.EventHandler(this.TEXTBOX_Password_TextChanged);
            // 
            // LBL_ServerName
            // 
            this.LBL_ServerName.AccessibleDescription = null;
            this.LBL_ServerName.AccessibleName = null;
            resources.ApplyResources(this.LBL_ServerName, "LBL_ServerName");
            this.LBL_ServerName.Font = null;
            this.LBL_ServerName.Name = "LBL_ServerName";
            // 
            // LBL_HeaderText
            // 
            this.LBL_HeaderText.AccessibleDescription = null;
            this.LBL_HeaderText.AccessibleName = null;
            resources.ApplyResources(this.LBL_HeaderText, "LBL_HeaderText");
            this.LBL_HeaderText.Font = null;
            this.LBL_HeaderText.Name = "LBL_HeaderText";
            // 
            // PROGRESSBAR
            // 
            this.PROGRESSBAR.AccessibleDescription = null;
            this.PROGRESSBAR.AccessibleName = null;
            resources.ApplyResources(this.PROGRESSBAR, "PROGRESSBAR");
            this.PROGRESSBAR.BackColor = System.Drawing.SystemColors.Control;
            this.PROGRESSBAR.BackgroundImage = null;
            this.PROGRESSBAR.Font = null;
            this.PROGRESSBAR.Name = "PROGRESSBAR";
            this.PROGRESSBAR.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // LBL_Searching
            // 
            this.LBL_Searching.AccessibleDescription = null;
            this.LBL_Searching.AccessibleName = null;
            resources.ApplyResources(this.LBL_Searching, "LBL_Searching");
            this.LBL_Searching.Font = null;
            this.LBL_Searching.Name = "LBL_Searching";
            // 
            // GB_Settings
            // 
            this.GB_Settings.AccessibleDescription = null;
            this.GB_Settings.AccessibleName = null;
            resources.ApplyResources(this.GB_Settings, "GB_Settings");
            this.GB_Settings.BackgroundImage = null;
            this.GB_Settings.Controls.Add(this.textBox_TCPPort);
            this.GB_Settings.Controls.Add(this.LBL_Port);
            this.GB_Settings.Controls.Add(this.CB_TrustServerCertification);
            this.GB_Settings.Controls.Add(this.CB_Encryption);
            this.GB_Settings.Font = null;
            this.GB_Settings.Name = "GB_Settings";
            this.GB_Settings.TabStop = false;
            // 
            // textBox_TCPPort
            // 
            this.textBox_TCPPort.AccessibleDescription = null;
            this.textBox_TCPPort.AccessibleName = null;
            resources.ApplyResources(this.textBox_TCPPort, "textBox_TCPPort");
            this.textBox_TCPPort.BackgroundImage = null;
            this.textBox_TCPPort.Font = null;
            this.textBox_TCPPort.Name = "textBox_TCPPort";
            this.textBox_TCPPort.TextChanged += new System.EventHandler(this.textBox_TCPPort_TextChanged);
            this.textBox_TCPPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_TCPPort_KeyPress);
            // 
            // LBL_Port
            // 
            this.LBL_Port.AccessibleDescription = null;
            this.LBL_Port.AccessibleName = null;
            resources.ApplyResources(this.LBL_Port, "LBL_Port");
            this.LBL_Port.Font = null;
            this.LBL_Port.Name = "LBL_Port";
            // 
            // CB_TrustServerCertification
            // 
            this.CB_TrustServerCertification.AccessibleDescription = null;
            this.CB_TrustServerCertification.AccessibleName = null;
            resources.ApplyResources(this.CB_TrustServerCertification, "CB_TrustServerCertification");
            this.CB_TrustServerCertification.BackgroundImage = null;
            this.CB_TrustServerCertification.Font = null;
            this.CB_TrustServerCertification.Name = "CB_TrustServerCertification";
            this.CB_TrustServerCertification.UseVisualStyleBackColor = true;
            this.CB_TrustServerCertification.CheckedChanged += new System.EventHandler(this.CB_TrustServerCertification_CheckedChanged);
            // 
            // CB_Encryption
            // 
            this.CB_Encryption.AccessibleDescription = null;
            this.CB_Encryption.AccessibleName = null;
            resources.ApplyResources(this.CB_Encryption, "CB_Encryption");
            this.CB_Encryption.BackgroundImage = null;
            this.CB_Encryption.Font = null;
            this.CB_Encryption.Name = "CB_Encryption";
            this.CB_Encryption.UseVisualStyleBackColor = true;
            this.CB_Encryption.CheckedChanged += new System.EventHandler(this.CB_Encryption_CheckedChanged);
            // 
            // GB_ConnectDB
            // 
            this.GB_ConnectDB.AccessibleDescription = null;
            this.GB_ConnectDB.AccessibleName = null;
            resources.ApplyResources(this.GB_ConnectDB, "GB_ConnectDB");
            this.GB_ConnectDB.BackgroundImage = null;
            this.GB_ConnectDB.Controls.Add(this.groupBox_progress);
            this.GB_ConnectDB.Controls.Add(this.BTN_CancelSearch);
            this.GB_ConnectDB.Controls.Add(this.GB_Settings);
            this.GB_ConnectDB.Controls.Add(this.GB_LogOnServer);
            this.GB_ConnectDB.Controls.Add(this.COMBO_Database);
            this.GB_ConnectDB.Controls.Add(this.LBL_DatabseName);
            this.GB_ConnectDB.Controls.Add(this.BTN_Refresh);
            this.GB_ConnectDB.Controls.Add(this.COMBO_Server);
            this.GB_ConnectDB.Controls.Add(this.LBL_ServerName);
            this.GB_ConnectDB.Controls.Add(this.LBL_HeaderText);
            this.GB_ConnectDB.Font = null;
            this.GB_ConnectDB.Name = "GB_ConnectDB";
            this.GB_ConnectDB.TabStop = false;
            // 
            // groupBox_progress
            // 
            this.groupBox_progress.AccessibleDescription = null;
            this.groupBox_progress.AccessibleName = null;
            resources.ApplyResources(this.groupBox_progress, "groupBox_progress");
            this.groupBox_progress.BackgroundImage = null;
            this.groupBox_progress.Font = null;
            this.groupBox_progress.Name = "groupBox_progress";
            this.groupBox_progress.TabStop = false;
            // 
            // BTN_CancelSearch
            // 
            this.BTN_CancelSearch.AccessibleDescription = null;
            this.BTN_CancelSearch.AccessibleName = null;
            resources.ApplyResources(this.BTN_CancelSearch, "BTN_CancelSearch");
            this.BTN_CancelSearch.BackgroundImage = null;
            this.BTN_CancelSearch.Font = null;
            this.BTN_CancelSearch.Name = "BTN_CancelSearch";
            this.BTN_CancelSearch.UseVisualStyleBackColor = true;
            this.BTN_CancelSearch.Click += new System.EventHandler(this.BTN_CancelSearch_Click);
            // 
            // GB_LogOnServer
            // 
            this.GB_LogOnServer.AccessibleDescription = null;
            this.GB_LogOnServer.AccessibleName = null;
            resources.ApplyResources(this.GB_LogOnServer, "GB_LogOnServer");
            this.GB_LogOnServer.BackgroundImage = null;
            this.GB_LogOnServer.Controls.Add(this.TEXTBOX_Password);
            this.GB_LogOnServer.Controls.Add(this.TEXTBOX_UserName);
            this.GB_LogOnServer.Controls.Add(this.LBL_Password);
            this.GB_LogOnServer.Controls.Add(this.LBL_UserName);
            this.GB_LogOnServer.Controls.Add(this.RB_SQLServerAuth);
            this.GB_LogOnServer.Controls.Add(this.RB_WindowsAuth);
            this.GB_LogOnServer.Font = null;
            this.GB_LogOnServer.Name = "GB_LogOnServer";
            this.GB_LogOnServer.TabStop = false;
            // 
            // LBL_Password
            // 
            this.LBL_Password.AccessibleDescription = null;
            this.LBL_Password.AccessibleName = null;
            resources.ApplyResources(this.LBL_Password, "LBL_Password");
            this.LBL_Password.Font = null;
            this.LBL_Password.Name = "LBL_Password";
            // 
            // LBL_UserName
            // 
            this.LBL_UserName.AccessibleDescription = null;
            this.LBL_UserName.AccessibleName = null;
            resources.ApplyResources(this.LBL_UserName, "LBL_UserName");
            this.LBL_UserName.Font = null;
            this.LBL_UserName.Name = "LBL_UserName";
            // 
            // RB_SQLServerAuth
            // 
            this.RB_SQLServerAuth.AccessibleDescription = null;
            this.RB_SQLServerAuth.AccessibleName = null;
            resources.ApplyResources(this.RB_SQLServerAuth, "RB_SQLServerAuth");
            this.RB_SQLServerAuth.BackgroundImage = null;
            this.RB_SQLServerAuth.Checked = true;
            this.RB_SQLServerAuth.Font = null;
            this.RB_SQLServerAuth.Name = "RB_SQLServerAuth";
            this.RB_SQLServerAuth.TabStop = true;
            this.RB_SQLServerAuth.UseVisualStyleBackColor = true;
            this.RB_SQLServerAuth.CheckedChanged += new System.EventHandler(this.RB_SQLServerAuth_CheckedChanged);
            // 
            // RB_WindowsAuth
            // 
            this.RB_WindowsAuth.AccessibleDescription = null;
            this.RB_WindowsAuth.AccessibleName = null;
            resources.ApplyResources(this.RB_WindowsAuth, "RB_WindowsAuth");
            this.RB_WindowsAuth.BackgroundImage = null;
            this.RB_WindowsAuth.Font = null;
            this.RB_WindowsAuth.Name = "RB_WindowsAuth";
            this.RB_WindowsAuth.UseVisualStyleBackColor = true;
            this.RB_WindowsAuth.CheckedChanged += new System.EventHandler(this.RB_WindowsAuth_CheckedChanged);
            // 
            // CB_EnableDBConnect
            // 
            this.CB_EnableDBConnect.AccessibleDescription = null;
            this.CB_EnableDBConnect.AccessibleName = null;
            resources.ApplyResources(this.CB_EnableDBConnect, "CB_EnableDBConnect");
            this.CB_EnableDBConnect.BackgroundImage = null;
            this.CB_EnableDBConnect.Font = null;
            this.CB_EnableDBConnect.Name = "CB_EnableDBConnect";
            this.CB_EnableDBConnect.UseVisualStyleBackColor = true;
            this.CB_EnableDBConnect.CheckedChanged += new System.EventHandler(this.CB_EnableDBConnect_CheckedChanged);
            // 
            // TrackingUserControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.LBL_Searching);
            this.Controls.Add(this.PROGRESSBAR);
            this.Controls.Add(this.CB_EnableDBConnect);
            this.Controls.Add(this.GB_ConnectDB);
            this.Font = null;
            this.Name = "TrackingUserControl";
            this.GB_Settings.ResumeLayout(false);
            this.GB_Settings.PerformLayout();
            this.GB_ConnectDB.ResumeLayout(false);
            this.GB_ConnectDB.PerformLayout();
            this.GB_LogOnServer.ResumeLayout(false);
            this.GB_LogOnServer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion // Windows Forms Designer generated code



        /// <summary>
        /// Builds the connection string which is compliant with the SQL connection string builder.
        /// </summary>
        /// <returns></returns>
        string GetConnectionStringFromGUI()
        {
            // Reads only the fields set by ReadGUIValues, never the controls directly.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 992, "Entering TrackingUserControl::GetConnectionStringFromGUI");
            // An empty server name gives an empty string and sets the error text that Apply
            // reports.
            if (String.IsNullOrEmpty(m_SqlServerName))
            {
                m_ThreadApplyError = LocalizedResources.GetString("MESSAGE_NoServerNameSpecified");
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 999, "No sql server name");
                return "";
            }

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // The port is joined with a comma, SQL Server's host,port form: "DB01\INST" with
            // "1433" gives DataSource "DB01\INST,1433".
            if (String.IsNullOrEmpty(m_TCPPort))
            {
                builder.DataSource = m_SqlServerName;
            }
            else
            {
                builder.DataSource = m_SqlServerName + "," + m_TCPPort;
            }

            builder.InitialCatalog = m_SqlDatabaseName;
            // Windows authentication sets IntegratedSecurity; otherwise only UserID is set, and
            // the password is never part of this string but is sent separately by Apply.
            if (m_WindowsAuthenticationEnabled)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = m_UserName;
            }

            // Both flags are written in either case, so the string always carries Encrypt and
            // TrustServerCertificate values.
            builder.Encrypt = m_EncryptionEnabled;
            builder.TrustServerCertificate = m_TrustServerCertificationEnabled;

            string resultConnectionString = builder.ConnectionString;

            // replace "Integrated Security=True" to "Integrated Security=SSPI"
            if (resultConnectionString.Contains("Integrated Security=True"))
            {
                // The builder writes "Integrated Security=True"; it is stored as SSPI, and
                // ParseConnectionStringIntoGUI accepts both spellings.
                resultConnectionString = resultConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI");
            }

            return resultConnectionString;
        }

        /// <summary>
        /// Write values to GUI
        /// </summary>
        void WriteGUIValues()
        {
            // The reverse of ReadGUIValues; each assignment raises the control's change handler,
            // which marks the page dirty when m_Init is true.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 285, "Entering TrackingUserControl::WriteGUIValues");
            COMBO_Server.Text = m_SqlServerName;
            textBox_TCPPort.Text = m_TCPPort;
            COMBO_Database.Text = m_SqlDatabaseName;
            RB_WindowsAuth.Checked = m_WindowsAuthenticationEnabled;
            RB_SQLServerAuth.Checked = m_SQLServerAuthenticationEnabled;
            TEXTBOX_UserName.Text = m_UserName;
            TEXTBOX_Password.Text = m_Password;
            CB_Encryption.Checked = m_EncryptionEnabled;
            CB_TrustServerCertification.Checked = m_TrustServerCertificationEnabled;
            CB_EnableDBConnect.Checked = m_TrackingEnabled;
        }

        /// <summary>
        /// Parses the connection string
        /// </summary>
        /// <param name="connStr"> SQL connection string </param>
        void ParseConnectionStringIntoGUI(string connStr)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 305, "Entering TrackingUserControl::ParseConnectionStringIntoGUI");
            // Stays false unless an Integrated Security element holds SSPI or TRUE; after the loop
            // that decides between the two auth radio buttons.
            bool integratedAuth = false;
            // Each piece is expected as key=value; keys are matched below by case-sensitive
            // substring, checked in this else-if order.
            string[] connStrList = connStr.Split(new char[] { ';' });

            for (int i = 0; i < connStrList.Length; i++)
            {
                string element = connStrList[i];
                if (element.Contains("Data Source"))
                {
                    // is the port part of the string
                    if (element.Substring(element.IndexOf('=')).IndexOf(',') > 0)
                    {
                        // For "Data Source=db01,1433": '=' is at 11, the tail is "=db01,1433" with
                        // its comma at 5, so characters 1 to 4 give "db01"; quotes are removed
                        // from the server name only.
                        COMBO_Server.Text = element.Substring(element.IndexOf('=')).Substring(1, element.Substring(element.IndexOf('=')).IndexOf(',') - 1).Replace("\"", "");
                        COMBO_Server.Items.Add(COMBO_Server.Text);
                        // Everything after the comma in the tail becomes the port, "1433" in the
                        // example, without removing quotes.
                        textBox_TCPPort.Text = element.Substring(element.IndexOf('=')).Substring(element.Substring(element.IndexOf('=')).IndexOf(',') + 1);
                    }
                    else
                    {
                        // Without a comma the whole value after '=' is the server name.
                        COMBO_Server.Text = element.Substring(element.IndexOf('=') + 1).Replace("\"", "");
                        // The loaded name is added to the list so it can be picked again from the
                        // dropdown.
                        COMBO_Server.Items.Add(COMBO_Server.Text);
                    }
                }
                else if (element.Contains("Initial Catalog"))
                {
                    // The length is whatever follows '='. For "Initial Catalog=Track", '=' is at
                    // 15, so the 5 characters from 16 on are taken, which gives "Track".
                    COMBO_Database.Text = element.Substring(element.IndexOf('=') + 1).Replace("\"", "");
                    // The loaded name is added to the database list like the server name above.
                    COMBO_Database.Items.Add(COMBO_Database.Text);
                }
                else if (element.Contains("Integrated Security"))
                {
                    string securityFlag = element.Substring(element.IndexOf('=') + 1);
                    // Compared without case, so "sspi" and "True" both select Windows
                    // authentication, while "False" leaves the default.
                    if (0 == String.Compare(securityFlag, "SSPI", true) || 0 == String.Compare(securityFlag, "TRUE", true))
                    {
                        RB_WindowsAuth.Checked = true;
                        RB_SQLServerAuth.Checked = false;
                        integratedAuth = true;
                    }
                }
                else if (element.Contains("User ID"))
                {
                    // The real password never comes from the string; the box gets the placeholder,
                    // which Apply treats as unchanged.
                    TEXTBOX_UserName.Text = element.Substring(element.IndexOf('=') + 1).Replace("\"", "");
                    TEXTBOX_Password.Text = DefaultPasswordString;
                }
                else if (element.Contains("Encrypt"))
                {
                    // Convert.ToBoolean accepts only true/false text in any case; a value like
                    // "yes" throws, which ends parsing and is caught by the constructor.
                    CB_Encryption.Checked = Convert.ToBoolean(element.Substring(element.IndexOf('=') + 1));
                }
                else if (element.Contains("TrustServerCertificate"))
                {
                    CB_TrustServerCertification.Checked = Convert.ToBoolean(element.Substring(element.IndexOf('=') + 1));
                }
            }

            // Without an integrated security element SQL authentication is selected, which also
            // enables the user name and password boxes through the radio handler.
            if (!integratedAuth)
            {
                RB_WindowsAuth.Checked = false;
                RB_SQLServerAuth.Checked = true;
            }

            // The database box is always enabled after loading, even when no Initial Catalog was
            // found.
            COMBO_Database.Enabled = true;
        }

        #region background worker server
        private void InitBackgroundWorkerServer()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 473, "Entering TrackingUserControl::InitBackgroundWorkerServer");
            // A new worker is created for each search, so each instance has its handlers attached
            // exactly once.
            m_brWorkerServer = null;

            m_brWorkerServer = new BackgroundWorker();
            // Needed so BTN_CancelSearch_Click can call CancelAsync; the worker reads
            // CancellationPending itself.
            m_brWorkerServer.WorkerSupportsCancellation = true;

            // Attach event handlers to the background worker object.
            m_brWorkerServer.DoWork += new DoWorkEventHandler(OnBackgroundWorkerServer_DoWork);
            m_brWorkerServer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkerServer_RunWorkerCompleted);
            m_brWorkerServer.WorkerReportsProgress = false;
        }


        void OnBackgroundWorkerServer_DoWork(object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 487, "Entering TrackingUserControl::OnBackgroundWorkerServer_DoWork");
            // Culture and localization are set on the worker thread before any LocalizedResources
            // lookup there; a failure throws outside the try block below.
            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
                throw new Exception("Localization failed!");
            
            DataTable serverDataTable = null;

            // A null result tells the completion handler the search failed or was cancelled.
            e.Result = null; // indicates fail
            m_ThreadServerError = string.Empty;
            try
            {
                // Get sql servers
                int i = 0;
                // GetDataSources blocks until the network search ends, so a cancel request is seen
                // only after it returns.
                serverDataTable = SqlDataSourceEnumerator.Instance.GetDataSources();
                if (m_brWorkerServer.CancellationPending)
                {
                    e.Cancel = true;
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 509, "Background worker canceled");
                }
                else if (null == serverDataTable.Rows)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 514, "No server data table.");
                }
                else if (serverDataTable.Rows.Count == 0)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TrackingUserControl.cpp", 520, "Server data table is empty");
                }
                else
                {
                    // Sized to the row count, with i as the next free slot.
                    string[] r = new string[serverDataTable.Rows.Count];

                    foreach (DataRow row in serverDataTable.Rows)
                    {
                        // A default instance gives just the server name; a named one gives
                        // "SERVER\INSTANCE", e.g. "DB01" and "SQLEXPRESS" give "DB01\SQLEXPRESS",
                        // the form ReadGUIValues splits on.
                        if (string.IsNullOrEmpty(row["InstanceName"].ToString()))
                        {
                            r[i] = row["ServerName"].ToString();
                            i++;
                        }
                        else
                        {
                            r[i] = string.Format("{0}\\{1}",
                                row["ServerName"].ToString(),
                                row["InstanceName"].ToString());
                            i++;
                        }

                        // Checked after each row; returning here leaves e.Result null, so no
                        // partial list reaches the combo box.
                        if (m_brWorkerServer.CancellationPending)
                        {
                            e.Cancel = true;
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 541, "Background worker canceled");
                            return;
                        }
                    }

                    // send instances to main thread
                    e.Result = r;
                }
            }
            catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 550, "Get SQLServer failed");
                // Stored for the completion handler, which shows it on the UI thread; e.Result
                // stays null.
                m_ThreadServerError = LocalizedResources.GetString("MESSAGE_ServerConnectFailed") + ex.Message;
            }
        }

        void OnBackgroundWorkerServer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 566, "Entering TrackingUserControl::OnBackgroundWorkerServer_RunWorkerCompleted");
            // BackgroundWorker raises this on the thread that started it, here the UI thread, so
            // controls may be changed directly.
            if (e.Cancelled)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 570, "Get SQLServer was cancelled");
            }
            else if (e.Result == null) // indicates fail
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 574, "Get SQLServer failed");
            }
            else
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 578, "Get SQLServer finished successfully");
                // Entries are appended to the server list that BTN_Refresh_Click cleared before
                // starting the search.
                string[] server = (string[])e.Result;
                for (int i = 0; i < server.Length; i++)
                {
                    string instanceName = server[i];
                    COMBO_Server.Items.Add(instanceName);
                }
            }

            // Shown in addition to the outcome above, since an exception leaves the result null as
            // well.
            if (string.Empty != m_ThreadServerError)
            {
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.None;
                mbp.Text = m_ThreadServerError;
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
            }

            // reset gui
            SetGUISearchingMode(false);
            // The database box stays off after a search until a server entry is selected or server
            // text is typed.
            COMBO_Database.Enabled = false;
            GB_ConnectDB.Enabled = true;
        }
        #endregion


        #region background worker database
        private void InitBackgroundWorkerDatabase()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 659, "Entering TrackingUserControl::InitBackgroundWorkerDatabase");
            // As with the server search, a new worker is built for each server selection.
            m_brWorkerDatabases = null;

            m_brWorkerDatabases = new BackgroundWorker();
            m_brWorkerDatabases.WorkerSupportsCancellation = true;

            // Attach event handlers to the background worker object.
            m_brWorkerDatabases.DoWork += new DoWorkEventHandler(OnBackgroundWorkerDatabase_DoWork);
            m_brWorkerDatabases.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnBackgroundWorkerDatabase_RunWorkerCompleted);
            m_brWorkerDatabases.WorkerReportsProgress = false;
        }


        void OnBackgroundWorkerDatabase_DoWork(object sender, DoWorkEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 673, "Entering TrackingUserControl::OnBackgroundWorkerDatabase_DoWork");
            // Same per-thread localization setup as the server worker.
            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
                throw new Exception("Localization failed!");

            m_ThreadDatabaseError = string.Empty;
            // The argument is the text of the selected server entry, passed in by
            // COMBO_Server_SelectedIndexChanged.
            String sourceServer = (String)e.Argument;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // The database list is always read with the current Windows account and no port,
            // whatever the authentication and port controls hold.
            builder.IntegratedSecurity = true;
            builder.DataSource = sourceServer;

            try
            {
                using SqlConnection conn = new SqlConnection(builder.ConnectionString);
                // The using declaration closes the connection when the try block ends, including
                // the early cancel return.
                conn.Open();
                if (m_brWorkerDatabases.CancellationPending)
                {
                    e.Cancel = true;
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 700, "Background worker canceled");
                }
                else
                {
                    // The "Databases" schema collection has a database_name column, read below for
                    // each row.
                    DataTable schema = conn.GetSchema("Databases");
                    // Set before the loop so a cancel inside it leaves no partial list.
                    e.Result = null; // indicates fail
                    int i = 0;
                    string[] r = new string[schema.Rows.Count];

                    foreach (DataRow row in schema.Rows)
                    {
                        r[i] = row["database_name"].ToString();
                        i++;
                        if (m_brWorkerDatabases.CancellationPending)
                        {
                            e.Cancel = true;
                            DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 718, "Background worker canceled");
                            return;
                        }
                    }

                    e.Result = r;
                }
            }
            catch (Exception ex)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 726, "Get Databases failed. Message: " + ex.Message);
                // Unlike the server worker, a space separates the localized text from the
                // exception message.
                m_ThreadDatabaseError = LocalizedResources.GetString("MESSAGE_DatabaseConnetFailed") + " " + ex.Message;
            }
        }

        void OnBackgroundWorkerDatabase_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 735, "Entering TrackingUserControl::OnBackgroundWorkerDatabase_RunWorkerCompleted");
            // Runs on the UI thread, like the server completion handler.
            if (e.Cancelled)
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 739, "Get SQLServer was cancelled");
            }
            else if (e.Result == null) // indicates fail
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 743, "Get Databases failed");
            }
            else
            {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 747, "Get Databases finished successfully");
                string[] databases = (string[])e.Result;
                for (int i = 0; i < databases.Length; i++)
                {
                    String database = databases[i];
                    COMBO_Database.Items.Add(database);
                }
                // The database box is enabled only when a list arrived; otherwise it stays
                // disabled.
                COMBO_Database.Enabled = true;
            }

            if (string.Empty != m_ThreadDatabaseError)
            {
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.None;
                mbp.Text = m_ThreadDatabaseError;
                m_ParentPropPage.ParentSheet.ShowDialog(mbp);
            }

            // reset gui
            SetGUISearchingMode(false);
            // SetGUISearchingMode(false) has already enabled the Refresh button; this repeats it.
            BTN_Refresh.Enabled = true;
        }
        #endregion


        /// <summary>
        /// Sets the gui in searching or normal mode
        /// </summary>
        /// <param name="searching">true-> searching mode, false -> normal mode</param>
        private void SetGUISearchingMode(bool searching)
        {
            // GB_ConnectDB and COMBO_Database are not changed here; callers and completion
            // handlers set them.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 799, "Entering TrackingUserControl::ChangeGUI");
            // While searching only the cancel button, progress bar and label are active; every
            // other input is locked so no value changes under a running worker.
            BTN_CancelSearch.Enabled = searching;
            PROGRESSBAR.Visible = searching;
            PROGRESSBAR.Enabled = searching;
            LBL_Searching.Visible = searching;
            LBL_Searching.Enabled = searching;

            BTN_Refresh.Enabled = !searching;
            GB_LogOnServer.Enabled = !searching;
            GB_Settings.Enabled = !searching;
            CB_EnableDBConnect.Enabled = !searching;
            COMBO_Server.Enabled = !searching;
        }


        /// <summary>
        ///  Event triggered when the user clicks the 'tracking enabled' checkbox.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void CB_EnableDBConnect_CheckedChanged(object sender, System.EventArgs e)
        {
            // Also raised by code: the constructor's status load and the revert below both land
            // here.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 385, "Entering TrackingPropPage::CB_EnableDBConnect_CheckedChanged");
            // Switching on is refused while tracking is off and RemoteVersion forbids it; the
            // connection group is disabled in that case.
            if (m_TrackingEnabled == false && m_Rmt.IsTrackingAllowed() == false)
            {
                GB_ConnectDB.Enabled = false;
                // m_Init is cleared around the revert so the nested call, caused by setting
                // Checked to false, neither reverts again nor shows the dialog; the message below
                // then appears once, from the outer call.
                if (m_Init == true && CB_EnableDBConnect.Checked == true)
                {
                    m_Init = false;
                    CB_EnableDBConnect.Checked = false;
                    m_Init = true;
                }

                DbgLog.GetInstance().Log(DbgLog.LogLevel.Warning, "TrackingUserControl.cpp", 402, "There is no premium license but tracking is switched on/off.");
                MessageBoxParameters mbp = new MessageBoxParameters();
                mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                mbp.Buttons = MessageBoxButtons.OK;
                mbp.Icon = MessageBoxIcon.Information;
                mbp.Text = LocalizedResources.GetString("STRING_NeedPremiumLicenses");
                if (m_Init == true)
                {
                    m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                }
            }
            else
            {
                // Any accepted toggle counts as a status change, so Apply writes the status even
                // if the box was toggled back to its start value.
                m_TrackingStatusChanged = true;
                m_TrackingEnabled = CB_EnableDBConnect.Checked;
                // On a cluster the connection group stays disabled whatever the box says.
                if(!m_TrackingSettingsAvailable)
                {
                    // if no settings available than the settings must be disabled
                    GB_ConnectDB.Enabled = false;
                }
                else
                {
                    GB_ConnectDB.Enabled = CB_EnableDBConnect.Checked;
                }

                // Only warns when switching on after construction; the status-5 case at load time
                // is handled by CheckAfterConstructorCall.
                if (m_noLicense == true && m_TrackingEnabled == true && m_Init == true)
                {
                    DbgLog.GetInstance().Log(DbgLog.LogLevel.Info, "TrackingUserControl.cpp", 438, "There is no license but tracking is switched on.");
                    MessageBoxParameters mbp = new MessageBoxParameters();
                    mbp.Caption = LocalizedResources.GetString("TITLE_ROOTNODE");
                    mbp.Buttons = MessageBoxButtons.OK;
                    mbp.Icon = MessageBoxIcon.Information;
                    mbp.Text = LocalizedResources.GetString("MESSAGE_TrackinSwichedON_noLicense");
                    m_ParentPropPage.ParentSheet.ShowDialog(mbp);
                }

                // Changes made during construction leave the page clean.
                if (m_Init == true)
                {
                    m_ParentPropPage.Dirty = true;
                }
            }
        }


        /// <summary>
        ///  Event triggered when the user clicks the 'RB_SQLServerAuth_CheckedChanged' radio button
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void RB_SQLServerAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            // Runs without checking m_Init, so it also fires while ParseConnectionStringIntoGUI
            // sets the radio buttons.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 459, "Entering TrackingUserControl::RB_SQLServerAuth_CheckedChanged");
            // Setting the other radio button raises RB_WindowsAuth_CheckedChanged, which only
            // marks the page dirty.
            RB_WindowsAuth.Checked = !RB_SQLServerAuth.Checked;
            // Enabling the user name box also turns on the character check in ReadGUIValues.
            TEXTBOX_UserName.Enabled = RB_SQLServerAuth.Checked;
            TEXTBOX_Password.Enabled = RB_SQLServerAuth.Checked;
            LBL_UserName.Enabled = RB_SQLServerAuth.Checked;
            LBL_Password.Enabled = RB_SQLServerAuth.Checked;
        }

        /// <summary>
        /// Event triggered when the user clicks the 'BTN_CancelSearch' button.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void BTN_CancelSearch_Click(object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 778, "Entering TrackingUserControl::BTN_CancelSearch_Click");
            // CancelAsync only sets CancellationPending; the GUI returns to normal mode when the
            // worker's completion handler runs.
            BTN_CancelSearch.Enabled = false;
            // Only one worker is cancelled: the server search while it runs, else the database
            // listing.
            if (m_brWorkerServer != null && m_brWorkerServer.IsBusy)
            {
                m_brWorkerServer.CancelAsync();
            }
            else if (m_brWorkerDatabases != null)
            {
                m_brWorkerDatabases.CancelAsync();
            }

            // Clears the searching label text, which BTN_Refresh_Click or
            // COMBO_Server_SelectedIndexChanged set again for the next search.
            LBL_Searching.Text = "";
        }

        /// <summary>
        /// Event triggered when the user clicks the 'BTN_Refresh' button.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void BTN_Refresh_Click(object sender, System.EventArgs e)
        {
            // A refresh wipes all connection inputs, including the credentials and port, before
            // listing servers.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 609, "Entering TrackingUserControl::BTN_Refresh_Click");
            // Clear every element
            COMBO_Server.Items.Clear();
            COMBO_Server.Text = "";
            COMBO_Database.Items.Clear();
            COMBO_Database.Text = "";
            COMBO_Database.Enabled = false;
            // The label text is set before SetGUISearchingMode makes it visible.
            LBL_Searching.Text = LocalizedResources.GetString("STRING_SearchingSQLServer");

            // Show background search action
            SetGUISearchingMode(true);

            // Clear other inputs
            TEXTBOX_Password.Text = "";
            // These writes raise change handlers, which mark the page dirty since m_Init is true
            // here.
            TEXTBOX_UserName.Text = "";
            textBox_TCPPort.Text = "";
            RB_WindowsAuth.Checked = false;
            // Resets to SQL authentication, which also enables the user name and password boxes
            // through the radio handler.
            RB_SQLServerAuth.Checked = true;
            CB_Encryption.Checked = false;
            CB_TrustServerCertification.Checked = false;

            // Start background search action
            InitBackgroundWorkerServer();
            // A fresh worker was just built, so it cannot still be busy from an earlier search.
            m_brWorkerServer.RunWorkerAsync();

            // Button are apply is pressed
            m_ParentPropPage.Dirty = true;
        }


        /// <summary>
        /// Event triggered when the user selects a server in the 'COMBO_Server' combo box.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void COMBO_Server_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Raised when a server entry is picked; typed server text goes to
            // COMBO_Server_TextChanged instead.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TrackingUserControl.cpp", 639, "Entering TrackingUserControl::COMBO_Server_SelectedIndexChanged");
            // Inputs are locked and the database list cleared before the worker starts, so stale
            // names can't be picked meanwhile.
            LBL_Searching.Text = LocalizedResources.GetString("STRING_SearchingDatabases");
            SetGUISearchingMode(true);
            COMBO_Database.Items.Clear();
            COMBO_Database.Text = "";
            // Disable database combo box
            COMBO_Database.Enabled = false;

            InitBackgroundWorkerDatabase();
            // The selected entry's text is the worker's argument; the database box is enabled
            // again only if listing succeeds.
            m_brWorkerDatabases.RunWorkerAsync(COMBO_Server.SelectedItem.ToString());
            m_ParentPropPage.Dirty = true;
        }


        private void COMBO_Database_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // This and the following change handlers share one rule: mark the page dirty only
            // after construction, so values loaded by the constructor don't make the page look
            // changed.
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }


        /// <summary>
        /// Event triggered when the user clicks enters a new TCP port.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void TEXTBOX_Port_TextChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }


        /// <summary>
        /// Event triggered when the user clicks the 'RB_WindowsAuth_CheckedChanged' radio button.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void RB_WindowsAuth_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Event triggered when the user clicks the 'CB_Encryption_CheckedChanged' checkbox.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void CB_Encryption_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Event triggered when the user clicks the 'CB_TrustServerCertification_CheckedChanged' checkbox.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void CB_TrustServerCertification_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }


        /// <summary>
        /// Event triggered when the text of the combo box changes.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void COMBO_Server_TextChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;

                // The database box is usable only while some server text is present; clearing the
                // server text disables it.
                COMBO_Database.Enabled = !String.IsNullOrEmpty(COMBO_Server.Text);
            }
        }

        /// <summary>
        /// Event triggered when the text of the combo box changes.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void COMBO_Database_TextChanged(object sender, System.EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Event triggered when the user clicks the 'TEXTBOX_UserName_TextChanged' textbox.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void TEXTBOX_UserName_TextChanged(object sender, EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Event triggered when the user clicks the 'TEXTBOX_Password_TextChanged' textbox.
        /// </summary>
        /// <param name="sender"> Object that triggered the event </param>
        /// <param name="e"></param>
        private void TEXTBOX_Password_TextChanged(object sender, EventArgs e)
        {
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

        /// <summary>
        /// Setting Handled drops the key: '7' and Backspace pass, while 'a' or '-' are blocked.
        /// </summary>
        private void textBox_TCPPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Verify that the pressed key isn't CTRL or any non-numeric digit
            e.Handled = !Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar);
        }

        private void textBox_TCPPort_TextChanged(object sender, EventArgs e)
        {
            // Raised both for typing and for code writes, such as the clearing in
            // BTN_Refresh_Click.
            if (m_Init)
            {
                m_ParentPropPage.Dirty = true;
            }
        }

    }
}
