namespace Syrevia.TLMN
{
    // Thứ tự theo diễn biến ván; DANG_CHOI không là giá trị mặc định vì Update chỉ đếm giờ khi đang chơi
    public enum GameState
    {
        CHO_THEM_NGUOI,
        CHO_CHOI,
        DANG_CHOI,
        KET_THUC
    }

    /// <summary>
    /// Values number from zero in declaration order, so inserting one shifts later values.
    /// </summary>
    public enum PairType
    {
        RAC,
        NGANG,
        DOC,
        DOI_THONG
    }

    public enum CardState
    {
        NO_NEED,
        IN_USER
    }
}
