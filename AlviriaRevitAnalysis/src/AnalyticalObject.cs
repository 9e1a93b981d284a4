using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace Alviria.Revit.Analysis
{
    public enum AnalyticalObjectType { Undefined, Property, CropBox, Railing, Mass }

    public static class AnalyticalObjectTypeString
    {
        public static string GetString(AnalyticalObjectType type) {
            return type.ToString();
        }
    }

    /// <summary>
    /// An analytical object: a DirectShape in the owner's document. UpdateEntity records on the
    /// shape the analytical view it belongs to and its type, which is how the objects are found again.
    /// Shapes are made and changed inside the caller's transaction.
    /// </summary>
    public class AnalyticalObject
    {
        protected AnalyticalModel m_Owner;
        protected DirectShape m_DirectShape;
        protected AnalyticalObjectType m_AnalyticalType;

        protected AnalyticalObject(DirectShape directShape, AnalyticalModel owner, AnalyticalObjectType type) {
            m_DirectShape = directShape;
            m_Owner = owner;
            m_AnalyticalType = type;
        }

        /// <summary>
        /// Makes a new shape of the given geometry and records it.
        /// </summary>
        public AnalyticalObject(AnalyticalModel owner, AnalyticalObjectType type, IList<GeometryObject> geometry) {
            m_Owner = owner;
            m_AnalyticalType = type;
            m_DirectShape = DirectShape.CreateElement(owner.Document, new ElementId(BuiltInCategory.OST_GenericModel));
            m_DirectShape.SetShape(geometry);
            UpdateEntity();
        }

        public DirectShape DirectShape => m_DirectShape;

        public virtual void UpdateEntity() {
            SetParameter(StringConstants.AnalyticalViewParameterName, m_Owner.View.Id.IntegerValue.ToString());
            SetParameter(StringConstants.SolarisObjectTypeParameterName, AnalyticalObjectTypeString.GetString(m_AnalyticalType));
        }

        public void SetParameter(string name, string value) {
            m_DirectShape.LookupParameter(name).Set(value);
        }

        public static string GetParameter(Element element, string name) {
            return element.LookupParameter(name)?.AsString();
        }

        /// <summary>
        /// The document's analytical objects: the shapes that name an analytical view.
        /// </summary>
        public static List<DirectShape> Collect(Document document) {
            return new FilteredElementCollector(document).OfClass(typeof(DirectShape)).Cast<DirectShape>()
                .Where(shape => !string.IsNullOrEmpty(GetParameter(shape, StringConstants.AnalyticalViewParameterName))).ToList();
        }

        public static ElementId GetViewId(Element shape) {
            return new ElementId(int.Parse(GetParameter(shape, StringConstants.AnalyticalViewParameterName)));
        }

        /// <summary>
        /// Deletes every analytical object whose analytical view no longer exists and returns how many.
        /// </summary>
        public static int DeleteObjectsOfDeletedViews(Document document) {
            int count = 0;
            foreach (var shape in Collect(document)) {
                if (!(document.GetElement(GetViewId(shape)) is View)) {
                    document.Delete(shape.Id);
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// The element's solids, those of family instances included.
        /// </summary>
        public static List<GeometryObject> GetSolids(Element element) {
            var geometry = element.get_Geometry(new Options());
            if (geometry == null)
                return new List<GeometryObject>();
            return geometry.SelectMany(g => g is GeometryInstance instance ? instance.GetInstanceGeometry() : (IEnumerable<GeometryObject>)new[] { g })
                .Where(g => g is Solid).ToList();
        }
    }

    public class AnalyticalRailing : AnalyticalObject
    {
        /// <summary>
        /// The railing's sketch curve raised to its height.
        /// </summary>
        public AnalyticalRailing(Curve sketchCurve, double height, AnalyticalModel owner)
            : base(owner, AnalyticalObjectType.Railing, new List<GeometryObject> { sketchCurve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, height))) }) {
        }

        public AnalyticalRailing(DirectShape directShape, AnalyticalModel owner) : base(directShape, owner, AnalyticalObjectType.Railing) {
        }

        public AnalyticalRailing(Railing railing, AnalyticalModel owner) : base(owner, AnalyticalObjectType.Railing, GetSolids(railing)) {
        }
    }

    /// <summary>
    /// A shape without geometry that carries a model's properties as its parameters.
    /// </summary>
    public class AnalyticalPropertyObject : AnalyticalObject
    {
        public AnalyticalPropertyObject(AnalyticalModel owner) : base(owner, AnalyticalObjectType.Property, new List<GeometryObject>()) {
        }

        public AnalyticalPropertyObject(DirectShape directShape, AnalyticalModel owner) : base(directShape, owner, AnalyticalObjectType.Property) {
        }
    }

    /// <summary>
    /// A box round the elements of the owner's view, grown on each side by the width (X), depth (Y)
    /// and height (Z) offsets.
    /// </summary>
    public class AnalyticalCropBoxObject : AnalyticalObject
    {
        public AnalyticalCropBoxObject(AnalyticalModel owner) : this(owner, 0, 0, 0) {
        }

        public AnalyticalCropBoxObject(AnalyticalModel owner, double widthOffset, double depthOffset, double heightOffset)
            : base(owner, AnalyticalObjectType.CropBox, CreateBox(owner, widthOffset, depthOffset, heightOffset)) {
        }

        public AnalyticalCropBoxObject(DirectShape directShape, AnalyticalModel owner) : base(directShape, owner, AnalyticalObjectType.CropBox) {
        }

        private static List<GeometryObject> CreateBox(AnalyticalModel owner, double widthOffset, double depthOffset, double heightOffset) {
            var boxes = new FilteredElementCollector(owner.Document, owner.View.Id).WhereElementIsNotElementType().ToElements()
                .Select(e => e.get_BoundingBox(owner.View)).Where(b => b != null).ToList();
            var min = new XYZ(boxes.Min(b => b.Min.X) - widthOffset, boxes.Min(b => b.Min.Y) - depthOffset, boxes.Min(b => b.Min.Z) - heightOffset);
            var max = new XYZ(boxes.Max(b => b.Max.X) + widthOffset, boxes.Max(b => b.Max.Y) + depthOffset, boxes.Max(b => b.Max.Z) + heightOffset);
            var corners = new[] { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList());
            return new List<GeometryObject> { GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, max.Z - min.Z) };
        }
    }
}
