// Stand-in for the Sfs2X client API (SmartFoxServer 2X), written from its callers: the client.
// Events are queued and handed to listeners only in ProcessEvents; the client's state (MySelf, rooms,
// users, variables) is updated at once when the in-process server acts, before the event is handed out.
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.StandIn;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        readonly List<BaseEvent> queue = new List<BaseEvent>();
        readonly Dictionary<int, User> users = new Dictionary<int, User>();
        readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        ConfigData config;
        internal SmartFoxServer server;
        internal User session;  // the server-side user, once logged in

        public bool ThreadSafeMode { get; set; }  // no effect: events always wait for ProcessEvents
        public bool IsConnected { get { return server != null; } }
        public User MySelf { get; private set; }
        public string CurrentZone { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public List<Room> JoinedRooms { get; } = new List<Room>();
        public List<Room> RoomList { get; } = new List<Room>();

        public Room GetRoomById(int id) { return rooms.TryGetValue(id, out var r) ? r : null; }
        public Room GetRoomByName(string name) { return RoomList.Find(r => r.Name == name); }

        public void Connect(ConfigData cfg)
        {
            config = cfg;
            Connect(cfg.Host, cfg.Port);
        }

        public void Connect(string host, int port)
        {
            if (IsConnected) return;
            server = SmartFoxServer.Accept(host, port, this);
            Fire(SFSEvent.CONNECTION, "success", server != null);
        }

        public void Disconnect() { server?.Drop(this, "manual"); }
        public void KillConnection() { server?.Drop(this, "unknown"); }  // abrupt loss; no reconnection here
        public void Send(IRequest request) { server?.Handle(this, request); }  // dropped when not connected

        public void AddEventListener(string type, EventListenerDelegate listener)
        {
            listeners.TryGetValue(type, out var d);
            listeners[type] = d + listener;
        }

        public void RemoveEventListener(string type, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(type, out var d)) listeners[type] = d - listener;
        }

        public void RemoveAllEventListeners() { listeners.Clear(); }

        // Hands out the events queued so far; events raised meanwhile wait for the next call.
        public void ProcessEvents()
        {
            var batch = queue.ToArray();
            queue.Clear();
            foreach (var e in batch)
                if (listeners.TryGetValue(e.Type, out var d) && d != null) d(e);
        }

        // ---- called by the in-process server ("socket thread" side) ----

        internal string DefaultZone { get { return config?.Zone; } }

        internal void Fire(string type, params object[] keyValues)
        {
            var p = new Dictionary<string, object>();
            for (int i = 0; i < keyValues.Length; i += 2) p[(string)keyValues[i]] = keyValues[i + 1];
            queue.Add(new SFSEvent(type, p));
        }

        // This client's User for a server-side user, refreshed with copies of its variables.
        internal User Mirror(User su)
        {
            if (!users.TryGetValue(su.Id, out var u))
                users[su.Id] = u = new User(su.Id, su.Name) { IsItMe = su == session };
            u.PlayerId = su.PlayerId;
            u.vars.Clear();
            foreach (var v in su.vars.Values) u.vars[v.Name] = v.Copy();
            return u;
        }

        // This client's Room for a server-side room (added to RoomList when new), refreshed.
        internal Room Mirror(Room sr)
        {
            if (!rooms.TryGetValue(sr.Id, out var r))
            {
                rooms[sr.Id] = r = new Room(sr.Id, sr.Name, sr.GroupId, sr.MaxUsers, sr.IsPasswordProtected);
                RoomList.Add(r);
            }
            r.UserCount = sr.UserCount;
            r.vars.Clear();
            foreach (var v in sr.vars.Values) r.vars[v.Name] = (Entities.Variables.RoomVariable)v.Copy();
            return r;
        }

        internal void OnLogin(User su, string zone, List<Room> zoneRooms, ISFSObject data)
        {
            session = su;
            CurrentZone = zone;
            MySelf = Mirror(su);
            foreach (var r in zoneRooms) Mirror(r);
            Fire(SFSEvent.LOGIN, "user", MySelf, "zone", zone, "data", SFSObject.CopyOf(data));
        }

        internal void OnJoin(Room sr)
        {
            var r = Mirror(sr);
            r.UserList.Clear();
            foreach (var su in sr.UserList) r.UserList.Add(Mirror(su));
            JoinedRooms.Add(r);
            LastJoinedRoom = r;
            Fire(SFSEvent.ROOM_JOIN, "room", r);
        }

        internal void OnEnter(User su, Room sr)
        {
            var r = Mirror(sr);
            var u = Mirror(su);
            r.UserList.Add(u);
            Fire(SFSEvent.USER_ENTER_ROOM, "user", u, "room", r);
        }

        internal void OnExit(User su, Room sr)
        {
            var r = Mirror(sr);
            var u = Mirror(su);
            r.UserList.Remove(u);
            if (u == MySelf)
            {
                JoinedRooms.Remove(r);
                r.UserList.Clear();
                LastJoinedRoom = JoinedRooms.Count > 0 ? JoinedRooms[JoinedRooms.Count - 1] : null;
            }
            Fire(SFSEvent.USER_EXIT_ROOM, "user", u, "room", r);
        }

        internal void OnInvitation(User inviter, ISFSObject pars)
        {
            Fire(SFSEvent.INVITATION, "invitation", new Entities.Invitation.Invitation(Mirror(inviter), SFSObject.CopyOf(pars)));
        }

        // Connection closed: the state is reset at once, as the real API does.
        internal void Lost(string reason)
        {
            server = null;
            session = null;
            MySelf = null;
            CurrentZone = null;
            LastJoinedRoom = null;
            JoinedRooms.Clear();
            RoomList.Clear();
            users.Clear();
            rooms.Clear();
            Fire(SFSEvent.CONNECTION_LOST, "reason", reason);
        }
    }
}
