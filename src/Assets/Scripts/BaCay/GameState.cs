namespace Syrevia.BaCay
{
    // Thứ tự theo diễn biến ván; CHO_THEM_NGUOI là mặc định vì Update chỉ đếm giờ khi đặt cược hoặc so bài
    public enum GameState
    {
        /// <summary>
        /// Members take the values 0 to 5 in this order, so reordering changes any int cast.
        /// </summary>
        CHO_THEM_NGUOI,
        CHO_CHOI,
        DAT_CUOC,
        BOC_CAI,
        SO_BAI,
        KET_THUC
    }
}
