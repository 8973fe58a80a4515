/*
 * Fills and animates a popup for one TaiXiuMiniHistory round. Show starts a coroutine that empties
 * both bet lists and writes the round id and time. It then sets three dice sprites, sums the dice
 * into a score with a XỈU or TÀI label, and builds the xiu and tai bet rows, each column with its
 * own refund and bet totals. After one frame it scrolls both lists to the top. Close_OnClick and
 * hide shrink the panel and deactivate it when the user clicks outside it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.TaiXiuMini
{
    public class HistoryDetailManager : MonoBehaviour {
        public GameObject goContentPanel;
        public Text txtPhien;
        public Text txtThoiGian;

        public Image imgDice1;
        public Image imgDice2;
        public Image imgDice3;
        public Text txtScore;

        public GameObject goXiuContent;
        public GameObject goXiuSummary;
        public GameObject goTaiContent;
        public GameObject goTaiSummary;

        public HistoryDetailManager() { }

        public void Show(TaiXiuMiniHistory history) {
            StartCoroutine(show(history));
        }

        IEnumerator show(TaiXiuMiniHistory history)
        {
            goContentPanel.SetActive(true);
            // Scale starts at zero so the panel is hidden until the animation call after the rows
            // are built.
            goContentPanel.transform.GetChild(0).localScale = Vector3.zero;

            // Walks from the last child down to index 0 and destroys each existing row, so both
            // columns start empty.
            int maxIdx = goXiuContent.transform.GetChild(0).childCount - 1;
            for (int i = maxIdx; i >= 0; i--)
            {
                Destroy(goXiuContent.transform.GetChild(0).GetChild(i).gameObject);
            }
            maxIdx = goTaiContent.transform.GetChild(0).childCount - 1;
            for (int i = maxIdx; i >= 0; i--)
            {
                Destroy(goTaiContent.transform.GetChild(0).GetChild(i).gameObject);
            }

            txtPhien.text = string.Format("Phiên #{0}", history.phienID);
            txtThoiGian.text = string.Format("Ngày {0}", history.thoiGian);

            // ketQua must hold at least three values, one per die; each value picks the sprite
            // named dice plus that number.
            imgDice1.sprite = Resources.Load<Sprite>(string.Format("Sprites/TaiXiu/dice{0}", history.ketQua[0]));
            imgDice2.sprite = Resources.Load<Sprite>(string.Format("Sprites/TaiXiu/dice{0}", history.ketQua[1]));
            imgDice3.sprite = Resources.Load<Sprite>(string.Format("Sprites/TaiXiu/dice{0}", history.ketQua[2]));

            // Sums the three dice, and scores up to 10 get the XỈU label. For example, 3+4+3 = 10
            // shows "10 điểm - XỈU", and 4+4+3 = 11 shows "11 điểm - TÀI".
            int score = history.ketQua[0] + history.ketQua[1] + history.ketQua[2];
            if (score <= 10)
            {
                txtScore.text = string.Format("{0} điểm - XỈU", score);
            }
            else
            {
                txtScore.text = string.Format("{0} điểm - TÀI", score);
            }

            // Running totals for the xiu column, which fill goXiuSummary after the loop.
            double refundTotal = 0f;
            double betTotal = 0f;

            for (int i = 0; i < history.xiuCuocList.Count; i++)
            {
                refundTotal += history.xiuCuocList[i].refunCash;
                betTotal += history.xiuCuocList[i].betCash;

                // Each CuocItem row expects four Text children: time, display name, refund amount
                // and bet amount.
                GameObject item = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/CuocItem"));
                item.transform.SetParent(goXiuContent.transform.GetChild(0));
                item.transform.localScale = Vector3.one;

                item.transform.GetChild(0).GetComponent<Text>().text = history.xiuCuocList[i].thoiGian;
                item.transform.GetChild(1).GetComponent<Text>().text = history.xiuCuocList[i].displayName;
                item.transform.GetChild(2).GetComponent<Text>().text = Commons.GetFriendlyNumber(history.xiuCuocList[i].refunCash);
                item.transform.GetChild(3).GetComponent<Text>().text = Commons.GetFriendlyNumber(history.xiuCuocList[i].betCash);
            }

            // Pads the column with blank rows up to six. Two bets add four blank rows, and eight
            // bets add none, because the loop starts at the list count.
            for (int i = history.xiuCuocList.Count; i < 6; i++)
            {
                GameObject item = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/CuocItem"));
                item.transform.SetParent(goXiuContent.transform.GetChild(0));
                item.transform.localScale = Vector3.one;

                item.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
            }

            // Summary child 1 takes the refund total and child 2 the bet total.
            goXiuSummary.transform.GetChild(1).GetComponent<Text>().text = Commons.GetFriendlyNumber(refundTotal);
            goXiuSummary.transform.GetChild(2).GetComponent<Text>().text = Commons.GetFriendlyNumber(betTotal);

            // The totals are reset so the tai column sums only its own bets.
            refundTotal = 0f;
            betTotal = 0f;

            for (int i = 0; i < history.taiCuocList.Count; i++)
            {
                refundTotal += history.taiCuocList[i].refunCash;
                betTotal += history.taiCuocList[i].betCash;

                GameObject item = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/CuocItem"));
                item.transform.SetParent(goTaiContent.transform.GetChild(0));
                item.transform.localScale = Vector3.one;

                item.transform.GetChild(0).GetComponent<Text>().text = history.taiCuocList[i].thoiGian;
                item.transform.GetChild(1).GetComponent<Text>().text = history.taiCuocList[i].displayName;
                item.transform.GetChild(2).GetComponent<Text>().text = Commons.GetFriendlyNumber(history.taiCuocList[i].refunCash);
                item.transform.GetChild(3).GetComponent<Text>().text = Commons.GetFriendlyNumber(history.taiCuocList[i].betCash);
            }

            // The same padding to six rows, applied to the tai column.
            for (int i = history.taiCuocList.Count; i < 6; i++)
            {
                GameObject item = (GameObject)Instantiate(Resources.Load("Prefaps/TaiXiu/CuocItem"));
                item.transform.SetParent(goTaiContent.transform.GetChild(0));
                item.transform.localScale = Vector3.one;

                item.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(1).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(2).GetComponent<Text>().text = string.Empty;
                item.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
            }
            goTaiSummary.transform.GetChild(1).GetComponent<Text>().text = Commons.GetFriendlyNumber(refundTotal);
            goTaiSummary.transform.GetChild(2).GetComponent<Text>().text = Commons.GetFriendlyNumber(betTotal);

            StartCoroutine(Commons.MoveObjectToLocalPos(goContentPanel.transform.GetChild(0).gameObject, goContentPanel.transform.GetChild(0).localPosition, Vector3.one, 0.3f));

            // Waits one frame so the destroyed rows are gone and the new ones are in place before
            // both lists scroll to the top.
            yield return null;

            ScrollRect sr = goXiuContent.GetComponent<ScrollRect>();
            sr.ScrollToTop();
            sr = goTaiContent.GetComponent<ScrollRect>();
            sr.ScrollToTop();
        }

        public void Close_OnClick()
        {
            RectTransform rt = goContentPanel.transform.GetChild(0).GetComponent<RectTransform>();
            Vector2 mousePos = Input.mousePosition;
            Vector3[] corners = new Vector3[4];

            rt.GetWorldCorners(corners);

            // GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2,
            // so the panel hides only when the click falls outside its rectangle.
            if (mousePos.x < corners[0].x || mousePos.x > corners[2].x || mousePos.y < corners[0].y || mousePos.y > corners[2].y)
            {
                StartCoroutine(hide());
            }
        }

        IEnumerator hide()
        {
            // Resets the scale to one first, so the shrink starts from full size.
            goContentPanel.transform.GetChild(0).localScale = Vector3.one;
            StartCoroutine(Commons.MoveObjectToLocalPos(goContentPanel.transform.GetChild(0).gameObject, goContentPanel.transform.GetChild(0).localPosition, Vector3.zero, 0.3f));

            // Waits 0.4 s, longer than the 0.3 passed to the animation call, then deactivates the
            // panel.
            yield return new WaitForSeconds(0.4f);

            goContentPanel.SetActive(false);
        }
    }
}
