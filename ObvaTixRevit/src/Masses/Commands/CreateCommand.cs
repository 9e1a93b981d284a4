/*
 * Runs the ribbon's create command. After the free-version check passes and the creation dialog
 * closes with OK, it reloads the configuration, starts timing and hands a CALCULATE request to
 * MassesApp, so the work itself runs later in the external event handler.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Windows.Forms;
using ObvaTix.Revit.Masses.Dialogs;
using Alviria.Revit.Analysis;
using Alviria.Revit.Utils;
using ObvaTix.Revit.Masses;
using System.IO;
using BIM.Revit.Masses;

namespace ObvaTix.Revit.Masses.Commands {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CreateCommand : IExternalCommand {

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			if (!Module1.FreeVersionValidation(commandData)) {
				return Result.Failed;
			}

			var dialog = new MassesModelCreationDialog(commandData.Application.ActiveUIDocument.Document);
			if (dialog.ShowDialog() == DialogResult.OK) {
				// The config is read again on each run, so changes to cfg.json since startup take
				// effect.
				Configuration.Init(Path.Combine(MassesApp.AssemblyDirectory, "cfg.json"));

				TimeAnalyzer.Start();
				MassesApp.MakeRequest(ExternalRequestId.CALCULATE);
				return Result.Succeeded;
			} else {
				return Result.Cancelled;
			}
		}

		public static string Code { get => "1"; }
		public static string Title { get => StringConstants.RIBBON_BUTTON_CREATE_TITLE; }
		public static string Tooltip { get => StringConstants.RIBBON_BUTTON_CREATE_TOOLTIP; }
		public static string SmallIconRelativePath { get => Path.Combine("Ico", "create-S.png"); }
		public static string LargeIconRelativePath { get => Path.Combine("Ico", "create-L.png"); }
		/// <summary>
		/// Namespace plus type name, the form MassesApp passes to the ribbon to bind the button to
		/// this class.
		/// </summary>
		public static string FullClassName { get => string.Format("{0}.{1}", typeof(CreateCommand).Namespace, typeof(CreateCommand).Name); }
	}
}
