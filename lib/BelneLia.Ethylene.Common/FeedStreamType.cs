namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The kind of a furnace bank feed stream.
    /// </summary>
    public enum FeedStreamType
    {
        Feed,
        Balancing,
        Ethane,
        Propane,
        NonRegenerableFlow,
        Lumped,
        PyrolysisFeed,
        Recycle,
        HydrogenRecycle,
        RecycleRefl
    }
}
