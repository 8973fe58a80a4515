using System;
using System.Collections.Generic;
using System.Linq;

namespace Syrevia.TaLa
{
    // Một cách xếp bài trên tay: các phỏm, các cạ (mỗi phần tử là một thứ tự của tất cả lá cạ) và bài lẻ
    public class CardSort : IComparable<CardSort>
    {
        public List<List<int>> Phom = new List<List<int>>();
        public List<List<int>> Ca = new List<List<int>>();
        public List<int> Le = new List<int>();

        // Cách xếp tốt hơn đứng sau: nhiều lá trong phỏm hơn, rồi phỏm nhiều điểm hơn (bài lẻ ít điểm hơn)
        public int CompareTo(CardSort other)
        {
            int kq = Phom.Sum(p => p.Count).CompareTo(other.Phom.Sum(p => p.Count));
            return kq != 0 ? kq : Diem().CompareTo(other.Diem());
        }

        /// <summary>
        /// Sums (c + 3) / 4, which is ceil(c / 4), over phỏm cards only: card 1 scores 1, card 5
        /// scores 2, card 52 scores 13.
        /// </summary>
        private int Diem()
        {
            return Phom.Sum(p => p.Sum(c => (c + 3) / 4));
        }
    }
}
