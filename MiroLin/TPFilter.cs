/*
 * Holds one set of event-list filter settings: three per-severity disable flags, an on/off status,
 * a time window with a unit, and an event ID. The copy constructor and Assign both copy the same
 * eight fields one by one, so a field added later must be added to both.
 */
using System;





using System.Windows.Forms;



namespace DalroTo.DotPrint.MiroLin
{
    public class TPFilter
    {

                //

        // copy constructor

        //

      public TPFilter(TPFilter rhs)
        {
            // Every field is a bool, int or long, so the new filter shares no state with rhs.
            ErrorFilterDisabled = rhs.ErrorFilterDisabled;
            WarningFilterDisabled = rhs.WarningFilterDisabled;
            InformationFilterDisabled = rhs.InformationFilterDisabled;
            FilterStatus = rhs.FilterStatus;
            TimeSpanActive = rhs.TimeSpanActive;
            TimeSpan = rhs.TimeSpan;
            TimeUnit = rhs.TimeUnit;
            EventID = rhs.EventID;
        }

        /// <summary>
        /// All flags start false and all numbers start at zero.
        /// </summary>
        public TPFilter() 
        {
        }
        //
        // assignment
        //
        public void Assign(ref TPFilter copy, TPFilter rhs)
        {
            // This instance is overwritten first, before copy is replaced.
            ErrorFilterDisabled = rhs.ErrorFilterDisabled;
            WarningFilterDisabled = rhs.WarningFilterDisabled;
            InformationFilterDisabled = rhs.InformationFilterDisabled;
            FilterStatus = rhs.FilterStatus;
            TimeSpanActive = rhs.TimeSpanActive;
            TimeSpan = rhs.TimeSpan;
            TimeUnit = rhs.TimeUnit;
            EventID = rhs.EventID;
            // copy receives a fresh copy of this instance after the fields are overwritten, so copy
            // and this hold equal values but are separate objects.
            copy = new TPFilter(this);
        }

        public bool ErrorFilterDisabled;

        public bool WarningFilterDisabled;

        public bool InformationFilterDisabled;

        public bool FilterStatus;

        public bool TimeSpanActive;

        public int TimeSpan;

        public int TimeUnit;

        public long EventID;

        }
    }
