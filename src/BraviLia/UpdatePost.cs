using System.Collections.Generic;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using SignsCommon;

namespace BraviLia
{
    public static class UpdatePost
    {
        /// <summary>
        /// The origin of the post cell in master units, the form PlacementGuide.GetStation takes.
        /// </summary>
        public static DPoint3d GetPostPointOrigin(Element postElement)
        {
            DPoint3d origin;
            (postElement as DisplayableElement).GetSnapOrigin(out origin);
            return origin.FromUor();
        }

        /// <summary>
        /// Each post of the active model that has a station gets it recomputed from its alignment,
        /// on the post item and on its label. Posts without a station were not placed along an
        /// alignment and are left alone.
        /// </summary>
        public static void UpdatePostWithStationsInDrawing()
        {
            PostHasStationVM postHasStationVM = new PostHasStationVM();
            PostHasStation postHasStation = new PostHasStation();
            foreach (PostItemType postItemType in ElementUtility.FindPostItemTypesFromActiveDgnModel())
            {
                if (postHasStationVM.PostHasStation(postHasStation, postItemType.Element))
                {
                    ElementUtility.UpdatePostAndLabelStation(postItemType.Element);
                }
            }
        }

        /// <summary>
        /// Each post of the active model takes the pay item of the catalog post definition with its
        /// installation, mounting, state, sign type and option; a post without a matching
        /// definition keeps its pay item.
        /// </summary>
        public static void UpdatePayItemsInDrawing()
        {
            List<PostDef> postDefs = new PeltelinSignsXmlPosts(ORDSignsApp.appSettings.peltelinXmlDoc).GetPostDefs();
            foreach (PostItemType postItemType in ElementUtility.FindPostItemTypesFromActiveDgnModel())
            {
                PostDef postDef = postDefs.Find(a => a.Installation == postItemType.Installation &&
                                                     a.Mounting == postItemType.Mounting &&
                                                     a.State == postItemType.State &&
                                                     a.SignType == postItemType.SignType &&
                                                     a.Option == postItemType.Option);
                if (postDef == null)
                {
                    continue;
                }
                postItemType.PayItemNumber = postDef.PayName;
                postItemType.PayItemDescription = postDef.PayItem;
            }
        }
    }
}
