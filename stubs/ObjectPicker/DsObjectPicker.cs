// Stand-in for the Windows directory object picker (objsel.h: CLSID_DsObjectPicker with
// IDsObjectPicker::Initialize/InvokeDialog and the DS_SELECTION it returns), a host dialog.
// It lists the directory objects of the asked classes, found with System.DirectoryServices under
// the domain this machine belongs to: the setting DALROTO_LDAP (default below; the directory is
// stubs/directory).
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace ObjSel
{
	/// <summary>
	/// One chosen object, as DS_SELECTION gives it.
	/// </summary>
	public class DsSelection
	{
		public string Name;

		public string ADsPath;

		public string Class;
	}

	/// <summary>
	/// The picker dialog: multiSelect and the object classes stand for DSOP_FLAG_MULTISELECT and the
	/// DSOP_FILTER_* flags of Initialize.
	/// </summary>
	public class DsObjectPicker : Form
	{
		private ListView listObjects = new ListView();

		private Button btnOk = new Button();

		private string[] m_classes;

		public DsObjectPicker(bool multiSelect, params string[] objectClasses)
		{
			m_classes = objectClasses;
			Text = "Select " + string.Join(" or ", objectClasses);
			ClientSize = new System.Drawing.Size(460, 300);
			listObjects.Name = "listObjects";
			listObjects.SetBounds(8, 8, 444, 250);
			listObjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			listObjects.View = View.Details;
			listObjects.FullRowSelect = true;
			listObjects.HideSelection = false;
			listObjects.MultiSelect = multiSelect;
			listObjects.Sorting = SortOrder.Ascending;
			listObjects.Columns.Add("Name", 120);
			listObjects.Columns.Add("Type", 70);
			listObjects.Columns.Add("In Folder", 230);
			listObjects.SelectedIndexChanged += delegate { btnOk.Enabled = listObjects.SelectedItems.Count > 0; };
			listObjects.DoubleClick += delegate { if (btnOk.Enabled) DialogResult = DialogResult.OK; };
			btnOk.Name = "btnOk";
			btnOk.Text = "OK";
			btnOk.Enabled = false;
			btnOk.DialogResult = DialogResult.OK;
			btnOk.SetBounds(296, 266, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(377, 266, 75, 25);
			btnOk.Anchor = btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { listObjects, btnOk, btnCancel });
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Shows the dialog; returns the chosen objects, or null when it was cancelled (S_FALSE).
		/// </summary>
		public DsSelection[] InvokeDialog(IntPtr hwndParent)
		{
			string domain = Environment.GetEnvironmentVariable("DALROTO_LDAP") ?? "LDAP://127.0.0.1:3389/DC=dalroto,DC=test";
			// "LDAP://host:port/": ADsPaths are this server part and the object's DN.
			string server = domain.Substring(0, domain.IndexOf('/', domain.IndexOf("//") + 2) + 1);
			string filter = "(|(objectClass=" + string.Join(")(objectClass=", m_classes) + "))";
			try
			{
				using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(domain), filter, new string[] { "name", "objectClass" }))
				{
					foreach (SearchResult r in searcher.FindAll())
					{
						DsSelection found = new DsSelection();
						found.Name = r.Properties["name"][0].ToString();
						string dn = r.Path.Substring(r.Path.IndexOf('/', r.Path.IndexOf("//") + 2) + 1);
						found.ADsPath = server + dn;
						foreach (object c in r.Properties["objectClass"])
						{
							if (Array.IndexOf(m_classes, c.ToString().ToLower()) >= 0)
								found.Class = c.ToString().ToLower();
						}
						ListViewItem item = new ListViewItem(new string[] { found.Name, found.Class, dn.Substring(dn.IndexOf(',') + 1) });
						item.Tag = found;
						listObjects.Items.Add(item);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("The following error prevents the Object Picker from opening: " + ex.Message, Text);
				return null;
			}

			if (ShowDialog(Control.FromHandle(hwndParent)) != DialogResult.OK)
			{
				return null;
			}
			DsSelection[] selection = new DsSelection[listObjects.SelectedItems.Count];
			for (int i = 0; i < selection.Length; i++)
			{
				selection[i] = (DsSelection)listObjects.SelectedItems[i].Tag;
			}
			return selection;
		}
	}
}
