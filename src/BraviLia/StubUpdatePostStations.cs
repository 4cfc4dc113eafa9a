/*
 * Reports that every post has a station, without reading the element.
 */
namespace BraviLia
{
    public class StubUpdatePostStations : IPostHasStation
    {
        public bool PostHasStationItemTypeValue(object post)
        {
            return true;
        }
    }
}
