namespace Syrevia.CoUp
{
    // Thứ tự theo diễn biến ván; NONE trước khi nạp trạng thái bàn
    public enum GameState
    {
        /// <summary>
        /// Declaration order sets each value's int, so reordering changes it.
        /// </summary>
        NONE,
        CHO_THEM_NGUOI,
        CHO_CHOI,
        DANG_CHOI,
        KET_THUC
    }
}
