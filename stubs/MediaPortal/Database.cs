// Stand-in for MediaPortal's configuration folders, its database helpers and the SQLite.NET
// wrapper it ships, which can't be had here. SQLiteClient hands on to Mono.Data.Sqlite, so the
// databases are real SQLite files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Mono.Data.Sqlite;
using SQLite.NET;

namespace MediaPortal.Configuration
{
    public static class Config
    {
        public enum Dir
        {
            Database,
        }

        /// <summary>MEDIAPORTAL_DATABASE when set, else MediaPortal/Database in the user's local data folder.</summary>
        public static string GetFolder(Dir path)
        {
            return Environment.GetEnvironmentVariable("MEDIAPORTAL_DATABASE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MediaPortal", "Database");
        }

        public static string GetFile(Dir path, string fileName)
        {
            return Path.Combine(GetFolder(path), fileName);
        }
    }
}

namespace MediaPortal.Database
{
    public static class DatabaseUtility
    {
        public static void SetPragmas(SQLiteClient m_db)
        {
            m_db.Execute("PRAGMA encoding = \"UTF-8\"");
            m_db.Execute("PRAGMA synchronous = NORMAL");
        }

        /// <summary>The field of this row and column as text; "" for a missing column or a null.</summary>
        public static string Get(SQLiteResultSet results, int iRecord, string strColum)
        {
            int column = results.ColumnNames.FindIndex(name => string.Equals(name, strColum, StringComparison.OrdinalIgnoreCase));
            return column < 0 ? "" : results.Rows[iRecord].fields[column] ?? "";
        }

        /// <summary>Creates the table with this SQL when no table of that name exists.</summary>
        public static bool AddTable(SQLiteClient dbHandle, string strTable, string strSQL)
        {
            SQLiteResultSet results = dbHandle.Execute("select name from sqlite_master where type = 'table' and name = '" + strTable.Replace("'", "''") + "'");
            if (results.Rows.Count > 0)
                return false;
            dbHandle.Execute(strSQL);
            return true;
        }
    }
}

namespace SQLite.NET
{
    public class SQLiteResultSet
    {
        public class Row
        {
            public List<string> fields = new List<string>();
        }

        public List<string> ColumnNames = new List<string>();
        public List<Row> Rows = new List<Row>();
    }

    public class SQLiteClient : IDisposable
    {
        private SqliteConnection _connection;

        public SQLiteClient(string dbName)
        {
            _connection = new SqliteConnection("Data Source=" + dbName);
            _connection.Open();
        }

        public int BusyRetries { get; set; }
        public int BusyRetryDelay { get; set; }

        /// <summary>Runs one statement and returns its rows as text; a locked file is tried again BusyRetries times.</summary>
        public SQLiteResultSet Execute(string query)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (SqliteCommand command = _connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            var results = new SQLiteResultSet();
                            for (int i = 0; i < reader.FieldCount; i++)
                                results.ColumnNames.Add(reader.GetName(i));
                            while (reader.Read())
                            {
                                var row = new SQLiteResultSet.Row();
                                for (int i = 0; i < reader.FieldCount; i++)
                                    // Text is read as stored, also in a column declared DateTime.
                                    row.fields.Add(reader.IsDBNull(i) ? null : reader.GetFieldType(i) == typeof(DateTime) ? reader.GetString(i) : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                                results.Rows.Add(row);
                            }
                            return results;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    if ((ex.ErrorCode != SQLiteErrorCode.Busy && ex.ErrorCode != SQLiteErrorCode.Locked) || attempt >= BusyRetries)
                        throw;
                    Thread.Sleep(BusyRetryDelay);
                }
            }
        }

        public int LastInsertID()
        {
            return int.Parse(Execute("select last_insert_rowid()").Rows[0].fields[0]);
        }

        public void Close()
        {
            if (_connection != null)
                _connection.Close();
        }

        public void Dispose()
        {
            if (_connection != null)
                _connection.Dispose();
            _connection = null;
        }
    }
}
