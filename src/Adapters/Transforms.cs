using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;

namespace Adapters
{
    public static class Transforms
    {
        /// <summary>
        /// The rotation of the view, about the origin: graphics turned by it stay upright in the
        /// view.
        /// </summary>
        public static Transform3d ViewRotation(View view)
        {
            Matrix3d rotation = view.Rotation;
            return Utilities.ComApp.Transform3dFromMatrix3dAndFixedPoint3d(ref rotation, Utilities.ComApp.Point3dZero());
        }
    }
}
