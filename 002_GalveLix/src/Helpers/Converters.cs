using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// A ranking row's background: the signed-in user's row (value is the row's UserId) stands out.
  /// </summary>
  public class RankingColorIfCurrentUser : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return RankingColors.IsCurrentUser(value) ? ThemeHelper.QuizPinkColor : ThemeHelper.QuizDarkCrimsonColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// A ranking row's outline: white for the signed-in user's row, the quiz outline for the others.
  /// </summary>
  public class RankingOutlineColorIfCurrentUser : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return RankingColors.IsCurrentUser(value) ? Color.White : ThemeHelper.QuizOutlineColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// The colour of a ranking row's position and restaurant: white on the signed-in user's row,
  /// pink on the others.
  /// </summary>
  public class RankingPosColorIfCurrentUser : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return RankingColors.IsCurrentUser(value) ? Color.White : ThemeHelper.QuizPinkColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// True when the string has text, so a view bound to it shows only then.
  /// </summary>
  public class StringNullOrEmptyBoolConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return !string.IsNullOrEmpty(value as string);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  internal static class RankingColors
  {
    /// <summary>
    /// Whether the UserId is the signed-in quiz user's.
    /// </summary>
    public static bool IsCurrentUser(object userId)
    {
      return userId is string id && id == QuizHelper.User?.UserId;
    }
  }
}
