using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.BaCay
{
    // Một lá bài trên bàn: mặt trước là ảnh quân bài, mặt sau là lưng bài che lên trên
    public class Card : MonoBehaviour
    {
        public Image cardFront;
        public Image cardBack;

        private int _cardNumber;

        // < 0: ẩn lá bài, 0: lá úp, > 0: mã quân bài (vẫn úp đến khi lật)
        public int cardNumber
        {
            get { return _cardNumber; }
            set
            {
                _cardNumber = value;
                this.gameObject.SetActive(value >= 0);
                if (value > 0)
                {
                    cardFront.sprite = Resources.Load<Sprite>("Sprites/Cards/" + value);
                }
                cardBack.transform.localScale = Vector3.one;
                cardFront.transform.localScale = new Vector3(0, 1);
            }
        }

        // Chia bài: lá bay từ cọc bài (stilt) về chỗ của nó
        public void MoveCard()
        {
            Vector3 newPosition = this.transform.position;
            GameManager gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            this.transform.position = gm.stilt.transform.position;
            this.transform.localScale = new Vector3(0.2f, 0.2f);
            StartCoroutine(Commons.MoveObjectToPos(this.gameObject, newPosition, Vector3.one, 0.5f));
        }

        public void Flip()
        {
            StartCoroutine(_flip());
        }

        // Lưng bài thu lại rồi mặt bài mở ra
        IEnumerator _flip()
        {
            yield return StartCoroutine(Commons.MoveObjectToPos(cardBack.gameObject, cardBack.transform.position, new Vector3(0, 1), 0.25f));
            yield return StartCoroutine(Commons.MoveObjectToPos(cardFront.gameObject, cardFront.transform.position, Vector3.one, 0.25f));
        }
    }
}
