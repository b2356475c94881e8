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

        public double X { get; }
        public double Y { get; }
        /// <summary>
        /// Points compare exactly here, coordinate by coordinate with no tolerance, unlike the host
        /// API, which treats two points as equal when they lie within Tolerance.Global of each
        /// other.
        /// </summary>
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
        public double X { get; }
        public double Y { get; }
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

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => (p - this).Length;

        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);

        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>
        /// This stub compares the three coordinates exactly, so points that differ by rounding are
        /// unequal; the host API's operator compares within Tolerance.Global, as IsEqualTo above
        /// does.
        /// </summary>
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
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal() => Length == 0 ? this : this / Length;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public Vector3d TransformBy(Matrix3d m) => m.Apply(this);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        /// <summary>
        /// Vectors here are equal only when every component matches exactly, unlike the host API,
        /// which compares them within Tolerance.Global.
        /// </summary>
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

        public static Matrix3d Displacement(Vector3d v)
            => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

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

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
            => new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        /// <summary>Maps a plane's own coordinates (normal as Z, arbitrary axis rule) to world.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));

        public static Matrix3d PlaneToWorld(Plane plane)
            => FromAxes(plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal.GetNormal());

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

        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    /// <summary>An infinite plane through a point with a normal; axes by the arbitrary axis rule.</summary>
    public partial class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
        }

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
    }
}
