using ADVANCEEXCHANGEMODELLib21;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application
{
    /// <summary>
    /// Writes the host document to an exchange model (the counterpart of Importer).
    /// </summary>
    public class Exporter
    {
        public Exporter(bool buildLog)
        {
            _buildLog = buildLog;
        }

        /// <summary>
        /// The structural analysis results of the document being exported: an object with
        /// GetResultsAccessFromHub (part 006), which RevitNode calls by reflection.
        /// </summary>
        public static object Analyser { get; private set; }

        /// <summary>
        /// Exports the active document of the application into the model; with the log on, the
        /// elements that fail are reported for fileName. The export itself is written in the
        /// export step; until then nothing is exported.
        /// </summary>
        public bool Export(UIApplication app, GARRONOModel model, string fileName)
        {
            return false;
        }

        private bool _buildLog;
    }
}
