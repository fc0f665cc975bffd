/*
 * Loads an XML prompt file, finds the /dataroot/Prompt element whose Id equals promptId, and reads
 * its child named by langId, falling back to the ENU child when that text is empty.
 */
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
namespace AdvanceALDENORInterface21
{
    [ComVisible(true), Guid("A9F72858-7B6F-46CF-9A00-66AD3712E204")]
    public class PromptsXML : IPromptsXML
    {
        public bool getPrompt(string xmlPath, int promptId, string langId, out string promptValue)
        {
            promptValue = "";
            try
            {
                XPathDocument document;
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(xmlPath, settings))
                {
                    document = new XPathDocument(reader); //Data-Access/Prompts.xml
                }

                if (document != null)
                {
                    XPathNavigator promptNode = document.CreateNavigator().SelectSingleNode("/dataroot/Prompt[Id = " + promptId + "]");
                    if (promptNode != null)
                    {
                        // VerifyNCName throws when langId is not a valid element name, and a
                        // missing child makes Value throw; the catch then leaves promptValue
                        // empty.
                        promptValue = promptNode.SelectSingleNode(XmlConvert.VerifyNCName(langId)).Value;
                        if(promptValue== "")
                        {
                            promptValue = promptNode.SelectSingleNode("ENU").Value;
                        }
                    }

                }
            }
            catch (System.Exception ex)
            {
            }
            // True only when non-empty text was found; a missing prompt, an empty ENU fallback or
            // any exception gives false.
            return (promptValue != "");
        }
    }
}
