/*
 * Drives the "Syrevia ThongTin" profile scene end to end: each test starts a host zone, registers
 * canned server replies with Reply, logs "an" in and opens the scene from the home screen, then
 * clicks and types into the King7ThongTinController. Every test checks both sides: the commands
 * and parameters the client sent (Sent) and the texts, sprites, panels and modals the scene shows
 * afterwards. Info builds the GET_USER_INFO payload that OpenFromHome serves, and Open wraps both
 * for the profile button. Replies are registered before the click or login that triggers their
 * request. Invite and Invited build and send table invitations for the join tests at the end.
 */
using System;
using System.Linq;
using Scripts.Network;
using Sfs2X;
using Sfs2X.Entities.Data;
using Syrevia.Game;
using Syrevia.Host;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // The profile "Syrevia ThongTin", opened from the home screen as a user does; the test plays the game server.
    public class ProfileTests
    {
        /// <summary>
        /// A property, not a field, so each access calls Find again and sees the controller of the
        /// scene that is currently loaded.
        /// </summary>
        static King7ThongTinController Tt { get { return Find<King7ThongTinController>(); } }

        // The GET_USER_INFO reply for "an" (userName "" for a guest account).
        internal static SFSObject Info(string userName = "an", string mobile = "0901234567", string email = "", int sex = 1, bool hasTradePass = true)
        {
            SFSObject p = SFSObject.NewInstance();
            p.PutUtfString("userName", userName);
            p.PutUtfString("userID", "1001");
            p.PutUtfString("displayName", "An Nguyễn");
            p.PutDouble("userCash", 500000);
            p.PutDouble("userCash_S", 20000);
            p.PutUtfString("vipName", "Vip 1");
            // 2.5 stars is what the first test expects to see as star fills 1, 1, 0.5, 0, 0 across
            // the five star images.
            p.PutDouble("star", 2.5);
            p.PutBool("isUpdatedDisplayName", false);
            // Sex 1 shows as "Nam" with the sex toggles locked; sex 0 leaves them editable, and
            // saving the female toggle sends 2.
            p.PutInt("sex", sex);
            // A non-empty mobile is shown with its input locked; passing "" leaves txtMobile
            // editable, as the update test needs.
            p.PutUtfString("mobile", mobile);
            p.PutUtfString("email", email);
            // With false, the trade-cash button leads to creating a trade password instead of the
            // transfer form.
            p.PutBool("hasTradePass", hasTradePass);
            return p;
        }

        // Logs "an" in and opens a screen from the home screen's button; the server answers GET_USER_INFO.
        internal static void OpenFromHome(string button, string scene, SFSObject info, Action serve = null)
        {
            // The GET_USER_INFO reply is registered before LogIn so that it is already in place
            // when the client asks for the user info.
            Table.Start(Config.SFS_DEFAULT_ZONE);
            Reply("GET_USER_INFO", call => info);
            // The optional hook runs after the reply is in place and before login, so a caller can
            // seed server-side state such as a friend relation that the login then picks up.
            if (serve != null) serve();
            LogIn("an");
            Engine.Click(Btn(button));
            Until(() => Engine.ActiveScene == scene);
            // Half a second of engine time lets the opened scene process the reply before any
            // assertion, the same settle step used after each click below.
            Engine.Run(0.5f);
        }

        static King7ThongTinController Open(SFSObject info = null)
        {
            // A null info falls back to the default account: named "an", mobile set, no email,
            // male, with a trade password.
            OpenFromHome("btnThongTin", "Syrevia ThongTin", info ?? Info());
            return Tt;
        }

        /// <summary>
        /// Every form holder has a child named "btnSubmit"; clicking it runs that form's checks
        /// and, if they pass, sends its command.
        /// </summary>
        static void Submit(GameObject form) { Engine.Click(form.transform.Find("btnSubmit").GetComponent<Button>()); }
        /// <summary>
        /// Panels here count as shown when their local scale is exactly one, so they are judged by
        /// scale and not by activeSelf.
        /// </summary>
        static bool Shown(GameObject g) { return g.transform.localScale == Vector3.one; }
        /// <summary>
        /// The fill of star i is read from the Image on that star's first child.
        /// </summary>
        static float Fill(GameObject stars, int i) { return stars.transform.GetChild(i).GetChild(0).GetComponent<Image>().fillAmount; }

        [Fact]
        public void Profile_ShowsTheUserInfoFromGetUserInfo()
        {
            King7ThongTinController tt = Open();

            // The request has to carry the token for user 1001 that the login produced.
            Assert.Equal("token-1001", Sent("GET_USER_INFO")[0].Params.GetUtfString("token"));
            // The account name is shown upper-cased with the userID appended: "an" and "1001" give
            // "AN (ID: 1001)".
            Assert.Equal("AN (ID: 1001)", tt.UserName.text);
            Assert.Equal("An Nguyễn", tt.DisplayName.text);
            // Cash is compared through ToString("N0") so the expected digit grouping follows the
            // current culture, as the scene's does.
            Assert.Equal(500000.ToString("N0"), tt.UserCash.text);
            Assert.Equal(20000.ToString("N0"), tt.UserCash_S.text);
            Assert.Equal("VIP 1", tt.VipName.text);
            // star 2.5 traces to two full stars, one half-filled star and two empty ones.
            Assert.Equal(new[] { 1f, 1f, 0.5f, 0f, 0f }, Enumerable.Range(0, 5).Select(i => Fill(tt.StarHolder, i)));
            Assert.Equal("Nam", tt.Sex.text);
            // A sex already set on the account locks the toggle; a filled mobile locks its input,
            // while an empty email stays editable.
            Assert.False(tt.toggleMale.interactable);
            Assert.Equal("0901234567", tt.Mobile.text);
            Assert.False(tt.txtMobile.interactable);
            Assert.True(tt.txtEmail.interactable);
            // hasTradePass true labels the trade-password button as "change" rather than "create".
            Assert.Equal("Đổi MK giao dịch", tt.btnTradePass.GetComponentInChildren<Text>().text);
            // The payload names no avatar, and the picture shown is "avatar1".
            Assert.Equal("avatar1", tt.imgAvatarInfo.sprite.name);
            Assert.True(tt.btnTradeCash.gameObject.activeSelf);
            Assert.True(tt.btnThuong.gameObject.activeSelf);
            // The create-user button belongs to guest accounts only, so a named account hides it.
            Assert.False(tt.btnCreateUser.gameObject.activeSelf);
            Assert.True(Shown(tt.panelThongTin));
        }
        [Fact]
        public void GamesRecordTab_ListsOneRowPerGameFromTheJson()
        {
            King7ThongTinController tt = Open();
            Reply("GET_USER_GAMES_RECORD", call =>
            {
                SFSObject p = SFSObject.NewInstance();
                // The records come as a JSON string inside "result", not as an SFSArray; one TLMN
                // row with 9 games and 3 wins and one chess row with total_exp 1200 and no games.
                p.PutUtfString("result", "[{\"zone_name\":\"" + Config.SFS_ZONE_TLMN + "\",\"game_name\":\"Tiến lên\",\"level\":3,\"total_exp\":40,\"total_game\":9,\"total_win\":3},"
                    + "{\"zone_name\":\"" + Config.SFS_ZONE_CO_TUONG + "\",\"game_name\":\"Cờ tướng\",\"level\":1,\"total_exp\":1200,\"total_game\":0,\"total_win\":0}]");
                return p;
            });
            Engine.Click(tt.btnChienCong);
            Engine.Run(0.5f);

            // The records are requested for the userID that GET_USER_INFO returned.
            Assert.Equal("1001", Sent("GET_USER_GAMES_RECORD")[0].Params.GetUtfString("userID"));
            Assert.True(Shown(tt.panelChienCong));
            Assert.False(Shown(tt.panelThongTin));
            // The chosen tab switches to its active sprite.
            Assert.Equal("ppu-tab3-C-active", tt.btnChienCong.image.sprite.name);
            UserGamesRecordItem[] rows = tt.panelChienCong.transform.GetChild(0).GetChild(0).GetComponentsInChildren<UserGamesRecordItem>();
            // Names are upper-cased; TLMN shows "Level" with the level (3), chess shows "Elo" with
            // total_exp (1200); the win rate is 3/9 = 33%, and with 0 games it is "#".
            Assert.Equal(new[] { "TIẾN LÊN|Level|3|9|3|33%", "CỜ TƯỚNG|Elo|1200|0|0|#" },
                rows.Select(r => string.Join("|", r.GameName.text, r.LevelLabel.text, r.Level.text, r.TotalPlays.text, r.TotalWins.text, r.WinRate.text)));
            // The row icon is picked from the zone name: the TLMN row gets "icon_tienlen".
            Assert.Equal("icon_tienlen", rows[0].GameIcon.sprite.name);
        }

        static SFSObject Trans(string date, double cash, string currency, string reason, string game = null)
        {
            SFSObject t = SFSObject.NewInstance();
            t.PutUtfString("transDate", date);
            t.PutDouble("transCash", cash);
            t.PutUtfString("transCC", currency);
            t.PutUtfString("transReason", reason);
            t.PutUtfString("transUserID", "1002");
            // transGame is optional; rows without it are the ones whose game column stays hidden.
            if (game != null) t.PutUtfString("transGame", game);
            return t;
        }

        [Fact]
        public void TransactionHistory_ListsTheRowsOfTheChosenType()
        {
            King7ThongTinController tt = Open();
            Reply("GET_GIAO_DICH", call =>
            {
                SFSObject p = SFSObject.NewInstance();
                // The reply depends on the requested type: type 1 returns one top-up row, any
                // other type two game rows, so each tab's content can be told apart.
                p.PutSFSArray("transList", call.Params.GetInt("transType") == 1
                    ? Arr(Trans("01/05", 50000, "KMK", "Nạp thẻ"))
                    : Arr(Trans("02/05", -2000, "KMS", "Thua", Config.SFS_ZONE_TLMN), Trans("03/05", 1000, "KMK", "Thắng", "khác")));
                return p;
            });
            Engine.Click(tt.btnGiaoDich);
            Engine.Run(0.5f);

            Transform rows0 = tt.TransBody.transform.GetChild(0);
            // The first tab's body holds six children after the type 1 reply arrives.
            Assert.Equal(6, rows0.childCount);
            // 50000 in KMK formats as "$50,000K", and the reason is shown with three leading
            // spaces.
            Assert.Equal(new[] { "01/05", "$50,000K", "   Nạp thẻ" }, Enumerable.Range(0, 3).Select(i => rows0.GetChild(0).GetChild(i).GetComponent<Text>().text));
            // The game column (child 3) is hidden both in the row and in the header for the first
            // tab.
            Assert.False(rows0.GetChild(0).GetChild(3).gameObject.activeSelf);
            Assert.False(tt.TransHeader.transform.GetChild(3).gameObject.activeSelf);

            Engine.Click(tt.btnChoiGame);
            Engine.Run(0.5f);
            // The second request is the one the game tab sent, with transType 3.
            Assert.Equal(3, Sent("GET_GIAO_DICH")[1].Params.GetInt("transType"));
            // The selected tab is made non-interactable and its text turns gold (232, 182, 14).
            Assert.False(tt.btnChoiGame.interactable);
            Assert.Equal(new Color32(232, 182, 14, 255), (Color32)tt.btnChoiGame.GetComponentInChildren<Text>().color);
            Assert.True(tt.TransHeader.transform.GetChild(4).gameObject.activeSelf);
            Transform rows1 = tt.TransBody.transform.GetChild(1);
            // Switching tabs empties the first body; the rows go into the second body instead.
            Assert.Equal(0, rows0.childCount);
            // -2000 KMS gives "-$2,000S" and the TLMN zone name gives "Tiến lên miền Nam"; the
            // unknown game "khác" falls back to "Syrevia".
            Assert.Equal(new[] { "-$2,000S", "Tiến lên miền Nam", "$1,000K", "Syrevia" }, new[] { 0, 1 }.SelectMany(r =>
                new[] { rows1.GetChild(r).GetChild(1).GetComponent<Text>().text, rows1.GetChild(r).GetChild(4).GetComponent<Text>().text }));
            // The scroll view's content follows the body of the active tab.
            Assert.Same(rows1, tt.TransBody.GetComponent<ScrollRect>().content);
        }

        [Fact]
        public void ChangeAvatar_SendsThePickedNameAndReloadsThePictureFromTheUserVariable()
        {
            King7ThongTinController tt = Open();
            Reply("CHANGE_USER_AVATAR", call =>
            {
                SFSObject vars = SFSObject.NewInstance();
                // The server echoes the picked name into the "UserAvatar" user variable; the
                // picture the scene shows afterwards is expected to come from that variable.
                vars.PutUtfString("UserAvatar", call.Params.GetUtfString("userAvatar"));
                Server.SetUserVariables(call.Sender, vars);
                return SFSObject.NewInstance();
            });
            // The avatar picture is itself the button that opens the picker.
            Engine.Click(tt.imgAvatarInfo.GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.True(tt.panelAvatar.activeSelf);
            AvatarEntity[] avatars = tt.panelAvatarScrollContent.GetComponentsInChildren<AvatarEntity>();
            Assert.Equal(new[] { "avatar1", "avatar2", "avatar3" }, avatars.Select(a => a.avatarname));

            // Picking the second entry should send "avatar2" and close the picker.
            Engine.Click(avatars[1].button);
            Engine.Run(0.5f);
            SFSObject sent = Sent("CHANGE_USER_AVATAR")[0].Params;
            Assert.Equal("avatar2", sent.GetUtfString("userAvatar"));
            Assert.Equal("token-1001", sent.GetUtfString("token"));
            Assert.Equal("avatar2", tt.imgAvatarInfo.sprite.name);
            Assert.False(tt.panelAvatar.activeSelf);
        }

        [Fact]
        public void UpdateInfo_RefusesABadEmail_ThenSavesAndLocksTheFields()
        {
            // An empty mobile and sex 0 leave the mobile input and the sex toggles editable so the
            // form can fill them.
            King7ThongTinController tt = Open(Info(mobile: "", sex: 0));
            Reply("UPDATE_USER_INFO", call => SFSObject.NewInstance());
            Assert.True(tt.toggleMale.interactable);
            Engine.Click(tt.btnChangeInfo);
            Engine.Run(0.5f);
            Assert.True(Shown(tt.UpdateInfoHolder));
            tt.txtMobile.text = "0912345678";
            // An address without "@" is refused by the client with a modal, and nothing is sent.
            tt.txtEmail.text = "an.mail.vn";
            tt.toggleFemale.isOn = true;
            Submit(tt.UpdateInfoHolder);
            Assert.Equal("Email không đúng!", Modal.message.text);
            Assert.Empty(Sent("UPDATE_USER_INFO"));

            tt.txtEmail.text = "an@mail.vn";
            Submit(tt.UpdateInfoHolder);
            Engine.Run(0.5f);
            SFSObject sent = Sent("UPDATE_USER_INFO")[0].Params;
            // The display name goes back unchanged, and the female toggle is sent as sex 2.
            Assert.Equal("An Nguyễn|0912345678|an@mail.vn|2", string.Join("|", sent.GetUtfString("displayName"), sent.GetUtfString("mobile"), sent.GetUtfString("email"), sent.GetInt("sex")));
            Assert.Equal("Lưu thông tin thành công", Modal.message.text);
            Assert.Equal("Nữ|0912345678|an@mail.vn", string.Join("|", tt.Sex.text, tt.Mobile.text, tt.Email.text));
            // After a successful save the new values are shown and every edited field is locked.
            Assert.False(tt.txtEmail.interactable || tt.txtMobile.interactable || tt.toggleFemale.interactable);
            Assert.False(Shown(tt.UpdateInfoHolder));
            Assert.True(Shown(tt.UserInfoHolder));
        }

        [Fact]
        public void TradeCash_RefusesAnEmptyFieldAndALowBalance_ThenSendsTheHashedTradePassword()
        {
            King7ThongTinController tt = Open();
            Reply("TRADE_CASH", call =>
            {
                SFSObject vars = SFSObject.NewInstance();
                // The reply lowers the UserCash user variable by the amount sent, so the 400,000
                // shown afterwards comes from that variable and not from the form.
                vars.PutDouble("UserCash", 500000 - call.Params.GetDouble("tradeCash"));
                Server.SetUserVariables(call.Sender, vars);
                SFSObject p = SFSObject.NewInstance();
                p.PutUtfString("message", "Chuyển tiền thành công");
                return p;
            });
            Engine.Click(tt.btnTradeCash);
            Engine.Run(0.5f);
            Assert.True(Shown(tt.TradeCashHolder));
            // The Krao toggle makes the transfer currency KMK.
            tt.toggleKrao.isOn = true;
            tt.txtTradeToID.text = "1002";
            tt.txtTradePass.text = "888888";
            Submit(tt.TradeCashHolder);
            Assert.Equal("Chưa nhập số tiền chuyển!", Modal.message.text);
            // 460000 out of 500000 would leave 40000, below the 50,000 Krao that must remain, so
            // it is refused before sending.
            tt.txtTradeCash.text = "460000";
            Submit(tt.TradeCashHolder);
            Assert.Equal("Số Krao sau khi chuyển phải có tối thiểu 50.000 Krao!", Modal.message.text);
            Assert.Empty(Sent("TRADE_CASH"));

            // 100000 leaves 400000, which passes the minimum.
            tt.txtTradeCash.text = "100000";
            tt.txtTradeReason.text = "Quà";
            Submit(tt.TradeCashHolder);
            Engine.Run(0.5f);
            SFSObject sent = Sent("TRADE_CASH")[0].Params;
            Assert.Equal("KMK|1002|100000|Quà", string.Join("|", sent.GetUtfString("currencyCode"), sent.GetUtfString("userID"), sent.GetDouble("tradeCash"), sent.GetUtfString("tradeReason")));
            // The trade password leaves the client only as its MD5 hash.
            Assert.Equal(Util.CalculateMD5Hash("888888"), sent.GetUtfString("tradePass"));
            Assert.Equal("Chuyển tiền thành công", Modal.message.text);
            Assert.Equal(400000.ToString("N0"), tt.UserCash.text);
            Assert.False(Shown(tt.TradeCashHolder));
        }

        /// <summary>
        /// One form serves the account password change, trade-password creation and trade-password
        /// change; which command it sends depends on the button that opened it, so tests open it
        /// first and then call this.
        /// </summary>
        static void Passwords(King7ThongTinController tt, string old, string pass, string confirm)
        {
            tt.txtOldPass.text = old;
            tt.txtNewPass.text = pass;
            tt.txtNewPassConfirm.text = confirm;
            Engine.Click(tt.btnPassSubmit);
            Engine.Run(0.5f);
        }

        [Fact]
        public void Passwords_RefuseShortOrMismatched_ThenChangeCreateAndChangeTheTradePassword()
        {
            King7ThongTinController tt = Open(Info(hasTradePass: false));
            foreach (string cmd in new[] { "CHANGE_PASS", "CREATE_TRADE_PASS", "CHANGE_TRADE_PASS" }) Reply(cmd, call => SFSObject.NewInstance());
            Engine.Click(tt.btnChangePass);
            // Five characters are refused; six is the minimum.
            Passwords(tt, "123456", "12345", "12345");
            Assert.Equal("Mật khẩu phải tối thiểu 6 ký tự!", Modal.message.text);
            Passwords(tt, "123456", "654321", "654320");
            Assert.Equal("Mật khẩu xác nhận không khớp với mật khẩu mới!", Modal.message.text);
            Passwords(tt, "123456", "654321", "654321");
            SFSObject sent = Sent("CHANGE_PASS")[0].Params;
            // Both the old and the new password are sent as MD5 hashes.
            Assert.Equal(Util.CalculateMD5Hash("123456"), sent.GetUtfString("oldPass"));
            Assert.Equal(Util.CalculateMD5Hash("654321"), sent.GetUtfString("newPassConfirm"));
            Assert.Equal("Đổi mật khẩu thành công", Modal.message.text);
            Assert.False(Shown(tt.ChangePassHolder));

            // Without a trade password, the trade-cash button switches the password form to create
            // mode and says so in a modal.
            Engine.Click(tt.btnTradeCash);
            Assert.Equal("Chưa có mật khẩu giao dịch, tạo mới!", Modal.message.text);
            Assert.Equal("Tạo mật khẩu", tt.btnPassSubmit.GetComponentInChildren<Text>().text);
            // The old-password field is filled but ignored here; creation sends only the hashed
            // new password as "newPass".
            Passwords(tt, "654321", "111111", "111111");
            Assert.Equal(Util.CalculateMD5Hash("111111"), Sent("CREATE_TRADE_PASS")[0].Params.GetUtfString("newPass"));
            Assert.Equal("Tạo mật khẩu giao dịch thành công", Modal.message.text);
            // Once created, the trade-password button changes its label to the "change" wording.
            Assert.Equal("Đổi MK giao dịch", tt.btnTradePass.GetComponentInChildren<Text>().text);

            Engine.Click(tt.btnTradePass);
            Passwords(tt, "111111", "222222", "222222");
            // The button now opens change mode, which sends CHANGE_TRADE_PASS once.
            Assert.Single(Sent("CHANGE_TRADE_PASS"));
            Assert.Equal("Đổi mật khẩu giao dịch thành công", Modal.message.text);
        }

        [Fact]
        public void GuestAccount_OnlyCreatesAUserName_ThenGetsTheAccountButtons()
        {
            // An empty userName marks a guest account: all account buttons are hidden and only
            // create-user is offered.
            King7ThongTinController tt = Open(Info(userName: ""));
            Reply("CREATE_USER", call => SFSObject.NewInstance());
            Assert.False(tt.btnChangeInfo.gameObject.activeSelf || tt.btnTradeCash.gameObject.activeSelf || tt.btnChangePass.gameObject.activeSelf);
            Engine.Click(tt.btnCreateUser);
            Engine.Run(0.5f);
            Assert.True(Shown(tt.CreateUserHolder));
            tt.txtCreateUserName.text = "an2";
            // "abc" fails the six-character minimum before the confirmation is even compared.
            tt.txtCreatePass.text = "abc";
            Submit(tt.CreateUserHolder);
            Assert.Equal("Mật khẩu phải tối thiểu 6 ký tự!", Modal.message.text);
            tt.txtCreatePass.text = "abcdef";
            // "abcdef" against "abcdeg" fails the confirmation check, so still nothing is sent.
            tt.txtCreatePassConfirm.text = "abcdeg";
            Submit(tt.CreateUserHolder);
            Assert.Equal("Mật khẩu xác nhận không khớp!", Modal.message.text);
            Assert.Empty(Sent("CREATE_USER"));

            tt.txtCreatePassConfirm.text = "abcdef";
            Submit(tt.CreateUserHolder);
            Engine.Run(0.5f);
            SFSObject sent = Sent("CREATE_USER")[0].Params;
            Assert.Equal("an2", sent.GetUtfString("userName"));
            Assert.Equal(Util.CalculateMD5Hash("abcdef"), sent.GetUtfString("newPass"));
            Assert.Equal("Tạo tài khoản thành công", Modal.message.text);
            // After creation the name shows as the plain new name, without the upper-casing and ID
            // of a normal login.
            Assert.Equal("an2", tt.UserName.text);
            Assert.True(tt.btnChangePass.gameObject.activeSelf);
            Assert.False(tt.btnCreateUser.gameObject.activeSelf);
        }

        [Fact]
        public void ServerPushes_ShowTheirMessagesAndUpdateTheFriendsCache()
        {
            // The hook makes 1001 and 1002 friends on the server before login, so the friends
            // cache fills after the login.
            OpenFromHome("btnThongTin", "Syrevia ThongTin", Info(), () => World.Web.SetRelation("1001", "1002", UserFriends.RELATION_TYPE_FRIEND));
            Until(() => UserFriends.USER_FRIENDS.Count == 1);
            SFSObject cash = SFSObject.NewInstance();
            cash.PutUtfString("userMessageAffect", "Bạn được cộng 1,000 Krao");
            // The text of "userMessageAffect" is shown as it comes in a modal.
            Push("PLAYER_CHANGE_CASH", cash);
            Assert.Equal("Bạn được cộng 1,000 Krao", Modal.message.text);

            FriendNotices();

            SFSObject message = SFSObject.NewInstance();
            message.PutUtfString("title", "Thông báo");
            message.PutUtfString("message", "Bảo trì lúc 2h");
            Push("SYREVIA_MESSAGE", message);
            // The push's title and message fill the modal, whose yes button reads "Đóng".
            Assert.Equal("Thông báo|Bảo trì lúc 2h|Đóng", string.Join("|", Modal.title.text, Modal.message.text, Modal.yesButtonText.text));
        }

        // An invitation to a table: the same keys come in the INVITATION event and the FRIEND_REQUEST_INVITE_GAME push.
        internal static SFSObject Invite(int roomId, string gameServerId = null, string host = Config.SFS_DEFAULT_HOST)
        {
            SFSObject p = SFSObject.NewInstance();
            p.PutUtfString("msg", "Bình Trần mời bạn chơi Tiến lên miền nam tại phòng " + roomId);
            p.PutUtfString("zone_name", Config.SFS_ZONE_TLMN);
            p.PutUtfString("gameName", "Tiến lên miền nam");
            p.PutInt("roomID", roomId);
            p.PutUtfString("password", "");
            // Without a game server id only the invitation keys are set; with one, the host and
            // port of that server are added as well.
            if (gameServerId == null) return p;
            p.PutUtfString("game_server_id", gameServerId);
            p.PutUtfString("host", host);
            p.PutInt("port", Config.SFS_DEFAULT_TCP_PORT);
            return p;
        }

        // "binh" sits at TLMN table 1 and invites "an", who is logged into the given zone.
        internal static void Invited(string zone, int roomId)
        {
            // binh, taken from the TLMN zone, invites an in whichever zone an is logged into; a
            // tenth of a second lets the event arrive.
            Server.SendInvitation(Server.GetUser(Config.SFS_ZONE_TLMN, "binh"), Server.GetUser(zone, "an"), Invite(roomId));
            Engine.Run(0.1f);
        }

        [Fact]
        public void InvitationPush_ARefusalChangesNothing_AcceptingLogsIntoTheGameZoneAndJoinsTheTable()
        {
            Open();
            Push("FRIEND_REQUEST_INVITE_GAME", Invite(1, "game-2"));
            Assert.Equal("Bình Trần mời bạn chơi Tiến lên miền nam tại phòng 1", Modal.message.text);
            // Refusing leaves everything as it was: no join request, the same zone and the same
            // scene.
            Engine.Click(Modal.noButton);
            Engine.Run(0.5f);
            Assert.Empty(Sent("USER_JOIN_ROOM"));
            Assert.Equal(Config.SFS_DEFAULT_ZONE, ConnectionManager.Connection.CurrentZone);
            Assert.Equal("Syrevia ThongTin", Engine.ActiveScene);

            Push("FRIEND_REQUEST_INVITE_GAME", Invite(1, "game-2", "g02.gameportal.example"));  // a host the client does not know: it logs in at its own
            Engine.Click(Modal.yesButton);
            Until(() => Engine.ActiveScene == "TLMN Game");
            // One more frame after the scene change before reading the connection state.
            Engine.Frame();
            SmartFox sfs = ConnectionManager.Connection;
            Assert.Equal(Config.SFS_ZONE_TLMN, sfs.CurrentZone);
            Assert.Equal(1, sfs.LastJoinedRoom.Id);
            // The invitation's game server id is kept for later requests.
            Assert.Equal("game-2", GameUserData.getGameServerId());
            // The user info is fetched again by an from the TLMN zone.
            Assert.Same(Server.GetUser(Config.SFS_ZONE_TLMN, "an"), Sent("GET_USER_INFO")[1].Sender);
            SFSObject join = Sent("USER_JOIN_ROOM")[0].Params;
            // The join request names the zone, the room from the invitation and the userID.
            Assert.Equal(Config.SFS_ZONE_TLMN + "|1|1001", string.Join("|", join.GetUtfString("zonename"), join.GetInt("roomid"), join.GetUtfString("userID")));
        }

        [Fact]
        public void Invitation_ToAClosedTableShowsTheRefusal_ThenOneInTheSameZoneJoinsDirectly()
        {
            Open();
            // With Zone set to TLMN, Seat puts binh at table 1 there.
            Zone = Config.SFS_ZONE_TLMN;
            Seat(1, "binh");
            // Room 9 was never created, so accepting fails after the client has already moved an
            // to the TLMN zone.
            Invited(Config.SFS_DEFAULT_ZONE, 9);
            Engine.Click(Modal.yesButton);
            Until(() => Sent("USER_JOIN_ROOM").Count == 1);
            Engine.Run(0.5f);
            // The refusal is shown in a modal and the profile scene stays, while the connection
            // remains in TLMN.
            Assert.Equal("Bàn không tồn tại", Modal.message.text);
            Assert.Equal("Syrevia ThongTin", Engine.ActiveScene);
            Assert.Equal(Config.SFS_ZONE_TLMN, ConnectionManager.Connection.CurrentZone);

            Invited(Config.SFS_ZONE_TLMN, 1);
            Engine.Click(Modal.yesButton);
            Until(() => Engine.ActiveScene == "TLMN Game");
            // Only two GET_USER_INFO requests in total: one at login and one on the earlier move
            // to TLMN, so accepting within the current zone does not request the info again.
            Assert.Equal(2, Sent("GET_USER_INFO").Count);
            Assert.Equal(1, Sent("USER_JOIN_ROOM")[1].Params.GetInt("roomid"));
        }

        [Fact]
        public void Back_GoesHome_TheMenuOpensTheSettings_TopUpHasNoScene_ALostConnectionGoesToLogin()
        {
            King7ThongTinController tt = Open();
            Engine.Click(Child(tt.gameObject, "btnMenu").GetComponent<Button>());
            // The menu opens the first child of the object tagged "SettingControl".
            Assert.True(GameObject.FindGameObjectWithTag("SettingControl").transform.GetChild(0).gameObject.activeSelf);
            Engine.Click(Child(tt.gameObject, "btnNapGold").GetComponent<Button>());
            Engine.Run(0.1f);
            // The top-up button has no scene to open, so the profile stays.
            Assert.Equal("Syrevia ThongTin", Engine.ActiveScene);

            Engine.Click(Child(tt.gameObject, "btnBack").GetComponent<Button>());
            Until(() => Engine.ActiveScene == "Syrevia Games");
            Engine.Click(Btn("btnThongTin"));
            Until(() => Engine.ActiveScene == "Syrevia ThongTin");
            Engine.Run(0.5f);
            // A kick by the server ends on the Login scene.
            Server.Kick(ServerUser("an"));
            Until(() => Engine.ActiveScene == "Login");
        }
    }
}
