// The start's part of the servers: starts the SmartFoxServer stand-in at Config's host and port and the web stand-in,
// with the zones, tables and accounts a player needs to log in and reach a table. The game's own logic is not
// rebuilt: the only extension request answered here is the lobby's table join.
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.StandIn;
using Syrevia.Game;
using Syrevia.Utility;
using WebStandIn;

namespace Syrevia.Host
{
    public static class World
    {
        /// <summary>
        /// Port 8080 here matches the WebServer that Start launches, and Start points
        /// UserFriends.SOCIAL_URL at it.
        /// </summary>
        public const string SocialUrl = "http://localhost:8080/social/";

        /// <summary>
        /// Both fields are set by Start; AddPlayer and JoinTable use them, so Start must run first.
        /// </summary>
        public static SmartFoxServer Server;
        public static WebServer Web;

        public static void Start()
        {
            // The server must exist before any zones, rooms or accounts are added to it.
            Server = SmartFoxServer.Start(Config.SFS_DEFAULT_HOST, Config.SFS_DEFAULT_TCP_PORT);
            Server.AddZone(Config.SFS_DEFAULT_ZONE);
            // Each game zone gets three tables, i = 1 to 3, with amounts that grow with i: table 3
            // has cash 3000 and roomMinCash 30000. Only table 2 has password 123. Only table 3
            // uses KMS and sets DemLa, Nhanh and TruyenThong to false.
            foreach (string zone in King7GamesController.GameZones)  // the home screen's games
            {
                Server.AddZone(zone);
                for (int i = 1; i <= 3; i++)
                {
                    SFSObject vars = SFSObject.NewInstance();
                    vars.PutUtfString("roomname", "Bàn " + i);
                    vars.PutDouble("cash", 1000 * i);
                    vars.PutDouble("roomMinCash", 10000 * i);
                    vars.PutUtfString("currencyCode", i == 3 ? "KMS" : "KMK");
                    vars.PutUtfString("password", i == 2 ? "123" : "");
                    vars.PutBool("DemLa", i != 3);
                    vars.PutBool("Nhanh", i != 3);
                    vars.PutBool("TruyenThong", i != 3);
                    // Only tables in the CHAN zone carry GopGaNuoi, at 500 times the table number.
                    if (zone == Config.SFS_ZONE_CHAN) vars.PutDouble("GopGaNuoi", 500 * i);
                    // Tables hold 5 users in the SAM_LOC zone and 4 elsewhere. The password is
                    // passed here only for table 2, and JoinTable checks the room variable rather
                    // than this argument.
                    Server.CreateRoom(zone, "Bàn " + i, zone == Config.SFS_ZONE_SAM_LOC ? 5 : 4, vars, i == 2 ? "123" : null);
                }
            }
            // Every extension request is routed to JoinTable, which ignores all commands except
            // USER_JOIN_ROOM.
            Server.ExtensionHandler = JoinTable;

            // Stops a web server left by an earlier Start before a new one takes port 8080.
            if (Web != null) Web.Stop();
            Web = WebServer.Start(8080);
            UserFriends.SOCIAL_URL = SocialUrl;
            AddPlayer("an", "1001", "An Nguyễn");
            AddPlayer("binh", "1002", "Bình Trần");
            AddPlayer("cuong", "1003", "Cường Lê");
            AddPlayer("dung", "1004", "Dũng Phạm");
        }

        /// <summary>
        /// Every account gets password 123456 and the same starting cash, 500000 and 20000. The
        /// same amounts are passed to Web.AddUser, so both servers agree.
        /// </summary>
        public static void AddPlayer(string userName, string userId, string displayName, ISFSObject loginData = null)
        {
            SFSObject vars = SFSObject.NewInstance();
            vars.PutUtfString("UserID", userId);
            vars.PutUtfString("DisplayName", displayName);
            vars.PutDouble("UserCash", 500000);
            vars.PutDouble("UserCash_S", 20000);
            vars.PutUtfString("UserAvatar", "1");
            vars.PutInt("Sex", 1);
            vars.PutInt("UserVipID", 1);
            vars.PutDouble("Star", 2.5);
            // A loginData object passed in by the caller is written into: it gains the token and
            // keeps its own AppReviewFinished. Only a new object gets AppReviewFinished set to
            // true.
            ISFSObject data = loginData ?? SFSObject.NewInstance();
            data.PutUtfString("token", "token-" + userId);
            if (loginData == null) data.PutBool("AppReviewFinished", true);
            Server.AddAccount(userName, "123456", vars, data);
            Web.AddUser(userId, userName, displayName, UserFriends.USER_STATE_OFFLINE, 500000, 20000);
        }

        // USER_JOIN_ROOM {zonename, roomid, userID, password}: the game server's lobby joins the user to the table.
        public static void JoinTable(ExtensionCall call)
        {
            // Other commands get no reply at all.
            if (call.Command != "USER_JOIN_ROOM")
            {
                return;
            }
            string zone = call.Params.GetUtfString("zonename");
            Room room = Server.GetRoom(zone, call.Params.GetInt("roomid"));
            SFSObject reply = SFSObject.NewInstance();
            // The password stays null when the room is missing, so the check below never reads a
            // variable from a null room.
            string password = room == null ? null : room.GetVariable("password").GetStringValue();
            // The checks run in this order: missing room, full table, wrong password. An empty
            // password means an open table, so a join to table 2 with password 12 fails as a wrong
            // password when the table has space.
            if (room == null || room.UserCount >= room.MaxUsers || !string.IsNullOrEmpty(password) && password != call.Params.GetUtfString("password"))
            {
                reply.PutBool("status", false);
                reply.PutUtfString("message", room == null ? "Bàn không tồn tại" : room.UserCount >= room.MaxUsers ? "Bàn đã đầy" : "Sai mật khẩu");
            }
            else
            {
                Server.JoinRoom(call.Sender, room);
                reply.PutBool("status", true);
            }
            // Both success and failure reply under the same command name, and only to the sender.
            Server.Send("USER_JOIN_ROOM", reply, call.Sender);
        }
    }
}
