// Plain stand-in for the steel-detailing application's API: the polyline (contours of plates, notches,
// cross sections) with its real arithmetic. Vertex i's VertexInfo tells what runs from vertex i to the
// next one (a line or a circular arc); a single vertex with an arc is a full circle.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteel.Geometry
{
    public class Polyline3d : Curve3d
    {
        List<Point3d> _pts = new List<Point3d>();
        List<VertexInfo> _info = new List<VertexInfo>();

        public Polyline3d() : this(true) { }
        public Polyline3d(bool closed) { IsClosed = closed; }
        public Polyline3d(Polyline3d o) : this(o.Vertices, o.VertexInformation, o.IsClosed, true) { Deviation = o.Deviation; }
        public Polyline3d(Point3d[] points, VertexInfo[] info, bool closed, bool normalize) { CreateFrom(points, info, closed, normalize); }
        public Polyline3d(Point3d[] points, bool closed = true) : this(points, null, closed, true) { }

        public bool IsClosed { get; set; }
        public double Deviation { get; set; } = 0.1;
        public int VertexCount => _pts.Count;
        public Point3d[] Vertices => _pts.Select(p => new Point3d(p)).ToArray();
        public VertexInfo[] VertexInformation => _info.Select(i => new VertexInfo(i)).ToArray();
        public bool IsCircle => _pts.Count == 1 && _info[0].IsArc;
        public bool IsValid => IsCircle || _pts.Count >= 2;

        public void CreateFrom(Point3d[] points, VertexInfo[] info, bool closed, bool normalize)
        {
            _pts = points.Select(p => new Point3d(p)).ToList();
            _info = points.Select((p, i) => info != null && i < info.Length && info[i] != null ? new VertexInfo(info[i]) : new VertexInfo()).ToList();
            IsClosed = closed;
        }

        public void Append(Point3d p) => Append(p, null, false);
        public void Append(Point3d p, VertexInfo info) => Append(p, info, false);
        public void Append(Point3d p, VertexInfo info, bool checkDuplicate)
        {
            if (checkDuplicate && _pts.Count > 0 && _pts[_pts.Count - 1].IsEqualTo(p)) return;
            _pts.Add(new Point3d(p));
            _info.Add(info == null ? new VertexInfo() : new VertexInfo(info));
        }

        public bool GetVertexAt(int i, out Point3d p) { p = i >= 0 && i < _pts.Count ? new Point3d(_pts[i]) : null; return p != null; }

        /// <summary>Drops vertices equal to the one before them.</summary>
        public void Reinitialize(int dummy = 0)
        {
            for (int i = _pts.Count - 1; i > 0; i--)
                if (_pts[i].IsEqualTo(_pts[i - 1])) { _pts.RemoveAt(i); _info.RemoveAt(i); }
            if (IsClosed && _pts.Count > 2 && _pts[0].IsEqualTo(_pts[_pts.Count - 1])) { _pts.RemoveAt(_pts.Count - 1); _info.RemoveAt(_info.Count - 1); }
        }

        int SegCount => IsCircle ? 1 : IsClosed ? _pts.Count : _pts.Count - 1;

        Curve3d Segment(int i)
        {
            if (IsCircle) return new CircArc3d(_info[0].Center, _info[0].Normal, _info[0].Radius);
            Point3d a = _pts[i], b = _pts[(i + 1) % _pts.Count];
            return _info[i].IsArc ? (Curve3d)CircArc3d.FromCenter(_info[i].Center, _info[i].Normal, a, b) : new LineSeg3d(a, b);
        }

        public override IEnumerable<Curve3d> Segments() => Enumerable.Range(0, Math.Max(0, SegCount)).Select(Segment).ToList();
        public void GetCurves(out Curve3d[] curves) => curves = Segments().ToArray();
        public CompositeCurve3d GetCompositeCurve3d() => new CompositeCurve3d(Segments().ToArray());

        /// <summary>The vertices with points along the arcs, as a polygon.</summary>
        List<Point3d> Approx()
        {
            var res = new List<Point3d>();
            foreach (var s in Segments())
            {
                if (s is CircArc3d arc)
                    for (int k = 0; k < 64; k++) res.Add(arc.EvalPoint(arc.EndParam * k / 64));
                else res.Add(((LineSeg3d)s).StartPoint);
            }
            if (!IsClosed && _pts.Count > 0) res.Add(new Point3d(_pts.Last()));
            return res;
        }

        static Vector3d Newell(List<Point3d> p)
        {
            var n = new Vector3d();
            for (int i = 0; i < p.Count; i++)
            {
                Point3d a = p[i], b = p[(i + 1) % p.Count];
                n.Add(new Vector3d((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y)));
            }
            return n;
        }

        public Vector3d Normal
        {
            get
            {
                if (IsCircle) return new Vector3d(_info[0].Normal);
                var n = Newell(Approx());
                return n.IsZeroLength(new Tol(1e-12, 1e-12)) ? Vector3d.kZAxis : n.Normalize();
            }
        }

        /// <summary>The polygon of the vertices plus the circular segments the arcs add or take away.</summary>
        public double Area
        {
            get
            {
                if (IsCircle) return Math.PI * _info[0].Radius * _info[0].Radius;
                var n = Normal;
                double a = Math.Abs(Newell(_pts).DotProduct(n)) / 2;
                foreach (var arc in Segments().OfType<CircArc3d>())
                    a += Math.Sign(arc.Normal.DotProduct(n)) * arc.Radius * arc.Radius / 2 * (arc.EndParam - Math.Sin(arc.EndParam));
                return a;
            }
        }

        public Point3d GravityCenter
        {
            get
            {
                var p = Approx();
                var n = Normal;
                double total = 0; var c = new Vector3d();
                for (int i = 1; i + 1 < p.Count; i++)
                {
                    double a = (p[i] - p[0]).CrossProduct(p[i + 1] - p[0]).DotProduct(n) / 2;
                    total += a;
                    c.Add(((p[0] - Point3d.kOrigin) + (p[i] - Point3d.kOrigin) + (p[i + 1] - Point3d.kOrigin)) * (a / 3));
                }
                if (Math.Abs(total) < 1e-300) return p.Count == 0 ? Point3d.kOrigin : new Point3d(p.Average(q => q.x), p.Average(q => q.y), p.Average(q => q.z));
                return Point3d.kOrigin + c / total;
            }
        }

        public void GetExtents(out Point3d min, out Point3d max)
        {
            var p = Approx();
            min = new Point3d(p.Min(q => q.x), p.Min(q => q.y), p.Min(q => q.z));
            max = new Point3d(p.Max(q => q.x), p.Max(q => q.y), p.Max(q => q.z));
        }

        /// <summary>Point in polygon, in the polyline's plane.</summary>
        public bool IsInside(Point3d point)
        {
            var n = Normal; var u = n.GetPerpVector(); var v = n.CrossProduct(u);
            var p = Approx();
            double px = (point - p[0]).DotProduct(u), py = (point - p[0]).DotProduct(v);
            bool inside = false;
            for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
            {
                double xi = (p[i] - p[0]).DotProduct(u), yi = (p[i] - p[0]).DotProduct(v), xj = (p[j] - p[0]).DotProduct(u), yj = (p[j] - p[0]).DotProduct(v);
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        public bool IsInside(Polyline3d other) => other.Approx().All(IsInside);

        public bool IsEqualTo(Polyline3d o, Tol tol)
        {
            if (o == null || o.VertexCount != VertexCount || o.IsClosed != IsClosed) return false;
            for (int i = 0; i < _pts.Count; i++)
            {
                if (!_pts[i].IsEqualTo(o._pts[i], tol) || _info[i].IsArc != o._info[i].IsArc) return false;
                if (_info[i].IsArc && (Math.Abs(_info[i].Radius - o._info[i].Radius) > tol.EqualPoint || !_info[i].Center.IsEqualTo(o._info[i].Center, tol))) return false;
            }
            return true;
        }

        public override EntityType GetType() => EntityType.kPolyline3d;
        public override Point3d EvalPoint(double t) => Segment(Math.Max(0, Math.Min(SegCount - 1, (int)t))).EvalPoint(t - (int)t);
        public override double GetParamOf(Point3d p) => Nearest(p).Item2 + Nearest(p).Item1.GetParamOf(p) / (Nearest(p).Item1 is CircArc3d a ? a.EndParam : 1);
        public override Point3d GetClosestPointTo(Point3d p) => Nearest(p).Item1.GetClosestPointTo(p);
        public override Vector3d GetTangentVector(Point3d p) => Nearest(p).Item1.GetTangentVector(p);
        public override Curve3d Clone() => new Polyline3d(this);
        public override bool HasEndPoint(out Point3d p) { p = IsClosed || _pts.Count == 0 ? null : new Point3d(_pts.Last()); return p != null; }
        public override bool HasStartPoint(out Point3d p) { p = IsClosed || _pts.Count == 0 ? null : new Point3d(_pts[0]); return p != null; }
        Tuple<Curve3d, int> Nearest(Point3d p) => Segments().Select((s, i) => Tuple.Create(s, i)).OrderBy(s => s.Item1.GetClosestPointTo(p).DistanceTo(p)).First();

        public override Curve3d TransformBy(Matrix3d m)
        {
            foreach (var p in _pts) p.TransformBy(m);
            foreach (var i in _info.Where(i => i.IsArc)) { i.Center.TransformBy(m); i.Normal.TransformBy(m).Normalize(); i.Radius *= m.Scale; }
            return this;
        }

        /// <summary>Projects the vertices along a direction onto a plane (arcs keep their radius).</summary>
        public override Curve3d Project(Plane plane, Vector3d dir)
        {
            for (int i = 0; i < _pts.Count; i++) _pts[i] = _pts[i].Project(plane, dir);
            foreach (var i in _info.Where(i => i.IsArc))
            {
                i.Center = i.Center.Project(plane, dir);
                i.Normal = plane.Normal * Math.Sign(i.Normal.DotProduct(plane.Normal) == 0 ? 1 : i.Normal.DotProduct(plane.Normal));
            }
            return this;
        }

        public void Reverse()
        {
            int n = _pts.Count;
            if (n < 2) { if (IsCircle) _info[0].Normal.Negate(); return; }
            var info = new List<VertexInfo>();
            // segment j of the reversed polyline runs backwards along segment n-2-j (closed: wrapping)
            for (int j = 0; j < n; j++)
            {
                int k = IsClosed ? ((n - 2 - j) % n + n) % n : n - 2 - j;
                var vi = k >= 0 ? new VertexInfo(_info[k]) : new VertexInfo();
                if (vi.IsArc) vi.Normal.Negate();
                info.Add(vi);
            }
            _pts.Reverse();
            _info = info;
        }

        /// <summary>Offsets the closed contour in its plane: outwards by a positive distance. Returns the number
        /// of vertices, 0 when it cannot be done.</summary>
        public int Expand(double d)
        {
            if (IsCircle)
            {
                if (_info[0].Radius + d <= 0) return 0;
                _info[0].Radius += d;
                return 1;
            }
            int n = _pts.Count;
            if (n < 3) return 0;
            var normal = Normal;
            var segs = Segments().ToList();
            // outward side of each segment at its ends
            Vector3d OutAt(int s, Point3d p) => segs[s].GetTangentVector(p).CrossProduct(normal).Normalize();
            var moved = new Point3d[n];
            for (int i = 0; i < n; i++)
            {
                int prev = (i - 1 + n) % n;
                Vector3d a = OutAt(prev, _pts[i]), b = OutAt(i, _pts[i]);
                var bis = a + b;
                double c = bis.GetLength() / 2;
                if (c < 1e-9) return 0;
                moved[i] = _pts[i] + bis.Normalize() * (d / c);
            }
            for (int i = 0; i < n; i++)
            {
                if (!_info[i].IsArc) continue;
                bool convex = _info[i].Normal.DotProduct(normal) > 0;
                _info[i].Radius += convex ? d : -d;
                if (_info[i].Radius <= 0) return 0;
            }
            for (int i = 0; i < n; i++) _pts[i] = moved[i];
            return n;
        }
    }
}
