/*
 * Builds the lobby from the connection's room list. It makes one group button per currency, and
 * pressing a group fills the room panel with that currency's rooms. The first group is shown at
 * start. Pressing a room sends a join request and shows a waiting indicator. The response handler
 * stops the indicator and then either loads the table scene or shows the server's message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Syrevia.Utility;
using Scripts.Network;

namespace Syrevia.Game
{
    // Root of the table list "Syrevia Lobby": the rooms of the game zone, by currency.
    public class King7LobbyController : King7ZoneController
    {
        public GameObject groupList;
        public GameObject roomList;
        public InputField txtPassword;

        protected override void Awake()
        {
            base.Awake();
            // With no connection, the scene goes back to Login before any listener is added.
            if (sfs == null)
            {
                AutoFade.LoadLevel("Login");
                return;
            }
            sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, ResponseReceived);

            List<GameGroupItem> groups = new List<GameGroupItem>();
            foreach (Room room in sfs.RoomList)
            {
                string currency = room.GetVariable(Vars.CURRENCY_CODE).GetStringValue();
                // Only the first room seen for each currency creates a group, so that room's
                // GroupId is the one stored. For example, rooms in KMK, USD, KMK give two groups:
                // KMK, then USD.
                if (groups.Exists(g => g.currency == currency))
                {
                    continue;
                }
                GameGroupItem group = new GameGroupItem();
                group.currency = currency;
                group.groupID = room.GroupId;
                // Any currency other than "KMK", including an empty one, is labelled "Siling".
                group.groupName = currency == "KMK" ? "Krao" : "Siling";
                group.getRoomList = new Button.ButtonClickedEvent();
                // The group variable is declared inside the loop, so each button's lambda captures
                // its own currency.
                group.getRoomList.AddListener(() => BindRoomList(group.currency));
                groups.Add(group);
            }
            BindGroupList(groups);
            if (groups.Count > 0)
            {
                // The first group follows the order of sfs.RoomList.
                BindRoomList(groups[0].currency);
            }
        }

        private void BindGroupList(List<GameGroupItem> groups)
        {
            foreach (GameGroupItem group in groups)
            {
                GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/GroupEntity"));
                g.name = group.currency;
                GroupEntity entity = g.GetComponent<GroupEntity>();
                entity.groupID = group.groupID;
                entity.groupName.text = group.groupName;
                entity.button.onClick = group.getRoomList;
                g.transform.SetParent(groupList.transform);
                g.transform.localScale = Vector3.one;
            }
        }

        private void BindRoomList(string currency)
        {
            // Removes the entries of the previously chosen currency before the new ones are added.
            for (int i = roomList.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(roomList.transform.GetChild(i).gameObject);
            }
            foreach (Room room in sfs.RoomList)
            {
                if (room.GetVariable(Vars.CURRENCY_CODE).GetStringValue() != currency)
                {
                    continue;
                }
                GameRoomItem item = new GameRoomItem();
                item.roomID = room.Id;
                item.roomName = room.Name;
                item.roomUserCount = room.UserCount;
                item.maxUser = room.MaxUsers;
                item.roomBetMoneyVal = room.GetVariable("cash").GetDoubleValue();
                // N0 gives thousands separators and no decimals in the current culture; for
                // example, 5000 becomes "5,000", and 2500.6 is rounded to "2,501".
                item.roomBetMoneyString = string.Format("{0:N0}", item.roomBetMoneyVal);
                item.isPasswordProtected = room.IsPasswordProtected;
                item.playGame = new Button.ButtonClickedEvent();
                item.playGame.AddListener(() => JoinRoom(item));

                GameObject g = (GameObject)Instantiate(Resources.Load("Prefaps/Lobby/RoomEntity"));
                g.name = item.roomName;
                RoomEntity entity = g.GetComponent<RoomEntity>();
                entity.roomID = item.roomID;
                entity.roomUserCount = item.roomUserCount;
                // For example, a room named "Ban 1" with 2 of 4 seats taken shows "Ban 1 (2/4)".
                entity.roomNo.text = string.Format("{0} ({1}/{2})", item.roomName, item.roomUserCount, item.maxUser);
                entity.roomBetMoneyVal = item.roomBetMoneyVal;
                entity.roomBetMoneyString.text = item.roomBetMoneyString;
                entity.imgLock.gameObject.SetActive(item.isPasswordProtected);
                entity.button.onClick = item.playGame;
                g.transform.SetParent(roomList.transform);
                g.transform.localScale = Vector3.one;
            }
        }

        private void JoinRoom(GameRoomItem item)
        {
            ISFSObject dataJoinRoom = SFSObject.NewInstance();
            dataJoinRoom.PutUtfString("zonename", sfs.CurrentZone);
            dataJoinRoom.PutInt("roomid", item.roomID);
            dataJoinRoom.PutUtfString("userID", GameUserData.getUserID());
            if (item.isPasswordProtected)
            {
                // The password is read from the one shared input field when the room is pressed,
                // and it is sent only for locked rooms.
                dataJoinRoom.PutUtfString("password", txtPassword.text);
            }
            Waiting.Start();
            ConnectionManager.SendRequest("USER_JOIN_ROOM", dataJoinRoom);
        }

        private void ResponseReceived(BaseEvent evt)
        {
            // The indicator stops on every extension response, before the command is checked, so
            // an unrelated response also ends the wait.
            Waiting.Stop();
            string cmd = (string)evt.Params["cmd"];
            SFSObject pars = (SFSObject)evt.Params["params"];
            if (cmd != "USER_JOIN_ROOM")
            {
                return;
            }
            if (pars.GetBool("status"))
            {
                // This removes every listener on the connection, not only this controller's, so
                // the table scene has to register its own listeners.
                sfs.RemoveAllEventListeners();
                Util.LoadTableGame(sfs.CurrentZone);
            }
            else
            {
                modalPanel.Show(pars.GetUtfString("message"));
            }
        }

        public void Back_OnClick()
        {
            JoinOtherZone(Config.SFS_DEFAULT_ZONE, "Syrevia Games");
        }
    }
}
