// In-process stand-in of a SmartFoxServer 2X: zones, accounts, login, rooms, public messages, variables,
// invitations, disconnect and kick. Extension requests (the game's own logic) are recorded and handed to
// ExtensionHandler; it invents no reply. Everything runs on the caller's thread; no locks.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Sfs2X.StandIn
{
    public class ExtensionCall
    {
        public User Sender;     // server-side user
        public string Command;
        public SFSObject Params;
        public Room Room;       // server-side room; null = zone level
    }

    public class SmartFoxServer
    {
        class Zone
        {
            public readonly List<Room> Rooms = new List<Room>();
            public readonly List<User> Users = new List<User>();
            public int NextRoomId;
        }

        class Account { public string Password; public SFSObject Vars, Data; }

        static readonly Dictionary<string, SmartFoxServer> listening = new Dictionary<string, SmartFoxServer>();

        readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<SmartFox> clients = new List<SmartFox>();
        string key;
        int nextUserId;

        public Action<ExtensionCall> ExtensionHandler;
        public List<ExtensionCall> Requests { get; } = new List<ExtensionCall>();

        static string Key(string host, int port)
        {
            host = host.ToLowerInvariant();
            return (host == "localhost" ? "127.0.0.1" : host) + ":" + port;
        }

        public static SmartFoxServer Start(string host, int port)
        {
            var k = Key(host, port);
            if (listening.TryGetValue(k, out var old)) old.Stop();
            return listening[k] = new SmartFoxServer { key = k };
        }

        public void Stop()
        {
            foreach (var c in clients.ToArray()) Drop(c, "unknown");
            if (listening.TryGetValue(key, out var s) && s == this) listening.Remove(key);
        }

        public void AddZone(string name)
        {
            if (!zones.ContainsKey(name)) zones[name] = new Zone();
        }

        public void AddAccount(string userName, string password, ISFSObject userVariables, ISFSObject loginData = null)
        {
            accounts[userName] = new Account { Password = password, Vars = SFSObject.CopyOf(userVariables), Data = SFSObject.CopyOf(loginData) };
        }

        public Room CreateRoom(string zone, string name, int maxUsers, ISFSObject roomVariables = null, string password = null, string groupId = "default")
        {
            if (!zones.TryGetValue(zone, out var z)) throw new ArgumentException("Zone " + zone + " does not exist");
            if (z.Rooms.Exists(r => r.Name == name)) throw new ArgumentException("A Room with the same name already exists: " + name);
            var room = new Room(++z.NextRoomId, name, groupId, maxUsers, !string.IsNullOrEmpty(password)) { zone = zone };
            SetVars(room.vars, roomVariables, (k, v) => new RoomVariable(k, v));
            z.Rooms.Add(room);
            // Every user of the zone hears ROOM_ADD whatever the groupId; the real server tells
            // only users subscribed to the room's group.
            foreach (var u in z.Users) u.client?.Fire(SFSEvent.ROOM_ADD, "room", u.client.Mirror(room));
            return room;
        }

        public User GetUser(string zone, string name)
        {
            return zones.TryGetValue(zone, out var z) ? z.Users.Find(u => u.Name == name) : null;
        }

        public Room GetRoom(string zone, int id)
        {
            return zones.TryGetValue(zone, out var z) ? z.Rooms.Find(r => r.Id == id) : null;
        }

        public void Send(string cmd, ISFSObject pars, User recipient)
        {
            recipient?.client?.Fire(SFSEvent.EXTENSION_RESPONSE, "cmd", cmd, "params", SFSObject.CopyOf(pars));
        }

        public void Send(string cmd, ISFSObject pars, Room room)
        {
            foreach (var u in room.UserList.ToArray()) Send(cmd, pars, u);
        }

        // As the server API's joinRoom(user, room): the user then leaves the room it joined before.
        // Full room: ROOM_JOIN_ERROR. No password check (the extension decides).
        public void JoinRoom(User user, Room room)
        {
            if (user?.client == null || room == null || room.UserList.Contains(user)) return;
            if (room.UserCount >= room.MaxUsers)
            {
                user.client.Fire(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", "Room " + room.Name + " is full", "errorCode", (short)20);
                return;
            }
            var previous = user.rooms.LastOrDefault();
            int id = 1;
            while (room.UserList.Exists(u => u.PlayerId == id)) id++;
            user.PlayerId = id;
            user.rooms.Add(room);
            room.UserList.Add(user);
            room.UserCount = room.UserList.Count;
            user.client.OnJoin(room);
            foreach (var u in room.UserList) if (u != user) u.client?.OnEnter(user, room);
            CountChanged(room);
            if (previous != null) LeaveRoom(user, previous);
        }

        // USER_EXIT_ROOM to everyone in the room, the leaver included.
        public void LeaveRoom(User user, Room room)
        {
            if (user == null || room == null || !room.UserList.Contains(user)) return;
            var inRoom = room.UserList.ToArray();
            room.UserList.Remove(user);
            room.UserCount = room.UserList.Count;
            user.rooms.Remove(room);
            if (user.rooms.Count == 0) user.PlayerId = 0;
            foreach (var u in inRoom) u.client?.OnExit(user, room);
            CountChanged(room);
        }

        // A null value deletes the variable. USER_VARIABLES_UPDATE to the user and everyone sharing a room with it.
        public void SetUserVariables(User user, ISFSObject vars)
        {
            var changed = SetVars(user.vars, vars, (k, v) => new UserVariable(k, v));
            var to = new List<User> { user };
            foreach (var r in user.rooms) to.AddRange(r.UserList.Where(u => !to.Contains(u)));
            foreach (var u in to)
                u.client?.Fire(SFSEvent.USER_VARIABLES_UPDATE, "user", u.client.Mirror(user), "changedVars", new List<string>(changed));
        }

        // ROOM_VARIABLES_UPDATE to everyone in the room.
        public void SetRoomVariables(Room room, ISFSObject vars)
        {
            var changed = SetVars(room.vars, vars, (k, v) => new RoomVariable(k, v));
            foreach (var u in room.UserList.ToArray())
                u.client?.Fire(SFSEvent.ROOM_VARIABLES_UPDATE, "room", u.client.Mirror(room), "changedVars", new List<string>(changed));
        }

        public void SendInvitation(User inviter, User invitee, ISFSObject pars)
        {
            invitee?.client?.OnInvitation(inviter, pars);
        }

        /// <summary>
        /// Drops the connection at once with reason "kick"; the real server's kick can first send
        /// the user a message and wait a delay before disconnecting.
        /// </summary>
        public void Kick(User user)
        {
            if (user?.client != null) Drop(user.client, "kick");
        }

        // The connection drops for a moment and comes back (high-resilience reconnection): the session stays.
        public void Reconnect(User user)
        {
            if (user?.client == null) return;
            user.client.Fire(SFSEvent.CONNECTION_RETRY);
            user.client.Fire(SFSEvent.CONNECTION_RESUME);
        }

        // ---- transport, called by SmartFox ----

        internal static SmartFoxServer Accept(string host, int port, SmartFox client)
        {
            if (host == null || !listening.TryGetValue(Key(host, port), out var s)) return null;
            s.clients.Add(client);
            return s;
        }

        // Closes a connection: the user leaves its rooms and zone, the client gets CONNECTION_LOST.
        internal void Drop(SmartFox c, string reason)
        {
            clients.Remove(c);
            var user = c.session;
            if (user != null)
            {
                user.client = null;
                foreach (var r in user.rooms.ToArray()) LeaveRoom(user, r);
                zones[user.zone].Users.Remove(user);
            }
            c.Lost(reason);
        }

        internal void Handle(SmartFox c, IRequest request)
        {
            if (request is LoginRequest login) { Login(c, login); return; }
            var user = c.session;
            if (user == null) return;  // not logged in: dropped
            var z = zones[user.zone];
            var last = c.LastJoinedRoom == null ? null : z.Rooms.Find(r => r.Id == c.LastJoinedRoom.Id);
            if (request is ExtensionRequest x)
            {
                var call = new ExtensionCall
                {
                    Sender = user, Command = x.Command, Params = SFSObject.CopyOf(x.Params),
                    Room = x.Room == null ? null : z.Rooms.Find(r => r.Id == x.Room.Id)
                };
                Requests.Add(call);
                ExtensionHandler?.Invoke(call);
            }
            else if (request is LeaveRoomRequest)
                LeaveRoom(user, last);
            else if (request is PublicMessageRequest m && last != null && last.UserList.Contains(user))
                foreach (var u in last.UserList.ToArray())
                    u.client?.Fire(SFSEvent.PUBLIC_MESSAGE, "room", u.client.Mirror(last), "sender", u.client.Mirror(user),
                        "message", m.Message, "data", m.Params == null ? null : SFSObject.CopyOf(m.Params));
        }

        /// <summary>
        /// Accepts only names added with AddAccount and compares the password as plain text, as a
        /// zone with custom login would; a real zone without custom login lets in any name.
        /// </summary>
        void Login(SmartFox c, LoginRequest req)
        {
            var zoneName = string.IsNullOrEmpty(req.ZoneName) ? c.DefaultZone : req.ZoneName;
            string error = null;
            short code = 0;
            if (c.session != null) { error = "User " + c.session.Name + " is already logged in"; code = 6; }
            else if (zoneName == null || !zones.ContainsKey(zoneName)) { error = "Requested Zone " + zoneName + " does not exist"; code = 1; }
            else if (req.UserName == null || !accounts.ContainsKey(req.UserName)) { error = "User name " + req.UserName + " is not recognized"; code = 2; }
            else if (accounts[req.UserName].Password != req.Password) { error = "Wrong password for user " + req.UserName; code = 3; }
            else if (GetUser(zoneName, req.UserName) != null) { error = "User " + req.UserName + " is already logged in Zone " + zoneName; code = 6; }
            if (error != null)
            {
                c.Fire(SFSEvent.LOGIN_ERROR, "errorMessage", error, "errorCode", code);
                return;
            }
            var account = accounts[req.UserName];
            var user = new User(++nextUserId, req.UserName) { client = c, zone = zoneName };
            SetVars(user.vars, account.Vars, (k, v) => new UserVariable(k, v));
            var z = zones[zoneName];
            z.Users.Add(user);
            c.OnLogin(user, zoneName, z.Rooms, account.Data);
        }

        /// <summary>
        /// Spectators are not modelled: sCount is always 0, whereas on the real server it carries
        /// the room's spectator count.
        /// </summary>
        void CountChanged(Room room)
        {
            foreach (var u in zones[room.zone].Users)
                u.client?.Fire(SFSEvent.USER_COUNT_CHANGE, "room", u.client.Mirror(room), "uCount", room.UserCount, "sCount", 0);
        }

        // Typed values of an ISFSObject become variables (copied); returns the names changed.
        static List<string> SetVars<T>(Dictionary<string, T> vars, ISFSObject src, Func<string, object, T> make)
        {
            var changed = new List<string>();
            if (src is SFSObject o)
                foreach (var kv in o.data)
                {
                    if (kv.Value == null) vars.Remove(kv.Key);
                    else vars[kv.Key] = make(kv.Key, SFSObject.Copy(kv.Value));
                    changed.Add(kv.Key);
                }
            return changed;
        }
    }
}
