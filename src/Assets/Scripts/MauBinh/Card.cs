using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Syrevia.MauBinh
{
    [RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider2D))]
    public class Card : MonoBehaviour {
        public SpriteRenderer Border;   // viền: lá bài đang được chọn để đổi chỗ
        private int _cardNumber;
        private bool _inUser;
        private Coroutine _coroutine;

        // Mã quân bài 5..56: giá trị = ceil(id/4) từ 2 đến 14 (át), chất = id % 4 (0 bích, 1 rô, 2 cơ, 3 lá)
        public int cardNumber {
            get { return _cardNumber; }
            set {
                _cardNumber = value;
                // The sprite is loaded by card number, so Resources/Sprites/MauBinh needs one
                // sprite named after each card number in use.
                GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/MauBinh/" + value);
            }
        }

        // Lá bài trên tay mình, chưa được chọn
        public bool inUser {
            set {
                _inUser = value;
                // Clearing the border drops any selection left over from an earlier hand.
                Border.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The card gets an even order and its border the next odd one, so a border sits over its
        /// own card and under the next card. Slot 3 draws at 6 with its border at 7, and slot 4
        /// draws at 8.
        /// </summary>
        public int orderInLayer {
            set {
                GetComponent<SpriteRenderer>().sortingOrder = value * 2;
                Border.sortingOrder = value * 2 + 1;
            }
        }

        // Chạm một lá trên tay để chọn, chạm lá thứ hai để đổi chỗ hai lá; chạm lại lá đã chọn để bỏ chọn
        private void OnMouseDown() {
            ChatManager _cm = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            // Taps are ignored while the chat panel is open, for cards not in the local hand,
            // outside the BAT_DAU phase, and after the player has confirmed.
            if (_cm._panelContent.activeSelf || !_inUser || _gameManager._gameState != GameState.BAT_DAU || _gameManager._players[0].IsConfirm)
                return;
            List<int> hand = _gameManager._cardInHand;
            // A selection exists only as an active border. This finds the hand position of the
            // bordered card, or -1 if none is bordered.
            int selected = hand.FindIndex(c => _gameManager._cards[c - _gameManager.deltaValue].GetComponent<Card>().Border.gameObject.activeSelf);
            if (selected < 0) {
                Border.gameObject.SetActive(true);
                return;
            }
            _gameManager._cards[hand[selected] - _gameManager.deltaValue].GetComponent<Card>().Border.gameObject.SetActive(false);
            int index = hand.IndexOf(_cardNumber);
            // Tapping the already selected card just deselects it.
            if (index == selected)
                return;
            // Swaps the two cards' positions in the hand, then relays the hand out and refreshes
            // the chi names.
            hand[index] = hand[selected];
            hand[selected] = _cardNumber;
            _gameManager.MoveUserCardToPos();
            _gameManager.HienTen3Chi();
        }

        /// <summary>
        /// Di chuyển Card đến vị trí mới
        /// </summary>
        /// <param name="newPos">Vị trí mới</param>
        /// <param name="newScale">Kích thước mới</param>
        /// <param name="isDestroy">Hủy Card khi đến nơi</param>
        public void MoveCard(Vector3 newPos, Vector3 newScale, bool isDestroy) {
            // Stopping the previous move keeps two coroutines from pulling the card toward
            // different targets.
            if (_coroutine != null) StopCoroutine(_coroutine);
            _coroutine = StartCoroutine(moveCard(newPos, newScale, isDestroy));
        }

        IEnumerator moveCard(Vector3 newPos, Vector3 newScale, bool isDestroy) {
            float timeSinceStarted = 0f;
            while (true) {
                timeSinceStarted += Time.deltaTime;
                // t grows with elapsed time and Lerp clamps it at 1, so within about one second
                // the position equals newPos exactly and the loop ends.
                transform.position = Vector3.Lerp(transform.position, newPos, timeSinceStarted);
                transform.localScale = Vector3.Lerp(transform.localScale, newScale, timeSinceStarted);
                if (transform.position == newPos) {
                    if (isDestroy) {
                        // Deactivated first so the card stops drawing and taking taps in the frame
                        // before Destroy takes effect.
                        gameObject.SetActive(false);
                        Destroy(gameObject);
                    }
                    yield break;
                }
                yield return null;
            }
        }
    }
}
