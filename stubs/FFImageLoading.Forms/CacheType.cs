// Stand-in for the FFImageLoading library (not served here): only the members the app calls.
namespace FFImageLoading.Cache
{
    /// <summary>Where a loaded image is kept.</summary>
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}
