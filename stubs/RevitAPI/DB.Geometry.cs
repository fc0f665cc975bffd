// Stand-in for the host CAD application's API: points, vectors, transforms, lines, arcs and
// planes with their real arithmetic (internal units are feet, angles are radians).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class XYZ
  {
    public XYZ() { }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new ArgumentOutOfRangeException(nameof(index));

    public static XYZ Zero => new XYZ(0, 0, 0);
    public static XYZ BasisX => new XYZ(1, 0, 0);
    public static XYZ BasisY => new XYZ(0, 1, 0);
    public static XYZ BasisZ => new XYZ(0, 0, 1);

    public XYZ Add(XYZ v) => new XYZ(X + v.X, Y + v.Y, Z + v.Z);
    public XYZ Subtract(XYZ v) => new XYZ(X - v.X, Y - v.Y, Z - v.Z);
    public XYZ Multiply(double d) => new XYZ(X * d, Y * d, Z * d);
    public XYZ Divide(double d) => new XYZ(X / d, Y / d, Z / d);
    public XYZ Negate() => new XYZ(-X, -Y, -Z);
    public double DotProduct(XYZ v) => X * v.X + Y * v.Y + Z * v.Z;
    public XYZ CrossProduct(XYZ v) => new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
    public double GetLength() => Math.Sqrt(DotProduct(this));
    public double DistanceTo(XYZ p) => Subtract(p).GetLength();
    public bool IsZeroLength() => GetLength() < 1e-9;
    public XYZ Normalize()
    {
      double l = GetLength();
      return l < 1e-15 ? new XYZ(0, 0, 0) : Divide(l);
    }
    public bool IsAlmostEqualTo(XYZ v) => IsAlmostEqualTo(v, 1e-9);
    public bool IsAlmostEqualTo(XYZ v, double tolerance) => Subtract(v).GetLength() <= tolerance;
    /// <summary>Angle in [0, pi] between the two vectors.</summary>
    public double AngleTo(XYZ v)
    {
      double l = GetLength() * v.GetLength();
      if (l < 1e-15) return 0;
      return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
    }
    /// <summary>Angle in [0, 2 pi) from this vector to the given one, counterclockwise about the normal.</summary>
    public double AngleOnPlaneTo(XYZ right, XYZ normal)
    {
      double a = Math.Atan2(normal.Normalize().DotProduct(CrossProduct(right)), DotProduct(right));
      return a < 0 ? a + 2 * Math.PI : a;
    }

    public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
    public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
    public static XYZ operator -(XYZ a) => a.Negate();
    public static XYZ operator *(XYZ a, double d) => a.Multiply(d);
    public static XYZ operator /(XYZ a, double d) => a.Divide(d);

    public override string ToString() => $"({X:0.#########}, {Y:0.#########}, {Z:0.#########})";
  }

  public class UV
  {
    public UV() { }
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; }
    public double V { get; }
    public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
    public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
    public static UV operator *(double d, UV a) => new UV(a.U * d, a.V * d);
  }

  /// <summary>An affine transform: a point p maps to Origin + p.X BasisX + p.Y BasisY + p.Z BasisZ.</summary>
  public class Transform
  {
    private Transform(XYZ origin, XYZ x, XYZ y, XYZ z) { Origin = origin; BasisX = x; BasisY = y; BasisZ = z; }

    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }
    public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
    public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
    {
      XYZ k = axis.Normalize();
      Func<XYZ, XYZ> rot = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
      return new Transform(origin - rot(origin), rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
    }
    public static Transform CreateReflection(Plane plane)
    {
      XYZ n = plane.Normal.Normalize();
      Func<XYZ, XYZ> refl = v => v - n * (2 * v.DotProduct(n));
      return new Transform(n * (2 * plane.Origin.DotProduct(n)), refl(XYZ.BasisX), refl(XYZ.BasisY), refl(XYZ.BasisZ));
    }

    /// <summary>The frame of a curve: X along it from its start, Y horizontal, Z up as far as it can.</summary>
    internal static Transform CreateAlong(Curve curve)
    {
      XYZ x = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
      XYZ y = XYZ.BasisZ.CrossProduct(x);
      y = y.IsZeroLength() ? XYZ.BasisY : y.Normalize();
      return new Transform(curve.GetEndPoint(0), x, y, x.CrossProduct(y));
    }

    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
  }

  public class Plane : GeometryObject
  {
    private Plane(XYZ normal, XYZ origin) { Normal = normal; Origin = origin; }
    public XYZ Normal { get; }
    public XYZ Origin { get; }

    public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal.Normalize(), origin);
  }

  public abstract class GeometryObject
  {
  }

  public abstract class Curve : GeometryObject
  {
    /// <summary>The reference to the curve inside its element, when it has one.</summary>
    public Reference Reference { get; internal set; }
    public virtual bool IsBound => true;
    public abstract XYZ GetEndPoint(int index);
    public abstract double Length { get; }
    /// <summary>The point at a parameter; a normalized parameter runs from 0 at the start to 1 at the end.</summary>
    public abstract XYZ Evaluate(double parameter, bool normalized);
    public abstract Curve CreateTransformed(Transform transform);
    public abstract Curve CreateReversed();
    public abstract IList<XYZ> Tessellate();
  }

  public class Line : Curve
  {
    private readonly XYZ _p0, _p1;
    private readonly bool _bound;
    private Line(XYZ p0, XYZ p1, bool bound) { _p0 = p0; _p1 = p1; _bound = bound; }

    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
    {
      // Revit rejects any line shorter than the application's short curve tolerance, which is far
      // larger than the 1e-6 used here, so very short lines that pass in this stub throw in Revit.
      if (endpoint1.IsAlmostEqualTo(endpoint2, 1e-6))
        throw new Exceptions.ArgumentsInconsistentException("Curve length is too small.");
      return new Line(endpoint1, endpoint2, true);
    }
    public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin + direction.Normalize(), false);

    public override bool IsBound => _bound;
    public XYZ Origin => _p0;
    public XYZ Direction => (_p1 - _p0).Normalize();
    public override XYZ GetEndPoint(int index) => index == 0 ? _p0 : index == 1 ? _p1 : throw new ArgumentOutOfRangeException(nameof(index));
    public override double Length => _p0.DistanceTo(_p1);
    public override XYZ Evaluate(double parameter, bool normalized) => normalized ? _p0 + (_p1 - _p0) * parameter : _p0 + Direction * parameter;
    public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(_p0), transform.OfPoint(_p1), _bound);
    public override Curve CreateReversed() => new Line(_p1, _p0, _bound);
    public override IList<XYZ> Tessellate() => new List<XYZ> { _p0, _p1 };
  }

  public class Arc : Curve
  {
    private Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
    {
      Center = center; Radius = radius; _start = start; _end = end; XDirection = xAxis.Normalize(); YDirection = yAxis.Normalize();
    }
    private readonly double _start, _end;

    public XYZ Center { get; }
    public double Radius { get; }
    public XYZ XDirection { get; }
    public XYZ YDirection { get; }
    public XYZ Normal => XDirection.CrossProduct(YDirection).Normalize();

    /// <summary>The arc through three points: start, end and a point on the arc between them.</summary>
    public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
    {
      XYZ a = end0 - pointOnArc, b = end1 - pointOnArc;
      XYZ axb = a.CrossProduct(b);
      if (axb.IsZeroLength()) throw new Exceptions.ArgumentsInconsistentException("The points are collinear.");
      XYZ center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * axb.DotProduct(axb));
      XYZ x = (end0 - center).Normalize();
      // turn the normal so that, counterclockwise from the start, the arc meets its middle point before its end
      XYZ normal = axb.Normalize();
      if (x.AngleOnPlaneTo(pointOnArc - center, normal) > x.AngleOnPlaneTo(end1 - center, normal)) normal = normal.Negate();
      XYZ y = normal.CrossProduct(x);
      double r = end0.DistanceTo(center);
      double endAngle = x.AngleOnPlaneTo(end1 - center, normal);
      return new Arc(center, r, 0, endAngle, x, y);
    }
    /// <summary>
    /// This stub normalizes the axes and takes the radius and angles as given, while Revit throws
    /// when an axis is not of unit length, the axes are not orthogonal, or the end angle does not
    /// exceed the start angle.
    /// </summary>
    public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) => new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);

    private XYZ At(double angle) => Center + XDirection * (Radius * Math.Cos(angle)) + YDirection * (Radius * Math.Sin(angle));
    public override XYZ GetEndPoint(int index) => index == 0 ? At(_start) : index == 1 ? At(_end) : throw new ArgumentOutOfRangeException(nameof(index));
    public override double Length => Radius * (_end - _start);
    public override XYZ Evaluate(double parameter, bool normalized) => At(normalized ? _start + (_end - _start) * parameter : parameter);
    public override Curve CreateTransformed(Transform transform)
    {
      XYZ x = transform.OfVector(XDirection), y = transform.OfVector(YDirection);
      return new Arc(transform.OfPoint(Center), Radius * x.GetLength(), _start, _end, x, y);
    }
    public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));
    public override IList<XYZ> Tessellate()
    {
      var points = new List<XYZ>();
      // The points come at most pi/18 (10 degrees) of arc apart, with at least two segments. Revit
      // spaces its tessellation by its own tolerance, so point counts differ from the host.
      int n = Math.Max(2, (int)Math.Ceiling((_end - _start) / (Math.PI / 18)));
      for (int i = 0; i <= n; i++) points.Add(Evaluate((double)i / n, true));
      return points;
    }
  }
}

