/*
 * One document entry read from JSON. Type is private and filled by Newtonsoft.Json through its
 * JsonProperty attribute. Outside code can only read it, through GetDocumentType.
 */
using GalveLix.Helpers.Converters;
using GalveLix.Models.Enums;
using Newtonsoft.Json;

namespace GalveLix.Models
{
  public class Document
  {
    public int Id { get; set; }

    public string Name { get; set; }

    public string ContentUrl { get; set; }

    [JsonProperty(ItemConverterType = typeof(DocumentTypeConverter))]
    DocumentType Type { get; set; }

    public DocumentType GetDocumentType()
    {
      return Type;
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
