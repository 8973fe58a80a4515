using System;

namespace Syrevia.CoUp
{
    // Sĩ: một bước chéo trong cung
    public class Sy : QuanCo
    {
        public override bool IsCanMove(int cot, int hang)
        {
            // DaLatCoUp lifts only the palace limit; the single diagonal step still applies.
            return Math.Abs(cot - Cot) == 1 && Math.Abs(hang - Hang) == 1 && (TrongCung(cot, hang) || DaLatCoUp) && DuocDen(cot, hang);
        }
    }
}
