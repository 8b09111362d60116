using System.Collections.Generic;

namespace GalveLix.Models.Communication.Responses
{
  /// <summary>
  /// A brand's category tree in one language, and every document the tree names.
  /// </summary>
  public class CategoriesWithDocumentsResponse
  {
    public List<Category> Categories { get; set; }
    public List<Document> Documents { get; set; }
  }
}
