// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.DatabaseServices.Database), written for
// this project: only the members the project calls, doing plain real work. A drawing lives in
// memory; SaveAs/ReadDwgFile write and read the stand-in's own plain text format (under the
// drawing's .dwg name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AcadStandIn;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public partial class DatabaseIOEventArgs : EventArgs
    {
        public DatabaseIOEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    /// <summary>A drawing database: its objects by handle, symbol tables, named objects, variables and events.</summary>
    public sealed partial class Database : DisposableWrapper
    {
        internal const string FileHeader = "AcadStandIn drawing 1";

        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private readonly Dictionary<string, object> _vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private long _nextHandle = 1;
        private ObjectId _blockTableId, _layerTableId, _regAppTableId, _textStyleTableId, _linetypeTableId, _namedObjectsId;
        private ObjectId _clayer;
        private short _dbmod;

        /// <summary>
        /// The noDocument argument is not used here; in the real API it decides whether the new
        /// database is tied to a document.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new Autodesk.AutoCAD.ApplicationServices.TransactionManager(this);
            foreach (string v in SystemVariables.DrawingVariables()) _vars[v] = SystemVariables.DefaultOf(v);
            if (buildDefaultDrawing) BuildDefault();
        }

        /// <summary>Tables, model and paper space, layer 0 and the ACAD application, as a new drawing has them.</summary>
        private void BuildDefault()
        {
            // The default drawing built here has fewer tables than a real new drawing, which also
            // carries tables such as dimension styles, views, viewports and UCSs, and its
            // ACAD_LAYOUT dictionary is left empty, where a real drawing holds the model and paper
            // layouts.
            var bt = new BlockTable();
            AddObject(bt, ObjectId.Null);
            _blockTableId = bt.ObjectId;
            var lt = new LayerTable();
            AddObject(lt, ObjectId.Null);
            _layerTableId = lt.ObjectId;
            var ltt = new LinetypeTable();
            AddObject(ltt, ObjectId.Null);
            _linetypeTableId = ltt.ObjectId;
            var tst = new TextStyleTable();
            AddObject(tst, ObjectId.Null);
            _textStyleTableId = tst.ObjectId;
            var rat = new RegAppTable();
            AddObject(rat, ObjectId.Null);
            _regAppTableId = rat.ObjectId;
            var nod = new DBDictionary();
            AddObject(nod, ObjectId.Null);
            _namedObjectsId = nod.ObjectId;

            bt.AddRecord(new BlockTableRecord { NameInternal = SymbolUtilityServices.BlockModelSpaceName });
            bt.AddRecord(new BlockTableRecord { NameInternal = SymbolUtilityServices.BlockPaperSpaceName });
            _clayer = lt.AddRecord(new LayerTableRecord { NameInternal = "0" });
            foreach (string n in new[] { "ByBlock", "ByLayer", "Continuous" }) ltt.AddRecord(new LinetypeTableRecord { NameInternal = n });
            tst.AddRecord(new TextStyleTableRecord { NameInternal = "Standard" });
            rat.AddRecord(new RegAppTableRecord { NameInternal = "ACAD" });
            var groups = new DBDictionary();
            nod.SetAtInternal("ACAD_GROUP", groups);
            var layouts = new DBDictionary();
            nod.SetAtInternal("ACAD_LAYOUT", layouts);
            foreach (DBObject o in _objects.Values) o._openOutside = false;
            _dbmod = 0;
        }

        public TransactionManager TransactionManager { get; }

        /// <summary>The file the drawing was read from or last saved to.</summary>
        public string Filename { get; private set; } = "";

        internal void SetFilename(string name) => Filename = name ?? "";

        public ObjectId BlockTableId => _blockTableId;
        public ObjectId LayerTableId => _layerTableId;
        public ObjectId RegAppTableId => _regAppTableId;
        public ObjectId NamedObjectsDictionaryId => _namedObjectsId;

        public bool TileMode
        {
            get => Convert.ToInt16(_vars["TILEMODE"]) != 0;
            set => SetVariable("TILEMODE", (short)(value ? 1 : 0));
        }

        /// <summary>The current layer.</summary>
        public ObjectId Clayer
        {
            get => _clayer;
            set
            {
                if (value.IsNull || !(value.GetTarget() is LayerTableRecord)) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
                _clayer = value;
                _dbmod |= 4;
            }
        }

        internal string ClayerName
        {
            get => _clayer.GetTarget() is LayerTableRecord l ? l.Name : "0";
            set
            {
                var lt = (LayerTable)_layerTableId.GetTarget();
                if (!lt.Has(value)) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
                Clayer = lt[value];
            }
        }

        public bool UndoRecording { get; private set; } = true;

        public void DisableUndoRecording(bool disable) => UndoRecording = !disable;

        public Point3d Extmin => Extents(SymbolUtilityServices.BlockModelSpaceName, true);
        public Point3d Extmax => Extents(SymbolUtilityServices.BlockModelSpaceName, false);
        public Point3d Pextmin => Extents(SymbolUtilityServices.BlockPaperSpaceName, true);
        public Point3d Pextmax => Extents(SymbolUtilityServices.BlockPaperSpaceName, false);

        /// <summary>Corner of the space's extents; an empty space gives the host's inverted empty box.</summary>
        private Point3d Extents(string space, bool min)
        {
            var btr = (BlockTableRecord)((BlockTable)_blockTableId.GetTarget())[space].GetTarget();
            Extents3d? all = null;
            foreach (ObjectId id in btr.Entities())
            {
                if (id.IsErased) continue;
                Extents3d? e = ((Entity)id.GetTarget()).Bounds;
                if (e == null) continue;
                if (all == null) all = e;
                else { Extents3d a = all.Value; a.AddExtents(e.Value); all = a; }
            }
            if (all == null) return min ? new Point3d(1e20, 1e20, 1e20) : new Point3d(-1e20, -1e20, -1e20);
            return min ? all.Value.MinPoint : all.Value.MaxPoint;
        }

        /// <summary>DBMOD: 1 objects changed, 4 variables changed; 0 after a save.</summary>
        internal short DbMod => _dbmod;

        internal object GetVariable(string name) => _vars.TryGetValue(name, out object v) ? v : SystemVariables.DefaultOf(name);

        internal bool SetVariable(string name, object value)
        {
            bool changed = !Equals(GetVariable(name), value);
            _vars[name] = value;
            if (changed && SystemVariables.IsSavedInDrawing(name)) _dbmod |= 4;
            return changed;
        }

        public event ObjectEventHandler ObjectAppended;
        public event ObjectEventHandler ObjectUnappended;
        public event ObjectEventHandler ObjectReappended;
        public event ObjectEventHandler ObjectModified;
        public event ObjectEventHandler ObjectOpenedForModify;
        public event ObjectErasedEventHandler ObjectErased;
        public event DatabaseIOEventHandler BeginSave;
        public event DatabaseIOEventHandler SaveComplete;
        public event EventHandler DatabaseToBeDestroyed;

        // ---- objects ----

        /// <summary>Takes a new object in: gives it a handle and an owner, joins it to the top transaction.</summary>
        internal ObjectId AddObject(DBObject o, ObjectId ownerId)
        {
            if (o._db != null) throw new AcException(ErrorStatus.AlreadyInDb, "eAlreadyInDb");
            o._db = this;
            o._handle = _nextHandle++;
            o._ownerId = ownerId;
            _objects[o._handle] = o;
            Transaction t = TransactionManager.TopTransaction;
            if (t != null) t.RecordCreated(o);
            else o._openOutside = true;
            _dbmod |= 1;
            ObjectAppended?.Invoke(this, new ObjectEventArgs(o));
            o.AfterAppended();
            return o.ObjectId;
        }

        /// <summary>Takes an object out again (its transaction was aborted).</summary>
        internal void Unappend(DBObject o)
        {
            if (!_objects.Remove(o._handle)) return;
            o.SetErasedFlag(true);
            ObjectUnappended?.Invoke(this, new ObjectEventArgs(o));
        }

        internal void RaiseErased(DBObject o, bool erased)
        {
            _dbmod |= 1;
            ObjectErased?.Invoke(this, new ObjectErasedEventArgs(o, erased));
        }

        internal void RaiseModified(DBObject o)
        {
            _dbmod |= 1;
            o.RaiseModifiedEvent();
            ObjectModified?.Invoke(this, new ObjectEventArgs(o));
        }

        internal void RaiseOpenedForModify(DBObject o) => ObjectOpenedForModify?.Invoke(this, new ObjectEventArgs(o));

        /// <summary>The id of the object with this handle; throws eUnknownHandle when there is none.</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // The createIfNotFound and identifier arguments are ignored, so an unknown handle
            // always throws; in the real API createIfNotFound true makes an id for the handle
            // instead.
            if (TryGetObjectId(objHandle, out ObjectId id)) return id;
            throw new AcException(ErrorStatus.UnknownHandle, "eUnknownHandle");
        }

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            if (_objects.TryGetValue(handle.Value, out DBObject o))
            {
                id = o.ObjectId;
                return true;
            }
            id = ObjectId.Null;
            return false;
        }

        // ---- saving and reading (the stand-in's text format) ----

        public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);

        /// <summary>
        /// The version and security arguments are ignored here, so every save gives the same text
        /// output, whereas the real call writes a DWG file of the requested version.
        /// </summary>
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security)
        {
            string full = Path.GetFullPath(fileName);
            BeginSave?.Invoke(this, new DatabaseIOEventArgs(full));
            if (bBakAndRename && File.Exists(full)) File.Copy(full, Path.ChangeExtension(full, ".bak"), true);
            File.WriteAllText(full, Serialize(), new UTF8Encoding(false));
            Filename = full;
            _dbmod = 0;
            SaveComplete?.Invoke(this, new DatabaseIOEventArgs(full));
        }

        /// <summary>Reads a drawing written by SaveAs into this (empty) database.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            // The mode, allowCPConversion and password arguments are ignored here, whereas the
            // real call uses them for sharing, code-page conversion and opening password-protected
            // drawings.
            string full = Path.GetFullPath(fileName);
            if (!File.Exists(full)) throw new AcException(ErrorStatus.FileNotFound, "eFileNotFound");
            string[] lines = File.ReadAllText(full, Encoding.UTF8).Split('\n');
            if (lines.Length == 0 || lines[0].TrimEnd('\r') != FileHeader)
                throw new AcException(ErrorStatus.DwgNotRecoverable, "eDwgNotRecoverable");
            Deserialize(lines);
            Filename = full;
            _dbmod = 0;
        }

        /// <summary>
        /// The empty body is enough here because ReadDwgFile has already read the whole file into
        /// memory, which the real call only does when CloseInput is called.
        /// </summary>
        public void CloseInput(bool closeFile) { }

        private string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(FileHeader).Append('\n');
            sb.Append("HANDSEED ").Append(_nextHandle.ToString("X", CultureInfo.InvariantCulture)).Append('\n');
            var header = new DwgFiler(this);
            header.W(_blockTableId);
            header.W(_layerTableId);
            header.W(_linetypeTableId);
            header.W(_textStyleTableId);
            header.W(_regAppTableId);
            header.W(_namedObjectsId);
            header.W(_clayer);
            var saved = _vars.Where(kv => SystemVariables.IsSavedInDrawing(kv.Key)).ToList();
            header.W(saved.Count);
            foreach (var kv in saved)
            {
                header.W(kv.Key);
                header.W(kv.Value);
            }
            sb.Append("HEADER ").Append(header.Count.ToString(CultureInfo.InvariantCulture)).Append('\n');
            header.WriteText(sb);
            foreach (DBObject o in _objects.Values.OrderBy(x => x._handle))
            {
                if (o.IsErased) continue;
                var f = new DwgFiler(this);
                o.SaveFields(f);
                sb.Append("OBJECT ").Append(o.Handle.ToString()).Append(' ').Append(o.GetType().Name).Append(' ')
                  .Append(f.Count.ToString(CultureInfo.InvariantCulture)).Append('\n');
                f.WriteText(sb);
            }
            sb.Append("END\n");
            return sb.ToString();
        }

        private void Deserialize(string[] lines)
        {
            _objects.Clear();
            int i = 1;
            string Line() => lines[i++].TrimEnd('\r');
            string[] seed = Line().Split(' ');
            _nextHandle = long.Parse(seed[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            int headerCount = int.Parse(Line().Split(' ')[1], CultureInfo.InvariantCulture);
            var header = new DwgFiler(this);
            for (int k = 0; k < headerCount; k++) header.ReadToken(Line());
            var pending = new List<KeyValuePair<DBObject, DwgFiler>>();
            while (i < lines.Length)
            {
                string l = Line();
                if (l == "END" || l.Length == 0) break;
                string[] parts = l.Split(' ');
                long handle = long.Parse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                Type type = typeof(Database).Assembly.GetType(typeof(Database).Namespace + "." + parts[2], true);
                var o = (DBObject)Activator.CreateInstance(type, true);
                o._db = this;
                o._handle = handle;
                _objects[handle] = o;
                int n = int.Parse(parts[3], CultureInfo.InvariantCulture);
                var f = new DwgFiler(this);
                for (int k = 0; k < n; k++) f.ReadToken(Line());
                pending.Add(new KeyValuePair<DBObject, DwgFiler>(o, f));
            }
            foreach (var kv in pending) kv.Key.LoadFields(kv.Value);
            _blockTableId = header.RId();
            _layerTableId = header.RId();
            _linetypeTableId = header.RId();
            _textStyleTableId = header.RId();
            _regAppTableId = header.RId();
            _namedObjectsId = header.RId();
            _clayer = header.RId();
            int varCount = header.RI();
            for (int k = 0; k < varCount; k++)
            {
                string name = header.RS();
                _vars[name] = header.RAny();
            }
        }

        protected override void Dispose(bool disposing)
        {
            DatabaseToBeDestroyed?.Invoke(this, EventArgs.Empty);
            if (HostApplicationServices.WorkingDatabase == this) HostApplicationServices.WorkingDatabase = null;
        }
    }
}
