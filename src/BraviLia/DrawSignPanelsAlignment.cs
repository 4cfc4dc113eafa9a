using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's panels beside the selected alignment
    /// (PeltelinSigns.AlignmentSelection), turned to it, at a data point.
    /// </summary>
    internal class DrawSignPanelsAlignment : IPrimitiveCommandEvents
    {
        public void Start()
        {
            PlacementGuide.AssemblyCell = new BuildSignCells().BuildAssemblyCell(PeltelinSigns.CurAssembly);
            ORDSignsApp.microstation.ShowCommand("Place Sign Panels Along Alignment");
            ORDSignsApp.microstation.ShowPrompt("Enter data point to place the assembly");
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            PlacementGuide.DrawSignPanelArray(ref Point, View, MsdDrawingMode.Normal, ORDSignsApp.microstation);
            // One assembly is placed per command.
            PeltelinSigns.IsPlacementCmd = false;
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawSignPanelArray(ref Point, View, DrawMode, ORDSignsApp.microstation);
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
