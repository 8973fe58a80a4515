/*
 * Drives one seat's display at the BaCay table: the lamChuong and Ga markers, the seat's running
 * bet with an animated amount and a coin sprite, three card slots, a pop-in action label, and two
 * per-seat bet buttons. SetPlayerExtraInfo pushes a whole seat state into these properties. It
 * reads the GameManager, found by tag, to decide which buttons this seat offers to the local
 * player. ClearGameInfo and Leave reset the seat.
 */
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities.Data;
using Scripts.Network;
using Sfs2X.Requests;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Syrevia.BaCay
{
    public class Player : BasePlayer
    {
		/// <summary>
		/// -1 means no bet is shown; any negative value hides the TotalBet display.
		/// </summary>
		private double _totalBet = -1;

		public Image lamChuong;

		public Image Ga;

		public GameObject TotalBet;

		private Text _txtTotalBet;

		private Image _imgTotalBet;

		public Button btnCuocBien;

		public Button btnKeCua;

		public Card[] cardsArray;

		public Text txtAction;

        public int NoPlayer;

        public double betCash;

		private bool _isChuong;

        private Coroutine avatarCoroutine;

		/// <summary>
		/// A negative value hides the display and is stored without animation. Otherwise the text
		/// counts from the old stored value to the new one, because the arguments are read before
		/// _totalBet is overwritten. The coin sprite is then chosen from the bet's ratio to
		/// GameManager.GameCash, e.g. 5000 against 1000 gives 5.
		/// </summary>
		public double totalBet
		{
			get
			{
				return this._totalBet;
			}
			set
			{
				if (value < 0.0)
				{
					this.TotalBet.SetActive(false);
					this._totalBet = value;
					return;
				}
				this.TotalBet.SetActive(true);
				base.StartCoroutine(Commons.CurrencyChange(this._txtTotalBet, this._totalBet, value, 1f, true));
				this._totalBet = value;
				GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
				double gameCash = gameManager.GameCash;
				double coinRatio = this._totalBet / gameCash;
				this._imgTotalBet.sprite = Commons.GetCoinSprite(coinRatio);
			}
		}

		/// <summary>
		/// Write-only; each assignment starts a new _showAction coroutine.
		/// </summary>
		public string Action
        {
            set {
                base.StartCoroutine(this._showAction(value));
            }
        }

        public bool isChuong
        {
			get { return _isChuong; }
			set
            {
				_isChuong = value;
				this.lamChuong.gameObject.SetActive(value);
			}
		}

		public bool vaoGa
		{
			set { this.Ga.gameObject.SetActive(value); }
		}


        /// <summary>
        /// Caches TotalBet's first child as the amount text and its second as the coin image.
        /// totalBet needs both, so it must not be set before Awake has run.
        /// </summary>
        void Awake()
		{
			this._txtTotalBet = this.TotalBet.transform.GetChild(0).GetComponent<Text>();
			this._imgTotalBet = this.TotalBet.transform.GetChild(1).GetComponent<Image>();
		}

		public void SetPlayerExtraInfo(int noPlayer, bool isLamChuong, bool isVaoGa, double totalBet, double betCash, List<int> cardList, bool isCuocBien)
		{
			this.NoPlayer = noPlayer;
			this.isChuong = isLamChuong;
			this.vaoGa = isVaoGa;
			this.totalBet = totalBet;
			this.betCash = betCash;
			// Always fills exactly three slots: a list of two leaves slot 2 at -1, and entries
			// beyond the third are ignored.
			for (int i = 0; i < 3; i++)
			{
				if (i < cardList.Count)
				{
					this.cardsArray[i].cardNumber = cardList[i];
				}
				else
				{
					this.cardsArray[i].cardNumber = -1;
				}
			}
            GameManager gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
			// Seats without bet buttons stop here, so btnKeCua is left as it was.
			if (this.btnCuocBien == null)
			{
				return;
			}
			// Both buttons are hidden on the local player's own seat and on the lamChuong seat.
			// They are also hidden outside the DAT_CUOC state, or when gm._noPlayer exceeds
			// gm._totalPlayer.
			if (gm._noPlayer == noPlayer || gm._noPlayerChuong == noPlayer || gm._gameState != GameState.DAT_CUOC || gm._noPlayer > gm._totalPlayer)
			{
				this.btnCuocBien.gameObject.SetActive(false);
				this.btnKeCua.gameObject.SetActive(false);
				return;
			}
			// When the local player holds the lamChuong seat, no seat offers the buttons.
			if (gm._noPlayer == gm._noPlayerChuong)
			{
				this.btnCuocBien.gameObject.SetActive(false);
				this.btnKeCua.gameObject.SetActive(false);
				return;
			}
			if (!isCuocBien)
			{
				this.btnCuocBien.gameObject.SetActive(true);
				// Listeners are cleared first so repeated calls don't stack handlers; the delegate
				// captures this seat's noPlayer.
				this.btnCuocBien.onClick.RemoveAllListeners();
				this.btnCuocBien.onClick.AddListener(delegate()
				{
					gm.ActiveBetButton("CUOC_BIEN", noPlayer);
				});
			}
			else
			{
				this.btnCuocBien.gameObject.SetActive(false);
			}
			// KE_CUA stays offered even after CUOC_BIEN has been placed on this seat.
			this.btnKeCua.gameObject.SetActive(true);
			this.btnKeCua.onClick.RemoveAllListeners();
			this.btnKeCua.onClick.AddListener(delegate()
			{
				gm.ActiveBetButton("KE_CUA", noPlayer);
			});
		}

        /// <summary>
        /// Sets the label text directly, so there is no animation; setting totalBet to -1 hides the
        /// bet display.
        /// </summary>
        public void ClearGameInfo()
		{
            for (int i = 0; i < 3; i++)
            {
                this.cardsArray[i].cardNumber = -1;
            }
            this.totalBet = -1;
            this.txtAction.text = string.Empty;

			if (this.btnCuocBien == null) return;

			this.btnCuocBien.gameObject.SetActive(false);
			this.btnKeCua.gameObject.SetActive(false);
        }

        public override void Leave()
        {
            this.ClearGameInfo();
            base.Leave();
        }

        /// <summary>
        /// Grows the label horizontally from zero to full width over 0.5 s, e.g. at 0.1 s per frame
        /// it reaches full size on the fifth frame. The fraction is clamped to 1, so scale.x lands
        /// exactly on 1 and the loop ends. The colour comes from the first matching substring in
        /// the order tested, with yellow as the fallback. An empty message only clears the label.
        /// </summary>
        private IEnumerator _showAction(string msg)
        {
			this.txtAction.text = msg;
            if (msg == string.Empty)
                yield break;

            float timeShow = 0.5f;
            float timeCount = 0;
            this.txtAction.transform.localScale = new Vector3(0, 1);
            while(true) {
                timeCount += Time.deltaTime;
                float fracJourney = timeCount / timeShow;

                if (fracJourney > 1) fracJourney = 1;

                this.txtAction.transform.localScale = Vector3.Lerp(new Vector3(0, 1), Vector3.one, fracJourney);

                Color color = new Color();
                if (msg.Contains("Úp bỏ"))
                    color = Color.white;
                else if (msg.Contains("Theo"))
                    color = Color.green;
                else if (msg.Contains("điểm"))
                    color = new Color32(220, 249, 94, 255);
                else
                    color = Color.yellow;


				this.txtAction.color = color;
                if (this.txtAction.transform.localScale.x == 1)
                    yield break;

                yield return null;
            }
        }

    }
}
