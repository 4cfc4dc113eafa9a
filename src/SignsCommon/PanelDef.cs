/*
 * Holds one catalog panel together with the application, class and library of its class. Its text
 * properties start empty rather than null.
 */
using System.Collections.Generic;

namespace SignsCommon
{
    /// <summary>
    /// One panel of the sign catalog (SignPanels/Class/Panel in PELTELIN.Signs.xml).
    /// </summary>
    public class PanelDef
    {
        public string App { get; set; } = string.Empty;
        public string ClassName { get; set; } = string.Empty;
        public string ClassLibrary { get; set; } = string.Empty;
        public string PanelName { get; set; } = string.Empty;
        public string PanelDesc { get; set; } = string.Empty;
        public string PanelBlock { get; set; } = string.Empty;
        /// <summary>
        /// Holds one string per Size element, in document order.
        /// </summary>
        public List<string> Sizes { get; set; } = new List<string>();
    }
}
