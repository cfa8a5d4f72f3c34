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
            // The number holds the address bytes in the ToUInt32 order, which the IPAddress
            // constructor takes back (IPAddress.Parse would read it in the reverse order).
            return new IPAddress(uint.Parse((string)reader.Value));
        }
    }
}
