using GalveLix.Models;
using System.Collections.Generic;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The documents of the chosen brand's category tree, as the last category load returned them;
  /// categories name their documents by id.
  /// </summary>
  public class DocumentsHolder
  {
    private static readonly DocumentsHolder instance = new DocumentsHolder();

    private List<Document> documents = new List<Document>();

    public static DocumentsHolder Instance()
    {
      return instance;
    }

    public void setDocuments(List<Document> documents)
    {
      this.documents = documents ?? new List<Document>();
    }

    public List<Document> GetDocuments()
    {
      return documents;
    }
  }
}
