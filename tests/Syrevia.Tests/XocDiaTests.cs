/*
 * Tests the Xóc đĩa table end to end by acting as its game server. Helpers build the payloads the
 * server pushes (GAME_STATE, bet replies, banker changes, GAME_FINISH) and read back the
 * GameManager's seats, bet-level buttons and played sounds. Each test opens the table, pushes a
 * state, then clicks through Engine.Click and advances time with Engine.Run before checking what
 * was sent (Table.Sent) and what the screen shows. Server answers are registered with Table.Reply
 * before the click that sends the request, so the reply returns in the same round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.Utility;
using Syrevia.XocDia;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Xóc đĩa: the "XocDia Game" table, reached from the start as a user does; the test plays the game server.
    public class XocDiaTests
    {
        /// <summary>
        /// Bet levels sent as betCashList. Level k in 0..3 stakes Levels[k], so level 1 is 5,000.
        /// Level 4 is all-in and has no entry here.
        /// </summary>
        static readonly double[] Levels = { 1000, 5000, 10000, 50000 };

        /// <summary>
        /// Looks the manager up again on every access rather than caching one instance.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        // The message the modal shows, which it then closes; null when it shows none.
        static string Said()
        {
            ModalPanel modal = Modal;
            // An inactive panel means no message, so nothing is clicked.
            if (!modal.modalPanelObject.activeSelf) return null;
            // Closing the modal before returning means the next Said in the same test sees only a
            // newer message.
            Engine.Click(modal.yesButton);
            return modal.message.text;
        }

        /// <summary>
        /// Payloads carry server-side ids, and the client matches rows to seats by these ids rather
        /// than by list order.
        /// </summary>
        static int Id(string user) { return ServerUser(user).PlayerId; }

        /// <summary>
        /// Returns the local client's connection; the second test sets it back as the active one
        /// after seating others.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_XOC_DIA, others); }

        // A seat as TLMN's state lists it, with the player's id, cash and bets this round.
        static SFSObject P(string user, double cash = 500000, params double[] bets)
        {
            // Overrides playerID, userCash and betList on TLMN's seat object. For example, P("an",
            // 480000, 10000, 10000) is a seat with 480,000 cash and two 10,000 bets, which the
            // first test reads back through txtCash and MyBets.
            return Put(TlmnTests.P(user, 0), "playerID", Id(user), "userCash", cash, "betList", bets);
        }

        /// <summary>
        /// Pushes a full GAME_STATE. A lamCai of 0 leaves every banker mark off. smsNumber and
        /// smsContent are what the top-up button later builds its sms link from. The players' order
        /// does not decide seats: the first test lists binh first, yet seat 0 is still An.
        /// </summary>
        static void State(GameState state, int lamCai, params SFSObject[] players)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("gameState", (int)state);
            s.PutDoubleArray("betCashList", Levels);
            s.PutInt("playerLamCaiID", lamCai);
            s.PutUtfString("smsNumber", "8785");
            s.PutUtfString("smsContent", "NAP an");
            s.PutSFSArray("playerInGame", Arr(players));
            Push("GAME_STATE", s);
        }

        // The reply to each bet request: the player's cash left and bets this round.
        static SFSObject Bets(string user, double cash, params double[] bets)
        {
            // betList is the player's whole list for the round, not just the newest bet. The
            // double reply in the fifth test repeats 5000, 10000 as four entries.
            return Obj("playerID", Id(user), "userCash", cash, "betList", bets);
        }

        /// <summary>
        /// An id of 0 clears the banker, as the give-up reply in the banker test shows.
        /// </summary>
        static SFSObject LamCai(int id)
        {
            SFSObject r = SFSObject.NewInstance();
            r.PutInt("playerLamCaiID", id);
            return r;
        }

        /// <summary>
        /// Seat 0 is always the local player, so these are the local player's bets.
        /// </summary>
        static double[] MyBets { get { return Gm._players[0].playerBetList.Select(b => b.BetCash).ToArray(); } }
        /// <summary>
        /// A level among 0..3 shows as chosen through its Image being enabled.
        /// </summary>
        static bool Chosen(int k) { return Gm._btnMucCuoc[k].GetComponent<Image>().enabled; }
        /// <summary>
        /// The all-in button (4) shows its choice through a child named "Actived" instead.
        /// </summary>
        static bool Actived(int k) { return Gm._btnMucCuoc[k].transform.Find("Actived").gameObject.activeSelf; }
        /// <summary>
        /// Clip names in the order the manager's AudioSource played them.
        /// </summary>
        static string[] Played { get { return Gm.GetComponent<AudioSource>().Played.ToArray(); } }

        [Fact]
        public void OpenTable_LoadsTheRoundInPlayAndReloadsItAfterAReconnect()
        {
            // Opening with one other user sends a single PLAYER_ENTER_ROOM, for room 1.
            Open("binh");
            Assert.Equal("XocDia Game", Engine.ActiveScene);
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);

            // binh is the banker, so only seat 1 carries the banker mark; the two unused seats
            // show empty names.
            State(GameState.DANG_CHOI, Id("binh"), P("binh", 800000), P("an", 480000, 10000, 10000));
            Engine.Run(1f);
            Player[] seats = Gm._players;
            Assert.Equal(GameState.DANG_CHOI, Gm._gameState);
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "", "" }, seats.Select(p => p.DisplayName));
            Assert.Equal(string.Format("{0:N0}", 480000), seats[0].txtCash.text);
            Assert.Equal(new[] { 10000.0, 10000.0 }, MyBets);
            // Labels come from Levels: 1000 shows as "1K" and 50000 as "50K".
            Assert.Equal(new[] { "1K", "5K", "10K", "50K" }, Gm._btnMucCuoc.Take(4).Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal(Id("binh"), Gm._playerLamCaiID);
            Assert.Equal(new[] { false, true, false, false }, seats.Select(p => p.imgLamCai.gameObject.activeSelf));

            // The connection comes back: the table asks again and shows the round that now waits, without a banker.
            Reconnect();
            // The new state replaces the old round rather than merging with it, so the bets and
            // banker mark are gone.
            State(GameState.CHUA_CHOI, 0, P("an"), P("binh", 800000));
            Assert.Equal(GameState.CHUA_CHOI, Gm._gameState);
            Assert.Empty(MyBets);
            Assert.All(seats, p => Assert.False(p.imgLamCai.gameObject.activeSelf));

            // A kick by the server sends the client to the Login scene; Until waits for the
            // change.
            Table.Server.Kick(ServerUser("an"));
            Until(() => Engine.ActiveScene == "Login");
        }

        [Fact]
        public void OthersJoinAndLeave_AndWhenTheServerTakesMeOutIGoBackToTheTableList()
        {
            SmartFox me = Open();
            State(GameState.CHUA_CHOI, 0, P("an"));
            Table.Seat(1, "binh", "cuong");
            // Sets the local client's connection as the active one again after the others are
            // seated.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player[] seats = Gm._players;
            // Players who join take the free seats in join order after An.
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "Cường Lê", "" }, seats.Select(p => p.DisplayName));
            Assert.Equal(Id("cuong"), seats[2].PlayerID);
            Assert.True(seats[2].transform.GetChild(0).gameObject.activeSelf);

            // binh is made banker before leaving, so the test also checks that the mark goes with
            // the seat.
            Push("PLAYER_LAM_CAI", LamCai(Id("binh")));
            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", seats[1].UserName);
            Assert.False(seats[1].imgLamCai.gameObject.activeSelf);
            // A vacated seat switches to its second child.
            Assert.True(seats[1].transform.GetChild(1).gameObject.activeSelf);

            Leave("an");
            // When the local player is taken out, the table stays for at least 2.5 seconds and
            // reaches the lobby by 3.1 seconds.
            Engine.Run(2.5f);
            Assert.Equal("XocDia Game", Engine.ActiveScene);
            Engine.Run(0.6f);
            Assert.Equal("Syrevia Lobby", Engine.ActiveScene);
        }

        [Fact]
        public void ChooseBetLevel_OneOfFourOrAllIn_OnlyTheChosenOneLooksChosen()
        {
            Open();
            State(GameState.DANG_CHOI, 0, P("an"));
            // Level 0 is chosen by default.
            Assert.Equal(0, Gm._userBetType);
            Assert.True(Chosen(0));

            Engine.Click(Gm._btnMucCuoc[2].GetComponent<Button>());
            Assert.Equal(2, Gm._userBetType);
            Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(Chosen));

            // Choosing all-in enlarges its button by 5 percent and leaves none of the four levels
            // looking chosen.
            Engine.Click(Gm._btnMucCuoc[4].GetComponent<Button>());
            Assert.Equal(4, Gm._userBetType);
            Assert.Equal(new[] { false, false, false, false, true }, Enumerable.Range(0, 5).Select(Actived));
            Assert.Equal(new Vector3(1.05f, 1.05f, 1), Gm._btnMucCuoc[4].transform.localScale);
            Assert.Equal(new[] { false, false, false, false }, Enumerable.Range(0, 4).Select(Chosen));

            // Choosing a level again undoes the all-in look: Actived turns off and the scale goes
            // back to one.
            Engine.Click(Gm._btnMucCuoc[1].GetComponent<Button>());
            Assert.Equal(1, Gm._userBetType);
            Assert.Equal(new[] { false, true, false, false }, Enumerable.Range(0, 4).Select(Chosen));
            Assert.False(Actived(4));
            Assert.Equal(Vector3.one, Gm._btnMucCuoc[4].transform.localScale);
        }

        [Fact]
        public void PlaceBet_OnEachSide_RefusedWhenICannotPayOrHaveBetTenTimes_NothingOutsideTheRound()
        {
            Open("binh");
            State(GameState.CHUA_CHOI, 0, P("an"), P("binh"));
            var bets = new List<double>();
            double cash = 500000;
            // Fake server: mucCuoc 4 stakes all remaining cash, any other level stakes
            // Levels[level], and the reply carries the cumulative list. Six bets at level 1 take
            // 500,000 down to 470,000.
            Table.Reply("PLAYER_DAT_CUOC", call =>
            {
                int level = call.Params.GetInt("mucCuoc");
                double stake = level == 4 ? cash : Levels[level];
                bets.Add(stake);
                cash -= stake;
                return Bets("an", cash, bets.ToArray());
            });
            // The kieuCuoc sent for each side is its index in this array, 0 to 5.
            string[] sides = { "btnChan", "btnLe", "btn4Sap", "btn3Sap1Ngua", "btn1Sap3Ngua", "btn4Ngua" };
            // The round has not started, so the click sends nothing.
            Engine.Click(Btn("btnChan"));
            Assert.Empty(Table.Sent("PLAYER_DAT_CUOC"));

            Push("GAME_START", SFSObject.NewInstance());
            Engine.Click(Gm._btnMucCuoc[1].GetComponent<Button>());
            foreach (string side in sides)
            {
                Engine.Click(Btn(side));
                Engine.Run(0.1f);
            }
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Table.Sent("PLAYER_DAT_CUOC").Select(c => c.Params.GetInt("kieuCuoc")));
            Assert.All(Table.Sent("PLAYER_DAT_CUOC"), c => Assert.Equal(1, c.Params.GetInt("mucCuoc")));
            Assert.Equal(Enumerable.Repeat(5000.0, 6), MyBets);
            Engine.Run(1f);
            Assert.Equal(string.Format("{0:N0}", 470000), Gm._players[0].txtCash.text);
            Assert.Contains("dat_tien", Played);

            // Four more bets make ten; the eleventh is refused on the client with a message and
            // never sent.
            for (int i = 0; i < 4; i++)
            {
                Engine.Click(Btn("btnLe"));
                Engine.Run(0.1f);
            }
            Engine.Click(Btn("btn4Ngua"));
            Assert.Equal("Tối đa được 10 lần đặt trong 1 ván", Said());
            Assert.Equal(10, Table.Sent("PLAYER_DAT_CUOC").Count);

            // 3,000 left: the 5K level cannot be paid, all-in can; then nothing is left to bet.
            bets.Clear();
            cash = 3000;
            // A fresh state with no bets resets the shown cash and the ten-bet count. 3,000 is
            // below level 1's 5,000, which is still chosen, so that bet is refused. All-in then
            // stakes the whole 3,000, leaving 0, so the next bet is refused too: 10 earlier bets
            // plus this one make 11 sent.
            State(GameState.DANG_CHOI, 0, P("an", cash), P("binh"));
            Engine.Click(Btn("btnChan"));
            Assert.Equal("Bạn không đủ tiền để đặt cược", Said());
            Engine.Click(Gm._btnMucCuoc[4].GetComponent<Button>());
            Engine.Click(Btn("btnChan"));
            Engine.Run(0.1f);
            Assert.Equal(new[] { 3000.0 }, MyBets);
            Engine.Click(Btn("btnLe"));
            Assert.Equal("Bạn không đủ tiền để đặt cược", Said());
            Assert.Equal(11, Table.Sent("PLAYER_DAT_CUOC").Count);
        }

        [Fact]
        public void CancelRepeatAndDouble_EachWithItsCheck()
        {
            Open();
            State(GameState.DANG_CHOI, 0, P("an"));
            // With no bets down, cancel and double send nothing.
            Engine.Click(Btn("btnHuyCuoc"));
            Engine.Click(Btn("btnDatGapDoi"));
            Assert.Empty(Table.Sent("PLAYER_HUY_CUOC"));
            Assert.Empty(Table.Sent("PLAYER_DAT_GAP_DOI"));

            Table.Reply("PLAYER_DAT_LAI_CUOC", call => Bets("an", 485000, 5000, 10000));
            Table.Reply("PLAYER_DAT_GAP_DOI", call => Bets("an", 470000, 5000, 10000, 5000, 10000));
            Table.Reply("PLAYER_HUY_CUOC", call => Bets("an", 500000));
            Engine.Click(Btn("btnDatLai"));
            Engine.Run(0.1f);
            Assert.Equal(new[] { 5000.0, 10000.0 }, MyBets);
            Engine.Click(Btn("btnDatLai"));  // bets are down: nothing to repeat
            Assert.Single(Table.Sent("PLAYER_DAT_LAI_CUOC"));

            Engine.Click(Btn("btnDatGapDoi"));
            Engine.Run(0.1f);
            Assert.Equal(new[] { 5000.0, 10000.0, 5000.0, 10000.0 }, MyBets);
            Engine.Click(Btn("btnHuyCuoc"));
            // Cancel empties the list and restores the cash to 500,000.
            Engine.Run(1.1f);
            Assert.Empty(MyBets);
            Assert.Equal(string.Format("{0:N0}", 500000), Gm._players[0].txtCash.text);

            // Doubling six bets would pass ten; doubling 15,000 of bets with 10,000 left cannot be paid.
            State(GameState.DANG_CHOI, 0, P("an", 500000, 1000, 1000, 1000, 1000, 1000, 1000));
            // Doubling six bets would make twelve, which is over ten, so it is refused before
            // anything is sent.
            Engine.Click(Btn("btnDatGapDoi"));
            Assert.Equal("Tối đa được 10 lần đặt trong 1 ván", Said());
            State(GameState.DANG_CHOI, 0, P("an", 10000, 5000, 10000));
            // Bets total 15,000. Doubling needs another 15,000, but only 10,000 is left, so it is
            // refused with the X2 message. The only double sent stays the earlier one.
            Engine.Click(Btn("btnDatGapDoi"));
            Assert.Equal("Bạn không đủ tiền để đặt cược X2", Said());
            Assert.Single(Table.Sent("PLAYER_DAT_GAP_DOI"));
        }

        [Fact]
        public void Banker_NeedsHalfTheRichestPlayersCash_ThenIsTakenAndGivenUp()
        {
            Open("binh", "cuong");
            // The richest cash is 500,000, so a banker needs at least 250,000. An has 200,000 and
            // is refused locally.
            State(GameState.CHUA_CHOI, 0, P("an", 200000), P("binh", 500000), P("cuong", 300000));
            Engine.Click(Btn("btnHuyLamCai"));  // not the banker
            Engine.Click(Btn("btnLamCai"));
            Assert.Equal(string.Format("Bạn cần tối thiểu {0:N0} để làm cái!", 250000), Said());
            Assert.Empty(Table.Sent("PLAYER_LAM_CAI"));
            Assert.Empty(Table.Sent("PLAYER_HUY_LAM_CAI"));

            // Taken by another first: the server's refusal is shown.
            State(GameState.CHUA_CHOI, 0, P("an", 250000), P("binh", 500000), P("cuong", 300000));
            // Exactly 250,000 passes the check, so the request goes out; it is the first of the
            // two counted below.
            Engine.Click(Btn("btnLamCai"));
            SFSObject refused = SFSObject.NewInstance();
            refused.PutBool("status", false);
            refused.PutUtfString("message", "Bàn đã có người làm cái");
            // The server's refusal comes as status false with a message, and the client shows that
            // message.
            Table.Server.Send("PLAYER_LAM_CAI", refused, ServerUser("an"));
            Engine.Run(0.1f);
            Assert.Equal("Bàn đã có người làm cái", Said());

            // Accepts any request by naming the sender as banker.
            Table.Reply("PLAYER_LAM_CAI", call => LamCai(call.Sender.PlayerId));
            Table.Reply("PLAYER_HUY_LAM_CAI", call => LamCai(0));
            Engine.Click(Btn("btnLamCai"));
            Engine.Run(0.1f);
            Assert.Equal(Id("an"), Gm._playerLamCaiID);
            Assert.Equal(new[] { true, false, false, false }, Gm._players.Select(p => p.imgLamCai.gameObject.activeSelf));
            Engine.Click(Btn("btnLamCai"));  // already the banker
            Assert.Equal(2, Table.Sent("PLAYER_LAM_CAI").Count);

            Push("GAME_START", SFSObject.NewInstance());
            Engine.Click(Btn("btnHuyLamCai"));  // not during the round
            Assert.Empty(Table.Sent("PLAYER_HUY_LAM_CAI"));
            // The banker may give up only once the round has finished.
            Push("GAME_FINISH", Finish("0000"));
            Engine.Click(Btn("btnHuyLamCai"));
            Engine.Run(0.1f);
            Assert.Single(Table.Sent("PLAYER_HUY_LAM_CAI"));
            Assert.Equal(0, Gm._playerLamCaiID);
            Assert.False(Gm._players[0].imgLamCai.gameObject.activeSelf);
        }

        /// <summary>
        /// Builds GAME_FINISH. result has one character per coin: in the result test "1101" shows
        /// Sap, Sap, Ngua, Sap. Each userAffect row holds a player's cash after the round and the
        /// change.
        /// </summary>
        static SFSObject Finish(string result, params (string user, double cash, double affect)[] affects)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutUtfString("result", result);
            s.PutSFSArray("userAffect", Arr(affects.Select(a =>
            {
                SFSObject o = SFSObject.NewInstance();
                o.PutInt("playerID", Id(a.user));
                o.PutDouble("userCash", a.cash);
                o.PutDouble("userCashAffect", a.affect);
                return (ISFSObject)o;
            }).ToArray()));
            return s;
        }

        [Fact]
        public void Result_OpensThePlateAndPaysOut_ThenTheNextRoundShakesAndClearsTheBets()
        {
            Open("binh", "cuong");
            State(GameState.DANG_CHOI, Id("binh"), P("an", 490000, 10000), P("binh", 800000), P("cuong"));
            // The rows are not in seat order; the client applies each one to the seat with the
            // matching playerID.
            SFSObject finish = Finish("1101", ("cuong", 490000, -10000), ("an", 510000, 10000), ("binh", 790000, -10000));
            Leave("cuong");  // left during the round: his row is skipped
            Push("GAME_FINISH", finish);
            Engine.Run(1f);
            Assert.Equal(GameState.CHUA_CHOI, Gm._gameState);
            Assert.Equal(new[] { "DongXuSap", "DongXuSap", "DongXuNgua", "DongXuSap" }, Gm._imgKetQua.Select(c => c.sprite.name));
            Assert.All(Gm._imgKetQua, c => Assert.True(c.gameObject.activeSelf));
            Assert.Equal(string.Format("{0:N0}", 510000), Gm._players[0].txtCash.text);
            Assert.Equal(string.Format("{0:N0}", 790000), Gm._players[1].txtCash.text);
            // Gains show with a leading "+", losses in plain signed format.
            Assert.Contains(string.Format("+{0:N0}", 10000), Table.Messages());
            Assert.Contains(string.Format("{0:N0}", -10000), Table.Messages());
            Assert.Equal(new[] { "mo_bat", "winer" }, Played);
            // After the result the round is over, so a bet click sends nothing.
            Engine.Click(Btn("btnChan"));
            Assert.Empty(Table.Sent("PLAYER_DAT_CUOC"));

            // GAME_START clears the bets, hides the coins and plays the shaking sound last.
            Push("GAME_START", SFSObject.NewInstance());
            Assert.Equal(GameState.DANG_CHOI, Gm._gameState);
            Assert.Empty(MyBets);
            Assert.All(Gm._imgKetQua, c => Assert.False(c.gameObject.activeSelf));
            Assert.Contains("Bắt đầu đặt cược", Table.Messages());
            Assert.Equal("xoc_dia", Played.Last());
        }

        [Fact]
        public void TableButtons_ChatScreenshotTopUpSettings_AndLeave()
        {
            // Seats binh first, then brings the local player into room 1, instead of going through
            // Open.
            Table.Start(Config.SFS_ZONE_XOC_DIA);
            SmartFox binh = Table.Seat(1, "binh");
            Table.Play("an", Config.SFS_ZONE_XOC_DIA, 1);
            State(GameState.CHUA_CHOI, 0, P("an"), P("binh"));
            Engine.Click(Btn("btnCamera"));
            Engine.Run(0.2f);
            // The screenshot name is "XocDia_" followed by 14 digits and ".png".
            Assert.Matches(@"^XocDia_\d{14}\.png$", Table.Find<CaptureScreen>().filename);
            Assert.True(Table.Find<CaptureScreen>().capturePanel.activeSelf);
            Engine.Click(Btn("btnNapTien"));
            // The top-up link joins State's smsNumber and smsContent.
            Assert.Contains("sms:8785?body=NAP an", Application.OpenedUrls);
            Engine.Click(Btn("btnSetting"));
            Assert.True(GameObject.FindGameObjectWithTag("SettingControl").transform.GetChild(0).gameObject.activeSelf);
            Engine.Click(Btn("btnChat"));
            Assert.True(Table.Find<ChatManager>()._panelContent.activeSelf);

            binh.Send(new PublicMessageRequest("Mở bát đi", SFSObject.NewInstance()));
            Engine.Run(0.1f);
            // The chat bubble appears at the sender's seat, seat 1 for binh.
            Assert.Equal(Gm._players[1].transform.position, Bubble("Mở bát đi").position);
            Emote(binh, "Emo_03");
            // An emote fires a trigger of that name on the chat animation's second child.
            Assert.Equal(new[] { "Emo_03" }, Gm._playerChatAnim.transform.GetChild(1).GetComponent<Animator>().Triggers);

            Engine.Click(Btn("btnBack"));
            Left();
        }
    }
}
