/*
 * Plays the home screen's mini games (Tài xỉu mini, jackpot, lucky wheel) and the Tài xỉu admin
 * console through their buttons, with the test acting as the game server. Each test logs in
 * through Home, clicks buttons, then pushes or answers server commands by name with Push, Reply
 * and Refuse. It then checks on-screen text, panel scale and activity, and the requests the client
 * sent. Engine.Run advances simulated time so timers, animations and queued server events settle
 * before each assertion. The payload builders and some assertion helpers are internal, and the
 * helpers take their views as parameters, so one helper can check either the room's copy of a view
 * or the mini's.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Game;
using Syrevia.QuaySo;
using Syrevia.TaiXiuMini;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;
using AwardItem = Syrevia.QuaySo.AwardItem;

namespace Syrevia.Tests
{
    // The mini games of the home screen (Tài xỉu mini, jackpot, lucky wheel) and the Tài xỉu admin console, reached
    // from the start as a user does; the test plays the game server.
    public class MiniGamesTests
    {
        /// <summary>
        /// Each access calls Find again, so a test that reloads a scene reads the new instance and
        /// not one from the old scene.
        /// </summary>
        static TaiXiuMiniManager Mini { get { return Find<TaiXiuMiniManager>(); } }
        static JackPot Jp { get { return Find<JackPot>(); } }
        static QuaySoManager Qs { get { return Find<QuaySoManager>(); } }
        static King7TaiXiuController Admin { get { return Find<King7TaiXiuController>(); } }
        /// <summary>
        /// Reads the modal's message text without checking whether the modal is open; ModalShown
        /// below checks that.
        /// </summary>
        static string Modal { get { return Find<ModalPanel>().message.text; } }
        static bool ModalShown { get { return Find<ModalPanel>().modalPanelObject.activeSelf; } }
        /// <summary>
        /// GameObject.Find matches only active objects, so the named button must be active in the
        /// hierarchy when this runs.
        /// </summary>
        static Button Btn(string name) { return GameObject.Find(name).GetComponent<Button>(); }
        /// <summary>
        /// Transform.Find takes a slash-separated path relative to the parent and also reaches
        /// inactive children.
        /// </summary>
        static Button Btn(GameObject parent, string path) { return parent.transform.Find(path).GetComponent<Button>(); }
        /// <summary>
        /// Formats with group separators and no decimals in the current culture; under an en-US
        /// culture 250000 becomes "250,000", and the expected strings below rely on the client
        /// formatting the same way.
        /// </summary>
        internal static string N(double v) { return string.Format("{0:N0}", v); }
        /// <summary>
        /// Returns the text of the Text component on the child at the given index; the row helpers
        /// use it to read one column of a list row.
        /// </summary>
        internal static string Text(Transform t, int child) { return t.GetChild(child).GetComponent<Text>().text; }

        /// <summary>
        /// Every test starts here: the table starts in the default zone and user "an" logs in,
        /// which leaves the client on the home screen.
        /// </summary>
        static SmartFox Home()
        {
            Table.Start(Config.SFS_DEFAULT_ZONE);
            return Table.LogIn("an");
        }

        /// <summary>
        /// Sets one double user variable for "an" on the server. The 0.1 s run lets the client
        /// receive the variable-update event before the next assertion.
        /// </summary>
        static void SetUserVars(string key, double value)
        {
            SFSObject vars = SFSObject.NewInstance();
            vars.PutDouble(key, value);
            Server.SetUserVariables(ServerUser("an"), vars);
            Engine.Run(0.1f);
        }

        /// <summary>
        /// A refusal carries status false and a message under the given command. The half second
        /// lets the client open its modal before the test reads Modal.
        /// </summary>
        static void Refuse(string cmd, string message)
        {
            SFSObject r = SFSObject.NewInstance();
            r.PutBool("status", false);
            r.PutUtfString("message", message);
            Server.Send(cmd, r, ServerUser("an"));
            Engine.Run(0.5f);
        }

        // ---- Tài xỉu mini ----

        internal static SFSObject Phien(int id, string result) { return Obj("phienID", id, "thoiGian", "10/12 20:0" + id, "result", result); }

        /// <summary>
        /// A full round snapshot. timeRemain is 20 and timeWaiting is 40, so after Engine.Run(1f)
        /// the timer reads 20 − 1 = 19 and the clock image fills 19 / 40 = 0.475.
        /// </summary>
        internal static SFSObject State(GameState state, string currency, params SFSObject[] history)
        {
            return Obj("currencyCode", currency, "betCashList", new double[] { 1000, 5000, 10000, 50000 }, "goldBag", 250000.0,
                "xiuTotalCash", 30000.0, "taiTotalCash", 40000.0, "xiuTotalUser", 3, "taiTotalUser", 4, "gameStop", (int)eGameStop.RUNNING,
                "historyList", Arr(history), "gameState", (int)state, "timeRemain", 20f, "timeWaiting", 40f);
        }

        /// <summary>
        /// A bet push: betCash is that user's stake on the given side, the two cash totals replace
        /// the board's totals, and the user counts are fixed at 5 on Tài and 3 on Xỉu.
        /// </summary>
        static SFSObject Bet(string user, CuocType side, double cash, double tai, double xiu)
        {
            return Obj("userName", user, "kieuCuoc", (int)side, "betCash", cash, "taiTotalCash", tai, "xiuTotalCash", xiu, "taiTotalUser", 5, "xiuTotalUser", 3);
        }

        // Logs in, opens the mini from the home screen and gets the state of a betting round.
        static void OpenMini(string currency = "KMK", params SFSObject[] history)
        {
            Home();
            Engine.Click(Btn("btnTaiXiuMini"));
            // The mini shows nothing useful until this state push arrives; the one-second run lets
            // the panel open and the countdown start.
            Push("TAIXIU_GAME_STATE", State(GameState.DAT_CUOC, currency, history));
            Engine.Run(1f);
        }

        /// <summary>
        /// In the bowl group, children 0–2 are the three dice and child 3 is the bowl (see
        /// DiceShown).
        /// </summary>
        static Transform Bat(int child) { return Mini.batTaiXiu.transform.GetChild(child); }

        [Fact]
        public void TaiXiuMini_OpensFromHomeLoadsTheStateInItsCurrencyAndCloses()
        {
            Home();
            // The closed mini is hidden by an x scale of zero, not by deactivating it.
            Assert.Equal(0f, Mini.transform.localScale.x);
            Engine.Click(Btn("btnTaiXiuMini"));
            // Opening the mini sends exactly one activation request and waits for the server's
            // state.
            Assert.Single(Sent("TAIXIU_ACTIVED"));
            SFSObject state = State(GameState.DAT_CUOC, "KMS", Phien(1, "123"), Phien(2, "456"));
            // A Tài stake already in the state counts as the user's bet, which is what makes the
            // cancel button appear below.
            state.PutDouble("taiBetCash", 5000);
            Push("TAIXIU_GAME_STATE", state);
            Engine.Run(1f);

            Assert.Equal(Vector3.one, Mini.taiXiuMiniPanel.transform.localScale);
            // The player's cash line follows the currency in the state: 20,000 in KMS here and
            // 500,000 in KMK at the later push, both from the table's balances for "an".
            Assert.Equal(N(20000), Mini.txtPlayerCash.text);  // the KMS balance
            Assert.Equal(N(250000), Mini.txtGoldBagCash.text);
            Assert.Equal(new[] { N(30000), N(40000), "3", "4" }, new[] { Mini.txtXiuTotalCash.text, Mini.txtTaiTotalCash.text, Mini.txtXiuTotalUser.text, Mini.txtTaiTotalUser.text });
            Assert.Equal(N(5000), Mini.txtTaiUserBetCash.text);
            Assert.True(Mini.btnHuyCuoc.gameObject.activeSelf);
            Assert.Equal("Đang đặt cược", Mini.msgBox.GetComponentInChildren<Text>().text);
            // One second after timeRemain 20, the timer reads 19.
            Assert.Equal("19", Mini.txtTimer.text);
            Assert.Equal(19f / 40f, Mini.imgTimer.fillAmount, 1);
            Assert.True(Bat(3).gameObject.activeSelf);
            Transform history = Mini.panelHistoryDetail.transform;
            // Round 1 ("123", total 6) and round 2 ("456", total 15) get different coin sprites,
            // in history order.
            Assert.Equal(new[] { "DongXuNgua", "DongXuSap" }, Enumerable.Range(0, 2).Select(i => history.GetChild(i).GetComponent<Image>().sprite.name));

            Push("TAIXIU_GAME_STATE", State(GameState.CHO_CHOI, "KMK", Phien(2, "456")));  // asked again: the strip is replaced
            Engine.Run(1f);
            // A second state push rebuilds the history strip from its own list instead of adding
            // to it.
            Assert.Single(history.Cast<Transform>());
            Assert.Equal("Đang chờ chơi", Mini.msgBox.GetComponentInChildren<Text>().text);
            Assert.Equal(N(500000), Mini.txtPlayerCash.text);

            Engine.Click(Btn(Mini.taiXiuMiniPanel, "btnClose"));
            Engine.Run(0.5f);
            // Closing sends a single deactivation request and scales the mini back to zero.
            Assert.Single(Sent("TAIXIU_DISACTIVED"));
            Assert.Equal(0f, Mini.transform.localScale.x);
        }

        [Fact]
        public void TaiXiuMini_RoundPushesCountDownAndResetTheBoard()
        {
            OpenMini();
            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.TAI, 5000, 45000, 30000));
            // The waiting push restarts the countdown from 10; two seconds later the timer reads
            // 8.
            Push("TAIXIU_GAME_WAITING", Obj("timeWaiting", 10f));
            Engine.Run(2f);
            Assert.Equal(GameState.CHO_CHOI, Mini._gameState);
            Assert.Equal("Chờ chơi", Mini.msgBox.GetComponentInChildren<Text>().text);
            Assert.Equal("8", Mini.txtTimer.text);

            // 28.9 seconds remain after the 1.1 s run, and the timer shows 29.
            Push("TAIXIU_GAME_START", Obj("timeWaiting", 30f));
            Push("TAIXIU_GAME_GOLD_BAG", Obj("goldBag", 300000.0, "betCashList", new double[] { 2000, 4000 }));
            Engine.Run(1.1f);
            Assert.Equal(GameState.DAT_CUOC, Mini._gameState);
            Assert.Equal("Bắt đầu đặt cược", Mini.msgBox.GetComponentInChildren<Text>().text);
            Assert.Equal("29", Mini.txtTimer.text);
            // A new betting round clears the user's Tài stake, the Tài total and the Tài user
            // count.
            Assert.Equal(new[] { "0", "0", "0" }, new[] { Mini.txtTaiUserBetCash.text, Mini.txtTaiTotalCash.text, Mini.txtTaiTotalUser.text });
            Assert.Equal(N(300000), Mini.txtGoldBagCash.text);
            Engine.Click(Btn("btnTai"));
            // The gold-bag push also replaced the bet levels, and the bet panel opened by the Tài
            // button uses them.
            Assert.Equal(new[] { 2000.0, 4000.0 }, Mini.betPanel._baseValue);  // the new bet list

            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.XIU, 2000, 0, 2000));
            // The stop push hides the dice behind the bowl and clears the Xỉu stake and total that
            // the bet push had just set.
            Push("TAIXIU_GAME_STOP", SFSObject.NewInstance());
            Engine.Run(1.1f);
            Assert.Equal(new[] { "0", "0" }, new[] { Mini.txtXiuUserBetCash.text, Mini.txtXiuTotalCash.text });
            Assert.True(Bat(3).gameObject.activeSelf);
            Assert.False(Bat(0).gameObject.activeSelf);

            Engine.Click(Btn(Mini.taiXiuMiniPanel, "btnClose"));  // closed: no banner, the countdown stops
            Engine.Run(0.5f);
            string timer = Mini.txtTimer.text;
            Push("TAIXIU_GAME_WAITING", Obj("timeWaiting", 10f));
            Engine.Run(2f);
            Assert.Equal("Bắt đầu đặt cược", Mini.msgBox.GetComponentInChildren<Text>().text);
            // With the mini closed, the waiting push changes neither the banner nor the timer
            // text.
            Assert.Equal(timer, Mini.txtTimer.text);
        }

        [Fact]
        public void TaiXiuMini_BetsWhatTheCashAllowsAndRefusesWhenNothingCanBePaid()
        {
            OpenMini();
            Engine.Click(Btn("btnTai"));
            BetManager bet = Mini.betPanel;
            // The bet panel's levels come from betCashList in the state.
            Assert.Equal(new[] { 1000.0, 5000, 10000, 50000 }, bet._baseValue);
            // One click on Increase moves from level 0 to level 1, so the request carries mucCuoc
            // 1, the level index, not the 5,000 amount.
            Engine.Click(bet.transform.Find("Content/Box/Increase").GetComponent<Button>());
            Engine.Click(bet.btnSubmit);
            // Submitting sends exactly one bet request, and it names the side that was opened.
            ISFSObject sent = Sent("TAIXIU_DAT_CUOC").Single().Params;
            Assert.Equal((int)CuocType.TAI, sent.GetInt("kieuCuoc"));
            Assert.Equal(1, sent.GetInt("mucCuoc"));

            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.TAI, 5000, 45000, 30000));
            // A bet from another user changes the totals and the count but leaves the user's own
            // stakes untouched.
            Push("TAIXIU_DAT_CUOC", Bet("binh", CuocType.XIU, 10000, 45000, 40000));  // another player's: the totals only
            Engine.Run(1f);
            Assert.Equal(N(5000), Mini.txtTaiUserBetCash.text);
            Assert.Equal("0", Mini.txtXiuUserBetCash.text);
            Assert.Equal(N(40000), Mini.txtXiuTotalCash.text);
            Assert.Equal("5", Mini.txtTaiTotalUser.text);
            Assert.True(Mini.btnHuyCuoc.gameObject.activeSelf);

            // With 5,500 cash and 5,000 on Tài, 500 is left, which is below the smallest level of
            // 1,000.
            SetUserVars("UserCash", 5500);  // 500 left beside the Tài bet: no Xỉu bet fits
            Engine.Click(Btn("btnXiu"));
            Engine.Run(0.5f);
            Assert.Equal("Bạn không đủ KRAO để chơi tài xỉu!!!", Modal);
            // The refusal modal also closes the mini, and no second bet request goes out.
            Assert.Equal(0f, Mini.transform.localScale.x);
            Assert.Single(Sent("TAIXIU_DAT_CUOC"));
        }

        [Fact]
        public void TaiXiuMini_CancelSendsMinusOneForEachSideBet()
        {
            OpenMini();
            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.TAI, 5000, 5000, 1000));
            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.XIU, 1000, 5000, 1000));
            // Cancel sends one request per side that holds a stake, each with mucCuoc −1, in Tài
            // then Xỉu order.
            Engine.Click(Btn("btnHuyCuoc"));
            var sent = Sent("TAIXIU_DAT_CUOC").Select(c => new[] { c.Params.GetInt("kieuCuoc"), c.Params.GetInt("mucCuoc") });
            Assert.Equal(new[] { new[] { (int)CuocType.TAI, -1 }, new[] { (int)CuocType.XIU, -1 } }, sent);

            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.TAI, 0, 0, 1000));
            // While the Xỉu stake is still non-zero, the cancel button stays visible.
            Assert.True(Mini.btnHuyCuoc.gameObject.activeSelf);
            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.XIU, 0, 0, 0));
            Engine.Run(1f);
            // Once both stakes are pushed back as 0, the cancel button hides.
            Assert.False(Mini.btnHuyCuoc.gameObject.activeSelf);
            Assert.Equal(new[] { "0", "0" }, new[] { Mini.txtTaiUserBetCash.text, Mini.txtXiuUserBetCash.text });
        }

        // A result in the room's or the mini's bowl group: the dice shown, the bowl put away, the score on the timer.
        internal static void DiceShown(GameObject batTaiXiu, Text txtTimer, string result, string score, Color32 color)
        {
            Transform bat = batTaiXiu.transform;
            // Each digit of the result selects a sprite named "dice" plus that digit, in order.
            Assert.Equal(result.Select(c => "dice" + c), Enumerable.Range(0, 3).Select(i => bat.GetChild(i).GetComponent<Image>().sprite.name));
            Assert.True(bat.GetChild(0).gameObject.activeSelf);
            Assert.False(bat.GetChild(3).gameObject.activeSelf);
            // The timer text shows the dice total instead of a countdown.
            Assert.Equal(score, txtTimer.text);
            Assert.Equal((Color)color, txtTimer.color);
        }

        [Fact]
        public void TaiXiuMini_ResultOpensTheBowlAddsTheRoundAndTheCashFollowsTheUserVariable()
        {
            // The test starts with a history of 16 rounds, which is as many as the strip holds.
            OpenMini("KMK", Enumerable.Range(1, 16).Select(i => Phien(i, "111")).ToArray());
            Push("TAIXIU_DAT_CUOC", Bet("an", CuocType.TAI, 5000, 5000, 0));
            Push("TAIXIU_GAME_FINISH", Obj("phienID", 17, "thoiGian", "10/12 20:17", "result", "651", "userCashAffect", 9500.0));
            // The finish push hides the cancel button at once, before any animation runs.
            Assert.False(Mini.btnHuyCuoc.gameObject.activeSelf);
            // 4.5 seconds covers the dice and bowl animation before the result is checked.
            Engine.Run(4.5f);

            // "651" totals 6 + 5 + 1 = 12, shown on the timer in the given red.
            DiceShown(Mini.batTaiXiu, Mini.txtTimer, "651", "12", new Color32(225, 21, 13, 255));
            Transform history = Mini.panelHistoryDetail.transform;
            Assert.Equal(16, history.childCount);  // the oldest made room
            // Adding round 17 to the full strip of 16 removed round 1, so the strip runs from
            // round 2 to round 17.
            Assert.Equal(2, history.GetChild(0).GetComponent<TaiXiuMiniHistory>().phienID);
            Assert.Equal(17, history.GetChild(15).GetComponent<TaiXiuMiniHistory>().phienID);
            // userCashAffect is shown as a signed floating message: 9500 becomes "+9,500".
            Assert.Equal("+" + N(9500), GameObject.FindGameObjectWithTag("MiniMessageManager").GetComponentInChildren<Text>().text);

            // The cash line is not raised by userCashAffect; it changes only when the server sets
            // the UserCash variable.
            SetUserVars("UserCash", 509500);
            Engine.Run(1f);
            Assert.Equal(N(509500), Mini.txtPlayerCash.text);
        }

        internal static SFSArray Winners()
        {
            // Four winners with avatars "1" to "4" and winnings of 100,000 / i: 100,000, 50,000,
            // about 33,333 and 25,000.
            return Arr(Enumerable.Range(1, 4).Select(i => Obj("userAvatar", "" + i, "displayName", "Người " + i, "userCashAffect", 100000.0 / i)).ToArray());
        }

        // The Winners() in the room's or the mini's ranking: medals for the first three; a click outside closes it.
        internal static void WinnersShownAndClosed(Syrevia.TaiXiu.TaiXiuRank rank)
        {
            // The helper checks a ranking built from Winners(), in whichever copy of the panel the
            // caller passes.
            Assert.True(rank.goRankPanel.activeSelf);
            Transform rows = rank.goRankContent.transform.GetChild(0);
            Assert.Equal(4, rows.childCount);
            // Only the first three rows get a medal image; the fourth row's medal image is
            // disabled.
            Assert.Equal(new[] { "ppup-xephang-1", "ppup-xephang-2", "ppup-xephang-3" }, Enumerable.Range(0, 3).Select(i => rows.GetChild(i).GetChild(0).GetComponent<Image>().sprite.name));
            Assert.False(rows.GetChild(3).GetChild(0).GetComponent<Image>().enabled);
            // The avatar sprite name is "avatar" plus userAvatar, so winner 2 gets "avatar2".
            Assert.Equal("avatar2", rows.GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().sprite.name);
            // Column 2 of a row is the display name and column 3 the winnings.
            Assert.Equal(new[] { "Người 1", N(100000) }, new[] { Text(rows.GetChild(0), 2), Text(rows.GetChild(0), 3) });

            Engine.MoveMouse(new Vector2(500, 500));  // a click outside the dialog closes it
            Engine.Click(rank.goRankPanel.GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.False(rank.goRankPanel.activeSelf);
        }

        [Fact]
        public void TaiXiuMini_RankingListsTheTopWinnersWithMedalsAndCloses()
        {
            OpenMini();
            // The reply is registered before the click, so the client's top-winner request is
            // answered as soon as it is sent.
            Table.Reply("TAIXIU_TOP_WINNER", call => Obj("userAffect", Winners()));
            Engine.Click(Btn("btnRank"));
            Engine.Run(0.5f);
            WinnersShownAndClosed(Mini.rankPanel);
        }

        // The bets of round 2 ("456"): two on Xỉu, one on Tài.
        internal static SFSObject RoundDetail()
        {
            // The time is "20:02:1" plus the length of the name: "Bình" has 4 letters and gives
            // "20:02:14", and "Cường" gives "20:02:15".
            SFSObject Cuoc(CuocType side, string name, double cash, double refund) { return Obj("kieuCuoc", (int)side, "thoiGian", "20:02:1" + name.Length, "displayName", name, "betCash", cash, "refundCash", refund); }
            return Obj("phienID", 2, "xiuBetList", Arr(Cuoc(CuocType.XIU, "Bình", 10000, 2000), Cuoc(CuocType.XIU, "Cường", 5000, 0)),
                "taiBetList", Arr(Cuoc(CuocType.TAI, "An", 8000, 0)));
        }

        // RoundDetail() in the room's or the mini's detail panel (head: round, date, score; sides: Xỉu list and summary,
        // Tài list and summary); a click outside closes it and the round's button shows it again from what it loaded.
        internal static void RoundDetailShownClosedAndReopened(GameObject panel, Text[] head, Image[] dice, GameObject[] sides, UnityEngine.Events.UnityAction viewAgain)
        {
            Assert.True(panel.activeSelf);
            // Round 2's result "456" totals 4 + 5 + 6 = 15, which is where the score line's 15
            // comes from.
            Assert.Equal(new[] { "Phiên #2", "Ngày 10/12 20:02", "15 điểm - TÀI" }, head.Select(t => t.text));
            Assert.Equal(new[] { "dice4", "dice5", "dice6" }, dice.Select(i => i.sprite.name));
            Transform xiu = sides[0].transform.GetChild(0);
            // The two Xỉu bets fill six children of the Xỉu list.
            Assert.Equal(6, xiu.childCount);
            // The first Xỉu row reads time, name, refund and stake, with amounts in K form: 2000
            // becomes "2K" and 10000 becomes "10K".
            Assert.Equal(new[] { "20:02:14", "Bình", "2K", "10K" }, Enumerable.Range(0, 4).Select(i => Text(xiu.GetChild(0), i)));
            Assert.Equal("", Text(xiu.GetChild(2), 1));
            // The Xỉu summary adds up the refunds (2,000 + 0 = "2K") and the stakes (10,000 +
            // 5,000 = "15K").
            Assert.Equal(new[] { "2K", "15K" }, new[] { Text(sides[1].transform, 1), Text(sides[1].transform, 2) });
            Assert.Equal("An", Text(sides[2].transform.GetChild(0).GetChild(0), 1));
            // Tài has one stake of 8,000, so its summary reads "8K".
            Assert.Equal("8K", Text(sides[3].transform, 2));

            // The mouse is moved off the dialog first, so the click on the backdrop button counts
            // as a click outside.
            Engine.MoveMouse(new Vector2(500, 500));
            Engine.Click(panel.GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.False(panel.activeSelf);
            viewAgain();  // loaded: shown again without asking
            Engine.Run(0.5f);
            // The panel reopens with the same six Xiu children, which shows the reopened panel
            // reuses the data loaded the first time.
            Assert.True(panel.activeSelf);
            Assert.Equal(6, sides[0].transform.GetChild(0).childCount);
        }

        [Fact]
        public void TaiXiuMini_HistoryDetailLoadsARoundOnceAndListsItsBets()
        {
            OpenMini("KMK", Phien(1, "123"), Phien(2, "456"));
            // Child 1 of the history strip is round 2, the second round in the pushed history.
            TaiXiuMiniHistory round = Mini.panelHistoryDetail.transform.GetChild(1).GetComponent<TaiXiuMiniHistory>();
            Engine.Click(Table.Btn(round.gameObject));
            // Clicking a round sends one detail request carrying that round's ID.
            Assert.Equal(2, Sent("TAIXIU_HISTORY_DETAIL").Single().Params.GetInt("phienID"));
            // A detail for round 9 does not match the requested round 2, so the panel stays
            // hidden.
            Push("TAIXIU_HISTORY_DETAIL", Obj("phienID", 9, "xiuBetList", Arr(), "taiBetList", Arr()));  // another round's: not this one
            HistoryDetailManager d = Mini.historyDetailManager;
            Assert.False(d.goContentPanel.activeSelf);
            Push("TAIXIU_HISTORY_DETAIL", RoundDetail());
            Engine.Run(0.5f);

            RoundDetailShownClosedAndReopened(d.goContentPanel, new[] { d.txtPhien, d.txtThoiGian, d.txtScore }, new[] { d.imgDice1, d.imgDice2, d.imgDice3 },
                new[] { d.goXiuContent, d.goXiuSummary, d.goTaiContent, d.goTaiSummary }, () => Engine.Click(Table.Btn(round.gameObject)));
            // Reopening the round asked the server nothing more: there is still exactly one detail
            // request.
            Assert.Single(Sent("TAIXIU_HISTORY_DETAIL"));
        }

        // ---- Jackpot ----

        static SFSObject Winner(string user, string display, double cash)
        {
            // The message is the display name followed by the formatted cash, and the client shows
            // it as-is in other players' broadcast.
            return Obj("userName", user, "userAvatar", "2", "displayName", display, "date_time", "10/12 21:00", "cash", cash, "totalCash", 0.0, "message", display + " trúng hũ " + N(cash));
        }

        static void HomeWithJackpot(bool isJoined = false)
        {
            Home();
            // Logging in makes the home screen ask for the jackpot info once by itself.
            Assert.Single(Sent("JACK_POT_INFO"));
            // isJoined decides whether the join button can be pressed.
            Push("JACK_POT_INFO", Obj("currencyCode", "KMS", "title", "Luật chơi hũ vàng", "totalCash", 1200000.0, "isJoined", isJoined,
                "historyList", Arr(Winner("binh", "Bình Trần", 900000), Winner("cuong", "Cường Lê", 800000))));
            Engine.Run(1f);
        }

        [Fact]
        public void JackPot_InfoShowsTheTotalTheRulesAndTheHistoryRows()
        {
            HomeWithJackpot(true);
            Assert.Equal(N(1200000), Jp.txtTotalCash.text);
            // The KMS currency selects the "Silling" coin sprite beside the total.
            Assert.Equal("Silling", Jp.imgTotalCash.sprite.name);
            Assert.Equal("Luật chơi hũ vàng", Jp.txtLuatChoi.text);
            // A user who has already joined cannot press join again.
            Assert.False(Jp.btnThamGia.interactable);
            Transform rows = Jp.historyScroll.transform.GetChild(0);
            // The history always shows five rows; with two winners, the rows after them stay
            // blank.
            Assert.Equal(5, rows.childCount);
            JackPotItem first = rows.GetChild(0).GetComponent<JackPotItem>();
            // Winnings are shown in K form: 900,000 becomes "900K".
            Assert.Equal(new[] { "Bình Trần", "10/12 21:00", "900K", "avatar2" }, new[] { first.txtDisplayName.text, first.txtTime.text, first.txtCash.text, first.imgAvatar.sprite.name });
            Assert.Equal("", rows.GetChild(4).GetComponent<JackPotItem>().txtDisplayName.text);

            Engine.Click(Btn("btnHuVang"));
            Engine.Run(0.1f);
            Engine.Click(Jp.tabLichSu);
            Engine.Run(0.5f);
            Assert.True(Jp.ThamGiaPanel.activeSelf);
            // Switching to the history tab squashes the rules panel to zero x and shows the
            // history panel at full scale.
            Assert.Equal(new Vector3(0, 1, 1), Jp.LuatChoiPanel.transform.localScale);
            Assert.Equal(Vector3.one, Jp.LichSuPanel.transform.localScale);
            Assert.Equal("ppu-tab3-R-active", Jp.tabLichSu.image.sprite.name);

            Refuse("JACK_POT_INFO", "Hũ đã đóng");
            // A refused info reply hides the jackpot entry on the home screen.
            Assert.False(Jp.goHuVang.activeSelf);
        }

        [Fact]
        public void JackPot_JoinSendsTheRequestAndTheAnswerClosesThePanel()
        {
            HomeWithJackpot();
            Engine.Click(Btn("btnHuVang"));
            Assert.True(Engine.Click(Jp.btnThamGia));
            Assert.Single(Sent("JACK_POT_JOIN"));

            // Another user's join updates the total only; the join panel stays open.
            Push("JACK_POT_JOIN", Obj("userName", "binh", "totalCash", 1250000.0, "message", "x"));  // another player joined
            Engine.Run(1f);
            Assert.Equal(N(1250000), Jp.txtTotalCash.text);
            Assert.True(Jp.ThamGiaPanel.activeSelf);
            // The user name "AN" still matches the logged-in "an", so the comparison ignores case.
            Push("JACK_POT_JOIN", Obj("userName", "AN", "totalCash", 1300000.0, "message", "Bạn đã tham gia hũ vàng"));
            Engine.Run(1f);
            // The user's own join closes the panel, shows the server's message and disables
            // joining.
            Assert.False(Jp.ThamGiaPanel.activeSelf);
            Assert.Equal("Bạn đã tham gia hũ vàng", Modal);
            Assert.False(Jp.btnThamGia.interactable);
            Assert.Equal(N(1300000), Jp.txtTotalCash.text);
        }

        [Fact]
        public void JackPot_AwardPushShowsThePanelToTheWinnerAndAMessageToOthers()
        {
            HomeWithJackpot(true);
            // An award to someone else zeroes the total, allows joining again and puts the winner
            // at the top of the history.
            Push("JACK_POT_AWARD", Winner("dung", "Dũng Phạm", 1200000));
            Engine.Run(1f);
            Assert.Equal("0", Jp.txtTotalCash.text);
            Assert.True(Jp.btnThamGia.interactable);
            Assert.Equal("Dũng Phạm", Jp.historyScroll.transform.GetChild(0).GetChild(0).GetComponent<JackPotItem>().txtDisplayName.text);
            Assert.Contains("Dũng Phạm trúng hũ " + N(1200000), Messages());
            // For another user's award, the award panel stays hidden and only the broadcast
            // message appears.
            Assert.Equal(0f, Jp.AwardPanel.transform.localScale.x);

            Push("JACK_POT_AWARD", Winner("an", "An Nguyễn", 50000));
            Engine.Run(1f);
            // The winner sees the award panel with the server's message and a rotating image
            // instead of a broadcast message.
            Assert.Equal(Vector3.one, Jp.AwardPanel.transform.localScale);
            Assert.Equal("An Nguyễn trúng hũ " + N(50000), Jp.txtAward.text);
            Assert.NotEqual(0f, Jp.imgAward.transform.rotation.eulerAngles.z);
            Assert.DoesNotContain("An Nguyễn trúng hũ " + N(50000), Messages());
            // A further 2.5 seconds hides the award panel by itself.
            Engine.Run(2.5f);
            Assert.Equal(0f, Jp.AwardPanel.transform.localScale.x);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Syrevia Games");  // home again: one jackpot hears the award
            Engine.Run(0.5f);
            Push("JACK_POT_AWARD", Winner("dung", "Dũng Phạm", 1300000));
            Engine.Run(1f);
            // After the home scene is loaded again, an award yields exactly one message, so the
            // jackpot from the previous scene no longer answers.
            Assert.Single(Messages(), m => m == "Dũng Phạm trúng hũ " + N(1300000));
        }

        // ---- Lucky wheel ----

        static SFSObject WheelConfig(string currency, double fee1, double fee10)
        {
            // The item IDs take the currency code from its third letter, lowercased: "KMK" gives
            // "k0".."k15" and "KMS" gives "s0".."s15".
            string c = currency.Substring(2).ToLower();
            // Item 8 is the only one with level 0, and each item has its own icon address.
            return Obj("currencyCode", currency, "quaySo1LanCash", fee1, "quaySo10LanCash", fee10, "quaySoAwardList", Arr(Enumerable.Range(0, 16).Select(i =>
                Obj("quaySoItemID", c + i, "quaySoItemTitle", "Quà " + c + i, "quaySoItemILevel", i == 8 ? 0 : 1, "quaySoItemIcon", "http://localhost:8080/quayso/" + c + i + ".png")).ToArray()));
        }

        /// <summary>
        /// Sixteen slots in four rows of four: slot 9 is row 9 / 4 = 2, column 9 % 4 = 1.
        /// </summary>
        static AwardItem Slot(int i) { return Qs.awardListHolder.GetChild(i / 4).GetChild(i % 4).GetComponent<AwardItem>(); }

        // Logs in, opens the wheel from the home screen and answers its config (KMK and KMS) with two recent winners.
        static void OpenWheel()
        {
            Home();
            Table.Reply("QUAY_SO_CONFIG", call => Obj("quaySoConfigList", Arr(WheelConfig("KMK", 1000, 9000), WheelConfig("KMS", 100, 900)),
                "quaySoRecentAwardList", Arr(Obj("quaySoRecentName", "Bình", "quaySoRecentText", "Quà k1"), Obj("quaySoRecentName", "Cường", "quaySoRecentText", "Quà k2"))));
            Engine.Click(Btn("btnQuaySo"));
            // The wheel is ready only once every slot carries a KMK item ID, which needs the
            // config reply to have arrived.
            Until(() => Enumerable.Range(0, 16).All(i => Slot(i).ID == "k" + i));
            Engine.Run(1f);
        }

        [Fact]
        public void QuaySo_OpensLoadsTheConfigAndSwitchesCurrency()
        {
            OpenWheel();
            Assert.Single(Sent("QUAY_SO_CONFIG"));
            Assert.Equal(Vector3.one, Qs.quaySoPanel.transform.localScale);
            // Fees display in K form per number of spins; the cash and the free-spin count are
            // those of KMK.
            Assert.Equal(new[] { "1K/1 lượt", "9K/10 lượt", N(500000), "0" }, new[] { Qs.txt1LanCash.text, Qs.txt10LanCash.text, Qs.txtPlayerCash.text, Qs.txtFreeRemain.text });
            Assert.Equal("Krao", Qs.imgPlayerCoin.sprite.name);
            Assert.Equal("Quà k3", Slot(3).txtTitle.text);
            Assert.Equal(8, Slot(3).imgIcon.sprite.texture.width);  // the icon fetched over HTTP
            Transform recent = Qs.recentAwardHolder.transform.GetChild(0);
            // The recent list shows the last entry of the config first, with "Cường" above "Bình".
            Assert.Equal(new[] { "Cường", "Vừa nhận được:", "Quà k2" }, Enumerable.Range(0, 3).Select(i => Text(recent.GetChild(0), i)));
            Assert.Equal("Bình", Text(recent.GetChild(1), 0));

            // RollFreeS is the free-spin count that appears once the wheel switches to KMS.
            Server.SetUserVariables(ServerUser("an"), Obj("RollFreeS", 3));
            Engine.Run(0.1f);
            Engine.Click(Qs.btnSilingSelect);
            // Switching currency reloads the slots from the KMS config; the test waits until the
            // last slot shows "s15".
            Until(() => Slot(15).ID == "s15");
            Engine.Run(1f);
            Assert.Equal(new[] { "100/1 lượt", "900/10 lượt", N(20000), "3" }, new[] { Qs.txt1LanCash.text, Qs.txt10LanCash.text, Qs.txtPlayerCash.text, Qs.txtFreeRemain.text });
            Assert.Equal("Silling", Qs.img10LanCoin.sprite.name);
            Assert.Equal("Quà s3", Slot(3).txtTitle.text);
            // The currency button that is not selected is dimmed to an alpha of 1/255.
            Assert.Equal((Color)new Color32(255, 255, 255, 1), Qs.btnKraoSelect.GetComponent<Image>().color);

            Engine.Click(Btn(Qs.quaySoPanel, "btnClose"));
            Engine.Run(0.5f);
            Assert.Equal(0f, Qs.transform.localScale.x);
            Engine.Click(Btn("btnQuaySo"));  // loaded once: shown again from the config
            Engine.Run(0.5f);
            // Reopening the wheel sent no new config request.
            Assert.Single(Sent("QUAY_SO_CONFIG"));
            Assert.Equal("Quà s3", Slot(3).txtTitle.text);
        }

        [Fact]
        public void QuaySo_SpinsOnceAndTenTimesToTheServersPrizesAndRefusesWithoutCoin()
        {
            OpenWheel();
            Table.Reply("QUAY_SO_ROLL", call =>
            {
                Server.SetUserVariables(call.Sender, Obj("UserCash", 490000.0, "RollFreeK", 2));
                // Type 0 is one spin and always yields "k8"; type 1 yields ten IDs from i × 7 %
                // 16: k0, k7, k14, k5, k12, k3, k10, k1, k8, k15.
                string[] ids = call.Params.GetInt("quaySoType") == 0 ? new[] { "k8" } : Enumerable.Range(0, 10).Select(i => "k" + (i * 7 % 16)).ToArray();
                SFSObject r = SFSObject.NewInstance();
                r.PutUtfStringArray("quaySoResultList", ids);
                return r;
            });
            Engine.Click(Qs.btnQuay1Lan);
            ISFSObject sent = Sent("QUAY_SO_ROLL").Single().Params;
            Assert.Equal(new object[] { "KMK", 0 }, new object[] { sent.GetUtfString("currencyCode"), sent.GetInt("quaySoType") });
            // While a spin runs, the ten-spin button cannot be pressed.
            Assert.False(Qs.btnQuay10Lan.interactable);
            // 40 seconds covers the whole spin animation.
            Engine.Run(40f);
            AwardItem one = Qs.awards1LanHolder.transform.GetChild(0).GetComponent<AwardItem>();
            Assert.True(one.gameObject.activeSelf);
            Assert.Equal(new[] { "k8", "Quà k8" }, new[] { one.ID, one.txtTitle.text });
            Assert.True(Qs.btnQuay10Lan.interactable);
            // Cash and free spins come from the user variables that the reply handler set.
            Assert.Equal(new[] { N(490000), "2" }, new[] { Qs.txtPlayerCash.text, Qs.txtFreeRemain.text });

            Engine.Click(Qs.btnQuay10Lan);
            Assert.Equal(1, Sent("QUAY_SO_ROLL")[1].Params.GetInt("quaySoType"));
            // Starting a ten-spin hides the single-spin result that was shown.
            Assert.False(one.gameObject.activeSelf);
            Engine.Run(30f);
            Transform ten = Qs.awards10LanHolder.transform;
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "k" + (i * 7 % 16)), Enumerable.Range(0, 10).Select(i => ten.GetChild(i).GetComponent<AwardItem>().ID));

            // 2 free spins: ten spins cost 8 x 1,000; with 7,500 only one spin can be had.
            Server.SetUserVariables(ServerUser("an"), Obj("UserCash", 7500.0));
            Engine.Click(Qs.btnKraoSelect);
            Engine.Click(Qs.btnQuay10Lan);
            Engine.Run(0.5f);
            Assert.Equal("Không đủ coin để quay!!!", Modal);
            // The refusal is local: the wheel closes and the roll count stays at 2.
            Assert.Equal(0f, Qs.transform.localScale.x);
            Assert.Equal(2, Sent("QUAY_SO_ROLL").Count);
            // Removing the extension handler leaves the next roll request unanswered, so the test
            // can send its own refusal.
            Table.Server.ExtensionHandler = null;
            Engine.Click(Btn("btnQuaySo"));
            // A single spin for 1,000 fits within 7,500, so this request goes out.
            Engine.Click(Qs.btnQuay1Lan);
            Assert.Equal(3, Sent("QUAY_SO_ROLL").Count);
            Refuse("QUAY_SO_ROLL", "Hết lượt quay");  // the server's refusal: the wheel can be spun again
            Assert.Equal("Hết lượt quay", Modal);
            // After the refusal, the single-spin button can be pressed again.
            Assert.True(Qs.btnQuay1Lan.interactable);
        }

        [Fact]
        public void QuaySo_RecentWinnerPushGoesToTheTopOfTheList()
        {
            OpenWheel();
            // The list is scrolled to the bottom first, so the later check shows that the push
            // scrolls it back.
            Qs.recentAwardHolder.verticalNormalizedPosition = 0f;
            Push("QUAY_SO_RECENT_AWARD", Obj("quaySoRecentName", "Dũng", "quaySoRecentText", "Quà k8"));
            Transform recent = Qs.recentAwardHolder.transform.GetChild(0);
            Assert.Equal(new[] { "Dũng", "Vừa nhận được:", "Quà k8" }, Enumerable.Range(0, 3).Select(i => Text(recent.GetChild(0), i)));
            // The earlier rows shift down by one, and the fourth row is an empty slot.
            Assert.Equal(new[] { "Cường", "Bình", "" }, Enumerable.Range(1, 3).Select(i => Text(recent.GetChild(i), 0)));
            // The list holds a fixed ten rows, however few entries exist.
            Assert.Equal(10, recent.childCount);
            Engine.Run(1f);
            // In a ScrollRect, a verticalNormalizedPosition of 1 is the top, so the push brings
            // the newest entry into view.
            Assert.Equal(1f, Qs.recentAwardHolder.verticalNormalizedPosition);
        }

        // ---- Tài xỉu admin console ----

        static ISFSObject LastConfigRequest() { return Sent("ROOM_TAIXIU_CONFIG").Last().Params; }

        static void ReplyAdmin(string action, params object[] pairs)
        {
            // Obj reads the pairs as alternating keys and values, and the action is added
            // afterwards so the client can tell which admin reply this is.
            SFSObject r = Obj(pairs);
            r.PutUtfString("action", action);
            Push("ROOM_TAIXIU_CONFIG", r);
        }

        // Logs in, goes to the console from the home screen and answers the room's config.
        static void OpenAdmin()
        {
            Home();
            Engine.Click(Btn("btnTaiXiuAdmin"));
            Until(() => Engine.ActiveScene == "TaiXiu Admin");
            // State 1 is the running room; the reply fills the cash list, the bet time and the
            // result time.
            ReplyAdmin("LoadRoomConfig", "cash", "1000,5000,10000", "betTime", 50, "resultTime", 15, "state", 1);
        }

        [Fact]
        public void Admin_LoadsTheRoomConfigFromTheHomeScreen()
        {
            OpenAdmin();
            ISFSObject sent = Sent("ROOM_TAIXIU_CONFIG").Single().Params;
            // The initial load names its action and the room code.
            Assert.Equal(new[] { "LoadRoomConfig", "05U0BA1X" }, new[] { sent.GetUtfString("action"), sent.GetUtfString("roomCode") });
            Assert.Equal(new[] { "1000,5000,10000", "50", "15" }, new[] { Admin.inputCashList.text, Admin.inputBetTime.text, Admin.inputResultTime.text });
            // A running room labels the state button for pausing.
            Assert.Equal("Tạm dừng", Admin.btnGameState.GetComponentInChildren<Text>().text);

            Refuse("ROOM_TAIXIU_CONFIG", "Bạn không có quyền");
            // A refused config reply shows the server's message.
            Assert.Equal("Bạn không có quyền", Modal);
        }

        [Fact]
        public void Admin_StartAndPauseToggleTheRoomState()
        {
            OpenAdmin();
            Engine.Click(Admin.btnGameState);
            // The request asks for the opposite state (0 from 1); the label changes only once the
            // reply arrives.
            Assert.Equal(new object[] { "ChangeState", 0 }, new object[] { LastConfigRequest().GetUtfString("action"), LastConfigRequest().GetInt("state") });
            ReplyAdmin("ChangeState");
            Assert.Equal("Bắt đầu", Admin.btnGameState.GetComponentInChildren<Text>().text);
            Engine.Click(Admin.btnGameState);
            Assert.Equal(1, LastConfigRequest().GetInt("state"));
            ReplyAdmin("ChangeState");
            Assert.Equal("Tạm dừng", Admin.btnGameState.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void Admin_SaveChecksTheInputsSendsTheConfigAndCancelRestoresIt()
        {
            OpenAdmin();
            Admin.inputBetTime.text = "99";
            // Cancel puts back the values from the last loaded config, undoing the typed 99.
            Engine.Click(Btn("btnCancel"));
            Assert.Equal("50", Admin.inputBetTime.text);
            var cases = new[]
            {
                new[] { "", "50", "15", "Tiền cược không được trống" },
                new[] { "1000,5k", "50", "15", "Tiền cược không đúng định dạng" },
                new[] { "1000", "", "15", "Thời gian cược không được trống" },
                new[] { "1000", "5s", "15", "Thời gian cược không đúng định dạng" },
                new[] { "1000", "50", "", "Thời gian hiện kết quả không được trống" },
                new[] { "1000", "50", "x", "Thời gian hiện kết quả không đúng định dạng" },
            };
            // Each case leaves one field empty or non-numeric, in the order cash list, bet time,
            // result time, and expects that field's message.
            foreach (string[] c in cases)
            {
                Admin.inputCashList.text = c[0];
                Admin.inputBetTime.text = c[1];
                Admin.inputResultTime.text = c[2];
                Engine.Click(Btn("btnSave"));
                Assert.Equal(c[3], Modal);
            }
            // None of the failed saves sent a request; the only one is the initial load.
            Assert.Single(Sent("ROOM_TAIXIU_CONFIG"));

            // The trailing space is trimmed before sending, and the two times are sent as ints.
            Admin.inputCashList.text = "2000,4000 ";
            Admin.inputBetTime.text = "40";
            Admin.inputResultTime.text = "10";
            Engine.Click(Btn("btnSave"));
            ISFSObject sent = LastConfigRequest();
            Assert.Equal(new object[] { "UpdateConfig", "05U0BA1X", "2000,4000", 40, 10 },
                new object[] { sent.GetUtfString("action"), sent.GetUtfString("roomCode"), sent.GetUtfString("cash"), sent.GetInt("betTime"), sent.GetInt("resultTime") });
            // The modal is closed first so that the next assertion shows the reply opened it
            // again.
            Find<ModalPanel>().ClosePanel();
            ReplyAdmin("UpdateConfig");
            Assert.True(ModalShown);
            Assert.Equal("Cập nhật thành công", Modal);
        }

        [Fact]
        public void Admin_SendsAnInGameMessageAndAwardsTheJar()
        {
            OpenAdmin();
            Engine.Click(Btn("btnThongBao"));
            Engine.Run(0.5f);
            Assert.True(Admin.panelMessageIngame.activeSelf);
            Admin.inputMessageIngame.text = "Bảo trì lúc 23h";
            Engine.Click(Admin.panelMessageIngame.transform.Find("Box/btnSend").GetComponent<Button>());
            // The typed text is sent unchanged as the message.
            Assert.Equal(new[] { "MessageIngame", "Bảo trì lúc 23h" }, new[] { LastConfigRequest().GetUtfString("action"), LastConfigRequest().GetUtfString("message") });
            Engine.Run(0.5f);
            Assert.False(Admin.panelMessageIngame.activeSelf);

            Engine.Click(Btn("btnTraoHu"));
            Assert.Equal("JarInfo", LastConfigRequest().GetUtfString("action"));
            // The jar panel opens only after the amount arrives.
            ReplyAdmin("JarInfo", "jarAmt", 1500000.0);
            Engine.Run(0.5f);
            Assert.True(Admin.panelTraoHu.activeSelf);
            // 1,500,000 is shown in M form as "1.5M", in the panel and in its confirmation
            // sentence.
            Assert.Equal("1.5M", Admin.txtJarAmt.text);
            Assert.Equal("Bạn sẽ trao 1.5M cho user ?", Admin.txtJarMessage.text);

            Button send = Admin.panelTraoHu.transform.Find("Box/btnSend").GetComponent<Button>();
            Engine.Click(send);
            // An empty user ID is refused locally, before any request.
            Assert.Equal("ID không được trống", Modal);
            Admin.inputJarUserID.text = "1002";
            Engine.Click(send);
            // The user ID is sent as a string, not an int.
            Assert.Equal(new[] { "JarDelivery", "1002" }, new[] { LastConfigRequest().GetUtfString("action"), LastConfigRequest().GetUtfString("toUserId") });
            ReplyAdmin("JarDelivery");
            // 0.4 seconds lets the success modal open and the jar panel close.
            Engine.Run(0.4f);
            Assert.Equal("Trao thưởng thành công", Modal);
            Assert.False(Admin.panelTraoHu.activeSelf);
        }

        [Fact]
        public void Admin_LogOutDisconnectsAndGoesBackToLogin()
        {
            OpenAdmin();
            Engine.Click(Btn("btnLogout"));
            Until(() => Engine.ActiveScene == "Login");
            // Logging out disconnects the client, so the server no longer knows "an".
            Assert.Null(ServerUser("an"));
            // The default of 1 would be read if the key were missing, so 0 shows logout wrote the
            // auto-login flag.
            Assert.Equal(0, PlayerPrefs.GetInt("IsAutoLogin", 1));
            Table.LogIn("an");  // and in again
            // Logging in again goes straight back to the home scene.
            Assert.Equal("Syrevia Games", Engine.ActiveScene);
        }
    }
}
