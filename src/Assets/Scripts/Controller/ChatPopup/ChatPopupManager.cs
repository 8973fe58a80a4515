/*
 * Runs a multi-room chat popup through SmartFox extension requests. Show registers
 * ResponseReceived, animates the popup in and sends CHAT_ACTIVED; Hide sends CHAT_DEACTIVED and
 * shrinks it. A successful CHAT_ROOM_STATE response makes LoadData rebuild one ChatRoom button per
 * room, each caching its messages, and pick selectedRoomId, after which ChangeRoom highlights that
 * room and redraws its messages. A successful CHAT_SEND_MSG response makes ReceiveMessage append
 * to the matching room's cache and draw the message only if that room is selected. The ChatRoom
 * components under listRoomPanel hold the rooms and messages between responses, so clearing that
 * panel drops the cache.
 */
using System.Collections;
using System.Collections.Generic;
using Syrevia.ChatPopup;
using Syrevia.Utility;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.ChatPopup
{
    public class ChatPopupManager : MonoBehaviour {

		public Message msgBox;

        public GameObject chatPopupPanel;

        public GameObject mainRoomPanel;
        public GameObject listRoomPanel;

        public GameObject mainMessagePanel;
        public GameObject listMessagePanel;

        public InputField txtMessage;

        /// <summary>
        /// Set only in Show and null until then, so hide and Send_OnClick skip their requests
        /// before the first Show.
        /// </summary>
        private SmartFox sfs;
        /// <summary>
        /// Room whose messages are drawn; set by LoadData and by room clicks, and kept across
        /// LoadData calls when the new state marks no room active.
        /// </summary>
        private string selectedRoomId;
        /// <summary>
        /// Kept so Show can stop a pending hide that would otherwise scale the popup to zero after
        /// it reopens.
        /// </summary>
        private Coroutine hideCoroutine;

    

        void Awake()
        {
            Application.runInBackground = true;
        }
        
        private void ResponseReceived(BaseEvent evt)
        {
            // Clears the waiting indicator for every extension response on the connection, before
            // the command or status is checked.
            Waiting.Stop();

            string command = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];

            // Responses whose status is false are dropped with no feedback; commands other than
            // the two below fall through the switch.
            if (!pars.GetBool("status")) return;

            switch (command)
            {
                case "CHAT_ROOM_STATE":
                    LoadData(pars);
                    break;

                case "CHAT_SEND_MSG":
                    ReceiveMessage(pars);
                    break;
            }
        }

        void FixedUpdate()
        {
            // Queued SmartFox events, ResponseReceived included, are dispatched only when
            // ProcessEvents runs here.
            if (sfs != null) sfs.ProcessEvents();
        }

        private void LoadData(SFSObject pars)
        {
            // Destroy Current Child
            foreach (Transform child in listRoomPanel.transform)
            {
                Destroy(child.gameObject);
            }

            // Each room object supplies id, name, active and enabled flags, icon paths, a message
            // for a disabled room and an optional message_list.
            ISFSArray roomArr = pars.GetSFSArray("room_list");

            List<ChatRoom> roomList = new List<ChatRoom>();
            for (int i = 0, l = roomArr.Count; i < l; i++)
            {
                ISFSObject room = roomArr.GetSFSObject(i);
                GameObject roomBtnObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/RoomName"));
                ChatRoom roomBtn = roomBtnObj.GetComponent<ChatRoom>();
                roomBtn.roomId = room.GetUtfString("room_id");
                roomBtn.title.text = room.GetUtfString("room_name");
                roomBtn.isActive = room.GetBool("room_active");
                roomBtn.iconPath = room.GetUtfString("room_icon");
                roomBtn.iconActivePath = room.GetUtfString("room_icon_active");

                // When several rooms are marked active, the last one in the array ends up as
                // selectedRoomId.
                if (roomBtn.isActive)
                {
                    selectedRoomId = roomBtn.roomId;
                    roomBtn.roomButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/btn-popup-active");
                }
                else
                {
                    roomBtn.roomButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/btn-popup");
                }

                // The popup-free-icon path is remapped to icon_logo before the sprite is loaded
                // from Resources.
                if ("popup-free-icon".Equals(roomBtn.iconPath))
                {
                    roomBtn.iconPath = "icon_logo";
                }

                roomBtn.icon.sprite = Resources.Load<Sprite>("Sprites/IconKing7Games/" + roomBtn.iconPath);
                roomBtn.roomMsg = room.GetUtfString("message");
                roomBtn.isEnabled = room.GetBool("room_enable");
                
                if (roomBtn.isActive)
                {
                    selectedRoomId = roomBtn.roomId;
                }

                roomBtn.roomClick = new Button.ButtonClickedEvent();
                // roomBtn is declared per iteration, so each listener acts on its own room.
                roomBtn.roomClick.AddListener(() =>
                {
                    // A disabled room only shows its roomMsg, when non-empty, and keeps the
                    // current selection.
                    if (!roomBtn.isEnabled)
                    {
                        if (!string.IsNullOrEmpty(roomBtn.roomMsg)) msgBox._Show(roomBtn.roomMsg, 3f);
                        return;
                    }

                    string newRoomId = roomBtn.roomId;
                    // Clicking the room already selected does nothing; only a change of room
                    // redraws.
                    if (!newRoomId.Equals(selectedRoomId))
                    {
                        selectedRoomId = roomBtn.roomId;
                        ChangeRoom();
                    }
                });

                roomBtnObj.GetComponent<Button>().onClick = roomBtn.roomClick;

                roomBtn.listMessage = new List<SmsItemData>();
                // Rooms without message_list get an empty cache rather than null, so ChangeRoom
                // and ReceiveMessage can iterate and append.
                if (room.ContainsKey("message_list"))
                {
                    ISFSArray msgArr = room.GetSFSArray("message_list");

                    for (int j = 0, k = msgArr.Count; j < k; j++)
                    {
                        ISFSObject rw = msgArr.GetSFSObject(j);
                        SmsItemData smsItem = new SmsItemData();
                        smsItem.senderId = rw.GetUtfString("userName");
                        smsItem.displayName = rw.GetUtfString("displayName");
                        smsItem.avatar = rw.GetUtfString("userAvatar");
                        smsItem.sendTime = rw.GetUtfString("thoiGian");
                        smsItem.message = rw.GetUtfString("message");

                        roomBtn.listMessage.Add(smsItem);
                    }
                }
                
                
                roomBtnObj.transform.SetParent(listRoomPanel.transform);
                roomBtnObj.transform.localScale = new Vector3(1f, 1f);

                roomList.Add(roomBtn);
            }

            // Falls back to the first room only when no room is marked active and no earlier
            // selection remains; e.g. rooms A and B, neither active, on first load select A.
            if (string.IsNullOrEmpty(selectedRoomId) && roomList.Count > 0)
            {
                selectedRoomId = roomList[0].roomId;
            }

            ScrollRect sr = mainRoomPanel.GetComponent<ScrollRect>();
            sr.ScrollToTop();

            // Redraws the messages from the fresh caches even when the selection is unchanged.
            ChangeRoom();
        }

        private void ChangeRoom()
        {
            ChatRoom room = null;
            foreach (Transform child in listRoomPanel.transform)
            {
                ChatRoom roomBtn = child.GetComponent<ChatRoom>();
                if (roomBtn == null) continue;

                // Buttons matching selectedRoomId get the active sprite; the rest are reset to the
                // plain one.
                if (roomBtn.roomId.Equals(selectedRoomId))
                {
                    room = roomBtn;
                    roomBtn.roomButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/btn-popup-active");
                }
                else
                {
                    roomBtn.roomButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Button/btn-popup");
                }
            } 

            // Destroy Current Child
            foreach (Transform child in listMessagePanel.transform)
            {
                Destroy(child.gameObject);
            }

            // With no matching room the message list is left empty.
            if (room == null) return;

            foreach (SmsItemData smsItem in room.listMessage)
            {
                GameObject itemObj = null;
                // Messages whose sender equals the logged-in user's name use the owner prefab; all
                // others use the plain one.
                if (sfs.MySelf.Name.Equals(smsItem.senderId))
                {
                    itemObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/SmsItemOwner"));
                }
                else
                {
                    itemObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/SmsItem"));
                }
                SmsItem sms = itemObj.GetComponent<SmsItem>();
                // The avatar loads in a coroutine, so it can appear after the rest of the item.
                StartCoroutine(Syrevia.Utility.Util.LoadAvatar(sms.avatar, smsItem.avatar));
                sms.displayName.text = smsItem.displayName;
                sms.message.text = smsItem.message;
                sms.sendTime.text = smsItem.sendTime;

                sms.transform.SetParent(listMessagePanel.transform);
                sms.transform.localScale = new Vector3(1f, 1f);
            }
            
            ScrollRect sr = mainMessagePanel.GetComponent<ScrollRect>();
            // Jumps to the top, then animates down to the bottom (0) so the last messages end up
            // in view.
            sr.verticalNormalizedPosition = 1f;
            StartCoroutine(VerticalScrollTo(sr, 0f));
        }

        private IEnumerator VerticalScrollTo(ScrollRect sr, float pos)
        {
            yield return new WaitForSeconds(0.1f);
            // step is a tenth of the distance, so the move takes about ten steps 0.01 s apart;
            // e.g. from 1 to 0 the step is 0.1. When the position already equals pos, step is 0
            // and neither loop runs.
            float step = System.Math.Abs(sr.verticalNormalizedPosition - pos) / 10;
            
            // Only the loop matching the direction runs; the upward one also stops at 1 and the
            // downward one at 0, the ends of the normalized range.
            while (sr.verticalNormalizedPosition < pos && sr.verticalNormalizedPosition < 1f)
            {
                sr.verticalNormalizedPosition += step;
                yield return new WaitForSeconds(.01f);
            }

            while (sr.verticalNormalizedPosition > pos && sr.verticalNormalizedPosition > 0f)
            {
                sr.verticalNormalizedPosition -= step;
                yield return new WaitForSeconds(0.01f);
            }
        }

        private IEnumerator LoadWebAvatar(SmsItem sms, string url)
        {
            WWW www = new WWW(url);
            yield return www;

            Texture2D texture = www.texture;
            sms.avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f));
        }

        private void ReceiveMessage(SFSObject pars)
        {
            // Only rooms already built by LoadData can take the message; an unknown room_id drops
            // it.
            string roomId = pars.GetUtfString("room_id");

            // Add message into room message list
            foreach (Transform child in listRoomPanel.transform)
            {
                ChatRoom roomBtn = child.gameObject.GetComponent<ChatRoom>();
                if (roomBtn.roomId.Equals(roomId))
                {
                    SmsItemData smsItem = new SmsItemData();
                    smsItem.senderId = pars.GetUtfString("userName");
                    smsItem.avatar = pars.GetUtfString("userAvatar");
                    smsItem.displayName = pars.GetUtfString("displayName");
                    smsItem.message = pars.GetUtfString("message");
                    smsItem.sendTime = pars.GetUtfString("thoiGian");

                    // The message is cached even when another room is shown, so ChangeRoom draws
                    // it on a later switch.
                    roomBtn.listMessage.Add(smsItem);

                    if (roomId.Equals(selectedRoomId))
                    {
                        string senderId = pars.GetUtfString("userName");

                        GameObject itemObj = null;
                        if (sfs.MySelf.Name.Equals(senderId))
                        {
                            itemObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/SmsItemOwner"));
                        }
                        else
                        {
                            itemObj = (GameObject)Instantiate(Resources.Load("Prefaps/Chat/SmsItem"));
                        }
                        SmsItem sms = itemObj.GetComponent<SmsItem>();
                        StartCoroutine(Syrevia.Utility.Util.LoadAvatar(sms.avatar, pars.GetUtfString("userAvatar")));
                        sms.displayName.text = pars.GetUtfString("displayName");
                        sms.message.text = pars.GetUtfString("message");
                        sms.sendTime.text = pars.GetUtfString("thoiGian");

                        sms.transform.SetParent(listMessagePanel.transform);
                        sms.transform.localScale = new Vector3(1f, 1f);

                        ScrollRect sr = mainMessagePanel.GetComponent<ScrollRect>();
                        // Animates from the current position down to the bottom so the new item
                        // comes into view.
                        StartCoroutine(VerticalScrollTo(sr, 0f));
                    }

                    break;
                }
            }
        }

        public void scrollToTop()
        {
            ScrollRect sr = mainMessagePanel.GetComponent<ScrollRect>();
            // Animates the message list up to the top (1).
            StartCoroutine(VerticalScrollTo(sr, 1f));
        }

        public void Show()
        {
            // Does nothing without an initialized connection, leaving sfs as it was.
            if (!ConnectionManager.IsInitialized) return;

            sfs = ConnectionManager.Connection;
            // Remove before add keeps a single registration; otherwise each response would be
            // handled once per Show call.
            sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            // Cancels a hide still in its 0.4 s wait, which would otherwise scale the root to zero
            // after this reopening.
            if (hideCoroutine != null) StopCoroutine(hideCoroutine);
            chatPopupPanel.transform.localScale = Vector3.zero;
            this.gameObject.transform.localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToLocalPos(chatPopupPanel.gameObject, chatPopupPanel.transform.localPosition, Vector3.one, 0.3f));

            ISFSObject pars = new SFSObject();
            
            // Sends an empty CHAT_ACTIVED request; rooms are drawn only when a CHAT_ROOM_STATE
            // response is handled.
            sfs.Send(new ExtensionRequest("CHAT_ACTIVED", pars));
        }

        public void Hide()
        {
            hideCoroutine = StartCoroutine(hide());
        }

        private IEnumerator hide()
        {
            if (sfs != null)
            {
                ISFSObject pars = new SFSObject();
                // CHAT_DEACTIVED goes out only once Show has set sfs.
                sfs.Send(new ExtensionRequest("CHAT_DEACTIVED", pars));
            }

            StartCoroutine(Commons.MoveObjectToLocalPos(chatPopupPanel.gameObject, chatPopupPanel.transform.localPosition, Vector3.zero, 0.3f));

            // Waits past the 0.3 s animation, then scales the whole object to zero rather than
            // deactivating it.
            yield return new WaitForSeconds(0.4f);
            
            this.gameObject.transform.localScale = Vector3.zero;
        }

        public void Send_OnClick()
        {
            // Empty text sends nothing.
            if (string.IsNullOrEmpty(txtMessage.text)) return;

            if (sfs != null)
            {
                ISFSObject pars = new SFSObject();
                pars.PutUtfString("room_id", selectedRoomId);
                pars.PutUtfString("message", txtMessage.text);

                // Nothing is drawn here; the list grows only when a CHAT_SEND_MSG response with
                // status true reaches ReceiveMessage.
                sfs.Send(new ExtensionRequest("CHAT_SEND_MSG", pars));
            }

            // Cleared even when sfs is null and nothing was sent.
            txtMessage.text = string.Empty;
        }
    }
}
