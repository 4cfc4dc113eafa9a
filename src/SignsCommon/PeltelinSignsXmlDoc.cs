namespace SignsCommon
{
    /// <summary>
    /// The loaded sign catalog PELTELIN.Signs.xml: the document, its path and its panel definitions.
    /// </summary>
    public class PeltelinSignsXmlDoc : BraviLia.PanelDefsFromXml
    {
        public string PeltelinSignsXmlDocPath
        {
            get { return DocPath; }
        }
    }
}
