/*
 * Defines the fixed string names under which user and room variables are stored and looked up, so
 * every reader and writer of a variable uses the same key.
 */
using Syrevia.Utility;

namespace Syrevia
{
	public class Vars
	{
		/* User Variables */
		public const string FORCE_LEAVE = "ForceLeave";
		public const string FORCE_LEAVE_REASON = "ForceLeaveReason";
		public const string USER_AVATAR = "UserAvatar";
		public const string USER_AVATAR_TYPE = "UserAvatarType";
		/// <summary>
		/// A value rather than a key name: the default for the variable named by USER_AVATAR_TYPE.
		/// </summary>
		public const string USER_AVATAR_TYPE_DEFAULT = "RES";
		public const string USER_CASH = "UserCash";
		public const string USER_CASH_S = "UserCash_S";
		public const string USER_COMMISION = "PromBonusCommission";
		public const string USER_DISPLAY_NAME = "DisplayName";
		/// <summary>
		/// Both this and USER_EXP_IN_GAME hold the same string, so either name reads and writes one
		/// variable.
		/// </summary>
		public const string USER_ELO = "ExpInGame";
		public const string USER_EXP_IN_GAME = "ExpInGame";
		public const string USER_ID = "UserID";
		public const string USER_OWNER = "Owner";
		public const string USER_SEX = "Sex";
		public const string USER_STAR = "Star";
		public const string USER_TOKEN = "token";
		public const string USER_VIP_ID = "UserVipID";
		/* Room Variables */
		public const string MESSAGE = "message";
        public const string CURRENCY_CODE = "currencyCode";
        public const string ROOM_MIN_CASH = "roomMinCash";
		public const string USER_CURRENT_GAME_HOST = "UserGameHost";
		public const string USER_CURRENT_GAME_PORT = "UserGamePort";
		public const string ROLL_FREE_S = "RollFreeS";
		public const string ROLL_FREE_K = "RollFreeK";
        public const string JACKPOT_JOINED = "jackPotJoined";
	}	
}
