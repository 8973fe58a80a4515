using System.Collections;
using UnityEngine;

namespace Syrevia.TLMN
{
    [RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider2D))]
    public class Card : MonoBehaviour
    {
        public SpriteRenderer Border;
        public CardState cardState = CardState.NO_NEED;
        public bool inUser = false;

        private Coroutine _coroutine;

        // Mã quân bài 9..60: giá trị = ceil(id/4) từ 3 đến 15 (2 = heo)
        public int cardNumber
        {
            set
            {
                GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/Cards/" + value);
            }
        }

        public int orderInLayer
        {
            set
            {
                // The sprite takes the even slot and the border the odd slot just above it. For
                // example, order 3 gives sprite 6 and border 7, so a card's border never sits over
                // the next card.
                GetComponent<SpriteRenderer>().sortingOrder = value * 2;
                Border.sortingOrder = value * 2 + 1;
            }
        }

        public bool wasSelected { get; set; }

        // Chọn hoặc bỏ chọn quân bài trên tay
        private void OnMouseDown()
        {
            ChatManager _cm = GameObject.FindGameObjectWithTag("ChatManager").GetComponent<ChatManager>();
            // Taps are ignored while the chat panel is open or the card is not in the local hand.
            if (_cm._panelContent.activeSelf || !inUser)
            {
                return;
            }
            wasSelected = !wasSelected;
            // Bàn Tiến lên hay bàn Sâm: GameManager của bàn xếp lại bài trên tay
            GameObject.FindGameObjectWithTag("GameManager").SendMessage("MoveUserCardToPos", 0);
        }

        /// <summary>
        /// Di chuyển Card đến vị trí mới
        /// </summary>
        /// <param name="newPos">Vị trí mới</param>
        /// <param name="newScale">Kích thước mới</param>
        /// <param name="isDestroy">Hủy Card khi đến nơi</param>
        public void MoveCard(Vector3 newPos, Vector3 newScale, bool isDestroy)
        {
            // Stops the running move so two coroutines never fight over the same transform.
            if (_coroutine != null) StopCoroutine(_coroutine);

            _coroutine = StartCoroutine(moveCard(newPos, newScale, isDestroy));
        }

        IEnumerator moveCard(Vector3 newPos, Vector3 newScale, bool isDestroy)
        {
            float timeSinceStarted = 0f;

            while (true)
            {
                timeSinceStarted += Time.deltaTime;

                // The blend factor grows with elapsed time and starts from the current position
                // each frame, so the motion eases out. Once the factor reaches 1, Lerp returns
                // newPos exactly and the loop ends, about one second at most.
                transform.position = Vector3.Lerp(transform.position, newPos, timeSinceStarted);
                transform.localScale = Vector3.Lerp(transform.localScale, newScale, timeSinceStarted);

                if (transform.position == newPos)
                {
                    if (isDestroy)
                    {
                        // Deactivated first so the card vanishes this frame, because Destroy only
                        // takes effect at the end of the frame.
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
