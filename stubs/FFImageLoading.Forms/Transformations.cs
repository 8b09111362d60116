// Stand-in for the FFImageLoading.Transformations library (not served here): only the members the app calls.
// A transformation here is a description of what a renderer would do to the pixels.
using FFImageLoading.Work;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        /// <summary>Identifies the transformation and its settings (part of a cache key).</summary>
        string Key { get; }
    }
}

namespace FFImageLoading.Transformations
{
    /// <summary>Tints the image with HexColor; with EnableSolidColor every visible pixel takes the colour.</summary>
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public string Key
        {
            get { return "TintTransformation,color=" + HexColor + ",solid=" + EnableSolidColor; }
        }
    }
}
