/*
 * Decides whether a command may run under the free edition. It counts the non-type elements the
 * collector finds for the active view and the mass-form family instances in the whole document. It
 * returns true when neither count is above 1000. Otherwise it shows both counts and the limit in a
 * message box and returns false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObvaTix.Revit.Masses {
    /// <summary>
    /// The free edition's limit on the mass forms of the document and the elements visible in the
    /// active view, counted as MassesModelBuilder.PrintModelInfo counts them.
    /// </summary>
    internal class Module1 {
        private const int FreeVersionLimit = 1000;

        public static bool FreeVersionValidation(ExternalCommandData commandData) {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            int visiblesCount;
            using (FilteredElementCollector collectorAll = new FilteredElementCollector(doc, doc.ActiveView.Id)) {
                visiblesCount = collectorAll.WhereElementIsNotElementType().ToElements().Count;
            }
            int massesCount;
            using (FilteredElementCollector collectorMassPart = new FilteredElementCollector(doc)) {
                massesCount = collectorMassPart.WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_MassFormWithVoid).ToElements().Count;
            }

            // The limit is inclusive: 1000 forms and 1000 visible elements still pass, while 1001
            // of either fails.
            if (massesCount <= FreeVersionLimit && visiblesCount <= FreeVersionLimit) {
                return true;
            }
            MessageBoxUtils.ShowMessageBox(string.Format("{0}\r\n\r\n{1}: {2}\r\n{3}: {4}\r\n{5}: {6}",
                StringConstants.FREE_VALIDATION_FAILED_MESSAGE,
                StringConstants.FREE_VALIDATION_FAILED_FORMS, massesCount,
                StringConstants.FREE_VALIDATION_FAILED_ELEMENTS, visiblesCount,
                StringConstants.FREE_VALIDATION_FAILED_LIMIT, FreeVersionLimit));
            return false;
        }
    }
}
