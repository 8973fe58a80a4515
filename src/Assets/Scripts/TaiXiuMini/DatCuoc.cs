/*
 * Holds one bet: type, time, player name, refunded and bet amounts.
 */
namespace Syrevia.TaiXiuMini
{
    public class DatCuoc
    {
        public CuocType kieuCuoc;
        public string thoiGian;
        public string displayName;
        public double refunCash;
        public double betCash;
    }
}
