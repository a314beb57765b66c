/*
 * An autocomplete suggestion: the raw keyword, its formatted inline runs for display, and a
 * Distance value used for ordering.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace BelsaLor.Controls.Search.Model
{
    /// <summary>
    /// 자동완성완성후 리스트아이템
    /// </summary>
    public class AutoCompleteListItem : IComparable<AutoCompleteListItem>
    {
        /// <summary>
        /// The Inline runs let parts of the keyword be styled differently when the suggestion is
        /// shown.
        /// </summary>
        public List<Inline> FormatedKeyword { get; set; }
        public String Keyword { get; set; }
        public int Distance { get; set; }

        public int CompareTo(AutoCompleteListItem other)
        {
            // Ordering is by Distance alone, so sorting a list puts the smallest distances first.
            return Distance.CompareTo(other.Distance);
        }
    }
}
