// The start's part of Unity: the popups of the home screen "Syrevia Games" (friends, mailbox, leaderboard, free cash,
// chat rooms) and the buttons that open them; the table list holds the leaderboard too. A popup's PanelHolder holds
// the animated content at child 0, whose child(0).child(0) is the frame that a click outside of closes it; list rows
// are placeholder prefabs.
using Syrevia.ChatPopup;
using Syrevia.Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the home screen's popups as the setup of the home's King7GamesController. Each
        /// popup is a root object of its own, while the buttons that open it are made under the
        /// home object and wired to methods of the component Engine.Add hands back.
        /// </summary>
        static void Popups(King7GamesController home)
        {
            GameObject g = home.gameObject;
            // The lambda fills the Friends popup's fields, and friends.Show is wired only after
            // Add returns the component. Tab indices here run 0 to 2, while the mailbox's run 1
            // and 2.
            King7Friends friends = Engine.Add<King7Friends>(new GameObject("Friends"), c =>
            {
                GameObject box;
                // Popup hands back the holder for PanelHolder and, through box, the object the tab
                // buttons go under. They sit beside the Frame, not on the Content whose click
                // closes the popup.
                c.PanelHolder = Popup(c.gameObject, c.Close_OnClick, out box);
                c.btnTabFriends = Btn(box, "TabFriends", () => c.BtnTab_OnClick(0));
                c.btnTabAwait1 = Btn(box, "TabAwait1", () => c.BtnTab_OnClick(1));
                c.btnTabAwait2 = Btn(box, "TabAwait2", () => c.BtnTab_OnClick(2));
                c.btnFriendEntity = Prefab("FriendEntity");
                c.isCanvasOverlay = true;
            });
            Btn(g, "btnFriends", friends.Show);

            // Kept in home.hopThu because its opener calls home.HopThu_OnClick, a method of the
            // home controller rather than of the popup.
            home.hopThu = Engine.Add<King7HopThu>(new GameObject("HopThu"), c =>
            {
                GameObject box;
                c.PanelHolder = Popup(c.gameObject, c.Close_OnClick, out box);
                c.btnTabThongBao = Btn(box, "TabThongBao", () => c.BtnTab_OnClick(1));
                c.btnTabInbox = Btn(box, "TabInbox", () => c.BtnTab_OnClick(2));
                c.btnBack = Btn(box, "Back", c.backToList);
                c.btnDeleteAllEmail = Btn(box, "DeleteAll", c.ConfirmDeleteAllEmail);
                c.btnReadAllEmail = Btn(box, "ReadAll", c.MarkAllEmailReadClick);
                c.emailDelete = Btn(box, "Delete", c.ConfirmDeleteEmailDetail);
                c.btnThongBaoEntity = Prefab("NewsEntity");
                c.btnInboxEntity = Prefab("EmailEntity");
                c.isCanvasOverlay = true;
            });
            Btn(g, "btnHopThu", home.HopThu_OnClick);

            // The lobby uses the same builder, so here the opener is made under the home object
            // and there under the lobby's.
            Leaderboard(g);

            // The four FreeCash dialogs are made with Panel, so each has its Box at child 0, and
            // the loop after Add hides them all. Only the btnFreeCash opener is made inside the
            // setup; it goes on the home object and is stored as a GameObject.
            King7FreeCash freeCash = Engine.Add<King7FreeCash>(new GameObject("FreeCash"), c =>
            {
                GameObject box;
                c.btnFreeCash = Btn(g, "btnFreeCash", () => c.FreeSiling_Show()).gameObject;
                // box is reused, so each Btn call below goes into the box of the Panel made just
                // before it.
                c.freeSilingPanel = Panel(c.gameObject, "FreeSiling", out box);
                Btn(box, "FBInvite", c.BtnFBInvite_Click);
                Btn(box, "FBShare", c.BtnFBShare_Click);
                Btn(box, "FBLike", c.BtnFBLike_Click);
                Btn(box, "RateApp", c.BtnRateApp_Click);
                Btn(box, "ChiaSeLink", c.BtnChiaSeLink_Click);
                Btn(box, "Close", c.FreeSiling_Close);
                c.fbInvitePanel = Panel(c.gameObject, "FBInvite", out box);
                Btn(box, "Send", c.FBSendRequest);
                Btn(box, "Close", c.FBInvite_Hide);
                c.giftCodePanel = Panel(c.gameObject, "GiftCode", out box);
                // The gift code panel itself gets a Button, so a click on it outside its box calls
                // GiftCode_Hide.
                c.giftCodePanel.AddComponent<Button>().onClick.AddListener(c.GiftCode_Hide);
                c.btnTabGiftCodeInput = Btn(box, "TabInput", () => c.BtnTabGiftCodeClick(0));
                c.btnTabGiftCodes = Btn(box, "TabList", () => c.BtnTabGiftCodeClick(1));
                Btn(box, "Submit", c.btnGiftCodeInput_Click);
                c.LoginDailyPanel = Panel(c.gameObject, "LoginDaily", out box);
                Btn(box, "Close", c.LoginDaily_Hide);
            });
            Btn(g, "btnGiftCode", freeCash.BtnGiftCode_Click);
            Btn(g, "btnLoginDaily", freeCash.LoginDaily_Show);
            // The panels are hidden only after Add returns, so all four are active during the
            // setup.
            foreach (GameObject panel in new[] { freeCash.freeSilingPanel, freeCash.fbInvitePanel, freeCash.giftCodePanel, freeCash.LoginDailyPanel })
            {
                panel.SetActive(false);
            }

            var chatObj = new GameObject("ChatPopup");
            // Zero scale hides the chat popup while its object stays active.
            chatObj.transform.localScale = Vector3.zero;
            ChatPopupManager chat = Engine.Add<ChatPopupManager>(chatObj, c =>
            {
                // The Message component sits on an inactive child named "Message".
                c.msgBox = Engine.Add<Message>(Obj(chatObj, "Message", false));
                c.mainRoomPanel = Obj<ScrollRect>(chatObj, "Rooms").gameObject;
                c.mainMessagePanel = Obj<ScrollRect>(chatObj, "Messages").gameObject;
            });
            // chatPopupPanel is not set in the setup above, so Send and Close go under whatever
            // object the manager holds there. Obj leaves them at the scene root if it is null.
            Btn(chat.chatPopupPanel, "Send", chat.Send_OnClick);
            Btn(chat.chatPopupPanel, "Close", chat.Hide);
            Btn(g, "btnChat", chat.Show);
        }

        // The leaderboard shows and hides by scaling its content: its PanelHolder stays active.
        static void Leaderboard(GameObject parent)
        {
            King7XepHang board = Engine.Add<King7XepHang>(new GameObject("XepHang"), c =>
            {
                GameObject box;
                // A click on the content outside the frame calls ClosePanelTrigger, while the
                // Close button below calls Close_OnClick.
                c.PanelHolder = Popup(c.gameObject, c.ClosePanelTrigger, out box);
                // Popup made the holder inactive, so it is switched back on here.
                c.PanelHolder.SetActive(true);
                // box's parent is the Content, so the zero scale hides the Content, its
                // click-to-close button and everything below it.
                box.transform.parent.localScale = Vector3.zero;
                c.btnDaiGia = Tab(box, "DaiGia", () => c.ChangeTab(1));
                c.btnThanTai = Tab(box, "ThanTai", () => c.ChangeTab(2));
                c.btnDanhVong = Tab(box, "DanhVong", () => c.ChangeTab(3));
                Btn(box, "Close", c.Close_OnClick);
                c.btnRankEntity = Prefab("RankEntity");
                // The template row is a Tab with no listener, since Btn skips a null action. It
                // sits under an inactive Templates object, so it keeps its highlight child but is
                // not shown.
                c.btnGameTypeEntity = Tab(Obj(c.gameObject, "Templates", false), "GameTypeEntity", null).gameObject;
                c.userEntity = Prefab("UserLeaderBoardEntity");
                c.leaderboardItem = Prefab("UserLeaderBoardGameEntity");
            });
            Btn(parent, "btnXepHang", board.Show);
        }

        // PanelHolder (hidden) > Content > Box > Frame; a click on the content outside the frame closes the popup.
        static GameObject Popup(GameObject owner, UnityAction close, out GameObject box)
        {
            // The holder starts inactive; a caller that hides the popup by other means switches it
            // back on, as Leaderboard does.
            GameObject holder = Obj(owner, "PanelHolder", false);
            GameObject content = Obj(holder, "Content");
            content.AddComponent<Button>().onClick.AddListener(close);
            box = Obj(content, "Box");
            // Frame is made before any caller adds to box, so it stays box's child 0.
            Obj(box, "Frame");
            return holder;
        }

        // A tab button with its highlight image (the second Image), hidden.
        static Button Tab(GameObject parent, string name, UnityAction onClick)
        {
            Button b = Btn(parent, name, onClick);
            // Btn already gave the button its Text child, so "Active" is child 1. An alpha of 0
            // keeps the highlight active but unseen.
            Obj<Image>(b.gameObject, "Active").color = new Color(1, 1, 1, 0);
            return b;
        }

        static GameObject Prefab(string name)
        {
            // Resources.Load returns null when no prefab is found under this path.
            return Resources.Load<GameObject>("Prefaps/Lobby/" + name);
        }
    }
}
