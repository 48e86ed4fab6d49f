/*
 * Provides the thin share settings user control. A check box holds the server's thin share status
 * as 0 or 1, a label shows how many printers a setting was applied to, and a button pushes the
 * check box value to the printers. The control does no work itself: loading it and pressing the
 * button call back into its TPThinShareFlagsPropPage, which runs the jobs and writes the results
 * back through the properties here. Changes to the check box mark that page dirty.
 */
using Microsoft.ManagementConsole;
using System;
using System.Text;
using System.Management;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using DalroTo.Common;

namespace DalroTo.DotPrint.MiroLin
{
    public class TPThinShareFlagsControl : System.Windows.Forms.UserControl
    {
        private PropertyPage m_ParentPropertyPage = null;
        String m_Server = null;

        public TPThinShareFlagsControl(PropertyPage parentPropertyPage, String server)
        {
            m_ParentPropertyPage = parentPropertyPage;
            m_Server = server;
            InitializeComponent();
        }

        /// <summary>
        /// Maps the check box to an int. Any non-zero value checks it, so setting 2 and reading
        /// back gives 1; without a check box the getter returns 0.
        /// </summary>
        public int ThinShareStatus
        {
            set 
            {
                if (null != chkThinShareStatus) { chkThinShareStatus.Checked = value != 0; }
            }
            get
            {
                if (null != chkThinShareStatus) { return (chkThinShareStatus.Checked ? 1 : 0); }
                return 0;
            }
        }

        /// <summary>
        /// Write-only; String.Format puts the count into the localized text from
        /// STRING_ThinSharePrinterCnt.
        /// </summary>
        public int AppliedToPrinterCount
        {
            set
            {
                if (null != lAppliedTo)
                {
                    lAppliedTo.Text = String.Format(LocalizedResources.GetString("STRING_ThinSharePrinterCnt"), value);
                }
            }
        }

        //----------------------------------------------------------------------------
        //
        // Method for cleanup
        //
        //----------------------------------------------------------------------------
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // With disposing true, the container is disposed first, and the finally block makes
            // base.Dispose run even if that throws.
            if (disposing)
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
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }


        #region General
    
        #endregion General
        //----------------------------------------------------------------------------
        //
        // Initialization
        //
        //----------------------------------------------------------------------------
        #region Initialization

        #endregion Initialization
        //----------------------------------------------------------------------------
        //
        // From now on, the designer can change it by its own will
        //
        //----------------------------------------------------------------------------

        #region Designer Control Variables Init
        private System.Windows.Forms.Label lThinShareGeneral;
        private System.Windows.Forms.GroupBox gbThinShareDefault;
        private System.Windows.Forms.Label lAppliedTo;
        private System.Windows.Forms.CheckBox chkThinShareStatus;
        private System.Windows.Forms.Label lApplyToAll;
        private System.Windows.Forms.Button btnApplyStatus;
        private System.Windows.Forms.Label txtGpo;
        private System.Windows.Forms.Label picGpo;
        #endregion


        #region Windows Form Designer generated code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TPThinShareFlagsControl));
            lThinShareGeneral = new System.Windows.Forms.Label();
            gbThinShareDefault = new System.Windows.Forms.GroupBox();
            lAppliedTo = new System.Windows.Forms.Label();
            chkThinShareStatus = new System.Windows.Forms.CheckBox();
            lApplyToAll = new System.Windows.Forms.Label();
            btnApplyStatus = new System.Windows.Forms.Button();
            txtGpo = new System.Windows.Forms.Label();
            picGpo = new System.Windows.Forms.Label();
            gbThinShareDefault.SuspendLayout();
            SuspendLayout();
            // 
            // lThinShareGeneral
            // 
            resources.ApplyResources(lThinShareGeneral, "lThinShareGeneral");
            lThinShareGeneral.Name = "lThinShareGeneral";
            // 
            // gbThinShareDefault
            // 
            gbThinShareDefault.Controls.Add(lAppliedTo);
            gbThinShareDefault.Controls.Add(chkThinShareStatus);
            gbThinShareDefault.Controls.Add(lApplyToAll);
            gbThinShareDefault.Controls.Add(btnApplyStatus);
            resources.ApplyResources(gbThinShareDefault, "gbThinShareDefault");
            gbThinShareDefault.Name = "gbThinShareDefault";
            gbThinShareDefault.TabStop = false;
            // 
            // lAppliedTo
            // 
            resources.ApplyResources(lAppliedTo, "lAppliedTo");
            lAppliedTo.Name = "lAppliedTo";
            // 
            // chkThinShareStatus
            // 
            resources.ApplyResources(chkThinShareStatus, "chkThinShareStatus");
            chkThinShareStatus.MaximumSize = new Size(350, 60);
            chkThinShareStatus.Name = "chkThinShareStatus";
            chkThinShareStatus.UseVisualStyleBackColor = true;
            chkThinShareStatus.CheckedChanged += new EventHandler(chkThinShareStatus_CheckedChanged);
            // 
            // lApplyToAll
            // 
            resources.ApplyResources(lApplyToAll, "lApplyToAll");
            lApplyToAll.Name = "lApplyToAll";
            // 
            // btnApplyStatus
            // 
            resources.ApplyResources(btnApplyStatus, "btnApplyStatus");
            btnApplyStatus.Name = "btnApplyStatus";
            btnApplyStatus.UseVisualStyleBackColor = true;
            btnApplyStatus.Click += new EventHandler(btnApplyStatus_Click);
            // 
            // txtGpo
            // 
            resources.ApplyResources(txtGpo, "txtGpo");
            txtGpo.BackColor = SystemColors.Info;
            txtGpo.Name = "txtGpo";
            // 
            // picGpo
            // 
            picGpo.BackColor = SystemColors.Info;
            resources.ApplyResources(picGpo, "picGpo");
            picGpo.Name = "picGpo";
            // 
            // TPThinShareFlagsControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(picGpo);
            Controls.Add(txtGpo);
            Controls.Add(gbThinShareDefault);
            Controls.Add(lThinShareGeneral);
            Name = "TPThinShareFlagsControl";
            Load += new EventHandler(TPThinShareFlagsControl_Load);
            gbThinShareDefault.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion


        /// <summary>
        /// Loading the control starts a status read, which blocks in the page's modal progress
        /// dialog until the check box and the group's state are filled in.
        /// </summary>
        private void TPThinShareFlagsControl_Load(object sender, EventArgs e)
        {
            ResetStatusInfo();
        }

        /// <summary>
        /// Passing true makes the page run the job that applies the check box value, not the stored
        /// setting, to the printers.
        /// </summary>
        private void btnApplyStatus_Click(object sender, EventArgs e)
        {
            (m_ParentPropertyPage as TPThinShareFlagsPropPage).Async_ApplyThinShareSettingToPrinters(true);
        }

        private void chkThinShareStatus_CheckedChanged(object sender, EventArgs e)
        {
            // Changes made before the page is initialized don't mark it dirty. After that, every
            // change does, including one made when a status read sets the check box.
            if (m_ParentPropertyPage.Initialized)
            {
                m_ParentPropertyPage.Dirty = true;
            }
        }

        public void ResetStatusInfo()
        {
            (m_ParentPropertyPage as TPThinShareFlagsPropPage).Async_GatherThinShareSettingStatus(true);
        }

        /// <summary>
        /// Used when the status read reports its flag at index 4 as true: the settings group is
        /// grayed out and the two info labels appear.
        /// </summary>
        public void DisableSettings()
        {
            gbThinShareDefault.Enabled = false;
            txtGpo.Visible = true;
            picGpo.Visible = true;
        }
    }
}
