// Plain stand-in for the steel-detailing application's API: its geometry (points, vectors, matrices,
// planes, lines, arcs, polylines) with the real arithmetic the add-in calls. Points, vectors and
// matrices are mutable objects: TransformBy, Add, Normalize, Negate, RotateBy, Set... change the
// object they are called on and return it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    /// <summary>
    /// Gives points, vectors, 4x4 matrices, planes, and a curve family of lines, segments, circular
    /// arcs and composites, with the projection, closest-point and intersection queries built on
    /// them. Point3d.TransformBy adds the matrix's last column as a translation, while
    /// Vector3d.TransformBy uses only the 3x3 part. Each curve breaks down into lines and arcs
    /// through Segments(). The general Curve3d queries (summed length, intersection, nearest
    /// points, conversion to a polyline) loop over those pieces, and CompositeCurve3d hands its
    /// point queries to whichever segment lies nearest. Methods that take an optional Tol fall back
    /// to 1e-6 for both point and vector checks.
    /// </summary>
    public class Tol
    {
        public Tol() : this(1e-6, 1e-6) { }
        public Tol(double equalPoint, double equalVector) { EqualPoint = equalPoint; EqualVector = equalVector; }
        public double EqualPoint { get; set; }
        public double EqualVector { get; set; }
    }

    public class Vector2d
    {
        public double x, y;
        public Vector2d() { }
        public Vector2d(double x, double y) { this.x = x; this.y = y; }
    }

    /// <summary>The plane system an arranger is given; the arrangers here lay their positions out about the origin without it.</summary>
    public class Matrix2d { }

    public class Point3d
    {
        public double x, y, z;
        public Point3d() { }
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(Point3d p) : this(p.x, p.y, p.z) { }
        public static Point3d kOrigin => new Point3d();

        public Point3d Add(Vector3d v) { x += v.x; y += v.y; z += v.z; return this; }
        public Vector3d Subtract(Point3d p) => new Vector3d(x - p.x, y - p.y, z - p.z);
        public double DistanceTo(Point3d p) => Subtract(p).GetLength();
        public bool IsEqualTo(Point3d p, Tol tol = null) => DistanceTo(p) <= (tol ?? new Tol()).EqualPoint;
        public Point3d Set(double x, double y, double z) { this.x = x; this.y = y; this.z = z; return this; }

        public Point3d TransformBy(Matrix3d m)
        {
            var a = m.a;
            double nx = a[0, 0] * x + a[0, 1] * y + a[0, 2] * z + a[0, 3];
            double ny = a[1, 0] * x + a[1, 1] * y + a[1, 2] * z + a[1, 3];
            double nz = a[2, 0] * x + a[2, 1] * y + a[2, 2] * z + a[2, 3];
            return Set(nx, ny, nz);
        }

        /// <summary>Projection along a direction onto a plane.</summary>
        public Point3d Project(Plane plane, Vector3d dir)
        {
            double d = dir.DotProduct(plane.Normal);
            if (Math.Abs(d) < 1e-12) return OrthoProject(plane);
            double t = plane.Origin.Subtract(this).DotProduct(plane.Normal) / d;
            return this + dir * t;
        }

        public Point3d OrthoProject(Plane plane) => Project(plane, plane.Normal);

        public static Vector3d operator -(Point3d a, Point3d b) => a.Subtract(b);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.x + v.x, a.y + v.y, a.z + v.z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.x - v.x, a.y - v.y, a.z - v.z);
        public static Point3d operator *(Point3d a, double s) => new Point3d(a.x * s, a.y * s, a.z * s);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Vector3d
    {
        public double x, y, z;
        public Vector3d() { }
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3d(Vector3d v) : this(v.x, v.y, v.z) { }
        public static Vector3d kXAxis => new Vector3d(1, 0, 0);
        public static Vector3d kYAxis => new Vector3d(0, 1, 0);
        public static Vector3d kZAxis => new Vector3d(0, 0, 1);
        public static Vector3d kIdentity => new Vector3d(1, 1, 1);

        public double GetLength() => Math.Sqrt(x * x + y * y + z * z);
        public double DotProduct(Vector3d v) => x * v.x + y * v.y + z * v.z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        public Vector3d Set(double x, double y, double z) { this.x = x; this.y = y; this.z = z; return this; }
        public Vector3d Negate() => Set(-x, -y, -z);
        public Vector3d Add(Vector3d v) => Set(x + v.x, y + v.y, z + v.z);

        public Vector3d Normalize()
        {
            double l = GetLength();
            return l < 1e-300 ? this : Set(x / l, y / l, z / l);
        }

        public bool IsZeroLength(Tol tol = null) => GetLength() <= (tol ?? new Tol()).EqualVector;

        public bool IsParallelTo(Vector3d v, Tol tol = null)
        {
            double l = GetLength() * v.GetLength();
            return l > 0 && CrossProduct(v).GetLength() <= (tol ?? new Tol()).EqualVector * l;
        }

        public bool IsCodirectionalTo(Vector3d v, Tol tol = null) => IsParallelTo(v, tol) && DotProduct(v) > 0;

        public bool IsPerpendicularTo(Vector3d v, Tol tol = null)
        {
            double l = GetLength() * v.GetLength();
            return l > 0 && Math.Abs(DotProduct(v)) <= (tol ?? new Tol()).EqualVector * l;
        }

        /// <summary>Angle in [0, pi].</summary>
        public double GetAngleTo(Vector3d v) => Math.Atan2(CrossProduct(v).GetLength(), DotProduct(v));

        /// <summary>Angle in [0, 2 pi), counter-clockwise about the reference axis.</summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double a = GetAngleTo(v);
            if (CrossProduct(v).DotProduct(reference) < 0) a = 2 * Math.PI - a;
            return a >= 2 * Math.PI ? 0 : a;
        }

        /// <summary>A unit vector perpendicular to this one.</summary>
        public Vector3d GetPerpVector()
        {
            var axis = Math.Abs(x) < 0.015625 && Math.Abs(y) < 0.015625 ? kYAxis : kZAxis;
            return axis.CrossProduct(this).Normalize();
        }

        /// <summary>Rotates about an axis (right hand).</summary>
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            var r = new Matrix3d().SetToRotation(angle, axis);
            return TransformBy(r);
        }

        /// <summary>Applies the linear part of the matrix.</summary>
        public Vector3d TransformBy(Matrix3d m)
        {
            var a = m.a;
            return Set(a[0, 0] * x + a[0, 1] * y + a[0, 2] * z, a[1, 0] * x + a[1, 1] * y + a[1, 2] * z,
                a[2, 0] * x + a[2, 1] * y + a[2, 2] * z);
        }

        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.x * s, v.y * s, v.z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        public static Vector3d operator /(Vector3d v, double s) => v * (1 / s);
        public static Vector3d operator -(Vector3d v) => v * -1;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    /// <summary>Affine 4x4 matrix; columns 0-2 are the axes, column 3 the origin.</summary>
    public class Matrix3d
    {
        internal double[,] a = new double[4, 4];
        public Matrix3d() { for (int i = 0; i < 4; i++) a[i, i] = 1; }
        public Matrix3d(Matrix3d m) { a = (double[,])m.a.Clone(); }
        public static Matrix3d kIdentity => new Matrix3d();

        public double[][] Values => Enumerable.Range(0, 4).Select(i => Enumerable.Range(0, 4).Select(j => a[i, j]).ToArray()).ToArray();

        public void GetCoordSystem(out Point3d origin, out Vector3d x, out Vector3d y, out Vector3d z)
        {
            origin = new Point3d(a[0, 3], a[1, 3], a[2, 3]);
            x = new Vector3d(a[0, 0], a[1, 0], a[2, 0]);
            y = new Vector3d(a[0, 1], a[1, 1], a[2, 1]);
            z = new Vector3d(a[0, 2], a[1, 2], a[2, 2]);
        }

        public Matrix3d SetCoordSystem(Point3d origin, Vector3d x, Vector3d y, Vector3d z)
        {
            a = new double[4, 4];
            double[][] c = { new[] { x.x, x.y, x.z }, new[] { y.x, y.y, y.z }, new[] { z.x, z.y, z.z }, new[] { origin.x, origin.y, origin.z } };
            for (int j = 0; j < 4; j++) for (int i = 0; i < 3; i++) a[i, j] = c[j][i];
            a[3, 3] = 1;
            return this;
        }

        public static Matrix3d operator *(Matrix3d l, Matrix3d r)
        {
            var m = new Matrix3d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += l.a[i, k] * r.a[k, j];
                    m.a[i, j] = s;
                }
            return m;
        }

        /// <summary>This = left * this.</summary>
        public Matrix3d PreMultBy(Matrix3d left) { a = (left * this).a; return this; }

        public Matrix3d GetInverse() => new Matrix3d(this).Invert();

        public Matrix3d Invert()
        {
            // Gauss-Jordan on the 4x4 matrix
            var m = (double[,])a.Clone();
            var inv = new Matrix3d().a;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(m[r, c]) > Math.Abs(m[p, c])) p = r;
                if (Math.Abs(m[p, c]) < 1e-300) throw new InvalidOperationException("Singular matrix");
                for (int k = 0; k < 4; k++)
                {
                    (m[c, k], m[p, k]) = (m[p, k], m[c, k]);
                    (inv[c, k], inv[p, k]) = (inv[p, k], inv[c, k]);
                }
                double d = m[c, c];
                for (int k = 0; k < 4; k++) { m[c, k] /= d; inv[c, k] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = m[r, c];
                    for (int k = 0; k < 4; k++) { m[r, k] -= f * m[c, k]; inv[r, k] -= f * inv[c, k]; }
                }
            }
            a = inv;
            return this;
        }

        public Matrix3d SetToTranslation(Vector3d v)
        {
            a = new Matrix3d().a;
            a[0, 3] = v.x; a[1, 3] = v.y; a[2, 3] = v.z;
            return this;
        }

        /// <summary>Scaling about the origin.</summary>
        public Matrix3d SetToScaling(double s)
        {
            a = new Matrix3d().a;
            a[0, 0] = a[1, 1] = a[2, 2] = s;
            return this;
        }

        /// <summary>Rotation by an angle about an axis through the origin.</summary>
        public Matrix3d SetToRotation(double angle, Vector3d axis)
        {
            var u = new Vector3d(axis).Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            a = new Matrix3d().a;
            a[0, 0] = t * u.x * u.x + c; a[0, 1] = t * u.x * u.y - s * u.z; a[0, 2] = t * u.x * u.z + s * u.y;
            a[1, 0] = t * u.x * u.y + s * u.z; a[1, 1] = t * u.y * u.y + c; a[1, 2] = t * u.y * u.z - s * u.x;
            a[2, 0] = t * u.x * u.z - s * u.y; a[2, 1] = t * u.y * u.z + s * u.x; a[2, 2] = t * u.z * u.z + c;
            return this;
        }

        /// <summary>Maps the first coordinate system onto the second.</summary>
        public Matrix3d SetToAlignCoordSys(Point3d fromOrigin, Vector3d fromX, Vector3d fromY, Vector3d fromZ,
            Point3d toOrigin, Vector3d toX, Vector3d toY, Vector3d toZ)
        {
            var from = new Matrix3d().SetCoordSystem(fromOrigin, fromX, fromY, fromZ);
            var to = new Matrix3d().SetCoordSystem(toOrigin, toX, toY, toZ);
            a = (to * from.Invert()).a;
            return this;
        }

        public static Matrix3d GetTranslation(Vector3d v) => new Matrix3d().SetToTranslation(v);
        public static Matrix3d GetScaling(double s) => new Matrix3d().SetToScaling(s);

        internal Point3d Origin => new Point3d(a[0, 3], a[1, 3], a[2, 3]);
        internal Vector3d AxisX => new Vector3d(a[0, 0], a[1, 0], a[2, 0]);
        internal Vector3d AxisY => new Vector3d(a[0, 1], a[1, 1], a[2, 1]);
        internal double Scale => new Vector3d(1, 0, 0).TransformBy(this).GetLength();
    }

    public class Plane
    {
        public Plane() : this(new Point3d(), Vector3d.kZAxis) { }
        public Plane(Point3d origin, Vector3d normal) { Origin = new Point3d(origin); Normal = new Vector3d(normal).Normalize(); }
        public Plane(Point3d origin, Vector3d u, Vector3d v) : this(origin, u.CrossProduct(v)) { }
        public Point3d Origin { get; set; }
        public Vector3d Normal { get; set; }

        public double DistanceTo(Point3d p) => Math.Abs(p.Subtract(Origin).DotProduct(Normal));
        public Point3d GetClosestPointTo(Point3d p) => p.OrthoProject(this);
        public bool IsOn(Point3d p, Tol tol = null) => DistanceTo(p) <= (tol ?? new Tol()).EqualPoint;
        public bool IsOn(Line3d line, Tol tol = null) => IsOn(line.PointOnLine, tol) && line.Direction.IsPerpendicularTo(Normal, tol);

        public Plane TransformBy(Matrix3d m)
        {
            Origin.TransformBy(m);
            var x = Normal.GetPerpVector();
            var y = Normal.CrossProduct(x);
            Normal = x.TransformBy(m).CrossProduct(y.TransformBy(m)).Normalize();
            return this;
        }

        /// <summary>Intersection with an (infinite) line.</summary>
        public bool IntersectWith(Line3d line, out Point3d point, Tol tol = null)
        {
            point = null;
            var t = LineParam(line.PointOnLine, line.Direction, tol);
            if (t == null) return false;
            point = line.PointOnLine + line.Direction * t.Value;
            return true;
        }

        /// <summary>Intersection points with a curve.</summary>
        public bool IntersectWith(Curve3d curve, ref Point3d[] points, Tol tol = null)
        {
            var res = new List<Point3d>();
            foreach (var c in curve.Segments())
            {
                if (c is CircArc3d arc)
                {
                    // the plane meets the arc's plane in a line; intersect that line with the arc
                    var dir = Normal.CrossProduct(arc.Normal);
                    if (dir.IsZeroLength()) continue;
                    var inArc = arc.Normal.CrossProduct(dir);
                    var t = LineParam(arc.Center, inArc, tol);
                    if (t == null) continue;
                    res.AddRange(arc.IntersectLine(arc.Center + inArc * t.Value, dir, tol ?? new Tol()));
                }
                else if (c is Line3d l)
                {
                    var t = LineParam(l.PointOnLine, l.Direction, tol);
                    if (t != null && (!(l is LineSeg3d) || (t >= -1e-9 && t <= 1 + 1e-9)))
                        res.Add(l.PointOnLine + l.Direction * t.Value);
                }
            }
            points = res.ToArray();
            return points.Length > 0;
        }

        double? LineParam(Point3d p, Vector3d d, Tol tol)
        {
            double den = d.DotProduct(Normal);
            if (Math.Abs(den) <= 1e-12) return null;
            return Origin.Subtract(p).DotProduct(Normal) / den;
        }
    }

    /// <summary>Base of the curves. Parameters: lines go from 0 at their base point to 1 at base + direction;
    /// arcs are parameterised by the angle from their start.</summary>
    public abstract class Curve3d
    {
        public enum EntityType { kLine3d, kLineSeg3d, kCircArc3d, kPolyline3d, kCompositeCurve3d }
        public new abstract EntityType GetType();

        /// <summary>The primitive curves (lines and arcs) this curve is made of.</summary>
        public virtual IEnumerable<Curve3d> Segments() { yield return this; }
        public abstract Point3d EvalPoint(double param);
        public abstract double GetParamOf(Point3d p);
        public abstract Point3d GetClosestPointTo(Point3d p);
        public abstract Vector3d GetTangentVector(Point3d p);
        public abstract Curve3d Clone();
        public abstract Curve3d TransformBy(Matrix3d m);
        public virtual bool HasStartPoint(out Point3d p) { p = EvalPoint(0); return true; }
        public virtual bool HasEndPoint(out Point3d p) { p = null; return false; }
        public virtual double GetLength() => Segments().Sum(s => s.GetLength());
        public virtual Curve3d GetInfiniteCurve() => Segments().First().GetInfiniteCurve();

        public bool IsOn(Point3d p, Tol tol = null) => GetClosestPointTo(p).DistanceTo(p) <= (tol ?? new Tol()).EqualPoint;

        public void Get3dOffset(Vector3d offset, out Curve3d result) => result = Clone().TransformBy(Matrix3d.GetTranslation(offset));

        /// <summary>Projects along a direction onto a plane.</summary>
        public virtual Curve3d Project(Plane plane, Vector3d dir) => new CompositeCurve3d(Segments().Select(s => s.Project(plane, dir)).ToArray());

        /// <summary>The normal at a point: the part of the up vector square to the curve there.</summary>
        public Vector3d GetNormalAtPoint(Point3d origin, Vector3d up, Point3d p)
        {
            var t = GetTangentVector(p);
            return (up - t * up.DotProduct(t)).Normalize();
        }

        /// <summary>The point of this curve nearest to the other curve.</summary>
        public Point3d GetClosestPointTo(Curve3d other, out Point3d onOther)
        {
            Point3d best = null; onOther = null; double dist = double.MaxValue;
            foreach (var s in Segments())
            {
                var samples = s is LineSeg3d || s is CircArc3d ? Enumerable.Range(0, 65).Select(i => s.EvalPoint(s.EndParam * i / 64.0)) : new[] { s.EvalPoint(0) };
                foreach (var p in samples)
                {
                    var q = other.GetClosestPointTo(p);
                    var r = s.GetClosestPointTo(q);
                    var q2 = other.GetClosestPointTo(r);
                    if (r.DistanceTo(q2) < dist) { dist = r.DistanceTo(q2); best = r; onOther = q2; }
                }
                if (s is Line3d l && !(s is LineSeg3d) && other.Segments().FirstOrDefault() is Line3d o)
                {
                    var pts = Line3d.ClosestPoints(l, o);
                    if (pts != null && pts[0].DistanceTo(pts[1]) < dist) { dist = pts[0].DistanceTo(pts[1]); best = pts[0]; onOther = pts[1]; }
                }
            }
            return best;
        }

        internal virtual double EndParam => 1;

        public bool IntersectWith(Curve3d other, out Point3d[] points, Tol tol = null)
        {
            tol = tol ?? new Tol();
            var res = new List<Point3d>();
            foreach (var a in Segments())
                foreach (var b in other.Segments())
                {
                    if (a is Line3d la && b is Line3d lb)
                    {
                        var pts = Line3d.ClosestPoints(la, lb);
                        if (pts != null && pts[0].DistanceTo(pts[1]) <= tol.EqualPoint && la.IsOn(pts[0], tol) && lb.IsOn(pts[1], tol))
                            res.Add(pts[0]);
                    }
                    else if (a is CircArc3d ca && b is Line3d lb2)
                        res.AddRange(ca.IntersectLine(lb2.PointOnLine, lb2.Direction, tol).Where(p => lb2.IsOn(p, tol)));
                    else if (a is Line3d la2 && b is CircArc3d cb)
                        res.AddRange(cb.IntersectLine(la2.PointOnLine, la2.Direction, tol).Where(p => la2.IsOn(p, tol)));
                    else if (a is CircArc3d c1 && b is CircArc3d c2)
                        res.AddRange(c1.IntersectArc(c2, tol));
                }
            points = res.ToArray();
            return points.Length > 0;
        }

        public Polyline3d GetPolyline3d()
        {
            var poly = new Polyline3d(false);
            Point3d last = null;
            foreach (var s in Segments())
            {
                s.HasStartPoint(out var start);
                s.HasEndPoint(out last);
                poly.Append(start, s is CircArc3d arc ? new VertexInfo(arc.Radius, arc.Center, arc.Normal) : null);
            }
            if (last != null) poly.Append(last);
            return poly;
        }
    }

    /// <summary>Unbounded line through a point along a direction.</summary>
    public class Line3d : Curve3d
    {
        public Line3d() : this(new Point3d(), Vector3d.kXAxis) { }
        public Line3d(Point3d p, Vector3d dir) { Set(p, dir); }
        public Line3d(Point3d p, Point3d q) { Set(p, q); }
        public Point3d PointOnLine { get; private set; }
        public Vector3d Direction { get; private set; }
        public Line3d Set(Point3d p, Vector3d dir) { PointOnLine = new Point3d(p); Direction = new Vector3d(dir); return this; }
        public Line3d Set(Point3d p, Point3d q) => Set(p, q - p);

        public override EntityType GetType() => EntityType.kLine3d;
        public override Point3d EvalPoint(double t) => PointOnLine + Direction * t;
        public override double GetParamOf(Point3d p) => p.Subtract(PointOnLine).DotProduct(Direction) / Direction.DotProduct(Direction);
        protected virtual double Clamp(double t) => t;
        public override Point3d GetClosestPointTo(Point3d p) => EvalPoint(Clamp(GetParamOf(p)));
        public override Vector3d GetTangentVector(Point3d p) => new Vector3d(Direction).Normalize();
        public override Curve3d Clone() => new Line3d(PointOnLine, Direction);
        public override Curve3d TransformBy(Matrix3d m) { PointOnLine.TransformBy(m); Direction.TransformBy(m); return this; }
        public override bool HasStartPoint(out Point3d p) { p = null; return false; }
        public override double GetLength() => double.PositiveInfinity;
        public override Curve3d GetInfiniteCurve() => new Line3d(PointOnLine, Direction);
        public override IEnumerable<Curve3d> Segments() { yield return this; }

        public override Curve3d Project(Plane plane, Vector3d dir)
        {
            var p = new Point3d(PointOnLine).Project(plane, dir);
            var q = EvalPoint(1).Project(plane, dir);
            var c = Clone() as Line3d;
            c.Set(p, q);
            return c;
        }

        /// <summary>The nearest points of two lines, or null when they are parallel.</summary>
        internal static Point3d[] ClosestPoints(Line3d l1, Line3d l2)
        {
            Vector3d d1 = l1.Direction, d2 = l2.Direction, r = l1.PointOnLine - l2.PointOnLine;
            double a = d1.DotProduct(d1), b = d1.DotProduct(d2), c = d2.DotProduct(d2), d = d1.DotProduct(r), e = d2.DotProduct(r);
            double den = a * c - b * b;
            if (Math.Abs(den) <= 1e-12 * a * c) return null;
            double s = (b * e - c * d) / den, t = (a * e - b * d) / den;
            return new[] { l1.EvalPoint(s), l2.EvalPoint(t) };
        }
    }

    public class LineSeg3d : Line3d
    {
        public LineSeg3d(Point3d start, Point3d end) : base(start, end) { }
        public Point3d StartPoint => new Point3d(PointOnLine);
        public Point3d EndPoint => EvalPoint(1);
        public override EntityType GetType() => EntityType.kLineSeg3d;
        protected override double Clamp(double t) => Math.Max(0, Math.Min(1, t));
        public override Curve3d Clone() => new LineSeg3d(StartPoint, EndPoint);
        public override bool HasStartPoint(out Point3d p) { p = StartPoint; return true; }
        public override bool HasEndPoint(out Point3d p) { p = EndPoint; return true; }
        public override double GetLength() => Direction.GetLength();
    }

    public class CircArc3d : Curve3d
    {
        public enum ArcType { kArc, kCircle }
        Vector3d _ref;
        double _end;

        /// <summary>Full circle.</summary>
        public CircArc3d(Point3d center, Vector3d normal, double radius)
        {
            Center = new Point3d(center); Normal = new Vector3d(normal).Normalize(); Radius = radius;
            _ref = Normal.GetPerpVector(); _end = 2 * Math.PI;
        }

        /// <summary>Arc from start through a middle point to the end.</summary>
        public CircArc3d(Point3d start, Point3d mid, Point3d end)
        {
            Vector3d a = mid - start, b = end - start, n = a.CrossProduct(b);
            double den = 2 * n.DotProduct(n);
            if (den < 1e-24) throw new ArgumentException("The points are on a line");
            var off = (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(n) / den;
            Center = start + off;
            Radius = off.GetLength();
            Normal = n.Normalize();
            _ref = (start - Center).Normalize();
            _end = AngleOf(end);
        }

        /// <summary>Arc about a center, counter-clockwise about the normal from start to end.</summary>
        internal static CircArc3d FromCenter(Point3d c, Vector3d n, Point3d start, Point3d end)
        {
            var arc = new CircArc3d(new Point3d(c), new Vector3d(n).Normalize(), start.DistanceTo(c), (start - c).Normalize(), 0);
            arc._end = arc.AngleOf(end);
            if (arc._end < 1e-12) arc._end = 2 * Math.PI;
            return arc;
        }

        CircArc3d(Point3d c, Vector3d n, double r, Vector3d refv, double end) { Center = c; Normal = n; Radius = r; _ref = refv; _end = end; }

        public Point3d Center { get; private set; }
        public Vector3d Normal { get; private set; }
        public double Radius { get; set; }
        public ArcType Type => _end >= 2 * Math.PI - 1e-12 ? ArcType.kCircle : ArcType.kArc;
        public Point3d StartPoint => EvalPoint(0);
        public Point3d EndPoint => EvalPoint(_end);
        internal override double EndParam => _end;

        double AngleOf(Point3d p) => _ref.GetAngleTo(p - Center - Normal * (p - Center).DotProduct(Normal), Normal);
        public override EntityType GetType() => EntityType.kCircArc3d;
        public override Point3d EvalPoint(double t) => Center + (_ref * Math.Cos(t) + Normal.CrossProduct(_ref) * Math.Sin(t)) * Radius;
        public override double GetParamOf(Point3d p) => AngleOf(p);

        public override Point3d GetClosestPointTo(Point3d p)
        {
            double t = AngleOf(p);
            if (t <= _end) return EvalPoint(t);
            return StartPoint.DistanceTo(p) < EndPoint.DistanceTo(p) ? StartPoint : EndPoint;
        }

        public override Vector3d GetTangentVector(Point3d p) => Normal.CrossProduct(GetClosestPointTo(p) - Center).Normalize();
        public override Curve3d Clone() => new CircArc3d(new Point3d(Center), new Vector3d(Normal), Radius, new Vector3d(_ref), _end);
        public override bool HasStartPoint(out Point3d p) { p = Type == ArcType.kCircle ? null : StartPoint; return p != null; }
        public override bool HasEndPoint(out Point3d p) { p = Type == ArcType.kCircle ? null : EndPoint; return p != null; }
        public override double GetLength() => Radius * _end;
        public override Curve3d GetInfiniteCurve() => new CircArc3d(Center, Normal, Radius, _ref, 2 * Math.PI);

        public override Curve3d TransformBy(Matrix3d m)
        {
            Radius *= m.Scale; Center.TransformBy(m); _ref.TransformBy(m).Normalize(); Normal.TransformBy(m).Normalize();
            return this;
        }

        public override Curve3d Project(Plane plane, Vector3d dir)
        {
            if (Type == ArcType.kCircle)
                return new CircArc3d(new Point3d(Center).Project(plane, dir), plane.Normal, Radius);
            return new CircArc3d(StartPoint.Project(plane, dir), EvalPoint(_end / 2).Project(plane, dir), EndPoint.Project(plane, dir));
        }

        internal IEnumerable<Point3d> IntersectLine(Point3d p, Vector3d d, Tol tol)
        {
            var pts = new List<Point3d>();
            double dn = d.DotProduct(Normal);
            if (Math.Abs(dn) > 1e-12 * d.GetLength())
            {
                var q = p + d * ((Center - p).DotProduct(Normal) / dn);
                if (Math.Abs(q.DistanceTo(Center) - Radius) <= tol.EqualPoint) pts.Add(q);
            }
            else if (Math.Abs((p - Center).DotProduct(Normal)) <= tol.EqualPoint)
            {
                // |p + t d - c|^2 = r^2
                var f = p - Center;
                double a = d.DotProduct(d), b = 2 * f.DotProduct(d), c = f.DotProduct(f) - Radius * Radius, disc = b * b - 4 * a * c;
                if (disc >= 0)
                {
                    pts.Add(p + d * ((-b - Math.Sqrt(disc)) / (2 * a)));
                    if (disc > 0) pts.Add(p + d * ((-b + Math.Sqrt(disc)) / (2 * a)));
                }
            }
            return pts.Where(q => IsOn(q, tol));
        }

        internal IEnumerable<Point3d> IntersectArc(CircArc3d o, Tol tol)
        {
            // coplanar circles only
            if (!Normal.IsParallelTo(o.Normal, tol) || Math.Abs((o.Center - Center).DotProduct(Normal)) > tol.EqualPoint) return new Point3d[0];
            var v = o.Center - Center;
            double d = v.GetLength();
            if (d < tol.EqualPoint || d > Radius + o.Radius + tol.EqualPoint || d < Math.Abs(Radius - o.Radius) - tol.EqualPoint) return new Point3d[0];
            double a = (Radius * Radius - o.Radius * o.Radius + d * d) / (2 * d), h = Math.Sqrt(Math.Max(0, Radius * Radius - a * a));
            var u = new Vector3d(v).Normalize();
            var m = Center + u * a;
            var w = Normal.CrossProduct(u) * h;
            return new[] { m + w, m - w }.Distinct(new PointTol(tol)).Where(q => IsOn(q, tol) && o.IsOn(q, tol)).ToArray();
        }

        class PointTol : IEqualityComparer<Point3d>
        {
            readonly Tol _t;
            public PointTol(Tol t) { _t = t; }
            public bool Equals(Point3d a, Point3d b) => a.IsEqualTo(b, _t);
            public int GetHashCode(Point3d p) => 0;
        }
    }

    public class CompositeCurve3d : Curve3d
    {
        readonly Curve3d[] _curves;
        public CompositeCurve3d(Curve3d[] curves) { _curves = curves; }
        public void GetCurveList(out Curve3d[] curves) => curves = _curves.ToArray();
        public override IEnumerable<Curve3d> Segments() => _curves.SelectMany(c => c.Segments());
        public override EntityType GetType() => EntityType.kCompositeCurve3d;
        public override Point3d EvalPoint(double t) => Segments().First().EvalPoint(t);
        public override double GetParamOf(Point3d p) => Nearest(p).GetParamOf(p);
        public override Point3d GetClosestPointTo(Point3d p) => Nearest(p).GetClosestPointTo(p);
        public override Vector3d GetTangentVector(Point3d p) => Nearest(p).GetTangentVector(p);
        public override Curve3d Clone() => new CompositeCurve3d(_curves.Select(c => c.Clone()).ToArray());
        public override Curve3d TransformBy(Matrix3d m) { foreach (var c in _curves) c.TransformBy(m); return this; }
        public override bool HasStartPoint(out Point3d p) => Segments().First().HasStartPoint(out p);
        public override bool HasEndPoint(out Point3d p) => Segments().Last().HasEndPoint(out p);
        Curve3d Nearest(Point3d p) => Segments().OrderBy(s => s.GetClosestPointTo(p).DistanceTo(p)).First();
    }

    /// <summary>What runs from a polyline vertex to the next one: a line or a circular arc.</summary>
    public class VertexInfo
    {
        // the callers name the two kinds in several spellings
        public enum VertexInfoType { kLineSegmentVertex, kArcSegmentVertex, line = 0, LineStart = 0, arc = 1, ARC = 1, eBulgeVertex = 1 }
        public static class VertexType
        {
            public const VertexInfoType kLine = VertexInfoType.kLineSegmentVertex;
            public const VertexInfoType kArc = VertexInfoType.kArcSegmentVertex;
        }

        public VertexInfo() { }
        public VertexInfo(double radius, Point3d center, Vector3d normal)
        {
            Type = VertexInfoType.kArcSegmentVertex; Radius = radius; Center = new Point3d(center); Normal = new Vector3d(normal).Normalize();
        }

        /// <summary>The arc from start to end with the given bulge (tangent of a quarter of the angle, positive
        /// counter-clockwise about the normal); a zero bulge is a line.</summary>
        public VertexInfo(Point3d start, Point3d end, Vector3d normal, double bulge, double absError = 1e-5)
        {
            AbsError = absError;
            if (Math.Abs(bulge) < 1e-12) return;
            Type = VertexInfoType.kArcSegmentVertex;
            var n = new Vector3d(normal).Normalize();
            var chord = end - start;
            double c = chord.GetLength(), angle = 4 * Math.Atan(bulge);
            Radius = c / (2 * Math.Abs(Math.Sin(angle / 2)));
            double toCenter = c / 2 / Math.Tan(angle / 2);
            Center = start + chord * 0.5 + n.CrossProduct(chord).Normalize() * toCenter;
            Normal = bulge < 0 ? -n : n;
        }

        public VertexInfo(VertexInfo o) { Type = o.Type; Radius = o.Radius; AbsError = o.AbsError; Center = o.Center == null ? null : new Point3d(o.Center); Normal = o.Normal == null ? null : new Vector3d(o.Normal); }

        public VertexInfoType Type { get; set; }
        public double Radius { get; set; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; }
        public double AbsError { get; set; } = 1e-5;
        internal bool IsArc => Type == VertexInfoType.kArcSegmentVertex;
    }

    /// <summary>Orders points along a direction.</summary>
    public class IPoint3dComparer : IComparer<Point3d>
    {
        readonly Vector3d _dir;
        public IPoint3dComparer(Vector3d dir) { _dir = dir; }
        public int Compare(Point3d a, Point3d b) => (a.x * _dir.x + a.y * _dir.y + a.z * _dir.z).CompareTo(b.x * _dir.x + b.y * _dir.y + b.z * _dir.z);
    }
}
