using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Scripts.Network;
using Syrevia.Utility;
using Syrevia.TLMN;

namespace Syrevia.SamLoc
{
	/// <summary>
	/// Drives one Sâm table: applies server state, keeps seat 0 as the local player and lays out
	/// cards. Card ids run 9..60 and a card's value is ceil(id / 4), so ids 9-12 give 3 and ids
	/// 57-60 give 15, which the comments below call the 2.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		public GameObject _btnReady;
		public GameObject _btnSam;
		public GameObject _btnKhongSam;
		public GameObject _btnDanhBai;
		public GameObject _btnBoChon;
		public GameObject _btnBoLuot;
		public Text _txtTableName;
		public Text _txtWaitPlayer;
		public ChatManager _chatManager;
		public GameObject _deck;
		public GameObject[] _cards;
		public Animator _animator;
		public GameObject _playerChatAnim;
		public AudioSource mainAudioSource;
		public OnlineGift onlineGift;
		public Player[] _players;
		public GameState _gameState;
		public int _totalPlayer;
		public int _totalWaiter;
		/// <summary>
		/// Turn numbers 1.._totalPlayer are seated players; higher numbers are waiters.
		/// </summary>
		public int _noPlayer;
		public int _timeWaiting;
		public float _timeRemain;
		public int _curNoPlayer;
		private int _totalBoLuot;
		private List<List<int>> _cardThrowList;
		/// <summary>
		/// While true, ClearBoard does nothing, so set it false first to force a clear.
		/// </summary>
		public bool _isBoardClear;
		// Other
		private bool regLeave;
		private ModalPanel modalPanel;
		// Connection
		private SmartFox sfs;
		private string currencyCode;
		// Event queue
		private bool isLoadGameDone;
		private Coroutine eventProcess;
		private Coroutine waitPlayerProcess;
		private List<QueueEvent> eventList;

		void Awake()
		{
			Application.runInBackground = true;
			this.isLoadGameDone = false;
			Waiting.Start();
			// Get connection instant created in Login scene
			if (ConnectionManager.IsInitialized) {
				this.sfs = ConnectionManager.Connection;
			}
			else
			{
				// Without a connection nothing below can work; returning also skips listener
				// registration and card creation.
				AutoFade.LoadLevel("Login");
				return;
			}
			this.sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			this.sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			this.sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			this.sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
			this.sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
			this.sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
			this.sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
			// Message queue
			this.eventList = new List<QueueEvent>();
			// Queued events do not run until LoadCurrentGame sets isLoadGameDone.
			StartCoroutine(DoQueueCommand());
			// Get current room currency code
			this.currencyCode = ((UserVariable) this.sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
			for (int i=0; i<this._players.Length; i++)
			{
				this._players[i].CurrencyCode = this.currencyCode;
			}
			// Init modal panel
			this.modalPanel = ModalPanel.Instance();
			this.modalPanel.Opacity = 0.2f;
			this.modalPanel.isCanvasOverlay = true;
			GetUserInfoInGame userInfo = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
			userInfo.GameName = Config.SFS_ZONE_SAM_LOC;
			// Audio
			this.mainAudioSource = GetComponent<AudioSource>();
			List<AudioSource> audioSources = new List<AudioSource>();
			audioSources.Add(this.mainAudioSource);
			SettingDialog.audioSourceList = audioSources;
			// Init deck
			this._cards = new GameObject[52];
			// cardNumber = i + 9 gives ids 9..60, which is why every lookup uses _cards[id - 9].
			for (int i=0; i<52; i++)
			{
				this._cards[i] = (GameObject) Instantiate(Resources.Load("Prefaps/SamLoc/Card"));
				this._cards[i].name = "card " + (i + 1);
				this._cards[i].transform.SetParent(this._deck.transform);
				this._cards[i].transform.position = new Vector3(0, 0);
				this._cards[i].transform.localScale = new Vector3(0.4f, 0.4f, 1);
				Card card = this._cards[i].GetComponent<Card>();
				card.cardNumber = i + 9;
				card.orderInLayer = i;
				this._cards[i].SetActive(false);
			}
			this._cardThrowList = new List<List<int>>();

			//--------------------------
			// USER ENTER ROOM
			//--------------------------

			this.PlayerEnterRoom();
		}

		void Update()
		{
			// Local countdown between server updates; each turn change brings a fresh timeRemain.
			if (this._gameState == GameState.DANG_CHOI || this._gameState == GameState.CHO_BAO_SAM) {
				this._timeRemain -= Time.deltaTime;
				// Any value in (-1, 0] snaps to exactly 0, so the timeout branch below runs once.
				if (this._timeRemain <= 0 && this._timeRemain > -1)
				{
					this._timeRemain = 0;
				}
				if (this._timeRemain == 0)
				{
					// -1 marks the timeout as handled. The value keeps falling but never re-enters
					// the window above until a new timeRemain arrives.
					this._timeRemain = -1;
					if (this._noPlayer == this._curNoPlayer || this._gameState == GameState.CHO_BAO_SAM)
					{
						if (this._gameState == GameState.DANG_CHOI)
						{
							// An empty board means a new round, where passing is not allowed, so a
							// card is played instead.
							if (this._cardThrowList.Count == 0)
							{
								// Auto ha bai
								this.PlayerAutoDanhBai();
							}
							else
							{
								// Auto bo luot
								this.PlayerAutoBoLuot();
							}
						}
						else if (this._gameState == GameState.CHO_BAO_SAM && this._btnSam.activeSelf)
						{
							// Nguoi choi khong bao sam
							this.PlayerAutoKhongSam();
						}
					}
				}
				if (this._gameState == GameState.DANG_CHOI)
				{
					int playerIndex = this.GetPlayerIndex(this._curNoPlayer);
					Commons.TimerCountDown(this._players[playerIndex].progressTimer, this._timeWaiting, this._timeRemain);
				}
				else
				{
					// During the Sâm call every seated player answers at once, so all unconfirmed
					// timers run together. Turn numbers start at 1.
					for (int i=0; i<this._totalPlayer; i++)
					{
						int playerIndex = this.GetPlayerIndex(i + 1);
						// Chi dem thoi gian cho nguoi choi chua xac nhan
						if (!this._players[playerIndex].IsConfirm)
						{
							Commons.TimerCountDown(this._players[playerIndex].progressTimer, this._timeWaiting, this._timeRemain);
						}
					}
				}
			}
		}

		void FixedUpdate()
		{
			if (this.sfs != null)
			{
				// SmartFox events are dispatched only from here, so every handler runs on the main
				// thread.
				this.sfs.ProcessEvents();
			}
		}
		
		// REGION for receive event from the ExtensionResponse
		void ResponseReceived(BaseEvent evt)
		{
			// If receive any response stop waiting
			Waiting.Stop();
			// Get object event info
			string cmd = (string) evt.Params["cmd"];
			SFSObject pars = (SFSObject) evt.Params["params"];
			// Responses with a false status are dropped without feedback.
			if (pars.GetBool("status"))
			{
				// HANDLE those command do not need status response first
				if (cmd == "SYREVIA_MESSAGE")
				{
					string title = pars.GetUtfString("title");
					string message = pars.GetUtfString("message");
					this.modalPanel.Show(message, title, false, "Đóng", null);
				}
				else if (cmd == "GAME_STATE")
				{
					// Show game layout
					LoadCurrentGame(pars);
				}
				else
				{
					// Add event to queue
					QueueEvent ev = new QueueEvent(cmd, pars);
					// Other commands wait in order for DoQueueCommand, so one event's animations
					// are not overlapped by the next.
					this.eventList.Add(ev);
				}
			}
		}
		// ENDREGION

		// Event for SFS connection
		void OnConnectionLost (BaseEvent evt)
		{
			// Listeners are removed before the scene changes so these handlers stop firing.
			reset();
			SceneManager.LoadScene("Login");
		}

		void OnConnectionResume (BaseEvent evt) 
		{
			// Get room info again
			ExtensionRequest getGameState = new ExtensionRequest("GAME_STATE", new SFSObject(), this.sfs.LastJoinedRoom);
			this.sfs.Send(getGameState);
		}

		void OnConnectionRetry (BaseEvent evt)
		{
			Waiting.Start();
		}

		void OnPublicMessage (BaseEvent evt)
		{
			User sender = (User) evt.Params["sender"];
			string message = (string) evt.Params["message"];
			SFSObject data = (SFSObject) evt.Params["data"];
			bool isIcon = data.GetBool("isIcon");
			int playerIndex = this.GetPlayerIndex(sender.Name);
			// Messages from users who hold no seat here are shown as a scrolling banner.
			if (playerIndex < 0)
			{
				PublicMessage(message);
			}
			else
			{
				if (isIcon)
				{
					this._playerChatAnim.transform.GetChild(playerIndex).position = Commons.CenterPosOfRectTransform(this._players[playerIndex].imgAvatar.GetComponent<RectTransform>());
					// For icon chats the message text is used as the animator trigger name.
					this._playerChatAnim.transform.GetChild(playerIndex).GetComponent<Animator>().SetTrigger(message);
				}
				else
				{
					StartCoroutine(Commons.ShowChat(message, this._players[playerIndex].gameObject, 2.0f));
				}
			}
		}

		void OnUserEnterRoom(BaseEvent evt)
		{
			User user = (User) evt.Params["user"];
			// Seat 0 is always the local player, so arrivals are placed from seat 1.
			for (int i=1; i<this._players.Length; i++)
			{
				// Nguoi choi vao lai phong
				if (this._players[i].UserName == user.Name)
				{
					break;
				}
				// Vi tri trong
				if (!this._players[i].IsActive() && this.GetPlayerIndex(user.Name) < 0)
				{
					this._players[i].SetActive(true);
					// Tinh toan noPlayer
					int noPlayer = this._totalPlayer + 1;
					while (this.GetPlayerIndex(noPlayer) != -1)
					{
						noPlayer++;
					}
					this._players[i].SetPlayerInfo(user, false);
					this._players[i].SetPlayerExtraInfo(noPlayer, false, false, false);
					// Count total waiter
					this._totalWaiter++;
					break;
				}
			}
		}

		// Mot user an tu choi vao phong
		void OnUserExitRoom(BaseEvent evt)
		{
			User user = (User) evt.Params["user"];
			// Nguoi choi ngoai tru ban than roi khoi ban
			if (user != this.sfs.MySelf)
			{
				// Another user left. During a deal, seated players keep their seat until the game
				// ends; waiters are removed at once.
				for (int i=0; i<this._players.Length; i++)
				{
					if (this._players[i].UserName == user.Name)
					{
						// Dang choi thi ko remove
						if (this._gameState == GameState.DANG_CHOI || this._gameState == GameState.CHO_BAO_SAM)
						{
							// Nguoi choi dang choi
							if (this._players[i].NoPlayer <= this._totalPlayer)
							{
								return;
							}
						} 
						// Neu ko thi remove cap nhat lai so luong
						this._totalWaiter--;
						this._players[i].Leave();
					}
				}
			}
			else
			{
				// The local user was removed from the room and is sent to the lobby after a
				// 3-second pause.
				StartCoroutine(ForceLeaveRoom());
			}
		}

		// Reset before exit game
		void reset()
		{
			// Remove event listener
			this.sfs.RemoveAllEventListeners();
		}

		// Receive events from server and immediately do it or add it to event queue
		IEnumerator DoQueueCommand()
		{
			while (true)
			{
				// Tao thread rieng xu ly event
				// Neu ma event chua xu ly xong ma co event moi thi add vao xu ly
				// Cac event xu ly lan luot
				if (this.eventList.Count > 0 && this.isLoadGameDone)
				{
					// Waits for the previous DoCommand before starting the next, so events run one
					// at a time in arrival order.
					if (this.eventProcess != null)
					{
						yield return this.eventProcess;
					}
					// At most one event starts per frame.
					this.eventProcess = StartCoroutine(DoCommand(this.eventList[0].Command, this.eventList[0].Params));
					this.eventList.RemoveAt(0);
				}
				yield return null;
			}
		}

		IEnumerator DoCommand(string cmd, SFSObject pars)
		{
			// The handlers are synchronous, and the single yield only lets the queue wait on them.
			// PLAYER_EARN_EXP runs its own coroutine, so its delays do not hold up the queue.
			switch (cmd)
			{
				case "PLAYER_BAO_SAM":
					this.PlayerBaoSam(pars);
					break;
				case "PLAYER_KHONG_SAM":
					this.PlayerKhongSam(pars);
					break;
				case "PLAYER_DANH_BAI":
					this.PlayerDanhBai(pars);
					break;
				case "PLAYER_BO_LUOT":
					this.PlayerBoLuot(pars);
					break;
				case "PLAYER_BAO_1":
					this.PlayerBao1(pars);
					break;
				case "GAME_WAIT_PLAYER":
					this.GameWaitPlayer();
					break;
				case "GAME_WAITING":
					this.GameWaiting(pars);
					break;
				case "GAME_START":
					this.GameStart(pars);
					break;
				case "GAME_PLAYING":
					this.GamePlaying(pars);
					break;
				case "GAME_FINISH":
					this.GameFinished(pars);
					break;
				case "PLAYER_READY":
					this.PlayerReady(pars);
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

		// When user enter created room
		void PlayerEnterRoom()
		{
			this.sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), this.sfs.LastJoinedRoom));
		}

