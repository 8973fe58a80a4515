/*
 * Runs the client side of a multi-seat card table over a shared SmartFox connection. On wake it
 * registers connection and room listeners, then asks the server for the table with
 * PLAYER_ENTER_ROOM. The GAME_STATE reply rebuilds the whole table at once. Every other successful
 * extension response is queued and replayed one command at a time, and only after that rebuild has
 * finished. Server seat numbers are rotated so the local user always sits in _players[0], and the
 * shared seat, turn, pot and timer fields decide which action buttons appear. Update runs the turn
 * clock and sends PLAYER_UP_BO by itself when the local player's time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using System;
using Scripts.Network;
using Syrevia.Utility;

namespace Syrevia.XiTo
{
    public class GameManager : MonoBehaviour
    {
        #region Public properties

        /// <summary>
        /// The NhuongTo, To, Theo and UpBo buttons are shown only during the local player's turn,
        /// and DisActiveButton hides all four together; _btnReady is used between hands.
        /// </summary>
        public Button _btnReady, _btnNhuongTo, _btnTo, _btnTheo, _btnUpBo;
        public BetManager betPanel;
        public Text _txtGameCash, _txtTableName;
        /// <summary>
        /// Stake read from GAME_STATE; GameStart gives it to each player as the starting bet, and
        /// ActiveBetButton divides by it.
        /// </summary>
        double _gameCash;
        public Text _txtTotalCash;
        /// <summary>
        /// Pot total. Handlers write it through TotalCash so the text animates, while the bet
        /// formulas read this field directly.
        /// </summary>
        double _totalCash;
        public Text _txtFollowCash;
        /// <summary>
        /// Amount the acting player must match. Zero means nobody has raised in the current round,
        /// and that is what switches the turn buttons between NhuongTo and Theo.
        /// </summary>
        double _followCash;
        public Text _txtWaitPlayer;
        public GameObject _roomGirl;
        public Animator _animator;
        public GameObject _playerChatAnim;
        public AudioSource mainAudioSource;
        public OnlineGift onlineGift;

        /// <summary>
        /// On-screen seat slots. Slot 0 is always the local user; the other slots are filled by
        /// rotating server seat numbers through SetPlayerIndex.
        /// </summary>
        public Player[] _players;
        public GameState _gameState;
        /// <summary>
        /// _totalPlayer counts the players dealt into the current hand and _totalWaiter those only
        /// waiting; seat numbers up to _totalPlayer are treated as taking part in the hand.
        /// </summary>
        public int _totalPlayer, _totalWaiter;
        /// <summary>
        /// Local user's server seat number, compared with _curNoPlayer to decide whether it is the
        /// local turn.
        /// </summary>
        public int _noPlayer;
        public int _timeWaiting;
        /// <summary>
        /// Seconds left on the current timer, counted down by Update during play and by
        /// ShowSelectCard during card selection; -1 marks a timer whose expiry has already been
        /// handled.
        /// </summary>
        public float _timeRemain;
        public int _curNoPlayer;
        public bool _isBoardClear;

        /// <summary>
        /// Set when the local player asks to leave during a hand; GameWaitPlayer and GameWaiting
        /// then leave the room instead of preparing the next hand.
        /// </summary>
        bool regLeave = false;

        #endregion

        #region Private properties

        /// <summary>
        /// The two cards offered in the selection panel; SelectCard reorders them before writing
        /// them into the local player's first two card slots.
        /// </summary>
        List<int> _cardInHand;
        ModalPanel modalPanel;
        SmartFox sfs;
        string currencyCode;
        /// <summary>
        /// Gate for the command queue: false while a GAME_STATE snapshot is being applied, so
        /// queued commands never run against a half-built table.
        /// </summary>
        bool isLoadGameDone;
        Coroutine eventProcess;
        Coroutine waitPlayerProcess;
        /// <summary>
        /// First-in, first-out list of server commands, filled by ResponseReceived and drained by
        /// DoQueueCommand.
        /// </summary>
        List<QueueEvent> eventList;
        public GameObject _selectCardPanel;
        /// <summary>
        /// Handle to the running ShowSelectCard countdown, kept so SelectCard can stop it once a
        /// card has been chosen.
        /// </summary>
        Coroutine _selectCardCoroutine;

        public double GameCash
        {
            get { return _gameCash; }
            set { _gameCash = value; }
        }

        public double TotalCash
        {
            get { return _totalCash; }
            set
            {
                // Assigning the current value does nothing, so a repeated server update does not
                // restart the animation.
                if (_totalCash != value)
                {
                    if (value == 0)
                    {
                        _txtTotalCash.text = "0";
                    }
                    else
                    {
                        // The coroutine receives _totalCash before the field is overwritten, so it
                        // animates from the old amount to the new one; zero is written as text
                        // directly with no animation.
                        StartCoroutine(Commons.CurrencyChange(_txtTotalCash, _totalCash, value, 1, true));
                    }
                    _totalCash = value;
                }
            }
        }

        public double FollowCash
        {
            get { return _followCash; }
            set
            {
                // Same rules as TotalCash, applied to the follow amount and its text.
                if (_followCash != value)
                {
                    if (value == 0)
                    {
                        _txtFollowCash.text = "0";
                    }
                    else
                    {
                        StartCoroutine(Commons.CurrencyChange(_txtFollowCash, _followCash, value, 1, true));
                    }
                    _followCash = value;
                }
            }
        }

        #endregion

        #region Private methods

        void Awake()
        {
            // Keeps the player loop running when the app loses focus, so FixedUpdate goes on
            // pumping server events.
            Application.runInBackground = true;
            isLoadGameDone = false;
            Waiting.Start();

            // Without an initialized connection the scene cannot work, so it goes back to Login
            // and returns before any listener is added. sfs then stays null, which FixedUpdate
            // checks for.
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            // Listeners are added before PlayerEnterRoom sends its request at the end of Awake, so
            // the GAME_STATE reply cannot arrive unheard.
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            // The queue must exist before DoQueueCommand starts polling it and before any response
            // can be appended.
            eventList = new List<QueueEvent>();
            StartCoroutine(DoQueueCommand());

            // The currency code is read from the joined room's variable and copied to every seat,
            // so all cash on the table is shown in one currency.
            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].CurrencyCode = currencyCode;
            }

            modalPanel = ModalPanel.Instance();
            modalPanel.Opacity = 0.2f;
            modalPanel.isCanvasOverlay = true;
            // Tells the shared user-info component which zone this game belongs to.
            GetUserInfoInGame getUserInfo = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
            getUserInfo.GameName = Config.SFS_ZONE_XI_TO;

            mainAudioSource = GetComponent<AudioSource>();
            // Registers this scene's audio source with the settings dialog, replacing whatever
            // list it held before.
            List<AudioSource> audioSourceList = new List<AudioSource>();
            audioSourceList.Add(mainAudioSource);
            SettingDialog.audioSourceList = audioSourceList;

            // This request prompts the server reply that LoadCurrentGame applies.
            PlayerEnterRoom();
        }

        void Update()
        {

            // The turn clock runs only in DANG_CHOI; during card selection ShowSelectCard counts
            // down the same field instead.
            if (_gameState == GameState.DANG_CHOI)
            {
                _timeRemain -= Time.deltaTime;
                // A value that falls into (-1, 0] is snapped to exactly 0 for one frame. For
                // example, 0.01 s left and a 0.016 s frame give -0.006, which becomes 0; the block
                // below fires once, then sets -1 so later frames skip it.
                if (_timeRemain <= 0 && _timeRemain > -1)
                {
                    _timeRemain = 0;
                }
                if (_timeRemain == 0)
                {
                    _timeRemain = -1;
                    // Only the local player's own expired turn sends the automatic PLAYER_UP_BO;
                    // expiry on other seats is left to the server.
                    if (_noPlayer == _curNoPlayer)
                    {
                        betPanel.Hide();
                        DisActiveButton();
                        PlayerAutoUpBai();
                    }
                }
                // Each frame the current player's progress bar is redrawn from the full turn
                // length and the time left.
                int curPlayer = GetPlayerIndex(_curNoPlayer);
                if (curPlayer >= 0)
                {
                    Commons.TimerCountDown(_players[curPlayer].progressTimer, _timeWaiting, _timeRemain);
                }
            }
        }

        void FixedUpdate()
        {
            if (sfs != null)
            {
                // Dispatches queued SmartFox events on the main thread, so every listener in this
                // class runs from here.
                sfs.ProcessEvents();
            }
        }

        void ResponseReceived(BaseEvent evt)
        {
            // Any extension reply ends the waiting indicator that Awake or a connection retry
            // started.
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            // A response whose status is false is dropped without any message.
            if (!pars.GetBool("status"))
            {
                return;
            }
            if (cmd == "SYREVIA_MESSAGE")
            {
                string title = pars.GetUtfString("title");
                string message = pars.GetUtfString("message");
                // Server messages are shown at once in the modal panel and bypass the queue.
                modalPanel.Show(message, title, false, "Đóng", null);
            }
            else if (cmd == "GAME_STATE")
            {
                // GAME_STATE is applied immediately, outside the queue, because it is the snapshot
                // that the queue waits for.
                LoadCurrentGame(pars);
            }
            else
            {
                // Every other command waits its turn in eventList.
                QueueEvent e = new QueueEvent(cmd, pars);
                eventList.Add(e);
            }
        }

        void OnConnectionLost(BaseEvent evt)
        {
            // Listeners are removed before the scene changes, so the shared connection stops
            // calling into this component.
            reset();
            SceneManager.LoadScene("Login");
        }

        void OnConnectionResume(BaseEvent evt)
        {
            // After a resume the table is re-read in full; LoadCurrentGame pauses the queue while
            // it rebuilds.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), sfs.LastJoinedRoom));
        }

        void OnConnectionRetry(BaseEvent evt)
        {
            Waiting.Start();
        }

        void OnPublicMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            string msg = (string)evt.Params["message"];
            SFSObject data = (SFSObject)evt.Params["data"];
            bool isIcon = data.GetBool("isIcon");
            int index = GetPlayerIndex(sender.Name);
            // A sender who is not seated at the table gets a general on-screen message instead of
            // a bubble.
            if (index < 0)
            {
                PublicMessage(msg);
                return;
            }
            if (isIcon)
            {
                // Icon messages use the chat-animation child at the same index as the seat, moved
                // over that avatar, with the message text as the animator trigger name. The
                // children must therefore be in seat order.
                _playerChatAnim.transform.GetChild(index).position = Commons.CenterPosOfRectTransform(_players[index].imgAvatar.GetComponent<RectTransform>());
                _playerChatAnim.transform.GetChild(index).GetComponent<Animator>().SetTrigger(msg);
            }
            else
            {
                StartCoroutine(Commons.ShowChat(msg, _players[index].gameObject, 2));
            }
        }

        void OnUserEnterRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            // Starts at 1 because slot 0 is the local user. The loop stops at the user's existing
            // slot, or at the first free slot when the user is seated nowhere.
            for (int i = 1; i < _players.Length; i++)
            {
                if (_players[i].UserName == user.Name)
                {
                    break;
                }
                else if (!_players[i].IsActive() && GetPlayerIndex(user.Name) < 0)
                {
                    _players[i].SetActive(true);
                    // A newcomer gets the first unused seat number after those in the hand. For
                    // example, with _totalPlayer 2 and seat 3 already taken, 3 is skipped and 4 is
                    // used.
                    int playerNoPlayer = _totalPlayer + 1;
                    while (GetPlayerIndex(playerNoPlayer) != -1)
                    {
                        playerNoPlayer++;
                    }
                    _players[i].SetPlayerInfo(user, false);
                    // The newcomer joins as a waiter, with no cards, a bet of -1 and no action.
                    _players[i].SetPlayerExtraInfo(playerNoPlayer, new List<int>(), -1, ActionType.CHUA_LAM_GI);
                    _totalWaiter++;
                    break;
                }
            }
        }

        void OnUserExitRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            if (user != sfs.MySelf)
            {
                // Only the first four slots are compared by name.
                for (int i = 0; i < 4; i++)
                {
                    if (_players[i].UserName == user.Name)
                    {
                        // During BAT_DAU or DANG_CHOI, a leaving player who was dealt in (seat
                        // number up to _totalPlayer) keeps the slot until the hand ends; only
                        // waiters are removed.
                        if (_gameState == GameState.BAT_DAU || _gameState == GameState.DANG_CHOI)
                        {
                            if (_players[i].NoPlayer <= _totalPlayer)
                            {
                                return;
                            }
                        }
                        _totalWaiter--;
                        _players[i].Leave();
                    }
                }
            }
            else
            {
                // When the local user is the one removed from the room, the lobby is loaded after
                // a short pause.
                StartCoroutine(ForceLeaveRoom());
            }
        }

        void reset()
        {
            sfs.RemoveAllEventListeners();
        }

        IEnumerator DoQueueCommand()
        {
            while (true)
            {
                if (eventList.Count > 0 && isLoadGameDone) // sau khi load dư liệu thành công mới xử lý queue
                {
                    // Waits for the previous command to finish, including GAME_ADD_CARD's dealing
                    // animation, before starting the next one, so commands never overlap.
                    if (eventProcess != null)
                    {
                        yield return eventProcess;
                    }
                    eventProcess = StartCoroutine(DoCommand(eventList[0].Command, eventList[0].Params));
                    // The entry is removed only after it has been started. A GAME_STATE load in
                    // the meantime sets isLoadGameDone to false and holds the rest of the queue.
                    eventList.RemoveAt(0);
                }
                yield return null;
            }
        }

        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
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

                case "GAME_ADD_CARD":
                    // Waited on, so the queue stays blocked until every card has been dealt.
                    yield return StartCoroutine(GameAddCard(pars));
                    break;

                case "GAME_FINISH":
                    GameFinished(pars);
                    break;

                case "PLAYER_READY":
                    PlayerReady(pars);
                    break;

                case "PLAYER_SELECT_CARD":
                    PlayerSelectCard(pars);
                    break;

                case "PLAYER_TO":
                    PlayerTo(pars);
                    break;

                case "PLAYER_NHUONG_TO":
                    PlayerNhuongTo(pars);
                    break;

                case "PLAYER_THEO":
                    PlayerTheo(pars);
                    break;

                case "PLAYER_UP_BO":
                    PlayerUpBo(pars);
                    break;

                case "PLAYER_EARN_EXP":
                    // Started without waiting, so its delays of several seconds do not hold up the
                    // queue.
                    StartCoroutine(PlayerEarnExp(pars));
                    break;

                case "PLAYER_CHANGE_CASH":
                    PlayerChangeCash(pars);
                    break;

                case "ONLINE_GIFT_START":
                    OnlineGiftStart(pars);
                    break;

                // cập nhật trạng thái user
                case "PLAYER_CHANGE_STATE":
                    UserFriends.UpdateFriendState(pars.GetUtfString("userId"), pars.GetInt("state"));
                    break;

                // req thêm bạn
                case "FRIEND_REQUEST_NOTIFY":
                    UserFriends.AddFriendRequest(
                        pars.GetUtfString("userId"),
                        pars.GetUtfString("username"),
                        pars.GetUtfString("displayName"),
                        pars.GetFloat("star"),
                        pars.GetUtfString("avatar"),
                        pars.GetInt("state")
                        );
                    break;

                // cập nhật mối quan hệ
                case "USER_RELATIONSHIP_UPDATE":
                    UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
                    break;
            }
            // Every command therefore lasts at least one frame before the queue moves on.
            yield return null;
        }

        void PlayerEnterRoom()
        {
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
        }

        void LoadCurrentGame(SFSObject pars)
        {
            // Closes the queue while the table is rebuilt; it reopens at the end of this method.
            isLoadGameDone = false;
            activeRoomGirl(true);

            // The table title takes the room variable, the room id and the stake, formatted with
            // group separators and no decimals.
            bool isTruyenThong = ((UserVariable)sfs.LastJoinedRoom.GetVariable("TruyenThong")).GetBoolValue();
            if (isTruyenThong)
                _txtTableName.text = string.Format("Xì tố - B{0} - Truyền thống - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
            else
                _txtTableName.text = string.Format("Xì tố - B{0} - Cây bài tẩy - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));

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
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");

            var playerArray = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < playerArray.Count; i++)
            {
                var playerObj = playerArray.GetSFSObject(i);
                int noPlayer = playerObj.GetInt("noPlayer");
                // Slots are assigned by rotating seat numbers over everyone at the table. For
                // example, local seat 3 among 4 seats maps seats 3, 4, 1 and 2 to slots 0, 1, 2
                // and 3.
                int idx = SetPlayerIndex(noPlayer, _totalPlayer + _totalWaiter);
                _players[idx].SetActive(true);
                _players[idx].SetPlayerInfo(playerObj.GetUtfString("userID"), playerObj.GetUtfString("userName"), playerObj.GetUtfString("displayName"),
                                            playerObj.GetDouble("userCash"), playerObj.GetUtfString("userAvatar"), playerObj.GetInt("sex"), playerObj.GetInt("vipID"),
                                            playerObj.GetDouble("star"), playerObj.GetBool("isReady"));
                _players[idx].SetPlayerExtraInfo(noPlayer, playerObj.GetIntArray("cardInHand").ToList(), playerObj.GetDouble("totalBet"),
                                                 (ActionType)playerObj.GetInt("actionType"));
            }

            // A dealt-in player who has not picked a card yet gets the selection panel back. It is
            // built from the two cards already in slot 0 and uses the server's remaining time.
            if (_gameState == GameState.BAT_DAU && _noPlayer <= _totalPlayer)
            {
                bool isSelected = pars.GetBool("playerSelected");
                if (!isSelected)
                {
                    float timeSelect = pars.GetFloat("timeSeLect");
                    _timeRemain = pars.GetFloat("timeRemain");
                    _cardInHand = new List<int> { _players[0].cardsArray[0].cardNumber, _players[0].cardsArray[1].cardNumber };
                    _selectCardCoroutine = StartCoroutine(ShowSelectCard(timeSelect));
                }
            }
            else if (_gameState == GameState.DANG_CHOI)
            {
                _curNoPlayer = pars.GetInt("curNoPlayer");
                _timeRemain = pars.GetFloat("timeRemain");
                if (_noPlayer == _curNoPlayer)
                {
                    // On a resumed turn, NhuongTo shows only when there is nothing to follow and
                    // Theo only when there is. To shows when there is nothing to follow or the
                    // local player has not acted this round, and UpBo always shows.
                    _btnNhuongTo.gameObject.SetActive(FollowCash == 0);
                    _btnTheo.gameObject.SetActive(FollowCash > 0);
                    _btnTo.gameObject.SetActive(FollowCash == 0 || _players[0].actionType == ActionType.CHUA_LAM_GI);
                    _btnUpBo.gameObject.SetActive(true);
                }
            }
            else if (_gameState == GameState.CHO_THEM_NGUOI)
            {
                // GameWaitPlayer also carries out a pending leave registration.
                GameWaitPlayer();
            }
            else if (_gameState == GameState.CHO_CHOI)
            {
                activeRoomGirl(false);
                _btnReady.gameObject.SetActive(true);
                // The ready button label follows the local player's current ready flag.
                if (_players[0].IsReady)
                {
                    _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                }
                else
                {
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
            }
            if (pars.ContainsKey("onlineGiftInfo"))
            {
                onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
            }
            // Reopens the command queue now that the snapshot is fully applied.
            isLoadGameDone = true;
        }

        void PlayerAutoUpBai()
        {
            // Sent from Update when the local turn timer runs out, with an empty parameter object.
            ISFSObject pars = SFSObject.NewInstance();
            sfs.Send(new ExtensionRequest("PLAYER_UP_BO", pars, sfs.LastJoinedRoom));
        }

        #region Events handling - GAME

        void PlayerReady(SFSObject pars)
        {
            string userName = pars.GetUtfString("userName");
            bool isReady = pars.GetBool("isReady");
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    _players[i].IsReady = isReady;
                    // Only a ready change by the local player shows the ready button with the
                    // matching label and hides the action buttons.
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

        void PlayerSelectCard(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int cardNumber = pars.GetInt("cardNumber");
            int playerIndex = GetPlayerIndex(noPlayer);
            // For other players, card slot 1 receives the revealed card. The local player's slots
            // were already filled by SelectCard.
            if (playerIndex != 0)
            {
                _players[playerIndex].cardsArray[1].cardNumber = cardNumber;
            }
        }

        void PlayerTo(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(noPlayer);
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            _players[playerIndex].totalBet = pars.GetDouble("totalBet");
            _players[playerIndex].actionType = (ActionType)pars.GetInt("actionType");
            // The acting player's timer bar is emptied as the turn passes to curNoPlayer.
            _players[playerIndex].progressTimer.fillAmount = 0;

            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            // After a raise the next player must follow, so NhuongTo is hidden and Theo shown.
            // Raising again is offered only if that player has not acted this round.
            if (_noPlayer == _curNoPlayer)
            {
                _btnNhuongTo.gameObject.SetActive(false);
                _btnTheo.gameObject.SetActive(true);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                else
                {
                    _btnTo.gameObject.SetActive(false);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        void PlayerNhuongTo(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(noPlayer);
            // No cash changes here; only the action and the turn move on.
            _players[playerIndex].actionType = ActionType.NHUONG_TO;
            _players[playerIndex].progressTimer.fillAmount = 0;

            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            // With nothing raised, the next player may NhuongTo, To or UpBo.
            if (_noPlayer == _curNoPlayer)
            {
                _btnNhuongTo.gameObject.SetActive(true);
                _btnTheo.gameObject.SetActive(false);
                _btnTo.gameObject.SetActive(true);
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        void PlayerTheo(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(noPlayer);
            // Same bookkeeping as PlayerTo: pot, follow amount, the player's cash, bet and action.
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            _players[playerIndex].totalBet = pars.GetDouble("totalBet");
            _players[playerIndex].actionType = (ActionType)pars.GetInt("actionType");
            _players[playerIndex].progressTimer.fillAmount = 0;

            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            // The next player still faces a follow amount, so Theo stays; To depends on whether
            // the local player has acted this round.
            if (_noPlayer == _curNoPlayer)
            {
                _btnNhuongTo.gameObject.SetActive(false);
                _btnTheo.gameObject.SetActive(true);
                _btnTo.gameObject.SetActive(false);
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                else
                {
                    _btnTo.gameObject.SetActive(false);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        void PlayerUpBo(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            FollowCash = pars.GetDouble("followCash");
            int playerIndex = GetPlayerIndex(noPlayer);
            _players[playerIndex].actionType = ActionType.UP_BO;
            // Each dealt card of the player who gave up is reset to 0 in all five slots, the same
            // value GameStart gives the first two dealt cards.
            for (int i = 0; i < 5; i++)
            {
                if (_players[playerIndex].cardsArray[i].cardNumber > 0)
                {
                    _players[playerIndex].cardsArray[i].cardNumber = 0;
                }
            }
            _players[playerIndex].progressTimer.fillAmount = 0;

            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            // The next player's buttons follow FollowCash as on a fresh turn, and To is forced
            // back on if the local player has not yet acted this round.
            if (_noPlayer == _curNoPlayer)
            {
                if (FollowCash == 0)
                {
                    _btnNhuongTo.gameObject.SetActive(true);
                    _btnTheo.gameObject.SetActive(false);
                    _btnTo.gameObject.SetActive(true);
                }
                else
                {
                    _btnNhuongTo.gameObject.SetActive(false);
                    _btnTheo.gameObject.SetActive(true);
                    _btnTo.gameObject.SetActive(false);
                }
                if (_players[0].actionType == ActionType.CHUA_LAM_GI)
                {
                    _btnTo.gameObject.SetActive(true);
                }
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        void PlayerChangeCash(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int playerIndex = GetPlayerIndex(noPlayer);
            double cashAffect = pars.GetDouble("userCashAffect");
            _players[playerIndex].UserCash = pars.GetDouble("userCash");
            string messageAffect = pars.GetUtfString("userMessageAffect");
            // The new balance is stored first; the change and its message are then shown through
            // ShowCashAffect.
            ShowCashAffect(playerIndex, messageAffect, cashAffect);
        }

        IEnumerator ForceLeaveRoom()
        {
            _btnReady.gameObject.SetActive(false);
            // Three-second pause before the listeners are removed and the lobby is loaded.
            yield return new WaitForSeconds(3);
            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        #endregion

        #region Events listioning - GAME

        public void PlayerLeaveRoom()
        {
            // During a hand, a dealt-in local player cannot leave at once. The dialog instead
            // toggles a leave registration, which is carried out when the hand ends. Waiters, and
            // players in any other state, leave immediately.
            if (_gameState == GameState.BAT_DAU || _gameState == GameState.DANG_CHOI)
            {
                if (_players[0].NoPlayer <= _totalPlayer)
                {
                    string msg = "Bạn đăng ký rời bàn khi hết ván?";
                    if (regLeave)
                    {
                        msg = "Bạn hủy đăng ký rời bàn?";
                    }
                    modalPanel.Show(msg, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
                    return;
                }
            }
            // Listeners are removed before the leave request, so the room-exit event for the local
            // user does not also start ForceLeaveRoom.
            reset();
            sfs.Send(new LeaveRoomRequest());
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        public void ActiveBetButton()
        {
            // The stake is offered only when there is nothing to follow. The quarter and half
            // raises are offered only when pot plus follow is a multiple of four or two stakes,
            // and never as duplicates. Two larger options are always added. For example, stake
            // 100, pot 400 and follow 0 give 100, then the quarter amount 100 is skipped as a
            // duplicate, then 200, 400 and 800.
            List<double> buttonList = new List<double>();
            if (_followCash == 0)
            {
                buttonList.Add(_followCash + _gameCash);
            }
            if ((_totalCash + FollowCash) / _gameCash % 4 == 0)
            {
                if (!buttonList.Contains(_followCash + (_totalCash + _followCash) / 4))
                {
                    buttonList.Add(_followCash + (_totalCash + _followCash) / 4);
                }
            }
            if ((_totalCash + _followCash) / _gameCash % 2 == 0)
            {
                if (!buttonList.Contains(_followCash + (_totalCash + _followCash) / 2))
                {
                    buttonList.Add(_followCash + (_totalCash + _followCash) / 2);
                }
            }
            // With follow 100 and pot 500, these two options are 700 and 1300; the half raise is
            // 400 because 600 is six stakes.
            buttonList.Add(_followCash * 2 + _totalCash);
            buttonList.Add(_followCash * 3 + _totalCash * 2);

            betPanel.Show(buttonList, Bet_OnClick);
        }

        void Bet_OnClick()
        {
            ActionType betType = ActionType.TO;
            // The chosen amount is mapped back to a bet type by recomputing the same formulas in
            // order, so the first match wins. For example, with follow 0, pot 400 and stake 100,
            // the 100 option equals the quarter amount and is sent as TO_14. An amount that
            // matches none of them stays TO.
            if (betPanel.SelectedValue == _followCash + (_totalCash + _followCash) / 4)
            {
                betType = ActionType.TO_14;
            }
            else if (betPanel.SelectedValue == _followCash + (_totalCash + _followCash) / 2)
            {
                betType = ActionType.TO_12;
            }
            else if (betPanel.SelectedValue == _followCash * 2 + _totalCash)
            {
                betType = ActionType.TO_ALL;
            }
            else if (betPanel.SelectedValue == _followCash * 3 + _totalCash * 2)
            {
                betType = ActionType.TO_X2;
            }
            // The buttons are hidden before the request is sent, so the player cannot act twice in
            // one turn.
            DisActiveButton();
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutInt("actionType", (int)betType);
            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_TO", pars, sfs.LastJoinedRoom));
        }

        public void SelectCard(int index)
        {
            // Stops the selection countdown so it cannot pick a card again after the player has
            // chosen.
            if (_selectCardCoroutine != null)
            {
                StopCoroutine(_selectCardCoroutine);
            }
            _selectCardPanel.SetActive(false);
            //sap xep bai
            if (index == 0)
            {
                int tempNumber = _cardInHand[0];
                _cardInHand[0] = _cardInHand[1];
                _cardInHand[1] = tempNumber;
            }
            // The card at the chosen index always ends up in slot 1 and the other card in slot 0,
            // which is marked transparent. For cards A and B, index 0 gives slot 0 B and slot 1 A;
            // index 1 gives slot 0 A and slot 1 B.
            _players[0].cardsArray[0].cardNumber = _cardInHand[0];
            _players[0].cardsArray[0].isTransparent = true;
            _players[0].cardsArray[1].cardNumber = _cardInHand[1];

            ISFSObject pars = SFSObject.NewInstance();
            // The server receives the index as chosen, not the reordered list.
            pars.PutInt("cardIndex", index);
            sfs.Send(new ExtensionRequest("PLAYER_SELECT_CARD", pars, sfs.LastJoinedRoom));

        }

        public void DisActiveButton()
        {
            _btnNhuongTo.gameObject.SetActive(false);
            _btnTheo.gameObject.SetActive(false);
            _btnTo.gameObject.SetActive(false);
            _btnUpBo.gameObject.SetActive(false);
        }

        #endregion

        #region Events handling - GAME 

        void GameWaitPlayer()
        {
            // A pending leave registration is carried out here, now that the hand is over.
            if (regLeave)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_THEM_NGUOI;
            // Every other seat is emptied and the local seat's game info cleared while the table
            // waits for more players.
            for (int i = 1; i < _players.Length; i++)
            {
                if (_players[i].IsActive())
                {
                    _players[i].Leave();
                }
            }
            _btnReady.gameObject.SetActive(false);
            _players[0].ClearGameInfo();
            ClearBoard();
            // Any running dots animation is stopped first, so only one loop writes the waiting
            // text.
            if (waitPlayerProcess != null) StopCoroutine(waitPlayerProcess);
            waitPlayerProcess = StartCoroutine(WaitPlayer());
        }

        void GameWaiting(SFSObject pars)
        {
            if (regLeave)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_CHOI;
            _noPlayer = pars.GetInt("noPlayer");
            var playerArray = pars.GetSFSArray("noPlayerList");
            // Between hands every listed user is a waiter, so _totalPlayer is 0 and seats are
            // rotated over the waiter count. For example, three seats with local seat 2 map seats
            // 2, 3 and 1 to slots 0, 1 and 2.
            _totalPlayer = 0;
            _totalWaiter = playerArray.Count;
            for (int i = 0; i < playerArray.Count; i++)
            {
                var playerObj = playerArray.GetSFSObject(i);
                int noPlayer = playerObj.GetInt("noPlayer");
                int idx = SetPlayerIndex(noPlayer, _totalWaiter);
                _players[idx].SetActive(true);
                _players[idx].SetPlayerInfo(playerObj.GetUtfString("userID"), playerObj.GetUtfString("userName"), playerObj.GetUtfString("displayName"),
                                            playerObj.GetDouble("userCash"), playerObj.GetUtfString("userAvatar"), playerObj.GetInt("sex"), playerObj.GetInt("vipID"),
                                            playerObj.GetDouble("star"), false);
                _players[idx].SetPlayerExtraInfo(noPlayer, new List<int>(), -1, ActionType.CHUA_LAM_GI);
            }
            // With seats numbered 1 to the count, the rotation fills slots 0 to count minus one,
            // and every slot from the count onward is freed.
            for (int i = playerArray.Count; i < _players.Length; i++)
            {
                if (_players[i].IsActive())
                {
                    _players[i].Leave();
                }
            }
            activeRoomGirl(false);
            _btnReady.gameObject.SetActive(true);
            _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
        }

        void GameStart(SFSObject pars)
        {
            activeRoomGirl(true);
            _gameState = GameState.BAT_DAU;
            _noPlayer = pars.GetInt("noPlayer");
            _totalPlayer = pars.GetInt("totalPlayer");
            // Every listed user is dealt in, so no waiters remain. Each starts ready, with two
            // cards numbered 0, the stake as bet and no action, and both cards are animated.
            _totalWaiter = 0;
            TotalCash = pars.GetDouble("totalCash");
            FollowCash = pars.GetDouble("followCash");
            var playerArray = pars.GetSFSArray("noPlayerList");
            for (int i = 0; i < playerArray.Count; i++)
            {
                var playerObj = playerArray.GetSFSObject(i);
                int noPlayer = playerObj.GetInt("noPlayer");
                int idx = SetPlayerIndex(noPlayer, _totalPlayer);
                _players[idx].SetActive(true);
                _players[idx].SetPlayerInfo(playerObj.GetUtfString("userID"), playerObj.GetUtfString("userName"), playerObj.GetUtfString("displayName"),
                                            playerObj.GetDouble("userCash"), playerObj.GetUtfString("userAvatar"), playerObj.GetInt("sex"), playerObj.GetInt("vipID"),
                                            playerObj.GetDouble("star"), true);
                _players[idx].SetPlayerExtraInfo(noPlayer, new List<int> { 0, 0 }, _gameCash, ActionType.CHUA_LAM_GI);
                _players[idx].cardsArray[0].MoveCard();
                _players[idx].cardsArray[1].MoveCard();
            }
            // Slots beyond the listed count are freed unconditionally.
            for (int i = playerArray.Count; i < _players.Length; i++)
            {
                _players[i].Leave();
            }
            // The local player's two real cards arrive only in this message and feed the selection
            // panel. timeSeLect is the full selection time for the bar, and timeRemain is the time
            // actually left.
            _cardInHand = pars.GetIntArray("cardInHand").ToList();
            float timeSelect = pars.GetFloat("timeSeLect");
            _timeRemain = pars.GetFloat("timeRemain");
            _selectCardCoroutine = StartCoroutine(ShowSelectCard(timeSelect));
            _btnReady.gameObject.SetActive(false);
        }

        IEnumerator GameAddCard(SFSObject pars)
        {
            _gameState = GameState.DANG_CHOI;
            DisActiveButton();
            // Each dealt card opens a new betting round: the follow amount is cleared and each
            // listed player's action goes back to CHUA_LAM_GI.
            FollowCash = 0;
            int cardIndex = pars.GetInt("cardIndex");
            var playerArray = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < playerArray.Count; i++)
            {
                var playerObj = playerArray.GetSFSObject(i);
                int noPlayer = playerObj.GetInt("noPlayer");
                int idx = GetPlayerIndex(noPlayer);
                _players[idx].actionType = ActionType.CHUA_LAM_GI;
                int cardNumber = playerObj.GetInt("cardNumber");
                // cardIndex is the same slot for everyone in this deal.
                _players[idx].cardsArray[cardIndex].cardNumber = cardNumber;
                _players[idx].cardsArray[cardIndex].MoveCard();
                // A 0.2 s gap between players staggers the animation, and DoCommand holds the
                // queue meanwhile.
                yield return new WaitForSeconds(0.2f);
            }
            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            // The first player to act in the round faces no follow amount, so Theo stays hidden.
            if (_curNoPlayer == _noPlayer)
            {
                _btnNhuongTo.gameObject.SetActive(true);
                _btnTheo.gameObject.SetActive(false);
                _btnTo.gameObject.SetActive(true);
                _btnUpBo.gameObject.SetActive(true);
                Commons.Vibrate();
            }
        }

        void GameFinished(SFSObject pars)
        {
            // The state is set first, so ShowCashAffect labels positive amounts as WIN rather than
            // EARN_CASH.
            _gameState = GameState.KET_THUC;
            var affectArray = pars.GetSFSArray("userAffect");
            for (int i = 0; i < affectArray.Count; i++)
            {
                var affectObj = affectArray.GetSFSObject(i);
                int noPlayer = affectObj.GetInt("noPlayer");
                int idx = GetPlayerIndex(noPlayer);
                // When cards are sent they are revealed, and the hand is labelled through
                // Constants.TEN_PAIR, indexed by the PairType that GetPairType returns.
                if (affectObj.ContainsKey("cardInHand"))
                {
                    List<int> cardAffect = affectObj.GetIntArray("cardInHand").ToList();
                    for (int j = 0; j < cardAffect.Count; j++)
                    {
                        _players[idx].cardsArray[j].cardNumber = cardAffect[j];
                    }
                    _players[idx].Action = Constants.TEN_PAIR[(int)GetPairType(cardAffect)];
                }
                _players[idx].UserCash = affectObj.GetDouble("userCash");
                string messageAffect = affectObj.GetUtfString("userMessageAffect");
                double cashAffect = affectObj.GetDouble("userCashAffect");
                ShowCashAffect(idx, messageAffect, cashAffect);
            }
            DisActiveButton();
            // This method is the only place in this class that writes _isBoardClear.
            _isBoardClear = false;
        }

        void OnlineGiftStart(SFSObject pars)
        {
            ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(onlineGiftInfo);
        }

        #endregion

        #region Support methods

        public void ClearBoard()
        {
            DisActiveButton();
            activeRoomGirl(false);
        }

        void activeRoomGirl(bool isActive)
        {
            // Toggles the first two children of _roomGirl: shown while a hand is loaded or
            // starting, hidden between hands and by ClearBoard.
            _roomGirl.transform.GetChild(0).gameObject.SetActive(isActive);
            _roomGirl.transform.GetChild(1).gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Xac dinh player
        /// </summary>
        /// <param name="curNoPlayer">Player index</param>
        /// <param name="totalPlayer">default _totalPlayer hoac _totalPlayer + _totalWaiter</param>
        /// <returns></returns>
        int SetPlayerIndex(int curNoPlayer, int totalPlayer)
        {
            // Rotates a server seat so the local seat maps to 0, and a lower seat wraps by adding
            // the given count once. With local seat 3 and count 4, seat 4 gives 1 and seat 1 gives
            // -2 + 4 = 2. The result stays within 0 to count minus one only when seats lie between
            // 1 and the count.
            var player = curNoPlayer - _noPlayer;
            if (player < 0)
            {
                player += totalPlayer;
            }
            return player;
        }

        public int GetPlayerIndex(int curNoPlayer)
        {
            // Linear search by seat number that returns the first matching slot, or -1. Handlers
            // such as PlayerTo index _players with the result directly.
            int player = -1;
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].NoPlayer == curNoPlayer)
                {
                    player = i;
                    break;
                }
            }
            return player;
        }

        public int GetPlayerIndex(string userName)
        {
            // Same search by user name; OnPublicMessage and OnUserEnterRoom test the result for
            // -1.
            int player = -1;
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    player = i;
                    break;
                }
            }
            return player;
        }

        PairType GetPairType(List<int> cardList)
        {
            // A single card is always MAU_THAU.
            if (cardList.Count == 1)
            {
                return PairType.MAU_THAU;
            }

            // Sorting happens on a copy. Since the value ceil(n / 4) never decreases as n grows,
            // equal values end up next to each other, and every index comparison below relies on
            // that.
            List<int> sortedCard = new List<int>(cardList);
            sortedCard.Sort();
            List<int> listValue = GetListValue(sortedCard);
            if (listValue.Count == 2)
            {
                if (listValue[0] == listValue[1])
                {
                    return PairType.DOI;
                }
                else
                {
                    return PairType.MAU_THAU;
                }
            }
            else if (listValue.Count == 3)
            {
                // With three sorted values, the first equals the last only when all three are
                // equal.
                if (listValue[0] == listValue[2])
                {
                    return PairType.SAM_CO;
                }
                else if (listValue[0] == listValue[1] || listValue[1] == listValue[2])
                {
                    return PairType.DOI;
                }
                else
                {
                    return PairType.MAU_THAU;
                }
            }
            else if (listValue.Count == 4)
            {
                // Four cards are tested in order for four equal values, then three equal, then two
                // pairs, then one pair.
                if (listValue[0] == listValue[3])
                {
                    return PairType.TU_QUY;
                }
                else if (listValue[0] == listValue[2] || listValue[1] == listValue[3])
                {
                    return PairType.SAM_CO;
                }
                else if (listValue[0] == listValue[1] && listValue[2] == listValue[3])
                {
                    return PairType.THU;
                }
                else if (listValue[0] == listValue[1] || listValue[1] == listValue[2] || listValue[2] == listValue[3])
                {
                    return PairType.DOI;
                }
                else
                {
                    return PairType.MAU_THAU;
                }
            }
            else if (listValue.Count == 5)
            {
                // Card numbers each 4 apart share one remainder mod 4 and have consecutive values.
                // For example, 1, 5, 9, 13 and 17 give values 1 to 5, which is THUNG_PHA_SANH.
                if (sortedCard[0] + 4 == sortedCard[1] && sortedCard[1] + 4 == sortedCard[2]
                    && sortedCard[2] + 4 == sortedCard[3] && sortedCard[3] + 4 == sortedCard[4])
                {
                    return PairType.THUNG_PHA_SANH;
                }
                else if (listValue[0] == listValue[3] || listValue[1] == listValue[4])
                {
                    return PairType.TU_QUY;
                }
                else if ((listValue[0] == listValue[2] && listValue[3] == listValue[4]) || (listValue[0] == listValue[1] && listValue[2] == listValue[4]))
                {
                    return PairType.CU_LU;
                }
                else
                {
                    // All five card numbers with the same remainder mod 4 give THUNG, which is
                    // tested before consecutive values and sets.
                    int chatTam = sortedCard[0] % 4;
                    if (sortedCard[1] % 4 == chatTam && sortedCard[2] % 4 == chatTam && sortedCard[3] % 4 == chatTam && sortedCard[4] % 4 == chatTam)
                    {
                        return PairType.THUNG;
                    }
                    else if (listValue[0] + 1 == listValue[1] && listValue[1] + 1 == listValue[2]
                             && listValue[2] + 1 == listValue[3] && listValue[3] + 1 == listValue[4])
                    {
                        return PairType.SANH;
                    }
                    else if (listValue[0] == listValue[2] || listValue[1] == listValue[3] || listValue[2] == listValue[4])
                    {
                        return PairType.SAM_CO;
                    }
                    else if ((listValue[0] == listValue[1] && (listValue[2] == listValue[3] || listValue[3] == listValue[4]))
                             || (listValue[1] == listValue[2] && listValue[3] == listValue[4]))
                    {
                        return PairType.THU;
                    }
                    else if (listValue[0] == listValue[1] || listValue[1] == listValue[2] || listValue[2] == listValue[3] || listValue[3] == listValue[4])
                    {
                        return PairType.DOI;
                    }
                    else
                    {
                        return PairType.MAU_THAU;
                    }
                }
            }
            else
            {
                // Any other count, including an empty list, falls back to MAU_THAU.
                return PairType.MAU_THAU;
            }
        }

        List<int> GetListValue(List<int> cardList)
        {
            List<int> listValue = new List<int>();
            for (int i = 0; i < cardList.Count; i++)
            {
                // Float division then ceiling maps 1 to 4 onto 1 and 5 to 8 onto 2; 0 maps to 0.
                int value = (int)Math.Ceiling(cardList[i] / 4f);
                listValue.Add(value);
            }
            return listValue;
        }

        void ShowCashAffect(int playerIndex, string messageAffect, double cashAffect)
        {
            // Only strictly positive amounts count as a gain. Zero is treated like a loss,
            // including the lose sound for the local player.
            if (cashAffect > 0)
            {
                // An empty message shows no label, but the amount is still shown at the end.
                if (messageAffect.Length > 0)
                {
                    if (_gameState == GameState.KET_THUC)
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.WIN);
                    }
                    else
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.EARN_CASH);
                    }
                }
                if (playerIndex == 0)
                {
                    Commons.SoundPlay(Audios.AUDIO_WINNER, mainAudioSource);
                }
            }
            else
            {
                if (messageAffect.Length > 0)
                {
                    if (playerIndex == 0)
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.LOSE);
                    }
                    else
                    {
                        _players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.NOTHING);
                    }
                }
                if (playerIndex == 0)
                {
                    Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
                }
            }
            _players[playerIndex].ShowCashAffect(cashAffect);
        }

        IEnumerator PlayerEarnExp(SFSObject pars)
        {
            double exp = pars.GetDouble("expEarn");
            // Zero or negative experience shows nothing at all.
            if (exp <= 0)
            {
                yield break;
            }
            yield return new WaitForSeconds(1f);
            // After one second the floating text is loaded from Resources, filled with the amount
            // and placed over the local seat.
            GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
            g.GetComponent<Text>().text = string.Format("+{0:N0} exp", exp);
            g.transform.position = Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            g.transform.SetParent(messageManager.transform); // để exp ở lớp trên cùng
            // The text is raised 10 units, then animated a further 40 units up.
            g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40);
            g.transform.localScale = new Vector3(1, 1, 1);
            StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2f, true, true, 1f));
            // On level-up, "LEVEL UP" falls over the local seat one second later. After another
            // 1.5 seconds the cash reward from the same message is shown and the balance updated.
            bool isLevelUp = pars.GetBool("isLevelUp");
            if (!isLevelUp)
            {
                yield break;
            }
            yield return new WaitForSeconds(1f);
            StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1f, true, true, 1f));
            yield return new WaitForSeconds(1.5f);
            ShowCashAffect(0, string.Empty, pars.GetDouble("userCashAffect"));
            _players[0].UserCash = pars.GetDouble("userCash");
        }

        IEnumerator WaitPlayer()
        {
            int dot = 0;
            float count1 = 0;
            // count2 starts a second behind count1 and moves 0.2 per step, at most one step per
            // frame. The first five frames therefore each advance a dot before the text settles to
            // one step every 0.2 s.
            float count2 = -1;
            string str = "Chờ thêm người để chơi";
            while (_gameState == GameState.CHO_THEM_NGUOI)
            {
                count1 += Time.deltaTime;
                if (count2 + 0.2f < count1)
                {
                    count2 += 0.2f;
                    dot++;
                    // The dot count cycles 1, 2, 3, 0; at 0 the text returns to the base sentence.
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
            // The text is cleared once the state leaves CHO_THEM_NGUOI.
            _txtWaitPlayer.text = string.Empty;
            yield break;
        }

        IEnumerator ShowSelectCard(float timeWaiting)
        {
            _selectCardPanel.SetActive(true);
            // Fixed child paths: the panel's first child holds the timer bar under child 0 and the
            // two cards under children 1 and 2.
            Card card1 = _selectCardPanel.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Card>();
            Card card2 = _selectCardPanel.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<Card>();
            card1.cardNumber = _cardInHand[0];
            card2.cardNumber = _cardInHand[1];
            Image progressTime = _selectCardPanel.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();
            while (true)
            {
                _timeRemain -= Time.deltaTime;
                // Same snapping as in Update, so expiry fires once and -1 marks it as handled.
                if (_timeRemain <= 0 && _timeRemain > -1)
                {
                    _timeRemain = 0;
                }
                if (_timeRemain == 0)
                {
                    _timeRemain = -1;
                    // On timeout the card at index 1 is chosen. SelectCard also stops this
                    // coroutine, and the break ends it either way.
                    SelectCard(1);
                    break;
                }
                // The bar shows the fraction left; 6 of 10 seconds gives 0.6.
                progressTime.fillAmount = _timeRemain / timeWaiting;
                yield return null;
            }
        }

        public void ShowModal(string msg)
        {
            modalPanel.Show(msg, string.Empty, false, "OK", null);
        }

        /// <summary>
        /// Used for chat from users not seated at the table and for leave-registration
        /// confirmations.
        /// </summary>
        void PublicMessage(string msg)
        {
            Vector3 position = new Vector3(0, 4);
            StartCoroutine(Commons.ShowMessage(msg, position, 3f));
        }

        void RegLeaveOk_OnClick()
        {
            // OK toggles the registration, so the same dialog both registers a leave and cancels
            // it.
            regLeave = !regLeave;
            string msg = "Đăng ký rời bàn thành công";
            if (!regLeave)
            {
                msg = "Hủy đăng ký rời bàn thành công";
            }
            PublicMessage(msg);
        }

        /// <summary>
        /// Cancel leaves the registration as it was.
        /// </summary>
        void RegLeaveCancel_OnClick()
        {
        }
        #endregion
        #endregion
    }
}
