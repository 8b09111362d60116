namespace GalveLix.Interfaces
{
  /// <summary>
  /// Plays one of the app's short sounds, named as the platform keeps it.
  /// </summary>
  public interface IAudioPlayer
  {
    void Play(string soundName);
  }
}
