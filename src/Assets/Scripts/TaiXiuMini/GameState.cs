namespace Syrevia.TaiXiuMini
{
    // Thứ tự theo diễn biến một phiên
    public enum GameState
    {
        /// <summary>
        /// LoadCurrentGame casts the server's gameState int to this enum, so keep this order.
        /// </summary>
        CHO_CHOI,
        DAT_CUOC,
        KET_THUC
    }

    public enum CuocType
    {
        TAI,
        XIU
    }

    public enum eGameStop
    {
        RUNNING,
        STOPED
    }
}
