/*
 * Runs the client side of a four-seat card table over a SmartFox connection, turning server
 * extension responses into seat layout, card animation, timers and button states. Awake builds a
 * pool of 100 card objects, registers listeners and sends PLAYER_ENTER_ROOM, whose GAME_STATE
 * reply goes to LoadCurrentGame. Failed responses and a few commands are handled at once in
 * ResponseReceived; all other successful responses go into eventList, which DoQueueCommand replays
 * one at a time through DoCommand once LoadCurrentGame has finished. Slot 0 of ListPlayers is the
 * local user, and GetPlayerIndex maps server seat indexes onto local slots. The _starting and
 * _finishing flags make room-enter, room-exit, ready and game-start handling wait for each other,
 * while _gameState gates timers, animations and the button logic in the CurrentPlayer setter.
 */
using Syrevia.Utility;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Syrevia.Chan
{
	/// <summary>
	/// Needs an AudioSource on the same GameObject and at least four Player slots in ListPlayers,
	/// since many loops here hard-code the range 0..3.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		/// <summary>
		/// Fallback thinking time in seconds, used whenever a zero or negative waiting time is
		/// stored or read.
		/// </summary>
		private const int defaultThinkingTime = 15;

		/// <summary>
		/// Number of seated players including the local one; it restarts at 1 on each seat rebuild,
		/// and ThemPlayer increments it and picks the seat layout from the new value.
		/// </summary>
		private int _numberOfPlayer;
		/// <summary>
		/// Server-reported player count for the round, set in GameStart and read by ChiaBai to pick
		/// the deal animation for 2, 3 or 4 players.
		/// </summary>
		private int _numberOfReadyPlayer;
		/// <summary>
		/// Server seat index of the previous winner; ChiaBai converts it to a local slot to decide
		/// where the turned card goes.
		/// </summary>
		private int _lastWinner;
		/// <summary>
		/// _currentPlayer holds the server seat index of the player to act, while
		/// _currentPlayerClient below is the local slot (0..3) that index maps to.
		/// </summary>
		private int _currentPlayer;
		/// <summary>
		/// While set, OnUserEnterRoomDelay, OnUserExitRoomDelay and PLAYER_READY handling wait;
		/// GameResult sets it and GameFinished clears it.
		/// </summary>
		private bool _finishing;
		/// <summary>
		/// Set for the length of GameStart and of OnUserEnterRoomDelay so that seat changes do not
		/// overlap.
		/// </summary>
		private bool _starting;
		private int _currentPlayerClient;

		/// <summary>
		/// Table anchors indexed by local slot: 0 is the local seat at the bottom, then right,
		/// above and left. They serve as deal targets, and index 2 is the horizontal anchor for the
		/// end-of-round rows in HaBai.
		/// </summary>
		private Vector3[] _posChiaBai = {
		  new Vector3(0.0f, -1.75f, 0.0f),        // Below
          new Vector3(2.0f, 0.5f, 0.0f),          // Right
          new Vector3(0.0f, 2.25f, 0.0f),         // Above
          new Vector3(-2.0f, 0.5f, 0.0f),         // Left
        };
		/// <summary>
		/// Full card size used for the hand and the highlighted card; _scaleDistributeCard is the
		/// smaller size for cards laid on the table.
		/// </summary>
		private Vector3 _cardScale = new Vector3(0.15f, 0.15f, 1.0f);
		private Vector3 _posDock = new Vector3(0, 0, 0);
		private Vector3 _scaleDistributeCard = new Vector3(0.12f, 0.12f, 1.0f);

		/// <summary>
		/// Vertical offset used to place the turned card below the deal piles during ChiaBai.
		/// </summary>
		private float _openCardPaddingTop = -1.4f;
		/// <summary>
		/// When true, the next XepDanhSachPlayer rebuilds all seats instead of only checking the
		/// server list for changes. It starts true and is set again by a newcomer arriving
		/// mid-round, by COMMON_REQUEST and by LoadCurrentGame.
		/// </summary>
		private bool _xepLaiPlayer = true;
		/// <summary>
		/// Stored thinking time; read it through TimeWaiting, which never returns a value of zero
		/// or less.
		/// </summary>
		private float _timeWaiting = defaultThinkingTime;

		/// <summary>
		/// Set by the server's PLAYER_LEAVE reply and cleared by RegLeaveCancel_OnClick;
		/// GameFinished calls PlayerLeaveRoom while it is still set, carrying out a leave requested
		/// mid-round.
		/// </summary>
		private bool regLeave;

		public GameObject Dock;
		public GameObject DockCard;
		/// <summary>
		/// Card ids last received under PARS_LIST_NOC; XemNoc shows them in a row.
		/// </summary>
		public int[] ListDockCard;
		/// <summary>
		/// Pool of 100 card objects built in Awake. A card id is also its index here, so every
		/// server card id is used directly as ListCards[id].
		/// </summary>
		public GameObject[] ListCards;
		public GameObject ListCardGroup;
		public Player[] ListPlayers;
		public PLAYER_STATE PlayerState;
		public GameObject ChooseResultDialog;
		public OnlineGift onlineGift;

		/// <summary>
		/// The DoCommand coroutine that is running now; DoQueueCommand yields on it before starting
		/// the next queued event.
		/// </summary>
		Coroutine eventProcess;
		/// <summary>
		/// Successful server responses waiting for DoCommand, in arrival order.
		/// </summary>
		List<QueueEvent> eventList;
		AudioSource mainAudioSource;
		ModalPanel PanelModal;
		public GameObject PanelChiaBai;
		public GameObject _btnReady;
		public GameObject _btnBack;
		public GameObject _btnBocBai;
		public GameObject _btnAnBai;
		public GameObject _btnDanhBai;
		public GameObject _btnDuoi;
		public GameObject _btnChiu;
		public GameObject _btnBoChiu;
		public GameObject _btnU;
		public GameObject _btnBoU;
		public GameObject _btnXuongTuDong;
		public GameObject _btnXemNoc;
		public Text _txtCardRemain;
		public Text _txtGameCash;
		public Text _txtTableInf;
		public Text _txtGa;
		public Image _imgGa;
		public ChatManager _chatManager;
		public Animator _animator;
		private GameState _gameState;
		private int _cardRemain;
		/// <summary>
		/// Card id of the card now in play. Update draws its countdown ring, and XepLaBai animates
		/// it differently from the other cards.
		/// </summary>
		private int turningCard;
		/// <summary>
		/// Seconds left on the visible countdown; Update subtracts frame time from it and the
		/// TimeWaiting setter resets it.
		/// </summary>
		private float _timeRemain;
		/// <summary>
		/// ClearBoard returns early while this is true, so callers that need a fresh board set it
		/// to false first (PLAYER_READY, HaBai).
		/// </summary>
		public bool _isBoardClear;
		public double GameCash;
		/// <summary>
		/// Pot amount behind the TienGa property; LoadCurrentGame writes it directly when it must
		/// not start the delayed label update.
		/// </summary>
		private double tienGa;
		public bool HuongDan;
		public bool CoGa;
		public bool U417;

		private string currencyCode;

		public SmartFox sfs;

		/// <summary>
		/// Setting this maps the server index to a local slot and, only when _gameState is PLAYING,
		/// recomputes the local player's action buttons from PlayerState. Callers that want the new
		/// buttons therefore assign PlayerState before this property.
		/// </summary>
		public int CurrentPlayer
		{
			get { return _currentPlayer; }
			set
			{
				_currentPlayer = value;
				// Clears the previous slot's ring before _currentPlayerClient is replaced, since
				// after the reassignment the old slot is no longer known.
				ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
				// readyOnly is true, so the index is looked up among ready seats; if it matches
				// none, GetPlayerIndex falls back to another slot, which the Index check on the
				// next condition guards against.
				_currentPlayerClient = GetPlayerIndex(_currentPlayer, true);

				if (_gameState == GameState.PLAYING)
				{
					// Hides every move button when the turn belongs to another slot, when the
					// local player is flagged LoiDuoiNoc, or when slot 0's own index differs from
					// the acting index.
					if (_currentPlayerClient != 0 || ListPlayers[0].LoiDuoiNoc || ListPlayers[0].Index != _currentPlayer)
					{
						_btnDanhBai.SetActive(false);
						_btnAnBai.SetActive(false);
						_btnBocBai.SetActive(false);
						_btnDuoi.SetActive(false);
						_btnChiu.SetActive(false);
						_btnBoChiu.SetActive(false);
					}
					else if (_currentPlayerClient == 0)
					{
						// In GET the local player chooses between the eat and draw buttons; any
						// leftover throw or discard button is hidden.
						if (PlayerState == PLAYER_STATE.GET)
						{
							if (_btnXemNoc.activeSelf)
							{
								_btnXemNoc.SetActive(false);
							}
							_btnAnBai.SetActive(true);
							_btnBocBai.SetActive(true);
							if (_btnDanhBai.activeSelf)
							{
								_btnDanhBai.SetActive(false);
							}
							if (_btnDuoi.activeSelf)
							{
								_btnDuoi.SetActive(false);
							}
							Commons.Vibrate();
						}
						else if (PlayerState == PLAYER_STATE.OPEN)
						{
							// Eat and discard are offered only while more than one card remains;
							// with _cardRemain at 1 the buttons are left as they were.
							if (_cardRemain > 1)
							{
								_btnAnBai.SetActive(true);
								_btnDuoi.SetActive(true);
								Commons.Vibrate();
							}
						}
						else if (PlayerState == PLAYER_STATE.CHIU)
						{
							// The chiu pair is offered under the same remaining-card rule, and
							// every other move button is hidden whatever the count is.
							if (_cardRemain > 1)
							{
								_btnChiu.SetActive(true);
								_btnBoChiu.SetActive(true);
								Commons.Vibrate();
							}
                            _btnDanhBai.SetActive(false);
                            _btnBocBai.SetActive(false);
                            _btnAnBai.SetActive(false);
                            _btnDuoi.SetActive(false);
						}
						else if (PlayerState == PLAYER_STATE.TURN)
						{
							_btnDanhBai.SetActive(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts active seats among slots 0..3 only; slot 0 is activated in Awake, so in practice
		/// the result is at least 1.
		/// </summary>
		public int NumberOfActivePlayer
		{
			get
			{
				int count = 0;
				for (int i = 0; i < 4; i++)
				{
					if (ListPlayers[i].IsActive())
					{
						++count;
					}
				}
				return count;
			}
		}

		public GameState getGameState
		{
			get { return _gameState; }
		}

		/// <summary>
		/// Write-only: stores the deck count, which the button logic compares against 1, and shows
		/// it in the label.
		/// </summary>
		public int CardsRemain
		{
			set
			{
				_cardRemain = value;
				_txtCardRemain.text = value.ToString();
			}
		}

		/// <summary>
		/// Both accessors map a non-positive time to defaultThinkingTime. The setter also restarts
		/// the countdown, so assigning 0 leaves _timeWaiting and _timeRemain at 15.
		/// </summary>
		public float TimeWaiting
		{
			get
			{
				if (_timeWaiting <= 0)
				{
					return defaultThinkingTime;
				}
				else
				{
					return _timeWaiting;
				}
			}
			set
			{
				_timeWaiting = value;
				if (_timeWaiting <= 0)
				{
					_timeWaiting = defaultThinkingTime;
				}
				_timeRemain = _timeWaiting;
			}
		}

        /// <summary>
        /// Zero clears the pot and label at once. Any other value is stored at once, but the label
        /// changes after CapNhatGa's one-second wait, which matches the one-second CashFly
        /// animation the callers start first.
        /// </summary>
        public double TienGa
        {
            get { return tienGa; }

            set
            {
                if (value == 0)
                {
                    tienGa = 0;
                    _txtGa.text = "$0";
                }
                else
                {
                    tienGa = value;
                    StartCoroutine(CapNhatGa());
                }
            }
        }

        /// <summary>
        /// Reads tienGa only after the wait, so if the value changes again within that second, the
        /// label shows the latest value.
        /// </summary>
        IEnumerator CapNhatGa()
        {
            yield return new WaitForSeconds(1f);

            _txtGa.text = string.Format("${0}", Commons.GetFriendlyNumber(tienGa));
        }

        /// <summary>
        /// The order matters: the shared connection must exist before listeners are added, the
        /// room's currency must be read before the seats get it, and the queue coroutine and
        /// PLAYER_ENTER_ROOM request come last, after all state is set.
        /// </summary>
        private void Awake()
		{
			Application.runInBackground = true;
			isLoadGameDone = false;
			// Without an initialized connection the Login scene is loaded and nothing else is set
			// up; sfs stays null, which FixedUpdate and reset both check.
			if (ConnectionManager.IsInitialized)
			{
				sfs = ConnectionManager.Connection;
			}
			else
			{
				SceneManager.LoadScene("Login");
				return;
			}
			sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.AddEventListener(SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			sfs.AddEventListener(SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			sfs.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
            sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            // The joined room's currency code is passed to every seat and later decides which user
            // variable supplies a newcomer's cash.
            currencyCode = sfs.LastJoinedRoom.GetVariable("currencyCode").GetStringValue();

            mainAudioSource = GetComponent<AudioSource>();
			SettingDialog.audioSourceList = new List<AudioSource>
			{
				mainAudioSource
			};

			PanelModal = ModalPanel.Instance();
			PanelModal.Style = ModelStyle.DEFAULT;
			PanelModal.Opacity = 0.2f;
			SettingDialog.Instance().Style = ModelStyle.MAU_XAM;

			InviteManager _inviteManager = GameObject.FindGameObjectWithTag("InviteManager").GetComponent<InviteManager>();
			_inviteManager.GameName = Config.SFS_ZONE_CHAN;
			GetUserInfoInGame _getUserInfoInGame = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
			_getUserInfoInGame.GameName = Config.SFS_ZONE_CHAN;

			Dock.SetActive(false);
			DockCard.SetActive(false);
			// All slots start inactive and not ready; slot 0 is reactivated for the local user
			// below.
			for (int i = 0; i < ListPlayers.Length; i++)
			{
				ListPlayers[i].IsReady = false;
				ListPlayers[i].SetActive(false);
				ListPlayers[i].CurrencyCode = this.currencyCode;
			}

			// Builds the 100-card pool with CardId equal to the array index; the rest of the class
			// depends on this one-to-one mapping.
			ListCards = new GameObject[100];
			for (int i = 0; i < 100; ++i)
			{
				ListCards[i] = (GameObject)Instantiate(Resources.Load("Prefaps/Chan/ChanCard"));
				ListCards[i].name = "card_" + i;
				ListCards[i].transform.SetParent(ListCardGroup.transform);
				ListCards[i].transform.position = _posDock;
				ListCards[i].transform.localScale = _cardScale;
				Card card = ListCards[i].GetComponent<Card>();
				card.CardId = i;
				ListCards[i].SetActive(false);
			}

			// Initial counters: one seated player (the local user) and no command history for
			// XepLaBai.
			_gameState = GameState.WAITING;
			_lastWinner = 0;
			_numberOfPlayer = 1;
			_numberOfReadyPlayer = 0;
			cmd = string.Empty;
			lastCmd = string.Empty;
			lastPlayerId = 0;

            // The local user always takes slot 0. Index -1 means no server seat yet, until
            // UpdateOwner copies the real one.
            ListPlayers[0].SetActive(true);
            ListPlayers[0].SetPlayerInfo(sfs.MySelf, false);
			ListPlayers[0].SetPlayerExtraInfo(-1, 0);
            eventList = new List<QueueEvent>();
			// The queue consumer starts before the enter request is sent, but it does not run
			// commands until LoadCurrentGame sets isLoadGameDone.
			StartCoroutine(DoQueueCommand());
			PlayerEnterRoom();
		}

		/// <summary>
		/// Does nothing while waiting. Otherwise it counts down; below zero the countdown restarts
		/// from TimeWaiting, so a 15 s timer at -0.1 s jumps back to 15 and the ring loops rather
		/// than stopping.
		/// </summary>
		private void Update()
		{
			if (_gameState == GameState.WAITING)
			{
				return;
			}

			_timeRemain -= Time.deltaTime;

			if (_timeRemain < 0)
			{
				_timeRemain = TimeWaiting;
			}

			if (_gameState == GameState.PLAYING || _gameState == GameState.FINISH)
			{
				// The turning card's ring is drawn only while the local hand holds under 20 cards,
				// the round is not finished and the local state is not TURN.
				if (ListPlayers[0].CardInHand.Count < 20 && _gameState != GameState.FINISH
                    && PlayerState != PLAYER_STATE.TURN)
				{
					Commons.TimerCountDown(ListCards[turningCard].GetComponent<Card>().ProgressTimer, TimeWaiting, _timeRemain);
				}

				// During CHIU and CHO_U the seat ring is hidden instead of counting down.
				if (PlayerState == PLAYER_STATE.CHIU || PlayerState == PLAYER_STATE.CHO_U)
				{
					ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
				}
				else
				{
					Commons.TimerCountDown(ListPlayers[_currentPlayerClient].progressTimer, TimeWaiting, _timeRemain);
				}
			}
		}

		/// <summary>
		/// SmartFox queues network events until ProcessEvents is called, so every listener
		/// registered in Awake runs here on Unity's main thread.
		/// </summary>
		private void FixedUpdate()
		{
			if (sfs != null)
			{
				sfs.ProcessEvents();
			}
		}

		/// <summary>
		/// On failure it shows the server's message and restores the buttons that the failed
		/// request needs, so the player can try again. On success GAME_STATE, leave, force-leave
		/// and system messages are handled here, and all other commands are queued for DoCommand in
		/// arrival order.
		/// </summary>
		private void ResponseReceived(BaseEvent evt)
		{
			string dataCmd = (string)evt.Params["cmd"];
			SFSObject dataObj = (SFSObject)evt.Params["params"];

			bool status = dataObj.GetBool("status");
			if (!status)
			{
				string message = dataObj.GetUtfString(Constants.PARS_MESSAGE);
				if (!string.IsNullOrEmpty(message))
				{
					StartCoroutine(Commons.ShowMessage(message, new Vector3(0, 0), 3f));
				}

				switch (dataCmd)
				{
					case "PLAYER_READY":
						// A refused ready request re-enables the back button after 0.5 s and hides
						// the ready button if a round is already under way.
						StartCoroutine(EnableBackButton(true, 0.5f));
						if (_gameState != GameState.WAITING)
						{
							_btnReady.SetActive(false);
						}
						break;
					// If the server refuses the room entry, the client returns to the named lobby
					// scene.
					case "PLAYER_ENTER_ROOM":
						AutoFade.LoadLevel("Syrevia Games");
						break;
					// PLAYER_ERROR arrives with status false but still carries a seat to flag, so
					// it is handled rather than ignored.
					case "PLAYER_ERROR":
						PlayerError(dataObj);
						break;
					// A refused eat restores the buttons for the state the local player is in,
					// using the same rules as the CurrentPlayer setter.
					case "PLAYER_EAT_CARD":
						if (!ListPlayers[0].LoiDuoiNoc && _currentPlayerClient == 0)
						{
							if (PlayerState == PLAYER_STATE.GET)
							{
								_btnAnBai.SetActive(true);
								_btnBocBai.SetActive(true);
							}
							else if (PlayerState == PLAYER_STATE.OPEN)
							{
								if (_cardRemain > 1)
								{
									_btnAnBai.SetActive(true);
									_btnDuoi.SetActive(true);
								}
							}
						}
						break;
					case "PLAYER_THROW_CARD":
						if (!ListPlayers[0].LoiDuoiNoc && _currentPlayerClient == 0)
						{
							_btnDanhBai.SetActive(true);
						}
						break;
					case "PLAYER_U":
						break;
					case "PLAYER_BO_U":
						break;
				}
				return;
			}

			if (dataCmd == "SYREVIA_MESSAGE")
			{
				string title = dataObj.GetUtfString("title");
				string message = dataObj.GetUtfString("message");
				PanelModal.Show(message, title, false, "Đóng", null);
			}
			else if (dataCmd == "GAME_STATE")
			{
				LoadCurrentGame(dataObj);
			}
			else if (dataCmd == "PLAYER_LEAVE")
			{
				// The leave happens at once only if no round is running or the local player is not
				// part of it. Otherwise the back button is re-enabled and regLeave waits for
				// GameFinished.
				this.regLeave = dataObj.GetBool(Constants.PARS_IS_LEAVE);
				if (this.regLeave && (this._gameState == GameState.WAITING || !ListPlayers[0].IsReady))
				{
					this.ForceLeaveRoom();
				}
				else
				{
					_btnBack.GetComponent<Button>().interactable = true;
				}
			}
			else if (dataCmd == "FORCE_LEAVE")
			{
				this.ForceLeaveRoom();
			}
			else
			{
                // Queued commands run strictly one after another, so a long animation in one
                // delays all later ones.
                QueueEvent data = new QueueEvent(dataCmd, dataObj);
                eventList.Add(data);
            }
        }
		/// <summary>
		/// Listeners are removed before the scene change, so this object stops receiving connection
		/// events.
		/// </summary>
		private void OnConnectionLost(BaseEvent evt)
		{
			reset();
			AutoFade.LoadLevel("Login");
		}
		/// <summary>
		/// After a reconnect the enter request is sent again, and the GAME_STATE reply reloads the
		/// whole table.
		/// </summary>
		private void OnConnectionResume(BaseEvent evt)
		{
			PlayerEnterRoom();
		}
		private void OnConnectionRetry(BaseEvent evt)
		{
			Waiting.Start();
		}

		/// <summary>
		/// Shows a chat bubble or emote at the sender's seat. The message text doubles as the
		/// Animator trigger name when isIcon is set, and senders without a seat get the text near
		/// the top of the screen.
		/// </summary>
		private void OnPublicMessage(BaseEvent evt)
		{
			User sender = (User)evt.Params["sender"];
			string message = (string)evt.Params["message"];
			SFSObject data = (SFSObject)evt.Params["data"];
			bool isIcon = data.GetBool("isIcon");

			int playerIndex = GetPlayerIndex(sender.Name, false);
			// The name lookup falls back to some slot when no seat matches, so the name is
			// compared again to confirm a real match.
			if (playerIndex < 0 || ListPlayers[playerIndex].UserName != sender.Name)
			{
				Vector3 pos = new Vector3(0, 4);
				StartCoroutine(Commons.ShowMessage(message, pos, 3f));
				return;
			}
			if (isIcon)
			{
				_animator.transform.position = Commons.CenterPosOfRectTransform(ListPlayers[playerIndex].imgAvatar.GetComponent<RectTransform>());
				_animator.SetTrigger(message);
			}
			else
			{
				StartCoroutine(Commons.ShowChat(message, ListPlayers[playerIndex].gameObject, 2f));
			}
		}

		private void OnUserEnterRoom(BaseEvent evt)
		{
			StartCoroutine(OnUserEnterRoomDelay(evt));
		}

		/// <summary>
		/// Waits in 0.1 s steps while a start or finish is in progress, giving up after about 3 s
		/// (31 steps) even if a flag is still set. It then holds _starting until the newcomer is
		/// seated.
		/// </summary>
		private IEnumerator OnUserEnterRoomDelay(BaseEvent evt)
		{
			float waitingTime = 0;
			while (_finishing || _starting)
			{
				waitingTime += 0.1f;
				yield return new WaitForSeconds(0.1f);
				if (waitingTime > 3)
				{
					break;
				}
			}
			_starting = true;

			bool exists = false;
			User user = (User)evt.Params["user"];

			// The newcomer gets the highest server index seen plus one; with seats at indexes 0
			// and 1 and two empty slots at -1, the new player receives index 2.
			int maxIndex = 0;
			for (int i = 0; i < ListPlayers.Length; i++)
			{
				if (maxIndex < ListPlayers[i].Index)
				{
					maxIndex = ListPlayers[i].Index;
				}
				// A user who already has a slot, for example after reconnecting, is only
				// reactivated and not added again.
				if (ListPlayers[i].UserName == user.Name)
				{
					if (!ListPlayers[i].IsActive())
					{
						ListPlayers[i].SetActive(true);
					}
					exists = true;
				}
			}

			if (!exists)
			{
				// Between rounds the player is added through ThemPlayer, which also rearranges
				// seats. Cash comes from UserCash when the room currency equals the literal
				// compared below, and from UserCash_S otherwise.
				if (_gameState == GameState.WAITING)
				{
					double userCash = 0;
					if ("KMK".Equals(currencyCode))
					{
						userCash = user.GetVariable("UserCash").GetDoubleValue();
					}
					else
					{
						userCash = user.GetVariable("UserCash_S").GetDoubleValue();
					}

					ThemPlayer(user.GetVariable("UserID").GetStringValue(),
						user.Name, maxIndex + 1, userCash, 0,
						user.GetVariable("UserAvatar").GetStringValue(),
						string.Empty,
						user.GetVariable("DisplayName").GetStringValue(),
						user.GetVariable("Sex").GetIntValue(),
						user.GetVariable("UserVipID").GetIntValue(),
						user.GetVariable("Star").GetDoubleValue(),
						false);
				}
				else
				{
					// During a round the newcomer goes into the first free slot, and _xepLaiPlayer
					// makes the next server player list rebuild the seats properly.
					_xepLaiPlayer = true;
					for (int i = 0; i < 4; i++)
					{
						if (!ListPlayers[i].IsActive())
						{
							ListPlayers[i].SetActive(true);
							ListPlayers[i].SetPlayerInfo(user, false);
							ListPlayers[i].SetPlayerExtraInfo(maxIndex + 1, 0);
							break;
						}
					}
				}
			}

			// The ready button appears once at least two seats are active and the table is
			// waiting.
			if (NumberOfActivePlayer > 1 && _gameState == GameState.WAITING && !_btnReady.gameObject.activeSelf)
			{
				_btnReady.gameObject.SetActive(true);
			}
			_starting = false;
		}

		private void OnUserExitRoom(BaseEvent evt)
		{
			StartCoroutine(OnUserExitRoomDelay(evt));
		}

		/// <summary>
		/// Same waiting scheme as the enter handler but with a limit of about 5 s. It then holds
		/// _finishing and releases it on every exit path.
		/// </summary>
		private IEnumerator OnUserExitRoomDelay(BaseEvent evt)
		{
			float waitingTime = 0;
			while (_finishing || _starting)
			{
				waitingTime += 0.1f;
				yield return new WaitForSeconds(0.1f);
				if (waitingTime > 5)
				{
					break;
				}
			}
			_finishing = true;

			User user = (User)evt.Params["user"];

			// During a round a leaver who is not in the round is removed at once, while a ready
			// leaver keeps the seat until the round ends.
			if (_gameState != GameState.WAITING)
			{
				bool removed = false;
				for (int i = 0; i < 4; i++)
				{
					if (ListPlayers[i].UserName.Equals(user.Name))
					{
						if (!ListPlayers[i].IsReady)
						{
							removed = true;
							ListPlayers[i].LeaveRoom();
						}
						break;
					}
				}
				if (NumberOfActivePlayer < 2 && _btnReady.activeSelf)
				{
					_btnReady.SetActive(false);
				}

				if (removed)
				{
					_finishing = false;
					yield break;
				}
			}
			else
			{
				// Between rounds the current seat's ring is cleared before the leaver is handled.
				ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
			}

			// If the local user is the one leaving, the scene changes to the lobby.
			if (user == sfs.MySelf)
			{
				ForceLeaveRoom();
				_finishing = false;
				yield break;
			}

			if (user != sfs.MySelf)
			{
				int removeIdx = -1;
				for (int i = 0; i < 4; i++)
				{
					if (ListPlayers[i].UserName == user.Name)
					{
						// A ready player leaving mid-round is only flagged IsLeave; GameFinished
						// calls Leave on flagged seats once the round ends.
						if (_gameState != GameState.WAITING)
						{
							ListPlayers[i].IsLeave = true;
							_finishing = false;
							yield break;
						}
						// Between rounds the seat is emptied at once and the seated count goes
						// down.
						removeIdx = ListPlayers[i].Index;
						ListPlayers[i].LeaveRoom();
						--_numberOfPlayer;
						break;
					}
				}
				if (removeIdx == -1)
				{
					_finishing = false;
					yield break;
				}

				// Indexes above the removed one shift down by one to stay compact; seats 0,1,2,3
				// without seat 1 become 0,1,2.
				for (int i = 0; i < 4; i++)
				{
					if (ListPlayers[i].Index > removeIdx)
					{
						--ListPlayers[i].Index;
					}
				}
				// Rearranges the remaining players to the layout ThemPlayer uses: with two players
				// the opponent sits in slot 2, opposite; with three, opponents sit in slots 1 and
				// 3.
				switch (_numberOfPlayer)
				{
					case 2:
						if (ListPlayers[1].Index == -1)
						{
							// index0-2
							ListPlayers[2].SetActive(true);
							ListPlayers[2].CopyPlayerInfo(ListPlayers[3]);
							ListPlayers[3].LeaveRoom();
						}
						else if (ListPlayers[3].Index == -1)
						{
							// index0-1
							ListPlayers[2].SetActive(true);
							ListPlayers[2].CopyPlayerInfo(ListPlayers[1]);
							ListPlayers[1].LeaveRoom();
						}
						break;
					case 3:
						if (ListPlayers[1].Index == -1)
						{
							// index0-1,2
							ListPlayers[1].SetActive(true);
							ListPlayers[1].CopyPlayerInfo(ListPlayers[2]);
							ListPlayers[2].LeaveRoom();
						}
						else if (ListPlayers[3].Index == -1)
						{
							// index0-2,3
							ListPlayers[3].SetActive(true);
							ListPlayers[3].CopyPlayerInfo(ListPlayers[2]);
							ListPlayers[2].LeaveRoom();
						}
						break;
				}
				if (NumberOfActivePlayer < 2 && _btnReady.activeSelf)
				{
					_btnReady.SetActive(false);
				}
			}
			_finishing = false;
		}

		/// <summary>
		/// Removes all listeners and loads the lobby scene; this is used for server-forced leaves
		/// and for the local user's own exit.
		/// </summary>
		public void ForceLeaveRoom()
		{
			reset();
			AutoFade.LoadLevel("Syrevia Lobby");
		}

		/// <summary>
		/// During a round in which the local user is playing, it asks whether to leave at the end
		/// of the round; otherwise it asks the server at once and disables the back button until
		/// the reply.
		/// </summary>
		public void PlayerLeaveRoom()
		{
			if (ListPlayers[0].IsReady && _gameState != GameState.WAITING)
			{
				string message = "Bạn muốn rời khỏi bàn khi hết ván?";
				PanelModal.Show(message, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
			}
			else
			{
				_btnBack.GetComponent<Button>().interactable = false;

				ISFSObject data = SFSObject.NewInstance();
				data.PutBool(Constants.PARS_IS_LEAVE, true);
				sfs.Send(new ExtensionRequest("PLAYER_LEAVE", data, sfs.LastJoinedRoom));
			}
		}

		private void RegLeaveOk_OnClick()
		{
			ISFSObject data = SFSObject.NewInstance();
			data.PutBool(Constants.PARS_IS_LEAVE, true);
			sfs.Send(new ExtensionRequest("PLAYER_LEAVE", data, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Sends PLAYER_LEAVE with false to withdraw a leave registered earlier, and clears the
		/// local flag at once.
		/// </summary>
		private void RegLeaveCancel_OnClick()
		{
			regLeave = false;

			ISFSObject data = SFSObject.NewInstance();
			data.PutBool(Constants.PARS_IS_LEAVE, false);
			sfs.Send(new ExtensionRequest("PLAYER_LEAVE", data, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Returns all 100 cards to the dock position, hidden, unrotated and not selectable, and
		/// hides the dock and deck counter. Only the turning card has its scale reset here; other
		/// cards keep theirs until they are placed again.
		/// </summary>
		public void ClearBoard()
		{
			if (_isBoardClear)
			{
				return;
			}
			for (int i = 0; i < 100; ++i)
			{
				ListCards[i].transform.position = _posDock;
				ListCards[i].transform.localRotation = Quaternion.identity;
				Card card = ListCards[i].GetComponent<Card>();
				card.CanSelect = false;
				ListCards[i].SetActive(false);
				if (i == turningCard)
				{
					ListCards[i].transform.localScale = _cardScale;
				}
			}
			Dock.gameObject.SetActive(false);
			DockCard.gameObject.SetActive(false);
			_txtCardRemain.gameObject.SetActive(false);
			ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
			_isBoardClear = true;
		}

		/// <summary>
		/// Removes every listener from the shared connection so this object receives nothing after
		/// a scene change.
		/// </summary>
		void reset()
		{
			sfs?.RemoveAllEventListeners();
		}

        /// <summary>
        /// Runs for the life of the object. Once the game is loaded it takes at most one event per
        /// frame, waits for the previous DoCommand to finish, then starts the next. Events that
        /// arrive before loading finishes pile up and are replayed in order.
        /// </summary>
        IEnumerator DoQueueCommand()
        {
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
        /// cmd is the command now being run, and lastCmd and lastPlayerId are the previous command
        /// and acting slot; XepLaBai reads them to decide where the turning card flies from.
        /// </summary>
        private string cmd;
        private string lastCmd;
        private int lastPlayerId;
        /// <summary>
        /// False from Awake and from the start of LoadCurrentGame until 1.3 s after it ends;
        /// DoQueueCommand holds the queue while it is false.
        /// </summary>
        private bool isLoadGameDone;

        /// <summary>
        /// Records the command history, then handles the command. Handlers that are yielded hold up
        /// the queue until their animation ends; GAME_FINISH is started without yielding, so the
        /// queue moves on while it waits. Any command may also carry PARS_AUDIO to play a sound
        /// afterwards.
        /// </summary>
        IEnumerator DoCommand(string command, SFSObject pars)
		{
            lastCmd = cmd;
            lastPlayerId = _currentPlayerClient;
            cmd = command;
            switch (command)
			{
				case "PLAYER_READY":
                    // Waits until no enter, exit, start or finish handling is in progress, so
                    // ready flags land on settled seats.
                    while(_starting || _finishing)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
					StartCoroutine(EnableBackButton(true, 1.5f));
					string userName = pars.GetUtfString(Constants.PARS_USER_NAME);
					bool isReady = pars.GetBool(Constants.PARS_IS_READY);
					int playerIndex = GetPlayerIndex(pars.GetInt(Constants.PARS_PLAYER_INDEX), false);
					if (sfs.MySelf.Name.Equals(userName))
					{
						if (_btnXemNoc.activeSelf)
						{
							_btnXemNoc.SetActive(false);
						}
						ListPlayers[0].IsReady = isReady;
						if (isReady)
						{
							_btnReady.GetComponentInChildren<Text>().text = "HUỶ SẴN SÀNG";
						}
						else
						{
							_btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
						}
						// Clearing the flag forces ClearBoard to remove the previous round's cards
						// when the local user toggles ready; break here still reaches the audio
						// step after the switch.
						_isBoardClear = false;
						ClearBoard();
						break;
					}
					// Any other player's ready change also brings up the ready button, since that
					// means the table has another player.
					if (!_btnReady.gameObject.activeSelf)
					{
						_btnReady.gameObject.SetActive(true);
					}
					ListPlayers[playerIndex].IsReady = isReady;
					break;
                case "GAME_START":
                    yield return StartCoroutine(GameStart(pars));
                    break;

                case "XEP_BAI":
                    // The server sends the local hand in a new order, and XepLai redraws the fan
                    // at once.
                    ListPlayers[0].CardInHand = pars.GetIntArray(Constants.PARS_CARD_IN_HAND).ToList();
                    XepLai();
                    break;

                case "NEXT_PLAYER":
                    if (_btnU.activeSelf)
                    {
                        _btnU.SetActive(false);
                        _btnBoU.SetActive(false);
                    }
                    if (_btnChiu.activeSelf)
                    {
                        _btnChiu.SetActive(false);
                        _btnBoChiu.SetActive(false);
                    }
                    // PlayerState still holds the previous state here, so the sound depends on
                    // what the last player was doing.
                    if (PlayerState != PLAYER_STATE.TURN
                        && PlayerState != PLAYER_STATE.CHO_U
                        && PlayerState != PLAYER_STATE.CHIU)
                    {
                        Commons.SoundPlay(this, Audios.AUDIO_DUOI, mainAudioSource);
                    }
                    // Time and state are assigned before CurrentPlayer so the setter's button
                    // logic sees the new state.
                    TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
                    PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
                    CurrentPlayer = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
                    // With the hint option on, GoiY preselects a matching card whenever the turn
                    // passes to the local player.
                    if (_currentPlayerClient == 0 && HuongDan)
                    {
                        GoiY();
                    }
                    break;

                case "OPEN_CARD":
                    TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
                    OpenCard(pars);
                    break;

                case "PLAYER_THROW_CARD":
                    PlayerThrowCard(pars);
                    break;

                case "GAME_CONTINUE":
                    GameContinue(pars);
                    break;

                case "PLAYER_EAT_CARD":
                    PlayerEatCard(pars);
                    Commons.SoundPlay(this, Audios.AUDIO_AN_BAI, mainAudioSource);
                    break;

                case "PLAYER_CHO_CHIU":
                    PlayerChoChiu(pars);
                    break;

                case "PLAYER_HUY_CHIU":
                    PlayerHuyChiu(pars);
                    break;

                case "PLAYER_CHIU":
                    PlayerChiu(pars);
                    break;

                case "PLAYER_CHO_U":
                    PlayerChoU(pars);
                    break;
                case "GOP_GA":
                    yield return StartCoroutine(GopGa(pars));
                    break;

                case "CHIA_GA":
                    yield return StartCoroutine(ChiaGa(pars));
                    break;

                // FINISH is set before PlayerFullWin so that its wait loop ends at once and Update
                // stops drawing the turning card's ring.
                case "PLAYER_FULL_WIN":
                    _gameState = GameState.FINISH;
                    yield return StartCoroutine(PlayerFullWin(pars));
                    break;

                case "GAME_RESULT":
                    yield return StartCoroutine(GameResult(pars));
                    break;

                // Not yielded: GameFinished waits for ANIMATION itself, and the queue keeps going
                // meanwhile.
                case "GAME_FINISH":
                    StartCoroutine(GameFinished(pars));
                    break;

                case "XEM_NOC":
                    XemNoc(pars);
                    break;

                case "PLAYER_EARN_EXP":
                    yield return StartCoroutine(PlayerEarnExp(pars));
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
				// Seats are rebuilt from the server list only when its length differs from the
				// local seated count.
				case "COMMON_REQUEST":
					if (pars.ContainsKey(Constants.PARS_XEP_PLAYER))
					{
						_xepLaiPlayer = pars.GetBool(Constants.PARS_XEP_PLAYER);
						if (pars.ContainsKey(Constants.PARS_LIST_PLAYER))
						{
							var players = pars.GetSFSArray(Constants.PARS_LIST_PLAYER);

							if (players.Count != _numberOfPlayer)
							{
								XepDanhSachPlayer(players);
							}
						}
					}
					break;
			}

			// Optional extra sound named by the server, played after any command.
			if (pars.ContainsKey(Constants.PARS_AUDIO))
			{
				Commons.SoundPlay(this, pars.GetUtfString(Constants.PARS_AUDIO), mainAudioSource);
			}
			yield return null;
		}

		/// <summary>
		/// Changes the back button only when it is not already in the requested state; the check
		/// happens before the delay, so the state is not checked again after the wait.
		/// </summary>
		private IEnumerator EnableBackButton(bool isEnable, float timeDelay)
		{
			if ((_btnBack.GetComponent<Button>().interactable && !isEnable) || (!_btnBack.GetComponent<Button>().interactable && isEnable))
			{
				yield return new WaitForSeconds(timeDelay);
				_btnBack.GetComponent<Button>().interactable = isEnable;
			}
		}

		/// <summary>
		/// Selects hint cards in the local hand for the turning card. A temporary copy of DockCard
		/// with the turning card's id supplies its name and value and is destroyed at the end. The
		/// first pass, right to left, selects the first card with the same name and deselects the
		/// rest.
		/// </summary>
		private void GoiY()
		{
			GameObject dockCard = Instantiate(DockCard);
			Card card = dockCard.GetComponent<Card>();
			card.CardId = turningCard;
			bool hasPair = false;
			// Check from right to left
			for (int i = ListPlayers[0].CardInHand.Count - 1; i >= 0; i--)
			{
				Card playerCard = ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>();
				if (!hasPair && playerCard.GetName == card.GetName)
				{
					hasPair = true;
					playerCard.WasSelected = true;
				}
				else
				{
					playerCard.WasSelected = false;
				}
			}
			// With no name match, a left-to-right pass compares CardValue instead, skipping
			// adjacent cards of equal value as pairs. For values [3,3,5] and a turning value of 5,
			// index 0 skips to index 2 and the 5 is selected; this pass may select more than one
			// card.
			if (!hasPair)
			{
				for (int i = 0; i < ListPlayers[0].CardInHand.Count; i++)
				{
					Card playerCard = ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>();
					if (i < ListPlayers[0].CardInHand.Count - 1)
					{
						Card nextPlayerCard = ListCards[ListPlayers[0].CardInHand[i + 1]].GetComponent<Card>();
						if (nextPlayerCard.CardValue == playerCard.CardValue)
						{
							i++; // Bỏ qua bài tây có cùng số
							continue;
						}
					}
					if (playerCard.CardValue == card.CardValue)
					{
						hasPair = true;
						playerCard.WasSelected = true;
					}
					else
					{
						playerCard.WasSelected = false;
					}
				}
			}
			Destroy(dockCard);
		}

		/// <summary>
		/// Deal animation only; the real hand comes from GameStart. Forty back-face copies of
		/// DockCard go round-robin to the four anchors 0.06 s apart, and the z angle drops by 17
		/// for each full round (i / 4), so card 9 is in round 2 and gets -34.
		/// </summary>
		private IEnumerator ChiaBai(int firstCard)
		{
			int round = 10;
			List<List<GameObject>> listCardNull = new List<List<GameObject>>();
			listCardNull.Add(new List<GameObject>());
			listCardNull.Add(new List<GameObject>());
			listCardNull.Add(new List<GameObject>());
			listCardNull.Add(new List<GameObject>());
			yield return new WaitForSeconds(0.2f);
			Commons.SoundPlay(this, Audios.AUDIO_CHIA_BAI, mainAudioSource);

			float timeDelay = 0.06f;
			for (int i = 0; i < round * 4; ++i)
			{
				GameObject cardNull = null;

				cardNull = Instantiate(DockCard);
				listCardNull[i % 4].Add(cardNull);

				cardNull.transform.SetParent(PanelChiaBai.transform);
				cardNull.transform.position = DockCard.transform.position;
				cardNull.transform.localScale = DockCard.transform.localScale;
				cardNull.transform.Rotate(new Vector3(DockCard.transform.rotation.x, DockCard.transform.rotation.y, DockCard.transform.rotation.z - 17 * (i / 4)));
				StartCoroutine(Commons.MoveObjectToPos(cardNull, _posChiaBai[i % 4], _scaleDistributeCard, timeDelay, true, false));
				yield return new WaitForSeconds(timeDelay);
			}

			// phần gom mầu
			timeDelay = 0.5f;
			yield return new WaitForSeconds(timeDelay);

			// With two players the right and left piles move 1 unit further out; with three, the
			// top pile moves 1 unit up. In both cases the piles shrink to scale 0.1.
			if (_numberOfReadyPlayer == 2)
			{
				foreach (var item in listCardNull[1])
				{
					StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[1].x + 1.0f, _posChiaBai[1].y), new Vector3(0.1f, 0.1f), timeDelay, true, true));
				}
				foreach (var item in listCardNull[3])
				{
					StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[3].x - 1.0f, _posChiaBai[3].y), new Vector3(0.1f, 0.1f), timeDelay, true, true));
				}
			}
			else if (_numberOfReadyPlayer == 3)
			{
				foreach (var item in listCardNull[2])
				{
					StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[2].x, _posChiaBai[2].y + 1.0f), new Vector3(0.1f, 0.1f), timeDelay, true, true));
				}
			}

			//Xep
			timeDelay += 0.2f;
			yield return new WaitForSeconds(timeDelay);

			Commons.SoundPlay(this, Audios.AUDIO_XEP_BAI, mainAudioSource);
			// tạo quân bài đang mở
			GameObject firstCardObj = null;
			// A copy of the real turning card appears below the centre and then moves under the
			// last winner's pile, joining that pile's list so it is destroyed with it.
			firstCardObj = Instantiate(ListCards[firstCard]);
			firstCardObj.transform.SetParent(PanelChiaBai.transform);
			firstCardObj.transform.position = new Vector3(0, _openCardPaddingTop);
			firstCardObj.transform.localScale = ListCards[0].transform.localScale;
			firstCardObj.SetActive(true);
			// xoay bài
			timeDelay = 0.8f;
			yield return new WaitForSeconds(timeDelay);

			int lastWinner = GetPlayerIndex(_lastWinner, true);
			timeDelay = 0.5f;
			StartCoroutine(Commons.MoveObjectToPos(firstCardObj, new Vector2(_posChiaBai[lastWinner].x, _posChiaBai[lastWinner].y + _openCardPaddingTop), DockCard.transform.localScale, timeDelay, true));
			listCardNull[lastWinner].Add(firstCardObj);
			yield return new WaitForSeconds(timeDelay + 0.2f);

			timeDelay = 0.8f;
			// With two or four players the whole panel turns 90 degrees per slot difference, kept
			// within -180..180: current slot 3 and winner slot 0 give 270, which becomes -90.
			if (_numberOfReadyPlayer == 2 || _numberOfReadyPlayer == 4)
			{
				if (_currentPlayerClient != lastWinner)
				{
					float angles = 90 * (_currentPlayerClient - lastWinner);
					if (angles > 180)
					{
						angles -= 360;
					}
					else if (angles < -180)
					{
						angles += 360;
					}
					StartCoroutine(Utils.Rotate(PanelChiaBai, angles, timeDelay));
				}
			}
			else
			{
				// With three players the panel does not rotate; the piles move between anchors
				// instead. An offset of -1, -2 or 3 moves bottom to left, left to right and right
				// to bottom; any other non-zero offset moves them the other way. The turned card
				// lands 1.3 units below its new anchor.
				timeDelay = 1.5f;

				int seatOffset = _currentPlayerClient - lastWinner;
				float distanceY = -1.3f;
				if (seatOffset == -1 || seatOffset == -2 || seatOffset == 3)
				{
					foreach (var item in listCardNull[0])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[3].x, distanceY + _posChiaBai[3].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[3], _scaleDistributeCard, timeDelay, true));
						}
					}
					foreach (var item in listCardNull[3])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[1].x, distanceY + _posChiaBai[1].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[1], _scaleDistributeCard, timeDelay, true));
						}
					}
					foreach (var item in listCardNull[1])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[0].x, distanceY + _posChiaBai[0].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[0], _scaleDistributeCard, timeDelay, true));
						}
					}
				}
				else if (seatOffset != 0)
				{
					foreach (var item in listCardNull[0])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[1].x, distanceY + _posChiaBai[1].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[1], _scaleDistributeCard, timeDelay, true));
						}
					}
					foreach (var item in listCardNull[1])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[3].x, distanceY + _posChiaBai[3].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[3], _scaleDistributeCard, timeDelay, true));
						}
					}
					foreach (var item in listCardNull[3])
					{
						if (item == firstCardObj)
						{
							StartCoroutine(Commons.MoveObjectToPos(item, new Vector3(_posChiaBai[0].x, distanceY + _posChiaBai[0].y), _scaleDistributeCard, timeDelay, true));
						}
						else
						{
							StartCoroutine(Commons.MoveObjectToPos(item, _posChiaBai[0], _scaleDistributeCard, timeDelay, true));
						}
					}
				}
			}
			// After the moves all temporary copies are destroyed, and CARD_SORTING is set, which
			// is the state GameStart polls for.
			yield return new WaitForSeconds(timeDelay + 0.25f);
			for (int i = 0; i < 4; ++i)
			{
				foreach (var item in listCardNull[i])
				{
					if (item != null)
					{
						Destroy(item);
					}
				}
			}

			_gameState = GameState.CARD_SORTING;
		}

		/// <summary>
		/// Fans the local hand around the avatar one card every 0.02 s, clearing selection and
		/// rings. The fan is centred on zero: 19 cards at 12.2 degrees start at 109.8 and end at
		/// -109.8, and 20 cards use 11.8 degrees, starting at 112.1.
		/// </summary>
		private IEnumerator XepBai()
		{
			int soLuong = ListPlayers[0].CardInHand.Count;
			float stepRotate = 12.2f;
			if (soLuong == 20)
			{
				stepRotate = 11.8f;
			}
			float rotateStart = stepRotate * (soLuong - 1) / 2f;
			float timeDelay = 0.02f;

			for (int i = 0; i < soLuong; ++i)
			{
				ListCards[ListPlayers[0].CardInHand[i]].transform.localRotation = Quaternion.identity;
				ListCards[ListPlayers[0].CardInHand[i]].transform.Rotate(new Vector3(0, 0, rotateStart - stepRotate * i));
				ListCards[ListPlayers[0].CardInHand[i]].transform.position = ListPlayers[0].imgAvatar.transform.position;
				ListCards[ListPlayers[0].CardInHand[i]].transform.SetAsLastSibling();
				ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>().CanSelect = true;
				ListCards[ListPlayers[0].CardInHand[i]].SetActive(true);
				ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>().WasSelected = false;
				ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>().ProgressTimer.fillAmount = 0;
				yield return new WaitForSeconds(timeDelay);
			}
		}

		/// <summary>
		/// Same fan geometry as XepBai but placed at once, and it leaves selection and timer rings
		/// untouched.
		/// </summary>
		void XepLai()
		{
			int soLuong = ListPlayers[0].CardInHand.Count;
			float stepRotate = 12.2f;
			if (soLuong == 20)
			{
				stepRotate = 11.8f;
			}
			float rotateStart = stepRotate * (soLuong - 1) / 2f;

			for (int i = 0; i < soLuong; ++i)
			{
				ListCards[ListPlayers[0].CardInHand[i]].transform.localRotation = Quaternion.identity;
				ListCards[ListPlayers[0].CardInHand[i]].transform.Rotate(new Vector3(0, 0, rotateStart - stepRotate * i));
				ListCards[ListPlayers[0].CardInHand[i]].transform.position = ListPlayers[0].imgAvatar.transform.position;
				ListCards[ListPlayers[0].CardInHand[i]].transform.SetAsLastSibling();
				ListCards[ListPlayers[0].CardInHand[i]].GetComponent<Card>().CanSelect = true;
				ListCards[ListPlayers[0].CardInHand[i]].SetActive(true);
				ListCards[ListPlayers[0].CardInHand[i]].transform.SetAsLastSibling();
			}
		}

		/// <summary>
		/// Moving the hand cards last among their siblings draws them above the table cards laid
		/// out earlier.
		/// </summary>
		void BaiTrenTayTopOrder()
		{
			int soLuong = ListPlayers[0].CardInHand.Count;
			for (int i = 0; i < soLuong; ++i)
			{
				ListCards[ListPlayers[0].CardInHand[i]].transform.SetAsLastSibling();
			}
		}

		/// <summary>
		/// Lays out table cards for the local seat and for every seat that is both ready and
		/// active, then raises the hand above them.
		/// </summary>
		void XepBaiDuoiChieu()
		{
			XepBaiDuoiChieuPlayer(ListPlayers[0]);

			if (ListPlayers[1].IsReady && ListPlayers[1].IsActive())
			{
				XepBaiDuoiChieuPlayer(ListPlayers[1]);
			}

			if (ListPlayers[2].IsReady && ListPlayers[2].IsActive())
			{
				XepBaiDuoiChieuPlayer(ListPlayers[2]);
			}

			if (ListPlayers[3].IsReady && ListPlayers[3].IsActive())
			{
				XepBaiDuoiChieuPlayer(ListPlayers[3]);
			}
			BaiTrenTayTopOrder();
		}

		/// <summary>
		/// Seats are told apart by comparing Index values with slots 1..3, so two slots with the
		/// same Index get the same layout. The local seat fills leftward and is highlighted; slot 1
		/// reverses both rows; slot 2 fills rightward with the second row reversed; slot 3 fills
		/// rightward.
		/// </summary>
		private void XepBaiDuoiChieuPlayer(Player player)
		{
			int direct = -1;
			int directList = 1;
			bool highlight = true;
			if (player.Index == ListPlayers[1].Index)
			{
				direct = -1;
				directList = -1;
				highlight = false;
			}
			else if (player.Index == ListPlayers[2].Index)
			{
				direct = 1;
				directList = -1;
				highlight = false;
			}
			if (player.Index == ListPlayers[3].Index)
			{
				direct = 1;
				highlight = false;
			}

			int rowsCount;
			int i, j;
			List<int> listSpace = new List<int>();
			float bottomSpace = 0.65f;
			float stepSpace = 0.68f;
			float x = 0;
			float y = 0;

			// Bài chiếm phía dưới
			// --------
			rowsCount = player.CardLeft.Count;
			x = player.CardHolderBackground[0].transform.position.x;
			y = player.CardHolderBackground[0].transform.position.y;
			// For the local seat the area moves up 1.2 units when there are more than 12 cards or
			// when Utils.CoChiu reports true, leaving room for the extra rows.
			if (highlight && (rowsCount > 12 || Utils.CoChiu(player.CardLeft, player.CardChiu)))
			{
				y = player.CardHolderBackground[0].transform.position.y + 1.2f;
			}
			i = 0;
			j = 0;
			while (i < (rowsCount - 1))
			{
				XepLaBai(ListCards[player.CardLeft[i]], new Vector3(x, y));
				// Four consecutive ids with the same id / 4 form a group; if any of them is in
				// CardChiu, all four are stacked in one column that reaches into the next row.
				if (i < (rowsCount - 3) && (player.CardLeft[i] / 4 == player.CardLeft[i + 1] / 4)
					&& (player.CardLeft[i] / 4 == player.CardLeft[i + 2] / 4)
					&& (player.CardLeft[i] / 4 == player.CardLeft[i + 3] / 4))
				{
                    if (player.CardChiu.Contains(player.CardLeft[i])
                        || player.CardChiu.Contains(player.CardLeft[i+1])
                        || player.CardChiu.Contains(player.CardLeft[i + 2])
                        || player.CardChiu.Contains(player.CardLeft[i + 3]))
                    {
                        // The column number of a four-card stack goes into listSpace, and the skip
                        // loops below step over that column in later rows so no card lands on the
                        // stack.
                        listSpace.Add(j++);
                        XepLaBai(ListCards[player.CardLeft[i + 1]],
                            new Vector3(x, y - stepSpace));
                        XepLaBai(ListCards[player.CardLeft[i + 2]],
                            new Vector3(x, y - 2f * stepSpace));
                        XepLaBai(ListCards[player.CardLeft[i + 3]],
                            new Vector3(x, y - 3f * stepSpace));
                        x += direct * bottomSpace;
                        i += 4;
                        if (j == 6)
                        {
                            x = player.CardHolderBackground[0].transform.position.x;
                            // A row that ends with a four-card stack drops 1.86 units (2 × 0.68 +
                            // 0.5), slightly more than the 1.76 of a row of pairs.
                            y = y - 2 * stepSpace - 0.5f;
                            j = 0;
                        }
                        while (true)
                        {
                            bool isBreak = false;
                            foreach (int k in listSpace)
                            {
                                if (k == j)
                                {
                                    ++j;
                                    x += direct * bottomSpace;
                                    isBreak = true;
                                    break;
                                }
                            }
                            if (!isBreak)
                            {
                                break;
                            }
                        }
                        continue;
                    }
                }
                XepLaBai(ListCards[player.CardLeft[i + 1]],
                    new Vector3(x, y - stepSpace));
                x += direct * bottomSpace;
                i += 2;
                ++j;
                if (j == 6)
                {
                    x = player.CardHolderBackground[0].transform.position.x;
                    y -= 2f * stepSpace + 0.4f;
                    j = 0;
                }
                while (true)
                {
                    bool isBreak = false;
                    foreach (int k in listSpace)
                    {
                        if (k == j)
                        {
                            ++j;
                            x += direct * bottomSpace;
                            isBreak = true;
                            break;
                        }
                    }
                    if (!isBreak)
                    {
                        break;
                    }
                }
            }
			// ---
			// Bài chiếm phía trên
			// --------
			rowsCount = player.CardRight.Count;
			// The second list is a single card per slot, six per row, with rows 1.02 units apart.
			x = player.CardHolderBackground[1].transform.position.x;
			y = player.CardHolderBackground[1].transform.position.y;
			if (highlight && rowsCount > 6)
			{
				// For the local seat the start rises 0.5 for each extra full row, by integer
				// division: 13 cards give (13 - 1) / 6 = 2, a rise of 1.0.
				y = player.CardHolderBackground[1].transform.position.y + (rowsCount - 1) / 6 * 0.5f;
			}
			i = 0;
			j = 0;
			while (i < rowsCount)
			{
				XepLaBai(ListCards[player.CardRight[i]], new Vector3(x, y), true);
				x += directList * bottomSpace;
				++i;
				++j;
				if (j == 6)
				{
					x = player.CardHolderBackground[1].transform.position.x;
					y -= 1.5f * stepSpace;
					j = 0;
				}
			}
			// ---
		}

		/// <summary>
		/// Resets rotation, draw order, selection and ring, and shows the card. Only the turning
		/// card is animated: it first jumps to the throwing seat, then slides to pos over 0.3 s.
		/// When highlighted it sits 0.5 lower at full size with its ring filled; other cards move
		/// to pos in 0.01 s.
		/// </summary>
		void XepLaBai(GameObject card, Vector3 pos, bool highlight = false)
		{
			card.transform.localRotation = Quaternion.identity;
			card.transform.SetAsLastSibling();
			card.GetComponent<Card>().CanSelect = false;
			if (!card.activeSelf)
			{
				card.SetActive(true);
			}
			card.GetComponent<Card>().ProgressTimer.fillAmount = 0;

			if (card.GetComponent<Card>().CardId == turningCard)
			{
				// On a throw the card starts from the previous acting seat if the command before
				// was PLAYER_CHIU, otherwise from the current seat, unless that seat is the local
				// one.
				if (cmd.Equals("PLAYER_THROW_CARD"))
				{
                    if (lastCmd.Equals("PLAYER_CHIU"))
                    {
                        StartCoroutine(Commons.MoveObjectToPos(card, ListPlayers[lastPlayerId].transform.position, _scaleDistributeCard));
                    }
					else if (_currentPlayerClient != 0)
					{
						StartCoroutine(Commons.MoveObjectToPos(card, ListPlayers[_currentPlayerClient].transform.position, _scaleDistributeCard));
					}
				}

				if (highlight)
				{
					card.GetComponent<Card>().ProgressTimer.fillAmount = 1;
					StartCoroutine(Commons.MoveObjectToPos(card, new Vector3(pos.x, pos.y - 0.5f), _cardScale, timeDelay: 0.3f));
				}
				else
				{
					StartCoroutine(Commons.MoveObjectToPos(card, new Vector3(pos.x, pos.y), _scaleDistributeCard, timeDelay: 0.3f));
				}
			}
			else
			{
				StartCoroutine(Commons.MoveObjectToPos(card, pos, _scaleDistributeCard, 0.01f));
			}
		}
		/// <summary>
		/// Increments the seated count and seats the new player by the new count and the local
		/// user's server index, moving an existing opponent with CopyPlayerInfo where needed; the
		/// comments inside give the resulting index order. If the local Index matches no case,
		/// nothing is placed but the count still rises, and counts above four change nothing.
		/// </summary>
		void ThemPlayer(string playerID, string playerName, int index, double cash, double ga, string avatarSrc, string avatarType, string displayName, int sex, int vip, double star, bool isReady)
		{
			++_numberOfPlayer;
			switch (_numberOfPlayer)
			{
				case 2:
					ListPlayers[2].SetActive(true);
					ListPlayers[2].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
					ListPlayers[2].SetPlayerExtraInfo(index, ga);
					ListPlayers[1].LeaveRoom();
					ListPlayers[3].LeaveRoom();
					break;
				case 3:
					if (ListPlayers[0].Index == 1)
					{
						// index0-1,3
						ListPlayers[3].SetActive(true);
						ListPlayers[3].CopyPlayerInfo(ListPlayers[2]);
						ListPlayers[2].LeaveRoom();
						ListPlayers[1].SetActive(true);
						ListPlayers[1].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
						ListPlayers[1].SetPlayerExtraInfo(index, ga);
					}
					else
					{
						// index0-1,2
						ListPlayers[1].SetActive(true);
						ListPlayers[1].CopyPlayerInfo(ListPlayers[2]);
						ListPlayers[2].LeaveRoom();
						ListPlayers[3].SetActive(true);
						ListPlayers[3].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
						ListPlayers[3].SetPlayerExtraInfo(index, ga);
					}
					break;
				case 4:
					if (ListPlayers[0].Index == 0 || ListPlayers[0].Index == 3)
					{
						// index0-2,3
						ListPlayers[2].SetActive(true);
						ListPlayers[2].CopyPlayerInfo(ListPlayers[3]);
						ListPlayers[3].SetActive(true);
						ListPlayers[3].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
						ListPlayers[3].SetPlayerExtraInfo(index, ga);
					}
					else if (ListPlayers[0].Index == 1)
					{
						// index0-1,2,3
						ListPlayers[2].SetActive(true);
						ListPlayers[2].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
						ListPlayers[2].SetPlayerExtraInfo(index, ga);
					}
					else if (ListPlayers[0].Index == 2)
					{
						// index0-1,2
						ListPlayers[2].SetActive(true);
						ListPlayers[2].CopyPlayerInfo(ListPlayers[1]);
						ListPlayers[1].SetActive(true);
						ListPlayers[1].SetPlayerInfo(playerID, playerName, displayName, cash, avatarSrc, sex, vip, star, isReady);
						ListPlayers[1].SetPlayerExtraInfo(index, ga);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Finds the local user's entry by name and copies the server index, cash, pot share and
		/// ready flag. During an unfinished round the hand is reloaded and fanned for a ready
		/// player not in WAIT_RESULT; a player who is not ready gets a message to wait for the next
		/// round.
		/// </summary>
		void UpdateOwner(ISFSArray players)
		{
			for (int i = 0; i < players.Count; i++)
			{
				ISFSObject p = players.GetSFSObject(i);
				if (p.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[0].UserName))
				{
					ListPlayers[0].Index = p.GetInt(Constants.PARS_PLAYER_INDEX);
					ListPlayers[0].UserCash = p.GetDouble(Constants.PARS_USER_CASH);
					ListPlayers[0].TienGa = p.GetDouble(Constants.PARS_PLAYER_GOP_GA);
					ListPlayers[0].IsReady = p.GetBool(Constants.PARS_IS_READY);

					if (_gameState != GameState.WAITING && _gameState != GameState.FINISH)
					{
						if (ListPlayers[0].IsReady)
						{
							if (PlayerState != PLAYER_STATE.WAIT_RESULT)
							{
								if (p.ContainsKey(Constants.PARS_CARD_IN_HAND))
								{
									ListPlayers[0].CardInHand = p.GetIntArray(Constants.PARS_CARD_IN_HAND).ToList();
								}
								StartCoroutine(XepBai());
							}
						}
						else
						{
							StartCoroutine(Commons.ShowMessage("Hãy chờ kết thúc ván đấu để tham gia!", new Vector3(0, 0), 3f));
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Keeps the local seats matching a server player list. Without a pending rebuild, a name
		/// missing from the active slots or a changed index triggers one; if neither happens and
		/// the active count equals the list length, nothing changes.
		/// </summary>
		void XepDanhSachPlayer(ISFSArray players)
		{
			UpdateOwner(players);

			int countActive = 0;
			int sentPlayers = players.Count;
			if (!_xepLaiPlayer)
			{

				for (int i = 0; i < sentPlayers; i++)
				{
					ISFSObject p = players.GetSFSObject(i);
					bool isFind = false;

					for (int j = 0; j < ListPlayers.Length; j++)
					{
						if (ListPlayers[j].IsActive())
						{
							// Active slots are counted only while checking the first entry; a
							// mismatch there stops the inner loop early, but in that case the
							// rebuild runs regardless of the count.
							if (i == 0)
							{
								++countActive;
							}

							if (p.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[j].UserName))
							{
								isFind = true;
								if (!ListPlayers[j].IsReady && p.GetBool(Constants.PARS_IS_READY))
								{
									ListPlayers[j].IsReady = true;
								}
								if (ListPlayers[j].Index != p.GetInt(Constants.PARS_PLAYER_INDEX))
								{
									_xepLaiPlayer = true;
									break;
								}
							}
						}
					}
					if (!isFind && !_xepLaiPlayer)
					{
						_xepLaiPlayer = true;
					}
					if (_xepLaiPlayer)
					{
						break;
					}
				}
			}
			if (!_xepLaiPlayer && countActive == sentPlayers)
			{
				return;
			}
			// The rebuild starts from one seated player, hides opponents no longer listed and then
			// seats everyone again.
			_xepLaiPlayer = false;
			_numberOfPlayer = 1;
			// check xem còn ai out k
			for (int i = 1; i < 4; i++)
			{
				bool isExists = false;
				for (int j = 0; j < players.Count; j++)
				{
					ISFSObject p = players.GetSFSObject(j);
					if (p.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[i].UserName))
					{
						isExists = true;
						break;
					}
				}
				if (!isExists && ListPlayers[i].IsActive())
				{
					ListPlayers[i].SetActive(false);
				}
			}
			// active players
			for (int i = 0; i < players.Count; i++)
			{
				ISFSObject p = players.GetSFSObject(i);
				if (!p.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[0].UserName))
				{
					// Ready players, or every player between rounds, are seated through
					// ThemPlayer. A player who is not ready during a round takes the first free
					// slot, which sets _xepLaiPlayer again so the next list triggers another
					// rebuild.
					if (p.GetBool(Constants.PARS_IS_READY) || _gameState == GameState.WAITING)
					{
						ThemPlayer(p.GetUtfString(Constants.PARS_PLAYER_ID),
							p.GetUtfString(Constants.PARS_USER_NAME),
							p.GetInt(Constants.PARS_PLAYER_INDEX),
							p.GetDouble(Constants.PARS_USER_CASH),
							p.GetDouble(Constants.PARS_PLAYER_GOP_GA),
							p.GetUtfString(Constants.PARS_USER_AVATAR),
							p.GetUtfString(Constants.PARS_USER_AVATAR_TYPE),
							p.GetUtfString(Constants.PARS_DISPLAY_NAME),
							p.GetInt(Constants.PARS_USER_SEX),
							p.GetInt(Constants.PARS_VIP_ID),
							p.GetDouble(Constants.PARS_USER_STAR),
							p.GetBool(Constants.PARS_IS_READY));
					}
					else
					{
						_xepLaiPlayer = true;
						for (int j = 0; j < 4; ++j)
						{
							if (!ListPlayers[j].IsActive())
							{
								ListPlayers[j].SetActive(true);
								ListPlayers[j].SetPlayerInfo(p.GetUtfString(Constants.PARS_PLAYER_ID),
									p.GetUtfString(Constants.PARS_USER_NAME),
									p.GetUtfString(Constants.PARS_DISPLAY_NAME),
									p.GetDouble(Constants.PARS_USER_CASH),
									p.GetUtfString(Constants.PARS_USER_AVATAR),
									p.GetInt(Constants.PARS_USER_SEX),
									p.GetInt(Constants.PARS_VIP_ID),
									p.GetDouble(Constants.PARS_USER_STAR),
									false);
								ListPlayers[j].SetPlayerExtraInfo(
									p.GetInt(Constants.PARS_PLAYER_INDEX),
									p.GetDouble(Constants.PARS_PLAYER_GOP_GA));
								break;
							}
						}
					}
				}
			}
			// During an unfinished round that is not awaiting a result, every listed seat gets its
			// three card lists and the table is laid out again.
			if (_gameState != GameState.WAITING && _gameState != GameState.FINISH && PlayerState != PLAYER_STATE.WAIT_RESULT)
			{
				for (int i = 0; i < players.Count; i++)
				{
					ISFSObject p = players.GetSFSObject(i);
					int serverIndex = p.GetInt(Constants.PARS_PLAYER_INDEX);
					int index = GetPlayerIndex(serverIndex, false);
					ListPlayers[index].CardLeft = new List<int>(p.GetIntArray(Constants.PARS_CARD_LEFT));
                    ListPlayers[index].CardChiu = new List<int>(p.GetIntArray(Constants.PARS_CARD_LEFT_CHIU));
                    ListPlayers[index].CardRight = new List<int>(p.GetIntArray(Constants.PARS_CARD_RIGHT));
				}
				XepBaiDuoiChieu();
			}
		}

		/// <summary>
		/// Sends an empty request; the server replies with GAME_STATE, or with a refusal that sends
		/// the client back to the lobby.
		/// </summary>
		void PlayerEnterRoom()
		{
			SFSObject data = new SFSObject();
			sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", data, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Builds the table label from the stake, the room id and a bracketed list of the enabled
		/// options, with separators only between present items. With only the hint and 4-17 options
		/// on, the label ends in [gợi ý, ù 4-17 ]. The pot widgets are switched only when some
		/// option is on.
		/// </summary>
		void SetGameInf()
		{
			_txtGameCash.text = "Cược: $" + Commons.GetFriendlyNumber(GameCash);
			_txtTableInf.text = $@"Bàn: {sfs.LastJoinedRoom.Id}";
			if (CoGa || HuongDan || U417) {
				_txtTableInf.text += " [";
				if (CoGa) {
					_txtTableInf.text += "nuôi gà";
					_txtGa.gameObject.SetActive(true);
					_imgGa.gameObject.SetActive(true);
				} else {
					_txtGa.gameObject.SetActive(false);
					_imgGa.gameObject.SetActive(false);
				}
				if (HuongDan) {
					if (CoGa) {
						_txtTableInf.text += ", ";
					}
					_txtTableInf.text += "gợi ý";
				}
				if (U417) {
					if (HuongDan || CoGa) {
						_txtTableInf.text += ", ";
                    }
					_txtTableInf.text += "ù 4-17";
				}
				_txtTableInf.text += " ]";
			}
            
		}

        /// <summary>
        /// Applies a full table snapshot after entering or reconnecting. It pauses the queue, loads
        /// the options and lists, restores the current turn and the local buttons, rebuilds the
        /// seats, restores the dock and any result in progress, then reopens the queue 1.3 s later
        /// through LoadGameDone.
        /// </summary>
        void LoadCurrentGame(SFSObject pars)
		{
			this.isLoadGameDone = false;

			GameCash = pars.GetDouble(Constants.PARS_GAME_CASH);
			HuongDan = pars.GetBool(Constants.USER_VAR_HUONG_DAN);
			CoGa = pars.GetBool(Constants.USER_VAR_CO_GA);
			U417 = pars.GetBool(Constants.USER_VAR_U417);
			SetGameInf();
			// The pot is written directly, and the fly-in animation splits it evenly across active
			// seats: 400 with four active seats shows +100 from each ready seat. The ready flags
			// checked here are from before the seat rebuild below.
			tienGa = pars.GetDouble(Constants.PARS_GOP_GA);
			if (CoGa)
			{
				for (int i = 0; i < ListPlayers.Length; ++i)
				{
					if (ListPlayers[i].IsReady)
					{
						CashFly(ListPlayers[i].gameObject, _txtGa.gameObject, tienGa / NumberOfActivePlayer);
					}
				}
				TienGa = tienGa;
			}

			_btnXuongTuDong.SetActive(HuongDan);
			TimeWaiting = pars.GetInt(Constants.PARS_TIME_WAITING);
			_gameState = (GameState)pars.GetInt(Constants.PARS_GAME_STATE);

			ChatManager _chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
			_chatManager.SetQuickChatList(pars.GetUtfStringArray(Constants.PARS_QUICK_CHAT_LIST).ToList());

			XuongU_Manager _xuongUManager = GameObject.FindGameObjectWithTag("XuongUManager").GetComponent<XuongU_Manager>();
			_xuongUManager.LoadListItems(pars.GetIntArray(Constants.PARS_LIST_CUOC_ID).ToList(),
				pars.GetUtfStringArray(Constants.PARS_LIST_CUOC_TITLE).ToList(),
				pars.GetIntArray(Constants.PARS_LIST_CUOC_MAX_COUNT).ToList(),
				pars.GetIntArray(Constants.PARS_LIST_CUOC_ORDER).ToList());

			if (_gameState != GameState.WAITING)
			{
				// CurrentPlayer is set before PlayerState here, so the setter's buttons use the
				// old state; the switch below sets the buttons for the state the server sent.
				CurrentPlayer = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
				turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);
				PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);

				if (pars.ContainsKey(Constants.PARS_LIST_NOC))
				{
					ListDockCard = pars.GetIntArray(Constants.PARS_LIST_NOC);
				}

				// Tai lai game dang choi
				if (_currentPlayerClient == 0)
				{
					switch (PlayerState)
					{
						case PLAYER_STATE.GET:
							if (!ListPlayers[0].LoiDuoiNoc)
							{
								_btnBocBai.SetActive(true);
								_btnAnBai.SetActive(true);
							}
							break;
						case PLAYER_STATE.OPEN:
							if (!ListPlayers[0].LoiDuoiNoc)
							{
								_btnAnBai.SetActive(true);
								_btnDuoi.SetActive(true);
							}
							break;
						case PLAYER_STATE.TURN:
							if (!ListPlayers[0].LoiDuoiNoc)
							{
								_btnDanhBai.SetActive(true);
							}
							break;
						case PLAYER_STATE.CHIU:
							if (!ListPlayers[0].LoiDuoiNoc)
							{
                                _btnChiu.SetActive(true);
                                _btnBoChiu.SetActive(true);
                            }
							break;
						case PLAYER_STATE.CHO_U:
							if (!ListPlayers[0].LoiDuoiNoc)
							{
								_btnU.SetActive(true);
								_btnBoU.SetActive(true);
							}
							break;
						default:
							break;
					}
				}
			}

			// Forces a full rebuild so that seats and table cards match the snapshot.
			_xepLaiPlayer = true; // tải lại bàn: xếp lại chỗ ngồi và bài dưới chiếu
			XepDanhSachPlayer(pars.GetSFSArray(Constants.PARS_LIST_PLAYER));
			if (_gameState == GameState.WAITING)
			{
				if (NumberOfActivePlayer > 1 && !_btnReady.gameObject.activeSelf)
				{
					_btnReady.gameObject.SetActive(true);
				}
			}
			else
			{
				if (_btnReady.gameObject.activeSelf)
				{
					_btnReady.gameObject.SetActive(false);
				}
				if (_gameState != GameState.FINISH)
				{
					Dock.SetActive(true);
					DockCard.SetActive(true);
					_txtCardRemain.gameObject.SetActive(true);
					// Time and current player are applied again after the rebuild so the slot
					// mapping uses the new seats.
					TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
					CurrentPlayer = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
					CardsRemain = pars.GetInt(Constants.PARS_CARDS_REMAIN);
				}
				if (PlayerState == PLAYER_STATE.WAIT_RESULT)
				{
					if (_currentPlayerClient == 0)
					{
						ChooseResultDialog.SetActive(true);
						_xuongUManager.ClearSelected();
					}
					// A round waiting for its result is shown again as laid-down cards, and the
					// local user gets the choice dialog if it is their turn to declare.
					StartCoroutine(HaBai(pars.GetIntArray(Constants.PARS_LIST_CHAN), pars.GetIntArray(Constants.PARS_LIST_CA), pars.GetIntArray(Constants.PARS_LIST_U)));
				}
			}
			if (pars.ContainsKey("onlineGiftInfo")) {
				onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
			}
			StartCoroutine(LoadGameDone());
		}
        IEnumerator LoadGameDone()
        {
            yield return new WaitForSeconds(1.3f);
            this.isLoadGameDone = true;
        }
		/// <summary>
		/// Starts a round: rebuilds seats, waits 0.5 s and loads the options, then runs START,
		/// CARD_DISTRIBUTE, CARD_SORTING and finally PLAYING. It waits for ChiaBai by polling the
		/// state every 0.1 s, and _starting stays set throughout so seat changes wait.
		/// </summary>
		IEnumerator GameStart(SFSObject pars)
		{
			_starting = true;
			if (_btnXemNoc.activeSelf)
			{
				_btnXemNoc.SetActive(false);
			}
			_gameState = (GameState)pars.GetInt(Constants.PARS_GAME_STATE);
			var players = pars.GetSFSArray(Constants.PARS_LIST_PLAYER);
			XepDanhSachPlayer(players);
			yield return new WaitForSeconds(0.5f);

			GameCash = pars.GetDouble(Constants.PARS_GAME_CASH);
			HuongDan = pars.GetBool(Constants.USER_VAR_HUONG_DAN);
			CoGa = pars.GetBool(Constants.USER_VAR_CO_GA);
			U417 = pars.GetBool(Constants.USER_VAR_U417);
			SetGameInf();
            // With the pot option on, each ready seat with a positive contribution shows it flying
            // into the pot before the new pot total is set.
            if (CoGa)
            {
                for (int i = 0; i < ListPlayers.Length; ++i)
                {
                    if (ListPlayers[i].IsActive() && ListPlayers[i].IsReady)
                    {
                        for (int j = 0; j < players.Count; j++)
                        {
                            ISFSObject player = players.GetSFSObject(j);
                            if (player.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[i].UserName))
                            {
                                double cashAffect = player.GetDouble(Constants.PARS_CASH_AFFECT);
                                if (cashAffect > 0)
                                {
                                    CashFly(ListPlayers[i].gameObject, _txtGa.gameObject, cashAffect);
                                }
                                break;
                            }
                        }
                    }
                }
                TienGa = pars.GetDouble(Constants.PARS_GOP_GA);
            }

			_btnXuongTuDong.SetActive(HuongDan);
			TimeWaiting = pars.GetInt(Constants.PARS_TIME_WAITING);
			_gameState = GameState.START;
			PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
			_numberOfReadyPlayer = pars.GetInt(Constants.PARS_TOTAL_PLAYER);
			// _gameState is START at this point, so the setter only remaps the slot and shows no
			// buttons; the throw button is handled after the deal.
			CurrentPlayer = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			_btnReady.gameObject.SetActive(false);
			Dock.SetActive(true);
			DockCard.SetActive(true);
			_lastWinner = pars.GetInt(Constants.PARS_LAST_WINNER);
			turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);
			_gameState = GameState.CARD_DISTRIBUTE;
			StartCoroutine(ChiaBai(turningCard));
			CardsRemain = pars.GetInt(Constants.PARS_CARDS_REMAIN);
			// The hand is stored before the deal ends, but it is only shown once ChiaBai reports
			// CARD_SORTING.
			ListPlayers[0].CardInHand = pars.GetIntArray(Constants.PARS_CARD_IN_HAND).ToList();
			while (_gameState != GameState.CARD_SORTING)
			{
				yield return new WaitForSeconds(0.1f);
			}
			StartCoroutine(XepBai());

			yield return new WaitForSeconds(1.5f);
			_txtCardRemain.gameObject.SetActive(true);
            if (_currentPlayerClient == 0)
            {
                bool thienU = false;
                if (pars.ContainsKey(Constants.PARS_THIEN_U))
                {
                    thienU = pars.GetBool(Constants.PARS_THIEN_U);
                }
                // The local current player gets the throw button unless the server marks
                // PARS_THIEN_U as true.
                if (!thienU)
                {
                    _btnDanhBai.SetActive(true);
                }
            }

			// The countdown restarts from the server's remaining time after the deal animation has
			// used up part of the turn.
			TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
			_gameState = GameState.PLAYING;
			_starting = false;
		}

		/// <summary>
		/// The previous turning card gets its full scale back before turningCard changes. The
		/// drawing seat, looked up by server index among ready seats, gets its new second list and
		/// a history entry, and then the table is laid out again and the card is announced.
		/// CurrentPlayer itself is not changed here.
		/// </summary>
		void OpenCard(SFSObject pars)
		{
			CardsRemain = pars.GetInt(Constants.PARS_CARDS_REMAIN);
			PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);

			int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			int playerIndex = GetPlayerIndex(id, true);

			ListCards[turningCard].transform.localScale = _cardScale;

			turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);
			ListPlayers[playerIndex].CardRight = new List<int>(pars.GetIntArray(Constants.PARS_CARD_RIGHT));
			ListPlayers[playerIndex].ListCardHistory.Add(new CardHistory(turningCard, CardHistory.HISTORY.TURN));

			Commons.SoundPlay(this, Audios.AUDIO_BOC_BAI, mainAudioSource);
			XepBaiDuoiChieu();
			PlaySound(ListCards[turningCard].GetComponent<Card>());
			ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
		}

		/// <summary>
		/// Keeps the current player in sync, saves the old turning card, then updates the thrower's
		/// second list and the table.
		/// </summary>
		void PlayerThrowCard(SFSObject pars)
		{
			int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			if (id != _currentPlayer)
			{
				CurrentPlayer = id;
            }
			if (_btnDanhBai.activeSelf)
			{
				_btnDanhBai.SetActive(false);
			}

			int previousTurningCard = turningCard;
			turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);

			Commons.SoundPlay(this, Audios.AUDIO_DANH_BAI, mainAudioSource);
			ListPlayers[_currentPlayerClient].CardRight = new List<int>(pars.GetIntArray(Constants.PARS_CARD_RIGHT));
			XepBaiDuoiChieu();
            // When the thrower has first-list cards and the new card's value equals the previous
            // one, the alternate voice plays if Random.Range(0, 10) is odd, which is 5 of its 10
            // results.
            if (ListPlayers[_currentPlayerClient].CardLeft.Count > 0 && ListCards[previousTurningCard].GetComponent<Card>().CardValue == ListCards[turningCard].GetComponent<Card>().CardValue)
			{
				if (UnityEngine.Random.Range(0, 10) % 2 == 1)
				{
					Commons.SoundPlay(this, Audios.AUDIO_AN_GI_DANH_NAY, mainAudioSource);
				}
				else
				{
					this.PlaySound(ListCards[turningCard].GetComponent<Card>());
				}
			}
			else
			{
				this.PlaySound(ListCards[turningCard].GetComponent<Card>());
			}
		}

		/// <summary>
		/// The local variable cmd shadows the field of the same name. After OPEN_CARD the local
		/// current player gets eat and discard (with more than one card left) and, with the hint
		/// option on, a preselected card.
		/// </summary>
		private void GameContinue(SFSObject pars)
		{
			string cmd = pars.GetUtfString(Constants.PARS_LAST_CMD);
			int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			if (id != _currentPlayer)
			{
				CurrentPlayer = id;
			}
			if (cmd.Equals("OPEN_CARD"))
			{
				if (!ListPlayers[0].LoiDuoiNoc && _currentPlayerClient == 0)
				{
					_btnBocBai.SetActive(false);
					if (_cardRemain > 1)
					{
						_btnAnBai.SetActive(true);
						_btnDuoi.SetActive(true);
					}
					if (HuongDan)
					{
						GoiY();
					}
				}
			}
			else if (cmd.Equals("PLAYER_THROW_CARD"))
			{

			}
		}

		/// <summary>
		/// Applies an eat: state, current player and time come first. The local hand is reloaded
		/// and the throw button shown, the eater's three lists are replaced, and the eaten card id
		/// is removed from the previous player's second list and from the eater's own.
		/// </summary>
		void PlayerEatCard(SFSObject pars)
		{
			Commons.SoundPlay(this, Audios.AUDIO_XEP_BAI, mainAudioSource);
			PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
			int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			if (id != _currentPlayer)
			{
				CurrentPlayer = id;
			}
			TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
			if (_currentPlayerClient == 0)
			{
				ListPlayers[_currentPlayerClient].CardInHand = pars.GetIntArray(Constants.PARS_CARD_IN_HAND).ToList();
				XepLai();
                if (!ListPlayers[0].LoiDuoiNoc)
                {
                    _btnDanhBai.SetActive(true);
                }
			}
			ListPlayers[_currentPlayerClient].CardLeft = new List<int>(pars.GetIntArray(Constants.PARS_CARD_LEFT));
            ListPlayers[_currentPlayerClient].CardChiu = new List<int>(pars.GetIntArray(Constants.PARS_CARD_LEFT_CHIU));
            ListPlayers[_currentPlayerClient].CardRight = new List<int>(pars.GetIntArray(Constants.PARS_CARD_RIGHT));
			int card = pars.GetInt(Constants.PARS_TURNING_CARD);
			id = pars.GetInt(Constants.PARS_PRE_PLAYER);
			int preIndex = GetPlayerIndex(id, true);
			if (preIndex != _currentPlayerClient)
			{
				ListPlayers[preIndex].CardRight.Remove(card);
			}
			ListPlayers[_currentPlayerClient].CardRight.Remove(card);
			XepBaiDuoiChieu();
		}

        /// <summary>
        /// When it is the local player's turn, the hand is locked and every card with the same name
        /// as the turning card is selected, using a temporary DockCard copy. The chiu buttons
        /// replace the other move buttons unless the player is flagged LoiDuoiNoc.
        /// </summary>
        private void PlayerChoChiu(SFSObject pars)
        {
            Commons.SoundPlay(this, Audios.AUDIO_NHO_XA, mainAudioSource);
            PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
            turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);
            int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
            if (id != _currentPlayer)
            {
                CurrentPlayer = id;
            }
            // focus vao bai chiu
            if (_currentPlayerClient == 0)
            {
                GameObject dockCard = Instantiate(DockCard);
                Card card = dockCard.GetComponent<Card>();
                card.CardId = turningCard;
                for (int i = 0; i < ListPlayers[0].CardInHand.Count; i++)
                {
                    int idx = ListPlayers[0].CardInHand[i];
                    Card playerCard = ListCards[idx].GetComponent<Card>();
                    playerCard.CanSelect = false;
                    playerCard.WasSelected = (playerCard.GetName == card.GetName);
                }
                Destroy(dockCard);

                if (!ListPlayers[0].LoiDuoiNoc)
                {
                    _btnChiu.SetActive(true);
                    _btnBoChiu.SetActive(true);
                    _btnDanhBai.SetActive(false);

                    _btnBocBai.SetActive(false);
                    _btnAnBai.SetActive(false);
                    _btnDuoi.SetActive(false);
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// For the local player this reverses PlayerChoChiu: selections are cleared and every hand
        /// card becomes selectable again.
        /// </summary>
        private void PlayerHuyChiu(SFSObject pars)
        {
            Commons.SoundPlay(this, Audios.AUDIO_XEP_BAI, mainAudioSource);
            int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
            if (id != _currentPlayer)
            {
                CurrentPlayer = id;
            }
            // remove bai chiu
            if (_currentPlayerClient != 0)
            {

            }
            else
            {
                for (int i = 0; i < ListPlayers[0].CardInHand.Count; i++)
                {
                    int idx = ListPlayers[0].CardInHand[i];
                    Card playerCard = ListCards[idx].GetComponent<Card>();
                    if (playerCard.WasSelected)
                    {
                        playerCard.WasSelected = false;
                    }
                    playerCard.CanSelect = true;
                }
            }
        }

        /// <summary>
        /// Assigns state and current player without the equality check used elsewhere, then hands
        /// the same data to PlayerEatCard. The throw button is shown afterwards if the eat handling
        /// did not show it.
        /// </summary>
        private void PlayerChiu(SFSObject pars)
        {
            PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
            int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
            CurrentPlayer = id;
            PlayerEatCard(pars);
            Commons.SoundPlay(this, Audios.AUDIO_CHIU, mainAudioSource);
            if (_currentPlayerClient == 0 && !_btnDanhBai.activeSelf)
            {
                _btnDanhBai.SetActive(true);
            }
        }

        /// <summary>
        /// Flags the seat named by the server as LoiDuoiNoc and shows the message there; for the
        /// local seat this makes the CurrentPlayer setter hide its move buttons.
        /// </summary>
        void PlayerError(SFSObject pars)
		{
			Commons.SoundPlay(this, Audios.AUDIO_LOSE, mainAudioSource);
			int idx = GetPlayerIndex(pars.GetInt(Constants.PARS_ERROR_PLAYER), true);
			ListPlayers[idx].LoiDuoiNoc = true;
			ListPlayers[idx].SetMessage(pars.GetUtfString(Constants.PARS_MESSAGE));
		}

		/// <summary>
		/// Each listed server index that maps to slot 0 gets the U buttons and, with hints on,
		/// selects the cards named like the turning card. The four move buttons are hidden in every
		/// case.
		/// </summary>
		void PlayerChoU(SFSObject pars)
		{
			Commons.SoundPlay(this, Audios.AUDIO_NHO_XA, mainAudioSource);
			PlayerState = (PLAYER_STATE)pars.GetInt(Constants.PARS_PLAYER_STATE);
			turningCard = pars.GetInt(Constants.PARS_TURNING_CARD);
			int id = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			if (id != _currentPlayer)
			{
				CurrentPlayer = id;
			}
			int[] playersIndex = pars.GetIntArray(Constants.PARS_LIST_PLAYER);
			for (int i = 0; i < playersIndex.Length; i++)
			{
				id = GetPlayerIndex(playersIndex[i], true);
				if (id == 0)
				{
					if (HuongDan) {
						GameObject dockCard = Instantiate(DockCard);
						Card card = dockCard.GetComponent<Card>();
						card.CardId = turningCard;
						for (int j = 0; j < ListPlayers[0].CardInHand.Count; j++)
						{
							int idx = ListPlayers[0].CardInHand[j];
							Card playerCard = ListCards[idx].GetComponent<Card>();
							playerCard.CanSelect = true;
							playerCard.WasSelected = (playerCard.GetName == card.GetName);
						}
						Destroy(dockCard);
                    }
					_btnU.SetActive(true);
					_btnBoU.SetActive(true);
				}
			}
			_btnAnBai.SetActive(false);
			_btnDuoi.SetActive(false);
			_btnBocBai.SetActive(false);
			_btnDanhBai.SetActive(false);
		}

		/// <summary>
		/// Waits until the state is PLAYING or FINISH, which is immediate because DoCommand sets
		/// FINISH first. It then updates turn, cards and time, shows the message for 3 s and starts
		/// HaBai.
		/// </summary>
		private IEnumerator PlayerFullWin(SFSObject pars)
		{
			Commons.SoundPlay(this, Audios.AUDIO_U_ROI, mainAudioSource);
			float timeDelay = 0.1f;
			while (_gameState != GameState.PLAYING && _gameState != GameState.FINISH)
			{
				yield return new WaitForSeconds(timeDelay);
			}
			int pIdx = pars.GetInt(Constants.PARS_CURRENT_PLAYER);
			if (pIdx != _currentPlayer)
			{
				CurrentPlayer = pIdx;
			}
			ListDockCard = pars.GetIntArray(Constants.PARS_LIST_NOC);
			TimeWaiting = pars.GetFloat(Constants.PARS_TIME_REMAIN);
			string message = pars.GetUtfString(Constants.PARS_MESSAGE);
			timeDelay = 3f;
			StartCoroutine(Commons.ShowMessage(message, new Vector3(0, 0), timeDelay));
			yield return new WaitForSeconds(timeDelay);
			StartCoroutine(HaBai(pars.GetIntArray(Constants.PARS_LIST_CHAN), pars.GetIntArray(Constants.PARS_LIST_CA), pars.GetIntArray(Constants.PARS_LIST_U)));
		}

		/// <summary>
		/// Sets FINISH, hides the action buttons and clears the board, then lays the three server
		/// lists out as centred rows. ClearBoard sets _isBoardClear before returning, so the wait
		/// loop ends on its first check.
		/// </summary>
		private IEnumerator HaBai(int[] listChan, int[] listCa, int[] listU)
		{
			float timeDelay = 0.1f;
			_gameState = GameState.FINISH;
			_btnAnBai.SetActive(false);
			_btnBocBai.SetActive(false);
			_btnDanhBai.SetActive(false);
			_btnDuoi.SetActive(false);
			_btnU.SetActive(false);
			_btnBoU.SetActive(false);
			yield return new WaitForSeconds(timeDelay);
			_isBoardClear = false;
			ClearBoard();
			timeDelay = 0.1f;
			while (!_isBoardClear)
			{
				yield return new WaitForSeconds(timeDelay);
			}
			float cardHeightPadding = 1.2f;
			int soLuong = listChan.Length;
			float stepX = 0.775f;
			// Rows are centred on slot 2's x: five cards start at 0 − 0.775 × 2 + 0.375 = −1.175
			// and step 0.775. The first row sits at y = 2.25 − 1.75 − 1.2 = −0.7, and each later
			// non-empty list drops another 1.2.
			float startX = _posChiaBai[2].x - stepX * (soLuong / 2) + 0.375f;
			timeDelay = 0.06f;
			int lineNumber = 1;
			Card _cardSelected;
			for (int i = 0; i < soLuong; ++i)
			{
				_cardSelected = ListCards[listChan[i]].GetComponent<Card>();
				if (_cardSelected.WasSelected)
				{
					_cardSelected.WasSelected = false;
				}
				ListCards[listChan[i]].transform.position = new Vector3(startX, _posChiaBai[2].y - 1.75f - lineNumber * cardHeightPadding);
				ListCards[listChan[i]].transform.localScale = _cardScale;
				ListCards[listChan[i]].transform.SetAsLastSibling();
				ListCards[listChan[i]].SetActive(true);
				startX += stepX;
				yield return new WaitForSeconds(timeDelay);
			}
			soLuong = listCa.Length;
			if (soLuong > 0)
			{
				lineNumber++;
			}
			startX = _posChiaBai[2].x - stepX * (soLuong / 2) + 0.375f;
			for (int i = 0; i < soLuong; ++i)
			{
				_cardSelected = ListCards[listCa[i]].GetComponent<Card>();
				if (_cardSelected.WasSelected)
				{
					_cardSelected.WasSelected = false;
				}
				ListCards[listCa[i]].transform.position = new Vector3(startX, _posChiaBai[2].y - 1.75f - lineNumber * cardHeightPadding);
				ListCards[listCa[i]].transform.localScale = _cardScale;
				ListCards[listCa[i]].transform.SetAsLastSibling();
				ListCards[listCa[i]].SetActive(true);
				startX += stepX;
				yield return new WaitForSeconds(timeDelay);
			}
			soLuong = listU.Length;
			if (soLuong > 0)
			{
				lineNumber++;
			}
			startX = _posChiaBai[2].x - stepX * (soLuong / 2) + 0.375f;
			for (int i = 0; i < soLuong; ++i)
			{
				_cardSelected = ListCards[listU[i]].GetComponent<Card>();
				if (_cardSelected.WasSelected)
				{
					_cardSelected.WasSelected = false;
				}
				ListCards[listU[i]].transform.position = new Vector3(startX, _posChiaBai[2].y - 1.75f - lineNumber * cardHeightPadding);
				ListCards[listU[i]].transform.localScale = _cardScale;
				ListCards[listU[i]].transform.SetAsLastSibling();
				ListCards[listU[i]].SetActive(true);
				ListCards[listU[i]].GetComponent<Card>().ProgressTimer.fillAmount = 0;

				startX += stepX;
				yield return new WaitForSeconds(timeDelay);
			}
			yield return new WaitForSeconds(timeDelay);
			timeDelay = 2f;
			yield return new WaitForSeconds(timeDelay);

			// Two seconds after the cards are shown, the local current player gets the result
			// dialog; any other seat gets a message naming the player who must declare.
			if (_currentPlayerClient == 0)
			{
				ChooseResultDialog.SetActive(true);
				XuongU_Manager _xuongUManager = GameObject.FindGameObjectWithTag("XuongUManager").GetComponent<XuongU_Manager>();
				_xuongUManager.ClearSelected();
			}
			else
			{
				timeDelay = 3f;
				StartCoroutine(Commons.ShowMessage($"Chờ {ListPlayers[_currentPlayerClient].txtDisplayName.text} xướng cước ù!", new Vector3(0, 0), timeDelay));
			}
		}

		/// <summary>
		/// Shows the message, waits 3 s, then for each active ready seat with a positive
		/// contribution updates its cash, flies the amount to the pot and adds it to TienGa, whose
		/// label catches up a second later.
		/// </summary>
		private IEnumerator GopGa(SFSObject pars)
		{
			string msg = pars.GetUtfString(Constants.PARS_MESSAGE);
			float timeDelay = 2.5f;
			StartCoroutine(Commons.ShowMessage(msg, new Vector3(0, 0), timeDelay));
			timeDelay = 3f;
			yield return new WaitForSeconds(timeDelay);

			var players = pars.GetSFSArray(Constants.PARS_LIST_PLAYER);
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				if (ListPlayers[i].IsActive() && ListPlayers[i].IsReady)
				{
					for (int j = 0; j < players.Count; j++)
					{
						ISFSObject player = players.GetSFSObject(j);
						if (player.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[i].UserName))
						{
							double cashAffect = player.GetDouble(Constants.PARS_CASH_AFFECT);
							if (cashAffect > 0)
							{
								ListPlayers[i].UserCash = player.GetDouble(Constants.PARS_USER_CASH);
								CashFly(ListPlayers[i].gameObject, _txtGa.gameObject, cashAffect);
								SetGameInf();
								TienGa = tienGa + cashAffect;
							}
							break;
						}
					}
				}
			}

		}

        /// <summary>
        /// Holds ANIMATION while the message plays so XemNoc and GameFinished wait, moves the
        /// amount from the pot label to the pot icon, sets the new total and puts the saved state
        /// back.
        /// </summary>
        private IEnumerator ChiaGa(SFSObject pars)
        {
            GameState gs = _gameState;
            _gameState = GameState.ANIMATION;
            string msg = pars.GetUtfString(Constants.PARS_MESSAGE);
            float timeDelay = 2.5f;
            StartCoroutine(Commons.ShowMessage(msg, new Vector3(0, 0), timeDelay));
            timeDelay = 1.2f;
            yield return new WaitForSeconds(timeDelay);

            double cashAffect = pars.GetDouble(Constants.PARS_CASH_AFFECT);
            CashFly(_txtGa.gameObject, _imgGa.gameObject, cashAffect);
            TienGa = pars.GetDouble(Constants.PARS_TIEN_GA);
            _gameState = gs;
        }

        /// <summary>
        /// Shows a floating amount that moves from the centre of one element to the centre of
        /// another in 1 s, under the MessageManager object. The N0 format adds group separators, so
        /// 1500 shows as +1,500 under an English culture.
        /// </summary>
        void CashFly(GameObject from, GameObject to, double cash)
		{
			GameObject winCash = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/WonCash"));
			winCash.GetComponent<Text>().text = string.Format("+{0:N0}", cash);
			winCash.transform.position = Commons.CenterPosOfRectTransform(from.GetComponent<RectTransform>());
			GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
			winCash.transform.SetParent(messageManager.transform);
			winCash.transform.localScale = new Vector3(1, 1, 1);
			Vector3 toPos = Commons.CenterPosOfRectTransform(to.GetComponent<RectTransform>());
			StartCoroutine(Commons.MoveObjectToPos(winCash, toPos, new Vector3(1, 1), 1f, true, true));
		}

		/// <summary>
		/// Used when GameResult gets the HET_NOC finish type: 2 s pause, a 4 s message, and a 4 s
		/// wait, all holding up the queue.
		/// </summary>
		private IEnumerator HoaCaLang(SFSObject pars)
		{
			float timeDelay = 2f;
			yield return new WaitForSeconds(timeDelay);
			StartCoroutine(Commons.ShowMessage(pars.GetUtfString(Constants.PARS_MESSAGE), new Vector3(0, 0), 4f));
			timeDelay = 4f;
			yield return new WaitForSeconds(timeDelay);
		}

		/// <summary>
		/// Holds ANIMATION while it plays the listed sounds under the chan/ prefix, shows and then
		/// hides the result dialog 3.5 s apart, and shows any error message. The cash phase
		/// follows, and then the saved state comes back and the card-view button is enabled.
		/// </summary>
		private IEnumerator ShowGameResult(SFSObject pars)
		{
			GameState gs = _gameState;
			_gameState = GameState.ANIMATION;
			string msg = pars.GetUtfString(Constants.PARS_MESSAGE);
			if (pars.ContainsKey(Constants.PARS_AUDIO_LIST))
			{
				string[] audios = pars.GetUtfStringArray(Constants.PARS_AUDIO_LIST);
				for (int i = 0; i < audios.Length; i++)
				{
					Commons.SoundPlay(this, "chan/" + audios[i], mainAudioSource);
				}
			}
			
            float timeDelay = 3.5f;

			ResultDialog resultDialog = GameObject.FindGameObjectWithTag("ResultDialog").GetComponent<ResultDialog>();
			resultDialog.Show(msg);

			yield return new WaitForSeconds(timeDelay);
			StartCoroutine(resultDialog.Hide());
			yield return new WaitForSeconds(timeDelay);
			if (pars.ContainsKey(Constants.PARS_ERROR_MESSAGE))
			{
				string errMsg = pars.GetUtfString(Constants.PARS_ERROR_MESSAGE);
				if (!string.IsNullOrEmpty(errMsg))
				{
					timeDelay = 3.5f;
					StartCoroutine(Commons.ShowMessage(errMsg, new Vector3(0, 0), timeDelay));
					timeDelay = 4f;
				}
			}

			// Cash is shown unless PARS_U_TREO_TRANH is present and true: the pot flies to the
			// current seat when AN_GA is set, and each listed seat with a non-zero change gets its
			// new cash and a win or loss display.
			if (!pars.ContainsKey(Constants.PARS_U_TREO_TRANH) || !pars.GetBool(Constants.PARS_U_TREO_TRANH))
			{
				if (pars.ContainsKey(Constants.PARS_AN_GA) && pars.GetBool(Constants.PARS_AN_GA))
				{
					CashFly(_txtGa.gameObject, ListPlayers[_currentPlayerClient].gameObject, pars.GetDouble(Constants.PARS_TIEN_GA));
					TienGa = 0;
				}

				var players = pars.GetSFSArray(Constants.PARS_LIST_PLAYER);
				for (int i = 0; i < ListPlayers.Length; ++i)
				{
					for (int j = 0; j < players.Count; j++)
					{
						ISFSObject player = players.GetSFSObject(j);
						if (player.GetUtfString(Constants.PARS_USER_NAME).Equals(ListPlayers[i].UserName))
						{
							double cashAffect = player.GetDouble(Constants.PARS_CASH_AFFECT);
							if (cashAffect != 0)
							{
								ListPlayers[i].UserCash = player.GetDouble(Constants.PARS_USER_CASH);
								if (cashAffect > 0)
								{
									ShowCashAffect(i, "Thắng", cashAffect);
								}
								else
								{
									ShowCashAffect(i, "Thua", cashAffect);
								}
							}
							break;
						}
					}
				}

				timeDelay = 3.2f;
				yield return new WaitForSeconds(timeDelay);
			}
			
			_gameState = gs;
			// If the saved state was itself ANIMATION, WAITING is used instead so the table does
			// not stay locked.
			if (_gameState == GameState.ANIMATION)
			{
				_gameState = GameState.WAITING;
			}
			_btnXemNoc.SetActive(true);
			_btnXemNoc.GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// Sets _finishing, which GameFinished clears, to hold enter and exit handling. It clears
		/// seat pot shares when the pot was taken, resets the local ready flag and buttons, fills
		/// the current seat's ring, then runs the result animation for the finish type.
		/// </summary>
		private IEnumerator GameResult(SFSObject pars)
		{
			_finishing = true;

			if (!pars.ContainsKey(Constants.PARS_U_TREO_TRANH) || !pars.GetBool(Constants.PARS_U_TREO_TRANH))
			{
				if (pars.ContainsKey(Constants.PARS_AN_GA) && pars.GetBool(Constants.PARS_AN_GA))
				{
					for (int i = 0; i < 4; ++i)
					{
						if (ListPlayers[i].IsActive())
						{
							ListPlayers[i].TienGa = 0;
						}
					}
				}
			}
			ListPlayers[0].IsReady = false;
			_btnReady.GetComponentInChildren<Text>(true).text = "SẴN SÀNG";

			if (ChooseResultDialog.activeSelf)
			{
				ChooseResultDialog.SetActive(false);
			}
			if (_btnAnBai.activeSelf)
			{
				_btnAnBai.SetActive(false);
			}
			if (_btnDuoi.activeSelf)
			{
				_btnDuoi.SetActive(false);
			}
			if (_btnBocBai.activeSelf)
			{
				_btnBocBai.SetActive(false);
			}
			ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 1;
			ListCards[turningCard].GetComponent<Card>().ProgressTimer.fillAmount = 0;

			GAME_FINISH_TYPE finishType = (GAME_FINISH_TYPE)pars.GetInt(Constants.PARS_GAME_FINISH_TYPE);
			if (finishType == GAME_FINISH_TYPE.HET_NOC)
			{
				yield return StartCoroutine(HoaCaLang(pars));
			}
			else
			{
				yield return StartCoroutine(ShowGameResult(pars));
			}
		}

		/// <summary>
		/// Waits for any ANIMATION to end before switching to WAITING. It then carries out a
		/// pending leave, clears per-seat round data, removes seats flagged IsLeave and rebuilds
		/// from the server list, and releases _finishing 0.3 s later.
		/// </summary>
		IEnumerator GameFinished(SFSObject pars)
		{
			while (_gameState == GameState.ANIMATION)
			{
				yield return new WaitForSeconds(0.1f);
			}
			_gameState = GameState.WAITING;

			if (regLeave)
			{
				PlayerLeaveRoom();
			}
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				ListPlayers[i].ClearGameInfo();
				if (ListPlayers[i].IsLeave)
				{
					ListPlayers[i].Leave();
				}
			}

			XepDanhSachPlayer(pars.GetSFSArray(Constants.PARS_LIST_PLAYER));
			if (NumberOfActivePlayer > 1)
			{
				_btnReady.GetComponentInChildren<Text>(true).text = "SẴN SÀNG";
				_btnReady.SetActive(true);
			}
			ListPlayers[_currentPlayerClient].progressTimer.fillAmount = 0;
			yield return new WaitForSeconds(0.3f);
			_finishing = false;
		}

		private void OnlineGiftStart(SFSObject pars) {
			ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
			onlineGift.Init(onlineGiftInfo);
		}

		/// <summary>
		/// A non-empty list replaces ListDockCard; an empty one replays the last stored list.
		/// Nothing is shown when the key is missing.
		/// </summary>
		private void XemNoc(SFSObject pars)
		{
			if (pars.ContainsKey(Constants.PARS_LIST_NOC))
			{
				int[] list = pars.GetIntArray(Constants.PARS_LIST_NOC);
				if (list.Length > 0)
				{
					ListDockCard = list;
				}
				StartCoroutine(XemNoc(ListDockCard));
			}
		}

		/// <summary>
		/// Waits for other animations, then holds ANIMATION while the cards appear in a row 0.72
		/// apart to the right of the button. After 3 s they are hidden in reverse order, but only
		/// if the state is still ANIMATION; if something else changed it, the cards stay and the
		/// saved state is not restored.
		/// </summary>
		public IEnumerator XemNoc(int[] listNoc)
		{
			while (_gameState == GameState.ANIMATION)
			{
				yield return new WaitForSeconds(0.1f);
			}
			GameState gs = _gameState;
			_gameState = GameState.ANIMATION;
			int soLuong = listNoc.Length;
			float stepX = 0.72f;
			float startX = _btnXemNoc.transform.position.x + 0.4f;
			float startY = _btnXemNoc.transform.position.y + 0.2f;
			float timeDelay = 0.02f;
			Card _cardSelected;
			for (int i = 0; i < soLuong; ++i)
			{
				_cardSelected = ListCards[listNoc[i]].GetComponent<Card>();
				if (_cardSelected.WasSelected)
				{
					_cardSelected.WasSelected = false;
				}
				ListCards[listNoc[i]].transform.position = new Vector3(startX, startY);
				ListCards[listNoc[i]].transform.localScale = _cardScale;
				ListCards[listNoc[i]].transform.SetAsLastSibling();
				ListCards[listNoc[i]].SetActive(true);
				startX += stepX;
				yield return new WaitForSeconds(timeDelay);
			}
			timeDelay = 3f;
			yield return new WaitForSeconds(timeDelay);
			if (_gameState == GameState.ANIMATION)
			{
				timeDelay = 0.02f;
				for (int i = soLuong - 1; i >= 0; --i)
				{
					_cardSelected = ListCards[listNoc[i]].GetComponent<Card>();
					ListCards[listNoc[i]].SetActive(false);
					yield return new WaitForSeconds(timeDelay);
				}

				_gameState = gs;
			}
			_btnXemNoc.GetComponent<Button>().interactable = true;
		}

		/// <summary>
		/// Looks up the seat by server index (not limited to ready seats), applies the new cash and
		/// shows the change with the server's message.
		/// </summary>
		void PlayerChangeCash(SFSObject pars)
		{
			int idx = GetPlayerIndex(pars.GetInt(Constants.PARS_PLAYER_INDEX), false);
			double cashAffect = pars.GetDouble(Constants.PARS_CASH_AFFECT);
			ListPlayers[idx].UserCash = pars.GetDouble(Constants.PARS_USER_CASH);
			string message = pars.GetUtfString(Constants.PARS_MESSAGE);
			ShowCashAffect(idx, message, cashAffect);
		}

		/// <summary>
		/// Does nothing for zero or negative experience. Otherwise, after 1 s, a label rises 40
		/// local units above the local seat over 2 s, and on level-up a modal follows one second
		/// later.
		/// </summary>
		private IEnumerator PlayerEarnExp(SFSObject pars)
		{
			double exp = pars.GetDouble(Constants.PARS_EXP_EARN);
			if (exp <= 0)
			{
				yield break;
			}
			yield return new WaitForSeconds(1);
			GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/GameExp"));
			g.GetComponent<Text>().text = $"+{exp:N0} exp";

			g.transform.position = Commons.CenterPosOfRectTransform(ListPlayers[0].GetComponent<RectTransform>());
			GameObject messageManager = GameObject.FindGameObjectWithTag("MessageManager");
			g.transform.SetParent(messageManager.transform);
			g.transform.localPosition = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 10f);
			Vector3 newPos = new Vector3(g.transform.localPosition.x, g.transform.localPosition.y + 40f);
			g.transform.localScale = new Vector3(1, 1, 1);
			StartCoroutine(Commons.MoveObjectToLocalPos(g, newPos, new Vector3(1, 1), 2f, true, true, 1f));

			bool isLevelUp = pars.GetBool(Constants.PARS_IS_LEVEL_UP);
			if (!isLevelUp)
			{
				yield break;
			}

			yield return new WaitForSeconds(1);
			int level = pars.GetInt(Constants.PARS_LEVEL);
			ShowModal($"Chúc mừng bạn đã lên level {level}");
		}

		public void ShowModal(string msg)
		{
			PanelModal.Show(msg, string.Empty, true, "OK", null);
		}

		/// <summary>
		/// Returns the active slot whose user name matches, limited to ready slots when readyOnly
		/// is set. During PLAYING with readyOnly, a matching slot that is not ready is marked ready
		/// and returned. Otherwise the result is the slot holding the lowest index among the slots
		/// checked, or 0 if there were none.
		/// </summary>
		int GetPlayerIndex(string username, bool readyOnly)
		{
			int min = 999;
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				if (!ListPlayers[i].IsActive())
				{
					continue;
				}
				if (readyOnly)
				{
					if (username.Equals(ListPlayers[i].UserName) && ListPlayers[i].IsReady)
					{
						return i;
					}
					else if (ListPlayers[i].IsReady && ListPlayers[i].Index < min)
					{
						min = ListPlayers[i].Index;
					}
				}
				else
				{
					if (username.Equals(ListPlayers[i].UserName))
					{
						return i;
					}
					else if (ListPlayers[i].Index < min)
					{
						min = ListPlayers[i].Index;
					}
				}
			}
			// This fallback ignores IsActive, so it can return and mark ready a slot that the
			// first loop skipped.
			if (readyOnly && _gameState == GameState.PLAYING)
			{
				for (int i = 0; i < ListPlayers.Length; ++i)
				{
					if (username.Equals(ListPlayers[i].UserName))
					{
						ListPlayers[i].IsReady = true;
						return i;
					}
				}
			}
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				if (ListPlayers[i].Index == min)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Same lookup as the name overload, keyed on server seat index. With no match and active
		/// ready indexes {2, 0}, it returns the slot holding index 0.
		/// </summary>
		int GetPlayerIndex(int indexServer, bool readyOnly)
		{
			int min = 999;
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				if (!ListPlayers[i].IsActive())
				{
					continue;
				}
				if (readyOnly)
				{
					if (indexServer == ListPlayers[i].Index && ListPlayers[i].IsReady)
					{
						return i;
					}
					else if (ListPlayers[i].IsReady && ListPlayers[i].Index < min)
					{
						min = ListPlayers[i].Index;
					}
				}
				else
				{
					if (indexServer == ListPlayers[i].Index)
					{
						return i;
					}
					else if (ListPlayers[i].Index < min)
					{
						min = ListPlayers[i].Index;
					}
				}
			}
			if (readyOnly && _gameState == GameState.PLAYING)
			{
				for (int i = 0; i < ListPlayers.Length; ++i)
				{
					if (indexServer == ListPlayers[i].Index)
					{
						ListPlayers[i].IsReady = true;
						return i;
					}
				}
			}
			for (int i = 0; i < ListPlayers.Length; ++i)
			{
				if (ListPlayers[i].Index == min)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// A zero change is ignored. The win or lose text appears only when the message is
		/// non-empty, and the local seat also plays the win or lose sound.
		/// </summary>
		void ShowCashAffect(int playerIndex, string messageAffect, double cashAffect)
		{
			if (cashAffect == 0)
			{
				return;
			}

			if (cashAffect > 0)
			{
				if (messageAffect.Length > 0)
				{
					ListPlayers[playerIndex].ShowWin(messageAffect);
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
					ListPlayers[playerIndex].ShowLose(messageAffect);
				}
				if (playerIndex == 0)
				{
					Commons.SoundPlay(Audios.AUDIO_LOSE, mainAudioSource);
				}
			}

			ListPlayers[playerIndex].ShowCashAffect(cashAffect);
		}

		/// <summary>
		/// Picks the voice clips for the card's name; a name without a case leaves an empty array.
		/// In TURN state some names get an extra clip or clip set appended before playback.
		/// </summary>
		void PlaySound(Card c)
		{
            string[] audioName = new string[0];
			switch (c.GetName)
			{
				case CARD_NAME.CHI_VAWN:
					audioName = Audios.AUDIO_CHI_CHI;
					break;
				case CARD_NAME.NHI_VAWN:
					audioName = Audios.AUDIO_NHI_VAWN;
					break;
				case CARD_NAME.NHI_VAJN:
					audioName = Audios.AUDIO_NHI_VAJN;
					break;
				case CARD_NAME.NHI_SACH:
					audioName = Audios.AUDIO_NHI_SACH;
					break;
				case CARD_NAME.TAM_VAWN:
					audioName = Audios.AUDIO_TAM_VAWN;
					break;
				case CARD_NAME.TAM_VAJN:
					audioName = Audios.AUDIO_TAM_VAJN;
					break;
				case CARD_NAME.TAM_SACH:
					audioName = Audios.AUDIO_TAM_SACH;
					break;
				case CARD_NAME.TU_VAWN:
					audioName = Audios.AUDIO_TU_VAWN;
					break;
				case CARD_NAME.TU_VAJN:
					audioName = Audios.AUDIO_TU_VAJN;
					break;
				case CARD_NAME.TU_SACH:
					audioName = Audios.AUDIO_TU_SACH;
					break;
				case CARD_NAME.NGU_VAWN:
					audioName = Audios.AUDIO_NGU_VAWN;
					break;
				case CARD_NAME.NGU_VAJN:
					audioName = Audios.AUDIO_NGU_VAJN;
					break;
				case CARD_NAME.NGU_SACH:
					audioName = Audios.AUDIO_NGU_SACH;
					break;
				case CARD_NAME.LUC_VAWN:
					audioName = Audios.AUDIO_LUC_VAWN;
					break;
				case CARD_NAME.LUC_VAJN:
					audioName = Audios.AUDIO_LUC_VAJN;
					break;
				case CARD_NAME.LUC_SACH:
					audioName = Audios.AUDIO_LUC_SACH;
					break;
				case CARD_NAME.THAT_VAWN:
					audioName = Audios.AUDIO_THAT_VAWN;
					break;
				case CARD_NAME.THAT_VAJN:
					audioName = Audios.AUDIO_THAT_VAJN;
					break;
				case CARD_NAME.THAT_SACH:
					audioName = Audios.AUDIO_THAT_SACH;
					break;
				case CARD_NAME.BAT_VAWN:
					audioName = Audios.AUDIO_BAT_VAWN;
					break;
				case CARD_NAME.BAT_VAJN:
					audioName = Audios.AUDIO_BAT_VAJN;
					break;
				case CARD_NAME.BAT_SACH:
					audioName = Audios.AUDIO_BAT_SACH;
					break;
				case CARD_NAME.CUU_VAWN:
					audioName = Audios.AUDIO_CUU_VAWN;
					break;
				case CARD_NAME.CUU_VAJN:
					audioName = Audios.AUDIO_CUU_VAJN;
					break;
				case CARD_NAME.CUU_SACH:
					audioName = Audios.AUDIO_CUU_SACH;
					break;
			}
			if (PlayerState == PLAYER_STATE.TURN)
			{
				if (c.GetName == CARD_NAME.TAM_VAJN || c.GetName == CARD_NAME.TAM_SACH || c.GetName == CARD_NAME.THAT_VAWN)
				{
					List<string> tmp = new List<string>(audioName);
					tmp.Add(Audios.AUDIO_BO_TOM_OM_LEO);
					audioName = tmp.ToArray();
				}
				if (c.GetName == CARD_NAME.CUU_SACH || c.GetName == CARD_NAME.BAT_VAJN)
				{
					List<string> tmp = new List<string>(audioName);
					tmp.AddRange(Audios.AUDIO_TAY_DO);
					audioName = tmp.ToArray();
				}
			}
			Commons.SoundPlay(this, audioName, mainAudioSource);
		}
	}
}
