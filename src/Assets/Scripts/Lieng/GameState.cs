namespace Syrevia.Lieng
{
    // Thứ tự theo diễn biến ván; DANG_CHOI không là giá trị mặc định vì Update chỉ đếm giờ khi đang chơi
    public enum GameState
    {
        CHO_THEM_NGUOI,
        CHO_CHOI,
        DANG_CHOI,
        KET_THUC
    }

    // Thứ tự theo Constants.TEN_ACTION
    public enum ActionType
    {
        CHUA_LAM_GI,
        UP_BO,
        THEO,
        TO,
        CHOI_TOI_BEN
    }

    // Thứ tự theo Constants.TEN_PAIR
    public enum PairType
    {
        DIEM,
        ANH,
        LIENG,
        LIENG_DONG_CHAT,
        SAP
    }
}
