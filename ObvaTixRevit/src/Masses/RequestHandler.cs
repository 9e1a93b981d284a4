/*
 * Runs masses requests in Revit's API context and drives the background ray trace. After MassesApp
 * raises the event, Revit calls Execute, which takes the pending id and dispatches it. CALCULATE
 * creates a fresh MassesModelBuilder and either starts the RayTrace thread or, if preparation
 * fails, requests BUILD straight away. RayTrace keeps raising PROCEED_SHELL_CALCULATION; each run
 * performs one Calculate and stores its result in rayTraceIsDone_. Once that flag is true,
 * RayTrace requests BUILD, which builds the model and disposes the builder. massesModelBuilder_
 * and rayTraceIsDone_ are shared by both threads.
 */
using System;
using Autodesk.Revit.UI;

using System.Threading;
using System.Windows.Forms;
using ObvaTix.Revit.Masses.Dialogs;
using ObvaTix.Revit.Debug;
using BIM.Revit.Masses;
using Alviria.Revit.Analysis;

namespace ObvaTix.Revit.Masses {
	internal class RequestHandler : IExternalEventHandler {
		private ExternalRequest request_ = null;
		private MassesModelBuilder massesModelBuilder_ = null;
		private bool rayTraceIsDone_ = false;

		public virtual string GetName() {
			return "Masses_EE_Handler";
		}

		public ExternalRequest Request {
			get => request_;
		}

		public RequestHandler() {
			request_ = new ExternalRequest();
		}

		public virtual void Execute(UIApplication uiapp) {
			try {
				// Take clears the stored id, so each raise handles one request; exceptions are
				// logged instead of reaching Revit.
				ExternalRequestId request = request_.Take();
				switch (request) {
					case ExternalRequestId.CALCULATE:
						Calculation(uiapp);
						break;
					case ExternalRequestId.BUILD:
						Build(uiapp);
						break;
					case ExternalRequestId.PROCEED_SHELL_CALCULATION:
						ProceedShellCalculation(uiapp);
						break;
					default:
						MessageBoxUtils.ShowMessageBox("Default request not implemented");
						break;
				}
			} catch (Exception ex) {
				Logger.Instance.Print(ex.Message);
			}
		}

		private void Calculation(UIApplication uiApplication) {
			try {
				// A still-valid builder from an earlier run is disposed before it is replaced.
				if (massesModelBuilder_ != null && massesModelBuilder_.IsValid()) {
					massesModelBuilder_.Dispose();
				}

				// PathName is empty for an unsaved document, so the title is logged instead.
				if (!string.IsNullOrEmpty(uiApplication.ActiveUIDocument.Document.PathName)) {
					Logger.Instance.Print(string.Format("{0}: {1}", StringConstants.LOG_MESSAGES_ACTIVE_PROJECT, uiApplication.ActiveUIDocument.Document.PathName));
				} else {
					Logger.Instance.Print(string.Format("{0}: {1}", StringConstants.LOG_MESSAGES_ACTIVE_PROJECT, uiApplication.ActiveUIDocument.Document.Title));
				}
				Logger.Instance.Print(string.Format("{0}: {1}", StringConstants.LOG_MESSAGES_ACTIVE_VIEW, uiApplication.ActiveUIDocument.Document.ActiveView.Title));

				massesModelBuilder_ = new MassesModelBuilder(uiApplication);
				if (massesModelBuilder_.PrepareExternalShellAnalyzer()) {
					new Thread(RayTrace).Start();
				} else {
					MassesApp.MakeRequest(ExternalRequestId.BUILD);
				}
			} catch (Exception ex) {
				Logger.Instance.Print(ex.Message);
			}
		}

		private void ProceedShellCalculation(UIApplication uiApplication) {
			if (massesModelBuilder_ != null && massesModelBuilder_.GetExternalShellAnalyzer() != null) {
				// Calculate's result becomes the done flag; with no builder or analyzer the flag
				// is set to true so the polling loop in RayTrace ends.
				rayTraceIsDone_ = massesModelBuilder_.GetExternalShellAnalyzer().Calculate();
			} else {
				rayTraceIsDone_ = true;
			}
		}

		private void Build(UIApplication uiApplication) {
			// After Dispose, IsValid is false, so a BUILD that follows an earlier build gets a new
			// builder from the current application state.
			if (massesModelBuilder_ == null || !massesModelBuilder_.IsValid()) {
				massesModelBuilder_ = new MassesModelBuilder(uiApplication);
			}

			massesModelBuilder_.Build();
			massesModelBuilder_.Dispose();

		}

		private void RayTrace() {
			MassesModelBuilder massesBuilder = massesModelBuilder_;
			if (massesBuilder == null) {
				return;
			}

			// The analyzer is kept here, because a request on the API thread may replace or dispose
			// the shared builder while this thread polls.
			ZenveRix.ExternalShellCalculator analyzer = massesBuilder.GetExternalShellAnalyzer();
			if (analyzer == null) {
				return;
			}

			Logger.Instance.Print(StringConstants.LOG_MESSAGES_SHELL_CALCULATION);
			TimeAnalyzer.StartOperation(StringConstants.OPERATIONS_SHELL_CALCULATION);

			var dialogForm = new CreationProgressDialog();
			dialogForm.ShowDialogAsync();
			// Reset before polling so a true value left by an earlier run does not end this loop
			// at once.
			rayTraceIsDone_ = false;
			int value;
			while (true) {
				// Each pass asks Revit to run one more calculation step, then updates the dialog;
				// a negative time left is shown as 0.
				MassesApp.MakeRequest(ExternalRequestId.PROCEED_SHELL_CALCULATION);
				dialogForm.SetProgressValueAsync(analyzer.GetProgress());

				value = analyzer.GetTimeLeft();
				if (value < 0) {
					value = 0;
				}
				dialogForm.SetTimeLeftAsync(value);

				if (dialogForm.DialogResult == DialogResult.Cancel) {
					analyzer.Break();
					break;
				}
				if (rayTraceIsDone_) {
					break;
				}
			}

			// On cancel the analyzer is told to stop and no BUILD is requested, so no model is
			// built.
			if (dialogForm.DialogResult == DialogResult.Cancel) {
				analyzer.Break();
				return;
			}
			dialogForm.CloseAsync();

			TimeAnalyzer.StopOperation(StringConstants.OPERATIONS_SHELL_CALCULATION);
			Logger.Instance.Print(StringConstants.LOG_MESSAGES_SHELL_CALCULATION_COMPLETE);

			MassesApp.MakeRequest(ExternalRequestId.BUILD);
		}
	}
}
