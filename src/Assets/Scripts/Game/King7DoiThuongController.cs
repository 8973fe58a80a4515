/*
 * A Unity controller for a reward-redemption screen that lists award items under two tabs and
 * sends redemption requests over a SmartFox connection. Awake takes the shared connection,
 * registers handlers, opens the first tab and asks for user info. OnResponse then routes each
 * server reply by its "cmd" value to binding, redemption or room-join steps. BindAwards fills a
 * per-tab list, and LoadAwardItem downloads each picture in turn and builds its UI entry.
 * Invitations store their target in fields that a reconnect path reads when it logs into another
 * zone, fetches user info and joins the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Logging;
using Sfs2X.Util;
using Sfs2X.Entities.Invitation;
using Scripts.Network;
using Syrevia.Utility;

namespace Syrevia.Game
{
    public class King7DoiThuongController : MonoBehaviour
    {

        /// <summary>
        /// The live connection; JoinOtherZone replaces it with a new instance, and the handlers
        /// always use whichever one is current.
        /// </summary>
        SmartFox sfs;
        MenuDialog menuDialog;
        public Button btnTheCao, btnVatPham;
        public List<AwardItem> lstCards, lstItems;

        public GameObject panelTabTheCao, panelTabVatPham;
        public RectTransform panelTheCaoContent, panelVatPhamContent;
        public GameObject awardEntity;
        private ModalPanel modalPanel;
        private DisplayManager displayManager;
        private SettingDialog settingDialog;
        private GopYDialog gopYDialog;
        /// <summary>
        /// Set by LoadAwardItem once a tab's last entry is processed and never reset here, so
        /// ChangeTab_Click skips re-requesting a tab that has already loaded.
        /// </summary>
        public bool isLoadedTheCao, isLoadedVatPham;
        /// <summary>
        /// 1 means the card tab and 2 the item tab; BuyItem and btnOK_Click read it to pick the
        /// prompt text and the awardType sent.
        /// </summary>
        public int selectedTab = 1;
        /// <summary>
        /// Set by BuyItem and sent by btnOK_Click, so it carries the chosen item across the
        /// confirmation dialog.
        /// </summary>
        public string selectedCommodityCode = String.Empty;
        public string userEmail = String.Empty;
        public string userMobile = String.Empty;

        /// <summary>
        /// A non-empty invitationZone marks an invitation in progress; GetUserInfo, OnConnection
        /// and OnLogin change behaviour on it, and InvitationCancel or a failed join clears it.
        /// </summary>
        string invitationGameName = String.Empty;
        string invitationZone = String.Empty;
        int invitationRoomID = -1;
        string invitationRoomPassword = String.Empty;

        // Use this for initialization
        void Awake()
        {
            // Without an initialized connection the scene goes to Login and returns before any
            // dialog is fetched, leaving sfs null so FixedUpdate does nothing.
            if (ConnectionManager.IsInitialized)
            {
                sfs = ConnectionManager.Connection;
                sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
                sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
                sfs.AddEventListener(SFSEvent.INVITATION, OnInvitation);
            }else
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            modalPanel = ModalPanel.Instance();
            modalPanel.Style = ModelStyle.DEFAULT;
            modalPanel.Opacity = 0.9f;
            menuDialog = MenuDialog.Instance();
            settingDialog = SettingDialog.Instance();
            gopYDialog = GopYDialog.Instance();
            // Opening tab 1 here sends the first GET_AWARD_ITEMS request.
            ChangeTab_Click(1);
            LoadUserInfo();
        }

        void Start()
        {
            // A pending bonus message is shown once and then cleared, so it won't appear again on
            // a later scene load.
            if (ApplicationModel.bonusCoin > 0)
            {
                modalPanel.Show(ApplicationModel.messageBonusCoin);
                ApplicationModel.bonusCoin = 0;
                ApplicationModel.messageBonusCoin = string.Empty;
            }
        }

        void FixedUpdate()
        {
            // Queued SmartFox events are dispatched here, so every handler in this class runs on
            // Unity's main thread during FixedUpdate.
            if (sfs != null)
                sfs.ProcessEvents();
        }

        private void OnResponse(BaseEvent evt)
        {
            string cmd = (string)evt.Params["cmd"];

            SFSObject pars = (SFSObject)evt.Params["params"];
            // For most commands a false status shows the server message and stops. For
            // GET_USER_INFO and USER_JOIN_ROOM the code shows the message and then still falls
            // through to the switch below.
            if(!pars.GetBool("status") && cmd != "GET_USER_INFO" && cmd != "USER_JOIN_ROOM")
            {
                string message = pars.GetUtfString("message");
                modalPanel.Show(message);
                return;
            }

            if (!pars.GetBool("status") && (cmd == "GET_USER_INFO" || cmd == "USER_JOIN_ROOM"))
            {
                string message = pars.GetUtfString("message");
                modalPanel.Show(message);
                // If an invitation was underway, it is abandoned and the client reconnects to the
                // default zone. The zone is cleared first, so OnConnection logs in to the default
                // zone.
                if(invitationZone != string.Empty)
                {
                    invitationZone = string.Empty;
                    JoinOtherZone(Config.SFS_DEFAULT_ZONE);
                }
            }

            switch (cmd)
            {
                case "GET_USER_INFO":
                    GetUserInfo(pars);
                    break;
                case "GET_AWARD_ITEMS":
                    BindAwards(pars);
                    break;
                case "AWARD_ITEMS":
                    BindAwardItems(pars);
                    break;
                case "USER_JOIN_ROOM":
                    JoinRoomSuccess(pars);
                    break;
                case "PLAYER_CHANGE_CASH":
                    if (sfs.MySelf != null)
                    {
                        string message = pars.GetUtfString("userMessageAffect");
                        modalPanel.Show(message);
                    }
                    break;
                default:
                    break;
            } // end switch
        }

        /// <summary>
        /// Handles the AWARD_ITEMS reply by showing its message; the redemption itself is decided
        /// by the server.
        /// </summary>
        private void BindAwardItems(SFSObject pars)
        {
            String message = pars.GetUtfString("message");
            modalPanel.Show(message);
        }

        /// <summary>
        /// Waiting is stopped in GetUserInfo's normal branch once the reply arrives.
        /// </summary>
        private void LoadUserInfo()
        {
            Waiting.Start();
            ISFSObject data = new SFSObject();
            data.PutUtfString("token", GameUserData.getUserToken());
            sfs.Send(new ExtensionRequest("GET_USER_INFO", data, sfs.LastJoinedRoom));
        }

		/// <summary>
		/// After an invitation reconnect, the user-info reply triggers the room join instead of
		/// storing contact details.
		/// </summary>
		private void GetUserInfo(SFSObject pars)
        {
            if(invitationZone != string.Empty)
            {
                InvitationJoinRoom();
            }else
            {
                userMobile = pars.GetUtfString("mobile");
                userEmail = pars.GetUtfString("email");
                Waiting.Stop();
            }            
        }

        /// <summary>
        /// Active tab: Thecao or VatPham
        /// </summary>
        /// <param name="index"> 1 is thecao, 2 is vatpham</param>
        public void ChangeTab_Click(int index)
        {
            // The active tab gets the cg_alertbox_btn1 sprite and the other tab gets
            // cg_alertbox_btnxanh.
            btnTheCao.image.sprite = index == 1 ? Resources.Load<Sprite>("Sprites/Alert/cg_alertbox_btn1") : Resources.Load<Sprite>("Sprites/Alert/cg_alertbox_btnxanh");
            btnVatPham.image.sprite = index == 2 ? Resources.Load<Sprite>("Sprites/Alert/cg_alertbox_btn1") : Resources.Load<Sprite>("Sprites/Alert/cg_alertbox_btnxanh");
            if (index == 1)
            {
                // The award list is requested only until the tab has loaded; the reply reaches
                // BindAwards through OnResponse.
                if (!isLoadedTheCao)
                {
                    ISFSObject data = SFSObject.NewInstance();
                    data.PutUtfString("awardType", "PPC");
                    ConnectionManager.SendRequest("GET_AWARD_ITEMS", data);
                    Waiting.Start();
                }
                panelTabTheCao.SetActive(true);
                panelTabVatPham.SetActive(false);
                this.selectedTab = 1;
            }
            else
            {
                if (!isLoadedVatPham)
                {
                    ISFSObject data = SFSObject.NewInstance();
                    data.PutUtfString("awardType", "OTHER");
                    ConnectionManager.SendRequest("GET_AWARD_ITEMS", data);
                    Waiting.Start();
                }
                panelTabTheCao.SetActive(false);
                panelTabVatPham.SetActive(true);
                this.selectedTab = 2;
            }
        }

        public void btnMenu_Click()
        {
            menuDialog.Show();
        }

        public void btnBack_Click()
        {
            sfs.RemoveAllEventListeners();
            AutoFade.LoadLevel ("Syrevia Games");
        }

        /// <summary>
        /// An awardType of "PPC" maps to tab 1 and any other value to tab 2. The tab's list and its
        /// existing UI children are cleared before rebuilding.
        /// </summary>
        public void BindAwards(ISFSObject pms)
        {
            int type = pms.GetUtfString("awardType") == "PPC" ? 1 : 2;
            if(type == 1)
            {
                lstCards.Clear();
                foreach (Transform child in panelTheCaoContent.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            else
            {
                lstItems.Clear();
                foreach (Transform child in panelVatPhamContent.transform)
                {
                    Destroy(child.gameObject);
                }
                    
            }
            double[] awardPrices = pms.GetDoubleArray("awardPrice");
            string[] AwardPicture = pms.GetUtfStringArray("awardPicture");
			// The three arrays are read by the same index, so picture and code arrays must be at
			// least as long as awardPrices.
			string[] AwardCommodityCode = pms.GetUtfStringArray("awardCommodityCode");
            for (int i = 0; i < awardPrices.Length; i++)
            {
                AwardItem item = new AwardItem();
                item.price = awardPrices[i];
                item.picture = AwardPicture[i];
                item.code = AwardCommodityCode[i];
                item.buy = new Button.ButtonClickedEvent();
                // The lambda captures the item declared inside this loop pass, so each button buys
                // its own code.
                item.buy.AddListener(() => {
                    BuyItem(item.code);
                });
                if (type == 1)
                {
                    lstCards.Add(item);
                }else
                {
                    lstItems.Add(item);
                }
            }
            // With no items, no coroutine starts, so the loaded flag stays false and the next
            // visit to that tab requests the list again.
            if (awardPrices.Length > 0)
                StartCoroutine(LoadAwardItem(0, type));
        }

        /// <summary>
        /// Only the code is remembered here; nothing is sent until the user confirms through
        /// btnOK_Click.
        /// </summary>
        public void BuyItem(string code)
        {
            selectedCommodityCode = code;
            string message = selectedTab == 1 ? "Bạn có chắc chắn muốn đổi thưởng thẻ cào này không?" : "Bạn có chắc chắn muốn đổi thưởng vật phẩm này không?";
            modalPanel.Show(message, "Đổi Thưởng", true, "Đồng ý", "Hủy", btnOK_Click, btnCancel_Click);
        }

        /// <summary>
        /// awardType comes from the current tab, and email and mobile come from the last
        /// GET_USER_INFO reply.
        /// </summary>
        public void btnOK_Click()
        {
            ISFSObject data = SFSObject.NewInstance();
            data.PutUtfString("awardType", selectedTab == 1 ? "PPC" : "OTHER");
            data.PutUtfString("awardEmail", userEmail);
            data.PutUtfString("awardMobile", userMobile);
            data.PutUtfString("awardCommodityCode", selectedCommodityCode);
            ConnectionManager.SendRequest("AWARD_ITEMS", data);
        }

        public void btnCancel_Click()
        {
            modalPanel.ClosePanel();
        }

        /// <summary>
        /// Loads one entry per call and then starts itself for the next index, so pictures download
        /// one at a time in list order. For 3 items, indices 0, 1 and 2 run in turn; at index 2 the
        /// condition 2 &lt; 3 - 1 fails, so the flag is set and Waiting stops.
        /// </summary>
        IEnumerator LoadAwardItem(int index, int type)
        {
            WWW imageURLWWW = type == 1 ? new WWW(lstCards[index].picture) : new WWW(lstItems[index].picture);
            AwardItem item = type == 1 ? lstCards[index] : lstItems[index];
            int countItem = type == 1 ? lstCards.Count : lstItems.Count; 
            yield return imageURLWWW;
            Texture2D texture = imageURLWWW.texture;
            // An entry is built only when a texture comes back; otherwise the item gets no UI but
            // the chain continues.
            if (texture != null)
            {
                Sprite sprite = new Sprite();
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                GameObject newItem = GameObject.Instantiate(awardEntity);
                AwardEntity gtItem = newItem.GetComponent<AwardEntity>();
                gtItem.txtPrice.text = Commons.GetFriendlyNumber(item.price);
                gtItem.commodityCode = item.code;
                gtItem.description = item.des;
                gtItem.icon.sprite = sprite;
                gtItem.button = newItem.GetComponent<Button>();
                // Replacing onClick with the item's event makes a click call BuyItem with this
                // item's code.
                gtItem.button.onClick = item.buy;
                if (type == 1)
                {
                    newItem.transform.SetParent(panelTheCaoContent);
                }else
                {
                    newItem.transform.SetParent(panelVatPhamContent);
                }

                // Sets the local scale after reparenting so the entry keeps unit size in the x and
                // y axes under the content panel.
                newItem.transform.localScale = new Vector3(1, 1, 0);
            }
            // The download is disposed of after its texture has been read.
            imageURLWWW.Dispose();
            if (index < countItem - 1)
                StartCoroutine(LoadAwardItem(index + 1, type));
            else
            {
                if(type == 1)
                    isLoadedTheCao = true;
                if (type == 2)
                    isLoadedVatPham = true;
                Waiting.Stop();
            }
            yield return null;
        }

        /// <summary>
        /// Any lost connection sends the player back to Login.
        /// </summary>
        private void OnConnectionLost (BaseEvent evt)
		{
            AutoFade.LoadLevel ("Login");
        }

        /// <summary>
        /// The invitation's zone, game, room and password are kept in fields until the player
        /// answers the dialog.
        /// </summary>
        private void OnInvitation(BaseEvent evt)
        {
            Invitation invitation = evt.Params["invitation"] as Invitation;
            string message = invitation.Params.GetUtfString("msg");
            invitationZone = invitation.Params.GetUtfString("zone_name");
            invitationGameName = invitation.Params.GetUtfString("gameName");
            invitationRoomID = invitation.Params.GetInt("roomID");
            invitationRoomPassword = invitation.Params.GetUtfString("password");
            modalPanel.Show(message, "", false, "Ừ thì vào", "Cứ từ từ", InvitationOK, InvitationCancel);
        }

        /// <summary>
        /// Accepting an invitation to a different zone needs a full reconnect. If the zone is the
        /// current one, the room is joined directly.
        /// </summary>
        private void InvitationOK()
        {
            Waiting.Start();
            if (invitationZone != string.Empty && invitationZone != sfs.CurrentZone)
            {
                JoinOtherZone(invitationZone);
            }else
            {
                InvitationJoinRoom();
            }            
        }

        /// <summary>
        /// The password is sent only when present. The room fields are cleared after sending, but
        /// invitationZone is kept so a failed USER_JOIN_ROOM reply can fall back to the default
        /// zone.
        /// </summary>
        private void InvitationJoinRoom()
        {
            ISFSObject data = SFSObject.NewInstance();
            data.PutUtfString("zonename", sfs.CurrentZone);
            data.PutInt("roomid", invitationRoomID);
            data.PutUtfString("userID", GameUserData.getUserID());
            if (!String.IsNullOrEmpty(invitationRoomPassword))
            {
                data.PutUtfString("password", invitationRoomPassword);
            }
            ConnectionManager.SendRequest("USER_JOIN_ROOM", data);
            modalPanel.ClosePanel();
            invitationRoomPassword = string.Empty;
            invitationRoomID = -1;
            invitationGameName = string.Empty;
        }

        private void InvitationCancel()
        {
            modalPanel.ClosePanel();
            invitationRoomPassword = string.Empty;
            invitationRoomID = -1;
            invitationZone = string.Empty;
            invitationGameName = string.Empty;
        }

        /// <summary>
        /// Drops the old connection's listeners and disconnects, then builds a fresh thread-safe
        /// connection to the given zone. The sequence continues through OnConnection, OnLogin,
        /// LoadUserInfo and GetUserInfo, and then the room join.
        /// </summary>
        public void JoinOtherZone(string otherZone)
        {
            sfs.RemoveAllEventListeners();
            sfs.Disconnect();
            sfs = new SmartFox();
            sfs.ThreadSafeMode = true;
            sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnResponse);
            sfs.AddEventListener(SFSEvent.INVITATION, OnInvitation);
            ConfigData cfg = new ConfigData();
            cfg.Host = Config.SFS_DEFAULT_HOST;
            cfg.Port = Config.SFS_DEFAULT_TCP_PORT;
            cfg.Zone = otherZone;
            sfs.Connect(cfg);
        }

        /// <summary>
        /// On success the new connection becomes the shared one before login, so later scenes use
        /// it.
        /// </summary>
        private void OnConnection(BaseEvent evt)
        {
            if ((bool)evt.Params["success"])
            {
                ConnectionManager.Connection = sfs;
                string md5Password = Util.CalculateMD5Hash(GameUserData.getPassword());
                ISFSObject parameters = SFSObject.NewInstance();
                parameters.PutUtfString("type", GameUserData.getLoginType());
                // Login types other than "login" also send the social ID and display name.
                if (GameUserData.getLoginType() != "login")
                {
                    parameters.PutUtfString("socialID", GameUserData.getSocialID());
                    parameters.PutUtfString("displayName", GameUserData.getSocialName());
                }
                parameters.PutUtfString("pass", md5Password);
                // Matches the zone JoinOtherZone connected to: InvitationOK passes invitationZone,
                // and the fallback clears it before passing the default zone.
                string Zone = invitationZone == string.Empty ? Config.SFS_DEFAULT_ZONE : invitationZone;
                sfs.Send(new LoginRequest(GameUserData.getUserName(), GameUserData.getPassword(), Zone, parameters));
            }
            else
            {
                modalPanel.Show("Server đang quá tải vui lòng chờ một chút");
            }
        }

        /// <summary>
        /// During an invitation the target game is recorded before user info is reloaded, and that
        /// reply then triggers the room join.
        /// </summary>
        private void OnLogin(BaseEvent evt)
        {
            if (invitationZone != string.Empty)
            {
                GameUserData.setEnterGame(invitationGameName);
            }
            LoadUserInfo();
        }

        /// <summary>
        /// The connection is closed, and closing the error dialog returns to the Login scene.
        /// </summary>
        private void OnLoginError(BaseEvent evt)
        {
            sfs.Disconnect();
            //Show dialog message is not correct
            modalPanel.Show(
                (string)evt.Params["errorMessage"],
                "Lỗi đăng nhập",
                false,
                "Đóng",
                BackLoginScreen
            );
        }

        private void BackLoginScreen()
        {
            AutoFade.LoadLevel("Login");
        }

        /// <summary>
        /// On success, listeners are removed so this controller stops handling events before the
        /// table scene for the current zone loads.
        /// </summary>
        public void JoinRoomSuccess(SFSObject pars)
        {
            if (pars.GetBool("status"))
            {
                sfs.RemoveAllEventListeners();
                ConnectionManager.Connection = sfs;
                Util.LoadTableGame(sfs.CurrentZone);
            }
        }

    }
}
