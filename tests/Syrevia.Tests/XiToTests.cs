/*
 * Tests the Xì tố table scene end to end: the table is opened through the shared Table helpers,
 * game-server responses are fed in with Push, and the checks read what the scene's GameManager
 * shows and which requests it sent through Table.Sent. The static helpers build the SFSObject
 * payloads. P extends a Tiến lên player record with cards, bet and action, State wraps players
 * into a GAME_STATE object, and Playing, DealThree, Acted, Passed and No give the messages of a
 * game in progress. Engine.Run advances simulated time, so timers, card flights and timeouts are
 * checked by running set numbers of seconds between pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.Utility;
using Syrevia.XiTo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Xì tố: the "XiTo Game" table, reached from the start as a user does; the test plays the game server.
    // The players are listed as at the Tiến lên table (TlmnTests' helpers) with their cards, bet and action.
    public class XiToTests
    {
        /// <summary>
        /// Looked up on every access rather than cached, so each use sees the GameManager of the
        /// scene that is loaded at that moment.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        /// <summary>
        /// Enters the XiTo zone as "an" with the named users already seated; the returned
        /// connection is the one a test can hand back to ConnectionManager after seating others
        /// with Table.Seat.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_XI_TO, others); }

        /// <summary>
        /// With cards left null the player is one not dealt in: an empty card array and a totalBet
        /// of -1; any given array sets totalBet to 2000. For example, P("an", 1) has no cards and
        /// -1, while P("an", 1, new[] { 29, 45 }) has two cards and 2000.
        /// </summary>
        static SFSObject P(string user, int noPlayer, int[] cards = null, ActionType action = ActionType.CHUA_LAM_GI, bool isReady = true)
        {
            SFSObject p = TlmnTests.P(user, noPlayer, isReady);
            // The card array is always put, even when empty, so the scene never meets a record
            // without it.
            p.PutIntArray("cardInHand", cards ?? new int[0]);
            p.PutDouble("totalBet", cards == null ? -1 : 2000);
            p.PutInt("actionType", (int)action);
            return p;
        }

        // The table's state: stake 1,000, pot and the amount to call as given; 20 s a turn.
        static SFSObject State(GameState state, int noPlayer, double totalCash, double followCash, params SFSObject[] players)
        {
            // The player count is taken from players.Length and noPlayer is my own seat; totalCash
            // and followCash are then added to the object StateObject returns.
            return Put(StateObject((int)state, noPlayer, players.Length, 0, players), "totalCash", totalCash, "followCash", followCash);
        }

        // Playing: "an" 1 with two cards shown, the others 2.. face down; the turn and the time left as given.
        static void Playing(int curNoPlayer, double totalCash, double followCash, params string[] others)
        {
            var players = new List<SFSObject> { P("an", 1, new[] { 29, 45, 50 }) };
            // Seats are numbered from 2 in the order given, so Playing(1, 3000, 0, "binh",
            // "cuong") puts binh in 2 and cuong in 3. Their first card 0 is the one the tests
            // later see drawn as "back".
            for (int i = 0; i < others.Length; i++) players.Add(P(others[i], i + 2, new[] { 0, 37, 22 }));
            SFSObject s = State(GameState.DANG_CHOI, 1, totalCash, followCash, players.ToArray());
            // The turn and the time left are not set by State, so they are added here before the
            // push.
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", 15f);
            Push("GAME_STATE", s);
        }

        // A table of three ("an" 1, "binh" 2, "cuong" 3) that has just been dealt two cards; the open card is asked for.
        static void DealThree(int[] hand, float timeRemain = 10f)
        {
            // This state is pushed first so that the three seats are filled before GAME_START; its
            // players carry no cards, so only the deal that follows puts cards on the table.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 0, 0, P("an", 1), P("binh", 2), P("cuong", 3)));
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", 1);
            s.PutInt("totalPlayer", 3);
            s.PutDouble("totalCash", 3000);
            s.PutDouble("followCash", 0);
            s.PutSFSArray("noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3)));
            // Only my own two card numbers are sent. The selection timer runs from timeRemain out
            // of timeSeLect, so DealThree(hand, 2f) followed by Engine.Run(2f) lets the choice
            // time out.
            s.PutIntArray("cardInHand", hand);
            s.PutFloat("timeSeLect", 10f);
            s.PutFloat("timeRemain", timeRemain);
            Push("GAME_START", s);
        }

        // PLAYER_TO / PLAYER_THEO as the game server sends them.
        static SFSObject Acted(int noPlayer, ActionType action, double totalCash, double followCash, int curNoPlayer)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutDouble("totalCash", totalCash);
            s.PutDouble("followCash", followCash);
            // The cash left and the seat's bet are the same in every Acted message, which is why
            // tests compare the seat labels with 495,000 and 5,000.
            s.PutDouble("userCash", 495000);
            s.PutDouble("totalBet", 5000);
            s.PutInt("actionType", (int)action);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", 15f);
            return s;
        }

        // PLAYER_NHUONG_TO / PLAYER_UP_BO: who, the amount to call and whose turn it is now.
        static SFSObject Passed(int noPlayer, int curNoPlayer, double followCash = 0)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutDouble("followCash", followCash);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", 15f);
            return s;
        }

        /// <summary>
        /// Only the button's own active flag is read, not whether its parents are active.
        /// </summary>
        static bool On(Button b) { return b.gameObject.activeSelf; }
        /// <summary>
        /// Names of the active buttons joined in the order passed in, or an empty string when none
        /// is shown.
        /// </summary>
        static string Shown(params Button[] buttons) { return string.Join(",", buttons.Where(On).Select(b => b.name)); }
        /// <summary>
        /// The order is fixed as Nhường tố, Theo, Tố, Úp bỏ, so every expected string lists the
        /// buttons in that order.
        /// </summary>
        static string MyButtons { get { return Shown(Gm._btnNhuongTo, Gm._btnTheo, Gm._btnTo, Gm._btnUpBo); } }
        /// <summary>
        /// A seat whose action badge is hidden yields "", which lets whole rows of seats be
        /// compared at once.
        /// </summary>
        static string Label(Player p) { return p.imgAction.gameObject.activeSelf ? p.imgAction.GetComponentInChildren<Text>().text : ""; }
        /// <summary>
        /// An inactive card slot reads "-", a face-down card "back", and a face-up card its sprite
        /// name.
        /// </summary>
        static string Face(Card c) { return c.gameObject.activeSelf ? c.GetComponent<Image>().sprite.name : "-"; }
        /// <summary>
        /// Walks the panel hierarchy by child index; the two offered cards sit at k = 1 and 2, and
        /// clicking card k sends cardIndex k - 1.
        /// </summary>
        static Card SelectCard(int k) { return Gm._selectCardPanel.transform.GetChild(0).GetChild(k).GetChild(0).GetComponent<Card>(); }

        [Fact]
        public void OpenTable_LoadsTheOpenCardChoiceAndAfterAReconnectGivesMeMyTurn()
        {
            Open("binh", "cuong");
            Assert.Equal("XiTo Game", Engine.ActiveScene);
            // Exactly one enter request must go out, and it must go to room 1.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            Assert.True(WaitingShown);

            // Just dealt, I have not chosen my open card yet: the choice comes back with my two cards.
            SFSObject state = State(GameState.BAT_DAU, 1, 3000, 0, P("an", 1, new[] { 29, 45 }), P("binh", 2, new[] { 0, 0 }), P("cuong", 3, new[] { 0, 0 }));
            // playerSelected false is what makes the scene offer the open-card choice again, with
            // my two cards from the state.
            state.PutBool("playerSelected", false);
            state.PutFloat("timeSeLect", 10f);
            state.PutFloat("timeRemain", 8f);
            Push("GAME_STATE", state);
            Engine.Run(1f);
            Player[] seats = Gm._players;
            Assert.False(WaitingShown);
            Assert.Equal(string.Format("Xì tố - B1 - Truyền thống - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "Cường Lê", "" }, seats.Select(p => p.DisplayName));
            Assert.Equal(new[] { "29", "45" }, new[] { Face(SelectCard(1)), Face(SelectCard(2)) });
            Assert.InRange(Gm._selectCardPanel.GetComponentInChildren<Image>().fillAmount, 0.68f, 0.7f);  // 1.1 s of 10 gone from 8
            Assert.Equal(string.Format("{0:N0}", 3000), Gm._txtTotalCash.text);
            // Both children of the room girl are shown at this B1 table; at the B3 table in the
            // Ready test the first child is hidden.
            Assert.True(Gm._roomGirl.transform.GetChild(0).gameObject.activeSelf && Gm._roomGirl.transform.GetChild(1).gameObject.activeSelf);
            Engine.Click(SelectCard(2).GetComponent<Button>());
            // The index sent is zero-based: the second card offered goes out as 1.
            Assert.Equal(1, Table.Sent("PLAYER_SELECT_CARD").Single().Params.GetInt("cardIndex"));
            Assert.False(Gm._selectCardPanel.activeSelf);

            // The connection comes back: the table asks again; now it is my turn to bet first.
            Reconnect();
            Assert.True(WaitingShown);
            Playing(1, 3000, 0, "binh", "cuong");
            Assert.False(WaitingShown);
            // With nothing to call, Theo is hidden and Nhường tố is offered in its place.
            Assert.Equal("btnNhuongTo,btnTo,btnUpBo", MyButtons);
            Assert.Equal(new[] { "29", "45", "50", "-", "-" }, seats[0].cardsArray.Select(Face));
            Assert.Equal(0.5f, seats[0].cardsArray[0].GetComponent<Image>().color.a);  // my hole card
            Assert.Equal(new[] { "back", "37", "22", "-", "-" }, seats[1].cardsArray.Select(Face));
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsAndAPlayerKeepsTheSeatDuringTheGame()
        {
            SmartFox me = Open();
            // A table waiting for players, with me not ready: the wait text and the ready button
            // must be shown.
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 0, P("an", 1, isReady: false)));
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);

            Table.Seat(1, "binh", "cuong");
            // Seating other users goes through their own connections, so mine is put back before
            // the scene runs on.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player[] seats = Gm._players;
            Assert.Equal(new[] { "Bình Trần", "Cường Lê" }, new[] { seats[1].DisplayName, seats[2].DisplayName });
            Assert.Equal(new[] { 2, 3 }, new[] { seats[1].NoPlayer, seats[2].NoPlayer });

            // Kept in a variable because the same GAME_WAITING message is pushed again later to
            // end the game.
            SFSObject waiting = Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3)));
            Push("GAME_WAITING", waiting);
            // GAME_WAITING clears the wait text and relabels the ready button.
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            Assert.True(On(Gm._btnReady));

            // In play the seat of a player who leaves stays until the game ends; outside a game it is cleared.
            Playing(1, 3000, 0, "binh", "cuong");
            // cuong leaves during DANG_CHOI; his seat keeps the user name until the game ends.
            Leave("cuong");
            Engine.Run(0.1f);
            Assert.Equal("cuong", seats[2].UserName);
            Push("GAME_WAITING", waiting);
            // binh leaves after the game has ended, so after a second his seat is cleared and its
            // first child hidden.
            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", seats[1].UserName);
            Assert.False(seats[1].transform.GetChild(0).gameObject.activeSelf);

            // GAME_WAIT_PLAYER brings back the wait text and also clears the seat cuong kept
            // during play.
            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady.gameObject);
            Assert.Equal("", seats[2].UserName);

            // Put out of the table by the server: the table list comes back after 3 s.
            Leave("an");
            Engine.Run(2.5f);
            Assert.Equal("XiTo Game", Engine.ActiveScene);
            Table.Until(() => Engine.ActiveScene == "Syrevia Lobby");
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeat_TheTablesOwnButtons()
        {
            // Table 3 of the zone: the name must read B3 and Cây bài tẩy, unlike the B1 table that
            // Open reaches.
            Table.Start(Config.SFS_ZONE_XI_TO);
            Table.Seat(3, "binh");
            Table.Play("an", Config.SFS_ZONE_XI_TO, 3);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 0, 0, P("an", 1, isReady: false), P("binh", 2)));
            Engine.Run(1.1f);
            Assert.Equal(string.Format("Xì tố - B3 - Cây bài tẩy - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.False(Gm._roomGirl.transform.GetChild(0).gameObject.activeSelf);
            // The shared ready toggle check is run against the ready button and my own seat.
            Table.ToggleReady(Gm._btnReady.gameObject, Gm._players[0]);

            // The shared table buttons are checked with this scene's name.
            TableButtons("XiTo");
        }

        [Fact]
        public void Deal_TwoCardsFlyToEachSeat_TheChosenCardIsShownAndTheOtherIsTheHoleCard()
        {
            Open("binh", "cuong");
            DealThree(new[] { 29, 45 });
            Player[] seats = Gm._players;
            // The deck's position is found by its Stilt tag; each seat's first card lands at an
            // offset of (-1.2, -1.2) from the seat.
            Vector3 stilt = GameObject.FindGameObjectWithTag("Stilt").transform.position;
            Vector3 home = seats[1].transform.position + new Vector3(-1.2f, -1.2f);
            Vector3 flying = seats[1].cardsArray[0].transform.position;
            // Just after GAME_START the cards are still in flight from the deck; after one second
            // they must sit exactly at home.
            Assert.True(Vector3.Distance(flying, stilt) < Vector3.Distance(flying, home));  // still near the deck
            Engine.Run(1f);

            Assert.Equal(home, seats[1].cardsArray[0].transform.position);
            // Two active cards in each of the three filled seats and none in the empty fourth.
            Assert.Equal(new[] { 2, 2, 2, 0 }, seats.Select(p => p.cardsArray.Count(c => c.gameObject.activeSelf)));
            Assert.All(seats.Take(3), p => Assert.Equal(new[] { "back", "back" }, p.cardsArray.Take(2).Select(Face)));
            // Each seat's bet shows the 1,000 stake as soon as the cards are dealt.
            Assert.Equal(string.Format("{0:N0}", 1000), seats[2].TotalBet.GetComponentInChildren<Text>().text);
            Assert.True(Gm._selectCardPanel.activeSelf);
            Assert.Equal(new[] { "29", "45" }, new[] { Face(SelectCard(1)), Face(SelectCard(2)) });
            Assert.False(On(Gm._btnReady));

            // I show the first card: the second becomes my hole card; binh shows a queen.
            Engine.Click(SelectCard(1).GetComponent<Button>());
            Assert.Equal(0, Table.Sent("PLAYER_SELECT_CARD").Single().Params.GetInt("cardIndex"));
            Assert.Equal(new[] { "45", "29" }, seats[0].cardsArray.Take(2).Select(Face));
            Assert.Equal(new[] { 0.5f, 1f }, seats[0].cardsArray.Take(2).Select(c => c.GetComponent<Image>().color.a));
            SFSObject shown = SFSObject.NewInstance();
            shown.PutInt("noPlayer", 2);
            shown.PutInt("cardNumber", 47);
            // Another player's choice turns only their second slot face up; the first stays
            // "back".
            Push("PLAYER_SELECT_CARD", shown);
            Assert.Equal(new[] { "back", "47" }, seats[1].cardsArray.Take(2).Select(Face));

            // Next game I let the time run out: the second card is shown for me.
            DealThree(new[] { 30, 46 }, 2f);
            Engine.Run(2f);
            Assert.Equal(1, Table.Sent("PLAYER_SELECT_CARD").Last().Params.GetInt("cardIndex"));
            Assert.False(Gm._selectCardPanel.activeSelf);
            Assert.Equal(new[] { "30", "46" }, seats[0].cardsArray.Take(2).Select(Face));
        }

        [Fact]
        public void NextCard_IsDealtToEachSeatInTurn_AndMyTimerFoldsForMeWhenItRunsOut()
        {
            Open("binh", "cuong");
            DealThree(new[] { 29, 45 });
            Engine.Click(SelectCard(2).GetComponent<Button>());
            Player[] seats = Gm._players;
            // The count is read first, so the check below proves exactly one vibration when the
            // turn becomes mine.
            int vibrations = Handheld.Vibrations;

            SFSObject add = SFSObject.NewInstance();
            add.PutInt("cardIndex", 2);
            SFSObject[] dealt = { No(1, 50), No(2, 33), No(3, 21) };
            add.PutSFSArray("playerInGame", Arr(dealt));
            add.PutInt("curNoPlayer", 1);
            add.PutFloat("timeRemain", 3f);
            Push("GAME_ADD_CARD", add);
            // My new card shows at once; the others appear only after their 0.6 s flight.
            Assert.Equal(new[] { "50", "-", "-" }, seats.Take(3).Select(p => Face(p.cardsArray[2])));
            Engine.Run(0.6f);
            Assert.Equal(new[] { "50", "33", "21" }, seats.Take(3).Select(p => Face(p.cardsArray[2])));
            Assert.Equal("btnNhuongTo,btnTo,btnUpBo", MyButtons);
            Assert.Equal(vibrations + 1, Handheld.Vibrations);
            Assert.InRange(seats[0].progressTimer.fillAmount, 0.14f, 0.15f);  // 3 s of 20, a moment gone

            Engine.Click(Gm._btnTo);
            // Tố opens the bet panel; the fold timer keeps running while it is open.
            Assert.True(Gm.betPanel.panelContent.activeSelf);
            // With 3 s given, nothing is sent after 3.1 s in all, but exactly one fold has gone
            // out by 3.6 s; the buttons then hide and the panel closes half a second later.
            Engine.Run(2.5f);
            Assert.Empty(Table.Sent("PLAYER_UP_BO"));
            Engine.Run(0.5f);
            Assert.Single(Table.Sent("PLAYER_UP_BO"));
            Assert.Equal("", MyButtons);
            Engine.Run(0.5f);
            Assert.False(Gm.betPanel.panelContent.activeSelf);

            // In the next game my open card is chosen by the timer, and the turn given in
            // GAME_ADD_CARD is binh's, so no second fold is sent for me.
            DealThree(new[] { 30, 46 }, 1f);  // next game the timer shows my card, then binh bets first
            Engine.Run(1.5f);
            add.PutInt("curNoPlayer", 2);
            Push("GAME_ADD_CARD", add);
            Assert.Single(Table.Sent("PLAYER_UP_BO"));
        }

        /// <summary>
        /// One seat's entry in the playerInGame list of GAME_ADD_CARD: the seat and the card it is
        /// dealt.
        /// </summary>
        static SFSObject No(int noPlayer, int cardNumber)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutInt("cardNumber", cardNumber);
            return s;
        }

        [Fact]
        public void Raise_OffersPotShares_SendsTheKindOfRaiseAndAllowsOneRaiseARound()
        {
            Open("binh", "cuong");
            Playing(1, 3000, 1000, "binh", "cuong");  // pot of 4 stakes with the call: a quarter and a half are offered
            Engine.Click(Gm._btnTo);
            // The slider's values for a pot of 3,000 with 1,000 to call; submitting at the default
            // position sends the first entry as TO_14.
            Assert.Equal(new List<double> { 2000, 3000, 5000, 9000 }, Gm.betPanel._baseValue);
            Engine.Click(Gm.betPanel.btnSubmit);
            Assert.Equal((int)ActionType.TO_14, Table.Sent("PLAYER_TO").Single().Params.GetInt("actionType"));
            // All my buttons hide as soon as the request is sent, before the server answers.
            Assert.Equal("", MyButtons);

            Playing(1, 3000, 0, "binh", "cuong");  // nothing to call: the stake first; 3 stakes share neither way
            Engine.Click(Gm._btnTo);
            Assert.Equal(new List<double> { 1000, 3000, 6000 }, Gm.betPanel._baseValue);
            // Slider position 2 selects 6,000, the third value, which is sent as TO_X2.
            Gm.betPanel.sldCash.value = 2;
            Engine.Click(Gm.betPanel.btnSubmit);
            Assert.Equal((int)ActionType.TO_X2, Table.Sent("PLAYER_TO").Last().Params.GetInt("actionType"));

            // The server's answer to my raise: the pot is now 9,000 and 6,000 to call, and the
            // turn passes to seat 2.
            Push("PLAYER_TO", Acted(1, ActionType.TO_X2, 9000, 6000, 2));
            Engine.Run(1f);
            Player[] seats = Gm._players;
            Assert.Equal("Tố gấp đôi", Label(seats[0]));
            Assert.Equal(string.Format("{0:N0}", 495000), seats[0].txtCash.text);
            Assert.Equal(string.Format("{0:N0}", 5000), seats[0].TotalBet.GetComponentInChildren<Text>().text);
            Assert.Equal(string.Format("{0:N0}", 9000), Gm._txtTotalCash.text);
            Assert.Equal(string.Format("{0:N0}", 6000), Gm._txtFollowCash.text);
            Push("PLAYER_TO", Acted(2, ActionType.TO_ALL, 21000, 6000, 1));
            Assert.Equal("Tố tất", Label(seats[1]));
            Assert.Equal("btnTheo,btnUpBo", MyButtons);  // I have raised this round
        }

        [Fact]
        public void CallCheckAndFold_SendTheirRequestsAndTheTurnComesBackWithTheRightButtons()
        {
            Open("binh", "cuong");
            Playing(1, 3000, 0, "binh", "cuong");
            Player[] seats = Gm._players;

            // Nhường tố is sent at once and the buttons hide; the badge appears only when the
            // server echoes the action.
            Engine.Click(Gm._btnNhuongTo);
            Assert.Single(Table.Sent("PLAYER_NHUONG_TO"));
            Assert.Equal("", MyButtons);
            Push("PLAYER_NHUONG_TO", Passed(1, 2));
            Assert.Equal("Nhường tố", Label(seats[0]));
            // binh raises to 1,000 to call and cuong calls; with the turn back to me, Theo and Úp
            // bỏ are shown without Tố.
            Push("PLAYER_TO", Acted(2, ActionType.TO, 4000, 1000, 3));
            Push("PLAYER_THEO", Acted(3, ActionType.THEO, 5000, 1000, 1));
            Assert.Equal("Theo", Label(seats[2]));
            Assert.Equal("btnTheo,btnUpBo", MyButtons);

            Engine.Click(Gm._btnTheo);
            Assert.Single(Table.Sent("PLAYER_THEO"));
            Assert.Equal("", MyButtons);

            // cuong folds: his open cards turn over; the turn is mine with nothing to call.
            Push("PLAYER_UP_BO", Passed(3, 1));
            Assert.Equal("Úp bỏ", Label(seats[2]));
            Assert.Equal(new[] { "back", "back", "back", "-", "-" }, seats[2].cardsArray.Select(Face));
            Assert.Equal("btnNhuongTo,btnTo,btnUpBo", MyButtons);
            Engine.Click(Gm._btnUpBo);
            Assert.Single(Table.Sent("PLAYER_UP_BO"));
            Assert.Equal("", MyButtons);
        }

        [Fact]
        public void Result_OpensTheHandsWithTheirNamesAndPaysOut()
        {
            Open("binh", "cuong", "dung");
            Playing(2, 8000, 0, "binh", "cuong", "dung");
            Player[] seats = Gm._players;

            // For each seat userAffect gives the cash change, the win or loss text and the five
            // cards that are revealed.
            Push("GAME_FINISH", Obj("userAffect", Affect((1, -2000, "Thua", new[] { 29, 30, 33, 34, 53 }), (2, -2000, "Thua", new[] { 25, 30, 35, 40, 41 }),
                (3, 6000, "Thắng", new[] { 29, 33, 37, 41, 45 }), (4, -2000, "Thua", new[] { 49, 50, 51, 53, 54 }))));
            Engine.Run(1f);

            // 8-8-9-9-A; 7 to J of mixed suits; 8 to Q of one suit; K-K-K-A-A
            Assert.Equal(new[] { "Thú", "Sảnh", "Thùng phá sảnh", "Cù lũ" }, seats.Select(Label));
            Assert.Equal(new[] { "25", "30", "35", "40", "41" }, seats[1].cardsArray.Select(Face));
            // My hole card, at half opacity during play, is drawn at full opacity once the hands
            // are opened.
            Assert.Equal(1f, seats[0].cardsArray[0].GetComponent<Image>().color.a);
            Assert.Equal("Thắng", seats[2].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Equal("Thua", seats[0].imgSelfMessage.GetComponentInChildren<Text>().text);
            // The winner's gain is announced with a plus sign, and the lose sound plays because my
            // own seat lost.
            Assert.Contains(string.Format("+{0:N0}", 6000), Table.Messages());
            Assert.Contains("lose", Gm.GetComponent<AudioSource>().Played);
            Assert.Equal(string.Format("{0:N0}", 498000), seats[0].txtCash.text);
            Assert.Equal("", MyButtons);
        }

        [Fact]
        public void Notices_CashExpGiftAndChatBubbles()
        {
            Table.Start(Config.SFS_ZONE_XI_TO);
            SmartFox binh = Table.Seat(1, "binh");
            Table.Play("an", Config.SFS_ZONE_XI_TO, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 0, 0, P("an", 1), P("binh", 2)));
            Player[] seats = Gm._players;

            // binh receives a gift, and after a second his seat's cash shows 504,000.
            CashChange(seats[1], "Quà tặng");
            Engine.Run(1f);
            Assert.Equal(string.Format("{0:N0}", 504000), seats[1].txtCash.text);
            Table.ExpAndGift(Gm.onlineGift);

            // A public message from binh is drawn as a bubble at his seat, and my own message at
            // mine.
            binh.Send(new PublicMessageRequest("Tố đi", SFSObject.NewInstance()));
            Engine.Run(0.1f);
            Assert.Equal(seats[1].transform.position, Bubble("Tố đi").position);
            Assert.Equal(seats[0].transform.position, Say("Theo đi").position);
            // An emote from binh triggers that animation on the chat animator, and only that one.
            Emote(binh, "Emo_03");
            Assert.Equal(new[] { "Emo_03" }, Gm._playerChatAnim.transform.GetChild(1).GetComponent<Animator>().Triggers);
        }

        [Fact]
        public void Leave_WhilePlayingAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            Playing(2, 3000, 0, "binh", "cuong");
            Table.RegisterLeave();
            Assert.Equal("XiTo Game", Engine.ActiveScene);

            FinishAndLeave("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3))));
        }
    }
}
