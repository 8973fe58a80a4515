/*
 * Shows one playing card chosen by an integer and lets the player reveal it, either with an
 * animated flip or by dragging the back away from the face. Setting cardNumber hides the card for
 * negative values or loads the face sprites through _loadCard. The _isFlip flag, shared by the
 * setter, Flip, Update and MouseUp, blocks further input and a repeat flip once the card is shown.
 * Update turns mouse presses on the back into MouseDown, MouseDrag and MouseUp calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Lieng
{
    public class Card : MonoBehaviour
    {
        private bool isDraging;
        private Vector3 screenPoint;
        private Vector3 offset;
        private Vector3 curScreenPoint;
        private Vector3 curPosition;
        /// <summary>
        /// Full size for the face and the back; every flip, drag reveal and move scales toward it.
        /// </summary>
        private Vector3 cardScale = Vector3.one;

        public Transform cardFront;
        public Transform cardBack;

        private int _cardNumber;
        public bool _isFlip = false;

        /// <summary>
        /// Negative values deactivate the card. Other values activate it and rebuild the face only
        /// when the number changes; that early return also skips resetting _isFlip. _cardNumber
        /// starts at 0, so a first assignment of 0 loads no sprites.
        /// </summary>
        public int cardNumber
        {
            get { return _cardNumber; }
            set
            {
                if (value < 0)
                {
                    this.gameObject.SetActive(false);
                    _cardNumber = value;
                }
                else
                {
                    this.gameObject.SetActive(true);
                    if (_cardNumber == value)
                    {
                        return;
                    }

                    cardBack.localScale = cardScale;
                    cardFront.localScale = cardScale;
                    _cardNumber = value;
                    this._loadCard();
                }
                this._isFlip = false;
            }
        }

        /// <summary>
        /// Sets alpha 0.5 on whichever side is visible and collapses the other side to zero width.
        /// Values above 0 count as face up. Setting false restores full alpha on both sides but
        /// leaves their scales as they are.
        /// </summary>
        public bool isTransparent
        {
            set
            {
                Color newColor = Color.white;
                if (value)
                {
                    newColor.a = 0.5f;
                    if (cardNumber > 0)
                    {
                        cardBack.localScale = new Vector3(0, cardScale.y);
                        for (int i = 0; i < 4; i++)
                        {
                            cardFront.GetChild(i).GetComponent<Image>().color = newColor;
                        }
                    }
                    else
                    {
                        cardBack.GetComponent<Image>().color = newColor;
                        cardFront.localScale = new Vector3(0, cardScale.y);
                    }
                }
                else
                {
                    newColor.a = 1f;
                    cardBack.GetComponent<Image>().color = newColor;
                    for (int i = 0; i < 4; i++)
                    {
                        cardFront.GetChild(i).GetComponent<Image>().color = newColor;
                    }
                }
            }
        }

        /// <summary>
        /// Starts the card at one fifth size on the object tagged Stilt, then animates it back to
        /// its own position and full scale over 0.5 s.
        /// </summary>
        public void MoveCard()
        {
            Vector3 newPosition = this.transform.position;
            this.transform.localScale = new Vector3(0.2f, 0.2f);
            var stilt = GameObject.FindGameObjectWithTag("Stilt").GetComponent<RectTransform>();

            this.transform.position = stilt.position;
            StartCoroutine(Commons.MoveObjectToPos(this.gameObject, newPosition, cardScale, 0.5f));
        }

        public void Flip()
        {
            // Snaps the back onto the face first, since a drag may have moved it.
            if (this._isFlip) return;

            cardBack.position = cardFront.position;

            _isFlip = true;
            StartCoroutine(_flip());
        }

        /// <summary>
        /// Narrows the back to zero width and then widens the face to full width. timeCount grows
        /// at twice real time against timeOpen 0.5, so each half takes 0.25 s. Clamping fracJourney
        /// to 1 makes Lerp return the exact endpoint, so the equality checks that end each loop are
        /// met.
        /// </summary>
        IEnumerator _flip()
        {
            float timeOpen = 0.5f;
            float timeCount = 0;
            cardBack.localScale = cardScale;
            cardFront.localScale = new Vector3(0, cardScale.y);
            Vector3 newScale = new Vector3(0, cardScale.y);
            while (true)
            {
                timeCount += Time.deltaTime * 2;
                float fracJourney = timeCount / timeOpen;
                if (fracJourney > 1)
                {
                    fracJourney = 1;
                }

                cardBack.localScale = Vector3.Lerp(cardScale, newScale, fracJourney);
                if (cardBack.localScale.x == 0)
                {
                    break;
                }

                yield return null;
            }
            timeCount = 0;
            while (true)
            {
                timeCount += Time.deltaTime * 2;
                float fracJourney = timeCount / timeOpen;
                if (fracJourney > 1)
                {
                    fracJourney = 1;
                }

                cardFront.localScale = Vector3.Lerp(newScale, cardScale, fracJourney);
                if (cardFront.localScale.x == cardScale.x)
                {
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Maps the number to sprite names. The remainder mod 4 picks the suit and colour, and the
        /// rounded-up quarter gives the rank, with 13 taken off above 13. For example, 5 gives
        /// remainder 1 (bich, den) and rank ceil(1.25) = 2, so the face is 2den. 52 gives remainder
        /// 0 (ro, do) and rank 13, so the face is kdo.
        /// </summary>
        private void _loadCard()
        {
            var chatIndex = cardNumber % 4;
            string sChat = string.Empty;
            string mau = string.Empty;
            switch (chatIndex)
            {
                case 0:
                    sChat = "ro";
                    mau = "do";
                    break;
                case 1:
                    sChat = "bich";
                    mau = "den";
                    break;
                case 2:
                    sChat = "tep";
                    mau = "den";
                    break;
                case 3:
                    sChat = "co";
                    mau = "do";
                    break;
            }

            int giaTri = (int) Math.Ceiling(cardNumber/4.0);
            if (giaTri > 13)
            {
                giaTri = giaTri - 13;
            }

            string sSo = string.Empty;
            switch (giaTri)
            {
                case 1:
                    sSo = string.Format("at{0}", mau);
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    sSo = string.Format("{0}{1}", giaTri, mau);
                    break;
                case 11:
                    sSo = string.Format("j{0}", mau);
                    break;
                case 12:
                    sSo = string.Format("q{0}", mau);
                    break;
                case 13:
                    sSo = string.Format("k{0}", mau);
                    break;
            }
            
            // Face children by index: 0 rank, 1 small suit, 2 large suit, 3 figure. Ranks 1 to 10
            // use the large suit and blank the figure with the one-pixel sprite; ranks 11 to 13 do
            // the reverse and use the quan-prefixed figure.
            Sprite[] objSprites = Resources.LoadAll<Sprite>(string.Format("Sprites/Cards/quanbai"));
            var so = cardFront.GetChild(0).GetComponent<Image>();
            so.sprite = objSprites.FirstOrDefault(p => p.name.Equals(sSo));
            var chat = cardFront.GetChild(1).GetComponent<Image>();
            chat.sprite = objSprites.FirstOrDefault(p => p.name.Equals(sChat + "be"));

            var to = cardFront.GetChild(2).GetComponent<Image>();
            var quan = cardFront.GetChild(3).GetComponent<Image>();
            if (giaTri < 11)
            {
                to.sprite = objSprites.FirstOrDefault(p => p.name.Equals(sChat + "to"));
                quan.sprite = Resources.Load<Sprite>(string.Format("Sprites/Background/1pixel"));
            }
            else
            {
                to.sprite = Resources.Load<Sprite>(string.Format("Sprites/Background/1pixel"));
                quan.sprite = objSprites.FirstOrDefault(p => p.name.Equals("quan" + sSo));
            }
        }

        /// <summary>
        /// Input is ignored once the card is revealed or while cardNumber is 0 or less. A drag only
        /// starts when the press lands on the back, tested against its bottom-left (index 0) and
        /// top-right (index 2) world corners.
        /// </summary>
        void Update()
        {
            if (this._isFlip || cardNumber <= 0) return;

            if (Input.GetMouseButtonDown(0))
            {
                var backRect = cardBack.GetComponent<RectTransform>();
                var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Vector3[] corners = new Vector3[4];
                backRect.GetWorldCorners(corners);
                if (pos.x >= corners[0].x && pos.x < corners[2].x && pos.y >= corners[0].y && pos.y < corners[2].y)
                {
                    MouseDown();
                }
            }
            else if (Input.GetMouseButton(0))
            {
                if (isDraging)
                {
                    MouseDrag();
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (isDraging)
                {
                    MouseUp();
                }
            }
        }

        void MouseDown()
        {
            isDraging = true;
            var inputPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Keeps the grab offset so the back does not jump to be centred on the pointer.
            offset = cardBack.transform.position - inputPos;
        }

        void MouseDrag()
        {
            var inputPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            cardBack.position = inputPos + offset;
        }

        /// <summary>
        /// The card counts as revealed once the back's centre is more than half the face's width or
        /// height away from the face. Below that the back stays where it was dropped, and another
        /// drag can continue. Once revealed, the back is hidden and snapped home, and the
        /// GameManager's flip button is disabled.
        /// </summary>
        void MouseUp()
        {
            isDraging = false;
            var width = cardFront.GetComponent<RectTransform>().rect.size.x;
            var height = cardFront.GetComponent<RectTransform>().rect.size.y;
            if (Math.Abs(cardBack.localPosition.x - cardFront.localPosition.x) > (width / 2.0f) ||
                Math.Abs(cardBack.localPosition.y - cardFront.localPosition.y) > (height / 2.0f))
            {
                _isFlip = true;
                cardBack.localScale = new Vector3(0, cardScale.y, 1);
                cardBack.position = cardFront.position;
                GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
                gameManager.DisActiveFlipCardButton();
            }

        }

    }
}
