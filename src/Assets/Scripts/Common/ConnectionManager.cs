/*
 * Holds one static SmartFox connection for the whole client. IsInitialized only checks that it is
 * set, and SendRequest needs it set and sends each extension command to the last joined room.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

namespace Scripts.Network
{
	public static class ConnectionManager
	{
		public static SmartFox Connection { get; set; }

		public static bool IsInitialized
		{
			get { return Connection != null; }
		}

		public static void SendRequest(string cmd, ISFSObject parameters)
		{
			Connection.Send(new ExtensionRequest(cmd, parameters, Connection.LastJoinedRoom));
		}
	}
}
