// Stand-in for LitJson's JsonData / IJsonWrapper (a JSON value tree, object keys in file order), written from the scripts' calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public interface IJsonWrapper : IList, IOrderedDictionary
    {
        bool IsArray { get; }
        bool IsDouble { get; }
        bool IsInt { get; }
        bool IsString { get; }
        double GetDouble();
        int GetInt();
        string GetString();
    }

    public class JsonException : Exception
    {
        public JsonException(string message) : base(message) { }
        public JsonException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonData : IJsonWrapper
    {
        private JsonType type;
        private List<JsonData> array;
        private Dictionary<string, JsonData> obj;
        private List<KeyValuePair<string, JsonData>> order;
        private string s;
        private int i;
        private long l;
        private double d;
        private bool b;

        public JsonData() { }
        public JsonData(bool v) { type = JsonType.Boolean; b = v; }
        public JsonData(double v) { type = JsonType.Double; d = v; }
        public JsonData(int v) { type = JsonType.Int; i = v; }
        public JsonData(long v) { type = JsonType.Long; l = v; }
        public JsonData(string v) { type = JsonType.String; s = v; }
        public static explicit operator double(JsonData j) => j.Expect(JsonType.Double, "a double").d;
        public static explicit operator int(JsonData j) => j.Expect(JsonType.Int, "an int").i;
        public static explicit operator long(JsonData j) => j.Expect(JsonType.Long, "a long").l;
        public static explicit operator string(JsonData j) => j.Expect(JsonType.String, "a string").s;

        private JsonData Expect(JsonType t, string what)
        {
            // This stub throws InvalidOperationException on a type mismatch, where LitJson throws
            // InvalidCastException.
            if (type != t) throw new InvalidOperationException("Instance of JsonData doesn't hold " + what);
            return this;
        }

        public bool IsArray => type == JsonType.Array;
        public bool IsBoolean => type == JsonType.Boolean;
        public bool IsDouble => type == JsonType.Double;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsObject => type == JsonType.Object;
        public bool IsString => type == JsonType.String;
        public double GetDouble() => (double)this;
        public int GetInt() => (int)this;
        public long GetLong() => (long)this;
        public string GetString() => (string)this;

        private List<JsonData> EnsureList()
        {
            if (type == JsonType.Array) return array;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a list");
            type = JsonType.Array;
            return array = new List<JsonData>();
        }

        private Dictionary<string, JsonData> EnsureDictionary()
        {
            if (type == JsonType.Object) return obj;
            if (type != JsonType.None) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
            type = JsonType.Object;
            order = new List<KeyValuePair<string, JsonData>>();
            return obj = new Dictionary<string, JsonData>();
        }

        private ICollection EnsureCollection()
        {
            if (type == JsonType.Array) return array;
            if (type == JsonType.Object) return order;
            throw new InvalidOperationException("The JsonData instance has to be initialized first");
        }

        private static JsonData Wrap(object v)
        {
            switch (v)
            {
                case null: return null;
                case JsonData j: return j;
                case bool x: return new JsonData(x);
                case double x: return new JsonData(x);
                case int x: return new JsonData(x);
                case long x: return new JsonData(x);
                case string x: return new JsonData(x);
                default: throw new ArgumentException("Unable to wrap the given object with JsonData");
            }
        }

        internal static JsonData NewObject() { var j = new JsonData(); j.EnsureDictionary(); return j; }
        internal static JsonData NewArray() { var j = new JsonData(); j.EnsureList(); return j; }

        public int Count => EnsureCollection().Count;

        public ICollection<string> Keys
        {
            get
            {
                EnsureDictionary();
                var keys = new List<string>(order.Count);
                foreach (var kv in order) keys.Add(kv.Key);
                return keys.AsReadOnly();
            }
        }

        public JsonData this[string key]
        {
            get { return EnsureDictionary()[key]; }
            set
            {
                var dict = EnsureDictionary();
                if (dict.ContainsKey(key)) order[order.FindIndex(kv => kv.Key == key)] = new KeyValuePair<string, JsonData>(key, value);
                else order.Add(new KeyValuePair<string, JsonData>(key, value));
                dict[key] = value;
            }
        }

        public JsonData this[int index]
        {
            get
            {
                EnsureCollection();
                return type == JsonType.Array ? array[index] : order[index].Value;
            }
            set
            {
                EnsureCollection();
                if (type == JsonType.Array) { array[index] = value; return; }
                string key = order[index].Key;
                order[index] = new KeyValuePair<string, JsonData>(key, value);
                obj[key] = value;
            }
        }

        public int Add(object value)
        {
            var list = EnsureList();
            list.Add(Wrap(value));
            return list.Count - 1;
        }

        public void Clear()
        {
            if (type == JsonType.Array) array.Clear();
            else if (type == JsonType.Object) { obj.Clear(); order.Clear(); }
        }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.Array: return "JsonData array";
                case JsonType.Object: return "JsonData object";
                case JsonType.Boolean: return b.ToString();
                case JsonType.Double: return d.ToString();
                case JsonType.Int: return i.ToString();
                case JsonType.Long: return l.ToString();
                case JsonType.String: return s;
                default: return "Uninitialized JsonData";
            }
        }

        // ICollection
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        void ICollection.CopyTo(Array target, int index) => EnsureCollection().CopyTo(target, index);

        // IEnumerable: array items, or KeyValuePair<string, JsonData> entries of an object in order
        IEnumerator IEnumerable.GetEnumerator() => EnsureCollection().GetEnumerator();

        // IList
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        object IList.this[int index] { get => this[index]; set => this[index] = Wrap(value); }
        int IList.Add(object value) => Add(value);
        bool IList.Contains(object value) => EnsureList().Contains(Wrap(value));
        int IList.IndexOf(object value) => EnsureList().IndexOf(Wrap(value));
        void IList.Insert(int index, object value) => EnsureList().Insert(index, Wrap(value));
        void IList.Remove(object value) => EnsureList().Remove(Wrap(value));
        void IList.RemoveAt(int index) => EnsureList().RemoveAt(index);

        // IDictionary / IOrderedDictionary
        bool IDictionary.IsFixedSize => false;
        bool IDictionary.IsReadOnly => false;
        ICollection IDictionary.Keys => (ICollection)Keys;
        ICollection IDictionary.Values
        {
            get
            {
                EnsureDictionary();
                var values = new List<JsonData>(order.Count);
                foreach (var kv in order) values.Add(kv.Value);
                return values;
            }
        }
        object IDictionary.this[object key] { get => this[(string)key]; set => this[(string)key] = Wrap(value); }
        object IOrderedDictionary.this[int index] { get => this[index]; set => this[index] = Wrap(value); }

        void IDictionary.Add(object key, object value)
        {
            var dict = EnsureDictionary();
            var data = Wrap(value);
            dict.Add((string)key, data);
            order.Add(new KeyValuePair<string, JsonData>((string)key, data));
        }

        bool IDictionary.Contains(object key) => EnsureDictionary().ContainsKey((string)key);

        void IDictionary.Remove(object key)
        {
            if (EnsureDictionary().Remove((string)key)) order.RemoveAll(kv => kv.Key == (string)key);
        }

        void IOrderedDictionary.Insert(int index, object key, object value)
        {
            var dict = EnsureDictionary();
            var data = Wrap(value);
            dict.Add((string)key, data);
            order.Insert(index, new KeyValuePair<string, JsonData>((string)key, data));
        }

        void IOrderedDictionary.RemoveAt(int index)
        {
            EnsureDictionary();
            obj.Remove(order[index].Key);
            order.RemoveAt(index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IOrderedDictionary)this).GetEnumerator();

        IDictionaryEnumerator IOrderedDictionary.GetEnumerator()
        {
            EnsureDictionary();
            var entries = new List<DictionaryEntry>(order.Count);
            foreach (var kv in order) entries.Add(new DictionaryEntry(kv.Key, kv.Value));
            return new EntryEnumerator(entries);
        }

        private sealed class EntryEnumerator : IDictionaryEnumerator
        {
            private readonly List<DictionaryEntry> entries;
            private int pos = -1;
            public EntryEnumerator(List<DictionaryEntry> entries) { this.entries = entries; }
            public DictionaryEntry Entry => entries[pos];
            public object Key => Entry.Key;
            public object Value => Entry.Value;
            public object Current => Entry;
            public bool MoveNext() => ++pos < entries.Count;
            public void Reset() => pos = -1;
        }
    }
}
