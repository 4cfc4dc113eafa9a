using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;

using Bentley.ECObjects.Instance;
using System;
using System.Linq;

namespace BraviLia
{

    /// <summary>
    /// Locate command that copies the post item type from the first located element to the second.
    /// </summary>
    public class CopyItemTypeTest : ILocateCommandEvents
    {
        IDgnECInstance itemInstance { get; set; }
        int count = 0;
        Element e1, e2;

        public void Accept(Element e, ref Point3d Point, View View)
        {
            try
            {
                // e1 is the source and e2 the target; both are looked up again by ID in the active
                // model, so both must lie in it.
                var f = e1.ID64;
                var el_id = new ElementId(ref f);
                var element = ORDSignsApp.GetActiveDgnModel().FindElementById(el_id);

                var host = new CustomItemHost(element, false);
                itemInstance = host.GetCustomItem("SignITL", "SignPostIT");

                f = e2.ID64;
                el_id = new ElementId(ref f);
                element = ORDSignsApp.GetActiveDgnModel().FindElementById(el_id);

                using (var lib = ItemTypeLibrary.FindByName("SignITL", ORDSignsApp.GetActiveDgnFile()))
                {
                    host = new CustomItemHost(element, false);

                    var g = lib.ItemTypes.FirstOrDefault(a => a.Name == "SignPostIT");

                    // The post item type is applied to the target before its properties are set;
                    // the source must already carry SignPostIT or itemInstance is null and the
                    // catch reports it.
                    IDgnECInstance itemInstanceTo = host.ApplyCustomItem(g);

                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("PayItemNumber").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("PayItemNumber", false, false, false).StringValue;

                    // Each property is written out at once after it is set.
                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("PayItemDescription").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("PayItemDescription", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("UnitOfMeasure").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("UnitOfMeasure", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("AssemblyName").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("AssemblyName", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();



                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("Installation").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("Installation", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();

                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("Mounting").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("Mounting", false, false, false).StringValue;


                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("State").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("State", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();

                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("SignType").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("SignType", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("Option").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("Option", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("BlockName").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("BlockName", false, false, false).StringValue;


                    itemInstanceTo.WriteChanges();


                    ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstanceTo)).GetPropertyValue("Station").StringValue = ((Bentley.ECObjects.Instance.IECValueContainer)(itemInstance)).FindPropertyValue("Station", false, false, false).StringValue;

                    itemInstanceTo.WriteChanges();
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.microstation.MessageCenter.AddMessage("EXCEPTION - Accept " +
                               ex.Message, "", MsdMessageCenterPriority.msdMessageCenterPriorityInfo, false);
            }


        }

        /// <summary>
        /// A failed locate starts the locate again, so the command stays active.
        /// </summary>
        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        /// <summary>
        /// The first element is only stored and not accepted; the second is accepted and triggers
        /// Accept.
        /// </summary>
        public void LocateFilter(Element e, ref Point3d Point, ref bool Accepted)
        {
            if (count == 0)
            {
                e1 = e;
                count++;
                return;
            }

            e2 = e;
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
            // The count is reset, so each start needs two fresh picks.
            count = 0;
            var csd = ORDSignsApp.microstation.CommandState.CreateLocateCriteria(false);
            ORDSignsApp.microstation.CommandState.SetLocateCriteria(csd);
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {

        }
    }

}
