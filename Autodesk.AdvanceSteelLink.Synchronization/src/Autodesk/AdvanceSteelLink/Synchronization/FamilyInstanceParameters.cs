namespace Autodesk.AdvanceSteelLink.Synchronization
{
    /// <summary>
    /// Names of the family instance parameters that the synchronization reads by name
    /// </summary>
    public static class FamilyInstanceParameters
    {
        public const string SECTION_MATERIAL_PARAM = "Section Material";
    }

    /// <summary>
    /// Styles of a column, by the number the host's slanted column type parameter takes: the
    /// slanted style is driven by the end points of the column's axis
    /// </summary>
    public enum Slanted
    {
        SlantedVertical = 2
    }
}
