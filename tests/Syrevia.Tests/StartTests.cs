/*
 * Walks the program's start from the Login scene through the home screen and the table list into a
 * table, with Table.Start resetting the host at the top of each test. TryLogIn fills the login
 * form and clicks like a user would, while Table.LogIn and Table.ChooseGame take the good path
 * directly. Refusals are read from the modal panel's message text, and scene changes from
 * Engine.ActiveScene.
 */
using System;
using Scripts.Network;
using Sfs2X;
using Syrevia.Game;
using Syrevia.Host;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Syrevia.Tests
{
    // The program's start: Login, the home screen and the table list.
    public class StartTests
    {
        /// <summary>
        /// Text of the modal panel, where every refusal checked here appears.
        /// </summary>
        static string Modal() { return Table.Find<ModalPanel>().message.text; }

        static void TryLogIn(string userName, string password)
        {
            King7LoginController login = Table.Find<King7LoginController>();
            login.txtUserName.text = userName;
            login.txtPassword.text = password;
            Engine.Click(Table.Child(login.gameObject, "btnLogin").GetComponent<Button>());
            // The short run lets the reply reach the modal before it is read.
            Engine.Run(0.1f);
        }

        [Fact]
        public void LogIn_RefusesAnEmptyNameAndABadPassword_ThenReachesHomeWithTheUserData()
        {
            Table.Start();
            World.Web.SetRelation("1001", "1002", UserFriends.RELATION_TYPE_FRIEND);
            SceneManager.LoadScene("Login");
            Engine.Frame();

            // An empty name is refused before any connection is made, so ConnectionManager stays
            // uninitialized.
            TryLogIn("", "123456");
            Assert.Equal("Bạn chưa nhập tên đăng nhập", Modal());
            Assert.False(ConnectionManager.IsInitialized);
            // A wrong password shows the server's message and leaves the program on Login.
            TryLogIn("an", "sai");
            Assert.Equal("Wrong password for user an", Modal());
            Assert.Equal("Login", Engine.ActiveScene);

            SmartFox sfs = Table.LogIn("an");
            Assert.Equal(Config.SFS_DEFAULT_ZONE, sfs.CurrentZone);
            Assert.Equal("1001", GameUserData.getUserID());
            Assert.Equal("token-1001", GameUserData.getUserToken());
            Assert.False(PlayerPrefs.HasKey("Password"));  // kept in memory only
            // Logging in marks the user online and loads the one friend set up at the top.
            Table.Until(() => World.Web.State("1001") == UserFriends.USER_STATE_ONLINE && UserFriends.USER_FRIENDS.Count == 1);
            Assert.Equal(UserFriends.RELATION_TYPE_FRIEND, UserFriends.IsFriend("1002"));
        }

        [Fact]
        public void ChooseGame_LogsIntoItsZoneAndListsTheRooms()
        {
            Table.Start();
            Table.LogIn("an");
            Table.ChooseGame(Config.SFS_ZONE_TLMN);

            Assert.Equal(Config.SFS_ZONE_TLMN, ConnectionManager.Connection.CurrentZone);
            RoomEntity[] rows = UnityEngine.Object.FindObjectsOfType<RoomEntity>();
            // Bàn 1 shows no lock and Bàn 2 is locked; clicking the KMS group then lists only Bàn
            // 3.
            Assert.Equal(new[] { "Bàn 1 (0/4)", "Bàn 2 (0/4)" }, Array.ConvertAll(rows, r => r.roomNo.text));
            Assert.Equal(1000.ToString("N0"), rows[0].roomBetMoneyString.text);
            Assert.False(rows[0].imgLock.gameObject.activeSelf);
            Assert.True(rows[1].imgLock.gameObject.activeSelf);
            Engine.Click(GameObject.Find("KMS").GetComponent<GroupEntity>().button);
            Engine.Frame();
            Assert.Equal("Bàn 3 (0/4)", Table.Find<RoomEntity>().roomNo.text);
        }

        [Fact]
        public void JoinTable_SendsUserJoinRoomAndLoadsTheGameScene_OrShowsTheRefusal()
        {
            Table.Start();
            Table.LogIn("an");
            Table.ChooseGame(Config.SFS_ZONE_TLMN);
            // Bàn 2 is locked, so the wrong password typed in the lobby brings the refusal.
            Table.Find<King7LobbyController>().txtPassword.text = "sai";
            Engine.Click(GameObject.Find("Bàn 2").GetComponent<RoomEntity>().button);
            Engine.Run(0.1f);
            Assert.Equal("Sai mật khẩu", Modal());

            SmartFox sfs = Table.Play("an", Config.SFS_ZONE_TLMN, 1);
            // Index 1 skips the join request sent by the refused attempt above.
            var join = Table.Sent("USER_JOIN_ROOM")[1].Params;
            Assert.Equal(Config.SFS_ZONE_TLMN, join.GetUtfString("zonename"));
            Assert.Equal(1, join.GetInt("roomid"));
            Assert.Equal("1001", join.GetUtfString("userID"));
            Assert.Equal("TLMN Game", Engine.ActiveScene);
            Assert.Equal(1, sfs.LastJoinedRoom.Id);
        }

        [Fact]
        public void BackFromTheTableListGoesHome_ALostConnectionGoesToLogin()
        {
            Table.Start();
            Table.LogIn("an");
            Table.ChooseGame(Config.SFS_ZONE_TLMN);

            // Back leaves the game zone for the default zone and the home scene.
            Engine.Click(Table.Child(Table.Find<King7LobbyController>().gameObject, "btnBack").GetComponent<Button>());
            Table.Until(() => Engine.ActiveScene == "Syrevia Games");
            Assert.Equal(Config.SFS_DEFAULT_ZONE, ConnectionManager.Connection.CurrentZone);

            // A kick from the server ends the connection, and the program returns to Login.
            Table.Server.Kick(Table.Server.GetUser(Config.SFS_DEFAULT_ZONE, "an"));
            Table.Until(() => Engine.ActiveScene == "Login");
        }
    }
}
