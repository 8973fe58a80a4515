/*
 * Static lookup tables: action and hand labels indexed from 1 with an empty slot 0, plus bet
 * button rates.
 */
namespace Syrevia.Lieng
{
    public class Constants
    {
        public static string[] TEN_ACTION = new string[] { string.Empty, "Úp bỏ", "Theo", "Tố", "Chơi tới bến" };
        public static string[] TEN_PAIR = new string[] { string.Empty, "Ảnh", "Liêng", "Liêng đồng chất", "Sáp" };
        public static int[] BET_BUTTON_RATE = new int[] { 1, 2, 3, 4, 5, 10, 15, 20 };
    }
}
