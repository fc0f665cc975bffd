/*
 * Static extension helpers that carry geometry and values between Revit API types, Advance Steel
 * geometry types and the GARRONO and IGREX exchange types, converting between feet, millimetres
 * and metres along the way. Point and vector conversions copy components, unit conversions
 * multiply by the class constants, and the matrix variants rescale only the origin. Polylines
 * reach Revit through ToCurveLoop, which first runs ReinitializePolyline to merge segments shorter
 * than Revit's short-curve tolerance, and come back through the ToPolyline overloads. Exchange
 * surfaces and sections are read and written as points plus bulges, with GetBulge and the
 * VertexInfo constructor translating between bulges and arc data. Other helpers approximate arcs
 * by points, choose anchor orientation vectors, collect solids and curves from element geometry,
 * resolve references, format values in document units and map Revit languages to culture names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Arc = Autodesk.Revit.DB.Arc;
using Line = Autodesk.Revit.DB.Line;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// The class holds only constants, stateless extension methods and the SupportedLanguages
    /// dictionary; ReinitializePolyline also reads ShortCurveTolerance from RevitLinkUtils.App, so
    /// that application object must be set before polylines are converted to curve loops.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Reciprocal of 304.8, so 1000 mm × 0.00328083989501 ≈ 3.2808 ft; MMToFeet and the
        /// polyline and matrix MMToFeet overloads all scale by this value.
        /// </summary>
        public const double MILIMETER_2_FEET                       = 0.00328083989501;
        /// <summary>
        /// Exact relation 1 ft = 304.8 mm, so 2 ft × 304.8 = 609.6 mm.
        /// </summary>
        public const double FEET_2_MILLIMETER                      = 304.8;
        public const double FEET_2_METER                           = 0.3048;
        /// <summary>
        /// Reciprocal of FEET_2_METER (1 / 0.3048), so 1 m becomes about 3.2808 ft.
        /// </summary>
        public const double METER_2_FEET                           = 3.2808398950131235;
        public const double METER_2_MILLIMETER                     = 1000;
        public const double MILLIMETER_2_METER                     = 0.001;
        /// <summary>
        /// Cube of FEET_2_METER (0.3048³), so 10 ft³ becomes about 0.2832 m³.
        /// </summary>
        public const double FEET_CUBED_2_METERS_CUBED              = 0.0283168467117;

        #region GeometryConversion

        /// <summary>
        /// Returns the coordinate system moved by matrix, going through ToMatrix3d and back through
        /// ToCoordinateSystem; a null system or a null matrix gives null rather than an exception.
        /// </summary>
        public static GARRONOCoordinateSystem TransformBy(this GARRONOCoordinateSystem cs, Matrix3d matrix)
        {
            if (cs == null || matrix == null)
                return null;
            // With matrix on the left, the frame of cs is applied first and matrix second, the
            // same order TransformBy on two matrices uses.
            return (matrix * cs.ToMatrix3d()).ToCoordinateSystem();
        }

        /// <summary>
        /// Reads the translation column (column 3 of rows 0 to 2), so a matrix that translates by
        /// (10, 20, 30) gives Point3d(10, 20, 30); a null matrix gives the world origin.
        /// </summary>
        public static Point3d GetOrigin(this Matrix3d mat)
        {
            if (mat == null)
                return Point3d.kOrigin;
            double[][] val = mat.Values;
            return new Point3d(val[0][3], val[1][3], val[2][3]);
        }

        /// <summary>
        /// Reads column 0 as the X axis of the frame; a null matrix gives the world X axis, and
        /// GetY and GetZ follow the same pattern with columns 1 and 2.
        /// </summary>
        public static Vector3d GetX(this Matrix3d mat)
        {
            if (mat == null)
                return Vector3d.kXAxis;
            double[][] val = mat.Values;
            return new Vector3d(val[0][0], val[1][0], val[2][0]);
        }

        /// <summary>
        /// Column 1 of the rotation part; null gives the world Y axis.
        /// </summary>
        public static Vector3d GetY(this Matrix3d mat)
        {
            if (mat == null)
                return Vector3d.kYAxis;
            double[][] val = mat.Values;
            return new Vector3d(val[0][1], val[1][1], val[2][1]);
        }

        /// <summary>
        /// Column 2 of the rotation part; null gives the world Z axis.
        /// </summary>
        public static Vector3d GetZ(this Matrix3d mat)
        {
            if (mat == null)
                return Vector3d.kZAxis;
            double[][] val = mat.Values;
            return new Vector3d(val[0][2], val[1][2], val[2][2]);
        }

        /// <summary>
        /// Composes the two transforms so mat1 acts first and mat2 second; either argument null
        /// gives null.
        /// </summary>
        public static Matrix3d TransformBy(this Matrix3d mat1, Matrix3d mat2)
        {
            if (mat1 == null || mat2 == null)
                return null;
            return mat2 * mat1;
        }

        /// <summary>
        /// Compares the normalized start-to-end direction of the exchange line, converted to XYZ,
        /// against the world Z axis with a tolerance of 1e-08; a null line counts as not vertical.
        /// </summary>
        public static bool IsVertical(this IGREXLine line)
        {
            if (line == null)
                return false;
            XYZ vecStart = line.CADStart.ToXYZ();
            XYZ vecEnd   = line.CADEnd.ToXYZ();
            XYZ vec1     = vecStart.Subtract(vecEnd).Normalize();
            XYZ vec2     = new XYZ(0, 0, 1);
            return vec1.IsParallelTo(vec2, 1e-08);
        }

        /// <summary>
        /// Wraps the icon's native handle in a WPF bitmap source at full size; null gives null.
        /// </summary>
        public static ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            if (icon == null)
                return null;
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// GetHbitmap creates a GDI bitmap handle that the caller owns, so it is released through
        /// DeleteObject once the WPF bitmap source has been built.
        /// </summary>
        public static ImageSource ToImageSource(this System.Drawing.Bitmap image)
        {
            if (image == null)
                return null;
            System.IntPtr hBitmap = image.GetHbitmap();
            try
            {
                // The finally block frees the handle even when the conversion throws, so no GDI
                // object is left behind on either path.
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero,
                    System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Native GDI call that releases the handle created by GetHbitmap; the return value is
        /// marshalled as a Win32 BOOL.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// The ToPoint3d, ToXYZ, ToGeometryPoint, ToVector3d and ToGeometryVector overloads copy X,
        /// Y and Z one to one between the Revit, Advance Steel and GARRONO types and change no
        /// units, so callers convert units separately.
        /// </summary>
        public static Point3d ToPoint3d(this XYZ point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        public static XYZ ToXYZ(this Point3d point)
        {
            return new XYZ(point.x, point.y, point.z);
        }

        public static Point3d ToPoint3d(this GARRONOGeometryPoint point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        public static GARRONOGeometryPoint ToGeometryPoint(this Point3d point)
        {
            return new GARRONOGeometryPoint {X = point.x, Y = point.y, Z = point.z};
        }

        public static XYZ ToXYZ(this GARRONOGeometryPoint point)
        {
            return new XYZ(point.X, point.Y, point.Z);
        }

        public static GARRONOGeometryPoint ToGeometryPoint(this XYZ point)
        {
            return new GARRONOGeometryPoint {X = point.X, Y = point.Y, Z = point.Z};
        }

        public static Vector3d ToVector3d(this XYZ vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static XYZ ToXYZ(this Vector3d vector)
        {
            return new XYZ(vector.x, vector.y, vector.z);
        }

        public static Vector3d ToVector3d(this GARRONOGeometryVector vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static GARRONOGeometryVector ToGeometryVector(this Vector3d vector)
        {
            return new GARRONOGeometryVector {X = vector.x, Y = vector.y, Z = vector.z};
        }

        public static XYZ ToXYZ(this GARRONOGeometryVector vector)
        {
            return new XYZ(vector.X, vector.Y, vector.Z);
        }

        public static GARRONOGeometryVector ToGeometryVector(this XYZ vector)
        {
            return new GARRONOGeometryVector {X = vector.X, Y = vector.Y, Z = vector.Z};
        }

        #endregion

        #region Units Conversion

        //AdvanceSteel unit: mm
        public static XYZ FeetToMM(this XYZ point)
        {
            // Scales every component by 304.8, so the point (1, 2, 0) in feet becomes (304.8,
            // 609.6, 0).
            return point * FEET_2_MILLIMETER;
        }

        public static Point3d FeetToMM(this Point3d point)
        {
            return point * FEET_2_MILLIMETER;
        }

        public static Vector3d FeetToMM(this Vector3d vector)
        {
            return vector * FEET_2_MILLIMETER;
        }

        /// <summary>
        /// Example: 10 ft × 304.8 = 3048 mm; the polyline FeetToMM overload uses this method on 1
        /// to get its scale factor.
        /// </summary>
        public static double FeetToMM(this double value)
        {
            return value * FEET_2_MILLIMETER;
        }

        //Revit unit: feet
        public static XYZ FeetToMeter(this XYZ point)
        {
            // Each FeetToMeter overload multiplies by 0.3048, so (10, 0, 0) ft becomes (3.048, 0,
            // 0) m.
            return point * FEET_2_METER;
        }

        public static Point3d FeetToMeter(this Point3d point)
        {
            return point * FEET_2_METER;
        }

        public static Vector3d FeetToMeter(this Vector3d vector)
        {
            return vector * FEET_2_METER;
        }

        public static double FeetToMeter(this double value)
        {
            return value * FEET_2_METER;
        }

        public static XYZ MeterToFeet(this XYZ point)
        {
            return point * METER_2_FEET;
        }

        public static Point3d MeterToFeet(this Point3d point)
        {
            return point * METER_2_FEET;
        }

        public static Vector3d MeterToFeet(this Vector3d vector)
        {
            return vector * METER_2_FEET;
        }

        public static double MeterToFeet(this double value)
        {
            // Example: 2 m × 3.2808 ≈ 6.5617 ft.
            return value * METER_2_FEET;
        }

        public static XYZ MeterToMM(this XYZ point)
        {
            return point * METER_2_MILLIMETER;
        }

        public static Point3d MeterToMM(this Point3d point)
        {
            return point * METER_2_MILLIMETER;
        }

        public static Vector3d MeterToMM(this Vector3d vector)
        {
            return vector * METER_2_MILLIMETER;
        }

        public static double MeterToMM(this double value)
        {
            // Example: 1.5 m becomes 1500 mm.
            return value * METER_2_MILLIMETER;
        }

        public static XYZ MMToFeet(this XYZ point)
        {
            return point * MILIMETER_2_FEET;
        }

        public static Point3d MMToFeet(this Point3d point)
        {
            return point * MILIMETER_2_FEET;
        }

        public static Vector3d MMToFeet(this Vector3d vector)
        {
            return vector * MILIMETER_2_FEET;
        }

        public static double MMToFeet(this double value)
        {
            // Example: 304.8 mm × 0.00328083989501 gives about 1 ft.
            return value * MILIMETER_2_FEET;
        }

        public static XYZ MMToMeter(this XYZ point)
        {
            return point * MILLIMETER_2_METER;
        }

        public static Point3d MMToMeter(this Point3d point)
        {
            return point * MILLIMETER_2_METER;
        }

        public static Vector3d MMToMeter(this Vector3d vector)
        {
            return vector * MILLIMETER_2_METER;
        }

        public static double MMToMeter(this double value)
        {
            // Example: 2500 mm becomes 2.5 m.
            return value * MILLIMETER_2_METER;
        }

        public static double FeetCubeToMeterCube(this double value)
        {
            // Only for volumes: a cubed factor is used, so 1 ft³ becomes about 0.0283 m³ rather
            // than 0.3048.
            return value * FEET_CUBED_2_METERS_CUBED;
        }

        /// <summary>
        /// Applies the conversion to a new Polyline3d built from the contour rather than calling
        /// TransformBy on the argument, and returns that new polyline.
        /// </summary>
        public static Polyline3d MMToFeet(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            // The scale factor is the scalar conversion of 1, about 0.00328084 here, so a 1000 mm
            // edge ends up about 3.28 ft long.
            poly.TransformBy(Matrix3d.GetScaling(MMToFeet(1)));
            // Reinitialize follows the transform, matching every other place in this class that
            // builds or edits a polyline.
            poly.Reinitialize();
            return poly;
        }

        public static Polyline3d FeetToMM(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            poly.TransformBy(Matrix3d.GetScaling(FeetToMM(1)));
            poly.Reinitialize();
            return poly;
        }

        public static Polyline3d MMToMeter(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            poly.TransformBy(Matrix3d.GetScaling(MMToMeter(1)));
            poly.Reinitialize();
            return poly;
        }

        public static Polyline3d MeterToMM(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            poly.TransformBy(Matrix3d.GetScaling(MeterToMM(1)));
            poly.Reinitialize();
            return poly;
        }

        public static Polyline3d FeetToMeter(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            poly.TransformBy(Matrix3d.GetScaling(FeetToMeter(1)));
            poly.Reinitialize();
            return poly;
        }

        public static Polyline3d MeterToFeet(this Polyline3d contour)
        {
            Polyline3d poly = new Polyline3d(contour);
            poly.TransformBy(Matrix3d.GetScaling(MeterToFeet(1)));
            poly.Reinitialize();
            return poly;
        }

        /// <summary>
        /// Only the X and Y axes are stored in the exchange coordinate system, so Z is rebuilt as X
        /// × Y; with unit, perpendicular X and Y this gives the right-handed unit Z, for example X
        /// = (1,0,0) and Y = (0,1,0) give Z = (0,0,1).
        /// </summary>
        public static Matrix3d ToMatrix3d(this GARRONOCoordinateSystem coordinateSystem)
        {
            Vector3d vec1 = coordinateSystem.Xaxis.ToVector3d();
            Vector3d vec2 = coordinateSystem.Yaxis.ToVector3d();
            Vector3d vec3 = vec1.CrossProduct(vec2);
            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(coordinateSystem.Origin.ToPoint3d(), vec1, vec2, vec3);
            return matrix3d;
        }

        /// <summary>
        /// The Z axis read from the matrix is dropped because the exchange system stores only
        /// origin, X and Y; ToMatrix3d rebuilds it from those two on the way back.
        /// </summary>
        public static GARRONOCoordinateSystem ToCoordinateSystem(this Matrix3d matrix)
        {
            matrix.GetCoordSystem(out Point3d origin, out Vector3d vec1, out Vector3d vec2, out Vector3d vec3);

            GARRONOCoordinateSystem coordinateSystem = new GARRONOCoordinateSystem();
            coordinateSystem.Origin = origin.ToGeometryPoint();
            coordinateSystem.Xaxis  = vec1.ToGeometryVector();
            coordinateSystem.Yaxis  = vec2.ToGeometryVector();
            return coordinateSystem;
        }

        /// <summary>
        /// Only the origin changes unit; the axes are copied as they are, so the rotation part is
        /// untouched. Example: origin (1000, 0, 0) mm becomes about (3.2808, 0, 0) ft with the same
        /// axes. Scaling the whole matrix instead would also scale the axes.
        /// </summary>
        public static Matrix3d MMToFeet(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.MMToFeet(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        /// <summary>
        /// Same origin-only pattern as MMToFeet, scaling the origin by 0.3048.
        /// </summary>
        public static Matrix3d FeetToMeter(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.FeetToMeter(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        public static Matrix3d FeetToMM(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.FeetToMM(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        public static Matrix3d MeterToFeet(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.MeterToFeet(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        public static Matrix3d MeterToMM(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.MeterToMM(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        public static Matrix3d MMToMeter(this Matrix3d mat)
        {
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            Matrix3d matrix3d = new Matrix3d();
            matrix3d.SetCoordSystem(origin.MMToMeter(), xAxis, yAxis, zAxis);
            return matrix3d;
        }

        /// <summary>
        /// Builds the alignment that takes the frame stored in mat onto the world frame (origin and
        /// unit axes); This2WCS passes the same two frames in the opposite order, so the two
        /// results undo each other.
        /// </summary>
        public static Matrix3d WCS2This(this Matrix3d mat)
        {
            Matrix3d matrix3d = new Matrix3d();
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            return matrix3d.SetToAlignCoordSys(origin, xAxis, yAxis, zAxis, Point3d.kOrigin, Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis);
        }

        /// <summary>
        /// Alignment from the world frame onto the frame stored in mat, the reverse of WCS2This.
        /// </summary>
        public static Matrix3d This2WCS(this Matrix3d mat)
        {
            Matrix3d matrix3d = new Matrix3d();
            mat.GetCoordSystem(out Point3d origin, out Vector3d xAxis, out Vector3d yAxis, out Vector3d zAxis);

            return matrix3d.SetToAlignCoordSys(Point3d.kOrigin, Vector3d.kXAxis, Vector3d.kYAxis, Vector3d.kZAxis, origin, xAxis, yAxis, zAxis);
        }

        /// <summary>
        /// Turns a value in displayUnitType into text using the document's own unit settings; the
        /// result is an empty string if any step throws, including a null document.
        /// </summary>
        public static string FormatValue(Document doc, ForgeTypeId unitType, ForgeTypeId displayUnitType, double value)
        {
            string result = string.Empty;
            try
            {
                // unit conversion
                Units docUnits  = doc.GetUnits();
                // Length and angle values are first converted into Revit internal units, feet and
                // radians, because UnitFormatUtils.Format expects internal units; any other spec
                // type is passed through unchanged.
                double tempValue = value;
                // Example: a length of 2 in metres becomes about 6.5617 ft here, then is shown in
                // whatever length unit the document displays.
                if (unitType == SpecTypeId.Length)
                    tempValue = UnitUtils.Convert(value, displayUnitType, UnitTypeId.Feet);
                else if (unitType == SpecTypeId.Angle)
                    tempValue = UnitUtils.Convert(value, displayUnitType, UnitTypeId.Radians);

                // format double to string
                result = UnitFormatUtils.Format(docUnits, unitType, tempValue, false);
            }
            catch (Exception)
            {
                // couldn't convert
            }

            // Stays empty when the conversion or formatting failed.
            return result;
        }

        /// <summary>
        /// Treats the value as metres, so callers must pass metres, not feet or millimetres.
        /// </summary>
        public static string FormatLength(this double value, Document doc)
        {
            return FormatValue(doc, SpecTypeId.Length, UnitTypeId.Meters, value);
        }

        /// <summary>
        /// The value must be in radians; the conversion step is then radians to radians and leaves
        /// it unchanged.
        /// </summary>
        public static string FormatAngle(this double value, Document doc)
        {
            return FormatValue(doc, SpecTypeId.Angle, UnitTypeId.Radians, value);
        }

        /// <summary>
        /// Each coordinate is taken as metres and formatted separately, then joined with the
        /// separator, for example "X,Y,Z" with the default comma.
        /// </summary>
        public static string FormatXYZ(this XYZ value, Document doc, string separator = ",")
        {
            return $"{FormatLength(value.X, doc)}{separator}{FormatLength(value.Y, doc)}{separator}{FormatLength(value.Z, doc)}";
        }

        /// <summary>
        /// Same as FormatXYZ but drops Z.
        /// </summary>
        public static string Format2D(this XYZ value, Document doc, string separator = ",")
        {
            return $"{FormatLength(value.X, doc)}{separator}{FormatLength(value.Y, doc)}";
        }
        #endregion

        #region GeometryEngine

        /// <summary>
        /// Revit FEET unit to Advance Steel METER unit
        /// </summary>
        /// <param name="torsor"></param>
        /// <param name="force"></param>
        /// <param name="moment"></param>
        public static void FeetToMeterP(this GARRONOGeometryTorsor torsor, XYZ force, XYZ moment)
        {
            if (torsor == null)
                torsor = new GARRONOGeometryTorsor();
            // Each force component is scaled once by 0.3048, so 10 becomes 3.048; a null force
            // leaves the torsor's force fields as they were.
            if (force != null)
            {
                torsor.Fx = force.X * FEET_2_METER;
                torsor.Fy = force.Y * FEET_2_METER;
                torsor.Fz = force.Z * FEET_2_METER;
            }

            // Moments use the square of the factor, 0.3048² = 0.09290304, so a component of 100
            // becomes about 9.29; a null moment leaves the moment fields as they were.
            if (moment != null)
            {
                //The units of the moments is N-meter^2, it is not converted to N-mm^2
                //for SCA calculations
                torsor.Mx = moment.X * Math.Pow(FEET_2_METER, 2);
                torsor.My = moment.Y * Math.Pow(FEET_2_METER, 2);
                torsor.Mz = moment.Z * Math.Pow(FEET_2_METER, 2);
            }
        }

        /// <summary>
        /// Advance Steel METER unit to Revit FEET unit
        /// </summary>
        public static void MeterToFeetP(this GARRONOGeometryTorsor torsor, out XYZ force, out XYZ moment)
        {
            // Both outputs start as zero vectors, so a null torsor yields zero force and moment
            // instead of unassigned values.
            force  = new XYZ();
            moment = new XYZ();
            if (torsor == null)
                return;

            // Reverse of FeetToMeterP: forces scale by about 3.2808 and moments by its square,
            // about 10.7639, so a moment of 9.29 returns to about 100.
            force = new XYZ(torsor.Fx * METER_2_FEET, torsor.Fy * METER_2_FEET, torsor.Fz * METER_2_FEET);
            moment = new XYZ(torsor.Mx * Math.Pow(METER_2_FEET, 2), torsor.My * Math.Pow(METER_2_FEET, 2), torsor.Mz * Math.Pow(METER_2_FEET, 2));
        }

        /// <summary>
        /// In this variant forces are copied without scaling and only moments are scaled once by
        /// 0.3048, so a moment of 10 becomes 3.048.
        /// </summary>
        public static void FeetToMeterL(this GARRONOGeometryTorsor torsor, XYZ force, XYZ moment)
        {
            if (torsor == null)
                torsor = new GARRONOGeometryTorsor();
            if (force != null)
            {
                torsor.Fx = force.X;
                torsor.Fy = force.Y;
                torsor.Fz = force.Z;
            }

            if (moment != null)
            {
                torsor.Mx = moment.X * FEET_2_METER;
                torsor.My = moment.Y * FEET_2_METER;
                torsor.Mz = moment.Z * FEET_2_METER;
            }
        }

        public static void MeterToFeetL(this GARRONOGeometryTorsor torsor, out XYZ force, out XYZ moment)
        {
            force  = new XYZ();
            moment = new XYZ();
            if (torsor == null)
                return;

            // Mirror of FeetToMeterL: forces pass through unchanged, moments are multiplied once
            // by about 3.2808.
            force  = new XYZ(torsor.Fx, torsor.Fy, torsor.Fz);
            moment = new XYZ(torsor.Mx * METER_2_FEET, torsor.My * METER_2_FEET, torsor.Mz * METER_2_FEET);
        }

        /// <summary>
        /// Only forces are converted in this variant; the moment argument is ignored and all three
        /// moment fields are set to zero.
        /// </summary>
        public static void FeetToMeterA(this GARRONOGeometryTorsor torsor, XYZ force, XYZ moment)
        {

            if (torsor == null)
                torsor = new GARRONOGeometryTorsor();
            if (force != null)
            {
                torsor.Fx = force.X * METER_2_FEET;
                torsor.Fy = force.Y * METER_2_FEET;
                torsor.Fz = force.Z * METER_2_FEET;
            }

            // Zeroed even when force is null, so every call leaves the torsor without moments.
            torsor.Mx = 0;
            torsor.My = 0;
            torsor.Mz = 0;
        }

        public static void MeterToFeetA(this GARRONOGeometryTorsor torsor, out XYZ force, out XYZ moment)
        {
            force  = new XYZ();
            moment = new XYZ();
            if (torsor == null)
                return;

            // The returned moment is always zero, matching FeetToMeterA writing no moments.
            force = new XYZ(torsor.Fx * FEET_2_METER, torsor.Fy * FEET_2_METER, torsor.Fz * FEET_2_METER);
            moment = new XYZ(0, 0, 0);
        }

        /// <summary>
        /// True when the Revit steel API returns steel element properties for the element; null
        /// gives false.
        /// </summary>
        public static bool HasFabrication(this Element element)
        {
            if (element == null)
                return false;
            return SteelElementProperties.GetSteelElementProperties(element) != null;
        }

        /// <summary>
        /// Converts an Advance Steel polyline into a Revit CurveLoop of lines and arcs; an
        /// exception during conversion gives null, while missing vertex data gives an empty loop.
        /// </summary>
        public static CurveLoop ToCurveLoop(this Polyline3d polyline)
        {
            // Short segments are merged first so that no curve below Revit's short-curve tolerance
            // is created; the polyline parameter may be replaced by a rebuilt polyline here, and
            // the validity result is not used.
            ReinitializePolyline(ref polyline);
            CurveLoop result = new CurveLoop();
            try
            {
                Point3d[] polyEdges = polyline.Vertices;
                VertexInfo[] vertices = polyline.VertexInformation;
                if (polyEdges == null || vertices == null)
                    return result;
                int edgeCnt = polyEdges.Length;
                // A single vertex stands for a full circle around that vertex's centre, so the
                // loop is built from the two half arcs CreateCircleLoopFrom returns.
                if (edgeCnt == 1)
                {
                    VertexInfo vertex = vertices[0];
                    CurveArray circle = CreateCircleLoopFrom(vertex.Center, polyline.Normal, vertex.Radius);
                    if (circle != null)
                    {
                        foreach (Curve c in circle)
                        {
                            if (c != null)
                                result.Append(c);
                        }
                    }
                }
                else
                {
                    // Each vertex starts one segment and the modulo makes the last pass join the
                    // final vertex back to the first, so the loop is closed whether or not the
                    // polyline is marked closed.
                    for (int i = 0; i < edgeCnt; ++i)
                    {
                        Curve edge = null;
                        Point3d p1 = polyEdges[i];
                        Point3d p2 = polyEdges[(i + 1) % edgeCnt];

                        VertexInfo vertInfo = vertices[i];
                        // An arc vertex makes its outgoing segment an arc; any other or null
                        // vertex info gives a straight line.
                        if (vertInfo != null && vertInfo.Type == VertexInfo.VertexInfoType.kArcSegmentVertex)
                        {
                            Point3d center = vertInfo.Center;
                            Vector3d nz = vertInfo.Normal;
                            Vector3d nx = p1.Subtract(center);
                            Vector3d ny = p2.Subtract(center);
                            // Signed sweep from start to end about the arc's normal; rotating the
                            // start radius by half of it gives a point in the middle of the arc.
                            // Example: centre at the origin, p1 (1,0,0), p2 (0,1,0), normal Z
                            // gives a sweep of π/2 and a mid point near (0.707, 0.707, 0).
                            double angle = nx.GetAngleTo(ny, nz);
                            nx = nx.RotateBy(angle/2, nz);
                            XYZ p3 = (center + nx).ToXYZ();
                            // Revit builds the arc through its two ends and the mid point, which
                            // fixes which side of the chord it bulges to.
                            edge = Arc.Create(p1.ToXYZ(), p2.ToXYZ(), p3);
                        }
                        else
                        {
                            // Line.CreateBound throws for points closer than Revit's tolerance,
                            // which is why short segments are merged beforehand.
                            edge = Line.CreateBound(p1.ToXYZ(), p2.ToXYZ());
                        }
                        if (edge != null)
                            result.Append(edge);
                    }
                }
            }
            catch (Exception)
            {
                // could not convert polyline
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Check if Polyline can be converted to Revits CurveLoop
        /// </summary>
        /// <param name="polyline">Polyline to be converted.</param>
        /// <returns></returns>
        static bool ReinitializePolyline(ref Polyline3d polyline)
        {
            // Segments whose chord, or arc length for arcs, is below Revit's short-curve tolerance
            // are collapsed by dropping their end vertex.
            double maxDist = RevitLinkUtils.App.Application.ShortCurveTolerance;
            bool valid = true;
            try
            {
                Point3d[] polyEdges = polyline.Vertices;
                VertexInfo[] vertices = polyline.VertexInformation;
                if (polyEdges == null || vertices == null)
                    return false;
                int edgeCnt = polyEdges.Length;
                // A single vertex (a circle) or no vertices needs no merging, so valid stays true.
                if (edgeCnt > 1)
                {
                    int cnt = edgeCnt;
                    // An open polyline has one segment fewer than vertices, so the last vertex is
                    // not tested against the first.
                    if(!polyline.IsClosed)
                        --cnt;
                    List<Point3d> toRemovePoints = new List<Point3d>();
                    List<VertexInfo> toRemoveVertices = new List<VertexInfo>();
                    // found counts vertices already skipped from position i; the loop stops once
                    // every other vertex has been skipped (found + 1 equals the vertex count).
                    for (int i = 0, found = 0; i < cnt && found + 1 != edgeCnt; ++i)
                    {
                        Point3d p0 = polyEdges[i];
                        // p1 is the next vertex not yet skipped, found + 1 places ahead of i,
                        // wrapping past the end for closed polylines.
                        Point3d p1 = polyEdges[(i + found + 1) % edgeCnt];
                        VertexInfo vert0 = vertices[i];
                        // The arc test only applies while found is 0; once vertices have been
                        // skipped, even an arc vertex is judged by straight distance to the
                        // further point.
                        if (vert0 != null && vert0.Type == VertexInfo.VertexInfoType.kArcSegmentVertex && found == 0)
                        {
                            Vector3d cutNx = p0.Subtract(vert0.Center);
                            Vector3d cutNy = p1.Subtract(vert0.Center);
                            double angle = cutNx.GetAngleTo(cutNy, vert0.Normal);
                            cutNx = cutNx.RotateBy(angle / 2, vert0.Normal);

                            // Arc length is radius times sweep in radians, so an arc of radius 100
                            // sweeping 0.0001 rad is 0.01 long and is dropped when the tolerance
                            // exceeds that.
                            if (vert0.Radius * angle < maxDist)
                            {
                                toRemovePoints.Add(p1);
                                toRemoveVertices.Add(vertices[(i + 1) % edgeCnt]);

                                // The surviving vertex no longer carries the removed arc's data,
                                // so the merged segment is not rebuilt as that arc.
                                vertices[i] = new VertexInfo();
                                // Decrementing i cancels the loop's increment, so the same start
                                // vertex is measured again against the next vertex. Example: if A
                                // to B is too short, B is queued, i stays at A and found becomes
                                // 1, so the next pass measures A to C; when a far vertex is met
                                // found returns to 0 and i moves on.
                                --i;
                                ++found;
                            }
                        }
                        else if (p0.DistanceTo(p1) < maxDist)
                        {
                            //we remove short line, because it is not read by Revit CurveLoop
                            toRemovePoints.Add(p1);
                            // The vertex info paired with the dropped point is queued too, keeping
                            // points and vertex infos the same length.
                            toRemoveVertices.Add(vertices[(i + 1) % edgeCnt]);
                            --i;
                            ++found;
                        }
                        else
                            found = 0;
                    }

                    // Nothing is rebuilt when no segment was short, so the caller's polyline stays
                    // as it was.
                    if (toRemovePoints.Count > 0)
                    {
                        List<Point3d> pointsList = new List<Point3d>(polyEdges);
                        List<VertexInfo> verticesList = new List<VertexInfo>(vertices);
                        for (int i = 0; i < toRemovePoints.Count; ++i)
                        {
                            // List.Remove takes out the first matching entry for each queued point
                            // and vertex info, working on copies of the two arrays.
                            pointsList.Remove(toRemovePoints[i]);
                            verticesList.Remove(toRemoveVertices[i]);
                        }
                        bool closed = polyline.IsClosed;
                        // The rebuilt polyline keeps the closed flag and replaces the caller's
                        // variable through ref; its IsValid becomes the result.
                        polyline = new Polyline3d(pointsList.ToArray(), verticesList.ToArray(), closed, true);
                        valid = polyline.IsValid;
                    }
                }
            }
            catch (Exception)
            {
                // could not reinitialize the polyline
            }

            // True when nothing was removed, when the rebuilt polyline is valid, or when an
            // exception was swallowed.
            return valid;
        }

        /// <summary>
        /// Builds a polyline from chained Revit curves by appending only each curve's start, so
        /// every curve must start where the previous one ends; an empty or null array gives an
        /// empty polyline.
        /// </summary>
        public static Polyline3d ToPolyline(this CurveArray curves)
        {
            Polyline3d polygon = new Polyline3d();
            if (curves == null || curves.Size == 0)
                return polygon;

            for (int i = 0, iEnd = curves.Size; i < iEnd; ++i)
            {
                Curve curve = curves.get_Item(i);
                // A line contributes its start point; its end arrives as the next curve's start.
                if (curve is Line)
                {
                    Point3d start = curve.GetEndPoint(0).ToPoint3d();
                    polygon.Append(start);
                }
                else if (curve is Arc)
                {
                    Arc arc = curve as Arc;
                    // The arc's radius, centre and normal become the vertex info, so the segment
                    // leaving this start point is an arc.
                    VertexInfo arcInfo = new VertexInfo(arc.Radius, arc.Center.ToPoint3d(), arc.Normal.ToVector3d());
                    // An unbound arc is a full circle with no end points, so the start is taken on
                    // its X direction at radius distance from the centre.
                    if (!curve.IsBound)
                    {
                        XYZ point = arc.Center.Add(arc.XDirection * arc.Radius);
                        polygon.Append(point.ToPoint3d(), arcInfo, false);
                    }
                    else
                    {
                        Point3d start = curve.GetEndPoint(0).ToPoint3d();
                        polygon.Append(start, arcInfo, false);
                    }
                }
                else
                {
                    // Curves that are neither lines nor arcs are replaced by their tessellation
                    // points, appended as straight vertices.
                    curve.Tessellate().ToList().ForEach(point => { polygon.Append(point.ToPoint3d()); });
                }
            }

            polygon.Reinitialize();
            return polygon;
        }

        /// <summary>
        /// Returns a full circle as two half arcs, 0 to π and π to 2π, in a plane perpendicular to
        /// vecZ; both halves meet at angles 0 and π, so they chain into one closed loop. Returns
        /// null if either arc could not be made.
        /// </summary>
        static CurveArray CreateCircleLoopFrom(Point3d axisStart, Vector3d vecZ, double radius)
        {
            CurveArray resArray = null;

            // Any vector perpendicular to vecZ serves as the in-plane X axis, and Y is completed
            // by the cross product so the arcs turn about vecZ.
            Vector3d nx = vecZ.GetPerpVector();
            Vector3d ny = vecZ.CrossProduct(nx);
            XYZ vx = nx.ToXYZ();
            XYZ vy = ny.ToXYZ();
            XYZ rootZ = axisStart.ToXYZ();
            Arc arc1 = Arc.Create(rootZ, radius, 0, Math.PI, vx, vy);
            Arc arc2 = Arc.Create(rootZ, radius, Math.PI, 2 * Math.PI, vx, vy);
            if (arc1 != null && arc2 != null)
            {
                resArray = new CurveArray();
                resArray.Append(arc1);
                resArray.Append(arc2);
            }
            return resArray;
        }

        /// <summary>
        /// Copies the loop's curves into a CurveArray, skipping null entries; a null loop gives an
        /// empty array.
        /// </summary>
        public static CurveArray ToCurveArray(this CurveLoop curveLoop)
        {
            CurveArray result = new CurveArray();
            if (curveLoop == null)
                return result;

            foreach (var curve in curveLoop)
            {
                if (curve != null)
                    result.Append(curve);
            }
            return result;
        }

        /// <summary>
        /// The ToList and ToCurveArray overloads below share the same rule: null input gives an
        /// empty collection and null curves are dropped.
        /// </summary>
        public static List<Curve> ToList(this CurveArray curveArray)
        {
            List<Curve> result = new List<Curve>();
            if (curveArray == null)
                return result;

            foreach (Curve curve in curveArray)
            {
                if (curve != null)
                    result.Add(curve);
            }
            return result;
        }

        public static List<Curve> ToList(this CurveLoop curveLoop)
        {
            List<Curve> result = new List<Curve>();
            if (curveLoop == null)
                return result;

            foreach (var curve in curveLoop)
            {
                if (curve != null)
                    result.Add(curve);
            }
            return result;
        }

        public static CurveArray ToCurveArray(this List<Curve> curvesList)
        {
            CurveArray result = new CurveArray();
            if (curvesList == null)
                return result;

            foreach (var curve in curvesList)
            {
                if (curve != null)
                    result.Append(curve);
            }
            return result;
        }

        /// <summary>
        /// Returns the first planar face, in the solid's face order, whose normal matches dir
        /// within tolerance; null if none matches or either argument is null.
        /// </summary>
        public static PlanarFace GetPlanarFace(this Solid solid, XYZ dir, double tolerance = 0.01)
        {
            if (solid == null || dir == null)
                return null;

            PlanarFace retVal = null;
            var planarFaces = solid.Faces.OfType<PlanarFace>();
            foreach (var planarFace in planarFaces)
            {
                var bb = planarFace.GetBoundingBox();
                if (bb == null)
                    continue;
                // The centre of the face's UV bounding box is used as the parameter at which the
                // normal is sampled.
                var facePoint = bb.Min + 0.5*(bb.Max - bb.Min);
                // IsAlmostEqualTo compares components, so dir should be a unit vector for a face
                // to match.
                if (planarFace.ComputeNormal(facePoint).IsAlmostEqualTo(dir, tolerance))
                {
                    retVal = planarFace;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds a polyline from the exchange surface's points and bulges, using the surface
        /// normal as the arc plane; a null surface gives an empty polyline.
        /// </summary>
        public static Polyline3d ToPolyline(this IGREXSurface surface)
        {
            Polyline3d polyline = new Polyline3d();
            if (surface == null)
                return polyline;
            Vector3d normal = surface.Normal.ToVector3d();
            int size = surface.NbOfPoints;
            // A single point is a full circle, so the polyline is marked closed.
            if (size == 1)
            {
                polyline.IsClosed = true;
            }
            for (int ptIndex = 0; ptIndex < size; ++ptIndex)
            {
                Point3d p1 = surface.get_Point(ptIndex).ToPoint3d();
                // The modulo takes the first point as the end of the last segment, so the closing
                // segment's bulge also becomes an arc.
                Point3d p2 = surface.get_Point((ptIndex + 1) % size).ToPoint3d();
                double bulge = surface.get_Bulge(ptIndex);
                // Bulges within 1e-09 of zero are treated as straight segments.
                if (!RevitLinkUtils.ISEQUAL(bulge, 0, 1e-09))
                {
                    // The arc vertex is computed from the chord ends, plane normal and bulge, with
                    // 1e-05 as tolerance.
                    VertexInfo vertexInfo = new VertexInfo(p1, p2, normal, bulge, 1e-05);
                    polyline.Append(p1, vertexInfo, false);
                }
                else
                {
                    polyline.Append(p1);
                }
            }
            polyline.Reinitialize();
            return polyline;
        }

        /// <summary>
        /// Same as the surface overload except that arcs are assumed to lie in the XY plane, since
        /// the normal is fixed to the world Z axis.
        /// </summary>
        public static Polyline3d ToPolyline(this IGREXSection section)
        {
            Polyline3d polyline = new Polyline3d();
            if (section == null)
                return polyline;
            Vector3d normal = Vector3d.kZAxis;
            int size = section.NbOfPoints;
            if (size == 1)
            {
                polyline.IsClosed = true;
            }
            for (int ptIndex = 0; ptIndex < size; ++ptIndex)
            {
                Point3d p1 = section.get_Point(ptIndex).ToPoint3d();
                Point3d p2 = section.get_Point((ptIndex + 1) % size).ToPoint3d();
                double bulge = section.get_Bulge(ptIndex);
                if (!RevitLinkUtils.ISEQUAL(bulge, 0, 1e-09))
                {
                    VertexInfo vertexInfo = new VertexInfo(p1, p2, normal, bulge, 1e-05);
                    polyline.Append(p1, vertexInfo, false);
                }
                else
                {
                    polyline.Append(p1);
                }
            }
            polyline.Reinitialize();
            return polyline;
        }

        /// <summary>
        /// Writes a polyline into the exchange surface as points plus one bulge per segment, the
        /// reverse of ToPolyline; null arguments do nothing.
        /// </summary>
        public static void AddPolyline(this IGREXSurface surface, Polyline3d polyline)
        {
            if (polyline == null || surface == null)
                return;
            if (polyline.VertexCount == 1)
            {
                // A single-vertex polyline is a circle; it is written as two half circles so each
                // segment has distinct ends.
                Point3d pnt = polyline.Vertices[0];
                VertexInfo vertex = polyline.VertexInformation.FirstOrDefault();
                Vector3d vx = pnt.Subtract(vertex.Center);
                // The second point is diametrically opposite the first: centre (0,0,0) and point
                // (5,0,0) give (-5,0,0).
                Point3d pnt2 = vertex.Center - vx;
                // A half circle has a bulge of tan(π/4) = 1, with its sign set by the polyline
                // normal; the same bulge is written for both halves.
                double bulge = vertex.GetBulge(pnt, pnt2, polyline.Normal);
                surface.AddPoint(pnt.ToGeometryPoint());
                surface.AddPoint(pnt2.ToGeometryPoint());
                surface.AddBulge(bulge);
                surface.AddBulge(bulge);
            }
            else
            {
                // Each vertex is written with the bulge of the segment leaving it; the modulo
                // makes the last segment end at the first vertex.
                for (int i = 0; i < polyline.VertexCount; ++i)
                {
                    Point3d pnt1 = polyline.Vertices[i];
                    Point3d pnt2 = polyline.Vertices[(i + 1) % polyline.VertexCount];

                    // Line vertices get a bulge of 0 from GetBulge.
                    double bulge = polyline.VertexInformation[i].GetBulge(pnt1, pnt2, polyline.Normal);

                    surface.AddPoint(pnt1.ToGeometryPoint());
                    surface.AddBulge(bulge);
                }
            }
        }

        /// <summary>
        /// Bulge is the tangent of a quarter of the arc's sweep; line vertices, null info and equal
        /// start and end give 0.
        /// </summary>
        public static double GetBulge(this VertexInfo info, Point3d start, Point3d end, Vector3d vec)
        {
            if (info == null || info.Type != VertexInfo.VertexInfoType.kArcSegmentVertex)
                return 0;
            Vector3d vec1 = start.Subtract(info.Center);
            Vector3d vec2 = end.Subtract(info.Center);
            // Example: a quarter arc sweeping π/2 has bulge tan(π/8) ≈ 0.4142.
            double arc = start == end ? 0 : Math.Tan(vec1.GetAngleTo(vec2, info.Normal) / 4);
            Tol tol = new Tol(MILLIMETER_2_METER, MILLIMETER_2_METER);
            // When the reference vector does not point the same way as the arc normal (tolerance
            // 0.001), the bulge is negated so its sign is expressed relative to vec.
            if (!vec.IsCodirectionalTo(info.Normal, tol))
                arc = -arc;
            return arc;
        }

        /// <summary>
        /// Approximates an arc segment by points: the start plus evenly spaced interior points,
        /// without the end, which the next segment supplies. Line vertex info or null gives an
        /// empty list.
        /// </summary>
        public static List<Point3d> GetApproxVerticesExt(this VertexInfo info, Point3d start, Point3d end)
        {
            List<Point3d> pnts = new List<Point3d>();

            if (info != null && info.Type != VertexInfo.VertexInfoType.kLineSegmentVertex)
            {
                pnts.Add(start);

                // A tolerance larger than the radius cannot define a step, so only the start is
                // returned.
                if (info.AbsError > info.Radius)
                {
                    return pnts;
                }

                Vector3d nz = start - info.Center;
                Vector3d node = end - info.Center;
                double angle;
                double angleStep;
                int numSteps;

                angle = nz.GetAngleTo(node, info.Normal);
                // A zero sweep means start and end coincide, which is read as a full circle of 2π.
                if (RevitLinkUtils.ISEQUAL(angle, 0, 1e-16))
                    angle = Math.PI * 2;

                double tol = info.AbsError;
                // A tolerance near zero would make the step near zero and the point count
                // unbounded, so 0.0003 is used instead.
                if (Math.Abs(tol) < 1E-6)
                    tol = 0.0003;

                // The step keeps the arc's gap from each chord within tol, since that gap equals
                // radius × (1 − cos(step/2)). Example: radius 100 and tol 0.0003 give a step of
                // about 0.0049 rad.
                angleStep = 2 * Math.Acos((info.Radius - tol) / info.Radius); 
                numSteps = (int)Math.Ceiling(angle / angleStep);
                int numSteps4 = numSteps / 4;
                // The count is rounded up to a multiple of 4. Example: a quarter arc of π/2 with
                // that step gives 320.6, then 321, then 324.
                if (numSteps4 * 4 != numSteps)
                    numSteps = (numSteps4 + 1) * 4;
                if (numSteps == 0 || numSteps == 1)
                    return pnts;

                // The cap keeps at most 360 points per arc whatever the tolerance.
                if (numSteps > 360)
                    numSteps = 360;

                // The sweep is redistributed over the rounded count, so all points are evenly
                // spaced; 324 steps over π/2 gives about 0.00485 rad each.
                angleStep = angle / numSteps;

                // Start plus numSteps − 1 rotated points, so 324 steps yield 324 points.
                pnts = new List<Point3d>(numSteps) { start };
                for (int i = 0; i < numSteps - 1; ++i)
                {
                    nz = nz.RotateBy(angleStep, info.Normal);
                    pnts.Add(info.Center + nz);
                }
            }

            return pnts;
        }

        /// <summary>
        /// Approximates a whole polyline by points: line vertices contribute themselves, arc
        /// vertices the points from the VertexInfo overload.
        /// </summary>
        public static List<Point3d> GetAproxVerticesExt(this Polyline3d polyline)
        {
            List<Point3d> pnts = new List<Point3d>();
            if (polyline == null || polyline.VertexCount == 0)
                return pnts;

            long n = polyline.VertexCount;
            for (long i = 0; i < n; ++i)
            {
                Point3d start = new Point3d(polyline.Vertices[i ]);
                Point3d end = new Point3d(polyline.Vertices[(i + 1) % n]);
                if (polyline.VertexInformation[i].Type == VertexInfo.VertexInfoType.kLineSegmentVertex)
                {
                    pnts.Add(polyline.Vertices[i]);
                    continue;
                }

                pnts.AddRange(GetApproxVerticesExt(polyline.VertexInformation[i], start, end));
            }

            // A single-vertex circle that came out with fewer than 4 points is replaced by 4
            // points a quarter turn apart about its normal, starting at the vertex.
            if (pnts.Count < 4 && n == 1 && polyline.VertexInformation[0].Type == VertexInfo.VertexInfoType.kArcSegmentVertex)
            {

                pnts.Clear();
                Point3d center = new Point3d(polyline.VertexInformation[0].Center);
                Vector3d nz = new Vector3d(polyline.VertexInformation[0].Normal);
                Vector3d vec = polyline.Vertices[0] - center;
                pnts.Add(polyline.Vertices[0]);
                for (int i = 0; i < 3; ++i)
                {
                    vec = vec.RotateBy(Math.PI / 2, nz);
                    pnts.Add(center + vec);
                }
            }
            return pnts;
        }

        /// <summary>
        /// Returns a direction for an anchor pattern depending on its orientation type, the pattern
        /// axes and where inputPoint lies relative to the pattern centre; any result of zero length
        /// falls back to XDirection.
        /// </summary>
        public static Vector3d GetOrientationVector(this AnchorPattern anchor, Point3d inputPoint)
        {
            Vector3d resultVector = new Vector3d();
            Tol tol = new Tol(0.0001, 0.0001);
            Point3d anchorCentre = new Point3d(anchor.Center);
            switch (anchor.OrientationType)
            {
                case AnchorPattern.eOrientationType.OT_StraightForward:
                {
                    // Takes XDirection when Nx is at least Ny, otherwise YDirection.
                    if (anchor.Nx >= anchor.Ny)
                    {
                        resultVector = new Vector3d(anchor.XDirection);
                    }
                    else
                    {
                        resultVector = new Vector3d(anchor.YDirection);
                    }
                    break;
                }
                case AnchorPattern.eOrientationType.OT_Outside_FromCenter:
                {
                    double h; 
                    double l;
                    h = anchor.Height;
                    l = anchor.Length;
                    // Zero height or length is replaced by 50 so the shifted reference point still
                    // moves off the centre.
                    if (RevitLinkUtils.ISEQUAL(h, 0, tol.EqualPoint))
                        h = 50;
                    if (RevitLinkUtils.ISEQUAL(l, 0, tol.EqualPoint))
                        l = 50;
                    Point3d inputPt = new Point3d(anchor.Center);
                    // With Ny of 1 and Nx above 1 the reference point moves back along YDirection
                    // by h; with Nx of 1 and Ny above 1 it moves back along XDirection by l;
                    // otherwise it stays at the centre.
                    if (anchor.Ny == 1 && anchor.Nx > 1)
                        inputPt = anchorCentre - anchor.YDirection * h;
                    else if (anchor.Nx == 1 && anchor.Ny > 1)
                        inputPt = anchorCentre - anchor.XDirection * l;
                    // Points from inputPoint toward the reference point; OT_Outside_ToCenter below
                    // uses the opposite direction.
                    resultVector = (inputPt - inputPoint).Normalize();
                    break;
                }
                case AnchorPattern.eOrientationType.OT_Outside_ToCenter:
                {
                    double h;
                    double l;
                    h = anchor.Height;
                    l = anchor.Length;
                    if (RevitLinkUtils.ISEQUAL(h, 0, tol.EqualPoint))
                        h = 50;
                    if (RevitLinkUtils.ISEQUAL(l, 0, tol.EqualPoint))
                        l = 50;
                    Point3d inputPt = new Point3d(anchor.Center);
                    if (anchor.Ny == 1 && anchor.Nx > 1)
                        inputPt = anchorCentre - anchor.YDirection * h;
                    else if (anchor.Nx == 1 && anchor.Ny > 1)
                        inputPt = anchorCentre - anchor.XDirection * l;
                    // Points from the reference point toward inputPoint, the reverse of the
                    // previous case.
                    resultVector = (inputPoint - inputPt).Normalize();
                    break;
                }
                case AnchorPattern.eOrientationType.OT_TowardsStraightForward:
                {
                    Vector3d vecToCenter = inputPoint - anchorCentre;
                    // A single row (Ny 1) or single column (Nx 1) uses the other axis directly;
                    // otherwise the axis is chosen by comparing Nx and Ny and its sign by the side
                    // of the centre inputPoint lies on.
                    if (anchor.Nx > 1 && anchor.Ny == 1)
                    {
                        resultVector = new Vector3d(anchor.YDirection);
                    }
                    else if (anchor.Ny > 1 && anchor.Nx == 1)
                    {
                        resultVector = new Vector3d(anchor.XDirection);
                    }
                    else if (anchor.Nx >= anchor.Ny)
                    {
                        // A non-negative projection keeps +YDirection, so an input point exactly
                        // on the centre line also gets the positive axis.
                        if (vecToCenter.DotProduct(anchor.YDirection) >= 0)
                        {
                            resultVector = new Vector3d(anchor.YDirection);
                        }
                        else
                        {
                            resultVector = new Vector3d(-anchor.YDirection);
                        }
                    }
                    else if (vecToCenter.DotProduct(anchor.XDirection) >= 0)
                    {
                        resultVector = new Vector3d(anchor.XDirection);
                    }
                    else
                    {
                        resultVector = new Vector3d(-anchor.XDirection);
                    }
                    break;
                }
                case AnchorPattern.eOrientationType.OT_TowardsLeft:
                {
                    // Every branch here returns the negation of the matching branch of
                    // OT_TowardsStraightForward.
                    Vector3d vecToCenter = inputPoint - anchorCentre;
                    if (anchor.Nx > 1 && anchor.Ny == 1)
                    {
                        resultVector = new Vector3d(-anchor.YDirection);
                    }
                    else if (anchor.Ny > 1 && anchor.Nx == 1)
                    {
                        resultVector = new Vector3d(-anchor.XDirection);
                    }
                    else if (anchor.Nx >= anchor.Ny)
                    {
                        if (vecToCenter.DotProduct(anchor.YDirection) >= 0)
                        {
                            resultVector = new Vector3d(-anchor.YDirection);
                        }
                        else
                        {
                            resultVector = new Vector3d(anchor.YDirection);
                        }
                    }
                    else if (vecToCenter.DotProduct(anchor.XDirection) >= 0)
                    {
                        resultVector = new Vector3d(-anchor.XDirection);
                    }
                    else
                    {
                        resultVector = new Vector3d(anchor.XDirection);
                    }
                    break;
                }
                case AnchorPattern.eOrientationType.OT_TowardsClockwise:
                {
                    // Unit vector from the centre to inputPoint, whose projection on the main axis
                    // chooses the turning direction.
                    Vector3d vecToCenter = (inputPoint - anchorCentre).Normalize();
                    if (anchor.Nx >= anchor.Ny)
                    {
                        double xAtt = vecToCenter.DotProduct(anchor.XDirection);
                        // A projection near 0 means the point lies along YDirection; the result is
                        // then −Y on the positive Y side and +Y otherwise.
                        if (RevitLinkUtils.ISEQUAL(xAtt, 0, tol.EqualPoint))
                        {
                            if (vecToCenter.IsCodirectionalTo(anchor.YDirection, tol))
                            {
                                resultVector = new Vector3d(-anchor.YDirection);
                            }
                            else
                            {
                                resultVector = new Vector3d(anchor.YDirection);
                            }
                        }
                        else if (xAtt < 0)
                        {
                            resultVector = new Vector3d(anchor.XDirection);
                        }
                        else
                        {
                            resultVector = new Vector3d(-anchor.XDirection);
                        }
                    }
                    else
                    {
                        double yAtt = vecToCenter.DotProduct(anchor.YDirection);
                        if (RevitLinkUtils.ISEQUAL(yAtt, 0, tol.EqualPoint))
                        {
                            if (vecToCenter.IsCodirectionalTo(anchor.XDirection, tol))
                            {
                                resultVector = -anchor.XDirection;
                            }
                            else
                            {
                                resultVector = anchor.XDirection;
                            }
                        }
                        else if (yAtt < 0)
                        {
                            resultVector = anchor.YDirection;
                        }
                        else
                        {
                            resultVector = -anchor.YDirection;
                        }
                    }
                    break;
                }
                case AnchorPattern.eOrientationType.OT_TowardsCounterClockwise:
                {
                    Vector3d vecToCenter = (inputPoint - anchorCentre).Normalize();
                    // Each branch of this case returns the negation of the matching branch of
                    // OT_TowardsClockwise.
                    if (anchor.Nx >= anchor.Ny)
                    {
                        double xAtt = vecToCenter.DotProduct(anchor.XDirection);
                        if (RevitLinkUtils.ISEQUAL(xAtt, 0, tol.EqualPoint))
                        {
                            if (vecToCenter.IsCodirectionalTo(anchor.YDirection, tol))
                            {
                                resultVector = anchor.YDirection;
                            }
                            else
                            {
                                resultVector = -anchor.YDirection;
                            }
                        }
                        else if (xAtt < 0)
                        {
                            resultVector = -anchor.XDirection;
                        }
                        else
                        {
                            resultVector = anchor.XDirection;
                        }
                    }
                    else
                    {
                        double yAtt = vecToCenter.DotProduct(anchor.YDirection);
                        if (RevitLinkUtils.ISEQUAL(yAtt, 0, tol.EqualPoint))
                        {
                            if (vecToCenter.IsCodirectionalTo(anchor.XDirection, tol))
                            {
                                resultVector = anchor.XDirection;
                            }
                            else
                            {
                                resultVector = -anchor.XDirection;
                            }
                        }
                        else if (yAtt < 0)
                        {
                            resultVector = -anchor.YDirection;
                        }
                        else
                        {
                            resultVector = anchor.YDirection;
                        }
                    }
                    break;
                }
            }
            // Any result of zero length, within 0.0001, is replaced by XDirection, so the method
            // returns that axis rather than a zero vector.
            if (RevitLinkUtils.ISEQUAL(resultVector.GetLength(), 0, tol.EqualPoint))
                resultVector = new Vector3d(anchor.XDirection);
            return resultVector;
        }

        #endregion

        #region Revit Geometry

        /// <summary>
        /// Retrieves all Solids from element's geometry
        /// </summary>
        /// <param name="element">The target element</param>
        /// <param name="options">Options for retrieving element's geometry</param>
        /// <param name="isFromInstance">True to read instance geometry, false to read symbol geometry</param>
        /// <returns></returns>
        public static List<Solid> GetSolids(this Element element, Options options, bool isFromInstance)
        {
            if (element == null)
                return new List<Solid>();
            GeometryElement geomElem = element.get_Geometry(options);
            if (geomElem == null)
                return new List<Solid>();
            List<Curve> curves = new List<Curve>();
            List<Solid> solids = new List<Solid>();

            // Both lists are filled by one walk; this method keeps the solids and discards the
            // curves.
            AddCurvesAndSolids(geomElem, isFromInstance, ref curves, ref solids);

            return solids;
        }

        /// <summary>
        /// Retrieves all Curves from element's geometry
        /// </summary>
        /// <param name="element">The target element</param>
        /// <param name="options">Options for retrieving element's geometry</param>
        /// <param name="isFromInstance">True to read instance geometry, false to read symbol geometry</param>
        /// <returns></returns>
        public static List<Curve> GetCurves(this Element element, Options options, bool isFromInstance)
        {
            if (element == null)
                return new List<Curve>();
            GeometryElement geomElem = element.get_Geometry(options);
            if (geomElem == null)
                return new List<Curve>();
            List<Curve> curves = new List<Curve>();
            List<Solid> solids = new List<Solid>();

            // Same walk as GetSolids, keeping the curves and discarding the solids.
            AddCurvesAndSolids(geomElem, isFromInstance, ref curves, ref solids);

            return curves;
        }

        /// <summary>
        /// Walks the geometry tree recursively: instances are expanded, curves are collected as
        /// they are, and solids are kept only when they have faces and positive volume.
        /// </summary>
        private static void AddCurvesAndSolids(GeometryElement geomElem, bool isFromInstance, ref List<Curve> curves, ref List<Solid> solids)
        {
            if (geomElem == null)
                return;

            foreach (GeometryObject geomObj in geomElem)
            {
                if (geomObj == null)
                    continue;
                if (geomObj is GeometryInstance)
                {
                    var gi = geomObj as GeometryInstance;
                    // Instance geometry is in the element's placed position; symbol geometry is in
                    // the family's own coordinates.
                    if(isFromInstance)
                        AddCurvesAndSolids(gi.GetInstanceGeometry(), isFromInstance, ref curves, ref solids);
                    else
                        AddCurvesAndSolids(gi.GetSymbolGeometry(), isFromInstance, ref curves, ref solids);
                }
                else if (geomObj is Curve)
                {
                    curves.Add(geomObj as Curve);
                }
                else if (geomObj is Solid)
                {
                    var s = geomObj as Solid;
                    // Empty solids, those without faces or with zero volume, are skipped; the
                    // negated comparison also rejects a NaN volume.
                    if (s.Faces.IsEmpty || !(s.Volume > 0))
                        continue;
                    solids.Add(s);
                }
            }
        }

        /// <summary>
        /// Maps each reference to the first exchange member whose ID matches the value stored for
        /// that reference; references with no value above 0 or no matching member are skipped, and
        /// a repeated reference adds the same member again.
        /// </summary>
        public static List<IGREXMember> GetConnectedMembers(this List<Reference> references, GARRONOModel model)
        {
            if (model == null)
                return new List<IGREXMember>();
            List<IGREXMember> result = new List<IGREXMember>();
            int id = 0;  
            // The query over model.Objects is deferred, so it is enumerated again for every
            // reference's lookup.
            var objects = ((object[]) model.Objects).OfType<IGREXMember>();
            foreach (var reference in references)
            {
                id = StorageTableUtils.GetValue(reference);
                if (id <= 0)
                    continue;
                var member = objects.FirstOrDefault(x => x.ID == id);
                if(member != null)
                    result.Add(member);
            }

            return result;
        }

        public static bool IsSubelement(this Reference reference)
        {
            if (reference == null)
                return false;
            return reference.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_SUBELEMENT;
        }

        /// <summary>
        /// Subelement references are resolved through GetSubelement, all others through GetElement;
        /// null reference or document gives null.
        /// </summary>
        public static Category GetCateogry(this Reference reference, Document doc)
        {
            if (reference == null || doc == null)
                return null;
            Category category = null;
            if (reference.IsSubelement())
            {
                category = doc.GetSubelement(reference).Category;
            }
            else
            {
                category = doc.GetElement(reference).Category;
            }

            return category;
        }

        /// <summary>
        /// Uses the same subelement or element resolution as GetCateogry; a null reference gives an
        /// empty string.
        /// </summary>
        public static string GetUniqueId(this Reference reference, Document doc)
        {
            if (reference == null)
                return string.Empty;
            if (reference.IsSubelement())
            {
                return doc.GetSubelement(reference).UniqueId;
            }

            return doc.GetElement(reference).UniqueId;
        }

        /// <summary>
        /// Builds an Advance Steel plane from the face's point and normal at the centre of its UV
        /// bounding box; null gives null.
        /// </summary>
        public static Plane AsPlane(this Face face)
        {
            if (face == null)
                return null;
            var bb = face.GetBoundingBox();
            // For a planar face that point lies on the face's plane even when the box centre falls
            // outside the face's boundary.
            var facePoint = bb.Min + 0.5 * (bb.Max - bb.Min);
            var normal = face.ComputeNormal(facePoint);
            return new Plane(face.Evaluate(facePoint).ToPoint3d(), normal.ToVector3d());
        }

        #endregion

        #region Locale

        /// <summary>
        /// Maps the supported Revit languages to their culture names.
        /// </summary>        
        internal static Dictionary<LanguageType, string> SupportedLanguages = new Dictionary<LanguageType, string>()
        {
            {LanguageType.English_USA, "en-US"},
            {LanguageType.English_GB, "en-UK"},
            {LanguageType.German, "de-DE"},
            {LanguageType.French, "fr-FR"},
            {LanguageType.Polish, "pl-PL"},
            {LanguageType.Italian, "it-IT"},
            {LanguageType.Spanish, "es-ES"},
            {LanguageType.Brazilian_Portuguese, "pt-BR"},
            {LanguageType.Russian, "ru-RU"},
            {LanguageType.Czech, "cs-CZ"},
            {LanguageType.Japanese, "ja-JP"},
            {LanguageType.Chinese_Simplified, "zh-CN"},
            {LanguageType.Chinese_Traditional, "zh-TW"},
        };
        #endregion
    }
}
