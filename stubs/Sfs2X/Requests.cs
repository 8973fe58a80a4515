// Stand-in for the Sfs2X client API (SmartFoxServer 2X), written from its callers: the requests the code sends.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    // Requests are carried in process to Sfs2X.StandIn.SmartFoxServer, which reads their fields.
    public interface IRequest { }

    public class ExtensionRequest : IRequest
    {
        internal readonly string Command;
        internal readonly ISFSObject Params;
        internal readonly Room Room;

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null)
        {
            Command = extCmd;
            Params = parameters;
            Room = room;
        }
    }

    // Leaves the client's LastJoinedRoom.
    public class LeaveRoomRequest : IRequest { }

    public class LoginRequest : IRequest
    {
        internal readonly string UserName, Password, ZoneName;

        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;   // null or empty: the ConfigData's Zone
        }
    }

    // Sent to the client's LastJoinedRoom.
    public class PublicMessageRequest : IRequest
    {
        internal readonly string Message;
        internal readonly ISFSObject Params;

        public PublicMessageRequest(string message, ISFSObject parameters)
        {
            Message = message;
            Params = parameters;
        }
    }
}
