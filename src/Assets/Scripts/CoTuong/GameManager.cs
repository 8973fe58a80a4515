/*
 * Runs one client's view of a two-seat networked board-game table on a SmartFox connection taken
 * from ConnectionManager. Awake registers listeners and sends PLAYER_ENTER_ROOM, and the server
 * answers with GAME_STATE. LoadCurrentGame applies that answer at once and rebuilds seats, clocks
 * and pieces. Every other extension response is queued in eventList and run one at a time by
 * DoQueueCommand, but only after isLoadGameDone is set. Seats are chosen from BanCo.playPhe: a
 * seated player is always at index 0, and the board is rotated for the DEN side. Update runs the
 * turn clock locally and sends a resign request when the local player's turn time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using System.Linq;
using Syrevia.Utility;
using UnityEngine.SceneManagement;
using Scripts.Network;
using Syrevia.CoUp;

namespace Syrevia.CoTuong
{
    /// <summary>
    /// Scene controller for the table. Its state is split between its own fields and the static
    /// BanCo board, which the handlers read and write directly.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public GameObject _board;
        public GameObject _boardCanMove;
        public GameObject _btnReady;
        public GameObject _xinHoaButtonHolder;
        public GameObject _xinThuaButtonHolder;
        private ModalPanel modalPanel;
        public Text _txtWaitPlayer;
        public Text _txtTableName;
        /// <summary>
        /// The code indexes seats 0 and 1 directly. GetPlayerIndex(ePhe) only ever returns 0 or 1,
        /// so at least two entries are required.
        /// </summary>
        public Player[] _players;
        public Animator _animator;
        public GameObject _playerChatAnim;
        public OnlineGift onlineGift;

        /// <summary>
        /// Drives Update's countdown, which runs only in DANG_CHOI. It also ends the WaitPlayer and
        /// KeepConnection loops once it changes away from their state.
        /// </summary>
        public GameState _gameState = GameState.NONE;
        /// <summary>
        /// Taken from GAME_STATE and passed to SetPlayerExtraInfo for every player placed by
        /// LoadCurrentGame and GameWaiting.
        /// </summary>
        public float _timeWaiting;
        /// <summary>
        /// Set to true once by ClearBoard. Nothing in this class sets it back to false.
        /// </summary>
        public bool _isBoardClear;
        /// <summary>
        /// Toggled by RegLeaveOk_OnClick. While true, the next GAME_WAIT_PLAYER or GAME_WAITING
        /// event makes the client leave instead of preparing another round.
        /// </summary>
        private bool regLeave = false;

        // SmartFoxClient
        private SmartFox sfs;

        /// <summary>
        /// Read once from the joined room's variables in Awake and copied into each Player.
        /// </summary>
        private string currencyCode;
        /// <summary>
        /// Gate for DoQueueCommand. It is false while LoadCurrentGame rebuilds the table, so queued
        /// events cannot act on a half-built state.
        /// </summary>
        private bool isLoadGameDone;
        /// <summary>
        /// Coroutine of the command being run. DoQueueCommand yields on it before starting the next
        /// one, so commands never overlap.
        /// </summary>
        private Coroutine eventProcess;
        /// <summary>
        /// FIFO of server commands waiting to run. ResponseReceived appends to it and
        /// DoQueueCommand removes from the front.
        /// </summary>
        private List<QueueEvent> eventList;
        static Dictionary<string, int> lt = new Dictionary<string, int>()
        {
            {"PLAYER_MOVE",                  2},
            {"PLAYER_XIN_HOA",               0},
            {"PLAYER_TU_CHOI_HOA",           0},
            {"GAME_WAIT_PLAYER",             0},
            {"GAME_WAITING",                 0},
            {"GAME_START",                   0},
            {"GAME_FINISH",                  1},
            {"PLAYER_READY",                 0},
            {"PLAYER_EARN_EXP",              0},
        };

        void Awake()
        {
            // Keeps Update's clock and the network loop running when the window loses focus.
            Application.runInBackground = true;
            isLoadGameDone = false;
            Waiting.Start();

            // Without an initialized connection the scene goes back to Login and returns before
            // any listener is added. sfs then stays null, so FixedUpdate does nothing.
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }

            // Register callbacks
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            // Every extension response, including GAME_STATE, comes in through ResponseReceived.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            // The list must exist before DoQueueCommand starts on the next line. It must also
            // exist before any response is dispatched by ProcessEvents in FixedUpdate.
            eventList = new List<QueueEvent>();

            StartCoroutine(DoQueueCommand());
            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();

            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].CurrencyCode = currencyCode;
            }

            // All modal prompts in this class, including the draw offer and the leave
            // confirmation, go through this shared panel.
            modalPanel = ModalPanel.Instance();
            modalPanel.isCanvasOverlay = true;

			// Expects objects tagged InviteManager and UserInfoInGame in the scene.
			// FindGameObjectWithTag returns null if they are absent.
			InviteManager invite = GameObject.FindGameObjectWithTag("InviteManager").GetComponent<InviteManager>();
			invite.GameName = Syrevia.Utility.Config.SFS_ZONE_CO_TUONG;

            GetUserInfoInGame userInfoInGame = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
            userInfoInGame.GameName = Syrevia.Utility.Config.SFS_ZONE_CO_TUONG;


            // ScaleBoard waits for the end of the frame so the RectTransform sizes it reads are
            // already laid out.
            StartCoroutine(ScaleBoard());
            // The board must be built before PlayerEnterRoom, because the GAME_STATE reply places
            // pieces through SetQuanCo.
            BanCo.Init(_board.transform, _boardCanMove.transform);
            PlayerEnterRoom();
            // The busy indicator stays up until the first extension response, when
            // ResponseReceived stops it.
            Waiting.Start();
        }

        /// <summary>
        /// Local turn countdown. Only the clock of the side whose turn it is (BanCo.curPhe) ticks.
        /// The server sends the authoritative times with each move.
        /// </summary>
        void Update()
        {
            if (_gameState != GameState.DANG_CHOI)
                return;

            int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);

            // A value of -1 marks a clock that is not running. PlayerMove sets it on the player
            // who just moved, and the timeout branch below sets it too.
            if (_players[curPlayerIndex].TimeTurn == -1)
                return;

            // Clamps a small overshoot to zero. For example, 0.01 minus a frame of 0.016 gives
            // -0.006, which becomes 0 on the next frame.
            if (_players[curPlayerIndex].TimeTurn <= 0 && _players[curPlayerIndex].TimeTurn > -1)
                _players[curPlayerIndex].TimeTurn = 0;

            // Only the local player's own timeout sends a resign. An opponent's clock is held near
            // zero frame by frame until the server's next message ends the turn.
            if (BanCo.curPhe == BanCo.playPhe && _players[curPlayerIndex].TimeTurn == 0)
            {
                // Setting -1 before sending stops the early return above from letting the request
                // go out again on later frames.
                _players[curPlayerIndex].TimeTurn = -1;
                PlayerChiuThua();
            }
            else
            {
                _players[curPlayerIndex].TimeTurn -= Time.deltaTime;
                // The total game clock is not clamped. It is overwritten by the server's
                // timeRemainDo and timeRemainDen on each move.
                _players[curPlayerIndex].TimePlay -= Time.deltaTime;
            }
        }

        void FixedUpdate()
        {
            if (sfs != null)
            {
                // SmartFox events are dispatched here, on the main thread. Every listener
                // registered in Awake runs inside this call.
                sfs.ProcessEvents();
            }
        }

        void ResponseReceived(BaseEvent evt)
        {
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];

            // A response whose status is false is dropped without any message, whatever its
            // command.
            if (!pars.GetBool("status"))
                return;

            if (cmd == "SYREVIA_MESSAGE")
            {
                string title = pars.GetUtfString("title");
                string message = pars.GetUtfString("message");
                modalPanel.Show(message, title, false, "Đóng");
            }
            else if (cmd == "GAME_STATE")
            {
                // GAME_STATE skips the queue, because running it is what sets isLoadGameDone and
                // lets the queue run at all.
                LoadCurrentGame(pars);
            }
            else
            {
                // All other commands run later, in arrival order, via DoQueueCommand and
                // DoCommand.
                QueueEvent q = new QueueEvent(cmd, pars);
                eventList.Add(q);
            }
        }

        void OnConnectionLost(BaseEvent evt)
        {
            // Removes the listeners before loading Login, so no handler runs during the scene
            // change.
            reset();
            SceneManager.LoadScene("Login");
        }

        void OnConnectionResume(BaseEvent evt)
        {
            // After a reconnect, asks for the full state again. LoadCurrentGame then holds the
            // queue while it resyncs, and entries already queued stay in eventList.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), sfs.LastJoinedRoom));
        }

        void OnConnectionRetry(BaseEvent evt)
        {
            Waiting.Start();
        }

        void OnPublicMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            string message = (string)evt.Params["message"];
            var data = (SFSObject)evt.Params["data"];
            bool isChatIcon = data.GetBool("isIcon");

            int playerIndex = GetPlayerIndex(sender.Name);
            // A sender who is not in either seat, such as a spectator, is shown as a general
            // message instead of a bubble by an avatar.
            if (playerIndex < 0)
            {
                PublicMessage(message);
                return;
            }
            // For icon chats the message text is used as the Animator trigger name. The children
            // of _playerChatAnim must be ordered like _players, because the child at the seat
            // index is moved over that seat's avatar.
            if (isChatIcon)
            {
                _playerChatAnim.transform.GetChild(playerIndex).position = Commons.CenterPosOfRectTransform(_players[playerIndex].imgAvatar.GetComponent<RectTransform>());
                _playerChatAnim.transform.GetChild(playerIndex).GetComponent<Animator>().SetTrigger(message);
            }
            else
            {
                StartCoroutine(Commons.ShowChat(message, _players[playerIndex].gameObject, 2f));
            }
        }

        void OnUserEnterRoom(BaseEvent evt)
        {
            // Acts only when the local user holds seat 0 and seat 1 is empty. The newcomer gets
            // side KHONG_CO and zero time until the server sends table data.
            if (_players[0].UserName != sfs.MySelf.Name || _players[1].IsActive())
                return;

            User user = (User)evt.Params["user"];
            _players[1].SetActive(true);
            _players[1].SetPlayerInfo(user, false);
            _players[1].SetPlayerExtraInfo(ePhe.KHONG_CO, 0);
        }

        void OnUserExitRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            // When the local user is removed from the room, the client returns to the lobby after
            // a short delay, in ForceLeaveRoom.
            if (user == sfs.MySelf)
            {
                StartCoroutine(ForceLeaveRoom());
            }
            else
            {
                // During play a departing user keeps the seat, so the board and clocks stay as
                // they are until the server's own events change them.
                if (_gameState == GameState.DANG_CHOI)
                    return;

                if (_players[0].UserName == user.Name)
                    _players[0].Leave();
                else if (_players[1].UserName == user.Name)
                    _players[1].Leave();
            }
        }

        /// <summary>
        /// Removes every listener on the shared connection, not only the ones added in Awake. It is
        /// called before each scene change in this class.
        /// </summary>
        void reset()
        {
            // Remove SFS2X listeners
            sfs.RemoveAllEventListeners();
        }

        /// <summary>
        /// Runs for the life of the scene, checking once per frame whether a queued command can
        /// start.
        /// </summary>
        IEnumerator DoQueueCommand()
        {
            while (true)
            {
                if (eventList.Count > 0 && isLoadGameDone)
                {
                    // Waiting on the previous coroutine, together with the one-frame yield in
                    // DoCommand, places each command at least one frame after the one before.
                    if (eventProcess != null)
                        yield return eventProcess;
                    // The head entry is read before it is removed. Entries added while a command
                    // runs go to the back of the list.
                    eventProcess = StartCoroutine(DoCommand(eventList[0].Command, eventList[0].Params));
                    eventList.RemoveAt(0);
                }
                yield return null;
            }
        }

        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            // Commands not listed here are removed from the queue and ignored.
            switch (cmd)
            {
                case "PLAYER_MOVE":
                    PlayerMove(pars);
                    break;
                case "PLAYER_XIN_HOA":
                    PlayerXinHoa();
                    break;
                case "PLAYER_TU_CHOI_HOA":
                    PlayerTuChoiHoa();
                    break;                
                case "GAME_WAIT_PLAYER":
                    GameWaitPlayer();
                    break;
                case "GAME_WAITING":
                    GameWaiting(pars);
                    break;
                case "GAME_START":
                    GameStart(pars);
                    break;
                case "GAME_FINISH":
                    GameFinished(pars);
                    break;
                case "PLAYER_READY":
                    PlayerReady(pars);
                    break;
                case "PLAYER_EARN_EXP":
                    // Started as its own coroutine, so the queue does not wait out the delays
                    // inside PlayerEarnExp before running the next command.
                    StartCoroutine(PlayerEarnExp(pars));
                    break;
                case "PLAYER_CHANGE_CASH":
                    PlayerChangeCash(pars);
                    break;
                case "ONLINE_GIFT_START":
                    OnlineGiftStart(pars);
                    break;
                case "PLAYER_CHANGE_STATE":
                    // Friend-list notifications are passed to UserFriends with no effect on the
                    // table.
                    UserFriends.UpdateFriendState(pars.GetUtfString("userId"), pars.GetInt("state"));
                    break;
                case "FRIEND_REQUEST_NOTIFY":
                    UserFriends.AddFriendRequest(pars.GetUtfString("userId"), pars.GetUtfString("username"), pars.GetUtfString("displayName"), pars.GetFloat("star"), pars.GetUtfString("avatar"), pars.GetInt("state"));
                    break;
                case "USER_RELATIONSHIP_UPDATE":
                    UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
                    break;
            }
            yield return null;
        }

        void PlayerEnterRoom()
        {
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Rebuilds the whole table from a GAME_STATE snapshot. It is used on entering the room and
        /// again after a connection resume.
        /// </summary>
        void LoadCurrentGame(SFSObject pars)
        {
            // Holds the queue so no move or finish event is applied to a table that is being
            // rebuilt.
            isLoadGameDone = false;
            // The room's Nhanh variable picks the table title. {1:N0} prints the stake with group
            // separators and no decimals, so 10000 shows as 10,000 in an English culture.
            bool isNhanh = ((UserVariable)sfs.LastJoinedRoom.GetVariable("Nhanh")).GetBoolValue();
            if (isNhanh)
            {
                _txtTableName.text = string.Format("Cờ tướng - B{0} - Nhanh - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
            }
            else
            {
                _txtTableName.text = string.Format("Cờ tướng - B{0} - Chậm - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
            }
            _timeWaiting = pars.GetFloat("timeWaiting");
            _gameState = (GameState)pars.GetInt("gameState");
            ChatManager quickChatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            quickChatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());
            // playPhe must be set before the loop, because SetPlayerIndex and GetPlayerIndex
            // depend on it to map sides to seats.
            BanCo.playPhe = (ePhe)pars.GetInt("phe");
            BanCo.curPhe = (ePhe)pars.GetInt("curPhe");


            ISFSArray playerInGame = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < playerInGame.Count; i++)
            {
                ISFSObject player = playerInGame.GetSFSObject(i);
                ePhe ptPhe = (ePhe)player.GetInt("phe");
                int playerIndex = SetPlayerIndex(ptPhe);

                _players[playerIndex].SetActive(true);
                _players[playerIndex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"), player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), player.GetBool("isReady"));
                _players[playerIndex].SetPlayerExtraInfo(ptPhe, _timeWaiting);
            }

            if (_gameState == GameState.DANG_CHOI)
            {
                // Remaining times come per side, DO and DEN, so they are assigned to whichever
                // seat holds that side.
                if (_players[0].Phe == ePhe.DEN)
                {
                    _players[1].TimePlay = pars.GetFloat("timeRemainDo");
                    _players[0].TimePlay = pars.GetFloat("timeRemainDen");
                }
                else
                {
                    _players[0].TimePlay = pars.GetFloat("timeRemainDo");
                    _players[1].TimePlay = pars.GetFloat("timeRemainDen");
                }

                ISFSArray banCo = pars.GetSFSArray("banCo");
                for (int i = 0; i < banCo.Count; i++)
                {
                    ISFSObject banit = banCo.GetSFSObject(i);
                    ePhe quanPhe = (ePhe)banit.GetInt("phe");
                    eQuanCo quanCo = (eQuanCo)banit.GetInt("quanCo");
                    int thuTu = banit.GetInt("thuTu");
                    int hang = banit.GetInt("hang");
                    int cot = banit.GetInt("cot");

                    SetQuanCo(quanPhe, quanCo, cot, hang, thuTu);
                }

                // Each captured piece is credited to the other seat. For a local DO player, a
                // captured DEN piece gives GetPlayerIndex(DEN) = 1, so 1 - 1 = 0 and it is
                // credited to seat 0.
                ISFSArray quanEatenList = pars.GetSFSArray("quanBiAnList");
                for (int i = 0; i < quanEatenList.Count; i++)
                {
                    ISFSObject quanBiAnObj = quanEatenList.GetSFSObject(i);
                    ePhe quanPhe = (ePhe)quanBiAnObj.GetInt("phe");
                    eQuanCo quanCo = (eQuanCo)quanBiAnObj.GetInt("quanCo");
                    int playerIndex = 1 - GetPlayerIndex(quanPhe);
                    _players[playerIndex].AddQuanAn(quanCo);
                }

                // Only the side to move gets a running turn clock and the turn marker.
                int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);
                _players[curPlayerIndex].TimeTurn = pars.GetFloat("timeRemain");
                _players[curPlayerIndex].turnActive.gameObject.SetActive(true);

                // Spectators (playPhe KHONG_CO) get no draw or resign buttons.
                if (BanCo.playPhe != ePhe.KHONG_CO)
                {
                    _xinHoaButtonHolder.SetActive(true);
                    _xinThuaButtonHolder.SetActive(true);
                }
                // Started on each rejoin during play. The loop ends once _gameState leaves
                // DANG_CHOI.
                StartCoroutine(KeepConnection());
            }
            else if (_gameState == GameState.CHO_CHOI)
            {
                if (BanCo.playPhe != ePhe.KHONG_CO)
                {
                    _btnReady.SetActive(true);
                    // The ready button's label follows seat 0, which is the local player whenever
                    // playPhe is a real side.
                    if (_players[0].IsReady)
                        _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                    else
                        _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
                else
                {
                    _btnReady.SetActive(false);
                }
            }
            else if (_gameState == GameState.CHO_THEM_NGUOI)
            {
                GameWaitPlayer();
            }
            // The online gift is set up only when the snapshot includes its info.
            if (pars.ContainsKey("onlineGiftInfo"))
            {
                onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
            }

            // Releases the queue. Commands received while loading now run in order.
            isLoadGameDone = true;
        }

        void PlayerReady(SFSObject pars)
        {
            string userName = pars.GetUtfString("userName");
            bool isReady = pars.GetBool("isReady");

            // Only the two seats are searched. The first seat whose user name matches is updated,
            // and an unknown name changes nothing.
            for (int i = 0; i < 2; i++)
            {
                if (_players[i].UserName == userName)
                {
                    _players[i].IsReady = isReady;
                    // The ready button is shown and relabelled only when the event concerns seat
                    // 0.
                    if (i == 0)
                    {
                        _btnReady.gameObject.SetActive(true);
                        if (_players[0].IsReady)
                            _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                        else
                            _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                        ClearBoard();
                    }
                    break;
                }
            }
        }

        void PlayerChiuThua()
        {
            ISFSObject pars = SFSObject.NewInstance();
            // The local variable hides the field, and the request goes to the current
            // ConnectionManager connection. Update calls this on the local timeout.
            SmartFox sfs = ConnectionManager.Connection;

            sfs.Send(new ExtensionRequest("PLAYER_XIN_THUA", pars, sfs.LastJoinedRoom));
        }

        void PlayerMove(SFSObject pars)
        {
            // Clears any local selection and move highlights so they do not stay on the board
            // after the server applies a move.
            if (BanCo.QuanCoSelected != null)
            {
                BanCo.QuanCoSelected.Select(false);
                BanCo.QuanCoSelected = null;
                BanCo.ResetCanMove();
            }

            ePhe ptPhe = (ePhe)pars.GetInt("phe");
            eQuanCo ptCo = (eQuanCo)pars.GetInt("quanCo");
            int ptThuTu = pars.GetInt("thuTu");
            int ptHang = pars.GetInt("toHang");
            int ptCot = pars.GetInt("toCot");
            int playerIndex = GetPlayerIndex(ptPhe);

            // A DEN client sees the board rotated 180 degrees. With 10 ranks (hang 0-9) and 9
            // files (cot 0-8), server square (0,0) becomes (8,9). SetQuanCo applies the same flip.
            if (BanCo.playPhe == ePhe.DEN)
            {
                ptHang = 9 - ptHang;
                ptCot = 8 - ptCot;
            }
            cPhe ph;
            if (ptPhe == ePhe.DO)
            {
                ph = BanCo.PheDo;
            }
            else
            {
                ph = BanCo.PheDen;
            }
            QuanCo qc = null;
            // thuTu picks which copy of a piece type moves. TUONG has only one copy, so it ignores
            // thuTu.
            switch (ptCo)
            {
                case eQuanCo.TUONG:
                    qc = ph.qTuong;
                    break;
                case eQuanCo.SY:
                    qc = ph.qSy[ptThuTu];
                    break;
                case eQuanCo.TINH:
                    qc = ph.qTinh[ptThuTu];
                    break;
                case eQuanCo.XE:
                    qc = ph.qXe[ptThuTu];
                    break;
                case eQuanCo.PHAO:
                    qc = ph.qPhao[ptThuTu];
                    break;
                case eQuanCo.MA:
                    qc = ph.qMa[ptThuTu];
                    break;
                case eQuanCo.TOT:
                    qc = ph.qTot[ptThuTu];
                    break;
            }
            // An unmatched piece type leaves qc null, so nothing moves on the board. Captures,
            // clocks and the turn below are still updated.
            if (qc != null)
            {
                int fromCot = qc.Cot;
                int fromHang = qc.Hang;
                // The target square is read before MoveTo overwrites it. A piece standing there is
                // credited to the mover's seat as a capture.
                if (BanCo.ViTri[ptCot, ptHang].TenQuanCo != eQuanCo.KHONG_CO)
                {
                    _players[playerIndex].AddQuanAn(BanCo.ViTri[ptCot, ptHang].TenQuanCo);
                }

                qc.MoveTo(ptCot, ptHang);
                // The from-square was saved before the move, so the last-move marker spans the old
                // and new squares.
                BanCo.SetLastMove(fromCot, fromHang, ptCot, ptHang);
            }

            // ph is the mover's side. Having moved, the mover's own general is no longer marked as
            // threatened.
            ph.qTuong.IsEatThreaten = false;
            // The presence of the chieuTuong key, not its value, marks the opponent's general as
            // threatened and shows the popup.
            if (pars.ContainsKey("chieuTuong"))
            {
                StartCoroutine(Commons.TextPopUp("CHIẾU TƯỚNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1, true, true, 1));

                if (ptPhe == ePhe.DO)
                {
                    BanCo.PheDen.qTuong.IsEatThreaten = true;
                }
                else
                {
                    BanCo.PheDo.qTuong.IsEatThreaten = true;
                }
            }
            else
            {
                if (ptPhe == ePhe.DO)
                {
                    BanCo.PheDen.qTuong.IsEatThreaten = false;
                }
                else
                {
                    BanCo.PheDo.qTuong.IsEatThreaten = false;
                }
            }

            if (_players[0].Phe == ePhe.DEN)
            {
                _players[1].TimePlay = pars.GetFloat("timeRemainDo");
                _players[0].TimePlay = pars.GetFloat("timeRemainDen");
            }
            else
            {
                _players[0].TimePlay = pars.GetFloat("timeRemainDo");
                _players[1].TimePlay = pars.GetFloat("timeRemainDen");
            }

            // Stops the mover's clock. From the next frame, Update counts down the other seat,
            // because curPhe changes just below.
            _players[playerIndex].TimeTurn = -1;
            _players[playerIndex].turnActive.gameObject.SetActive(false);
            if (ptPhe == ePhe.DO)
            {
                BanCo.curPhe = ePhe.DEN;
            }
            else
            {
                BanCo.curPhe = ePhe.DO;
            }

            // The seat that is not the mover's gets the server's turn time. Each move therefore
            // hands the running clock from one seat to the other.
            _players[1 - playerIndex].TimeTurn = pars.GetFloat("timeRemain");
            _players[1 - playerIndex].turnActive.gameObject.SetActive(true);

            if (BanCo.playPhe == BanCo.curPhe)
            {
                Commons.Vibrate();
            }

            // The counter goes down by one per move and stops at zero.
            if (BanCo.moveToDrawRequest > 0)
            {
                BanCo.moveToDrawRequest--;
            }
        }

        void PlayerXinHoa()
        {
            // The two buttons call DongYHoa or TuChoiHoa, which send the local player's reply to
            // the server.
            modalPanel.Show("Đối thủ xin hòa!", string.Empty, false, "Đồng ý", "Không cho", DongYHoa, TuChoiHoa);
        }

        void PlayerTuChoiHoa()
        {
            ShowModal("Đối thủ từ chối hòa!");
        }

        void PlayerChangeCash(SFSObject pars)
        {
            ePhe phe = (ePhe)pars.GetInt("phe");
            int playerIndex = GetPlayerIndex(phe);
            double cashAffect = pars.GetDouble("userCashAffect");
            string message = pars.GetUtfString("userMessageAffect");
            if (playerIndex >= 0)
            {
                _players[playerIndex].UserCash = pars.GetDouble("userCash");
            }
            // Shows the cash change at the seat and posts the server's message text as a public
            // message.
            ShowCashAffect(playerIndex, cashAffect);
            PublicMessage(message);
        }

        IEnumerator ForceLeaveRoom()
        {
            // Hides the ready button at once, then waits three seconds before removing listeners
            // and loading the lobby.
            _btnReady.SetActive(false);
            yield return new WaitForSeconds(3);

            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        public void PlayerLeaveRoom()
        {
            // A seated player cannot leave mid-game. Instead, a confirmation toggles regLeave, and
            // the leave happens at the next waiting event.
            if (BanCo.playPhe != ePhe.KHONG_CO && _gameState == GameState.DANG_CHOI)
            {
                string messsage = "Bạn đăng ký rời bàn khi hết ván?";
                // The same prompt works both ways: while a leave is registered, confirming cancels
                // it.
                if (regLeave)
                    messsage = "Bạn hủy đăng ký rời bàn?";
                modalPanel.Show(messsage, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
            }
            else
            {
                // Listeners are removed before the leave request, so the resulting USER_EXIT_ROOM
                // for the local user never reaches OnUserExitRoom and starts ForceLeaveRoom.
                reset();
                sfs.Send(new Sfs2X.Requests.LeaveRoomRequest());
                AutoFade.LoadLevel("Syrevia Lobby");
            }
        }

        void GameWaitPlayer()
        {
            // After a finished game _gameState is KET_THUC, not DANG_CHOI, so PlayerLeaveRoom
            // takes its immediate-leave branch.
            if (regLeave)
            {
                PlayerLeaveRoom();
            }
            else
            {
                if (_players[1].IsActive())
                    _players[1].Leave();

                // The state must be set before WaitPlayer starts, because its loop runs only while
                // the state is CHO_THEM_NGUOI.
                _gameState = GameState.CHO_THEM_NGUOI;
                _btnReady.SetActive(false);
                ClearBoard();
                StartCoroutine(WaitPlayer());
            }
        }

        void GameWaiting(SFSObject pars)
        {
            if (regLeave)
            {
                PlayerLeaveRoom();
            }
            else
            {
                _gameState = GameState.CHO_CHOI;

                // As in LoadCurrentGame, playPhe is set before SetPlayerIndex maps the listed
                // players to seats.
                BanCo.playPhe = (ePhe)pars.GetInt("phe");
                ISFSArray playerList = pars.GetSFSArray("playerList");
                // Tracks which seats the list filled, so any seat left unfilled is emptied by the
                // loop after it.
                bool[] seated = new bool[_players.Length];
                for (int i = 0; i < playerList.Count; i++)
                {
                    ISFSObject ptPlayer = playerList.GetSFSObject(i);
                    ePhe ptPhe = (ePhe)ptPlayer.GetInt("phe");
                    int playerIndex = SetPlayerIndex(ptPhe);
                    seated[playerIndex] = true;

                    _players[playerIndex].SetActive(true);
                    // Everyone starts the waiting phase as not ready, whatever flag they had
                    // before.
                    _players[playerIndex].SetPlayerInfo(ptPlayer.GetUtfString("userID"), ptPlayer.GetUtfString("userName"), ptPlayer.GetUtfString("displayName"), ptPlayer.GetDouble("userCash"), ptPlayer.GetUtfString("userAvatar"), ptPlayer.GetInt("sex"), ptPlayer.GetInt("vipID"), ptPlayer.GetDouble("star"), false);
                    _players[playerIndex].SetPlayerExtraInfo(ptPhe, _timeWaiting);
                }
                for (int i = 0; i < _players.Length; i++)
                {
                    if (!seated[i])
                        _players[i].Leave();
                }

                if (BanCo.playPhe != ePhe.KHONG_CO)
                {
                    _btnReady.SetActive(true);
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
                else
                {
                    _btnReady.SetActive(false);
                }
            }
        }

        void GameStart(SFSObject pars)
        {
            // The board is reset before the new pieces are placed, so pieces from the previous
            // game do not remain.
            BanCo.ResetBanCo();

            _players[0].ClearGameInfo();
            _players[1].ClearGameInfo();

            _gameState = GameState.DANG_CHOI;
            BanCo.playPhe = (ePhe)pars.GetInt("phe");
            BanCo.curPhe = (ePhe)pars.GetInt("curPhe");

            if (_players[0].Phe == ePhe.DEN)
            {
                _players[1].TimePlay = pars.GetFloat("timeRemainDo");
                _players[0].TimePlay = pars.GetFloat("timeRemainDen");
            }
            else
            {
                _players[0].TimePlay = pars.GetFloat("timeRemainDo");
                _players[1].TimePlay = pars.GetFloat("timeRemainDen");
            }
            // BanCo receives seat 0's total time, which is the local player's whenever playPhe is
            // a real side.
            BanCo.timePlayer = _players[0].TimePlay;

            int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);
            _players[curPlayerIndex].TimeTurn = pars.GetFloat("timeRemain");
            _players[curPlayerIndex].turnActive.gameObject.SetActive(true);

            ISFSArray banCo = pars.GetSFSArray("banCo");
            for (int i = 0; i < banCo.Count; i++)
            {
                ISFSObject banit = banCo.GetSFSObject(i);
                ePhe quanPhe = (ePhe)banit.GetInt("phe");
                eQuanCo quanCo = (eQuanCo)banit.GetInt("quanCo");
                int thuTu = banit.GetInt("thuTu");
                int hang = banit.GetInt("hang");
                int cot = banit.GetInt("cot");

                SetQuanCo(quanPhe, quanCo, cot, hang, thuTu);
            }

            _btnReady.gameObject.SetActive(false);
            if (BanCo.playPhe != ePhe.KHONG_CO)
            {
                _xinHoaButtonHolder.SetActive(true);
                _xinThuaButtonHolder.SetActive(true);
            }
            // The device vibrates only when the local player moves first. PlayerMove does the same
            // on each change of turn.
            if (BanCo.playPhe == BanCo.curPhe)
            {
                Commons.Vibrate();
            }

            StartCoroutine(KeepConnection());
        }

        void GameFinished(SFSObject pars)
        {
            _xinHoaButtonHolder.SetActive(false);
            _xinThuaButtonHolder.SetActive(false);

            // phe is the winning side, and KHONG_CO means a draw. Spectators see which colour won,
            // while players see a win or loss text.
            ePhe phe = (ePhe)pars.GetInt("phe");
            if (phe == ePhe.KHONG_CO)
            {
                StartCoroutine(Commons.TextFallDown("HÒA", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3, 3), 1f, true, true, 1));
            }
            else
            {
                if (BanCo.playPhe == ePhe.KHONG_CO)
                {
                    StartCoroutine(Commons.TextFallDown(((phe == ePhe.DO) ? "ĐỎ" : "ĐEN") + " THẮNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3, 3), 1f, true, true, 1));
                }
                else
                {
                    if (BanCo.playPhe == phe)
                    {
                        StartCoroutine(Commons.TextFallDown("THẮNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3, 3), 1f, true, true, 1));
                    }
                    else
                    {
                        StartCoroutine(Commons.TextFallDown("THUA", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3, 3), 1f, true, true, 1));
                    }
                }
            }

            // Cash results are optional. Each entry updates the balance of the seat that holds its
            // side and shows the change there.
            if (pars.ContainsKey("userAffect"))
            {
                ISFSArray playerList = pars.GetSFSArray("userAffect");
                for (int i = 0; i < playerList.Count; i++)
                {
                    ISFSObject ptPlayer = playerList.GetSFSObject(i);
                    ePhe ptPhe = (ePhe)ptPlayer.GetInt("phe");
                    int playerIndex = GetPlayerIndex(ptPhe);
                    _players[playerIndex].UserCash = ptPlayer.GetDouble("userCash");

                    double userCashAffect = ptPlayer.GetDouble("userCashAffect");
                    ShowCashAffect(playerIndex, userCashAffect);
                }
            }

            // KET_THUC stops Update's countdown and ends the KeepConnection loop after its current
            // wait. Clearing curPhe and the highlights stops any further move display.
            _gameState = GameState.KET_THUC;
            BanCo.curPhe = ePhe.KHONG_CO;
            BanCo.ResetCanMove();
        }

        void OnlineGiftStart(SFSObject pars)
        {
            ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(onlineGiftInfo);
        }

        public void ClearBoard()
        {
            // Returns early on later calls, because only the first call changes the flag.
            if (_isBoardClear)
                return;
            _isBoardClear = true;
        }

        void DongYHoa()
        {
            SFSObject pars = SFSObject.NewInstance();
            SmartFox sfs = ConnectionManager.Connection;

            sfs.Send(new ExtensionRequest("PLAYER_DONG_Y_HOA", pars, sfs.LastJoinedRoom));
        }

        void TuChoiHoa()
        {
            SFSObject pars = SFSObject.NewInstance();
            SmartFox sfs = ConnectionManager.Connection;

            sfs.Send(new ExtensionRequest("PLAYER_TU_CHOI_HOA", pars, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Places one piece from a server record, with the same rotation as PlayerMove for a DEN
        /// client. thutu picks the copy within the piece type's array.
        /// </summary>
        void SetQuanCo(ePhe phe, eQuanCo ten, int cot, int hang, int thutu)
        {
            if (BanCo.playPhe == ePhe.DEN)
            {
                hang = 9 - hang;
                cot = 8 - cot;
            }
            cPhe quanPhe = null;
            if (phe == ePhe.DO)
            {
                quanPhe = BanCo.PheDo;
            }
            else
            {
                quanPhe = BanCo.PheDen;
            }
            switch (ten)
            {
                case eQuanCo.TUONG:
                    quanPhe.qTuong.Show(cot, hang);
                    break;
                case eQuanCo.SY:
                    quanPhe.qSy[thutu].Show(cot, hang);
                    break;
                case eQuanCo.TINH:
                    quanPhe.qTinh[thutu].Show(cot, hang);
                    break;
                case eQuanCo.XE:
                    quanPhe.qXe[thutu].Show(cot, hang);
                    break;
                case eQuanCo.PHAO:
                    quanPhe.qPhao[thutu].Show(cot, hang);
                    break;
                case eQuanCo.MA:
                    quanPhe.qMa[thutu].Show(cot, hang);
                    break;
                case eQuanCo.TOT:
                    quanPhe.qTot[thutu].Show(cot, hang);
                    break;
            }
        }

        /// <summary>
        /// Maps a side to a seat. A spectator sees DO in seat 0 and every other side in seat 1. A
        /// player has their own side in seat 0 and any other side, even KHONG_CO, in seat 1. For
        /// example, a local DEN player with phe DO gives 1.
        /// </summary>
        int SetPlayerIndex(ePhe phe)
        {
            if (BanCo.playPhe == ePhe.KHONG_CO)
            {
                if (phe == ePhe.DO)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (BanCo.playPhe == phe)
                    return 0;
                return 1;
            }
        }

        /// <summary>
        /// Same mapping as SetPlayerIndex. It never returns -1, so callers that index _players with
        /// it always get seat 0 or 1.
        /// </summary>
        public int GetPlayerIndex(ePhe phe)
        {
            if (BanCo.playPhe == ePhe.KHONG_CO)
            {
                if (phe == ePhe.DO)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (BanCo.playPhe == phe)
                    return 0;
                return 1;
            }
        }

        /// <summary>
        /// Linear search over all seats by user name. It returns -1 when nobody matches, and
        /// OnPublicMessage relies on that for spectators.
        /// </summary>
        public int GetPlayerIndex(string userName)
        {
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    return i;
                }
            }
            return -1;
        }

        void ShowCashAffect(int playerIndex, double cashAffect)
        {
            // No bounds check here, so playerIndex must be a valid seat.
            _players[playerIndex].ShowCashAffect(cashAffect);
        }

        /// <summary>
        /// Waits one second, then floats an Elo label from seat 0 upward. A level-up adds a text
        /// and, 1.5 s later, a cash update.
        /// </summary>
        IEnumerator PlayerEarnExp(SFSObject pars)
        {
            double exp = pars.GetDouble("expEarn");

            yield return new WaitForSeconds(1);
            GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));

            // Non-negative values get an explicit plus sign, so 12 shows as "+12 Elo" and -5 shows
            // as "-5 Elo".
            if (exp >= 0)
                g.GetComponent<Text>().text = string.Format("+{0:N0} Elo", exp);
            else
                g.GetComponent<Text>().text = string.Format("{0:N0} Elo", exp);

            g.transform.position = Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            // SetParent keeps the world position by default, so the label stays over seat 0 and
            // the offsets below are applied in the new parent's local space.
            g.transform.SetParent(messageManager.transform);
            g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10f);

            // The label starts 10 units above the seat and moves to 40 units above its starting
            // point over two seconds.
            Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40f);
            g.transform.localScale = new Vector3(1, 1, 1);
            StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2, true, true, 1));
            bool isLevelUp = pars.GetBool("isLevelUp");
            if (isLevelUp)
            {
                yield return new WaitForSeconds(1f);
                StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1, true, true, 1));

                yield return new WaitForSeconds(1.5f);
                ShowCashAffect(0, pars.GetDouble("userCashAffect"));
                _players[0].UserCash = pars.GetDouble("userCash");
            }
        }

        public void ShowModal(string msg)
        {
            modalPanel.Show(msg, string.Empty, true, "OK");
        }

        /// <summary>
        /// Fits the board inside its parent while keeping the aspect ratio. Both branches choose
        /// the smaller of the two ratios. For example, a 900x1000 board in an 800x600 parent gives
        /// min(0.889, 0.6) = 0.6, and a 900x900 board in a 1200x1000 parent is enlarged by 1.111.
        /// </summary>
        IEnumerator ScaleBoard()
        {
            yield return new WaitForEndOfFrame();
            float pH = _board.transform.parent.GetComponent<RectTransform>().rect.height;
            float pW = _board.transform.parent.GetComponent<RectTransform>().rect.width;
            float h = _board.transform.GetComponent<RectTransform>().rect.height;
            float w = _board.transform.GetComponent<RectTransform>().rect.width;
            float hscale = pH / h;
            float wscale = pW / w;
            float scale = 1; ;
            if (w > pW || h > pH)
            {
                scale = Mathf.Min(wscale, hscale);
            }
            else if (w <= pW && h <= pH)
            {
                if (hscale > wscale)
                {
                    scale = wscale;
                }
                else
                {
                    scale = hscale;
                }
            }
            _board.transform.localScale = new Vector3(scale, scale, scale);
            // The highlight layer gets the same scale, so move markers stay aligned with the board
            // squares.
            _boardCanMove.transform.localScale = new Vector3(scale, scale, scale);
        }

        IEnumerator WaitPlayer()
        {
            int dot = 0;
            float count1 = 0;
            // Starting count2 at -1 makes the text advance on each of about the first five frames,
            // until count2 catches up with count1. After that it advances once every 0.2 s.
            float count2 = -1;
            string str = "Chờ thêm người để chơi";
            float time1 = 0.2f;
            while (_gameState == GameState.CHO_THEM_NGUOI)
            {
                count1 += Time.deltaTime;
                if (count2 + time1 < count1)
                {
                    count2 += time1;
                    dot++;
                    // Dots go 1, 2, 3, then reset to none, so one full cycle is four steps, or 0.8
                    // s at the steady rate.
                    if (dot > 3)
                    {
                        dot = 0;
                    }
                    if (dot == 0)
                    {
                        str = "Chờ thêm người để chơi";
                    }
                    else
                    {
                        str += ".";
                    }
                    _txtWaitPlayer.text = str;
                }
                yield return null;
            }
            // The text is cleared as soon as the state leaves CHO_THEM_NGUOI.
            _txtWaitPlayer.text = string.Empty;
        }

        IEnumerator KeepConnection()
        {
            float keepTime = 60;
            // The state is checked only before each 60-second wait, so one last request can go out
            // up to a minute after play ends.
            while (_gameState == GameState.DANG_CHOI)
            {
                yield return new WaitForSeconds(keepTime);
                sfs.Send(new ExtensionRequest("KeepConnection", new SFSObject(), sfs.LastJoinedRoom));
            }
        }

        public void PublicMessage(string msg)
        {
            Vector3 pos = new Vector3(0, 0);
            // Shown at local position (0,0) for three seconds.
            StartCoroutine(Commons.ShowMessage(msg, pos, 3));
        }

        void RegLeaveOk_OnClick()
        {
            // Each confirmation flips the registration and posts a message that matches the new
            // value.
            regLeave = !regLeave;
            string message = "Đăng ký rời bàn thành công";
            if (!regLeave)
                message = "Hủy đăng ký rời bàn thành công";
            PublicMessage(message);
        }

        void RegLeaveCancel_OnClick()
        {
            
        }
    }

}
