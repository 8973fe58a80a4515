// The start's part of Unity: the "Lieng Game" scene (Liêng). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource and the ButtonManager the buttons call; 4 seats (seat 0 is the local user) of
// three cards each, the deck tagged "Stilt" the cards fly from, the pot, the bet picker, one chat animator per seat
// and the in-table widgets.
using Syrevia.Lieng;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void Lieng()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, TlmnSeats, out chatAnim, (p, i) =>  // the seats stand as at the TLMN table
            {
                p.cardsArray = new Card[3];
                for (int k = 0; k < 3; k++)
                {
                    // own cards lie 1.2 apart above the own seat; the others' 0.6 apart below theirs
                    p.cardsArray[k] = LiengCard(p.gameObject, "Card" + k);
                    p.cardsArray[k].transform.localPosition = i == 0 ? new Vector3((k - 1) * 1.2f, 1.7f) : new Vector3((k - 1) * 0.6f, -1.2f);
                }
                p.TotalBet = Obj(p.gameObject, "TotalBet", false);
                Obj<Text>(p.TotalBet, "Text");
                Obj<Image>(p.TotalBet, "Image");
                p.imgAction = Obj<Image>(p.gameObject, "imgAction", false);
                Obj<Text>(p.imgAction.gameObject, "Text");
                p.txtScore = Obj<Text>(p.gameObject, "txtScore", false);
                p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
            });
            Obj(canvas, "Stilt").tag = "Stilt";
            UnityAction[] latLa = { buttons.LatLa1_OnClick, buttons.LatLa2_OnClick, buttons.LatLa3_OnClick };
            for (int k = 0; k < 3; k++)
            {
                players[0].cardsArray[k].gameObject.AddComponent<Button>().onClick.AddListener(latLa[k]);
            }
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));
            GameObject info = Obj(canvas, "GameInfoTable", false);

            Engine.Add<GameManager>(buttons.gameObject, gm =>
            {
                gm._players = players;
                gm._playerChatAnim = chatAnim;
                gm.onlineGift = gift;
                gm.betPanel = BetPanel(canvas);
                gm.gameInfoTable = info;
                gm._txtTotalCash = Obj<Text>(info, "txtTotalCash");
                gm._txtFollowCash = Obj<Text>(info, "txtFollowCash");
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false);
                gm._btnLat3La = Btn(canvas, "btnLat3La", buttons.Lat3La_OnClick, false);
                gm._btnTo = Btn(canvas, "btnTo", buttons.To_OnClick, false);
                gm._btnTheo = Btn(canvas, "btnTheo", buttons.Theo_OnClick, false);
                gm._btnUpBo = Btn(canvas, "btnUpBo", buttons.UpBo_OnClick, false);
            });
            TableButtons(canvas, buttons.Back_OnClick, buttons.Chat_OnClick, buttons.Camera_OnClick, buttons.Setting_OnClick, buttons.NapTien_OnClick);
        }

        // A card 1 x 1.4 world units: the face (number, small suit, big suit, face picture) under the back.
        static Card LiengCard(GameObject parent, string name)
        {
            GameObject card = Obj(parent, name, false);
            GameObject front = Obj(card, "CardFront");
            foreach (string part in new[] { "So", "ChatBe", "ChatTo", "Quan" }) Obj<Image>(front, part);
            GameObject back = Obj(card, "CardBack");
            back.AddComponent<Image>();
            ((RectTransform)front.transform).sizeDelta = ((RectTransform)back.transform).sizeDelta = new Vector2(1f, 1.4f);
            return Engine.Add<Card>(card, c =>
            {
                c.cardFront = front.transform;
                c.cardBack = back.transform;
            });
        }
    }
}
