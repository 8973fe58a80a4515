using System;

namespace Syrevia.CoUp
{
    // Tốt: một bước về phía trước; qua sông được đi thêm một bước ngang
    public class Tot : QuanCo
    {
        public override bool IsCanMove(int cot, int hang)
        {
            // Forward is +1 row for the bottom side and -1 for the top side, so the piece never
            // moves backwards.
            int tien = BenDuoi ? 1 : -1;
            // The river lies between rows 4 and 5.
            bool quaSong = BenDuoi ? Hang > 4 : Hang < 5;
            bool buoc = cot == Cot && hang == Hang + tien || quaSong && hang == Hang && Math.Abs(cot - Cot) == 1;
            return buoc && DuocDen(cot, hang);
        }
    }
}
