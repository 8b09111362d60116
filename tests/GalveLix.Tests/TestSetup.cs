using System;
using System.IO;
using Xunit;

// Xamarin.Forms statics and the settings store are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalveLix.Tests
{
  /// <summary>
  /// Points the settings store at a fresh temporary folder for the test that uses it.
  /// </summary>
  public sealed class TemporaryDataFolder : IDisposable
  {
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mellatec-tests-" + Guid.NewGuid().ToString("N"));

    public TemporaryDataFolder()
    {
      Environment.SetEnvironmentVariable("MELLATEC_DATA_DIR", Path);
    }

    public void Dispose()
    {
      Environment.SetEnvironmentVariable("MELLATEC_DATA_DIR", null);
      if (Directory.Exists(Path))
      {
        Directory.Delete(Path, true);
      }
    }
  }
}
