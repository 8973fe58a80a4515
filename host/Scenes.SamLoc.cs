// The start's part of Unity: the "SamLoc Game" scene (Sâm lốc). Its root is the game's GameManager on the object
// tagged "GameManager", with its AudioSource and the ButtonManager the buttons call; 5 seats (seat 0 is the local
// user), the deck the 52 cards are created under, one chat animator per seat and the in-table widgets.
using Syrevia.SamLoc;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // Seat centres in world units: bottom (self), right, top right, top left, left.
        static readonly Vector3[] SamLocSeats = { new Vector3(0f, -4.5f), new Vector3(7.5f, 0f), new Vector3(3f, 4.5f), new Vector3(-3f, 4.5f), new Vector3(-7.5f, 0f) };

        public static void SamLoc()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, SamLocSeats, out chatAnim, (p, i) =>
            {
                TlmnSeat(p);
                p.imgBao1 = Obj(p.transform.GetChild(0).gameObject, "imgBao1", false);
            });
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));

            Engine.Add<GameManager>(buttons.gameObject, gm =>
            {
                gm._players = players;
                gm._deck = Obj(null, "Deck");
                gm._playerChatAnim = chatAnim;
                gm.onlineGift = gift;
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
                gm._btnSam = Btn(canvas, "btnSam", buttons.Sam_OnClick, false).gameObject;
                gm._btnKhongSam = Btn(canvas, "btnKhongSam", buttons.KhongSam_OnClick, false).gameObject;
                gm._btnDanhBai = Btn(canvas, "btnDanhBai", buttons.DanhBai_OnClick, false).gameObject;
                gm._btnBoChon = Btn(canvas, "btnBoChon", buttons.BoChon_OnClick, false).gameObject;
                gm._btnBoLuot = Btn(canvas, "btnBoLuot", buttons.BoLuot_OnClick, false).gameObject;
            });
            TableButtons(canvas, buttons.Back_OnClick, buttons.Chat_OnClick, buttons.Camera_OnClick, buttons.Setting_OnClick, buttons.NapTien_OnClick);
        }
    }
}
