// Stand-in for the Sfs2X client API (SmartFoxServer 2X), written from its callers: users, rooms, variables, invitations.
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    // A client keeps one User per user id. The stand-in server keeps its own User objects (client set).
    public class User
    {
        internal readonly Dictionary<string, UserVariable> vars = new Dictionary<string, UserVariable>();
        internal SmartFox client;                              // server side: the user's connection
        internal string zone;                                  // server side
        internal readonly List<Room> rooms = new List<Room>(); // server side: joined rooms, in order

        internal User(int id, string name) { Id = id; Name = name; }

        public int Id { get; }
        public string Name { get; }
        public bool IsItMe { get; internal set; }
        // Player id in the room the user last joined (1, 2, ... the lowest free); 0 when in no room.
        public int PlayerId { get; internal set; }

        public UserVariable GetVariable(string name) { return vars.TryGetValue(name, out var v) ? v : null; }
        public bool ContainsVariable(string name) { return vars.ContainsKey(name); }
    }

    // A client keeps one Room per room id; UserList is kept only for joined rooms.
    public class Room
    {
        internal readonly Dictionary<string, RoomVariable> vars = new Dictionary<string, RoomVariable>();
        internal string zone;                                  // server side

        internal Room(int id, string name, string groupId, int maxUsers, bool passwordProtected)
        {
            Id = id; Name = name; GroupId = groupId; MaxUsers = maxUsers; IsPasswordProtected = passwordProtected;
        }

        public int Id { get; }
        public string Name { get; }
        public string GroupId { get; }
        public int MaxUsers { get; }
        public bool IsPasswordProtected { get; }
        public int UserCount { get; internal set; }
        public List<User> UserList { get; } = new List<User>();

        public User GetUserByName(string name) { return UserList.Find(u => u.Name == name); }
        public RoomVariable GetVariable(string name) { return vars.TryGetValue(name, out var v) ? v : null; }
        public bool ContainsVariable(string name) { return vars.ContainsKey(name); }
    }
}

namespace Sfs2X.Entities.Variables
{
    // Typed as the real one: GetIntValue on a double variable throws InvalidCastException.
    public class UserVariable
    {
        internal UserVariable(string name, object value) { Name = name; Value = value; }

        public string Name { get; }
        public object Value { get; }

        public bool GetBoolValue() { return (bool)Value; }
        public int GetIntValue() { return (int)Value; }
        public double GetDoubleValue() { return (double)Value; }
        public string GetStringValue() { return Value as string; }

        internal virtual UserVariable Copy() { return new UserVariable(Name, Data.SFSObject.Copy(Value)); }
    }

    // As in the older SFS2X C# API, a RoomVariable is a UserVariable (the code casts it).
    public class RoomVariable : UserVariable
    {
        internal RoomVariable(string name, object value) : base(name, value) { }

        internal override UserVariable Copy() { return new RoomVariable(Name, Data.SFSObject.Copy(Value)); }
    }
}

namespace Sfs2X.Entities.Invitation
{
    public class Invitation
    {
        internal Invitation(User inviter, Data.ISFSObject pars) { Inviter = inviter; Params = pars; }

        public User Inviter { get; }
        public Data.ISFSObject Params { get; }
    }
}
