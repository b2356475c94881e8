// Stand-in for the CAD host's .NET API (Curve, Line, Polyline, Circle, Arc, Leader), written for
// this project: only the members the project calls, with real geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>One straight or circular piece of a curve (arcs lie in a plane parallel to XY).</summary>
    internal partial struct CurvePiece
    {
        internal Point3d Start, End, Center;
        internal double Radius, StartAngle, Sweep;
        internal bool IsArc;

        internal static CurvePiece Straight(Point3d a, Point3d b) => new CurvePiece { Start = a, End = b };

        internal static CurvePiece Arc(Point3d center, double radius, double startAngle, double sweep)
        {
            var p = new CurvePiece { IsArc = true, Center = center, Radius = radius, StartAngle = startAngle, Sweep = sweep };
            p.Start = p.At(0);
            p.End = p.At(1);
            return p;
        }

        /// <summary>Bulge arc between two points: bulge = tan(sweep/4), positive counterclockwise.</summary>
        internal static CurvePiece FromBulge(Point3d a, Point3d b, double bulge)
        {
            if (Math.Abs(bulge) < 1e-12) return Straight(a, b);
            double sweep = 4 * Math.Atan(bulge);
            double chord = a.DistanceTo(b);
            double radius = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
            Point3d mid = a + (b - a) * 0.5;
            Vector3d left = new Vector3d(-(b.Y - a.Y), b.X - a.X, 0).GetNormal();
            Point3d center = mid + left * (radius * Math.Cos(sweep / 2) * Math.Sign(sweep));
            double startAngle = Math.Atan2(a.Y - center.Y, a.X - center.X);
            var p = Arc(center, radius, startAngle, sweep);
            p.Start = a;
            p.End = b;
            return p;
        }

        /// <summary>Point at fraction t (0..1) of the piece.</summary>
        internal Point3d At(double t)
        {
            if (!IsArc) return Start + (End - Start) * t;
            double a = StartAngle + Sweep * t;
            return new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), Center.Z);
        }

        internal IEnumerable<Point3d> ExtentPoints()
        {
            yield return Start;
            yield return End;
            if (!IsArc) yield break;
            for (int k = 0; k < 4; k++)
            {
                double a = k * Math.PI / 2;
                double rel = ((a - StartAngle) * Math.Sign(Sweep) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                if (rel <= Math.Abs(Sweep)) yield return new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), Center.Z);
            }
        }
    }

    /// <summary>A curve: parameters, lengths, points along it. Parameter i..i+1 runs along piece i unless a subclass says otherwise.</summary>
    public abstract partial class Curve : Entity
    {
        internal abstract List<CurvePiece> Pieces();

        internal override IEnumerable<Point3d> ExtentPoints() => Pieces().SelectMany(p => p.ExtentPoints());

        public virtual Point3d StartPoint
        {
            get { List<CurvePiece> p = Pieces(); return p.Count == 0 ? Point3d.Origin : p[0].Start; }
            set => throw new AcException(ErrorStatus.NotApplicable, "eNotApplicable");
        }

        public virtual Point3d EndPoint
        {
            get { List<CurvePiece> p = Pieces(); return p.Count == 0 ? Point3d.Origin : p[p.Count - 1].End; }
            set => throw new AcException(ErrorStatus.NotApplicable, "eNotApplicable");
        }

        public virtual bool Closed
        {
            get => StartPoint.IsEqualTo(EndPoint) && Pieces().Count > 0;
            set => throw new AcException(ErrorStatus.NotApplicable, "eNotApplicable");
        }
    }

    /// <summary>A straight line between two points; its parameter is the distance from the start.</summary>
    public partial class Line : Curve
    {
        private Point3d _start, _end;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _thickness;

        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        internal override List<CurvePiece> Pieces() => new List<CurvePiece> { CurvePiece.Straight(_start, _end) };

        public override Point3d StartPoint
        {
            get => _start;
            set { AssertWriteEnabled(); _start = value; }
        }

        public override Point3d EndPoint
        {
            get => _end;
            set { AssertWriteEnabled(); _end = value; }
        }

        public override bool Closed { get => false; set { } }

        public double Length => _start.DistanceTo(_end);

        internal override void Transform(Matrix3d m)
        {
            _start = _start.TransformBy(m);
            _end = _end.TransformBy(m);
            _normal = _normal.TransformBy(m).GetNormal();
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_start); f.W(_end); f.W(_normal); f.W(_thickness);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _start = f.RP(); _end = f.RP(); _normal = f.RV(); _thickness = f.RD();
        }
    }

    /// <summary>A lightweight polyline: 2D vertices with bulges and widths at an elevation.</summary>
    public partial class Polyline : Curve
    {
        private partial struct Vertex
        {
            internal Point2d Point;
            internal double Bulge, StartWidth, EndWidth;
        }

        private List<Vertex> _vertices = new List<Vertex>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _constantWidth;

        public Polyline() { }

        public int NumberOfVertices => _vertices.Count;

        private Point3d P3(int i) => new Point3d(_vertices[i].Point.X, _vertices[i].Point.Y, _elevation);

        internal override List<CurvePiece> Pieces()
        {
            var list = new List<CurvePiece>();
            int n = _vertices.Count;
            int segs = _closed ? n : n - 1;
            for (int i = 0; i < segs; i++)
                list.Add(CurvePiece.FromBulge(P3(i), P3((i + 1) % n), _vertices[i].Bulge));
            if (list.Count == 0 && n == 1) list.Add(CurvePiece.Straight(P3(0), P3(0)));
            return list;
        }

        public override bool Closed
        {
            get => _closed;
            set { AssertWriteEnabled(); _closed = value; }
        }

        public double Elevation { get => _elevation; set { AssertWriteEnabled(); _elevation = value; } }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            if (index < 0 || index > _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            _vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
        }

        public Point3d GetPoint3dAt(int index) { CheckIndex(index); return P3(index); }

        /// <summary>
        /// Only the vertex positions and the elevation change here. The bulges, the widths and the
        /// normal stay as they were. In AutoCAD, a 3D rotation changes a polyline's Normal, and arc
        /// segments keep their shape under a mirror.
        /// </summary>
        internal override void Transform(Matrix3d m)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                Point3d p = P3(i).TransformBy(m);
                Vertex v = _vertices[i];
                v.Point = new Point2d(p.X, p.Y);
                _vertices[i] = v;
            }
            if (_vertices.Count > 0) _elevation = P3(0).TransformBy(m).Z;
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_closed); f.W(_elevation); f.W(_normal); f.W(_constantWidth);
            f.W(_vertices.Count);
            foreach (Vertex v in _vertices) { f.W(v.Point); f.W(v.Bulge); f.W(v.StartWidth); f.W(v.EndWidth); }
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _closed = f.RB(); _elevation = f.RD(); _normal = f.RV(); _constantWidth = f.RD();
            int n = f.RI();
            _vertices = new List<Vertex>(n);
            for (int i = 0; i < n; i++) _vertices.Add(new Vertex { Point = f.RQ(), Bulge = f.RD(), StartWidth = f.RD(), EndWidth = f.RD() });
        }
    }
}
