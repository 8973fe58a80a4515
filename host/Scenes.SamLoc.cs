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
            Widgets();
            var root = new GameObject("GameManager") { tag = "GameManager" };
            root.AddComponent<AudioSource>();
            ButtonManager buttons = root.AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject seats = Obj(canvas, "Players");
            GameObject chatAnim = Obj(canvas, "PlayerChatAnim");
            var players = new Player[5];
            for (int i = 0; i < 5; i++)
            {
                players[i] = Seat<Player>(seats, "Player" + i, p =>
                {
                    p.cardBack = Obj(p.gameObject, "CardBack", false);
                    p.imgBoLuot = Obj<Image>(p.gameObject, "imgBoLuot", false);
                    p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
                    p.imgBao1 = Obj(p.transform.GetChild(0).gameObject, "imgBao1", false);
                });
                players[i].transform.position = SamLocSeats[i];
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
                gm._btnSam = Btn(canvas, "btnSam", buttons.Sam_OnClick, false).gameObject;
                gm._btnKhongSam = Btn(canvas, "btnKhongSam", buttons.KhongSam_OnClick, false).gameObject;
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
