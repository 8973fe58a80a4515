/*
 * Drives the Cờ tướng table through its scene objects. Each test pushes server messages built with
 * the CoUpTests helpers, lets the engine run, then reads board squares, piece sprites, seats and
 * sent requests. Several tests only hand the Cờ tướng zone to the shared scenarios in CoUpTests.
 * The rest check what differs here: the full layout numbered per kind, the board flip for black,
 * and the wait between draw offers.
 */
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Syrevia.CoUp;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.CoUpTests;
using static Syrevia.Tests.Table;
using BanCo = Syrevia.CoTuong.BanCo;
using GameManager = Syrevia.CoTuong.GameManager;

namespace Syrevia.Tests
{
    // Cờ tướng: the "CoTuong Game" table, reached from the start as a user does; the test plays the game server.
    // The board, pieces and seats are Cờ úp's, with every piece face up and thuTu counted within each kind.
    public class CoTuongTests
    {
        /// <summary>
        /// Calls Find&lt;GameManager&gt;() on every read instead of storing the result, so the part
        /// after Reconnect reads whatever the scene then holds.
        /// </summary>
        static GameManager Gm { get { return Find<GameManager>(); } }

        [Fact]
        public void OpenTable_FitsTheBoardAndLoadsThePiecesAndTheCapturedOnes_AlsoAfterAReconnect()
        {
            Table.Start(Config.SFS_ZONE_CO_TUONG);
            Table.Seat(3, "binh");
            Table.Play("an", Config.SFS_ZONE_CO_TUONG, 3);
            Assert.Equal("CoTuong Game", Engine.ActiveScene);
            // 1.2 is the smaller of 648 / 540 and 720 / 600, and here the two are equal.
            Assert.Equal(1.2f, Gm._board.transform.localScale.x, 3);  // 540 x 600 in its 648 x 720 frame

            // "an" plays black: the server's (c, h) is (8 - c, 9 - h) here. Black to move.
            SFSObject state = State(GameState.DANG_CHOI, ePhe.DEN, ePhe.DEN,
                new[] { Q(ePhe.DO, eQuanCo.TUONG, 0, 4, 0), Q(ePhe.DEN, eQuanCo.TUONG, 0, 4, 9), Q(ePhe.DEN, eQuanCo.TOT, 2, 4, 6), Q(ePhe.DO, eQuanCo.XE, 1, 8, 0), Q(ePhe.DEN, eQuanCo.SY, 0, 3, 7) },
                Q(ePhe.DO, eQuanCo.PHAO, 0, 0, 0));
            Push("GAME_STATE", state);
            Engine.Run(1f);

            Player[] seats = Gm._players;
            Assert.Equal(string.Format("Cờ tướng - B3 - Chậm - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần" }, seats.Select(p => p.DisplayName));
            // Black's third soldier, thuTu 2, is sent at server (4, 6) and flips to (8 - 4, 9 - 6)
            // = (4, 3).
            Assert.Equal(eQuanCo.TOT, BanCo.ViTri[4, 3].TenQuanCo);
            Assert.Equal((4, 3), (BanCo.PheDen.qTot[2].Cot, BanCo.PheDen.qTot[2].Hang));
            // Red's second chariot, sent at (8, 0), lands at (8 - 8, 9 - 0) = (0, 9), the far
            // corner on black's view.
            Assert.Equal((0, 9), (BanCo.PheDo.qXe[1].Cot, BanCo.PheDo.qXe[1].Hang));
            Assert.Equal("do_xe", Sprite(BanCo.PheDo.qXe[1]));
            // Seat 0 is the player's own seat ("an", black), so the red cannon listed in
            // quanBiAnList shows there.
            Assert.Equal(new[] { "do_phao" }, Captured(seats[0]));
            Assert.True(seats[0].turnActive.activeSelf && !seats[1].turnActive.activeSelf);
            Assert.True(Gm._xinHoaButtonHolder.activeSelf && Gm._xinThuaButtonHolder.activeSelf);
            // The black advisor sent at (3, 7) stands at (5, 2) here. Of its diagonals 4_1, 6_1,
            // 4_3 and 6_3, only 4_1 keeps within columns 3 to 5 and rows 0 to 2.
            Assert.Equal(new[] { "4_1" }, Hints(BanCo.PheDen.qSy[0], Gm._boardCanMove));  // the advisor keeps to the palace

            Reconnect();
            Push("GAME_STATE", state);
            Assert.Equal(new[] { "do_phao" }, Captured(seats[0]));
            // The second push of the same state still leaves five pieces, so reloading does not
            // stack a second set on the board.
            Assert.Equal(5, BanCo.ViTri.Cast<Syrevia.CoTuong.OCo>().Count(o => o.TenQuanCo != eQuanCo.KHONG_CO));
            // The scale takes the smaller ratio: 648 / 540 = 1.2, but 480 / 600 = 0.8.
            Assert.Equal(0.8f, Refit(Gm, Gm._board, 648f, 480f), 3);  // a frame lower than the 540 x 600 board
            // 432 / 540 = 0.8 and 300 / 600 = 0.5, so 0.5 is used.
            Assert.Equal(0.5f, Refit(Gm, Gm._board, 432f, 300f), 3);  // too narrow and, more so, too low
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsForPlayers() { OthersJoinAndLeave(Config.SFS_ZONE_CO_TUONG); }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeat() { Ready(Config.SFS_ZONE_CO_TUONG); }

        [Fact]
        public void Start_PlacesThePiecesFaceUpAndShowsTheClocksAndTheTurn()
        {
            StartAs(Config.SFS_ZONE_CO_TUONG, ePhe.DO, ePhe.DEN);
            Assert.Equal(32, BanCo.ViTri.Cast<Syrevia.CoTuong.OCo>().Count(o => o.TenQuanCo != eQuanCo.KHONG_CO));
            // On red's view there is no flip: black's second cannon starts at (7, 9 - 2) = (7, 7).
            Assert.Equal(eQuanCo.PHAO, BanCo.ViTri[7, 7].TenQuanCo);
            Assert.Equal("den_phao", Sprite(BanCo.PheDen.qPhao[1]));
            Assert.Equal("do_tot", Sprite(BanCo.PheDo.qTot[4]));
            Player[] seats = Gm._players;
            // The Timers helper sends timeRemainDo 600 s and timeRemainDen 540 s; red is this
            // player, on seat 0.
            Assert.Equal(new[] { "10:00", "09:00" }, seats.Select(p => p.txtTimePlay.text));
            // curPhe is black, so the opponent's seat holds the turn and the 30 s turn time.
            Assert.True(seats[1].turnActive.activeSelf && !seats[0].turnActive.activeSelf);
            Assert.Equal("30", seats[1].txtTimeTurn.text);
            Assert.False(Gm._btnReady.activeSelf);
            Assert.True(Gm._xinThuaButtonHolder.activeSelf);
        }

        [Fact]
        public void SelectAndMove_ShowsTheSquaresAndSendsTheMoveWithTheKindsNumberInTheServersCoordinates()
        {
            StartAs(Config.SFS_ZONE_CO_TUONG, ePhe.DEN, ePhe.DEN);
            QuanCo ma = BanCo.PheDen.qMa[0];  // server (1, 9): here (7, 0); its leg toward 5_1 is blocked by the elephant
            Assert.Equal(new[] { "6_2", "8_2" }, Hints(ma, Gm._boardCanMove));
            // 7_2 is not among the active hints, so the click lands nowhere and no move goes out.
            Assert.False(Engine.Click(Child(Gm._boardCanMove, "7_2").GetComponent<Button>()));  // my cannon stands there
            Assert.Empty(Sent("PLAYER_MOVE"));

            Engine.Click(Child(Gm._boardCanMove, "8_2").GetComponent<Button>());
            ISFSObject move = Sent("PLAYER_MOVE").Single().Params;
            // 8_2 here is (8 - 8, 9 - 2) = (0, 7) for the server; thuTu 0 is the first horse of
            // its kind.
            Assert.Equal(new[] { (int)eQuanCo.MA, 0, 0, 7 }, new[] { move.GetInt("quanCo"), move.GetInt("thuTu"), move.GetInt("toCot"), move.GetInt("toHang") });
        }

        [Fact]
        public void ServerMoves_MoveThePieceAndShowTheCaptureToItsTakerAndTheCheck()
        {
            StartAs(Config.SFS_ZONE_CO_TUONG, ePhe.DO, ePhe.DO);
            Player[] seats = Gm._players;
            // Red's cannon at (1, 2) jumps black's cannon at (1, 7) to take the horse at (1, 9).
            Push("PLAYER_MOVE", Move(ePhe.DO, eQuanCo.PHAO, 0, 1, 9));  // my cannon takes black's horse
            Assert.Equal((1, 9), (BanCo.PheDo.qPhao[0].Cot, BanCo.PheDo.qPhao[0].Hang));
            Assert.False(BanCo.PheDen.qMa[0].gameObject.activeSelf);
            Assert.Equal(eQuanCo.KHONG_CO, BanCo.ViTri[1, 2].TenQuanCo);
            Assert.Equal(BanCo.PheDo.qPhao[0].transform.localPosition, Child(Gm._board, "LastTo").transform.localPosition);
            Assert.Equal(new[] { "den_ma" }, Captured(seats[0]));
            Assert.True(seats[1].turnActive.activeSelf);

            // Black's second cannon at (7, 7) jumps red's cannon at (7, 2) onto red's horse at (7,
            // 0); chieuTuong marks the check.
            SFSObject theirs = Move(ePhe.DEN, eQuanCo.PHAO, 1, 7, 0);
            theirs.PutBool("chieuTuong", true);
            Push("PLAYER_MOVE", theirs);
            Assert.Equal(new[] { "do_ma" }, Captured(seats[1]));
            Assert.Contains("CHIẾU TƯỚNG", Messages());
            Assert.Equal(Color.red, BanCo.PheDo.qTuong.imgQuanCo.color);
            Assert.True(seats[0].turnActive.activeSelf);
        }

        [Fact]
        public void TurnTimer_ResignsForMeWhenItRunsOut() { TurnTimer(Config.SFS_ZONE_CO_TUONG); }

        [Fact]
        public void DrawAndResign_OffersADrawAgainOnlyTenMovesLaterAndAnswersTheOpponentsOffer()
        {
            StartAs(Config.SFS_ZONE_CO_TUONG, ePhe.DO, ePhe.DO);
            Engine.Click(Btn("btnXinHoa"));
            Engine.Click(Btn("btnXinHoa"));
            // The second click, inside the wait, sends nothing and shows the wait message instead.
            Assert.Single(Sent("PLAYER_XIN_HOA"));
            Assert.Equal("Bạn được xin hòa lại sau 10 nước đi nữa", Modal.message.text);
            Engine.Click(Modal.yesButton);
            // Ten alternating moves: for even i red's first chariot moves to (0, 1), for odd i
            // black's moves to (0, 8), that is row 1 + 7 * (i % 2).
            for (int i = 0; i < 10; i++) Push("PLAYER_MOVE", Move(i % 2 == 0 ? ePhe.DO : ePhe.DEN, eQuanCo.XE, 0, 0, 1 + 7 * (i % 2)));
            Engine.Click(Btn("btnXinHoa"));
            // After those ten moves, the button sends a second offer.
            Assert.Equal(2, Sent("PLAYER_XIN_HOA").Count);
            ResignAndAnswerTheOpponentsOffer();
        }

        [Fact]
        public void Result_ShowsWinLoseOrDrawWithTheCashChangeAndTheWinningSideToAWatcher() { Result(Config.SFS_ZONE_CO_TUONG); }

        [Fact]
        public void Notices_ShowCashAndEloChangesAndTheChatOnTheSendersSeat() { Notices(Config.SFS_ZONE_CO_TUONG); }

        [Fact]
        public void Leave_BeforeTheGameLeavesAtOnce()
        {
            Open(Config.SFS_ZONE_CO_TUONG, "binh");
            // In CHO_CHOI the player is seated but no game runs, so Back leaves without asking.
            Push("GAME_STATE", State(GameState.CHO_CHOI, ePhe.DO, ePhe.DO));
            Engine.Click(Btn("btnBack"));
            Left();
        }
    }
}
