namespace Syrevia.XocDia
{
    // CHUA_CHOI: giữa hai ván, nhận làm cái; DANG_CHOI: đang đặt cược
    public enum GameState
    {
        /// <summary>
        /// Listed first, so it is the default value of a GameState.
        /// </summary>
        CHUA_CHOI,
        DANG_CHOI
    }
}
