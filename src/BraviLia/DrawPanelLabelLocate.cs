using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Locate command that labels a picked panel, or the panel of a picked assembly under the
    /// picked point, with the chosen fields: name, size and state.
    /// </summary>
    internal class DrawPanelLabelLocate : ILocateCommandEvents
    {
        /// <summary>The fields to show: the Labels tab hands on its check boxes.</summary>
        internal SignLabelSetting Setting = SignLabel.Setting;

        public void Accept(Element Element, ref Point3d Point, View View)
        {
            try
            {
                long id = Element.ID64;
                bool isAssembly = SignsItemTypeLibrary.IsAssemblyElement(Element);
                Element panel = isAssembly ? PanelAtPoint(Element.AsCellElement(), Point) : Element;
                long panelId = panel == null ? id : panel.ID64;

                SignLabelSetting setting = Setting;
                PeltelinSigns.PanelLabelId = id;
                PeltelinSigns.PanelLabelName = setting.PanelName ? PeltelinSigns.GetPanelNameFromItemTypes(panelId) : null;
                PeltelinSigns.PanelLabelSize = setting.PanelSize ? PeltelinSigns.GetPanelSizeFromItemTypes(panelId) : null;
                PeltelinSigns.PanelLabelState = setting.PanelState ? PeltelinSigns.GetPanelStateFromItemTypes(panelId) : null;

                List<string> lines = new List<string>();
                foreach (string value in new[] { PeltelinSigns.PanelLabelName, PeltelinSigns.PanelLabelSize, PeltelinSigns.PanelLabelState })
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        lines.Add(value);
                    }
                }

                // The label joins the assembly's graphic group; a panel's group is its assembly's.
                int graphicGroup = Element.GraphicGroup;
                if (!isAssembly)
                {
                    var parent = ElementUtility.FindElementById(id)?.ParentElement;
                    if (parent != null)
                    {
                        graphicGroup = (int)ElementUtility.GetGraphicGroupNumber(parent);
                    }
                }

                SignLabel.Place(SignLabel.CreateTextNode(lines), Point, View,
                    Dralelin.Properties.Settings.Default.userLabelPanelLayer, graphicGroup, id, LabelItemType.TypePanel);
            }
            catch (Exception ex)
            {
                ORDSignsApp.LogEx(ex);
            }
            // The command stays on to label the next panel.
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        /// <summary>
        /// The panel cell of the assembly whose range holds the point in XY, else its first panel
        /// cell; null when it has none.
        /// </summary>
        static Element PanelAtPoint(CellElement assemblyCell, Point3d point)
        {
            Element first = null;
            ElementEnumerator subElements = assemblyCell.GetSubElements();
            subElements.Reset();
            while (subElements.MoveNext())
            {
                Element sub = subElements.Current;
                if (!sub.IsCellElement())
                {
                    continue;
                }
                if (first == null)
                {
                    first = sub;
                }
                Range3d range = sub.Range;
                if (point.X >= range.Low.X && point.X <= range.High.X && point.Y >= range.Low.Y && point.Y <= range.High.Y)
                {
                    return sub;
                }
            }
            return first;
        }

        public void LocateFailed()
        {
            ORDSignsApp.microstation.CommandState.StartLocate(this);
        }

        public void LocateFilter(Element Element, ref Point3d Point, ref bool Accepted)
        {
            // An assembly cell or one of its panel cells.
            Accepted = Element.IsCellElement() && (SignsItemTypeLibrary.IsAssemblyElement(Element) || new PanelItemType(Element).IsValid);
        }

        public void LocateReset()
        {
        }

        public void Cleanup()
        {
        }

        public void Start()
        {
            ORDSignsApp.microstation.ShowCommand("Label Panel");
            ORDSignsApp.microstation.ShowPrompt("Select Panel");
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
        }
    }
}
