/*
 * Dialog that lets the user pick the local computer or enter or browse for a remote one. The radio
 * and text handlers keep OK enabled whenever Local is checked, or only while the name box is
 * non-empty in remote mode. Browse fills the name box from a computer picker. SelectedComputer
 * stays empty unless Remote is checked when OK is clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalroTo.Common.UIComponents.ObjectPicker;
using System.Text.RegularExpressions;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// Dialog to select the local or a remote computer.
	/// </summary>
	public class FormSelectComputer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.GroupBox groupComputer;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.TextBox txtComputer;
		private System.Windows.Forms.RadioButton radioRemote;
		private System.Windows.Forms.RadioButton radioLocal;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private string strComputer;
		private System.ComponentModel.Container components = null;

		public FormSelectComputer()
		{
			// Stays false if InitializeComponent throws, so the finally block disposes the partly
			// built form.
			bool succeeded = false;
			try
			{
				// Required for Win Form Designer support
				InitializeComponent();

				this.AcceptButton = btnOk;
				this.CancelButton = btnCancel;

				// An empty string stands for the local computer; btnOk_Click overwrites it only in
				// remote mode.
				strComputer = string.Empty;

				succeeded = true;
			}
			finally
			{
				if (!succeeded)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Returns the selected computer.
		/// </summary>
		public string SelectedComputer
		{
			get { return strComputer; }
		}

		private void DisposeComponents()
		{
            components?.Dispose();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(FormSelectComputer));
			this.lblMessage = new System.Windows.Forms.Label();
			this.groupComputer = new System.Windows.Forms.GroupBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtComputer = new System.Windows.Forms.TextBox();
			this.radioRemote = new System.Windows.Forms.RadioButton();
			this.radioLocal = new System.Windows.Forms.RadioButton();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupComputer.SuspendLayout();
			this.SuspendLayout();
			this.lblMessage.AccessibleDescription = null;
			this.lblMessage.AccessibleName = null;
			resources.ApplyResources(this.lblMessage, "lblMessage");
			this.lblMessage.Font = null;
			this.lblMessage.Name = "lblMessage";
			this.groupComputer.AccessibleDescription = null;
			this.groupComputer.AccessibleName = null;
			resources.ApplyResources(this.groupComputer, "groupComputer");
			this.groupComputer.BackgroundImage = null;
			this.groupComputer.Controls.Add(this.btnBrowse);
			this.groupComputer.Controls.Add(this.txtComputer);
			this.groupComputer.Controls.Add(this.radioRemote);
			this.groupComputer.Controls.Add(this.radioLocal);
			this.groupComputer.Font = null;
			this.groupComputer.Name = "groupComputer";
			this.groupComputer.TabStop = false;
			this.btnBrowse.AccessibleDescription = null;
			this.btnBrowse.AccessibleName = null;
			resources.ApplyResources(this.btnBrowse, "btnBrowse");
			this.btnBrowse.BackgroundImage = null;
			this.btnBrowse.Font = null;
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			this.txtComputer.AccessibleDescription = null;
			this.txtComputer.AccessibleName = null;
			resources.ApplyResources(this.txtComputer, "txtComputer");
			this.txtComputer.BackgroundImage = null;
			this.txtComputer.Font = null;
			this.txtComputer.Name = "txtComputer";
			this.txtComputer.TextChanged += new System.EventHandler(this.txtComputer_TextChanged);
			this.radioRemote.AccessibleDescription = null;
			this.radioRemote.AccessibleName = null;
			resources.ApplyResources(this.radioRemote, "radioRemote");
			this.radioRemote.BackgroundImage = null;
			this.radioRemote.Font = null;
			this.radioRemote.Name = "radioRemote";
			this.radioRemote.UseVisualStyleBackColor = true;
			this.radioRemote.CheckedChanged += new System.EventHandler(this.radioRemote_CheckedChanged);
			this.radioLocal.AccessibleDescription = null;
			this.radioLocal.AccessibleName = null;
			resources.ApplyResources(this.radioLocal, "radioLocal");
			this.radioLocal.BackgroundImage = null;
			this.radioLocal.Checked = true;
			this.radioLocal.Font = null;
			this.radioLocal.Name = "radioLocal";
			this.radioLocal.TabStop = true;
			this.radioLocal.UseVisualStyleBackColor = true;
			this.radioLocal.CheckedChanged += new System.EventHandler(this.radioLocal_CheckedChanged);
			this.btnOk.AccessibleDescription = null;
			this.btnOk.AccessibleName = null;
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.BackgroundImage = null;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Font = null;
			this.btnOk.Name = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.AccessibleDescription = null;
			this.btnCancel.AccessibleName = null;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.BackgroundImage = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = null;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.AcceptButton = this.btnOk;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.groupComputer);
			this.Controls.Add(this.lblMessage);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSelectComputer";
			this.ShowIcon = false;
			this.groupComputer.ResumeLayout(false);
			this.groupComputer.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Handles both radio buttons, so it runs for either one's change and reads the current
		/// state rather than the sender.
		/// </summary>
		private void radioRemote_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioRemote.Checked)
				btnOk.Enabled = !string.IsNullOrEmpty(txtComputer.Text);
			else
				btnOk.Enabled = true;

			txtComputer.Enabled = radioRemote.Checked;
			btnBrowse.Enabled = radioRemote.Checked;

			if (txtComputer.Enabled)
				txtComputer.Focus();
		}

		private void radioLocal_CheckedChanged(object sender, System.EventArgs e)
		{
			radioRemote_CheckedChanged(sender, e);
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			ComputerPicker browse = new ComputerPicker(true);
			ObjectPicker.ADItem[] selection = browse.ShowComputerPickerAD(this.Handle);

			if (selection != null && selection.Length >= 1)
			{
				Regex regex = new Regex(@"WinNT://([^/]+)/([^/\$]+)\$");
				Match m = null;

				if (!string.IsNullOrEmpty(selection[0].Path))
				{
					m = regex.Match(selection[0].Path);
				}

				if (m != null && m.Success && m.Groups.Count > 2)
				{
					txtComputer.Text = m.Groups[1] + @"\" + m.Groups[2];
				}
				else
				{
					// Used when Path is empty or does not match the WinNT pattern.
					txtComputer.Text = selection[0].Name;
				}
			}
		}

		private void txtComputer_TextChanged(object sender, System.EventArgs e)
		{
			btnOk.Enabled = !string.IsNullOrEmpty(txtComputer.Text);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// In local mode nothing is assigned, so SelectedComputer keeps its empty value.
			if (radioRemote.Checked)
				strComputer = txtComputer.Text;
		}

		/// <summary>
		/// Dispose class
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// When disposing is false, managed components are not touched and only the base
			// cleanup runs.
			if(disposing)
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
