using System;
using System.Collections.Generic;
using System.Linq;

namespace Syrevia.MauBinh
{
    // Một chi 3 hoặc 5 lá. Hai chi so theo loại bộ, cùng loại thì so giá trị các lá theo thứ tự SapXep
    // (nhóm nhiều lá trước, lá lớn trước); sảnh A-2-3-4-5 là sảnh nhỏ nhất. Chi 3 lá so được với chi 5 lá.
    public class Chi {
        public PairType pairType;
        public List<int> cardList;

        public Chi() {
            cardList = new List<int>();
        }

        public Chi(PairType type, List<int> cards) {
            pairType = type;
            cardList = cards;
        }

        // Các lá theo thứ tự hiển thị: tứ quý, sám, đôi trước, trong nhóm lá lớn trước
        public List<int> SapXep() {
            // Cards in bigger groups come first, then higher card numbers. Value is ceil(id/4), so
            // a higher number also means a higher value. For example, 7,7,K,K,K becomes K,K,K,7,7.
            return cardList.OrderByDescending(c => cardList.Count(d => GiaTri(d) == GiaTri(c))).ThenByDescending(c => c).ToList();
        }

        private static int GiaTri(int cardNumber) {
            // Card numbers 5 to 8 give 2, and 53 to 56 give 14.
            return (int)Math.Ceiling(cardNumber / 4f);
        }

        private List<int> GiaTriSoSanh() {
            List<int> values = SapXep().Select(GiaTri).ToList();
            // In a straight holding both a 2 and an A, the ace moves to the end as 1. A-2-3-4-5
            // then compares as 5,4,3,2,1 and loses to 2-3-4-5-6 (6,5,4,3,2). Remove only runs when
            // a 2 is present.
            if ((pairType == PairType.SANH || pairType == PairType.THUNG_PHA_SANH) && values.Contains(2) && values.Remove(14)) {
                values.Add(1);
            }
            return values;
        }

        private static int SoSanh(Chi a, Chi b) {
            // Relies on PairType's declared order matching hand strength.
            if (a.pairType != b.pairType)
                return a.pairType.CompareTo(b.pairType);
            List<int> x = a.GiaTriSoSanh();
            List<int> y = b.GiaTriSoSanh();
            // Only the shorter length is compared. A 3-card chi equal to the first three values of
            // a same-type 5-card chi therefore counts as equal, and neither > nor < is true.
            for (int i = 0; i < Math.Min(x.Count, y.Count); i++) {
                if (x[i] != y[i])
                    return x[i].CompareTo(y[i]);
            }
            return 0;
        }

        /// <summary>
        /// Only &gt; and &lt; are defined, so == on Chi stays reference equality.
        /// </summary>
        public static bool operator >(Chi a, Chi b) {
            return SoSanh(a, b) > 0;
        }

        public static bool operator <(Chi a, Chi b) {
            return SoSanh(a, b) < 0;
        }
    }
}
