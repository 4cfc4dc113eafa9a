using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's post beside the selected alignment
    /// (PeltelinSigns.AlignmentSelection) at a data point, with its station.
    /// </summary>
    internal class DrawPostAlignment : DrawSignPost
    {
        protected override string CommandName => "Place Sign Post Along Alignment";

        protected override void Draw(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawPostAlignment(ref Point, View, DrawMode, ORDSignsApp.microstation);
        }
    }
}
