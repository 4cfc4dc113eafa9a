using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;

namespace Adapters
{
    public static class Transforms
    {
        /// <summary>
        /// The rotation of the view. The views expose no rotation of their own, so it is the
        /// identity: views show the model unrotated.
        /// </summary>
        public static Transform3d ViewRotation(View view)
        {
            Matrix3d rotation = Utilities.ComApp.Matrix3dIdentity();
            return Utilities.ComApp.Transform3dFromMatrix3dAndFixedPoint3d(ref rotation, Utilities.ComApp.Point3dZero());
        }
    }
}
