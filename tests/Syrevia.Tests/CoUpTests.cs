/*
 * Builds the SFSObject replies a game server would push, drives a table scene from the start
 * screen through the Table helpers, and checks the Cờ úp board, where every piece but the generals
 * starts face down and a face-down piece gets the moves of the kind that starts on its square. The
 * builders and the shared scenarios, from StartAs through Notices, take the zone as a parameter,
 * so CoTuongTests runs the same steps against its own table. Hints clicks a piece and reads which
 * BoardCanMove children stay active. Captured reads a seat's quanAnHolder after one frame. The Cờ
 * úp tests come last.
 */
using System;
using System.Collections.Generic;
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
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // Cờ úp: the "CoUp Game" table, reached from the start as a user does; the test plays the game server.
    // The builders of the replies serve the Cờ tướng tests too (the same keys).
    public class CoUpTests
    {
        /// <summary>
        /// This is the Syrevia.CoUp GameManager, found anew on each read.
        /// </summary>
        static GameManager Gm { get { return Find<GameManager>(); } }

        internal static SFSObject P(string user, ePhe phe, bool isReady = false)
        {
            // Adds phe, as its int, and isReady to what PlayerObject builds for the user, whose
            // second argument is held at 0 here.
            return Put(PlayerObject(user, 0), "phe", (int)phe, "isReady", isReady);
        }

        // A table of "an" (phe) and "binh" (the other side); while playing, the pieces and the captured ones are listed.
        internal static SFSObject State(GameState state, ePhe phe, ePhe curPhe, SFSObject[] banCo = null, params SFSObject[] quanBiAn)
        {
            // "an" is black only when phe is DEN. Any other phe, KHONG_CO included, seats "an" on
            // red while the state's own phe stays as passed; Result uses this to set up a watcher.
            SFSObject s = StateObject((int)state, 0, 0, 0, P("an", phe == ePhe.DEN ? ePhe.DEN : ePhe.DO), P("binh", phe == ePhe.DEN ? ePhe.DO : ePhe.DEN));
            // This single phrase is what Notices taps as the first child of the quick-chat panel.
            s.PutUtfStringArray("quickChatList", new[] { "Đi nhanh lên" });
            // timeWaiting is 20 s, then come the two clocks and a 30 s turn time.
            Timers(Put(s, "timeWaiting", 20f, "phe", (int)phe, "curPhe", (int)curPhe), 30f);
            // With no board given, banCo is an empty array. quanBiAn is an empty array when no
            // captured pieces are passed.
            s.PutSFSArray("banCo", Arr(banCo ?? new SFSObject[0]));
            s.PutSFSArray("quanBiAnList", Arr(quanBiAn));
            return s;
        }

        static void Timers(SFSObject s, float timeRemain)
        {
            // 600 s and 540 s read as 10:00 and 09:00 on red's and black's clocks.
            s.PutFloat("timeRemainDo", 600f);
            s.PutFloat("timeRemainDen", 540f);
            s.PutFloat("timeRemain", timeRemain);
        }

        // A piece in the server's coordinates (red at rows 0..4).
        internal static SFSObject Q(ePhe phe, eQuanCo quanCo, int thuTu, int cot, int hang, bool isUp = false)
        {
            // Coordinates go in as the server's own, unflipped; the tests check the client's turn
            // of the board for black.
            SFSObject q = SFSObject.NewInstance();
            q.PutInt("phe", (int)phe);
            q.PutInt("quanCo", (int)quanCo);
            q.PutInt("thuTu", thuTu);
            q.PutInt("cot", cot);
            q.PutInt("hang", hang);
            q.PutBool("isUp", isUp);
            return q;
        }

        /// <summary>
        /// The fifteen starting squares on red's side, in a fixed order. The index is a piece's Cờ
        /// úp thuTu: SY 0-1, TINH 2-3, XE 4-5, PHAO 6-7, MA 8-9, TOT 10-14.
        /// </summary>
        static readonly (eQuanCo ten, int cot, int hang)[] Starts =
        {
            (eQuanCo.SY, 3, 0), (eQuanCo.SY, 5, 0), (eQuanCo.TINH, 2, 0), (eQuanCo.TINH, 6, 0), (eQuanCo.XE, 0, 0), (eQuanCo.XE, 8, 0),
            (eQuanCo.PHAO, 1, 2), (eQuanCo.PHAO, 7, 2), (eQuanCo.MA, 1, 0), (eQuanCo.MA, 7, 0),
            (eQuanCo.TOT, 0, 3), (eQuanCo.TOT, 2, 3), (eQuanCo.TOT, 4, 3), (eQuanCo.TOT, 6, 3), (eQuanCo.TOT, 8, 3)
        };

        // The starting position; thuTu counts within each kind (Cờ tướng) or over the 15 pieces (Cờ úp).
        internal static SFSObject[] Layout(bool perKind)
        {
            var list = new List<SFSObject>();
            foreach (ePhe phe in new[] { ePhe.DO, ePhe.DEN })
            {
                // The general is not in Starts; it goes first, with thuTu 0, on column 4 and row 0
                // or 9.
                list.Add(Q(phe, eQuanCo.TUONG, 0, 4, phe == ePhe.DO ? 0 : 9));
                for (int i = 0; i < Starts.Length; i++)
                {
                    // Per kind, thuTu is the index minus the kind's first index. For example, the
                    // soldier at i = 12 gets 12 - 10 = 2, the one on column 4.
                    int thuTu = perKind ? i - Array.FindIndex(Starts, s => s.ten == Starts[i].ten) : i;
                    // Black mirrors only the rows, so red's cannon at (1, 2) is black's at (1, 7).
                    // Two sides of 1 + 15 make the 32 pieces the tests count.
                    list.Add(Q(phe, Starts[i].ten, thuTu, Starts[i].cot, phe == ePhe.DO ? Starts[i].hang : 9 - Starts[i].hang));
                }
            }
            return list.ToArray();
        }

        internal static SFSObject Begin(ePhe phe, ePhe curPhe, float timeRemain, bool perKind)
        {
            // The GAME_START payload carries phe, curPhe, the clocks and the full layout, with no
            // player list.
            SFSObject s = SFSObject.NewInstance();
            s.PutInt("phe", (int)phe);
            s.PutInt("curPhe", (int)curPhe);
            Timers(s, timeRemain);
            s.PutSFSArray("banCo", Arr(Layout(perKind)));
            return s;
        }

        internal static SFSObject Move(ePhe phe, eQuanCo quanCo, int thuTu, int toCot, int toHang)
        {
            SFSObject m = SFSObject.NewInstance();
            m.PutInt("phe", (int)phe);
            m.PutInt("quanCo", (int)quanCo);
            m.PutInt("thuTu", thuTu);
            m.PutInt("toCot", toCot);
            m.PutInt("toHang", toHang);
            // Every move carries fresh clocks with a 30 s turn time.
            Timers(m, 30f);
            return m;
        }

        internal static SFSObject Finish(ePhe phe, params (ePhe phe, double affect)[] users)
        {
            SFSObject f = SFSObject.NewInstance();
            f.PutInt("phe", (int)phe);
            f.PutSFSArray("userAffect", Arr(users.Select(u =>
            {
                SFSObject a = SFSObject.NewInstance();
                a.PutInt("phe", (int)u.phe);
                // Each userAffect gets a balance of 500000 plus its change, so +1000 reads
                // 501,000. The top-level phe names the winner, and KHONG_CO a draw.
                a.PutDouble("userCash", 500000 + u.affect);
                a.PutDouble("userCashAffect", u.affect);
                return a;
            }).ToArray()));
            return f;
        }

        internal static string Sprite(QuanCo q) { return q.imgQuanCo.sprite.name; }
        /// <summary>
        /// Runs one frame before reading, then returns the sprite names of the holder's children in
        /// child order.
        /// </summary>
        internal static List<string> Captured(Player p) { Engine.Frame(); return p.quanAnHolder.Cast<Transform>().Select(t => t.GetComponent<Image>().sprite.name).ToList(); }
        internal static string Text(GameObject g) { return g.GetComponentInChildren<Text>().text; }

        // Clicks a piece; the squares shown as its moves.
        internal static List<string> Hints(QuanCo q, GameObject boardCanMove)
        {
            // Hint squares are named column_row, as 8_2 for column 8, row 2. They are sorted so
            // that sets compare in a fixed order.
            Engine.Click(q.GetComponent<Button>());
            return boardCanMove.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).OrderBy(n => n).ToList();
        }

        // The board fitted again in a frame of another size: its scale.
        internal static float Refit(MonoBehaviour gm, GameObject board, float w, float h)
        {
            ((RectTransform)board.transform.parent).sizeDelta = new Vector2(w, h);
            // Starts the board's coroutine by name and runs one frame before reading the y scale.
            // The tests expect the smaller of w / 540 and h / 600.
            gm.StartCoroutine("ScaleBoard");
            Engine.Frame();
            return board.transform.localScale.y;
        }

        // ---- jobs both chess tables do alike, reached through the objects of the table's scene ----

        internal static GameObject Part(string path) { return Child(GameObject.Find("Canvas"), path); }
        /// <summary>
        /// Seats are Players/Player0 and Player1 under Canvas, and 0 is the player's own.
        /// </summary>
        internal static Player Seat(int i) { return Part("Players/Player" + i).GetComponent<Player>(); }

        internal static void StartAs(string zone, ePhe phe, ePhe curPhe, float timeRemain = 30f)
        {
            Open(zone, "binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, phe, ePhe.DO));
            // The state first seats both players with red to move. GAME_START then lays the board,
            // using per-kind thuTu only in the Cờ tướng zone.
            Push("GAME_START", Begin(phe, curPhe, timeRemain, zone == Config.SFS_ZONE_CO_TUONG));
        }

        internal static void OthersJoinAndLeave(string zone)
        {
            // Opening without a second user gives a lone table that waits for more players; the
            // client it returns is kept.
            SmartFox me = Open(zone);
            Push("GAME_STATE", State(GameState.CHO_THEM_NGUOI, ePhe.DO, ePhe.DO));
            Engine.Run(0.5f);
            Text wait = Part("txtWaitPlayer").GetComponent<Text>();
            Waiting(wait, Part("btnReady"));

            Table.Seat(1, "binh");
            // Points ConnectionManager.Connection back at the client Open returned, after binh's
            // own seating.
            Scripts.Network.ConnectionManager.Connection = me;
            Engine.Run(1.1f);
            Player binh = Seat(1);
            Assert.Equal("Bình Trần", binh.DisplayName);
            // An occupied seat shows its child 0, and an empty one its child 1, which is checked
            // after binh leaves.
            Assert.True(binh.transform.GetChild(0).gameObject.activeSelf);

            SFSObject waiting = SFSObject.NewInstance();
            waiting.PutInt("phe", (int)ePhe.DEN);
            waiting.PutSFSArray("playerList", Arr(P("binh", ePhe.DO), P("an", ePhe.DEN)));
            Push("GAME_WAITING", waiting);
            // GAME_WAITING with both players clears the wait text and gives seat 0 the phe the
            // message names.
            Assert.Equal("", wait.text);
            Assert.Equal("SẴN SÀNG", Text(Part("btnReady")));
            Assert.Equal(ePhe.DEN, Seat(0).Phe);

            Leave("binh");
            Engine.Run(1.1f);
            Assert.Equal("", binh.UserName);
            Assert.Equal(ePhe.KHONG_CO, binh.Phe);
            Assert.True(binh.transform.GetChild(1).gameObject.activeSelf);

            // GAME_WAIT_PLAYER brings the waiting display back.
            Push("GAME_WAIT_PLAYER", SFSObject.NewInstance());
            Engine.Run(0.5f);
            Waiting(wait, Part("btnReady"));
        }

        internal static void Ready(string zone)
        {
            Open(zone, "binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, ePhe.DO, ePhe.DO));
            Engine.Run(1.1f);
            ToggleReady(Part("btnReady"), Seat(0));
        }

        internal static void TurnTimer(string zone)
        {
            // With a 2 s turn, nothing is sent at 1.5 s, one resignation is sent by 2.2 s, and
            // there is still only one at 3.2 s.
            StartAs(zone, ePhe.DEN, ePhe.DEN, 2f);
            Engine.Run(1.5f);
            Assert.Empty(Sent("PLAYER_XIN_THUA"));
            Engine.Run(0.7f);
            Assert.Single(Sent("PLAYER_XIN_THUA"));
            Engine.Run(1f);
            Assert.Single(Sent("PLAYER_XIN_THUA"));
        }

        // Resigning, then the opponent's draw offers: one accepted, one refused; and the opponent refusing mine.
        internal static void ResignAndAnswerTheOpponentsOffer()
        {
            Assert.True(Engine.Click(Btn("btnXinThua")));
            // Resigning sends PLAYER_XIN_THUA at once, with no modal in between.
            Assert.Single(Sent("PLAYER_XIN_THUA"));
            // Each incoming PLAYER_XIN_HOA opens the modal: yes sends PLAYER_DONG_Y_HOA, and no
            // sends PLAYER_TU_CHOI_HOA.
            Push("PLAYER_XIN_HOA", SFSObject.NewInstance());
            Assert.Equal("Đối thủ xin hòa!", Modal.message.text);
            Assert.Equal(new[] { "Đồng ý", "Không cho" }, new[] { Modal.yesButtonText.text, Modal.noButtonText.text });
            Engine.Click(Modal.yesButton);
            Assert.Single(Sent("PLAYER_DONG_Y_HOA"));
            Push("PLAYER_XIN_HOA", SFSObject.NewInstance());
            Engine.Click(Modal.noButton);
            Assert.Single(Sent("PLAYER_TU_CHOI_HOA"));

            Push("PLAYER_TU_CHOI_HOA", SFSObject.NewInstance());
            Assert.Equal("Đối thủ từ chối hòa!", Modal.message.text);
        }

        internal static void Result(string zone)
        {
            StartAs(zone, ePhe.DO, ePhe.DO);
            // Before the finish, red's chariot on (0, 0) has (0, 1) and (0, 2) free.
            Assert.NotEmpty(Hints(BanCo.PheDo.qCo[4], Part("BoardFrame/BoardCanMove")));  // chosen as the game ends
            Push("GAME_FINISH", Finish(ePhe.DO, (ePhe.DO, 1000), (ePhe.DEN, -1000)));
            Assert.Contains("THẮNG", Messages());
            Assert.Contains(string.Format("+{0:N0}", 1000), Messages());
            Assert.Contains(string.Format("{0:N0}", -1000), Messages());
            Assert.False(Part("btnXinHoa").activeSelf || Part("btnXinThua").activeSelf);
            Assert.Empty(Hints(BanCo.PheDo.qCo[4], Part("BoardFrame/BoardCanMove")));  // the game is over: its squares go, my pieces stay
            Engine.Run(1f);
            // After one second, seat 0 shows 500000 + 1000.
            Assert.Equal(string.Format("{0:N0}", 501000), Seat(0).txtCash.text);
            Push("GAME_FINISH", Finish(ePhe.DEN));
            Assert.Contains("THUA", Messages());
            // A finish with KHONG_CO is a draw.
            Push("GAME_FINISH", Finish(ePhe.KHONG_CO));
            Assert.Contains("HÒA", Messages());

            // With phe KHONG_CO this client watches, so the finish names the winning side instead
            // of win or lose.
            Push("GAME_STATE", State(GameState.DANG_CHOI, ePhe.KHONG_CO, ePhe.DO));  // watching
            Push("GAME_FINISH", Finish(ePhe.DEN));
            Assert.Contains("ĐEN THẮNG", Messages());
        }

        internal static void Notices(string zone)
        {
            Table.Start(zone);
            // binh's client is kept so that chat can come from seat 1.
            SmartFox binh = Table.Seat(1, "binh");
            Table.Play("an", zone, 1);
            Push("GAME_STATE", State(GameState.CHO_CHOI, ePhe.DO, ePhe.DO));

            SFSObject cash = SFSObject.NewInstance();
            cash.PutInt("phe", (int)ePhe.DEN);
            cash.PutDouble("userCashAffect", 2000);
            cash.PutUtfString("userMessageAffect", "Bình nhận quà");
            cash.PutDouble("userCash", 502000);
            // The notice is addressed to black, binh's side: its message and +2,000 show, and seat
            // 1 reads 502,000.
            Push("PLAYER_CHANGE_CASH", cash);
            Assert.Contains("Bình nhận quà", Messages());
            Assert.Contains(string.Format("+{0:N0}", 2000), Messages());

            LevelUp("+12 Elo", 12, 5000, 505000);
            // Seat 0 takes the 505,000 from the level-up notice, while seat 1 keeps binh's
            // 502,000.
            Assert.Equal(string.Format("{0:N0}", 505000), Seat(0).txtCash.text);
            Assert.Equal(string.Format("{0:N0}", 502000), Seat(1).txtCash.text);

            binh.Send(new PublicMessageRequest("Chào An", SFSObject.NewInstance()));
            Engine.Run(0.1f);
            // binh's public message appears as a bubble at seat 1's position.
            Assert.Equal(Seat(1).transform.position, Bubble("Chào An").position);
            Emote(binh, "Emo_05");
            // The emote reaches the second child of PlayerChatAnim as an Animator trigger.
            Assert.Equal(new[] { "Emo_05" }, Part("PlayerChatAnim").transform.GetChild(1).GetComponent<Animator>().Triggers);

            Engine.Click(Btn("btnChat"));  // the table's buttons: a quick-chat phrase the table loaded, the screenshot, the settings
            // Child 0 of the quick-chat panel is the phrase State sent, and its bubble appears on
            // seat 0.
            Engine.Click(Find<ChatManager>()._panelQuickChatList.transform.GetChild(0).GetComponent<Button>());
            Engine.Run(0.1f);
            Assert.Equal(Seat(0).transform.position, Bubble("Đi nhanh lên").position);
            Engine.Click(Btn("btnCamera"));
            Engine.Run(0.2f);
            Assert.True(Find<CaptureScreen>().capturePanel.activeSelf);
            Engine.Click(Btn("btnSetting"));
            Assert.True(GameObject.FindGameObjectWithTag("SettingControl").transform.GetChild(0).gameObject.activeSelf);
        }

        // ---- Cờ úp's own ----

        [Fact]
        public void OpenTable_LoadsFaceDownAndTurnedPiecesAndTheCapturedOnes_AlsoAfterAReconnect()
        {
            Open(Config.SFS_ZONE_CO_UP, "binh");
            Assert.Equal("CoUp Game", Engine.ActiveScene);
            // Opening the table sends PLAYER_ENTER_ROOM for room 1.
            Assert.Equal(1, Sent("PLAYER_ENTER_ROOM").Single().Room.Id);

            // "an" plays black, so the board is turned: the server's (c, h) is (8 - c, 9 - h) here. Red to move.
            SFSObject state = State(GameState.DANG_CHOI, ePhe.DEN, ePhe.DO,
                new[] { Q(ePhe.DO, eQuanCo.TUONG, 0, 4, 0), Q(ePhe.DEN, eQuanCo.TUONG, 0, 4, 9), Q(ePhe.DEN, eQuanCo.XE, 4, 0, 9, true), Q(ePhe.DO, eQuanCo.PHAO, 8, 4, 4) },
                Q(ePhe.DO, eQuanCo.MA, 0, 0, 0, true), Q(ePhe.DEN, eQuanCo.XE, 0, 0, 0, true), Q(ePhe.DEN, eQuanCo.TOT, 0, 0, 0));
            Push("GAME_STATE", state);
            Engine.Run(1f);

            Player[] seats = Gm._players;
            Assert.Equal(string.Format("Cờ úp - B1 - Nhanh - cược {0:N0}", 1000), Gm._txtTableName.text);
            Assert.Equal(new[] { "An Nguyễn", "Bình Trần" }, seats.Select(p => p.DisplayName));
            // Black's general, sent at server (4, 9), is at (4, 0) here and is drawn at (0, -270).
            Assert.Equal(BanCo.PheDen.qTuong, BanCo.ViTri[4, 0].QuanCo);
            Assert.Equal(new Vector3(0f, -270f), BanCo.PheDen.qTuong.transform.localPosition);
            // Server (0, 9) is (8, 0) here. That piece was sent with isUp true and is drawn co_up.
            Assert.Equal("co_up", Sprite(BanCo.ViTri[8, 0].QuanCo));
            QuanCo turned = BanCo.ViTri[4, 5].QuanCo;  // the red piece that started as a horse has turned into a cannon
            // thuTu 8 is the horse start in Starts, yet the piece sent at server (4, 4), which is
            // (4, 5) here, is a Phao with IsUp false, drawn as its new kind.
            Assert.True(turned is Phao && turned == BanCo.PheDo.qCo[8] && !turned.IsUp);
            Assert.Equal("do_phao", Sprite(turned));
            Assert.Equal(new[] { "do_ma" }, Captured(seats[0]));  // mine face down: I see what it was
            // In black's captured list, the chariot sent with isUp true shows co_up and the
            // soldier sent without it shows den_tot.
            Assert.Equal(new[] { "co_up", "den_tot" }, Captured(seats[1]));
            Assert.True(seats[1].turnActive.activeSelf && !seats[0].turnActive.activeSelf);
            Assert.Equal("09:59", seats[1].txtTimePlay.text);  // red's clock runs
            // One second of Run took red's 600 s down to 09:59, while black's 540 s stays at
            // 09:00.
            Assert.Equal("09:00", seats[0].txtTimePlay.text);
            Assert.True(Gm._btnXinHoa.gameObject.activeSelf && Gm._btnXinThua.gameObject.activeSelf);

            Reconnect();
            Push("GAME_STATE", state);
            Assert.Equal(new[] { "do_ma" }, Captured(seats[0]));
            Assert.Equal(new[] { "co_up", "den_tot" }, Captured(seats[1]));
            Assert.Equal(turned, BanCo.ViTri[4, 5].QuanCo);
            // Four pieces after the second push: a reload replaces the board rather than adding to
            // it.
            Assert.Equal(4, BanCo.ViTri.Cast<OCo>().Count(o => o.QuanCo != null));
            Assert.Equal(0.8f, Refit(Gm, Gm._board, 648f, 480f), 3);  // a frame lower than the 540 x 600 board
        }

        [Fact]
        public void Start_LaysEveryPieceButTheGeneralsFaceDownOnAClearedBoard()
        {
            Open(Config.SFS_ZONE_CO_UP, "binh");
            // A game was under way: a piece had turned and one was taken.
            Push("GAME_STATE", State(GameState.DANG_CHOI, ePhe.DO, ePhe.DO,
                new[] { Q(ePhe.DO, eQuanCo.TUONG, 0, 4, 0), Q(ePhe.DEN, eQuanCo.TUONG, 0, 4, 9), Q(ePhe.DO, eQuanCo.SY, 4, 4, 4) }, Q(ePhe.DEN, eQuanCo.MA, 0, 0, 0)));
            // GAME_START with the Cờ úp numbering resets everything the earlier state changed.
            Push("GAME_START", Begin(ePhe.DO, ePhe.DO, 30f, false));

            Assert.Equal(32, BanCo.ViTri.Cast<OCo>().Count(o => o.QuanCo != null));
            Assert.Equal(new[] { "do_tuong", "den_tuong" }, new[] { Sprite(BanCo.PheDo.qTuong), Sprite(BanCo.PheDen.qTuong) });
            Assert.All(BanCo.PheDo.qCo.Concat(BanCo.PheDen.qCo), q => Assert.Equal("co_up", Sprite(q)));
            Assert.True(BanCo.PheDo.qCo[4] is Xe && BanCo.ViTri[0, 0].QuanCo == BanCo.PheDo.qCo[4]);  // back to what its square holds
            // The captured list from before the start is emptied.
            Assert.Empty(Captured(Gm._players[1]));
            Assert.True(Gm._players[0].turnActive.activeSelf);
            // Red is to move and "an" is red, so seat 0 shows 30 and seat 1 has no turn time.
            Assert.Equal("30", Gm._players[0].txtTimeTurn.text);
            Assert.Equal("", Gm._players[1].txtTimeTurn.text);
            Assert.False(Gm._btnReady.activeSelf);
            Assert.True(Gm._btnXinHoa.gameObject.activeSelf);
        }

        [Fact]
        public void SelectAndMove_ShowsTheSquaresAFaceDownPieceReachesAndSendsTheMoveInTheServersCoordinates()
        {
            Open(Config.SFS_ZONE_CO_UP, "binh");
            Push("GAME_STATE", State(GameState.CHO_CHOI, ePhe.DEN, ePhe.DO));
            Push("GAME_START", Begin(ePhe.DEN, ePhe.DEN, 30f, false));
            QuanCo xe = BanCo.PheDen.qCo[4];  // server (0, 9): here (8, 0), face down, moves as a chariot

            Assert.Empty(Hints(BanCo.PheDo.qCo[4], Gm._boardCanMove));  // not my piece
            // From (8, 0), squares (8, 1) and (8, 2) are free. (8, 3) holds black's soldier thuTu
            // 10, sent at server (0, 6), and (7, 0) holds its horse thuTu 8.
            Assert.Equal(new[] { "8_1", "8_2" }, Hints(xe, Gm._boardCanMove));
            Assert.True(xe.transform.Find("Chon").gameObject.activeSelf);
            Assert.False(Engine.Click(Child(Gm._boardCanMove, "8_3").GetComponent<Button>()));  // my own soldier stands there
            Assert.Empty(Sent("PLAYER_MOVE"));

            Assert.NotNull(Child(Gm._boardCanMove, "8_2").GetComponent<Image>());  // drawn, so a tap lands on it
            Assert.True(Engine.Click(Child(Gm._boardCanMove, "8_2").GetComponent<Button>()));
            ISFSObject move = Sent("PLAYER_MOVE").Single().Params;
            // 8_2 is (0, 7) for the server; thuTu 4 and quanCo XE go out as the piece holds them.
            Assert.Equal(new[] { (int)eQuanCo.XE, 4, 0, 7 }, new[] { move.GetInt("quanCo"), move.GetInt("thuTu"), move.GetInt("toCot"), move.GetInt("toHang") });
            // Sending the move hides the hint squares.
            Assert.False(Child(Gm._boardCanMove, "8_1").activeSelf);
        }

        [Fact]
        public void MoveRules_EachKindKeepsItsPathPalaceRiverAndTheGeneralsApart()
        {
            Open(Config.SFS_ZONE_CO_UP, "binh");
            Push("GAME_STATE", State(GameState.DANG_CHOI, ePhe.DO, ePhe.DO, new[]
            {
                Q(ePhe.DO, eQuanCo.TUONG, 0, 3, 0), Q(ePhe.DEN, eQuanCo.TUONG, 0, 4, 9), Q(ePhe.DO, eQuanCo.SY, 0, 5, 2),
                Q(ePhe.DO, eQuanCo.TINH, 2, 2, 4), Q(ePhe.DEN, eQuanCo.TOT, 10, 3, 3), Q(ePhe.DO, eQuanCo.PHAO, 6, 1, 2),
                Q(ePhe.DEN, eQuanCo.TOT, 11, 1, 6), Q(ePhe.DEN, eQuanCo.XE, 4, 1, 8), Q(ePhe.DO, eQuanCo.MA, 8, 7, 0),
                Q(ePhe.DO, eQuanCo.TOT, 11, 7, 1), Q(ePhe.DO, eQuanCo.TOT, 10, 0, 5)
            }));
            GameObject hints = Gm._boardCanMove;
            Assert.Equal(new[] { "3_1" }, Hints(BanCo.PheDo.qTuong, hints));  // 4_0 would face the black general
            Assert.Equal(new[] { "4_1", "4_3", "6_1", "6_3" }, Hints(BanCo.PheDo.qCo[0], hints));  // turned: out of the palace too
            Assert.Equal(new[] { "0_2", "0_6", "4_6" }, Hints(BanCo.PheDo.qCo[2], hints));  // 4_2's eye is blocked; turned: across the river too
            // The cannon on its own start (1, 2) slides until blocked. It goes up to (1, 5), then
            // over black's soldier at (1, 6) onto the chariot at (1, 8). It goes down to (1, 0)
            // and left to (0, 2). To the right it reaches (4, 2) before red's advisor at (5, 2),
            // with nothing to take beyond it.
            Assert.Equal(new[] { "0_2", "1_0", "1_1", "1_3", "1_4", "1_5", "1_8", "2_2", "3_2", "4_2" }, Hints(BanCo.PheDo.qCo[6], hints));
            Assert.Equal(new[] { "5_1" }, Hints(BanCo.PheDo.qCo[8], hints));  // its leg at 7_1 blocks 6_2 and 8_2
            // thuTu 11 started on (2, 3), so at (7, 1) it has turned. A soldier short of the river
            // only steps forward.
            Assert.Equal(new[] { "7_2" }, Hints(BanCo.PheDo.qCo[11], hints));
            Assert.Equal(new[] { "0_6", "1_5" }, Hints(BanCo.PheDo.qCo[10], hints));  // across the river: sideways too
        }

        [Fact]
        public void ServerMoves_TurnTheMovedPieceShowWhatWasTakenToWhomAndTheCheck()
        {
            StartAs(Config.SFS_ZONE_CO_UP, ePhe.DO, ePhe.DO);
            Player[] seats = Gm._players;
            SFSObject mine = Move(ePhe.DO, eQuanCo.XE, 6, 1, 9);  // my face-down cannon jumps onto black's face-down horse
            // quanCoBiAn gives the kind the taken piece turns out to be; its taker's list shows it
            // below as den_tot.
            mine.PutInt("quanCoBiAn", (int)eQuanCo.TOT);
            mine.PutBool("isUp", true);
            Push("PLAYER_MOVE", mine);

            QuanCo turned = BanCo.PheDo.qCo[6];
            // qCo[6], the cannon from (1, 2), now stands on (1, 9) as a Xe with IsUp false.
            Assert.True(turned is Xe && !turned.IsUp && BanCo.ViTri[1, 9].QuanCo == turned);
            Assert.Equal("do_xe", Sprite(turned));
            Assert.False(BanCo.PheDen.qCo[8].gameObject.activeSelf);
            Assert.True(BanCo.ViTri[1, 2].QuanCo == null);
            // LastFrom and LastTo mark the start and end squares at the positions BanCo.ToaDo
            // gives.
            Assert.Equal(BanCo.ToaDo(1, 2), Child(Gm._board, "LastFrom").transform.localPosition);
            Assert.Equal(BanCo.ToaDo(1, 9), Child(Gm._board, "LastTo").transform.localPosition);
            Assert.Equal(new[] { "den_tot" }, Captured(seats[0]));  // I took it: I see what it was
            Assert.True(seats[1].turnActive.activeSelf && !seats[0].turnActive.activeSelf);

            // Black's thuTu 7 starts at (7, 7). It jumps red's cannon at (7, 2) onto red's horse
            // at (7, 0) and turns into an elephant.
            SFSObject theirs = Move(ePhe.DEN, eQuanCo.TINH, 7, 7, 0);
            theirs.PutInt("quanCoBiAn", (int)eQuanCo.SY);
            theirs.PutBool("isUp", true);
            theirs.PutBool("chieuTuong", true);
            Push("PLAYER_MOVE", theirs);
            Assert.Equal("den_tinh", Sprite(BanCo.ViTri[7, 0].QuanCo));
            Assert.Equal(new[] { "co_up" }, Captured(seats[1]));  // they took mine face down: unknown to me
            Assert.Contains("CHIẾU TƯỚNG", Messages());
            Assert.Equal(Color.red, BanCo.PheDo.qTuong.imgQuanCo.color);
            Assert.True(seats[0].turnActive.activeSelf);
            // After black's move, curPhe is red again.
            Assert.Equal(ePhe.DO, BanCo.curPhe);
        }

        [Fact]
        public void OthersJoinAndLeave_WhileTheTableWaitsForPlayers() { OthersJoinAndLeave(Config.SFS_ZONE_CO_UP); }

        [Fact]
        public void Ready_SendsPlayerReadyAndShowsTheAnswerOnTheButtonAndTheSeat() { Ready(Config.SFS_ZONE_CO_UP); }

        [Fact]
        public void TurnTimer_ResignsForMeWhenItRunsOut() { TurnTimer(Config.SFS_ZONE_CO_UP); }

        [Fact]
        public void DrawAndResign_SendTheOfferAndTheResignationAndAnswerTheOpponentsOffer()
        {
            StartAs(Config.SFS_ZONE_CO_UP, ePhe.DO, ePhe.DO);
            Assert.True(Engine.Click(Btn("btnXinHoa")));
            Assert.True(Engine.Click(Btn("btnXinHoa")));
            Assert.Equal(2, Sent("PLAYER_XIN_HOA").Count);  // no waiting between offers here
            ResignAndAnswerTheOpponentsOffer();
        }

        [Fact]
        public void Result_ShowsWinLoseOrDrawWithTheCashChangeAndTheWinningSideToAWatcher() { Result(Config.SFS_ZONE_CO_UP); }

        [Fact]
        public void Notices_ShowCashAndEloChangesAndTheChatOnTheSendersSeat() { Notices(Config.SFS_ZONE_CO_UP); }

        [Fact]
        public void Leave_WhilePlayingAsksAndLeavesWhenTheNextGameWaits()
        {
            StartAs(Config.SFS_ZONE_CO_UP, ePhe.DO, ePhe.DO);
            // Asking to leave during play keeps the scene open.
            RegisterLeave();
            Assert.Equal("CoUp Game", Engine.ActiveScene);

            Push("GAME_FINISH", Finish(ePhe.DEN));
            SFSObject waiting = SFSObject.NewInstance();
            waiting.PutInt("phe", (int)ePhe.DO);
            waiting.PutSFSArray("playerList", Arr(P("an", ePhe.DO), P("binh", ePhe.DEN)));
            // The leave goes through once GAME_WAITING for the next game arrives after the finish.
            Push("GAME_WAITING", waiting);
            Left();
        }
    }
}
