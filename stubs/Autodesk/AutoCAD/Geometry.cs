// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Geometry): plain vector maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance(1e-10, 1e-10);
        public double EqualPoint { get; }
        public double EqualVector { get; }
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
    }

    public struct Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Origin => new Point2d(0, 0);
        public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
        public bool IsEqualTo(Point2d p) => GetDistanceTo(p) <= Tolerance.Global.EqualPoint;
        public bool IsEqualTo(Point2d p, Tolerance t) => GetDistanceTo(p) <= t.EqualPoint;
        /// <summary>
        /// The plane's normal is ignored and only the Z of its origin is used. The result is
        /// therefore right only for planes parallel to XY. AutoCAD places the point in the plane's
        /// own coordinate system. A null plane gives Z = 0 here.
        /// </summary>
        public Point3d Convert3d(Plane plane) => new Point3d(X, Y, plane == null ? 0 : plane.Origin.Z);
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31);
        public double[] ToArray() => new[] { X, Y };
        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector2d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y);
        public double Angle { get { double a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }
        public Vector2d GetNormal() { double l = Length; return l == 0 ? this : new Vector2d(X / l, Y / l); }
        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
        public double GetAngleTo(Vector2d v)
        {
            double l = Length * v.Length;
            if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }
        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);
        public static Vector2d operator *(Vector2d v, double d) => new Vector2d(v.X * d, v.Y * d);
        public static Vector2d operator *(double d, Vector2d v) => new Vector2d(v.X * d, v.Y * d);
        public static Vector2d operator /(Vector2d v, double d) => new Vector2d(v.X / d, v.Y / d);
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
    }

    public struct Point3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) { X = xyz[0]; Y = xyz[1]; Z = xyz.Length > 2 ? xyz[2] : 0; }
        /// <summary>
        /// This uses the same shortcut as Point2d.Convert3d: X and Y are copied and Z is taken from
        /// the plane's origin, whatever the plane's normal. AutoCAD instead places the point in the
        /// plane's coordinate system.
        /// </summary>
        public Point3d(Plane plane, Point2d p) { X = p.X; Y = p.Y; Z = plane == null ? 0 : plane.Origin.Z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public bool IsEqualTo(Point3d p) => DistanceTo(p) <= Tolerance.Global.EqualPoint;
        public bool IsEqualTo(Point3d p, Tolerance t) => DistanceTo(p) <= t.EqualPoint;
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        /// <summary>
        /// The plane is ignored and Z is dropped, so (3,4,7) gives (3,4) for any plane. AutoCAD
        /// gives the point's coordinates in the plane's coordinate system, which differ for a
        /// tilted plane.
        /// </summary>
        public Point2d Convert2d(Plane plane) => new Point2d(X, Y);
        public Point3d Add(Vector3d v) => this + v;
        public Point3d Subtract(Vector3d v) => this - v;
        public double[] ToArray() => new[] { X, Y, Z };
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d p, double d) => new Point3d(p.X * d, p.Y * d, p.Z * d);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
        public Vector3d Negate() => new Vector3d(-X, -Y, -Z);
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double GetAngleTo(Vector3d v)
        {
            double l = Length * v.Length;
            if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double a = GetAngleTo(v);
            return CrossProduct(v).DotProduct(reference) < 0 ? 2 * Math.PI - a : a;
        }
        public Vector3d GetPerpendicularVector() => Math.Abs(X) < 0.9 ? CrossProduct(XAxis).GetNormal() : CrossProduct(YAxis).GetNormal();
        public bool IsParallelTo(Vector3d v) => CrossProduct(v).Length <= 1e-9 * Math.Max(1, Length * v.Length);
        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;
        /// <summary>
        /// The plane is ignored and Z is dropped. AutoCAD expresses the vector in the plane's
        /// coordinate system, so results differ for a tilted plane.
        /// </summary>
        public Vector2d Convert2d(Plane plane) => new Vector2d(X, Y);
        public Vector3d TransformBy(Matrix3d m) => m.ApplyVector(this);
        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3d v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17);
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Scale3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Scale3d(double s) { X = Y = Z = s; }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    /// <summary>Affine transform: a 3x3 linear part and a translation.</summary>
    public struct Matrix3d
    {
        public double[] M { get; set; }
        private Matrix3d(double[] m) { M = m; }
        private double[] Values => M ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 };
        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 });
        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z });
        public static Matrix3d Scaling(double s, Point3d c) =>
            new Matrix3d(new double[] { s, 0, 0, c.X * (1 - s), 0, s, 0, c.Y * (1 - s), 0, 0, s, c.Z * (1 - s) });
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d c)
        {
            Vector3d u = axis.GetNormal();
            double cos = Math.Cos(angle), sin = Math.Sin(angle), t = 1 - cos;
            double[] r =
            {
                t * u.X * u.X + cos, t * u.X * u.Y - sin * u.Z, t * u.X * u.Z + sin * u.Y,
                t * u.X * u.Y + sin * u.Z, t * u.Y * u.Y + cos, t * u.Y * u.Z - sin * u.X,
                t * u.X * u.Z - sin * u.Y, t * u.Y * u.Z + sin * u.X, t * u.Z * u.Z + cos
            };
            double[] m = new double[12];
            for (int i = 0; i < 3; i++)
            {
                m[i * 4] = r[i * 3]; m[i * 4 + 1] = r[i * 3 + 1]; m[i * 4 + 2] = r[i * 3 + 2];
                m[i * 4 + 3] = (i == 0 ? c.X : i == 1 ? c.Y : c.Z) - (r[i * 3] * c.X + r[i * 3 + 1] * c.Y + r[i * 3 + 2] * c.Z);
            }
            return new Matrix3d(m);
        }
        public Point3d Apply(Point3d p)
        {
            double[] m = Values;
            return new Point3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7], m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
        public Vector3d ApplyVector(Vector3d p)
        {
            double[] m = Values;
            return new Vector3d(m[0] * p.X + m[1] * p.Y + m[2] * p.Z, m[4] * p.X + m[5] * p.Y + m[6] * p.Z, m[8] * p.X + m[9] * p.Y + m[10] * p.Z);
        }
        public Matrix3d PostMultiplyBy(Matrix3d other) => this * other;
        public Matrix3d PreMultiplyBy(Matrix3d other) => other * this;
        public Matrix3d Inverse()
        {
            double[] a = Values;
            double det = a[0] * (a[5] * a[10] - a[6] * a[9]) - a[1] * (a[4] * a[10] - a[6] * a[8]) + a[2] * (a[4] * a[9] - a[5] * a[8]);
            if (det == 0) return Identity;
            double[] r = new double[12];
            r[0] = (a[5] * a[10] - a[6] * a[9]) / det; r[1] = (a[2] * a[9] - a[1] * a[10]) / det; r[2] = (a[1] * a[6] - a[2] * a[5]) / det;
            r[4] = (a[6] * a[8] - a[4] * a[10]) / det; r[5] = (a[0] * a[10] - a[2] * a[8]) / det; r[6] = (a[2] * a[4] - a[0] * a[6]) / det;
            r[8] = (a[4] * a[9] - a[5] * a[8]) / det; r[9] = (a[1] * a[8] - a[0] * a[9]) / det; r[10] = (a[0] * a[5] - a[1] * a[4]) / det;
            for (int i = 0; i < 3; i++) r[i * 4 + 3] = -(r[i * 4] * a[3] + r[i * 4 + 1] * a[7] + r[i * 4 + 2] * a[11]);
            return new Matrix3d(r);
        }
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] x = a.Values, y = b.Values, r = new double[12];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j];
                r[i * 4 + 3] = x[i * 4] * y[3] + x[i * 4 + 1] * y[7] + x[i * 4 + 2] * y[11] + x[i * 4 + 3];
            }
            return new Matrix3d(r);
        }
    }

    public struct CoordinateSystem3d
    {
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis);
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
    }

    public class Plane
    {
        public Point3d Origin { get; }
        public Vector3d Normal { get; }
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal) { Origin = origin; Normal = normal; }
    }

    public enum Intersect { OnBothOperands, ExtendThis, ExtendArgument, ExtendBoth }

    public class Point3dCollection : IEnumerable
    {
        private readonly List<Point3d> items = new List<Point3d>();
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { items.AddRange(points); }
        public int Count => items.Count;
        public Point3d this[int i] { get => items[i]; set => items[i] = value; }
        public int Add(Point3d p) { items.Add(p); return items.Count - 1; }
        public void Insert(int i, Point3d p) => items.Insert(i, p);
        public void RemoveAt(int i) => items.RemoveAt(i);
        public void Remove(Point3d p) => items.Remove(p);
        public void Clear() => items.Clear();
        public bool Contains(Point3d p) => items.Contains(p);
        public int IndexOf(Point3d p) => items.IndexOf(p);
        public void CopyTo(Point3d[] array, int index) => items.CopyTo(array, index);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Point2dCollection : IEnumerable
    {
        private readonly List<Point2d> items = new List<Point2d>();
        public int Count => items.Count;
        public Point2d this[int i] { get => items[i]; set => items[i] = value; }
        public int Add(Point2d p) { items.Add(p); return items.Count - 1; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class LineSegment2d
    {
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public LineSegment2d(Point2d start, Point2d end) { StartPoint = start; EndPoint = end; }
        public LineSegment2d() { }
        public double Length => StartPoint.GetDistanceTo(EndPoint);
        public Vector2d Direction => StartPoint.GetVectorTo(EndPoint).GetNormal();
        public Point2d MidPoint => new Point2d((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2);

        /// <summary>The crossing point of two segments, or null when they do not cross.</summary>
        public Point2d[] IntersectWith(LineSegment2d other)
        {
            double x1 = StartPoint.X, y1 = StartPoint.Y, x2 = EndPoint.X, y2 = EndPoint.Y;
            double x3 = other.StartPoint.X, y3 = other.StartPoint.Y, x4 = other.EndPoint.X, y4 = other.EndPoint.Y;
            double d = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            if (Math.Abs(d) < 1e-12) return null;
            double t = ((x1 - x3) * (y3 - y4) - (y1 - y3) * (x3 - x4)) / d;
            double u = -((x1 - x2) * (y1 - y3) - (y1 - y2) * (x1 - x3)) / d;
            const double e = 1e-9;
            if (t < -e || t > 1 + e || u < -e || u > 1 + e) return null;
            return new[] { new Point2d(x1 + t * (x2 - x1), y1 + t * (y2 - y1)) };
        }
        public Point2d GetClosestPointTo(Point2d p)
        {
            Vector2d d = StartPoint.GetVectorTo(EndPoint);
            double l2 = d.X * d.X + d.Y * d.Y;
            if (l2 == 0) return StartPoint;
            double t = Math.Max(0, Math.Min(1, ((p.X - StartPoint.X) * d.X + (p.Y - StartPoint.Y) * d.Y) / l2));
            return StartPoint + d * t;
        }
        public double GetDistanceTo(Point2d p) => GetClosestPointTo(p).GetDistanceTo(p);
    }

    public class LineSegment3d
    {
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public double Length => StartPoint.DistanceTo(EndPoint);
        public Vector3d Direction => StartPoint.GetVectorTo(EndPoint).GetNormal();
        public Point3d MidPoint => new Point3d((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2, (StartPoint.Z + EndPoint.Z) / 2);
    }

    public class DoubleCollection : IEnumerable<double>
    {
        private readonly List<double> items = new List<double>();
        public DoubleCollection() { }
        public DoubleCollection(double[] values) { items.AddRange(values); }
        public int Count => items.Count;
        public double this[int i] { get => items[i]; set => items[i] = value; }
        public int Add(double d) { items.Add(d); return items.Count - 1; }
        public IEnumerator<double> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class IntegerCollection : IEnumerable<int>
    {
        private readonly List<int> items = new List<int>();
        public int Count => items.Count;
        public int this[int i] => items[i];
        public int Add(int d) { items.Add(d); return items.Count - 1; }
        public IEnumerator<int> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

}
