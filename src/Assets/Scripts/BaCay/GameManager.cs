/*
 * Drives one table of a card game client on Unity and SmartFox: server extension replies come in
 * through ResponseReceived, and most of them are queued and replayed one at a time by
 * DoQueueCommand and DoCommand, but only after LoadCurrentGame has rebuilt the table from a
 * GAME_STATE snapshot. The handlers keep shared seat state in step with the server: _players, with
 * index 0 always the local user, plus the seat numbers _noPlayer, _noPlayerChuong and
 * _totalPlayer, the counters and _gameState. They then toggle buttons, flying-cash effects and the
 * countdown drawn in Update. Button handlers send extension requests back, and leaving is either
 * immediate or registered for the end of the round.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using Syrevia.Utility;
using Syrevia.TaiXiuMini;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace Syrevia.BaCay
{
	public class GameManager : MonoBehaviour {
		public Button _btnReady;
		public Button _btnNguaBai;
		public Button _btnCuoc;
		public Button _btnVaoGa;
		public Button _btnCuocInfo;
		public Text _txtGameCash;
		public Text _txtTableName;
		public Text _txtWaitPlayer;
		public Text _txtTotalGa;
		public Button stilt;
		public Image timeCountDown;
		public Image gaCurrencyCode;
		public Animator _animator;
		public GameObject _playerChatAnim;
		public CuocBienHolder _cuocBienHolder;
		public GameObject _vaoGaHolder;
		public AudioSource mainAudioSource;
		public OnlineGift onlineGift;
		public double GameCash
		{
			get
			{
				return _gameCash;
			}

			set
			{
				_gameCash = value;
			}
		}

		public double TotalGa
		{
			get
			{
				return _totalGa;
			}

			set
			{
				// A zero total is written straight to the label, with no animation, so the label
				// is reset at once when a round starts or the pot is paid out.
				if (value == 0)
				{
					_txtTotalGa.text = "0";
				}
				else
				{
					// Animates from the old total to the new one over 1 second, which is why
					// _totalGa is only overwritten after the coroutine has been started with the
					// old value.
					StartCoroutine(Commons.CurrencyChange(_txtTotalGa, _totalGa, value, 1f, true));
				}
				_totalGa = value;
			}
		}

		// private
		private double _gameCash;
		// default current player
		public Player[] _players;

		public GameState _gameState;

		/// <summary>
		/// Number of seats taking part in the current round. A seat whose NoPlayer is greater than
		/// this is treated as a waiter in OnUserExitRoom, LoadCurrentGame and PlayerLeaveRoom.
		/// </summary>
		public int _totalPlayer;
		public int _totalWaiter;
		public int _noPlayer;
		public int _noPlayerChuong;
		public int _timeWaiting;
		/// <summary>
		/// Seconds left on the countdown. The value -1 marks it as finished, so Update stops
		/// decrementing and redrawing it.
		/// </summary>
		public float _timeRemain;
		private double _totalGa;
		public bool _isBoardClear;
		/// <summary>
		/// Set by RegLeaveOk_OnClick. While true, the next GAME_WAIT_PLAYER or GAME_WAITING makes
		/// the user leave instead of staying for another round.
		/// </summary>
		private bool regLeave;

		// Manager/Popup
		private ModalPanel modalPanel;
		public BetInfo BetInfoManager;
		public BetManager betPanel;
		public TaiXiuMiniManager taiXiuMini;
		// End manager/popup
		private SmartFox sfs;
		private string currencyCode;
		/// <summary>
		/// Gate for DoQueueCommand: queued events are held until a GAME_STATE snapshot has been
		/// applied, so no handler runs against an empty table.
		/// </summary>
		private bool isLoadGameDone;
		/// <summary>
		/// The coroutine of the last dispatched command, awaited before the next one starts so that
		/// GAME_COMPARE animations finish before later events run.
		/// </summary>
		private Coroutine eventProcess;
		private Coroutine waitPlayerProcess;
		/// <summary>
		/// FIFO of server commands waiting to be handled; ResponseReceived appends and
		/// DoQueueCommand removes from the front.
		/// </summary>
		List<QueueEvent> eventList;

		void Awake()
		{
			// Keeps the client running while the app is unfocused, so SmartFox events keep being
			// processed in the background.
			Application.runInBackground = true;

			isLoadGameDone = false;
			Waiting.Start();

			// Without an initialized connection the scene goes back to Login and returns early, so
			// no listeners, queue or currency are set up in that case.
			if (Scripts.Network.ConnectionManager.IsInitialized)
			{
				sfs = Scripts.Network.ConnectionManager.Connection;
			}
			else
			{
				AutoFade.LoadLevel("Login");
				return;
			}
			// Register SmartFox event listeners
			sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
			sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
			sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
			sfs.AddEventListener (SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

			eventList = new List<QueueEvent>();
			
			// The queue pump starts before any snapshot arrives, but it idles until
			// LoadCurrentGame sets isLoadGameDone.
			StartCoroutine(DoQueueCommand());

			// The room variable must exist on the last joined room, because GetStringValue is
			// called on its result without a check.
			currencyCode = sfs.LastJoinedRoom.GetVariable ("currencyCode").GetStringValue();

			modalPanel = ModalPanel.Instance ();

			modalPanel.Opacity = 0.2f;
			modalPanel.isCanvasOverlay = true;

			GetUserInfoInGame getUserInfo = GameObject.FindGameObjectWithTag ("UserInfoInGame").GetComponent<GetUserInfoInGame> ();
			getUserInfo.GameName = Config.SFS_ZONE_BA_CAY;
			BetInfoManager.Clear ();

			mainAudioSource = GetComponent<AudioSource>();

			List<AudioSource> audioSourceList = new List<AudioSource>();
			audioSourceList.Add(mainAudioSource);

			SettingDialog.audioSourceList = audioSourceList;

			for (int i = 0; i < this._players.Length; i++) {
				this._players[i].CurrencyCode = this.currencyCode;
			}

			// Only these two codes change the pot currency icon; any other code leaves the sprite
			// set in the scene.
			if (currencyCode == "KMK")
			{
				gaCurrencyCode.sprite = Resources.Load<Sprite>("Sprites/Coins/Krao");
			}
			else if (currencyCode == "KMS")
			{
				gaCurrencyCode.sprite = Resources.Load<Sprite>("Sprites/Coins/Silling");
			}
			// Entering is announced to the server last, after listeners and the queue exist, so
			// any reply is captured.
			PlayerEnterRoom();
		}

		/// <summary>
		/// Drives the countdown only while betting or comparing. The value is clamped to 0 on the
		/// frame it crosses zero, drawn once as 0 in red, and then set to -1 so the timer stops
		/// updating until a handler assigns a new time.
		/// </summary>
		void Update() {
			if ((this._gameState == GameState.DAT_CUOC || this._gameState == GameState.SO_BAI)
				&& this._timeRemain > -1)
			{
				this._timeRemain -= Time.deltaTime;
				// The lower bound keeps the -1 sentinel from being clamped back to 0 and shown
				// again.
				if(this._timeRemain <= 0 && this._timeRemain > -1)
				{
					this._timeRemain = 0;
				}

				Commons.TimerCountDown(timeCountDown, this._timeWaiting, this._timeRemain);

				timeCountDown.GetComponentInChildren<Text>().text = Mathf.Round(this._timeRemain).ToString();
				if (this._timeRemain == 0) {
					this._timeRemain = -1;
					timeCountDown.GetComponentInChildren<Text>().color = new Color32(225, 21, 13, 255);
				}
			}
		}

		/// <summary>
		/// SmartFox queues its events until ProcessEvents is called, so every listener registered
		/// in Awake runs from inside this call on the main thread.
		/// </summary>
		void FixedUpdate()
		{
			if (sfs != null){
				sfs.ProcessEvents();
			}
		}

		# region Handle request
		/// <summary>
		/// Any reply whose status flag is false is dropped without feedback. Messages and
		/// GAME_STATE are handled at once, outside the queue, while every other command waits in
		/// eventList for the ordered replay.
		/// </summary>
		private void ResponseReceived(BaseEvent evt) {
			Waiting.Stop ();
			string cmd = (string)evt.Params ["cmd"];
			SFSObject pars = (SFSObject)evt.Params ["params"];
			if (!pars.GetBool ("status")) {
				return ;
			}
				
			if (cmd == "SYREVIA_MESSAGE") {
				string title = pars.GetUtfString ("title");
				string msg = pars.GetUtfString ("message");
				modalPanel.Show (msg, title, false, "Đóng", null);
			} else if (cmd == "GAME_STATE") {
				// Runs immediately even if queued commands are pending; those commands are then
				// replayed on top of the fresh snapshot.
				LoadCurrentGame (pars);
			} else {
				QueueEvent queueItem = new QueueEvent (cmd, pars);
				eventList.Add (queueItem);
			}
		}

		/// <summary>
		/// Removes every listener before changing scene, so no handler fires against destroyed UI
		/// objects.
		/// </summary>
		private void OnConnectionLost(BaseEvent evt){
			reset ();
			SceneManager.LoadScene("Login");
		}

		/// <summary>
		/// After a resume the table may have changed, so a full GAME_STATE snapshot is requested
		/// from the server rather than a replay of missed events.
		/// </summary>
		private void OnConnectionResume(BaseEvent evt)
		{
			ExtensionRequest request = new ExtensionRequest ("GAME_STATE", new SFSObject (), sfs.LastJoinedRoom);
			sfs.Send (request);
		}

		private void OnConnectionRetry(BaseEvent evt)
		{
			Waiting.Start ();
		}

		/// <summary>
		/// Senders who are not seated, so that GetPlayerIndex returns -1, are shown as a floating
		/// room message. Seated senders get either an animation trigger named by the message text,
		/// when isIcon is set, or a chat bubble for 2 seconds.
		/// </summary>
		private void OnPublicMessage(BaseEvent evt)
		{
			User sender = (User)evt.Params ["sender"];
			string message = (string)evt.Params ["message"];
			SFSObject data = (SFSObject)evt.Params["data"];

			bool isIcon = data.GetBool("isIcon");

			var playerIndex = GetPlayerIndex (sender.Name);
			if (playerIndex < 0) {
				this.PublicMessage(message);
			} else {

				if (isIcon) {
					// Assumes the children of _playerChatAnim are ordered like _players, so child
					// i belongs to seat slot i.
					_playerChatAnim.transform.GetChild (playerIndex).position = Commons.CenterPosOfRectTransform (this._players [playerIndex].imgAvatar.GetComponent<RectTransform> ());
					_playerChatAnim.transform.GetChild (playerIndex).GetComponent<Animator> ().SetTrigger (message);
				} else {
					StartCoroutine(Commons.ShowChat(message, this._players[playerIndex].gameObject, 2));
				}
			}
		}

		/// <summary>
		/// Seats a newcomer as a waiter in the first inactive slot after slot 0, and stops early if
		/// the user already holds a slot.
		/// </summary>
		private void OnUserEnterRoom(BaseEvent evt)
		{
			User user = (User)evt.Params ["user"];
			for (int i = 1; i < this._players.Length; i++) {
				if (this._players [i].UserName == user.Name) {
					break;
				} else if (!this._players [i].IsActive () && GetPlayerIndex (user.Name) < 0) {
					this._players [i].SetActive (true);
					// Tìm vị trí chỗ ngồi mới
					var newNoPlayer = _totalPlayer + 1;
					while (GetPlayerIndex(newNoPlayer) != -1) {
						newNoPlayer++;
					}

					this._players [i].SetPlayerInfo (user, false);
					// A totalBet of -1 and empty cards mark the seat as not in the round, and the
					// betting buttons on the seat are hidden below.
					this._players [i].SetPlayerExtraInfo (newNoPlayer, false, false, -1d, 0d, new List<int>(), false);
					this._players [i].btnCuocBien.gameObject.SetActive (false);
					this._players [i].btnKeCua.gameObject.SetActive (false);
					this._totalWaiter++;
					break;
				}
			}
		}

		/// <summary>
		/// While a round is live (DAT_CUOC, BOC_CAI or SO_BAI), a departing player whose seat
		/// number is at most _totalPlayer keeps the seat until the round ends. Waiters, and anyone
		/// leaving outside those states, are removed and the waiter count drops.
		/// </summary>
		private void OnUserExitRoom(BaseEvent evt)
		{
			User user = (User)evt.Params ["user"];

			if (user != sfs.MySelf) {
				for (int i = 0; i < 4; i++) {
					if (this._players [i].UserName == user.Name) {
						if (this._gameState == GameState.DAT_CUOC
							|| this._gameState == GameState.BOC_CAI
							|| this._gameState == GameState.SO_BAI) {
							if (this._players[i].NoPlayer <= this._totalPlayer) {
								// Is playing
								return;
							}
						} 
						// Is waiter
						this._totalWaiter--;
						this._players[i].Leave ();
					}
				}
			} else {
				// The server removed the local user, so the scene is left after a short delay.
				StartCoroutine (ForceLeaveRoom ());
			}
		}
		# endregion

		/// <summary>
		/// Only detaches listeners; the SmartFox connection itself stays open for the next scene.
		/// </summary>
		private void reset(){
			sfs.RemoveAllEventListeners ();
		}
		/**
		 * ==================
		 * Handle game logic
		 * ==================
		 */
		IEnumerator DoQueueCommand()
		{
			// Dispatches at most one command per frame. Because DoCommand only yields for
			// GAME_COMPARE, that is the only command that holds later ones back while its card
			// animation runs.
			while (true)
			{
				if ((eventList.Count > 0) && isLoadGameDone)
				{
					if(eventProcess != null){
						yield return eventProcess;
					}

					eventProcess = StartCoroutine(DoCommand (eventList [0].Command, eventList [0].Params));
					// The head is removed only after dispatch; ResponseReceived only appends, so
					// the front of the list is stable here.
					eventList.RemoveAt (0);
				}
				yield return null;
			}
		}

		/// <summary>
		/// Maps each queued command name to its handler. Unknown names are ignored, and
		/// PLAYER_EARN_EXP is started as its own coroutine without being awaited, so its delays do
		/// not stall the queue.
		/// </summary>
		IEnumerator DoCommand(string cmd, SFSObject pars)
		{
			switch(cmd){

			case "GAME_WAIT_PLAYER":
				this.GameWaitPlayer ();
				break;

			case "GAME_WAITING":
				this.GameWaiting (pars);
				break;

			case "GAME_START":
				this.GameStart (pars);
				break;

			case "GAME_PICK_FIRST":
				this.GamePickFirst (pars);
				break;

			case "GAME_COMPARE":
				yield return StartCoroutine(GameCompare (pars));
				break;

			case "GAME_FINISH":
				this.GameFinished(pars);
				break;

			case "PLAYER_READY":
				this.PlayerReady(pars);
				break;

			case "PLAYER_VAO_GA":
				this.PlayerVaoGa(pars);
				break;

			case "PLAYER_DAT_CUOC":
				this.PlayerDatCuoc(pars);
				break;

			case "PLAYER_KE_CUA":
				this.PlayerKeCua(pars);
				break;

			case "PLAYER_CUOC_BIEN_REQUEST":
				this.PlayerCuocBienRequest(pars);
				break;

			case "PLAYER_CUOC_BIEN_CONFIRM":
				this.PlayerCuocBienConfirm(pars);
				break;

			case "PLAYER_NGUA_BAI":
				this.PlayerNguaBai(pars);
				break;

			case "PLAYER_UP_BO":
				this.PlayerUpBo(pars);
				break;

			case "PLAYER_EARN_EXP":
				StartCoroutine(this.PlayerEarnExp(pars));
				break;

			case "PLAYER_CHANGE_CASH":
				this.PlayerChangeCash(pars);
				break;

			case "ONLINE_GIFT_START":
				this.OnlineGiftStart(pars);
				break;

			case "PLAYER_CHANGE_STATE":
				UserFriends.UpdateFriendState (pars.GetUtfString ("userId"), pars.GetInt ("state"));
				break;

			case "FRIEND_REQUEST_NOTIFY":
				UserFriends.AddFriendRequest (
					pars.GetUtfString ("userId"),
					pars.GetUtfString ("username"),
					pars.GetUtfString ("displayName"),
					pars.GetFloat ("star"),
					pars.GetUtfString ("avatar"),
					pars.GetInt ("state"));
				break;

			case "USER_RELATIONSHIP_UPDATE":
				UserFriends.ChangeUserRelation (
					pars.GetUtfString ("userId"),
					pars.GetInt ("action"));
				break;
			}
			yield return null;
		}
		/**
		 * ====================
		 * Event network logic
		 * ====================
		 */

		// Player request =======
		private void PlayerEnterRoom()
		{
			// The spinner started here is stopped by ResponseReceived when the next extension
			// reply arrives.
			Waiting.Start ();

			ExtensionRequest request = new ExtensionRequest ("PLAYER_ENTER_ROOM", new SFSObject (), sfs.LastJoinedRoom);
			sfs.Send (request);
		}

		/// <summary>
		/// Rebuilds the whole table from a server snapshot. The queue is paused while it runs,
		/// seats are mapped relative to self over players plus waiters, and buttons are then set
		/// for whichever state the round is in.
		/// </summary>
		private void LoadCurrentGame(SFSObject pars)
		{
			this.isLoadGameDone = false;

			this.GameCash = pars.GetDouble ("gameCash");
			this._txtTableName.text = string.Format("Ba Cây - B{0} - cược {1:N0}",
				sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));

			this._timeWaiting = pars.GetInt ("timeWaiting");
			this._gameState = (GameState)pars.GetInt ("gameState");

			var chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
			chatManager.SetQuickChatList(pars.GetUtfStringArray ("quickChatList").ToList());

			QuickSMS.number = pars.GetUtfString("smsNumber");
			QuickSMS.content = pars.GetUtfString("smsContent");

			this._noPlayer = pars.GetInt ("noPlayer");
			this._totalPlayer = pars.GetInt ("totalPlayer");
			this._totalWaiter = pars.GetInt ("totalWaiter");
			this._noPlayerChuong = pars.GetInt ("noPlayerChuong");
			stilt.gameObject.SetActive (false);
			ISFSArray playerInGame = pars.GetSFSArray ("playerInGame");
			for (int i = 0; i < playerInGame.Count; i++) {
				var playerInfo = playerInGame.GetSFSObject (i);
				var noPlayer = playerInfo.GetInt ("noPlayer");
				// Slot numbers wrap over players plus waiters. For example, self at 3 with 5 seats
				// total puts seat 1 at slot 3 (1 - 3 + 5).
				var index = SetPlayerIndex (noPlayer, this._totalPlayer + this._totalWaiter);

				this._players [index].SetActive (true);

				this._players [index].SetPlayerInfo (
					playerInfo.GetUtfString ("userID"),
					playerInfo.GetUtfString ("userName"),
					playerInfo.GetUtfString ("displayName"),
					playerInfo.GetDouble ("userCash"),
					playerInfo.GetUtfString ("userAvatar"),
					playerInfo.GetInt ("sex"),
					playerInfo.GetInt("vipID"),
					playerInfo.GetDouble("star"),
					playerInfo.GetBool ("isReady")
				);

				this._players [index].SetPlayerExtraInfo (
					noPlayer,
					playerInfo.GetBool ("isChuong"),
					playerInfo.GetBool ("isVaoGa"),
					playerInfo.GetDouble("totalBet"),
					playerInfo.GetDouble("betCash"),
					playerInfo.GetIntArray ("cardInHand").ToList(),
					playerInfo.GetBool("isCuocBien")
				);
			}

			ISFSArray betInfo = pars.GetSFSArray ("betInfo");
			// Fills at most 4 bet info rows. Extra server entries are ignored, and a missing array
			// leaves the rows as they are.
			for (int i = 0; i < 4; i++) {
				if (betInfo != null) {
					if (i < betInfo.Count) {
						ISFSObject betItem = betInfo.GetSFSObject (i);
						BetInfoManager.Set (i, betItem.GetUtfString ("userName"), betItem.GetUtfString ("displayName"), betItem.GetDouble ("bienCash"), betItem.GetDouble ("keCash"));
					}
				}
			}

			if (this._gameState == GameState.DAT_CUOC) {
				this.timeCountDown.gameObject.SetActive (true);
				this._timeRemain = pars.GetFloat ("timeRemain");
				// The _btnVaoGa button and its pot only appear with more than 2 players. Waiters,
				// whose number is above _totalPlayer, see the pot but not the button.
				if (this._totalPlayer > 2) {
					if (_noPlayer <= _totalPlayer) {
						this._btnVaoGa.gameObject.SetActive(true);
					} else {
						this._btnVaoGa.gameObject.SetActive(false);
					}
					this._vaoGaHolder.gameObject.SetActive (true);
					this.TotalGa = pars.GetDouble ("totalGa");
				}
				this._btnNguaBai.gameObject.SetActive (false);

				// Neither the chuong seat nor a waiter can place a bet.
				if (_noPlayer == _noPlayerChuong || _noPlayer > _totalPlayer) {
					this._btnCuoc.gameObject.SetActive (false);
				} else {
					this._btnCuoc.gameObject.SetActive (true);
				}
			} else if (this._gameState == GameState.BOC_CAI) {
				this.timeCountDown.gameObject.SetActive (false);
				this.stilt.gameObject.SetActive (true);

				int noPlayerBocCai = pars.GetInt ("noPlayerBocCai");
				// Only the seat chosen by the server can press the stilt card.
				if (this._noPlayer == noPlayerBocCai) {
					this.stilt.interactable = true;
				} else {
					this.stilt.interactable = false;
				}
				this.DisActiveButton ();

			} else if (this._gameState == GameState.SO_BAI) {
				this.timeCountDown.gameObject.SetActive (true);
				this._timeRemain = pars.GetFloat ("timeRemain");

				this._btnCuoc.gameObject.SetActive (false);
			} else if (this._gameState == GameState.CHO_THEM_NGUOI) {
				this.GameWaitPlayer ();
			} else if (this._gameState == GameState.CHO_CHOI) {
				this.timeCountDown.gameObject.SetActive (false);
				this._btnCuoc.gameObject.SetActive (false);
				this._btnNguaBai.gameObject.SetActive (false);

				this._btnReady.gameObject.SetActive (true);
				if (_players [0].IsReady) {
					this._btnReady.GetComponentInChildren<Text> ().text = "HỦY SẴN SÀNG";
				} else {
					this._btnReady.GetComponentInChildren<Text> ().text = "SẴN SÀNG";
				}
			}

			if(pars.ContainsKey("onlineGiftInfo")){
				onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
			}
			// Set last, so queued events only start after every seat and button reflects the
			// snapshot.
			this.isLoadGameDone = true;
		}

		/// <summary>
		/// Updates the ready flag of the matching seat. When the seat is self, the ready button
		/// label is toggled and leftovers from the last round are cleared.
		/// </summary>
		private void PlayerReady(SFSObject pars)
		{
			string userName = pars.GetUtfString ("userName");
			bool isReady = pars.GetBool ("isReady");
			for (int i = 0; i < 4; i++) {
				if (_players [i].UserName == userName) {
					_players [i].IsReady = isReady;
					if (i == 0) {
						this._btnReady.gameObject.SetActive (true);
						if (_players [0].IsReady) {
							this._btnReady.GetComponentInChildren<Text> ().text = "HỦY SẴN SÀNG";
						} else {
							this._btnReady.GetComponentInChildren<Text> ().text = "SẴN SÀNG";
						}

						this.ClearBoard ();
					}
					break;
				}
			}
		}

		/// <summary>
		/// The flying amount is computed locally as three times the table stake (GameCash 1,000
		/// shows 3,000), while the new pot and the player's cash come from the server.
		/// </summary>
		private void PlayerVaoGa(SFSObject pars)
		{
			int noPlayer = pars.GetInt ("noPlayer");
			int index = GetPlayerIndex (noPlayer);

			double totalGa = pars.GetDouble ("totalGa");
			GameObject from = this._players [index].txtCash.gameObject;
			GameObject to = this._txtTotalGa.gameObject;
			this.CashFly (from, to, GameCash * 3);
			this._players [index].UserCash = pars.GetDouble ("userCash");
			this._players [index].vaoGa = true;
			this.TotalGa = totalGa;
		}

		/// <summary>
		/// Only the change is animated. For example, a total bet going from 1,000 to 3,000 flies
		/// 2,000 from both the player's cash and the chuong's cash onto the bet, and a drop flies
		/// the difference back.
		/// </summary>
		private void PlayerDatCuoc(SFSObject pars)
		{
			int noPlayer = pars.GetInt ("noPlayer");
			int index = GetPlayerIndex (noPlayer);

			double newTotalBet = pars.GetDouble ("totalBet");
			double cashChange = newTotalBet - this._players [index].totalBet;

			// Assumes the chuong is seated; GetPlayerIndex returns -1 otherwise.
			int indexChuong = GetPlayerIndex (this._noPlayerChuong);
			if (cashChange > 0) {
				this.CashFly (this._players [index].txtCash.gameObject, this._players [index].TotalBet.transform.GetChild (1).gameObject, Math.Abs(cashChange));
				this.CashFly (this._players [indexChuong].txtCash.gameObject, this._players [index].TotalBet.transform.GetChild (1).gameObject, Math.Abs(cashChange));
			} else {
				this.CashFly (this._players [index].TotalBet.transform.GetChild (1).gameObject, this._players [index].txtCash.gameObject, Math.Abs(cashChange));
				this.CashFly (this._players [index].TotalBet.transform.GetChild (1).gameObject, this._players [indexChuong].txtCash.gameObject, Math.Abs(cashChange));
			}

			this._players [index].UserCash = pars.GetDouble ("userCash");
			this._players [index].totalBet = newTotalBet;

			// The server reports the chuong's new cash separately, because every bet also moves
			// the chuong's stake.
			ISFSObject chuongAffect = pars.GetSFSObject ("chuongAffect");

			int chuongID = GetPlayerIndex (chuongAffect.GetInt ("noPlayer"));
			this._players [chuongID].UserCash = chuongAffect.GetDouble ("userCash");
		}

		private void PlayerKeCua(SFSObject pars)
		{
			int noFromPlayer = pars.GetInt ("noFromPlayer");
			int noToPlayer = pars.GetInt ("noToPlayer");
			int indexFromPlayer = GetPlayerIndex (noFromPlayer);
			int indexToPlayer = GetPlayerIndex (noToPlayer);

			double newTotalBet = pars.GetDouble ("totalBet");
			// Same change-only animation as PlayerDatCuoc, but only between the backer's cash and
			// the target player's bet.
			double cashChange = newTotalBet - this._players [indexToPlayer].totalBet;

			if (cashChange > 0) {
				this.CashFly (this._players [indexFromPlayer].txtCash.gameObject, this._players [indexToPlayer].TotalBet.transform.GetChild (1).gameObject, Math.Abs(cashChange));
			} else {
				this.CashFly (this._players [indexToPlayer].TotalBet.transform.GetChild (1).gameObject, this._players [indexFromPlayer].txtCash.gameObject, Math.Abs(cashChange));
			}

			this._players [indexFromPlayer].UserCash = pars.GetDouble ("userCash");
			this._players [indexToPlayer].totalBet = newTotalBet;

			ISFSObject chuongAffect = pars.GetSFSObject ("chuongAffect");

			int chuongID = GetPlayerIndex (chuongAffect.GetInt ("noPlayer"));
			this._players [chuongID].UserCash = chuongAffect.GetDouble ("userCash");

			// The bet info panel lists bets made against self, so it is only updated when the
			// target seat is slot 0.
			if (indexToPlayer == 0)
			{
				double oldCash = pars.GetDouble ("oldBetCash");
				double newCash = pars.GetDouble ("betCash");
				BetInfoManager.SetKe (this._players [indexFromPlayer].UserName, newCash, oldCash);
			}
		}
			
		/// <summary>
		/// Shows an offer row from another seat; its amount is the stake times the rate, for
		/// example rate 2 at GameCash 500 shows 1,000.
		/// </summary>
		private void PlayerCuocBienRequest(SFSObject pars)
		{
			int noFromPlayer = pars.GetInt ("noFromPlayer");
			int betRate = pars.GetInt ("betRate");

			int indexFromPlayer = GetPlayerIndex (noFromPlayer);

			GameObject cuocBienItem = (GameObject)Instantiate (Resources.Load ("Prefaps/BaCay/CuocBienItem"));
			cuocBienItem.transform.SetParent (_cuocBienHolder.transform);
			cuocBienItem.transform.localScale = Vector3.one;
			cuocBienItem.GetComponent<CuocBienItem>().Load(this._players[indexFromPlayer].DisplayName, noFromPlayer, betRate, GameCash * betRate);
			_cuocBienHolder.Show ();
		}

		/// <summary>
		/// Both parties' stakes fly into the bet info panel. The row is keyed by the opposing
		/// player: the sender when self is the target, otherwise the target.
		/// </summary>
		private void PlayerCuocBienConfirm(SFSObject pars)
		{
			int noFromPlayer = pars.GetInt ("noFromPlayer");
			int noToPlayer = pars.GetInt ("noToPlayer");

			int iFrom = GetPlayerIndex (noFromPlayer);
			int iTo = GetPlayerIndex (noToPlayer);

			double betCash = pars.GetDouble ("betCash");
			GameObject objFrom = this._players [iFrom].txtCash.gameObject;
			GameObject objTo = BetInfoManager.gameObject;
			CashFly (objFrom, objTo, betCash);

			objFrom = this._players [iTo].txtCash.gameObject;
			CashFly (objFrom, objTo, betCash);

			this._players [iFrom].UserCash = pars.GetDouble ("fromCash");
			this._players [iTo].UserCash = pars.GetDouble ("toCash");
			// Set Bien

			if (iTo == 0) {
				BetInfoManager.SetBien (this._players [iFrom].UserName, betCash, 0);
			} else {
				BetInfoManager.SetBien (this._players [iTo].UserName, betCash, 0);
			}
		}

		/// <summary>
		/// Reveals the first three cards of the seat and labels the seat with the hand text from
		/// GetScoreText; the array must hold at least 3 cards.
		/// </summary>
		private void PlayerNguaBai(SFSObject pars)
		{
			int noPlayer = pars.GetInt ("noPlayer");
			int index = GetPlayerIndex (noPlayer);

			List<int> cardList = pars.GetIntArray ("cardInHand").ToList();

			for (int i = 0; i < 3; i++) {
				this._players [index].cardsArray [i].cardNumber = cardList [i];
				this._players [index].cardsArray [i].Flip ();
			}

			// Kiểm tra combo
			this._players [index].Action = GetScoreText (cardList);
		}

		private void PlayerUpBo(SFSObject pars)
		{
			int noPlayer = pars.GetInt ("noPlayer");
			int index = GetPlayerIndex (noPlayer);

			this._players [index].Action = "Úp bỏ";
		}

		/// <summary>
		/// Cash comes straight from the server; the change only drives the message, sound and
		/// floating number.
		/// </summary>
		private void PlayerChangeCash(SFSObject pars)
		{
			int noPlayer = pars.GetInt ("noPlayer");
			int index = GetPlayerIndex (noPlayer);
			double cashChange = pars.GetDouble ("userCashAffect");
			this._players [index].UserCash = pars.GetDouble ("userCash");

			string message = pars.GetUtfString ("userMessageAffect");

			ShowCashAffect (index, message, cashChange);
		}

		/// <summary>
		/// The 3-second pause lets the user see the table before the lobby loads; the ready button
		/// is hidden so nothing new is sent.
		/// </summary>
		private IEnumerator ForceLeaveRoom()
		{
			this._btnReady.gameObject.SetActive (false);
			yield return new WaitForSeconds (3f);

			reset ();
			AutoFade.LoadLevel("Syrevia Lobby");
			yield break;
		}

		# region Request
		/// <summary>
		/// During a live round, a seated player is only asked to toggle registration for leaving
		/// when the round ends; the same dialog withdraws an existing registration. Waiters, or
		/// anyone outside a live round, leave at once.
		/// </summary>
		public void PlayerLeaveRoom()
		{
			if (this._gameState == GameState.DAT_CUOC
				|| this._gameState == GameState.BOC_CAI
				|| this._gameState == GameState.SO_BAI) {
				if (this._players[0].NoPlayer <= this._totalPlayer) {
					string message = "Bạn đăng ký rời bàn khi hết ván?";
					if (regLeave) {
						message = "Bạn hủy đăng ký rời bàn?";
					}
					modalPanel.Show (message
						, ""
						, false
						, "Đúng vậy"
						, "Để nghĩ lại"
						, RegLeaveOk_OnClick
						, RegLeaveCancel_OnClick);
					return;
				}
            }
			// Listeners are removed before the leave request, so the server's own exit event for
			// self does not also start ForceLeaveRoom.
			reset ();
			sfs.Send (new LeaveRoomRequest ());
            AutoFade.LoadLevel("Syrevia Lobby");
        }

		public void DisActiveButton()
		{
			this._btnVaoGa.gameObject.SetActive (false);
			this._btnCuoc.gameObject.SetActive (false);
			this._btnNguaBai.gameObject.SetActive (false);
			this._btnCuocInfo.gameObject.SetActive (false);
	}

		/**
		 * ========
		 * Receive request from network
		 * ========
		 */
		private void GameWaitPlayer ()
		{
			if (this.regLeave) {
				this.PlayerLeaveRoom ();
				return;
			}
			this._gameState = GameState.CHO_THEM_NGUOI;

			// Make all player except self leave
			for (int i = 1; i < this._players.Length; i++) {
				if (this._players [i].IsActive()) {
					this._players [i].Leave ();
				}
			}
			this._btnReady.gameObject.SetActive (false);
			this._players [0].ClearGameInfo ();
			this.ClearBoard ();

			if (waitPlayerProcess != null) StopCoroutine (waitPlayerProcess);
			waitPlayerProcess = StartCoroutine (WaitPlayer ());
		}

		/// <summary>
		/// Sets up the pre-round lobby where everyone listed is a waiter. _totalPlayer becomes 0,
		/// slots wrap over the number of listed seats, and slots past that count are emptied.
		/// </summary>
		private void GameWaiting (SFSObject pars)
		{
			if (this.regLeave) {
				this.PlayerLeaveRoom ();
				return;
			}
			this._gameState = GameState.CHO_CHOI;

			this._noPlayer = pars.GetInt ("noPlayer");
			this._noPlayerChuong = pars.GetInt("noPlayerChuong");

			ISFSArray noPlayerArr = pars.GetSFSArray ("noPlayerList");

			this._totalPlayer = 0;
			this._totalWaiter = noPlayerArr.Count;

			for (int i = 0; i < noPlayerArr.Count; i++) {
				ISFSObject noPlayerObj = noPlayerArr.GetSFSObject (i);

				int noPlayer = noPlayerObj.GetInt ("noPlayer");
				int index = SetPlayerIndex (noPlayer, this._totalWaiter);

				this._players [index].SetActive (true);
				this._players [index].SetPlayerInfo (
					noPlayerObj.GetUtfString ("userID"),
					noPlayerObj.GetUtfString ("userName"),
					noPlayerObj.GetUtfString ("displayName"),
					noPlayerObj.GetDouble ("userCash"),
					noPlayerObj.GetUtfString ("userAvatar"),
					noPlayerObj.GetInt ("sex"),
					noPlayerObj.GetInt("vipID"),
					noPlayerObj.GetDouble("star"),
					false
				);
				this._players [index].SetPlayerExtraInfo (noPlayer, noPlayer == this._noPlayerChuong ? true : false, false, -1d, 0d, new List<int>(), false);
				this._players [index].Action = string.Empty;
			}

			for (int i = noPlayerArr.Count; i < this._players.Length; i++) {
				if (this._players [i].IsActive ()) {
					this._players [i].Leave ();
				}
			}

			this._vaoGaHolder.gameObject.SetActive (false);
			this._btnReady.gameObject.SetActive (true);
			this._btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
		}

		/// <summary>
		/// Starts the betting phase: seats are rebuilt from the server list, opening bets fly in
		/// from both each player and the chuong, and buttons and the timer are set for self.
		/// </summary>
		private void GameStart (SFSObject pars)
		{
			this._gameState = GameState.DAT_CUOC;
			BetInfoManager.Clear ();
			this._noPlayer = pars.GetInt ("noPlayer");
			this._totalPlayer = pars.GetInt ("totalPlayer");
			this._totalWaiter = 0;
			this._noPlayerChuong = pars.GetInt ("noPlayerChuong");
			// The chuong's slot is computed before the seats are filled, because the CashFly calls
			// in the loop read its cash label.
			int indexChuong = SetPlayerIndex (this._noPlayerChuong, this._totalPlayer);

			ISFSArray noPlayerArr = pars.GetSFSArray ("noPlayerList");
			int indexBet = 0;

			for (int i = 0; i < noPlayerArr.Count; i++) {
				ISFSObject noPlayerObj = noPlayerArr.GetSFSObject (i);

				int noPlayer = noPlayerObj.GetInt ("noPlayer");
				int index = SetPlayerIndex (noPlayer, this._totalPlayer);

				this._players [index].SetActive (true);
				this._players [index].SetPlayerInfo (
					noPlayerObj.GetUtfString ("userID"),
					noPlayerObj.GetUtfString ("userName"),
					noPlayerObj.GetUtfString ("displayName"),
					noPlayerObj.GetDouble ("userCash"),
					noPlayerObj.GetUtfString ("userAvatar"),
					noPlayerObj.GetInt ("sex"),
					noPlayerObj.GetInt("vipID"),
					noPlayerObj.GetDouble("star"),
					true
				);
				this._players [index].SetPlayerExtraInfo (noPlayer, noPlayerObj.GetBool("isChuong"), false, noPlayerObj.GetDouble("totalBet"), noPlayerObj.GetDouble("betCash"), new List<int>(), false);

				if (noPlayer != _noPlayerChuong) {
					CashFly (this._players [index].txtCash.gameObject, this._players [index].TotalBet, noPlayerObj.GetDouble ("totalBet"));
					CashFly (this._players [indexChuong].txtCash.gameObject, this._players [index].TotalBet, noPlayerObj.GetDouble ("totalBet"));
				}

				// Bet info rows are only created when self is not the chuong, one per other
				// non-chuong player, in list order from row 0.
				if (_noPlayer != _noPlayerChuong && noPlayer != _noPlayerChuong && noPlayer != _noPlayer) {
					BetInfoManager.Set (indexBet, this._players [index].UserName, this._players [index].DisplayName, 0, 0);
					indexBet++;
				}
			}

			// Unlike GameWaiting, slots past the list are emptied without checking whether they
			// are active.
			for (int i = noPlayerArr.Count; i < this._players.Length; i++)
			{
				this._players [i].Leave();
			}

			this.TotalGa = 0;

			// The _btnVaoGa pot only exists with more than 2 players, and the chuong cannot join
			// it.
			if (this._totalPlayer > 2) {
				if (this._noPlayer != this._noPlayerChuong) {
					this._btnVaoGa.gameObject.SetActive (true);
				} else {
					this._btnVaoGa.gameObject.SetActive (false);
				}
				this._vaoGaHolder.gameObject.SetActive (true);
			} else {
				this._btnVaoGa.gameObject.SetActive (false);
				this._vaoGaHolder.gameObject.SetActive (false);
			}

			if (this._noPlayer == this._noPlayerChuong) {
				this._btnCuoc.gameObject.SetActive (false);
				this._btnCuocInfo.gameObject.SetActive (false);
			} else {
				this._btnCuoc.gameObject.SetActive (true);
				this._btnCuocInfo.gameObject.SetActive (true);
			}
			this.timeCountDown.gameObject.SetActive (true);
			this._timeWaiting = pars.GetInt ("timeWaiting");
			this._timeRemain = pars.GetFloat ("timeRemain");

			Commons.Vibrate ();

			_btnReady.gameObject.SetActive (false);
		}

		/// <summary>
		/// Enters the stilt-card phase: the card is reset to 0, betting controls are hidden, and
		/// only the seat named by the server gets an active, highlighted stilt.
		/// </summary>
		private void GamePickFirst (SFSObject pars)
		{
			this._gameState = GameState.BOC_CAI;
			stilt.gameObject.SetActive (true);
			stilt.GetComponentInChildren<Card> ().cardNumber = 0;

			this._btnVaoGa.gameObject.SetActive (false);
			this._btnCuoc.gameObject.SetActive (false);
			this._vaoGaHolder.gameObject.SetActive (false);

			for(int i = 0; i < this._players.Length; i ++){
				// Slots without a btnCuocBien are skipped, so slots that lack that control in the
				// scene are tolerated.
				if (this._players [i].btnCuocBien == null) {
					continue;
				}
				this._players [i].btnCuocBien.gameObject.SetActive (false);
				this._players [i].btnKeCua.gameObject.SetActive (false);
			}

			int noPlayerBocCai = pars.GetInt ("noPlayer");
			if (noPlayerBocCai == this._noPlayer) {
				this.stilt.GetComponent<Button> ().interactable = true;
				this.stilt.transform.GetChild(1).gameObject.SetActive (true);
			} else {
				this.stilt.GetComponent<Button> ().interactable = false;
				this.stilt.transform.GetChild(1).gameObject.SetActive (false);
			}

			this.timeCountDown.gameObject.SetActive (false);
		}

		/// <summary>
		/// Reveals the stilt card, then deals three rounds of hidden cards to every listed seat.
		/// With 4 players that is 12 moves at 0.1 s each plus 0.3 s between rounds, after a 1 s
		/// pause. DoQueueCommand waits for all of it.
		/// </summary>
		IEnumerator GameCompare (SFSObject pars)
		{
			this.timeCountDown.gameObject.SetActive (true);
			this._gameState = GameState.SO_BAI;
			this._timeWaiting = pars.GetInt ("timeWaiting");
			this._timeRemain = pars.GetFloat ("timeRemain");

			this.stilt.GetComponentInChildren<Card> ().cardNumber = pars.GetInt ("cardNumber");
			this.stilt.GetComponentInChildren<Card> ().Flip ();

			yield return new WaitForSeconds(1f);
			ISFSArray noPlayerArr = pars.GetSFSArray("noPlayerList");
			for (int i = 0; i < 3; i++) {
				for (int j = 0; j < noPlayerArr.Count; j++) {
					int noPlayer = noPlayerArr.GetSFSObject (j).GetInt ("noPlayer");
					int index = GetPlayerIndex(noPlayer);
					this._players[index].cardsArray[i].cardNumber = 0;
					this._players[index].cardsArray[i].MoveCard ();
					yield return new WaitForSeconds (0.1f);
				}
				yield return new WaitForSeconds (0.1f);
			}

			this.stilt.gameObject.SetActive (false);
			if (this._totalPlayer > 2) {
				this._vaoGaHolder.gameObject.SetActive (true);
			} else {
				this._vaoGaHolder.gameObject.SetActive (false);
			}
			// Only present for a seat that is in the round. The values are stored face down here,
			// and PlayerNguaBai or the card's own flip reveals them.
			if (pars.ContainsKey ("cardInHand")) {
				// So bai that
				List<int> cardInHand = pars.GetIntArray ("cardInHand").ToList ();
				for (int i = 0; i < 3; i++) {
					this._players [0].cardsArray [i].cardNumber = cardInHand [i];
				}
				this._btnNguaBai.gameObject.SetActive (true);
			}
		}

		/// <summary>
		/// Plays the payouts in order: the pot to its winner, chuong settlements from bets to cash,
		/// then settlements between players. Actual balances are only written from userAffect at
		/// the end.
		/// </summary>
		private void GameFinished (SFSObject pars)
		{
			this._gameState = GameState.KET_THUC;

			// Disable timeCountDown
			this.timeCountDown.gameObject.SetActive (false);

			// Ăn ga
			if (pars.ContainsKey ("gaAffect")) {
				ISFSObject gaAffect = pars.GetSFSObject ("gaAffect");
				int noPlayer = gaAffect.GetInt ("noPlayer");
				int index = GetPlayerIndex (noPlayer); 
				double cashChange = gaAffect.GetDouble ("userCashAffect");

				GameObject from = _txtTotalGa.gameObject;
				GameObject to = _players [index].txtCash.gameObject;
				CashFly (from, to, cashChange);
				TotalGa = 0;
			}
			// Cú đuôi
			ISFSArray chuongAffectList = pars.GetSFSArray ("chuongAffect");
			for (int i = 0; i < chuongAffectList.Count; i++) {
				ISFSObject affect = chuongAffectList.GetSFSObject (i);
				int noFromPlayer = affect.GetInt ("noFromPlayer");
				int indexFromPlayer = GetPlayerIndex (noFromPlayer);
				int noToPlayer = affect.GetInt ("noToPlayer");
				int indexToPlayer = GetPlayerIndex (noToPlayer);
				double cashChange = affect.GetDouble ("userCashAffect");



				GameObject from = _players [indexFromPlayer].TotalBet;
				GameObject to = _players [indexToPlayer].txtCash.gameObject;

				CashFly (from, to, cashChange);

			}
			// Biên
			ISFSArray bienAffectList = pars.GetSFSArray ("bienAffect");
			for (int i = 0; i < bienAffectList.Count; i++) {
				ISFSObject affect = bienAffectList.GetSFSObject (i);
				int noFromPlayer = affect.GetInt ("noFromPlayer");
				int indexFromPlayer = GetPlayerIndex (noFromPlayer);
				int noToPlayer = affect.GetInt ("noToPlayer");
				int indexToPlayer = GetPlayerIndex (noToPlayer);
				double cashChange = affect.GetDouble ("userCashAffect");

				GameObject from = _players [indexFromPlayer].txtCash.gameObject;
				GameObject to = _players [indexToPlayer].txtCash.gameObject;

				CashFly (from, to, cashChange);
			}
			// Update cash
			ISFSArray userAffectList = pars.GetSFSArray ("userAffect");
			for (int i = 0; i < userAffectList.Count; i++) {
				ISFSObject userAffect = userAffectList.GetSFSObject (i);
				int noPlayer = userAffect.GetInt ("noPlayer");
				int index = GetPlayerIndex (noPlayer);
				this._players [index].UserCash = userAffect.GetDouble ("userCash");
				// Every bet but the chuong's is reset, because the chuong holds no bet of its own.
				if (noPlayer != this._noPlayerChuong) {
					this._players [index].totalBet = 0;
				}
			}

			this.DisActiveButton ();
			_isBoardClear = false;
		}

		private void OnlineGiftStart(SFSObject pars)
		{
			ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
			onlineGift.Init(onlineGiftInfo);
		}


		# endregion

		# region Helper
		/// <summary>
		/// Resets the per-round board but not the seats. Clearing the pot label here does not reset
		/// _totalGa, which the TotalGa setter assigns.
		/// </summary>
		public void ClearBoard()
		{
			this._txtTotalGa.text = string.Empty;
			this._btnVaoGa.gameObject.SetActive (false);
			this._btnCuoc.gameObject.SetActive (false);
			this._btnNguaBai.gameObject.SetActive (false);

			this._vaoGaHolder.gameObject.SetActive (false);
			BetInfoManager.Clear ();
			this.timeCountDown.gameObject.SetActive (false);
		}

		#region GameButton
		private void DatCuoc_OnClick()
		{
			// The rate is the 1-based position in the list built by ActiveBetButton, so index 0
			// means one times GameCash.
			int betRate = betPanel.SelectedIndex + 1;

			ISFSObject pars = SFSObject.NewInstance ();
			pars.PutInt ("betRate", betRate);

			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			ExtensionRequest request = new ExtensionRequest ("PLAYER_DAT_CUOC", pars, sfs.LastJoinedRoom);
			sfs.Send (request);
		}

		private void KeCua_OnClick(int noPlayer)
		{
			int betRate = betPanel.SelectedIndex + 1;

			ISFSObject pars = SFSObject.NewInstance ();
			pars.PutInt ("noToPlayer", noPlayer);
			pars.PutInt ("betRate", betRate);

			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			ExtensionRequest request = new ExtensionRequest ("PLAYER_KE_CUA", pars, sfs.LastJoinedRoom);
			sfs.Send (request);
		}

		private void CuocBien_OnClick(int noPlayer)
		{
			int betRate = betPanel.SelectedIndex + 1;

			ISFSObject pars = SFSObject.NewInstance ();
			pars.PutInt ("noToPlayer", noPlayer);
			pars.PutInt ("betRate", betRate);

			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			ExtensionRequest request = new ExtensionRequest ("PLAYER_CUOC_BIEN_REQUEST", pars, sfs.LastJoinedRoom);
			sfs.Send (request);
		}

		/// <summary>
		/// Offers up to 5 multiples of the stake and stops at the first the user cannot afford. For
		/// example, GameCash 1,000 and cash 3,500 give 1,000, 2,000 and 3,000; cash below the stake
		/// gives an empty list.
		/// </summary>
		public void ActiveBetButton(string cmd, int noPlayer)
		{
			List<double> listBet = new List<double>();
			double userCash = _players[0].UserCash;

			for (int i = 0; i < 5; i++) {

				int betValue = i + 1;
				double currentBet = this.GameCash * betValue;
				if (userCash < currentBet) {
					break;
				}
				listBet.Add (currentBet);
			}

			if (cmd == "DAT_CUOC") {
				betPanel.Show(listBet, DatCuoc_OnClick);
			} else if (cmd == "KE_CUA") {
				betPanel.Show(listBet, () => KeCua_OnClick(noPlayer));
			} else if (cmd == "CUOC_BIEN") {
				betPanel.Show(listBet, () => CuocBien_OnClick(noPlayer));
			}
		}

		#endregion

		/// <summary>
		/// Rotates server seat numbers so self lands on slot 0. For example, self 3 with 4 seats
		/// maps 4 to 1 and 1 to 2 (1 - 3 + 4); the modulus is only applied below zero.
		/// </summary>
		private int SetPlayerIndex(int curNoPlayer, int totalPlayer)
		{
			var index = curNoPlayer - this._noPlayer;
			if (index < 0) {
				index += totalPlayer;
			}

			return index;
		}

		/// <summary>
		/// Returns -1 when no slot holds the number; most handlers index _players with the result
		/// without checking.
		/// </summary>
		public int GetPlayerIndex(int curNoPlayer)
		{
			for (int i = 0; i < this._players.Length; i++) {
				if (this._players [i].NoPlayer == curNoPlayer) {
					return i;
				}
			}
			return -1;
		}

		public int GetPlayerIndex(string userName)
		{
			for (int i = 0; i < this._players.Length; i++) {
				if (this._players [i].UserName == userName) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Maps card ids in blocks of four to a rank: ids 1 to 4 give 1, 5 to 8 give 2, and so on.
		/// </summary>
		private List<int> GetListValue(List<int> cardList)
		{
			List<int> listValue = new List<int>();
			for (int i = 0; i < cardList.Count; i++) {
				int value = (int)Math.Ceiling (((float)cardList [i]) / 4);
				listValue.Add (value);
			}

			return listValue;
		}

		/// <summary>
		/// Score is the sum of ranks modulo 10, with 0 shown as 10. The highlighted card is the one
		/// with the highest suit (id mod 4, 0 read as 4), ties broken by rank with 1 counted as 10.
		/// For example, ids 1, 6 and 12 give ranks 1, 2 and 3, score 6, and the highlighted card is
		/// id 12 with suit 4 and rank 3.
		/// </summary>
		private string GetScoreText(List<int> cardList)
		{
			List<int> listValue = this.GetListValue (cardList);
			int score = listValue [0];

			int colorMax = cardList [0] % 4;
			if (colorMax == 0) {
				colorMax = 4;
			}
			int valueMax = listValue [0];
			if (valueMax == 1) {
				valueMax = 10;
			}

			for (int i = 1; i < cardList.Count; i++) {
				score += listValue [i];

				int colorTmp = cardList [i] % 4;
				if (colorTmp == 0) {
					colorTmp = 4;
				}
				int valueTmp = listValue [i];
				if (valueTmp == 1) {
					valueTmp = 10;
				}

				if (colorTmp > colorMax || (colorTmp == colorMax && valueTmp > valueMax)) {
					colorMax = colorTmp;
					valueMax = valueTmp;
				}
			}

			score = score % 10;
			if (score == 0) {
				score = 10;
			}

			// Rank 1 in suit 4 gets its own label.
			if (colorMax == 4 && valueMax == 10) {
				return string.Format("{0} Át cụ", score);
			}
			return string.Format ("{0} nút {1} {2}", score, (valueMax == 10 ? "Át" : valueMax.ToString()), (colorMax == 4 ? "rô" : colorMax == 3 ? "cơ" : colorMax == 2 ? "tép" : "bích"));
		}

		/// <summary>
		/// A positive change shows WIN at the end of a round and EARN_CASH otherwise. Zero or a
		/// loss shows LOSE for self and NOTHING for others. An empty message skips the label, and
		/// sounds play only for slot 0.
		/// </summary>
		private void ShowCashAffect (int playerIndex, string messageAffect, double cashAffect)
		{
			if (cashAffect > 0) {
				if (messageAffect.Length > 0) {
					if (this._gameState == GameState.KET_THUC) {
						this._players [playerIndex].ShowAffect (messageAffect, PlayerAffectType.WIN);
					} else {
						this._players [playerIndex].ShowAffect (messageAffect, PlayerAffectType.EARN_CASH);
					}
				}
				if (playerIndex == 0) {
					Commons.SoundPlay (Audios.AUDIO_WINNER, mainAudioSource);
				}
			} else {
				if (messageAffect.Length > 0) {
					if (playerIndex == 0) {
						this._players [playerIndex].ShowAffect (messageAffect, PlayerAffectType.LOSE);
					} else {
						this._players [playerIndex].ShowAffect (messageAffect, PlayerAffectType.NOTHING);
					}
				}
				if (playerIndex == 0) {
					Commons.SoundPlay (Audios.AUDIO_LOSE, mainAudioSource);
				}

			}

			this._players [playerIndex].ShowCashAffect (cashAffect);
		}

		/// <summary>
		/// Runs beside the queue. Nothing happens for zero exp; otherwise a floating exp label
		/// appears after 1 s, and a level up adds another effect and then updates self's cash 2.5 s
		/// later.
		/// </summary>
		IEnumerator PlayerEarnExp(SFSObject pars)
		{
			double exp = pars.GetDouble ("expEarn");
			bool isLevelUp = pars.GetBool ("isLevelUp");

			if (exp <= 0) {
				yield break;
			}

			yield return new WaitForSeconds(1f);

			GameObject gameExp = (GameObject)Instantiate (Resources.Load ("Prefaps/GameEffect/GameExp"));
			gameExp.GetComponent<Text> ().text = string.Format("+{0:N0} exp", exp);
			gameExp.transform.position = Commons.CenterPosOfRectTransform (this._players [0].GetComponent<RectTransform> ());

			GameObject messageManager = GameObject.FindGameObjectWithTag ("MessageManager");
			gameExp.transform.SetParent(messageManager.transform);

			gameExp.transform.localPosition = new Vector3 (
				gameExp.transform.localPosition.x,
				gameExp.transform.localPosition.y + 10);

			Vector3 newPos = new Vector3 (
				gameExp.transform.localPosition.x,
				gameExp.transform.localPosition.y + 40);
			gameExp.transform.localScale = new Vector3 (1f, 1f, 1f);
			StartCoroutine (Commons.MoveObjectToLocalPos (gameExp, newPos, new Vector3(1f, 1f), 2f, true, true, 1f));

			if (!isLevelUp) {
				yield break;
			}

			yield return new WaitForSeconds(1f);

			StartCoroutine (Commons.TextFallDown ("LEVEL UP", Commons.CenterPosOfRectTransform (this._players [0].GetComponent<RectTransform> ()),
				new Vector3 (1.5f, 1.5f), 1f, true, true, 1f));

			yield return new WaitForSeconds(1.5f);
			this.ShowCashAffect (0, string.Empty, pars.GetDouble ("userCashAffect"));

			this._players [0].UserCash = pars.GetDouble ("userCash");
		}

		/// <summary>
		/// Cycles the waiting label through zero to three dots every 0.2 s until the state changes.
		/// count2 starts at -1, so the first frames each add a dot until it catches up with the
		/// elapsed time.
		/// </summary>
		IEnumerator WaitPlayer ()
		{
			int dot = 0;
			float maxTime = .2f;
			float count1 = 0;
			float count2 = -1;
			string waitText = "Chờ thêm người để chơi";
			while (this._gameState == GameState.CHO_THEM_NGUOI) {
				count1 += Time.deltaTime;
				if (count2 + maxTime < count1) {
					count2 += maxTime;
					dot++;
					if (dot > 3) {
						dot = 0;
					}
					if (dot == 0) {
						waitText = "Chờ thêm người để chơi";
					} else {
						waitText += ".";
					}
					this._txtWaitPlayer.text = waitText;
				}
				yield return null;
			}
			this._txtWaitPlayer.text = string.Empty;
		}

		/// <summary>
		/// The label always carries a plus sign, for example 2500 becomes +2,500 under the current
		/// culture, and it moves from the centre of one object to the other over 1 second.
		/// </summary>
		private void CashFly (GameObject from, GameObject to, double cash)
		{
			GameObject fallingCash = (GameObject)Instantiate (Resources.Load ("Prefaps/GameEffect/WonCash"));

			fallingCash.GetComponent<Text> ().text = string.Format ("+{0:N0}", cash);
			fallingCash.transform.position = Commons.CenterPosOfRectTransform (from.GetComponent<RectTransform> ());
		
			GameObject messageManager = GameObject.FindGameObjectWithTag ("MessageManager");
			fallingCash.transform.SetParent(messageManager.transform);
			fallingCash.transform.localScale = new Vector3 (1f, 1f, 1f);

			Vector3 newPos = Commons.CenterPosOfRectTransform (to.GetComponent<RectTransform> ());
			StartCoroutine (Commons.MoveObjectToPos (fallingCash, newPos, new Vector3(1f, 1f), 1f, true, true, 0f));
		}

		public void ShowModal(string msg) {
			modalPanel.Show (msg
				, ""
				, false
				, "OK"
				, null);
		}

		private void PublicMessage(string msg) {
			Vector3 localPos = new Vector3 (0, 4);
			StartCoroutine(Commons.ShowMessage(msg, localPos, 3));
		}

		/// <summary>
		/// The same dialog both registers and withdraws, so confirming flips the flag and reports
		/// which one took effect.
		/// </summary>
		private void RegLeaveOk_OnClick()
		{
			this.regLeave = !this.regLeave;
			string result = "Đăng ký rời bàn thành công";
			if (!this.regLeave) {
				result = "Hủy đăng ký rời bàn thành công";
			}
			PublicMessage (result);
		}

		private void RegLeaveCancel_OnClick()
		{

		}
		#endregion
	}
}
