/*
 * Registers two warning definitions under fixed ids and posts them to a document, each post in its
 * own committed transaction. Register must run before posting. A definition that fails to register
 * keeps a null id, and posting it then does nothing.
 */
using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class RevitWarnings
    {
        public static FailureDefinitionId ElementCouldNotBeExportedWarning { get; private set; }
        public static FailureDefinitionId BackgroundCalculationsInProgress { get; private set; }

        /// <summary>
        /// Ids already set are skipped. When RevitLinkUtils.TryCatch returns null, creation counts
        /// as failed and the id is set back to null, so posts skip it and a later Register tries
        /// again.
        /// </summary>
        public static void Register()
        {
            if (ElementCouldNotBeExportedWarning == null)
            {
                ElementCouldNotBeExportedWarning = new FailureDefinitionId(new Guid("E10CD51D-7386-4E3A-A3E1-4B4DCCF116D8"));
                var definition = RevitLinkUtils.TryCatch(() => FailureDefinition.CreateFailureDefinition(ElementCouldNotBeExportedWarning
               , FailureSeverity.Warning, ResourceManager.GetString("R183")));

                if (definition == null)
                {
                    ElementCouldNotBeExportedWarning = null;
                }
            }

            if (BackgroundCalculationsInProgress == null)
            {
                BackgroundCalculationsInProgress = new FailureDefinitionId(new Guid("1B13ADAC-EBC7-4642-81FC-07C9049360C1"));
                var definition = RevitLinkUtils.TryCatch(() => FailureDefinition.CreateFailureDefinition(
                    BackgroundCalculationsInProgress, FailureSeverity.Warning, ResourceManager.GetString("R188")));

                if (definition == null)
                {
                    BackgroundCalculationsInProgress = null;
                }
            }
        }

        public static void PostWarning(FailureDefinitionId failureId, Document doc)
        {
            if (failureId == null || doc == null)
                return;

            // The warning is posted inside a transaction started through
            // TransactionManager.StartAndCommit with the R189 resource text, so the document is
            // open for changes while the failure is posted.
            TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R189"),
             () =>
             {
                 var failure = new FailureMessage(failureId);
                 doc.PostFailure(failure);
                 return true;
             });
        }

        /// <summary>
        /// Attaches the given elements to the warning. Null and invalid ids are dropped first; if
        /// the collection is empty or nothing remains, no transaction is opened and nothing is
        /// posted.
        /// </summary>
        public static void PostWarnings(FailureDefinitionId failureId, Document doc, ICollection<ElementId> ids)
        {
            if (failureId == null || doc == null || ids == null || ids.Count == 0)
                return;

            IList<ElementId> elementIds = ids.Where(x => x != null && x != ElementId.InvalidElementId).ToList();
            if (elementIds.Count == 0)
                return;

            TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R189"),
             () =>
             {
                 var failure = new FailureMessage(failureId);
                 failure.SetAdditionalElements(elementIds);
                 doc.PostFailure(failure);
                 return true;
             });
        }
    }
}
