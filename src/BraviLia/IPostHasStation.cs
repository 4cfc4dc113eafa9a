namespace BraviLia
{
    /// <summary>
    /// Tells whether a post element carries a station.
    /// </summary>
    public interface IPostHasStation
    {
        bool PostHasStationItemTypeValue(object post);
    }
}
