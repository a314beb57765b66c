/*
 * Event data carrying the keyword of a recent search. The keyword is fixed at construction.
 */
using System;

namespace BelsaLor.Controls.Search.Model
{
    public class LatestSearchKeywordArgs : EventArgs
    {
        public String Keyword { get; private set; }

        public LatestSearchKeywordArgs(string keyword)
        {
            Keyword = keyword;
        }
    }
}
