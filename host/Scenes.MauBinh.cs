// The start's part of Unity: the "MauBinh Game" scene (Mậu binh). Its root is the game's GameManager on the object
// tagged "GameManager", with its AudioSource and the ButtonManager the buttons call; 4 seats (seat 0 is the local
// user), the deck the 52 cards are created under, the 13-slot frame the own hand is arranged in (3, 5 and 5 cards),
// the name texts per seat and per row, the result panel, one chat animator per seat and the in-table widgets.
using Syrevia.MauBinh;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // Seat centres in world units: bottom (self), right, top, left.
        static readonly Vector3[] MauBinhSeats = { new Vector3(0f, -4.5f), new Vector3(6f, 0.4f), new Vector3(0f, 4.5f), new Vector3(-6f, 0.4f) };

        public static void MauBinh()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, MauBinhSeats, out chatAnim, (p, i) => p.cardBack = Obj(p.gameObject, "CardBack", false));
            // The frame: row 1 (3 cards) on top, rows 2 and 3 (5 cards) below, 1.15 apart.
            GameObject frame = Obj(null, "KhungLaBai", false);
            for (int i = 0; i < 13; i++)
            {
                int row = i < 3 ? 0 : i < 8 ? 1 : 2;
                int col = i < 3 ? i + 1 : (i - 3) % 5;
                Obj(frame, "Slot" + i).transform.position = new Vector3(-2.3f + col * 1.15f, 0.1f - row * 1.65f);
            }
            GameObject result = Obj(canvas, "ResultPanel", false);
            GameObject box = Obj(result, "Box");
            Obj<Text>(box, "Title");
            GameObject rows = Obj(box, "Rows");  // one row a seat: name, cash, message
            for (int i = 0; i < 4; i++)
            {
                GameObject item = Obj(rows, "Row" + i);
                for (int k = 0; k < 3; k++) Obj<Text>(item, "Text" + k);
            }
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));

            Engine.Add<GameManager>(buttons.gameObject, gm =>
            {
                gm._players = players;
                gm._deck = Obj(null, "Deck");
                gm._khungLaBai = frame;
                gm._resultPanel = result;
                gm._txtTenChiArray = Texts(canvas, "TenChi", 4);
                gm._txtBinhLungArray = Texts(canvas, "BinhLung", 4);
                gm._txtBo3ChiArray = Texts(canvas, "Bo3Chi", 4);
                gm._playerChatAnim = chatAnim;
                gm.onlineGift = gift;
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._txtTimesRemain = Obj<Text>(canvas, "txtTimesRemain");
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false).gameObject;
                gm._btnSoBai = Btn(canvas, "btnSoBai", buttons.SoBai_OnClick, false).gameObject;
                gm._btnXepLai = Btn(canvas, "btnXepLai", buttons.XepLai_OnClick, false).gameObject;
                gm._btnDoiChi = Btn(canvas, "btnDoiChi", () => gm.DoiChi(), false).gameObject;
                gm._btnXepBai = Btn(canvas, "btnXepBai", () => gm.XepBai(), false).gameObject;
            });
            TableButtons(canvas, buttons.Back_OnClick, buttons.Camera_OnClick);
        }

        static GameObject Texts(GameObject parent, string name, int count)
        {
            GameObject holder = Obj(parent, name);
            for (int i = 0; i < count; i++) Obj<Text>(holder, name + i);
            return holder;
        }
    }
}
