using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace Alviria.Revit.Analysis
{
    /// <summary>
    /// How a masses model is made. All but ExternalShellObjectsMap are kept with the model's view.
    /// </summary>
    public class MassesModelParameters
    {
        public bool HideObjects { get; set; }
        public double RayTraceGridStep { get; set; }
        public int RayTracePrecision { get; set; }
        public ElementId ParentViewId { get; set; } = ElementId.InvalidElementId;
        public string Name { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public int CreationPhaseId { get; set; } = -1;
        public int DemolitionPhaseId { get; set; } = -1;

        /// <summary>
        /// The shell's elements, each with the references the rays hit on it.
        /// </summary>
        public Dictionary<ElementId, HashSet<Reference>> ExternalShellObjectsMap { get; set; } = new Dictionary<ElementId, HashSet<Reference>>();
    }

    /// <summary>
    /// A model of the building's shell: a 3D view made from the parent view, holding a copy of each
    /// shell element's solids. A property object in the view keeps the model's parameters.
    /// </summary>
    public class MassesAnalyticalModel : AnalyticalModel
    {
        private MassesModelParameters m_Parameters;
        private AnalyticalPropertyObject m_Properties;

        /// <summary>
        /// Reads the model back from its view; not valid when no model made the view.
        /// </summary>
        public MassesAnalyticalModel(View3D view) : base(view) {
            var shape = AnalyticalObject.Collect(view.Document).FirstOrDefault(s => AnalyticalObject.GetViewId(s) == view.Id
                && AnalyticalObject.GetParameter(s, StringConstants.SolarisObjectTypeParameterName) == AnalyticalObjectTypeString.GetString(AnalyticalObjectType.Property));
            if (shape != null) {
                m_Properties = new AnalyticalPropertyObject(shape, this);
                m_Parameters = new MassesModelParameters();
                foreach (var property in StoredProperties) {
                    string text = AnalyticalObject.GetParameter(shape, property.Name);
                    property.SetValue(m_Parameters, property.PropertyType == typeof(ElementId)
                        ? new ElementId(int.Parse(text)) : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }

        private static IEnumerable<System.Reflection.PropertyInfo> StoredProperties =>
            typeof(MassesModelParameters).GetProperties().Where(p => p.Name != nameof(MassesModelParameters.ExternalShellObjectsMap));

        public bool IsValid() {
            return m_Parameters != null;
        }

        public MassesModelParameters GetParameters() {
            return m_Parameters;
        }

        public static string CreateViewName(View parentView, int n) {
            return string.Format("{0} - {1} {2}", parentView.Name, StringConstants.MassesViewName, n);
        }

        /// <summary>
        /// Makes the model's view from the parent 3D view, inside the caller's transaction, and keeps
        /// the parameters with it. A taken name gets the next free number. Null when the parent view
        /// is gone or is not a 3D view.
        /// </summary>
        public static MassesAnalyticalModel CreateModel(Document doc, MassesModelParameters parameters) {
            var parentView = doc.GetElement(parameters.ParentViewId) as View3D;
            if (parentView == null)
                return null;

            var names = new FilteredElementCollector(doc).OfClass(typeof(View)).ToElements().Select(v => v.Name).ToList();
            string name = parameters.Name;
            for (int n = 2; names.Contains(name); ++n)
                name = CreateViewName(parentView, n);
            parameters.Name = name;

            var view = (View3D)doc.GetElement(parentView.Duplicate(ViewDuplicateOption.Duplicate));
            view.Name = name;

            var model = new MassesAnalyticalModel(view);
            model.m_Parameters = parameters;
            model.m_Properties = new AnalyticalPropertyObject(model);
            foreach (var property in StoredProperties) {
                object value = property.GetValue(parameters);
                model.m_Properties.SetParameter(property.Name, Convert.ToString(value is ElementId id ? id.IntegerValue : value, CultureInfo.InvariantCulture));
            }
            return model;
        }

        /// <summary>
        /// Hides in this model's view the analytical objects of the other analytical views.
        /// </summary>
        public void HideObjectsFromAnotherViews() {
            var others = AnalyticalObject.Collect(Document).Where(s => AnalyticalObject.GetViewId(s) != m_View.Id && !s.IsHidden(m_View)).Select(s => s.Id).ToList();
            if (others.Count == 0)
                return;
            var transaction = new Transaction(Document, StringConstants.HideObjectsTransactionName);
            transaction.Start();
            m_View.HideElements(others);
            transaction.Commit();
        }

        /// <summary>
        /// Replaces the view's analytical objects by one for each element of the shell map that still
        /// exists: a copy of its solids in the model's phases, hidden in the parent view. Elements
        /// without solids are skipped and named in GetErrors. False when an object could not be made.
        /// </summary>
        public bool CreateAnalyticalObjects() {
            m_Errors.Clear();
            bool result = true;
            var transaction = new Transaction(Document, StringConstants.CreateObjectsTransactionName);
            transaction.Start();

            foreach (var shape in AnalyticalObject.Collect(Document)) {
                if (AnalyticalObject.GetViewId(shape) == m_View.Id && shape.Id != m_Properties.DirectShape.Id)
                    Document.Delete(shape.Id);
            }

            var parentView = Document.GetElement(m_Parameters.ParentViewId) as View;
            foreach (var elementId in m_Parameters.ExternalShellObjectsMap.Keys) {
                var element = Document.GetElement(elementId);
                if (element == null)
                    continue;
                var solids = AnalyticalObject.GetSolids(element);
                if (solids.Count == 0) {
                    m_Errors.Add(string.Format("{0}: {1}", StringConstants.NoSolidGeometryError, elementId.IntegerValue));
                    continue;
                }
                try {
                    var shape = new AnalyticalObject(this, AnalyticalObjectType.Mass, solids).DirectShape;
                    if (m_Parameters.CreationPhaseId != -1)
                        shape.CreatedPhaseId = new ElementId(m_Parameters.CreationPhaseId);
                    if (m_Parameters.DemolitionPhaseId != -1)
                        shape.DemolishedPhaseId = new ElementId(m_Parameters.DemolitionPhaseId);
                    if (parentView != null)
                        parentView.HideElements(new List<ElementId> { shape.Id });
                } catch (Autodesk.Revit.Exceptions.ArgumentException ex) {
                    m_Errors.Add(string.Format("{0}: {1}: {2}", StringConstants.ObjectCreationError, elementId.IntegerValue, ex.Message));
                    result = false;
                }
            }

            transaction.Commit();
            return result;
        }
    }
}
