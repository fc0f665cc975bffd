/*
 * Reads named attributes from Advance Steel exchange-model objects and turns them into values,
 * mostly text, for synchronization with a Revit document. GetValue looks up the attribute name in
 * a static table of getter functions and calls the matching one with the object and the model,
 * returning null for unknown names or when a getter throws. Each getter checks the object's
 * runtime type and returns null, an empty string or false when the type does not apply. Lengths,
 * points and angles are formatted through the active Revit document, so a document must be active
 * while these getters run. Connection marks walk the whole model to gather marks from the objects
 * a joint created, reusing the member mark getters.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    public class AttributeGetter
    {
        /// <summary>
        /// Maps attribute names to getters; each getter takes the exchange object plus the model,
        /// though only the connection mark getters read the model. The keys are matched exactly and
        /// are case-sensitive, so a caller must pass these names verbatim.
        /// </summary>
        private static Dictionary<string, Func<object, ADVANCEEXCHANGEMODELLib21.GARRONOModel, object>> m_FunctionDict = new Dictionary<string, Func<object, ADVANCEEXCHANGEMODELLib21.GARRONOModel, object>>()
        {
            {"Type", GetType },
            {"Material", GetMaterial },
            {"Position", GetPosition },
            {"Angle", GetAngle },
            {"Thickness", GetThickness },
            {"Approval status", GetApprovalStatus },
            {"Connection parameters", GetJointParameters },
            {"Grid Group Details", GetGridLinesX },
            {"Grid Group Details (second)", GetGridLinesY },
            {"Assembly mark", GetMark },
            {"Single part mark", GetSinglePartMark }
        };
        /// <summary>
        /// Returns null for an empty name, a null object, a name missing from the table, or any
        /// exception raised inside a getter, so callers cannot tell "not applicable" from "failed".
        /// </summary>
        public static object GetValue(string attributeName, object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            object value = null;
            if (!string.IsNullOrEmpty(attributeName) && obj != null)
            {
                try
                {
                    if (m_FunctionDict.ContainsKey(attributeName))
                    {
                        object reply = m_FunctionDict[attributeName](obj, model);
                        if (obj != null)
                            value = reply;
                    }
                }
                catch (Exception)
                {
                }
            }
            return value;
        }

        /// <summary>
        /// Builds a type string: for steel line members, round ("R") and circular ("C") sections
        /// become "R{height}x{width}", other steel sections give the section name, footings give
        /// their three sizes, and joints give their internal name.
        /// </summary>
        public static object GetType(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            if (obj is ADVANCEEXCHANGEMODELLib21.IGREXLine)
            {
                ADVANCEEXCHANGEMODELLib21.IGREXLine line = obj as ADVANCEEXCHANGEMODELLib21.IGREXLine;
                ADVANCEEXCHANGEMODELLib21.IGREXSection section = line.SectionStart;
                // Reading the material goes through TryCatch, so a member whose material access
                // throws is treated like a non-steel member.
                ADVANCEEXCHANGEMODELLib21.IGREXMaterial material = RevitLinkUtils.TryCatch(() => line.Material);
                if (material != null && material.MaterialType == ADVANCEEXCHANGEMODELLib21.eMaterialType.eMT_Steel)
                {
                    // Upper-casing makes lower-case "r" or "c" classes take the round-bar branch
                    // too.
                    string sectionClass = section.Class.ToUpperInvariant();
                    if (!string.IsNullOrEmpty(sectionClass))
                    {
                        if (sectionClass.Equals("R") || sectionClass.Equals("C"))
                        {
                            double width = 0;
                            double height = 0;

                            if (sectionClass.Equals("R"))
                            {
                                width = section.DoubleParameter["WebWidth"];
                                height = section.DoubleParameter["WebHeight"];
                            }
                            else if (sectionClass.Equals("C"))
                            {
                                width = section.DoubleParameter["WebWidth"];
                                // For class "C" both values come from WebWidth, so a section with
                                // WebWidth 20 yields "R20x20"; for "R" with WebHeight 30 and
                                // WebWidth 20 it yields "R30x20".
                                height = section.DoubleParameter["WebWidth"];
                            }
                            return "R" + height.ToString() + "x" + width.ToString(); //it should be compliant with revit rodpolicy a8
                        }
                    }
                    return section.Name;
                }
                // For non-steel lines the section object itself is returned rather than a string.
                return section;

            }
            else if (obj is ADVANCEEXCHANGEMODELLib21.IGREXFootingI)
            {
                (obj as ADVANCEEXCHANGEMODELLib21.IGREXFootingI).get_Volume(out double lenght, out double width, out double height);
                // "N2" gives two decimals with the current culture's group separator, so 1234.5
                // becomes "1,234.50" under an English culture.
                return "Footing" + lenght.ToString("N2") + "x" + width.ToString("N2") + "x" + height.ToString("N2");
            }
            else if (obj is ADVANCEEXCHANGEMODELLib21.IGREXJoint)
            {
                return (obj as ADVANCEEXCHANGEMODELLib21.IGREXJoint).InternalName;
            }

            return null;
        }


        /// <summary>
        /// Only members have a material here; any other object, or a member whose material cannot
        /// be read, yields an empty string rather than null.
        /// </summary>
        public static object GetMaterial(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            string material = string.Empty;
            if (obj is ADVANCEEXCHANGEMODELLib21.IGREXMember)
            {
                ADVANCEEXCHANGEMODELLib21.IGREXMember member = obj as ADVANCEEXCHANGEMODELLib21.IGREXMember;
                ADVANCEEXCHANGEMODELLib21.GARRONOMaterial garrono_material = RevitLinkUtils.TryCatch(() => member.Material);
                if (garrono_material != null)
                {
                    material = garrono_material.Name;
                }
            }
            return material;
        }
        /// <summary>
        /// Only surfaces report a thickness, formatted as a length in the active document's units;
        /// everything else returns null.
        /// </summary>
        public static object GetThickness(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            if (obj is ADVANCEEXCHANGEMODELLib21.IGREXSurface)
            {
                return ((ADVANCEEXCHANGEMODELLib21.IGREXSurface)obj).Thickness.FormatLength(document);
            }
            return null;
        }

        /// <summary>
        /// Encodes an object's location as point strings joined by "--&gt;", with coordinates
        /// separated by commas: start, optional mid and end for beams and columns, sorted outline
        /// corners for plates, and the first grid line's ends for grids.
        /// </summary>
        public static object GetPosition(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;

            string sep = "-->";
            object outValue = null;
            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOBeam || obj is ADVANCEEXCHANGEMODELLib21.GARRONOColumn)
            {
                ProfileHelper profHlp = new ProfileHelper((ADVANCEEXCHANGEMODELLib21.IGREXLine)obj);
                XYZ startPoint = profHlp.GetPhysStartPoint().ToXYZ();
                XYZ endPoint = profHlp.GetPhysEndPoint().ToXYZ();
                XYZ midPoint = new XYZ();
                bool hasMid = false;
                // The physical mid point exists only for some profiles; when absent the output is
                // just start-->end.
                Autodesk.AdvanceSteel.Geometry.Point3d mid = profHlp.GetPhysMidPoint();
                if (mid != null)
                {
                    hasMid = true;
                    midPoint = mid.ToXYZ();
                }
                outValue = startPoint.FormatXYZ(document, ",") + (hasMid ? (sep + midPoint.FormatXYZ(document, ",")) : "") + sep + endPoint.FormatXYZ(document, ",");
            }
            else if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOPlate)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOPlate plate = obj as ADVANCEEXCHANGEMODELLib21.GARRONOPlate;
                // The outline is moved along the plate normal by the offset, so the reported
                // corners sit on the offset face rather than the reference face. Both stay in
                // meters, the unit FormatXYZ takes.
                double offset = plate.Offset;
                var polyline3D = plate.ToPolyline();
                var normalForPlate = plate.Normal.ToVector3d();
                polyline3D.TransformBy(Matrix3d.GetTranslation(offset * normalForPlate));
                var list = polyline3D.Vertices.OfType<Point3d>().ToList();

                List<Autodesk.Revit.DB.XYZ> listOfRevitPoint = new List<Autodesk.Revit.DB.XYZ>();
                for (int i = 0; i < list.Count; i++)
                {
                    Autodesk.Revit.DB.XYZ p = list[i].ToXYZ();
                    // Rounding to two decimals before sorting keeps tiny numeric noise from
                    // changing either the order or the printed text.
                    listOfRevitPoint.Add(new Autodesk.Revit.DB.XYZ(Math.Round(p.X, 2), Math.Round(p.Y, 2), Math.Round(p.Z, 2)));
                }
                // Sorting by X, then Y, then Z makes the string independent of the polyline's
                // vertex order, so two equal plates drawn from different start corners compare
                // equal.
                listOfRevitPoint = listOfRevitPoint.OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z).ToList();

                for (int i = 0; i < listOfRevitPoint.Count; i++)
                {
                    outValue += listOfRevitPoint[i].FormatXYZ(document, ",");
                    if (i != listOfRevitPoint.Count - 1)
                        outValue += sep;
                }
            }
            else if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOGrid)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOGrid grid = (ADVANCEEXCHANGEMODELLib21.GARRONOGrid)obj;
                ADVANCEEXCHANGEMODELLib21.GARRONOGridLine firstLine = null;
                // Y grid lines take priority; the X set is only used when the grid has no Y lines,
                // and a grid with neither leaves the result null.
                if (grid.NbOfYGridLines > 0)
                    firstLine = grid.get_GridLineY(0); //get the first grid
                else if (grid.NbOfXGridLines > 0)
                    firstLine = grid.get_GridLineX(0);

                if (firstLine != null)
                {
                    Autodesk.Revit.DB.XYZ startPoint = firstLine.Start.ToXYZ();
                    Autodesk.Revit.DB.XYZ endPoint = firstLine.End.ToXYZ();
                    outValue = startPoint.FormatXYZ(document, ",") + sep + endPoint.FormatXYZ(document, ",");
                }
            }
            return outValue;
        }

        /// <summary>
        /// Only beams and columns have an angle here; it is read from the profile data built for
        /// the section and formatted as an angle for the active document.
        /// </summary>
        public static object GetAngle(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            IFamilyProfileDataProvider prof = null;

            if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOBeam)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOBeam beam = obj as ADVANCEEXCHANGEMODELLib21.GARRONOBeam;
                // The family key falls back to the section class when the section has no standard
                // name.
                string key = string.IsNullOrEmpty(beam.SectionStart.Standard) ? beam.SectionStart.Class : beam.SectionStart.Standard;
                FamilyInfoImpl info = new FamilyInfoImpl(SyncObjectType.Beam, key, beam.SectionStart.Name, beam.SectionStart.Class, true, beam.SectionStart is ADVANCEEXCHANGEMODELLib21.IGREXSectionType);
                prof = new ALDENORBeamProfileData(beam, info);

            }
            else if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOColumn)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOColumn column = obj as ADVANCEEXCHANGEMODELLib21.GARRONOColumn;
                string key = string.IsNullOrEmpty(column.SectionStart.Standard) ? column.SectionStart.Class : column.SectionStart.Standard;
                FamilyInfoImpl info = new FamilyInfoImpl(SyncObjectType.Column, key, column.SectionStart.Name, column.SectionStart.Class, true, column.SectionStart is ADVANCEEXCHANGEMODELLib21.IGREXSectionType);
                prof = new ALDENORColumnProfileData(column, info);
            }
            if (prof != null)
            {
                double angle = prof.GetProfileData().Angle;
                return angle.FormatAngle(document);
            }
            return null;
        }
        /// <summary>
        /// Returns the approval status name without its leading "e", so eAS_None becomes "AS_None";
        /// objects that are not IGREXJoint2 give null.
        /// </summary>
        public static object GetApprovalStatus(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            string approvalStatus = null;
            if (obj is ADVANCEEXCHANGEMODELLib21.IGREXJoint2)
            {
                ADVANCEEXCHANGEMODELLib21.IGREXJoint2 joint2 = obj as ADVANCEEXCHANGEMODELLib21.IGREXJoint2;
                // Any value above eAS_Rejected is written back to the joint as eAS_None, so
                // reading this attribute can change the joint itself.
                if (joint2.ApprovalStatus > ADVANCEEXCHANGEMODELLib21.eApprovalStatus.eAS_Rejected)
                {
                    //fails as API return inconsistent status 0xFF instead of 0
                    joint2.ApprovalStatus = ADVANCEEXCHANGEMODELLib21.eApprovalStatus.eAS_None;
                }
                // TrimStart removes every leading 'e', not just one, which matters only if an enum
                // name begins with several.
                approvalStatus = Enum.GetName(typeof(ADVANCEEXCHANGEMODELLib21.eApprovalStatus), joint2.ApprovalStatus).TrimStart('e');
            }

            return approvalStatus;
        }

        /// <summary>
        /// Describes the X grid axes as "Name(x,y;x,y) " entries in order, with a trailing space
        /// after each; a grid with no X lines returns the boolean false instead of a string.
        /// </summary>
        public static object GetGridLinesX(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;

            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            string output = "";
            if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOGrid)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOGrid grid = (ADVANCEEXCHANGEMODELLib21.GARRONOGrid)obj;
                if (grid.NbOfXGridLines <= 0)
                    return false;

                if (grid.NbOfXGridLines >= 1)
                {
                    IList<ADVANCEEXCHANGEMODELLib21.IGREXGridLine> axes = new List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>();
                    for (int i = 0; i < grid.NbOfXGridLines; i++)
                    {
                        axes.Add(grid.get_GridLineX(i));
                    }
                    // Axes are ordered before formatting so the resulting text does not depend on
                    // the index order in the grid.
                    axes = RevitLinkUtils.OrderGridAxesList(axes);
                    foreach (ADVANCEEXCHANGEMODELLib21.IGREXGridLine axis in axes)
                    {
                        if (RevitLinkUtils.RevitGrid_ShouldIgnoreAxis(axis))
                            continue;
                        string grid_str = axis.Name + "("
                            + axis.Start.ToXYZ().Format2D(document, ",") + ";"
                            + axis.End.ToXYZ().Format2D(document, ",")
                            + ") ";
                        output += grid_str;
                    }
                    // When every axis was skipped, a fixed marker string is returned instead of an
                    // empty string.
                    if (string.IsNullOrEmpty(output))
                        output = "#@#@#@#@#@";
                }
                else
                    return false;
            }
            // Non-grid objects fall through and return an empty string, not null or false.
            return output;
        }
        /// <summary>
        /// Same as the X version but for Y grid lines: false when there are none, the fixed marker
        /// when all are ignored, and an empty string for non-grid objects.
        /// </summary>
        public static object GetGridLinesY(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;

            Document document = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            string output = "";
            if (obj is ADVANCEEXCHANGEMODELLib21.GARRONOGrid)
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOGrid grid = (ADVANCEEXCHANGEMODELLib21.GARRONOGrid)obj;
                if (grid.NbOfYGridLines <= 0)
                    return false;
                if (grid.NbOfYGridLines >= 1)
                {
                    IList<ADVANCEEXCHANGEMODELLib21.IGREXGridLine> axes = new List<ADVANCEEXCHANGEMODELLib21.IGREXGridLine>();
                    for (int i = 0; i < grid.NbOfYGridLines; i++)
                    {
                        axes.Add(grid.get_GridLineY(i));
                    }
                    axes = RevitLinkUtils.OrderGridAxesList(axes);
                    foreach (ADVANCEEXCHANGEMODELLib21.IGREXGridLine axis in axes)
                    {
                        if (RevitLinkUtils.RevitGrid_ShouldIgnoreAxis(axis))
                            continue;
                        // Each axis adds "Name(start;end) " using 2D coordinates, e.g.
                        // "A(0,0;0,10) " for an axis named A from the origin to (0,10) in document
                        // units.
                        output += axis.Name + "("
                            + axis.Start.ToXYZ().Format2D(document, ",") + ";"
                            + axis.End.ToXYZ().Format2D(document, ",")
                            + ") ";
                    }
                    if (string.IsNullOrEmpty(output))
                        output = "#@#@#@#@#@";
                }
                else
                    return false;
            }
            return output;
        }

        /// <summary>
        /// Returns the joint object itself rather than a formatted value, leaving the caller to
        /// read its parameters; non-joints give null.
        /// </summary>
        public static object GetJointParameters(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj != null)
            {
                ADVANCEEXCHANGEMODELLib21.IGREXJoint joint = obj as ADVANCEEXCHANGEMODELLib21.IGREXJoint;
                if (joint != null)
                    return joint;
            }
            return null;
        }

        /// <summary>
        /// Joints get the sorted, comma-joined assembly marks of the objects they created; other
        /// members give their own mark; anything else gives an empty string.
        /// </summary>
        public static object GetMark(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            string mark = string.Empty;
            ADVANCEEXCHANGEMODELLib21.GARRONOJoint joint = obj as ADVANCEEXCHANGEMODELLib21.GARRONOJoint;
            if (joint != null)
                mark = GetConnectionMarks(joint, model, false) as string;
            else
            {
                ADVANCEEXCHANGEMODELLib21.IGREXMember member = obj as ADVANCEEXCHANGEMODELLib21.IGREXMember;
                if (member != null)
                    mark = member.Mark;
            }
            return mark;
        }

        /// <summary>
        /// Checks beam, column, plate, folded plate and poly beam in turn and takes the first
        /// match's single part mark; joints gather the marks of their created objects, and any
        /// other type yields an empty string.
        /// </summary>
        public static object GetSinglePartMark(object obj, ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            if (obj == null)
                return null;
            string spmark = string.Empty;
            ADVANCEEXCHANGEMODELLib21.GARRONOJoint joint = obj as ADVANCEEXCHANGEMODELLib21.GARRONOJoint;
            if (joint != null)
                spmark = GetConnectionMarks(joint, model, true) as string;
            else
            {
                ADVANCEEXCHANGEMODELLib21.GARRONOBeam beam = obj as ADVANCEEXCHANGEMODELLib21.GARRONOBeam;
                if (beam != null)
                    spmark = beam.SinglePartMark;
                else
                {
                    ADVANCEEXCHANGEMODELLib21.GARRONOColumn column = obj as ADVANCEEXCHANGEMODELLib21.GARRONOColumn;
                    if (column != null)
                        spmark = column.SinglePartMark;
                    else
                    {
                        ADVANCEEXCHANGEMODELLib21.GARRONOPlate plate = obj as ADVANCEEXCHANGEMODELLib21.GARRONOPlate;
                        if (plate != null)
                            spmark = plate.SinglePartMark;
                        else
                        {
                            ADVANCEEXCHANGEMODELLib21.GARRONOFoldedPlate foldedPlate = obj as ADVANCEEXCHANGEMODELLib21.GARRONOFoldedPlate;
                            if (foldedPlate != null)
                                spmark = foldedPlate.SinglePartMark;
                            else
                            {
                                ADVANCEEXCHANGEMODELLib21.GARRONOPolyBeam garronoPolyBeam = obj as ADVANCEEXCHANGEMODELLib21.GARRONOPolyBeam;
                                if (garronoPolyBeam != null)
                                    spmark = garronoPolyBeam.SinglePartMark;
                            }
                        }
                    }
                }
            }
            return spmark;
        }

        /// <summary>
        /// Collects the marks of the objects a joint created, found by matching their IDs against
        /// every object in the model, and returns them sorted and joined with ", ".
        /// </summary>
        public static object GetConnectionMarks(ADVANCEEXCHANGEMODELLib21.GARRONOJoint joint, ADVANCEEXCHANGEMODELLib21.GARRONOModel model, bool singlePartMarks)
        {
            string createdObjects = joint.StringParameter["CreatedObjects"];
            if (string.IsNullOrEmpty(createdObjects)) 
                return null;
            // The parameter is split on commas and each piece parsed as an integer; a non-numeric
            // or empty piece throws, which GetValue turns into a null result.
            List<int> ids = createdObjects.Split(',').Select(x => Convert.ToInt32(x)).ToList();
            if (ids.Count == 0)
                return null;
            List<string> marks = new List<string>();

            // Every model object is scanned once and tested against the ID list, so the cost grows
            // with both the model size and the number of created objects.
            foreach (ADVANCEEXCHANGEMODELLib21.IGREXObject obj in ((object[])model.Objects).OfType<ADVANCEEXCHANGEMODELLib21.IGREXObject>())
            {
                if (obj == null) 
                    continue;

                if (ids.Contains(obj.ID))
                {
                    if (singlePartMarks)
                    {
                        // The recursive call goes through the single part mark getter, so created
                        // objects of types it does not handle add nothing to the list.
                        string spm = GetSinglePartMark(obj, model) as string;
                        if(!string.IsNullOrEmpty(spm))
                            marks.Add(spm);
                    }
                    else
                    {
                        string mark = GetMark(obj, model) as string;
                        if (!string.IsNullOrEmpty(mark))
                            marks.Add(mark);
                    }
                }
            }

            if (marks.Count > 0)
            {
                // Sorting makes the output stable: IDs "12,7" with marks "B2" and "B1" give "B1,
                // B2" whatever order the model lists them in.
                marks.Sort();
                return string.Join(", ", marks);
            }
            // An empty string here means the IDs were present but no matching object had a
            // non-empty mark, which differs from the null returned for a missing list.
            return string.Empty;
        }
    }
}
