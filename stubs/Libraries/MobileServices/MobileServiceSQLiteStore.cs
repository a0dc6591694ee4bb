// Stand-in for Microsoft.Azure.Mobile.Client.SQLiteStore (not served by any registry): the local
// store of the offline-sync client. Each defined table keeps its rows as JSON by id in a SQLite
// file; the queue of operations waiting to be pushed and the incremental pull positions are kept
// in the same file. Microsoft.Data.Sqlite does the storage.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IDisposable
    {
        internal class Operation
        {
            public long Seq;
            public string Table;
            public MobileServiceTableOperationKind Kind;
            public string ItemId;
        }

        readonly string path;
        readonly List<string> tables = new List<string>();
        SqliteConnection connection;

        /// <summary>A relative path is taken from the working folder, the app's local data here.</summary>
        public MobileServiceSQLiteStore(string fileName)
        {
            path = Path.GetFullPath(fileName);
        }

        public void DefineTable<T>()
        {
            // Unlike the library, which throws when a table is defined after the store is
            // initialized, this stub accepts it, but Initialize has already run and returns early,
            // so the table is never created and the first read or write of it fails in SQLite.
            tables.Add(typeof(T).Name);
        }

        internal void Initialize()
        {
            lock (tables)
            {
                if (connection != null) return;
                connection = new SqliteConnection("Data Source=" + path);
                connection.Open();
                Execute("CREATE TABLE IF NOT EXISTS __operations (seq INTEGER PRIMARY KEY AUTOINCREMENT, tableName TEXT NOT NULL, kind INTEGER NOT NULL, itemId TEXT NOT NULL)");
                Execute("CREATE TABLE IF NOT EXISTS __config (key TEXT PRIMARY KEY, value TEXT)");
                foreach (var table in tables)
                    Execute($"CREATE TABLE IF NOT EXISTS [{table}] (id TEXT PRIMARY KEY, json TEXT NOT NULL)");
            }
        }

        int Execute(string sql, params object[] values)
        {
            lock (tables)
            {
                using (var command = Command(sql, values))
                    return command.ExecuteNonQuery();
            }
        }

        List<object[]> Query(string sql, params object[] values)
        {
            var rows = new List<object[]>();
            lock (tables)
            {
                using (var command = Command(sql, values))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        SqliteCommand Command(string sql, object[] values)
        {
            if (connection == null)
                throw new InvalidOperationException("The sync context is not initialized.");
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        static JObject Parse(object json)
        {
            return JsonConvert.DeserializeObject<JObject>((string)json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        internal JObject Get(string table, string id)
        {
            var rows = Query($"SELECT json FROM [{table}] WHERE id = $p0", id);
            return rows.Count == 0 ? null : Parse(rows[0][0]);
        }

        internal List<JObject> All(string table)
        {
            return Query($"SELECT json FROM [{table}]").ConvertAll(row => Parse(row[0]));
        }

        internal void Upsert(string table, JObject item)
        {
            Execute($"INSERT OR REPLACE INTO [{table}] (id, json) VALUES ($p0, $p1)", (string)item["id"], item.ToString(Formatting.None));
        }

        internal void Delete(string table, string id)
        {
            Execute($"DELETE FROM [{table}] WHERE id = $p0", id);
        }

        /// <summary>One operation an item: a later change to a queued item is pushed with it.</summary>
        internal void Enqueue(string table, MobileServiceTableOperationKind kind, string id)
        {
            if (Query("SELECT seq FROM __operations WHERE tableName = $p0 AND itemId = $p1", table, id).Count == 0)
                Execute("INSERT INTO __operations (tableName, kind, itemId) VALUES ($p0, $p1, $p2)", table, (int)kind, id);
        }

        internal List<Operation> Operations(string table = null)
        {
            return Query("SELECT seq, tableName, kind, itemId FROM __operations WHERE $p0 IS NULL OR tableName = $p0 ORDER BY seq", table)
                .ConvertAll(row => new Operation { Seq = (long)row[0], Table = (string)row[1], Kind = (MobileServiceTableOperationKind)(long)row[2], ItemId = (string)row[3] });
        }

        internal void Dequeue(long seq)
        {
            Execute("DELETE FROM __operations WHERE seq = $p0", seq);
        }

        internal void DropOperations(string table)
        {
            Execute("DELETE FROM __operations WHERE tableName = $p0", table);
        }

        internal string GetConfig(string key)
        {
            var rows = Query("SELECT value FROM __config WHERE key = $p0", key);
            return rows.Count == 0 ? null : rows[0][0] as string;
        }

        internal void SetConfig(string key, string value)
        {
            if (value == null) Execute("DELETE FROM __config WHERE key = $p0", key);
            else Execute("INSERT OR REPLACE INTO __config (key, value) VALUES ($p0, $p1)", key, value);
        }

        public void Dispose()
        {
            lock (tables)
            {
                connection?.Dispose();
                connection = null;
            }
        }
    }
}
