using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Alviria.Revit.Analysis
{
    /// <summary>
    /// An analytical model: a 3D view of its own that holds the model's analytical objects.
    /// </summary>
    public abstract class AnalyticalModel
    {
        protected View3D m_View;
        protected List<string> m_Errors = new List<string>();

        protected AnalyticalModel(View3D view) {
            m_View = view;
        }

        public View3D View => m_View;
        public Document Document => m_View.Document;

        /// <summary>
        /// What went wrong while the last objects were made; empty when nothing did.
        /// </summary>
        public List<string> GetErrors() {
            return m_Errors;
        }

        public void Activate(UIApplication uiApplication) {
            uiApplication.ActiveUIDocument.ActiveView = m_View;
        }
    }

    public class FireAnalyticalModel : AnalyticalModel
    {
        public FireAnalyticalModel(View3D view) : base(view) { }
    }

    public class LightingAnalyticalModel : AnalyticalModel
    {
        public LightingAnalyticalModel(View3D view) : base(view) { }
    }

    public class AnalyticalModelElementReferenceGroup { }

    public class LightingAnalyticalModelWindow { }
}
