// Stand-in for the Revit API (RevitAPI.dll): documents, elements, views, transactions, collectors
// and units. Revit itself cannot run here; a document is read from the stand-in's plain-text model
// format (see Load) and lives in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public int IntegerValue { get; }
        public bool Equals(ElementId other) => !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000,
        OST_Floors,
        OST_Roofs,
        OST_Doors,
        OST_Windows,
        OST_GenericModel,
        OST_Mass,
        OST_MassFormWithVoid,
        OST_StairsRailing,
        OST_Views,
        OST_Phases,
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> s_Categories = new Dictionary<BuiltInCategory, Category>();
        private Category(BuiltInCategory category) { Id = new ElementId(category); Name = category.ToString().Substring(4); }
        public ElementId Id { get; }
        public string Name { get; }

        internal static Category Of(BuiltInCategory category)
        {
            lock (s_Categories)
            {
                if (!s_Categories.TryGetValue(category, out var result))
                    s_Categories.Add(category, result = new Category(category));
                return result;
            }
        }
    }

    public class CategorySet { }
    public class ElementSet { }

    /// <summary>A text parameter. Every element answers for any name, as if the project bound it to all categories.</summary>
    public class Parameter
    {
        private readonly Element m_Element;
        internal Parameter(Element element, string name) { m_Element = element; Definition = name; }
        /// <summary>
        /// Definition is a plain string name here; in Revit it is an object whose Name property
        /// holds the name.
        /// </summary>
        public string Definition { get; }
        public string AsString() => m_Element.ParameterValues.TryGetValue(Definition, out var value) ? value : null;

        public bool Set(string value)
        {
            m_Element.Document.CheckModifiable();
            m_Element.ParameterValues[Definition] = value;
            // This stub always reports success; Revit's Set can refuse a value, for example on a
            // read-only parameter.
            return true;
        }
    }

    public class Element
    {
        internal readonly Dictionary<string, string> ParameterValues = new Dictionary<string, string>();
        private ElementId m_CreatedPhaseId = ElementId.InvalidElementId;
        private ElementId m_DemolishedPhaseId = ElementId.InvalidElementId;
        private string m_Name;
        internal List<GeometryObject> Geometry;

        internal Element(Document document, BuiltInCategory category, string name = "")
        {
            Document = document;
            Category = Category.Of(category);
            m_Name = name;
            Id = document.Add(this);
        }

        public ElementId Id { get; }
        public Document Document { get; }
        public Category Category { get; }

        public virtual string Name
        {
            get => m_Name;
            set { Document.CheckModifiable(); m_Name = value; }
        }

        public ElementId CreatedPhaseId
        {
            get => m_CreatedPhaseId;
            set { Document.CheckModifiable(); m_CreatedPhaseId = value; }
        }

        public ElementId DemolishedPhaseId
        {
            get => m_DemolishedPhaseId;
            set { Document.CheckModifiable(); m_DemolishedPhaseId = value; }
        }

        /// <summary>Views and phases are no model elements: they are not seen in views and cannot be hidden.</summary>
        internal virtual bool IsModelElement => true;

        /// <summary>
        /// The options argument is ignored and the stored geometry is returned as it is; in Revit
        /// the options choose, for example, the detail level and view of the geometry.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => Geometry == null ? null : new GeometryElement(Geometry);

        /// <summary>
        /// The view argument is ignored; in Revit a view gives a box specific to that view, and
        /// null asks for the model box.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => Geometry == null ? null : BoundingBoxXYZ.Around(Geometry.SelectMany(g => g.Points));

        public bool CanBeHidden(View view) => IsModelElement;

        public bool IsHidden(View view) => view.HiddenIds.Contains(Id);

        /// <summary>
        /// This stub always returns a Parameter, even for a name the element lacks; Revit returns
        /// null when the element has no parameter of that name.
        /// </summary>
        public Parameter LookupParameter(string name) => new Parameter(this, name);
    }

    public class Phase : Element
    {
        internal Phase(Document document, string name) : base(document, BuiltInCategory.OST_Phases, name) { }
        internal override bool IsModelElement => false;
    }

    public class PhaseArray : IEnumerable<Phase>
    {
        private readonly Document m_Document;
        internal PhaseArray(Document document) { m_Document = document; }
        public IEnumerator<Phase> GetEnumerator() => m_Document.Elements.OfType<Phase>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }

    public class View : Element
    {
        internal readonly HashSet<ElementId> HiddenIds = new HashSet<ElementId>();

        internal View(Document document, string name) : base(document, BuiltInCategory.OST_Views, name) { }
        internal override bool IsModelElement => false;

        /// <summary>View names are unique in a document; a taken name is refused, as Revit refuses it.</summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document.Elements.OfType<View>().Any(v => v != this && v.Name == value))
                    throw new Exceptions.ArgumentException("The name is already in use: " + value);
                base.Name = value;
            }
        }

        public string Title => Name;

        public void HideElements(ICollection<ElementId> elementIds)
        {
            Document.CheckModifiable();
            foreach (var id in elementIds)
            {
                var element = Document.GetElement(id);
                if (element == null || !element.CanBeHidden(this))
                    throw new Exceptions.ArgumentException("The element cannot be hidden: " + id);
                HiddenIds.Add(id);
            }
        }

        public void UnhideElements(ICollection<ElementId> elementIds)
        {
            Document.CheckModifiable();
            foreach (var id in elementIds)
                HiddenIds.Remove(id);
        }

        /// <summary>Copies the view with the elements hidden in it, under the next free name "name Copy n".</summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            // The duplicate option is ignored and a plain copy is always made; in Revit,
            // AsDependent makes a dependent view and WithDetailing also copies the view's
            // detailing.
            Document.CheckModifiable();
            var copy = this is View3D ? new View3D(Document, "") : (View)new ViewPlan(Document, "");
            int n = 1;
            while (Document.Elements.OfType<View>().Any(v => v.Name == string.Format("{0} Copy {1}", Name, n)))
                ++n;
            copy.Name = string.Format("{0} Copy {1}", Name, n);
            copy.HiddenIds.UnionWith(HiddenIds);
            return copy.Id;
        }
    }

    public class View3D : View
    {
        internal View3D(Document document, string name) : base(document, name) { }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(Document document, string name) : base(document, name) { }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, BuiltInCategory category) : base(document, category) { }
    }

    public class DirectShape : Element
    {
        private DirectShape(Document document, BuiltInCategory category) : base(document, category) { Geometry = new List<GeometryObject>(); }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            document.CheckModifiable();
            // Any category is accepted here; Revit refuses categories that a direct shape cannot
            // have.
            return new DirectShape(document, (BuiltInCategory)categoryId.IntegerValue);
        }

        public void SetShape(IList<GeometryObject> shape)
        {
            Document.CheckModifiable();
            Geometry = shape.ToList();
        }
    }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    /// <summary>One transaction may be open on a document at a time, and changes need it.</summary>
    public class Transaction
    {
        private readonly Document m_Document;
        private TransactionStatus m_Status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name) { m_Document = document; Name = name; }
        public string Name { get; }

        public TransactionStatus Start()
        {
            if (m_Document.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction is already open: " + m_Document.OpenTransaction.Name);
            m_Document.OpenTransaction = this;
            return m_Status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (m_Status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            m_Document.OpenTransaction = null;
            return m_Status = TransactionStatus.Committed;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> m_Elements;

        public FilteredElementCollector(Document document) { m_Elements = document.Elements.ToList(); }

        /// <summary>The model elements visible in the view: those not hidden in it.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            if (view == null)
                throw new Exceptions.ArgumentException("The id is no view: " + viewId);
            // Here visible means only not hidden in this view; a Revit view collector also leaves
            // out what the view does not show for other reasons, such as hidden categories, its
            // phase filter or its crop.
            m_Elements = document.Elements.Where(e => e.IsModelElement && !e.IsHidden(view)).ToList();
        }

        public FilteredElementCollector WhereElementIsNotElementType() => this;

        public FilteredElementCollector OfClass(Type type)
        {
            m_Elements = m_Elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            m_Elements = m_Elements.Where(e => e.Category.Id.IntegerValue == (int)category);
            return this;
        }

        public IList<Element> ToElements() => m_Elements.ToList();
        public ICollection<ElementId> ToElementIds() => m_Elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => m_Elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class Document
    {
        private readonly SortedDictionary<int, Element> m_Elements = new SortedDictionary<int, Element>();
        private int m_NextId = 100;
        private View m_ActiveView;
        internal Transaction OpenTransaction;

        internal Document(string pathName) { PathName = pathName; }

        public string PathName { get; }
        public string Title => Path.GetFileNameWithoutExtension(PathName);
        public PhaseArray Phases => new PhaseArray(this);
        public bool IsModifiable => OpenTransaction != null;
        internal IEnumerable<Element> Elements => m_Elements.Values.ToList();

        public View ActiveView
        {
            get => m_ActiveView;
            internal set => m_ActiveView = value;
        }

        /// <summary>
        /// This stub always reports lengths in millimetres; Revit gives the units set in the
        /// project.
        /// </summary>
        public Units GetUnits() => new Units(UnitTypeId.Millimeters);

        public Element GetElement(ElementId id)
        {
            if (id == null)
                return null;
            m_Elements.TryGetValue(id.IntegerValue, out var element);
            return element;
        }

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            CheckModifiable();
            // Only this one element is removed; Revit also deletes the elements that depend on it
            // and returns all the deleted ids.
            if (!m_Elements.Remove(elementId.IntegerValue))
                throw new Exceptions.ArgumentException("The element does not exist: " + elementId);
            return new List<ElementId> { elementId };
        }

        internal ElementId Add(Element element)
        {
            m_Elements.Add(m_NextId, element);
            return new ElementId(m_NextId++);
        }

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("The document is being modified outside an open transaction.");
        }

        /// <summary>
        /// Reads the stand-in's model format, one item a line, lengths in millimetres, '#' starts a
        /// comment: "phase NAME", "view3d NAME" (the first is the active view), "view NAME" (a plan),
        /// and "CATEGORY [x1 y1 z1 x2 y2 z2]": an element of that built-in category, a box between the
        /// two corners, or no geometry without them. Doors, windows and masses are family instances,
        /// railings are railings.
        /// </summary>
        internal static Document Load(string path)
        {
            var document = new Document(Path.GetFullPath(path));
            document.OpenTransaction = new Transaction(document, "Load");
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                var words = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var rest = words.Length > 1 ? words[1].Trim() : "";
                if (words[0] == "phase")
                    new Phase(document, rest);
                else if (words[0] == "view3d")
                {
                    var view = new View3D(document, rest);
                    if (document.m_ActiveView == null)
                        document.m_ActiveView = view;
                }
                else if (words[0] == "view")
                    new ViewPlan(document, rest);
                else
                    AddElement(document, (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), words[0]), rest);
            }
            document.OpenTransaction = null;
            return document;
        }

        private static void AddElement(Document document, BuiltInCategory category, string corners)
        {
            Element element;
            if (category == BuiltInCategory.OST_Doors || category == BuiltInCategory.OST_Windows || category == BuiltInCategory.OST_Mass || category == BuiltInCategory.OST_MassFormWithVoid)
                element = new FamilyInstance(document, category);
            else if (category == BuiltInCategory.OST_StairsRailing)
                element = new Architecture.Railing(document);
            else
                element = new Element(document, category);
            if (corners.Length == 0)
                return;
            var c = corners.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => UnitUtils.ConvertToInternalUnits(double.Parse(s, CultureInfo.InvariantCulture), UnitTypeId.Millimeters)).ToArray();
            XYZ min = new XYZ(c[0], c[1], c[2]), max = new XYZ(c[3], c[4], c[5]);
            var corner = new[] { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corner[i], corner[(i + 1) % 4])).ToList());
            GeometryObject solid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, max.Z - min.Z);
            element.Geometry = new List<GeometryObject> { element is FamilyInstance ? new GeometryInstance(new[] { solid }) : solid };
        }
    }

    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public bool Equals(ForgeTypeId other) => other != null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("autodesk.unit.unit:feetFractionalInches");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters");
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId m_Unit;
        internal FormatOptions(ForgeTypeId unit) { m_Unit = unit; }
        public ForgeTypeId GetUnitTypeId() => m_Unit;
    }

    /// <summary>The document's units: lengths are shown in one unit.</summary>
    public class Units
    {
        private readonly ForgeTypeId m_LengthUnit;
        internal Units(ForgeTypeId lengthUnit) { m_LengthUnit = lengthUnit; }

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            // Any spec other than length throws here; Revit returns format options for every spec
            // it knows.
            if (!specTypeId.Equals(SpecTypeId.Length))
                throw new Exceptions.ArgumentException("Only lengths are known to the stand-in.");
            return new FormatOptions(m_LengthUnit);
        }
    }

    /// <summary>Lengths inside the document are in feet, as in Revit.</summary>
    public static class UnitUtils
    {
        private static double UnitsPerFoot(ForgeTypeId unit)
        {
            if (unit.Equals(UnitTypeId.Feet)) return 1.0;
            if (unit.Equals(UnitTypeId.Meters)) return 0.3048;
            if (unit.Equals(UnitTypeId.Millimeters)) return 304.8;
            // Only feet, metres and millimetres are known here; Revit converts between many more
            // units.
            throw new Exceptions.ArgumentException("Unknown unit: " + unit.TypeId);
        }

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitsPerFoot(unitTypeId);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitsPerFoot(unitTypeId);
    }

    public static class LabelUtils
    {
        public static string GetLabelForUnit(ForgeTypeId unitTypeId)
        {
            if (unitTypeId.Equals(UnitTypeId.Feet)) return "Feet";
            if (unitTypeId.Equals(UnitTypeId.Meters)) return "Meters";
            if (unitTypeId.Equals(UnitTypeId.Millimeters)) return "Millimeters";
            throw new Exceptions.ArgumentException("Unknown unit: " + unitTypeId.TypeId);
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Railing : Element
    {
        internal Railing(Document document) : base(document, BuiltInCategory.OST_StairsRailing) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : System.EventArgs { }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RegenerationAttribute : System.Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
