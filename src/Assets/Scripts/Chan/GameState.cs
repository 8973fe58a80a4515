namespace Syrevia.Chan
{
    // Thứ tự theo diễn biến ván
    public enum GameState
    {
        WAITING,
        START,
        CARD_DISTRIBUTE,
        CARD_SORTING,
        PLAYING,
        ANIMATION,
        FINISH
    }

    // Việc người đến lượt phải làm: bốc hoặc ăn, ăn hoặc dưới quân vừa mở, chíu, đánh, ù, xướng
    public enum PLAYER_STATE
    {
        GET,
        OPEN,
        CHIU,
        TURN,
        CHO_U,
        WAIT_RESULT
    }

    public enum GAME_FINISH_TYPE
    {
        HET_NOC
    }

    // Quân bài: CardId / 4 (mỗi quân có 4 lá)
    public enum CARD_NAME
    {
        /// <summary>
        /// The 25 names times 4 copies cover card ids 0 to 99, so ids 0 to 3 are CHI_VAWN.
        /// </summary>
        CHI_VAWN,
        NHI_VAWN, NHI_VAJN, NHI_SACH,
        TAM_VAWN, TAM_VAJN, TAM_SACH,
        TU_VAWN, TU_VAJN, TU_SACH,
        NGU_VAWN, NGU_VAJN, NGU_SACH,
        LUC_VAWN, LUC_VAJN, LUC_SACH,
        THAT_VAWN, THAT_VAJN, THAT_SACH,
        BAT_VAWN, BAT_VAJN, BAT_SACH,
        CUU_VAWN, CUU_VAJN, CUU_SACH
    }

    /// <summary>
    /// One history entry holds a card id and what happened to it; TURN is the only kind.
    /// </summary>
    public class CardHistory
    {
        public enum HISTORY
        {
            TURN
        }

        public int CardId;
        public HISTORY Kind;

        public CardHistory(int cardId, HISTORY kind)
        {
            CardId = cardId;
            Kind = kind;
        }
    }
}
