namespace DalroTo.Common.UIComponents.ObjectPicker
{
	/// <summary>
	/// Results of the directory object picker.
	/// </summary>
	public class ObjectPicker
	{
		/// <summary>
		/// One chosen directory object: its name and its ADsPath.
		/// </summary>
		public class ADItem
		{
			public string Name;

			public string Path;
		}
	}
}