		// Dua ra cac thong tin ban choi
		void LoadCurrentGame(SFSObject pars)
		{
			// Rebuilds the whole table from a snapshot and replaces local state; it also runs
			// after reconnecting.
			this.isLoadGameDone = false;
			this._txtTableName.text = string.Format("Sâm - B{0} - cược {1:N0}", this.sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
			this._timeWaiting = pars.GetInt("timeWaiting");
			this._gameState = (GameState) pars.GetInt("gameState");
			// Chat manager
			ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
			chatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());
			QuickSMS.number = pars.GetUtfString("smsNumber");
			QuickSMS.content = pars.GetUtfString("smsContent");

			// Show nguoi choi
			this._noPlayer = pars.GetInt("noPlayer");
			this._totalPlayer = pars.GetInt("totalPlayer");
			this._totalWaiter = pars.GetInt("totalWaiter");
			// Recounted from the snapshot below so the end-of-round check in PlayerBoLuot stays
			// correct.
			this._totalBoLuot = 0;
			ISFSArray playerInGame = pars.GetSFSArray("playerInGame");
			for (int i=0; i<playerInGame.Count; i++)
			{
				ISFSObject player = playerInGame.GetSFSObject(i);
				int curNoPlayer = player.GetInt("noPlayer");
				// The rotation length includes waiters because they hold turn numbers above
				// _totalPlayer.
				int index = this.SetPlayerIndex(curNoPlayer, this._totalPlayer + this._totalWaiter);
				this._players[index].SetActive(true);
				if (curNoPlayer <= this._totalPlayer)
				{
					this._players[index].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"), player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), player.GetBool("isReady"));
					this._players[index].SetPlayerExtraInfo(curNoPlayer, player.GetBool("isConfirm"), player.GetBool("boLuot"), player.GetBool("bao1"));
					// Nguoi choi dang choi
					if (this._gameState == GameState.DANG_CHOI || this._gameState == GameState.CHO_BAO_SAM)
					{
						// Other seated players' hands stay hidden; only a card back is shown.
						if (curNoPlayer != this._noPlayer)
						{
							this._players[index].cardBack.SetActive(true);
						}
					}
					if (this._players[index].BoLuot)
					{
						this._totalBoLuot++;
					}
				}
				else
				{
					// Waiters are never shown as ready.
					this._players[index].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"), player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), false);
					this._players[index].SetPlayerExtraInfo(curNoPlayer, false, false, false);
				}
			}

			// Forces ClearBoard to hide every card before the snapshot's cards are shown again.
			this._isBoardClear = false;
			this.ClearBoard();
			this._cardThrowList.Clear();
			// Game status
			if (this._gameState == GameState.DANG_CHOI)
			{
				this._timeRemain = pars.GetFloat("timeRemain");
				this._curNoPlayer = pars.GetInt("curNoPlayer");
				// Only a seated local player has a hand; a waiter just watches.
				if (this._noPlayer <= this._totalPlayer)
				{
					this._players[0].IsReady = true;
					this._players[0].CardInHand = pars.GetIntArray("cardInHand").ToList();
					for (int i=0; i<this._players[0].CardInHand.Count; i++)
					{
						int card = this._players[0].CardInHand[i];
						this._cards[card - 9].SetActive(true);
						this._cards[card - 9].transform.position = new Vector3(0, 0);
						Card c = this._cards[card - 9].GetComponent<Card>();
						c.cardState = CardState.IN_USER;
						c.inUser = true;
						c.wasSelected = false;
					}
					// The hand is kept ascending. The layout order and the automatic play of
					// CardInHand[0] depend on this.
					this._players[0].CardInHand.Sort();
					this.MoveUserCardToPos(0);
					if (this._noPlayer == this._curNoPlayer)
					{
						this._btnDanhBai.SetActive(true);
						this._btnBoLuot.SetActive(true);
					}
				}
				// Cac bo bai tren ban
				ISFSArray cardThrowList = pars.GetSFSArray("cardThrowList");
				for (int i=0; i<cardThrowList.Count; i++)
				{
					// Sets are rebuilt in order, so the last one added is the set to beat.
					List<int> cardThrow = cardThrowList.GetIntArray(i).ToList<int>();
					for (int j=0; j<cardThrow.Count; j++)
					{
						this._cards[cardThrow[j] - 9].SetActive(true);
						this._cards[cardThrow[j] - 9].transform.position = new Vector3(0, 0);
					}
					this._cardThrowList.Add(cardThrow);
					this.MoveThrowCardToPos(cardThrow, string.Empty);
				}
			}
			else if (this._gameState == GameState.CHO_CHOI)
			{
				// Nguoi choi trong phong
				this._btnReady.SetActive(true);
				if (this._players[0].IsReady)
				{
					this._btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
				}
				else
				{
					this._btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
				}
			}
			else if (this._gameState == GameState.CHO_BAO_SAM)
			{
				this._timeRemain = pars.GetFloat("timeRemain");
				// Game da bat dau
				if (this._noPlayer <= this._totalPlayer)
				{
					this._players[0].IsReady = true;
					// Neu len duoc is choi
					this._players[0].CardInHand = pars.GetIntArray("cardInHand").ToList();
					for (int i=0; i<this._players[0].CardInHand.Count; i++)
					{
						int card = this._players[0].CardInHand[i];
						this._cards[card - 9].SetActive(true);
						this._cards[card - 9].transform.position = new Vector3(0, 0);
						Card c = this._cards[card - 9].GetComponent<Card>();
						c.cardState = CardState.IN_USER;
						c.inUser = true;
						c.wasSelected = false;
					}
					this._players[0].CardInHand.Sort();
					this.MoveUserCardToPos(0);
					if (!this._players[0].IsConfirm)
					{
						this._btnKhongSam.SetActive(true);
						this._btnSam.SetActive(true);
					}
				}
			}
			else if (this._gameState == GameState.CHO_THEM_NGUOI)
			{
				this.GameWaitPlayer();
			}

			if (pars.ContainsKey("onlineGiftInfo"))
			{
				this.onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
			}
			
			// Only from here may DoQueueCommand run queued events, which assume this state.
			this.isLoadGameDone = true;
		}

