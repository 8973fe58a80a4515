/*
 * Runs a client card table over a SmartFox connection. ResponseReceived filters server extension
 * responses and queues them. DoQueueCommand replays them one at a time, but only after
 * LoadCurrentGame has rebuilt the table from a GAME_STATE snapshot. Each handler updates the
 * per-seat card lists on the Player objects (hand, thrown, eaten, flipped), then repositions the
 * 52 pooled card objects through the Move*ToPos methods. Slot 0 of _players is the local user, and
 * server seat numbers map to slots by their offset from _noPlayer. Hand analysis (XepCacPhom,
 * GetPairs, GuiBaiNew, CheckCanEat) runs on the client to drive buttons, timeout auto-play and
 * instant-win checks, whose results go back as extension requests.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;
using Sfs2X.Requests;

namespace Syrevia.TaLa
{
	/// <summary>
	/// Scene controller for one table; it owns the card pool, the seat slots, the turn timer and
	/// the queue of server events.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		// control button
		public GameObject _btnReady;
		/// <summary>
		/// Turn buttons are shown and hidden by the server-event handlers; DisableButton hides the
		/// five eat/draw/throw/send/flip buttons together whenever another seat acts.
		/// </summary>
		public GameObject _btnXepBai;
		public GameObject _btnDanhBai;
		public GameObject _btnAnBai;
		public GameObject _btnBocBai;
		public GameObject _btnHaBai;
		public GameObject _btnGuiBai;

		public Text _txtCardRemain; // quan bai
		public Text _txtWaitPlayer;
		public Text _txtGameCash;
		public Text _txtTableName;
		public GameObject _stilt; // so bai thua
        public GameObject _deck; // bo bai
        /// <summary>
        /// Card pool filled in Awake: card number n (1..52) lives at index n-1, and every handler
        /// depends on this through _cards[cn - 1]. Cards sharing Ceiling(n/4) are treated as one
        /// rank group and cards sharing n % 4 as one suit class, so n+4 is the next card up in the
        /// same suit class.
        /// </summary>
        public GameObject[] _cards;
		public Animator _animator; // chia bai
		public GameObject _playerChatAnim;

		private ModalPanel modalPanel; // helper dialog

		private AudioSource mainAudioSource;
		public OnlineGift onlineGift;

		public TextRunner test;


		/// <summary>
		/// Seat slots relative to the local user. Slot 0 is always self, and other seats sit at
		/// their offset from _noPlayer as computed by SetPlayerIndex.
		/// </summary>
		public Player[] _players;
		public GameState _gameState;
		public PlayerState _playerState;
		public int _cardInAction; // so cua tren ban
		/// <summary>
		/// Seat numbers from 1 to _totalPlayer are in the current round; higher seat numbers belong
		/// to waiters, which OnUserExitRoom and LoadCurrentGame rely on.
		/// </summary>
		public int _totalPlayer; // tong so nguoi choi
		public int _totalWaiter; // tong so nguoi cho
		public int _noPlayer; // per index
		/// <summary>
		/// Full span used to draw the progress bar; handlers copy it from the server's timeRemain
		/// when a turn starts, so the bar begins full.
		/// </summary>
		public float _timeWaiting; // thoi gian cho
		/// <summary>
		/// Counts down in Update while a round is playing; -1 means the timer is stopped and Update
		/// skips it.
		/// </summary>
		public float _timeRemain; // thoi gian con lai
		/// <summary>
		/// Seat number whose turn it is; comparing it with _noPlayer decides whether the local user
		/// may act.
		/// </summary>
		public int _curNoPlayer; // nguoi dang choi
		public int _cardsRemain; // so bai con lai

		/// <summary>
		/// Cursor for AutoCardSort: it counts down through _players[0]._listCardSort from its end.
		/// Every handler that re-analyses the hand resets it to the list count.
		/// </summary>
		private int _doUuTien;
		/// <summary>
		/// Index into the Ca options of the arrangement AutoCardSort is currently showing; reset to
		/// 0 together with _doUuTien.
		/// </summary>
		private int _caIndex;
		/// <summary>
		/// Makes ClearBoard run once per round; GameFinished sets it back to false so the next
		/// round's clear takes effect.
		/// </summary>
		public bool _isBoardClear;
		/// <summary>
		/// Set by the leave-registration dialog during a round and checked by GameWaitPlayer and
		/// GameWaiting, which then leave instead of preparing a new round.
		/// </summary>
		private bool regLeave;

		private SmartFox sfs;
		private string currencyCode;
		/// <summary>
		/// Gates DoQueueCommand: events that arrive before, or during, a GAME_STATE rebuild wait in
		/// eventList until this turns true.
		/// </summary>
		private bool isLoadGameDone;
		/// <summary>
		/// Coroutine of the last dispatched command; DoQueueCommand yields on it before starting
		/// the next one, so handlers never overlap.
		/// </summary>
		private Coroutine eventProcess;
		private Coroutine waitPlayerProcess;
		private List<QueueEvent> eventList;

		private void Awake()
		{
			// Keeps Update and FixedUpdate running while the app is unfocused, so SmartFox events
			// are still pumped and the turn timer keeps counting.
			Application.runInBackground = true;

			isLoadGameDone = false;
            
			Waiting.Start();
			// Without the shared connection the scene cannot work, so it goes back to Login before
			// any listener or card is created.
			if (Scripts.Network.ConnectionManager.IsInitialized)
			{
				sfs = Scripts.Network.ConnectionManager.Connection;
			}
			else
			{
				AutoFade.LoadLevel ("Login");
				return;
			}
			
			// Register callback delegates
			sfs.AddEventListener (SFSEvent.CONNECTION_LOST, OnConnectionLost);
			sfs.AddEventListener (SFSEvent.CONNECTION_RESUME, OnConnectionResume);
			sfs.AddEventListener (SFSEvent.CONNECTION_RETRY, OnConnectionRetry);
			
			sfs.AddEventListener (SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
			sfs.AddEventListener (SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
			sfs.AddEventListener (SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            // eventList must exist before FixedUpdate first calls ProcessEvents, because that is
            // when ResponseReceived starts appending to it.
            eventList = new List<QueueEvent> ();
            StartCoroutine(DoQueueCommand ());

            // The room's currency code is copied to every seat so cash amounts are shown in that
            // currency.
            currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable ("currencyCode")).GetStringValue ();
			for (int i = 0; i < _players.Length; ++i)
			{
				_players[i].CurrencyCode = currencyCode;
			}
            
            modalPanel = ModalPanel.Instance(); // Show the dialog by calling ModalPanel.Instance().Show()
            modalPanel.Style = ModelStyle.DEFAULT;
            modalPanel.Opacity = 0.2f;
            modalPanel.isCanvasOverlay = true;
            
			// Tells the shared in-game user info panel which zone this table belongs to.
			GetUserInfoInGame userInfo = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
			userInfo.GameName = Syrevia.Utility.Config.SFS_ZONE_TA_LA;
            
			mainAudioSource = GetComponent<AudioSource>();

            // Registers this scene's audio source with the settings dialog so its sound settings
            // reach the table sounds.
            List<AudioSource> audios = new List<AudioSource>();
            audios.Add(mainAudioSource);
            SettingDialog.audioSourceList = audios;

            // instantiate 52 cards
            _cards = new GameObject[52];
			// All 52 cards are created once, parented under the deck and hidden. Handlers later
			// only activate, move and re-layer them and never create or destroy cards.
			for (int i = 0; i < 52; ++i)
			{
				_cards[i] = (GameObject)Instantiate (Resources.Load ("Prefaps/TaLa/Card"));
				_cards[i].name = "card " + (i + 1);
				_cards[i].transform.SetParent (_deck.transform);
				_cards[i].transform.position = new Vector3 (0, 0);
                _cards[i].transform.localScale = new Vector3(0.4f, 0.4f, 1f);

				Card tempCard = _cards[i].GetComponent<Card> ();
				// CardNumber is i+1, so the card numbered 14 sits at index 13; the initial sorting
				// order follows the same index.
				tempCard.CardNumber = i + 1;
				tempCard.OrderInLayer = i;
				_cards[i].SetActive (false);
			}
            
			// Sent last, after the listeners, queue and card pool exist, so the GAME_STATE reply
			// that follows can be applied at once by LoadCurrentGame.
			PlayerEnterRoom ();
		}

		// Update is called once per frame
		private void Update () {
			// The timer only runs during play, and the -1 sentinel stops it once a timeout has
			// been handled.
			if (_gameState != GameState.DANG_CHOI || _timeRemain == -1)
				return;
			
			_timeRemain -= Time.deltaTime;
			
			// Clamps small overshoots to exactly 0 so the equality test below fires. Example: 0.01
			// s left and a 0.02 s frame gives -0.01, which becomes 0.
			if (_timeRemain <= 0 && _timeRemain > -1)
				_timeRemain = 0;
			
			if (_timeRemain == 0)
			{
				// Setting the sentinel before acting means the automatic move is sent once and not
				// on every later frame.
				_timeRemain = -1;

				// Only the local user's own turn triggers an automatic move: drawing when a card
				// must be added, throwing when one must be thrown. Other seats just see their bar
				// drain.
				if (_noPlayer == _curNoPlayer)
				{
					switch (_playerState)
					{
					case PlayerState.THEM_BAI: // boc bai
						PlayerAutoAddCard ();
						break;

					case PlayerState.DANH_BAI: // danh bai
						PlayerAutoThrowCard ();
						break;
					}
				}
			}

			// The current seat's progress bar is redrawn every frame from the full span and the
			// time left.
			int playerIndex = GetPlayerIndex (_curNoPlayer);
			Commons.TimerCountDown (_players[playerIndex].progressTimer, _timeWaiting, _timeRemain);
		}

        private void FixedUpdate()
        {
            // SmartFox events are dispatched here on Unity's main thread at the fixed-step rate,
            // so every listener below runs on the main thread.
            if (sfs != null)
            {
                sfs.ProcessEvents();
            }
        }

        #region communication
        private void ResponseReceived(BaseEvent evt)
        {
            // Any response clears the waiting indicator, including ones discarded just below.
            Waiting.Stop ();
			string cmd = (string)evt.Params["cmd"];
			SFSObject pars = (SFSObject)evt.Params ["params"];
			// Responses whose status flag is false are dropped here and reach no handler.
			if (!pars.GetBool ("status"))
				return;

			if (cmd == "SYREVIA_MESSAGE")
			{
				string title = pars.GetUtfString ("title");
				string msg = pars.GetUtfString ("message");
				modalPanel.Show (msg, title, false, "Đóng", null);
				return;
			}

			// GAME_STATE bypasses the queue. It is the only path that sets isLoadGameDone, so
			// queueing it would leave DoQueueCommand waiting forever.
			if (cmd == "GAME_STATE")
			{
				LoadCurrentGame (pars);
				return;
			}

			// Every other command is queued in arrival order for DoQueueCommand.
			QueueEvent newEvent = new QueueEvent (cmd, pars);
			eventList.Add (newEvent);
		}
		private void OnConnectionLost (BaseEvent evt)
		{
            // All listeners are removed before the scene change so none fire on objects of the
            // scene being unloaded.
            this.reset();
            SceneManager.LoadScene("Login");
		}

		private void OnConnectionResume (BaseEvent evt)
		{
			// After a reconnect the table is resynced from a fresh snapshot; LoadCurrentGame
			// pauses the queue while it rebuilds.
			sfs.Send (new ExtensionRequest ("GAME_STATE", new SFSObject (), sfs.LastJoinedRoom));
		}

		private void OnConnectionRetry (BaseEvent evt)
		{
			Waiting.Start ();
		}
		private void OnPublicMessage(BaseEvent evt)
		{
			// The data object must carry an isIcon flag; it decides between an emote animation and
			// a chat bubble.
			User sender = (User)evt.Params["sender"];
			string message = (string)evt.Params["message"];
			SFSObject data = (SFSObject)evt.Params["data"];
			bool isIcon = data.GetBool ("isIcon");
			
			int playerIndex = GetPlayerIndex (sender.Name);
			// A sender who holds no seat slot is shown as a centred quick-chat line.
			if (playerIndex < 0) // tin nhan quick chat
			{
                PublicMessage (message);
				return;
			}
			if (isIcon) // chat icon
			{
				// _playerChatAnim has one child per seat slot; the child is moved onto the avatar
				// and triggered with the message text as the trigger name.
				_playerChatAnim.transform.GetChild (playerIndex).position = Commons.CenterPosOfRectTransform (_players[playerIndex].imgAvatar.GetComponent<RectTransform> ());
				_playerChatAnim.transform.GetChild (playerIndex).GetComponent<Animator> ().SetTrigger (message);
			}
			else
			{
				StartCoroutine(Commons.ShowChat(message, _players[playerIndex].gameObject, 2f));
			}
		}
		
		private void OnUserEnterRoom(BaseEvent evt)
		{
			User user = (User)evt.Params["user"];
			// Starts at slot 1 because slot 0 is the local user; the loop stops early if this user
			// already holds a slot.
			for (int i = 1; i < _players.Length; ++i)
			{
				if (_players[i].UserName == user.Name)
					break;

				if (_players[i].IsActive() == false && GetPlayerIndex (user.Name) < 0)
				{
					_players[i].SetActive(true);

					// The newcomer gets the first seat number above _totalPlayer that no slot
					// uses. Example: _totalPlayer 2 and seat 3 held by a waiter gives 4. The
					// newcomer is counted as a waiter.
					int nop = _totalPlayer + 1;
					while (GetPlayerIndex (nop) != -1)
					{
						nop += 1;
					}
					_players[i].SetPlayerInfo(user, false);
					_players[i].SetPlayerExtraInfo(nop);
					_totalWaiter += 1;
					break;
				}
			}
		}
		
		private void OnUserExitRoom(BaseEvent evt)
		{
			User user = (User)evt.Params["user"];
			
			// Exits of other users only clear their slot; the local user's own exit leads back to
			// the lobby.
			if (user != sfs.MySelf) // nguoi khac thoat phong
			{
				for (int i = 0; i < 4; ++i)
				{
					if (_players[i].UserName == user.Name)
					{
						// A seat is cleared when it belongs to a waiter or no round is being
						// played; a player leaving mid-round keeps its slot and cards on screen.
						if (_players[i].NoPlayer > _totalPlayer || _gameState != GameState.DANG_CHOI)
						{
							_totalWaiter -= 1;
							_players[i].Leave ();
						}
					}
				}
			}
			else // toi thoat phong
			{
				StartCoroutine(ForceLeaveRoom ());
			}
			
		}
        private void reset()
        {
            sfs.RemoveAllEventListeners();
        }
        #endregion

        /// <summary>
        /// Runs for the scene's whole life and starts at most one queued command per frame.
        /// StartCoroutine runs the handler up to DoCommand's single yield at once, so the waited-on
        /// coroutine finishes one frame later.
        /// </summary>
        private IEnumerator DoQueueCommand()
        {
            while (true)
            {
                if (eventList.Count > 0 && isLoadGameDone)
                {
                    if (eventProcess != null)
                    {
                        yield return eventProcess;
                    }
                    // The head entry is read, dispatched and then removed, so commands run
                    // strictly in arrival order.
                    eventProcess = StartCoroutine (DoCommand (eventList [0].Command, eventList [0].Params));
					eventList.RemoveAt(0);
                }
                yield return null;
            }
        }
        /// <summary>
        /// The archieve connection community with Server
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        private IEnumerator DoCommand(string cmd, SFSObject pars)
        {
            // Dispatches one server command to its handler; unknown commands fall through and are
            // dropped.
            switch(cmd)
            {
				case "PLAYER_THROW_CARD": // ha bai
					PlayerThrowCard (pars);
					break;

				case "PLAYER_EAT_CARD": // an bai
					PlayerEatCard (pars);
					break;

				case "PLAYER_ADD_CARD": // boc bai
					PlayerAddCard (pars);
					break;

				case "PLAYER_FLIP_CARD": // ha bai
					PlayerFlipCard (pars);
					break;

				case "PLAYER_SEND_CARD": // gui bai
					PlayerSendCard (pars);
					break;

				case "PLAYER_FULL_WIN": // tu tren 
					PlayerFullWin (pars);
					break;

				case "GAME_WAIT_PLAYER": // cho choi
					GameWaitPlayer ();
					break;

				case "GAME_WAITING": // het chia bai
					GameWaiting (pars);
					break;

				case "GAME_START": // het chia bai
					GameStart (pars);
					break;

				case "GAME_FINISH": // ket thuc
					GameFinished (pars);
					break;

				case "PLAYER_READY": // nhan ban san sang
					PlayerReady (pars);
					break;

				case "PLAYER_EARN_EXP":
					// Runs as its own coroutine, so its multi-second delays do not hold up the
					// event queue.
					StartCoroutine(PlayerEarnExp (pars));
					break;

				case "PLAYER_CHANGE_CASH":
					PlayerChangeCash (pars);
					break;

                case "ONLINE_GIFT_START":
                    OnlineGiftStart(pars);
                    break;
                #region friend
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
                #endregion
            }
            yield return null;
        }

    
		/// <summary>
		/// Asks the server to seat this client; the reply is a GAME_STATE snapshot.
		/// </summary>
		private void PlayerEnterRoom()
		{
			sfs.Send (new ExtensionRequest ("PLAYER_ENTER_ROOM", new SFSObject (), sfs.LastJoinedRoom));
		}

		private void LoadCurrentGame(SFSObject pars)
		{
			// Pauses the queue during the rebuild so queued moves are not applied to a half-built
			// table.
			isLoadGameDone = false;
			// N0 prints the stake with group separators and no decimals, next to the room id.
			_txtTableName.text = string.Format ("Phỏm - B{0} - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble ("gameCash"));
			_timeWaiting = pars.GetInt ("timeWaiting");
			_gameState = (GameState)pars.GetInt ("gameState");

			ChatManager chatManager = GameObject.FindGameObjectWithTag ("ChatManager").GetComponent<ChatManager> ();
			// The quick chat list and SMS details come with the snapshot and are handed to shared
			// components.
			chatManager.SetQuickChatList (pars.GetUtfStringArray ("quickChatList").ToList());
			QuickSMS.number = pars.GetUtfString ("smsNumber");
			QuickSMS.content = pars.GetUtfString ("smsContent");

			_noPlayer = pars.GetInt ("noPlayer");
			_totalPlayer = pars.GetInt ("totalPlayer");
			_totalWaiter = pars.GetInt ("totalWaiter");

			ISFSArray playerInGame = pars.GetSFSArray ("playerInGame");
			for (int i = 0; i < playerInGame.Count; ++i)
			{
				ISFSObject playerObj = playerInGame.GetSFSObject (i);
				int nop = playerObj.GetInt ("noPlayer");
				// The modulus is players plus waiters, so waiters get slots too. Example:
				// _noPlayer 3, total 4 and seat 1 gives 1-3 = -2, then +4 = slot 2.
				int playerIndex = SetPlayerIndex (nop, _totalPlayer + _totalWaiter);
				_players[playerIndex].SetActive (true);
				// Seat numbers up to _totalPlayer are in the round and higher ones are waiters;
				// the final argument of SetPlayerInfo carries that distinction.
				if (nop <= _totalPlayer)
					_players[playerIndex].SetPlayerInfo (
						playerObj.GetUtfString ("userID"),
						playerObj.GetUtfString ("userName"),
						playerObj.GetUtfString ("displayName"),
						playerObj.GetDouble ("userCash"),
                        playerObj.GetUtfString("userAvatar"),
                        playerObj.GetInt("sex"),
                        playerObj.GetInt("vipID"),
                        playerObj.GetDouble("star"), true);
				else
					_players[playerIndex].SetPlayerInfo (
						playerObj.GetUtfString ("userID"),
						playerObj.GetUtfString ("userName"),
						 playerObj.GetUtfString ("displayName"),
						playerObj.GetDouble ("userCash"),
                        playerObj.GetUtfString("userAvatar"),
                        playerObj.GetInt("sex"),
                        playerObj.GetInt("vipID"),
                        playerObj.GetDouble("star"), false);

				_players[playerIndex].SetPlayerExtraInfo (nop);

				// During play each seat's piles are rebuilt. Cards are shown at the seat's
				// position first and moved to their final places by the Move*ToPos calls at the
				// end.
				if (_gameState == GameState.DANG_CHOI)
				{
					_players[playerIndex].CardThrow = playerObj.GetIntArray ("cardThrow").ToList ();
					for (int j = 0; j < _players[playerIndex].CardThrow.Count; ++j)
					{
						int cn = _players[playerIndex].CardThrow [j];
						_cards [cn - 1].SetActive (true);
						_cards [cn - 1].transform.position = _players [playerIndex].transform.position;
					}

					_players[playerIndex].CardEat = playerObj.GetIntArray ("cardEat").ToList ();
					for (int j = 0; j < _players[playerIndex].CardEat.Count; ++j)
					{
						int cn = _players[playerIndex].CardEat [j];
						_cards [cn - 1].SetActive (true);
						_cards [cn - 1].transform.position = _players [playerIndex].transform.position;
						if (playerIndex == 0) // neu la mik thi hiện boder
						{
							Card card = _cards [cn - 1].GetComponent<Card> ();
							card.Border.gameObject.SetActive (true);
						}
					}

					// CardFlip is rebuilt from scratch, one inner list per flipped group, in the
					// server's order, because PlayerSendCard indexes groups by that order.
					_players[playerIndex].CardFlip = new List<List<int>>();
					ISFSArray cardFlips = playerObj.GetSFSArray ("cardFlip");
					for (int j = 0; j < cardFlips.Count; ++j)
					{
						ISFSObject cfObj = cardFlips.GetSFSObject (j);
						_players [playerIndex].CardFlip.Add (cfObj.GetIntArray ("cardFlipPhom").ToList ());
					}
					for (int j = 0; j < _players[playerIndex].CardFlip.Count; ++j)
					{
						for (int k = 0; k < _players[playerIndex].CardFlip[j].Count; ++k)
						{
							int cn = _players [playerIndex].CardFlip[j][k];
							_cards [cn - 1].SetActive (true);
							_cards [cn - 1].transform.position = _players [playerIndex].transform.position;
						}
					}
				}
			}



			if (_gameState == GameState.DANG_CHOI)
			{
				_txtCardRemain.gameObject.SetActive (true);
				_deck.SetActive (true);
				_stilt.SetActive (true);


				_timeRemain = pars.GetFloat ("timeRemain");
				_playerState = (PlayerState)pars.GetInt ("playerState");
				_curNoPlayer = pars.GetInt ("curNoPlayer");
				_cardsRemain = pars.GetInt ("cardsRemain");
				_txtCardRemain.text = _cardsRemain.ToString ();


				// Only a seated player gets a hand back; a waiter sees the piles but no hand.
				if (_noPlayer <= _totalPlayer)
				{
					_players[0].CardInHand = pars.GetIntArray ("cardInHand").ToList ();
					for (int i = 0; i < _players[0].CardInHand.Count; ++i)
					{
						int cn = _players[0].CardInHand[i];
						_cards [cn - 1].SetActive (true);
						_cards [cn - 1].transform.position = new Vector3 (0f, 0f);

						Card card = _cards [cn - 1].GetComponent<Card> ();
						card._cardState = CardState.IN_USER;
						card._inUser = true;
						card._wasSeleted = false;
					}
					// The hand is re-analysed and the AutoCardSort cursor reset, since later
					// button logic and GuideCard read _listCardSort.
					_players[0]._listCardSort = XepCacPhom(_players[0].CardInHand, _players[0].CardEat);
					_doUuTien = _players[0]._listCardSort.Count;
					_caIndex = 0;
					_btnXepBai.SetActive(true);

					if (_noPlayer == _curNoPlayer)
					{
						switch (_playerState)
						{
						case PlayerState.DANH_BAI:
							_btnDanhBai.SetActive (true);
							// Three cards already thrown means the flip stage, so the flip and
							// send buttons and the card hints are shown.
							if (_players [0].CardThrow.Count == 3)
							{
								_btnGuiBai.SetActive (true);
								_btnHaBai.SetActive (true);

								GuideCard ();
							}
							break;

						case PlayerState.THEM_BAI:
							// The card on offer to eat is read from the last card thrown by the
							// player in slot _totalPlayer - 1; the eat button only appears if
							// CheckCanEat accepts it.
							_cardInAction = _players[_totalPlayer - 1].CardThrow[_players[_totalPlayer - 1].CardThrow.Count - 1];
							if (CheckCanEat (_cardInAction))
							{
								_btnAnBai.SetActive (true);
							}

							_btnBocBai.SetActive (true);
							break;
						}
					}
					
					MoveUserCardToPos (0);
				}
				
				// All piles are laid out whether or not the local user is seated.
				MoveThrowCardToPos ();
				MoveEatCardToPos ();
				MoveFlipCardToPos ();
			}
			else if (_gameState == GameState.CHO_CHOI)
			{
				_btnReady.SetActive (true);
				if (_players[0].IsReady)
					_btnReady.GetComponentInChildren<Text> ().text = "HỦY SẴN SÀNG";
				else
					_btnReady.GetComponentInChildren<Text> ().text = "SẴN SÀNG";
			}
			else if (_gameState == GameState.CHO_THEM_NGUOI)
			{
				GameWaitPlayer ();
			}

			// Online gift info is optional in the snapshot.
			if (pars.ContainsKey ("onlineGiftInfo")) {
				onlineGift.Init (pars.GetSFSObject ("onlineGiftInfo"));
			}

			// Reopens the queue so events that arrived during the rebuild are now replayed.
			isLoadGameDone = true;
		}

		private void PlayerReady (SFSObject pars)
		{
			// Only the slot whose user name matches changes; unknown names are ignored.
			string userName = pars.GetUtfString ("userName");
			bool isReady = pars.GetBool ("isReady");
			for (int i = 0; i < _players.Length; ++i)
			{
				if (_players [i].UserName == userName)
				{
					_players [i].IsReady = isReady;
					if (i == 0)
					{
						_btnReady.gameObject.SetActive (true);
						if (_players[0].IsReady)
							_btnReady.GetComponentInChildren<Text> ().text = "HỦY SẴN SÀNG";
						else
							_btnReady.GetComponentInChildren<Text> ().text = "SẴN SÀNG";

						// The local user's own ready change clears the previous round's cards.
						// Repeat calls do nothing because of the _isBoardClear guard.
						ClearBoard ();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Ha bai (tu`ng qua ng choi), param cardInAction: gia tri card o [1-52]
		/// </summary>
		/// <param name="pars"></param>
		private void PlayerThrowCard (SFSObject pars)
		{
			// Handles a throw by any seat: the card joins the thrower's pile, then the next turn
			// is loaded if cards are left to draw.
			Commons.SoundPlay (Audios.AUDIO_HA_BAI, mainAudioSource);

			_curNoPlayer = pars.GetInt ("noPlayer");
			_cardInAction = pars.GetInt ("cardInAction");

			int playerIndex = GetPlayerIndex (_curNoPlayer);

			_players[playerIndex].CardThrow.Add (_cardInAction);
			
			// The thrower's progress bar is emptied at once since its turn is over.
			_players[playerIndex].progressTimer.fillAmount = 0;
			
			// xu ly tren bai cua chinh nguoi choi
			if (_noPlayer == _curNoPlayer)
			{
				// The local user's card is already visible in the hand, so it is only taken out of
				// the hand and marked NO_NEED. Another seat's card first appears at that seat and
				// then moves to the pile.
				_players[playerIndex].CardInHand.Remove(_cardInAction);

				Card newCard = _cards[_cardInAction - 1].GetComponent<Card> ();
				newCard._cardState = CardState.NO_NEED;
				newCard._inUser = false;
				newCard._wasSeleted = false;
			}
			else // nhung nguoi khac
			{
				_cards[_cardInAction - 1].transform.position = _players[playerIndex].transform.position;
				_cards[_cardInAction - 1].SetActive (true);
			}
			
			MoveThrowCardToPos ();

			if (_noPlayer == _curNoPlayer)
			{
				// After the local user throws, the remaining hand is re-analysed and laid out
				// again to close the gap.
				_players [0]._listCardSort = XepCacPhom (_players [0].CardInHand, _players [0].CardEat);
				_doUuTien = _players [0]._listCardSort.Count;
				_caIndex = 0;
				MoveUserCardToPos (0);
			}

			// Next-turn fields are read only while the draw pile is not empty; with 0 cards left
			// the turn data in this message is not applied.
			if (_cardsRemain > 0)
			{
				_curNoPlayer = pars.GetInt ("curNoPlayer");
				_playerState = (PlayerState)pars.GetInt ("playerState");
				_timeRemain = pars.GetFloat ("timeRemain");
				// Both values come from timeRemain, so the next player's bar starts full.
				_timeWaiting = pars.GetFloat ("timeRemain");

				if (_noPlayer == _curNoPlayer)
				{
					// CheckCanEat uses _curNoPlayer, which was just set to the local seat, so it
					// examines the local hand against the card just thrown.
					if (CheckCanEat (_cardInAction))
					{
						_btnAnBai.SetActive (true);
					}
					_btnBocBai.SetActive (true);
					Commons.Vibrate ();
				}
				else
				{
					DisableButton ();
				}
			}
		}

		/// <summary>
		/// Timeout throw for the local user. Buttons are hidden first so no manual click races the
		/// automatic request.
		/// </summary>
		private void PlayerAutoThrowCard ()
		{
			_btnDanhBai.SetActive (false);
			_btnGuiBai.SetActive (false);
			_btnHaBai.SetActive (false);
			if (_players[0].CardThrow.Count == 3)
			{
				// With three throws the groups are flipped first, using _listCardSort as it stood
				// before the recompute just below.
				PlayerAutoFlipCard (); // ha phom
			}

			// Auto ha card
			_players[0]._listCardSort = XepCacPhom (_players[0].CardInHand, _players[0].CardEat);
			int index = _players[0]._listCardSort.Count - 1; // giai phap tot nhat
			// Prefers the first leftover card; with no leftovers it throws the first card of the
			// first Ca option.
			if (_players[0]._listCardSort[index].Le.Count == 0) // khong co bai le
			{
				_cardInAction = _players[0]._listCardSort[index].Ca[0][0];
			}
			else
			{
				_cardInAction = _players[0]._listCardSort[index].Le[0];
			}
			
			SFSObject pars = SFSObject.NewInstance ();
			pars.PutInt ("cardInAction", _cardInAction);
			
			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send (new ExtensionRequest ("PLAYER_THROW_CARD", pars, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// An bai
		/// </summary>
		/// <param name="pars"></param>
		private void PlayerEatCard (SFSObject pars)
		{
			// Handles an eat: the thrown card moves from the previous seat's pile to the eater,
			// cash changes are shown, and the throw piles are rebalanced.
			Commons.SoundPlay (Audios.AUDIO_AN_BAI, mainAudioSource);

			_curNoPlayer = pars.GetInt ("noPlayer");

			int curNop = _curNoPlayer;
			_cardInAction = pars.GetInt ("cardInAction");

			int playerIndex = GetPlayerIndex (curNop);
			// Seat numbers wrap: with _totalPlayer 4 the seat before seat 1 is seat 4.
			int preNop = curNop - 1;
			if (preNop < 1)
				preNop = _totalPlayer;
			int preIndex = GetPlayerIndex (preNop);

			_players[preIndex].CardThrow.Remove (_cardInAction);
			_players[playerIndex].CardEat.Add (_cardInAction);
            
			
			// cap nhat tien an bai
			ISFSArray userAffect = pars.GetSFSArray ("userAffect");
			for (int i = 0; i < userAffect.Count; ++i)
			{
				ISFSObject obj = userAffect.GetSFSObject (i);
				int nop = obj.GetInt ("noPlayer");
				int index = GetPlayerIndex (nop);
				_players[index].UserCash = obj.GetDouble ("userCash");

				string messageAffect = obj.GetUtfString ("userMessageAffect");
				double cashAffect = obj.GetDouble ("userCashAffect");
				ShowCashAffect(index, messageAffect, cashAffect);
			}
			
			if (_noPlayer == _curNoPlayer)
			{
				// For the local eater the card joins the hand, takes the BE_EAT state and shows
				// its border, which marks it as eaten among the hand cards.
				_players[playerIndex].CardInHand.Add (_cardInAction);

				Card newCard = _cards[_cardInAction - 1].GetComponent<Card> ();
				newCard._cardState = CardState.BE_EAT;
				newCard._inUser = true;
				newCard.Border.gameObject.SetActive (true);
			}
			
			// Rebalances throw piles backwards around the table, at most _totalPlayer - 1 steps.
			// Example with 4 seats, seat 2 eating from seat 1, two cards per pile: seat 1 drops to
			// 1, takes seat 4's last card; seat 4 takes seat 3's; it stops at seat 2, whose 1 is
			// not above 1.
			int cardThrowCount = _players[preIndex].CardThrow.Count;
			for (int i = 0; i < _totalPlayer - 1; ++i)
			{
				curNop = preNop;
				playerIndex = preIndex;

				preNop = curNop - 1;
				if (preNop < 1)
					preNop = _totalPlayer;
				preIndex = GetPlayerIndex (preNop);

				if (cardThrowCount >= _players[preIndex].CardThrow.Count)
					break;

				_players[playerIndex].CardThrow.Add (_players[preIndex].CardThrow[_players[preIndex].CardThrow.Count - 1]);
				_players[preIndex].CardThrow.RemoveAt (_players[preIndex].CardThrow.Count - 1);
			}
			
			MoveThrowCardToPos ();
			
			if (_noPlayer == _curNoPlayer)
			{
				_players[0]._listCardSort = XepCacPhom(_players[0].CardInHand, _players[0].CardEat);
				_doUuTien = _players[0]._listCardSort.Count;
				_caIndex = 0;
				
				// After eating, a winning hand ends the turn here; CheckU has already started the
				// win request and the buttons stay hidden.
				if (CheckU ())
					return;
				_btnDanhBai.SetActive (true);
				
				if (_players[0].CardThrow.Count == 3)
				{
					_btnHaBai.SetActive (true);
					_btnGuiBai.SetActive (true);
					GuideCard ();
				}
				MoveUserCardToPos (0);
			}
			else
			{
				DisableButton ();
				// Other seats' eaten cards are drawn on their eat slots; the local user's stay in
				// the hand.
				MoveEatCardToPos ();
			}

			// The next-turn fields are applied after the layout, from this message.
			_curNoPlayer = pars.GetInt ("curNoPlayer");
			_playerState = (PlayerState)pars.GetInt ("playerState");
			_timeWaiting = pars.GetFloat ("timeRemain");
			_timeRemain = pars.GetFloat ("timeRemain");
		}

		private void PlayerAddCard (SFSObject pars)
		{
			Commons.SoundPlay (Audios.AUDIO_BOC_BAI, mainAudioSource);

			// cardInAction is read only when the local user is the one drawing; other seats' draws
			// are shown with a card back.
			_curNoPlayer = pars.GetInt ("curNoPlayer");

			if (_curNoPlayer == _noPlayer)
			{
                _cardInAction = pars.GetInt("cardInAction");
                _players[0].CardInHand.Add(_cardInAction);
				_cards [_cardInAction - 1].SetActive (true);
				_cards [_cardInAction - 1].transform.position = new Vector3(0f, 0f);

				Card card = _cards [_cardInAction - 1].GetComponent<Card> ();
				card._cardState = CardState.IN_USER;
				card._inUser = true;

				_btnAnBai.SetActive (false);
				_btnBocBai.SetActive (false);

				_players[0]._listCardSort = XepCacPhom(_players[0].CardInHand, _players[0].CardEat);
				_doUuTien = _players[0]._listCardSort.Count;
				_caIndex = 0;

				if (CheckU ())
					return;
				
				_btnDanhBai.SetActive (true);
				if (_players[0].CardThrow.Count == 3)
				{
					_btnHaBai.SetActive (true);
					_btnGuiBai.SetActive (true);
					GuideCard ();
				}
				MoveUserCardToPos (0);
			}
			else
			{
				DisableButton ();
				// Another seat's draw is shown as a card-back clone flying from the pile to that
				// seat.
				MoveCloneCardToPos ();
			}

			_playerState = (PlayerState)pars.GetInt ("playerState");
			_timeWaiting = pars.GetFloat ("timeRemain");
			_timeRemain = pars.GetFloat ("timeRemain");

			_cardsRemain = pars.GetInt ("cardsRemain");
			// When the last card is drawn, the pile graphic and counter are hidden, though the
			// counter text is still set to 0.
			if (_cardsRemain == 0)
			{
				_stilt.gameObject.SetActive (false);
				_txtCardRemain.gameObject.SetActive (false);
			}
			_txtCardRemain.text = _cardsRemain.ToString ();
		}

		private void PlayerAutoAddCard ()
		{
			// Timeout draw for the local user: the eat option is dropped and a plain draw is
			// requested.
			_btnAnBai.SetActive (false);
			_btnBocBai.SetActive (false);

			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send (new ExtensionRequest ("PLAYER_ADD_CARD", new SFSObject(), sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Handles a flip by any seat: each group is added to that seat's CardFlip and its cards
		/// leave the hand and eaten lists.
		/// </summary>
		private void PlayerFlipCard (SFSObject pars)
		{
			Commons.SoundPlay (Audios.AUDIO_HA_BAI, mainAudioSource);

			_curNoPlayer = pars.GetInt ("curNoPlayer");
			List<List<int>> cardFlipPhom = new List<List<int>>();
			ISFSArray cardFlips = pars.GetSFSArray ("cardFlip");
			for (int i = 0; i < cardFlips.Count; ++i)
			{
				ISFSObject cfObj = cardFlips.GetSFSObject (i);
				cardFlipPhom.Add (cfObj.GetIntArray ("cardFlipPhom").ToList ());
			}
			
			int playerIndex = GetPlayerIndex(_curNoPlayer);
			_players[playerIndex].CardFlip.AddRange (cardFlipPhom);
			
			for (int i = 0; i < cardFlipPhom.Count; ++i)
			{
				for (int j = 0; j < cardFlipPhom[i].Count; ++j)
				{
					int cn = cardFlipPhom[i][j];
					// Cards already visible (the local hand or eaten cards) keep their place;
					// hidden ones are first placed at the seat so they animate in from there.
					if (!_cards [cn - 1].activeSelf)
                    {
                        _cards [cn - 1].transform.localPosition = _players [playerIndex].transform.localPosition;
						_cards[cn - 1].SetActive (true);
                    }

                    if (_noPlayer == _curNoPlayer)
					{
						Card newCard = _cards [cn - 1].GetComponent<Card> ();
						newCard._cardState = CardState.NO_NEED;
						newCard._inUser = false;
						newCard._wasSeleted = false;
					}

					if (_noPlayer == _curNoPlayer)
						_players [0].CardInHand.Remove (cn);
					
					// Eaten cards placed in a group no longer count as pending, which CanThrowCard
					// and CanSendCard rely on.
					_players[playerIndex].CardEat.Remove (cn);
				}
			}
			
			if (_noPlayer == _curNoPlayer)
			{
				_players[0]._listCardSort = XepCacPhom(_players[0].CardInHand, _players[0].CardEat);
				_doUuTien = _players[0]._listCardSort.Count;
				_caIndex = 0;
				// After flipping, the local user still has to throw and may send cards, so those
				// buttons and hints are shown.
				_btnDanhBai.SetActive (true);

				_btnGuiBai.SetActive (true);
				_btnHaBai.SetActive (true);
				GuideCard ();

				MoveUserCardToPos (0);
			}
			else
			{
				DisableButton ();
			}

			MoveFlipCardToPos ();

			// Only _timeRemain is refreshed, so the progress bar keeps the span set when the turn
			// began.
			_playerState = (PlayerState)pars.GetInt ("playerState");
			_timeRemain = pars.GetFloat ("timeRemain");
		}

		private void PlayerAutoFlipCard ()
		{
			// Flips every group of the best arrangement; with no group in it nothing is sent.
			int index = _players [0]._listCardSort.Count - 1; // giai phap tot nhat
			if (_players [0]._listCardSort [index].Phom.Count == 0)
				return;

			// Each group is packed as an object holding a cardFlipPhom int array inside a cardFlip
			// array, the same shape PlayerFlipCard reads back.
			List<List<int>> cardFlipPhom = new List<List<int>>(_players[0]._listCardSort[index].Phom);
			ISFSArray cardFlips = new SFSArray();
			for (int i = 0; i < cardFlipPhom.Count; ++i)
			{
				ISFSObject cfObj = new SFSObject ();
				cfObj.PutIntArray ("cardFlipPhom", cardFlipPhom [i].ToArray ());
				cardFlips.AddSFSObject (cfObj);
			}
			ISFSObject pars = SFSObject.NewInstance ();
			pars.PutSFSArray ("cardFlip", cardFlips);

			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send (new ExtensionRequest ("PLAYER_FLIP_CARD", pars, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Gui bai
		/// </summary>
		/// <param name="pars"></param>
		private void PlayerSendCard (SFSObject pars)
		{
			// Handles sends: each entry names a card, the seat number that receives it and the
			// index of the target group in that seat's CardFlip.
			_curNoPlayer = pars.GetInt ("curNoPlayer");

			List<CardSend> sendList = new List<CardSend> ();
			ISFSArray sendCards = pars.GetSFSArray ("cardSend");
			for (int i = 0; i < sendCards.Count; ++i)
			{
				ISFSObject cfObj = sendCards.GetSFSObject (i);
				CardSend temp = new CardSend();
				temp.CardToSend = cfObj.GetInt ("cardToSend");
				temp.SendToNoPlayer = cfObj.GetInt ("sendToNoPlayer");
				temp.IndexOfPhom = cfObj.GetInt ("indexOfPhom");
				sendList.Add (temp);
			}
			
			int playerIndex = GetPlayerIndex(_curNoPlayer);
			for (int i = 0; i < sendList.Count; ++i)
			{
				int cn = sendList [i].CardToSend;
				if (!_cards [cn - 1].activeSelf)
                {
                    _cards [cn - 1].transform.localPosition = _players [playerIndex].transform.localPosition;
                    _cards[cn - 1].SetActive (true);
                }
                _players[playerIndex].CardInHand.Remove (cn);
                // The card no longer counts as part of the sender's hand.
                _cards [cn - 1].GetComponent<Card> ()._inUser = false;
				
				int sendIndex = GetPlayerIndex (sendList[i].SendToNoPlayer);
				// The card is appended to the target group, so that seat's groups are laid out
				// again below with the extra card.
				_players [sendIndex].CardFlip [sendList [i].IndexOfPhom].Add (cn);
			}

			MoveFlipCardToPos ();

			if (_noPlayer == _curNoPlayer)
			{
				_players[0]._listCardSort = XepCacPhom(_players[0].CardInHand, _players[0].CardEat);
				_doUuTien = _players[0]._listCardSort.Count;
				_caIndex = 0;
				MoveUserCardToPos (0);
				_btnDanhBai.SetActive (true);

				_btnGuiBai.SetActive (true);
				_btnHaBai.SetActive (true);
			}
			else
			{
				DisableButton ();
			}

			_playerState = (PlayerState)pars.GetInt ("playerState");
			_timeRemain = pars.GetFloat ("timeRemain");
		}

		/// <summary>
		/// Khi co nguoi` win thi xep bai de hien thi cho player khac thay`
		/// </summary>
		/// <param name="pars"></param>
		private void PlayerFullWin(SFSObject pars)
		{
			// Applies a full win for any seat: the winner's groups are flipped and its sends
			// applied, like PlayerFlipCard followed by PlayerSendCard. Buttons and timers are left
			// unchanged.
			_curNoPlayer = pars.GetInt ("noPlayer");
			List<List<int>> cardFlipPhom = new List<List<int>>();
			ISFSArray cardFlips = pars.GetSFSArray ("cardFlip");
			for (int i = 0; i < cardFlips.Count; ++i)
			{
				ISFSObject cfObj = cardFlips.GetSFSObject (i);
				cardFlipPhom.Add (cfObj.GetIntArray ("cardFlipPhom").ToList ());
			}
			
			int playerIndex = GetPlayerIndex(_curNoPlayer);
			_players[playerIndex].CardFlip.AddRange (cardFlipPhom);
			
			for (int i = 0; i < cardFlipPhom.Count; ++i)
			{
				for (int j = 0; j < cardFlipPhom[i].Count; ++j)
				{
					int cn = cardFlipPhom[i][j];
					if (!_cards [cn - 1].activeSelf)
					{
						_cards [cn - 1].transform.localPosition = _players [playerIndex].transform.localPosition;
						_cards[cn - 1].SetActive (true);
					}
					
					if (_noPlayer == _curNoPlayer)
					{
						Card newCard = _cards [cn - 1].GetComponent<Card> ();
						newCard._cardState = CardState.NO_NEED;
						newCard._inUser = false;
						newCard._wasSeleted = false;
					}
					
					if (_noPlayer == _curNoPlayer)
						_players [0].CardInHand.Remove (cn);
					
					_players[playerIndex].CardEat.Remove (cn);
				}
			}

			List<CardSend> sendList = new List<CardSend> ();
			ISFSArray sendCards = pars.GetSFSArray ("cardSend");
			for (int i = 0; i < sendCards.Count; ++i)
			{
				ISFSObject cfObj = sendCards.GetSFSObject (i);
				CardSend temp = new CardSend();
				temp.CardToSend = cfObj.GetInt ("cardToSend");
				temp.SendToNoPlayer = cfObj.GetInt ("sendToNoPlayer");
				temp.IndexOfPhom = cfObj.GetInt ("indexOfPhom");
				sendList.Add (temp);
			}
			for (int i = 0; i < sendList.Count; ++i)
			{
				int cn = sendList [i].CardToSend;
				if (!_cards [cn - 1].activeSelf)
				{
					_cards [cn - 1].transform.localPosition = _players [playerIndex].transform.localPosition;
					_cards[cn - 1].SetActive (true);
				}
				_players[playerIndex].CardInHand.Remove (cn);
				_cards [cn - 1].GetComponent<Card> ()._inUser = false;
				
				int sendIndex = GetPlayerIndex (sendList[i].SendToNoPlayer);
				_players [sendIndex].CardFlip [sendList [i].IndexOfPhom].Add (cn);
			}
			
			MoveFlipCardToPos ();
		}

		private void PlayerChangeCash (SFSObject pars)
		{
			// One seat's cash change outside an eat or round end: new balance plus animated delta.
			int nop = pars.GetInt ("noPlayer");
			int playerIndex = GetPlayerIndex (nop);
			double cashAffect = pars.GetDouble ("userCashAffect");
			_players [playerIndex].UserCash = pars.GetDouble ("userCash");
			string messageAffect = pars.GetUtfString ("userMessageAffect");
			ShowCashAffect(playerIndex, messageAffect, cashAffect);
		}

		private IEnumerator ForceLeaveRoom()
		{
			// The ready button is hidden at once; after three seconds the listeners are removed
			// and the lobby is loaded.
			_btnReady.SetActive (false);
			yield return new WaitForSeconds(3f);
            this.reset();
			AutoFade.LoadLevel ("Syrevia Lobby");
        }

		public void PlayerLeaveRoom()
		{
			// A player in a running round cannot leave at once. The dialog toggles a registration,
			// and the actual leave happens at GameWaitPlayer or GameWaiting.
			if (_players [0].NoPlayer <= _totalPlayer && _gameState == GameState.DANG_CHOI)
			{
				string msg = "Bạn đăng ký rời bàn khi hết ván?";
				if (regLeave)
					msg = "Bạn hủy đăng ký rời bàn?";
				modalPanel.Show (msg, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
			}
			else
			{
                // Outside play, the client leaves right away, removing listeners before the room
                // leave request.
                this.reset();
                sfs.Send(new LeaveRoomRequest());
                AutoFade.LoadLevel("Syrevia Lobby");
            }
		}

		private void GameWaitPlayer()
		{
			// A pending leave registration is honoured here; the state is no longer DANG_CHOI by
			// then, so PlayerLeaveRoom takes its immediate-leave path.
			if (regLeave)
			{
				PlayerLeaveRoom ();
				return;
			}
			_gameState = GameState.CHO_THEM_NGUOI;
			// Every other slot is cleared and the board wiped, leaving only the local user seated.
			for (int i = 1; i < _players.Length; ++i)
			{
				if (_players [i].IsActive ())
					_players[i].Leave ();
			}
			_btnReady.SetActive (false);
			ClearBoard ();
			// A running wait animation is stopped first so two coroutines never write the wait
			// text.
			if (waitPlayerProcess != null) StopCoroutine (waitPlayerProcess);
			waitPlayerProcess = StartCoroutine (WaitPlayer ());
		}

		/// <summary>
		/// Thong bao sau khi chia bai xong
		/// </summary>
		/// <param name="pars"></param>
		private void GameWaiting(SFSObject pars)
		{
			if (regLeave)
			{
				PlayerLeaveRoom ();
				return;
			}
			_gameState = GameState.CHO_CHOI;

			// Everyone listed is a waiter until the game starts, so _totalPlayer drops to 0 and
			// the list count is the modulus for slot placement.
			_noPlayer = pars.GetInt ("noPlayer");
			ISFSArray noPlayerList = pars.GetSFSArray ("noPlayerList");
			_totalPlayer = 0;
			_totalWaiter = noPlayerList.Count;
			for (int i = 0; i < noPlayerList.Count; ++i)
			{
				ISFSObject playerObj = noPlayerList.GetSFSObject (i);
				int nop = playerObj.GetInt ("noPlayer");
				int playerIndex = SetPlayerIndex (nop, _totalWaiter);
				_players[playerIndex].SetActive (true);
				_players[playerIndex].SetPlayerInfo (
					playerObj.GetUtfString ("userID"),
					playerObj.GetUtfString ("userName"),
                    playerObj.GetUtfString("displayName"),
                    playerObj.GetDouble ("userCash"),
                    playerObj.GetUtfString("userAvatar"),
                    playerObj.GetInt("sex"),
                    playerObj.GetInt("vipID"),
                    playerObj.GetDouble("star"), false);

				_players[playerIndex].SetPlayerExtraInfo (nop);
			}
			// Slots from the list count upward are cleared, so the listed seats are expected to
			// land in the lower slots.
			for (int i = noPlayerList.Count; i < _players.Length; ++i)
			{
				_players[i].Leave ();
			}
			
			_btnReady.SetActive (true);
			_btnReady.GetComponentInChildren<Text> ().text = "SẴN SÀNG";
		}

		/// <summary>
		/// 1. Chia bai xong, nhan ban bai
		/// 2. Tat ca player ready
		/// </summary>
		/// <param name="pars"></param>
		private void GameStart(SFSObject pars)
		{
			// A new round: every listed seat is a player, the local hand is dealt, and the first
			// turn is loaded unless the dealt hand already wins.
			_gameState = GameState.DANG_CHOI;
			_playerState = PlayerState.DANH_BAI;

			_deck.SetActive (true);

			_noPlayer = pars.GetInt ("noPlayer");
			_totalPlayer = pars.GetInt ("totalPlayer");
			// No waiters exist once a round starts.
			_totalWaiter = 0;
			
			_cardsRemain = pars.GetInt ("cardsRemain");
			_txtCardRemain.text = _cardsRemain.ToString ();
			_txtCardRemain.gameObject.SetActive (true);
			_stilt.SetActive (true);
			
			_curNoPlayer = pars.GetInt ("curNoPlayer");
			
			ISFSArray noPlayerList = pars.GetSFSArray ("noPlayerList");
			for (int i = 0; i < noPlayerList.Count; ++i)
			{
				ISFSObject playerObj = noPlayerList.GetSFSObject (i);
				
				int nop = playerObj.GetInt ("noPlayer");
				int playerIndex = SetPlayerIndex (nop, _totalPlayer);
				_players[playerIndex].SetActive (true);
				_players[playerIndex].SetPlayerInfo (
					playerObj.GetUtfString ("userID"),
					playerObj.GetUtfString ("userName"),
                    playerObj.GetUtfString("displayName"),
                    playerObj.GetDouble ("userCash"),
                    playerObj.GetUtfString("userAvatar"),
                    playerObj.GetInt("sex"),
                    playerObj.GetInt("vipID"),
                    playerObj.GetDouble("star"), true);
                _players[playerIndex].SetPlayerExtraInfo(nop);
			}
			for (int i = noPlayerList.Count; i < _players.Length; ++i)
			{
				_players[i].Leave ();
			}

			// The dealt cards are shown at the origin and then spread by MoveUserCardToPos.
			_players[0].CardInHand = pars.GetIntArray ("cardInHand").ToList ();
			for (int i = 0; i < _players[0].CardInHand.Count; ++i)
			{
				int cn = _players[0].CardInHand[i];
				_cards [cn - 1].SetActive (true);
				_cards [cn - 1].transform.position = new Vector3(0f, 0f);

				Card card = _cards [cn - 1].GetComponent<Card> ();
				card._cardState = CardState.IN_USER;
				card._inUser = true;
				card._wasSeleted = false;
			}

			Commons.SoundPlay (Audios.AUDIO_CHIA_BAI, mainAudioSource);
			MoveUserCardToPos (0);

			_players [0]._listCardSort = XepCacPhom (_players [0].CardInHand, _players [0].CardEat);
			_doUuTien = _players [0]._listCardSort.Count;
			_caIndex = 0;

			_btnReady.SetActive (false);
			// A hand that wins as dealt sends the win through CheckU and skips the buttons and
			// timer below.
			if (CheckU ())
				return;
			
			if (_noPlayer == _curNoPlayer)
			{
				_btnDanhBai.SetActive (true);
				Commons.Vibrate ();
			}
			else
			{
				_btnDanhBai.SetActive (false);
			}

			_btnAnBai.SetActive (false);
			_btnBocBai.SetActive (false);
			_btnHaBai.SetActive (false);
			_btnGuiBai.SetActive (false);

			_btnXepBai.SetActive (true);
			
			_timeRemain = pars.GetFloat ("timeRemain");
			_timeWaiting = pars.GetFloat ("timeRemain");
		}

		private void GameFinished(SFSObject pars)
		{
			// Ends the round: timers are emptied, cash results applied, and other seats' hands
			// revealed at their slots.
			_gameState = GameState.KET_THUC;
			for (int i = 0; i < _players.Length; ++i)
			{
				_players[i].progressTimer.fillAmount = 0;
			}
			ISFSArray userAffect = pars.GetSFSArray ("userAffect");
			for (int i = 0; i < userAffect.Count; ++i)
			{
				ISFSObject playerObj = userAffect.GetSFSObject (i);

				int nop = playerObj.GetInt ("noPlayer");
				int playerIndex = GetPlayerIndex (nop);

				// cardInHand is optional per seat; without it the seat keeps the hand it already
				// had.
				if (playerObj.ContainsKey ("cardInHand"))
				{
					_players[playerIndex].CardInHand = playerObj.GetIntArray ("cardInHand").ToList ();
				}

				_players[playerIndex].UserCash = playerObj.GetDouble ("userCash");

				string messageAffect = playerObj.GetUtfString ("userMessageAffect");
				double cashAffect = playerObj.GetDouble ("userCashAffect");
				ShowCashAffect(playerIndex, messageAffect, cashAffect);

				if (_noPlayer == nop)
				{
					// A negative delta plays the losing sound; zero or a gain plays the winning
					// one.
					if (cashAffect < 0)
						Commons.SoundPlay (Audios.AUDIO_LOSE, mainAudioSource);
					else
						Commons.SoundPlay (Audios.AUDIO_WINNER, mainAudioSource);
				}

				for (int j = 0; j < _players[playerIndex].CardInHand.Count; ++j)
				{
					int cn = _players[playerIndex].CardInHand [j];
					// Other seats' cards appear at their slot before being spread; the local
					// user's cards are only marked as no longer in the hand.
					if (nop != _noPlayer)
					{
						_cards [cn - 1].SetActive (true);
						_cards [cn - 1].transform.position = _players [playerIndex].transform.position;
					}
					else
					{
						Card card = _cards [cn - 1].GetComponent<Card> ();
						card._inUser = false;
					}
				}
				// Spreads each revealed hand with the layout for that slot.
				MoveUserCardToPos (playerIndex);
			}

			_btnDanhBai.SetActive (false);
			_btnBocBai.SetActive (false);
			_btnAnBai.SetActive (false);

			_btnHaBai.SetActive (false);
			_btnGuiBai.SetActive (false);

			_btnXepBai.SetActive (false);

			// Allows the next ClearBoard to wipe this round's cards.
			_isBoardClear = false;
		}

        private void OnlineGiftStart(SFSObject pars)
        {
            // Starts the online gift widget with the info the server pushed.
            ISFSObject onlineGiftInfo = pars.GetSFSObject("onlineGiftInfo");
            onlineGift.Init(onlineGiftInfo);
        }

		private IEnumerator UserFullWin (List<List<int>> phomList, List<CardSend> sendList)
		{
			// Only the player whose turn it is sends a full-win claim.
			if (_noPlayer != _curNoPlayer)
				yield break;

			// The delay leaves the re-laid-out hand on screen before the claim is sent.
			yield return new WaitForSeconds (2f);

			ISFSObject pars = SFSObject.NewInstance ();

			// Groups and sends are packed in the same cardFlip and cardSend shapes that
			// PlayerFullWin reads back.
			ISFSArray arrCardFlip = new SFSArray ();
			for (int i = 0; i < phomList.Count; ++i)
			{
				ISFSObject phom = new SFSObject ();
				phom.PutIntArray ("cardFlipPhom", phomList [i].ToArray ());
				arrCardFlip.AddSFSObject (phom);
			}
			pars.PutSFSArray ("cardFlip", arrCardFlip);

			ISFSArray arrCardSend = new SFSArray ();
			for (int i = 0; i < sendList.Count; ++i)
			{
				ISFSObject cardSendObj = new SFSObject ();
				cardSendObj.PutInt ("cardToSend", sendList [i].CardToSend);
				cardSendObj.PutInt ("sendToNoPlayer", sendList [i].SendToNoPlayer);
				cardSendObj.PutInt ("indexOfPhom", sendList [i].IndexOfPhom);
				arrCardSend.AddSFSObject (cardSendObj);
			}
			pars.PutSFSArray ("cardSend", arrCardSend);
            
			sfs.Send (new ExtensionRequest ("PLAYER_FULL_WIN", pars, sfs.LastJoinedRoom));
		}

		public void ClearBoard ()
		{
			// The guard makes repeat calls in the same round do nothing until GameFinished resets
			// it.
			if (_isBoardClear)
				return;
			_isBoardClear = true;
			// Every card is hidden, returned to the origin and loses its eaten border, so the next
			// round starts from a clean pool.
			for (int i = 0; i < 52; ++i)
			{
				_cards[i].transform.position = new Vector3(0f, 0f);
				Card card = _cards[i].GetComponent<Card> ();
				card.Border.gameObject.SetActive (false);
				_cards[i].SetActive(false);
			}
			_stilt.SetActive (false);
			_txtCardRemain.gameObject.SetActive (false);
			// Waiters are reset as well, since the table is being rebuilt.
			_totalWaiter = 0;
		}

		public void MoveUserCardToPos (int playerIndex = 0)
		{
			// Lays out one slot's hand; each slot has its own origin, direction and maximum
			// spacing, and slots beyond 3 are ignored.
			switch (playerIndex)
			{
			case 0: // bản thân
				Vector3 cardScale = new Vector3 (0.6f, 0.6f);
				int totalCard = _players[0].CardInHand.Count;
				float user0Length = 10f;
				// Spacing spreads the hand over 10 units, capped at 1.4. Example: 10 cards gives
				// 10/9 ≈ 1.11; 6 cards gives 2, capped to 1.4. With one card the division gives
				// infinity, which the cap also turns into 1.4.
				float user0Space = user0Length / (totalCard - 1);
				if (user0Space > 1.4f)
					user0Space = 1.4f;
				Vector3 padding = new Vector3(-5f, -3f);
				for (int i = 0; i < totalCard; ++i)
				{
					int cardNumber = _players[0].CardInHand[i];

					_cards[cardNumber - 1].transform.localScale = cardScale;
					// Hand cards use orders from 52 upward, above the pile and eaten-card orders,
					// which stay lower.
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i + 52;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					// Selected cards are drawn 0.5 units higher so the player can see which ones
					// are picked.
					if (!card._wasSeleted)
						card.MoveCard (padding, cardScale);
					else
						card.MoveCard (new Vector3 (padding.x, padding.y + 0.5f), cardScale);
					padding.x += user0Space;
				}
				break;
			case 1: // player1
				cardScale = new Vector3 (0.4f, 0.4f);
				float user1Length = 4f;
				totalCard = _players[1].CardInHand.Count;
				// Slots 1 and 3 stack their cards vertically over 4 units, downward from the start
				// point; slot 2 spreads horizontally with a 0.8 cap.
				float user1Space = user1Length / (totalCard - 1);
				if (user1Space > 1.2f)
					user1Space = 1.2f;
				padding = new Vector3 (7.5f, 2f);
				for (int i = 0; i < totalCard; ++i)
				{
					int cardNumber = _players[1].CardInHand[i];

					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					padding.y -= user1Space;
				}
				break;
			case 2: // player2
				cardScale = new Vector3 (0.4f, 0.4f);
				user0Length = 10f;
				totalCard = _players[2].CardInHand.Count;
				user0Space = user0Length / (totalCard - 1);
				if (user0Space > 0.8f)
					user0Space = 0.8f;
				padding = new Vector3(-3f, 4f);
				for (int i = 0; i < totalCard; ++i)
				{
					int cardNumber = _players[2].CardInHand[i];

					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					padding.x += user0Space;
				}
				break;
			case 3: // player3
				cardScale = new Vector3 (0.4f, 0.4f);
				user1Length = 4f;
				totalCard = _players[3].CardInHand.Count;
				user1Space = user1Length / (totalCard - 1);
				if (user1Space > 1.2f)
					user1Space = 1.2f;
				padding = new Vector3(-7.5f, 2f);
				for (int i = 0; i < totalCard; ++i)
				{
					int cardNumber = _players[3].CardInHand[i];

					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					padding.y -= user1Space;
				}
				break;
			}
		}

		public void MoveCloneCardToPos ()
		{
			// The pile object is copied, its first child removed and the copy moved toward the
			// drawing seat's slot as a card back.
			GameObject clone = Instantiate (_stilt);
			Destroy (clone.transform.GetChild (0).gameObject);
			GameObject desk = GameObject.FindGameObjectWithTag ("Desk");
			clone.transform.SetParent (desk.transform);
			clone.transform.localScale = Vector3.one;
			clone.transform.position = Vector3.zero;

			int playerIndex = GetPlayerIndex (_curNoPlayer);
			StartCoroutine (Commons.MoveObjectToLocalPos (clone, _players [playerIndex].transform.localPosition, Vector3.one, 0.5f, false, true, 0f));
		}

		public void MoveThrowCardToPos ()
		{
			// Each pile is spread over 2 units, capped at 0.8. Example: 4 cards gives 2/3 ≈ 0.67;
			// 2 cards gives 2, capped to 0.8.
			float length = 2;
			Vector3 cardScale = new Vector3(0.4f, 0.4f);
			int totalCard = _players[0].CardThrow.Count;
			float throwPlayer0Space = length / (totalCard - 1);
			if (throwPlayer0Space > 0.8f)
				throwPlayer0Space = 0.8f;
			Vector3 padding = new Vector3(2.5f, -1.4f);

			for (int i = 0; i < totalCard; ++i)
			{
				int cardNumber = _players[0].CardThrow[i];

				_cards[cardNumber - 1].transform.localScale = cardScale;
				_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

				Card card = _cards [cardNumber - 1].GetComponent<Card> ();
				card.MoveCard (padding, cardScale);

				padding.x += throwPlayer0Space;
			}

			totalCard = _players[1].CardThrow.Count;
			throwPlayer0Space = length / (totalCard - 1);
			if (throwPlayer0Space > 0.8f)
				throwPlayer0Space = 0.8f;
			padding = new Vector3(5f, 2.4f);
			// Slots 1 and 2 are walked from the newest card, laying cards leftward from the start
			// point, so the newest card sits at the start point.
			for (int i = totalCard - 1; i >= 0; --i)
			{
				int cardNumber = _players[1].CardThrow[i];
				
				_cards[cardNumber - 1].transform.localScale = cardScale;
				_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

				Card card = _cards [cardNumber - 1].GetComponent<Card> ();
				card.MoveCard (padding, cardScale);
				
				padding.x -= throwPlayer0Space;
			}

			totalCard = _players[2].CardThrow.Count;
			throwPlayer0Space = length / (totalCard - 1);
			if (throwPlayer0Space > 0.8f)
				throwPlayer0Space = 0.8f;
			padding = new Vector3(-3f, 2.4f);
			for (int i = totalCard - 1; i >= 0; --i)
			{
				int cardNumber = _players[2].CardThrow[i];
				
				_cards[cardNumber - 1].transform.localScale = cardScale;
				_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

				Card card = _cards [cardNumber - 1].GetComponent<Card> ();
				card.MoveCard (padding, cardScale);
				
				padding.x -= throwPlayer0Space;
			}

			totalCard = _players[3].CardThrow.Count;
			throwPlayer0Space = length / (totalCard - 1);
			if (throwPlayer0Space > 0.8f)
				throwPlayer0Space = 0.8f;
			padding = new Vector3(-5f, -1.4f);
			for (int i = 0; i < totalCard; ++i)
			{
				int cardNumber = _players[3].CardThrow[i];
				
				_cards[cardNumber - 1].transform.localScale = cardScale;
				_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

				Card card = _cards [cardNumber - 1].GetComponent<Card> ();
				card.MoveCard (padding, cardScale);
				
				padding.x += throwPlayer0Space;
			}
		}

		public void MoveEatCardToPos ()
		{
			Vector3 cardScale = new Vector3(0.3f, 0.3f);
			// Only slots 1 to 3 are laid out; the local user's eaten cards stay in the hand with
			// their border.
			for (int i = 1; i < 4; ++i)
			{
				for (int j = 0; j < _players[i].CardEat.Count; ++j)
				{
					int cardNumber = _players[i].CardEat[j];
					
					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = i;

					// The j-th eaten card of a seat goes to that seat's j-th EatCardBackground
					// slot.
					Vector3 padding = _players[i].EatCardBackground[j].transform.position;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
				}
			}
		}

		public void MoveFlipCardToPos ()
		{
			Vector3 cardScale = new Vector3(0.4f, 0.4f);
			float cardSpace = 0.8f;
			float rowSpace = 0.7f;
			// Each flipped group is one row, cards 0.8 apart, and rows step 0.7 down; each slot
			// has its own row origin.
			Vector3 padding = new Vector3(-1.2f, -0.2f);
			for (int i = 0; i < _players[0].CardFlip.Count; ++i)
			{
				for (int j = 0; j < _players[0].CardFlip[i].Count; ++j)
				{
					int cardNumber = _players[0].CardFlip[i][j];

					_cards[cardNumber - 1].SetActive (true);
					_cards[cardNumber - 1].transform.localScale = cardScale;
					// Order (i+1)*10 + j draws later groups above earlier ones and cards left to
					// right within a group.
					_cards[cardNumber - 1].GetComponent<Card> ().OrderInLayer = (i + 1) * 10 + j;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					// Eaten cards lose their border once flipped in the local user's area.
					card.Border.gameObject.SetActive (false);
					card.MoveCard (padding, cardScale);
					
					padding.x += cardSpace;
				}
				padding.x = -1.2f;
				padding.y -= rowSpace;
			}
			
			padding = new Vector3(3.5f, 1.1f);
			for (int i = 0; i < _players[1].CardFlip.Count; ++i)
			{
				for (int j = 0; j < _players[1].CardFlip[i].Count; ++j)
				{
					int cardNumber = _players[1].CardFlip[i][j];
					
					_cards[cardNumber - 1].SetActive (true);
					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = (i + 1) * 10 + j;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					
					padding.x += cardSpace;
				}
				padding.x = 3.5f;
				padding.y -= rowSpace;
			}
			
			padding = new Vector3(-1.2f, 2.7f);
			for (int i = 0; i < _players[2].CardFlip.Count; ++i)
			{
				for (int j = 0; j < _players[2].CardFlip[i].Count; ++j)
				{
					int cardNumber = _players[2].CardFlip[i][j];
					
					_cards[cardNumber - 1].SetActive (true);
					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = (i + 1) * 10 + j;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					
					padding.x += cardSpace;
				}
				padding.x = -1.2f;
				padding.y -= rowSpace;
			}
			
			padding = new Vector3(-5.5f, 1.1f);
			for (int i = 0; i < _players[3].CardFlip.Count; ++i)
			{
				for (int j = 0; j < _players[3].CardFlip[i].Count; ++j)
				{
					int cardNumber = _players[3].CardFlip[i][j];
					
					_cards[cardNumber - 1].SetActive (true);
					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = (i + 1) * 10 + j;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					
					padding.x += cardSpace;
				}
				padding.x = -5.5f;
				padding.y -= rowSpace;
			}
		}

		public void MoveFlipCardToSend (List<CardSend> csList)
		{
			Vector3 cardScale = new Vector3(0.5f, 0.5f);
			float cardSpace = 0.8f;
			float rowSpace = 1.5f;
			// Target groups are drawn larger with orders from 99 upward, so they stand above every
			// other card while a send is shown.
			int oif = 99;
			for (int i = 0; i < csList.Count; ++i)
			{
				int playerIndex = GetPlayerIndex (csList[i].SendToNoPlayer);

				Vector3 padding = new Vector3(-1.2f, 0f);
				if (playerIndex == 1)
				{
					padding = new Vector3(3.5f, 1.3f);
				}
				else if (playerIndex == 2)
				{
					padding = new Vector3(-1.2f, 2.9f);
				}
				else if (playerIndex == 3)
				{
					padding = new Vector3(-5.5f, 1.3f);
				}

				int index = csList[i].IndexOfPhom;
				// Index 1 is shifted down by rowSpace; other indices use the slot's base row.
				if (index == 1)
				{
					padding.y -= rowSpace;
				}
				for (int j = 0; j < _players[playerIndex].CardFlip[index].Count; ++j)
				{
					int cardNumber = _players[playerIndex].CardFlip[index][j];

					_cards[cardNumber - 1].SetActive (true);
					_cards[cardNumber - 1].transform.localScale = cardScale;
					_cards [cardNumber - 1].GetComponent<Card> ().OrderInLayer = oif;

					Card card = _cards [cardNumber - 1].GetComponent<Card> ();
					card.MoveCard (padding, cardScale);
					
					padding.x += cardSpace;
					++oif;
				}
			}
		}

		public void DisableButton ()
		{
			_btnAnBai.gameObject.SetActive (false);
			_btnBocBai.gameObject.SetActive (false);
			_btnDanhBai.gameObject.SetActive (false);

			_btnGuiBai.gameObject.SetActive (false);
			_btnHaBai.gameObject.SetActive (false);
		}

		private void GuideCard ()
		{
			// Pre-selects cards as a hint: the groups of the best arrangement if it has any,
			// otherwise, once groups are flipped, the cards that can be sent.
			int index = _players [0]._listCardSort.Count - 1;
			if (_players [0]._listCardSort [index].Phom.Count > 0)
			{
				// chon hien thi phom
				for (int i = 0; i < _players[0]._listCardSort[index].Phom.Count; ++i)
				{
					for (int j = 0; j < _players[0]._listCardSort[index].Phom[i].Count; ++j)
					{
						int cardNumber = _players[0]._listCardSort[index].Phom[i][j];
						Card card = _cards [cardNumber - 1].GetComponent<Card> ();
						if (!card._wasSeleted)
							card._wasSeleted = true;
					}
				}
			}
			else if (_players[0].CardFlip.Count > 0)
			{
				List<CardSend> listSend = GuiBaiNew (_players[0].CardInHand);
				if (listSend.Count > 0)
				{
					for (int i = 0; i < listSend.Count; ++i)
					{
						int cardNumber = listSend [i].CardToSend;
						Card card = _cards [cardNumber - 1].GetComponent<Card> ();
						card._wasSeleted = true;
					}
				}
			}
		}

		private bool CheckU ()
		{
			// check U result list
			int index = _players [0]._listCardSort.Count - 1;
			// Instant win with no Ca options and at most one leftover. Example: three groups plus
			// one single card.
			if (_players[0]._listCardSort[index].Ca.Count == 0 && _players[0]._listCardSort[index].Le.Count <= 1)
			{
				MoveUserCardToPos (0);
				StartCoroutine(UserFullWin (_players[0]._listCardSort[index].Phom, new List<CardSend> ()));
				return true;
			}
			
			// check tu tren
			if (_players [0].CardThrow.Count < 3)
				return false;
			if (_players [0]._listCardSort [index].Phom.Count == 0 && _players [0].CardFlip.Count == 0)
				return false;

			// kq is the hand minus the groups about to be flipped, i.e. what would have to be
			// sent.
			List<int> kq = new List<int> (_players [0].CardInHand);
			for (int i = 0; i < _players[0]._listCardSort[index].Phom.Count; ++i)
			{
				for (int j = 0; j < _players[0]._listCardSort[index].Phom[i].Count; ++j)
				{
					kq.Remove (_players[0]._listCardSort[index].Phom[i][j]);
				}
			}
			List<CardSend> sendList = GuiBaiNew (kq);
			// A win if all but at most one of those cards can be sent. Example: 3 remaining cards
			// and 2 sendable.
			if (sendList.Count >= kq.Count - 1)
			{
				MoveUserCardToPos (0);
				StartCoroutine(UserFullWin (_players[0]._listCardSort[index].Phom, sendList));
				return true;
			}

			return false;
		}

		private List<List<int>> GetPairs(List<int> orgList)
		{
			// Clusters the cards into partial groups, then returns every Cartesian combination of
			// each cluster's options; an empty list means no partial group at all.
			List<int> copyList = new List<int> (orgList);
			copyList.Sort ();

			List<Pair> pairList = new List<Pair> ();

			while (copyList.Count > 0)
			{
				Pair newPair = new Pair ();
				newPair.pair.Add (copyList [0]);
				copyList.RemoveAt (0);

				for (int i = 0; i < copyList.Count; ++i)
				{
					PairType kq = CheckPairMerge (newPair, copyList [i]);
					if (kq != PairType.KHONG_CA)
					{
						newPair.pair.Add (copyList [i]);
						newPair.pairType = kq;
						copyList.RemoveAt (i);
						// Resetting i to -1 rescans from the start after each addition, since a
						// newly added card can make an earlier card match.
						i = -1;
					}
				}

				// A single card that matched nothing keeps KHONG_CA and is dropped.
				if (newPair.pairType != PairType.KHONG_CA)
				{
					pairList.Add (newPair);
				}
			}

			if (pairList.Count == 0)
				return new List<List<int>> ();

			for (int i = 0; i < pairList.Count; ++i)
			{
				pairList [i].SetPermutation ();
			}

			List<List<int>> result = new List<List<int>> (pairList [0].permutationList);
			for (int i = 1; i < pairList.Count; ++i)
			{
				result = Merge2PairList (result, pairList [i].permutationList);
			}
			return result;
		}

		private List<List<int>> Merge2PairList(List<List<int>> pairs1, List<List<int>> pairs2)
		{
			// Builds the Cartesian product. Example: [[a],[b]] with [[c]] gives [[a,c],[b,c]]. An
			// empty side returns a copy of the other.
			if (pairs1.Count == 0)
			{
				return new List<List<int>> (pairs2);
			}
			if (pairs2.Count == 0)
			{
				return new List<List<int>> (pairs1);
			}

			List<List<int>> result = new List<List<int>>();
			for (int i = 0; i < pairs1.Count; ++i)
			{
				for (int j = 0; j < pairs2.Count; ++j)
				{
					List<int> temp = new List<int>(pairs1[i]);
					temp.AddRange(pairs2[j]);
					result.Add(temp);
				}
			}

			return result;
		}

		private List<int> GetPair (List<int> orgList)
		{
			// Scans the sorted cards for the first one that starts a partial group and gathers the
			// later cards that fit it; a lone card gives an empty list.
			PairType kq = PairType.KHONG_CA;
			List<int> copyList = new List<int> (orgList);
			List<int> listPair = new List<int> ();
			copyList.Sort ();
			for (int j = 0; j < copyList.Count - 1; ++j)
			{
				// Stops at the first start card whose scan set a type, so only one partial group
				// is returned.
				if (kq != PairType.KHONG_CA)
					break;
				listPair.Clear ();
				listPair.Add (copyList [j]);
				for (int k = j + 1; k < copyList.Count; ++k)
				{
					if (CheckPair (listPair, copyList [k], ref kq))
						listPair.Add (copyList [k]);
				}
			}
			if (listPair.Count == 1) // neu chi co 1 bai
				listPair.Clear ();
			return listPair;
		}

		private PairType CheckPair (int card1, int card2)
		{
			PairType kq = PairType.KHONG_CA;
			// Cards 4 or 8 apart share a suit class and are one or two steps apart, giving CA_DOC.
			// Example: 5 and 13. Otherwise an equal Ceiling(n/4) gives CA_NGANG. Example: 9 and 12
			// both give 3.
			if (card1 + 4 == card2 || card1 + 8 == card2 || card1 - 4 == card2 || card1 - 8 == card2)
			{
				kq = PairType.CA_DOC;
			}
			else
			{
				int convert1 = (int)Math.Ceiling ((float)card1 / 4);
				int convert2 = (int)Math.Ceiling ((float)card2 / 4);
				if (convert1 == convert2)
				{
					kq = PairType.CA_NGANG;
				}
			}
			return kq;
		}

		private bool CheckPair (List<int> pList, int value, ref PairType pt)
		{
			// Tests whether value may join pList, whose type is held by ref; an empty or null list
			// never matches.
			if (pList == null || pList.Count == 0)
				return false;
			
			bool kq = false;
			switch (pt)
			{
			case PairType.KHONG_CA: // xet xem la ca` doc hay ngang
				// The type is only decided from a single first card; with more cards and no type
				// nothing matches.
				if (pList.Count > 1)
					break;
				//ca ngang
				int convert1 = (int)Math.Ceiling ((float)pList [0] / 4);
				int convert2 = (int)Math.Ceiling ((float)value / 4);
				if (convert1 == convert2)
				{
					kq = true;
					pt = PairType.CA_NGANG;
				} //ca doc
				else if (pList [0] + 4 == value || pList [0] + 8 == value)
				{
					kq = true;
					pt = PairType.CA_DOC;
				}
				break;
			case PairType.CA_DOC: // kiem tra xem co phai ca doc hay ko
				for (int i = 0; i < pList.Count; ++i)
				{
					// Only cards 4 or 8 above an existing member are accepted, so callers must
					// feed cards in ascending order.
					if (pList [i] + 4 == value || pList [i] + 8 == value)
					{
						kq = true;
						break;
					}
				}
				break;
			case PairType.CA_NGANG: // kiem tra xem co dung ca ngang ko
				convert1 = (int)Math.Ceiling ((float)pList [0] / 4);
				convert2 = (int)Math.Ceiling ((float)value / 4);
				if (convert1 == convert2)
				{
					kq = true;
				}
				break;
			}
			return kq;
		}

		private PairType CheckPairMerge (Pair pair, int value)
		{
			PairType kq = PairType.KHONG_CA;

			// Tests value against every member; if it matches members in different ways, the
			// cluster's type becomes CA_GHEP. Note that pair.pairType is changed here as a side
			// effect.
			for (int i = 0; i < pair.pair.Count; ++i)
			{
				PairType temp = CheckPair (value, pair.pair [i]);
				if (temp != PairType.KHONG_CA)
				{
					if (pair.pairType == PairType.KHONG_CA)
						pair.pairType = temp;
					else if (pair.pairType != temp)
						pair.pairType = PairType.CA_GHEP;
					kq = pair.pairType;
				}
			}
			return kq;
		}

		public void AutoCardSort ()
		{
			// Cycles the hand order on each call: each arrangement of _listCardSort from last to
			// first, each of its Ca options in turn, and finally a plain numeric sort, after which
			// the cycle restarts.
			if (_doUuTien == 0) // sort la`
			{
				_players [0].CardInHand.Sort ();
				MoveUserCardToPos (0);
				_doUuTien = _players [0]._listCardSort.Count;
				return;
			}
			else
			{
				List<int> cardInHand = new List<int> ();
				// Order shown: the arrangement's groups, then the current Ca option if one is
				// left, then the leftovers.
				for (int i = 0; i < _players [0]._listCardSort [_doUuTien - 1].Phom.Count; ++i)
				{
					cardInHand.AddRange (_players [0]._listCardSort [_doUuTien - 1].Phom [i]);
				}
				if (_players [0]._listCardSort [_doUuTien - 1].Ca.Count > _caIndex)
				{
					cardInHand.AddRange (_players [0]._listCardSort [_doUuTien - 1].Ca [_caIndex]);
				}
				cardInHand.AddRange (_players [0]._listCardSort [_doUuTien - 1].Le);

				_players [0].CardInHand = cardInHand;
				MoveUserCardToPos (0);

				_caIndex++;
				// An arrangement without Ca options moves on after one call, because _caIndex 1
				// already exceeds a count of 0.
				if (_players [0]._listCardSort [_doUuTien - 1].Ca.Count <= _caIndex)
				{
					_doUuTien -= 1;
					_caIndex = 0;
				}
			}
			// The sort sound plays only on the arrangement steps; the plain numeric sort returns
			// before it.
			Commons.SoundPlay (Audios.AUDIO_XEP_BAI, mainAudioSource);

		}

		public List<CardSort> XepCacPhom (List<int> listOfCard, List<int> cardEat)
		{
			// Lists ways to split the hand into disjoint groups of three or more. Candidates come
			// from GetPhomNgang and GetPhomDoc; they are combined into sets of up to three
			// disjoint groups, filtered by eaten cards, sorted, and each entry gets its Ca options
			// and leftovers.
			List<CardSort> listSort = new List<CardSort>();
			
			List<int> LL = new List<int>(listOfCard);
			LL.Sort();
			
			List<List<int>> phom_Ngang = GetPhomNgang (LL);
			List<List<int>> phom_Doc = GetPhomDoc (LL);
			List<List<int>> phom = new List<List<int>>(phom_Ngang);
			phom.AddRange (phom_Doc);
			
			List<CardSort> conflict = new List<CardSort>(); // lưu phom phải giải quyết
			if (phom.Count == 1) // chỉ có 1 phỏm
			{
				CardSort cardSort = new CardSort();
				cardSort.Phom.Add (new List<int>(phom[0]));
				listSort.Add(cardSort);
			}
			else
			{
				for (int i = 0; i < phom.Count; ++i)
				{
					bool kq = false; // có giải quyết đưọc conflict
					for (int j = i + 1; j < phom.Count; ++j)
					{
						// Two candidates that share no card can coexist and form a two-group
						// arrangement.
						int check = phom[i].Intersect(phom[j]).Count();
						if (check == 0) // 2 phỏm ko đụng độ
						{
							CardSort cardSort = new CardSort();
							cardSort.Phom.Add (new List<int>(phom[i]));
							cardSort.Phom.Add (new List<int>(phom[j]));
							conflict.Add (cardSort);
							kq = true;
						}
					}
					
					// A candidate with no disjoint later partner is stored on its own and removed,
					// so the three-group stage only extends pairs with candidates that had
					// partners.
					if (!kq)
					{
						CardSort temp = new CardSort ();
						temp.Phom.Add (new List<int>(phom[i]));
						listSort.Add(temp);
						phom.RemoveAt (i);
						--i;
					}
				}
			}
			
			// fix conflict
			for (int i = 0; i < conflict.Count; ++i)
			{
				bool kq = false;
				for (int j = 0; j < phom.Count; ++j)
				{
					int check1 = conflict[i].Phom[0].Intersect(phom[j]).Count();
					int check2 = conflict[i].Phom[1].Intersect(phom[j]).Count();
					// A third candidate disjoint from both groups of a pair forms a three-group
					// arrangement; only pairs with no such third are kept as pairs.
					if (check1 == 0 && check2 == 0)
					{
						CardSort temp = new CardSort();
						temp.Phom.Add (new List<int>(conflict[i].Phom[0]));
						temp.Phom.Add (new List<int>(conflict[i].Phom[1]));
						temp.Phom.Add (new List<int>(phom[j]));
						listSort.Add (temp);
						kq = true;
					}
				}
				if (!kq)
				{
					CardSort temp = conflict [i];
					listSort.Add(temp);
				}
			}

			// neu là bài ăn thì phải tách ra
			if (cardEat.Count > 0)
			{
				for (int i = 0; i < listSort.Count;)
				{
					bool removeSort = false;
					
					// Each eaten card must be in some group of the arrangement, and no group may
					// hold two eaten cards; otherwise the arrangement is dropped. Example: eaten
					// 10 and 14 in the same group removes that entry.
					for (int j = 0; j < cardEat.Count; ++j) // duyệt từng thẻ ăn
					{
						bool isExisted = false;
						for (int k = 0; k < listSort[i].Phom.Count; ++k)
						{
							if (listSort[i].Phom[k].Contains(cardEat[j]))
							{
								isExisted = true;
								break;
							}
						}
						
						if (!isExisted)
						{
							removeSort = true;
							break;
						}
					}
					
					if (!removeSort) // tất cả thẻ ăn đều nằm trong bộ bài hiện tách => xóa
					{
						for (int k = 0; k < listSort[i].Phom.Count; ++k)
						{
							// The two-in-one-group test covers two or three eaten cards; other
							// counts only get the membership check.
							if (cardEat.Count == 2 && listSort[i].Phom [k].Contains (cardEat [0]) && listSort[i].Phom [k].Contains (cardEat [1]))
							{
								removeSort = true;
								break;
							}
							if (cardEat.Count == 3 && ((listSort[i].Phom [k].Contains (cardEat [0]) && listSort[i].Phom [k].Contains (cardEat [1])) ||
								(listSort[i].Phom [k].Contains (cardEat [0]) && listSort[i].Phom [k].Contains (cardEat [2])) ||
								(listSort[i].Phom [k].Contains (cardEat [1]) && listSort[i].Phom [k].Contains (cardEat [2]))))
							{
								removeSort = true;
								break;
							}
						}
					}
					
					if (removeSort)
					{
						listSort.RemoveAt(i);
					}
					else
					{
						i += 1;
					}
				}
			}
			
			// ko có cách sắp xếp theo thẻ ăn thì sắp xếp bình thường
			if (listSort.Count == 0)
			{
				// An empty entry keeps the list non-empty, so callers can always read the last
				// entry.
				CardSort temp = new CardSort ();
				listSort.Add (temp);
			}
			else if (listSort.Count > 1)
			{
				// sap xep theo gia tri
				listSort.Sort ();
			}

			// chuyen thanh cac`
			for (int i = 0; i < listSort.Count; ++i)
			{
				List<int> cacTemp = new List<int> ();
				for (int j = 0; j < listSort[i].Phom.Count; ++j)
				{
					cacTemp.AddRange (listSort [i].Phom [j]);
				}
				// Cards outside the arrangement's groups are split into Ca options by GetPairs.
				cacTemp = listOfCard.Except (cacTemp).ToList ();
				listSort [i].Ca = GetPairs (cacTemp);
				for (int j = 0; j < listSort[i].Ca.Count; ++j)
				{
					for (int k = 0; k < listSort[i].Ca[j].Count; ++k)
					{
						// Every card that appears in any Ca option is taken out, so Le holds only
						// cards outside every group and every option.
						cacTemp.Remove (listSort[i].Ca[j][k]);
					}
				}
				cacTemp.Sort ();
				listSort [i].Le = cacTemp;
			}

			return listSort;
		}

		private List<List<int>> GetPhomNgang (List<int> LL)
		{
			// Expects a sorted list, so cards of one rank group are adjacent.
			List<List<int>> kq = new List<List<int>>();
			int i = 0;
			int j = LL.Count;
			while (i < j - 2)
			{
				// Phom ngang
				if (i <= j - 4 && CheckPair (LL[i], LL[i + 1]) == PairType.CA_NGANG && CheckPair (LL[i], LL[i + 2]) == PairType.CA_NGANG && CheckPair (LL[i], LL[i + 3]) == PairType.CA_NGANG)
				{
					List<int> tempkq;
					// add all conflict
					tempkq = new List<int>();
					tempkq.Add(LL[i]);
					tempkq.Add(LL[i + 1]);
					tempkq.Add(LL[i + 2]);
					tempkq.Add(LL[i + 3]);
					kq.Add(tempkq);
					tempkq = new List<int>();
					tempkq.Add(LL[i]);
					tempkq.Add(LL[i + 1]);
					tempkq.Add(LL[i + 2]);
					kq.Add(tempkq);
					tempkq = new List<int>();
					tempkq.Add(LL[i]);
					tempkq.Add(LL[i + 1]);
					tempkq.Add(LL[i + 3]);
					kq.Add(tempkq);
					tempkq = new List<int>();
					tempkq.Add(LL[i]);
					tempkq.Add(LL[i + 2]);
					tempkq.Add(LL[i + 3]);
					kq.Add(tempkq);
					tempkq = new List<int>();
					tempkq.Add(LL[i + 1]);
					tempkq.Add(LL[i + 2]);
					tempkq.Add(LL[i + 3]);
					kq.Add(tempkq);
					i += 4;
				}
				else if (CheckPair (LL[i], LL[i + 1]) == PairType.CA_NGANG && CheckPair (LL[i], LL[i + 2]) == PairType.CA_NGANG)
				{
					List<int> tempkq = new List<int> ();
					tempkq.Add(LL[i]);
					tempkq.Add(LL[i + 1]);
					tempkq.Add(LL[i + 2]);
					kq.Add (tempkq);
					i += 3;
				}
				else
				{
					i += 1;
				}
			}
			return kq;
		}

		private List<List<int>> GetPhomDoc (List<int> LL)
		{
			// Splits the sorted hand by suit class n % 4, then finds runs of cards 4 apart in each
			// class.
			List<int> nhom0 = new List<int>();
			List<int> nhom1 = new List<int>();
			List<int> nhom2 = new List<int>();
			List<int> nhom3 = new List<int>();
			int j = LL.Count;
			for (int i = 0; i < j; ++i)
			{
				if (LL[i] % 4 == 0)
				{
					nhom0.Add(LL[i]);
				}
				else if (LL[i] % 4 == 1)
				{
					nhom1.Add(LL[i]);
				}
				else if (LL[i] % 4 == 2)
				{
					nhom2.Add(LL[i]);
				}
				else
				{
					nhom3.Add(LL[i]);
				}
			}
			List<List<int>> tempkq = new List<List<int>>();
			tempkq.Add(nhom0);
			tempkq.Add(nhom1);
			tempkq.Add(nhom2);
			tempkq.Add(nhom3);
			List<List<int>> kq = new List<List<int>>();
			for (int i = 0; i < tempkq.Count; ++i)
			{
				List<int> tempphom = new List<int>();
				// From each start the run is extended while the next card is 4 higher, and every
				// prefix of three or more is a candidate. Example: 1,5,9,13 gives [1,5,9],
				// [1,5,9,13] and [5,9,13].
				for (int k = 0; k < tempkq[i].Count - 2; ++k)
				{
					tempphom.Add(tempkq[i][k]);
					for (int m = k + 1; m < tempkq[i].Count; ++m)
					{
						if (tempphom[tempphom.Count - 1] + 4 == tempkq[i][m])
						{
							tempphom.Add(tempkq[i][m]);
							if (tempphom.Count >= 3)
							{
								kq.Add (new List<int>(tempphom));
							}
						}
						else
						{
							break;
						}
					}
					tempphom.Clear ();
				}
			}
			return kq;
		}

		// luật ăn
		public bool CheckCanEat (int card)
		{
			// Decides whether the current player may eat card. The card must form a three-card
			// group with the hand, and that group must leave room for a separate group for the
			// first eaten card, and, with exactly two eaten, for the second as well.
			int playerIndex = GetPlayerIndex (_curNoPlayer);

			List<List<int>> ca3Card = GetPhom3La (card, _players [playerIndex].CardInHand);
			if (ca3Card.Count == 0)
				return false;

			// neu trong vong.Cardeat ko co ca_phom nao thi trả TRUE
			if (_players [playerIndex].CardEat.Count == 0)
				return true;
			
			// check tu quan bai bi an dang o trong Cardeat
			List<List<List<int>>> listOfCaCardEat = new List<List<List<int>>> ();
			for (int i = 0; i < _players [playerIndex].CardEat.Count; ++i)
			{
				List<List<int>> tempCardEat = GetPhom3La (_players[playerIndex].CardEat [i], _players [playerIndex].CardInHand);
				listOfCaCardEat.Add (tempCardEat);
			}
			// so sanh cac' ca_phom o temp_card_eat voi ca_phom cua temp_card
			bool ketqua = false;
			for (int j = 0; j < ca3Card.Count; ++j)
			{
				if (ketqua)
					break;
				// A candidate for the new card is rejected when it shares a card with every group
				// possible for the first eaten card.
				for (int k = 0; k < listOfCaCardEat[0].Count; ++k)
				{
					if (ketqua)
						break;
					if (ca3Card [j].Intersect (listOfCaCardEat [0] [k]).Count () > 0)
						continue;
					// xet tiep temp_lists_of_listcapham_card_eat thu 2 neu ton tai
					if (listOfCaCardEat.Count == 2)
					{
						for (int l = 0; l < listOfCaCardEat [1].Count; ++l)
						{
							if (ketqua)
								break;
							// With two eaten cards, the three groups (new, first eaten, second
							// eaten) must be pairwise disjoint.
							if (ca3Card [j].Intersect (listOfCaCardEat [1] [l]).Count () > 0 || listOfCaCardEat [0] [k].Intersect (listOfCaCardEat [1] [l]).Count () > 0)
								continue;
							ketqua = true;
						}
					}
					else
					{
						ketqua = true;
					}
				}
			}

			return ketqua;
		}

		private List<List<int>> GetPhom3La (int card, List<int> oList)
		{
			// Lists every three-card group card could form with the hand: the three runs with card
			// at the bottom, middle or top, and rank-group triples.
			List<int> lOfCards = new List<int>(oList);
			lOfCards.Sort ();
			List<List<int>> ketqua = new List<List<int>>();
			// check ca ghep doc
			if (lOfCards.Contains (card - 8) && lOfCards.Contains (card - 4))
			{
				List<int> temp = new List<int>();
				temp.Add (card - 8);
				temp.Add (card - 4);
				temp.Add (card);
				ketqua.Add (temp);
			}
			if (lOfCards.Contains (card - 4) && lOfCards.Contains (card + 4))
			{
				List<int> temp = new List<int>();
				temp.Add (card - 4);
				temp.Add (card);
				temp.Add (card + 4);
				ketqua.Add (temp);
			}
			if (lOfCards.Contains (card + 4) && lOfCards.Contains (card + 8))
			{
				List<int> temp = new List<int>();
				temp.Add (card);
				temp.Add (card + 4);
				temp.Add (card + 8);
				ketqua.Add (temp);
			}

			// check ca doc ngang
			int tempValue = (int)Math.Ceiling ((float)card / 4);
			int matchRecord = 0;
			List<int> matchList = new List<int> ();
			for (int i = 0; i < lOfCards.Count; ++i)
			{

				int tempCon = (int)Math.Ceiling ((float)lOfCards[i] / 4);
				if (lOfCards[i] != card && tempValue == tempCon)
				{
					matchRecord += 1;
					matchList.Add (lOfCards[i]);
				}
			}
			// Two other cards of the same rank group give one triple; three give the three triples
			// that contain card. Example: card 10 with 9 and 11 gives [10,9,11].
			if (matchRecord == 2)
			{
				List<int> temp = new List<int>();
				temp.Add (card);
				temp.Add (matchList [0]);
				temp.Add (matchList [1]);
				ketqua.Add (temp);
			}
			else if (matchRecord == 3)
			{
				List<int> temp = new List<int>();
				temp.Add (card);
				temp.Add (matchList [0]);
				temp.Add (matchList [1]);
				ketqua.Add (temp);
				
				temp = new List<int>();
				temp.Add (card);
				temp.Add (matchList [0]);
				temp.Add (matchList [2]);
				ketqua.Add (temp);
				
				temp = new List<int>();
				temp.Add (card);
				temp.Add (matchList [1]);
				temp.Add (matchList [2]);
				ketqua.Add (temp);
			}
			return ketqua;
		}

		public List<CardSend> GuiBaiNew (List<int> listCards)
		{
			// Plans which hand cards to send to flipped groups on the table. Two orderings are
			// tried: runs first then rank groups, and rank groups first then runs. The one with
			// fewer leftover points is returned, ties going to the second.
			List<int> listOfCards = new List<int> (listCards);
			listOfCards.Sort ();
			List<CardSend> sendList = new List<CardSend> ();
			List<int> conflictCards = new List<int> ();
			List<int> tempListCards = new List<int>(listOfCards);

			#region draw
			for (int i = 0; i < _totalPlayer; ++i)
			{
				// lay nguời chơi
				int playerIndex = GetPlayerIndex (i + 1);
				if (_players [playerIndex].CardFlip.Count == 0) // nếu nguời chơi ko có phỏm thì bỏ qua
					continue;
				
				for (int j = 0; j < _players [playerIndex].CardFlip.Count; ++j)
				{
					// sort cardflip
					_players [playerIndex].CardFlip [j].Sort ();
					// loai tru ca 3 doc card flip
					if (_players [playerIndex].CardFlip [j] [0] + 4 != _players [playerIndex].CardFlip [j] [1])
						continue;

					// kiem tra 3 doc
					List<int> temp3Doc = new List<int> ();
					// lay' danh sach card draw cùng nhóm
					for (int k = 0; k < tempListCards.Count; ++k)
					{
						if (tempListCards [k] % 4 == _players [playerIndex].CardFlip [j] [0] % 4)
						{
							temp3Doc.Add (tempListCards [k]);
						}
					}

					if (temp3Doc.Count == 0)
						continue;

					// Same-suit hand cards are merged with the run and sorted so extensions can be
					// found on either side. Example: run 9,13,17 and hand 5,21,29 gives
					// 5,9,13,17,21,29; 5 and 21 are sent, and 29 is not since 25 is missing.
					temp3Doc.AddRange (_players [playerIndex].CardFlip [j]);
					temp3Doc.Sort ();

					// tim xem card send nam tren hay duoi ca
					int tempCursor = temp3Doc.IndexOf (_players [playerIndex].CardFlip [j] [0]);
					while(tempCursor > 0 && temp3Doc [tempCursor - 1] + 4 == temp3Doc [tempCursor])
					{
						CardSend newCard = new CardSend (temp3Doc [tempCursor - 1], _players [playerIndex].NoPlayer, j);
						sendList.Add (newCard);
						tempListCards.Remove (temp3Doc [tempCursor - 1]);
						tempCursor -= 1;
					}

					tempCursor = temp3Doc.IndexOf (_players [playerIndex].CardFlip [j] [_players [playerIndex].CardFlip [j].Count - 1]);
					while(tempCursor < (temp3Doc.Count - 1) && temp3Doc [tempCursor + 1] - 4 == temp3Doc [tempCursor])
					{
						CardSend newCard = new CardSend (temp3Doc [tempCursor + 1], _players [playerIndex].NoPlayer, j);
						sendList.Add (newCard);
						tempListCards.Remove (temp3Doc [tempCursor + 1]);
						tempCursor += 1;
					}
				}
			}
	
			for (int i = 0; i < _totalPlayer; ++i)
			{
				// lay nguời chơi
				int playerIndex = GetPlayerIndex (i + 1);
				if (_players [playerIndex].CardFlip.Count == 0) // nếu nguời chơi ko có phỏm thì bỏ qua
					continue;
				
				for (int j = 0; j < _players [playerIndex].CardFlip.Count; ++j)
				{
					if (_players [playerIndex].CardFlip.Count >= 4)
						continue;
					// sort cardflip
					_players [playerIndex].CardFlip [j].Sort ();
					// loai tru ca 3 doc card flip
					if (_players [playerIndex].CardFlip [j] [0] + 4 == _players [playerIndex].CardFlip [j] [1])
						continue;
					// kiem tra 3 doc
					for (int k = 0; k < tempListCards.Count; ++k)
					{
						// A hand card with the same rank group as a set's first card can be sent
						// to that set.
						if (CheckPair (tempListCards [k], _players [playerIndex].CardFlip [j] [0]) == PairType.CA_NGANG)
						{
							CardSend newCard = new CardSend (tempListCards [k], _players [playerIndex].NoPlayer, j);
							sendList.Add (newCard);
							tempListCards.RemoveAt (k);
							k -= 1;
						}
					}
				}
			}
			conflictCards.AddRange (tempListCards);
			#endregion draw
			
			#region 2 La
			List<CardSend> send2LaList = new List<CardSend> ();
			List<int> no2La = new List<int> ();
			
			#region draw
			tempListCards = new List<int>(listOfCards);
			for (int i = 0; i < _totalPlayer; ++i)
			{
				// lay nguời chơi
				int playerIndex = GetPlayerIndex (i + 1);
				if (_players [playerIndex].CardFlip.Count == 0) // nếu nguời chơi ko có phỏm thì bỏ qua
					continue;
				
				for (int j = 0; j < _players [playerIndex].CardFlip.Count; ++j)
				{
					if (_players [playerIndex].CardFlip.Count >= 4)
						continue;
					// sort cardflip
					_players [playerIndex].CardFlip [j].Sort ();
					// loai tru ca 3 doc card flip
					if (_players [playerIndex].CardFlip [j] [0] + 4 == _players [playerIndex].CardFlip [j] [1])
						continue;

					// kiem tra 3 doc
					for (int k = 0; k < tempListCards.Count; ++k)
					{
						if (CheckPair (tempListCards [k], _players [playerIndex].CardFlip [j] [0]) == PairType.CA_NGANG)
						{
							CardSend newCard = new CardSend (tempListCards [k], _players [playerIndex].NoPlayer, j);
							send2LaList.Add (newCard);
							tempListCards.RemoveAt (k);
							k -= 1;
						}
					}
				}
			}
			
			for (int i = 0; i < _totalPlayer; ++i)
			{
				// lay nguời chơi
				int playerIndex = GetPlayerIndex (i + 1);
				if (_players [playerIndex].CardFlip.Count == 0) // nếu nguời chơi ko có phỏm thì bỏ qua
					continue;
				
				for (int j = 0; j < _players [playerIndex].CardFlip.Count; ++j)
				{
					// sort cardflip
					_players [playerIndex].CardFlip [j].Sort ();
					// loai tru ca 3 doc card flip
					if (_players [playerIndex].CardFlip [j] [0] + 4 != _players [playerIndex].CardFlip [j] [1])
						continue;

					// kiem tra 3 doc
					List<int> temp3Doc = new List<int> ();
					// lay' danh sach card draw cùng nhóm
					for (int k = 0; k < tempListCards.Count; ++k)
					{
						if (tempListCards [k] % 4 == _players [playerIndex].CardFlip [j] [0] % 4)
						{
							temp3Doc.Add (tempListCards [k]);
						}
					}

					if (temp3Doc.Count == 0)
						continue;

					temp3Doc.AddRange (_players [playerIndex].CardFlip [j]);
					temp3Doc.Sort ();

					// tim xem card send nam tren hay duoi ca
					int tempCursor = temp3Doc.IndexOf (_players [playerIndex].CardFlip [j] [0]);
					while(tempCursor > 0 && temp3Doc [tempCursor - 1] + 4 == temp3Doc [tempCursor])
					{
						CardSend newCard = new CardSend (temp3Doc [tempCursor - 1], _players [playerIndex].NoPlayer, j);
						send2LaList.Add (newCard);
						tempListCards.Remove (temp3Doc [tempCursor - 1]);
						tempCursor -= 1;
					}

					tempCursor = temp3Doc.IndexOf (_players [playerIndex].CardFlip [j] [_players [playerIndex].CardFlip [j].Count - 1]);
					while(tempCursor < (temp3Doc.Count - 1) && temp3Doc [tempCursor + 1] - 4 == temp3Doc [tempCursor])
					{
						CardSend newCard = new CardSend (temp3Doc [tempCursor + 1], _players [playerIndex].NoPlayer, j);
						send2LaList.Add (newCard);
						tempListCards.Remove (temp3Doc [tempCursor + 1]);
						tempCursor += 1;
					}
				}
			}

			no2La.AddRange (tempListCards);
			#endregion draw

			// Leftover points are Ceiling(sum/4). Example: leftovers 3 and 10 sum to 13, giving 4.
			int sendpoint = (int)Math.Ceiling ((float)conflictCards.Sum () / 4);
			int nosendpoint = (int)Math.Ceiling ((float)no2La.Sum () / 4);
			// The second ordering wins ties.
			if (nosendpoint <= sendpoint)
			{
				return send2LaList;
			}
			#endregion 2 La

			return sendList;
		}

		public List<CardSend> GuiBai (List<int> listCards)
		{
			// Earlier send planner, similar to GuiBaiNew. It works on copies of the flipped
			// groups, so the players' CardFlip lists are not reordered.
			List<int> listOfCards = new List<int> (listCards);
			listOfCards.Sort ();
			List<List<int>> twolaList = new List<List<int>>();
			List<CardSend> oneLaList = new List<CardSend>();
			List<int> oneLaList_NoSend = new List<int>();
			List<CardSend> twoLaList = new List<CardSend>();
			List<int> twoLaList_NoSend = new List<int>();
			// save card of player
			List<List<List<int>>> flipsList = new List<List<List<int>>>();
			for (int i = 0; i < _totalPlayer; ++i)
			{
				int playerIndex = GetPlayerIndex (i);
				flipsList.Add(_players[playerIndex].CardFlip.Select(flip => new List<int>(flip)).ToList());
			}

			#region gui 1 la
			List<int> noSend = new List<int>(listOfCards);

			// lay` list 2 la ca doc
			twolaList = GetCaDoc2La(noSend);

			for (int i = 0; i < _totalPlayer; ++i)
			{
				int playerIndex = GetPlayerIndex (i);
				if (flipsList[playerIndex].Count == 0)
					continue;
				
				for (int j = 0; j < flipsList[playerIndex].Count; ++j)
				{
					flipsList[playerIndex][j].Sort();
					if (flipsList[playerIndex][j][0] + 4 != flipsList[playerIndex][j][1])
						continue;
					
					for (int k = 0; k < twolaList.Count; ++k)
					{
						// Two-card runs from GetCaDoc2La are attached to a run group when they sit
						// just above its top card or just below its bottom card.
						if (twolaList[k][0] - 4 == flipsList[playerIndex][j][flipsList[playerIndex][j].Count - 1] ||
						    twolaList[k][1] + 4 == flipsList[playerIndex][j][0])
						{
							flipsList[playerIndex][j].AddRange(twolaList[k]);
							flipsList[playerIndex][j].Sort();
							
							CardSend cardsend = new CardSend(twolaList[k][0], _players[playerIndex].NoPlayer, j);
							oneLaList.Add (cardsend);
							cardsend = new CardSend(twolaList[k][1], _players[playerIndex].NoPlayer, j);
							oneLaList.Add (cardsend);
							
							
							noSend.Remove (twolaList[k][0] );
							noSend.Remove (twolaList[k][1] );
							twolaList.Remove(twolaList[k]);
							k -= 1;
						}
					}
				}
			}
			
			for (int i = 0; i < _totalPlayer; ++i)
			{
				if (flipsList[i].Count == 0)
					continue;

				for (int j = 0; j < flipsList[i].Count; ++j)
				{
					flipsList[i][j].Sort();
					if (flipsList[i][j][0] + 4 == flipsList[i][j][1])
						continue;
					for (int k = 0; k < noSend.Count; ++k)
					{
						if (CheckPair (noSend[k], flipsList[i][j][0]) == PairType.CA_NGANG)
						{
							flipsList[i][j].Add (noSend [k]);
							CardSend cardsend = new CardSend(noSend[k], _players[i].NoPlayer, j);
							oneLaList.Add (cardsend);
							noSend.RemoveAt(k);
							k -= 1;
						}
					}
				}
			}
			
			for (int i = 0; i < _totalPlayer; ++i)
			{
				if (flipsList[i].Count == 0)
					continue;
				
				for (int j = 0; j < flipsList[i].Count; ++j)
				{
					// loai tru ca 3 doc
					flipsList[i][j].Sort();
					if (flipsList[i][j][0] + 4 != flipsList[i][j][1])
						continue;
					
					for (int k = 0; k < noSend.Count; ++k)
					{
						if (noSend[k] + 4 == flipsList[i][j][0] || noSend[k] - 4 == flipsList[i][j][flipsList[i][j].Count - 1])
						{
							flipsList[i][j].Add(noSend[k]);
							flipsList[i][j].Sort();
							
							CardSend cardsend = new CardSend(noSend[k], _players[i].NoPlayer, j);
							oneLaList.Add (cardsend);

							noSend.RemoveAt (k);
							k -= 1;
						}
					}
				}
			}
			
			oneLaList_NoSend.AddRange(noSend);
			#endregion gui 1 la

			#region gui 2 la
			// 2la
			noSend = new List<int>(listOfCards);
			flipsList.Clear ();
			for (int i = 0; i < _totalPlayer; ++i)
			{
				flipsList.Add(_players[i].CardFlip.Select(flip => new List<int>(flip)).ToList());
			}
			for (int i = 0; i < _totalPlayer; ++i)
			{
				if (flipsList[i].Count == 0)
					continue;
				
				for (int j = 0; j < flipsList[i].Count; ++j)
				{
					flipsList[i][j].Sort();
					if (flipsList[i][j][0] + 4 == flipsList[i][j][1])
						continue;
					for (int k = 0; k < noSend.Count; ++k)
					{
						if (CheckPair (noSend[k], flipsList[i][j][0]) == PairType.CA_NGANG)
						{
							flipsList[i][j].Add (noSend [k]);
							CardSend cardsend = new CardSend(noSend[k], _players[i].NoPlayer, j);
							twoLaList.Add (cardsend);
							noSend.RemoveAt(k);
							k -= 1;
						}
					}
				}
			}
			
			twolaList = GetCaDoc2La(noSend);
			for (int i = 0; i < _totalPlayer; ++i)
			{
				if (flipsList[i].Count == 0)
					continue;

				for (int j = 0; j < flipsList[i].Count; ++j)
				{
					flipsList[i][j].Sort();
					if (flipsList[i][j][0] + 4 != flipsList[i][j][1])
						continue;
					
					for (int k = 0; k < twolaList.Count; ++k)
					{
						if (twolaList[k][0] - 4 == flipsList[i][j][flipsList[i][j].Count - 1] ||
						    twolaList[k][1] + 4 == flipsList[i][j][0])
						{
							flipsList[i][j].AddRange(twolaList[k]);
							flipsList[i][j].Sort();
							
							CardSend cardsend = new CardSend(twolaList[k][0], _players[i].NoPlayer, j);
							twoLaList.Add (cardsend);
							cardsend = new CardSend(twolaList[k][1], _players[i].NoPlayer, j);
							twoLaList.Add (cardsend);
							
							
							noSend.Remove (twolaList[k][0] );
							noSend.Remove (twolaList[k][1] );
							twolaList.Remove(twolaList[k]);
							k -= 1;
						}
					}
				}
			}
			
			for (int i = 0; i < _totalPlayer; ++i)
			{
				if (flipsList[i].Count == 0)
					continue;
				
				for (int j = 0; j < flipsList[i].Count; ++j)
				{
					// loai tru ca 3 doc
					flipsList[i][j].Sort();
					if (flipsList[i][j][0] + 4 != flipsList[i][j][1])
						continue;
					
					for (int k = 0; k < noSend.Count; ++k)
					{
						if (noSend[k] + 4 == flipsList[i][j][0] || noSend[k] - 4 == flipsList[i][j][flipsList[i][j].Count - 1])
						{
							flipsList[i][j].Add(noSend[k]);
							flipsList[i][j].Sort();
							
							CardSend cardsend = new CardSend(noSend[k], _players[i].NoPlayer, j);
							twoLaList.Add (cardsend);
							
							noSend.RemoveAt (k);
							k -= 1;
						}
					}
				}
			}
			
			twoLaList_NoSend.AddRange(noSend);

			// Leftover points compare the two orderings; the second wins ties.
			int sendpoint = (int)Math.Ceiling ((float)oneLaList_NoSend.Sum () / 4);
			int nosendpoint = (int)Math.Ceiling ((float)twoLaList_NoSend.Sum () / 4);
			if (nosendpoint <= sendpoint)
			{
				return twoLaList;
			}
			#endregion gui 2 la
			return oneLaList;
		}

		public List<CardSend> GetCardFlipsToSend (int card) 
		{
			// Lists every flipped group that a single card could join: run groups at either end,
			// set groups with the same rank group as their first card.
			List<CardSend> listSend = new List<CardSend>();
			for (int i = 0; i < _totalPlayer; ++i)
			{
				for (int j = 0; j < _players[i].CardFlip.Count; ++j)
				{
					if (_players[i].CardFlip[j][0] + 4 == _players[i].CardFlip[j][1])
					{
						if (card + 4 == _players[i].CardFlip[j][0] || card - 4 == _players[i].CardFlip[j][_players[i].CardFlip[j].Count - 1])
						{
							CardSend cs= new CardSend (card, _players [i].NoPlayer, j);
							listSend.Add(cs);
						}
					}
					else if (CheckPair (card, _players [i].CardFlip [j] [0]) == PairType.CA_NGANG)
					{
						CardSend cs= new CardSend (card, _players [i].NoPlayer, j);
						listSend.Add(cs);
					}
				}
			}
			return listSend;
		}

		private List<List<int>> GetCaDoc2La (List<int> LL)
		{
			// Splits the cards by suit class and pairs neighbours exactly 4 apart without reuse.
			// Example: 1,5,9 gives [1,5] and leaves 9. It expects ascending input within each
			// class.
			List<List<int>> kq = new List<List<int>>();
			List<int> nhom0 = new List<int>();
			List<int> nhom1 = new List<int>();
			List<int> nhom2 = new List<int>();
			List<int> nhom3 = new List<int>();
			int j = LL.Count;
			for (int i = 0; i < j; ++i)
			{
				if (LL[i] % 4 == 0)
				{
					nhom0.Add(LL[i]);
				}
				else if (LL[i] % 4 == 1)
				{
					nhom1.Add(LL[i]);
				}
				else if (LL[i] % 4 == 2)
				{
					nhom2.Add(LL[i]);
				}
				else
				{
					nhom3.Add(LL[i]);
				}
			}
			List<List<int>> tempkq = new List<List<int>>();
			tempkq.Add(nhom0);
			tempkq.Add(nhom1);
			tempkq.Add(nhom2);
			tempkq.Add(nhom3);
			for (int i = 0; i < tempkq.Count; ++i)
			{
				if (tempkq[i].Count < 2)
					continue;
				for (int k = 0; k < tempkq[i].Count - 1; ++k)
				{
					if (tempkq[i][k] + 4 == tempkq[i][k + 1])
					{
						kq.Add (new List<int>(){tempkq[i][k], tempkq[i][k + 1]});
						++k;
					}
				}
			}
			return kq;
		}

		/// <summary>
		/// check kha nang` ha bai`
		/// </summary>
		/// <returns>0: KO co che bai, -1: co thể` che, -2: ko the~ ha bai</returns>
		public int CanThrowCard(int cardInAction)
		{
			// check kha nang che bai
			if (_players [0].CardEat.Count == 0)
				return 0;
			
			// Pending eaten cards are those not yet inside a flipped group; with none, throwing is
			// unrestricted and 0 is returned.
			List<int> removeList = new List<int> (_players [0].CardEat);
			for (int i = 0; i < _players [0].CardFlip.Count; ++i)
			{
				removeList = removeList.Except (_players [0].CardFlip[i]).ToList ();
			}
			if (removeList.Count == 0)
				return 0;
			
			// check dieu kien ha
			if (_players [0].CardThrow.Count == 3)
				return -2;
			
			// check 2 la
			List<int> temp = new List<int>(_players[0].CardInHand);
			temp.Remove (cardInAction);
			List<CardSort> checkList = XepCacPhom (temp, removeList);
			// Throwing is simulated: the hand without the card is arranged with the pending eaten
			// cards as constraints, and a remaining group in the best arrangement means the throw
			// is allowed.
			if (checkList [checkList.Count - 1].Phom.Count > 0)
				return 0;
			return -1;
		}
		
		/// <summary>
		/// check kha nang ha bai
		/// </summary>
		/// <returns>0: KO co che bai, -1: co thể` che, -2: ko the~ ha bai</returns>
		public int CanSendCard(int cardInAction)
		{
			// Same check as CanThrowCard, but the -2 case applies before three throws instead of
			// at three.
			if (_players [0].CardThrow.Count < 3)
				return -2;
			
			// check kha nang che bai
			if (_players [0].CardEat.Count == 0)
				return 0;
			
			List<int> removeList = new List<int> (_players [0].CardEat);
			for (int i = 0; i < _players [0].CardFlip.Count; ++i)
			{
				removeList = removeList.Except (_players [0].CardFlip[i]).ToList ();
			}
			if (removeList.Count == 0)
				return 0;

			List<int> temp = new List<int>(_players[0].CardInHand);
			temp.Remove (cardInAction);
			List<CardSort> checkList = XepCacPhom (temp, removeList);
			if (checkList [checkList.Count - 1].Phom.Count > 0)
				return 0;
			return -1;
		}

		private int SetPlayerIndex (int curNoPlayer, int totalPlayer)
		{
			// Offset of a seat from the local seat, wrapped by totalPlayer. Example: _noPlayer 3,
			// seat 1, total 4 gives -2 + 4 = slot 2.
			int playerIndex = curNoPlayer - _noPlayer;
			if (playerIndex < 0)
			{
				playerIndex += totalPlayer;
			}
			return playerIndex;
		}

		public int GetPlayerIndex (int curNoPlayer)
		{
			// Returns -1 when no slot holds that seat number.
			for (int i = 0; i < _players.Length; ++i)
			{
				if (_players[i].NoPlayer == curNoPlayer)
					return i;
			}
			return -1;
		}

		public int GetPlayerIndex (string userName)
		{
			for (int i = 0; i < _players.Length; ++i)
			{
				if (_players[i].UserName == userName)
					return i;
			}
			return -1;
		}

		private void ShowCashAffect (int playerIndex, string messageAffect, double cashAffect)
		{
			// A positive change with a message shows WIN at round end and EARN_CASH otherwise; a
			// zero or negative change shows LOSE for the local user and NOTHING for others. An
			// empty message skips the label but still animates the amount.
			if (cashAffect > 0)
			{
				if (messageAffect.Length > 0)
				{
					if (_gameState == GameState.KET_THUC)
					{
						_players[playerIndex].ShowAffect (messageAffect, PlayerAffectType.WIN);
					}
					else
					{
						_players[playerIndex].ShowAffect (messageAffect, PlayerAffectType.EARN_CASH);
					}
				}
			}
			else if (messageAffect.Length > 0)
			{
				if (playerIndex == 0)
				{
					_players[playerIndex].ShowAffect (messageAffect, PlayerAffectType.LOSE);
				}
				else
				{
					_players[playerIndex].ShowAffect (messageAffect, PlayerAffectType.NOTHING);
				}
			}
			_players[playerIndex].ShowCashAffect (cashAffect);
		}

		private IEnumerator PlayerEarnExp (SFSObject pars)
		{
			double exp = pars.GetDouble ("expEarn");
			// Zero or negative experience shows nothing.
			if (exp <= 0)
				yield break;
			
			yield return new WaitForSeconds (1f);
			GameObject go = (GameObject)Instantiate (Resources.Load ("Prefaps/GameEffect/GameExp"));
			go.GetComponent<Text> ().text = string.Format ("+{0:N0} exp", exp);
			go.transform.position = Commons.CenterPosOfRectTransform (_players [0].GetComponent<RectTransform> ());
			GameObject messageManager = GameObject.FindGameObjectWithTag ("MessageManager");
			go.transform.SetParent (messageManager.transform);
			// The label starts 10 units above the local slot's centre and floats 40 units higher
			// over two seconds.
			go.transform.localPosition = new Vector3 (go.transform.localPosition.x, go.transform.localPosition.y + 10f);
			Vector3 newPos = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y + 40f);
			go.transform.localScale = new Vector3 (1f, 1f, 1f);
			StartCoroutine (Commons.MoveObjectToLocalPos (go, newPos, new Vector3 (1f, 1f), 2f, true, true, 1f));

			bool isLevelUp = pars.GetBool ("isLevelUp");
			if (!isLevelUp)
				yield break;
			
			yield return new WaitForSeconds (1f);
			StartCoroutine (Commons.TextFallDown ("LEVEL UP", Commons.CenterPosOfRectTransform (_players [0].GetComponent<RectTransform> ()), new Vector3 (1.5f, 1.5f), 1f, true, true));
			yield return new WaitForSeconds (1.5f);
			// After a level up, the accompanying cash change is shown and the balance updated.
			ShowCashAffect (0, string.Empty, pars.GetDouble ("userCashAffect"));
			_players [0].UserCash = pars.GetDouble ("userCash");
		}

		public void ShowModal(string msg)
		{
			modalPanel.Show (msg, string.Empty, true, "OK", null);
		}

		private IEnumerator WaitPlayer ()
		{
			// Cycles zero to three trailing dots every 0.2 s while waiting for players. count2
			// starts at -1, so the first few checks pass on consecutive frames until it catches up
			// with the elapsed time.
			int dot = 0;
			float count1 = 0f;
			float count2 = -1f;
			string str = "Chờ thêm người để chơi";

			while (_gameState == GameState.CHO_THEM_NGUOI)
			{
				count1 += Time.deltaTime;
				if (count2 + .2f < count1)
				{
					count2 += .2f;
					dot++;
					if (dot > 3)
						dot = 0;
					if (dot == 0)
						str = "Chờ thêm người để chơi";
					else
						str += ".";
					_txtWaitPlayer.text = str;
				}
				yield return null;
			}
			// The text is cleared once the state leaves CHO_THEM_NGUOI.
			_txtWaitPlayer.text = string.Empty;
		}
		private void PublicMessage (string msg)
		{
			// Public messages appear near the top centre for three seconds.
			Vector3 pos = new Vector3 (0f, 4f);
			StartCoroutine (Commons.ShowMessage (msg, pos, 3f));
		}

		#region regleave
		private void RegLeaveOk_OnClick ()
		{
			// Each confirmation toggles the registration, so the same dialog both registers and
			// cancels.
			regLeave = !regLeave;
			string msg = "Đăng ký rời bàn thành công";
			if (!regLeave)
				msg = "Hủy đăng ký rời bàn thành công";
			PublicMessage (msg);
		}
		
		/// <summary>
		/// Cancelling the dialog leaves the registration unchanged.
		/// </summary>
		private void RegLeaveCancel_OnClick ()
		{
		}
		#endregion
	}
}
