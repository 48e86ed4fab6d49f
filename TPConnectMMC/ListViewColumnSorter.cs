/*
 * Orders ListView items by the text of one sub-item column, which the caller sets through
 * ByColumn; each comparison also records that column in LastSort. When both items carry the same
 * Type object in that sub-item's Tag, it picks integer, date or string comparison, and the owning
 * ListView's Sorting flips the sign for descending order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security;
using Microsoft.ManagementConsole;

namespace Dalroto.DotPrint.TPConnectMMC
{
	internal class ListViewColumnSorter : System.Collections.IComparer
	{
		private int m_LastSort;
		public int LastSort
		{
			get { return m_LastSort; }
		}

		private int m_Column;
		public int ByColumn
		{
			get { return m_Column; }
			set { m_Column = value; }
		}


		#region IComparer Members

		public virtual int Compare(object x, object y)
		{
			m_LastSort = m_Column;

			// Pairs that are not both ListViewItems give -1, and items where either lacks the
			// column compare equal.
			if (x.GetType() == y.GetType() && y.GetType()== typeof(System.Windows.Forms.ListViewItem))
			{
				System.Windows.Forms.ListViewItem lvx = (System.Windows.Forms.ListViewItem)x;
				System.Windows.Forms.ListViewItem lvy = (System.Windows.Forms.ListViewItem)y;
				if (lvx.SubItems.Count - 1 >= m_Column)
				{
					if(lvy.SubItems.Count - 1 >= m_Column)
					{
						Type t;
						// Any other Tag type leaves result at 0.
						if (lvx.SubItems[m_Column].Tag as System.Type != null && lvy.SubItems[m_Column].Tag == lvx.SubItems[m_Column].Tag)
						{
							t = (System.Type)lvx.SubItems[m_Column].Tag;
						}
						else
						{
							t = typeof(string);
						}

						int result = 0;
						if (t == typeof(int))
						{
							// Example: "7" against "12" gives -5, so 7 comes first, unlike string
							// order.
							result = Convert.ToInt32(lvx.SubItems[m_Column].Text) - Convert.ToInt32(lvy.SubItems[m_Column].Text);
						}
						else if (t == typeof(string))
						{
							result = lvx.SubItems[m_Column].Text.CompareTo(lvy.SubItems[m_Column].Text);
						}
						else if (t == typeof(System.DateTime))
						{
							DateTime dtx = Convert.ToDateTime(lvx.SubItems[m_Column].Text);
							DateTime dty = Convert.ToDateTime(lvy.SubItems[m_Column].Text);
							result = dtx.CompareTo(dty);
						}
						return ((lvx.ListView.Sorting == System.Windows.Forms.SortOrder.Descending) ? -result : result);
					}
				}
				return 0;
			}
			return -1;
		}

		#endregion IComparer Members

	}
}
