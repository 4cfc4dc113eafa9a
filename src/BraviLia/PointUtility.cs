/*
 * Copies a DPoint3d's X, Y and Z into a new interop Point3d, for calls that take that type.
 */
using Bentley.GeometryNET;

namespace BraviLia
{
    public class PointUtility
    {
        public static Bentley.Interop.MicroStationDGN.Point3d ConvertNetPoint3dToComPoint3d(DPoint3d pt)
        {
            var p = new Bentley.Interop.MicroStationDGN.Point3d();
            p.X = pt.X;
            p.Y = pt.Y;
            p.Z = pt.Z;
            return p;
        }
    }
}
