/*
 * Static helpers that move structural data between the active Revit document and an Advance Steel
 * exchange model. They cover unit and geometry conversions, polyline points and bulges, section
 * descriptors, joint filtering, project information, grid ordering and settings read through
 * reflection. Helpers that touch the active document reach it through the static App property,
 * which InitApplication sets, so that call must come first. GetPointsAndBulgesFromCurveArray
 * gathers deduplicated points, derives a plane normal from them or from the curves, then pairs
 * each point with a bulge from GetBulgeFromArc. GetJointsIdsMap builds a joint-to-created-objects
 * map that GetIgnoreIds and GetJointsCreatedObjectsMap use to decide what an import leaves out.
 * Many helpers swallow exceptions and return null, zero, false or empty values instead of
 * throwing.
 */
using Autodesk.Revit.DB;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Application.Objects;
using System.Windows.Media.Media3D;
using Autodesk.Revit.Exceptions;
using System.Linq;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using System.Collections;
using Autodesk.Revit.DB.ExtensibleStorage;
using ADVANCEEXCHANGEMODELLib21;
using ElementId = Autodesk.Revit.DB.ElementId;
using Document = Autodesk.Revit.DB.Document;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitLinkUtils
    {
		/// <summary>
		/// Cache filled on the first GetNextImage call and never cleared, so later calls reuse the
		/// same Bitmap instances.
		/// </summary>
		private static List<Bitmap> _bitmaps = new List<Bitmap>();
		/// <summary>
		/// Set only by InitApplication; every helper that reads the active document or creates
		/// Revit objects through it depends on that call having run first.
		/// </summary>
		public static UIApplication App
		{
			get;
			private set;
		}

		/// <summary>
		/// Name of the shared-parameter group that CreateSharedParameter looks up and creates when
		/// it is missing.
		/// </summary>
		public const string ALDENOR_GROUP = "IdAldenorGroup";

		/// <summary>
		/// Read by CanExportSolid, which reports exportable solids only when this is kSMLX.
		/// </summary>
		public static ImportExportFormat FileFormat
		{
			get;
			set;
		}

		public static LanguageType Language { get; set; }

		/// <summary>
		/// Returns null when no document is active in the UI, so callers such as ExportProjectInfo
		/// check for null before use.
		/// </summary>
		public static Autodesk.Revit.DB.Document getActiveDocument(this UIApplication app)
		{
			var doc = app.ActiveUIDocument;
			return (doc != null) ? doc.Document : null;
		}

		/// <summary>
		/// Gives 25.4 when the document's length display unit is feet, inches, fractional inches or
		/// feet-and-fractional-inches, and 1 for every other unit, metric ones included; a null
		/// Units object also leaves the factor at 1. Only the display format is read, not the
		/// internal units.
		/// </summary>
		public static double GetScale()
		{
			double scale = 1;
			Autodesk.Revit.DB.Units units = App.ActiveUIDocument.Document.GetUnits();
			if (units != null)
			{
				FormatOptions formatOptions = units.GetFormatOptions(SpecTypeId.Length);
				if (formatOptions.GetUnitTypeId() == UnitTypeId.Feet || formatOptions.GetUnitTypeId() == UnitTypeId.Inches || formatOptions.GetUnitTypeId() == UnitTypeId.FractionalInches || formatOptions.GetUnitTypeId() == UnitTypeId.FeetFractionalInches)
					scale = 25.4;
			}
			return scale;
		}

		public static void CreateSharedParameter()
        {
			// Get the active document
			Autodesk.Revit.DB.Document activeDocument = getActiveDocument(App);

			// Get the existing shared parameter file set
			string currentParameterFile = App.Application.SharedParametersFilename;
			// Kept unchanged so both the success path and the catch block can put back the user's
			// own shared parameter file after binding.
			string originalParameterFile = App.Application.SharedParametersFilename;

			// If the shared parameter file is not set or missing, then create a new one
			try
			{
				// A new path is chosen when none is set, when the set file's name lacks the
				// expected base name, or when the file is gone. An existing file beside the
				// assembly is reused, and an empty one is created otherwise. Any failure here is
				// swallowed and the method goes on with whatever file is set.
				if (string.IsNullOrEmpty(currentParameterFile) || !currentParameterFile.Contains(Path.GetFileNameWithoutExtension(HardcodedValues.PARAMS_FILE)) || !File.Exists(currentParameterFile))
				{
					// Create the file for storing the shared parameters
					// in the directory of the calling assembly
					string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					location += "\\" + HardcodedValues.PARAMS_FILE;
					if (!File.Exists(location))
					{
						// FileMode.CreateNew throws if the file appeared meanwhile; the enclosing
						// catch absorbs that.
						using (FileStream file = new FileStream(location, FileMode.CreateNew)) { }
					}
					App.Application.SharedParametersFilename = location;
				}
			}
			catch (Exception)
			{
			}

			// Get shared parameter file
			DefinitionFile definitionFile = App.Application.OpenSharedParameterFile();
			// Nothing can be bound without a definition file, so the method stops here.
			if (definitionFile == null)
				return;

			Transaction transaction = null;
			try
			{
				// A transaction is opened only when the document is neither inside one already nor
				// read-only. When a caller's transaction is open, the bindings join it and this
				// method neither commits nor rolls back.
				if (!activeDocument.IsModifiable && !activeDocument.IsReadOnly)
				{
					transaction = new Transaction(activeDocument, "Create shared parameter");
					transaction.Start();
				}


				// Get/create the shared parameter group
				DefinitionGroup definitionGroup = definitionFile.Groups.get_Item(ALDENOR_GROUP);
				// get_Item returns null for a missing group, so the group is created once and
				// reused on later calls.
				if (definitionGroup == null)
					definitionGroup = definitionFile.Groups.Create(ALDENOR_GROUP);

				// Get/create the shared parameter definition
				List<string> sharedParameters = new List<string>(){ };
				List<Definition> definitions = new List<Definition>();

				// Each name is looked up in the group first, so repeated calls reuse existing
				// definitions; new ones are numeric, hidden and not user-editable.
				foreach (var sharedParameter in sharedParameters)
				{
					var definition = definitionGroup.Definitions.get_Item(sharedParameter);

					if (definition == null)
					{
						ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(sharedParameter, SpecTypeId.Number);
						options.UserModifiable = false;
						options.Visible = false;
						definition = definitionGroup.Definitions.Create(options);
					}
					definitions.Add(definition);
				}

				// Get the category settings
				List<BuiltInCategory> builtInCategories = GetBuiltInCategories();

				// Instance binding
				List<CategorySet> categorySets = new List<CategorySet>();
				// One category set per definition keeps the two lists index-aligned for the
				// binding loop below.
				for (int i = 0; i < sharedParameters.Count; i++)
					categorySets.Add(CreateNewCategory(App, builtInCategories));


				BindingMap map = activeDocument.ParameterBindings;
				for (int i = 0; i < categorySets.Count; i++)
				{
					InstanceBinding instanceBinding = App.Application.Create.NewInstanceBinding(categorySets[i]);
					// Each instance binding attaches a definition to every category in its set,
					// grouped under Identity Data.
					map.Insert(definitions[i], instanceBinding, GroupTypeId.IdentityData);
				}
				

				//restore original shared param file
				App.Application.SharedParametersFilename = originalParameterFile;

				// Commit happens only for a transaction this method opened itself.
				if (transaction != null)
				{
					transaction.Commit();
					transaction.Dispose();
				}
            }
			catch (Exception)
			{ 
				//restore original shared param file
				App.Application.SharedParametersFilename = originalParameterFile;

				// HasStarted guards against rolling back a transaction that threw before Start.
				if (transaction != null && transaction.HasStarted())
				{
					transaction.RollBack();
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// A new list is built on every call, so callers may change it freely.
		/// </summary>
		public static System.Collections.Generic.List<BuiltInCategory> GetBuiltInCategories()
		{
			List<BuiltInCategory> builtInCategories = new List<BuiltInCategory>()
			{
				BuiltInCategory.OST_ProjectInformation, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Columns,
				BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFoundation,
				BuiltInCategory.OST_Floors, BuiltInCategory.OST_StructConnections, BuiltInCategory.OST_StructConnectionPlates, BuiltInCategory.OST_Grids,
				BuiltInCategory.OST_GenericModel
			};
			return builtInCategories;
		}

		/// <summary>
		/// Categories that the document lacks or that fail to load are skipped. The stiffener
		/// category contributes its subcategories, not itself, and if it is missing the null
		/// dereference ends that step in the catch.
		/// </summary>
		public static Autodesk.Revit.DB.CategorySet CreateNewCategory(UIApplication app, List<BuiltInCategory> builtInCategories)
		{
			Autodesk.Revit.DB.CategorySet categories = app.Application.Create.NewCategorySet();
			Category cat = null;
			foreach (BuiltInCategory builtInCat in builtInCategories)
			{
				try
				{
					cat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(builtInCat);
					if (cat != null)
						categories.Insert(cat);
				}
				catch (Exception)
				{ 
					//ignored
				}
			}

			try
			{
				cat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_StructuralStiffener);
				foreach (Category subCat in cat.SubCategories)
					categories.Insert(subCat);
			}
			catch (Exception)
			{
				//ignored
			}
			

			return categories;
		}

		/// <summary>
		/// With a third point the result is an arc through all three points; otherwise it is a
		/// bound line. A null endpoint or any exception from Revit's constructors gives null, so
		/// callers must check the result.
		/// </summary>
		public static Curve CreateCurve(XYZ endPoint1, XYZ endPoint2, XYZ pointOnArc = null)
		{
			try
			{
				if (endPoint1 != null && endPoint2 != null)
				{
					if (pointOnArc != null)
						return Arc.Create(endPoint1, endPoint2, pointOnArc);
					else
						return Line.CreateBound(endPoint1, endPoint2);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Returns the tessellated points of a curve or an edge, and an empty list for any other
		/// geometry object.
		/// </summary>
		public static List<XYZ> GetIListXYZFromGeometryObject(GeometryObject geomObj)
		{
			List<XYZ> retVal = new List<XYZ>();
			if (geomObj is Curve)
			{
				Curve curve = (Curve)geomObj;
				retVal.AddRange(curve.Tessellate()); 
			}
			else if (geomObj is Edge)
			{
				Edge edge = (Edge)geomObj;
				retVal.AddRange(edge.Tessellate());
			}

			return retVal;
		}

		/// <summary>
		/// Ids whose value is zero or negative, which covers InvalidElementId, return null without
		/// asking the document.
		/// </summary>
		public static Autodesk.Revit.DB.Element GetElement(ElementId id, Autodesk.Revit.DB.Document doc)
		{
			Autodesk.Revit.DB.Element element = null;
			if (doc != null && id != null && id.Value > 0)
				element = doc.GetElement(id);
			return element;
		}

		/// <summary>
		/// Compares the squared difference with EPS, so the real tolerance on the difference is the
		/// square root of EPS. With the default 1E-09, 1 and 1.00003 are equal (9E-10 &lt; 1E-09)
		/// but 1 and 1.0001 are not (1E-08).
		/// </summary>
		public static bool ISEQUAL(this double df1, double df2, double EPS = 1E-09)
		{
			return ((df1 - df2) * (df1 - df2)) < EPS;
		}

		/// <summary>
		/// True only when df1 is below df2 by more than EPS plus a part relative to df2: with df2 =
		/// 100 the margin is 1E-09 + 1E-07, so df1 must be under about 99.9999999.
		/// </summary>
		public static bool ISSMALLER(this double df1, double df2, double EPS = 1E-09)
		{
			return df1 < df2 - (EPS + EPS * Math.Abs(df2));
		}

		/// <summary>
		/// A null element or an empty name yields null instead of calling LookupParameter, which
		/// returns the first parameter with that name.
		/// </summary>
		public static Parameter ParameterByName(this Autodesk.Revit.DB.Element element, string name)
		{
			if (element == null || String.IsNullOrEmpty(name))
				return null;

			return element.LookupParameter(name);
		}

		public static XYZ GetMidPoint(XYZ first, XYZ second)
		{
			return new XYZ((first.X + second.X) / 2, (first.Y + second.Y) / 2, (first.Z + second.Z) / 2);
		}

		/// <summary>
		/// Must run before any helper that reads App; it also clears the family mapping cache so
		/// each command starts fresh. With ignoreTasksInProgress false, a running background task
		/// posts a warning and returns Failed without touching the document.
		/// </summary>
		public static Autodesk.Revit.UI.Result InitApplication(UIApplication app, bool ignoreTasksInProgress = false)
		{
			//initialize the application
			App = app;
			FamilyMappingUtils.Instance.Clear();

			//cannot do any import/export if a background calculation is in progress
			if (!ignoreTasksInProgress)
			{
				Autodesk.Revit.DB.Document doc = getActiveDocument(app);
				if (TransactionManager.IsAnyTaskInProgress(getActiveDocument(app)))
				{
					RevitWarnings.PostWarning(RevitWarnings.BackgroundCalculationsInProgress, doc);
					return Autodesk.Revit.UI.Result.Failed;
				}
			}

			//success
			return Autodesk.Revit.UI.Result.Succeeded;
		}

		/// <summary>
		/// Collects the endpoints of every curve, or two opposite points for full circles, into
		/// tabPoints. Any point within the ISEQUAL tolerance of one already there is dropped, so
		/// shared corners of a closed loop appear once.
		/// </summary>
		public static void GetPointsFromCurveArray(CurveArray curveArray, ref ArrayList tabPoints)
		{
			for (int i = 0; i < curveArray.Size; i++)
			{
				var curve = curveArray.get_Item(i);
				ArrayList curvePoints = new ArrayList();
				GetPointsFromCurve(curve, ref curvePoints);
				for (int j = 0; j < curvePoints.Count; j++)
					AddPointInTabNoDuplicates((XYZ)curvePoints[j], ref tabPoints);
			}
		}

		/// <summary>
		/// A full circle sets the normal directly from its own Normal, and hasInitArc stops the
		/// polyline result from replacing it; when several full circles are present the last one
		/// wins. Every other curve adds points to a polyline whose normal is used instead.
		/// </summary>
		public static void GetNormalFromCurvesArray(CurveArray curves, out XYZ vNormRevit)
		{
			vNormRevit = new XYZ();

			Polyline3d polylineGlobal = new Polyline3d();
			bool hasInitArc = false;

			for (int i = 0; i < curves.Size; i++)
			{
				var curve = curves.get_Item(i);
				if (curve is Arc)
				{
					if (!curve.IsBound)
					{
						Arc arc = (Arc)curve;
						vNormRevit = arc.Normal;
						hasInitArc = true;

					}
					else
					{
						Arc arc = (Arc)curve;
						XYZ startPtRevit = GetCurveEndPoint(arc, 0);
						XYZ endPtRevit = GetCurveEndPoint(arc, 1);
						XYZ vNormRevitTMP = arc.Normal;
						XYZ centerRevit = arc.Center;

						Point3d startPt = startPtRevit.ToPoint3d();
						Point3d endPt = endPtRevit.ToPoint3d();
						Vector3d vNorm = vNormRevitTMP.ToVector3d();
						Point3d center = centerRevit.ToPoint3d();
						Vector3d v1 = startPt.Subtract(center);
						Vector3d v2 = endPt.Subtract(center);
						double angleTMP = v1.GetAngleTo(v2, vNorm);
						polylineGlobal.Append(startPt);
						// Each step rotates v1 by a quarter of the sweep, giving three interior
						// points: for a 90 degree arc they sit at 22.5, 45 and 67.5 degrees from
						// the start.
						for (int j = 0; j < 3; j++)
						{
							v1 = v1.RotateBy(angleTMP / 4.0, vNorm);
							Point3d p = new Point3d(center);
							p.Add(v1);
							polylineGlobal.Append(p);
						}
						polylineGlobal.Append(endPt);
					}
				}
				else
				{
					XYZ startPntRevitTMP = GetCurveEndPoint(curve, 0);
					XYZ endPntRevitTMP = GetCurveEndPoint(curve, 1);
					Point3d startPnt = startPntRevitTMP.ToPoint3d();
					Point3d endPnt = endPntRevitTMP.ToPoint3d();
					polylineGlobal.Append(startPnt);
					polylineGlobal.Append(endPnt);
				}
			}
			if (!hasInitArc)
				vNormRevit = polylineGlobal.Normal.ToXYZ();
		}

		/// <summary>
		/// Keeps V1 fixed as the first segment and tries each following segment as V2; the first
		/// one not parallel to V1 gives the normal V1 x V2. Fewer than three points, or all points
		/// on one line, return false and leave vNormal as it was.
		/// </summary>
		public static bool GetNormalFromPoints(ArrayList tabPoints, ref XYZ vNormal)
		{
			if (tabPoints.Count < 3)
				return false;

			Point3d vBase = ((XYZ)tabPoints[0]).ToPoint3d();
			Vector3d V1 = ((XYZ)tabPoints[1]).ToPoint3d().Subtract(vBase);
			Vector3d vNormTMP = null;

			for (int index = 1; index < tabPoints.Count - 1; index++)
			{
				Point3d ptTMP = ((XYZ)tabPoints[index]).ToPoint3d();
				Vector3d V2 = ((XYZ)tabPoints[index + 1]).ToPoint3d().Subtract(ptTMP);

				if (V2.IsParallelTo(V1) == false)
				{
					vNormTMP = V1.CrossProduct(V2);
					vNormTMP.Normalize();
					vNormal = new XYZ(vNormTMP.x, vNormTMP.y, vNormTMP.z);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Linear scan, so adding n points costs O(n²). Points whose distance is below the ISEQUAL
		/// tolerance (about 3.2E-05) count as duplicates and are rejected with false.
		/// </summary>
		public static bool AddPointInTabNoDuplicates(XYZ point, ref ArrayList TabPoints)
		{
			for (int i = 0; i < TabPoints.Count; i++)
			{
				if (ISEQUAL(((XYZ)TabPoints[i]).DistanceTo(point), 0))
					return false;
			}
			TabPoints.Add(point);
			return true;
		}

		/// <summary>
		/// Any failure, such as having no active document, reports false, the same as an imperial
		/// unit.
		/// </summary>
		public static bool IsLengthUnitMetric()
		{
			bool isMetric = false;
			try
			{
				FormatOptions formatOptions = getActiveDocument(App).GetUnits().GetFormatOptions(SpecTypeId.Length);
				isMetric = formatOptions.GetUnitTypeId() == UnitTypeId.Meters || formatOptions.GetUnitTypeId() == UnitTypeId.Decimeters || formatOptions.GetUnitTypeId() == UnitTypeId.Centimeters
					|| formatOptions.GetUnitTypeId() == UnitTypeId.Millimeters || formatOptions.GetUnitTypeId() == UnitTypeId.MetersCentimeters;
			}
			catch (Exception)
			{
				//ignored
			}
			return isMetric;
		}

		/// <summary>
		/// A full circle has no endpoints, so it is represented by two opposite points at radius
		/// distance from the center, along a vector perpendicular to its normal. Other curves give
		/// their start and end. Nothing is deduplicated here; GetPointsFromCurveArray does that.
		/// </summary>
		public static void GetPointsFromCurve(Curve curve, ref ArrayList tabPoints)
		{
			if (curve is Arc && (!curve.IsBound))
			{
				Arc arc = (Arc)curve;
				XYZ cPointRevit = arc.Center;
				XYZ vNormRevit = arc.Normal;
				double dRadius = arc.Radius;

				Vector3d vperp = new Vector3d(vNormRevit.ToVector3d()).GetPerpVector().Normalize();
				vperp *= dRadius;
				Point3d cPoint = cPointRevit.ToPoint3d();


				Point3d pt1 = new Point3d(cPoint);
				pt1.Add(vperp);

				Point3d pt2 = new Point3d(cPoint);
				vperp.Negate();
				pt2.Add(vperp);

				tabPoints.Add(pt1.ToXYZ());
				tabPoints.Add(pt2.ToXYZ());
			}
			else
			{
				XYZ ptStartRevit = GetCurveEndPoint(curve, 0);
				XYZ ptEndRevit = GetCurveEndPoint(curve, 1);
				tabPoints.Add(ptStartRevit);
				tabPoints.Add(ptEndRevit);
			}
		}

		/// <summary>
		/// The help file is resolved relative to the folder of the executing assembly.
		/// </summary>
		public static void ShowHelp(Control control)
		{
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			if (myAssembly != null)
			{
				string docPath = Path.Combine(Path.GetDirectoryName(myAssembly.Location), HardcodedValues.PathToHelpFile);
				Help.ShowHelp(control, docPath);
			}
		}

		/// <summary>
		/// The suffix is appended by plain concatenation, so any separator must come from
		/// HardcodedValues.ReportLog. The folder is created if missing and its path returned either
		/// way.
		/// </summary>
		public static string GetOrCreateUserApplicationPath()
		{
			string logFileDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + HardcodedValues.ReportLog;
			if (!Directory.Exists(logFileDir))
				Directory.CreateDirectory(logFileDir);
			return logFileDir;
		}

		/// <summary>
		/// tabPoints and tabBulges grow in step, so index i of both describes the same vertex. The
		/// normal comes from the deduplicated points and falls back to GetNormalFromCurvesArray
		/// when that yields a zero vector.
		/// </summary>
		public static void GetPointsAndBulgesFromCurveArray(CurveArray tabCurves, ref ArrayList tabPoints, ref ArrayList tabBulges, out XYZ vNormalRevit)
		{
			vNormalRevit = new XYZ();
			ArrayList tabtmpPoints = new ArrayList();
			GetPointsFromCurveArray(tabCurves, ref tabtmpPoints);
			GetNormalFromPoints(tabtmpPoints, ref vNormalRevit);
			// GetNormalFromPoints leaves the zero vector set above when it fails, which is what
			// this test detects.
			if (ISEQUAL(vNormalRevit.GetLength(), 0))
			{
				GetNormalFromCurvesArray(tabCurves, out vNormalRevit);
			}
			for (int i = 0; i < tabCurves.Size; i++)
			{
				Curve curve = tabCurves.get_Item(i);
				if (curve != null)
				{
					double dBulge = 0.0;
					// For a full circle the center is stored as the point, and the radius,
					// converted by FeetToMeter, is stored as its bulge entry.
					if (curve is Arc && (!curve.IsBound))
					{
						Arc arc = (Arc)curve;
						XYZ cPointRevit = arc.Center;
						double dRadius = arc.Radius;
						Point3d cPoint = cPointRevit.ToPoint3d();
						tabPoints.Add(cPoint.ToXYZ());
						tabBulges.Add(dRadius.FeetToMeter());
					}
					else
					{
						// Lines keep bulge 0; bounded arcs get the tangent of a quarter of their
						// sweep, signed against the common normal.
						if (curve is Arc)
						{
							GetBulgeFromArc((Arc)curve, vNormalRevit, ref dBulge);
						}
						XYZ ptNextRevit = GetCurveEndPoint(curve, 0);
						XYZ ptCurrRevit = GetCurveEndPoint(curve, 1);
						// At most one point is added per curve: the start if it is new, otherwise
						// the end if that is new. A curve whose two ends are both already present
						// adds nothing.
						if (!IsPointInTab(ptNextRevit, tabPoints))
						{
							tabPoints.Add(ptNextRevit);
							tabBulges.Add(dBulge);
						}
						else if (!IsPointInTab(ptCurrRevit, tabPoints))
						{
							tabPoints.Add(ptCurrRevit);
							tabBulges.Add(dBulge);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the vector from the chord midpoint to the arc's parameter midpoint, the same
		/// vector that GetMidPoint on a line adds back to its chord midpoint. An unbounded arc
		/// returns false with a zero vector.
		/// </summary>
		public static bool GetBulgeFromArc(Arc arcA, out XYZ vecBulge)
		{
			vecBulge = new XYZ();
			if (!arcA.IsBound)
				return false;

			XYZ ptArcRevit = arcA.Evaluate(0.5, true);
			XYZ ptBeginRevit = GetCurveEndPoint(arcA, 0);
			XYZ ptEndRevit = GetCurveEndPoint(arcA, 1);

			Point3d ptBegin = ptBeginRevit.ToPoint3d();
			Point3d ptArc = ptArcRevit.ToPoint3d();
			Point3d ptEnd = ptEndRevit.ToPoint3d();
			// Point on arc is on the middle of the chord
			// Chord lenght is 2*radius*Sin(beta) where beta is the angle formed by one of the bounds of the bulge-arc
			// So 2*Sin(beta) = ChordLn/radius
			Vector3d halfChord = new Vector3d(ptEnd.Subtract(ptBegin));
			halfChord *= 0.5;

			// ptEnd is reused here to hold the chord midpoint, begin plus half the chord.
			ptEnd = ptBeginRevit.ToPoint3d();
			ptEnd.Add(halfChord);
			Vector3d chordMidToArc = ptArc.Subtract(ptEnd);
			vecBulge = chordMidToArc.ToXYZ();
			return true;
		}

		/// <summary>
		/// The bulge is the tangent of a quarter of the swept angle: a half circle (pi) gives 1, a
		/// quarter circle (pi/2) about 0.414. The sign flips when the arc's normal points against
		/// baseNormal, so all arcs of a loop are measured in the same sense. An exception returns
		/// false and may leave a partial value in dfBulge.
		/// </summary>
		public static bool GetBulgeFromArc(Arc arcA, XYZ baseNormal, ref double dfBulge)
		{
			try
			{
				dfBulge = 0;
				if (!arcA.IsBound)
					return false;

				XYZ ptBeginRevit = GetCurveEndPoint(arcA, 0);
				XYZ ptEndRevit = GetCurveEndPoint(arcA, 1);
				XYZ vNormalRevit = arcA.Normal;
				XYZ ptCenterRevit = arcA.Center;

				Point3d ptBegin = ptBeginRevit.ToPoint3d();
				Point3d ptEnd = ptEndRevit.ToPoint3d();
				Vector3d refNormal = vNormalRevit.ToVector3d();
				Point3d ptArcCenter = ptCenterRevit.ToPoint3d();
				Vector3d v1 = ptBegin.Subtract(ptArcCenter);
				Vector3d v2 = ptEnd.Subtract(ptArcCenter);
				double angle = v1.GetAngleTo(v2, refNormal);
				dfBulge = Math.Tan(angle / 4);
				Vector3d baseNrm = baseNormal.ToVector3d();
				

				baseNrm.Normalize();
				refNormal.Normalize();
				if (refNormal.DotProduct(baseNrm) < 0)
					dfBulge = -dfBulge;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public static bool IsPointInTab(XYZ point, ArrayList TabPoints)
		{
			int nn = 0;
			return IsPointInTab(point, TabPoints, ref nn);
		}

		/// <summary>
		/// nIndex is the first matching position, or -1 when no point lies within the ISEQUAL
		/// tolerance.
		/// </summary>
		public static bool IsPointInTab(XYZ point, ArrayList TabPoints, ref int nIndex)
		{
			nIndex = -1;
			for (int n = 0; n < TabPoints.Count; n++)
			{
				if (ISEQUAL(((XYZ)TabPoints[n]).DistanceTo(point), 0))
				{
					nIndex = n;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// If GetEndPoint throws, the zero vector is returned, so to the caller a failure looks
		/// like a point at the origin.
		/// </summary>
		public static XYZ GetCurveEndPoint(this Curve curve, int index)
		{
			XYZ endPoint = new XYZ();
			try
			{
				endPoint = curve.GetEndPoint(index);
			}
			catch (Exception)
			{
			}
			return endPoint;
		}

		/// <summary>
		/// Builds a frame whose X axis runs from start toward end and maps each tessellated edge
		/// point into it, so a point's x is its distance along that direction. dBestDist is both
		/// input and output: only points beyond the caller's current best update it, so several
		/// faces can be scanned in turn.
		/// </summary>
		public static bool CalculateExtremityPoint(Face currentFace, Point3d start, Point3d end, ref double dBestDist, ref Point3d resultPt)
		{
			bool res = false;
			Matrix3d trsf = new Matrix3d();
			Vector3d wantedNormal = end.Subtract(start);
			double dlen = wantedNormal.GetLength();
			wantedNormal.Normalize();
			Vector3d vperp = wantedNormal.GetPerpVector();
			Vector3d cross = wantedNormal.CrossProduct(vperp);
			trsf.SetCoordSystem(start, wantedNormal, vperp, cross);
			Matrix3d inversTrsf = trsf.GetInverse();

			//iterate the edgeloops of the face
			var edgeloops = currentFace.EdgeLoops;
			for (int i = 0; i < edgeloops.Size; i++)
			{
				var edgeloop = edgeloops.get_Item(i);


				for (int j = 0; j < edgeloop.Size; j++)
				{
					var edge = edgeloop.get_Item(j);
					var cloOriginal = GetIListXYZFromGeometryObject(edge);
					
					
					for (int cloIndex = 0; cloIndex < cloOriginal.Count; cloIndex++)
					{
						Point3d pt = cloOriginal[cloIndex].ToPoint3d();
						pt.TransformBy(inversTrsf);
						if (dBestDist < pt.x)
						{
							dBestDist = pt.x;
							resultPt = cloOriginal[cloIndex].ToPoint3d();
							res = true;
						}
					}
				}
			}
			// Subtracting the segment length turns the best projection into the overshoot past
			// end. With start at 0, end at 10 and a vertex at x = 12, dBestDist becomes 2; a best
			// vertex at x = 7 gives -3, which the next step makes 3.
			if (res)
				dBestDist -= dlen;

			if (dBestDist < 0)
				dBestDist *= -1;

			return res;
		}

		/// <summary>
		/// nCounter is 1-based: 1 picks the first loaded image, and values outside 1 to the loaded
		/// count fall back to resource "1". Resources that fail to load are skipped, so later
		/// images shift down one index.
		/// </summary>
		public static Bitmap GetNextImage(int nCounter)
		{
			Bitmap ret = ResourceManager.GetObject<Bitmap>("1");

			try
			{
				if (_bitmaps != null)
				{
					if (_bitmaps.Count == 0)
					{
						// Loading runs only while the cache is empty.
						for (int i = 0; i < 24; i++)
						{
							var item = (i + 1).ToString();
							var image = ResourceManager.GetObject<Bitmap>(item);
							if (image != null)
								_bitmaps.Add(image);
						}
					}
					if (nCounter > 0 && nCounter <= _bitmaps.Count)
						ret = _bitmaps[nCounter - 1];
				}
			}
			catch (Exception)
			{ 
				//ignored
			}
				
			return ret;
		}


		/// <summary>
		/// Left and right swap when isMirror is true; AtCenter and any value not listed keep Origin
		/// on both axes.
		/// </summary>
		public static void ConvertRefAxis2Justification(bool isMirror, GeomRefAxis refAxis, out YJustification yjust, out ZJustification zjust)
		{
			// default configuration
			yjust = YJustification.Origin;
			zjust = ZJustification.Origin;

			switch (refAxis)
			{
				case GeomRefAxis.AtContourCenter:
					yjust = YJustification.Center;
					zjust = ZJustification.Center;
					break;
				case GeomRefAxis.AtTop:
					zjust = ZJustification.Top;
					break;
				case GeomRefAxis.AtLeft:
					{
						if (isMirror == true)
							yjust = YJustification.Right;
						else
							yjust = YJustification.Left;

						break;
					}
				case GeomRefAxis.AtBottom:
					zjust = ZJustification.Bottom;
					break;
				case GeomRefAxis.AtRight:
					if (isMirror == true)
						yjust = YJustification.Left;
					else
						yjust = YJustification.Right;

					break;
				case GeomRefAxis.AtCenter:
					break;
				case GeomRefAxis.AtLeft_AtBottom:
					if (isMirror == true)
						yjust = YJustification.Right;
					else
						yjust = YJustification.Left;

					zjust = ZJustification.Bottom;
					break;
				case GeomRefAxis.AtRight_AtBottom:
					if (isMirror == true)
						yjust = YJustification.Left;
					else
						yjust = YJustification.Right;

					zjust = ZJustification.Bottom;
					break;
				case GeomRefAxis.AtRight_AtTop:
					if (isMirror == true)
						yjust = YJustification.Left;
					else
						yjust = YJustification.Right;

					zjust = ZJustification.Top;
					break;
				case GeomRefAxis.AtLeft_AtTop:
					if (isMirror == true)
						yjust = YJustification.Right;
					else
						yjust = YJustification.Left;

					zjust = ZJustification.Top;
					break;
			}
		}

		/// <summary>
		/// Maps each row and column position one to one; any value outside the listed cases gives
		/// kContourCenter.
		/// </summary>
		public static eRefAxis ConvertRefAxis(eReferenceAxis from)
		{
			eRefAxis refAxis = eRefAxis.kContourCenter;
			switch (from)
			{
				case eReferenceAxis.eUpperRow_LeftRef:
					refAxis = eRefAxis.kUpperLeft;
					break;
				case eReferenceAxis.eUpperRow_Center:
					refAxis = eRefAxis.kUpperSys;
					break;
				case eReferenceAxis.eUpperRow_RightRef:
					refAxis = eRefAxis.kUpperRight;
					break;
				case eReferenceAxis.eMiddleRow_LeftRef:
					refAxis = eRefAxis.kMidLeft;
					break;
				case eReferenceAxis.eMiddleRow_Center:
					refAxis = eRefAxis.kSysSys;
					break;
				case eReferenceAxis.eMiddleRow_RightRef:
					refAxis = eRefAxis.kMidRight;
					break;
				case eReferenceAxis.eLowerRow_LeftRef:
					refAxis = eRefAxis.kLowerLeft;
					break;
				case eReferenceAxis.eLowerRow_Center:
					refAxis = eRefAxis.kLowerSys;
					break;
				case eReferenceAxis.eLowerRow_RightRef:
					refAxis = eRefAxis.kLowerRight;
					break;
				case eReferenceAxis.eContourCenter:
					refAxis = eRefAxis.kContourCenter;
					break;
			}
			return refAxis;
		}

		/// <summary>
		/// Works only for objects that support external reference links and only when the file
		/// exists. AddExternalReference returns through refName the name under which the link is
		/// then made.
		/// </summary>
		public static void LinkWithExternalReference(IGREXObject pObject, GARRONOModel pModel, string externalRef)
		{
			IGREXExternalReferenceLink pLink = pObject as IGREXExternalReferenceLink;
			if (pLink != null)
			{
				if (File.Exists(externalRef))
				{
					string refName = string.Empty;
					pModel.AddExternalReference(externalRef, "SAT Files", ref refName);
					pLink.LinkExternalReference(refName);
				}
			}
		}

		/// <summary>
		/// Adds the bulge vector to the chord midpoint, giving a point on the arc; CADBulge is
		/// tried first, then AnalyticBulge if that throws or is null. Returns null when both are
		/// missing or the bulge is zero, so a null result also marks a straight line.
		/// </summary>
		public static Autodesk.Revit.DB.XYZ GetMidPoint(this IGREXLine garronoLine)
		{
			Autodesk.Revit.DB.XYZ midPoint = null;
			Autodesk.Revit.DB.XYZ start = garronoLine.CADStart.ToXYZ();
			Autodesk.Revit.DB.XYZ end = garronoLine.CADEnd.ToXYZ();

			GARRONOGeometryVector bulge = TryCatch<GARRONOGeometryVector>(() => garronoLine.CADBulge);
			if (bulge == null) bulge = TryCatch<GARRONOGeometryVector>(() => garronoLine.AnalyticBulge);
			if (bulge == null) { return midPoint; }

			Autodesk.Revit.DB.XYZ bulgeV = bulge.ToXYZ();
			if (!bulgeV.IsZeroLength())
			{
				Autodesk.Revit.DB.XYZ startToEnd = end.Subtract(start);
				double halfLength = startToEnd.GetLength() / 2;

				startToEnd = startToEnd.Normalize();
				startToEnd = startToEnd.Multiply(halfLength);

				midPoint = start.Add(startToEnd);
				midPoint = midPoint.Add(bulgeV);
			}

			return midPoint;
		}

		public static void SwapValues<T>(ref T first, ref T second)
		{
			T temp = first;
			first = second;
			second = temp;
		}

		/// <summary>
		/// The axis runs from end to start, and the angle of the profile normal about it is
		/// measured from a reference that depends on the member's orientation and on whether it is
		/// curved.
		/// </summary>
		public static double GetRotation(this IGREXLine beam)
		{
			double rotation = 0;
			if (beam == null) return rotation;

			Autodesk.Revit.DB.XYZ start = beam.CADStart.ToXYZ(), end = beam.CADEnd.ToXYZ();
			Autodesk.Revit.DB.XYZ directionUnit = start.Subtract(end).Normalize();
			Autodesk.Revit.DB.XYZ bulgeMid = GetMidPoint(beam);

			Autodesk.Revit.DB.XYZ normalToProfileXZ = beam.Normal.ToXYZ();

			// Vertical members measure from Y when they are columns whose start section is
			// IGREXSectionType, and from X otherwise.
			if (Autodesk.AdvanceSteelLink.Mapping.Utils.ExtensionMethods.IsParallelTo(directionUnit, Autodesk.Revit.DB.XYZ.BasisZ, 1e-08))
			{
				if (beam is IGREXColumn && beam.SectionStart is IGREXSectionType)
				{
					rotation = Autodesk.AdvanceSteelLink.Mapping.Utils.ExtensionMethods.GetAngleWithReference(Autodesk.Revit.DB.XYZ.BasisY, normalToProfileXZ, directionUnit);
				}
				else
					rotation = Autodesk.AdvanceSteelLink.Mapping.Utils.ExtensionMethods.GetAngleWithReference(XYZ.BasisX, normalToProfileXZ, directionUnit);
			}
			else
			{
				// A non-null bulge midpoint marks a curved member, which uses the plain angle
				// between its normal and Z.
				if (bulgeMid != null)
					rotation = normalToProfileXZ.AngleTo(XYZ.BasisZ);
				else
				{
					// (d x Z) x d is Z with its part along d removed, the upward direction across
					// the member; for a member along X it is Z itself.
					Autodesk.Revit.DB.XYZ auxUnit = directionUnit.CrossProduct(XYZ.BasisZ).CrossProduct(directionUnit);
					rotation = Autodesk.AdvanceSteelLink.Mapping.Utils.ExtensionMethods.GetAngleWithReference(auxUnit, normalToProfileXZ, directionUnit);
				}
			}

			// Brings results above pi into the range down to -pi, so 3pi/2 becomes -pi/2, while
			// values within tolerance of pi stay as they are.
			if (ISEQUAL(rotation, Math.PI) == false && rotation > Math.PI)
				rotation -= 2 * Math.PI;
			return rotation;
		}

		/// <summary>
		/// Looks at the first valid symbol only; a family without symbols gives Unknown.
		/// </summary>
		public static SyncObjectType GetSyncObjectTypeFromFamily(Autodesk.Revit.DB.Family fam)
		{
			ElementId symId = fam.GetFamilySymbolIds().Where(e => e != ElementId.InvalidElementId).FirstOrDefault();
			if (symId != null)
			{
				return GetSyncObjectTypeFromSymbol((FamilySymbol)GetElement(symId, fam.Document));
			}
			return SyncObjectType.Unknown;
		}

		/// <summary>
		/// Categories are compared by name against those of the active document, not the element's
		/// own document; only structural columns and structural framing are recognised.
		/// </summary>
		public static SyncObjectType GetSyncObjectTypeFromSymbol(this Autodesk.Revit.DB.ElementType elementType)
		{
			if ((elementType == null) || (elementType.Category == null))
				return SyncObjectType.Unknown;

			string categoryName = elementType.Category.Name;
			Autodesk.Revit.DB.Document doc = getActiveDocument(App);
			Category category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralColumns);
			if (category != null && categoryName.Equals(category.Name))
				return SyncObjectType.Column;
			category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralFraming);
			if (category != null && categoryName.Equals(category.Name))
				return SyncObjectType.Beam;
			return SyncObjectType.Unknown;
		}

		/// <summary>
		/// Falls back to "Unknown" only when GetName throws.
		/// </summary>
		public static string SyncObjectType2String(this SyncObjectType type)
		{
			string ret = "Unknown";
			try
			{
				ret = Enum.GetName(typeof(SyncObjectType), type);
			}
			catch (Exception) { }
			return ret;
		}

		/// <summary>
		/// True when the section, translated to a profile name, maps to no Revit family; an empty
		/// standard or name gives false.
		/// </summary>
		public static bool IsOldSectionMapping(string sectionStandard, string sectionName)
		{
			if (string.IsNullOrEmpty(sectionStandard) || string.IsNullOrEmpty(sectionName))
				return false;

			string name = "";
			string ratingALDENOR = "";
			MappingUtils.GetASProfileForALDENOR(sectionStandard, sectionName, out name, out ratingALDENOR);
			if (MappingUtils.GetRevitFamilyNamesForASProfile(name).Count == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Needs FileFormat kSMLX, a category in the filter below and at least one solid at Fine
		/// detail; anything else, including a null element, gives false.
		/// </summary>
		public static bool CanExportSolid(Autodesk.Revit.DB.Element element)
		{
			if (element == null)
				return false;

			if (FileFormat == ImportExportFormat.kSMLX)
			{  
				var geometryOptions = App.Application.Create.NewGeometryOptions();
				geometryOptions.DetailLevel = ViewDetailLevel.Fine;

				var elementFilter = new LogicalOrFilter(new List<ElementFilter>() { new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns), new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming),
					new ElementCategoryFilter(BuiltInCategory.OST_StructuralFramingOther), new ElementCategoryFilter(BuiltInCategory.OST_Purlin), new ElementCategoryFilter(BuiltInCategory.OST_VerticalBracing),
					new ElementCategoryFilter(BuiltInCategory.OST_Joist), new ElementCategoryFilter(BuiltInCategory.OST_Columns), new ElementCategoryFilter(BuiltInCategory.OST_Walls),
					new ElementCategoryFilter(BuiltInCategory.OST_StructuralFoundation), new ElementCategoryFilter(BuiltInCategory.OST_Floors), new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
					new ElementCategoryFilter(BuiltInCategory.OST_Stairs), new ElementCategoryFilter(BuiltInCategory.OST_StairsRailing), new ElementCategoryFilter(BuiltInCategory.OST_Ramps),
					new ElementCategoryFilter(BuiltInCategory.OST_Fascia)});
				if (elementFilter.PassesFilter(element))
					return element.GetSolids(geometryOptions, false).Count > 0 ? true : false;
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// All Country names except None; a failure returns an empty list.
		/// </summary>
		public static List<string> GetCountries()
		{
			List<string> lstCountryNames = new List<string>();
			try
			{
				lstCountryNames = Enum.GetNames(typeof(Country)).ToList();
				if (lstCountryNames != null && lstCountryNames.Count > 0)
				{
					lstCountryNames.Remove(Enum.GetName(typeof(Country), Country.None));
				}
			}
			catch (Exception) { }
			return lstCountryNames;
		}



		/// <summary>
		/// Sections are collected once per ID from beams, poly beams and columns, with the first
		/// one seen kept. Each section then yields up to four descriptors, for beams and for
		/// columns, each split into concrete (flag true) and steel (flag false), only for
		/// combinations that some line actually uses.
		/// </summary>
		public static FamilyDescriptorArray GetDescriptors(IEnumerable<IGREXObject> objects)
		{
			Dictionary<int, IGREXSection> tabSections = new Dictionary<int, IGREXSection>();
			var tabFileObjectsBeams = objects.Where(x => x is IGREXBeam || x is IGREXPolyBeam).Cast<IGREXLine>();
			var tabFileObjectsColumns = objects.Where(x => x is IGREXColumn).Cast<IGREXLine>();

			foreach (var beam in tabFileObjectsBeams)
			{
				IGREXSection section = TryCatch<IGREXSection>(() => beam.SectionStart);
				if (section != null && !tabSections.ContainsKey(section.ID))
					tabSections.Add(section.ID, section);
			}

			foreach (var column in tabFileObjectsColumns)
			{
				IGREXSection section = TryCatch<IGREXSection>(() => column.SectionStart);
				if (section != null && !tabSections.ContainsKey(section.ID))
					tabSections.Add(section.ID, section);
			}

			FamilyDescriptorArray familyDescriptors = new FamilyDescriptorArray();

			foreach (var keyValue in tabSections)
			{
				var section = keyValue.Value;
				int id = section.ID;
				// An empty Standard falls back to the section's Class.
				var sectionStandard = string.IsNullOrEmpty(section.Standard) ? section.Class : section.Standard;
				Tuple<IGREXLine, IGREXLine> concreteAndSteelBeams = GetFirstLineConcreteAndSteel(tabFileObjectsBeams, id);
				Tuple<IGREXLine, IGREXLine> concreteAndSteelColumns = GetFirstLineConcreteAndSteel(tabFileObjectsColumns, id);
				if (concreteAndSteelBeams.Item1 != null)
				{
					familyDescriptors.Add(new FamilyDescriptor(section.Name, section.Class, sectionStandard, SyncObjectType.Beam, true, section is IGREXSectionType));
				}

				if (concreteAndSteelBeams.Item2 != null)
				{
					familyDescriptors.Add(new FamilyDescriptor(section.Name, section.Class, sectionStandard, SyncObjectType.Beam, false, section is IGREXSectionType));
				}

				if (concreteAndSteelColumns.Item1 != null)
				{
					familyDescriptors.Add(new FamilyDescriptor(section.Name, section.Class, sectionStandard, SyncObjectType.Column, true, section is IGREXSectionType));
				}

				if (concreteAndSteelColumns.Item2 != null)
				{
					familyDescriptors.Add(new FamilyDescriptor(section.Name, section.Class, sectionStandard, SyncObjectType.Column, false, section is IGREXSectionType));
				}
			}
			return familyDescriptors;
		}

		/// <summary>
		/// Returns the first concrete line and the first non-concrete line that use the section,
		/// either null if none. Generic-family sections and lines whose section or material throws
		/// are skipped, and the scan stops once both are found.
		/// </summary>
		public static Tuple<IGREXLine, IGREXLine> GetFirstLineConcreteAndSteel(IEnumerable<IGREXLine> lines, int sectionID)
		{
			IGREXLine lineConcrete = null;
			IGREXLine lineSteel = null;
			foreach (var line in lines)
			{
				var s = TryCatch<IGREXSection>(() => line.SectionStart);
				if (s != null)
				{
					if (s.Family != eSectionFamily.kGeneric_section_family && s.ID == sectionID)
					{
						var material = TryCatch<GARRONOMaterial>(() => line.Material);
						if (material != null)
						{
							if (lineConcrete == null && material.MaterialType == eMaterialType.kConcrete)
								lineConcrete = line;
							else if (lineSteel == null && material.MaterialType != eMaterialType.kConcrete)
								lineSteel = line;
						}
					}
				}
				if (lineConcrete != null && lineSteel != null)
					break;

			}
			return Tuple.Create(lineConcrete, lineSteel);
		}

		/// <summary>
		/// Maps each joint ID to the IDs in its comma-separated CreatedObjects parameter. An empty
		/// parameter gives an empty list, and a repeated joint ID keeps its first entry.
		/// </summary>
		public static Dictionary<int, IEnumerable<int>> GetJointsIdsMap(IEnumerable<IGREXJoint> joints, Dictionary<int, Point3d> pointsOnCreatedObjectsMap, GARRONOModel model)
		{
			Dictionary<int, IEnumerable<int>> _jointsIdsMap = new Dictionary<int, IEnumerable<int>>();
			foreach (var joint in joints)
			{
				IEnumerable<int> links = new List<int>();
				string jointCreatedObjects = joint.get_StringParameter("CreatedObjects");
				if (!String.IsNullOrEmpty(jointCreatedObjects))
				{
					// Select is lazy, so the split strings are parsed each time the sequence is
					// enumerated, and a non-numeric entry throws there, not here.
					links = jointCreatedObjects.Split(',').Select(x => Convert.ToInt32(x));
				}
				if (_jointsIdsMap.ContainsKey(joint.ID) == false)
				{
					_jointsIdsMap.Add(joint.ID, links);

					// Only for joints with one link, and only when both the model and the output
					// map are given: the first vertex, converted to millimetres, of the first
					// created surface that has vertices is stored under the joint's ID.
					if (joint.NbOfLinks == 1 && model != null && pointsOnCreatedObjectsMap != null)
					{
						//store the first vertex of the first created surface for joints with a single link
						foreach (int linkObjId in links)
						{
							var obj = model.GetObjectFromId(linkObjId) as IGREXObject;
							if (obj != null && obj is IGREXSurface)
							{
								Polyline3d polyline = (obj as IGREXSurface).ToPolyline().MeterToMM();
								if (polyline.VertexCount > 0)
								{
									Point3d vertexOut;
									polyline.GetVertexAt(0, out vertexOut);
									pointsOnCreatedObjectsMap.Add(joint.ID, vertexOut);
									break;
								}
							}
						}
					}
				}
			}
			return _jointsIdsMap;
		}

		/// <summary>
		/// The objects that the joints of the model created and that the ignore list keeps out of
		/// the import, by id.
		/// </summary>
		public static Dictionary<int, IGREXObject> GetJointsCreatedObjectsMap(GARRONOModel model, List<int> ignoreIds)
		{
			var createdObjects = new Dictionary<int, IGREXObject>();
			if (model == null || ignoreIds == null)
				return createdObjects;

			var joints = ((object[])model.Objects).OfType<IGREXJoint>();
			// Passing null for the point map and model skips the vertex lookup, so only the ID
			// lists are built.
			foreach (var ids in GetJointsIdsMap(joints, null, null).Values)
			{
				// Only IDs on the ignore list are kept, and each only once even when several
				// joints list it.
				foreach (var id in ids.Where(x => ignoreIds.Contains(x) && !createdObjects.ContainsKey(x)))
				{
					var createdObject = model.GetObjectFromId(id) as IGREXObject;
					if (createdObject != null)
						createdObjects.Add(id, createdObject);
				}
			}
			return createdObjects;
		}

		/// <summary>
		/// pointsOnCreatedObjectsMap stays null unless a model is given, in which case
		/// GetJointsIdsMap fills it.
		/// </summary>
		public static List<int> GetIgnoreIds(IEnumerable<IGREXObject> objects, out Dictionary<int, Point3d> pointsOnCreatedObjectsMap, GARRONOModel model = null)
		{
			List<int> _ignoreIds = new List<int>();
			var tabFileObjectsJoints = objects.OfType<IGREXJoint>();

			pointsOnCreatedObjectsMap = null;
			if (model != null)
				pointsOnCreatedObjectsMap = new Dictionary<int, Point3d>();

			var jointsIdsMap = GetJointsIdsMap(tabFileObjectsJoints, pointsOnCreatedObjectsMap, model);

			foreach (var joint in tabFileObjectsJoints)
			{
				bool isConstructionComponent = false;
				for (int i = 0, len = joint.NbOfLinks; i < len; i++)
				{
					var link = joint.get_Link(i) as IGREXObject;
					// A joint linked to an object that any joint created counts as built on
					// generated parts.
					if (link != null && jointsIdsMap.Values.Any(x => x.Contains(link.ID)))
					{
						isConstructionComponent = true;
						break;
					}
				}

				// The joint itself is dropped when it is built on created objects or is of an
				// unmatched kind. A joint whose InternalName matches a structural connection type,
				// case-insensitively, is kept while the objects it created are dropped.
				// jointsIdsMap holds every joint ID because it was built from the same sequence.
				if (isConstructionComponent == true)
				{
					_ignoreIds.Add(joint.ID);
				}
				else if (StructuralConnectionTypesData.GetItems().Any(x => x.Key.Equals(joint.InternalName, StringComparison.OrdinalIgnoreCase)))
				{
					//structural connections -> ignore the created objects
					_ignoreIds.AddRange(jointsIdsMap[joint.ID]);
				}
				else
				{
					//other connections -> ignore as whole
					_ignoreIds.Add(joint.ID);
				}
			}
			return _ignoreIds;
		}

		/// <summary>
		/// Copies name, number, address, issue date and status from project information onto the
		/// model, along with the storage seed, then sets the application prefix. Does nothing
		/// without a model, a document or project information.
		/// </summary>
		public static void ExportProjectInfo(GARRONOModel model)
		{
			Document doc = getActiveDocument(App);

			if (model == null || doc == null || doc.ProjectInformation == null)
				return;

			model.Seed = StorageTableUtils.Seed;

			ProjectInfo projectInfo = doc.ProjectInformation;
			Autodesk.Revit.DB.Parameter param = null;

			param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_NAME);
			model.ProjectName = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.GetParameterValue<string>(param);

			param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_NUMBER);
			model.Number = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.GetParameterValue<string>(param);

			param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_ADDRESS);
			model.BuildingLocation = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.GetParameterValue<string>(param);

			param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_ISSUE_DATE);
			model.ConstructionDate = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.GetParameterValue<string>(param);

			param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_STATUS);
			model.ProjectStatus = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.GetParameterValue<string>(param);

			model.SetPrefix(eApplicationPrefix.kApplicationAdvanceSteel);
		}

		public static void ImportProjectInfo(GARRONOModel model)
		{
			Document doc = getActiveDocument(App);

			if (model == null || doc == null || doc.ProjectInformation == null)
				return;

			// The seed is stored before the transaction starts, so it changes even if the
			// parameter writes fail.
			StorageTableUtils.Seed = model.Seed;

			// All five writes run in one transaction that StartAndCommit opens and commits.
			TransactionManager.StartAndCommit<bool>(doc, ResourceManager.GetString("R178"), () =>
		   {
			   ProjectInfo projectInfo = doc.ProjectInformation;
			   Autodesk.Revit.DB.Parameter param = null;

			   param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_NAME);
			   Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.SetParameterValue<string>(ref param, model.ProjectName);

			   param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_NUMBER);
			   Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.SetParameterValue<string>(ref param, model.Number);

			   param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_ADDRESS);
			   Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.SetParameterValue<string>(ref param, model.BuildingLocation);

			   param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_ISSUE_DATE);
			   Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.SetParameterValue<string>(ref param, model.ConstructionDate);

			   param = projectInfo.get_Parameter(BuiltInParameter.PROJECT_STATUS);
			   Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils.SetParameterValue<string>(ref param, model.ProjectStatus);

			   return true;
		   });
		}

		/// <summary>
		/// Uses only the first element's direction and returns a horizontal vector perpendicular to
		/// it. It returns null when the element type is unsupported or its direction has zero
		/// length, and the list must not be empty.
		/// </summary>
		public static Vector3d GetGridSequenceSortingDirection<T>(IList<T> entireList)
		{
			Vector3d vRet = null;
			Vector3d curPtVect = new Vector3d();

			if (typeof(T) == typeof(IGREXGridLine))
			{
				curPtVect = (entireList[0] as IGREXGridLine).End.ToPoint3d().Subtract((entireList[0] as IGREXGridLine).Start.ToPoint3d());
			}
			else if (typeof(T) == typeof(Autodesk.Revit.DB.Element) && entireList[0] is Grid)
			{
				Grid grid = entireList[0] as Grid;
				curPtVect = grid.Curve.GetEndPoint(1).ToPoint3d().Subtract(grid.Curve.GetEndPoint(0).ToPoint3d());
			}

			if (curPtVect.GetLength() > 0)
			{
				vRet = curPtVect.GetPerpVector();
				// Checking for Z coordinate
				if (vRet.z != 0)
				{
					// If X and Y equal to 0 then we don't know how to sort (Grid lines must be horizontal or vertical)
					if (vRet.x == 0 && vRet.y == 0)
						return null;
					vRet.z = 0;
				}
			}
			return vRet;
		}

		#region Grid axes ordering method that will help against Revit Grid Inconsistency
		/// <summary>
		/// Lists of fewer than two items come back unchanged. Others are sorted by where each grid
		/// line crosses a line through the origin along the sort direction.
		/// </summary>
		public static IList<T> OrderGridAxesList<T>(IList<T> inputList)
		{
			IList<T> retList = null;
			if (inputList != null && inputList.Count > 1)
			{
				Point3d origin = new Point3d() { x = 0, y = 0, z = 0 };
				Vector3d sortDirection = GetGridSequenceSortingDirection<T>(inputList);
				Func<Point3d, double> howToSort = p => p.x;
				// When the direction has no X part, positions along it differ only in Y, so Y
				// becomes the key.
				if (sortDirection.x == 0)
					howToSort = p => p.y;

				Line3d sortLine = new Line3d(origin, sortDirection);
				// With X as the key, grids crossing the sort line at x = 5 and x = -3 come out as
				// -3 then 5. Grids that miss the sort line get key 0, and OrderBy keeps equal keys
				// in input order.
				retList = inputList.OrderBy(gl =>
				{
					Autodesk.AdvanceSteel.Geometry.Line3d l = new Autodesk.AdvanceSteel.Geometry.Line3d();
					if (gl is IGREXGridLine)
					{
						IGREXGridLine gridLine = (gl as IGREXGridLine);
						l.Set(gridLine.Start.ToPoint3d(), gridLine.End.ToPoint3d());
					}
					else if (gl is Grid)
					{
						Grid grid = (gl as Grid);
						l.Set(grid.Curve.GetEndPoint(0).ToPoint3d(), grid.Curve.GetEndPoint(1).ToPoint3d());
					}

					Point3d[] ptIntersection;
					if (l.IntersectWith(sortLine, out ptIntersection, new Tol(1e-05, 1e-05)))
						return howToSort(ptIntersection[0]);
					return 0d;
				}).ToList();
			}
			else
				retList = inputList;
			return retList;
		}
		#endregion

		#region Grid ignore methods
		/// <summary>
		/// Delegates with null as the second argument.
		/// </summary>
		public static bool RevitGrid_ShouldIgnoreAxis(IGREXGridLine gridAxisFile)
		{
			return RevitGrid.ShouldIgnore(gridAxisFile, null);
		}
		#endregion

		#region Get the value of some settings from AdvanceSteel by using reflection and calling StructuralSettingsHandler methodds without calling the dll methods directly
		/// <summary>
		///  Reads the value of the given setting through the settings handler found by reflection
		/// </summary>
		public static string GetASSettingsValue(string name)
		{
			string retValue = string.Empty;
			try
			{
				Assembly dllAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name.Equals(HardcodedValues.ASSettings)).FirstOrDefault();
				if (dllAssembly != null)
				{
					Type type = dllAssembly.GetTypes().Where(x => x.Name.Equals(HardcodedValues.ASSettingsHandler)).FirstOrDefault();
					if (type != null)
					{
						MethodInfo methodInfo = type.GetMethod("GetValue", new Type[] {typeof(string), typeof(string), typeof(object) });
						PropertyInfo propertyInfo = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
						if (methodInfo != null && propertyInfo != null)
						{
							var instance = propertyInfo.GetValue(null);
							var obj = methodInfo.Invoke(instance, new Object[] { HardcodedValues.ASRegistryPath_MachineEnvironment, name, null});
							if (obj != null)
								retValue = Convert.ToString(obj);
						}
					}
				}
			}
			catch (Exception) { }
			return retValue;
		}

		/// <summary>
		/// Executes all pending tasks of the steel model manager for the document
		/// </summary>
		public static void ExecuteAllTasks(Autodesk.Revit.DB.Document doc)
		{
			try
			{
				Assembly dllAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.GetName().Name.Equals(HardcodedValues.Autodesk_SteelConnectionsDB)).FirstOrDefault();
				if (dllAssembly != null)
				{
					Type type = dllAssembly.GetTypes().Where(x => x.Name.Equals(HardcodedValues.SteelModelManager)).FirstOrDefault();
					if (type != null)
					{
						MethodInfo methodInfo = type.GetMethod("ExecuteAllTasks", BindingFlags.NonPublic | BindingFlags.Instance);
						PropertyInfo propertyInfo = type.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
						if (methodInfo != null && propertyInfo != null)
						{
							var instance = propertyInfo.GetValue(null);
							methodInfo.Invoke(instance, new Object[] { doc, true});
						}
					}
				}
			}
			catch (Exception) { }
		}



		/// <summary>
		/// Get the library folder if it is customized otherwise will get the default library path
		/// </summary>
		public static string GetLibraryPath(Autodesk.Revit.DB.Document doc)
		{
			string subFolder = string.Empty;
			if (ExtensionMethods.SupportedLanguages.ContainsKey(doc.Application.Language))
			{
				subFolder = ExtensionMethods.SupportedLanguages[doc.Application.Language];
			}
			else
			{
				subFolder = ExtensionMethods.SupportedLanguages[LanguageType.English_USA]; //if language is not supported we will take the default lang = English
			}

			string datapath = GetASSettingsValue("SteelConnectionsDataPath");
			string libPath = datapath;
			// The subfolder is appended only if the setting does not already end with it; if the
			// result does not exist, the English folder under the data path is used without
			// checking that it exists.
			if (!datapath.EndsWith(subFolder))
				libPath = Path.Combine(datapath, subFolder);
			if (!Directory.Exists(libPath))
			{
				//fallback - use en-US lang
				libPath = Path.Combine(datapath, ExtensionMethods.SupportedLanguages[LanguageType.English_USA]);
			}
			libPath = Path.Combine(libPath, HardcodedValues.FamilyTemplatesDir);

			if (doc.Application.Language == LanguageType.English_USA)
            {
				// Check also if metric or Us
				if (doc.DisplayUnitSystem == DisplayUnit.IMPERIAL)
				{
					libPath = Path.Combine(libPath, HardcodedValues.EnglishImperialDir);
				}
				else
                {
					libPath = Path.Combine(libPath, HardcodedValues.EnglishMetricDir);
				}
            }
			return libPath;		}
		#endregion

		#region Utilities to avoid exceptions
		/// <summary>
		/// Only for reference types; any exception becomes null, so a null result cannot tell a
		/// failed call from a null value.
		/// </summary>
		public static TResult TryCatch<TResult>(Func<TResult> f) where TResult : class
		{
			try
			{
				return f();
			}
			catch (Exception)
			{
				return null;
			}
		}
		#endregion

		#region Structural Connection Type settings
		/// <summary>
		/// Get or creates the connectionHandlerType with the given internal name
		/// </summary>
		public static StructuralConnectionHandlerType GetOrCreateDefaultType(UIApplication app, string internalName)
		{
			StructuralConnectionHandlerType structType = null;
			var doc = getActiveDocument(app);
			var items = StructuralConnectionTypesData.GetItems();
			var structConnection = items.Where(x => x.Value.Command.Equals(internalName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
			// When nothing matches, the default element's Value is null and the method returns
			// null.
			if (structConnection.Value == null) return null; //command not found

			structType = Autodesk.AdvanceSteelLink.Mapping.Utils.Utilities.GetElementsFromModel<StructuralConnectionHandlerType>(app).Where(x => x.ConnectionGuid.Equals(structConnection.Value.TypeId)).FirstOrDefault();
			if (structType == null)
			{
				ElementId connectionCatId = new ElementId(StructuralConnectionTypesData.GetConnectionCategory(structConnection.Value.RvtObjectStyle));
				structType = StructuralConnectionHandlerType.Create(doc, structConnection.Value.Description, structConnection.Value.TypeId, structConnection.Value.Description, connectionCatId);
			}
			return structType;
		}
		#endregion
	}
}
