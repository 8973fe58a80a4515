/*
 * Drives the "SamLoc Game" table scene with server pushes: Open enters the Sâm lốc zone with other
 * users seated, then each test pushes GAME_STATE, GAME_START, GAME_PLAYING and player events,
 * advances engine time and checks the GameManager's card objects, seats, buttons, sounds and the
 * commands it sent. Card objects are addressed by card id through _cards[id - 9], so ids 9 to 60
 * cover the 52 cards. AssertHand and AssertOnTable encode the layout of the own hand and the table
 * pile. Seats are rotated so the own player is always _players[0], whatever noPlayer the server
 * gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Host;
using Syrevia.SamLoc;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;
using static Syrevia.Tests.TlmnTests;

namespace Syrevia.Tests
{
    // Sâm lốc: the "SamLoc Game" table, reached from the start as a user does; the test plays the game server.
    // The player objects and the play replies are those of Tiến lên (TlmnTests' helpers).
    public class SamLocTests
    {
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        /// <summary>
        /// The names are the other users seated at the table before an joins it.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_SAM_LOC, others); }

        /// <summary>
        /// The enum is passed to the shared state builder as its int value.
        /// </summary>
        static SFSObject State(GameState state, int noPlayer, int totalPlayer, int totalWaiter, params SFSObject[] players)
        {
            return StateObject((int)state, noPlayer, totalPlayer, totalWaiter, players);
        }

        /// <summary>
        /// A payload naming only the seat number, used by the per-seat events.
        /// </summary>
        static SFSObject No(int noPlayer)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("noPlayer", noPlayer);
            return s;
        }

        /// <summary>
        /// Whose turn it is and how many seconds that turn has left.
        /// </summary>
        static SFSObject Playing(int curNoPlayer, float timeRemain = 30f)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("curNoPlayer", curNoPlayer);
            s.PutFloat("timeRemain", timeRemain);
            return s;
        }

        // A table of three ("an" 1, "binh" 2, "cuong" 3) that has just been dealt and asked for sâm.
        static void DealThree(int[] hand, float timeRemain = 30f)
        {
            // A waiting state with an at seat 1 comes first, so the deal that follows finds all
            // three seats filled.
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 3, 0, P("an", 1), P("binh", 2), P("cuong", 3)));
            Push("GAME_START", Deal(hand, 0, timeRemain, P("an", 1), P("binh", 2), P("cuong", 3)));
            // 1.1 seconds lets the deal finish before assertions.
            Engine.Run(1.1f);
        }

        /// <summary>
        /// Ids start at 9, so id 9 is _cards[0] and id 60 is the last card.
        /// </summary>
        static GameObject CardObj(int id) { return Gm._cards[id - 9]; }
        /// <summary>
        /// Clicks at the card's world position, so it goes through the scene's own hit-testing.
        /// </summary>
        static void ClickCard(int id) { Engine.Click((Vector2)CardObj(id).transform.position); }
        /// <summary>
        /// The text of the seat's message bubble, where results such as "Báo sâm" appear.
        /// </summary>
        static string Affect(BasePlayer p) { return p.imgSelfMessage.GetComponentInChildren<Text>().text; }

        // The own hand lies at y -3 from x -5, 10 units wide at most 1.4 apart, scale 0.6; a selected card 0.5 higher.
        static void AssertHand(IList<int> sortedIds, params int[] raised)
        {
            // Ten cards give 10/9 ≈ 1.11 (under 1.4), spanning x -5 to 5; five cards give 2.5,
            // capped at 1.4, so -5 to 0.6; a single card divides by zero, which gives infinity and
            // so 1.4.
            float interval = Math.Min(10f / (sortedIds.Count - 1), 1.4f);
            for (int i = 0; i < sortedIds.Count; i++)
            {
                Transform t = CardObj(sortedIds[i]).transform;
                Assert.True(t.gameObject.activeSelf);
                Assert.Equal(-5f + i * interval, t.position.x, 3);
                // Selected cards sit at -2.5, half a unit above the row.
                Assert.Equal(raised.Contains(sortedIds[i]) ? -2.5f : -3f, t.position.y, 3);
                Assert.Equal(0.6f, t.localScale.x, 3);
            }
        }

        static void AssertOnTable(params int[] ids)
        {
            foreach (int id in ids)
            {
                Transform t = CardObj(id).transform;
                Assert.True(t.gameObject.activeSelf);
                // Cards on the table are no longer marked as in the hand, lie between y -0.5 and
                // 1, and are scaled down to 0.35.
                Assert.False(t.GetComponent<TLMN.Card>().inUser);
                Assert.InRange(t.position.y, -0.5f, 1f);
                Assert.Equal(0.35f, t.localScale.x, 3);
            }
        }

        [Fact]
        public void OpenTable_LoadsTheStateSortedAndReloadsItAfterAReconnect()
        {
            Open("binh", "cuong", "dung");
            Assert.Equal("SamLoc Game", Engine.ActiveScene);
            // Entering the table sends one PLAYER_ENTER_ROOM for room 1.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            Assert.Equal(52, Gm._deck.transform.childCount);
            // All 52 cards start in the deck, and none is shown before a state arrives.
            Assert.All(Gm._cards, c => Assert.False(c.activeSelf));

            // Playing: binh 1, an 2, cuong 3 (has skipped), dung 4 (one card left) to play; a pair of 4s on the table.
            SFSObject dung = P("dung", 4);
            dung.PutBool("bao1", true);
            SFSObject state = State(GameState.DANG_CHOI, 2, 4, 0, P("binh", 1), P("an", 2), P("cuong", 3, true, true), dung);
            state.PutFloat("timeRemain", 30f);
            state.PutInt("curNoPlayer", 4);
            // The hand comes unsorted; the scene lays it out in ascending id order.
            state.PutIntArray("cardInHand", new[] { 40, 9, 22, 57, 31 });
            var piles = new SFSArray();
            piles.AddIntArray(new[] { 13, 14 });
            state.PutSFSArray("cardThrowList", piles);
            Push("GAME_STATE", state);
            Engine.Run(1f);

            Player[] seats = Gm._players;
            // The table name reads "Sâm - B1 - cược" followed by the stake, 1,000.
            Assert.Equal(string.Format("Sâm - B1 - cược {0:N0}", 1000), Gm._txtTableName.text);
            // an holds seat 2, so the seats rotate to 2, 3, 4, 1.
            Assert.Equal(new[] { "An Nguyễn", "Cường Lê", "Dũng Phạm", "Bình Trần" }, seats.Take(4).Select(p => p.DisplayName));
            // Card backs show for the three others, not for the own seat or the empty fifth seat.
            Assert.Equal(new[] { false, true, true, true, false }, seats.Select(p => p.cardBack.activeSelf));
            Assert.True(seats[1].imgBoLuot.gameObject.activeSelf);
            // After rotation, dung (seat 4) is index 2, the one with the one-card warning.
            Assert.Equal(new[] { false, false, true, false, false }, seats.Select(p => p.imgBao1.activeSelf));
            AssertHand(new[] { 9, 22, 31, 40, 57 });
            AssertOnTable(13, 14);
            // It is dung's turn, so an has neither the play nor the sâm buttons.
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnSam.activeSelf);
            TableButtons("SamLoc");

            // The connection comes back: the table asks again; meanwhile 57 was played and I lead a new round.
            Reconnect();
            // The re-sent state drops 57 from the hand, clears the pile and gives the turn to seat
            // 2, an.
            state.PutIntArray("cardInHand", new[] { 40, 9, 22, 31 });
            state.PutSFSArray("cardThrowList", new SFSArray());
            state.PutInt("curNoPlayer", 2);
            Push("GAME_STATE", state);
            Engine.Run(1f);
            AssertHand(new[] { 9, 22, 31, 40 });
            // Cards no longer in the state are hidden rather than left where they were.
            Assert.False(CardObj(57).activeSelf || CardObj(13).activeSelf);
            ClickCard(9);
            Engine.Click(Btn(Gm._btnDanhBai));
            // Leading a new round, a single 3 is accepted and sent.
            Assert.Equal(new List<int> { 9 }, Sent("PLAYER_DANH_BAI", 0));
        }

        [Fact]
        public void OthersJoinAndLeave_AllFiveSeatsWhileTheTableWaitsForPlayers()
        {
            SmartFox me = Open();
            World.AddPlayer("em", "1005", "Em Võ");
            // an alone, waiting for more players.
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, 1, 0, 1, P("an", 1, false)));
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);

            Table.Seat(1, "binh");
            // Set back to an's client after seating the others.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player binh = Gm._players[1];
            Assert.Equal("Bình Trần", binh.DisplayName);
            Assert.Equal(string.Format("{0:N0}", 500000), binh.txtCash.text);

            Push("GAME_WAITING", Obj("noPlayer", 1, "noPlayerList", Arr(P("an", 1), P("binh", 2))));
            // GAME_WAITING clears the waiting text and sets the ready button to "SẴN SÀNG".
            Assert.Equal("", Gm._txtWaitPlayer.text);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);

            Table.Seat(1, "cuong", "dung", "em");  // the fifth user takes the last seat
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player em = Gm._players[4];
            Assert.Equal("Em Võ", em.DisplayName);
            // The fifth seat shows as occupied through its first child.
            Assert.True(em.transform.GetChild(0).gameObject.activeSelf);

            foreach (string name in new[] { "binh", "em" })
                Leave(name);
            Engine.Run(1.1f);
            foreach (Player left in new[] { binh, em })
            {
                Assert.Equal("", left.UserName);
                Assert.False(left.transform.GetChild(0).gameObject.activeSelf);
                // A seat left empty clears its user name, hides the occupied child and shows the
                // empty one.
                Assert.True(left.transform.GetChild(1).gameObject.activeSelf);
            }
            // Seats that did not leave keep their players.
            Assert.Equal("Dũng Phạm", Gm._players[3].DisplayName);

            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeat()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, 1, 2, 0, P("an", 1, false), P("binh", 2, true)));
            Engine.Run(1.1f);
            Table.ToggleReady(Gm._btnReady, Gm._players[0]);
        }

        [Fact]
        public void Deal_LaysOutMyTenCardsSortedAndAsksForSam()
        {
            Open("binh", "cuong");
            int[] hand = { 60, 12, 33, 9, 47, 21, 58, 14, 39, 26 };
            DealThree(hand);

            AssertHand(hand.OrderBy(i => i).ToList());
            // 42 of the 52 cards stay hidden after a 10-card deal.
            Assert.Equal(42, Gm._cards.Count(c => !c.activeSelf));
            Assert.Equal(new[] { false, true, true, false, false }, Gm._players.Select(p => p.cardBack.activeSelf));
            Assert.False(Gm._btnReady.activeSelf);
            Assert.True(Gm._btnSam.activeSelf && Gm._btnKhongSam.activeSelf);
            Assert.False(Gm._btnDanhBai.activeSelf);
            // Dealing plays the "chia_bai" sound.
            Assert.Contains("chia_bai", Gm.GetComponent<AudioSource>().Played);
        }

        [Fact]
        public void Sam_PassesWhenTheTimerRunsOutDeclaresOnClickAndThenPlays()
        {
            Open("binh", "cuong");
            // Joined while the table is asking: binh has answered already.
            SFSObject binh = P("binh", 2);
            // isConfirm marks binh as having already answered the sâm question.
            binh.PutBool("isConfirm", true);
            SFSObject state = State(GameState.CHO_BAO_SAM, 1, 3, 0, P("an", 1), binh, P("cuong", 3));
            // 2 seconds are left to answer.
            state.PutFloat("timeRemain", 2f);
            state.PutIntArray("cardInHand", new[] { 30, 9, 21, 14, 44, 50, 25, 33, 40, 57 });
            Push("GAME_STATE", state);
            Engine.Run(1f);
            Player[] seats = Gm._players;
            Assert.True(Gm._btnSam.activeSelf && Gm._btnKhongSam.activeSelf);
            AssertHand(new[] { 9, 14, 21, 25, 30, 33, 40, 44, 50, 57 });
            // The timer fill is time left over 20 seconds: after 1 of the 2 seconds, 1/20 = 0.05
            // for cuong, while binh's stays at 0.
            Assert.Equal(0f, seats[1].progressTimer.fillAmount);  // only those yet to answer count down
            Assert.InRange(seats[2].progressTimer.fillAmount, 0.04f, 0.06f);
            Assert.Empty(Table.Sent("PLAYER_KHONG_SAM"));
            Engine.Run(1f);
            // When the time runs out the client answers for an with PLAYER_KHONG_SAM.
            Assert.Single(Table.Sent("PLAYER_KHONG_SAM"));

            Push("PLAYER_KHONG_SAM", No(1));
            Push("PLAYER_BAO_SAM", No(3));
            Assert.Equal("Không sâm", Affect(seats[0]));
            Assert.Equal("Báo sâm", Affect(seats[2]));
            Assert.False(Gm._btnSam.activeSelf || Gm._btnKhongSam.activeSelf);
            Push("GAME_PLAYING", Playing(3));
            // It is cuong's turn, so there is no play button for an.
            Assert.False(Gm._btnDanhBai.activeSelf);

            // The next game: a declaration by click, and no pass afterwards when the timer runs out.
            DealThree(new[] { 30, 9, 21, 14, 44, 50, 25, 33, 40, 57 }, 2f);
            // Declaring by click sends PLAYER_BAO_SAM and hides both answer buttons.
            Engine.Click(Btn(Gm._btnSam));
            Assert.Single(Table.Sent("PLAYER_BAO_SAM"));
            Assert.False(Gm._btnSam.activeSelf || Gm._btnKhongSam.activeSelf);
            Push("PLAYER_BAO_SAM", No(1));
            Engine.Run(1f);
            Assert.Equal("Báo sâm", Affect(seats[0]));
            // Still the single pass of the first game: after declaring, running out the time sends
            // no pass.
            Assert.Single(Table.Sent("PLAYER_KHONG_SAM"));
            Push("GAME_PLAYING", Playing(1));
            Assert.True(Gm._btnDanhBai.activeSelf);
            // Leading the first round, an can play but not skip.
            Assert.False(Gm._btnBoLuot.activeSelf);
        }

        [Fact]
        public void SelectAndPlay_SuggestsAHigherSanhClearsRefusesASingleAndSendsTheSelection()
        {
            Open("binh", "cuong");
            int[] hand = { 10, 14, 18, 21, 26, 33, 38, 45, 50, 60 };
            DealThree(hand);
            Push("GAME_PLAYING", Playing(2));
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 9, 13, 17 }, 1));  // binh plays 3-4-5
            Engine.Run(1f);
            AssertOnTable(9, 13, 17);
            Assert.True(Gm._btnDanhBai.activeSelf && Gm._btnBoLuot.activeSelf && Gm._btnBoChon.activeSelf);
            // Against 3-4-5 the lowest higher sanh in hand, 4-5-6, is raised as a suggestion.
            AssertHand(hand, 14, 18, 21);  // the suggestion: 4-5-6

            // Bỏ chọn lowers every raised card and hides itself.
            Engine.Click(Btn(Gm._btnBoChon));
            Engine.Run(1f);
            AssertHand(hand);
            Assert.False(Gm._btnBoChon.activeSelf);

            ClickCard(10);
            Engine.Run(1f);
            AssertHand(hand, 10);
            // A single 10 does not beat a sanh, so the client refuses it with a modal and sends
            // nothing.
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Lá bài bạn chọn không hợp lệ", Modal.message.text);
            Assert.Empty(Table.Sent("PLAYER_DANH_BAI"));
            Engine.Click(Modal.yesButton);

            // Clicking 10 again deselects it, leaving 18-21-26 selected.
            foreach (int id in new[] { 10, 18, 21, 26 }) ClickCard(id);
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal(new List<int> { 18, 21, 26 }, Sent("PLAYER_DANH_BAI", 0));
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnBoLuot.activeSelf);

            Push("PLAYER_DANH_BAI", Thrown(1, new[] { 18, 21, 26 }, 2));
            Engine.Run(1f);
            AssertOnTable(18, 21, 26);
            // Played cards leave the hand, and the rest closes up again.
            AssertHand(hand.Except(new[] { 18, 21, 26 }).ToList());
            Assert.Contains("ha_bai", Gm.GetComponent<AudioSource>().Played);
        }

        [Fact]
        public void RuleCheck_ASanhWrapsOnlyAsA23_AndFourOfAKindChopsATwo()
        {
            Open("binh", "cuong");
            int[] hand = { 9, 14, 25, 26, 27, 28, 40, 50, 53, 57 };
            DealThree(hand);
            Push("GAME_PLAYING", Playing(1));

            // K-A-2 does not count as a sanh and is refused.
            foreach (int id in new[] { 50, 53, 57 }) ClickCard(id);  // K-A-2
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal("Lá bài bạn chọn không hợp lệ", Modal.message.text);
            Engine.Click(Modal.yesButton);
            // 50 is clicked off and 9 on, leaving A-2-3, the only way a sanh wraps; it is sent in
            // id order.
            foreach (int id in new[] { 50, 9 }) ClickCard(id);  // A-2-3
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal(new List<int> { 9, 53, 57 }, Sent("PLAYER_DANH_BAI", 0));
            Push("PLAYER_DANH_BAI", Thrown(1, new[] { 9, 53, 57 }, 2));

            Push("PLAYER_BO_LUOT", Skipped(2, 3));
            Push("PLAYER_BO_LUOT", Skipped(3, 2));  // the round is over: binh leads a 2
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 60 }, 1));
            Engine.Run(1f);
            // Against a single 2 the four 7s are suggested, since four of a kind chops a 2.
            AssertHand(new[] { 14, 25, 26, 27, 28, 40, 50 }, 25, 26, 27, 28);  // four 7s suggested
            Engine.Click(Btn(Gm._btnDanhBai));
            Assert.Equal(new List<int> { 25, 26, 27, 28 }, Sent("PLAYER_DANH_BAI", 1));
        }

        [Fact]
        public void SkipTurn_SendsBoLuot_MarksTheSeatAndClearsTheRoundWhenAllOthersSkip()
        {
            Open("binh", "cuong");
            int[] hand = { 10, 14, 18, 21, 26, 33, 38, 45, 50, 60 };
            DealThree(hand);
            Push("GAME_PLAYING", Playing(2));
            Push("PLAYER_DANH_BAI", Thrown(2, new[] { 40 }, 1));
            // A card is selected before skipping; after the skip the whole hand shows lowered
            // again.
            ClickCard(45);
            Engine.Click(Btn(Gm._btnBoLuot));
            Assert.Single(Table.Sent("PLAYER_BO_LUOT"));
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnBoLuot.activeSelf);

            // an's own skip marks seat 0 and leaves the pile as it is.
            Push("PLAYER_BO_LUOT", Skipped(1, 3));
            Engine.Run(1f);
            Assert.True(Gm._players[0].imgBoLuot.gameObject.activeSelf);
            AssertHand(hand);
            AssertOnTable(40);

            // The last other player skips, so binh takes the round; the pay-out rides along in
            // userAffect.
            SFSObject last = Skipped(3, 2);  // binh takes the round and the pay-out shows
            var affect = new SFSArray();
            foreach (var (no, cash) in new[] { (2, 3000.0), (3, -3000.0) })
            {
                SFSObject a = No(no);
                a.PutDouble("userCash", 500000 + cash);
                a.PutDouble("userCashAffect", cash);
                affect.AddSFSObject(a);
            }
            last.PutSFSArray("userAffect", affect);
            Push("PLAYER_BO_LUOT", last);
            // The round ends: the pile is cleared and every skip mark is removed.
            Assert.False(CardObj(40).activeSelf);
            Assert.All(Gm._players, p => Assert.False(p.imgBoLuot.gameObject.activeSelf));
            Assert.Contains(string.Format("+{0:N0}", 3000), Table.Messages());
        }

        [Fact]
        public void TurnTimer_PlaysMyLowestCardOnANewRoundAndSkipsOtherwise()
        {
            Open("binh", "cuong");
            DealThree(new[] { 60, 12, 33, 9, 47, 21, 58, 14, 39, 26 });
            Push("GAME_PLAYING", Playing(1, 2f));
            Assert.InRange(Gm._players[0].progressTimer.fillAmount, 0.09f, 0.1f);  // about 0.1 s of 20 gone
            // The timer then plays the lowest card when leading and skips otherwise.
            PlaysLowestThenSkips();
        }

        [Fact]
        public void Bao1_MarksTheSeatSpeaksAndIsClearedByTheNextDeal()
        {
            Open("binh", "cuong");
            int[] hand = { 10, 14, 18, 21, 26, 33, 38, 45, 50, 60 };
            DealThree(hand);
            // binh, seat 2, warns of one card left.
            Push("PLAYER_BAO_1", No(2));
            Assert.True(Gm._players[1].imgBao1.activeSelf);
            Assert.Contains("bao_1", Gm.GetComponent<AudioSource>().Played);
            // The "Báo 1 lá" bubble appears at binh's seat.
            Assert.Equal(Gm._players[1].transform.position, Table.Bubble("Báo 1 lá").position);

            DealThree(hand);
            // The next deal clears the mark.
            Assert.False(Gm._players[1].imgBao1.activeSelf);
        }

        [Fact]
        public void Result_ShowsCashChangeWinLoseTheOthersCardsExpAndGift()
        {
            Open("binh", "cuong");
            int[] hand = { 10, 14, 18, 21, 26, 33, 38, 45, 50, 60 };
            DealThree(hand);
            Push("GAME_PLAYING", Playing(1));
            Player[] seats = Gm._players;

            CashChange(seats[1], "Chặt heo");
            // Each tuple gives seat, cash change, label and the cards shown face up; the winner
            // shows none.
            Push("GAME_FINISH", Obj("userAffect", Table.Affect((1, 2000, "Nhất", null), (2, -1000, "Thua", new[] { 11, 15 }), (3, -1000, "Thua cóng", new[] { 12, 16, 20 }))));
            Engine.Run(1f);

            Assert.Equal("Nhất", Affect(seats[0]));
            Assert.Equal("Thua cóng", Affect(seats[2]));
            Assert.Contains(string.Format("{0:N0}", -1000), Table.Messages());
            // A win for an plays the "winer" sound.
            Assert.Contains("winer", Gm.GetComponent<AudioSource>().Played);
            Vector3 right = seats[1].transform.position;  // binh's two cards stand face up down his seat
            Assert.Equal(right + new Vector3(0, 0.3f), CardObj(11).transform.position);
            Assert.Equal(right - new Vector3(0, 0.3f), CardObj(15).transform.position);
            Assert.Equal(seats[2].transform.position, CardObj(16).transform.position);  // cuong's three across his
            Assert.False(Gm._btnDanhBai.activeSelf);
            ClickCard(10);
            Engine.Run(1f);
            // After the finish a click on an own card no longer raises it.
            AssertHand(hand);  // the own cards no longer react
            Table.ExpAndGift(Gm.onlineGift);
        }

        [Fact]
        public void Chat_ShowsTextBubblesAndEmoticonsOnTheSendersSeat()
        {
            Table.Start(Config.SFS_ZONE_SAM_LOC);
            SmartFox binh = Table.Seat(1, "binh", "cuong");
            // binh and cuong are seated before an joins, so an gets seat 2.
            Table.Play("an", Config.SFS_ZONE_SAM_LOC, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, 2, 3, 0, P("binh", 1), P("an", 2), P("cuong", 3)));
            Player top = Gm._players[2];
            // With an at seat 2, binh (seat 1) rotates to index 2.
            Assert.Equal("binh", top.UserName);

            // an's own message bubble appears over seat 0.
            Assert.Equal(Gm._players[0].transform.position, Table.Say("Chào cả bàn").position);

            Emote(binh, "Emo_03");
            // The chat animation children follow seat indexes, so child 2 belongs to binh's seat.
            Transform anim = Gm._playerChatAnim.transform.GetChild(2);
            Assert.Equal(top.imgAvatar.transform.position, anim.position);
            Assert.Equal(new[] { "Emo_03" }, anim.GetComponent<Animator>().Triggers);
            // The animator of the own seat gets no trigger.
            Assert.Empty(Gm._playerChatAnim.transform.GetChild(0).GetComponent<Animator>().Triggers);
        }

        [Fact]
        public void Leave_WhileAskedForSamAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            DealThree(new[] { 10, 14, 18, 21, 26, 33, 38, 45, 50, 60 });

            // Asking to leave while the sâm question is open keeps the table scene.
            Table.RegisterLeave();
            Assert.Equal("SamLoc Game", Engine.ActiveScene);

            // The leave takes effect once the game is over.
            FinishAndLeave("GAME_WAIT_PLAYER", SFSObject.NewInstance());
        }
    }
}
