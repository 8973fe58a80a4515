/*
 * Drives the widgets every table scene shares, end to end: chat, invitations, the player card,
 * screenshots, the bet picker and the seat display. All tests but the bet picker one start the
 * host and join "an" to a TLMN room through Open. Each test clicks widgets with Engine.Click and
 * advances time with Engine.Run so that timed panels and server replies settle. It reads outgoing
 * extension calls back through Table.Sent and sets canned server answers with Table.Reply. It
 * checks the friends web service through World.Web and reads each widget's own fields after every
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.StandIn;
using Syrevia.Host;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Syrevia.Tests
{
    // The in-table widgets every game scene holds, in a table scene built by the host's widget builder.
    public class SharedWidgetsTests
    {
        // Logs "an" in, joins the table through the screens, then the others come to the table.
        static SmartFox Open(int roomId, params string[] others)
        {
            Table.Start();
            SmartFox me = Table.Play("an", Config.SFS_ZONE_TLMN, roomId);
            if (others.Length > 0) Table.Seat(roomId, others);
            // The short run lets the join and seat events reach the scene before the caller looks
            // at the seats.
            Engine.Run(0.1f);
            return me;
        }

        /// <summary>
        /// Seat components in the game manager's order; the tests use Seats[1] for the other
        /// player's seat.
        /// </summary>
        static TLMN.Player[] Seats { get { return Table.Find<TLMN.GameManager>()._players; } }

        [Fact]
        public void TableChat_SendsTextPhraseAndEmoticon_NotAnEmptyText()
        {
            Open(1);
            SmartFox other = Table.Seat(1, "binh");
            var heard = new List<string>();
            other.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => heard.Add((string)e.Params["message"] + "|" + ((ISFSObject)e.Params["data"]).GetBool("isIcon")));
            ChatManager chat = Table.Find<ChatManager>();
            chat.SetQuickChatList(new List<string> { "Nhanh lên nào" });

            Engine.Click(Table.Btn("btnChat"));
            // Submitting before any text is typed must send nothing, which is why the expected
            // list below holds no empty entry.
            Engine.Click(chat._btnSubmit);
            chat._txtChatContent.text = "Chào cả bàn";
            Engine.Click(chat._btnSubmit);
            Engine.Run(0.5f);
            // After the sends and half a second, the chat panel has closed itself.
            Assert.False(chat._panelContent.activeSelf);
            Engine.Click(Table.Btn("btnChat"));
            // A quick phrase is sent as plain text with isIcon false, the same as typed chat.
            Engine.Click(chat._panelQuickChatList.transform.GetChild(0).GetComponent<Button>());
            Engine.Click(chat._btnEmo);
            // The third emoticon button sends Emo_03 with isIcon true; its sprite name is checked
            // so that button and icon match.
            Engine.Click(chat._panelEmoticonList.transform.GetChild(2).GetComponent<Button>());
            Assert.Equal("3_000.png", chat._panelEmoticonList.transform.GetChild(2).GetComponent<Button>().image.sprite.name);

            // The other client only collects the broadcast messages once its event queue is
            // processed.
            other.ProcessEvents();
            Assert.Equal(new[] { "Chào cả bàn|False", "Nhanh lên nào|False", "Emo_03|True" }, heard);
        }

        [Fact]
        public void InvitePlayers_UsersTabFriendsTabAndTheTwoMinuteBlock()
        {
            Open(1);
            // The answer lists cuong only when the request's invitedList is empty, so a user still
            // blocked after an invite drops out of the list.
            Table.Reply("GET_INVITE_LIST", call =>
            {
                var row = SFSObject.NewInstance();
                row.PutUtfString("userName", "cuong");
                row.PutUtfString("displayName", "Cường Lê");
                row.PutUtfString("userAvatar", "2");
                row.PutUtfString("zone_name", Utility.Config.SFS_ZONE_TLMN);
                var list = new SFSArray();
                if (call.Params.GetSFSArray("invitedList").Count == 0) list.AddSFSObject(row);
                var pars = SFSObject.NewInstance();
                pars.PutSFSArray("inviteList", list);
                return pars;
            });
            World.Web.SetRelation("1001", "1004", UserFriends.RELATION_TYPE_FRIEND);
            World.Web.AddUser("1004", "dung", "Dũng Phạm", UserFriends.USER_STATE_ONLINE, 500000, 0);
            UserFriends.GetFriends();
            Table.Until(() => UserFriends.USER_FRIENDS.Count == 1);
            InviteManager invite = Table.Find<InviteManager>();

            // Seats[2] is a seat nobody holds in this test; its second child carries the button
            // that opens the invite panel.
            Engine.Click(Seats[2].transform.GetChild(1).GetComponentInChildren<Button>());
            Engine.Run(0.5f);
            Transform row0 = invite._panelUserList.transform.Find("cuong");
            Assert.Equal("Cường Lê", row0.GetComponent<InviteEntity>().txtDisplayName.text);
            Engine.Click(row0.GetComponent<Button>());
            ExtensionCall sent = Table.Sent("SEND_INVITE_REQUEST")[0];
            Assert.Equal("cuong", sent.Params.GetUtfString("userName"));
            Assert.Contains("mời bạn chơi Tiến lên miền nam tại phòng 1", sent.Params.GetSFSObject("inviteParam").GetUtfString("msg"));
            // One frame after the invite is sent, cuong's row has been removed.
            Engine.Frame();
            Assert.Null(invite._panelUserList.transform.Find("cuong"));

            // Switching to the friends tab and back asks for the user list again, now with cuong
            // in invitedList.
            Engine.Click(invite.btnFriend);
            Engine.Click(invite.btnUser);
            Assert.Equal("cuong", Table.Sent("GET_INVITE_LIST")[1].Params.GetSFSArray("invitedList").GetUtfString(0));
            // 121 seconds passes the two-minute block, so the next request carries an empty
            // invitedList.
            Engine.Run(121f);
            Engine.Click(invite.btnFriend);
            Engine.Click(invite.btnUser);
            Assert.Equal(0, Table.Sent("GET_INVITE_LIST")[2].Params.GetSFSArray("invitedList").Count);

            // A display name with quotes checks that the invite message JSON escapes it; the
            // parsed msg still starts with the raw name.
            Table.Server.SetUserVariables(Table.ServerUser("an"), Table.Obj("DisplayName", "An \"Bé\""));
            Engine.Click(invite.btnFriend);
            Engine.Frame();
            Transform friend = invite._panelFriendList.transform.Find("dung");
            Engine.Click(friend.GetComponent<Button>());
            Table.Until(() => World.Web.Messages.Count == 1);
            Assert.Contains("\"toUsers\":[\"1004\"]", World.Web.Messages[0]);
            Assert.StartsWith("An \"Bé\" mời bạn", System.Text.Json.JsonDocument.Parse(World.Web.Messages[0]).RootElement.GetProperty("content").GetProperty("msg").GetString());
            // The friend row's third child is hidden once its invite has been sent.
            Assert.False(friend.GetChild(2).gameObject.activeSelf);
        }

        [Fact]
        public void PlayerCard_FillsKicksAfterConfirmAndAddsThenRemovesFriend()
        {
            SmartFox me = Open(1, "binh");
            // Making an the table owner allows the kick step below; ProcessEvents delivers the
            // variable update.
            Table.Server.SetUserVariables(Table.ServerUser("an"), Owner());
            me.ProcessEvents();
            Table.Reply("GET_USER_INFO", call =>
            {
                var info = SFSObject.NewInstance();
                info.PutUtfString("userAvatar", "2");
                info.PutDouble("star", 3.5);
                info.PutUtfString("vipName", "VIP 1");
                info.PutUtfString("userID", "1002");
                info.PutUtfString("displayName", "Bình Trần");
                info.PutInt("sex", 2);
                info.PutDouble("userCash", 500000);
                info.PutDouble("userCash_S", 20000);
                info.PutUtfString("level", "7");
                info.PutInt("totalWin", 1);
                info.PutInt("totalPlay", 4);
                return info;
            });
            BasePlayer seat = Seats[1];
            Engine.Run(1f);
            GetUserInfoInGame card = Table.Find<GetUserInfoInGame>();

            Engine.Click(seat.imgAvatar.GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.Equal("1002", Table.Sent("GET_USER_INFO")[0].Params.GetUtfString("userID"));
            // Traced values: sex 2 shows as Nữ, totalWin 1 out of totalPlay 4 gives 25%, and star
            // 3.5 leaves the fourth star (index 3) half filled.
            Assert.Equal("Bình Trần", card.txtDisplayName.text);
            Assert.Equal("Nữ", card.txtSex.text);
            Assert.Equal("25%", card.txtWinRate.text);
            Assert.Equal(0.5f, card.StarHolder.transform.GetChild(3).GetChild(0).GetComponent<Image>().fillAmount);
            Assert.Equal("Kết bạn", card.btnFriend.GetComponentInChildren<Text>().text);

            // The kick needs the confirm modal, so nothing is sent until Yes is clicked.
            Engine.Click(card.btnKickUser);
            Assert.Empty(Table.Sent("KICK_USER"));
            Engine.Click(Table.Modal.yesButton);
            Assert.Equal("binh", Table.Sent("KICK_USER")[0].Params.GetUtfString("userName"));

            Engine.Click(seat.imgAvatar.GetComponent<Button>());
            Engine.Click(card.btnFriend);
            // Adding a friend leaves the pair in REQUEST_AWAIT. Reopening the card turns the
            // button into Hủy kết bạn, and its click removes the relation.
            Table.Until(() => World.Web.Relation("1001", "1002") == UserFriends.RELATION_TYPE_REQUEST_AWAIT);
            Engine.Run(0.5f);
            Engine.Click(seat.imgAvatar.GetComponent<Button>());
            Assert.Equal("Hủy kết bạn", card.btnFriend.GetComponentInChildren<Text>().text);
            Engine.Click(card.btnFriend);
            Table.Until(() => World.Web.Relation("1001", "1002") == UserFriends.RELATION_TYPE_NOT_FRIEND);
        }

        static ISFSObject Owner()
        {
            var vars = SFSObject.NewInstance();
            vars.PutBool("Owner", true);
            return vars;
        }

        [Fact]
        public void Screenshot_SavesPngReportsErrorAndSharesToFacebook()
        {
            Open(1);
            CaptureScreen capture = Table.Find<CaptureScreen>();
            GameObject box = capture.capturePanel.transform.GetChild(0).gameObject;
            GameObject confirm = capture.capturePanel.transform.GetChild(1).gameObject;

            // The camera button captures into screenShot and opens the panel. The first four bytes
            // are compared with a fixed header, and the shown texture is 1024 wide.
            Engine.Click(Table.Btn("btnCamera"));
            string filename = capture.filename;
            Engine.Run(0.5f);
            Assert.True(capture.capturePanel.activeSelf);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, capture.screenShot[0..4]);
            Assert.Equal(1024, capture.imgScreen.sprite.texture.width);
            Engine.Click(Table.Child(box, "Save").GetComponent<Button>());
            // The saved path is the message text after its fixed prefix; the file must end with
            // the capture's filename and hold the same bytes.
            string saved = Table.Messages()[0].Substring("Lưu ảnh tại ".Length);
            Assert.EndsWith(filename, saved);
            Assert.Equal(capture.screenShot, File.ReadAllBytes(saved));
            Engine.Run(0.5f);
            Assert.False(capture.capturePanel.activeSelf);

            // Show reopens the panel for the same capture without taking a new one.
            capture.Show();
            Engine.Run(0.5f);
            capture.txtInput.text = "Lỗi bài";
            Engine.Click(Table.Child(box, "Error").GetComponent<Button>());
            Engine.Click(Table.Child(confirm, "Ok").GetComponent<Button>());
            // The error report reaches the web service with the user id, the typed text and the
            // image as base64.
            Table.Until(() => World.Web.Reports.Count == 1);
            Assert.Equal("1001", World.Web.Reports[0]["user_id"]);
            Assert.Equal("Lỗi bài", World.Web.Reports[0]["message"]);
            Assert.Equal(capture.screenShot, Convert.FromBase64String(World.Web.Reports[0]["image_bytes"]));

            capture.Show();
            Engine.Run(0.5f);
            // Share followed by Ok closes the panel and also writes the save message.
            Engine.Click(Table.Child(box, "Share").GetComponent<Button>());
            Engine.Click(Table.Child(confirm, "Ok").GetComponent<Button>());
            Engine.Run(0.5f);
            Assert.False(capture.capturePanel.activeSelf);
            Assert.Contains(Table.Messages(), m => m.StartsWith("Lưu ảnh tại"));
        }

        [Fact]
        public void BetPicker_ChoosesWithinTheEndsAndSubmitsTheChoice()
        {
            Table.Start();
            BetManager bet = null;
            // The bet panel is built on its own with the widgets, with no joined table.
            Engine.Build(() => { Scenes.Widgets(); bet = Scenes.BetPanel(null); });
            GameObject box = bet.panelContent.transform.GetChild(0).gameObject;
            int chosenIndex = -1;
            double chosenValue = 0;
            // Show takes the values in order; the first, 1000, starts selected and shows as 1K.
            bet.Show(new List<double> { 1000, 2000, 5000 }, () => { chosenIndex = bet.SelectedIndex; chosenValue = bet.SelectedValue; });
            Assert.Equal("1K", bet.txtCash.text);

            // Three increases stop at the last index 2 (5000, shown as 5K), and three decreases
            // stop at 0, so stepping clamps at both ends.
            for (int i = 0; i < 3; i++) Engine.Click(Table.Child(box, "Increase").GetComponent<Button>());
            Assert.Equal(2, bet.SelectedIndex);
            Assert.Equal("5K", bet.txtCash.text);
            for (int i = 0; i < 3; i++) Engine.Click(Table.Child(box, "Decrease").GetComponent<Button>());
            Assert.Equal(0, bet.SelectedIndex);
            // Setting the slider to 1 selects index 1, so submit hands index 1 and value 2000 to
            // the callback.
            bet.sldCash.value = 1;
            Engine.Click(bet.btnSubmit);
            Assert.Equal(1, chosenIndex);
            Assert.Equal(2000, chosenValue);
            // Half a second after submit the panel has closed.
            Engine.Run(0.5f);
            Assert.False(bet.panelContent.activeSelf);
        }

        [Fact]
        public void SeatDisplay_ShowsNameCashInTheTableCurrencyAndReadyState()
        {
            // Room 3 is used so that the seat shows its cash as 20000 with N0 formatting, in the
            // Silling currency.
            Open(3, "binh");
            BasePlayer seat = Seats[1];
            Engine.Run(1.1f);

            Assert.Equal("Bình Trần", seat.txtDisplayName.text);
            Assert.Equal(20000.ToString("N0"), seat.txtCash.text);
            Assert.Equal("Silling", seat.imgCurrency.sprite.name);
            // An occupied seat shows its first child and hides the second.
            Assert.True(seat.transform.GetChild(0).gameObject.activeSelf);
            Assert.False(seat.transform.GetChild(1).gameObject.activeSelf);
            // The avatar image stays half transparent until IsReady is set, then becomes fully
            // opaque.
            Assert.Equal(0.5f, seat.imgAvatar.transform.Find("Image").GetComponent<Image>().color.a);
            seat.IsReady = true;
            Assert.Equal(1f, seat.imgAvatar.transform.Find("Image").GetComponent<Image>().color.a);
        }

    }
}
