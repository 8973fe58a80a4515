// The start's part of Unity: the "TLMN Game" scene (Tiến lên miền Nam). Its root is the game's GameManager on the
// object tagged "GameManager", with its AudioSource and the ButtonManager the buttons call; 4 seats (seat 0 is the
// local user), the deck the 52 cards are created under, one chat animator per seat and the in-table widgets.
using Syrevia.TLMN;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // Seat centres in world units: bottom (self), right, top, left.
        static readonly Vector3[] TlmnSeats = { new Vector3(0f, -4.5f), new Vector3(7.5f, 0f), new Vector3(0f, 4.5f), new Vector3(-7.5f, 0f) };

        public static void Tlmn()
        {
            Widgets();
            var root = new GameObject("GameManager") { tag = "GameManager" };
            root.AddComponent<AudioSource>();
            ButtonManager buttons = root.AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject seats = Obj(canvas, "Players");
            GameObject chatAnim = Obj(canvas, "PlayerChatAnim");
            var players = new Player[4];
            for (int i = 0; i < 4; i++)
            {
                players[i] = Seat<Player>(seats, "Player" + i, p =>
                {
                    p.cardBack = Obj(p.gameObject, "CardBack", false);
                    p.imgBoLuot = Obj<Image>(p.gameObject, "imgBoLuot", false);
                    p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
                });
                players[i].transform.position = TlmnSeats[i];
                Obj<Animator>(chatAnim, "ChatAnim" + i);
            }
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));

            Engine.Add<GameManager>(root, gm =>
            {
                gm._players = players;
                gm._deck = Obj(null, "Deck");
                gm._playerChatAnim = chatAnim;
                gm.onlineGift = gift;
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
                gm._btnDanhBai = Btn(canvas, "btnDanhBai", buttons.DanhBai_OnClick, false).gameObject;
                gm._btnBoChon = Btn(canvas, "btnBoChon", buttons.BoChon_OnClick, false).gameObject;
                gm._btnBoLuot = Btn(canvas, "btnBoLuot", buttons.BoLuot_OnClick, false).gameObject;
            });
            Btn(canvas, "btnBack", buttons.Back_OnClick);
            Btn(canvas, "btnChat", buttons.Chat_OnClick);
            Btn(canvas, "btnCamera", buttons.Camera_OnClick);
            Btn(canvas, "btnSetting", buttons.Setting_OnClick);
            Btn(canvas, "btnNapTien", buttons.NapTien_OnClick);
        }
    }
}
