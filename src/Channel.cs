/*
 * Represents one channel of a manager, as read from a "channels" JSON array, and turns user
 * actions into commands sent through the shared Client to the owning Manager's Id. Client and
 * Manager are not serialized and are assigned after deserialization by Manager.EnumerateChannels,
 * so both must be set before any method runs. Replies arrive in callbacks off the UI thread.
 * UpdateInfo refills Info under _locker so bindings can follow it, while GetProps and
 * GetWebGuestSettings wait a fixed delay and return whatever their callback stored by then.
 * GetFrame decodes an image reply and shows it in a modal FrameWindow on the UI thread.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace SocketIOSample
{
    public class Channel
    {
        [JsonIgnore]
        public Client Client { get; set; }

        [JsonIgnore]
        public Manager Manager { get; set; }

        [JsonPropertyName("channelId")]
        public string Id { get; set; }

        [JsonPropertyName("channelPeerID")]
        public string PeerId { get; set; }

        /// <summary>
        /// Type and State are kept as the raw numbers received; nothing here gives them a meaning.
        /// </summary>
        [JsonPropertyName("channelType")]
        public int Type { get; set; }

        [JsonPropertyName("channelState")]
        public int State { get; set; }

        [JsonPropertyName("channelStatus")]
        public string Status { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("location")]
        public string Location { get; set; }

        /// <summary>
        /// Lock shared with WPF through EnableCollectionSynchronization; every change to Info made
        /// off the UI thread takes it.
        /// </summary>
        readonly object _locker = new object();
        [JsonIgnore]
        public System.Collections.ObjectModel.ObservableCollection<string> Info { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        /// <summary>
        /// Channels are built by JsonSerializer inside socket callbacks, so the registration is run
        /// on the UI thread through Dispatcher.Invoke, which blocks the constructing thread until
        /// it has finished.
        /// </summary>
        public Channel()
        {
            // Allow the collection to be updated in non-owner threads
            Application.Current.Dispatcher.Invoke(() => BindingOperations.EnableCollectionSynchronization(Info, _locker));
        }

        /// <summary>
        /// Sends channel_start. For a manager named "_VT_MNG_RCV_", params carries output_type,
        /// with NDI used when device is null: Start("Virtual") sends "output_type=Virtual" and
        /// Start() sends "output_type=NDI". Other managers get an empty params string. The reply is
        /// only logged.
        /// </summary>
        public void Start(string device = null) => Client.Emit("request", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_start",
                channel_name = Name,
                @params = Manager.Name == "_VT_MNG_RCV_" ? $"output_type={device ?? "NDI"}" : ""
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");
        });

        /// <summary>
        /// Sends channel_stop with empty params; the reply is only logged, so a refused stop shows
        /// up only in the log.
        /// </summary>
        public void Stop() => Client.Emit("request", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_stop",
                channel_name = Name,
                @params = ""
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");
        });

        /// <summary>
        /// Requests four fixed properties and replaces Info with one "name: value" line per
        /// property in the reply.
        /// </summary>
        public void UpdateInfo() => Client.Emit("request", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_info_get",
                channel_name = Name,
                props = new string[] { "type", "video_format", "video_fps", "stat::status" }
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                var result = response.GetValue(0);
                // props is an array of single-key objects, and the first key of each becomes a
                // line, e.g. [{"type":"x"},{"video_fps":25}] gives "type: x" and "video_fps: 25".
                var props = result.GetProperty("props");

                // Get a list of "name: value" strings
                var lines = props.EnumerateArray().Select((i) => i.EnumerateObject().FirstOrDefault())
                                                  .Select((p) => $"{p.Name}: {p.Value}");

                // The query is lazy, so the JSON is walked inside the lock; an exception there
                // leaves Info cleared or partly refilled, and the catch below logs it.
                lock (_locker)
                {
                    Info.Clear();
                    foreach (var line in lines) Info.Add(line);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        });

        /// <summary>
        /// Asks for a single property and returns its text after a fixed 500 ms wait. Emit is not
        /// awaited and the callback writes value from another thread, so a reply that comes later
        /// than the wait, or one that fails to parse, yields null.
        /// </summary>
        public async Task<string> GetProps(string name)
        {
            string value = null;

            Client.Emit("request", new
            {
                type = "command",
                to = Manager.Id,
                command = new
                {
                    command = "channel_info_get",
                    channel_name = Name,
                    props = new string[] { name }
                }
            }, (response) =>
            {
                Console.WriteLine($"<-- response: {response}");

                try
                {
                    var result = response.GetValue(0);
                    var props = result.GetProperty("props");
                    // Only the first entry of props is read; an empty array makes First throw,
                    // which leaves value null.
                    var prop = props.EnumerateArray().Select((i) => i.EnumerateObject().FirstOrDefault()).First();

                    // JsonElement.ToString gives the unquoted text for a JSON string and the raw
                    // JSON for other kinds.
                    value = prop.Value.ToString();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"exception: {ex.Message}");
                }
            });

            await Task.Delay(500);

            return value;
        }

        /// <summary>
        /// Sent as a "message" event with no callback, so nothing confirms it. props is one string
        /// of the form name="value", e.g. SetProps("a", "b") sends a="b".
        /// </summary>
        public void SetProps(string name, string value) => Client.Emit("message", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_props_set",
                channel_name = Name,
                props = name + "=\"" + value + "\""
            }
        });

        /// <summary>
        /// Also sent without a callback; unlike SetProps, props here is an array of names.
        /// </summary>
        public void RemoveProps(string name) => Client.Emit("message", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_props_remove",
                channel_name = Name,
                props = new string[] { name }
            }
        });

        /// <summary>
        /// Requests a 300 x 250 frame; the reply's binary.data is a JSON array of byte values.
        /// </summary>
        public void GetFrame() => Client.Emit("request", new
        {
            type = "command",
            to = Manager.Id,
            command = new
            {
                command = "channel_frame_get",
                channel_name = Name,
                width = 300,
                height = 250
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                var result = response.GetValue(0);
                var binary = result.GetProperty("binary");
                var data = binary.GetProperty("data");

                // Each element must fit a byte (0 to 255); GetByte throws otherwise and the catch
                // logs it.
                var bytes = data.EnumerateArray()
                                .Select((i) => i.GetByte())
                                .ToArray();

                using var stream = new System.IO.MemoryStream(bytes);
                // Invoke blocks this callback until the modal ShowDialog returns, so the stream is
                // disposed only after the window has closed; WPF objects are created inside it
                // because they belong to the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var wnd = new FrameWindow() { Owner = Application.Current.MainWindow };
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    img.BeginInit();
                    img.StreamSource = stream;
                    img.EndInit();
                    wnd.Image.Source = img;
                    wnd.ShowDialog();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        });

        /// <summary>
        /// Works in two steps: it awaits GetProps("peer::id") to learn which peer to address, then
        /// sends webguest:control:get there and waits 200 ms. It returns the raw JSON of the
        /// reply's response field, or null if no reply arrives within the wait or the first
        /// argument is a string error.
        /// </summary>
        public async Task<string> GetWebGuestSettings()
        {
            var id = await GetProps("peer::id");
            string settings = null;

            Client.Emit("request", new
            {
                type = "command",
                to = id,
                command = new
                {
                    command = "webguest:control:get"
                }
            }, (response) =>
            {
                Console.WriteLine($"<-- response: {response}");

                try
                {
                    var res = response.GetValue(0);
                    // The first argument is the error slot. GetString returns null only for a JSON
                    // null, so a string error skips the read, and any other kind throws and is
                    // logged.
                    if (res.GetString() == null) // no error or error is null
                    {
                        var result = response.GetValue(1);
                        var data = result.GetProperty("response");
                        // GetRawText keeps the value as JSON text, which SetWebGuestSettings can
                        // parse back.
                        settings = data.GetRawText();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"exception: {ex.Message}");
                }
            });

            await Task.Delay(200);

            return settings;
        }

        /// <summary>
        /// async void: exceptions from parsing settings, such as invalid JSON, cannot reach the
        /// caller, so they are logged here.
        /// </summary>
        public async void SetWebGuestSettings(string settings)
        {
            try
            {
                // The same peer::id lookup as GetWebGuestSettings, so this also waits at least 500
                // ms before sending.
                var id = await GetProps("peer::id");

                // settings is parsed into a JsonDocument so it is sent as a nested JSON value
                // rather than as a quoted string; the message has no callback.
                Client.Emit("message", new
                {
                    type = "command",
                    to = id,
                    command = new
                    {
                        command = "webguest:control:set",
                        value = JsonDocument.Parse(settings)
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Text shown when a channel appears in a list, e.g. "loc, name".
        /// </summary>
        public override string ToString() => $"{Location}, {Name}";
    }
}
