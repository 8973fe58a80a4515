/*
 * Runs the client side of a multiplayer card table over a SmartFox connection. Awake registers
 * listeners, builds 52 card objects and asks to enter the room; from then on, server extension
 * responses drive seats, cards, buttons and the turn timer. GAME_STATE and SYREVIA_MESSAGE
 * responses are handled at once. Every other command is queued in eventList and run one per frame
 * by DoQueueCommand, but only after LoadCurrentGame has set isLoadGameDone. The handlers share the
 * slot array (slot 0 holds the local user), the seat numbers _noPlayer and _curNoPlayer, the timer
 * _timeRemain and _cardThrowList, the combos thrown in the current round, which GetPairType,
 * CanThrow and GuideCardToThrow judge by rank values that GetListValue derives from card numbers 9
 * to 60.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X;
using Syrevia.Utility;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Syrevia.TLMN;
#pragma warning disable 4014

namespace Syrevia.TLMN
{
    /// <summary>
    /// Server seat numbers (noPlayer) are mapped to view slots in _players so that the local user
    /// sits at slot 0. Most handlers look a slot up again by seat number or user name instead of
    /// keeping slot indices between messages.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public GameObject _btnReady;
        public GameObject _btnDanhBai;
        public GameObject _btnBoChon;
        public GameObject _btnBoLuot;
        public Text _txtGameCash;
        public Text _txtTableName;
        public Text _txtWaitPlayer;
        public GameObject _deck;
        /// <summary>
        /// Card objects indexed by card number minus 9, so card 9 is _cards[0] and card 60 is
        /// _cards[51]; Awake replaces whatever the inspector held with 52 fresh instances.
        /// </summary>
        public GameObject[] _cards;
        public Animator _animator;
        public GameObject _playerChatAnim;
        public OnlineGift onlineGift;
        /// <summary>
        /// View slots; slot 0 is the local user, and the other slots are filled by rotating server
        /// seat numbers through SetPlayerIndex. OnUserExitRoom scans only the first four entries.
        /// </summary>
        public Player[] _players;
        /// <summary>
        /// Only DANG_CHOI runs the turn timer in Update; the value is set from server data in
        /// LoadCurrentGame and by the GAME_* handlers.
        /// </summary>
        public GameState _gameState;
        /// <summary>
        /// Number of seats taking part in the current hand; seat numbers up to this value are
        /// treated as players, higher numbers as waiters.
        /// </summary>
        public int _totalPlayer;
        /// <summary>
        /// Seated users outside the hand; raised in OnUserEnterRoom, lowered in OnUserExitRoom, and
        /// reset by GameWaiting and GameStart.
        /// </summary>
        public int _totalWaiter;
        /// <summary>
        /// Server seat number of the local user; compared with _curNoPlayer to decide whether the
        /// turn is local.
        /// </summary>
        public int _noPlayer;
        /// <summary>
        /// Turn length from the server, passed with _timeRemain to Commons.TimerCountDown each
        /// frame.
        /// </summary>
        public int _timeWaiting;
        /// <summary>
        /// Seconds left in the current turn; Update counts it down and uses -1 to mark that the
        /// timeout action was already sent.
        /// </summary>
        public float _timeRemain;
        /// <summary>
        /// Seat number that holds the turn.
        /// </summary>
        public int _curNoPlayer;
        /// <summary>
        /// Passes since the board was last cleared; when it reaches _totalPlayer - 1, PlayerBoLuot
        /// ends the round.
        /// </summary>
        private int _totalBoLuot;
        /// <summary>
        /// Combos thrown this round, oldest first; the last entry is what the next throw must beat,
        /// and an empty list means the next player leads freely.
        /// </summary>
        private List<List<int>> _cardThrowList;
        /// <summary>
        /// True once ClearBoard has hidden every card; code that shows cards sets it back to false
        /// so the next ClearBoard does real work.
        /// </summary>
        public bool _isBoardClear;
        /// <summary>
        /// Toggled by confirming the leave dialog; GameWaitPlayer and GameWaiting leave the room
        /// instead of continuing while it is set.
        /// </summary>
        private bool _regLeave;
        private ModalPanel modalPanel;
        private AudioSource mainAudioSource;
        private SmartFox sfs;
        private string currencyCode;
        /// <summary>
        /// Gate for DoQueueCommand: false while LoadCurrentGame rebuilds the table, so queued
        /// commands wait until the snapshot has been applied.
        /// </summary>
        private bool isLoadGameDone;
        /// <summary>
        /// Coroutine of the last started DoCommand; DoQueueCommand yields on it so that commands
        /// never overlap.
        /// </summary>
        private Coroutine eventProcess;
        /// <summary>
        /// Handle to the waiting-text animation, stopped before a new one starts so only one runs.
        /// </summary>
        private Coroutine waitPlayerProcess;
        /// <summary>
        /// First-in, first-out list of commands received but not yet applied.
        /// </summary>
        private List<QueueEvent> eventList;

        private void Awake()
        {
            // Keeps the app running while unfocused, so network events go on being processed.
            Application.runInBackground = true;
            isLoadGameDone = false;
            Waiting.Start();
            // Without an initialised connection the scene is abandoned for Login and nothing below
            // runs, so sfs stays null and FixedUpdate skips event processing.
            if (Scripts.Network.ConnectionManager.IsInitialized)
            {
                //trường hợp kết nối bình thường
                sfs = Scripts.Network.ConnectionManager.Connection;
            }
            else
            {
                //trường hợp scene chạy có vấn đề
                AutoFade.LoadLevel("Login");
                return;
            }
            //
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            // These listeners stay registered until reset() removes them all before a scene
            // change.
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            //
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            //
            eventList = new List<QueueEvent>();
            // eventList is created first because the coroutine reads it on its first step, which
            // runs inside StartCoroutine.
            StartCoroutine(DoQueueCommand());
            //

            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
            // The currency code comes from a room variable and is copied to every slot.
            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].CurrencyCode = currencyCode;
            }

            this.modalPanel = ModalPanel.Instance();
            modalPanel.Opacity = 0.2f;
            modalPanel.isCanvasOverlay = true;
            // Gives the shared user-info panel the TLMN zone name.
            GetUserInfoInGame UserInfo = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
            UserInfo.GameName = Config.SFS_ZONE_TLMN;
            mainAudioSource = GetComponent<AudioSource>();
            SettingDialog.audioSourceList = new List<AudioSource> { mainAudioSource };

            // Builds all 52 cards hidden under _deck. Card numbers run from 9 to 60, so
            // GetListValue maps each group of four numbers to one rank: 9 to 12 give rank 3 and 57
            // to 60 give rank 15.
            _cards = new GameObject[52];
            for (int i = 0; i < 52; i++)
            {
                _cards[i] = (GameObject)Instantiate(Resources.Load("Prefaps/TLMN/Card"));
                _cards[i].name = "card " + (i + 1);
                _cards[i].transform.SetParent(_deck.transform);
                _cards[i].transform.position = new Vector3(0, 0);
                _cards[i].transform.localScale = new Vector3(0.4f, 0.4f, 1f);
                Card card = _cards[i].GetComponent<Card>();
                card.cardNumber = i + 9;
                card.orderInLayer = i;
                _cards[i].SetActive(false);
            }

            _cardThrowList = new List<List<int>>();

            // Asks the server to seat this user; queued commands stay idle until LoadCurrentGame
            // has run at least once.
            PlayerEnterRoom();
        }

        void Update()
        {
            // Only the DANG_CHOI state needs per-frame work: a local timeout and the progress bar
            // of the seat on turn.
            switch (_gameState)
            {
                case GameState.DANG_CHOI:
                    _timeRemain -= Time.deltaTime;
                    // Clamp window: a value such as -0.02 becomes 0, while -1 and below is left
                    // alone. After -1 the next frame gives about -1.016, which stays outside the
                    // window until the server sends a new timeRemain, so the timeout fires once.
                    if (_timeRemain <= 0 && _timeRemain > -1)
                    {
                        _timeRemain = 0;
                    }
                    //
                    if (_timeRemain == 0)
                    {
                        // Moving to -1 right away keeps the automatic action from being sent again
                        // on the next frame.
                        _timeRemain = -1;
                        // Only the local turn triggers an action: with an empty board the user
                        // must lead, so the lowest card is thrown; otherwise the user passes.
                        if (_noPlayer == _curNoPlayer)
                        {
                            if (_cardThrowList.Count == 0)
                            {
                                PlayerAutoDanhBai();
                            }
                            else
                            {
                                PlayerAutoBoLuot();
                            }
                        }
                    }
                    //
                    int order = GetPlayerIndex(_curNoPlayer);
                    // The bar follows whichever slot holds the turn; -1 means no slot carries that
                    // seat number.
                    if (order >= 0)
                    {
                        Commons.TimerCountDown(_players[order].progressTimer, _timeWaiting, _timeRemain);
                    }
                    break;
            }
        }

        void FixedUpdate()
        {
            // SmartFox holds events until ProcessEvents dispatches them, so every listener
            // registered in Awake runs here on Unity's main thread.
            if (sfs != null)
            {
                sfs.ProcessEvents();
            }
        }

        void ResponseReceived(BaseEvent evt)
        {

            // Any extension response hides the busy indicator started in Awake or
            // OnConnectionRetry.
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            // process request status
            bool status = pars.GetBool("status");
            // Responses with status false are dropped without any feedback.
            if (status == false)
            {
                return;
            }
            if (cmd == "SYREVIA_MESSAGE")
            {
                string title = pars.GetUtfString("title");
                string message = pars.GetUtfString("message");
                modalPanel.Show(message, title, false, "Đóng");
            }
            else if (cmd == "GAME_STATE")
            {
                // A full snapshot skips the queue and is applied at once; LoadCurrentGame closes
                // the gate itself while it rebuilds.
                LoadCurrentGame(pars);
            }
            else
            {
                // All other commands wait, in arrival order, for DoQueueCommand.
                QueueEvent eq = new QueueEvent(cmd, pars);
                eventList.Add(eq);
            }
        }
        /* disconnect **********************/
        #region DISCONNECT
        void OnConnectionLost(BaseEvent evt)
        {
            // Listeners are removed before the scene switch so this object stops reacting to the
            // connection.
            reset();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
        }

        void OnConnectionResume(BaseEvent evt)
        {
            // After a resume the table is resynchronised by asking for a fresh GAME_STATE
            // snapshot.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), sfs.LastJoinedRoom));
        }


        void OnConnectionRetry(BaseEvent evt)
        {
            // Shows the busy indicator while reconnecting; the next extension response hides it
            // again.
            Waiting.Start();
        }
        #endregion

        /* global event chat and exit and enter **************/
        #region GLOBAL
        void OnPublicMessage(BaseEvent evt)
        {
            User sender = (User)evt.Params["sender"];
            string message = (string)evt.Params["message"];
            ISFSObject obj = (ISFSObject)evt.Params["data"];
            bool isIcon = obj.GetBool("isIcon");
            //
            int index = GetPlayerIndex(sender.Name);
            // A sender with no slot here gets a banner instead of a bubble.
            if (index < 0)
            {
                PublicMessage(message);
            }
            else
            {
                if (isIcon)
                {
                    // For icons the message text is used as an animator trigger name on the
                    // chat-animation child with the same index as the slot, so those children must
                    // be ordered like _players.
                    _playerChatAnim.transform.GetChild(index).position = Commons.CenterPosOfRectTransform(_players[index].GetComponent<RectTransform>());
                    _playerChatAnim.transform.GetChild(index).GetComponent<Animator>().SetTrigger(message);
                }
                else
                {
                    // Plain text appears as a speech bubble on the sender's slot for two seconds.
                    StartCoroutine(Commons.ShowChat(message, _players[index].gameObject, 2f));
                }
            }
        }

        void OnUserEnterRoom(BaseEvent evt)
        {
            // Slot 0 is the local user, so the loop below starts at 1; it stops at the user's
            // existing slot or fills the first inactive one.
            User user = (User)evt.Params["user"];
            // đảm bảo thằng vào sau ko bị add vào. R thì check playerindex khi người chơi join thành công rồi.
            for (int i = 1; i < _players.Length; i++)
            {
                //nếu đã có
                if (_players[i].UserName == user.Name)
                {
                    break;
                }
                else if (!_players[i].IsActive() && GetPlayerIndex(user.Name) < 0)
                {
                    // The name check above also keeps a user who already holds a later slot from
                    // being added a second time.
                    _players[i].SetActive(true);
                    // New arrivals are numbered after the players in the hand, skipping numbers
                    // already in use: with _totalPlayer 2 and seat 3 taken, the newcomer gets 4.
                    int noPlayer = _totalPlayer + 1;
                    while (GetPlayerIndex(noPlayer) != -1)
                    {
                        noPlayer++;
                    }
                    _players[i].SetPlayerInfo(user, false);
                    _players[i].SetPlayerExtraInfo(noPlayer, false, false);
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
                // Only four slots are scanned here, unlike the other lookups, which use
                // _players.Length.
                for (int i = 0; i < 4; i++)
                {
                    if (_players[i].UserName == user.Name)
                    {
                        // Someone still in the running hand keeps their slot while play goes on;
                        // waiters, or anyone once play has stopped, are removed and the waiter
                        // count drops.
                        if (_gameState == GameState.DANG_CHOI && _players[i].NoPlayer <= _totalPlayer)
                        {
                            return;
                        }
                        _totalWaiter--;
                        _players[i].Leave();
                    }
                }
            }
            else
            {
                // The local user left the room; ForceLeaveRoom returns to the lobby after a delay.
                StartCoroutine(ForceLeaveRoom());
            }
        }

        void reset()
        {
            // Drops every SmartFox listener on the connection, not only the ones added here;
            // called before each scene change.
            sfs.RemoveAllEventListeners();
        }
        #endregion

        /* do queue command *******************/
        #region COMMAND
        IEnumerator DoQueueCommand()
        {
            // Runs for the object's lifetime. At most one queued command starts per frame, and
            // only after the previous DoCommand coroutine has finished, which keeps the order in
            // which the server sent them.
            while (true)
            {
                if (eventList.Count > 0 && isLoadGameDone)
                {
                    if (eventProcess != null)
                    {
                        yield return eventProcess;
                    }
                    eventProcess = StartCoroutine(DoCommand(eventList[0].Command, eventList[0].Params));
                    eventList.RemoveAt(0);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Dispatches one queued command; unknown commands are ignored. PLAYER_EARN_EXP starts its
        /// own coroutine, which the queue does not wait for, so later commands run while its
        /// animation plays.
        /// </summary>
        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            switch (cmd)
            {
                case "GAME_STATE": LoadCurrentGame(pars); break;
                case "PLAYER_DANH_BAI": PlayerDanhBai(pars); break;
                case "PLAYER_BO_LUOT": PlayerBoLuot(pars); break;
                case "GAME_WAIT_PLAYER": GameWaitPlayer(); break;
                case "GAME_WAITING": GameWaiting(pars); break;
                case "GAME_START": GameStart(pars); break;
                case "GAME_FINISH": GameFinished(pars); break;
                case "PLAYER_READY": PlayerReady(pars); break;
                case "PLAYER_EARN_EXP": StartCoroutine(PlayerEarnExp(pars)); break;
                case "PLAYER_CHANGE_CASH": PlayerChangeCash(pars); break;
                case "ONLINE_GIFT_START": OnlineGiftStart(pars); break;
                case "PLAYER_CHANGE_STATE": UserFriends.UpdateFriendState(pars.GetUtfString("userId"), pars.GetInt("state")); break;
                case "FRIEND_REQUEST_NOTIFY": UserFriends.AddFriendRequest(
                        pars.GetUtfString("userId"),
                        pars.GetUtfString("username"),
                        pars.GetUtfString("displayName"),
                        pars.GetFloat("star"),
                        pars.GetUtfString("avatar"),
                        pars.GetInt("state")
                    ); break;
                case "USER_RELATIONSHIP_UPDATE": UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action")); break;
            }
            // The single yield keeps this coroutine alive for one frame before DoQueueCommand may
            // start the next command.
            yield return null;
        }

        void PlayerEnterRoom()
        {
            // Sends an empty request to the last joined room.
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
        }

        void LoadCurrentGame(SFSObject pars)
        {
            // Closes the queue gate while the snapshot is applied; it reopens at the end of this
            // method.
            isLoadGameDone = false;
            //
            bool demLa = ((UserVariable)sfs.LastJoinedRoom.GetVariable("DemLa")).GetBoolValue();
            // The title shows room id and stake; the DemLa room variable chooses which rule label
            // is used.
            if (demLa)
            {
                _txtTableName.text = string.Format("TLMN - B{0} - đếm lá - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
            }
            else
            {
                _txtTableName.text = string.Format("TLMN - B{0} - nhất ăn tất - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
            }
            _timeWaiting = pars.GetInt("timeWaiting");
            _gameState = (GameState)pars.GetInt("gameState");
            //
            ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            chatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());
            QuickSMS.number = pars.GetUtfString("smsNumber");
            QuickSMS.content = pars.GetUtfString("smsContent");
            //
            _noPlayer = pars.GetInt("noPlayer");
            _totalPlayer = pars.GetInt("totalPlayer");
            _totalWaiter = pars.GetInt("totalWaiter");
            _totalBoLuot = 0;
            // Rebuilds every seat from the snapshot. SetPlayerIndex rotates seat numbers over
            // players plus waiters: with _noPlayer 3 and four people, seat 3 goes to slot 0, seat
            // 4 to slot 1, seat 1 to slot 2 and seat 2 to slot 3.
            ISFSArray pIG = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < pIG.Count; i++)
            {
                ISFSObject info = pIG.GetSFSObject(i);
                int noPlayer = info.GetInt("noPlayer");
                int index = SetPlayerIndex(noPlayer, _totalPlayer + _totalWaiter);
                _players[index].SetActive(true);
                // Seats numbered up to _totalPlayer are in the hand and keep their ready, confirm
                // and pass flags; higher numbers are waiters and start with those flags cleared.
                if (noPlayer <= _totalPlayer)
                {
                    _players[index].SetPlayerInfo(info.GetUtfString("userID"), info.GetUtfString("userName"), info.GetUtfString("displayName"), info.GetDouble("userCash"), info.GetUtfString("userAvatar"), info.GetInt("sex"), info.GetInt("vipID"), info.GetDouble("star"), info.GetBool("isReady"));
                    _players[index].SetPlayerExtraInfo(noPlayer, info.GetBool("isConfirm"), info.GetBool("boLuot"));
                    // During play every opponent in the hand shows a card back.
                    if (_gameState == GameState.DANG_CHOI && noPlayer != _noPlayer)
                    {
                        _players[index].cardBack.SetActive(true);
                    }
                    // The pass count is rebuilt from the flags so that PlayerBoLuot's round-end
                    // threshold matches the snapshot.
                    if (_players[index].BoLuot)
                    {
                        _totalBoLuot++;
                    }
                }
                else
                {
                    _players[index].SetPlayerInfo(info.GetUtfString("userID"), info.GetUtfString("userName"), info.GetUtfString("displayName"), info.GetDouble("userCash"), info.GetUtfString("userAvatar"), info.GetInt("sex"), info.GetInt("vipID"), info.GetDouble("star"), false);
                    _players[index].SetPlayerExtraInfo(noPlayer, false, false);
                }
            }

            // Forcing the flag to false makes ClearBoard hide all 52 cards even if it already ran
            // before.
            _isBoardClear = false;
            ClearBoard();
            _cardThrowList.Clear();
            if (_gameState == GameState.DANG_CHOI)
            {
                _timeRemain = pars.GetFloat("timeRemain");
                _curNoPlayer = pars.GetInt("curNoPlayer");
                // Only a user in the hand has cards to restore; waiters see just the board.
                if (this._noPlayer <= _totalPlayer)
                { // TH user ở trong bàn
                    _players[0].IsReady = true;
                    _players[0].CardInHand = pars.GetIntArray("cardInHand").ToList();
                    for (int i = 0; i < _players[0].CardInHand.Count; i++)
                    {
                        int temp = _players[0].CardInHand[i];
                        // Cards start at the centre and are then animated into the fan by
                        // MoveUserCardToPos.
                        _cards[temp - 9].SetActive(true);
                        _cards[temp - 9].transform.position = new Vector3(0f, 0f);
                        Card c = _cards[temp - 9].GetComponent<Card>();
                        c.cardState = CardState.IN_USER;
                        c.inUser = true;
                        c.wasSelected = false;
                    }
                    // Sorting makes slot order equal card order, which PlayerAutoDanhBai and
                    // GuideCardToThrow depend on.
                    _players[0].CardInHand.Sort();
                    MoveUserCardToPos(0);
                    if (_noPlayer == _curNoPlayer)
                    {
                        _btnDanhBai.SetActive(true);
                        _btnBoLuot.SetActive(true);
                    }
                }
                // TH đã biết user còn trong phòng hoặc nếu ko thì ko active.
                ISFSArray cardThrowList = pars.GetSFSArray("cardThrowList");
                for (int i = 0; i < cardThrowList.Count; i++)
                {
                    List<int> cardThrow = cardThrowList.GetIntArray(i).ToList();
                    for (int j = 0; j < cardThrow.Count; j++)
                    {
                        _cards[cardThrow[j] - 9].SetActive(true);
                        _cards[cardThrow[j] - 9].transform.position = new Vector3(0f, 0f);
                    }
                    // Each combo is added before it is laid out, because MoveThrowCardToPos takes
                    // its sorting order from _cardThrowList.Count.
                    _cardThrowList.Add(cardThrow);
                    MoveThrowCardToPos(cardThrow, string.Empty);
                }
            }
            else if (_gameState == GameState.CHO_CHOI)
            {
                // Before a hand, the ready button is shown with a label that matches the stored
                // ready flag.
                _btnReady.SetActive(true);
                if (_players[0].IsReady)
                {
                    _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                }
                else
                {
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
            }
            else if (_gameState == GameState.CHO_THEM_NGUOI)
            {
                GameWaitPlayer();
            }

            // The online gift part of the snapshot is optional.
            if (pars.ContainsKey("onlineGiftInfo"))
            {
                onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
            }
            isLoadGameDone = true;
        }

        void PlayerReady(SFSObject pars)
        {
            string userName = pars.GetUtfString("userName");
            bool isReady = pars.GetBool("isReady");
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    _players[i].IsReady = isReady;
                    // For the local user the ready button label follows the new flag, and leftover
                    // cards from the last hand are cleared; ClearBoard acts only if _isBoardClear
                    // was reset, as GameFinished does.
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
                        //
                        ClearBoard();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Timeout throw, used by Update only on an empty board, where CanThrow accepts any single
        /// card.
        /// </summary>
        void PlayerAutoDanhBai()
        {
            List<int> cardList;
            // The first entry is the lowest card, because the hand is sorted when dealt or
            // restored and Remove keeps the order.
            cardList = new List<int> { _players[0].CardInHand[0] };
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutIntArray("cardThrow", cardList.ToArray());
            sfs.Send(new ExtensionRequest("PLAYER_DANH_BAI", pars, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Timeout pass for the local user, with no parameters.
        /// </summary>
        void PlayerAutoBoLuot()
        {
            ISFSObject pars = SFSObject.NewInstance();
            sfs.Send(new ExtensionRequest("PLAYER_BO_LUOT", pars, sfs.LastJoinedRoom));
        }

        void PlayerDanhBai(SFSObject pars)
        {
            // Handles a throw. _curNoPlayer first holds the thrower, for the slot lookup and the
            // local check, and is then replaced by the next turn holder from the same message.
            Commons.SoundPlay(Audios.AUDIO_HA_BAI, mainAudioSource);
            //
            _curNoPlayer = pars.GetInt("noPlayer");
            List<int> cardThrow = pars.GetIntArray("cardThrow").ToList();
            _cardThrowList.Add(cardThrow);
            //
            int index = GetPlayerIndex(_curNoPlayer);
            // A local throw takes the cards out of the hand and clears their hand flags; remote
            // cards instead appear at the thrower's slot and move to the table from there.
            if (_noPlayer == _curNoPlayer)
            {
                for (int i = 0; i < cardThrow.Count; i++)
                {
                    _players[0].CardInHand.Remove(cardThrow[i]);
                    Card c = _cards[cardThrow[i] - 9].GetComponent<Card>();
                    c.cardState = CardState.NO_NEED;
                    c.inUser = false;
                    c.wasSelected = false;
                }
                _btnDanhBai.SetActive(false);
                _btnBoChon.SetActive(false);
                _btnBoLuot.SetActive(false);
                MoveUserCardToPos(0);
                Commons.Vibrate();
            }
            else
            {
                for (int i = 0; i < cardThrow.Count; i++)
                {
                    _cards[cardThrow[i] - 9].transform.position = _players[index].transform.position;
                    _cards[cardThrow[i] - 9].SetActive(true);
                }
            }

            string userMessageAffect = string.Empty;
            if (pars.ContainsKey("userMessageAffect"))
            {
                userMessageAffect = pars.GetUtfString("userMessageAffect");
            }
            // Optional effect text from the server is dropped over the thrown cards.
            MoveThrowCardToPos(cardThrow, userMessageAffect);
            //
            _players[index].progressTimer.fillAmount = 0;
            // The thrower's bar is emptied before the turn moves on and the timer restarts from
            // the server value.
            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            //
            if (_noPlayer == _curNoPlayer && _players[0].CardInHand.Count > 0)
            {
                // If the turn passes to the local user and cards remain, the buttons return and a
                // combo that may beat the last throw is preselected.
                _btnDanhBai.SetActive(true);
                _btnBoLuot.SetActive(true);
                GuideCardToThrow();
            }
        }

        void PlayerBoLuot(SFSObject pars)
        {
            // As in PlayerDanhBai, _curNoPlayer first names the passing seat and is replaced later
            // by curNoPlayer.
            _curNoPlayer = pars.GetInt("noPlayer");
            //
            if (pars.ContainsKey("userAffect"))
            {
                // A pass may carry cash changes for several seats, each shown with its own amount
                // and no message.
                ISFSArray uAffect = pars.GetSFSArray("userAffect");
                for (int i = 0; i < uAffect.Count; i++)
                {
                    ISFSObject info = uAffect.GetSFSObject(i);
                    //
                    int noPlayer = info.GetInt("noPlayer");
                    int index = GetPlayerIndex(noPlayer);
                    _players[index].UserCash = info.GetDouble("userCash");
                    double cashAffect = info.GetDouble("userCashAffect");
                    ShowCashAffect(index, string.Empty, cashAffect);
                }
            }

            int indexBL = GetPlayerIndex(_curNoPlayer);
            _players[indexBL].BoLuot = true;
            //
            if (_noPlayer == _curNoPlayer)
            {
                _btnDanhBai.SetActive(false);
                _btnBoChon.SetActive(false);
                _btnBoLuot.SetActive(false);
                // Unselects every card so the hand drops back into line.
                foreach (int c in _players[0].CardInHand)
                {
                    _cards[c - 9].GetComponent<Card>().wasSelected = false;
                }
                MoveUserCardToPos(0);
            }
            //
            _totalBoLuot++;
            // Once all but one player in the hand have passed, the round ends: with four players
            // the third pass hides every thrown card, empties _cardThrowList and clears the pass
            // flags of seats 1 to _totalPlayer.
            if (_totalBoLuot >= _totalPlayer - 1)
            {
                for (int i = 0; i < _cardThrowList.Count; i++)
                {
                    for (int j = 0; j < _cardThrowList[i].Count; j++)
                    {
                        _cards[_cardThrowList[i][j] - 9].SetActive(false);
                    }
                }
                _cardThrowList.Clear();
                for (int i = 0; i < _totalPlayer; i++)
                {
                    int index = GetPlayerIndex(i + 1);
                    _players[index].BoLuot = false;
                }
                _totalBoLuot = 0;
            }
            //
            _players[indexBL].progressTimer.fillAmount = 0;
            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            //
            if (_noPlayer == _curNoPlayer && _players[0].CardInHand.Count > 0)
            {
                // When the local user leads a fresh round the list is empty, so passing is not
                // offered and nothing is preselected.
                _btnDanhBai.SetActive(true);
                if (_cardThrowList.Count > 0)
                {
                    _btnBoLuot.SetActive(true);
                    GuideCardToThrow();
                }
                else
                {
                    _btnBoLuot.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Applies one seat's new cash and shows the change with its message.
        /// </summary>
        void PlayerChangeCash(SFSObject pars)
        {
            int noPlayer = pars.GetInt("noPlayer");
            int index = GetPlayerIndex(noPlayer);
            //
            double cashAffect = pars.GetDouble("userCashAffect");
            _players[index].UserCash = pars.GetDouble("userCash");
            //
            string message = pars.GetUtfString("userMessageAffect");
            ShowCashAffect(index, message, cashAffect);
        }

        /// <summary>
        /// Hides the ready button, waits three seconds, then drops the listeners and loads the
        /// lobby.
        /// </summary>
        IEnumerator ForceLeaveRoom()
        {
            _btnReady.SetActive(false);
            yield return new WaitForSeconds(3f);
            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        /*Lấy các list card để danh.*/
        #region FIND_CARD_LIST_TO_THROW

        void GuideCardToThrow()
        {
            // Preselects cards that may beat the last combo. It works on a sorted copy of the
            // hand; the helpers return positions in that copy, and the loop below marks the cards
            // at those positions as selected. The stored last combo is sorted in place.
            List<int> cList = new List<int>(_players[0].CardInHand);
            cList.Sort();
            List<int> pickSelected = new List<int>();
            List<int> curList = _cardThrowList[_cardThrowList.Count - 1];
            curList.Sort();
            int count = curList.Count;
            // A single card gets a suggestion only when it is rank 15 (card above 56): first three
            // consecutive pairs with no lower limit, then four of a kind. Lower singles get none.
            if (count == 1)
            {
                if (curList[0] > 56)// đang là heo
                {
                    pickSelected = ListIndexOfDoiThong(cList, 3, 0);
                    if (pickSelected.Count == 0)
                    {
                        int index = IndexOfTuQuy(cList);
                        if (index >= 0)
                        {
                            pickSelected = new List<int> { index, index + 1, index + 2, index + 3 };
                        }
                    }
                }
            }
            else
            {
                PairType pairType = GetPairType(curList);
                // Against a set of rank-15 cards, more than two cards means no suggestion, and the
                // hand is not laid out again. A pair is met with four of a kind, or failing that
                // four consecutive pairs.
                if (pairType == PairType.NGANG && curList[0] > 56)
                {//đang đánh 4 heo 3 đôi 3 hoặc 2 đôi thông + 1 heo 2 ko đánh được
                    if (count > 2)
                    {
                        return;
                    }

                    int index = IndexOfTuQuy(cList);

                    if (index >= 0)
                    {
                        pickSelected = new List<int> { index, index + 1, index + 2, index + 3 };
                    }
                    else
                    {
                        pickSelected = ListIndexOfDoiThong(cList, 4, 0);
                    }
                }
                else if (pairType == PairType.DOI_THONG)
                {
                    // Consecutive pairs are matched by pair count above the top card, six cards
                    // meaning three pairs; if three pairs are not found, four pairs above the same
                    // card are tried.
                    pickSelected = ListIndexOfDoiThong(cList, count / 2, curList[count - 1]);
                    if (pickSelected.Count == 0 && count == 6)
                    {
                        pickSelected = ListIndexOfDoiThong(cList, 4, curList[count - 1]);
                    }
                }
                else if (pairType == PairType.DOC)//đang đánh đoc
                {
                    // A straight is matched by length, above the top card of the last one.
                    pickSelected = ListIndexOfDoc(cList, count, curList[count - 1]);
                }
                else if (pairType == PairType.NGANG)
                {
                    // A set is matched by size, above the top card of the last one.
                    pickSelected = ListIndexOfNgang(cList, count, curList[count - 1]);
                }
            }

            // Every card in the hand is set selected or not by its position, the unselect button
            // is shown, and the relayout raises the selected cards.
            if (pickSelected.Count > 0)
            {
                for (int i = 0; i < cList.Count; i++)
                {
                    Card c = _cards[cList[i] - 9].GetComponent<Card>();
                    if (pickSelected.Contains(i))
                    {
                        c.wasSelected = true;
                    }
                    else
                    {
                        c.wasSelected = false;
                    }
                }
                _btnBoChon.SetActive(true);
            }
            MoveUserCardToPos(0);
        }

        /// <summary>
        /// Returns the position of the first four equal ranks in the sorted list, or -1. Equal
        /// ranks sit together after sorting, so comparing i with i + 3 is enough: ranks
        /// [3,5,5,5,5,9] give 1.
        /// </summary>
        int IndexOfTuQuy(List<int> cardList)
        {
            if (cardList.Count < 4)
            {
                return -1;
            }
            List<int> vcList = GetListValue(cardList);
            int index = -1;
            for (int i = 0; i < vcList.Count - 3; i++)
            {
                if (vcList[i] == vcList[i + 3])
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                return index;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Looks for size consecutive pairs, starting near the first card above maxValue (a card
        /// number, so 0 sets no limit). Returns the positions of the paired cards in the sorted
        /// list, or an empty list.
        /// </summary>
        List<int> ListIndexOfDoiThong(List<int> cardList, int size, int maxValue)
        {
            if (cardList.Count / 2 < size)
            {
                return new List<int>();
            }
            // GetListValue also sorts cardList in place, so its positions line up with vcList.
            List<int> vcList = GetListValue(cardList);
            int startIndex = -1;
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] > maxValue)
                {
                    startIndex = i;
                    break;
                }
            }
            if (startIndex < 0)
            {
                return new List<int>();
            }

            // Steps back from startIndex past cards of the same rank; ranks [3,3,4,4,5,5] with
            // startIndex 3 stop at position 1.
            int beginIndex = startIndex;
            if (beginIndex < 0)
            {
                beginIndex = 0;
            }
            else
            {
                while (beginIndex > 0)
                {
                    if (vcList[beginIndex] == vcList[startIndex])
                    {
                        beginIndex--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            if (beginIndex + size * 2 > vcList.Count)
            {
                return new List<int>();
            }
            List<int> index = new List<int>();
            // Each pair adds two positions and any extra card of that rank is skipped. A rank gap
            // larger than one, or a position that does not form a pair, restarts the run. Ranks
            // [3,3,4,4,5,5] with size 3 give positions 0 to 5.
            for (int i = beginIndex; i < vcList.Count - 1; i++)
            {
                if (index.Count == size * 2)
                {
                    break;
                }

                if (vcList[i] == vcList[i + 1])
                {
                    if (index.Count > 0)
                    {
                        if (vcList[index[index.Count - 1]] + 1 < vcList[i])
                        {
                            index.Clear();
                        }
                    }
                    index.Add(i);
                    index.Add(i + 1);
                    i++;
                    while (i < vcList.Count - 1 && vcList[index[index.Count - 1]] == vcList[i + 1])
                    {
                        i++;
                    }
                    if (index.Count == size * 2)
                    {
                        break;
                    }
                }
                else
                {
                    index.Clear();
                    if (i + size * 2 > vcList.Count)
                    {
                        break;
                    }
                }
            }
            if (index.Count < size * 2)
            {
                return new List<int>();
            }
            // If the run's last card is lower than the card at startIndex, that position is
            // replaced by startIndex, so the highest picked card is above maxValue.
            if (cardList[index[index.Count - 1]] < cardList[startIndex]) // ko để dính nhau
            {
                index[index.Count - 1] = startIndex;
            }

            return index;
        }

        /// <summary>
        /// Looks for size ranks in a row, starting from the first card above maxValue that is below
        /// 57 (not rank 15). Returns positions in the sorted list, or an empty list.
        /// </summary>
        List<int> ListIndexOfDoc(List<int> cardList, int size, int maxValue)
        {
            if (cardList.Count < size)
            {
                return new List<int>();
            }
            List<int> vcList = GetListValue(cardList);
            int startIndex = -1;
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] > maxValue && cardList[i] < 57)
                {
                    startIndex = i;
                    break;
                }
            }
            if (startIndex < 0)
            {
                return new List<int>();
            }

            int beginIndex = startIndex;
            if (beginIndex < 0)
            {
                beginIndex = 0;
            }
            else
            {
                // Steps back while ranks stay within size - 1 of the start rank, then forward once
                // if it went too far: with size 3 and start rank 7 the walk ends on a rank of 5 or
                // more.
                while (beginIndex > 0)
                {
                    if (vcList[beginIndex] >= vcList[startIndex] - size + 1)
                    {
                        beginIndex--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            #region CHECK GIÁ TRỊ
            if (vcList[beginIndex] <= vcList[startIndex] - size)
            {
                beginIndex++;
            }
            #endregion
            if (beginIndex + size > vcList.Count)
            {
                return new List<int>();
            }
            List<int> index = new List<int> { beginIndex };
            // Duplicate ranks are skipped without breaking the run, and a gap restarts it at the
            // next position: ranks [4,5,5,6,7] with size 3 give positions 0, 1 and 3.
            for (int i = beginIndex; i < vcList.Count - 1; i++)
            {
                if (index.Count == size)
                {
                    break;
                }

                if (vcList[i] + 1 == vcList[i + 1])
                {
                    index.Add(i + 1);
                }
                else
                {
                    if (vcList[i] != vcList[i + 1])
                    {
                        index = new List<int> { i + 1 };
                        if (i + size > vcList.Count)
                        {
                            break;
                        }
                    }
                }

            }
            // A run that ends on rank 15 is refused.
            if (index.Count < size || vcList[index[index.Count - 1]] == 15)
            {
                return new List<int>();
            }
            if (cardList[index[index.Count - 1]] < cardList[startIndex]) // ko để dính nhau
            {
                index[index.Count - 1] = startIndex;
            }
            return index;
        }

        /// <summary>
        /// Looks for size cards of one rank, starting just before the first card above maxValue,
        /// and returns their adjacent positions in the sorted list.
        /// </summary>
        List<int> ListIndexOfNgang(List<int> cardList, int size, int maxValue)
        {
            if (cardList.Count < size)
            {
                return new List<int>();
            }
            List<int> vcList = GetListValue(cardList);
            int startIndex = -1;
            for (int i = 0; i < cardList.Count; i++)
            {
                if (cardList[i] > maxValue)
                {
                    startIndex = i;
                    break;
                }
            }
            if (startIndex < 0)
            {
                return new List<int>();
            }

            int beginIndex = startIndex - 1;
            if (beginIndex < 0)
            {
                beginIndex = 0;
            }
            else
            {
                while (beginIndex > 0)
                {
                    if (vcList[beginIndex] == vcList[startIndex])
                    {
                        beginIndex--;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            if (beginIndex + size > vcList.Count)
            {
                return new List<int>();
            }

            int index = -1;
            // Equal ranks are adjacent, so comparing i with i + size - 1 finds a full set: size 2
            // over ranks [3,6,6,9] gives positions 1 and 2.
            for (int i = beginIndex; i < vcList.Count - size + 1; i++)
            {
                if (vcList[i] == vcList[i + size - 1])
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
            {
                return new List<int>();
            }
            List<int> pickSelected = new List<int>();
            for (int i = 0; i < size; i++)
            {
                pickSelected.Add(i + index);
            }

            if (cardList[pickSelected[pickSelected.Count - 1]] < cardList[startIndex]) // ko để dính nhau
            {
                pickSelected[pickSelected.Count - 1] = startIndex;
            }
            return pickSelected;
        }

        #endregion
        #endregion

        public void PlayerLeaveRoom()
        {
            // A user in the running hand cannot leave at once; the dialog instead toggles a
            // request to leave when the hand ends.
            if (this._players[0].NoPlayer <= _totalPlayer && _gameState == GameState.DANG_CHOI)
            {
                string str = "Bạn đăng ký rời bàn khi hết ván?";
                if (this._regLeave)
                {
                    str = "Bạn hủy đăng ký rời bàn?";
                }
                modalPanel.Show(str, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
            }
            else
            {
                // Otherwise the listeners are dropped, the room is left and the lobby loads
                // straight away.
                reset();
                sfs.Send(new LeaveRoomRequest());
                AutoFade.LoadLevel("Syrevia Lobby");
            }
        }

        #region GAME EVENT
        void GameWaitPlayer()
        {
            // A registered leave is carried out here; PlayerLeaveRoom leaves directly unless the
            // state is still DANG_CHOI.
            if (_regLeave == true)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_THEM_NGUOI;
            // Empties every slot except the local one.
            for (int i = 1; i < _players.Length; i++)
            {
                if (_players[i].IsActive())
                {
                    _players[i].Leave();
                }
            }
            _btnReady.SetActive(false);
            //
            ClearBoard();
            // Restarting the text coroutine keeps only one animation running.
            if (waitPlayerProcess != null) StopCoroutine(waitPlayerProcess);
            waitPlayerProcess = StartCoroutine(WaitPlayer());
        }

        void GameWaiting(SFSObject pars)
        {
            if (_regLeave == true)
            {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_CHOI;
            _noPlayer = pars.GetInt("noPlayer");
            ISFSArray noPList = pars.GetSFSArray("noPlayerList");
            // Before a hand starts nobody counts as a player: everyone is a waiter, and seat
            // numbers rotate over the waiter count. Three users with _noPlayer 2 put seats 2, 3
            // and 1 into slots 0, 1 and 2; slots from the list's length upward are emptied.
            _totalPlayer = 0;
            _totalWaiter = noPList.Count;
            for (int i = 0; i < noPList.Count; i++)
            {
                ISFSObject info = noPList.GetSFSObject(i);
                int noPlayer = info.GetInt("noPlayer");
                int index = SetPlayerIndex(noPlayer, _totalWaiter);
                _players[index].SetActive(true);
                _players[index].SetPlayerInfo(info.GetUtfString("userID"), info.GetUtfString("userName"), info.GetUtfString("displayName"), info.GetDouble("userCash"), info.GetUtfString("userAvatar"), info.GetInt("sex"), info.GetInt("vipID"), info.GetDouble("star"), false);
                _players[index].SetPlayerExtraInfo(noPlayer, false, false);
            }
            for (int i = noPList.Count; i < _players.Length; i++)
            {
                _players[i].Leave();
            }
            //
            Debug.Log("here");
            _btnReady.SetActive(true);
            _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
        }

        void GameStart(SFSObject pars)
        {
            // Slots are rebuilt for the players in the hand, all marked ready, with opponents
            // showing a card back; slots beyond the list are emptied.
            _gameState = GameState.DANG_CHOI;
            _noPlayer = pars.GetInt("noPlayer");
            _totalPlayer = pars.GetInt("totalPlayer");
            _totalWaiter = 0;
            _totalBoLuot = 0;
            ISFSArray pList = pars.GetSFSArray("noPlayerList");
            for (int i = 0; i < pList.Count; i++)
            {
                ISFSObject info = pList.GetSFSObject(i);
                int noPlayer = info.GetInt("noPlayer");
                int index = SetPlayerIndex(noPlayer, _totalPlayer);
                _players[index].SetActive(true);
                _players[index].SetPlayerInfo(info.GetUtfString("userID"), info.GetUtfString("userName"), info.GetUtfString("displayName"), info.GetDouble("userCash"), info.GetUtfString("userAvatar"), info.GetInt("sex"), info.GetInt("vipID"), info.GetDouble("star"), true);
                _players[index].SetPlayerExtraInfo(noPlayer, false, false);
                if (_noPlayer != noPlayer)
                {
                    _players[index].cardBack.SetActive(true);
                }

            }
            for (int i = pList.Count; i < _players.Length; i++)
            {
                _players[i].Leave();
            }
            //
            _players[0].CardInHand = pars.GetIntArray("cardInHand").ToList();

            //
            foreach (int i in _players[0].CardInHand)
            {
                _cards[i - 9].SetActive(true);
                _cards[i - 9].transform.position = new Vector3(0f, 0f);
                Card c = _cards[i - 9].GetComponent<Card>();
                c.cardState = CardState.IN_USER;
                c.inUser = true;
                c.wasSelected = false;
            }
            // The local hand is shown from the centre, then sorted and laid out, so slot order
            // equals card order during play.
            _players[0].CardInHand.Sort();
            //
            Commons.SoundPlay(Audios.AUDIO_CHIA_BAI, mainAudioSource);
            MoveUserCardToPos(0);
            //

            _curNoPlayer = pars.GetInt("curNoPlayer");
            _timeRemain = pars.GetFloat("timeRemain");
            _gameState = GameState.DANG_CHOI;
            //
            _btnReady.SetActive(false);
            // The first mover gets only the throw button: the board is empty, so passing is not
            // offered.
            if (_noPlayer == _curNoPlayer)
            {
                _btnDanhBai.SetActive(true);
                Commons.Vibrate();
            }
        }

        void GameFinished(SFSObject pars)
        {
            // Reveals each listed seat's remaining cards and result. Opponents' cards appear at
            // their slot and are laid out there by MoveUserCardToPos; local cards only lose their
            // hand flag.
            _gameState = GameState.KET_THUC;
            //
            ISFSArray uAffect = pars.GetSFSArray("userAffect");
            for (int i = 0; i < uAffect.Count; i++)
            {
                ISFSObject info = uAffect.GetSFSObject(i);
                //
                int noPlayer = info.GetInt("noPlayer");
                int index = GetPlayerIndex(noPlayer);
                // cardInHand is optional; without it the slot's current hand is revealed.
                if (info.ContainsKey("cardInHand"))
                {
                    _players[index].CardInHand = info.GetIntArray("cardInHand").ToList();
                }
                _players[index].UserCash = info.GetDouble("userCash");
                string userMessageAffect = info.GetUtfString("userMessageAffect");
                double cashAffect = info.GetDouble("userCashAffect");
                ShowCashAffect(index, userMessageAffect, cashAffect);
                //
                for (int j = 0; j < _players[index].CardInHand.Count; j++)
                {
                    int temp = _players[index].CardInHand[j];
                    if (noPlayer != _noPlayer)
                    {
                        _cards[temp - 9].SetActive(true);
                        _cards[temp - 9].transform.position = _players[index].transform.position;
                    }
                    else
                    {
                        Card c = _cards[temp - 9].GetComponent<Card>();
                        c.inUser = false;
                    }
                }
                //
                MoveUserCardToPos(index);
                //
            }
            _btnDanhBai.SetActive(false);
            _btnBoLuot.SetActive(false);
            _btnBoChon.SetActive(false);
            // Leaving _isBoardClear false lets the next ClearBoard, for example from PlayerReady,
            // hide the revealed cards.
            _cardThrowList.Clear();
            _isBoardClear = false;
        }

        void OnlineGiftStart(SFSObject pars)
        {
            ISFSObject info = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(info);
        }
        #endregion

        /* utility function *******************/
        #region UTILITY
        public void ClearBoard()
        {
            // Idempotent: after one full clear, repeated calls do nothing until some code sets
            // _isBoardClear to false again.
            if (_isBoardClear)
            {
                return;
            }
            _isBoardClear = true;
            for (int i = 0; i < 52; i++)
            {
                _cards[i].transform.position = new Vector3(0f, 0f);
                Card c = _cards[i].GetComponent<Card>();
                c.Border.gameObject.SetActive(false);
                _cards[i].SetActive(false);
            }
        }

        public void MoveUserCardToPos(int playerIndex)
        {
            Vector3 scale = new Vector3(0.35f, 0.35f);
            switch (playerIndex)
            {
                // The local hand fans from x = -5 over a width of 10, with spacing capped at 1.4:
                // 13 cards give 10/12 ≈ 0.83 and end at x = 5, while 5 cards give 2.5, capped to
                // 1.4. One card divides by zero, which for floats gives infinity and is capped
                // too; selected cards sit 0.5 higher.
                case 0:
                    scale = new Vector3(0.6f, 0.6f);
                    int count = _players[0].CardInHand.Count;
                    float range = 10;
                    float interval = range / (count - 1);
                    if (interval > 1.4f)
                    {
                        interval = 1.4f;
                    }
                    Vector3 point = new Vector3(-5f, -2.8f);
                    for (int i = 0; i < count; i++)
                    {
                        int temp = _players[0].CardInHand[i];
                        _cards[temp - 9].transform.localScale = scale;
                        _cards[temp - 9].GetComponent<Card>().orderInLayer = i;
                        Card c = _cards[temp - 9].GetComponent<Card>();
                        if (c.wasSelected == false)
                        {
                            c.MoveCard(point, scale, false);
                        }
                        else
                        {
                            c.MoveCard(new Vector3(point.x, point.y + 0.5f), scale, false);
                        }
                        point.x += interval;
                    }
                    break;
                // Slots 1 and 3 stack cards vertically 0.6 apart, centred on the slot: three cards
                // sit at +0.6, 0 and -0.6 from its centre.
                case 1:
                case 3:
                    #region usercard
                    point = Commons.CenterPosOfRectTransform(_players[playerIndex].GetComponent<RectTransform>());
                    range = 0.6f;
                    float intervalY = range;
                    point.y += (_players[playerIndex].CardInHand.Count - 1) * intervalY / 2;
                    for (int i = 0; i < _players[playerIndex].CardInHand.Count; i++)
                    {
                        int temp = _players[playerIndex].CardInHand[i];
                        _cards[temp - 9].transform.localScale = scale;
                        _cards[temp - 9].GetComponent<Card>().orderInLayer = i;
                        Card c = _cards[temp - 9].GetComponent<Card>();
                        c.MoveCard(point, scale, false);
                        point.y -= intervalY;
                    }
                    #endregion
                    break;
                // Slot 2 lays cards in a row 0.4 apart, also centred on the slot.
                case 2:
                    #region usercard
                    point = Commons.CenterPosOfRectTransform(_players[playerIndex].GetComponent<RectTransform>());
                    range = 0.4f;
                    float intervalX = range;
                    point.x -= (_players[playerIndex].CardInHand.Count - 1) * intervalX / 2;
                    for (int i = 0; i < _players[playerIndex].CardInHand.Count; i++)
                    {
                        int temp = _players[playerIndex].CardInHand[i];
                        _cards[temp - 9].transform.localScale = scale;
                        _cards[temp - 9].GetComponent<Card>().orderInLayer = i;
                        Card c = _cards[temp - 9].GetComponent<Card>();
                        c.MoveCard(point, scale, false);
                        point.x += intervalX;
                    }
                    #endregion

                    break;
            }
        }

        public void MoveThrowCardToPos(List<int> cardThrow, string message)
        {
            // Each combo lands at a random point near the centre, cards 0.6 apart. Its sorting
            // order starts at (combo count - 1) * 20, so later combos draw above earlier ones,
            // provided the combo is already in _cardThrowList.
            float range = 0.6f;
            Vector3 scale = new Vector3(0.35f, 0.35f);
            Vector3 point = new Vector3(UnityEngine.Random.Range(-2f, 0f), UnityEngine.Random.Range(-0.5f, 1f));
            int order = (_cardThrowList.Count - 1) * 20;
            if (GetPairType(cardThrow) == PairType.DOC && cardThrow[cardThrow.Count - 1] > 56)
            {
                while (cardThrow[cardThrow.Count - 1] > 52)
                {
                    int lastCard = cardThrow[cardThrow.Count - 1];
                    cardThrow.RemoveAt(cardThrow.Count - 1);
                    cardThrow.Insert(0, lastCard);
                }
            }
            for (int i = 0; i < cardThrow.Count; i++)
            {
                int temp = cardThrow[i];
                _cards[temp - 9].transform.localScale = scale;
                _cards[temp - 9].GetComponent<Card>().orderInLayer = order + i;
                Card c = _cards[temp - 9].GetComponent<Card>();
                c.MoveCard(point, scale, false);
                point.x += range;
            }
            // Effect text is placed one spacing right of the middle card: three cards starting at
            // x = -1 end the loop at 0.8, and 0.8 - 0.6 gives 0.2, while the middle card is at
            // -0.4.
            if (message.Length> 0)
            {
                point.x -= (cardThrow.Count - 1) * range / 2;
                StartCoroutine(TextFallDown(message, point));
            }
        }

        int SetPlayerIndex(int curNoPlayer, int totalPlayer)
        {
            // Rotates a seat number so that the local seat becomes 0, wrapping negatives by the
            // given total: seat 1 with _noPlayer 3 and total 4 gives 2. The result stays in range
            // only when seat numbers run from 1 to total.
            int index = curNoPlayer - _noPlayer;
            if (index < 0)
            {
                index += totalPlayer;
            }
            return index;
        }

        public int GetPlayerIndex(int curNoPlayer)
        {
            // Linear search that returns the first slot holding that seat number, or -1.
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
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].UserName == userName)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool CanThrow(List<int> cardThrow)
        {
            // Judges a proposed throw against the last combo by card number, so within a rank the
            // higher number wins: single 10 beats single 9 though both are rank 3. GetPairType
            // sorts both lists in place, so their last element is the highest card when compared.
            if (cardThrow.Count == 0)
            {
                return false;
            }
            // When leading, any single card or any recognised combo is allowed.
            if (_cardThrowList.Count == 0)
            {
                if (cardThrow.Count == 1)
                {
                    return true;
                }

                if (GetPairType(cardThrow) != PairType.RAC)//ko bắt đầu
                {
                    return true;
                }

                return false;
            }
            else
            {
                List<int> last = _cardThrowList[_cardThrowList.Count - 1];
                // After a single, a higher single wins. A rank-15 single (above 56) also falls to
                // any consecutive pairs or to four of a kind; any other single falls only to a
                // higher single.
                if (last.Count == 1)
                {//1 căn bình thường
                    int lastCardThrow = last[0];
                    if (cardThrow.Count == 1 && cardThrow[0] > lastCardThrow)
                    {
                        return true;
                    }
                    if (lastCardThrow > 56)//heo
                    {
                        PairType pairType = GetPairType(cardThrow);
                        if (pairType == PairType.DOI_THONG)
                        {
                            return true;
                        }
                        else if (pairType == PairType.NGANG)
                        {
                            if (cardThrow.Count == 4)
                            {//tứ quý
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (cardThrow.Count > 1)
                        {//đang là 1 mà đánh nhiều
                            return false;
                        }
                        else
                        {

                            int thisCardThrow = cardThrow[0];
                            if (lastCardThrow >= thisCardThrow)
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
                else
                {//đánh đôi, đôi thông, đoc
                    PairType lastPT = GetPairType(last);

                    // After a set of rank-15 cards, three or more cannot be beaten; a pair falls
                    // to four consecutive pairs, to four of a kind, or to a set whose top card is
                    // higher.
                    if (lastPT == PairType.NGANG && last[0] > 56)
                    { // 4 heo 3 đôi thông; 3 heo đôi thông; 2heo đôi thông
                        if (last.Count >= 3)
                        {
                            return false;
                        }
                        PairType pt = GetPairType(cardThrow);
                        if (pt == PairType.DOI_THONG && cardThrow.Count == 8)
                        {//4 đôi thông
                            return true;
                        }
                        if (pt == PairType.NGANG && cardThrow.Count == 4)
                        {//1 tứ quý
                            return true;
                        }
                        else
                        {
                            if (pt == PairType.NGANG && last[last.Count - 1] < cardThrow[cardThrow.Count - 1])
                            {//2 heo to nhất hơn
                                return true;
                            }
                            return false;
                        }
                    }

                    PairType thisPT = GetPairType(cardThrow);
                    // Cross-type beats: four of a kind over three consecutive pairs, and four
                    // consecutive pairs over four of a kind.
                    if (lastPT == PairType.DOI_THONG && last.Count == 6 && thisPT == PairType.NGANG && cardThrow.Count == 4)
                    {//đang 3 đôi thông đánh tứ quý
                        return true;
                    }
                    if (lastPT == PairType.NGANG && last.Count == 4 && thisPT == (PairType.DOI_THONG) && cardThrow.Count == 8)
                    {//đang tứ quý đánh 4 đôi thông
                        return true;
                    }

                    // Otherwise the types must match. Longer consecutive pairs win outright,
                    // shorter ones lose, and equal lengths compare top cards; straights and sets
                    // need equal length and a higher top card.
                    if (thisPT != lastPT)//ko bắt đầu
                    {
                        return false;
                    }
                    else if (lastPT == PairType.DOI_THONG)
                    {
                        if (cardThrow.Count < last.Count)
                        {
                            return false;
                        }
                        else if (cardThrow.Count > last.Count)
                        {
                            return true;
                        }
                        if (last[last.Count - 1] >= cardThrow[cardThrow.Count - 1])
                        {
                            return false;
                        }
                        else
                        {// ko để dính lon
                            return true;
                        }
                    }
                    else
                    {
                        if (cardThrow.Count != last.Count)
                        {
                            return false;
                        }
                        if (last[last.Count - 1] >= cardThrow[cardThrow.Count - 1])
                        {
                            return false;
                        }
                        else
                        {// ko để dính lon
                            return true;
                        }
                    }
                }
            }
        }

        PairType GetPairType(List<int> cardList)
        { // sảnh A 2 cùng loại; đôi thông A2 34; a23456; a2 34 56; 2 34 56; 2 345678; ngang A2A A2AA
            // Classifies by rank. One card is RAC. Starting with two equal ranks gives DOI_THONG
            // for three or more consecutive pairs not reaching rank 15, NGANG for a pair, triple
            // or quad, and RAC otherwise. Three or more distinct consecutive ranks below 15 give
            // DOC: [5,5,6,6,7,7] is DOI_THONG, [3,4,5] is DOC, and [3,4] and [13,14,15] are RAC.
            if (cardList.Count == 1)
            {
                return PairType.RAC;
            }
            List<int> vcList = GetListValue(cardList);

            //đây là kiểu ngang
            if (vcList[0] == vcList[1])
            {
                if (vcList.Count >= 6 && vcList.Count % 2 == 0 && vcList[vcList.Count - 1] != 15)
                {
                    for (int i = 0; i < vcList.Count / 2; i++)
                    {
                        if (vcList[i * 2] != vcList[i * 2 + 1])
                        {
                            return PairType.RAC;
                        }
                        else if ((i + 1) * 2 < vcList.Count && vcList[i * 2] + 1 != vcList[(i + 1) * 2])
                        {
                            return PairType.RAC;
                        }
                    }
                    return PairType.DOI_THONG;
                }
                if (vcList.Count > 4)
                {
                    return PairType.RAC;
                }
                if (vcList.Count == 3 && vcList[0] != vcList[2])//3 căn ko đồng
                {
                    return PairType.RAC;
                }
                if (vcList.Count == 4)//4 căn ko đồng-- kết hợp bên trên rồi. 
                {
                    if (vcList[0] != vcList[2] || vcList[0] != vcList[3])
                    {
                        return PairType.RAC;
                    }
                }
                return PairType.NGANG;
            }
            else
            {
                if (vcList[vcList.Count - 1] == 15 || vcList.Count == 2)
                {
                    return PairType.RAC;
                }

                for (int i = 0; i < vcList.Count - 1; i++)
                {
                    if (vcList[i] + 1 != vcList[i + 1])
                    {
                        return PairType.RAC;
                    }
                }
                return PairType.DOC;
            }
        }

        private List<int> GetListValue(List<int> cardList)
        {
            // Sorts the caller's list in place before mapping, so every caller sees its list
            // reordered. Rank is ceil(n / 4): 9 gives 3, 13 gives 4, 56 gives 14 and 60 gives 15.
            cardList.Sort();
            List<int> valueCardList = new List<int>();
            for (int i = 0; i < cardList.Count; i++)
            {
                int value = (int)Math.Ceiling(cardList[i] / 4f);
                valueCardList.Add(value);
            }
            return valueCardList;
        }

        void ShowCashAffect(int playerIndex, string messageAffect, double cashAffect)
        {
            // A positive amount shows the message as WIN at game end or EARN_CASH otherwise, and
            // plays the win sound for the local user. Zero or less shows LOSE locally or NOTHING
            // for others, and plays the lose sound locally. An empty message shows no label, but
            // the amount is always shown.
            if (cashAffect > 0)
            {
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
            // Zero or negative experience shows nothing, even if the message also reports a level
            // up.
            if (exp <= 0)
            {
                yield break;
            }
            // After one second a "+N exp" label is placed 10 units above the local slot's centre
            // and sent to a point 40 units higher over two seconds.
            yield return new WaitForSeconds(1f);
            GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
            g.GetComponent<Text>().text = string.Format("+{0:N0} exp", exp);
            g.transform.position = Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            g.transform.SetParent(messageManager.transform);
            //
            g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40);
            g.transform.localScale = new Vector3(1f, 1f, 1f);
            StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2f, true, true, 1f));

            bool isLevelUp = pars.GetBool("isLevelUp");
            // On level up, LEVEL UP follows a second later, and 1.5 seconds after that the cash
            // change and new cash are applied.
            if (!isLevelUp)
            {
                yield break;
            }
            yield return new WaitForSeconds(1);
            StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1f, true, true, 1f));
            yield return new WaitForSeconds(1.5f);

            ShowCashAffect(0, string.Empty, pars.GetDouble("userCashAffect"));
            _players[0].UserCash = pars.GetDouble("userCash");

        }

        IEnumerator WaitPlayer()
        {
            // Animates the waiting text while the state stays CHO_THEM_NGUOI, adding a dot every
            // 0.2 seconds and starting again after three. count2 starts at -1, so the first five
            // frames each update until count2 catches up with count1.
            int dot = 0;
            float count1 = 0;
            float count2 = -1;
            string str = "Chờ thêm người để chơi";
            while (_gameState == GameState.CHO_THEM_NGUOI)
            {
                count1 += Time.deltaTime;
                if (count2 + 0.2f < count1)
                {
                    count2 = count2 + 0.2f;
                    dot = dot + 1;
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
                    this._txtWaitPlayer.text = str;
                }
                yield return null;
            }
            // The text is cleared as soon as the state changes.
            this._txtWaitPlayer.text = string.Empty;
            yield break;
        }
        public void ShowModal(string msg)
        {
            modalPanel.Show(msg, string.Empty, false, "OK");
        }

        void PublicMessage(string msg)
        {
            // Banner near the top of the screen for three seconds.
            Vector3 pos = new Vector3(0f, 4f);
            StartCoroutine(Commons.ShowMessage(msg, pos, 3f));
        }

        IEnumerator TextFallDown(string msg, Vector3 pos)
        {
            // After 0.1 seconds the effect label is created at pos under MessageManager at scale
            // 48 and handed to Commons.MoveObjectToPos with the same position.
            yield return new WaitForSeconds(0.1f);
            GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/WonCash"));
            g.GetComponent<Text>().text = msg;
            g.transform.position = pos;
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            g.transform.SetParent(messageManager.transform);
            g.transform.localScale = new Vector3(48, 48);
            StartCoroutine(Commons.MoveObjectToPos(g, pos, new Vector3(2, 2), 1f, true, true, 1f));
        }
        #endregion
        private void RegLeaveOk_OnClick()
        {
            // Confirming flips the request, so the same dialog both registers and cancels it; the
            // banner says which.
            this._regLeave = !this._regLeave;
            string str = "Đăng ký rời bàn thành công";
            if (!this._regLeave)
            {
                str = "Hủy đăng ký rời bàn thành công";
            }
            PublicMessage(str);
        }

        /// <summary>
        /// Handler for the dialog's second button; the leave request stays as it was.
        /// </summary>
        private void RegLeaveCancel_OnClick()
        {
        }
    }
}
