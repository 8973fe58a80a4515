namespace Syrevia.MauBinh
{
    // Thứ tự theo diễn biến ván
    public enum GameState
    {
        CHO_THEM_NGUOI,
        CHO_CHOI,
        BAT_DAU,
        DANG_CHOI,
        KET_THUC
    }

    // Thứ tự từ nhỏ đến lớn, trùng với tên chi trong GameManager
    public enum PairType
    {
        /// <summary>
        /// Underlying values run 0 to 8 in this order; inserting or reordering shifts them.
        /// </summary>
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
