/*
 * Holds one recent search keyword for display in a list.
 */
using System;

namespace BelsaLor.Controls.Search.Model
{
    public class LatestListItem
    {
        public String Keyword { get; set; }
    }
}
