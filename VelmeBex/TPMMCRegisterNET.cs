using System;
using System.Drawing;
using System.IO;
using DalroTo.DotPrint.INC;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// The registrar as the .NET extensions reach it over IPC (object URI TPMMCRegisterNET).
	/// </summary>
	public class TPMMCRegisterNET : MarshalByRefObject, ITPMMCRegisterNET
	{
		/// <summary>
		/// Registers without an in-process object, so the registrar calls the extension over IPC.
		/// </summary>
		public void RegisterExtension(string name, int singleton, string guid, ulong priority, byte[] icon)
		{
			Icon image = new Icon(new MemoryStream(icon));
			TPMMCRegister.Instance.RegisterExtension(name, singleton, guid, priority, (ulong)image.Handle.ToInt64(), null);
		}

		public void RemoveMachine(string guid, ulong hNode)
		{
			TPMMCRegister.Instance.RemoveMachine(guid, hNode);
		}

		// the object lives as long as the console
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
