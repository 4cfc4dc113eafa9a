using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's panels beside the selected alignment
    /// (PeltelinSigns.AlignmentSelection), turned to it, at a data point.
    /// </summary>
    internal class DrawSignPanelsAlignment : DrawSignPanels
    {
        protected override string CommandName => "Place Sign Panels Along Alignment";

        protected override void Draw(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawSignPanelArray(ref Point, View, DrawMode, ORDSignsApp.microstation);
        }
    }
}
