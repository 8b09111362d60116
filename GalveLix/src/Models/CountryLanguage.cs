/*
 * Flat record joining a country to one of its languages. ToString returns LanguageName, so a bound
 * list shows language names.
 */
namespace GalveLix.Models
{
  public class CountryLanguage
  {
    public int CountryId { get; set; }
    public string CountryCode { get; set; }
    public string CountryName { get; set; }

    public int LanguageId { get; set; }
    public string LanguageCode { get; set; }
    public string LanguageName { get; set; }

    public bool IsDefault { get; set; }

    public override string ToString()
    {
      return LanguageName;
    }
  }
}
