/*
 * Reads one server's spooler flags, shows bits 1, 2 and 4 as checkboxes on a property page, and
 * writes changed bits back. The constructor builds the controls, localizes them and then reads the
 * value, so the checkboxes exist before PostInitializeComponent and UpdateSpoolerFlagsCheckBoxes
 * use them. The three bool fields carry state between the steps: a read sets them, user clicks
 * update them and mark the parent page dirty, and WriteSpoolerFlags turns them back into bits.
 * Each read or write goes through a new WMISpoolerFlags for the stored server.
 */
using System;
using Microsoft.ManagementConsole;
using System.Windows.Forms;
using System.ComponentModel;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
    /// <summary>
    /// Shows the spooler event-log flags of one server as three checkboxes, each mapped to one bit
    /// of the value read through WMISpoolerFlags.
    /// </summary>
    public class TPSpoolerFlagsControl : UserControl
    {
        /// <summary>
        /// Must be set before any checkbox click, because each click handler writes Dirty on it
        /// without a null check.
        /// </summary>
        public PropertyPage m_ParentPropPage;

        /// <summary>
        /// The value GetSpoolerFlagsValue returns when the flags could not be read.
        /// </summary>
        public static int  SPOOLER_FLAGS_ERROR = -1;

        private Container components;

        private GroupBox FlagsgroupBox;

        private CheckBox checkBox_SpoolerErrors;

        private CheckBox checkBox_SpoolerWarnings;

        private CheckBox checkBox_SpoolerInformation;

        /// <summary>
        /// These three fields, not the checkbox states, are what WriteSpoolerFlags writes; they
        /// change only through a read or a user click.
        /// </summary>
        private bool m_SpoolerErrorsEnabled;

        private bool m_SpoolerWarningEnabled;

        private bool m_SpoolerInformationEnabled;

        private Label label1;

        private PictureBox pictureBox1;

        private Label label2;

        private String m_server;

        public TPSpoolerFlagsControl(PropertyPage parentPropertyPage, String server)
        {
            m_ParentPropPage = parentPropertyPage;

            m_server = server;

            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::TPSpoolerFlagsControl");

            // PostInitializeComponent and UpdateSpoolerFlagsCheckBoxes both use the checkboxes
            // created here, so this call has to come first. A localization failure in
            // PostInitializeComponent throws out of the constructor.
            this.InitializeComponent();

            PostInitializeComponent();

            UpdateSpoolerFlagsCheckBoxes();
        }

        public void UpdateSpoolerFlagsCheckBoxes()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::UpdateSpoolerFlagsCheckBoxes");

            // The checkboxes and fields are cleared first, so a read failure leaves everything
            // unchecked and disabled rather than showing stale values; a good read enables them.
            this.checkBox_SpoolerErrors.Checked = false;
            this.checkBox_SpoolerWarnings.Checked = false;
            this.checkBox_SpoolerInformation.Checked = false;
            this.m_SpoolerErrorsEnabled = false;
            this.m_SpoolerWarningEnabled = false;
            this.m_SpoolerInformationEnabled = false;

            // A value equal to SPOOLER_FLAGS_ERROR is treated as a failed read, not as a set of
            // bits.
            int SpoolerFlags = new WMISpoolerFlags(m_server).GetSpoolerFlagsValue();
            if (SPOOLER_FLAGS_ERROR == SpoolerFlags)
            {
                this.checkBox_SpoolerErrors.Enabled = false;
                this.checkBox_SpoolerWarnings.Enabled = false;
                this.checkBox_SpoolerInformation.Enabled = false;
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "Spooler flags could not be ret");
            }
            else
            {
                // With little-endian byte order, bytes[0] is the low byte, which holds bits 1, 2
                // and 4. For example, a value of 5 checks Errors and Information.
                byte[]  bytes = BitConverter.GetBytes(SpoolerFlags);
                this.checkBox_SpoolerErrors.Enabled = true;
                this.checkBox_SpoolerWarnings.Enabled = true;
                this.checkBox_SpoolerInformation.Enabled = true;

                // Setting Checked in code does not raise Click, so loading these values does not
                // mark the parent page dirty.
                if (0 != (bytes[0] & 1)) { this.checkBox_SpoolerErrors.Checked = true; m_SpoolerErrorsEnabled = true; }

                if (0 != (bytes[0] & 2)) { this.checkBox_SpoolerWarnings.Checked = true; m_SpoolerWarningEnabled = true; }

                if (0 != (bytes[0] & 4)) { this.checkBox_SpoolerInformation.Checked = true; m_SpoolerInformationEnabled = true; }
            }
        }


        /// <summary>
        /// Can show a warning box but returns nothing, so callers cannot tell whether the write
        /// succeeded.
        /// </summary>
        public void WriteSpoolerFlags()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::WriteSpoolerFlags");

            // The current value is read again before writing, so only bits 1, 2 and 4 change and
            // all other bits are preserved. For example, 0x13 with Warnings off becomes 0x11.
            WMISpoolerFlags spooler = new WMISpoolerFlags(m_server);

            int SpoolerFlags = spooler.GetSpoolerFlagsValue();
            if (SPOOLER_FLAGS_ERROR != SpoolerFlags)
            {
                // On Server 2008 R2 or above the Information checkbox is hidden and cannot be
                // clicked, so bit 4 is written as it stood at the last
                // UpdateSpoolerFlagsCheckBoxes.
                if (m_SpoolerErrorsEnabled)
                    SpoolerFlags |= 1;
                else
                    SpoolerFlags &= ~1;

                if (m_SpoolerWarningEnabled)
                    SpoolerFlags |= 2;
                else
                    SpoolerFlags &= ~2;

                if (m_SpoolerInformationEnabled)
                    SpoolerFlags |= 4;
                else
                    SpoolerFlags &= ~4;

                // A failed write only shows a warning and does not change the checkboxes.
                if (!spooler.SetSpoolerFlagsValue(SpoolerFlags))
                {
                    MessageBox.Show(TopMostForm.get(),
                            LocalizedResources.GetString("STRING_SpoolerFlagsNotSet"),
                            LocalizedResources.GetString("TITLE_ROOTNODE"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                }
            }
            else
            {
                // Reached when the fresh read fails; nothing is written in that case.
                MessageBox.Show(TopMostForm.get(),
                        LocalizedResources.GetString("STRING_SpoolerFlagsNotAvailable"),
                        LocalizedResources.GetString("TITLE_ROOTNODE"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Called only from Dispose(true); the local copy keeps the null check and the Dispose call
        /// on the same reference.
        /// </summary>
        private void DisposeComponents()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::~TPSpoolerFlagsControl");

            Container container = components;
            if (container != null)
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Throws if the localization resources cannot be initialized. On Server 2008 R2 or above
        /// the first two checkboxes get localized labels and the Information checkbox is hidden,
        /// while the bit mapping stays the same.
        /// </summary>
        private void PostInitializeComponent()
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::PostInitializeComponent");

            TPLocal.SetCurrentUICulture(false);
            if (!LocalizedResources.Initialize("DalroTo.DotPrint.MiroLin.Localization"))
            {
                throw new Exception("Localization failed!");
            }
            if (WMIMethods.IsServer2008R2OrAbove(m_server))
            {
                checkBox_SpoolerErrors.Text = LocalizedResources.GetString("STRING_Spooler_AdminLog");
                checkBox_SpoolerWarnings.Text = LocalizedResources.GetString("STRING_SpoolerOperationalLog");
                checkBox_SpoolerInformation.Visible = false;
            }
        }

        /// <summary>
        /// Bound to Click in InitializeComponent, so it runs for user clicks only; Checked already
        /// holds the new state when Click fires.
        /// </summary>
        private void checkBox_SpoolerErrors_Click(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::checkBox_SpoolerErrors_Click");

            m_SpoolerErrorsEnabled = checkBox_SpoolerErrors.Checked;

            // Marking the parent page dirty is what allows the parent's OnApply to proceed.
            m_ParentPropPage.Dirty = true;
        }

        private void checkBox_SpoolerWarnings_Click(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::checkBox_SpoolerWarnings_Click");

            m_SpoolerWarningEnabled = checkBox_SpoolerWarnings.Checked;

            m_ParentPropPage.Dirty = true;
        }

        private void checkBox_SpoolerInformation_Click(Object sender, EventArgs e)
        {
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "Entering TPSpoolerFlagsControl::checkBox_SpoolerInformation_Click");

            m_SpoolerInformationEnabled = checkBox_SpoolerInformation.Checked;

            m_ParentPropPage.Dirty = true;
        }
        /// <summary>
        /// Texts, positions and the image come from the control's resources through ApplyResources;
        /// layout is suspended until all child controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TPSpoolerFlagsControl));
            this.checkBox_SpoolerErrors = new System.Windows.Forms.CheckBox();
            this.checkBox_SpoolerWarnings = new System.Windows.Forms.CheckBox();
            this.checkBox_SpoolerInformation = new System.Windows.Forms.CheckBox();
            this.FlagsgroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.FlagsgroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();

            this.checkBox_SpoolerErrors.AccessibleDescription = null;
            this.checkBox_SpoolerErrors.AccessibleName = null;
            resources.ApplyResources(this.checkBox_SpoolerErrors, "checkBox_SpoolerErrors");
            this.checkBox_SpoolerErrors.BackgroundImage = null;
            this.checkBox_SpoolerErrors.Font = null;
            this.checkBox_SpoolerErrors.Name = "checkBox_SpoolerErrors";
            this.checkBox_SpoolerErrors.UseVisualStyleBackColor = true;
            this.checkBox_SpoolerErrors.Click += new System.EventHandler(this.checkBox_SpoolerErrors_Click);

            this.checkBox_SpoolerWarnings.AccessibleDescription = null;
            this.checkBox_SpoolerWarnings.AccessibleName = null;
            resources.ApplyResources(this.checkBox_SpoolerWarnings, "checkBox_SpoolerWarnings");
            this.checkBox_SpoolerWarnings.BackgroundImage = null;
            this.checkBox_SpoolerWarnings.Font = null;
            this.checkBox_SpoolerWarnings.Name = "checkBox_SpoolerWarnings";
            this.checkBox_SpoolerWarnings.UseVisualStyleBackColor = true;
            this.checkBox_SpoolerWarnings.Click += new System.EventHandler(this.checkBox_SpoolerWarnings_Click);

            this.checkBox_SpoolerInformation.AccessibleDescription = null;
            this.checkBox_SpoolerInformation.AccessibleName = null;
            resources.ApplyResources(this.checkBox_SpoolerInformation, "checkBox_SpoolerInformation");
            this.checkBox_SpoolerInformation.BackgroundImage = null;
            this.checkBox_SpoolerInformation.Font = null;
            this.checkBox_SpoolerInformation.Name = "checkBox_SpoolerInformation";
            this.checkBox_SpoolerInformation.UseVisualStyleBackColor = true;
            this.checkBox_SpoolerInformation.Click += new System.EventHandler(this.checkBox_SpoolerInformation_Click);

            this.FlagsgroupBox.AccessibleDescription = null;
            this.FlagsgroupBox.AccessibleName = null;
            resources.ApplyResources(this.FlagsgroupBox, "FlagsgroupBox");
            this.FlagsgroupBox.BackgroundImage = null;
            this.FlagsgroupBox.Controls.Add(this.checkBox_SpoolerWarnings);
            this.FlagsgroupBox.Controls.Add(this.checkBox_SpoolerInformation);
            this.FlagsgroupBox.Controls.Add(this.checkBox_SpoolerErrors);
            this.FlagsgroupBox.Font = null;
            this.FlagsgroupBox.Name = "FlagsgroupBox";
            this.FlagsgroupBox.TabStop = false;

            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";

            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;

            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";

            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.FlagsgroupBox);
            this.Font = null;
            this.Name = "TPSpoolerFlagsControl";
            this.FlagsgroupBox.ResumeLayout(false);
            this.FlagsgroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Managed components are released only on an explicit Dispose. The finally block makes
        /// sure the base is always disposed as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
