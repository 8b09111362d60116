/*
 * Language record that can copy the language fields of a CountryLanguage. A null argument leaves
 * Id at 0 and Code and Name at null.
 */
namespace GalveLix.Models
{
  public class Language
  {
    public int Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }

    public Language() { }

    public Language(CountryLanguage countryLanguage)
    {
      if(countryLanguage != null)
      {
        Id = countryLanguage.LanguageId;
        Code = countryLanguage.LanguageCode;
        Name = countryLanguage.LanguageName;
      }
    }
  }
}
