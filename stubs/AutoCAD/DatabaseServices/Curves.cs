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

        internal double Length => IsArc ? Math.Abs(Sweep) * Radius : Start.DistanceTo(End);

        /// <summary>Point at fraction t (0..1) of the piece.</summary>
        internal Point3d At(double t)
        {
            if (!IsArc) return Start + (End - Start) * t;
            double a = StartAngle + Sweep * t;
            return new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), Center.Z);
        }

        /// <summary>Fraction (0..1) of the closest point of the piece.</summary>
        internal double Closest(Point3d p)
        {
            if (!IsArc)
            {
                Vector3d d = End - Start;
                double l2 = d.LengthSqrd;
                return l2 == 0 ? 0 : Math.Max(0, Math.Min(1, (p - Start).DotProduct(d) / l2));
            }
            double ang = Math.Atan2(p.Y - Center.Y, p.X - Center.X);
            double rel = (ang - StartAngle) * Math.Sign(Sweep);
            double full = Math.Abs(Sweep);
            rel = ((rel % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI);
            if (rel <= full) return full == 0 ? 0 : rel / full;
            return p.DistanceTo(Start) <= p.DistanceTo(End) ? 0 : 1;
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

        /// <summary>Parameter value at the start of piece i plus fraction t (default: i + t).</summary>
        internal virtual double ParamOf(int piece, double t) => piece + t;

        internal virtual void PieceOf(double param, out int piece, out double t)
        {
            int n = Pieces().Count;
            piece = Math.Max(0, Math.Min(n - 1, (int)Math.Floor(param)));
            t = param - piece;
        }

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

        public virtual double StartParam => ParamOf(0, 0);

        public virtual double EndParam => Pieces().Count == 0 ? 0 : ParamOf(Pieces().Count - 1, 1);

        public virtual bool Closed
        {
            get => StartPoint.IsEqualTo(EndPoint) && Pieces().Count > 0;
            set => throw new AcException(ErrorStatus.NotApplicable, "eNotApplicable");
        }

        public virtual double Area => 0;

        public Point3d GetPointAtParameter(double value)
        {
            List<CurvePiece> pcs = Pieces();
            if (pcs.Count == 0) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            PieceOf(value, out int i, out double t);
            return pcs[i].At(t);
        }

        public double GetParameterAtPoint(Point3d point)
        {
            FindClosest(point, out int i, out double t, out Point3d p);
            if (p.DistanceTo(point) > 1e-6 * Math.Max(1, Math.Abs(point.X) + Math.Abs(point.Y)))
                throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            return ParamOf(i, t);
        }

        public double GetDistanceAtParameter(double value)
        {
            List<CurvePiece> pcs = Pieces();
            PieceOf(value, out int i, out double t);
            double d = 0;
            for (int k = 0; k < i; k++) d += pcs[k].Length;
            return d + pcs[i].Length * t;
        }

        public double GetParameterAtDistance(double dist)
        {
            List<CurvePiece> pcs = Pieces();
            double rest = dist;
            for (int k = 0; k < pcs.Count; k++)
            {
                double l = pcs[k].Length;
                if (rest <= l || k == pcs.Count - 1)
                {
                    if (rest > l + 1e-9) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
                    return ParamOf(k, l == 0 ? 0 : rest / l);
                }
                rest -= l;
            }
            throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
        }

        public Point3d GetPointAtDist(double value)
        {
            if (value < -1e-9) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            return GetPointAtParameter(GetParameterAtDistance(Math.Max(0, value)));
        }

        public double GetDistAtPoint(Point3d point) => GetDistanceAtParameter(GetParameterAtPoint(point));

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            FindClosest(givenPoint, out _, out _, out Point3d p);
            return p;
        }

        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend) => GetClosestPointTo(givenPoint, extend);

        private void FindClosest(Point3d point, out int piece, out double t, out Point3d best)
        {
            List<CurvePiece> pcs = Pieces();
            if (pcs.Count == 0) throw new AcException(ErrorStatus.InvalidInput, "eInvalidInput");
            piece = 0; t = 0; best = pcs[0].Start;
            double bestD = double.MaxValue;
            for (int k = 0; k < pcs.Count; k++)
            {
                double f = pcs[k].Closest(point);
                Point3d q = pcs[k].At(f);
                double d = q.DistanceTo(point);
                if (d < bestD) { bestD = d; piece = k; t = f; best = q; }
            }
        }

        public Vector3d GetFirstDerivative(double value)
        {
            List<CurvePiece> pcs = Pieces();
            PieceOf(value, out int i, out double t);
            CurvePiece p = pcs[i];
            if (!p.IsArc) return p.End - p.Start;
            double a = p.StartAngle + p.Sweep * t;
            return new Vector3d(-Math.Sin(a), Math.Cos(a), 0) * (p.Radius * Math.Sign(p.Sweep));
        }

        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));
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

        internal override double ParamOf(int piece, double t) => t * _start.DistanceTo(_end);

        internal override void PieceOf(double param, out int piece, out double t)
        {
            double l = _start.DistanceTo(_end);
            piece = 0;
            t = l == 0 ? 0 : param / l;
        }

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

        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }

        public double Thickness { get => _thickness; set { AssertWriteEnabled(); _thickness = value; } }

        public double Length => _start.DistanceTo(_end);

        public Vector3d Delta => _end - _start;

        /// <summary>Angle of the line in the XY plane, 0..2π.</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(_end.Y - _start.Y, _end.X - _start.X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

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

    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4,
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

        public Polyline(int vertices) { }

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

        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }

        public double ConstantWidth
        {
            get => _constantWidth;
            set
            {
                AssertWriteEnabled();
                _constantWidth = value;
                for (int i = 0; i < _vertices.Count; i++)
                {
                    Vertex v = _vertices[i];
                    v.StartWidth = value;
                    v.EndWidth = value;
                    _vertices[i] = v;
                }
            }
        }

        public double Length => Pieces().Sum(p => p.Length);

        public bool IsOnlyLines => _vertices.All(v => Math.Abs(v.Bulge) < 1e-12);

        /// <summary>Area enclosed (shoelace over the vertices plus the bulge segments).</summary>
        public override double Area
        {
            get
            {
                int n = _vertices.Count;
                if (n < 2) return 0;
                double a = 0;
                for (int i = 0; i < n; i++)
                {
                    Point2d p = _vertices[i].Point, q = _vertices[(i + 1) % n].Point;
                    a += p.X * q.Y - q.X * p.Y;
                }
                a /= 2;
                int segs = _closed ? n : n - 1;
                for (int i = 0; i < segs; i++)
                {
                    double b = _vertices[i].Bulge;
                    if (Math.Abs(b) < 1e-12) continue;
                    double sweep = 4 * Math.Atan(b);
                    double chord = _vertices[i].Point.GetDistanceTo(_vertices[(i + 1) % n].Point);
                    double r = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
                    double seg = r * r / 2 * (Math.Abs(sweep) - Math.Sin(Math.Abs(sweep)));
                    a += Math.Sign(sweep) * seg;
                }
                return Math.Abs(a);
            }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            if (index < 0 || index > _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            _vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void RemoveVertexAt(int index)
        {
            AssertWriteEnabled();
            CheckIndex(index);
            _vertices.RemoveAt(index);
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
        }

        public Point2d GetPoint2dAt(int index) { CheckIndex(index); return _vertices[index].Point; }

        public Point3d GetPoint3dAt(int index) { CheckIndex(index); return P3(index); }

        public void SetPointAt(int index, Point2d point)
        {
            AssertWriteEnabled();
            CheckIndex(index);
            Vertex v = _vertices[index];
            v.Point = point;
            _vertices[index] = v;
        }

        public double GetBulgeAt(int index) { CheckIndex(index); return _vertices[index].Bulge; }

        public void SetBulgeAt(int index, double bulge)
        {
            AssertWriteEnabled();
            CheckIndex(index);
            Vertex v = _vertices[index];
            v.Bulge = bulge;
            _vertices[index] = v;
        }

        public double GetStartWidthAt(int index) { CheckIndex(index); return _vertices[index].StartWidth; }

        public double GetEndWidthAt(int index) { CheckIndex(index); return _vertices[index].EndWidth; }

        public SegmentType GetSegmentType(int index)
        {
            CheckIndex(index);
            int n = _vertices.Count;
            if (n == 1) return SegmentType.Point;
            if (!_closed && index == n - 1) return SegmentType.Empty;
            if (_vertices[index].Point.IsEqualTo(_vertices[(index + 1) % n].Point)) return SegmentType.Coincident;
            return Math.Abs(_vertices[index].Bulge) < 1e-12 ? SegmentType.Line : SegmentType.Arc;
        }

        public LineSegment3d GetLineSegmentAt(int index)
        {
            CheckIndex(index);
            int n = _vertices.Count;
            if (!_closed && index == n - 1) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            return new LineSegment3d(P3(index), P3((index + 1) % n));
        }

        public LineSegment2d GetLineSegment2dAt(int index)
        {
            LineSegment3d s = GetLineSegmentAt(index);
            return new LineSegment2d(new Point2d(s.StartPoint.X, s.StartPoint.Y), new Point2d(s.EndPoint.X, s.EndPoint.Y));
        }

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

    /// <summary>A circle; its parameter is the angle from the X axis.</summary>
    public partial class Circle : Curve
    {
        private Point3d _center;
        private double _radius;
        private Vector3d _normal = Vector3d.ZAxis;

        public Circle() { }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _center = center;
            _normal = normal;
            _radius = radius;
        }

        internal override List<CurvePiece> Pieces() => new List<CurvePiece> { CurvePiece.Arc(_center, _radius, 0, 2 * Math.PI) };

        internal override double ParamOf(int piece, double t) => t * 2 * Math.PI;

        internal override void PieceOf(double param, out int piece, out double t) { piece = 0; t = param / (2 * Math.PI); }

        public Point3d Center { get => _center; set { AssertWriteEnabled(); _center = value; } }
        public double Radius { get => _radius; set { AssertWriteEnabled(); _radius = value; } }
        public double Diameter { get => 2 * _radius; set { AssertWriteEnabled(); _radius = value / 2; } }
        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }
        public double Circumference => 2 * Math.PI * _radius;
        public override double Area => Math.PI * _radius * _radius;
        public override bool Closed { get => true; set { } }

        internal override void Transform(Matrix3d m)
        {
            Point3d edge = (_center + new Vector3d(_radius, 0, 0)).TransformBy(m);
            _center = _center.TransformBy(m);
            _radius = _center.DistanceTo(edge);
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_center); f.W(_radius); f.W(_normal);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _center = f.RP(); _radius = f.RD(); _normal = f.RV();
        }
    }

    /// <summary>A counterclockwise arc from StartAngle to EndAngle; its parameter is the angle.</summary>
    public partial class Arc : Curve
    {
        private Point3d _center;
        private double _radius, _startAngle, _endAngle;
        private Vector3d _normal = Vector3d.ZAxis;

        public Arc() { }

        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            _center = center;
            _radius = radius;
            _startAngle = startAngle;
            _endAngle = endAngle;
        }

        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle) : this(center, radius, startAngle, endAngle)
        {
            _normal = normal;
        }

        private double Sweep
        {
            get
            {
                double s = _endAngle - _startAngle;
                while (s <= 0) s += 2 * Math.PI;
                while (s > 2 * Math.PI) s -= 2 * Math.PI;
                return s;
            }
        }

        internal override List<CurvePiece> Pieces() => new List<CurvePiece> { CurvePiece.Arc(_center, _radius, _startAngle, Sweep) };

        internal override double ParamOf(int piece, double t) => _startAngle + t * Sweep;

        internal override void PieceOf(double param, out int piece, out double t) { piece = 0; t = (param - _startAngle) / Sweep; }

        public Point3d Center { get => _center; set { AssertWriteEnabled(); _center = value; } }
        public double Radius { get => _radius; set { AssertWriteEnabled(); _radius = value; } }
        public double StartAngle { get => _startAngle; set { AssertWriteEnabled(); _startAngle = value; } }
        public double EndAngle { get => _endAngle; set { AssertWriteEnabled(); _endAngle = value; } }
        public Vector3d Normal { get => _normal; set { AssertWriteEnabled(); _normal = value; } }
        public double TotalAngle => Sweep;
        public double Length => Sweep * _radius;

        internal override void Transform(Matrix3d m)
        {
            Point3d s = StartPoint.TransformBy(m), e = EndPoint.TransformBy(m);
            _center = _center.TransformBy(m);
            _radius = _center.DistanceTo(s);
            _startAngle = Math.Atan2(s.Y - _center.Y, s.X - _center.X);
            _endAngle = Math.Atan2(e.Y - _center.Y, e.X - _center.X);
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_center); f.W(_radius); f.W(_startAngle); f.W(_endAngle); f.W(_normal);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            _center = f.RP(); _radius = f.RD(); _startAngle = f.RD(); _endAngle = f.RD(); _normal = f.RV();
        }
    }

    /// <summary>A leader: a polyline of vertices with an arrowhead, optionally tied to an annotation.</summary>
    public partial class Leader : Curve
    {
        private List<Point3d> _vertices = new List<Point3d>();
        private bool _hasArrowHead = true;
        private ObjectId _annotation;

        public Leader() { }

        internal override List<CurvePiece> Pieces()
        {
            var list = new List<CurvePiece>();
            for (int i = 0; i + 1 < _vertices.Count; i++) list.Add(CurvePiece.Straight(_vertices[i], _vertices[i + 1]));
            return list;
        }

        public int NumVertices => _vertices.Count;

        public bool AppendVertex(Point3d vertex)
        {
            AssertWriteEnabled();
            _vertices.Add(vertex);
            return true;
        }

        public Point3d VertexAt(int index)
        {
            if (index < 0 || index >= _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            return _vertices[index];
        }

        public bool SetVertexAt(int index, Point3d point)
        {
            AssertWriteEnabled();
            if (index < 0 || index >= _vertices.Count) throw new AcException(ErrorStatus.InvalidIndex, "eInvalidIndex");
            _vertices[index] = point;
            return true;
        }

        public void RemoveLastVertex()
        {
            AssertWriteEnabled();
            if (_vertices.Count > 0) _vertices.RemoveAt(_vertices.Count - 1);
        }

        public bool HasArrowHead { get => _hasArrowHead; set { AssertWriteEnabled(); _hasArrowHead = value; } }

        public ObjectId Annotation { get => _annotation; set { AssertWriteEnabled(); _annotation = value; } }

        public void EvaluateLeader() { }

        internal override void Transform(Matrix3d m)
        {
            for (int i = 0; i < _vertices.Count; i++) _vertices[i] = _vertices[i].TransformBy(m);
        }

        internal override void SaveFields(DwgFiler f)
        {
            base.SaveFields(f);
            f.W(_vertices.Count);
            foreach (Point3d p in _vertices) f.W(p);
            f.W(_hasArrowHead);
            f.W(_annotation);
        }

        internal override void LoadFields(DwgFiler f)
        {
            base.LoadFields(f);
            int n = f.RI();
            _vertices = new List<Point3d>(n);
            for (int i = 0; i < n; i++) _vertices.Add(f.RP());
            _hasArrowHead = f.RB();
            _annotation = f.RId();
        }
    }

    /// <summary>A point entity.</summary>
    public partial class DBPoint : Entity
    {
        private Point3d _position;

        public DBPoint() { }

        public DBPoint(Point3d position) { _position = position; }

        public Point3d Position { get => _position; set { AssertWriteEnabled(); _position = value; } }

        internal override IEnumerable<Point3d> ExtentPoints() { yield return _position; }

        internal override void Transform(Matrix3d m) => _position = _position.TransformBy(m);

        internal override void SaveFields(DwgFiler f) { base.SaveFields(f); f.W(_position); }

        internal override void LoadFields(DwgFiler f) { base.LoadFields(f); _position = f.RP(); }
    }
}