		// FOR COMMAND MESSAGE RELATED -----------
		void PlayerReady(SFSObject pars)
		{
			string userName = pars.GetUtfString("userName");
			bool isReady = pars.GetBool("isReady");
			for (int i=0; i<this._players.Length; i++)
			{
				if (this._players[i].UserName == userName)
				{
					this._players[i].IsReady = isReady;
					// Only the local seat updates the button. The last game's hands are still on
					// the board, so they are cleared here.
					if (i == 0)
					{
						this._btnReady.gameObject.SetActive(true);
						if (this._players[0].IsReady)
						{
							this._btnReady.GetComponentInChildren<Text>().text = "HỦY SẴN SÀNG";
						}
						else
						{
							this._btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
						}
						this.ClearBoard();
					}
					break;
				}
			}
		}

		void PlayerAutoKhongSam()
		{
			ISFSObject pars = SFSObject.NewInstance();
			SmartFox sfs = ConnectionManager.Connection;
			sfs.Send(new ExtensionRequest("PLAYER_KHONG_SAM", pars, sfs.LastJoinedRoom));
		}

		// Nguoi choi tu dong ha bai theo logic
		void PlayerAutoDanhBai()
		{
			// Plays the lowest card. CardInHand is sorted, and this runs only when the board is
			// empty.
			List<int> cardThrow = new List<int>();
			cardThrow.Add(this._players[0].CardInHand[0]);
			ISFSObject pars = SFSObject.NewInstance();
			pars.PutIntArray("cardThrow", cardThrow.ToArray());
			this.sfs.Send(new ExtensionRequest("PLAYER_DANH_BAI", pars, this.sfs.LastJoinedRoom));
		}

		// Nguoi choi tu dong bo luot
		void PlayerAutoBoLuot()
		{
			ISFSObject pars = SFSObject.NewInstance();
			this.sfs.Send(new ExtensionRequest("PLAYER_BO_LUOT", pars, this.sfs.LastJoinedRoom));
		}

		// Mot nguoi choi ko bao sam
		void PlayerKhongSam(SFSObject pars)
		{
			int noPlayer = pars.GetInt("noPlayer");
			int playerIndex = this.GetPlayerIndex(noPlayer);
			// A confirmed player's timer stops in Update.
			this._players[playerIndex].IsConfirm = true;
			this._players[playerIndex].progressTimer.fillAmount = 0;
			this._players[playerIndex].ShowAffect("Không sâm", PlayerAffectType.NOTHING);
			// Xoa nut bao sam va khong bao sam
			if (this._noPlayer == noPlayer)
			{
				this._btnSam.SetActive(false);
				this._btnKhongSam.SetActive(false);
			}
		}

		// Mot nguoi choi bao sam
		void PlayerBaoSam(SFSObject pars)
		{
			int noPlayer = pars.GetInt("noPlayer");
			int playerIndex = this.GetPlayerIndex(noPlayer);
			this._players[playerIndex].IsConfirm = true;
			this._players[playerIndex].progressTimer.fillAmount = 0;
			this._players[playerIndex].ShowAffect("Báo sâm", PlayerAffectType.EARN_CASH);
			// Xoa nut bao sam va khong bao sam
			if (this._noPlayer == noPlayer)
			{
				this._btnSam.SetActive(false);
				this._btnKhongSam.SetActive(false);
			}
		}

