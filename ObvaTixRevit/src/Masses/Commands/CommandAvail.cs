using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Alviria.Revit.Analysis;

namespace ObvaTix.Revit.Masses.Commands {
	/// <summary>
	/// Create is available when a document is open and its active view is a 3D view.
	/// </summary>
	public class CreateCommandAvail : IExternalCommandAvailability {
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) {
			UIDocument uiDocument = applicationData.ActiveUIDocument;
			return uiDocument != null && uiDocument.Document.ActiveView is View3D;
		}

		public static string FullClassName { get => string.Format("{0}.{1}", typeof(CreateCommandAvail).Namespace, typeof(CreateCommandAvail).Name); }
	}

	/// <summary>
	/// Update is available when the active view is an analytical masses view.
	/// </summary>
	public class UpdateCommandAvail : IExternalCommandAvailability {
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) {
			UIDocument uiDocument = applicationData.ActiveUIDocument;
			View3D view = uiDocument != null ? uiDocument.Document.ActiveView as View3D : null;
			return view != null && new MassesAnalyticalModel(view).IsValid();
		}

		public static string FullClassName { get => string.Format("{0}.{1}", typeof(UpdateCommandAvail).Namespace, typeof(UpdateCommandAvail).Name); }
	}

	/// <summary>
	/// Clear is available when a document is open.
	/// </summary>
	public class ClearCommandAvail : IExternalCommandAvailability {
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) {
			return applicationData.ActiveUIDocument != null;
		}

		public static string FullClassName { get => string.Format("{0}.{1}", typeof(ClearCommandAvail).Namespace, typeof(ClearCommandAvail).Name); }
	}
}
