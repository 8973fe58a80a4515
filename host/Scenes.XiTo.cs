// The start's part of Unity: the "XiTo Game" scene (Xì tố). Its root is the game's GameManager on the object tagged
// "GameManager", with its AudioSource and the ButtonManager the buttons call; 4 seats (seat 0 is the local user) of
// five cards each, the deck tagged "Stilt" the cards fly from, the pot, the bet picker, the panel where the open card
// is chosen, the room girl, one chat animator per seat and the in-table widgets.
using Syrevia.XiTo;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void XiTo()
        {
            ButtonManager buttons = TableRoot().AddComponent<ButtonManager>();
            GameObject canvas = Obj(null, "Canvas");
            GameObject chatAnim;
            Player[] players = Seats<Player>(canvas, TlmnSeats, out chatAnim, (p, i) =>  // the seats stand as at the TLMN table
            {
                p.cardsArray = new Card[5];
                for (int k = 0; k < 5; k++)
                {
                    // own cards lie 1.2 apart above the own seat; the others' 0.6 apart below theirs
                    p.cardsArray[k] = Obj<Card>(p.gameObject, "Card" + k, false);
                    p.cardsArray[k].transform.localPosition = i == 0 ? new Vector3((k - 2) * 1.2f, 1.7f) : new Vector3((k - 2) * 0.6f, -1.2f);
                }
                p.TotalBet = Obj(p.gameObject, "TotalBet", false);
                Obj<Text>(p.TotalBet, "Text");
                Obj<Image>(p.TotalBet, "Image");
                p.imgAction = Obj<Image>(p.gameObject, "imgAction", false);
                Obj<Text>(p.imgAction.gameObject, "Text").gameObject.AddComponent<Outline>();
                p.progressTimer = Obj<Image>(p.gameObject, "progressTimer");
            });
            Obj(canvas, "Stilt").tag = "Stilt";
            // The open card is chosen by a click on it: child 0 holds the timer, then the two cards
            GameObject selectCard = Obj(canvas, "SelectCardPanel", false);
            GameObject box = Obj(selectCard, "Box");
            Obj<Image>(Obj(box, "Timer"), "Fill");
            GameObject roomGirl = Obj(canvas, "RoomGirl");
            Obj(roomGirl, "Girl", false);
            Obj(roomGirl, "Dealer", false);
            OnlineGift gift = Engine.Add<OnlineGift>(Obj(canvas, "OnlineGift", false));
            GameObject info = Obj(canvas, "GameInfoTable");

            GameManager gameManager = Engine.Add<GameManager>(buttons.gameObject, gm =>
            {
                gm._players = players;
                gm._playerChatAnim = chatAnim;
                gm._selectCardPanel = selectCard;
                gm._roomGirl = roomGirl;
                gm.onlineGift = gift;
                gm.betPanel = BetPanel(canvas);
                gm._txtTotalCash = Obj<Text>(info, "txtTotalCash");
                gm._txtFollowCash = Obj<Text>(info, "txtFollowCash");
                gm._txtTableName = Obj<Text>(canvas, "txtTableName");
                gm._txtWaitPlayer = Obj<Text>(canvas, "txtWaitPlayer");
                gm._btnReady = Btn(canvas, "btnReady", buttons.Ready_OnClick, false);
                gm._btnNhuongTo = Btn(canvas, "btnNhuongTo", buttons.NhuongTo_OnClick, false);
                gm._btnTo = Btn(canvas, "btnTo", buttons.To_OnClick, false);
                gm._btnTheo = Btn(canvas, "btnTheo", buttons.Theo_OnClick, false);
                gm._btnUpBo = Btn(canvas, "btnUpBo", buttons.UpBo_OnClick, false);
            });
            for (int k = 0; k < 2; k++)
            {
                int index = k;
                Card card = Obj<Card>(Obj(box, "Card" + (k + 1)), "Card");
                card.gameObject.AddComponent<Button>().onClick.AddListener(() => gameManager.SelectCard(index));
            }
            TableButtons(canvas, buttons.Back_OnClick, buttons.Camera_OnClick);
        }
    }
}
