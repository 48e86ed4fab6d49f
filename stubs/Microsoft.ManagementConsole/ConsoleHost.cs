// Stand-in for the Management Console itself (mmc.exe): the window that hosts the snap-ins. It
// loads the primary snap-in and the namespace extensions of each node type, shows the scope tree,
// the selected node's view (form view or message view), its actions and standard verbs, and its
// property sheet. One thread runs the UI; snap-ins reach it through ISynchronizeInvoke.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;

namespace Microsoft.ManagementConsole.Internal
{
	public sealed class ConsoleHost
	{
		readonly Form window = new Form { Size = new Size(1100, 760), StartPosition = FormStartPosition.CenterScreen };
		readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ImageList = new ImageList() };
		readonly Panel viewPanel = new Panel { Dock = DockStyle.Fill };
		readonly FlowLayoutPanel actionsPanel = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 200, FlowDirection = FlowDirection.TopDown, BorderStyle = BorderStyle.FixedSingle };
		readonly List<Type> extensionTypes = new List<Type>();
		readonly List<NamespaceExtension> extensions = new List<NamespaceExtension>();
		readonly Dictionary<ScopeNode, TreeNode> treeNodes = new Dictionary<ScopeNode, TreeNode>();
		readonly Dictionary<ScopeNode, object> views = new Dictionary<ScopeNode, object>();
		readonly Dictionary<ScopeNode, PropertySheet> sheets = new Dictionary<ScopeNode, PropertySheet>();
		readonly Dictionary<Image, int> treeImages = new Dictionary<Image, int>();
		ScopeNode selected;

		public static ConsoleHost Current { get; private set; }

		ConsoleHost()
		{
			Current = this;
			SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
			split.Panel1.Controls.Add(tree);
			split.Panel2.Controls.Add(viewPanel);
			window.Controls.Add(split);
			window.Controls.Add(actionsPanel);
			IntPtr handle = window.Handle;
			split.SplitterDistance = 260;
			tree.AfterSelect += (sender, e) => Select((ScopeNode)e.Node.Tag);
			tree.BeforeExpand += (sender, e) => ((ScopeNode)e.Node.Tag).DoExpand();
			tree.NodeMouseClick += (sender, e) =>
			{
				if (e.Button != MouseButtons.Right)
					return;
				tree.SelectedNode = e.Node;
				ContextMenuStrip menu = new ContextMenuStrip();
				foreach (KeyValuePair<string, System.Action> item in Commands((ScopeNode)e.Node.Tag))
					menu.Items.Add(item.Key, null, delegate { item.Value(); });
				menu.Show(tree, e.Location);
			};
			// Closing shuts down the views, then the extensions, then the primary snap-in, and
			// neither asks to save nor saves anything, unlike MMC, which offers to save a modified
			// console before it closes.
			window.FormClosing += delegate
			{
				foreach (object view in views.Values)
					Shutdown(view);
				foreach (NamespaceExtension extension in extensions)
					extension.Shutdown();
				PrimarySnapIn?.Shutdown();
			};
		}

		public Form Window { get { return window; } }
		public SnapIn PrimarySnapIn { get; private set; }
		public ScopeNode RootNode { get { return PrimarySnapIn.RootNode; } }
		public IEnumerable<NamespaceExtension> Extensions { get { return extensions.ToList(); } }

		// The mmc program: loads the snap-ins (primary first) and runs the console on this thread.
		public static void Run(string[] assemblyPaths)
		{
			ConsoleHost host = new ConsoleHost();
			host.Load(assemblyPaths);
			Application.Run(host.window);
		}

		// The same on a UI thread of its own; returns once the snap-ins are loaded.
		public static ConsoleHost Start(string[] assemblyPaths)
		{
			ConsoleHost host = null;
			Exception error = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				try
				{
					host = new ConsoleHost();
					host.Load(assemblyPaths);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				ready.Set();
				if (error == null)
					Application.Run(host.window);
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			ready.WaitOne();
			if (error != null)
				throw new InvalidOperationException("The console could not load its snap-ins.", error);
			return host;
		}

		public T Invoke<T>(Func<T> function) { return (T)window.Invoke(function); }
		public void Invoke(System.Action action) { window.Invoke(action); }

		void Load(string[] assemblyPaths)
		{
			List<Type> types = new List<Type>();
			foreach (string path in assemblyPaths)
			{
				Assembly assembly = Assembly.LoadFrom(path);
				try
				{
					types.AddRange(assembly.GetTypes());
				}
				catch (ReflectionTypeLoadException ex)
				{
					types.AddRange(ex.Types.Where(t => t != null));
				}
			}
			extensionTypes.AddRange(types.Where(t => typeof(NamespaceExtension).IsAssignableFrom(t) && !t.IsAbstract));
			// The primary snap-in is the first non-abstract SnapIn type found across the given
			// assemblies in load order, and only that one is created, whereas MMC loads the
			// snap-ins added to the console from their registration.
			PrimarySnapIn = (SnapIn)Activator.CreateInstance(types.First(t => typeof(SnapIn).IsAssignableFrom(t) && !t.IsAbstract));
			PrimarySnapIn.Initialize();
			UpdateTitle();
			NodeAdded(RootNode);
			Select(RootNode);
		}

		internal SnapInBase OwnerOf(ScopeNode node, ScopeNode parent)
		{
			Assembly assembly = node.GetType().Assembly;
			if (parent.SnapIn != null && parent.SnapIn.GetType().Assembly == assembly)
				return parent.SnapIn;
			return extensions.FirstOrDefault(e => e.PrimaryNode == parent && e.GetType().Assembly == assembly) ?? parent.SnapIn;
		}

		internal void NodeAdded(ScopeNode node)
		{
			// shown once the extensions below have loaded: MMC looks a node's image up when it draws
			// the node, so a snap-in may add its images after the node
			window.BeginInvoke(new System.Action(() => AddTreeNode(node)));
			foreach (Type type in extensionTypes)
			{
				// Extensions are matched here by the ExtendsNodeTypeAttribute on types from the
				// loaded assemblies, unlike MMC, which looks them up in the registry under the
				// node type; one that throws while being created or initialized is written to
				// standard error, and the loop goes on with the next type.
				if (!type.GetCustomAttributes(typeof(ExtendsNodeTypeAttribute), false).Cast<ExtendsNodeTypeAttribute>().Any(a => a.Guid == node.NodeType))
					continue;
				try
				{
					NamespaceExtension extension = (NamespaceExtension)Activator.CreateInstance(type);
					extension.PrimaryNode = node;
					extensions.Add(extension);
					extension.Initialize();
				}
				catch (Exception ex)
				{
					System.Console.Error.WriteLine("Snap-in {0} failed to load under {1}: {2}", type.FullName, node.DisplayName, ex);
				}
			}
		}

		internal void NodeRemoved(ScopeNode node)
		{
			foreach (ScopeNode child in node.Children)
				NodeRemoved(child);
			foreach (NamespaceExtension extension in extensions.Where(e => e.PrimaryNode == node).ToList())
			{
				extensions.Remove(extension);
				extension.Shutdown();
			}
			Post(() =>
			{
				if (sheets.ContainsKey(node))
					sheets[node].Cancel();
				if (selected == node)
					Select(node.Parent);
				if (views.TryGetValue(node, out object view))
					Shutdown(view);
				views.Remove(node);
				if (treeNodes.TryGetValue(node, out TreeNode treeNode))
					treeNode.Remove();
				treeNodes.Remove(node);
			});
		}

		// MMC shuts a view down and disposes its control when the view closes.
		static void Shutdown(object view)
		{
			(view as View)?.DoShutdown();
			((view as FormView)?.Control ?? view as Control)?.Dispose();
		}

		internal void NodeChanged(Node node)
		{
			ScopeNode scopeNode = node as ScopeNode;
			if (scopeNode == null || !treeNodes.ContainsKey(scopeNode))
				return;
			Post(() =>
			{
				treeNodes[scopeNode].Text = scopeNode.DisplayName;
				if (scopeNode == selected)
					UpdateActions();
			});
		}

		void Post(System.Action action)
		{
			if (window.InvokeRequired)
				window.BeginInvoke(action);
			else
				action();
		}

		void AddTreeNode(ScopeNode node)
		{
			if (treeNodes.ContainsKey(node) || (node.Parent != null && !treeNodes.ContainsKey(node.Parent)))
				return;
			TreeNode treeNode = new TreeNode(node.DisplayName) { Tag = node };
			SnapInImageList images = node.SnapIn?.SmallImages;
			if (images != null && node.ImageIndex < images.Count)
			{
				Image image = images[node.ImageIndex];
				if (!treeImages.ContainsKey(image))
				{
					treeImages[image] = tree.ImageList.Images.Count;
					tree.ImageList.Images.Add(image);
				}
				treeNode.ImageIndex = treeNode.SelectedImageIndex = treeImages[image];
			}
			treeNodes[node] = treeNode;
			if (node.Parent == null)
				tree.Nodes.Add(treeNode);
			else
				treeNodes[node.Parent].Nodes.Add(treeNode);
			foreach (ScopeNode child in node.Children)
				AddTreeNode(child);
			treeNode.Parent?.Expand();
		}

		// Shows the node's view, created on first use: the control is created, hosted and initialized
		// before the view's OnInitialize, then OnShow; the view it replaces gets OnHide.
		public object Select(ScopeNode node)
		{
			if (node != selected)
			{
				(CurrentView as View)?.DoHide();
				selected = node;
				viewPanel.Controls.Clear();
				if (!views.ContainsKey(node))
				{
					try
					{
						views[node] = CreateView(node);
					}
					catch (Exception ex)
					{
						// as MMC does, the snap-in's failure is shown in place of its view
						System.Console.Error.WriteLine(ex);
						views[node] = new Label { Dock = DockStyle.Fill, Text = "The snap-in failed to create its view:\n" + ex.GetBaseException().Message };
					}
				}
				object view = views[node];
				Control content = view as Control ?? (view as FormView)?.Control;
				if (content != null)
					viewPanel.Controls.Add(content);
				(view as View)?.DoShow();
				if (treeNodes.ContainsKey(node))
					tree.SelectedNode = treeNodes[node];
				UpdateActions();
			}
			return CurrentView;
		}

		public object CurrentView { get { return selected != null && views.ContainsKey(selected) ? views[selected] : null; } }

		object CreateView(ScopeNode node)
		{
			if (node.ViewDescriptions.Count == 0)
				return null;
			ViewDescription description = node.ViewDescriptions[node.ViewDescriptions.DefaultIndex];
			MessageViewDescription message = description as MessageViewDescription;
			if (message != null)
			{
				Panel panel = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.Window };
				// Question and None both get the information icon here, whereas MMC shows a
				// question icon for Question and no icon for None.
				Icon icon = message.IconId == MessageViewIcon.Error ? SystemIcons.Error : message.IconId == MessageViewIcon.Warning ? SystemIcons.Warning : SystemIcons.Information;
				panel.Controls.Add(new PictureBox { Image = icon.ToBitmap(), Location = new Point(16, 16), Size = new Size(32, 32) });
				panel.Controls.Add(new Label { Text = message.Title, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Location = new Point(60, 16), AutoSize = true });
				panel.Controls.Add(new Label { Text = message.BodyText, Location = new Point(60, 44), MaximumSize = new Size(600, 0), AutoSize = true });
				return panel;
			}
			FormViewDescription form = (FormViewDescription)description;
			FormView view = (FormView)Activator.CreateInstance(form.ViewType);
			view.ScopeNode = node;
			Control control = (Control)Activator.CreateInstance(form.ControlType);
			control.Dock = DockStyle.Fill;
			// hosted, with its window handle, before the view initializes, as MMC does
			viewPanel.Controls.Add(control);
			view.Control = control;
			((IFormViewControl)control).Initialize(view);
			view.DoInitialize();
			return view;
		}

		// The node's actions, then the standard verbs that the node or its view enables.
		IEnumerable<KeyValuePair<string, System.Action>> Commands(ScopeNode node)
		{
			foreach (Action action in node.ActionsPaneItems)
				yield return new KeyValuePair<string, System.Action>(action.DisplayName, () => action.Trigger(node));
			View view = node == selected ? CurrentView as View : null;
			// Only Refresh and Properties are offered; the other standard verbs MMC knows, such as
			// Delete, Rename or Print, are not shown here even when the node or view enables them.
			StandardVerbs verbs = node.EnabledStandardVerbs | (view != null ? view.SelectionData.EnabledStandardVerbs : StandardVerbs.None);
			if ((verbs & StandardVerbs.Refresh) != 0)
				yield return new KeyValuePair<string, System.Action>("Refresh", () => Refresh(node));
			if ((verbs & StandardVerbs.Properties) != 0)
				yield return new KeyValuePair<string, System.Action>("Properties", () => ShowPropertySheet(node, node.DisplayName));
		}

		void UpdateActions()
		{
			actionsPanel.Controls.Clear();
			if (selected == null)
				return;
			actionsPanel.Controls.Add(new Label { Text = "Actions: " + selected.DisplayName, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), AutoSize = true, MaximumSize = new Size(190, 0) });
			foreach (KeyValuePair<string, System.Action> command in Commands(selected))
			{
				LinkLabel link = new LinkLabel { Text = command.Key, AutoSize = true };
				link.LinkClicked += delegate { command.Value(); };
				actionsPanel.Controls.Add(link);
			}
		}

		public void Trigger(ScopeNode node, Action action) { action.Trigger(node); }

		// Refresh goes to the view when its selection enables the verb, else to the node.
		public void Refresh(ScopeNode node)
		{
			View view = views.ContainsKey(node) ? views[node] as View : null;
			if (view != null && (view.SelectionData.EnabledStandardVerbs & StandardVerbs.Refresh) != 0)
				view.DoRefresh();
			else
				node.DoRefresh();
		}

		internal void ShowPropertySheet(ScopeNode node, string title)
		{
			if (sheets.ContainsKey(node))
			{
				sheets[node].Window.Activate();
				return;
			}
			PropertyPageCollection pages = new PropertyPageCollection();
			node.DoAddPropertyPages(pages);
			if (pages.Count == 0)
				return;
			PropertySheet sheet = new PropertySheet(this, title, pages);
			sheets[node] = sheet;
			sheet.Window.Show(window);
		}

		public PropertySheet SheetOf(ScopeNode node) { return sheets.ContainsKey(node) ? sheets[node] : null; }

		internal void SheetClosed(PropertySheet sheet)
		{
			foreach (ScopeNode node in sheets.Where(s => s.Value == sheet).Select(s => s.Key).ToList())
				sheets.Remove(node);
		}

		internal DialogResult ShowMessage(Form owner, MessageBoxParameters parameters)
		{
			if (owner.InvokeRequired)
				return (DialogResult)owner.Invoke(new Func<DialogResult>(() => ShowMessage(owner, parameters)));
			return MessageBox.Show(owner, parameters.Text, parameters.Caption, parameters.Buttons, parameters.Icon);
		}

		internal void UpdateTitle()
		{
			SnapInSettingsAttribute settings = PrimarySnapIn == null ? null : (SnapInSettingsAttribute)Attribute.GetCustomAttribute(PrimarySnapIn.GetType(), typeof(SnapInSettingsAttribute));
			bool modified = (PrimarySnapIn != null && PrimarySnapIn.IsModified) || extensions.Any(e => e.IsModified);
			Post(() => window.Text = "Console Root" + (settings != null ? " - " + settings.DisplayName : "") + (modified ? " *" : ""));
		}
	}
}
