/*
 * Checks moves for a piece that travels any distance along its row or column on a board with
 * columns 0 to 8 and rows 0 to 9. It reads occupancy from the shared BanCo.ViTri grid and the
 * qTuong positions of BanCo.PheDo and BanCo.PheDen. IsCanMove first checks the bounds, then checks
 * that the path is clear and that the target is not held by the same Phe. Finally it refuses a
 * move that would leave the two qTuong facing on an empty column.
 */
namespace Syrevia.CoUp
{
    public class Xe : QuanCo
    {
        public Xe()
            : base()
        {

        }

        public override bool IsCanMove(int cot, int hang)
        {
            if (hang < 0 || hang > 9 || cot < 0 || cot > 8)
            {
                return false;
            }
            // A target that differs in both row and column is rejected here, so each branch below
            // handles one straight line.
            if (hang == this.Hang || cot == this.Cot)// cung cot
            {
            }
            else
            {
                return false;
            }
            if (hang == this.Hang && cot < 9 && cot >= 0)// neu  hang 
            {
                if (cot > this.Cot)
                {
                    // Only the squares strictly between are scanned: moving from column 2 to
                    // column 6 checks columns 3, 4 and 5, and the target is judged separately
                    // below.
                    for (int col = this.Cot + 1; col < cot; col++)
                    {
                        if (BanCo.ViTri[col, hang].TenQuanCo != eKieuCo.ko_Co)
                        {
                            return false;
                        }
                    }
                }
                if (cot < this.Cot)
                {
                    for (int col = cot + 1; col <= this.Cot - 1; col++)
                    {
                        if (BanCo.ViTri[col, hang].TenQuanCo != eKieuCo.ko_Co)
                        {
                            return false;
                        }
                    }
                }
                // An occupied target is allowed only when its Phe differs, so the move may end on
                // an opposing piece.
                if (BanCo.ViTri[cot, hang].TenQuanCo != eKieuCo.ko_Co)
                {
                    if (BanCo.ViTri[cot, hang].Phe == this.Phe)
                    {
                        return false;
                    }
                }
            }

            if (cot == this.Cot && hang < 10 && hang >= 0)
            {
                if (hang > this.Hang)
                {
                    for (int row = this.Hang + 1; row < hang; row++)
                    {
                        if (BanCo.ViTri[cot, row].TenQuanCo != eKieuCo.ko_Co)
                        {
                            return false;
                        }
                    }
                }
                if (hang < this.Hang)
                {
                    for (int row = hang + 1; row <= this.Hang - 1; row++)
                    {
                        if (BanCo.ViTri[cot, row].TenQuanCo != eKieuCo.ko_Co)
                        {
                            return false;
                        }
                    }
                }
                if (BanCo.ViTri[cot, hang].TenQuanCo != eKieuCo.ko_Co)
                {
                    if (BanCo.ViTri[cot, hang].Phe == this.Phe)
                    {
                        return false;
                    }
                }
            }
            //- đầu thẳng hai tướng ở giữa có ít nhất 1 quân cờ
            if (BanCo.PheDo.qTuong.Cot == BanCo.PheDen.qTuong.Cot && this.Cot == BanCo.PheDo.qTuong.Cot)
            {
                bool coQuanChan = false;
                // Only a move off the shared column can expose the two qTuong, because a move
                // along the column keeps this piece on it.
                if (cot != this.Cot)
                {
                    int hangMin = BanCo.PheDo.qTuong.Hang;
                    int hangMax = BanCo.PheDen.qTuong.Hang;
                    if (hangMin > hangMax)
                    {
                        hangMin = hangMax;
                        hangMax = BanCo.PheDo.qTuong.Hang;
                    }
                    for (int row = hangMin + 1; row < hangMax; row++)
                    {
                        // This piece's own row is skipped because this piece is the one leaving.
                        // For example, with the qTuong at rows 0 and 9, this piece at row 5 and
                        // nothing else between them, coQuanChan stays false and the move is
                        // refused.
                        if (row == this.Hang)
                        {
                            continue;
                        }
                        if (BanCo.ViTri[this.Cot, row].TenQuanCo != eKieuCo.ko_Co)
                        {
                            coQuanChan = true;
                            break;
                        }
                    }
                    if (!coQuanChan)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
