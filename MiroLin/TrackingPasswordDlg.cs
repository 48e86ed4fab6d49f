/*
 * Builds a fixed modal dialog in code that names the SQL login from a connection string and
 * collects a masked password. The caller reads the password with GetPassword after ShowDialog
 * returns OK.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using DalroTo.Common.Localization;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// Asks for the password of the SQL login named in a tracking connection string.
	/// </summary>
	public class TrackingPasswordDlg : Form
	{
		private TextBox txtPassword = new TextBox();

		public TrackingPasswordDlg(string connectionString)
		{
			Label lblLogin = new Label();
			Button btnOk = new Button();
			Button btnCancel = new Button();
			string login = "";
			// A malformed connection string makes the builder throw ArgumentException; the login
			// then stays empty and the dialog still opens.
			try
			{
				login = new SqlConnectionStringBuilder(connectionString).UserID;
			}
			catch (ArgumentException)
			{
			}
			Text = LocalizedResources.GetString("TITLE_ROOTNODE");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(320, 120);
			lblLogin.Text = LocalizedResources.GetString("MESSAGE_TypeInPassword") + " " + login;
			lblLogin.SetBounds(12, 12, 296, 36);
			txtPassword.UseSystemPasswordChar = true;
			txtPassword.SetBounds(12, 52, 296, 22);
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.SetBounds(152, 86, 75, 24);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(233, 86, 75, 24);
			Controls.AddRange(new Control[] { lblLogin, txtPassword, btnOk, btnCancel });
			// Enter closes the dialog with OK and Escape with Cancel, the same results the buttons
			// give through their DialogResult values.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		public string GetPassword()
		{
			return txtPassword.Text;
		}
	}
}
