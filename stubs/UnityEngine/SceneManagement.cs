// Stand-in for the Unity engine's scene loading: the scene is built at the end of the frame by
// what the host registered in EngineLoop.Scenes, after the old scene's roots are destroyed.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			EngineLoop.RequestScene(sceneName);
		}
	}
}
