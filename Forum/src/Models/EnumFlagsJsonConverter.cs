using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Forum.Models
{
    /// <summary>
    /// Writes a combined enum value as the array of its single-bit names, e.g. Card | Dark as
    /// ["Card","Dark"] (a value with bits no name covers is written as its number). Reads such an
    /// array, a number, or a name list like "Card, Dark".
    /// </summary>
    public class EnumFlagsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var bits = System.Convert.ToInt64(value);
            var names = new List<string>();
            var covered = 0L;
            foreach (var flag in Enum.GetValues(value.GetType()))
            {
                var flagBits = System.Convert.ToInt64(flag);
                if (flagBits != 0 && (flagBits & (flagBits - 1)) == 0 && (bits & flagBits) == flagBits)
                {
                    names.Add(flag.ToString());
                    covered |= flagBits;
                }
            }
            if (covered == bits)
                serializer.Serialize(writer, names);
            else
                writer.WriteValue(bits);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return enumType == objectType ? Activator.CreateInstance(enumType) : null;

            var parts = token.Type == JTokenType.Array ? token.Children() : new[] { token }.AsEnumerable();
            var bits = 0L;
            foreach (var part in parts)
            {
                bits |= part.Type == JTokenType.Integer
                    ? part.Value<long>()
                    : System.Convert.ToInt64(Enum.Parse(enumType, part.Value<string>(), true));
            }
            return Enum.ToObject(enumType, bits);
        }
    }
}
