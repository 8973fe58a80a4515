/*
 * Runs the client side of one card table in a SmartFox room. It does this by turning server
 * extension responses into seat, cash, card and button updates. Awake registers the connection
 * listeners and sends the enter-room request. FixedUpdate pumps the connection so those listeners
 * run. A "GAME_STATE" response rebuilds the whole table at once. Every other command is queued and
 * replayed in arrival order by DoQueueCommand, but only after that rebuild has finished. Slot 0 of
 * _players is always the local user, and server seat numbers are mapped to slots relative to
 * _noPlayer. Update runs the turn timer and sends "PLAYER_UP_BO" when the local player's time runs
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Syrevia.Utility;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine.Events;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities.Variables;
using System.Linq;
using UnityEngine.SceneManagement;
using Scripts.Network;

namespace Syrevia.Lieng
{
    /// <summary>
    /// Unity calls Awake, Update and FixedUpdate on this component. Awake takes the AudioSource
    /// from the same GameObject through GetComponent.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public Button _btnReady;
        public Button _btnLat3La;
        public Button _btnTo;
        public Button _btnTheo;
        public Button _btnUpBo;
        public Text _txtTableName;
        /// <summary>
        /// Base stake read from "gameCash" in LoadCurrentGame. It is multiplied by the bet rates in
        /// ActiveBetButton and used as each seat's opening bet in GameStart.
        /// </summary>
        private double _gameCash;
        public GameObject gameInfoTable;
        public Text _txtTotalCash;
        private double _totalCash;
        public Text _txtFollowCash;
        private double _followCash;
        public Text _txtWaitPlayer;
        public Animator _animator;
        public GameObject _playerChatAnim;
        public AudioSource mainAudioSource;
        public Player[] _players;
        /// <summary>
        /// Decides whether Update runs the timer, whether PlayerLeaveRoom asks before leaving, and
        /// how long WaitPlayer keeps animating.
        /// </summary>
        public GameState _gameState;
        public int _totalPlayer;
        public int _totalWaiter;
        /// <summary>
        /// Server seat number of the local user. SetPlayerIndex measures offsets from it, and the
        /// code compares it with _curNoPlayer to tell whether it is the local user's turn.
        /// </summary>
        public int _noPlayer;
        public int _timeWaiting;
        /// <summary>
        /// Seconds left in the current turn. Update sets it to -1 after a timeout so the timeout
        /// branch runs once, until a server event writes a new time.
        /// </summary>
        public float _timeRemain;
        /// <summary>
        /// Seat number whose turn it is, taken from the server after each action.
        /// </summary>
        public int _curNoPlayer;
        public bool _isBoardClear;

        /// <summary>
        /// RegLeaveOk_OnClick toggles it. GameWaitPlayer and GameWaiting call PlayerLeaveRoom
        /// instead of setting up the next game when it is true.
        /// </summary>
        private bool regLeave; // check Player have registered to leave Room.
        private ModalPanel modalPanel;
        public BetManager betPanel;
        private Sfs2X.SmartFox sfs;
        string currencyCode;
        /// <summary>
        /// Gate for DoQueueCommand. It is false while LoadCurrentGame rebuilds the table, so queued
        /// commands never run against half-loaded seats.
        /// </summary>
        private bool isLoadGameDone;
        /// <summary>
        /// DoQueueCommand yields on it before starting the next command.
        /// </summary>
        private Coroutine eventProcess; // check if process event finished
        /// <summary>
        /// Kept so GameWaitPlayer can stop the previous WaitPlayer before starting a new one,
        /// leaving only one dot animation writing the label.
        /// </summary>
        private Coroutine waitPlayerProcess;
        public OnlineGift onlineGift;
        /// <summary>
        /// FIFO of responses waiting to run. ResponseReceived appends at the end and DoQueueCommand
        /// removes from index 0.
        /// </summary>
        private List<QueueEvent> eventList;

        /* CASH PROPERTIES */
        public double GameCash { get => _gameCash; set => _gameCash = value; }
        /// <summary>
        /// A value of zero writes "0" at once. Any other value animates from the old amount to the
        /// new one. The double _totalCash is passed by value before the field is overwritten, so
        /// the coroutine gets the old amount as its start.
        /// </summary>
        public double TotalCash { get => _totalCash; set {
                if (value == 0)
                {
                    _txtTotalCash.text = "0";
                }
                else
                {
                    StartCoroutine(Commons.CurrencyChange(_txtTotalCash, _totalCash, value));
                }
                _totalCash = value;
            }
        }
        /// <summary>
        /// Same pattern as TotalCash: the animation starts from the previous _followCash, and the
        /// field is assigned only after the coroutine has been handed that old value.
        /// </summary>
        public double FollowCash { get => _followCash;
                set {
                    if (value == 0)
                {
                        _txtFollowCash.text = "0";
                    }
                    else
                    {
                        StartCoroutine(Commons.CurrencyChange(_txtFollowCash, _followCash, value));
                    }

                    _followCash = value; } }

        private void Awake()
        {
            // Keeps the app running while unfocused, so the connection keeps being pumped and turn
            // timers keep counting.
            Application.runInBackground = true;
            // The queue stays closed until the first GAME_STATE response has been applied.
            isLoadGameDone = false;
            Waiting.Start();
            if (ConnectionManager.IsInitialized)
            {
                // Without an initialized connection the scene switches to Login and the rest of
                // Awake is skipped. No listener, queue or request is set up in that case.
                // Otherwise every listener below is attached before any request is sent.
                sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }

            /* Add listener */
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            // END add listener

            eventList = new List<QueueEvent>();
            // Started before any response can be queued. It idles each frame until isLoadGameDone
            // turns true.
            StartCoroutine(DoQueueCommand());
            // The room's currency code is copied into every seat so each Player formats cash the
            // same way.
            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].CurrencyCode = currencyCode;
            }

            // The shared modal is configured once here, and every dialog shown later by this class
            // reuses these settings.
            modalPanel = ModalPanel.Instance();
            modalPanel.Opacity = 0.2f;
            modalPanel.isCanvasOverlay = true;

            // Needs a GameObject tagged "UserInfoInGame" in the scene. FindGameObjectWithTag
            // returns null otherwise, and the GetComponent call then fails.
            GetUserInfoInGame userInfo = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
            userInfo.GameName = Config.SFS_ZONE_LIENG;
            /* AUDIO */
            mainAudioSource = GetComponent<AudioSource>();
            // The settings dialog receives a list holding only this table's audio source.
            List<AudioSource> list = new List<AudioSource>();
            list.Add(mainAudioSource);
            SettingDialog.audioSourceList = list;

            /* PLAYER ENTER ROOM */
            PlayerEnterRoom();
        }
        private void Update()
        {
            // The timer only runs while a hand is in play. In other states nothing is counted or
            // drawn.
            if (_gameState != GameState.DANG_CHOI)
            {
                return;
            } else
            {
                _timeRemain -= Time.deltaTime;
                // Clamps a value that has just crossed zero to exactly 0, so the equality test
                // below can catch it. Example: 0.3 s left and a 0.5 s frame gives -0.2, which
                // becomes 0. Once the value is set to -1, later frames take it below -1, so the
                // clamp never fires again.
                if ((_timeRemain <= 0) && (_timeRemain > -1))
                {
                    _timeRemain = 0;
                }
                if (_timeRemain == 0)
                {
                    // Setting -1 marks the timeout as handled, so the auto request below is sent
                    // once per expiry. It is sent only if the expired turn belongs to the local
                    // user.
                    _timeRemain = -1;
                    if (_noPlayer == _curNoPlayer)
                    {
                        // The bet panel and the action buttons are hidden before the request goes
                        // out, so the user cannot act on a turn that has already run out.
                        betPanel.Hide();
                        DisActiveButton();
                        PlayerAutoUpBai();
                    }
                }

                // The progress ring of whichever seat is acting is redrawn every frame from
                // _timeWaiting and _timeRemain. No ring is drawn if no slot holds _curNoPlayer.
                int playerIndex = GetPlayerIndex(_curNoPlayer);
                if (playerIndex >= 0)
                {
                    Commons.TimerCountDown(_players[playerIndex].progressTimer, _timeWaiting, _timeRemain);
                }
            }
        }
        private void FixedUpdate()
        {
            if (sfs != null)
            {
                // SmartFox listeners registered in Awake run from this call, so on the Unity main
                // thread at the fixed-step rate.
                sfs.ProcessEvents();
            }
        }
        private void ResponseReceived(BaseEvent evt)
        {
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            // Responses whose "status" is false are dropped without notice, whatever their
            // command.
            if (!(pars.GetBool("status")))
            {
                // status false
                return;
            }
            // Xử lý kết quả server trả về
            if (cmd == "SYREVIA_MESSAGE")
            {
                /* nhận message từ SYREVIA */
                string title = pars.GetUtfString("title");
                string message = pars.GetUtfString("message");
                // Server messages skip the queue and open a modal with a single close button.
                modalPanel.Show(message, title, false, "Đóng");
            }
            else if (cmd == "GAME_STATE")
            {
                // The state snapshot is applied at once, not queued. LoadCurrentGame closes and
                // reopens the gate itself, so commands queued before it wait until the snapshot is
                // in place.
                LoadCurrentGame(pars);
            }
            else
            {
                // Every other command waits in eventList so DoCommand handles commands one at a
                // time and in arrival order.
                QueueEvent temp = new QueueEvent(cmd, pars);
                eventList.Add(temp);
            }
        }
        private void OnConnectionLost(BaseEvent evt)
        {
            // Listeners are removed before the scene change so they stop firing into this
            // destroyed table.
            reset();
            SceneManager.LoadScene("Login");
        }
        private void OnConnectionResume(BaseEvent evt)
        {
            // After a resumed connection the client asks for a fresh snapshot. The reply is
            // handled by LoadCurrentGame through ResponseReceived.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), sfs.LastJoinedRoom));
        }
        private void OnConnectionRetry(BaseEvent evt)
        {
            Waiting.Start();
        }
        private void OnPublicMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            string msg = (string)evt.Params["message"];
            SFSObject data = (SFSObject)evt.Params["data"];

            bool isIcon = data.GetBool("isIcon");

            // Senders not seated at the table get a floating public message instead of a bubble on
            // a seat.
            int playerIndex = GetPlayerIndex(sender.Name);
            if (playerIndex < 0)
            {
                PublicMessage(msg);
            }
            else
            {
                if (isIcon)
                {
                    // The chat animation children are matched to seats by index, so child i is
                    // moved onto the avatar of slot i. The message text is used as the Animator
                    // trigger name.
                    _playerChatAnim.transform.GetChild(playerIndex).position = Commons.CenterPosOfRectTransform(_players[playerIndex].imgAvatar.GetComponent<RectTransform>());
                    _playerChatAnim.transform.GetChild(playerIndex).GetComponent<Animator>().SetTrigger(msg);
                }
                else
                {
                    StartCoroutine(Commons.ShowChat(msg, _players[playerIndex].gameObject));
                }
            }
        }
        private void OnUserEnterRoom(BaseEvent evt)
        {
            // Slot 0 is the local user, so the search for a free slot starts at 1.
            User enterUser = (User)evt.Params["user"];
            // cộng thêm người chơi
            for (int i = 1; i < _players.Length; i++)
            {
                // tìm người chơi này có trong bàn hay chưa
                if (_players[i].UserName == enterUser.Name)
                {
                    // The user is already seated, so nothing is added. This stops a duplicate
                    // seat.
                    break;
                }
                // nếu tìm thấy vị trí trống
                if (!(_players[i].IsActive()) && GetPlayerIndex(enterUser.Name) < 0)
                {
                    _players[i].SetActive(true);
                    // The newcomer gets the first seat number above _totalPlayer that no slot
                    // holds. Example: with _totalPlayer 2 and seat 3 already taken by a waiter,
                    // the loop moves to 4.
                    int curNoPlayer = _totalPlayer + 1;
                    while (GetPlayerIndex(curNoPlayer) != -1) {
                        curNoPlayer++;
                    }
                    _players[i].SetPlayerInfo(enterUser, false);
                    _players[i].SetPlayerExtraInfo(curNoPlayer, new List<int>(), -1,  ActionType.CHUA_LAM_GI);
                    // Newcomers join as waiters with no cards, no bet and no action, and they are
                    // not counted in _totalPlayer.
                    _totalWaiter++;
                    break;
                }
            }
        }
        private void OnUserExitRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            // When the event is for the local user, the table closes through ForceLeaveRoom.
            // Otherwise the matching seat among slots 0 to 3 is vacated.
            if (user != sfs.MySelf)
            {
                /* người chơi khác thoát phòng */
                for (int i = 0; i < 4; i++)
                {
                    if (_players[i].UserName == user.Name)
                    {
                        // Người chơi này đã vào bàn từ trước. Nếu ván bài đang ở trạng thái đang chơi hoặc kết thúc,
                        // => không cho người chơi thoát khi lượt chơi chưa đến vị trí đã đăng ký chơi của người chơi.
                        if (_gameState == GameState.DANG_CHOI && _players[i].NoPlayer <= _totalPlayer)
                        {
                            // During a hand, a seat whose number is within _totalPlayer is still
                            // part of that hand. It stays on the table, and the waiter count is
                            // unchanged.
                            return;
                        }
                        _totalWaiter--;
                        _players[i].Leave();
                    }
                }
            }
            else
            {
                StartCoroutine(ForceLeaveRoom());
            }
        }
        void reset()
        {
            // Removes every listener on the shared connection, not only the ones this class added.
            // It is called before each scene change.
            sfs.RemoveAllEventListeners();
        }
        private IEnumerator DoQueueCommand()
        {
            while (true)
            {
                // Each pass takes at most one command. It waits for the previous DoCommand
                // coroutine first, so commands never overlap and keep their order.
                if (eventList.Count > 0 && isLoadGameDone)
                {
                    /* CÓ SỰ KIỆN MỚI */
                    if (eventProcess != null)
                    {
                        yield return eventProcess;
                    }
                    // The command is started before its entry is removed. Removing index 0 after
                    // the start keeps newer entries appended by ResponseReceived behind it.
                    eventProcess = StartCoroutine(DoCommand(eventList[0].Command, eventList[0].Params));
                    eventList.RemoveAt(0);
                }
                yield return null;
            }
        }
        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            // Commands not listed here are dropped silently. Each handler runs synchronously,
            // except PLAYER_EARN_EXP, whose coroutine is started and not awaited, so its delays do
            // not hold up the queue.
            switch (cmd)
            {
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
                case "PLAYER_TO":
                    PlayerTo(pars);
                    break;
                case "CHOI_TOI_BEN":
                    PlayerChoiToiBen(pars);
                    break;
                case "PLAYER_THEO":
                    PlayerTheo(pars);
                    break;
                case "PLAYER_UP_BO":
                    PlayerUpBo(pars);
                    break;
                case "PLAYER_EARN_EXP":
                    StartCoroutine(PlayerEarnExp(pars));
                    break;
                case "PLAYER_CHANGE_CASH":
                    PlayerChangeCash(pars);
                    break;
                case "ONLINE_GIFT_START":
                    OnlineGiftStart(pars);
                    break;
                case "PLAYER_CHANGE_STATE":
                    UserFriends.UpdateFriendState(pars.GetUtfString("userId"), pars.GetInt("state"));
                    break;
                case "FRIEND_REQUEST_NOTIFY":
                    UserFriends.AddFriendRequest(pars.GetUtfString("userId"), pars.GetUtfString("username"), pars.GetUtfString("displayName"),
                        pars.GetFloat("star"), pars.GetUtfString("avatar"), pars.GetInt("state"));
                    break;
                case "USER_RELATIONSHIP_UPDATE":
                    UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
                    break;
            }
            
            // The one-frame yield means at most one command completes per frame.
            yield return null;
        }
        private void PlayerEnterRoom()
        {
            // Sent with an empty payload to the room joined last, at the end of Awake once
            // listeners and the queue exist.
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
        }
        private void LoadCurrentGame(SFSObject pars)
        {
            // Closes the queue during the rebuild. This matters when the snapshot arrives again
            // after a connection resume.
            isLoadGameDone = false;
            // Example: room id 12 and gameCash 5000 give "Liêng - B12 - cược 5,000". N0 uses the
            // current culture's group separator.
            _txtTableName.text = $"Liêng - B{sfs.LastJoinedRoom.Id} - cược {pars.GetDouble("gameCash"):N0}";
            _gameCash = pars.GetDouble("gameCash");
            _timeWaiting = pars.GetInt("timeWaiting");
            _gameState = (GameState)pars.GetInt("gameState");

            ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            chatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());
            QuickSMS.number = pars.GetUtfString("smsNumber");
            QuickSMS.content = pars.GetUtfString("smsContent");

            _noPlayer = pars.GetInt("noPlayer");
            _totalPlayer = pars.GetInt("totalPlayer");
            _totalWaiter = pars.GetInt("totalWaiter");
            gameInfoTable.SetActive(true);
            // The setters trigger the cash animations, so the displayed totals move from their
            // previous values.
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            ISFSArray playerInGame = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < playerInGame.Count; i++)
            {
                ISFSObject player = playerInGame.GetSFSObject(i);
                int curNoPlayer = player.GetInt("noPlayer");
                // Seats are placed relative to the local user, wrapping over the count of players
                // plus waiters (see SetPlayerIndex).
                int playerIndex = SetPlayerIndex(curNoPlayer, _totalPlayer + _totalWaiter);
                _players[playerIndex].SetActive(true);
                _players[playerIndex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"),
                    player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), player.GetBool("isReady"));
                _players[playerIndex].SetPlayerExtraInfo(curNoPlayer, player.GetIntArray("cardInHand").ToList(), player.GetDouble("totalBet"), (ActionType)player.GetInt("actionType"));

            }
            if (_gameState == GameState.DANG_CHOI)
            {
                _curNoPlayer = pars.GetInt("curNoPlayer");
                _timeRemain = pars.GetFloat("timeRemain");
                // The flip-all button is offered only if the local hand has real cards (first card
                // number above 0) and the local player has not chosen UP_BO.
                // DisActiveFlipCardButton then hides it again if all three cards are already face
                // up.
                _btnLat3La.gameObject.SetActive(_players[0].cardsArray[0].cardNumber > 0 && _players[0].actionType != ActionType.UP_BO);
                DisActiveFlipCardButton();
                if (_noPlayer == _curNoPlayer)
                {
                    _btnTheo.gameObject.SetActive(true);
                    // Raising is allowed only to a player who has not acted yet in this hand. The
                    // same rule applies in the action handlers below.
                    _btnTo.gameObject.SetActive(_players[0].actionType == ActionType.CHUA_LAM_GI);
                    _btnUpBo.gameObject.SetActive(true);
                }
            } else if (_gameState == GameState.CHO_THEM_NGUOI)
            {
                // GameWaitPlayer may leave the room instead if a leave is registered.
                GameWaitPlayer();
            } else if (_gameState == GameState.CHO_CHOI)
            {
                gameInfoTable.SetActive(false);
                _btnReady.gameObject.SetActive(true);
                if (_players[0].IsReady)
                {
                    _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                } else
                {
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
            }
            
            // Online gift data is optional in the snapshot.
            if (pars.ContainsKey("onlineGiftInfo"))
            {
                onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
            }
            // Reopening the gate lets DoQueueCommand replay commands that arrived during the
            // rebuild.
            isLoadGameDone = true;
        }
        private void PlayerAutoUpBai()
        {
            ISFSObject pars = SFSObject.NewInstance();
            // Sent with an empty payload on turn timeout, under the same command name as the
            // server's UP_BO response.
            sfs.Send(new ExtensionRequest("PLAYER_UP_BO", pars, sfs.LastJoinedRoom));
        }
        private void PlayerReady(SFSObject pars)
        {
            string userName = pars.GetUtfString("userName");
            bool isReady = pars.GetBool("isReady");
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    _players[i].IsReady = isReady;
                    // Only the local user's ready change touches the ready button. It also clears
                    // the board, so the previous hand's cards and labels disappear.
                    if (i == 0)
                    {
                        _btnReady.gameObject.SetActive(true);
                        if (_players[0].IsReady)
                        {
                            _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                        }
                        else
                        {
                            _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                        }
                        ClearBoard();
                    }
                    break;
                }
            }
        }
        private void PlayerTo(SFSObject pars)
        {
            int no = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(no);
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            // The acting seat's cash, bet and label are updated from the message. The same message
            // also carries the next turn, so the timer and buttons move on in one step.
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            _players[playerIndex].totalBet = pars.GetDouble("totalBet");
            _players[playerIndex].actionType = ActionType.TO;
            double cash = pars.GetDouble("betCash");
            // The label is the action name from Constants.TEN_ACTION, indexed by the enum value,
            // followed by the raised amount in friendly format.
            _players[playerIndex].Action = Constants.TEN_ACTION[(int)_players[playerIndex].actionType] + " $" + Commons.GetFriendlyNumber(cash);
            // Empties the acting seat's ring. Update then draws the ring of the next seat.
            _players[playerIndex].progressTimer.fillAmount = 0;
            this._curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");

            // nếu là lượt chơi của User hiện tại
            if (_noPlayer == _curNoPlayer)
            {
                _btnTheo.gameObject.SetActive(true);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }
        private void PlayerChoiToiBen(SFSObject pars)
        {
            int no = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(no);
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            _players[playerIndex].totalBet = pars.GetDouble("totalBet");
            _players[playerIndex].actionType = ActionType.CHOI_TOI_BEN;
            // No amount is shown for this action, only the name from Constants.TEN_ACTION.
            _players[playerIndex].Action = Constants.TEN_ACTION[(int)_players[playerIndex].actionType];
            _players[playerIndex].progressTimer.fillAmount = 0;
            this._curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");

            // nếu là lượt chơi của User hiện tại
            if (_noPlayer == _curNoPlayer)
            {
                _btnTheo.gameObject.SetActive(true);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }
        private void PlayerTheo(SFSObject pars)
        {
            int no = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(no);
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            _players[playerIndex].totalBet = pars.GetDouble("totalBet");
            _players[playerIndex].actionType = ActionType.THEO;
            double cash = pars.GetDouble("betCash");
            // The amount is appended only when betCash is positive. A zero call shows the action
            // name alone.
            _players[playerIndex].Action = Constants.TEN_ACTION[(int)_players[playerIndex].actionType] + ((cash > 0) ? (" $" + Commons.GetFriendlyNumber(cash)) : (string.Empty));
            _players[playerIndex].progressTimer.fillAmount = 0;
            this._curNoPlayer = pars.GetInt("curNoPlayer");
            this._timeRemain = pars.GetFloat("timeRemain");

            // nếu là lượt chơi của User hiện tại
            if (_noPlayer == _curNoPlayer)
            {
                _btnTheo.gameObject.SetActive(true);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }
        private void PlayerUpBo(SFSObject pars)
        {
            int no = pars.GetInt("noPlayer");
            // Unlike the other actions, this one updates only the follow amount. The pot and the
            // seat's cash and bet are left as they were.
            FollowCash = pars.GetDouble("followCash");
            int playerIndex = GetPlayerIndex(no);
            _players[playerIndex].actionType = ActionType.UP_BO;
            // isUpBo is set as well as actionType, so the fold survives later changes to
            // actionType.
            _players[playerIndex].isUpBo = true;
            _players[playerIndex].Action = Constants.TEN_ACTION[(int)_players[playerIndex].actionType];
            _players[playerIndex].progressTimer.fillAmount = 0;
            this._curNoPlayer = pars.GetInt("curNoPlayer");
            this._timeRemain = pars.GetFloat("timeRemain");

            // nếu là lượt chơi của User hiện tại
            if (_noPlayer == _curNoPlayer)
            {
                _btnTheo.gameObject.SetActive(true);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        private void PlayerChangeCash(SFSObject pars)
        {
            int no = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(no);
            double cashAffect = pars.GetDouble("userCashAffect");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            string userMessageAffect = pars.GetUtfString("userMessageAffect");
            // A zero or negative change still goes through ShowCashAffect. It counts as a loss
            // there (see its comment).
            ShowCashAffect(playerIndex, userMessageAffect, cashAffect);
        }
        /* ANIMATION CARD */
        public void FlipCard(int number)
        {
            // Values other than 99 are 1-based card numbers, so FlipCard(2) flips cardsArray[1].
            // 99 flips all three cards and hides the flip-all button.
            if (number != 99)
            {
                _players[0].cardsArray[number - 1].Flip();
                DisActiveFlipCardButton();
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _players[0].cardsArray[i].Flip();
                }
                _btnLat3La.gameObject.SetActive(false);
            }
        }
        public void DisActiveFlipCardButton()
        {
            // The flip-all button is hidden only when all three local cards are face up. This
            // method never shows it.
            bool isFlipCard = true;
            if (!(_players[0].cardsArray[0]._isFlip) || !(_players[0].cardsArray[1]._isFlip) || !(_players[0].cardsArray[2]._isFlip))
            {
                isFlipCard = false;
            }
            if (isFlipCard)
            {
                _btnLat3La.gameObject.SetActive(false);
            }
        }
        

        IEnumerator ForceLeaveRoom()
        {
            _btnReady.gameObject.SetActive(false);
            // The three-second delay leaves the table on screen before the listeners are removed
            // and the lobby scene loads.
            yield return new WaitForSeconds(3);
            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }
        public void PlayerLeaveRoom()
        {
            if (_gameState == GameState.DANG_CHOI)
            {
                // A local user who is in the current hand cannot leave at once. The dialog offers
                // to toggle a leave registration, and its text depends on whether one is already
                // set.
                if (_players[0].NoPlayer <= _totalPlayer)
                {
                    string message = "Bạn đăng ký rời bàn khi hết ván?";
                    if (regLeave)
                    {
                        message = "Bạn hủy đăng ký rời bàn?";
                    }
                    modalPanel.Show(message, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
                    return;
                }
            } 
            // Anyone else leaves at once: listeners are removed, the leave request is sent, and
            // the lobby loads.
            reset();
            sfs.Send(new LeaveRoomRequest());
            AutoFade.LoadLevel("Syrevia Lobby");
            
        }
        public void DisActiveButton()
        {
            // Hides the four action buttons. The bet panel is left as it is.
            _btnTheo.gameObject.SetActive(false);
            _btnTo.gameObject.SetActive(false);
            _btnUpBo.gameObject.SetActive(false);
            _btnLat3La.gameObject.SetActive(false);
        }
        private void GameWaitPlayer()
        {
            // A registered leave takes effect here, before the table is reset for waiting.
            if (regLeave)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_THEM_NGUOI;
            // Every other seat is vacated, while slot 0 stays and only loses its game info.
            for (int i = 1; i < _players.Length; i++)
            {
                if (_players[i].IsActive()) {
                _players[i].Leave(); }
            }
            _btnReady.gameObject.SetActive(false);
            _players[0].ClearGameInfo();
            ClearBoard();
            // Restarting the dot animation after stopping the old one keeps a single coroutine on
            // _txtWaitPlayer.
            if (waitPlayerProcess != null) StopCoroutine(waitPlayerProcess);
            waitPlayerProcess = StartCoroutine(WaitPlayer());
        }
        private void GameWaiting(SFSObject pars)
        {
            if (regLeave)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_CHOI;
            gameInfoTable.SetActive(false);
            _noPlayer = pars.GetInt("noPlayer");
            ISFSArray list = pars.GetSFSArray("noPlayerList");
            // Between hands everyone listed is a waiter, so _totalPlayer becomes 0. The seat
            // mapping wraps over the list count.
            _totalPlayer = 0;
            _totalWaiter = list.Count;
            for (int i = 0; i < list.Count; i++)
            {
                ISFSObject player = list.GetSFSObject(i);
                int curNoPlayer = player.GetInt("noPlayer");
                int playerIndex = SetPlayerIndex(curNoPlayer, _totalWaiter);
                _players[playerIndex].SetActive(true);
                _players[playerIndex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"),
                    player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), false);
                _players[playerIndex].NoPlayer = curNoPlayer;
            }
            // Slots from list.Count upward are vacated. This relies on SetPlayerIndex mapping the
            // listed seats into slots 0 to list.Count-1.
            for (int i = list.Count; i < _players.Length; i++)
            {
                if (_players[i].IsActive()) { 
                _players[i].Leave(); }
            }
            _btnReady.gameObject.SetActive(true);
            _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
        }
        private void GameStart(SFSObject pars)
        {
            gameInfoTable.SetActive(true);
            // Seats of this hand are numbered 1 to _totalPlayer, and the waiter count starts again
            // at zero.
            _gameState = GameState.DANG_CHOI;
            _noPlayer = pars.GetInt("noPlayer");
            _totalPlayer = pars.GetInt("totalPlayer");
            _totalWaiter = 0;
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            ISFSArray list = pars.GetSFSArray("noPlayerList");
            for (int i = 0; i < list.Count; i++)
            {
                ISFSObject player = list.GetSFSObject(i);
                int curNoPlayer = player.GetInt("noPlayer");
                int playerIndex = SetPlayerIndex(curNoPlayer, _totalPlayer);
                _players[playerIndex].SetActive(true);
                _players[playerIndex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"),
                   player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), true);
                // Each seat starts with three face-down cards (number 0), a bet equal to the base
                // stake, and no action.
                _players[playerIndex].SetPlayerExtraInfo(curNoPlayer, new List<int> { 0, 0, 0 }, _gameCash, ActionType.CHUA_LAM_GI);
                Debug.Log(player.GetUtfString("userAvatar") + " - " + _players[playerIndex].UserAvatar);

                _players[playerIndex].cardsArray[0].MoveCard();
                _players[playerIndex].cardsArray[1].MoveCard();
                _players[playerIndex].cardsArray[2].MoveCard();
            }
            for (int i = list.Count; i < _players.Length; i++)
            {
                _players[i].Leave();
            }

            // Only the local hand arrives with real card numbers. Other seats keep 0 until
            // GameFinished reveals them.
            List<int> cardInHand = pars.GetIntArray("cardInHand").ToList();
            for (int i = 0; i < cardInHand.Count; i++)
            {
                _players[0].cardsArray[i].cardNumber = cardInHand[i];
            }
            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            _btnReady.gameObject.SetActive(false);
            _btnLat3La.gameObject.SetActive(true);
            // On the opening turn all three actions are shown, since nobody has acted yet.
            if (_curNoPlayer == _noPlayer)
            {
                _btnTo.gameObject.SetActive(true);
                _btnTheo.gameObject.SetActive(true);
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }
        private void GameFinished(SFSObject pars)
        {
            // The state is set before the loop, so ShowCashAffect labels positive changes as WIN.
            _gameState = GameState.KET_THUC;
            ISFSArray list = pars.GetSFSArray("userAffect");
            for (int i = 0; i < list.Count; i++)
            {
                ISFSObject player = list.GetSFSObject(i);
                int curNo = player.GetInt("noPlayer");
                int playerIndex = GetPlayerIndex(curNo);
                // Seats sent without "cardInHand" keep their cards hidden. They still get their
                // cash and effect updated.
                if (player.ContainsKey("cardInHand"))
                {
                    List<int> cardsInHand = player.GetIntArray("cardInHand").ToList();
                    for (int j = 0; j < cardsInHand.Count; j++)
                    {
                        _players[playerIndex].cardsArray[j].cardNumber = cardsInHand[j];
                        _players[playerIndex].cardsArray[j].Flip();
                    }

                    _players[playerIndex].Action = string.Empty;
                    _players[playerIndex].ShowScore(cardsInHand);
                }
                _players[playerIndex].UserCash = player.GetDouble("userCash");

                string userMessageAffect = player.GetUtfString("userMessageAffect");
                double cashAffect = player.GetDouble("userCashAffect");
                ShowCashAffect(playerIndex, userMessageAffect, cashAffect);
            }
            // The action buttons are hidden. The cards and labels stay on the table until
            // ClearBoard runs, for example when the local user turns ready.
            DisActiveButton();
            _isBoardClear = false;
        }
        private void OnlineGiftStart(SFSObject pars)
        {
            ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(onlineGiftInfo);
        }
        public void ClearBoard()
        {
            _btnLat3La.gameObject.SetActive(false);
            DisActiveButton();
            gameInfoTable.SetActive(false);
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].IsActive())
                {
                    // Active seats keep their seat numbers but lose their cards, bet and action.
                    _players[i].SetPlayerExtraInfo(_players[i].NoPlayer, new List<int>(), -1, ActionType.CHUA_LAM_GI);
                }
            }
        }
        void Bet_OnClick()
        {
            // Buttons are hidden before sending, so the same turn cannot be sent twice by another
            // press.
            DisActiveButton();
            // all in khi click betRate lớn nhất
            if (betPanel.SelectedIndex == betPanel.MaxIndex)
            {
                ISFSObject pars = SFSObject.NewInstance();
                sfs.Send(new ExtensionRequest("CHOI_TOI_BEN", pars, sfs.LastJoinedRoom));
            } else
            {
                ISFSObject pars = SFSObject.NewInstance();
                // The index sent is the position in the list built by ActiveBetButton. For every
                // entry except the last, that equals the index in Constants.BET_BUTTON_RATE.
                pars.PutInt("betRateIndex", betPanel.SelectedIndex);
                sfs.Send(new ExtensionRequest("PLAYER_TO", pars, sfs.LastJoinedRoom));
            }
        }
        public void ActiveBetButton()
        {
            // Builds the chip amounts for the bet panel. Up to eight rate amounts are listed, and
            // the list stops at the first amount that, added to FollowCash, is not below the
            // user's cash.
            double userCash = _players[0].UserCash;

            var BET_CIPS = new List<double>();
            for (int i = 0; i < 8; i++)
            {
                if (FollowCash + GameCash * Constants.BET_BUTTON_RATE[i] < userCash)
                {
                    BET_CIPS.Add(GameCash * Constants.BET_BUTTON_RATE[i]);
                } else
                {
                    break;
                }
            }
            // The last chip is always everything left after following. Example: GameCash 1000,
            // FollowCash 2000 and userCash 5000: a rate of 2 adds 2000 (4000 < 5000), a rate of 3
            // stops the loop (5000 is not below 5000), and the last chip is 3000.
            BET_CIPS.Add(userCash - FollowCash);

            betPanel.Show(BET_CIPS, Bet_OnClick);
        }
        private int SetPlayerIndex(int curNoPlayer, int totalPlayer)
        {
            // Turns a server seat number into a slot counted clockwise from the local user,
            // wrapping by the given total. Example: with _noPlayer 3 and a total of 4, seats 3, 4,
            // 1, 2 map to slots 0, 1, 2, 3.
            int playerIndex = curNoPlayer - _noPlayer;
            if (playerIndex < 0)
            {
                playerIndex += totalPlayer;
            }
            return playerIndex;
        }
        public int GetPlayerIndex(int curNoPlayer)
        {
            // Returns the first slot holding this seat number, or -1 if none does.
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].NoPlayer == curNoPlayer)
                {
                    return i;
                }
            }
            return -1;
        }
        public int GetPlayerIndex(string userName)
        {
            // Same search by user name. OnPublicMessage and OnUserEnterRoom use -1 to mean not
            // seated.
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    return i;
                }
            }
            return -1;
        }
        private void ShowCashAffect(int playerIndex, string messageAffect, double cashAffect)
        {
            // A positive change shows WIN once the game has finished and EARN_CASH otherwise, and
            // plays the winner sound for the local user. An empty message shows no label, but the
            // sound and the amount still appear.
            if (cashAffect > 0)
            {
                if (messageAffect.Length > 0) {
                    if (_gameState == GameState.KET_THUC)
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.WIN);
                    } else
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.EARN_CASH);
                    }
                    
                }
                if (playerIndex == 0)
                {
                    Commons.SoundPlay(Audios.AUDIO_WINNER, mainAudioSource);
                }
            } else
            {
                // Zero or negative changes show LOSE on the local seat and NOTHING on others. The
                // lose sound plays only for the local user.
                if (messageAffect.Length > 0)
                {
                    if (playerIndex == 0)
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.LOSE);
                    } else
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.NOTHING);
                    }
                }
                if (playerIndex == 0)
                {
                    Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
                }
            }
            // The amount is shown on every path, including zero.
            _players[playerIndex].ShowCashAffect(cashAffect);
        }
        private IEnumerator PlayerEarnExp(SFSObject pars)
        {
            double exp = pars.GetDouble("expEarn");
            // Nothing happens for zero or negative experience. The level-up and cash part below is
            // skipped as well.
            if (exp <= 0)
            {
                yield break;
            }
            yield return new WaitForSeconds(1);
            // The effect prefab is loaded from Resources under the path given here and parented to
            // the object tagged "MessageManager". It starts 10 units above the local avatar's
            // centre and moves to 40 units above that.
            GameObject gameExp = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
            gameExp.GetComponent<Text>().text = $"+{exp:N0} exp";
            gameExp.transform.position = Commons.CenterPosOfRectTransform(_players[0].gameObject.GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            gameExp.transform.SetParent(messageManager.transform);
            gameExp.transform.localPosition =  new Vector3(gameExp.transform.localPosition.x, gameExp.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(gameExp.transform.localPosition.x, gameExp.transform.localPosition.y + 40);
            gameExp.transform.localScale = new Vector3(1, 1, 1);
            StartCoroutine(Commons.MoveObjectToLocalPos(gameExp, newPos, new Vector3(1, 1), 2f, true, true, 1));
            bool isLevelUp = pars.GetBool("isLevelUp");
            // On level-up, a falling text appears one second later. After another 1.5 seconds the
            // cash reward is shown and the local cash is updated.
            if (!isLevelUp) yield break;
            yield return new WaitForSeconds(1);
            StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(_players[0].gameObject.GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1, true, true, 1));
            yield return new WaitForSeconds(1.5f);
            ShowCashAffect(0, string.Empty, pars.GetDouble("userCashAffect"));
            _players[0].UserCash = pars.GetDouble("userCash");
        }
        private IEnumerator WaitPlayer()
        {
            // Adds a dot every 0.2 s and goes back to the bare text after three dots. Because
            // count2 starts at -1, the first five steps come one per frame until count2 catches up
            // with the real elapsed time.
            int dot = 0;
            float count1 = 0;
            float count2 = -1;
            string str = "Chờ thêm người để chơi";

            while (_gameState == GameState.CHO_THEM_NGUOI)
            {
                count1 += Time.deltaTime;
                if (count2 + 0.2f < count1)
                {
                    count2 += 0.2f;
                    dot++;
                    if (dot > 3)
                    {
                        dot = 0;
                    }
                    if (dot == 0)
                    {
                        str = "Chờ thêm người để chơi";
                    } else
                    {
                        str += ".";
                    }
                    _txtWaitPlayer.text = str;
                }
                
                yield return null;
            }
            // The label is cleared as soon as the state leaves CHO_THEM_NGUOI.
            _txtWaitPlayer.text = string.Empty;
            yield break;
        }

        public void ShowModal(string msg)
        {
            // The modal has a single "OK" button and no title.
            modalPanel.Show(msg, string.Empty, false, "OK");
        }
        private void PublicMessage(string msg)
        {
            Vector3 startPos = new Vector3(0, 4);
            // Passes a start position of (0, 4) and 3f to Commons.ShowMessage.
            StartCoroutine(Commons.ShowMessage(msg, startPos, 3f));
        }
        private void RegLeaveOk_OnClick()
        {
            // The same dialog both registers and cancels, so confirming flips the flag and the
            // floating message reports which one happened.
            regLeave = !regLeave;
            string msg = "Đăng ký rời bàn thành công";
            if (!regLeave)
            {
                msg = "Hủy đăng ký rời bàn thành công";
            }
            PublicMessage(msg);
        }
        private void RegLeaveCancel_OnClick()
        {
            // Cancelling leaves regLeave unchanged.
            return;
        }
    }
}
