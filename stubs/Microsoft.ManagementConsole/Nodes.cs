// Stand-in for the MMC 3.0 SDK: scope nodes, their actions, standard verbs and the shared data
// a node offers to the extensions of its node type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole.Internal;

namespace Microsoft.ManagementConsole
{
	/// <summary>
	/// This stub's enum has only None, Refresh and Properties. The SDK's StandardVerbs also has
	/// other verbs, such as Delete and Rename.
	/// </summary>
	[Flags]
	public enum StandardVerbs
	{
		None = 0,
		Refresh = 1,
		Properties = 2,
	}

	public abstract class Node
	{
		string displayName;
		StandardVerbs enabledStandardVerbs;

		protected Node()
		{
			ActionsPaneItems = new ActionsPaneItemCollection(this);
			SharedData = new SharedDataItemCollection();
		}

		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; ConsoleHost.Current?.NodeChanged(this); }
		}
		public object Tag { get; set; }
		public ActionsPaneItemCollection ActionsPaneItems { get; private set; }
		public SharedDataItemCollection SharedData { get; private set; }
		public SnapInBase SnapIn { get; internal set; }

		public StandardVerbs EnabledStandardVerbs
		{
			get { return enabledStandardVerbs; }
			set { enabledStandardVerbs = value; ConsoleHost.Current?.NodeChanged(this); }
		}
	}

	public class ScopeNode : Node
	{
		readonly Guid nodeType;

		public ScopeNode() : this(false) { }

		public ScopeNode(bool hideExpandIcon)
		{
			NodeTypeAttribute attribute = (NodeTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NodeTypeAttribute));
			nodeType = attribute != null ? attribute.Guid : Guid.Empty;
			Children = new ScopeNodeCollection(this);
			ViewDescriptions = new ViewDescriptionCollection();
		}

		public ScopeNode(Guid nodeType) : this(false) { this.nodeType = nodeType; }

		public Guid NodeType { get { return nodeType; } }
		public int ImageIndex { get; set; }
		public ScopeNode Parent { get; internal set; }
		public ScopeNodeCollection Children { get; private set; }
		public ViewDescriptionCollection ViewDescriptions { get; private set; }

		// The console asks OnAddPropertyPages for the pages and shows them as one sheet.
		public void ShowPropertySheet(string title)
		{
			ConsoleHost.Current.ShowPropertySheet(this, title);
		}

		protected virtual void OnAction(Action action, AsyncStatus status) { }
		protected virtual void OnExpand(AsyncStatus status) { }
		protected virtual void OnRefresh(AsyncStatus status) { }
		protected virtual void OnAddPropertyPages(PropertyPageCollection propertyPageCollection) { }

		internal void DoAction(Action action) { OnAction(action, new AsyncStatus()); }
		internal void DoExpand() { OnExpand(new AsyncStatus()); }
		internal void DoRefresh() { OnRefresh(new AsyncStatus()); }
		internal void DoAddPropertyPages(PropertyPageCollection pages) { OnAddPropertyPages(pages); }
	}

	public sealed class ScopeNodeCollection : IEnumerable<ScopeNode>
	{
		readonly ScopeNode owner;
		readonly List<ScopeNode> nodes = new List<ScopeNode>();

		internal ScopeNodeCollection(ScopeNode owner) { this.owner = owner; }

		public int Count { get { return nodes.Count; } }
		public ScopeNode this[int index] { get { return nodes[index]; } }

		// A node joins the tree: it belongs to the snap-in whose assembly defines it, and the
		// extensions of its node type are loaded for it.
		public void Add(ScopeNode node)
		{
			node.Parent = owner;
			node.SnapIn = ConsoleHost.Current.OwnerOf(node, owner);
			nodes.Add(node);
			ConsoleHost.Current.NodeAdded(node);
		}

		public void Remove(ScopeNode node)
		{
			if (nodes.Remove(node))
				ConsoleHost.Current.NodeRemoved(node);
		}

		public IEnumerator<ScopeNode> GetEnumerator() { return nodes.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ActionEventArgs : EventArgs
	{
		public ActionEventArgs(Action action) { Action = action; }
		public Action Action { get; private set; }
	}

	// An action of a node, shown in the actions pane and the node's context menu.
	public class Action
	{
		public delegate void ActionEventHandler(object sender, ActionEventArgs e);
		public event ActionEventHandler Triggered;

		public Action(string displayName, string description)
		{
			DisplayName = displayName;
			Description = description;
		}

		public string DisplayName { get; set; }
		public string Description { get; set; }
		public object Tag { get; set; }

		// The node is the sender, as the handlers expect.
		internal void Trigger(ScopeNode node)
		{
			Triggered?.Invoke(node, new ActionEventArgs(this));
			node.DoAction(this);
		}
	}

	public sealed class ActionsPaneItemCollection : IEnumerable<Action>
	{
		readonly Node owner;
		readonly List<Action> items = new List<Action>();
		internal ActionsPaneItemCollection(Node owner) { this.owner = owner; }

		public int Count { get { return items.Count; } }
		public void Add(Action action) { Insert(items.Count, action); }
		public void Insert(int index, Action action)
		{
			items.Insert(index, action);
			ConsoleHost.Current?.NodeChanged(owner);
		}
		public IEnumerator<Action> GetEnumerator() { return items.ToList().GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	// Data a node shares with the extensions of its node type, by clipboard format. An item an
	// extension adds reads the data of the node's writable item of the same format.
	public class SharedDataItem
	{
		internal SharedDataItemCollection Collection;
		public SharedDataItem(string clipboardFormatId) { ClipboardFormatId = clipboardFormatId; }
		public string ClipboardFormatId { get; private set; }

		public virtual byte[] GetData()
		{
			WritableSharedDataItem source = Collection?.OfType<WritableSharedDataItem>().FirstOrDefault(i => i.ClipboardFormatId == ClipboardFormatId);
			return source?.GetData();
		}
	}

	public class WritableSharedDataItem : SharedDataItem
	{
		byte[] data;
		/// <summary>
		/// The stub ignores requiresCallback, so GetData only returns what SetData last stored, or
		/// null before any SetData. In the SDK, passing true makes the console ask the owning node
		/// for the data through its shared-data callback.
		/// </summary>
		public WritableSharedDataItem(string clipboardFormatId, bool requiresCallback) : base(clipboardFormatId) { }
		public void SetData(byte[] data) { this.data = data; }
		public override byte[] GetData() { return data; }
	}

	public sealed class SharedDataItemCollection : IEnumerable<SharedDataItem>
	{
		readonly List<SharedDataItem> items = new List<SharedDataItem>();

		public void Add(SharedDataItem item)
		{
			item.Collection = this;
			items.Add(item);
		}

		public SharedDataItem GetItem(string clipboardFormatId)
		{
			return items.FirstOrDefault(i => i.ClipboardFormatId == clipboardFormatId);
		}

		public IEnumerator<SharedDataItem> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
