/*
 * Holds one sign panel's data in a form the XML serializer can save, with the host geometry fields
 * marked XmlIgnore. Setting Location also splits a valid code into Front, Row and Column.
 * BlockName and BlockLibrary take an explicit value first and otherwise fall back to the catalog
 * entry found in the static PanelDefs list. Area comes from the PanelSize text through
 * TryParseSize and TryParseLength. Copy returns a panel whose field arrays are separate from the
 * original's.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace SignsCommon
{
    /// <summary>
    /// One panel of a sign assembly. Location is the grid cell of the assembly, "F" or "B" (front
    /// or back) then the row and column digits, e.g. "F12"; setting it sets Front, Row and Column.
    /// PanelSize is width x height in inches, e.g. 36"x30" (feet with ', e.g. 3'x2'6").
    /// </summary>
    public class SignPanel
    {
        /// <summary>
        /// ClearFields walks exactly this many entries of Fields and FieldsUsed, so arrays assigned
        /// with fewer entries make it throw IndexOutOfRangeException.
        /// </summary>
        public const int FieldCount = 6;

        private string location = string.Empty;

        public string AssemblyName { get; set; } = string.Empty;
        public string Application { get; set; } = string.Empty;
        public string PanelClass { get; set; } = string.Empty;
        public string PanelName { get; set; } = string.Empty;
        public string PanelDescription { get; set; } = string.Empty;
        public string PanelNameDesc { get; set; } = string.Empty;
        public string PanelSize { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public bool Front { get; set; } = true;
        public int Row { get; set; }
        public int Column { get; set; }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                // Only a three-character code of F or B followed by two digits updates Front, Row
                // and Column. Any other value, such as null, "F1", "G12" or "F123", is stored but
                // leaves the earlier Front, Row and Column as they were. For example, "B23" gives
                // Front false, Row 2 ('2' - '0') and Column 3.
                if (value != null && value.Length == 3 && (value[0] == 'F' || value[0] == 'B') && char.IsDigit(value[1]) && char.IsDigit(value[2]))
                {
                    Front = value[0] == 'F';
                    Row = value[1] - '0';
                    Column = value[2] - '0';
                }
            }
        }

        /// <summary>
        /// The catalog's panel definitions, set by ApplicationSettings.
        /// </summary>
        internal static List<PanelDef> PanelDefs { get; set; } = new List<PanelDef>();

        private string blockName = string.Empty;
        private string blockLibrary = string.Empty;

        /// <summary>
        /// Block and library come from the catalog definition of Application, PanelClass and
        /// PanelName unless set; the assembly form sets only those three.
        /// </summary>
        public string BlockName
        {
            // A non-empty explicit value wins. Setting null or an empty string brings back the
            // catalog lookup, which gives an empty string when no definition matches.
            get { return blockName.Length > 0 ? blockName : (Def == null ? string.Empty : Def.PanelBlock); }
            set { blockName = value ?? string.Empty; }
        }

        public string BlockLibrary
        {
            get { return blockLibrary.Length > 0 ? blockLibrary : (Def == null ? string.Empty : Def.ClassLibrary); }
            set { blockLibrary = value ?? string.Empty; }
        }

        private PanelDef Def
        {
            // Returns the first definition whose App, ClassName and PanelName all equal this
            // panel's values, compared case-sensitively, or null when none match. The list is
            // searched again on every read of BlockName or BlockLibrary.
            get { return PanelDefs.FirstOrDefault(a => a.App == Application && a.ClassName == PanelClass && a.PanelName == PanelName); }
        }

        public string PayName { get; set; } = string.Empty;
        public string PayItem { get; set; } = string.Empty;
        public string PanelOnlyPayItem { get; set; } = string.Empty;
        public string Units { get; set; } = string.Empty;

        /// <summary>
        /// Starts with FieldCount empty strings to match FieldsUsed, whose entries start false.
        /// </summary>
        public string[] Fields { get; set; } = new string[] { "", "", "", "", "", "" };
        public bool[] FieldsUsed { get; set; } = new bool[FieldCount];

        /// <summary>
        /// XmlIgnore leaves these host types out of the XML, so a deserialized panel has their
        /// default values.
        /// </summary>
        [XmlIgnore]
        public Bentley.Interop.MicroStationDGN.Range3d BlockExtents { get; set; }

        [XmlIgnore]
        public Bentley.Interop.MicroStationDGN.Point3d BlockPlacementPoint { get; set; }

        [XmlIgnore]
        public Bentley.GeometryNET.DPoint3d BlockPlacementPointNet { get; set; }

        /// <summary>
        /// Square feet, from PanelSize; 0 when the size cannot be read.
        /// </summary>
        public double Area
        {
            get
            {
                double width, height;
                if (!TryParseSize(PanelSize, out width, out height))
                {
                    return 0;
                }
                // Width and height are in inches, and 144 square inches make a square foot. For
                // example, 36"x30" gives 36 * 30 / 144 = 7.5.
                return width * height / 144.0;
            }
        }

        public void ClearFields()
        {
            for (int i = 0; i < FieldCount; i++)
            {
                Fields[i] = string.Empty;
                FieldsUsed[i] = false;
            }
        }

        public SignPanel Copy()
        {
            // MemberwiseClone shares the array references, so both arrays are cloned here;
            // otherwise ClearFields on the copy would also clear the original. PanelDefs is static
            // and stays shared.
            SignPanel copy = (SignPanel)MemberwiseClone();
            copy.Fields = (string[])Fields.Clone();
            copy.FieldsUsed = (bool[])FieldsUsed.Clone();
            return copy;
        }

        /// <summary>
        /// Reads "W x H" in inches: 36"x30", 36x30 or 3'x2'6".
        /// </summary>
        internal static bool TryParseSize(string size, out double width, out double height)
        {
            width = 0;
            height = 0;
            if (string.IsNullOrWhiteSpace(size))
            {
                return false;
            }
            // Lowercasing lets "X" separate the sides too. Exactly one x is needed, so "36x30x2"
            // (three parts) fails.
            string[] parts = size.ToLower().Split('x');
            if (parts.Length != 2)
            {
                return false;
            }
            // Both sides must parse. When the second fails, width may already hold a value, so
            // callers rely only on the return value.
            return TryParseLength(parts[0], out width) && TryParseLength(parts[1], out height);
        }

        private static bool TryParseLength(string text, out double inches)
        {
            inches = 0;
            text = text.Trim();
            double feet = 0;
            // Text before the first apostrophe is feet. What follows it, with double quotes
            // removed, is inches.
            int footMark = text.IndexOf('\'');
            if (footMark >= 0)
            {
                if (!double.TryParse(text.Substring(0, footMark), NumberStyles.Float, CultureInfo.InvariantCulture, out feet))
                {
                    return false;
                }
                text = text.Substring(footMark + 1).Trim();
            }
            text = text.Replace("\"", "").Trim();
            // InvariantCulture with NumberStyles.Float accepts "2.5" but rejects "2,5". An empty
            // remainder is allowed, so "3'" reads as 36 inches.
            if (text.Length > 0 && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out inches))
            {
                return false;
            }
            // For 2'6", feet is 2 and the remaining "6" gives 6 inches, so the result is 6 + 24 =
            // 30.
            inches += 12 * feet;
            // False when neither a feet part nor an inch number was present, for example for "\""
            // alone.
            return footMark >= 0 || text.Length > 0;
        }
    }
}
