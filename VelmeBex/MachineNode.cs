namespace DalroTo.VelmeBex
{
	/// <summary>
	/// A machine mounted under an extension, with the handle the extension gave its node.
	/// </summary>
	public class MachineNode
	{
		public string _guid;
		public string _machine;
		public ulong _hNode;

		public MachineNode(string guid, string machine, ulong hNode)
		{
			_guid = guid;
			_machine = machine;
			_hNode = hNode;
		}
	}
}
