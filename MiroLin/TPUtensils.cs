using System.Windows.Forms;

namespace DalroTo.DotPrint.MiroLin
{
	/// <summary>
	/// List view helpers shared by the panels.
	/// </summary>
	public class TPUtensils
	{
		/// <summary>
		/// Index of the selected item, or -1 when nothing is selected.
		/// </summary>
		public static int GetCurListViewIndex(ListView listView)
		{
			return listView.SelectedIndices.Count > 0 ? listView.SelectedIndices[0] : -1;
		}

		/// <summary>
		/// Group of the selected item, or null when nothing is selected.
		/// </summary>
		public static ListViewGroup GetSelectedItemsGroup(ListView listView)
		{
			return listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Group : null;
		}
	}
}
