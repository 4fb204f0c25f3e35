/*
 * JSON converter for enums and nullable enums that reads names case-insensitively and falls back
 * instead of failing on unknown values. ReadJson first tries the string token. For a non-nullable
 * enum it then falls back to a member named Unknown, and otherwise returns null. WriteJson writes
 * the value's ToString text.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

internal class TolerantEnumConverter : JsonConverter
{
  public override bool CanConvert(Type objectType)
  {
    Type type = (this.IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType);
    return type.IsEnum;
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    bool isNullable = IsNullableType(objectType);
    var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
    var names = Enum.GetNames(enumType);

    if (reader.TokenType == JsonToken.String)
    {
      string value = reader.Value.ToString();

      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          // Enum.Parse with ignoreCase, so "red" matches Red. A failed parse falls through to the
          // fallback.
          return Enum.Parse(enumType, value, true);
        }
        catch (Exception)
        {
        }
      }
    }

    if (isNullable == false)
    {
      // Non-string tokens also land here. The member is looked up by name, ignoring case.
      string defaultValueName = names.Where(n => String.Equals(n, "Unknown", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (defaultValueName == null)
        return null;
      return Enum.Parse(enumType, defaultValueName);
    }

    return null;
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    writer.WriteValue(value.ToString());
  }

  private bool IsNullableType(Type t)
  {
    return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
  }
}
