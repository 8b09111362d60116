using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalveLix.Helpers.EndpointResolver
{
  /// <summary>
  /// Picks the API endpoint for the app's version from the configured ranges.
  /// </summary>
  public class EndpointResolver
  {
    private readonly EndpointResolverOptions options;

    public EndpointResolver(IOptions<EndpointResolverOptions> options)
    {
      this.options = options.Value;
    }

    /// <summary>
    /// The first endpoint whose range holds the version, or null when none does.
    /// </summary>
    public Task<Endpoint> ResolveVersion(Version version)
    {
      var endpoint = options.Endpoints.FirstOrDefault(e =>
        (string.IsNullOrEmpty(e.MinVersion) || version >= new Version(e.MinVersion)) &&
        (string.IsNullOrEmpty(e.MaxVersion) || version < new Version(e.MaxVersion)));
      return Task.FromResult(endpoint);
    }
  }
}
