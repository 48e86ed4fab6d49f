using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Microsoft.ManagementConsole;
using DalroTo.DotPrint;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// The host snap-in: its node is the one the extensions extend, and its registrar is published
	/// for them on the IPC port LORLATIA-&lt;process id&gt;.
	/// </summary>
	[SnapInSettings("{59A8926C-B216-4F25-A2F7-489B345D6E2A}", DisplayName = "DalroTo", Vendor = "DalroTo GmbH")]
	[PublishesNodeType("{53F21A59-11E5-4ee3-8ED2-3D4337FC854A}")]
	public class TPSnapIn : SnapIn
	{
		private static TPSnapIn instance;

		public TPSnapIn()
		{
			instance = this;
		}

		protected override void OnInitialize()
		{
			// Named after its port, so an extension that looks for a channel "ipc" still opens
			// its own.
			IDictionary props = new Hashtable();
			props["name"] = props["portName"] = LorlaTia.IpcPortName + "-" + Process.GetCurrentProcess().Id;
			ChannelServices.RegisterChannel(new IpcChannel(props, null, null), false);
			RemotingServices.Marshal(new TPMMCRegisterNET(), "TPMMCRegisterNET");

			RootNode = new ScopeNode(new Guid("{53F21A59-11E5-4ee3-8ED2-3D4337FC854A}"));
			RootNode.DisplayName = "DalroTo";
			FormViewDescription view = new FormViewDescription();
			view.DisplayName = RootNode.DisplayName;
			view.ViewType = typeof(FormView);
			view.ControlType = typeof(TPFormViewContent);
			RootNode.ViewDescriptions.Add(view);
		}

		/// <summary>
		/// Marks the console modified.
		/// </summary>
		public static void TriggerSetModified()
		{
			instance.IsModified = true;
		}
	}
}
