/*
 * Property page body that shows three session timeouts, read over WMI from a server, and hands the
 * edited values back to its page. The owning PropertyPage creates it with a server name and calls
 * SetSessionManagerData to fill the boxes. When changes are applied, the page reads the values
 * back through GetReconnTo, GetSessionTo, GetFirstConnTo and IsStandalone. Every text change marks
 * that page dirty, and each box accepts only typed digits and control keys.
 */
namespace Dalroto.DotPrint.TPConnectMMC
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Management;
    using Microsoft.ManagementConsole;
    using DalroTo.Common;
    /// <summary>
    /// Property page on the general tab 
    /// </summary>
    public class SessionManagerControl : System.Windows.Forms.UserControl 
    {
        /// <summary>
        /// Parent page; the TextChanged handlers set its Dirty flag.
        /// </summary>
        private Microsoft.ManagementConsole.PropertyPage sessionManagerPropPage;
        private WMIMethods m_wmimethods;
        /// <summary>
        /// Standalone flag from the last setup object read; it stays false until
        /// SetSessionManagerData finds one.
        /// </summary>
        private bool m_standalone;
        private string m_server;
        private System.Windows.Forms.GroupBox SM_TIMEOUT_GRP;
        private System.Windows.Forms.Label SM_MAXSESSIONINACT_LBL;
        private System.Windows.Forms.Label SM_MAXCLIENTRECONN_LBL;
        private System.Windows.Forms.Label SM_MAXTOFIRST_LBL;
        private System.Windows.Forms.TextBox SM_MAXSESSIONINACT_EDIT;
        private System.Windows.Forms.TextBox SM_MAXCLIENTRECONN_EDIT;
        private System.Windows.Forms.PictureBox SM_PIC;
        private System.Windows.Forms.TextBox SM_MAXTOFIRST_EDIT;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Any change, including one made in code, marks the page dirty.
        /// </summary>
        private void SM_MAXTOFIRST_EDIT_TextChanged(object sender, System.EventArgs e)
        {
            sessionManagerPropPage.Dirty = true;
        }
 
        private void SM_MAXCLIENTRECONN_EDIT_TextChanged(object sender, System.EventArgs e)
        {
            sessionManagerPropPage.Dirty = true;
        }

        private void SM_MAXSESSIONINACT_EDIT_TextChanged(object sender, System.EventArgs e)
        {
            sessionManagerPropPage.Dirty = true;
        }

        /// <summary>
        /// Setting Handled blocks the key, so letters and symbols are refused while digits and
        /// control keys such as Backspace pass through.
        /// </summary>
        private void SM_MAXTOFIRST_EDIT_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            e.Handled = !Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar);
        }

        private void SM_MAXCLIENTRECONN_EDIT_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            e.Handled = !Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar);
        }

        private void SM_MAXSESSIONINACT_EDIT_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            e.Handled = !Char.IsDigit(e.KeyChar) && !Char.IsControl(e.KeyChar);
        }

        /// <summary>
        /// If setup fails, the base control is disposed before the exception is rethrown.
        /// </summary>
        public SessionManagerControl(Microsoft.ManagementConsole.PropertyPage parentPropertyPage, string server)
        {           
            m_server = server;
            try
            {
                CDbgLog.GetInstance().Log("SessionManagerControl.cpp", 33, LogLevel.eLevel_Info, "Initialize SessionManagerControl", new object[0]);
                InitializeComponent();
                m_wmimethods = new WMIMethods(m_server);
                sessionManagerPropPage = parentPropertyPage;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// An empty box yields the default, 80 here and 600 for the other two; otherwise the text
        /// is parsed, and Convert.ToInt32 throws for a number beyond the Int32 range.
        /// </summary>
        public int GetReconnTo()
        {
            if (string.IsNullOrEmpty(SM_MAXCLIENTRECONN_EDIT.Text)) return 80;
            return Convert.ToInt32(SM_MAXCLIENTRECONN_EDIT.Text);
        }
        public int GetSessionTo()
        {
            if (string.IsNullOrEmpty(SM_MAXSESSIONINACT_EDIT.Text)) return 600;
            return Convert.ToInt32(SM_MAXSESSIONINACT_EDIT.Text);
        }
        public int GetFirstConnTo()
        {
            if (string.IsNullOrEmpty(SM_MAXTOFIRST_EDIT.Text)) return 600;
            return Convert.ToInt32(SM_MAXTOFIRST_EDIT.Text);
        }
        public void SetSessionManagerData() 
        {
            CDbgLog.GetInstance().Log("SessionManagerControl.cpp", 135, LogLevel.eLevel_Info, "Get Session data from wmi", new object[0]);
            // A null collection is logged, and the boxes and the Dirty flag are left as they were.
            ManagementObjectCollection mocSetup = m_wmimethods.GetSetupData();
            if(mocSetup ==null)
            {
                CDbgLog.GetInstance().Log("SessionManagerControl.cpp", 140, LogLevel.eLevel_Fatal, "SetSessionManagerData failed", new object[0]);
            }
            else
            {
                foreach (ManagementObject moSetup in mocSetup)
                {
                    // With several setup objects, each one overwrites the boxes, so the last one
                    // wins.
                    m_standalone = Convert.ToBoolean(moSetup["Standalone"]);
                    // In standalone mode the session and first-connect boxes are disabled and
                    // forced to 0; the reconnect timeout is filled in either way.
                    if (m_standalone)
                    {
                        SM_MAXSESSIONINACT_EDIT.Enabled = false; 
                        SM_MAXSESSIONINACT_EDIT.Text="0";
                        SM_MAXTOFIRST_EDIT.Enabled = false; 
                        SM_MAXTOFIRST_EDIT.Text="0";                             
                    }
                    else
                    {
                        SM_MAXSESSIONINACT_EDIT.Text = moSetup["SessionTO"].ToString();
                        SM_MAXTOFIRST_EDIT.Text = moSetup["FirstConnectTO"].ToString();                    
                    }
                    SM_MAXCLIENTRECONN_EDIT.Text = moSetup["ReconnectTO"].ToString();                    
                    moSetup.Dispose();
                }
                mocSetup.Dispose();
                // The Text assignments above fire TextChanged and set Dirty; clearing it here
                // marks the freshly loaded values as unchanged.
                sessionManagerPropPage.Dirty = false;
            }
        }
        
        /// <summary>
        /// Reflects only what SetSessionManagerData last read.
        /// </summary>
        public bool IsStandalone()
        {
            return m_standalone;
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Designer components are disposed first; the finally block still runs the base
            // disposal if that throws.
            if( disposing )
            {
                try
                {
                    if (components != null) 
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose( disposing );
                }
            }
            else base.Dispose (disposing);
        }
	
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SessionManagerControl));
            this.SM_TIMEOUT_GRP = new System.Windows.Forms.GroupBox();
            this.SM_MAXSESSIONINACT_EDIT = new System.Windows.Forms.TextBox();
            this.SM_MAXCLIENTRECONN_EDIT = new System.Windows.Forms.TextBox();
            this.SM_MAXTOFIRST_EDIT = new System.Windows.Forms.TextBox();
            this.SM_MAXSESSIONINACT_LBL = new System.Windows.Forms.Label();
            this.SM_MAXCLIENTRECONN_LBL = new System.Windows.Forms.Label();
            this.SM_MAXTOFIRST_LBL = new System.Windows.Forms.Label();
            this.SM_PIC = new System.Windows.Forms.PictureBox();
            this.SM_TIMEOUT_GRP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SM_PIC)).BeginInit();
            this.SuspendLayout();
            // 
            // SM_TIMEOUT_GRP
            // 
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXSESSIONINACT_EDIT);
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXCLIENTRECONN_EDIT);
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXTOFIRST_EDIT);
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXSESSIONINACT_LBL);
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXCLIENTRECONN_LBL);
            this.SM_TIMEOUT_GRP.Controls.Add(this.SM_MAXTOFIRST_LBL);
            resources.ApplyResources(this.SM_TIMEOUT_GRP, "SM_TIMEOUT_GRP");
            this.SM_TIMEOUT_GRP.Name = "SM_TIMEOUT_GRP";
            this.SM_TIMEOUT_GRP.TabStop = false;
            // 
            // SM_MAXSESSIONINACT_EDIT
            // 
            resources.ApplyResources(this.SM_MAXSESSIONINACT_EDIT, "SM_MAXSESSIONINACT_EDIT");
            this.SM_MAXSESSIONINACT_EDIT.Name = "SM_MAXSESSIONINACT_EDIT";
            this.SM_MAXSESSIONINACT_EDIT.TextChanged += new System.EventHandler(this.SM_MAXSESSIONINACT_EDIT_TextChanged);
            this.SM_MAXSESSIONINACT_EDIT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SM_MAXSESSIONINACT_EDIT_KeyPress);
            // 
            // SM_MAXCLIENTRECONN_EDIT
            // 
            resources.ApplyResources(this.SM_MAXCLIENTRECONN_EDIT, "SM_MAXCLIENTRECONN_EDIT");
            this.SM_MAXCLIENTRECONN_EDIT.Name = "SM_MAXCLIENTRECONN_EDIT";
            this.SM_MAXCLIENTRECONN_EDIT.TextChanged += new System.EventHandler(this.SM_MAXCLIENTRECONN_EDIT_TextChanged);
            this.SM_MAXCLIENTRECONN_EDIT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SM_MAXCLIENTRECONN_EDIT_KeyPress);
            // 
            // SM_MAXTOFIRST_EDIT
            // 
            this.SM_MAXTOFIRST_EDIT.AcceptsReturn = true;
            resources.ApplyResources(this.SM_MAXTOFIRST_EDIT, "SM_MAXTOFIRST_EDIT");
            this.SM_MAXTOFIRST_EDIT.Name = "SM_MAXTOFIRST_EDIT";
            this.SM_MAXTOFIRST_EDIT.TextChanged += new System.EventHandler(this.SM_MAXTOFIRST_EDIT_TextChanged);
            this.SM_MAXTOFIRST_EDIT.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SM_MAXTOFIRST_EDIT_KeyPress);
            // 
            // SM_MAXSESSIONINACT_LBL
            // 
            resources.ApplyResources(this.SM_MAXSESSIONINACT_LBL, "SM_MAXSESSIONINACT_LBL");
            this.SM_MAXSESSIONINACT_LBL.Name = "SM_MAXSESSIONINACT_LBL";
            // 
            // SM_MAXCLIENTRECONN_LBL
            // 
            resources.ApplyResources(this.SM_MAXCLIENTRECONN_LBL, "SM_MAXCLIENTRECONN_LBL");
            this.SM_MAXCLIENTRECONN_LBL.Name = "SM_MAXCLIENTRECONN_LBL";
            // 
            // SM_MAXTOFIRST_LBL
            // 
            resources.ApplyResources(this.SM_MAXTOFIRST_LBL, "SM_MAXTOFIRST_LBL");
            this.SM_MAXTOFIRST_LBL.Name = "SM_MAXTOFIRST_LBL";
            // 
            // SM_PIC
            // 
            resources.ApplyResources(this.SM_PIC, "SM_PIC");
            this.SM_PIC.Name = "SM_PIC";
            this.SM_PIC.TabStop = false;
            // 
            // SessionManagerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.SM_PIC);
            this.Controls.Add(this.SM_TIMEOUT_GRP);
            this.Name = "SessionManagerControl";
            this.SM_TIMEOUT_GRP.ResumeLayout(false);
            this.SM_TIMEOUT_GRP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SM_PIC)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
