namespace Syrevia.CoUp
{
    // Pháo: đi như xe vào ô trống, ăn quân khi nhảy qua đúng một quân
    public class Phao : QuanCo
    {
        public override bool IsCanMove(int cot, int hang)
        {
            // This rejects targets that share neither row nor column, and also the piece's own
            // square.
            if (cot != Cot && hang != Hang || cot == Cot && hang == Hang || !DuocDen(cot, hang))
            {
                return false;
            }
            // DuocDen has already ruled out own pieces, so an occupied target here is an enemy and
            // needs exactly one screen.
            return SoQuanGiua(cot, hang) == (Trong(cot, hang) ? 0 : 1);
        }
    }
}
