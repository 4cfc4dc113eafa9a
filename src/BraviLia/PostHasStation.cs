/*
 * Reports whether a post element's Station value, with whitespace trimmed, is non-empty.
 */
namespace BraviLia
{
    public class PostHasStation : IPostHasStation
    {
        public bool PostHasStationItemTypeValue(object post)
        {
            PostItemType postItemType = new PostItemType(post as Bentley.DgnPlatformNET.Elements.Element);
            return postItemType.Station.Trim().Length > 0;
        }
    }
}
