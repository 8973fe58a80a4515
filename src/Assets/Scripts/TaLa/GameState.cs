namespace Syrevia.TaLa
{
    // Thứ tự theo diễn biến ván; DANG_CHOI không là giá trị mặc định vì Update chỉ đếm giờ khi đang chơi
    public enum GameState
    {
        CHO_THEM_NGUOI,
        CHO_CHOI,
        DANG_CHOI,
        KET_THUC
    }

    // Mỗi lượt: bốc hoặc ăn bài trước, rồi đánh bài
    public enum PlayerState
    {
        THEM_BAI,
        DANH_BAI
    }

    /// <summary>
    /// Pair starts every group at KHONG_CA until its pairType is set.
    /// </summary>
    public enum PairType
    {
        KHONG_CA,
        CA_DOC,
        CA_NGANG,
        CA_GHEP
    }

    public enum CardState
    {
        NO_CARD,
        IN_USER,
        NO_NEED,
        BE_EAT
    }
}
