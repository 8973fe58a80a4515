using System;

namespace Syrevia.CoUp
{
    // Tượng: hai bước chéo, mắt (ô giữa) trống, không qua sông
    public class Tinh : QuanCo
    {
        public override bool IsCanMove(int cot, int hang)
        {
            // The bottom side may not pass row 4 and the top side may not go below row 5, unless
            // flipped in Cờ úp.
            if (Math.Abs(cot - Cot) != 2 || Math.Abs(hang - Hang) != 2 || (BenDuoi ? hang > 4 : hang < 5) && !DaLatCoUp)
            {
                return false;
            }
            // The eye is the midpoint. For example, moving from (2,0) to (4,2) needs (3,1) empty.
            return DuocDen(cot, hang) && Trong((cot + Cot) / 2, (hang + Hang) / 2);
        }
    }
}
