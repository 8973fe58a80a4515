// The start's part of Unity: the "TaiXiu Game" scene (Tài xỉu room). Its root is the game's GameManager on the object
// tagged "GameManager": the bowl group (dice at children 0-2, the bowl at 3), the history strip, the running message,
// the bet picker, the top winners and, on the object tagged "HistoryDetailManager", a round's bets; the buttons call
// the GameManager as the scene does.
using Syrevia.TaiXiu;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        public static void TaiXiu()
        {
            ModalPanel();
            new GameObject("MessageManager") { tag = "MessageManager" };
            var root = new GameObject("GameManager") { tag = "GameManager" };
            GameObject canvas = Obj(null, "Canvas");
            GameObject bat = Obj(canvas, "BatTaiXiu");
            for (int i = 1; i <= 3; i++) Obj<Image>(bat, "Dice" + i, false);
            Obj<Image>(bat, "Bat");
            GameManager gm = Engine.Add<GameManager>(root, g =>
            {
                g.batTaiXiu = bat;
                g.panelHistoryDetail = Obj(canvas, "History");
                g.textRunner = Engine.Add<TextRunnerLoop>(Obj<Text>(canvas, "txtMessage").gameObject);
                g.txtStop = Obj<Text>(canvas, "txtStop", false);
                g.btnHuyCuoc = Btn(canvas, "btnHuyCuoc", null, false);
                g.betPanel = BetPanel(canvas);
                g.rankPanel = Rank<TaiXiuRank>(canvas);
            });
            HistoryDetail<HistoryDetailManager>(canvas, (d, p) => (d.goContentPanel, d.goXiuContent, d.goTaiContent, d.goXiuSummary, d.goTaiSummary) = p,
                d => d.Close_OnClick).gameObject.tag = "HistoryDetailManager";
            Btn(canvas, "btnTai", () => gm.ActiveBetButton("TAI"));
            Btn(canvas, "btnXiu", () => gm.ActiveBetButton("XIU"));
            Btn(canvas, "btnBack", gm.PlayerLeaveRoom);

            // The history row the room instantiates: its button opens its round's detail.
            TaiXiuHistory row = Resources.Load<TaiXiuHistory>("Prefaps/TaiXiu/btnHistory");
            row.GetComponent<Button>().onClick.RemoveAllListeners();
            row.GetComponent<Button>().onClick.AddListener(row.ViewDetail_OnClick);
        }
    }
}
