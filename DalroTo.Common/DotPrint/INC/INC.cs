namespace DalroTo.DotPrint.INC
{
	// The registration contract shared by the host (VelmeBex TPMMCRegister) and its extensions.

	// the host's registrar, as native extensions see it
	public interface ITPMMCRegister
	{
		void RegisterExtension(string name, int singleton, string guid, ulong dwPriority, ulong hImage, object pSnapInExt);
		void RemoveMachine(string guid, ulong hNode);
	}

	// an extension: the host asks it to mount and unmount a machine
	public interface ITPSnapInExt
	{
		void AddMachine(string machine, ref ulong hNode);
		void RemoveMachine(ulong hNode);
	}

	// an extension reached over .NET remoting
	public interface ITPSnapInExtNET : ITPSnapInExt
	{
	}

	// the host's registrar over .NET remoting
	public interface ITPMMCRegisterNET
	{
		void RegisterExtension(string name, int singleton, string guid, ulong priority, byte[] icon);
		void RemoveMachine(string guid, ulong hNode);
	}
}
