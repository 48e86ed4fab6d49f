using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using DalroTo.DotPrint.INC;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// The object the host reaches this snap-in through over IPC (object URI TPSnapInExtNET).
	/// </summary>
	public class TPSnapInExtNET : MarshalByRefObject, ITPSnapInExtNET
	{
		public static CMiroLin MMCExtension;

		/// <summary>
		/// Builds the machine node on the snap-in's thread and hands back its handle.
		/// </summary>
		public void AddMachine(string machine, ref ulong hNode)
		{
			object[] args = new object[] { machine, hNode };
			MMCExtension.Invoke(new CMiroLin.AddMachine(MMCExtension.AddMachineImpl), args);
			hNode = (ulong)args[1];
		}

		/// <summary>
		/// Removes the machine node with this handle. The snap-in's thread may be the one waiting
		/// for the host to get here, so the node goes once that thread is free.
		/// </summary>
		public void RemoveMachine(ulong hNode)
		{
			MMCExtension.BeginInvoke(new MethodInvoker(delegate
			{
				foreach (ScopeNode node in MMCExtension.PrimaryNode.Children)
				{
					if (hNode.Equals(node.Tag))
					{
						MMCExtension.PrimaryNode.Children.Remove(node);
					}
				}
			}), null);
		}

		// the object lives as long as the snap-in
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
