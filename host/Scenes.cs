// The start's part of Unity: the scene table. Engine scenes are not written; each builder creates the scene's root
// objects with their components, tags, array sizes and the hierarchy the code walks by index, and wires the buttons
// as the scene would.
using System;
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
        /// Maps each scene name to the builder that makes it. The names must match the strings that
        /// scene loads pass, such as the profile buttons' "Syrevia ThongTin" and "Syrevia
        /// DoiThuong".
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("Login", Login);
            Engine.RegisterScene("Syrevia Games", Home);
            Engine.RegisterScene("Syrevia Lobby", Lobby);
            Engine.RegisterScene("TLMN Game", Tlmn);
            Engine.RegisterScene("BaCay Game", BaCay);
            Engine.RegisterScene("TaiXiu Admin", TaiXiuAdmin);
            Engine.RegisterScene("SamLoc Game", SamLoc);
            Engine.RegisterScene("Lieng Game", Lieng);
            Engine.RegisterScene("XocDia Game", XocDia);
            Engine.RegisterScene("Syrevia ThongTin", ThongTin);
            Engine.RegisterScene("Syrevia DoiThuong", DoiThuong);
            Engine.RegisterScene("CoUp Game", CoUp);
            Engine.RegisterScene("CoTuong Game", CoTuong);
            Engine.RegisterScene("TaLa Game", TaLa);
            Engine.RegisterScene("XiTo Game", XiTo);
            Engine.RegisterScene("MauBinh Game", MauBinh);
            Engine.RegisterScene("TaiXiu Game", TaiXiu);
            Engine.RegisterScene("Chan Game", Chan);
        }

        static void Login()
        {
            // Login, Home and Lobby each build a ModalPanel before their controller.
            ModalPanel();
            King7LoginController login = Engine.Add<King7LoginController>(new GameObject("Login"));
            Btn(login.gameObject, "btnLogin", login.Login_OnClick);
        }

        static void Home()
        {
            ModalPanel();
            // Popups is passed as the controller's setup, so the popups and their openers are
            // built while the home controller is set up. MiniGames and ProfileButtons come after.
            Engine.Add<King7GamesController>(new GameObject("Home"), Popups);
            MiniGames();
            ProfileButtons();
        }

        static void Lobby()
        {
            ModalPanel();
            King7LobbyController lobby = Engine.Add<King7LobbyController>(new GameObject("Lobby"));
            Btn(lobby.gameObject, "btnBack", lobby.Back_OnClick);
            // The lobby gets its own leaderboard, with the opener under the lobby object.
            Leaderboard(lobby.gameObject);
        }

        // ---- helpers ----
        public static GameObject Obj(GameObject parent, string name, bool active = true)
        {
            var g = new GameObject(name);
            // SetParent with worldPositionStays false keeps the new object's local position,
            // rotation and scale as they are. A null parent leaves the object at the scene root.
            if (parent != null) g.transform.SetParent(parent.transform, false);
            // The active state is set after parenting. An inactive object still takes the children
            // and components that builders add later.
            g.SetActive(active);
            return g;
        }

        public static T Obj<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            // Returns the added component rather than the object; callers reach the object through
            // .gameObject.
            return Obj(parent, name, active).AddComponent<T>();
        }

        public static Button Btn(GameObject parent, string name, UnityAction onClick, bool active = true)
        {
            Button b = Obj<Button>(parent, name, active);
            // Every button gets an Image and a Text as its child 0. With a null action no listener
            // is added, which the modal and bet buttons rely on.
            b.gameObject.AddComponent<Image>();
            Obj<Text>(b.gameObject, "Text");
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        // A dialog as the widgets use it: the panel holds the dialog box at child 0.
        static GameObject Panel(GameObject parent, string name, out GameObject box)
        {
            GameObject panel = Obj(parent, name);
            // Nothing is added to the panel before box, so box is its child 0.
            box = Obj(panel, "Box");
            return panel;
        }

        // ---- the in-table widgets every game scene holds ----
        public static void Widgets()
        {
            // Builds the in-table widgets in a set order: camera, message manager, chat, invite,
            // user info and capture, then settings and the modal panel. Each widget's panel is
            // hidden only after its manager is added and its buttons are wired.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            new GameObject("MessageManager") { tag = "MessageManager" };

            var chatObj = new GameObject("ChatManager") { tag = "ChatManager" };
            GameObject chatBox;
            GameObject chatPanel = Panel(chatObj, "ChatPanel", out chatBox);
            GameObject quickScroll = Obj(chatBox, "QuickChatScroll");
            quickScroll.AddComponent<ScrollRect>();
            GameObject emoScroll = Obj(chatBox, "EmoticonScroll", false);
            emoScroll.AddComponent<ScrollRect>();
            // The setup hands over the panels and lists. The two lists get CanvasGroups, and the
            // chat list gets its own ScrollRect.
            ChatManager chat = Engine.Add<ChatManager>(chatObj, c =>
            {
                c._panelContent = chatPanel;
                c._panelQuickChatList = Obj(quickScroll, "QuickChatList");
                c._panelEmoticonList = Obj(emoScroll, "EmoticonList");
                c._listChatPanel = Obj(chatObj, "ChatList");
                c._listChatPanel.AddComponent<ScrollRect>();
                c._panelQuickChatList.AddComponent<CanvasGroup>();
                c._panelEmoticonList.AddComponent<CanvasGroup>();
            });
            chatPanel.AddComponent<Button>().onClick.AddListener(chat.ChatClose_OnClick);
            // These three buttons are not made here; the listeners go onto whatever buttons the
            // ChatManager holds once Add returns.
            chat._btnSubmit.onClick.AddListener(chat.ChatSubmit_OnClick);
            chat._btnEmo.onClick.AddListener(chat.Emoticon_OnClick);
            chat._btnQuickChat.onClick.AddListener(chat.QuickChat_OnClick);
            // The panel is hidden last, after every listener is in place.
            chatPanel.SetActive(false);

            var inviteObj = new GameObject("InviteManager") { tag = "InviteManager" };
            GameObject inviteBox;
            GameObject invitePanel = Panel(inviteObj, "InvitePanel", out inviteBox);
            GameObject users = Obj(inviteBox, "Users");
            users.AddComponent<ScrollRect>();
            InviteManager invite = Engine.Add<InviteManager>(inviteObj, c =>
            {
                c._panelContent = invitePanel;
                c._panelUser = users;
                c._panelUserList = Obj(users, "UserList");
                c._panelFriendList = Obj(users, "FriendList");
            });
            invitePanel.AddComponent<Button>().onClick.AddListener(invite.InviteClose_OnClick);
            // As with the chat buttons, btnUser and btnFriend come from the manager; they switch
            // to tab 1 and tab 2.
            invite.btnUser.onClick.AddListener(() => invite.ActiveTab(1));
            invite.btnFriend.onClick.AddListener(() => invite.ActiveTab(2));
            invitePanel.SetActive(false);

            var infoObj = new GameObject("UserInfoInGame") { tag = "UserInfoInGame" };
            GameObject infoBox;
            GameObject infoPanel = Panel(infoObj, "InfoPanel", out infoBox);
            GetUserInfoInGame info = Engine.Add<GetUserInfoInGame>(infoObj, c =>
            {
                c.PanelHolder = infoPanel;
                c.StarHolder = Stars(infoBox);
                // Kick and Friend are wrapped in lambdas, and Close is wired to the component
                // after Add returns.
                c.btnKickUser = Btn(infoBox, "Kick", () => c.Kick_OnClick());
                c.btnFriend = Btn(infoBox, "Friend", () => c.Friend_OnClick());
            });
            Btn(infoBox, "Close", info.Close_OnClick);
            infoPanel.SetActive(false);

            var captureObj = new GameObject("CaptureDialog") { tag = "CaptureDialog" };
            GameObject captureBox;
            GameObject capturePanel = Panel(captureObj, "CapturePanel", out captureBox);
            // The confirm group starts inactive inside the capture panel and holds its own Ok and
            // Cancel buttons.
            GameObject confirm = Obj(capturePanel, "Confirm", false);
            CaptureScreen capture = Engine.Add<CaptureScreen>(captureObj, c => c.capturePanel = capturePanel);
            // As with the other widgets, a click on the panel itself outside its box closes it.
            capturePanel.AddComponent<Button>().onClick.AddListener(capture.Close);
            Btn(captureBox, "Save", capture.Save_OnClick);
            Btn(captureBox, "Share", capture.Share_OnClick);
            Btn(captureBox, "Error", capture.Error_OnClick);
            Btn(confirm, "Ok", capture.ConfirmOk_OnClick);
            Btn(confirm, "Cancel", capture.ConfirmCancel_OnClick);
            capturePanel.SetActive(false);

            // Settings and the modal panel come last; TableRoot adds the game's root after all of
            // this.
            SettingControl();
            ModalPanel();
        }

        public static void ModalPanel()
        {
            var modalObj = new GameObject("ModalPanel");
            GameObject box = Obj(modalObj, "Dialog");
            // Yes and No are made without listeners. GetComponentInChildren finds each one's Text
            // on the child Btn made, since the button object itself carries none.
            Engine.Add<ModalPanel>(modalObj, c =>
            {
                c.modalPanelObject = box;
                c.yesButton = Btn(box, "Yes", null);
                c.noButton = Btn(box, "No", null);
                c.yesButtonText = c.yesButton.GetComponentInChildren<Text>();
                c.noButtonText = c.noButton.GetComponentInChildren<Text>();
            });
            // Only the dialog box is hidden; modalObj itself stays active.
            box.SetActive(false);
        }

        static GameObject Stars(GameObject parent)
        {
            // Makes five stars, each a Star object with an Image child named "Fill".
            GameObject holder = Obj(parent, "StarHolder");
            for (int i = 0; i < 5; i++)
            {
                Obj<Image>(Obj(holder, "Star" + i), "Fill");
            }
            return holder;
        }

        // A seat: child 0 the avatar group, child 1 the invite group; the avatar's image is its child "Image".
        public static T Seat<T>(GameObject parent, string name, Action<T> setup = null) where T : BasePlayer
        {
            GameObject seat = Obj(parent, name);
            // The avatar group starts inactive and the invite group active, as children 0 and 1.
            // Anything a game's setup adds comes after them.
            GameObject avatar = Obj(seat, "Avatar", false);
            GameObject inviteGroup = Obj(seat, "Invite");
            Image imgAvatar = Obj<Image>(avatar, "imgAvatar");
            Obj<Image>(imgAvatar.gameObject, "Image");
            Image imgSelfMessage = Obj<Image>(avatar, "imgSelfMessage", false);
            Obj<Text>(imgSelfMessage.gameObject, "Text");
            // The seat's base fields are set before the game's own setup runs, so that setup can
            // use them.
            T player = Engine.Add<T>(seat, p =>
            {
                p.imgAvatar = imgAvatar;
                p.imgSelfMessage = imgSelfMessage;
                p.StarHolder = Stars(avatar);
                if (setup != null) setup(p);
            });
            // Both clicks are wired to the player that Add returns, after the setup has run.
            imgAvatar.gameObject.AddComponent<Button>().onClick.AddListener(player.UserInfo_OnClick);
            Btn(inviteGroup, "InviteButton", player.Invite_OnClick);
            return player;
        }

        // A table's root after the in-table widgets: the object tagged "GameManager" with its AudioSource; the game adds
        // its ButtonManager and GameManager.
        static GameObject TableRoot()
        {
            Widgets();
            // Tagged "GameManager" at creation; the AudioSource is added before the game's own
            // components.
            var root = new GameObject("GameManager") { tag = "GameManager" };
            root.AddComponent<AudioSource>();
            return root;
        }

        // The canvas's "Players" with a seat at each centre (seat 0 is the local user; `setup` gets the seat and its
        // index) and its "PlayerChatAnim" with one chat animator per seat.
        static T[] Seats<T>(GameObject canvas, Vector3[] at, out GameObject chatAnim, Action<T, int> setup) where T : BasePlayer
        {
            // Makes one "PlayerN" seat and one "ChatAnimN" animator per entry of at, with N
            // counting from 0. Five centres give Player0 to Player4 and ChatAnim0 to ChatAnim4.
            GameObject seats = Obj(canvas, "Players");
            chatAnim = Obj(canvas, "PlayerChatAnim");
            var players = new T[at.Length];
            for (int i = 0; i < at.Length; i++)
            {
                players[i] = Seat<T>(seats, "Player" + i, p => setup(p, i));
                // Each seat is placed at its centre in world space after it is built.
                players[i].transform.position = at[i];
                Obj<Animator>(chatAnim, "ChatAnim" + i);
            }
            return players;
        }

        // The table's row of standard buttons, wired to the game's ButtonManager.
        static void TableButtons(GameObject canvas, UnityAction back, UnityAction chat, UnityAction camera, UnityAction setting, UnityAction napTien)
        {
            // Each button calls the action given for it; a null action leaves that button without
            // a listener.
            Btn(canvas, "btnBack", back);
            Btn(canvas, "btnChat", chat);
            Btn(canvas, "btnCamera", camera);
            Btn(canvas, "btnSetting", setting);
            Btn(canvas, "btnNapTien", napTien);
        }

        // The same row for a table whose ButtonManager has no chat, settings or top-up handler: those call the widgets.
        static void TableButtons(GameObject canvas, UnityAction back, UnityAction camera)
        {
            // ChatManager and SettingDialog are looked up when this runs, so Widgets must have run
            // first. Otherwise FindObjectOfType returns null and reading Show from it throws.
            TableButtons(canvas, back, UnityEngine.Object.FindObjectOfType<ChatManager>().Show, camera, UnityEngine.Object.FindObjectOfType<SettingDialog>().Show, QuickSMS.Show);
        }

        // The bet picker a game scene holds in its betPanel.
        public static BetManager BetPanel(GameObject parent)
        {
            GameObject box;
            // The outer "BetPanel" object holds the BetManager, while its "Content" child is the
            // panel that holds the box.
            GameObject panel = Panel(Obj(parent, "BetPanel"), "Content", out box);
            BetManager bet = Engine.Add<BetManager>(panel.transform.parent.gameObject, c =>
            {
                c.panelContent = panel;
                c.sldCash = Obj<Slider>(box, "Slider");
                // With wholeNumbers set, the slider takes only integer values.
                c.sldCash.wholeNumbers = true;
                c.btnSubmit = Btn(box, "Submit", null);
            });
            // The new value v is not passed on; Slider_OnValueChange is called with no arguments.
            bet.sldCash.onValueChanged.AddListener(v => bet.Slider_OnValueChange());
            Btn(box, "Increase", bet.Increase_OnClick);
            Btn(box, "Decrease", bet.Decrease_OnClick);
            // A click on the content outside the box calls Close_OnClick. The content starts
            // hidden while the outer object stays active.
            panel.AddComponent<Button>().onClick.AddListener(bet.Close_OnClick);
            panel.SetActive(false);
            return bet;
        }
    }
}
