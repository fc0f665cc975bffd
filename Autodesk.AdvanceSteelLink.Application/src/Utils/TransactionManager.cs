/*
 * Wraps document edits in a transaction when none is open, and asks the steel model callback
 * whether a task is running on a document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
	public static class TransactionManager
	{
		public static T StartAndCommit<T>(Document doc, string name, System.Func<T> function, IFailuresPreprocessor preprocessor = null)
		{
			T result = default(T);
			Transaction transaction = null;
			try
			{
				// A transaction is opened only when the document is not already modifiable, so a
				// call inside the caller's transaction joins it. A read-only document gets no call
				// to function and returns default(T).
				if (!doc.IsModifiable && !doc.IsReadOnly)
				{
					transaction = new Transaction(doc, name);
					transaction.Start();
				}
				if (doc.IsModifiable && !doc.IsReadOnly)
				{
					result = function();
				}
				if (transaction != null)
				{
					if (preprocessor != null)
					{
						FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
						options.SetFailuresPreprocessor(preprocessor);
						transaction.SetFailureHandlingOptions(options);
					}
					transaction.Commit();
					transaction.Dispose();
				}
			}
			catch (Exception)
			{
				// An exception from function is swallowed; a transaction started here is rolled
				// back and the result is reset to default(T).
				if (transaction != null)
				{
					//exception happened - if we started the transaction, clear it
					if (transaction.HasStarted())
					{
						transaction.RollBack();
						transaction.Dispose();
						result = (default(T));
					}
				}
			}

			return result;
		}

		public static bool IsAnyTaskInProgress(Document doc)
		{
			if (doc == null)
			{
				return false;
			}

			//get model callBack
			ISteelModelCallback modelCallBack = SteelModelManager.GetInstance().GetModelCallback();
			return modelCallBack != null && modelCallBack.IsAnyTaskInProgress(doc);
		}
	}
}
