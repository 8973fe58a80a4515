namespace Syrevia.SamLoc
{
	// Các âm thanh của Tiến lên, thêm tiếng báo 1
	public class Audios : TLMN.Audios
	{
		/// <summary>
		/// Sound key played when a player announces one card left; see PlayerBao1.
		/// </summary>
		public static string AUDIO_BAO_1 = "bao_1";
	}
}
