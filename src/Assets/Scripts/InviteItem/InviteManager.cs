/*
 * Runs an invite popup with two tabs: tab 1 lists players returned by a server extension, and tab
 * 2 lists online friends held on the client. Start takes the shared SmartFox connection and
 * subscribes to extension responses. FixedUpdate pumps the connection's event queue, so
 * ResponseReceived runs on the main thread and rebuilds the user list when a "GET_INVITE_LIST"
 * reply arrives. Clicking an entry sends an invite and puts the name into _userInvitedList for
 * timeReNew seconds. Both tabs read that list when they build or request entries. Show animates
 * the popup open and then selects tab 1, and Hide animates it closed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

using System.Collections.Generic;
using System;
using Syrevia.Utility;

namespace Syrevia
{
    /// <summary>
    /// View data for one list entry. userClick becomes the entry button's onClick when the list is
    /// bound.
    /// </summary>
    [Serializable]
    public class InviteItem
    {
        /// <summary>
        /// Only friend entries fill userId.
        /// </summary>
        public string userId;
        public string userName;
        public string displayName;
        public string avatar;
        public Button.ButtonClickedEvent userClick;
    }
    public class InviteManager : MonoBehaviour
    {
        public Button btnUser;
        public Button btnFriend;
        /// <summary>
        /// Its first child is the animated popup body, and InviteClose_OnClick also uses that child
        /// for its hit test.
        /// </summary>
        public GameObject _panelContent;
        /// <summary>
        /// Holds the single ScrollRect whose content ActiveTab points at the visible list.
        /// </summary>
        public GameObject _panelUser;
        public GameObject _panelUserList;
        public GameObject _panelFriendList;

        /// <summary>
        /// Stays null if the connection was not initialized at Start, and FixedUpdate then skips
        /// event processing.
        /// </summary>
        private SmartFox sfs;
        /// <summary>
        /// How many seconds a name stays in _userInvitedList after an invite. Start sets it to 120.
        /// </summary>
        private float timeReNew;
        private List<string> _userInvitedList;
        /// <summary>
        /// Static, so one value is shared by every InviteManager instance.
        /// </summary>
        private static string _gameName;
        /// <summary>
        /// -1 means no tab yet, 1 is the user list and 2 is the friend list.
        /// </summary>
        private int tabActive;

        public string GameName
        {
            set
            {
                _gameName = value;
            }
        }

        private void Awake()
        {
            // Keeps the app running without focus, so queued server events are still pumped.
            Application.runInBackground = true;
        }

        void Start()
        {
            // Without an initialized connection, Start returns before the invited list, timer and
            // listener below are set up.
            if (ConnectionManager.IsInitialized)
                sfs = ConnectionManager.Connection;
            else
                return;

            var sr = _panelUserList.transform.parent.GetComponent<ScrollRect>();
            sr.ScrollToBottom();

            this._userInvitedList = new List<string>();

            timeReNew = 120;

            tabActive = -1;

            // The handler fires only when FixedUpdate calls ProcessEvents.
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
        }

        void ResponseReceived(BaseEvent evt)
        {
            // Stops the wait indicator for every extension response, before the status is checked.
            Waiting.Stop();

            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            
            bool bStatus = pars.GetBool("status");
            // Replies whose status is false are dropped without touching the lists.
            if (!bStatus)
                return;
            
            switch (cmd)
            {
                case "GET_INVITE_LIST":
                    // A user-list reply that arrives after switching to the friend tab is ignored,
                    // so the hidden list is not rebuilt.
                    if (tabActive == 1)
                        this.LoadUserList(pars);
                    break;
            }
        }

        void FixedUpdate()
        {
            if (sfs != null)
                sfs.ProcessEvents();
        }

        public void ActiveTab(int tab)
        {
            // Resets the previous tab's sprite and animates its panel away over 0.3 s, but only
            // when the tab actually changes.
            if (tabActive != tab)
            {
                switch (tabActive)
                {
                    case 1:
                        btnUser.image.sprite = Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L");
                        StartCoroutine(Commons.MoveObjectToLocalPos(_panelUserList, _panelUserList.transform.localPosition, new Vector3(0,1), 0.3f, true, false, 0));
                        break;
                    case 2:
                        btnFriend.image.sprite = Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R");
                        StartCoroutine(Commons.MoveObjectToLocalPos(_panelFriendList, _panelFriendList.transform.localPosition, new Vector3(0, 1), 0.3f, true, false, 0));
                        break;
                }
            }
            
            // Choosing the same tab again still reloads and re-animates its list.
            tabActive = tab;

            var sr = _panelUser.GetComponent<ScrollRect>();

            switch (tabActive)
            {
                case 1:
                    btnUser.image.sprite = Resources.Load<Sprite>("Sprites/Game/ppu-tab3-L-active");
                    // Pointing the shared ScrollRect at this list makes scrolling act on the list
                    // now shown.
                    sr.content = _panelUserList.GetComponent<RectTransform>();
                    GetUserList();
                    StartCoroutine(Commons.MoveObjectToLocalPos(_panelUserList, _panelUserList.transform.localPosition, Vector3.one, 0.3f, true, false, 0));
                    break;
                case 2:
                    btnFriend.image.sprite = Resources.Load<Sprite>("Sprites/Game/ppu-tab3-R-active");
                    sr.content = _panelFriendList.GetComponent<RectTransform>();
                    GetFriendList();
                    StartCoroutine(Commons.MoveObjectToLocalPos(_panelFriendList, _panelFriendList.transform.localPosition, Vector3.one, 0.3f, true, false, 0));
                    break;
            }
            
        }

        public void InviteClose_OnClick()
        {
            var pnRect = _panelContent.transform.GetChild(0).GetComponent<RectTransform>();
            var touchPos = (Vector2)Input.mousePosition;
            var v = new Vector3[4];
            pnRect.GetWorldCorners(v);
            // GetWorldCorners fills index 0 with the bottom-left corner and index 2 with the
            // top-right. A tap closes the popup only when it falls outside that rectangle. For
            // example, with corners (100,50) and (500,450), a tap at (80,200) hides the popup.
            if (touchPos.x < v[0].x || touchPos.x > v[2].x || touchPos.y < v[0].y || touchPos.y > v[2].y)
            {
                StartCoroutine(Hide());
            }
        }

        void GetUserList()
        {
            // Recently invited names go into the request as "invitedList". The request is scoped
            // to the last joined room.
            var invitedArr = new SFSArray();
            for (int i = 0; i < _userInvitedList.Count; i++)
            {
                invitedArr.AddUtfString(_userInvitedList[i]);
            }

            ISFSObject pars = SFSObject.NewInstance();
            pars.PutSFSArray("invitedList", invitedArr);

            var connection = ConnectionManager.Connection;
            connection.Send(new ExtensionRequest("GET_INVITE_LIST", pars, connection.LastJoinedRoom));
        }

        private void LoadUserList(SFSObject pars)
        {
            // Clears the old entries before rebuilding. Destroy takes effect at the end of the
            // frame.
            for (int i = _panelUserList.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(_panelUserList.transform.GetChild(i).gameObject);
            }

            ISFSArray resArr = pars.GetSFSArray("inviteList");
            List<InviteItem> invList = new List<InviteItem>();
            for (int i = 0; i < resArr.Count; i++)
            {
                // resObj is declared inside the loop, so each click closure keeps its own server
                // object.
                ISFSObject resObj = resArr.GetSFSObject(i);

                InviteItem u = new InviteItem();
                u.userName = resObj.GetUtfString("userName");
                u.displayName = resObj.GetUtfString("displayName");
                u.avatar = resObj.GetUtfString("userAvatar");

                u.userClick = new Button.ButtonClickedEvent();
                u.userClick.AddListener(() =>
                {
                    this.DoUserInvite(resObj);
                });

                invList.Add(u);
            }
            BindUserList(invList);
        }

        private void BindUserList(List<InviteItem> inviteList)
        {
            for (int i = 0; i < inviteList.Count; i++)
            {
                // Each entry is named after its userName, so DoUserInvite can later find it with
                // FindChild.
                GameObject instance = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/InviteEntity"));
                instance.name = inviteList[i].userName;
                instance.GetComponent<InviteEntity>().Set(inviteList[i].avatar, inviteList[i].displayName);
                // Assigning onClick replaces the prefab's own click event with this entry's invite
                // action.
                instance.GetComponent<Button>().onClick = inviteList[i].userClick;
                instance.transform.SetParent(_panelUserList.transform);
                // SetParent keeps the world transform by default, so the local scale is reset to 1
                // under the list.
                instance.transform.localScale = new Vector3(1f, 1f);
            }

            StartCoroutine(ScrollToTop());
        }

        void GetFriendList()
        {
            //clear all
            for (int i = _panelFriendList.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(_panelFriendList.transform.GetChild(i).gameObject);
            }

            // Only friends whose state is online are listed.
            var friends = UserFriends.GetFriendsByRelationTypeAndState(UserFriends.RELATION_TYPE_FRIEND, UserFriends.USER_STATE_ONLINE);
            List<InviteItem> invList = new List<InviteItem>();

            for (int i = 0; i < friends.Count; i++)
            {
                InviteItem userItem = new InviteItem();
                // Falls back to userId when username is empty. This value becomes both the entry's
                // object name and its key in _userInvitedList.
                userItem.userName = string.IsNullOrEmpty(friends[i].username) ? friends[i].userId : friends[i].username;
                userItem.displayName = friends[i].displayName;
                userItem.avatar = friends[i].avatar;
                userItem.userId = friends[i].userId;

                userItem.userClick = new Button.ButtonClickedEvent();
                // userItem is a new local on each pass, so every closure invites its own friend.
                userItem.userClick.AddListener(() =>
                {
                    this.DoFriendInvite(userItem.userId, userItem.userName);
                });

                invList.Add(userItem);
            }
            BindFriendList(invList);
        }

        private void DoFriendInvite(string frID, string frName)
        {
            StartCoroutine(UserFriends.CheckInviteFriend(frID, (string callback) => {
                // The invite is sent only when CheckInviteFriend reports a non-empty value. That
                // value is then passed to SendInviteRequest.
                if (callback != null && !string.IsNullOrEmpty(callback))
                {
                    StartCoroutine(UserFriends.SendInviteRequest(callback));
                    var item = _panelFriendList.transform.FindChild(frName);
                    if (item != null)
                    {
                        // Hides child 2 of the entry, the same child BindFriendList toggles to
                        // show whether the friend can still be invited.
                        item.GetChild(2).gameObject.SetActive(false);
                    }
                    StartCoroutine(RemoveInvite(frName));
                }
            }));
        }

        private void BindFriendList(List<InviteItem> inviteList)
        {
            for (int i = 0; i < inviteList.Count; i++)
            {
                GameObject instance = (GameObject)Instantiate(Resources.Load("Prefaps/GameEffect/InviteEntity"));
                instance.name = inviteList[i].userName;
                // Adds an "avatar" prefix unless the value already contains it. For example, "5"
                // becomes "avatar5".
                instance.GetComponent<InviteEntity>().Set(inviteList[i].avatar.Contains("avatar") ? inviteList[i].avatar : "avatar" + inviteList[i].avatar, inviteList[i].displayName);

                // Friends invited within the last timeReNew seconds keep the prefab's click event,
                // and their child 2 is hidden.
                if (!_userInvitedList.Contains(inviteList[i].userName))
                {
                    instance.GetComponent<Button>().onClick = inviteList[i].userClick;
                    instance.GetComponent<Button>().transform.GetChild(2).gameObject.SetActive(true);
                }
                else
                {
                    instance.GetComponent<Button>().transform.GetChild(2).gameObject.SetActive(false);
                }

                instance.transform.SetParent(_panelFriendList.transform);
                instance.transform.localScale = new Vector3(1f, 1f);
            }

            StartCoroutine(ScrollToTop());
        }

        private void DoUserInvite(ISFSObject userInfo)
        {
            var pars = SFSObject.NewInstance();
            // Copies zone_name and userName from the server entry the user clicked.
            pars.PutUtfString("zone_name", userInfo.GetUtfString("zone_name"));
            pars.PutUtfString("userName", userInfo.GetUtfString("userName"));

            string _gameName = Util.GetGameName(sfs.CurrentZone);
            string currencyCode = sfs.LastJoinedRoom.GetVariable("currencyCode").GetStringValue();
            // The label is "Krao" only when the room's currencyCode is "KMK", otherwise "Siling".
            string currency = (currencyCode == "KMK") ? "Krao" : "Siling";
            // Host and port come from the player's user variables when set, otherwise from the
            // Config defaults.
            string _gameHost = (sfs.MySelf.ContainsVariable("UserGameHost")) ? sfs.MySelf.GetVariable("UserGameHost").GetStringValue() : Config.SFS_DEFAULT_HOST;
            int _gamePort = (sfs.MySelf.ContainsVariable("UserGamePort")) ? sfs.MySelf.GetVariable("UserGamePort").GetIntValue() : Config.SFS_DEFAULT_TCP_PORT;

            ISFSObject paramObj = SFSObject.NewInstance();
            // Placeholders map to: 0 own display name, 1 room name variable, 2 room Id, 3 game
            // name, 4 cash variable, 5 currency label.
            paramObj.PutUtfString("msg", string.Format("{0} mời bạn chơi {3} tại phòng {2}: \"{1}\", cược {4} {5}", sfs.MySelf.GetVariable("DisplayName").GetStringValue(), sfs.LastJoinedRoom.GetVariable("roomname").Value, sfs.LastJoinedRoom.Id, _gameName, sfs.LastJoinedRoom.GetVariable("cash").Value, currency));
            paramObj.PutUtfString("host", _gameHost);
            paramObj.PutInt("port", _gamePort);
            paramObj.PutInt("roomID", sfs.LastJoinedRoom.Id);
            paramObj.PutUtfString("password", sfs.LastJoinedRoom.GetVariable("password").Value.ToString());
            paramObj.PutUtfString("gameName", _gameName);
            pars.PutSFSObject("inviteParam", paramObj);
            sfs.Send(new ExtensionRequest("SEND_INVITE_REQUEST", pars, sfs.LastJoinedRoom));

            // The invited player's entry is removed from the user list right away.
            GameObject g = _panelUserList.transform.FindChild(userInfo.GetUtfString("userName")).gameObject;
            if (g != null)
                Destroy(g);

            StartCoroutine(RemoveInvite(userInfo.GetUtfString("userName")));
        }

        public void Show()
        {
            StartCoroutine(_show());
        }

        public IEnumerator Hide()
        {
            // Resets the container scale, starts the 0.3 s close animation of the body, and waits
            // 0.4 s so it ends before the panel is deactivated.
            _panelContent.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).position, Vector3.zero, 0.3f, true, false, 0));
            yield return new WaitForSeconds(0.4f);
            _panelContent.SetActive(false);
        }

        private IEnumerator _show()
        {
            _panelContent.SetActive(true);
            // The body starts at scale zero. SetAsLastSibling draws the popup above its siblings.
            _panelContent.transform.GetChild(0).localScale = Vector3.zero;
            transform.SetAsLastSibling();
            // Tab 1 is selected only after the open animation has finished.
            yield return StartCoroutine(Commons.MoveObjectToPos(_panelContent.transform.GetChild(0).gameObject, _panelContent.transform.GetChild(0).position, Vector3.one, 0.3f, true, false, 0));

            ActiveTab(1);
        }

        IEnumerator ScrollToTop()
        {
            // Waits 0.3 s, the length of the tab animations, before scrolling to the top.
            yield return new WaitForSeconds(0.3f);
            var sr = _panelUser.GetComponent<ScrollRect>();
            sr.ScrollToTop();
        }

        IEnumerator RemoveInvite(string username)
        {
            Debug.Log(username);
            // A name invited twice is added twice. Each pending coroutine later removes one
            // occurrence, so the name stays until the later timer ends.
            _userInvitedList.Add(username);
            yield return new WaitForSeconds(timeReNew);

            _userInvitedList.Remove(username);
        }
    }
}
