/*
 * Tạ Lả seat: it keeps the turn order number, the cards in hand, thrown, eaten and laid down as
 * phỏm, and the candidate hand arrangements. ClearGameInfo resets the per-hand lists when a seat
 * is assigned or vacated. SetFlipCardHighLight maps laid-down card IDs to the GameManager's card
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevia.TaLa
{
    public class Player : BasePlayer
    {
        public Image progressTimer;
        public GameObject[] EatCardBackground;
        /// <summary>
        /// Leave sets this to -1 for an empty seat.
        /// </summary>
        public int NoPlayer = 0;
        public List<int> CardInHand = new List<int>();
        public List<int> CardThrow = new List<int>();
        public List<int> CardEat = new List<int>();
        public List<List<int>> CardFlip = new List<List<int>>();
        /// <summary>
        /// ClearGameInfo does not reset this list.
        /// </summary>
        public List<CardSort> _listCardSort = new List<CardSort>();

        public void SetPlayerExtraInfo(int noPlayer)
        {
            NoPlayer = noPlayer;
            ClearGameInfo();
        }

        public void ClearGameInfo()
        {
            // The lists are replaced with new ones rather than emptied, so code still holding the
            // old lists keeps their old contents.
            CardInHand = new List<int>();
            CardThrow = new List<int>();
            CardEat = new List<int>();
            CardFlip = new List<List<int>>();
            progressTimer.fillAmount = 0;
        }

        public override void Leave()
        {
            NoPlayer = -1;
            ClearGameInfo();
            base.Leave();
        }

        // Làm nổi hoặc trả lại màu các lá của phỏm đã hạ khi kéo bài gửi vào
        public void SetFlipCardHighLight(int phomIndex, bool isHighLight)
        {
            GameManager _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            for (int i = 0; i < CardFlip[phomIndex].Count; i++)
            {
                // Card IDs start at 1, so ID 1 maps to _cards[0]. phomIndex must be within the
                // range of CardFlip.
                _gameManager._cards[CardFlip[phomIndex][i] - 1].GetComponent<Card>().SetHighlight(isHighLight);
            }
        }
    }
}
