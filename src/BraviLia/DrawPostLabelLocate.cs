using System;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Locate command that labels a picked post at the picked point with the chosen fields: pay
    /// item, station and state.
    /// </summary>
    internal class DrawPostLabelLocate : ILocateCommandEvents
    {
        /// <summary>The fields to show: the Labels tab hands on its check boxes.</summary>
        internal SignLabelSetting Setting = SignLabel.Setting;

        public void Accept(Element Element, ref Point3d Point, View View)
        {
            try
            {
                long id = Element.ID64;
                SignLabelSetting setting = Setting;
                PeltelinSigns.PostLabelId = id;
                // An unchosen field is null, which leaves its line out of the label.
                PeltelinSigns.PostLabelPayItem = setting.PostPayItem ? PeltelinSigns.GetPostPayItemFromItemTypes(id) : null;
                PeltelinSigns.PostLabelStation = setting.PostStation ? PeltelinSigns.GetPostStationFromItemTypes(id) : null;
                PeltelinSigns.PostLabelState = setting.PostState ? PeltelinSigns.GetPostStateFromItemTypes(id) : null;

                SignLabel.Place(new DrawSignPostLabel().TextNodeElement, Point, View,
                    Dralelin.Properties.Settings.Default.userLabelPostLayer, Element.GraphicGroup, id, LabelItemType.TypePost);
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            // The command stays on to label the next post.
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {
            Accepted = Element.IsCellElement() && SignsItemTypeLibrary.IsPostElement(Element);
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Label Post");
            ORDSignsApp.microstation.ShowPrompt("Select Post");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