		// Mot nguoi choi danh bai
		void PlayerDanhBai(SFSObject pars)
		{
			Commons.SoundPlay(Audios.AUDIO_HA_BAI, this.mainAudioSource);
			// Neu la user thi xoa cac la bai o player, neu la player thi ve vi tri player
			this._curNoPlayer = pars.GetInt("noPlayer");
			List<int> cardThrow = pars.GetIntArray("cardThrow").ToList();
			// Added before MoveThrowCardToPos, which uses the list size to pick the new set's sort
			// order.
			this._cardThrowList.Add(cardThrow);
			int playerIndex = this.GetPlayerIndex(this._curNoPlayer);
			if (this._noPlayer == this._curNoPlayer)
			{
				// Loai cac bo bai ra khoi bai tren tay minh
				for (int i=0; i<cardThrow.Count; i++)
				{
					// Remove keeps the remaining hand sorted.
					this._players[0].CardInHand.Remove(cardThrow[i]);
					Card c = this._cards[cardThrow[i] - 9].GetComponent<Card>();
					c.cardState = CardState.NO_NEED;
					c.inUser = false;
					c.wasSelected = false;
				}
				this._btnDanhBai.SetActive(false);
				this._btnBoChon.SetActive(false);
				this._btnBoLuot.SetActive(false);
				this.MoveUserCardToPos(0);
			}
			else
			{
				// Set Position cac bo bai ve vi tri ng choi
				for (int i=0; i<cardThrow.Count; i++)
				{
					// Other players' cards start at their seat and then slide to the board.
					this._cards[cardThrow[i] - 9].transform.position = this._players[playerIndex].transform.position;
					this._cards[cardThrow[i] - 9].SetActive(true);
				}
			}
			string messageAffect = string.Empty;
			if (pars.ContainsKey("userMessageAffect"))
			{
				messageAffect = pars.GetUtfString("userMessageAffect");
			}
			this.MoveThrowCardToPos(cardThrow, messageAffect);
			// Ket thuc dem thoi gian cua nguoi hien tai
			this._players[playerIndex].progressTimer.fillAmount = 0;
			// Cap nhat noplayer va timer hien tai
			this._curNoPlayer = pars.GetInt("curNoPlayer");
			this._timeRemain = pars.GetFloat("timeRemain");
			// Neu toi luot ma con bai thi hien thi nut danh bai va bo luot
			if (this._noPlayer == this._curNoPlayer)
			{
				// With no cards left, nothing is offered.
				if (this._players[0].CardInHand.Count > 0)
				{
					this._btnDanhBai.SetActive(true);
					this._btnBoLuot.SetActive(true);
					// A set was just added, so GuideCardToThrow has a last set to read.
					this.GuideCardToThrow();
					Commons.Vibrate();
				}
			}
		}

		// Mot nguoi choi bo luot
		void PlayerBoLuot(SFSObject pars)
		{
			this._curNoPlayer = pars.GetInt("noPlayer");
			// Tinh toan tien bai cua nguoi bi an lan nay
			if (pars.ContainsKey("userAffect"))
			{
				// Tinh toan gia tri tien bi tac dong
				ISFSArray userAffect = pars.GetSFSArray("userAffect");
				for (int i=0; i<userAffect.Count; i++)
				{
					ISFSObject userInfo = userAffect.GetSFSObject(i);
					int noPlayer = userInfo.GetInt("noPlayer");
					int playerIndex = this.GetPlayerIndex(noPlayer);
					this._players[playerIndex].UserCash = userInfo.GetDouble("userCash");
					double cashAffect = userInfo.GetDouble("userCashAffect");
					this.ShowCashAffect(playerIndex, string.Empty, cashAffect);
				}
			}
			// Danh dau nguoi choi bo luot
			int curPlayerIndex = this.GetPlayerIndex(this._curNoPlayer);
			this._players[curPlayerIndex].BoLuot = true;
			if (this._noPlayer == this._curNoPlayer)
			{
				this._btnDanhBai.SetActive(false);
				this._btnBoChon.SetActive(false);
				this._btnBoLuot.SetActive(false);
				// Bo chon tat ca cac la bai cua minh
				foreach (int card in this._players[0].CardInHand)
				{
					this._cards[card - 9].GetComponent<Card>().wasSelected = false;
				}
				this.MoveUserCardToPos(0);
			}
			this._totalBoLuot++;
			// The round ends once all but one seated player have passed; for example, 4 players
			// and 3 passes. The board and every pass flag are cleared, and the next player leads.
			if (this._totalBoLuot >= this._totalPlayer - 1)
			{
				// Ket thuc vong, tat tat ca cac bo bai tren ban
				for (int i=0; i<this._cardThrowList.Count; i++)
				{
					for (int j=0; j<this._cardThrowList[i].Count; j++)
					{
						this._cards[this._cardThrowList[i][j] - 9].SetActive(false);
					}
				}
				this._cardThrowList.Clear();
				// Xoa trang thai bo luot
				for (int i=0; i<this._totalPlayer; i++)
				{
					int playerIndex = this.GetPlayerIndex(i + 1);
					this._players[playerIndex].BoLuot = false;
				}
				this._totalBoLuot = 0;
			}
			this._players[curPlayerIndex].progressTimer.fillAmount = 0;
			// Cap nhat noplayer va timer hien tai
			this._curNoPlayer = pars.GetInt("curNoPlayer");
			this._timeRemain = pars.GetFloat("timeRemain");
			// Neu toi luot ma con bai thi hien thi nut danh bai va bo luot
			if (this._noPlayer == this._curNoPlayer)
			{
				if (this._players[0].CardInHand.Count > 0)
				{
					this._btnDanhBai.SetActive(true);
					// GuideCardToThrow reads the last set on the board, so it is called only when
					// one exists.
					if (this._cardThrowList.Count > 0)
					{
						this._btnBoLuot.SetActive(true);
						this.GuideCardToThrow();
					}
					else
					{
						// Ko cho bo luot neu bat dau vong moi
						this._btnBoLuot.SetActive(false);
					}
					Commons.Vibrate();
				}
			}
		}

		// Mot nguoi choi bao 1
		void PlayerBao1(SFSObject pars)
		{
			Commons.SoundPlay(Audios.AUDIO_BAO_1, this.mainAudioSource);
			int noPlayer = pars.GetInt("noPlayer");
			int playerIndex = this.GetPlayerIndex(noPlayer);
			this._players[playerIndex].Bao1 = true;
			StartCoroutine(Commons.ShowChat("Báo 1 lá", this._players[playerIndex].gameObject, 2.0f));
			Commons.Vibrate();
		}

		void PlayerChangeCash(SFSObject pars)
		{
			int noPlayer = pars.GetInt("noPlayer");
			int playerIndex = this.GetPlayerIndex(noPlayer);
			double cashAffect = pars.GetDouble("userCashAffect");
			this._players[playerIndex].UserCash = pars.GetDouble("userCash");
			string message = pars.GetUtfString("userMessageAffect");
			this.ShowCashAffect(playerIndex, message, cashAffect);
		}

		IEnumerator ForceLeaveRoom()
		{
			this._btnReady.SetActive(false);
			yield return new WaitForSeconds(3.0f);
			reset();
			AutoFade.LoadLevel("Syrevia Lobby");
		}

