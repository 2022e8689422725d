/*
 * Holds one static SQLite connection to the log database, defaulting to clientLog.db, and tracks
 * in _dbOpened whether it is open. ExecuteSQL opens it lazily and returns a reader; callers then
 * call Close, which resets the flag. SetSqliteCon and CheckLogDbFile swap the connection for
 * another file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;

namespace PRIDENO.Log.SQLite
{
    static class Helper
    {
        public const string ClientLogTableName = "clientLog";
        /// <summary>
        /// Kept in step with the connection by Open and Close; ExecuteSQL checks this flag instead
        /// of asking the connection.
        /// </summary>
        static bool _dbOpened = false;
        private static SQLiteConnection _sqliteCon = new SQLiteConnection("Data Source=clientLog.db;Version=3;");

        public static async Task<bool> Open()
        {
            await _sqliteCon.OpenAsync();
            if (_sqliteCon.State == System.Data.ConnectionState.Open)
            {
                _dbOpened = true;
                return true;
            }

            // Reached when OpenAsync completes without the connection being open; ExecuteSQL then
            // returns null.
            return false;
        }

        public static void Close()
        {
            _sqliteCon.Close();
            _dbOpened = false;
        }

        public static async Task<SQLiteDataReader> ExecuteSQL(string sql, params SQLiteParameter[] parameters)
        {
            if (!_dbOpened)
            {
                bool opened = await Open();
                if (!opened)
                {
                    return null;
                }
            }

            SQLiteCommand cmd = new SQLiteCommand(sql, _sqliteCon);
            if (parameters != null && parameters.Length > 0)
            {
                cmd.Parameters.AddRange(parameters);
            }
            // The reader stays tied to the shared connection, so it must be read fully before
            // Close is called.
            return cmd.ExecuteReader();
        }
        
        public static void SetSqliteCon(string filePath)
        {
            // Closes the old connection before replacing it, which resets _dbOpened so the next
            // ExecuteSQL opens the new file.
            Close();
            _sqliteCon= new SQLiteConnection("Data Source=" + filePath + ";Version=3;");
        }

        public static void CheckLogDbFile(string fileFullName)
        {
            Close();
            _sqliteCon = new SQLiteConnection("Data Source=" + fileFullName + ";Version=3;");
            if (!File.Exists(fileFullName))
            {
                // CreateFile makes an empty database file; the table is added below if it is
                // absent.
                SQLiteConnection.CreateFile(fileFullName);
            }

            // Waited for, so a failure reaches the caller before Close. The table name must match
            // ClientLogTableName.
            ExecuteSQL("CREATE TABLE if not exists 'clientLog' ('Id' integer PRIMARY KEY AUTOINCREMENT,'LogTime' datetime DEFAULT(datetime('now', 'localtime')),'Message' TEXT,'Level' text,'Module' TEXT,'Class' TEXT,'Method' TEXT,'LineNumber' TEXT,'StackTrace' TEXT,'Topic' TEXT,'Writer' integer)").Wait();
            Close();
        }
    }
}
