using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.StandIn;
using Syrevia.Game;
using Syrevia.Host;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrevia.Tests
{
    // Shared steps: fresh stand-ins and engine, log a client in, seat users, run frames, play the game server.
    public static class Table
    {
        public static SmartFoxServer Server { get { return World.Server; } }

        /// <summary>The game zone the test plays in: Seat, ServerUser and Push work in it.</summary>
        public static string Zone;

        /// <summary>
        /// Zone and the engine are static and shared, which is why the assembly turns off test
        /// parallelization. Every test must begin here.
        /// </summary>
        public static void Start(string zone = Config.SFS_ZONE_TLMN)
        {
            // Set first, because Seat, ServerUser, Push and the room lookups all read it.
            Zone = zone;
            Engine.Reset();
            // Cleared so that what LogIn and Play return is the connection made in this test, not
            // one left from the last.
            ConnectionManager.Connection = null;
            UserFriends.CleanFriendList();
            // Wiped so nothing an earlier test saved is read back.
            PlayerPrefs.DeleteAll();
            World.Start();
            Scenes.Register();
        }

        /// <summary>
        /// The login goes out with a fixed password and empty parameters. ProcessEvents handles the
        /// queued connection and login events before the client is returned.
        /// </summary>
        public static SmartFox Connect(string userName, string zone)
        {
            var sfs = new SmartFox();
            sfs.Connect(Config.SFS_DEFAULT_HOST, Config.SFS_DEFAULT_TCP_PORT);
            sfs.Send(new LoginRequest(userName, "123456", zone, SFSObject.NewInstance()));
            sfs.ProcessEvents();
            return sfs;
        }

        /// <summary>Logs other users into a game zone and seats them at a table; returns the first one's client.</summary>
        public static SmartFox Seat(int roomId, params string[] userNames)
        {
            // Stays null when no names are given, so Seat with an empty list returns null.
            SmartFox first = null;
            foreach (string name in userNames)
            {
                SmartFox sfs = Connect(name, Zone);
                // The server joins the user to the room directly rather than through a client
                // request. ProcessEvents then lets the client take in the join.
                Server.JoinRoom(Server.GetUser(Zone, name), Server.GetRoom(Zone, roomId));
                sfs.ProcessEvents();
                if (first == null) first = sfs;
            }
            return first;
        }

        /// <summary>Logs in through the Login screen as a user does; the home screen is then running.</summary>
        public static SmartFox LogIn(string userName, string password = "123456")
        {
            // A loaded scene only becomes active on the next frame, so one frame runs before its
            // controller is looked up.
            SceneManager.LoadScene("Login");
            Engine.Frame();
            King7LoginController login = Find<King7LoginController>();
            login.txtUserName.text = userName;
            login.txtPassword.text = password;
            Engine.Click(Child(login.gameObject, "btnLogin").GetComponent<Button>());
            // The login goes through HTTP in the background, so frames run until the home screen
            // opens.
            Until(() => Engine.ActiveScene == "Syrevia Games");
            return ConnectionManager.Connection;
        }

        /// <summary>Chooses the game on the home screen; its table list is then running.</summary>
        public static void ChooseGame(string zone)
        {
            // Home screen entries are found by object name, which here is the zone string itself.
            Engine.Click(GameObject.Find(zone).GetComponent<GameEntity>().button);
            Until(() => Engine.ActiveScene == "Syrevia Lobby");
        }

        /// <summary>Logs in, chooses the game on the home screen and joins the table from the table list.</summary>
        public static SmartFox Play(string userName, string zone, int roomId, string password = "")
        {
            LogIn(userName);
            ChooseGame(zone);
            // Set before any row is clicked, so the join uses it.
            Find<King7LobbyController>().txtPassword.text = password;
            // Clicking a group lists its tables, and one frame lets the rows appear. The loop
            // stops at the first row with the id. If no group has it, the Until below times out.
            foreach (GroupEntity group in UnityEngine.Object.FindObjectsOfType<GroupEntity>())
            {
                Engine.Click(group.button);
                Engine.Frame();
                RoomEntity row = Array.Find(UnityEngine.Object.FindObjectsOfType<RoomEntity>(), r => r.roomID == roomId);
                if (row != null)
                {
                    Engine.Click(row.button);
                    break;
                }
            }
            // Any scene whose name ends in " Game" counts as the table. The extra frame lets that
            // scene start up before returning.
            Until(() => Engine.ActiveScene.EndsWith(" Game"));
            Engine.Frame();
            return ConnectionManager.Connection;
        }

        /// <summary>Seats the other users at table 1 first, then logs "an" in and joins the table through the screens.</summary>
        public static SmartFox Open(string zone, params string[] others)
        {
            Start(zone);
            // The others are seated before "an", so the table he joins already has them.
            if (others.Length > 0) Seat(1, others);
            return Play("an", zone, 1);
        }

        /// <summary>The connection comes back: the table asks for its state again.</summary>
        public static void Reconnect()
        {
            Server.Reconnect(ServerUser("an"));
            Engine.Run(0.1f);
            // Sent counts every request since the world started, so this holds only if nothing
            // asked for GAME_STATE before the reconnect.
            Assert.Single(Sent("GAME_STATE"));
        }

        /// <summary>The user leaves table 1 (for "an": the server takes him out).</summary>
        public static void Leave(string user) { Server.LeaveRoom(ServerUser(user), Server.GetRoom(Zone, 1)); }

        /// <summary>The frames run on: "an" is back at the table list and out of table 1.</summary>
        public static void Left()
        {
            Engine.Run(0.1f);
            Assert.Equal("Syrevia Lobby", Engine.ActiveScene);
            Assert.DoesNotContain(ServerUser("an"), Server.GetRoom(Zone, 1).UserList);
        }

        /// <summary>The game ends with no pay-out and the table goes on by the command given: the registered leave is done.</summary>
        public static void FinishAndLeave(string next, ISFSObject pars)
        {
            // An empty userAffect array means no seat's cash changes.
            Push("GAME_FINISH", Obj("userAffect", new SFSArray()));
            Push(next, pars);
            Left();
        }

        /// <summary>Runs frames until the condition holds (HTTP replies arrive in the background).</summary>
        public static void Until(Func<bool> condition, float maxSeconds = 10f)
        {
            // Wall-clock time, not engine time: a condition that is never met fails the test after
            // maxSeconds. A condition that already holds returns without running a frame.
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < maxSeconds, "condition not reached in time");
                Engine.Frame();
                // Gives background threads time to deliver their replies between frames.
                Thread.Sleep(1);
            }
        }

        /// <summary>Answers each extension request with that command by the reply the function builds.</summary>
        public static void Reply(string cmd, Func<ExtensionCall, ISFSObject> reply)
        {
            // The earlier handler is kept, so Reply calls stack. The newest is checked first, and
            // a command no handler matches gets no answer.
            Action<ExtensionCall> previous = Server.ExtensionHandler;
            Server.ExtensionHandler = call =>
            {
                if (call.Command != cmd) { if (previous != null) previous(call); return; }
                ISFSObject pars = reply(call);
                // Set after the function builds the reply, so any status it put is overwritten. A
                // failure reply has to go through Server.Send directly.
                pars.PutBool("status", true);
                Server.Send(cmd, pars, call.Sender);
            };
        }

        /// <summary>The game server pushes a command to "an"; the frames run on.</summary>
        public static void Push(string cmd, ISFSObject pars)
        {
            // Always forced to true. The tests send status false with Server.Send instead.
            pars.PutBool("status", true);
            Server.Send(cmd, pars, ServerUser("an"));
            Engine.Run(0.1f);
        }

        /// <summary>The game server's friend notices to "an": 1002 (a friend) plays, 1004 asks to be a friend and is accepted.</summary>
        public static void FriendNotices()
        {
            SFSObject state = SFSObject.NewInstance();
            state.PutUtfString("userId", "1002");
            state.PutInt("state", UserFriends.USER_STATE_PLAYING);
            Push("PLAYER_CHANGE_STATE", state);
            SFSObject request = SFSObject.NewInstance();
            request.PutUtfString("userId", "1004");
            request.PutUtfString("username", "dung");
            request.PutUtfString("displayName", "Dũng Phạm");
            request.PutFloat("star", 1f);
            request.PutUtfString("avatar", "3");
            request.PutInt("state", UserFriends.USER_STATE_ONLINE);
            Push("FRIEND_REQUEST_NOTIFY", request);
            // Checked between pushes: after the request alone, 1004 only awaits acceptance.
            Assert.Equal(UserFriends.RELATION_TYPE_ACCEPT_AWAIT, UserFriends.IsFriend("1004"));
            SFSObject relation = SFSObject.NewInstance();
            relation.PutUtfString("userId", "1004");
            relation.PutInt("action", UserFriends.USERFRIEND_ACTION_ACCEPT);
            Push("USER_RELATIONSHIP_UPDATE", relation);
            Assert.Equal(UserFriends.USER_STATE_PLAYING, UserFriends.USER_FRIENDS["1002"].state);
            Assert.Equal(UserFriends.RELATION_TYPE_FRIEND, UserFriends.IsFriend("1004"));
        }

        /// <summary>A seated player as the game server lists it (userID .. star), one of the host's accounts.</summary>
        public static SFSObject PlayerObject(string user, int noPlayer)
        {
            // Only these four names work. Any other gives k = -1, and the display-name lookup
            // below throws. Example: "binh" gives k = 1 and userID "1002".
            int k = Array.IndexOf(new[] { "an", "binh", "cuong", "dung" }, user);
            SFSObject p = SFSObject.NewInstance();
            p.PutInt("noPlayer", noPlayer);
            p.PutUtfString("userID", (1001 + k).ToString());
            p.PutUtfString("userName", user);
            p.PutUtfString("displayName", new[] { "An Nguyễn", "Bình Trần", "Cường Lê", "Dũng Phạm" }[k]);
            // The same 500000 that Affect takes as every seat's starting cash.
            p.PutDouble("userCash", 500000);
            p.PutUtfString("userAvatar", "1");
            p.PutInt("sex", 1);
            p.PutInt("vipID", 1);
            p.PutDouble("star", 2.5);
            return p;
        }

        /// <summary>The GAME_STATE keys every table reads: stake, turn time, state, quick chats, SMS top-up, seats.</summary>
        public static SFSObject StateObject(int gameState, int noPlayer, int totalPlayer, int totalWaiter, params SFSObject[] players)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutDouble("gameCash", 1000);
            s.PutInt("timeWaiting", 20);
            s.PutInt("gameState", gameState);
            s.PutUtfStringArray("quickChatList", new[] { "Nhanh lên nào" });
            s.PutUtfString("smsNumber", "8785");
            s.PutUtfString("smsContent", "NAP an");
            s.PutInt("noPlayer", noPlayer);
            s.PutInt("totalPlayer", totalPlayer);
            s.PutInt("totalWaiter", totalWaiter);
            s.PutSFSArray("playerInGame", Arr(players));
            return s;
        }

        /// <summary>userAffect: each seat's cash change, with its cards when the game is over.</summary>
        public static SFSArray Affect(params (int no, double cash, string msg, int[] cards)[] rows)
        {
            var affect = new SFSArray();
            foreach (var (no, cash, msg, cards) in rows)
            {
                SFSObject a = SFSObject.NewInstance();
                a.PutInt("noPlayer", no);
                // The new cash is the 500000 start plus the change. For example, -5000 gives
                // 495000.
                a.PutDouble("userCash", 500000 + cash);
                a.PutDouble("userCashAffect", cash);
                a.PutUtfString("userMessageAffect", msg);
                // With null cards the key is left out altogether.
                if (cards != null) a.PutIntArray("cardInHand", cards);
                affect.AddSFSObject(a);
            }
            return affect;
        }

        /// <summary>Puts key, value pairs (int, double, float, bool, string, int[], ISFSObject, ISFSArray, double[]) into the object.</summary>
        public static SFSObject Put(SFSObject o, params object[] kv)
        {
            // Keys and values alternate. An odd count throws at kv[i + 1], and a non-string key
            // fails the cast.
            for (int i = 0; i < kv.Length; i += 2)
            {
                string key = (string)kv[i];
                switch (kv[i + 1])
                {
                    // Int is matched before double, so 50 goes in as an int and 50.0 as a double.
                    // Callers pick the literal to match the type the reader expects.
                    case int v: o.PutInt(key, v); break;
                    case double v: o.PutDouble(key, v); break;
                    case float v: o.PutFloat(key, v); break;
                    case bool v: o.PutBool(key, v); break;
                    case string v: o.PutUtfString(key, v); break;
                    case int[] v: o.PutIntArray(key, v); break;
                    case ISFSObject v: o.PutSFSObject(key, v); break;
                    case ISFSArray v: o.PutSFSArray(key, v); break;
                    // Any value that is not a double[] fails this cast.
                    default: o.PutDoubleArray(key, (double[])kv[i + 1]); break;
                }
            }
            return o;
        }

        /// <summary>An SFSObject from key, value pairs.</summary>
        public static SFSObject Obj(params object[] kv) { return Put(SFSObject.NewInstance(), kv); }

        public static SFSArray Arr(params ISFSObject[] items)
        {
            var a = new SFSArray();
            foreach (ISFSObject o in items) a.AddSFSObject(o);
            return a;
        }

        /// <summary>
        /// Every request since the world started, in sending order, so Last() is the most recent.
        /// </summary>
        public static List<ExtensionCall> Sent(string cmd)
        {
            return Server.Requests.FindAll(r => r.Command == cmd);
        }

        public static User ServerUser(string name) { return Server.GetUser(Zone, name); }

        public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        public static GameObject Child(GameObject parent, string path) { return parent.transform.Find(path).gameObject; }

        public static Button Btn(string name) { return GameObject.Find(name).GetComponent<Button>(); }

        public static Button Btn(GameObject g) { return g.GetComponent<Button>(); }

        public static ModalPanel Modal { get { return Find<ModalPanel>(); } }

        /// <summary>
        /// Reads the first child's own active flag, not whether the canvas itself is active.
        /// </summary>
        public static bool WaitingShown { get { return GameObject.Find("WaitingCanvas").transform.GetChild(0).gameObject.activeSelf; } }

        /// <summary>The table's own buttons: top-up by the state's SMS, a screenshot named after the game, the settings.</summary>
        public static void TableButtons(string game)
        {
            Engine.Click(Btn("btnNapTien"));
            Assert.Contains("sms:8785?body=NAP an", Application.OpenedUrls);
            Engine.Click(Btn("btnCamera"));
            Assert.Matches("^" + game + @"_\d{14}\.png$", Find<CaptureScreen>().filename);
            Engine.Click(Btn("btnSetting"));
            Assert.True(GameObject.FindGameObjectWithTag("SettingControl").transform.GetChild(0).gameObject.activeSelf);
        }

        /// <summary>The table waits for more players: it says so and shows no ready button.</summary>
        public static void Waiting(Text txtWaitPlayer, GameObject btnReady)
        {
            Assert.StartsWith("Chờ thêm người để chơi", txtWaitPlayer.text);
            Assert.False(btnReady.activeSelf);
        }

        /// <summary>The text shown under the MessageManager (a chat bubble, a running message).</summary>
        public static Transform Bubble(string text)
        {
            // Single throws if no bubble, or more than one, carries the text.
            return GameObject.FindGameObjectWithTag("MessageManager").transform.Cast<Transform>().Single(t => t.GetComponent<Text>().text == text);
        }

        /// <summary>Says a text in the table's chat; returns its bubble.</summary>
        public static Transform Say(string text)
        {
            Engine.Click(Btn("btnChat"));
            ChatManager chat = Find<ChatManager>();
            chat._txtChatContent.text = text;
            Engine.Click(chat._btnSubmit);
            Engine.Run(0.1f);
            return Bubble(text);
        }

        /// <summary>Another player sends an emoticon to the table.</summary>
        public static void Emote(SmartFox sender, string name)
        {
            sender.Send(new PublicMessageRequest(name, Obj("isIcon", true)));
            Engine.Run(0.1f);
        }

        /// <summary>Sẵn sàng, then its undoing: the button sends PLAYER_READY, the server's echo shows on it and the own avatar.</summary>
        public static void ToggleReady(GameObject btnReady, BasePlayer self)
        {
            Reply("PLAYER_READY", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                r.PutUtfString("userName", call.Sender.Name);
                r.PutBool("isReady", call.Params.GetBool("isReady"));
                return r;
            });
            Image avatar = self.imgAvatar.transform.Find("Image").GetComponent<Image>();
            // The first pass readies and the second undoes. The label names what the next click
            // does. The own avatar is dimmed to 0.5 alpha while not ready.
            foreach (bool ready in new[] { true, false })
            {
                Assert.Equal(ready ? "SẴN SÀNG" : "HỦY SẴN SÀNG", btnReady.GetComponentInChildren<Text>().text);
                Assert.Equal(ready ? 0.5f : 1f, avatar.color.a);
                Assert.True(Engine.Click(btnReady.GetComponent<Button>()));
                // Hidden from the click until the server's echo arrives in the frames below.
                Assert.False(btnReady.activeSelf);
                Assert.Equal(ready, Sent("PLAYER_READY").Last().Params.GetBool("isReady"));
                Engine.Run(0.1f);
                Assert.Equal(ready, self.IsReady);
            }
            Assert.Equal("SẴN SÀNG", btnReady.GetComponentInChildren<Text>().text);
            Assert.Equal(0.5f, avatar.color.a);
        }

        /// <summary>The back button during a game: asks, and "Đúng vậy" registers the leave for the game's end.</summary>
        public static void RegisterLeave()
        {
            ModalPanel modal = Find<ModalPanel>();
            Engine.Click(Btn("btnBack"));
            Assert.Equal("Bạn đăng ký rời bàn khi hết ván?", modal.message.text);
            Assert.Equal("Đúng vậy", modal.yesButtonText.text);
            Assert.Equal("Để nghĩ lại", modal.noButtonText.text);
            Engine.Click(modal.yesButton);
            Engine.Run(0.1f);
            Assert.Contains("Đăng ký rời bàn thành công", Messages());
        }

        /// <summary>The exp earned rises as "+50 exp"; the online gift shows its time and cash.</summary>
        public static void ExpAndGift(OnlineGift onlineGift)
        {
            Push("PLAYER_EARN_EXP", Obj("expEarn", 50.0, "isLevelUp", false));
            Engine.Run(1f);
            Assert.Contains("+50 exp", Messages());
            Gift(onlineGift);
        }

        /// <summary>The online gift shows its time and cash.</summary>
        public static void Gift(OnlineGift onlineGift)
        {
            Push("ONLINE_GIFT_START", Obj("onlineGiftInfo", Obj("timeRemain", 90f, "giftCash", 500.0)));
            Assert.True(onlineGift.gameObject.activeSelf);
            // 90 seconds shows as "01:30".
            Assert.Equal("01:30", onlineGift.txtTime.text);
            Assert.Equal("500", onlineGift.txtCash.text);
        }

        /// <summary>Exp with a level up: the exp earned rises, then "LEVEL UP"; the frames run on until its cash is paid.</summary>
        public static void LevelUp(string earned, double expEarn, double cashAffect, double cash)
        {
            Push("PLAYER_EARN_EXP", Obj("expEarn", expEarn, "isLevelUp", true, "userCashAffect", cashAffect, "userCash", cash));
            Engine.Run(1f);
            Assert.Contains(earned, Messages());
            Engine.Run(1f);
            Assert.Contains("LEVEL UP", Messages());
            Engine.Run(2.5f);
        }

        /// <summary>PLAYER_CHANGE_CASH: seat 2 gains 4,000 with the message, shown on that seat; "+4,000" rises.</summary>
        public static void CashChange(BasePlayer seat, string message)
        {
            Push("PLAYER_CHANGE_CASH", Obj("noPlayer", 2, "userCashAffect", 4000.0, "userCash", 504000.0, "userMessageAffect", message));
            Assert.Equal(message, seat.imgSelfMessage.GetComponentInChildren<Text>().text);
            // The group separator follows the current culture. Under an English one this is
            // "+4,000".
            Assert.Contains(string.Format("+{0:N0}", 4000), Messages());
        }

        /// <summary>The running messages shown under the MessageManager.</summary>
        public static List<string> Messages()
        {
            var texts = new List<string>();
            // Enumerating a Transform yields its direct children only.
            foreach (Transform t in GameObject.FindGameObjectWithTag("MessageManager").transform)
                texts.Add(t.GetComponent<UnityEngine.UI.Text>().text);
            return texts;
        }
    }
}
