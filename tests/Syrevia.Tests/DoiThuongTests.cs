/*
 * Drives the reward-exchange screen end to end through the test server. Open enters it from the
 * home screen and registers the server's answer to GET_AWARD_ITEMS. Each test then clicks controls
 * and checks two things: the requests the client sent and what the screen shows. The tests cover
 * loading both catalogue tabs, redeeming with a confirmation, table invitations received on this
 * screen, and the menu, back, cash-notice and kick paths. Server answers are always registered
 * with Reply before the click that makes the client ask.
 */
using System.Linq;
using Scripts.Network;
using Sfs2X.Entities.Data;
using Syrevia.Game;
using Syrevia.Utility;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Syrevia.Tests.Table;

namespace Syrevia.Tests
{
    // The reward exchange "Syrevia DoiThuong", opened from the home screen; the test plays the game server.
    public class DoiThuongTests
    {
        // Opens the screen; the server lists two prepaid cards and one other item, their pictures on the web stand-in.
        static King7DoiThuongController Open()
        {
            // The answer is built from the request: awardType "PPC" yields the two cards, any
            // other type the single item, and the requested type is echoed back. The price,
            // picture and code arrays are index-aligned, so entry i of each belongs to tile i.
            ProfileTests.OpenFromHome("btnDoiThuong", "Syrevia DoiThuong", ProfileTests.Info(email: "an@mail.vn"), () => Reply("GET_AWARD_ITEMS", call =>
            {
                bool cards = call.Params.GetUtfString("awardType") == "PPC";
                SFSObject p = SFSObject.NewInstance();
                p.PutUtfString("awardType", call.Params.GetUtfString("awardType"));
                p.PutDoubleArray("awardPrice", cards ? new[] { 100000.0, 200000.0 } : new[] { 1500000.0 });
                p.PutUtfStringArray("awardPicture", cards ? new[] { "localhost:8080/award/the100.png", "localhost:8080/award/the200.png" } : new[] { "localhost:8080/award/mu.png" });
                p.PutUtfStringArray("awardCommodityCode", cards ? new[] { "VT100", "VT200" } : new[] { "MU01" });
                return p;
            }));
            return Find<King7DoiThuongController>();
        }

        /// <summary>
        /// GetComponentsInChildren walks the hierarchy in order, so the asserts read tiles in the
        /// order the server listed them.
        /// </summary>
        static AwardEntity[] Tiles(RectTransform content) { return content.GetComponentsInChildren<AwardEntity>(); }

        [Fact]
        public void AwardCatalogue_ShowsTheTilesOfEachTabOnceTheirPicturesLoad()
        {
            King7DoiThuongController dt = Open();
            // The cards tab is requested on opening, before any click.
            Assert.Equal("PPC", Sent("GET_AWARD_ITEMS")[0].Params.GetUtfString("awardType"));
            Until(() => dt.isLoadedTheCao);
            // Prices are shortened on the tiles: 100000 shows as "100K", and 1500000 on the other
            // tab as "1.5M".
            Assert.Equal(new[] { "100K|VT100", "200K|VT200" }, Tiles(dt.panelTheCaoContent).Select(t => t.txtPrice.text + "|" + t.commodityCode));
            Assert.NotNull(Tiles(dt.panelTheCaoContent)[0].icon.sprite);
            // The sprite of btnTheCao shows which tab is selected: "btn1" while the cards tab is
            // on, "btnxanh" once the other tab is.
            Assert.Equal("cg_alertbox_btn1", dt.btnTheCao.image.sprite.name);

            Engine.Click(dt.btnVatPham);
            Until(() => !WaitingShown);  // the spinner stays until the tiles have loaded
            Assert.True(dt.isLoadedVatPham);
            Assert.Equal("OTHER", Sent("GET_AWARD_ITEMS")[1].Params.GetUtfString("awardType"));
            Assert.True(dt.panelTabVatPham.activeSelf);
            Assert.False(dt.panelTabTheCao.activeSelf);
            Assert.Equal(new[] { "1.5M" }, Tiles(dt.panelVatPhamContent).Select(t => t.txtPrice.text));
            Assert.Equal("cg_alertbox_btnxanh", dt.btnTheCao.image.sprite.name);

            Engine.Click(dt.btnTheCao);
            Engine.Run(0.1f);
            // The count stays at two, so a tab that has already loaded is shown again without
            // asking the server.
            Assert.Equal(2, Sent("GET_AWARD_ITEMS").Count);
            Assert.True(dt.panelTabTheCao.activeSelf);
        }

