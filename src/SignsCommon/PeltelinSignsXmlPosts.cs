/*
 * Turns each Option element under SignPosts in the loaded catalog into a PostDef. Each PostDef
 * copies the names of the option's four enclosing elements along with the option's own attributes.
 * Numeric range attributes become ints, and anything missing or unparsable becomes 0.
 */
using System.Collections.Generic;
using System.Xml;

namespace SignsCommon
{
    /// <summary>
    /// Reads the post definitions of the catalog: one per
    /// SignPosts/Options/InstallationMethod/Mounting/State/SignType/Option element.
    /// </summary>
    public class PeltelinSignsXmlPosts
    {
        private readonly PeltelinSignsXmlDoc xmlDoc;

        public PeltelinSignsXmlPosts(PeltelinSignsXmlDoc xmlDoc)
        {
            this.xmlDoc = xmlDoc;
        }

        /// <summary>
        /// A new list on every call.
        /// </summary>
        public List<PostDef> GetPostDefs()
        {
            List<PostDef> postDefs = new List<PostDef>();
            // With no loaded document, the result is an empty list rather than null.
            if (xmlDoc == null || xmlDoc.Doc == null)
            {
                return postDefs;
            }

            // The path fixes how deep each Option sits, so each of the four ParentNode steps below
            // lands on an element and the casts succeed.
            foreach (XmlElement option in xmlDoc.Doc.SelectNodes("/*/SignPosts/Options/InstallationMethod/Mounting/State/SignType/Option"))
            {
                XmlElement signType = (XmlElement)option.ParentNode;
                XmlElement state = (XmlElement)signType.ParentNode;
                XmlElement mounting = (XmlElement)state.ParentNode;
                XmlElement installation = (XmlElement)mounting.ParentNode;
                postDefs.Add(new PostDef
                {
                    Installation = installation.GetAttribute("name"),
                    Mounting = mounting.GetAttribute("name"),
                    State = state.GetAttribute("name"),
                    SignType = signType.GetAttribute("name"),
                    Option = option.GetAttribute("name"),
                    BlockName = option.GetAttribute("block_name"),
                    PayName = option.GetAttribute("pay_name"),
                    PayItem = option.GetAttribute("pay_item"),
                    AreaMin = ToInt(option.GetAttribute("area_min")),
                    AreaMax = ToInt(option.GetAttribute("area_max")),
                    AreaMinType = option.GetAttribute("area_min_type"),
                    AreaMaxType = option.GetAttribute("area_max_type"),
                    WidthMin = ToInt(option.GetAttribute("width_min")),
                    WidthMax = ToInt(option.GetAttribute("width_max")),
                    WidthMinType = option.GetAttribute("width_min_type"),
                    WidthMaxType = option.GetAttribute("width_max_type")
                });
            }
            // Returns the list without keeping a reference to it, so the caller owns it.
            return postDefs;
        }

        /// <summary>
        /// TryParse leaves 0 when it fails: "12" gives 12, while "" and "12.5" both give 0, so a
        /// missing bound cannot be told apart from a real 0.
        /// </summary>
        private static int ToInt(string text)
        {
            int value;
            int.TryParse(text, out value);
            return value;
        }
    }
}
