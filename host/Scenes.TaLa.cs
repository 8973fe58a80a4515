// The start's part of Unity: the "TaLa Game" scene (Tá lả / Phỏm). Its root is the game's GameManager on the object
// tagged "GameManager", with its AudioSource, the ButtonManager the buttons call and the MouseClickCard that hands
// clicks and drags to the cards; 4 seats (seat 0 is the local user) with three eaten-card places each, the deck the
// 52 cards are created under, the pile of cards left on the "Desk", one chat animator per seat and the in-table widgets.
using Syrevia.TaLa;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void TaLa()
        {
            GameObject root = TableRoot();
            Resources.Load<BoxCollider2D>("Prefaps/TaLa/Card");  // the card prefab carries its collider
            root.AddComponent<MouseClickCard>();
            ButtonManager buttons = root.AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, TlmnSeats, out chatAnim, (p, i) =>  // the seats stand as at the TLMN table
            {
                p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
                p.EatCardBackground = new GameObject[3];
                for (int j = 0; j < 3; j++)
                {
                    p.EatCardBackground[j] = Obj(p.gameObject, "EatCard" + j);
                    p.EatCardBackground[j].transform.localPosition = new Vector3(j * 0.6f - 0.6f, -1.2f);
                }
            });
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));
            var desk = new GameObject("Desk") { tag = "Desk" };
            GameObject stilt = Obj(desk, "Stilt", false);  // the pile's back; child 0 its count, dropped from the flying copy
            Text cardRemain = Obj<Text>(stilt, "txtCardRemain", false);

            Engine.Add<GameManager>(root, gm =>
            {
                gm._players = players;
                gm._deck = Obj(null, "Deck");
                gm._stilt = stilt;
                gm._playerChatAnim = chatAnim;
                gm.onlineGift = gift;
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._txtCardRemain = cardRemain;
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
                gm._btnXepBai = Btn(canvas, "btnXepBai", buttons.XepBai_OnClick, false).gameObject;
                gm._btnDanhBai = Btn(canvas, "btnDanhBai", buttons.DanhBai_OnClick, false).gameObject;
                gm._btnAnBai = Btn(canvas, "btnAnBai", buttons.AnBai_OnClick, false).gameObject;
                gm._btnBocBai = Btn(canvas, "btnBocBai", buttons.BocBai_OnClick, false).gameObject;
                gm._btnHaBai = Btn(canvas, "btnHaBai", buttons.HaBai_OnClick, false).gameObject;
                gm._btnGuiBai = Btn(canvas, "btnGuiBai", buttons.GuiBai_OnClick, false).gameObject;
            });
            TableButtons(canvas, buttons.Back_OnClick, buttons.Chat_OnClick, buttons.Camera_OnClick, buttons.Setting_OnClick, buttons.NapTien_OnClick);
        }
    }
}