		/// <summary>
		/// Preselects cards from the local hand that could beat the last set and shows the unselect
		/// button. If nothing is found, the current selection is left unchanged. Requires a
		/// non-empty _cardThrowList.
		/// </summary>
		void GuideCardToThrow()
		{
			// Sort first
			List<int> tempList = new List<int>(this._players[0].CardInHand);
			tempList.Sort();
			List<int> throwValueList = this.GetListValue(this._cardThrowList[this._cardThrowList.Count - 1]);
			// Raw values (a 2 stays 15) line up index by index with tempList, since both lists are
			// sorted.
			List<int> curValueList = this.GetOrgListValue(tempList);
			int throwValLenght = throwValueList.Count;
			// Only a single 2 gets a suggestion, answered with four of a kind; other single cards
			// get none.
			if (throwValLenght == 1)
			{
				if (throwValueList[0] == 15)
				{
					// Cu co la cuoi cung la 2
					if (curValueList.Count < 4)
					{
						return;
					}
					int beginIndex = -1;
					for (int i=0; i<curValueList.Count - 3; i++)
					{
						// In sorted values, equal values four apart mean four of a kind, e.g.
						// 7,7,7,7 at i..i+3.
						if (curValueList[i] == curValueList[i+3])
						{
							beginIndex = i;
							break;
						}
					}
					if (beginIndex >= 0)
					{
						for (int i=0; i<tempList.Count; i++)
						{
							Card c = this._cards[tempList[i] - 9].GetComponent<Card>();
							if (i >= beginIndex && i < beginIndex + 4)
							{
								c.wasSelected = true;
							}
							else
							{
								c.wasSelected = false;
							}
						}
						this._btnBoChon.SetActive(true);
					}
				}
			}
			else
			{
				PairType pairType = this.GetPairType(this._cardThrowList[this._cardThrowList.Count - 1]);
				List<int> availIndexList = new List<int>();
				if (pairType == PairType.DOC)
				{
					// Doc
					int count = 0;
					// Builds a run of consecutive values above the lowest thrown value, skipping
					// duplicates. For example, thrown 5-6-7 against a hand of 6,7,7,8 selects the
					// 6, one 7 and the 8. A run that would reach a 2 is abandoned.
					for (int i=0; i<curValueList.Count - 1; i++)
					{
						if (curValueList[i] > throwValueList[0])
						{
							if (count == 0)
							{
								count++;
								availIndexList.Add(i);
							}
							if (curValueList[i] + 1 == curValueList[i+1])
							{
								if (curValueList[i+1] == 15)
								{
									availIndexList.Clear();
									break;
								}
								count++;
								availIndexList.Add(i+1);
								if (count == throwValLenght)
								{
									break;
								}
							}
							else if (curValueList[i] != curValueList[i+1])
							{
								count = 0;
								availIndexList.Clear();
							}
						}
					}
					// A run shorter than the thrown one gives no suggestion.
					if (count != throwValLenght)
					{
						availIndexList.Clear();
					}
				}
				else if (pairType == PairType.NGANG)
				{
					// Ngang
					if (throwValueList.Count == 2 && throwValueList[0] == 15)
					{
						// Tim doi 2 lon nhat
						int index2 = -1;
						// Tim dc doi 2 dau tien
						if (curValueList.Count >= 8)
						{
							// A pair of 2s is answered with two fours of a kind, which needs at
							// least 8 cards. The first four of a kind is found, then a second one
							// after it.
							for (int i=0; i<curValueList.Count - 7; i++)
							{
								if (curValueList[i] == curValueList[i+3])
								{
									index2 = i;
									break;
								}
							}
							if (index2 >= 0)
							{
								int index3 = -1;
								availIndexList.AddRange(new List<int> {index2, index2 + 1, index2 + 2, index2 + 3});
								// tim dc doi 2 tiep theo
								for (int i=index2+4; i<curValueList.Count - 3; i++)
								{
									if (curValueList[i] == curValueList[i+3])
									{
										index3 = i;
										break;
									}
								}
								if (index3 > index2)
								{
									availIndexList.AddRange(new List<int> {index3, index3 + 1, index3 + 2, index3 + 3});
								}
							}
						}
					}
					else
					{
						int beginIndex = -1;
						// Looks for a same-value group of the thrown size above the thrown value;
						// for example, a pair of 9s is met by the first pair of 10s or higher.
						for (int i=0; i<curValueList.Count - throwValLenght + 1; i++)
						{
							if (curValueList[i] > throwValueList[0])
							{
								if (curValueList[i] == curValueList[i+throwValLenght-1])
								{
									beginIndex = i;
									break;
								}
							}
						}
						if (beginIndex >= 0)
						{
							for (int i=beginIndex; i<beginIndex+throwValLenght; i++)
							{
								availIndexList.Add(i);
							}
						}
					}
				}
				if (availIndexList.Count > 0)
				{
					for (int i=0; i<tempList.Count; i++)
					{
						Card c = this._cards[tempList[i] - 9].GetComponent<Card>();
						if (availIndexList.Contains(i))
						{
							c.wasSelected = true;
						}
						else
						{
							c.wasSelected = false;
						}
					}
					this._btnBoChon.SetActive(true);
				}
			}
			// The relayout raises the chosen cards.
			this.MoveUserCardToPos(0);
		}

