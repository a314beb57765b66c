/*
 * Keeps a history of search keywords in one table of the local database and returns them newest
 * first. Each row gets an autoincrement RowId, and the queries sort on it in descending order.
 * Inserting a keyword first removes any equal one, so a repeated keyword gets a new, higher RowId
 * and moves to the top instead of appearing twice. Every query and change catches and logs its own
 * exceptions, so callers get an empty list or a silent no-op on failure. The single instance is
 * built on first access, and the base constructor then calls CheckTable so the table exists before
 * any method here uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelsaLor.Utils;
using log4net;

namespace BelsaLor.Database
{
    public sealed class KeyWordDb : LocalDbHelper, IKeyWordDao
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string SearchKeywordTbl = "SearchKeyword";
        private static KeyWordDb _keyWordDb;

        public static KeyWordDb Instance
        {
            // The instance is created on the first read of this property, and that construction
            // opens the database and may create the table.
            get { return _keyWordDb ?? (_keyWordDb = new KeyWordDb()); }
        }

        private KeyWordDb()
        {
            // 생성자 Private 선언 -> instance 생성 허용 않함
        }

        protected override void OnCreateDefaultTable()
        {
            var tableName = SearchKeywordTbl;
            // With the values below this formats to "CREATE TABLE SearchKeyword (RowId
            // AUTOINCREMENT CONSTRAINT Latest_PK Primary Key, Keyword TEXT)".
            var ddl = string.Format("CREATE TABLE {0}" +
                                    " ({1} AUTOINCREMENT CONSTRAINT {2} Primary Key," +
                                    " {3} TEXT)",
                tableName, "RowId", "Latest_PK", "Keyword"
            );
            CreateTable(tableName, ddl);
        }

        public List<string> SelectLatestSearchKeyword(int limit)
        {
            var retList = new List<string>();
            try
            {
                // Sorting on "RowId DESC" puts the keyword inserted most recently first, and limit
                // is passed through to cap the rows returned.
                var tbl = Select(false, SearchKeywordTbl, new[] { "Keyword" }, null, null, null, null, string.Format("{0} DESC", "RowId"), limit);
                if (tbl.Rows.Count > 0)
                {
                    // Each row's Keyword column is converted with ToString, keeping the sort order
                    // of the query.
                    retList.AddRange(tbl.Rows.Cast<System.Data.DataRow>().Select(row => row["Keyword"].ToString()));
                }
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
            return retList;
        }

        public List<string> SelectLatestSearchKeyword(string keyword, int limit)
        {
            var retList = new List<string>();
            try
            {
                // The value is bound as a parameter rather than spliced into the SQL text, and it
                // is wrapped in % on both sides, so "abc" becomes "%abc%" and matches any stored
                // keyword that contains abc; a null keyword formats as "%%".
                var where = string.Format("{0} like @keyword", "Keyword");
                var param = new Dictionary<string, dynamic>
                {
                    { "keyword", string.Format("%{0}%", keyword)},
                };

                var tbl = Select(false, SearchKeywordTbl, new[]{"Keyword"}, where, param, null, null, string.Format("{0} DESC", "RowId"), limit);
                if (tbl.Rows.Count > 0)
                {
                    retList.AddRange(tbl.Rows.Cast<System.Data.DataRow>().Select(row => row["Keyword"].ToString()));
                }
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
            return retList;
        }

        public void InsertSearchKeyword(string keyword)
        {
            // DeleteSearchKeyword catches and logs its own errors, so the insert below still runs
            // when the delete fails.
            DeleteSearchKeyword(keyword); // 기존 키워드를 삭제하여 최근 검색순으로 조회되게 한다(같은 값 삭제 후 다시 입력)
            try
            {
                var columnValue = new Dictionary<string, dynamic>{
                    {"Keyword", keyword}
                };
                Insert(SearchKeywordTbl, columnValue);
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
        }

        public void DeleteSearchKeyword(string keyword)
        {
            try
            {
                // This formats to "Keyword=@Keyword", and the parameter name must match the
                // dictionary key below for the value to be bound.
                var whereClause = string.Format("{0}=@{1}", "Keyword", "Keyword");
                var columnValue = new Dictionary<string, dynamic>
                {
                    { "Keyword", keyword }
                };
                Delete(SearchKeywordTbl, whereClause, columnValue);
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
        }

        public void DeleteAllSearchKeywords()
        {
            try
            {
                Delete(SearchKeywordTbl, null, null);
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
        }

        protected override void CheckTable()
        {
            // The table is created only when it is missing, so existing history survives each
            // start of the program.
            if (!ExistTable(SearchKeywordTbl))
            {
                OnCreateDefaultTable();
            }
        }
    }
}
