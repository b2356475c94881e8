// Stand-in for the CAD host's .NET API (ObjectId, Handle and small DatabaseServices types),
// written for this project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
    }

    public enum DwgVersion
    {
        Current = 33,
        Newest = 33,
        AC1015 = 23,
        AC1800 = 25,
        AC1021 = 27,
        AC1024 = 29,
        AC1027 = 31,
        AC1032 = 33,
    }

    public enum FileOpenMode
    {
        OpenForReadAndReadShare = 1,
        OpenForReadAndWriteNoShare = 2,
        OpenForReadAndAllShare = 3,
        OpenTryForReadShare = 4,
    }

    /// <summary>The persistent name of an object in its drawing (shown in hexadecimal).</summary>
    public partial struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }

        public long Value { get; }

        public bool IsNull => Value == 0;

        public bool Equals(Handle other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Handle h && h.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;

        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;

        public static implicit operator long(Handle h) => h.Value;

        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    /// <summary>The session identity of a database object.</summary>
    public partial struct ObjectId : IComparable<ObjectId>, IEquatable<ObjectId>
    {
        private readonly DBObject _target;

        internal ObjectId(DBObject target) { _target = target; }

        public static ObjectId Null => new ObjectId(null);

        internal DBObject GetTarget() => _target;

        public bool IsNull => _target == null;

        public bool IsValid => _target != null && _target.Database != null && !_target.Database.IsDisposed;

        public bool IsErased => _target != null && _target.IsErased;

        public bool IsEffectivelyErased => _target != null && (_target.IsErased || (_target.OwnerId.IsErased));

        public bool IsResident => _target != null;

        public bool IsWellBehaved => IsValid && !IsErased;

        public Handle Handle => _target?.Handle ?? new Handle(0);

        public Database Database => _target?.Database;

        public Database OriginalDatabase => Database;

        public RXClass ObjectClass => _target == null ? null : RXClass.For(_target.GetType());

        public long OldId => _target == null ? 0 : _target.Handle.Value;

        public IntPtr OldIdPtr => new IntPtr(OldId);

        /// <summary>Opens the object in the top transaction of its database.</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (_target == null) throw new AcException(ErrorStatus.NullObjectId, "eNullObjectId");
            Transaction tr = _target.Database?.TransactionManager.TopTransaction;
            if (tr == null) throw new AcException(ErrorStatus.NoActiveTransactions, "eNoActiveTransactions");
            return tr.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
        }

        /// <summary>Opens the object outside any transaction; Close() ends it.</summary>
        [Obsolete("Use Transaction.GetObject")]
        public DBObject Open(OpenMode mode) => Open(mode, false, false);

        [Obsolete("Use Transaction.GetObject")]
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (_target == null) throw new AcException(ErrorStatus.NullObjectId, "eNullObjectId");
            if (_target.IsErased && !openErased) throw new AcException(ErrorStatus.WasErased, "eWasErased");
            _target.OpenOutsideTransaction(mode);
            return _target;
        }

        public int CompareTo(ObjectId other) => OldId.CompareTo(other.OldId);

        public bool Equals(ObjectId other) => ReferenceEquals(_target, other._target);

        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);

        public override int GetHashCode() => _target == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_target);

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public static bool operator <(ObjectId a, ObjectId b) => a.CompareTo(b) < 0;

        public static bool operator >(ObjectId a, ObjectId b) => a.CompareTo(b) > 0;

        public override string ToString() => "(" + OldId.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public partial class ObjectIdCollection : IList, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _items = new List<ObjectId>();

        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] ids) { _items.AddRange(ids); }

        public ObjectId this[int index] { get => _items[index]; set => _items[index] = value; }
        object IList.this[int index] { get => _items[index]; set => _items[index] = (ObjectId)value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public int Add(ObjectId id) { _items.Add(id); return _items.Count - 1; }
        int IList.Add(object value) => Add((ObjectId)value);
        public void Clear() => _items.Clear();
        public bool Contains(ObjectId id) => _items.Contains(id);
        bool IList.Contains(object value) => value is ObjectId id && Contains(id);
        public int IndexOf(ObjectId id) => _items.IndexOf(id);
        int IList.IndexOf(object value) => value is ObjectId id ? IndexOf(id) : -1;
        public void Insert(int index, ObjectId id) => _items.Insert(index, id);
        void IList.Insert(int index, object value) => Insert(index, (ObjectId)value);
        public void Remove(ObjectId id) => _items.Remove(id);
        void IList.Remove(object value) { if (value is ObjectId id) Remove(id); }
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void CopyTo(ObjectId[] array, int index) => _items.CopyTo(array, index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public IEnumerator<ObjectId> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public partial class DBObjectCollection : IList, IEnumerable<DBObject>, IDisposable
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public DBObject this[int index] { get => _items[index]; set => _items[index] = value; }
        object IList.this[int index] { get => _items[index]; set => _items[index] = (DBObject)value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public int Add(DBObject o) { _items.Add(o); return _items.Count - 1; }
        int IList.Add(object value) => Add((DBObject)value);
        public void Clear() => _items.Clear();
        public bool Contains(DBObject o) => _items.Contains(o);
        bool IList.Contains(object value) => _items.Contains(value as DBObject);
        public int IndexOf(DBObject o) => _items.IndexOf(o);
        int IList.IndexOf(object value) => _items.IndexOf(value as DBObject);
        public void Insert(int index, DBObject o) => _items.Insert(index, o);
        void IList.Insert(int index, object value) => Insert(index, (DBObject)value);
        public void Remove(DBObject o) => _items.Remove(o);
        void IList.Remove(object value) => _items.Remove(value as DBObject);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public IEnumerator<DBObject> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public void Dispose() { }
    }

    /// <summary>Host-wide database services: the working database.</summary>
    public abstract partial class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }

        public static HostApplicationServices Current { get; } = new StandInHostApplicationServices();

        private sealed partial class StandInHostApplicationServices : HostApplicationServices { }
    }

    public static partial class SymbolUtilityServices
    {
        public const string BlockModelSpaceName = "*Model_Space";
        public const string BlockPaperSpaceName = "*Paper_Space";
        public const string LayerZeroName = "0";

        public static ObjectId GetBlockModelSpaceId(Database db) => ((BlockTable)db.BlockTableId.GetTarget())[BlockModelSpaceName];

        public static ObjectId GetBlockPaperSpaceId(Database db) => ((BlockTable)db.BlockTableId.GetTarget())[BlockPaperSpaceName];

        public static ObjectId GetLayerZeroId(Database db) => ((LayerTable)db.LayerTableId.GetTarget())[LayerZeroName];

        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockModelSpaceName, StringComparison.OrdinalIgnoreCase);

        public static bool IsBlockPaperSpaceName(string name) => name != null && name.StartsWith(BlockPaperSpaceName, StringComparison.OrdinalIgnoreCase);

        /// <summary>Throws eInvalidInput when the name holds characters a symbol name may not.</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny("<>/\\\":;?*=`".ToCharArray()) >= 0 || (!allowVerticalBar && name.Contains("|"))
                || name != name.Trim())
                throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
        }

        public static string RepairSymbolName(string name, bool allowVerticalBar)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in name ?? "") sb.Append("<>/\\\":;?*=`".IndexOf(c) >= 0 || (!allowVerticalBar && c == '|') ? '_' : c);
            return sb.ToString().Trim();
        }
    }
}
