/*
 * Runs a mini dice-betting panel over a SmartFox connection. Show registers the event handlers,
 * tells the server extension the panel is open and animates the panel in; FixedUpdate then pumps
 * SmartFox events into ResponseReceived. Successful extension responses go through DoCommand,
 * which applies the full TAIXIU_GAME_STATE snapshot at once and holds every other command until
 * that snapshot has loaded. Round commands move _gameState through the waiting, betting and
 * finished phases, reset or update the animated totals and restart the countdown. On finish, the
 * cover-shaking reveal plays and a 16-entry history grows. Bet and cancel buttons send
 * TAIXIU_DAT_CUOC requests whose echoes update the player's own stakes, and Hide tells the server
 * and animates the panel out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Syrevia.Utility;
using Scripts.Network;
using System.Linq;

namespace Syrevia.TaiXiuMini
{
    public class TaiXiuMiniManager : MonoBehaviour
    {
        #region Define Interface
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
        /// <summary>
        /// Radial timer image, filled by Commons.TimerCountDown from the total and remaining
        /// seconds of the running countdown.
        /// </summary>
        public Image imgTimer;

        /// <summary>
        /// Children 0, 1 and 2 hold the three dice sprites and child 3 is the cover drawn over
        /// them. Every reset, reveal and snapshot path indexes the children in this order, so
        /// reordering them in the scene breaks the display.
        /// </summary>
        public GameObject batTaiXiu;
        public GameObject panelHistoryDetail;

        public GameObject taiXiuMiniPanel;

        public Button btnHuyCuoc;
        public TextRunnerLoop textRunner;
        #endregion

        private double _playerCash;
        /// <summary>
        /// Animated player balance. Assigning the value it already holds does nothing. Otherwise
        /// any running count animation is stopped and a new one runs from the old stored value to
        /// the new one before the field is updated, so the animation always starts from the last
        /// assigned figure.
        /// </summary>
        public double PlayerCash
        {
            get { return _playerCash; }
            set
            {
                if (_playerCash == value)
                    return;

                if (_playerCashCoroutine != null)
                    StopCoroutine(_playerCashCoroutine);

                _playerCashCoroutine = StartCoroutine(Commons.CurrencyChange(txtPlayerCash, _playerCash, value, 1, true));

                _playerCash = value;
            }
        }
        //UserCashChange
        private Coroutine _playerCashCoroutine;

        private double _goldBagCash;
        /// <summary>
        /// Write-only jackpot figure. Unlike PlayerCash it has no equality check, so assigning the
        /// same value still restarts the count animation (from that value to itself).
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
        private Coroutine _goldBagCashCoroutine;

        private double _xiuUserBetCash;
        private double _taiUserBetCash;

        /// <summary>
        /// The player's own stake on the XIU side. The getter feeds ActiveBetButton and the
        /// cancel-button logic. The setter restarts the text animation from the previous value.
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
        private Coroutine _xiuUserBetCashCoroutine;

        /// <summary>
        /// The player's own stake on the TAI side. It follows the same stop, restart and store
        /// pattern as XiuUserBetCash.
        /// </summary>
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
        private Coroutine _taiUserBetCashCoroutine;

        private double _xiuTotalCash;
        private double _taiTotalCash;

        /// <summary>
        /// Round-wide XIU pot, shown only; the stored value serves as the next animation's starting
        /// point.
        /// </summary>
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
        private Coroutine _xiuTotalCashCoroutine;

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
        private Coroutine _taiTotalCashCoroutine;

        private int _xiuTotalUser;
        private int _taiTotalUser;

        /// <summary>
        /// Player counts reuse the currency animation with ints widened to double. Reset paths
        /// assign 0, which animates the count down rather than snapping it.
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
        private Coroutine _xiuTotalUserCoroutine;

        public int TaiTotalUser
        {
            set
            {
                if (_taiTotalUserCoroutine != null)
                    StopCoroutine(_taiTotalUserCoroutine);

                _taiTotalUserCoroutine = StartCoroutine(Commons.CurrencyChange(txtTaiTotalUser, _taiTotalUser, value, 1, true));

                _taiTotalUser = value;
            }
        }
        private Coroutine _taiTotalUserCoroutine;

        /// <summary>
        /// Current round phase. ActiveBetButton accepts bets only in DAT_CUOC, and the result
        /// pulses and ShowResult's final wait run only while it stays KET_THUC.
        /// </summary>
        public GameState _gameState;
        /// <summary>
        /// Allowed stake amounts from the server. ActiveBetButton filters them and the player's
        /// chosen index is sent back as mucCuoc.
        /// </summary>
        private List<double> _gameBetList;
        private float _timeCountDown;
        private Coroutine cTimeCountDown;
        /// <summary>
        /// Assigned in Show, so FixedUpdate and every handler that uses it depend on Show having
        /// run first.
        /// </summary>
        private SmartFox sfs;

        #region Xu ly Event he thong
        /// <summary>
        /// Keeps PlayerCash in step with the server-side user variable. Updates for other users are
        /// ignored. Only the code "KMK" reads UserCash, and any other currencyCode reads
        /// UserCash_S.
        /// </summary>
        private void OnUserVarsUpdate(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];

            if (sfs.MySelf != user) return;

            if (currencyCode == "KMK")
                PlayerCash = sfs.MySelf.GetVariable("UserCash").GetDoubleValue();
            else
                PlayerCash = sfs.MySelf.GetVariable("UserCash_S").GetDoubleValue();
        }

        /// <summary>
        /// Every extension response ends the waiting indicator first, including the one
        /// GetRank_OnClick starts. A false status shows the server message, except for
        /// TAIXIU_DAT_CUOC, whose failures are dropped silently; nothing further runs for failed
        /// commands.
        /// </summary>
        private void ResponseReceived(BaseEvent evt)
        {
            Waiting.Stop();

            string cmd = (string)evt.Params["cmd"];

            ISFSObject pars = (SFSObject)evt.Params["params"];

            bool result = pars.GetBool("status");

            if (!result)
            {
                string resultString = pars.GetUtfString("message");
                switch (cmd)
                {
                    case "TAIXIU_DAT_CUOC":
                        break;
                    default:
                        StartCoroutine(Commons.ShowMessage(resultString, new Vector3(0, 0)));
                        break;
                }

                return;
            }

            // Run as a coroutine so that a command arriving before the game snapshot can wait
            // without blocking the event pump.
            StartCoroutine(DoCommand(cmd, pars));
        }

        /// <summary>
        /// SmartFox events queued by the client are dispatched only here, so handlers run on
        /// Unity's main thread at the physics step rate. Nothing is processed until Show sets sfs.
        /// </summary>
        private void FixedUpdate()
        {
            if(sfs!=null)
                sfs.ProcessEvents();
        }

        #endregion

        #region xu ly Command tu he thong
        /// <summary>
        /// Dispatches successful commands. TAIXIU_GAME_STATE is applied immediately because it is
        /// the snapshot that sets isLoadGameDone. Every other command polls once per frame until
        /// the snapshot has loaded, so round events received during the initial load are applied
        /// after it in arrival order. Unlisted command names are ignored.
        /// </summary>
        IEnumerator DoCommand(string cmd, ISFSObject pars)
        {
            if (cmd == "TAIXIU_GAME_STATE")
            {
                LoadCurrentGame(pars);
                yield break;
            }

            while (!isLoadGameDone)
                yield return null;

            switch (cmd)
            {
                case "TAIXIU_GAME_WAITING":
                    GameWaiting(pars);
                    break;
                case "TAIXIU_GAME_STOP":
                    GameStop();
                    break;
                case "TAIXIU_GAME_START":
                    GameStart(pars);
                    break;
                case "TAIXIU_GAME_FINISH":
                    GameFinished(pars);
                    break;
                case "TAIXIU_GAME_GOLD_BAG":
                    GameGoldBag(pars);
                    break;
                case "TAIXIU_DAT_CUOC":
                    PlayerDatCuoc(pars);
                    break;
                case "TAIXIU_TOP_WINNER":
                    GetTopWinner(pars);
                    break;
            }
        }

        /// <summary>
        /// Starts the waiting phase. Passing timeWaiting as both total and remaining starts the
        /// timer dial full. The phase message is shown only while the panel is open.
        /// </summary>
        private void GameWaiting(ISFSObject pars)
        {
            _gameState = GameState.CHO_CHOI;
            _timeCountDown = pars.GetFloat("timeWaiting");

            if (_isActived)
                PublicMessage("Chờ chơi");

            if (cTimeCountDown != null) StopCoroutine(cTimeCountDown);
            cTimeCountDown = StartCoroutine(TimeCountDown(_timeCountDown, _timeCountDown));
        }

        /// <summary>
        /// Clears all stakes and totals and puts the cover back over hidden dice. txtStop is
        /// switched on, but PhapPhongEffect hides it again at its end, so it stays visible only
        /// while the state remains KET_THUC and the panel is active.
        /// </summary>
        private void GameStop()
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

            txtStop.gameObject.SetActive(true);

            StartCoroutine(PhapPhongEffect(txtStop.gameObject, false));
        }

        /// <summary>
        /// Opens betting for a new round. It zeroes the player's stakes and the round totals,
        /// re-covers the dice and restarts the countdown from full, mirroring GameWaiting's timer
        /// handling.
        /// </summary>
        private void GameStart(ISFSObject pars)
        {
            _gameState = GameState.DAT_CUOC;
            _timeCountDown = pars.GetFloat("timeWaiting");
            _gameState = GameState.DAT_CUOC;

            if (_isActived)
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

            if (cTimeCountDown != null) StopCoroutine(cTimeCountDown);
            cTimeCountDown = StartCoroutine(TimeCountDown(_timeCountDown, _timeCountDown));
        }

        /// <summary>
        /// Stopping the countdown here keeps it from overwriting txtTimer, which ShowResult reuses
        /// to display the dice total.
        /// </summary>
        private void GameFinished(ISFSObject pars)
        {
            _gameState = GameState.KET_THUC;
            btnHuyCuoc.gameObject.SetActive(false);
            if (cTimeCountDown != null) StopCoroutine(cTimeCountDown);
            StartCoroutine(ShowResult(pars));
        }

        /// <summary>
        /// The server can resend the stake list with the jackpot, so the list ActiveBetButton
        /// filters may change between rounds.
        /// </summary>
        private void GameGoldBag(ISFSObject pars)
        {
            GoldBagCash = pars.GetDouble("goldBag");
            _gameBetList = pars.GetDoubleArray("betCashList").ToList();
        }

        private void GetTopWinner(ISFSObject pars)
        {
            ISFSArray listUserAffect = pars.GetSFSArray("userAffect");

            rankPanel.Show(listUserAffect);
        }

        /// <summary>
        /// Rebuilds the whole view from a server snapshot. isLoadGameDone is cleared for the
        /// duration so that any queued DoCommand calls keep waiting, and it is set again only at
        /// the very end.
        /// </summary>
        private void LoadCurrentGame(ISFSObject pars)
        {
            isLoadGameDone = false;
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

            currencyCode = pars.GetUtfString("currencyCode");
            // currencyCode is fixed here from the snapshot, and OnUserVarsUpdate uses the same
            // rule afterwards.
            PlayerCash = sfs.MySelf.GetVariable(currencyCode == "KMK" ? "UserCash" : "UserCash_S").GetDoubleValue();

            _gameBetList = pars.GetDoubleArray("betCashList").ToList();

            GoldBagCash = pars.GetDouble("goldBag");

            XiuTotalCash = pars.GetDouble("xiuTotalCash");
            TaiTotalCash = pars.GetDouble("taiTotalCash");

            XiuTotalUser = pars.GetInt("xiuTotalUser");
            TaiTotalUser = pars.GetInt("taiTotalUser");
            

            // Read now but acted on only after the phase-specific setup, so a stopped game ends
            // with GameStop's reset applied last.
            eGameStop gameStop = (eGameStop)pars.GetInt("gameStop");

            

            ISFSArray historyList = pars.GetSFSArray("historyList");

            for (int i = panelHistoryDetail.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(panelHistoryDetail.transform.GetChild(i).gameObject);
            }

            // Keeps only the newest 16 history entries. For example, with 20 entries the loop
            // starts at index 4 and builds entries 4 to 19 in order, so the newest ends up as the
            // last child.
            for (int i = (historyList.Count > 16) ? historyList.Count - 16 : 0; i < historyList.Count; i++)
            {
                ISFSObject history = historyList.GetSFSObject(i);

                int phienID = history.GetInt("phienID");

                string thoiGian = history.GetUtfString("thoiGian");

                string result = history.GetUtfString("result");

                GameObject historyObj = Instantiate(Resources.Load("Prefaps/TaiXiuMini/btnHistory")) as GameObject;
                historyObj.transform.SetParent(panelHistoryDetail.transform);
                historyObj.transform.localScale = new Vector3(1, 1);
                TaiXiuMiniHistory taiXiuHistory = historyObj.GetComponent<TaiXiuMiniHistory>();
                taiXiuHistory.Init(phienID, thoiGian, result, historyDetailManager);
            }

            // The countdown is restored with timeWaiting as the total and timeRemain as what is
            // left, so a player joining mid-phase sees a partly drained dial.
            _gameState = (GameState)pars.GetInt("gameState");

            if (_gameState == GameState.CHO_CHOI)
            {
                _timeCountDown = pars.GetFloat("timeRemain");
                float tCountDown = pars.GetFloat("timeWaiting");

                PublicMessage("Đang chờ chơi");
                if (cTimeCountDown != null) StopCoroutine(cTimeCountDown);
                cTimeCountDown = StartCoroutine(TimeCountDown(tCountDown, _timeCountDown));
            }
            else if (_gameState == GameState.DAT_CUOC)
            {
                _timeCountDown = pars.GetFloat("timeRemain");
                float tCountDown = pars.GetFloat("timeWaiting");

                PublicMessage("Đang đặt cược");
                if (cTimeCountDown != null) StopCoroutine(cTimeCountDown);
                cTimeCountDown = StartCoroutine(TimeCountDown(tCountDown, _timeCountDown));

                // Restores the player's own stakes only when the snapshot carries them, and shows
                // the cancel button if either stake is positive.
                if (pars.ContainsKey("taiBetCash"))
                    TaiUserBetCash = pars.GetDouble("taiBetCash");
                else
                    TaiUserBetCash = 0;

                if (pars.ContainsKey("xiuBetCash"))
                    XiuUserBetCash = pars.GetDouble("xiuBetCash");
                else
                    XiuUserBetCash = 0;

                if (TaiUserBetCash > 0 || XiuUserBetCash > 0)
                {
                    btnHuyCuoc.gameObject.SetActive(true);
                }
                else
                {
                    btnHuyCuoc.gameObject.SetActive(false);
                }
            }
            else if (_gameState == GameState.KET_THUC)
            {
                // With no live reveal to replay, the finished state is rebuilt from the newest
                // history entry, the last child, by showing its three dice without the cover
                // animation.
                if (panelHistoryDetail.transform.childCount > 0)
                {
                    TaiXiuMiniHistory taiXiuHistory = panelHistoryDetail.transform.GetChild(panelHistoryDetail.transform.childCount - 1).GetComponent<TaiXiuMiniHistory>();

                    int dice1 = taiXiuHistory.ketQua[0];
                    int dice2 = taiXiuHistory.ketQua[1];
                    int dice3 = taiXiuHistory.ketQua[2];

                    batTaiXiu.transform.GetChild(0).gameObject.SetActive(true);
                    batTaiXiu.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice1);
                    batTaiXiu.transform.GetChild(1).gameObject.SetActive(true);
                    batTaiXiu.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice2);
                    batTaiXiu.transform.GetChild(2).gameObject.SetActive(true);
                    batTaiXiu.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice3);
                    GameObject bat = batTaiXiu.transform.GetChild(3).gameObject;
                    bat.gameObject.SetActive(false);

                    int diemSoTong = dice1 + dice2 + dice3;

                    // The same threshold as ShowResult: a total of 10 or less selects imgXiu and
                    // 11 or more selects imgTai.
                    Image imgTaiXiu = (diemSoTong <= 10) ? imgXiu : imgTai;

                    if (diemSoTong <= 10)
                        txtTimer.color = new Color32(246, 255, 99, 255);
                    else
                        txtTimer.color = new Color32(225, 21, 13, 255);

                    txtTimer.text = diemSoTong.ToString();

                    StartCoroutine(PhapPhongEffect(imgTaiXiu.gameObject));
                    StartCoroutine(PhapPhongEffect(txtTimer.gameObject));
                }

            }

            if (gameStop == eGameStop.STOPED)
            {
                GameStop();
            }

            isLoadGameDone = true;
        }
        #endregion

        /// <summary>
        /// Sends the index chosen in betPanel, not an amount. The filtered list shown there is a
        /// prefix of _gameBetList, so the index lines up with the server's list. The bet takes
        /// effect only when the TAIXIU_DAT_CUOC echo reaches PlayerDatCuoc.
        /// </summary>
        void BetXiu_OnClick()
        {
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutInt("kieuCuoc", (int)CuocType.XIU);
            pars.PutInt("mucCuoc", betPanel.SelectedIndex);

            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("TAIXIU_DAT_CUOC", pars));
        }

        void BetTai_OnClick()
        {
            ISFSObject pars = SFSObject.NewInstance();
            pars.PutInt("kieuCuoc", (int)CuocType.TAI);
            pars.PutInt("mucCuoc", betPanel.SelectedIndex);

            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("TAIXIU_DAT_CUOC", pars));
        }

        /// <summary>
        /// Opens the stake picker for one side during betting. Outside the default zone and the
        /// Lobby room, the room's roomMinCash is held back. The stake already placed on the
        /// opposite side is also subtracted. For example, with a cash of 10000, roomMinCash 2000
        /// and a XIU stake of 3000, choosing "TAI" leaves 5000, and the list {1000, 5000, 10000} is
        /// cut to {1000, 5000}.
        /// </summary>
        public void ActiveBetButton(string cmd)
        {
            if (_gameState != GameState.DAT_CUOC)
                return;

            double playerCash = PlayerCash;

            if (sfs.CurrentZone != Config.SFS_DEFAULT_ZONE && sfs.LastJoinedRoom.Name != "Lobby")
            {
                if (!sfs.LastJoinedRoom.ContainsVariable("roomMinCash"))
                {
                    Hide();
                    ModalPanel.Instance().Show("Có lỗi xảy ra!!!");
                    return;
                }

                double roomMinCash = sfs.LastJoinedRoom.GetVariable("roomMinCash").GetDoubleValue();

                playerCash = playerCash - roomMinCash;
            }


            if (cmd == "TAI")
                playerCash = playerCash - XiuUserBetCash;
            else
                playerCash = playerCash - TaiUserBetCash;

            List<double> filterBetList = new List<double>();

            // Stops at the first amount above the available cash, so it relies on _gameBetList
            // being in ascending order.
            for (int i = 0; i < _gameBetList.Count; i++)
            {
                if (_gameBetList[i] <= playerCash)
                    filterBetList.Add(_gameBetList[i]);
                else
                    break;
            }

            // With no affordable stake the whole panel is hidden and a modal is shown instead of
            // an empty picker.
            if (filterBetList.Count == 0)
            {
                Hide();
                ModalPanel.Instance().Show("Bạn không đủ KRAO để chơi tài xỉu!!!");
                return;
            }


            if (cmd == "TAI")
                betPanel.Show(filterBetList, BetTai_OnClick);
            else
                betPanel.Show(filterBetList, BetXiu_OnClick);
        }

        /// <summary>
        /// Sends one request per side that has a positive stake, with mucCuoc -1, so cancelling
        /// both sides sends two requests. The local stakes change only when the server's echoes
        /// arrive.
        /// </summary>
        public void HuyCuoc_OnClick()
        {
            if (TaiUserBetCash <= 0 && XiuUserBetCash <= 0)
                return;

            if (TaiUserBetCash > 0)
            {
                ISFSObject pars = SFSObject.NewInstance();
                pars.PutInt("kieuCuoc", (int)CuocType.TAI);
                pars.PutInt("mucCuoc", -1);

                SmartFox sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("TAIXIU_DAT_CUOC", pars));
            }


            if (XiuUserBetCash > 0)
            {
                ISFSObject pars = SFSObject.NewInstance();
                pars.PutInt("kieuCuoc", (int)CuocType.XIU);
                pars.PutInt("mucCuoc", -1);

                SmartFox sfs = ConnectionManager.Connection;
                sfs.Send(new ExtensionRequest("TAIXIU_DAT_CUOC", pars));
            }
        }

        /// <summary>
        /// Starts the waiting indicator; ResponseReceived stops it on the reply, and GetTopWinner
        /// then fills rankPanel.
        /// </summary>
        public void GetRank_OnClick()
        {
            ISFSObject pars = SFSObject.NewInstance();
            SmartFox sfs = ConnectionManager.Connection;
            sfs.Send(new ExtensionRequest("TAIXIU_TOP_WINNER", pars));

            Waiting.Start();
        }

        /// <summary>
        /// Removing each listener before adding it keeps repeated Show calls from registering the
        /// handlers twice. The panel scale starts at zero and grows to one over 0.3 seconds.
        /// _isActived is set only after TAIXIU_ACTIVED is sent, and the reply is handled no earlier
        /// than a later FixedUpdate.
        /// </summary>
        public void Show()
        {
            sfs = ConnectionManager.Connection;
            sfs.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
            sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            taiXiuMiniPanel.transform.localScale = Vector3.zero;
            gameObject.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToLocalPos(taiXiuMiniPanel.gameObject, taiXiuMiniPanel.transform.localPosition, Vector3.one, 0.3f));


            ISFSObject pars = SFSObject.NewInstance();
            sfs.Send(new ExtensionRequest("TAIXIU_ACTIVED", pars));

            _isActived = true;
        }

        public void Hide()
        {
            StartCoroutine(hide());
        }

        /// <summary>
        /// Clearing _isActived first ends any running countdown and result pulses on their next
        /// frame. The 0.4 second wait lets the 0.3 second shrink finish before the root is scaled
        /// to zero. The event listeners stay registered.
        /// </summary>
        IEnumerator hide()
        {
            _isActived = false;

            if (sfs != null)
            {
                ISFSObject pars = new SFSObject();
                sfs.Send(new ExtensionRequest("TAIXIU_DISACTIVED", pars));
            }

            StartCoroutine(Commons.MoveObjectToLocalPos(taiXiuMiniPanel.gameObject, taiXiuMiniPanel.transform.localPosition, Vector3.zero, 0.3f));

            yield return new WaitForSeconds(0.4f);
            gameObject.transform.localScale = Vector3.zero;
        }


        #region Hàm xử lý sự kiện trên giao diện
        /// <summary>
        /// Every bettor's echo updates the round totals, but only the echo for the player's own
        /// name changes their stake and the cancel button. A cancel echo with a betCash of 0 for a
        /// side hides the button once neither side has a positive stake.
        /// </summary>
        void PlayerDatCuoc(ISFSObject pars)
        {
            string userName = pars.GetUtfString("userName");

            if (sfs.MySelf.Name == userName)
            {
                CuocType cuocType = (CuocType)pars.GetInt("kieuCuoc");
                double cuocCash = pars.GetDouble("betCash");

                if (cuocType == CuocType.TAI)
                    TaiUserBetCash = cuocCash;
                else
                    XiuUserBetCash = cuocCash;

                if (TaiUserBetCash > 0 || XiuUserBetCash > 0)
                {
                    btnHuyCuoc.gameObject.SetActive(true);
                }
                else
                {
                    btnHuyCuoc.gameObject.SetActive(false);
                }
            }

            TaiTotalCash = pars.GetDouble("taiTotalCash");
            XiuTotalCash = pars.GetDouble("xiuTotalCash");

            TaiTotalUser = pars.GetInt("taiTotalUser");
            XiuTotalUser = pars.GetInt("xiuTotalUser");
        }

        /// <summary>
        /// Plays the reveal and records the round. The first three characters of result are read as
        /// digits, so "245" gives dice 2, 4 and 5, a total of 11 and the imgTai highlight.
        /// </summary>
        IEnumerator ShowResult(ISFSObject pars)
        {
            int phienID = pars.GetInt("phienID");

            string thoiGian = pars.GetUtfString("thoiGian");

            string ketQua = pars.GetUtfString("result");

            List<int> _ketQua = new List<int>() { (int)char.GetNumericValue(ketQua[0]),
                                                    (int)char.GetNumericValue(ketQua[1]),
                                                    (int)char.GetNumericValue(ketQua[2])};

            int dice1 = _ketQua[0];
            int dice2 = _ketQua[1];
            int dice3 = _ketQua[2];

            GameObject bat = batTaiXiu.transform.GetChild(3).gameObject;
            bat.gameObject.SetActive(true);
            Vector3 orgPos = bat.transform.localPosition;
            Vector3 newPos = new Vector3(orgPos.x, orgPos.y + 40f, orgPos.z);
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, new Vector3(1.2f, 1.2f, 1.2f), 0.5f));

            // Rocks the cover 5 degrees per frame. The first pass swings 0 to -20 and then up to
            // +20, and each later pass swings +20 to -20 and back to +20. After the six passes,
            // the loop below brings it from 20 back to 0 in four frames, so the cover ends
            // unrotated.
            bool isLeft = false;
            int rot = 0;
            for (int i = 0; i < 6; i++)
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
                            isLeft = true;
                    }
                    yield return null;
                }
            }

            while (true)
            {
                rot -= 5;
                bat.transform.Rotate(0, 0, -5);
                if (rot <= 0)
                    break;
                yield return null;
            }

            newPos = new Vector3(orgPos.x, orgPos.y + 80f, orgPos.z);
            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, new Vector3(1.4f, 1.4f, 1.4f), 0.3f));

            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, orgPos, Vector3.one, 0.3f));

            batTaiXiu.transform.GetChild(0).gameObject.SetActive(true); //dice 1
            batTaiXiu.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice1);

            batTaiXiu.transform.GetChild(1).gameObject.SetActive(true); //dice 2
            batTaiXiu.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice2);

            batTaiXiu.transform.GetChild(2).gameObject.SetActive(true); //dice 3
            batTaiXiu.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/TaiXiu/dice" + dice3);

            newPos = new Vector3(orgPos.x, orgPos.y + 100f, orgPos.z);

            yield return StartCoroutine(Commons.MoveObjectToLocalPos(bat, newPos, Vector3.one, 1f, false));

            // Keeps the history at 16 entries by dropping the oldest, the first child, before the
            // new entry is appended as the last child.
            if (panelHistoryDetail.transform.childCount >= 16)
            {
                Destroy(panelHistoryDetail.transform.GetChild(0).gameObject);
            }

            GameObject historyObj = Instantiate(Resources.Load("Prefaps/TaiXiuMini/btnHistory")) as GameObject;
            historyObj.transform.SetParent(panelHistoryDetail.transform);
            historyObj.transform.localScale = new Vector3(1, 1);
            TaiXiuMiniHistory history = historyObj.GetComponent<TaiXiuMiniHistory>();
            history.Init(phienID, thoiGian, ketQua, historyDetailManager);
            bat.gameObject.SetActive(false);
            bat.transform.localPosition = orgPos;

            int diemSoTong = dice1 + dice2 + dice3;

            Image imgTaiXiu = (diemSoTong <= 10) ? imgXiu : imgTai;

            if (diemSoTong <= 10)
                txtTimer.color = new Color32(246, 255, 99, 255);
            else
                txtTimer.color = new Color32(225, 21, 13, 255);

            txtTimer.text = diemSoTong.ToString();
            // Positive amounts show a gain effect, negative ones a loss effect, and zero shows
            // nothing.
            double cashAffect = pars.GetDouble("userCashAffect");
            StartCoroutine(_ShowCashAffect(cashAffect));

            StartCoroutine(PhapPhongEffect(imgTaiXiu.gameObject));
            StartCoroutine(PhapPhongEffect(txtTimer.gameObject));

            // Holds the cover's reset until the next phase begins; the position is restored once
            // more in case it changed meanwhile.
            while (_gameState == GameState.KET_THUC)
                yield return null;

            bat.transform.localPosition = orgPos;
        }

        /// <summary>
        /// Counts down by frame time while the panel is open and redraws the text and the dial each
        /// frame. A remainder in (-1, 0] is clamped to 0, so the last frame reads "0": for example,
        /// 0.3 left with a 0.5 second frame gives -0.2, which is shown as 0 and ends the loop.
        /// </summary>
        IEnumerator TimeCountDown(float tTotal, float tRemain)
        {
            txtTimer.color = Color.white;

            while (tRemain > 0 && _isActived)
            {
                tRemain -= Time.deltaTime;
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
        /// Pulses an object between scale 1.2 and 1, taking 0.5 seconds each way, while the round
        /// stays finished and the panel is open. It then restores scale 1 and sets visibility from
        /// isActive. If the loop condition is already false, it does this within the calling frame.
        /// </summary>
        IEnumerator PhapPhongEffect(GameObject g, bool isActive = true)
        {
            bool isScaleUp = true;

            while (_gameState == GameState.KET_THUC && _isActived)
            {
                if (isScaleUp)
                {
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

        private void reset()
        {
            sfs.RemoveAllEventListeners();
        }

        #endregion

        #region PublicMessage

        public GameObject msgBox;
        Coroutine cMessage = null;

        public TextRunnerLoop msgText;

        private string currencyCode = "";

        /// <summary>
        /// Each new message stops the previous message's coroutine, so a later message cuts the
        /// earlier one's 3 second display short.
        /// </summary>
        public void PublicMessage(string msg)
        {
            if (cMessage != null)
                StopCoroutine(cMessage);

            cMessage = StartCoroutine(_ShowMessage(msg, 3.0f));
        }

        /// <summary>
        /// Spawns floating text at the center of the dice area under the object tagged
        /// MiniMessageManager. The text starts 10 units higher and moves up 40 more over 2 seconds.
        /// N0 formatting groups digits with no decimals, and a negative value keeps its own minus
        /// sign.
        /// </summary>
        IEnumerator _ShowCashAffect(double cashAffect)
        {
            if (cashAffect == 0)
                yield break;

            GameObject g;
            if (cashAffect > 0)
            {
                g = Instantiate(Resources.Load("Prefaps/GameEffect/" + "WonCash")) as GameObject;
                g.GetComponent<Text>().text = string.Format("+{0:N0}", cashAffect);
            }
            else
            {
                g = Instantiate(Resources.Load("Prefaps/GameEffect/" + "LoseCash")) as GameObject;
                g.GetComponent<Text>().text = string.Format("{0:N0}", cashAffect);
            }

            g.transform.position = Commons.CenterPosOfRectTransform(batTaiXiu.GetComponent<RectTransform>());
            GameObject messageManager = GameObject.FindGameObjectWithTag("MiniMessageManager");
            g.transform.SetParent(messageManager.transform);
            g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10);
            Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40);
            g.transform.localScale = new Vector3(1, 1, 1);

            StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2, true, true, 2));
        }

        /// <summary>
        /// Opens the message box horizontally from scale x 0 to 1, waits delay seconds, then
        /// collapses it back to x 0. Each step takes 0.3 seconds.
        /// </summary>
        IEnumerator _ShowMessage(string msg, float delay)
        {
            msgBox.transform.GetComponentInChildren<Text>().text = msg;
            msgBox.transform.localScale = new Vector3(0f, 1f, 1f);
            StartCoroutine(Commons.MoveObjectToLocalPos(msgBox, msgBox.transform.localPosition, Vector3.one, 0.3f));

            yield return new WaitForSeconds(delay);

            StartCoroutine(Commons.MoveObjectToLocalPos(msgBox, msgBox.transform.localPosition, new Vector3(0f, 1f, 1f), 0.3f));
        }
        #endregion

        #region code expert
        public BetManager betPanel;
        public TaiXiuMiniRank rankPanel;
        public HistoryDetailManager historyDetailManager;


        private AudioSource mainAudioSource;

        /// <summary>
        /// Gate used by DoCommand. It is cleared and set only by LoadCurrentGame, so no round
        /// command is applied before the first snapshot.
        /// </summary>
        private bool isLoadGameDone = false;
        private Coroutine cGameStop;


        /// <summary>
        /// True between Show and Hide. It gates phase messages and keeps the countdown and pulse
        /// loops running.
        /// </summary>
        private bool _isActived = false;
        #endregion
    }
}
