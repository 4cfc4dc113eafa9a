// Stand-in for the CAD host's API (Bentley.Interop.MicroStationDGN), written from the add-in's
// calls: the enumerations, with members in each spelling the add-in uses.
namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdDrawingMode
    {
        Normal = 0,
        msdDrawingModeNormal = 0,
        msdDrawingModeErase = 1,
        /// <summary>Dynamics: drawn while the cursor moves, not kept.</summary>
        Temporary = 2,
    }

    public enum MsdConversionMode
    {
        msdConversionModeDefault = 0,
        msdConversionModeNormal = 1,
        msdConversionModePrompt = 2,
        NoOverwrite = 3,
    }

    public enum MsdMessageCenterPriority
    {
        msdMessageCenterPriorityInfo = 0,
    }

    public enum MsdFillMode
    {
        NotFilled = 0,
    }

    /// <summary>The stored justification (TextStyleData.Justification, ElementData.Justification)
    /// holds these values.</summary>
    public enum MsdTextJustification
    {
        msdTextJustificationLeftTop = 0,
        msdTextJustificationLeftCenter = 1,
        msdTextJustificationLeftBottom = 2,
        msdTextJustificationCenterTop = 3,
        msdTextJustificationCenterCenter = 4,
        msdTextJustificationCenterBottom = 5,
    }
}
