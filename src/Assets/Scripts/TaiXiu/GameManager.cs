/*
 * Drives the client side of a two-sided betting round with three dice over a SmartFox room
 * connection, and reconnects to the default zone when the player leaves the room. Awake binds
 * listeners on the shared connection, FixedUpdate pumps its events, and ResponseReceived turns
 * each successful extension reply into a DoCommand coroutine that routes it to a per-command
 * handler. A GAME_STATE reply rebuilds the whole screen through LoadCurrentGame and sets
 * isLoadGameDone; every other command waits until that flag is true. _gameState, set by the round
 * handlers, also ends the looping result animations in ShowResult and PhapPhongEffect once it
 * leaves KET_THUC. The cash and user-count properties animate their Text labels when assigned,
 * PlayerCash only when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine.SceneManagement;
using Syrevia.Utility;
using Scripts.Network;
using Syrevia.TaiXiuMini;

namespace Syrevia.TaiXiu
{
    /// <summary>
    /// Holds the round's UI references, the values mirrored from the server and the SmartFox client
    /// it listens on; that client is replaced by a new one in JoinOtherZone.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public Text txtPlayerCash;
        public Text txtGoldBagCash;
        public Text txtXiuTotalCash;
        public Text txtTaiTotalCash;
        public Text txtXiuTotalUser;
        public Text txtTaiTotalUser;
        public Text txtXiuUserBetCash;
        public Text txtTaiUserBetCash;
        public Text txtTimer;
        public Text txtStop;
        public Image imgXiu;
        public Image imgTai;
        public Image imgTimer;
        public GameObject batTaiXiu;
        public GameObject panelHistoryDetail;
        public Button btnHuyCuoc;
        public TextRunnerLoop textRunner;

        double _playerCash;
        private Coroutine _playerCashCoroutine;
        /// <summary>
        /// The only counter with both a getter and an equality guard: assigning the current value
        /// does nothing, any other value restarts the label animation from the old value to the new
        /// one. ActiveBetButton reads it as the betting budget.
        /// </summary>
        public double PlayerCash
        {
            get { return _playerCash; }
            set
            {
                if (_playerCash == value) return;
                // Stopping the previous animation first keeps two coroutines from writing
                // txtPlayerCash at once; the backing field is assigned after the call, so the old
                // value is what the new animation starts from.
                if (_playerCashCoroutine != null)
                    StopCoroutine(_playerCashCoroutine);
                _playerCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtPlayerCash, _playerCash, value, 1, true));
                _playerCash = value;
            }
        }

        double _goldBagCash;
        private Coroutine _goldBagCashCoroutine;
        /// <summary>
        /// Write-only, and with no equality guard every assignment restarts the animation, even for
        /// an unchanged value. The counters below follow the same pattern, each with its own Text
        /// and coroutine field.
        /// </summary>
        public double GoldBagCash
        {
            set
            {
                if (_goldBagCashCoroutine != null)
                    StopCoroutine(_goldBagCashCoroutine);
                _goldBagCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtGoldBagCash, _goldBagCash, value, 1, true));
                _goldBagCash = value;
            }
        }

        double _xiuUserBetCash;
        private Coroutine _xiuUserBetCashCoroutine;
        /// <summary>
        /// XiuUserBetCash and TaiUserBetCash are the local player's own stakes per side:
        /// PlayerDatCuoc sets them, GameStart and GameStop clear them, and ActiveBetButton
        /// subtracts the opposite side's stake from the budget.
        /// </summary>
        public double XiuUserBetCash
        {
            get { return _xiuUserBetCash; }
            set
            {
                if (_xiuUserBetCashCoroutine != null)
                    StopCoroutine(_xiuUserBetCashCoroutine);
                _xiuUserBetCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtXiuUserBetCash, _xiuUserBetCash, value, 1, true));
                _xiuUserBetCash = value;
            }
        }

        double _taiUserBetCash;
        private Coroutine _taiUserBetCashCoroutine;
        public double TaiUserBetCash
        {
            get { return _taiUserBetCash; }
            set
            {
                if (_taiUserBetCashCoroutine != null)
                    StopCoroutine(_taiUserBetCashCoroutine);
                _taiUserBetCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtTaiUserBetCash, _taiUserBetCash, value, 1, true));
                _taiUserBetCash = value;
            }
        }

        double _xiuTotalCash;
        private Coroutine _xiuTotalCashCoroutine;
        public double XiuTotalCash
        {
            set
            {
                if (_xiuTotalCashCoroutine != null)
                    StopCoroutine(_xiuTotalCashCoroutine);
                _xiuTotalCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtXiuTotalCash, _xiuTotalCash, value, 1, true));
                _xiuTotalCash = value;
            }
        }

        double _taiTotalCash;
        private Coroutine _taiTotalCashCoroutine;
        public double TaiTotalCash
        {
            set
            {
                if (_taiTotalCashCoroutine != null)
                    StopCoroutine(_taiTotalCashCoroutine);
                _taiTotalCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtTaiTotalCash, _taiTotalCash, value, 1, true));
                _taiTotalCash = value;
            }
        }

        int _xiuTotalUser;
        private Coroutine _xiuTotalUserCoroutine;
        /// <summary>
        /// User counts are ints but go through the same Commons.CurrencyChange animation as the
        /// cash values.
        /// </summary>
        public int XiuTotalUser
        {
            set
            {
                if (_xiuTotalUserCoroutine != null)
                    StopCoroutine(_xiuTotalUserCoroutine);
                _xiuTotalUserCoroutine = StartCoroutine(Commons.CurrencyChange(txtXiuTotalUser, _xiuTotalUser, value, 1, true));
                _xiuTotalUser = value;
            }
        }

        int _taiTotalUser;
        private Coroutine _taiTotalUserCoroutine;
        public int TaiTotalUser {
            set
            {
                if (_taiTotalUserCoroutine != null)
                    StopCoroutine(_taiTotalUserCoroutine);
                _taiTotalUserCoroutine = StartCoroutine(Commons.CurrencyChange(txtTaiTotalUser, _taiTotalUser, value, 1, true));
                _taiTotalUser = value;
            }
        }

        /// <summary>
        /// Current round phase; besides choosing what the UI does, the value KET_THUC keeps
        /// ShowResult's final wait and every PhapPhongEffect loop running.
        /// </summary>
        public GameState _gameState;
        /// <summary>
        /// Allowed bet amounts from the server, replaced by LoadCurrentGame and GameGoldBag;
        /// ActiveBetButton scans it from the first entry.
        /// </summary>
        List<double> _gameBetList;
        float _timeCountDown;
        SmartFox sfs;
        /// <summary>
        /// Read once in Awake from the joined room; decides which user variable LoadCurrentGame
        /// reads the cash from.
        /// </summary>
        string currencyCode;
        public Animator _animator;
        public GameObject _playerChatAnim;
        private ModalPanel modalPanel;
        public BetManager betPanel;
        public TaiXiuRank rankPanel;
        private AudioSource mainAudioSource;
        /// <summary>
        /// False until LoadCurrentGame finishes; DoCommand holds back every command other than
        /// GAME_STATE while it is false.
        /// </summary>
        private bool isLoadGameDone;
        private Coroutine cGameStop;

        private void Awake()
        {
            // Keeps the game loop, and with it the event pumping in FixedUpdate, running while the
            // app is unfocused.
            Application.runInBackground = true;
            isLoadGameDone = false;
            Waiting.Start();
            // Without an initialized shared connection there is nothing to listen on, so the scene
            // returns to Login and no listeners are added, leaving sfs null.
            if (ConnectionManager.IsInitialized)
            {
                this.sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }

            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariablesUpdate);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            // Requires a joined room carrying a currencyCode variable; LastJoinedRoom is read
            // directly.
            currencyCode = sfs.LastJoinedRoom.GetVariable("currencyCode").GetStringValue();
            
            this.modalPanel = ModalPanel.Instance();
            this.modalPanel.isCanvasOverlay = true;
            // Sent only after every listener above is in place, so a reply cannot arrive before
            // its handler is registered.
            this.PlayerReady();
        }
        
        /// <summary>
        /// Every extension reply clears the waiting indicator first. A false status shows the
        /// server's message and stops there: bet errors in a modal that needs OK, any other command
        /// as a timed message. Successful replies go to DoCommand as a coroutine because it may
        /// have to wait for the initial load.
        /// </summary>
        private void ResponseReceived(BaseEvent evt)
        {
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];

            bool status = pars.GetBool("status");
            if (!status)
            {
                string message = pars.GetUtfString("message");
                switch (cmd)
                {
                    case "PLAYER_DAT_CUOC":
                        ShowModal(message);
                        break;
                    default:
                        StartCoroutine(Commons.ShowMessage(message, new Vector3(0, 0), 3));
                        break;
                }
                return;
            }
            StartCoroutine(DoCommand(cmd, pars));
        }

        /// <summary>
        /// Pumps the client's events into the handlers registered in Awake; the null check covers
        /// the early return in Awake, where no connection was taken.
        /// </summary>
        private void FixedUpdate()
        {
            if (this.sfs != null)
            {
                this.sfs.ProcessEvents();
            }
        }

        private void OnConnectionLost(BaseEvent evt)
        {
            // Dropping all listeners before the scene change keeps this object's handlers from
            // being called after it is gone.
            reset();
            SceneManager.LoadScene("Login");
        }

        private void OnConnectionResume(BaseEvent evt)
        {
            // After a resume the local state may be stale, so a fresh GAME_STATE is requested; its
            // reply goes through LoadCurrentGame and rebuilds the whole screen.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), this.sfs.LastJoinedRoom));
        }

        private void OnConnectionRetry(BaseEvent evt)
        {
            // The indicator stays up until the next extension reply reaches ResponseReceived or
            // the connection is lost.
            Waiting.Start();
        }   

        void OnPublicMessage(BaseEvent evt)
        {
        }

        void OnRoomVariablesUpdate(BaseEvent evt)
        {
            // Only the room whose roomname variable equals the fixed value below feeds the
            // scrolling text; a missing message variable sets it to an empty string.
            Room room = (Room)evt.Params["room"];
            string roomName = room.ContainsVariable("roomname") ? room.GetVariable("roomname").GetStringValue() : string.Empty;
            if (roomName == "05U0BA1X")
            {
                string roomMsg = room.ContainsVariable("message") ? room.GetVariable("message").GetStringValue() : string.Empty;
                textRunner.Text2Display = roomMsg;
            }
        }

        void OnUserEnterRoom(BaseEvent evt)
        {
        }

        void OnUserExitRoom(BaseEvent evt)
        {
            // Only the local user's own exit matters; after three seconds LoginZoneInit reconnects
            // to the default zone.
            User user = (User)evt.Params["user"];
            if (user == sfs.MySelf)
            {
                StartCoroutine(ForceLeaveRoom());
            }
        }

        /// <summary>
        /// GAME_STATE is applied at once and ends the coroutine. Every other command waits one
        /// frame at a time until isLoadGameDone, so round updates that arrive before the first
        /// snapshot are applied after it and never to a half-built screen. Commands not listed in
        /// the switch are ignored.
        /// </summary>
        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            Debug.Log(cmd);
            if (cmd == "GAME_STATE")
            {
                LoadCurrentGame(pars);
                yield break;
            }
            while (!isLoadGameDone)
            {
                yield return null;
            }
            switch (cmd)
            {
                case "GAME_WAITING":
                    GameWaiting(pars);
                    break;
                case "GAME_STOP":
                    GameStop();
                    break;
                case "GAME_START":
                    GameStart(pars);
                    break;
                case "GAME_FINISH":
                    GameFinished(pars);
                    break;
                case "GAME_GOLD_BAG":
                    GameGoldBag(pars);
                    break;
                case "PLAYER_DAT_CUOC":
                    PlayerDatCuoc(pars);
                    break;
                case "GET_TOP_WINNER":
                    GetTopWinner(pars);
                    break;
                // The friend commands only forward fields to UserFriends, yet they also wait for
                // the load like the round commands.
                case "PLAYER_CHANGE_STATE":
                    {
                        UserFriends.UpdateFriendState(pars.GetUtfString("userId"), pars.GetInt("state"));
                        break;
                    }
                case "FRIEND_REQUEST_NOTIFY":
                    {
                        UserFriends.AddFriendRequest(
                            pars.GetUtfString("userId"),
                            pars.GetUtfString("username"),
                            pars.GetUtfString("displayName"),
                            pars.GetFloat("star"),
                            pars.GetUtfString("avatar"),
                            pars.GetInt("state"));
                        break;
                    }
                case "USER_RELATIONSHIP_UPDATE":
                    {
                        UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
                        break;
                    }
            }
        }

        /// <summary>
        /// The full timeWaiting is passed as both total and remaining, so the timer image starts
        /// full. Leaving KET_THUC here ends the previous round's result loops.
        /// </summary>
        void GameWaiting(SFSObject pars)
        {
            _gameState = GameState.CHO_CHOI;
            _timeCountDown = pars.GetFloat("timeWaiting");
            PublicMessage("Chờ chơi");
            StartCoroutine(TimeCountDown(_timeCountDown, _timeCountDown));
        }

        /// <summary>
        /// Zeroes every stake, total and user count, hides the three dice images in children 0 to
        /// 2, and shows child 3, the object ShowResult animates.
        /// </summary>
        void GameStop()
        {
            TaiUserBetCash = 0;
            XiuUserBetCash = 0;

            TaiTotalCash = 0;
            XiuTotalCash = 0;

            TaiTotalUser = 0;
            XiuTotalUser = 0;

            batTaiXiu.transform.GetChild(0).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(1).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(2).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(3).gameObject.SetActive(true);

            // txtStop is shown and handed to PhapPhongEffect: while the state is KET_THUC it
            // pulses and is hidden once the state changes; in any other state the coroutine hides
            // it again before StartCoroutine returns.
            txtStop.gameObject.SetActive(true);
            StartCoroutine(PhapPhongEffect(txtStop.gameObject, false));
        }

        
        
        /// <summary>
        /// Opens betting: clears the same values as GameStop, restarts the countdown with
        /// timeWaiting as both total and remaining, and the state change ends any result animation
        /// still looping.
        /// </summary>
        void GameStart(SFSObject pars)
        {
            _gameState = GameState.DAT_CUOC;
            _timeCountDown = pars.GetFloat("timeWaiting");

            _gameState = GameState.DAT_CUOC;
            PublicMessage("Bắt đầu đặt cược");

            TaiUserBetCash = 0;
            XiuUserBetCash = 0;

            TaiTotalCash = 0;
            XiuTotalCash = 0;

            TaiTotalUser = 0;
            XiuTotalUser = 0;

            batTaiXiu.transform.GetChild(0).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(1).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(2).gameObject.SetActive(false);
            batTaiXiu.transform.GetChild(3).gameObject.SetActive(true);

            StartCoroutine(TimeCountDown(_timeCountDown, _timeCountDown));
        }

        void GameFinished(SFSObject pars)
        {
            // The state must be KET_THUC before ShowResult starts, because its final wait and the
            // pulse effects it launches loop on that value.
            _gameState = GameState.KET_THUC;
            
            btnHuyCuoc.gameObject.SetActive(false);

            StartCoroutine(ShowResult(pars));
        }

        void GameGoldBag(SFSObject pars)
        {
            // Also replaces the allowed bet list, which the next ActiveBetButton call filters.
            GoldBagCash = pars.GetDouble("goldBag");
            _gameBetList = pars.GetDoubleArray("betCashList").ToList<double>();
        }

        void GetTopWinner(SFSObject pars)
        {
            ISFSArray userAffect = pars.GetSFSArray("userAffect");
            rankPanel.Show(userAffect);
        }
       
        void PlayerReady()
        {
            // Announces the client to the room extension on the last joined room; sent once, from
            // Awake.
            sfs.Send(new ExtensionRequest("PLAYER_READY", new SFSObject(), this.sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Rebuilds the screen from a full snapshot: cash, ticker text, bet list, totals, the last
        /// 16 history entries, the phase's timer or result, and the stopped overlay. isLoadGameDone
        /// is cleared at the start and set at the end, so commands arriving in between wait in
        /// DoCommand.
        /// </summary>
        void LoadCurrentGame(SFSObject pars)
        {
            isLoadGameDone = false;
            // Stops every coroutine on this object, including countdowns, the result animation,
            // label animations and DoCommand calls still waiting for the load, so nothing from the
            // old state keeps drawing.
            StopAllCoroutines();
            
            // A currencyCode of KMK selects UserCash; any other code selects UserCash_S.
            PlayerCash = sfs.MySelf.GetVariable(currencyCode == "KMK" ? "UserCash" : "UserCash_S").GetDoubleValue();
            textRunner.Text2Display = sfs.LastJoinedRoom.ContainsVariable("message") ? 
                sfs.LastJoinedRoom.GetVariable("message").GetStringValue() : string.Empty;

            _gameBetList = pars.GetDoubleArray("betCashList").ToList<double>();
            GoldBagCash = pars.GetDouble("goldBag");
            XiuTotalCash = pars.GetDouble("xiuTotalCash");
            TaiTotalCash = pars.GetDouble("taiTotalCash");
            XiuTotalUser = pars.GetInt("xiuTotalUser");
            TaiTotalUser = pars.GetInt("taiTotalUser");
            eGameStop gameStop = (eGameStop)pars.GetInt("gameStop");
            ISFSArray historyList = pars.GetSFSArray("historyList");
            // Children are destroyed back to front; Destroy takes effect at the end of the frame,
            // and the new items are appended after them, so the last one added is still the last
            // child when the KET_THUC branch reads it.
            for (int i = panelHistoryDetail.transform.childCount - 1; i >= 0; i--)
                Destroy(panelHistoryDetail.transform.GetChild(i).gameObject);
            // Starts at Count minus 16 when there are more than 16 entries: with 20 entries i runs
            // 4 to 19, with 5 entries 0 to 4, so only the last 16 in list order are shown.
            for(int i = historyList.Count>16?historyList.Count-16:0; i < historyList.Count; ++i)
            {
                ISFSObject history = historyList.GetSFSObject(i);
                int phienID = history.GetInt("phienID");
                string thoiGian = history.GetUtfString("thoiGian");
                string ketQua = history.GetUtfString("result");
                GameObject btnHistory = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/btnHistory"));
                btnHistory.transform.SetParent(panelHistoryDetail.transform);
                btnHistory.transform.localScale = new Vector3(1, 1);
                TaiXiuHistory his = btnHistory.GetComponent<TaiXiuHistory>();
                his.Init(phienID, thoiGian, ketQua);
            }
            // In both timed phases timeRemain is what is left and timeWaiting the total, so the
            // timer image resumes part-way instead of starting full.
            _gameState = (GameState)pars.GetInt("gameState");
            if (_gameState == GameState.CHO_CHOI)
            {
                _timeCountDown = pars.GetFloat("timeRemain");
                float timeWaiting = pars.GetFloat("timeWaiting");
                PublicMessage("Đang chờ chơi");
                StartCoroutine(TimeCountDown(timeWaiting, _timeCountDown));
            }
            else if (_gameState == GameState.DAT_CUOC)
            {
                _timeCountDown = pars.GetFloat("timeRemain");
                float timeWaiting = pars.GetFloat("timeWaiting");
                PublicMessage("Đang đặt cược");
                StartCoroutine(TimeCountDown(timeWaiting, _timeCountDown));
            }
            else if (_gameState == GameState.KET_THUC && panelHistoryDetail.transform.childCount > 0)
            {
                TaiXiuHistory latestHistory = panelHistoryDetail.transform.GetChild(panelHistoryDetail.transform.childCount-1).GetComponent<TaiXiuHistory>();
                int dice1 = latestHistory.ketQua[0];
                int dice2 = latestHistory.ketQua[1];
                int dice3 = latestHistory.ketQua[2];

                batTaiXiu.transform.GetChild(0).gameObject.SetActive(true);
                batTaiXiu.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice1);
                batTaiXiu.transform.GetChild(1).gameObject.SetActive(true);
                batTaiXiu.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice2);
                batTaiXiu.transform.GetChild(2).gameObject.SetActive(true);
                batTaiXiu.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice3);
                GameObject bat = batTaiXiu.transform.GetChild(3).gameObject;
                bat.gameObject.SetActive(false);
                // A score of 10 or less selects imgXiu and RGB 246,255,99 for the timer text; 11
                // or more selects imgTai and 225,21,13. Dice 2, 3 and 4 give 9, the first case.
                int score = dice1 + dice2 + dice3;
                Image imgTaiXiu = (score <= 10 ? imgXiu : imgTai);
                if (score <= 10)
                {
                    txtTimer.color = new Color32(246, 255, 99, 255);
                }
                else
                {
                    txtTimer.color = new Color32(225, 21, 13, 255);
                }
                txtTimer.text = score.ToString();
                StartCoroutine(PhapPhongEffect(imgTaiXiu.gameObject, true));
                StartCoroutine(PhapPhongEffect(txtTimer.gameObject, true));
            }
            // The stopped overlay is applied last, on top of whichever phase was restored.
            if (gameStop == eGameStop.STOPED)
            {
                GameStop();
            }
            isLoadGameDone = true;
        }
        

        /// <summary>
        /// mucCuoc is the bet panel's selected index. The list ActiveBetButton shows is a leading
        /// run of _gameBetList, so a position in it is also a position in _gameBetList.
        /// </summary>
        void BetXiu_OnClick()
        {
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutInt("kieuCuoc", (int)CuocType.XIU);
            pars.PutInt("mucCuoc", betPanel.SelectedIndex);
            // Sends through the shared ConnectionManager connection rather than the sfs field.
            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_DAT_CUOC", pars, sfs.LastJoinedRoom));
        }

        void BetTai_OnClick()
        {
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutInt("kieuCuoc", (int)CuocType.TAI);
            pars.PutInt("mucCuoc", betPanel.SelectedIndex);
            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("PLAYER_DAT_CUOC", pars, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Opens the bet panel for one side, only during DAT_CUOC. The budget is PlayerCash minus
        /// the stake already on the other side: with 1000 cash, cmd TAI and 300 on XIU, the budget
        /// is 700. Any cmd other than TAI is handled as XIU.
        /// </summary>
        public void ActiveBetButton(string cmd)
        {
            if (_gameState != GameState.DAT_CUOC) return;
            double playerCash = PlayerCash;
            if (cmd == "TAI")
                playerCash -= XiuUserBetCash;
            else
                playerCash -= TaiUserBetCash;
            List<double> betCash = new List<double>();
            // The scan stops at the first amount above the budget, so order matters: with 100,
            // 500, 1000 and a budget of 700 the panel gets 100 and 500, while 500, 100 with a
            // budget of 300 gives nothing.
            for(int i = 0; i < _gameBetList.Count; ++i)
            {
                if (_gameBetList[i] <= playerCash)
                    betCash.Add(_gameBetList[i]);
                else
                    break;
            }
            // With no affordable amount the panel is not opened at all.
            if (betCash.Count == 0) return;

            if (cmd == "TAI")
            {
                betPanel.Show(betCash, BetTai_OnClick);
            }
            else
            {
                betPanel.Show(betCash, BetXiu_OnClick);
            }
        }
        

        /// <summary>
        /// Handles a bet message for any player; only when playerID matches the local player is
        /// that side's stake replaced, not added to, by betCash.
        /// </summary>
        void PlayerDatCuoc(SFSObject pars)
        {
            int playerID = pars.GetInt("playerID");
            if (sfs.MySelf.PlayerId == playerID)
            {
                CuocType cuocType = (CuocType)pars.GetInt("kieuCuoc");
                double betCash = pars.GetDouble("betCash");
                if (cuocType == CuocType.TAI)
                    TaiUserBetCash = betCash;
                else
                    XiuUserBetCash = betCash;
                // The cancel button stays visible while either of the player's own stakes is
                // positive.
                if (TaiUserBetCash > 0 || XiuUserBetCash > 0)
                {
                    btnHuyCuoc.gameObject.SetActive(true);
                }
                else
                {
                    btnHuyCuoc.gameObject.SetActive(false);
                }
            }
               
            // Totals and user counts come from every bet message, whoever placed it.
            TaiTotalCash = pars.GetDouble("taiTotalCash");
            XiuTotalCash = pars.GetDouble("xiuTotalCash");

            TaiTotalUser = pars.GetInt("taiTotalUser");
            XiuTotalUser = pars.GetInt("xiuTotalUser");
        }
        
        public void PlayerLeaveRoom()
        {
            // Leaves the room and reconnects at once, where ForceLeaveRoom waits three seconds.
            sfs.Send(new LeaveRoomRequest());
            LoginZoneInit();
        }

        IEnumerator ForceLeaveRoom()
        {
            yield return new WaitForSeconds(3f);
            LoginZoneInit();
        }

        /// <summary>
        /// Animates the cup, reveals the dice, adds a history item and shows the score and the
        /// player's cash change. The result string's first three characters are read as digits: a
        /// result of 356 gives dice 3, 5 and 6 and a score of 14.
        /// </summary>
        IEnumerator ShowResult(SFSObject pars)
        {
            int phienID = pars.GetInt("phienID");
            string thoiGian = pars.GetUtfString("thoiGian");
            string ketQua = pars.GetUtfString("result");

            List<int> _ketQua = new List<int> {(int)char.GetNumericValue(ketQua[0]),
                                               (int)char.GetNumericValue(ketQua[1]),
                                               (int)char.GetNumericValue(ketQua[2])};
            int dice1 = _ketQua[0];
            int dice2 = _ketQua[1];
            int dice3 = _ketQua[2];
            // Child 3 is lifted 40 units and scaled to 1.2 over 0.5 before the shaking starts.
            GameObject bat = batTaiXiu.transform.GetChild(3).gameObject;
            bat.gameObject.SetActive(true);
            Vector3 orgPos = bat.transform.localPosition;
            Vector3 newPos = new Vector3(orgPos.x, orgPos.y + 40, orgPos.z);
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, new Vector3(1.2f, 1.2f, 1.2f), 0.5f));
            // rot tracks the net rotation, changing by 5 degrees per frame. From 0 the first pass
            // swings down to -20, flips and climbs to 20, where the inner loop breaks; each later
            // pass goes from 20 down to -20 and back, so after six passes rot is 20.
            bool isLeft = false;
            int rot = 0;
            for (int i = 0; i < 6; ++i)
            {
                while (true)
                {
                    if (isLeft)
                    {
                        rot += 5;
                        bat.transform.Rotate(0, 0, 5);
                        if (rot >= 20)
                        {
                            isLeft = false;
                            break;
                        }
                    }
                    else
                    {
                        rot -= 5;
                        bat.transform.Rotate(0, 0, -5);
                        if (rot <= -20)
                        {
                            isLeft = true;
                        }
                    }
                    yield return null;
                }
            }
            // Unwinds from 20 to 0 in four steps, so the cup's net rotation is back where it
            // started.
            while(true)
            {
                rot -= 5;
                bat.transform.Rotate(0, 0, -5);
                if (rot <= 0)
                    break;
                yield return null;
            }
            // Lifts the cup to 80 units at scale 1.4, settles it back at its original position and
            // scale 1, and only then shows the dice.
            newPos = new Vector3(orgPos.x, orgPos.y + 80, orgPos.z);
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, new Vector3(1.4f, 1.4f, 1.4f), 0.3f));
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, orgPos, Vector3.one, 0.3f));
            batTaiXiu.transform.GetChild(0).gameObject.SetActive(true);
            batTaiXiu.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice1);
            batTaiXiu.transform.GetChild(1).gameObject.SetActive(true);
            batTaiXiu.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice2);
            batTaiXiu.transform.GetChild(2).gameObject.SetActive(true);
            batTaiXiu.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice3);
            // The cup then rises 100 units and is hidden, and its position is restored so the next
            // round starts from orgPos.
            newPos = new Vector3(orgPos.x, orgPos.y + 100, orgPos.z);
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, Vector3.one, 1, false));
            // Keeps the history at 16 items by dropping the oldest before adding, the same cap
            // LoadCurrentGame uses.
            if (panelHistoryDetail.transform.childCount >=16)
                Destroy(panelHistoryDetail.transform.GetChild(0).gameObject);
            GameObject btnHistory = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/btnHistory"));
            btnHistory.transform.SetParent(panelHistoryDetail.transform);
            btnHistory.transform.localScale = new Vector3(1, 1);
            TaiXiuHistory history = btnHistory.GetComponent<TaiXiuHistory>();
            history.Init(phienID, thoiGian, ketQua);
            bat.gameObject.SetActive(false);
            bat.transform.localPosition = orgPos;
            int score = dice1 + dice2 + dice3;
            Image imgTaiXiu = (score <= 10 ? imgXiu : imgTai);
            if (score <= 10)
            {
                txtTimer.color = new Color32(246, 255, 99, 255);
            }
            else
            {
                txtTimer.color = new Color32(225, 21, 13, 255);
            }
            txtTimer.text = score.ToString();
            // userCash replaces the cash value, and userCashAffect drives the floating gain or
            // loss text.
            PlayerCash = pars.GetDouble("userCash");
            double cashAffect = pars.GetDouble("userCashAffect");
            StartCoroutine(_ShowCashAffect(cashAffect));
            StartCoroutine(PhapPhongEffect(imgTaiXiu.gameObject, true));
            StartCoroutine(PhapPhongEffect(txtTimer.gameObject, true));
            // Waits for the next phase change, then restores the position once more.
            while (_gameState == GameState.KET_THUC)
            {
                yield return null;
            }
            bat.transform.localPosition = orgPos;
        }

        /// <summary>
        /// Counts tRemain down by frame time and redraws the label and the timer image every frame;
        /// tTotal is only passed on to Commons.TimerCountDown. The label shows the rounded
        /// remainder, so 4.6 shows as 5.
        /// </summary>
        IEnumerator TimeCountDown(float tTotal, float tRemain)
        {
            txtTimer.color = Color.white;
            while (tRemain > 0)
            {
                tRemain -= Time.deltaTime;
                // A frame that carries the time below zero by less than one second is clamped to
                // exactly 0, so the last frame shows 0 and the image gets 0.
                if (tRemain <= 0 && tRemain > -1)
                {
                    tRemain = 0;
                }
                txtTimer.text = Mathf.Round(tRemain).ToString();
                Commons.TimerCountDown(imgTimer, tTotal, tRemain);
                yield return null;
            }
        }

        /// <summary>
        /// While the state is KET_THUC, g alternates between scale 1.2 and 1 every 0.5 and keeps
        /// its position; once the state changes, g is reset to scale 1 and its active flag is set
        /// to isActive.
        /// </summary>
        IEnumerator PhapPhongEffect(GameObject g, bool isActive = true)
        {
            bool isScaleUp = true;
            while (_gameState == GameState.KET_THUC)
            {
                if (isScaleUp)
                {
                    // The state is checked only between half-cycles, so a pulse already in
                    // progress finishes before the loop ends.
                    yield return Commons.MoveObjectToLocalPos(g, g.transform.localPosition, new Vector3(1.2f, 1.2f, 1.2f), 0.5f);
                    isScaleUp = false;
                }
                else
                {
                    yield return Commons.MoveObjectToLocalPos(g, g.transform.localPosition, Vector3.one, 0.5f);
                    isScaleUp = true;
                }
            }
            g.transform.localScale = Vector3.one;
            g.SetActive(isActive);
        }

        void reset()
        {
            // Removes every listener from whichever client sfs currently holds, including those
            // added by JoinOtherZone.
            sfs.RemoveAllEventListeners();
        }

        public void PublicMessage(string msg)
        {
            // Passes the same last argument 3 as the failure messages in ResponseReceived, at
            // position (0, 4).
            Vector3 _pos = new Vector3(0, 4);
            StartCoroutine(Commons.ShowMessage(msg, _pos, 3));
        }

        IEnumerator _ShowCashAffect(double cashAffect)
        {
            // Zero shows nothing. A gain uses the WonCash prefab with a plus sign, and a loss uses
            // LoseCash, taking its minus from the number format: 1500 shows +1,500 and -1500 shows
            // -1,500, with the current culture's separator.
            if (cashAffect == 0) yield break;
            GameObject g;
            if (cashAffect > 0)
            {
                g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/WonCash"));
                g.GetComponent<Text>().text = string.Format("+{0:N0}", cashAffect);
            }
            else
            {
                g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/LoseCash"));
                g.GetComponent<Text>().text = string.Format("{0:N0}", cashAffect);
            }
            // Placed at the center of batTaiXiu in world space, then reparented under the object
            // tagged MessageManager and nudged 10 up; Commons.MoveObjectToLocalPos then moves it
            // 40 further up over 2.
            g.transform.position = Commons.CenterPosOfRectTransform(batTaiXiu.GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
            g.transform.SetParent(messageManager.transform);
            g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40);
            g.transform.localScale = new Vector3(1, 1, 1);
            StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2, true, true, 2));
        }

        public void ShowModal(string msg)
        {
            modalPanel.Show(msg, string.Empty, false, "OK", null);
        }

        public void LoginZoneInit()
        {
            // Reconnects to the default zone; the default host is also passed as gameServerId.
            Waiting.Start();
            JoinOtherZone(Config.SFS_DEFAULT_ZONE, Config.SFS_DEFAULT_HOST, Config.SFS_DEFAULT_TCP_PORT, Config.SFS_DEFAULT_HOST);
        }

        public void JoinOtherZone(string otherZone, string host, int port, string gameServerId)
        {
            // The old client loses all listeners and is disconnected, and the new one, with
            // ThreadSafeMode set, gets only the login-flow listeners, so round events are no
            // longer handled. The chain then runs OnConnection, OnLogin, GetUserInfo and
            // OnResponse, with FixedUpdate pumping the new client through the sfs field.
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
            sfs = new SmartFox();
            sfs.ThreadSafeMode = true;
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
            Sfs2X.Util.ConfigData cfgData = new Sfs2X.Util.ConfigData();
            cfgData.Host = host;
            cfgData.Port = port;
            cfgData.Zone = otherZone;
            // Stored before connecting; OnLogin reads it back when marking the user online.
            GameUserData.setGameServerId(gameServerId);
            sfs.Connect(cfgData);
        }

        void OnConnection(BaseEvent evt)
        {
            // On success the new client becomes ConnectionManager.Connection before login, so
            // later requests made through ConnectionManager use it. The extra parameters carry the
            // login type, the client version, the hashed password as pass, and the social ID and
            // name for any type other than login. On failure only a modal is shown.
            if ((bool)evt.Params["success"])
            {
                ConnectionManager.Connection = sfs;
                string pass = Util.CalculateMD5Hash(GameUserData.getPassword());
                ISFSObject obj = SFSObject.NewInstance();
                obj.PutUtfString("type", GameUserData.getLoginType());
                obj.PutInt("version", GameConfig.CLIENT_VERSION);
                if (GameUserData.getLoginType() != "login")
                {
                    obj.PutUtfString("socialID", GameUserData.getSocialID());
                    obj.PutUtfString("displayName", GameUserData.getSocialName());
                }
                obj.PutUtfString("pass", pass);
                sfs.Send(new LoginRequest(GameUserData.getUserName(), GameUserData.getPassword(), Config.SFS_DEFAULT_ZONE, obj));
            }
            else
            {
                modalPanel.Show("Server quá tại mời bạn thử lại sau ít giây");
            }
        }

        void OnLogin(BaseEvent evt)
        {
            // Marks the user online with the stored server id, then requests user info, whose
            // reply arrives in OnResponse.
            StartCoroutine(UserFriends.ChangeState(UserFriends.USER_STATE_ONLINE, GameUserData.getGameServerId()));
            if (sfs.CurrentZone == Config.SFS_DEFAULT_ZONE)
            {
                ISFSObject data = evt.Params["data"] as SFSObject;
            }
            GetUserInfo();
        }

        void OnLoginError(BaseEvent evt)
        {
            // A refused login drops the connection and returns to the Login scene.
            sfs.Disconnect();
            AutoFade.LoadLevel("Login");
        }

        public void GetUserInfo()
        {
            // Sends the stored token through ConnectionManager, whose connection OnConnection has
            // set to the new client.
            ISFSObject obj = SFSObject.NewInstance();
            obj.PutUtfString("token", GameUserData.getUserToken());
            ConnectionManager.SendRequest("GET_USER_INFO", obj);
        }

        public void LoadSceneGame()
        {
            // Removes listeners before loading the games scene so this object's handlers stop
            // receiving events.
            reset();
            AutoFade.LoadLevel("Syrevia Games");
        }

        void OnResponse(BaseEvent evt)
        {
            // Only GET_USER_INFO is handled: a true status loads the games scene and anything else
            // returns to Login; other commands are ignored.
            string cmd = evt.Params["cmd"] as string;
            ISFSObject param = evt.Params["params"] as SFSObject;
            if (cmd == "GET_USER_INFO")
            {
                Waiting.Stop();
                var status = param.GetBool("status");
                if (status)
                {
                    LoadSceneGame();
                }
                else
                {
                    AutoFade.LoadLevel("Login");
                }
            }
        }
    }
}
