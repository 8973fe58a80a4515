// The start's part of Unity: the mini games. On the home screen: the Tài xỉu mini popup, the jackpot "Hũ vàng" and
// the lucky wheel "Quay số", each with the button that opens it, and the way into the Tài xỉu admin console, the
// scene "TaiXiu Admin" whose root is King7TaiXiuController. The mini popup's builder is also for a table scene.
using System;
using Syrevia.Game;
using Syrevia.QuaySo;
using Syrevia.TaiXiuMini;
using AwardItem = Syrevia.QuaySo.AwardItem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Syrevia.Host
{
    public static partial class Scenes
    {
        // The home screen's mini games and their buttons.
        static void MiniGames()
        {
            GameObject home = Obj(null, "MiniGames");
            new GameObject("MessageManager") { tag = "MessageManager" };
            Btn(home, "btnTaiXiuMini", TaiXiuMini(home).Show);
            Btn(home, "btnQuaySo", QuaySo(home).Show);
            HuVang(home);
            Btn(home, "btnTaiXiuAdmin", () => AutoFade.LoadLevel("TaiXiu Admin"));
        }

        // The Tài xỉu mini popup, hidden (scale 0) until Show(); bowl at child 3 of batTaiXiu, dice 0-2.
        public static TaiXiuMiniManager TaiXiuMini(GameObject parent)
        {
            GameObject root = Obj(parent, "TaiXiuMini");
            root.transform.localScale = Vector3.zero;
            new GameObject("MiniMessageManager") { tag = "MiniMessageManager" }.transform.SetParent(root.transform);
            GameObject panel = Obj(root, "TaiXiuMiniPanel");
            GameObject bat = Obj(panel, "BatTaiXiu");
            for (int i = 1; i <= 3; i++) Obj<Image>(bat, "Dice" + i, false);
            Obj<Image>(bat, "Bat");
            GameObject msgBox = Obj(panel, "MsgBox");
            Obj<Text>(msgBox, "Text");
            TaiXiuMiniManager mini = Engine.Add<TaiXiuMiniManager>(root, m =>
            {
                m.taiXiuMiniPanel = panel;
                m.batTaiXiu = bat;
                m.msgBox = msgBox;
                m.txtStop = Obj<Text>(panel, "txtStop", false);
                m.btnHuyCuoc = Btn(panel, "btnHuyCuoc", m.HuyCuoc_OnClick, false);
                m.betPanel = BetPanel(root);
                m.rankPanel = Rank<TaiXiuMiniRank>(root);
                m.historyDetailManager = HistoryDetail<HistoryDetailManager>(root, (d, p) => (d.goContentPanel, d.goXiuContent, d.goTaiContent, d.goXiuSummary, d.goTaiSummary) = p, d => d.Close_OnClick);
            });
            Btn(panel, "btnTai", () => mini.ActiveBetButton("TAI"));
            Btn(panel, "btnXiu", () => mini.ActiveBetButton("XIU"));
            Btn(panel, "btnRank", mini.GetRank_OnClick);
            Btn(panel, "btnClose", mini.Hide);
            // The round the strip instantiates: its button opens the round's detail.
            TaiXiuMiniHistory row = Resources.Load<TaiXiuMiniHistory>("Prefaps/TaiXiuMini/btnHistory");
            row.GetComponent<Button>().onClick.RemoveAllListeners();
            row.GetComponent<Button>().onClick.AddListener(row.ViewDetail_OnClick);
            return mini;
        }

        // A list in a ScrollRect whose child 0 holds the rows.
        static GameObject Scroll(GameObject parent, string name)
        {
            GameObject scroll = Obj(parent, name);
            scroll.AddComponent<ScrollRect>();
            Obj(scroll, "Content");
            return scroll;
        }

        // The top winners (the room's TaiXiuRank or the mini's).
        static T Rank<T>(GameObject parent) where T : Syrevia.TaiXiu.TaiXiuRank
        {
            GameObject box;
            GameObject panel = Panel(Obj(parent, "RankPanel"), "Content", out box);
            T rank = Engine.Add<T>(panel.transform.parent.gameObject, r =>
            {
                r.goRankPanel = panel;
                r.goRankContent = Scroll(box, "RankContent");
            });
            panel.AddComponent<Button>().onClick.AddListener(rank.Close_OnClick);
            panel.SetActive(false);
            return rank;
        }

        // A round's bets: per side the list (ScrollRect) and the summary (child 1 refunds, child 2 bets); `set` hands the
        // panel, the lists and the summaries to the room's or the mini's HistoryDetailManager, `close` is its outside click.
        static T HistoryDetail<T>(GameObject parent, Action<T, (GameObject, GameObject, GameObject, GameObject, GameObject)> set, Func<T, UnityAction> close) where T : Component
        {
            GameObject box;
            GameObject panel = Panel(Obj(parent, "HistoryDetail"), "Content", out box);
            GameObject xiuSummary = Obj(box, "XiuSummary"), taiSummary = Obj(box, "TaiSummary");
            for (int i = 0; i < 3; i++)
            {
                Obj<Text>(xiuSummary, "Text" + i);
                Obj<Text>(taiSummary, "Text" + i);
            }
            T detail = Engine.Add<T>(panel.transform.parent.gameObject, d => set(d, (panel, Scroll(box, "XiuContent"), Scroll(box, "TaiContent"), xiuSummary, taiSummary)));
            panel.AddComponent<Button>().onClick.AddListener(close(detail));
            panel.SetActive(false);
            return detail;
        }

        // The jackpot: its icon (goHuVang) opens the panel; rules and history tabs; the award panel pops in (scale 0).
        static JackPot HuVang(GameObject parent)
        {
            GameObject root = Obj(parent, "JackPot");
            GameObject box;
            GameObject thamGia = Panel(root, "ThamGiaPanel", out box);
            JackPot jp = Engine.Add<JackPot>(root, j =>
            {
                j.ThamGiaPanel = thamGia;
                j.LuatChoiPanel = Obj(box, "LuatChoiPanel");
                j.LichSuPanel = Obj(box, "LichSuPanel");
                j.historyScroll = Scroll(j.LichSuPanel, "HistoryScroll").GetComponent<ScrollRect>();
                j.btnThamGia = Btn(box, "btnThamGia", null);
            });
            Btn(jp.goHuVang, "btnHuVang", jp.Open_OnClick);
            jp.btnThamGia.onClick.AddListener(jp.ThamGia_OnClick);
            jp.tabLuatChoi.onClick.AddListener(() => jp.Tab_Change(0));
            jp.tabLichSu.onClick.AddListener(() => jp.Tab_Change(1));
            thamGia.AddComponent<Button>().onClick.AddListener(jp.Close_OnClick);
            thamGia.SetActive(false);
            jp.AwardPanel.transform.localScale = Vector3.zero;
            return jp;
        }

        // The lucky wheel, hidden (scale 0) until Show(): 16 slots in 4 rows, the 1-spin and 10-spin result slots,
        // 10 rows of recent winners (3 texts each).
        static QuaySoManager QuaySo(GameObject parent)
        {
            GameObject root = Obj(parent, "QuaySo");
            root.transform.localScale = Vector3.zero;
            GameObject panel = Obj(root, "QuaySoPanel");
            GameObject wheel = Obj(panel, "AwardList");
            for (int i = 0; i < 4; i++)
            {
                GameObject row = Obj(wheel, "Row" + i);
                for (int j = 0; j < 4; j++) Engine.Add<AwardItem>(Obj(row, "Award" + j));
            }
            GameObject one = Obj(panel, "Awards1Lan");
            Engine.Add<AwardItem>(Obj(one, "Award0"));
            GameObject ten = Obj(panel, "Awards10Lan");
            for (int i = 0; i < 10; i++) Engine.Add<AwardItem>(Obj(ten, "Award" + i));
            GameObject recent = Scroll(panel, "RecentAward");
            for (int i = 0; i < 10; i++)
            {
                GameObject row = Obj(recent.transform.GetChild(0).gameObject, "Row" + i);
                for (int j = 0; j < 3; j++) Obj<Text>(row, "Text" + j);
            }
            QuaySoManager qs = Engine.Add<QuaySoManager>(root, q =>
            {
                q.quaySoPanel = panel;
                q.awardListHolder = wheel.transform;
                q.awards1LanHolder = one;
                q.awards10LanHolder = ten;
                q.recentAwardHolder = recent.GetComponent<ScrollRect>();
            });
            qs.btnKraoSelect.onClick.AddListener(() => qs.LoadConfig("KMK"));
            qs.btnSilingSelect.onClick.AddListener(() => qs.LoadConfig("KMS"));
            qs.btnQuay1Lan.onClick.AddListener(qs.Quay1Lan_OnClick);
            qs.btnQuay10Lan.onClick.AddListener(qs.Quay10Lan_OnClick);
            Btn(panel, "btnClose", qs.Hide);
            return qs;
        }

        // The Tài xỉu admin console of room "05U0BA1X".
        static void TaiXiuAdmin()
        {
            ModalPanel();
            GameObject root = new GameObject("TaiXiuAdmin");
            GameObject box;
            GameObject panelMessage = Panel(root, "PanelMessageIngame", out box);
            GameObject traoBox;
            GameObject panelTraoHu = Panel(root, "PanelTraoHu", out traoBox);
            King7TaiXiuController admin = Engine.Add<King7TaiXiuController>(root, c =>
            {
                c.panelMessageIngame = panelMessage;
                c.panelTraoHu = panelTraoHu;
                c.inputMessageIngame = Obj<InputField>(box, "inputMessageIngame");
                c.inputJarUserID = Obj<InputField>(traoBox, "inputJarUserID");
                c.txtJarMessage = Obj<Text>(traoBox, "txtJarMessage");
            });
            admin.btnGameState.onClick.AddListener(admin.BtnGameState_Click);
            Btn(root, "btnSave", () => admin.BtnSaveConfig_Click(0));
            Btn(root, "btnCancel", admin.BtnCancel_Click);
            Btn(root, "btnThongBao", admin.BtnThongBao_OnClick);
            Btn(root, "btnTraoHu", admin.BtnTraoHu_OnClick);
            Btn(root, "btnLogout", admin.BackLoginScreen_Click);
            Btn(box, "btnSend", admin.SendMessageIngame);
            Btn(box, "btnClose", admin.ThongBao_Close);
            Btn(traoBox, "btnSend", admin.SendTraoHu_Click);
            Btn(traoBox, "btnClose", admin.BtnTraoHu_Close);
            panelMessage.SetActive(false);
            panelTraoHu.SetActive(false);
        }
    }
}
