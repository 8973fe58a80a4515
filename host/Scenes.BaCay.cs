// The start's part of Unity: the "BaCay Game" scene (Ba cây). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource and the ButtonManager the table's buttons call; 4 seats (seat 0 is the local
// user) with their 3 cards, bet chip and the Kê cửa / Cược biên buttons, the stilt (the cut card), the Vào gà pot,
// the side-bet table (BetInfo), the incoming side-bet requests, the bet picker, the Tài xỉu mini and the in-table widgets.
using Syrevia.BaCay;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void BaCay()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, TlmnSeats, out chatAnim, (p, i) =>  // the seats stand as at the TLMN table
            {
                p.TotalBet = Obj(p.gameObject, "TotalBet", false);
                Obj<Text>(p.TotalBet, "Text");
                Obj<Image>(p.TotalBet, "Chip");
                p.btnCuocBien = Btn(p.gameObject, "btnCuocBien", null, false);
                p.btnKeCua = Btn(p.gameObject, "btnKeCua", null, false);
                p.lamChuong = Obj<Image>(p.gameObject, "lamChuong", false);
                p.Ga = Obj<Image>(p.gameObject, "Ga", false);
                p.cardsArray = new Card[3];
                for (int c = 0; c < 3; c++)
                {
                    p.cardsArray[c] = Engine.Add<Card>(Obj(p.gameObject, "Card" + c, false));
                }
            });

            // The stilt: the cut card at child 0, the picker's mark at child 1.
            Button stilt = Obj<Button>(canvas, "Stilt", false);
            stilt.gameObject.AddComponent<Image>();
            Engine.Add<Card>(Obj(stilt.gameObject, "Card"));
            Obj(stilt.gameObject, "Picker", false);
            stilt.onClick.AddListener(buttons.BocCai_OnClick);

            GameObject betInfo = Obj(canvas, "BetInfo");
            var rows = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                rows[i] = Obj(betInfo, "Row" + i, false);
                Obj<Text>(rows[i], "Name");
                Obj<Text>(rows[i], "Bien");
                Obj<Text>(rows[i], "Ke");
            }
            GameObject vaoGa = Obj(canvas, "VaoGa", false);
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));

            GameManager gm = Engine.Add<GameManager>(buttons.gameObject, g =>
            {
                g._players = players;
                g._playerChatAnim = chatAnim;
                g.onlineGift = gift;
                g.stilt = stilt;
                g._vaoGaHolder = vaoGa;
                g._txtTotalGa = Obj<Text>(vaoGa, "txtTotalGa");
                g.gaCurrencyCode = Obj<Image>(vaoGa, "gaCurrencyCode");
                g.BetInfoManager = Engine.Add<BetInfo>(betInfo, b => b.rows = rows);
                g._cuocBienHolder = Engine.Add<CuocBienHolder>(Obj(canvas, "CuocBienHolder", false));
                g.betPanel = BetPanel(canvas);
                g.taiXiuMini = TaiXiuMini(canvas);
                g._txtTableName = Obj<Text>(canvas, "txtTableName");
                g._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                g.timeCountDown = Obj<Image>(canvas, "timeCountDown", false);
                Obj<Text>(g.timeCountDown.gameObject, "Text");
                g._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false);
                g._btnCuoc = Btn(canvas, "btnCuoc", buttons.Cuoc_OnClick, false);
                g._btnVaoGa = Btn(canvas, "btnVaoGa", buttons.VaoGa_OnClick, false);
                g._btnNguaBai = Btn(canvas, "btnNguaBai", buttons.NguaBai_OnClick, false);
                g._btnCuocInfo = Btn(canvas, "btnCuocInfo", null, false);
            });
            Btn(canvas, "btnBack", gm.PlayerLeaveRoom);
            Btn(canvas, "btnChat", GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>().Show);
            Btn(canvas, "btnTaiXiuMini", gm.taiXiuMini.Show);

            // The side-bet request row the table instantiates: its buttons call its own handlers.
            CuocBienItem item = Resources.Load<CuocBienItem>("Prefaps/BaCay/CuocBienItem");
            item.btnOk.onClick.RemoveAllListeners();
            item.btnOk.onClick.AddListener(item.Ok_OnClick);
            item.btnCancel.onClick.RemoveAllListeners();
            item.btnCancel.onClick.AddListener(item.Cancel_OnClick);
        }
    }
}
