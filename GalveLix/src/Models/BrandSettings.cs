using System.Collections.Generic;

namespace GalveLix.Models
{
  /// <summary>
  /// The categories the user pinned, one per brand (business unit and country).
  /// </summary>
  public class BrandSettings
  {
    public List<DefaultCategory> DefaultCategories { get; set; }
  }
}
