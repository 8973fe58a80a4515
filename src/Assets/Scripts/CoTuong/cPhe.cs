using Syrevia.CoUp;

namespace Syrevia.CoTuong
{
    // Quân một phe theo loại; chỉ số là thuTu máy chủ gửi, đếm trong từng loại
    public class cPhe
    {
        /// <summary>
        /// One general per side, kept apart from the typed arrays.
        /// </summary>
        public Tuong qTuong;
        public QuanCo[] qSy;
        public QuanCo[] qTinh;
        public QuanCo[] qXe;
        public QuanCo[] qPhao;
        public QuanCo[] qMa;
        public QuanCo[] qTot;
    }
}
