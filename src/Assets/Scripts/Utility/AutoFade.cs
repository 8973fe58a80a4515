/*
 * Switches straight to the named scene through SceneManager, with no fade.
 */
using UnityEngine.SceneManagement;

namespace Syrevia
{
	public static class AutoFade
	{
		public static void LoadLevel(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}
	}
}
