// Stand-in for the Unity engine's UnityEngine.SceneManagement: scenes come from the build list the
// host registers with Engine.AddScene; a load swaps the scene at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name => Engine.SceneName(buildIndex);
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.ActiveSceneIndex };
        public static void LoadScene(int sceneBuildIndex) => Engine.QueueLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Engine.QueueLoad(Engine.SceneIndex(sceneName));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.QueueLoad(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.QueueLoad(Engine.SceneIndex(sceneName));
    }
}
