using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SignsCommon
{
    /// <summary>
    /// A sign assembly: its panels and its post. Structure is one of "Panel and Post", "Panel Only",
    /// "Panel and Post Combined" (offered as "Panel Post Combined" by the assembly form) and
    /// "Post Only". A combined assembly carries its post in the panel cell, so it is neither
    /// panel-only nor placed with a separate post.
    /// </summary>
    public class SignAssembly
    {
        private bool combined;

        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Structure { get; set; } = string.Empty;

        public bool Combined
        {
            get
            {
                return combined || Structure == "Panel and Post Combined" || Structure == "Panel Post Combined";
            }
            set
            {
                combined = value;
            }
        }

        public DateTime CreatedTime { get; set; }
        public List<SignPanel> Panels { get; set; } = new List<SignPanel>();
        public SignPost Post { get; set; } = new SignPost();

        public bool IsPanelOnly
        {
            get { return Structure == "Panel Only"; }
        }

        public bool IsPostOnly
        {
            get { return Structure == "Post Only"; }
        }

        public bool IsPanelAndPost
        {
            get { return Structure == "Panel and Post"; }
        }

        /// <summary>
        /// Square feet, the sum of the panel areas.
        /// </summary>
        public double Area
        {
            get { return Panels.Sum(a => a.Area); }
        }

        /// <summary>
        /// Inches, the widest row: the sum of the panel widths of one row on one face.
        /// </summary>
        public double Width
        {
            get
            {
                double width = 0;
                foreach (var row in Panels.GroupBy(a => new { a.Front, a.Row }))
                {
                    double rowWidth = 0;
                    foreach (SignPanel panel in row)
                    {
                        double panelWidth, panelHeight;
                        if (SignPanel.TryParseSize(panel.PanelSize, out panelWidth, out panelHeight))
                        {
                            rowWidth += panelWidth;
                        }
                    }
                    width = Math.Max(width, rowWidth);
                }
                return width;
            }
        }

        public SignAssembly Copy()
        {
            SignAssembly copy = (SignAssembly)MemberwiseClone();
            copy.Panels = Panels.Select(a => a.Copy()).ToList();
            copy.Post = Post.Copy();
            return copy;
        }

        /// <summary>
        /// Writes the assembly to the assembly folder (setting userBrowse) as "name.xml".
        /// </summary>
        public void XMLSave(SignAssembly assembly)
        {
            try
            {
                string path = Path.Combine(Dralelin.Properties.Settings.Default.userBrowse, assembly.Name + ".xml");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (StreamWriter writer = new StreamWriter(path))
                {
                    new XmlSerializer(typeof(SignAssembly)).Serialize(writer, assembly);
                }
                AppLogger.Log("SignAssembly - XMLSave: " + path);
            }
            catch (Exception ex)
            {
                AppLogger.LogEx(ex);
            }
        }

        /// <summary>
        /// Reads an assembly written by XMLSave; null when the file cannot be read.
        /// </summary>
        public static SignAssembly XMLOpen(string path, bool loadSettings)
        {
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return (SignAssembly)new XmlSerializer(typeof(SignAssembly)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogEx(ex);
            }
            return null;
        }
    }
}
