/*
 * Notification read from JSON, together with the enums and converters that decode its priority and
 * read state. Setting ReadOn also sets Opacity. Both go through ObservableObject's SetProperty, so
 * views bound to Opacity show read items at 0.55 and unread ones at 1.0. ToString returns Title.
 */
using GalveLix.Helpers;
using GalveLix.Resx;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace GalveLix.Models
{
  public class Notification : ObservableObject
  {
    public enum NotificationProvider
    {
      Undefined,
      [EnumMember(Value = "Email")]
      Email,
      [EnumMember(Value = "Firebase")]
      Firebase,
    }

    /// <summary>
    /// This type-level attribute sends every NotificationPriority value through
    /// NotificationPriorityConverter, wherever that value appears in JSON.
    /// </summary>
    [JsonConverter(typeof(NotificationPriorityConverter))]
    public enum NotificationPriority
    {
      Undefined,
      [EnumMember(Value = "Low")]
      Low,
      [EnumMember(Value = "Normal")]
      Normal,
      [EnumMember(Value = "High")]
      High
    }

    /// <summary>
    /// Reads priority text with StringEnumConverter, with two exceptions. A missing or empty value
    /// becomes Normal. Text the base converter cannot map becomes Undefined instead of failing the
    /// whole read.
    /// </summary>
    class NotificationPriorityConverter : StringEnumConverter
    {
      public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object existingValue,
        JsonSerializer serializer)
      {
        // A JSON null token has a null Value, so it also yields Normal.
        if (string.IsNullOrEmpty(reader.Value?.ToString()))
        {
          return NotificationPriority.Normal;
        }

        try
        {
          return base.ReadJson(reader, objectType, existingValue, serializer);
        }
        catch (Exception)
        {
          return NotificationPriority.Undefined;
        }
      }
    }

    /// <summary>
    /// Maps a read-marker value to a bool. A null token or 0 gives false and any other token with
    /// a value gives true. On write, true becomes 1 and false becomes 0.
    /// </summary>
    public class IsReadConverter : JsonConverter
    {
      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        writer.WriteValue(((bool)value) ? 1 : 0);
      }

      public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object existingValue,
        JsonSerializer serializer)
      {
        var value = reader.Value?.ToString();
        return !string.IsNullOrEmpty(value) && value != "0";
      }

      /// <summary>
      /// A converter applied through a JsonConverter attribute is used without consulting
      /// CanConvert. This check only matters if the converter is also registered in serializer
      /// settings.
      /// </summary>
      public override bool CanConvert(Type objectType)
      {
        return objectType == typeof(DateTimeOffset?);
      }
    }

    public int Id { get; set; }

    public string Title { get; set; }

    public string Body { get; set; }

    public string ImageUrl { get; set; }

    public string UrlContent { get; set; }

    public string UrlDescription { get; set; }

    public DateTimeOffset ScheduledOn { get; set; }

    [JsonProperty(ItemConverterType = typeof(NotificationPriorityConverter))]
    public NotificationPriority Priority { get; set; }

    public NotificationProvider Provider { get; set; }

    private bool isRead;
    [JsonConverter(typeof(IsReadConverter))]
    public bool ReadOn
    {
      get
      {
        return isRead;
      }
      set
      {
        // Opacity is set on every assignment, even when the read state does not change. It is set
        // before isRead, so both notifications are raised.
        Opacity = value ? 0.55 : 1.0;
        SetProperty(ref isRead, value);
      }
    }

    /// <summary>
    /// Starts at 1, so a notification whose ReadOn is never set shows fully opaque.
    /// </summary>
    private double opacity = 1;
    public double Opacity
    {
      get
      {
        return opacity;
      }
      set
      {
        SetProperty(ref opacity, value);
      }
    }
    
    public override string ToString()
    {
      return Title;
    }
  }
}
