using System;

namespace Syrevia.CoUp
{
    // Mã: một bước thẳng rồi một bước chéo (chữ nhật 1x2), bị cản khi ô sát theo hướng đi dài có quân
    public class Ma : QuanCo
    {
        public override bool IsCanMove(int cot, int hang)
        {
            int dCot = Math.Abs(cot - Cot);
            int dHang = Math.Abs(hang - Hang);
            // A sum of 3 with neither part zero leaves only the 1x2 and 2x1 shapes.
            if (dCot + dHang != 3 || dCot == 0 || dHang == 0 || !DuocDen(cot, hang))
            {
                return false;
            }
            // The blocking square is next to the start along the long leg. For example, moving
            // from (1,0) to (3,1) is blocked by (2,0).
            return dCot == 2 ? Trong((cot + Cot) / 2, Hang) : Trong(Cot, (hang + Hang) / 2);
        }
    }
}
