/*
 * Account record with id, user name, full name, email and initials. It holds data only, with no
 * checks.
 */
using System.Runtime.CompilerServices;

namespace GalveLix.Models
{
  public class User
  {
    public string Id { get; set; }
    public string UserName { get; set; }
    public string FullName { get; set; }
    public string Email { get; set; }
    public string Initials { get; set; }
  }
}
