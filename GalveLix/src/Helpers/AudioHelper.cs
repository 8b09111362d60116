using GalveLix.Interfaces;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The quiz's button sounds, played by the platform's IAudioPlayer; without one nothing plays.
  /// </summary>
  public static class AudioHelper
  {
    public enum SoundEffects
    {
      DefaultButton,
      ConfirmButton
    }

    public static void Play(SoundEffects soundEffect)
    {
      DependencyService.Get<IAudioPlayer>()?.Play(GetSoundName(soundEffect));
    }

    /// <summary>
    /// The sound's name as the platform keeps it (the Android raw resource).
    /// </summary>
    private static string GetSoundName(SoundEffects soundEffect)
    {
      switch (soundEffect)
      {
        case SoundEffects.ConfirmButton:
          return "confirm_button";
        default:
          return "default_button";
      }
    }
  }
}
