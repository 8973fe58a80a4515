namespace Syrevia.XiTo
{
    // Thứ tự theo diễn biến ván; DANG_CHOI không là giá trị mặc định vì Update chỉ đếm giờ khi đang chơi
    public enum GameState
    {
        CHO_THEM_NGUOI,
        CHO_CHOI,
        BAT_DAU,
        DANG_CHOI,
        KET_THUC
    }

    // Thứ tự theo Constants.TEN_ACTION
    public enum ActionType
    {
        CHUA_LAM_GI,
        UP_BO,
        THEO,
        NHUONG_TO,
        TO,
        TO_14,
        TO_12,
        TO_ALL,
        TO_X2
    }

    // Thứ tự theo Constants.TEN_PAIR, từ yếu đến mạnh
    public enum PairType
    {
        MAU_THAU,
        DOI,
        THU,
        SAM_CO,
        SANH,
        THUNG,
        CU_LU,
        TU_QUY,
        THUNG_PHA_SANH
    }
}
