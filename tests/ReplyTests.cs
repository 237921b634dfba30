/*
 * Tests how reply JSON maps onto Device and Error objects: a devices list turns into display
 * strings through Device.ToString, and the first element of a reply array holds either an error
 * object or null.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace SocketIOSample.Tests
{
    public class ReplyTests
    {
        [Fact]
        public void DevicesEnumReplyListsAsTheReceiverShowsIt()
        {
            var reply = JsonDocument.Parse("{\"devices\": [{\"type\": \"SDI\", \"name\": \"Output 1\", \"busy\": true}, {\"name\": \"NDI\", \"busy\": false}]}");

            var devices = JsonSerializer.Deserialize<Device[]>(reply.RootElement.GetProperty("devices"));

            // The second device has no type, so its expected text holds only the name and busy
            // state.
            Assert.Equal(new[] { "SDI, Output 1, busy", "NDI, not busy" }, devices.Select((d) => d.ToString()));
        }

        [Fact]
        public void FirstReplyElementIsAnErrorOrNullOnSuccess()
        {
            var failed = JsonDocument.Parse("[{\"error\": \"not_found\", \"name\": \"room\"}, {}]").RootElement;
            var succeeded = JsonDocument.Parse("[null, {\"room_id\": \"r1\"}]").RootElement;

            var error = JsonSerializer.Deserialize<Error>(failed[0].GetRawText());
            Assert.Equal("not_found", error.Code);
            Assert.Equal("room", error.Name);
            // A JSON null deserializes to a null Error, which marks success.
            Assert.Null(JsonSerializer.Deserialize<Error>(succeeded[0].GetRawText()));
        }
    }
}
