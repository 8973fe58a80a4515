/*
 * Drives the home-screen popups the way a user would and checks what they show and what they send.
 * Each test starts the client in a zone and registers the test's server answers with Reply,
 * Mailbox, Boards or OpenChat before LogIn. It then clicks buttons by hierarchy path or by
 * reference and asserts on texts, sprite names, active flags and the requests recorded by Sent.
 * Mailbox and OpenChat wrap Server.ExtensionHandler and pass the commands they do not handle to
 * the handler they replaced. Click runs the engine for half a second after every click, so each
 * assertion sees the state after that click's replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Sfs2X.Entities.Data;
using Sfs2X.StandIn;
using Syrevia.ChatPopup;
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
    // The popups of the home screen (friends, mailbox, leaderboard, free cash, chat rooms), opened from the start as a
    // user does; the test plays the game server and the web stand-in holds the friends.
    public class LobbyPopupsTests
    {
        /// <summary>
        /// Clicks and then advances the engine by 0.5, so the popup's redraw and any server reply
        /// land before the caller's next assertion.
        /// </summary>
        static void Click(Button button)
        {
            // A false result from Engine.Click fails the test at the click itself, not at a later
            // assertion that would be harder to read.
            Assert.True(Engine.Click(button));
            Engine.Run(0.5f);
        }

        /// <summary>
        /// GameObject.Find only returns active objects, so a path to a hidden or missing button
        /// yields null and GetComponent then throws NullReferenceException.
        /// </summary>
        static void Click(string path) { Click(GameObject.Find(path).GetComponent<Button>()); }

        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive objects and includes the
        /// list object itself. Hidden or removed rows are therefore never counted, which is what
        /// lets the tests assert empty lists after deletions.
        /// </summary>
        static T[] Rows<T>(Component list) { return list.GetComponentsInChildren<T>(); }

        /// <summary>
        /// Reads the alpha of the last Image under each highlight, in hierarchy order, and tests
        /// use it as the selection marker. For example, {1, 0, 0} means the first of three tabs is
        /// selected.
        /// </summary>
        static float[] Alphas(IEnumerable<Component> highlights) { return highlights.Select(h => h.GetComponentsInChildren<Image>().Last().color.a).ToArray(); }

        // "an" logs in with the feature flags, the Facebook texts and the login-bonus day count the server sends.
        static void Account(int bonusLoginCount, params string[] flags)
        {
            SFSObject data = SFSObject.NewInstance();
            // Each listed flag is stored as true. A flag that is not listed is simply absent from
            // the data, not stored as false.
            foreach (string flag in flags) data.PutBool(flag, true);
            data.PutUtfString("FBShareLink", "http://localhost:8080/syrevia");
            data.PutUtfString("FBIcon", "http://localhost:8080/icon.png");
            data.PutUtfString("FBInviteMessage", " mời bạn chơi Syrevia");
            data.PutUtfString("FBInviteTitle", "Syrevia");
            // The daily-login test passes 7 here, which enables the third of the five day buttons.
            data.PutInt("BonusLoginCount", bonusLoginCount);
            // The id "1001" is the one that every web relation in the friends tests is keyed on.
            World.AddPlayer("an", "1001", "An Nguyễn", data);
        }

        // ---- friends ----

        static King7Friends OpenFriends(int expected)
        {
            // Login loads the friends list. Waiting for exactly `expected` entries, one per
            // relation set on the web including pending ones, keeps the click from opening a
            // half-filled popup.
            LogIn("an");
            Until(() => UserFriends.USER_FRIENDS.Count == expected);
            Click("Home/btnFriends");
            return Find<King7Friends>();
        }

        [Fact]
        public void Friends_ListFriendsSentRequestsAndRequestsToAccept()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // Only 1002 is added as a user with a state. 1003 and 1004 exist only through their
            // relations.
            World.Web.AddUser("1002", "binh", "Bình Trần", UserFriends.USER_STATE_ONLINE);
            World.Web.SetRelation("1001", "1002", UserFriends.RELATION_TYPE_FRIEND);
            World.Web.SetRelation("1001", "1003", UserFriends.RELATION_TYPE_REQUEST_AWAIT);
            World.Web.SetRelation("1001", "1004", UserFriends.RELATION_TYPE_ACCEPT_AWAIT);
            // Three relations are set (friend, request sent, request to accept), so three entries
            // are awaited.
            King7Friends friends = OpenFriends(3);

            // A request to accept opens its tab first.
            FriendEntity row = Rows<FriendEntity>(friends.RecFriendsContent).Single();
            // This single row is 1004, the ACCEPT_AWAIT relation, and it is the only row that
            // shows an accept button.
            Assert.Equal("Dũng Phạm", row.username.text);
            Assert.True(row.btnAccept.gameObject.activeSelf);
            // The remove button's label differs between this tab and the friends tab. The unfriend
            // label appears only on the friends tab, as checked below.
            Assert.NotEqual("Bỏ kết bạn", row.btnRemove.GetComponentInChildren<Text>().text);
            Assert.Equal("banchoi-full", row.imgState.sprite.name);
            // The tab that opened is marked by its active right-hand sprite.
            Assert.Equal("ppu-tab3-R-active", friends.btnTabAwait2.image.sprite.name);

            Click(friends.btnTabFriends);
            row = Rows<FriendEntity>(friends.RecFriendsContent).Single();
            Assert.Equal("Bình Trần", row.username.text);
            // 1002 was added as online, and its state sprite differs from that of the pending rows
            // above.
            Assert.Equal("banchoi-avlable", row.imgState.sprite.name);
            Assert.False(row.btnAccept.gameObject.activeSelf);
            Assert.Equal("Bỏ kết bạn", row.btnRemove.GetComponentInChildren<Text>().text);
            // Switching tabs swaps the sprites: the friends tab takes its active left sprite and
            // btnTabAwait2 drops back to the plain right sprite.
            Assert.Equal("ppu-tab3-L-active", friends.btnTabFriends.image.sprite.name);
            Assert.Equal("ppu-tab3-R", friends.btnTabAwait2.image.sprite.name);

            // btnTabAwait1 lists the REQUEST_AWAIT relation 1003.
            Click(friends.btnTabAwait1);
            Assert.Equal("Cường Lê", Rows<FriendEntity>(friends.RecFriendsContent).Single().username.text);
            // PanelNoItem stays hidden while the current tab has at least one row.
            Assert.False(friends.PanelNoItem.activeSelf);
        }

        [Fact]
        public void Friends_AcceptARequest_ReachesChangeRelStateAndRedrawsTheTab()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            World.Web.SetRelation("1001", "1004", UserFriends.RELATION_TYPE_ACCEPT_AWAIT);
            // With only the ACCEPT_AWAIT relation, the popup opens on the accept tab with 1004's
            // row.
            King7Friends friends = OpenFriends(1);

            Click(Rows<FriendEntity>(friends.RecFriendsContent).Single().btnAccept);
            // The accept goes through the web side, so the test waits for the emptied tab to show
            // PanelNoItem rather than checking right after the click.
            Until(() => friends.PanelNoItem.activeSelf);
            // The web relation itself has become FRIEND, not just the client's view of it.
            Assert.Equal(UserFriends.RELATION_TYPE_FRIEND, World.Web.Relation("1001", "1004"));
            Assert.Empty(Rows<FriendEntity>(friends.RecFriendsContent));

            // The accepted user moves to the friends tab.
            Click(friends.btnTabFriends);
            Assert.Equal("Dũng Phạm", Rows<FriendEntity>(friends.RecFriendsContent).Single().username.text);
        }

        [Fact]
        public void Friends_RemoveAFriendOrRejectARequest_ReachesChangeRelStateAndRedrawsTheTab()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            World.Web.SetRelation("1001", "1002", UserFriends.RELATION_TYPE_FRIEND);
            World.Web.SetRelation("1001", "1004", UserFriends.RELATION_TYPE_ACCEPT_AWAIT);
            // The pending request makes the popup open on the accept tab, so the first remove
            // below rejects 1004's request.
            King7Friends friends = OpenFriends(2);

            Click(Rows<FriendEntity>(friends.RecFriendsContent).Single().btnRemove);
            Until(() => friends.PanelNoItem.activeSelf);
            // The web reports -1 once the relation is gone, both for a rejected request and for a
            // removed friend.
            Assert.Equal(-1, World.Web.Relation("1001", "1004"));
            // The client's own friend table reflects the rejection as well.
            Assert.Equal(UserFriends.RELATION_TYPE_NOT_FRIEND, UserFriends.IsFriend("1004"));

            Click(friends.btnTabFriends);
            // On the friends tab the same button unfriends 1002.
            Click(Rows<FriendEntity>(friends.RecFriendsContent).Single().btnRemove);
            Until(() => friends.PanelNoItem.activeSelf);
            Assert.Equal(-1, World.Web.Relation("1001", "1002"));
            // With both relations gone, the client's friend list is empty.
            Assert.Empty(UserFriends.USER_FRIENDS);

            // A click outside the popup's frame closes it.
            Engine.MoveMouse(new Vector2(500, 500));
            // PanelHolder's first child carries a Button, and clicking it hides PanelHolder
            // itself.
            Click(friends.PanelHolder.transform.GetChild(0).GetComponent<Button>());
            Assert.False(friends.PanelHolder.activeSelf);
        }

        // ---- mailbox ----

        // The game server's mailbox of "an": mail i+1 from binh has status statuses[i] (0 unread). Reading, deleting
        // and marking all read answer POST_EMAIL_READ, _DELETE, _DELETE_ALL and _READ_ALL as the mailbox expects.
        static List<int[]> Mailbox(params int[] statuses)
        {
            // Each mail is an {id, status} pair, with ids starting at 1 in argument order. For
            // example, Mailbox(1, 0) gives [[1, 1], [2, 0]], so mail 1 is read and mail 2 is
            // unread. The same list is returned, so tests can check the server-side state after a
            // click.
            var mails = statuses.Select((s, i) => new[] { i + 1, s }).ToList();
            // The previous handler is captured so that every other command still reaches it.
            Action<ExtensionCall> previous = Server.ExtensionHandler;
            Server.ExtensionHandler = call =>
            {
                // All mailbox actions arrive as GET_EMAIL_LIST and differ only in emailAction, so
                // this one handler serves listing, reading and deleting.
                if (call.Command != "GET_EMAIL_LIST") { previous(call); return; }
                string action = call.Params.GetUtfString("emailAction");
                int id = call.Params.GetInt("id");
                // List.Find returns null when no mail has the id, so reading an unknown id throws
                // here.
                if (action == "read") mails.Find(m => m[0] == id)[1] = 1;
                if (action == "readAll") mails.ForEach(m => m[1] = 1);
                if (action == "delete") mails.RemoveAll(m => m[0] == id);
                if (action == "deleteAll") mails.Clear();
                // Every reply carries the whole remaining mailbox in parallel arrays, so the
                // client redraws from the list after each action.
                SFSObject r = SFSObject.NewInstance();
                r.PutBool("status", true);
                r.PutUtfStringArray("arrTitle", mails.Select(m => "Thư " + m[0]).ToArray());
                r.PutUtfStringArray("arrContent", mails.Select(m => "Nội dung " + m[0]).ToArray());
                r.PutUtfStringArray("arrFromUserName", mails.Select(m => "binh").ToArray());
                r.PutIntArray("arrFromUserID", mails.Select(m => 1002).ToArray());
                // The created time is built from the id with a "0" prefix. Mail 2's text therefore
                // starts with "02", which the inbox test reads back.
                r.PutUtfStringArray("arrCreatedTime", mails.Select(m => "0" + m[0] + "/01/2027").ToArray());
                r.PutUtfStringArray("arrEmailRelateID", mails.Select(m => "").ToArray());
                r.PutIntArray("arrEmailID", mails.Select(m => m[0]).ToArray());
                r.PutIntArray("arrEmailStatus", mails.Select(m => m[1]).ToArray());
                // "list" is answered as GET_EMAIL_LIST. Any other action becomes "POST_EMAIL_"
                // plus the action, with "All" turned into "_ALL" and upper-cased. For example,
                // "readAll" becomes "read_ALL" and then POST_EMAIL_READ_ALL, while "delete"
                // becomes POST_EMAIL_DELETE.
                Server.Send(action == "list" ? "GET_EMAIL_LIST" : "POST_EMAIL_" + action.Replace("All", "_ALL").ToUpper(), r, call.Sender);
            };
            return mails;
        }

        [Fact]
        public void Mailbox_NewsTab_ListsTheNewsAndShowsAnItem()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // The two news arrays are parallel: index i of the titles goes with index i of the
            // descriptions.
            Reply("GET_THONG_BAO", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                r.PutUtfStringArray("arrNewsTitle", new[] { "Bảo trì", "Sự kiện" });
                r.PutUtfStringArray("arrNewsDes", new[] { "Máy chủ bảo trì lúc 2h", "Nhân đôi Siling" });
                return r;
            });
            LogIn("an");
            // No mailbox handler is installed in this test, and the popup opens on the news view.
            Click("Home/btnHopThu");

            King7HopThu mail = Find<King7HopThu>();
            // Opening sends exactly one news request, with newsType 0.
            Assert.Equal(0, Sent("GET_THONG_BAO").Single().Params.GetInt("newsType"));
            Assert.Equal("THÔNG TIN", mail.txtTitle.text);
            // The delete-all button belongs to the inbox and stays hidden on the news view.
            Assert.False(mail.btnDeleteAllEmail.gameObject.activeSelf);
            NewsEntity[] rows = Rows<NewsEntity>(mail.RecThongBaoContent);
            Assert.Equal(new[] { "Bảo trì", "Sự kiện" }, rows.Select(r => r.txtTitle.text));

            // A news row shows its own title and description in the detail panel. The list panel
            // and the detail panel are swapped, never shown together.
            Click(rows[1].button);
            Assert.Equal("Sự kiện", mail.thongBaoTieuDe.text);
            Assert.Equal("Nhân đôi Siling", mail.thongBaoNoiDung.text);
            Assert.True(mail.PanelThongBaoDetailHolder.activeSelf);
            Assert.False(mail.PanelThongBaoHolder.activeSelf);

            // btnBack reverses the swap.
            Click(mail.btnBack);
            Assert.True(mail.PanelThongBaoHolder.activeSelf);
            Assert.False(mail.PanelThongBaoDetailHolder.activeSelf);
        }

        [Fact]
        public void Mailbox_Inbox_OpensOnAnUnreadMailAndReadsIt()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // Mail 1 is read and mail 2 is unread, and the unread mail makes the popup open on the
            // inbox.
            Mailbox(1, 0);
            LogIn("an");
            Click("Home/btnHopThu");

            King7HopThu mail = Find<King7HopThu>();
            Assert.Equal("HỘP THƯ", mail.txtTitle.text);
            Assert.True(mail.PanelInboxHolder.activeSelf);
            EmailEntity[] rows = Rows<EmailEntity>(mail.RecInboxContent);
            Assert.Equal(new[] { "Thư 1", "Thư 2" }, rows.Select(r => r.txtTitle.text));
            // Read and unread mails use different status sprites, in the same order as the
            // statuses passed to Mailbox.
            Assert.Equal(new[] { "banchoi-avlable", "banchoi-full" }, rows.Select(r => r.imgStatus.sprite.name));
            Assert.Equal("02/01/2027", rows[1].txtNgayGui.text);

            // Opening an unread mail shows its sender, title and content, and sends a single
            // "read" action for its id.
            Click(rows[1].button);
            Assert.Equal("Người gửi : binh", mail.emailNguoiGui.text);
            Assert.Equal("Thư 2", mail.emailTieuDe.text);
            Assert.Equal("Nội dung 2", mail.emailNoiDung.text);
            Assert.True(mail.PanelInboxDetailHolder.activeSelf);
            // Single also ensures that no other read request was sent, for example none for the
            // already-read mail 1.
            Assert.Equal(2, Sent("GET_EMAIL_LIST").Single(c => c.Params.GetUtfString("emailAction") == "read").Params.GetInt("id"));

            // Read, the mail no longer counts: the mailbox opens on the news next time.
            Engine.MoveMouse(new Vector2(500, 500));
            // The popup is closed through its background button and reopened. The same King7HopThu
            // instance is reused, so `mail` is still valid.
            Click(mail.PanelHolder.transform.GetChild(0).GetComponent<Button>());
            Click("Home/btnHopThu");
            Assert.Equal("THÔNG TIN", mail.txtTitle.text);
        }

        [Fact]
        public void Mailbox_DeleteOneDeleteAllAndMarkAllRead_EachAfterItsConfirmation()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // Two unread mails and one read mail. `mails` is the handler's own list, so the
            // deletes below show up in it.
            List<int[]> mails = Mailbox(0, 0, 1);
            LogIn("an");
            Click("Home/btnHopThu");
            King7HopThu mail = Find<King7HopThu>();
            // Rows are rebuilt on every reply, so titles are fetched afresh on each call rather
            // than held from an earlier query.
            Func<string[]> titles = () => Rows<EmailEntity>(mail.RecInboxContent).Select(r => r.txtTitle.text).ToArray();

            Click(Rows<EmailEntity>(mail.RecInboxContent)[0].btnDel);
            Assert.Equal("Bạn có chắc chắn muốn xóa email này?", Modal.message.text);
            // Answering no to the confirmation sends nothing and keeps all three mails.
            Click(Modal.noButton);
            Assert.Equal(3, titles().Length);
            Click(Rows<EmailEntity>(mail.RecInboxContent)[0].btnDel);
            // Confirming deletes mail 1 on the server, and the reply redraws the list without it.
            Click(Modal.yesButton);
            Assert.Equal(new[] { "Thư 2", "Thư 3" }, titles());

            // Marking all read takes no confirmation. It flips every status on the server, and
            // every row then shows the read sprite.
            Click(mail.btnReadAllEmail);
            Assert.All(mails, m => Assert.Equal(1, m[1]));
            Assert.All(Rows<EmailEntity>(mail.RecInboxContent), r => Assert.Equal("banchoi-avlable", r.imgStatus.sprite.name));

            // After the first delete, rows[1] is mail 3. Deleting from its detail view also needs
            // confirming and returns to the inbox list.
            Click(Rows<EmailEntity>(mail.RecInboxContent)[1].button);
            Click(mail.emailDelete);
            Click(Modal.yesButton);
            Assert.Equal(new[] { "Thư 2" }, titles());
            Assert.True(mail.PanelInboxHolder.activeSelf);

            // Delete-all has its own confirmation text. Once it is confirmed, both the rows and
            // the server list are empty.
            Click(mail.btnDeleteAllEmail);
            Assert.Equal("Bạn có chắc chắn muốn xóa toàn bộ email?", Modal.message.text);
            Click(Modal.yesButton);
            Assert.Empty(titles());
            Assert.Empty(mails);
        }

        // ---- leaderboard ----

        // A board as the server answers GET_LEADER_BOARD {type, game_type}: the general one or a game's.
        static void Boards()
        {
            // The single game type's id is the TLMN zone, which later becomes a leaderboard
            // request's game_type.
            Reply("GET_GAME_TYPES", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                r.PutUtfStringArray("gameTypeName", new[] { "Tiến lên" });
                r.PutUtfStringArray("gameTypeID", new[] { Config.SFS_ZONE_TLMN });
                return r;
            });
            Reply("GET_LEADER_BOARD", call =>
            {
                string game = call.Params.GetUtfString("game_type");
                SFSObject r = SFSObject.NewInstance();
                // The reply echoes the requested type and game_type back as leaderboardType and
                // leaderboardGame.
                r.PutUtfString("leaderboardType", call.Params.GetUtfString("type"));
                r.PutUtfString("leaderboardGame", game);
                // Every board, whatever its type or game, gets the same four rows in these
                // parallel arrays.
                r.PutUtfStringArray("leaderboardUserName", new[] { "binh", "cuong", "dung", "an" });
                r.PutUtfStringArray("leaderboardAvatar", new[] { "1", "2", "3", "4" });
                r.PutUtfStringArray("leaderboardVipName", new[] { "VIP 3", "VIP 2", "VIP 1", "VIP 0" });
                // These K amounts are shown as "5.2M", "2M", "0" and "1K".
                r.PutDoubleArray("leaderboardAmt_K", new[] { 5200000, 2000000, 0, 1000.0 });
                // Only the non-zero S amounts (3000 and 10, rows two and three) make a row show
                // its S cash holder.
                r.PutDoubleArray("leaderboardAmt_S", new[] { 0, 3000, 10, 0.0 });
                // The first row's 4.5 stars fill four stars fully and the fifth by half.
                r.PutDoubleArray("leaderboardStar", new[] { 4.5, 3, 2, 1 });
                r.PutIntArray("leaderboardTotalGame", new[] { 10, 8, 5, 2 });
                // Wins over totals are shown as "7/10", "4/8" and so on on a game's board.
                r.PutIntArray("leaderboardWinGame", new[] { 7, 4, 1, 0 });
                return r;
            });
        }

        [Fact]
        public void Leaderboard_OpensOnTheRichList()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            Boards();
            LogIn("an");
            Click("Home/btnXepHang");

            King7XepHang board = Find<King7XepHang>();
            ISFSObject asked = Sent("GET_LEADER_BOARD").Single().Params;
            // The first request made on opening is for the "daigia" board.
            Assert.Equal("daigia", asked.GetUtfString("type"));
            Assert.Equal("", asked.GetUtfString("game_type"));
            // The first child's scale is one while the popup is open and zero after it closes.
            Assert.Equal(Vector3.one, board.PanelHolder.transform.GetChild(0).localScale);
            UserLeaderBoardEntity[] rows = Rows<UserLeaderBoardEntity>(board.transformUserList);
            Assert.Equal(new[] { "binh", "cuong", "dung", "an" }, rows.Select(r => r.txtUserName.text));
            // Only the top three rows get a medal sprite, and the fourth row's medal is hidden.
            Assert.Equal(new[] { "ppup-xephang-1", "ppup-xephang-2", "ppup-xephang-3" }, rows.Take(3).Select(r => r.imgHuyChuong.sprite.name));
            Assert.False(rows[3].imgHuyChuong.gameObject.activeSelf);
            Assert.Equal(new[] { "5.2M", "2M", "0", "1K" }, rows.Select(r => r.txtAmt_K.text));
            // This follows the S amounts {0, 3000, 10, 0}.
            Assert.Equal(new[] { false, true, true, false }, rows.Select(r => r.cashHolder_S.activeSelf));
            // The third row's K amount is 0, so its K holder is hidden even though its text reads
            // "0".
            Assert.False(rows[2].cashHolder_K.activeSelf);
            Assert.All(rows, r => Assert.False(r.starHolder.activeSelf));
            // Only the button of the board being shown is highlighted.
            Assert.Equal(new[] { 1f, 0f, 0f }, Alphas(new[] { board.btnDaiGia, board.btnThanTai, board.btnDanhVong }));

            // Asked again, the board comes from what was received.
            Click(board.btnDaiGia);
            // Still a single request after clicking the tab again.
            Assert.Single(Sent("GET_LEADER_BOARD"));
            Assert.Equal(4, Rows<UserLeaderBoardEntity>(board.transformUserList).Length);

            // The close button sits at Box/Close under PanelHolder's first child.
            Click(board.PanelHolder.transform.GetChild(0).Find("Box/Close").GetComponent<Button>());
            Assert.Equal(Vector3.zero, board.PanelHolder.transform.GetChild(0).localScale);
        }

        [Fact]
        public void Leaderboard_TheOtherTabsAndAGamesBoard()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            Boards();
            LogIn("an");
            Click("Home/btnXepHang");
            King7XepHang board = Find<King7XepHang>();
            // Reads the type of the latest request, so each check follows the most recent click.
            Func<string> asked = () => Sent("GET_LEADER_BOARD").Last().Params.GetUtfString("type");

            // btnThanTai shows the four rank sub-tabs and asks for "day" first.
            Click(board.btnThanTai);
            Assert.True(board.PanelRankHolder.activeSelf);
            Assert.Equal(new[] { "TOP NGÀY", "TOP TUẦN", "TOP THÁNG", "TOP KING 7" }, board.lstRankType.Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal("day", asked());
            // On these boards neither the VIP name nor the stars are shown.
            Assert.All(Rows<UserLeaderBoardEntity>(board.transformUserList), r => Assert.False(r.txtVipName.gameObject.activeSelf || r.starHolder.activeSelf));
            foreach (string type in new[] { "week", "month", "syrevia" })
            {
                // i is the sub-tab's position in type order. For example, "month" gives 2, and the
                // highlights are then expected to be {0, 0, 1, 0}.
                int i = Array.IndexOf(new[] { "day", "week", "month", "syrevia" }, type);
                Click(board.lstRankType[i].GetComponent<Button>());
                Assert.Equal(type, asked());
                // Only the clicked sub-tab's first Image is opaque, and the rest have alpha 0.
                Assert.Equal(Enumerable.Range(0, 4).Select(k => k == i ? 1f : 0f), board.lstRankType.Select(b => b.GetComponentInChildren<Image>().color.a));
            }

            // btnDanhVong replaces the sub-tabs with two and asks for "topvip", which shows the
            // VIP name but neither stars nor cash.
            Click(board.btnDanhVong);
            Assert.Equal(new[] { "DANH VỌNG", "SAO" }, board.lstRankType.Select(b => b.GetComponentInChildren<Text>().text));
            Assert.Equal("topvip", asked());
            UserLeaderBoardEntity row = Rows<UserLeaderBoardEntity>(board.transformUserList)[0];
            Assert.False(row.starHolder.activeSelf || row.cashHolder.activeSelf);
            Assert.Equal("VIP 3", row.txtVipName.text);
            // The second sub-tab asks for "topstar" and shows stars instead of the VIP view, still
            // without cash.
            Click(board.lstRankType[1].GetComponent<Button>());
            Assert.Equal("topstar", asked());
            row = Rows<UserLeaderBoardEntity>(board.transformUserList)[0];
            Assert.True(row.starHolder.activeSelf);
            Assert.False(row.cashHolder.activeSelf);
            // Each star's fill image is the first child of the star. For 4.5 stars this gives four
            // at 1 and one at 0.5.
            Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0.5f }, Enumerable.Range(0, 5).Select(j => row.starHolder.transform.GetChild(j).GetChild(0).GetComponent<Image>().fillAmount));

            // One button is built from the GET_GAME_TYPES reply, labelled with the upper-cased
            // game name.
            Button game = board.lstButtonGameTypes.Single();
            Assert.Equal("TIẾN LÊN", game.GetComponentInChildren<Text>().text);
            // A game's board asks for "day" with the TLMN zone as game_type, and the highlight
            // moves from the three main tabs to the game button.
            Click(game);
            ISFSObject last = Sent("GET_LEADER_BOARD").Last().Params;
            Assert.Equal("day", last.GetUtfString("type"));
            Assert.Equal(Config.SFS_ZONE_TLMN, last.GetUtfString("game_type"));
            Assert.Equal(new[] { 0f, 0f, 0f, 1f }, Alphas(new Component[] { board.btnDaiGia, board.btnThanTai, board.btnDanhVong, game }));
            // A game's board uses a different row type, numbered 1 to 4 and showing wins over
            // totals.
            UserLeaderBoardGameEntity[] rows = Rows<UserLeaderBoardGameEntity>(board.transformUserList);
            Assert.Equal(new[] { "1", "2", "3", "4" }, rows.Select(r => r.txtSTT.text));
            Assert.Equal(new[] { "7/10", "4/8", "1/5", "0/2" }, rows.Select(r => r.txtTotalGame.text));
            Assert.Equal("binh", rows[0].txtUserName.text);
        }

        [Fact]
        public void Leaderboard_OnTheTableList_TheJoinReplyLoadsTheTable()
        {
            // The client starts in the TLMN zone and the leaderboard is opened from the table
            // list, not from the home screen.
            Start(Config.SFS_ZONE_TLMN);
            Boards();
            LogIn("an");
            ChooseGame(Config.SFS_ZONE_TLMN);
            Click("Lobby/btnXepHang");
            // The request reached the server from the user "an".
            Assert.Same(ServerUser("an"), Sent("GET_LEADER_BOARD").Single().Sender);
            Assert.Equal(4, Rows<UserLeaderBoardEntity>(Find<King7XepHang>().transformUserList).Length);

            // The join is made on the server and then announced by USER_JOIN_ROOM while the
            // leaderboard is still open. The client is then expected to load the game scene for
            // room 1.
            Server.JoinRoom(ServerUser("an"), Server.GetRoom(Config.SFS_ZONE_TLMN, 1));
            Push("USER_JOIN_ROOM", SFSObject.NewInstance());
            Until(() => Engine.ActiveScene == "TLMN Game");
            Assert.Equal(1, Scripts.Network.ConnectionManager.Connection.LastJoinedRoom.Id);
        }
        // ---- free cash ----

        [Fact]
        public void FreeCash_ShowsTheAmountsOfGetConfig()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            Reply("GET_CONFIG", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                // The reply echoes the requested group key in "message", and the popup only
                // applies replies whose message matches its own group.
                r.PutUtfString("message", call.Params.GetUtfString("configGroupKey"));
                // Keys and values are parallel arrays. There is no key for the store rate or for
                // the 3- and 15-day logins.
                r.PutUtfStringArray("arrConfigKey", new[] { "FB_INVITE", "FB_SHARE", "FB_LIKE", "DAILY", "DAILY_7DAYS", "DAILY_30DAYS" });
                r.PutUtfStringArray("arrConfigValue", new[] { "5000", "2500", "1000", "500", "3500", "1500000" });
                return r;
            });
            LogIn("an");
            Click("Home/btnFreeCash");

            King7FreeCash cash = Find<King7FreeCash>();
            // Opening sends one GET_CONFIG request for the FREE_CASH group.
            Assert.Equal("FREE_CASH", Sent("GET_CONFIG").Single().Params.GetUtfString("configGroupKey"));
            Assert.True(cash.freeSilingPanel.activeSelf);
            // Amounts are shortened: 5000 shows as "5K" and 2500 as "2.5K". The store-rate text
            // gets no amount because its key is absent.
            Assert.Equal(new[] { "5K", "2.5K", "1K", "" }, new[] { cash.txtCashFBInvite, cash.txtCashFBShare, cash.txtCashFBLike, cash.txtCashStoreRate }.Select(t => t.text));
            // Each daily amount gets a " Siling" suffix. The two days without a key show only the
            // suffix, and 1500000 shows as "1.5M Siling".
            Assert.Equal(new[] { "500 Siling", " Siling", "3.5K Siling", " Siling", "1.5M Siling" },
                new[] { cash.txtLoginDaily1day, cash.txtLoginDaily3day, cash.txtLoginDaily7day, cash.txtLoginDaily15day, cash.txtLoginDaily30day }.Select(t => t.text));

            // Another group's config is not shown here.
            SFSObject other = SFSObject.NewInstance();
            other.PutUtfString("message", "OTHER");
            // A pushed GET_CONFIG whose message is "OTHER" leaves the shown amounts as they were.
            Push("GET_CONFIG", other);
            Assert.Equal("5K", cash.txtCashFBInvite.text);

            // The close button hides the whole free-cash panel.
            Click("FreeSiling/Box/Close");
            Assert.False(cash.freeSilingPanel.activeSelf);
        }

        [Fact]
        public void GiftCodes_ListAndClaimByClickOrTypedCode_AnEmptyCodeIsNotSent()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // The gift-code entry on the home screen is enabled by this flag.
            Account(0, "MenuFreeGiftEnable");
            Reply("RECEIVE_GIFT_LIST", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                var gifts = new SFSArray();
                foreach (string code in new[] { "TET2027", "VIP100" })
                {
                    SFSObject gift = SFSObject.NewInstance();
                    gift.PutUtfString("giftCode", code);
                    gift.PutUtfString("title", "Quà " + code);
                    gift.PutUtfString("expiredDate", "31/01/2027");
                    // The currency codes map to the coin sprites asserted below, "Krao" and
                    // "Silling", in that order.
                    gift.PutUtfString("currencyCode", code == "TET2027" ? "KMK" : "KMS");
                    gift.PutDouble("cash", code == "TET2027" ? 20000 : 500);
                    gifts.AddSFSObject(gift);
                }
                r.PutSFSArray("giftList", gifts);
                return r;
            });
            // The claim reply echoes the code and carries the message that is then shown in the
            // modal.
            Reply("RECEIVE_GIFT_CODE", call =>
            {
                SFSObject r = SFSObject.NewInstance();
                r.PutUtfString("giftCode", call.Params.GetUtfString("giftCode"));
                r.PutUtfString("message", "Bạn đã nhận quà " + call.Params.GetUtfString("giftCode"));
                return r;
            });
            LogIn("an");
            // The gift-code button opens on the code input panel, and the list sits behind
            // btnTabGiftCodes.
            Click("Home/btnGiftCode");

            King7FreeCash cash = Find<King7FreeCash>();
            Assert.True(cash.panelGiftCodeInput.activeSelf);
            Click(cash.btnTabGiftCodes);
            Assert.True(cash.panelGiftCodeList.activeSelf);
            GiftEntity[] gifts = Rows<GiftEntity>(cash.giftCodeContentList);
            // Each row's GameObject is named after its gift code.
            Assert.Equal(new[] { "TET2027", "VIP100" }, gifts.Select(g => g.name));
            Assert.Equal(new[] { "Quà TET2027", "Quà VIP100" }, gifts.Select(g => g.txtTitle.text));
            Assert.Equal("Hết hạn: 31/01/2027", gifts[0].txtExpiredDate.text);
            Assert.Equal(new[] { "Krao", "Silling" }, gifts.Select(g => g.imgCoin.sprite.name));
            // 20000 is shortened to "20K", while 500 stays as it is.
            Assert.Equal(new[] { "20K", "500" }, gifts.Select(g => g.txtCash.text));

            // Clicking a row claims its code: one request is sent, the server's message is shown,
            // and that row is removed from the list.
            Click(gifts[0].GetComponent<Button>());
            Assert.Equal("TET2027", Sent("RECEIVE_GIFT_CODE").Single().Params.GetUtfString("giftCode"));
            Assert.Equal("Bạn đã nhận quà TET2027", Modal.message.text);
            Assert.Equal(new[] { "VIP100" }, Rows<GiftEntity>(cash.giftCodeContentList).Select(g => g.name));

            Click("Home/btnGiftCode");
            // With nothing typed, Submit sends no request, so the count below stays at one.
            cash.txtGiftCode.text = "";
            Click("GiftCode/Box/Submit");
            Assert.Single(Sent("RECEIVE_GIFT_CODE"));
            // Surrounding spaces are trimmed before the code is sent.
            cash.txtGiftCode.text = " VIP100 ";
            Click("GiftCode/Box/Submit");
            Assert.Equal("VIP100", Sent("RECEIVE_GIFT_CODE").Last().Params.GetUtfString("giftCode"));
            // Claiming by typed code also removes that code's row, then clears the input and
            // closes the panel.
            Assert.Empty(Rows<GiftEntity>(cash.giftCodeContentList));
            Assert.Equal("", cash.txtGiftCode.text);
            Assert.False(cash.giftCodePanel.activeSelf);
        }

        [Fact]
        public void Facebook_ShareAndInvite_EndInGetPromotion()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            Account(0, "FBShareEnable", "FBInviteEnable");
            // Cleared first so that only these two friends are offered.
            FB.InvitableFriends.Clear();
            FB.InvitableFriends["fb1"] = "Lan";
            FB.InvitableFriends["fb2"] = "Mai";
            LogIn("an");
            Click("Home/btnFreeCash");

            // Sharing ends in a GET_PROMOTION request with FB_SHARE and a count of 1.
            Click("FreeSiling/Box/FBShare");
            ISFSObject share = Sent("GET_PROMOTION").Single().Params;
            Assert.Equal(PromotionCode.FB_SHARE, share.GetUtfString("promotionCode"));
            Assert.Equal(1, share.GetInt("promotionCount"));

            Click("FreeSiling/Box/FBInvite");
            King7FreeCash cash = Find<King7FreeCash>();
            Assert.True(cash.fbInvitePanel.activeSelf);
            FBFriendEntity[] friends = Rows<FBFriendEntity>(cash.fbFriendsListPanel);
            Assert.Equal(new[] { "Lan", "Mai" }, friends.Select(f => f.frname.text));
            // Every friend starts checked. Clicking a row toggles its check to the cancel sprite.
            Assert.All(friends, f => Assert.Equal("btn_ok", f.check.image.sprite.name));
            Click(friends[1].button);
            Assert.Equal("btn_cancel", friends[1].check.image.sprite.name);

            // With one of the two friends still checked, sending ends in GET_PROMOTION with
            // FB_INVITE and a count of 1.
            Click("FBInvite/Box/Send");
            ISFSObject invite = Sent("GET_PROMOTION").Last().Params;
            Assert.Equal(PromotionCode.FB_INVITE, invite.GetUtfString("promotionCode"));
            Assert.Equal(1, invite.GetInt("promotionCount"));
        }

        [Fact]
        public void DailyLoginPopup_MarksTheBonusDayOnce_AndTheSmallActions()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // A bonus login count of 7 marks the 7-day button.
            Account(7, "AppReviewFinished");
            LogIn("an");
            // The free-cash popup already exists after login, so its buttons can be taken before
            // any click.
            King7FreeCash cash = Find<King7FreeCash>();
            // The buttons are in day order 1, 3, 7, 15 and 30, so index 2 is the 7-day one.
            Button[] days = { cash.btnLoginDaily1day, cash.btnLoginDaily3day, cash.btnLoginDaily7day, cash.btnLoginDaily15day, cash.btnLoginDaily30day };

            // Only the bonus day's button is interactable, and it is the only one with the active
            // sprite.
            Click("Home/btnLoginDaily");
            Assert.True(cash.LoginDailyPanel.activeSelf);
            Assert.Equal(new[] { false, false, true, false, false }, days.Select(d => d.interactable));
            Assert.Equal("ppup-bnus-active", days[2].image.sprite.name);
            Assert.Equal("ppup-bnus-deactive", days[0].image.sprite.name);
            Click("LoginDaily/Box/Close");
            Assert.False(cash.LoginDailyPanel.activeSelf);
            // Reopened after closing, the popup no longer marks the 7-day button. Only the first
            // button is interactable, so the bonus day is shown once.
            Click("Home/btnLoginDaily");
            Assert.Equal(new[] { true, false, false, false, false }, days.Select(d => d.interactable));

            Click("Home/btnFreeCash");
            // Rating the app opens GameConfig.ANDROID_URL.
            Click("FreeSiling/Box/RateApp");
            Assert.Equal(GameConfig.ANDROID_URL, Application.OpenedUrls.Last());
            // The share-link button copies the FBShareLink from the login data to the clipboard
            // and confirms in a modal.
            Click("FreeSiling/Box/ChiaSeLink");
            Assert.Equal("http://localhost:8080/syrevia", GUIUtility.systemCopyBuffer);
            Assert.Equal("Đã copy link chia sẻ vào clipboard", Modal.message.text);
            // FBLike only shows a modal.
            Click("FreeSiling/Box/FBLike");
            Assert.Equal("Chức năng này sẽ phát hành trong phiên bản sau!", Modal.message.text);
        }

        // ---- chat rooms ----

        static SFSObject Sms(string userName, string displayName, string message, string roomId = null)
        {
            SFSObject m = SFSObject.NewInstance();
            // Messages nested in a room's message_list are built without room_id. Only pushed or
            // echoed messages carry it.
            if (roomId != null) m.PutUtfString("room_id", roomId);
            m.PutUtfString("userName", userName);
            m.PutUtfString("displayName", displayName);
            // Avatar and time are fixed, and the chat test reads the time back from the first row.
            m.PutUtfString("userAvatar", "2");
            m.PutUtfString("thoiGian", "20:15");
            m.PutUtfString("message", message);
            return m;
        }

        // The chat server: CHAT_ACTIVED answers the rooms (r2 active with two messages, r3 closed); a message sent is
        // echoed to its sender.
        static ChatPopupManager OpenChat()
        {
            Start(Config.SFS_DEFAULT_ZONE);
            // The previous handler is captured so that other commands still reach it.
            Action<ExtensionCall> previous = Server.ExtensionHandler;
            Server.ExtensionHandler = call =>
            {
                SFSObject r = SFSObject.NewInstance();
                r.PutBool("status", true);
                // A sent message is echoed to its sender as from "an", in the room it was sent to.
                // Because the command is not CHAT_ACTIVED, the call then also goes on to the
                // previous handler.
                if (call.Command == "CHAT_SEND_MSG")
                {
                    r = Sms("an", "An Nguyễn", call.Params.GetUtfString("message"), call.Params.GetUtfString("room_id"));
                    r.PutBool("status", true);
                    Server.Send("CHAT_SEND_MSG", r, call.Sender);
                }
                if (call.Command != "CHAT_ACTIVED") { previous(call); return; }
                // Builds rooms r1 to r3. Only r2 is active and carries two messages, and r3 is
                // disabled with its own message.
                var rooms = new SFSArray();
                for (int i = 1; i <= 3; i++)
                {
                    SFSObject room = SFSObject.NewInstance();
                    room.PutUtfString("room_id", "r" + i);
                    room.PutUtfString("room_name", new[] { "Phòng chung", "Tiến lên", "VIP" }[i - 1]);
                    room.PutBool("room_active", i == 2);
                    room.PutUtfString("room_icon", i == 1 ? "popup-free-icon" : "icon_tlmn");
                    room.PutUtfString("room_icon_active", "");
                    room.PutUtfString("message", i == 3 ? "Phòng dành cho VIP" : "");
                    room.PutBool("room_enable", i != 3);
                    if (i == 2) room.PutSFSArray("message_list", Arr(Sms("binh", "Bình Trần", "Chào cả nhà"), Sms("an", "An Nguyễn", "Chào Bình")));
                    rooms.AddSFSObject(room);
                }
                r.PutSFSArray("room_list", rooms);
                // The room list is answered as CHAT_ROOM_STATE, not under the requesting command.
                Server.Send("CHAT_ROOM_STATE", r, call.Sender);
            };
            LogIn("an");
            Click("Home/btnChat");
            return Find<ChatPopupManager>();
        }

        static string[] Shown(ChatPopupManager chat)
        {
            // Each message becomes its prefab name without "(Clone)", then its display name and
            // text. A message from another user reads "SmsItem: ..." and one from "an" reads
            // "SmsItemOwner: ...".
            return Rows<SmsItem>(chat.listMessagePanel.transform).Select(m => m.name.Replace("(Clone)", "") + ": " + m.displayName.text + " " + m.message.text).ToArray();
        }

        [Fact]
        public void ChatRooms_OpenShowsTheRoomsAndTheActiveRoomsMessages()
        {
            ChatPopupManager chat = OpenChat();

            // Opening sends CHAT_ACTIVED once.
            Assert.Single(Sent("CHAT_ACTIVED"));
            Assert.Equal(Vector3.one, chat.transform.localScale);
            ChatRoom[] rooms = Rows<ChatRoom>(chat.listRoomPanel.transform);
            Assert.Equal(new[] { "Phòng chung", "Tiến lên", "VIP" }, rooms.Select(r => r.title.text));
            Assert.Equal(new[] { "icon_logo", "icon_tlmn", "icon_tlmn" }, rooms.Select(r => r.icon.sprite.name));
            // Only the active room r2 has the active button sprite.
            Assert.Equal(new[] { "btn-popup", "btn-popup-active", "btn-popup" }, rooms.Select(r => r.roomButton.GetComponent<Image>().sprite.name));
            // r2's two messages are shown, with the one from "an" in the owner layout.
            Assert.Equal(new[] { "SmsItem: Bình Trần Chào cả nhà", "SmsItemOwner: An Nguyễn Chào Bình" }, Shown(chat));
            Assert.Equal("20:15", Rows<SmsItem>(chat.listMessagePanel.transform)[0].sendTime.text);

            // Clicking the disabled r3 shows its message in msgBox. The active room does not
            // change, so r2's two messages stay.
            Click(rooms[2].GetComponent<Button>());
            Assert.Equal("Phòng dành cho VIP", chat.msgBox.txtMessage.text);
            Assert.True(chat.msgBox.gameObject.activeSelf);
            Assert.Equal(2, Shown(chat).Length);
            // r1 has no message_list, so switching to it empties the list, and r1 becomes the
            // active room.
            Click(rooms[0].GetComponent<Button>());
            Assert.Empty(Shown(chat));
            Assert.Equal("btn-popup-active", rooms[0].roomButton.GetComponent<Image>().sprite.name);

            // Closing sends CHAT_DEACTIVED and scales the popup to zero.
            Click(chat.chatPopupPanel.transform.Find("Close").GetComponent<Button>());
            Assert.Single(Sent("CHAT_DEACTIVED"));
            Assert.Equal(Vector3.zero, chat.transform.localScale);
        }

        [Fact]
        public void ChatRooms_SendAMessage_AnEmptyOneIsNotSent_AndShowAReceivedOne()
        {
            ChatPopupManager chat = OpenChat();
            Button send = chat.chatPopupPanel.transform.Find("Send").GetComponent<Button>();

            // An empty message sends nothing.
            chat.txtMessage.text = "";
            Click(send);
            Assert.Empty(Sent("CHAT_SEND_MSG"));
            chat.txtMessage.text = "Ai chơi không?";
            Click(send);
            // The message goes to the active room r2. The input is cleared and the server's echo
            // is shown in the owner layout.
            ISFSObject sent = Sent("CHAT_SEND_MSG").Single().Params;
            Assert.Equal("r2", sent.GetUtfString("room_id"));
            Assert.Equal("Ai chơi không?", sent.GetUtfString("message"));
            Assert.Equal("", chat.txtMessage.text);
            Assert.Equal("SmsItemOwner: An Nguyễn Ai chơi không?", Shown(chat).Last());

            // Both pushes carry a room_id. Only r2's message is appended to the shown list, and
            // Skip(2) leaves out r2's two initial messages.
            Push("CHAT_SEND_MSG", Sms("cuong", "Cường Lê", "Có", "r2"));
            Push("CHAT_SEND_MSG", Sms("dung", "Dũng Phạm", "Ở phòng chung", "r1"));
            Engine.Run(0.2f);
            Assert.Equal(new[] { "SmsItemOwner: An Nguyễn Ai chơi không?", "SmsItem: Cường Lê Có" }, Shown(chat).Skip(2));
            // Switching to r1 shows the message pushed for it while r2 was active, so messages for
            // rooms not on screen are kept.
            Click(Rows<ChatRoom>(chat.listRoomPanel.transform)[0].GetComponent<Button>());
            Assert.Equal(new[] { "SmsItem: Dũng Phạm Ở phòng chung" }, Shown(chat));
        }
    }
}
