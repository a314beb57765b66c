/*
 * Contract for storing, listing the latest, and deleting search keywords.
 */
using System.Collections.Generic;

namespace BelsaLor.Database
{
    public interface IKeyWordDao
    {
        List<string> SelectLatestSearchKeyword(int limit);
        void InsertSearchKeyword(string keyword);
        void DeleteSearchKeyword(string keyword);
        void DeleteAllSearchKeywords();
    }
}
