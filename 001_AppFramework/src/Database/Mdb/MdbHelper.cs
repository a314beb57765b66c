/*
 * Manages an Access database file through the Jet OLE DB provider and builds the SQL text it runs.
 * The constructor stores the path and password and, if the file is absent, creates it through the
 * ADOX COM catalog and then calls the subclass's OnCreateDefaultTable. Insert, Select, Update,
 * Delete and Drop each open their own connection, build a command from MdbQueryBuilder text, bind
 * dictionary entries as @-named parameters and close the connection before returning. RawQuery
 * instead runs on a connection the caller supplies. MdbQueryBuilder names each placeholder after
 * its column, so its text lines up with the names AddParameter gives.
 */
namespace AppFramework.Database.Mdb
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;

    // ReSharper disable once InconsistentNaming
    public abstract class MdbHelper
    {
        public string DbFilePath { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// InitDatabase calls the virtual OnCreateDatabase and the abstract OnCreateDefaultTable
        /// from here, before a subclass constructor body runs, so overrides cannot rely on fields
        /// that body sets.
        /// </summary>
        protected MdbHelper(string dbFilePath, string password = null)
        {
            DbFilePath = dbFilePath;
            Password = password;

            InitDatabase();
        }

        public bool IsCreatedDatabase()
        {
            return File.Exists(DbFilePath);
        }

        /// <summary>
        /// Opens a connection and scans the "tables" schema rows for a TABLE_NAME equal to
        /// tableName; the string comparison is case-sensitive.
        /// </summary>
        public bool ExistTable(string tableName)
        {
            var exist = false;
            using (var db = GetConnection())
            {
                db.Open();
                var dt = db.GetSchema("tables");
                if (dt.Rows.Cast<DataRow>().Any(row => row["TABLE_NAME"].ToString() == tableName))
                {
                    exist = true;
                }
                db.Close();
            }

            return exist;
        }

        /// <summary>
        /// The password clause is added only when both path and password are non-empty; otherwise
        /// the string names the data source alone.
        /// </summary>
        public virtual OleDbConnection GetConnection()
        {
            string connectionString;
            if (!string.IsNullOrEmpty(DbFilePath) && !string.IsNullOrEmpty(Password))
            {
                connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={DbFilePath};Jet OLEDB:Database Password={Password}";
            }
            else
            {
                connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={DbFilePath}";
            }

            return new OleDbConnection(connectionString);
        }

        /// <summary>
        /// Runs only when the file is missing, so an existing database never has its default tables
        /// created again by the constructor.
        /// </summary>
        private void InitDatabase()
        {
            if (IsCreatedDatabase())
            {
                return;
            }

            OnCreateDatabase();
            OnCreateDefaultTable();
        }

        protected virtual void OnCreateDatabase()
        {
            string connectionString;
            if (!string.IsNullOrEmpty(DbFilePath) && !string.IsNullOrEmpty(Password))
            {
                connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={DbFilePath};Jet OLEDB:Database Password={Password}";
            }
            else
            {
                connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={DbFilePath}";
            }

            // If the ADOX.Catalog ProgID is not registered, this returns without creating a file,
            // and InitDatabase still goes on to OnCreateDefaultTable.
            var adoXType = Type.GetTypeFromProgID("ADOX.Catalog");
            if (adoXType == null)
            {
                return;
            }

            var catalog = Activator.CreateInstance(adoXType);
            // Late-bound call to the catalog's Create method, which builds an empty database from
            // the connection string, including the password clause when one is set.
            catalog.GetType().InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { connectionString });
            // Releases the COM reference right away instead of waiting for garbage collection.
            Marshal.ReleaseComObject(catalog);
        }

        protected abstract void OnCreateDefaultTable();

        #region Query
        /// <summary>
        /// The connection must already be open and must stay open until the returned reader has
        /// been read and disposed; the caller owns both.
        /// </summary>
        public OleDbDataReader RawQuery(OleDbConnection con, string query, Dictionary<string, object> selectionArgs = null)
        {
            return ExecuteReader(con, query, selectionArgs);
        }

        public object Insert(string table, Dictionary<string, object> values)
        {
            object recordRow;
            var query = MdbQueryBuilder.BuildInsertQueryString(table, values.Keys);

            using (var con = GetConnection())
            {
                con.Open();
                var command = GetCommand(query, con, values);
                command.ExecuteNonQuery();
                // @@Identity is kept per connection, so it is read on the same open connection and
                // command right after the insert to get this row's auto-number.
                command.CommandText = "SELECT @@Identity";
                recordRow = command.ExecuteScalar();
                con.Close();
            }

            return recordRow;
        }

        /// <summary>
        /// top 0 leaves out TOP, and null or empty columns select every column.
        /// </summary>
        public DataTable Select(bool distinct, string tableName, string[] columns, string selection, Dictionary<string, object> selectionArgs = null, string groupBy = null, string having = null, string orderBy = null, int top = 0)
        {
            var dataTable = new DataTable();
            var query = MdbQueryBuilder.BuildSelectQueryString(distinct, tableName, columns, selection, groupBy, having, orderBy, top);

            using (var con = GetConnection())
            {
                con.Open();

                using (var reader = ExecuteReader(con, query, selectionArgs))
                {
                    // Load is skipped when nothing matches, so an empty result comes back as a
                    // DataTable with no columns as well as no rows.
                    if (reader != null && reader.HasRows)
                    {
                        dataTable.Load(reader);
                    }
                }

                con.Close();
            }

            return dataTable;
        }

        public int Update(string table, Dictionary<string, object> values, string where = null)
        {
            var query = MdbQueryBuilder.BuildUpdateQueryString(table, values.Keys, where);
            return ExecuteNonQuery(query, values);
        }

        public int Delete(string table, string selection = null, Dictionary<string, object> selectionArgs = null)
        {
            var query = MdbQueryBuilder.BuildDeleteQueryString(table, selection);
            return ExecuteNonQuery(query, selectionArgs);
        }

        public void Drop(string table)
        {
            var query = MdbQueryBuilder.BuildDropQueryString(table);
            ExecuteNonQuery(query);
        }

        protected virtual OleDbDataReader ExecuteReader(OleDbConnection con, string query, Dictionary<string, object> param = null)
        {
            var command = GetCommand(query, con, param);
            return command.ExecuteReader();
        }

        /// <summary>
        /// Opens a fresh connection for each call and returns the affected-row count; Drop ignores
        /// that count.
        /// </summary>
        protected virtual int ExecuteNonQuery(string query, Dictionary<string, object> param = null)
        {
            int recordRow;
            using (var con = GetConnection())
            {
                con.Open();

                var command = GetCommand(query, con, param);
                recordRow = command.ExecuteNonQuery();

                con.Close();
            }

            return recordRow;
        }

        protected virtual OleDbCommand GetCommand(string query, OleDbConnection con, Dictionary<string, object> param = null)
        {
            var command = new OleDbCommand(query, con);
            AddParameter(command, param);
            return command;
        }

        /// <summary>
        /// The OLE DB provider binds parameters by position, not by name, so the dictionary must
        /// enumerate in the same order the placeholders appear in the SQL; Insert and Update build
        /// their text by enumerating the same key collection.
        /// </summary>
        protected virtual void AddParameter(OleDbCommand command, Dictionary<string, object> param = null)
        {
            if (param == null)
            {
                return;
            }

            foreach (var para in param)
            {
                // Key "Age" becomes "@Age", which matches the placeholders the query builder
                // writes.
                command.Parameters.AddWithValue($"@{para.Key}", para.Value);
            }
        }

        #endregion

        #region Utils
        /// <summary>
        /// Keeps only whole seconds, e.g. 10:15:30.789 becomes 10:15:30.000; this constructor gives
        /// the result an Unspecified Kind whatever the input's Kind was.
        /// </summary>
        protected DateTime GetDateWithoutMilliseconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
        #endregion
    }

    // ReSharper disable once InconsistentNaming
    public class MdbQueryBuilder
    {
        public static string BuildInsertQueryString(string table, IEnumerable<string> values)
        {
            var s = new StringBuilder();

            s.Append("INSERT INTO ");
            s.Append(table);
            s.Append("(");

            var count = 0;
            foreach (var value in values)
            {
                s.Append(count > 0 ? $",{value}" : $"{value}");
                count++;
            }

            s.Append(")");

            s.Append(" VALUES (");
            var count2 = 0;
            foreach (var value in values)
            {
                s.Append(count2 > 0 ? $",@{value}" : $"@{value}");
                count2++;
            }
            s.Append(")");

            return s.ToString();
        }

        public static string BuildSelectQueryString(bool distinct, string table,
            string[] columns, string where, string groupBy, string having, string orderBy, int top)
        {
            // HAVING without GROUP BY is rejected before any text is built.
            if (string.IsNullOrEmpty(groupBy) && !string.IsNullOrEmpty(having))
            {
                throw new Exception("HAVING clauses are only permitted when using a groupBy clause");
            }

            var builder = new StringBuilder();

            builder.Append("SELECT ");

            if (distinct)
            {
                builder.Append("DISTINCT ");
            }

            // Example: distinct, top 5, columns {"A","B"}, where "A>1" gives "SELECT DISTINCT Top
            // 5 A, B FROM T WHERE A>1".
            if (top > 0)
            {
                builder.Append($"Top {top} ");
            }

            if (columns != null && columns.Count() != 0)
            {
                AppendColumns(builder, columns);
            }
            else
            {
                builder.Append("* ");
            }

            builder.Append("FROM ");
            builder.Append(table);

            AppendClause(builder, " WHERE ", @where);
            AppendClause(builder, " GROUP BY ", groupBy);
            AppendClause(builder, " HAVING ", having);
            AppendClause(builder, " ORDER BY ", orderBy);

            return builder.ToString();
        }

        public static string BuildUpdateQueryString(string table, IEnumerable<string> values, string where)
        {
            if (values == null || !values.Any())
            {
                throw new Exception("Empty values");
            }

            var s = new StringBuilder();

            s.Append("UPDATE ");
            s.Append(table);
            s.Append(" SET ");

            var i = 0;
            foreach (var value in values)
            {
                s.Append((i > 0 ? $",{value}=@{value}" : $"{value}=@{value}"));
                i++;
            }

            if (!string.IsNullOrEmpty(where))
            {
                AppendClause(s, " WHERE ", where);
            }

            return s.ToString();
        }

        public static string BuildDeleteQueryString(string table, string where)
        {
            var s = new StringBuilder();
            s.Append("DELETE FROM ");
            s.Append(table);

            if (!string.IsNullOrEmpty(where))
            {
                AppendClause(s, " WHERE ", where);
            }

            return s.ToString();
        }

        public static string BuildDropQueryString(string table)
        {
           return $"DROP TABLE {table}";
        }

        /// <summary>
        /// A null or empty clause adds nothing, so callers can pass optional parts straight
        /// through.
        /// </summary>
        private static void AppendClause(StringBuilder s, string name, string clause)
        {
            if (string.IsNullOrEmpty(clause))
            {
                return;
            }

            s.Append(name);
            s.Append(clause);
        }

        /// <summary>
        /// Writes the names separated by ", " and ends with a space so that FROM can follow; null
        /// entries write nothing.
        /// </summary>
        private static void AppendColumns(StringBuilder s, System.Collections.IEnumerable columns)
        {
            var i = 0;
            foreach (var col in columns)
            {
                if (col != null)
                {
                    if (i > 0)
                    {
                        s.Append(", ");
                    }
                    s.Append(col);
                }
                i++;
            }
            s.Append(' ');
        }
    }
}
