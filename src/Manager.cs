/*
 * Represents one manager peer in the room and sends commands addressed to its Id. Client creates
 * it from member lists and assigns Client afterwards, so Client must be set before any method
 * runs. EnumerateChannels and EnumerateDevices fill Channels and Devices from reply callbacks
 * under _locker and link each channel back to this manager and to the shared Client. GetProps,
 * SetProps and RemoveProps work like the Channel versions, but for manager properties.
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
    public class Manager
    {
        [JsonIgnore]
        public Client Client { get; set; }

        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("mode")]
        public string Mode { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("location")]
        public string Location { get; set; }

        /// <summary>
        /// One lock guards both Channels and Devices.
        /// </summary>
        readonly object _locker = new object();
        [JsonIgnore]
        public System.Collections.ObjectModel.ObservableCollection<Channel> Channels { get; } = new System.Collections.ObjectModel.ObservableCollection<Channel>();
        [JsonIgnore]
        public System.Collections.ObjectModel.ObservableCollection<Device> Devices { get; } = new System.Collections.ObjectModel.ObservableCollection<Device>();

        /// <summary>
        /// Managers are built by JsonSerializer inside socket callbacks, so each registration is
        /// run on the UI thread through a blocking Dispatcher.Invoke.
        /// </summary>
        public Manager()
        {
            // Allow the collection to be updated in non-owner threads
            Application.Current.Dispatcher.Invoke(() => BindingOperations.EnableCollectionSynchronization(Channels, _locker));
            Application.Current.Dispatcher.Invoke(() => BindingOperations.EnableCollectionSynchronization(Devices, _locker));
        }

        /// <summary>
        /// Sends channels_enum with params "all". A JSON null channels value deserializes to null
        /// and leaves Channels as it was; otherwise the list is replaced.
        /// </summary>
        public void EnumerateChannels() => Client.Emit("request", new
        {
            type = "command",
            to = Id,
            command = new
            {
                command = "channels_enum",
                @params = "all"
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                var data = response.GetValue(0).GetProperty("channels");

                var channels = JsonSerializer.Deserialize<Channel[]>(data);
                if (channels != null)
                {
                    lock (_locker)
                    {
                        Channels.Clear();
                        // Sorted by Location, then Name, so the order does not depend on the order
                        // of the reply.
                        foreach (var channel in channels.OrderBy((c) => c.Location).ThenBy((c) => c.Name))
                        {
                            channel.Client = Client;
                            channel.Manager = this;
                            Channels.Add(channel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        });

        /// <summary>
        /// Acts only for a manager named "_VT_MNG_RCV_"; for any other name Devices is left
        /// unchanged.
        /// </summary>
        public void EnumerateDevices()
        {
            if (Name == "_VT_MNG_RCV_") // Only has input devices
            {
                lock (_locker)
                {
                    // The two fixed entries are put in at once, so they stay first and remain even
                    // if the request fails.
                    Devices.Clear();
                    Devices.Add(new Device { Name = "NDI" });
                    Devices.Add(new Device { Name = "Virtual" });
                }

                Client.Emit("request", new
                {
                    type = "command",
                    to = Id,
                    command = new
                    {
                        command = "devices_enum"
                    }
                }, (response) =>
                {
                    Console.WriteLine($"<-- response: {response}");

                    try
                    {
                        var data = response.GetValue(0).GetProperty("devices");

                        var devices = JsonSerializer.Deserialize<Device[]>(data);
                        if (devices != null)
                        {
                            // Devices is not cleared here, so the reply's devices are appended
                            // after the fixed entries, sorted by Name.
                            lock (_locker)
                                foreach (var device in devices.OrderBy((d) => d.Name))
                                    Devices.Add(device);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"exception: {ex.Message}");
                    }
                });
            }
        }

        /// <summary>
        /// Same pattern as Channel.GetProps, but with mng_props_get: it returns null unless the
        /// reply is parsed within the 500 ms wait.
        /// </summary>
        public async Task<string> GetProps(string name)
        {
            string value = null;

            Client.Emit("request", new
            {
                type = "command",
                to = Id,
                command = new
                {
                    command = "mng_props_get",
                    props = new string[] { name }
                }
            }, (response) =>
            {
                Console.WriteLine($"<-- response: {response}");

                try
                {
                    var result = response.GetValue(0);
                    var props = result.GetProperty("props");
                    var prop = props.EnumerateArray().Select((i) => i.EnumerateObject().FirstOrDefault()).First();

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
        /// Sent without a callback; props is one string of the form name="value".
        /// </summary>
        public void SetProps(string name, string value) => Client.Emit("message", new
        {
            type = "command",
            to = Id,
            command = new
            {
                command = "mng_props_set",
                props = name + "=\"" + value + "\""
            }
        });

        /// <summary>
        /// Sent without a callback; props is an array of property names.
        /// </summary>
        public void RemoveProps(string name) => Client.Emit("message", new
        {
            type = "command",
            to = Id,
            command = new
            {
                command = "mng_props_remove",
                props = new string[] { name }
            }
        });

        public override string ToString() => $"{Location}, {Name}";
    }
}
