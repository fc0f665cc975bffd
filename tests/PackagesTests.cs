/*
 * Checks two file services: the package service round-trips a document and its named references
 * through one package file, and the prompt reader looks prompts up by id and language. The package
 * test reads back the reference ids, file names and types, then extracts the document and one
 * reference by id. It then rebuilds the same package from a document without an extension.
 */
using System.IO;
using System.Linq;
using AdvanceALDENORInterface21;
using Xunit;

public class PackagesTests
{
    /// <summary>
    /// Overwrites any file of that name and returns the full path, so a test can pass the call
    /// straight on as an argument.
    /// </summary>
    static string Write(string folder, string name, string text)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void PackageGivesBackTheDocumentAndItsReferences()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gtcx-test")).FullName;
        string document = Write(folder, "model.smlx", "<model/>");
        string[] references = { Write(folder, "a.txt", "first"), Write(folder, "b.txt", "second") };
        string package = Path.Combine(folder, "model.gtcx");
        IGTCToGTCX gtcx = new ALDENORToGTCX();

        gtcx.CreatePackage(document, package, new[] { "R1", "R2" }, references, "Document", new[] { "", "" });

        // Names come back as bare file names, not the full paths given to CreatePackage.
        gtcx.GetExternalReferencesInfo(package, out string[] ids, out string[] names, out string[] types);
        Assert.Equal(new[] { "R1", "R2" }, ids);
        Assert.Equal(new[] { "a.txt", "b.txt" }, names);
        Assert.All(types, t => Assert.EndsWith("References", t));
        gtcx.ExtractALDENORFile(package, out string extracted, out string extractPath);
        Assert.Equal("<model/>", File.ReadAllText(extracted));
        // Only the reference with id R2 is extracted, so the check looks for b.txt under the out
        // folder.
        gtcx.ExtractPackage(package, "R2", Path.Combine(folder, "out"));
        Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "out", "b.txt")));

        // a document without an extension
        gtcx.CreatePackage(Write(folder, "card", "<card/>"), package, new string[0], new string[0], "Document", new string[0]);
        gtcx.ExtractALDENORFile(package, out extracted, out extractPath);
        Assert.Equal("<card/>", File.ReadAllText(extracted));
    }

    [Fact]
    public void PromptIsReadByIdAndLanguageWithEnglishForAnEmptyOne()
    {
        string xml = Write(Path.GetTempPath(), "prompts-test.xml",
            "<dataroot><Prompt><Id>1</Id><ENU>Load</ENU><FRA>Charger</FRA></Prompt><Prompt><Id>2</Id><ENU>Refresh</ENU><FRA></FRA></Prompt></dataroot>");
        IPromptsXML prompts = new PromptsXML();

        // Id 2 has an empty FRA element, so the English text is returned; id 3 does not exist, so
        // the call returns false and an empty string.
        Assert.True(prompts.getPrompt(xml, 1, "FRA", out string text));
        Assert.Equal("Charger", text);
        Assert.True(prompts.getPrompt(xml, 2, "FRA", out text));
        Assert.Equal("Refresh", text);
        Assert.False(prompts.getPrompt(xml, 3, "ENU", out text));
        Assert.Equal("", text);
    }
}
