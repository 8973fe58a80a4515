/*
 * Drives the Tài xỉu client end to end against a simulated server. Each test logs "an" in and
 * joins a Tài xỉu table, then pushes extension responses such as GAME_STATE, GAME_START,
 * PLAYER_DAT_CUOC and GAME_FINISH. It moves the engine clock with Engine.Run so countdowns and
 * animations advance. Assertions read the scene's GameManager, its bowl children and its history
 * panel, and inspect the requests the client sent through Sent. State, Phien, Obj, Push, Messages
 * and the other unqualified helpers come from the statically imported MiniGamesTests and Table.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.TaiXiu;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.MiniGamesTests;
using static Syrevia.Tests.Table;
using CuocType = Syrevia.TaiXiuMini.CuocType;
using eGameStop = Syrevia.TaiXiuMini.eGameStop;
using GameState = Syrevia.TaiXiuMini.GameState;

namespace Syrevia.Tests
{
    // Tài xỉu: the room "TaiXiu Game", reached from the start as a user does; the test plays the game server.
    public class TaiXiuTests
    {
        /// <summary>
        /// Looked up again on every access rather than cached, so after a scene change or reload
        /// the tests read the manager of the scene that is active now.
        /// </summary>
        static GameManager Gm { get { return Find<GameManager>(); } }
        /// <summary>
        /// Picks the bowl's parts by child index. The tests treat child 3 as the lid, which is
        /// active while betting and moves up on a result, and child 0 as a part hidden once betting
        /// starts, so reordering these children changes what the tests check.
        /// </summary>
        static Transform Bat(int child) { return Gm.batTaiXiu.transform.GetChild(child); }
        /// <summary>
        /// Each child of this panel is one past round and carries a TaiXiuHistory (its phienID) and
        /// an Image whose sprite marks the outcome.
        /// </summary>
        static Transform History { get { return Gm.panelHistoryDetail.transform; } }

        // Logs "an" in, joins table 1 through the screens and gets the state of a round.
        static SmartFox Open(GameState state, params SFSObject[] history)
        {
            // Start and Play must run before anything reads Gm, because the GameManager exists
            // only once the "TaiXiu Game" scene is loaded.
            Table.Start(Config.SFS_ZONE_TAI_XIU);
            SmartFox sfs = Table.Play("an", Config.SFS_ZONE_TAI_XIU, 1);
            // The history rows are passed through to State in order, oldest first, and become the
            // history panel's children in that order.
            Push("GAME_STATE", State(state, "KMK", history));
            // One second of engine time lets the pushed state be applied before the caller asserts
            // on it.
            Engine.Run(1f);
            return sfs;
        }

        static SFSObject Bet(int playerID, CuocType side, double cash, double tai, double xiu)
        {
            // The user counts are fixed at 5 for Tài and 3 for Xỉu, so any test that asserts the
            // totals after a bet expects "5" and "3" whatever cash it passes. The side is sent as
            // the enum's int value.
            return Obj("playerID", playerID, "kieuCuoc", (int)side, "betCash", cash, "taiTotalCash", tai, "xiuTotalCash", xiu, "taiTotalUser", 5, "xiuTotalUser", 3);
        }

        // The connection's listeners of an event whose objects are destroyed.
        static int DeadListeners(string type)
        {
            // Reads SmartFox's private "listeners" dictionary by reflection from the connection
            // ConnectionManager currently holds. The indexer below throws if nothing ever
            // registered for the given event type.
            var all = (System.Collections.Generic.Dictionary<string, Sfs2X.Core.EventListenerDelegate>)typeof(SmartFox)
                .GetField("listeners", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Scripts.Network.ConnectionManager.Connection);
            // Unity's overloaded == makes a destroyed UnityEngine.Object compare equal to null, so
            // this counts the handlers whose owning component has been destroyed but which are
            // still subscribed.
            return all[type].GetInvocationList().Count(d => d.Target is Object o && o == null);
        }

        [Fact]
        public void OpenRoom_LoadsTotalsHistoryPhaseAndCountdownAndReloadsAfterAReconnect()
        {
            Table.Start(Config.SFS_ZONE_TAI_XIU);
            // The room variable is set before joining, so the running text must be read from the
            // room's existing variables on entry, not only from a later change.
            Server.SetRoomVariables(Server.GetRoom(Config.SFS_ZONE_TAI_XIU, 1), Obj("message", "Chào mừng đến bàn tài xỉu"));
            Table.Play("an", Config.SFS_ZONE_TAI_XIU, 1);
            Assert.Equal("TaiXiu Game", Engine.ActiveScene);
            Assert.Equal(1, Sent("PLAYER_READY").Single().Room.Id);
            // The waiting indicator stays up from joining until the first GAME_STATE arrives.
            Assert.True(WaitingShown);
            Push("GAME_STATE", State(GameState.DAT_CUOC, "KMK", Phien(1, "123"), Phien(2, "456")));
            Engine.Run(1f);

            Assert.False(WaitingShown);
            Assert.Equal(N(500000), Gm.txtPlayerCash.text);
            Assert.Equal(N(250000), Gm.txtGoldBagCash.text);
            Assert.Equal(new[] { N(30000), N(40000), "3", "4" }, new[] { Gm.txtXiuTotalCash.text, Gm.txtTaiTotalCash.text, Gm.txtXiuTotalUser.text, Gm.txtTaiTotalUser.text });
            Assert.Equal("Chào mừng đến bàn tài xỉu", Gm.textRunner.GetComponent<Text>().text);
            Assert.Contains("Đang đặt cược", Messages());
            Assert.Equal("19", Gm.txtTimer.text);
            // The third argument is a precision in decimal places, so the fill only has to match
            // 19/40 to one decimal.
            Assert.Equal(19f / 40f, Gm.imgTimer.fillAmount, 1);
            Assert.True(Bat(3).gameObject.activeSelf);
            // Sprites follow the pushed order. Dice 1+2+3=6 gives "DongXuNgua" and 4+5+6=15 gives
            // "DongXuSap", and 6+5+1=12 in a later test also gives "DongXuSap".
            Assert.Equal(new[] { "DongXuNgua", "DongXuSap" }, History.Cast<Transform>().Select(t => t.GetComponent<Image>().sprite.name));

            // the room's running message changes
            Server.SetRoomVariables(Server.GetRoom(Config.SFS_ZONE_TAI_XIU, 1), Obj("roomname", "05U0BA1X", "message", "Bảo trì lúc 23h"));
            // Only a tenth of a second passes, so the text must follow the room-variable update
            // event directly, without re-entering the room.
            Engine.Run(0.1f);
            Assert.Equal("Bảo trì lúc 23h", Gm.textRunner.GetComponent<Text>().text);

            // the connection comes back: the state is asked again, the round has ended meanwhile
            Server.Reconnect(ServerUser("an"));
            Engine.Run(0.1f);
            // A reconnect has to trigger exactly one fresh GAME_STATE request for the same room
            // (Id 1).
            Assert.Equal(1, Sent("GAME_STATE").Single().Room.Id);
            Push("GAME_STATE", State(GameState.KET_THUC, "KMK", Phien(1, "123"), Phien(2, "456"), Phien(3, "662")));
            Engine.Run(1f);
            // The list is rebuilt from the new state and not appended to the old rows, otherwise
            // it would read 1, 2, 1, 2, 3.
            Assert.Equal(new[] { 1, 2, 3 }, History.Cast<Transform>().Select(t => t.GetComponent<TaiXiuHistory>().phienID));
            // The rows destroyed by the reload must have removed their EXTENSION_RESPONSE
            // handlers, or this count would be above zero.
            Assert.Equal(0, DeadListeners(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE));  // the rows of the first load hear no more
            // Dice 6+6+2=14 is shown in the same colour asserted for 12 in the result test.
            DiceShown(Gm.batTaiXiu, Gm.txtTimer, "662", "14", new Color32(225, 21, 13, 255));
        }

        [Fact]
        public void RoundPhases_WaitingBettingGoldBagAndStopResetTheBoard()
        {
            Open(GameState.KET_THUC, Phien(1, "666"));
            Push("GAME_WAITING", Obj("timeWaiting", 10f));
            Engine.Run(2f);
            Assert.Equal(GameState.CHO_CHOI, Gm._gameState);
            Assert.Contains("Chờ chơi", Messages());
            // The waiting countdown started at 10, and 10 − 2 seconds of engine time = 8.
            Assert.Equal("8", Gm.txtTimer.text);
            Assert.Equal(Color.white, Gm.txtTimer.color);

            Push("GAME_START", Obj("timeWaiting", 30f));
            Push("GAME_GOLD_BAG", Obj("goldBag", 300000.0, "betCashList", new double[] { 2000, 4000 }));
            Engine.Run(1.1f);
            Assert.Equal(GameState.DAT_CUOC, Gm._gameState);
            Assert.Contains("Bắt đầu đặt cược", Messages());
            // 30 − 1.1 = 28.9, which the timer shows as "29".
            Assert.Equal("29", Gm.txtTimer.text);
            // GAME_START zeroes the user bet and the side totals left over from the loaded state.
            Assert.Equal(new[] { "0", "0", "0", "0" }, new[] { Gm.txtTaiUserBetCash.text, Gm.txtXiuTotalCash.text, Gm.txtTaiTotalCash.text, Gm.txtTaiTotalUser.text });
            Assert.True(Bat(3).gameObject.activeSelf);
            Assert.False(Bat(0).gameObject.activeSelf);
            Assert.Equal(N(300000), Gm.txtGoldBagCash.text);
            Engine.Click(Btn("btnTai"));
            // The picker offers the betCashList received in GAME_GOLD_BAG, so that message
            // replaces the bet levels used before.
            Assert.Equal(new[] { 2000.0, 4000 }, Gm.betPanel._baseValue);  // the new bet list

            Push("PLAYER_DAT_CUOC", Bet(ServerUser("an").PlayerId, CuocType.XIU, 2000, 0, 2000));
            // GAME_STOP clears the bet that was just confirmed, both the player's own amount and
            // the totals.
            Push("GAME_STOP", SFSObject.NewInstance());
            Engine.Run(1.1f);
            Assert.Equal(new[] { "0", "0", "0" }, new[] { Gm.txtXiuUserBetCash.text, Gm.txtXiuTotalCash.text, Gm.txtXiuTotalUser.text });
            Assert.True(Bat(3).gameObject.activeSelf);

            // State fills non-zero totals (30000 and 40000 in the first test), so the zeros
            // expected below come from the gameStop flag overriding them.
            SFSObject stopped = State(GameState.CHO_CHOI, "KMK");  // a room stopped by its admin loads empty
            stopped.PutInt("gameStop", (int)eGameStop.STOPED);
            Push("GAME_STATE", stopped);
            Engine.Run(1.1f);
            Assert.Equal(new[] { "0", "0" }, new[] { Gm.txtXiuTotalCash.text, Gm.txtTaiTotalUser.text });
        }

        [Fact]
        public void Bet_OffersWhatIsLeftBesideTheOtherSideOnlyWhileBetting()
        {
            Table.Start(Config.SFS_ZONE_TAI_XIU);
            // Table 3 is used here in place of table 1. Per the comment, its balance comes from
            // the "UserCash_S" variable set below.
            Table.Play("an", Config.SFS_ZONE_TAI_XIU, 3);  // a KMS room: the KMS balance is offered
            Server.SetUserVariables(ServerUser("an"), Obj("UserCash_S", 12000.0));
            Push("GAME_STATE", State(GameState.CHO_CHOI, "KMS"));
            Engine.Run(1f);
            BetManager bet = Gm.betPanel;
            Engine.Click(Btn("btnTai"));
            // While the state is CHO_CHOI, a click on a side does not open the bet picker.
            Assert.False(bet.panelContent.activeSelf);  // not while waiting

            Push("GAME_START", Obj("timeWaiting", 30f));
            Engine.Click(Btn("btnTai"));
            Assert.True(bet.panelContent.activeSelf);
            // Every level shown fits in the 12000 balance.
            Assert.Equal(new[] { 1000.0, 5000, 10000 }, bet._baseValue);
            Engine.Click(bet.transform.Find("Content/Box/Increase").GetComponent<Button>());
            Engine.Click(bet.btnSubmit);
            var sent = Sent("PLAYER_DAT_CUOC").Single();
            // Starting from the first level, one Increase gives mucCuoc 1, which is the second
            // entry, 5000.
            Assert.Equal(new[] { (int)CuocType.TAI, 1 }, new[] { sent.Params.GetInt("kieuCuoc"), sent.Params.GetInt("mucCuoc") });
            Assert.Equal(3, sent.Room.Id);

            int me = ServerUser("an").PlayerId;
            Push("PLAYER_DAT_CUOC", Bet(me, CuocType.TAI, 5000, 45000, 30000));
            Push("PLAYER_DAT_CUOC", Bet(me + 1, CuocType.XIU, 10000, 45000, 40000));  // another player's: the totals only
            Engine.Run(1f);
            // Only the bet whose playerID is an's changes an's own amount. The other player's bet
            // changes only the totals.
            Assert.Equal(new[] { N(5000), "0" }, new[] { Gm.txtTaiUserBetCash.text, Gm.txtXiuUserBetCash.text });
            Assert.Equal(new[] { N(45000), N(40000), "5", "3" }, new[] { Gm.txtTaiTotalCash.text, Gm.txtXiuTotalCash.text, Gm.txtTaiTotalUser.text, Gm.txtXiuTotalUser.text });
            Assert.True(Gm.btnHuyCuoc.gameObject.activeSelf);
            Engine.Click(Btn("btnXiu"));
            // 12000 − 5000 already on Tài = 7000 left, so 10000 is dropped and only 1000 and 5000
            // remain.
            Assert.Equal(new[] { 1000.0, 5000 }, bet._baseValue);  // 7000 left beside the Tài bet

            // The server now reports an's Tài bet as 12000, the whole balance, so nothing is left
            // for the other side.
            Push("PLAYER_DAT_CUOC", Bet(me, CuocType.TAI, 12000, 52000, 40000));
            // The mouse is moved away first so the click on the picker's background counts as
            // outside its content.
            Engine.MoveMouse(new Vector2(500, 500));  // the picker is closed by a click outside it
            Engine.Click(bet.panelContent.GetComponent<Button>());
            Engine.Run(1f);
            Engine.Click(Btn("btnXiu"));  // nothing left: the picker stays shut
            Engine.Run(0.5f);
            Assert.False(bet.panelContent.activeSelf);

            // A refused bet (status false) is shown in a modal with the server's message and a
            // single OK button.
            Server.Send("PLAYER_DAT_CUOC", Obj("status", false, "message", "Hết thời gian đặt cược"), ServerUser("an"));
            Engine.Run(0.1f);
            Assert.True(Modal.modalPanelObject.activeSelf);
            Assert.Equal("Hết thời gian đặt cược", Modal.message.text);
            Assert.Equal("OK", Modal.yesButtonText.text);
        }

        [Fact]
        public void Result_OpensTheBowlAddsTheRoundAndShowsTheCashWonOrLost()
        {
            // Sixteen rounds fill the history, so the next result has to push the oldest one out.
            Open(GameState.DAT_CUOC, Enumerable.Range(1, 16).Select(i => Phien(i, "111")).ToArray());
            Push("PLAYER_DAT_CUOC", Bet(ServerUser("an").PlayerId, CuocType.TAI, 5000, 5000, 0));
            // 19.5 seconds takes the loaded countdown past its end.
            Engine.Run(19.5f);  // the betting time runs out
            Push("GAME_FINISH", Obj("phienID", 17, "thoiGian", "10/12 20:17", "result", "651", "userCash", 509500.0, "userCashAffect", 9500.0));
            // These two checks run right after the push with no Engine.Run: the cancel button
            // hides and the lid starts rising at once, while the dice are revealed only after the
            // 5.5 seconds below.
            Assert.False(Gm.btnHuyCuoc.gameObject.activeSelf);
            Assert.True(Bat(3).localPosition.y > 0);  // the bowl rises
            Engine.Run(5.5f);

            DiceShown(Gm.batTaiXiu, Gm.txtTimer, "651", "12", new Color32(225, 21, 13, 255));
            Assert.Equal(16, History.childCount);  // the oldest made room
            // Round 1 is gone, round 2 is now first and round 17 is appended last.
            Assert.Equal(new[] { 2, 17 }, new[] { History.GetChild(0), History.GetChild(15) }.Select(t => t.GetComponent<TaiXiuHistory>().phienID));
            Assert.Equal("DongXuSap", History.GetChild(15).GetComponent<Image>().sprite.name);
            Assert.Equal(N(509500), Gm.txtPlayerCash.text);
            // The won amount appears as a message with a plus sign, and the balance takes userCash
            // as sent.
            Assert.Contains("+" + N(9500), Messages());

            Push("GAME_START", Obj("timeWaiting", 1f));
            Engine.Run(1.1f);
            Push("GAME_FINISH", Obj("phienID", 18, "thoiGian", "10/12 20:18", "result", "112", "userCash", 504500.0, "userCashAffect", -5000.0));
            Engine.Run(5.5f);
            // 1+1+2=4 is shown in a different colour from the sums 12 and 14.
            DiceShown(Gm.batTaiXiu, Gm.txtTimer, "112", "4", new Color32(246, 255, 99, 255));
            // A loss is shown in a spawned "LoseCash" object carrying the signed amount.
            Assert.Equal(N(-5000), GameObject.Find("LoseCash(Clone)").GetComponent<Text>().text);
            Assert.Equal(N(504500), Gm.txtPlayerCash.text);
        }

        [Fact]
        public void HistoryDetail_LoadsARoundOnceAndListsItsBets()
        {
            Open(GameState.DAT_CUOC, Phien(1, "123"), Phien(2, "456"));
            TaiXiuHistory round = History.GetChild(1).GetComponent<TaiXiuHistory>();
            // Row index 1 is round 2, because rows are in pushed order.
            Engine.Click(Btn(round.gameObject));
            Engine.Run(0.1f);
            Assert.True(WaitingShown);
            var sent = Sent("GET_HISTORY_DETAIL").Single();
            // The request carries the clicked round's phienID together with the room Id.
            Assert.Equal(new[] { 2, 1 }, new[] { sent.Params.GetInt("phienID"), sent.Room.Id });
            HistoryDetailManager d = GameObject.FindGameObjectWithTag("HistoryDetailManager").GetComponent<HistoryDetailManager>();
            // A reply for a different phienID hides the waiting indicator but must not open the
            // detail panel.
            Push("GET_HISTORY_DETAIL", Obj("phienID", 9, "xiuBetList", Arr(), "taiBetList", Arr()));  // another round's: not this one
            Assert.False(WaitingShown);
            Assert.False(d.goContentPanel.activeSelf);
            Push("GET_HISTORY_DETAIL", RoundDetail());
            Engine.Run(0.5f);

            RoundDetailShownClosedAndReopened(d.goContentPanel, new[] { d.txtPhien, d.txtThoiGian, d.txtScore }, new[] { d.imgDice1, d.imgDice2, d.imgDice3 },
                new[] { d.goXiuContent, d.goXiuSummary, d.goTaiContent, d.goTaiSummary }, () => Engine.Click(Btn(round.gameObject)));
            // Reopening the same round inside the helper uses what was already loaded, so exactly
            // one request was ever sent.
            Assert.Single(Sent("GET_HISTORY_DETAIL"));

            Engine.Click(Btn(History.GetChild(0).gameObject));
            Server.Send("GET_HISTORY_DETAIL", Obj("status", false, "message", "Không tìm thấy phiên"), ServerUser("an"));
            Engine.Run(0.1f);
            // A refused detail request surfaces the server's message.
            Assert.Contains("Không tìm thấy phiên", Messages());
        }

        [Fact]
        public void Ranking_ListsTheTopWinnersWithMedalsAndCloses()
        {
            Open(GameState.KET_THUC, Phien(1, "666"));
            Push("GET_TOP_WINNER", Obj("userAffect", Winners()));
            Engine.Run(0.5f);
            WinnersShownAndClosed(Gm.rankPanel);
        }

        [Fact]
        public void Leave_LogsBackIntoTheDefaultZoneAndOpensTheHomeScreen()
        {
            SmartFox table = Open(GameState.DAT_CUOC);
            // The reply echoes the token the client sends, so the client's follow-up handling
            // after leaving can proceed.
            Reply("GET_USER_INFO", call => Obj("token", call.Params.GetUtfString("token")));
            Engine.Click(Btn("btnBack"));
            Until(() => Engine.ActiveScene == "Syrevia Games");

            // Leaving closes the table connection, removes an from room 1, and leaves
            // ConnectionManager holding a connection in the default zone.
            Assert.False(table.IsConnected);
            Assert.Equal(0, Server.GetRoom(Config.SFS_ZONE_TAI_XIU, 1).UserCount);
            Assert.Equal(Config.SFS_DEFAULT_ZONE, Scripts.Network.ConnectionManager.Connection.CurrentZone);
            Assert.Equal("token-1001", Sent("GET_USER_INFO").Single().Params.GetUtfString("token"));
        }

        [Fact]
        public void PutOutOfTheRoom_GoesBackAfterThreeSecondsAndToLoginWhenTheUserIsRefused()
        {
            Open(GameState.DAT_CUOC);
            Leave("an");
            // At 2.5 seconds after being removed nothing has been requested yet, and by 3.5
            // seconds exactly one GET_USER_INFO has gone out.
            Engine.Run(2.5f);
            Assert.Empty(Sent("GET_USER_INFO"));
            Engine.Run(1f);
            Assert.Single(Sent("GET_USER_INFO"));
            // The reply goes to an's user in the default zone, where the client has logged back
            // in; status false sends it to the Login scene.
            Server.Send("GET_USER_INFO", Obj("status", false), Server.GetUser(Config.SFS_DEFAULT_ZONE, "an"));
            Until(() => Engine.ActiveScene == "Login");
        }
    }
}
