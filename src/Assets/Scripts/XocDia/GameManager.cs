/*
 * Runs a Xóc đĩa table scene from SmartFox events. Awake attaches the handlers to the shared
 * connection and sends PLAYER_ENTER_ROOM, FixedUpdate pumps the connection's events, and each
 * successful extension response becomes a DoCommand coroutine. A GAME_STATE snapshot is applied at
 * once, while every other command waits until a snapshot has filled the seats, so bets and results
 * never land on empty seats. The local player sits in seat 0, and others take the following seats.
 * All three leave paths remove every listener on the connection before changing scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Syrevia.XocDia
{
    // Bàn Xóc đĩa: giữ trạng thái ván, các mức cược, cược của từng ghế và nhà cái
    // mà ButtonManager đọc, theo các lệnh server trả về.
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// LoadCurrentGame labels the first four of these from betCashList, so both need at least
        /// four entries.
        /// </summary>
        public GameObject[] _btnMucCuoc;
        public int _userBetType;
        public GameState _gameState;
        /// <summary>
        /// Seat 0 is the local player. The rest are filled in the order players are listed or
        /// arrive.
        /// </summary>
        public Player[] _players;
        public List<double> _userBetCashList;
        /// <summary>
        /// The banker's PlayerID. A value of 0 or less means nobody holds the bank.
        /// </summary>
        public int _playerLamCaiID;
        public Image[] _imgKetQua;
        public GameObject _playerChatAnim;

        SmartFox sfs;
        private ModalPanel modalPanel;
        private AudioSource mainAudioSource;
        /// <summary>
        /// Set by the first GAME_STATE snapshot. DoCommand holds every other command until then,
        /// and nothing clears it afterwards.
        /// </summary>
        private bool isLoadGameDone;

        private void Awake()
        {
            // Keeps frames running while the app is unfocused, so FixedUpdate still pumps network
            // events.
            Application.runInBackground = true;
            Waiting.Start();
            // Without a live connection the scene returns to Login and skips all setup. sfs then
            // stays null, which FixedUpdate checks.
            if (ConnectionManager.IsInitialized)
            {
                this.sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }

            // These handlers stay on the shared connection until reset removes every listener.
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
            sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
            sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            // The room's currency code is copied to every seat, occupied or not, before any seat
            // is filled.
            string currencyCode = sfs.LastJoinedRoom.GetVariable("currencyCode").GetStringValue();
            for (int i = 0; i < _players.Length; i++)
            {
                _players[i].CurrencyCode = currencyCode;
            }

            this.modalPanel = ModalPanel.Instance();
            this.modalPanel.isCanvasOverlay = true;
            mainAudioSource = GetComponent<AudioSource>();
            // Sent only after every handler is attached, so no reply can be dispatched before its
            // handler exists.
            sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
        }

        private void ResponseReceived(BaseEvent evt)
        {
            // Any response, even a failed one, clears the waiting indicator that was started in
            // Awake or on a retry.
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            // A false status shows the server's message and drops the command, leaving the table
            // state unchanged.
            if (!pars.GetBool("status"))
            {
                ShowModal(pars.GetUtfString("message"));
                return;
            }
            // Runs as a coroutine, so a command that arrives before the snapshot can wait without
            // blocking the event pump.
            StartCoroutine(DoCommand(cmd, pars));
        }

        private void FixedUpdate()
        {
            if (this.sfs != null)
            {
                this.sfs.ProcessEvents();
            }
        }

        private void OnConnectionLost(BaseEvent evt)
        {
            // The listeners come off first, so nothing on the connection calls into this scene
            // after it unloads.
            reset();
            SceneManager.LoadScene("Login");
        }

        private void OnConnectionResume(BaseEvent evt)
        {
            // After a reconnect the table may have moved on, so a fresh snapshot is requested.
            // DoCommand applies it without waiting.
            sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), this.sfs.LastJoinedRoom));
        }

        private void OnConnectionRetry(BaseEvent evt)
        {
            Waiting.Start();
        }

        void OnPublicMessage(BaseEvent evt)
        {
            string msg = (string)evt.Params["message"];
            // The sender is matched to a seat by user name. A sender with no seat gets a running
            // message at (0, 4) instead of a bubble.
            int playerIndex = Array.FindIndex(_players, p => p.UserName == ((User)evt.Params["sender"]).Name);
            if (playerIndex < 0)
            {
                StartCoroutine(Commons.ShowMessage(msg, new Vector3(0, 4), 3));
                return;
            }
            if (((SFSObject)evt.Params["data"]).GetBool("isIcon"))
            {
                // An icon message is an animator trigger name. The chat-animation child with the
                // seat's index plays it, so those children must follow seat order.
                _playerChatAnim.transform.GetChild(playerIndex).GetComponent<Animator>().SetTrigger(msg);
            }
            else
            {
                StartCoroutine(Commons.ShowChat(msg, _players[playerIndex].gameObject));
            }
        }

        void OnUserEnterRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            // Starts at 1 because seat 0 belongs to the local player. A user who arrives when
            // every seat is taken is not shown.
            for (int i = 1; i < _players.Length; i++)
            {
                if (!_players[i].IsActive())
                {
                    _players[i].SetActive(true);
                    _players[i].SetPlayerInfo(user, true);
                    _players[i].PlayerID = user.PlayerId;
                    break;
                }
            }
        }

        void OnUserExitRoom(BaseEvent evt)
        {
            User user = (User)evt.Params["user"];
            // This is reached only when we leave without PlayerLeaveRoom, because that method
            // removes every listener before it sends its request.
            if (user == sfs.MySelf)
            {
                StartCoroutine(ForceLeaveRoom());
                return;
            }
            for (int i = 1; i < _players.Length; i++)
            {
                // Every seat with this name is cleared, not only the first.
                if (_players[i].UserName == user.Name)
                {
                    _players[i].Leave();
                }
            }
        }

        IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            // GAME_STATE skips the wait, because it is what sets isLoadGameDone.
            if (cmd == "GAME_STATE")
            {
                LoadCurrentGame(pars);
                yield break;
            }
            // The flag is checked once per frame, so a held command runs one frame after the
            // snapshot loads.
            while (!isLoadGameDone)
            {
                yield return null;
            }
            // Any command not listed here is ignored.
            switch (cmd)
            {
                case "GAME_START":
                    GameStart();
                    break;
                case "GAME_FINISH":
                    GameFinished(pars);
                    break;
                case "PLAYER_DAT_CUOC":
                case "PLAYER_HUY_CUOC":
                case "PLAYER_DAT_LAI_CUOC":
                case "PLAYER_DAT_GAP_DOI":
                    PlayerDatCuoc(pars);
                    break;
                case "PLAYER_LAM_CAI":
                case "PLAYER_HUY_LAM_CAI":
                    SetLamCai(pars.GetInt("playerLamCaiID"));
                    break;
            }
        }

        void LoadCurrentGame(SFSObject pars)
        {
            // The int is cast straight to the enum, so the server's values must follow its order:
            // 0 is CHUA_CHOI and 1 is DANG_CHOI.
            _gameState = (GameState)pars.GetInt("gameState");
            _userBetCashList = pars.GetDoubleArray("betCashList").ToList();
            for (int i = 0; i < 4; i++)
            {
                // Example: 1000, 5000, 10000 and 50000 become "1K", "5K", "10K" and "50K".
                _btnMucCuoc[i].GetComponentInChildren<Text>().text = Commons.GetFriendlyNumber(_userBetCashList[i]);
            }
            QuickSMS.number = pars.GetUtfString("smsNumber");
            QuickSMS.content = pars.GetUtfString("smsContent");

            // ghế 0 là mình, người khác ngồi các ghế tiếp theo
            ISFSArray playerInGame = pars.GetSFSArray("playerInGame");
            int seat = 1;
            for (int i = 0; i < playerInGame.Count; i++)
            {
                ISFSObject p = playerInGame.GetSFSObject(i);
                Player player = _players[p.GetUtfString("userName") == sfs.MySelf.Name ? 0 : seat++];
                player.SetActive(true);
                player.SetPlayerInfo(p.GetUtfString("userID"), p.GetUtfString("userName"), p.GetUtfString("displayName"), p.GetDouble("userCash"),
                    p.GetUtfString("userAvatar"), p.GetInt("sex"), p.GetInt("vipID"), p.GetDouble("star"), true);
                player.PlayerID = p.GetInt("playerID");
                SetBetList(player, p.GetDoubleArray("betList"));
            }
            // Seats beyond the snapshot's players are cleared, so occupants left over from before
            // a reconnect disappear.
            for (int i = seat; i < _players.Length; i++)
            {
                if (_players[i].IsActive())
                {
                    _players[i].Leave();
                }
            }
            // Runs after every seat has its PlayerID, because SetLamCai matches seats by PlayerID.
            SetLamCai(pars.GetInt("playerLamCaiID"));
            isLoadGameDone = true;
        }

        void GameStart()
        {
            _gameState = GameState.DANG_CHOI;
            for (int i = 0; i < _players.Length; i++)
            {
                // Last round's bets are cleared and the result coins stay hidden until
                // GAME_FINISH.
                _players[i].playerBetList.Clear();
            }
            for (int i = 0; i < _imgKetQua.Length; i++)
            {
                _imgKetQua[i].gameObject.SetActive(false);
            }
            StartCoroutine(Commons.ShowMessage("Bắt đầu đặt cược", new Vector3(0, 4), 3));
            Commons.SoundPlay(Audios.AUDIO_XOC_DIA, mainAudioSource);
        }

        // result: mặt của 4 đồng xu, '1' là sấp (đỏ); userAffect: tiền thắng thua của từng người
        void GameFinished(SFSObject pars)
        {
            _gameState = GameState.CHUA_CHOI;
            string ketQua = pars.GetUtfString("result");
            for (int i = 0; i < _imgKetQua.Length; i++)
            {
                // Each image takes the result character at the same index, so the string needs at
                // least as many characters as there are images.
                _imgKetQua[i].sprite = Resources.Load<Sprite>(ketQua[i] == '1' ? "Sprites/XocDia/DongXuSap" : "Sprites/XocDia/DongXuNgua");
                _imgKetQua[i].gameObject.SetActive(true);
            }
            Commons.SoundPlay(Audios.AUDIO_MO_BAT, mainAudioSource);

            ISFSArray userAffect = pars.GetSFSArray("userAffect");
            for (int i = 0; i < userAffect.Count; i++)
            {
                ISFSObject affect = userAffect.GetSFSObject(i);
                // Entries for players who are not seated at this table are skipped.
                Player player = GetPlayer(affect.GetInt("playerID"));
                if (player == null)
                {
                    continue;
                }
                double cashAffect = affect.GetDouble("userCashAffect");
                // The balance is taken from the server rather than adding cashAffect locally.
                player.UserCash = affect.GetDouble("userCash");
                player.ShowCashAffect(cashAffect);
                // Only the local player's own win or loss plays a sound. A change of zero plays
                // none.
                if (player == _players[0] && cashAffect != 0)
                {
                    Commons.SoundPlay(cashAffect > 0 ? Audios.AUDIO_WINNER : Audios.AUDIO_LOSE, mainAudioSource);
                }
            }
        }

        // Đặt, hủy, đặt lại, gấp đôi: server trả về tiền còn lại và các lần đặt của người đó trong ván
        void PlayerDatCuoc(SFSObject pars)
        {
            Player player = GetPlayer(pars.GetInt("playerID"));
            if (player == null)
            {
                return;
            }
            player.UserCash = pars.GetDouble("userCash");
            // The server's list replaces the seat's bets whole, so placing, cancelling, repeating
            // and doubling need no local arithmetic.
            SetBetList(player, pars.GetDoubleArray("betList"));
            Commons.SoundPlay(Audios.AUDIO_DAT_TIEN, mainAudioSource);
        }

        void SetBetList(Player player, double[] betList)
        {
            // Rebuilt from scratch, so a shorter list never leaves stale entries.
            player.playerBetList.Clear();
            for (int i = 0; i < betList.Length; i++)
            {
                player.playerBetList.Add(new DatCuoc { BetCash = betList[i] });
            }
        }

        void SetLamCai(int playerLamCaiID)
        {
            _playerLamCaiID = playerLamCaiID;
            for (int i = 0; i < _players.Length; i++)
            {
                // An id of 0 or less clears every marker. A seat reset to -1 by Leave cannot match
                // a positive id.
                _players[i].IsLamCai = playerLamCaiID > 0 && _players[i].PlayerID == playerLamCaiID;
            }
        }

        Player GetPlayer(int playerID)
        {
            // Returns the first seat holding this id, or null when no seat does.
            return Array.Find(_players, p => p.PlayerID == playerID);
        }

        public void PlayerLeaveRoom()
        {
            // The listeners come off before the leave request, so our own exit event does not
            // reach OnUserExitRoom.
            reset();
            sfs.Send(new LeaveRoomRequest());
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        IEnumerator ForceLeaveRoom()
        {
            yield return new WaitForSeconds(3f);
            reset();
            AutoFade.LoadLevel("Syrevia Lobby");
        }

        void reset()
        {
            // Removes every listener on the shared connection, including any that were not added
            // by this scene.
            sfs.RemoveAllEventListeners();
        }

        public void ShowModal(string msg)
        {
            modalPanel.Show(msg, string.Empty, false, "OK");
        }
    }
}
