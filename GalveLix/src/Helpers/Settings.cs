/*
 * Each property reads and writes one key in the platform store, named after the property. Strings
 * and the SSO flag are stored as they are. The brand, language, pinned categories and saved brand
 * list are stored as JSON through Get and Set. DeleteCredentials and ClearCustomSettings remove
 * two separate groups of keys, so signing out can keep the user's brand and language.
 */
using GalveLix.Models;
using GalveLix.Models.Communication.Responses;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GalveLix.Helpers
{
  /// <summary>
  /// What the app keeps between starts, in the platform's settings store. Objects are stored as
  /// JSON; an absent value reads as null (or false).
  /// </summary>
  public static class Settings
  {
    private static ISettings AppSettings
    {
      get { return CrossSettings.Current; }
    }

    /// <summary>
    /// Keys come from nameof, so renaming a property changes its key, and a value saved under the
    /// old name is no longer read.
    /// </summary>
    public static string UserToken
    {
      // A token that was never set reads as null, which callers test with IsNullOrEmpty.
      get { return AppSettings.GetValueOrDefault(nameof(UserToken), null); }
      set { AppSettings.AddOrUpdateValue(nameof(UserToken), value); }
    }

    public static string UserEmail
    {
      get { return AppSettings.GetValueOrDefault(nameof(UserEmail), null); }
      set { AppSettings.AddOrUpdateValue(nameof(UserEmail), value); }
    }

    public static string UserPassword
    {
      get { return AppSettings.GetValueOrDefault(nameof(UserPassword), null); }
      set { AppSettings.AddOrUpdateValue(nameof(UserPassword), value); }
    }

    public static string UserNickname
    {
      get { return AppSettings.GetValueOrDefault(nameof(UserNickname), null); }
      set { AppSettings.AddOrUpdateValue(nameof(UserNickname), value); }
    }

    public static bool IsSSOUser
    {
      // A user who never signed in reads as not single sign-on.
      get { return AppSettings.GetValueOrDefault(nameof(IsSSOUser), false); }
      set { AppSettings.AddOrUpdateValue(nameof(IsSSOUser), value); }
    }

    public static BusinessUnitCountry ChosenBusinessUnitCountry
    {
      // Each read deserializes a new object, so changing fields on the returned object stores
      // nothing; assign the property again to save it.
      get { return Get<BusinessUnitCountry>(nameof(ChosenBusinessUnitCountry)); }
      set { Set(nameof(ChosenBusinessUnitCountry), value); }
    }

    public static Language ChosenLanguage
    {
      get { return Get<Language>(nameof(ChosenLanguage)); }
      set { Set(nameof(ChosenLanguage), value); }
    }

    public static BrandSettings DefaultCategory
    {
      get { return Get<BrandSettings>(nameof(DefaultCategory)); }
      set { Set(nameof(DefaultCategory), value); }
    }

    public static BusinessInformations SavedBusinessInformations
    {
      get { return Get<BusinessInformations>(nameof(SavedBusinessInformations)); }
      set { Set(nameof(SavedBusinessInformations), value); }
    }

    /// <summary>
    /// Forgets the session and the credentials that SessionHelper signs in again with.
    /// </summary>
    public static void DeleteCredentials()
    {
      AppSettings.Remove(nameof(UserToken));
      AppSettings.Remove(nameof(UserEmail));
      AppSettings.Remove(nameof(UserPassword));
      AppSettings.Remove(nameof(UserNickname));
      // Removing the SSO flag makes it read false until the next sign-in sets it.
      AppSettings.Remove(nameof(IsSSOUser));
    }

    /// <summary>
    /// Forgets the user's choices: brand, language, pinned categories and the saved brand list.
    /// </summary>
    public static void ClearCustomSettings()
    {
      // ThemeHelper reads this key only in its static constructor, so clearing it does not change
      // the current theme until SetChosenBrand is called.
      AppSettings.Remove(nameof(ChosenBusinessUnitCountry));
      AppSettings.Remove(nameof(ChosenLanguage));
      AppSettings.Remove(nameof(DefaultCategory));
      AppSettings.Remove(nameof(SavedBusinessInformations));
    }

    private static T Get<T>(string key) where T : class
    {
      var json = AppSettings.GetValueOrDefault(key, null);
      // Only an absent or null entry gives null here; stored text that is not valid JSON for T
      // makes DeserializeObject throw.
      return json == null ? null : JsonConvert.DeserializeObject<T>(json);
    }

    private static void Set<T>(string key, T value) where T : class
    {
      // Null is stored as null rather than serialized, so Get reads it back as null.
      AppSettings.AddOrUpdateValue(key, value == null ? null : JsonConvert.SerializeObject(value));
    }
  }
}
