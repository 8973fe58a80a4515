/*
 * Display names looked up by the position of the XiTo ActionType and PairType values.
 * TEN_ACTION[0] is empty for CHUA_LAM_GI.
 */
namespace Syrevia.XiTo
{
    public class Constants
    {
        public static string[] TEN_ACTION = new string[] { string.Empty, "Úp bỏ", "Theo", "Nhường tố", "Tố", "Tố 1/4", "Tố 1/2", "Tố tất", "Tố gấp đôi" };
        public static string[] TEN_PAIR = new string[] { "Mậu thầu", "Đôi", "Thú", "Sám cô", "Sảnh", "Thùng", "Cù lũ", "Tứ quý", "Thùng phá sảnh" };
    }
}
