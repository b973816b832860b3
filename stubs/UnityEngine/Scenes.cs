// Stand-in for Unity's scene events: loading a scene by name only raises them, with no content loaded.
namespace UnityEngine.Events
{
    /// <summary>
    /// LoadScene here raises both events at once and loads nothing, while Unity's LoadScene
    /// completes in the next frame.
    /// </summary>
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene activeScene;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static void LoadScene(string sceneName)
        {
            Scene previous = activeScene;
            activeScene = new Scene { name = sceneName };
            sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(previous, activeScene);
        }
    }
}
