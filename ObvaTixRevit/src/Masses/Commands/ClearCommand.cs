/*
 * An external command that, in one transaction it starts and commits itself on the active
 * document, deletes the analytical objects whose analytical view no longer exists, then shows the
 * number deleted in a message box. Code and FullClassName give a fixed code string and the
 * namespace-qualified class name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Alviria.Revit.Analysis;
using ObvaTix.Revit.Masses;

namespace ObvaTix.Revit.Masses.Commands {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class ClearCommand : IExternalCommand {

		/// <summary>
		/// Deletes every analytical object whose analytical view was deleted and says how many.
		/// </summary>
		public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			Document doc = commandData.Application.ActiveUIDocument.Document;
			Transaction trans = new Transaction(doc, StringConstants.TRANSACTIONS_CLEAR_COMMAND_NAME);
			// With TransactionMode.Manual, Revit opens no transaction for the command, so it must
			// start one before deleting anything.
			trans.Start();
			int count = AnalyticalObject.DeleteObjectsOfDeletedViews(doc);
			trans.Commit();

			MessageBoxUtils.ShowMessageBox(string.Format("{0}: {1}", StringConstants.MESSAGES_CLEAR_COMPLETE, count));
			return Result.Succeeded;
		}

		public static string Code { get => "3"; }
		public static string FullClassName { get => string.Format("{0}.{1}", typeof(ClearCommand).Namespace, typeof(ClearCommand).Name); }
	}
}
