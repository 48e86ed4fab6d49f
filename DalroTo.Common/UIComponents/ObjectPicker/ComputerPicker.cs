using System;
using ObjSel;

namespace DalroTo.Common.UIComponents.ObjectPicker
{
	/// <summary>
	/// Lets the user choose computers from the directory with the directory object picker.
	/// </summary>
	public class ComputerPicker
	{
		// true: exactly one computer (the computer to manage); false: several computers and groups
		// (the targets of a configuration, groups are expanded by the caller).
		private bool m_singleComputer;

		public ComputerPicker(bool singleComputer)
		{
			m_singleComputer = singleComputer;
		}

		/// <summary>
		/// Shows the picker and returns the chosen objects, or null when it was cancelled.
		/// </summary>
		public ObjectPicker.ADItem[] ShowComputerPickerAD(IntPtr hwndParent)
		{
			DsObjectPicker picker = m_singleComputer
				? new DsObjectPicker(false, "computer")
				: new DsObjectPicker(true, "computer", "group");
			DsSelection[] selection = picker.InvokeDialog(hwndParent);
			if (selection == null)
			{
				return null;
			}

			ObjectPicker.ADItem[] items = new ObjectPicker.ADItem[selection.Length];
			for (int i = 0; i < selection.Length; i++)
			{
				items[i] = new ObjectPicker.ADItem();
				items[i].Name = selection[i].Name;
				items[i].Path = selection[i].ADsPath;
			}
			return items;
		}
	}
}
