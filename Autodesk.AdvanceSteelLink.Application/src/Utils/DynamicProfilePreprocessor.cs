using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Preprocessor object to data exchange
    /// </summary>
    public class DynamicProfilePreprocessor : Autodesk.Revit.DB.IFailuresPreprocessor
    {
        /// <summary>
        /// Interface method
        /// </summary>
        /// <param name="failuresAccessor">Message class</param>
        /// <returns>Result</returns>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            if (failuresAccessor.IsActive())
            {
                failuresAccessor.DeleteAllWarnings();
            }

            return FailureProcessingResult.Continue;
        }
    }
}
