/*
 * Starts the add-in inside Revit. OnStartup rejects unsupported Revit versions, records the
 * assembly location, creates one RequestHandler with its ExternalEvent, localizes strings, loads
 * cfg.json and builds a ribbon panel with create, update and clear buttons. The static fields are
 * set here and read later through the static properties, for example by CreateCommand for the
 * config path. MakeRequest hands work from commands and worker threads to Revit's API context by
 * storing a request id in the handler and raising the event.
 */
using System.Reflection;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using ObvaTix.Revit;
using ObvaTix.Revit.Masses;
using ObvaTix.Revit.Masses.Commands;
using Alviria.Revit.Analysis;
using Alviria.Revit.Utils;

namespace BIM.Revit.Masses {
	internal class MassesApp : IExternalApplication {

		private RibbonPanel ribbonPanel_;

		private static UIControlledApplication _application;
		private static string _assemblyPath;
		private static string _assemblyDirectory;
		private static string _name;
		private static RequestHandler _externalEventsHandler;
		private static ExternalEvent _externalEvent;

        public virtual Result OnStartup(UIControlledApplication application) {
			// VersionNumber holds the major release as text, so "2024" parses to 2024 and passes;
			// anything outside 2023–2025 fails startup before any state or ribbon is created.
			int revitMajorVersion = int.Parse(application.ControlledApplication.VersionNumber);
			if (revitMajorVersion < 2023 || revitMajorVersion > 2025) {
				MessageBoxUtils.ShowMessageBox("LC101 The plugin is not designed for the current version of Revit.");
				return Result.Failed;
			}

			_application = application;
			_assemblyPath = Assembly.GetExecutingAssembly().Location;
			_assemblyDirectory = Path.GetDirectoryName(_assemblyPath);
			_name = MethodBase.GetCurrentMethod().DeclaringType.Name;
			// The handler and its event are created together and kept in static fields so
			// MakeRequest can reach them from any command or thread.
			_externalEventsHandler = new RequestHandler();
			_externalEvent = ExternalEvent.Create(_externalEventsHandler);

			// The Localize calls run only when Localizer.Init reports success.
			if (Localizer.Init()) {
				StringConstants.Localize();
				StringConstantsLocalizer.Localize(_assemblyDirectory);
			}

			Configuration.Init(Path.Combine(_assemblyDirectory, "cfg.json"));
			string version = " 1.00.40902";
			// The version text is appended to the group title; a null panel fails startup, since
			// SetupButtons needs it.
			ribbonPanel_ = RibbonUtils.BuildRibbonPanel(application, StringConstants.RIBBON_TAB_TITLE, StringConstants.RIBBON_GROUP_TITLE + version);
			if (ribbonPanel_ == null) {
				return Result.Failed;
			}

			SetupButtons();	

			return Result.Succeeded;
		}
		public virtual Result OnShutdown(UIControlledApplication application) {
			return Result.Succeeded;
		}

		public virtual void OnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e) { }
		public virtual void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e) { }

		private void SetupButtons() {
			// Each button gets an availability class name next to its command class name; the
			// update and clear buttons take their text and icons from StringConstants directly.
			RibbonUtils.AddButton(ribbonPanel_, _name, _assemblyPath, CreateCommand.Code, CreateCommand.Title, CreateCommand.Tooltip, CreateCommand.SmallIconRelativePath, CreateCommand.LargeIconRelativePath, CreateCommand.FullClassName, CreateCommandAvail.FullClassName);

			RibbonUtils.AddButton(ribbonPanel_, _name, _assemblyPath, UpdateCommand.Code, StringConstants.RIBBON_BUTTON_UPDATE_TITLE, StringConstants.RIBBON_BUTTON_UPDATE_TOOLTIP, Path.Combine("Ico", "update-S.png"), Path.Combine("Ico", "update-L.png"), UpdateCommand.FullClassName, UpdateCommandAvail.FullClassName);

			RibbonUtils.AddButton(ribbonPanel_, _name, _assemblyPath, ClearCommand.Code, StringConstants.RIBBON_BUTTON_CLEAR_TITLE, StringConstants.RIBBON_BUTTON_CLEAR_TOOLTIP, Path.Combine("Ico", "clear-S.png"), Path.Combine("Ico", "clear-L.png"), ClearCommand.FullClassName, ClearCommandAvail.FullClassName);
		}

		/// <summary>
		/// Make runs before Raise so the id is already stored when Revit calls the handler; a
		/// second call before that replaces the pending id.
		/// </summary>
		public static void MakeRequest(ExternalRequestId request) {
			_externalEventsHandler.Request.Make(request);
			_externalEvent.Raise();
		}

		public static UIControlledApplication Application { get => _application; set => _application = value; }
		public static string AssemblyPath { get => _assemblyPath; set => _assemblyPath = value; }
		public static string AssemblyDirectory { get => _assemblyDirectory; set => _assemblyDirectory = value; }
		public static string Name { get => _name; set => _name = value; }

		public static RequestHandler ExternalEventsHandler { get => _externalEventsHandler; set => _externalEventsHandler = value; }
		public static ExternalEvent ExternalEvent { get => _externalEvent; set => _externalEvent = value; }
	}
}
