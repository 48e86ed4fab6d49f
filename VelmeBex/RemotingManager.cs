using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using DalroTo.DotPrint;
using DalroTo.DotPrint.INC;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// Reaches the extensions that registered without an in-process object.
	/// </summary>
	public class RemotingManager
	{
		/// <summary>
		/// Proxy of the object the extension with this GUID publishes on its IPC port
		/// (LORLATIA-&lt;process id&gt;-&lt;guid&gt;).
		/// </summary>
		public static ITPSnapInExt ConnectRemoteObject(string guid)
		{
			string url = String.Format("ipc://{0}-{1}-{2}/TPSnapInExtNET", LorlaTia.IpcPortName, Process.GetCurrentProcess().Id, guid);
			return (ITPSnapInExt)RemotingServices.Connect(typeof(ITPSnapInExt), url);
		}
	}
}
