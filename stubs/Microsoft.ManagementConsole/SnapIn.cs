// Stand-in for the MMC 3.0 SDK: snap-in bases, image lists, status objects and the console's
// message boxes. Every snap-in runs on the console's one UI thread; SnapInBase is
// ISynchronizeInvoke on it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Internal;

namespace Microsoft.ManagementConsole
{
	public abstract class SnapInBase : ISynchronizeInvoke
	{
		readonly SnapInImageList largeImages = new SnapInImageList();
		readonly SnapInImageList smallImages = new SnapInImageList();

		protected SnapInBase() { Host = ConsoleHost.Current; }

		internal ConsoleHost Host;
		public SnapInImageList LargeImages { get { return largeImages; } }
		public SnapInImageList SmallImages { get { return smallImages; } }
		public Advanced.Console Console { get { return new Advanced.Console(Host); } }

		// the console shows a changed snap-in as modified in its title
		public bool IsModified
		{
			get { return isModified; }
			set { isModified = value; Host?.UpdateTitle(); }
		}
		bool isModified;

		protected virtual void OnInitialize() { }
		protected virtual void OnShutdown(AsyncStatus status) { }
		internal void Initialize() { OnInitialize(); }
		internal void Shutdown() { OnShutdown(new AsyncStatus()); }

		public bool InvokeRequired { get { return Host.Window.InvokeRequired; } }
		public IAsyncResult BeginInvoke(Delegate method, object[] args) { return Host.Window.BeginInvoke(method, args); }
		public object EndInvoke(IAsyncResult result) { return Host.Window.EndInvoke(result); }
		public object Invoke(Delegate method, object[] args) { return Host.Window.Invoke(method, args); }
	}

	// The primary snap-in: owns the root of the scope tree.
	public abstract class SnapIn : SnapInBase
	{
		ScopeNode rootNode;
		public ScopeNode RootNode
		{
			get { return rootNode; }
			set { rootNode = value; value.SnapIn = this; }
		}
	}

	// Extends the nodes of another snap-in: PrimaryNode is the node it was loaded for.
	public abstract class NamespaceExtension : SnapInBase
	{
		public ScopeNode PrimaryNode { get; internal set; }
	}

	public sealed class SnapInImageList
	{
		readonly List<Image> images = new List<Image>();
		public int Count { get { return images.Count; } }
		public Image this[int index] { get { return images[index]; } }

		public void Add(Image image, Color transparentColor)
		{
			Bitmap bitmap = new Bitmap(image);
			bitmap.MakeTransparent(transparentColor);
			images.Add(bitmap);
		}

		public void Add(Icon icon) { images.Add(icon.ToBitmap()); }
	}

	public class AsyncStatus
	{
		public string StatusText { get; private set; }
		public bool Succeeded { get; private set; }
		public bool IsCompleted { get; private set; }

		public void Complete(string statusText, bool succeeded)
		{
			StatusText = statusText;
			Succeeded = succeeded;
			IsCompleted = true;
		}
	}

	public class SyncStatus
	{
	}
}

namespace Microsoft.ManagementConsole.Advanced
{
	public sealed class MessageBoxParameters
	{
		public string Caption { get; set; }
		public string Text { get; set; }
		public MessageBoxButtons Buttons { get; set; }
		public MessageBoxIcon Icon { get; set; }
	}

	// The console window as seen by a snap-in: message boxes owned by the console.
	public sealed class Console
	{
		readonly ConsoleHost host;
		internal Console(ConsoleHost host) { this.host = host; }

		public DialogResult ShowDialog(MessageBoxParameters parameters)
		{
			return host.ShowMessage(host.Window, parameters);
		}
	}
}
