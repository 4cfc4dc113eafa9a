/*
 * A locate command that draws a connector line from a picked sign assembly cell to a picked post
 * cell. LocateFilter steps through datapointcount: at 0 it takes only an assembly cell, after that
 * only a post cell. When the count reaches 2 it accepts the pick. Accept draws the line and then
 * sets the count back to 1, so further posts connect to the same assembly.
 */
using Bentley.Interop.MicroStationDGN;
using mstn = Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    internal class DrawConnector : ILocateCommandEvents
    {
        /// <summary>
        /// Set by the first pick and kept across later Accept calls until Start runs again.
        /// </summary>
        private mstn.CellElement assemblyCellElement;
        private mstn.CellElement postCellElement;
        int datapointcount = 0;

        public void Accept(mstn.Element e, ref mstn.Point3d Point, mstn.View View)
        {
            using (new SuspendElementEventHandler())
            {
                // The using block disposes of SuspendElementEventHandler when drawing ends,
                // including when an exception is thrown. The connector gets the assembly's name
                // and its graphic group.
                var assemblyName = PeltelinSigns.GetAssemblyNameFromAssembly(assemblyCellElement);

                PlacementGuide.DrawConnectorLine(assemblyCellElement, postCellElement, assemblyName, true,
                    assemblyCellElement.GraphicGroup);
            }
            // The locate goes on with the same assembly, so the next post picked is accepted too.
            datapointcount = 1;
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        /// <summary>
        /// Elements that are not cells are ignored. At step 0, a cell that is not an assembly
        /// leaves the count at 0, and at later steps only post cells advance it.
        /// </summary>
        public void LocateFilter(mstn.Element Element, ref mstn.Point3d Point, ref bool Accepted)
        {
            if (Element.IsCellElement())
            {
                if (datapointcount == 0)
                {
                    if (SignsItemTypeLibrary.IsAssemblyElement(Element))
                    {
                        assemblyCellElement = Element.AsCellElement();
                        ORDSignsApp.microstation.ShowPrompt("Select Post");
                        datapointcount++;
                    }
                }
                else if (SignsItemTypeLibrary.IsPostElement(Element))
                {
                    postCellElement = Element.AsCellElement();
                    datapointcount++;
                }

                if (datapointcount == 2)
                {
                    Accepted = true;
                }
            }
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Resets the command to the first step, and the "Select Panel" prompt matches the assembly
        /// check at step 0 of LocateFilter.
        /// </summary>
        public void Start()
        {

            datapointcount = 0;

            var csd = ORDSignsApp.microstation.CommandState.CreateLocateCriteria(false);
            ORDSignsApp.microstation.CommandState.SetLocateCriteria(csd);

            ORDSignsApp.microstation.ShowCommand("Draw Connector");
            ORDSignsApp.microstation.ShowPrompt("Select Panel");
        }

        public void Dynamics(ref mstn.Point3d Point, mstn.View View, mstn.MsdDrawingMode DrawMode)
        {
        }
    }
}
