using System.Collections.Generic;

namespace GalveLix.Models.Communication.Responses
{
  /// <summary>
  /// The brands the user may see, the languages of their countries and the user's own language.
  /// </summary>
  public class BusinessInformations
  {
    public List<BusinessUnitCountry> BusinessUnitsCountries { get; set; }
    public IEnumerable<CountryLanguage> CountriesLanguages { get; set; }
    public Language Language { get; set; }
  }
}
