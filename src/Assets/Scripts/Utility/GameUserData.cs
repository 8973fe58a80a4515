/*
 * Keeps login details and server-sent settings between runs in PlayerPrefs, through static getters
 * and setters that are each bound to one key. The password is the exception: it lives only in a
 * static field for the running process. Readers fall back when a key was never written: an empty
 * string, "login" for the login type, and 0 or false for counters and flags. Booleans are stored
 * as ints and read true only when the stored value is exactly 1.
 */
using UnityEngine;

public static class GameUserData
{
	private const string USER_NAME = "UserName";
	// The password stays in memory for this session's re-logins; it is never written to PlayerPrefs.
	private static string _password = string.Empty;
	private const string LOGIN_TYPE = "LoginType";
	private const string SOCIAL_ID = "SocialID";
	private const string SOCIAL_NAME = "SocialName";
	private const string USER_ID = "UserID";
	private const string USER_TOKEN = "UserToken";
	private const string GAME_SERVER_ID = "GameServerId";
	private const string IS_AUTO_LOGIN = "IsAutoLogin";
	private const string ENTER_GAME = "EnterGame";
	private const string APP_REVIEW_FINISHED = "AppReviewFinished";
	private const string BLOCK_INVITE = "BlockInvite";
	private const string BONUS_LOGIN_COUNT = "BonusLoginCount";

	/// <summary>The feature flags (bool) and the Facebook texts (string) the server sends with the login.</summary>
	public static readonly string[] LOGIN_FLAGS = { "AppReviewFinished", "FBInviteEnable", "FBShareEnable", "FBLikeEnable", "MenuFreeGiftEnable" };
	/// <summary>
	/// Each name in these two arrays is also the PlayerPrefs key that a reader below uses, so a
	/// renamed key has to be renamed in its reader as well.
	/// </summary>
	public static readonly string[] LOGIN_TEXTS = { "FBShareLink", "FBInviteMessage", "FBIcon", "FBInviteTitle" };

	public static string getUserName()
	{
		return PlayerPrefs.GetString(USER_NAME, string.Empty);
	}

	public static void setUserName(string userName)
	{
		// PlayerPrefs writes to disk on Save or on a normal quit, and none of these setters calls
		// Save.
		PlayerPrefs.SetString(USER_NAME, userName);
	}

	public static string getPassword()
	{
		return _password;
	}

	public static void setPassword(string password)
	{
		_password = password;
	}

	public static string getLoginType()
	{
		// Before any setLoginType call, the type reads "login" rather than empty.
		return PlayerPrefs.GetString(LOGIN_TYPE, "login");
	}

	public static void setLoginType(string loginType)
	{
		PlayerPrefs.SetString(LOGIN_TYPE, loginType);
	}

	public static string getSocialID()
	{
		return PlayerPrefs.GetString(SOCIAL_ID, string.Empty);
	}

	public static string getSocialName()
	{
		return PlayerPrefs.GetString(SOCIAL_NAME, string.Empty);
	}

	public static string getUserID()
	{
		return PlayerPrefs.GetString(USER_ID, string.Empty);
	}

	public static void setUserID(string userID)
	{
		PlayerPrefs.SetString(USER_ID, userID);
	}

	public static string getUserToken()
	{
		return PlayerPrefs.GetString(USER_TOKEN, string.Empty);
	}

	public static void setUserToken(string token)
	{
		PlayerPrefs.SetString(USER_TOKEN, token);
	}

	public static string getGameServerId()
	{
		return PlayerPrefs.GetString(GAME_SERVER_ID, string.Empty);
	}

	public static void setGameServerId(string gameServerId)
	{
		PlayerPrefs.SetString(GAME_SERVER_ID, gameServerId);
	}

	public static void setIsAutoLogin(bool isAutoLogin)
	{
		// Stored as 1 or 0, since PlayerPrefs has no bool type.
		PlayerPrefs.SetInt(IS_AUTO_LOGIN, isAutoLogin ? 1 : 0);
	}

	public static void setEnterGame(string gameName)
	{
		PlayerPrefs.SetString(ENTER_GAME, gameName);
	}

	public static bool IsAppReviewFinished()
	{
		// Only a stored 1 reads true. A missing key defaults to 0, and any other stored value also
		// reads false.
		return PlayerPrefs.GetInt(APP_REVIEW_FINISHED, 0) == 1;
	}

	public static bool IsBlockInvite()
	{
		return PlayerPrefs.GetInt(BLOCK_INVITE, 0) == 1;
	}

	/// <summary>
	/// Reads any int key directly, for callers whose key has no named getter.
	/// </summary>
	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static bool IsFBInviteEnable()
	{
		return PlayerPrefs.GetInt("FBInviteEnable", 0) == 1;
	}

	public static bool IsFBShareEnable()
	{
		return PlayerPrefs.GetInt("FBShareEnable", 0) == 1;
	}

	public static bool IsFBLikeEnable()
	{
		return PlayerPrefs.GetInt("FBLikeEnable", 0) == 1;
	}

	public static bool IsMenuFreeGiftEnable()
	{
		return PlayerPrefs.GetInt("MenuFreeGiftEnable", 0) == 1;
	}

	public static string GetFBShareLink()
	{
		return PlayerPrefs.GetString("FBShareLink", string.Empty);
	}

	public static string GetFBInviteMessage()
	{
		return PlayerPrefs.GetString("FBInviteMessage", string.Empty);
	}

	public static string GetFBIcon()
	{
		return PlayerPrefs.GetString("FBIcon", string.Empty);
	}

	public static string GetFBInviteTitle()
	{
		return PlayerPrefs.GetString("FBInviteTitle", string.Empty);
	}

	public static int GetBonusLoginCount()
	{
		return PlayerPrefs.GetInt(BONUS_LOGIN_COUNT, 0);
	}

	/// <summary>
	/// Writes the same BonusLoginCount key that GetBonusLoginCount reads, even though the names
	/// differ.
	/// </summary>
	public static void SetLoginDailyCount(int count)
	{
		PlayerPrefs.SetInt(BONUS_LOGIN_COUNT, count);
	}
}
