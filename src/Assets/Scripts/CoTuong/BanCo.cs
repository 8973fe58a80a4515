using System.Linq;
using Syrevia.CoUp;
using UnityEngine;

namespace Syrevia.CoTuong
{
    // Một ô của bàn cờ tướng: tên quân đang đứng đó, KHONG_CO khi trống
    public class OCo
    {
        /// <summary>
        /// Reads the Cờ úp cell on every access, so it always shows the piece standing there now.
        /// </summary>
        private readonly CoUp.OCo _o;

        public OCo(CoUp.OCo o)
        {
            _o = o;
        }

        public eQuanCo TenQuanCo
        {
            get { return _o.QuanCo == null ? eQuanCo.KHONG_CO : _o.QuanCo.Ten; }
        }
    }

    // Bàn cờ tướng là bàn của Cờ úp (quân, luật đi, chọn quân, gửi nước đi) với mọi quân đều lật;
    // ở đây các quân mỗi phe được xếp theo loại, thuTu đếm trong từng loại như máy chủ gửi
    public static class BanCo
    {
        // Số nước đi còn lại trước khi được xin hòa lại
        public static int moveToDrawRequest;
        /// <summary>
        /// Indexed [cot, hang]: 9 columns by 10 rows.
        /// </summary>
        public static OCo[,] ViTri;
        public static cPhe PheDo;
        public static cPhe PheDen;

        /// <summary>
        /// These forward to CoUp.BanCo, so both boards share one side, turn, selection and timer.
        /// </summary>
        public static ePhe playPhe
        {
            get { return CoUp.BanCo.playPhe; }
            set { CoUp.BanCo.playPhe = value; }
        }

        public static ePhe curPhe
        {
            get { return CoUp.BanCo.curPhe; }
            set { CoUp.BanCo.curPhe = value; }
        }

        public static QuanCo QuanCoSelected
        {
            get { return CoUp.BanCo.QuanCoSelected; }
            set { CoUp.BanCo.QuanCoSelected = value; }
        }

        public static float timePlayer
        {
            get { return CoUp.BanCo.timePlayer; }
            set { CoUp.BanCo.timePlayer = value; }
        }

        public static void Init(Transform board, Transform boardCanMove)
        {
            // The Cờ úp board comes first, because the cell wrappers and the per-type arrays below
            // read its cells and sides.
            CoUp.BanCo.Init(board, boardCanMove);
            moveToDrawRequest = 0;
            ViTri = new OCo[9, 10];
            for (int cot = 0; cot < 9; cot++)
            {
                for (int hang = 0; hang < 10; hang++)
                {
                    ViTri[cot, hang] = new OCo(CoUp.BanCo.ViTri[cot, hang]);
                }
            }
            PheDo = TheoLoai(CoUp.BanCo.PheDo);
            PheDen = TheoLoai(CoUp.BanCo.PheDen);
        }

        /// <summary>
        /// The general stays a single piece; every other type becomes its own array.
        /// </summary>
        static cPhe TheoLoai(CoUp.cPhe ph)
        {
            cPhe theoLoai = new cPhe();
            theoLoai.qTuong = ph.qTuong;
            theoLoai.qSy = Loai(ph, eQuanCo.SY);
            theoLoai.qTinh = Loai(ph, eQuanCo.TINH);
            theoLoai.qXe = Loai(ph, eQuanCo.XE);
            theoLoai.qPhao = Loai(ph, eQuanCo.PHAO);
            theoLoai.qMa = Loai(ph, eQuanCo.MA);
            theoLoai.qTot = Loai(ph, eQuanCo.TOT);
            return theoLoai;
        }

        // Các quân một loại, đánh số lại trong loại để nước đi gửi lên mang thuTu của máy chủ
        static QuanCo[] Loai(CoUp.cPhe ph, eQuanCo ten)
        {
            QuanCo[] quan = ph.qCo.Where(q => q.Ten == ten).ToArray();
            // Numbering follows the order in qCo, so two XE become thuTu 0 and 1. A thuTu past the
            // array length throws when it is used.
            for (int i = 0; i < quan.Length; i++)
            {
                quan[i].Init(ten, ph.Phe, i);
            }
            return quan;
        }

        public static void ResetCanMove()
        {
            CoUp.BanCo.ResetCanMove();
        }

        public static void SetLastMove(int fromCot, int fromHang, int toCot, int toHang)
        {
            CoUp.BanCo.SetLastMove(fromCot, fromHang, toCot, toHang);
        }

        public static void ResetBanCo()
        {
            CoUp.BanCo.ResetBanCo();
        }
    }
}
