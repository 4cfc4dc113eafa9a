/*
 * Runs a locate command that clears the Alignment value on a picked sign post or assembly cell.
 * LocateFilter accepts cell elements. Accept maps the picked interop element to a platform element
 * through its 64-bit ID, tries it as a post and, only when that fails, as an assembly. A failed
 * locate starts the same locate again, so the user can keep picking.
 */
using System;
using System.Windows;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
namespace BraviLia
{
    class RemoveAlignmentName : ILocateCommandEvents
    {

        #region ILocateCommandEvents Members

        public void Accept(Element e, ref Point3d Point, View View)
        {
            try
            {
                // The interop element's 64-bit ID is what FindElementById needs to find the same
                // element in the active model.
                long instanceId = e.ID64;
                ElementId eid = new ElementId(ref instanceId);
                var element = ORDSignsApp.GetActiveDgnModel().FindElementById(eid);

                ORDSignsApp.microstation.MessageCenter.AddMessage("Remove Alignment Name ", "", Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);


                var post = new PostItemType(element);
                if (post.IsValid)
                {
                    ORDSignsApp.microstation.MessageCenter.AddMessage("Remove Alignment Name From Post ", "", Bentley.Interop.MicroStationDGN.MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
                    post.Alignment = String.Empty;
                }
                else
                {
                    // Reached only when the element is not a valid post, so a cell is never
                    // updated as both.
                    var assembly = new AssemblyItemType(element);
                    if (assembly.IsValid)
                    {
                        assembly.Alignment = String.Empty;
                    }

                }

            }

            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the command keeps running.
                ORDSignsApp.LogEx(ex);
            }
        }

        public void LocateFailed()
        {

            // Restarts locating with this same handler instead of ending the command.
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {


            // Non-cell elements leave Accepted as it was passed in.
            if (Element.IsCellElement())
            {
                Accepted = true;
            }

        }

        public void LocateReset()
        {
        }

        #endregion

        #region ILocateCommandEvents Members

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Convert Free");
            ORDSignsApp.microstation.ShowPrompt("Select Panel/Post");


        }

        #endregion

        #region ILocateCommandEvents Members
        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
        #endregion
    }
}
