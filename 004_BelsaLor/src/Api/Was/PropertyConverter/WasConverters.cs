/*
 * Provides read-only Json.NET converters for WAS fields. Times sent as epoch seconds become a
 * local DateTime, or a TimeSpan of the same count. Enums may arrive as a number, a numeric string
 * or a name. The generic enum reader is bound to one enum type by each empty subclass. Writing is
 * disabled, so serializing these types uses the serializer's default output.
 */
namespace BelsaLor.Api.Was.PropertyConverter
{
    using System;
    using System.Globalization;

    using Newtonsoft.Json;

    using BelsaLor.Enums;

    /// <summary>
    /// Reads the WAS times: seconds since 1970-01-01 UTC (a number or a numeric string) as a local
    /// DateTime, or as a TimeSpan of that many seconds; a date string is parsed as it stands.
    /// </summary>
    public class WasTimeConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false the serializer does not call WriteJson, so its throw is not reached
        /// during serialization.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(TimeSpan);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JSON null yields DateTime.MinValue or TimeSpan.Zero instead of null.
            if (reader.TokenType == JsonToken.Null)
                return objectType == typeof(TimeSpan) ? TimeSpan.Zero : default(DateTime);
            // A token the reader already parsed as a date is used directly; for a TimeSpan, only
            // its time of day is kept.
            if (reader.TokenType == JsonToken.Date)
                return objectType == typeof(TimeSpan) ? ((DateTime)reader.Value).TimeOfDay : (DateTime)reader.Value;

            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            // Text that is not a whole number is parsed as a date in the invariant culture.
            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (objectType == typeof(TimeSpan))
                return TimeSpan.FromSeconds(seconds);
            // Example: 86400 gives 1970-01-02 00:00 UTC, which is then shifted to the machine's
            // local time zone.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Reads an enum sent as its number, a numeric string or its name.
    /// </summary>
    public abstract class WasEnumConverter<T> : JsonConverter where T : struct
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(T);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return default(T);
            var text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            // A number is converted even if no enum member has that value.
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                return (T)System.Enum.ToObject(typeof(T), number);
            // Names match without regard to case; an unknown name makes Enum.Parse throw.
            return (T)System.Enum.Parse(typeof(T), text, true);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class WasDeviceKindConverter : WasEnumConverter<DeviceKind>
    {
    }

    public class WasDeviceIndexingStatusConverter : WasEnumConverter<DeviceIndexingStatus>
    {
    }

    public class WasPaymentTypeConverter : WasEnumConverter<PaymentType>
    {
    }

    public class WasAnnouncePlatformConverter : WasEnumConverter<AnnouncePlatform>
    {
    }
}
