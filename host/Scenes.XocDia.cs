// The start's part of Unity: the "XocDia Game" scene (Xóc đĩa). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource and the ButtonManager the buttons call; 4 seats (seat 0 is the local user) with
// their banker mark, the five bet-level buttons (four levels and all-in, each with its "Actived" mark), the six bet
// spots, the plate's four coins, one chat animator per seat and the in-table widgets.
using Syrevia.XocDia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void XocDia()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, TlmnSeats, out chatAnim, (p, i) => p.imgLamCai = Obj<Image>(p.gameObject, "imgLamCai", false));  // the seats stand as at the TLMN table
            UnityAction[] mucCuoc = { buttons.Cuoc1_OnClick, buttons.Cuoc2_OnClick, buttons.Cuoc3_OnClick, buttons.Cuoc4_OnClick, buttons.CuocMax_OnClick };
            var btnMucCuoc = new GameObject[5];
            for (int k = 0; k < 5; k++)
            {
                btnMucCuoc[k] = Btn(canvas, "btnMucCuoc" + k, mucCuoc[k]).gameObject;
                btnMucCuoc[k].GetComponent<Image>().enabled = k == 0;  // the first level is chosen
                Obj(btnMucCuoc[k], "Actived", false);
            }
            GameObject dia = Obj(canvas, "Dia");
            var coins = new Image[4];
            for (int k = 0; k < 4; k++)
            {
                coins[k] = Obj<Image>(dia, "DongXu" + k, false);
            }

            Engine.Add<GameManager>(buttons.gameObject, gm =>
            {
                gm._players = players;
                gm._btnMucCuoc = btnMucCuoc;
                gm._imgKetQua = coins;
                gm._playerChatAnim = chatAnim;
            });
            Btn(canvas, "btnChan", buttons.CuocChan_OnClick);
            Btn(canvas, "btnLe", buttons.CuocLe_OnClick);
            Btn(canvas, "btn4Sap", buttons.Cuoc4Sap_OnClick);
            Btn(canvas, "btn3Sap1Ngua", buttons.Cuoc3Sap1Ngua_OnClick);
            Btn(canvas, "btn1Sap3Ngua", buttons.Cuoc1Sap3Ngua_OnClick);
            Btn(canvas, "btn4Ngua", buttons.Cuoc4Ngua_OnClick);
            Btn(canvas, "btnHuyCuoc", buttons.HuyCuoc_OnClick);
            Btn(canvas, "btnDatLai", buttons.DatLai_OnClick);
            Btn(canvas, "btnDatGapDoi", buttons.DatGapDoi_OnClick);
            Btn(canvas, "btnLamCai", buttons.LamCai_OnClick);
            Btn(canvas, "btnHuyLamCai", buttons.HuyLamCai_OnClick);
            TableButtons(canvas, buttons.Back_OnClick, buttons.Chat_OnClick, buttons.Camera_OnClick, buttons.Setting_OnClick, buttons.NapTien_OnClick);
        }
    }
}