namespace Autodesk.Revit.DB
{
  public class CurveArray : IEnumerable<Curve>
  {
    private readonly List<Curve> _curves = new List<Curve>();
    public int Size => _curves.Count;
    public bool IsEmpty => _curves.Count == 0;
    public Curve get_Item(int index) => _curves[index];
    public void Append(Curve curve) => _curves.Add(curve);
    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class CurveArrArray : IEnumerable<CurveArray>
  {
    private readonly List<CurveArray> _arrays = new List<CurveArray>();
    public bool IsEmpty => _arrays.Count == 0;
    public void Append(CurveArray curveArray) => _arrays.Add(curveArray);
    public IEnumerator<CurveArray> GetEnumerator() => _arrays.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>A chain of curves, each starting where the one before ends.</summary>
  public class CurveLoop : IEnumerable<Curve>
  {
    private readonly List<Curve> _curves = new List<Curve>();

    public static CurveLoop Create(IList<Curve> curves)
    {
      var loop = new CurveLoop();
      foreach (var c in curves) loop.Append(c);
      return loop;
    }

    public void Append(Curve curve)
    {
      if (_curves.Count > 0 && !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
        throw new Exceptions.ArgumentException("The curve does not start where the loop ends.");
      _curves.Add(curve);
    }

    public CurveLoopIterator GetCurveLoopIterator() => new CurveLoopIterator(_curves);
    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class CurveLoopIterator
  {
    private readonly List<Curve> _curves;
    private int _index = -1;
    internal CurveLoopIterator(List<Curve> curves) { _curves = curves; }
    public bool MoveNext() => ++_index < _curves.Count;
    public Curve Current => _curves[_index];
  }

  public class ReferenceArray
  {
    private readonly List<Reference> _references = new List<Reference>();
    public int Size => _references.Count;
    public void Append(Reference reference) => _references.Add(reference);
  }

  public class BoundingBoxXYZ
  {
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
  }

  public class BoundingBoxUV
  {
    public UV Min { get; set; } = new UV();
    public UV Max { get; set; } = new UV();
  }

  public class Outline
  {
    public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
    public XYZ MinimumPoint { get; set; }
    public XYZ MaximumPoint { get; set; }
  }

  public class Options
  {
    public bool ComputeReferences { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
    public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
  }

  /// <summary>The geometry of an element: curves it is drawn with; solids are not computed here.</summary>
  public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
  {
    private readonly List<GeometryObject> _objects;
    internal GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
    public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class GeometryInstance : GeometryObject
  {
    private readonly GeometryElement _symbolGeometry;
    internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { _symbolGeometry = symbolGeometry; Transform = transform; }
    public Transform Transform { get; }
    public GeometryElement GetSymbolGeometry() => _symbolGeometry;
    public GeometryElement GetInstanceGeometry() =>
      new GeometryElement(_symbolGeometry.Select(g => g is Curve c ? c.CreateTransformed(Transform) : g));
  }

  public class FaceArray : IEnumerable<Face>
  {
    private readonly List<Face> _faces = new List<Face>();
    public bool IsEmpty => _faces.Count == 0;
    public IEnumerator<Face> GetEnumerator() => _faces.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class EdgeArray : IEnumerable<Edge>
  {
    private readonly List<Edge> _edges = new List<Edge>();
    public int Size => _edges.Count;
    public Edge get_Item(int index) => _edges[index];
    public IEnumerator<Edge> GetEnumerator() => _edges.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class EdgeArrayArray : IEnumerable<EdgeArray>
  {
    private readonly List<EdgeArray> _loops = new List<EdgeArray>();
    public int Size => _loops.Count;
    public EdgeArray get_Item(int index) => _loops[index];
    [System.Runtime.CompilerServices.IndexerName("Loop")]
    public EdgeArray this[int index] => _loops[index];
    public IEnumerator<EdgeArray> GetEnumerator() => _loops.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>Solids, faces and edges are not computed here: elements give none, so these stay empty.</summary>
  public class Solid : GeometryObject
  {
    public FaceArray Faces { get; } = new FaceArray();
    /// <summary>
    /// This is always 0 here, where Revit gives the solid's real volume.
    /// </summary>
    public double Volume => 0;
  }

  public abstract class Face : GeometryObject
  {
    public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
    public Reference Reference { get; internal set; }
    /// <summary>
    /// This is always 0 here, where Revit gives the face's real area.
    /// </summary>
    public double Area => 0;
    /// <summary>
    /// This returns a new box with both corners at (0, 0), not the face's real parameter range as
    /// in Revit.
    /// </summary>
    public BoundingBoxUV GetBoundingBox() => new BoundingBoxUV();
    public abstract XYZ Evaluate(UV params_);
    public abstract XYZ ComputeNormal(UV point);
  }

  public class PlanarFace : Face
  {
    public XYZ Origin { get; internal set; } = XYZ.Zero;
    public XYZ FaceNormal { get; internal set; } = XYZ.BasisZ;
    public XYZ XVector { get; internal set; } = XYZ.BasisX;
    public XYZ YVector { get; internal set; } = XYZ.BasisY;
    public override XYZ Evaluate(UV params_) => Origin + XVector * params_.U + YVector * params_.V;
    public override XYZ ComputeNormal(UV point) => FaceNormal;
  }

  public class CylindricalFace : Face
  {
    public XYZ Origin { get; internal set; } = XYZ.Zero;
    public XYZ Axis { get; internal set; } = XYZ.BasisZ;
    /// <summary>
    /// These are fixed unit vectors that nothing sets. In Revit the radius vectors of a cylindrical
    /// face have the cylinder's radius as their length.
    /// </summary>
    private readonly XYZ[] _radius = { XYZ.BasisX, XYZ.BasisY };
    public XYZ get_Radius(int index) => _radius[index];
    public override XYZ Evaluate(UV params_) => Origin + _radius[0] * Math.Cos(params_.U) + _radius[1] * Math.Sin(params_.U) + Axis * params_.V;
    public override XYZ ComputeNormal(UV point) => (_radius[0] * Math.Cos(point.U) + _radius[1] * Math.Sin(point.U)).Normalize();
  }

  public class Edge : GeometryObject
  {
    private readonly Curve _curve;
    internal Edge(Curve curve) { _curve = curve; }
    public IList<XYZ> Tessellate() => _curve.Tessellate();
    /// <summary>
    /// The face argument is ignored and the stored curve is returned unchanged. Revit orients the
    /// returned curve to follow the given face's loop direction.
    /// </summary>
    public Curve AsCurveFollowingFace(Face faceForDir) => _curve;
  }
}
