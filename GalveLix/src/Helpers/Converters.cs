using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// A ranking row's colour from its UserId: one colour for the signed-in quiz user's row, another
  /// for the others.
  /// </summary>
  public abstract class CurrentUserColorConverter : IValueConverter
  {
    private readonly Color currentUserColor;
    private readonly Color otherUserColor;

    protected CurrentUserColorConverter(Color currentUserColor, Color otherUserColor)
    {
      this.currentUserColor = currentUserColor;
      this.otherUserColor = otherUserColor;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value is string userId && userId == QuizHelper.User?.UserId ? currentUserColor : otherUserColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// A ranking row's background.
  /// </summary>
  public class RankingColorIfCurrentUser : CurrentUserColorConverter
  {
    public RankingColorIfCurrentUser() : base(ThemeHelper.QuizPinkColor, ThemeHelper.QuizDarkCrimsonColor)
    {
    }
  }

  /// <summary>
  /// A ranking row's outline.
  /// </summary>
  public class RankingOutlineColorIfCurrentUser : CurrentUserColorConverter
  {
    public RankingOutlineColorIfCurrentUser() : base(Color.White, ThemeHelper.QuizOutlineColor)
    {
    }
  }

  /// <summary>
  /// The colour of a ranking row's position and restaurant.
  /// </summary>
  public class RankingPosColorIfCurrentUser : CurrentUserColorConverter
  {
    public RankingPosColorIfCurrentUser() : base(Color.White, ThemeHelper.QuizPinkColor)
    {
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
}
