/*
 * Plays the Chắn table end to end through the same Table harness. Tests push server commands and
 * check the GameManager's cards (ListCards, indexed by card id), its seats (ListPlayers), buttons
 * and dialogs, or they click and check what was sent. State builds a waiting or running state with
 * the gà and hint options and three cước titles. Playing puts the three players into a game under
 * way. Load opens the table and pushes such a game in one step. Result expects a load in
 * WAIT_RESULT with the Won lists, because it first waits for the cước list to open. Card positions
 * are compared only after Engine.Run has let the moves finish.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Chan;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Chắn: the "Chan Game" table, reached from the start as a user does; the test plays the game server.
    // Cards 0..99: kind CardId / 4 in CARD_NAME order (0 chi chi, 1 nhị văn, 2 nhị vạn, 3 nhị sách, 4 tam văn, ...).
    public class ChanTests
    {
        /// <summary>
        /// Read through Find on every access rather than stored, so it follows the GameManager of
        /// the current scene.
        /// </summary>
        static GameManager Gm { get { return Find<GameManager>(); } }
        /// <summary>
        /// The local hand. 9 is the card the eat hint picks, 16, 17 and 18 form the chíu set, and
        /// 30 is thrown or won with.
        /// </summary>
        static readonly int[] Hand = { 4, 9, 16, 17, 18, 30 };

        static SmartFox Open(params string[] others) { return Table.Open(Config.SFS_ZONE_CHAN, others); }

        /// <summary>
        /// left holds the eaten cards and right the open row. cardLeftChiu is always empty here.
        /// </summary>
        static SFSObject P(string user, int no, bool ready = true, int[] left = null, int[] right = null)
        {
            return Put(PlayerObject(user, no), "isReady", ready, "cardLeft", left ?? new int[0], "cardLeftChiu", new int[0], "cardRight", right ?? new int[0]);
        }

        // Nuôi gà and gợi ý; the cước list: xuông thường, chì (up to 2), thiên ù.
        static SFSObject State(GameState state, params SFSObject[] players)
        {
            // The player count is taken from the entries passed in, while noPlayer and the banker
            // stay 0.
            SFSObject s = StateObject((int)state, 0, players.Length, 0, players);
            s.PutUtfStringArray("listCuocTitle", new[] { "Xuông thường", "Chì", "Thiên ù" });
            // CoGa and HuongDan show up as "nuôi gà, gợi ý" in the table info, and gopGa 1500
            // shows as "$1.5K". listCuocMaxCount 1, 2, 1 lets Chì be chosen twice, as Declare
            // tests.
            return Put(s, "CoGa", true, "HuongDan", true, "gopGa", 1500.0, "listCuocId", new[] { 0, 1, 2 }, "listCuocMaxCount", new[] { 1, 2, 1 }, "listCuocOrder", new[] { 0, 1, 2 });
        }

        // A game under way: "an" 0 (holding Hand), "binh" 1, "cuong" 2; binh's last card 8 lies open.
        static SFSObject Playing(PLAYER_STATE ps, int current, params object[] more)
        {
            // Only an's entry gets cardInHand. binh's open card 8 equals turningCard 8, the card
            // that is up for taking.
            SFSObject s = State(GameState.PLAYING, Put(P("an", 0), "cardInHand", Hand), P("binh", 1, true, new[] { 40, 41 }, new[] { 8 }), P("cuong", 2));
            // Extra key and value pairs in "more", such as Won, are added last, so they can
            // override the earlier keys.
            return Put(Put(s, "playerState", (int)ps, "currentPlayer", current, "turningCard", 8, "timeRemain", 20f, "cardsRemain", 23), more);
        }

        /// <summary>
        /// The world position of a card object, used to check where layout placed it.
        /// </summary>
        static Vector3 Pos(int card) { return Gm.ListCards[card].transform.position; }
        static Card CardOf(int card) { return Gm.ListCards[card].GetComponent<Card>(); }
        /// <summary>
        /// Shown is true only if every object given is active.
        /// </summary>
        static bool Shown(params GameObject[] g) { return g.All(x => x.activeSelf); }

        [Fact]
        public void OpenTable_LoadsTheGameUnderWayAndAgainAfterAReconnect()
        {
            Open("binh", "cuong");
            Assert.Equal("Chan Game", Engine.ActiveScene);
            Assert.Single(Sent("PLAYER_ENTER_ROOM"));
            // Round 0 loads the game. Round 1 loads it again after a reconnect, with binh's row
            // one card longer.
            for (int round = 0; round < 2; round++)
            {
                SFSObject state = Playing(PLAYER_STATE.GET, 0);
                // The entry is cast back to SFSObject so that Put can replace its cardRight.
                if (round == 1) Put((SFSObject)state.GetSFSArray("playerInGame").GetSFSObject(1), "cardRight", new[] { 8, 12 });  // binh drew 12 meanwhile
                Push("GAME_STATE", state);
                Engine.Run(1.5f);
                Assert.Equal("Cược: $1K", Gm._txtGameCash.text);
                Assert.Equal("Bàn: 1 [nuôi gà, gợi ý ]", Gm._txtTableInf.text);
                Assert.Equal("$1.5K", Gm._txtGa.text);
                Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "", "Cường Lê" }, Gm.ListPlayers.Select(p => p.DisplayName));
                Assert.All(Hand, c => Assert.Equal(Gm.ListPlayers[0].transform.position, Pos(c)));
                // The second card of binh's eaten pair sits 0.68 below the first.
                Assert.Equal(new Vector3(2.8f, 1.7f - 0.68f), Pos(41));  // binh's eaten pair, his open card beside
                // 12 sits one step of 0.65 to the left of his open card at x 5.2.
                if (round == 1) Assert.Equal(new Vector3(5.2f - 0.65f, 1.7f), Pos(12));  // one step beside his open card
                Assert.True(Shown(Gm._btnAnBai, Gm._btnBocBai, Gm._txtCardRemain.gameObject));
                Assert.Equal("23", Gm._txtCardRemain.text);
                // One item is built for each of the three listCuocTitle entries.
                Assert.Equal(3, Find<XuongU_Manager>()._panelListItem.transform.childCount);
                Assert.Equal(1, Find<ChatManager>()._panelQuickChatList.transform.childCount);
                if (round == 0) Server.Reconnect(ServerUser("an"));
                Engine.Run(0.1f);
            }
            // The reconnect sends a second PLAYER_ENTER_ROOM.
            Assert.Equal(2, Sent("PLAYER_ENTER_ROOM").Count);
        }

        [Fact]
        public void OthersJoinAndLeave_SitFacingThenAroundAndArePackedAgain()
        {
            Open();
            Push("GAME_STATE", State(GameState.WAITING, P("an", 0, false)));
            Engine.Run(1.5f);
            // Alone at the table, the local user has no ready button.
            Assert.False(Gm._btnReady.activeSelf);
            Seat(1, "binh");
            Engine.Run(0.5f);
            // With two players, the newcomer takes the facing seat, index 2.
            Assert.Equal("Bình Trần", Gm.ListPlayers[2].DisplayName);
            Assert.True(Gm._btnReady.activeSelf);
            Seat(1, "cuong");
            Engine.Run(0.5f);
            // A third player repacks the seats around the table: binh moves to 1 and cuong takes
            // 3.
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần", "", "Cường Lê" }, Gm.ListPlayers.Select(p => p.DisplayName));
            Leave("binh");
            Engine.Run(0.5f);
            Assert.Equal(new[] { "An Nguyễn", "", "Cường Lê", "" }, Gm.ListPlayers.Select(p => p.DisplayName));
            // When binh leaves, cuong moves to the facing seat 2, and his Index becomes 1.
            Assert.Equal(1, Gm.ListPlayers[2].Index);
            Leave("cuong");
            Engine.Run(0.5f);
            Assert.False(Gm._btnReady.activeSelf);
        }

        [Fact]
        public void Ready_AsksForTheGopGaFirstThenCancelsAtOnce()
        {
            Open("binh");
            Push("GAME_STATE", State(GameState.WAITING, P("an", 0, false), P("binh", 1, false)));
            Engine.Run(1.5f);
            // The stub echoes each ready request back with the sender's name and flag.
            Reply("PLAYER_READY", call => Obj("userName", call.Sender.Name, "isReady", call.Params.GetBool("isReady"), "noPlayer", 0));
            GopGaDialog gopGa = Find<GopGaDialog>();
            // The back button is fetched first so that its state can be checked while the dialog
            // is open.
            Button back = Btn("btnBack");
            Engine.Click(Gm._btnReady.GetComponent<Button>());
            Assert.True(gopGa._panelContent.activeSelf);
            // The dialog asks for $500, not the pot total of 1500 that the state carries.
            Assert.Equal("Tham gia bàn này phải góp gà: $500", gopGa._txtContent.text);
            Assert.False(back.interactable);
            // No request goes out until the gà payment is accepted.
            Assert.Empty(Sent("PLAYER_READY"));
            Engine.Click(Child(gopGa._panelContent, "Box/btnAccept").GetComponent<Button>());
            // The 1.6-second run covers the dialog closing and the echoed answer.
            Engine.Run(1.6f);
            Assert.False(gopGa._panelContent.activeSelf);
            Assert.True(Sent("PLAYER_READY").Single().Params.GetBool("isReady"));
            Assert.Equal("HUỶ SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
            Assert.True(Gm.ListPlayers[0].IsReady && back.interactable);
            // Cancelling skips the dialog and sends isReady false straight away.
            Engine.Click(Gm._btnReady.GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.False(gopGa._panelContent.activeSelf);
            Assert.False(Sent("PLAYER_READY").Last().Params.GetBool("isReady"));
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
        }

        // Opens the table of three with a game under way.
        static void Load(PLAYER_STATE ps, int current, params object[] more)
        {
            Open("binh", "cuong");
            Push("GAME_STATE", Playing(ps, current, more));
            Engine.Run(1.5f);
        }

        /// <summary>
        /// Fails the test if the click does not land, for example on a hidden or disabled button.
        /// </summary>
        static void Click(GameObject button) { Assert.True(Engine.Click(button.GetComponent<Button>())); }
        static ISFSObject Last(string cmd) { return Sent(cmd).Last().Params; }
        static bool Played(string clip) { return Gm.GetComponent<AudioSource>().Played.Contains(clip); }
        /// <summary>
        /// The fields of a turn change: who plays (currentPlayer) and in which state (playerState).
        /// </summary>
        static SFSObject Turn(PLAYER_STATE ps, int current) { return Obj("timeRemain", 20f, "playerState", (int)ps, "currentPlayer", current); }

        [Fact]
        public void Deal_FlyTheCardsToEachSeatThenFanMyHand()
        {
            Open("binh", "cuong");
            Push("GAME_STATE", State(GameState.WAITING, P("an", 0), P("binh", 1), P("cuong", 2)));
            Engine.Run(1.5f);
            SFSArray players = Arr(Put(P("an", 0), "cashAffect", 500.0), Put(P("binh", 1), "cashAffect", 500.0), Put(P("cuong", 2), "cashAffect", 500.0));
            // Current player 0 in state TURN means the local user throws first once the deal ends.
            // The turning card is 30, the last card of the hand.
            Push("GAME_START", Put(State(GameState.START), "playerInGame", players, "gopGa", 3000.0, "playerState", (int)PLAYER_STATE.TURN,
                "currentPlayer", 0, "lastWinner", 0, "turningCard", 30, "cardsRemain", 23, "cardInHand", Hand, "timeRemain", 20f));
            Engine.Run(1f);
            // A "+500" message flies out for each cashAffect.
            Assert.Contains("+500", Messages());  // each stake flies to the gà
            Engine.Run(1.5f);
            // After 2.5 seconds, more than 20 cards are still flying in the deal panel.
            Assert.True(Gm.PanelChiaBai.transform.childCount > 20);
            Assert.False(Gm._btnReady.activeSelf);
            Engine.Run(8f);
            // Eight more seconds empty the deal panel. The hand's cards are then shown and
            // selectable.
            Assert.Equal(0, Gm.PanelChiaBai.transform.childCount);
            Assert.All(Hand, c => Assert.True(Gm.ListCards[c].activeSelf && CardOf(c).CanSelect));
            // The turning card 30 sits at the local seat with the rest of the hand.
            Assert.Equal(Gm.ListPlayers[0].transform.position, Pos(30));
            Assert.True(Shown(Gm.Dock, Gm._btnDanhBai, Gm._txtCardRemain.gameObject));
            // The pot now reads the gopGa of 3000 from GAME_START, not the 1500 of the earlier
            // state.
            Assert.Equal("$3K", Gm._txtGa.text);
            Assert.True(Played("chia_bai"));
        }

        [Fact]
        public void TurnFlow_ShowsTheButtonsOfMyStateAndHintsTheMatchingCard()
        {
            Load(PLAYER_STATE.GET, 1);
            // binh (1) is the current player, so the local user gets no action buttons.
            Assert.False(Gm._btnAnBai.activeSelf || Gm._btnBocBai.activeSelf);
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 0));
            Assert.True(Shown(Gm._btnAnBai, Gm._btnBocBai));
            Assert.Equal(new[] { 9 }, Hand.Where(c => CardOf(c).WasSelected));  // nhị vạn to eat binh's nhị vạn
            Push("GAME_CONTINUE", Obj("lastCmd", "OPEN_CARD", "currentPlayer", 0));
            // After a draw (lastCmd OPEN_CARD), the local user may eat or pass (dưới), but may not
            // draw again.
            Assert.True(Shown(Gm._btnAnBai, Gm._btnDuoi) && !Gm._btnBocBai.activeSelf);
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.TURN, 0));
            Assert.True(Gm._btnDanhBai.activeSelf);
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 2));
            // Once the turn passes to cuong, every action button of the local user is hidden.
            Assert.False(Gm._btnDanhBai.activeSelf || Gm._btnAnBai.activeSelf || Gm._btnDuoi.activeSelf);
        }

        [Fact]
        public void Draw_OpensTheNextCardInMyRow()
        {
            Load(PLAYER_STATE.GET, 0);
            Click(Gm._btnBocBai);
            Assert.Single(Sent("OPEN_CARD"));
            // Eat and draw both hide as soon as draw is clicked.
            Assert.False(Gm._btnBocBai.activeSelf || Gm._btnAnBai.activeSelf);
            // The drawn card 50 goes into the local open row, and the deck count falls to 22.
            Push("OPEN_CARD", Put(Turn(PLAYER_STATE.OPEN, 0), "cardsRemain", 22, "turningCard", 50, "cardRight", new[] { 50 }));
            Push("GAME_CONTINUE", Obj("lastCmd", "OPEN_CARD", "currentPlayer", 0));
            Engine.Run(0.5f);
            Assert.Equal("22", Gm._txtCardRemain.text);
            // Cards of the open row sit 0.5 below CardHolderBackground[1].
            Assert.Equal(Gm.ListPlayers[0].CardHolderBackground[1].transform.position + new Vector3(0, -0.5f), Pos(50));
            Assert.True(Played("boc_bai") && Played("ngu_sach"));
            Assert.True(Shown(Gm._btnAnBai, Gm._btnDuoi));
        }

        [Fact]
        public void ThrowAndDuoi_TheThrownCardJoinsMyRowAndDuoiPasses()
        {
            Load(PLAYER_STATE.TURN, 0);
            Click(Gm._btnDanhBai);
            // Throwing needs a chosen card, so the first click sends nothing.
            Assert.Empty(Sent("PLAYER_THROW_CARD"));  // no card chosen yet
            // Clicks at card 30's world position to select it.
            Engine.Click(Pos(30));
            Click(Gm._btnDanhBai);
            Assert.Equal(30, Last("PLAYER_THROW_CARD").GetInt("turningCard"));
            Assert.False(Gm._btnDanhBai.activeSelf);
            Push("PLAYER_THROW_CARD", Obj("currentPlayer", 0, "turningCard", 30, "cardRight", new[] { 30 }));
            // XEP_BAI hands back the hand without the thrown card.
            Push("XEP_BAI", Obj("cardInHand", new[] { 4, 9, 16, 17, 18 }));
            Engine.Run(0.5f);
            // The thrown card lands in the open row, at the same spot as a drawn card.
            Assert.Equal(Gm.ListPlayers[0].CardHolderBackground[1].transform.position + new Vector3(0, -0.5f), Pos(30));
            Assert.True(Played("danh_bai") && Played("tu_vawn"));

            Push("NEXT_PLAYER", Turn(PLAYER_STATE.OPEN, 0));
            Click(Gm._btnDuoi);
            // Dưới is sent as NEXT_PLAYER, which passes the turn.
            Assert.Single(Sent("NEXT_PLAYER"));
            Assert.False(Gm._btnAnBai.activeSelf || Gm._btnDuoi.activeSelf);
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 1));
            Assert.True(Played("duoi"));
        }

        [Fact]
        public void EatAndChiu_LayThePairsUnderMeAndLeaveMeToThrow()
        {
            Load(PLAYER_STATE.GET, 1);
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 0));
            Click(Gm._btnAnBai);
            // The hint had chosen 9, so eating sends that card.
            Assert.Equal(new[] { 9 }, Last("PLAYER_EAT_CARD").GetIntArray("cardInHand"));
            SFSObject eat = Put(Turn(PLAYER_STATE.TURN, 0), "cardInHand", new[] { 4, 16, 17, 18, 30 }, "cardLeft", new[] { 8, 9 }, "cardLeftChiu", new int[0],
                "cardRight", new int[0], "turningCard", 8, "prePlayer", 1);
            Push("PLAYER_EAT_CARD", eat);
            Engine.Run(0.5f);
            Vector3 row = Gm.ListPlayers[0].CardHolderBackground[0].transform.position;
            // Eaten cards go under CardHolderBackground[0], and card 9 sits 0.68 below 8.
            Assert.Equal(new Vector3(row.x, row.y - 0.68f), Pos(9));
            Assert.Empty(Gm.ListPlayers[1].CardRight);
            Assert.True(Gm._btnDanhBai.activeSelf);

            Push("PLAYER_CHO_CHIU", Obj("playerState", (int)PLAYER_STATE.CHIU, "turningCard", 19, "currentPlayer", 0));
            Assert.Equal(new[] { 16, 17, 18 }, Gm.ListPlayers[0].CardInHand.Where(c => CardOf(c).WasSelected));  // the three tam văn, locked
            // While the player waits on chíu, only Chíu and Bỏ chíu are offered and throwing is
            // hidden.
            Assert.True(Shown(Gm._btnChiu, Gm._btnBoChiu) && !Gm._btnDanhBai.activeSelf);
            Click(Gm._btnChiu);
            Assert.Single(Sent("PLAYER_CHIU"));
            // The server moves 16 to 19 into cardLeft, with 19 as the chíu card, and leaves 4 and
            // 30 in hand.
            Push("PLAYER_CHIU", Put(eat, "cardInHand", new[] { 4, 30 }, "cardLeft", new[] { 8, 9, 16, 17, 18, 19 }, "cardLeftChiu", new[] { 19 }, "turningCard", 19, "prePlayer", 2));
            Engine.Run(0.5f);
            // Each card is 0.68 below the one before it. Rounding to two places absorbs float
            // error, so 16, 17, 18, 19 give 0, 0.68, 1.36, 2.04.
            Assert.Equal(new[] { 0f, 0.68f, 1.36f, 2.04f }, new[] { 16, 17, 18, 19 }.Select(c => (float)System.Math.Round(Pos(16).y - Pos(c).y, 2)));
            Assert.Equal(Pos(16).x, Pos(19).x);  // the chíu stands in one column, raised above the row
            // Throwing is offered again after the chíu.
            Assert.True(Pos(16).y > row.y && Gm._btnDanhBai.activeSelf && !Gm._btnChiu.activeSelf);
        }

        /// <summary>
        /// The winning hand in pairs, with the keys listChan, listCa and listU.
        /// </summary>
        static readonly object[] Won = { "listChan", new[] { 16, 17 }, "listCa", new[] { 4, 9 }, "listU", new[] { 30, 31 } };

        [Fact]
        public void U_ShowsTheWinningHandInRowsAndOpensTheCuocList()
        {
            Load(PLAYER_STATE.GET, 1);
            // The playerInGame entry [0] lists the local user as able to win (ù) on card 31.
            Push("PLAYER_CHO_U", Put(Obj("playerState", (int)PLAYER_STATE.CHO_U, "turningCard", 31, "currentPlayer", 1), "playerInGame", new[] { 0 }));
            Assert.True(Shown(Gm._btnU, Gm._btnBoU));
            Assert.True(CardOf(30).WasSelected);  // the tứ văn that takes binh's
            Click(Gm._btnU);
            Assert.Single(Sent("PLAYER_U"));
            // The message is announced as soon as it is pushed. The listNoc cards are not checked
            // here.
            Push("PLAYER_FULL_WIN", Put(Obj("currentPlayer", 0, "listNoc", new[] { 60, 61 }, "timeRemain", 20f, "message", "An Nguyễn ù"), Won));
            Assert.Contains("An Nguyễn ù", Messages());
            Engine.Run(4f);
            // Each list has its own row, 1.2 apart: the chắn pair at -0.7, the cạ at -1.9 and the
            // ù pair at -3.1.
            Assert.Equal(new[] { -0.7f, -0.7f, -1.9f, -1.9f, -3.1f, -3.1f }, new[] { 16, 17, 4, 9, 30, 31 }.Select(c => (float)System.Math.Round(Pos(c).y, 2)));
            // Card 18 is in no winning list, so it is hidden.
            Assert.False(Gm.ListCards[18].activeSelf);
            Assert.False(Gm.ChooseResultDialog.activeSelf);
            // The cước dialog opens between 4 and 6 seconds after the win.
            Engine.Run(2f);
            Assert.True(Gm.ChooseResultDialog.activeSelf);
            // Nothing is chosen yet, so only the "Xuông " prefix shows, with its trailing space.
            Assert.Equal("Xuông ", Find<XuongU_Manager>()._txtCuocXuong.text);
        }

        [Fact]
        public void Declare_SendsTheCuocChosenOrLeavesItToTheServer()
        {
            Load(PLAYER_STATE.WAIT_RESULT, 0, Won);
            Engine.Run(3f);
            Assert.True(Gm.ChooseResultDialog.activeSelf);
            XuongU_Manager xuong = Find<XuongU_Manager>();
            // Finds the add or remove button of the cước item whose id is given.
            Button Cuoc(int id, string button) { return Child(xuong._panelListItem, "Cuoc_" + id + "/" + button).GetComponent<Button>(); }
            Text chi = Child(xuong._panelListItem, "Cuoc_1").GetComponentInChildren<Text>();
            Engine.Click(Cuoc(1, "btnAdd"));
            Engine.Click(Cuoc(1, "btnAdd"));
            // Two adds of Chì (max count 2) read "2 Chì" in the total, and "Chì x2" on the item.
            Assert.Equal("2 Chì", xuong._txtCuocXuong.text);
            Assert.Equal("Chì x2", chi.text);
            Engine.Click(Cuoc(1, "btnRemove"));
            Assert.Equal("Chì", xuong._txtCuocXuong.text);
            Assert.Equal("Chì", chi.text);  // still chosen, once
            // A green of 41/255 marks the item as still chosen.
            Assert.Equal(41f / 255f, chi.color.g);
            Engine.Click(Cuoc(2, "btnAdd"));
            Click(Child(Gm.ChooseResultDialog, "btnXuong"));
            Assert.False(Gm.ChooseResultDialog.activeSelf);
            // Ids are sent in the order chosen, each with the count chosen: Chì once, Thiên ù
            // once.
            Assert.Equal(new[] { 1, 2 }, Last("GAME_RESULT").GetIntArray("listCuocId"));
            Assert.Equal(new[] { 1, 1 }, Last("GAME_RESULT").GetIntArray("listCuocCount"));
            // The dialog is reopened by hand so that the automatic button can be tried.
            Gm.ChooseResultDialog.SetActive(true);
            Click(Gm._btnXuongTuDong);
            Assert.False(Last("GAME_RESULT").ContainsKey("listCuocId"));  // gợi ý: the server declares
        }

        /// <summary>
        /// Builds a result entry from a 500000 base. For example, ("binh", -1000) gives a userCash
        /// of 499000.
        /// </summary>
        static SFSObject Cash(string user, double affect) { return Obj("userName", user, "cashAffect", affect, "userCash", 500000 + affect); }

        // GAME_RESULT: an wins 2000 and the gà of 1500 from binh and cuong.
        static void Result()
        {
            // GAME_RESULT is pushed only once the cước list has opened.
            Engine.Run(2f);  // the cước list is open
            Push("GAME_RESULT", Obj("gameFinishType", 1, "message", "An Nguyễn ù chì", "anGa", true, "tienGa", 1500.0,
                "playerInGame", Arr(Cash("an", 2000), Cash("binh", -1000), Cash("cuong", -1000))));
        }

        [Fact]
        public void Result_ShowsTheDialogThenWinsAndLossesThenTheRoundEnds()
        {
            Load(PLAYER_STATE.WAIT_RESULT, 0, Won);
            Result();
            ResultDialog dialog = Find<ResultDialog>();
            Assert.True(dialog._panelContent.activeSelf);
            Assert.Equal("An Nguyễn ù chì", dialog._txtContent.text);
            // After 7.5 seconds the result dialog and the cước list are closed, and win or loss
            // shows on each seat.
            Engine.Run(7.5f);
            Assert.False(dialog._panelContent.activeSelf || Gm.ChooseResultDialog.activeSelf);
            Assert.Equal("Thắng", Gm.ListPlayers[0].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Equal("Thua", Gm.ListPlayers[1].imgSelfMessage.GetComponentInChildren<Text>().text);
            // anGa is true, so the pot empties to the winner.
            Assert.Equal("$0", Gm._txtGa.text);
            Engine.Run(3.5f);
            // 3.5 seconds later the cash reads 500000 + 2000.
            Assert.Equal("502,000", Gm.ListPlayers[0].txtCash.text);
            Assert.True(Gm._btnXemNoc.activeSelf);
            // GAME_FINISH marks everyone not ready, which brings back the ready button.
            Push("GAME_FINISH", Obj("playerInGame", Arr(P("an", 0, false), P("binh", 1, false), P("cuong", 2, false))));
            Engine.Run(0.5f);
            Assert.True(Gm._btnReady.activeSelf);
            Assert.Equal("SẴN SÀNG", Gm._btnReady.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void GaPot_GrowsWithEachGopAndFallsWhenShared()
        {
            Load(PLAYER_STATE.GET, 1);
            // binh's gop of 500 adds to the 1500 pot.
            Push("GOP_GA", Obj("message", "Bình Trần góp gà", "playerInGame", Arr(Cash("binh", 500))));
            Assert.Contains("Bình Trần góp gà", Messages());
            Engine.Run(4.5f);
            // The pot now reads 1500 + 500, shown as $2K.
            Assert.Equal("$2K", Gm._txtGa.text);
            // Sharing the pot sets it to tienGa, here 0.
            Push("CHIA_GA", Obj("message", "Chia gà", "cashAffect", 2000.0, "tienGa", 0.0));
            Engine.Run(1.5f);
            Assert.Equal("$0", Gm._txtGa.text);
            Push("GOP_GA", Obj("message", "Cường Lê góp gà", "playerInGame", Arr(Cash("cuong", 500))));
            Engine.Run(4.5f);
            // The next gop starts again from 0, so the pot reads $500.
            Assert.Equal("$500", Gm._txtGa.text);
        }

        [Fact]
        public void XemNoc_ShowsTheRestOfTheDeckForAWhile()
        {
            Load(PLAYER_STATE.WAIT_RESULT, 0, Won);
            Result();
            // After 11 seconds the result has played out and the xem nọc button is shown.
            Engine.Run(11f);
            Click(Gm._btnXemNoc);
            Assert.Single(Sent("XEM_NOC"));
            // The button is disabled while the rest of the deck is on show.
            Assert.False(Gm._btnXemNoc.GetComponent<Button>().interactable);
            Push("XEM_NOC", Obj("listNoc", new[] { 60, 61, 62 }));
            Engine.Run(0.5f);
            Vector3 at = Gm._btnXemNoc.transform.position;
            // The deck's cards sit in a line from the button, 0.72 apart after a 0.4 offset. Card
            // 62 is third, so x = at.x + 0.4 + 2 × 0.72.
            Assert.Equal(new Vector3(at.x + 0.4f + 2 * 0.72f, at.y + 0.2f), Pos(62));
            Assert.True(Gm.ListCards[60].activeSelf);
            Engine.Run(3.5f);
            // After 3.5 more seconds the cards are hidden again and the button works.
            Assert.False(Gm.ListCards[60].activeSelf);
            Assert.True(Gm._btnXemNoc.GetComponent<Button>().interactable);
        }

        [Fact]
        public void RuleError_IsToldAndTakesAwayMyButtons()
        {
            Load(PLAYER_STATE.GET, 1);
            // The error is sent to the local user alone, with errorPlayer 0.
            Server.Send("PLAYER_ERROR", Obj("status", false, "errorPlayer", 0, "message", "Lỗi: dưới chắn"), ServerUser("an"));
            Engine.Run(0.1f);
            Assert.Contains("Lỗi: dưới chắn", Messages());
            Assert.Equal("Lỗi: dưới chắn", Gm.ListPlayers[0].txtMessage.text);
            Assert.True(Gm.ListPlayers[0].txtMessage.gameObject.activeSelf && Played("lose"));
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 0));
            // After a rule error, the local user gets no eat or draw buttons even on a GET turn.
            Assert.False(Gm._btnAnBai.activeSelf || Gm._btnBocBai.activeSelf);
        }

        [Fact]
        public void CashExpAndLevel_AreShown()
        {
            Load(PLAYER_STATE.GET, 1);
            // noPlayer 1 is binh, so the notice shows on seat 1.
            Push("PLAYER_CHANGE_CASH", Put(Cash("binh", 2000), "noPlayer", 1, "message", "Thưởng"));
            Engine.Run(1f);
            Assert.Equal("Thưởng", Gm.ListPlayers[1].imgSelfMessage.GetComponentInChildren<Text>().text);
            Assert.Equal("502,000", Gm.ListPlayers[1].txtCash.text);
            ExpAndGift(Gm.onlineGift);
            Push("PLAYER_EARN_EXP", Obj("expEarn", 10.0, "isLevelUp", true, "level", 5));
            Engine.Run(2.5f);
            // Level-up is told in a modal after 2.5 seconds.
            Assert.Equal("Chúc mừng bạn đã lên level 5", Modal.message.text);
        }

        [Fact]
        public void Chat_ShowsBubblesAndEmoticonsOverTheSender()
        {
            Start(Config.SFS_ZONE_CHAN);
            SmartFox binh = Seat(1, "binh");
            Play("an", Config.SFS_ZONE_CHAN, 1);
            // Only two players, so binh sits at the facing seat 2.
            Push("GAME_STATE", State(GameState.WAITING, P("an", 0, false), P("binh", 1, false)));
            Engine.Run(1.5f);
            Assert.Equal(Gm.ListPlayers[0].transform.position, Say("Nhanh lên nào").position);
            Emote(binh, "Emo_03");
            Assert.Equal(new[] { "Emo_03" }, Gm._animator.Triggers);
            // The emote animator is moved to binh's seat.
            Assert.Equal(Gm.ListPlayers[2].transform.position, Gm._animator.transform.position);
        }

        [Fact]
        public void Leave_MidGameIsRegisteredAndDoneWhenTheRoundEnds()
        {
            Load(PLAYER_STATE.GET, 1);
            // The stub echoes the isLeave flag back.
            Reply("PLAYER_LEAVE", call => Obj("isLeave", call.Params.GetBool("isLeave")));
            ModalPanel modal = Find<ModalPanel>();
            Click(GameObject.Find("btnBack"));
            Assert.Equal("Bạn muốn rời khỏi bàn khi hết ván?", modal.message.text);
            Engine.Click(modal.yesButton);
            Engine.Run(0.2f);
            // The yes button sends isLeave true, and back remains usable.
            Assert.True(Last("PLAYER_LEAVE").GetBool("isLeave"));
            Assert.True(Btn("btnBack").interactable);
            Push("GAME_FINISH", Obj("playerInGame", Arr(P("an", 0, false), P("binh", 1, false), P("cuong", 2, false))));
            Until(() => Engine.ActiveScene == "Syrevia Lobby");
            // A second PLAYER_LEAVE has been sent by the time the lobby loads.
            Assert.Equal(2, Sent("PLAYER_LEAVE").Count);
        }

        [Fact]
        public void Mouse_PicksTheFrontCardOfMyHandOneAtATime()
        {
            Load(PLAYER_STATE.GET, 1);
            // The hint has just selected 9.
            Push("NEXT_PLAYER", Turn(PLAYER_STATE.GET, 0));  // the hint picks 9
            Engine.Click(Pos(30));
            // Clicking 30 selects it and clears the hint's 9.
            Assert.Equal(new[] { 30 }, Hand.Where(c => CardOf(c).WasSelected));  // the fan's front card, alone
            Engine.Click(Pos(30));
            // A second click on the same card deselects it, leaving nothing selected.
            Assert.DoesNotContain(Hand, c => CardOf(c).WasSelected);
            Engine.Click(Pos(41));  // binh's eaten card is not to be picked
            Assert.False(CardOf(41).WasSelected);
            Engine.Click(Pos(30));
            Click(Gm._btnAnBai);
            // The hand selection replaces the hint in the eat request.
            Assert.Equal(new[] { 30 }, Last("PLAYER_EAT_CARD").GetIntArray("cardInHand"));
        }
    }
}
