/*
 * A two-pick locate command that copies a fixed set of string properties from the "SignPostIT"
 * item on one element onto a new "SignPostIT" item on another. LocateFilter stores the first
 * candidate as the source without accepting it, then stores the next candidate as the target and
 * accepts it. Accept then runs and finds both elements again by ID in the active model through the
 * DgnPlatform API. It applies the item type to the target and copies eleven properties, writing
 * changes after each one. Any exception is reported to the message center and is not rethrown.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;

using Bentley.ECObjects.Instance;
using System;
using System.Linq;

namespace BraviLia
{

    public class CopyItemTypeTest : ILocateCommandEvents
    {
        /// <summary>
        /// Item instance read from the source element in Accept; the copy reads every source value
        /// from it.
        /// </summary>
        IDgnECInstance itemInstance { get; set; }
        /// <summary>
        /// Is 0 until the first locate candidate arrives and 1 after that; Start sets it back to 0
        /// so each run picks a new source.
        /// </summary>
        int count = 0;
        Element sourceElement, targetElement;

        public void Accept(Element e, ref Point3d Point, View View)
        {
            try
            {
                // Both picks are looked up again by ID in the active model, so both must lie in
                // it.
                var id64 = sourceElement.ID64;
                var elementId = new ElementId(ref id64);
                var element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);

                var host = new CustomItemHost(element, false);
                itemInstance = host.GetCustomItem("SignITL", "SignPostIT");

                id64 = targetElement.ID64;
                elementId = new ElementId(ref id64);
                element = ORDSignsApp.GetActiveDgnModel().FindElementById(elementId);

                // The library is found by name in the active file, and the using block disposes of
                // it once the copy finishes.
                using (var lib = ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile()))
                {
                    host = new CustomItemHost(element, false);

                    // Takes the first item type in the library whose name is exactly "SignPostIT".
                    var postItemType = lib.ItemTypes.FirstOrDefault(a => a.Name == "SignPostIT");

                    IDgnECInstance itemInstanceTo = host.ApplyCustomItem(postItemType);

                    // Each property follows the same pattern: find it on the source, assign its
                    // string to the target, then call WriteChanges. Adding a property means adding
                    // one more such pair.
                    itemInstanceTo.GetPropertyValue("PayItemNumber").StringValue = itemInstance.FindPropertyValue("PayItemNumber", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("PayItemDescription").StringValue = itemInstance.FindPropertyValue("PayItemDescription", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("UnitOfMeasure").StringValue = itemInstance.FindPropertyValue("UnitOfMeasure", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("AssemblyName").StringValue = itemInstance.FindPropertyValue("AssemblyName", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();



                    itemInstanceTo.GetPropertyValue("Installation").StringValue = itemInstance.FindPropertyValue("Installation", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();

                    itemInstanceTo.GetPropertyValue("Mounting").StringValue = itemInstance.FindPropertyValue("Mounting", false, false, false).StringValue;


                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("State").StringValue = itemInstance.FindPropertyValue("State", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();

                    itemInstanceTo.GetPropertyValue("SignType").StringValue = itemInstance.FindPropertyValue("SignType", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("Option").StringValue = itemInstance.FindPropertyValue("Option", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("BlockName").StringValue = itemInstance.FindPropertyValue("BlockName", false, false, false).StringValue;


                    itemInstanceTo.WriteChanges();


                    itemInstanceTo.GetPropertyValue("Station").StringValue = itemInstance.FindPropertyValue("Station", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown at info priority and the locate is not restarted.
                ORDSignsApp.microstation.MessageCenter.AddMessage("EXCEPTION - Accept " +
                               ex.Message, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
            }


        }

        /// <summary>
        /// Restarts the locate with this same object, so count and any stored source carry over.
        /// </summary>
        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        /// <summary>
        /// The first call only records the source and returns with Accepted unset, so locating
        /// continues. Every later call overwrites the target and accepts, which leads to Accept.
        /// Neither pick is checked for its type here.
        /// </summary>
        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            if (count == 0)
            {
                sourceElement = e;
                count++;
                return;
            }

            targetElement = e;
            Accepted = true;
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            count = 0;
            // Installs new locate criteria from CreateLocateCriteria(false) before picking begins.
            var csd = ORDSignsApp.microstation.CommandState.CreateLocateCriteria(false);
            ORDSignsApp.microstation.CommandState.SetLocateCriteria(csd);
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {

        }
    }

}
