namespace Syrevia.SamLoc
{
	// Thứ tự theo diễn biến ván; CHO_BAO_SAM và DANG_CHOI không là giá trị mặc định vì Update đếm giờ ở hai trạng thái này
	public enum GameState
	{
		/// <summary>
		/// Values are implicit, 0 to 4 in declaration order, so reordering renumbers every member.
		/// </summary>
		CHO_THEM_NGUOI,
		CHO_CHOI,
		CHO_BAO_SAM,
		DANG_CHOI,
		KET_THUC
	}
}
