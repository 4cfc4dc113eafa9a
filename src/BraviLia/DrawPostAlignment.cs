using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's post beside the selected alignment
    /// (PeltelinSigns.AlignmentSelection) at a data point, with its station.
    /// </summary>
    internal class DrawPostAlignment : IPrimitiveCommandEvents
    {
        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Place Sign Post Along Alignment");
            ORDSignsApp.microstation.ShowPrompt("Enter data point to place the post");
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            PlacementGuide.DrawPostAlignment(ref Point, View, MsdDrawingMode.Normal, ORDSignsApp.microstation);
            // DrawPostAlignment clears the flag once the post is written; that ends the command.
            if (!PeltelinSigns.IsPlacementCmd)
            {
                ORDSignsApp.microstation.CommandState.StartDefaultCommand();
            }
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawPostAlignment(ref Point, View, DrawMode, ORDSignsApp.microstation);
        }

        public void Reset()
        {
            PeltelinSigns.IsPlacementCmd = false;
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
            PeltelinSigns.IsPlacementCmd = false;
        }
    }
}
