/*
 * Plays the Ba cây table end to end through the shared Table harness. Each test opens the table
 * with other users present and pushes server commands such as GAME_STATE, GAME_START, bets, the
 * deal and GAME_FINISH. It then reads the GameManager and its Player seats, or clicks buttons and
 * checks which requests were sent. P and State build the payloads. StartRound and Deal script one
 * round and are called in that order, because the deal expects a round already started. Engine.Run
 * advances the scene's time so that countdowns and moves settle before the asserts.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.BaCay;
using Syrevia.Host;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Ba cây: the "BaCay Game" table, reached from the start as a user does; the test plays the game server.
    public class BaCayTests
    {
        /// <summary>
        /// Read through Table.Find on every access rather than stored, so it follows whatever
        /// GameManager the current scene holds.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }
        /// <summary>
        /// Seats are in view order with the local user "an" at index 0, and the others follow by
        /// noPlayer. With binh 1, an 2, cuong 3, the seats read an, cuong, binh and then an empty
        /// fourth.
        /// </summary>
        static Player[] Seats { get { return Gm._players; } }
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_BA_CAY, others); }

        /// <summary>
        /// One player entry, marked ready, with 500000 cash unless given. No call passes cards, so
        /// cardInHand goes out as an empty array. totalBet defaults to -1, which is what the banker
        /// and idle players carry in these tests.
        /// </summary>
        static SFSObject P(string user, int noPlayer, bool isChuong = false, double totalBet = -1, double userCash = 500000, params int[] cards)
        {
            return Put(PlayerObject(user, noPlayer), "userCash", userCash, "isReady", true, "isChuong", isChuong, "totalBet", totalBet, "cardInHand", cards);
        }

        /// <summary>
        /// noPlayer is the local user's number, totalPlayer the count of players and noPlayerChuong
        /// the banker's number, which is added on top of the common state object.
        /// </summary>
        static SFSObject State(GameState state, int noPlayer, int totalPlayer, int noPlayerChuong, params SFSObject[] players)
        {
            return Put(StateObject((int)state, noPlayer, totalPlayer, 0, players), "noPlayerChuong", noPlayerChuong);
        }

        // A round of three: "an" 1, "binh" 2 the banker, "cuong" 3; each player's first bet is the stake.
        static void StartRound(double myCash = 500000)
        {
            // The CHO_CHOI state comes first so that the three seats exist before GAME_START gives
            // out the stakes. binh is the banker here, so he carries no bet.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 2, P("an", 1), P("binh", 2), P("cuong", 3)));
            // Only an's entry takes myCash. That lets a test limit what the bet panel can offer,
            // for example 3500 in RoundStart.
            Push("GAME_START", Obj("noPlayer", 1, "totalPlayer", 3, "noPlayerChuong", 2, "timeWaiting", 20, "timeRemain", 20f,
                "noPlayerList", Arr(P("an", 1, false, 1000, myCash), P("binh", 2, true), P("cuong", 3, false, 1000))));
            // 1.1 seconds let the start of the round settle, which shows the bet buttons and the
            // countdown.
            Engine.Run(1.1f);
        }

        // After the round: the cut card 7 is turned and the three hands are dealt; mine is 1, 14, 27 (A♠ 4♣ 7♥).
        static void Deal()
        {
            // Picker 3 is cuong, so the cut card is not the local user's to take.
            Push("GAME_PICK_FIRST", Obj("noPlayer", 3));
            // Only the local hand travels in cardInHand. The other entries list player numbers
            // alone, which is why other seats later hold card number 0.
            Push("GAME_COMPARE", Obj("timeWaiting", 20, "timeRemain", 20f, "cardNumber", 7,
                "noPlayerList", Arr(Obj("noPlayer", 1), Obj("noPlayer", 2), Obj("noPlayer", 3)), "cardInHand", new[] { 1, 14, 27 }));
            // Three seconds cover the flight of the dealt cards, so seat positions can be compared
            // exactly afterwards.
            Engine.Run(3f);
        }

        static string Label(Button b) { return b.GetComponentInChildren<Text>().text; }
        static string Cash(double v) { return string.Format("{0:N0}", v); }
        /// <summary>
        /// In the bet info table, cell 0 holds the other player's name, cell 1 the side bet
        /// (bienCash, cược biên) and cell 2 the kê cửa amount placed on the local hand.
        /// </summary>
        static Text Cell(int row, int cell) { return Gm.BetInfoManager.rows[row].transform.GetChild(cell).GetComponent<Text>(); }
        static bool Shown(Component c) { return c.gameObject.activeSelf; }

        // Picks the bet at the given step in the open bet panel and submits it; returns the amounts offered.
        static double[] Bet(int step)
        {
            // The panel belongs to whichever button opened it (cược, kê cửa or cược biên), so Bet
            // serves all three.
            BetManager bet = Gm.betPanel;
            // Each Increase click moves the choice one step. The betRate sent is step + 1: Bet(2)
            // sends 3 and Bet(0) sends 1.
            for (int i = 0; i < step; i++) Engine.Click(bet.transform.Find("Content/Box/Increase").GetComponent<Button>());
            // The offered amounts are copied before submitting, while the panel still holds them.
            double[] offered = bet._baseValue.ToArray();
            Engine.Click(bet.btnSubmit);
            return offered;
        }

        [Fact]
        public void OpenTable_LoadsTheBettingStateAndReloadsItAfterAReconnect()
        {
            Open("binh", "cuong");
            Assert.Equal("BaCay Game", Engine.ActiveScene);
            // The PLAYER_ENTER_ROOM request must name room 1, the room the harness opens.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);

            // Betting: binh 1 the banker, an 2 (has bet 2000, side bet with cuong), cuong 3; the pot (gà) holds 6000.
            SFSObject cuong = P("cuong", 3, false, 1000);
            // Because cuong already has a side bet with the local user, his seat shows kê cửa but
            // no cược biên button.
            cuong.PutBool("isCuocBien", true);
            SFSObject state = State(GameState.DAT_CUOC, 2, 3, 1, P("binh", 1, true), P("an", 2, false, 2000), cuong);
            state.PutFloat("timeRemain", 15f);
            state.PutDouble("totalGa", 6000);
            state.PutSFSArray("betInfo", Arr(Obj("userName", "cuong", "displayName", "Cường Lê", "bienCash", 2000.0, "keCash", 0.0)));
            Push("GAME_STATE", state);
            Engine.Run(1.1f);

            // The stake of 1000 that shows in the title comes from the state, not from any bet in
            // this test.
            Assert.Equal(string.Format("Ba Cây - B1 - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.Equal(new[] { "An Nguyễn", "Cường Lê", "Bình Trần", "" }, Seats.Select(p => p.DisplayName));
            Assert.True(Shown(Seats[2].lamChuong));
            // an's totalBet of 2000 shows on seat 0 together with the chip2 sprite.
            Assert.Equal(Cash(2000), Seats[0].TotalBet.transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("chip2", Seats[0].TotalBet.transform.GetChild(1).GetComponent<Image>().sprite.name);
            Assert.Equal("Krao", Gm.gaCurrencyCode.sprite.name);
            Assert.True(Shown(Gm._btnCuoc) && Shown(Gm._btnVaoGa) && Gm._vaoGaHolder.activeSelf && Shown(Gm.timeCountDown));
            Assert.Equal(Cash(6000), Gm._txtTotalGa.text);
            // 15 seconds remained, and after the 1.1-second run the countdown reads 14.
            Assert.Equal("14", Gm.timeCountDown.GetComponentInChildren<Text>().text);
            Assert.Equal(new[] { "Cường Lê", Cash(2000) }, new[] { Cell(0, 0).text, Cell(0, 1).text });
            Assert.True(Shown(Seats[1].btnKeCua) && !Shown(Seats[1].btnCuocBien));
            // The banker's seat (binh, seat 2) never offers kê cửa.
            Assert.False(Shown(Seats[2].btnKeCua));
            Engine.Click(Btn("btnTaiXiuMini"));  // the Tài xỉu mini opens over the table
            Assert.Single(Table.Sent("TAIXIU_ACTIVED"));
            // The Tài xỉu mini gets its own betting state before its bet panel is opened.
            Push("TAIXIU_GAME_STATE", MiniGamesTests.State(TaiXiuMini.GameState.DAT_CUOC, "KMK"));
            Engine.Click(Btn("btnTai"));  // a bet at a table keeps the table's minimum aside
            // The Tài xỉu panel starts at 1000 here, the same value as the table's stake.
            Assert.Equal(new[] { 1000.0, 5000, 10000, 50000 }, Gm.taiXiuMini.betPanel._baseValue);

            // The connection comes back: the table asks again; now binh picks the cut card, then I do.
            Reconnect();
            // BOC_CAI with noPlayerBocCai 1 makes binh the picker. No Engine.Run follows, so the
            // state takes effect as soon as it is pushed.
            state = State(GameState.BOC_CAI, 2, 3, 1, P("binh", 1, true), P("an", 2, false, 2000), P("cuong", 3, false, 1000));
            state.PutInt("noPlayerBocCai", 1);
            Push("GAME_STATE", state);
            Assert.True(Shown(Gm.stilt));
            // The cut card shows but cannot be clicked, because the local user is not the picker.
            Assert.False(Gm.stilt.interactable);
            // Entering BOC_CAI removes the betting controls and the countdown that the earlier
            // DAT_CUOC state had shown.
            Assert.False(Shown(Gm._btnCuoc) || Shown(Gm._btnVaoGa) || Shown(Gm.timeCountDown));
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsForPlayers()
        {
            SmartFox me = Open();
            // Alone at the table in CHO_THEM_NGUOI, the local user is told to wait and has no
            // ready button.
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 0, P("an", 1)));
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);

            Table.Seat(1, "binh");
            // Table.Seat hands back binh's connection. This line puts the local user's connection
            // back into ConnectionManager before the frame runs.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player binh = Seats[1];
            Assert.Equal("Bình Trần", binh.DisplayName);
            Assert.Equal(Cash(500000), binh.txtCash.text);
            // A player who joins between rounds gets no bet buttons and no bet marker.
            Assert.False(Shown(binh.btnKeCua) || Shown(binh.btnCuocBien) || binh.TotalBet.activeSelf);

            // The banker is noPlayer 1, which is the local user this time, so the banker mark
            // moves to seat 0.
            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerChuong", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2))));
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.True(Shown(Gm._btnReady));
            Assert.Equal("SẴN SÀNG", Label(Gm._btnReady));
            Assert.True(Shown(Seats[0].lamChuong));
            Assert.False(Shown(binh.lamChuong));

            Leave("binh");
            Engine.Run(1.1f);
            // While the table waits for players, a leaver's seat is emptied at once, unlike during
            // a round.
            Assert.Equal("", binh.UserName);
            Assert.False(binh.transform.GetChild(0).gameObject.activeSelf);

            // With one player left, GAME_WAIT_PLAYER brings back the waiting notice and hides the
            // ready button.
            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeats()
        {
            Open("binh");
            SFSObject me = P("an", 1);
            // The default ready flag is overridden so that the button starts as not ready.
            me.PutBool("isReady", false);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 2, me, P("binh", 2, true)));
            Engine.Run(1.1f);
            ToggleReady(Gm._btnReady.gameObject, Seats[0]);

            Push("PLAYER_READY", Obj("userName", "binh", "isReady", false));
            // A player who is not ready is shown by fading the avatar image to half alpha.
            Assert.Equal(0.5f, Seats[1].imgAvatar.transform.Find("Image").GetComponent<Image>().color.a);
        }

        [Fact]
        public void RoundStart_OffersOnlyTheBetsICanPayAndSendsMyBet()
        {
            Open("binh", "cuong");
            // Vibrations is counted from this point, so only the vibration from the round start is
            // measured.
            int vibrations = Handheld.Vibrations;
            StartRound(3500);

            Assert.True(Shown(Gm._btnCuoc) && Shown(Gm._btnCuocInfo) && Shown(Gm._btnVaoGa) && Gm._vaoGaHolder.activeSelf);
            Assert.True(Shown(Gm.timeCountDown));
            Assert.False(Shown(Gm._btnReady));
            Assert.Equal(vibrations + 1, Handheld.Vibrations);
            // Only one row is shown, because cuong is the single player who is neither the local
            // user nor the banker.
            Assert.Equal(new[] { true, false, false, false }, Gm.BetInfoManager.rows.Select(r => r.activeSelf));  // cuong
            Assert.Equal(new[] { "Cường Lê", "0", "0" }, new[] { Cell(0, 0).text, Cell(0, 1).text, Cell(0, 2).text });
            Assert.True(Shown(Seats[2].btnKeCua) && Shown(Seats[2].btnCuocBien));
            Assert.False(Shown(Seats[1].btnKeCua) || Seats[1].TotalBet.activeSelf);  // the banker

            Engine.Click(Gm._btnCuoc);
            // With a stake of 1000 and 3500 in cash, the panel offers 1000, 2000 and 3000 and
            // leaves out 4000. Two Increase clicks choose 3000, sent as betRate 3.
            Assert.Equal(new[] { 1000.0, 2000, 3000 }, Bet(2));
            Assert.Equal(3, Table.Sent("PLAYER_DAT_CUOC").Single().Params.GetInt("betRate"));
            // The server's answer carries the local user's new cash and, through chuongAffect, the
            // banker's new cash. The test checks both seats.
            Push("PLAYER_DAT_CUOC", Obj("noPlayer", 1, "totalBet", 3000.0, "userCash", 500.0, "chuongAffect", Obj("noPlayer", 2, "userCash", 502000.0)));
            Engine.Run(1f);
            Assert.Equal(Cash(3000), Seats[0].TotalBet.transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("chip2", Seats[0].TotalBet.transform.GetChild(1).GetComponent<Image>().sprite.name);
            Assert.Equal(Cash(500), Seats[0].txtCash.text);
            Assert.Equal(Cash(502000), Seats[1].txtCash.text);

            // cuong leaves during the round: he stays on his seat until it ends.
            Leave("cuong");
            Engine.Run(1.1f);
            // A player who leaves during a round keeps his seat name until the round ends.
            Assert.Equal("cuong", Seats[2].UserName);
        }

        [Fact]
        public void KeCua_BetsOnAnotherHandAndShowsWhoBetsOnMine()
        {
            Open("binh", "cuong");
            StartRound();
            Engine.Click(Seats[2].btnKeCua);
            Bet(1);
            ISFSObject sent = Table.Sent("PLAYER_KE_CUA").Single().Params;
            // noToPlayer is the target's server number (cuong 3). betRate 2 comes from one
            // Increase step.
            Assert.Equal(new[] { 3, 2 }, new[] { sent.GetInt("noToPlayer"), sent.GetInt("betRate") });
            // The totalBet in a kê cửa answer is shown on the target's seat (noToPlayer), not on
            // the sender's.
            Push("PLAYER_KE_CUA", Obj("noFromPlayer", 1, "noToPlayer", 3, "totalBet", 3000.0, "userCash", 498000.0,
                "chuongAffect", Obj("noPlayer", 2, "userCash", 500000.0)));
            Engine.Run(1f);
            Assert.Equal(Cash(3000), Seats[2].TotalBet.transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal(Cash(498000), Seats[0].txtCash.text);

            // Here cuong bets on the local hand. The new total goes on seat 0, the amount betCash
            // goes into cell 2 of his row, and his own cash drops.
            Push("PLAYER_KE_CUA", Obj("noFromPlayer", 3, "noToPlayer", 1, "totalBet", 2000.0, "userCash", 496000.0, "oldBetCash", 0.0, "betCash", 1000.0,
                "chuongAffect", Obj("noPlayer", 2, "userCash", 500000.0)));
            Engine.Run(1f);
            Assert.Equal(Cash(2000), Seats[0].TotalBet.transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal(Cash(1000), Cell(0, 2).text);
            Assert.Equal(Cash(496000), Seats[2].txtCash.text);
        }

        [Fact]
        public void CuocBien_AsksAndAcceptsOrCancelsTheRequestsItGets()
        {
            Open("binh", "cuong");
            StartRound();
            Engine.Click(Seats[2].btnCuocBien);
            Bet(0);
            ISFSObject sent = Table.Sent("PLAYER_CUOC_BIEN_REQUEST").Single().Params;
            Assert.Equal(new[] { 3, 1 }, new[] { sent.GetInt("noToPlayer"), sent.GetInt("betRate") });

            // Requests that arrive are queued, one item each. cuong sends two, at rate 2 and rate
            // 5.
            Push("PLAYER_CUOC_BIEN_REQUEST", Obj("noFromPlayer", 3, "betRate", 2));
            Push("PLAYER_CUOC_BIEN_REQUEST", Obj("noFromPlayer", 3, "betRate", 5));
            CuocBienHolder holder = Gm._cuocBienHolder;
            Assert.True(holder.gameObject.activeSelf);
            CuocBienItem[] items = holder.GetComponentsInChildren<CuocBienItem>();
            // The amount is shown in short form: rate 2 at a stake of 1000 reads "$2K".
            Assert.Equal(new[] { "Cường Lê", "$2K" }, new[] { items[0].txtName.text, items[0].txtCash.text });
            // Cancelling removes only that item and sends nothing to the server.
            Engine.Click(items[1].btnCancel);
            Engine.Run(0.1f);
            Assert.Single(holder.GetComponentsInChildren<CuocBienItem>());
            Assert.Empty(Table.Sent("PLAYER_CUOC_BIEN_CONFIRM"));
            Engine.Click(items[0].btnOk);
            Engine.Run(0.1f);
            // OK confirms with the rate of the accepted request and the asker's number, and it
            // closes the holder.
            sent = Table.Sent("PLAYER_CUOC_BIEN_CONFIRM").Single().Params;
            Assert.Equal(new[] { 2, 3 }, new[] { sent.GetInt("betRate"), sent.GetInt("noFromPlayer") });
            Assert.False(holder.gameObject.activeSelf);

            // The confirmation fills the side bet cell of cuong's row and sets both players' cash.
            Push("PLAYER_CUOC_BIEN_CONFIRM", Obj("noFromPlayer", 3, "noToPlayer", 1, "betCash", 2000.0, "fromCash", 497000.0, "toCash", 497000.0));
            Engine.Run(1f);
            Assert.Equal(Cash(2000), Cell(0, 1).text);
            Assert.Equal(Cash(497000), Seats[0].txtCash.text);
            Assert.Equal(Cash(497000), Seats[2].txtCash.text);
        }

        [Fact]
        public void VaoGa_SendsTheRequestAndFillsThePot()
        {
            Open("binh", "cuong");
            StartRound();
            Engine.Click(Gm._btnVaoGa);
            Assert.Single(Table.Sent("PLAYER_VAO_GA"));
            // The pot button hides as soon as it is clicked, before the server answers.
            Assert.False(Shown(Gm._btnVaoGa));

            Push("PLAYER_VAO_GA", Obj("noPlayer", 1, "totalGa", 3000.0, "userCash", 496000.0));
            // The "+3,000" message appears as soon as the push is handled, before any time runs.
            Assert.Contains("+" + Cash(3000), Table.Messages());  // the chip flies to the pot
            Engine.Run(1f);
            // Seat 0's Ga marker shows that the local user has joined the pot.
            Assert.True(Shown(Seats[0].Ga));
            Assert.Equal(Cash(3000), Gm._txtTotalGa.text);
            Assert.Equal(Cash(496000), Seats[0].txtCash.text);
        }

        [Fact]
        public void BocCai_OnlyThePickerCanTakeTheCutCard()
        {
            Open("binh", "cuong");
            StartRound();
            Push("GAME_PICK_FIRST", Obj("noPlayer", 1));
            // Child 1 of the cut card is shown only while the local user is the one to pick.
            Assert.True(Shown(Gm.stilt) && Gm.stilt.interactable);
            Assert.True(Gm.stilt.transform.GetChild(1).gameObject.activeSelf);
            // The pick phase ends betting, so every bet control and the countdown are hidden.
            Assert.False(Shown(Gm._btnCuoc) || Shown(Gm._btnVaoGa) || Gm._vaoGaHolder.activeSelf || Shown(Gm.timeCountDown));
            Assert.False(Shown(Seats[2].btnKeCua) || Shown(Seats[2].btnCuocBien));

            Engine.Click(Gm.stilt);
            Assert.Single(Table.Sent("PLAYER_BOC_CAI"));
            // One click is enough. The card turns non-interactable, so a second click does not
            // land and Engine.Click returns false.
            Assert.False(Gm.stilt.interactable);
            Assert.False(Engine.Click(Gm.stilt));

            Push("GAME_PICK_FIRST", Obj("noPlayer", 3));
            // When the pick passes to cuong, both the interactable state and the highlight are
            // cleared.
            Assert.False(Gm.stilt.interactable || Gm.stilt.transform.GetChild(1).gameObject.activeSelf);
        }

        [Fact]
        public void Deal_TurnsTheCutCardAndDealsThreeCardsFaceDownToEachPlayer()
        {
            Open("binh", "cuong");
            StartRound();
            Deal();

            Card cut = Gm.stilt.GetComponentInChildren<Card>(true);
            Assert.Equal(7, cut.cardNumber);
            // Front scale 1 means the cut card lies face up. Once it has been turned, the stilt
            // itself is hidden.
            Assert.Equal(1f, cut.cardFront.transform.localScale.x);
            Assert.False(Shown(Gm.stilt));
            // Only the three seated players are checked. Seat 3 is empty and is checked separately
            // below.
            for (int i = 0; i < 3; i++)
            {
                Assert.All(Seats[i].cardsArray, c =>
                {
                    Assert.True(Shown(c));
                    Assert.Equal(Seats[i].transform.position, c.transform.position);
                    Assert.Equal(1f, c.cardBack.transform.localScale.x);  // face down
                });
            }
            Assert.Equal(new[] { 1, 14, 27 }, Seats[0].cardsArray.Select(c => c.cardNumber));
            // Other players' hands are dealt but not revealed, so their card numbers stay 0.
            Assert.Equal(new[] { 0, 0, 0 }, Seats[2].cardsArray.Select(c => c.cardNumber));
            Assert.False(Shown(Seats[3].cardsArray[0]));
            // After the deal, the table offers ngửa bài (showing the hand) under a new countdown.
            Assert.True(Shown(Gm._btnNguaBai) && Shown(Gm.timeCountDown) && Gm._vaoGaHolder.activeSelf);
        }

        [Fact]
        public void NguaBai_ShowsMyHandWithItsScore_AndUpBoIsShown()
        {
            Open("binh", "cuong");
            StartRound();
            Deal();
            Engine.Click(Gm._btnNguaBai);
            Assert.Single(Table.Sent("PLAYER_NGUA_BAI"));
            // The button hides once it is clicked, so the hand cannot be shown twice.
            Assert.False(Shown(Gm._btnNguaBai));

            Push("PLAYER_NGUA_BAI", Obj("noPlayer", 1, "cardInHand", new[] { 1, 14, 27 }));
            Push("PLAYER_NGUA_BAI", Obj("noPlayer", 2, "cardInHand", new[] { 36, 35, 4 }));
            Push("PLAYER_UP_BO", Obj("noPlayer", 3));
            Engine.Run(1f);
            // Back scale 0 and front scale 1 mean each card has flipped face up.
            Assert.All(Seats[0].cardsArray, c => Assert.Equal(new[] { 0f, 1f }, new[] { c.cardBack.transform.localScale.x, c.cardFront.transform.localScale.x }));
            // The front sprite is named after the card number.
            Assert.Equal(new[] { "27", "36" }, new[] { Seats[0].cardsArray[2].cardFront.sprite.name, Seats[1].cardsArray[0].cardFront.sprite.name });
            Assert.Equal("2 nút 7 cơ", Seats[0].txtAction.text);  // A♠ 4♣ 7♥: 12 points, the highest suit is 7♥
            Assert.Equal("9 Át cụ", Seats[1].txtAction.text);  // 9♦ 9♥ A♦
            Assert.Equal("Úp bỏ", Seats[2].txtAction.text);
            // The fold (úp bỏ) text is drawn in white.
            Assert.Equal(Color.white, Seats[2].txtAction.color);
        }

        [Fact]
        public void Result_PaysThePotTheBanksAndTheSideBets()
        {
            Open("binh", "cuong");
            StartRound();
            Deal();
            Push("GAME_FINISH", Obj("gaAffect", Obj("noPlayer", 1, "userCashAffect", 3000.0),
                "chuongAffect", Arr(Obj("noFromPlayer", 3, "noToPlayer", 2, "userCashAffect", 1000.0)),
                "bienAffect", Arr(Obj("noFromPlayer", 3, "noToPlayer", 1, "userCashAffect", 2000.0)),
                "userAffect", Arr(Obj("noPlayer", 1, "userCash", 505000.0), Obj("noPlayer", 2, "userCash", 501000.0), Obj("noPlayer", 3, "userCash", 494000.0))));
            // Each amount won (pot, banker and side bet) flies as a "+" message as soon as
            // GAME_FINISH is handled.
            foreach (double won in new[] { 3000.0, 1000, 2000 }) Assert.Contains("+" + Cash(won), Table.Messages());
            Engine.Run(1f);

            // Final cash comes from userAffect, not from adding up the single transfers.
            Assert.Equal(new[] { Cash(505000), Cash(501000), Cash(494000) }, Seats.Take(3).Select(p => p.txtCash.text));
            Assert.Equal("0", Gm._txtTotalGa.text);
            Assert.Equal(Cash(0), Seats[0].TotalBet.transform.GetChild(0).GetComponent<Text>().text);
            // After the result, the local bet marker reads 0, while the banker's bet marker is
            // still hidden.
            Assert.False(Seats[1].TotalBet.activeSelf);
            Assert.False(Shown(Gm._btnNguaBai) || Shown(Gm._btnCuoc) || Shown(Gm._btnCuocInfo) || Shown(Gm.timeCountDown));
        }

        [Fact]
        public void CashExpAndGift_ShowTheirNotices()
        {
            Open("binh", "cuong");
            StartRound();
            // Two cash changes are pushed: a gain for the local user and a loss for cuong.
            Push("PLAYER_CHANGE_CASH", Obj("noPlayer", 1, "userCashAffect", 5000.0, "userCash", 505000.0, "userMessageAffect", "Được thưởng"));
            Push("PLAYER_CHANGE_CASH", Obj("noPlayer", 3, "userCashAffect", -2000.0, "userCash", 498000.0, "userMessageAffect", "Bị phạt"));
            Engine.Run(1f);
            Image mine = Seats[0].imgSelfMessage;
            Assert.Equal("Được thưởng", mine.GetComponentInChildren<Text>().text);
            // A gain of the local user during a round uses the "nang" sprite behind the text.
            Assert.Equal("nang", mine.sprite.name);  // earned during the round
            Assert.False(Seats[2].imgSelfMessage.enabled);  // another's loss: text only
            Assert.Equal(new[] { Cash(505000), Cash(498000) }, new[] { Seats[0].txtCash.text, Seats[2].txtCash.text });
            // The amount of the loss goes out as a message in signed N0 form.
            Assert.Contains(Cash(-2000), Table.Messages());
            // The "winer" clip plays once for the local gain and not for cuong's loss.
            Assert.Equal(new[] { "winer" }, Gm.GetComponent<AudioSource>().Played);

            LevelUp("+50 exp", 50, 1000, 506000);
            Assert.Equal(Cash(506000), Seats[0].txtCash.text);
            Gift(Gm.onlineGift);
        }

        [Fact]
        public void Chat_ShowsBubblesOnTheSendersSeatAndOthersAsARunningMessage()
        {
            Table.Start(Config.SFS_ZONE_BA_CAY);
            SmartFox binh = Table.Seat(1, "binh");
            // cuong joins the room, but the state below seats only binh and an.
            SmartFox cuong = Table.Seat(1, "cuong");  // in the room, on no seat of this state
            Table.Play("an", Config.SFS_ZONE_BA_CAY, 1);
            // In this state binh is 1, the banker, and an is 2, so binh sits at view seat 1.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 2, 2, 1, P("binh", 1, true), P("an", 2)));
            Assert.Equal("binh", Seats[1].UserName);

            Assert.Equal(Seats[0].transform.position, Say("Chào cả bàn").position);

            Emote(binh, "Emo_03");
            // Child 1 of the chat animation holder carries the emote. It is moved to the sender's
            // seat and triggered with the emote's name.
            Transform anim = Gm._playerChatAnim.transform.GetChild(1);
            Assert.Equal(Seats[1].transform.position, anim.position);
            Assert.Equal(new[] { "Emo_03" }, anim.GetComponent<Animator>().Triggers);

            cuong.Send(new PublicMessageRequest("Cho xem với", Obj("isIcon", false)));
            Engine.Run(0.1f);
            // A message from a player without a seat is shown as a running message at the fixed
            // position (0, 4).
            Assert.Equal(new Vector3(0, 4), Bubble("Cho xem với").position);
        }

        [Fact]
        public void Leave_DuringARoundAsksAndLeavesWhenTheNextOneWaits()
        {
            Open("binh", "cuong");
            StartRound();
            RegisterLeave();
            // Asking to leave during a round keeps the table scene open.
            Assert.Equal("BaCay Game", Engine.ActiveScene);

            // A GAME_FINISH with empty affect arrays and no gaAffect ends the round without moving
            // any cash.
            Push("GAME_FINISH", Obj("chuongAffect", new SFSArray(), "bienAffect", new SFSArray(), "userAffect", new SFSArray()));
            // The leave takes effect when GAME_WAITING opens the next round.
            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerChuong", 2, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3))));
            Left();
        }
    }
}
