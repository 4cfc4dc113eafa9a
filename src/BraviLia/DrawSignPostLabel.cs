using System.Collections.Generic;
using System.Linq;
using Adapters;
using Bentley.Interop.MicroStationDGN;

namespace BraviLia
{
    /// <summary>
    /// Post label text from PeltelinSigns.PostLabelPayItem, PostLabelStation and PostLabelState,
    /// one line each. A null value leaves its line out; an empty station reads "STA. N/A".
    /// </summary>
    internal class DrawSignPostLabel
    {
        public TextNodeElement TextNodeElement
        {
            get
            {
                List<string> lines = new List<string>();
                if (!string.IsNullOrEmpty(PeltelinSigns.PostLabelPayItem))
                {
                    lines.Add(PeltelinSigns.PostLabelPayItem);
                }
                // Same station line as ElementUtility.UpdatePostLabelStation writes.
                if (PeltelinSigns.PostLabelStation != null)
                {
                    lines.Add($"STA. {(string.IsNullOrEmpty(PeltelinSigns.PostLabelStation) ? "N/A" : PeltelinSigns.PostLabelStation)}");
                }
                if (!string.IsNullOrEmpty(PeltelinSigns.PostLabelState))
                {
                    lines.Add(PeltelinSigns.PostLabelState);
                }
                return SignLabel.CreateTextNode(lines);
            }
        }
    }

    /// <summary>
    /// What the label commands share: the label setting, the text node and its placement with
    /// SignLabelIT and, when shapes are on, the shape with SignShapesIT.
    /// </summary>
    internal static class SignLabel
    {
        /// <summary>
        /// The first label style from SettingsLabel.xml; with none loaded, every field and no
        /// shape.
        /// </summary>
        internal static SignLabelSetting Setting
        {
            get
            {
                SignLabelSetting setting = PeltelinSigns.labelSettings?.SignLabelSettings?.FirstOrDefault();
                if (setting == null)
                {
                    setting = new SignLabelSetting { PanelName = true, PanelSize = true, PanelState = true, PostPayItem = true, PostStation = true, PostState = true };
                }
                return setting;
            }
        }

        /// <summary>
        /// A text node at the origin in the active text style, one line per entry.
        /// </summary>
        internal static TextNodeElement CreateTextNode(IEnumerable<string> lines)
        {
            Application app = ORDSignsApp.microstation;
            TextNodeElement node = app.CreateTextNodeElement1(null, app.Point3dZero(), app.Matrix3dIdentity());
            foreach (string line in lines)
            {
                node.AddTextLine(line);
            }
            return node;
        }

        /// <summary>
        /// Scales the node to the annotation scale, turns it with the view, moves it to the point
        /// and adds it on the level in the graphic group of the labelled element; then attaches
        /// SignLabelIT (Id, HasShape "True"/"False", Type) and draws the shape when shapes are on.
        /// </summary>
        internal static TextNodeElement Place(TextNodeElement node, Point3d point, View view, string levelName, int graphicGroup, long labelledId, string type)
        {
            Application app = ORDSignsApp.microstation;
            node.Transform(app.Transform3dFromMatrix3dAndFixedPoint3d(app.Matrix3dFromScale(PeltelinSigns.GetAnnoScale), app.Point3dZero()));
            node.Transform(Transforms.ViewRotation(view));
            node.Transform(app.Transform3dFromPoint3d(ref point));
            Level level = app.ActiveDesignFile.Levels.Find(levelName);
            if (level != null)
            {
                node.Level = level;
            }
            node.GraphicGroup = graphicGroup;
            app.ActiveModelReference.AddElement(node);

            bool shapes = Setting.Shapes;
            new LabelItemType(node).Attach(labelledId.ToString(), shapes ? "True" : "False", type);
            if (shapes)
            {
                CellElement shape = new LabelShapes(node, type).LabelCell;
                if (shape != null)
                {
                    if (level != null)
                    {
                        shape.Level = level;
                    }
                    shape.GraphicGroup = graphicGroup;
                    app.ActiveModelReference.AddElement(shape);
                    new ShapeItemType(shape).Attach(node.ID64.ToString());
                }
            }
            return node;
        }
    }
}
