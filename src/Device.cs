/*
 * Describes one device from a devices_enum reply, or a built-in entry. ToString omits an empty
 * Type, e.g. Name "NDI" alone gives "NDI, not busy".
 */
using System.Text.Json.Serialization;

namespace SocketIOSample
{
    public class Device
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("busy")]
        public bool IsBusy { get; set; }

        public override string ToString() => ((string.IsNullOrEmpty(Type)) ? "" : Type + ", ") + Name + ", " + (IsBusy ? "busy" : "not busy");
    }
}
