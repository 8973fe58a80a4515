using System;
using UnityEngine;

namespace Syrevia.CoUp
{
    // Tướng: một bước ngang hoặc dọc trong cung (cột 3..5, ba hàng cuối của phe mình)
    public class Tuong : QuanCo
    {
        private bool _isEatThreaten;

        // Đang bị chiếu: quân tướng tô đỏ
        public bool IsEatThreaten
        {
            get { return _isEatThreaten; }
            set
            {
                _isEatThreaten = value;
                // The red tint also replaces any other tint on the image.
                imgQuanCo.color = value ? Color.red : Color.white;
            }
        }

        public override bool IsCanMove(int cot, int hang)
        {
            // This allows exactly one orthogonal step. DuocDen also rejects a move that faces the
            // other general.
            return Math.Abs(cot - Cot) + Math.Abs(hang - Hang) == 1 && TrongCung(cot, hang) && DuocDen(cot, hang);
        }
    }
}
