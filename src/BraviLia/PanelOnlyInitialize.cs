using System.Collections.ObjectModel;
using System.Linq;
using SignsCommon;

namespace BraviLia
{
    public static class PanelOnlyInitialize
    {
        /// <summary>
        /// The pay items of the catalog's post definitions, once each and in catalog order, in the
        /// "number - description" form that the panel-only pay item box holds.
        /// </summary>
        public static void BuildPanelOnlyPayItemList()
        {
            var postDefs = new PeltelinSignsXmlPosts(ORDSignsApp.appSettings.peltelinXmlDoc).GetPostDefs();
            PeltelinSigns.PanelOnlyPayItems = new ObservableCollection<string>(
                postDefs.Where(a => !string.IsNullOrWhiteSpace(a.PayName))
                        .Select(a => a.PayName + " - " + a.PayItem)
                        .Distinct());
        }
    }
}
