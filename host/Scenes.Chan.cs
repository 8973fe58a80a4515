// The start's part of Unity: the "Chan Game" scene (Chắn). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource, the ButtonManager the buttons call and the MouseClickCard that hands clicks to
// the cards; 4 seats (seat 0 is the local user) with their eaten and open rows, the group the 100 cards are created
// under, the deck, the deal panel, the gà pot, the góp gà and result dialogs, the cước list with its "ChooseResultDialog"
// and the in-table widgets.
using Syrevia.Chan;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // Seat centres in world units: bottom (self), right, top, left.
        static readonly Vector3[] ChanSeats = { new Vector3(0f, -3f), new Vector3(4f, 0.5f), new Vector3(0f, 3.2f), new Vector3(-4f, 0.5f) };

        public static void Chan()
        {
            GameObject root = TableRoot();
            Resources.Load<BoxCollider2D>("Prefaps/Chan/ChanCard");  // the card prefab carries its collider
            root.AddComponent<MouseClickCard>();
            ButtonManager buttons = root.AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject seats = Obj(canvas, "Players");
            var players = new Player[4];
            for (int i = 0; i < 4; i++)
            {
                players[i] = Seat<Player>(seats, "Player" + i, p =>
                {
                    p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
                    p.txtMessage = Obj<Text>(p.gameObject, "txtMessage", false);
                    p.CardHolderBackground = new[] { Obj(p.gameObject, "CardLeft"), Obj(p.gameObject, "CardRight") };
                    p.CardHolderBackground[0].transform.localPosition = new Vector3(-1.2f, 1.2f);
                    p.CardHolderBackground[1].transform.localPosition = new Vector3(1.2f, 1.2f);
                });
                players[i].transform.position = ChanSeats[i];
            }
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));

            GameObject resultBox;
            GameObject resultPanel = Panel(new GameObject("ResultDialog") { tag = "ResultDialog" }, "Panel", out resultBox);
            Engine.Add<ResultDialog>(resultPanel.transform.parent.gameObject, c =>
            {
                c._panelContent = resultPanel;
                c._txtContent = Obj<Text>(resultBox, "Text");
            });
            resultPanel.SetActive(false);

            GameObject gopGaBox;
            GameObject gopGaPanel = Panel(new GameObject("GopGaDialog"), "Panel", out gopGaBox);
            GopGaDialog gopGa = Engine.Add<GopGaDialog>(gopGaPanel.transform.parent.gameObject, c =>
            {
                c._panelContent = gopGaPanel;
                c._txtContent = Obj<Text>(gopGaBox, "Text");
            });
            gopGaPanel.AddComponent<Button>().onClick.AddListener(gopGa.Panel_OnClick);
            Btn(gopGaBox, "btnAccept", gopGa.Accept_OnClick);
            Btn(gopGaBox, "btnCancel", gopGa.Cancel_OnClick);
            gopGaPanel.SetActive(false);

            // The cước list stays findable by its tag while the dialog that shows it is closed.
            var xuongObj = new GameObject("XuongUManager") { tag = "XuongUManager" };
            GameObject chooseResult = Obj(xuongObj, "ChooseResultDialog");
            chooseResult.tag = "ChooseResultDialog";
            XuongU_Manager xuong = Engine.Add<XuongU_Manager>(xuongObj, c =>
            {
                c._panelListItem = Obj(chooseResult, "ListItem");
                c._txtCuocXuong = Obj<Text>(chooseResult, "txtCuocXuong");
            });
            Btn(chooseResult, "btnXuong", xuong.Xuong_OnClick);

            Engine.Add<GameManager>(root, gm =>
            {
                gm.ListPlayers = players;
                gm.ListCardGroup = Obj(null, "ListCardGroup");
                gm.PanelChiaBai = Obj(null, "PanelChiaBai");
                gm.Dock = Obj(canvas, "Dock");
                gm.DockCard = Engine.Add<Card>(Obj(canvas, "DockCard")).gameObject;
                gm.ChooseResultDialog = chooseResult;
                gm.onlineGift = gift;
                gm._animator = Obj<Animator>(canvas, "ChatAnim");
                gm._txtCardRemain = Obj<Text>(canvas, "txtCardRemain", false);
                gm._txtGameCash = Obj<Text>(canvas, "txtGameCash");
                gm._txtTableInf = Obj<Text>(canvas, "txtTableInf");
                gm._txtGa = Obj<Text>(canvas, "txtGa", false);
                gm._imgGa = Obj<Image>(canvas, "imgGa", false);
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
                gm._btnBack = Btn(canvas, "btnBack", buttons.Back_OnClick).gameObject;
                gm._btnBocBai = Btn(canvas, "btnBocBai", buttons.BocBai_OnClick, false).gameObject;
                gm._btnAnBai = Btn(canvas, "btnAnBai", buttons.AnBai_OnClick, false).gameObject;
                gm._btnDanhBai = Btn(canvas, "btnDanhBai", buttons.DanhBai_OnClick, false).gameObject;
                gm._btnDuoi = Btn(canvas, "btnDuoi", buttons.Duoi_OnClick, false).gameObject;
                gm._btnChiu = Btn(canvas, "btnChiu", buttons.Chiu_OnClick, false).gameObject;
                gm._btnBoChiu = Btn(canvas, "btnBoChiu", buttons.BoChiu_OnClick, false).gameObject;
                gm._btnU = Btn(canvas, "btnU", buttons.U_OnClick, false).gameObject;
                gm._btnBoU = Btn(canvas, "btnBoU", buttons.BoU_OnClick, false).gameObject;
                gm._btnXemNoc = Btn(canvas, "btnXemNoc", buttons.XemNoc_OnClick, false).gameObject;
                gm._btnXuongTuDong = Btn(chooseResult, "btnXuongTuDong", xuong.XuongTuDong_OnClick, false).gameObject;
            });
            chooseResult.SetActive(false);
            Btn(canvas, "btnChat", Object.FindObjectOfType<ChatManager>().Show);
            Btn(canvas, "btnCamera", buttons.Camera_OnClick);
            Btn(canvas, "btnSetting", Object.FindObjectOfType<SettingDialog>().Show);
        }
    }
}
