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

    }
}

#endregion