        [Fact]
        public void RedeemAward_AsksFirst_ThenSendsTheCodeWithTheUsersMobileAndEmail()
        {
            King7DoiThuongController dt = Open();
            // Registered before any click so the answer is in place when Yes sends the request.
            Reply("AWARD_ITEMS", call =>
            {
                SFSObject p = SFSObject.NewInstance();
                p.PutUtfString("message", "Đổi thưởng thành công");
                return p;
            });
            Until(() => dt.isLoadedTheCao);
            // Tile 1 is the second card, code VT200.
            Engine.Click(Tiles(dt.panelTheCaoContent)[1].button);
            Assert.Equal("Đổi Thưởng|Bạn có chắc chắn muốn đổi thưởng thẻ cào này không?", Modal.title.text + "|" + Modal.message.text);
            Engine.Click(Modal.noButton);
            Engine.Run(0.1f);
            // Declining closes the question with no request sent.
            Assert.Empty(Sent("AWARD_ITEMS"));

            Engine.Click(Tiles(dt.panelTheCaoContent)[1].button);
            Engine.Click(Modal.yesButton);
            Engine.Run(0.1f);
            SFSObject sent = Sent("AWARD_ITEMS")[0].Params;
            // The email is the one given in the profile passed to Open; the type and code come
            // from the chosen tile.
            Assert.Equal("PPC|VT200|0901234567|an@mail.vn", string.Join("|", sent.GetUtfString("awardType"), sent.GetUtfString("awardCommodityCode"),
                sent.GetUtfString("awardMobile"), sent.GetUtfString("awardEmail")));
            // The server's message replaces the question in the modal as it is.
            Assert.Equal("Đổi thưởng thành công", Modal.message.text);
        }

        [Fact]
        public void Invitation_ARefusalChangesNothing_AClosedTableIsRefusedBackInTheDefaultZone_ThenAnOpenOneIsJoined()
        {
            Open();
            // Tables are seated in the TLMN zone: binh takes table 1, while table 9 is left empty.
            Zone = Config.SFS_ZONE_TLMN;
            Seat(1, "binh");
            ProfileTests.Invited(Config.SFS_DEFAULT_ZONE, 1);
            Engine.Click(Modal.noButton);
            Engine.Run(0.5f);
            // Refusing the invitation keeps the client in the default zone and sends no join.
            Assert.Equal(Config.SFS_DEFAULT_ZONE, ConnectionManager.Connection.CurrentZone);
            Assert.Empty(Sent("USER_JOIN_ROOM"));

            // Table 9 has nobody seated, so the join that follows is refused by the server.
            ProfileTests.Invited(Config.SFS_DEFAULT_ZONE, 9);
            Engine.Click(Modal.yesButton);
            Until(() => Sent("USER_JOIN_ROOM").Count == 1);
            Engine.Run(0.5f);
            Assert.Equal("Bàn không tồn tại", Modal.message.text);
            Assert.Equal(Config.SFS_DEFAULT_ZONE, ConnectionManager.Connection.CurrentZone);  // back in the default zone
            Assert.False(WaitingShown);
            // The join asks for the zone where the tables were seated, not the zone the client was
            // in.
            Assert.Equal(Config.SFS_ZONE_TLMN, Sent("USER_JOIN_ROOM")[0].Params.GetUtfString("zonename"));

            ProfileTests.Invited(Config.SFS_DEFAULT_ZONE, 1);
            Engine.Click(Modal.yesButton);
            Until(() => Engine.ActiveScene == "TLMN Game");
            // One frame after the scene switch the connection reports room 1 as the last joined.
            Engine.Frame();
            Assert.Equal(1, ConnectionManager.Connection.LastJoinedRoom.Id);
        }

        [Fact]
        public void Back_GoesHome_TheMenuOpens_ACashChangeIsShown_ALostConnectionGoesToLogin()
        {
            King7DoiThuongController dt = Open();
            SFSObject cash = SFSObject.NewInstance();
            cash.PutUtfString("userMessageAffect", "Bạn được cộng 1,000 Krao");
            // The cash notice is shown in the modal without leaving the screen.
            Push("PLAYER_CHANGE_CASH", cash);
            Assert.Equal("Bạn được cộng 1,000 Krao", Modal.message.text);
            Engine.Click(Child(dt.gameObject, "btnMenu").GetComponent<Button>());
            // The menu counts as open when its first child is active.
            Assert.True(Find<MenuDialog>().transform.GetChild(0).gameObject.activeSelf);

            Engine.Click(Child(dt.gameObject, "btnBack").GetComponent<Button>());
            Until(() => Engine.ActiveScene == "Syrevia Games");
            // Entering again from home checks the screen can be reopened after going back.
            Engine.Click(Btn("btnDoiThuong"));
            Until(() => Engine.ActiveScene == "Syrevia DoiThuong");
            Engine.Run(0.5f);
            // A kick from the server sends the client to the Login scene.
            Server.Kick(ServerUser("an"));
            Until(() => Engine.ActiveScene == "Login");
        }
    }
}
