// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Geometry), written for this project:
// only the members the project calls, with real math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>Equality tolerances for points (EqualPoint) and vectors (EqualVector).</summary>
    public partial struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }
        public double EqualPoint { get; }

        public static Tolerance Global { get; set; } = new Tolerance(1e-12, 1e-10);

        public override string ToString() => "(" + Fmt.D(EqualVector) + "," + Fmt.D(EqualPoint) + ")";
    }

    internal static partial class Fmt
    {
        internal static string D(double v) => v.ToString("G15", CultureInfo.InvariantCulture);
    }

    public partial struct Point2d : IFormattable
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public Point2d(double[] xy) : this(xy[0], xy[1]) { }

        public double X { get; }
        public double Y { get; }

        public static Point2d Origin => new Point2d(0, 0);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : throw new IndexOutOfRangeException();

        public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));

        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);

        public Vector2d GetAsVector() => new Vector2d(X, Y);

        public Point3d Convert3d() => new Point3d(X, Y, 0);

        public Point3d Convert3d(Plane plane) => plane.PointOnPlane + plane.XAxis * X + plane.YAxis * Y;

        public double[] ToArray() => new[] { X, Y };

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point2d p, Tolerance tol) => GetDistanceTo(p) <= tol.EqualPoint;

        public Point2d Add(Vector2d v) => this + v;

        public Point2d Subtract(Vector2d v) => this - v;

        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator *(Point2d p, double s) => new Point2d(p.X * s, p.Y * s);
        public static Point2d operator *(double s, Point2d p) => new Point2d(p.X * s, p.Y * s);
        public static Point2d operator /(Point2d p, double s) => new Point2d(p.X / s, p.Y / s);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);

        public override bool Equals(object obj) => obj is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + ")";
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider)
            => "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + ")";
    }

    public partial struct Vector2d : IFormattable
    {
        public Vector2d(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y);

        /// <summary>Angle from the X axis, 0..2π.</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                return a < 0 ? a + 2 * Math.PI : a;
            }
        }

        public Vector2d GetNormal() => Length == 0 ? this : this / Length;

        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;

        public double GetAngleTo(Vector2d v)
        {
            double d = Length * v.Length;
            if (d == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / d)));
        }

        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;

        public bool IsEqualTo(Vector2d v) => IsEqualTo(v, Tolerance.Global);

        public bool IsEqualTo(Vector2d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;

        public Vector3d Convert3d() => new Vector3d(X, Y, 0);

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.X * s, a.Y * s);
        public static Vector2d operator *(double s, Vector2d a) => new Vector2d(a.X * s, a.Y * s);
        public static Vector2d operator /(Vector2d a, double s) => new Vector2d(a.X / s, a.Y / s);
        public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector2d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + ")";
        public string ToString(string format, IFormatProvider provider)
            => "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + ")";
    }

    public partial struct Point3d : IFormattable
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public Point3d(Plane plane, Point2d p) : this() { this = p.Convert3d(plane); }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();

        public double DistanceTo(Point3d p) => (p - this).Length;

        public Vector3d GetVectorTo(Point3d p) => p - this;

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public Point2d Convert2d(Plane plane)
        {
            Vector3d v = this - plane.PointOnPlane;
            return new Point2d(v.DotProduct(plane.XAxis), v.DotProduct(plane.YAxis));
        }

        public double[] ToArray() => new[] { X, Y, Z };

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public Point3d Add(Vector3d v) => this + v;

        public Point3d Subtract(Vector3d v) => this - v;

        public Point3d MultiplyBy(double s) => this * s;

        public Point3d DivideBy(double s) => this / s;

        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => TransformBy(Matrix3d.Rotation(angle, axis, center));

        public Point3d ScaleBy(double factor, Point3d center) => center + (this - center) * factor;

        public Point3d OrthoProject(Plane plane) => plane.ClosestPointTo(this);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(Matrix3d m, Point3d p) => m.Apply(p);
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider)
            => "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + "," + Z.ToString(format, provider) + ")";
    }

    public partial struct Vector3d : IFormattable
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double LengthSqrd => X * X + Y * Y + Z * Z;

        public Vector3d GetNormal() => Length == 0 ? this : this / Length;

        public Vector3d GetNormal(Tolerance tol) => GetNormal();

        public Vector3d Negate() => -this;

        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public double GetAngleTo(Vector3d v)
        {
            double d = Length * v.Length;
            if (d == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / d)));
        }

        /// <summary>Angle to v measured counterclockwise about the reference axis, 0..2π.</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            double a = GetAngleTo(v);
            if (CrossProduct(v).DotProduct(referenceVector) < 0) a = 2 * Math.PI - a;
            return a;
        }

        /// <summary>A vector perpendicular to this one (arbitrary axis rule).</summary>
        public Vector3d GetPerpendicularVector()
        {
            Vector3d n = GetNormal();
            Vector3d a = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? YAxis.CrossProduct(n) : ZAxis.CrossProduct(n);
            return a.GetNormal();
        }

        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;

        public bool IsZeroLength(Tolerance tol) => Length <= tol.EqualVector;

        public bool IsParallelTo(Vector3d v) => IsParallelTo(v, Tolerance.Global);

        public bool IsParallelTo(Vector3d v, Tolerance tol) => GetNormal().CrossProduct(v.GetNormal()).Length <= tol.EqualVector;

        public bool IsPerpendicularTo(Vector3d v) => Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= Tolerance.Global.EqualVector;

        public bool IsCodirectionalTo(Vector3d v) => IsParallelTo(v) && DotProduct(v) > 0;

        public bool IsEqualTo(Vector3d v) => IsEqualTo(v, Tolerance.Global);

        public bool IsEqualTo(Vector3d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;

        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);

        public Vector3d RotateBy(double angle, Vector3d axis) => TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));

        public Vector3d MultiplyBy(double s) => this * s;

        public Vector3d DivideBy(double s) => this / s;

        public Vector2d Convert2d(Plane plane) => new Vector2d(DotProduct(plane.XAxis), DotProduct(plane.YAxis));

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(Matrix3d m, Vector3d v) => m.Apply(v);
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
        public string ToString(string format, IFormatProvider provider)
            => "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + "," + Z.ToString(format, provider) + ")";
    }

    public partial struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Scale3d Identity => new Scale3d(1, 1, 1);

        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public bool IsEqualTo(Scale3d s) => Math.Abs(X - s.X) <= Tolerance.Global.EqualPoint && Math.Abs(Y - s.Y) <= Tolerance.Global.EqualPoint && Math.Abs(Z - s.Z) <= Tolerance.Global.EqualPoint;

        public static Scale3d operator *(Scale3d s, double f) => new Scale3d(s.X * f, s.Y * f, s.Z * f);
        public static bool operator ==(Scale3d a, Scale3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Scale3d a, Scale3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Scale3d s && s == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => "(" + Fmt.D(X) + "," + Fmt.D(Y) + "," + Fmt.D(Z) + ")";
    }

    /// <summary>A 4x4 affine transformation matrix (row-major, points as columns).</summary>
    public partial struct Matrix3d
    {
        private readonly double[] _m;

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("16 values expected", nameof(data));
            _m = (double[])data.Clone();
        }

        private double[] M => _m ?? IdentityData();

        private static double[] IdentityData() => new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix3d Identity => new Matrix3d(IdentityData());

        public double this[int row, int column] => M[row * 4 + column];

        public double[] ToArray() => (double[])M.Clone();

        public Vector3d Translation => new Vector3d(M[3], M[7], M[11]);

        public CoordinateSystem3d CoordinateSystem3d
            => new CoordinateSystem3d(new Point3d(M[3], M[7], M[11]), new Vector3d(M[0], M[4], M[8]), new Vector3d(M[1], M[5], M[9]));

        internal Point3d Apply(Point3d p)
        {
            double[] m = M;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3],
                               m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7],
                               m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }

        internal Vector3d Apply(Vector3d v)
        {
            double[] m = M;
            return new Vector3d(m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.M, y = b.M, r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += x[i * 4 + k] * y[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r);
        }

        public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;

        public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;

        public static Matrix3d Displacement(Vector3d v)
            => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double factor, Point3d center)
        {
            double t = 1 - factor;
            return new Matrix3d(new double[] { factor, 0, 0, center.X * t, 0, factor, 0, center.Y * t, 0, 0, factor, center.Z * t, 0, 0, 0, 1 });
        }

        /// <summary>Rotation by angle (radians, counterclockwise) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new double[]
            {
                t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0,
                0, 0, 0, 1
            };
            var rot = new Matrix3d(r);
            return Displacement(center.GetAsVector()) * rot * Displacement(-center.GetAsVector());
        }

        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = line.Direction.GetNormal();
            Vector3d n = d.GetPerpendicularVector();
            if (!d.IsPerpendicularTo(Vector3d.ZAxis)) n = d.CrossProduct(Vector3d.ZAxis).GetNormal();
            else n = d.CrossProduct(Vector3d.ZAxis).GetNormal();
            return Mirroring(new Plane(line.PointOnLine, n));
        }

        public static Matrix3d Mirroring(Plane plane)
        {
            Vector3d n = plane.Normal.GetNormal();
            double a = n.X, b = n.Y, c = n.Z;
            double d = -n.DotProduct(plane.PointOnPlane.GetAsVector());
            return new Matrix3d(new double[]
            {
                1 - 2 * a * a, -2 * a * b, -2 * a * c, -2 * a * d,
                -2 * a * b, 1 - 2 * b * b, -2 * b * c, -2 * b * d,
                -2 * a * c, -2 * b * c, 1 - 2 * c * c, -2 * c * d,
                0, 0, 0, 1
            });
        }

        /// <summary>Maps WCS to the coordinate system given by origin and axes.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
                                                     Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            Matrix3d from = FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis);
            Matrix3d to = FromAxes(toOrigin, toXAxis, toYAxis, toZAxis);
            return to * from.Inverse();
        }

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
            => new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        /// <summary>Maps a plane's own coordinates (normal as Z, arbitrary axis rule) to world.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));

        public static Matrix3d PlaneToWorld(Plane plane)
            => FromAxes(plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal.GetNormal());

        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();

        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        public Matrix3d Inverse()
        {
            double[] a = (double[])M.Clone();
            double[] inv = IdentityData();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300) throw new InvalidOperationException("Singular matrix");
                if (pivot != col)
                    for (int k = 0; k < 4; k++)
                    {
                        double t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
                        t = inv[col * 4 + k]; inv[col * 4 + k] = inv[pivot * 4 + k]; inv[pivot * 4 + k] = t;
                    }
                double p = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= p; inv[col * 4 + k] /= p; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    if (f == 0) continue;
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[col * 4 + k]; inv[r * 4 + k] -= f * inv[col * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }

        public bool IsEqualTo(Matrix3d other) => IsEqualTo(other, Tolerance.Global);

        public bool IsEqualTo(Matrix3d other, Tolerance tol)
        {
            for (int i = 0; i < 16; i++) if (Math.Abs(M[i] - other.M[i]) > tol.EqualPoint) return false;
            return true;
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) => a.IsEqualTo(b, new Tolerance(0, 0));
        public static bool operator !=(Matrix3d a, Matrix3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Matrix3d m && m == this;
        public override int GetHashCode() => M[3].GetHashCode() ^ M[7].GetHashCode();
        public override string ToString()
        {
            var parts = new List<string>();
            for (int r = 0; r < 4; r++) parts.Add("(" + Fmt.D(M[r * 4]) + "," + Fmt.D(M[r * 4 + 1]) + "," + Fmt.D(M[r * 4 + 2]) + "," + Fmt.D(M[r * 4 + 3]) + ")");
            return "(" + string.Join(",", parts) + ")";
        }
    }

    public partial struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis);
    }

    /// <summary>Box aligned to the world axes.</summary>
    public partial struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }

        public void AddExtents(Extents3d e)
        {
            AddPoint(e.MinPoint);
            AddPoint(e.MaxPoint);
        }

        public void Set(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }

        public void TransformBy(Matrix3d m)
        {
            Point3d a = MinPoint, b = MaxPoint;
            var pts = new[]
            {
                new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(a.X, b.Y, a.Z), new Point3d(b.X, b.Y, a.Z),
                new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(a.X, b.Y, b.Z), new Point3d(b.X, b.Y, b.Z)
            };
            Point3d first = m.Apply(pts[0]);
            MinPoint = first; MaxPoint = first;
            foreach (Point3d p in pts) AddPoint(m.Apply(p));
        }

        public bool IsEqualTo(Extents3d e) => MinPoint.IsEqualTo(e.MinPoint) && MaxPoint.IsEqualTo(e.MaxPoint);

        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    public partial struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
    }

    /// <summary>An infinite plane through a point with a normal; axes by the arbitrary axis rule.</summary>
    public partial class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }

        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
        }

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis) : this(origin, uAxis.CrossProduct(vAxis)) { }

        public Point3d PointOnPlane { get; }

        public Vector3d Normal { get; }

        internal Vector3d XAxis
        {
            get
            {
                Vector3d n = Normal;
                Vector3d ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64
                    ? Vector3d.YAxis.CrossProduct(n)
                    : Vector3d.ZAxis.CrossProduct(n);
                return ax.GetNormal();
            }
        }

        internal Vector3d YAxis => Normal.CrossProduct(XAxis).GetNormal();

        public double DistanceTo(Point3d p) => Math.Abs((p - PointOnPlane).DotProduct(Normal));

        public double SignedDistanceTo(Point3d p) => (p - PointOnPlane).DotProduct(Normal);

        public Point3d ClosestPointTo(Point3d p) => p - Normal * SignedDistanceTo(p);

        public bool IsOn(Point3d p) => DistanceTo(p) <= Tolerance.Global.EqualPoint;
    }

    /// <summary>An interval of parameters.</summary>
    public partial class Interval
    {
        public Interval(double lower, double upper, double tolerance) { LowerBound = lower; UpperBound = upper; Element = tolerance; }
        public double LowerBound { get; }
        public double UpperBound { get; }
        public double Element { get; }
        public double Length => UpperBound - LowerBound;
        public bool Contains(double value) => value >= LowerBound - Element && value <= UpperBound + Element;
    }

    public partial class Point3dCollection : IList, IEnumerable<Point3d>
    {
        private readonly List<Point3d> _items = new List<Point3d>();

        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { _items.AddRange(points); }

        public Point3d this[int index] { get => _items[index]; set => _items[index] = value; }
        object IList.this[int index] { get => _items[index]; set => _items[index] = (Point3d)value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public int Add(Point3d p) { _items.Add(p); return _items.Count - 1; }
        int IList.Add(object value) => Add((Point3d)value);
        public void Clear() => _items.Clear();
        public bool Contains(Point3d p) => _items.Contains(p);
        bool IList.Contains(object value) => value is Point3d p && Contains(p);
        public int IndexOf(Point3d p) => _items.IndexOf(p);
        int IList.IndexOf(object value) => value is Point3d p ? IndexOf(p) : -1;
        public void Insert(int index, Point3d p) => _items.Insert(index, p);
        void IList.Insert(int index, object value) => Insert(index, (Point3d)value);
        public void Remove(Point3d p) => _items.Remove(p);
        void IList.Remove(object value) { if (value is Point3d p) Remove(p); }
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void CopyTo(Point3d[] array, int index) => _items.CopyTo(array, index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public IEnumerator<Point3d> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public partial class Point2dCollection : List<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] points) : base(points) { }
    }
}
