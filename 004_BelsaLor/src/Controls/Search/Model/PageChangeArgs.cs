/*
 * Event data carrying the page number requested when the page changes.
 */
using System;

namespace BelsaLor.Controls.Search.Model
{
    public class PageChangeArgs : EventArgs
    {
        public int Page { get; private set; }

        public PageChangeArgs(int page)
        {
            Page = page;
        }
    }
}
