// Stand-in for UnityEngine.SceneManagement (Unity engine): SceneManager and Scene; scenes are what the host registered.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string sceneName;

        internal Scene(string name) { sceneName = name; }

        public string name { get { return sceneName; } }
    }

    public static class SceneManager
    {
        // As in Unity, the scene is loaded at the end of the current frame.
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }

        public static Scene GetActiveScene() { return new Scene(Engine.activeSceneName); }
    }
}
