// Stand-in for Android.Media.MediaPlayer: the phone has no speaker here, so playing a sound writes it to the device log.
using System;
using Android.Content;
using Android.Util;

namespace Android.Media
{
    public class MediaPlayer
    {
        readonly int resourceId;

        MediaPlayer(int resourceId)
        {
            this.resourceId = resourceId;
        }

        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resourceId)
        {
            return new MediaPlayer(resourceId);
        }

        public void Start()
        {
            Log.Info("MediaPlayer", "Playing raw resource 0x" + resourceId.ToString("x8"));
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Release()
        {
        }
    }
}
