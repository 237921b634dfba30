/*
 * Error slot of a reply; callers only check whether it deserializes to null.
 */
using System.Text.Json.Serialization;

namespace SocketIOSample
{
    public class Error
    {
        [JsonPropertyName("error")]
        public string Code { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
