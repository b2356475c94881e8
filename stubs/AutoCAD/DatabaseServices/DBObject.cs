// Stand-in for the CAD host's .NET API (DBObject, Entity), written for this project: only the
// members the project calls, doing plain real work on the in-memory drawing database.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public partial class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public partial class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject dbObject, bool erased) { DBObject = dbObject; Erased = erased; }
        public DBObject DBObject { get; }
        public bool Erased { get; }
    }

    /// <summary>An object of a drawing database: identity, owner, erase state, XData, extension dictionary.</summary>
    public abstract partial class DBObject : Drawable
    {
        internal Database _db;
        internal long _handle;
        internal ObjectId _ownerId;
        private bool _erased;
        private List<TypedValue> _xdata;
        private ObjectId _extDict;
        internal Transaction _writeTx;
        internal bool _openOutside;

        protected DBObject() { }

        public ObjectId ObjectId => _db == null ? ObjectId.Null : new ObjectId(this);

        public Handle Handle => new Handle(_handle);

        public ObjectId OwnerId => _ownerId;

        public Database Database => _db;

        public bool IsErased => _erased;

        /// <summary>True when the object may change: not in a database yet, or opened for write.</summary>
        public bool IsWriteEnabled => _db == null || _writeTx != null || _openOutside;

        public bool IsModified { get; internal set; }

        public event EventHandler Modified;
        public event ObjectErasedEventHandler Erased;

        /// <summary>Throws eNotOpenForWrite unless the object may change.</summary>
        protected internal void AssertWriteEnabled()
        {
            if (!IsWriteEnabled) throw new AcException(ErrorStatus.NotOpenForWrite, "eNotOpenForWrite");
            IsModified = true;
        }

        /// <summary>Re-opens the object for write in the transaction it was opened in.</summary>
        public void UpgradeOpen()
        {
            if (IsWriteEnabled) return;
            Transaction tr = _db?.TransactionManager.TopTransaction;
            if (tr == null) throw new AcException(ErrorStatus.NoActiveTransactions, "eNoActiveTransactions");
            tr.OpenForWrite(this);
        }

        /// <summary>Turns undo recording of this object's changes off or on (the stand-in keeps no undo history).</summary>
        public void DisableUndoRecording(bool disable) { }

        /// <summary>Closes an object opened outside a transaction.</summary>
        [Obsolete("Use transactions")]
        public void Close()
        {
            if (_openOutside && IsModified) _db?.RaiseModified(this);
            _openOutside = false;
        }

        internal void OpenOutsideTransaction(OpenMode mode)
        {
            if (mode == OpenMode.ForWrite) _openOutside = true;
        }

        public void Erase() => Erase(true);

        /// <summary>Erases (or un-erases) the object and what it owns.</summary>
        public void Erase(bool erasing)
        {
            if (_erased == erasing) return;
            if (_db == null) throw new AcException(ErrorStatus.NotInDatabase, "eNotInDatabase");
            AssertWriteEnabled();
            _erased = erasing;
            foreach (DBObject owned in OwnedObjects())
            {
                Transaction tr = _db.TransactionManager.TopTransaction;
                tr?.OpenForWrite(owned);
                owned._erased = erasing;
            }
            Erased?.Invoke(this, new ObjectErasedEventArgs(this, erasing));
            _db.RaiseErased(this, erasing);
        }

        /// <summary>Objects erased together with this one (attributes of a block reference).</summary>
        internal virtual IEnumerable<DBObject> OwnedObjects() => Enumerable.Empty<DBObject>();

        /// <summary>Runs after the database took the object in (a block reference adds its waiting attributes).</summary>
        internal virtual void AfterAppended() { }

        internal void RaiseModifiedEvent() => Modified?.Invoke(this, EventArgs.Empty);

        /// <summary>The extended data of every application, or null when there is none.</summary>
        public ResultBuffer XData
        {
            get => _xdata == null || _xdata.Count == 0 ? null : new ResultBuffer(_xdata.ToArray());
            set
            {
                AssertWriteEnabled();
                if (value == null) return;
                TypedValue[] items = value.AsArray();
                int i = 0;
                while (i < items.Length)
                {
                    if (items[i].TypeCode != (short)DxfCode.ExtendedDataRegAppName)
                        throw new AcException(ErrorStatus.BadDxfSequence, "eBadDxfSequence");
                    string app = Convert.ToString(items[i].Value);
                    if (_db != null && !((RegAppTable)_db.RegAppTableId.GetTarget()).Has(app))
                        throw new AcException(ErrorStatus.RegappIdNotFound, "eRegappIdNotFound");
                    var group = new List<TypedValue> { new TypedValue((short)DxfCode.ExtendedDataRegAppName, app) };
                    i++;
                    while (i < items.Length && items[i].TypeCode != (short)DxfCode.ExtendedDataRegAppName)
                        group.Add(CoerceXData(items[i++]));
                    SetAppXData(app, group);
                }
            }
        }

        private static TypedValue CoerceXData(TypedValue tv)
        {
            try
            {
                switch (tv.TypeCode)
                {
                    case 1000: case 1002: case 1003: case 1005:
                        return new TypedValue(tv.TypeCode, Convert.ToString(tv.Value, System.Globalization.CultureInfo.InvariantCulture));
                    case 1040: case 1041: case 1042:
                        return new TypedValue(tv.TypeCode, Convert.ToDouble(tv.Value, System.Globalization.CultureInfo.InvariantCulture));
                    case 1070:
                        return new TypedValue(tv.TypeCode, Convert.ToInt16(tv.Value, System.Globalization.CultureInfo.InvariantCulture));
                    case 1071:
                        return new TypedValue(tv.TypeCode, Convert.ToInt32(tv.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (System.Exception)
            {
                throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            }
            return tv;
        }

        private void SetAppXData(string app, List<TypedValue> group)
        {
            var result = new List<TypedValue>();
            bool placed = false;
            List<TypedValue> current = _xdata ?? new List<TypedValue>();
            int i = 0;
            while (i < current.Count)
            {
                string name = Convert.ToString(current[i].Value);
                int j = AppGroupEnd(current, i);
                if (string.Equals(name, app, StringComparison.OrdinalIgnoreCase))
                {
                    if (group.Count > 1) result.AddRange(group);
                    placed = true;
                }
                else result.AddRange(current.GetRange(i, j - i));
                i = j;
            }
            if (!placed && group.Count > 1) result.AddRange(group);
            _xdata = result;
        }

        /// <summary>The extended data of one application (its name first), or null.</summary>
        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            if (_xdata == null) return null;
            for (int i = 0; i < _xdata.Count; i++)
            {
                if (_xdata[i].TypeCode != (short)DxfCode.ExtendedDataRegAppName
                    || !string.Equals(Convert.ToString(_xdata[i].Value), applicationName, StringComparison.OrdinalIgnoreCase)) continue;
                int j = AppGroupEnd(_xdata, i);
                return new ResultBuffer(_xdata.GetRange(i, j - i).ToArray());
            }
            return null;
        }

        /// <summary>End (exclusive) of the application's group of XData that starts at its name at index start.</summary>
        private static int AppGroupEnd(List<TypedValue> xdata, int start)
        {
            int j = start + 1;
            while (j < xdata.Count && xdata[j].TypeCode != (short)DxfCode.ExtendedDataRegAppName) j++;
            return j;
        }

        /// <summary>A copy that is not in any database.</summary>
        public override object Clone()
        {
            var copy = (DBObject)Activator.CreateInstance(GetType(), true);
            var f = new DwgFiler(_db);
            SaveFields(f);
            copy.LoadFields(f);
            copy._db = null;
            copy._handle = 0;
            copy._ownerId = ObjectId.Null;
            copy._extDict = ObjectId.Null;
            copy._erased = false;
            copy.AfterClone(this);
            return copy;
        }

        /// <summary>Fixes what a field copy shares with the original (owned objects).</summary>
        internal virtual void AfterClone(DBObject original) { }

        /// <summary>Writes the object's state, in order; LoadFields reads it back the same way.</summary>
        internal virtual void SaveFields(DwgFiler f)
        {
            f.W(_ownerId);
            f.W(_erased);
            f.WriteValues(_xdata);
            f.W(_extDict);
        }

        internal virtual void LoadFields(DwgFiler f)
        {
            _ownerId = f.RId();
            _erased = f.RB();
            _xdata = f.ReadValues();
            _extDict = f.RId();
        }

        internal void SetErasedFlag(bool erased) => _erased = erased;
    }

    /// <summary>A drawable object of a block: layer, color, linetype, visibility, geometry.</summary>
    public abstract partial class Entity : DBObject
    {
        private string _layer = "0";
        private Color _color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        private string _linetype = "ByLayer";
        private LineWeight _lineWeight = LineWeight.ByLayer;
        private bool _visible = true;

        public string Layer
        {
            get => _layer;
            set
            {
                AssertWriteEnabled();
                if (_db != null && !((LayerTable)_db.LayerTableId.GetTarget()).Has(value))
                    throw new AcException(ErrorStatus.KeyNotFound, "eKeyNotFound");
                _layer = value;
            }
        }

        public ObjectId LayerId
        {
            get => _db == null ? ObjectId.Null : ((LayerTable)_db.LayerTableId.GetTarget()).GetIdOrNull(_layer);
            set
            {
                AssertWriteEnabled();
                _layer = ((LayerTableRecord)value.GetTarget()).Name;
            }
        }

        public int ColorIndex
        {
            get => _color.ColorIndex;
            set { AssertWriteEnabled(); _color = Color.FromColorIndex(ColorMethod.ByAci, (short)value); }
        }

        public string BlockName => OwnerId.GetTarget() is BlockTableRecord btr ? btr.Name : "";

        public void Highlight() { }

        /// <summary>Points that bound the entity's geometry (empty: no extents).</summary>
        internal virtual IEnumerable<Point3d> ExtentPoints() => Enumerable.Empty<Point3d>();

        /// <summary>World-aligned box around the entity; throws eInvalidExtents when it has no geometry.</summary>
        public Extents3d GeometricExtents
        {
            get
            {
                Extents3d? e = Bounds;
                if (e == null) throw new AcException(ErrorStatus.InvalidExtents, "eInvalidExtents");
                return e.Value;
            }
        }

        public Extents3d? Bounds
        {
            get
            {
                List<Point3d> pts = ExtentPoints().ToList();
                if (pts.Count == 0) return null;
                var e = new Extents3d(pts[0], pts[0]);
                foreach (Point3d p in pts) e.AddPoint(p);
                return e;
            }
        }

        /// <summary>Moves, rotates, scales or mirrors the entity's geometry.</summary>
        public virtual void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Transform(transform);
        }

        internal virtual void Transform(Matrix3d m) { }

        /// <summary>Moves an insertion point and turns its rotation (radians, 0..2π) with the transform; returns where the unit direction went (its length is the scale).</summary>
        internal static Vector3d TransformPlacement(Matrix3d m, ref Point3d position, ref double rotation)
        {
            Point3d tip = position + new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0);
            position = position.TransformBy(m);
            Vector3d d = tip.TransformBy(m) - position;
            rotation = Math.Atan2(d.Y, d.X);
            if (rotation < 0) rotation += 2 * Math.PI;
            return d;
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_layer);
            f.WriteColor(_color);
            f.W(_linetype);
            f.W((int)_lineWeight);
            f.W(_visible);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _layer = f.RS();
            _color = f.ReadColor();
            _linetype = f.RS();
            _lineWeight = (LineWeight)f.RI();
            _visible = f.RB();
        }
    }

    public enum LineWeight
    {
        ByLineWeightDefault = -3,
        ByLayer = -1,
    }
}
