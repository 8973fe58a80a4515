/*
 * Tests the Tiến lên miền Nam table client end to end, with the test acting as the game server.
 * Helpers build the payloads the client expects: P for one player, State for a table state, Deal
 * for GAME_START, Thrown for a play and Skipped for a pass. DealThree seats three players and
 * deals in one step. Cards are looked up by id in the manager's card array, and assertions check
 * their world position, scale, active flag and inUser flag. Turn order comes from curNoPlayer in
 * each payload, so a test must push a play or pass naming an as current before it clicks play or
 * skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Host;
using Syrevia.TLMN;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Tiến lên miền Nam: the "TLMN Game" table, reached from the start as a user does; the test plays the game server.
    public class TlmnTests
    {
        /// <summary>
        /// Looked up on every access, so it always returns the manager of the current scene.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }


        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_TLMN, others); }

        /// <summary>
        /// isConfirm is always false here; isReady and boLuot (the pass marker) default to true and
        /// false.
        /// </summary>
        internal static SFSObject P(string user, int noPlayer, bool isReady = true, bool boLuot = false)
        {
            SFSObject p = Table.PlayerObject(user, noPlayer);
            p.PutBool("isReady", isReady);
            p.PutBool("isConfirm", false);
            p.PutBool("boLuot", boLuot);
            return p;
        }

        internal static SFSObject State(GameState state, int noPlayer, int totalPlayer, int totalWaiter, params SFSObject[] players)
        {
            return Table.StateObject((int)state, noPlayer, totalPlayer, totalWaiter, players);
        }

        // GAME_START: "an" is noPlayer 1; the players are listed with their numbers.
        internal static SFSObject Deal(int[] hand, int curNoPlayer, float timeRemain, params SFSObject[] players)
        {
            // noPlayer is fixed at 1, so this payload always makes "an" player 1 whatever order
            // the players are listed in, and totalPlayer is the number of players passed.
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", 1);
            s.PutInt("totalPlayer", players.Length);
            s.PutSFSArray("noPlayerList", Arr(players));
            s.PutIntArray("cardInHand", hand);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", timeRemain);
            return s;
        }

        internal static SFSObject Thrown(int noPlayer, int[] cards, int curNoPlayer, float timeRemain = 30f)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutIntArray("cardThrow", cards);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", timeRemain);
            return s;
        }

        internal static SFSObject Skipped(int noPlayer, int curNoPlayer)
        {
            // The remaining time is always 30 seconds, so a pass never starts a short turn timer.
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", 30f);
            return s;
        }

        // A table of three ("an" 1, "binh" 2, "cuong" 3) that has just been dealt.
        static void DealThree(int[] hand, int curNoPlayer, float timeRemain = 30f)
        {
            // The state comes first so the three seats exist before the deal refers to them. The
            // 1.1 seconds lets the dealing finish.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 0, P("an", 1), P("binh", 2), P("cuong", 3)));
            Push("GAME_START", Deal(hand, curNoPlayer, timeRemain, P("an", 1), P("binh", 2), P("cuong", 3)));
            Engine.Run(1.1f);
        }

        /// <summary>
        /// Card ids start at 9: id 9 is index 0 and id 60 is index 51, covering all 52 cards, and
        /// an id below 9 is out of range. Going by the ranks this file's comments name (a pair of
        /// 4s at 13 and 14, jacks at 41 and 42), four consecutive ids share a rank.
        /// </summary>
        static GameObject CardObj(int id) { return Gm._cards[id - 9]; }
        static Card CardOf(int id) { return CardObj(id).GetComponent<Card>(); }
        /// <summary>
        /// Clicks at the card's world position cast to Vector2, which drops z.
        /// </summary>
        static void ClickCard(int id) { Engine.Click((Vector2)CardObj(id).transform.position); }
        /// <summary>
        /// The alpha of the avatar's "Image" child; the ready test expects 1 for a ready player and
        /// 0.5 after he turns not ready.
        /// </summary>
        static float Alpha(BasePlayer p) { return p.imgAvatar.transform.Find("Image").GetComponent<Image>().color.a; }
        /// <summary>
        /// Reads the cardThrow ids of the i-th request of that command, in the order the client put
        /// them.
        /// </summary>
        internal static List<int> Sent(string cmd, int i) { return Table.Sent(cmd)[i].Params.GetIntArray("cardThrow").ToList(); }

        // The own hand lies at y -2.8 from x -5, 10 units wide at most 1.4 apart, scale 0.6; a selected card 0.5 higher.
        static void AssertHand(IList<int> sortedIds, params int[] raised)
        {
            // 13 cards: 10/12 ≈ 0.83 apart, so they fill x −5 to 5. 5 cards: 10/4 = 2.5 is capped
            // at 1.4, so they run from −5 to 0.6.
            float interval = Math.Min(10f / (sortedIds.Count - 1), 1.4f);
            for (int i = 0; i < sortedIds.Count; i++)
            {
                Vector3 pos = CardObj(sortedIds[i]).transform.position;
                Assert.True(CardObj(sortedIds[i]).activeSelf);
                Assert.Equal(-5f + i * interval, pos.x, 3);
                // A raised card sits 0.5 above the row: −2.8 + 0.5 = −2.3.
                Assert.Equal(raised.Contains(sortedIds[i]) ? -2.3f : -2.8f, pos.y, 3);
                Assert.Equal(0.6f, CardObj(sortedIds[i]).transform.localScale.x, 3);
            }
        }

        static void AssertOnTable(params int[] ids)
        {
            foreach (int id in ids)
            {
                Transform t = CardObj(id).transform;
                Assert.True(t.gameObject.activeSelf);
                Assert.False(CardOf(id).inUser);
                // Cards on the table are out of the player's hand (inUser false), lie between y
                // −0.5 and 1, and are drawn at 0.35 scale against 0.6 in the hand.
                Assert.InRange(t.position.y, -0.5f, 1f);
                Assert.Equal(0.35f, t.localScale.x, 3);
            }
        }

        [Fact]
        public void OpenTable_LoadsTheStateSortedAndReloadsItAfterAReconnect()
        {
            Open("binh", "cuong", "dung");
            Assert.Equal("TLMN Game", Engine.ActiveScene);
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            // All 52 cards exist under the deck from the start but stay inactive until a state or
            // deal shows them.
            Assert.Equal(52, Gm._deck.transform.childCount);
            Assert.All(Gm._cards, c => Assert.False(c.activeSelf));

            // Playing: binh 1, an 2, cuong 3 (has skipped), dung 4 to play; a pair of 4s on the table.
            int[] hand = { 40, 9, 22, 57, 31 };
            // The player numbers are given out of seat order, with an as 2, to check that seats
            // are rotated around the own player.
            SFSObject state = State(GameState.DANG_CHOI, 2, 4, 0, P("binh", 1), P("an", 2), P("cuong", 3, true, true), P("dung", 4));
            state.PutFloat("timeRemain", 30f);
            state.PutInt("curNoPlayer", 4);
            state.PutIntArray("cardInHand", hand);
            var piles = new SFSArray();
            piles.AddIntArray(new[] { 13, 14 });
            state.PutSFSArray("cardThrowList", piles);
            Push("GAME_STATE", state);
            Engine.Run(1f);

            Player[] seats = Gm._players;
            Assert.Equal(string.Format("TLMN - B1 - đếm lá - cược {0:N0}", 1000), Gm._txtTableName.text);
            // With an as 2 of four players: an → seat 0, cuong (3) → 1, dung (4) → 2, binh (1) →
            // 3.
            Assert.Equal(new[] { "An Nguyễn", "Cường Lê", "Dũng Phạm", "Bình Trần" }, seats.Select(p => p.DisplayName));
            // Only the own seat shows cards face up, so it is the only seat without a card back.
            Assert.Equal(new[] { false, true, true, true }, seats.Select(p => p.cardBack.activeSelf));
            Assert.True(seats[1].imgBoLuot.gameObject.activeSelf);
            AssertHand(new[] { 9, 22, 31, 40, 57 });
            AssertOnTable(13, 14);
            // The current player is dung (4), not an, so the play button stays hidden.
            Assert.False(Gm._btnDanhBai.activeSelf);
            TableButtons("TLMN");

            // The connection comes back: the table asks again; meanwhile 57 went and a pair of jacks lies there; then dung skips as well.
            Reconnect();
            var jacks = new SFSArray();
            jacks.AddIntArray(new[] { 41, 42 });
            // The same state object is reused and changed, so everything else, including cuong's
            // pass and dung as current, stays as before.
            state.PutSFSArray("cardThrowList", jacks);
            state.PutIntArray("cardInHand", new[] { 40, 9, 22, 31 });
            Push("GAME_STATE", state);
            Push("PLAYER_BO_LUOT", Skipped(4, 1));
            Engine.Run(1f);

            AssertHand(new[] { 9, 22, 31, 40 });
            // Reloading replaces both the hand and the table pile, so 57 leaves the hand and the
            // old pair 13 and 14 is cleared.
            Assert.False(CardObj(57).activeSelf || CardObj(13).activeSelf);
            AssertOnTable(41, 42);  // two of four skipped: the round goes on, binh still to answer
            // seats[2] is dung and seats[1] is cuong, per the rotation above.
            Assert.True(seats[2].imgBoLuot.gameObject.activeSelf);
            Assert.True(seats[1].imgBoLuot.gameObject.activeSelf);
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsForPlayers()
        {
            SmartFox me = Open();
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 1, P("an", 1, false)));
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);

            Table.Seat(1, "binh");
            // Table.Seat works with binh's connection; setting an's connection back here keeps the
            // client's requests and event handling on an's side.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            // With an as 1, binh as 2 takes seat 1.
            Player binh = Gm._players[1];
            Assert.Equal("Bình Trần", binh.DisplayName);
            Assert.True(binh.transform.GetChild(0).gameObject.activeSelf);
            // A filled seat shows its first child and the cash formatted with group separators.
            Assert.Equal(string.Format("{0:N0}", 500000), binh.txtCash.text);

            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2))));
            // This is checked right after the push with no Engine.Run: a second player clears the
            // wait text and offers the ready button.
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.True(Gm._btnReady.activeSelf);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);

            Leave("binh");
            Engine.Run(1.1f);
            // When the player leaves, the seat's user name is emptied and the seat switches from
            // its first child to its second.
            Assert.Equal("", binh.UserName);
            Assert.False(binh.transform.GetChild(0).gameObject.activeSelf);
            Assert.True(binh.transform.GetChild(1).gameObject.activeSelf);

            // GAME_WAIT_PLAYER puts the table back into the waiting display asserted at the start.
            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeats()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 0, P("an", 1, false), P("binh", 2, true)));
            Engine.Run(1.1f);
            Assert.Equal(1f, Alpha(Gm._players[1]));
            Table.ToggleReady(Gm._btnReady, Gm._players[0]);

            SFSObject other = SFSObject.NewInstance();
            other.PutUtfString("userName", "binh");
            other.PutBool("isReady", false);
            Push("PLAYER_READY", other);
            // Checked with no Engine.Run after the push: the avatar dims to 0.5 once PLAYER_READY
            // reports isReady false.
            Assert.Equal(0.5f, Alpha(Gm._players[1]));
        }

        [Fact]
        public void Deal_LaysOutMyThirteenCardsSortedAndTheOthersBacks()
        {
            Open("binh", "cuong");
            int[] hand = { 60, 12, 33, 9, 47, 21, 58, 14, 39, 26, 51, 30, 44 };
            DealThree(hand, 1);

            AssertHand(hand.OrderBy(i => i).ToList());
            // 52 − 13 dealt = 39 cards stay hidden.
            Assert.Equal(39, Gm._cards.Count(c => !c.activeSelf));
            Assert.True(CardOf(9).inUser);
            // Three players fill seats 0 to 2; the fourth seat stays empty and shows no back.
            Assert.Equal(new[] { false, true, true, false }, Gm._players.Select(p => p.cardBack.activeSelf));
            Assert.False(Gm._btnReady.activeSelf);
            Assert.True(Gm._btnDanhBai.activeSelf);
            // an opens a new round, so there is nothing to pass on and the skip button stays
            // hidden.
            Assert.False(Gm._btnBoLuot.activeSelf);
            Assert.Contains("chia_bai", Gm.GetComponent<AudioSource>().Played);
        }

        [Fact]
        public void SelectAndPlay_SuggestsClearsRefusesWhatDoesNotBeatThePairAndSendsTheSelection()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 14, 21, 25, 26, 30, 34, 38, 42, 46, 50, 54, 60 };
            DealThree(hand, 2);
            // binh plays a pair and hands the turn to an (curNoPlayer 1).
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 17, 18 }, 1));
            Engine.Run(1f);
            AssertOnTable(17, 18);
            Assert.True(Gm._btnDanhBai.activeSelf && Gm._btnBoLuot.activeSelf && Gm._btnBoChon.activeSelf);
            // The client raises the cheapest pair in the hand that beats 17 and 18, namely 25 and
            // 26.
            AssertHand(hand, 25, 26);  // the suggestion: a higher pair

            // Clearing the selection lowers every card and hides the button.
            Engine.Click(Btn(Gm._btnBoChon));
            Engine.Run(1f);
            AssertHand(hand);
            Assert.False(Gm._btnBoChon.activeSelf);

            Engine.Click(Btn("btnChat"));  // the chat panel is open: cards do not react
            // While the chat panel is open this click must not select card 9.
            ClickCard(9);
            // The mouse is moved away so the click on the chat background closes the panel.
            Engine.MoveMouse(new Vector2(500, 500));
            Engine.Click(Table.Find<ChatManager>()._panelContent.GetComponent<Button>());
            Engine.Run(0.5f);
            ClickCard(9);
            Engine.Run(1f);
            AssertHand(hand, 9);
            // A single card cannot answer a pair, so the client refuses locally and sends nothing.
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Lá bài bạn chọn không hợp lệ", Modal.message.text);
            Assert.Empty(Table.Sent("PLAYER_DANH_BAI"));
            Engine.Click(Modal.yesButton);

            // Clicking 9 again lowers it, so only 25 and 26 remain raised when the play is sent.
            ClickCard(9);
            ClickCard(25);
            ClickCard(26);
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal(new List<int> { 25, 26 }, Sent("PLAYER_DANH_BAI", 0));
            // Both buttons hide as soon as the request is sent, before the server confirms.
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnBoLuot.activeSelf);

            // The play takes effect only on the server's echo: the cards move to the table and out
            // of the hand.
            Push("PLAYER_DANH_BAI", Thrown(1, new[] { 25, 26 }, 2));
            Engine.Run(1f);
            AssertOnTable(25, 26);
            AssertHand(hand.Except(new[] { 25, 26 }).ToList());
            Assert.Contains("ha_bai", Gm.GetComponent<AudioSource>().Played);
        }

        [Fact]
        public void RuleCheck_NoDoiThongHoldsATwo_AndThreeDoiThongChopsATwo()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 10, 13, 14, 17, 18, 30, 49, 50, 53, 54, 57, 58 };
            DealThree(hand, 1);

            // Three consecutive pairs ending in 2s are refused as a run.
            foreach (int id in new[] { 49, 50, 53, 54, 57, 58 }) ClickCard(id);  // K K A A 2 2
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Lá bài bạn chọn không hợp lệ", Modal.message.text);
            Assert.Empty(Table.Sent("PLAYER_DANH_BAI"));
            Engine.Click(Modal.yesButton);
            // The same clicks lower the six cards again before 30 is played alone.
            foreach (int id in new[] { 49, 50, 53, 54, 57, 58 }) ClickCard(id);
            ClickCard(30);
            Engine.Click(Btn(Gm._btnDanhBai));
            Push("PLAYER_DANH_BAI", Thrown(1, new[] { 30 }, 3));

            Push("PLAYER_DANH_BAI", Thrown(3, new[] { 60 }, 1));  // cuong plays the 2 of hearts
            Engine.Run(1f);
            // Against a single 2, the client raises three consecutive pairs, 9 and 10, 13 and 14,
            // 17 and 18, as its suggestion.
            AssertHand(hand.Except(new[] { 30 }).ToList(), 9, 10, 13, 14, 17, 18);  // 3 đôi thông suggested
            Engine.Click(Btn(Gm._btnDanhBai));
            // This is the second play request, after the single 30, and the ids are sent in
            // ascending order.
            Assert.Equal(new List<int> { 9, 10, 13, 14, 17, 18 }, Sent("PLAYER_DANH_BAI", 1));
        }

        [Fact]
        public void SkipTurn_SendsBoLuot_MarksTheSeatAndClearsTheRoundWhenAllOthersSkip()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 14, 21, 25, 26, 30, 34, 38, 42, 46, 50, 54, 60 };
            DealThree(hand, 2);
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 40 }, 1));
            ClickCard(42);
            // The skip goes out even with card 42 raised, and both buttons then hide.
            Engine.Click(Btn(Gm._btnBoLuot));
            Assert.Single(Table.Sent("PLAYER_BO_LUOT"));
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnBoLuot.activeSelf);

            Push("PLAYER_BO_LUOT", Skipped(1, 3));
            Engine.Run(1f);
            Assert.True(Gm._players[0].imgBoLuot.gameObject.activeSelf);
            // Once the pass is confirmed the raised card 42 drops back into the row.
            AssertHand(hand);
            AssertOnTable(40);

            // cuong also passes and the turn returns to binh, who played 40: the pile is cleared
            // and every pass marker is hidden.
            Push("PLAYER_BO_LUOT", Skipped(3, 2));
            Assert.False(CardObj(40).activeSelf);
            Assert.All(Gm._players, p => Assert.False(p.imgBoLuot.gameObject.activeSelf));
        }

        [Fact]
        public void TurnTimer_PlaysMyLowestCardOnANewRoundAndSkipsOtherwise()
        {
            Open("binh", "cuong");
            int[] hand = { 60, 12, 33, 9, 47, 21, 58, 14, 39, 26, 51, 30, 44 };
            // A 3-second turn makes the timeout reachable within the helper's short runs.
            DealThree(hand, 1, 3f);
            Assert.InRange(Gm._players[0].progressTimer.fillAmount, 0.08f, 0.1f);  // about 1.2 s of 20 gone
            PlaysLowestThenSkips();
        }

        // My turn timer runs out on a new round: my lowest card, 9, is played; answering a round, I skip.
        internal static void PlaysLowestThenSkips()
        {
            Assert.Empty(Table.Sent("PLAYER_DANH_BAI"));
            // With 3 − 1.1 = 1.9 seconds left, two more seconds run the timer out, and the client
            // plays its lowest card without any click.
            Engine.Run(2f);
            Assert.Equal(new List<int> { 9 }, Sent("PLAYER_DANH_BAI", 0));

            Push("PLAYER_DANH_BAI", Thrown(1, new[] { 9 }, 2));
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 20 }, 3));
            // The turn comes back to an with 2 seconds to answer 24, so the timeout now sends a
            // pass, not a play.
            Push("PLAYER_DANH_BAI", Thrown(3, new[] { 24 }, 1, 2f));
            Engine.Run(1.5f);
            Assert.Empty(Table.Sent("PLAYER_BO_LUOT"));
            Engine.Run(0.5f);
            Assert.Single(Table.Sent("PLAYER_BO_LUOT"));
            // The play request is still the single one from the first timeout, so the second
            // timeout played nothing.
            Assert.Single(Table.Sent("PLAYER_DANH_BAI"));
        }

        [Fact]
        public void Result_ShowsCashChangeWinLoseTheOthersCardsExpAndGift()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 14, 21, 25, 26, 30, 34, 38, 42, 46, 50, 54, 60 };
            DealThree(hand, 1);
            Player[] seats = Gm._players;

            CashChange(seats[1], "Chặt heo");
            // Each tuple is a player number, the cash change, the seat message and the cards left
            // in that player's hand (none for the winner).
            Push("GAME_FINISH", Obj("userAffect", Affect((1, 2000, "Nhất", null), (2, -1000, "Về nhì", new[] { 11, 15 }), (3, -1000, "Về ba", new[] { 12, 16, 20 }))));
            Engine.Run(1f);

            Assert.Equal("Nhất", seats[0].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Equal("Về ba", seats[2].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Contains(string.Format("{0:N0}", -1000), Table.Messages());
            Assert.Contains("winer", Gm.GetComponent<AudioSource>().Played);
            Vector3 right = seats[1].transform.position;  // binh's two cards stand face up down his seat
            // Two remaining cards sit 0.3 above and 0.3 below the seat's position.
            Assert.Equal(right + new Vector3(0, 0.3f), CardObj(11).transform.position);
            Assert.Equal(right - new Vector3(0, 0.3f), CardObj(15).transform.position);
            // With three cards, the middle one, 16, sits exactly on the seat's position.
            Assert.Equal(seats[2].transform.position, CardObj(16).transform.position);  // cuong's three across his
            Assert.False(Gm._btnDanhBai.activeSelf);
            ClickCard(9);
            Engine.Run(1f);
            // After the result, clicking a card no longer raises it.
            AssertHand(hand);  // the own cards no longer react
            Table.ExpAndGift(Gm.onlineGift);
        }

        [Fact]
        public void Chat_ShowsTextBubblesAndEmoticonsOnTheSendersSeat()
        {
            Table.Start();
            // Returns binh's connection, which is used below to send an emoticon as binh.
            SmartFox binh = Table.Seat(1, "binh", "cuong");
            Table.Play("an", Config.SFS_ZONE_TLMN, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 2, 3, 0, P("binh", 1), P("an", 2), P("cuong", 3)));
            // With three players and an as 2, binh (1) lands in seat 2, unlike seat 3 in the
            // four-player state of the first test.
            Player top = Gm._players[2];
            Assert.Equal("binh", top.UserName);

            // The own chat bubble appears at seat 0.
            Assert.Equal(Gm._players[0].transform.position, Table.Say("Chào cả bàn").position);

            Emote(binh, "Emo_03");
            // The chat animators are indexed by seat, so binh's emoticon plays on child 2 and
            // child 0 receives no trigger.
            Transform anim = Gm._playerChatAnim.transform.GetChild(2);
            Assert.Equal(top.transform.position, anim.position);
            Assert.Equal(new[] { "Emo_03" }, anim.GetComponent<Animator>().Triggers);
            Assert.Empty(Gm._playerChatAnim.transform.GetChild(0).GetComponent<Animator>().Triggers);
        }

        [Fact]
        public void Leave_WhilePlayingAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 14, 21, 25, 26, 30, 34, 38, 42, 46, 50, 54, 60 };
            DealThree(hand, 2);

            Table.RegisterLeave();
            // Asking to leave during a game keeps the table scene open until the game ends.
            Assert.Equal("TLMN Game", Engine.ActiveScene);

            FinishAndLeave("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2), P("cuong", 3))));
        }

        [Fact]
        public void FriendNotices_ChangeTheFriendsCacheFilledAtLogin()
        {
            Table.Start();
            // The relations are set before login so the friends cache is filled when an logs in:
            // one friend and one pending request make two entries.
            World.Web.SetRelation("1001", "1002", UserFriends.RELATION_TYPE_FRIEND);
            World.Web.SetRelation("1001", "1003", UserFriends.RELATION_TYPE_REQUEST_AWAIT);
            Table.Play("an", Config.SFS_ZONE_TLMN, 1);
            Table.Until(() => UserFriends.USER_FRIENDS.Count == 2);
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 1, 0, P("an", 1)));

            FriendNotices();
            Push("USER_RELATIONSHIP_UPDATE", Relation("1003", UserFriends.USERFRIEND_ACTION_DELETE));
            // The delete action turns a pending request into not-a-friend in the cache.
            Assert.Equal(UserFriends.RELATION_TYPE_NOT_FRIEND, UserFriends.IsFriend("1003"));
        }

        static SFSObject Relation(string userId, int action)
        {
            // Builds a USER_RELATIONSHIP_UPDATE payload that carries the other user's id and the
            // action code.
            SFSObject s = SFSObject.NewInstance();
            s.PutUtfString("userId", userId);
            s.PutInt("action", action);
            return s;
        }
    }
}
