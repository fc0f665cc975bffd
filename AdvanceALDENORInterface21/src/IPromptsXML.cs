/*
 * COM-visible lookup of prompt text by numeric ID and language from an XML file.
 */
using System.Runtime.InteropServices;
namespace AdvanceALDENORInterface21
{
    /// interface IPromptsXML
    [ComVisible(true), Guid("CBF1D378-3763-4261-A9D3-3EFEC517E853")]
    public interface IPromptsXML
    {
        bool getPrompt(string xmlPath, int promptId, string langId, out string promptValue);
    }
}
