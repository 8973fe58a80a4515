// The start's part of Unity: the profile scene "Syrevia ThongTin" (root King7ThongTinController) and the reward
// exchange "Syrevia DoiThuong" (root King7DoiThuongController), with the home screen's buttons that open them.
// The profile shows and hides its tab panels and forms by scale, as its code does: (1,1,1) shown, (0,1,0) hidden.
using Scripts.Network;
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
        /// Zero x and z with y kept at 1 collapses an object to no width or depth. The same value
        /// hides the records tab, the transaction tab and each form.
        /// </summary>
        static readonly Vector3 ProfileHidden = new Vector3(0f, 1f, 0f);

        // The home screen's buttons to the two scenes.
        static void ProfileButtons()
        {
            // Each button clears every listener on the shared connection before AutoFade loads the
            // scene, and the scene names must match those in Register. A null parent leaves both
            // buttons at the scene root.
            Btn(null, "btnThongTin", () => { ConnectionManager.Connection.RemoveAllEventListeners(); AutoFade.LoadLevel("Syrevia ThongTin"); });
            Btn(null, "btnDoiThuong", () => { ConnectionManager.Connection.RemoveAllEventListeners(); AutoFade.LoadLevel("Syrevia DoiThuong"); });
        }

        /// <summary>
        /// Builds the whole hierarchy first and only then adds King7ThongTinController, whose setup
        /// hands over the objects and wires the buttons. The info tab starts shown, the records and
        /// transaction tabs start scaled hidden, and the avatar picker starts inactive.
        /// </summary>
        public static void ThongTin()
        {
            ModalPanel();
            SettingControl();
            var root = new GameObject("ThongTin");
            GameObject info = Obj(root, "panelThongTin");
            GameObject holder = Obj(info, "UserInfoHolder");
            GameObject records = Obj(root, "panelChienCong");
            records.transform.localScale = ProfileHidden;
            // The records list is a ScrollRect object with a "Rows" child.
            Obj(Obj<ScrollRect>(records, "Scroll").gameObject, "Rows");
            GameObject trans = Obj(root, "panelGiaoDich");
            trans.transform.localScale = ProfileHidden;
            GameObject header = Obj(trans, "TransHeader");
            // Five header cells, named Column0 to Column4.
            for (int i = 0; i < 5; i++) Obj<Text>(header, "Column" + i);
            GameObject body = Obj(trans, "TransBody");
            // The body scrolls and holds two row groups, Rows0 then Rows1, in that child order.
            body.AddComponent<ScrollRect>();
            Obj(body, "Rows0");
            Obj(body, "Rows1");
            GameObject avatars = Obj(root, "panelAvatar", false);
            GameObject avatarBox = Obj(avatars, "Box");
            Engine.Add<King7ThongTinController>(root, c =>
            {
                c.panelThongTin = info;
                c.panelChienCong = records;
                c.panelGiaoDich = trans;
                c.TransHeader = header;
                c.TransBody = body;
                c.panelAvatar = avatars;
                c.panelAvatarScrollContent = (RectTransform)Obj(avatarBox, "Content").transform;
                c.avatarEntity = (GameObject)Resources.Load("Prefaps/Lobby/AvatarEntity");
                // A click on the open picker's background closes it, and a click on the avatar
                // image opens it.
                avatars.AddComponent<Button>().onClick.AddListener(c.ClosePanelAvatar);
                c.UserInfoHolder = holder;
                // Stars adds a StarHolder of five stars under the info holder.
                c.StarHolder = Stars(holder);
                c.imgAvatarInfo = Obj<Image>(holder, "imgAvatarInfo");
                c.imgAvatarInfo.gameObject.AddComponent<Button>().onClick.AddListener(c.ShowPanelAvatar);
                // Tab indices run 1 to 3, in the order of the panels built above.
                c.btnThongTin = Btn(root, "btnThongTin", () => c.ChangeTab_Click(1));
                c.btnChienCong = Btn(root, "btnChienCong", () => c.ChangeTab_Click(2));
                c.btnGiaoDich = Btn(root, "btnGiaoDich", () => c.ChangeTab_Click(3));
                c.btnNapThe = Btn(trans, "btnNapThe", c.btnNapThe_OnClick);
                c.btnChuyenTien = Btn(trans, "btnChuyenTien", c.btnChuyenTien_OnClick);
                c.btnChoiGame = Btn(trans, "btnChoiGame", c.btnChoiGame_OnClick);
                c.btnThuong = Btn(trans, "btnThuong", c.btnThuong_OnClick);
                c.btnChangeInfo = Btn(holder, "btnChangeInfo", c.btnUpdateInfo_OnClick);
                c.btnTradeCash = Btn(holder, "btnTradeCash", c.btnTradeCash_OnClick);
                c.btnChangePass = Btn(holder, "btnChangePass", c.btnChangePass_OnClick);
                c.btnTradePass = Btn(holder, "btnTradePass", c.btnTradePass_OnClick);
                c.btnCreateUser = Btn(holder, "btnCreateUser", c.btnCreateUser_OnClick);
                // Each form is hidden by scale under the info tab and has its own submit and
                // cancel handlers.
                c.UpdateInfoHolder = ProfileForm(info, "UpdateInfoHolder", c.btnInfoSubmit_OnClick, c.btnInfoCancel_OnClick);
                c.TradeCashHolder = ProfileForm(info, "TradeCashHolder", c.btnTradeSubmit_OnClick, c.btnTradeCancel_OnClick);
                c.ChangePassHolder = ProfileForm(info, "ChangePassHolder", c.btnPassSubmit_OnClick, c.btnPassCancel_OnClick);
                // The lookup uses the name ProfileForm gives the submit button, so renaming that
                // button there breaks this line.
                c.btnPassSubmit = c.ChangePassHolder.transform.Find("btnSubmit").GetComponent<Button>();
                c.CreateUserHolder = ProfileForm(info, "CreateUserHolder", c.btnCreateSubmit_OnClick, c.btnCreateCancel_OnClick);
                Btn(root, "btnBack", c.btnBack_Click);
                Btn(root, "btnMenu", c.btnMenu_Click);
                Btn(root, "btnNapGold", c.NapGold);
            });
        }

        /// <summary>
        /// Sets up the reward scene: the modal panel, then settings, then the menu and feedback
        /// dialogs at the root, and finally the controller. The card tab starts shown and the item
        /// tab inactive.
        /// </summary>
        public static void DoiThuong()
        {
            ModalPanel();
            SettingControl();
            var menu = new GameObject("MenuDialog");
            // The menu's inactive Box exists before MenuDialog is added.
            Obj(menu, "Box", false);
            menu.AddComponent<MenuDialog>();
            new GameObject("GopYDialog").AddComponent<GopYDialog>();
            var root = new GameObject("DoiThuong");
            Engine.Add<King7DoiThuongController>(root, c =>
            {
                c.panelTabTheCao = Obj(root, "panelTabTheCao");
                c.panelTheCaoContent = (RectTransform)Obj(c.panelTabTheCao, "Content").transform;
                c.panelTabVatPham = Obj(root, "panelTabVatPham", false);
                c.panelVatPhamContent = (RectTransform)Obj(c.panelTabVatPham, "Content").transform;
                c.awardEntity = (GameObject)Resources.Load("Prefaps/Lobby/AwardEntity");
                c.btnTheCao = Btn(root, "btnTheCao", () => c.ChangeTab_Click(1));
                c.btnVatPham = Btn(root, "btnVatPham", () => c.ChangeTab_Click(2));
                Btn(root, "btnBack", c.btnBack_Click);
                Btn(root, "btnMenu", c.btnMenu_Click);
            });
        }

        // A form of the profile, hidden until its button opens it.
        static GameObject ProfileForm(GameObject parent, string name, UnityAction submit, UnityAction cancel)
        {
            // The form stays active but scaled hidden until something scales it back to (1,1,1).
            GameObject form = Obj(parent, name);
            form.transform.localScale = ProfileHidden;
            Btn(form, "btnSubmit", submit);
            Btn(form, "btnCancel", cancel);
            return form;
        }

        // The settings dialog that the scene's menu opens, found by its tag.
        static void SettingControl()
        {
            // Each call makes a new SettingDialog object; the profile scene, the reward scene and
            // Widgets each call it once. Its inactive Dialog is made before the component is
            // added.
            var settingObj = new GameObject("SettingDialog") { tag = "SettingControl" };
            Obj(settingObj, "Dialog", false);
            Engine.Add<SettingDialog>(settingObj);
        }
    }
}
