using Scripts.Network;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.XiTo
{
    public class Player : BasePlayer
    {
        /// <summary>
        /// danh sách bài của player tương ứng trên giao diện
        /// </summary>
        public Card[] cardsArray;

        /// <summary>
        /// khoản tiền đặt cược chính
        /// </summary>
        public GameObject TotalBet;
        Text _txtTotalBet;
        Image _imgTotalBet;

        /// <summary>
        /// hiển thị hành động của các player trên bàn chơi
        /// </summary>
        public Image imgAction;

        /// <summary>
        /// Timer phan tu 0 -> 1.0
        /// </summary>
        public Image progressTimer;

        /// <summary>
        /// lưu vị trí (random) bắt đầu của người chơi đó.
        /// playerNumn > 0 tính sẵn từ client  để vẽ UI
        /// playerNum <= 0 tính theo delta rồi mới vẽ, cần lấy cv [NO_PLAYER] trên gamesever
        /// khi player logout thì ta cần lấy cv [NO_PLAYER], ước tính lại các giá trị playerNum trong
        /// danh sách players theo delta mới.
        /// </summary>
        public int NoPlayer;

        /// <summary>
        /// tổng tiền đặt cược
        /// </summary>
        double _totalBet = -1;

        public double totalBet
        {
            get
            {
                return _totalBet;
            }
            set
            {
                // Any negative value hides the chip. -1 is the "no bet" value used by the field
                // default and ClearGameInfo.
                if (value < 0)
                {
                    TotalBet.SetActive(false); // ẩn
                    _totalBet = value;
                    return;
                }
                TotalBet.SetActive(true);

                // The animation counts up from the old _totalBet, so the field is updated only
                // after the coroutine starts.
                StartCoroutine(Commons.CurrencyChange(_txtTotalBet, _totalBet, value, 1f, true));

                _totalBet = value;

                var gameManager = GameObject.FindGameObjectWithTag("GameManager")
                                    .GetComponent<GameManager>();

                var gameCash = gameManager.GameCash;
                // The chip sprite is chosen by bet relative to table cash. For example, a bet of
                // 5,000 at GameCash 1,000 gives a ratio of 5.
                var coinRatio = _totalBet / gameCash;
                _imgTotalBet.sprite = Commons.GetCoinSprite(coinRatio);
            }
        }

        /// <summary>
        /// hiển thị hành động của các player trên bàn chơi
        /// </summary>
        #region Hành động của người chơi
        ActionType _actionType;

        public ActionType actionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                _actionType = value;
                // The enum value indexes TEN_ACTION, so every ActionType needs an entry there.
                StartCoroutine(_showAction(Constants.TEN_ACTION[(int)value]));
            }
        }

        /// <summary>
        /// hiển thị hành động tùy ý khác với ActionType
        /// </summary>
        public string Action
        {
            set
            {
                StartCoroutine(_showAction(value));
            }
        }
        #endregion

        void Awake()
        {
            _txtTotalBet = TotalBet.transform.GetChild(0)
                                .GetComponent<Text>();

            _imgTotalBet = TotalBet.transform.GetChild(1)
                                .GetComponent<Image>();
        }

        public void SetPlayerExtraInfo(int noPlayer, List<int> cardList, double totalBet, ActionType action)
        {
            NoPlayer = noPlayer;

            // Load List quân bài tại vị trí player hiện tại ************
            for (int i = 0, _lenMax = 5; i < _lenMax; i++)
            {
                // All 5 slots are always written. Slots past the end of cardList are set to -1, so
                // cardsArray needs at least 5 entries.
                if (i < cardList.Count)
                {
                    cardsArray[i].cardNumber = cardList[i];

                    // Only the first slot, and only for a card number above 0, is marked
                    // transparent.
                    if (i == 0 && cardList[i] > 0)
                        cardsArray[i].isTransparent = true;
                }
                else
                {
                    cardsArray[i].cardNumber = -1;
                }
            }

            this.totalBet = totalBet;
            actionType = action;
        }

        public void ClearGameInfo()
        {
            // Clear danh sách quân bài tại vị trí player hiện tại 
            for (int i = 0; i < 5; i++)
            {
                cardsArray[i].cardNumber = -1;
            }

            /// clear TimeCounter
            progressTimer.fillAmount = 0;

            totalBet = -1; /// invisibled totalbet
        }

        public override void Leave()
        {
            NoPlayer = -1; // cần set về trạng thái chưa xác định, để userVariableUpdate update mới

            ClearGameInfo();

            base.Leave();
        }

        #region Show Player dong action
        /// <summary>
        /// Say action A is shown at 0s and B at 1s. A's timer ends at 2s, sees a newer count and
        /// leaves B up until 3s.
        /// </summary>
        int _actionShown; // lần hiển thị mới nhất: chỉ lần đó được ẩn hành động

        IEnumerator _showAction(string msg)
        {
            // An empty message neither shows the panel nor bumps the counter.
            if (msg.Length == 0)
                yield break;

            int shown = ++_actionShown;
            imgAction.gameObject.SetActive(true);
            var txt = imgAction.GetComponentInChildren<Text>();
            txt.text = msg;
            txt.color = new Color32(255, 255, 255, 255);
            imgAction.GetComponentInChildren<Outline>().effectColor = new Color32(178, 71, 0, 255);
            yield return new WaitForSeconds(2);
            if (shown == _actionShown)
                imgAction.gameObject.SetActive(false);
        }
        #endregion

    }
}
