using System.Collections.Generic;

namespace GalveLix.Models
{
  /// <summary>
  /// Two entries are the same language of the same country when both ids match.
  /// </summary>
  public class CountryLanguageComparer : IEqualityComparer<CountryLanguage>
  {
    public bool Equals(CountryLanguage x, CountryLanguage y)
    {
      return x.CountryId == y.CountryId && x.LanguageId == y.LanguageId;
    }

    public int GetHashCode(CountryLanguage x)
    {
      return x.CountryId * 397 + x.LanguageId;
    }
  }
}
