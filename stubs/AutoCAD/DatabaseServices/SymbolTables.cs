// Stand-in for the CAD host's .NET API (symbol tables: blocks, layers, registered applications,
// text styles, linetypes, views), written for this project: only the members the project calls,
// doing plain real work on the in-memory drawing database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A table of named records (case-insensitive names).</summary>
    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        private List<ObjectId> _records = new List<ObjectId>();

        internal IEnumerable<ObjectId> Records() => _records.Where(id => !id.IsErased).ToList();

        internal ObjectId GetIdOrNull(string name)
        {
            if (name == null) return ObjectId.Null;
            foreach (ObjectId id in _records)
                if (!id.IsErased && string.Equals(((SymbolTableRecord)id.GetTarget()).Name, name, StringComparison.OrdinalIgnoreCase))
                    return id;
            return ObjectId.Null;
        }

        /// <summary>The record of this name; throws eKeyNotFound when there is none.</summary>
        public ObjectId this[string key]
        {
            get
            {
                ObjectId id = GetIdOrNull(key);
                if (id.IsNull) throw new AcException(ErrorStatus.KeyNotFound, "eKeyNotFound");
                return id;
            }
        }

        public bool Has(string key) => !GetIdOrNull(key).IsNull;

        /// <summary>Adds a record; its name must be valid and not used yet.</summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            AssertWriteEnabled();
            if (value == null) throw new AcException(ErrorStatus.NullObjectPointer, "eNullObjectPointer");
            if (string.IsNullOrEmpty(value.Name)) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            if (Has(value.Name)) throw new AcException(ErrorStatus.DuplicateRecordName, "eDuplicateRecordName");
            return AddRecord(value);
        }

        internal ObjectId AddRecord(SymbolTableRecord value)
        {
            ObjectId id = Database.AddObject(value, ObjectId);
            _records.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator() => Records().GetEnumerator();

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.WriteIds(_records);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _records = f.ReadIds();
        }
    }

    /// <summary>A named record of a symbol table.</summary>
    public abstract partial class SymbolTableRecord : DBObject
    {
        private string _name = "";

        internal string NameInternal { set => _name = value; }

        public string Name
        {
            get => _name;
            set
            {
                AssertWriteEnabled();
                SymbolUtilityServices.ValidateSymbolName(value, false);
                if (Database != null && OwnerId.GetTarget() is SymbolTable t)
                {
                    ObjectId other = t.GetIdOrNull(value);
                    if (!other.IsNull && other != ObjectId) throw new AcException(ErrorStatus.DuplicateRecordName, "eDuplicateRecordName");
                }
                _name = value;
            }
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_name);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _name = f.RS();
        }
    }

    public sealed partial class BlockTable : SymbolTable
    {
        internal BlockTable() { }
    }

    /// <summary>A block definition (or model/paper space): an ordered list of entities.</summary>
    public sealed partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        private List<ObjectId> _entities = new List<ObjectId>();
        private Point3d _origin = Point3d.Origin;
        private string _comments = "";
        private bool _explodable = true;

        public BlockTableRecord() { }

        internal IEnumerable<ObjectId> Entities() => _entities.Where(id => !id.IsErased).ToList();

        public IEnumerator GetEnumerator() => Entities().GetEnumerator();

        /// <summary>Appends the entity to this block; it joins the database with a new handle.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            AssertWriteEnabled();
            if (entity == null) throw new AcException(ErrorStatus.NullObjectPointer, "eNullObjectPointer");
            if (Database == null) throw new AcException(ErrorStatus.NotInDatabase, "eNotInDatabase");
            ObjectId id = Database.AddObject(entity, ObjectId);
            _entities.Add(id);
            return id;
        }

        /// <summary>
        /// Decided here by the model or paper space name alone; in the host, IsLayout reports
        /// whether the block is tied to a layout.
        /// </summary>
        public bool IsLayout => SymbolUtilityServices.IsBlockModelSpaceName(Name) || SymbolUtilityServices.IsBlockPaperSpaceName(Name);

        public Point3d Origin
        {
            get => _origin;
            set { AssertWriteEnabled(); _origin = value; }
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.WriteIds(_entities);
            f.W(_origin);
            f.W(_comments);
            f.W(_explodable);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _entities = f.ReadIds();
            _origin = f.RP();
            _comments = f.RS();
            _explodable = f.RB();
        }
    }

    public sealed partial class LayerTable : SymbolTable
    {
        internal LayerTable() { }
    }

    /// <summary>A layer: color, linetype, on/off, frozen, locked, plottable.</summary>
    public sealed partial class LayerTableRecord : SymbolTableRecord
    {
        private Color _color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private bool _off, _frozen, _locked, _hidden;
        private bool _plottable = true;
        private string _description = "";
        private LineWeight _lineWeight = LineWeight.ByLineWeightDefault;
        private ObjectId _linetype;

        public LayerTableRecord() { }
        public bool IsLocked { get => _locked; set { AssertWriteEnabled(); _locked = value; } }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.WriteColor(_color);
            f.W(_off); f.W(_frozen); f.W(_locked); f.W(_hidden); f.W(_plottable);
            f.W(_description);
            f.W((int)_lineWeight);
            f.W(_linetype);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _color = f.ReadColor();
            _off = f.RB(); _frozen = f.RB(); _locked = f.RB(); _hidden = f.RB(); _plottable = f.RB();
            _description = f.RS();
            _lineWeight = (LineWeight)f.RI();
            _linetype = f.RId();
        }
    }

    public sealed partial class RegAppTable : SymbolTable
    {
        internal RegAppTable() { }
    }

    /// <summary>A registered application name (needed before XData of that name is set).</summary>
    public sealed partial class RegAppTableRecord : SymbolTableRecord
    {
        public RegAppTableRecord() { }
    }

    public sealed partial class TextStyleTable : SymbolTable
    {
        internal TextStyleTable() { }
    }

    public sealed partial class TextStyleTableRecord : SymbolTableRecord
    {
        private string _fileName = "txt";
        private double _textSize;
        private double _xScale = 1;

        public TextStyleTableRecord() { }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_fileName); f.W(_textSize); f.W(_xScale);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _fileName = f.RS(); _textSize = f.RD(); _xScale = f.RD();
        }
    }

    public sealed partial class LinetypeTable : SymbolTable
    {
        internal LinetypeTable() { }
    }

    public sealed partial class LinetypeTableRecord : SymbolTableRecord
    {
        public LinetypeTableRecord() { }
    }

    /// <summary>A view: where the display looks and how much it shows (not stored in the drawing here).</summary>
    public partial class ViewTableRecord : SymbolTableRecord
    {
        public ViewTableRecord() { }

        public Point2d CenterPoint { get; set; } = new Point2d(0, 0);
        public double Height { get; set; } = 297;
        public double Width { get; set; } = 420;
        public Point3d Target { get; set; } = Point3d.Origin;
        public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
        public double ViewTwist { get; set; }

        internal ViewTableRecord CopyView()
            => new ViewTableRecord { CenterPoint = CenterPoint, Height = Height, Width = Width, Target = Target, ViewDirection = ViewDirection, ViewTwist = ViewTwist };
    }
}
