/*
 * Carries a steel connection between a Revit StructuralConnectionHandler with its Advance Steel
 * UserAutoConstructionObject, and an exchange joint (IGREXJoint / GARRONOJoint). SetFromRevit and
 * SetFromALDENOR fill the same properties from either side: rule name, version, parameters,
 * connected references, created objects and approval status. GetALDENORObject writes those
 * properties into a model, and CreateToRevit rebuilds the rule run and the connection element in a
 * document. Import reads static maps on Importer: PointsOnCreatedObjectsMap supplies a driver
 * point that replaces the computed one, and AsToRevitMappingData feeds SetMarks. When no point was
 * imported, GetCenterPoint derives one from the connected beams or plates.
 */
using System.Collections.Generic;

using ADVANCEEXCHANGEMODELLib21;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using Autodesk.Revit;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Autodesk.SteelConnectionsDB;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
  public class RevitJoint : RevitObject
  {
    /// <summary>
    /// Filled only by CheckPointFromCreatedObjects; when set, AddFabricationForInputDrivers gives
    /// this point to every driver instead of computing a centre.
    /// </summary>
    private Point3d _pointOnCreatedObjects;
    /// <summary>
    /// Set in SetFromRevit when a driver has no Revit reference and is a UserDefinedPoint.
    /// </summary>
    private bool _bNotSupportedJoint;
    /// <summary>
    /// Collections start empty and the approval status starts as unknown, so the Set methods and
    /// CreateToRevit can add to them without null checks.
    /// </summary>
    public RevitJoint()
    {
      LevelId = string.Empty;
      MaterialId = string.Empty;
      Version = 0;
      InternalName = string.Empty;
      ConnectedElementIds = new List<Reference>();
      Components = new Dictionary<RevitObject, Reference>();
      CreatedObjectsRefs = new List<Reference>();
      CreatedObjectsIds = new List<int>();
      Parameters = new Dictionary<string, object>();
      ApprovalStatus = eApprovalStatus.unknown;

    }
    /// <summary>
    /// Set properties from Revit object
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="reference"></param>
    /// <returns></returns>
    public override bool SetFromRevit(Document doc, Reference reference)
    {
      // The base properties are read first; the joint-specific reads below add to the collections
      // created in the constructor.
      base.SetFromRevit(doc, reference);

      // All reads of the Advance Steel rule run happen inside this transaction, which is disposed
      // when the block ends.
      using (FabricationTransaction tr = new FabricationTransaction(doc, true, "ReadJointComposite"))
      {
        FilerObject filerObject = SteelUtils.GetFilerObject(doc, reference);
        // Only a UserAutoConstructionObject holds a rule run. Any other object leaves the joint
        // properties at their defaults, but the approval status is still read below.
        if (filerObject != null && filerObject is UserAutoConstructionObject)
        {
          UserAutoConstructionObject UserAutoConstructionObject = filerObject as UserAutoConstructionObject;
          // The filer yields the version first and then the parameter items, the same order
          // CreateToRevit writes them in.
          var filer = UserAutoConstructionObject.Save();
          Version = filer.ReadVersion();
          Parameters = filer.GetItems();
          InternalName = UserAutoConstructionObject.NewRuleTypeRunName;
          // Each driver is matched to a Revit reference through its unique id. Drivers without a
          // reference are left out, so ConnectedElementIds can be shorter than Drivers.
          foreach (Autodesk.AdvanceSteel.CADLink.Database.ObjectId drvId in UserAutoConstructionObject.Drivers)
          {
            var drv = Autodesk.AdvanceSteel.CADAccess.DatabaseManager.Open(drvId);
            if (drv != null)
            {
              Reference element = Autodesk.Revit.DB.Steel.SteelElementProperties.GetReference(doc, drv.GetUniqueId());
              if (element != null)
                ConnectedElementIds.Add(element);
              // point support
              else if (drv is Autodesk.AdvanceSteel.Modelling.UserDefinedPoint)
              {
                _bNotSupportedJoint = true;
              }
            }
          }
          
          // sort objects by area
          var itemsPriorityQueue = new PriorityQueue<double, Reference>();
          // The evaluator sets the priority of each created object's reference, so the dequeue
          // loop below adds them to Components in priority order.
          var evaluator = new ReferenceEvaluator(doc);
          foreach (var item in UserAutoConstructionObject.CreatedObjects)
          {
            if (item != null)
            {
              var element = SteelElementProperties.GetReference(doc, item.GetUniqueId());
              if (element != null)
                itemsPriorityQueue.Enqueue(element, evaluator);
            }
          }
          
          // Dequeued references that RevitFactoryObject cannot turn into a RevitObject are not
          // added to Components.
          while (itemsPriorityQueue.HasItems)
          {
            Reference trgRef = itemsPriorityQueue.Dequeue();
            RevitObject trgObj = RevitFactoryObject.GetObject(doc, trgRef);
            if (trgObj != null)
            {
              Components.Add(trgObj, trgRef);
            }
          }
        }
      }

      //read additional properties  
      Element tempElement = doc.GetElement(reference);
      // The approval status is read from the connection element whether or not a rule run was
      // found above.
      if (tempElement != null && tempElement is StructuralConnectionHandler)
      {
        StructuralConnectionHandler connection = tempElement as StructuralConnectionHandler;

        ElementId id = connection.GetTypeId();
        Element element = doc.GetElement(id);

        //get approval id
        Element approvalElement = RevitLinkUtils.GetElement(connection.ApprovalTypeId, doc);
        if (approvalElement != null)
        {
          try
          {
            // The enum member name is "e" plus the approval type's name, so a type named "Trial"
            // gives eTrial. A name with no matching member throws, the exception is ignored, and
            // ApprovalStatus keeps its previous value.
            ApprovalStatus = (eApprovalStatus)Enum.Parse(typeof(eApprovalStatus), "e" + approvalElement.Name);
          }
          catch (Exception)
          {
          }

        }
      }

      return true;
    }

    /// <summary>
    /// Reads the joint: its rule with the version and values of its parameters, the members it
    /// connects and the objects it created, each found in the document through the storage table.
    /// </summary>
    public override bool SetFromALDENOR(IGREXObject garronoObject)
    {
      // The base properties are set even when the object turns out not to be a joint and false is
      // returned.
      base.SetFromALDENOR(garronoObject);

      IGREXJoint joint = garronoObject as IGREXJoint;
      if (joint == null)
        return false;

      InternalName = joint.InternalName;
      Version = joint.Version;
      // Parameters are written through the indexer, so a repeated name keeps its last value.
      for (int i = 0; i < joint.NbOfParameters; i++)
        Parameters[joint.get_ParameterName(i)] = joint.get_ParameterValue(i);
      for (int i = 0; i < joint.NbOfLinks; i++)
      {
        // Links that are not IGREXObject are skipped. One link ID can map to several references,
        // and all of them are added.
        var link = joint.get_Link(i) as IGREXObject;
        if (link != null)
          ConnectedElementIds.AddRange(StorageTableUtils.GetReferences(link.ID));
      }

      // This holds the comma-separated ids written by GetCreatedObjects. For example, "12,15"
      // gives CreatedObjectsIds [12, 15] and the stored references for both. Here every item must
      // be an integer, while GetReferences skips items that don't parse.
      string createdObjects = joint.get_StringParameter("CreatedObjects");
      if (!string.IsNullOrEmpty(createdObjects))
        CreatedObjectsIds = createdObjects.Split(',').Select(x => Convert.ToInt32(x)).ToList();
      CreatedObjectsRefs = GetReferences(createdObjects);

      // Only joints that also implement IGREXJoint2 carry an approval status; for other joints it
      // stays as before.
      if (joint is IGREXJoint2)
        ApprovalStatus = (joint as IGREXJoint2).ApprovalStatus;

      // The point is looked up by the exchange object's ID and later used as the driver point in
      // CreateToRevit.
      CheckPointFromCreatedObjects(garronoObject);
      return true;
    }

    /// <summary>
    /// Writes the joint with its rule's parameters, the members it connects and, as
    /// "CreatedObjects", the ids of the objects it created.
    /// </summary>
    public override IGREXObject GetALDENORObject(GARRONOModel model)
    {
      GARRONOJoint joint = new GARRONOJointClass();
      SetInfo(joint);

      joint.InternalName = InternalName;
      joint.Version = Version;
      foreach (var parameter in Parameters)
        joint.AddParameter(parameter.Key, parameter.Value);
      joint.ApprovalStatus = ApprovalStatus;
      foreach (var member in ConnectedElementIds.GetConnectedMembers(model))
        joint.AddLink(member);

      // GetCreatedObjects converts each component through this same model, so their exchange
      // objects are made before the joint itself is added to the model below.
      joint.StringParameter["CreatedObjects"] = GetCreatedObjects(model);

      model.AddObject(joint);
      return joint;
    }

    public override Element CreateToRevit(UIApplication app, Element element)
    {

      // A connection needs at least one connected member; otherwise nothing is created and null is
      // returned.
      if (ConnectedElementIds.Count < 1)
        return null;

      StructuralConnectionHandler tempElement = null;
      var doc = RevitLinkUtils.getActiveDocument(app);

      //An active filer for c# side
      IFiler filer = new Filer();
      filer.WriteVersion(Version);
      foreach (var it in Parameters)
        filer.WriteItem(it.Value, it.Key);

      doc.Regenerate();
      using (FabricationTransaction tr = new FabricationTransaction(doc, false, "WriteJointComposite", true))
      {
        // create fab instances for connected elements
        if (!AddFabricationForInputDrivers(doc, out var linkedDrivers))
        {
          // This happens when two connected references resolve to the same fabrication object.
          // Nothing is committed, and null is returned because tempElement is still unassigned.
          tr.CancelTransaction();
          return tempElement;
        }

        // create rule run type
        var ruleRunType = new UserAutoConstructionObject(InternalName, linkedDrivers,
          filer, new List<Point3d>(linkedDrivers.Select(x => x.Item2))); 
        
        // save AS object
        ruleRunType.WriteToDb();

        // created objects information
        var createdObjInfo = GetCreatedObjectsInfo(doc);
        // Created objects are attached only when at least one of CreatedObjectsRefs resolves to a
        // filer object.
        if (createdObjInfo.Count > 0)
          ruleRunType.SetCreatedObjects(createdObjInfo, false);

        // set role 
        ruleRunType.Role = JointTransferID;
        // A failing Update is ignored, and the Revit connection element is still created below.
        try
        {
          ruleRunType.Update();
        }
        catch (Exception)
        {
        }
        
        // create connection type if it not exists
        var connectionType = RevitLinkUtils.GetOrCreateDefaultType(app, InternalName);

        //create temp element in Revit for AS object
        tempElement = StructuralConnectionHandler.Create(doc, GetConnectedElementIds(doc),
          connectionType.Id, ruleRunType.GetUniqueId().ToString());

        // The connection is linked to the rule run through its unique id, both in the creation
        // call above and in the steel properties added here.
        if (tempElement != null)
        {
          //add additional properties
          SteelElementProperties.AddToElement(tempElement, ruleRunType.GetUniqueId(), true);

          // single element end index
          if (ConnectedElementIds.Count == 1)
            tempElement.SingleElementEndIndex = 0;

          //approval status
          SetApprovalStatus(doc, ref tempElement, ApprovalStatus);

          //always override type params
          tempElement.OverrideTypeParams = true;

        }
        else
        {
          //transaction failed, don't update the database
          tr.CancelTransaction();
          // Returns null, because the Create call produced no element.
          return tempElement;
        }
        //transaction completed successfully, update the database
        tr.Commit();
      }


      // This is non-null only when the transaction was committed.
      return tempElement;
    }

    /// <summary>
    /// Gives the objects the connection created, in the document, the assembly marks and/or the
    /// single part marks of the exchange objects they were imported for
    /// (Importer.AsToRevitMappingData).
    /// </summary>
    public static void SetMarks(Document doc, ref StructuralConnectionHandler connection, List<int> createdObjectsIds, bool assemblyMarks, bool singlePartMarks)
    {
      // If any input or the mapping is null, no marks are set. Ids without a mapped IGREXMember
      // are skipped in the loop.
      if (doc == null || connection == null || createdObjectsIds == null || Importer.AsToRevitMappingData == null)
        return;

      foreach (var id in createdObjectsIds)
      {
        IGREXObject createdObject;
        if (!Importer.AsToRevitMappingData.TryGetValue(id, out createdObject) || !(createdObject is IGREXMember))
          continue;

        var member = createdObject as IGREXMember;
        // One exchange id can map to several Revit references; each of them gets the member's
        // marks.
        foreach (var reference in StorageTableUtils.GetReferences(id))
        {
          if (assemblyMarks)
            SteelMarksUtils.AddOrUpdateMarkData(reference, doc, member.Mark);
          if (singlePartMarks)
            SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, member.SinglePartMark);
        }
      }
    }

    /// <summary>
    /// Maps the enum to a connection approval type; unknown clears the approval on the connection.
    /// </summary>
    public static void SetApprovalStatus(Document doc, ref StructuralConnectionHandler connection, eApprovalStatus approvalStatus)
    {
      if (doc == null || connection == null)
        return;

      // Members ordered after eTrial have no approval type, so they clear the id just like unknown
      // does.
      if (approvalStatus == eApprovalStatus.unknown || approvalStatus > eApprovalStatus.eTrial)
      {
        connection.ApprovalTypeId = ElementId.InvalidElementId;
        return;
      }

      //trim character 'e' from begining
      var statusName = Enum.GetName(typeof(eApprovalStatus), approvalStatus).TrimStart('e');

      //is approval status name supported by document
      if (StructuralConnectionApprovalType.IsValidApprovalTypeName(doc, statusName))
      {
        //create the type:
        var approvalType = StructuralConnectionApprovalType.Create(doc, statusName);
        // If Create returns null, the method ends without changing ApprovalTypeId.
        if(approvalType != null)
        {
          //set the approval type:
          connection.ApprovalTypeId = approvalType.Id;
          return;
        }
      }
      else
      {
        // When the name is not accepted for a new type, an existing approval type is searched for
        // instead. The name match ignores case, so "trial" matches "Trial".
        ICollection<ElementId> approvalTypes;
        StructuralConnectionApprovalType.GetAllStructuralConnectionApprovalTypes(doc, out approvalTypes);
        // find element id of type with name status
        foreach (var id in approvalTypes)
        {
          var approvalType = doc.GetElement(id) as StructuralConnectionApprovalType;
          if (approvalType != null && string.Compare(approvalType.Name, statusName, StringComparison.OrdinalIgnoreCase) == 0)
          {
            //we got it set the approval status
            connection.ApprovalTypeId = approvalType.Id;
            // If no type matches, ApprovalTypeId is left unchanged.
            return;
          }
        }
      }

    }
    public override SyncObjectType SyncType
    {
      get
      {
        return SyncObjectType.SteelConnection;
      }
    }

    /// <summary>
    /// Lucru Fabrication name
    /// </summary>
    public string InternalName
    {
      get;
      set;
    }
    /// <summary>
    /// Version of lucru rule run
    /// </summary>
    public int Version
    {
      get;
      set;
    }
    /// <summary>
    /// Connected revit element ids
    /// </summary>
    public List<Reference> ConnectedElementIds
    {
      get;
      set;
    }
    /// <summary>
    /// revit elements for create elements
    /// </summary>
    public Dictionary<RevitObject, Reference> Components
    {
      get;
      set;
    }
    /// <summary>
    /// Rule run parameters
    /// </summary>
    public Dictionary<string, object> Parameters
    {
      get;
      set;
    }

    /// <summary>
    /// Aproval status of joint
    /// </summary>
    public eApprovalStatus ApprovalStatus
    {
      get;
      set;
    }

    /// <summary>
    /// Created objects references
    /// </summary>
    public List<Reference> CreatedObjectsRefs
    {
      get;
      set;
    }
    /// <summary>
    /// Exchange ids of the created objects
    /// </summary>
    public List<int> CreatedObjectsIds
    {
      get;
      set;
    }
    /// <summary>
    /// Builds the references for a comma-separated id list. Items that fail to parse, and ids with
    /// no stored references, add nothing; the order follows the string. An empty or null string
    /// gives an empty list.
    /// </summary>
    private List<Reference> GetReferences(string createObjects)
    {
      List<Reference> refs = new List<Reference>();

      if (string.IsNullOrEmpty(createObjects))
        return refs;

      foreach (var item in createObjects.Split(','))
      {
        int id = -1;
        if (int.TryParse(item, out id))
        {
          var lstRefs = StorageTableUtils.GetReferences(id);
          if (lstRefs.Count > 0)
          {
            refs.AddRange(lstRefs);
          }
        }
      }

      return refs;
    }
    /// <summary>
    /// Converts each component into the model and records its Revit reference against the new
    /// exchange object in the storage table. It returns the joined IDs, for example "12,15". With
    /// no components it returns an empty string.
    /// </summary>
    private string GetCreatedObjects(GARRONOModel model)
    {
      var elems = new List<int>();

      foreach (var item in Components)
      {
        var element = item.Key.GetALDENORObject(model);
        if (element != null)
        {
          StorageTableUtils.SetALDENORId(item.Value, element, model);
          elems.Add(element.ID);
        }
      }

      return string.Join(",", elems);

    }
    /// <summary>
    /// Every driver gets the same point. The method returns false on the first duplicate filer
    /// object, leaving inputDrivers partly filled.
    /// </summary>
    private bool AddFabricationForInputDrivers(Document doc, out List<Tuple<FilerObject, Point3d>> inputDrivers)
    {
      // create drivers 
      inputDrivers = new List<Tuple<FilerObject, Point3d>>();
      //create drivers via Revit elements
      List<FilerObject> drivers = SteelUtils.AddFabricationInformationForRevitElements(doc, ConnectedElementIds);

      // calculate point
      Point3d point = null;

      // An imported point takes precedence over the computed centre.
      if (_pointOnCreatedObjects != null)
      {
        point = _pointOnCreatedObjects;
      }
      else
      {
        point = GetCenterPoint(drivers);
      }

      foreach (var item in drivers)
      {
        // A driver already in the list means two connected references gave the same fabrication
        // object.
        if (!inputDrivers.Select(x => x.Item1).Contains(item))
          inputDrivers.Add(new Tuple<FilerObject, Point3d>(item, point));
        else
          return false;
      }

      return true;
    }

    /// <summary>
    /// References that no longer resolve to an element in the document are skipped.
    /// </summary>
    private IList<ElementId> GetConnectedElementIds(Document doc)
    {
      IList<ElementId> elemIds = new List<ElementId>();
      foreach (var item in ConnectedElementIds)
      {
        var elem = doc.GetElement(item);
        if (elem != null)
          elemIds.Add(elem.Id);
      }

      return elemIds;
    }
    /// <summary>
    /// Each resolvable reference becomes one entry with an empty attribute list. Only
    /// ConstructionElements pass their Role on as JointTransferId.
    /// </summary>
    private List<CreatedObjectInformation> GetCreatedObjectsInfo(Document doc)
    {
      var list = new List<CreatedObjectInformation>();
      foreach (var item in CreatedObjectsRefs)
      {
        var elem = SteelUtils.GetFilerObject(doc, item);
        if (elem != null)
        {
          var info = new CreatedObjectInformation();
          info.CreatedObject = elem;
          info.Attributes = new List<eObjectsAttribute>();
          if (elem is ConstructionElement)
          {
            info.JointTransferId = (elem as ConstructionElement).Role;
          }
          list.Add(info);
        }
      }

      return list;
    }
    private void CheckPointFromCreatedObjects(IGREXObject garronoObject)
    {
      // Nothing is set when the map is missing or has no entry for this object's ID.
      if (Importer.PointsOnCreatedObjectsMap != null && Importer.PointsOnCreatedObjectsMap.ContainsKey(garronoObject.ID))
        _pointOnCreatedObjects = Importer.PointsOnCreatedObjectsMap[garronoObject.ID];
    }
    /// <summary>
    /// Picks the driver point. With two or more drivers that are all beams, it uses only the first
    /// two beams. Otherwise it averages points taken from every plate and beam.
    /// </summary>
    private static Point3d GetCenterPoint(List<FilerObject> drivers)
    {
      Point3d point = new Point3d();
      // is it all beams
      if (drivers.All(x => x is Beam) && drivers.Count > 1)
      {
        // orthogonal beams check
        Beam drv0 = drivers[0] as Beam, drv1 = drivers[1] as Beam;

        //calculate cutted beam cs
        SteelUtils.GetCutOuterCS(drv1, drv0, -1, out Matrix3d wcsbeam0, out Beam.eEnd auxRef, true, true);

        // plane with normal of start / end cs origin
        var nrmCriticalPlane = wcsbeam0.GetZ();
        // start cs origin of base beam
        var originBeam0 = wcsbeam0.GetOrigin();
        // end cs origin of base beam
        var originend = drv0.PhysCSStart.GetOrigin();
        var originpend = drv0.PhysCSEnd.GetOrigin();
        // connect line of end cs origins
        var ao = originend.Subtract(originpend);
        // normal 
        var nrm2 = nrmCriticalPlane.CrossProduct(ao);
        // critical plane
        var pl = new Autodesk.AdvanceSteel.Geometry.Plane(originBeam0, nrm2);
        // project base cs origins to critical plane
        Curve3d line0 = new Line3d(drv0.PhysCSStart.GetOrigin(), drv0.PhysCSEnd.GetOrigin());
        Curve3d line1 = new Line3d(drv1.PhysCSStart.GetOrigin(), drv1.PhysCSEnd.GetOrigin());
        // Both system lines are projected along nrm2 onto that plane, so beams that don't touch in
        // space can still intersect there.
        line0 = line0.Project(pl, nrm2);
        line1 = line1.Project(pl, nrm2);

        Point3d[] intersectPoints;
        // intersect projected line
        if (line0 != null && line1 != null && line0.IntersectWith(line1, out intersectPoints, new Tol(1e-06, 1e-06)))
        {
          if (intersectPoints.Length > 0)
            point = intersectPoints.FirstOrDefault();

        }
        else
        {

          // sort points
          List<Point3d> datPoints = new List<Point3d>();
          datPoints.Add(drv0.PhysCSStart.GetOrigin());
          datPoints.Add(drv0.PhysCSEnd.GetOrigin());
          datPoints.Add(drv1.PhysCSStart.GetOrigin());
          datPoints.Add(drv1.PhysCSEnd.GetOrigin());
          // When the projected lines don't intersect, the four beam end points are sorted along
          // the first beam's start X axis. For example, positions 0, 2, 5 and 9 give middle points
          // 2 and 5.
          datPoints.Sort(new IPoint3dComparer(drv0.PhysCSStart.GetX()));

          // calculate center point
          Vector3d vMidPoint = datPoints[2].Subtract(datPoints[1]);
          // Halfway between the two middle points: with the example above, 2 + (5 - 2) * 0.5 =
          // 3.5.
          point = datPoints[1].Add(vMidPoint * 0.50);
        }
      }
      else
      {
        List<Point3d> pts = new List<Point3d>();
        foreach (FilerObject fo in drivers)
        {
          if (fo is Plate)
          {
            // get plate contour
            Polyline3d contour = (fo as Plate).GetOuterContour(new Matrix3d(), false, true,
                  Autodesk.AdvanceSteel.Modeler.BodyContext.eBodyContext.kNormal);
            
            // outer contour available
            if (contour.IsValid)
            {
              // Plates add every vertex of their outer contour; a plate with an invalid contour
              // adds its balance point instead.
              pts.AddRange(contour.Vertices);
            }
            // outer contour isn't valid, compute plate point
            else
            {
              Point3d ptsOut = new Point3d();
              double length = 0.0;
              (fo as Plate).GetBalancepoint(ref ptsOut, ref length);
              pts.Add(ptsOut);
            }
          }
          else if (fo is Beam)
          {
            Curve3d curve = null;
            // get grip cs as a point
            (fo as Beam).GetSystemlineCurve(ref curve, true, true);
            if (curve != null)
            {
              // Beams add the polyline vertices of their system line. Drivers that are neither
              // plates nor beams add no points.
              Polyline3d contour = curve.GetPolyline3d();
              if (contour != null)
              {
                pts.AddRange(contour.Vertices);
              }
            }
          }
        }
        // calculate center point
        point = GetCenter(pts);
      }

      return point;
    }
    /// <summary>
    /// Returns the arithmetic mean of the points. For example, (0,0,0), (2,0,0) and (4,6,0) give
    /// (2,2,0).
    /// </summary>
    private static Point3d GetCenter(List<Point3d> points)
    {
      Double sumX = 0;
      Double sumY = 0;
      Double sumZ = 0;
      foreach (Point3d point in points)
      {
        sumX += point.x;
        sumY += point.y;
        sumZ += point.z;
      }
      return new Point3d(sumX / points.Count, sumY / points.Count, sumZ / points.Count);
    }
  }
}
