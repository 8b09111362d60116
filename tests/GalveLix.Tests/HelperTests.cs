/*
 * Checks the static settings store, the brand theme helper, colour string parsing and the
 * translate markup extension. The settings test writes a token, a flag and nested objects, points
 * the store's folder variable at a temporary folder, reads every value back and then clears them.
 * The theme test applies a brand, checks the colours, sizes and flags it yields, then applies an
 * empty brand to show the defaults come back. Settings and ThemeHelper hold static state, so each
 * test sets up the state it checks.
 */
using GalveLix.Helpers;
using GalveLix.Models;
using GalveLix.Models.Communication.Responses;
using System.Collections.Generic;
using Xamarin.Forms;
using Xunit;

namespace GalveLix.Tests
{
  public class HelperTests
  {
    [Fact]
    public void SettingsSurviveANewStore()
    {
      // The using block disposes the folder even when an assertion throws part way through.
      using (var folder = new TemporaryDataFolder())
      {
        Settings.UserToken = "token-1";
        Settings.IsSSOUser = true;
        // The brand ids 2 and 3 here match the default category entry on the next line, so both
        // values describe the same brand.
        Settings.ChosenBusinessUnitCountry = new BusinessUnitCountry { BusinessUnitId = 2, CountryId = 3, BusinessUnitName = "Pizza" };
        Settings.DefaultCategory = new BrandSettings { DefaultCategories = new List<DefaultCategory> { new DefaultCategory { BusinessUnitId = 2, CountryId = 3, category = new Category { Id = 9, Name = "Menu" } } } };
        Settings.SavedBusinessInformations = new BusinessInformations { BusinessUnitsCountries = new List<BusinessUnitCountry>(), CountriesLanguages = new[] { new CountryLanguage { CountryId = 3, LanguageId = 1 } } };

        // A new folder value makes the store read its file afresh.
        System.Environment.SetEnvironmentVariable("MELLATEC_DATA_DIR", folder.Path + "/");

        // The read-back covers each kind of stored value: a string, a bool, a nested object, an
        // object inside a list and an array.
        Assert.Equal("token-1", Settings.UserToken);
        Assert.True(Settings.IsSSOUser);
        Assert.Equal("Pizza", Settings.ChosenBusinessUnitCountry.BusinessUnitName);
        Assert.Equal("Menu", Settings.DefaultCategory.DefaultCategories[0].category.Name);
        Assert.Single(Settings.SavedBusinessInformations.CountriesLanguages);

        // Both clearing calls run before any check. The checks expect the token, flag, brand and
        // default category to read as null or false, and SavedBusinessInformations is left
        // unchecked.
        Settings.DeleteCredentials();
        Settings.ClearCustomSettings();

        Assert.Null(Settings.UserToken);
        Assert.False(Settings.IsSSOUser);
        Assert.Null(Settings.ChosenBusinessUnitCountry);
        Assert.Null(Settings.DefaultCategory);
      }
    }

    [Fact]
    public void ChosenBrandThemesTheAppAndAnEmptyBrandRestoresTheDefaults()
    {
      // Applying an empty brand first records the defaults, so the final comparison does not
      // depend on what an earlier test left in the static helper.
      ThemeHelper.SetChosenBrand(new BusinessUnitCountry());
      var defaultPrimary = ThemeHelper.PrimaryDarkColor;
      var defaultSize = ThemeHelper.AppFontSize;

      ThemeHelper.SetChosenBrand(new BusinessUnitCountry
      {
        Theme = new BrandTheme
        {
          PrimaryDarkColor = "#11223344", BackgroundColor = "#FFFFFFFF,#000000FF", AccentColor = "#FF000080",
          AppFontSize = "18", AppFontBold = BooleanOrInheritEnum.True, CategoryFontBold = BooleanOrInheritEnum.Inherit,
          DocumentFontBold = BooleanOrInheritEnum.False, BrandLogo = "http://127.0.0.1:5080/img/logo.png"
        }
      });

      // Theme colours arrive as RGBA and are read as ARGB, so the last pair moves to the front:
      // #11223344 becomes #44112233.
      Assert.Equal(Color.FromHex("#44112233"), ThemeHelper.PrimaryDarkColor);
      // The comma-separated background gives two colours and a gradient model. After the reset,
      // the single default colour gives null instead.
      Assert.Equal(2, ThemeHelper.BackgroundColors.Length);
      Assert.NotNull(ThemeHelper.GetGradientModel(ThemeHelper.BackgroundColors));
      Assert.Equal("#80FF0000", ThemeHelper.AccentColorHex);
      Assert.Equal(18, ThemeHelper.AppFontSize);
      // The brand sets no category size, and the check expects the app size of 18 for it.
      // Likewise, the Inherit category bold takes the brand's AppFontBold True.
      Assert.Equal(18, ThemeHelper.CategoryFontSize);
      Assert.True(ThemeHelper.CategoryFontBold);
      Assert.False(ThemeHelper.DocumentFontBold);
      Assert.Equal("http://127.0.0.1:5080/img/logo.png", ThemeHelper.BrandLogo);

      ThemeHelper.SetChosenBrand(new BusinessUnitCountry());

      Assert.Equal(defaultPrimary, ThemeHelper.PrimaryDarkColor);
      Assert.Equal(defaultSize, ThemeHelper.AppFontSize);
      Assert.Single(ThemeHelper.BackgroundColors);
      Assert.Null(ThemeHelper.GetGradientModel(ThemeHelper.BackgroundColors));
      Assert.False(ThemeHelper.CategoryFontBold);
    }

    [Fact]
    public void ColourStringsAreReadAsRgba()
    {
      // Only the eight-digit form has its alpha moved to the front. A six-digit colour comes back
      // unchanged.
      Assert.Equal("#DD112233", ThemeHelper.FromRgbaToArgb("#112233DD"));
      Assert.Equal("#112233", ThemeHelper.FromRgbaToArgb("#112233"));
      Assert.Single(ThemeHelper.FromStringToColorArray("#112233DD"));
      // Entries are split on semicolons with surrounding spaces ignored, and eight- and six-digit
      // forms can mix: #112233DD gives #DD112233. An empty string gives an empty array.
      Assert.Equal(new[] { Color.FromHex("#DD112233"), Color.FromHex("#FF0000") }, ThemeHelper.FromStringToColorArray("#112233DD; #FF0000"));
      Assert.Empty(ThemeHelper.FromStringToColorArray(""));
    }

    [Fact]
    public void TranslateGivesTheTextOfAKey()
    {
      // ProvideValue is called with a null service provider and must still return the resource
      // text for the key.
      Assert.Equal(Resx.AppResources.TabHome, new TranslateExtension { Text = "TabHome" }.ProvideValue(null));
    }
  }
}
