/*
 * Event data carrying a search keyword. Unlike the other argument types, its setter is public.
 */
using System;

namespace BelsaLor.Controls.Search.Model
{
    public class SearchKeyWordArgs : EventArgs
    {
        public string KeyWord { get; set; }
        public SearchKeyWordArgs(string keyWord)
        {
            KeyWord = keyWord;
        }
    }
}
