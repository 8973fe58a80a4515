/*
 * Runs the player profile screen, which has three tabs (account info, per-game records and
 * transaction history). It also holds slide-in forms for editing info, transferring cash, changing
 * passwords and creating a username, plus an avatar picker and handling for game invitations.
 * Awake registers listeners on the shared SmartFox connection and asks for user info. Every form
 * sends an ExtensionRequest, and ResponseReceived, pumped by ProcessEvents in FixedUpdate, routes
 * each reply by its "cmd" to a bind or *_Success method after a shared status check. Forms open by
 * animating UserInfoHolder toward (0,1,0) and the form toward (1,1,1), and their Hide methods
 * reverse both. An accepted invitation either joins a room in the current zone, or opens a new
 * connection to another zone whose login reply leads back through LoadUserInfo to
 * InvitationJoinRoom.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Logging;
using Sfs2X.Util;
using Syrevia.Utility;
using Scripts.Network;
using SimpleJSON;

namespace Syrevia.Game
{
    /// <summary>
    /// Unity calls Awake before Start, so the connection, listeners and modal panel set up in Awake
    /// are ready when Start shows the bonus popup.
    /// </summary>
    public class King7ThongTinController : MonoBehaviour
    {
        /// <summary>
        /// Starts as the shared connection from ConnectionManager and is replaced by a fresh
        /// SmartFox in JoinOtherZone; it stays null when Awake redirects to Login, which
        /// FixedUpdate checks for.
        /// </summary>
        SmartFox sfs;
        ModalPanel modalPanel;

        // TAB AREA
        // =======================================
        public Button btnThongTin;
        public Button btnChienCong;
        public Button btnGiaoDich;
        public GameObject panelThongTin;
        public GameObject panelChienCong;
        public GameObject panelGiaoDich;

        // TAB NAP, CHUYEN, CHOI, THUONG
        // =======================================
        private int transType = 1;
        /// <summary>
        /// These four buttons pick the transaction filter stored in transType (1 to 4); the
        /// selected one is disabled and highlighted, and each click reloads the list through
        /// GetGiaoDich.
        /// </summary>
        public Button btnNapThe;
        public Button btnChuyenTien;
        public Button btnChoiGame;
        public Button btnThuong;
        public GameObject TransHeader;
        public GameObject TransBody;

        // PANEL AVATAR
        // =======================================
        public GameObject panelAvatar;
        /// <summary>
        /// Rebuilt from the avatar sprites every time BindAvatarTemplate runs; each entry carries
        /// the click event wired to ChangeAvatar for that avatar name.
        /// </summary>
        public List<AvatarItem> lstAvatar;
        public RectTransform panelAvatarScrollContent;
        public GameObject avatarEntity;

        /// <summary>
        /// Replaced in BindAvatarTemplate by every sprite under Sprites/Avatar, and also used there
        /// to look up each item's image by name.
        /// </summary>
        public Sprite[] avatarSpriteResource = new Sprite[] { };

        // USER INFO AREA
        // =======================================
        public GameObject StarHolder;
        /// <summary>
        /// Which of these buttons are visible depends on whether the account has a user name and on
        /// the app-review flag, and is decided in GetUserInfo_Success and CreateUser_Success.
        /// </summary>
        public Button btnChangeInfo;
        public Button btnTradeCash;
        public Button btnChangePass;
        public Button btnTradePass;
        public Button btnCreateUser;
        public Text VipName;
        public GameObject UserInfoHolder;
        public Image imgAvatarInfo;
        public Text UserName;
        public Text DisplayName;
        public Text Sex;
        public Text UserCash;
        public Text UserCash_S;
        public Text Mobile;
        public Text Email;
        /// <summary>
        /// Comes from the GET_USER_INFO reply and is set to true after CREATE_TRADE_PASS succeeds;
        /// it decides whether the trade-password form creates or changes the password, and whether
        /// the cash-transfer form may open.
        /// </summary>
        private bool hasTradePass;

        // CHANGE PASS AREA
        // =======================================
        public GameObject ChangePassHolder;
        public Button btnPassSubmit;
        public Text lblOldPass;
        public Text lblNewPass;
        public InputField txtOldPass;
        public InputField txtNewPass;
        public InputField txtNewPassConfirm;
        /// <summary>
        /// 1 means change the login password, 2 means create a trade password and 3 means change
        /// it; it is set when the form opens and read by btnPassSubmit_OnClick to choose which
        /// command to send.
        /// </summary>
        private int passType;

        // UPDATE INFO AREA
        // =======================================
        public GameObject UpdateInfoHolder;
        public InputField txtDisplayName;
        public InputField txtMobile;
        public InputField txtEmail;
        public Toggle toggleMale;
        public Toggle toggleFemale;
        /// <summary>
        /// Holds the display name from the last GET_USER_INFO reply so UpdateUserInfo_Success can
        /// tell whether the name field was changed.
        /// </summary>
        private string oldDisplayName;

        // TRADE CASH AREA
        // =======================================
        public GameObject TradeCashHolder;
        /// <summary>
        /// Selects the currency for a transfer; btnTradeSubmit_OnClick refuses to send while both
        /// are off, and Krao wins if both are on.
        /// </summary>
        public Toggle toggleKrao;
        public Toggle toggleSiling;
        public InputField txtTradeToID;
        public InputField txtTradeCash;
        public InputField txtTradeReason;
        public InputField txtTradePass;

        // CREATE USER AREA
        // =======================================
        public GameObject CreateUserHolder;
        public InputField txtCreateUserName;
        public InputField txtCreatePass;
        public InputField txtCreatePassConfirm;


        // GLOBAL INVITATION
        // =======================================
        string invitationGameName = string.Empty;
        /// <summary>
        /// A non-empty zone marks an invitation that is being acted on; GetUserInfo_Success and
        /// OnConnection read it to keep the zone-switch flow going, and it is cleared on join or
        /// cancel.
        /// </summary>
        private string invitationZone  = string.Empty;
        private int invitationRoomID = -1;
        private string invitationRoomPassword = string.Empty;
        private string invitationGameServerId = string.Empty;
        private string invitationHost = string.Empty;
        /// <summary>
        /// Defaults to the standard TCP port until an invitation supplies its own.
        /// </summary>
        private int invitationPort  = Config.SFS_DEFAULT_TCP_PORT;

        // Use this for initialization
        void Awake()
        {
            // Without an initialized connection the scene goes back to Login and returns early,
            // leaving sfs null and no listeners registered.
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
            }
            else
            {
                AutoFade.LoadLevel("Login");
                return;
            }

            // Register callback delegate
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            // Every server reply for this screen comes through this single listener, including
            // pushed notifications such as friend-state changes.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            sfs.AddEventListener(SFSEvent.INVITATION, OnInvitation);

            // The shared modal is styled once here; every message and the invitation prompt on
            // this screen reuse it.
            modalPanel = ModalPanel.Instance();
            modalPanel.Style = ModelStyle.DEFAULT;
            modalPanel.Opacity = 0.9f;

            // Listeners are registered before this request so the GET_USER_INFO reply is not
            // missed.
            LoadUserInfo();

            // Reward history and money transfer are shown only once GameUserData reports the app
            // review as finished.
            if (GameUserData.IsAppReviewFinished())
            {
                btnThuong.gameObject.SetActive(true);                
				btnChuyenTien.gameObject.SetActive(true);               
            }
            else
            {
                btnThuong.gameObject.SetActive(false);
                btnChuyenTien.gameObject.SetActive(false);                
            }
        }    

        void Start()
        {
            // The pending bonus is shown once and then zeroed, so coming back to this scene does
            // not show it again.
            if (ApplicationModel.bonusCoin > 0)
            {                
                modalPanel.Show(ApplicationModel.messageBonusCoin);
                //show bonus popup
                ApplicationModel.bonusCoin = 0;
                ApplicationModel.messageBonusCoin = string.Empty;
            }
            // The picker grid is built once per scene load, even if the avatar panel is never
            // opened.
            BindAvatarTemplate();
        }

        void FixedUpdate()
        {
            if (sfs != null)
            {
                // Dispatches the queued SmartFox events on Unity's main thread; without this call
                // none of the registered handlers would run.
                sfs.ProcessEvents();
            }
        }

        private void ResponseReceived(BaseEvent evt)
        {
            // Stopped on every extension response, including pushes this screen never asked for,
            // so a pending spinner also closes when an unrelated push arrives.
            Waiting.Stop();

            // "cmd" names the command and "params" carries its data; the switch below is keyed on
            // cmd.
            string cmd = (string)evt.Params["cmd"];
            var pars = (SFSObject)evt.Params["params"];
  
            //phần trả lời chung 
            if (!pars.GetBool("status"))
            {
                // Any reply whose status is false only shows the server's message and is never
                // routed, so each case below runs only for status-true replies.
                string message = pars.GetUtfString("message");   
                
                modalPanel.Show(message);                
                return;
            }
            //end status

            switch (cmd)
            {
                case "GET_GIAO_DICH":
                    BindGiaoDich(pars);
                    break;

                case "GET_USER_GAMES_RECORD":
                    StartCoroutine(BindUserGamesRecord(pars));
                    break;

                case "CHANGE_USER_AVATAR":
                    // The new avatar is read from the UserAvatar user variable rather than from
                    // the reply, and the picker is then closed.
                    StartCoroutine(Util.LoadAvatar(imgAvatarInfo, sfs.MySelf.GetVariable("UserAvatar").GetStringValue()));
                    StartCoroutine(AvatarHide());
                    break;
                case "GET_USER_INFO":
                    GetUserInfo_Success(pars);
                    break;

                case "UPDATE_USER_INFO":
                    UpdateUserInfo_Success();
                    break;

                case "TRADE_CASH":
                    TradeCash_Success(pars);
                    break;

                case "CHANGE_PASS":
                    ChangePass_Success();
                    break;
                case "CREATE_TRADE_PASS":
                    CreateTradePass_Success();
                    break;
                case "CHANGE_TRADE_PASS":
                    ChangeTradePass_Success();                        
                    break;

                case "CREATE_USER":
                    CreateUser_Success();
                    break;
                case "USER_JOIN_ROOM":
                    JoinRoomSuccess(pars);
                    break;
                case "PLAYER_CHANGE_CASH":
                    // Shown only while the user is logged in, when MySelf is set.
                    if (sfs.MySelf != null)
                    {
                        string userMessageAffect = pars.GetUtfString("userMessageAffect");
                        modalPanel.Show(userMessageAffect);
                    }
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
                case "FRIEND_REQUEST_INVITE_GAME":
                    // Mirrors OnInvitation for invitations pushed as an extension response,
                    // filling the same fields. Missing host and port fall back to the defaults,
                    // and a missing game_server_id falls back to Config.SFS_DEFAULT_HOST.
                    Waiting.Stop();
                    if (!GameUserData.IsBlockInvite())
                    {
                        string msg = pars.GetUtfString("msg");
                        invitationZone = pars.GetUtfString("zone_name");
                        invitationGameName = pars.GetUtfString("gameName");
                        invitationGameServerId = pars.ContainsKey("game_server_id") ? pars.GetUtfString("game_server_id") : Config.SFS_DEFAULT_HOST;
                        invitationHost = pars.ContainsKey("host") ? pars.GetUtfString("host") : Config.SFS_DEFAULT_HOST;
                        invitationPort = pars.ContainsKey("port") ? pars.GetInt("port") : Config.SFS_DEFAULT_TCP_PORT;
                        invitationRoomID = pars.GetInt("roomID");
                        invitationRoomPassword = pars.GetUtfString("password");
                        // Two-button prompt: the first button calls InvitationOK and the second
                        // calls InvitationCancel.
                        modalPanel.Show(msg, string.Empty, false, "Ừ thì vào", "Cứ từ từ", InvitationOK, InvitationCancel);
                    }
                    break;
                case "SYREVIA_MESSAGE":
                    string title = pars.GetUtfString("title");
                    string message = pars.GetUtfString("message");                        
                    modalPanel.Show(message, title, false, "Đóng");
                    break;
            }
        }

        private void OnConnectionLost(BaseEvent evt)
        {
            // Listeners are removed first so this controller gets no more events once Login loads.
            reset();
            Application.LoadLevel("Login");            
        }

        /// <summary>
        /// Index 1 shows the info tab and index 2 the records tab; any other value is treated as 3,
        /// the transaction tab. Tab 2 and tab 3 request fresh data each time they are selected.
        /// </summary>
        public void ChangeTab_Click(int index)
        {
            // Each tab button gets its active sprite only when it matches the index, so exactly
            // one tab looks selected.
            btnThongTin.image.sprite = index == 1 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
            btnChienCong.image.sprite = index == 2 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-C-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-C");
            btnGiaoDich.image.sprite = index == 3 ? Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active") : Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");


            if (index == 1)
            {
                StartCoroutine(Commons.MoveObjectToPos(panelThongTin, panelThongTin.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelChienCong, panelChienCong.transform.position, new Vector3(0f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelGiaoDich, panelGiaoDich.transform.position, new Vector3(0f, 1f), 0.3f));

            }
            else if (index == 2)
            {
                StartCoroutine(Commons.MoveObjectToPos(panelThongTin, panelThongTin.transform.position, new Vector3(0f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelChienCong, panelChienCong.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelGiaoDich, panelGiaoDich.transform.position, new Vector3(0f, 1f), 0.3f));
                GetUserGamesRecord();
            }
            else
            {
                StartCoroutine(Commons.MoveObjectToPos(panelThongTin, panelThongTin.transform.position, new Vector3(0f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelChienCong, panelChienCong.transform.position, new Vector3(0f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(panelGiaoDich, panelGiaoDich.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
                GetGiaoDich();
            }
        }

        public void btnMenu_Click()
        {
            // Expects an object tagged SettingControl that carries a SettingDialog in the scene.
            SettingDialog settingDialog = GameObject.FindGameObjectWithTag("SettingControl").GetComponent<SettingDialog>();

            settingDialog.Show();
        }

        public void btnBack_Click()
        {
            // Listeners are dropped before leaving so the next scene's controller is the only one
            // receiving events.
            reset();
            AutoFade.LoadLevel("Syrevia Games");
        }


        /// <summary>
        /// Sends the session token; Waiting started here is stopped by ResponseReceived when the
        /// reply arrives.
        /// </summary>
        private void LoadUserInfo()
        {
            Waiting.Start();

            ISFSObject objOut = new SFSObject();
            objOut.PutUtfString("token", GameUserData.getUserToken());

            sfs.Send(new ExtensionRequest("GET_USER_INFO", objOut, sfs.LastJoinedRoom));

        }

        private void GetUserInfo_Success(SFSObject pars)
        {
            // After a zone switch for an invitation, OnLogin calls LoadUserInfo again and
            // invitationZone is still set, so this reply is taken as the signal to join the
            // invited room instead of filling the form.
            if (invitationZone != string.Empty)
            {
                InvitationJoinRoom();
                return;
            }
            string userName = pars.GetUtfString("userName");
            StartCoroutine(Util.LoadAvatar(imgAvatarInfo, sfs.MySelf.GetVariable("UserAvatar").GetStringValue()));

            // For example, user name "abc" with ID "42" is shown as "ABC (ID: 42)".
            UserName.text = string.Format("{0} (ID: {1})", pars.GetUtfString("userName").ToUpper(), pars.GetUtfString("userID"));
            DisplayName.text = pars.GetUtfString("displayName");
            // "N0" groups digits with no decimals in the current culture, e.g. 1234567 becomes
            // "1,234,567".
            UserCash.text = pars.GetDouble("userCash").ToString("N0");
            UserCash_S.text = pars.GetDouble("userCash_S").ToString("N0");
            VipName.text = pars.GetUtfString("vipName").ToUpper();
            
            //star
            double star = pars.GetDouble("star");			
            // Five star images are filled from a fractional rating. For star = 3.5, stars 0 to 2
            // are full, star 3 gets floor 3 and ceiling 4 so it fills 0.5, and star 4 is empty.
            // For a whole 3.0, star 3 fails both tests and is empty.
            for (int i = 0; i < 5; i++)
            {
				if ((i+1) <= star)
					StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = 1;
                else if(i == Math.Floor(star) && (i + 1) == Math.Ceiling(star))
                {
                    StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = (float)(star - Math.Floor(star));
                }
				else
					StarHolder.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount = 0;
			}

            // The edit field starts with the current name; once the server reports it was already
            // updated, the field is locked.
            txtDisplayName.text = pars.GetUtfString("displayName");

            oldDisplayName = pars.GetUtfString("displayName");
            if (pars.GetBool("isUpdatedDisplayName"))
                txtDisplayName.interactable = false;

            // 0 means unset: the label still reads the male text, but both toggles stay off and
            // editable. Any other value locks the toggles, and 1 or 2 also sets the label and the
            // matching toggle.
            int iSex = pars.GetInt("sex");
            if (iSex == 0)
            {
                Sex.text = "Nam";

                toggleMale.isOn = false;
                toggleFemale.isOn = false;
            }
            else
            {
                if (iSex == 1)
                {
                    Sex.text = "Nam";
                    toggleMale.isOn = true;
                    toggleFemale.isOn = false;
                }
                else if (iSex == 2)
                {
                    Sex.text = "Nữ";
                    toggleMale.isOn = false;
                    toggleFemale.isOn = true;

                }
                toggleMale.interactable = false;
                toggleFemale.interactable = false;
            }

            // Mobile and email can be set only once; a non-empty value from the server locks its
            // field.
            Mobile.text = pars.GetUtfString("mobile");
            txtMobile.text = pars.GetUtfString("mobile");
            if (txtMobile.text.Length > 0)
                txtMobile.interactable = false;
            Email.text = pars.GetUtfString("email");
            txtEmail.text = pars.GetUtfString("email");
            if (txtEmail.text.Length > 0)
                txtEmail.interactable = false;

            // The button caption switches between creating and changing the trade password to
            // match btnTradePass_OnClick.
            hasTradePass = pars.GetBool("hasTradePass");
            if (!hasTradePass)
            {
                btnTradePass.GetComponentInChildren<Text>().text = "Tạo MK giao dịch";
            }
            else
            {
                btnTradePass.GetComponentInChildren<Text>().text = "Đổi MK giao dịch";
            }
            // An account with no user name can only create one; every other account action is
            // hidden until CREATE_USER succeeds.
            if(string.IsNullOrEmpty (userName))
            {
                btnChangeInfo.gameObject.SetActive(false);
                btnTradeCash.gameObject.SetActive(false);
                btnChangePass.gameObject.SetActive(false);
                btnTradePass.gameObject.SetActive(false);
                btnCreateUser.gameObject.SetActive(true);
            }
            else
            {
                btnChangeInfo.gameObject.SetActive(true);
                // Transfer stays hidden before app review finishes, matching the tab gating in
                // Awake.
                if (GameUserData.IsAppReviewFinished())
                {
                    btnTradeCash.gameObject.SetActive(true);
                }
                else
                    btnTradeCash.gameObject.SetActive(false);
                btnChangePass.gameObject.SetActive(true);
                btnTradePass.gameObject.SetActive(true);
                btnCreateUser.gameObject.SetActive(false);
            }
            // Stops the spinner that LoadUserInfo started, even though ResponseReceived already
            // stopped it.
            Waiting.Stop();
        }

        /// <summary>
        /// Labels are updated from the form's own values, not from the reply, and each field that
        /// was sent is locked. oldDisplayName is not refreshed here.
        /// </summary>
        private void UpdateUserInfo_Success()
        {
            if (txtDisplayName.text != oldDisplayName)
            {
                txtDisplayName.interactable = false;
                DisplayName.text = txtDisplayName.text;
            }

            // Sex counts as set once either toggle is on; after that both toggles are locked.
            if (toggleMale.isOn  || toggleFemale.isOn)
            {
                toggleMale.interactable = false;                
                toggleFemale.interactable = false;

                if (toggleMale.isOn)
                    Sex.text = "Nam";
                else
                    Sex.text = "Nữ";
            }

            if (txtMobile.text.Length > 0)
            {
                txtMobile.interactable = false;
                Mobile.text = txtMobile.text;
            }
            if (txtEmail.text.Length > 0)
            {
                txtEmail.interactable = false;
                Email.text = txtEmail.text;
            }
            modalPanel.Show("Lưu thông tin thành công");    
            UpdateInfoHide();
        }

        /// <summary>
        /// The new balances are read from the UserCash and UserCash_S user variables, so the labels
        /// show whatever the server has stored there when this reply is handled.
        /// </summary>
        private void TradeCash_Success(SFSObject pars)
        {           
            string message = pars.GetUtfString("message");
            modalPanel.Show(message);
            UserCash.text = sfs.MySelf.GetVariable("UserCash").GetDoubleValue().ToString("N0");
            UserCash_S.text = sfs.MySelf.GetVariable("UserCash_S").GetDoubleValue().ToString("N0");
            TradeHide();
        }

        private void ChangePass_Success()
        {
            modalPanel.Show("Đổi mật khẩu thành công");      
            PassHide();
        }

        /// <summary>
        /// hasTradePass flips here so the next opening of the password form goes to change mode
        /// (passType 3).
        /// </summary>
        private void CreateTradePass_Success()
        {
            modalPanel.Show("Tạo mật khẩu giao dịch thành công");
            hasTradePass = true;
            btnTradePass.GetComponentInChildren<Text>().text = "Đổi MK giao dịch";
            PassHide();
        }

        private void ChangeTradePass_Success()
        {
            modalPanel.Show("Đổi mật khẩu giao dịch thành công");
            PassHide();
        }

        /// <summary>
        /// The name label gets the typed user name as-is, without the "(ID: …)" suffix or the
        /// upper-casing used in GetUserInfo_Success.
        /// </summary>
        private void CreateUser_Success()
        {
            modalPanel.Show("Tạo tài khoản thành công");

            UserName.text = txtCreateUserName.text;

            btnChangeInfo.gameObject.SetActive(true);
            // Transfer follows the same app-review gate as in GetUserInfo_Success.
            btnTradeCash.gameObject.SetActive(GameUserData.IsAppReviewFinished());
            btnChangePass.gameObject.SetActive(true);
            btnTradePass.gameObject.SetActive(true);
            btnCreateUser.gameObject.SetActive(false);

            CreateHide();
        }

      

        public void btnUpdateInfo_OnClick()
        {
            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(UpdateInfoHolder, UpdateInfoHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
        }

        /// <summary>
        /// Checks run in order. With no trade password, the password form opens first; with no
        /// mobile number on the info label, the update form opens. Only when both exist does the
        /// cleared transfer form open.
        /// </summary>
        public void btnTradeCash_OnClick()
        {
            if (!hasTradePass)
            {
                modalPanel.Show("Chưa có mật khẩu giao dịch, tạo mới!");
                btnTradePass_OnClick();
            }
            else if(Mobile.text.Length == 0)
            {
                modalPanel.Show("Phải nhập điện thoại trước khi chuyển tiền!");
                btnUpdateInfo_OnClick();
            }
            else
            {
                // Cleared on every opening so values from an earlier transfer are never sent
                // again.
                txtTradeToID.text = string.Empty;
                txtTradeCash.text = string.Empty;
                txtTradeReason.text = string.Empty;
                txtTradePass.text = string.Empty;

                StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(TradeCashHolder, TradeCashHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
            }
            
        }
        /// <summary>
        /// Sets up the shared password form for the login password (passType 1).
        /// </summary>
        public void btnChangePass_OnClick()
        {
            lblOldPass.text = "Mật khẩu cũ";
            lblNewPass.text = "Mật khẩu mới";
            txtOldPass.text = string.Empty;
            txtNewPass.text = string.Empty;
            txtNewPassConfirm.text = string.Empty;

            btnPassSubmit.GetComponentInChildren<Text>().text = "Đổi mật khẩu";
            passType = 1;
            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(ChangePassHolder, ChangePassHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
        }
        /// <summary>
        /// The shared password form runs in one of two modes. With a trade password, the old trade
        /// password is entered and changed (passType 3). Without one, the login password is entered
        /// and a new trade password is created (passType 2).
        /// </summary>
        public void btnTradePass_OnClick()
        {
            if (hasTradePass)
            {
                lblOldPass.text = "Mật khẩu giao dịch";
                lblNewPass.text = "Mật khẩu mới";

                passType = 3;
                btnPassSubmit.GetComponentInChildren<Text>().text = "Đổi mật khẩu";
            }
            else
            {
                lblOldPass.text = "Mật khẩu đăng nhập";
                lblNewPass.text = "Mật khẩu giao dịch";
                passType = 2;
                btnPassSubmit.GetComponentInChildren<Text>().text = "Tạo mật khẩu";
            }
            txtOldPass.text = string.Empty;
            txtNewPass.text = string.Empty;
            txtNewPassConfirm.text = string.Empty;

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(ChangePassHolder, ChangePassHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
        }
        /// <summary>
        /// Only slides the form in; the fields keep whatever they held before.
        /// </summary>
        public void btnCreateUser_OnClick()
        {

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(CreateUserHolder, CreateUserHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
        }
    

        /// <summary>
        /// Only editable fields that hold something count as an update, and the sex toggles count
        /// through toggleMale.interactable because both are locked together. If nothing counts, the
        /// form just closes without a request.
        /// </summary>
        public void btnInfoSubmit_OnClick()
        {
            bool hasUpdate = false;
            if (
					(txtDisplayName.interactable && txtDisplayName.text.Length > 0) ||
					(txtMobile.interactable && txtMobile.text.Length > 0) ||
					(txtEmail.interactable && txtEmail.text.Length > 0) ||
					(toggleMale.interactable && (toggleMale.isOn || toggleFemale.isOn))
					)
			{
				hasUpdate = true;
			}

			if (!hasUpdate)
			{                
				UpdateInfoHide();
				return;
			}
            // Email is validated only when it is still editable and non-empty, since a locked
            // email was already accepted.
            if (txtEmail.interactable && txtEmail.text.Length > 0 && Commons.IsEmail(txtEmail.text) == false)
            {
                modalPanel.Show("Email không đúng!");
                return;
            }


            Waiting.Start();

            ISFSObject objOut = new SFSObject();
            // All fields are sent, including locked ones. Sex is encoded as 1 for male, 2 for
            // female and 0 for neither, and male wins if both toggles are on.
            objOut.PutUtfString("displayName", txtDisplayName.text);
            objOut.PutUtfString("mobile", txtMobile.text);
            objOut.PutUtfString("email", txtEmail.text);
            objOut.PutInt("sex", toggleMale.isOn ? 1 : (toggleFemale.isOn ? 2 : 0));
            
            sfs.Send(new ExtensionRequest("UPDATE_USER_INFO", objOut, sfs.LastJoinedRoom));

        }

        public void btnInfoCancel_OnClick()
        {
            UpdateInfoHide();
        }

        /// <summary>
        /// Reverses btnUpdateInfo_OnClick by bringing the info view back and hiding the form.
        /// </summary>
        private void UpdateInfoHide()
        {

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(UpdateInfoHolder, UpdateInfoHolder.transform.position, new Vector3(0f, 1f), 0.3f));
        }

        /// <summary>
        /// Required fields are checked in order (currency, recipient ID, amount, trade password),
        /// and the first one missing stops the submit with its own message.
        /// </summary>
        public void btnTradeSubmit_OnClick()
        {

            if (!toggleKrao.isOn && !toggleSiling.isOn)
            {
                modalPanel.Show("Chưa chọn loại tiền cần chuyển!");                
                return;
            }
            if (txtTradeToID.text.Length == 0)
            {
                modalPanel.Show("Chưa nhập ID người được chuyển!");                
                return;
            }
            if (txtTradeCash.text.Length == 0)
            {
                modalPanel.Show("Chưa nhập số tiền chuyển!");                
                return;
            }
            if (txtTradePass.text.Length == 0)
            {
                modalPanel.Show("Chưa nhập mật khẩu giao dịch!");                
                return;
            }

            // Parsed with the current culture, so digit grouping and the decimal separator follow
            // the device settings.
            double cash = Convert.ToDouble(txtTradeCash.text);

            // The balance left after the transfer must stay at 50000 or more, based on the local
            // user variable. With 120000, sending 70000 leaves 50000 and passes; sending 80000
            // leaves 40000 and is refused.
            if (toggleKrao.isOn && sfs.MySelf.GetVariable("UserCash").GetDoubleValue() - cash < 50000)
            {
                modalPanel.Show("Số Krao sau khi chuyển phải có tối thiểu 50.000 Krao!");                
                return;
            }
            if (toggleSiling.isOn && sfs.MySelf.GetVariable("UserCash_S").GetDoubleValue() - cash < 50000)
            {
                modalPanel.Show("Số Siling sau khi chuyển phải có tối thiểu 50.000 Siling!");                
                return;
            }

            Waiting.Start();
            ISFSObject objOut = new SFSObject();
            // Each toggle maps to its currency code; the checks above guarantee one of them is on.
            if (toggleKrao.isOn)
            {
                objOut.PutUtfString("currencyCode", "KMK");
            }
            else if (toggleSiling.isOn)
            {
                objOut.PutUtfString("currencyCode", "KMS");
            }
            objOut.PutUtfString("userID", txtTradeToID.text);
            objOut.PutDouble("tradeCash", cash);
            objOut.PutUtfString("tradeReason", txtTradeReason.text);
            // The trade password goes out as the Util.CalculateMD5Hash result, never as the typed
            // text.
            objOut.PutUtfString("tradePass", Util.CalculateMD5Hash(txtTradePass.text));

            sfs.Send(new ExtensionRequest("TRADE_CASH", objOut, sfs.LastJoinedRoom));
        }

        public void btnTradeCancel_OnClick()
        {
            TradeHide();
        }

        private void TradeHide()
        {

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(TradeCashHolder, TradeCashHolder.transform.position, new Vector3(0f, 1f), 0.3f));
        }

        /// <summary>
        /// Checks that the first field is filled, the new password has at least 6 characters and
        /// the confirmation matches. The messages change for passType 2, where the first field is
        /// the login password.
        /// </summary>
        public void btnPassSubmit_OnClick()
        {
            if (txtOldPass.text.Length == 0)
            {
                if (passType == 2)
                {
                    modalPanel.Show("Chưa nhập mật khẩu đăng nhập!");                    
                }else
                    modalPanel.Show("Chưa nhập mật khẩu cũ!");                
                return;
            }
            if (txtNewPass.text.Length < 6)
            {
                modalPanel.Show("Mật khẩu phải tối thiểu 6 ký tự!");                
                return;
            }
            if (txtNewPass.text != txtNewPassConfirm.text)
            {
                if (passType == 2)
                {
                    modalPanel.Show("Mật khẩu xác nhận không khớp với mật khẩu giao dịch!");                    
                }
                else
                    modalPanel.Show("Mật khẩu xác nhận không khớp với mật khẩu mới!");                
                return;
            }

            Waiting.Start();

            ISFSObject objOut = new SFSObject();
            // All three values are hashed with Util.CalculateMD5Hash; the confirmation is sent as
            // well so the server can check it again.
            objOut.PutUtfString("oldPass", Util.CalculateMD5Hash(txtOldPass.text));
            objOut.PutUtfString("newPass", Util.CalculateMD5Hash(txtNewPass.text));
            objOut.PutUtfString("newPassConfirm", Util.CalculateMD5Hash(txtNewPassConfirm.text));

            // passType, set when the form was opened, picks the command; the reply comes back
            // under the same name in ResponseReceived.
            if (passType == 1) 
                sfs.Send(new ExtensionRequest("CHANGE_PASS", objOut, sfs.LastJoinedRoom));
            else if(passType == 2)
                sfs.Send(new ExtensionRequest("CREATE_TRADE_PASS", objOut, sfs.LastJoinedRoom));
            else if (passType == 3)
                sfs.Send(new ExtensionRequest("CHANGE_TRADE_PASS", objOut, sfs.LastJoinedRoom));

        }

        public void btnPassCancel_OnClick()
        {
            PassHide();
        }

        /// <summary>
        /// Shared by the three password flows, since they all use ChangePassHolder.
        /// </summary>
        private void PassHide()
        {

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(ChangePassHolder, ChangePassHolder.transform.position, new Vector3(0f, 1f), 0.3f));
        }

        /// <summary>
        /// Same length-6 and confirmation rules as the password form; the user name only has to be
        /// non-empty.
        /// </summary>
        public void btnCreateSubmit_OnClick()
        {           

            if (txtCreateUserName.text.Length == 0)
            {
                modalPanel.Show("Chưa chọn tên đăng nhập!");                
                return;
            }
            if (txtCreatePass.text.Length < 6)
            {
                modalPanel.Show("Mật khẩu phải tối thiểu 6 ký tự!");                
                return;
            }
            if (txtCreatePass.text != txtCreatePassConfirm.text)
            {
                modalPanel.Show("Mật khẩu xác nhận không khớp!");                
                return;
            }

            Waiting.Start();

            ISFSObject objOut = new SFSObject();
            objOut.PutUtfString("userName", txtCreateUserName.text);
            objOut.PutUtfString("newPass", Util.CalculateMD5Hash(txtCreatePass.text));
            objOut.PutUtfString("newPassConfirm", Util.CalculateMD5Hash(txtCreatePassConfirm.text));

            sfs.Send(new ExtensionRequest("CREATE_USER", objOut, sfs.LastJoinedRoom));
        }

        public void btnCreateCancel_OnClick()
        {
            CreateHide();

        }

        private void CreateHide()
        {

            StartCoroutine(Commons.MoveObjectToPos(UserInfoHolder, UserInfoHolder.transform.position, new Vector3(1f, 1f, 1f), 0.3f));
            StartCoroutine(Commons.MoveObjectToPos(CreateUserHolder, CreateUserHolder.transform.position, new Vector3(0f, 1f), 0.3f));
        }

        /// <summary>
        /// Removes every listener on the connection; sfs itself stays connected.
        /// </summary>
        private void reset()
        {
            sfs.RemoveAllEventListeners();            
        }

        /// <summary>
        /// Goes to the top-up scene without removing listeners first, unlike btnBack_Click.
        /// </summary>
        public void NapGold()
        {
            AutoFade.LoadLevel("Syrevia NapTien");
        }

        //avatar
        private void BindAvatarTemplate()
        {
            // Rebuilds the picker from scratch. Old children are destroyed last to first, then one
            // item is made for each sprite except the two named ones that are left out of the
            // picker.
            avatarSpriteResource = Resources.LoadAll<Sprite>("Sprites/Avatar"); 
            lstAvatar.Clear();
            int tempCount = this.panelAvatarScrollContent.transform.childCount - 1;
            for (int i = tempCount; i >= 0; i--)
            {
                Destroy(this.panelAvatarScrollContent.transform.GetChild(i).gameObject);
            }
            for (int i = 0; i < avatarSpriteResource.Length; i++)
            {
                if(avatarSpriteResource[i].name != "avatar_vien" && avatarSpriteResource[i].name != "avatarTimer")
                {
                    AvatarItem gItem = new AvatarItem();
                    gItem.avatarName = avatarSpriteResource[i].name;
                    gItem.changeAvatar = new Button.ButtonClickedEvent();
                    // gItem is declared inside the loop, so each listener captures its own item
                    // and sends that avatar's name.
                    gItem.changeAvatar.AddListener(delegate
                    {
                        ChangeAvatar(gItem.avatarName);
                    });
                    lstAvatar.Add(gItem);
                }
                
            }
            for (int i = 0; i < lstAvatar.Count; i++)
            {
                // One grid entry per list item; its image is the first sprite whose name matches
                // the avatar name.
                GameObject tempEntity = Instantiate(avatarEntity);
                AvatarEntity tempAvatarEntity = tempEntity.GetComponent<AvatarEntity>();
                tempAvatarEntity.avatarname = lstAvatar[i].avatarName;
                tempAvatarEntity.imgAvatar.sprite = Array.Find(avatarSpriteResource, s => s.name == tempAvatarEntity.avatarname);
                // The item's prepared event object replaces the button's own onClick instead of
                // adding a listener.
                tempAvatarEntity.button.onClick = lstAvatar[i].changeAvatar;
                tempEntity.transform.SetParent(this.panelAvatarScrollContent);
                tempEntity.transform.localScale = new Vector3(1, 1, 0);
            }        
        }

        /// <summary>
        /// The inner panel starts at scale zero and is animated up to (1,1,1).
        /// </summary>
        public void ShowPanelAvatar()
        {
            panelAvatar.SetActive(true);
            panelAvatar.transform.GetChild(0).localScale = Vector3.zero;
            StartCoroutine(Commons.MoveObjectToPos(panelAvatar.transform.GetChild(0).gameObject, panelAvatar.transform.GetChild(0).position, new Vector3(1f, 1f, 1f), 0.3f));
        }

        /// <summary>
        /// Closes the picker only when the pointer is outside the inner panel. corners[0] is
        /// bottom-left and corners[2] is top-right, so a click inside the panel leaves it open.
        /// </summary>
        public void ClosePanelAvatar()
        {
            RectTransform panelRect = panelAvatar.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mousePosition = Input.mousePosition;
            Vector3[] corners = new Vector3[4];
            panelRect.GetWorldCorners(corners);
            if (mousePosition.x < corners[0].x || mousePosition.x > corners[2].x || mousePosition.y < corners[0].y || mousePosition.y > corners[2].y)
                StartCoroutine(AvatarHide());
        }

        /// <summary>
        /// Waits 0.4 s, a little longer than the 0.3 s animation, before deactivating so the shrink
        /// can finish.
        /// </summary>
        IEnumerator AvatarHide()
        {
            StartCoroutine(Commons.MoveObjectToPos(panelAvatar.transform.GetChild(0).gameObject, panelAvatar.transform.GetChild(0).position, new Vector3(0f, 0f, 0f), 0.3f));
            yield return new WaitForSeconds(0.4f);
            panelAvatar.SetActive(false);
        }

        // change avatar
        private void ChangeAvatar(string name)
        {
            // Sent through ConnectionManager.SendRequest instead of sfs.Send; the reply is handled
            // as CHANGE_USER_AVATAR in ResponseReceived.
            Waiting.Start();
            ISFSObject objOut = new SFSObject();
            objOut.PutUtfString("token", GameUserData.getUserToken());
            objOut.PutUtfString("userAvatar", name);
            ConnectionManager.SendRequest("CHANGE_USER_AVATAR", objOut);
        }

        //GIAO DICH
        public void GetGiaoDich()
        {
            // Asks for the history of the type in transType; BindGiaoDich renders the reply.
            Waiting.Start();

            ISFSObject objOut = new SFSObject();
            objOut.PutInt("transType", transType);

            sfs.Send(new ExtensionRequest("GET_GIAO_DICH", objOut, sfs.LastJoinedRoom));
        }

        public void btnNapThe_OnClick()
        {
            transType = 1; //Nap The

            btnNapThe.GetComponentInChildren<Text>().color = new Color32(232, 182, 14, 255);
            btnChuyenTien.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChoiGame.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnThuong.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);

            btnNapThe.interactable = false;
            btnChuyenTien.interactable = true;
            btnChoiGame.interactable = true;
            btnThuong.interactable = true;

            GetGiaoDich();
        }

        public void btnChuyenTien_OnClick()
        {
            transType = 2; //Chuyen Tien

            btnNapThe.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChuyenTien.GetComponentInChildren<Text>().color = new Color32(232, 182, 14, 255);
            btnChoiGame.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnThuong.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);

            btnNapThe.interactable = true;
            btnChuyenTien.interactable = false;
            btnChoiGame.interactable = true;
            btnThuong.interactable = true;

            GetGiaoDich();
        }

        public void btnChoiGame_OnClick()
        {
            transType = 3; //Choi Game

            btnNapThe.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChuyenTien.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChoiGame.GetComponentInChildren<Text>().color = new Color32(232, 182, 14, 255);
            btnThuong.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);

            btnNapThe.interactable = true;
            btnChuyenTien.interactable = true;
            btnChoiGame.interactable = false;
            btnThuong.interactable = true;

            GetGiaoDich();
        }

        public void btnThuong_OnClick()
        {
            transType = 4; //Thuong

            btnNapThe.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChuyenTien.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnChoiGame.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 255);
            btnThuong.GetComponentInChildren<Text>().color = new Color32(232, 182, 14, 255);

            btnNapThe.interactable = true;
            btnChuyenTien.interactable = true;
            btnChoiGame.interactable = true;
            btnThuong.interactable = false;

            GetGiaoDich();
        }

        /// <summary>
        /// -1 until the first list is bound. After that it is the index (0 or 1) of the TransBody
        /// child that holds the visible list.
        /// </summary>
        int transHolderActive = -1;
        /// <summary>
        /// Header columns 3 (recipient ID) and 4 (game) are shown by type: neither for 1, the ID
        /// for 2, and the game for 3 and 4. The list is double-buffered: the first bind fills child
        /// 0 with no animation, and each later bind fills the other child and slides it in.
        /// </summary>
        public void BindGiaoDich(ISFSObject pars)
        {
            bool isAnim = false;
            if (transType == 1) //Nap the
            {
                TransHeader.transform.GetChild(3).gameObject.SetActive(false);
                TransHeader.transform.GetChild(4).gameObject.SetActive(false);
            }
            else if (transType == 2) //Chuyen tien
            {
                TransHeader.transform.GetChild(3).gameObject.SetActive(true);
                TransHeader.transform.GetChild(4).gameObject.SetActive(false);
            }
            else if (transType == 3) //Choi game
            {
                TransHeader.transform.GetChild(3).gameObject.SetActive(false);
                TransHeader.transform.GetChild(4).gameObject.SetActive(true);
            }
            else if (transType == 4) //Thuong
            {
                TransHeader.transform.GetChild(3).gameObject.SetActive(false);
                TransHeader.transform.GetChild(4).gameObject.SetActive(true);
            }

            GameObject transHolder1 = null;
            GameObject transHolder2 = null;
            if (transHolderActive == -1)
            {
                transHolderActive = 0;
                transHolder1 = TransBody.transform.GetChild(0).gameObject; 
            }
            else
            {
                // For example, with active 0 the old list is child 0, active becomes 1, and the
                // new rows go into child 1.
                transHolder2 = TransBody.transform.GetChild(transHolderActive).gameObject;
                if (transHolderActive == 0)
                    transHolderActive = 1;
                else
                    transHolderActive = 0;
                transHolder1 = TransBody.transform.GetChild(transHolderActive).gameObject;
                isAnim = true;
            }

            // Each entry becomes one TransItem row, whose children 0 to 4 are date, amount,
            // reason, recipient ID and game.
            ISFSArray transArr = pars.GetSFSArray("transList");

            Transform parent = transHolder1.transform;
            for (int i = 0; i < transArr.Count; i++)
            {
                ISFSObject transObj = transArr.GetSFSObject(i);

                GameObject _transItem = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/TransItem"));
                _transItem.transform.SetParent(parent);
                _transItem.transform.localScale = new Vector3(1f, 1f, 1f);

                //Ngày
                _transItem.transform.GetChild(0).GetComponent<Text>().text = transObj.GetUtfString("transDate");

                //Giá trị
                double transCash = transObj.GetDouble("transCash");

                // KMK gets the suffix "K"; every other currency code gets "S".
                string cc = transObj.GetUtfString("transCC");
                if(cc.Equals ("KMK"))
                {
                    cc = "K";
                }else
                {
                    cc = "S";
                }
                // The sign is written before the "$", e.g. -25000 in KMK shows as "-$25,000K" and
                // 25000 as "$25,000K".
                if (transCash >= 0)
                {
                    _transItem.transform.GetChild(1).GetComponent<Text>().text = string.Format("${0:N0}"+ cc, transCash);
                }
                else
                {
                    transCash *= -1;
                    _transItem.transform.GetChild(1).GetComponent<Text>().text = string.Format("-${0:N0}" + cc, transCash);
                }

                //Diễn giải
                _transItem.transform.GetChild(2).GetComponent<Text>().text = "   " + transObj.GetUtfString("transReason");

                // Columns in each row are hidden or filled by type, the same way as the header
                // above.
                if (transType == 1) //Nap the
                {
                    _transItem.transform.GetChild(3).gameObject.SetActive(false);
                    _transItem.transform.GetChild(4).gameObject.SetActive(false);
                }
                else if (transType == 2) //Chuyen tien
                {
                    _transItem.transform.GetChild(3).GetComponent<Text>().text = transObj.GetUtfString("transUserID");
                    _transItem.transform.GetChild(4).gameObject.SetActive(false);
                }
                else if (transType == 3 || transType == 4) //Choi game || Thuong
                {
                    _transItem.transform.GetChild(3).gameObject.SetActive(false);

                    // Maps the game's zone name, compared case-insensitively, to a display name.
                    // Null gives an empty cell, two zone constants share the same label, and any
                    // zone not listed gets a fixed fallback label.
                    if (transObj.GetUtfString("transGame") == null)
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = string.Empty;
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_BA_CAY.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Ba cây";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_CHAN.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Chắn";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_CO_TUONG.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Cờ tướng";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_CO_UP.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Cờ úp";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_LIENG.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Liêng";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_MAU_BINH.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Mậu binh";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_SAM_LOC.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Sâm lốc";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_TA_LA.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Phỏm";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_TLMN.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Tiến lên miền Nam";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_XI_TO.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Xì tố";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_XOC_DIA.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Xóc đĩa";
                    }
                    else if (transObj.GetUtfString("transGame").ToUpper() == Config.SFS_ZONE_XOC_DIA_NEW.ToUpper())
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Xóc đĩa";
                    }
                    else
                    {
                        _transItem.transform.GetChild(4).GetComponent<Text>().text = "Syrevia";
                    }
                }
            }

            //fill row
            for (int i = transArr.Count; i < 6; i++)
            {
                // Pads the list to at least 6 rows with blank items, e.g. 2 transactions get 4
                // blanks; 6 or more get none.
                GameObject _transItem = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/TransItem"));
                _transItem.transform.SetParent(parent);
                _transItem.transform.localScale = new Vector3(1f, 1f, 1f);

                _transItem.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                _transItem.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
                _transItem.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
                _transItem.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
                _transItem.transform.GetChild(4).GetComponent<Text>().text = string.Empty;

            }

            // transHolder2 is null on the first bind, which is why isAnim is false then.
            StartCoroutine(TransHolderAnim(transHolder1, transHolder2, isAnim));
        }

        /// <summary>
        /// Slides the new list to the old list's spot while the old one moves an equal distance the
        /// other way. With the old centre at x = 100 and the new at x = 500, the old list moves to
        /// 100 - 400 = -300.
        /// </summary>
        IEnumerator TransHolderAnim(GameObject transScrollHolder1, GameObject transScrollHolder2, bool isAnim = true)
        {
            if (isAnim)
            {                
                Vector3 pos2 = Commons.CenterPosOfRectTransform(transScrollHolder2.GetComponent<RectTransform>());
                Vector3 pos1 = Commons.CenterPosOfRectTransform(transScrollHolder1.GetComponent<RectTransform>());

                Vector3 tempPos = pos2;
                tempPos.x -= pos1.x - pos2.x;     

                StartCoroutine(Commons.MoveObjectToPos(transScrollHolder2, tempPos, new Vector3(1f, 1f, 1f), 0.3f));
                StartCoroutine(Commons.MoveObjectToPos(transScrollHolder1, pos2, new Vector3(1f, 1f, 1f), 0.3f));

                TransBody.GetComponent<ScrollRect>().content = transScrollHolder1.GetComponent<RectTransform>();

                // Once the 0.3 s slide is done, the new list becomes the scroll content and
                // scrolls to the top. The old holder goes back to the new list's start position
                // and is emptied, ready for the next swap.
                yield return new WaitForSeconds(0.3f);
                ScrollRect sr = TransBody.GetComponent<ScrollRect>();
                sr.content = transScrollHolder1.GetComponent<RectTransform>();
                sr.ScrollToTop();

                transScrollHolder2.transform.position = pos1;
                int maxIdx = transScrollHolder2.transform.childCount - 1;
                for (int i = maxIdx; i >= 0; i--)
                {
                    Destroy(transScrollHolder2.transform.GetChild(i).gameObject);
                }
            }
            else
            {
                // First bind: no slide, just scroll the freshly filled list to the top after the
                // same delay.
                yield return new WaitForSeconds(0.3f);

                ScrollRect sr = TransBody.GetComponent<ScrollRect>();
                sr.ScrollToTop();
            }
        }

        // THONG TIN CHIEN CONG
        private void GetUserGamesRecord()
        {
            // The request is keyed on the UserID user variable, not on the session token.
            Waiting.Start();
            ISFSObject objOut = new SFSObject();
            objOut.PutUtfString("userID", sfs.MySelf.GetVariable("UserID").GetStringValue());

            sfs.Send(new ExtensionRequest("GET_USER_GAMES_RECORD", objOut, sfs.LastJoinedRoom));
        }

        /// <summary>
        /// Clears the records list, then builds one row per element of the JSON array carried as a
        /// string in "result".
        /// </summary>
        private IEnumerator BindUserGamesRecord(ISFSObject pars)
        {
            Transform RecordHolder = panelChienCong.transform.GetChild(0).GetChild(0);
            int maxIdx = RecordHolder.childCount - 1;
            for (int i = maxIdx; i >= 0; i--)
            {
                Destroy(RecordHolder.GetChild(i).gameObject);
            }

            JSONArray jArr = new JSONArray();
            jArr = JSON.Parse(pars.GetUtfString("result")).AsArray;

            for(int i = 0; i < jArr.Count; i++)
            {
                GameObject item = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/UserGamesRecordItem"));
                item.transform.SetParent(RecordHolder);
                item.transform.localScale = new Vector3(1f, 1f, 1f);
                item.transform.localPosition = new Vector3(1f, 1f, 1f);

                UserGamesRecordItem cItem = item.GetComponent<UserGamesRecordItem>();                
                cItem.SetIcon(jArr[i]["zone_name"].Value);

                // The two zones compared here show total_exp labelled Elo; every other game shows
                // its level.
                if (jArr[i]["zone_name"].Value == Config.SFS_ZONE_CO_TUONG || jArr[i]["zone_name"].Value == Config.SFS_ZONE_CO_UP)
                {
                    cItem.LevelLabel.text = "Elo";
                    cItem.Level.text = jArr[i]["total_exp"].Value;
                }
                else
                {
                    cItem.LevelLabel.text = "Level";
                    cItem.Level.text = jArr[i]["level"].Value;
                }
                                
                cItem.GameName.text = jArr[i]["game_name"].Value.ToUpper();
                cItem.TotalPlays.text = jArr[i]["total_game"].Value;
                cItem.TotalWins.text = jArr[i]["total_win"].Value;
                // The win rate is rounded from a decimal division, e.g. 7 wins in 9 games gives
                // 77.77… and shows "78%". Math.Round rounds halves to even, so 1 win in 8 gives
                // "12%". A game count of 0 shows "#".
                if (jArr[i]["total_game"].AsInt > 0)
                    cItem.WinRate.text = String.Format("{0}%", Math.Round(jArr[i]["total_win"].AsInt * 100 / (decimal)jArr[i]["total_game"].AsInt));
                else
                    cItem.WinRate.text = "#";
            }
            
            // Waits for the new rows to lay out before scrolling to the top.
            yield return new WaitForSeconds(0.3f);
            ScrollRect sr = panelChienCong.transform.GetChild(0).GetComponent<ScrollRect>();
            sr.ScrollToTop();
        }

        // GLOBAL INVITATION
        // =======================================
        private void OnInvitation(BaseEvent evt)
        {
            // Ignored when GameUserData reports invites blocked. Otherwise it overwrites any
            // earlier invitation's fields and prompts with the same two buttons as the pushed
            // FRIEND_REQUEST_INVITE_GAME case.
            if (!GameUserData.IsBlockInvite())
            {
                Invitation invitation = evt.Params["invitation"] as Invitation;                
                string invitationMsg = invitation.Params.GetUtfString("msg");
                invitationZone = invitation.Params.GetUtfString("zone_name");
                invitationGameName = invitation.Params.GetUtfString("gameName");
                invitationRoomID = invitation.Params.GetInt("roomID");
                invitationRoomPassword = invitation.Params.GetUtfString("password");
                invitationGameServerId = invitation.Params.ContainsKey("game_server_id") ? invitation.Params.GetUtfString("game_server_id") : Config.SFS_DEFAULT_HOST;
                invitationHost = invitation.Params.ContainsKey("host") ? invitation.Params.GetUtfString("host") : Config.SFS_DEFAULT_HOST;
                invitationPort = invitation.Params.ContainsKey("port") ? invitation.Params.GetInt("port") : Config.SFS_DEFAULT_TCP_PORT;

                modalPanel.Show(invitationMsg, string.Empty, false, "Ừ thì vào", "Cứ từ từ", InvitationOK, InvitationCancel);
            }
            
        }

        private void InvitationOK()
        {            
            // An invitation to another zone needs a new connection; one in the current zone, or
            // with an empty zone, joins straight away.
            if (invitationZone != string.Empty && invitationZone != sfs.CurrentZone)
            {
                // Chuyen toi phong muon vao de choi
                JoinOtherZone(invitationZone, invitationHost, invitationPort, invitationGameServerId);
            }
            else
            {
                InvitationJoinRoom();
            }
        }

        private void InvitationJoinRoom()
        {
            // Sends the current zone, the invited room ID and the user ID, and adds the password
            // only when one was given.
            ISFSObject dataJoinRoom = SFSObject.NewInstance();
            dataJoinRoom.PutUtfString("zonename", sfs.CurrentZone);
            dataJoinRoom.PutInt("roomid", invitationRoomID);
            dataJoinRoom.PutUtfString("userID", GameUserData.getUserID());
            if (!string.IsNullOrEmpty(invitationRoomPassword))
            {
                dataJoinRoom.PutUtfString("password", invitationRoomPassword);
            }

            ConnectionManager.SendRequest("USER_JOIN_ROOM", dataJoinRoom);

            modalPanel.ClosePanel();

            // Clearing invitationZone stops GetUserInfo_Success from rejoining on the next
            // user-info reply. Host, port and server ID stay as they are until the next invitation
            // overwrites them.
            invitationRoomPassword = string.Empty;
            invitationRoomID = -1;
            invitationZone = string.Empty;
            invitationGameName = string.Empty;
        }

        /// <summary>
        /// Clears the same fields as InvitationJoinRoom so a later user-info reply is not mistaken
        /// for an invitation flow.
        /// </summary>
        private void InvitationCancel()
        {
            // close dialog box
            modalPanel.ClosePanel();
            invitationRoomPassword = string.Empty;
            invitationRoomID = -1;
            invitationZone = string.Empty;
            invitationGameName = string.Empty;
        }

        public void JoinOtherZone(string otherZone, string host, int port, string gameServerId)
        {
            // Only a game server the client knows: its default host or the one the server gave this user
            bool knownHost = host == Config.SFS_DEFAULT_HOST || (sfs.MySelf.ContainsVariable(Vars.USER_CURRENT_GAME_HOST) && sfs.MySelf.GetVariable(Vars.USER_CURRENT_GAME_HOST).GetStringValue() == host);
            // The old connection loses its listeners before disconnecting, so its disconnect does
            // not reach OnConnectionLost and send the user to Login.
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
            sfs = new SmartFox();
            // Thread-safe mode queues events for ProcessEvents, which FixedUpdate keeps calling on
            // the new sfs.
            sfs.ThreadSafeMode = true;
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);            
            sfs.AddEventListener(SFSEvent.INVITATION, OnInvitation);
            ConfigData cfg = new ConfigData();
            // An unknown host falls back to the default host and default port together, ignoring
            // the port that came with the invitation.
            cfg.Host = knownHost ? host : Config.SFS_DEFAULT_HOST;
            cfg.Port = knownHost ? port : Config.SFS_DEFAULT_TCP_PORT;
            cfg.Zone = otherZone;
            // Stored before connecting because OnLogin reads it back to report the user's state.
            GameUserData.setGameServerId(gameServerId);
            sfs.Connect(cfg);
        }
       
        /// <summary>
        /// Hands the connection to ConnectionManager without this screen's listeners, then loads
        /// the table scene for the current zone.
        /// </summary>
        public void JoinRoomSuccess(SFSObject pars)
        {
            bool status = pars.GetBool("status");
            if (status == true)
            {
                sfs.RemoveAllEventListeners();
                ConnectionManager.Connection = sfs;
                Util.LoadTableGame(sfs.CurrentZone);
            }
        }

        private void OnConnection(BaseEvent evt)
        {
            // Logs in only when an invitation zone is pending and the connection succeeded;
            // otherwise it shows a busy-server message.
            if (invitationZone != string.Empty && (bool)evt.Params["success"])
            {
                // The new connection becomes the shared one here, before login finishes.
                ConnectionManager.Connection = sfs;
                string md5Password = Util.CalculateMD5Hash(GameUserData.getPassword());                  
                SFSObject loginObj = SFSObject.NewInstance();
                loginObj.PutUtfString ("type", GameUserData.getLoginType());
                // Account types other than "login" also send the social ID and name.
                if (GameUserData.getLoginType() != "login")
                {
                    loginObj.PutUtfString("socialID",GameUserData.getSocialID ());
                    loginObj.PutUtfString("displayName",GameUserData.getSocialName());
                }
                loginObj.PutUtfString("pass", md5Password);
                string zone = invitationZone == string.Empty ? Config.SFS_DEFAULT_ZONE : invitationZone;
                sfs.Send(new LoginRequest(GameUserData.getUserName(), GameUserData.getPassword(), zone, loginObj));//login moi
            }
            else
            {
                modalPanel.Show("Server đang quá tải vui lòng chờ một chút");
            }
        }

        /// <summary>
        /// After the invitation login, this marks the game being entered and sets the user online
        /// for the stored server. LoadUserInfo then causes GetUserInfo_Success to call
        /// InvitationJoinRoom.
        /// </summary>
        private void OnLogin(BaseEvent evt)
        {
            if (invitationZone != string.Empty)
            {
                GameUserData.setEnterGame(invitationGameName);
                StartCoroutine(UserFriends.ChangeState(UserFriends.USER_STATE_ONLINE, GameUserData.getGameServerId()));
                LoadUserInfo();
            }
        }

        /// <summary>
        /// A failed login drops the new connection and shows the server's error text.
        /// </summary>
        private void OnLoginError(BaseEvent evt)
        {
            sfs.Disconnect();
            modalPanel.Show((string)evt.Params["errorMessage"]);
        }
    }
}
