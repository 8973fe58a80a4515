/*
 * Drives the Mậu binh table scene end to end against a scripted game server: each test opens the
 * table, pushes server extension responses built here as SFSObjects, advances the engine clock and
 * then checks the scene's GameManager fields, seats and cards. Card ids follow one encoding, C,
 * and CardObj maps each id back onto the manager's 52 card objects, so every position and
 * visibility check depends on both agreeing. Hand is the shared 13-card deal used by most tests.
 * Tests that need a dealt hand push GAME_STATE first and then GAME_START, because Deal only sends
 * the cards and the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.MauBinh;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Mậu binh: the "MauBinh Game" table, reached from the start as a user does; the test plays the game server.
    public class MauBinhTests
    {
        /// <summary>
        /// Looked up on every access rather than cached, so after a reload or reconnect it always
        /// returns the manager in the current scene.
        /// </summary>
        static GameManager Gm { get { return Table.Find<GameManager>(); } }

        /// <summary>
        /// The own user is "an"; the names passed become the other players already in the room.
        /// </summary>
        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_MAU_BINH, others); }

        // Card id of value v (2..14, 14 the ace), k-th of its four (k 0..3).
        static int C(int v, int k = 0) { return 4 * v - 3 + k; }

        /// <summary>
        /// Builds a seat entry with the two flags the table reads: ready decides whether the seat
        /// counts as playing, and confirm decides whether its arrangement is locked. Both are
        /// written even when they keep their default values.
        /// </summary>
        static SFSObject P(string user, bool isReady = true, bool isConfirm = false)
        {
            return Put(PlayerObject(user, 0), "isReady", isReady, "isConfirm", isConfirm);
        }

        /// <summary>
        /// The three zero arguments leave the state's other numbers at zero. Players are listed in
        /// seat order, and the first one is always "an".
        /// </summary>
        static SFSObject State(GameState state, params SFSObject[] players)
        {
            return StateObject((int)state, 0, 0, 0, players);
        }

        /// <summary>
        /// A shown hand for one seat; with tenMauBinh left null the key is simply absent, which is
        /// how the binh lủng message arrives.
        /// </summary>
        static SFSObject Cards(string user, int[] cards, string tenMauBinh = null)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutUtfString("userName", user);
            s.PutIntArray("cardInHand", cards);
            if (tenMauBinh != null) s.PutUtfString("tenMauBinh", tenMauBinh);
            return s;
        }

        /// <summary>
        /// Carries only userName; used both as server replies and as the per-player entries of
        /// compare and finish arrays.
        /// </summary>
        static SFSObject Named(string user)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutUtfString("userName", user);
            return s;
        }

        // GAME_START: my 13 cards, 60 s to arrange them.
        static void Deal(int[] hand)
        {
            SFSObject s = SFSObject.NewInstance();
            s.PutIntArray("cardInHand", hand);
            // 60 s with a 1.1 s run afterwards means the clock reads "59", as Deal_ checks.
            s.PutFloat("timeRemain", 60f);
            Push("GAME_START", s);
            // The run lets the deal's card moves and the first timer tick finish before any
            // assertion.
            Engine.Run(1.1f);
        }

        // A table of three, all ready, that has just been dealt.
        static void DealThree(int[] hand)
        {
            // All three are ready, so all three are dealt in; with a seat not ready that seat
            // would show no card back.
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an"), P("binh"), P("cuong")));
            Deal(hand);
        }

        // Row 1: 4 6 8 (mậu thầu), row 2: 7 7 7 J Q (sám cô), row 3: K K 9 9 2 (thú); no five of a suit.
        static readonly int[] Hand = { C(4), C(6, 1), C(8, 2), C(7), C(7, 1), C(7, 2), C(11, 3), C(12), C(13, 1), C(13, 2), C(9, 3), C(9), C(2, 1) };

        /// <summary>
        /// Ids start at 5 (C(2,0) = 4·2−3 = 5), so id 5 is _cards[0] and the last id, C(14,3) = 56,
        /// is _cards[51].
        /// </summary>
        static GameObject CardObj(int id) { return Gm._cards[id - 5]; }
        /// <summary>
        /// Clicks the card where it lies in world space; this only hits the card while it is active
        /// and placed.
        /// </summary>
        static void Tap(int id) { Engine.Click((Vector2)CardObj(id).transform.position); }
        /// <summary>
        /// Selection shows as the card's border being active, not as a moved card.
        /// </summary>
        static bool Selected(int id) { return CardObj(id).GetComponent<Card>().Border.gameObject.activeSelf; }
        static string Text(GameObject holder, int i) { return holder.transform.GetChild(i).GetComponent<Text>().text; }
        /// <summary>
        /// The first three labels are rows 1–3; the fourth holds the binh lủng warning, empty while
        /// the order is legal.
        /// </summary>
        static string[] Labels() { return Enumerable.Range(0, 4).Select(i => Text(Gm._txtBo3ChiArray, i)).ToArray(); }
        /// <summary>
        /// Order: confirm (sổ bài), swap rows 2 and 3 (đổi chi), suggestion (xếp bài), unconfirm
        /// (xếp lại), ready.
        /// </summary>
        static bool[] Buttons() { return new[] { Gm._btnSoBai, Gm._btnDoiChi, Gm._btnXepBai, Gm._btnXepLai, Gm._btnReady }.Select(b => b.activeSelf).ToArray(); }

        // The own hand lies in the frame's 13 slots in its order, scale 0.7.
        static void AssertFrame(IList<int> hand)
        {
            // Order matters: index i of the hand must sit in slot i of the frame, so rows are read
            // as slots 0–2, 3–7 and 8–12.
            Assert.Equal(hand, Gm._cardInHand);
            for (int i = 0; i < 13; i++)
            {
                Assert.True(CardObj(hand[i]).activeSelf);
                // Checks each card against the frame child itself, so the test does not depend on
                // where the frame sits.
                Assert.Equal(Gm._khungLaBai.transform.GetChild(i).position, CardObj(hand[i]).transform.position);
                Assert.Equal(0.7f, CardObj(hand[i]).transform.localScale.x, 3);
            }
        }

        // A shown hand of 13 in rows of 3, 5 and 5 around x0, from y0 down, 1 unit apart (seats 1 to 3).
        static void AssertRows(int[] cards, float x0, float y0)
        {
            for (int i = 0; i < 13; i++)
            {
                // Example: i = 2 → row 0; i = 3 → row 1; i = 8 → row 2.
                int row = i < 3 ? 0 : i < 8 ? 1 : 2;
                // The three-card row uses columns 1–3 so that it is centred over the five-card
                // rows; i = 5 gives col 2, x = x0, y = y0 − 1.
                int col = i < 3 ? i + 1 : (i - 3) % 5;
                Assert.True(CardObj(cards[i]).activeSelf);
                // Rows step down by exactly 1 unit and columns by 1 unit.
                Assert.Equal(new Vector3(x0 - 2 + col, y0 - row), CardObj(cards[i]).transform.position);
            }
        }

        [Fact]
        public void OpenTable_LoadsTheStateAndReloadsItAfterAReconnect()
        {
            Open("binh", "cuong", "dung");
            Assert.Equal("MauBinh Game", Engine.ActiveScene);
            // The table sends exactly one enter request, and it is for room 1, the room Open
            // joins.
            Assert.Equal(1, Table.Sent("PLAYER_ENTER_ROOM").Single().Room.Id);
            Assert.Equal(52, Gm._deck.transform.childCount);
            Assert.Equal("card 1", Gm._cards[0].name);
            // The last object carries card number 56, matching C(14, 3), so the object order lines
            // up with the id encoding.
            Assert.Equal(56, Gm._cards[51].GetComponent<Card>().cardNumber);
            Assert.All(Gm._cards, c => Assert.False(c.activeSelf));

            // Comparing: binh has a mậu binh, cuong is binh lủng; their hands stay shown.
            int[] rong = Enumerable.Range(2, 13).Select(v => C(v, v % 4)).ToArray();
            // Every value from 2 to 14 appears once, but the suits are shifted by one against
            // rong, so both hands hold 13 distinct cards.
            int[] lung = Enumerable.Range(2, 13).Select(v => C(v, (v + 1) % 4)).ToArray();
            SFSObject binh = P("binh"), cuong = P("cuong");
            binh.PutIntArray("cardInHand", rong);
            binh.PutUtfString("tenMauBinh", "Sảnh rồng");
            cuong.PutIntArray("cardInHand", lung);
            Push("GAME_STATE", State(GameState.DANG_CHOI, P("an"), binh, cuong, P("dung")));
            Engine.Run(0.5f);

            Player[] seats = Gm._players;
            // Table name, room and stake are formatted with the current culture's group separator,
            // as the assertion's own Format call does.
            Assert.Equal(string.Format("Mậu binh - B1 - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "Cường Lê", "Dũng Phạm" }, seats.Select(p => p.DisplayName));
            AssertRows(rong, 4.5f, 1.4f);
            Assert.Equal("Sảnh rồng", Text(Gm._txtTenChiArray, 1));
            AssertRows(lung, 0f, 4f);
            Assert.Equal("Binh lủng", Text(Gm._txtBinhLungArray, 2));
            Engine.Click(Btn("btnNapTien"));  // the table's own buttons: top-up by the state's SMS, screenshot
            Assert.Contains("sms:8785?body=NAP an", Application.OpenedUrls);
            Engine.Click(Btn("btnCamera"));
            Assert.StartsWith("MauBinh_", Table.Find<CaptureScreen>().filename);

            // The connection comes back: the table asks again; a new game is being arranged, mine already confirmed.
            Reconnect();
            // One card of each value from 2 to 14: 2 3 4 in row 1, 5–9 and 10–A as rows 2 and 3.
            // The suits are mixed, so the three-card row is still only mậu thầu.
            int[] mine = Enumerable.Range(2, 13).Select(v => C(v, (v + 2) % 4)).ToArray();
            SFSObject state = State(GameState.BAT_DAU, P("an", true, true), P("binh"), P("cuong"), P("dung", false));
            state.PutIntArray("cardInHand", mine);
            state.PutFloat("timeRemain", 30f);
            Push("GAME_STATE", state);
            Engine.Run(1.1f);

            // The reloaded state replaces the shown hands and names of the earlier game, so the
            // old cards and texts are cleared.
            Assert.False(CardObj(rong[0]).activeSelf);
            Assert.Equal("", Text(Gm._txtTenChiArray, 1));
            Assert.Equal("", Text(Gm._txtBinhLungArray, 2));
            AssertFrame(mine);
            Assert.Equal(new[] { "Chi 1: Mậu thầu", "Chi 2: Sảnh", "Chi 3: Sảnh", "" }, Labels());
            Assert.Equal(new[] { false, false, false, true, false }, Buttons());
            // Backs show for binh and cuong, who are ready and dealt in; none show for dung, who
            // is not ready, or for my own seat.
            Assert.Equal(new[] { false, true, true, false }, seats.Select(p => p.cardBack.activeSelf));
            // 30 s remaining less the 1.1 s run reads "29".
            Assert.Equal("29", Gm._txtTimesRemain.text);
        }

        [Fact]
        public void OthersJoinAndLeave_ASeatLeftDuringAGameIsClearedWhenTheNextOneWaits()
        {
            SmartFox me = Open("binh", "cuong");
            SFSObject state = State(GameState.BAT_DAU, P("an"), P("binh"), P("cuong"));
            state.PutIntArray("cardInHand", Hand);
            state.PutFloat("timeRemain", 30f);
            Push("GAME_STATE", state);
            // The seat objects are kept so that they can be checked after their players change.
            Player binh = Gm._players[1], cuong = Gm._players[2], dung = Gm._players[3];

            Leave("cuong");
            Table.Seat(1, "dung");
            // dung is seated through another connection; the active connection is pointed back at
            // mine so that the table goes on as "an".
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Assert.Equal("cuong", cuong.UserName);  // cuong played: his seat stays until the game ends
            Assert.Equal("Dũng Phạm", dung.DisplayName);
            // Child 0 of a seat is the occupied view; child 1, checked below, is the empty view.
            Assert.True(dung.transform.GetChild(0).gameObject.activeSelf);

            Push("GAME_WAITING", SFSObject.NewInstance());
            Engine.Run(1.1f);
            // GAME_WAITING is where seats held for players who left mid-game are cleared, and card
            // backs are reset.
            Assert.Equal("", cuong.UserName);
            Assert.False(cuong.transform.GetChild(0).gameObject.activeSelf);
            Assert.False(binh.cardBack.activeSelf);
            Assert.True(Gm._btnReady.activeSelf);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);

            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", binh.UserName);  // no game running: cleared at once
            Assert.True(binh.transform.GetChild(1).gameObject.activeSelf);

            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            // The wait-for-players text replaces the ready button.
            Waiting(Gm._txtWaitPlayer, Gm._btnReady);

            Leave("an");  // put out myself
            Engine.Run(1f);
            Assert.Equal("MauBinh Game", Engine.ActiveScene);
            // Leaving by myself goes back to the lobby only after a delay: the table is still
            // there after 1 s and gone after 3.5 s.
            Engine.Run(2.5f);
            Assert.Equal("Syrevia Lobby", Engine.ActiveScene);
        }

        [Fact]
        public void OthersJoinAndLeave_OneWhoLeftDuringAGameComesBackToHisOwnSeat()
        {
            Open("binh", "cuong");
            Push("GAME_STATE", State(GameState.BAT_DAU, P("an"), P("binh", false), P("cuong")));
            Leave("binh");  // not playing: his seat is cleared at once
            Leave("cuong");
            Engine.Run(0.5f);
            // Rejoining room 1 as cuong while the game is still arranging.
            Server.JoinRoom(ServerUser("cuong"), Server.GetRoom(Zone, 1));
            Engine.Run(0.5f);
            // cuong gets seat 2 back, and binh's cleared seat 1 stays empty.
            Assert.Equal(new[] { "an", "", "cuong", "" }, Gm._players.Select(p => p.UserName));
        }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeat()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an", false), P("binh")));
            Engine.Run(1.1f);
            // The shared helper clicks ready and checks what the server's reply does to the button
            // and to my seat, starting from not ready.
            ToggleReady(Gm._btnReady, Gm._players[0]);
        }

        [Fact]
        public void Deal_LaysMyThirteenCardsInTheFrameAndTheReadyOthersBacks()
        {
            Open("binh", "cuong");
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an"), P("binh"), P("cuong", false)));
            Deal(Hand);

            AssertFrame(Hand);
            // Only my 13 cards are active; the other 39 stay hidden.
            Assert.Equal(39, Gm._cards.Count(c => !c.activeSelf));
            Assert.True(Gm._khungLaBai.activeSelf);
            // cuong is not ready, so he gets no card back.
            Assert.Equal(new[] { false, true, false, false }, Gm._players.Select(p => p.cardBack.activeSelf));
            // While arranging, confirm, swap and suggest are offered; unconfirm and ready are not.
            Assert.Equal(new[] { true, true, true, false, false }, Buttons());
            Assert.Equal(new[] { "", "", "", "Binh lủng" }, Labels());  // thú in row 2 beats the sám cô in row 3
            Assert.Equal("59", Gm._txtTimesRemain.text);
            Assert.Contains("chia_bai", Gm.GetComponent<AudioSource>().Played);

            Reconnect();  // a reload while arranging: the timer still counts down once, 2 s in 2 s
            SFSObject state = State(GameState.BAT_DAU, P("an"), P("binh"), P("cuong", false));
            state.PutIntArray("cardInHand", Hand);
            state.PutFloat("timeRemain", 50f);
            Push("GAME_STATE", state);
            Engine.Run(2f);
            // 50 s less 2 s reads "48", not 46, so the reload must not start a second countdown.
            Assert.Equal("48", Gm._txtTimesRemain.text);
        }

        [Fact]
        public void Arrange_SwapsTappedCardsAndRowsAndTakesTheSuggestion()
        {
            Open("binh", "cuong");
            DealThree(Hand);

            Tap(C(7, 2));  // a tapped card is selected; tapped again it is not
            Assert.True(Selected(C(7, 2)));
            Tap(C(7, 2));
            Assert.False(Selected(C(7, 2)));

            Tap(C(7, 2));  // the third 7 and the 2 change places: đôi 7 in row 2, thú in row 3
            Tap(C(2, 1));
            Engine.Run(1f);
            // Hand[5] is C(7,2) and Hand[12] is C(2,1); the swap exchanges exactly those two
            // slots.
            List<int> swapped = Hand.ToList();
            swapped[5] = C(2, 1);
            swapped[12] = C(7, 2);
            AssertFrame(swapped);
            Assert.False(Selected(C(7, 2)) || Selected(C(2, 1)));
            Assert.Equal(new[] { "Chi 1: Mậu thầu", "Chi 2: Đôi", "Chi 3: Thú", "" }, Labels());

            Engine.Click(Btn(Gm._btnDoiChi));
            Engine.Run(1f);
            // Rows 2 and 3 trade places: slots 0–2 stay, 8–12 move to 3–7 and 3–7 move to 8–12.
            // Thú then lies over đôi.
            AssertFrame(swapped.Take(3).Concat(swapped.Skip(8)).Concat(swapped.Skip(3).Take(5)).ToList());
            Assert.Equal(new[] { "", "", "", "Binh lủng" }, Labels());

            // The suggestion: the strongest five (cù lũ 7 over 9) last, đôi K next, the best three of the rest first.
            Engine.Click(Btn(Gm._btnXepBai));
            Engine.Run(1f);
            Assert.Equal(new[] { "Chi 1: Mậu thầu", "Chi 2: Đôi", "Chi 3: Cù lũ", "" }, Labels());
            // Q J 8: the highest cards left after the five and the pair have been taken.
            Assert.Equal(new[] { C(12), C(11, 3), C(8, 2) }, Gm._cardInHand.Take(3));
            // The three 7s, highest suit first, then the two 9s.
            Assert.Equal(new[] { C(7, 2), C(7, 1), C(7), C(9, 3), C(9) }, Gm._cardInHand.Skip(8));
            AssertFrame(Gm._cardInHand.ToList());
        }

        // The comparison of rows: type first, then the cards, groups before kickers, the ace low in A-2-3-4-5.
        [Fact]
        public void RuleCheck_RowsCompareByTypeThenByTheirGroupsAndKickers()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an"), P("binh")));

            // Đôi K with an ace over đôi K with Q J 9: the 3-card row is stronger, binh lủng; with a 3 instead it is not.
            Deal(new[] { C(13), C(13, 1), C(14), C(13, 2), C(13, 3), C(12), C(11), C(9), C(5), C(5, 1), C(5, 2), C(2), C(3) });
            // Row 1 K K A against row 2 K K Q J 9: the same pair, and the ace beats the Q as the
            // first kicker.
            Assert.Equal("Binh lủng", Labels()[3]);
            Tap(C(14));
            // Swaps the ace into row 3 and the 3 into row 1: K K 3 now loses to K K Q and row 3
            // becomes 5 5 5 2 A.
            Tap(C(3));
            Assert.Equal(new[] { "Chi 1: Đôi", "Chi 2: Đôi", "Chi 3: Sám cô", "" }, Labels());

            // Cù lũ against cù lũ: the three decide (9 9 9 2 2 over 3 3 3 A A).
            Deal(new[] { C(4), C(6), C(8), C(9), C(9, 1), C(9, 2), C(2), C(2, 1), C(3), C(3, 1), C(3, 2), C(14), C(14, 1) });
            // Row 2 holds three 9s and row 3 holds three 3s; the aces paired with the 3s do not
            // help.
            Assert.Equal("Binh lủng", Labels()[3]);
            Engine.Click(Btn(Gm._btnDoiChi));
            Assert.Equal(new[] { "Chi 1: Mậu thầu", "Chi 2: Cù lũ", "Chi 3: Cù lũ", "" }, Labels());

            // Thú against thú: the higher pair decides before the kicker (Q Q 3 3 2 over J J 10 10 A).
            Deal(new[] { C(4), C(6), C(8), C(11), C(11, 1), C(10), C(10, 1), C(14), C(12), C(12, 1), C(3), C(3, 1), C(2) });
            // Row 3 Q Q 3 3 2 beats row 2 J J 10 10 A, so the order is legal; swapping the rows
            // makes it binh lủng.
            Assert.Equal(new[] { "Chi 1: Mậu thầu", "Chi 2: Thú", "Chi 3: Thú", "" }, Labels());
            Engine.Click(Btn(Gm._btnDoiChi));
            Assert.Equal("Binh lủng", Labels()[3]);

            // Sảnh A-2-3-4-5 is the lowest: under 2-3-4-5-6.
            Deal(new[] { C(8), C(8, 1), C(9), C(14), C(2), C(3), C(4), C(5, 1), C(2, 1), C(3, 1), C(4, 1), C(5, 2), C(6) });
            // Row 2 is A-2-3-4-5 and row 3 is 2-3-4-5-6; swapping puts the lower straight last.
            Assert.Equal(new[] { "Chi 1: Đôi", "Chi 2: Sảnh", "Chi 3: Sảnh", "" }, Labels());
            Engine.Click(Btn(Gm._btnDoiChi));
            Assert.Equal("Binh lủng", Labels()[3]);
        }

        [Fact]
        public void Confirm_SendsTheSortedArrangementLocksItAndUnconfirmFreesIt()
        {
            Open("binh", "cuong");
            // The server echoes the confirming user's name, which the table reads to mark that
            // seat.
            Table.Reply("PLAYER_CONFIRM", call => Named(call.Sender.Name));
            Table.Reply("PLAYER_UNCONFIRM", call => Named(call.Sender.Name));
            DealThree(Hand);

            Engine.Click(Btn(Gm._btnSoBai));
            // The arrangement is sorted per row before it is sent: rows stay in place, groups come
            // before kickers and values descend. Equal values come highest id first, e.g. C(7,2),
            // C(7,1), C(7).
            int[] sorted = { C(8, 2), C(6, 1), C(4), C(7, 2), C(7, 1), C(7), C(12), C(11, 3), C(13, 2), C(13, 1), C(9, 3), C(9), C(2, 1) };
            Assert.Equal(sorted, Table.Sent("PLAYER_CONFIRM")[0].Params.GetIntArray("cardInHand"));
            Engine.Run(1f);
            AssertFrame(sorted);
            // Only the unconfirm button is left while confirmed.
            Assert.Equal(new[] { false, false, false, true, false }, Buttons());
            Assert.True(Gm._players[0].IsConfirm);
            Tap(C(8, 2));  // confirmed: the cards do not move
            Tap(C(11, 3));
            Engine.Run(1f);
            AssertFrame(sorted);

            Engine.Click(Btn(Gm._btnXepLai));
            Engine.Run(0.1f);
            // A single click sends exactly one unconfirm request.
            Assert.Single(Table.Sent("PLAYER_UNCONFIRM"));
            Assert.Equal(new[] { true, true, true, false, false }, Buttons());
            Assert.False(Gm._players[0].IsConfirm);

            Push("PLAYER_CONFIRM", Named("binh"));
            // Another player's confirm marks only his own seat.
            Assert.True(Gm._players[1].IsConfirm);
        }

        [Fact]
        public void Compare_LaysEachRowOutPerSeatWithItsNameAndCashAndKeepsBinhLungAndMauBinhShown()
        {
            Open("binh", "cuong", "dung");
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an"), P("binh"), P("cuong"), P("dung")));
            Deal(Hand);
            Push("GAME_PLAYING", SFSObject.NewInstance());
            // Comparison starts: the arranging frame, buttons, labels, timer and card backs are
            // all cleared.
            Assert.All(Hand, id => Assert.False(CardObj(id).activeSelf));
            Assert.False(Gm._khungLaBai.activeSelf);
            Assert.Equal(new[] { false, false, false, false, false }, Buttons());
            Assert.Equal(new[] { "", "", "", "" }, Labels());
            Assert.Equal("", Gm._txtTimesRemain.text);
            Assert.All(Gm._players, p => Assert.False(p.cardBack.activeSelf));

            // The ids 5–56 are every card; removing my hand leaves 39, from which disjoint hands
            // are cut for the other seats.
            int[] rest = Enumerable.Range(5, 52).Except(Hand).ToArray();
            // other is the three-card row binh shows in the comparison.
            int[] lung = rest.Take(13).ToArray(), rong = rest.Skip(13).Take(13).ToArray(), other = rest.Skip(26).Take(3).ToArray();
            Push("PLAYER_BINH_LUNG", Cards("cuong", lung));
            Push("PLAYER_MAU_BINH", Cards("dung", rong, "Sảnh rồng"));
            AssertRows(lung, 0f, 4f);
            Assert.Equal("Binh lủng", Text(Gm._txtBinhLungArray, 2));
            AssertRows(rong, -4.5f, 1.4f);
            Assert.Equal("Sảnh rồng", Text(Gm._txtTenChiArray, 3));

            var rows = new SFSArray();
            // cuong sends no row, only cash, because his hand is already shown as binh lủng.
            foreach (var (user, cards, ten, cash) in new[] { ("an", Hand.Take(3).ToArray(), "Mậu thầu", 2000.0), ("binh", other, "Mậu thầu", -1000.0), ("cuong", null, null, -1000.0) })
            {
                SFSObject r = Named(user);
                if (cards != null) { r.PutIntArray("cardThrow", cards); r.PutUtfString("tenChi", ten); }
                r.PutDouble("userCashAffect", cash);
                rows.AddSFSObject(r);
            }
            SFSObject compare = SFSObject.NewInstance();
            compare.PutSFSArray("playerInGame", rows);
            Push("PLAYER_COMPARE", compare);

            Tap(Hand[0]);  // the own cards shown in the row are no longer arranged
            Tap(Hand[2]);
            Engine.Run(1f);
            // My row 1 is laid out 1.66 apart around x = 0 at y = −3, scale 0.7; the taps no
            // longer select or swap them.
            Assert.Equal(new Vector3(-1.66f, -3f), CardObj(Hand[0]).transform.position);
            Assert.Equal(new Vector3(1.66f, -3f), CardObj(Hand[2]).transform.position);
            Assert.Equal(0.7f, CardObj(Hand[0]).transform.localScale.x, 3);
            // binh's row starts around seat 1, at x = 2.7 and y = 0.4.
            Assert.Equal(new Vector3(2.7f, 0.4f), CardObj(other[0]).transform.position);
            Assert.Equal("Mậu thầu", Text(Gm._txtTenChiArray, 0));
            Assert.Equal(new Vector3(0f, -3f), Gm._txtTenChiArray.transform.GetChild(0).position);
            Assert.Contains(string.Format("+{0:N0}", 2000), Table.Messages());
            // Two seats lose 1,000, so the same text appears twice.
            Assert.Equal(2, Table.Messages().Count(m => m == string.Format("{0:N0}", -1000)));
            Assert.Contains("ha_bai", Gm.GetComponent<AudioSource>().Played);
            Assert.Contains("winer", Gm.GetComponent<AudioSource>().Played);

            Engine.Run(4f);  // the row is taken away; the shown hands stay while the game runs
            // After the 4 s the compared row and its name are gone, but the hands that were shown
            // earlier stay.
            Assert.False(CardObj(Hand[0]).activeSelf || CardObj(other[0]).activeSelf);
            Assert.Equal("", Text(Gm._txtTenChiArray, 0));
            Assert.True(CardObj(lung[0]).activeSelf && CardObj(rong[0]).activeSelf);

            SFSObject finish = SFSObject.NewInstance();
            finish.PutSFSArray("userAffect", new SFSArray());
            Push("GAME_FINISH", finish);
            // GAME_FINISH clears those shown hands and the binh lủng text.
            Assert.False(CardObj(lung[0]).activeSelf || CardObj(rong[0]).activeSelf);
            Assert.Equal("", Text(Gm._txtBinhLungArray, 2));
        }

        [Fact]
        public void Result_ShowsThePanelRowsPerPlayerTheCashAndTheSound()
        {
            Open("binh", "cuong");
            DealThree(Hand);
            Push("GAME_PLAYING", SFSObject.NewInstance());

            var affect = new SFSArray();
            foreach (var (user, cash, msg) in new[] { ("binh", 2000.0, "Thắng 2 chi"), ("an", -1500.0, "Thua 3 chi"), ("cuong", -500.0, "Thua 1 chi") })
            {
                SFSObject a = Named(user);
                // Each player's new cash is 500,000 plus the change, e.g. an: 500,000 − 1,500 =
                // 498,500.
                a.PutDouble("userCash", 500000 + cash);
                a.PutDouble("userCashAffect", cash);
                a.PutUtfString("userMessageAffect", msg);
                affect.AddSFSObject(a);
            }
            SFSObject finish = SFSObject.NewInstance();
            finish.PutSFSArray("userAffect", affect);
            Push("GAME_FINISH", finish);
            Engine.Run(1f);

            Assert.True(Gm._resultPanel.activeSelf);
            // Result rows sit under the panel's first child in its second child; each row has
            // three texts: name, change, message.
            Transform rows = Gm._resultPanel.transform.GetChild(0).GetChild(1);
            Func<int, string[]> row = i => Enumerable.Range(0, 3).Select(k => rows.GetChild(i).GetChild(k).GetComponent<Text>().text).ToArray();
            Assert.Equal(new[] { "Bình Trần", string.Format("{0:N0}", 2000), "Thắng 2 chi" }, row(0));
            Assert.Equal(new[] { "An Nguyễn", string.Format("{0:N0}", -1500), "Thua 3 chi" }, row(1));
            // Rows follow the order of userAffect; with three players the fourth row stays empty.
            Assert.Equal(new[] { "", "", "" }, row(3));
            Assert.Equal(string.Format("{0:N0}", 498500), Gm._players[0].txtCash.text);
            Assert.Equal(string.Format("{0:N0}", 502000), Gm._players[1].txtCash.text);
            Assert.Contains(string.Format("+{0:N0}", 2000), Table.Messages());
            Assert.Contains("lose", Gm.GetComponent<AudioSource>().Played);

            // The panel closes by itself after about 4 s.
            Engine.Run(4.1f);
            Assert.False(Gm._resultPanel.activeSelf);
        }

        [Fact]
        public void Notices_CashExpGiftAndServerMessages_AndChatBubblesOnTheSendersSeat()
        {
            // Started and joined step by step here so that binh holds his own connection for the
            // emote below.
            Table.Start(Config.SFS_ZONE_MAU_BINH);
            SmartFox binh = Table.Seat(1, "binh");
            Table.Play("an", Config.SFS_ZONE_MAU_BINH, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, P("an"), P("binh")));

            SFSObject message = SFSObject.NewInstance();
            message.PutUtfString("title", "Thông báo");
            message.PutUtfString("message", "Bàn sắp đóng");
            Push("SYREVIA_MESSAGE", message);
            Assert.Equal("Bàn sắp đóng", Modal.message.text);
            Assert.Equal("Đóng", Modal.yesButtonText.text);
            // The modal has to be closed before the next notice can be read from it.
            Engine.Click(Modal.yesButton);

            SFSObject cash = Named("an");
            cash.PutDouble("userCash", 505000);
            cash.PutUtfString("userMessageAffect", "Bạn được tặng 5.000");
            Push("PLAYER_CHANGE_CASH", cash);
            Engine.Run(1f);
            Assert.Equal("Bạn được tặng 5.000", Modal.message.text);
            Assert.Equal(string.Format("{0:N0}", 505000), Gm._players[0].txtCash.text);

            ExpAndGift(Gm.onlineGift);
            // A chat bubble for my own line is placed on my seat, seat 0.
            Assert.Equal(Gm._players[0].transform.position, Say("Chào cả bàn").position);

            Emote(binh, "Emo_03");
            // Child 1 of the chat animation holder is the one for seat 1, binh's.
            Transform anim = Gm._playerChatAnim.transform.GetChild(1);
            Assert.Equal(Gm._players[1].transform.position, anim.position);
            Assert.Equal(new[] { "Emo_03" }, anim.GetComponent<Animator>().Triggers);
        }

        [Fact]
        public void Leave_WhileArrangingAsksAndLeavesAtTheEndOfTheGame()
        {
            Open("binh", "cuong");
            DealThree(Hand);

            // Asks to leave while the game runs; the table stays open until the game ends.
            RegisterLeave();
            Assert.Equal("MauBinh Game", Engine.ActiveScene);
            FinishAndLeave("GAME_WAITING", SFSObject.NewInstance());
        }
    }
}
