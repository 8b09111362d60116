using System.Collections.Generic;

namespace GalveLix.Helpers.EndpointResolver
{
  /// <summary>
  /// The "EndpointResolver" section of settings.json: which API serves which app versions.
  /// </summary>
  public class EndpointResolverOptions
  {
    public List<Endpoint> Endpoints { get; set; } = new List<Endpoint>();
  }

  /// <summary>
  /// An API base URL for the app versions from MinVersion up to, not including, MaxVersion; an
  /// empty bound is open.
  /// </summary>
  public class Endpoint
  {
    public string MinVersion { get; set; }
    public string MaxVersion { get; set; }
    public string Url { get; set; }
  }
}