		// BUTTON FUNCTION -----------------------
		public void PlayerLeaveRoom()
		{
			// Neu dang choi thi dang ky roi ban
			if (this._players[0].NoPlayer <= this._totalPlayer)
			{
				// A seated player cannot leave mid-game. The prompt toggles a registration that
				// GameWaitPlayer and GameWaiting act on after the deal.
				if (this._gameState == GameState.DANG_CHOI || this._gameState == GameState.CHO_BAO_SAM)
				{
					string message = "Bạn đăng ký rời bàn khi hết ván?";
					if (this.regLeave)
					{
						message = "Bạn hủy đăng ký rời bàn?";
					}
					this.modalPanel.Show(message, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
					return;
				}
			}
			this.reset();
			this.sfs.Send(new LeaveRoomRequest());
			AutoFade.LoadLevel("Syrevia Lobby");
		}

		void GameWaitPlayer()
		{
			// A registered leave is carried out here, between deals.
			if (this.regLeave)
			{
				this.PlayerLeaveRoom();
				return;
			}
			this._gameState = GameState.CHO_THEM_NGUOI;
			// Xoa tat ca cac nguoi xem, nguoi choi cu
			for (int i=1; i<this._players.Length; i++)
			{
				if (this._players[i].IsActive())
				{
					this._players[i].Leave();
				}
			}
			this._btnReady.SetActive(false);
			this.ClearBoard();
			// Only one dot animation may run, so the old one is stopped first.
			if (waitPlayerProcess != null) StopCoroutine(waitPlayerProcess);
			waitPlayerProcess = StartCoroutine(WaitPlayer());
		}

		void GameWaiting(SFSObject pars)
		{
			if (this.regLeave)
			{
				this.PlayerLeaveRoom();
				return;
			}
			this._gameState = GameState.CHO_CHOI;
			this._noPlayer = pars.GetInt("noPlayer");
			ISFSArray noPlayerList = pars.GetSFSArray("noPlayerList");
			this._totalPlayer = 0;
			// Between games nobody is seated: everyone counts as a waiter and _totalPlayer is 0.
			this._totalWaiter = noPlayerList.Count;
			for (int i=0; i<noPlayerList.Count; i++)
			{
				ISFSObject playerInfo = noPlayerList.GetSFSObject(i);
				int curNoPlayer = playerInfo.GetInt("noPlayer");
				int index = this.SetPlayerIndex(curNoPlayer, this._totalWaiter);
				this._players[index].SetActive(true);
				this._players[index].SetPlayerInfo(playerInfo.GetUtfString("userID"), playerInfo.GetUtfString("userName"), playerInfo.GetUtfString("displayName"), playerInfo.GetDouble("userCash"), playerInfo.GetUtfString("userAvatar"), playerInfo.GetInt("sex"), playerInfo.GetInt("vipID"), playerInfo.GetDouble("star"), false);
				this._players[index].SetPlayerExtraInfo(curNoPlayer, false, false, false);
			}

			// Seats past the listed players are emptied. This relies on the listed turn numbers
			// mapping to seats 0..count-1.
			for (int i=noPlayerList.Count; i<this._players.Length; i++)
			{
				this._players[i].Leave();
			}
			this._btnReady.SetActive(true);
			this._btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
		}

		void GameStart(SFSObject pars)
		{
			this._gameState = GameState.CHO_BAO_SAM;
			this._noPlayer = pars.GetInt("noPlayer");
			this._totalPlayer = pars.GetInt("totalPlayer");
			// Everyone listed is now seated and ready; no waiters remain during the deal.
			this._totalWaiter = 0;
			this._totalBoLuot = 0;
			ISFSArray noPlayerList = pars.GetSFSArray("noPlayerList");
			for (int i=0; i<noPlayerList.Count; i++)
			{
				ISFSObject playerInfo = noPlayerList.GetSFSObject(i);
				int curNoPlayer = playerInfo.GetInt("noPlayer");
				int index = this.SetPlayerIndex(curNoPlayer, this._totalPlayer);
				this._players[index].SetActive(true);
				this._players[index].SetPlayerInfo(playerInfo.GetUtfString("userID"), playerInfo.GetUtfString("userName"), playerInfo.GetUtfString("displayName"), playerInfo.GetDouble("userCash"), playerInfo.GetUtfString("userAvatar"), playerInfo.GetInt("sex"), playerInfo.GetInt("vipID"), playerInfo.GetDouble("star"), true);
				this._players[index].SetPlayerExtraInfo(curNoPlayer, false, false, false);
				if (this._noPlayer != curNoPlayer)
				{
					this._players[index].cardBack.SetActive(true);
				}
			}

			for (int i=noPlayerList.Count; i<this._players.Length; i++)
			{
				this._players[i].Leave();
			}

			this._players[0].CardInHand = pars.GetIntArray("cardInHand").ToList();
			for (int i=0; i<this._players[0].CardInHand.Count; i++)
			{
				int card = this._players[0].CardInHand[i];
				this._cards[card - 9].SetActive(true);
				this._cards[card - 9].transform.position = new Vector3(0, 0);
				Card c = this._cards[card - 9].GetComponent<Card>();
				c.cardState = CardState.IN_USER;
				c.inUser = true;
				c.wasSelected = false;
			}
			this._players[0].CardInHand.Sort();
			Commons.SoundPlay(Audios.AUDIO_CHIA_BAI, this.mainAudioSource);
			Commons.Vibrate();
			this.MoveUserCardToPos(0);

			this._timeRemain = pars.GetFloat("timeRemain");
			this._btnReady.SetActive(false);
			// The Sâm call phase starts. If the timer runs out while these buttons are shown,
			// Update sends "no Sâm" automatically.
			this._btnKhongSam.SetActive(true);
			this._btnSam.SetActive(true);
		}

		void GamePlaying(SFSObject pars)
		{
			// Clears the Sâm-call timers and assumes at least five seats.
			for (int i=0; i<5; i++)
			{
				this._players[i].progressTimer.fillAmount = 0;
			}
			this._curNoPlayer = pars.GetInt("curNoPlayer");
			this._timeRemain = pars.GetFloat("timeRemain");
			this._gameState = GameState.DANG_CHOI;
			if (this._noPlayer == this._curNoPlayer)
			{
				// The first play opens a round on an empty board, so passing is not offered.
				this._btnDanhBai.SetActive(true);
				Commons.Vibrate();
			}
		}

		void GameFinished(SFSObject pars)
		{
			this._gameState = GameState.KET_THUC;
			ISFSArray userAffect = pars.GetSFSArray("userAffect");
			for (int i=0; i<userAffect.Count; i++)
			{
				ISFSObject userInfo = userAffect.GetSFSObject(i);
				int noPlayer = userInfo.GetInt("noPlayer");
				int playerIndex = this.GetPlayerIndex(noPlayer);
				if (userInfo.ContainsKey("cardInHand"))
				{
					// Another hand is revealed only when the server sends it; otherwise the stored
					// list is kept.
					this._players[playerIndex].CardInHand = userInfo.GetIntArray("cardInHand").ToList();
				}
				this._players[playerIndex].UserCash = userInfo.GetDouble("userCash");
				string messageAffect = userInfo.GetUtfString("userMessageAffect");
				double cashAffect = userInfo.GetDouble("userCashAffect");
				this.ShowCashAffect(playerIndex, messageAffect, cashAffect);
				// Hien thi cac la bai cua nguoi khac tren ban
				for (int j=0; j<this._players[playerIndex].CardInHand.Count; j++)
				{
					int card = this._players[playerIndex].CardInHand[j];
					if (noPlayer != this._noPlayer)
					{
						this._cards[card - 9].SetActive(true);
						this._cards[card - 9].transform.position = this._players[playerIndex].transform.position;
					}
					else
					{
						Card c = this._cards[card - 9].GetComponent<Card>();
						c.inUser = false;
					}
				}
				this.MoveUserCardToPos(playerIndex);
			}
			this._btnDanhBai.SetActive(false);
			this._btnBoLuot.SetActive(false);
			this._btnBoChon.SetActive(false);
			this._btnKhongSam.SetActive(false);
			this._btnSam.SetActive(false);
			this._cardThrowList.Clear();
			// The final hands stay on screen; PlayerReady clears them when the local player
			// readies again.
			this._isBoardClear = false;
		}

		void OnlineGiftStart(SFSObject pars)
		{
			ISFSObject gift = pars.GetSFSObject("onlineGiftInfo");
			this.onlineGift.Init(gift);
		}
		// ------------------------------------

		// OTHER FUNCTIONS -----------------------
		public void ClearBoard()
		{
			if (this._isBoardClear)
			{
				return;
			}
			this._isBoardClear = true;
			// All 52 cards are hidden, recentred and have their borders turned off.
			for (int i=0; i<52; i++)
			{
				this._cards[i].transform.position = new Vector3(0, 0);
				Card c = this._cards[i].GetComponent<Card>();
				c.Border.gameObject.SetActive(false);
				this._cards[i].SetActive(false);
			}
		}

		public void MoveUserCardToPos(int playerIndex)
		{
			// Card scale
			Vector3 scale = new Vector3(0.35f, 0.35f);
			int lenght;
			float maxWidth;
			float dx = 0.4f;
			float dy = 0.6f;
			switch (playerIndex)
			{
			case 0:
				// The local hand is fanned over 10 units from x = -5, with the step capped at 1.4.
				// Ten cards give 10/9 ≈ 1.11. A single card divides by zero in float and gets
				// infinity, which the cap turns into 1.4.
				scale = new Vector3(0.6f, 0.6f);
				lenght = this._players[0].CardInHand.Count;
				maxWidth = 10.0f;
				dx = maxWidth / (lenght - 1);
				if (dx > 1.4f)
				{
					dx = 1.4f;
				}
				Vector3 beginPos = new Vector3(-5f, -3f);
				for (int i=0; i < lenght; i++)
				{
					int card = this._players[0].CardInHand[i];
					this._cards[card - 9].transform.localScale = scale;
					this._cards[card - 9].GetComponent<Card>().orderInLayer = i;
					Card c = this._cards[card - 9].GetComponent<Card>();
					if (!c.wasSelected)
					{
						c.MoveCard(beginPos, scale, false);
					}
					else
					{
						// Selected cards are raised by 0.5.
						c.MoveCard(new Vector3(beginPos.x, beginPos.y + 0.5f), scale, false);
					}
					beginPos.x += dx;
				}
				break;
			// Seats 1 and 4 stack the hand vertically around the seat centre, 0.6 apart; seats 2
			// and 3 lay it out horizontally, 0.4 apart. Other indexes are not laid out.
			case 1:
			case 4:
				Vector3 center = Commons.CenterPosOfRectTransform(this._players[playerIndex].GetComponent<RectTransform>());
				center.y += (this._players[playerIndex].CardInHand.Count - 1) * dy/2;
				for (int i=0; i<this._players[playerIndex].CardInHand.Count; i++)
				{
					int card = this._players[playerIndex].CardInHand[i];
					this._cards[card - 9].transform.localScale = scale;
					this._cards[card - 9].GetComponent<Card>().orderInLayer = i;
					Card c = this._cards[card - 9].GetComponent<Card>();
					c.MoveCard(center, scale, false);
					center.y -= dy;
				}
				break;
			case 2:
			case 3:
				center = Commons.CenterPosOfRectTransform(this._players[playerIndex].GetComponent<RectTransform>());
				center.x -= (this._players[playerIndex].CardInHand.Count - 1) * dx/2;
				for (int i=0; i<this._players[playerIndex].CardInHand.Count; i++)
				{
					int card = this._players[playerIndex].CardInHand[i];
					this._cards[card - 9].transform.localScale = scale;
					this._cards[card - 9].GetComponent<Card>().orderInLayer = i;
					Card c = this._cards[card - 9].GetComponent<Card>();
					c.MoveCard(center, scale, false);
					center.x += dx;
				}
				break;
			}
		}

		public void MoveThrowCardToPos(List<int> cardThrow, string message)
		{
			float dx = 0.6f;
			Vector3 scale = new Vector3(0.35f, 0.35f);
			// A random start inside a small area keeps successive sets from sitting exactly on top
			// of each other.
			Vector3 begin = new Vector3(Random.Range(-2f, 0), Random.Range(-0.5f, 1f));
			// Each set gets its own block of 20 sort orders, so newer sets draw above older ones.
			int startOrder = (this._cardThrowList.Count - 1) * 20;
			// GetPairType sorts cardThrow in place, and the list stored in _cardThrowList changes
			// with it. A straight holding a 2 (id above 56) is rotated so that aces and 2s (ids
			// above 52) come first; e.g. 3,4,A,2 becomes A,2,3,4. Such a straight always contains
			// a 3, so the loop ends.
			if (this.GetPairType(cardThrow) == PairType.DOC && cardThrow[cardThrow.Count - 1] > 56)
			{
				// Sap xep lai cac la bai doc
				while (cardThrow[cardThrow.Count - 1] > 52)
				{
					int card = cardThrow[cardThrow.Count - 1];
					cardThrow.RemoveAt(cardThrow.Count - 1);
					cardThrow.Insert(0, card);
				}
			}
			for (int i=0; i<cardThrow.Count; i++)
			{
				int card = cardThrow[i];
				this._cards[card - 9].transform.localScale = scale;
				this._cards[card - 9].GetComponent<Card>().orderInLayer = startOrder + i;
				Card c = this._cards[card - 9].GetComponent<Card>();
				c.MoveCard(begin, scale, false);
				begin.x += dx;
			}
			// Hien thi thong bao
			if (message.Length > 0)
			{
				begin.x -= (cardThrow.Count - 1) * dx / 2;
				StartCoroutine(Commons.TextFallDown(message, begin, new Vector3(2f, 2f), 1f, true, true, 1.0f));
			}
		}

		private int SetPlayerIndex(int curNoPlayer, int totalPlayer)
		{
			// Seat index relative to the local player, so the local player is always seat 0. For
			// example, with own number 3 of 4, number 4 goes to seat 1 and number 1 to 1 - 3 + 4 =
			// seat 2.
			int index = curNoPlayer - this._noPlayer;
			if (index < 0)
			{
				index += totalPlayer;
			}
			return index;
		}

		public int GetPlayerIndex(int curNoPlayer)
		{
			for (int i=0; i<this._players.Length; i++)
			{
				if (this._players[i].NoPlayer == curNoPlayer)
				{
					return i;
				}
			}
			// -1 when no seat holds that number.
			return -1;
		}

		public int GetPlayerIndex(string userName)
		{
			for (int i=0; i<this._players.Length; i++)
			{
				if (this._players[i].UserName == userName)
				{
					return i;
				}
			}
			return -1;
		}
		// ------------------------------------

		// Kiem tra cac bo bai tu choi hop le
		public bool CanThrow(List<int> cardThrow)
		{
			// An empty selection is never valid.
			if (cardThrow.Count == 0)
			{
				return false;
			}
			if (this._cardThrowList.Count == 0)
			{
				// Bat dau vong, cho phep ha bao cao
				if (cardThrow.Count == 1)
				{
					return true;
				}
				// When leading a round, any single card or any set that is not RAC may be played.
				if (this.GetPairType(cardThrow) != PairType.RAC)
				{
					return true;
				}
			}
			else
			{
				// Lay bo bai tren cung
				List<int> lastCardThrow = this._cardThrowList[this._cardThrowList.Count - 1];
				// A single card on top is compared by value only, so an equal value never beats
				// it.
				if (lastCardThrow.Count == 1)
				{
					// Bo cart tren cung la bao
					int cardThrowValue = (int) System.Math.Ceiling(lastCardThrow[0]/4f);
					// Tren cung la so 2
					if (cardThrowValue == 15)
					{
						// Chi co the ha tu quy ngang
						if (cardThrow.Count != 4)
						{
							return false;
						}
						if (this.GetPairType(cardThrow) != PairType.NGANG)
						{
							return false;
						}
						return true;
					}
					if (cardThrow.Count > 1)
					{
						return false;
					}
					// This is the value of the one card played; multi-card answers were rejected
					// above.
					int newCardValue = (int) System.Math.Ceiling(cardThrow[0]/4f);
					// La cuoi cung la 2 thi ko dc bao den
					if (this._players[0].CardInHand.Count == 1 && newCardValue == 15)
					{
						return false;
					}
					if (cardThrowValue >= newCardValue)
					{
						return false;
					}
					return true;
				}
				else
				{
					// Type cua bo bai tren cung
					PairType type = this.GetPairType(lastCardThrow);
					// GetPairType just sorted lastCardThrow, so [0] is its lowest id. Above 56
					// means a set of 2s, which only two fours of a kind (8 cards) can beat.
					if (type == PairType.NGANG && lastCardThrow[0] > 56)
					{
						// Cac quan tt tu
						if (cardThrow.Count != 8)
						{
							return false;
						}
						// Qtutu la cao nhat chi danh dc bo be hon
						List<int> orgList = this.GetOrgListValue(cardThrow);
						if (orgList[0] != orgList[3] || orgList[4] != orgList[7])
						{
							return false;	// tren cung la tu doi ma co 3 bai trong bai ha la loi, phai ha 2 doi
						}
						return true;
					}
					// La rac --> so bai phai bang
					if (cardThrow.Count != lastCardThrow.Count)
					{
						return false;
					}
					PairType pairType = this.GetPairType(cardThrow);
					// la rac hoac trung voi loai bai ben tren
					if (pairType != type)
					{
						return false;	// Cac bie la rac
					}
					// Sets of the same size and type are compared by their highest value after the
					// 3-2 wrap, so a straight A-2-3 ranks by its 3.
					List<int> lastValueList = this.GetListValue(lastCardThrow);
					List<int> cardValueList = this.GetListValue(cardThrow);
					// So sanh gia tri lon nhat cua 2 list
					if (cardValueList[cardValueList.Count - 1] <= lastValueList[lastValueList.Count - 1])
					{
						return false;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// RAC means not a valid set, NGANG is 2 to 4 cards of one value, and DOC is at least 3
		/// consecutive values. Sorts cardList in place.
		/// </summary>
		private PairType GetPairType(List<int> cardList)
		{
			if (cardList.Count == 1)
			{
				return PairType.RAC;
			}
			List<int> valueList = this.GetListValue(cardList);
			// Neu la bai giong nhau theo ngang
			if (valueList[0] == valueList[1])
			{
				// 2 duoi 4 cay
				if (valueList.Count > 4)
				{
					return PairType.RAC;	// Le tro
				}
				// 3 cay
				if (valueList.Count == 3)
				{
					// Ba la cung luon
					if (valueList[0] != valueList[2])
					{
						return PairType.RAC;
					}
				}
				// 4 quan
				if (valueList.Count == 4)
				{
					// Nhung la cung luon
					if (valueList[0] != valueList[2] || valueList[0] != valueList[3])
					{
						return PairType.RAC;
					}
				}
				return PairType.NGANG;
			}
			// Neu la cac la bai doc
			if (valueList[valueList.Count - 1] == 15 || valueList.Count == 2)	// 2 la chi co 1 cach danh
			{
				return PairType.RAC;
			}
			for (int i=0; i<valueList.Count - 1; i++)
			{
				if (valueList[i] + 1 != valueList[i+1])
				{
					return PairType.RAC;
				}
			}
			return PairType.DOC;
		}

		// Convert list to min value
		private List<int> GetListValue(List<int> cardList)
		{
			// Sorts the caller's list in place. When the lowest value is 3 and the set holds an
			// ace or a 2, those become 1 and 2, so a wrap-around run is consecutive: 3,4,14,15
			// becomes 1,2,3,4.
			cardList.Sort();
			List<int> valueList = new List<int>();
			for (int i=0; i<cardList.Count; i++)
			{
				int val = (int) System.Math.Ceiling(cardList[i]/4f);
				valueList.Add(val);
			}
			// Sap xep cac la bai 3--> 2
			if (valueList[0] == 3 && valueList[valueList.Count - 1] > 13)
			{
				for (int i=valueList.Count - 1; valueList[i] > 13; i--)
				{
					valueList[i] -= 13;
				}
				valueList.Sort();
			}
			return valueList;
		}

		// Convert to value but not rearrange 3 -> 10, J->J
		private List<int> GetOrgListValue(List<int> cardList)
		{
			// Sorts the caller's list in place. There is no wrap, so a 2 stays 15.
			cardList.Sort();
			List<int> valueList = new List<int>();
			for (int i=0; i<cardList.Count; i++)
			{
				int val = (int) System.Math.Ceiling(cardList[i]/4f);
				valueList.Add(val);
			}
			return valueList;
		}

		// Sap xep lai mang bat dau boi 2
		private List<int> GetListValueBegin2(List<int> cardList)
		{
			// Like GetListValue, but only 2s wrap (to 2): 3,4,15 becomes 2,3,4, and aces stay 14.
			cardList.Sort();
			List<int> valueList = new List<int>();
			for (int i=0; i<cardList.Count; i++)
			{
				int val = (int) System.Math.Ceiling(cardList[i]/4f);
				valueList.Add(val);
			}
			// Sap xep cac la bai 3--> 2
			if (valueList[0] == 3 && valueList[valueList.Count - 1] == 15)
			{
				for (int i=valueList.Count - 1; valueList[i] == 15; i--)
				{
					valueList[i] -= 13;
				}
				valueList.Sort();
			}
			return valueList;
		}

		private void ShowCashAffect(int playerIndex, string messageAffect, double cashAffect)
		{
			// Zero counts as a loss: it takes the else branch and plays the losing sound for the
			// local player.
			if (cashAffect > 0)
			{
				if (messageAffect.Length > 0)
				{
					if (this._gameState == GameState.KET_THUC)
					{
						this._players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.WIN);
					}
					else
					{
						this._players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.EARN_CASH);
					}
				}
				if (playerIndex == 0)
				{
					Commons.SoundPlay(Audios.AUDIO_WINNER, this.mainAudioSource);
				}
			}
			else
			{
				if (messageAffect.Length > 0)
				{
					// Neu la nguoi choi thi hien thi chu he tay
					if (playerIndex == 0)
					{
						this._players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.LOSE);
					}
					else
					{
						this._players[playerIndex].ShowAffect(messageAffect, PlayerAffectType.NOTHING);
					}
				}
				if (playerIndex == 0)
				{
					Commons.SoundPlay(Audios.AUDIO_LOSE, this.mainAudioSource);
				}
			}
			this._players[playerIndex].ShowCashAffect(cashAffect);
		}

		IEnumerator PlayerEarnExp(SFSObject pars)
		{
			double exp = pars.GetDouble("expEarn");
			// Nothing is shown for zero or negative experience.
			if (exp <= 0)
			{
				yield break;
			}

			yield return new WaitForSeconds(1.0f);
			GameObject textExp = (GameObject) Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
			textExp.GetComponent<Text>().text = string.Format("+{0:N0} exp", exp);
			textExp.transform.position = Commons.CenterPosOfRectTransform(this._players[0].GetComponent<RectTransform>());
			GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
			textExp.transform.SetParent(messageManager.transform);
			textExp.transform.localPosition = new Vector3(textExp.transform.localPosition.x, textExp.transform.localPosition.y + 10f);
			Vector3 newPos = new Vector3(textExp.transform.localPosition.x, textExp.transform.localPosition.y + 40f);
			textExp.transform.localScale = new Vector3(1f, 1f, 1f);
			StartCoroutine(Commons.MoveObjectToLocalPos(textExp, newPos, new Vector3(1f, 1f), 2.0f, true, true, 1.0f));

			bool isLevelUp = pars.GetBool("isLevelUp");
			if (!isLevelUp)
			{
				yield break;
			}

			yield return new WaitForSeconds(1.0f);
			StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(this._players[0].GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1f, true, true, 1.0f));

			// The level-up cash change is shown after the text animation.
			yield return new WaitForSeconds(1.5f);
			// Thay doi tien sau khi len level
			this.ShowCashAffect(0, string.Empty, pars.GetDouble("userCashAffect"));
			this._players[0].UserCash = pars.GetDouble("userCash");
		}

		private IEnumerator WaitPlayer()
		{
			int dot = 0;
			float count1 = 0;
			// count2 starts at -1 so the first dot appears on the first frame. After that a dot is
			// added every 0.2 s, cycling through 0 to 3 dots.
			float count2 = -1f;
			string str = "Chờ thêm người để chơi";
			while (this._gameState == GameState.CHO_THEM_NGUOI)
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
					}
					else
					{
						str = str + ".";
					}
					this._txtWaitPlayer.text = str;
				}
				yield return null;
			}
			this._txtWaitPlayer.text = string.Empty;
		}

		// METHOD FOR REQUEST ------------------------------
		public void ShowModal(string msg)
		{
			modalPanel.Show(msg, string.Empty, false, "OK", null);
		}

		// Tin nhan bot chay tren man hinh
		private void PublicMessage(string msg)
		{
			Vector3 destination = new Vector3(0, 4);
			StartCoroutine(Commons.ShowMessage(msg, destination, 3));
		}

		// Click button
		private void RegLeaveOk_OnClick()
		{
			// The same confirm button both registers and cancels, so it toggles.
			this.regLeave = !this.regLeave;
			string message = "Đăng ký rời bàn thành công";
			if (!this.regLeave)
			{
				message = "Hủy đăng ký rời bàn thành công";
			}
			this.PublicMessage(message);
		}

		private void RegLeaveCancel_OnClick()
		{
			// Cancel leave
		}
	}
}
