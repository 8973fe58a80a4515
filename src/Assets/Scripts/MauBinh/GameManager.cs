/*
 * Runs the client side of a Mậu Binh table in Unity. It keeps the SmartFox connection pumped,
 * turns server extension responses into seat, card and button changes, and lets the local player
 * rearrange a 13-card hand into three chi. Awake registers the listeners, builds 52 reusable card
 * objects and sends PLAYER_ENTER_ROOM. A GAME_STATE response rebuilds the table in LoadCurrentGame
 * and sets isLoadGameDone, which opens the FIFO eventList that DoQueueCommand drains one command
 * at a time. Seat 0 of _players holds the local user, and a card number n is drawn by _cards[n -
 * deltaValue], with rank ceil(n / 4) and suit n % 4. Animation, timer and waiting-text coroutines
 * poll _gameState, and each one stops or cleans up when a server command changes that state.
 */
using Syrevia.MauBinh;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;
using Scripts.Network;
using Sfs2X.Entities.Variables;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Syrevia.MauBinh
{
    public class GameManager : MonoBehaviour {
        /// <summary>
        /// Slots 0-2 form the 3-card first chi, 3-7 the second and 8-12 the third. HienTen3Chi,
        /// DoiChi, XepBaiConfirm and MoveUserCardToPos all read it by these fixed indexes, so it
        /// must hold exactly 13 card numbers while a hand is dealt.
        /// </summary>
        public List<int> _cardInHand = new List<int>(); // danh sách các lá bài nhận được đã sắp xếp (3 đoạn riêng biệt)
        /// <summary>
        /// Built by AutoSort as chi 3, then the weaker 5-card chi, then the stronger one, so it
        /// lines up with the segments of _cardInHand. XepBai copies it over the hand. AutoSort also
        /// uses it as scratch space while it removes the cards it has found.
        /// </summary>
        public List<int> _sortCardInHand = new List<int>(); // danh sách các lá bài nhận được khi xếp tự động (3 đoạn liên tiếp)
        public GameObject _btnReady;
        /// <summary>
        /// _btnXepLai is shown after the local player confirms, and _btnSoBai, _btnDoiChi and
        /// _btnXepBai are shown while unconfirmed. PlayerConfirm, PlayerUnConfirm and
        /// LoadCurrentGame switch the two groups together.
        /// </summary>
        public GameObject _btnXepLai;
        public GameObject _btnSoBai;
        public GameObject _btnDoiChi;
        public GameObject _btnXepBai;
        public Text _txtGameCash;
        public Text _txtTableName;
        public Text _txtTimesRemain;
        public Text _txtWaitPlayer;
        public GameObject _txtTenChiArray;
        public GameObject _txtBinhLungArray;
        public GameObject _txtBo3ChiArray;
        public GameObject _resultPanel;
        public ChatManager _chatManager;
        public GameObject _khungLaBai;
        public GameObject _deck;
        /// <summary>
        /// Offset between a card number and its index in _cards: array entry i carries number i +
        /// deltaValue. With 5 the numbers run 5..56, which GetListValue turns into ranks from
        /// ceil(5/4) = 2 up to ceil(56/4) = 14. The suit test n % 4 splits the same numbers into
        /// four groups, and the ace and straight checks depend on this range.
        /// </summary>
        public int deltaValue = 5;
        /// <summary>
        /// Created once in Awake and reused for every hand and every seat. A card is shown by
        /// activating and moving its object, never by creating a new one.
        /// </summary>
        public GameObject[] _cards;
        public Animator _animator;
        public GameObject _playerChatAnim;

        private AudioSource mainAudioSource;
        public OnlineGift onlineGift;
        /// <summary>
        /// Seat 0 is the local user, and opponents fill seats from 1 upward. The layout switches in
        /// the card-placement coroutines and the loop in OnUserExitRoom handle only seats 0 to 3.
        /// </summary>
        public Player[] _players;
        /// <summary>
        /// Set from GAME_STATE and from the game commands. TimeCountDown, WaitPlayer and the
        /// face-up card coroutines poll it every frame, so changing it is what ends them.
        /// </summary>
        public GameState _gameState;
        /// <summary>
        /// Indexed by (int)PairType in HienTen3Chi, so the entries have to stay in the numeric
        /// order of the PairType values.
        /// </summary>
        private string[] tenChi = new string[] { "Mậu thầu", "Đôi", "Thú", "Sám cô", "Sảnh", "Thùng", "Cù lũ", "Tứ quý", "Thùng phá sảnh" };
        /// <summary>
        /// Seconds left to arrange the hand. It is set from the server's timeRemain and lowered
        /// every frame by TimeCountDown.
        /// </summary>
        public float _timeRemain;
        /// <summary>
        /// Lets ClearBoard do its work only once per round. GameFinished sets it back to false so
        /// that the next ClearBoard call resets the cards.
        /// </summary>
        public bool _isBoardClear;
        /// <summary>
        /// Toggled by RegLeaveOk_OnClick. While it is set, GameWaitPlayer and GameWaiting call
        /// PlayerLeaveRoom instead of preparing the next round.
        /// </summary>
        private bool regLeave;

        private ModalPanel modalPanel;
        private SmartFox sfs;
        private string currencyCode;
        /// <summary>
        /// False until LoadCurrentGame finishes. DoQueueCommand holds every queued command until it
        /// is true, so commands that arrive before the first GAME_STATE are applied only after the
        /// table has been built.
        /// </summary>
        private bool isLoadGameDone;

        /// <summary>
        /// Holds the most recent DoCommand coroutine so that DoQueueCommand can wait on it before
        /// starting the next command.
        /// </summary>
        private Coroutine eventProcess;
        /// <summary>
        /// Handle of the running WaitPlayer coroutine. GameWaitPlayer stops it before starting a
        /// new one, so only one coroutine writes the waiting text.
        /// </summary>
        private Coroutine waitPlayerProcess;
        /// <summary>
        /// Kept so that a new countdown can stop the old one first. Two TimeCountDown runs would
        /// both subtract from _timeRemain every frame.
        /// </summary>
        private Coroutine timeCountDown;
        /// <summary>
        /// FIFO of the extension commands that ResponseReceived does not handle directly.
        /// DoQueueCommand takes from index 0.
        /// </summary>
        private List<QueueEvent> eventList;
        private static Dictionary<String, int> mp;

        /// <summary>
        /// Needs an existing ConnectionManager connection and a room already joined, because it
        /// reads sfs.LastJoinedRoom for the currency and sends its first request to that room.
        /// </summary>
        void Awake() {
            // Keeps the player running while the window is unfocused, so FixedUpdate keeps pumping
            // SmartFox events and the table does not fall behind.
            Application.runInBackground = true;
            isLoadGameDone = false;
            Waiting.Start();
            // Without a connection it goes back to Login and returns before any listener is
            // registered. sfs then stays null, and FixedUpdate does nothing.
            if(ConnectionManager.IsInitialized) {
                sfs = ConnectionManager.Connection;
            } else {
                AutoFade.LoadLevel("Login");
                return;
            }

            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            
            // The list must exist before DoQueueCommand starts, because that coroutine reads
            // eventList on its first step.
            eventList = new List<QueueEvent>();
            StartCoroutine(DoQueueCommand());

            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
            // Every seat gets the room's currency code, including seats that are empty now and
            // filled later.
            for (int i = 0; i < _players.Length; i++) {
                _players[i].CurrencyCode = currencyCode;
            }
            modalPanel = ModalPanel.Instance();
            modalPanel.Opacity = 0.2f;
            modalPanel.isCanvasOverlay = true;

            GetUserInfoInGame userInfoInGame = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
            userInfoInGame.GameName = Utility.Config.SFS_ZONE_MAU_BINH;

            mainAudioSource = this.GetComponent<AudioSource>();
            List<AudioSource> audioSourceList = new List<AudioSource>();
            audioSourceList.Add(mainAudioSource);
            SettingDialog.audioSourceList = audioSourceList;

            // Card object i gets cardNumber i + deltaValue and starts hidden at the origin under
            // _deck. With deltaValue 5, "card 1" carries 5 and "card 52" carries 56.
            _cards = new GameObject[52];
            for (int i = 0; i < 52; i++) {
                _cards[i] = (GameObject)Instantiate(Resources.Load("Prefaps/MauBinh/Card"));
                _cards[i].name = "card " + (i + 1);
                _cards[i].transform.SetParent(_deck.transform);
                _cards[i].transform.position = new Vector3(0, 0);
                _cards[i].transform.localScale = new Vector3(0.4f, 0.4f, 1);
                Card _card = _cards[i].GetComponent<Card>();
                _card.cardNumber = i + deltaValue;
                _card.orderInLayer = i;
                _cards[i].SetActive(false);
            }

            // Sends PLAYER_ENTER_ROOM to the joined room. Until a GAME_STATE response reaches
            // LoadCurrentGame, queued commands stay in eventList.
            PlayerEnterRoom();
        }

        /// <summary>
        /// ProcessEvents dispatches the SmartFox events received since the last call. Every
        /// listener in this class therefore runs on Unity's main thread, at the fixed-update rate.
        /// </summary>
        void FixedUpdate() {
            if (sfs != null) {
                sfs.ProcessEvents();
            }
        }

        /// <summary>
        /// Waiting.Stop runs for every response, including the ones dropped next, and a response
        /// whose status is false is ignored entirely. SYREVIA_MESSAGE and GAME_STATE are handled at
        /// once, bypassing the queue, so a GAME_STATE snapshot can rebuild the table even while
        /// isLoadGameDone is false. Every other command is queued in arrival order.
        /// </summary>
        private void ResponseReceived(BaseEvent evt) {
            Waiting.Stop();
            
            String cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            if(!pars.GetBool("status")) {
                return;
            }

            if (cmd == "SYREVIA_MESSAGE") {
                string title = pars.GetUtfString("title");
                string msg = pars.GetUtfString("message");
                modalPanel.Show(msg, title, false, "Đóng");
            } else if (cmd == "GAME_STATE") {
                LoadCurrentGame(pars);
            } else {
                QueueEvent queueCmd = new QueueEvent(cmd, pars);
                eventList.Add(queueCmd);
            }
        }
        /// <summary>
        /// Removes every listener before switching scenes, so this object gets no further SmartFox
        /// callbacks once Login loads.
        /// </summary>
        private void OnConnectionLost(BaseEvent evt) {
            reset();
            SceneManager.LoadScene("Login");
        }

        /// <summary>
        /// After a reconnect it requests a fresh GAME_STATE. LoadCurrentGame then resynchronises
        /// seats, cards and buttons from that snapshot.
        /// </summary>
        private void OnConnectionResume(BaseEvent evt) {
            ISFSObject obj = new SFSObject();
            sfs.Send(new ExtensionRequest("GAME_STATE", obj, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Shows the waiting indicator while the client retries. The next extension response hides
        /// it again in ResponseReceived.
        /// </summary>
        private void OnConnectionRetry(BaseEvent evt) {
            Waiting.Start();
        }

        /// <summary>
        /// A message from a user who is not seated is shown as a floating table message. For a
        /// seated sender, isIcon means the text is an Animator trigger name: it is played on the
        /// emote child with the same index as the seat, after that child is moved to the centre of
        /// the player's avatar. Otherwise the text is shown as a chat bubble on the seat.
        /// </summary>
        private void OnPublicMessage(BaseEvent evt) {
            User sender = (User)evt.Params["sender"];
            string message = (string)evt.Params["message"];
            ISFSObject data = (SFSObject)evt.Params["data"];
            bool isIcon = data.GetBool("isIcon");
            int ind = GetPlayerIndex(sender.Name);
            if (ind < 0) {
                PublicMessage(message);
                return;
            }
            if (isIcon) {
                _playerChatAnim.transform.GetChild(ind).position =
                    Commons.CenterPosOfRectTransform(_players[ind].imgAvatar.GetComponent<RectTransform>());
                _playerChatAnim.transform.GetChild(ind).GetComponent<Animator>().SetTrigger(message);
            } else {
                StartCoroutine(Commons.ShowChat(message, _players[ind].gameObject, 2f));
            }
        }

        /// <summary>
        /// Seat 0 is skipped. Scanning from seat 1, a user who already has a seat only gets isLeave
        /// cleared; otherwise the user takes the first inactive seat, but only if GetPlayerIndex
        /// finds the name nowhere. Example: with the user on seat 3 and seat 1 empty, i = 1 is
        /// skipped because GetPlayerIndex returns 3, and i = 3 clears isLeave, so the user is never
        /// seated twice.
        /// </summary>
        private void OnUserEnterRoom(BaseEvent evt) {
            User user = (User)evt.Params["user"];
            for (int i = 1; i < _players.Length; i++) {
                if (_players[i].UserName == user.Name) {
                    _players[i].isLeave = false;
                    break;
                }
                if (!_players[i].IsActive() && GetPlayerIndex(user.Name) < 0) {
                    _players[i].SetActive(true);
                    _players[i].SetPlayerInfo(user, false);
                    _players[i].SetPlayerExtraInfo(false);
                    break;
                }
            }
        }

        /// <summary>
        /// For another user, the seat is freed at once in the CHO_CHOI state or if that user was
        /// not ready. During a round the seat is only flagged isLeave, so the cards stay until
        /// GameWaitPlayer or GameWaiting removes the player. Only the first four seats are checked.
        /// When the local user is the one removed, ForceLeaveRoom returns to the lobby.
        /// </summary>
        private void OnUserExitRoom(BaseEvent evt) {
            User user = (User)evt.Params["user"];
            if (user != sfs.MySelf) {
                for (int i = 0; i < 4; i++) {
                    if (_players[i].UserName == user.Name) {
                        if (_gameState == GameState.CHO_CHOI || !_players[i].IsReady) {
                            _players[i].Leave();
                        } else {
                            _players[i].isLeave = true;
                        }
                        break;
                    }
                }
            } else {
                StartCoroutine(ForceLeaveRoom());
            }
        }

        /// <summary>
        /// Removes all SmartFox listeners, not just the ones Awake added. It runs before each scene
        /// change away from the table.
        /// </summary>
        private void reset() {
            sfs.RemoveAllEventListeners();
        }

        /// <summary>
        /// Runs for the lifetime of the object. At most one queued command starts per pass, and
        /// only after the previous DoCommand coroutine has finished. DoCommand runs its handler
        /// before its first yield, so the handler has already executed when StartCoroutine returns.
        /// Animations that a handler starts as separate coroutines are not waited for, so the next
        /// command can overlap them.
        /// </summary>
        private IEnumerator DoQueueCommand() {
            while (true) {
                if (eventList.Count > 0 && isLoadGameDone) {
                    if (eventProcess != null) {
                        yield return eventProcess;
                    }
                    eventProcess = StartCoroutine(DoCommand(eventList[0].Command, eventList[0].Params));
                    eventList.RemoveAt(0);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Maps a queued command name to its handler, and names not listed are dropped without
        /// effect. PLAYER_EARN_EXP runs as its own coroutine, so its delays of one second and more
        /// do not hold up the queue.
        /// </summary>
        private IEnumerator DoCommand(string cmd, SFSObject pars) {
            switch (cmd) {
                case "PLAYER_READY":
                    PlayerReady(pars);
                    break;
                case "PLAYER_CONFIRM":
                    PlayerConfirm(pars);
                    break;
                case "PLAYER_UNCONFIRM":
                    PlayerUnConfirm(pars);
                    break;
                case "PLAYER_COMPARE":
                    PlayerCompare(pars);
                    break;
                case "PLAYER_BINH_LUNG":
                    PlayerBinhLung(pars);
                    break;
                case "PLAYER_MAU_BINH":
                    PlayerMauBinh(pars);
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
                case "GAME_PLAYING":
                    GamePlaying(pars);
                    break;
                case "GAME_FINISH":
                    GameFinished(pars);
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
                    UserFriends.AddFriendRequest(pars.GetUtfString("userId")
                        , pars.GetUtfString("username")
                        , pars.GetUtfString("displayName")
                        , pars.GetFloat("star")
                        , pars.GetUtfString("avatar")
                        , pars.GetInt("state"));
                    break;
                case "USER_RELATIONSHIP_UPDATE":
                    UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
                    break;
            }
            yield return null;
        }

        /// <summary>
        /// Sends an empty request to the joined room. The table is filled only when a GAME_STATE
        /// response arrives.
        /// </summary>
        private void PlayerEnterRoom() {
            ISFSObject data = new SFSObject();
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", data, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Rebuilds the whole table from a server snapshot, both on entry and after a reconnect.
        /// isLoadGameDone is cleared for the duration and set again at the end; setting it is what
        /// first lets DoQueueCommand start queued commands. The local user goes to seat 0, and each
        /// other user keeps their seat or takes the first free one through SetPlayerIndex.
        /// </summary>
        private void LoadCurrentGame(SFSObject pars) {
            isLoadGameDone = false;

            // {1:N0} prints the stake with group separators and no decimals, for example 10000 as
            // 10,000 under an English culture.
            _txtTableName.text = string.Format("Mậu binh - B{0} - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));

            // The int is cast straight to GameState, so the server's codes must match the enum's
            // numeric values.
            _gameState = (GameState)pars.GetInt("gameState");

            ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            chatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());

            QuickSMS.number = pars.GetUtfString("smsNumber");
            QuickSMS.content = pars.GetUtfString("smsContent");

            ISFSArray arrPlayerInGame = pars.GetSFSArray("playerInGame");
            for (int i = 0; i < arrPlayerInGame.Count; i++) {
                ISFSObject player = arrPlayerInGame.GetSFSObject(i);
                string userName = player.GetUtfString("userName");
                int iPlayer;
                if (sfs.MySelf.Name == userName) {
                    iPlayer = 0;
                } else {
                    iPlayer = SetPlayerIndex(userName);
                }
                _players[iPlayer].SetActive(true);
                _players[iPlayer].IsReady = player.GetBool("isReady");
                // In BAT_DAU, ready opponents get a face-down card back, since only the local
                // cardInHand is read in this state.
                if (iPlayer > 0 && _gameState == GameState.BAT_DAU && _players[iPlayer].IsReady) {
                    _players[iPlayer].cardBack.SetActive(true);
                }
                _players[iPlayer].SetPlayerInfo(player.GetUtfString("userID"),
                    player.GetUtfString("userName"),
                    player.GetUtfString("displayName"),
                    player.GetDouble("userCash"),
                    player.GetUtfString("userAvatar"),
                    player.GetInt("sex"),
                    player.GetInt("vipID"),
                    player.GetDouble("star"),
                    player.GetBool("isReady"));
                _players[iPlayer].SetPlayerExtraInfo(player.GetBool("isConfirm"));
                // In DANG_CHOI, a player whose cards are in the snapshot is shown face up. With
                // tenMauBinh the hand gets that name as its label; without it, the hand gets the
                // Binh lủng label.
                if (_gameState == GameState.DANG_CHOI && player.ContainsKey("cardInHand")) {
                    List<int> _cardArray = player.GetIntArray("cardInHand").ToList();
                    if (player.ContainsKey("tenMauBinh")) {
                        string tenMauBinh = player.GetUtfString("tenMauBinh");
                        StartCoroutine(MoveMauBinhCardToPos(iPlayer, _cardArray, tenMauBinh));
                    } else {
                        StartCoroutine(MoveBinhLungCardToPos(iPlayer, _cardArray));
                    }
                }
            }

            if (_gameState == GameState.BAT_DAU) {
                _timeRemain = pars.GetFloat("timeRemain");
                // The old countdown is stopped first. Otherwise both coroutines would subtract
                // from the shared _timeRemain every frame, and the clock would run twice as fast.
                if (timeCountDown != null) StopCoroutine(timeCountDown);
                timeCountDown = StartCoroutine(TimeCountDown());
                // Only when the local player is ready are the hand frame, cards, labels and
                // arrangement buttons restored.
                if (_players[0].IsReady) {
                    _khungLaBai.SetActive(true);
                    _cardInHand = pars.GetIntArray("cardInHand").ToList();
                    for (int i = 0; i < _cardInHand.Count; i++) {
                        int _cardNumber = _cardInHand[i];
                        // Converts the card number to an object index. For example, card number 17
                        // with deltaValue 5 is _cards[12].
                        _cards[_cardNumber - deltaValue].SetActive(true);
                        _cards[_cardNumber - deltaValue].transform.position = new Vector3(0, 0);
                        Card _card = _cards[_cardNumber - deltaValue].GetComponent<Card>();
                        _card.inUser = true;
                    }
                    MoveUserCardToPos();
                    HienTen3Chi();

                    // A confirmed player gets _btnXepLai alone; otherwise _btnSoBai, _btnDoiChi
                    // and _btnXepBai are shown instead.
                    if (_players[0].IsConfirm) {
                        _btnXepLai.SetActive(true);
                        _btnSoBai.SetActive(false);
                        _btnDoiChi.SetActive(false);
                        _btnXepBai.SetActive(false);
                    } else {
                        _btnXepLai.SetActive(false);
                        _btnSoBai.SetActive(true);
                        _btnDoiChi.SetActive(true);
                        _btnXepBai.SetActive(true);
                    }
                    // Computes the suggested arrangement into _sortCardInHand without changing the
                    // displayed hand.
                    AutoSort();
                }
            } else if (_gameState == GameState.CHO_CHOI) {
                _btnReady.SetActive(true);
                if (_players[0].IsReady) {
                    _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                } else {
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
            } else if (_gameState == GameState.CHO_THEM_NGUOI) {
                // GameWaitPlayer may leave the room at once if regLeave is set.
                GameWaitPlayer();
            }

            // onlineGiftInfo is optional in the snapshot.
            if (pars.ContainsKey("onlineGiftInfo")) {
                onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
            }

            isLoadGameDone = true;
        }

        /// <summary>
        /// An unknown user name is ignored. For the local user, the ready button label switches
        /// between the cancel text and the ready text, and the board is cleared. ClearBoard does
        /// its work only once per round because of _isBoardClear.
        /// </summary>
        private void PlayerReady(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            bool isReady = pars.GetBool("isReady");
            int _userIndex = GetPlayerIndex(userName);
            if (_userIndex < 0)
                return;
            _players[_userIndex].IsReady = isReady;
            if (_userIndex == 0) {
                _btnReady.gameObject.SetActive(true);
                if (_players[0].IsReady) {
                    _btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
                } else {
                    _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
                }
                ClearBoard();
            }
        }

        /// <summary>
        /// Marks the player as confirmed. For the local player it swaps the arrangement buttons to
        /// _btnXepLai alone, the same split that LoadCurrentGame uses.
        /// </summary>
        private void PlayerConfirm(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            int _userIndex = GetPlayerIndex(userName);
            if (_userIndex < 0)
                return;
            _players[_userIndex].IsConfirm = true;
            if (_userIndex == 0) {
                _btnXepLai.SetActive(true);
                _btnSoBai.SetActive(false);
                _btnDoiChi.SetActive(false);
                _btnXepBai.SetActive(false);
            }
        }

        /// <summary>
        /// Reverse of PlayerConfirm: it shows the arrangement buttons again for the local player.
        /// </summary>
        private void PlayerUnConfirm(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            int _userIndex = GetPlayerIndex(userName);
            _players[_userIndex].IsConfirm = false;
            if (_userIndex == 0) {
                _btnXepLai.SetActive(false);
                _btnSoBai.SetActive(true);
                _btnDoiChi.SetActive(true);
                _btnXepBai.SetActive(true);
            }
        }

        /// <summary>
        /// Lays out the player's 13 cards face up with the Binh lủng label until the state leaves
        /// DANG_CHOI. The local player also hears the lose sound.
        /// </summary>
        private void PlayerBinhLung(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            int _userIndex = GetPlayerIndex(userName);
            List<int> _cardArray = pars.GetIntArray("cardInHand").ToList();
            StartCoroutine(MoveBinhLungCardToPos(_userIndex, _cardArray));
            if (_userIndex == 0) {
                Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
            }
        }

        /// <summary>
        /// Lays out the player's 13 cards face up under the server's hand name until the state
        /// leaves DANG_CHOI. The local player also hears the winner sound.
        /// </summary>
        private void PlayerMauBinh(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            int _userIndex = GetPlayerIndex(userName);
            List<int> _cardArray = pars.GetIntArray("cardInHand").ToList();
            string tenMauBinh = pars.GetUtfString("tenMauBinh");
            StartCoroutine(MoveMauBinhCardToPos(_userIndex, _cardArray, tenMauBinh));
            if (_userIndex == 0) {
                Commons.SoundPlay(Audios.AUDIO_WINNER, mainAudioSource);
            }
        }

        /// <summary>
        /// Each entry's cardThrow and tenChi are shown at that player's seat, together with the
        /// entry's cash change. An entry without cardThrow gets an empty list and an empty name, so
        /// only the cash popup appears. The hand-reveal sound plays once for the whole message.
        /// </summary>
        private void PlayerCompare(SFSObject pars) {
            ISFSArray arrPlayerInGame = pars.GetSFSArray("playerInGame");
            Commons.SoundPlay(Audios.AUDIO_HA_BAI, mainAudioSource);
            for (int i = 0; i < arrPlayerInGame.Count; i++) {
                ISFSObject player = arrPlayerInGame.GetSFSObject(i);
                string userName = player.GetUtfString("userName");
                int _userIndex = GetPlayerIndex(userName);
                List<int> _cardArray = new List<int>();
                string tenChi = "";
                if (player.ContainsKey("cardThrow")) {
                    _cardArray = player.GetIntArray("cardThrow").ToList();
                    tenChi = player.GetUtfString("tenChi");
                }
                double _cashWin = player.GetDouble("userCashAffect");
                StartCoroutine(MoveCompareCardToPos(_userIndex, _cardArray, tenChi, _cashWin));
            }
        }

        /// <summary>
        /// Updates the seat's cash and shows the server's message text in a modal.
        /// </summary>
        private void PlayerChangeCash(SFSObject pars) {
            string userName = pars.GetUtfString("userName");
            int _userIndex = GetPlayerIndex(userName);
            _players[_userIndex].UserCash = pars.GetDouble("userCash");
            string msg = pars.GetUtfString("userMessageAffect");
            ShowModal(msg);
        }

        /// <summary>
        /// Setting isLeave on seat 0 stops GameWaiting from showing the ready button again during
        /// the 3-second pause before the lobby loads.
        /// </summary>
        IEnumerator ForceLeaveRoom() {
            _players[0].isLeave = true;
            _btnReady.SetActive(false);
            yield return new WaitForSeconds(3);
            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        /// <summary>
        /// A ready player in BAT_DAU or DANG_CHOI is not removed at once. A dialog offers to
        /// register the leave, or to cancel an existing registration, and RegLeaveOk_OnClick
        /// toggles regLeave. In every other case it drops all listeners, sends LeaveRoomRequest and
        /// loads the lobby.
        /// </summary>
        public void PlayerLeaveRoom() {
            if (_players[0].IsReady) {
                if (_gameState == GameState.DANG_CHOI || _gameState == GameState.BAT_DAU) {
                    string msg = "Bạn đăng ký rời bàn khi hết ván?";
                    if (regLeave) {
                        msg = "Bạn hủy đăng ký rời bàn?";
                    }
                    modalPanel.Show(msg, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
                    return;
                }
            }
            reset();
            sfs.Send(new LeaveRoomRequest());
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        /// <summary>
        /// A pending leave registration is carried out first. Seats flagged isLeave during the
        /// round are freed. The state is set before WaitPlayer starts, because that coroutine loops
        /// only while the state is CHO_THEM_NGUOI. Any previous WaitPlayer is stopped, so only one
        /// coroutine writes the waiting text.
        /// </summary>
        private void GameWaitPlayer() {
            if (regLeave) {
                PlayerLeaveRoom();
                return;
            }
            for (int i = 1; i < _players.Length; i++) {
                if (!_players[i].IsActive())
                    continue;
                if (_players[i].isLeave) {
                    _players[i].Leave();
                }
            }
            _gameState = GameState.CHO_THEM_NGUOI;
            _btnReady.SetActive(false);
            _players[0].ClearGameInfo();
            ClearBoard();
            if (waitPlayerProcess != null) StopCoroutine(waitPlayerProcess);
            waitPlayerProcess = StartCoroutine(WaitPlayer());
        }

        /// <summary>
        /// Unlike GameWaitPlayer, this loop includes seat 0. A local player flagged isLeave by
        /// ForceLeaveRoom is therefore removed, and no ready button is shown. Every other active
        /// seat is either freed or has its round info cleared.
        /// </summary>
        private void GameWaiting(SFSObject pars) {
            if (regLeave) {
                PlayerLeaveRoom();
                return;
            }
            _gameState = GameState.CHO_CHOI;
            for (int i = 0; i < _players.Length; i++) {
                if (!_players[i].IsActive())
                    continue;
                if (_players[i].isLeave) {
                    _players[i].Leave();
                } else {
                    _players[i].ClearGameInfo();
                }
            }
            if (!_players[0].isLeave) {
                _btnReady.SetActive(true);
                _btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
            }
        }

        /// <summary>
        /// Seats are first reconciled with the room: seats from 1 upward whose user has left the
        /// room are freed, and room users without a seat take the first inactive one. Ready
        /// opponents then show card backs and lose any earlier confirmation. The local hand is
        /// dealt from the origin into the frame, and the countdown starts from timeRemain. The chi
        /// labels reflect the dealt order before AutoSort prepares a suggestion.
        /// </summary>
        private void GameStart(SFSObject pars) {
            _gameState = GameState.BAT_DAU;
            for (int i = 1; i < _players.Length; i++) {
                if (sfs.LastJoinedRoom.GetUserByName(_players[i].UserName) == null) {
                    _players[i].Leave();
                }
            }

            for (int i = 0; i < sfs.LastJoinedRoom.UserCount; i++) {
                int index = GetPlayerIndex(sfs.LastJoinedRoom.UserList[i].Name);
                // -1 means this room user has no seat yet. The new seat is filled with the flag
                // set to true, where GameStart passes true and OnUserEnterRoom passes false.
                if (index == -1) {
                    for (int j = 1; j < _players.Length; j++) {
                        if (!_players[j].IsActive()) {
                            _players[j].SetActive(true);
                            _players[j].SetPlayerInfo(sfs.LastJoinedRoom.UserList[i], true);
                            _players[j].SetPlayerExtraInfo(false);
                            break;
                        }
                    }
                }
            }

            for (int i = 1; i < _players.Length; i++) {
                if (!_players[i].IsActive() || !_players[i].IsReady)
                    continue;
                _players[i].cardBack.SetActive(true);
                _players[i].IsConfirm = false;
            }

            // The deal expects 13 card numbers from deltaValue to deltaValue + 51, because
            // MoveUserCardToPos and the segment code index the list and _cards directly.
            _cardInHand = pars.GetIntArray("cardInHand").ToList();
            for (int i = 0; i < _cardInHand.Count; i++) {
                int _cardNumber = _cardInHand[i];
                _cards[_cardNumber - deltaValue].SetActive(true);
                _cards[_cardNumber - deltaValue].transform.position = new Vector3(0, 0);
                Card _card = _cards[_cardNumber - deltaValue].GetComponent<Card>();
                _card.inUser = true;
            }
            MoveUserCardToPos();

            Commons.SoundPlay(Audios.AUDIO_CHIA_BAI, mainAudioSource);
            _timeRemain = pars.GetFloat("timeRemain");
            _khungLaBai.SetActive(true);
            _btnReady.SetActive(false);
            _btnXepLai.SetActive(false);
            _btnSoBai.SetActive(true);
            _btnDoiChi.SetActive(true);
            _btnXepBai.SetActive(true);
            timeCountDown = StartCoroutine(TimeCountDown());

            HienTen3Chi();
            AutoSort();
            Commons.Vibrate();
        }

        /// <summary>
        /// Moves to DANG_CHOI. The local cards are hidden, the arrangement UI is removed and the
        /// opponents' card backs go away. Face-up hands are then shown by the PLAYER_MAU_BINH,
        /// PLAYER_BINH_LUNG and PLAYER_COMPARE handlers. The state change also ends TimeCountDown
        /// on its next frame.
        /// </summary>
        private void GamePlaying(SFSObject pars) {
            _gameState = GameState.DANG_CHOI;
            for (int i = 0; i < _cardInHand.Count; i++) {
                _cards[_cardInHand[i] - deltaValue].SetActive(false);
            }
            _khungLaBai.SetActive(false);
            _btnXepLai.SetActive(false);
            _btnSoBai.SetActive(false);
            _btnDoiChi.SetActive(false);
            _btnXepBai.SetActive(false);
            AnTen3Chi();
            _txtTimesRemain.text = string.Empty;
            for (int i = 1; i < _players.Length; i++) {
                if (_players[i].IsActive()) {
                    _players[i].cardBack.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Moving to KET_THUC ends the waits in MoveMauBinhCardToPos and MoveBinhLungCardToPos,
        /// which then hide their cards. Each userAffect entry updates that seat's cash and starts
        /// its cash effect. The local player hears the win sound for a gain and the lose sound for
        /// a loss, and no sound for zero. _isBoardClear is reset so that the next ClearBoard really
        /// clears.
        /// </summary>
        private void GameFinished(SFSObject pars) {
            _gameState = GameState.KET_THUC;
            ISFSArray arrPlayerAffect = pars.GetSFSArray("userAffect");
            for (int i = 0; i < arrPlayerAffect.Count; i++) {
                ISFSObject pObj = arrPlayerAffect.GetSFSObject(i);
                string userName = pObj.GetUtfString("userName");
                int playerIndex = GetPlayerIndex(userName);
                _players[playerIndex].UserCash = pObj.GetDouble("userCash");
                double addCash = pObj.GetDouble("userCashAffect");
                ShowCashAffect(playerIndex, addCash);
                if (playerIndex == 0) {
                    if (addCash > 0) {
                        Commons.SoundPlay(Audios.AUDIO_WINNER, mainAudioSource);
                    } else if (addCash < 0) {
                        Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
                    }
                }
            }
            StartCoroutine(ShowResult(arrPlayerAffect));
            _btnXepLai.SetActive(false);
            _btnSoBai.SetActive(false);
            _btnXepBai.SetActive(false);
            _btnDoiChi.SetActive(false);
            _isBoardClear = false;
        }

        private void OnlineGiftStart(SFSObject pars) {
            ISFSObject pObj = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(pObj);
        }

        /// <summary>
        /// Returns all 52 card objects to the origin, hides their borders and deactivates them.
        /// Repeated calls do nothing until GameFinished resets _isBoardClear.
        /// </summary>
        public void ClearBoard() {
            if(_isBoardClear)
                return;
            _isBoardClear = true;
            for (int i = 0; i < 52; i++) {
                _cards[i].transform.position = new Vector3(0, 0);
                Card _card = _cards[i].GetComponent<Card>();
                _card.Border.gameObject.SetActive(false);
                _cards[i].SetActive(false);
            }
        }

        /// <summary>
        /// Needs 13 entries in _cardInHand and at least 13 child slots under _khungLaBai. Card i
        /// moves to slot i, so the frame shows the three segments in order, and orderInLayer
        /// follows the slot index.
        /// </summary>
        public void MoveUserCardToPos() {
            Vector3 newScale = new Vector3(0.7f, 0.7f);
            for (int i = 0; i < 13; i++) {
                Vector3 pos = _khungLaBai.transform.GetChild(i).transform.position;
                int labai = _cardInHand[i];
                _cards[labai - deltaValue].transform.localScale = newScale;
                _cards[labai - deltaValue].GetComponent<Card>().orderInLayer = i;
                Card _card = _cards[labai - deltaValue].GetComponent<Card>();
                _card.MoveCard(pos, newScale, false);
            }
        }

        /// <summary>
        /// Shows one player's compared cards and cash change for 5 seconds. The row starts left of
        /// the seat centre by (Count - 1) / 2 steps in integer arithmetic. For 5 cards on seat 1
        /// that is 2 steps of 1, so x runs 1.7, 2.7, 3.7, 4.7, 5.7 at y 0.4. The local seat uses a
        /// wider step (1.66), larger cards and a larger cash font.
        /// </summary>
        private IEnumerator MoveCompareCardToPos(int playerIndex, List<int> cardThrow, string TenChi, double cashAffect) {
            float deltaX = 1;
            Vector3 newScale = new Vector3(0.5f, 0.5f, 0.5f);
            Vector3 pos = Vector3.zero;
            int fontSize = 40;
            if (cardThrow.Count > 0) {
                switch (playerIndex) {
                    case 0:
                        deltaX = 1.66f;
                        newScale = new Vector3(0.7f, 0.7f, 0.7f);
                        fontSize = 50;
                        pos.y = -3;
                        pos.x = 0 - (cardThrow.Count - 1) / 2 * deltaX;
                        break;
                    case 1:
                        pos.y = 0.4f;
                        pos.x = 3.7f - (cardThrow.Count - 1) / 2 * deltaX;
                        break;
                    case 2:
                        pos.y = 3;
                        pos.x = 0 - (cardThrow.Count - 1) / 2 * deltaX;
                        break;
                    case 3:
                        pos.y = 0.4f;
                        pos.x = -3.7f - (cardThrow.Count - 1) / 2 * deltaX;
                        break;
                }
                for (int i = 0; i < cardThrow.Count; i++) {
                    int labai = cardThrow[i];
                    _cards[labai - deltaValue].transform.localScale = newScale;
                    _cards[labai - deltaValue].transform.position = pos;
                    _cards[labai - deltaValue].GetComponent<Card>().orderInLayer = i;
                    _cards[labai - deltaValue].SetActive(true);
                    pos.x += deltaX;
                }
                // The name label sits on the middle card: index (5 - 1) / 2 = 2 for five cards,
                // and 1 for three.
                int index = (cardThrow.Count - 1) / 2;
                pos = _cards[cardThrow[index] - deltaValue].transform.position;
                // The text Binh lủng goes to the Binh lủng label set, and any other name goes to
                // the chi-name set. Both texts are cleared afterwards.
                if (TenChi != "Binh lủng") {
                    _txtTenChiArray.transform.GetChild(playerIndex).position = pos;
                    _txtTenChiArray.transform.GetChild(playerIndex).GetComponent<Text>().text = TenChi;
                } else {
                    _txtBinhLungArray.transform.GetChild(playerIndex).position = pos;
                    _txtBinhLungArray.transform.GetChild(playerIndex).GetComponent<Text>().text = TenChi;
                }
            } else {
                // Without cards, only the cash popup needs a position, so a fixed point per seat
                // is used.
                switch (playerIndex) {
                    case 0:
                        pos.x = 0;
                        pos.y = -2.15f;
                        break;
                    case 1:
                        pos.x = 4.5f;
                        pos.y = 0.4f;
                        break;
                    case 2:
                        pos.x = 0;
                        pos.y = 3f;
                        break;
                    case 3:
                        pos.x = -4.5f;
                        pos.y = 0.4f;
                        break;
                }
            }
            // A zero change shows no popup. A gain uses the WonCash prefab with an explicit plus
            // sign, and a loss uses LoseCash, where the negative number prints its own minus sign.
            // The popup is parented to the MessageManager object and rises 80 local units for the
            // local seat (font 50) or 60 for others (font 40).
            if (cashAffect != 0) {
                GameObject _obj;
                if (cashAffect > 0) {
                    _obj = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/WonCash"));
                    _obj.GetComponent<Text>().text = string.Format("+{0:N0}", cashAffect);
                    if (playerIndex == 0) {
                        Commons.SoundPlay(Audios.AUDIO_WINNER, mainAudioSource);
                    }
                } else {
                    _obj = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/LoseCash"));
                    _obj.GetComponent<Text>().text = string.Format("{0:N0}", cashAffect);
                    if (playerIndex == 0) {
                        Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
                    }
                }
                _obj.GetComponent<Text>().fontSize = fontSize;
                _obj.transform.position = pos;
                GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
                _obj.transform.SetParent(messageManager.transform);
                _obj.transform.localPosition = new Vector3(_obj.transform.localPosition.x, _obj.transform.localPosition.y + 10);
                Vector3 newPos = new Vector3(_obj.transform.localPosition.x, _obj.transform.localPosition.y + (fontSize == 40 ? 60 : 80));
                _obj.transform.localScale = new Vector3(1f, 1f, 1f);
                StartCoroutine(Commons.MoveObjectToLocalPos(_obj, newPos, new Vector3(1, 1), 3, true, true, 2));
            }

            // Cards and labels stay for 5 seconds whatever the state does meanwhile, then the
            // cards are hidden and both label texts cleared.
            yield return new WaitForSeconds(5f);

            if (cardThrow.Count > 0) {
                for (int i = 0; i < cardThrow.Count; i++) {
                    _cards[cardThrow[i] - deltaValue].SetActive(false);
                }
                _txtTenChiArray.transform.GetChild(playerIndex).GetComponent<Text>().text = string.Empty;
                _txtBinhLungArray.transform.GetChild(playerIndex).GetComponent<Text>().text = string.Empty;
            }
        }

        /// <summary>
        /// Lays out 13 cards in a 3-5-5 block. The top row starts one step left of the seat centre;
        /// after cards 2 and 7 the row drops by deltaY and restarts two steps left. For seat 0
        /// (step 1.15, drop 1.65), the top row is at x = -1.15, 0 and 1.15 with y 0.1. The next two
        /// rows run from -2.3 to 2.3 at y -1.55 and y -3.2. The label sits on card 5, so at least 6
        /// cards are needed.
        /// </summary>
        private IEnumerator MoveMauBinhCardToPos(int playerIndex, List<int> cardThrow, string tenMauBinh) {
            float deltaX = 1, deltaY = 1;
            Vector3 newScale = new Vector3(0.5f, 0.5f, 0.5f);
            Vector3 pos = Vector3.zero;
            switch (playerIndex) {
                case 0:
                    deltaX = 1.15f;
                    deltaY = 1.65f;
                    pos.y = 0.1f;
                    pos.x = 0 - deltaX;
                    break;
                case 1:
                    pos.y = 1.4f;
                    pos.x = 4.5f - deltaX;
                    break;
                case 2:
                    pos.y = 4f;
                    pos.x = 0 - deltaX;
                    break;
                case 3:
                    pos.y = 1.4f;
                    pos.x = -4.5f - deltaX;
                    break;
            }
            for (int i = 0; i < cardThrow.Count; i++) {
                int labai = cardThrow[i];
                _cards[labai - deltaValue].transform.localScale = newScale;
                _cards[labai - deltaValue].transform.position = pos;
                _cards[labai - deltaValue].GetComponent<Card>().orderInLayer = i;
                _cards[labai - deltaValue].SetActive(true);
                pos.x += deltaX;
                if (i == 2 || i == 7) {
                    pos.y -= deltaY;
                    switch (playerIndex) {
                        case 0:
                            pos.x = 0 - 2 * deltaX;
                            break;
                        case 1:
                            pos.x = 4.5f - 2 * deltaX;
                            break;
                        case 2:
                            pos.x = 0 - 2 * deltaX;
                            break;
                        case 3:
                            pos.x = -4.5f - 2 * deltaX;
                            break;
                    }
                }
            }
            int index = 5;
            pos = _cards[cardThrow[index] - deltaValue].transform.position;
            _txtTenChiArray.transform.GetChild(playerIndex).position = pos;
            _txtTenChiArray.transform.GetChild(playerIndex).GetComponent<Text>().text = tenMauBinh;
            // Cards stay until the state leaves DANG_CHOI. If the state is already different when
            // this line is reached, they are hidden straight away in the same call.
            while (_gameState == GameState.DANG_CHOI) {
                yield return null;
            }
            for (int i = 0; i < cardThrow.Count; i++) {
                _cards[cardThrow[i] - deltaValue].SetActive(false);
            }
            _txtTenChiArray.transform.GetChild(playerIndex).GetComponent<Text>().text = string.Empty;
        }

        /// <summary>
        /// Uses the same 3-5-5 layout, label position and DANG_CHOI wait as MoveMauBinhCardToPos.
        /// The label is the fixed Binh lủng text on the Binh lủng label set, instead of the
        /// server's name on the chi-name set.
        /// </summary>
        private IEnumerator MoveBinhLungCardToPos(int playerIndex, List<int> cardInHand) {
            float deltaX = 1, deltaY = 1;
            Vector3 newScale = new Vector3(0.5f, 0.5f, 0.5f);
            Vector3 pos = Vector3.zero;
            switch (playerIndex) {
                case 0:
                    deltaX = 1.15f;
                    deltaY = 1.65f;
                    pos.y = 0.1f;
                    pos.x = 0 - deltaX;
                    break;
                case 1:
                    pos.y = 1.4f;
                    pos.x = 4.5f - deltaX;
                    break;
                case 2:
                    pos.y = 4f;
                    pos.x = 0 - deltaX;
                    break;
                case 3:
                    pos.y = 1.4f;
                    pos.x = -4.5f - deltaX;
                    break;
            }
            for (int i = 0; i < cardInHand.Count; i++) {
                int labai = cardInHand[i];
                _cards[labai - deltaValue].transform.localScale = newScale;
                _cards[labai - deltaValue].transform.position = pos;
                _cards[labai - deltaValue].GetComponent<Card>().orderInLayer = i;
                _cards[labai - deltaValue].SetActive(true);
                pos.x += deltaX;
                if (i == 2 || i == 7) {
                    pos.y -= deltaY;
                    switch (playerIndex) {
                        case 0:
                            pos.x = 0 - 2 * deltaX;
                            break;
                        case 1:
                            pos.x = 4.5f - 2 * deltaX;
                            break;
                        case 2:
                            pos.x = 0 - 2 * deltaX;
                            break;
                        case 3:
                            pos.x = -4.5f - 2 * deltaX;
                            break;
                    }
                }
            }
            int index = 5;
            pos = _cards[cardInHand[index] - deltaValue].transform.position;
            _txtBinhLungArray.transform.GetChild(playerIndex).position = pos;
            _txtBinhLungArray.transform.GetChild(playerIndex).GetComponent<Text>().text = "Binh lủng";
            while (_gameState == GameState.DANG_CHOI) {
                yield return null;
            }
            for (int i = 0; i < cardInHand.Count; i++) {
                _cards[cardInHand[i] - deltaValue].SetActive(false);
            }
            _txtBinhLungArray.transform.GetChild(playerIndex).GetComponent<Text>().text = string.Empty;
        }

        /// <summary>
        /// Counts down every frame while the state is BAT_DAU and shows the rounded seconds; for
        /// example, 12.6 left shows 13. The value is clamped at zero, and the coroutine then stops
        /// with 0 still displayed. If the state changes first, the text is cleared instead.
        /// </summary>
        private IEnumerator TimeCountDown() {
            while (_gameState == GameState.BAT_DAU) {
                _timeRemain -= Time.deltaTime;
                if (_timeRemain < 0) {
                    _timeRemain = 0;
                }
                _txtTimesRemain.text = Mathf.Round(_timeRemain).ToString();
                if (_timeRemain == 0) {
                    yield break;
                }
                yield return null;
            }
            _txtTimesRemain.text = string.Empty;
        }

        /// <summary>
        /// Returns the seat a remote user should use: the current seat if the user already has one
        /// above 0, else the first inactive seat from 1. If no seat is free, index keeps the
        /// GetPlayerIndex result, which is -1 for an unseated name.
        /// </summary>
        private int SetPlayerIndex(string userName) {
            int index = GetPlayerIndex(userName);
            if (index > 0)
                return index;
            for (int i = 1; i < _players.Length; i++) {
                if (!_players[i].IsActive()) {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Linear search over all seats including 0. It returns the first seat whose UserName
        /// matches, or -1.
        /// </summary>
        private int GetPlayerIndex(string userName) {
            for (int i = 0; i < _players.Length; i++) {
                if (_players[i].UserName == userName) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Classifies the three segments of _cardInHand and compares them with Chi's comparison
        /// operators. If chi 1 ranks above chi 2, or chi 2 above chi 3, only the fourth label is
        /// filled, with Binh lủng. Otherwise each of the first three labels gets its segment's name
        /// from tenChi by PairType.
        /// </summary>
        public void HienTen3Chi() {
            List<int> chiArray = new List<int>() { _cardInHand[0], _cardInHand[1], _cardInHand[2] };
            Chi chi = new Chi(GetPairType(chiArray), chiArray);
            chiArray = new List<int>() { _cardInHand[3], _cardInHand[4], _cardInHand[5], _cardInHand[6], _cardInHand[7] };
            Chi chi2 = new Chi(GetPairType(chiArray), chiArray);
            chiArray = new List<int>() { _cardInHand[8], _cardInHand[9], _cardInHand[10], _cardInHand[11], _cardInHand[12] };
            Chi chi3 = new Chi(GetPairType(chiArray), chiArray);
            if (chi > chi2 || chi2 > chi3) {
                _txtBo3ChiArray.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                _txtBo3ChiArray.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
                _txtBo3ChiArray.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
                _txtBo3ChiArray.transform.GetChild(3).GetComponent<Text>().text = "Binh lủng";
            } else {
                _txtBo3ChiArray.transform.GetChild(0).GetComponent<Text>().text = string.Format("Chi 1: {0}", tenChi[(int)chi.pairType]);
                _txtBo3ChiArray.transform.GetChild(1).GetComponent<Text>().text = string.Format("Chi 2: {0}", tenChi[(int)chi2.pairType]);
                _txtBo3ChiArray.transform.GetChild(2).GetComponent<Text>().text = string.Format("Chi 3: {0}", tenChi[(int)chi3.pairType]);
                _txtBo3ChiArray.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
            }
        }

        /// <summary>
        /// Clears all four chi labels when the arranging phase ends.
        /// </summary>
        public void AnTen3Chi() {
            _txtBo3ChiArray.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
            _txtBo3ChiArray.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
            _txtBo3ChiArray.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
            _txtBo3ChiArray.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
        }

        /// <summary>
        /// Swaps chi 2 and chi 3 while chi 1 stays: the new slots 3-7 take the old slots 8-12, and
        /// the new 8-12 take the old 3-7. The frame and labels are refreshed, so the new order is
        /// checked at once.
        /// </summary>
        public void DoiChi() {
            _cardInHand = new List<int>() { _cardInHand[0], _cardInHand[1], _cardInHand[2],
                _cardInHand[8], _cardInHand[9], _cardInHand[10], _cardInHand[11], _cardInHand[12],
                _cardInHand[3], _cardInHand[4], _cardInHand[5], _cardInHand[6], _cardInHand[7] };
            MoveUserCardToPos();
            HienTen3Chi();
        }

        /// <summary>
        /// Reorders the cards inside each segment with Chi.SapXep and redraws them, keeping each
        /// card in its segment. The labels are not refreshed, since GetPairType works on a sorted
        /// copy and does not depend on the order within a segment.
        /// </summary>
        public void XepBaiConfirm() {
            List<int> chiArray = new List<int> { _cardInHand[0], _cardInHand[1], _cardInHand[2] };
            Chi chi = new Chi(GetPairType(chiArray), chiArray);
            chi.cardList = chi.SapXep();
            chiArray = new List<int> { _cardInHand[3], _cardInHand[4], _cardInHand[5], _cardInHand[6], _cardInHand[7] };
            Chi chi2 = new Chi(GetPairType(chiArray), chiArray);
            chi2.cardList = chi2.SapXep();
            chiArray = new List<int> { _cardInHand[8], _cardInHand[9], _cardInHand[10], _cardInHand[11], _cardInHand[12] };
            Chi chi3 = new Chi(GetPairType(chiArray), chiArray);
            chi3.cardList = chi3.SapXep();

            _cardInHand = new List<int>();
            _cardInHand.AddRange(chi.cardList);
            _cardInHand.AddRange(chi2.cardList);
            _cardInHand.AddRange(chi3.cardList);
            MoveUserCardToPos();
        }

        /// <summary>
        /// Applies the AutoSort suggestion. A copy is taken so that later swaps of _cardInHand
        /// leave the suggestion intact, and the player can return to it.
        /// </summary>
        public void XepBai() {
            _cardInHand = new List<int>(_sortCardInHand);
            MoveUserCardToPos();
            HienTen3Chi();
        }

        /// <summary>
        /// Builds the arrangement greedily: the best 5-card group from all 13 cards, the best
        /// 5-card group from what is left, then the best 3-card group from the rest. Groups smaller
        /// than their chi are padded from the leftovers. For 13 distinct cards the leftovers
        /// exactly fill the gaps: they number 13 minus the three group sizes, and the gaps total 5
        /// + 5 + 3 minus the same sizes.
        /// </summary>
        private void AutoSort() {
            _sortCardInHand = new List<int>(_cardInHand);

            Chi chi1 = FindChi5(_sortCardInHand);
            // Except keeps the remaining cards in hand order. The padding below therefore takes
            // the last remaining cards of that order, which are not necessarily the lowest.
            _sortCardInHand = _sortCardInHand.Except(chi1.cardList).ToList();

            Chi chi2 = FindChi5(_sortCardInHand);
            _sortCardInHand = _sortCardInHand.Except(chi2.cardList).ToList();

            Chi chi3 = FindChi3(_sortCardInHand);
            _sortCardInHand = _sortCardInHand.Except(chi3.cardList).ToList();

            if (_sortCardInHand.Count > 0) {
                // Example: TU_QUY (4 cards), then THU (4 cards), then DOI (2 cards) leaves 3
                // cards. Each chi gets one of them, starting from the last card.
                while (chi1.cardList.Count < 5) {
                    chi1.cardList.Add(_sortCardInHand[_sortCardInHand.Count - 1]);
                    _sortCardInHand.RemoveAt(_sortCardInHand.Count - 1);
                }
                while (chi2.cardList.Count < 5) {
                    chi2.cardList.Add(_sortCardInHand[_sortCardInHand.Count - 1]);
                    _sortCardInHand.RemoveAt(_sortCardInHand.Count - 1);
                }
                while (chi3.cardList.Count < 3) {
                    chi3.cardList.Add(_sortCardInHand[_sortCardInHand.Count - 1]);
                    _sortCardInHand.RemoveAt(_sortCardInHand.Count - 1);
                }
            }
            // _sortCardInHand is empty here. The result is chi 3 in slots 0-2, the weaker 5-card
            // chi in 3-7 and the stronger in 8-12, the order that HienTen3Chi checks.
            _sortCardInHand.AddRange(chi3.cardList);
            if (chi1 < chi2) {
                _sortCardInHand.AddRange(chi1.cardList);
                _sortCardInHand.AddRange(chi2.cardList);
            }else {
                _sortCardInHand.AddRange(chi2.cardList);
                _sortCardInHand.AddRange(chi1.cardList);
            }
        }

        /// <summary>
        /// Finds the strongest group in the order THUNG_PHA_SANH, TU_QUY, CU_LU, THUNG, SANH,
        /// SAM_CO, THU, DOI, and then falls back to the five highest cards. Only the cards that
        /// make up the group are returned: 4 for TU_QUY, 3 for SAM_CO, 4 for THU and 2 for DOI, so
        /// callers pad the rest. A list with fewer than 5 cards returns null.
        /// </summary>
        private Chi FindChi5(List<int> cardList) {
            if (cardList.Count < 5)
                return null;
            Chi chi = new Chi();
            // GetListValue sorts this copy in place, so valueList[i] is the rank of
            // cardSortedList[i]. Every index from the Tim* helpers refers to this sorted copy.
            List<int> cardSortedList = new List<int>(cardList);
            List<int> valueList = GetListValue(cardSortedList);        //Danh sách chứa giá trị cardNumber của các lá bài, là tham số chính để xét độ lớn của bộ bài

            //Tạo danh sách riêng biệt theo từng chất bài
            List<int> chatBich = new List<int>();
            List<int> chatLa = new List<int>();
            List<int> chatCo = new List<int>();
            List<int> chatRo = new List<int>();
            // Sorts cards into suits by card number mod 4: 0 goes to chatBich, 1 to chatRo, 2 to
            // chatCo and 3 to chatLa. The source is sorted, so each suit list is ascending.
            for (int i = 0; i < cardSortedList.Count; i++) {
                if (cardSortedList[i] % 4 == 0) {
                    chatBich.Add(cardSortedList[i]);
                } else if (cardSortedList[i] % 4 == 1) {
                    chatRo.Add(cardSortedList[i]);
                } else if (cardSortedList[i] % 4 == 2) {
                    chatCo.Add(cardSortedList[i]);
                } else {
                    chatLa.Add(cardSortedList[i]);
                }
            }

            // Suits are tried in the order Bich, La, Co, Ro. The first suit holding a straight
            // flush is returned, even if a later suit holds a higher one.
            chi.cardList = TimThungPhaSanh(chatBich);
            if (chi.cardList != null) {
                chi.pairType = PairType.THUNG_PHA_SANH;
                return chi;
            }
            chi.cardList = TimThungPhaSanh(chatLa);
            if (chi.cardList != null) {
                chi.pairType = PairType.THUNG_PHA_SANH;
                return chi;
            }
            chi.cardList = TimThungPhaSanh(chatCo);
            if (chi.cardList != null) {
                chi.pairType = PairType.THUNG_PHA_SANH;
                return chi;
            }
            chi.cardList = TimThungPhaSanh(chatRo);
            if (chi.cardList != null) {
                chi.pairType = PairType.THUNG_PHA_SANH;
                return chi;
            }

            //Kiểm tra Tứ quý
            int i4 = -1;
            // Sorted ranks that are equal at i and i - 3 mean four equal ranks, and scanning from
            // the top picks the highest quad. Example: ranks 5, 9, 9, 9, 9, 12 give i4 = 4, and
            // the group is indexes 4 to 1.
            for (int i = valueList.Count - 1; i >= 3; i--) {
                if (valueList[i] == valueList[i - 3]) {
                    i4 = i;
                    break;
                }
            }
            if (i4 >= 0) {
                chi.cardList = new List<int>() {
                    cardSortedList[i4],
                    cardSortedList[i4 - 1],
                    cardSortedList[i4 - 2],
                    cardSortedList[i4 - 3] };
                chi.pairType = PairType.TU_QUY;
                return chi;
            }

            //Kiểm tra Cù lũ
            List<int> indexBo = TimCuLuIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.CU_LU;
                List<int> cuLuList = new List<int>();
                for (int i = 0; i < 5; i++)
                    cuLuList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = cuLuList;
                return chi;
            }

            //Kiểm tra Thùng
            if (chatBich.Count > 4) {
                chi.pairType = PairType.THUNG;
                List<int> thungBichList = new List<int>();
                for (int i = chatBich.Count - 1; i >= chatBich.Count - 5; i--)
                    thungBichList.Add(chatBich[i]);
                chi.cardList = thungBichList;
                return chi;
            }
            if (chatLa.Count > 4) {
                chi.pairType = PairType.THUNG;
                List<int> thungLaList = new List<int>();
                for (int i = chatLa.Count - 1; i >= chatLa.Count - 5; i--)
                    thungLaList.Add(chatLa[i]);
                chi.cardList = thungLaList;
                return chi;
            }
            if (chatCo.Count > 4) {
                chi.pairType = PairType.THUNG;
                List<int> thungCoList = new List<int>();
                for (int i = chatCo.Count - 1; i >= chatCo.Count - 5; i--)
                    thungCoList.Add(chatCo[i]);
                chi.cardList = thungCoList;
                return chi;
            }
            if (chatRo.Count > 4) {
                chi.pairType = PairType.THUNG;
                List<int> thungRoList = new List<int>();
                for (int i = chatRo.Count - 1; i >= chatRo.Count - 5; i--)
                    thungRoList.Add(chatRo[i]);
                chi.cardList = thungRoList;
                return chi;
            }

            //Kiểm tra Sảnh
            indexBo = TimSanhIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.SANH;
                List<int> sanhList = new List<int>();
                for (int i = 0; i < 5; i++)
                    sanhList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = sanhList;
                return chi;
            }

            //Kiểm tra Sám cô
            indexBo = TimSamCoIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.SAM_CO;
                List<int> samCoList = new List<int>();
                for (int i = 0; i < 3; i++)
                    samCoList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = samCoList;
                return chi;
            }
            //Kiểm tra Thú
            indexBo = TimThuIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.THU;
                List<int> thuList = new List<int>();
                for (int i = 0; i < 4; i++)
                    thuList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = thuList;
                return chi;
            }
            //Kiểm tra Đôi
            indexBo = TimDoiIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.DOI;
                List<int> doiList = new List<int>();
                for (int i = 0; i < 2; i++)
                    doiList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = doiList;
                return chi;
            }

            // No group was found, so the result is the five highest card numbers, taken from the
            // end of the sorted copy.
            chi = new Chi();
            for (int i = cardSortedList.Count - 1; i >= cardSortedList.Count - 5; i--) {
                chi.cardList.Add(cardSortedList[i]);
            }
            return chi;
        }

        /// <summary>
        /// Three-card version: SAM_CO, then DOI, then the three highest cards. SAM_CO returns 3
        /// cards and DOI returns 2, and AutoSort pads the rest. The list needs at least 3 cards for
        /// the last step.
        /// </summary>
        private Chi FindChi3(List<int> cardList) {
            Chi chi = new Chi();
            List<int> cardSortedList = new List<int>(cardList);
            List<int> valueList = GetListValue(cardSortedList);     //Danh sách chứa giá trị cardNumber của các lá bài, là tham số chính để xét độ lớn của bộ bài
            List<int> indexBo;
            //Kiểm tra Sám cô
            indexBo = TimSamCoIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.SAM_CO;
                List<int> samCoList = new List<int>();
                for (int i = 0; i < 3; i++)
                    samCoList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = samCoList;
                return chi;
            }
            //Kiểm tra Đôi
            indexBo = TimDoiIndex(valueList);
            if (indexBo != null) {
                chi.pairType = PairType.DOI;
                List<int> doiList = new List<int>();
                for (int i = 0; i < 2; i++)
                    doiList.Add(cardSortedList[indexBo[i]]);
                chi.cardList = doiList;
                return chi;
            }

            chi = new Chi();
            for (int i = cardSortedList.Count - 1; i >= cardSortedList.Count - 3; i--) {
                chi.cardList.Add(cardSortedList[i]);
            }
            return chi;
        }

        /// <summary>
        /// Works on one suit's ascending card numbers. Same-suit cards differ by multiples of 4, so
        /// five distinct cards whose highest is the lowest plus 16 are five consecutive ranks.
        /// Example: 9, 13, 17, 21, 25 passes because 25 = 9 + 16. Scanning from the top returns the
        /// highest run, listed from high to low.
        /// </summary>
        private List<int> TimThungPhaSanh(List<int> listDongChat) {
            if (listDongChat.Count < 5)
                return null;
            for (int index = listDongChat.Count - 1; index >= 4; index--) {
                //Kiểm tra Thùng phá sảnh
                if (listDongChat[index] == listDongChat[index - 4] + 16) {
                    List<int> thungPhaSanhList = new List<int>();
                    thungPhaSanhList.Add(listDongChat[index]);
                    thungPhaSanhList.Add(listDongChat[index - 1]);
                    thungPhaSanhList.Add(listDongChat[index - 2]);
                    thungPhaSanhList.Add(listDongChat[index - 3]);
                    thungPhaSanhList.Add(listDongChat[index - 4]);
                    return thungPhaSanhList;
                }
            }
            //Kiểm tra Thùng phá sảnh Ace to
            if (listDongChat[0] < 9 && listDongChat[0] + 12 == listDongChat[3] && listDongChat[listDongChat.Count - 1] > 52) {
                List<int> thungPhaSanhList = new List<int>();
                thungPhaSanhList.Add(listDongChat[3]);
                thungPhaSanhList.Add(listDongChat[2]);
                thungPhaSanhList.Add(listDongChat[1]);
                thungPhaSanhList.Add(listDongChat[0]);
                thungPhaSanhList.Add(listDongChat[listDongChat.Count - 1]);
                return thungPhaSanhList;
            }
            return null;
        }

        /// <summary>
        /// Finds the highest triple by scanning ranks from the top for rank[i] == rank[i - 2]. It
        /// then scans upward from the bottom for a pair, jumping over the triple's three positions.
        /// Example: ranks 5, 5, 5, 8, 8 give i3 = 2; i = 0 equals i3 - 2, so the scan jumps to i =
        /// 3, finds 8, 8 and returns 2, 1, 0, 4, 3. The pair found is the lowest one outside the
        /// triple.
        /// </summary>
        private List<int> TimCuLuIndex(List<int> valueList) {
            if (valueList.Count < 5)
                return null;

            /*Kiểm tra Cù lũ*/
            int i3 = -1;    //index của 3
            for (int index = valueList.Count - 1; index >= 2; index--) {
                if (valueList[index] == valueList[index - 2]) {
                    i3 = index;
                    break;
                }
            }
            if (i3 < 0) {//k co 3
                return null;
            }

            int i2 = -1;                                //index của 2
            for (int i = 0; i < valueList.Count - 1; i++) {
                //check bai 2
                if (i == i3 - 2) {
                    i += 2;
                } else if (valueList[i] == valueList[i + 1]) {
                    i2 = i + 1;
                    break;
                }
            }
            if (i2 < 0) {//k co 2
                return null;
            }
            List<int> cuLuIndex = new List<int>() { i3, i3 - 1, i3 - 2, i2, i2 - 1 };
            return cuLuIndex;        //Trả về danh sách chứa vị trí index của Cù lũ
        }

        /// <summary>
        /// Walks the sorted ranks from the top. It adds each index whose rank is one below the
        /// last, skips equal ranks and restarts at a gap. It stops once five indexes are found, or
        /// when fewer than five positions remain. Example: ranks 2, 4, 5, 6, 7, 8, 8, 11 restart at
        /// index 6 after the 11, skip the duplicate 8, and collect 6, 4, 3, 2, 1 for 8-7-6-5-4.
        /// </summary>
        private List<int> TimSanhIndex(List<int> valueList) {
            if (valueList.Count < 5)
                return null;

            /*Kiểm tra Sảnh*/
            List<int> sanhIndex = new List<int>() { valueList.Count - 1 };       //index của sảnh
            for (int i = valueList.Count - 1; i > 0; i--) {
                if (sanhIndex.Count == 5)
                    break;
                if (valueList[i] - 1 == valueList[i - 1]) {     //Nếu tìm thấy giá trị liên tiếp
                    sanhIndex.Add(i - 1);
                } else if (valueList[i] == valueList[i - 1]) {   //Nếu có 2 giá trị bằng nhau
                    continue;
                } else {
                    sanhIndex = new List<int>() { i - 1 };
                    if (i - 5 < 0)
                        break;
                }
            }
            if (sanhIndex.Count == 5) {
                return sanhIndex;
            }
            //Kiểm tra Sảnh Ace to: 2,3,4,5,14 (A)
            if (valueList.Contains(2) && valueList.Contains(3) && valueList.Contains(4) && valueList.Contains(5) && valueList.Contains(14)) {
                sanhIndex = new List<int>() { valueList.IndexOf(5), valueList.IndexOf(4), valueList.IndexOf(3), valueList.IndexOf(2), valueList.IndexOf(14) };
                return sanhIndex;
            }
            return null;        //Trả về danh sách chứa vị trí index của Sảnh
        }

        /// <summary>
        /// Returns the highest triple, the first i from the top with rank[i] == rank[i - 2]. A quad
        /// yields its top three positions.
        /// </summary>
        private List<int> TimSamCoIndex(List<int> valueList) {
            if (valueList.Count < 3)
                return null;
            int i3 = -1;//index của 3
            for (int index = valueList.Count - 1; index >= 2; index--) {
                if (valueList[index] == valueList[index - 2]) {
                    i3 = index;
                    break;
                }
            }
            if (i3 < 0) {//k co 3
                return null;
            }

            List<int> samCoIndex = new List<int>() { i3, i3 - 1, i3 - 2 };
            return samCoIndex;        //Trả về danh sách chứa vị trí index của Sám cô
        }

        /// <summary>
        /// Finds the highest pair first, then a second pair by scanning again from the top. When
        /// the scan reaches i4, it steps down once inside the loop and once in the loop header, so
        /// both cards of the first pair are skipped. Example: ranks 3, 3, 8, 8, 10, 10 give i4 = 5
        /// and i2 = 3, and the result is 5, 4, 3, 2.
        /// </summary>
        private List<int> TimThuIndex(List<int> valueList) {
            if (valueList.Count < 4)
                return null;
            int i4 = -1;//index của pair 1
            for (int index = valueList.Count - 1; index >= 1; index--) {
                if (valueList[index] == valueList[index - 1]) {
                    i4 = index;
                    break;
                }
            }
            if (i4 < 0) {//k co pair 1
                return null;
            }

            int i2 = -1;//index của pair 2
            for (int index = valueList.Count - 1; index >= 1; index--) {
                if (index == i4) {
                    index--;
                } else if (valueList[index] == valueList[index - 1]) {
                    i2 = index;
                    break;
                }
            }
            if (i2 < 0) {//k co pair 2
                return null;
            }

            List<int> thuIndex = new List<int>() { i4, i4 - 1, i2, i2 - 1 };
            return thuIndex;        //Trả về danh sách chứa vị trí index của Thú
        }

        /// <summary>
        /// Returns the highest pair, found by scanning the sorted ranks from the top.
        /// </summary>
        private List<int> TimDoiIndex(List<int> valueList) {
            if (valueList.Count < 2)
                return null;
            int i2 = -1;//index của đôi
            for (int index = valueList.Count - 1; index >= 1; index--) {
                if (valueList[index] == valueList[index - 1]) {
                    i2 = index;
                    break;
                }
            }
            if (i2 < 0) {//k co đôi
                return null;
            }

            List<int> doiIndex = new List<int>() { i2, i2 - 1 };
            return doiIndex;        //Trả về danh sách chứa vị trí index của Đôi
        }

        /// <summary>
        /// Only 3-card and 5-card lists are classified. Any other size gives MAU_THAU.
        /// </summary>
        private PairType GetPairType(List<int> cardList) {
            if (cardList.Count == 3)
                return GetPairType3(cardList);
            else if (cardList.Count == 5)
                return GetPairType5(cardList);
            return PairType.MAU_THAU;
        }

        /// <summary>
        /// On sorted ranks, rank[0] == rank[2] means all three match, and one equal neighbouring
        /// pair means DOI.
        /// </summary>
        private PairType GetPairType3(List<int> cardList) {
            if (cardList.Count != 3)
                return PairType.MAU_THAU;
            List<int> cardSortedList = new List<int>(cardList);
            cardSortedList = GetListValue(cardSortedList);      //Danh sách chứa giá trị cardNumber của các lá bài, là tham số chính để xét độ lớn của bộ bài
            if (cardSortedList[0] == cardSortedList[2]) {
                return PairType.SAM_CO;
            } else if (cardSortedList[0] == cardSortedList[1] || cardSortedList[1] == cardSortedList[2]) {
                return PairType.DOI;
            } else {
                return PairType.MAU_THAU;
            }
        }

        /// <summary>
        /// Checks run from strongest to weakest on a sorted copy. Card numbers rising by exactly 4
        /// mean the same suit and consecutive ranks. tmp &gt; 0 means the top card is an ace
        /// (53..56), and tmp + 4 == first card means the first card is the 2 of the ace's suit,
        /// which gives the ace-low straight flush. Example: 6, 10, 14, 18 with 54 gives tmp = 2,
        /// and 2 + 4 = 6.
        /// </summary>
        private PairType GetPairType5(List<int> cardList) {
            if (cardList.Count != 5)
                return PairType.MAU_THAU;
            List<int> cardSortedList = new List<int> (cardList);
            List<int> valueList = GetListValue(cardSortedList);      //Danh sách chứa giá trị cardNumber của các lá bài, là tham số chính để xét độ lớn của bộ bài
            int tmp = cardSortedList[4] - 52;
            if(cardSortedList[0] + 4 == cardSortedList[1] && cardSortedList[1] + 4 == cardSortedList[2] &&
                cardSortedList[2] + 4 == cardSortedList[3]) {
                if(cardSortedList[3] + 4 == cardSortedList[4] || (tmp > 0 && tmp + 4 == cardSortedList[0])) {
                    return PairType.THUNG_PHA_SANH;
                }
            }
            // In five sorted ranks, a quad fills either positions 0-3 or positions 1-4.
            if(valueList[0] == valueList[3] ||
                valueList[1] == valueList[4]) {
                return PairType.TU_QUY;
            }
            // A full house is either 3+2 or 2+3 in sorted order.
            if(valueList[0] == valueList[2] && valueList[3] == valueList[4] ||
                valueList[0] == valueList[1] && valueList[2] == valueList[4]) {
                return PairType.CU_LU;
            }
            int chat = cardSortedList[0] % 4;
            if(cardSortedList[1] % 4 == chat && cardSortedList[2] % 4 == chat && cardSortedList[3] % 4 == chat && cardSortedList[4] % 4 == chat) {
                return PairType.THUNG;
            }
            // Rank version of the ace-low check: a top rank of 14 gives tmp = 1, which matches a
            // lowest rank of 2.
            tmp = valueList[4] - 13;
            if(valueList[0] + 1 == valueList[1] && valueList[1] + 1 == valueList[2] && valueList[2] + 1 == valueList[3]) {
                if(valueList[3] + 1 == valueList[4] || (tmp > 0 && tmp + 1 == valueList[0])) {
                    return PairType.SANH;
                }
            }
            // TU_QUY and CU_LU have already been ruled out, so three equal neighbours here form a
            // plain triple.
            if (valueList[0] == valueList[2] ||
                valueList[1] == valueList[3] ||
                valueList[2] == valueList[4]) {
                return PairType.SAM_CO;
            }
            // The two pairs can sit at 0-1 and 2-3, at 0-1 and 3-4, or at 1-2 and 3-4.
            if (valueList[0] == valueList[1] && (valueList[2] == valueList[3] || valueList[3] == valueList[4]) ||
                valueList[1] == valueList[2] && valueList[3] == valueList[4]) {
                return PairType.THU;
            }
            if (valueList[0] == valueList[1] ||
                valueList[1] == valueList[2] ||
                valueList[2] == valueList[3] ||
                valueList[3] == valueList[4]) {
                return PairType.DOI;
            }
            return PairType.MAU_THAU;
        }

        /// <summary>
        /// Sorts the passed list in place, which callers rely on to line ranks up with their sorted
        /// copy. Each card number n maps to the rank ceil(n / 4). Example: 20 gives 5, and 21 gives
        /// 6, since 5.25 is rounded up.
        /// </summary>
        private List<int> GetListValue(List<int> cardList) {
            cardList.Sort();
            List<int> valueList = new List<int>();
            for (int i = 0; i < cardList.Count; i++) {
                int value = (int)Math.Ceiling(cardList[i] / 4f);
                valueList.Add(value);
            }
            return valueList;
        }

        private void ShowCashAffect(int playerIndex, double cashAffect) {
            _players[playerIndex].ShowCashAffect(cashAffect);
        }

        /// <summary>
        /// Nothing is shown when expEarn is zero or negative. After one second, a +exp popup rises
        /// 40 units from the local seat. With isLevelUp, a LEVEL UP text follows one second later,
        /// and 1.5 seconds after that the bonus cash effect is shown and seat 0's cash is set.
        /// </summary>
        private IEnumerator PlayerEarnExp(SFSObject pars) {
            double exp = pars.GetDouble("expEarn");
            if (exp <= 0)
                yield break;
            yield return new WaitForSeconds(1);

            GameObject _obj = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
            _obj.GetComponent<Text>().text = string.Format("+{0:N0} exp", exp);
            _obj.transform.position = 
                Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            _obj.transform.SetParent(messageManager.transform);
            _obj.transform.localPosition = new Vector3(_obj.transform.localPosition.x, _obj.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(_obj.transform.localPosition.x, _obj.transform.localPosition.y + 40);
            _obj.transform.localScale = new Vector3(1f, 1f, 1f);
            StartCoroutine(Commons.MoveObjectToLocalPos(_obj, newPos, new Vector3(1, 1), 2f, true, true, 1));

            bool isLevelUp = pars.GetBool("isLevelUp");
            if (!isLevelUp)
                yield break;
            yield return new WaitForSeconds(1);

            StartCoroutine(Commons.TextFallDown("LEVEL UP",
                Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>()),
                new Vector3(1.5f, 1.5f), 1f, true, true, 1));
            yield return new WaitForSeconds(1.5f);
            ShowCashAffect(0, pars.GetDouble("userCashAffect"));
            _players[0].UserCash = pars.GetDouble("userCash");
        }

        /// <summary>
        /// Animates the waiting text while the state is CHO_THEM_NGUOI, adding a dot every 0.2
        /// seconds up to three and then starting over. count2 begins at -1 while count1 starts near
        /// 0, so each of the first few frames advances a step until count2 catches up with the
        /// elapsed time. When the state changes, the text is cleared.
        /// </summary>
        IEnumerator WaitPlayer() {
            int dot = 0;
            float count1 = 0, count2 = -1;
            string str = "Chờ thêm người để chơi";
            while (_gameState == GameState.CHO_THEM_NGUOI) {
                count1 += Time.deltaTime;
                if (count2 + 0.2f < count1) {
                    count2 += 0.2f;
                    dot++;
                    if (dot > 3) {
                        dot = 0;
                    }
                    if (dot == 0) {
                        str = "Chờ thêm người để chơi";
                    } else {
                        str += ".";
                    }
                    _txtWaitPlayer.text = str;
                }
                yield return null;
            }
            _txtWaitPlayer.text = string.Empty;
        }

        /// <summary>
        /// Fills one result row per userAffect entry, in the server's order, with the seat's
        /// display name, cash change and message. It blanks the remaining rows up to the number of
        /// seats and hides the panel after 5 seconds. The panel needs at least as many rows as
        /// _players has seats.
        /// </summary>
        private IEnumerator ShowResult(ISFSArray arrPlayerAffect) {
            _resultPanel.SetActive(true);
            for (int i = 0; i < arrPlayerAffect.Count; i++) {
                ISFSObject pObj = arrPlayerAffect.GetSFSObject(i);
                string userName = pObj.GetUtfString("userName");
                int playerIndex = GetPlayerIndex(userName);
                string msgAffect = pObj.GetUtfString("userMessageAffect");
                double cashAffect = pObj.GetDouble("userCashAffect");
                Transform item = _resultPanel.transform.GetChild(0).GetChild(1).GetChild(i);
                item.GetChild(0).GetComponent<Text>().text = _players[playerIndex].txtDisplayName.text;
                item.GetChild(1).GetComponent<Text>().text = string.Format("{0:N0}", cashAffect);
                item.GetChild(2).GetComponent<Text>().text = msgAffect;
            }
            for (int i = arrPlayerAffect.Count; i < _players.Length; i++) {
                Transform item = _resultPanel.transform.GetChild(0).GetChild(1).GetChild(i);
                item.GetChild(0).GetComponent<Text>().text = string.Empty;
                item.GetChild(1).GetComponent<Text>().text = string.Empty;
                item.GetChild(2).GetComponent<Text>().text = string.Empty;
            }
            yield return new WaitForSeconds(5);
            _resultPanel.SetActive(false);
        }

        /// <summary>
        /// Modal with a single OK button, used for the server's cash-change messages.
        /// </summary>
        public void ShowModal(string msg) {
            modalPanel.Show(msg, string.Empty, false, "OK");
        }

        /// <summary>
        /// Floating table message at world position (0, 4), used for unseated chat senders and for
        /// leave-registration feedback.
        /// </summary>
        private void PublicMessage(string msg) {
            Vector3 vec = new Vector3(0, 4);
            StartCoroutine(Commons.ShowMessage(msg, vec, 3));
        }

        /// <summary>
        /// The same dialog both registers and cancels a leave, so confirming toggles regLeave. No
        /// request is sent here; the flag is acted on when GameWaitPlayer or GameWaiting next runs.
        /// </summary>
        private void RegLeaveOk_OnClick() {
            regLeave = !regLeave;
            string msg = "Đăng ký rời bàn thành công";
            if (!regLeave) {
                msg = "Hủy đăng ký rời bàn thành công";
            }
            PublicMessage(msg);
        }

        /// <summary>
        /// Declining the dialog leaves regLeave unchanged.
        /// </summary>
        private void RegLeaveCancel_OnClick() {
        }
    }
}
