using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace AdvanceALDENORInterface21
{
    /// <summary>
    /// ALDENORToGTCX
    /// </summary>
    [Guid("F190A85D-F96A-409E-8E9D-1139EA6B57F7"),
   ComVisible(true)]
    public class ALDENORToGTCX: IGTCToGTCX
    {
        #region Public

        /// <summary>
        /// CreatePackage
        /// </summary>
        /// <param name="documentPath">Path of the central document.</param>
        /// <param name="ALDENORFileName">Path of the package to create.</param>
        public void CreatePackage(string documentPath, string ALDENORFileName, string []IDs, string []FullPaths, string ALDENORFolder, string[] FolderReference)
        {
            // The package is written straight to this path, replacing any existing file there.
            string packagePath = ALDENORFileName;
            // Relationship type used to identify the central part of the
            // package, and the one used for the reference parts.
            const string strdocumentRelationshipType =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

            // Reference relationships use the same type URI as the document relationship, so
            // readers tell them apart by their source: references hang off the document part, the
            // document off the package.
            const string strreferenceRelationshipType =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

            // Create the Package
            // (If the package file already exists, FileMode.Create will
            // automatically delete it first before creating a new one. The
            // 'using' statement insures that 'package' is closed and disposed
            // when it is no longer needed.)
            Uri uriDocumentTarget = PackUriHelper.CreatePartUri(new Uri(ALDENORFolder + "/" + Path.GetFileName(documentPath), UriKind.Relative));

            // Extension without its dot, for example "C:\Cards\card.aldenor" gives "aldenor".
            string strFileExtentionName = GetFileExtentionName(documentPath);

            // The content type is built from the extension, so "card.aldenor" is stored as "data/aldenor".
            var strExtentionMIMEType = strFileExtentionName.Length > 0 ? "data/" + strFileExtentionName : "application/octet-stream";

            using (Package package = System.IO.Packaging.Package.Open(packagePath, FileMode.Create))
            { 

                // The part URI is ALDENORFolder plus the file name. With ALDENORFolder "Docs" and
                // "C:\Cards\card.aldenor" it becomes "/Docs/card.aldenor". The readers below find
                // this document through the package relationship.
                PackagePart documentPart = package.CreatePart(uriDocumentTarget, strExtentionMIMEType, CompressionOption.Normal);
                // Copy the data to the Document Part
                using (FileStream fileStream = new FileStream(documentPath, FileMode.Open, FileAccess.Read))
                {
                    CopyStream(fileStream, documentPart.GetStream());
                }
                 
                // Add a Package Relationship to the Document Part
                package.CreateRelationship(documentPart.Uri, TargetMode.Internal, strdocumentRelationshipType);

                // Add the reference files

                Int32 iIndex = 0;

                // FullPaths, IDs and FolderReference are read in parallel by the same index. IDs
                // and FolderReference must be at least as long as FullPaths.
                foreach (string fileIdentifier in FullPaths)
                {
                    // A path that does not exist is skipped with no part and no relationship, but
                    // iIndex still advances so the later entries keep their own ID and folder.
                    if (File.Exists(fileIdentifier))
                    {
                        string folderpath = "";
                        // An empty FolderReference entry falls back to the "References" folder.
                        if (FolderReference[iIndex].Length > 0)
                        {
                            // An entry with an extension is taken as the complete part path.
                            // Otherwise it is a folder and the source file name is appended, so
                            // "Drawings" with "a.pdf" gives "Drawings\a.pdf".
                            if (Path.HasExtension(FolderReference[iIndex]))
                            {
                                folderpath = FolderReference[iIndex];
                            }
                            else
                            {
                                folderpath = FolderReference[iIndex] + "\\" + Path.GetFileName(fileIdentifier);
                            }
                        }
                        else
                        {

                            // Default location, for example "References/a.pdf".
                            folderpath = "References/" + Path.GetFileName(fileIdentifier);
                        }
                        Uri uriReferenceTarget = PackUriHelper.CreatePartUri(new Uri(folderpath, UriKind.Relative));

                        // CreatePart throws if two entries resolve to the same part URI, which
                        // ends the whole package creation.
                        PackagePart referencePart = package.CreatePart(uriReferenceTarget, "text/xml", CompressionOption.Normal);

                        // Copy the data to the reference part
                        using (FileStream fileStream = new FileStream(fileIdentifier, FileMode.Open, FileAccess.Read))
                        {
                            CopyStream(fileStream, referencePart.GetStream());
                        }

                        // Add Relationship from the Document part to the reference part
                        documentPart.CreateRelationship(referencePart.Uri, TargetMode.Internal, strreferenceRelationshipType, IDs[iIndex]);

                    }
                    iIndex++;
                }
            }
           
        }

        /// <summary>
        /// ExtractPackage
        /// </summary>
        /// <param name="packagePath"></param>
        /// <param name="NCID"></param>
        /// <param name="sPathName"></param>
        public void ExtractPackage(string packagePath, string NCID, string sPathName)
        {
            // The package file is opened for reading only.
            using (FileStream fileStream = new FileStream(packagePath, FileMode.Open, FileAccess.Read))
            {
                // sPathName is the output folder and NCID the relationship ID; the callee takes
                // them in that order.
                UnzipSpecificFileFromStream(fileStream, sPathName, NCID);
            }
        }

        /// <summary>
        /// ExtractALDENORFile
        /// </summary>
        /// <param name="packagePath"></param>
        /// <param name="strALDENORFileName"></param>
        /// <param name="strExtractPath"></param>
        public void ExtractALDENORFile(string packagePath, out string strALDENORFileName, out string strExtractPath)
        {
            // Everything is extracted under the temp folder, into a subfolder named after the
            // package.
            var tempPath = Path.GetTempPath();
            string zipName = Path.GetFileNameWithoutExtension(packagePath);
            // Surrounding spaces are trimmed from the folder name, so " Card 1 .gtcx" extracts
            // into "Card 1".
            zipName = zipName.TrimEnd(' ');
            zipName = zipName.TrimStart(' ');
            var extractPath = Path.Combine(tempPath, zipName);
            // All parts are written flat into one folder by file name only, so parts with the same
            // name in different package folders overwrite each other.
            Unzip(packagePath, extractPath );

            using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
            {
                // On a package with no parts this is null and the next line throws.
                PackagePart firstPart = GetDocumentPart(package);
                strALDENORFileName = Path.Combine(extractPath, GetPartFileName(firstPart.Uri));
            }
            strExtractPath = extractPath;

        }
        #endregion

        #region Private
        /// <summary>
        /// Returns the extension without its leading dot, or an empty string when the path has
        /// none.
        /// </summary>
        private string GetFileExtentionName(string path)
        {
            string strFileExtentionName = Path.GetExtension(path);
            if (!string.IsNullOrWhiteSpace(strFileExtentionName))
                if (strFileExtentionName.StartsWith("."))
                    strFileExtentionName = strFileExtentionName.Substring(1);

            return strFileExtentionName;
        }

        private static string GetPartFileName(Uri partUri)
        {
            // Last URI segment, unescaped, so "/References/My%20File.pdf" gives "My File.pdf".
            var segments = partUri.ToString().Split('/');
            return Path.GetFileName(Uri.UnescapeDataString(segments[segments.Length - 1]));
        }

        private static PackagePart GetDocumentPart(Package package)
        {
            // The central part is the target of the package-level document relationship.
            foreach (PackageRelationship relationship in package.GetRelationshipsByType(
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"))
            {
                return package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri));
            }
            return (package.GetParts()).FirstOrDefault();
        }
        /// <summary>
        /// UnzipALDENORFileFromStream
        /// </summary>
        /// <param name="source"></param>
        /// <param name="baseFolder"></param>
        private void UnzipALDENORFileFromStream(Stream source, string baseFolder)
        {
            // Open Package
            if (!Directory.Exists(baseFolder))
            {
                Directory.CreateDirectory(baseFolder);
            }
            // Only the first part returned by GetParts is written out.
            using (Package package = System.IO.Packaging.Package.Open(source, FileMode.Open))
            {
                PackagePart part = (package.GetParts()).FirstOrDefault();
                var path = Path.Combine(baseFolder, GetPartFileName(part.Uri));
                try
                {
                    using (Stream sourceStream = part.GetStream())
                    {
                        using (FileStream fileStream = new FileStream(path, FileMode.Create))
                        {
                            CopyStream(sourceStream, fileStream);
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Writes every part of the package into baseFolder, each under its own file name.
        /// </summary>
        private void UnzipFilesFromStream(Stream source, string baseFolder)
        {
            // Open Package
            if (!Directory.Exists(baseFolder))
            {
                Directory.CreateDirectory(baseFolder);
            }
            using (Package package = System.IO.Packaging.Package.Open(source, FileMode.Open, FileAccess.Read))
            {
                PackagePart documentPart = GetDocumentPart(package);
                foreach (PackagePart part in package.GetParts())
                {
                    var path = Path.Combine(baseFolder, GetPartFileName(part.Uri));
                    try
                    {
                        using (Stream sourceStream = part.GetStream())
                        {
                            using (FileStream fileStream = new FileStream(path, FileMode.Create))
                            {
                                CopyStream(sourceStream, fileStream);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A reference that cannot be written is skipped; the document must be.
                        if (PackUriHelper.ComparePartUri(part.Uri, documentPart.Uri) == 0)
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// Unzip
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="baseFolder"></param>
        private void Unzip(string zipPath, string baseFolder)
        {
            using (FileStream source = new FileStream(zipPath, FileMode.Open, FileAccess.Read))
            {
                UnzipFilesFromStream(source, baseFolder);
            }
        }

        /// <summary>
        /// CopyStream
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void CopyStream(Stream source, Stream target)
        {
            // Copies in 4096-byte chunks.
            const int bufSize = 0x1000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;

            int nBytesSinceFlush = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
            {
                nBytesSinceFlush += bytesRead;

                // The target is flushed each time more than 10,000,000 bytes have built up since
                // the last flush, and the count then restarts.
                if (nBytesSinceFlush > 10000000)
                {
                    target.Flush();
                    nBytesSinceFlush = 0;
                }
                target.Write(buf, 0, bytesRead);
            }
        }

        /// <summary>
        /// The three output arrays stay index-aligned: one entry per relationship of the document
        /// part.
        /// </summary>
        public void GetExternalReferencesInfo(string packagePath, out string[] arrIDs, out string[] arrReferenceNames, out string[] arrReferenceTypes)
        {
            List<string> tempIDs = new List<string>();
            List<string> tempReferenceNames = new List<string>();
            List<string> tempReferenceTypes = new List<string>();

            using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
            {
                PackagePart firstPart = GetDocumentPart(package);
                // Only relationships from the document part are listed, which are the reference links
                // CreatePackage added, with the IDs it was given.
                PackageRelationshipCollection relationshipCol = firstPart.GetRelationships();
                foreach (PackageRelationship relationship in relationshipCol)
                {
                    string sId = relationship.Id;
                    tempIDs.Add(sId);

                    string sReferenceName = Uri.UnescapeDataString(Path.GetFileName(relationship.TargetUri.ToString()));
                    tempReferenceNames.Add(sReferenceName);

                    // Folder of the target, for example "/References/a.pdf" gives "\References"
                    // here and "References" after trimming.
                    string sTargetUri = Uri.UnescapeDataString(Path.GetDirectoryName(relationship.TargetUri.ToString()));
                    // Remove leading backslashes if present
                    sTargetUri = sTargetUri.TrimStart("\\".ToCharArray());
                    tempReferenceTypes.Add(sTargetUri);
                }                
            }
            arrIDs = tempIDs.ToArray();
            arrReferenceNames = tempReferenceNames.ToArray();
            arrReferenceTypes = tempReferenceTypes.ToArray();

        }

        /// <summary>
        /// Writes only the part targeted by the document-part relationship whose ID equals NCID. An
        /// unknown ID writes nothing.
        /// </summary>
        private void UnzipSpecificFileFromStream(Stream source, string baseFolder, string NCID)
        {
            // Open Package
            if (!Directory.Exists(baseFolder))
            {
                Directory.CreateDirectory(baseFolder);
            }
            // The package stream is opened for reading only.
            using (Package package = System.IO.Packaging.Package.Open(source, FileMode.Open, FileAccess.Read))
            {
                PackagePart part = GetDocumentPart(package);
                PackageRelationshipCollection relationship = part.GetRelationships();
                foreach (PackageRelationship pr in relationship)
                {
                    if (pr.Id == NCID)
                    {
                        // GetPart throws if the relationship points at a part that is not in the
                        // package.
                        PackagePart targetPart = package.GetPart(pr.TargetUri);
                        string strFilename = GetPartFileName(pr.TargetUri);
                        var path = Path.Combine(baseFolder, strFilename);
                        try
                        {
                            using (Stream sourceStream = targetPart.GetStream())
                            {
                                using (FileStream fileStream = new FileStream(path, FileMode.Create))
                                {
                                    CopyStream(sourceStream, fileStream);
                                }
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }
                    }
                }
            }
        #endregion
        }
    }
}
