using System;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Locate command that picks an alignment line or arc, selects it and its alignment, then
    /// starts post placement along it.
    /// </summary>
    internal class DrawPostAlignmentLocate : ILocateCommandEvents
    {
        public void Accept(Element Element, ref Point3d Point, View View)
        {
            try
            {
                DSPAlignmentLocate.SelectAlignment(Element, Point);
                ORDSignsApp.microstation.CommandState.StartPrimitive(new DrawPostAlignment());
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {
            // Only lines and arcs chain into an alignment selection.
            Accepted = Element.IsLineElement() || Element.IsArcElement();
        }

        public void LocateReset()
        {
            PeltelinSigns.IsPlacementCmd = false;
            ORDSignsApp.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Place Sign Post Along Alignment");
            ORDSignsApp.microstation.ShowPrompt("Select Alignment");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
