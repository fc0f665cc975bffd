/*
 * Splits an exchange-model poly beam into one straight or curved beam per consecutive pair of
 * points, creates those beams in Revit, and then extends the touching ends of neighbouring
 * segments. SetFromALDENOR builds the segment list for one instance, and CreateToRevit turns it
 * into Revit elements. Each created element is appended to a static list shared by all instances,
 * with a null after each poly beam. Once every poly beam has been created, AdjustCutBack must be
 * called: it walks that shared list inside one transaction and then empties it.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using Document = Autodesk.Revit.DB.Document;
using TransactionManager = Autodesk.AdvanceSteelLink.Application.Utils.TransactionManager;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
  public class RevitPolyBeam : RevitObject
  {
    /// <summary>
    /// Segment beams built by SetFromALDENOR for this instance only; CreateToRevit reads them.
    /// </summary>
    private List<GARRONOBeam> _ALDENORSegments;
    /// <summary>
    /// Static so that segments from every poly beam collect in one list until AdjustCutBack runs;
    /// null entries mark where one poly beam ends.
    /// </summary>
    private static List<Element> _RVTSegments;

    public RevitPolyBeam()
    {
      _ALDENORSegments = new List<GARRONOBeam>();
      // Only the first instance creates the list, so later instances keep the segments gathered
      // before them.
      if (_RVTSegments == null)
        _RVTSegments = new List<Element>();
    }

    public override IGREXObject GetALDENORObject(GARRONOModel model)
    {
      // Returns no object, so a poly beam adds nothing to an exported model.
      return null;
    }

    public override bool SetFromALDENOR(IGREXObject garronoObject)
    {
      base.SetFromALDENOR(garronoObject);

      var beam = (GARRONOPolyBeam)garronoObject;

      int nbOfPoints = ((IGREXPolyBeam)beam).NbOfPoints;

      var points = new List<Autodesk.AdvanceSteel.Geometry.Point3d>();
      var poly = new List<VertexInfo>();
      var normals = new List<Autodesk.AdvanceSteel.Geometry.Vector3d>();

      // Vertex i runs from point i to point (i+1) % n, so the last vertex wraps back to point 0;
      // the segment loop below never reads that closing vertex.
      for (int i = 0; i < nbOfPoints; i++)
      {
        var fromPoint = ((IGREXPolyBeam)beam).get_Point(i).ToPoint3d();
        var toPoint = ((IGREXPolyBeam)beam).get_Point((i + 1) % nbOfPoints).ToPoint3d();
        points.Add(fromPoint);

        var normal = ((IGREXPolyBeam)beam).get_SegmentNormal(i).ToVector3d();
        normals.Add(normal);

        var bulge = ((IGREXPolyBeam)beam).get_Bulge(i);

        var vertex = new VertexInfo(fromPoint, toPoint, normal, bulge, 1e-05);

        poly.Add(vertex);
      }

      double angle = 0;
      var direction = ((IGREXPolyBeam)beam).Normal.ToVector3d();

      // The roll angle is the angle from the poly beam normal to +Z, measured about the first
      // segment's direction; with fewer than two points it stays 0.
      if (nbOfPoints > 1)
      {
        var segmentDirection = points[1].Subtract(points[0]);
        segmentDirection.Normalize();
        var comp = new Autodesk.AdvanceSteel.Geometry.Vector3d(0, 0, 1);

        angle = direction.GetAngleTo(comp, segmentDirection);
      }

      // n points give n-1 segments, e.g. 3 points give 2 beams, and a single point gives none.
      for (int i = 0; i < nbOfPoints - 1; i++)
      {
        var startPoint = points[i];
        var endPoint = points[i + 1];

        var segment = new GARRONOBeam();
        ((IGREXBeam)segment).CADStart = startPoint.ToGeometryPoint();
        ((IGREXBeam)segment).CADEnd = endPoint.ToGeometryPoint();

        // The material is copied only when the TryCatch read yields a non-null value; level and
        // releases below follow the same pattern.
        var material = RevitLinkUtils.TryCatch(() => ((IGREXPolyBeam)beam).Material);
        if (material != null)
          ((IGREXBeam)segment).Material = material;

        var level = RevitLinkUtils.TryCatch(() => ((IGREXPolyBeam)beam).Level);
        if (level != null)
          ((IGREXBeam)segment).Level = level;

        ((IGREXBeam)segment).SectionStart = ((IGREXPolyBeam)beam).SectionStart;
        ((IGREXBeam)segment).SectionEnd = ((IGREXPolyBeam)beam).SectionEnd;
        ((IGREXBeam)segment).IsMirrored = ((IGREXPolyBeam)beam).IsMirrored;

        var beamNormal = normals[i];
        if (poly[i].Type == VertexInfo.VertexInfoType.ARC)
        {
          // The bulge is found as the vector from the chord midpoint to the arc midpoint. For a
          // 90° arc of radius 2, the arc midpoint lies 2 from the centre and the chord midpoint
          // lies 2·cos45° ≈ 1.414 from it, giving a bulge of about 0.586.
          var arc = new CircArc3d(poly[i].Center, poly[i].Normal, poly[i].Radius);

          var startRadius = startPoint.Subtract(poly[i].Center);
          var endRadius = endPoint.Subtract(poly[i].Center);
          double arcAngle = startRadius.GetAngleTo(endRadius, poly[i].Normal);
          // Rotating the start radius by half the swept angle points it at the arc midpoint, and
          // scaling it to the radius places it on the arc.
          startRadius = startRadius.RotateBy(arcAngle / 2, poly[i].Normal);
          startRadius.Normalize();
          var arcMiddle = new Autodesk.AdvanceSteel.Geometry.Point3d(poly[i].Center);
          startRadius *= poly[i].Radius;
          arcMiddle.Add(startRadius);

          var chordMiddle = new Autodesk.AdvanceSteel.Geometry.Point3d(startPoint);
          var chord = endPoint.Subtract(startPoint);
          double chordLength = chord.GetLength();
          chord.Normalize();
          chord *= chordLength / 2;
          chordMiddle.Add(chord);

          var bulgeVector = arcMiddle.Subtract(chordMiddle);
          ((IGREXBeam)segment).CADBulge = bulgeVector.ToGeometryVector();
          // Curved segments do not use the stored segment normal; instead, +Z is rolled by the
          // poly beam angle about the arc tangent at the start point.
          beamNormal = new Autodesk.AdvanceSteel.Geometry.Vector3d(0, 0, 1);
          var tangent = arc.GetTangentVector(startPoint);
          beamNormal = beamNormal.RotateBy(angle, tangent);
        }
        else
        {
          ((IGREXBeam)segment).CADBulge = new GARRONOGeometryVector();
        }

        ((IGREXBeam)segment).Normal = beamNormal.ToGeometryVector();

        var releaseStart = RevitLinkUtils.TryCatch(() => ((IGREXPolyBeam)beam).ReleaseStart);
        if (releaseStart != null)
          ((IGREXBeam)segment).ReleaseStart = releaseStart;

        var releaseEnd = RevitLinkUtils.TryCatch(() => ((IGREXPolyBeam)beam).ReleaseEnd);
        if (releaseEnd != null)
          ((IGREXBeam)segment).ReleaseEnd = releaseEnd;

        ((IGREXBeam)segment).ReferenceAxis = ((IGREXPolyBeam)beam).ReferenceAxis;
        ((IGREXObject4)segment).OffsetOnX = ((IGREXObject4)beam).OffsetOnX;
        ((IGREXObject4)segment).OffsetOnY = ((IGREXObject4)beam).OffsetOnY;

        _ALDENORSegments.Add(segment);
      }

      return true;
    }

    public override bool SetFromRevit(Document doc, Reference reference)
    {
      return base.SetFromRevit(doc, reference);
    }

    public override Element CreateToRevit(UIApplication app, Element element)
    {
      bool disableJoinOld = Settings.DisableJoin;
      // Joining is switched on while the segments are created, and the previous setting is
      // restored afterwards.
      Settings.DisableJoin = false;

      foreach (var beam in _ALDENORSegments)
      {
        var obj = RevitFactoryObject.GetObject((IGREXObject)beam, false);
        // Segments with no matching object type, or whose creation returns null, are skipped and
        // never reach the shared list.
        if (obj == null)
          continue;

        Element result = obj.CreateToRevit(app, null);
        if (result == null)
          continue;

        RevitPhases.ImportParameters(result, beam, app);
        ExtensibleStorage.StorageTableUtils.Insert(result, (IGREXObject)beam);

        _RVTSegments.Add(result);
      }

      // Separator so segments of different poly beams are not treated as adjacent
      _RVTSegments.Add(null);

      Settings.DisableJoin = disableJoinOld;

      return null;
    }

    public static void AdjustCutBack(Document doc)
    {
      // For each adjacent pair of family instances, the end of the first (index 1) and the start
      // of the second (index 0) are marked extended. Any pair that includes a null separator or a
      // non-family element fails the casts and is left alone.
      if (_RVTSegments != null)
      {
        TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R120"), () =>
        {
          for (int i = 0; i < _RVTSegments.Count - 1; i++)
          {
            var elemI = _RVTSegments[i];
            var elemJ = _RVTSegments[i + 1];

            var fi1 = elemI as FamilyInstance;
            var fi2 = elemJ as FamilyInstance;

            if (fi1 != null && fi2 != null)
            {
              var ext1 = fi1.ExtensionUtility;
              var ext2 = fi2.ExtensionUtility;
              if (ext1 != null && ext2 != null)
              {
                ext1.set_Extended(1, true);
                ext2.set_Extended(0, true);
              }
            }
          }

          // Regenerates once after all ends are set, so Revit recomputes the geometry before the
          // transaction commits.
          doc.Regenerate();
          return true;
        }, null);

        // Clearing the list stops the next import from pairing its segments with these ones.
        _RVTSegments.Clear();
      }
    }

    public override Autodesk.AdvanceSteelLink.Mapping.SyncObjectType SyncType
    {
      get
      {
        return Autodesk.AdvanceSteelLink.Mapping.SyncObjectType.Beam;
      }
    }
  }
}
