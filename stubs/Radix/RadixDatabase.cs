// Stand-in for the ERP's database, which can't be had: one JSON data file loaded at start and
// kept in memory, its tables lists of rows keyed by the row class's name. Reads hand out copies,
// writes are serialized with a lock and noted in the protocol.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ACS.Radix
{
    public class RadixDatabase
    {
        public static readonly RadixDatabase Instance = new RadixDatabase();

        private readonly object _lock = new object();
        private readonly Dictionary<Type, IList> _tables = new Dictionary<Type, IList>();
        private readonly List<KeyValuePair<DateTime, string>> _protocol = new List<KeyValuePair<DateTime, string>>();
        private JObject _data;
        private int _lastId;

        public string Path { get; private set; }

        public bool IsLoaded => _data != null;

        public void Load(string path)
        {
            lock (_lock)
            {
                _data = JObject.Parse(File.ReadAllText(path));
                _tables.Clear();
                Path = path;
                Log("load " + path + ": " + _data.Count + " tables");
            }
        }

        public List<T> Query<T>(Func<T, bool> where = null)
        {
            lock (_lock)
            {
                return Table<T>().Where(where ?? (row => true)).Select(Copy).ToList();
            }
        }

        public T Get<T>(Func<T, bool> where) => Query(where).FirstOrDefault();

        public void Insert<T>(T row)
        {
            lock (_lock)
            {
                Table<T>().Add(Copy(row));
                Log("insert " + typeof(T).Name + " " + JsonConvert.SerializeObject(row));
            }
        }

        /// <summary>Replaces the first row that matches, or adds the row where none does.</summary>
        public void Save<T>(Func<T, bool> match, T row)
        {
            lock (_lock)
            {
                var table = Table<T>();
                int index = table.FindIndex(r => match(r));
                if (index < 0)
                {
                    table.Add(Copy(row));
                }
                else
                {
                    table[index] = Copy(row);
                }
                Log((index < 0 ? "insert " : "update ") + typeof(T).Name + " " + JsonConvert.SerializeObject(row));
            }
        }

        public int Update<T>(Func<T, bool> where, Action<T> change)
        {
            lock (_lock)
            {
                var rows = Table<T>().Where(where).ToList();
                rows.ForEach(change);
                Log("update " + typeof(T).Name + ": " + rows.Count + " rows");
                return rows.Count;
            }
        }

        public int Delete<T>(Func<T, bool> where)
        {
            lock (_lock)
            {
                int count = Table<T>().RemoveAll(row => where(row));
                Log("delete " + typeof(T).Name + ": " + count + " rows");
                return count;
            }
        }

        /// <summary>A new id, unlike any of the seed data's.</summary>
        public string NewId() => "N" + Interlocked.Increment(ref _lastId);

        public List<string> GetProtocol(DateTime since)
        {
            lock (_lock)
            {
                return _protocol.Where(entry => entry.Key >= since).Select(entry => entry.Key.ToString("yyyy-MM-dd HH:mm:ss ") + entry.Value).ToList();
            }
        }

        private List<T> Table<T>()
        {
            if (_data == null)
            {
                throw new InvalidOperationException("The ERP database is not loaded.");
            }
            if (!_tables.TryGetValue(typeof(T), out IList table))
            {
                table = (_data[typeof(T).Name] as JArray)?.ToObject<List<T>>() ?? new List<T>();
                _tables[typeof(T)] = table;
            }
            return (List<T>)table;
        }

        private static T Copy<T>(T row) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(row));

        private void Log(string message) => _protocol.Add(new KeyValuePair<DateTime, string>(DateTime.Now, message));
    }
}
