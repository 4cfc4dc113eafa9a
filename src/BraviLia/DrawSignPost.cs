using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's post at a data point.
    /// </summary>
    internal class DrawSignPost : IPrimitiveCommandEvents
    {
        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Place Sign Post");
            ORDSignsApp.microstation.ShowPrompt("Enter data point to place the post");
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            PlacementGuide.DrawSignPosts(ref Point, View, MsdDrawingMode.Normal, ORDSignsApp.microstation);
            // DrawSignPosts clears the flag once the post is written; that ends the command.
            if (!PeltelinSigns.IsPlacementCmd)
            {
                ORDSignsApp.microstation.CommandState.StartDefaultCommand();
            }
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawSignPosts(ref Point, View, DrawMode, ORDSignsApp.microstation);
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
