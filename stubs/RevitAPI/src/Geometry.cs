// Stand-in for the Revit API (RevitAPI.dll): the geometry that the add-in and its libraries call.
// Revit itself cannot run here; this does the same work on plain polygons: solids are prisms made of
// planar faces, and rays are intersected with those faces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ o) => new XYZ(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new XYZ(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double k) => new XYZ(X * k, Y * k, Z * k);
        public XYZ Negate() => Multiply(-1);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => Multiply(1.0 / GetLength());
        public double DistanceTo(XYZ o) => Subtract(o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;
        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator *(XYZ a, double k) => a.Multiply(k);
        public override string ToString() => string.Format("({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z);
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxUV
    {
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }

        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return null;
            return new BoundingBoxXYZ {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)) };
        }
    }

    public class Options { }

    public abstract class GeometryObject
    {
        internal abstract IEnumerable<XYZ> Points { get; }
        internal virtual IEnumerable<PlanarFace> AllFaces => Enumerable.Empty<PlanarFace>();
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_Objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { m_Objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => m_Objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A family instance's geometry, as Revit gives it: the symbol's objects one level down.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly List<GeometryObject> m_Objects;
        internal GeometryInstance(IEnumerable<GeometryObject> objects) { m_Objects = objects.ToList(); }
        public GeometryElement GetInstanceGeometry() => new GeometryElement(m_Objects);
        internal override IEnumerable<XYZ> Points => m_Objects.SelectMany(o => o.Points);
        internal override IEnumerable<PlanarFace> AllFaces => m_Objects.SelectMany(o => o.AllFaces);
    }

    public class Transform
    {
        private XYZ m_Origin = XYZ.Zero;
        public static Transform CreateTranslation(XYZ vector) => new Transform { m_Origin = vector };
        public XYZ OfPoint(XYZ point) => point + m_Origin;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract Curve CreateTransformed(Transform transform);
        public double Length => GetEndPoint(0).DistanceTo(GetEndPoint(1));
        internal override IEnumerable<XYZ> Points => new[] { GetEndPoint(0), GetEndPoint(1) };
    }

    public class Line : Curve
    {
        private readonly XYZ m_Start, m_End;
        private Line(XYZ start, XYZ end) { m_Start = start; m_End = end; }

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // Only lines of almost zero length are refused here; Revit refuses any line shorter
            // than its short-curve tolerance, which is far longer than this.
            if (start.DistanceTo(end) < 1e-9)
                throw new Exceptions.ArgumentsInconsistentException("The curve is too short.");
            return new Line(start, end);
        }

        public override XYZ GetEndPoint(int index) => index == 0 ? m_Start : m_End;
        public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(m_Start), transform.OfPoint(m_End));
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> m_Curves;
        private CurveLoop(List<Curve> curves) { m_Curves = curves; }

        /// <summary>The curves must join end to start, as Revit requires.</summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            for (int i = 1; i < curves.Count; ++i)
                if (!curves[i - 1].GetEndPoint(1).IsAlmostEqualTo(curves[i].GetEndPoint(0)))
                    throw new Exceptions.ArgumentException("The curves are not contiguous.");
            return new CurveLoop(curves.ToList());
        }

        public bool IsOpen() => m_Curves.Count == 0 || !m_Curves.Last().GetEndPoint(1).IsAlmostEqualTo(m_Curves[0].GetEndPoint(0));
        public IEnumerator<Curve> GetEnumerator() => m_Curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        public abstract BoundingBoxUV GetBoundingBox();
        public abstract XYZ Evaluate(UV params_);
    }

    /// <summary>A flat polygon. Its UV frame starts at the first vertex, U along the first side, in feet.</summary>
    public class PlanarFace : Face
    {
        private readonly List<XYZ> m_Vertices;
        private readonly List<UV> m_Polygon;

        internal PlanarFace(List<XYZ> vertices, XYZ normal)
        {
            m_Vertices = vertices;
            FaceNormal = normal;
            Origin = vertices[0];
            XVector = (vertices[1] - vertices[0]).Normalize();
            YVector = normal.CrossProduct(XVector);
            m_Polygon = vertices.Select(Project).ToList();
        }

        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }

        private UV Project(XYZ p) => new UV((p - Origin).DotProduct(XVector), (p - Origin).DotProduct(YVector));

        public override BoundingBoxUV GetBoundingBox() => new BoundingBoxUV {
            Min = new UV(m_Polygon.Min(p => p.U), m_Polygon.Min(p => p.V)),
            Max = new UV(m_Polygon.Max(p => p.U), m_Polygon.Max(p => p.V)) };

        public override XYZ Evaluate(UV params_) => Origin + XVector * params_.U + YVector * params_.V;

        internal override IEnumerable<XYZ> Points => m_Vertices;
        internal override IEnumerable<PlanarFace> AllFaces => new[] { this };

        /// <summary>The ray parameter t of the point origin + t * direction on this face, or null when the ray misses it.</summary>
        internal double? Intersect(XYZ origin, XYZ direction)
        {
            double denominator = FaceNormal.DotProduct(direction);
            if (Math.Abs(denominator) < 1e-12)
                return null;
            double t = FaceNormal.DotProduct(Origin - origin) / denominator;
            if (t <= 1e-9)
                return null;
            return Contains(Project(origin + direction * t)) ? t : (double?)null;
        }

        private bool Contains(UV p)
        {
            bool inside = false;
            for (int i = 0, j = m_Polygon.Count - 1; i < m_Polygon.Count; j = i++)
            {
                UV a = m_Polygon[i], b = m_Polygon[j];
                if ((a.V > p.V) != (b.V > p.V) && p.U < (b.U - a.U) * (p.V - a.V) / (b.V - a.V) + a.U)
                    inside = !inside;
            }
            return inside;
        }
    }

    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> m_Faces;
        internal FaceArray(IEnumerable<Face> faces) { m_Faces = faces.ToList(); }
        public int Size => m_Faces.Count;
        public IEnumerator<Face> GetEnumerator() => m_Faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        private readonly List<PlanarFace> m_Faces;
        internal Solid(List<PlanarFace> faces) { m_Faces = faces; }
        public FaceArray Faces => new FaceArray(m_Faces);
        internal override IEnumerable<XYZ> Points => m_Faces.SelectMany(f => f.Points);
        internal override IEnumerable<PlanarFace> AllFaces => m_Faces;
    }

    /// <summary>A straight edge of a face, parametrised from 0 to 1.</summary>
    public class Edge
    {
        private readonly Line m_Line;
        internal Edge(Line line) { m_Line = line; }
        public double ApproximateLength => m_Line.Length;
        public XYZ Evaluate(double param) => m_Line.GetEndPoint(0) + (m_Line.GetEndPoint(1) - m_Line.GetEndPoint(0)) * param;

        public UV EvaluateOnFace(double param, Face face)
        {
            var planar = (PlanarFace)face;
            var p = Evaluate(param) - planar.Origin;
            return new UV(p.DotProduct(planar.XVector), p.DotProduct(planar.YVector));
        }
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// Extrudes one closed loop of lines along the direction: a bottom, a top and a side face per
        /// line, each with its normal pointing out of the prism.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            // Exactly one closed loop is accepted here; Revit also takes further loops, which cut
            // holes in the profile.
            if (profileLoops.Count != 1 || profileLoops[0].IsOpen() || extrusionDist <= 1e-9)
                throw new Exceptions.ArgumentsInconsistentException("The profile must be one closed loop extruded by a positive distance.");
            var bottom = profileLoops[0].Select(c => c.GetEndPoint(0)).ToList();
            var newell = XYZ.Zero;
            for (int i = 0; i < bottom.Count; ++i)
                newell += bottom[i].CrossProduct(bottom[(i + 1) % bottom.Count]);
            var direction = extrusionDir.Normalize();
            double side = newell.DotProduct(direction);
            if (newell.GetLength() < 1e-9 || Math.Abs(side) < 1e-9)
                throw new Exceptions.ArgumentsInconsistentException("The profile encloses no area across the extrusion direction.");
            if (side < 0)
                bottom.Reverse();
            var offset = direction * extrusionDist;
            var top = bottom.Select(p => p + offset).ToList();
            var faces = new List<PlanarFace> {
                new PlanarFace(Enumerable.Reverse(bottom).ToList(), newell.Normalize().Multiply(side < 0 ? 1 : -1)),
                new PlanarFace(top, newell.Normalize().Multiply(side < 0 ? -1 : 1)) };
            for (int i = 0; i < bottom.Count; ++i)
            {
                XYZ a = bottom[i], b = bottom[(i + 1) % bottom.Count];
                faces.Add(new PlanarFace(new List<XYZ> { a, b, b + offset, a + offset }, (b - a).CrossProduct(direction).Normalize()));
            }
            return new Solid(faces);
        }
    }

    public enum FindReferenceTarget { Element, Face, Edge, Curve, Mesh, All }

    public class Reference
    {
        internal Reference(ElementId elementId, XYZ globalPoint) { ElementId = elementId; GlobalPoint = globalPoint; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    public class ReferenceWithContext
    {
        private readonly Reference m_Reference;
        internal ReferenceWithContext(Reference reference) { m_Reference = reference; }
        public Reference GetReference() => m_Reference;
    }

    /// <summary>Casts rays at the faces of the target elements, as they are in the document when the ray is cast.</summary>
    public class ReferenceIntersector
    {
        private readonly List<ElementId> m_Targets;
        private readonly Document m_Document;

        public ReferenceIntersector(ICollection<ElementId> elementIds, FindReferenceTarget targetType, View3D view3d)
        {
            // The target type is ignored and every face of each target is tested; in Revit it
            // decides what kind of geometry the rays find.
            m_Targets = elementIds.ToList();
            m_Document = view3d.Document;
        }

        public ReferenceWithContext FindNearest(XYZ origin, XYZ direction)
        {
            Reference nearest = null;
            double nearestT = double.MaxValue;
            foreach (var id in m_Targets)
            {
                var geometry = m_Document.GetElement(id)?.Geometry;
                if (geometry == null)
                    continue;
                foreach (var face in geometry.SelectMany(g => g.AllFaces))
                {
                    var t = face.Intersect(origin, direction);
                    if (t.HasValue && t.Value < nearestT)
                    {
                        nearestT = t.Value;
                        nearest = new Reference(id, origin + direction * t.Value);
                    }
                }
            }
            return nearest == null ? null : new ReferenceWithContext(nearest);
        }
    }
}
