// Example caller of AdvanceALDENORInterface21, the COM-visible library: packs a document with its references into a
// .gtcx package, lists and extracts them again, and reads prompts by id.
// Usage: Gtcx <package.gtcx> <document> <prompts.xml> <reference>...
using System;
using System.IO;
using System.Linq;
using AdvanceALDENORInterface21;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: Gtcx <package.gtcx> <document> <prompts.xml> <reference>...");
            return 2;
        }
        string package = args[0], document = args[1], prompts = args[2];
        string[] references = args.Skip(3).ToArray();
        IGTCToGTCX gtcx = new ALDENORToGTCX();
        gtcx.CreatePackage(document, package, references.Select((r, i) => "R" + (i + 1)).ToArray(), references, "Document", references.Select(r => "").ToArray());
        Console.WriteLine("CreatePackage: " + package + " (" + new FileInfo(package).Length + " bytes)");

        gtcx.GetExternalReferencesInfo(package, out string[] ids, out string[] names, out string[] types);
        for (int i = 0; i < ids.Length; i++)
            Console.WriteLine("Reference " + ids[i] + ": " + names[i] + " in " + types[i]);

        gtcx.ExtractALDENORFile(package, out string fileName, out string extractPath);
        Console.WriteLine("ExtractALDENORFile: " + fileName + " same bytes: " + File.ReadAllBytes(fileName).SequenceEqual(File.ReadAllBytes(document)));

        string outFolder = Path.Combine(extractPath, "byId");
        foreach (string id in ids)
        {
            gtcx.ExtractPackage(package, id, outFolder);
            string reference = references[Array.IndexOf(ids, id)];
            string extracted = Path.Combine(outFolder, Path.GetFileName(reference));
            Console.WriteLine("ExtractPackage " + id + ": " + extracted + " same bytes: " + File.ReadAllBytes(extracted).SequenceEqual(File.ReadAllBytes(reference)));
        }

        IPromptsXML promptsXml = new PromptsXML();
        foreach (int id in new[] { 1, 2, 3 })
            foreach (string lang in new[] { "ENU", "FRA" })
                Console.WriteLine("getPrompt " + id + " " + lang + ": " + (promptsXml.getPrompt(prompts, id, lang, out string text) ? text : "(none)"));
        return 0;
    }
}
