/*
 * Shows a small modal form in which the user types or edits a print server's IP address or host
 * name. The caller builds it in add or edit mode, seeds the field with SetValue, shows it, then
 * reads the entered text with GetValue. OK and Cancel set the form's DialogResult, and Enter and
 * Escape map to them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using DalroTo.Common;

namespace Dalroto.DotPrint.TPConnectMMC
{
    public class ChangeDialog : Form
    {
        private DalroTo.Common.UIComponents.IPAddressControl CD_IPMASK_EDIT;
        private Button CD_OK_BTN;
        private TableLayoutPanel CD_ITEMS_TLP;
        private Label CD_INFO_LBL;
        private Button CD_CANCEL_BTN;
        private Container components = null;

        /// <summary>
        /// bAddIp picks the add or the edit wording for both the label and the title.
        /// </summary>
        public ChangeDialog(bool bAddIp)
        {
            // Becomes true only after every setup step succeeds, so the finally block knows
            // whether to dispose.
            bool bSuccess = false;
            try
            {
                String strAddText = "Type in an ip adress or a host name of the print server " +
                    "which you want to add.";

                String strEditText = "Edit the ip adress or host name of the print server.";

                // Must run before the label text is set, because the label is created here.
                InitializeComponent();

                if (bAddIp)
                {
                    CD_INFO_LBL.Text = strAddText;
                    this.Text = "Add print server";
                }
                else
                {
                    CD_INFO_LBL.Text = strEditText;
                    this.Text = "Edit print server";
                }

                CDbgLog.GetInstance().Log("ChangeDialog.cpp", 44, LogLevel.INFO, "Initialized ChangeDialog");
                bSuccess = true;                
            }
            finally
            {
                // If construction throws after the controls were made, the form is disposed here
                // so they are not left behind.
                if(!bSuccess)
                    Dispose();
            }
        }

        public void SetValue(String ipAddress)
        {
            // Null or empty input shows IPAddress.Any rather than the address loaded from
            // resources.
            if (!String.IsNullOrEmpty(ipAddress))
                CD_IPMASK_EDIT.Text = ipAddress;
            else
                CD_IPMASK_EDIT.Address = IPAddress.Any;
        }
        public String GetValue()
        {
            // Returns the raw text, which may be a host name; nothing here parses or checks it.
            return CD_IPMASK_EDIT.Text;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // Runs in finally so the base form is disposed even if disposing the components
                // throws.
                base.Dispose(disposing);
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The label sits in row 0 and the address field in row 1, each spanning both columns, with
        /// OK and Cancel side by side in row 2.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ChangeDialog));
            this.CD_IPMASK_EDIT = new DalroTo.Common.UIComponents.IPAddressControl();
            this.CD_OK_BTN = new System.Windows.Forms.Button();
            this.CD_ITEMS_TLP = new System.Windows.Forms.TableLayoutPanel();
            this.CD_INFO_LBL = new System.Windows.Forms.Label();
            this.CD_CANCEL_BTN = new System.Windows.Forms.Button();
            this.CD_ITEMS_TLP.SuspendLayout();
            this.SuspendLayout();
            // 
            // CD_IPMASK_EDIT
            // 
            this.CD_IPMASK_EDIT.AccessibleRole = System.Windows.Forms.AccessibleRole.IpAddress;
            this.CD_IPMASK_EDIT.Address = ((System.Net.IPAddress)(resources.GetObject("CD_IPMASK_EDIT.Address")));
            resources.ApplyResources(this.CD_IPMASK_EDIT, "CD_IPMASK_EDIT");
            this.CD_ITEMS_TLP.SetColumnSpan(this.CD_IPMASK_EDIT, 2);
            this.CD_IPMASK_EDIT.Name = "CD_IPMASK_EDIT";
            // 
            // CD_OK_BTN
            // 
            resources.ApplyResources(this.CD_OK_BTN, "CD_OK_BTN");
            this.CD_OK_BTN.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.CD_OK_BTN.Name = "CD_OK_BTN";
            this.CD_OK_BTN.UseVisualStyleBackColor = true;
            // 
            // CD_ITEMS_TLP
            // 
            resources.ApplyResources(this.CD_ITEMS_TLP, "CD_ITEMS_TLP");
            this.CD_ITEMS_TLP.Controls.Add(this.CD_IPMASK_EDIT, 0, 1);
            this.CD_ITEMS_TLP.Controls.Add(this.CD_INFO_LBL, 0, 0);
            this.CD_ITEMS_TLP.Controls.Add(this.CD_OK_BTN, 0, 2);
            this.CD_ITEMS_TLP.Controls.Add(this.CD_CANCEL_BTN, 1, 2);
            this.CD_ITEMS_TLP.Name = "CD_ITEMS_TLP";
            // 
            // CD_INFO_LBL
            // 
            resources.ApplyResources(this.CD_INFO_LBL, "CD_INFO_LBL");
            this.CD_ITEMS_TLP.SetColumnSpan(this.CD_INFO_LBL, 2);
            this.CD_INFO_LBL.Name = "CD_INFO_LBL";
            // 
            // CD_CANCEL_BTN
            // 
            this.CD_CANCEL_BTN.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.CD_CANCEL_BTN, "CD_CANCEL_BTN");
            this.CD_CANCEL_BTN.Name = "CD_CANCEL_BTN";
            this.CD_CANCEL_BTN.UseVisualStyleBackColor = true;
            // 
            // ChangeDialog
            // 
            this.AcceptButton = this.CD_OK_BTN;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CD_CANCEL_BTN;
            this.Controls.Add(this.CD_ITEMS_TLP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.CD_ITEMS_TLP.ResumeLayout(false);
            this.CD_ITEMS_TLP.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
