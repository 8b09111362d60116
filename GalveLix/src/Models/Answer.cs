namespace GalveLix.Models
{
  /// <summary>
  /// One possible answer to a question, or one given by a player.
  /// </summary>
  public class Answer
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public bool? IsCorrect { get; set; }
  }
}
