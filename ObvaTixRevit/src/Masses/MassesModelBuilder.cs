/*
 * Builds or refreshes the analytical masses model for the active 3D view. The constructor captures
 * the application, document and active view and configures ExternalShellCalculator's static
 * settings from ModelCreationSettings. Build then chooses Update when ModelCreationSettings names
 * a view to update and Create otherwise, shows any model errors and activates the result. Both
 * paths feed in the shell map the analyzer produced. Dispose only clears the held references,
 * after which IsValid is false and callers create a new instance.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BIM.Revit.Masses;
using Alviria.Revit.Analysis;
using ObvaTix.Revit.Debug;
using ZenveRix;

namespace ObvaTix.Revit.Masses {
	internal class MassesModelBuilder : IDisposable {
		private UIApplication app_ = null;
		private Document doc_ = null;
		private View view_ = null;
		private ExternalShellCalculator externalShellAnalyzer_ = null;

		/// <summary>
		/// Work happens only when disposing is true, that is, when called from Dispose().
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				DisposeImpl();
			}
		}

		private void DisposeImpl() {
			app_ = null;
			doc_ = null;
			view_ = null;
			externalShellAnalyzer_ = null;
		}

		/// <summary>
		/// False after Dispose; RequestHandler checks it to decide whether to dispose an old
		/// builder or create a new one.
		/// </summary>
		public bool IsValid() {
			return app_ != null && doc_ != null && view_ != null && externalShellAnalyzer_ != null;
		}

		public MassesModelBuilder(UIApplication uiApplication) {
			app_ = uiApplication;
			doc_ = uiApplication.ActiveUIDocument.Document;
			view_ = doc_.ActiveView;

			// These static settings are shared by every calculator; they are set here from the
			// document's length format and ModelCreationSettings before the instance is created.
			ExternalShellCalculator.Units = doc_.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
			ExternalShellCalculator.Step = ModelCreationSettings.Instance.Step;
			ExternalShellCalculator.RaysCount = ModelCreationSettings.Instance.Precision;
			ExternalShellCalculator.DrawRays = false;

			externalShellAnalyzer_ = new ExternalShellCalculator(doc_);
		}

		/// <summary>
		/// Fills the parameter object from ModelCreationSettings and the captured view; the shell
		/// map is copied in only when the analyzer has produced one, and otherwise the object keeps
		/// its own value.
		/// </summary>
		public void InitModelParameters(MassesModelParameters creationOptions) {
			creationOptions.HideObjects = false;

			creationOptions.RayTraceGridStep = ModelCreationSettings.Instance.Step;
			creationOptions.RayTracePrecision = ModelCreationSettings.Instance.Precision;

			creationOptions.ParentViewId = view_.Id;
			creationOptions.Name = MassesAnalyticalModel.CreateViewName(view_, 1);
			creationOptions.CreatedBy = StringConstants.APPLICATION_NAME;

			creationOptions.CreationPhaseId = ModelCreationSettings.Instance.CreationPhaseId;
			creationOptions.DemolitionPhaseId = ModelCreationSettings.Instance.DemolitionPhaseId;

			if (externalShellAnalyzer_ != null && externalShellAnalyzer_.GetExternalShell() != null) {
				creationOptions.ExternalShellObjectsMap = externalShellAnalyzer_.GetExternalShell();
			}

			PrintModelParameters(creationOptions);
		}
		public void Build() {
			MassesAnalyticalModel model = null;

			// Exact type check: only an active View3D proceeds, and for any other view Build does
			// nothing and shows nothing.
			if (view_.GetType() == typeof(View3D)) {
				PrintModelInfo();
				// A ViewToUpdateId equal to InvalidElementId's integer value (-1, also the
				// settings default) means there is nothing to update, so a new model is created.
				if (ModelCreationSettings.Instance.ViewToUpdateId != ElementId.InvalidElementId.IntegerValue) {
					Update(ref model);
				} else {
					Create(ref model);
				}
				if (model != null) {
					List<string> errors = model.GetErrors();
					// Warnings are joined one per line under a header, so two errors give two
					// CRLF-terminated lines in a single message box.
					if (errors.Count > 0) {
						string errorsStr = string.Empty;
						foreach (string error in errors) {
							errorsStr += string.Format("{0}\r\n", error);
						}
						MessageBoxUtils.ShowMessageBox(string.Format("Предупреждения:\r\n\r\n{0}", errorsStr));
					}
				}
				// Activate ignores a null model, so a failed Create or a missing update view ends
				// here with no activation.
				Activate(model);
			}
		}

		public bool PrepareExternalShellAnalyzer() {
			return externalShellAnalyzer_.Prepare2(view_);
		}

		public ExternalShellCalculator GetExternalShellAnalyzer() {
			return externalShellAnalyzer_;
		}

		/// <summary>
		/// Counts visible elements, doors and windows in the active view but mass forms across the
		/// whole document, then logs them with the view title.
		/// </summary>
		private void PrintModelInfo() {
			Document doc = app_.ActiveUIDocument.Document;
			View activeView = doc.ActiveView;

			int visiblesCount;
			using (FilteredElementCollector collectorAll = new FilteredElementCollector(doc, activeView.Id)) {
				visiblesCount = collectorAll.WhereElementIsNotElementType().ToElements().Count;
			}
			int massesCount;
			using (FilteredElementCollector collectorMassPart = new FilteredElementCollector(doc)) {
				massesCount = collectorMassPart.WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_MassFormWithVoid).ToElements().Count;
			}
			int doorsCount;
			using (FilteredElementCollector collectorDoors = new FilteredElementCollector(doc, activeView.Id)) {
				doorsCount = collectorDoors.WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).ToElements().Count;
			}
			int windowsCount;
			using (FilteredElementCollector collectorWindows = new FilteredElementCollector(doc, activeView.Id)) {
				windowsCount = collectorWindows.WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Windows).ToElements().Count;
			}

			Logger.Instance.Print(StringConstants.LOG_MESSAGES_CREATION_INITIATE);
			Logger.Instance.Print(string.Format("{1}: {0}", activeView.Title, StringConstants.LOG_MESSAGES_INITIAL_VIEW_TITLE));
			Logger.Instance.Print(string.Format("{1}: {0}", visiblesCount, StringConstants.LOG_MESSAGES_VISIBLE_ELEMENTS_COUNT));
			Logger.Instance.Print(string.Format("{1}: {0}", massesCount, StringConstants.LOG_MESSAGES_FORMS_COUNT));
			Logger.Instance.Print(string.Format("{1}: {0}", doorsCount, StringConstants.LOG_MESSAGES_DOORS_COUNT));
			Logger.Instance.Print(string.Format("{1}: {0}", windowsCount, StringConstants.LOG_MESSAGES_WINDOWS_COUNT));

		}

		private void PrintModelParameters(MassesModelParameters creationOptions) {
			Logger.Instance.Print(string.Format("{1}: {0}", creationOptions.RayTraceGridStep, StringConstants.LOG_MESSAGES_GRID_STEP));
			Logger.Instance.Print(string.Format("{1}: {0}", creationOptions.RayTracePrecision, StringConstants.LOG_MESSAGES_GRID_PRECISION));
		}

		private void Activate(MassesAnalyticalModel model) {
			if (model != null) {
				TimeAnalyzer.Print();
				Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_ACTIVATION);
				model.Activate(app_);
			}
		}

		private void Create(ref MassesAnalyticalModel model) {
			MassesModelParameters createOptions = new MassesModelParameters();
			InitModelParameters(createOptions);

			Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_CREATION);
			// Only CreateModel runs inside this transaction; hiding objects and creating
			// analytical objects happen after Commit.
			Transaction trans = new Transaction(doc_, string.Format("{0} - {1}", StringConstants.APPLICATION_NAME, StringConstants.TRANSACTIONS_VIEW_CREATION_NAME));
			trans.Start();
			model = MassesAnalyticalModel.CreateModel(doc_, createOptions);
			trans.Commit();

			if (model != null) {
				Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_CREATION_SUCCESS);
				Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_ELEMENTS_CREATION_START);
				model.HideObjectsFromAnotherViews();

				bool res = model.CreateAnalyticalObjects();

				// TimeAnalyzer is stopped in each of the three outcomes before the result is
				// logged.
				if (!res) {
					TimeAnalyzer.Stop();
					Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_CREATION_FAILED);
					MessageBoxUtils.ShowMessageBox(StringConstants.MESSAGES_ERROE_DURING_ANALYTICAL_OBJECTS_CREATION);
					return;
				}

				TimeAnalyzer.Stop();
				Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_ELEMENTS_CREATION_COMPLETE);
			} else {
				TimeAnalyzer.Stop();
				Logger.Instance.Print(StringConstants.LOG_MESSAGES_VIEW_CREATION_FAILED);
			}
		}

		private void Update(ref MassesAnalyticalModel model) {
			// Loads the view named by ViewToUpdateId; if no element has that id, model stays null.
			Element elem = doc_.GetElement(new ElementId(ModelCreationSettings.Instance.ViewToUpdateId));
			if (elem != null) {
				model = new MassesAnalyticalModel((View3D)elem);
				if (model.IsValid()) {
					if (externalShellAnalyzer_ != null) {
						// Unlike Create, the shell map is assigned whenever the analyzer exists,
						// even if its shell is null.
						model.GetParameters().ExternalShellObjectsMap = externalShellAnalyzer_.GetExternalShell();
					}

					model.HideObjectsFromAnotherViews();
					if (!model.CreateAnalyticalObjects()) {
						MessageBoxUtils.ShowMessageBox(StringConstants.MESSAGES_ERROE_DURING_ANALYTICAL_OBJECTS_CREATION);
						return;
					}
				}
			}
			// Resets the id to -1 after an update so the next Build creates a model instead of
			// updating one.
			ModelCreationSettings.Instance.ViewToUpdateId = ElementId.InvalidElementId.IntegerValue;
		}

		/// <summary>
		/// Standard dispose pattern; afterwards the builder is recreated rather than reused.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
