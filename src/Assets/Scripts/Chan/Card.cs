using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.Chan
{
    // Lá bài Chắn: CardId 0..99, mỗi quân (CARD_NAME) có 4 lá liền nhau
    public class Card : MonoBehaviour
    {
        public Image ProgressTimer;

        public int CardId { get; set; }

        public bool CanSelect { get; set; }

        private bool _wasSelected;
        public bool WasSelected
        {
            get { return _wasSelected; }
            set
            {
                _wasSelected = value;
                GetComponent<SpriteRenderer>().color = value ? new Color32(255, 190, 190, 255) : Color.white;
            }
        }

        public CARD_NAME GetName
        {
            // Four consecutive ids share a name, so ids 12 to 15 give name index 3.
            get { return (CARD_NAME)(CardId / 4); }
        }

        // Số của quân, không kể văn, vạn, sách (chi chi là nhất)
        public int CardValue
        {
            // Name index 0 gives 1, and each later group of three shares a number: indexes 1 to 3
            // give 2, and 4 to 6 give 3.
            get { return GetName == CARD_NAME.CHI_VAWN ? 1 : ((int)GetName - 1) / 3 + 2; }
        }

        // MouseClickCard: chọn hoặc bỏ chọn lá trên tay, mỗi lần một lá
        private void MouseDown()
        {
            if (!CanSelect) return;
            // Read before the siblings are cleared, because this card is among them.
            bool select = !_wasSelected;
            foreach (Card card in transform.parent.GetComponentsInChildren<Card>())
            {
                if (card._wasSelected) card.WasSelected = false;
            }
            WasSelected = select;
        }
    }
}
