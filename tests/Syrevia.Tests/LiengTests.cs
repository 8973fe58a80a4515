/*
 * Plays whole Liêng rounds against the test server. Open enters the table with other users seated.
 * The tests push server messages and click the table's buttons, then read GameManager's seats,
 * labels and buttons and the requests the client sent. The pushed messages are GAME_STATE,
 * GAME_START, the echoes of each action and GAME_FINISH. P, State, DealThree and Acted build those
 * messages from fixed sums, so every amount the screen must show follows from their arguments. The
 * asserts read the local user "an" at seat 0 even when its player number is 2. Engine.Run advances
 * time so deals, turn timers and fades can finish before checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.Lieng;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Liêng: the "Lieng Game" table, reached from the start as a user does; the test plays the game server.
    public class LiengTests
    {
        /// <summary>
        /// Looked up on each use, so it follows whichever table scene is currently loaded.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        /// <summary>
        /// Enters the Liêng zone with the named users seated and returns the local client.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_LIENG, others); }

        static SFSObject P(string user, int noPlayer, int[] cards = null, ActionType action = ActionType.CHUA_LAM_GI, double cash = 500000, bool isReady = true)
        {
            // With no cards a player gets an empty hand and totalBet -1; with cards totalBet is
            // 2,000. Cash defaults to 500,000, ready, and no action taken yet.
            return Put(PlayerObject(user, noPlayer), "userCash", cash, "isReady", isReady, "cardInHand", cards ?? new int[0], "totalBet", cards == null ? -1.0 : 2000, "actionType", (int)action);
        }

        static SFSObject State(GameState state, int noPlayer, int totalPlayer, int totalWaiter, params SFSObject[] players)
        {
            // Every state carries a pot of 6,000, a call of 2,000 and one quick-chat line; these
            // are the pot and call figures checked on a resumed round.
            SFSObject s = StateObject((int)state, noPlayer, totalPlayer, totalWaiter, players);
            s.PutUtfStringArray("quickChatList", new[] { "Tố đi" });
            return Put(s, "totalCash", 6000.0, "followCash", 2000.0);
        }

        // A table of three ("an" 1, "binh" 2, "cuong" 3) that has just been dealt; "an" holds the cash given.
        static void DealThree(int[] hand, int curNoPlayer, float timeRemain = 20f, double cash = 500000, bool settle = true)
        {
            // The waiting state seats all three before GAME_START deals. The deal message carries
            // a pot of 3,000, 1,000 from each player, and a call of 1,000. With settle the deal is
            // given 1.1 s to finish; without it the cards are still in flight.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 0, P("an", 1, cash: cash), P("binh", 2), P("cuong", 3)));
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", 1);
            s.PutInt("totalPlayer", 3);
            s.PutDouble("totalCash", 3000);
            s.PutDouble("followCash", 1000);
            s.PutSFSArray("noPlayerList", Arr(P("an", 1, cash: cash), P("binh", 2), P("cuong", 3)));
            s.PutIntArray("cardInHand", hand);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", timeRemain);
            Push("GAME_START", s);
            if (settle) Engine.Run(1.1f);
        }

        // PLAYER_TO / PLAYER_THEO / CHOI_TOI_BEN / PLAYER_UP_BO as the game server sends them.
        static SFSObject Acted(int noPlayer, double betCash, int curNoPlayer, float timeRemain = 20f)
        {
            // Every amount is derived from betCash on top of DealThree's pot. For example, betCash
            // 3,000 gives pot 6,000, call 4,000, cash 497,000 and total bet 4,000, the figures
            // checked after the first raise.
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutDouble("totalCash", 3000 + betCash);
            s.PutDouble("followCash", 1000 + betCash);
            s.PutDouble("userCash", 500000 - betCash);
            s.PutDouble("totalBet", 1000 + betCash);
            s.PutDouble("betCash", betCash);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", timeRemain);
            return s;
        }

        static bool On(Button b) { return b.gameObject.activeSelf; }
        static string Label(Player p) { return p.imgAction.gameObject.activeSelf ? p.imgAction.GetComponentInChildren<Text>().text : ""; }
        /// <summary>
        /// A card counts as covered while its back is at full width and it has not been flipped;
        /// opening or folding scales the back away.
        /// </summary>
        static bool Covered(Card c) { return c.cardBack.localScale.x == 1f && !c._isFlip; }

        [Fact]
        public void OpenTable_LoadsTheRoundInPlayAndAfterAReconnectGivesMeMyTurnBack()
        {
            Open("binh", "cuong");
            Assert.Equal("Lieng Game", Engine.ActiveScene);
            // Entering sends one PLAYER_ENTER_ROOM for room 1, and the spinner stays up until a
            // state arrives.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            Assert.True(WaitingShown);

            // Playing: binh 1 has raised, an 2, cuong 3 has folded; binh to play.
            SFSObject state = State(GameState.DANG_CHOI, 2, 3, 0, P("binh", 1, new[] { 0, 0, 0 }, ActionType.TO),
                P("an", 2, new[] { 5, 10, 47 }), P("cuong", 3, new[] { 0, 0, 0 }, ActionType.UP_BO));
            // curNoPlayer 1 makes binh the player to act, so my turn buttons stay hidden and only
            // the reveal button is offered.
            state.PutInt("curNoPlayer", 1);
            state.PutFloat("timeRemain", 10f);
            Push("GAME_STATE", state);
            Engine.Run(1.1f);

            Player[] seats = Gm._players;
            Assert.False(WaitingShown);
            Assert.Equal(string.Format("Liêng - B1 - cược {0:N0}", 1000), Gm._txtTableName.text);
            // Seats are ordered starting from mine: an (2) at 0, then cuong (3), then binh (1)
            // wrapping round; the fourth seat is empty.
            Assert.Equal(new[] { "An Nguyễn", "Cường Lê", "Bình Trần", "" }, seats.Select(p => p.DisplayName));
            Assert.Equal(string.Format("{0:N0}", 6000), Gm._txtTotalCash.text);
            Assert.Equal(string.Format("{0:N0}", 2000), Gm._txtFollowCash.text);
            Assert.Equal(new[] { "", "Úp bỏ", "Tố", "" }, seats.Select(Label));
            // A folded player's card backs are drawn at half alpha.
            Assert.Equal(0.5f, seats[1].cardsArray[0].cardBack.GetComponent<Image>().color.a);
            Assert.Equal(new[] { 5, 10, 47 }, seats[0].cardsArray.Select(c => c.cardNumber));
            Assert.All(seats[0].cardsArray, c => Assert.True(Covered(c)));
            Assert.True(On(Gm._btnLat3La));
            Assert.False(On(Gm._btnTheo) || On(Gm._btnTo) || On(Gm._btnUpBo));
            Assert.InRange(seats[2].progressTimer.fillAmount, 0.4f, 0.45f);  // about 1.2 s of 20 gone from 10
            Engine.Click(Gm._btnLat3La);
            Engine.Run(0.6f);

            // The connection comes back: the table asks again; now it is my turn and my cards are open.
            Reconnect();
            // Reconnect brings the spinner back until the table receives a state again.
            Assert.True(WaitingShown);
            state.PutInt("curNoPlayer", 2);
            Push("GAME_STATE", state);
            Assert.False(WaitingShown);
            Assert.True(On(Gm._btnTheo) && On(Gm._btnTo) && On(Gm._btnUpBo));
            Assert.False(On(Gm._btnLat3La));
            Assert.All(seats[0].cardsArray, c => Assert.False(Covered(c)));
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsForPlayers()
        {
            SmartFox me = Open();
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 1, P("an", 1, isReady: false)));
            Engine.Run(0.5f);
            // With me alone and not ready, the table is in the waiting look and the round info is
            // hidden.
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);
            Assert.False(Gm.gameInfoTable.activeSelf);

            Table.Seat(1, "binh");
            // After seating binh, the app's connection is set back to my client before the table
            // processes the join.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player binh = Gm._players[1];
            Assert.Equal("Bình Trần", binh.DisplayName);
            Assert.Equal(2, binh.NoPlayer);
            // Child 0 of a seat is its occupied look; child 1 is the empty seat shown once binh
            // leaves.
            Assert.True(binh.transform.GetChild(0).gameObject.activeSelf);

            // GAME_WAITING with two players clears the waiting text and offers the ready button.
            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2))));
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.True(On(Gm._btnReady));
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);

            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", binh.UserName);
            Assert.False(binh.transform.GetChild(0).gameObject.activeSelf);
            Assert.True(binh.transform.GetChild(1).gameObject.activeSelf);

            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeats()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 0, P("an", 1, isReady: false), P("binh", 2)));
            Engine.Run(1.1f);
            Assert.False(Gm.gameInfoTable.activeSelf);
            ToggleReady(Gm._btnReady.gameObject, Gm._players[0]);
        }

        [Fact]
        public void Deal_FliesThreeCoveredCardsToEachPlayerFromTheStiltAndTakesTheAnte()
        {
            Open("binh", "cuong");
            int vibrations = Handheld.Vibrations;
            DealThree(new[] { 5, 10, 47 }, 1, settle: false);

            Player[] seats = Gm._players;
            // Halfway through the deal binh's second card is compared against the deck's tagged
            // position and its final place 1.2 below the seat.
            Vector3 stilt = GameObject.FindGameObjectWithTag("Stilt").transform.position;
            Vector3 home = seats[1].transform.position + new Vector3(0, -1.2f);
            Vector3 flying = seats[1].cardsArray[1].transform.position;
            Assert.True(Vector3.Distance(flying, stilt) < Vector3.Distance(flying, home));  // still near the deck
            Engine.Run(1f);

            // One more second puts the card exactly at its final place.
            Assert.Equal(home, seats[1].cardsArray[1].transform.position);
            // Three occupied seats hold three cards each; the empty fourth holds none.
            Assert.Equal(new[] { 3, 3, 3, 0 }, seats.Select(p => p.cardsArray.Count(c => c.gameObject.activeSelf)));
            Assert.Equal(new[] { 5, 10, 47 }, seats[0].cardsArray.Select(c => c.cardNumber));
            Assert.All(seats[0].cardsArray, c => Assert.True(Covered(c)));
            // The 1,000 ante shows on each seat's bet.
            Assert.Equal(string.Format("{0:N0}", 1000), seats[2].TotalBet.GetComponentInChildren<Text>().text);
            Assert.True(Gm.gameInfoTable.activeSelf);
            Assert.Equal(string.Format("{0:N0}", 3000), Gm._txtTotalCash.text);
            Assert.False(On(Gm._btnReady));
            Assert.True(On(Gm._btnLat3La) && On(Gm._btnTo) && On(Gm._btnTheo) && On(Gm._btnUpBo));
            // The deal vibrates the device once.
            Assert.Equal(vibrations + 1, Handheld.Vibrations);
        }

        [Fact]
        public void LookAtMyCards_ByTheCardTheDragAndAllThree_TheOthersCardsDoNotOpen()
        {
            Open("binh", "cuong");
            DealThree(new[] { 5, 10, 47 }, 2);
            Card[] mine = Gm._players[0].cardsArray;

            // Tapping a card flips only that card.
            Engine.Click(mine[0].GetComponent<Button>());
            Engine.Run(0.6f);
            Assert.False(Covered(mine[0]));
            Assert.Equal(1f, mine[0].cardFront.localScale.x);
            Assert.Equal(new[] { "2den", "bichbe", "bichto" }, Enumerable.Range(0, 3).Select(i => mine[0].cardFront.GetChild(i).GetComponent<Image>().sprite.name));  // 2♠
            // The reveal button stays on while any of my cards is still covered.
            Assert.True(On(Gm._btnLat3La));

            // While the pointer is held, the card back follows it.
            Engine.Press(mine[1].transform.position);  // drag the back half a card off the face: the card stays open
            Engine.MoveMouse(mine[1].transform.position + new Vector3(0.2f, 1f));
            Engine.Frame();
            Assert.Equal(mine[1].transform.position + new Vector3(0.2f, 1f), mine[1].cardBack.position);
            Engine.Release();
            Assert.False(Covered(mine[1]));
            // Once released after that drag, the back settles on the face's position and the card
            // stays open.
            Assert.Equal(mine[1].cardFront.position, mine[1].cardBack.position);

            Card other = Gm._players[1].cardsArray[1];
            Vector3 back = other.cardBack.position;
            // The same drag on binh's card moves nothing: the back stays where it was and the card
            // stays covered.
            Engine.Press(other.transform.position);
            Engine.MoveMouse(other.transform.position + new Vector3(0, 1.5f));
            Engine.Frame();
            Engine.Release();
            Assert.True(Covered(other));
            Assert.Equal(back, other.cardBack.position);
            Assert.True(On(Gm._btnLat3La));

            Engine.Click(Gm._btnLat3La);
            Engine.Run(0.6f);
            Assert.All(mine, c => Assert.False(Covered(c)));
            Assert.False(On(Gm._btnLat3La));

            // The round is over; the next one, loaded again on a resume, deals me the same cards: they come covered.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 0, P("an", 1), P("binh", 2), P("cuong", 3)));
            Push("GAME_STATE", Put(State(GameState.DANG_CHOI, 1, 3, 0, P("an", 1, new[] { 5, 10, 47 })), "curNoPlayer", 1, "timeRemain", 10f));
            Assert.All(mine, c => Assert.True(Covered(c)));
        }

        [Fact]
        public void Raise_OffersOnlyWhatICanPayAndAllInAtTheTop_ThenNoSecondRaise()
        {
            Open("binh", "cuong");
            DealThree(new[] { 5, 10, 47 }, 1, cash: 12000);
            Player[] seats = Gm._players;

            Engine.Click(Gm._btnTo);
            Assert.Equal(new List<double> { 1000, 2000, 3000, 4000, 5000, 10000, 11000 }, Gm.betPanel._baseValue);  // follow 1,000 + bet < 12,000
            // Index 2 picks 3,000 from the list. The request carries only the index, and the
            // server's echo supplies the 3,000.
            Gm.betPanel.sldCash.value = 2;
            Engine.Click(Gm.betPanel.btnSubmit);
            Assert.Equal(2, Table.Sent("PLAYER_TO").Single().Params.GetInt("betRateIndex"));
            Assert.False(On(Gm._btnTo) || On(Gm._btnTheo) || On(Gm._btnUpBo));

            Push("PLAYER_TO", Acted(1, 3000, 2));
            Engine.Run(1f);
            Assert.Equal("Tố $3K", Label(seats[0]));
            Assert.Equal(string.Format("{0:N0}", 6000), Gm._txtTotalCash.text);
            Assert.Equal(string.Format("{0:N0}", 4000), Gm._txtFollowCash.text);
            // binh raising back gives me the turn again with call and fold offered.
            Push("PLAYER_TO", Acted(2, 5000, 1));
            Assert.True(On(Gm._btnTheo) && On(Gm._btnUpBo));
            Assert.False(On(Gm._btnTo));  // one raise a round

            // A new deal starts a new round, which offers the raise again.
            DealThree(new[] { 6, 11, 48 }, 1, cash: 12000);
            Engine.Click(Gm._btnTo);
            // At the last index the client sends CHOI_TOI_BEN instead of PLAYER_TO; the single
            // PLAYER_TO is still the one from the first round.
            Gm.betPanel.sldCash.value = Gm.betPanel.MaxIndex;
            Engine.Click(Gm.betPanel.btnSubmit);
            Assert.Single(Table.Sent("CHOI_TOI_BEN"));
            Assert.Single(Table.Sent("PLAYER_TO"));
            Push("CHOI_TOI_BEN", Acted(1, 11000, 2));
            Engine.Run(0.5f);
            Assert.Equal("Chơi tới bến", Label(seats[0]));
        }

        [Fact]
        public void Call_SendsTheoAndShowsTheCalledAmountThenTheNextPlayersTimer()
        {
            Open("binh", "cuong");
            DealThree(new[] { 5, 10, 47 }, 1);
            Player[] seats = Gm._players;

            Engine.Click(Gm._btnTheo);
            // Calling hides all four buttons until the server's echo arrives.
            Assert.Single(Table.Sent("PLAYER_THEO"));
            Assert.False(On(Gm._btnTo) || On(Gm._btnTheo) || On(Gm._btnUpBo) || On(Gm._btnLat3La));
            // Acted(1, 1000, 2, 10) gives my cash 499,000 and total bet 2,000, and passes the 10 s
            // clock to binh.
            Push("PLAYER_THEO", Acted(1, 1000, 2, 10f));
            Engine.Run(1f);
            Assert.Equal("Theo $1K", Label(seats[0]));
            Assert.Equal(string.Format("{0:N0}", 499000), seats[0].txtCash.text);
            Assert.Equal(string.Format("{0:N0}", 2000), seats[0].TotalBet.GetComponentInChildren<Text>().text);
            Assert.InRange(seats[1].progressTimer.fillAmount, 0.4f, 0.45f);  // binh's turn: 1.1 s of 20 gone from 10

            // A betCash of 0 shows a bare "Theo" with no amount. The clock moves to cuong, so
            // binh's timer empties.
            Push("PLAYER_THEO", Acted(2, 0, 3));
            Engine.Run(0.5f);
            Assert.Equal("Theo", Label(seats[1]));
            Assert.Equal(0f, seats[1].progressTimer.fillAmount);
        }

        [Fact]
        public void Fold_ByButtonAndWhenMyTimeRunsOut()
        {
            Open("binh", "cuong");
            DealThree(new[] { 5, 10, 47 }, 1);
            Player me = Gm._players[0];

            Engine.Click(Gm._btnUpBo);
            Assert.Single(Table.Sent("PLAYER_UP_BO"));
            Assert.False(On(Gm._btnTo) || On(Gm._btnTheo) || On(Gm._btnUpBo));
            SFSObject upBo = Acted(1, 0, 2);
            Push("PLAYER_UP_BO", upBo);
            Engine.Run(0.5f);
            Assert.Equal("Úp bỏ", Label(me));
            // Folding fades my card faces to half alpha and removes the backs.
            Assert.Equal(0.5f, me.cardsArray[0].cardFront.GetChild(0).GetComponent<Image>().color.a);
            Assert.Equal(0f, me.cardsArray[0].cardBack.localScale.x);

            DealThree(new[] { 6, 11, 48 }, 2);  // binh calls; my turn with 2 s left
            // The echo of binh's call with 2 s left gives me the turn. After 1.5 s nothing has
            // been sent; by 2 s the client has folded on its own.
            Push("PLAYER_THEO", Acted(2, 0, 1, 2f));
            Assert.True(On(Gm._btnUpBo));
            Engine.Run(1.5f);
            Assert.Single(Table.Sent("PLAYER_UP_BO"));
            Engine.Run(0.5f);
            Assert.Equal(2, Table.Sent("PLAYER_UP_BO").Count);
            Assert.False(On(Gm._btnTo) || On(Gm._btnTheo) || On(Gm._btnUpBo));
        }

        [Fact]
        public void Result_OpensEveryHandWithItsNameAndPaysOut()
        {
            Open("binh", "cuong", "dung");
            Push("GAME_STATE", State(GameState.DANG_CHOI, 1, 4, 0, P("an", 1, new[] { 5, 17, 40 }), P("binh", 2, new[] { 0, 0, 0 }),
                P("cuong", 3, new[] { 0, 0, 0 }), P("dung", 4, new[] { 0, 0, 0 })));
            Player[] seats = Gm._players;

            // Each tuple is a player number, cash change, seat message and the hand to reveal.
            // These hands replace the zeros the others were shown holding.
            Push("GAME_FINISH", Obj("userAffect", Affect((1, -2000, "Thua", new[] { 5, 17, 40 }), (2, -2000, "Thua", new[] { 6, 11, 53 }), (3, 6000, "Thắng", new[] { 17, 21, 25 }), (4, -2000, "Thua", new[] { 41, 42, 46 }))));
            Engine.Run(1f);

            // 2+5+10 = 7 điểm; A-2-3 is a liêng; 5-6-7 of one suit; J-J-Q
            Assert.Equal(new[] { "7 điểm", "Liêng", "Liêng đồng chất", "Ảnh" }, seats.Select(p => p.txtScore.text));
            Assert.All(seats, p => Assert.True(p.txtScore.gameObject.activeSelf));
            Assert.Equal(53, seats[1].cardsArray[2].cardNumber);
            Assert.All(seats.SelectMany(p => p.cardsArray), c => Assert.False(Covered(c)));
            Assert.Equal("Thắng", seats[2].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Contains(string.Format("+{0:N0}", 6000), Table.Messages());
            Assert.Contains("lose", Gm.GetComponent<AudioSource>().Played);
            // 500,000 less the 2,000 lost.
            Assert.Equal(string.Format("{0:N0}", 498000), seats[0].txtCash.text);
            Assert.False(On(Gm._btnTheo) || On(Gm._btnLat3La));
            // The hand names stay up about four seconds in all, then hide.
            Engine.Run(3f);
            Assert.All(seats, p => Assert.False(p.txtScore.gameObject.activeSelf));
        }

        [Fact]
        public void Notices_CashExpLevelUpGiftAndChatBubbles()
        {
            // The table is built with Start, Seat and Play instead of Open, keeping binh's client
            // so that binh can chat and send an emote.
            Table.Start(Config.SFS_ZONE_LIENG);
            SmartFox binh = Table.Seat(1, "binh");
            Table.Play("an", Config.SFS_ZONE_LIENG, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 0, P("an", 1), P("binh", 2)));
            Player[] seats = Gm._players;

            CashChange(seats[1], "Quà tặng");
            Engine.Run(1f);
            // The gift's cash shows on binh's seat.
            Assert.Equal(string.Format("{0:N0}", 504000), seats[1].txtCash.text);

            LevelUp("+50 exp", 50, 10000, 510000);
            Assert.Equal(string.Format("{0:N0}", 510000), seats[0].txtCash.text);
            Assert.Contains("winer", Gm.GetComponent<AudioSource>().Played);
            Gift(Gm.onlineGift);

            binh.Send(new PublicMessageRequest("Tố đi", SFSObject.NewInstance()));
            Engine.Run(0.1f);
            // binh's public message appears as a bubble at binh's seat.
            Assert.Equal(seats[1].transform.position, Bubble("Tố đi").position);
            Emote(binh, "Emo_03");
            Assert.Equal(new[] { "Emo_03" }, Gm._playerChatAnim.transform.GetChild(1).GetComponent<Animator>().Triggers);
            Engine.Run(2f);
            // Two seconds later the bubble's text is gone.
            Assert.DoesNotContain("Tố đi", Table.Messages());
        }

        [Fact]
        public void Leave_WhilePlayingAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            DealThree(new[] { 5, 10, 47 }, 2);

            // Registering a leave during a round keeps me at the table; the leave happens once the
            // game finishes.
            RegisterLeave();
            Assert.Equal("Lieng Game", Engine.ActiveScene);
            FinishAndLeave("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3))));
        }

        [Fact]
        public void TableButtons_ScreenshotTopUpChatAndSettings()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 0, P("an", 1), P("binh", 2)));
            Engine.Click(Btn("btnCamera"));
            Engine.Run(0.2f);
            // The screenshot file is named Lieng_ followed by 14 digits and .png.
            Assert.Matches(@"^Lieng_\d{14}\.png$", Table.Find<CaptureScreen>().filename);
            Assert.True(Table.Find<CaptureScreen>().capturePanel.activeSelf);
            Engine.Click(Btn("btnNapTien"));
            // Top-up opens an SMS URL whose body carries my user name.
            Assert.Contains("sms:8785?body=NAP an", Application.OpenedUrls);
            Engine.Click(Btn("btnChat"));
            Assert.True(Table.Find<ChatManager>()._panelContent.activeSelf);
            Engine.Click(Btn("btnSetting"));
            Assert.True(GameObject.FindGameObjectWithTag("SettingControl").transform.GetChild(0).gameObject.activeSelf);
        }
    }
}
