/*
 * Reads the type name of a COM object through its IDispatch type information. An empty string is
 * returned when the object is null, is not a COM object, does not expose IDispatch, or a type-info
 * call throws.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ComHelper
    {
        public static string GetTypeName(object comObj)
        {
            if (comObj == null)
                return string.Empty;
            if (!Marshal.IsComObject(comObj))
                return string.Empty;
            var dpObj = comObj as IDispatch;
            if (dpObj == null)
                return string.Empty;
            ITypeInfo info = null;
            try
            {
                try
                {
                    // Index 0 and locale 0 request the type info for the object itself.
                    dpObj.GetTypeInfo(0, 0, out info);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                string strName = "";

                int val = -1;
                string doc;
                string file;
                try
                {
                    // A member id of -1 asks for documentation on the type itself rather than one
                    // of its members, and the name comes back in strName; val is also reused as
                    // the help-context output, which is ignored.
                    info.GetDocumentation(val, out strName, out doc, out val, out file);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                return strName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                // Runs on every path, including the early returns, so the ITypeInfo wrapper is
                // released whenever it was obtained.
                if (info != null)
                    Marshal.ReleaseComObject(info);
            }
        }
    }
}
