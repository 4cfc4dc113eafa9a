/*
 * Holds an XML document, its path, folder and defaults path, and a list of PanelDef. The empty
 * constructor leaves Doc and panelDefs null and the strings empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml;

using Bentley.Interop.MicroStationDGN;
using Dralelin.Properties;
using SignsCommon;

namespace BraviLia
{
    public class PanelDefsFromXml
    {
        public XmlDocument Doc;

        public List<PanelDef> panelDefs;

        public string DocPath = string.Empty;
        public string DocFolder = string.Empty;
        public string DefaultsPath = string.Empty;


        public PanelDefsFromXml()
        {}

    }
}
