/*
 * Quiz player profile with ranking, title, restaurant and avatar data. AvatarUrl starts as
 * "avatar_default" and ignores null or empty assignments, so it is never blank. Nickname returns
 * FullName while no nickname is stored. IsNicknameSet checks the stored field, which tells a real
 * nickname apart from that fallback.
 */
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using GalveLix.Helpers;
using Xamarin.Forms;

namespace GalveLix.Models
{
  public class QuizUser : ObservableObject
  {
    private string avatarUrl = "avatar_default";
    private string nickname;

    public string UserId { get; set; }
    public string FullName { get; set; }
    public int Position { get; set; }
    public int Points { get; set; }
    public int QuizTitleId { get; set; }
    public string QuizTitleName { get; set; }
    public int? AvatarId { get; set; }
    public int? RestaurantId { get; set; }
    public string RestaurantName { get; set; }
    
    public string AvatarUrl
    {
      get
      {
        return avatarUrl;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          SetProperty(ref avatarUrl, value);
        }
      }
    }

    public string Nickname
    {
      get
      {
      if(!string.IsNullOrEmpty(nickname))
        {
          return nickname;
        }
      return FullName;
      }

      set
      {
        SetProperty(ref nickname, value);
      }
    }

    /// <summary>
    /// Unlike the Nickname getter, this ignores FullName. It is false whenever only FullName is
    /// being shown.
    /// </summary>
    public bool IsNicknameSet()
    {
      return !string.IsNullOrEmpty(nickname);
    }
  }
}
