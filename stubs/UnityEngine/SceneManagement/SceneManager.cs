// Stand-in for Unity's UnityEngine.SceneManagement (plain C#; scenes are built by loaders registered with EngineHost).
namespace UnityEngine.SceneManagement {

	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		internal Scene(string name) { this.name = name; }

		public string name { get; }
		public string path { get { return string.IsNullOrEmpty(name) ? string.Empty : "Assets/Scenes/" + name + ".unity"; } }
	}

	/// <summary>
	/// Loads happen on the next frame: with Single, every object not kept by DontDestroyOnLoad is
	/// destroyed, then the scene's loader (EngineHost.RegisterScene) builds it.
	/// </summary>
	public static class SceneManager {
		public static Scene GetActiveScene() {
			return new Scene(EngineHost.activeScene);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) {
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			return EngineHost.QueueSceneLoad(sceneName, mode);
		}

		public static void LoadScene(string sceneName) {
			EngineHost.QueueSceneLoad(sceneName, LoadSceneMode.Single);
		}
	}
}
