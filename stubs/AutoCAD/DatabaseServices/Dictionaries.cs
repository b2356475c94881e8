// Stand-in for the CAD host's .NET API (DBDictionary, Xrecord), written for this project: only
// the members the project calls, doing plain real work on the in-memory drawing database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>A dictionary of objects by name (case-insensitive); it owns its entries.</summary>
    public partial class DBDictionary : DBObject, IEnumerable
    {
        private List<KeyValuePair<string, ObjectId>> _entries = new List<KeyValuePair<string, ObjectId>>();

        public DBDictionary() { }

        private int IndexOf(string key)
        {
            for (int i = 0; i < _entries.Count; i++)
                if (string.Equals(_entries[i].Key, key, StringComparison.OrdinalIgnoreCase) && !_entries[i].Value.IsErased) return i;
            return -1;
        }

        public bool Contains(string searchKey) => IndexOf(searchKey) >= 0;

        /// <summary>Puts the object under the key (it joins the database, owned by this dictionary); an entry of the same key is replaced.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            AssertWriteEnabled();
            return SetAtInternal(searchKey, newValue);
        }

        internal ObjectId SetAtInternal(string key, DBObject value)
        {
            if (value == null) throw new AcException(ErrorStatus.NullObjectPointer, "eNullObjectPointer");
            if (string.IsNullOrEmpty(key)) throw new AcException(ErrorStatus.InvalidKey, "eInvalidKey");
            if (Database == null) throw new AcException(ErrorStatus.NotInDatabase, "eNotInDatabase");
            ObjectId id = value.Database == null ? Database.AddObject(value, ObjectId) : value.ObjectId;
            value._ownerId = ObjectId;
            int i = IndexOf(key);
            if (i >= 0)
            {
                ObjectId old = _entries[i].Value;
                if (old != id && old.GetTarget() is DBObject o && !o.IsErased)
                {
                    Database.TransactionManager.TopTransaction?.OpenForWrite(o);
                    o.SetErasedFlag(true);
                    Database.RaiseErased(o, true);
                }
                _entries[i] = new KeyValuePair<string, ObjectId>(key, id);
            }
            else _entries.Add(new KeyValuePair<string, ObjectId>(key, id));
            return id;
        }

        public DbDictionaryEnumerator GetEnumerator()
            => new DbDictionaryEnumerator(_entries.Where(e => !e.Value.IsErased).Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override IEnumerable<DBObject> OwnedObjects()
            => _entries.Select(e => e.Value.GetTarget()).Where(o => o != null && !o.IsErased);

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            var live = _entries.Where(e => !e.Value.IsErased).ToList();
            f.W(live.Count);
            foreach (var e in live)
            {
                f.W(e.Key);
                f.W(e.Value);
            }
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            int n = f.RI();
            _entries = new List<KeyValuePair<string, ObjectId>>(n);
            for (int i = 0; i < n; i++)
            {
                string key = f.RS();
                ObjectId id = f.RId();
                if (!id.IsNull) _entries.Add(new KeyValuePair<string, ObjectId>(key, id));
            }
        }
    }

    public sealed partial class DbDictionaryEnumerator : IEnumerator
    {
        private readonly List<DBDictionaryEntry> _items;
        private int _index = -1;

        internal DbDictionaryEnumerator(List<DBDictionaryEntry> items) { _items = items; }

        public DBDictionaryEntry Current => _items[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _items.Count;

        public void Reset() => _index = -1;
    }

    /// <summary>A record of typed values kept in a dictionary.</summary>
    public partial class Xrecord : DBObject
    {
        private List<TypedValue> _data;

        public Xrecord() { }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.WriteValues(_data);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _data = f.ReadValues();
        }
    }
}
