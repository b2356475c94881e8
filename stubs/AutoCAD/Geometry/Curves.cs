// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Geometry curves), written for this
// project: only the members the project calls, with real math.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract partial class Entity3d : Autodesk.AutoCAD.Runtime.DisposableWrapper
    {
    }

    public abstract partial class Curve3d : Entity3d
    {
    }

    /// <summary>A straight curve through two points; parameter 0 at the first point, 1 at the second.</summary>
    public abstract partial class LinearEntity3d : Curve3d
    {
        protected Point3d P0;
        protected Point3d P1;

        protected LinearEntity3d(Point3d p0, Point3d p1) { P0 = p0; P1 = p1; }
    }

    /// <summary>A bounded straight segment.</summary>
    public partial class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d point1, Point3d point2) : base(point1, point2) { }

        public Point3d StartPoint => P0;
        public Point3d EndPoint => P1;
        public double Length => P0.DistanceTo(P1);

        public override string ToString() => "(" + P0 + "," + P1 + ")";
    }
}
