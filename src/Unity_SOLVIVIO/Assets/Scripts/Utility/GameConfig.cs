public static class GameConfig
{
	public const int CLIENT_VERSION = 1;
}
