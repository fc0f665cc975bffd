namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Between the class and the name of a profile in a section's internal name, as the
        /// mapping library writes it.
        /// </summary>
        public const string SeparatorStr = "#";
    }
}
