using Android.Media;
using GalveLix.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(MellaTec.Droid.AudioPlayer))]

namespace MellaTec.Droid
{
    /// <summary>
    /// Plays the app's sounds, kept as raw resources under the names AudioHelper gives.
    /// </summary>
    public class AudioPlayer : IAudioPlayer
    {
        public void Play(string soundName)
        {
            var resource = typeof(Resource.Raw).GetField(soundName);
            if (resource == null)
            {
                return;
            }

            var player = MediaPlayer.Create(Android.App.Application.Context, (int)resource.GetValue(null));
            player.Completion += (sender, e) => player.Release();
            player.Start();
        }
    }
}
