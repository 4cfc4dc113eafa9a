// Stand-in for the CAD host's API, written from the add-in's calls (not the real host): unit
// settings of the design file, and two namespaces the add-in imports without using a type of them.
using Bentley.StandIn;

namespace Bentley.CifNET.Formatting
{
    public static class FormatSettingsConstants
    {
        public static double GetMasterUnitsToMeters()
        {
            return Host.File.MasterUnitsToMeters;
        }
    }
}

namespace Bentley.CifNET.SDK.PropertyPrecision
{
    // Placeholder: PlacementGuide.cs imports this namespace but uses none of its types; a
    // namespace exists only with a type in it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace Bentley.DgnDisplayNET
{
    // Placeholder: PlacementGuide.cs imports this namespace but uses none of its types; a
    // namespace exists only with a type in it.
    internal static class NamespacePlaceholder
    {
    }
}
