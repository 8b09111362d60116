using GalveLix.Helpers;

namespace GalveLix.Models.Communication.Requests
{
  /// <summary>
  /// The about page is asked for the chosen brand and language.
  /// </summary>
  public class GetAboutRequest
  {
    public int BusinessUnitId { get; set; }
    public int CountryId { get; set; }
    public int? LanguageId { get; set; }

    public GetAboutRequest()
    {
      BusinessUnitId = Settings.ChosenBusinessUnitCountry?.BusinessUnitId ?? 0;
      CountryId = Settings.ChosenBusinessUnitCountry?.CountryId ?? 0;
      LanguageId = Settings.ChosenLanguage?.Id;
    }

    /// <summary>
    /// The values in the order of ApiHelper.API_GET_ABOUT's placeholders.
    /// </summary>
    public object[] ToArray()
    {
      return new object[] { BusinessUnitId, CountryId, LanguageId };
    }
  }
}
