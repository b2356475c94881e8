// Stand-in for the CAD host's .NET API (BlockReference, AttributeCollection), written for this
// project: only the members the project calls, doing plain real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>The attributes of a block reference (ids of AttributeReference objects it owns).</summary>
    public sealed partial class AttributeCollection : IEnumerable
    {
        private readonly BlockReference _owner;

        internal AttributeCollection(BlockReference owner) { _owner = owner; }

        /// <summary>Appends the attribute to the reference; it joins the reference's database.</summary>
        public ObjectId AppendAttribute(AttributeReference attributeToAdd) => _owner.AppendAttribute(attributeToAdd);

        public IEnumerator GetEnumerator() => _owner.AttributeIds.Where(id => !id.IsErased).ToList().GetEnumerator();
    }

    /// <summary>An insert of a block definition: position, rotation, scale, attributes.</summary>
    public partial class BlockReference : Entity
    {
        private Point3d _position;
        private ObjectId _btr;
        private double _rotation;
        private Scale3d _scale = new Scale3d(1);
        private Vector3d _normal = Vector3d.ZAxis;
        internal List<ObjectId> AttributeIds = new List<ObjectId>();
        private readonly List<AttributeReference> _pendingAttributes = new List<AttributeReference>();

        internal BlockReference() { }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            _btr = blockTableRecord;
        }

        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }

        /// <summary>Name of the block it inserts.</summary>
        public string Name => _btr.GetTarget() is BlockTableRecord r ? r.Name : "";

        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        /// <summary>Block coordinates to world: scale, then rotate, then move to the position (the block origin maps to the position).</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Point3d origin = _btr.GetTarget() is BlockTableRecord r ? r.Origin : Point3d.Origin;
                var scale = new Matrix3d(new double[] { _scale.X, 0, 0, 0, 0, _scale.Y, 0, 0, 0, 0, _scale.Z, 0, 0, 0, 0, 1 });
                return Matrix3d.Displacement(_position.GetAsVector())
                       * Matrix3d.Rotation(_rotation, Vector3d.ZAxis, Point3d.Origin)
                       * scale
                       * Matrix3d.Displacement(-origin.GetAsVector());
            }
        }

        internal ObjectId AppendAttribute(AttributeReference att)
        {
            AssertWriteEnabled();
            if (att == null) throw new AcException(ErrorStatus.NullObjectPointer, "eNullObjectPointer");
            if (Database == null)
            {
                _pendingAttributes.Add(att);
                return ObjectId.Null;
            }
            ObjectId id = Database.AddObject(att, ObjectId);
            AttributeIds.Add(id);
            return id;
        }

        internal override void AfterAppended()
        {
            foreach (AttributeReference att in _pendingAttributes) AttributeIds.Add(Database.AddObject(att, ObjectId));
            _pendingAttributes.Clear();
        }

        internal override IEnumerable<DBObject> OwnedObjects() => AttributeIds.Select(id => id.GetTarget()).Where(o => o != null);

        internal override IEnumerable<Point3d> ExtentPoints()
        {
            Matrix3d m = BlockTransform;
            var pts = new List<Point3d>();
            if (_btr.GetTarget() is BlockTableRecord r)
                foreach (ObjectId id in r.Entities())
                {
                    if (id.GetTarget() is AttributeDefinition) continue;
                    Extents3d? e = ((Entity)id.GetTarget()).Bounds;
                    if (e == null) continue;
                    Extents3d t = e.Value;
                    t.TransformBy(m);
                    pts.Add(t.MinPoint);
                    pts.Add(t.MaxPoint);
                }
            foreach (ObjectId id in AttributeIds)
            {
                if (id.IsErased || !(id.GetTarget() is AttributeReference a) || a.Invisible) continue;
                Extents3d? e = a.Bounds;
                if (e == null) continue;
                pts.Add(e.Value.MinPoint);
                pts.Add(e.Value.MaxPoint);
            }
            if (pts.Count == 0) pts.Add(_position);
            return pts;
        }

        /// <summary>Moves, rotates and scales the reference and its attributes.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Transform(transform);
            Transaction tr = Database?.TransactionManager.TopTransaction;
            foreach (ObjectId id in AttributeIds)
            {
                if (id.IsErased || !(id.GetTarget() is AttributeReference a)) continue;
                tr?.OpenForWrite(a);
                a.Transform(transform);
            }
        }

        /// <summary>
        /// The scale stays uniform and positive here: each factor is multiplied by the length of
        /// the transformed unit direction, and the normal is never changed. In AutoCAD, a mirroring
        /// transform gives the block reference a negative scale factor, and a 3D rotation changes
        /// its Normal.
        /// </summary>
        internal override void Transform(Matrix3d m)
        {
            Vector3d d = TransformPlacement(m, ref _position, ref _rotation);
            double f = d.Length;
            _scale = new Scale3d(_scale.X * f, _scale.Y * f, _scale.Z * f);
        }

        internal override void AfterClone(DBObject original)
        {
            AttributeIds = new List<ObjectId>();
            foreach (ObjectId id in ((BlockReference)original).AttributeIds)
                if (!id.IsErased && id.GetTarget() is AttributeReference a) _pendingAttributes.Add((AttributeReference)a.Clone());
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_position); f.W(_btr); f.W(_rotation); f.W(_scale); f.W(_normal);
            f.WriteIds(AttributeIds);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _position = f.RP(); _btr = f.RId(); _rotation = f.RD(); _scale = f.RC(); _normal = f.RV();
            AttributeIds = f.ReadIds();
        }
    }
}
