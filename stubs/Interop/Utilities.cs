// Stand-in for the CAD host's API (Bentley.MstnPlatformNET.InteropServices), written from the
// add-in's calls: the COM-style application.
namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        /// <summary>The one Application; it follows the host's open design file.</summary>
        public static Bentley.Interop.MicroStationDGN.Application ComApp => Bentley.StandIn.Interop.ApplicationClass.Instance;
    }
}
