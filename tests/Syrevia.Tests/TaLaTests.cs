/*
 * Drives the Phỏm table end to end as a user would, with the test standing in for the game server.
 * Most tests log "an" in through the screens with Table.Open. They then push server commands and
 * check the scene's GameManager (card positions, buttons, sounds and texts) and the requests the
 * client sent back. The private builders shape the server's payloads: P makes one seat with its
 * throw, eat and laid-down rows, Playing makes a table of three mid-game, DealThree makes a fresh
 * deal, and Move makes a turn answer. Table.Push already runs 0.1 s of frames, so the extra
 * Engine.Run calls let card animations settle before positions are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.TaLa;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Tá lả (Phỏm): the "TaLa Game" table, reached from the start as a user does; the test plays the game server.
    // Cards 1..52: rank ceil(n/4) (1 = A .. 13 = K), suit n % 4 (1 cơ, 2 rô, 3 tép, 0 bích).
    public class TaLaTests
    {
        /// <summary>
        /// Looks the GameManager up again on every access, so after a scene load or reconnect it
        /// returns the live instance, not a stale one.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        /// <summary>
        /// Table 1 in the Tá lả zone: the named others are seated first, then "an" joins through
        /// the login, home and lobby screens.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_TA_LA, others); }

        /// <summary>
        /// A null thrown or eaten array becomes an empty one, so the cardThrow and cardEat keys are
        /// always present; with no flips given, cardFlip is an empty array.
        /// </summary>
        static SFSObject P(string user, int noPlayer, int[] thrown = null, int[] eaten = null, params int[][] flips)
        {
            SFSObject p = Table.PlayerObject(user, noPlayer);
            p.PutIntArray("cardThrow", thrown ?? new int[0]);
            p.PutIntArray("cardEat", eaten ?? new int[0]);
            p.PutSFSArray("cardFlip", Flips(flips));
            return p;
        }

        /// <summary>
        /// Each inner array is one laid-down phỏm, wrapped as an object under the key cardFlipPhom;
        /// the cast to ISFSObject matches Arr's parameter type.
        /// </summary>
        static SFSArray Flips(params int[][] phoms)
        {
            return Arr(phoms.Select(f => { SFSObject o = SFSObject.NewInstance(); o.PutIntArray("cardFlipPhom", f); return (ISFSObject)o; }).ToArray());
        }

        static SFSObject State(GameState state, int noPlayer, int totalPlayer, int totalWaiter, params SFSObject[] players)
        {
            return Table.StateObject((int)state, noPlayer, totalPlayer, totalWaiter, players);
        }

        // A game under way at a table of three ("an" 1, "binh" 2, "cuong" 3), loaded as after a reconnect.
        static SFSObject Playing(PlayerState ps, int curNoPlayer, int[] hand, SFSObject an, SFSObject binh, SFSObject cuong, float timeRemain = 30f)
        {
            // noPlayer 1 makes "an" the local seat, with three players at the table and no one
            // waiting.
            SFSObject s = State(GameState.DANG_CHOI, 1, 3, 0, an, binh, cuong);
            s.PutFloat("timeRemain", timeRemain);
            s.PutInt("playerState", (int)ps);
            s.PutInt("curNoPlayer", curNoPlayer);
            // Fixed at 12; the first test reads this value back as the pile counter text.
            s.PutInt("cardsRemain", 12);
            s.PutIntArray("cardInHand", hand);
            return s;
        }

        // GAME_START for "an" 1, "binh" 2, "cuong" 3.
        static void DealThree(int[] hand, int curNoPlayer, float timeRemain = 30f)
        {
            // A CHO_CHOI state fills the three seats first, so GAME_START finds its players
            // already seated.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 0, P("an", 1), P("binh", 2), P("cuong", 3)));
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", 1);
            s.PutInt("totalPlayer", 3);
            // The deal tests read this count back as "23" on the pile counter.
            s.PutInt("cardsRemain", 23);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutSFSArray("noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3)));
            s.PutIntArray("cardInHand", hand);
            s.PutFloat("timeRemain", timeRemain);
            Push("GAME_START", s);
            // One second of frames lets the dealing animation place the hand before callers assert
            // positions.
            Engine.Run(1f);
        }

        /// <summary>
        /// One builder serves throws, eats, draws and lay-downs. noPlayer is who acted,
        /// cardInAction is the card, curNoPlayer is whose turn follows and playerState is what that
        /// player may do next; callers pass 0 where the command needs no card.
        /// </summary>
        static SFSObject Move(int noPlayer, int card, int curNoPlayer, PlayerState next, float timeRemain = 30f)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutInt("cardInAction", card);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutInt("playerState", (int)next);
            s.PutFloat("timeRemain", timeRemain);
            return s;
        }

        /// <summary>
        /// Card numbers start at 1 while _cards is zero-based: card 1 is _cards[0] and card 52 is
        /// _cards[51].
        /// </summary>
        static GameObject CardObj(int n) { return Gm._cards[n - 1]; }
        static Card CardOf(int n) { return CardObj(n).GetComponent<Card>(); }
        static Vector3 Pos(int n) { return CardObj(n).transform.position; }
        // A click on a card as a user does it: press, hold a few frames, release (MouseClickCard hands it on).
        static void ClickCard(int n) { Engine.Drag(Pos(n), Pos(n), 0.1f); Engine.Run(1f); }
        /// <summary>
        /// Returns the params of the newest request with that command; LINQ's Last throws if none
        /// was sent, which fails the test.
        /// </summary>
        static ISFSObject Last(string cmd) { return Table.Sent(cmd).Last().Params; }

        // The own hand lies at y -3 from x -5, 10 units wide at most 1.4 apart, scale 0.6; a selected card 0.5 higher.
        static void AssertHand(IList<int> order, params int[] raised)
        {
            // Checks the model order first, so a layout that only looks right still fails if
            // CardInHand disagrees.
            Assert.Equal(order, Gm._players[0].CardInHand);
            // Ten cards give 10/9 ≈ 1.11 apart and five give min(2.5, 1.4) = 1.4. For a single
            // card the float division by zero gives infinity, Min picks 1.4, and only x = -5 is
            // checked.
            float interval = Math.Min(10f / (order.Count - 1), 1.4f);
            for (int i = 0; i < order.Count; i++)
            {
                Assert.True(CardObj(order[i]).activeSelf);
                // For example, with five cards the fifth lies at x = -5 + 4 × 1.4 = 0.6.
                Assert.Equal(new Vector3(-5f + i * interval, raised.Contains(order[i]) ? -2.5f : -3f), Pos(order[i]));
                // Compares to three decimal places because the scale is a float.
                Assert.Equal(0.6f, CardObj(order[i]).transform.localScale.x, 3);
            }
        }

        [Fact]
        public void OpenTable_LoadsTheGameUnderWayAndReloadsItAfterAReconnect()
        {
            // binh and cuong sit at table 1 before "an" enters, so the table is full when the
            // state arrives.
            Open("binh", "cuong");
            Assert.Equal("TaLa Game", Engine.ActiveScene);
            // Exactly one enter request, for room 1, shows the lobby click reached the table once.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            // All 52 card objects exist under the deck from the start and stay hidden until a
            // state or deal shows them.
            Assert.Equal(52, Gm._deck.transform.childCount);
            Assert.All(Gm._cards, c => Assert.False(c.activeSelf));

            // My turn to draw or eat: cuong (before me) threw 5♥ 4♠ 6♥; binh ate 4♥ and laid 2♥ 2♦ 2♣; I hold 7♥ 8♥.
            int[] hand = { 25, 29, 40, 44, 52 };
            // cuong's throws are listed oldest first, so 21 (rank 6, suit 1) is his last throw and
            // the one that can be eaten.
            SFSObject state = Playing(PlayerState.THEM_BAI, 1, hand, P("an", 1, new[] { 9 }), P("binh", 2, new[] { 10 }, new[] { 13 }, new[] { 5, 6, 7 }), P("cuong", 3, new[] { 17, 16, 21 }));
            Push("GAME_STATE", state);
            Engine.Run(1f);

            Player[] seats = Gm._players;
            // The stake 1000 comes from Table.StateObject's gameCash.
            Assert.Equal(string.Format("Phỏm - B1 - cược {0:N0}", 1000), Gm._txtTableName.text);
            // Only three players are listed, so the fourth seat keeps an empty name.
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "Cường Lê", "" }, seats.Select(p => p.DisplayName));
            Assert.Equal("12", Gm._txtCardRemain.text);
            Assert.True(Gm._stilt.activeSelf && Gm._btnXepBai.activeSelf);
            AssertHand(hand);
            // The playerState THEM_BAI is what brings up the draw button here; the eat button also
            // needs the last throw to fit the hand.
            Assert.True(Gm._btnAnBai.activeSelf && Gm._btnBocBai.activeSelf);  // 6♥ makes a phỏm with my 7♥ 8♥
            Assert.False(Gm._btnDanhBai.activeSelf);
            // From x -4.6 to -3 over two steps, the throws lie 0.8 apart, so 16 sits at -3.8.
            Assert.Equal(new Vector3(-3f, 2.4f), Pos(21));  // cuong's row at the top, the last throw on the right
            Assert.Equal(new Vector3(-4.6f, 2.4f), Pos(17));
            Assert.Equal(new Vector3(3.5f, 1.1f), Pos(5));  // binh's laid-down phỏm
            // The eaten card lies on binh's first eat background, not in his throw row.
            Assert.Equal(seats[1].EatCardBackground[0].transform.position, Pos(13));

            // Also covers the SMS top-up, which uses smsNumber and smsContent from the state.
            TableButtons("TaLa");

            // Table.Reconnect asserts that the client asked for GAME_STATE exactly once. Pushing
            // the same state again must rebuild the same layout, with no doubled or lost cards.
            Reconnect();
            Push("GAME_STATE", state);
            Engine.Run(1f);
            AssertHand(hand);
            Assert.Equal(new Vector3(3.5f, 1.1f), Pos(5));
        }

        [Fact]
        public void OthersJoinAndLeave_AndTheWaitingPhases()
        {
            SmartFox me = Open();
            // Only "an" is listed, so the table waits for more players and hides the ready button.
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 1, P("an", 1)));
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);

            Table.Seat(1, "binh");
            // Keeps the app's connection on an's client, the one Open returned.
            Scripts.Network.ConnectionManager.Connection = me;
            // 1.1 s of frames lets the new seat fill and show its avatar.
            Engine.Run(1.1f);
            Player binh = Gm._players[1];
            Assert.Equal("Bình Trần", binh.DisplayName);
            Assert.Equal(2, binh.NoPlayer);
            Assert.True(binh.transform.GetChild(0).gameObject.activeSelf);

            // The seat numbers change here: binh becomes 1 and "an" becomes 2. binh keeps his
            // place on screen while his NoPlayer follows the server.
            Push("GAME_WAITING", Obj("noPlayer", 2, "noPlayerList", Arr(P("binh", 1), P("an", 2))));
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.True(Gm._btnReady.activeSelf);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            Assert.Equal(1, binh.NoPlayer);

            // After the leave the seat is reset: empty user name, NoPlayer -1 and its first child
            // hidden.
            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", binh.UserName);
            Assert.Equal(-1, binh.NoPlayer);
            Assert.False(binh.transform.GetChild(0).gameObject.activeSelf);

            // An empty GAME_WAIT_PLAYER returns the table to the waiting text without a ready
            // button.
            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);
        }

        [Fact]
        public void Ready_SendsPlayerReadyShowsTheAnswerAndClearsTheLastGamesBoard()
        {
            Open("binh", "cuong");
            // The echo sends back the sender's name and the isReady it received; Table.Reply adds
            // the status flag.
            Table.Reply("PLAYER_READY", call => Obj("userName", call.Sender.Name, "isReady", call.Params.GetBool("isReady")));
            DealThree(new[] { 1, 6, 11, 16, 21, 26, 31, 36, 41, 46 }, 1);
            // An empty userAffect ends the game with no payout; the old hand and pile stay on the
            // board until ready is pressed.
            Push("GAME_FINISH", Obj("userAffect", new SFSArray()));
            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3))));
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            Assert.True(CardObj(1).activeSelf && Gm._stilt.activeSelf);

            // The button hides as soon as the request leaves and comes back only with the server's
            // echo, relabelled for cancelling.
            Assert.True(Engine.Click(Btn(Gm._btnReady)));
            Assert.True(Table.Sent("PLAYER_READY")[0].Params.GetBool("isReady"));
            Assert.False(Gm._btnReady.activeSelf);
            Engine.Run(0.1f);
            Assert.Equal("HỦY SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            Assert.True(Gm._players[0].IsReady);
            // Pressing ready clears the last game's cards, pile and counter.
            Assert.All(Gm._cards, c => Assert.False(c.activeSelf));
            Assert.False(Gm._stilt.activeSelf || Gm._txtCardRemain.gameObject.activeSelf);

            Engine.Click(Btn(Gm._btnReady));
            Engine.Run(0.1f);
            // The second press sends isReady false, and the echo turns the label back.
            Assert.False(Table.Sent("PLAYER_READY")[1].Params.GetBool("isReady"));
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            // Another player's ready echo changes only that seat; the own flag stays false.
            Push("PLAYER_READY", Obj("userName", "binh", "isReady", true));
            Assert.True(Gm._players[1].IsReady);
            Assert.False(Gm._players[0].IsReady);
        }

        [Fact]
        public void Deal_LaysOutMyTenCardsAndOpensMyTurn()
        {
            Open("binh", "cuong");
            // The cards are dealt out of order on purpose; AssertHand(hand) then proves the hand
            // is laid out as dealt, not sorted.
            int[] hand = { 46, 1, 36, 6, 21, 11, 26, 41, 16, 31 };
            DealThree(hand, 1);

            AssertHand(hand);
            // 52 − 10 = 42 card objects stay hidden, since other players' hands are never shown.
            Assert.Equal(42, Gm._cards.Count(c => !c.activeSelf));
            Assert.True(CardOf(46)._inUser);
            // 46 is rank ceil(46/4) = 12 with suit 46 % 4 = 2, so the face, small suit and picture
            // sprites must match that.
            Assert.Equal(new[] { "qdo", "robe", "quanqdo" }, new[] { CardOf(46).So.sprite.name, CardOf(46).HoaNhoDuoi.sprite.name, CardOf(46).Anh.sprite.name });  // Q♦
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "Cường Lê" }, Gm._players.Take(3).Select(p => p.DisplayName));
            Assert.Equal("23", Gm._txtCardRemain.text);
            Assert.True(Gm._stilt.activeSelf && Gm._txtCardRemain.gameObject.activeSelf);
            Assert.False(Gm._btnReady.activeSelf);
            Assert.True(Gm._btnDanhBai.activeSelf && Gm._btnXepBai.activeSelf);
            Assert.False(Gm._btnBocBai.activeSelf || Gm._btnAnBai.activeSelf || Gm._btnHaBai.activeSelf || Gm._btnGuiBai.activeSelf);
            Assert.Contains("chia_bai", Gm.GetComponent<AudioSource>().Played);

            // With 1 2 3, 16 20 24 and 49 50 51 as three phỏm and 30 left over, the ready button
            // must still stay hidden after a second deal.
            DealThree(new[] { 1, 2, 3, 16, 20, 24, 49, 50, 51, 30 }, 1);  // a deal that is already ù
            Assert.False(Gm._btnReady.activeSelf);
        }

        [Fact]
        public void SortHand_StepsThroughThePhomArrangementsBestFirstThenByNumber()
        {
            Open("binh", "cuong");
            // 4♠ 5♠ 6♠ and three kings are phỏm; J♥ K♥ is a cạ once the kings are broken up.
            DealThree(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 }, 1);

            // Each press moves to the next arrangement in a cycle; one second of frames lets the
            // cards slide into place.
            Engine.Click(Btn(Gm._btnXepBai));
            Engine.Run(1f);
            // First press: the king phỏm, then the spade run, then the rest in ascending number:
            // 1, 7, 30, 41.
            AssertHand(new[] { 49, 50, 51, 16, 20, 24, 1, 7, 30, 41 });
            Assert.Contains("xep_bai", Gm.GetComponent<AudioSource>().Played);
            Engine.Click(Btn(Gm._btnXepBai));
            Engine.Run(1f);
            AssertHand(new[] { 16, 20, 24, 41, 49, 50, 51, 1, 7, 30 });
            Engine.Click(Btn(Gm._btnXepBai));
            Engine.Run(1f);
            AssertHand(new[] { 16, 20, 24, 49, 50, 41, 51, 1, 7, 30 });  // the next cạ of the group first
            // Three more presses, six in all, bring the cycle round to plain ascending order; only
            // the final layout is checked.
            for (int i = 0; i < 3; i++) Engine.Click(Btn(Gm._btnXepBai));
            Engine.Run(1f);
            AssertHand(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 });
        }

        [Fact]
        public void MouseOnCards_SelectsOneForThrowingAndDragsACardToAnotherPlace()
        {
            Open("binh", "cuong");
            int[] hand = { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 };
            // curNoPlayer 2 means it is binh's turn, so selecting works but throwing is not
            // offered.
            DealThree(hand, 2);

            ClickCard(7);
            AssertHand(hand, 7);
            Assert.False(Gm._btnDanhBai.activeSelf);  // not my turn: selecting shows no throw button
            // Selecting another card drops the earlier selection, so only one card is raised at a
            // time; clicking it again lowers it.
            ClickCard(30);
            AssertHand(hand, 30);
            ClickCard(30);
            AssertHand(hand);

            Engine.Click(Btn("btnChat"));  // the chat panel is open: cards do not react
            ClickCard(1);
            AssertHand(hand);
            // Moves the mouse away so closing the chat panel's content does not land on a card.
            Engine.MoveMouse(new Vector2(500, 500));
            Engine.Click(Table.Find<ChatManager>()._panelContent.GetComponent<Button>());
            Engine.Run(0.5f);

            // Dropping card 1 on the last card's place moves it to the end, and the others shift
            // left one slot.
            Engine.Drag(Pos(1), Pos(51));  // over the other cards to the end of the hand
            Engine.Run(1f);
            AssertHand(new[] { 7, 16, 20, 24, 30, 41, 49, 50, 51, 1 });
            // Dropping 50 on 16's place puts 50 in 16's index and pushes 16 and the rest right.
            Engine.Drag(Pos(50), Pos(16));
            Engine.Run(1f);
            AssertHand(new[] { 7, 50, 16, 20, 24, 30, 41, 49, 51, 1 });
            // A move of 0.3 by 0.2 stays under the drag threshold, so 30 is selected instead of
            // moved.
            Engine.Drag(Pos(30), Pos(30) + new Vector3(0.3f, 0.2f));  // a short move is a click
            Engine.Run(1f);
            AssertHand(new[] { 7, 50, 16, 20, 24, 30, 41, 49, 51, 1 }, 30);
        }

        [Fact]
        public void Throw_RefusesNoSelectionSendsTheSelectedCardAndPassesTheTurn()
        {
            Open("binh", "cuong");
            int[] hand = { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 };
            DealThree(hand, 1);
            // It is my turn with nothing selected, so the throw button opens a modal instead of
            // sending.
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Chưa chọn lá bài để đánh", Modal.message.text);
            Engine.Click(Modal.yesButton);

            ClickCard(41);
            // Engine.Click returns true when the button took the click; the request carries the
            // raised card 41.
            Assert.True(Engine.Click(Btn(Gm._btnDanhBai)));
            Assert.Equal(41, Last("PLAYER_THROW_CARD").GetInt("cardInAction"));
            // The button hides at once, before the server's echo arrives.
            Assert.False(Gm._btnDanhBai.activeSelf);
            Push("PLAYER_THROW_CARD", Move(1, 41, 2, PlayerState.THEM_BAI));
            Engine.Run(1f);
            Assert.Equal(new Vector3(2.5f, -1.4f), Pos(41));  // my throw row
            // Thrown cards shrink to 0.4, against 0.6 in the hand.
            Assert.Equal(0.4f, CardObj(41).transform.localScale.x, 3);
            Assert.False(CardOf(41)._inUser);
            // Nine cards remain, now 10/8 = 1.25 apart.
            AssertHand(hand.Where(n => n != 41).ToList());
            Assert.Contains("ha_bai", Gm.GetComponent<AudioSource>().Played);

            // It is now cuong's turn, so my draw button stays hidden.
            Push("PLAYER_THROW_CARD", Move(2, 45, 3, PlayerState.THEM_BAI));
            Assert.False(Gm._btnBocBai.activeSelf);
            // 2 is rank 1 with suit 2, which matches no run or set in my hand, so only drawing is
            // offered.
            Push("PLAYER_THROW_CARD", Move(3, 2, 1, PlayerState.THEM_BAI));  // A♦ makes no phỏm with my cards
            Engine.Run(1f);
            Assert.True(CardObj(2).activeSelf);
            Assert.Equal(new Vector3(-3f, 2.4f), Pos(2));
            Assert.True(Gm._btnBocBai.activeSelf);
            Assert.False(Gm._btnAnBai.activeSelf || Gm._btnDanhBai.activeSelf);
        }

        [Fact]
        public void Eat_TakesThePreviousThrowPaysAndKeepsItsPhomFromBeingThrown()
        {
            Open("binh", "cuong");
            DealThree(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 }, 1);
            ClickCard(41);
            Engine.Click(Btn(Gm._btnDanhBai));
            Push("PLAYER_THROW_CARD", Move(1, 41, 2, PlayerState.THEM_BAI));
            Push("PLAYER_THROW_CARD", Move(2, 45, 3, PlayerState.THEM_BAI));
            // 28 is rank 7 with suit 0; together with 20 and 24 it completes a run.
            Push("PLAYER_THROW_CARD", Move(3, 28, 1, PlayerState.THEM_BAI));  // 7♠ after my 5♠ 6♠
            Assert.True(Gm._btnAnBai.activeSelf && Gm._btnBocBai.activeSelf);

            Assert.True(Engine.Click(Btn(Gm._btnAnBai)));
            Assert.Equal(28, Last("PLAYER_EAT_CARD").GetInt("cardInAction"));
            Assert.False(Gm._btnAnBai.activeSelf || Gm._btnBocBai.activeSelf);
            // The server keeps the turn with "an" and moves to DANH_BAI, so the throw button must
            // come back.
            SFSObject eat = Move(1, 28, 1, PlayerState.DANH_BAI);
            // "an" gains 1000 and cuong pays 1000; Table.Affect sets the new cash to 500000 + 1000
            // = 501000.
            eat.PutSFSArray("userAffect", Affect((1, 1000, "Ăn cây", null), (3, -1000, "", null)));
            Push("PLAYER_EAT_CARD", eat);
            Engine.Run(1f);
            Assert.Contains("an_bai", Gm.GetComponent<AudioSource>().Played);
            // The eaten card goes to the end of the hand, and 41 stays out because it was thrown
            // earlier.
            AssertHand(new[] { 1, 7, 16, 20, 24, 30, 49, 50, 51, 28 });
            Assert.True(CardOf(28).Border.gameObject.activeSelf);
            Assert.Equal(501000, Gm._players[0].UserCash);
            Assert.Contains(string.Format("+{0:N0}", 1000), Table.Messages());
            // an's throw 41 now shows under seat 1 and binh's 45 under seat 2, so each throw row
            // shifts one seat on after the eat.
            Assert.Equal(new[] { 41 }, Gm._players[1].CardThrow);  // the rows move on: cuong lost his throw
            Assert.Equal(new[] { 45 }, Gm._players[2].CardThrow);
            Assert.True(Gm._btnDanhBai.activeSelf);

            // 20 is part of the phỏm formed with the eaten 28, so throwing it is refused with a
            // modal.
            ClickCard(20);
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Không thể đánh lá bài này do là phỏm với lá bài đã ăn", Modal.message.text);
            Engine.Click(Modal.yesButton);
            // 1 is outside that phỏm, so it is sent.
            ClickCard(1);
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal(1, Last("PLAYER_THROW_CARD").GetInt("cardInAction"));
        }

        [Fact]
        public void Draw_AddsMyCardFliesTheOthersAndCountsThePile()
        {
            Open("binh", "cuong");
            DealThree(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 }, 2);
            Push("PLAYER_THROW_CARD", Move(2, 45, 3, PlayerState.THEM_BAI));
            // A draw by cuong carries card 0, so no card identity reaches "an".
            SFSObject drawn = Move(0, 0, 3, PlayerState.DANH_BAI);
            drawn.PutInt("cardsRemain", 22);
            Push("PLAYER_ADD_CARD", drawn);
            Transform desk = GameObject.FindGameObjectWithTag("Desk").transform;
            // The second child of the desk is the back card in flight, with no children of its
            // own; after a second of frames it is gone.
            Assert.Equal(2, desk.childCount);  // a back flies from the pile to cuong
            Assert.Equal(0, desk.GetChild(1).childCount);
            Assert.Equal("22", Gm._txtCardRemain.text);
            Engine.Run(1f);
            Assert.Equal(1, desk.childCount);

            Push("PLAYER_THROW_CARD", Move(3, 2, 1, PlayerState.THEM_BAI));
            Assert.True(Engine.Click(Btn(Gm._btnBocBai)));
            // One press sends exactly one draw request, and the button hides until the answer.
            Assert.Single(Table.Sent("PLAYER_ADD_CARD"));
            Assert.False(Gm._btnBocBai.activeSelf);
            // 33 is rank 9 with suit 1; it is appended to the hand, making 11 cards spaced 10/10 =
            // 1.0 apart.
            SFSObject mine = Move(0, 33, 1, PlayerState.DANH_BAI);
            mine.PutInt("cardsRemain", 21);
            Push("PLAYER_ADD_CARD", mine);
            Engine.Run(1f);
            AssertHand(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51, 33 });
            Assert.True(Gm._btnDanhBai.activeSelf);
            Assert.Equal("21", Gm._txtCardRemain.text);
            Assert.Contains("boc_bai", Gm.GetComponent<AudioSource>().Played);

            // When cardsRemain reaches 0, the pile and its counter are hidden.
            SFSObject last = Move(0, 0, 2, PlayerState.DANH_BAI);
            last.PutInt("cardsRemain", 0);
            Push("PLAYER_ADD_CARD", last);
            Assert.False(Gm._stilt.activeSelf || Gm._txtCardRemain.gameObject.activeSelf);
        }

        [Fact]
        public void LayDown_RefusesABadPhomSendsTheChosenOneAndTheInstantWinFollowsADraw()
        {
            Open("binh", "cuong");
            int[] hand = { 16, 20, 24, 1, 7, 30, 41 };
            // Three throws per player means the lay-down round, so the state is DANH_BAI with the
            // lay-down and send buttons.
            Push("GAME_STATE", Playing(PlayerState.DANH_BAI, 1, hand, P("an", 1, new[] { 33, 37, 42 }), P("binh", 2, new[] { 35, 38, 43 }), P("cuong", 3, new[] { 36, 39, 45 })));
            Engine.Run(1f);
            // The client raises the phỏm it finds (16 20 24) as a suggestion, before any click.
            AssertHand(hand, 16, 20, 24);  // the phỏm is suggested
            Assert.True(Gm._btnHaBai.activeSelf && Gm._btnGuiBai.activeSelf);

            // Adding 30 to the raised cards makes a four-card set that is not a phỏm, so the modal
            // refuses it.
            ClickCard(30);
            Engine.Click(Btn(Gm._btnHaBai));
            Assert.Equal("Phỏm bạn chọn không hợp lệ", Modal.message.text);
            Engine.Click(Modal.yesButton);
            ClickCard(30);
            Engine.Click(Btn(Gm._btnHaBai));
            // Only the raised phỏm is sent, as one cardFlip entry.
            Assert.Equal(new[] { 16, 20, 24 }, Last("PLAYER_FLIP_CARD").GetSFSArray("cardFlip").GetSFSObject(0).GetIntArray("cardFlipPhom"));
            SFSObject flip = Move(1, 0, 1, PlayerState.DANH_BAI);
            flip.PutSFSArray("cardFlip", Flips(new[] { 16, 20, 24 }));
            Push("PLAYER_FLIP_CARD", flip);
            Engine.Run(1f);
            // Laid-down cards lie at y -0.2 from x -1.2, 0.8 apart.
            Assert.Equal(new[] { new Vector3(-1.2f, -0.2f), new Vector3(-0.4f, -0.2f), new Vector3(0.4f, -0.2f) }, new[] { Pos(16), Pos(20), Pos(24) });
            AssertHand(new[] { 1, 7, 30, 41 });
            Assert.True(Gm._btnDanhBai.activeSelf);

            // Another game: I hold A A A, 4♠ 5♠ 6♠, K K and 8♦; the third king makes it ù.
            Push("GAME_STATE", Playing(PlayerState.THEM_BAI, 1, new[] { 1, 2, 3, 16, 20, 24, 49, 50, 30 }, P("an", 1), P("binh", 2), P("cuong", 3, new[] { 9 })));
            Engine.Click(Btn(Gm._btnBocBai));
            Push("PLAYER_ADD_CARD", Move(0, 51, 1, PlayerState.DANH_BAI));
            // Push already ran 0.1 s, so the full-win request leaves between 1.6 and 2.1 s after
            // the drawn card arrives.
            Engine.Run(1.5f);
            Assert.Empty(Table.Sent("PLAYER_FULL_WIN"));
            Engine.Run(0.5f);
            ISFSObject win = Last("PLAYER_FULL_WIN");
            ISFSArray phoms = win.GetSFSArray("cardFlip");
            // The nine cards are sorted before comparing, so neither the order of the groups nor
            // the order within them is pinned.
            Assert.Equal(new[] { 1, 2, 3, 16, 20, 24, 49, 50, 51 }, Enumerable.Range(0, phoms.Count).SelectMany(i => phoms.GetSFSObject(i).GetIntArray("cardFlipPhom")).OrderBy(n => n));
            Assert.Equal(0, win.GetSFSArray("cardSend").Count);
            SFSObject full = SFSObject.NewInstance();
            full.PutInt("noPlayer", 1);
            full.PutSFSArray("cardFlip", Flips(new[] { 1, 2, 3 }, new[] { 16, 20, 24 }, new[] { 49, 50, 51 }));
            full.PutSFSArray("cardSend", new SFSArray());
            Push("PLAYER_FULL_WIN", full);
            Engine.Run(1f);
            // Each further phỏm row is 0.7 lower: -0.2, -0.9, -1.6. Card 51 is third in its row at
            // -1.2 + 2 × 0.8 = 0.4.
            Assert.Equal(new[] { new Vector3(-1.2f, -0.2f), new Vector3(-1.2f, -0.9f), new Vector3(0.4f, -1.6f) }, new[] { Pos(1), Pos(16), Pos(51) });
            Assert.Equal(new[] { 30 }, Gm._players[0].CardInHand);
        }

        [Fact]
        public void Send_DragsACardOntoAnotherPlayersPhomAndSendsTheSelectedByTheButton()
        {
            Open("binh", "cuong");
            int[] hand = { 29, 34, 44, 47, 8 };
            // My turn after three throws: I laid 5♥ 6♥ 7♥, binh laid 2♥ 2♦ 2♣; 8♥ and 2♠ can go to them.
            Push("GAME_STATE", Playing(PlayerState.DANH_BAI, 1, hand, P("an", 1, new[] { 33, 37, 42 }, null, new[] { 17, 21, 25 }),
                P("binh", 2, new[] { 35, 38, 43 }, null, new[] { 5, 6, 7 }), P("cuong", 3, new[] { 36, 39, 45 })));
            Engine.Run(1f);
            // 29 and 8 are raised as cards that can be sent to a laid phỏm.
            AssertHand(hand, 29, 8);

            // The drop point lies just above binh's phỏm, which starts at 3.5, 1.1.
            Engine.Drag(Pos(8), new Vector3(3.5f, 1.3f));
            ISFSObject sent = Last("PLAYER_SEND_CARD").GetSFSArray("cardSend").GetSFSObject(0);
            // sendToNoPlayer is binh's seat number, and indexOfPhom 0 is his first laid phỏm.
            Assert.Equal(new[] { 8, 2, 0 }, new[] { sent.GetInt("cardToSend"), sent.GetInt("sendToNoPlayer"), sent.GetInt("indexOfPhom") });
            SFSObject reply = Move(1, 0, 1, PlayerState.DANH_BAI);
            reply.PutSFSArray("cardSend", Arr(sent));
            Push("PLAYER_SEND_CARD", reply);
            Engine.Run(1f);
            // 8 takes the fourth slot of binh's phỏm: 3.5 + 3 × 0.8 = 5.9.
            Assert.Equal(new Vector3(5.9f, 1.1f), Pos(8));
            AssertHand(new[] { 29, 34, 44, 47 }, 29);

            // The send button uses the card still raised, 29, and finds the target itself: my own
            // seat 1, phỏm 0.
            Assert.True(Engine.Click(Btn(Gm._btnGuiBai)));
            sent = Last("PLAYER_SEND_CARD").GetSFSArray("cardSend").GetSFSObject(0);
            Assert.Equal(new[] { 29, 1, 0 }, new[] { sent.GetInt("cardToSend"), sent.GetInt("sendToNoPlayer"), sent.GetInt("indexOfPhom") });
            reply.PutSFSArray("cardSend", Arr(sent));
            Push("PLAYER_SEND_CARD", reply);
            Engine.Run(1f);
            // 29 lands in the fourth slot of my own row: -1.2 + 3 × 0.8 = 1.2.
            Assert.Equal(new Vector3(1.2f, -0.2f), Pos(29));
            AssertHand(new[] { 34, 44, 47 });

            // The request count stays at two, proving the dragged card sent nothing.
            Engine.Drag(Pos(8), new Vector3(5.9f, -2f));  // a sent card lies in binh's phỏm: it no longer moves
            Engine.Run(1f);
            Assert.Equal(new Vector3(5.9f, 1.1f), Pos(8));
            Assert.Equal(2, Table.Sent("PLAYER_SEND_CARD").Count);
        }

        [Fact]
        public void Result_ShowsCashChangeWinLoseTheOthersCardsExpAndGift()
        {
            Open("binh", "cuong");
            int[] hand = { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 };
            DealThree(hand, 3);
            // Leaves the draw and eat buttons open, so the game end must hide them.
            Push("PLAYER_THROW_CARD", Move(3, 28, 1, PlayerState.THEM_BAI));  // my turn to draw or eat 7♠
            Player[] seats = Gm._players;

            // Table.CashChange always targets seat number 2, binh here, who goes from 500000 to
            // 504000.
            CashChange(seats[1], "Gửi bài");
            Assert.Equal(504000, seats[1].UserCash);

            // The cards in each row are that player's remaining hand, shown once the game is over.
            Push("GAME_FINISH", Obj("userAffect", Affect((1, 2000, "Nhất", null), (2, -1000, "Móm", new[] { 11, 15, 19 }), (3, -1000, "Về ba", new[] { 12, 40 }))));
            Engine.Run(1f);

            Assert.Equal("Nhất", seats[0].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Equal("Móm", seats[1].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Contains(string.Format("{0:N0}", -1000), Table.Messages());
            Assert.Contains("winer", Gm.GetComponent<AudioSource>().Played);
            // binh's cards run down at x 7.5 from y 2 in steps of 1.2.
            Assert.Equal(new[] { new Vector3(7.5f, 2f), new Vector3(7.5f, 0.8f), new Vector3(7.5f, -0.4f) }, new[] { Pos(11), Pos(15), Pos(19) });  // binh's down his seat
            // cuong's cards run across at y 4 in steps of 0.8.
            Assert.Equal(new[] { new Vector3(-3f, 4f), new Vector3(-2.2f, 4f) }, new[] { Pos(12), Pos(40) });  // cuong's across the top
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnXepBai.activeSelf || Gm._btnAnBai.activeSelf);
            // After the finish, clicking a card raises nothing.
            ClickCard(7);
            AssertHand(hand);  // the own cards no longer react
            ExpAndGift(Gm.onlineGift);
        }

        [Fact]
        public void Chat_ShowsTextBubblesAndEmoticonsOnTheSendersSeat()
        {
            Table.Start(Config.SFS_ZONE_TA_LA);
            // Seat logs binh and cuong in before "an", and returns binh's client for sending chat.
            SmartFox binh = Table.Seat(1, "binh", "cuong");
            Table.Play("an", Config.SFS_ZONE_TA_LA, 1);
            // "an" is seat number 2 here, and binh's seat appears at index 2 of _players.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 2, 3, 0, P("binh", 1), P("an", 2), P("cuong", 3)));
            Player top = Gm._players[2];
            foreach (string msg in new[] { "Chào cả bàn", "Emo_03" })
            {
                SFSObject data = SFSObject.NewInstance();
                // Only a message starting with "Emo" is flagged as an icon, so the greeting
                // becomes a bubble and Emo_03 an animation.
                data.PutBool("isIcon", msg.StartsWith("Emo"));
                binh.Send(new PublicMessageRequest(msg, data));
            }
            Engine.Run(0.1f);

            Assert.Equal(top.transform.position, Bubble("Chào cả bàn").position);
            // The chat animation children follow the seat indexes: child 2 plays for binh and
            // child 0, the own seat, stays still.
            Transform anim = Gm._playerChatAnim.transform.GetChild(2);
            Assert.Equal(top.transform.position, anim.position);
            Assert.Equal(new[] { "Emo_03" }, anim.GetComponent<Animator>().Triggers);
            Assert.Empty(Gm._playerChatAnim.transform.GetChild(0).GetComponent<Animator>().Triggers);
        }

        [Fact]
        public void TurnTimer_ThrowsMyBestLoneCardAndDrawsWhenTimeRunsOut()
        {
            Open("binh", "cuong");
            DealThree(new[] { 41, 7, 16, 20, 24, 30, 1, 49, 50, 51 }, 1, 3f);
            // DealThree ran about 1.1 s of the 3 s, so (3 − 1.1)/3 ≈ 0.63 of the bar remains.
            Assert.InRange(Gm._players[0].progressTimer.fillAmount, 0.6f, 0.7f);  // about 1.1 s of 3 gone
            Assert.Empty(Table.Sent("PLAYER_THROW_CARD"));
            Engine.Run(2f);
            // The lone cards are 41, 7, 30 and 1; the lowest number, 1, is thrown, even though it
            // was dealt seventh.
            Assert.Equal(1, Last("PLAYER_THROW_CARD").GetInt("cardInAction"));  // the lowest card outside the phỏm

            Push("PLAYER_THROW_CARD", Move(1, 1, 2, PlayerState.THEM_BAI));
            Push("PLAYER_THROW_CARD", Move(2, 45, 3, PlayerState.THEM_BAI));
            // Gives "an" a 2 s turn to draw; the automatic draw leaves between 1.6 and 2.1 s after
            // this push.
            Push("PLAYER_THROW_CARD", Move(3, 2, 1, PlayerState.THEM_BAI, 2f));
            Assert.True(Gm._btnBocBai.activeSelf);
            Engine.Run(1.5f);
            Assert.Empty(Table.Sent("PLAYER_ADD_CARD"));
            Engine.Run(0.5f);
            Assert.Single(Table.Sent("PLAYER_ADD_CARD"));
            Assert.False(Gm._btnBocBai.activeSelf);
        }

        [Fact]
        public void Leave_WhilePlayingAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            // It is binh's turn, so leaving can only be registered for the game's end.
            DealThree(new[] { 1, 7, 16, 20, 24, 30, 41, 49, 50, 51 }, 2);

            RegisterLeave();
            // After registering, the table stays open until the game finishes.
            Assert.Equal("TaLa Game", Engine.ActiveScene);
            FinishAndLeave("GAME_WAIT_PLAYER", SFSObject.NewInstance());
        }
    }
}
