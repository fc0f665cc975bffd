/*
 * Maps Revit grid elements to and from the exchange model's GARRONOGrid objects, each of which
 * holds a set of named grid lines. On export, SetFromRevit or the element constructor fills each
 * RevitGrid. InsertInDict, Validate and RearrangeLostAxes then group grids by m_AldenorId in a
 * static dictionary, and get_ALDENORObjects emits one model grid per non-zero id. On import,
 * SetFromALDENOR loads grid lines and uses ShouldIgnore to drop same-named duplicates above Z = 0;
 * CreateToRevit then builds a Revit grid from the first entry and adds view curves or extra grids
 * for the rest. Both static dictionaries are shared by all instances and keep their content until
 * Clear is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
  /// <summary>
  /// One Revit grid axis. The first m_SpecificViews entry serves as its main (Level 1) line;
  /// further entries hold the same axis as seen in other plan views or levels.
  /// </summary>
  public class RevitGrid : RevitObject
  {
    public override SyncObjectType SyncType => SyncObjectType.Grid;

    /// <summary>
    /// This is the Level 1 start point of the grid.
    /// </summary>
    public XYZ StartPoint
    {
      get
      {
        // Reads the first view entry, not the m_StartPoint field; that field is filled only by the
        // Revit element constructor and is what export and the parallel test use.
        if (m_SpecificViews.Count > 0)
          return m_SpecificViews[0]._startPoint;

        return null;
      }
      set
      {
        // The first assignment creates the entry and copies Label into its view name when Label is
        // already set, so Label and the view name match whichever is set first.
        if (m_SpecificViews.Count <= 0)
        {
          m_SpecificViews.Add(new AldenorToRevitAxis());

          if (!string.IsNullOrEmpty(Label))
            m_SpecificViews[0]._viewName = Label;
        }

        m_SpecificViews[0]._startPoint = value;
      }
    }

    /// <summary>
    /// This is the Level 1 end point of the grid.
    /// </summary>
    public XYZ EndPoint
    {
      get
      {
        if (m_SpecificViews.Count > 0)
          return m_SpecificViews[0]._endPoint;

        return null;
      }
      set
      {
        if (m_SpecificViews.Count <= 0)
        {
          m_SpecificViews.Add(new AldenorToRevitAxis());

          if (!string.IsNullOrEmpty(Label))
            m_SpecificViews[0]._viewName = Label;
        }

        m_SpecificViews[0]._endPoint = value;
      }
    }

    public string Label
    {
      get => m_Label;
      set
      {
        m_Label = value;

        // Fills the view name only while it is empty. A name already taken from a grid line is
        // kept, and Label can then differ from it.
        if (m_SpecificViews.Count > 0 && string.IsNullOrEmpty(m_SpecificViews[0]._viewName))
          m_SpecificViews[0]._viewName = value;
      }
    }

    /// <summary>
    /// Set by SetFromRevit for members of a multi-segment grid; GetALDENORObject then exports
    /// nothing for this axis.
    /// </summary>
    public bool IsMultiGrid { get; set; }

    public bool IsCurved { get; set; }

    /// <summary>
    /// This is the Level 1 line of the grid. It can have to be modified afterwards with the
    /// proper start height level.
    /// </summary>
    public Line AsLine
    {
      get
      {
        if (m_SpecificViews.Count > 0)
          return m_SpecificViews[0].AsLine;

        return null;
      }
      set
      {
        // Creates the first entry when none exists but, unlike the point setters, does not copy
        // Label into its view name.
        if (m_SpecificViews.Count <= 0)
          m_SpecificViews.Add(new AldenorToRevitAxis());

        m_SpecificViews[0].AsLine = value;
      }
    }

    /// <summary>
    /// Replaces an existing Revit grid with a new one along gridLine, which is given in meters. The
    /// new grid takes over the old grid's hidden state per view, its vertical extents, its storage
    /// link to hostObject and its name; the old grid is then deleted.
    /// </summary>
    public static void ReCreateGridAxis(UIApplication app, ADVANCEEXCHANGEMODELLib21.IGREXGridLine gridLine, ADVANCEEXCHANGEMODELLib21.IGREXObject hostObject, Autodesk.Revit.DB.Element element)
    {
      if (gridLine is null)
        return;

      Document doc = RevitLinkUtils.getActiveDocument(app);
      Autodesk.Revit.DB.Grid grid = null;

      try
      {
        string strOldName = element.Name;
        Autodesk.Revit.DB.Grid oldGrid = element as Autodesk.Revit.DB.Grid;

        if (gridLine != null)
        {
          // Exchange coordinates are in meters and Revit internal units are feet, hence the
          // conversion before the line is built.
          grid = Autodesk.Revit.DB.Grid.Create(doc, Line.CreateBound((gridLine.Start).ToXYZ().MeterToFeet(), (gridLine.End).ToXYZ().MeterToFeet()));
        }

        // handle visibility
        FilteredElementCollector collector = new FilteredElementCollector(doc);
        collector.OfClass(typeof(Autodesk.Revit.DB.ViewPlan));

        foreach (Autodesk.Revit.DB.ViewPlan view in collector)
        {
          // Skips only views that are both structural and engineering plans; all other plan views
          // are processed.
          if (view.ViewType != ViewType.EngineeringPlan || view.Discipline != ViewDiscipline.Structural)
          {
            // Failures are swallowed per view, so a single view that rejects a query or hide call
            // does not stop the remaining views.
            try
            {
              if (grid.CanBeVisibleInView(view))
              {
                if (oldGrid.IsHidden(view) || oldGrid.GetDatumExtentTypeInView(DatumEnds.End0, view) == DatumExtentType.ViewSpecific || oldGrid.GetDatumExtentTypeInView(DatumEnds.End1, view) == DatumExtentType.ViewSpecific)
                {
                  // The new grid is hidden only where the old one was hidden; where the old grid
                  // merely has view-specific extents, nothing is copied.
                  if (oldGrid.IsHidden(view))
                  {
                    List<ElementId> list = new List<ElementId>();
                    list.Add(grid.Id);
                    view.HideElements(list);
                  }
                }
              }
            }
            catch (Exception)
            { }
          }
        }

        // Copies the old grid's Z range so the new grid spans the same levels.
        Outline bbOld = oldGrid.GetExtents();
        grid.SetVerticalExtents(bbOld.MinimumPoint.Z, bbOld.MaximumPoint.Z);

        // since we recreated it we need to set the aldenor related. and delete the old one
        StorageTableUtils.Insert(grid, hostObject);
        doc.Delete(oldGrid.Id);
        // The name is set only after the old grid is deleted, because Revit rejects a grid name
        // that another grid in the document already uses.
        grid.Name = strOldName;
      }
      catch (Exception)
      {
        // Removes the half-built replacement so that the document is left with the original grid
        // only.
        if (grid != null && grid.IsValidObject && element != null && element.IsValidObject)
          doc.Delete(grid.Id);
      }
    }

    /// <summary>
    /// Keyed by m_AldenorId, where 0 means no id yet. Each value pairs the model grid (null until
    /// one is created) with the Revit grids grouped under that id.
    /// </summary>
    private static Dictionary<int, KeyValuePair<ADVANCEEXCHANGEMODELLib21.GARRONOGrid, List<RevitGrid>>> s_dictAxesToGridsMapping = new Dictionary<int, KeyValuePair<ADVANCEEXCHANGEMODELLib21.GARRONOGrid, List<RevitGrid>>>();
    /// <summary>
    /// Keyed by axis name. Each value pairs the first RevitGrid seen with that name with the grid
    /// lines recorded for the name; ShouldIgnore uses it to detect duplicates.
    /// </summary>
    private static Dictionary<string, KeyValuePair<RevitGrid, List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>>> s_dictPresentAxes = new Dictionary<string, KeyValuePair<RevitGrid, List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>>>();

    /// <summary>
    /// Per-view or per-level segments of this axis, in feet. The properties above and CreateToRevit
    /// treat index 0 as the main line.
    /// </summary>
    private List<AldenorToRevitAxis> m_SpecificViews = new List<AldenorToRevitAxis>();
    public string m_Label;
    /// <summary>
    /// Set only by the Revit element constructor, with Z forced to 0. IsBaseLevel, IsParallelWith
    /// and get_ALDENORObjects depend on these.
    /// </summary>
    private XYZ m_StartPoint;
    private XYZ m_EndPoint;
    /// <summary>
    /// Zero means this axis has no model grid id yet; InsertInDict assigns one when it is given a
    /// model.
    /// </summary>
    private int m_AldenorId;

    private ElementId m_ElementId;

    /// <summary>
    /// A single axis segment in feet, with the name of its line and an optional level it is bound
    /// to.
    /// </summary>
    public class AldenorToRevitAxis
    {
      public XYZ _startPoint;
      public XYZ _endPoint;
      public string _viewName;
      /// <summary>
      /// When set, AsLine moves both endpoints to this level's elevation.
      /// </summary>
      Level m_Level;

      public AldenorToRevitAxis()
      {
        _startPoint = new XYZ(0.0, 0.0, 0.0);
        _endPoint = new XYZ(0.0, 0.0, 0.0);
        _viewName = string.Empty;
        m_Level = null;
      }

      /// <summary>
      /// The name comes from the line, and coordinates are converted from meters to feet; no level
      /// is bound.
      /// </summary>
      public AldenorToRevitAxis(ADVANCEEXCHANGEMODELLib21.IGREXGridLine gridLine)
      {
        _viewName = gridLine.Name;
        _startPoint = gridLine.Start.ToXYZ().MeterToFeet();
        _endPoint = gridLine.End.ToXYZ().MeterToFeet();
      }

      public Line AsLine
      {
        get
        {
          // Snaps Z to the bound level before the line is built, so the returned line lies at that
          // level's elevation.
          VerifyBoundToLevel();

          // Line.CreateBound throws on coincident endpoints, so a degenerate segment yields null
          // instead.
          if (_startPoint.IsAlmostEqualTo(_endPoint))
            return null;

          return Line.CreateBound(_startPoint, _endPoint);
        }
        set
        {
          // A null line resets both points to the origin, which makes the getter return null from
          // then on.
          if (value != null)
          {
            _startPoint = value.GetEndPoint(0);
            _endPoint = value.GetEndPoint(1);

            // Applies the level right away. SetFromRevit sets ViewLevel before AsLine, so the
            // stored points end up at that level's elevation.
            VerifyBoundToLevel();
          }
          else
          {
            _startPoint = new XYZ(0,0,0);
            _endPoint = new XYZ(0, 0, 0);
          }
        }
      }

      /// <summary>
      /// Projects the segment onto Z = 0; for example, (0,0,3)-(10,0,3) becomes (0,0,0)-(10,0,0).
      /// Used by CreateToRevit to build non-base-level grids at ground height.
      /// </summary>
      public Line AsLine0
      {
        get
        {
          // When both ends are already at zero, this defers to AsLine, which can still move them
          // to a bound level's elevation.
          if (_startPoint.Z == 0.0 && _endPoint.Z == 0.0)
            return AsLine;

          XYZ startPointAsLevel0 = new XYZ(_startPoint.X, _startPoint.Y, 0.0);
          XYZ endPointAsLevel0 = new XYZ(_endPoint.X, _endPoint.Y, 0.0);

          if (startPointAsLevel0.IsAlmostEqualTo(endPointAsLevel0))
            return null;

          return Line.CreateBound(startPointAsLevel0, endPointAsLevel0);
        }
      }

      private void VerifyBoundToLevel()
      {
        // Only the start Z is compared, but both ends are moved. With a level at 12.0 and a start
        // Z of 10.0, both points get Z = 12.0.
        if (m_Level != null && _startPoint.Z != m_Level.Elevation)
        {
          _startPoint = new XYZ(_startPoint.X, _startPoint.Y, m_Level.Elevation);
          _endPoint = new XYZ(_endPoint.X, _endPoint.Y, m_Level.Elevation);
        }
      }

      public Level ViewLevel
      {
        get { return m_Level; }
        set { m_Level = value; }
      }

      /// <summary>
      /// Returns the segment raised to the view's top clip plane, and only when the view's level
      /// elevation exactly equals the bound level's elevation. With Z = 12 and an offset of 7.5,
      /// the line sits at 19.5. Otherwise it returns null.
      /// </summary>
      public Line AsLineForView(ViewPlan view)
      {
        Line lineToReturn = null;

        if (ViewLevel != null)
        {
          if (view.GenLevel.Elevation == ViewLevel.Elevation)
          {
            ViewRange viewRange = view.GetViewRange();
            double viewOffset = viewRange.GetOffset(PlanViewPlane.TopClipPlane);

            lineToReturn = Line.CreateBound(
              new XYZ(_startPoint.X, _startPoint.Y, _startPoint.Z + viewOffset),
              new XYZ(_endPoint.X, _endPoint.Y, _endPoint.Z + viewOffset));
          }
        }

        return lineToReturn;
      }

      /// <summary>
      /// Same lift as AsLineForView, but it needs no bound level: it applies when the line's start
      /// Z exactly equals the view's level elevation, and otherwise returns null.
      /// </summary>
      public static Line TryConvertToViewLine(Line inputLine, ViewPlan view)
      {
        Line convertedLineToReturn = null;

        if (inputLine != null && view != null)
        {
          var startPoint = inputLine.GetEndPoint(0);
          var endPoint = inputLine.GetEndPoint(1);

          ViewRange viewRange = view.GetViewRange();
          double viewOffset = viewRange.GetOffset(PlanViewPlane.TopClipPlane);

          if (startPoint.Z == view.GenLevel.Elevation)
          {
            convertedLineToReturn = Line.CreateBound(
              new XYZ(startPoint.X, startPoint.Y, startPoint.Z + viewOffset),
              new XYZ(endPoint.X, endPoint.Y, endPoint.Z + viewOffset));
          }
        }

        return convertedLineToReturn;
      }

    }

    public RevitGrid()
    {
      IsMultiGrid = false;
    }

    /// <summary>
    /// Builds an export record from a Revit grid. Only straight grids are read; their endpoints are
    /// flattened to Z = 0, and the stored model id is looked up by the element's UniqueId.
    /// </summary>
    public RevitGrid(Autodesk.Revit.DB.Grid element)
    {
      if (element != null && element.Curve != null && element.Curve is Line)
      {
        var start = element.Curve.GetEndPoint(0);
        m_StartPoint = new XYZ(start.X, start.Y, 0);

        var end = element.Curve.GetEndPoint(1);
        m_EndPoint = new XYZ(end.X, end.Y, 0);

        m_Label = element.Name;
        IsMultiGrid = false;
        m_ElementId = element.Id;
        IsCurved = false;

        m_AldenorId = StorageTableUtils.GetValue(element.UniqueId);
      }
      else
      {
        // For non-line curves, the grid gets the "Invalid: " label and origin points, and IsCurved
        // is true only for an arc. m_ElementId stays unset and m_AldenorId stays 0.
        IsCurved = element != null && element.Curve != null && element.Curve is Arc;
        IsMultiGrid = false;
        m_EndPoint = new XYZ(0,0,0);
        m_StartPoint = new XYZ(0, 0, 0);
        m_Label = "Invalid: " + (element != null ? element.Name : "null");
      }
      
    }

    /// <summary>
    /// Empties the recorded grid-line lists, then both static dictionaries. Call this between runs,
    /// because the dictionaries otherwise carry axes over.
    /// </summary>
    public static void Clear()
    {
      foreach (var kvPair in s_dictPresentAxes.Values)
      {
        if (kvPair.Value != null)
          kvPair.Value.Clear();
      }

      s_dictAxesToGridsMapping.Clear();
      s_dictPresentAxes.Clear();
    }

    /// <summary>
    /// Insert a ALDENOR grid axis into the dict that will become the model axis
    /// </summary>
    public static void InsertInDict(RevitGrid gridAxis, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
    {
      // have the revit aldenor in our list. ALDENOR id > 0 means we did some export with it.
      bool bhasAldenorId = s_dictAxesToGridsMapping.Keys.Contains(gridAxis.m_AldenorId);

      // The condition below creates a model grid only when a model is given and either the axis
      // has no id, or its id is known but its slot has no model grid yet. A call with a null model
      // only files the axis under its current id.
      ADVANCEEXCHANGEMODELLib21.GARRONOGrid garronoAxisGrid = null;

      // Recreate the ALDENOR id if necessary. When importing into a different model save aldenor ids might not match
      // (0 means it wasn't created yet
      if (model != null && ((gridAxis.m_AldenorId > 0 && bhasAldenorId == true && s_dictAxesToGridsMapping[gridAxis.m_AldenorId].Key == null) || gridAxis.m_AldenorId == 0))
      {
        garronoAxisGrid = new ADVANCEEXCHANGEMODELLib21.GARRONOGrid();
        // SetALDENORId is called only when the Revit element is still in the active document; the
        // new id is taken from the grid in either case.
        Autodesk.Revit.DB.Element e = Utils.RevitLinkUtils.getActiveDocument(Utils.RevitLinkUtils.App).GetElement(gridAxis.m_ElementId);

        if (e != null)
          StorageTableUtils.SetALDENORId(new Reference(e), garronoAxisGrid, model);

        gridAxis.m_AldenorId = garronoAxisGrid.ID;
        // The id has just changed, so presence in the dictionary is checked again for the new key.
        bhasAldenorId = s_dictAxesToGridsMapping.Keys.Contains(gridAxis.m_AldenorId);
      }

      // A new id gets its own slot. An existing slot keeps its list of Revit grids and receives
      // the newly created model grid.
      if (!bhasAldenorId)
        s_dictAxesToGridsMapping.Add(gridAxis.m_AldenorId, new KeyValuePair<ADVANCEEXCHANGEMODELLib21.GARRONOGrid, List<RevitGrid>>(garronoAxisGrid, new List<RevitGrid>()));
      else if (garronoAxisGrid != null)
        s_dictAxesToGridsMapping[gridAxis.m_AldenorId] = new KeyValuePair<ADVANCEEXCHANGEMODELLib21.GARRONOGrid, List<RevitGrid>>(garronoAxisGrid, s_dictAxesToGridsMapping[gridAxis.m_AldenorId].Value);

      // The same RevitGrid instance is listed at most once per id, because Validate and
      // RearrangeLostAxes can insert it again.
      if (!s_dictAxesToGridsMapping[gridAxis.m_AldenorId].Value.Contains(gridAxis))
      {
        s_dictAxesToGridsMapping[gridAxis.m_AldenorId].Value.Add(gridAxis);
      }

      // The first labelled axis claims its name, together with an empty placeholder line. The list
      // therefore starts with one entry, and ShouldIgnore treats any later overlapping line of the
      // same name as a duplicate once a second entry is added.
      if (!(string.IsNullOrEmpty(gridAxis.Label)) && !(s_dictPresentAxes.Keys.Contains(gridAxis.Label)))
      {
        s_dictPresentAxes.Add(gridAxis.Label, new KeyValuePair<RevitGrid, List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>>(gridAxis, new List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>()));
        s_dictPresentAxes[gridAxis.Label].Value.Add(new ADVANCEEXCHANGEMODELLib21.GARRONOGridLine());
      }
    }

    /// <summary>
    /// Verify if this Revit axis is the correct one that should be exported.
    /// Usually there are other axes from other levels that are parallel with us. Usually those are merged into one
    /// in advance steel. But not all the time and need to verify if the parallel axis is overlapping with our axis.
    /// </summary>
    /// <param name="accuracy">This is the accuracy. 0 = exact. 0.2 = maximum distance that we consider lines belonging to the same axis</param>
    public void Validate(double accuracy = 0)
    {
      // first verify our parallel axis. if there are any parallel but the distance between them is too big then it probably doesn't belong into our ALDENOR collection
      if (this.m_AldenorId > 0 && s_dictAxesToGridsMapping.Keys.Contains(m_AldenorId))
      {
        // Remembered before the loop so that removal below is attempted only when this axis is
        // actually in its group.
        bool bExisting = s_dictAxesToGridsMapping[m_AldenorId].Value.Contains(this);
        RevitGrid otherParallelAxis = null;

        // Only the first other member of the group is compared; the rest are not checked.
        foreach (RevitGrid axis in s_dictAxesToGridsMapping[m_AldenorId].Value)
        {
          if (axis != this)
          {
            otherParallelAxis = axis;
            break;
          }
        }

        // IsParallelWith compares directions only, within accuracy. If the directions differ, this
        // axis leaves the group and its id is reset to 0.
        if (otherParallelAxis != null && !IsParallelWith(otherParallelAxis, accuracy))
        {
          if (bExisting)
            s_dictAxesToGridsMapping[m_AldenorId].Value.Remove(this);

          m_AldenorId = 0;
        }
      }

      // With a null model, no new grid is created. An axis reset to 0 lands in the id-0 slot,
      // where RearrangeLostAxes picks it up; otherwise it is re-added to its group without
      // duplication.
      InsertInDict(this, null);
    }

    /// <summary>
    /// Verify all present axes in the dict if they are attached to the right grid axis. Call this function once all axes were gathered to have the dict ready
    /// for the exporting.
    /// </summary>
    public static void RearrangeLostAxes(ADVANCEEXCHANGEMODELLib21.GARRONOModel model, Document doc)
    {
      // insert into the correct dict slot those elements which have the parallel gridAxis alright ( < tolerance) but weren't inserted into the dict before
      if (s_dictAxesToGridsMapping.Keys.Contains(0))
      {
        List<RevitGrid> allRvtAxesAldenorIdZero = new List<RevitGrid>();

        // create new dict entries for those axes that weren't inserted with proper aldenor id
        foreach (RevitGrid axis in s_dictAxesToGridsMapping[0].Value)
        {
          // Forcing the id to 0 makes InsertInDict create a fresh model grid and id for the axis
          // when a model is passed.
          axis.m_AldenorId = 0;
          Element element = doc.GetElement(axis.m_ElementId);

          // Axes whose element is no longer a grid in doc stay in the id-0 slot, which is never
          // exported.
          if (element != null && element is Autodesk.Revit.DB.Grid)
          {
            InsertInDict(axis, model);
            allRvtAxesAldenorIdZero.Add(axis);
          }
        }

        // Removal happens after the loop because removing from the id-0 list while iterating over
        // it would throw.
        foreach (RevitGrid axis in allRvtAxesAldenorIdZero)
        {
          try
          {
            s_dictAxesToGridsMapping[0].Value.Remove(axis);
          }
          catch (Exception)
          {}
        }
      }
    }
    /// <summary>
    /// Create the model axes from the gathered Revit grids and add them into the model.
    /// </summary>
    public static List<ADVANCEEXCHANGEMODELLib21.IGREXObject> get_ALDENORObjects(ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
    {
      List<ADVANCEEXCHANGEMODELLib21.IGREXObject> axisGrids = new List<ADVANCEEXCHANGEMODELLib21.IGREXObject>();

      // Slot 0 is skipped whether or not it has members. Axes without an id never produce a model
      // grid.
      foreach (int id in s_dictAxesToGridsMapping.Keys)
      {
        // axes without a aldenor id are not exported
        if (id == 0)
        {
          if (s_dictAxesToGridsMapping[id].Value.Count == 0)
            continue;
        }
        else
        {
          ADVANCEEXCHANGEMODELLib21.GARRONOGrid grid = s_dictAxesToGridsMapping[id].Key;

          // The slot has Revit grids but no model grid yet, so one is made here with the id of its
          // first member.
          if (grid is null)
          {
            grid = new ADVANCEEXCHANGEMODELLib21.GARRONOGrid();
            grid.ID = s_dictAxesToGridsMapping[id].Value.First().m_AldenorId;
          }

          // Each grouped Revit grid adds one X line built from its flattened endpoints, converted
          // back from feet to meters and named after its label.
          foreach (RevitGrid rvtAxis in s_dictAxesToGridsMapping[id].Value)
          {
            ADVANCEEXCHANGEMODELLib21.GARRONOGridLine gridLine = new ADVANCEEXCHANGEMODELLib21.GARRONOGridLine();

            gridLine.Start = rvtAxis.m_StartPoint.FeetToMeter().ToGeometryPoint();
            gridLine.End = rvtAxis.m_EndPoint.FeetToMeter().ToGeometryPoint();
            gridLine.Name = rvtAxis.Label;

            //if we have x and y axes for one grid line we only need one so just skip the seconday stuff since its only compartison made
            //by the receiving software.
            grid.AddGridLineX(gridLine);
          }

          model.AddObject(grid);
        }
      }

      return axisGrids;
    }

    public override ADVANCEEXCHANGEMODELLib21.IGREXObject GetALDENORObject(ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
    {
      ADVANCEEXCHANGEMODELLib21.GARRONOGrid garronoAxisGrid = new ADVANCEEXCHANGEMODELLib21.GARRONOGrid();

      // Info is copied before the multi-grid check, but for multi-grids the object is neither
      // added to the model nor returned.
      SetInfo(garronoAxisGrid);

      if (IsMultiGrid == true)
        return null;

      // additional views grid lines - just manage the grids on the unique views. do NOT export level grids inside the element as separate entities!
      if (m_SpecificViews != null && m_SpecificViews.Count > 0)
      {
        // Every per-view segment becomes an X line on the same model grid under this axis's label,
        // so levels are not exported as separate grids.
        foreach (AldenorToRevitAxis specView in m_SpecificViews)
        {
          ADVANCEEXCHANGEMODELLib21.GARRONOGridLine gridLine = new ADVANCEEXCHANGEMODELLib21.GARRONOGridLine();

          gridLine.Start = specView._startPoint.FeetToMeter().ToGeometryPoint();
          gridLine.End = specView._endPoint.FeetToMeter().ToGeometryPoint();
          gridLine.Name = this.Label;
          garronoAxisGrid.AddGridLineX(gridLine);
        }
      }

      model.AddObject(garronoAxisGrid);
      return garronoAxisGrid;
    }

    public override bool SetFromALDENOR(ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject)
    {
      base.SetFromALDENOR(garronoObject);

      ADVANCEEXCHANGEMODELLib21.GARRONOGrid garronoGrid = (ADVANCEEXCHANGEMODELLib21.GARRONOGrid)garronoObject;
      // A model grid with no lines is rejected.
      if (garronoGrid.NbOfXGridLines <= 0 && garronoGrid.NbOfYGridLines <= 0)
        return false;

      m_AldenorId = garronoGrid.ID;
      ADVANCEEXCHANGEMODELLib21.GARRONOGridLine gridLine = null;
      List<ADVANCEEXCHANGEMODELLib21.GARRONOGridLine> allGridLines = new List<ADVANCEEXCHANGEMODELLib21.GARRONOGridLine>();
      
      // The name source is the first X line, or the first Y line when no X lines exist; lines from
      // both directions are gathered together.
      if (garronoGrid.NbOfXGridLines >= 1)
      {
        gridLine = garronoGrid.get_GridLineX(0);

        for (int i = 0; i < garronoGrid.NbOfXGridLines; i++)
        {
          allGridLines.Add(garronoGrid.get_GridLineX(i));
        }
      }

      if (garronoGrid.NbOfYGridLines >= 1)
      {
        int j = 0;

        if (gridLine is null)
          gridLine = garronoGrid.get_GridLineY(0);

        for (; j < garronoGrid.NbOfYGridLines; j++)
        {
          var ygrid = garronoGrid.get_GridLineY(j);

          allGridLines.Add(ygrid);
          m_SpecificViews.Add(new AldenorToRevitAxis(ygrid));
        }
      }
      
      // Whatever the list holds at this point is discarded, so its final content comes only from
      // the filtered lines below.
      if (m_SpecificViews == null)
        m_SpecificViews = new List<AldenorToRevitAxis>();
      else if (m_SpecificViews.Count > 0)
        m_SpecificViews.Clear();

      // The views are empty here, so setting Label does not touch any view name.
      Label = gridLine.Name;

      var remainingGridsToAdd = new List<AldenorToRevitAxis>();

      if (allGridLines.Count > 0)
      {
        foreach (var glx in allGridLines)
        {
          // ShouldIgnore records the first line of each name against this object. Later lines of
          // the same name are dropped when they are above Z = 0 and overlap an axis already
          // recorded.
          if (!ShouldIgnore(glx, this))
          {
            var rvtViewSpec = new AldenorToRevitAxis(glx);
            remainingGridsToAdd.Add(rvtViewSpec);
          }
        }

        m_SpecificViews.Clear();

        m_SpecificViews.AddRange(remainingGridsToAdd);
      }

      return true;
    }

    public override bool SetFromRevit(Document doc, Reference reference)
    {
      base.SetFromRevit(doc, reference);

      Element element = doc.GetElement(reference);

      if (element == null || !(element is Autodesk.Revit.DB.Grid))
        return false;

      Autodesk.Revit.DB.Grid gridAxis = element as Autodesk.Revit.DB.Grid;

      // An id greater than 0 means the grid belongs to a multi-segment grid. It is flagged and
      // rejected here, and GetALDENORObject then returns null for it.
      var multiSegmentGridId = Autodesk.Revit.DB.MultiSegmentGrid.GetMultiSegementGridId(gridAxis);

      if(multiSegmentGridId.Value > 0)
      {
        this.IsMultiGrid = true;

        return false;
      }

      // export straight lines only
      if (gridAxis.IsCurved || !(gridAxis.Curve is Line))
        return false;

      Label = gridAxis.Name;

      m_SpecificViews = new List<AldenorToRevitAxis>();

      // try to find all structure plans this object presents to
      List<ViewPlan> StructureViewsForLevels = RevitStructureLevelViews.GetStructureViewsForLevels(doc);
      
      if (StructureViewsForLevels.Count > 0)
      {
        Label = gridAxis.Name;

        for (int i = 0; i < StructureViewsForLevels.Count; ++i)
        {
          ViewPlan curView = StructureViewsForLevels[i];

          // Views where the grid cannot appear or is hidden contribute no segment.
          if ((!gridAxis.CanBeVisibleInView(curView)) || gridAxis.IsHidden(curView))
            continue;

          var curvesToView = gridAxis.GetCurvesInView(DatumExtentType.ViewSpecific, curView);

          AldenorToRevitAxis specializedView = new AldenorToRevitAxis();
          // The level is set before AsLine so that the setter moves the stored points to the
          // level's elevation.
          specializedView.ViewLevel = curView.GenLevel;
          specializedView.AsLine = (Line)curvesToView.First();

          m_SpecificViews.Add(specializedView);
        }
      }

      return true;
    }

    /// <summary>
    /// Check if a start and end aldenor axis are overlapping each other
    /// </summary>
    public bool IsOverlappingOnBaseLevel(AldenorToRevitAxis gridAxisFile)
    {
      // Compares X and Y exactly in either direction and ignores Z. For example, (0,0)-(10,0)
      // matches (10,0)-(0,0). No tolerance is applied.
      if ((m_StartPoint != null && m_EndPoint != null))
      {
        return (m_StartPoint.X == gridAxisFile._startPoint.X && m_StartPoint.Y == gridAxisFile._startPoint.Y
          && m_EndPoint.X == gridAxisFile._endPoint.X && m_EndPoint.Y == gridAxisFile._endPoint.Y)
          || (m_StartPoint.X == gridAxisFile._endPoint.X && m_StartPoint.Y == gridAxisFile._endPoint.Y
          && m_EndPoint.X == gridAxisFile._startPoint.X && m_EndPoint.Y == gridAxisFile._startPoint.Y);
      }
      else
      {
        // Without flattened endpoints (an axis built by import), any per-view segment that matches
        // counts as an overlap.
        foreach (AldenorToRevitAxis baLevel in m_SpecificViews)
        {
          if ((baLevel._startPoint.X == gridAxisFile._startPoint.X && baLevel._startPoint.Y == gridAxisFile._startPoint.Y
            && baLevel._endPoint.X == gridAxisFile._endPoint.X && baLevel._endPoint.Y == gridAxisFile._endPoint.Y)
            || (baLevel._startPoint.X == gridAxisFile._endPoint.X && baLevel._startPoint.Y == gridAxisFile._endPoint.Y
            && baLevel._endPoint.X == gridAxisFile._startPoint.X && baLevel._endPoint.Y == gridAxisFile._startPoint.Y))
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Ignore part of this file line if there are other Z lines that have the same name with it but also at Z = 0.
    /// Since we will import all lines at Z = 0, we don't need the other lines.
    /// </summary>
    /// <param name="gridAxisFile"></param>
    /// <param name="createdRevitObj"></param>
    public static bool ShouldIgnore(ADVANCEEXCHANGEMODELLib21.IGREXGridLine gridAxisFile, RevitGrid createdRevitObj = null)
    {
      // An unknown name is registered with the given object and line and kept; null or unnamed
      // lines are kept without being registered.
      if (gridAxisFile == null || (string.IsNullOrEmpty(gridAxisFile.Name)) || !(s_dictPresentAxes.Keys.Contains(gridAxisFile.Name)))
      {
        if (gridAxisFile != null && (!string.IsNullOrEmpty(gridAxisFile.Name)) && !(s_dictPresentAxes.Keys.Contains(gridAxisFile.Name)) && createdRevitObj != null)
        {
          s_dictPresentAxes.Add(gridAxisFile.Name, new KeyValuePair<RevitGrid, List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>>(createdRevitObj, new List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>()));
          s_dictPresentAxes[gridAxisFile.Name].Value.Add(gridAxisFile);
        }

        return false;
      }
      else if (gridAxisFile.Start.Z == 0 && gridAxisFile.End.Z == 0)
        return false;

      // Lines at Z = 0 were kept above. This branch handles elevated lines whose name is already
      // recorded.
      RevitGrid linkedRevitAxesFromLevel = s_dictPresentAxes[gridAxisFile.Name].Key;

      if (linkedRevitAxesFromLevel is null)
        return false;

      // An elevated line that overlaps the recorded axis in plan is stored, and it is ignored once
      // the name's list holds more than one entry. The placeholder added by InsertInDict counts
      // toward that total.
      if (linkedRevitAxesFromLevel.IsOverlappingOnBaseLevel(new AldenorToRevitAxis(gridAxisFile)))
      {
        if (s_dictPresentAxes[gridAxisFile.Name].Value != null)
        {
          if (!s_dictPresentAxes[gridAxisFile.Name].Value.Contains(gridAxisFile))
          {
            s_dictPresentAxes[gridAxisFile.Name].Value.Add(gridAxisFile);
          }

          return s_dictPresentAxes[gridAxisFile.Name].Value.Count > 1;
        }

        return false;
      }
      else
        return false;
    }

    /// <summary>
    /// Check if this Axis is parallel with another one
    /// </summary>
    public bool IsParallelWith(RevitGrid otherRvtGrid, double accuracy = 0)
    {
      bool bAreTheyParallel = false;
      
      // A negative tolerance is treated as its absolute value.
      if (accuracy < 0)
        accuracy = -accuracy;

      try
      {
        // Only grids lying at Z = 0 are compared; any other case yields false.
        if (otherRvtGrid != null && RevitGrid.IsBaseLevel(this) && RevitGrid.IsBaseLevel(otherRvtGrid))
        {
          XYZ otherPointStart = otherRvtGrid.m_StartPoint;
          XYZ otherPointEnd = otherRvtGrid.m_EndPoint;

          // Line.CreateBound throws for a zero-length segment, and the catch then leaves the
          // result false.
          Line otherAxisAsLine = Line.CreateBound(otherPointStart, otherPointEnd);
          Vector3d otherAxisAsVec = (otherPointEnd - otherPointStart).ToVector3d();
          // Checks direction only, with accuracy as both tolerances. Two parallel lines any
          // distance apart still count as parallel.
          bAreTheyParallel = (m_EndPoint - m_StartPoint).ToVector3d().IsParallelTo(otherAxisAsVec, new Tol(accuracy, accuracy));
        }
      }
      catch (Exception)
      { }

      return bAreTheyParallel;
    }

    public static bool IsBaseLevel(RevitGrid revitGrid)
    {
      // True only when both flattened endpoints have Z exactly 0.
      return revitGrid != null && revitGrid.m_StartPoint.Z == 0 && revitGrid.m_EndPoint.Z == 0;
    }

    /// <summary>
    /// Try find the closest level to start with (as heigh level)
    /// </summary>
    private static Level FindClosestLevel(List<ViewPlan> lstViews, AldenorToRevitAxis template)
    {
      Level levelToUse = null;

      if (lstViews != null && lstViews.Count > 0)
      {
        // Picks the plan view whose level elevation is nearest the segment's start Z. For a start
        // Z of 10 and levels at 0, 12 and 24, level 12 is chosen.
        ViewPlan vpClosest = lstViews.OrderBy(lvl => Math.Abs(lvl.GenLevel.Elevation - template._startPoint.Z)).FirstOrDefault();

        if (vpClosest != null)
          levelToUse = vpClosest.GenLevel;
      }

      return levelToUse;
    }

    /// <summary>
    /// Creates one Revit grid from a single segment and sets its vertical extent and name.
    /// lstViews, minExtentAll and maxExtentAll are passed by reference so that repeated calls
    /// during one import share the view list and the extent range.
    /// </summary>
    public static Autodesk.Revit.DB.Grid CreateToRevit(UIApplication app, AldenorToRevitAxis template, ref double minExtentAll, ref double maxExtentAll, ref List<ViewPlan> lstViews)
    {
      Document doc = RevitLinkUtils.getActiveDocument(app);

      // The structural plan views are loaded once and handed back through the ref parameter for
      // later calls.
      if (lstViews == null || lstViews.Count <= 0)
        lstViews = RevitStructureLevelViews.GetStructureViewsForLevels(doc);

      bool bIsBaseLevel = template._startPoint.Z == 0 && template._endPoint.Z == 0;
      // Uses the start Z if it is nonzero, otherwise the end Z; for base-level segments, the
      // height is 0.
      double startPointZHeigth = bIsBaseLevel == true ? 0 : template._startPoint.Z != 0 ? template._startPoint.Z : template._endPoint.Z;
      // Extents are recomputed for elevated segments, or while no shared range exists yet (min >=
      // max, as in a first call with 0 and 0).
      bool bCheck = (!bIsBaseLevel && startPointZHeigth != 0) || minExtentAll >= maxExtentAll;

      // Base-level segments use AsLine, which may sit at a bound level; elevated segments are
      // created flat through AsLine0.
      Autodesk.Revit.DB.Grid grid = Autodesk.Revit.DB.Grid.Create(doc, bIsBaseLevel == true ? template.AsLine : template.AsLine0);

      // change heigth range if the model line has the heigth variating between different stories
      if (lstViews.Count > 0)
      {
        // When no recomputation is needed, the shared range is reused; otherwise 0 and 0 mark it
        // as unset for the loop.
        double minExtent = bCheck == false ? minExtentAll : 0;
        double maxExtent = bCheck == false ? maxExtentAll : 0;

        if (!bIsBaseLevel)
        {
          // An elevated segment binds to its nearest level and spans that elevation ±1.0. Level 12
          // gives 11..13, and the loop below then leaves the range alone.
          Level closestlevel = FindClosestLevel(lstViews, template);

          // find the level with the closest value to startPoint of the grid
          if (closestlevel != null)
          {
            template.ViewLevel = closestlevel;
            minExtent = closestlevel.Elevation - 1.0;
            maxExtent = closestlevel.Elevation + 1.0;
            bCheck = false;
          }
        }

        foreach (ViewPlan curView in lstViews)
        {
          if (bCheck == true)
          {
            // The first view seeds the range at its level ±1.0.
            if (minExtent == 0 && maxExtent == 0)
            {
              minExtent = curView.GenLevel.Elevation - 1.0; // 1.0 is just some random overlapping value
              maxExtent = curView.GenLevel.Elevation + 1.0;

              if (bIsBaseLevel || startPointZHeigth == 0)
                template.ViewLevel = curView.GenLevel;
            }
            else if (bIsBaseLevel || startPointZHeigth == 0)
            {
              // Base-level grids grow the range to cover every level ±1.0. Levels 0, 12 and 24
              // give -1..25.
              if (minExtent > curView.GenLevel.Elevation - 1.0)
                minExtent = curView.GenLevel.Elevation - 1.0;

              if (maxExtent < curView.GenLevel.Elevation + 1.0)
                maxExtent = curView.GenLevel.Elevation + 1.0;
            }
            else
            {
              if(minExtent < curView.GenLevel.Elevation - 1.0 && curView.GenLevel.Elevation - 1.0 < startPointZHeigth)
              {
                minExtent = curView.GenLevel.Elevation - 1.0;
                template.ViewLevel = curView.GenLevel; // update vertical value
              } 
              
              if(minExtent > maxExtent || maxExtent > curView.GenLevel.Elevation + 1.0 && curView.GenLevel.Elevation + 1.0 > startPointZHeigth)
                maxExtent = curView.GenLevel.Elevation + 1.0;
            }
          }

          // Switching both ends to Model extents in every view makes the grid follow its 3D
          // extents instead of per-view overrides.
          if (grid.CanBeVisibleInView(curView))
          {
            grid.SetDatumExtentType(DatumEnds.End0, curView, DatumExtentType.Model);
            grid.SetDatumExtentType(DatumEnds.End1, curView, DatumExtentType.Model);
          }
        }

        // An empty or inverted range is not applied.
        if (maxExtent > minExtent)
          grid.SetVerticalExtents(minExtent, maxExtent);

        // The computed range is shared with later calls. A second base-level grid then sees min <
        // max and reuses it without recomputing.
        if (bCheck == true)
        {
          minExtentAll = minExtent;
          maxExtentAll = maxExtent;
        }
      }

      bool nameIsUsed = false;

      try
      {
        // Revit throws when another grid already has this name, so the fallback loop below runs in
        // that case.
        grid.Name = template._viewName;
        nameIsUsed = true;
      }
      catch (Exception)
      {
        nameIsUsed = false;
      }

      int j = 1;
      // One more try than the number of grids in the document.
      int maxTries = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Grid)).GetElementCount() + 1;

      while (!nameIsUsed && j <= maxTries)
      {
        // Builds candidates such as "A - 1", with " at " and the level name appended when a level
        // is bound, and increments the counter until a name is accepted.
        string name = template._viewName + " - " + j.ToString();

        if(template.ViewLevel != null)
          name += " at " + template.ViewLevel.Name;


        try
        {
          grid.Name = name;
          nameIsUsed = true;
        }
        catch (Exception)
        {
          ++j;
        }
      }

      // The grid is returned even when no candidate name was accepted.
      return grid;
    }

    /// <summary>
    /// Creates the main Revit grid from the first segment, then places every other segment.
    /// Segments whose name differs from Label, and same-named ones that fit no view, become
    /// separate grids linked to the same model id. Same-named segments that fit a view become view
    /// curves on the main grid.
    /// </summary>
    public override Autodesk.Revit.DB.Element CreateToRevit(UIApplication app, Autodesk.Revit.DB.Element element)
    {
      Autodesk.Revit.DB.Grid created = null;

      try
      {
        var doc = RevitLinkUtils.getActiveDocument(app);

        List<ViewPlan> lstViews = null;
        double minExtentAll = 0, maxExtentAll = 0;

        // With no segments, this index throws; the outer catch then returns null.
        created = CreateToRevit(app, m_SpecificViews[0], ref minExtentAll, ref maxExtentAll, ref lstViews);

        if (lstViews.Count > 0)
        {
          // set the elevation on other views as well (show the grids in other views as well)
          if (created != null)
          {
            // Shows the main grid with model extents in every plan view where it can appear.
            foreach (ViewPlan view in lstViews)
            {
              if (created.CanBeVisibleInView(view))
              {
                created.SetDatumExtentType(DatumEnds.End0, view, DatumExtentType.Model);
                created.SetDatumExtentType(DatumEnds.End1, view, DatumExtentType.Model);
              }
            }
          }

          // create remaining grid locations as well
          if (m_SpecificViews != null && m_SpecificViews.Count > 1)
          {
            foreach (AldenorToRevitAxis specialView in m_SpecificViews)
            {
              // A segment named differently from the axis is treated as belonging to other views,
              // so it gets its own grid stored under the same model id.
              if (!string.IsNullOrEmpty(specialView._viewName) && specialView._viewName != Label)
              {
                // these are not on the first level according to their name (in AS user defines which views they belong to using the name. So we create an additionall grid for those.
                try
                {
                  StorageTableUtils.Insert(new Reference(CreateToRevit(app, specialView, ref minExtentAll, ref maxExtentAll, ref lstViews)), m_AldenorId);
                }
                catch (Exception)
                { }
              }
              else if (specialView != m_SpecificViews[0])
              {
                // Looks for a view whose level elevation exactly equals the segment's start Z,
                // lifts the segment to that view's top clip plane, and sets it as the main grid's
                // curve there when Revit accepts it.
                bool bFoundFit = false;

                for(int i = 0; i < lstViews.Count; ++i)
                {
                  ViewPlan view = lstViews[i];

                  Line curveInView = null;

                  if (view.GenLevel.Elevation == specialView._startPoint.Z)
                  {
                    try
                    {
                      specialView.ViewLevel = view.GenLevel;

                      curveInView = specialView.AsLineForView(view);

                      if (curveInView == null)
                        curveInView = AldenorToRevitAxis.TryConvertToViewLine(specialView.AsLine, view);
                    }
                    catch (Exception)
                    { }
                  }

                  if (curveInView != null && created.IsCurveValidInView(DatumExtentType.ViewSpecific, view, curveInView))
                  {
                    DatumExtentType datumMode = DatumExtentType.ViewSpecific;

                    // Model mode is used when the segment matches the main line in length and in
                    // the X and Y of its first endpoint.
                    if(this.DoesLineCoincideWithModelView(curveInView))
                    {
                      datumMode = DatumExtentType.Model;
                    }

                    created.SetCurveInView(datumMode, view, curveInView);
                    bFoundFit = true;
                    break;
                  }
                }

                // A segment that fits no view becomes a separate grid.
                if (!bFoundFit)
                {
                  try
                  {
                    StorageTableUtils.Insert(new Reference(CreateToRevit(app, specialView, ref minExtentAll, ref maxExtentAll, ref lstViews)), m_AldenorId);
                  }
                  catch (Exception)
                  {
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception)
      { }

      // Every failure is swallowed, so the return value may be null or a grid that is only partly
      // set up.
      return created;
    }

    /// <summary>
    /// Compares exact length and the X and Y of the first endpoint against AsLine (the first
    /// segment), ignoring Z. A segment lifted to a view's top clip plane still counts as coinciding
    /// with the main line.
    /// </summary>
    protected bool DoesLineCoincideWithModelView(Line line)
    {
      bool doLinesCoincide = false;

      if (line != null)
      {
        var thisLine = this.AsLine;

        doLinesCoincide = thisLine.Length == line.Length;

        var end0 = thisLine.GetEndPoint(0);

        var diffEnd0 = line.GetEndPoint(0);

        doLinesCoincide &= (end0.X == diffEnd0.X && end0.Y == diffEnd0.Y);
      }

      return doLinesCoincide;
    }
  }
}
