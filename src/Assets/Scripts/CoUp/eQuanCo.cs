namespace Syrevia.CoUp
{
    // Phe của quân cờ và người chơi; KHONG_CO: người xem, ô trống hoặc ván hòa
    public enum ePhe
    {
        /// <summary>
        /// Names are used in sprite paths through LoadSprite, so renaming a value breaks loading.
        /// </summary>
        DO,
        DEN,
        KHONG_CO
    }

    // Tên quân cờ theo số máy chủ gửi; KHONG_CO: quân úp chưa biết
    public enum eQuanCo
    {
        /// <summary>
        /// Names are also used in sprite paths, and KHONG_CO selects the back sprite.
        /// </summary>
        TUONG,
        SY,
        TINH,
        XE,
        PHAO,
        MA,
        TOT,
        KHONG_CO
    }

    // Một ô trên bàn: trống, có quân úp hay quân đã lật
    public enum eKieuCo
    {
        ko_Co,
        co_Up,
        co_Lat
    }
}
