using GalveLix.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace GalveLix.Helpers.Converters
{
  /// <summary>
  /// Reads a document type by name or number; a missing or unknown type reads as a plain Document.
  /// </summary>
  public class DocumentTypeConverter : StringEnumConverter
  {
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      try
      {
        var value = base.ReadJson(reader, objectType, existingValue, serializer);
        return value != null && Enum.IsDefined(typeof(DocumentType), value) ? value : DocumentType.Document;
      }
      catch (JsonSerializationException)
      {
        return DocumentType.Document;
      }
    }
  }
}
