// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: the value types of the COM-style view, in master units.
using Bentley.GeometryNET;

namespace Bentley.Interop.MicroStationDGN
{
    /// <summary>
    /// Value types of the COM-style view, in master units, that convert implicitly to and from the
    /// GeometryNET types; a default Matrix3d or Transform3d converts to the identity.
    /// </summary>
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;

        public static implicit operator DPoint3d(Point3d p) => new DPoint3d(p.X, p.Y, p.Z);
        public static implicit operator Point3d(DPoint3d p) => new Point3d { X = p.X, Y = p.Y, Z = p.Z };
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Range3d
    {
        public Point3d Low;
        public Point3d High;

        public static implicit operator Range3d(DRange3d r) => new Range3d { Low = r.Low, High = r.High };
    }

    public struct Matrix3d
    {
        internal DMatrix3d Value;

        public Matrix3d(DMatrix3d value) { Value = value; }

        public static implicit operator DMatrix3d(Matrix3d m) => m.Value.M == null ? DMatrix3d.Identity : m.Value;
        public static implicit operator Matrix3d(DMatrix3d m) => new Matrix3d(m);
    }

    public struct Transform3d
    {
        internal DTransform3d Value;
        internal bool IsSet;

        public Transform3d(DTransform3d value) { Value = value; IsSet = true; }

        public static implicit operator DTransform3d(Transform3d t) => t.IsSet ? t.Value : DTransform3d.Identity;
        public static implicit operator Transform3d(DTransform3d t) => new Transform3d(t);
    }
}
