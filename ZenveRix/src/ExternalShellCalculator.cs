/*
 * Finds which elements of a Revit 3D view can be reached from outside, by casting rays inward from
 * the faces of a box enlarged around the scene and recording every hit reference under its
 * element. Prepare builds the whole ray list up front, with origins on a grid over each planar
 * face of the box and directions from GetRayDirections; Split then cuts that list into bundles,
 * and each Next call traces one bundle. Prepare2 instead keeps only the box and its solid, and
 * Calculate generates and traces the rays in one blocking pass while it tracks progress and time
 * estimates. Both paths share the ReferenceIntersector, the excluded categories and the hit
 * dictionary returned by GetExternalShell. RaysCount, Step, DrawRays and Units are static, so
 * every instance uses the last values set. Mass family instances are hidden while either Prepare
 * method collects the scene, and each return path after hiding shows them again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;

namespace ZenveRix {
    public class ExternalShellCalculator
    {
        /// <summary>
        /// The setter snaps any value to one of three ray counts: 0 or 1 gives 1, 2 to 5 gives 5,
        /// and anything above 5 gives 9. For example, 3 becomes 5 and 7 becomes 9. GetRayDirections
        /// only branches on 1, 5 and 9.
        /// </summary>
        public static int RaysCount
        {
            get { return m_RayCount; }

            set
            {
                if (value <= 1)
                    m_RayCount = 1;
                else if (value <= 5)
                    m_RayCount = 5;
                else m_RayCount = 9;
            }
        }

        /// <summary>
        /// Spacing of ray origins on each box face, measured in Units. Zero or negative values fall
        /// back to 10 rather than being rejected.
        /// </summary>
        public static double Step
        {
            get { return m_Step; }

            set
            {
                if (value <= 0)
                    m_Step = 10;
                else m_Step = value;
            }
        }

        /// <summary>
        /// When true, each recorded hit in Calculate or Next also creates a DirectShape line from
        /// the ray origin to the hit point.
        /// </summary>
        public static bool DrawRays
        {
            get { return m_DrawRays; }
            set { m_DrawRays = value; }
        }

        /// <summary>
        /// Face extents are converted from internal units into this unit before being divided by
        /// Step, so Step is read in this unit. The default is meters.
        /// </summary>
        public static ForgeTypeId Units
        {
            get { return m_Units; }
            set { m_Units = value; }
        }

        private Document m_Document;
        private View3D m_View;
        private ReferenceIntersector m_ReferenceIntersector;
        /// <summary>
        /// Set only by Prepare2. Calculate traces nothing unless this solid and both box corners
        /// are set.
        /// </summary>
        private Solid m_BoundingBoxSolid;
        private XYZ m_BoundingBoxMin;
        private XYZ m_BoundingBoxMax;
        private int m_SceneElementsCount;
        private int m_SceneFacesCount;
        /// <summary>
        /// Prepare adds one for each ray it stores and never resets the value. Calculate resets it
        /// and recounts it from the face grids before tracing.
        /// </summary>
        private int m_SceneRaysCount;
        /// <summary>
        /// Set by Split to 100, 10 or 1, depending on the ray count. It keeps its old value when
        /// Split uses the caller's bundle size.
        /// </summary>
        private int m_ProgressStep;
        /// <summary>
        /// Incremented once per ray traced by Calculate, whether it hits or misses. Next does not
        /// touch it.
        /// </summary>
        private int m_Progress;
        private int m_ExpectedTime;
        private int m_TimeLeft;
        /// <summary>
        /// Once Break sets this flag, nothing in the class clears it, so every later Calculate
        /// returns false at once.
        /// </summary>
        private bool m_Break;
        private static int m_RayCount = 1;
        /// <summary>
        /// Static, so a bundle size computed by Split is shared across instances. It is -1 until
        /// the first Split.
        /// </summary>
        private static int m_RayBundleSize = -1;
        private static double m_Step = 10;
        private static bool m_DrawRays = false;
        private static ForgeTypeId m_Units = UnitTypeId.Meters;

        /// <summary>
        /// Kept in a non-readonly field, so MoveNext in Next advances this stored enumerator.
        /// Prepare and Split both replace it, which restarts iteration at the first bundle.
        /// </summary>
        private List<List<Tuple<XYZ, XYZ>>>.Enumerator m_BundleEnumerator;
        /// <summary>
        /// Maps each hit element to the set of references hit on it. It stays null until a Prepare
        /// method reaches its successful end.
        /// </summary>
        private Dictionary<ElementId, HashSet<Reference>> m_ExternalShellObjects;
        /// <summary>
        /// Each tuple is a ray origin (Item1) and direction (Item2), in the order Prepare generated
        /// them.
        /// </summary>
        private List<Tuple<XYZ, XYZ>> m_Rays;
        private List<List<Tuple<XYZ, XYZ>>> m_RayBundles;
        private HashSet<BuiltInCategory> m_ExcludedCategories;

        /// <summary>
        /// Hides visible mass family instances in the view inside a transaction of its own, and
        /// returns the ids it hid. It returns null when there is no view, no mass instance, or none
        /// that can be hidden. Callers must hand the result to UnhideShadingObjects.
        /// </summary>
        private List<ElementId> HideShadingObjects()
        {
            if (m_View == null)
                return null;

            // A collector scoped to the view returns only elements visible in that view.
            var collector = new FilteredElementCollector(m_Document, m_View.Id);
            var shadingObjects = collector.WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Mass).ToElements();
            collector.Dispose();
            if (shadingObjects.Count > 0)
            {
                var elements = new List<ElementId>();
                // Only elements that report CanBeHidden are passed to HideElements, so the list
                // never includes ones the view cannot hide.
                foreach (var shObj in shadingObjects)
                    if (shObj.CanBeHidden(m_View))
                        elements.Add(shObj.Id);
                if (elements.Count > 0)
                {
                    var transaction = new Transaction(m_Document, "ЗЕТАЛ:Скрытие затеняющих объектов");
                    transaction.Start();
                    m_View.HideElements(elements);
                    transaction.Commit();
                    return elements;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverses HideShadingObjects. A null or empty list opens no transaction at all.
        /// </summary>
        private void UnhideShadingObjects(List<ElementId> shadingObjects)
        {
            if (shadingObjects != null && shadingObjects.Count > 0)
            {
                var transaction = new Transaction(m_Document, "ЗЕТАЛ:Показать скрытые затеняющие объекты");
                transaction.Start();
                m_View.UnhideElements(shadingObjects);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Only per-instance state is reset here. The static ray settings keep whatever values were
        /// set before.
        /// </summary>
        public ExternalShellCalculator(Document document)
        {
            m_Document = document;
            m_View = null;
            m_ReferenceIntersector = null;
            m_BoundingBoxSolid = null;
            m_BoundingBoxMin = null;
            m_BoundingBoxMax = null;
            m_SceneElementsCount = 0;
            m_SceneFacesCount = 0;
            m_SceneRaysCount = 0;
            m_ProgressStep = 1;
            m_Progress = 0;
            m_ExpectedTime = 0;
            m_TimeLeft = 0;
            m_Break = false;
            m_ExternalShellObjects = null;
            m_Rays = null;
            m_RayBundles = null;
            m_ExcludedCategories = new HashSet<BuiltInCategory>();
        }

        /// <summary>
        /// Merges the view-specific bounding boxes of all non-type elements in the view that have
        /// non-empty geometry. It returns null when no element qualifies. The extremes start at
        /// int.MaxValue and int.MinValue as sentinels.
        /// </summary>
        private Tuple<XYZ, XYZ> GetRealBoundingBox()
        {
            double minX = int.MaxValue;
            double minY = int.MaxValue;
            double minZ = int.MaxValue;
            double maxX = int.MinValue;
            double maxY = int.MinValue;
            double maxZ = int.MinValue;

            var collector = new FilteredElementCollector(m_Document, m_View.Id);
            var sceneElements = collector.WhereElementIsNotElementType().ToElements();
            collector.Dispose();
            var option = new Options();
            bool bFoundSomething = false;
            foreach (var element in sceneElements)
            {
                var geometry = element.get_Geometry(option);
                if (geometry == null)
                    continue;

                bool hasElements = false;

                // The loop only tests whether the geometry yields at least one object. Elements
                // whose geometry is empty are skipped.
                foreach (var geomObj in geometry)
                {
                    hasElements = true;
                    break; // Just checking if has any items
                }
                if (hasElements == false)
                    continue;

                var boundingBox = element.get_BoundingBox(m_View);

                if (boundingBox == null)
                    continue;

                // Both corners of every box are tested against both the minimum and the maximum.
                // For example, boxes (0,0,0)-(2,1,1) and (1,-1,0)-(3,0,2) merge to
                // (0,-1,0)-(3,1,2).
                if (boundingBox.Min.X < minX)
                    minX = boundingBox.Min.X;

                if (boundingBox.Min.X > maxX)
                    maxX = boundingBox.Min.X;

                if (boundingBox.Min.Y < minY)
                    minY = boundingBox.Min.Y;

                if (boundingBox.Min.Y > maxY)
                    maxY = boundingBox.Min.Y;

                if (boundingBox.Min.Z < minZ)
                    minZ = boundingBox.Min.Z;

                if (boundingBox.Min.Z > maxZ)
                    maxZ = boundingBox.Min.Z;

                if (boundingBox.Max.X < minX)
                    minX = boundingBox.Max.X;

                if (boundingBox.Max.X > maxX)
                    maxX = boundingBox.Max.X;

                if (boundingBox.Max.Y < minY)
                    minY = boundingBox.Max.Y;

                if (boundingBox.Max.Y > maxY)
                    maxY = boundingBox.Max.Y;

                if (boundingBox.Max.Z < minZ)
                    minZ = boundingBox.Max.Z;

                if (boundingBox.Max.Z > maxZ)
                    maxZ = boundingBox.Max.Z;

                bFoundSomething = true;
            }
            if (bFoundSomething == false)
            {
                return null;
            }

            return Tuple.Create(new XYZ(minX, minY, minZ), new XYZ(maxX, maxY, maxZ));
        }

        /// <summary>
        /// The first direction is always the face's inward normal. For 5 or 9 rays, pairs of
        /// rotated copies are added around each world axis that is not parallel to that normal. The
        /// box faces are axis-aligned, so exactly one axis is skipped, giving 1+2+2=5 or 1+4+4=9
        /// directions, matching m_RayCount.
        /// </summary>
        private List<XYZ> GetRayDirections(XYZ negatedNormal, double lengthX, double lengthY, double lengthZ)
        {
            var rayDirections = new List<XYZ>(new[] { negatedNormal });
            if (m_RayCount == 1) {
                return rayDirections;
            } else if (m_RayCount == 5 || m_RayCount == 9) {
                if (!negatedNormal.IsAlmostEqualTo(XYZ.BasisX) && !negatedNormal.IsAlmostEqualTo(XYZ.BasisX.Negate())) {
                    // The angle scales with Step over the box extent along the rotation axis. For
                    // example, Step 10 and lengthX 100 give 10*15/100*120 = 180. The 9-ray case
                    // adds the doubled angle in both senses.
                    var angleX = (m_Step * 15 / lengthX) * 120.0;
                    rayDirections.Add(Calc.RotateAroundX(negatedNormal, angleX));
                    rayDirections.Add(Calc.RotateAroundX(negatedNormal, angleX * -1.0));
                    if (m_RayCount == 9) {
                        rayDirections.Add(Calc.RotateAroundX(negatedNormal, angleX * 2.0));
                        rayDirections.Add(Calc.RotateAroundX(negatedNormal, angleX * -2.0));
                    }
                }
                if (!negatedNormal.IsAlmostEqualTo(XYZ.BasisY) && !negatedNormal.IsAlmostEqualTo(XYZ.BasisY.Negate())) {
                    var angleY = (m_Step * 15 / lengthY) * 120.0;
                    rayDirections.Add(Calc.RotateAroundY(negatedNormal, angleY));
                    rayDirections.Add(Calc.RotateAroundY(negatedNormal, angleY * -1.0));
                    if (m_RayCount == 9) {
                        rayDirections.Add(Calc.RotateAroundY(negatedNormal, angleY * 2.0));
                        rayDirections.Add(Calc.RotateAroundY(negatedNormal, angleY * -2.0));
                    }
                }
                if (!negatedNormal.IsAlmostEqualTo(XYZ.BasisZ) && !negatedNormal.IsAlmostEqualTo(XYZ.BasisZ.Negate())) {
                    var angleZ = (m_Step * 15 / lengthZ) * 120.0;
                    rayDirections.Add(Calc.RotateAroundZ(negatedNormal, angleZ));
                    rayDirections.Add(Calc.RotateAroundZ(negatedNormal, angleZ * -1.0));
                    if (m_RayCount == 9) {
                        rayDirections.Add(Calc.RotateAroundZ(negatedNormal, angleZ * 2.0));
                        rayDirections.Add(Calc.RotateAroundZ(negatedNormal, angleZ * -2.0));
                    }
                }
            }
            return rayDirections;
        }

        /// <summary>
        /// Samples points on a regular UV grid over the face's parameter bounding box. The count
        /// per side is the extent, in Units, divided by Step and truncated. The spacing is the
        /// extent divided by that count, so it is at least Step. The Max edges are never sampled
        /// because i and j stop below iMax and jMax.
        /// </summary>
        private List<XYZ> GetFaceGrid(Face face)
        {
            var result = new List<XYZ>();

            var bb = face.GetBoundingBox();
 
            // For example, a U extent of 11 m with Step 2 gives iMax 5, with points at 0, 2.2,
            // 4.4, 6.6 and 8.8 m from Min.U. An extent shorter than Step gives 0 and an empty
            // grid.
            int iMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.U - bb.Min.U, m_Units) / m_Step);
            int jMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.V - bb.Min.V, m_Units) / m_Step);

            for (int i = 0; i < iMax; ++i)
            {
                for (int j = 0; j < jMax; ++j)
                {
                    double v = ((bb.Max.V - bb.Min.V) / jMax) * j;
                    double u = ((bb.Max.U - bb.Min.U) / iMax) * i;
                    var uv = new UV(bb.Min.U + u, bb.Min.V + v);
                    var point = face.Evaluate(uv);
                    result.Add(point);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds iMax straight lines joining points taken at equal normalized parameters along two
        /// edges. iMax is the first edge's length in Units divided by Step.
        /// </summary>
        private List<Line> GetFaceCutLines(Face face, Edge edge1, Edge edge2)
        {
            var result = new List<Line>();
            var len = edge1.ApproximateLength;
            int iMax = (int)(UnitUtils.ConvertFromInternalUnits(len, m_Units) / m_Step);
            var reverse = false;
            {
                var p1 = edge1.EvaluateOnFace(0, face);
                var p2 = edge2.EvaluateOnFace(0, face);
                // When the two edges' start points on the face differ in both U and V, the second
                // edge is walked from its end instead, so the lines pair up corresponding sides.
                if (p1.U != p2.U && p1.V != p2.V) {
                    reverse = true;
                }
            }
            for (int i = 0; i < iMax; ++i) {
                var curveParam = i * (1.0 / iMax);
                var p1 = edge1.Evaluate(curveParam);
                var p2 = edge2.Evaluate(curveParam);
                if (reverse) {
                    p2 = edge2.Evaluate(1.0 - curveParam);
                }
                result.Add(Line.CreateBound(p1, p2));
            }
            return result;
        }

        /// <summary>
        /// Builds the box as its bottom rectangle at min.Z, extruded along +Z by the height. The
        /// resulting solid's faces are what Prepare and Calculate cast rays from. It returns null
        /// if Revit rejects the geometry with ArgumentsInconsistentException.
        /// </summary>
        private Solid CreateSolidFromBoundingBox(XYZ min, XYZ max)
        {
            try
            {
                var wbottomA = new XYZ(min.X, min.Y, min.Z);
                var wbottomB = new XYZ(max.X, min.Y, min.Z);
                var wbottomC = new XYZ(max.X, max.Y, min.Z);
                var wbottomD = new XYZ(min.X, max.Y, min.Z);

                var bottomEdges = new Curve[4];
                bottomEdges[0] = Line.CreateBound(wbottomA, wbottomB);
                bottomEdges[1] = Line.CreateBound(wbottomB, wbottomC);
                bottomEdges[2] = Line.CreateBound(wbottomC, wbottomD);
                bottomEdges[3] = Line.CreateBound(wbottomD, wbottomA);
                var bottomCurveLoop = new CurveLoop[1];
                bottomCurveLoop[0] = CurveLoop.Create(new List<Curve>(bottomEdges));

                var boxHeight = Math.Abs(max.Z - min.Z);
                var directionOfExtrusion = XYZ.BasisZ;
                return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>(bottomCurveLoop), directionOfExtrusion, boxHeight);
            }
            catch (ArgumentsInconsistentException)
            {
            }
            return null;
        }

        /// <summary>
        /// Exceptions are swallowed, so a line that cannot be created never stops the ray tracing
        /// that called it.
        /// </summary>
        private void DrawLine(XYZ start, XYZ end) {
            try {
                var categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
                var shape = DirectShape.CreateElement(m_Document, categoryId);
                var geometries = new[] { Line.CreateBound(start, end) };
                shape.SetShape(new List<GeometryObject>(geometries));
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Returns the face total computed by the last Prepare or Prepare2, or 0 before either.
        /// </summary>
        public int GetSceneFacesCount()
        {
            return m_SceneFacesCount;
        }

        /// <summary>
        /// Counts standalone faces as one each and adds the face count of each Solid. Instance
        /// geometry is expanded one level and counted the same way. The checks use exact runtime
        /// types, so other geometry, such as curves or meshes, adds nothing.
        /// </summary>
        private int GetSceneFacesCount(IList<Element> sceneElements)
        {
            int faces = 0;

            var option = new Options();

            foreach (var element in sceneElements)
            {
                var geometry = element.get_Geometry(option);
                if (geometry == null)
                    continue;

                foreach (var geometryObject in geometry)
                {
                    if (geometryObject.GetType().BaseType == typeof(Face))
                        ++faces;
                    else if (geometryObject.GetType() == typeof(Solid))
                        faces += ((Solid)geometryObject).Faces.Size;
                    else if (geometryObject.GetType() == typeof(GeometryInstance))
                    {
                        foreach (var geometryInstanceObject in ((GeometryInstance)geometryObject).GetInstanceGeometry())
                        {
                            if (geometryInstanceObject.GetType().BaseType == typeof(Face))
                                ++faces;
                            else if (geometryInstanceObject.GetType() == typeof(Solid))
                                faces += ((Solid)geometryInstanceObject).Faces.Size;
                        }
                    }
                }

            }
            return faces;
        }

        /// <summary>
        /// Requires the view's runtime type to be exactly View3D. It returns false when the view is
        /// empty or no bounding box is found. Rays are generated for every planar face of the
        /// enlarged box. If the box solid cannot be built, the method still returns true with no
        /// rays.
        /// </summary>
        public bool Prepare(View view)
        {
            if (view.GetType() != typeof(View3D))
            {
                return false;
            }

            m_View = (View3D)view;

            var shadingObjects = HideShadingObjects();

            var collector = new FilteredElementCollector(m_Document, m_View.Id);
            // Elements are collected while mass instances are hidden. This id list is what the
            // ReferenceIntersector is limited to.
            var sceneElements = collector.WhereElementIsNotElementType().ToElementIds();
            collector.Dispose();
            if (sceneElements.Count <= 0)
            {
                UnhideShadingObjects(shadingObjects);
                return false;
            }

			m_SceneElementsCount = sceneElements.Count;

			var newCollector = new FilteredElementCollector(m_Document, m_View.Id);
            m_SceneFacesCount = GetSceneFacesCount(newCollector.WhereElementIsNotElementType().ToElements());
            newCollector.Dispose();

            // The intersector finds every kind of reference target among the collected elements,
            // as seen in this view.
            m_ReferenceIntersector = new ReferenceIntersector(sceneElements, FindReferenceTarget.All, m_View);
            if (m_ReferenceIntersector == null)
            {
                UnhideShadingObjects(shadingObjects);
                return false;
            }

			m_Rays = new List<Tuple<XYZ, XYZ>>();

			m_RayBundles = new List<List<Tuple<XYZ, XYZ>>>();

			// The enumerator is taken over an empty bundle list, so Next returns false until Split
			// builds real bundles.
			m_BundleEnumerator = m_RayBundles.GetEnumerator();

            {
                var boundingBox = GetRealBoundingBox();
                if (boundingBox == null) {
                    UnhideShadingObjects(shadingObjects);
                    return false;
                }

                // Each axis is grown by 10% of its extent on both sides, so origins on the box
                // faces start outside every element. For example, X from 0 to 50 becomes -5 to 55.
                var wbbMin = new XYZ(boundingBox.Item1.X - Math.Abs(boundingBox.Item2.X - boundingBox.Item1.X) * 0.1, boundingBox.Item1.Y - Math.Abs(boundingBox.Item2.Y - boundingBox.Item1.Y) * 0.1, boundingBox.Item1.Z - Math.Abs(boundingBox.Item2.Z - boundingBox.Item1.Z) * 0.1);
                var deltaZ = Math.Abs(boundingBox.Item2.Z - boundingBox.Item1.Z) * 0.1;
                var deltaY = Math.Abs(boundingBox.Item2.Y - boundingBox.Item1.Y) * 0.1;
                var deltaX = Math.Abs(boundingBox.Item2.X - boundingBox.Item1.X) * 0.1;
                var wbbMax = new XYZ(boundingBox.Item2.X + deltaX, boundingBox.Item2.Y + deltaY, boundingBox.Item2.Z +  deltaZ);

                Solid solid = null;
                try {
                    solid = CreateSolidFromBoundingBox(wbbMin, wbbMax);
                }
                catch (Exception) {
                }
                if (solid != null) {
                    var distLength = Math.Abs(wbbMax.X - wbbMin.X);
                    var distwidth = Math.Abs(wbbMax.Y - wbbMin.Y);
                    var distHeight = Math.Abs(wbbMax.Z - wbbMin.Z);

                    // Within each face, rays are stored grouped by direction, with every grid
                    // point for the first direction before the next. Bundles from Split follow
                    // this order.
                    foreach (var geometryObject in solid.Faces) {
                        if (geometryObject.GetType() != typeof(PlanarFace)) {
                            continue;
                        }

                        var face = (PlanarFace)geometryObject;

                        // The box extents passed here are in internal units, while Step is in
                        // Units. Both feed the rotation angles.
                        var negatedRayDirections = GetRayDirections(face.FaceNormal.Negate(), distLength, distwidth, distHeight);

                        var grid = GetFaceGrid(face);

                        foreach (var direction in negatedRayDirections) {
                            foreach (var rayOrigin in grid) {
                                var tuple = Tuple.Create(rayOrigin, direction);
                                m_Rays.Add(tuple);
                                ++m_SceneRaysCount;
                            }
                        }
                    }
                }
            }
            m_ExternalShellObjects = new Dictionary<ElementId, HashSet<Reference>>();
            UnhideShadingObjects(shadingObjects);
            return true;
        }

		/// <summary>
		/// Runs the same scene checks as Prepare, but stores the enlarged box and its solid for
		/// Calculate instead of building a ray list. Unlike Prepare, it returns false when the
		/// solid cannot be created.
		/// </summary>
		public bool Prepare2(View view) {
            if (view.GetType() != typeof(View3D))
            {
                return false;
            }

            m_View = (View3D)view;

			var shadingObjects = HideShadingObjects();

			var collector = new FilteredElementCollector(m_Document, m_View.Id);
            var sceneElements = collector.WhereElementIsNotElementType().ToElementIds();
            collector.Dispose();

            if (sceneElements.Count <= 0)
            {
                UnhideShadingObjects(shadingObjects);
                return false;
            }

			m_SceneElementsCount = sceneElements.Count;

			var newCollector = new FilteredElementCollector(m_Document, m_View.Id);
            m_SceneFacesCount = GetSceneFacesCount(newCollector.WhereElementIsNotElementType().ToElements());
            newCollector.Dispose();
            m_ReferenceIntersector = new ReferenceIntersector(sceneElements, FindReferenceTarget.All, m_View);
            if (m_ReferenceIntersector == null)
            {
                UnhideShadingObjects(shadingObjects);
                return false;
            }

            {
                var boundingBox = GetRealBoundingBox();
                if (boundingBox == null) {
                    UnhideShadingObjects(shadingObjects);
                    return false;
                }

                m_BoundingBoxMin = new XYZ(boundingBox.Item1.X - Math.Abs(boundingBox.Item2.X - boundingBox.Item1.X) * 0.1, boundingBox.Item1.Y - Math.Abs(boundingBox.Item2.Y - boundingBox.Item1.Y) * 0.1, boundingBox.Item1.Z - Math.Abs(boundingBox.Item2.Z - boundingBox.Item1.Z) * 0.1);
                var deltaZ = Math.Abs(boundingBox.Item2.Z - boundingBox.Item1.Z) * 0.1;
                var deltaY = Math.Abs(boundingBox.Item2.Y - boundingBox.Item1.Y) * 0.1;
                var deltaX = Math.Abs(boundingBox.Item2.X - boundingBox.Item1.X) * 0.1;
                m_BoundingBoxMax = new XYZ(boundingBox.Item2.X + deltaX, boundingBox.Item2.Y + deltaY, boundingBox.Item2.Z +  deltaZ);

                m_BoundingBoxSolid = CreateSolidFromBoundingBox(m_BoundingBoxMin, m_BoundingBoxMax);
                if (m_BoundingBoxSolid == null) {
                    UnhideShadingObjects(shadingObjects);
                    return false;
                }
            }
            m_ExternalShellObjects = new Dictionary<ElementId, HashSet<Reference>>();
            UnhideShadingObjects(shadingObjects);
            return true;
        }
        
        /// <summary>
        /// First pass: the expected ray total is m_RayCount times iMax times jMax, summed over
        /// planar faces. This equals the direction count from GetRayDirections for axis-aligned
        /// faces. Second pass: it rebuilds each face grid the same way GetFaceGrid does and traces
        /// every direction from every point. It returns false if Break was called, and true
        /// otherwise, even when Prepare2 never set the box.
        /// </summary>
        public bool Calculate()
        {
            if (m_Break)
            {
                return false;
            }
            if (m_BoundingBoxSolid != null && m_BoundingBoxMin != null)
            {
                if (m_BoundingBoxMax != null) {
                    var distLength = Math.Abs(m_BoundingBoxMax.X - m_BoundingBoxMin.X);
                    var distwidth = Math.Abs(m_BoundingBoxMax.Y - m_BoundingBoxMin.Y);
                    var distHeight = Math.Abs(m_BoundingBoxMax.Z - m_BoundingBoxMin.Z);

                    m_SceneRaysCount = 0;
                    foreach (var item in m_BoundingBoxSolid.Faces) {
                        if (m_Break) {
                            return false;
                        }

                        if (item.GetType() != typeof(PlanarFace)) {
                            continue;
                        }

                        var face = (PlanarFace)item;
                        var bb = face.GetBoundingBox();
                        int iMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.U - bb.Min.U, m_Units) / m_Step);
                        int jMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.V - bb.Min.V, m_Units) / m_Step);

                        var numberOfRaysOnPlane = m_RayCount * jMax * iMax;
                        m_SceneRaysCount += numberOfRaysOnPlane;
                    }

                    var stopWatch = Stopwatch.StartNew();
					var elapsedWatch = Stopwatch.StartNew();

                    foreach (var geometryObject in m_BoundingBoxSolid.Faces)
                    {
                        if (m_Break)
                        {
                            return false;
                        }

                        if (geometryObject.GetType() != typeof(PlanarFace))
                        {
                            continue;
                        }

                        var face = (PlanarFace)geometryObject;

						var negatedRayDirections = GetRayDirections(face.FaceNormal.Negate(), distLength, distwidth, distHeight);

                        var bb = face.GetBoundingBox();

                        int iMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.U - bb.Min.U, m_Units) / m_Step);
                        int jMax = (int)(UnitUtils.ConvertFromInternalUnits(bb.Max.V - bb.Min.V, m_Units) / m_Step);

                        for (int i = 0; i < iMax; ++i)
                        {
                            if (m_Break)
                            {
                                return false;
                            }
                            for (int j = 0; j < jMax; ++j)
                            {
                                if (m_Break)
                                {
                                    return false;
                                }
                                // The same UV stepping as GetFaceGrid, computed inline so points
                                // are traced as they are produced rather than stored.
                                var v = ((bb.Max.V - bb.Min.V) / jMax) * j;
                                var u = ((bb.Max.U - bb.Min.U) / iMax) * i;
                                var uv = new UV(bb.Min.U + u, bb.Min.V + v);
                                var point = face.Evaluate(uv);
                                foreach (var direction in negatedRayDirections)
                                {
                                    if (m_Break)
                                    {
                                        return false;
                                    }

                                    ++m_Progress;

									// Only the nearest hit along each ray is used. An excluded or
									// null element therefore blocks the ray, and elements behind
									// it are not found by that ray.
									var hit = m_ReferenceIntersector.FindNearest(point, direction);
                                    if (hit == null)
                                        continue;

                                    var hitReference = hit.GetReference();
                                    if (hitReference != null && hitReference.ElementId != ElementId.InvalidElementId)
                                    {
                                        var hitElement = m_Document.GetElement(hitReference);
                                        if (hitElement == null)
                                            continue;
                                        // The category id's integer value is cast to
                                        // BuiltInCategory and compared with the excluded set.
                                        // Excluded hits are skipped without being recorded.
                                        if (hitElement.Category != null && m_ExcludedCategories.Contains((BuiltInCategory)hitElement.Category.Id.IntegerValue))
                                            continue;

                                        if (m_DrawRays)
                                        {
                                            DrawLine(point, hitReference.GlobalPoint);
                                        }
                                        // Hits are grouped by element id, with the set created on
                                        // the first hit for that element.
                                        if (!m_ExternalShellObjects.ContainsKey(hitReference.ElementId))
                                            m_ExternalShellObjects.Add(hitReference.ElementId, new HashSet<Reference>());
                                        m_ExternalShellObjects[hitReference.ElementId].Add(hitReference);

                                        // The estimate is set once, at the first recorded hit
                                        // after at least 100 rays. It scales the elapsed time by
                                        // total rays over rays done. For example, 10,000 rays with
                                        // 100 done in 500 ms gives 50,000 ms.
                                        if (m_ExpectedTime == 0 && m_Progress >= 100)
                                        {
                                            stopWatch.Stop();
                                            m_ExpectedTime = (int)((double)m_SceneRaysCount / m_Progress * stopWatch.ElapsedMilliseconds);
                                        }

                                        // Time left is the estimate minus the time since tracing
                                        // began. It is refreshed only on recorded hits and can
                                        // drop below zero.
                                        if (m_ExpectedTime > 0)
                                            m_TimeLeft = m_ExpectedTime - (int)elapsedWatch.ElapsedMilliseconds;
                                    }
                                }
                            }
                        }
                    }
                    elapsedWatch.Stop();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns percent done, truncated to an integer. For example, 250 of 1,000 rays gives 25.
        /// It is 0 when the total is 0, and stays 0 on the Prepare and Next path, because only
        /// Calculate advances m_Progress.
        /// </summary>
        public int GetProgress()
        {
            double p;
            if (m_SceneRaysCount > 0)
                p = (double)m_Progress / (double)m_SceneRaysCount * 100.0;
            else p = 0;
            return (int)p;
        }

        /// <summary>
        /// Calculate checks this flag before each face, grid row, grid point and ray. Next does not
        /// check it.
        /// </summary>
        public void Break()
        {
            m_Break = true;
        }

        /// <summary>
        /// Bundle size starts as the ray count divided by partsCount, using integer division. When
        /// that is 100 or less, the size is chosen by ray count instead: 100 rays or fewer make one
        /// bundle (progress step 100), under 1,000 make tenths (step 10), and more make hundredths
        /// (step 1). For example, 5,000 rays in 100 parts give 50, so 5,000/100 = 50 rays per
        /// bundle with step 1.
        /// </summary>
        public void Split(int partsCount)
        {
            if (m_Rays == null)
            {
                return;
            }
            if (m_Rays.Count == 0)
            {
                return;
            }

            if (partsCount <= 0)
            {
                return;
            }

            m_RayBundleSize = m_Rays.Count / partsCount;

            if (m_RayBundleSize <= 100)
            {
                if (m_Rays.Count <= 100)
                {
                    m_ProgressStep = 100;
                    m_RayBundleSize = m_Rays.Count;
                }
                else if (m_Rays.Count < 1000)
                {
                    m_ProgressStep = 10;
                    m_RayBundleSize = m_Rays.Count / 10;
                }
                else
                {
                    m_ProgressStep = 1;
                    m_RayBundleSize = m_Rays.Count / 100;
                }
            }
            m_RayBundles = new List<List<Tuple<XYZ, XYZ>>>();

            // The number of bundles is rounded up, so a remainder smaller than one bundle makes a
            // last, shorter bundle.
            for (int i = 0; i < (m_Rays.Count + m_RayBundleSize - 1) / m_RayBundleSize; ++i)
            {
                // Each bundle is a copied range. For example, 1,050 rays in 4 parts give a size of
                // 262, so five bundles form: four of 262 and a last one of 2.
                var bundle = m_Rays.GetRange(m_RayBundleSize * i, Math.Min(m_RayBundleSize, m_Rays.Count - m_RayBundleSize * i));
                m_RayBundles.Add(bundle);
            }
            m_BundleEnumerator = m_RayBundles.GetEnumerator();
        }

        /// <summary>
        /// Traces the next bundle and records hits with the same filtering as Calculate. It returns
        /// true when a bundle was processed and false once all are done. Split must run first for
        /// there to be any bundles.
        /// </summary>
        public bool Next()
        {
            
            if (m_BundleEnumerator.MoveNext())
            {
                foreach (var ray in m_BundleEnumerator.Current)
                {

                    var hit = m_ReferenceIntersector.FindNearest(ray.Item1, ray.Item2);
                    if (hit == null)
                        continue;

                    var hitReference = hit.GetReference();
                    if (hitReference != null && hitReference.ElementId != ElementId.InvalidElementId)
                    {
                        var hitElement = m_Document.GetElement(hitReference);
                        if (hitElement == null)
                            continue;
                        if (hitElement.Category != null && m_ExcludedCategories.Contains((BuiltInCategory)hitElement.Category.Id.IntegerValue))
                            continue;

                        if (m_DrawRays)
                        {
                            DrawLine(ray.Item1, hitReference.GlobalPoint);
                        }
                        if (!m_ExternalShellObjects.ContainsKey(hitReference.ElementId))
                            m_ExternalShellObjects.Add(hitReference.ElementId, new HashSet<Reference>());
                        m_ExternalShellObjects[hitReference.ElementId].Add(hitReference);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Times a single FindNearest call from the origin along (1,1,1), in whole milliseconds, so
        /// a fast call reports 0. It needs the intersector from Prepare.
        /// </summary>
        public int GetOneRayLaunchTime()
        {
            var stopWatch = Stopwatch.StartNew();
            m_ReferenceIntersector.FindNearest(new XYZ(0, 0, 0), new XYZ(1, 1, 1));
            stopWatch.Stop();
            return (int)stopWatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Sizes bundles the way Split would for 100 parts. The estimate is rays times one-ray
        /// time, plus 400 per ray in a bundle, divided by 1000. For example, 2,000 rays at 1 ms
        /// give a bundle size of 20 and (2,000 + 8,000)/1000 = 10. It needs the ray list from
        /// Prepare.
        /// </summary>
        public int GetRayTraceDoneExpectedTime() {
            var rayBundleSize = m_Rays.Count / 100;

            if (rayBundleSize <= 100)
            {
                if (m_Rays.Count <= 100)
                {
                    rayBundleSize = m_Rays.Count;
                }
                else if (m_Rays.Count < 1000)
                {
                    rayBundleSize = m_Rays.Count / 10;
                }
                else
                {
                    rayBundleSize = m_Rays.Count / 100;
                }
            }

            return (m_Rays.Count * GetOneRayLaunchTime() + rayBundleSize * 400) / 1000;
        }

        public int GetSceneElementsCount()
        {
            return m_SceneElementsCount;
        }

        public int GetSceneRaysCount()
        {
            return m_SceneRaysCount;
        }

        public int GetProgressStep()
        {
            return m_ProgressStep;
        }

        /// <summary>
        /// In milliseconds. It is 0 until Calculate has recorded a hit after 100 traced rays.
        /// </summary>
        public int GetExpectedTime()
        {
            return m_ExpectedTime;
        }

        /// <summary>
        /// In milliseconds, counted from the start of the tracing pass. It is 0 before the first
        /// estimate.
        /// </summary>
        public int GetTimeLeft()
        {
            return m_TimeLeft;
        }

        /// <summary>
        /// Applies to hits found by later Calculate and Next calls. Hits already recorded stay in
        /// the dictionary.
        /// </summary>
        public void ExcludeCategory(BuiltInCategory categoryToExclude)
        {
            if (!m_ExcludedCategories.Contains(categoryToExclude))
                m_ExcludedCategories.Add(categoryToExclude);
        }

        /// <summary>
        /// Returns the live dictionary, so later tracing keeps adding to what the caller holds. It
        /// is null before a Prepare method succeeds.
        /// </summary>
        public Dictionary<ElementId, HashSet<Reference>> GetExternalShell()
        {
            return m_ExternalShellObjects;
        }
    }
}
