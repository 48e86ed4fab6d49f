/*
 * Shows a fixed-size dialog with the licence usage counts that a server reports for three licence
 * types. The constructor keeps the server name, builds the controls from localized resources,
 * records the locations of the first row of labels, and then writes the server's values into six
 * value labels. The OK button closes the dialog with an OK result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DalroTo.Common.Logging;
using DalroTo.Common.Localization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;



namespace DalroTo.DotPrint.MiroLin
{
	public partial class LicenseUsage : Form
	{
		/// <summary>
		/// Source tag passed with every trace entry this form writes to DbgLog.
		/// </summary>
		private const string LogSource = "LicenseUsage.cpp";

		/// <summary>
		/// Disposed in Dispose only when it is non-null.
		/// </summary>
		private Container components;
		private String m_server;
		
		/// <summary>
		/// Stored as ValueType, so each Point is boxed and must be unboxed to Point before use.
		/// </summary>
		private ValueType TP_Point;
		private ValueType TPValue_Point;
		private ValueType TPValue2_Point;

		#region DESIGNER CODE

		private System.Windows.Forms.Button button_OK;
		private System.Windows.Forms.Label TPUS;
		private System.Windows.Forms.Label TPSA;
		private System.Windows.Forms.Label TPVIEW;
		private System.Windows.Forms.Label TPUSValue;
		private System.Windows.Forms.Label TPSAValue;
		private System.Windows.Forms.Label TPViewValue;
		private System.Windows.Forms.Label TPViewValue2;
		private System.Windows.Forms.Label TPSAValue2;
		private System.Windows.Forms.Label TPUSValue2;
		private System.Windows.Forms.Label label_available;
		private System.Windows.Forms.Label label_used;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label_LicenseTyp;

		#endregion
		
		public LicenseUsage(String server)
		{
			m_server = server;

			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseUsage::LicenseUsage");
			InitializeComponent();

			// Positions are captured right after InitializeComponent, before ShowLicenseUsage
			// runs, so they hold the layout from the resource file.
			BufferGUIPositions();
			ShowLicenseUsage();
		}

		/// <summary>
		/// This attribute lets the finally block run base.Dispose even after a corrupted state
		/// exception that would otherwise skip catch and finally handlers.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			try {
				if(disposing) {
					if (components != null) {
						components.Dispose();
					}
				}
			} finally {
				base.Dispose(disposing);
			}
		}
		
		
		/// <summary>
		/// Fills the available and used counts of each licence type from the server.
		/// </summary>
		private void ShowLicenseUsage()
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseUsage::ShowLicenseUsage");
			string[] usage = WMIMethods.GetLicenseUsage(m_server);
			// The array order fixes the mapping: usage[0] and usage[1] go to the TPUS pair,
			// usage[2] and usage[3] to the TPSA pair, and usage[4] and usage[5] to the TPView
			// pair.
			Label[] values = { TPUSValue, TPUSValue2, TPSAValue, TPSAValue2, TPViewValue, TPViewValue2 };
			// The loop skips a null result and stops at the shorter array, so a result of four
			// strings leaves the TPView labels with their resource text.
			for (int i = 0; usage != null && i < values.Length && i < usage.Length; i++)
			{
				values[i].Text = usage[i];
			}
		}

		private void BufferGUIPositions(){
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseUsage::BufferGUIPositions");
			TP_Point = TPUS.Location;
			TPValue_Point = TPUSValue.Location;
			TPValue2_Point = TPUSValue2.Location;
		}

		private void button_OK_Click(System.Object sender, EventArgs e)
		{
			DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, LogSource, "Entering LicenseUsage::button_OK_Click");
			// Setting DialogResult closes the modal dialog with OK, although the button's own
			// DialogResult is Cancel.
			DialogResult = DialogResult.OK;
		}


		/// <summary>
		/// Text, sizes and locations come from the resource file through ApplyResources. The OK
		/// button is both AcceptButton and CancelButton, so Enter and Escape both close the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseUsage));
			this.button_OK = new System.Windows.Forms.Button();
			this.TPUS = new System.Windows.Forms.Label();
			this.TPSA = new System.Windows.Forms.Label();
			this.TPVIEW = new System.Windows.Forms.Label();
			this.TPUSValue = new System.Windows.Forms.Label();
			this.TPSAValue = new System.Windows.Forms.Label();
			this.TPViewValue = new System.Windows.Forms.Label();
			this.TPViewValue2 = new System.Windows.Forms.Label();
			this.TPSAValue2 = new System.Windows.Forms.Label();
			this.TPUSValue2 = new System.Windows.Forms.Label();
			this.label_available = new System.Windows.Forms.Label();
			this.label_used = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label_LicenseTyp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button_OK
			// 
			this.button_OK.AccessibleDescription = null;
			this.button_OK.AccessibleName = null;
			resources.ApplyResources(this.button_OK, "button_OK");
			this.button_OK.BackgroundImage = null;
			this.button_OK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_OK.Font = null;
			this.button_OK.Name = "button_OK";
			this.button_OK.UseVisualStyleBackColor = true;
			this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
			// 
			// TPUS
			// 
			this.TPUS.AccessibleDescription = null;
			this.TPUS.AccessibleName = null;
			resources.ApplyResources(this.TPUS, "TPUS");
			this.TPUS.Font = null;
			this.TPUS.Name = "TPUS";
			// 
			// TPSA
			// 
			this.TPSA.AccessibleDescription = null;
			this.TPSA.AccessibleName = null;
			resources.ApplyResources(this.TPSA, "TPSA");
			this.TPSA.Font = null;
			this.TPSA.Name = "TPSA";
			// 
			// TPVIEW
			// 
			this.TPVIEW.AccessibleDescription = null;
			this.TPVIEW.AccessibleName = null;
			resources.ApplyResources(this.TPVIEW, "TPVIEW");
			this.TPVIEW.Font = null;
			this.TPVIEW.Name = "TPVIEW";
			// 
			// TPUSValue
			// 
			this.TPUSValue.AccessibleDescription = null;
			this.TPUSValue.AccessibleName = null;
			resources.ApplyResources(this.TPUSValue, "TPUSValue");
			this.TPUSValue.Font = null;
			this.TPUSValue.Name = "TPUSValue";
			// 
			// TPSAValue
			// 
			this.TPSAValue.AccessibleDescription = null;
			this.TPSAValue.AccessibleName = null;
			resources.ApplyResources(this.TPSAValue, "TPSAValue");
			this.TPSAValue.Font = null;
			this.TPSAValue.Name = "TPSAValue";
			// 
			// TPViewValue
			// 
			this.TPViewValue.AccessibleDescription = null;
			this.TPViewValue.AccessibleName = null;
			resources.ApplyResources(this.TPViewValue, "TPViewValue");
			this.TPViewValue.Font = null;
			this.TPViewValue.Name = "TPViewValue";
			// 
			// TPViewValue2
			// 
			this.TPViewValue2.AccessibleDescription = null;
			this.TPViewValue2.AccessibleName = null;
			resources.ApplyResources(this.TPViewValue2, "TPViewValue2");
			this.TPViewValue2.Font = null;
			this.TPViewValue2.Name = "TPViewValue2";
			// 
			// TPSAValue2
			// 
			this.TPSAValue2.AccessibleDescription = null;
			this.TPSAValue2.AccessibleName = null;
			resources.ApplyResources(this.TPSAValue2, "TPSAValue2");
			this.TPSAValue2.Font = null;
			this.TPSAValue2.Name = "TPSAValue2";
			// 
			// TPUSValue2
			// 
			this.TPUSValue2.AccessibleDescription = null;
			this.TPUSValue2.AccessibleName = null;
			resources.ApplyResources(this.TPUSValue2, "TPUSValue2");
			this.TPUSValue2.Font = null;
			this.TPUSValue2.Name = "TPUSValue2";
			// 
			// label_available
			// 
			this.label_available.AccessibleDescription = null;
			this.label_available.AccessibleName = null;
			resources.ApplyResources(this.label_available, "label_available");
			this.label_available.Name = "label_available";
			// 
			// label_used
			// 
			this.label_used.AccessibleDescription = null;
			this.label_used.AccessibleName = null;
			resources.ApplyResources(this.label_used, "label_used");
			this.label_used.Name = "label_used";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// label_LicenseTyp
			// 
			this.label_LicenseTyp.AccessibleDescription = null;
			this.label_LicenseTyp.AccessibleName = null;
			resources.ApplyResources(this.label_LicenseTyp, "label_LicenseTyp");
			this.label_LicenseTyp.Name = "label_LicenseTyp";
			// 
			// LicenseUsage
			// 
			this.AcceptButton = this.button_OK;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.button_OK;
			this.Controls.Add(this.label_LicenseTyp);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.TPSAValue);
			this.Controls.Add(this.button_OK);
			this.Controls.Add(this.label_available);
			this.Controls.Add(this.TPViewValue);
			this.Controls.Add(this.label_used);
			this.Controls.Add(this.TPUSValue);
			this.Controls.Add(this.TPSA);
			this.Controls.Add(this.TPUSValue2);
			this.Controls.Add(this.TPSAValue2);
			this.Controls.Add(this.TPUS);
			this.Controls.Add(this.TPViewValue2);
			this.Controls.Add(this.TPVIEW);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseUsage";
			this.ShowIcon = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
