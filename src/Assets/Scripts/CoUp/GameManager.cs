/*
 * Runs one table of the board game on the client: it joins the current SmartFox room, turns server
 * extension responses into board, player-panel and button changes, and sends the local player's
 * requests back. A full `GAME_STATE` snapshot is applied at once by LoadCurrentGame. Every other
 * extension command goes into a FIFO queue that DoQueueCommand drains one command per step, but
 * only after that snapshot has loaded. Turn and game clocks run down locally in Update between
 * server messages, and `BanCo` statics (`playPhe`, `curPhe`) decide which of the two player slots
 * each side is drawn in. Board coordinates are mirrored when the local player plays `DEN`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using Sfs2X.Entities;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

namespace Syrevia.CoUp
{
	public class GameManager : MonoBehaviour
	{

		public GameObject _board;
		public GameObject _boardCanMove;

		public GameObject _btnReady;
		public Button _btnXinHoa;
		public Button _btnXinThua;

		public Text _txtWaitPlayer;
		public Text _txtTableName;

		public Animator _animator;
	
		public GameObject _playerChatAnim;

		public OnlineGift onlineGift;

		private Sfs2X.SmartFox sfs;
		private ModalPanel modalPanel;
	
		/// <summary>
		/// Two seat panels. Slot 0 is the local player's side, or `DO` when the local user only
		/// watches (`BanCo.playPhe` is `KHONG_CO`). Slot 1 is the other side.
		/// </summary>
		public Player[] _players;

		public GameState _gameState;
	
		/// <summary>
		/// Waiting time received in the game snapshot and passed to each seat in
		/// SetPlayerExtraInfo.
		/// </summary>
		public float _timeWaiting;
		/// <summary>
		/// Stays false while a snapshot is being applied, so queued commands cannot run against a
		/// half-built board.
		/// </summary>
		private bool isLoadGameDone = false;

		/// <summary>
		/// The last coroutine started for a queued command; DoQueueCommand waits on it before
		/// starting the next one.
		/// </summary>
		private Coroutine eventProcess;
	
		public bool _isBoardClear = false;

		/// <summary>
		/// Commands received while a snapshot is pending or another command is running, kept in
		/// arrival order.
		/// </summary>
		private List<QueueEvent> eventList;
		private string currencyCode;

		/// <summary>
		/// Set by confirming the leave prompt during play; when the server next moves the table to
		/// waiting, the client leaves instead of staying.
		/// </summary>
		private bool regLeave = false;

		void Awake()
		{
			// Keeps the frame loop, and so the timers and FixedUpdate event pumping, running while
			// the app is not focused.
			Application.runInBackground = true;
			isLoadGameDone = false;

			Waiting.Start();

			// Without an initialised connection there is no room to read, so the scene returns to
			// login before any listener or room variable is touched.
			if (Scripts.Network.ConnectionManager.IsInitialized)
				sfs = Scripts.Network.ConnectionManager.Connection;
			else
			{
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

			// The queue must exist before the listeners can fire; they only fire from
			// ProcessEvents in FixedUpdate, after Awake returns.
			eventList = new List<QueueEvent>();
			StartCoroutine(DoQueueCommand());

			// Every seat shows amounts in the room's currency, read once here from the joined
			// room's variables.
			currencyCode = ((UserVariable)sfs.LastJoinedRoom.GetVariable("currencyCode")).GetStringValue();
			for (int i = 0; i < _players.Length; i++)
			{
				_players[i].CurrencyCode = currencyCode;
			}

			modalPanel = ModalPanel.Instance();
			modalPanel.isCanvasOverlay = true;

			InviteManager inviteManager = GameObject.FindGameObjectWithTag("InviteManager").GetComponent<InviteManager>();
			inviteManager.GameName = Utility.Config.SFS_ZONE_CO_UP;

			GetUserInfoInGame userInfoInGame = GameObject.FindGameObjectWithTag("UserInfoInGame").GetComponent<GetUserInfoInGame>();
			userInfoInGame.GameName = Utility.Config.SFS_ZONE_CO_UP;

			// Runs a frame later, once layout has sized the board rectangles.
			StartCoroutine(ScaleBoard());

			BanCo.Init(_board.transform, _boardCanMove.transform);
        
			// Must come last: it asks the server for this room's state once everything that
			// handles the reply is set up.
			PlayerEnterRoom();
		}

		/// <summary>
		/// Counts down the clock of the side to move. A `TimeTurn` of -1 marks a stopped clock; the
		/// server sets real values on start, move and reconnect.
		/// </summary>
		void Update()
		{
			if (_gameState != GameState.DANG_CHOI)
			{
				return;
			}

			int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);
			if (_players[curPlayerIndex].TimeTurn == -1f)
			{
				return;
			}

			// Small overshoots below zero are clamped to 0. For example, 0.01 minus a 0.02 frame
			// gives -0.01, which becomes 0 on the next frame. For the opponent the value then
			// stays pinned near zero until the server's next move message resets it.
			if (_players[curPlayerIndex].TimeTurn <= 0f && _players[curPlayerIndex].TimeTurn > -1f)
			{
				_players[curPlayerIndex].TimeTurn = 0f;
			}

			// Only the local player's own clock triggers a resignation. Setting it to -1 first
			// makes the `PLAYER_XIN_THUA` request go out a single time.
			if (BanCo.curPhe == BanCo.playPhe)
			{
				if (_players[curPlayerIndex].TimeTurn == 0f)
				{
					_players[curPlayerIndex].TimeTurn = -1f;
					PlayerChiuThua();
					return;
				}
			}

			_players[curPlayerIndex].TimeTurn -= Time.deltaTime;
			_players[curPlayerIndex].TimePlay -= Time.deltaTime;
		}

		void FixedUpdate()
		{
			// SmartFox callbacks are dispatched here, so every listener in this class runs on the
			// Unity main thread during FixedUpdate.
			if (sfs != null)
				sfs.ProcessEvents();
		}

		/// <summary>
		/// Routes each extension response. Responses with a false `status` are dropped entirely,
		/// including snapshots. Notices and snapshots are handled at once; everything else is
		/// queued.
		/// </summary>
		private void ResponseReceived(BaseEvent evt)
		{
			// Any response hides the busy indicator, including one started by a connection retry.
			Waiting.Stop();

			string cmd = (string)evt.Params["cmd"];
			SFSObject pars = (SFSObject)evt.Params["params"];

			if (!pars.GetBool("status"))
			{
				return;
			}

			//show modal
			if (cmd == "SYREVIA_MESSAGE")
			{

				string headerText = pars.GetUtfString("title");
				string bodyText = pars.GetUtfString("message");

				modalPanel.Show(bodyText, headerText, false, "Đóng", null);
			}
			else if (cmd == "GAME_STATE")
			{
				// A snapshot bypasses the queue because it is what unlocks the queue.
				LoadCurrentGame(pars);
			}
			else
			{
				QueueEvent qEvt = new QueueEvent(cmd, pars);
				eventList.Add(qEvt);
			}
		}

		void OnConnectionLost(BaseEvent evt)
		{
			// Listeners are removed before the scene changes, so no SmartFox callback reaches this
			// destroyed object.
			reset();
			SceneManager.LoadScene("Login");
		}

		void OnConnectionResume(BaseEvent evt)
		{
			// After a resume the client asks for a fresh snapshot, which LoadCurrentGame applies
			// over the current view.
			sfs.Send(new ExtensionRequest("GAME_STATE", new SFSObject(), sfs.LastJoinedRoom));
		}

		void OnConnectionRetry(BaseEvent evt)
		{
			Waiting.Start();
		}

		/// <summary>
		/// Chat from a user seated in slot 0 or 1 is shown at that seat. An icon message fires the
		/// animator trigger named by the message text; plain text appears as a bubble for 2
		/// seconds. Messages from anyone else go to the general message area.
		/// </summary>
		private void OnPublicMessage(BaseEvent evt)
		{
			User sender = (User)evt.Params["sender"];
			string message = (string)evt.Params["message"];
			SFSObject data = (SFSObject)evt.Params["data"];

			bool isIcon = data.GetBool("isIcon");

			int index = GetPlayerIndex(sender.Name);

			if (index < 0)
			{
				PublicMessage(message);
				return;
			}

			if (isIcon)
			{
				_playerChatAnim.transform.GetChild(index).position = Commons.CenterPosOfRectTransform(_players[index].imgAvatar.GetComponent<RectTransform>());

				_playerChatAnim.transform.GetChild(index).GetComponent<Animator>().SetTrigger(message);
			}
			else
			{
				StartCoroutine(Commons.ShowChat(message, _players[index].gameObject, 2f));
			}
		}

		/// <summary>
		/// Only when the local user already holds slot 0 and slot 1 is empty does a newcomer fill
		/// slot 1. The newcomer gets side `KHONG_CO` and time 0 until `GAME_WAITING` assigns real
		/// sides.
		/// </summary>
		void OnUserEnterRoom(BaseEvent evt)
		{
			if (_players[0].UserName == sfs.MySelf.Name)
			{
				if (_players[1].IsActive() == false)
				{
					User user = (User)evt.Params["user"];

					_players[1].SetActive(true);

					_players[1].SetPlayerInfo(user, false);
					_players[1].SetPlayerExtraInfo(ePhe.KHONG_CO, 0);
				}
			}
		}

		void OnUserExitRoom(BaseEvent evt)
		{
			User user = (User)evt.Params["user"];
			if (user != sfs.MySelf)
			{
				// During play a departing user's panel is kept; outside play the matching slot is
				// vacated.
				if (_gameState != GameState.DANG_CHOI)
				{
					if (_players[0].UserName == user.Name)
					{
						_players[0].Leave();
					}
					else if (_players[1].UserName == user.Name)
					{
						_players[1].Leave();
					}
				}
			}
			else
			{
				// The local user has left the room from the server's side, so the scene must be
				// left as well.
				StartCoroutine(ForceLeaveRoom());
			}
		}

		private void reset()
		{
			sfs.RemoveAllEventListeners();
		}

		/// <summary>
		/// Never exits while the object lives. Each pass starts at most one command and removes it
		/// from the head of the list. Because DoCommand yields once, each command takes at least
		/// one frame before the next begins.
		/// </summary>
		IEnumerator DoQueueCommand()
		{
			while (true)
			{
				if (eventList.Count > 0 && isLoadGameDone == true)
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
		/// Most handlers run synchronously before the single yield. `PLAYER_EARN_EXP` runs as its
		/// own coroutine, so its delays do not hold up the queue. Unknown commands are ignored.
		/// </summary>
		IEnumerator DoCommand(string cmd, SFSObject pars)
		{
			switch (cmd)
			{
				case "PLAYER_MOVE":
					PlayerMove(pars);
					break;
				case "PLAYER_XIN_HOA":
					PlayerXinHoa();
					break;
				case "PLAYER_TU_CHOI_HOA":
					PlayerTuChoiHoa();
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
				case "GAME_FINISH":
					GameFinished(pars);
					break;
				case "PLAYER_READY":
					PlayerReady(pars);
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
                    UserFriends.AddFriendRequest(pars.GetUtfString("userId"), pars.GetUtfString("username"), pars.GetUtfString("displayName"), pars.GetFloat("star"), pars.GetUtfString("avatar"), pars.GetInt("state"));
					break;
				case "USER_RELATIONSHIP_UPDATE":
                    UserFriends.ChangeUserRelation(pars.GetUtfString("userId"), pars.GetInt("action"));
					break;
			}
			yield return null;
		}

		private void PlayerEnterRoom()
		{
			sfs.Send(new ExtensionRequest("PLAYER_ENTER_ROOM", new SFSObject(), sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Rebuilds the whole table from a snapshot: title, clocks, seats, pieces on the board,
		/// captured pieces and buttons, depending on `gameState`.
		/// </summary>
		private void LoadCurrentGame(SFSObject pars)
		{
			isLoadGameDone = false;

			bool isNhanh = ((UserVariable)sfs.LastJoinedRoom.GetVariable("Nhanh")).GetBoolValue();
			if (isNhanh)
			{
				// The title includes the room id and the stake formatted with group separators for
				// the current culture; for example room 12 with a stake of 5000 shows B12 and
				// 5,000 under an en-US culture.
				_txtTableName.text = string.Format("Cờ úp - B{0} - Nhanh - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
			}
			else
			{
				_txtTableName.text = string.Format("Cờ úp - B{0} - Chậm - cược {1:N0}", sfs.LastJoinedRoom.Id, pars.GetDouble("gameCash"));
			}

			_timeWaiting = pars.GetFloat("timeWaiting");
			_gameState = (GameState)pars.GetInt("gameState");

            ChatManager chatManager = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            chatManager.SetQuickChatList(pars.GetUtfStringArray("quickChatList").ToList());

			QuickSMS.number = pars.GetUtfString("smsNumber");
			QuickSMS.content = pars.GetUtfString("smsContent");

			// Sides are set before any seat is placed, because SetPlayerIndex and GetPlayerIndex
			// map sides to slots through `playPhe`.
			BanCo.playPhe = (ePhe)pars.GetInt("phe");
			BanCo.curPhe = (ePhe)pars.GetInt("curPhe");

			ISFSArray playerInGame = pars.GetSFSArray("playerInGame");
			for (int i = 0; i < playerInGame.Count; i++)
			{
				ISFSObject player = playerInGame.GetSFSObject(i);

				ePhe phe = (ePhe)player.GetInt("phe");
				int pindex = SetPlayerIndex(phe);
			
				_players[pindex].SetActive(true);
				_players[pindex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"), player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), player.GetBool("isReady"));
				_players[pindex].SetPlayerExtraInfo(phe, _timeWaiting);
			}

			if (_gameState == GameState.DANG_CHOI)
			{
				// The server sends clocks per colour. When slot 0 holds `DEN`, the `Do` clock goes
				// to slot 1, and otherwise the reverse.
				if (_players[0].Phe == ePhe.DEN)
				{
					_players[1].TimePlay = pars.GetFloat("timeRemainDo");
					_players[0].TimePlay = pars.GetFloat("timeRemainDen");
				}
				else
				{
					_players[0].TimePlay = pars.GetFloat("timeRemainDo");
					_players[1].TimePlay = pars.GetFloat("timeRemainDen");
				}

				ISFSArray banCo = pars.GetSFSArray("banCo");
				for (int i = 0; i < banCo.Count; i++)
				{
					ISFSObject qc = banCo.GetSFSObject(i);

					ePhe phe = (ePhe)qc.GetInt("phe");
					eQuanCo ten = (eQuanCo)qc.GetInt("quanCo");
					int thutu = qc.GetInt("thuTu");
					int hang = qc.GetInt("hang");
					int cot = qc.GetInt("cot");
					bool isUp = qc.GetBool("isUp");

					// SetQuanCo mirrors the coordinates for a `DEN` viewer, so raw server
					// coordinates are passed on here.
					SetQuanCo(phe, ten, cot, hang, thutu, isUp);
				}

				ISFSArray quanBiAn = pars.GetSFSArray("quanBiAnList");
				for (int i = 0; i < quanBiAn.Count; i++)
				{
					ISFSObject quanAn = quanBiAn.GetSFSObject(i);

					ePhe playerPhe = (ePhe)quanAn.GetInt("phe");
					eQuanCo quanCo = (eQuanCo)quanAn.GetInt("quanCo");

					bool isUp = quanAn.GetBool("isUp");

					// A captured piece is credited to the opposing slot, the capturer. For
					// example, if the local player is `DO` and a `DEN` piece is captured,
					// GetPlayerIndex(DEN) is 1, so the piece goes to slot 0.
					int index = 1 - GetPlayerIndex(playerPhe);

					// A piece captured while still hidden (`isUp` true) keeps its identity only
					// for a seated local capturer in slot 0. Otherwise it is shown as `KHONG_CO`.
					if (isUp)
					{
						if (index != 0 || BanCo.playPhe == ePhe.KHONG_CO)
						{
							_players[index].AddQuanAn(eQuanCo.KHONG_CO, isUp);
							continue;
						}
					}

					_players[index].AddQuanAn(quanCo, isUp);
				}

				int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);
				_players[curPlayerIndex].TimeTurn = pars.GetFloat("timeRemain");
				_players[curPlayerIndex].turnActive.gameObject.SetActive(true);

				if (BanCo.playPhe != ePhe.KHONG_CO)
				{
					_btnXinHoa.gameObject.SetActive(true);
					_btnXinThua.gameObject.SetActive(true);
				}

				// A reconnect during play also reaches here, so heartbeats are restarted for the
				// running game.
				StartCoroutine(KeepConnection());
			}
			else if (_gameState == GameState.CHO_CHOI)
			{
				if (BanCo.playPhe != ePhe.KHONG_CO)
				{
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
				else
				{
					_btnReady.SetActive(false);
				}
			}
			else if (_gameState == GameState.CHO_THEM_NGUOI)
			{
				GameWaitPlayer();
			}

			if (pars.ContainsKey("onlineGiftInfo"))
			{
				onlineGift.Init(pars.GetSFSObject("onlineGiftInfo"));
			}

			// Unlocks DoQueueCommand; commands that arrived during the load now run against the
			// rebuilt state.
			isLoadGameDone = true;
		}

		private void PlayerReady(SFSObject pars)
		{
			string username = pars.GetUtfString("userName");
			bool isReady = pars.GetBool("isReady");

			// Only the two seat slots are searched; the first slot with a matching name is
			// updated.
			for (int i = 0; i < 2; i++)
			{
				if (_players[i].UserName == username)
				{
					_players[i].IsReady = isReady;

					// The ready button and its label follow only the local seat's ready state.
					if (i == 0)
					{
						//ready button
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

		/// <summary>
		/// Sends a resignation; Update calls this when the local player's turn clock reaches zero.
		/// </summary>
		private void PlayerChiuThua()
		{
			ISFSObject pars = new SFSObject();
			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send(new ExtensionRequest("PLAYER_XIN_THUA", pars, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Applies one move from the server, whether by the local player or the opponent: it
		/// reveals the moved piece if hidden, moves it, records a capture and check, and hands the
		/// turn to the other side.
		/// </summary>
		private void PlayerMove(SFSObject pars)
		{
			// A pending local selection and its move highlights are cleared first, so they cannot
			// refer to a board that has changed.
			if (BanCo.QuanCoSelected != null)
			{
				BanCo.QuanCoSelected.Select(false);
				BanCo.QuanCoSelected = null;

				BanCo.ResetCanMove();
			}

			ePhe phe = (ePhe)pars.GetInt("phe");
			eQuanCo quanCo = (eQuanCo)pars.GetInt("quanCo");
			int thuTuQuanCo = pars.GetInt("thuTu");
			int toHang = pars.GetInt("toHang");
			int toCot = pars.GetInt("toCot");

			int playerIndex = GetPlayerIndex(phe);

			//nếu là người chơi bên quân đen thì phải đảo ngược lại tọa độ
			if (BanCo.playPhe == ePhe.DEN)
			{
				// Rows are mirrored against 9 and columns against 8, so a move to hang 2, cot 1 is
				// drawn at hang 7, cot 7.
				toHang = 9 - toHang;
				toCot = 8 - toCot;
			}

			cPhe ph = (phe == ePhe.DO) ? BanCo.PheDo : BanCo.PheDen;

			QuanCo qc = null;
			switch (quanCo)
			{
				case eQuanCo.TUONG:
					qc = ph.qTuong;
					break;
				default:
					// Pieces other than `TUONG` are found by their `thuTu` slot within the side's
					// `qCo` array.
					qc = ph.qCo[thuTuQuanCo];
					break;
			}

			if (qc != null)
			{
				int currentCot = qc.Cot;
				int currentHang = qc.Hang;

				// `IsUp` true marks a hidden piece. Moving it reveals it, and the server's
				// `quanCo` says what it really is.
				if (qc.IsUp)
				{
					if (qc.Ten != quanCo)
					{
						// The old piece-type component is removed and one for the revealed type is
						// added on the same GameObject, wired to the image on the first child.
						switch (qc.Ten)
						{
							case eQuanCo.SY:
								Destroy(qc.GetComponent<Sy>());
								break;
							case eQuanCo.TINH:
								Destroy(qc.GetComponent<Tinh>());
								break;
							case eQuanCo.XE:
								Destroy(qc.GetComponent<Xe>());
								break;
							case eQuanCo.PHAO:
								Destroy(qc.GetComponent<Phao>());
								break;
							case eQuanCo.MA:
								Destroy(qc.GetComponent<Ma>());
								break;
							case eQuanCo.TOT:
								Destroy(qc.GetComponent<Tot>());
								break;
						}

						switch (quanCo)
						{
							case eQuanCo.SY:
								qc.gameObject.AddComponent<Sy>();
								qc.GetComponent<Sy>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Sy>();
								break;
							case eQuanCo.TINH:
								qc.gameObject.AddComponent<Tinh>();
								qc.GetComponent<Tinh>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Tinh>();
								break;
							case eQuanCo.XE:
								qc.gameObject.AddComponent<Xe>();
								qc.GetComponent<Xe>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Xe>();
								break;
							case eQuanCo.PHAO:
								qc.gameObject.AddComponent<Phao>();
								qc.GetComponent<Phao>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Phao>();
								break;
							case eQuanCo.MA:
								qc.gameObject.AddComponent<Ma>();
								qc.GetComponent<Ma>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Ma>();
								break;
							case eQuanCo.TOT:
								qc.gameObject.AddComponent<Tot>();
								qc.GetComponent<Tot>().imgQuanCo = qc.transform.GetChild(0).GetComponent<Image>();
								qc = qc.GetComponent<Tot>();
								break;
						}

						qc.gameObject.name = quanCo.ToString();
						qc.Init(quanCo, phe, thuTuQuanCo);
						qc.Show(currentCot, currentHang);
						qc.IsUp = false;

						// The new component replaces the old one in `qCo`, so later moves and
						// SetQuanCo find the revealed piece.
						ph.qCo[thuTuQuanCo] = qc;
					}
					else
					{
						qc.IsUp = false;
					}
				}

				// The starting square is read before the move so the last-move marker can join
				// both squares.
				qc.MoveTo(toCot, toHang);
				BanCo.SetLastMove(currentCot, currentHang, toCot, toHang);
			}

			if (pars.ContainsKey("quanCoBiAn"))
			{
				eQuanCo qcAn = (eQuanCo)pars.GetInt("quanCoBiAn");
				bool isUp = pars.GetBool("isUp");

				// Here the mover is the capturer. A hidden captured piece is named only when the
				// local seated player made the capture; others see `KHONG_CO`.
				if (isUp)
				{
					if (playerIndex != 0 || BanCo.playPhe == ePhe.KHONG_CO)
					{
						_players[playerIndex].AddQuanAn(eQuanCo.KHONG_CO, isUp);
					}
					else
					{
						_players[playerIndex].AddQuanAn(qcAn, isUp);
					}
				}
				else
				{
					_players[playerIndex].AddQuanAn(qcAn, isUp);
				}
			}

			// Check state is reset for the mover's `TUONG` each move and set for the opponent's
			// `TUONG` only when `chieuTuong` is present.
			ph.qTuong.IsEatThreaten = false;
			if (pars.ContainsKey("chieuTuong"))
			{
				StartCoroutine(Commons.TextPopUp("CHIẾU TƯỚNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1f));

				if (phe == ePhe.DO)
				{
					BanCo.PheDen.qTuong.IsEatThreaten = true;
				}
				else
				{
					BanCo.PheDo.qTuong.IsEatThreaten = true;
				}
			}
			else
			{
				if (phe == ePhe.DO)
				{
					BanCo.PheDen.qTuong.IsEatThreaten = false;
				}
				else
				{
					BanCo.PheDo.qTuong.IsEatThreaten = false;
				}
			}

			if (_players[0].Phe == ePhe.DEN)
			{
				_players[1].TimePlay = pars.GetFloat("timeRemainDo");
				_players[0].TimePlay = pars.GetFloat("timeRemainDen");
			}
			else
			{				
				_players[0].TimePlay = pars.GetFloat("timeRemainDo");
				_players[1].TimePlay = pars.GetFloat("timeRemainDen");
			}

			// The mover's clock stops (-1) so Update stops counting it, and the opponent's turn
			// clock is set from `timeRemain`.
			_players[playerIndex].TimeTurn = -1f;
			_players[playerIndex].turnActive.gameObject.SetActive(false);

			if (phe == ePhe.DO)
			{
				BanCo.curPhe = ePhe.DEN;
			}
			else
			{
				BanCo.curPhe = ePhe.DO;
			}

			int curPlayerIndex = 1 - playerIndex;
			_players[curPlayerIndex].TimeTurn = pars.GetFloat("timeRemain");
			_players[curPlayerIndex].turnActive.gameObject.SetActive(true);

			//vibrate
            if (BanCo.playPhe == BanCo.curPhe)
            {
                Commons.Vibrate();
            }
		}

		private void PlayerXinHoa()
		{
			modalPanel.Show("Đối thủ xin hòa!", string.Empty, false, "Đồng ý", "Không cho", DongYHoa, TuChoiHoa);
		}

		private void PlayerTuChoiHoa()
		{
			ShowModal("Đối thủ từ chối hòa!");
		}

		/// <summary>
		/// Updates the affected seat's balance, floats the change next to it and shows the server's
		/// message.
		/// </summary>
		private void PlayerChangeCash(SFSObject pars)
		{
			ePhe phe = (ePhe)pars.GetInt("phe");
			int playerIndex = GetPlayerIndex(phe);

			double cashAffect = pars.GetDouble("userCashAffect");
			string message = pars.GetUtfString("userMessageAffect");

			if (playerIndex >= 0)
			{
				_players[playerIndex].UserCash = pars.GetDouble("userCash");
			}


			ShowCashAffect(playerIndex, cashAffect);
			PublicMessage(message);
		}

		/// <summary>
		/// Waits 3 seconds before removing listeners and loading the lobby, so the player sees the
		/// state at the moment of removal.
		/// </summary>
		IEnumerator ForceLeaveRoom()
		{
			_btnReady.SetActive(false);

			yield return new WaitForSeconds(3f);
			reset();
			AutoFade.LoadLevel("Syrevia Lobby");
		}

		/// <summary>
		/// A seated player cannot leave mid-game. The prompt instead toggles a request to leave
		/// after the game, worded by the current `regLeave`. Spectators and players outside play
		/// leave the room at once.
		/// </summary>
		public void PlayerLeaveRoom()
		{
			if (BanCo.playPhe != ePhe.KHONG_CO && _gameState == GameState.DANG_CHOI)
			{
				string message = "Bạn đăng ký rời bàn khi hết ván?";

				if (regLeave)
				{
					message = "Bạn hủy đăng ký rời bàn?";
				}

				modalPanel.Show(message, string.Empty, false, "Đúng vậy", "Để nghĩ lại", RegLeaveOk_OnClick, RegLeaveCancel_OnClick);
			}
			else
			{
				reset();
				sfs.Send(new LeaveRoomRequest());
				AutoFade.LoadLevel("Syrevia Lobby");
			}
		}

		/// <summary>
		/// With a leave request pending, this phase change is where the client leaves. Otherwise
		/// slot 1 is vacated and the waiting text animation starts.
		/// </summary>
		private void GameWaitPlayer()
		{
			if (regLeave)
			{
				PlayerLeaveRoom();
			}
			else
			{
				if (_players[1].IsActive() == true)
				{
					_players[1].Leave();
				}

				_gameState = GameState.CHO_THEM_NGUOI;
				_btnReady.SetActive(false);

				ClearBoard();
				StartCoroutine(WaitPlayer());
			}
		}

		/// <summary>
		/// Switches to the ready phase and re-seats players from `playerList`. Any slot not named
		/// in the list is vacated, and everyone shows as not ready.
		/// </summary>
		private void GameWaiting(SFSObject pars)
		{
			if (regLeave)
			{
				PlayerLeaveRoom();
			}
			else
			{
				_gameState = GameState.CHO_CHOI;

				BanCo.playPhe = (ePhe)pars.GetInt("phe");

				ISFSArray playerList = pars.GetSFSArray("playerList");
				// Marks the slots filled by the list so the following loop can tell which seats to
				// clear.
				bool[] seated = new bool[_players.Length];
				for (int i = 0; i < playerList.Count; i++)
				{
					ISFSObject player = playerList.GetSFSObject(i);

					ePhe phe = (ePhe)player.GetInt("phe");
					int pindex = SetPlayerIndex(phe);
					seated[pindex] = true;

					_players[pindex].SetActive(true);
					_players[pindex].SetPlayerInfo(player.GetUtfString("userID"), player.GetUtfString("userName"), player.GetUtfString("displayName"), player.GetDouble("userCash"), player.GetUtfString("userAvatar"), player.GetInt("sex"), player.GetInt("vipID"), player.GetDouble("star"), false);

					_players[pindex].SetPlayerExtraInfo(phe, _timeWaiting);
				}


				for (int i = 0; i < _players.Length; i++)
				{
					if (!seated[i])
						_players[i].Leave();
				}

				if (BanCo.playPhe != ePhe.KHONG_CO)
				{
					_btnReady.SetActive(true);
					_btnReady.GetComponentInChildren<Text>().text = "SẴN SÀNG";
				}
				else
				{
					_btnReady.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Starts a new game: the board is reset, seat info is cleared, sides and clocks come from
		/// the server, and every non-`TUONG` piece is placed hidden.
		/// </summary>
		private void GameStart(SFSObject pars)
		{
			BanCo.ResetBanCo();
		
			_players[0].ClearGameInfo();
			_players[1].ClearGameInfo();

			_gameState = GameState.DANG_CHOI;

			BanCo.playPhe = (ePhe)pars.GetInt("phe");
			BanCo.curPhe = (ePhe)pars.GetInt("curPhe");

			if (_players[0].Phe == ePhe.DEN)
			{
				_players[1].TimePlay = pars.GetFloat("timeRemainDo");
				_players[0].TimePlay = pars.GetFloat("timeRemainDen");
			}
			else
			{
				_players[0].TimePlay = pars.GetFloat("timeRemainDo");
				_players[1].TimePlay = pars.GetFloat("timeRemainDen");
			}

			// The local seat's starting game time is also stored on `BanCo`.
			BanCo.timePlayer = _players[0].TimePlay;

			int curPlayerIndex = GetPlayerIndex(BanCo.curPhe);
			_players[curPlayerIndex].TimeTurn = pars.GetFloat("timeRemain");
			_players[curPlayerIndex].turnActive.gameObject.SetActive(true);

			//bàn cờ
			ISFSArray banCo = pars.GetSFSArray("banCo");
			for (int i = 0; i < banCo.Count; i++)
			{
				ISFSObject qc = banCo.GetSFSObject(i);

				ePhe phe = (ePhe)qc.GetInt("phe");
				eQuanCo ten = (eQuanCo)qc.GetInt("quanCo");
				int thutu = qc.GetInt("thuTu");
				int hang = qc.GetInt("hang");
				int cot = qc.GetInt("cot");

				// Every piece in the starting layout is passed as hidden (`true`), whatever its
				// `quanCo`.
				SetQuanCo(phe, ten, cot, hang, thutu, true);
			}

			//buttons
			_btnReady.gameObject.SetActive(false);

			if (BanCo.playPhe != ePhe.KHONG_CO)
			{
				_btnXinHoa.gameObject.SetActive(true);
				_btnXinThua.gameObject.SetActive(true);
			}

            //vibrate
            if (BanCo.playPhe == BanCo.curPhe)
            {
                Commons.Vibrate();
            }

			StartCoroutine(KeepConnection());
		}

		/// <summary>
		/// Ends the game. The `phe` sent is the winner, with `KHONG_CO` meaning a draw. Seated
		/// players see their own result and spectators see the winning colour.
		/// </summary>
		private void GameFinished(SFSObject pars)
		{
			_btnXinHoa.gameObject.SetActive(false);
			_btnXinThua.gameObject.SetActive(false);

			ePhe phe = (ePhe)pars.GetInt("phe");

			if (phe == ePhe.KHONG_CO) //hoa
			{
				StartCoroutine(Commons.TextFallDown("HÒA", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3f, 3f), 1f));
			}
			else
			{
				if (BanCo.playPhe == ePhe.KHONG_CO) //xem trận đấu
				{
					StartCoroutine(Commons.TextFallDown((phe == ePhe.DO ? "ĐỎ" : "ĐEN") + " THẮNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3f, 3f), 1f));
				}
				else
				{
					if (BanCo.playPhe == phe) //chơi thắng
					{
						StartCoroutine(Commons.TextFallDown("THẮNG", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3f, 3f), 1f));
					}
					else //chơi thua
					{
						StartCoroutine(Commons.TextFallDown("THUA", Commons.CenterPosOfRectTransform(_board.GetComponent<RectTransform>()), new Vector3(3f, 3f), 1f));
					}
				}
			}

			if (pars.ContainsKey("userAffect"))
			{
				ISFSArray userAffect = pars.GetSFSArray("userAffect");
				for (int i = 0; i < userAffect.Count; i++)
				{
					ISFSObject ua = userAffect.GetSFSObject(i);

					ePhe userPhe = (ePhe)ua.GetInt("phe");
					int playerIndex = GetPlayerIndex(userPhe);

					_players[playerIndex].UserCash = ua.GetDouble("userCash");
					double cashAffect = ua.GetDouble("userCashAffect");
					ShowCashAffect(playerIndex, cashAffect);
				}
			}

			// Setting the state to `KET_THUC` stops Update's clocks. Clearing `curPhe` and the
			// move highlights leaves no side to move.
			_gameState = GameState.KET_THUC;
			BanCo.curPhe = ePhe.KHONG_CO;
			BanCo.ResetCanMove();
		}

		private void OnlineGiftStart(SFSObject pars)
		{
			ISFSObject info = pars.GetSFSObject("onlineGiftInfo");

			onlineGift.Init(info);
		}

		/// <summary>
		/// Only raises `_isBoardClear`; nothing in this class resets it.
		/// </summary>
		public void ClearBoard()
		{
			if (_isBoardClear) return;

			_isBoardClear = true;
		}

		private void DongYHoa()
		{
			ISFSObject pars = new SFSObject();
			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send(new ExtensionRequest("PLAYER_DONG_Y_HOA", pars, sfs.LastJoinedRoom));
		}

		private void TuChoiHoa()
		{
			ISFSObject pars = new SFSObject();
			SmartFox sfs = Scripts.Network.ConnectionManager.Connection;
			sfs.Send(new ExtensionRequest("PLAYER_TU_CHOI_HOA", pars, sfs.LastJoinedRoom));
		}

		/// <summary>
		/// Places one piece from server data. Coordinates are mirrored for a `DEN` viewer, and a
		/// piece-type component that differs is swapped in the same way as in PlayerMove. `TUONG`
		/// is only repositioned, and its hidden flag is not changed.
		/// </summary>
		private void SetQuanCo(ePhe phe, eQuanCo ten, int cot, int hang, int thutu, bool isup)
		{
			if (BanCo.playPhe == ePhe.DEN)
			{
				hang = 9 - hang;
				cot = 8 - cot;
			}

			cPhe ph = null;
			if (phe == ePhe.DO)
				ph = BanCo.PheDo;
			else
				ph = BanCo.PheDen;

			if (ten == eQuanCo.TUONG)
			{
				ph.qTuong.Show(cot, hang);
			}
			else
			{
				if (ph.qCo[thutu].Ten != ten)
				{
					switch (ph.qCo[thutu].Ten)
					{
						case eQuanCo.SY:
							Destroy(ph.qCo[thutu].GetComponent<Sy>());
							break;
						case eQuanCo.TINH:
							Destroy(ph.qCo[thutu].GetComponent<Tinh>());
							break;
						case eQuanCo.XE:
							Destroy(ph.qCo[thutu].GetComponent<Xe>());
							break;
						case eQuanCo.PHAO:
							Destroy(ph.qCo[thutu].GetComponent<Phao>());
							break;
						case eQuanCo.MA:
							Destroy(ph.qCo[thutu].GetComponent<Ma>());
							break;
						case eQuanCo.TOT:
							Destroy(ph.qCo[thutu].GetComponent<Tot>());
							break;
					}

					switch (ten)
					{
						case eQuanCo.SY:
							ph.qCo[thutu].gameObject.AddComponent<Sy>();
							ph.qCo[thutu].GetComponent<Sy>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Sy>();
							break;
						case eQuanCo.TINH:
							ph.qCo[thutu].gameObject.AddComponent<Tinh>();
							ph.qCo[thutu].GetComponent<Tinh>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Tinh>();
							break;
						case eQuanCo.XE:
							ph.qCo[thutu].gameObject.AddComponent<Xe>();
							ph.qCo[thutu].GetComponent<Xe>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Xe>();
							break;
						case eQuanCo.PHAO:
							ph.qCo[thutu].gameObject.AddComponent<Phao>();
							ph.qCo[thutu].GetComponent<Phao>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Phao>();
							break;
						case eQuanCo.MA:
							ph.qCo[thutu].gameObject.AddComponent<Ma>();
							ph.qCo[thutu].GetComponent<Ma>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Ma>();
							break;
						case eQuanCo.TOT:
							ph.qCo[thutu].gameObject.AddComponent<Tot>();
							ph.qCo[thutu].GetComponent<Tot>().imgQuanCo = ph.qCo[thutu].transform.GetChild(0).GetComponent<Image>();
							ph.qCo[thutu] = ph.qCo[thutu].GetComponent<Tot>();
							break;
					}

					ph.qCo[thutu].gameObject.name = ten.ToString();
					ph.qCo[thutu].Init(ten, phe, thutu);
					// Here the hidden flag is set before Show, while PlayerMove shows the piece
					// first and then clears the flag.
					ph.qCo[thutu].IsUp = isup;
					ph.qCo[thutu].Show(cot, hang);
				}
				else
				{
					ph.qCo[thutu].IsUp = isup;
					ph.qCo[thutu].Show(cot, hang);
				}
			}
		}

		/// <summary>
		/// Maps a side to a seat slot with the same rule as GetPlayerIndex. For a spectator, `DO`
		/// maps to 0; for a seated player, their own side maps to 0. Any other value, `KHONG_CO`
		/// included, maps to 1.
		/// </summary>
		private int SetPlayerIndex(ePhe phe)
		{
			if (BanCo.playPhe == ePhe.KHONG_CO)
			{
				if (phe == ePhe.DO)
				{
					return 0;
				}

				return 1;
			}
			else
			{
				if (BanCo.playPhe == phe)
				{
					return 0;
				}

				return 1;
			}
		}

		/// <summary>
		/// Never returns -1, so callers can index `_players` directly.
		/// </summary>
		public int GetPlayerIndex(ePhe phe)
		{
			if (BanCo.playPhe == ePhe.KHONG_CO)
			{
				if (phe == ePhe.DO)
				{
					return 0;
				}

				return 1;
			}
			else
			{
				if (BanCo.playPhe == phe)
				{
					return 0;
				}

				return 1;
			}
		}

		/// <summary>
		/// Returns -1 when no seat holds the name, which OnPublicMessage uses to route chat from
		/// non-seated users.
		/// </summary>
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

		private void ShowCashAffect(int playerIndex, double cashAffect)
		{
			_players[playerIndex].ShowCashAffect(cashAffect);
		}

		/// <summary>
		/// Shows the rating change at the local seat after a 1 second delay. For example, 25 shows
		/// as "+25 Elo" and -12 as "-12 Elo", because the N0 format already includes the minus
		/// sign. On level-up the label and balance update follow after further delays.
		/// </summary>
		private IEnumerator PlayerEarnExp(SFSObject pars)
		{
			double exp = pars.GetDouble("expEarn");

			yield return new WaitForSeconds(1f);

			GameObject goExp = Instantiate(Resources.Load("Prefaps/GameEffect/GameExp")) as GameObject;

			if (exp >= 0)
			{
				goExp.GetComponent<Text>().text = string.Format("+{0:N0} Elo", exp);
			}
			else
			{
				goExp.GetComponent<Text>().text = string.Format("{0:N0} Elo", exp);
			}

			goExp.transform.position = Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>());
			GameObject _messageManager = GameObject.FindGameObjectWithTag("MessageManager");

			// The label is parented under the message manager after being placed at the seat,
			// lifted 10 units, then moved another 40 units up over 2 seconds.
			goExp.transform.SetParent(_messageManager.transform);
			goExp.transform.localPosition = new Vector3(goExp.transform.localPosition.x, goExp.transform.localPosition.y + 10f);

			Vector3 newPos = new Vector3(goExp.transform.localPosition.x, goExp.transform.localPosition.y + 40f);
			goExp.transform.localScale = new Vector3(1f, 1f, 1f);

			StartCoroutine(Commons.MoveObjectToLocalPos(goExp, newPos, new Vector3(1f, 1f), 2f));

			bool isLevelUp = pars.GetBool("isLevelUp");
			if (isLevelUp == true)
			{
				yield return new WaitForSeconds(1f);
				StartCoroutine(Commons.TextFallDown("LEVEL UP", Commons.CenterPosOfRectTransform(_players[0].GetComponent<RectTransform>()), new Vector3(1.5f, 1.5f), 1f));

				yield return new WaitForSeconds(1.5f);
				ShowCashAffect(0, pars.GetDouble("userCashAffect"));
				_players[0].UserCash = pars.GetDouble("userCash");
			}
		}

		public void ShowModal(string msg)
		{
			modalPanel.Show(msg, string.Empty, true, "OK", null);
		}

		/// <summary>
		/// Fits the board inside its parent. Both branches choose the smaller of the two ratios, so
		/// the board can be scaled down or up. For example, a 1000x1100 board in a 900x1600 parent
		/// gives 0.9; a 900x1000 board in a 1080x1920 parent gives 1.2.
		/// </summary>
		IEnumerator ScaleBoard()
		{
			// Waits for the end of the frame so the rectangle sizes come from a completed layout
			// pass.
			yield return new WaitForEndOfFrame();

			float pH = _board.transform.parent.GetComponent<RectTransform>().rect.height;
			float pW = _board.transform.parent.GetComponent<RectTransform>().rect.width;

			float h = _board.transform.GetComponent<RectTransform>().rect.height;
			float w = _board.transform.GetComponent<RectTransform>().rect.width;

			float hscale = pH / h;
			float wscale = pW / w;
			float scale = 1f;

			if (w > pW || h > pH)
			{
				scale = Mathf.Min(wscale, hscale);
			}
			else
			{
				if (w <= pW && h <= pH)
				{
					if (hscale > wscale)
					{
						scale = wscale;
					}
					else
					{
						scale = hscale;
					}
				}
			}

			_board.transform.localScale = new Vector3(scale, scale, scale);
			// The move-highlight layer gets the same scale so its marks stay aligned with the
			// board.
			_boardCanMove.transform.localScale = new Vector3(scale, scale, scale);
		}

		/// <summary>
		/// Animates trailing dots every 0.2 seconds while the table is waiting for players: one,
		/// two, then three dots, then back to the base text. Because `count2` starts at -1, it
		/// catches up with one tick per frame for the first few frames.
		/// </summary>
		IEnumerator WaitPlayer()
		{
			int dot = 0;
			float count1 = 0;
			float count2 = -1;

			string str = "Chờ thêm người để chơi";
			while (_gameState == GameState.CHO_THEM_NGUOI)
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
						str += ".";
					}

					_txtWaitPlayer.text = str;
				}
				yield return null;
			}

			_txtWaitPlayer.text = string.Empty;
			yield break;
		}

		/// <summary>
		/// Sends a heartbeat request to the room every 60 seconds. The state is checked only before
		/// each wait, so one more request may go out after the game ends.
		/// </summary>
		IEnumerator KeepConnection()
		{
			float keepTime = 60f;

			while (_gameState == GameState.DANG_CHOI)
			{
				yield return new WaitForSeconds(keepTime);

				sfs.Send(new ExtensionRequest("KeepConnection", new SFSObject(), sfs.LastJoinedRoom));
			}
			yield break;
		}

		public void PublicMessage(string msg)
		{
			// Messages always appear at the world origin for 3 seconds.
			Vector3 position = new Vector3(0f, 0f);
			StartCoroutine(Commons.ShowMessage(msg, position, 3f));
		}

		private void RegLeaveOk_OnClick()
		{
			// Confirming the prompt toggles the request, so the same dialog both registers and
			// cancels leaving.
			regLeave = !regLeave;

			string message = "Đăng ký rời bàn thành công";
			if (!regLeave)
			{
				message = "Hủy đăng ký rời bàn thành công";
			}

			PublicMessage(message);
		}

		/// <summary>
		/// Declining the prompt leaves `regLeave` unchanged.
		/// </summary>
		private void RegLeaveCancel_OnClick()
		{
		}

    }
}
