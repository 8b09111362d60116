// Stand-in for the Android side of FFImageLoading.Forms (CachedImageRenderer.Init); nothing to set up here.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
