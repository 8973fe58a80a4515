using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Chan;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Chắn: the "Chan Game" table, reached from the start as a user does; the test plays the game server.
    // Cards 0..99: kind CardId / 4 in CARD_NAME order (0 chi chi, 1 nhị văn, 2 nhị vạn, 3 nhị sách, 4 tam văn, ...).
    public class ChanTests
    {
        static GameManager Gm { get { return Find<GameManager>(); } }
        static readonly int[] Hand = { 4, 9, 17, 18, 30 };

        // Seats the other users at table 1 first, then logs "an" in and joins the table through the screens.
        static SmartFox Open(params string[] others)
        {
            Start(Config.SFS_ZONE_CHAN);
            if (others.Length > 0) Seat(1, others);
            return Play("an", Config.SFS_ZONE_CHAN, 1);
        }

        static SFSObject Put(SFSObject o, params object[] kv)
        {
            for (int i = 0; i < kv.Length; i += 2)
            {
                string key = (string)kv[i];
                switch (kv[i + 1])
                {
                    case int v: o.PutInt(key, v); break;
                    case double v: o.PutDouble(key, v); break;
                    case float v: o.PutFloat(key, v); break;
                    case bool v: o.PutBool(key, v); break;
                    case string v: o.PutUtfString(key, v); break;
                    case int[] v: o.PutIntArray(key, v); break;
                    case ISFSArray v: o.PutSFSArray(key, v); break;
                }
            }
            return o;
        }

        static SFSObject O(params object[] kv) { return Put(SFSObject.NewInstance(), kv); }

        static SFSObject P(string user, int no, bool ready = true, int[] left = null, int[] right = null)
        {
            return Put(PlayerObject(user, no), "isReady", ready, "cardLeft", left ?? new int[0], "cardLeftChiu", new int[0], "cardRight", right ?? new int[0]);
        }

        // Nuôi gà and gợi ý; the cước list: xuông thường, chì (up to 2), thiên ù.
        static SFSObject State(GameState state, params SFSObject[] players)
        {
            SFSObject s = StateObject((int)state, 0, players.Length, 0, players);
            s.PutUtfStringArray("listCuocTitle", new[] { "Xuông thường", "Chì", "Thiên ù" });
            return Put(s, "CoGa", true, "HuongDan", true, "gopGa", 1500.0, "listCuocId", new[] { 0, 1, 2 }, "listCuocMaxCount", new[] { 1, 2, 1 }, "listCuocOrder", new[] { 0, 1, 2 });
        }

        // A game under way: "an" 0 (holding Hand), "binh" 1, "cuong" 2; binh's last card 8 lies open.
        static SFSObject Playing(PLAYER_STATE ps, int current, params object[] more)
        {
            SFSObject s = State(GameState.PLAYING, Put(P("an", 0), "cardInHand", Hand), P("binh", 1, true, new[] { 40, 41 }, new[] { 8 }), P("cuong", 2));
            return Put(Put(s, "playerState", (int)ps, "currentPlayer", current, "turningCard", 8, "timeRemain", 20f, "cardsRemain", 23), more);
        }

        static Vector3 Pos(int card) { return Gm.ListCards[card].transform.position; }
        static Card CardOf(int card) { return Gm.ListCards[card].GetComponent<Card>(); }
        static bool Shown(params GameObject[] g) { return g.All(x => x.activeSelf); }

        [Fact]
        public void OpenTable_LoadsTheGameUnderWayAndAgainAfterAReconnect()
        {
            Open("binh", "cuong");
            Assert.Equal("Chan Game", Engine.ActiveScene);
            Assert.Single(Sent("PLAYER_ENTER_ROOM"));
            for (int round = 0; round < 2; round++)
            {
                Push("GAME_STATE", Playing(PLAYER_STATE.GET, 0));
                Engine.Run(1.5f);
                Assert.Equal("Cược: $1K", Gm._txtGameCash.text);
                Assert.Equal("Bàn: 1 [nuôi gà, gợi ý ]", Gm._txtTableInf.text);
                Assert.Equal("$1.5K", Gm._txtGa.text);
                Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "", "Cường Lê" }, Gm.ListPlayers.Select(p => p.DisplayName));
                Assert.All(Hand, c => Assert.Equal(Gm.ListPlayers[0].transform.position, Pos(c)));
                Assert.Equal(new Vector3(2.8f, 1.7f - 0.68f), Pos(41));  // binh's eaten pair, his open card beside
                Assert.True(Shown(Gm._btnAnBai, Gm._btnBocBai, Gm._txtCardRemain.gameObject));
                Assert.Equal("23", Gm._txtCardRemain.text);
                Assert.Equal(3, Find<XuongU_Manager>()._panelListItem.transform.childCount);
                if (round == 0) Server.Reconnect(ServerUser("an"));
                Engine.Run(0.1f);
            }
            Assert.Equal(2, Sent("PLAYER_ENTER_ROOM").Count);
        }
    }
}
