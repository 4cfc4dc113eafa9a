using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Primitive command that places the current assembly's post at a data point.
    /// </summary>
    internal class DrawSignPost : IPrimitiveCommandEvents
    {
        protected virtual string CommandName => "Place Sign Post";

        protected virtual void Draw(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            PlacementGuide.DrawSignPosts(ref Point, View, DrawMode, ORDSignsApp.microstation);
        }

        public void Start()
        {
            // The post joins the group of, and connects to, the current assembly's own cell.
            Bentley.DgnPlatformNET.Elements.Element assembly = ElementUtility.FindAssemblyByName(PeltelinSigns.CurAssembly.Name);
            ORDSignsApp.Assembly2ConnectCell = assembly == null ? null : ORDSignsApp.microstation.ActiveModelReference.GetElementByID64((long)assembly.ElementId).AsCellElement();
            ORDSignsApp.microstation.ShowCommand(CommandName);
            ORDSignsApp.microstation.ShowPrompt("Enter data point to place the post");
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            Draw(ref Point, View, MsdDrawingMode.Normal);
            // The placement clears the flag once the post is written; that ends the command.
            if (!PeltelinSigns.IsPlacementCmd)
            {
                ORDSignsApp.microstation.CommandState.StartDefaultCommand();
            }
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
