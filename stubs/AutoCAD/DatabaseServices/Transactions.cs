// Stand-in for the CAD host's .NET API (transactions), written for this project: only the
// members the project calls, doing plain real work. Objects opened for write are snapshotted so
// that Abort (or Dispose without Commit) puts them back and drops the objects the transaction added.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>The transactions of one database, nested as a stack.</summary>
    public partial class TransactionManager : RXObject
    {
        private readonly List<Transaction> _stack = new List<Transaction>();

        internal TransactionManager(Database db) { Database = db; }

        internal Database Database { get; }

        public Transaction TopTransaction => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        public Transaction StartTransaction()
        {
            var t = new Transaction(this, TopTransaction);
            _stack.Add(t);
            return t;
        }

        internal void Pop(Transaction t)
        {
            if (TopTransaction != t) throw new AcException(ErrorStatus.NotTopTransaction, "eNotTopTransaction");
            _stack.RemoveAt(_stack.Count - 1);
        }
    }

    /// <summary>A unit of work on a database: Commit keeps the changes, Abort or Dispose undoes them.</summary>
    public partial class Transaction : DisposableWrapper
    {
        private readonly TransactionManager _tm;
        private readonly Transaction _parent;
        private readonly Dictionary<DBObject, DwgFiler> _snapshots = new Dictionary<DBObject, DwgFiler>();
        private readonly Dictionary<DBObject, Transaction> _priorWriter = new Dictionary<DBObject, Transaction>();
        private readonly List<DBObject> _written = new List<DBObject>();
        private readonly List<DBObject> _created = new List<DBObject>();
        private bool _ended;

        internal Transaction(TransactionManager tm, Transaction parent)
        {
            _tm = tm;
            _parent = parent;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        /// <summary>Opens the object; for write it joins this transaction's changes.</summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (_ended) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            DBObject o = id.GetTarget();
            if (o == null) throw new AcException(ErrorStatus.NullObjectId, "eNullObjectId");
            if (o.Database == null || o.Database.IsDisposed) throw new AcException(ErrorStatus.WasErased, "eWasErased");
            if (o.IsErased && !openErased) throw new AcException(ErrorStatus.WasErased, "eWasErased");
            if (mode == OpenMode.ForWrite)
            {
                if (!forceOpenOnLockedLayer && o is Entity ent && ent.Database != null)
                {
                    ObjectId layerId = ent.LayerId;
                    if (!layerId.IsNull && ((LayerTableRecord)layerId.GetTarget()).IsLocked)
                        throw new AcException(ErrorStatus.OnLockedLayer, "eOnLockedLayer");
                }
                OpenForWrite(o);
            }
            return o;
        }

        /// <summary>Marks the object changeable in this transaction, keeping its state to roll back to.</summary>
        internal void OpenForWrite(DBObject o)
        {
            if (o._writeTx == this) return;
            if (!_created.Contains(o) && !_snapshots.ContainsKey(o))
            {
                var f = new DwgFiler(o.Database);
                o.SaveFields(f);
                _snapshots[o] = f;
                _priorWriter[o] = o._writeTx;
            }
            o._writeTx = this;
            if (!_written.Contains(o)) _written.Add(o);
            o.Database?.RaiseOpenedForModify(o);
        }

        /// <summary>An object the database just took in while this transaction was on top.</summary>
        internal void RecordCreated(DBObject o)
        {
            if (!_created.Contains(o)) _created.Add(o);
            o._writeTx = this;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj == null) throw new AcException(ErrorStatus.NullObjectPointer, "eNullObjectPointer");
            if (add && obj.Database != null) RecordCreated(obj);
        }

        /// <summary>Keeps the changes: into the enclosing transaction, or for good when this is the outermost.</summary>
        public void Commit()
        {
            if (_ended) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            _tm.Pop(this);
            _ended = true;
            if (_parent != null)
            {
                foreach (var kv in _snapshots)
                {
                    if (!_parent._snapshots.ContainsKey(kv.Key) && !_parent._created.Contains(kv.Key))
                    {
                        _parent._snapshots[kv.Key] = kv.Value;
                        _parent._priorWriter[kv.Key] = _priorWriter[kv.Key];
                    }
                }
                foreach (DBObject o in _written)
                {
                    o._writeTx = _parent;
                    if (!_parent._written.Contains(o)) _parent._written.Add(o);
                }
                foreach (DBObject o in _created)
                {
                    o._writeTx = _parent;
                    if (!_parent._created.Contains(o)) _parent._created.Add(o);
                }
                return;
            }
            var modified = new List<DBObject>();
            foreach (DBObject o in _written)
            {
                o._writeTx = null;
                if (o.IsModified && !_created.Contains(o)) modified.Add(o);
                o.IsModified = false;
            }
            foreach (DBObject o in _created)
            {
                o._writeTx = null;
                o.IsModified = false;
            }
            foreach (DBObject o in modified)
                if (o.Database != null) o.Database.RaiseModified(o);
        }

        /// <summary>Undoes the changes: objects go back to their state at opening, added objects leave the database.</summary>
        public void Abort()
        {
            if (_ended) return;
            _tm.Pop(this);
            _ended = true;
            for (int i = _created.Count - 1; i >= 0; i--)
            {
                DBObject o = _created[i];
                o._writeTx = null;
                o.Database?.Unappend(o);
            }
            foreach (var kv in _snapshots)
            {
                DBObject o = kv.Key;
                kv.Value.Rewind();
                o.LoadFields(kv.Value);
                o._writeTx = _priorWriter[o];
                o.IsModified = false;
            }
            foreach (DBObject o in _written)
                if (!_snapshots.ContainsKey(o)) o._writeTx = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (!_ended) Abort();
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>The document's transaction manager (the database's, with graphics flushing).</summary>
    public partial class TransactionManager : Autodesk.AutoCAD.DatabaseServices.TransactionManager
    {
        internal TransactionManager(Autodesk.AutoCAD.DatabaseServices.Database db) : base(db) { }
    }
}
