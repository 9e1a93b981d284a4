/*
 * Rotates a vector about one coordinate axis. The angle is converted from degrees to radians, and
 * the two components across the axis are mixed by its cosine and sine, while the component along
 * the axis is kept.
 */
using System;
using Autodesk.Revit.DB;

namespace ZenveRix {
    /// <summary>
    /// Turns a ray direction about a coordinate axis, by an angle in degrees (right-hand rule).
    /// </summary>
    public static class Calc
    {
        public static XYZ RotateAroundX(XYZ vector, double angle)
        {
            double c = Math.Cos(angle * Math.PI / 180.0), s = Math.Sin(angle * Math.PI / 180.0);
            return new XYZ(vector.X, vector.Y * c - vector.Z * s, vector.Y * s + vector.Z * c);
        }

        public static XYZ RotateAroundY(XYZ vector, double angle)
        {
            double c = Math.Cos(angle * Math.PI / 180.0), s = Math.Sin(angle * Math.PI / 180.0);
            return new XYZ(vector.X * c + vector.Z * s, vector.Y, -vector.X * s + vector.Z * c);
        }

        public static XYZ RotateAroundZ(XYZ vector, double angle)
        {
            double c = Math.Cos(angle * Math.PI / 180.0), s = Math.Sin(angle * Math.PI / 180.0);
            // Example: (1, 0, 0) turned by 90 degrees gives (cos 90, sin 90, 0), which is about
            // (0, 1, 0).
            return new XYZ(vector.X * c - vector.Y * s, vector.X * s + vector.Y * c, vector.Z);
        }
    }
}
