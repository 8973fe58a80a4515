/*
 * Drives one seat's on-screen state in a card table: three card slots, a bet badge, an action
 * label, a score label and a timer fill. SetPlayerExtraInfo pushes server-style values through
 * property setters, which start coroutines that animate the labels, and ClearGameInfo or Leave
 * puts everything back to the empty state. ShowScore sorts a copy of the hand, turns card numbers
 * into rank values with Ceiling(card / 4), sorts the hand into a PairType and shows either a point
 * total or a named combination. The bet setter reads GameManager each time to size the coin
 * sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syrevia.Lieng;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Lieng
{
    public class Player : BasePlayer
    {
        public Card[] cardsArray;

        public GameObject TotalBet;
        private Text _txtTotalBet;
        private Image _imgTotalBet;

        public Image imgAction;
        public Text txtScore;
        public Image progressTimer;

        public int NoPlayer;

        private ActionType _actionType;
        /// <summary>
        /// Starts negative, so the bet badge counts as hidden until a non-negative bet arrives.
        /// </summary>
        private double _totalBet = -1;

        public double totalBet
        {
            get { return _totalBet; }
            // A negative value hides the badge and skips the animation and sprite lookup.
            // Otherwise the text animates from the old stored value, so _totalBet is overwritten
            // only after the coroutine has started. The sprite comes from the bet-to-GameCash
            // ratio, for example 500 / 100 = 5.
            set
            {
                if (value < 0)
                {
                    TotalBet.SetActive(false);
                    _totalBet = value;
                    return;
                } 
                
                TotalBet.SetActive(true);
                StartCoroutine(Commons.CurrencyChange(_txtTotalBet, _totalBet, value, 1, true));
                _totalBet = value;
                GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
                double gameCash = gameManager.GameCash;
                double soCuoc = _totalBet / gameCash;
                _imgTotalBet.sprite = Commons.GetCoinSprite(soCuoc);
            }
        }
        public ActionType actionType
        {
            get { return _actionType; }
            set
            {
                _actionType = value;
            }
        }

        public string Action
        {
            set
            {
                StartCoroutine(_showAction(value));
            }
        }

        /// <summary>
        /// Sets the transparency flag on all three card slots; cardsArray must hold at least three
        /// cards.
        /// </summary>
        public bool isUpBo
        {
            set
            {
                for (int i = 0; i < 3; i++)
                {
                    cardsArray[i].isTransparent = value;
                }
            }
        }

        /// <summary>
        /// Caches the badge's first child as its text and second child as its image. The totalBet
        /// setter uses both, so the child order under TotalBet must stay this way.
        /// </summary>
        void Awake() {
            _txtTotalBet = TotalBet.transform.GetChild(0).GetComponent<Text>();
            _imgTotalBet = TotalBet.transform.GetChild(1).GetComponent<Image>();
        }


        /// <summary>
        /// Slots beyond cardList.Count get -1, so a two-card list leaves the third slot at -1. The
        /// action label text is looked up in TEN_ACTION by the enum's integer value.
        /// </summary>
        public void SetPlayerExtraInfo(int noPlayer, List<int> cardList, double totalBet, ActionType action)
        {
            NoPlayer = noPlayer;
            for (int i = 0; i < 3; i++)
            {
                if (i < cardList.Count)
                {
                    cardsArray[i].cardNumber = cardList[i];
                }
                else
                {
                    cardsArray[i].cardNumber = -1;
                }
            }
            this.totalBet  =totalBet;
            this.actionType =action;
            Action = Constants.TEN_ACTION[(int)action];
            if (action == ActionType.UP_BO)
            {
                isUpBo = true;
            }
            else
            {
                isUpBo = false;
            }
        }

        /// <summary>
        /// Setting totalBet to -1 hides the bet badge through the setter.
        /// </summary>
        public void ClearGameInfo() {
            for (int i = 0; i < 3; i ++) {
                cardsArray[i].cardNumber = -1;
            }
            isUpBo = false;
            progressTimer.fillAmount = 0;
            totalBet = -1;
        }
        /// <summary>
        /// Clears this seat's own display before the base leave logic runs.
        /// </summary>
        public override void Leave() {
            ClearGameInfo();
            base.Leave(); 
        }

        public void ShowScore(List<int> cardInHand)
        {
            StartCoroutine(_showScore(cardInHand));
        }

        /// <summary>
        /// The label becomes visible before the empty check, and an empty message hides it again at
        /// once. Otherwise the text stretches horizontally from 0 to full width over 0.5 s and
        /// stays shown.
        /// </summary>
        IEnumerator _showAction(string msg) {
            imgAction.gameObject.SetActive(true);
            Text txtAction = imgAction.GetComponentInChildren<Text>();
            txtAction.text = msg;
            if (msg == string.Empty)
            {
                imgAction.gameObject.SetActive(false);
                yield break;
            }

            float timeShow = 0.5f;
            float timeCount = 0f;
            txtAction.transform.localScale = new Vector3(0, 1);
            while (true) {
                timeCount = timeCount + Time.deltaTime;
                float fracJourney = timeCount / timeShow;
                // Clamping makes Lerp return exactly Vector3.one, which the equality check below
                // needs to end the loop.
                if (fracJourney > 1)
                {
                    fracJourney = 1;
                }
                txtAction.transform.localScale = Vector3.Lerp(new Vector3(0, 1), Vector3.one, fracJourney);

                Color color = new Color();
                // The colour depends on which substring the message contains, checked in this
                // order, so the first match wins.
                if (msg.Contains("Úp bỏ"))
                {
                    color = Color.white;
                } else if (msg.Contains("Theo"))
                {
                    color = Color.green;
                } else if (msg.Contains("điểm"))
                {
                    color = new Color32(220, 249, 94, 255);
                }
                else
                {
                    color = Color.yellow;
                }
                txtAction.color = color;

                if (txtAction.transform.localScale.x == 1)
                {
                    yield break;
                }
                yield return null;
                
            }
        }
        /// <summary>
        /// Uses the same 0.5 s stretch as the action label. Once full width is reached, the label
        /// stays for 3 s and is then hidden.
        /// </summary>
        IEnumerator _showScore(List<int> cardInHand)
        {
            if (cardInHand == null)
            {
                yield break;
            }
            PairType pt = GetPairType(cardInHand);
            txtScore.gameObject.SetActive(true);
            switch (pt)
            {
                case PairType.DIEM:
                    txtScore.text = GetScore(cardInHand) + " điểm";
                    txtScore.color = new Color32(141, 211, 240, 255);
                    break;
                case PairType.ANH:
                    txtScore.text = Constants.TEN_PAIR[(int)pt];
                    txtScore.color = new Color32(35, 240, 37, 255);
                    break;
                case PairType.LIENG:
                    txtScore.text = Constants.TEN_PAIR[(int)pt];
                    txtScore.color = new Color32(220, 249, 94, 255);
                    break;
                case PairType.LIENG_DONG_CHAT:
                    txtScore.text = Constants.TEN_PAIR[(int)pt];
                    txtScore.color = new Color32(255, 238, 0, 255);
                    break;
                case PairType.SAP:
                    txtScore.text = Constants.TEN_PAIR[(int)pt];
                    txtScore.color = new Color32(255, 13, 13, 255);
                    break;
            }

            float timeShow = 0.5f;
            float timeCount = 0f;
            txtScore.transform.localScale = new Vector3(0, 1);
            while (true)
            {
                timeCount = timeCount + Time.deltaTime;
                float fracJourney = timeCount / timeShow;
                if (fracJourney > 1)
                {
                    fracJourney = 1;
                }
                txtScore.transform.localScale = Vector3.Lerp(new Vector3(0, 1), Vector3.one, fracJourney);

                if (txtScore.transform.localScale.x == 1)
                {
                    yield return new WaitForSeconds(3);
                    txtScore.gameObject.SetActive(false);
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Adds the rank values below 10, counts 10 to 13 as zero and counts anything above 13 as
        /// 1, then keeps the last digit. For example, cards 12, 28 and 36 give ranks 3, 7 and 9, a
        /// sum of 19 and a score of 9.
        /// </summary>
        int GetScore(List<int> cardList)
        {
            int tong = 0;
            for (int i = 0; i < cardList.Count; i++)
            {
                if (Math.Ceiling(cardList[i] / 4f) < 10)
                {
                    tong += (int)Math.Ceiling(cardList[i] / 4f);
                }
                else if (Math.Ceiling(cardList[i] / 4f) > 13)
                {
                    tong += 1;
                }
            }
            tong = tong % 10;
            return tong;
        }

        /// <summary>
        /// Indexes positions 0 to 2, so it expects a three-card hand. Sorting a copy leaves the
        /// caller's list in its order, and the tests run from strongest to weakest, so the first
        /// match decides.
        /// </summary>
        PairType GetPairType(List<int> cardList)
        {
            List<int> cards = new List<int>(cardList);
            cards.Sort();
            List<int> listSoCuaBai = GetListValue(cards);
            // In sorted order, equal first and last ranks mean all three ranks are the same.
            if (listSoCuaBai[0] == listSoCuaBai[2])
            {
                return PairType.SAP;
            }
            else if (((cards[0] + 4 == cards[1] && cards[1] + 4 == cards[2])   ||   (cards[0] + 4 == cards[1] && cards[2] - 52 + 4 == cards[0])))//nếu chênh lệch 4, theo 3 2 4
            {
                // Card numbers exactly 4 apart are the same suit at consecutive ranks. The second
                // form also accepts the wrap-around case: cards 1, 5 and 49 pass because 1+4=5 and
                // 49-52+4=1.
                return PairType.LIENG_DONG_CHAT;
            }
            else if ((listSoCuaBai[0] + 1 == listSoCuaBai[1] && listSoCuaBai[1] + 1 == listSoCuaBai[2])|| (listSoCuaBai[0] + 1 == listSoCuaBai[1] && listSoCuaBai[2] - 13 + 1 == listSoCuaBai[0]))
            {
                // Requires consecutive ranks, or the wrap where ranks 1, 2, 13 pass because
                // 13-13+1=1.
                return PairType.LIENG;
            }
            else if (listSoCuaBai[0] > 10 && listSoCuaBai[0] <= 13 && listSoCuaBai[1] > 10 && listSoCuaBai[1] <= 13 && listSoCuaBai[2] > 10 && listSoCuaBai[2] <= 13)
            {
                // All three ranks must lie in 11 to 13.
                return PairType.ANH;
            }
            return PairType.DIEM;
        }

        /// <summary>
        /// Cards 1 to 4 map to 1 and cards 49 to 52 map to 13, so each group of four consecutive
        /// numbers shares one rank.
        /// </summary>
        List<int> GetListValue(List<int> cardList)
        {
            List<int> listSoCuaBai = new List<int>();
            for (int i = 0; i < cardList.Count; i++)
            {
                int newSoCuaBai = (int)Math.Ceiling(cardList[i] / 4f);
                listSoCuaBai.Add(newSoCuaBai);
            }
            return listSoCuaBai;
        }
    }
}
