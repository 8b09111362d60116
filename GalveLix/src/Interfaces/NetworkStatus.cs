namespace GalveLix.Interfaces
{
  /// <summary>
  /// Why a request did not reach the server: no network, the server unreachable, a request the
  /// device cannot make, or another transport error.
  /// </summary>
  public enum NetworkStatus
  {
    NotConnected,
    NotReachable,
    NotSupported,
    Error
  }
}
