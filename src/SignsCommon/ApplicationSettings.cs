/*
 * Loads the sign catalog XML from the add-in's folder and turns every Panel under SignPanels/Class
 * into a PanelDef that also carries its class's attributes. The same list object is shared with
 * the catalog document object and with SignPanel.PanelDefs, so all three see what the constructor
 * loads. The query methods filter that list, or read States and guide flags from the stored
 * XmlDocument. If loading fails, the error is logged and the document stays null, so the state
 * queries return empty results and UseGuideSign returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace SignsCommon
{
    /// <summary>
    /// The sign catalog PELTELIN.Signs.xml in the add-in's folder. Layout:
    /// States/State (name, level); SignPanels/Class (application, name, library, guide) with
    /// Panel (name, description, block) and its Size elements; SignPosts/Options/
    /// InstallationMethod/Mounting/State/SignType (name each) with Option (name, block_name, pay_name,
    /// pay_item, area_min, area_max, area_min_type, area_max_type, width_min, width_max,
    /// width_min_type, width_max_type).
    /// </summary>
    public class ApplicationSettings
    {
        public const string CatalogFileName = "PELTELIN.Signs.xml";
        public const string DefaultsFileName = "SettingsDefault.xml";

        public List<PanelDef> panelDefs = new List<PanelDef>();
        public PeltelinSignsXmlDoc peltelinXmlDoc = new PeltelinSignsXmlDoc();

        public ApplicationSettings(string appExecutableFolder, AppLogger log)
        {
            // The list is shared before loading begins, so panels added below can be seen through
            // all three references.
            peltelinXmlDoc.panelDefs = panelDefs;
            SignPanel.PanelDefs = panelDefs;
            peltelinXmlDoc.DocFolder = appExecutableFolder;
            peltelinXmlDoc.DocPath = Path.Combine(appExecutableFolder, CatalogFileName);
            peltelinXmlDoc.DefaultsPath = Path.Combine(appExecutableFolder, DefaultsFileName);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(peltelinXmlDoc.DocPath);
                // Doc is set only after Load succeeds, so a missing or malformed file leaves it
                // null.
                peltelinXmlDoc.Doc = doc;

                foreach (XmlElement panelClass in doc.SelectNodes("/*/SignPanels/Class"))
                {
                    foreach (XmlElement panel in panelClass.SelectNodes("Panel"))
                    {
                        panelDefs.Add(new PanelDef
                        {
                            App = panelClass.GetAttribute("application"),
                            ClassName = panelClass.GetAttribute("name"),
                            ClassLibrary = panelClass.GetAttribute("library"),
                            PanelName = panel.GetAttribute("name"),
                            PanelDesc = panel.GetAttribute("description"),
                            PanelBlock = panel.GetAttribute("block"),
                            Sizes = panel.SelectNodes("Size").Cast<XmlNode>().Select(a => a.InnerText).ToList()
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Panels added before a failure stay in the list. When log is null, the error is
                // not written anywhere.
                if (log != null)
                {
                    log.WriteLine("ApplicationSettings: " + log.BuildExceptionMessage(ex).ToString());
                }
            }
        }

        public string DocFolder
        {
            get { return peltelinXmlDoc.DocFolder; }
        }

        public string DefaultsPath
        {
            get { return peltelinXmlDoc.DefaultsPath; }
        }

        public IEnumerable<string> GetApplications()
        {
            // Distinct keeps the order in which values first appear: panels from apps X, Y, X give
            // X, Y.
            return panelDefs.Select(a => a.App).Distinct().ToList();
        }

        public IEnumerable<string> GetClasses(string application)
        {
            return panelDefs.Where(a => a.App == application).Select(a => a.ClassName).Distinct().ToList();
        }

        public IEnumerable<PanelDef> GetPanelNameDefs(string application, string panelClass)
        {
            return panelDefs.Where(a => a.App == application && a.ClassName == panelClass).ToList();
        }

        public IEnumerable<string> GetPanelStates()
        {
            return StateElements().Select(a => a.GetAttribute("name")).ToList();
        }

        /// <summary>
        /// The level name of a state; empty for an unknown state.
        /// </summary>
        public string GetStateLayer(string state)
        {
            // If two states share a name, the first in document order wins.
            XmlElement stateElement = StateElements().FirstOrDefault(a => a.GetAttribute("name") == state);
            return stateElement == null ? string.Empty : stateElement.GetAttribute("level");
        }

        /// <summary>
        /// True for a class marked guide="true": its panels come from the custom guide library.
        /// </summary>
        public bool UseGuideSign(string panelClass)
        {
            if (peltelinXmlDoc.Doc == null)
            {
                return false;
            }
            // A missing guide attribute reads as empty and so gives false, and ToLower lets "True"
            // or "TRUE" count as true.
            return peltelinXmlDoc.Doc.SelectNodes("/*/SignPanels/Class").Cast<XmlElement>()
                .Any(a => a.GetAttribute("name") == panelClass && a.GetAttribute("guide").ToLower() == "true");
        }

        private IEnumerable<XmlElement> StateElements()
        {
            if (peltelinXmlDoc.Doc == null)
            {
                return Enumerable.Empty<XmlElement>();
            }
            return peltelinXmlDoc.Doc.SelectNodes("/*/States/State").Cast<XmlElement>();
        }
    }
}
