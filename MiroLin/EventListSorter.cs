using System;
using System.Collections;





using System.Windows.Forms;



#region // Result sorter for the event viewer list view widget

//
// Implements the manual sorting of items by columns.
//

namespace DalroTo.DotPrint.MiroLin
{
    public partial class EventListSorter : IComparer
    {

        /// <summary>

        /// Specifies the column to be sorted

        /// </summary>

        public int ColumnToSort;

        /// <summary>

        /// Specifies the order in which to sort (i.e. 'Ascending').

        /// </summary>

        public SortOrder OrderOfSort;

        /// <summary>

        /// Case insensitive comparer object

        /// </summary>

        public CaseInsensitiveComparer ObjectCompare;



        /// <summary>

        /// Class constructor.  Initializes various elements

        /// </summary>

        public EventListSorter()

        {

            // Initialize the column to '0'

            ColumnToSort = 0;



            // Initialize the sort order to 'none'

            OrderOfSort = SortOrder.None;



            // Initialize the CaseInsensitiveComparer object

            ObjectCompare = new CaseInsensitiveComparer();

        }

        /// <summary>
        /// Compares two rows by the sort column in the sort order: dates as dates, numbers as
        /// numbers, other text without regard to case.
        /// </summary>
        public int Compare(object x, object y)
        {
            string textX = ((ListViewItem)x).SubItems[ColumnToSort].Text;
            string textY = ((ListViewItem)y).SubItems[ColumnToSort].Text;
            long numberX, numberY;
            DateTime dateX, dateY;
            int result;
            if (long.TryParse(textX, out numberX) && long.TryParse(textY, out numberY))
                result = numberX.CompareTo(numberY);
            else if (DateTime.TryParse(textX, out dateX) && DateTime.TryParse(textY, out dateY))
                result = DateTime.Compare(dateX, dateY);
            else
                result = ObjectCompare.Compare(textX, textY);

            if (OrderOfSort == SortOrder.Ascending)
                return result;
            if (OrderOfSort == SortOrder.Descending)
                return -result;
            return 0;
        }

    }
}

#endregion
