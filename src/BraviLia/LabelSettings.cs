/*
 * Keeps the sign label settings both in memory and in SettingsLabel.xml in the folder given by
 * ApplicationFolders.AppExecutable. The constructor reads each child of the XML root into a
 * SignLabelSetting and fills the observable collection. SaveSetting replaces or adds one entry by
 * Name, then rewrites the whole file from the collection, so a successful save leaves the file
 * matching the collection's order. Both methods use the same element layout (Name, General, Panel,
 * Post), which must stay in step between them. Errors in either path are logged and not thrown to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SignsCommon;

namespace BraviLia
{
    /// <summary>
    /// One named label style. Name is the key SaveSetting matches on, and each group of properties
    /// maps to the General, Panel or Post element of one XML entry.
    /// </summary>
    public class SignLabelSetting
    {
        public string Name { get; set; }
        public bool Shapes { get; set; }
        public bool Group { get; set; }
        public string Drag { get; set; }
        public string Style { get; set; }

        public bool PanelName { get; set; }
        public bool PanelSize { get; set; }
        public bool PanelState { get; set; }
        public string PanelLayer { get; set; }
        public double PanelSpacing { get; set; }

        public bool PostPayItem { get; set; }
        public bool PostStation { get; set; }
        public bool PostState { get; set; }
        public string PostLayer { get; set; }
        public double PostSpacing { get; set; }
    }

    public class LabelSettings
    {
        /// <summary>
        /// The constructor creates this collection first, so it is empty rather than null when the
        /// file can't be read.
        /// </summary>
        private ObservableCollection<SignLabelSetting> signLabelSettings;
        public ObservableCollection<SignLabelSetting> SignLabelSettings
        {
            get
            {
                return signLabelSettings;
            }
            set
            {
                // Replacing the whole collection raises PropertyChanged, but adding to or removing
                // from the collection does not raise this event.
                signLabelSettings = value;
                NotifyPropertyChanged("SignLabelSettings");
            }
        }

        public LabelSettings()
        {
            try
            {
                signLabelSettings = new ObservableCollection<SignLabelSetting>();
                XDocument xLabelStyleSet = null;
                string xmlFilePath = new ApplicationFolders { AssemblyLocation = GetType().Assembly.Location }.AppExecutable + "\\SettingsLabel.xml";
                try
                {
                    xLabelStyleSet = XDocument.Load(xmlFilePath);
                }
                catch (Exception e)
                {
                    ORDSignsApp.Log("LabelSettings.cs - LabelSettings: " + e.Message);
                    // If the file is missing or is not valid XML, the collection stays empty and
                    // the error is only logged.
                    return;
                }

                XElement xRoot = xLabelStyleSet.Root;
                if (null == xRoot)
                {
                    return;
                }

                // Each child element of the root counts as one entry, whatever its tag.
                // SaveSetting writes these entries as LabelSetting.
                foreach (XElement labelSetElement in xRoot.Elements())
                {
                    SignLabelSetting labelSetting = new SignLabelSetting();
                    // If a child element is missing, Element returns null and .Value throws. The
                    // outer catch logs this, so entries added before this one are kept, and this
                    // entry and all later ones are dropped.
                    labelSetting.Name = labelSetElement.Element("Name").Value;

                    XElement xGeneral = labelSetElement.Element("General");
                    // Only the text "true", in any letter case, gives true. Any other text, such
                    // as "1" or "yes", gives false.
                    labelSetting.Shapes = xGeneral.Element("Shapes").Value.ToLower() == "true";
                    labelSetting.Group = xGeneral.Element("Group").Value.ToLower() == "true";
                    labelSetting.Drag = xGeneral.Element("Drag").Value;
                    labelSetting.Style = xGeneral.Element("Style").Value;

                    XElement xPanel = labelSetElement.Element("Panel");
                    labelSetting.PanelName = xPanel.Element("Name").Value.ToLower() == "true";
                    labelSetting.PanelSize = xPanel.Element("Size").Value.ToLower() == "true";
                    labelSetting.PanelState = xPanel.Element("State").Value.ToLower() == "true";
                    labelSetting.PanelLayer = xPanel.Element("Layer").Value;
                    // A missing or non-numeric Spacing throws, which stops loading at this entry.
                    // SaveSetting writes it in the invariant culture.
                    labelSetting.PanelSpacing = double.Parse(xPanel.Element("Spacing").Value, System.Globalization.CultureInfo.InvariantCulture);

                    XElement xPost = labelSetElement.Element("Post");
                    labelSetting.PostPayItem = xPost.Element("PayItem").Value.ToLower() == "true";
                    labelSetting.PostStation = xPost.Element("Station").Value.ToLower() == "true";
                    labelSetting.PostState = xPost.Element("State").Value.ToLower() == "true";
                    labelSetting.PostLayer = xPost.Element("Layer").Value;
                    labelSetting.PostSpacing = double.Parse(xPost.Element("Spacing").Value, System.Globalization.CultureInfo.InvariantCulture);

                    signLabelSettings.Add(labelSetting);
                }
            }
            catch (Exception ex)
            {
                ORDSignsApp.Log("LabelSettings - LabelSettings: " + ex.Message);
            }
        }

        public void SaveSetting(SignLabelSetting setting)
        {
            try
            {
                // The Name match is exact and case-sensitive, and only the first match is removed.
                // The new setting is then appended, so an edited entry moves to the end. For
                // example, with A, B, C saved, saving a changed B gives A, C, B.
                if (signLabelSettings.Any(a => a.Name == setting.Name))
                {
                    signLabelSettings.Remove(signLabelSettings.First(a => a.Name == setting.Name));
                }
                signLabelSettings.Add(setting);

                // The file is rebuilt from the whole collection on every save, not patched in
                // place.
                XDocument xLabelStyleSet = new XDocument();
                XElement xRoot = new XElement("LabelSettings");
                xLabelStyleSet.Add(xRoot);

                foreach (SignLabelSetting labelSetting in signLabelSettings)
                {
                    XElement xLabelSetting = new XElement("LabelSetting");
                    xRoot.Add(xLabelSetting);
                    xLabelSetting.Add(new XElement("Name", labelSetting.Name));

                    XElement xGeneral = new XElement("General");
                    xLabelSetting.Add(xGeneral);
                    // XElement writes a bool as "true" or "false", which the constructor's
                    // lowercase compare reads back.
                    xGeneral.Add(new XElement("Shapes", labelSetting.Shapes));
                    xGeneral.Add(new XElement("Group", labelSetting.Group));
                    xGeneral.Add(new XElement("Drag", labelSetting.Drag));
                    xGeneral.Add(new XElement("Style", labelSetting.Style));

                    XElement xPanel = new XElement("Panel");
                    xLabelSetting.Add(xPanel);
                    xPanel.Add(new XElement("Name", labelSetting.PanelName));
                    xPanel.Add(new XElement("Size", labelSetting.PanelSize));
                    xPanel.Add(new XElement("State", labelSetting.PanelState));
                    xPanel.Add(new XElement("Layer", labelSetting.PanelLayer));
                    xPanel.Add(new XElement("Spacing", labelSetting.PanelSpacing));

                    XElement xPost = new XElement("Post");
                    xLabelSetting.Add(xPost);
                    xPost.Add(new XElement("PayItem", labelSetting.PostPayItem));
                    xPost.Add(new XElement("Station", labelSetting.PostStation));
                    xPost.Add(new XElement("State", labelSetting.PostState));
                    xPost.Add(new XElement("Layer", labelSetting.PostLayer));
                    xPost.Add(new XElement("Spacing", labelSetting.PostSpacing));
                }

                ApplicationFolders appFolders = new ApplicationFolders();
                appFolders.AssemblyLocation = GetType().Assembly.Location;
                // The collection has already changed before this line runs. If writing fails,
                // memory holds the new setting but the file does not.
                xLabelStyleSet.Save(appFolders.AppExecutable + "\\SettingsLabel.xml");
            }
            catch (Exception ex)
            {
                ORDSignsApp.Log("LabelSettings - SaveSetting: " + ex.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter passes the property name explicitly, so CallerMemberName only supplies a
        /// default. Nothing is raised when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
