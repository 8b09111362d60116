/*
 * Avatar record: an id, its image URL and a QuizAvatarType value.
 */
using System;

namespace GalveLix.Models
{
  public class UserAvatar
  {
    public int Id { get; set; }
    public string ImageUrl { get; set; }

    public QuizAvatarType Type { get; set; }
  }
}
