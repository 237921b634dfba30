/*
 * Owns the Socket.IO connection and the list of managers in the room. Connect builds the address
 * and query, hooks the handlers and starts connecting without waiting. The handshake then
 * continues through events: on_connection gives an auth_id, RequestRoomId turns the room name into
 * a room_id, and JoinRoom joins and fills Managers from the member list. After that, on_join and
 * on_leave keep the list current, and Refresh re-reads the members on demand. Emit is the one send
 * path used by Manager and Channel as well, and it logs each outgoing payload.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;
using System.Windows.Data;

using SocketIOClient;
using System.Timers;

namespace SocketIOSample
{
    public class Client : IDisposable
    {
        public SocketIO SocketIO { get; private set; }

        /// <summary>
        /// False before Connect and after Disconnect, when SocketIO is null.
        /// </summary>
        public bool IsConnected => SocketIO?.Connected ?? false;

        /// <summary>
        /// Lock shared with WPF for Managers; all list changes below take it because callbacks run
        /// off the UI thread.
        /// </summary>
        readonly object _locker = new object();
        public System.Collections.ObjectModel.ObservableCollection<Manager> Managers { get; } = new System.Collections.ObjectModel.ObservableCollection<Manager>();

        public Client()
        {
            // Allow the collection to be updated in non-owner threads
            BindingOperations.EnableCollectionSynchronization(Managers, _locker);
        }

        public void Dispose() => Disconnect();

        /// <summary>
        /// Requires Connect first, since SocketIO is null otherwise. data is sent as a single
        /// argument, and EmitAsync is not awaited, so the callback runs later on the socket
        /// library's thread.
        /// </summary>
        public void Emit(string name, object data, Action<SocketIOResponse> callback = null)
        {
            Console.WriteLine("--> " + name + ": " + SocketIO.JsonSerializer.Serialize(new object[] { data }).Json);

            SocketIO.EmitAsync(name, callback, new[] { data });
        }

        /// <summary>
        /// Handshake state: _room comes from Connect, _authId from on_connection and _roomId from
        /// the room-name reply, and each step reads the one before it.
        /// </summary>
        string _room;
        string _roomId;
        string _authId;

        public void Connect(string signaling, string room, string username, string password)
        {
            _room = room;

            SocketIO = new SocketIO((signaling.StartsWith("https")) ? signaling : "https://" + signaling);
            SocketIO.Options.Query = new System.Collections.Generic.Dictionary<string, string>
            {
                ["username"] = username,
                ["auth"] = "{\"password\":\"" + password + "\"}"
            };

            // A copy of the query with auth replaced by "***" is logged, so the password is not
            // printed here.
            var loggedQuery = SocketIO.Options.Query.ToDictionary((kv) => kv.Key, (kv) => kv.Key == "auth" ? "***" : kv.Value);
            Console.WriteLine("--> query: " + SocketIO.JsonSerializer.Serialize(new object[] { loggedQuery }).Json);

            SocketIO.OnError += (_, e) => OnError(e);
            SocketIO.OnConnected += (_, __) => Console.WriteLine($"<-- connected");
            SocketIO.OnDisconnected += (_, __) => Console.WriteLine($"<-- disconnected");

            // Every server event goes to EventHandler, which reacts to only three of them.
            SocketIO.OnAny(EventHandler);

            // Not awaited: Connect returns before the connection exists, and the rest of the
            // handshake happens in EventHandler.
            SocketIO.ConnectAsync();
        }

        public void Disconnect()
        {
            // The null-conditional calls let Disconnect run when Connect was never called;
            // Managers is emptied so bound views clear too.
            SocketIO?.DisconnectAsync();
            SocketIO?.Dispose();
            SocketIO = null;
            lock (_locker) Managers.Clear();
        }

        // Update the managers list if the list is no longer being updated by server
        public void Refresh() => Emit("room_members_get", _roomId, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                // GetValue<Error>(0) is null when the error slot is JSON null; only then are the
                // members in the second argument read, otherwise the list is left unchanged.
                if (response.GetValue<Error>(0) == null) // no error or error is null
                {
                    var result = response.GetValue(1);
                    var members = result.GetProperty("members");

                    // Get only managers with MIXER/ENUMERATOR mode and their restriction to _VT_MNG_PBL_ OR _VT_MNG_RCV_
                    var list = members.EnumerateObject().Select((p) => JsonSerializer.Deserialize<Manager>(p.Value))
                                                        .Where((m) => m.Mode == "enum" && (m.Name == "_VT_MNG_PBL_" || m.Name == "_VT_MNG_RCV_"))
                                                        .ToArray();

                    // The whole list is replaced under one lock, and each manager gets Client
                    // before it is added so it can send commands at once.
                    lock (_locker)
                    {
                        Managers.Clear();
                        foreach (var manager in list)
                        {
                            manager.Client = this;
                            Managers.Add(manager);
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
        /// Sends the room name to the auth_room_name_mask service under _authId; the reply's
        /// room_id is stored before JoinRoom is called, because JoinRoom sends it.
        /// </summary>
        private void RequestRoomId() => Emit("request", new
        {
            from = _authId,
            service = "auth_room_name_mask",
            data = new
            {
                room_name = _room
            }
        }, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                if (response.GetValue<Error>(0) == null) // no error or error is null
                {
                    var result = response.GetValue(1);
                    _roomId = result.GetProperty("room_id").GetString();

                    JoinRoom();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        });

        /// <summary>
        /// Joins the room by _roomId, then applies the same "enum" mode and two-name filter as
        /// Refresh and replaces the list with the reply's members.
        /// </summary>
        private void JoinRoom() => Emit("join", _roomId, (response) =>
        {
            Console.WriteLine($"<-- response: {response}");

            try
            {
                if (response.GetValue<Error>(0) == null) // no error or error is null
                {
                    var result = response.GetValue(1);
                    var members = result.GetProperty("members");

                    // Get only managers with MIXER/ENUMERATOR mode and their restriction to _VT_MNG_PBL_ OR _VT_MNG_RCV_
                    var list = members.EnumerateObject().Select((p) => JsonSerializer.Deserialize<Manager>(p.Value))
                                                        .Where((m) => m.Mode == "enum" && (m.Name == "_VT_MNG_PBL_" || m.Name == "_VT_MNG_RCV_"))
                                                        .ToArray();

                    lock (_locker)
                    {
                        Managers.Clear();
                        foreach (var manager in list)
                        {
                            manager.Client = this;
                            Managers.Add(manager);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        });

        private void OnError(string error) => Console.WriteLine($"<-- error: " + error);

        /// <summary>
        /// Runs for every incoming event; any exception, such as a missing property, is logged so
        /// that one bad event does not stop later ones. Events other than the three cases are only
        /// logged.
        /// </summary>
        private void EventHandler(string @event, SocketIOResponse response)
        {
            try
            {
                Console.WriteLine($"<-- {@event}: {response}");

                switch (@event)
                {
                    case "on_connection":
                        // Get auth_id and request room_id
                        _authId = response.GetValue(0).GetProperty("auth_id").GetString();
                        RequestRoomId();
                        break;

                    case "on_join":
                        // Get new manager's info
                        var joined = JsonSerializer.Deserialize<Manager>(response.GetValue(1));

                        // Add new manager to the list
                        // Get only with MIXER/ENUMERATOR mode and their restriction to _VT_MNG_PBL_ OR _VT_MNG_RCV_
                        if (joined.Mode == "enum" && (joined.Name == "_VT_MNG_PBL_" || joined.Name == "_VT_MNG_RCV_"))
                        {
                            // Client is assigned before the manager becomes visible in the list.
                            joined.Client = this;
                            lock (_locker) Managers.Add(joined);
                        }

                        break;

                    case "on_leave":
                        // Get leaved manager's info
                        var leaved = JsonSerializer.Deserialize<Manager>(response.GetValue(1));

                        // Remove the manager from the list
                        lock (_locker)
                        {
                            // Managers are matched by Id only; one that was filtered out on join
                            // is not found, and nothing is removed.
                            var manager = Managers.FirstOrDefault((m) => m.Id == leaved.Id);
                            if (manager != null) Managers.Remove(manager);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
    }
}
