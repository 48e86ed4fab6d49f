// Stand-in for the MMC 3.0 SDK: property pages and the property sheet that hosts them (pages as
// tabs; OK, Cancel and Apply drive OnInitialize, OnSetActive, OnApply, OnOK, QueryCancel,
// OnCancel and OnDestroy; Apply is enabled while a page is dirty).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;
using Microsoft.ManagementConsole.Internal;

namespace Microsoft.ManagementConsole
{
	public class PropertyPage
	{
		bool dirty;

		public string Title { get; set; }
		public Control Control { get; set; }
		public PropertySheet ParentSheet { get; internal set; }
		public bool Initialized { get; private set; }
		public bool Destroyed { get; private set; }

		public bool Dirty
		{
			get { return dirty; }
			set { dirty = value; ParentSheet?.UpdateButtons(); }
		}

		protected virtual void OnInitialize() { }
		protected virtual void OnSetActive() { }
		protected virtual bool OnApply() { return true; }
		protected virtual bool OnOK() { return OnApply(); }
		protected virtual bool QueryCancel() { return true; }
		protected virtual void OnCancel() { }
		protected virtual void OnDestroy() { }

		internal void Activate()
		{
			if (!Initialized)
			{
				Initialized = true;
				OnInitialize();
			}
			OnSetActive();
		}
		internal bool Apply() { return OnApply(); }
		internal bool Ok() { return OnOK(); }
		internal bool CanCancel() { return QueryCancel(); }
		internal void Cancel() { OnCancel(); }
		internal void Destroy()
		{
			Destroyed = true;
			OnDestroy();
		}
	}

	public sealed class PropertyPageCollection : List<PropertyPage>
	{
	}

	// One sheet per node: the pages the node adds, initialized when their tab is first shown.
	public sealed class PropertySheet
	{
		readonly Form form = new Form();
		readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
		readonly Button buttonApply = new Button { Text = "&Apply", Enabled = false };
		readonly ConsoleHost host;
		bool closing;

		internal PropertySheet(ConsoleHost host, string title, PropertyPageCollection pages)
		{
			this.host = host;
			Pages = pages;
			form.Text = title;
			form.Size = new Size(520, 560);
			form.StartPosition = FormStartPosition.CenterParent;
			Button buttonOk = new Button { Text = "OK" };
			Button buttonCancel = new Button { Text = "Cancel" };
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			buttons.Controls.AddRange(new Control[] { buttonApply, buttonCancel, buttonOk });
			form.Controls.Add(tabs);
			form.Controls.Add(buttons);
			foreach (PropertyPage page in pages)
			{
				page.ParentSheet = this;
				TabPage tab = new TabPage(page.Title);
				if (page.Control != null)
				{
					page.Control.Dock = DockStyle.Fill;
					tab.Controls.Add(page.Control);
				}
				tabs.TabPages.Add(tab);
			}
			tabs.SelectedIndexChanged += delegate { ActivePage?.Activate(); };
			form.Load += delegate { ActivePage?.Activate(); };
			buttonOk.Click += delegate { Ok(); };
			buttonCancel.Click += delegate { Cancel(); };
			buttonApply.Click += delegate { Apply(); };
			form.FormClosing += (sender, e) => e.Cancel = !closing && !CancelPages();
		}

		public PropertyPageCollection Pages { get; private set; }
		public Form Window { get { return form; } }
		public PropertyPage ActivePage { get { return tabs.SelectedIndex < 0 ? null : Pages[tabs.SelectedIndex]; } }

		public void SetActivePage(int index)
		{
			tabs.SelectedIndex = index;
		}

		public DialogResult ShowDialog(MessageBoxParameters parameters)
		{
			return host.ShowMessage(form, parameters);
		}

		internal void UpdateButtons()
		{
			if (form.InvokeRequired)
				form.BeginInvoke(new MethodInvoker(UpdateButtons));
			else
				buttonApply.Enabled = Pages.Any(p => p.Dirty);
		}

		IEnumerable<PropertyPage> Initialized { get { return Pages.Where(p => p.Initialized).ToList(); } }

		public bool Apply()
		{
			foreach (PropertyPage page in Initialized)
				if (!page.Apply())
					return false;
			foreach (PropertyPage page in Pages)
				page.Dirty = false;
			return true;
		}

		public bool Ok()
		{
			foreach (PropertyPage page in Initialized)
				if (!page.Ok())
					return false;
			Close();
			return true;
		}

		public bool Cancel()
		{
			if (!CancelPages())
				return false;
			form.Close();
			return true;
		}

		bool CancelPages()
		{
			if (!Initialized.All(p => p.CanCancel()))
				return false;
			foreach (PropertyPage page in Initialized)
				page.Cancel();
			Destroy();
			return true;
		}

		void Close()
		{
			Destroy();
			form.Close();
		}

		void Destroy()
		{
			closing = true;
			foreach (PropertyPage page in Initialized)
				page.Destroy();
			host.SheetClosed(this);
		}
	}
}
