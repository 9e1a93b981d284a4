/*
 * Restarts the build of an existing analytical masses view. After the free-edition check, the
 * command reads the active 3D view as a MassesAnalyticalModel and copies its stored parameters
 * into the shared ModelCreationSettings singleton, together with the id of the view to update. It
 * then makes the parent view active, loads the configuration, starts the run timer and hands a
 * CALCULATE request to MassesApp. The request passes only its id, so whatever it needs from these
 * steps must already be in that shared state and active view.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Alviria.Revit.Analysis;
using Alviria.Revit.Utils;
using ObvaTix.Revit.Masses;
using System.IO;
using BIM.Revit.Masses;

namespace ObvaTix.Revit.Masses.Commands {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class UpdateCommand : IExternalCommand {

		/// <summary>
		/// Rebuilds the active analytical masses view with the settings it was made with: the shell
		/// is calculated again in its parent view, and BUILD then updates the view's objects.
		/// </summary>
		public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			if (!Module1.FreeVersionValidation(commandData)) {
				return Result.Failed;
			}

			UIDocument uiDocument = commandData.Application.ActiveUIDocument;
			View3D view = uiDocument.Document.ActiveView as View3D;
			MassesAnalyticalModel model = view != null ? new MassesAnalyticalModel(view) : null;
			// A missing, non-3D or invalid active view ends the command as Failed, and no message
			// is shown.
			if (model == null || !model.IsValid()) {
				return Result.Failed;
			}
			MassesModelParameters parameters = model.GetParameters();
			// A parent id that no longer names a 3D view gives null here, and the command fails
			// before any shared setting is changed.
			View3D parentView = uiDocument.Document.GetElement(parameters.ParentViewId) as View3D;
			if (parentView == null) {
				return Result.Failed;
			}

			ModelCreationSettings.Instance.Step = parameters.RayTraceGridStep;
			ModelCreationSettings.Instance.Precision = parameters.RayTracePrecision;
			ModelCreationSettings.Instance.CreationPhaseId = parameters.CreationPhaseId;
			ModelCreationSettings.Instance.DemolitionPhaseId = parameters.DemolitionPhaseId;
			ModelCreationSettings.Instance.ViewToUpdateId = view.Id.IntegerValue;
			uiDocument.ActiveView = parentView;

			Configuration.Init(Path.Combine(MassesApp.AssemblyDirectory, "cfg.json"));
			TimeAnalyzer.Start();
			MassesApp.MakeRequest(ExternalRequestId.CALCULATE);
			return Result.Succeeded;
		}

		public static string Code { get => "2"; }
		public static string FullClassName { get => string.Format("{0}.{1}", typeof(UpdateCommand).Namespace, typeof(UpdateCommand).Name); }
	}
}
