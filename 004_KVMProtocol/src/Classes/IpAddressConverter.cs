using Newtonsoft.Json;
using System;
using System.Net;

namespace KVM.Protocol.Classes
{
    public class IpAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Written as the raw-order number in a string, so the stored text is a decimal number
            // and not dotted notation.
            writer.WriteValue(IpAddressArithmetics.ToUInt32((IPAddress)value).ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // IPAddress.Parse takes a plain decimal number as a 32-bit address, which reads back
            // the value written by WriteJson.
            return IPAddress.Parse((string)reader.Value);
        }
    }
}
