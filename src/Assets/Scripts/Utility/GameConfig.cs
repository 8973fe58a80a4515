/// <summary>
/// Holds the client version number and the Android store link.
/// </summary>
public static class GameConfig
{
	public const int CLIENT_VERSION = 1;
	public const string ANDROID_URL = "market://details?id=vn.syrevia.games";
}
