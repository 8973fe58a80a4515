/*
 * Shows a popup with another player's profile, fetched from the SmartFoxServer extension, and lets
 * the viewer kick that player or change the friendship. Show stores the target in static fields,
 * clears the panel and calls GetInfo, which sends GET_USER_INFO and starts a 15-second timeout.
 * ResponseReceived passes the reply to LoadInfo, which stops the timeout and fills the fields. A
 * kick asks for confirmation first, then sends KICK_USER, and KickSuccess shows the server's
 * message. The target's name, ID, display name and zone are static, so all instances share them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Core;
using System;

using Syrevia.Utility;
using System.Collections.Generic;
using Scripts.Network;

namespace Syrevia
{
    /// <summary>
    /// Relies on Start having taken the connection, since Show and the button handlers all go
    /// through sfs.
    /// </summary>
    public class GetUserInfoInGame : MonoBehaviour
    {
        /// <summary>
        /// Its first child is the content panel that Show and Hide scale and resize.
        /// </summary>
        public GameObject PanelHolder;
        public Image imgAvatarInfo;
        public GameObject StarHolder;
        public Text txtVipName;
        public Text txtUserID;
        public Text txtDisplayName;
        public Text txtLevel;
        public Text txtSex;
        public Text txtUserCash;
        public Text txtUserCashS;
        public Text txtWinRate;
        public Text txtTotalPlay;
        public Text lblLevel;
        public Button btnKickUser;
        public Button btnFriend;

        private SmartFox sfs;
        /// <summary>
        /// Set to 1 in GetInfo, raised to 2 once the request is sent, and reset to 0 when a reply
        /// loads.
        /// </summary>
        private static int getCount = 0;
        /// <summary>
        /// Handle of the pending timeout coroutine, which LoadInfo stops when the reply arrives.
        /// </summary>
        private static Coroutine cGetInfo;
        /// <summary>
        /// Show compares against this to decide whether to fetch again, so setting it through
        /// SetUserName makes a Show for the same name reuse the loaded fields.
        /// </summary>
        private static string _userName = string.Empty;
        private static string _userID = string.Empty;
        private static string _userDisplayName = string.Empty;
        private static string _gameName = string.Empty;

        /// <summary>
        /// Write-only. The chosen zone also decides whether Clear and LoadInfo touch the win-rate
        /// and play-count fields.
        /// </summary>
        public string GameName
        {
            set
            {
                _gameName = value;
                if (_gameName == Config.SFS_ZONE_CO_TUONG || _gameName == Config.SFS_ZONE_CO_UP)
                    lblLevel.text = "Elo :";
                else
                    lblLevel.text = "Level :";
            }
        }

        private void Awake()
        {
            // Keeps the player loop, and with it coroutines such as the request timeout, running
            // while the window is unfocused.
            Application.runInBackground = true;
        }
        
        private void Start() {
            // Without an initialized connection, sfs stays null and no listener is added.
            if (ConnectionManager.IsInitialized){
                sfs = ConnectionManager.Connection;
            }
            else return;
            // Receives every extension response; ResponseReceived keeps only the two commands
            // below.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            // Emptying the cached name makes the first Show always fetch.
            _userName = string.Empty;
            Clear();
        }

        private void ResponseReceived(BaseEvent evt)
        {
            // Runs for any extension response, including commands this class ignores.
            Waiting.Stop();

            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];

            bool bStatus = pars.GetBool("status");

            // A failed status is dropped silently, so for GET_USER_INFO the timeout still runs and
            // later closes the panel with the busy message.
            if (!bStatus)
                return;

            switch (cmd)
            {
                case "GET_USER_INFO":
                    LoadInfo(pars);
                    break;
                case "KICK_USER":
                    KickSuccess(pars);
                    break;
            }
        }

        public void Close_OnClick()
        {
            StartCoroutine(Hide());
        }

        public void Kick_OnClick()
        {
            var mp = ModalPanel.Instance();
            mp.Opacity = 0.2f;
            // KickConfirm runs only if the player accepts.
            mp.Show("Bạn chắc chắn muốn sút người này?", "",  false, "Sút thôi", "Nghĩ đã", KickConfirm);
        }

        public void Friend_OnClick()
        {
            // The viewer's own ID, star rating and avatar come from user variables and are passed
            // to the friend calls.
            var userID = sfs.MySelf.GetVariable("UserID").GetStringValue();
            var userName = sfs.MySelf.Name;
            var userStar = (float)sfs.MySelf.GetVariable("Star").GetDoubleValue();
            var userAvatar = sfs.MySelf.GetVariable("UserAvatar").GetStringValue();
            
            // Being friends or having sent a pending request both lead to a delete, so the same
            // button also withdraws a request. Any relation not handled here only closes the
            // panel.
            if ((UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_FRIEND)
                || (UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_REQUEST_AWAIT))
            {
                StartCoroutine(UserFriends.FriendsAction(userID, _userID, UserFriends.USERFRIEND_ACTION_DELETE));
                StartCoroutine(Commons.ShowMessage("Đã gửi yêu cầu hủy kết bạn.", Vector3.zero, 3));
            }
            else if(UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_NOT_FRIEND)
            {
                UserFriends.AddFriends(userID, userName, _userID, _userName, _userDisplayName, userStar, userAvatar);
                StartCoroutine(Commons.ShowMessage("Đã gửi yêu cầu kết bạn.", Vector3.zero, 3));
            }
            else if (UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_ACCEPT_AWAIT)
            {
                StartCoroutine(UserFriends.FriendsAction(userID, _userID, UserFriends.USERFRIEND_ACTION_ACCEPT));
                StartCoroutine(Commons.ShowMessage("Đã đồng ý kết bạn.", Vector3.zero, 3));
            }
            StartCoroutine(Hide());
        }

        public void Show(string userName, bool isOwner = false, string userID = "")
        {
            // The ID is updated only with a new name; reopening the same player keeps the earlier
            // fields and skips the request.
            if (_userName != userName)
            {
                _userName = userName;
                _userID = userID;
                Clear();
                GetInfo();
            }
            PanelHolder.SetActive(true);

            // On one's own profile both action buttons are hidden and the panel is 30 units
            // shorter (230 instead of 260).
            if(userName == sfs.MySelf.Name)
            {
                if (btnKickUser != null)
                    btnKickUser.gameObject.SetActive(false);
                btnFriend.gameObject.SetActive(false);

                PanelHolder.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(420, 230);
            }
            else
            {
                PanelHolder.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(420, 260);

                // The kick button is optional and null-checked, and only a room owner sees it.
                if (btnKickUser != null)
                {
                    if (isOwner)
                        btnKickUser.gameObject.SetActive(true);
                    else
                        btnKickUser.gameObject.SetActive(false);
                }


                btnFriend.gameObject.SetActive(true);

                // The label matches what Friend_OnClick will do: "Hủy kết bạn" (unfriend) for
                // friends or a sent request, "Kết bạn" (add friend) otherwise.
                if ((UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_FRIEND)
                    || (UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_REQUEST_AWAIT))
                {
                    btnFriend.GetComponentInChildren<Text>().text = "Hủy kết bạn";
                }
                else if ((UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_NOT_FRIEND)
                    || (UserFriends.IsFriend(_userID) == UserFriends.RELATION_TYPE_ACCEPT_AWAIT))
                {
                    btnFriend.GetComponentInChildren<Text>().text = "Kết bạn";
                }
            }

            var _panelContent = PanelHolder.transform.GetChild(0).gameObject;
            // Pops the content in from scale zero to one over 0.3 s, drawn above sibling UI.
            _panelContent.transform.localScale = Vector3.zero;
            transform.SetAsLastSibling();
            StartCoroutine(Commons.MoveObjectToPos(_panelContent, _panelContent.transform.position, Vector3.one, 0.3f, true, false, 0));
        }

        /// <summary>
        /// Changes only the cached name and sends no request.
        /// </summary>
        public static void SetUserName(string username)
        {
            _userName = username;
        }

        public IEnumerator Hide()
        {
            var _panelContent = PanelHolder.transform.GetChild(0).gameObject;
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.gameObject, _panelContent.transform.position, Vector3.zero, 0.3f, true, false, 0));
            // Waits 0.4 s, a little longer than the 0.3 s shrink, so the panel is disabled only
            // after the animation ends.
            yield return new WaitForSeconds(0.4f);
            PanelHolder.SetActive(false);
        }

        void KickConfirm()
        {
            // Hides the popup while the waiting indicator stays up until ResponseReceived gets a
            // reply.
            Waiting.Start();

            StartCoroutine(Hide());

            var pars = SFSObject.NewInstance();
            pars.PutUtfString("userName", _userName);

            // The kick goes to the last joined room, which the server extension handles.
            sfs.Send(new ExtensionRequest("KICK_USER", pars, sfs.LastJoinedRoom));
        }

        void KickSuccess(ISFSObject pars)
        {
            string message = pars.GetUtfString("message");
            
            // An empty or missing message shows no dialog.
            if (!string.IsNullOrEmpty(message))
            {
                var mp = ModalPanel.Instance();
                mp.Opacity = 0.2f;
                mp.Show(message);
            }
        }

        private void Clear()
        {
            // Resets every field so a new player's data never mixes with the old. StarHolder must
            // have at least five children, each with a child Image.
            imgAvatarInfo.sprite = new Sprite();
            for (int x = 0; x < 5; x++)
            {
                StarHolder.transform.GetChild(x).GetChild(0).GetComponent<Image>().fillAmount = 0;
            }
            txtVipName.text = string.Empty;
            txtUserID.text = string.Empty;

            txtDisplayName.text = string.Empty;
            txtLevel.text = string.Empty;
            txtSex.text = string.Empty;
            txtUserCash.text = string.Empty;
            txtUserCashS.text = string.Empty;

            // In the Xoc Dia zone these two fields are left alone; LoadInfo sets them to "---"
            // there.
            if (_gameName == Config.SFS_ZONE_XOC_DIA)
                return;

            txtWinRate.text = string.Empty; ;
            txtTotalPlay.text = string.Empty; ;
        }

        void GetInfo()
        {
            Waiting.Start();
            getCount = 1;
            // The handle is kept so LoadInfo can cancel the timeout.
            cGetInfo = StartCoroutine(getInfo());
        }

        IEnumerator getInfo()
        {
            var pars = SFSObject.NewInstance();
            pars.PutUtfString("userName", _userName);
            pars.PutUtfString("userID", _userID);
            pars.PutUtfString("gameName", _gameName);
            sfs.Send(new ExtensionRequest("GET_USER_INFO", pars, sfs.LastJoinedRoom));
            getCount++;
            // If no reply has stopped this coroutine within 15 s, it closes the panel and reports
            // "Server đang bận!".
            yield return new WaitForSeconds(15);
            Waiting.Stop();
            Close_OnClick();
            ModalPanel.Instance().Show("Server đang bận!");
        }

        public void LoadInfo(ISFSObject pars)
        {
            getCount = 0;
            // Stops the timeout before it can close the panel the data is going into.
            if (cGetInfo != null)
                StopCoroutine(cGetInfo);

            StartCoroutine(Util.LoadAvatar(imgAvatarInfo, pars.GetUtfString("userAvatar"))); //IMAGE AVATAR 
            double star = pars.GetDouble("star"); //STAR RATE
            for (int x = 0; x < 5; x++)
            {
                // Star fill example: for 3.4, stars 0–2 are full, star 3 fills 0.4 (floor 3,
                // ceiling 4), and star 4 is empty. For a whole 3.0, floor and ceiling are equal,
                // so star 3 is empty. Any value of 5 or more fills all five.
                if (x + 1 <= star)
                    StarHolder.transform.GetChild(x).GetChild(0).GetComponent<Image>().fillAmount = 1;
                else if (x == Math.Floor(star) && (x + 1) == Math.Ceiling(star))
                    StarHolder.transform.GetChild(x).GetChild(0).GetComponent<Image>().fillAmount = (float)(star - Math.Floor(star));
                else
                    StarHolder.transform.GetChild(x).GetChild(0).GetComponent<Image>().fillAmount = 0;
            }

            txtVipName.text = pars.GetUtfString("vipName");
            txtUserID.text = pars.GetUtfString("userID");

            txtDisplayName.text = pars.GetUtfString("displayName");
            int sex = pars.GetInt("sex");
            // Code 2 shows female ("Nữ"); any other value shows male ("Nam").
            if (sex == 2)
                txtSex.text = "Nữ";
            else
                txtSex.text = "Nam";

            // "N0" adds thousands separators and rounds away decimals, using the current culture.
            txtUserCash.text = pars.GetDouble("userCash").ToString("N0");
            txtUserCashS.text = pars.GetDouble("userCash_S").ToString("N0");

            if (_gameName == Config.SFS_ZONE_XOC_DIA)
            {
                txtLevel.text = "---";
                txtWinRate.text = "---";
                txtTotalPlay.text = "---";
            }
            else
            {
                txtLevel.text = pars.GetUtfString("level");
                int totalWin = pars.GetInt("totalWin");
                int totalPlay = pars.GetInt("totalPlay");
                // Zero plays shows "---" and avoids dividing by zero. For 7 wins out of 9 plays,
                // 700/9 ≈ 77.78, which rounds to "78%". Decimal rounding goes to even, so 12.5
                // gives 12.
                if (totalPlay == 0)
                    txtWinRate.text = "---";
                else
                    txtWinRate.text = string.Format("{0}%", Math.Round(((decimal)totalWin * 100) / totalPlay));

                txtTotalPlay.text = totalPlay.ToString();
            }

            // Kept so Friend_OnClick can send the target's display name with a friend request.
            _userDisplayName = pars.GetUtfString("displayName");
        }

    }
}
