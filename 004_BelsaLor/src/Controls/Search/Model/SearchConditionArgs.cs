/*
 * Event data for a change in search conditions: range, sort, and start and end dates. All four are
 * kept as strings and fixed at construction.
 */
using System;

namespace BelsaLor.Controls.Search.Model
{
    public class SearchConditionArgs : EventArgs
    {
        public string Range { get; private set; }
        public string Sort { get; private set; }
        public string StartDate { get; private set; }
        /// <summary>
        /// No date format or start-before-end order is checked here. The strings are stored exactly
        /// as given.
        /// </summary>
        public string EndDate { get; private set; }

        public SearchConditionArgs(string range, string sort, string startdate, string enddate)
        {
            Range = range;
            Sort = sort;
            StartDate = startdate;
            EndDate = enddate;
        }
    }
}
