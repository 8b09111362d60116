// Stand-in for Android.Views.Window (Mono.Android): the activity's window; only the status bar colour.
using Android.Graphics;

namespace Android.Views
{
    public class Window
    {
        public Color StatusBarColor { get; private set; } = new Color(0, 0, 0);

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }
}
