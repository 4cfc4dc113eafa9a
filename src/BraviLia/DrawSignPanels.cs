using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's panels at a data point; the cell
    /// follows the cursor until then.
    /// </summary>
    internal class DrawSignPanels : IPrimitiveCommandEvents
    {
        protected virtual string CommandName => "Place Sign Panels";

        protected virtual void Draw(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawSignPanel(ref Point, View, DrawMode, ORDSignsApp.microstation);
        }

        public void Start()
        {
            // The assembly cell is built once; PlacementGuide clones it for each redraw.
            PlacementGuide.AssemblyCell = new BuildSignCells().BuildAssemblyCell(PeltelinSigns.CurAssembly);
            ORDSignsApp.microstation.ShowCommand(CommandName);
            ORDSignsApp.microstation.ShowPrompt("Enter data point to place the assembly");
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            Draw(ref Point, View, MsdDrawingMode.Normal);
            // One assembly is placed per command.
            PeltelinSigns.IsPlacementCmd = false;
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            Draw(ref Point, View, DrawMode);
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
