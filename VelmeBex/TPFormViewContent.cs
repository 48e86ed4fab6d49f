using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// The host node's view: the registered extensions, and adding a computer to the selected one.
	/// </summary>
	public class TPFormViewContent : UserControl, IFormViewControl
	{
		private static TPFormViewContent instance;

		private ListView listExtensions = new ListView();
		private Button btnAdd = new Button();

		public TPFormViewContent()
		{
			instance = this;
			listExtensions.Dock = DockStyle.Fill;
			listExtensions.MultiSelect = false;
			listExtensions.LargeImageList = new ImageList();
			listExtensions.LargeImageList.ImageSize = new Size(32, 32);
			listExtensions.SelectedIndexChanged += delegate { UpdateEnabled(); };
			listExtensions.ItemActivate += delegate { AddComputer(); };
			btnAdd.Text = "Add computer...";
			btnAdd.Dock = DockStyle.Bottom;
			btnAdd.Click += delegate { AddComputer(); };
			Controls.Add(listExtensions);
			Controls.Add(btnAdd);
		}

		public void Initialize(FormView view)
		{
			TPMMCRegister.NewExtensionRegistered += delegate { BeginInvoke(new MethodInvoker(FillExtensions)); };
			FillExtensions();
		}

		/// <summary>
		/// The extensions by priority, lower values first.
		/// </summary>
		private void FillExtensions()
		{
			listExtensions.Items.Clear();
			listExtensions.LargeImageList.Images.Clear();
			foreach (KeyValuePair<string, Extension> entry in TPMMCRegister.Instance.RegisteredExtensions.OrderBy(e => e.Value._priority))
			{
				listExtensions.LargeImageList.Images.Add(entry.Value._image);
				ListViewItem item = new ListViewItem(entry.Value._name, listExtensions.LargeImageList.Images.Count - 1);
				item.Tag = entry.Key;
				listExtensions.Items.Add(item);
			}
			if (listExtensions.Items.Count > 0)
			{
				listExtensions.Items[0].Selected = true;
			}
			UpdateEnabled();
		}

		private string SelectedGuid
		{
			get { return listExtensions.SelectedItems.Count == 1 ? (string)listExtensions.SelectedItems[0].Tag : null; }
		}

		/// <summary>
		/// A computer can be added unless the extension is a singleton that is mounted already.
		/// </summary>
		private void UpdateEnabled()
		{
			string guid = SelectedGuid;
			btnAdd.Enabled = guid != null && !(TPMMCRegister.Instance.IsSingleton(guid) && TPMMCRegister.Instance.IsMounted(guid));
		}

		private void AddComputer()
		{
			string guid = SelectedGuid;
			if (!btnAdd.Enabled || guid == null)
			{
				return;
			}
			using (FormSelectComputer dialog = new FormSelectComputer())
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				string computer = dialog.SelectedComputer;
				// The extension builds its node on the console's thread, so the registrar is
				// called from another one.
				ThreadPool.QueueUserWorkItem(delegate
				{
					bool added = TPMMCRegister.Instance.AddChildNode(guid, computer);
					BeginInvoke(new MethodInvoker(delegate
					{
						UpdateEnabled();
						if (!added)
						{
							MessageBox.Show(this, String.Format("The computer '{0}' could not be added.", computer), "DalroTo", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}));
				});
			}
		}

		/// <summary>
		/// Updates whether a computer can be added to the extension with this GUID.
		/// </summary>
		public static void TriggerEnabledProperty(string guid)
		{
			if (instance != null && instance.IsHandleCreated)
			{
				instance.BeginInvoke(new MethodInvoker(instance.UpdateEnabled));
			}
		}
	}
}
