// Stand-in for the MMC 3.0 SDK: the result views of a scope node (a form view hosting a
// WinForms control, or a message view) and the selection data a view offers the console.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
	public abstract class ViewDescription
	{
		public string DisplayName { get; set; }
	}

	public sealed class FormViewDescription : ViewDescription
	{
		public Type ViewType { get; set; }
		public Type ControlType { get; set; }
	}

	public enum MessageViewIcon
	{
		None,
		Error,
		Question,
		Warning,
		Information,
	}

	public sealed class MessageViewDescription : ViewDescription
	{
		public MessageViewDescription(string title, string bodyText, MessageViewIcon iconId)
		{
			Title = title;
			BodyText = bodyText;
			IconId = iconId;
		}
		public string Title { get; private set; }
		public string BodyText { get; private set; }
		public MessageViewIcon IconId { get; private set; }
	}

	public sealed class ViewDescriptionCollection : List<ViewDescription>
	{
		public int DefaultIndex { get; set; }
	}

	public sealed class SelectionData
	{
		public object SelectionObject { get; private set; }
		public StandardVerbs EnabledStandardVerbs { get; set; }

		/// <summary>
		/// Only the selection object is kept here, and multiSelection, helpTopics and sharedData
		/// are ignored, whereas the SDK's SelectionData records them for the console.
		/// </summary>
		public void Update(object selectionObject, bool multiSelection, object helpTopics, object sharedData)
		{
			SelectionObject = selectionObject;
		}
	}

	public abstract class View
	{
		protected View() { SelectionData = new SelectionData(); }

		public ScopeNode ScopeNode { get; internal set; }
		public SnapInBase SnapIn { get { return ScopeNode.SnapIn; } }
		public SelectionData SelectionData { get; private set; }

		protected virtual void OnInitialize(AsyncStatus status) { }
		protected virtual void OnShutdown(SyncStatus status) { }
		protected virtual void OnShow() { }
		protected virtual void OnHide() { }
		protected virtual void OnRefresh(AsyncStatus status) { }

		internal void DoInitialize() { OnInitialize(new AsyncStatus()); }
		internal void DoShutdown() { OnShutdown(new SyncStatus()); }
		internal void DoShow() { OnShow(); }
		internal void DoHide() { OnHide(); }
		internal void DoRefresh() { OnRefresh(new AsyncStatus()); }
	}

	public class FormView : View
	{
		public Control Control { get; internal set; }
	}

	public interface IFormViewControl
	{
		void Initialize(FormView view);
	}
}
