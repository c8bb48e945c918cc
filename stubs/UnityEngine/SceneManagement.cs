// Stand-in for the engine's scene manager (UnityEngine.SceneManagement): it records the scene
// asked for, like Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Application.LoadLevel(sceneBuildIndex); }
    }
}
