/*
 * Holds the compile-time settings for the SFS connection: a default host, a TCP port, a default
 * zone, and a zone name for each game.
 */
namespace Syrevia.Utility
{
	public static class Config
	{
		public const string SFS_DEFAULT_HOST = "localhost";
		public const int SFS_DEFAULT_TCP_PORT = 9933;
		public const string SFS_DEFAULT_ZONE = "Syrevia";

		/// <summary>
		/// Each game zone name is the default zone name, an underscore, and the game's name.
		/// </summary>
		public const string SFS_ZONE_XOC_DIA = "Syrevia_XocDia";
		public const string SFS_ZONE_XOC_DIA_NEW = "Syrevia_XocDiaNew";
		public const string SFS_ZONE_TA_LA = "Syrevia_TaLa";
		public const string SFS_ZONE_BA_CAY = "Syrevia_BaCay";
		public const string SFS_ZONE_CHAN = "Syrevia_Chan";
		public const string SFS_ZONE_SAM_LOC = "Syrevia_SamLoc";
		public const string SFS_ZONE_TLMN = "Syrevia_TLMN";
		public const string SFS_ZONE_MAU_BINH = "Syrevia_MauBinh";
		public const string SFS_ZONE_LIENG = "Syrevia_Lieng";
		public const string SFS_ZONE_XI_TO = "Syrevia_XiTo";
		public const string SFS_ZONE_POKER = "Syrevia_Poker";
		public const string SFS_ZONE_CO_TUONG = "Syrevia_CoTuong";
		public const string SFS_ZONE_CO_UP = "Syrevia_CoUp";
		public const string SFS_ZONE_TAI_XIU = "Syrevia_TaiXiu";
	}
}
