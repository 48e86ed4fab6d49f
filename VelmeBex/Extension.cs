using System.Drawing;
using DalroTo.DotPrint.INC;

namespace DalroTo.VelmeBex
{
	/// <summary>
	/// A registered extension: what it registered with, and how to reach it (null means over IPC
	/// by its GUID).
	/// </summary>
	public class Extension
	{
		public string _name;
		public bool _singleton;
		public ulong _priority;
		public ITPSnapInExt _pSnapInExt;
		public Bitmap _image;

		public Extension(string name, bool singleton, ulong priority, ITPSnapInExt pSnapInExt, Bitmap image)
		{
			_name = name;
			_singleton = singleton;
			_priority = priority;
			_pSnapInExt = pSnapInExt;
			_image = image;
		}
	}
}
