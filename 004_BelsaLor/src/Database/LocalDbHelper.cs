/*
 * Base for the program's local database stores: it opens history.bin in the user's config folder
 * with a fixed password through MdbHelper, then lets each subclass check and create its own
 * tables. CreateTable runs the given DDL and logs failures instead of throwing them.
 */
using System;
using System.Reflection;
using AppFramework.Database.Mdb;
using BelsaLor.Env;
using log4net;

namespace BelsaLor.Database
{
    public abstract class LocalDbHelper : MdbHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string DbFilename = "history.bin";
        private const string DbPassword = "DB_PASSWORD_PLACEHOLDER";

        protected abstract void CheckTable();

        /// <summary>
        /// The base constructor runs before the derived constructor body, so CheckTable overrides
        /// must not rely on instance fields that a derived constructor sets.
        /// </summary>
        protected LocalDbHelper()
            : base(EnvConfigUser.Instance.ConfigFolder + "/" + DbFilename, DbPassword)
        {
            InitLocalDb();
        }

        private void InitLocalDb()
        {
            CheckTable();
        }

        protected void CreateTable(string tableName, string createSql)
        {
            try
            {
                ExecuteNonQuery(createSql, null);
            }
            catch (Exception exception)
            {
                Utils.LogUtil.Error(Logger, exception.Message, exception);
            }
        }
    }
}
