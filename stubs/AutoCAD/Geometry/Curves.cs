// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Geometry curves), written for this
// project: only the members the project calls, with real math.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract partial class Entity3d : Autodesk.AutoCAD.Runtime.DisposableWrapper
    {
        public abstract void TransformBy(Matrix3d m);
    }

    public abstract partial class Curve3d : Entity3d
    {
    }

    public partial class PointOnCurve3d
    {
        internal PointOnCurve3d(Point3d point, double parameter) { Point = point; Parameter = parameter; }
        public Point3d Point { get; }
        public double Parameter { get; }
    }

    /// <summary>A straight curve through two points; parameter 0 at the first point, 1 at the second.</summary>
    public abstract partial class LinearEntity3d : Curve3d
    {
        protected Point3d P0;
        protected Point3d P1;

        protected LinearEntity3d(Point3d p0, Point3d p1) { P0 = p0; P1 = p1; }

        /// <summary>Unit direction.</summary>
        public Vector3d Direction => (P1 - P0).GetNormal();

        public Point3d PointOnLine => P0;

        internal virtual bool Bounded0 => false;
        internal virtual bool Bounded1 => false;

        internal double Clamp(double t)
        {
            if (Bounded0 && t < 0) t = 0;
            if (Bounded1 && t > 1) t = 1;
            return t;
        }

        internal double RawParameter(Point3d p)
        {
            Vector3d d = P1 - P0;
            double l2 = d.LengthSqrd;
            return l2 == 0 ? 0 : (p - P0).DotProduct(d) / l2;
        }

        public Point3d EvaluatePoint(double param) => P0 + (P1 - P0) * param;

        public double GetParameterOf(Point3d point) => RawParameter(point);

        public PointOnCurve3d GetClosestPointTo(Point3d point)
        {
            double t = Clamp(RawParameter(point));
            return new PointOnCurve3d(EvaluatePoint(t), t);
        }

        public Point3d GetClosestPointTo(Point3d point, bool extend) => GetClosestPointTo(point).Point;

        public double GetDistanceTo(Point3d point) => GetClosestPointTo(point).Point.DistanceTo(point);

        public bool IsOn(Point3d point) => IsOn(point, Tolerance.Global);

        public bool IsOn(Point3d point, Tolerance tolerance) => GetDistanceTo(point) <= tolerance.EqualPoint;

        public bool IsParallelTo(LinearEntity3d line) => IsParallelTo(line, Tolerance.Global);

        public bool IsParallelTo(LinearEntity3d line, Tolerance tolerance) => Direction.IsParallelTo(line.Direction, tolerance);

        public bool IsPerpendicularTo(LinearEntity3d line) => Direction.IsPerpendicularTo(line.Direction);

        public bool IsColinearTo(LinearEntity3d line) => IsColinearTo(line, Tolerance.Global);

        public bool IsColinearTo(LinearEntity3d line, Tolerance tolerance)
        {
            var thisLine = new Line3d(P0, P1);
            return IsParallelTo(line, tolerance) && thisLine.IsOn(line.P0, tolerance) && thisLine.IsOn(line.P1, tolerance);
        }

        /// <summary>The intersection point within both curves, or null when they do not meet.</summary>
        public Point3d[] IntersectWith(LinearEntity3d line) => IntersectWith(line, Tolerance.Global);

        public Point3d[] IntersectWith(LinearEntity3d line, Tolerance tolerance)
        {
            Vector3d d1 = P1 - P0, d2 = line.P1 - line.P0, r = P0 - line.P0;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), b = d1.DotProduct(d2), c = d1.DotProduct(r), f = d2.DotProduct(r);
            double denom = a * e - b * b;
            if (a == 0 || e == 0 || Math.Abs(denom) <= 1e-12 * a * e) return null;
            double s = (b * f - c * e) / denom;
            double t = (a * f - b * c) / denom;
            Point3d p = EvaluatePoint(s), q = line.EvaluatePoint(t);
            if (p.DistanceTo(q) > tolerance.EqualPoint) return null;
            double tol0 = tolerance.EqualPoint / Math.Sqrt(a), tol1 = tolerance.EqualPoint / Math.Sqrt(e);
            if ((Bounded0 && s < -tol0) || (Bounded1 && s > 1 + tol0)) return null;
            if ((line.Bounded0 && t < -tol1) || (line.Bounded1 && t > 1 + tol1)) return null;
            return new[] { p };
        }

        public override void TransformBy(Matrix3d m)
        {
            P0 = P0.TransformBy(m);
            P1 = P1.TransformBy(m);
        }
    }

    /// <summary>An infinite line.</summary>
    public partial class Line3d : LinearEntity3d
    {
        public Line3d() : base(Point3d.Origin, new Point3d(1, 0, 0)) { }
        public Line3d(Point3d point1, Point3d point2) : base(point1, point2) { }
        public Line3d(Point3d point, Vector3d vector) : base(point, point + vector) { }
    }

    /// <summary>A bounded straight segment.</summary>
    public partial class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d() : base(Point3d.Origin, new Point3d(1, 0, 0)) { }
        public LineSegment3d(Point3d point1, Point3d point2) : base(point1, point2) { }
        public LineSegment3d(Point3d point, Vector3d vector) : base(point, point + vector) { }

        internal override bool Bounded0 => true;
        internal override bool Bounded1 => true;

        public Point3d StartPoint => P0;
        public Point3d EndPoint => P1;
        public Point3d MidPoint => P0 + (P1 - P0) * 0.5;
        public double Length => P0.DistanceTo(P1);

        public void Set(Point3d point1, Point3d point2) { P0 = point1; P1 = point2; }

        public Extents3d BoundBlock
        {
            get
            {
                var e = new Extents3d(P0, P0);
                e.AddPoint(P1);
                return e;
            }
        }

        public bool IsEqualTo(LineSegment3d other) => IsEqualTo(other, Tolerance.Global);

        public bool IsEqualTo(LineSegment3d other, Tolerance tolerance)
            => other != null && P0.IsEqualTo(other.P0, tolerance) && P1.IsEqualTo(other.P1, tolerance);

        public override string ToString() => "(" + P0 + "," + P1 + ")";
    }

    /// <summary>A bounded straight segment in the plane.</summary>
    public partial class LineSegment2d : Autodesk.AutoCAD.Runtime.DisposableWrapper
    {
        public LineSegment2d(Point2d point1, Point2d point2) { StartPoint = point1; EndPoint = point2; }

        public Point2d StartPoint { get; private set; }
        public Point2d EndPoint { get; private set; }
        public Point2d MidPoint => new Point2d((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);
        public double Length => StartPoint.GetDistanceTo(EndPoint);
        public Vector2d Direction => (EndPoint - StartPoint).GetNormal();

        public double GetDistanceTo(Point2d p)
        {
            Vector2d d = EndPoint - StartPoint;
            double l2 = d.X * d.X + d.Y * d.Y;
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, (p - StartPoint).DotProduct(d) / l2));
            return (StartPoint + d * t).GetDistanceTo(p);
        }

        public bool IsOn(Point2d p) => GetDistanceTo(p) <= Tolerance.Global.EqualPoint;

        public Point2d[] IntersectWith(LineSegment2d other)
        {
            var a = new LineSegment3d(StartPoint.Convert3d(), EndPoint.Convert3d());
            var b = new LineSegment3d(other.StartPoint.Convert3d(), other.EndPoint.Convert3d());
            Point3d[] r = a.IntersectWith(b);
            return r == null ? null : new[] { new Point2d(r[0].X, r[0].Y) };
        }
    }

    /// <summary>A circular arc (or circle) in a plane.</summary>
    public partial class CircularArc3d : Curve3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, double radius)
            : this(center, normal, normal.GetPerpendicularVector(), radius, 0, 2 * Math.PI) { }

        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Normal = normal.GetNormal();
            ReferenceVector = referenceVector.GetNormal();
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; private set; }
        public Vector3d Normal { get; private set; }
        public Vector3d ReferenceVector { get; private set; }
        public double Radius { get; private set; }
        public double StartAngle { get; }
        public double EndAngle { get; }

        public Point3d EvaluatePoint(double angle)
        {
            Vector3d y = Normal.CrossProduct(ReferenceVector);
            return Center + ReferenceVector * (Radius * Math.Cos(angle)) + y * (Radius * Math.Sin(angle));
        }

        public Point3d StartPoint => EvaluatePoint(StartAngle);
        public Point3d EndPoint => EvaluatePoint(EndAngle);

        public override void TransformBy(Matrix3d m)
        {
            Point3d c = Center.TransformBy(m);
            Vector3d r = ReferenceVector.TransformBy(m);
            Radius *= r.Length;
            Center = c;
            ReferenceVector = r.GetNormal();
            Normal = Normal.TransformBy(m).GetNormal();
        }
    }
}
