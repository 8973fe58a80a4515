using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.XiTo
{
    // Quân bài trên bàn: -1 ẩn, 0 úp, > 0 ngửa. Mã quân bài: giá trị = ceil(n/4) (14 là át), chất = n % 4
    [RequireComponent(typeof(Image))]
    public class Card : MonoBehaviour
    {
        private int _cardNumber = -1;

        public int cardNumber
        {
            get { return _cardNumber; }
            set
            {
                _cardNumber = value;
                gameObject.SetActive(value >= 0);
                GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Cards/" + (value > 0 ? value.ToString() : "back"));
                isTransparent = false;
            }
        }

        // Lá tẩy của mình: mờ đi để phân biệt với các lá ngửa
        public bool isTransparent
        {
            set
            {
                GetComponent<Image>().color = new Color(1f, 1f, 1f, value ? 0.5f : 1f);
            }
        }

        // Chia bài: bay từ cọc bài về chỗ của nó
        public void MoveCard()
        {
            Vector3 newPosition = transform.position;
            transform.localScale = new Vector3(0.2f, 0.2f);
            transform.position = GameObject.FindGameObjectWithTag("Stilt").transform.position;
            StartCoroutine(Commons.MoveObjectToPos(gameObject, newPosition, Vector3.one, 0.5f));
        }
    }
}
