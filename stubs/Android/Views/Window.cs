// Stand-in for Android.Views.Window (Mono.Android): the activity's window; only the status bar colour.
using System;
using Android.Graphics;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400, TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = int.MinValue
    }

    public class Window
    {
        public Color StatusBarColor { get; private set; } = new Color(0, 0, 0);
        public WindowManagerFlags Flags { get; private set; } = WindowManagerFlags.DrawsSystemBarBackgrounds;

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}
